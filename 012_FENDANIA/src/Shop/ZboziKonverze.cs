/*
 * Sends an order conversion to a remote backend as a JSON POST and reads the JSON reply. Send and
 * SendAsync take the same steps. Each serialises the OrderInfo without null properties and logs
 * the JSON with the private key masked. It then opens a POST to the URL chosen by the order's
 * Sandbox flag and the shop id, and writes the UTF-8 body. Finally it reads the whole response and
 * deserialises it into a ZboziResponse. The body is written before the response is requested, as
 * HttpWebRequest requires for a POST.
 */
using Newtonsoft.Json;
using FENDANIA.Portal;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace FENDANIA.Shop
{
    public class ZboziKonverze
    {
        /// <summary>
        /// {0} takes the sandbox or live host and {1} the shop id; see getUrl.
        /// </summary>
        private const string _baseUrl = "https://{0}/action/{1}/conversion/backend";

        private readonly string _shopId;
        /// <summary>
        /// NullValueHandling.Ignore drops null properties, so unset nullable fields such as
        /// DeliveryDate or TotalPrice are left out of the JSON.
        /// </summary>
        private JsonSerializerSettings _serializerSettings;

        public ZboziKonverze(string shopId)
        {
            _shopId = shopId;
            _serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        }

        public ZboziResponse Send(OrderInfo orderInfo)
        {
            var data = JsonConvert.SerializeObject(orderInfo, Formatting.Indented, _serializerSettings);
            // Logged under the order id before sending, so the payload is in the log even if the
            // request then fails.
            PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Info, "ZboziKonverze", orderInfo.OrderId, getLogData(data, orderInfo));
            var bdata = Encoding.UTF8.GetBytes(data);

            var request = getRequest(orderInfo);
            writeData(request, bdata);
            var result = getResponse(request);

            // HttpWebRequest throws WebException on an error status, so this line is reached only
            // with a success response.
            return JsonConvert.DeserializeObject<ZboziResponse>(result);
        }

        public async Task<ZboziResponse> SendAsync(OrderInfo orderInfo)
        {
            var data = JsonConvert.SerializeObject(orderInfo, Formatting.Indented, _serializerSettings);
            PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Info, "ZboziKonverze", orderInfo.OrderId, getLogData(data, orderInfo));
            var bdata = Encoding.UTF8.GetBytes(data);

            var request = getRequest(orderInfo);
            await writeDataAsync(request, bdata);
            var result = await getResponseAsync(request);

            return JsonConvert.DeserializeObject<ZboziResponse>(result);
        }

        private string getLogData(string data, OrderInfo orderInfo)
        {
            // Replaces every occurrence of the private key text in the JSON with ***; with no key
            // set, the JSON is logged unchanged.
            if (string.IsNullOrEmpty(orderInfo.PrivateKey))
                return data;
            return data.Replace(orderInfo.PrivateKey, "***");
        }

        private HttpWebRequest getRequest(OrderInfo orderInfo)
        {
            // The Sandbox flag is not serialised but chooses the host here.
            var request = WebRequest.CreateHttp(getUrl(orderInfo.Sandbox));
            request.Method = "POST";
            request.ContentType = "application/json";
            return request;
        }

        private async Task<string> getResponseAsync(WebRequest request)
        {
            using (var response = await request.GetResponseAsync())
            {
                // A null response gives an empty string, which is then passed to the deserialiser.
                if (response != null)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        return await reader.ReadToEndAsync();
                    }
                }
                return string.Empty;
            }
        }

        private string getResponse(WebRequest request)
        {
            using (var response = request.GetResponse())
            {
                if (response != null)
                {
                    using (var reader = new StreamReader(response.GetResponseStream()))
                    {
                        return reader.ReadToEnd();
                    }
                }
                return string.Empty;
            }
        }

        private async Task writeDataAsync(WebRequest request, byte[] postBytes)
        {
            using (var postStream = await request.GetRequestStreamAsync())
            {
                await postStream.WriteAsync(postBytes, 0, postBytes.Length);
            }
        }

        private void writeData(WebRequest request, byte[] postBytes)
        {
            using (var postStream = request.GetRequestStream())
            {
                postStream.Write(postBytes, 0, postBytes.Length);
            }
        }

        private string getUrl(bool sandbox)
        {
            string url;
            // Example: shop id 123 in sandbox mode puts the sandbox host and 123 into _baseUrl.
            if (sandbox)
            {
                url = string.Format(_baseUrl, "sandbox.zbozi.cz", _shopId);
            }
            else
            {
                url = string.Format(_baseUrl, "www.zbozi.cz", _shopId);
            }
            return url;
        }
    }
}
