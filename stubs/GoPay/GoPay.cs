// Stands in for the GoPay .NET SDK (the GoPay payment gateway client, not served): a plain
// stand-in with only the members the shop's GoPayProvider calls. The connector hands out an
// access token for any non-empty client id and secret, keeps the payments it creates in this
// process and reports each of them as created and not paid (billing answers unpaid); it makes no
// call to a gateway. Gateway addresses are built from the configured API URL.
using System;
using System.Collections.Generic;
using GoPay.Common;
using GoPay.Model.Payment;
using GoPay.Model.Payments;

namespace GoPay
{
    /// <summary>
    /// Response of the last call: the status and content the gateway would have sent.
    /// </summary>
    public class GPResponse
    {
        public string Server { get; set; }
        public int StatusCode { get; set; }
        public string Content { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class GPConnector
    {
        private static readonly Dictionary<long, Payment> _payments = new Dictionary<long, Payment>();
        private static long _lastId = 3000000000L;

        private readonly string _apiUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;

        public GPConnector(string apiUrl, string clientId, string clientSecret, bool isProduction)
        {
            _apiUrl = (apiUrl ?? string.Empty).TrimEnd('/');
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        public string AccessToken { get; private set; }

        public GPResponse LastResponse { get; private set; }

        /// <summary>
        /// A token for any non-empty client id and secret; otherwise AccessToken stays null and
        /// LastResponse tells why.
        /// </summary>
        public GPConnector GetAppToken()
        {
            if (string.IsNullOrEmpty(_clientId) || string.IsNullOrEmpty(_clientSecret))
            {
                AccessToken = null;
                LastResponse = new GPResponse { Server = _apiUrl, StatusCode = 401, Content = "{\"errors\":[{\"error_code\":202}]}", ErrorMessage = "Wrong client credentials" };
            }
            else
            {
                AccessToken = Guid.NewGuid().ToString("N");
                LastResponse = new GPResponse { Server = _apiUrl, StatusCode = 200, Content = string.Empty };
            }
            return this;
        }

        /// <summary>
        /// Keeps the payment and returns it as created, with the gateway address of its id.
        /// </summary>
        public Payment CreatePayment(BasePayment basePayment)
        {
            checkToken();
            if (basePayment == null || basePayment.Target == null || basePayment.Amount <= 0)
                throw new GPClientException(409, new ErrorElement { ErrorCode = 110, ErrorName = "INVALID", Field = basePayment == null || basePayment.Target == null ? "target" : "amount", Message = "Invalid value", Scope = "F" });
            lock (_payments)
            {
                long id = ++_lastId;
                Payment payment = new Payment
                {
                    Id = id,
                    OrderNumber = basePayment.OrderNumber,
                    Amount = basePayment.Amount,
                    Currency = basePayment.Currency,
                    Lang = basePayment.Lang,
                    Payer = basePayment.Payer,
                    Target = basePayment.Target,
                    Callback = basePayment.Callback,
                    Items = basePayment.Items,
                    State = Payment.SessionState.CREATED,
                    GwUrl = _apiUrl + "/gw/v3/" + id
                };
                _payments[id] = payment;
                LastResponse = new GPResponse { Server = _apiUrl, StatusCode = 200 };
                return payment;
            }
        }

        /// <summary>
        /// The kept payment (never paid); an unknown id is refused as the gateway refuses it.
        /// </summary>
        public Payment PaymentStatus(long id)
        {
            checkToken();
            lock (_payments)
            {
                Payment payment;
                if (!_payments.TryGetValue(id, out payment))
                    throw new GPClientException(404, new ErrorElement { ErrorCode = 404, ErrorName = "PAYMENT_NOT_FOUND", Field = "id", Message = "Payment not found", Scope = "G" });
                LastResponse = new GPResponse { Server = _apiUrl, StatusCode = 200 };
                return payment;
            }
        }

        private void checkToken()
        {
            if (AccessToken == null)
                throw new GPClientException(403, new ErrorElement { ErrorCode = 202, ErrorName = "AUTH_WRONG_CREDENTIALS", Message = "No access token", Scope = "G" });
        }
    }

    public class GPClientException : Exception
    {
        public GPClientException(int statusCode, params ErrorElement[] errors)
            : base("GoPay request failed with status " + statusCode)
        {
            StatusCode = statusCode;
            Error = new APIError { ErrorMessages = new List<ErrorElement>(errors) };
        }

        public int StatusCode { get; private set; }

        public APIError Error { get; private set; }
    }
}

namespace GoPay.Common
{
    public enum Currency { CZK, EUR, PLN, USD, GBP, HUF, RON, BGN, HRK }

    public enum PaymentInstrument
    {
        Card, BankAccount, GlobalCard, OfflineBankTransfer, OfflinePaymentCard, OfflineMicropayment, Paypal, TrustlyCard,
        Applepay, AlzaPay, Bitcoin, Psc
    }

    public class ErrorElement
    {
        public string Scope { get; set; }
        public string Field { get; set; }
        public string Message { get; set; }
        public string Description { get; set; }
        public int ErrorCode { get; set; }
        public string ErrorName { get; set; }
    }

    public class APIError
    {
        public DateTime DateIssued { get; set; } = DateTime.Now;
        public List<ErrorElement> ErrorMessages { get; set; }
    }
}

namespace GoPay.Model.Payment
{
    public enum ItemType { Item, Discount, Delivery }

    public class OrderItem
    {
        public ItemType ItemType { get; set; }
        public string Name { get; set; }
        public long Count { get; set; }
        public long Amount { get; set; }
        public int VatRate { get; set; }
    }

    public class PayerContact
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
    }

    public class Payer
    {
        public PaymentInstrument? DefaultPaymentInstrument { get; set; }
        public PayerContact Contact { get; set; }
    }

    public class Target
    {
        public enum TargetType { MerchantId }

        public TargetType Type { get; set; }
        public long GoId { get; set; }
    }

    public class Callback
    {
        public string ReturnUrl { get; set; }
        public string NotificationUrl { get; set; }
    }

    public class BasePayment
    {
        public Payer Payer { get; set; }
        public Target Target { get; set; }
        public long Amount { get; set; }
        public Currency Currency { get; set; }
        public string OrderNumber { get; set; }
        public string OrderDescription { get; set; }
        public List<OrderItem> Items { get; set; }
        public Callback Callback { get; set; }
        public string Lang { get; set; }
    }
}

namespace GoPay.Model.Payments
{
    public enum SessionSubState
    {
        PENDING_PAYMENT_ON_GATEWAY = 101,
        PENDING_OFFLINE_PAYMENT = 102,
        BANK_PAYMENT_CONFIRMED_BY_LOA = 3001,
        BANK_PAYMENT_CONFIRMED_BY_STATEMENT = 3002,
        BANK_PAYMENT_DECLINED = 3003,
        AUTH_DECL_CREDIT_LIMIT_EXCEEDED = 5001,
        AUTH_DECL_CARD_ISSUER_NOT_VALIDATE = 5002,
        AUTH_DECL_CARD_ISSUER_ISSUE = 5003,
        AUTH_DECL_BAD_CREDENTIALS = 5004,
        AUTH_DECL_CARD_BLOCKED = 5005,
        AUTH_DECL_REQUEST_NOT_ALLOWED = 5006,
        AUTH_DECL_SSL_PARSE_ERROR = 5007,
        AUTH_DECL_NO_ATTEMPTS = 5008,
        AUTH_DECL_SERVICE_DECLINED = 5009,
        AUTH_DECL_INSUFFICIENT_AMOUNT = 5015,
        AUTH_DECL_CARD_EXPIRED = 5017,
        AUTH_DECL_CVV_DECLINED = 5018,
        AUTH_DECL_REASON_NOTIFIED = 5019,
        GW_AUTH_DECL_3DS_INVALID_SUBJECT = 6502,
        GW_AUTH_DECL_3DS_FAILED = 6504,
        AUTH_CARD_ACCOUNT_ERROR = 5010,
        AUTH_CARD_BLOCKED_REGION_ERROR = 5014,
        AUTH_TEMP_NOT_ALLOWED = 5016,
        AUTH_TEMP_SYSTEM_LOST = 5021,
        AUTH_TEMP_CARD_NOT_VALIDATE = 5022,
        AUTH_TEMP_N0_CONNECT_ISSUER = 5023,
        AUTH_TEMP_CARD_BAD_DETDAILS = 5024,
        AUTH_TEMP_DETAILS_CHANGED = 5025,
        AUTH_TEMP_EVID_INCOMPLETE = 5026,
        AUTH_TEMP_UNSPECIFIED_ERR = 5027,
        AUTH_BANK_GENERAL_FAILED = 5028,
        AUTH_DUPLICATED = 5029,
        AUTH_REVERSAL_ALREADY_DONE = 5030,
        AUTH_PSD2_DECL = 5031,
        AUTH_PSD2_DECL_NO_CONSENT = 5033,
        AUTH_PSD2_NO_ACCOUNT = 5035,
        BANK_CANCELLED = 5036,
        BANK_PAYMENT_CANCELLED_BY_USER = 5037,
        BANK_TIMEOUTED = 5038,
        CC_INVALID = 5039,
        GENERAL_PAYMNENT_FAILED = 5040,
        GW_CANNOT_CONNECT_TO_SMS_GATEWAY = 5041,
        GW_REGION_CARD_ERROR = 5042,
        PAYMENT_AFTER_TIMEOUT = 5043,
        PENDING_OFFLINE_BTC = 5044,
        PENDING_OFFLINE_PAYMENT_SMS_SENT = 5045,
        REFUND_ISSUER_NOT_AVAILABLE = 5046,
        REFUND_SUM_EXCEED = 5047,
        REFUND_SUM_NOT_AVAILABLE = 5048,
        REFUND_UKNOWN = 5049,
        REFUND_USR_NOT_ALLOWED = 6501,
        WRONG_AMOUNT_PAID = 6503
    }

    public class EETCode
    {
        public string Fik { get; set; }
        public string Bkp { get; set; }
        public string Pkp { get; set; }
    }

    public class Payment : BasePayment
    {
        public enum SessionState { CREATED, PAYMENT_METHOD_CHOSEN, PAID, AUTHORIZED, CANCELED, TIMEOUTED, REFUNDED, PARTIALLY_REFUNDED }

        public long Id { get; set; }
        public string GwUrl { get; set; }
        public SessionState? State { get; set; }
        public SessionSubState? SubState { get; set; }
        public PaymentInstrument? PaymentInstrument { get; set; }
        public EETCode EetCode { get; set; }
    }
}
