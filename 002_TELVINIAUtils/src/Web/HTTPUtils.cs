/*
 * Relays an incoming ASP.NET request to another URL with HttpWebRequest and writes the remote
 * reply into the current response. A static table lists known header names with a restricted flag,
 * and only listed headers whose flag is false are copied. The query string is rebuilt with one key
 * dropped, POST bodies are re-sent, and the reply's content type, encoding, charset and body are
 * copied back. WebExceptions are reported as text in the response rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Web;
using System.Net;

namespace TELVINIA.Utils.Web {
  public class HttpUtils {
    /// <summary>
    /// Keyed by lowercase header name so that lookups from incoming headers ignore case. The flag
    /// marks headers this code never copies through the Headers collection.
    /// </summary>
    private static readonly IDictionary<string, HeaderInfo> _headerHashTable;

    static HttpUtils() {
      _headerHashTable = new Dictionary<string, HeaderInfo>();
      HeaderInfo[] headers = new HeaderInfo[] {
        new HeaderInfo("Age", false),
        new HeaderInfo("Allow", false),
        new HeaderInfo("Accept", true),
        new HeaderInfo("Authorization", false),
        new HeaderInfo("Accept-Ranges", false),
        new HeaderInfo("Accept-Charset", false),
        new HeaderInfo("Accept-Encoding", false),
        new HeaderInfo("Accept-Language", false),
        new HeaderInfo("Cookie", false),
        new HeaderInfo("Connection", true),
        new HeaderInfo("Content-MD5", false),
        new HeaderInfo("Content-Type", true),
        new HeaderInfo("Cache-Control", false),
        new HeaderInfo("Content-Range", false),
        new HeaderInfo("Content-Length", true),
        new HeaderInfo("Content-Encoding", false),
        new HeaderInfo("Content-Language", false),
        new HeaderInfo("Content-Location", false),
        new HeaderInfo("Date", true),
        new HeaderInfo("ETag", false),
        new HeaderInfo("Expect", true),
        new HeaderInfo("Expires", false),
        new HeaderInfo("From", false),
        new HeaderInfo("Host", true),
        new HeaderInfo("If-Match", false),
        new HeaderInfo("If-Range", false),
        new HeaderInfo("If-None-Match", false),
        new HeaderInfo("If-Modified-Since", true),
        new HeaderInfo("If-Unmodified-Since", false),
        new HeaderInfo("Location", false),
        new HeaderInfo("Last-Modified", false),
        new HeaderInfo("Max-Forwards", false),
        new HeaderInfo("Pragma", false),
        new HeaderInfo("Proxy-Authenticate", false),
        new HeaderInfo("Proxy-Authorization", false),
        new HeaderInfo("Proxy-Connection", true),
        new HeaderInfo("Range", true),
        new HeaderInfo("Referer", true),
        new HeaderInfo("Retry-After", false),
        new HeaderInfo("Server", false),
        new HeaderInfo("Set-Cookie", false),
        new HeaderInfo("Set-Cookie2", false),
        new HeaderInfo("TE", false),
        new HeaderInfo("Trailer", false),
        new HeaderInfo("Transfer-Encoding", true),
        new HeaderInfo("Upgrade", false),
        new HeaderInfo("User-Agent", true),
        new HeaderInfo("Via", false),
        new HeaderInfo("Vary", false),
        new HeaderInfo("Warning", false),
        new HeaderInfo("WWW-Authenticate", false)
      };

      for (int i = 0; i < headers.Length; i++) {
        _headerHashTable[headers[i].HeaderName.ToLower()] = headers[i];
      }
    }

    public static void ForwardRequest(
      HttpContext context,
      string destAddress) {
      ForwardRequest(context, new Uri(destAddress));
    }

    public static void ForwardRequest(
      HttpContext context,
      Uri destUri) {
      if (context == null)
        throw new ArgumentNullException("context");
      // The context overloads always copy the query string.
      ForwardRequest(context.Request, context.Response, destUri, true);
    }

    public static void ForwardRequest(
      HttpRequest request,
      HttpResponse response,
      string destAddress) {
      ForwardRequest(request, response, new Uri(destAddress), true);
    }

    public static void ForwardRequest(
      HttpRequest request,
      HttpResponse response,
      Uri destUri,
      bool copyQueryString) {

      HttpWebRequest httpReq;
      if (copyQueryString) {
        NameValueCollection querystring = request.QueryString;
        var keys = querystring.AllKeys;
        StringBuilder sb = new StringBuilder();
        // A '?' is appended whenever any keys exist, even if all of them are later skipped, and
        // the trim below then removes it. For example, with only portalAct present sb is "?", and
        // ToString(0, 0) yields an empty string.
        if (keys.Length > 0)
          sb.Append("?");

        for (int i = 0; i < keys.Length; i++) {
          if (keys[i].Equals("portalAct"))
            continue;
          // Keys are written raw and values URL-encoded. Each pair ends with '&', so a=1 and b=2
          // give "?a=1&b=2&" before the trailing '&' is cut.
          sb.AppendFormat(
            "{0}={1}&",
            keys[i],
            HttpUtility.UrlEncode(querystring[i]));
        }

        var qsString = "";
        if (sb.Length > 0)
          qsString = sb.ToString(0, sb.Length - 1);

        httpReq = (HttpWebRequest)WebRequest.Create(
          destUri?.ToString() + qsString);
      } else {
        httpReq = (HttpWebRequest)WebRequest.Create(destUri);
      }
      httpReq.CookieContainer = null;
      httpReq.AllowAutoRedirect = true;

      // Headers missing from the table, such as custom ones, are dropped, as are those flagged
      // restricted.
      foreach (string key in request.Headers.AllKeys) {
        if (_headerHashTable.TryGetValue(key.ToLower(), out HeaderInfo header)) {
          if (!header.IsRestricted)
            httpReq.Headers[key] = request.Headers[key];
        }
      }

      httpReq.Credentials = CredentialCache.DefaultCredentials;

      string input;
      // The input stream is read to the end for every method, but only a POST sends it on.
      using (StreamReader sr = new StreamReader(request.InputStream)) {
        input = sr.ReadToEnd();
      }

      httpReq.Method = request.HttpMethod;
      if (httpReq.Method.Equals(
        "POST",
        StringComparison.InvariantCultureIgnoreCase)) {
        // The text is re-encoded as ASCII, so any non-ASCII character becomes '?', and
        // ContentLength is that byte count.
        byte[] postData = Encoding.ASCII.GetBytes(input);
        httpReq.ContentType = request.ContentType;
        httpReq.ContentLength = postData.Length;
        // Timeout is in milliseconds, so 900000 is fifteen minutes.
        httpReq.Timeout = 900000;
        using (var stream = httpReq.GetRequestStream()) {
          stream.Write(postData, 0, postData.Length);
        }
      }

      HttpWebResponse httpResp = null;
      try {
        try {
          httpResp = (HttpWebResponse)httpReq.GetResponse();
        } catch (System.Net.WebException ex) {
          // For these two statuses the remote error body is written first. The exception text is
          // then written for every WebException, and the method returns without copying any reply
          // headers.
          if (ex.Status == WebExceptionStatus.ProtocolError ||
            ex.Status == WebExceptionStatus.TrustFailure) {
            string responseText;
            HttpWebResponse errorResponse = (HttpWebResponse)ex.Response;
            try {
              Stream objStream = errorResponse.GetResponseStream();
              using (var objResponse = new StreamReader(objStream)) {
                responseText = objResponse.ReadToEnd();
              }
            }
            finally {
              errorResponse.Close();
            }
            response.Write(responseText);

          }
          response.Write(ex.ToString());
          return;
        }

        if (httpResp != null) {
          response.ContentType = httpResp.ContentType;
          if (!String.IsNullOrEmpty(httpResp.ContentEncoding)) {
            string encoding = httpResp.ContentEncoding;
            // Compressed bodies are passed through unchanged with the header so the client decodes
            // them. Any other value is tried as a character encoding name and ignored if unknown.
            if (encoding.Equals("deflate") || encoding.Equals("gzip")) {
              response.AppendHeader("Content-Encoding", encoding);
            } else {
              try {
                Encoding enc = Encoding.GetEncoding(encoding);
                if (enc != null)
                  response.ContentEncoding = enc;
              } catch { }
            }
          }
          response.Charset = httpResp.CharacterSet;
          // Rewinding a seekable output stream makes the copied body start at position zero.
          if (response.OutputStream.CanSeek)
            response.OutputStream.Position = 0;
          StreamHelper.Copy(
            httpResp.GetResponseStream(),
            response.OutputStream);
        }
      }
      finally {
        if (httpResp != null)
          httpResp.Close();
      }
    }
  }
}
