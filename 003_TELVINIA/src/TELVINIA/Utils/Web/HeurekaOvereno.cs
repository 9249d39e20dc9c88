/*
 * Sends an order-verification request to a remote service in one of two wire formats, then either
 * reports success or throws. Callers construct it with a 32-character lowercase hex API key and an
 * optional language and format. They then set Email, which is required, optionally set OrderId,
 * add products or item ids, and call Send. Send builds either a GET query string or a JSON POST
 * body from that accumulated state. getUrl picks one of four endpoints from the language and
 * format, sendRequest performs the call, and the reply is checked against that format's success
 * rule.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.IO;

namespace TELVINIA.Utils.Web
{
    /// <summary>
    /// Class for communicating with Heureka Service http://sluzby.heureka.cz/overeno/.
    /// </summary>
    public class HeurekaOvereno
    {
        /// <summary>
        /// Selects the Czech or Slovak endpoints; in getUrl any value other than Czech falls
        /// through to the Slovak ones.
        /// </summary>
        public enum Language
        {
            Czech = 1,
            Slovak = 2,
        }

        /// <summary>
        /// Url sends everything as query parameters on a GET, while Json posts a serialized
        /// RequestJson body to the versioned API endpoints.
        /// </summary>
        public enum Format
        {
            Url = 1,
            Json = 2,
        }

        const string BaseUrlCz = "http://www.heureka.cz/direct/dotaznik/objednavka.php";
        const string BaseUrlSk = "http://www.heureka.sk/direct/dotaznik/objednavka.php";
        const string BaseUrlCzJson = "https://api.heureka.cz/shop-certification/v2/order/log/";
        const string BaseUrlSkJson = "https://api.heureka.sk/shop-certification/v2/order/log/";
        private const string RESPONSE_OK = "ok";

        /// <summary>
        /// State built up across calls and read only by Send; the two lists stay null until the
        /// first matching Add call.
        /// </summary>
        string _apiKey;
        List<string> _products;
        List<string> _productsItemId;
        Language _language;
        Format _format;
        /// <summary>
        /// Defaults to Czech and, through the chained constructors, to the Url format.
        /// </summary>
        public HeurekaOvereno(string apiKey) : this(apiKey, Language.Czech) { }

        public HeurekaOvereno(string apiKey, Language language)
            : this(apiKey, language, Format.Url)
        {
            setApiKey(apiKey);
            this._language = language;
        }

        public HeurekaOvereno(string apiKey, Language language, Format format)
        {
            setApiKey(apiKey);
            this._language = language;
            _format = format;
        }

        /// <summary>
        /// Accepts exactly 32 characters from 0-9 and lowercase a-f, so a key with an uppercase
        /// letter or only 31 characters throws; a null key makes Regex.IsMatch throw
        /// ArgumentNullException.
        /// </summary>
        private void setApiKey(string apiKey)
        {
            if (!Regex.IsMatch(apiKey, @"(^[0-9abcdef]{32}$)"))
                throw new Exception("Invalid API Key: " + apiKey);
            this._apiKey = apiKey;
        }

        public string Email { get; set; }

        public int OrderId { get; set; }

        /// <summary>
        /// Product names are sent only in the Url format; the Json body carries item ids alone.
        /// </summary>
        public void AddProduct(string productName)
        {
            if (_products == null)
                _products = new List<string>();
            this._products.Add(productName);
        }

        public void AddProductItemId(string productItemId)
        {
            if (_productsItemId == null)
                _productsItemId = new List<string>();
            this._productsItemId.Add(productItemId);
        }

        
        /// <summary>
        /// Issues a GET when data is null or empty, and an upload (POST by default) otherwise. Any
        /// failure, including HTTP error statuses that WebClient raises as WebException, is
        /// rethrown as HeurekaOverenoException with the url in the message and the original as the
        /// inner exception.
        /// </summary>
        private string sendRequest(string url, string data)
        {
            try
            {
                WebClient wc = new WebClient();
                // Only the Json format sets a JSON content type and UTF-8 encoding; Url requests
                // keep the WebClient defaults.
                if (_format == Format.Json)
                {
                    wc.Headers[HttpRequestHeader.ContentType] = "application/json";
                    wc.Encoding = System.Text.Encoding.UTF8;
                }

                string result = string.IsNullOrEmpty(data) ? wc.DownloadString(url) : wc.UploadString(url, data);
                return result;
            }
            catch (Exception exc)
            {
                throw new HeurekaOverenoException("Error providing web request to address: " + url, exc);
            }
        }

        private string getUrl()
        {
            if (_language == Language.Czech)
                return _format == Format.Url ? BaseUrlCz : BaseUrlCzJson;
            else
                return _format == Format.Url ? BaseUrlSk : BaseUrlSkJson;
        }

        /// <summary>
        /// Sends verification info to Heureka Overeno service
        /// </summary>
        /// <returns></returns>
        public bool Send()
        {
            // Send never returns false: it returns true on success and otherwise throws
            // HeurekaOverenoException, with the parse exception as the inner exception when a Json
            // reply could not be read.
            Exception serializationException = null;

            // Email is the only required field, so an empty or null address throws before any
            // request is built.
            if (string.IsNullOrEmpty(this.Email))
                throw new HeurekaOverenoException("Customer email address not set");

            string result;
            string url;
            string dataToSend = null;

            if (_format == Format.Url)
            {
                url = string.Format("{0}?id={1}&email={2}", getUrl(), _apiKey, HttpUtility.UrlEncode(this.Email));
                if (this._products != null)
                {
                    for (int i = 0; i < this._products.Count; i++)
                    {
                        url += "&produkt[]=" + HttpUtility.UrlEncode(this._products[i]);
                    }
                }

                if (this._productsItemId != null)
                {
                    for (int i = 0; i < this._productsItemId.Count; i++)
                    {
                        url += "&itemId[]=" + HttpUtility.UrlEncode(this._productsItemId[i]);
                    }
                }

                // OrderId is optional, and zero or negative values are left out of the query.
                if (this.OrderId > 0)
                    url += "&orderid=" + this.OrderId.ToString();
            }
            else
            {
                RequestJson requestJson = new RequestJson();
                requestJson.ApiKey = _apiKey;
                requestJson.Email = Email;
                // Item ids are copied into a new array, so the body reflects the list at send
                // time; when none were added, ProductItemIds stays null and the serializer omits
                // it.
                if (this._productsItemId != null)
                {
                    List<string> productItemIds = new List<string>(this._productsItemId.Count);
                    for (int i = 0; i < this._productsItemId.Count; i++)
                    {
                        productItemIds.Add(this._productsItemId[i]);
                    }
                    requestJson.ProductItemIds = productItemIds.ToArray();
                }

                // OrderId is an int, so an unset value still serializes as 0, because
                // null-ignoring does not apply to value types.
                if (this.OrderId > 0)
                    requestJson.OrderId = this.OrderId;

                url = getUrl();
                dataToSend = CreateRequestString(requestJson);
            }

            result = sendRequest(url, dataToSend);
            // In the Url format, success requires the body to equal ok exactly, with no trimming
            // or case folding.
            if (_format == Format.Url)
            {
                if (result == RESPONSE_OK) //result is OK
                {
                    return true; //result is OK
                }
            }
            else
            {
                try
                {
                    // An empty body deserializes to null, so reading Code throws and is caught as
                    // an invalid JSON response, the same as any malformed reply.
                    ResponseJson resultJson = ParseResult(result);
                    if (resultJson.Code == 200)
                        return true;

                    // Any code other than 200 becomes an exception message built from the reply's
                    // message and description.
                    result = string.Format("Message: {0}\n------------\nDescription: {1}", resultJson.Message, resultJson.Description);
                }
                catch (Exception exc)
                {
                    serializationException = exc;
                    result = "Invalid JSON response: " + result;
                }
            }

            // Only the Url path can reach here with an empty string, because the Json path always
            // replaces result with a formatted message.
            if (result == "")
            {
                result = "Unable to create HTTP request to Heureka Overeno service. Result is empty.";
            }

            throw new HeurekaOverenoException(result, serializationException);
        }

        /// <summary>
        /// Serializes with null values skipped, so an absent item-id list leaves no productItemIds
        /// key in the body.
        /// </summary>
        private string CreateRequestString(RequestJson data)
        {
            string serializedObj;

            JsonSerializer serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            using (StringWriter sw = new StringWriter())
            {
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    serializer.Serialize(writer, data);
                }
                serializedObj = sw.ToString();
            }

            return serializedObj;
        }

        /// <summary>
        /// Deserializes the reply into ResponseJson; unknown fields are ignored by default, and
        /// empty input can yield null.
        /// </summary>
        private ResponseJson ParseResult(string jsonStringResult)
        {
            ResponseJson responseResult = null;

            JsonSerializer serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;
            using (StringReader sw = new StringReader(jsonStringResult))
            {
                using (JsonReader reader = new JsonTextReader(sw))
                {
                    responseResult = serializer.Deserialize<ResponseJson>(reader);
                }
            }

            return responseResult;
        }

        /// <summary>
        /// These JSON property names define the request body's wire format, so renaming them
        /// changes what the API receives.
        /// </summary>
        private class RequestJson
        {
            [JsonProperty("apiKey")]
            public string ApiKey { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("orderId")]
            public int OrderId { get; set; }

            [JsonProperty("productItemIds")]
            public string[] ProductItemIds { get; set; }
        }

        /// <summary>
        /// Mirrors the reply fields that Send reads; a Code of 200 is the only value treated as
        /// success.
        /// </summary>
        private class ResponseJson
        {
            [JsonProperty("code")]
            public int Code { get; set; }

            [JsonProperty("message")]
            public string Message { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }
        }
    }
}
