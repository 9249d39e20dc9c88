using System.ComponentModel;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace FENDANIA.Shop.GPWebPayWebServices
{
    /// <summary>
    /// Klient SOAP služby pay-ws brány GP webpay (dotaz na stav platby), document/literal podle
    /// WSDL služby: požadavek getPaymentStatus/paymentStatusRequest, odpověď
    /// getPaymentStatusResponse/paymentStatusResponse. Adresu služby nastavuje volající (Url).
    /// </summary>
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "PaymentBinding", Namespace = PaymentService.ProcNamespace)]
    public class PaymentService : SoapHttpClientProtocol
    {
        internal const string ProcNamespace = "http://gpe.cz/pay/pay-ws/proc/v1";
        internal const string TypeNamespace = "http://gpe.cz/pay/pay-ws/proc/v1/type";

        [SoapDocumentMethod("getPaymentStatus", RequestNamespace = ProcNamespace, ResponseNamespace = ProcNamespace,
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("paymentStatusResponse")]
        public PaymentStatusResponse getPaymentStatus(PaymentStatusRequest paymentStatusRequest)
        {
            object[] results = Invoke("getPaymentStatus", new object[] { paymentStatusRequest });
            return (PaymentStatusResponse)results[0];
        }
    }

    /// <summary>
    /// Dotaz na stav platby; podpis je podpis řetězce messageId|provider|merchantNumber|paymentNumber.
    /// </summary>
    [XmlType(Namespace = PaymentService.TypeNamespace)]
    public class PaymentStatusRequest
    {
        [XmlElement(Order = 0)]
        public string messageId { get; set; }

        [XmlElement(Order = 1)]
        public string provider { get; set; }

        [XmlElement(Order = 2)]
        public string merchantNumber { get; set; }

        [XmlElement(Order = 3)]
        public string paymentNumber { get; set; }

        [XmlElement(DataType = "base64Binary", Order = 4)]
        public byte[] signature { get; set; }
    }

    /// <summary>
    /// Stav platby: state (stav), status a subStatus (podrobnosti), podpis brány.
    /// </summary>
    [XmlType(Namespace = PaymentService.TypeNamespace)]
    public class PaymentStatusResponse
    {
        [XmlElement(Order = 0)]
        public string messageId { get; set; }

        [XmlElement(Order = 1)]
        public string state { get; set; }

        [XmlElement(Order = 2)]
        public string status { get; set; }

        [XmlElement(Order = 3)]
        public string subStatus { get; set; }

        [XmlElement(DataType = "base64Binary", Order = 4)]
        public byte[] signature { get; set; }
    }
}
