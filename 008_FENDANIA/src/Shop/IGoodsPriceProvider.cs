/*
 * Looks up goods prices as GoodsPriceInfo: one price for a quantity, all prices of one goods, or a
 * batch for a list. Each form can also be called for a given user and a required price type.
 */
using FENDANIA.Portal;
using System.Collections.Generic;

namespace FENDANIA.Shop
{
    public interface IGoodsPriceProvider
    {
        GoodsPriceInfo GetPrice(IGoods goods, decimal quantity);
        GoodsPriceInfo GetPrice(IGoods goods, decimal quantity, IUser user);
        GoodsPriceInfo[] GetAllPrices(IGoods goods);
        GoodsPriceInfo[] GetAllPrices(IGoods goods, IUser user);
        GoodsPriceInfo[] GetAllPrices(PriceType requiredPriceType, IGoods goods, IUser user);
        GoodsPriceInfo GetPrice(PriceType requiredPriceType, IGoods goods, decimal quantity, IUser user);
        /// <summary>
        /// Batch overloads take the goods and their quantities as two lists that pair up by
        /// position.
        /// </summary>
        GoodsPriceInfo[] GetPrice(IList<IGoods> goodsList, IList<decimal> quantities);
        GoodsPriceInfo[] GetPrice(IList<IGoods> goodsList, IList<decimal> quantities, IUser user);
        GoodsPriceInfo[] GetPrice(PriceType requiredPriceType, IList<IGoods> goodsList, IList<decimal> quantities, IUser user);

        /// <summary>
        /// Returns organization price rows rather than GoodsPriceInfo.
        /// </summary>
        IGoodsOrganizationPrice[] GetGoodsOrganizationPrices(IGoods goods, IUser user, IOrganization organization);
    }
}
