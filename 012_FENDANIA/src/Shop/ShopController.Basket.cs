/*
 * Reconciles the network-service and account lines in a shop basket with the services that the
 * basket's other goods relate to. It does this in two passes, one for the workplace goods-type
 * range and one for the order goods-type range. Each pass gets a list of related-service tuples
 * (goods, quantity, second quantity, strings) and removes lines whose goods no tuple names. If
 * anything was removed it reloads the item list, then reprices the remaining lines through
 * Goods.GetGoodsOrganizationPriceInfo. GetQuantityForService and FindServiceRepresentative take a
 * line's quantity from its own tuple or from the tuple whose goods lists it among its variants.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;

namespace FENDANIA.Shop
{
    public partial class ShopController
    {
        public partial class Basket
        {
            #region updating prices

            #region recalculate organization prices

            #region RecalculateRelatedServices

            /// <summary>
            /// Changes the basket in place: it removes unmatched service lines and overwrites
            /// Quantity, PriceExclVAT and PriceInclVAT on the rest. A null basket, null items or an
            /// empty item array returns at once.
            /// </summary>
            public static void RecalculateRelatedServices(IQIBasket basket)
            {
                if (basket == null || basket.Items == null || basket.Items.Length == 0) return;
                // This condition is strictly above WorkPlace_NetServices and at most
                // WorkPlace_NetServices_Account, while the in-memory filters below include
                // WorkPlace_NetServices itself.
                Condition condition = new SqlEntityCondition("GoodsType", GoodsTypes.WorkPlace_NetServices, ComparsionOperator.More)
                                .And("GoodsType", GoodsTypes.WorkPlace_NetServices_Account, ComparsionOperator.LessOrEqual);
                
                int count = FENDANIA.Portal.EntityHelper.GetEntitiesCount<IGoods>(condition);
                // With no such goods defined the method returns here, so the order pass further
                // down is skipped as well.
                if (count == 0) return;

                // The items are copied into a list, so removing lines from the basket later does
                // not change the collection being filtered and enumerated.
                IList<IQIBasketItem> items = basket.Items.Cast<IQIBasketItem>().ToList();
                
                var allServicesRelatedToBasketItems = FindAllRelatedServicesForBasket(basket);

                List<IQIBasketItem> itemsWorkPlaceNetServicesAccount = items.Where(x => x.Goods.GoodsType >= GoodsTypes.WorkPlace_NetServices &&
                                                                                      x.Goods.GoodsType <= GoodsTypes.WorkPlace_NetServices_Account).ToList();
                if (itemsWorkPlaceNetServicesAccount.Count > 0)
                {
                    IEnumerable<IBasketItem> itemsWorkPlaceNetServicesAccountForRemove;
                    bool isAnyRemoved = false;

                    //no related networks or accounts - remove all
                    if (allServicesRelatedToBasketItems == null || allServicesRelatedToBasketItems.Count == 0)
                    {
                        itemsWorkPlaceNetServicesAccountForRemove = itemsWorkPlaceNetServicesAccount;
                    }
                    else
                    {
                        // A line is selected for removal when no related tuple's goods has the
                        // line's GoodsIC. This Where is lazy and is evaluated against the list
                        // copy during the foreach below.
                        itemsWorkPlaceNetServicesAccountForRemove = itemsWorkPlaceNetServicesAccount.Where(p => allServicesRelatedToBasketItems.All(p2 => (p2.Item1 as IQIGoods).IC != p.GoodsIC));
                    }

                    foreach (var item in itemsWorkPlaceNetServicesAccountForRemove)
                    {
                        // An unmatched line whose goods points to a representative is still kept
                        // when some related tuple's goods has that IC. For example, a variant with
                        // RepresentativeIC 500 stays if a tuple's goods has IC 500.
                        long goodsIC = ((IQIGoods)item.Goods).RepresentativeIC;
                        if (goodsIC > 0)
                        {
                            var checkNetworkInvalid = allServicesRelatedToBasketItems?.FirstOrDefault(x => ((IQIGoods)x.Item1).IC == goodsIC);
                            if (checkNetworkInvalid != null)
                            {
                                continue;
                            }
                        }

                        basket.RemoveItem(item);
                        isAnyRemoved = true;
                    }

                    if (isAnyRemoved)
                    {
                        // The list is reloaded after removal so the repricing loop and the order
                        // pass only see lines still in the basket.
                        items = basket.Items.Cast<IQIBasketItem>().ToList();
                        itemsWorkPlaceNetServicesAccount = items.Where(x => x.Goods.GoodsType >= GoodsTypes.WorkPlace_NetServices &&
                                                                                      x.Goods.GoodsType <= GoodsTypes.WorkPlace_NetServices_Account).ToList();
                    }

                    //recalculate all services in basket - network, accounts
                    if (allServicesRelatedToBasketItems != null)
                    {
                        for (int i = 0; i < itemsWorkPlaceNetServicesAccount.Count; i++)
                        {
                            var basketItem = itemsWorkPlaceNetServicesAccount[i];
                            IGoods svc = basketItem.Goods;
                            // Quantity stays one for every other type in the range.
                            decimal quantity = decimal.One;
                            if (svc.GoodsType == GoodsTypes.WorkPlace_Net || svc.GoodsType == 112)
                            {
                                // Network lines take the user count from the related tuples,
                                // either their own tuple or their representative's.
                                quantity = GetQuantityForService(allServicesRelatedToBasketItems, svc as IQIGoods);
                            }
                            else if (svc.GoodsType == GoodsTypes.WorkPlace_NetServices_Account)
                            {
                                // Account lines take Item3 of the tuple whose goods equals the
                                // line's goods.
                                quantity = allServicesRelatedToBasketItems.FirstOrDefault(x => x.Item1.Equals(svc)).Item3;
                            }
                            // The price is looked up for the resolved quantity, so any
                            // quantity-dependent price level applies.
                            var priceInfo = Goods.GetGoodsOrganizationPriceInfo(svc, quantity);
                            
                            if (svc.GoodsType == GoodsTypes.WorkPlace_Net)
                            {
                                // WorkPlace_Net lines are priced for the related user count but
                                // then store quantity one. For example, with Item2 = 3 the price
                                // info is for 3 while basketItem.Quantity becomes 1.
                                quantity = decimal.One;
                            }

                            basketItem.Quantity = quantity;
                            basketItem.PriceExclVAT = priceInfo.PriceExclVAT;
                            basketItem.PriceInclVAT = priceInfo.PriceInclVAT;
                        }
                    }
                }

                #endregion


                #region RecalculateRelatedServicesForOrder

                // This is the second pass over the Order_NetServices to Order_NetServices_Account
                // range, using items as refreshed by the first pass. Unlike the first pass,
                // unmatched lines are removed without the representative check.
                var allServicesForOrderRelatedToBasketItems = FindAllRelatedServicesForOrder(basket);

                List<IQIBasketItem> itemsOrderNetServicesAccount = items.Where(x => x.Goods.GoodsType >= GoodsTypes.Order_NetServices &&
                                                                                      x.Goods.GoodsType <= GoodsTypes.Order_NetServices_Account).ToList();
                if (itemsOrderNetServicesAccount.Count > 0)
                {
                    IEnumerable<IBasketItem> itemsNetServicesAccountForRemove;
                    bool isAnyRemoved = false;

                    //no related networks or accounts - remove all
                    if (allServicesForOrderRelatedToBasketItems == null || allServicesForOrderRelatedToBasketItems.Count == 0)
                    {
                        itemsNetServicesAccountForRemove = itemsOrderNetServicesAccount;
                    }
                    else
                    {
                        itemsNetServicesAccountForRemove = itemsOrderNetServicesAccount.Where(p => allServicesForOrderRelatedToBasketItems.All(p2 => (p2.Item1 as IQIGoods).IC != p.GoodsIC));
                    }

                    foreach (var item in itemsNetServicesAccountForRemove)
                    {
                        basket.RemoveItem(item);
                        isAnyRemoved = true;
                    }

                    // The list is reloaded after removal so only remaining lines are repriced.
                    if (isAnyRemoved)
                    {
                        items = basket.Items.Cast<IQIBasketItem>().ToList();
                        itemsOrderNetServicesAccount = items.Where(x => x.Goods.GoodsType >= GoodsTypes.Order_NetServices &&
                                                                              x.Goods.GoodsType <= GoodsTypes.Order_NetServices_Account).ToList();
                    }

                    //recalculate all services in basket - networks, accounts
                    if (allServicesForOrderRelatedToBasketItems != null && itemsOrderNetServicesAccount.Count > 0)
                    {   
                        for (int i = 0; i < itemsOrderNetServicesAccount.Count; i++)
                        {
                            var basketItem = itemsOrderNetServicesAccount[i];                            
                            IGoods svc = basketItem.Goods;
                            decimal quantity = decimal.One;
                            // Order_Net_WorkPlace and Order_Services lines take quantity through
                            // GetQuantityForService, account lines take it from Item3, and other
                            // types stay at one.
                            if (svc.GoodsType == GoodsTypes.Order_Net_WorkPlace || svc.GoodsType == GoodsTypes.Order_Services)
                                quantity = GetQuantityForService(allServicesForOrderRelatedToBasketItems, svc as IQIGoods);
                            else if (svc.GoodsType == GoodsTypes.Order_NetServices_Account)
                                quantity = allServicesForOrderRelatedToBasketItems.FirstOrDefault(x => x.Item1.Equals(svc)).Item3;

                            var priceInfo = Goods.GetGoodsOrganizationPriceInfo(svc, quantity);

                            if (svc.GoodsType == GoodsTypes.Order_Net_WorkPlace) //Network is assining to users that will be added to network
                                quantity = decimal.One;

                            basketItem.Quantity = quantity;
                            basketItem.PriceExclVAT = priceInfo.PriceExclVAT;
                            basketItem.PriceInclVAT = priceInfo.PriceInclVAT;
                        }
                    }
                }

                #endregion

            }

            /// <summary>
            /// When the goods has no representative (RepresentativeIC 0), the result is Item2 of
            /// the tuple for that goods. Otherwise it is Item2 of the tuple whose goods lists svc
            /// as a variant, and it stays one when FindServiceRepresentative finds none.
            /// </summary>
            public static decimal GetQuantityForService(List<Tuple<IGoods, decimal, decimal, List<string>>> items, IQIGoods svc) //network, quantity of users in network; reduced price is for 1 user so when order is 3 users then sum is 3 * reduced price for user
            {
                decimal quantity = decimal.One;
                if (svc.RepresentativeIC == 0)
                {
                    quantity = items.FirstOrDefault(x => x.Item1.Equals(svc)).Item2;
                }
                else
                {
                    var representativeItem = FindServiceRepresentative(items, svc);
                    if (representativeItem != null)
                    {
                        quantity = representativeItem.Item2;
                    }
                }
                return quantity;
            }

            /// <summary>
            /// Scans the tuples in order and returns the first one whose goods has a nonzero
            /// VariantsCount and a variant equal to svc, or null. Variants are fetched through
            /// ShopUtils.GetVariants again for each such tuple on every call.
            /// </summary>
            public static Tuple<IGoods, decimal, decimal, List<string>> FindServiceRepresentative(List<Tuple<IGoods, decimal, decimal, List<string>>> items, IQIGoods svc)
            {
                foreach (var item in items)
                {
                    if ((item.Item1 as IQIGoods).VariantsCount > 0)
                    {
                        var variants = ShopUtils.GetVariants(item.Item1 as IQIGoods);
                        var variantFound = variants.FirstOrDefault(x => x.Equals(svc));
                        if (variantFound != null)
                        {
                            return item;
                        }
                    }
                }

                return null;
            }

            #endregion

            #endregion
        }
    }
}
