/*
 * Base page for the portal that handles input validation, logout through the query string, page
 * metadata such as keywords, generator, description and title, script and stylesheet injection
 * into the head, scroll restoration, and error handling. Keywords collected through AddKeyword and
 * AddKeywords are only trimmed and joined into Keywords in OnLoadComplete, so they must be added
 * before that stage. Page_Error either redirects a DisplayableException to a module landing page
 * or logs the error and writes a message. processException is for derived pages and shows a module
 * error inside the skin's ContentPane. The title prefix, suffix and default title are read from
 * configuration once and kept in static fields shared by all pages in the process.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace FENDANIA.Portal
{
  public class QIPageBase : Page, ISEODataAware
  {
    /// <summary>
    /// ID of top CSS container element
    /// </summary>
    public static readonly string CssContainerName = "cssContainer";

    /// <summary>
    /// ID of self referencing javascript container
    /// </summary>
    public static readonly string SelfReferenceContainerName = "selfReferenceContainer";

    /// <summary>
    /// Loaded together on the first SetPageTitle call while _titlePrefix is null, then shared by
    /// every page instance.
    /// </summary>
    private static string _titlePrefix = null;
    private static string _titleSuffix = null;
    private static string _defaultTitle = null;


    public string Keywords { get; set; }
    public string Generator { get; set; }
    public string Description { get; private set; }
    public string Copyright { get; set; }

    /// <summary>
    /// Stays null until a keyword is added; OnLoadComplete skips the keyword merge while it is
    /// null.
    /// </summary>
    private List<string> _keywords = null;

    private string _docType = null;

    /// <summary>
    /// Subscribed in the constructor so every derived page gets the handler without wiring it
    /// itself.
    /// </summary>
    public QIPageBase()
    {
      Error += new EventHandler(Page_Error);
    }

    public string DocType
    {
      get
      {
        if (string.IsNullOrEmpty(_docType)) return PortalController.WebPage.GetDocumentType();
        else
          return _docType;
      }
    }

    //this method called in Page_Init method
    protected override void OnInit(EventArgs e)
    {
      // Request.ValidateInput turns on request validation for form, query string and cookie values
      // as they are read, but only for action items that ask for it.
      if (PortalController.Navigation.GetCurrentActionItem().ValidateInput)
      {
        Request.ValidateInput();
      }

      // A request with QIShopAction=Logout is handled before base.OnInit, so the redirect happens
      // before child controls initialize.
      if ("Logout".Equals(HttpCallContext.Current.Request["QIShopAction"]))
      {
        doLogout();
      }

      base.OnInit(e);
    }

    protected override void OnLoadComplete(EventArgs e)
    {
      if (_keywords != null)
      {
        // int.Parse throws if the setting is not numeric; zero or negative falls back to 1000.
        // Example: 1200 keywords with a limit of 1000 gives RemoveRange(1000, 200), keeping the
        // first 1000, which is why priority keywords are inserted at the front.
        int maxCount = int.Parse(PortalController.Configuration.GetConfigurationValue("eShop", "MaxPageKeywords", "1000"));

        if (maxCount <= 0) maxCount = 1000;

        if (_keywords.Count > maxCount)
          _keywords.RemoveRange(maxCount, _keywords.Count - maxCount);

        // The joined list is appended directly to whatever Keywords text was already set.
        Keywords += string.Join(",", _keywords.ToArray());
      }

      // A preset generator keeps its value with a suffix: "MyGen " becomes "MyGen, QIPortal".
      if (Generator != null)
        Generator = Generator.Trim() + ", QIPortal";
      else
        Generator = "QIPortal";

      if (string.IsNullOrEmpty(Copyright))
        Copyright = "(C) Copyright 2007-2018 by Northwind Systems";

      base.OnLoadComplete(e);
    }

    protected override void OnPreRenderComplete(EventArgs e)
    {
      base.OnPreRenderComplete(e);

      // The typeof check keeps form submission working on pages where the portal script that
      // defines showSplash is not loaded.
      Page.ClientScript.RegisterOnSubmitStatement(typeof(QIPageBase), "splash", "\nif (typeof(QIPortalAPI.showSplash) != 'undefined') QIPortalAPI.showSplash();\n");
    }

    /// <summary>
    /// If the view state cannot be loaded, the client IP is recorded as bad, a redirect to the same
    /// raw URL is issued, and null is returned as the state.
    /// </summary>
    protected override object LoadPageStateFromPersistenceMedium()
    {
      object value;
      try
      {
        value = base.LoadPageStateFromPersistenceMedium();
      }
      catch (Exception)
      {
        //security warning - BadIP!
        PortalController.Internals.AddBadIP(Request.UserHostAddress);
        //redirect
        PortalController.Navigation.Redirect(Request.RawUrl, false);

        value = null;
      }

      return value;
    }

    /// <summary>
    /// Handles global Page_Error event fired when exception occurs without exception handling.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Page_Error(object sender, EventArgs e)
    {
      // Thread aborts from redirects, view state, request validation and SQL injection exceptions
      // return before ClearError, so ASP.NET's default handling still applies to them.
      Exception ex = Server.GetLastError();

      if (ex is System.Threading.ThreadAbortException || ex is System.Web.UI.ViewStateException || TELVINIA.Web.Utils.IsValidationException(ex) || ex is TELVINIA.Utils.Data.SqlInjectionException)
      {
        return;
      }

      // Clearing the error lets the redirect or the written message below replace the default
      // error page.
      Server.ClearError();

      var context = HttpCallContext.Current;

      if (context != null && ex is DisplayableException)
      {
        string url;

        // When the current module is unknown, the last one used picks the landing page: shop goes
        // to GoodsList, help desk to TicketList, anything else to Default.aspx. The URL-encoded
        // message is passed in _err.
        FunctionModule func = PortalController.Functions.GetCurrentFunctionModule();
        if (func == FunctionModule.Unknown) func = PortalController.Functions.GetLastFunctionModule();

        if (func == FunctionModule.QIShop)
          url = PortalController.Functions.GetFunctionUrl("GoodsList");
        else if (func == FunctionModule.QIHelpDesk)
          url = PortalController.Functions.GetFunctionUrl("TicketList");
        else
          url = "~/Default.aspx";

        PortalController.Navigation.Redirect(Page.ResolveUrl(url) + "?_err=" + HttpUtility.UrlEncode(ex.Message));
      }
      else
      {
        PortalController.Logging.LogException(ex);

        if (context != null && context.Request != null)
        {
          string errorMessage;

          // Full details appear when the request has ShowError, the DevelopmentPortal setting is
          // true, or the request is local; otherwise a localized generic text is shown. In
          // development mode the debugger is also launched.
          if (!string.IsNullOrEmpty(Request["ShowError"]) || Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "DevelopmentPortal")) || context.Request.IsLocal)
          {
            if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "DevelopmentPortal")))
              System.Diagnostics.Debugger.Launch();

            errorMessage = PortalController.Logging.GetExceptionMessage(ex, true, true);

            // The raw URL is HTML-encoded and newlines become <br> so the message renders as HTML.
            errorMessage = "<b>Error Has Been Caught in Page_Error event</b><hr><br><br><b>Error in: </b>" + HttpUtility.HtmlEncode(Request.RawUrl) + "<br><b>Error Message: </b>" + errorMessage.Replace("\n", "<br>");
          }
          else
          {
            errorMessage = PortalController.Globalization.GetText("Text.UnhandledException", "Unhandled exception, please contact your QIPortal provider.");
          }

          Response.Write(errorMessage);
        }
      }
    }

    /// <summary>
    /// Logs the exception under "PAGE" with a new Guid and then adds an error literal to the
    /// ContentPane of the skin control stored in Context.Items. A missing skin control or pane is
    /// created, and the container is attached to the form only when it has no parent yet. Any
    /// exception while building the message is swallowed so it does not replace the original error.
    /// </summary>
    protected virtual void processException(Exception ex)
    {
      if (ex is System.Threading.ThreadAbortException || ex is System.Web.UI.ViewStateException || TELVINIA.Web.Utils.IsValidationException(ex) || ex is TELVINIA.Utils.Data.SqlInjectionException)
        return;

      PortalController.Logging.LogException(ex, "PAGE", Guid.NewGuid().ToString());

      HttpContext context = HttpCallContext.Current;

      try
      {
        if (context != null && context.Request != null)
        {
          Control skinContainer = context.Items["System_SkinControl"] as Control;
          if (skinContainer == null) skinContainer = new Control();

          Control contentPane = TELVINIA.Web.Utils.FindControlByID(skinContainer, "ContentPane", true);
          if (contentPane == null)
          {
            contentPane = new Control();
            skinContainer.Controls.Add(contentPane);
          }

          string errorMessage;

          if (!string.IsNullOrEmpty(Request["ShowError"]) || Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "DevelopmentPortal")) || context.Request.IsLocal)
          {
            errorMessage = PortalController.Logging.GetExceptionMessage(ex);

            errorMessage = "<b>Module exception</b><hr><br><br><b>Error in: </b>" + HttpUtility.HtmlEncode(Request.RawUrl) + "<br><b>Error Message: </b>" + errorMessage.Replace("\n", "<br>") + "<br><b>Stack Trace:</b><br>" + ex.StackTrace.ToString().Replace("\n", "<br>");
          }
          else
          {
            errorMessage = PortalController.Globalization.GetText("Text.UnhandledException", "Unhandled exception, please contact your QIPortal provider.");
          }

          contentPane.Controls.Add(new LiteralControl(errorMessage));

          if (Page.Form != null && skinContainer.Parent == null)
          {
            Page.Form.Controls.Add(skinContainer);
          }
        }
      }
      catch (Exception)
      {
      }
    }

    //URL access
    private void doLogout()
    {
      // The user is logged out only when the "aft" anti-forgery token is valid; the redirects
      // below happen in either case.
      string af = Request["aft"];
      if (PortalController.User.ValidateAntiForgeryToken(af))
      {
        PortalController.Security.Logout(true, true);
      }

      // An unknown ReturnFunction name falls back to the default function, and a function that is
      // found ends the method with a redirect.
      if (!string.IsNullOrEmpty(Request["ReturnFunction"]))
      {
        IQIFunction function = PortalController.Functions.GetFunction(Request["ReturnFunction"]);
        if (function == null) function = PortalController.Functions.GetDefaultFunction();

        if (function != null)
        {
          string url = PortalController.Functions.GetFunctionUrl(function);
          PortalController.Navigation.Redirect(url);
          return;
        }
      }

      // returnurl is followed only if isLocalReturnUrl accepts it; otherwise a ticket whose Action
      // is "Login" goes to the application root and anything else goes to the default function.
      if (!isLocalReturnUrl(Request["returnurl"]))
      {
        if ("Login".Equals(PortalController.GetTicket().Items["Action"]))
        {
          PortalController.Navigation.Redirect(PortalController.Settings.ApplicationPath);
        }
        else
        {
          PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl(PortalController.Functions.GetDefaultFunction()));
        }
      }
      else
      {
        PortalController.Navigation.Redirect(Request["returnurl"]);
      }
    }

    /// <summary>
    /// Rejects empty values, protocol-relative "//" and backslash forms. Absolute URLs pass only
    /// for http or https on the same host as the current request, and every other string, such as
    /// "/shop/cart", is accepted as relative. Example: an absolute http URL naming another host
    /// returns false.
    /// </summary>
    private bool isLocalReturnUrl(string url)
    {
      if (string.IsNullOrEmpty(url)) return false;

      string value = url.Trim();
      if (value.Length == 0 || value.StartsWith("//") || value.StartsWith("/\\") || value.StartsWith("\\")) return false;

      Uri absolute;
      if (Uri.TryCreate(value, UriKind.Absolute, out absolute))
      {
        return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
          && string.Equals(absolute.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
      }

      return true;
    }

    #region Title
    public virtual void SetPageTitle(string title)
    {
      SetPageTitle(title, false);
    }
    
    /// <summary>
    /// Unless forced, a title that was already forced for this request through
    /// Context.Items["System.TitleSet"] is kept. A null title takes the default title, or the
    /// current Title when no default is set. The prefix and suffix are added only when they are
    /// missing: with prefix "Shop - " and no suffix, "Cart" becomes "Shop - Cart". Only forced
    /// calls set the flag.
    /// </summary>
    public virtual void SetPageTitle(string title, bool force)
    {
      if (!force)
      {
        Object titleSet = Context.Items["System.TitleSet"];
        if (titleSet != null)
        {
          if (titleSet is bool && (bool)titleSet)
            return;
        }
      }

      if (_titlePrefix == null)
      {
        _titlePrefix = PortalController.Configuration.GetConfigurationValue("Page", "TitlePrefix", "");
        _titleSuffix = PortalController.Configuration.GetConfigurationValue("Page", "TitleSuffix", "");
        _defaultTitle = PortalController.Configuration.GetConfigurationValue("Page", "DefaultTitle", "");
      }

      if (title == null)
      {
        if (_defaultTitle == "") title = this.Title;
        else title = _defaultTitle;
      }

      if (!string.IsNullOrEmpty(_titlePrefix))
      {
        if (title == null || !title.StartsWith(_titlePrefix))
          title = _titlePrefix + title;
      }

      if (!string.IsNullOrEmpty(_titleSuffix))
      {
        if (title == null || !title.EndsWith(_titleSuffix))
          title = title + _titleSuffix;
      }

      this.Title = title.Trim();

      if (force)
        Context.Items["System.TitleSet"] = true;
    }

    /// <summary>
    /// Uses the same rule as SetPageTitle with the "System.DescSet" flag: a forced description
    /// blocks later unforced ones for the rest of the request.
    /// </summary>
    public virtual void SetDescription(string description, bool force = false)
    {
      if (!force) {
        Object hasDesc = Context.Items["System.DescSet"];
        if (Tools.ToBool(hasDesc))
          return;
      }
      Description = description.Trim();


      if (force)
        Context.Items["System.DescSet"] = true;
    }
    #endregion

    /// <summary>
    /// Scripts go into "scriptContainer", or the page header if that is absent, and are
    /// deduplicated by the control ID "js-"+id. A URL containing ".sync" (any case) is never
    /// deferred, so "app.sync.js" loads without defer.
    /// </summary>
    public virtual void AddScriptInclude(string id, string url, bool defer = true)
    {
      Control scriptRoot = FindControl("scriptContainer");
      if (scriptRoot == null) scriptRoot = this.Header;

      Control jscontrol = scriptRoot.FindControl("js-" + id);
      if (jscontrol == null)
      {
        bool isSynchronized = url.IndexOf(".sync", StringComparison.InvariantCultureIgnoreCase) > -1;
        var prms = defer && !isSynchronized ? " defer" : "";

        var js = new LiteralControl("<script" + prms + " src=\"" + url + "\" type=\"text/javascript\"></script>\r\n");
        js.ID = "js-" + id;

        scriptRoot.Controls.Add(js);
      }
    }
    
    /// <summary>
    /// Stylesheets go into cssContainer or the header and are deduplicated by "css-"+id. With
    /// isFirst, the link is inserted before the first existing HtmlLink so it loads earlier; if
    /// there is none, insertAt ends equal to the control count and AddAt appends. A newline literal
    /// is always appended after the link.
    /// </summary>
    public virtual void AddStyleSheet(string id, string value, bool isFirst)
    {
      Control cssRoot = FindControl(QIPageBase.CssContainerName);
      if (cssRoot == null) cssRoot = this.Header;

      if (cssRoot != null)
      {
        Control cssControl = cssRoot.FindControl("css-" + id);
        if (cssControl == null)
        {
          var link = new HtmlLink();

          link.ID = "css-" + id;
          link.Attributes["rel"] = "stylesheet";
          link.Attributes["type"] = "text/css";
          link.Href = value;

          if (isFirst)
          {
            int insertAt = 0;
            for (; insertAt <= cssRoot.Controls.Count - 1; insertAt++)
            {
              if (cssRoot.Controls[insertAt] is HtmlLink)
              {
                //insert before firsts HtmlLink;
                break;
              }
            }

            AddLink(cssRoot, insertAt, link);
          }
          else
          {
            AddLink(cssRoot, -1, link);
          }

          cssRoot.Controls.Add(new LiteralControl("\r\n"));
        }
      }
    }

    public void AddStyleSheet(string id, string value)
    {
      AddStyleSheet(id, value, false);
    }

    /// <summary>
    /// An InsertAt of -1 means append to the end of cssRoot.Controls.
    /// </summary>
    protected void AddLink(Control cssRoot, int InsertAt, HtmlLink link)
    {
      if (InsertAt == -1)
      {
        cssRoot.Controls.Add(link);
      }
      else
      {
        cssRoot.Controls.AddAt(InsertAt, link);
      }
    }

    public void AddKeyword(string keyword)
    {
      AddKeyword(keyword, false);
    }

    /// <summary>
    /// The priority flag has no effect here; a keyword already in the list is skipped.
    /// </summary>
    public void AddKeyword(string keyword, bool priority)
    {
      if (_keywords == null)
        _keywords = new List<string>();

      if (!_keywords.Contains(keyword))
        _keywords.Add(keyword);
    }

    public void AddKeywords(IList<string> keywords)
    {
      AddKeywords(keywords, false);
    }

    /// <summary>
    /// Adds without deduplication; priority inserts at the front so these keywords survive the
    /// limit applied in OnLoadComplete.
    /// </summary>
    public void AddKeywords(IList<string> keywords, bool priority)
    {
      if (_keywords == null)
        _keywords = new List<string>();

      if (priority)
        _keywords.InsertRange(0, keywords);
      else
        _keywords.AddRange(keywords);
    }

    /// <summary>
    /// List.Remove drops only the first occurrence, so duplicates added through AddKeywords can
    /// remain.
    /// </summary>
    public void RemoveKeyword(string keyword)
    {
      if (_keywords == null) return;

      if (_keywords.Contains(keyword))
        _keywords.Remove(keyword);
    }

    /// <summary>
    /// A value in Context.Items["CurrentPagePos"] that is not an integer is logged as a warning and
    /// the client IP is recorded as bad.
    /// </summary>
    public void SetPageScrollPosition()
    {
      string pagePosString = Context.Items["CurrentPagePos"] as string;
      if (!string.IsNullOrEmpty(pagePosString))
      {
        int pagePos;
        if (int.TryParse(pagePosString, out pagePos))
        {
          SetPageScrollPosition(pagePos);
        }
        else
        {
          PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Warning, null, null, "Invalid current page position: " + pagePosString + ".\nIP address: " + Request.UserHostAddress, null);
          PortalController.Internals.AddBadIP(Request.UserHostAddress);
        }
      }
    }

    /// <summary>
    /// The position is sent to the client script QIPortalAPI.setScrollPosition when the document is
    /// ready, registered under the key "startup".
    /// </summary>
    public void SetPageScrollPosition(int pagePos)
    {
      string script = string.Format("QIPortalAPI.setScrollPosition({0}, true);\n", pagePos);
      PortalController.WebPage.RegisterDocReadyScript("startup", script);
    }
  }
}
