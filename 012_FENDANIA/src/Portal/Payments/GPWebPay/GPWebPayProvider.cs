/*
 * Builds signed payment-gateway redirect URLs for shop orders, takes in the gateway's signed reply
 * and writes the payment result onto the order, and polls the gateway's web service to bring an
 * order's payment status up to date. Nearly every public entry point first calls initConfigData,
 * which lazily loads the gateway settings from the payment method whose PaymentType is 1 and
 * caches them in _configData. getPrivateCertInfo then recovers the merchant certificate and its
 * password for signing. Replies run through HandleReplay and then processData, which finds the
 * order, cross-checks the numbers and saves the new status. Global events clear the cached
 * settings and assign payment numbers before order completion.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using FENDANIA;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Common.QI.Shop;
using FENDANIA.Portal.Data;
using FENDANIA.Shop;
using FENDANIA.Shop.Controls;
using FENDANIA.Shop.Payments.GPWebPay;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace FENDANIA.Portal.Payments.GPWebPay
{
    /// <summary>
    /// Payment provider for services provided by GPWebPay 
    /// </summary>
    public class GPWebPayProvider : IOnlinePaymentProvider
    {

        /// <summary>
        /// Guards the one-time building of _configData in initConfigData.
        /// </summary>
        private object _syncLock = new object();
        /// <summary>
        /// Cached gateway settings; null means not loaded yet or no usable payment method. Read by
        /// every method that talks to the gateway.
        /// </summary>
        private ConfigData _configData = null;
        /// <summary>
        /// Payment method entity found by initConfigData; IsGPWebPayPayment compares it against an
        /// order's payment method as a fast match.
        /// </summary>
        private IQIPaymentMethod _paymentMethod = null;
        /// <summary>
        /// Maps ISO 4217 alphabetic currency codes to the numeric codes sent to the gateway. Any
        /// other currency makes GetSendOrderUrl return null.
        /// </summary>
        private Dictionary<string, int> _currencyCodes = new Dictionary<string, int>() { { "CZK", 203 }, { "EUR", 978 }, { "USD", 840 }, { "GBP", 826 } };

        /// <summary>
        /// Event-driven instance: it reloads its settings after a payment-method sync and stamps
        /// payment numbers on orders just before they complete.
        /// </summary>
        public GPWebPayProvider()
        {
            PortalController.Events.AddGlobalHandler<Portal.Events.ISyncStatusChangedEvent>(handleSyncFinishedEvent);
            PortalController.Events.AddGlobalHandler<Portal.Events.IBeforeOrderCompletedEvent>(handleBeforeOrderCompletedEvent);
        }

        /// <summary>
        /// Starts with ready-made settings, so initConfigData skips loading and no event handlers
        /// are registered. _paymentMethod stays null here, so payment-method checks always fall
        /// through to an entity lookup.
        /// </summary>
        public GPWebPayProvider(ConfigData config)
        {
            _configData = config;
        }

        /// <summary>
        /// When a "PaymentMethods" sync finishes, the cached settings are dropped and rebuilt, so
        /// changed gateway configuration takes effect without a restart.
        /// </summary>
        private void handleSyncFinishedEvent(Portal.Events.ISyncStatusChangedEvent eventArgs)
        {
            if (eventArgs.ProcessStatus == Portal.ProcessStatus.Finished)
            {
                if ("PaymentMethods".Equals(eventArgs.SyncName))
                {
                    _configData = null;
                    initConfigData();
                }
            }
        }

        /// <summary>
        /// Gives orders paid through this gateway a fresh PaymentNumber before completion. The
        /// value is only set on the order here, not saved; it later serves as the gateway order
        /// number.
        /// </summary>
        private void handleBeforeOrderCompletedEvent(Portal.Events.IBeforeOrderCompletedEvent appevent)
        {
            var order = appevent.Order as IQIOrder;
            if (order == null || !IsGPWebPayPayment(order)) return;
            string paymentNumber = ShopController.Order.CreatePaymentNumber();
            order["PaymentNumber"] = paymentNumber;

        }

        /// <summary>
        /// Create string with URL, where user will get after he confirm his order in shop. This URL contains all needed data for GPE. 
        /// </summary>
        /// <param name="order">Order for which we create URL</param>
        /// <returns>String with URL for GPE</returns>
        public string GetSendOrderUrl(IQIOrder order)
        {
            // Uses the gateway-specific description if one is configured, else the generic
            // online-payment description, else the built-in default text.
            var description = PortalController.Configuration.GetConfigurationValue("GPWebPay", "Description", PortalController.Configuration.GetConfigurationValue("OnLinePayment", "Description", "Platba na QIShopu"));

            // The order property that holds the amount to charge is configurable and defaults to
            // FinalPriceInclVAT.
            var paymentAttribute = PortalController.Configuration.GetConfigurationValue("OnlinePayment", "PriceAttribute", "FinalPriceInclVAT");
            decimal pricePaid = EntityHelper.GetEntityProperty<decimal>(order, paymentAttribute);

            IQIUser user = order.UserAccount as IQIUser;
            IQIPerson person = user.Person;
            IQIOrganization organization = user.Organization;

            // The cardholder name is the person's full name if the user has a person. Otherwise it
            // falls back to the organization name, then the user name, then the order's customer
            // name, or the customer first and last name when CustomerName is empty.
            string name = person == null ? null : person.FirstName + " " + person.LastName;
            if (name == null)
            {
                name = organization?.OrganizationName;
                if (name == null)
                {
                    name = user.UserName;
                    if (name == null)
                    {
                        name = string.IsNullOrEmpty(order.CustomerName) ? order.CustomerFirstName + " " + order.CustomerLastName : order.CustomerName;
                        if (name == null)
                        {
                            name = order.RecipientName;
                        }
                    }
                }
            }

            string cardholderName = name;
            // Prefers the order's customer email and uses the account email only when that is
            // null.
            string cardholderEmail = order.CustomerEmail ?? user.Email;

            // The custom data has the form "pn=<payment number>|id=<internal id>". processData
            // later splits it on '|' and strips the three-character prefixes to find the order
            // again.
            return GetSendOrderUrl(order.Currency, pricePaid, description, order.PaymentNumber, $"pn={order.PaymentNumber}|id={order.InternalID}", cardholderName, cardholderEmail);
        }

        /// <summary>
        /// Creates online payment button style control
        /// </summary>
        /// <param name="order">Order which will be paid on GPWebPay</param>
        /// <param name="tokenInfo">Token info</param>
        /// <returns>Button style control</returns>
        public Control CreatePaymentLinkControl(IQIOrder order, TokenInfo tokenInfo)
        {
            // Only the "Link" display type returns this URL directly. The button builds its own
            // URL when clicked.
            string url = GetSendOrderUrl(order);

            if (tokenInfo != null)
            {
                // DisplayType "Link", in any letter case, returns the bare URL as literal text
                // instead of a clickable button.
                if ("Link".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
                {
                    return new LiteralControl(url); //direct link to url
                }
            }

            LinkButton button = new LinkButton();

            // Button text comes from the token's Text property when present, otherwise from the
            // localized "Text.PaymentLink" resource.
            if (tokenInfo != null && tokenInfo.HasProperty("Text")) button.Text = tokenInfo.GetPropertyValue("Text", true);
            else button.Text = PortalController.Globalization.GetText("Text.PaymentLink", "Přejít na platební bránu.");

            button.Click += (sender, e) =>
                {   //regenerate payment number here, because it could save previous order attempt states.
                    order["PaymentNumber"] = ShopController.Order.CreatePaymentNumber();
                    // The order is saved before the URL is built. The gateway reply is matched
                    // back by comparing the stored PaymentNumber, so the new number must already
                    // be stored when the customer returns.
                    EntityHelper.SaveEntity(order);

                    url = GetSendOrderUrl(order);
                    PortalController.Navigation.Redirect(url);
                };

            // With token info, the button is wrapped with the token's before/after HTML and gets
            // its attributes. The wrapper, not the bare button, is returned.
            Control ctrl = button;
            if (tokenInfo != null)
            {
                ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, button);
                CommonTemplateTokenHandlers.SetControlAttributes(ctrl, tokenInfo);
            }
            return ctrl;
        }

        /// <summary>
        /// Recovers the merchant's private certificate bytes and password from _configData, so
        /// _configData must already be loaded. Encoded values are tried with the AES decryptor
        /// first and, on any exception, with the older RC6 decoder. Unencoded values are passed
        /// through unchanged.
        /// </summary>
        private void getPrivateCertInfo(out byte[] certBytes, out string pwd)
        {
            pwd = _configData.PrivateCertPwd;
            // When the password is marked encoded it is decrypted. On AES failure the same input
            // is decoded with the older decoder.
            if (_configData.IsPrivateCertPwdEncoded)
            {
                try
                {
                    var decryptor = new Portal.Security.AesQI();
                    pwd = decryptor.Decrypt(pwd);
                }
                catch (Exception) // probably old RC6 encryption, try this old decryptor
                {
                    var crypt = new TELVINIA.Utils.Security.RC6_QI(TELVINIA.Utils.Security.RC6_QI.RC6Key, true);
                    pwd = crypt.DecodeQIText(pwd);
                }
            }

            byte[] bytes = _configData.PrivateCertBytes;
            // The certificate key is the application id joined by '|' to the password as stored in
            // the configuration, not the decrypted password. The devel flag swaps the application
            // id for a fixed identification string.
            if (_configData.IsPrivateCertEncoded)
            {
                string key;
                if (Tools.StringToBool(_configData.IsDevel)) key = "<devel-app-id>|" + _configData.PrivateCertPwd; //devel identification string
                else key = PortalController.Settings.ExtAppID + '|' + _configData.PrivateCertPwd;
                try
                {
                    var decryptor = new Portal.Security.AesQI(key);
                    bytes = decryptor.DecryptData(_configData.PrivateCertificate);
                }
                catch (Exception) //probably old RC6 encryption, try this old decryptor
                {
                    // Fallback path: the key's ASCII bytes feed the older decoder. The certificate
                    // text is Base64-decoded, decoded to a string, then turned back into bytes
                    // with the system default encoding.
                    var bkey = Encoding.ASCII.GetBytes(key);
                    var decryptor = new TELVINIA.Utils.Security.RC6_QI(bkey, false);
                    bytes = Encoding.Default.GetBytes(decryptor.Decode(Convert.FromBase64String(_configData.PrivateCertificate)));
                }
            }

            certBytes = bytes;

        }

        /// <summary>
        /// Polls the gateway web service for one order and updates its payment fields according to
        /// the state returned. Called for orders still awaiting payment confirmation.
        /// </summary>
        public void CheckPaymentStatus(IQIOrder order)
        {
            // Skips null orders, orders of another payment method, orders still below InQueue and
            // orders already Completed.
            if (order == null || !IsGPWebPayPayment(order) || order.OrderStatus < (int)OrderStatus.InQueue || order.PaymentStatus == (int)PaymentStatus.Completed) return;
            if (order.PaymentStatus == (int)PaymentStatus.Refunded) return;  //unfortunalty GPWebPay WS API don't support refunded invoice status, so we must leave the status there and do no updates

            initConfigData();
            if (_configData == null)
            {
                PortalController.Logging.LogItem(LogItemTypes.Error, "GPWebPay.GetSendOrderUrl", null, "GPWebPay is not configured properly.", null);
                return;
            }
            // Without a web-service URL no status check is possible, so the order is left as is.
            if (string.IsNullOrEmpty(_configData.WSUrl)) return;

            byte[] pkbytes; string pkpwd;
            getPrivateCertInfo(out pkbytes, out pkpwd);

            var api = new FENDANIA.Shop.Payments.GPWebPay.WS();
            // Asks the web service, signing with the merchant certificate, for the status of the
            // gateway order identified by the order's PaymentNumber. An empty answer leaves the
            // order untouched.
            string res = api.GetPaymentStatus(pkbytes, pkpwd, _configData.WSUrl, _configData.URLBankCode, _configData.MerchantNumber, order.PaymentNumber);

            if (!string.IsNullOrEmpty(res))
            {
                // The answer is pipe-separated. Its first three fields are parsed as a numeric
                // transaction result, a state and a codes field. Int32.Parse throws if the first
                // field is not a number.
                string[] sparts = res.Split('|');  //transactionResult„ČýstateĚcodesĚ1ĚdateĚÇtime
                int transactionResult = Int32.Parse(sparts[0]);
                string state = sparts[1];
                string codes = sparts[2];

                if (transactionResult == -1)  //! ERROR CHECKING STATUS!, most of the calls will be secured, which cannot be verified, because wee need to have private key.
                {
                    string strResultText = null;
                    // For result -1, the state and codes fields are parsed as numbers and
                    // classified. Only a classification other than TechnicalProblem marks the
                    // payment cancelled; a technical problem is just logged.
                    GPWebPaySupp.ErrorClassification errorClass = GPWebPaySupp.ClassifyError(true, int.Parse(state), int.Parse(codes));
                    if (errorClass != GPWebPaySupp.ErrorClassification.TechnicalProblem)
                    {
                        strResultText = GPWebPaySupp.ErrorClassMessages[errorClass];

                        PortalController.Logging.LogItem(LogItemTypes.SecurityAuditFailure, "GPWebPay.CheckPaymentStatus", order.InternalID.ToString(), "Online order cancelled.", Environment.StackTrace);
                        order["PaymentExternalStatus"] = errorClass.ToString();
                        order["PaymentStatusChangeDate"] = DateTime.Now;
                        order["ProcessStatus"] = 0;
                        order["PaymentStatus"] = PaymentStatus.Cancelled;

                        order["SyncLastCallDate"] = null; //reset time to not wait 10 min to check the status again
                    }

                    PortalController.Logging.LogItem(LogItemTypes.Inaccurateness, "GPWebPay.CheckPaymentStatus", order.InternalID?.ToString(), string.Format("Error checking online status for payment: {0} ({1}, {2})", strResultText, state, codes), null);
                }
                else if ("CAPTURED".Equals(state) && transactionResult >= 7 && transactionResult <= 9) //payment ok,last state we could write from previous check
                {
                    // A result of 7, 8 or 9 with state CAPTURED counts as paid. The order goes to
                    // Completed and back to InQueue, and is saved only if it was not already
                    // Completed.
                    if (order.PaymentStatus != (int)PaymentStatus.Completed)
                    {
                        order["PaymentStatus"] = (int)PaymentStatus.Completed;
                        order["OrderStatus"] = (int)OrderStatus.InQueue; //back to normal from on hold
                        order["PaymentExternalStatus"] = "OK";
                        order["PaymentStatusChangeDate"] = DateTime.Now;
                        order["SyncLastCallDate"] = null; //reset time to not wait 10 min to check the status again
                        EntityHelper.UpdateEntity(order);
                    }
                }
                else if ("UNPAID".Equals(state)) //payment has been cancelled manually
                {
                    // An order at InQueue or beyond is first cancelled and its items put back into
                    // the basket. The payment is then marked Cancelled with ProcessStatus 99
                    // unless it already was.
                    if (order.OrderStatus >= (int)OrderStatus.InQueue) ShopController.Order.CancelOrderAndPutToBasketAgain(order);
                    if (order.PaymentStatus != (int)PaymentStatus.Cancelled)
                    {
                        order["PaymentStatus"] = (int)PaymentStatus.Cancelled;
                        order["ProcessStatus"] = 99;
                        order["PaymentStatusChangeDate"] = DateTime.Now;
                        order["PaymentExternalStatus"] = string.Format("{0}, {1}, {2}", transactionResult, state, codes); ;
                        EntityHelper.UpdateEntity(order);
                    }
                }
                else if ("REFUNDED".Equals(state))
                {
                    // A refund puts the order back to InQueue with ProcessStatus 0. Afterwards the
                    // early return for Refunded stops any further polling of this order.
                    if (order.PaymentStatus != (int)PaymentStatus.Refunded)
                    {
                        order["PaymentStatus"] = (int)PaymentStatus.Refunded;
                        order["OrderStatus"] = (int)OrderStatus.InQueue;
                        order["ProcessStatus"] = 0;
                        order["PaymentStatusChangeDate"] = DateTime.Now;
                        order["PaymentExternalStatus"] = string.Format("{0}, {1}, {2}", transactionResult, state, codes); ;
                        order["SyncLastCallDate"] = null; //reset time to not wait 10 min to check the status again
                        EntityHelper.UpdateEntity(order);
                    }
                }
                else
                {
                    // Any other combination is only logged, with the raw result, state and codes,
                    // so the order keeps its current status.
                    PortalController.Logging.LogItem(LogItemTypes.UnknownError, "GPWebPay-CheckPaymentStatus", order.InternalID?.ToString(), string.Format("Unknown online status for payment # {0}: ({1}, {2}, {3}).\nPlease contact QIShop provider with this info!", order.PaymentNumber, transactionResult, state, codes), null);
                }
            }
        }

        /// <summary>
        /// Get status of payment for given order, no data update directly to db will be done.
        /// </summary>
        /// <param name="paymentNumber">Payment number of order</param>
        /// <returns>No update directly to db, a string with payment result send.</returns>
        public string GetPaymentStatus(string paymentNumber)
        {
            // Same web-service query as CheckPaymentStatus, but returns the raw pipe-separated
            // answer. Returns null when settings or the web-service URL are missing.
            initConfigData();
            if (_configData == null)
            {
                PortalController.Logging.LogItem(LogItemTypes.Error, "GPWebPay.GetSendOrderUrl", null, "GPWebPay is not configured properly.", null);
                return null;
            }
            if (string.IsNullOrEmpty(_configData.WSUrl)) return null;

            byte[] pkbytes; string pkpwd;
            getPrivateCertInfo(out pkbytes, out pkpwd);

            var api = new FENDANIA.Shop.Payments.GPWebPay.WS();
            return api.GetPaymentStatus(pkbytes, pkpwd, _configData.WSUrl, _configData.URLBankCode, _configData.MerchantNumber, paymentNumber);
        }

        /// <summary>
        /// Create string with URL, where user will be redirected
        /// </summary>
        /// <param name="currencyCode">Currency code of account. For example in CZK: "CZK"</param>
        /// <param name="amount">Amount to pay</param>
        /// <param name="description">Description of order.</param>
        /// <param name="orderNumber">Number of order</param>
        /// <param name="custom">Additional data to replay</param>
        /// <param name="cardholderName">Name of customer</param>
        /// <param name="cardholderEmail">Email of customer</param>
        /// <returns>String with URL</returns>
        public string GetSendOrderUrl(string currencyCode, decimal amount, string description, string orderNumber, string custom, string cardholderName, string cardholderEmail)
        {
            // Signs and builds the redirect URL to the gateway's payment page. Returns null when
            // settings are missing or the currency is not in _currencyCodes.
            initConfigData();
            if (_configData == null)
            {
                PortalController.Logging.LogItem(LogItemTypes.Error, "GPWebPay.GetSendOrderUrl", null, "GPWebPay is not configured properly.", null);
                return null;
            }

            byte[] pkbytes; string pkpwd;
            getPrivateCertInfo(out pkbytes, out pkpwd);

            // Certificate recovery runs before this check, so a bad certificate fails even when
            // the currency is valid.
            if (!_currencyCodes.ContainsKey(currencyCode))
            {
                PortalController.Logging.LogItem(LogItemTypes.Inaccurateness, "GPWebPay.GetSendOrderUrl", null, "Invalid currency code: " + currencyCode, null);
                return null;
            }

            int curr = _currencyCodes[currencyCode];
            // The amount is sent in hundredths, and the cast drops any further decimals toward
            // zero. For example, 123.456 becomes 12345.6 and then 12345.
            int iamount = (int)(amount * 100);

            string descr = string.IsNullOrEmpty(description) ? null : GPWebPaySupp.FixDescription(description);
            // Custom data travels as Base64 of its UTF-8 bytes. HandleReplay reverses this before
            // processData splits it.
            string userdata = string.IsNullOrEmpty(custom) ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(custom));

            // The same orderNumber is passed both as the gateway order number and as the merchant
            // order number. Diacritics are removed from the cardholder name and email before
            // signing.
            string result = Muzo.CreateOrderExt(_configData.CreateOrderUrl, _configData.ReplyUrl, pkbytes, pkpwd, _configData.MerchantNumber,
                                                   orderNumber.ToString(CultureInfo.InvariantCulture),
                                                   iamount.ToString(CultureInfo.InvariantCulture), curr.ToString(CultureInfo.InvariantCulture), "1", orderNumber.ToString(CultureInfo.InvariantCulture),
                                                   descr, userdata,
                                                   Tools.RemoveDiacritics(cardholderName), Tools.RemoveDiacritics(cardholderEmail)
                                               );
            return result;
        }

        /// <summary>
        /// A request whose "act" query value is exactly "GPWebPayReplay" is a gateway return. The
        /// caller then gets a replay control tied to this provider.
        /// </summary>
        public bool IsGatewayReplay(out Control ctrl)
        {
            ctrl = null;
            if ("GPWebPayReplay".Equals(HttpCallContext.Current.Request.QueryString["act"]))
            {
                ctrl = new GPWebPayPaymentReplay(this);
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Check result of payment
        /// </summary>
        /// <param name="request">Control where result were send</param>
        /// <returns>Return result of payment</returns>
        public PaymentStatus HandleReplay(HttpRequest request)
        {
            // Convenience overload for callers that need only the resulting status and not the
            // reply fields.
            Dictionary<string, string> replayData;
            return HandleReplay(request, out replayData);
        }

        /// <summary>
        /// Verifies the gateway's signed reply and, when the signature holds, updates the matching
        /// order through processData. replayData returns the parsed reply fields and, on failure,
        /// an "errorText" entry for display.
        /// </summary>
        public PaymentStatus HandleReplay(HttpRequest request, out Dictionary<string, string> replayData)
        {
            initConfigData();
            if (_configData == null)
            {
                // With no settings, the raw request body is logged so the reply is not lost, and
                // Unknown is returned with null replayData.
                PortalController.Logging.LogItem(LogItemTypes.Error, "GPWebPay.HandleReplay", null, "GPWebPay is not configured properly. Request:\n"+Encoding.ASCII.GetString(request.BinaryRead(request.ContentLength)), null);
                replayData = null;
                return PaymentStatus.Unknown;
            }

            replayData = new Dictionary<string, string>();

            //ParceNewReply
            string custom, orderNumber, merchantOrderNumber, srCode, prCode, resultText;
            // The reply's signature is checked with the gateway's public certificate and the
            // merchant number. The result flag is stored as "valid" ("1" or "0") for processData's
            // classification.
            var result = Muzo.ReceiveReply(request, _configData.MuzoPublicCertBytes, out orderNumber, out merchantOrderNumber, out custom, out prCode, out srCode, out resultText, _configData.MerchantNumber);
            replayData.Add("valid", result ? "1" : "0");

            // The gateway order number is stored under both "orderInternalId" and "orderNumber".
            replayData.Add("orderInternalId", orderNumber);
            replayData.Add("orderNumber", orderNumber);
            replayData.Add("merOrderNumber", merchantOrderNumber);
            replayData.Add("srCode", srCode);
            replayData.Add("prCode", prCode);
            replayData.Add("resultText", resultText);
            // Reverses the Base64/UTF-8 encoding applied in GetSendOrderUrl, giving back the
            // "pn=...|id=..." text.
            replayData.Add("custom", Encoding.UTF8.GetString(Convert.FromBase64String(custom)));
            //ParceNewReply - end
            if (!result)
            {
                // A reply whose signature fails is logged in full and never touches the order. The
                // caller gets Incomplete.
                string xml = getXmlString(replayData, "GPWebPay.HandleReplay");
                PortalController.Logging.LogItem(LogItemTypes.SecurityAuditFailure, "GPWebPay.HandleReplay", orderNumber, "Gateway reply signature could not be verified, order was not updated. GPWebPay result returned:\n\n" + xml, null);
                replayData.Add("errorText", "Chyba platby: Odpověď od brány nemohla být ověřena, digitální podpis nesouhlasí.");
                return PaymentStatus.Incomplete;
            }
            // The null data type means processData logs under a null source and writes no Type
            // attribute in the logged XML.
            var status = processData(replayData, null);
            if (!result && !replayData.ContainsKey("errorText"))
            {
                replayData.Add("errorText", "Chyba platby: Odpověď od brány nemohla být ověřena, digitální podpis nesouhlasí.");
            }
            return status;
        }

        # region processData

        /// <summary>
        /// Matches a verified reply to its order and stores the classified result. It returns
        /// Unknown without changing anything when the numbers disagree or no order is found, and
        /// leaves an order that is already Completed unchanged.
        /// </summary>
        private PaymentStatus processData(Dictionary<string, string> data, string dataType)
        {
            PaymentStatus status = PaymentStatus.Unknown;

            IQIOrder order;
            // For custom "pn=123|id=456", the parts are "pn=123" and "id=456", and the payment
            // number becomes "123". It must equal the reply's order number before any lookup is
            // done.
            var custom = data["custom"].Split('|');
            var paymentNumber = custom[0].Substring(3); //kvůli zpětné kompatibilitě s předchozím GPWebPay
            var internalId = custom[0];

            var orderNumber = data["orderNumber"];
            if (orderNumber != paymentNumber)
            {
                string xml = getXmlString(data, dataType);
                string message = string.Format("Order number ({0}) doesn't match number in custom data ({1}). GPWebPay result returned:\n\n{2}", orderNumber, paymentNumber, xml);
                PortalController.Logging.LogItem(LogItemTypes.UnknownError, dataType, internalId, message, null);
                return status;
            }
            Condition condition;
            // With an "id=" part, the order is looked up by InternalID. A single-part custom value
            // is parsed whole as an integer PaymentNumber.
            if (custom.Length > 1)
            {
                internalId = custom[1].Substring(3); //kvůli zpětné kompatibilitě s předchozím GPWebPay
                condition = new SqlEntityCondition("InternalID", internalId, ComparsionOperator.Equals);
            }
            else
            {
                condition = new SqlEntityCondition("PaymentNumber", Int32.Parse(custom[0]), ComparsionOperator.Equals);
            }
            // While another process has the order marked PaymentProcessInProgress, the order is
            // re-read once per second. There is no upper bound on the wait.
            while (true)
            {
                order = EntityHelper.GetEntity<IOrder>(condition) as IQIOrder;
                if (order != null && order.ProcessStatus == OrderStatuses.PaymentProcessInProgress)
                {
                    Thread.Sleep(1000); //wait for processing the order first!!
                }
                else break;
            }
            if (order == null)
            {
                string xml = getXmlString(data, dataType);
                string message = string.Format("Order id: {0}, payment number: {1} not found. GPWebPay result returned:\n\n{2}", internalId, paymentNumber, xml);

                PortalController.Logging.LogItem(LogItemTypes.UnknownError, dataType, internalId, message, null);
                return status;
            }
            // A second cross-check against the order as stored. If the order's PaymentNumber was
            // replaced after the customer left, the reply is logged and ignored.
            if (order.PaymentNumber != orderNumber)
            {
                string xml = getXmlString(data, dataType);
                string message = string.Format("Order number ({0}) doesn't match returned order number ({1}). GPWebPay result returned:\n\n{2}", order.PaymentNumber, paymentNumber, xml);

                PortalController.Logging.LogItem(LogItemTypes.UnknownError, dataType, internalId, message, null);
                return status;
            }

            // The valid flag and the two numeric codes from the reply are classified together.
            // Only OK maps to Completed; anything else becomes Incomplete with a display message
            // in "errorText".
            bool valid = Tools.StringToBool(data["valid"]);
            int srCode = Int32.Parse(data["srCode"]);
            int prCode = Int32.Parse(data["prCode"]);
            GPWebPaySupp.ErrorClassification errorClass = GPWebPaySupp.ClassifyError(valid, prCode, srCode);

            if (errorClass == GPWebPaySupp.ErrorClassification.OK) status = PaymentStatus.Completed;
            else
            {
                status = PaymentStatus.Incomplete;
                data["errorText"] = GPWebPaySupp.ErrorClassMessages[errorClass]; ;
            }

            // A Completed order is never downgraded by a later reply. A conflicting non-OK reply
            // is only logged.
            if (order.PaymentStatus == (int)PaymentStatus.Completed) //we've already completed this order - we might skip or cancel the order here.
            {
                if (status != PaymentStatus.Completed)
                {
                    string xml = getXmlString(data, dataType);
                    string message = string.Format("Order number ({0}) is already in completed state, but new status came: ({1}, {2}). GPWebPay result returned:\n\n{3}", order.PaymentNumber, (int)status, status.ToString(), xml);
                    PortalController.Logging.LogItem(LogItemTypes.UnknownError, dataType, internalId, message, null);
                }
                return status;
            }


            // Resets ProcessStatus and SyncLastCallDate, and appends this reply to the order's XML
            // PaymentLog before saving.
            order["PaymentStatus"] = (int)status;
            order["PaymentExternalStatus"] = errorClass.ToString();
            order["PaymentLog"] = setLogData(order.PaymentLog, data);
            order["PaymentStatusChangeDate"] = DateTime.Now;
            order["PaymentInstrument"] = 0;
            order["ProcessStatus"] = 0;
            order["SyncLastCallDate"] = null;
            EntityHelper.SaveEntity(order);

            // Every status change is recorded in the portal log under the order's internal id.
            PortalController.Logging.LogItem(LogItemTypes.SecurityAuditFailure, "OnlinePayment", ((EntityBase)order).InternalID.ToString(), string.Format("Setting order status: {0} ({1})", errorClass.ToString(), status), null);
            return status;
        }

        /// <summary>
        /// Appends one Items entry, built from the reply data plus the current request URL and, for
        /// POST, its form fields, to the order's XML payment log. It returns the new log text.
        /// </summary>
        private string setLogData(string log, Dictionary<string, string> data)
        {
            if (data == null) data = new Dictionary<string, string>();

            if (HttpCallContext.Current != null)
            {
                HttpRequest request = HttpCallContext.Current.Request;
                if (request != null)
                {
                    // Dictionary.Add throws if these keys already exist, so the data passed in
                    // must not contain them.
                    data.Add("Request_RawUrl", request.RawUrl);

                    if ("POST".Equals(request.HttpMethod)) data.Add("Request_Form", request.Form.ToString());
                }
            }


            // An empty log starts a new GPWebPayLog root element holding this single Items entry.
            if (string.IsNullOrEmpty(log))
            {
                StringWriter sw = new StringWriter();
                XmlTextWriter writer = new XmlTextWriter(sw);
                writer.WriteStartElement("GPWebPayLog");

                writeDataItemToXml(writer, data, "");

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
                log = sw.ToString();
            }
            else
            {
                // An existing log must contain a closing GPWebPayLog tag. The new Items fragment
                // is inserted just before its last occurrence so the root stays closed.
                string newlog = getXmlString(data, "");
                int lastlogpos = log.LastIndexOf("</GPWebPayLog>",StringComparison.InvariantCulture);
                log = log.Insert(lastlogpos, newlog);
            }

            // The request keys are removed again, so the caller's dictionary, which HandleReplay
            // returns as replayData, ends with the keys it started with.
            data.Remove("Request_RawUrl");
            data.Remove("Request_Form");

            return log;
        }

        #endregion

        /// <summary>
        /// Decides from the order's payment method IC/U pair.
        /// </summary>
        public bool IsGPWebPayPayment(IQIOrder order)
        {
            return IsGPWebPayPayment(order.PaymentMethodIC, order.PaymentMethodU);
        }

        /// <summary>
        /// Returns false when settings cannot be loaded. A match with the cached payment method
        /// answers at once; otherwise the method is loaded and its PaymentType is checked.
        /// </summary>
        public bool IsGPWebPayPayment(long paymentIC, int paymentU)
        {
            initConfigData();
            if (_configData == null) return false;

            if (_paymentMethod != null && _paymentMethod.Equals(paymentIC, paymentU)) return true;

            return IsGPWebPayPayment(PortalController.Entity.GetEntityByICU<IPaymentMethod>(paymentIC, paymentU) as IQIPaymentMethod);
        }

        /// <summary>
        /// A payment method belongs to this gateway exactly when its PaymentType is 1, the same
        /// value initConfigData searches for.
        /// </summary>
        private bool IsGPWebPayPayment(IPaymentMethod paymentMethod)
        {
            if (paymentMethod == null) return false;

            return paymentMethod.PaymentType == 1;
        }

        #region Private methods

        /// <summary>
        /// Serializes the data as a standalone Items fragment with no root element. It is used for
        /// log messages and for appending to an existing payment log.
        /// </summary>
        private string getXmlString(Dictionary<string, string> data, string dataType)
        {
            StringWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);

            writeDataItemToXml(writer, data, dataType);

            writer.Flush();
            writer.Close();
            return sw.ToString();
        }

        /// <summary>
        /// Writes one Items element stamped with the current time to the millisecond, plus an
        /// optional Type attribute. Each entry becomes an Item with its key as the Name attribute
        /// and its value as text.
        /// </summary>
        private void writeDataItemToXml(XmlTextWriter writer, Dictionary<string, string> data, string itemType)
        {
            writer.WriteStartElement("Items");
            writer.WriteAttributeString("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            if (!string.IsNullOrEmpty(itemType)) writer.WriteAttributeString("Type", itemType);

            foreach (var d in data)
            {

                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Name", d.Key);
                writer.WriteString(d.Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Double-checked lazy load: the outer null test avoids taking the lock once settings
        /// exist, and the inner test stops two waiting threads from both building them. When no
        /// suitable payment method exists, _configData stays null and every later call queries
        /// again.
        /// </summary>
        private void initConfigData()
        {
            if (_configData == null)
            {
                lock (_syncLock)
                {
                    if (_configData == null)
                    {
                        ConfigData newconfig = null;
                        // _paymentMethod is stored even when the settings end up null, so
                        // IsGPWebPayPayment's cached match reflects the latest lookup.
                        _paymentMethod = EntityHelper.GetEntity<IPaymentMethod>("PaymentType", 1) as IQIPaymentMethod;
                        if (_paymentMethod != null)
                        {
                            // Settings are built only from a non-empty PaymentConfiguration
                            // string. The global OnLinePayment Sandbox flag picks sandbox mode.
                            if (!string.IsNullOrEmpty(_paymentMethod.PaymentConfiguration))
                            {
                                bool sandbox = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("OnLinePayment", "Sandbox", "false"));
                                newconfig = new ConfigData(sandbox);
                                newconfig.LoadFromSerializedXmlString(_paymentMethod.PaymentConfiguration);
                                // The gateway is told to return customers to GPWebPayReplay.aspx
                                // under the application root.
                                newconfig.ReplyUrl = Utils.GetApplicationRoot() + "GPWebPayReplay.aspx";
                            }
                        }

                        if (newconfig != null)
                        {
                            newconfig.LogFile = PortalController.Configuration.GetConfigurationValue("OnLinePayment", "LogFile", "");
                            // A configured log file path is mapped to a physical path only when
                            // running inside the web host.
                            if (HostingEnvironment.IsHosted && !string.IsNullOrEmpty(newconfig.LogFile)) newconfig.LogFile = HostingEnvironment.MapPath(newconfig.LogFile);
                        }

                        // The barrier makes the fields set on newconfig visible before the
                        // reference is published. Other threads read _configData without the lock.
                        Thread.MemoryBarrier();
                        _configData = newconfig;
                    }
                }
            }
        }


        #endregion Private methods

        /// <summary>
        /// Identifier under which this provider is known to the payment framework.
        /// </summary>
        public string ProviderName
        {
            get { return "GPWebPay"; }
        }

        /// <summary>
        /// Tells callers that CheckPaymentStatus and GetPaymentStatus are supported.
        /// </summary>
        public bool SupportsStatusCheck
        {
            get { return true; }
        }

        /// <summary>
        /// Both IsPaymentSelected overloads delegate to the matching IsGPWebPayPayment checks.
        /// </summary>
        public bool IsPaymentSelected(long paymentIC, int paymentU)
        {
            return IsGPWebPayPayment(paymentIC, paymentU);
        }

        public bool IsPaymentSelected(IPaymentMethod paymentMethod)
        {
            return IsGPWebPayPayment(paymentMethod);
        }
    }
}
