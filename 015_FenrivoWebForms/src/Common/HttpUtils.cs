using System;
using System.IO;
using System.Net;
using System.Web;

namespace Fenrivo.WebForms
{
    /// <summary>
    /// Passes a browser's request on to the QI server under the session's ticket (GetFile).
    /// </summary>
    public class HttpUtils
    {
        readonly string _ticket;

        public HttpUtils(string ticket)
        {
            _ticket = ticket;
        }

        /// <summary>
        /// Sends the request's query (and body) to url with sessionID=ticket added, and writes the server's
        /// answer (status, content type, file name, body) to the response.
        /// </summary>
        public void ForwardRequest(HttpContext ctx, string url)
        {
            string query = ctx.Request.Url.Query.TrimStart('?');
            string target = url + "?" + (query.Length > 0 ? query + "&" : "") + "sessionID=" + HttpUtility.UrlEncode(_ticket ?? "");
            var request = (HttpWebRequest)WebRequest.Create(target);
            request.Method = ctx.Request.HttpMethod;
            request.Timeout = 300000;
            if (ctx.Request.HttpMethod != "GET" && ctx.Request.HttpMethod != "HEAD")
            {
                request.ContentType = ctx.Request.ContentType;
                using (Stream rs = request.GetRequestStream())
                    ctx.Request.InputStream.CopyTo(rs);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            {
                ctx.Response.StatusCode = (int)response.StatusCode;
                if (!string.IsNullOrEmpty(response.ContentType))
                    ctx.Response.ContentType = response.ContentType;
                string disposition = response.Headers["Content-Disposition"];
                if (!string.IsNullOrEmpty(disposition))
                    ctx.Response.AddHeader("Content-Disposition", disposition);
                using (Stream body = response.GetResponseStream())
                    body.CopyTo(ctx.Response.OutputStream);
            }
        }
    }
}
