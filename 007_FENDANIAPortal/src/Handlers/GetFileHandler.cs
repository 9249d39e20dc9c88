/*
 * Serves a file through the inherited GetFile. It first sets the request items
 * System.IgnoreUserInfo and System.IgnoreBasket and initializes the portal, and it keeps no
 * instance state while reporting itself reusable.
 */
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Web;

namespace FENDANIA.Portal.Handlers
{
    public class GetFileHandler : GetFileBase, IHttpHandler
    {
        public void ProcessRequest(HttpContext context)
        {
            context.Items["System.IgnoreUserInfo"] = "1";
            context.Items["System.IgnoreBasket"] = "1";
            PortalController.Initialization.Initialize();
            GetFile(context.ApplicationInstance);
        }

        public bool IsReusable
        {
            get
            {
                return true;
            }
        }
    }
}
