/*
 * Builds the main content area of a portal page. During init it works out the requested action or
 * function from the request, records it in the instance ticket, loads the matching control and
 * places it in contentPanel, with optional global and module header and footer templates around
 * it. Before that it may answer the request directly (version, memory info or an activation link)
 * or log in from an HTTP Basic header. It also stores itself and the page in the request's
 * Context.Items, which the static Instance property reads back. Load sets the title and label and,
 * for content-only requests, replaces the page output with contentPanel's rendered children.
 * PreRender hides skin panes that no module fills, using a pane list cached in static fields
 * shared by all requests, and Render reports the time from init to render.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Web.UI.WebControls;
using TELVINIA.Web;
using TELVINIA.Utils;
using System.Web.UI;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Web;
using System.Web;
using System.Web.Security;
using System.Security.Principal;
using System.IO;
using static FENDANIA.Portal.PortalController;
using System.Diagnostics;

// ReSharper disable once CheckNamespace
namespace FENDANIA.Portal.Controls {
    /// <summary>
    /// The main page class
    /// </summary>
    public class Main : QIModuleBase {
        /// <summary>
        /// The Main instance
        /// </summary>
        public static Main Instance { get { return TELVINIA.Utils.Web.HttpCallContext.Current?.Items["System.Main"] as Main; } }

        /// <summary>
        /// True when the request has a non-empty _contentOnly value; templates are then skipped,
        /// the script timeout is raised, and OnLoad sends only contentPanel's rendered children.
        /// </summary>
        private bool _contentOnly = false;
		/// <summary>
		/// Started in OnInit and stopped in Render to measure the time between them for the page
		/// debug info.
		/// </summary>
		private Stopwatch _sw;
        /// <summary>
        /// Text passed to SetLabel in OnLoad; set to the function's name in setFunctionPageData,
        /// and replaced by a QIUserControl's ControlName at the end of OnInit when that is not
        /// null.
        /// </summary>
        private string _controlName = null;

        /// <summary>
        /// Replaced by a new hidden field at the end of OnInit; client script fills it with the
        /// scroll position on submit, and OnLoad copies its posted value into
        /// Context.Items["CurrentPagePos"].
        /// </summary>
        protected HiddenField currentPagePos;
        /// <summary>
        /// Optional error label; when it is null, messages go to contentPanel, to this control, or
        /// to a literal added to Controls, depending on the caller.
        /// </summary>
        protected Label lbl_err;
        protected Panel contentPanel;

        #region Overriden Methods
        /// <summary>
        /// Obsluha pro event OnInit
        /// </summary>
        /// <param name="e">EventArgs</param>
        protected override void OnInit(EventArgs e)
        {
			// Nothing is built while the portal controller reports shutdown; OnLoad and
			// OnPreRender check the same flag.
			if (QIPortalController.Instance.IsShuttingDown) return;

			Diagnostics.CheckMemory();
			int i = 0;
            // Waits for the LoginInfo function to be loaded: each pass raises the
            // portal-initialized event and sleeps 100 ms; the second pass resets the functions
            // first, and the third pass logs an error and stops without sleeping, so the wait is
            // at most two passes and about 200 ms.
            while (Functions.GetFunction("LoginInfo") == null)
            {
                i++;
                if (i == 2) {
                    Functions.ResetFunctions();
                } else if (i == 3)
                {
                    Logging.LogItem(LogItemTypes.Error, "Main", null, "Cannot read functions.");
                    break;
                }
                PortalController.Events.Invoke<IPortalInitializedEvent>(new PortalInitializedEvent(this, null));
                System.Threading.Thread.Sleep(100);
            }

			Logging.LogItem(LogItemTypes.Trace, "Main.OnInit", null, "Begin");
			// Timing starts after the wait loop, so the figure written in Render leaves that wait
			// out.
			_sw = Stopwatch.StartNew();
			bool isError = false;
            // An _err value is shown HTML-encoded as an error, and isError then stops the content
            // control from loading and suppresses the 'not found' message.
            if (Request["_err"] != null) {
                isError = true;
                DisplayException(HttpUtility.HtmlEncode(Request["_err"]));
            }
            _contentOnly = !string.IsNullOrEmpty(Request["_contentOnly"]);
            // Content-only requests get a 600 second script timeout, which an explicit _timeout
            // value overrides.
            if (_contentOnly) {
                // 10 minutes
                Server.ScriptTimeout = 600;
            }
            string _timeout = Request["_timeout"];
            // The value goes through int.Parse, so a non-numeric _timeout throws here, before the
            // try block below.
            if (!string.IsNullOrEmpty(_timeout)) Server.ScriptTimeout = int.Parse(_timeout);
            if (Context != null) {
                // Lets Instance and other code handling this request reach the current Main
                // control and its page.
                Context.Items["System.Main"] = this;
                Context.Items["System.Page"] = this.Page;
            }
            // Runs before base.OnInit; a successful Basic login transfers the request to the same
            // path, and a failed one ends the response.
            checkForBasicAuthentication();
			base.OnInit(e);
			// check if page is in async callback
			bool isInAsyncPost = false;
			ScriptManager scm = Page.FindControl("ScriptManager") as ScriptManager;
			if (scm != null) {
				isInAsyncPost = scm.IsInAsyncPostBack;
				scm.AsyncPostBackError += (sender, errArgs) => {
					Exception t = errArgs.Exception;
				};
			}
			// On the login page no content control, hidden position field or init-completed event
			// is created.
			if (Navigation.IsOnLoginPage())
                return;

            string mem = Diagnostics.GetMemoryInfoString();
			Logging.LogItem(LogItemTypes.Trace, "Main.OnInit", null, "Memory: " + mem);
			// Each of these three request values makes the response hold a single value (portal
			// version, memory info, or an activation link for the login value) and ends it.
			if (!string.IsNullOrEmpty(Request["QIShopVersion"])) {
                Response.Write(Settings.PortalVersion);
                Response.End();
            }
			if (!string.IsNullOrEmpty(Request["ShowMem"])) {
				Response.Write(mem);
				Response.End();
			}
			if ("ConfirmRegLink".Equals(Request["QIShopAction"])) {
                string link = PortalController.User.CreateActivationLink(Request["login"]);
                Response.Clear();
                Response.Write(link);
                Response.End();
            }
			#region Process common exceptions not in list above

			// A pending DisplayableException found by its type name is shown and then cleared so
			// it is not shown again.
			Exception exc = GetException(typeof(DisplayableException).Name);
            if (exc != null) {
                DisplayException(exc as DisplayableException);

                ClearException(typeof(DisplayableException).Name);
            }
            Control cont = null;
            // When no current function is found, the action must match a navigation item;
            // otherwise the content panel is cleared and an 'is not valid' message shows the
            // HTML-encoded action.
            IQIFunction fnDef = Functions.GetCurrentFunction(false);
            if (fnDef == null) {
                string action = (Context.Request["QIShopAction"] ?? "").Trim();
                Navigation.NavigationItem navItem = Navigation.GetItem(action);
                if (navItem.IsEmpty) {
                    if ("Function".Equals(action)) {
                        // For FunctionIC=5 and FunctionU=1 the message names 'Function (5, 1)'.
                        action = string.Format("{0} ({1}, {2})", action, Context.Request["FunctionIC"], Context.Request["FunctionU"]);
                    }
                    contentPanel.Controls.Clear();
                    action = HttpUtility.HtmlEncode(action);
                    if (lbl_err != null) lbl_err.Text = "Action: "+action+" is not valid!";
					else Controls.Add(new LiteralControl("Action: " + action + " is not valid!"));
                    return;
                }
            }
            try
            {
                #region Setup of LastAction and Action
                string action = (Request["QIShopAction"] ?? "").Trim();
                Navigation.NavigationItem navItem = Navigation.GetItem(action);
                // Without a ticket no action history is kept and OnInit returns at once, so no
                // content, hidden field or init-completed event follows.
                if (Ticket == null) return;
                string newAction = action;
                // LastAction keeps the previous resolved action; LastQIShopAction changes only
                // when the raw QIShopAction differs from the stored one, so reloading the same
                // action keeps the older value.
                Ticket.Items["LastAction"] = Ticket.Items["Action"];
                if (!action.Equals(Ticket.Items["QIShopAction"]))
                {
                    Ticket.Items["LastQIShopAction"] = Ticket.Items["QIShopAction"];
                    Ticket.Items["QIShopAction"] = action;
                }
                // The resolved action is the navigation item's ActionName, or its Action when
                // ActionName is empty; an unknown action keeps its raw value.
                if (!navItem.IsEmpty) {
                    if (string.IsNullOrEmpty(navItem.ActionName)) newAction = navItem.Action;
                    else newAction = navItem.ActionName;
                }
                Ticket.Items["Action"] = newAction;

                // Double-checked creation of the per-ticket action list: the second read under
                // SyncRoot stops two concurrent requests from each storing a new list, and the
                // barrier keeps the list from being published before it is constructed.
                if (!(Ticket.Items["ActionList"] is List<KeyValuePair<string, string>> actionList))
                {
                    lock (Ticket.SyncRoot)
                    {
                        actionList = Ticket.Items["ActionList"] as List<KeyValuePair<string, string>>;
                        if (actionList == null)
                        {
                            actionList = new List<KeyValuePair<string, string>>();
                            System.Threading.Thread.MemoryBarrier();
                            Ticket.Items["ActionList"] = actionList;
                        }
                    }
                }

                // Use Request.RawUrl to get url with query string parameters including page number ('pnum')
                actionList.Add(new KeyValuePair<string, string>(newAction, HttpCallContext.Current.Request.RawUrl));

                // Marks function usage as belonging to the portal module before any function
                // content is loaded.
                Functions.SetFunctionModuleUsage(FunctionModule.QIPortal);
                // save the 'last' function module id, so if any 
                // processing fails, we can display proper error page
                if (fnDef != null && fnDef.FunctionModuleID.HasValue)
                {
                    Ticket.Items["System.LastFunctionModuleID"] = fnDef.FunctionModuleID;
                }
                #endregion
                // cont is still null here, so this depends only on isError; a request with _err
                // loads no content.
                if (cont == null && !isError)
                {
                    // After a logout, an anonymous user whose current function is not accessible
                    // is redirected to the site root instead of reaching that function.
                    if (Context.Items["System.Logout"] != null && PortalController.User.IsAnonymous() && fnDef != null && !fnDef.IsAccessible())
                    {
                        Navigation.Redirect("~");
                        return;
                    }
                    // A navigation item that names a control supplies the content; otherwise
                    // action Function loads by FunctionIC and FunctionU, and any other action
                    // loads the current function's content and sets its title and SEO data.
                    if (!navItem.IsEmpty && !string.IsNullOrEmpty(navItem.ControlName))
                    {
                        cont = Navigation.GetControl(navItem);
                    }
                    else
                    {
                        if ("Function".Equals(action))
                        {
                            cont = getFunctionControl();
                        }
                        else
                        {
                            cont = Functions.GetFunctionContent(Page, fnDef);
                            setFunctionPageData(fnDef);
                        }
                    }
                }
                // Global templates come from the portal module's directory and module templates
                // from the default module directory; each is added only when GetTemplateInfo finds
                // it and Process returns a control.
                TemplateHelper thContentHeader = new TemplateHelper(Page,
                    Settings.GetModuleDirectory(FunctionModule.QIPortal), "GlobalContentHeader.htm");
                TemplateHelper thContentFooter = new TemplateHelper(Page,
                    Settings.GetModuleDirectory(FunctionModule.QIPortal), "GlobalContentFooter.htm");

                TemplateHelper thModuleHeader = new TemplateHelper(Page,
                    Settings.GetModuleDirectory(), "ModuleContentHeader.htm");
                TemplateHelper thModuleFooter = new TemplateHelper(Page,
                    Settings.GetModuleDirectory(), "ModuleContentFooter.htm");

                // Order in contentPanel: global header, module header, content, module footer,
                // global footer; content-only requests get the content alone.
                if (!_contentOnly)
                {
                    if (thContentHeader.GetTemplateInfo() != null)
                    {
                        Control thControl = thContentHeader.Process();
                        if (thControl != null) contentPanel.Controls.Add(thControl);
                    }

                    if (thModuleHeader.GetTemplateInfo() != null)
                    {
                        Control thControl = thModuleHeader.Process();
                        if (thControl != null) contentPanel.Controls.Add(thControl);
                    }
                }

                if (cont != null)
                {
					// With Ajax enabled the content is wrapped in a div whose class is built from
					// the action, e.g. action Basket gives qishop-BasketModuleContent.
					if (Settings.AjaxEnabled) contentPanel.Controls.Add(new LiteralControl(string.Format("<div class=\"qishop-{0}ModuleContent\">", newAction)));
					contentPanel.Controls.Add(cont);
					if (Settings.AjaxEnabled) contentPanel.Controls.Add(new LiteralControl("</div>"));
					if (lbl_err != null) lbl_err.Text = "";
				}
				else
                {
                    // not an error, if empty action - for which there is no function
                    if (!navItem.IsEmpty && !isError)
                    {
                        // Reached when a known navigation item produced no control, either from
                        // Navigation.GetControl or from function content.
                        if (lbl_err != null) lbl_err.Text = string.Format("WebControl {0} not found!", navItem.ControlName);
						else Controls.Add(new LiteralControl(string.Format("WebControl {0} not found!", navItem.ControlName)));
                    }
                }

                if (!_contentOnly)
                {
                    if (thModuleFooter.GetTemplateInfo() != null)
                    {
                        Control thControl = thModuleFooter.Process();
                        if (thControl != null) contentPanel.Controls.Add(thControl);
                    }

                    if (thContentFooter.GetTemplateInfo() != null)
                    {
                        Control thControl = thContentFooter.Process();
                        if (thControl != null) contentPanel.Controls.Add(thControl);
                    }
                }

                // Turns the response into an attachment named by _downloadAs; a name without an
                // extension uses htm, while Report.PDF passes .pdf, dot included, to the MIME
                // lookup.
                if (!string.IsNullOrEmpty(Request["_downloadAs"]))
                {
                    string fileName = Request["_downloadAs"];
                    string ext = Path.GetExtension(fileName);
                    if (string.IsNullOrEmpty(ext)) ext = "htm";
                    Response.AddHeader("Content-Disposition", "attachment;filename=\"" + fileName + "\"");
                    Response.ContentType = MimeTypes.GetMimeType(ext.ToLowerInvariant());
                }
            }
            catch (Exception ex)
            {
                // Aborts raised by Response.End, Redirect or Transfer inside the block end init
                // without further handling, logging only an attached inner exception.
                if (ex is System.Threading.ThreadAbortException)
                {
                    if (ex.InnerException != null) Logging.LogException(ex.InnerException);
                    return;
                }
                Functions.AccessRightsException accEx = ex as Functions.AccessRightsException;
                if (accEx != null)
                {
					// With _SecExAs401 set, an access-rights failure is reported through the 401
					// override items instead of a message, and the response ends.
					if (!string.IsNullOrEmpty(Request["_SecExAs401"]))
					{
						Context.Items["System.401Override"] = 1;
						Context.Items["System.401Message"] = "You are not authorized to access this function.";
						Response.End();
						return;
					}
					// Access-rights failures are logged only when LogAccessRightsException is on,
					// naming the user's login or *null user*; other exceptions are logged unless
					// they are DisplayableExceptions with Log false.
					if (Tools.StringToBool(Configuration.GetConfigurationValue("LogAccessRightsException"))) {
						string userLogin = "*null user*";
                        IUser user = PortalController.User.CurrentUser;
                        if (user != null) userLogin = user.Login;
                        Logging.LogException(new Exception(string.Format("User \"{0}\" has no access to function \"{1}\".", userLogin, accEx.Function), ex));
                    }
                } else {
                    if (!(ex is DisplayableException de) || de.Log) Logging.LogException(ex);
                }

                // DisplayableExceptions go through DisplayException; any other message becomes
                // lbl_err's text if that label can be found, and is otherwise not shown.
                if (ex is DisplayableException) {
                    DisplayException(ex as DisplayableException);
                } else {
                    if (lbl_err == null) lbl_err = this.FindControl("lbl_err") as Label;
                    if (lbl_err != null)
                    {
                        lbl_err.Text = ex.Message;
                    }
                }
            }
			#endregion
			// A QIUserControl's non-null ControlName replaces the function name as the label set
			// in OnLoad.
			QIUserControl qiUC = cont as QIUserControl;
            if (qiUC != null) {
                string ctrlName = qiUC.ControlName;
                if (ctrlName != null) _controlName = ctrlName;
            }
			// Added during init so its posted value is loaded before OnLoad reads it.
			currentPagePos = new HiddenField();
			Controls.Add(currentPagePos);

			// Listeners run after content, templates and the hidden field are in place.
			PortalController.Events.Invoke<IMainInitCompletedEvent>(new MainInitCompletedEvent(this));
			Logging.LogItem(LogItemTypes.Trace, "Main.OnInit", null, "End");
        }

        /// <summary>
        /// Logs the user in from an HTTP Basic Authorization header; System.IsAuthenticated marks a
        /// request that already went through this, such as the one re-executed by Server.Transfer,
        /// so it returns at once.
        /// </summary>
        private void checkForBasicAuthentication()
        {
            HttpContext context = HttpCallContext.Current;
            if ("1".Equals(context.Items["System.IsAuthenticated"])) return;
            string authHeader = Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(authHeader))
            {
                // auth required but no auth header -> return 401
                if (!string.IsNullOrEmpty(Request["_authRequired"]))
                {
                    Response.AppendHeader("WWW-Authenticate", "Basic");
                    // Besides the Basic challenge, the request is flagged with System.401Override
                    // and its body is cleared and suppressed before the response ends.
                    Response.StatusCode = 200;
					context.Items["System.401Override"] = true;
					Response.Clear();
					Response.SuppressContent = true;
                    Response.End();
                }
                return;
            }
            string authScheme = "";
            // The scheme is the text before the first space; a header with no space or starting
            // with a space gives an empty scheme and is ignored, as is any scheme other than
            // Basic, compared case-insensitively.
            int p = authHeader.IndexOf(' ');
            if (p > 0) authScheme = authHeader.Substring(0, p);
            if (!"basic".Equals(authScheme, StringComparison.InvariantCultureIgnoreCase))
                return;

            string base64Credentials = authHeader.Substring(p + 1);
            string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(base64Credentials));
            // The credentials are encoded as "login:password"
            string[] credentialParts = credentials.Split(new[] { ':' }, 2);
            string login = credentialParts[0];
            string password = credentialParts[1];

            IUser currentUser = PortalController.User.CurrentUser;
            // If the request's identity matches the current portal user's login (trimmed,
            // case-insensitive), nothing changes and the header is not checked; otherwise a
            // non-anonymous user is logged out, or basic user services are removed, before logging
            // in.
            if (context.User.Identity != null && context.User.Identity.IsAuthenticated)
            {
                // is the same user just logged in (only one session possible) - yes, never log out user
                if (currentUser != null &&
                    currentUser.Login.Trim().Equals(context.User.Identity.Name.Trim(),
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    return;
                }
                if (currentUser != null && !currentUser.IsAnonymous) PortalController.Security.Logout(true, true);
                else RemoveBasicUserServices();
            }
            // A failed login ends the response with the challenge and puts the login message in
            // System.401Message.
            if (!PortalController.Security.Login(login, password, out string message))
            {
                Response.AppendHeader("WWW-Authenticate", "Basic");
                Response.StatusCode = 200;
				context.Items["System.401Override"] = true;
				context.Items["System.401Message"] = message;
                Response.Clear();
                Response.End();
            }
            else
            {
                // On success a 30-minute, non-persistent forms ticket for the login becomes the
                // request principal with no roles; no cookie is written here, and the request is
                // re-executed on the same path with System.IsAuthenticated set.
                DateTime _Issued = DateTime.Now;
                FormsAuthenticationTicket authTicket = new FormsAuthenticationTicket(
                    1,
                    login,
                    _Issued,
                    _Issued.AddMinutes(30),
                    false,
                    string.Empty, // if you wanted to store data with the cookie, 
                                  // this is where you would put in the string
                    FormsAuthentication.FormsCookiePath); // set the path of the cookie
                var fi = new FormsIdentity(authTicket);
                context.User = new GenericPrincipal(fi, null);
				context.Items["System.IsAuthenticated"] = "1";
				Server.Transfer(Request.AppRelativeCurrentExecutionFilePath);
            }
        }

        private Control getFunctionControl()
        {
            // FunctionIC and FunctionU go through long.Parse and int.Parse, so absent or
            // non-numeric values throw, and OnInit's catch shows the message; an unknown function
            // yields a 'not found' literal rather than null.
            long FunctionIC = long.Parse(Request["FunctionIC"]);
            int FunctionU = int.Parse(Request["FunctionU"]);
            Control cont;
            IQIFunction fnDef = Functions.GetFunction(FunctionIC, FunctionU);
            if (fnDef == null)
            {
                cont = new LiteralControl(string.Format("Function \"{0},{1}\" not found.", FunctionIC, FunctionU));
            }
            else
            {
                cont = Functions.GetFunctionContent(Page, fnDef);
                if (cont != null)
                {
                    setFunctionPageData(fnDef);
                    Control thContTemplate = null;
                    // The content is wrapped in user_Function.ascx when that file exists and
                    // Templates.IgnoreUser is not true, else in Function.ascx if it exists; it
                    // goes into the template's Content control, or at the template's end when
                    // there is none.
                    if (!Tools.StringToBool(Configuration.GetConfigurationValue(null, "Templates.IgnoreUser")) && System.IO.File.Exists(
                        System.Web.Hosting.HostingEnvironment.MapPath(Settings.ControlsDirectory + "user_Function.ascx")))
                    {
                        thContTemplate = new UserControl().LoadControl(Settings.ControlsDirectory + "user_Function.ascx");
                    }
                    else
                        if (System.IO.File.Exists(
                            System.Web.Hosting.HostingEnvironment.MapPath(Settings.ControlsDirectory + "Function.ascx")))
                        {
                            thContTemplate = new UserControl().LoadControl(Settings.ControlsDirectory + "Function.ascx");
                        }
                    if (thContTemplate != null)
                    {
                        Control cc = thContTemplate.FindControl("Content");
                        if (cc != null) cc.Controls.Add(cont);
                        else thContTemplate.Controls.Add(cont);
                        cont = thContTemplate;
                    }
                }
            }
            return cont;
        }

        /// <summary>
        /// Passes a function's keywords and short description to a page that implements
        /// ISEODataAware, then makes the function name both the label text and the page title.
        /// </summary>
        private void setFunctionPageData(IQIFunction fnDef)
        {
            if (fnDef != null &&
                Context != null)
            {
                ISEODataAware seoPage = (this.Page as ISEODataAware);

                // description and keywords
                if (!string.IsNullOrEmpty(fnDef.Keywords))
                {

                    if (Tools.StringToBool(Configuration.GetConfigurationValue("LogKeywords"))) Logging.LogItem(LogItemTypes.Trace, "Keywords", "setFunctionPageData", fnDef.Keywords);
                    // Keywords are split on commas without trimming, e.g. "a, b" gives "a" and "
                    // b".
                    string[] keywords = fnDef.Keywords.Split(',');
                    if (keywords.Length > 0 && seoPage != null)
                        seoPage.AddKeywords(keywords);
                }
                if (!string.IsNullOrEmpty(fnDef.ShortDescription))
                {
                    if (seoPage != null)
                        seoPage.SetDescription(fnDef.ShortDescription);
                }

                _controlName = fnDef.Name;
				setPageTitle(fnDef.Name);
			}
        }

        private long getWorkingSet()
        {
            long retVal;
            try
            {
                retVal = Environment.WorkingSet;
            }
            catch (Exception)
            {
                retVal = -1;
            }
            return retVal;
        }
        protected override void OnLoad(EventArgs e)
        {
            try
            {
				if (QIPortalController.Instance.IsShuttingDown) return;
	            Logging.LogItem(LogItemTypes.Trace, "Main.OnLoad", null, "Begin");
				// A request with _err skips title, label and content-only handling; its message
				// was already shown during init.
				if (Request["_err"] != null) {
					return;
				}
				// With no DefaultTitle configured this re-reads the title set during init, and the
				// prefix and suffix checks stop them from being added twice; a configured
				// DefaultTitle replaces a function title set in init.
				setPageTitle(null);
            base.OnLoad(e);
            SetLabel(_controlName);

                EventHandler ev = null;
                // The handler detaches itself on its first call so it runs once; for content-only
                // requests it renders contentPanel's children to a string, replaces the response
                // with it, leading whitespace trimmed, and ends the response, so the rest of the
                // page is not sent.
                ev = (sender, ea) =>
                {
                    // render only content (no page)
                    if (ev != null)
                    {
                        // make sure only once
                        this.Page.LoadComplete -= ev;
                    }
                    if (_contentOnly)
                    {
                        StringBuilder sb = new StringBuilder();
                        using(StringWriter sw = new StringWriter(sb))
                        using (HtmlTextWriter w = new HtmlTextWriter(sw))
                        {
                            foreach (Control ctrl in contentPanel.Controls)
                            {
                                ctrl.RenderControl(w);
                            }
                            Response.Clear();
                            Response.Write(sb.ToString().TrimStart());
                            Response.End();
                        }
					}
                };
                this.Page.LoadComplete += ev;
                // create current pos on client (restore page after postback)
                if (currentPagePos != null && !string.IsNullOrEmpty(currentPagePos.Value))
				{
					Context.Items["CurrentPagePos"] = currentPagePos.Value;
				}
				else {
					if (Request["scroll"] != null) {
						Context.Items["CurrentPagePos"] = Request["scroll"];
					}
				}
			}
            catch (DisplayableException ex)
            {
                // Only DisplayableExceptions are caught and shown; any other exception leaves
                // OnLoad.
                DisplayException(ex);
			}
            Logging.LogItem(LogItemTypes.Trace, "Main.OnLoad", null, "End");
        }
        /// <summary>
        /// Displays the exception message to Label control (if not null)
        /// </summary>
        /// <param name="dispEx">DisplayableException object</param>
        public void DisplayException(DisplayableException dispEx)
        {
            // Passes only the message text, so the div gets no extra class.
            DisplayException(dispEx.Message);
        }

        /// <summary>
        /// Displays the exception message to Label control (if not null)
        /// </summary>
        /// <param name="message">the message text</param>
        public void DisplayException(string message)
        {
            DisplayException(null, message);
        }

        /// <summary>
        /// Displays the exception message to Label control (if not null)
        /// </summary>
        /// <param name="messageID">the messageID (css class is ErrorMessage {messageID})</param>
        /// <param name="message">the message text</param>
        public void DisplayException(string messageID, string message)
        {
            // The message is inserted as markup, e.g. messageID Login and text Bad give <div
            // class="ErrorMessage Login">Bad</div>.
            message = string.Format("<div class=\"ErrorMessage {0}\">{1}</div>",  string.IsNullOrEmpty(messageID) ? "": messageID, message);
            // The literal goes into lbl_err's child controls, else contentPanel, else this
            // control; each call appends, so several errors stack up.
            Control c = lbl_err;
            if (c == null) c = contentPanel;
            if (c == null) c = this;

            c.Controls.Add(new LiteralControl(message));
        }

        /// <summary>
        /// Overrides <c>Web.UI.Control::OnPreRender</c>.<br/>
        /// Obsluha pro event <c>"OnPreRender"</c>
        /// </summary>
        /// <param name="e"><c>EventArgs</c></param>
        protected override void OnPreRender(EventArgs e)
        {
			Logging.LogItem(LogItemTypes.Trace, "Main.OnPreRender", null, "Begin");
			base.OnPreRender(e);
	        // base.OnPreRender runs before the shutdown check, so child controls still pre-render
	        // during shutdown.
	        if (QIPortalController.Instance.IsShuttingDown) return;

			// restore scrolling position
            if (currentPagePos != null) {
	            // On every form submit the client script copies QIPortalAPI.getScrollPosition()
	            // into the hidden field, which OnLoad reads on the next postback.
	            string script = "document.getElementById('" + currentPagePos.ClientID + "').value = QIPortalAPI.getScrollPosition();\n";
	            Page.ClientScript.RegisterOnSubmitStatement(typeof(Main),  "scrollPos", script);
			}

			#region Check for unused panes
			// The pane list is rebuilt on first use or when the skin's full path or file length
			// changes (a missing file counts as length 0); the check is repeated under the lock so
			// one waiting request does not rebuild it again.
			FileInfo fi = new FileInfo(System.Web.Hosting.HostingEnvironment.MapPath(SkinSrc));
            long fileLen = fi.Exists ? fi.Length : 0;
            if (_skinPanes == null || _skinName != fi.FullName || _skinLength != fileLen)
            {
                lock (_syncObject)
                {
                    if (_skinPanes == null || _skinName != fi.FullName || _skinLength != fileLen)
                    {
						_skinName = fi.FullName;
                        List<Control> ctrls = new List<Control>();
                        // GetSkinControl supplies the skin's pane controls and the length kept for
                        // later comparison; only the controls' IDs are stored.
                        PortalController.WebPage.GetSkinControl(SkinSrc, out ctrls, out _skinLength);
                        _skinPanes = new List<string>();
                        for (int i = 0; i < ctrls.Count; i++)
                        {
                            Control ctrl = ctrls[i];
                            _skinPanes.Add(ctrl.ID);
                        }
                    }
                }
            }
            if (_skinPanes != null)
            {
                // Skin panes not reported by GetAllPanes are hidden wherever a control with that
                // ID on the page has no child controls; each functional pane removes one matching
                // entry.
                List<string> unusedSkinPanes = new List<string>(_skinPanes);


                // remove functional panes
                IList<string> functionalPanes = PortalController.WebPage.GetAllPanes();
                foreach (string pane in functionalPanes)
                {
                    int index = unusedSkinPanes.IndexOf(pane);
                    if (index > -1) {
                        unusedSkinPanes.RemoveAt(index);
                    }
                }

                if (unusedSkinPanes.Count > 0) {

                    List<Control> controls = new List<Control>();
                    for (int i = 0; i < unusedSkinPanes.Count; i++)
                    {
                        string id = unusedSkinPanes[i];
                        controls.Clear();
                        Utils.FindControlsByID(Page, id, controls);
                        for (int j = 0; j < controls.Count; j++)
                        {
                            if (controls[j].Controls.Count == 0) controls[j].Visible = false;
                        }
                    }
                }
                // Unless ShowEmptyPanes is true, each pane in System.PanesList whose children are
                // all invisible, or that has none, is hidden; the list is removed from
                // Context.Items once read.
                if (!Tools.StringToBool(Configuration.GetConfigurationValue(null, "ShowEmptyPanes", "false"))) {
                    Dictionary<string, Control> notEmptyPanes = Context.Items["System.PanesList"] as Dictionary<string, Control>;
                    Context.Items.Remove("System.PanesList");
					if (notEmptyPanes != null) {
						foreach (KeyValuePair<string, Control> kvp in notEmptyPanes) {
							bool hasVisibleControl = false;
							foreach (Control control in kvp.Value.Controls) {
								if (control.Visible) {
									hasVisibleControl = true;
									break;
								}
							}
							if (!hasVisibleControl) kvp.Value.Visible = false;
						}
					}
				}
			}
			#endregion
			Logging.LogItem(LogItemTypes.Trace, "Main.OnPreRender", null, "End");
		}

		protected override void Render(HtmlTextWriter writer) {
			base.Render(writer);
			_sw.Stop();
			// The time from OnInit through base rendering is passed on as an HTML comment, e.g.
			// <!-- Main - OnInit to Render: 42ms -->.
			string debugInfo = "<!-- Main - OnInit to Render: " + _sw.ElapsedMilliseconds + "ms -->";
			PortalController.WebPage.AddPageDebugInfo(debugInfo);
		}

		/// <summary>
		/// Static cache shared by every Main instance: _syncObject guards rebuilds, _skinPanes
		/// holds the pane IDs, and _skinName and _skinLength identify the skin file they came from.
		/// </summary>
		private static object _syncObject = new object();
        private static List<string> _skinPanes = null;
        private static string _skinName = null;
        private static long _skinLength = 0;
        #region Viewstate methods

        protected override object SaveViewState()
        {
            return base.SaveViewState();
        }
        #endregion
        #endregion
    }
}
