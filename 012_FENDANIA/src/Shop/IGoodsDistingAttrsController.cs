using TELVINIA.Utils.Events;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Služba, která drží rozlišovací atributy (varianty) zboží.
    /// </summary>
    public interface IGoodsDistingAttrsController
    {
        QIGoodsDistingAttrs GetGoodsDistingAttrs(IQIGoods goods);
        void RemoveGoodsDistingAttrs(IQIGoods goods);
        void RemoveAllGoodsDistingAttrs();
        System.Collections.Generic.IList<IQIGoods> GetGoodsVariants(IQIGoods goods);
    }
    /// <summary>
    /// Vyvolá se, když zákazník změní hodnotu rozlišovacího atributu (varianty) zboží.
    /// </summary>
    public interface IGoodsDistingAttrValueChangedEvent : IAppEvent
    {
        QIGoodsDADefinition AttributeDefinition { get; }
    }
}
