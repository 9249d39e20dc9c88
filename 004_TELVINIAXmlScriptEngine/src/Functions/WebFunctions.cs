/*
 * Provides the web library's map-path function. It maps a virtual path through the current
 * request, or returns it unchanged when there is no current call context.
 */
using TELVINIA.Utils.Web;
using System.Web.Hosting;

namespace TELVINIA.XmlScriptEngine.Functions
{
    [FunctionLibrary("web")]
    public class WebFunctions
    {
        [Function("map-path")]
        public string MapPath(string virtualPath)
        {
            if (HttpCallContext.Current != null)
                return HttpCallContext.Current.Request.MapPath(virtualPath);
            else
                return virtualPath;
        }
    }
}
