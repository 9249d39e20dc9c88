/*
 * Handles application-wide events for the portal. At startup it maps the two REST API routes and
 * installs an assembly-resolve handler that falls back first to already-loaded assemblies and then
 * to module bin folders. Each request passes a chain of guards in BeginRequest before the portal
 * is initialized. EndRequest applies 401 overrides, 404 handling and timing headers, using values
 * stored in HttpContext.Items. Application_Error sorts unhandled exceptions into silent clears,
 * 400 responses that flag the client IP, configured redirects, 404 pages or log entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using System.Web.Security;
using System.Web.UI;

using System.Configuration;
using System.Web.Configuration;

using TELVINIA.Web;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;

using FENDANIA.Portal.Common;
using FENDANIA.Portal.Common.AppEvents;
using FENDANIA.Portal.Events;

using FENDANIA.Portal.Controls;

namespace FENDANIA.Portal.Web
{
    public class Global : HttpApplication
    {
        #region Application handling

        /// <summary>
        /// Substrings of assembly names whose failed resolution is not logged; for example,
        /// "MyLib.XmlSerializers" contains "xmlserializer" when compared case-insensitively.
        /// </summary>
        private static string[] _ignoreAssemblies = new[] { "xmlserializer", "netstandard" };

        public override void Init()
        {
            base.Init();
        }

        protected void Application_Start(Object sender, EventArgs e)
        {
            // The {agenda} and {action} segments become route values that the RestApi.aspx handler
            // can read; for example, api/qiPortal/orders/list maps agenda=orders and action=list.
            RouteTable.Routes.MapPageRoute("portal-api",
                                "api/qiPortal/{agenda}/{action}",
                                "~/Modules/QIPortal/dataProviders/RestApi.aspx");

            RouteTable.Routes.MapPageRoute("eshop-api",
                    "api/qiShop/{agenda}/{action}",
                    "~/Modules/QIShop/dataProviders/RestApi.aspx");

            PortalController.Diagnostics.WriteDebugLine("Application start");

            // Runs whenever the runtime cannot bind an assembly by itself.
            AppDomain.CurrentDomain.AssemblyResolve += logAssemblyRequest;
            RequestValidator.SetAsSystemValidator();
        }

        private Assembly logAssemblyRequest(object sender, ResolveEventArgs args)
        {
            // A null result lets the runtime report the load failure; a stack trace is logged
            // first unless the name matches an ignored substring.
            Assembly result = findAssemblyByShortName(new AssemblyName(args.Name));
            if (result == null)
            {
                bool ignore = _ignoreAssemblies.Any((string asmString) => args.Name.IndexOf(asmString, StringComparison.InvariantCultureIgnoreCase) > -1);
                if (!ignore) PortalController.Logging.LogItem(LogItemTypes.Error, "QIPortal", null, "Cannot resolve type: " + args.Name, new StackTrace(true).ToString());
            }
            return result;
        }

        /// <summary>
        /// The requested version is ignored: among loaded assemblies with the same simple name, the
        /// highest version wins. For example, a request for Foo 1.0 when Foo 1.2 and 2.0 are loaded
        /// returns 2.0.
        /// </summary>
        private Assembly findAssemblyByShortName(AssemblyName assemblyName)
        {
            AssemblyName maxVersionAsmName = null;
            Assembly loadedAssembly = null;
            string fileName = assemblyName.Name + ".dll";

            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName asmName = new AssemblyName(asm.FullName);
                if (asmName.Name.Equals(assemblyName.Name))
                {
                    if (maxVersionAsmName == null)
                    {
                        maxVersionAsmName = asmName;
                        loadedAssembly = asm;
                    }
                    else
                    {
                        if (asmName.Version > maxVersionAsmName.Version)
                        {
                            maxVersionAsmName = asmName;
                            loadedAssembly = asm;
                        }
                    }
                }
            }
            if (loadedAssembly == null)
            {
                // Only if nothing is loaded, each module's bin folder except QIPublish is searched
                // in enum order, and the first exact file-name match is used.
                foreach (FunctionModule module in Enum.GetValues(typeof(FunctionModule)))
                {
                    if (module  == FunctionModule.QIPublish) continue;
                    DirectoryInfo bin = new DirectoryInfo(HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(module)) + @"\bin\");
                    if (bin.Exists)
                    {
                        FileInfo asmFile = bin.EnumerateFiles().FirstOrDefault(f => f.Name == fileName);
                        if (asmFile != null && asmFile.Exists)
                        {
                            // Loading from a byte array means the file itself is not kept open
                            // after loading.
                            loadedAssembly = Assembly.Load(File.ReadAllBytes(asmFile.FullName));
                            break;
                        }
                    }
                }
            }
            return loadedAssembly;
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
            if (QIPortalController.Instance.IsShuttingDown || !Response.IsClientConnected)
            {
                Response.End();
            }
            // On HTTPS connections the session cookie, whose name comes from the sessionState
            // configuration, is marked Secure so browsers send it only over HTTPS.
            if (Request.IsSecureConnection)
            {
                SessionStateSection sessionStateSection = (SessionStateSection)System.Configuration.ConfigurationManager.GetSection("system.web/sessionState");
                Response.Cookies[sessionStateSection.CookieName].Secure = true;
            }
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            if (QIPortalController.Instance.IsShuttingDown || !Response.IsClientConnected)
            {
                Response.End();
                return;
            }
            // Registered handlers may fully handle the request; when they set Handled, none of the
            // later checks run.
            HttpBeginRequestEvent httpBeginRequestEvent = new HttpBeginRequestEvent(this, Context);
            if (PortalController.Events != null)
            {
                PortalController.Events.Invoke<IHttpBeginRequestEvent>(httpBeginRequestEvent);
                if (httpBeginRequestEvent.Handled) return;
            }
            // Extensionless requests are rejected with a 404 when the request's physical
            // application path differs from the hosting path and there is no QIShopAction
            // parameter.
            if (String.IsNullOrEmpty(Context.Request.CurrentExecutionFilePathExtension) &&
                !Context.Request.PhysicalApplicationPath.Equals(HostingEnvironment.ApplicationPhysicalPath) &&
                string.IsNullOrEmpty(Context.Request["QIShopAction"]))
            {
                // Console app or web app executed from the MVC or WCF but Public doesn't contain the "bin" folder
                Process404Error();
                return;
            }
            // Guard order matters: each returns false after it has already written its 404
            // response.
            if (!CheckUploadPathsAccess()) return;
            if (!CheckPfxAccess()) return;
            
            DateTime requestReceived = DateTime.UtcNow;
            // EndRequest reads this stopwatch to add the X-QIShop-Time-Request header.
            Context.Items["System.BeginRequestTime"] = Stopwatch.StartNew();
            try
            {
                PortalController.Diagnostics.WriteDebugLine("Begin Request: " + Request.RawUrl + ". Memory - " + PortalController.Diagnostics.GetMemoryInfoString());
            }
            catch (Exception) { }
            // Clients failing the IP or query-string check get an empty 403, and the request is
            // completed without initializing the portal.
            if (!PortalController.Internals.CheckIP(HttpContext.Current.Request.UserHostAddress) || !PortalController.Internals.CheckQueryString())
            {
                PortalController.Logging.LogItem(LogItemTypes.Error, "SYSTEM", null, "Blocking access for address: " + HttpContext.Current.Request.UserHostAddress, null);
                HttpContext.Current.Response.Clear();
                HttpContext.Current.Response.StatusCode = 403;
                HttpContext.Current.ApplicationInstance.CompleteRequest();
                return;
            }
            PortalController.Initialization.Initialize();
            // Header value is the milliseconds between receiving the request and the end of portal
            // initialization.
            Response.AppendHeader("X-QIShop-Time-Init", (DateTime.UtcNow - requestReceived).TotalMilliseconds.ToString());
            if (!checkForCanonicalUrl()) return;
            if (QIPortalController.Instance.Status == PortalStatus.Updating)
            {
                // While the portal is updating, every request that gets this far is served by
                // Updating.aspx.
                Server.Transfer("~/Updating.aspx");
            }
        }

        /// <summary>
        /// Any request whose physical path contains the Public or Shop upload directory, compared
        /// case-insensitively, is answered with a 404 instead of being served.
        /// </summary>
        private bool CheckUploadPathsAccess()
        {
            string requestPhysicalPath = Request.PhysicalPath;
            string publicUploadPath = PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.QIPublic);
            string shopUploadPath = PortalController.Settings.GetPhysicalUploadDirectory(FunctionModule.QIShop);
            if (requestPhysicalPath.IndexOf(publicUploadPath, StringComparison.InvariantCultureIgnoreCase) > -1 ||
                requestPhysicalPath.IndexOf(shopUploadPath, StringComparison.InvariantCultureIgnoreCase) > -1)
            {
                Process404Error();
                return false;
            }
            return true;
        }

        private bool CheckPfxAccess()
        {
            // The comparison is ordinal and matches ".pfx" anywhere in the path, such as
            // /certs/site.pfx.
            if (Request.Path.IndexOf(".pfx", StringComparison.Ordinal) > -1)
            {
                Process404Error();
                return false;
            }
            return true;
        }

        private bool checkForCanonicalUrl()
        {
            string canonicalUrl = PortalController.Settings.CanonicalUrl;
            if (!string.IsNullOrEmpty(canonicalUrl))
            {
                HttpRequest request = HttpContext.Current.Request;
                string rawUrl = request.RawUrl;
                // A slash is inserted when RawUrl does not start with one, so the rebuilt absolute
                // URL can be parsed.
                if (rawUrl.StartsWith("/") || rawUrl == string.Empty) rawUrl = string.Format("{0}://{1}{2}", request.Url.Scheme, request.Url.Authority, rawUrl);
                else rawUrl = string.Format("{0}://{1}/{2}", request.Url.Scheme, request.Url.Authority, rawUrl);
                Uri uri = new Uri(rawUrl);
                string pathAuthority = uri.Authority;
                if (!canonicalUrl.Equals(pathAuthority, StringComparison.InvariantCultureIgnoreCase))
                {
                    string scheme = uri.Scheme;
                    string pathAndQuery = uri.PathAndQuery;
                    redirectPermanent(string.Format("{0}://{1}{2}", scheme, canonicalUrl, pathAndQuery));
                    return false;
                }
            }
            return true;
        }

        private void redirectPermanent(string url)
        {
            PortalController.Navigation.RedirectPermanent(url);
        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {
            if (QIPortalController.Instance.IsShuttingDown) return;
            if (HttpContext.Current == null) return;

            // Code elsewhere requests a 401 through Items; the response body is replaced by the
            // optional stored message.
            if (HttpContext.Current.Items["System.401Override"] != null)
            {
                HttpContext.Current.Response.Clear();
                if (HttpContext.Current.Items["System.401Message"] != null)
                {
                    HttpContext.Current.Response.Write(HttpContext.Current.Items["System.401Message"]);
                }
                HttpContext.Current.Response.StatusCode = 401;
            }
            IQIFunction error404 = PortalController.Functions.GetCurrentFunction(false);

            if (error404 != null)
            {
                // When the current function is PageNotFound, the status is forced to 404 and the
                // timing and memory steps are skipped.
                if ("PageNotFound".Equals(error404.FunctionID))
                {
                    HttpContext.Current.Response.StatusCode = 404;
                    return;
                }
            }
            // The System.Http404Handled flag set by Process404Error prevents a second pass over
            // the same 404.
            if (HttpContext.Current.Response.StatusCode == 404 && !HttpContext.Current.Items.Contains("System.Http404Handled"))
            {
                // A Web Forms postback, identified by __EVENTTARGET, that lands on a 404 is
                // transferred with its form data to the main page, or to Default.aspx when no main
                // page URL exists.
                if (Request.HttpMethod == "POST" && !string.IsNullOrEmpty(Request.Form["__EVENTTARGET"]))
                {
                    string mainPageUrl = PortalController.Functions.GetFunctionUrl("MainPage");
                    HttpContext.Current.Server.TransferRequest(string.IsNullOrEmpty(mainPageUrl) ? "~/Default.aspx" : mainPageUrl, true);
                    return;
                }
                Process404Error();
            }

            string requestTime = null;
            Stopwatch sw = HttpContext.Current.Items["System.BeginRequestTime"] as Stopwatch;
            if (sw != null)
            {
                sw.Stop();
                try
                {
                    requestTime = sw.ElapsedMilliseconds.ToString();
                    if (Response != null) Response.AppendHeader("X-QIShop-Time-Request", requestTime);
                }
                catch (Exception) { }
            }
            // Diagnostics failures are swallowed so that logging never alters the response.
            try
            {
                PortalController.Diagnostics.WriteDebugLine($"End Request: {Request.RawUrl}, ({requestTime} ms). Memory - {PortalController.Diagnostics.GetMemoryInfoString()}");
                PortalController.Diagnostics.CheckMemory();
            }
            catch (Exception) { }
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {

        }

        protected void Application_Error(Object sender, EventArgs e)
        {
            try
            {
                // Errors from bot crawls are cleared without logging.
                if (TELVINIA.Web.Utils.IsCrawlByBot())
                {
                    Server.ClearError();
                    return;
                }
                Exception ex = Server.GetLastError();
                HttpException httpException = ex as HttpException;
                if (httpException != null)
                {
                    // HttpExceptions carrying this error code are cleared without logging or a
                    // custom response.
                    if (httpException.ErrorCode == -2147024809)
                    {
                        Server.ClearError();
                        return;
                    }
                }

                // The validation check runs on the original exception, before it is unwrapped
                // below.
                bool requestValidationError = TELVINIA.Web.Utils.IsValidationException(ex);
                // HttpUnhandledException and any HttpException with an inner exception are
                // replaced by their inner exception for classification.
                if (ex is HttpUnhandledException || (httpException != null && ex.InnerException != null)) ex = ex.InnerException;

                // Malformed-input errors mark the client IP as bad and produce a plain 400
                // "Invalid request" response, which is logged with the client address.
                if (ex is ViewStateException || requestValidationError || ex is SqlInjectionException || ex is FormatException || ex is ArgumentOutOfRangeException)
                {
                    PortalController.Internals.AddBadIP(HttpContext.Current.Request.UserHostAddress);
                    Server.ClearError();
                    HttpContext.Current.Response.Clear();
                    HttpContext.Current.Response.ContentType = "text/html";
                    HttpContext.Current.Response.StatusCode = 400;
                    HttpContext.Current.Response.Write("Invalid request");
                    PortalController.Logging.LogException(LogItemTypes.Error, ex, "SYSTEM", HttpContext.Current.Request.UserHostAddress);
                    return;
                }
                // ThreadAbortException comes from ending or redirecting a response and is neither
                // logged nor handled.
                if (!(ex is ThreadAbortException))
                {
                    HttpException serverError = ex as HttpException;
                    if (serverError != null)
                    {
                        int httpCode = serverError.GetHttpCode();
                        // A configured redirect or transfer for the status code takes precedence
                        // over the 404 page and over logging.
                        if (checkErrorRedirects(httpCode)) return;
                        if (httpCode == 404) Process404Error();
                        else PortalController.Logging.LogException(LogItemTypes.Error, ex, "SYSTEM", Guid.NewGuid().ToString());
                    }
                    else PortalController.Logging.LogException(ex, "SYSTEM", Guid.NewGuid().ToString());
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Root 404.htm is rendered through TemplateHelper token processing; if it is missing,
        /// 404.htm in the templates directory is streamed raw. With neither file, the request is
        /// transferred to the PageNotFound function, except for source maps and FileUpload paths,
        /// which get a bare 404.
        /// </summary>
        private static void Process404Error()
        {
            // Set first so that EndRequest, which also runs for this request, does not handle the
            // 404 again.
            HttpContext.Current.Items["System.Http404Handled"] = "1"; //Prevent double handling of 404

            TemplateHelper tokenProcessor = null;
            string error404Template = HostingEnvironment.MapPath("~/") + "404.htm";
            if (!File.Exists(error404Template))
            {
                error404Template = HostingEnvironment.MapPath(PortalController.Settings.GetTemplatesDirectory(FunctionModule.None)) + "404.htm";
                if (!File.Exists(error404Template)) error404Template = null;
            }
            else
            {
                tokenProcessor = new TemplateHelper(null, FunctionModule.None, "404.htm");
            }
            if (error404Template != null)
            {
                HttpContext.Current.Response.StatusCode = 404;
                HttpContext.Current.Response.Clear();
                if (tokenProcessor != null)
                {
                    HttpContext.Current.Response.Write(tokenProcessor.ProcessAsHtml());
                }
                else
                {
                    using (FileStream fin = new FileStream(error404Template, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        fin.CopyTo(HttpContext.Current.Response.OutputStream);
                    }
                }
                HttpContext.Current.Response.Flush();
                // Ends the response so nothing else is written after the 404 page.
                HttpContext.Current.Response.End();
            }
            else
            {
                string fileExtension = Path.GetExtension(Path.GetFileName(HttpContext.Current.Request.Path)).ToLowerInvariant();

                if (fileExtension == ".map" || HttpContext.Current.Request.Path.IndexOf("FileUpload", StringComparison.OrdinalIgnoreCase) > -1)
                {
                    HttpContext.Current.Response.StatusCode = 404;
                    HttpContext.Current.Response.Clear();
                }
                else HttpContext.Current.Server.TransferRequest("~/Default.aspx?QIShopAction=PageNotFound");

            }
        }

        /// <summary>
        /// Configuration keys are tried in order, and the first non-empty value wins. For code 500
        /// the order is Redirect500Url, Redirect500Function, Transfer500Url, Transfer500Function.
        /// The error is cleared before redirecting so ASP.NET does not show its own error page.
        /// </summary>
        private bool checkErrorRedirects(int httpCode)
        {
            string redirectUrl = PortalController.Configuration.GetConfigurationValue(string.Format("Redirect{0}Url", httpCode));
            if (!string.IsNullOrEmpty(redirectUrl))
            {
                Server.ClearError();
                PortalController.Navigation.Redirect(redirectUrl, true);
                return true;
            }
            redirectUrl = PortalController.Configuration.GetConfigurationValue(string.Format("Redirect{0}Function", httpCode));
            if (!string.IsNullOrEmpty(redirectUrl))
            {
                Server.ClearError();
                PortalController.Navigation.RedirectToFunction(redirectUrl);
                return true;
            }

            redirectUrl = PortalController.Configuration.GetConfigurationValue(string.Format("Transfer{0}Url", httpCode));
            if (!string.IsNullOrEmpty(redirectUrl))
            {
                Server.ClearError();
                Server.Transfer(redirectUrl);
                return true;
            }
            redirectUrl = PortalController.Configuration.GetConfigurationValue(string.Format("Transfer{0}Function", httpCode));
            if (!string.IsNullOrEmpty(redirectUrl))
            {
                Server.ClearError();
                // A Transfer…Function value is a function ID, so it is resolved to that function's
                // URL before transferring.
                Server.Transfer(PortalController.Functions.GetFunctionUrl(redirectUrl));
                return true;
            }
            return false;
        }


        protected void Session_End(Object sender, EventArgs e)
        {
            // Lets the portal controller release state for the ending session.
            PortalController.EndSession();
        }

        protected void Application_End(Object sender, EventArgs e)
        {
            PortalController.Diagnostics.WriteDebugLine("Application end");
        }
        #endregion
    }
}
