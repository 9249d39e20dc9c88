using System;
using System.Web;

namespace URLRewriter
{
    /// <summary>
    /// Resolving of "~/" paths and the rewrite of the current request.
    /// </summary>
    internal static class RewriterUtils
    {
        /// <summary>
        /// Rewrites the request to <paramref name="sendToUrl"/>; its query string is joined with the one of the request.
        /// </summary>
        internal static void RewriteUrl(HttpContext context, string sendToUrl)
        {
            string queryString = string.Empty;
            string sendToUrlLessQString = sendToUrl;

            int q = sendToUrl.IndexOf('?');
            if (q > -1)
            {
                sendToUrlLessQString = sendToUrl.Substring(0, q);
                queryString = sendToUrl.Substring(q + 1);
            }

            string requestQuery = context.Request.QueryString.ToString();
            if (requestQuery.Length > 0)
                queryString = queryString.Length > 0 ? queryString + "&" + requestQuery : requestQuery;

            context.RewritePath(sendToUrlLessQString, string.Empty, queryString);
        }

        /// <summary>
        /// Turns "~/x" into the path below the application root <paramref name="appPath"/>; other urls stay as they are.
        /// </summary>
        internal static string ResolveUrl(string appPath, string url)
        {
            if (url.Length == 0 || url[0] != '~')
                return url;
            if (url.Length == 1)
                return appPath;
            if (url[1] == '/' || url[1] == '\\')
            {
                if (appPath.Length > 1)
                    return appPath + "/" + url.Substring(2);
                return "/" + url.Substring(2);
            }
            if (appPath.Length > 1)
                return appPath + "/" + url.Substring(1);
            return appPath + url.Substring(1);
        }
    }
}
