using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Cenotvorba QI obchodu: k ceníkové logice GoodsPriceProvider přidává kategorii obchodního
    /// partnera (dealera) uživatele, podle níž se hledají dealerské ceny.
    /// </summary>
    public interface IQIGoodsPriceProvider : IGoodsPriceProvider
    {
        void GetDealerICU(IUser user, out long dealerIC, out int dealerU);
    }

    /// <summary>
    /// Poskytovatel skladových zásob QI obchodu; vrací zásoby se stavy z QI.
    /// </summary>
    public interface IQIGoodsStockProvider : IGoodsStockProvider
    {
        IQIGoodsStockInfo[] GetStock(IQIGoods[] goodsList, bool withRefresh);
    }

    /// <summary>
    /// Poskytovatel souborů (obrázků) zboží a skupin zboží podle IC a U.
    /// </summary>
    public interface IQIGoodsFileProvider : IGoodsFileProvider, IQIFileProvider
    {
    }
}
