/*
 * Builds the shipment and payment options offered for the current basket and user, and records the
 * user's choice on the basket. GetPaymentsShipments totals the basket and measures its dimensions
 * and weight. It then picks shipment methods, matches each to at most one shipment service by its
 * limits, derives the payment methods and their services, and links payments to shipments through
 * the relation table. SetPaymentShipment rebuilds these lists and accepts only an id that one of
 * the built definitions carries. It then puts the service into the basket under
 * "System.ShipmentSvc" or "System.PaymentSvc" and persists the id per user.
 * GetPaymentShipmentServices reads those basket entries back, falling back to the persisted ids,
 * which GetPaymentShipmentService parses in the "IC,U;IC,U" form that the definitions' id fields
 * use.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Configuration;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Представляет методы для работы с интернет-магазином.
    /// </summary>
    public partial class ShopController : IShopController
    {
        /// <summary>
        /// Класс, инкапсулирующий в себе методы для работы с доставкой и оплатой.
        /// </summary>
        public static partial class PaymentShipment
        {
            /// <summary>
            /// Возвращает списки информации по возможным способам доставки и оплаты.
            /// </summary>
            /// <param name="shipmentDefs">На выходе - информация по доставке.</param>
            /// <param name="paymentDefs">На выходе - информация по оплате.</param>
            public static void GetPaymentsShipments(out IList<ShipmentDef> shipmentDefs,
                    out IList<PaymentDef> paymentDefs)
            {
                // Both outputs start as null, so the early return taken when no shipment method is
                // available leaves both lists null; isOfferedShipment and isOfferedPayment return
                // false for a null list.
                shipmentDefs = null;
                paymentDefs = null;
                // The weight loop below pairs filteredGoods[i] with basket.Items[i] by index, so
                // both sequences must list the basket lines in the same order.
                IGoods[] filteredGoods = Goods.GetGoodsListFromBasket();
                IQIBasket basket = Basket.GetBasket() as IQIBasket;
                decimal basketSummWithVAT, basketSummWithoutVAT, pp0, pp1, tpp;
                decimal weightCoefficient;
                int quantity;
                Basket.GetBasketInfo(true, out quantity, out weightCoefficient,
                    out basketSummWithoutVAT, out basketSummWithVAT, out pp0, out pp1);

                // When the portal's prices include VAT, the discounted total is computed from the
                // VAT-inclusive sum; otherwise it uses the net sum. In both cases pp0 and pp1 feed
                // the discount.
                if (PortalController.Settings.ISPricesInclVAT)
                    tpp = Basket.GetTotalPriceWithDiscount(basketSummWithVAT, pp0, pp1);
                else
                    tpp = Basket.GetTotalPriceWithDiscount(basketSummWithoutVAT, pp0, pp1);
                // orderPrice is the one figure compared with LimitPrice for both shipment services
                // and payment services further down.
                decimal orderPrice = userToAccountingShopPrice(tpp);

                // The third element of the returned array is kept as mass and compared with each
                // service's LimitDimension; the whole array goes to CompareMaxDimensions when
                // methods are filtered.
                decimal[] dim = basket.GetMaxDimensions();
                decimal mass = dim[2];
                // Weight sums Weight times Quantity over the lines whose goods have a positive
                // weight. Example: two lines, weight 1.5 with quantity 2 and weight 0 with
                // quantity 3, give 3.0.
                decimal weight = 0m;
                for (int i = 0; i < filteredGoods.Length; i++)
                {
                    IQIGoods goods = filteredGoods[i] as IQIGoods;
                    // Goods with zero or negative weight add nothing.
                    if (goods.Weight > 0m)
                    {
                        IBasketItem bItem = basket.Items[i];
                        decimal wgt, qtt;
                        // If either property cannot be read, that line adds nothing to the total.
                        if (EntityHelper.TryGetEntityProperty(goods, "Weight", out wgt) &&
                            EntityHelper.TryGetEntityProperty(bItem, "Quantity", out qtt))
                            weight += wgt * qtt;
                    }
                }

                // The list stays null until a source yields methods. Each fallback below is tried
                // only while the list is null or empty.
                List<IShipmentMethod> shipmentMethods = null;
                FENDANIA.Portal.IQIUser user = PortalController.GetUser() as FENDANIA.Portal.IQIUser;
                // The login type defaults to Any and is narrowed to Anonymous, Organization or
                // Person. It is reused when payment methods are chosen.
                AllowedLoginType allowedLoginType = AllowedLoginType.Any;
                // The setting is read once and parsed as an integer bit mask. The Shipment bit and
                // the Payment bit are tested separately. A missing or non-numeric value switches
                // both preferences off.
                object userPreferredPP = PortalController.Configuration.GetConfigurationValue("eShop",
                    "UsePreferredPaymentShipmentMethod");
                // Set only when the organization's preferred shipment method was found and added.
                // While it is true, the dimension filter below is skipped.
                bool selectedPreferredPayment = false;
                // The anonymous check comes first. A signed-in user with a positive OrganizationIC
                // is treated as an organization even if PersonIC is also set.
                if (user.IsAnonymous)
                    allowedLoginType = AllowedLoginType.Anonymous;
                else if (user.OrganizationIC > 0)
                {
                    allowedLoginType = AllowedLoginType.Organization;
                    // When the cast gives null, no organization-specific list is built and the
                    // login-type fallback runs with the Organization type.
                    IQIOrganization org = user.Organization as IQIOrganization;
                    if (org != null)
                    {
                        int preferredPP;
                        // The test passes only when every bit of
                        // UsePreferredPaymentShipment.Shipment is set in the parsed value.
                        if (userPreferredPP != null && int.TryParse(userPreferredPP.ToString(), out preferredPP) &&
                            ((preferredPP & (int)UsePreferredPaymentShipment.Shipment) ==
                             (int)UsePreferredPaymentShipment.Shipment))
                        {
                            // The list is created empty. If the preferred method is not found it
                            // stays empty, and IsNullOrEmpty treats that like null, so the
                            // organization's allowed methods are tried next.
                            shipmentMethods = new List<IShipmentMethod>();
                            IShipmentMethod sm = GetShipmentMethod(org.PreferredShipmentMethodIC, org.PreferredShipmentMethodU);
                            if (sm != null)
                            {
                                shipmentMethods.Add(sm);
                                selectedPreferredPayment = true;
                            }
                        }

                        // Second source: the shipment methods allowed for this organization.
                        if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(shipmentMethods))
                        {
                            IShipmentMethod[] allowedShipmentMethods = GetShipmentMethods(org);
                            if(!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(allowedShipmentMethods))
                                shipmentMethods = new List<IShipmentMethod>(allowedShipmentMethods);
                        }
                    }
                }
                else if (user.PersonIC > 0)
                    allowedLoginType = AllowedLoginType.Person;
                // Last source: the methods allowed for the login type. For anonymous, person and
                // Any users this is the only source.
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(shipmentMethods))
                {
                    IShipmentMethod[] allowedShipmentMethods = GetShipmentMethods(allowedLoginType);
                    if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(allowedShipmentMethods))
                        shipmentMethods = new List<IShipmentMethod>(allowedShipmentMethods);
                }
                // With no shipment methods at all, the method returns before any payment list is
                // built, leaving both outputs null.
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(shipmentMethods))
                    return;
                if (!selectedPreferredPayment)
                {
                    // The loop walks backwards so that RemoveAt does not shift entries not yet
                    // visited. Methods whose CompareMaxDimensions rejects the basket's dimensions
                    // and weight are dropped. The list may end empty, giving an empty shipmentDefs
                    // while payments are still computed.
                    for (int i = shipmentMethods.Count - 1; i >= 0; i--)
                    {
                        IQIShipmentMethod method = shipmentMethods[i] as IQIShipmentMethod;
                        if (!method.CompareMaxDimensions(dim, weight))
                            shipmentMethods.RemoveAt(i);
                    }
                }
                // Holds the services that belong to a remaining method and whose every non-empty
                // limit is at least the order's price, mass and weight. An empty limit counts as
                // no limit.
                List<IQIShipmentService> filteredShipmentServices = new List<IQIShipmentService>();
                // A null result leaves the filtered list empty, so every method ends up with a
                // definition that has no service.
                IQIShipmentService[] allShipmentServices = GetAllShipmentServices();
                if (allShipmentServices != null)
                {
                    for (int j = 0; j < allShipmentServices.Length; j++)
                    {
                        IQIShipmentService service = allShipmentServices[j];
                        bool isValid = false;
                        // A service belongs to a method when both the IC and the U values match.
                        for (int i = 0; i < shipmentMethods.Count; i++)
                        {
                            IQIShipmentMethod method = shipmentMethods[i] as IQIShipmentMethod;
                            if (service.ShipmentMethodIC == method.IC && service.ShipmentMethodU == method.U)
                            {
                                isValid = true;
                                break;
                            }
                        }
                        if (!isValid)
                            continue;

                        // Example: with LimitPrice 1000, empty LimitWeight and LimitDimension 50,
                        // an order of 800 with mass 40 keeps the service, while an order of 1200
                        // drops it. A limit equal to the order value still passes.
                        if ((service.IsPropertyEmpty("LimitPrice") || service.LimitPrice >= orderPrice) &&
                            (service.IsPropertyEmpty("LimitDimension") || service.LimitDimension >= mass) &&
                            (service.IsPropertyEmpty("LimitWeight") || service.LimitWeight >= weight))
                        {
                            filteredShipmentServices.Add(service);
                        }
                    }
                }

                // One definition is added per remaining method, in method order, whether or not a
                // service matched it.
                shipmentDefs = new List<ShipmentDef>();
                for (int i = 0; i < shipmentMethods.Count; i++)
                {
                    IQIShipmentMethod method = shipmentMethods[i] as IQIShipmentMethod;
                    List<IQIShipmentService> tempServices = new List<IQIShipmentService>();

                    // p0 collects services with no limits at all. p1, p2 and p3 keep the services
                    // with the smallest positive LimitPrice, LimitDimension and LimitWeight
                    // respectively, including every service tied at that minimum.
                    List<IQIShipmentService>
                        p0Services = new List<IQIShipmentService>(),
                        p1Services = new List<IQIShipmentService>(),
                        p2Services = new List<IQIShipmentService>(),
                        p3Services = new List<IQIShipmentService>();
                    for (int j = 0; j < filteredShipmentServices.Count; j++)
                    {
                        IQIShipmentService service = filteredShipmentServices[j];

                        if (service.ShipmentMethodIC == method.IC && service.ShipmentMethodU == method.U)
                        {

                            if (service.IsPropertyEmpty("LimitPrice") && service.IsPropertyEmpty("LimitDimension")
                                && service.IsPropertyEmpty("LimitWeight"))
                            {
                                // Running minimum: the first service starts the list, a smaller
                                // value replaces it, and an equal value joins it. Example: limits
                                // 500, 300, 300 give [500], then [300a], then [300a, 300b].
                                if (p0Services.Count == 0)
                                    p0Services.Add(service);
                                else if (service.LimitPrice < p0Services[0].LimitPrice)
                                {
                                    p0Services.Clear();
                                    p0Services.Add(service);
                                }
                                else if (service.LimitPrice == p0Services[0].LimitPrice)
                                    p0Services.Add(service);
                            }
                            else
                            {
                                // A service with several limits can enter p1, p2 and p3 at the
                                // same time, which the counting step below relies on.
                                if (!service.IsPropertyEmpty("LimitPrice") && service.LimitPrice > 0)
                                {
                                    if (p1Services.Count == 0)
                                        p1Services.Add(service);
                                    else if (service.LimitPrice < p1Services[0].LimitPrice)
                                    {
                                        p1Services.Clear();
                                        p1Services.Add(service);
                                    }
                                    else if (service.LimitPrice == p1Services[0].LimitPrice)
                                        p1Services.Add(service);
                                }

                                // Dimension limits take part only when mass is positive, and
                                // weight limits only when weight is positive.
                                if (mass > 0 && !service.IsPropertyEmpty("LimitDimension") && service.LimitDimension > 0)
                                {
                                    if (p2Services.Count == 0)
                                        p2Services.Add(service);
                                    else if (service.LimitDimension < p2Services[0].LimitDimension)
                                    {
                                        p2Services.Clear();
                                        p2Services.Add(service);
                                    }
                                    else if (service.LimitDimension == p2Services[0].LimitDimension)
                                        p2Services.Add(service);
                                }

                                if (weight > 0 && !service.IsPropertyEmpty("LimitWeight") && service.LimitWeight > 0)
                                {
                                    if (p3Services.Count == 0)
                                        p3Services.Add(service);
                                    else if (service.LimitWeight < p3Services[0].LimitWeight)
                                    {
                                        p3Services.Clear();
                                        p3Services.Add(service);
                                    }
                                    else if (service.LimitWeight == p3Services[0].LimitWeight)
                                        p3Services.Add(service);
                                }
                            }
                        }
                    }

                    // Services without limits are used only when no limited service qualified in
                    // any of the three lists.
                    if (p1Services.Count == 0 && p2Services.Count == 0 && p3Services.Count == 0)
                        tempServices = p0Services;
                    else
                    {
                        // Counts how many of p1, p2 and p3 contain each service and keeps those
                        // with the highest count. Example: A in p1 and p3 and B in p2 give A=2 and
                        // B=1, so only A is kept.
                        int maxQuantityPrice = 0;
                        // The same service object taken from filteredShipmentServices is found
                        // again as a key, which is how one service collects counts from several
                        // lists.
                        Dictionary<IQIShipmentService, int> hashtable = new Dictionary<IQIShipmentService, int>();
                        for (int j = 0; j < p1Services.Count; j++)
                        {
                            IQIShipmentService service = p1Services[j];
                            int serviceQuantity;
                            if (hashtable.TryGetValue(service, out serviceQuantity))
                            {
                                serviceQuantity = ++serviceQuantity;
                                hashtable[service] = serviceQuantity;
                                if (serviceQuantity > maxQuantityPrice)
                                    maxQuantityPrice = serviceQuantity;
                            }
                            else
                            {
                                hashtable.Add(service, 1);
                                // maxQuantityPrice starts at 0, so the first service added raises
                                // it to 1.
                                if (maxQuantityPrice == 0)
                                    maxQuantityPrice = 1;
                            }
                        }
                        // The same counting for the dimension list.
                        for (int j = 0; j < p2Services.Count; j++)
                        {
                            IQIShipmentService service = p2Services[j];
                            int serviceQuantity;
                            if (hashtable.TryGetValue(service, out serviceQuantity))
                            {
                                serviceQuantity = ++serviceQuantity;
                                hashtable[service] = serviceQuantity;
                                if (serviceQuantity > maxQuantityPrice)
                                    maxQuantityPrice = serviceQuantity;
                            }
                            else
                            {
                                hashtable.Add(service, 1);
                                if (maxQuantityPrice == 0)
                                    maxQuantityPrice = 1;
                            }
                        }
                        // The same counting for the weight list.
                        for (int j = 0; j < p3Services.Count; j++)
                        {
                            IQIShipmentService service = p3Services[j];
                            int serviceQuantity;
                            if (hashtable.TryGetValue(service, out serviceQuantity))
                            {
                                serviceQuantity = ++serviceQuantity;
                                hashtable[service] = serviceQuantity;
                                if (serviceQuantity > maxQuantityPrice)
                                    maxQuantityPrice = serviceQuantity;
                            }
                            else
                            {
                                hashtable.Add(service, 1);
                                if (maxQuantityPrice == 0)
                                    maxQuantityPrice = 1;
                            }
                        }

                        // Every service whose count equals the maximum becomes a candidate, so
                        // ties pass on to the price comparison.
                        foreach (KeyValuePair<IQIShipmentService, int> pair in hashtable)
                        {
                            if (pair.Value == maxQuantityPrice)
                                tempServices.Add(pair.Key);
                        }
                    }

                    // With no candidates, the method gets a definition without a service in the
                    // else branch.
                    if (tempServices.Count > 0)
                    {
                        IQIShipmentService tempService = null;
                        if (tempServices.Count > 1)
                        {
                            // pr starts at decimal.MaxValue, so the first priced candidate wins
                            // and a later one replaces it only if it is strictly cheaper. Among
                            // equal prices the first one enumerated stays. The price is that of
                            // the service's goods item for a quantity of 1.
                            decimal pr = decimal.MaxValue;
                            for (int j = 0; j < tempServices.Count; j++)
                            {
                                IQIShipmentService service = tempServices[j];
                                decimal servicePrice = Goods.GetGoodsOrganizationPrice(service.ShipmentGoodsItem, 1.0m);
                                if (servicePrice < pr)
                                {
                                    pr = servicePrice;
                                    tempService = service;
                                }
                            }
                        }
                        else
                            tempService = tempServices[0];
                        ShipmentDef item;
                        // tempService is still null here only if no candidate's price came out
                        // below decimal.MaxValue.
                        if (tempService == null)
                        {
                            // Without a service the id is just "IC,U" of the method. With one, the
                            // goods item is appended: method 12,3 with goods 45,7 gives id
                            // "12,3;45,7", while dataId stays "12,3".
                            item = new ShipmentDef
                            {
                                id = String.Format("{0},{1}", method.IC, method.U),
                                dataId = string.Format("{0},{1}", method.IC, method.U),
                                Method = method,
                                text = method.ShipmentMethodName
                            };
                        }
                        else
                        {
                            IQIGoods tg = tempService.ShipmentGoodsItem;
                            item = new ShipmentDef
                            {
                                id = String.Format("{0},{1};{2},{3}", method.IC, method.U, tg.IC, tg.U),
                                dataId = string.Format("{0},{1}", method.IC, method.U),
                                Method = method,
                                text = method.ShipmentMethodName,
                                Service = tempService,
                            };
                        }

                        // tpId is empty when the method has no transport process (IC 0); otherwise
                        // it is "IC,U" of that process.
                        item.tpId = method.TransportProcessIC == 0
                            ? String.Empty
                            : String.Format("{0},{1}", method.TransportProcessIC, method.TransportProcessU);
                        shipmentDefs.Add(item);
                    }
                    else
                        shipmentDefs.Add(new ShipmentDef
                        {
                            id = String.Format("{0},{1}", method.IC, method.U),
                            dataId = string.Format("{0},{1}", method.IC, method.U),
                            Method = method,
                            text = method.ShipmentMethodName,
                            tpId = method.TransportProcessIC == 0
                            ? String.Empty
                            : String.Format("{0},{1}", method.TransportProcessIC, method.TransportProcessU)
                        });
                }

                // Payment methods come from the same kind of chain: the organization's preferred
                // method when the Payment bit is set, then methods for the organization, then
                // methods for the login type.
                List<IPaymentMethod> paymentMethods = null;
                if (allowedLoginType == AllowedLoginType.Organization)
                {
                    IQIOrganization org = user.Organization as IQIOrganization;

                    // The same bit test as for shipment, here with the Payment flag. A preferred
                    // payment method still passes through the online-payment filter below.
                    if (userPreferredPP != null && int.TryParse(userPreferredPP.ToString(), out var preferredPP) &&
                        ((preferredPP & (int) UsePreferredPaymentShipment.Payment) ==
                         (int) UsePreferredPaymentShipment.Payment))
                    {
                        paymentMethods = new List<IPaymentMethod>();
                        IPaymentMethod ppMethod = GetPaymentMethod(org.PreferredPaymentMethodIC, org.PreferredPaymentMethodU);
                        if (ppMethod != null)
                        {
                            paymentMethods.Add(ppMethod);
                        }
                    }

                    if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(paymentMethods))
                    {
                        // The shipment list passed here is the one after dimension filtering, so
                        // the relation table limits payments to those linked to the shipments
                        // actually offered.
                        paymentMethods = new List<IPaymentMethod>(GetPaymentMethodsForShipments(shipmentMethods,
                            allowedLoginType, org));
                    }
                }

                // Also catches the case where the organization path produced an empty list.
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(paymentMethods))
                {
                    paymentMethods = new List<IPaymentMethod>(GetPaymentMethodsForShipments(shipmentMethods,
                        allowedLoginType));
                }

                // When the current user lacks the "OnlinePayment" function, every method with a
                // non-empty PaymentType is removed. The loop walks backwards so removals do not
                // skip entries.
                if (!PortalController.Security.CheckAllowedFunction("OnlinePayment"))
                {
                    for (int i = paymentMethods.Count - 1; i >= 0; i--)
                    {
                        IPaymentMethod method = paymentMethods[i];
                        if (!method.IsPropertyEmpty("PaymentType"))
                            paymentMethods.RemoveAt(i);
                    }
                }

                // Stays null when there are no payment services, in which case each payment
                // definition is built without one. Unlike shipment services, these are not
                // pre-filtered; the limit is checked per method below.
                List<IQIPaymentService> filteredPaymentServices = null;
                IQIPaymentService[] allPaymentServices = GetAllPaymentServices();
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(allPaymentServices))
                {
                    filteredPaymentServices = new List<IQIPaymentService>(allPaymentServices);
                }

                // One definition per remaining payment method, in list order.
                paymentDefs = new List<PaymentDef>();
                for (int i = 0; i < paymentMethods.Count; i++)
                {
                    IQIPaymentMethod method = paymentMethods[i] as IQIPaymentMethod;
                    IQIPaymentService tempService = null;
                    if (filteredPaymentServices != null)
                    {
                        for (int j = 0; j < filteredPaymentServices.Count; j++)
                        {
                            IQIPaymentService service = filteredPaymentServices[j];
                            if (service.PaymentMethodIC != method.IC || service.PaymentMethodU != method.U)
                                continue;
                            // Picks this method's service with the smallest LimitPrice that is
                            // still at least orderPrice. Example: limits 500, 1000 and 2000 with
                            // an order of 800 pick 1000. Ties keep the first one found.
                            if (service.LimitPrice >= orderPrice)
                            {
                                if (tempService == null || service.LimitPrice < tempService.LimitPrice)
                                {
                                    tempService = service;
                                }
                            }
                        }
                    }

                    PaymentDef item;
                    if (tempService == null)
                    {
                        item = new PaymentDef
                        {
                            id = String.Format("{0},{1}", method.IC, method.U),
                            dataId = string.Format("{0},{1}", method.IC, method.U),
                            Method = method,
                            text = method.PaymentMethodName
                        };
                    }
                    else
                    {
                        // The id gets the same "IC,U;goodsIC,goodsU" form as shipment ids, which
                        // GetPaymentShipmentService parses.
                        IQIGoods tg = tempService.PaymentGoodsItem;
                        item = new PaymentDef
                        {
                            id = String.Format("{0},{1};{2},{3}", method.IC, method.U, tg.IC, tg.U),
                            dataId = string.Format("{0},{1}", method.IC, method.U),
                            Method = method,
                            text = method.PaymentMethodName,
                            Service = tempService
                        };
                    }

                    paymentDefs.Add(item);
                }

                // For each shipment definition, collects the ids of the payment definitions linked
                // to its method in the relation table. With no relation rows, PaymentsIds is left
                // untouched everywhere.
                IQIRelatedPaymentShipmentMethod[] allRelatedPaymentShipmentMethods = getAllRelatedPaymentShipmentMethods();
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(allRelatedPaymentShipmentMethods))
                {
                    // The buffer is cleared for each shipment and copied with ToArray, so reusing
                    // it does not alter arrays already assigned.
                    List<string> pays = new List<string>();
                    for (int i = 0; i < shipmentDefs.Count; i++)
                    {
                        ShipmentDef item = shipmentDefs[i];
                        pays.Clear();

                        for (int j = 0; j < allRelatedPaymentShipmentMethods.Length; j++)
                        {
                            IQIRelatedPaymentShipmentMethod rpsm = allRelatedPaymentShipmentMethods[j];
                            if (item.Method.IC == rpsm.ShipmentMethodIC && item.Method.U == rpsm.ShipmentMethodU)
                            {
                                for (int k = 0; k < paymentDefs.Count; k++)
                                {
                                    PaymentDef pd = paymentDefs[k];
                                    if (pd.Method.IC == rpsm.PaymentMethodIC && pd.Method.U == rpsm.PaymentMethodU)
                                    {
                                        pays.Add(pd.id);
                                    }
                                }
                            }
                        }

                        // A shipment with no linked payment among the offered ones keeps its
                        // PaymentsIds unset.
                        if (pays.Count > 0)
                            item.PaymentsIds = pays.ToArray();
                    }
                }
            }

            /// <summary>
            /// Возвращает список разрешенных методов оплаты.
            /// </summary>
            /// <param name="shipmentMethods">Список методов, которыми осуществляется доставка.</param>
            /// <param name="allowedLoginType">Тип авторизации для фильтрации методов оплаты.</param>
            /// <returns>Список разрешенных методов оплаты.</returns>
            public static IPaymentMethod[] GetPaymentMethodsForShipments(IList<IShipmentMethod> shipmentMethods,
                AllowedLoginType allowedLoginType)
            {
                // Passes a null organization, so only the methods for the login type are
                // considered.
                return GetPaymentMethodsForShipments(shipmentMethods, allowedLoginType, null);
            }
            /// <summary>
            /// Возвращает список разрешенных методов оплаты.
            /// </summary>
            /// <param name="shipmentMethods">Список методов, которыми осуществляется доставка.</param>
            /// <param name="allowedLoginType">Тип авторизации для фильтрации методов оплаты.</param>
            /// <param name="organization">Организация</param>
            /// <returns>Список разрешенных методов оплаты.</returns>
            public static IPaymentMethod[] GetPaymentMethodsForShipments(IList<IShipmentMethod> shipmentMethods,
                AllowedLoginType allowedLoginType, IQIOrganization organization)
            {
                // alt is used as a bit mask against each payment method's AllowedLoginType.
                int alt = (int)allowedLoginType;
                IQIRelatedPaymentShipmentMethod[] relatedPaymentShipmentMethods = getAllRelatedPaymentShipmentMethods();
                IPaymentMethod[] paymentMethods = null;
                // The organization's own payment methods come first; the methods for the login
                // type are the fallback when it has none.
                if(allowedLoginType == AllowedLoginType.Organization && organization != null)
                    paymentMethods = GetPaymentMethods(organization);
                if(TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(paymentMethods))
                    paymentMethods = GetPaymentMethods(allowedLoginType);

                List<IPaymentMethod> availablePaymentMethods = new List<IPaymentMethod>();
                // With no relation rows at all, every payment method is returned without the
                // login-type bit check.
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(relatedPaymentShipmentMethods))
                {
                    if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(paymentMethods))
                        availablePaymentMethods.AddRange(paymentMethods);
                }
                else
                {
                    // For each shipment method, the payment methods linked to it that pass the
                    // login check are added once each.
                    for (int i = 0; i < shipmentMethods.Count; i++)
                    {
                        IQIShipmentMethod shipmentMethod = shipmentMethods[i] as IQIShipmentMethod;
                        bool found = false;
                        for (int j = 0; j < relatedPaymentShipmentMethods.Length; j++)
                        {
                            IQIRelatedPaymentShipmentMethod relatedPS = relatedPaymentShipmentMethods[j];
                            if (relatedPS.ShipmentMethodIC != shipmentMethod.IC || relatedPS.ShipmentMethodU != shipmentMethod.U)
                                continue;
                            found = true;
                            for (int k = 0; k < paymentMethods.Length; k++)
                            {
                                IQIPaymentMethod method = paymentMethods[k] as IQIPaymentMethod;
                                if (method.IC == relatedPS.PaymentMethodIC && method.U == relatedPS.PaymentMethodU)
                                {
                                    // Any accepts every method; any other type requires all of its
                                    // bits to be set in the method's AllowedLoginType.
                                    if (allowedLoginType == AllowedLoginType.Any ||
                                         (method.AllowedLoginType & alt) == alt)
                                    {
                                        if (!availablePaymentMethods.Contains(method))
                                            availablePaymentMethods.Add(method);
                                        // Stops scanning payment methods for this relation row
                                        // once a match has been accepted.
                                        break;
                                    }
                                }
                            }
                        }
                        // If any shipment method has no relation row, the filtered result is
                        // discarded and all payment methods are returned. found is true even when
                        // the rows it has match no permitted payment.
                        if (!found)
                        {
                            availablePaymentMethods.Clear();
                            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(paymentMethods))
                                availablePaymentMethods.AddRange(paymentMethods);
                            break;
                        }
                    }
                }
                // Always a new array, possibly empty. For example, an empty shipment list with
                // existing relation rows yields an empty array.
                return availablePaymentMethods.ToArray();
            }

            /// <summary>
            /// Возвращает сервис доставки для указанного ИКУ.
            /// </summary>
            /// <param name="shipmentMethodIC">ИК способа доставки.</param>
            /// <param name="shipmentMethodU">Тип способа доставки.</param>
            /// <param name="shipmentGoodsItemIC">ИК объекта, описывающего доставку.</param>
            /// <param name="shipmentGoodsItemU">Тип объекта, описывающего доставку.</param>
            /// <returns>Сервис доставки.</returns>
            public static IQIShipmentService GetShipmentService(long shipmentMethodIC, int shipmentMethodU,
                long shipmentGoodsItemIC,
                int shipmentGoodsItemU)
            {
                IQIShipmentService result = null;
                // A positive goods IC selects the stored service by both the method ICU and the
                // goods ICU. Otherwise an unsaved service entity is built that carries only the
                // method's IC, U and name, matching ids written for methods without a service.
                if (shipmentGoodsItemIC > 0)
                {
                    Condition condition1 = PortalUtils.AddICUCondition("ShipmentMethodIC", "ShipmentMethodU",
                        shipmentMethodIC, shipmentMethodU);
                    Condition condition2 = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", shipmentGoodsItemIC,
                        shipmentGoodsItemU);
                    result = EntityHelper.GetEntity<IQIShipmentService>(
                        condition1.And(condition2));
                }
                else
                {
                    IQIShipmentMethod method =
                        PortalController.Entity.GetEntityByICU<IQIShipmentMethod>(shipmentMethodIC, shipmentMethodU);
                    if (method != null)
                    {
                        // The new entity gets only the three method fields; no goods item is set.
                        IEntity ent = EntityHelper.CreateNewEntity<IQIShipmentService>();

                        ent["ShipmentMethodIC"] = method.IC;
                        ent["ShipmentMethodU"] = method.U;
                        ent["ShipmentMethodName"] = method.ShipmentMethodName;

                        result = ent as IQIShipmentService;
                    }
                }

                return result;
            }

            /// <summary>
            /// Возвращает сервис оплаты для указанного ИКУ.
            /// </summary>
            /// <param name="paymentMethodIC">ИК способа оплаты.</param>
            /// <param name="paymentMethodU">Тип способа оплаты.</param>
            /// <param name="paymentGoodsItemIC">ИК объекта, описывающего оплату.</param>
            /// <param name="paymentGoodsItemU">Тип объекта, описывающего оплату.</param>
            /// <returns>Сервис оплаты.</returns>
            public static IQIPaymentService GetPaymentService(long paymentMethodIC, int paymentMethodU,
                long paymentGoodsItemIC, int paymentGoodsItemU)
            {
                IQIPaymentService result = null;
                // Same two cases as for shipment: look up a stored service by method and goods
                // ICU, or build one from the method alone.
                if (paymentGoodsItemIC > 0)
                {
                    Condition condition1 = PortalUtils.AddICUCondition("PaymentMethodIC", "PaymentMethodU", paymentMethodIC, paymentMethodU);
                    Condition condition2 = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", paymentGoodsItemIC, paymentGoodsItemU);
                    result = EntityHelper.GetEntity<IQIPaymentService>(
                        condition1.And(condition2));
                }
                else
                {
                    // The method is fetched as IPaymentMethod and cast; the result is null if it
                    // is not found or does not implement IQIPaymentService's method interface.
                    IQIPaymentMethod method =
                        PortalController.Entity.GetEntityByICU<IPaymentMethod>(paymentMethodIC, paymentMethodU) as
                            IQIPaymentMethod;
                    if (method != null)
                    {
                        IEntity ent = EntityHelper.CreateNewEntity<IQIPaymentService>();

                        ent["PaymentMethodIC"] = method.IC;
                        ent["PaymentMethodU"] = method.U;
                        ent["PaymentMethodName"] = method.PaymentMethodName;

                        result = ent as IQIPaymentService;
                    }
                }

                return result;
            }



            /// <summary>
            /// Возвращает сервис доставки или оплаты для указанного ID.
            /// </summary>
            /// <typeparam name="T">Тип возвращаемого объекта: <see cref="IQIPaymentService"/> или <see cref="IQIShipmentService"/>.</typeparam>
            /// <param name="id">ИКУ объекта, в формате <c>shipmentMethodIC,shipmentMethodU;shipmentGoodsItemIC,shipmentGoodsItemU</c>.</param>
            /// <returns>Сервис доставки.</returns>
            public static T GetPaymentShipmentService<T>(string id)
            {
                // A null or empty id returns default(T), which is null for these interface types.
                if (!String.IsNullOrEmpty(id))
                {
                    // ikug starts as the whole id and is replaced only when a ';' is present.
                    string iku, ikug = id;
                    long shipmentMethodIC = 0, shipmentGoodsItemIC = 0;
                    int shipmentMethodU = 0, shipmentGoodsItemU = 0;
                    // Splits at the first ';' into a method part and a goods part. Example:
                    // "12,3;45,7" gives method 12,3 and goods 45,7; "12,3" leaves goods at 0,0, so
                    // the service is built from the method alone.
                    int pos = id.IndexOf(";", StringComparison.Ordinal);
                    if (pos > -1)
                    {
                        iku = id.Substring(0, pos);
                        ikug = id.Substring(pos + 1);
                    }
                    else
                        iku = id;

                    // A part without a comma, or with non-numeric text, makes Substring or Parse
                    // throw, so ids must follow the form GetPaymentsShipments writes.
                    int pos1 = iku.IndexOf(",", StringComparison.Ordinal);
                    shipmentMethodIC = long.Parse(iku.Substring(0, pos1));
                    shipmentMethodU = int.Parse(iku.Substring(pos1 + 1));
                    if (pos > -1)
                    {
                        int pos2 = ikug.IndexOf(",", StringComparison.Ordinal);
                        shipmentGoodsItemIC = long.Parse(ikug.Substring(0, pos2));
                        shipmentGoodsItemU = int.Parse(ikug.Substring(pos2 + 1));
                    }

                    // Only IQIPaymentService takes the payment path; any other T goes to the
                    // shipment lookup. The result is cast to T through object.
                    if (typeof(T) == typeof(IQIPaymentService))
                    {
                        return
                            (T)
                                (object)
                                    GetPaymentService(shipmentMethodIC, shipmentMethodU, shipmentGoodsItemIC,
                                        shipmentGoodsItemU);
                    }
                    return
                        (T)
                            (object)
                                GetShipmentService(shipmentMethodIC, shipmentMethodU, shipmentGoodsItemIC,
                                    shipmentGoodsItemU);
                }
                return default(T);
            }

            /// <summary>
            /// Возвращает сервисы доставки и оплаты для текущей корзины.
            /// </summary>
            /// <param name="shipmentService">На выходе - сервис доставки, если есть.</param>
            /// <param name="paymentService">На выходе - сервис оплаты, если есть.</param>
            public static void GetPaymentShipmentServices(out IQIShipmentService shipmentService,
                out IQIPaymentService paymentService)
            {
                // Both outputs are null when there is no basket.
                shipmentService = null;
                paymentService = null;
                IQIBasket basket = Basket.GetBasket() as IQIBasket;
                if (basket == null)
                    return;
                // Services already stored in the basket take precedence; persistence is consulted
                // only for a missing one.
                shipmentService = basket["System.ShipmentSvc"] as IQIShipmentService;
                paymentService = basket["System.PaymentSvc"] as IQIPaymentService;

                IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
                if (persistence != null)
                {
                    if (shipmentService == null)
                    {
                        // The persisted id is restored and copied into the same basket fields that
                        // SetPaymentShipment writes, without checking it against the currently
                        // offered list.
                        shipmentService = GetPaymentShipmentService<IQIShipmentService>(persistence.Get("SelectedShipment",
                            null, PortalController.User.CurrentUserId));
                        if (shipmentService != null)
                        {
                            basket["System.ShipmentSvc"] = shipmentService;
                            basket.ShipmentMethodIC = shipmentService.ShipmentMethodIC;
                            basket.ShipmentMethodU = shipmentService.ShipmentMethodU;
                            basket.ShipmentMethodName = shipmentService.ShipmentMethodName;
                            basket.ShipmentOrderDiscountPct = shipmentService.ShipmentMethod.ShipmentOrderDiscountPct;
                        }
                    }
                    if (paymentService == null)
                    {
                        // Same restore step for the payment selection.
                        paymentService = GetPaymentShipmentService<IQIPaymentService>(persistence.Get("SelectedPayment", null,
                            PortalController.User.CurrentUserId));
                        if (paymentService != null)
                        {
                            basket["System.PaymentSvc"] = paymentService;
                            basket.PaymentMethodIC = paymentService.PaymentMethodIC;
                            basket.PaymentMethodU = paymentService.PaymentMethodU;
                            basket.PaymentMethodName = paymentService.PaymentMethodName;
                            basket.PaymentOrderDiscountPct = paymentService.PaymentMethod.PaymentOrderDiscountPct;
                        }
                    }

                    // The transport location is reloaded from "TransportLocationICU" on every
                    // call. When nothing is stored, the basket's IC and U are reset to 0.
                    long icu0 = 0;
                    int icu1 = 0;
                    string icu = persistence.Get("TransportLocationICU", null, PortalController.User.CurrentUserId);
                    if (!String.IsNullOrEmpty(icu))
                    {
                        PortalUtils.SplitICU(icu, out icu0, out icu1);
                    }

                    basket.TransportLocationIC = icu0;
                    basket.TransportLocationU = icu1;
                }
            }

            /// <summary>
            /// Устанавливает сервисы доставки и оплаты для текущей корзины.
            /// </summary>
            /// <param name="shipmentId">ИКУ сервиса доставки.</param>
            /// <param name="paymentId">ИКУ сервиса оплаты.</param>
            public static void SetPaymentShipment(string shipmentId, string paymentId)
            {
                IQIBasket basket = Basket.GetBasket() as IQIBasket;
                IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
                IList<ShipmentDef> shipmentDefs;
                IList<PaymentDef> paymentDefs;
                // Rebuilds the offer lists so that only an id currently offered for this basket
                // and user is accepted. Any other id, or null lists after an early return, leaves
                // the stored selection unchanged without an error.
                GetPaymentsShipments(out shipmentDefs, out paymentDefs);
                if (!String.IsNullOrEmpty(shipmentId) && isOfferedShipment(shipmentDefs, shipmentId))
                {
                    // If the lookup gives null, a blank service entity is stored instead, so the
                    // basket always receives a service object.
                    IQIShipmentService shipmentService = GetPaymentShipmentService<IQIShipmentService>(shipmentId) ??
                                                         EntityHelper.CreateNewEntity<IQIShipmentService>();
                    basket["System.ShipmentSvc"] = shipmentService;
                    basket.ShipmentMethodIC = shipmentService.ShipmentMethodIC;
                    basket.ShipmentMethodU = shipmentService.ShipmentMethodU;
                    basket.ShipmentMethodName = shipmentService.ShipmentMethodName;
                    basket.ShipmentOrderDiscountPct = shipmentService.ShipmentMethod.ShipmentOrderDiscountPct;

                    // Persisting the id lets GetPaymentShipmentServices restore the choice later.
                    if(persistence != null)
                        persistence.Set("SelectedShipment", null, PortalController.User.CurrentUserId, shipmentId);
                }
                // Same validation and storage for the payment selection.
                if (!String.IsNullOrEmpty(paymentId) && isOfferedPayment(paymentDefs, paymentId))
                {
                    IQIPaymentService paymentService = GetPaymentShipmentService<IQIPaymentService>(paymentId) ??
                                                       EntityHelper.CreateNewEntity<IQIPaymentService>();
                    basket["System.PaymentSvc"] = paymentService;
                    basket.PaymentMethodIC = paymentService.PaymentMethodIC;
                    basket.PaymentMethodU = paymentService.PaymentMethodU;
                    basket.PaymentMethodName = paymentService.PaymentMethodName;
                    basket.PaymentOrderDiscountPct = paymentService.PaymentMethod.PaymentOrderDiscountPct;

                    if (persistence != null)
                        persistence.Set("SelectedPayment", null, PortalController.User.CurrentUserId, paymentId);
                }
            }

            /// <summary>
            /// Requires an exact ordinal match of the whole id, so "12,3" does not match an offered
            /// "12,3;45,7".
            /// </summary>
            private static bool isOfferedShipment(IList<ShipmentDef> defs, string id)
            {
                if (defs == null)
                    return false;
                for (int i = 0; i < defs.Count; i++)
                {
                    if (defs[i] != null && String.Equals(defs[i].id, id, StringComparison.Ordinal))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Same exact id match against the payment definitions.
            /// </summary>
            private static bool isOfferedPayment(IList<PaymentDef> defs, string id)
            {
                if (defs == null)
                    return false;
                for (int i = 0; i < defs.Count; i++)
                {
                    if (defs[i] != null && String.Equals(defs[i].id, id, StringComparison.Ordinal))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Устанавливает транспортный узел для текущей корзины.
            /// </summary>
            /// <param name="values">Наименование и значения полей с транспортными узлами.</param>
            public static void SetTransportLocation(NameValueCollection values)
            {
                // A missing or empty TransportLocationId gives 0 and 0, which are still passed to
                // the two-argument overload.
                string id = values["TransportLocationId"];
                long tlIC = 0;
                int tlU = 0;
                if (!String.IsNullOrEmpty(id))
                {
                    PortalUtils.SplitICU(id, out tlIC, out tlU);
                }

                SetTransportLocation(tlIC, tlU);

                IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
                // For each name in TransportLocationNames, a non-empty submitted value is stored
                // per user and a missing or empty one is removed, so the stored values follow the
                // submitted form. Without a persistence service nothing is stored.
                foreach (string tln in TransportLocationNames)
                {
                    string val = values[tln];
                    if (!string.IsNullOrEmpty(val))
                    {
                        if(persistence!=null)
                            persistence.Set(tln, null, PortalController.User.CurrentUserId, val);
                    }
                    else
                    {
                        if (persistence != null)
                            persistence.Remove(tln, null, PortalController.User.CurrentUserId);
                    }
                }
            }
        }
    }
}
