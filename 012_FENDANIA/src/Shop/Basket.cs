using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;

namespace FENDANIA.Shop
{
    public partial class ShopController
    {
        public partial class Basket
        {
            public static IBasketItem[] AddOrUpdateBasketItems(IGoods[] goodsList, decimal[] quantities, RepeaterItemCollection items)
            {
                return AddOrUpdateBasketItems(null, goodsList, quantities, items);
            }

            public static IBasketItem[] AddOrUpdateBasketItems(IBasket basket, IGoods[] goodsList, decimal[] quantities, RepeaterItemCollection items)
            {
                if (basket == null)
                    basket = GetBasket();
                if (basket == null)
                    return null;
                // In increment mode the requested quantity is added to the quantity already in the
                // basket. Prices are then looked up for the combined quantity, so
                // quantity-dependent organisation prices apply to the full amount.
                if (isIncrementCart())
                {
                    for (int i = 0; i < goodsList.Length; i++)
                    {
                        IGoods goods = goodsList[i];
                        IQIGoods qiGoods = goods as IQIGoods;
                        if (qiGoods != null)
                            if (qiGoods.GoodsType == (int)GoodsType.Service || qiGoods.IsGoodsSet || qiGoods.IsGoodsSetItem)
                                continue;
                        IBasketItem bi = basket.GetItemByGoods(goods);
                        // This writes into the caller's quantities array, so the caller sees the
                        // combined values after the call. Services, goods sets and set items are
                        // skipped and keep only the requested quantity.
                        if (bi != null)
                            quantities[i] += bi.Quantity;
                    }
                }

                // goodsPrices is read with the same index as goodsList below, so the two arrays
                // must stay in the same order and length.
                var goodsPrices = ShopController.Goods.GetGoodsOrganizationPricesInfo(goodsList, quantities, basket.User);

                if (items != null)
                {
                    // Rows without both identifier controls are silently skipped. The "Goods..."
                    // ids are tried first and the short ids second.
                    for (int j = 0; j < items.Count; j++)
                    {
                        RepeaterItem item = items[j];
                        System.Web.UI.Control c = item.FindControl("GoodsIC");
                        if (c == null)
                            c = item.FindControl("IC");

                        System.Web.UI.Control cU = item.FindControl("GoodsU");
                        if (cU == null)
                            cU = item.FindControl("U");
                        if (c != null && cU != null)
                        {
                            // Parsing throws when the hidden identifier controls do not hold plain
                            // numbers.
                            long goodsIC = long.Parse(TELVINIA.Web.Utils.GetControlValue(c));
                            int goodsU = int.Parse(TELVINIA.Web.Utils.GetControlValue(cU));
                            // The returned index is used directly on goodsPrices, so the row's
                            // goods must be one of goodsList.
                            int index = Goods.FindGoods(goodsList, goodsIC, goodsU);
                            var lbl_Price = item.FindControl("price") as System.Web.UI.ITextControl;
                            if (lbl_Price != null)
                                lbl_Price.Text = goodsPrices[index].PriceExclVAT.ToString();
                        }
                    }
                }

                bool noVATClaim = false;
                var userService = PortalController.GetUser() as IQIUser;
                // VAT is dropped only when the current user's organisation has NoVATClaim set to
                // exactly 1. Anonymous users and users without an organisation always pay VAT.
                if (userService != null && userService.Organization != null && userService.Organization.NoVATClaim == 1)
                    noVATClaim = true;

                decimal[] pricesWithoutTax = new decimal[goodsPrices.Length];
                decimal[] pricesWithTax = new decimal[goodsPrices.Length];
                decimal[] vatPcts = new decimal[goodsPrices.Length];

                for (int i = 0; i < goodsPrices.Length; i++)
                {
                    var gp = goodsPrices[i];
                    pricesWithoutTax[i] = gp.PriceExclVAT;
                    pricesWithTax[i] = gp.PriceInclVAT;

                    if (noVATClaim)
                        vatPcts[i] = 0;
                    else
                        vatPcts[i] = (decimal)goodsList[i].VATPct;
                }

                // Under a no-VAT-claim organisation the with-tax array becomes the very same array
                // as the without-tax one, so the basket gets net prices as gross prices alongside
                // a 0 VAT rate.
                if (noVATClaim)
                    pricesWithTax = pricesWithoutTax;

                IBasketItem[] basketItems = basket.AddItems(goodsList, quantities, pricesWithoutTax, pricesWithTax, vatPcts);
                return basketItems;
            }

            static bool isIncrementCart()
            {
                bool? tokenInc = null;
                // A cart token stored for the current call overrides the configuration. It counts
                // only if it carries an "Increment" property.
                var tiObj = TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.CurrentShoppingCartToken"];
                TokenInfo tokenInfo = tiObj as TokenInfo;
                if (tokenInfo != null)
                {
                    if (tokenInfo.HasProperty("Increment"))
                        tokenInc = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("Increment"));
                }
                // If no token decides the mode, the "Basket.IncrementQuantity" setting decides,
                // and the default is to replace quantities rather than add to them.
                if (!tokenInc.HasValue)
                    tokenInc = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "Basket.IncrementQuantity", "false"));
                return tokenInc.Value;

            }

            public static IBasketItem[] UpdateBasketFromGoodsRepeater(RepeaterItemCollection items)
            {
                IBasketItem[] resultItems = null;
                if (items.Count > 0)
                {
                    long goodsIC;
                    int goodsU;
                    ShopUtils.GetICUFromRepeaterItem(items[0], out goodsIC, out goodsU);
                    // Only the first repeater row is remembered as the last basket item, even when
                    // many rows are added.
                    PortalController.GetTicket().Items["System.LastBasketItem"] = string.Format("{0},{1}", goodsIC, goodsU);
                }

                Dictionary<string, decimal> goodsQuantities;
                var condition = ShopUtils.CreateGoodsConditionFromRepeaterItems(items, isIncrementCart(), out goodsQuantities);
                if (condition != null)
                    resultItems = addOrUpdateBasketItems(condition, goodsQuantities, items);
                return resultItems;
            }

            public static IBasketItem UpdateBasketFromGoodsRepeaterItem(RepeaterItem item)
            {
                IBasketItem resultItem = null;
                long goodsIC;
                int goodsU;
                ShopUtils.GetICUFromRepeaterItem(item, out goodsIC, out goodsU);
                PortalController.GetTicket().Items["System.LastBasketItem"] = string.Format("{0},{1}", goodsIC, goodsU);

                Dictionary<string, decimal> goodsQuantities;
                var condition = ShopUtils.CreateGoodsConditionFromRepeaterItem(item, isIncrementCart(), out goodsQuantities);
                if (condition != null)
                {
                    // The single row is wrapped in a collection so it can go through the same
                    // shared path as a whole repeater, which also fills that row's price label.
                    RepeaterItemCollection temp = new RepeaterItemCollection(new System.Collections.ArrayList(new RepeaterItem[] { item }));

                    IBasketItem[] resultItems = addOrUpdateBasketItems(condition, goodsQuantities, temp);
                    // Only the first result is returned, and the result is null when the condition
                    // or the add produced nothing.
                    if (resultItems != null && resultItems.Length > 0)
                        resultItem = resultItems[0];
                }
                return resultItem;
            }

            public static IBasket GetBasket()
            {
                return PortalController.GetService<IBasket>();
            }

            public static IBasket GetBasket(long userIC, int userU)
            {
                return new QIBasket(userIC, userU);
            }

            public static void InitializeBasket()
            {
                // This flag lives only for the current call, so the basket is recreated at most
                // once per request.
                object tempTemplate = TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.BasketInitialized"];
                if (tempTemplate == null)
                {
                    IBasket basket = EntityHelper.CreateNewEntity<IBasket>();

                    // A user-scoped container disposes the old basket when it removes it. The
                    // plain container only unregisters it.
                    if (PortalController.GetServiceContainer() is QIUserServiceContainer)
                    {
                        QIUserServiceContainer container = PortalController.GetServiceContainer() as QIUserServiceContainer;
                        container.RemoveServiceWithDispose<IBasket>();
                        container.AddUserService<IBasket>(basket);
                    }
                    else
                    {
                        var serviceContainer = PortalController.GetServiceContainer();
                        serviceContainer.RemoveService(typeof(IBasket));
                        serviceContainer.AddService(typeof(IBasket), basket);

                    }
                    // Related services are recalculated only after the new basket is registered,
                    // so code that reads the basket through the service container sees the new
                    // one.
                    RecalculateRelatedServices(basket as IQIBasket);

                    TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.BasketInitialized"] = "1";
                }
            }

            public static decimal GetTotalPriceWithDiscount()
            {
                int totalCount;
                decimal totalPriceExclVAT;
                decimal totalPriceInclVAT;
                decimal discountPct;
                decimal additionalDiscountPct;
                decimal VATAmount;
                GetBasketInfo(true, out totalCount, out VATAmount, out totalPriceExclVAT, out totalPriceInclVAT, out discountPct, out additionalDiscountPct);
                if (PortalController.Settings.ShopPricesInclVAT)
                    return GetTotalPriceWithDiscount(totalPriceInclVAT, discountPct, additionalDiscountPct);
                else
                    return GetTotalPriceWithDiscount(totalPriceExclVAT, discountPct, additionalDiscountPct);
            }

            public static decimal GetTotalPriceWithDiscount(decimal totalPrice, params decimal[] discounts)
            {
                return GetTotalPriceWithDiscount(totalPrice, false, discounts);
            }

            public static decimal GetTotalPriceWithDiscount(decimal totalPrice, bool roundPrice, params decimal[] discounts)
            {
                // A null or empty discount list returns the total unchanged and unrounded, even
                // when roundPrice is true.
                if (discounts == null || discounts.Length == 0)
                    return totalPrice;
                // With a single entry the loop does not run, and that entry is the whole discount.
                decimal discount = discounts[0];
                for (int i = 1; i < discounts.Length; i++)
                    discount += discounts[i];
                // Discount percentages are summed and applied once as a signed multiplier, so
                // reductions must be passed as negative numbers. For example, 200 with discounts
                // -10 and -5 gives 200 * (1 + (-15 / 100)) = 170. Rounding happens only on the
                // path where the summed discount is zero.
                if(discount != 0)
                    return totalPrice * (1 + (discount / 100));
                return roundPrice ? ShopController.Goods.RoundPrice(totalPrice) : totalPrice;
            }

            public static void MoveBasketToUser(IUser user, TokenInfo tokenInfo)
            {
                //Do nothing if user is same as actual user
                if (user == null || user.Equals(PortalController.User.CurrentUser) || 
                    (user.Equals(PortalController.User.AnonymousUser) && PortalController.User.CurrentUser == null))
                    return;

                // The precedence of keepUserBasket, from lowest to highest, is: global setting
                // ("false" by default), then the "Login" section, then the token property, then
                // the query string. The last source present wins.
                bool keepUserBasket = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("Login", "KeepUserBasket", PortalController.Configuration.GetConfigurationValue(null, "KeepUserBasket", "false")));
                if (tokenInfo != null && tokenInfo.HasProperty("KeepUserBasket"))
                    keepUserBasket = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("KeepUserBasket"));
                System.Web.HttpRequest request = TELVINIA.Utils.Web.HttpCallContext.Current.Request;
                if (request.QueryString["KeepUserBasket"] != null)
                    keepUserBasket = TELVINIA.Utils.Tools.StringToBool(request.QueryString["KeepUserBasket"]);

                IBasket basket = PortalController.GetService<IBasket>();
                if (!keepUserBasket)
                {
                    // The move happens only when the current basket has items. An empty basket
                    // leaves the user's stored basket untouched.
                    if (user != null && basket != null && basket.Count > 0)
                    {
                        // This is resolved the same way, but the default is "true", which merges
                        // the anonymous basket into the user's basket.
                        bool appendToBasket = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("Login", "AppendToUserBasket", PortalController.Configuration.GetConfigurationValue(null, "AppendToUserBasket", "true")));
                        if (tokenInfo != null && tokenInfo.HasProperty("AppendToUserBasket"))
                            appendToBasket = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("AppendToUserBasket"));
                        if (!appendToBasket)
                        {
                            // When not appending, the target user's stored basket is cleared
                            // first, so the move leaves only the current items.
                            basket.Clear(user);
                        }
                        basket.MoveBasketToUser(user);
                    }
                }
                else
                {
                    if (basket != null)
                    {
                        // Switching from a certificate login to the anonymous-without-login user
                        // keeps the basket. Every other switch clears it, unless the current user
                        // is itself anonymous-without-login.
                        if (PortalController.User.CurrentUser != null && PortalController.User.CurrentUser.LoginType == LoginTypeEnum.Certificate &&
                            user.LoginType == LoginTypeEnum.AnonymousWithoutLogin)
                        {
                            //Communication goes through anonymousWithoutLogin, do not clear user basket
                        }
                        else if (PortalController.User.CurrentUser == null || PortalController.User.CurrentUser.LoginType != LoginTypeEnum.AnonymousWithoutLogin)
                            basket.Clear();
                    }
                }
            }

            public static List<Tuple<IGoods, decimal, decimal, List<string>>> FindAllRelatedServicesForBasket(IQIBasket basket)
            {
                if (basket != null && basket.Items != null && basket.Items.Length > 0)
                {
                    List<Tuple<IGoods, decimal, decimal, List<string>>> result = null;

                    TELVINIA.Utils.Data.Condition searchCondition = null;
                    for (int i = 0; i < basket.Items.Length; i++)
                    {
                        IQIBasketItem basketItem = basket.Items[i] as IQIBasketItem;
                        // All basket items are OR-ed into one condition, so related goods are
                        // fetched in a single query.
                        searchCondition = PortalUtils.AddICUCondition(searchCondition, "GoodsIC", "GoodsU", basketItem.GoodsIC, basketItem.GoodsU);
                    }
                    IRelatedGoods[] relatedGoodsArray = EntityHelper.GetEntities<IRelatedGoods>(searchCondition);

                    if (relatedGoodsArray == null || relatedGoodsArray.Length == 0)
                        return null;

                    Dictionary<long, decimal> quantities = new Dictionary<long, decimal>();
                    Dictionary<long, decimal> priceAmounts = new Dictionary<long, decimal>();
                    List<IQIObjectBase> relatedPrimaryKeys = new List<IQIObjectBase>();
                    foreach (var relatedGoodsItem in relatedGoodsArray)
                    {
                        IQIRelatedGoods relateGoods = relatedGoodsItem as IQIRelatedGoods;
                        relatedPrimaryKeys.Add((IQIObjectBase)new QIObjectBase(relateGoods.RelatedGoodsIC, relateGoods.RelatedGoodsU));

                        // Basket items are matched on GoodsIC alone, and the totals are keyed by
                        // the related goods' IC. When several basket goods point to the same
                        // service, their quantities and totals add up. For example, items of 2 and
                        // 3 units both relating to service S give S a quantity of 5.
                        var itemsQuantities = basket.Items.Where(x => ((IQIBasketItem)x).GoodsIC == relateGoods.GoodsIC);
                        foreach (IQIBasketItem i in itemsQuantities)
                        {
                            decimal quantity = EntityHelper.GetEntityProperty<decimal>(i, "Quantity");
                            decimal priceAmount = EntityHelper.GetEntityProperty<decimal>(i, "TotalPrice");

                            quantities.TryGetValue(relateGoods.RelatedGoodsIC, out decimal existingQuantity);
                            quantities[relateGoods.RelatedGoodsIC] = existingQuantity + quantity;

                            priceAmounts.TryGetValue(relateGoods.RelatedGoodsIC, out decimal existingPrice);
                            priceAmounts[relateGoods.RelatedGoodsIC] = existingPrice + priceAmount;
                        }                        
                    }

                    searchCondition = null;
                    searchCondition = PortalUtils.AddICUCondition(searchCondition, relatedPrimaryKeys);
                    

                    string sortBy = PortalController.Configuration.GetConfigurationValue("BasketServices", "SortBy", "Name");
                    // The service is kept only when its type falls in the
                    // ServiceRelated_ServiceFree..ServiceRelated_ServiceBilling range and it has
                    // no RepresentativeIC. This relies on the enum order placing those types
                    // between the two bounds.
                    searchCondition = searchCondition.And(
                        searchCondition.CreateConditionExpression("GoodsType", GoodsType.ServiceRelated_ServiceFree, ComparsionOperator.GreaterThanOrEqual))
                        .And(searchCondition.CreateConditionExpression("GoodsType", GoodsType.ServiceRelated_ServiceBilling, ComparsionOperator.LessThanOrEqual))
                        .And(searchCondition.CreateConditionExpression("RepresentativeIC", null, ComparsionOperator.Equal));
                    IQIGoods[] relatedGoods = (EntityHelper.GetEntities<IGoods>(searchCondition, sortBy, int.MaxValue))?.Cast<IQIGoods>().ToArray();
                    if (relatedGoods != null)
                    {
                        result = new List<Tuple<IGoods, decimal, decimal, List<string>>>();

                        searchCondition = null;
                        for (int i = 0; i < relatedGoods.Length; i++)
                        {
                            IQIGoods goods = relatedGoods[i];
                            long goodsIC = goods.IC;
                            int goodsU = goods.U;
                            // Each service is added on both sides of the incompatibility pair,
                            // because a record may name it in either column.
                            searchCondition = PortalUtils.AddICUCondition(searchCondition, "GoodsIC", "GoodsU", goodsIC, goodsU);
                            searchCondition = PortalUtils.AddICUCondition(searchCondition, "IncompatibleGoodsIC", "IncompatibleGoodsU", goodsIC, goodsU);

                            if (goods.VariantsCount > 0)
                            {
                                IList<IQIGoods> variants = ShopUtils.GetVariants(goods);
                                if (variants != null)
                                    foreach (IQIGoods variant in variants)
                                    {
                                        // Variants are added too, so records defined directly on a
                                        // variant are also loaded.
                                        searchCondition = PortalUtils.AddICUCondition(searchCondition, "GoodsIC", "GoodsU", variant);
                                        searchCondition = PortalUtils.AddICUCondition(searchCondition, "IncompatibleGoodsIC", "IncompatibleGoodsU", variant);
                                    }
                            }
                        }
                        IQIIncompatibleGoods[] incompatibleArray = EntityHelper.GetEntities<IQIIncompatibleGoods>(searchCondition);
                        List<IQIIncompatibleGoods> incompatible = new List<IQIIncompatibleGoods>();
                        if (incompatibleArray != null)
                            incompatible.AddRange(incompatibleArray);

                        for (int i = 0; i < relatedGoods.Length; i++)
                        {
                            IQIGoods goods = relatedGoods[i];
                            long goodsIC = goods.IC;
                            int goodsU = goods.U;

                            List<string> tempIncompatibleGoods = null;
                            if (incompatible != null)
                            {
                                // The helper may append synthetic records to incompatible. Those
                                // records are then seen by the variant lookups that follow.
                                tempIncompatibleGoods = addIncompatibleGoodsIds(relatedGoods, goods, incompatible);
                                var variants = ShopUtils.GetVariants(goods);
                                if (variants != null)
                                {
                                    // Records involving the parent service itself are removed
                                    // here, so a variant does not inherit its parent's pairs
                                    // through this list.
                                    List<IQIIncompatibleGoods> tempIncompatibleVariant = incompatible.Where(x => !((x.GoodsIC == goodsIC && x.GoodsU == goodsU) || (x.IncompatibleGoodsIC == goodsIC && x.IncompatibleGoodsU == goodsU))).ToList();
                                    foreach (var variant in variants)
                                    {
                                        List<string> variantIncompatible = addIncompatibleGoodsIds(relatedGoods, variant, tempIncompatibleVariant);
                                        // Sibling variants of the same service are removed, so
                                        // variants of one service never exclude each other.
                                        variantIncompatible = variantIncompatible.Where(x => !variants.Any(v => x == string.Format("{0}_{1}", v.IC, v.U))).ToList(); //GoodsIC and GoodsU added in addIncompatibleGoodsIds

                                        ((IEntity)variant)["System.IncompatibleGoods"] = variantIncompatible;
                                    }
                                }
                            }
                            // The service is paired with the summed quantity and total price of
                            // the basket goods it relates to, plus the ids it excludes, formatted
                            // as "IC_U".
                            result.Add(new Tuple<IGoods, decimal, decimal, List<string>>(goods, quantities[goodsIC], priceAmounts[goodsIC], tempIncompatibleGoods));
                        }
                    }
                    return result;
                }
                return null;
            }

            /// <summary>
            /// Returns ids of goods incompatible with the goods, incompatible goods with variants replaced by their variants
            /// </summary>
            /// <param name="allServices">All goods (with variants)</param>
            /// <param name="goods">Goods (main goods - not variant)</param>
            /// <param name="incompatible">All incompatible goods records</param>
            private static List<string> addIncompatibleGoodsIds(IQIGoods[] allServices, IQIGoods goods, List<IQIIncompatibleGoods> incompatible)
            {
                // Incompatibility is symmetric, so a record counts whichever column the goods
                // appears in, and the other column is returned.
                List<string> incompatibleGoods = new List<string>();

                long goodsIC = goods.IC;
                int goodsU = goods.U;
                var items = incompatible.Where(x => (x.GoodsIC == goodsIC && x.GoodsU == goodsU) || (x.IncompatibleGoodsIC == goodsIC && x.IncompatibleGoodsU == goodsU));
                foreach (var i in items.ToArray())
                {
                    long iic;
                    int iu;
                    if (i.GoodsIC == goodsIC && i.GoodsU == goodsU)
                    {
                        iic = i.IncompatibleGoodsIC;
                        iu = i.IncompatibleGoodsU;
                    }
                    else
                    {
                        iic = i.GoodsIC;
                        iu = i.GoodsU;
                    }

                    // When the excluded service has variants, every variant is listed instead of
                    // the parent id.
                    var temp = allServices.FirstOrDefault(x => x.Equals(iic, iu));
                    if (temp != null && temp.VariantsCount > 0)
                    {
                        var variants = ShopUtils.GetVariants(temp);
                        if (variants != null)
                        {
                            incompatibleGoods.AddRange(variants.Select(variant => string.Format("{0}_{1}", variant.IC, variant.U)));
                            foreach (var variant in variants)
                            {
                                // A variant with no records of its own gets a synthetic pair with
                                // goods, added to the shared list. This makes the exclusion
                                // visible from the variant's side too.
                                if (!incompatible.Exists(x => (x.GoodsIC == variant.IC && x.GoodsU == variant.U) || (x.IncompatibleGoodsIC == variant.IC && x.IncompatibleGoodsU == variant.U)))
                                {
                                    IQIIncompatibleGoods v = EntityHelper.CreateNewEntity<IQIIncompatibleGoods>();

                                    v.GoodsIC = goodsIC;
                                    v.GoodsU = goodsU;
                                    v.IncompatibleGoodsIC = variant.IC;
                                    v.IncompatibleGoodsU = variant.U;

                                    incompatible.Add(v);
                                }
                            }
                        }
                    }
                    else
                    {
                        incompatibleGoods.Add(string.Format("{0}_{1}", iic, iu));
                    }
                }
                return incompatibleGoods;
            }

            public static List<string> GetIncompatibleGoods(long ic, int u)
            {
                TELVINIA.Utils.Data.Condition searchCondition = PortalUtils.AddICUCondition(null, "GoodsIC", "GoodsU", ic, u);
                // The second pair is OR-ed, so records naming the goods in either column are
                // returned.
                searchCondition = PortalUtils.AddICUCondition(searchCondition, "IncompatibleGoodsIC", "IncompatibleGoodsU", ic, u, LogicalOperator.Or);
                IQIIncompatibleGoods[] incompatible = EntityHelper.GetEntities<IQIIncompatibleGoods>(searchCondition);
                List<string> incompatibleGoods = null;
                if (incompatible != null)
                {
                    incompatibleGoods = new List<string>();
                    foreach (var i in incompatible)
                    {
                        if (i.GoodsIC == ic && i.GoodsU == u)
                            incompatibleGoods.Add(string.Format("{0}_{1}", i.IncompatibleGoodsIC, i.IncompatibleGoodsU));
                        else
                            incompatibleGoods.Add(string.Format("{0}_{1}", i.GoodsIC, i.GoodsU));
                    }
                }
                // The result is null when the query returns null, and an empty list only when it
                // returns an empty array.
                return incompatibleGoods;
            }

            public static List<Tuple<IGoods, decimal, decimal, List<string>>> FindAllRelatedServicesForOrder(IQIBasket basket)
            {
                if (basket != null && basket.Items != null && basket.Items.Length > 0)
                {
                    decimal quantitySum = 0;
                    decimal priceSum = 0;
                    List<Tuple<IGoods, decimal, decimal, List<string>>> result = null;

                    var basketItems = (basket as IBasket)?.GetItems(true, true);
                    if (basketItems == null || basketItems.Length == 0)
                        return null;

                    // Order-level services are left out of the order totals, so the sums cover
                    // products and item-level services.
                    var availableProducts = basketItems.Where(x => (x.Goods as IQIGoods).GoodsType < GoodsType.OrderRelated_ServiceFree || (x.Goods as IQIGoods).GoodsType > GoodsType.OrderRelated_ServiceBilling).ToArray();
                    for (int i = 0; i < availableProducts.Length; i++)
                    {
                        IQIBasketItem availableProduct = (availableProducts[i] as IQIBasketItem);

                        // Child items, those with a ParentInternalID, are skipped, so their
                        // amounts are not counted twice on top of their parent.
                        if (availableProduct.ParentInternalID != null)
                            continue;

                        decimal quantity = EntityHelper.GetEntityProperty<decimal>(availableProduct, "Quantity");
                        decimal priceAmount = EntityHelper.GetEntityProperty<decimal>(availableProduct, "TotalPrice");
                        quantitySum += quantity;
                        priceSum += priceAmount;
                    }

                    string sortBy = PortalController.Configuration.GetConfigurationValue("OrderServices", "SortBy", "Name");

                    // Only goods typed within the
                    // OrderRelated_ServiceFree..OrderRelated_ServiceBilling range are offered for
                    // the whole order.
                    TELVINIA.Utils.Data.Condition basketFilter = new SqlEntityCondition("GoodsType", GoodsType.OrderRelated_ServiceFree, ComparsionOperator.GreaterThanOrEqual);
                    basketFilter = basketFilter.And("GoodsType", GoodsType.OrderRelated_ServiceBilling, ComparsionOperator.LessThanOrEqual);

                    IGoods[] relatedGoods = EntityHelper.GetEntities<IGoods>(basketFilter, sortBy, int.MaxValue);
                    if (relatedGoods != null)
                    {
                        result = new List<Tuple<IGoods, decimal, decimal, List<string>>>();

                        var availableServices = basketItems.Where(x => (x.Goods as IQIGoods).GoodsType >= GoodsType.ServiceRelated_ServiceFree && (x.Goods as IQIGoods).GoodsType <= GoodsType.ServiceRelated_ServiceBilling).ToArray();
                        
                        TELVINIA.Utils.Data.Condition searchCondition = null;
                        for (int i = 0; i < relatedGoods.Length; i++)
                        {
                            IQIGoods goods = relatedGoods[i] as IQIGoods;
                            long goodsIC = goods.IC;
                            int goodsU = goods.U;
                            searchCondition = PortalUtils.AddICUCondition(searchCondition, "GoodsIC", "GoodsU", goodsIC, goodsU);
                            searchCondition = PortalUtils.AddICUCondition(searchCondition, "IncompatibleGoodsIC", "IncompatibleGoodsU", goodsIC, goodsU);
                        }
                        IQIIncompatibleGoods[] incompatibleArray = EntityHelper.GetEntities<IQIIncompatibleGoods>(searchCondition);

                        for (int i = 0; i < relatedGoods.Length; i++)
                        {
                            IQIGoods goods = relatedGoods[i] as IQIGoods;
                            long ic = goods.IC;
                            int u = goods.U;

                            if (availableServices.Any(x => (x as IQIBasketItem).GoodsIC == ic && (x as IQIBasketItem).GoodsU == u))
                                continue; //nebude se nabízet služba která je již v košíku

                            List<string> incompatibleGoods = new List<string>();
                            if (incompatibleArray != null)
                            {
                                var items = incompatibleArray.Where(x => (x.GoodsIC == ic && x.GoodsU == u) || (x.IncompatibleGoodsIC == ic && x.IncompatibleGoodsU == u));
                                foreach (var item in items)
                                {
                                    if (item.GoodsIC == ic && item.GoodsU == u)
                                        incompatibleGoods.Add(string.Format("{0}_{1}", item.IncompatibleGoodsIC, item.IncompatibleGoodsU));
                                    else
                                        incompatibleGoods.Add(string.Format("{0}_{1}", item.GoodsIC, item.GoodsU));
                                }
                            }
                            // Every order service carries the same quantity and price sums taken
                            // from the whole basket.
                            result.Add(new Tuple<IGoods, decimal, decimal, List<string>>(goods, quantitySum, priceSum, incompatibleGoods));
                        }
                    }
                    return result;
                }
                return null;
            }

            public static IBasketItem[] GetRelatedServicesInBasket()
            {
                return GetRelatedServicesInBasket(GetBasket());
            }

            public static IBasketItem[] GetRelatedServicesInBasket(IBasket basket)
            {
                IBasketItem[] basketItems = basket.GetItems(false, true);
                // This relies on the enum order: it returns every item from ServiceRelated through
                // OrderRelated_ServiceBilling, which covers both item-level and order-level
                // services.
                basketItems = basketItems.Where(x => (x.Goods as IQIGoods).GoodsType >= GoodsType.ServiceRelated && (x.Goods as IQIGoods).GoodsType <= GoodsType.OrderRelated_ServiceBilling).ToArray();
                return basketItems;
            }

        }
    }
}
