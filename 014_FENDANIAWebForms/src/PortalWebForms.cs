/*
 * Lets portal pages embed web-form views and serves the web-form data endpoint through portal
 * routing. Constructing PortalWebForms registers a template token handler, a begin-request
 * handler, a before-logout handler and the GetData route. A "WebFormView" token renders an empty
 * container div, plus a doc-ready script carrying encrypted form and master identifiers, plus the
 * module's styles and scripts. Requests on the GetData route reach GetDataProxy through
 * DataRouteHandler, which signs GetData in with the portal user's login and stored clear password
 * before delegating. The ticket item "System.WebFormsUsed", set when a view renders, tells the
 * logout handler to log GetData out too.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using Fenrivo.WebForms;
using Fenrivo.WebForms.QI;
using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Web;
using Newtonsoft.Json;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Events;

namespace FENDANIA.WebForms
{
    /// <summary>
    /// Each construction adds another set of global handlers and another route entry. Dispose
    /// removes the three handlers but leaves the route in RouteTable.
    /// </summary>
    public class PortalWebForms : IDisposable
    {
        /// <summary>
        /// Virtual path of the web-forms config. It is assigned to Controller.ConfigFile before
        /// LoadConfig in the view handler, and GetDataProxy passes it to SetRunningInPortal, so
        /// both paths read the same file.
        /// </summary>
        public static string WebFormsConfig { get { return "~/Modules/QIWebForms/WebForms.config"; } }

        public PortalWebForms()
        {
            TemplateHelper.AddGlobalTokenHandler(TokenHandler);

            PortalController.Events.AddGlobalHandler<IHttpBeginRequestEvent>(HttpBeginRequest);
            PortalController.Events.AddGlobalHandler<IBeforeUserLogoutEvent>(UserLogout);
            AddRoutes();
        }

        /// <summary>
        /// Resolves the token's control first: a control that exists but is not currently visible
        /// yields null before either name is checked. Token names match case-insensitively, and any
        /// other name returns null without touching Handled.
        /// </summary>
        private Control TokenHandler(TokenInfo tokenInfo)
        {
            var ctrl = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (ctrl != null && !ctrl.IsCurrentVisible)
                return null;

            if ("WebFormView".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
                return HandleWebFormViewToken(tokenInfo);

            if ("RedirectLoginToWF".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
                return HandlRedirectLoginToWF(tokenInfo);

            return null;
        }

        private Control HandleWebFormViewToken(TokenInfo tokenInfo)
        {
            // A missing "WebForm" function makes the null-conditional compare false, so a missing
            // or inaccessible function marks the token handled and renders nothing.
            var user = PortalController.User.CurrentUser;
            var wfFunction = PortalController.Functions.GetFunction("WebForm");
            if (!(wfFunction?.IsAccessible(user) == true))
            {
                tokenInfo.Handled = true;
                return null;
            }
            var causeOfLogout = ((IEntity)user)["ClearPassword"] as string;
            // The non-short-circuit OR treats the user as anonymous when flagged so or when no
            // ClearPassword is stored. Example: a signed-in user with an empty ClearPassword is
            // logged out and then redirected to login. An anonymous user with a stored value is
            // redirected without a logout.
            var anonymous = (bool)user.IsAnonymous | string.IsNullOrEmpty(causeOfLogout);
            if (anonymous)
            {
                if (string.IsNullOrEmpty(causeOfLogout))
                    PortalController.Security.Logout(true, true);
                RedirectToLogin();
                return null;
            }
            // UserLogout reads this flag to decide whether the GetData session must be closed.
            PortalController.GetTicket().Items["System.WebFormsUsed"] = true;

            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            IQIFunction function = PortalController.Functions.GetFunction("WebForm");
            // A second gate: the "WebForms.Core" security check and the function's own
            // parameterless accessibility test must both pass. Otherwise the token is already
            // handled and renders nothing.
            if (!PortalController.Security.CheckAllowedFunction("WebForms.Core") || function == null || !(function.IsAccessible()))
                return null;

            long formIc = 0L, masterIc = 0L;
            int formU = 0, masterU = 0;

            // Controller's static settings must be in place before LoadConfig, whose config is
            // then used for every Encrypt call below.
            Controller.ConfigFile = WebFormsConfig;
            Controller.RunningInPortal = true;

            var config = Controller.LoadConfig();
            var request = tokenInfo.Page != null ? tokenInfo.Page.Request : HttpCallContext.Current.Request;
            var formOrFunction = request["Function"];

            // The form is chosen in this order: query "Function", then token FunctionID, then
            // FunctionIC/FunctionU, then FormID. A FormIC token property then overrides whatever
            // was chosen. Example: with Function=X in the query and a FormIC token, the token's
            // FormIC/FormU win.
            if (!string.IsNullOrEmpty(formOrFunction))
            {
                var function1 = PortalController.Functions.GetFunction(formOrFunction);
                // The function must carry both FormIC and FormU, otherwise the request fails with
                // an exception.
                if (function1 == null || !function1.FormIC.HasValue || !function1.FormU.HasValue)
                    throw new Exception("Invalid function: " + request["Function"]);

                formIc = function1.FormIC.Value;
                formU = function1.FormU.Value;

                // MasterID holds IC and U together and is split by SplitICU. Without it, MasterIC
                // and MasterU are parsed separately, so MasterIC without a numeric MasterU throws
                // FormatException.
                if (!string.IsNullOrEmpty(request["MasterID"]))
                {
                    if (!PortalUtils.SplitICU(request["MasterID"], out masterIc, out masterU))
                        throw new FormatException("Invalid value of MasterID");
                }
                else if (!string.IsNullOrEmpty(request["MasterIC"]))
                {
                    if (!long.TryParse(request["MasterIC"], out masterIc))
                        throw new FormatException("Invalid value of MasterIC");
                    if (!int.TryParse(request["MasterU"], out masterU))
                        throw new FormatException("Invalid value of MasterU");
                }
            }
            else if (tokenInfo.HasProperty("FunctionID"))
            {
                var functionID = tokenInfo.GetPropertyValue("FunctionID", true);
                if (!string.IsNullOrEmpty(functionID))
                    PortalUtils.SplitICU(functionID, out formIc, out formU);
            }
            else if (tokenInfo.HasProperty("FunctionIC"))
            {
                // FunctionU must accompany FunctionIC; long.Parse and int.Parse throw on
                // non-numeric values.
                formIc = long.Parse(tokenInfo.GetPropertyValue("FunctionIC", true));
                formU = int.Parse(tokenInfo.GetPropertyValue("FunctionU", true));
            }
            else if (tokenInfo.HasProperty("FormID"))
            {
                var formID = tokenInfo.GetPropertyValue("FormID", true);
                if (!string.IsNullOrEmpty(formID))
                    PortalUtils.SplitICU(formID, out formIc, out formU);
            }

            if (tokenInfo.HasProperty("FormIC"))
            {
                formIc = long.Parse(tokenInfo.GetPropertyValue("FormIC", true));
                formU = int.Parse(tokenInfo.GetPropertyValue("FormU", true));
            }

            var script = new StringBuilder();
            // With no form chosen, both values are written as bare 0 numbers; otherwise each is
            // written as an encrypted string in quotes. Example: formIc 0 and formU 0 give
            // "QIWebForms.formIC = 0;". formIc 0 with formU 5 takes the encrypted branch.
            if (formIc == 0L && formU == 0)
            {
                script.Append($"QIWebForms.formIC = {formIc};\n");
                script.Append($"QIWebForms.formU = {formU};\n");
            }
            else
            {
                script.Append("QIWebForms.formIC = '" + Controller.Encrypt(config, formIc.ToString()) + "';\n");
                script.Append("QIWebForms.formU = '" + Controller.Encrypt(config, formU.ToString()) + "';\n");
            }

            // Token master properties apply only when the query set no master, trying MasterID
            // before MasterIC/MasterU.
            if (masterIc == 0L)
            {
                var masterID = tokenInfo.GetPropertyValue("MasterID", true);
                if (!string.IsNullOrEmpty(masterID))
                    PortalUtils.SplitICU(masterID, out masterIc, out masterU);
            }
            if (masterIc == 0L && tokenInfo.HasProperty("MasterIC"))
            {
                masterIc = long.Parse(tokenInfo.GetPropertyValue("MasterIC", true));
                masterU = int.Parse(tokenInfo.GetPropertyValue("MasterU", true));
            }
            // A zero master value becomes an empty string rather than an encrypted zero.
            var masterIcString = masterIc == 0L ? "" : Controller.Encrypt(config, masterIc.ToString());
            var masterUString = masterU == 0L ? "" : Controller.Encrypt(config, masterU.ToString());
            script.Append("QIWebForms.masterIC = '" + masterIcString + "';\n");
            script.Append("QIWebForms.masterU = '" + masterUString + "';\n");
            // Tools.StringToBool turns the ShowLogout property into a JavaScript true/false
            // literal.
            var showLogoutString = Tools.StringToBool(tokenInfo.GetPropertyValue("ShowLogout")) ? "true" : "false";
            script.Append("QIWebForms.showLogout = " + showLogoutString + ";\n");

            // Appended last, so every QIWebForms value above is assigned before this call in the
            // doc-ready script.
            script.Append("QIWebForms.checkLibraries(0);\n");

            PortalController.WebPage.RegisterDocReadyScript("WebFormView", script.ToString());

            Control result = new LiteralControl("<div id=\"wf-body\" class=\"wf-body wf-portal\"></div>");

            // Styles and scripts are registered on the token's page, or on Main.Instance.Page when
            // the token has none.
            RegisterStyles(tokenInfo);
            RegisterScripts(tokenInfo);

            return result;
        }

        private Control HandlRedirectLoginToWF(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;
            // The Url property is read inside the click handler, so it is taken when the link is
            // clicked, not when it is rendered.
            return CommonTemplateTokenHandlers.CreateLink(tokenInfo, delegate (object sender, EventArgs args)
            {
                var path = tokenInfo.GetPropertyValue("Url");
                RedirectLoginToWebForms(path);
            });
        }

        public static void RedirectToLogin()
        {
            // The current raw URL is URL-encoded into ReturnUrl so the login action can send the
            // user back to this page.
            PortalController.Navigation.RedirectToAction("Login", "ReturnUrl=" + HttpUtility.UrlEncode(HttpCallContext.Current.Request.RawUrl));
        }

        /// <summary>
        /// Resolves the proxy type from the "QI.Proxy" setting, falling back to the built-in type
        /// name. It builds the proxy by reflection, sets Url from "UrlWSIS" and Timeout to 300000,
        /// then invokes LoginMobileExt with ExtAppID, login and password through CallWS.
        /// </summary>
        private void LoginMobileExt(string login, string pwd)
        {
            string url = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");
            string typeStr = PortalController.Configuration.GetConfigurationValue(null, "QI.Proxy");
            if (string.IsNullOrEmpty(typeStr))
                typeStr = "QI.Shop.Import.QIConnection.AppServerService, QI.Shop.Import";
            Type type = CommonTypeResolver.GetType(typeStr);
            object proxy = Activator.CreateInstance(type);
            type.GetProperty("Url").SetValue(proxy, url, null);
            type.GetProperty("Timeout").SetValue(proxy, 300000, null);
            var mi = type.GetMethod("LoginMobileExt");
            object[] args = { PortalController.Settings.ExtAppID, login, pwd };
            PortalController.WS.CallWS(mi, proxy, args);
        }

        private void RegisterStyles(TokenInfo tokenInfo)
        {
            Page page = tokenInfo.Page ?? Main.Instance.Page;
            PortalController.WebPage.RegisterStyleSheet(FunctionModule.QIWebForms, page, "wf-WebForms", "WebForms.min.css", "WebForms.css", true);
            PortalController.WebPage.RegisterStyleSheet(FunctionModule.QIWebForms, page, "QIWebForms", "QIWebForms.min.css", "QIWebForms.css", false);
            PortalController.WebPage.RegisterStyleSheet(FunctionModule.QIWebForms, page, "wf-WebForms_user", "user_WebForms.min.css", "user_WebForms.css", false);

            // Font Awesome is added only when no registered stylesheet's key or value contains
            // "fontawesome" in any case, so an existing copy is not loaded twice.
            if (!PortalController.WebPage.GetRegisteredStyleSheets().Exists(kvp => kvp.Key.IndexOf("fontawesome", StringComparison.InvariantCultureIgnoreCase) > -1 || kvp.Value.IndexOf("fontawesome", StringComparison.InvariantCultureIgnoreCase) > -1))
                PortalController.WebPage.RegisterStyleSheet(null, "FontAwesome", "//use.fontawesome.com/releases/v5.13.0/css/all.css");
        }

        private void RegisterScripts(TokenInfo tokenInfo)
        {
            Page page = tokenInfo.Page ?? Main.Instance.Page;
            FunctionModule module = FunctionModule.QIWebForms;
            // Prefix for the include keys, defaulting to "wf" and forced to end with a hyphen.
            // Example: "wf" gives keys like "wf-QIWebForms", "wf-" is kept as is, and an empty
            // prefix stays empty.
            string prefix = PortalController.Configuration.GetConfigurationValue("", "WebFormsCssPrefix", "wf");
            if (!string.IsNullOrEmpty(prefix) && !prefix.EndsWith("-"))
                prefix = prefix + "-";

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "QIWebForms", "QIWebForms.min.js", "QIWebForms.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "LibsLoader", "libsLoader.min.js", "libsLoader.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Bridge", "bridge.min.js", "bridge.js");
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Bridge-Languages", "locales/languages.min.js", "locales/languages.js");

            // The same minified file serves both the minified and the plain slot.
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Json", "newtonsoft.json.min.js", "newtonsoft.json.min.js");
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Dto-Meta", "DTO.meta.min.js", "DTO.meta.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Config", "Config.min.js", "Config.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "DataModel", "DataModel.min.js", "DataModel.js");
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "DTO", "DTO.min.js", "DTO.js");
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Helpers", "Helpers.min.js", "Helpers.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Controls", "Controls.min.js", "Controls.js");
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Utils", "Utils.min.js", "Utils.js");
            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Tools", "Tools.min.js", "Tools.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "WebFormsApp", "WebFormsApp.min.js", "WebFormsApp.js");

            PortalController.WebPage.RegisterScriptInclude(module, page, prefix + "Custom", "Custom.min.js", "Custom.js");
        }

        private void AddRoutes()
        {
            // The catch-all segment captures the rest of the path as DataType. Example:
            // ".../GetData/Logout" gives DataType "Logout", which GetDataProxy checks.
            RouteTable.Routes.Add(new Route("QIWebForms/Data/GetData/{*DataType}", new DataRouteHandler()));
        }

        private void HttpBeginRequest(IHttpBeginRequestEvent evnt)
        {
            // Only paths containing the GetData route segment, compared case-insensitively, are
            // marked handled; every other request passes untouched.
            if (evnt.Context.Request.Path.IndexOf("QIWebForms/Data/GetData", StringComparison.InvariantCultureIgnoreCase) == -1)
                return;
            evnt.Handled = true;
        }

        private void UserLogout(IBeforeUserLogoutEvent appEvent)
        {
            // Nothing happens unless a ticket exists and a web-form view set the flag on it.
            IInstanceTicket ticket = PortalController.GetTicket();
            if (ticket == null)
                return;
            if (!Tools.ToBool(ticket.Items["System.WebFormsUsed"]))
                return;
            GetData d = new GetData();

            // Wait blocks until the GetData logout finishes; the portal mode is then reset and the
            // flag removed, so a repeated logout does nothing here.
            d.Logout().Wait();
            d.ResetRunningInPortal();
            ticket.Items.Remove("System.WebFormsUsed");
        }

        public void RedirectLoginToWebForms(string redirectUrl)
        {
            // A stored SAML auth result takes precedence; only without it is the login and
            // password token path used.
            object objectResult = PortalController.GetTicket().Items["System.Nia.AuthResult"];
            if (objectResult != null)
            {
                RedirectNiaLoginToWebForms(redirectUrl, objectResult);
                return;
            }
            var cryptokey = Fenrivo.WebForms.SecurityTools.CreateKey(PortalController.Settings.ExtAppID);
            IUser user = PortalController.GetUser();
            // The login and stored clear password are serialized to JSON, encrypted with a key
            // derived from ExtAppID, and Base64-encoded into the login token.
            string loginInfoJson = JsonConvert.SerializeObject(new
            {
                Login = user.Login,
                Password = ((IEntity)user)["ClearPassword"]
            });
            string token = Convert.ToBase64String(Fenrivo.WebForms.SafeEncryptor.Encrypt(cryptokey, Encoding.UTF8.GetBytes(loginInfoJson)));

            Page page = Main.Instance.Page;
            string script = "PostTemplate.htm not found.";
            // The template is resolved from the page's template directory. If the file is missing,
            // the fallback text becomes the page output instead.
            var tplFile = new FileInfo((System.Web.Hosting.HostingEnvironment.MapPath(Path.Combine(page.AppRelativeTemplateSourceDirectory, "nia/PostTemplate.htm"))));
            if (tplFile.Exists)
            {
                using (StreamReader reader = tplFile.OpenText())
                {
                    script = reader.ReadToEnd();
                    // PostAddress becomes redirectUrl plus "/nia/NiaAuth.aspx". Example: "/wf"
                    // gives "/wf/nia/NiaAuth.aspx". SAMLResponse stays empty because this path
                    // sends only the token.
                    script = script
                        .Replace("${PostAddress}", redirectUrl + "/nia/NiaAuth.aspx")
                        .Replace("${SAMLResponse}", "")
                        .Replace("${LoginToken}", token);
                }
            }

            // Clearing the page's controls makes the filled template the whole rendered output.
            page.Controls.Clear();
            page.Controls.Add(new LiteralControl(script));
        }
        private void RedirectNiaLoginToWebForms(string redirectUrl, object objectResult)
        {
            Dingo.Authentication.Nia.INiaAuthResult niaAuthResult = objectResult as Dingo.Authentication.Nia.INiaAuthResult;

            Page page = Main.Instance.Page;
            string script = "PostTemplate.htm not found.";
            var tplFile = new FileInfo((System.Web.Hosting.HostingEnvironment.MapPath(Path.Combine(page.AppRelativeTemplateSourceDirectory, "nia/PostTemplate.htm"))));
            if (tplFile.Exists)
            {
                using (StreamReader reader = tplFile.OpenText())
                {
                    script = reader.ReadToEnd();
                    script = script
                        .Replace("${PostAddress}", redirectUrl + "/nia/NiaAuth.aspx")
                        .Replace("${SAMLResponse}", niaAuthResult.SamlResponse)
                        .Replace("${LoginToken}", "");
                }
            }

            page.Controls.Clear();
            page.Controls.Add(new LiteralControl(script));
        }

        protected virtual void Dispose(bool disposing)
        {
            // Unregisters the handlers added in the constructor; the disposing flag gates this so
            // only an explicit Dispose does it.
            if (disposing)
            {
                PortalController.Events.RemoveHandler<IHttpBeginRequestEvent>(HttpBeginRequest);
                PortalController.Events.RemoveHandler<IBeforeUserLogoutEvent>(UserLogout);
                TemplateHelper.RemoveGlobalTokenHandler(TokenHandler);
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    public class DataRouteHandler : IRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext context)
        {
            // Each routed request gets a new proxy, and with it a new GetData.
            return new GetDataProxy();
        }
    }

    /// <summary>
    /// IRequiresSessionState gives the handler session access, which GetData's session user check
    /// relies on.
    /// </summary>
    public class GetDataProxy : HttpTaskAsyncHandler, IRequiresSessionState
    {
        private GetData _getData;

        public GetDataProxy()
        {
            _getData = new GetData();
        }

        public override async Task ProcessRequestAsync(HttpContext context)
        {
            // The request's HttpContext is captured so it can be put back after the awaits and in
            // finally.
            var ctx = HttpContext.Current;
            try
            {
                // Setup runs only while GetData has no session user. Once SetCredentials has
                // stored one, later requests go straight to ProcessRequestAsync.
                if (string.IsNullOrEmpty(this._getData.SessionUserName))
                {
                    // The route is the portal's, so GetData always runs in the portal (a logout of any
                    // user resets the engine's portal settings, and a call may come before any form view).
                    {
                        string extAppID = PortalController.Settings.ExtAppID;
                        this._getData.SetRunningInPortal(extAppID, 
                            PortalWebForms.WebFormsConfig, 
                            PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS"));
                    }

                    var dataType = context.Request.RequestContext.RouteData.Values["DataType"] as string;
                    // A "Logout" call with no session user returns after the portal setup, without
                    // reaching GetData's processing.
                    if ("Logout".Equals(dataType, StringComparison.InvariantCultureIgnoreCase))
                        return;

                    if (PortalController.GetTicket() == null)
                        PortalController.BeginRequest(true);

                    var user = PortalController.User.CurrentUser;
                    // If there is still no user after initialization, CheckIsAnonymous throws.
                    if (user == null)
                    {
                        PortalController.Initialization.InitializeUserInfo();
                        user = PortalController.User.CurrentUser;
                    }

                    CheckIsAnonymous();

                    string username = user.Login;
                    string clearPassword = ((IEntity)user)["ClearPassword"] as string;
                    // An empty stored password raises AuthenticationException, which the catch
                    // below writes to the response.
                    if (string.IsNullOrEmpty(clearPassword))
                        throw new System.Security.Authentication.AuthenticationException("Z bezpečnostních důvodů se prosím ohlašte a přihlašte znovu.");
                    await this._getData.SetCredentials(username, clearPassword).ConfigureAwait(true);
                    HttpContext.Current = ctx;
                }
                await _getData.ProcessRequestAsync(context).ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                // Every failure, including the authentication checks above, is written to the
                // response by GetData instead of propagating.
                _getData.WriteExceptionToResponse(context, ex);
            }
            finally
            {
                HttpContext.Current = ctx;
            }
        }

        /// <summary>
        /// Throws AuthenticationException when there is no current user or the user is anonymous.
        /// </summary>
        private void CheckIsAnonymous()
        {
            if (PortalController.User.CurrentUser == null || 
                PortalController.User.CurrentUser.IsAnonymous)
                throw new System.Security.Authentication.AuthenticationException("Přístup zakázán.");
        }
    }
}
