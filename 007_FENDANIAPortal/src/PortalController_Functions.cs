/*
 * Keeps a lazily loaded static list of the portal's functions, finds them by IC and U, by ID or as
 * "default", and renders a function as a control. ProgramType picks the renderer: an .ascx user
 * control, an .htm template handled by a configured ITemplateHandler or by TemplateHelper, or a UI
 * text wrapped in a div. The request parameters QIShopAction, FunctionIC and FunctionU choose the
 * current function. The current FunctionModule is kept in HttpCallContext.Current.Items together
 * with a list of the modules used during the request. GetFunctionContent switches the module to
 * the rendered function's module and restores the previous one in a finally block. The default
 * function comes from qi_ModuleDefinitions and stays cached until Clear.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using TELVINIA.Utils.Web;
using System.Web.Hosting;
using System.Web.UI.WebControls;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        public static class Functions
        {
            /// <summary>
            /// Both arrays hold 11 entries, position by position; position 0, for example, holds
            /// "shop.basket" here and "basketlist" in newFunction.
            /// </summary>
            internal static string[] oldFunctions = new string[] {
                "shop.basket", "shop.quickbasket", "shop.search", "shop.order",
                "portal.login", "portal.logout", "portal.registration", "portal.loginsettings", "portal.forgottenpassword", "portal.printregdata",
                "shop.help"
            };

            internal static string[] newFunction = new string[] {
            "basketlist", "quickbasket", "advancedsearch", "orderlist",
                 "login", "portal.logout", "registration", "loginsettings", "forgottenpassword", "portal.printregdata",
                "shop.help"
            };

            /// <summary>
            /// volatile lets the unlocked first check see the latest list. A null or empty list
            /// counts as not loaded.
            /// </summary>
            internal volatile static IList<IQIFunction> _functions = null;
            internal volatile static IQIFunction _defaultFunction = null;

            #region Initialization

            /// <summary>
            /// Double-checked locking: the field is read without a lock, and only a null or empty
            /// value takes _syncObject and checks again, so one thread loads while the others wait.
            /// If storage returns no functions, the empty list makes every later call lock and
            /// query again.
            /// </summary>
            private static IList<IQIFunction> initialize()
            {
                IList<IQIFunction> cache = _functions;

                if (cache == null || cache.Count == 0)
                {
                    lock (_syncObject)
                    {
                        cache = _functions;

                        if (cache == null || cache.Count == 0)
                        {
                            var functions = EntityHelper.GetEntities<IQIFunction>();
                            if (functions != null)
                                cache = new List<IQIFunction>(functions);
                            else
                                cache = new List<IQIFunction>();

                            // The field is assigned only after the list is fully built, so readers
                            // outside the lock never see a partial list.
                            _functions = cache;
                        }
                    }
                }

                return cache;
            }

            /// <summary>
            /// Zruší načtený seznam funkcí a znovu jej načte.
            /// </summary>
            public static void ResetFunctions()
            {
                // initialize takes the same lock again, which Monitor allows on the same thread.
                // Unlike Clear, this leaves _defaultFunction cached.
                lock (_syncObject)
                {
                    _functions = null;

                    initialize();
                }
            }

                #endregion

            #region Public GetFunction methods

            /// <summary>
            /// Vrátí funkci dle daného identifikátoru (IC,U).
            /// </summary>
            public static IQIFunction GetFunction(long ic, int u)
            {
                var functions = initialize();

                // A linear search using the function's own IC/U equality; null when nothing
                // matches.
                return functions.FirstOrDefault(fn => fn.Equals(ic, u));
            }

            public static IQIFunction GetFunction(string functionID)
            {
                // Because of this check, the name and short-name helpers also throw on a null or
                // empty ID instead of returning their default value.
                if (String.IsNullOrEmpty(functionID))
                    throw new ArgumentException("Argument provided has invalid value", "functionID");

                var functions = initialize();

                // "default" in any case is redirected to GetDefaultFunction; other IDs are also
                // matched ignoring case.
                if ("default".Equals(functionID, StringComparison.InvariantCultureIgnoreCase))
                    return GetDefaultFunction();
                else
                    return functions.FirstOrDefault(fn => functionID.Equals(fn.FunctionID, StringComparison.InvariantCultureIgnoreCase));
            }

            /// <summary>
            /// Vrátí seznam dostupných funkcí v aplikaci.
            /// </summary>
            public static List<IQIFunction> GetFunctions()
            {
                // ToList returns a copy, so callers may change the list without touching the
                // cache.
                return initialize().ToList();
            }

            public static Control GetFunctionContent(Page page, string functionID)
            {
                return GetFunctionContent(page, functionID, false);
            }

            public static Control GetFunctionContent(Page page, string functionID, bool ajax)
            {
                Control ret;

                IQIFunction function = GetFunction(functionID);

                if (function == null)
                {
                    // An unknown ID renders as a visible message instead of returning null.
                    ret = new LiteralControl(String.Format("Function \"{0}\" not found.", functionID));
                }
                else
                {
                    ret = GetFunctionContent(page, function, ajax);
                }

                return ret;
            }

            public static Control GetFunctionContent(Page page, long ic, int u)
            {
                Control ret;

                IQIFunction function = GetFunction(ic, u);

                if (function == null)
                {
                    ret = new LiteralControl(String.Format("Function \"{0},{1}\" not found.", ic, u));
                }
                else
                {
                    ret = GetFunctionContent(page, function);
                }

                return ret;
            }

            public static Control GetFunctionContent(Page page, IQIFunction fnDef)
            {
                return GetFunctionContent(page, fnDef, false);
            }

            public static Control GetFunctionContent(Page page, IQIFunction fnDef, bool ajax)
            {
                Control ret = null;

                // The module active before this call is saved so the finally block can restore it.
                FunctionModule oldModule = GetCurrentFunctionModule();

                bool publishIsEnabled = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"));

                try
                {
                    PortalController.Navigation.NavigationItem navItem = PortalController.Navigation.GetCurrentActionItem();

                    if (fnDef == null)
                    {
                        ret = new LiteralControl("Function not found.");
                    }
                    else if (!fnDef.IsAccessible() && !navItem.IgnoreAccessRights)
                    {
                        if (!String.IsNullOrEmpty(page.Request["_SecExAs401"]))
                        {
                            // With a non-empty _SecExAs401 parameter the request ends with these
                            // markers in Items, for the caller to turn into a 401. In ASP.NET,
                            // Response.End throws ThreadAbortException, but the finally block
                            // still restores the module.
                            HttpCallContext.Current.Items["System.401Override"] = 1;
                            HttpCallContext.Current.Items["System.401Message"] = "You are not authorized to access this function.";
                            page.Response.End();
                            return null;
                        }

                        // Otherwise the function renders as an empty, invisible control.
                        ret = new Control();
                        ret.Visible = false;
                    }
                    else
                    {
                        // Publish functions render nothing while AllowPublishPosts is off; the
                        // finally block still restores the module.
                        if (fnDef.FunctionModule == FunctionModule.QIPublish && !publishIsEnabled)
                            return null;

                        // The module is switched before the content is loaded, so code run while
                        // loading sees this function's module.
                        SetCurrentFunctionModule(fnDef);

                        if (fnDef.ProgramType == (short)ProgramType.Control)
                        {

                            // Nejprve zkusíme najít control v aktuální šabloně. Pokud není nalezen, použije se control aktuální položky navigace.

                            ret = PortalUtils.GetControl(PortalController.Settings.GetControlsDirectory(fnDef), fnDef.FunctionID + ".ascx", null);

                            if (ret == null)
                            {
                                if (!navItem.IsEmpty)
                                {
                                    // The navigation item's control is used only when the item is
                                    // not empty; otherwise ret stays null and nothing is wrapped.
                                    ret = PortalController.Navigation.GetControl(navItem);
                                }
                            }

                            // Controls that implement IQIFunctionControl receive the definition
                            // they render.
                            if (ret is IQIFunctionControl)
                                (ret as IQIFunctionControl).SetQIFunction(fnDef);

                            // Only non-AJAX rendering gets the wrapper div.
                            if (!ajax && ret != null)
                            {
                                ret = prepareAjax(ret, fnDef.FunctionID);
                            }
                        }
                        else if (fnDef.ProgramType == (short)ProgramType.Template)
                        {
                            bool processed = false;

                            // A key such as "TemplateHandler.orderlist" names the handler type for
                            // that function.
                            string tplHandlerTypeName = Configuration.GetConfigurationValue("TemplateHandler." + fnDef.FunctionID);
                            if (!String.IsNullOrEmpty(tplHandlerTypeName))
                            {
                                Type tplHandlerType = TypeResolver.CommonTypeResolver.GetType(tplHandlerTypeName);
                                if (tplHandlerType != null)
                                {
                                    // The type needs a public parameterless constructor. A type
                                    // that is not an ITemplateHandler leaves processed false, and
                                    // TemplateHelper is used instead.
                                    var tplHandler = Activator.CreateInstance(tplHandlerType) as ITemplateHandler;
                                    if (tplHandler != null)
                                    {
                                        ret = tplHandler.ProcessTemplate(PortalController.Settings.GetModuleDirectory(fnDef), fnDef.FunctionID + ".htm");
                                        processed = true;
                                    }
                                }
                            }

                            // Pokud nelze najít handler pro obsluhu šablony funkce, pak se pokusí zpracovat pomocí TemplateHelperu.
                            if (!processed)
                            {
                                TemplateHelper tpl = new TemplateHelper(page, PortalController.Settings.GetModuleDirectory(fnDef), fnDef.FunctionID + ".htm", null, null, null);
                                ret = tpl.Process();
                            }

                            if (!ajax && ret != null)
                            {
                                ret = prepareAjax(ret, fnDef.FunctionID);
                            }
                        }
                        else if (fnDef.ProgramType == (short)ProgramType.Text)
                        {
                            IQIUIText tx = PortalController.Globalization.GetUIText(fnDef.TextID) as IQIUIText;

                            if (tx == null)
                            {
                                ret = new LiteralControl(String.Format("Text with ID \"{0}\" not found.", fnDef.TextID));
                            }
                            else
                            {
                                bool autoFormat = false;
                                // LongTextHTML is used as it stands. Only the LongText or Text
                                // fallbacks pass through AutoFormatText, which turns line breaks
                                // into <br/>.
                                string text = tx.LongTextHTML;
                                if (String.IsNullOrEmpty(text))
                                {
                                    autoFormat = true;
                                    text = tx.LongText;
                                    if (String.IsNullOrEmpty(text))
                                        text = tx.Text;
                                }

                                if (text == null)
                                {
                                    ret = new LiteralControl(String.Format("Text \"{0}\" not found.", fnDef.TextID));
                                }
                                else
                                {
                                    // Content functions get class "Normal TextContent"; all others
                                    // get "Normal TextInformation".
                                    string divClass = "Normal " + (fnDef.FunctionType == FunctionType.Content ? "TextContent" : "TextInformation");
                                    text = "<div class=\"" + divClass + "\">" + (autoFormat ? PortalController.Globalization.AutoFormatText(text) : text) + "</div>";

                                    TemplateHelper tpl = new TemplateHelper(page, PortalController.Settings.GetControlsDirectory(fnDef), null, null, null, null);

                                    // The assembled HTML is run through TemplateHelper rather than
                                    // emitted as a literal.
                                    ret = tpl.Process(text);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // Runs on normal return, early return and exceptions alike, so one function's
                    // module never leaks into the rest of the request.
                    SetCurrentFunctionModule(oldModule);
                }

                return ret;
            }

            private static Control prepareAjax(Control ctrl, string functionID)
            {
                // With AJAX disabled the control is returned unwrapped.
                if (!Settings.AjaxEnabled)
                    return ctrl;

                Control parentControl = new Control();

                // For "basketlist" the wrapper is <div class="qishop-basketlistModuleContent">.
                // AddAt(0) on the empty collection puts the opening tag first.
                parentControl.Controls.AddAt(0, new LiteralControl(String.Format("<div class=\"qishop-{0}ModuleContent\">", functionID)));

                parentControl.Controls.Add(ctrl);

                parentControl.Controls.Add(new LiteralControl("</div>"));

                return parentControl;
            }

            /// <summary>
            /// Vrátí krátký název funkce, pokud funkce existuje.
            /// </summary>
            public static string GetFunctionShortName(string functionID)
            {
                return GetFunctionShortName(functionID, null);
            }

            public static string GetFunctionShortName(string functionID, string defaultValue)
            {
                // Because GetFunction throws on a null or empty ID, defaultValue applies only to
                // IDs that are not found.
                IQIFunction fn = GetFunction(functionID);
                if (fn != null)
                    return fn.ShortName;
                else
                    return defaultValue;
            }

            public static string GetFunctionName(string functionID)
            {
                return GetFunctionName(functionID, null);
            }

            public static string GetFunctionName(string functionID, string defaultValue)
            {
                IQIFunction fn = GetFunction(functionID);
                if (fn != null)
                    return fn.Name;
                else
                    return defaultValue;
            }

            public static IQIFunction GetDefaultFunction()
            {
                // Double-checked like initialize. When no row has [Default] = 1, the field stays
                // null and the query runs on every call.
                if (_defaultFunction == null)
                {
                    lock (_syncObject)
                    {
                        if (_defaultFunction == null)
                        {
                            // The table name is qualified with the schema from the settings.
                            string sql = string.Format("SELECT FunctionID FROM {0} WHERE [Default] = 1", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_ModuleDefinitions"));

                            using (var helper = new SqlHelper(PortalController.Settings.ConnectionString))
                            {
                                string functionID = helper.ExecSqlScalar(sql) as string;
                                if (!String.IsNullOrEmpty(functionID))
                                {
                                    // GetFunction may call initialize, which takes the same
                                    // _syncObject; this works because the lock is re-entrant.
                                    _defaultFunction = GetFunction(functionID);
                                }
                            }
                        }
                    }
                }
                return _defaultFunction;
            }

            public static string GetFunctionUrl(string functionID)
            {
                return GetFunctionUrl(GetFunction(functionID));
            }

            public static string GetFunctionUrl(IQIFunction function)
            {
                // The URL comes from the function's Name, not its ID: "~/name" with short URLs,
                // otherwise "~/name.aspx". function must not be null.
                return PortalController.Settings.UseShortUrls ? String.Format("~/{0}", TELVINIA.Web.Utils.CreateWebName(function.Name, "")) : String.Format("~/{0}.aspx", TELVINIA.Web.Utils.CreateWebName(function.Name, ""));
            }

            #endregion

            public static void Clear()
            {
                // Unlike ResetFunctions, this takes no lock and does not reload; the next lookup
                // loads again lazily.
                _defaultFunction = null;
                _functions = null;
            }

            public static IQIFunction GetCurrentFunction(bool throwIfNotFound = false)
            {
                string action;
                try
                {
                    if (HttpCallContext.Current == null || HttpCallContext.Current.Request == null)
                        return null;

                    try
                    {
                        // Any exception while reading the parameter returns null, even when
                        // throwIfNotFound is true.
                        action = (HttpCallContext.Current.Request["QIShopAction"] ?? "").Trim();
                    }
                    catch (Exception)
                    {
                        return null;
                    }

                    if (String.IsNullOrEmpty(action))
                    {
                        // An empty action yields the default function unless throwIfNotFound is
                        // set and the path is not the application root. In that case the status
                        // becomes 404 and the HttpException is rethrown by the outer catch.
                        if (!throwIfNotFound
                            || HttpCallContext.Current.Request.PhysicalPath.Equals(HostingEnvironment.ApplicationPhysicalPath))
                            return GetDefaultFunction();
                        else
                        {
                            HttpCallContext.Current.Response.StatusCode = 404;
                            throw new HttpException("Path not found: " + HttpCallContext.Current.Request.Path);
                        }
                    }
                    else if ("Function".Equals(action))
                    {
                        // Parse failures, such as a missing FunctionIC, reach the outer catch and
                        // become null, or are rethrown when throwIfNotFound is set.
                        long ic = long.Parse(HttpCallContext.Current.Request["FunctionIC"]);     //ic
                        int u = int.Parse(HttpCallContext.Current.Request["FunctionU"]);   //u

                        return GetFunction(ic, u);
                    }
                    else
                    {
                        // Any other action is taken as a function ID, so "default" also works
                        // here.
                        return GetFunction(action);
                    }
                }
                catch (Exception)
                {
                    if (throwIfNotFound)
                        throw;
                }

                return null;
            }

            public static FunctionModule GetCurrentFunctionModule()
            {
                if (HttpCallContext.Current == null || HttpCallContext.Current.Items == null)
                    return FunctionModule.Unknown;

                // A module set explicitly during the request, for example by GetFunctionContent,
                // takes precedence over resolving one.
                object obj = HttpCallContext.Current.Items["System.CurrentFunctionModule"];

                if (obj is FunctionModule)
                    return (FunctionModule)obj;

                IQIFunction fnDef = GetCurrentFunction();

                if (fnDef == null)
                {
                    // Without a function, the module name of the current navigation item is
                    // mapped. An empty item gives Unknown.
                    return PortalController.Navigation.GetCurrentActionItem().IsEmpty ? FunctionModule.Unknown : GetFunctionModule(PortalController.Navigation.GetCurrentActionItem().FunctionModule);
                }
                else
                {
                    // A function without a module ID takes the last module stored on the ticket.
                    // The configured DefaultFunctionModuleID is used instead when nothing was
                    // stored or when the function is the default function. Without a ticket,
                    // fnDef.FunctionModule is returned.
                    if (!fnDef.FunctionModuleID.HasValue)   //Modul zavisi na kontextu (aktualnim FunctionModule ve vazbe Session[lastFunctionModuleID])
                    {
                        IInstanceTicket ticket = PortalController.GetTicket();
                        if (ticket != null)
                        {
                            object lastModuleID = ticket.Items["System.LastFunctionModuleID"];
                            IQIFunction defaultFunction = GetDefaultFunction();
                            return
                                lastModuleID == null || (defaultFunction != null && defaultFunction.FunctionID == fnDef.FunctionID) ?
                                    GetFunctionModule(PortalController.Configuration.GetConfigurationValue("DefaultFunctionModuleID")) :
                                        (FunctionModule)((int)lastModuleID);
                        }
                    }
                    return fnDef.FunctionModule;
                }
            }

            public static FunctionModule GetLastFunctionModule()
            {
                IInstanceTicket ticket = PortalController.GetTicket();

                if (ticket != null)
                {
                    object module = ticket.Items["System.LastFunctionModuleID"];
                    if (module != null)
                    {
                        // Same boxed-int requirement as in GetCurrentFunctionModule.
                        return (FunctionModule)(int)module;
                    }
                }

                return FunctionModule.Unknown;
            }

            public static void SetCurrentFunctionModule(IQIFunction function)
            {
                // Functions without a module ID count as QIPortal here, whereas
                // GetCurrentFunctionModule resolves them from the ticket.
                if (!function.FunctionModuleID.HasValue)
                    SetCurrentFunctionModule(FunctionModule.QIPortal);
                else
                    SetCurrentFunctionModule((FunctionModule)function.FunctionModuleID.Value);
            }

            public static void SetCurrentFunctionModule(FunctionModule functionModule)
            {
                // Usage is recorded first. Unknown is never recorded, but it removes the current
                // entry. Unlike GetCurrentFunctionModule, this requires HttpCallContext.Current to
                // be non-null.
                SetFunctionModuleUsage(functionModule);

                if (functionModule == FunctionModule.Unknown)
                {
                    HttpCallContext.Current.Items.Remove("System.CurrentFunctionModule");
                }
                else
                    HttpCallContext.Current.Items["System.CurrentFunctionModule"] = functionModule;
            }

            public static void SetFunctionModuleUsage(FunctionModule functionModule)
            {
                if (functionModule == FunctionModule.Unknown)
                    return;

                // The list keeps each module once, in order of first use within the request.
                List<FunctionModule> moduleUsage = HttpCallContext.Current.Items["System.FunctionModulesUsed"] as List<FunctionModule>;
                
                if (moduleUsage == null)
                {
                    moduleUsage = new List<FunctionModule>();
                    moduleUsage.Add(functionModule);
                    HttpCallContext.Current.Items["System.FunctionModulesUsed"] = moduleUsage;
                }
                else
                {
                    if (moduleUsage.IndexOf(functionModule) == -1)
                        moduleUsage.Add(functionModule);
                }
            }

            public static int? GetFunctionModuleID(string functionModuleName)
            {
                if (String.IsNullOrEmpty(functionModuleName))
                    return null;

                // Matching ignores case and accepts both the short and the "qi" forms, so "Shop"
                // and "QIShop" both give QIShop. Null, empty and unknown names give null.
                switch (functionModuleName.ToLowerInvariant())
                {
                    case "shop":
                    case "qishop":
                        return (int)FunctionModule.QIShop;
                    case "helpdesk":
                    case "qihelpdesk":
                        return (int)FunctionModule.QIHelpDesk;
                    case "publish":
                    case "qipublish":
                        return (int)FunctionModule.QIPublish;
                    case "webforms":
                    case "qiwebforms":
                        return (int)FunctionModule.QIWebForms;
                    default:
                        return null;
                }
            }

            public static FunctionModule GetFunctionModule(string functionModuleName)
            {
                int? ret = GetFunctionModuleID(functionModuleName);
                // Any name not recognized above, "portal" included, maps to QIPortal.
                if (!ret.HasValue)
                    return FunctionModule.QIPortal;

                return (FunctionModule)ret.Value;
            }

            public class AccessRightsException : Exception
            {
                public AccessRightsException()
                {
                }

                public AccessRightsException(string message)
                    : base(message)
                {
                }

                public AccessRightsException(string function, string message)
                    : base(message)
                {
                    // Function stays null when one of the constructors without a function argument
                    // is used.
                    Function = function;
                }

                public AccessRightsException(string function, string message, Exception innerException)
                    : base(message, innerException)
                {
                    Function = function;
                }

                protected AccessRightsException(SerializationInfo info, StreamingContext context)
                    : base(info, context)
                {
                }

                public string Function { get; }
            }
        }
    }
}
