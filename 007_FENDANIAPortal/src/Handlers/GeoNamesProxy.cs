/*
 * Forwards postal-code lookups to the GeoNames postalCodeSearchJSON service. The request path
 * decides the search: "/fetchCityData" searches by place-name prefix and "/fetchZipData" by
 * postal-code prefix. The service's body is written back as text/plain with windows-1250 encoding.
 * Both lookups handle errors the same way: an HTTP error from the service passes its status and
 * body through, and any other failure gives 500 with the exception message. The account name sent
 * to the service comes from configuration.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace FENDANIA.Portal.Handlers
{
    public class GeoNamesProxy : IHttpHandler
    {
        /// <summary>
        /// Read from configuration when the handler instance is created; when the value is null,
        /// the fixed literal is used instead.
        /// </summary>
        private readonly string username = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("GeoNamesApiKey") ?? "GEONAMES_USERNAME";

        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            var path = context.Request.Path;

            try
            {
                // Matches a substring anywhere in the path, so the city check wins when both
                // appear; any other path gets 404.
                if (path.Contains("/fetchCityData"))
                {
                    HandleCityDataRequest(context);
                }
                else if (path.Contains("/fetchZipData"))
                {
                    HandleZipDataRequest(context);
                }
                else
                {
                    context.Response.StatusCode = 404;
                    context.Response.Write("Not Found");
                }
            }
            catch (Exception ex)
            {
                // Reached only by exceptions that escape the two lookups, which catch all
                // exceptions themselves.
                context.Response.StatusCode = 500;
                context.Response.Write("Internal Server Error: " + ex.Message);
            }
        }

        private void HandleCityDataRequest(HttpContext context)
        {
            // A missing query value is null; HttpUtility.UrlEncode returns null for null and
            // string concatenation treats it as empty, so the request goes out with an empty
            // parameter.
            var cityName = context.Request.QueryString["cityName"];
            var countryCode = context.Request.QueryString["countryCode"];

            // Used both for the response sent to the client and for reading an error body from the
            // service.
            var windows1250 = Encoding.GetEncoding("windows-1250");

            try
            {
                using (var client = new WebClient())
                {
                    var url = "http://api.geonames.org/postalCodeSearchJSON?placename_startsWith=" + HttpUtility.UrlEncode(cityName) + "&country=" + HttpUtility.UrlEncode(countryCode) + "&username=" + HttpUtility.UrlEncode(username);
                    // DownloadString throws WebException for a non-success HTTP status, which the
                    // catch below forwards to the caller.
                    var responseFromServer = client.DownloadString(url);

                    context.Response.ContentType = "text/plain";
                    context.Response.ContentEncoding = windows1250;
                    context.Response.Write(responseFromServer);
                }
            }
            catch (WebException webEx)
            {
                // Response is null when no HTTP answer was received, for example on a
                // name-resolution failure or timeout; the caller then gets 500 with the message.
                var webResponse = webEx.Response as HttpWebResponse;
                if (webResponse != null)
                {
                    // The service's error body is read as windows-1250 and written back unchanged
                    // with the service's status code, so a 401 from the service reaches the client
                    // as 401.
                    using (var reader = new StreamReader(webResponse.GetResponseStream(), windows1250))
                    {
                        var errorResponse = reader.ReadToEnd();
                        context.Response.ContentType = "text/plain";
                        context.Response.ContentEncoding = windows1250;
                        context.Response.StatusCode = (int)webResponse.StatusCode;
                        context.Response.Write(errorResponse);
                    }
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentEncoding = windows1250;
                    context.Response.StatusCode = 500;
                    context.Response.Write("Error occurred: " + webEx.Message);
                }
            }
            catch (Exception ex)
            {
                context.Response.ContentType = "text/plain";
                context.Response.ContentEncoding = windows1250;
                context.Response.StatusCode = 500;
                context.Response.Write("Error occurred: " + ex.Message);
            }
        }

        /// <summary>
        /// Same flow and error handling as HandleCityDataRequest, but it sends postalCode as a
        /// postal-code prefix instead of a place-name prefix.
        /// </summary>
        private void HandleZipDataRequest(HttpContext context)
        {
            var postalCode = context.Request.QueryString["postalCode"];
            var countryCode = context.Request.QueryString["countryCode"];

            var windows1250 = Encoding.GetEncoding("windows-1250");

            try
            {
                using (var client = new WebClient())
                {
                    var url = "http://api.geonames.org/postalCodeSearchJSON?postalcode_startsWith=" + HttpUtility.UrlEncode(postalCode) + "&country=" + HttpUtility.UrlEncode(countryCode) + "&username=" + HttpUtility.UrlEncode(username);
                    var responseFromServer = client.DownloadString(url);

                    context.Response.ContentType = "text/plain";
                    context.Response.ContentEncoding = windows1250;
                    context.Response.Write(responseFromServer);
                }
            }
            catch (WebException webEx)
            {
                var webResponse = webEx.Response as HttpWebResponse;
                if (webResponse != null)
                {
                    using (var reader = new StreamReader(webResponse.GetResponseStream(), windows1250))
                    {
                        var errorResponse = reader.ReadToEnd();
                        context.Response.ContentType = "text/plain";
                        context.Response.ContentEncoding = windows1250;
                        context.Response.StatusCode = (int)webResponse.StatusCode;
                        context.Response.Write(errorResponse);
                    }
                }
                else
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentEncoding = windows1250;
                    context.Response.StatusCode = 500;
                    context.Response.Write("Error occurred: " + webEx.Message);
                }
            }
            catch (Exception ex)
            {
                context.Response.ContentType = "text/plain";
                context.Response.ContentEncoding = windows1250;
                context.Response.StatusCode = 500;
                context.Response.Write("Error occurred: " + ex.Message);
            }
        }
    }
}
