/*
 * Resolves portal navigation actions to configured items, controls and URLs, sends log entries and
 * formatted exception reports to the registered log provider, and looks up localized UI texts and
 * enumeration labels. Navigation builds one action-keyed dictionary on first use from the standard
 * configuration, then lets the user configuration replace or add entries; every lookup that reads
 * the map directly calls init first. Control resolution tries template-specific and role-prefixed
 * files before the plain file, then falls back to creating a configured control class. Logging
 * builds a text report per exception, with request and user context in the header, and walks the
 * inner-exception chain. Globalization queries UI text entities by portal id, current language and
 * redefinition, and keeps two shared caches that ClearCachedTexts empties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Security;
using System.Xml;
using System.Web;
using System.Web.UI;
using TELVINIA.Web;
using TELVINIA.Utils;
using TELVINIA.Utils.Xml;
using System.Web.Hosting;
using System.IO;
using System.Web.UI.WebControls;
using System.Globalization;
using System.Runtime.InteropServices;
using TELVINIA.XmlScriptEngine;
using TELVINIA.Utils.Web;
using System.Linq;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
	public partial class PortalController : IDisposable
 {
  public static partial class Navigation
  {
   /// <summary>
   /// Fills _items once under _syncObject; later calls find a non-null map and return at once.
   /// </summary>
   static void init()
   {
    lock (_syncObject)
    {
     if (_items == null)
     {
      // The map is assigned before it is filled, and the null check above is the only guard, so
      // loading is never repeated once it has started.
      _items = new Dictionary<string, NavigationItem>();
      XmlElement xmlMain = Configuration.GetConfigurationManager().GetConfiguration("FENDANIA.eShop.DNN.MainModule") as XmlElement;
      if (xmlMain != null)
      {
       XmlNodeList controls = XPathCache.SelectNodes(xmlMain, "Controls/Control");
       foreach (XmlElement elItem in controls)
       {
        // Add throws on a duplicate Action within the standard configuration, unlike the user pass
        // below, which overwrites. An element without an Action attribute is stored under the
        // empty-string key.
        _items.Add(elItem.GetAttribute("Action"), new NavigationItem(elItem));
       }
      }
      //read user config - it will override controls from standard config
      xmlMain = (Configuration.GetConfigurationManager() as IQIConfigManager).GetUserConfiguration("FENDANIA.eShop.DNN.MainModule") as XmlElement;
      if (xmlMain != null)
      {
       XmlNodeList controls = XPathCache.SelectNodes(xmlMain, "Controls/Control");
       foreach (XmlElement elItem in controls)
       {
        string action = elItem.GetAttribute("Action");
        NavigationItem item = new NavigationItem(elItem);
        // A user entry with the same Action replaces the standard one. For example, a user Control
        // with Action "Cart" replaces the standard "Cart" item, and actions found only in the user
        // configuration are added.
        if (_items.ContainsKey(action)) _items[action] = item;
        else _items.Add(action, item);
       }
      }
     }
    }
   }

   /// <summary>
   /// Reads the action key from the current request through the HttpRequest indexer and trims it. A
   /// missing key becomes the empty string, and any exception while reading it yields
   /// NavigationItem.Empty.
   /// </summary>
   public static NavigationItem GetCurrentActionItem()
   {
    init();
    if (HttpCallContext.Current != null && HttpCallContext.Current.Request != null)
    {
     string itemKey;
     try { itemKey = (HttpCallContext.Current.Request["QIShopAction"] ?? "").Trim(); }
     catch (Exception) { return NavigationItem.Empty; }
     // The empty key matches only if some configured control had an empty or missing Action.
     if (_items.ContainsKey(itemKey)) return _items[itemKey];
    }
    return NavigationItem.Empty;
   }

   /// <summary>
   /// Dictionary lookups reject null, so a null action throws ArgumentNullException here rather
   /// than returning Empty.
   /// </summary>
   public static NavigationItem GetItem(string action)
   {
    init();
    if (_items.ContainsKey(action)) return _items[action];
    return NavigationItem.Empty;
   }

   /// <summary>
   /// Follows the current item's PreviousAction link through GetItem, so the result is Empty when
   /// that link names no configured action.
   /// </summary>
   public static NavigationItem GetPreviousItem()
   {
    return GetItem(GetCurrentActionItem().PreviousAction);
   }

   public static NavigationItem GetPreviousItem(string action)
   {
    init();
    // Returns Empty both when the action is unknown and when its PreviousAction names an action
    // that is not configured.
    if (_items.ContainsKey(action) && _items.ContainsKey(_items[action].PreviousAction)) return _items[_items[action].PreviousAction];
    return NavigationItem.Empty;
   }

   public static NavigationItem GetNextItem()
   {
    return GetItem(GetCurrentActionItem().NextAction);
   }

   public static NavigationItem GetNextItem(string action)
   {
    init();
    if (_items.ContainsKey(action) && _items.ContainsKey(_items[action].NextAction)) return _items[_items[action].NextAction];
    return NavigationItem.Empty;
   }

   public static Control GetControl(string action)
   {
    NavigationItem item = GetItem(action);
    if (item.IsEmpty) return null;
    return GetControl(item);
   }

   /// <summary>
   /// Tries three sources in order. First the control file under the controls directory plus the
   /// configured template directory. Then the plain controls directory. Last, an instance of the
   /// item's ClassName. The module directory comes from the current function unless the item names
   /// its own function module.
   /// </summary>
   public static Control GetControl(NavigationItem item)
   {
    if (item.IsEmpty) return null;

    Control control = null;
    IUser user = GetService<IUser>();

    string templatesDir = Configuration.GetConfigurationValue("TemplatesDir");
    string controlsPath = _controlsDir;
    string sourceDir = PortalController.Settings.GetModuleDirectory(Functions.GetCurrentFunction(false));
    if (!string.IsNullOrEmpty(item.FunctionModule))
     sourceDir = PortalController.Settings.GetModuleDirectory(Functions.GetFunctionModule(item.FunctionModule));

    string controlName = item.ControlName;
    if (!String.IsNullOrEmpty(controlName))
    {
     // For example, a controls directory "/Controls" and a template directory "Blue" give
     // "/Controls/Blue". RemoveTrailingSlash covers a template setting that ends in a slash.
     if (!String.IsNullOrEmpty(templatesDir)) controlsPath = VirtualPathUtility.RemoveTrailingSlash(controlsPath + "/" + templatesDir);
     control = getControl(sourceDir, controlsPath, item.ControlName, user);
     // The second attempt runs only when a template directory is set; otherwise the first attempt
     // already used the plain controls directory.
     if (control == null && !String.IsNullOrEmpty(templatesDir)) control = getControl(sourceDir, _controlsDir, controlName, user);
    }

    // The class fallback runs only when no file produced a control. The type must derive from
    // Control, and Activator.CreateInstance needs a public parameterless constructor.
    if (control == null && !String.IsNullOrEmpty(item.ClassName))
    {
     var resolver = GetService<ITypeResolver>();
     // Without a registered resolver service, the common resolver is used.
     if (resolver == null)
      resolver = TypeResolver.CommonTypeResolver;
     Type type = resolver.GetType(item.ClassName);
     if (type != null && typeof(Control).IsAssignableFrom(type))
     {
      control = Activator.CreateInstance(type) as Control;
     }
    }

    return control;
   }

   static Control getControl(string controlsDir, string controlName, IUser user)
   {
    // Passes a null source directory, so the overload below uses the current function's module
    // directory.
    return getControl(null, controlsDir, controlName, user);
   }

   static Control getControl(string sourceDir, string controlsDir, string controlName, IUser user)
   {
    // Names starting with '~', '/' or '.' count as full paths and load directly, without directory
    // or role prefixes. The name must be non-empty, because index 0 of an empty string throws.
    if (controlName[0] == '~' || controlName[0] == '/' || controlName[0] == '.')
    {
     return getControl(controlName);
    }
    else
    {
     Control control = null;
     if (String.IsNullOrEmpty(sourceDir)) sourceDir = PortalController.Settings.GetModuleDirectory(Functions.GetCurrentFunction(false));
     // When the configured flag is true, only the plain file is tried. Otherwise the order is
     // "anonymous_" for anonymous users, then "user_", then the plain name. The directories are
     // joined with no separator, e.g. "~/Modules/Shop" + "/Controls" + "/Cart.ascx". An anonymous
     // user with no anonymous_ file still gets the user_ file if one exists.
     if (TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue(null, "Templates.IgnoreUser")))
     {
      //search specific, just the control selected
      if (File.Exists(HostingEnvironment.MapPath(String.Format("{0}/{1}", sourceDir + controlsDir, controlName))))
       control = getControl(String.Format("{0}/{1}", sourceDir + controlsDir, controlName));
     }
     else
     {
      //search specific user role first, if there is no such file - search standard
      if (user != null && user.IsAnonymous && File.Exists(HostingEnvironment.MapPath(String.Format("{0}/anonymous_{1}", sourceDir + controlsDir, controlName))))
       control = getControl(String.Format("{0}/anonymous_{1}", sourceDir + controlsDir, controlName));
      if (control == null)
      {
       if (File.Exists(HostingEnvironment.MapPath(String.Format("{0}/user_{1}", sourceDir + controlsDir, controlName))))
       {
        control = getControl(String.Format("{0}/user_{1}", sourceDir + controlsDir, controlName));
       }
       else if (File.Exists(HostingEnvironment.MapPath(String.Format("{0}/{1}", sourceDir + controlsDir, controlName))))
       {
        control = getControl(String.Format("{0}/{1}", sourceDir + controlsDir, controlName));
       }
      }
     }
     // Null when none of the candidate files exists on disk.
     return control;
    }
   }

   static Control getControl(string path)
   {
    // ".htm" files are read from disk and emitted as literal markup; any other path goes through
    // LoadControl of the _tmpUserControl field.
    if (path.EndsWith(".htm", StringComparison.InvariantCultureIgnoreCase))
    {
     return new LiteralControl(File.ReadAllText(HostingEnvironment.MapPath(path)));
    }
    return _tmpUserControl.LoadControl(path);
   }

   /// <summary>
   /// Supports actions of the form "A|B", where A contains the previous-action placeholder. With a
   /// last action on the ticket, the placeholder in A is replaced: "[$PreviousAction]|Home" with
   /// "Cart" gives "Cart". With no last action, the text after "|" is used, giving "Home". Without
   /// "|", Substring(0) leaves the action unchanged, placeholder included.
   /// </summary>
   public static string BuildUrl(string action)
   {
    if (!string.IsNullOrEmpty(action) && action.IndexOf("[$PreviousAction]", StringComparison.InvariantCultureIgnoreCase) > -1)
    {
     string lastAction = PortalController.GetTicket().Items["LastQIShopAction"] as string;
     int separatorIndex = action.IndexOf("|", StringComparison.Ordinal);
     if (string.IsNullOrEmpty(lastAction))
     {
      action = action.Substring(separatorIndex + 1);
     }
     else
     {
      if(separatorIndex > -1) action = action.Substring(0, separatorIndex);
      action = action.Replace("[$PreviousAction]", lastAction);
     }
    }

    NavigationItem item = GetItem(action);
    string url = BuildUrl(item);
    // When the item produces no URL, the action is treated as a function name. Only AspxPage
    // functions get a URL: "~/" plus the function's web name, with ".aspx" appended unless short
    // URLs are enabled. Any other case returns null.
    if (url == null)
    {
     //default behavior => funkce je aspx stranka
     IQIFunction function = Functions.GetFunction(action);
     if (function != null && function.FunctionType == FunctionType.AspxPage)
     {
      url = Settings.UseShortUrls ? "~/" + TELVINIA.Web.Utils.CreateWebName(function.Name, "default") :
                      "~/" + TELVINIA.Web.Utils.CreateWebName(function.Name, "default") + ".aspx";
     }
    }
    return url;
   }

   public static string BuildUrl(NavigationItem item)
   {
    // The URL is built from the item first, then passed with the item's action through
    // checkForUrlVariable.
    string url = buildUrlInternal(item);
    url = checkForUrlVariable(item.Action, url);
    return url;
   }
  }
  /// <summary>
  /// The overloads that reach the log provider catch every exception it throws, and a missing
  /// provider makes them a no-op.
  /// </summary>
  public class Logging
  {
   /// <summary>
   /// Get builtin FENDANIA.ShopSystem log provider.
   /// </summary>
   /// <returns></returns>
   public static ILogProvider GetLogProvider()
   {
    //we have to use service interface, because PortalController type in the TELVINIA.Utils (lower) assembly refers to version in the same namespace FENDANIA.Portal.PortalController!
    return GetService<ILogProvider>();
   }

   /// <summary>
   /// TryParse leaves 0 for a missing, non-numeric or out-of-range value. For example, "3" gives
   /// (LogLevel)3, while "300" and "" give level 0.
   /// </summary>
   public static LogLevel LogLevel
   {
    get
    {
     string valText = Configuration.GetConfigurationValue(null, "LogDetailLevel");
     byte val;
     byte.TryParse(valText, out val);
     return (LogLevel)val;
    }
   }

   /// <summary>
   /// Pomocná metoda pro logování záznamu do databáze
   /// </summary>
   /// <param name="functionName">Jméno funkce, ze které se logování zavolalo.</param>
   /// <param name="message">Text zprávy</param>
   public static void LogItem(LogItemTypes type, string functionName, string correlationID, string message)
   {
    LogItem(type, functionName, correlationID, message, null);
   }

   public static void LogItem(LogItemTypes type, string functionName, string correlationID, string message, string stackTrace)
   {
    // On a system thread, login and session stay null instead of reading the current user.
    string login = null, sessionID = null;
    if (!IsSystemThread)
    {
      login = User.CurrentUser?.Login;
      sessionID = User.GetSessionId();
    }
    LogItem(type, login, sessionID, functionName, correlationID, message, stackTrace);
   }

   public static void LogItem(LogItemTypes type, string login, string sessionID, string functionName, string correlationID, string message, string stackTrace)
   {
    try
    {
       GetLogProvider()?.LogItem(type, login, sessionID, functionName, correlationID, message, stackTrace);
    }
    catch (Exception) { }
   }

   public static void LogItem(ILogItem logItem)
   {
    try
    {
       GetLogProvider()?.LogItem(logItem);
    }
    catch (Exception) { }
   }

   public static void LogItem(IQILogItem logItem)
   {
    try
    {
       GetLogProvider()?.LogItem(logItem);
    }
    catch (Exception) { }
   }

   /// <summary>
   /// Pomocná metoda pro logování výjimky
   /// </summary>
   /// <param name="functionName">Jméno funkce, ze které se logování zavolalo.</param>
   /// <param name="ex">Zalogovaná výjimka</param>
   public static void LogException(Exception ex, string login = null, string sessionID = null, string functionName = null, string correlationID = null)
   {
    LogException(LogItemTypes.Error, ex, login, sessionID, functionName, correlationID);
   }

   public static void LogException(Exception ex, string functionName, string correlationID)
   {
    LogException(LogItemTypes.Error, ex, functionName, correlationID);
   }

   public static void LogException(LogItemTypes logItemType, Exception ex, string functionName, string correlationID)
   {
    string login = null, sessionID = null;
    if (!IsSystemThread)
    {
     login = User.CurrentUser?.Login;
     sessionID = User.GetSessionId();
    }
    LogException(logItemType, ex, login, sessionID, functionName, correlationID);
   }

   /// <summary>
   /// SetException runs for every Error before any filter, so it is called even when logging is
   /// then skipped. After that, the method returns without logging for bots, during shutdown or
   /// disposal, for null, for thread-abort chains, and for access-rights exceptions unless enabled
   /// in configuration. The outer exception is logged with a request header. Each inner exception
   /// becomes a separate entry without a header, through the overload that reads the current user
   /// again.
   /// </summary>
   public static void LogException(LogItemTypes logItemType, Exception ex, string login, string sessionID, string functionName, string correlationID)
   {
    if (TELVINIA.Web.Utils.IsCrawlByBot()) return;

    if (logItemType == LogItemTypes.Error) SetException(ex); 
    if (QIPortalController.Instance.IsShuttingDown || QIPortalController.Instance.Status == PortalStatus.Stopping || PortalController.IsDisposing || ex == null || isThreadAbortException(ex)) return;

    // pokud uzivatel coby nepiha neni logovana vyjimka, neni duvod pro logovani vyjimky
    if (ex is PortalController.Functions.AccessRightsException && !TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LogAccessRightsException"))) return;
    // XmlSerializer probes for pre-generated ".XmlSerializers" assemblies and raises this
    // FileNotFoundException routinely, so it is not logged.
    if (ex is FileNotFoundException && ex.Message.IndexOf(".XmlSerializers", StringComparison.InvariantCultureIgnoreCase) > -1) return;

    try
    {
     string detail = getExceptionMessageInternal(ex, false, true);
     LogItem(logItemType, login, sessionID, functionName, correlationID, detail, ex.StackTrace);
     //próba zalogování inner exception
     Exception innerEx = ex.InnerException;
     int idx = 0;
     while (innerEx != null)
     {
      LogItem(logItemType, functionName, correlationID, getExceptionMessageInternal(innerEx, false, false), innerEx.StackTrace);
      //postup na další inner exception
      innerEx = innerEx.InnerException;
      idx++;
     }
    }
    catch (Exception log_ex)
    {
     string msg = log_ex.Message;
    }
   }

   /// <summary>
   /// True if any link in the inner-exception chain is a ThreadAbortException, which ASP.NET raises
   /// from Response.End and Redirect.
   /// </summary>
   static bool isThreadAbortException(Exception ex)
   {
    for (Exception e = ex; e != null; e = e.InnerException)
    {
     if (e is System.Threading.ThreadAbortException) return true;
    }
    return false;
   }

   /// <summary>
   /// Zjišťuje zprávy všech výjimek ve stromové struktuře
   /// </summary>
   /// <param name="ex"></param>
   /// <returns></returns>
   public static string GetExceptionMessage(Exception ex, bool recursive, bool includeStackTrace)
   {
    string ret = getExceptionMessageInternal(ex, includeStackTrace, true);

    if (!recursive)
    {
     return ret;
    }

    //vyslovene tyhle chyby se odebiraji, pac to jsou jenom obalovace
    while (ex is System.Reflection.TargetInvocationException) ex = ex.InnerException;

    //hledáme vnitřní exceptions
    Exception inner = ex.InnerException;
    while (inner != null)
    {
     ret += "\r\n\r\nInner exception:\r\n" + getExceptionMessageInternal(inner, includeStackTrace, false);
     inner = inner.InnerException;
    }
    return ret;
   }

   public static string GetExceptionMessage(Exception ex)
   {
    return getExceptionMessageInternal(ex, false, false);
   }

   public static string GetExceptionMessage(Exception ex, bool includeStackTrace)
   {
    return getExceptionMessageInternal(ex, includeStackTrace, false);
   }


   /// <summary>
   /// Builds the header with request details, URL, client, user and portal status, then unwraps
   /// TargetInvocationException wrappers. It appends a 50-dash separator and the message, then
   /// detail for the first matching exception type, and optionally the stack trace. Failures while
   /// building the header are swallowed, so a broken request still yields the message.
   /// </summary>
   static string getExceptionMessageInternal(Exception ex, bool includeStackTrace, bool includeHeader)
   {
    if (ex == null) return null;

    StringBuilder ret = new StringBuilder();

    if (includeHeader)
    {
     HttpRequest request = null;
     if (HttpCallContext.Current != null) request = HttpCallContext.Current.Request;
     IUser user = GetUser();
     try
     {
      if (request != null)
      {
       string userAgent = "";
       try
       {
        userAgent = request.UserAgent;
       }
       catch (Exception) { }
       ret.Append(
        "Exception: " + ex.GetType().ToString() +
        "\nVersion: " + PortalController.Settings.PortalVersion +
        "\nURL: " + request.RawUrl +
        "\nMethod: " + request.HttpMethod +
        "\nClient: " + request.UserHostAddress +
        "\nBrowser: " + userAgent +
        "\nUser: " + (user != null ? user.Login : "null") +
        "\nStatus: " + QIPortalController.Instance.Status.ToString() +
        "\nIs disposing: " + PortalController.IsDisposing.ToString() + "\n"
       );
       // A POST body is appended in full as text. When files were uploaded, only their names are
       // listed.
       if ("post".Equals(request.HttpMethod, StringComparison.InvariantCultureIgnoreCase) && request.InputStream != null && request.InputStream.Length > 0)
       {
        if (request.Files.Count == 0)
        {
         using (StreamReader reader = new StreamReader(request.InputStream))
         {
          ret.Append("Post data: " + reader.ReadToEnd() + "\n");
         }
        }
        else
        {
         string files = null;
         for (int i = 0; i < request.Files.Count; i++)
         {
          HttpPostedFile file = request.Files[i];
          // files starts as null, and concatenation treats null as empty, so a set of only null
          // entries prints "Posted files: " with no names.
          if (file != null) files += file.FileName + "\n";
         }
         ret.Append("Posted files: " + files + "\n");
        }
       }
      }
     }
     catch { }
    }

    //vyslovene tyhle chyby se odebiraji, pac to jsou jenom obalovace
    while (ex is System.Reflection.TargetInvocationException)
    {
     if (includeStackTrace)
     {
      // The {0} placeholder appears twice, so dashes come both before and after the "Stack Trace:"
      // label, followed by the wrapper's own trace.
      ret.AppendFormat("\r\nTargetInvocationException\r\n{0}\r\nStack Trace:\r\n{0}\r\n{1}\r\n\r\n",
       new string('-', 50), ex.StackTrace);
     }
     ex = ex.InnerException;
    }

    // A wrapper with no inner exception yields null, which discards any header already built.
    if (ex == null) return null;

    ret.Append(new string('-', 50) + "\r\n" + ex.Message);

    try
    {
     PortalController.Functions.AccessRightsException accessEx = ex as PortalController.Functions.AccessRightsException;
     System.Data.SqlClient.SqlException sqlEx = ex as System.Data.SqlClient.SqlException;
     EntitySaveException entitySaveEx = ex as EntitySaveException;
     SqlQueryException sqlQueryEx = ex as SqlQueryException;
     IOException ioEx = ex as IOException;
     CommandException exCommand = ex as CommandException;
     var xmlEx = ex as System.Xml.XmlException;
     var aggregateException = ex as AggregateException;
     // Only the first matching branch adds detail. The surrounding try lets the message and stack
     // trace still appear if building the detail fails.
     if (accessEx != null)
     {
      string login = "*null user*";
      IUser iu = PortalController.User.CurrentUser;
      if (iu != null) login = iu.Login;
      ret.AppendFormat("User \"{0}\" has no access to function \"{1}\".", login, accessEx.Function);
     }
     else if (sqlEx != null)
     {
      ret.Append("\n");
      for (int idx = 0; idx < sqlEx.Errors.Count; idx++)
      {
       System.Data.SqlClient.SqlError sqlErr = sqlEx.Errors[idx];
       ret.Append(new string('-', 50) + "\r\n" +
        "SQL Error " + idx.ToString() + ": \r\n" +
        "\t Message: " + sqlErr.Message + "\r\n" +
        "\t Class: " + sqlErr.Class.ToString() + "\r\n" +
        "\t Number: " + sqlErr.Number.ToString() + "\r\n" +
        "\t State: " + sqlErr.State.ToString() + "\r\n" +
        "\t Source: " + sqlErr.Source + "\r\n" +
        "\t Procedure: " + sqlErr.Procedure + "\r\n");
      }
     }
     else if (entitySaveEx != null)
     {
      IEntity entity = entitySaveEx.Entity;
      if (entity != null)
      {
       ret.Append("\r\nSQL Query: \r\n");
       ret.Append(entitySaveEx.SqlQuery ?? String.Empty);
       ret.Append("\r\n");
       ret.Append(new string('-', 50));
       ret.Append("\nEntity save exception: \r\n");
       ret.Append("\t Entity type: ");
       ret.Append(entity.GetType().ToString());
       ret.Append("\r\n");

       IQIObjectBase entitySrc = entitySaveEx.Entity as IQIObjectBase;
       if (entitySrc != null)
       {
        ret.AppendFormat("\t IC: {0}\r\n\t U: {1}\r\n", entitySrc.IC, entitySrc.U);
       }
       if (entity.State == EntityState.New && entity["System.ImportElement"] != null)
       {
        ret.AppendFormat("\t XML import element: {0}\r\n", entity["System.ImportElement"]);
       }
      }
     }
     else if (sqlQueryEx != null)
     {
      ret.AppendFormat("\r\nSQL Query: \r\n{0}\r\n", sqlQueryEx.SqlQuery ?? String.Empty);
      // A nested SqlException adds its message and type detail, without header or stack trace.
      if (sqlQueryEx.InnerException is System.Data.SqlClient.SqlException) ret.Append(GetExceptionMessage(sqlQueryEx.InnerException));
     }
     else if (ioEx != null)
     {
      ret.AppendFormat("HResult: {0}\r\n", Marshal.GetHRForException(ioEx).ToString(CultureInfo.InvariantCulture));
     }
     else if (exCommand != null)
     {
      // Reads the inner exception's message; if there is no inner exception, the throw is caught
      // below and no command detail is added.
      ret.AppendFormat("{0} : {1}", ex.InnerException.Message, (ex as CommandException).SrcLineText);
     }
     else if (xmlEx != null)
     {
      ret.AppendFormat("Line number: {0}\nLine Position: {1}\nMessage: {2}", xmlEx.LineNumber, xmlEx.LinePosition, ex.Message);
     }
     else if (aggregateException != null)
     {
      string tmpMsg = string.Empty;
      // The predicate returns true for every inner exception, so Handle does not rethrow, and each
      // one is formatted with its stack trace.
      aggregateException.Handle((aex) =>
      {
       tmpMsg += getExceptionMessageInternal(aex, true, false);
       return true;
      });
      ret.Append(tmpMsg);
     }
    }
    catch (Exception) { }

    if (includeStackTrace)
     ret.AppendFormat("\r\nStack Trace:\r\n{0}\r\n{1}", new string('-', 15), ex.StackTrace);

    return ret.ToString();
   }
  }
  public partial class Globalization
  {
    /// <summary>
    /// Both caches are shared, process-wide plain dictionaries, and the writes below happen under
    /// _syncObject. _uiTextCache holds enum labels keyed "UIEnum_lang_id_[redef_]value", and
    /// default redefinition ids keyed "UIEnumRedef_lang_id".
    /// </summary>
    static readonly IDictionary<string, string> _uiTextCache = new Dictionary<string, string>();
    static readonly IDictionary<string, bool> _uiEnumFlagsCache = new Dictionary<string, bool>();

    /// <summary>
    /// Returns null for an empty id or when no IUIText factory is registered. With no redefinition,
    /// the query accepts default-redefinition rows or plain rows; "None" accepts only plain rows;
    /// any other value must match exactly. If no entity matches, configuration supplies the text,
    /// wrapped in a new QIUIText. Nothing here is cached.
    /// </summary>
    public static IUIText GetUIText(string textID, string redefinitionID)
    {
      if (string.IsNullOrEmpty(textID)) return null;
      // no texts before the entities are registered (the controller's static fields read one at type load)
      if (EntityHelper.GetEntityFactory(typeof(IUIText)) is IEntityFactory factory) EntityHelper.DisposeEntityFactory(factory);
      else return null;
      string langID = CurrentLanguageICU;
      string orderBy = null;
      Condition cond = new SqlEntityCondition("PortalID", textID, ComparsionOperator.Equals);
      if (string.IsNullOrEmpty(redefinitionID))
      {
        Condition orCond = new SqlEntityCondition("RedefinitionID", null, ComparsionOperator.IsNull).Or("RedefinitionID", "None", ComparsionOperator.Equals);
        Condition subCond = new SqlEntityCondition("DefaultRedefinition", 1, ComparsionOperator.Equals)
                                .Or(orCond.And("DefaultRedefinition", null, ComparsionOperator.IsNull));
        cond = cond.And(subCond);
        // Rows with DefaultRedefinition 1 sort before null ones (coalesced to 0), so texts[0] is
        // the default redefinition when one exists.
        orderBy = "coalesce([DefaultRedefinition], 0) desc";
      }
      else if ("None".Equals(redefinitionID, StringComparison.InvariantCultureIgnoreCase))
      {
        Condition subCond = new SqlEntityCondition("RedefinitionID", null, ComparsionOperator.IsNull)
                                .Or("RedefinitionID", "None", ComparsionOperator.Equals);
        cond = cond.And(subCond);
      }
      else
      {
        cond = cond.And("RedefinitionID", redefinitionID, ComparsionOperator.Equals);
      }
      if (!string.IsNullOrEmpty(langID)) cond = cond.And("LangID", langID, ComparsionOperator.Equals);
      SelectQueryArgs args = new SelectQueryArgs();
      args.Where = cond;
      if (!string.IsNullOrEmpty(orderBy)) args.AddOrderBy(new LiteralSelectColumn(orderBy));
      IUIText[] texts = EntityHelper.GetEntities<IUIText>(args);
      if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(texts))
      {
        // check builtin redefinitions
        string configTxt = null;
        // For example, text id "Title" with redefinition "Short" tries the key "Title.Short"
        // first, then "Title".
        if (!string.IsNullOrEmpty(redefinitionID))
          configTxt = PortalController.Configuration.GetConfigurationValue("UITexts", textID + "." + redefinitionID);
        if (string.IsNullOrEmpty(configTxt))
          configTxt = PortalController.Configuration.GetConfigurationValue("UITexts", textID);
        if (!string.IsNullOrEmpty(configTxt))
        {
          QIUIText qiText = new QIUIText();
          qiText["Text"] = configTxt;
          return qiText;
        }
        else
          return null;
      }
      else return texts[0];
    }

    /// <summary>
    /// Counts rows in the current language that have enum texts and no redefinition, and caches the
    /// yes/no answer under "lang_id". With no language set, the key becomes "_id".
    /// </summary>
    public static bool HasEnumTexts(string uiTextId)
    {
      string langID = CurrentLanguageICU;
      string uiCacheID = string.Format("{0}_{1}", langID, uiTextId);
      bool hasEnumTexts;
      if (_uiEnumFlagsCache.TryGetValue(uiCacheID, out hasEnumTexts))
      {
        return hasEnumTexts;
      }
      Condition cond = new SqlEntityCondition("PortalID", uiTextId, ComparsionOperator.Equals);
      if (!string.IsNullOrEmpty(langID))
        cond = cond.And("LangID", langID, ComparsionOperator.Equals);
      cond = cond.And("EnumTexts", null, ComparsionOperator.IsNotNull);
      cond = cond.And("RedefinitionID", null, ComparsionOperator.IsNull);
      int cnt = EntityHelper.GetEntitiesCount<IUIText>(cond);
      lock (_syncObject)
      {
        // The first stored answer for a key is kept; ClearCachedTexts is the only way to refresh
        // it.
        if (!_uiEnumFlagsCache.ContainsKey(uiCacheID)) _uiEnumFlagsCache.Add(uiCacheID, cnt > 0);
      }
      return cnt > 0;
    }
    /// <summary>
    /// Vraci uiTextId v aktualni rece s cislem enumId
    /// </summary>
    /// <param name="uiTextId">Portal ID</param>
    /// <param name="enumId">enumID</param>
    /// <returns></returns>
    public static string GetEnumText(string uiTextId, int enumId)
    {
     return getEnumText(uiTextId, null, false, enumId);
    }

    /// <summary>
    /// Vraci uiTextId v aktualni rece s cislem enumId
    /// </summary>
    /// <param name="uiTextId">Portal ID</param>
    /// <param name="redefinitionID">redifinice</param>
    /// <param name="enumId">enumID</param>
    /// <returns></returns>
    public static string GetEnumText(string uiTextId, string redefinitionID, int enumId)
    {
      return getEnumText(uiTextId, redefinitionID, false, enumId);
    }

    /// <summary>
    /// Vraci uiTextId v aktualni rece s cislem enumId
    /// </summary>
    /// <param name="uiTextId">Portal ID</param>
    /// <param name="enumId">enumID</param>
    /// <returns></returns>
    public static string GetEnumText(string uiTextId, object enumId)
    {
     // A numeric string is parsed, other numeric types are converted through TypeConverter, and a
     // bool becomes 1 or 0. For example, "5" gives 5 and true gives 1. A value that is still not
     // an int makes the final unboxing cast throw InvalidCastException.
     object eid = enumId;

     if (eid is string)
     {
      int i;
      if (int.TryParse(eid as string, out i)) eid = i;
     }

     if (Tools.IsNumeric(eid))
     {
      eid = TypeConverter.ChangeType(eid, typeof(int));
     }

     if (eid is bool)
     {
      eid = (bool)eid ? 1 : 0;
     }

     return getEnumText(uiTextId, null, false, (int)eid);
    }

    /// <summary>
    /// The id is lower-cased, so a null id throws. "Number" returns the value as digits, and "None"
    /// means no redefinition. The default flag swaps in "$Default$" for the cache key and filters
    /// the query on DefaultRedefinition. Results come from the cache when present; otherwise the
    /// first matching entity is read. If no entity matches, the empty result is not cached, so the
    /// next call queries again.
    /// </summary>
    static string getEnumText(string uiTextID, string redefinitionID, bool defaultRedefinition, int enumId)
    {
     uiTextID = uiTextID.ToLower();
     string langID = CurrentLanguageICU;
     if (defaultRedefinition) redefinitionID = "$Default$";
     if ("Number".Equals(redefinitionID, StringComparison.InvariantCultureIgnoreCase))
     {
      return enumId.ToString();
     }
     if ("None".Equals(redefinitionID, StringComparison.InvariantCultureIgnoreCase))
     {
      redefinitionID = null;
      defaultRedefinition = false;
     }
     string cacheID;
     if (redefinitionID == null)
     {
      cacheID = string.Format("UIEnum_{0}_{1}_{2}", langID, uiTextID, enumId);
     }
     else
     {
      cacheID = string.Format("UIEnum_{0}_{1}_{2}_{3}", langID, uiTextID, redefinitionID, enumId);
     }
     string resTxt;
     if (_uiTextCache.TryGetValue(cacheID, out resTxt))
     {
      return resTxt;
     }
     resTxt = string.Empty;
     Condition cond = new SqlEntityCondition("PortalID", uiTextID, ComparsionOperator.Equals);
     if (!string.IsNullOrEmpty(langID))
      cond = cond.And("LangID", langID, ComparsionOperator.Equals);
     if (defaultRedefinition)
     {
      cond = cond.And("DefaultRedefinition", true, ComparsionOperator.Equals);
     }
     else
     {
      if (!string.IsNullOrEmpty(redefinitionID))
      {
       cond = cond.And("RedefinitionID", redefinitionID, ComparsionOperator.Equals);
      }
      else
      {
       cond = cond.And("RedefinitionID", null, ComparsionOperator.IsNull);
      }
     }
     IUIText[] texts = EntityHelper.GetEntities<IUIText>(cond);
     if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(texts)) return resTxt;
     var qiUIText = texts[0] as IQIUIText;
     if (qiUIText == null) return resTxt;
     lock (_syncObject)
     {
      IQIUIText txt = texts[0] as IQIUIText;
      int[] vals = txt.EnumValues;
      if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(vals))
      {
       // A ValueSet with value 0 selects no flags, so its text stays empty and that empty string
       // is cached below.
       if (qiUIText.DataType == QIDataType.ValueSet && enumId == 0)
       {
       }
       else
       {
        string[] enumTexts = txt.EnumTexts;
        for (int i = 0; i < vals.Length; i++)
        {
         // When there are fewer texts than values, the extra values are ignored.
         if (i >= enumTexts.Length) break;
         if (qiUIText.DataType == QIDataType.ValueSet)
         {
          // ValueSet values are bit positions. For example, values [0,2] with texts ["A","C"] and
          // enumId 5 (binary 101) give "A, C".
          int val = (1 << vals[i]);
          if ((enumId & val) == val)
          {
           if (string.IsNullOrEmpty(resTxt)) resTxt = enumTexts[i];
           else resTxt += ", " + enumTexts[i];
          }
         }
         else
         {
          if (redefinitionID == null)
          {
           cacheID = string.Format("UIEnum_{0}_{1}_{2}", langID, uiTextID, vals[i]);
          }
          else
          {
           cacheID = string.Format("UIEnum_{0}_{1}_{2}_{3}", langID, uiTextID, redefinitionID, vals[i]);
          }
          // For plain enums, every value's text from the row is cached, so one query serves later
          // lookups of any value. An enumId that matches no value returns empty and is not cached.
          if (!_uiTextCache.ContainsKey(cacheID))
          {
           _uiTextCache.Add(cacheID, enumTexts[i]);
          }
          if (vals[i] == enumId)
          {
           resTxt = enumTexts[i];
          }
         }
        }
       }
       // Only the combined text for this exact flag combination is cached.
       if (qiUIText.DataType == QIDataType.ValueSet)
       {
        if (redefinitionID == null)
        {
         cacheID = string.Format("UIEnum_{0}_{1}_{2}", langID, uiTextID, enumId);
        }
        else
        {
         cacheID = string.Format("UIEnum_{0}_{1}_{2}_{3}", langID, uiTextID, redefinitionID, enumId);
        }
        if (!_uiTextCache.ContainsKey(cacheID))
        {
         _uiTextCache.Add(cacheID, resTxt);
        }
       }
      }
     }
     return resTxt;
    }

    /// <summary>
    /// Returns the RedefinitionID of the first default-redefinition row in the current language,
    /// caching it under an "UIEnumRedef_" key. When no such row exists, it returns the empty string
    /// and caches nothing.
    /// </summary>
    public static string GetDefaultTextRedefinitionID(string uiTextID)
    {
     string resTxt;
     string langID = CurrentLanguageICU;
     string cacheID = string.Format("UIEnumRedef_{0}_{1}", langID, uiTextID);
     if (_uiTextCache.TryGetValue(cacheID, out resTxt))
     {
      return resTxt;
     }
     resTxt = string.Empty;
     Condition cond = new SqlEntityCondition("PortalID", uiTextID, ComparsionOperator.Equals);
     if (!string.IsNullOrEmpty(langID))
      cond = cond.And("LangID", langID, ComparsionOperator.Equals);
     cond = cond.And("DefaultRedefinition", true, ComparsionOperator.Equals);
     IUIText[] texts = EntityHelper.GetEntities<IUIText>(cond);
     if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(texts)) return resTxt;
     var qiUIText = texts[0] as IQIUIText;
     if (qiUIText == null) return resTxt;
     lock (_syncObject)
     {
      IQIUIText txt = texts[0] as IQIUIText;
      resTxt = txt.RedefinitionID;
      if (!_uiTextCache.ContainsKey(cacheID))
       _uiTextCache.Add(cacheID, resTxt);
     }
     return resTxt;
    }

    public static string GetRedefinedEnumText(string uiTextID, string redefinitionID, object enumId)
    {
     // Same conversion as GetEnumText(string, object): numeric strings parse, numbers convert,
     // bools map to 1 or 0, and anything else makes the final cast throw.
     object eid = enumId;

     if (eid is string)
     {
      int i;
      if (int.TryParse(eid as string, out i)) eid = i;
     }

     if (Tools.IsNumeric(eid))
     {
      eid = TypeConverter.ChangeType(eid, typeof(int));
     }

     if (eid is bool)
     {
      eid = (bool)eid ? 1 : 0;
     }

     return GetRedefinedEnumText(uiTextID, redefinitionID, (int)eid);
    }

    public static string GetRedefinedEnumText(string uiTextID, string redefinitionID, int enumId)
    {
      // An empty redefinition here selects the default redefinition, whereas GetEnumText without
      // one selects rows that have no redefinition.
      return getEnumText(uiTextID, redefinitionID, string.IsNullOrEmpty(redefinitionID), enumId);
    }

    public static void ClearCachedTexts()
    {
     // Only the two text caches are emptied; the navigation map built by init is unaffected.
     _uiTextCache.Clear();
     _uiEnumFlagsCache.Clear();
    }
  }
 }
}
