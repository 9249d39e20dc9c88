/*
 * Connects the shop's order flow to the GoPay payment gateway. It builds a GoPay payment from an
 * order and its items and returns the gateway URL for the customer. It handles the gateway's
 * return and notification requests and polls GoPay for payment state, which it writes back onto
 * the order as a status, external status text, log entry and EET data. GoPay settings are read
 * lazily from the payment method whose PaymentType is 2 and are cached in _configData until a
 * PaymentMethods sync finishes. Every call to the gateway first gets a connector with an app
 * token, and callers treat a null token as the gateway being unavailable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using TELVINIA.Utils;
using GoPay;
using GoPay.Common;
using GoPay.Model.Payment;
using GoPay.Model.Payments;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;

using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Payments.GoPay
{
    /// <summary>
    /// Online payment provider for GoPay. Nearly every public call depends on initConfigData having
    /// found a configured GoPay payment method; without it connectors are null and payment checks
    /// report false, Unknown or Error.
    /// </summary>
    public class GoPayProvider : IOnlinePaymentProvider
    {
        /// <summary>
        /// Cached gateway settings parsed from the payment method's configuration XML. It stays
        /// null until a configured method is found, and it is set back to null when a
        /// PaymentMethods sync completes.
        /// </summary>
        private ConfigData _configData;
        /// <summary>
        /// The payment method loaded with the settings, kept so IsGoPayPayment can compare against
        /// it without loading the entity again.
        /// </summary>
        private FENDANIA.Shop.IQIPaymentMethod _paymentMethod;

        /// <summary>
        /// Order matters here: the index of a gateway instrument in this array is what gets stored
        /// in the order's PaymentInstrument field, so Card is stored as 1 and Psc as 11. Reordering
        /// or inserting entries changes the meaning of values already saved on orders.
        /// </summary>
        private readonly PaymentInstrument[] _paymentInstruments = {PaymentInstrument.BankAccount, PaymentInstrument.Card, PaymentInstrument.GlobalCard,
            PaymentInstrument.OfflineBankTransfer, PaymentInstrument.OfflinePaymentCard, PaymentInstrument.OfflineMicropayment, PaymentInstrument.Paypal, PaymentInstrument.TrustlyCard, PaymentInstrument.Applepay,
            PaymentInstrument.AlzaPay, PaymentInstrument.Bitcoin, PaymentInstrument.Psc};

        /// <summary>
        /// Drops and reloads the cached GoPay settings when a sync reports ProcessStatus 2 for the
        /// "PaymentMethods" sync, so later calls see the new configuration.
        /// </summary>
        private void HandleSyncFinishedEvent(Portal.Events.ISyncStatusChangedEvent eventArgs)
        {
            // Load new configuration data if our configuration was changed
            if (eventArgs.ProcessStatus == 2 && "PaymentMethods".Equals(eventArgs.SyncName))
            {
                // The field must be cleared first, because initConfigData returns at once while
                // _configData is not null.
                _configData = null;
                initConfigData();
            }
        }

        /// <summary>
        /// Runs before an order is completed and gives GoPay orders their payment number early.
        /// Orders that are not IQIOrder or do not use the GoPay method are left untouched.
        /// </summary>
        private void HandleBeforeOrderCompletedEvent(Portal.Events.IBeforeOrderCompletedEvent appevent)
        {
            FENDANIA.Shop.IQIOrder order = appevent.Order as FENDANIA.Shop.IQIOrder;

            if (order == null || !IsGoPayPayment(order))
                return;

            // It is neccessary to create payment number earlier as we need check payment status before execution of NewOrderCompleted action
            string paymentNumber = FENDANIA.Shop.ShopController.Order.CreatePaymentNumber();

            // The number becomes the OrderNumber sent to GoPay by GetSendOrderUrl. It is also
            // logged with gateway errors.
            order["PaymentNumber"] = paymentNumber;
        }

        /// <summary>
        /// Builds a connector from the cached settings. It returns null when GoPay is not
        /// configured, so callers test goConnector?.AccessToken for both the null connector and the
        /// failed token case.
        /// </summary>
        private GPConnector GetConnector()
        {
            if (_configData == null)
                return null;

            return GetConnector(_configData.ClientId, _configData.ClientSecret, _configData.ApiUrl);
        }

        /// <summary>
        /// Creates a connector and asks GoPay for an app token straight away. Failures are logged
        /// with the gateway's last response but are not thrown. The caller always gets the
        /// connector back and must check AccessToken before using it.
        /// </summary>
        public GPConnector GetConnector(string clientId, string clientSecret, string apiUrl)
        {
            var goConnector = new GPConnector(apiUrl, clientId, clientSecret, true);
            try
            {
                goConnector.GetAppToken();
                // A null token after GetAppToken means the token request failed without an
                // exception. The gateway's response is logged only when it exists.
                if (goConnector.AccessToken == null)
                {
                    var errResponse = goConnector.LastResponse;
                    if (errResponse != null)
                        PortalController.Logging.LogItem(LogItemTypes.Notification, "GoPay.GetConnector", null, string.Format("ApiUrl: {0}, Server: {1}, StatusCode: {2}, Content: {3}, Error message: {4}", apiUrl, errResponse.Server, errResponse.StatusCode, errResponse.Content, errResponse.ErrorMessage));
                }
            }
            catch (Exception)
            {
                // Exceptions from the token request are swallowed after logging, so the returned
                // connector has no token and callers stop at their AccessToken check.
                var errResponse = goConnector.LastResponse;
                if (errResponse != null)
                    PortalController.Logging.LogItem(LogItemTypes.Notification, "GoPay.GetConnector", null, string.Format("ApiUrl: {0}, Server: {1}, StatusCode: {2}, Content: {3}, Error message: {4}", apiUrl, errResponse.Server, errResponse.StatusCode, errResponse.Content, errResponse.ErrorMessage));
            }

            // Returned in every case: token present, token missing, or exception caught.
            return goConnector;
        }

        /// <summary>
        /// Builds the GoPay payment request without sending it. Amounts are in hundredths of the
        /// currency unit, for example 250.00 becomes 25000. Each order item becomes one line, and a
        /// nonzero discAmount adds a "Discounts" line. The request targets the merchant goId and
        /// carries the callback URLs and the payer's email.
        /// </summary>
        public BasePayment CreatePayment(Currency currency, string lang, string orderNumber, long amount,
            long discAmount, FENDANIA.Shop.IOrderItem[] items, long goId, string notificationUrl, string retUrl,
            string contactEmail)
        {
            // The "GoPay"/"PreferCard" setting is used when present; otherwise "GoPayPreferCard"
            // is read, which defaults to "true". When the result is true, the card is offered as
            // the payer's default instrument, and otherwise no default is set.
            bool preferCard = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("GoPay", "PreferCard")
                ?? PortalController.Configuration.GetConfigurationValue("GoPayPreferCard", "true"));

            PaymentInstrument? defPayInstr = null;
            if (preferCard)
                defPayInstr = PaymentInstrument.Card;

            // The Target type MerchantId tells GoPay that GoId is the merchant to be credited.
            // NotificationUrl receives the gateway's server call, and ReturnUrl is where the
            // customer's browser is sent back.
            BasePayment paymentReq = new BasePayment
            {
                Currency = currency,
                Lang = lang,
                OrderNumber = orderNumber,
                Amount = amount,
                Target = new Target
                {
                    GoId = goId,
                    Type = Target.TargetType.MerchantId
                },
                Callback = new Callback
                {
                    NotificationUrl = notificationUrl,
                    ReturnUrl = retUrl,
                },
                Payer = new Payer {
                    Contact = new PayerContact { Email = contactEmail },
                    DefaultPaymentInstrument = defPayInstr
                }
            };

            // Running total of the line amounts, discount line included.
            long itemsPrices = 0;
            //插入polozky objednavky
            if (paymentReq.Items == null)
                paymentReq.Items = new List<OrderItem>();

            // Item lines carry gross prices. For example, PriceInclVAT 50.50 with Quantity 2 gives
            // Amount (long)(50.50 × 2 × 100) = 10100. Count is the quantity cast to long, so a
            // fractional quantity is truncated in Count while Amount uses the full quantity.
            foreach (FENDANIA.Shop.IOrderItem item in items)
            {
                // The name comes from the item's Goods entity, and VatRate is the VAT percentage
                // cast to an int.
                var orderItem = new OrderItem()
                {
                    Name = item.Goods.Name,
                    Count = (long)item.Quantity,
                    Amount = (long)(EntityHelper.GetEntityProperty<decimal>(item, "PriceInclVAT") * item.Quantity * 100),
                    VatRate = (int)item.VATPct
                };
                itemsPrices += orderItem.Amount;
                paymentReq.Items.Add(orderItem);
            }

            // The discount line is added only for a nonzero discAmount. It is passed through
            // unchanged as a single item of type Discount with no VAT.
            if (discAmount != 0)
            {
                var orderItem = new OrderItem
                {
                    Name = "Discounts",
                    ItemType = ItemType.Discount,
                    Count = 1,
                    Amount = discAmount,
                    VatRate = 0
                };
                itemsPrices += orderItem.Amount;
                paymentReq.Items.Add(orderItem);
            }

            return paymentReq;
        }

        #region IOnlinePaymentProvider Members

        public string ProviderName
        {
            get { return "GoPay"; }
        }

        /// <summary>
        /// Tells the portal that payment state can be polled through CheckPaymentStatus.
        /// </summary>
        public bool SupportsStatusCheck => true;

        /// <summary>
        /// Checks the order's selected payment method, identified by its IC and U pair.
        /// </summary>
        public bool IsGoPayPayment(FENDANIA.Shop.IQIOrder order)
        {
            return IsGoPayPayment(order.PaymentMethodIC, order.PaymentMethodU);
        }

        public bool IsGoPayPayment(FENDANIA.Shop.IQIPaymentService paymentService)
        {
            return IsGoPayPayment(paymentService.PaymentMethodIC, paymentService.PaymentMethodU); 
        }

        /// <summary>
        /// Returns false whenever GoPay settings cannot be loaded, even if the method itself is a
        /// GoPay one. The cached method is checked first to avoid a lookup. Otherwise the method
        /// entity is loaded and judged by its PaymentType.
        /// </summary>
        public bool IsGoPayPayment(long paymentMethodIC, int paymentMethodU)
        {
            initConfigData();
            if (_configData == null)
                return false;

            if (this._paymentMethod != null && this._paymentMethod.Equals(paymentMethodIC, paymentMethodU))
                return true;

            return IsGoPayPayment(PortalController.Entity.GetEntityByICU<FENDANIA.Shop.IPaymentMethod>(paymentMethodIC, paymentMethodU) as FENDANIA.Shop.IQIPaymentMethod);
        }

        /// <summary>
        /// A payment method counts as GoPay when its PaymentType is 2. Null gives false.
        /// </summary>
        public bool IsGoPayPayment(FENDANIA.Shop.IPaymentMethod paymentMethod)
        {
            if (paymentMethod == null)
                return false;
            else
                return paymentMethod.PaymentType == 2;
        }

        /// <summary>
        /// Loads the settings only once. The GoPay method is the entity with PaymentType 2. Its
        /// PaymentConfiguration XML is parsed into ConfigData, with the sandbox flag taken from the
        /// "OnLinePayment"/"Sandbox" setting.
        /// </summary>
        private void initConfigData()
        {
            if (_configData != null)
                return;
            _paymentMethod = EntityHelper.GetEntity<FENDANIA.Shop.IPaymentMethod>("PaymentType", 2) as FENDANIA.Shop.IQIPaymentMethod;
            // With no such method or an empty configuration, _configData stays null and the lookup
            // is repeated on every later call.
            if (_paymentMethod == null || string.IsNullOrEmpty(_paymentMethod.PaymentConfiguration))
                return;

            bool sandbox = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("OnLinePayment", "Sandbox", "false"));
            _configData = new ConfigData(sandbox);
            // _configData is assigned before parsing, so it is already non-null while the XML is
            // being read.
            _configData.LoadFromSerializedXmlString(_paymentMethod.PaymentConfiguration);
        }

        /// <summary>
        /// Checks if particular payment is selected
        /// </summary>
        public bool IsPaymentSelected(long paymentMethodIC, int paymentMethodU)
        {
            // Selection uses the same check as IsGoPayPayment, including the need for loaded
            // settings.
            return IsGoPayPayment(paymentMethodIC, paymentMethodU);
        }

        public bool IsPaymentSelected(FENDANIA.Shop.IPaymentMethod paymentMethod)
        {
            // Unlike the IC/U overload, this one does not load settings; it only checks
            // PaymentType.
            return IsGoPayPayment(paymentMethod);
        }

        /// <summary>
        /// Returns order url. If order doesn't exist yet, it is created.
        /// </summary>
        public string GetSendOrderUrl(FENDANIA.Shop.IQIOrder order)
        {
            // The URL comes from one of two paths. If the order already has a GoPay transaction,
            // its current gateway URL is fetched. Otherwise a new payment is created and its id is
            // saved on the order, and that id is what later notifications and status checks look
            // up.
            GPConnector goConnector;
            Payment response;

            //Pokud byla objdnavka jiz odeslána a zaplacení nebylo dokončeno, je třeba zkontrolovat stav platby na gopay
            //a pokud je platba ještě možná, gopay nám pošle url na které jí máme poslat
            if (!string.IsNullOrEmpty(order.PaymentTransactionID))
            {
                // The process-wide ServicePointManager settings are saved here and restored in
                // finally, so TLS 1.2 is forced only for this status call. Other connections keep
                // the protocol they had before.
                SecurityProtocolType vChangedProtocols = ServicePointManager.SecurityProtocol;
                int previousConnLimit = ServicePointManager.DefaultConnectionLimit;
                try
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                    goConnector = GetConnector();
                    // A null result means the gateway or its settings are unavailable.
                    // CreatePaymentLinkControl turns that into a message for the user.
                    if (goConnector?.AccessToken == null)
                        return null;
                    // PaymentTransactionID holds the numeric GoPay payment id, so a non-numeric
                    // value throws here.
                    response = goConnector.PaymentStatus(long.Parse(order.PaymentTransactionID));
                    // When the status call returns no payment, execution falls through and a new
                    // payment is created for the order.
                    if (response != null)
                        return response.GwUrl;
                }
                finally
                {
                    ServicePointManager.SecurityProtocol = vChangedProtocols;
                    ServicePointManager.DefaultConnectionLimit = previousConnLimit;
                }
            }

            // The setting names the order property that holds the amount to charge; the default is
            // FinalPriceInclVAT.
            string amountAttributeName = PortalController.Configuration.GetConfigurationValue("OnlinePayment", "PriceAttribute", "FinalPriceInclVAT");
            // Converted to hundredths and truncated. For example, 1234.567 becomes (long)123456.7
            // = 123456.
            long amount = (long)(EntityHelper.GetEntityProperty<decimal>(order, amountAttributeName) * 100);

            long discAmount = 0;
            // Order and volume discount percentages are summed. The charged amount is treated as a
            // price with that percentage on top, and the difference is taken as the discount.
            decimal discountPct = order.OrderDiscountPct + order.VolumeDiscountPct;
            if (discountPct != 0)
            {
                // Example: amount 12100 with 10 % total discount gives 12100 / 1.1 = 11000, so
                // discAmount = 1100. A zero percentage leaves discAmount at 0, and no discount
                // line is sent.
                decimal priceWoVAT = amount / (1 + discountPct / 100);
                discAmount = (long)(amount - priceWoVAT);
            }

            IQIUser orderUser = PortalController.Entity.GetEntityByICU<IUser>(order.LoginIC, order.LoginU) as IQIUser;
            // The customer email stored on the order wins. Otherwise the email of the ordering
            // user is used, and it stays null when neither exists.
            string userEmail = !String.IsNullOrEmpty(order.CustomerEmail) ? order.CustomerEmail : (orderUser != null ? orderUser.Email : null);

            // The order's Items are used when loaded. Otherwise the items are read by the order's
            // InternalID.
            FENDANIA.Shop.IOrderItem[] items = order.Items;
            if (items == null)
                items = FENDANIA.Shop.ShopController.Order.GetOrderItemsList(order.InternalID);

            try
            {
                // The currency code is parsed case-insensitively into the GoPay Currency enum, and
                // the language is always "CS". A code that is not an enum name throws an exception
                // that is not a GPClientException, so the catch below rethrows it unchanged.
                BasePayment paymentReq = CreatePayment((Currency) Enum.Parse(typeof(Currency), order.Currency, true),
                    "CS", order.PaymentNumber, amount, discAmount, items, _configData.GoId,
                    _configData.NotificationUrl, _configData.ReplayUrl, userEmail);

                // The payment is sent only when a token was obtained. Without one the method
                // returns null and the order is not changed.
                goConnector = GetConnector();
                if (goConnector?.AccessToken == null)
                    return null;
                response = goConnector.CreatePayment(paymentReq);
            }
            catch (Exception e)
            {
                // GoPay client errors are recognised directly or one level down as the inner
                // exception. Anything else is rethrown as is.
                var exception = e as GPClientException;
                if (exception == null && e.InnerException != null)
                    exception = e.InnerException as GPClientException;
                if (exception == null)
                    throw;
                // When GoPay sent field-level error messages, the log gets the request's key
                // values plus one line per error. Otherwise only the exception message is logged.
                StringBuilder strBuilder = null;
                if (exception.Error.ErrorMessages != null)
                {
                    strBuilder = new StringBuilder();
                    strBuilder.AppendFormat("Currency: {0}, Lang: {1}, PaymentNumber: {2}, Amount: {3}, GoId: {4}, NotifyUrl: {5}, ReplayUrl: {6}, Email: {7}\r\n----------------------\r\n", order.Currency, "CS", order.PaymentNumber, amount, _configData.GoId, _configData.NotificationUrl, _configData.ReplayUrl, userEmail);
                    foreach (ErrorElement err in exception.Error.ErrorMessages)
                    {
                        strBuilder.AppendFormat("Field: {0} Code: {1}, Name: {2}, Message: {3}, Description: {4}, Scope: {5}\r\n", err.Field, err.ErrorCode, err.ErrorName, err.Message, err.Description, err.Scope);
                    }
                }
                PortalController.Logging.LogItem(LogItemTypes.CriticalError, "GoPayProvider.GetSendOrderUrl",
                    order.PaymentNumber, strBuilder != null ? strBuilder.ToString() : exception.Message, exception.StackTrace);
                // The client exception is logged as a critical error and then thrown to the
                // caller.
                throw exception;
            }
            // The gateway's payment id is stored as text on the order and saved. GetSendOrderUrl
            // reuses it on the next call, and HandleReplay and CheckPaymentStatus find the order
            // by it.
            EntityHelper.SetEntityProperty(order, "PaymentTransactionID", response.Id.ToString());
            EntityHelper.UpdateEntity(order);

            return response.GwUrl;
        }

        /// <summary>
        /// Creates control, which redirects to order URl. This method allows to create the URL on demand. If only URL is necessary,
        /// GetSendOrderUrl is faster.
        /// </summary>
        public Control CreatePaymentLinkControl(FENDANIA.Shop.IQIOrder order, TokenInfo tokenInfo)
        {
            // This call may create a GoPay payment and update the order, so building the control
            // has that effect too.
            string url = GetSendOrderUrl(order);

            // A null or empty URL means the gateway could not be reached. The customer sees a
            // localized message with a Czech default text instead of a link.
            if (string.IsNullOrEmpty(url))
            {
                return
                    new LiteralControl(PortalController.Globalization.GetText("Text.PaymentGatewayUnavailable",
                        "S platební bránou se nelze spojit a není proto možné vytvořit odkaz na platbu."));
            }

            if (tokenInfo != null)
            {
                // With DisplayType "Link", compared case-insensitively, the bare URL is returned
                // as text instead of an anchor.
                if ("Link".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
                {
                    return new LiteralControl(url);
                }
            }

            var goLink = new HyperLink();
            // The link text comes from the token's Text property when present, else from the
            // localized "Text.PaymentLink" text.
            if (tokenInfo != null && tokenInfo.HasProperty("Text"))
                goLink.Text = tokenInfo.GetPropertyValue("Text", true);
            else
                goLink.Text =
                    PortalController.Globalization.GetText("Text.PaymentLink",
                        "Přejít na platební bránu.");

            goLink.NavigateUrl = url;
            Control ctrl = goLink;
            // Only a token can add surrounding HTML and attributes. Without one the plain
            // HyperLink is returned.
            if (tokenInfo != null)
            {
                ctrl = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, goLink);
                CommonTemplateTokenHandlers.SetControlAttributes(ctrl, tokenInfo);
            }
            return ctrl;
        }

        /// <summary>
        /// Decides if particular call is call from payment gateway.
        /// Null is returned when ctrl is not returned. Non-null value is returned, when 
        /// the control should be shown instead of standard portal output.
        /// </summary>
        /// <returns>Control to be shown instead of standard portal output</returns>
        public bool IsGatewayReplay(out Control ctrl)
        {
            // Recognises the two gateway calls by the "act" query value. "GoPayReplay" is the
            // customer's return and produces a control to render. "GoPayNotification" is processed
            // here and leaves ctrl null. Any other request returns false.
            ctrl = null;
            if ("GoPayReplay".Equals(HttpCallContext.Current.Request.QueryString["act"]))
            {
                // The provider passes itself, so the return page can use this instance to evaluate
                // the payment.
                ctrl = new FENDANIA.Shop.Controls.GoPayPaymentReplay(this);
                return true;
            }

            if ("GoPayNotification".Equals(HttpCallContext.Current.Request.QueryString["act"]))
            {
                // The notification's status result and data are discarded; only the order update
                // done inside HandleReplay matters here.
                HandleReplay(HttpCallContext.Current.Request, out _);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles a gateway call that carries the GoPay payment id in the "id" query value. It
        /// finds the order with that PaymentTransactionID, refreshes its status from GoPay, and
        /// returns the order's resulting status. Unknown is returned when GoPay is not configured
        /// or the id is not a number.
        /// </summary>
        public PaymentStatus HandleReplay(HttpRequest request, out Dictionary<string, string> replayData)
        {
            initConfigData();
            replayData = null;
            if (_configData == null)
            {
                // Without settings, the raw request body is logged as ASCII text so the call can
                // be inspected later.
                PortalController.Logging.LogItem(LogItemTypes.Warning, "GoPay.HandleReplay", null, "GoPay is not configured properly. Request:\n" + Encoding.ASCII.GetString(request.BinaryRead(request.ContentLength)), null);
                return PaymentStatus.Unknown;
            }


            long paymentId;

            if (!long.TryParse(request.QueryString["id"], out paymentId))
            {
                PortalController.Logging.LogItem(LogItemTypes.Warning, "GoPay.HandleReplay", null, "Invalid payment id returned from GoPay Gateway: " + request.QueryString["id"], null);
                return PaymentStatus.Unknown;
            }

            // The order lookup matches the id as text, the same form GetSendOrderUrl stored.
            Condition cnd = new SqlEntityCondition("PaymentTransactionID", paymentId.ToString(), ComparsionOperator.Equal);

            FENDANIA.Shop.IQIOrder order = EntityHelper.GetEntity<FENDANIA.Shop.IOrder>(cnd) as FENDANIA.Shop.IQIOrder;

            PortalController.Logging.LogItem(LogItemTypes.Notification, "GoPay.HandleReplay", order?.InternalID.ToString(), $"HandleReplay called for transaction id: {paymentId}");
            if (order != null)
                CheckPaymentStatus(order, out replayData);
            // With no matching order, 0 is cast to PaymentStatus. replayData then stays null.
            return (PaymentStatus)(order != null ? order.PaymentStatus : 0);
        }

        /// <summary>
        /// Refreshes an order's payment status and discards the extra data.
        /// </summary>
        public void CheckPaymentStatus(FENDANIA.Shop.IQIOrder order)
        {
            CheckPaymentStatus(order, out _);
        }

		/// <summary>
		/// Refreshes the given order object from GoPay and saves it. Orders without a
		/// PaymentTransactionID are left unchanged, with replayData null.
		/// </summary>
		public void CheckPaymentStatus(FENDANIA.Shop.IQIOrder order, out Dictionary<string, string> replayData)
		{
			replayData = null;
			if (!string.IsNullOrEmpty(order.PaymentTransactionID))
            {
                // The inner overload loads its own copy of the order from the database and may
                // update that copy.
                PaymentStatus status = CheckPaymentStatus(long.Parse(order.PaymentTransactionID), out FENDANIA.Shop.IQIOrder updatedOrder, out replayData);

                // Fields the inner overload may have set are copied onto the caller's object, so
                // both copies agree before this one is saved.
                if (updatedOrder != null)
                {
                    order["PaymentStatus"] = updatedOrder["PaymentStatus"];
                    order["PaymentExternalStatus"] = updatedOrder["PaymentExternalStatus"];
                    order["EETInfo"] = updatedOrder["EETInfo"];
                    order["PaymentLog"] = updatedOrder["PaymentLog"];
                    order["PaymentStatusChangeDate"] = updatedOrder["PaymentStatusChangeDate"];
                    order["SyncLastCallDate"] = updatedOrder["SyncLastCallDate"];
                    order["ProcessStatus"] = updatedOrder["ProcessStatus"];
                }
                else
                {
                    // When no order copy came back, for example because the gateway was
                    // unreachable or the state was missing, the returned status is written
                    // directly. So an Error or Unknown result also overwrites the stored status.
                    order["PaymentStatus"] = (int)status;
                    order["PaymentStatusChangeDate"] = DateTime.Now;
                }
                // After saving, the modified-property marks are cleared, so the copied values are
                // not treated as pending changes.
                EntityHelper.UpdateEntity(order);
                (order as EntityBase)?.ClearModifiedProperties();
            }
        }

        /// <summary>
        /// Asks GoPay for the payment's state, maps it to a PaymentStatus, and updates the order
        /// found by PaymentTransactionID when the status changed. replayData gets the order id, the
        /// original status values and substate text for the return page. Error is returned when no
        /// token is available or GoPay reports error code 200. Unknown is returned for missing
        /// data, 4xx-type failures or no matching order. Other failures are logged and rethrown.
        /// </summary>
        public PaymentStatus CheckPaymentStatus(long paymentId, out FENDANIA.Shop.IQIOrder order, out Dictionary<string, string> replayData)
        {
            order = null;
            replayData = new Dictionary<string, string>();
            PaymentStatus rv;

        
            GPConnector goConnector = GetConnector();

            // A missing connector or token is reported as Error, not thrown.
            if (goConnector?.AccessToken == null)
            {
                return PaymentStatus.Error;
            }

            Payment response;
            try
            {
                response = goConnector.PaymentStatus(paymentId);
            }
            catch (GPClientException e)
            {
                var strBuilder = new StringBuilder();
                if (e.Error.ErrorMessages != null)
                {
                    foreach (ErrorElement err in e.Error.ErrorMessages)
                    {
                        // According to the existing note, code 200 means the payment has not run
                        // yet and can be checked again later. It ends the check at once without
                        // logging.
                        if (err.ErrorCode == 200)
                        {
                            return PaymentStatus.Error; // Special value returned when the payment was not executed yet. It could be repeat later
                        }
                        strBuilder.Append(string.Format("Code: {0}\nField: {1}\nName: {2}\nMessage: {3}\nDescription: {4}\n",
                            err.ErrorCode, err.Field, err.ErrorName, err.Message, err.Description));
                        strBuilder.Append("\n==============================================\n\n");
                    }
                }

                // The raw gateway response body is appended after the parsed errors when present,
                // and the client exception is then rethrown.
                if (!string.IsNullOrEmpty(goConnector.LastResponse?.Content))
                {
                    strBuilder.Append("\n==============================================\n\n");
                    strBuilder.Append(goConnector.LastResponse.Content);
                }
                PortalController.Logging.LogItem(LogItemTypes.Error, "GoPay.CheckPaymentStatus", paymentId.ToString(), strBuilder.ToString());
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions are split by the HTTP status of the last response. Codes below
                // 500 give Unknown without logging. Server errors are logged with the response
                // body and rethrown.
                if ((int)goConnector.LastResponse.StatusCode < 500) // 500 is server error
                {
                    replayData = null;
                    return PaymentStatus.Unknown;
                }

                var resultInfo = ex.Message + "\r\n--------------------------------\r\n" + goConnector.LastResponse?.Content;
                PortalController.Logging.LogItem(LogItemTypes.Error, "GoPay.CheckPaymentStatus", paymentId.ToString(), resultInfo, ex.StackTrace);
                throw;
            }
            

            // A missing payment or a payment without a state leaves the order untouched and
            // replayData null.
            if (response == null)
            {
                PortalController.Logging.LogItem(LogItemTypes.Warning, "GoPay.CheckPaymentStatus", paymentId.ToString(), $"GoPay Gateway did not return payment info for payment id: {paymentId}");
                replayData = null;
                return PaymentStatus.Unknown;
            }

            if (response.State == null)
            {
                replayData = null;
                return PaymentStatus.Unknown;
            }

            // The order is looked up by the id as text. Without a match the status is Unknown, and
            // replayData stays an empty dictionary.
            Condition cnd = new SqlEntityCondition("PaymentTransactionID", paymentId.ToString(), ComparsionOperator.Equal);
            order = EntityHelper.GetEntity<FENDANIA.Shop.IOrder>(cnd) as FENDANIA.Shop.IQIOrder;

            if (order == null)
            {
                return PaymentStatus.Unknown;
            }

             
            replayData.Add("orderInternalId", order.InternalID.ToString());
             
            // Mapping of GoPay states: PAID becomes Completed, refunded and partially refunded
            // become Refunded, canceled and timed out become Cancelled, and every other state is
            // Pending.
            switch (response.State)
            {
                case Payment.SessionState.PAID: 
                    // A paid payment on an order still stored as Pending returns Completed without
                    // saving anything, so the stored status remains Pending after this call.
                    if (order.PaymentStatus == (int)PaymentStatus.Pending)
                        return PaymentStatus.Completed; //Notification might come little earlier for terminal - it could cause first start of completed events (one with pending status, see update of PaymentStatus below)
                    rv = PaymentStatus.Completed;
                    break;
                case Payment.SessionState.PARTIALLY_REFUNDED:
                case Payment.SessionState.REFUNDED:
                    rv = PaymentStatus.Refunded;
                    break;
                case Payment.SessionState.CANCELED:
                case Payment.SessionState.TIMEOUTED:
                    rv = PaymentStatus.Cancelled;
                    break;
                default:
                    rv = PaymentStatus.Pending;
                    break;
            }

            // When the mapped status equals the stored one, nothing is written, so repeated
            // notifications for the same state do not touch the order.
            if (order.PaymentStatus == (int)rv )
                return rv; // No change

            //Store EET data
            if (response.EetCode != null && !string.IsNullOrEmpty(response.EetCode.Fik))
            {
                // EET data is written only when GoPay returned a non-empty FIK code and the
                // serialized value differs from the stored one.
                var newEetInfo = new FENDANIA.Shop.EETInfo(response.EetCode.Fik, response.EetCode.Bkp, response.EetCode.Pkp).Serialize();
                if (order.EETInfo != newEetInfo)
                    order["EETInfo"] = newEetInfo;
            }

            //Store paymentInstrument
            if (response.PaymentInstrument.HasValue)
            {
                // Instruments missing from _paymentInstruments give index -1 and are not stored.
                var paymentInstrumentIndex = Array.IndexOf(_paymentInstruments, response.PaymentInstrument);
                if (paymentInstrumentIndex > -1)
                {
                    if (order.PaymentInstrument != paymentInstrumentIndex)
                        order["PaymentInstrument"] = paymentInstrumentIndex;
                }
            }


            // The external status text starts as the state's enum name, for example "PAID".
            string payStatus = response.State.ToString();
            // Any state whose name reads as canceled, in either spelling, forces the Cancelled
            // status.
            if (rv != PaymentStatus.Cancelled && (payStatus == "CANCELED" || payStatus == "CANCELLED"))
            {
                //Edit specific statuses so it could fit into standard PaymentStatus
                rv = PaymentStatus.Cancelled;
            }
            if (response.SubState != null)
            {
                // The English substate description is appended. For example, PAID with
                // BANK_PAYMENT_CONFIRMED_BY_STATEMENT gives "PAID; Bank payment confirmed by
                // statement.", and the same combined text is stored as PaymentExternalStatus.
                payStatus = payStatus + "; " + getSubstateText(response.SubState.Value);
                replayData.Add("substate", payStatus);
            }

            // The stored values are the final ones written to the order below.
            replayData.Add("orgPaymentStatus", ((int)rv).ToString());
            replayData.Add("orgPaymentExternalStatus", payStatus);

            order["PaymentStatus"] = (int)rv;
            order["PaymentExternalStatus"] = payStatus;
            try
            {
                // The newest entry is put in front of the existing log, giving a timestamp
                // followed by the gateway response text. Any failure while building it is ignored,
                // so the status update still goes ahead.
                order["PaymentLog"] = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}: {response}{Environment.NewLine}{order.PaymentLog}";
            }
            catch
            {
            }

            // A status change clears SyncLastCallDate and resets ProcessStatus to 0. The
            // order-based overload copies these same fields onto the caller's object.
            order["PaymentStatusChangeDate"] = DateTime.Now;
            order["ProcessStatus"] = 0;
            order["SyncLastCallDate"] = null;
            EntityHelper.UpdateEntity(order);

            // Each actual status change is logged with the order's internal id, the external text
            // and the mapped status.
            PortalController.Logging.LogItem(LogItemTypes.Notification, "OnlinePayment", order.InternalID.ToString(), $"Setting order status: {payStatus} ({rv})");
            return rv;
        }
        #endregion

        #region Substates

        /// <summary>
        /// Turns a GoPay substate into an English description for the external status text. Several
        /// substates share one text, for example the 3D Secure declines. Values not listed give a
        /// fallback text containing the enum name.
        /// </summary>
        string getSubstateText(SessionSubState subStateValue)
        {
            string strStatus = null;
            switch (subStateValue)
            {
                case SessionSubState.PENDING_PAYMENT_ON_GATEWAY:
                    strStatus = "Payment pending.We are waiting for the online payment to be made.";
                    break;
                case SessionSubState.PENDING_OFFLINE_PAYMENT:
                    strStatus = "Payment pending.We are waiting for the offline payment to be made.";
                    break;
                case SessionSubState.BANK_PAYMENT_CONFIRMED_BY_LOA:
                    strStatus = "Bank payment confirmed by letter of advice.";
                    break;
                case SessionSubState.BANK_PAYMENT_CONFIRMED_BY_STATEMENT:
                    strStatus = "Bank payment confirmed by statement.";
                    break;
                case SessionSubState.BANK_PAYMENT_DECLINED:
                    strStatus = "Bank payment not authorised.";
                    break;
                case SessionSubState.AUTH_DECL_CREDIT_LIMIT_EXCEEDED:
                    strStatus = "Payment declined by the customer’s bank authorization centre.The payment card limit had been reached.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_ISSUER_NOT_VALIDATE:
                    strStatus = "Payment declined by the customer’s bank authorization centre.There are some issues at the card issuer side.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_ISSUER_ISSUE:
                    strStatus = "Payment declined by the customer’s bank authorization centre.Issues at the card issuer side.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_BLOCKED:
                    strStatus = "Payment declined by the customer’s bank authorization centre.Payment card blocked.";
                    break;
                case SessionSubState.AUTH_DECL_INSUFFICIENT_AMOUNT:
                    strStatus = "Payment declined by the customer’s bank authorization centre.Insufficient funds at the payment card.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_EXPIRED:
                    strStatus = "Payment declined by the customer’s bank authorization centre.The payment card is expired.";
                    break;
                case SessionSubState.AUTH_DECL_CVV_DECLINED:
                    strStatus = "Payment declined by the customer’s bank authorization centre.The CVV / CVC code had been declined.";
                    break;
                case SessionSubState.AUTH_DECL_BAD_CREDENTIALS:
                case SessionSubState.AUTH_DECL_REQUEST_NOT_ALLOWED:
                case SessionSubState.AUTH_DECL_SSL_PARSE_ERROR:
                case SessionSubState.AUTH_DECL_NO_ATTEMPTS:
                case SessionSubState.AUTH_DECL_SERVICE_DECLINED:
                case SessionSubState.GW_AUTH_DECL_3DS_INVALID_SUBJECT:
                case SessionSubState.GW_AUTH_DECL_3DS_FAILED:
                    strStatus = "Payment declined in the 3D Secure system of the customer’s bank.";
                    break;
                case SessionSubState.AUTH_TEMP_CARD_NOT_VALIDATE:
                case SessionSubState.AUTH_TEMP_EVID_INCOMPLETE:
                    strStatus = "Payment declined by the customer’s bank authorization centre.There are some issues with the payment card.";
                    break;
                case SessionSubState.AUTH_TEMP_SYSTEM_LOST:
                case SessionSubState.AUTH_CARD_ACCOUNT_ERROR:
                    strStatus = "Payment declined by the customer’s bank authorization centre.There are some issues with the payment card account.";
                    break;
                case SessionSubState.AUTH_TEMP_UNSPECIFIED_ERR:
                    strStatus = "Payment declined by the customer’s bank authorization centre.There are some technical issues in the customer’s bank authorization centre.";
                    break;
                case SessionSubState.AUTH_TEMP_CARD_BAD_DETDAILS:
                    strStatus = "Payment declined by the customer’s bank authorization centre.The customer entered an incorrect card number.";
                    break;
                case SessionSubState.AUTH_TEMP_NOT_ALLOWED:
                    strStatus = "Payment declined by the customer’s bank authorization centre.The customer’s card had not been authorized to make the payment.";
                    break;
                case SessionSubState.AUTH_TEMP_DETAILS_CHANGED:
                    strStatus = "Payment declined by the customer’s bank authorization centre.The card limits had been exceeded.";
                    break;
                case SessionSubState.AUTH_TEMP_N0_CONNECT_ISSUER:
                    strStatus = "A technical issue occured in the customer’s bank authorization centre.";
                    break;
                case SessionSubState.GENERAL_PAYMNENT_FAILED:
                case SessionSubState.CC_INVALID:
                    strStatus = "Payment not made.";
                    break;
                case SessionSubState.BANK_TIMEOUTED:
                    strStatus = "Payment not made.Customer did not enter the payment credentials in the time limit at the payment gateway.";
                    break;
                case SessionSubState.AUTH_DECL_REASON_NOTIFIED:
                    strStatus = "Payment not made.The specific reason is to be reported to the customer.";
                    break;
                case SessionSubState.REFUND_SUM_EXCEED:
                    strStatus = "Payment not made.The total credited amounts exceeded the amount paid.";
                    break;
                case SessionSubState.REFUND_USR_NOT_ALLOWED:
                    strStatus = "Payment not made.The user is not authorized to undertake the operation.";
                    break;
                case SessionSubState.REFUND_SUM_NOT_AVAILABLE:
                    strStatus = "Payment not made.The amount due exceeded the amount authorized.";
                    break;
                case SessionSubState.REFUND_UKNOWN:
                    strStatus = "Payment not made.There were several attempts to settle the payment.";
                    break;
                case SessionSubState.REFUND_ISSUER_NOT_AVAILABLE:
                    strStatus = "Technical error on issuer’s side.";
                    break;
                case SessionSubState.GW_CANNOT_CONNECT_TO_SMS_GATEWAY:
                    strStatus = "Unable to deliver SMS.";
                    break;
                case SessionSubState.GW_REGION_CARD_ERROR:
                    strStatus = "Unsupported payment card region.";
                    break;
                case SessionSubState.BANK_CANCELLED:
                    strStatus = "Cardholder cancelled the payment.";
                    break;
                case SessionSubState.AUTH_CARD_BLOCKED_REGION_ERROR:
                    // This text begins with a line break, which therefore appears inside the
                    // stored external status.
                    strStatus = "\r\nDeclined by issuer - card blocked.";
                    break;
                case SessionSubState.AUTH_REVERSAL_ALREADY_DONE:
                    strStatus = "Duplicate transaction reversal.";
                    break;
                case SessionSubState.AUTH_DUPLICATED:
                    strStatus = "Duplicate transaction.";
                    break;
                case SessionSubState.AUTH_BANK_GENERAL_FAILED:
                    strStatus = "Bank account payment declined.";
                    break;
                case SessionSubState.BANK_PAYMENT_CANCELLED_BY_USER:
                    strStatus = "Payment cancelled by customer.";
                    break;
                case SessionSubState.PENDING_OFFLINE_PAYMENT_SMS_SENT:
                    strStatus = "SMS was sent but not delivered yet.";
                    break;
                case SessionSubState.PENDING_OFFLINE_BTC:
                    strStatus = "Payment is being processed in the Bitcoin network.";
                    break;
                case SessionSubState.WRONG_AMOUNT_PAID:
                    strStatus = "Payment was not paid in full.";
                    break;
                case SessionSubState.PAYMENT_AFTER_TIMEOUT:
                    strStatus = "Payment made after expiration.";
                    break;
                case SessionSubState.AUTH_PSD2_DECL_NO_CONSENT:
                    strStatus = "Customer has not given PSD2 consent.";
                    break;
                case SessionSubState.AUTH_PSD2_DECL:
                    strStatus = "PSD2 payment declined.";
                    break;
                case SessionSubState.AUTH_PSD2_NO_ACCOUNT:
                    strStatus = "PSD2 requested account not found.";
                    break;
                default:
                    // Substates added to the GoPay library later still produce readable text
                    // through this fallback.
                    strStatus = "Unknown SunState: " + subStateValue.ToString();
                    break;
            }
            return strStatus;

        }

        /// <summary>
        /// Czech counterpart of getSubstateText. It covers the same substates with the same
        /// groupings and has its own fallback text for unlisted values.
        /// </summary>
        string getSubstateTextCZ(SessionSubState subStateValue)
        {
            string strStatus = null;
            switch (subStateValue)
            {
                case SessionSubState.PENDING_PAYMENT_ON_GATEWAY:
                    strStatus = "Čekáme na provedení online platby.";
                    break;
                case SessionSubState.PENDING_OFFLINE_PAYMENT:
                    strStatus = "Čekáme na provedení offline platby.";
                    break;
                case SessionSubState.BANK_PAYMENT_CONFIRMED_BY_LOA:
                    strStatus = "Bankovní platba potvrzena avízem.";
                    break;
                case SessionSubState.BANK_PAYMENT_CONFIRMED_BY_STATEMENT:
                    strStatus = "Bankovní platba potvrzena výpisem.";
                    break;
                case SessionSubState.BANK_PAYMENT_DECLINED:
                    strStatus = "Bankovní platba nebyla potvrzena.";
                    break;
                case SessionSubState.AUTH_DECL_CREDIT_LIMIT_EXCEEDED:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu dosažení limitů na platební kartě.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_ISSUER_NOT_VALIDATE:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu problémů na straně vydavatele platební karty.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_ISSUER_ISSUE:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu problému na straně vydavatele platební karty.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_BLOCKED:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu zablokované platební karty.";
                    break;
                case SessionSubState.AUTH_DECL_INSUFFICIENT_AMOUNT:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu nedostatku peněžních prostředků na platební kartě.";
                    break;
                case SessionSubState.AUTH_DECL_CARD_EXPIRED:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu expirované platební karty.";
                    break;
                case SessionSubState.AUTH_DECL_CVV_DECLINED:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu zamítnutí CVV/CVC kódu.";
                    break;
                case SessionSubState.AUTH_DECL_BAD_CREDENTIALS:
                case SessionSubState.AUTH_DECL_REQUEST_NOT_ALLOWED:
                case SessionSubState.AUTH_DECL_SSL_PARSE_ERROR:
                case SessionSubState.AUTH_DECL_NO_ATTEMPTS:
                case SessionSubState.AUTH_DECL_SERVICE_DECLINED:
                case SessionSubState.GW_AUTH_DECL_3DS_INVALID_SUBJECT:
                case SessionSubState.GW_AUTH_DECL_3DS_FAILED:
                    strStatus = "Zamítnutí platby v systému 3D Secure banky zákazníka.";
                    break;
                case SessionSubState.AUTH_TEMP_CARD_NOT_VALIDATE:
                case SessionSubState.AUTH_TEMP_EVID_INCOMPLETE:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu problémů na platební kartě.";
                    break;
                case SessionSubState.AUTH_TEMP_SYSTEM_LOST:
                case SessionSubState.AUTH_CARD_ACCOUNT_ERROR:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu problémů na účtu platební karty.";
                    break;
                case SessionSubState.AUTH_TEMP_UNSPECIFIED_ERR:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu technických problémů v autorizačním centru banky zákazníka.";
                    break;
                case SessionSubState.AUTH_TEMP_CARD_BAD_DETDAILS:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu chybného zadání čísla platební karty.";
                    break;
                case SessionSubState.AUTH_TEMP_NOT_ALLOWED:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka, platba nebyla povolena na platební kartě zákazníka.";
                    break;
                case SessionSubState.AUTH_TEMP_DETAILS_CHANGED:
                    strStatus = "Zamítnutí platby v autorizačním centru banky zákazníka z důvodu dosažení nastavených limitů na platební kartě.";
                    break;
                case SessionSubState.AUTH_TEMP_N0_CONNECT_ISSUER:
                    strStatus = "Nastal technický problém spojený s autorizačním centrem banky zákazníka.";
                    break;
                case SessionSubState.GENERAL_PAYMNENT_FAILED:
                case SessionSubState.CC_INVALID:
                    strStatus = "Platba nebyla provedena.";
                    break;
                case SessionSubState.BANK_TIMEOUTED:
                    strStatus = "Platba nebyla provedena. Platební údaje nebyly zadány v časovém limitu na platební bráně.";
                    break;
                case SessionSubState.AUTH_DECL_REASON_NOTIFIED:
                    strStatus = "Platba nebyla provedena. Konkrétní důvod zamítnutí je sdělen přímo zákazníkovi.";
                    break;
                case SessionSubState.REFUND_SUM_EXCEED:
                    strStatus = "Platba nebyla provedena. Součet kreditovaných částek překročil uhrazenou částku.";
                    break;
                case SessionSubState.REFUND_USR_NOT_ALLOWED:
                    strStatus = "Platba nebyla provedena. Uživatel není oprávněn k provedení operace.";
                    break;
                case SessionSubState.REFUND_SUM_NOT_AVAILABLE:
                    strStatus = "Platba nebyla provedena. Částka k úhradě překročila autorizovanou částku.";
                    break;
                case SessionSubState.REFUND_UKNOWN:
                    strStatus = "Platba nebyla provedena z důvodu opakovaného zadání platby.";
                    break;
                case SessionSubState.REFUND_ISSUER_NOT_AVAILABLE:
                    strStatus = "Při platbě nastal technický problém na straně banky.";
                    break;
                case SessionSubState.GW_CANNOT_CONNECT_TO_SMS_GATEWAY:
                    strStatus = "SMS se nepodařilo doručit.";
                    break;
                case SessionSubState.GW_REGION_CARD_ERROR:
                    strStatus = "Platební karta je vydaná v regionu, ve kterém nejsou podporovány platby kartou.";
                    break;
                case SessionSubState.BANK_CANCELLED:
                    strStatus = "Držitel platební karty zrušil platbu.";
                    break;
                case SessionSubState.AUTH_CARD_BLOCKED_REGION_ERROR:
                    strStatus = "Platba byla zamítnuta v autorizačním centru banky zákazníka z důvodu zablokované platební karty.";
                    break;
                case SessionSubState.AUTH_REVERSAL_ALREADY_DONE:
                    strStatus = "Duplicitni reversal transakce.";
                    break;
                case SessionSubState.AUTH_DUPLICATED:
                    strStatus = "Duplicitní transakce.";
                    break;
                case SessionSubState.AUTH_BANK_GENERAL_FAILED:
                    strStatus = "Bankovní platba byla zamítnuta.";
                    break;
                case SessionSubState.BANK_PAYMENT_CANCELLED_BY_USER:
                    strStatus = "Platba zrušena uživatelem.";
                    break;
                case SessionSubState.PENDING_OFFLINE_PAYMENT_SMS_SENT:
                    strStatus = "SMS byla odeslána. Zatím se ji nepodařilo doručit.";
                    break;
                case SessionSubState.PENDING_OFFLINE_BTC:
                    strStatus = "Platba byla přijata. Platba bude připsána po zpracování v síti Bitcoin.";
                    break;
                case SessionSubState.WRONG_AMOUNT_PAID:
                    strStatus = "Platba nebyla uhrazena v plné výši.";
                    break;
                case SessionSubState.PAYMENT_AFTER_TIMEOUT:
                    strStatus = "Platba byla provedena po splatnosti.";
                    break;
                case SessionSubState.AUTH_PSD2_DECL_NO_CONSENT:
                    strStatus = "Zákazník neudělil souhlas s provedením PSD2 platby.";
                    break;
                case SessionSubState.AUTH_PSD2_DECL:
                    strStatus = "PSD2 platba zamítnuta.";
                    break;
                case SessionSubState.AUTH_PSD2_NO_ACCOUNT:
                    strStatus = "PSD2 požadovaný účet nenalezen.";
                    break;
                default:
                    strStatus = "Neznámý SubState: " + subStateValue.ToString();
                    break;
            }
            return strStatus;

        }


#endregion

    }
}
