using TELVINIA.Utils.Events;

namespace FENDANIA.Shop.Events
{
    /// <summary>
    /// Vyvolá se po vymazání mezipaměti obrázků zboží.
    /// </summary>
    public interface IImageCacheClearedEvent : IAppEvent
    {
    }

    /// <summary>
    /// Vyvolá se při zobrazení detailu zboží.
    /// </summary>
    public interface IGoodsDetailDisplayedEvent : IAppEvent
    {
        IQIGoods Goods { get; }
        long GoodsIC { get; }
        int GoodsU { get; }
    }
}
