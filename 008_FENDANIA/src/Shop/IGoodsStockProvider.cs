/*
 * Reads stock for one goods or an array, with a withRefresh flag.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IGoodsStockProvider
    {
        IGoodsStockInfo GetStock(IGoods goods, bool withRefresh);
        IGoodsStockInfo[] GetStock(IGoods[] goodsList, bool withRefresh);
    }
}
