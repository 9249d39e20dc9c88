/*
 * Accepts POSTed JSON with Type and Message properties and writes it to the portal log as an error
 * entry. It answers in plain text with 200 on success, 500 when deserializing or logging throws,
 * and 405 for any other HTTP method.
 */
using System;
using System.Web;
using System.Web.Script.Serialization;
using TELVINIA.Utils.Logging;

namespace FENDANIA.Portal.Handlers
{
    public class ErrorLogHandler : IHttpHandler
    {
        public class ErrorInfo
        {
            public string Type { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse an instance for another request.
        /// </summary>
        public bool IsReusable => false;

        public void ProcessRequest(HttpContext context)
        {
            if (context.Request.HttpMethod == "POST")
            {
                string json;
                using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                {
                    json = reader.ReadToEnd();
                }

                try
                {
                    JavaScriptSerializer serializer = new JavaScriptSerializer();
                    // Malformed JSON throws here and is answered with 500 plus the exception
                    // message; properties missing from the JSON stay null and are passed to the
                    // log as they are.
                    ErrorInfo errorInfo = serializer.Deserialize<ErrorInfo>(json);

                    PortalController.Logging.LogItem(LogItemTypes.Error, errorInfo.Type, null, errorInfo.Message);

                    context.Response.StatusCode = 200;
                    context.Response.Write("Error logged successfully");
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    context.Response.Write("Failed to log error: " + ex.Message);
                }
            }
            else
            {
                context.Response.StatusCode = 405; // Method Not Allowed
                context.Response.Write("Method not allowed");
            }
        }
    }
}
