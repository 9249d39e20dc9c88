/*
 * Provides goods helpers for reading the goods on the current basket, finding goods by their IC
 * and U pair, and computing organization prices. The single-goods price overloads lead to the
 * five-argument GetGoodsOrganizationPriceInfo. That method asks a registered IGoodsPriceProvider,
 * or else derives the price from the goods' basic and promotion prices. It then optionally
 * converts the result to the user's currency and rounds it. A measurement-unit array is kept in a
 * static field and loaded once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
    public partial class ShopController
    {


        public partial class Goods
        {
            #region cache IC+U - IMeasurementUnit
            /// <summary>
            /// Volatile so the double-checked lock in initMeasurementUnitsCache makes the loaded
            /// array visible to other threads. Nothing here refreshes it after the first load.
            /// </summary>
            internal static volatile IMeasurementUnit[] _muCache = null;
            private static void initMeasurementUnitsCache()
            {
                if (_muCache == null)
                {
                    lock (_syncObject)
                    {
                        if (_muCache == null)
                        {
                            _muCache = EntityHelper.GetEntities<IMeasurementUnit>();
                        }
                    }
                }
            }
            #endregion

            public static IGoods[] GetGoodsListFromBasket()
            {
                return GetGoodsListFromBasket(false, false);
            }

            /// <summary>Gets goods in basket</summary>
            /// <param name="includeParentedItems">Include basket items with non zero parent</param>
            public static IGoods[] GetGoodsListFromBasket(bool includeParentedItems, bool includeServices)
            {
                // Returns null rather than an empty array when there is no basket or no items
                // match the two flags passed to GetItems.
                var basket = ShopController.Basket.GetBasket() as IQIBasket;
                if (basket == null) return null;
                IGoods[] goods = null;
                var basketItems = basket.GetItems(includeParentedItems, includeServices);
                if (basketItems != null && basketItems.Length > 0)
                {
                    goods = basketItems.Select(x => x.Goods).ToArray();
                }
                return goods;
            }

            /// <summary>
            /// Loads fresh goods entities for all basket items in one query built from each item's
            /// IC and U. It then lines them up with the basket so that goods[i] belongs to
            /// basketItems[i].
            /// </summary>
            public static IGoods[] GetGoodsListFromBasketEx()
            {
                IGoods[] goods;
                Condition icu_cond = null;

                var basket = ShopController.Basket.GetBasket() as IQIBasket;
                if (basket == null) return null;

                IBasketItem[] basketItems = basket.Items;
                for (int i = 0; i < basketItems.Length; i++)
                {
                    IQIBasketItem bi = basketItems[i] as IQIBasketItem;
                    long ic = bi.GoodsIC;
                    int U = bi.GoodsU;
                    icu_cond = PortalUtils.AddICUCondition(icu_cond, ic, U);
                }
                // An empty basket leaves the condition null and returns null without querying.
                if (icu_cond == null)
                {
                    return null;
                }

                IGoods[] baskgoods = EntityHelper.GetEntities<IGoods>(icu_cond);

                // Alignment only happens when the loaded goods are IQIGoods; otherwise the query
                // result is returned in its own order and length.
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty((Array)baskgoods) && baskgoods[0] is IQIGoods)
                {
                    goods = new IGoods[basketItems.Length];
                    for (int i = 0; i < basketItems.Length; i++)
                    {
                        goods[i] = null;
                        IQIBasketItem bi = basketItems[i] as IQIBasketItem;
                        long ic = bi.GoodsIC;
                        int U = bi.GoodsU;

                        for (int j = 0; j < baskgoods.Length; j++)
                        {
                            IQIGoods gg = baskgoods[j] as IQIGoods;
                            // Matching is by IC and U; positions with no loaded match stay null.
                            if (ic == gg.IC && U == gg.U)
                            {
                                if (bi.DistingAttrValues == null)
                                {
                                    goods[i] = gg;
                                }
                                else
                                {
                                    // Items with distinguishing attribute values get a clone
                                    // carrying a copy of those values. This way two lines of the
                                    // same goods with different attributes do not share one
                                    // instance.
                                    IQIGoods v = gg.Clone() as IQIGoods;
                                    v.DistingAttrValues = CopyDistingAttrsValues(bi.DistingAttrValues);
                                    goods[i] = v;
                                }
                            }
                        }
                    }
                }
                else
                {
                    goods = baskgoods;
                }

                return goods;
            }


            /// <summary>
            /// Returns the quantity of the basket line for this goods, or zero when there is no
            /// basket or no such line.
            /// </summary>
            public static decimal GetQuantityInBasket(IGoods goods)
            {
                IBasket basket = ShopController.Basket.GetBasket();                
                if(basket != null) {
                    IBasketItem item = basket.GetItemByGoods(goods);
                    if(item != null) return item.Quantity;
                }

                return decimal.Zero;
            }

            /// <summary>
            /// Linear search returning the index of the first entry with this IC and U, or -1 when
            /// none matches. Entries that are not IQIEntity are skipped.
            /// </summary>
            public static int FindGoods(IList<IGoods> goodsList, long ic, int u)
            {
                for (int i = 0; i < goodsList.Count; i++)
                {
                    IQIEntity goods = goodsList[i] as IQIEntity;
                    if (goods != null && goods.IC == ic && goods.U == u) return i;
                }
                return -1;
            }

            public static int FindGoods(IList<IGoods> goodsList, IQIGoods goods)
            {
                return FindGoods(goodsList, goods.IC, goods.U);
            }

            /// <summary>
            ///  gets price of goods
            /// </summary>
            /// <param name="goods">good</param>
            /// <param name="quantity">amount of goods</param>
            /// <returns>price</returns>
            public static decimal GetGoodsOrganizationPrice(IGoods goods, decimal quantity)
            {
                return GetGoodsOrganizationPrice(goods, quantity, false);
            }
            public static decimal GetGoodsOrganizationPrice(IGoods goods, decimal quantity, bool userPrices)
            {
                // When userPrices is set, the price info is converted to the user's currency
                // before the ShopPricesInclVAT setting picks the VAT-inclusive or VAT-exclusive
                // figure.
                GoodsPriceInfo priceinfo = GetGoodsOrganizationPriceInfo(goods, quantity);
                if (userPrices)
                {
                    priceinfo = GetPriceInUserCurrency(priceinfo);
                }

                decimal result = PortalController.Settings.ShopPricesInclVAT ? priceinfo.PriceInclVAT : priceinfo.PriceExclVAT;

                return result;
            }

            public static GoodsPriceInfo GetGoodsOrganizationPriceInfo(IGoods goods, decimal quantity)
            {
                return GetGoodsOrganizationPriceInfo(PriceType.Undefined, goods, quantity);
            }
            public static GoodsPriceInfo GetGoodsOrganizationPriceInfo(IGoods goods, decimal quantity, bool userPrices)
            {
                return GetGoodsOrganizationPriceInfo(PriceType.Undefined, goods, quantity, null, userPrices);
            }

            /// <summary>
            ///  gets price of goods
            /// </summary>
            /// <param name="goods">good</param>
            /// <param name="quantity">amount of goods</param>
            public static GoodsPriceInfo GetGoodsOrganizationPriceInfo(PriceType requiredPriceType, IGoods goods, decimal quantity)
            {
                return GetGoodsOrganizationPriceInfo(requiredPriceType, goods, quantity, null);
            }
            public static GoodsPriceInfo GetGoodsOrganizationPriceInfo(PriceType requiredPriceType, IGoods goods, decimal quantity, IUser user)
            {
                return GetGoodsOrganizationPriceInfo(requiredPriceType, goods, quantity, user, false);
            }

			/// <summary>
			///  gets price of goods
			/// </summary>
			/// <param name="goods">good</param>
			/// <param name="quantity">amount of goods</param>
			public static GoodsPriceInfo GetGoodsOrganizationPriceInfo(PriceType requiredPriceType, IGoods goods, decimal quantity, IUser user, bool userPrices)
			{
				GoodsPriceInfo priceinfo;
				// A registered IGoodsPriceProvider takes over pricing completely, and only it
				// receives requiredPriceType and user.
				IGoodsPriceProvider priceProvider = PortalController.GetService<IGoodsPriceProvider>();
				if (priceProvider != null)
				{
					priceinfo = priceProvider.GetPrice(requiredPriceType, goods, quantity, user);
				}
				else
				{
					// Without a provider, the promotion price is used only when its VAT-exclusive
					// value is below the basic one. Basic 100 with promotion 80 gives
					// PromotionPrice at 80, while promotion 100 or 120 gives Basic at 100. The
					// inclusive figure comes from BasicPriceInclVAT in both branches before
					// RecalculateGoodsPriceInfo runs.
					if (goods.PromotionPriceExclVAT >= goods.BasicPriceExclVAT)
					{
						priceinfo = new GoodsPriceInfo(RoundPrice(goods.BasicPriceExclVAT), RoundPrice(goods.BasicPriceInclVAT), (decimal)goods.VATPct, PriceType.Basic);
					}
					else
					{
						priceinfo = new GoodsPriceInfo(RoundPrice(goods.PromotionPriceExclVAT), RoundPrice(goods.BasicPriceInclVAT), (decimal)goods.VATPct, PriceType.PromotionPrice);
					}
					RecalculateGoodsPriceInfo(priceinfo);
				}
                // Conversion to the user's currency happens before the final rounding, so
                // converted amounts are rounded too.
                if (userPrices)
                {
                    priceinfo = GetPriceInUserCurrency(priceinfo);
                }

                // Rounding is applied on both the provider path and the fallback path.
                RoundGoodsPriceInfo(priceinfo);
				return priceinfo;
			}

			/// <summary>
			/// gets prices of goods
			/// </summary>
			/// <param name="goodsList">goods</param>
			/// <param name="quantities">amounts of goods</param>
			/// <returns></returns>
			public static GoodsPriceInfo[] GetGoodsOrganizationPricesInfo(IList<IGoods> goodsList, IList<decimal> quantities)
			{
				// Delegates with no user; the next overload adds PriceType.Undefined.
				return GetGoodsOrganizationPricesInfo(goodsList, quantities, null);
			}

			/// <summary>
			/// gets prices of goods
			/// </summary>
			/// <param name="goodsList">goods</param>
			/// <param name="quantities">amounts of goods</param>
			/// <returns></returns>
			public static GoodsPriceInfo[] GetGoodsOrganizationPricesInfo(IList<IGoods> goodsList, IList<decimal> quantities, IUser user)
			{
				return GetGoodsOrganizationPricesInfo(PriceType.Undefined, goodsList, quantities, user);
			}
		}
    }
}
