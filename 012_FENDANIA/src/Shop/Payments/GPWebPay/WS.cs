/*
 * Asks a payment gateway web service for the status of an order's payment. Each call increments a
 * per-order counter kept in portal persistence and builds a message ID from it. It then signs
 * "messageId|bankCode|merchantNumber|orderNumber" with the merchant's private certificate and
 * sends the request. The public GetPaymentStatus uses the typed service proxy. That path returns
 * "state|status|subStatus" on success, "-1|primary|secondary" for a service fault with details,
 * and null for other failures. A second path builds the SOAP envelope from a string template and
 * posts it with WebClient.
 */
using System;
using System.IO;
using System.Net;

using System.Xml;
using System.Xml.XPath;

using TELVINIA.Utils.Xml;

using FENDANIA.Portal;
using FENDANIA.Portal.Extensions;
using FENDANIA.Portal.Payments.GPWebPay;

using FENDANIA.Shop.GPWebPayWebServices;

namespace FENDANIA.Shop.Payments.GPWebPay
{
    public class WS
    {
        //MessageID, Provider, MerchantNumber, PaymentNumber, Signature
        private const string getStateRequestTemplate = 
            "<soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:v1=\"http://gpe.cz/pay/pay-ws/proc/v1\" xmlns:type=\"http://gpe.cz/pay/pay-ws/proc/v1/type\">\r\n   <soapenv:Header/>\r\n   <soapenv:Body>\r\n      <v1:getPaymentStatus>\r\n         <v1:paymentStatusRequest>\r\n             <type:messageId>{0}</type:messageId>\r\n            <type:provider>{1}</type:provider>\r\n            <type:merchantNumber>{2}</type:merchantNumber>\r\n            <type:paymentNumber>{3}</type:paymentNumber>\r\n            <type:signature>{4}</type:signature>\r\n        </v1:paymentStatusRequest>\r\n      </v1:getPaymentStatus>\r\n   </soapenv:Body>\r\n</soapenv:Envelope>\r\n";

        
        /// <summary>
        /// The listed bank names map to fixed codes, compared in lower case. Any other name is read
        /// from configuration as "BankCode.&lt;name&gt;". A null bankName throws.
        /// </summary>
        private string getBankNumericCode(string bankName)
        {
            switch (bankName.ToLowerInvariant())
            {
                case "csob":
                    return "0300";
                case "kb":
                    return "0100";
                case "rb":
                case "evo":
                case "revo":
                    return "2400";
                case "uc":
                case "unicredit":
                    return "2700";
                default:
                    return PortalController.Configuration.GetConfigurationValue("BankCode." + bankName);
            }
        }
        
        public string GetPaymentStatus(byte[] privateCert, string privateKeyPass, string url, string bankName, string merchantNumber, string orderNumber)
        {
            return getPaymentStatus_WS(privateCert, privateKeyPass, url, bankName, merchantNumber, orderNumber);
        }

        /// <summary>
        /// Prefixes used in the XPath queries on responses and fault details. They must match the
        /// namespaces the service returns.
        /// </summary>
        private XmlNamespaceManager getNSManager()
        {
            var nsmgr = new XmlNamespaceManager(new NameTable());
            nsmgr.AddNamespace("soapenv", "http://schemas.xmlsoap.org/soap/envelope/");
            nsmgr.AddNamespace("ns2", "http://gpe.cz/pay/pay-ws/core/type");
            nsmgr.AddNamespace("ns3", "http://gpe.cz/pay/pay-ws/proc/v1/type");
            nsmgr.AddNamespace("ns4", "http://gpe.cz/pay/pay-ws/proc/v1");
            nsmgr.AddNamespace("ns5", "http://gpe.cz/gpwebpay/additionalInfo/response/v1");
            return nsmgr;
        }

        private string getPaymentStatus_string(byte[] privateCert, string privateKeyPass, string url, string bankName, string merchantNumber, string orderNumber)
        {
            IPortalPersistence _persistence = PortalController.GetService<IPortalPersistence>();
            // A missing counter starts from "0", so the first message for an order uses counter 1.
            string statusCounter = _persistence?.Get("GPOrderStatusCounter", orderNumber.ToString(), null);
            if (statusCounter == null)
                statusCounter = "0";

            int counter = int.Parse(statusCounter) + 1;

            // The message ID is "M" plus the counter padded to 15 digits. For example, counter 7
            // gives "M000000000000007".
            string messageId = "M" + counter.ToString("D15");
            // The counter is stored before the request is sent, so a failed call still uses up its
            // number.
            _persistence?.Set("GPOrderStatusCounter", orderNumber, null, counter.ToString());

            string bankNum = getBankNumericCode(bankName); ;
            string orderStr = messageId + "|" + bankNum + "|" + merchantNumber + "|" + orderNumber;

            // The signature covers the same four values, in the same order, as the request fields.
            string sign = Signing.Sign(orderStr, privateCert, privateKeyPass);
            string request = string.Format(getStateRequestTemplate, messageId, bankNum, merchantNumber, orderNumber, sign);

            WebClient client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "text/xml; charset=utf-8 ";
            client.Headers.Add("SOAPAction", "getOrderState");

            string ret = null;
            try
            {
                ret = client.UploadString(url, request);
            }
            catch (WebException err)
            {
                // A WebException's response body, such as a SOAP fault, is read and parsed like a
                // normal reply.
                StreamReader sr = new StreamReader(err.Response.GetResponseStream());
                ret = sr.ReadToEnd();
            }

            var doc = new XPathDocument(new StringReader(ret));
            var nsmgr = getNSManager();
            var paymentStatusResponse = XPathCache.SelectSingleNode(doc, "/soapenv:Envelope/soapenv:Body/ns4:getPaymentStatusResponse/ns4:paymentStatusResponse", nsmgr);
            string repMessageId = paymentStatusResponse["ns3:messageId"]?.InnerText;
            string stateString = paymentStatusResponse["ns3:state"]?.InnerText;
            string statusString = paymentStatusResponse["ns3:status"]?.InnerText;
            string subStatusString = paymentStatusResponse["ns3:subStatus"]?.InnerText;
            string repSign = paymentStatusResponse["ns3:signature"]?.InnerText;
            // Returns "state|status|subStatus" using the inner text of those elements. An element
            // that is missing becomes an empty part.
            return string.Format("{0}|{1}|{2}", stateString, statusString, subStatusString);
        }


        private string getPaymentStatus_WS(byte[] privateCert, string privateKeyPass, string url, string bankName, string merchantNumber, string orderNumber)
        {
            IPortalPersistence _persistence = PortalController.GetService<IPortalPersistence>();
            string statusCounter = _persistence?.Get("GPOrderStatusCounter", orderNumber.ToString(), null);
            if (statusCounter == null)
                statusCounter = "0";

            // int.Parse throws if the stored counter is not an integer.
            int counter = int.Parse(statusCounter) + 1;

            string messageId = "M" + counter.ToString("D15");
            _persistence?.Set("GPOrderStatusCounter", orderNumber, null, counter.ToString());

            string bankNum = getBankNumericCode(bankName); ;
            string orderStr = messageId + "|" + bankNum + "|" + merchantNumber + "|" + orderNumber;

            PaymentStatusRequest request = new PaymentStatusRequest();
            request.paymentNumber = orderNumber;
            request.merchantNumber = merchantNumber;
            request.provider = bankNum;
            request.messageId = messageId;

            // The typed request takes the signature as bytes rather than as the string used by the
            // other path.
            request.signature = Signing.SignAsBytes(orderStr, privateCert, privateKeyPass);

            PaymentService service = new PaymentService();
            service.Url = url;

            try
            {
                var ret = service.getPaymentStatus(request);
                return string.Format("{0}|{1}|{2}", ret.state, ret.status, ret.subStatus);
            }
            catch (System.Web.Services.Protocols.SoapException err)
            {
                if (err.Detail != null)
                {
                    var nsmgr = getNSManager();
                    var errorNode = XPathCache.SelectSingleNode(err.Detail, "./ns4:serviceException", nsmgr);
                    if (errorNode != null)
                    {
                        string repMessageId = errorNode["ns3:messageId"]?.InnerText;
                        string primaryReturnCode = errorNode["ns3:primaryReturnCode"]?.InnerText;
                        string secondaryReturnCode = errorNode["ns3:secondaryReturnCode"]?.InnerText;
                        // A service exception is reported as
                        // "-1|primaryReturnCode|secondaryReturnCode", so callers can tell it apart
                        // from a normal state.
                        string errorStr = string.Format("-1|{0}|{1}", primaryReturnCode, secondaryReturnCode);
                        return errorStr;
                    }
                }
                // A SOAP fault without a serviceException detail gives null and is not logged.
                return null;
            }
            catch (WebException webErr)
            {
                HttpWebResponse responseError = webErr.Response as System.Net.HttpWebResponse;
                // Errors with no HTTP response or a status below 500 are logged with the order
                // number. Server errors (5xx) are returned as null without logging.
                if (responseError == null || (int)responseError.StatusCode < 500)
                    PortalController.Logging.LogException(webErr, "GPWebPay-getPaymentStatus", orderNumber);
                return null;
            }
            catch (Exception err)
            {
                PortalController.Logging.LogException(err, "GPWebPay-getPaymentStatus", orderNumber);
                return null;
            }
        }
    }
}
