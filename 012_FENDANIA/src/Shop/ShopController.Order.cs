/*
 * Builds the browser-side purchase-tracking script for a completed order and, when a secret key is
 * configured, also reports the order to Zbozi from the server. AddEcommerceScripts reads order
 * totals and items by property name through an entity property mapper. It appends JavaScript for
 * each configured service (Zbozi, Heureka, Google Analytics) into one StringBuilder in a fixed
 * order: setup and order header, then per-item lines, then the send or track calls. The result is
 * registered as a document-ready script. A per-user persistent flag keyed by the order's
 * InternalID is written at the end, and once set it stops later calls for that order. The private
 * helpers map shipment methods to delivery type names from XML configuration, find the customer
 * email, and strip characters from a string using a configured regex class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
    using System.Xml;
    using TELVINIA.Utils;
    using TELVINIA.Utils.Collections;
    using TELVINIA.Utils.Data;
    using TELVINIA.Utils.Logging;
    using TELVINIA.Utils.Security;
    using TELVINIA.Utils.Web;
    using FENDANIA.Portal;
    using FENDANIA.Portal.Data;
    using FENDANIA.Portal.Security;

namespace FENDANIA.Shop
{
    public partial class ShopController 
    {
        public partial class Order
        {
            public static void AddEcommerceScripts(System.Web.UI.Page page, IQIOrder order)
            {
                // Returns at once if this user already has the EcommerceUsed flag for this order,
                // so reloading the confirmation page does not report the purchase again. The flag
                // is written only at the very end of the method.
                if (!string.IsNullOrEmpty(PortalController.User.GetPersistentData("EcommerceUsed", order.InternalID.ToString())))
                   return;

                // Only requests carrying cver=1 produce scripts. Any other value, or a missing
                // parameter, exits before the flag is set, so a later request with cver=1 can
                // still report the order.
                if (!"1".Equals(page.Request["cver"]))
                    return;

                StringBuilder sb = new StringBuilder();

                string zboziID = PortalController.Configuration.GetConfigurationValue("ZboziEcommerceID");
                string heurekaKey = PortalController.Configuration.GetConfigurationValue("HeurekaEcommerceKey");
                string gaID = PortalController.Configuration.GetConfigurationValue("GAEcommerceID");

                // Each service is switched on just by having a non-empty identifier in
                // configuration. With all three empty, nothing is appended and no script is
                // registered, but the order is still flagged as used.
                bool useZbozi = !string.IsNullOrEmpty(zboziID);
                bool useHeureka = !string.IsNullOrEmpty(heurekaKey);
                bool useGA = !string.IsNullOrEmpty(gaID);

                IEntityPropertyMapper orderMapper = EntityHelper.GetEntityPropertyMapper<IQIOrder>();
                var orderFinalPriceInclVAT = orderMapper.GetProperty<decimal>(order, "FinalPriceInclVAT");
                // Invariant formatting keeps a dot as the decimal separator whatever the server
                // culture, so 1234.5m becomes "1234.5" and never "1234,5", which would break the
                // JavaScript literals.
                string orderFinalPriceInclVATStr = orderFinalPriceInclVAT.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                string orderFinalVATStr = orderMapper.GetProperty<decimal>(order, "FinalVAT").ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                string orderNumber = orderMapper.GetProperty<string>(order, "ShopOrderNumber");
                var orderShipmentPriceInclVAT = orderMapper.GetProperty<decimal>(order, "ShipmentPriceInclVAT");
                // Builds the "IC,U" key that MapDeliveryType looks up; for example, IC 15 and U 2
                // give "15,2".
                string shipmentMethodICU = string.Format("{0},{1}", orderMapper.GetProperty<long>(order, "ShipmentMethodIC"), orderMapper.GetProperty<int>(order, "ShipmentMethodU"));
                string shipmentMethodName = orderMapper.GetProperty<string>(order, "ShipmentMethodName");

                string paymentMethodName = orderMapper.GetProperty<string>(order, "PaymentMethodName");
                var orderPaymentPriceInclVAT = orderMapper.GetProperty<decimal>(order, "PaymentPriceInclVAT");


                OrderInfo orderInfo = null;

                if (useZbozi)
                {
                    // A configured mapping for this shipment method wins. With no match, the
                    // shipment method's own name is sent as the delivery type.
                    string deliveryType = MapDeliveryType(shipmentMethodICU) ?? shipmentMethodName;
                    string pk = PortalController.Configuration.GetConfigurationValue("ZboziSecretKey");
                    string customerEmail = getEmail(order)?.Trim();
                    // The detailed server-side report is prepared only when a secret key exists,
                    // and the stored key is decrypted with AesQI before use. Items are added to
                    // orderInfo later, in the item loop.
                    if (!string.IsNullOrEmpty(pk))
                    {
                        orderInfo = new OrderInfo {
                            PrivateKey = new AesQI().Decrypt(pk),
                            OrderId = orderNumber,
                            Email = customerEmail,
                            DeliveryType = deliveryType,
                            DeliveryPrice = orderShipmentPriceInclVAT,
                            PaymentType = paymentMethodName,
                            OtherCosts = orderPaymentPriceInclVAT,
                        };
                    }
                    sb.AppendFormat("initZboziCZ('{0}');\n", zboziID);
                    // The sandbox switch applies to both the browser script and the server-side
                    // report, so both go to the same environment.
                    if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("ZboziCZSandbox")))
                    {
                        sb.Append("zbozi('useSandbox');\n");
                        if (orderInfo != null)
                            orderInfo.Sandbox = true;
                    }
                    // With a secret key, the script carries only the order number and the SHA-256
                    // hash of the email, because prices, delivery and payment travel in the
                    // server-side report. Without a key, the script itself carries those values.
                    if (!string.IsNullOrEmpty(pk))
                    {
                        sb.AppendFormat("zbozi('setOrder', {{'orderId': '{0}', 'eid': '{1}'}});\n",
                            orderNumber, TELVINIA.Utils.Security.SecTools.GetSHA256(customerEmail, System.Text.UTF8Encoding.UTF8));
                    }
                    else
                    {
                        sb.AppendFormat("zbozi('setOrder', {{'orderId': '{0}', 'deliveryPrice': '{1}', 'otherCosts': '{2}', 'deliveryType': '{3}', 'paymentType': '{4}', 'eid': '{5}'}});\n",
                            orderNumber, orderShipmentPriceInclVAT.ToString(System.Globalization.NumberFormatInfo.InvariantInfo),
                             orderPaymentPriceInclVAT.ToString(System.Globalization.NumberFormatInfo.InvariantInfo), deliveryType, paymentMethodName,
                             TELVINIA.Utils.Security.SecTools.GetSHA256(customerEmail, System.Text.UTF8Encoding.UTF8));
                    }
                }

                if (useHeureka)
                {
                    // Reuses an _hrq queue already defined on the page, and otherwise starts a new
                    // array.
                    sb.Append("var _hrq = _hrq || [];\n");
                    sb.AppendFormat("_hrq.push(['setKey', '{0}']);\n", heurekaKey);
                    sb.AppendFormat("_hrq.push(['setOrderId', '{0}']);\n", orderNumber);
                }

                // With UseOldGA on, item entries are collected as JSON objects into gaOldSb for
                // one gtag purchase event. With it off, gaOldSb stays null and each item becomes
                // its own ga('ec:addProduct') call in sb. The null check on gaOldSb is the switch
                // used in both later places.
                StringBuilder gaOldSb = null;
                if(TELVINIA.Utils.Tools.ToBool(PortalController.Configuration.GetConfigurationValue(null, "UseOldGA", "0")))
                    gaOldSb = new StringBuilder();

                if (useZbozi || useHeureka || useGA)
                {
                    IOrderItem[] items = order.Items;
                    // If the order was loaded without its items, they are fetched from the store
                    // by OrderInternalID. If that also yields nothing, no item lines are written,
                    // but the order-level calls still are.
                    if (items == null || items.Length == 0)
                    {
                        SqlEntityCondition conditionOrder = new SqlEntityCondition("OrderInternalID", order.InternalID, ComparsionOperator.Eq);
                        items = PortalController.Entity.GetEntities<IOrderItem>(conditionOrder);
                    }
                    if (items != null && items.Length > 0)
                    {
                        IEntityPropertyMapper goodsMapper = EntityHelper.GetEntityPropertyMapper<IQIGoods>();
                        IEntityPropertyMapper orderItemMapper = EntityHelper.GetEntityPropertyMapper<IQIOrderItem>();

                        for (int i = 0; i < items.Length; i++)
                        {
                            IQIOrderItem item = items[i] as IQIOrderItem;
                            // If no mapper is registered for the item type, the item itself is
                            // used as its mapper.
                            IEntityPropertyMapper itemMapper = orderItemMapper ?? item as IEntityPropertyMapper;
                            var itemPriceInclVAT = itemMapper.GetProperty<decimal>(item, "PriceInclVAT");
                            string itemPriceInclVATStr = itemPriceInclVAT.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                            var itemQty = itemMapper.GetProperty<decimal>(item, "Quantity");
                            string itemQtyStr = itemQty.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
                            // Operation and Package lines are left out of all three services;
                            // their price and quantity have already been read but are not used.
                            if (item.GoodsType == (int)GoodsTypes.Operation || item.GoodsType == (int)GoodsTypes.Package)
                                continue;
                            IQIGoods g = item.Goods as IQIGoods;
                            IEntityPropertyMapper gm = goodsMapper ?? g as IEntityPropertyMapper;

                            // Without a goods code, the id falls back to "IC_U"; for example, IC
                            // 15 and U 2 give "15_2".
                            string goodsCode = gm.GetProperty<string>(g, "Code") ?? string.Format("{0}_{1}", g.IC, g.U);
                            string goodsName = gm.GetProperty<string>(g, "Name");
                            if (useHeureka)
                            {
                                sb.AppendFormat("_hrq.push(['addProduct', '{0}', '{1}', {2}]);\n", goodsName, itemPriceInclVATStr, itemQtyStr);
                            }
                            if (orderInfo != null)
                            {
                                OrderItemInfo oii = new OrderItemInfo
                                {
                                    ItemId = goodsCode,
                                    ProductName = goodsName,
                                    Quantity = itemQty,
                                    UnitPrice = itemPriceInclVAT
                                };
    
                                orderInfo.Items.Add(oii);
                            }

                            if (useGA)
                            {
                                if (gaOldSb != null)
                                {
                                    // A separator goes before every entry except the first, so
                                    // three items yield two ",\n" separators.
                                    if (gaOldSb.Length > 0)
                                        gaOldSb.Append(",\n");
                                    gaOldSb.AppendFormat("{{'item_id': '{0}', 'item_name': '{1}', 'price': '{2}', 'quantity': {3}}}",goodsCode, goodsName, itemPriceInclVATStr, itemQtyStr);
                                }
                                else
                                    sb.AppendFormat("ga('ec:addProduct', {{'id': '{0}', 'name': '{1}', 'price': '{2}', 'quantity': {3}}});\n",goodsCode, goodsName, itemPriceInclVATStr, itemQtyStr);
                            }
                        }
                    }
                }

                if (useZbozi)
                {
                    // The send call comes after setOrder and the item lines, so the browser-side
                    // report is complete when it is sent.
                    sb.Append("zbozi('send');\n");

                    // The server-side report is sent synchronously within this request. Failures
                    // never stop the page: a non-200 status is logged as a warning, and any
                    // exception is logged and swallowed.
                    if (orderInfo != null)
                    {
                        ZboziKonverze zboziKonverze = new ZboziKonverze(zboziID);
                        try
                        {
                            var zboziResp = zboziKonverze.Send(orderInfo);
                            if (zboziResp.Status != 200)
                            {
                                PortalController.Logging.LogItem(LogItemTypes.Warning, "Zbozi.cz backend sender", orderNumber, string.Format("Zbozi.cz returned code {0}, message: {1}", zboziResp.Status, zboziResp.StatusMessage), null);
                            }
                        }
                        catch (AggregateException ae)
                        {
                            // Handle logs each inner exception and returns true for every one, so
                            // none is rethrown.
                            ae.Handle(
                              ex =>
                              {
                                  PortalController.Logging.LogException(ex, "ZboziCZKonverze");
                                  return true;
                              });
                        }
                        catch (Exception e)
                        {
                            PortalController.Logging.LogException(e, "ZboziCZKonverze");
                        }
                    }
                }

                if (useHeureka)
                {
                    // trackOrder is pushed after all addProduct entries; then the queue is exposed
                    // on window and __heureka() is called.
                    sb.Append("_hrq.push(['trackOrder']);\n");
                    sb.Append("window._hrq = _hrq;\n");
                    sb.Append("__heureka();\n");
                }

                if (useGA)
                {
                    // Falls back to "QIShop" when GoogleAffiliation is not configured.
                    string affiliation = PortalController.Configuration.GetConfigurationValue("GoogleAffiliation") ?? "QIShop";
                    // The shipping value sent to analytics is shipment price plus payment price;
                    // for example, 99 and 30 give "129".
                    string ga = (EntityHelper.GetEntityProperty<decimal>(order, "ShipmentPriceInclVAT") + EntityHelper.GetEntityProperty<decimal>(order, "PaymentPriceInclVAT")).ToString(System.Globalization.NumberFormatInfo.InvariantInfo);

                    if (gaOldSb != null)
                    {
                        // Doubled braces in the format string produce single braces in the output.
                        // The items array that follows is filled with the entries collected in
                        // gaOldSb.
                        sb.AppendFormat("gtag('event', 'purchase', {{\"transaction_id\": \"{0}\", \"affiliation\": \"{1}\", \"value\": \"{2}\", \"tax\": \"{3}\", \"shipping\": \"{4}\",\n",
                            orderNumber, affiliation, orderFinalPriceInclVATStr, orderFinalVATStr, ga);
                        sb.Append("\"items\": [");
                        sb.Append(gaOldSb);
                        sb.Append("]}});\n");
                    }
                    else 
                    {
                      
                    // The purchase action is attached to the pageview that follows, which is the
                    // call that sends it.
                    sb.AppendFormat("ga('ec:setAction', 'purchase', {{'id': '{0}', 'affiliation': '{1}', 'revenue': '{2}', 'tax': '{3}', 'shipping': '{4}'}});\n",
                        orderNumber, affiliation, orderFinalPriceInclVATStr, orderFinalVATStr, ga);
                    sb.AppendFormat("ga('send', 'pageview');\n");
                    }
                }

                // Registers the flag, the supporting scripts and the built script only when at
                // least one service produced output.
                if (sb.Length > 0)
                {
                    PortalController.WebPage.RegisterStartupScript("gaEcomm", "QIPortalAPI.GAEcommerce = true;\n");
                    PortalController.WebPage.RegisterEcommerceScripts(page);
                    PortalController.WebPage.RegisterDocReadyScript("ecommerceAnalytics", sb.ToString());
                }
                // sb.ToString() was already taken for registration, so prefixing the raw URL here
                // changes only the logged text, not the script sent to the page.
                if (TELVINIA.Utils.Tools.ToBool(PortalController.Configuration.GetConfigurationValue("LogECommerceScripts")))
                {
                    sb.Insert(0, HttpCallContext.Current.Request.RawUrl + Environment.NewLine);
                    PortalController.Logging.LogItem(LogItemTypes.Info, "ECommerceScripts", string.Format("{0:dd.MM.yyyy HH:mm}-{1}", DateTime.Now, order.InternalID), sb.ToString(), null);
                }
                // The order is marked for this user even when no script was produced, so once a
                // request has passed the cver check, later calls for this order return at the
                // first check.
                PortalController.User.SetPersistentData("EcommerceUsed", order.InternalID.ToString(), "1");
            }

            /// <summary>
            /// Returns the configured delivery type name for an "IC,U" key, or null when there is
            /// no mapping, so the caller can fall back.
            /// </summary>
            private static string MapDeliveryType(string deliveryType)
            {
                var map = CheckDeliveryTypeMap();
                string result;
                return map.TryGetValue(deliveryType, out result) ? result : null;
            }

            private static Dictionary<string, string> CheckDeliveryTypeMap()
            {
                // The map is built once and kept in the static field, so later configuration
                // changes are not re-read here. User configuration takes priority over the general
                // ZboziConversion section.
                if (_deliveryTypeMap == null)
                {
                    QIConfigurationManager cm = PortalController.Configuration.GetConfigurationManager() as QIConfigurationManager;
                    XmlElement xe = null;
                    if (cm != null)
                    {
                        xe = (cm.GetUserConfiguration("ZboziConversion") as XmlElement) ?? (cm.GetConfiguration("ZboziConversion") as XmlElement);
                    }
                    _deliveryTypeMap = new Dictionary<string, string>();
                    // GetElementsByTagName finds Item elements at any depth below
                    // DeliveryTypeMappings, and each one maps its FromICU attribute to its ToName
                    // attribute. A repeated FromICU value makes Dictionary.Add throw. With no
                    // section, the map stays empty and every lookup returns null.
                    XmlNodeList xnl = (xe != null ? xe["DeliveryTypeMappings"]?.GetElementsByTagName("Item") : null);
                    if (xnl != null && xnl.Count > 0)
                    {
                        for (int i = 0; i < xnl.Count; i++)
                        {
                            var xel = xnl[i] as XmlElement;
                            _deliveryTypeMap.Add(xel.GetAttribute("FromICU"), xel.GetAttribute("ToName"));
                        }
                    }
                }
                return _deliveryTypeMap;
            }

            static string getEmail(IQIOrder order)
            {
                // The order's own email is used first; if it is empty, the email of the user who
                // placed the order is used.
                string email = order.CustomerEmail;
                if (string.IsNullOrEmpty(email))
                {
                    var userIC = order.LoginIC;
                    var userU = order.LoginU;
                    var cachedUser = PortalController.GetUser() as IQIUser;
                    // Reuses the current user when it is the one who placed the order, which
                    // avoids a store lookup; otherwise the user is loaded by LoginIC and LoginU.
                    // The result stays null or empty when neither source has an email.
                    if (cachedUser == null || !cachedUser.Equals(userIC, userU))
                        cachedUser = PortalController.Entity.GetEntityByICU<IUser>(userIC, userU) as IQIUser;
                    if (cachedUser != null)
                        email = cachedUser.Email;
                }
                return email;
            }

            static string RemoveNotAllowedCharacters(string str)
            {
                // The setting holds the contents of a regex character class, and every character
                // outside it is removed. For "a-z " the pattern is "[^a-z ]", so "ab-c d" becomes
                // "abc d". An unset setting returns the input unchanged.
                string charsRegex = PortalController.Configuration.GetConfigurationValue("CustomerNameAllowedCharsRegex");
                if(string.IsNullOrEmpty(charsRegex))
                    return str;
                return System.Text.RegularExpressions.Regex.Replace(str, "[^" + charsRegex + "]", string.Empty);
            }
        }
    }
}
