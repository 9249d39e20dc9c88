/*
 * A base user control for portal functions that resolves its function definition from a name and
 * checks access rights. It throws on a failed check in OnInit and hides itself in OnLoad, where it
 * also sets the page title and SEO keywords and description for module functions. A stopwatch is
 * started and stopped around each lifecycle phase so that the base handlers' time is left out, and
 * the total is written as an HTML comment into the page debug info in OnPreRender. Helpers find
 * template input controls by an ID prefix, decode their IDs into entity and attribute names, and
 * validate and write their values into the user or basket entity. Other helpers show errors, load
 * child controls, set an HTTP status from configuration and emit a canonical link for URLs found
 * in the site map.
 */
using TELVINIA.Web.Controls.Captcha;
using FENDANIA.Shop;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;

namespace FENDANIA.Portal.Controls {
    public class QIUserControl : System.Web.UI.UserControl, IQIFunctionControl {

        #region variables

        /// <summary>
        /// Backing value for the functionName property, whose setter also resolves
        /// _functionDefinition from it.
        /// </summary>
        private string _functionName = null;


        /// <summary>
        /// Printed in the OnPreRender timing comment instead of the type name when this control
        /// implements ITokenAware and a token was set.
        /// </summary>
        protected TokenInfo tokenInfo;

        protected bool setFunctionNameTitle = true;
        /// <summary>
        /// Filled in OnInit from __EVENTARGUMENT when the postback's event target starts with
        /// "qiShopNav", so derived controls can tell which step navigation was clicked.
        /// </summary>
        protected string navigationAction = null;

        /// <summary>
        /// Resolved from functionName; FunctionDefinition returns externalFunctionDefinition
        /// instead whenever that one is set.
        /// </summary>
        private IQIFunction _functionDefinition = null;

        /// <summary>
        /// Set by SetQIFunction and preferred over the definition resolved from the name.
        /// </summary>
        protected IQIFunction externalFunctionDefinition = null;

        /// <summary>
        /// When set, saveData validates it only after every field check has passed.
        /// </summary>
        protected ICaptchaControl captchaControl = null;

        /// <summary>
        /// Accumulates time across OnInit, OnLoad and OnPreRender; each phase stops it before
        /// calling the base handler and restarts it afterwards.
        /// </summary>
        private Stopwatch _stopWatch = null;

        #endregion variables

        #region performance watcher

        /// <summary>
        /// Created on first use; Start resumes an existing stopwatch, so elapsed time keeps adding
        /// up over the phases.
        /// </summary>
        protected void startWatcher() {
            if (_stopWatch == null) _stopWatch = new System.Diagnostics.Stopwatch();
            _stopWatch.Start();
        }

        protected void stopWatcher() {
            if (_stopWatch != null) _stopWatch.Stop();
        }

        #endregion performance watcher

        /// <summary>
        /// Runs the throwing access check first, so a named function the user may not open aborts
        /// the request here, before any postback handling.
        /// </summary>
        protected override void OnInit(EventArgs e) {
            startWatcher();
            checkFunctionAccessRights();
            string eventTarget = Request.Form["__EVENTTARGET"];
            // For example, an event target of "qiShopNavNextStep" with argument "2" stores "2" in
            // navigationAction; the comparison ignores case.
            if (!string.IsNullOrEmpty(eventTarget) && eventTarget.StartsWith("qiShopNav", StringComparison.InvariantCultureIgnoreCase)) {
                navigationAction = Request.Form["__EVENTARGUMENT"];
            }
            // Stopped before base.OnInit so that child initialisation is not counted in this
            // control's time.
            stopWatcher();
            base.OnInit(e);
        }

        /// <summary>
        /// Sets no-cache and no-store on both the cache policy and raw headers, and buffers output;
        /// any exception is swallowed so the response goes on unchanged.
        /// </summary>
        protected void markExpiresImmediately() {
            try {
                Response.Cache.SetCacheability(HttpCacheability.NoCache);
                Response.Cache.AppendCacheExtension("no-store, must-revalidate");
                Response.Buffer = true;
                // Response.Expires is in minutes; a negative value makes the page count as already
                // expired.
                Response.Expires = -1441;
                Response.AppendHeader("Cache-Control", "no-cache, no-store, must-revalidate");
                Response.AppendHeader("Pragma", "no-cache");
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Throwing variant, used by OnInit.
        /// </summary>
        protected bool checkFunctionAccessRights() {
            return checkFunctionAccessRights(true);
        }

        /// <summary>
        /// Returns false or throws when a name is set but no definition was found; returns true
        /// when there is no name and no definition, or for a super-admin thread allowed this
        /// function. For an inaccessible function, an anonymous non-impersonated user is redirected
        /// and gets false, unless already on the login or registration page, where it returns true.
        /// Any other user causes an exception if throwException or impersonation applies, else gets
        /// false.
        /// </summary>
        protected virtual bool checkFunctionAccessRights(bool throwException) {
            if (FunctionDefinition == null && !string.IsNullOrEmpty(FunctionName)) {
                if (throwException) throw new Exception(string.Format("Function \"{0}\" not found in definitions.", FunctionName));
                else return false;
            }
            if (FunctionDefinition != null) {
                if (PortalController.Security.IsSuperAdminThread && PortalController.Security.CheckAllowedFunction(FunctionDefinition.FunctionID)) return true;
                if (!FunctionDefinition.IsAccessible()) {
                    // Any non-empty _SecExAs401 request value counts as impersonation, and it
                    // forces the exception below even when throwException is false.
                    var impersonated = !string.IsNullOrEmpty(Request["_SecExAs401"]);
                    if (PortalController.User.IsAnonymous() && !impersonated) {
                        if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("RedirectToMainPageWhenNoAccess"))) {
                            PortalController.Navigation.RedirectToFunction("MainPage");
                        } else {
                            // Returning true here lets the login and registration pages render
                            // instead of redirecting to the login page again.
                            if (PortalController.Navigation.IsOnLoginPage() || PortalController.Navigation.IsOnRegistrationPage()) {
                                return true;
                            }
                            // The original URL kept by URL rewriting becomes an encoded returnurl
                            // parameter; when it is missing the login redirect carries no
                            // parameter.
                            var returnUrl = Context.Items["UrlRewrite:OriginalUrl"] as string;
                            PortalController.Navigation.RedirectToFunction("Login", string.IsNullOrEmpty(returnUrl) ? null : "returnurl=" + HttpUtility.UrlEncode(returnUrl));
                        }
                        return false;
                    }
                    if (throwException || impersonated) {
                        // The localised no-access text is followed by the function name in
                        // parentheses.
                        throw new PortalController.Functions.AccessRightsException(FunctionName, PortalController.Globalization.GetText("Text.NoAccessToFunction", "Na tuto funkci nemáte oprávnění.") + "(" + FunctionName + ")");
                    }
                    return false;
                }
            }
            return true;
        }

        protected override void OnLoad(EventArgs e) {
            // The non-throwing check hides the control instead of failing the page.
            if (!checkFunctionAccessRights(false)) {
                this.Visible = false;
            }

            stopWatcher();
            base.OnLoad(e);
            startWatcher();

            // Title and SEO data are applied only for visible Module-type functions with an HTTP
            // context.
            if (this.FunctionDefinition != null && this.FunctionDefinition.FunctionType == FunctionType.Module && this.Context != null && this.Visible) {
                var qiFunction = this.FunctionDefinition as IQIFunction;
                setPageTitle(qiFunction.Name);

                if (this.Page is ISEODataAware) {
                    var seoDataAware = this.Page as ISEODataAware;
                    // SEO data is added only when the ticket's Action equals this function's ID,
                    // ignoring case; with no ticket, action is null and the block is skipped.
                    var action = PortalController.GetTicket()?.Items["Action"] as string;
                    if (action != null && action.Equals(qiFunction.FunctionID, StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(qiFunction.Name)) {
                        if (!string.IsNullOrEmpty(qiFunction.Keywords)) {
                            // Keywords are split on commas without trimming, so "shoes, boots"
                            // yields "shoes" and " boots".
                            var keywordsCollection = qiFunction.Keywords.Split(',');
                            if (keywordsCollection.Length > 0) {
                                // When the LogKeywords setting is true, the raw keyword string is
                                // logged at debug level under this control's type name.
                                if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LogKeywords"))) PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Debug, "Keywords", this.GetType().Name, qiFunction.Keywords, null);
                                seoDataAware.AddKeywords(keywordsCollection);
                            }
                        }
                        if (!string.IsNullOrEmpty(qiFunction.ShortDescription)) seoDataAware.SetDescription(qiFunction.ShortDescription, false);
                    }
                }
            }

            stopWatcher();
        }

        protected override void OnPreRender(EventArgs e) {
            startWatcher();
            // Applies a title that setPageTitle cached while Page was still null.
            if (_cachedTitle != null) setPageTitle(_cachedTitle);
            preRender(e);

            stopWatcher();

            base.OnPreRender(e);
            startWatcher();

            string statistics;
            // With FunctionName "Basket", no token and type BasketControl at 12 ms, this gives
            // "<!-- Basket(BasketControl) Total: 12ms --> ".
            if (this is ITokenAware && tokenInfo != null) {
                statistics = string.Format("<!-- {0}({1}) Total: {2}ms --> ", this.FunctionName, tokenInfo.ToString(), _stopWatch.ElapsedMilliseconds);
            } else {
                statistics = string.Format("<!-- {0}({1}) Total: {2}ms --> ", this.FunctionName, this.GetType().Name, _stopWatch.ElapsedMilliseconds);
            }
            PortalController.WebPage.AddPageDebugInfo(statistics);
        }

        /// <summary>
        /// Hook for derived controls; it runs inside the timed region and before base.OnPreRender.
        /// </summary>
        protected virtual void preRender(EventArgs e) {
        }

        /// <summary>
        /// True only after PrepareForAjaxRender has been called on this instance.
        /// </summary>
        protected bool isAjax { get; private set; }

        public void PrepareForAjaxRender() {
            // Set before the lifecycle replay so that overridden handlers can already see it.
            isAjax = true;
            prepareForRender();
        }

        /// <summary>
        /// Replays OnInit, OnLoad and OnPreRender in page order for a control rendered outside the
        /// normal page lifecycle, which repeats the access checks, title and timing.
        /// </summary>
        protected virtual void prepareForRender() {
            OnInit(new EventArgs());
            OnLoad(new EventArgs());
            OnPreRender(new EventArgs());
        }

        #region QIFacetControl implementation

        public virtual string ControlName {
            get {
                // Uses only the definition resolved from the name, never the external one.
                if (_functionDefinition != null) return _functionDefinition.Name;
                else return null;
            }
        }

        protected string GetRequestValueByControlId(string controlId) {
            if (this.ClientID == null) return null;
            // Rebuilds the posted form key of a child control: ClientID "ctl00_main" with
            // controlId "Email" gives "ctl00$main$Email".
            return Request[this.ClientID.Replace("_", "$") + "$" + controlId];
        }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu značící povolení aktivace kroku
        /// </summary>
        public bool PrevStepEnabled {
            // Defaults to true from _prevStepEnabled.
            get {
                return _prevStepEnabled;
            }
            set {
                _prevStepEnabled = value;
            }
        }

        /// <summary>
        /// Vrací nebo nastavuje hodnotu značící povolení aktivace kroku
        /// </summary>
        public bool NextStepEnabled {
            get {
                return _nextStepEnabled;
            }
            set {
                _nextStepEnabled = value;
            }
        }

        /// <summary>
        /// Vrací nebo nastavuje název FENDANIA funkce
        /// <note>Nastaveso musí být nejpozději do metody <see cref="OnInit(EventArgs)"/></note>
        /// </summary>
        public string FunctionName {
            // Goes through the virtual functionName so that derived classes can change how the
            // name is resolved.
            get {
                return functionName;
            }
            set {
                functionName = value;
            }
        }

        protected virtual string functionName {
            get {
                return _functionName;
            }
            set {
                _functionName = value;
                // A null or empty name clears the definition; an unknown name also leaves it null,
                // which makes checkFunctionAccessRights fail.
                _functionDefinition = (value == null || string.Empty.Equals(value)) ? null : PortalController.Functions.GetFunction(value);
            }
        }

        public IQIFunction FunctionDefinition {
            get {
                // An external definition set by SetQIFunction takes precedence over the one
                // resolved from the name.
                if (externalFunctionDefinition != null) return externalFunctionDefinition;
                else return _functionDefinition;
            }
        }

        /// <summary>
        /// Vrací fyzickou cestu k adresáři modulu k čemuž aktuálně renderovaná stránka přísluší
        /// </summary>
        /// <returns></returns>
        public virtual string getModulePath() {
            // Falls back from this control's definition to the current function, then to the
            // current action item's module, and finally to the QIPortal module directory.
            if (this.FunctionDefinition == null) {
                var function = PortalController.Functions.GetCurrentFunction(false);
                if (function != null) return PortalController.Settings.GetModuleDirectory(function);
                else {
                    var actionItem = PortalController.Navigation.GetCurrentActionItem();
                    if (!actionItem.IsEmpty) return PortalController.Settings.GetModuleDirectory(PortalController.Functions.GetFunctionModuleID(actionItem.FunctionModule));
                    else return PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal);
                }
            } else return PortalController.Settings.GetModuleDirectory(this.FunctionDefinition);
        }

        protected virtual Control getPrevStepControl() {
            // The previous-step control is matched by an ID ending, while the next-step control
            // below is matched by an ID start.
            return TELVINIA.Web.Utils.FindControlByIDEnding(this, "qiShopNavPrevStep", true, true);
        }

        protected virtual Control getNextStepControl() {
            return TELVINIA.Web.Utils.FindControlByIDStarting(this, "qiShopNavNextStep", true, true);
        }

        protected virtual Control processTemplateToken(string tokenName) {
            // Default template hooks: no control for a token, the property value returned
            // unchanged and not cancelled, and the field name echoed back.
            return null;
        }

        protected virtual object processTemplatePropertyToken(Control control, string propertyName, string value, out bool cancel) {
            cancel = false;
            return value;
        }

        protected virtual string getTemplateFieldValue(string fieldName) {
            return fieldName;
        }

        /// <summary>
        /// Provede přiřazení handleru pro stisk klávesy ENTER v daném objektu typu <see cref="TextBox"/> a provede
        /// akci kliknutí na poskytnutý <paramref name="buttonToClick"/> objekt.
        /// </summary>
        /// <param name="tb">Text box objekt</param>
        /// <param name="buttonToClick">Control, který obsahuje event Click</param>
        protected virtual void setEnterKeyHandler(TextBox tb, Control buttonToClick) {
            if (tb != null && buttonToClick != null) {
                // Existing onkeypress script is kept and the call is appended after a semicolon,
                // e.g. "a();return QIPortalAPI.onEnterKey(event, 'btn');".
                string call = string.Format("return QIPortalAPI.onEnterKey(event, '{0}');", buttonToClick.ClientID);
                if (!string.IsNullOrEmpty(tb.Attributes["onkeypress"])) {
                    tb.Attributes["onkeypress"] += ";" + call;
                } else tb.Attributes.Add("onkeypress", call);
            }
        }

        #endregion QIFacetControl implementation

        /// <summary>
        /// Zobrazí chybovou hlášku
        /// </summary>
        /// <param name="exception">Zachycená výjimka</param>
        protected virtual void handleException(Exception exception) {
            // Only the exception message is shown.
            writeErrorMessage(exception.Message);
        }

        /// <summary>
        /// Zobrazí chybovou hlášku
        /// </summary>
        /// <param name="errorMessage">Chybová hláška</param>
        protected virtual void writeErrorMessage(string errorMessage) {
            // Searches the whole page for an ErrorMessage control and inserts the text at index 0,
            // so the latest message comes first; if none is found, a styled span goes at the top
            // of this control.
            Control control = TELVINIA.Web.Utils.FindControlByID(Page, "ErrorMessage", true);
            if (control != null) {
                control.Visible = true;
                control.Controls.AddAt(0, new LiteralControl(errorMessage));
            } else {
                control = this;
                control.Controls.AddAt(0, new LiteralControl("<span class=\"Normal ErrorMessage\">" + errorMessage + "</span>"));
            }
        }

        /// <summary>
        /// Non-forced variant.
        /// </summary>
        protected virtual void setPageTitle(string title) {
            setPageTitle(title, false);
        }

        protected virtual void setPageTitle(string title, bool force) {
            // With no Page yet the title is cached and re-applied in OnPreRender; _cachedTitle is
            // static, so the value is shared by every instance. Exceptions from setting the title
            // are swallowed.
            if (Page == null) {
                _cachedTitle = title;
            } else {
                try {
                    _cachedTitle = null;
                    if (Page is QIPageBase) (Page as QIPageBase).SetPageTitle(title, force);
                    else Page.Title = title.Trim();
                } catch (Exception) {
                }
            }
        }

        protected virtual string getPageTitle() {
            // A title waiting to be applied wins over the page's current one.
            if (_cachedTitle != null) return _cachedTitle;
            return Page.Title;
        }

        protected virtual void setError(string errorMessage) {
            // Searches from the page, or from this control when there is no page, for a control
            // with ID "Error"; if none exists, a LabelEx is added at the top of this control and
            // then filled the same way.
            Control errorLabel = Page ?? (Control)this;
            if (errorLabel == null) {
                errorLabel = this;
            }
            Control error = TELVINIA.Web.Utils.FindControlByID(errorLabel, "Error", true);
            if (error == null) {
                LabelEx label = new LabelEx();
                label.Text = errorMessage;
                label.CssClass = "Error";
                this.Controls.AddAt(0, label);
                error = label;
            }
            setControlText(error, errorMessage);
        }

        protected virtual void setControlText(RepeaterItemEventArgs repeaterItemEventArgs, string controlName, object value) {
            // Looks up the control by name within the repeater item and writes through
            // TELVINIA.Web.Utils.SetControlValue.
            Control control = repeaterItemEventArgs.Item.FindControl(controlName);
            setControlText(control, value);
        }

        protected virtual void setControlText(Control control, object value) {
            TELVINIA.Web.Utils.SetControlValue(control, value);
        }

        protected virtual string getControlText(RepeaterItemEventArgs repeaterItemEventArgs, string controlName) {
            return getControlText(repeaterItemEventArgs.Item, controlName);
        }

        protected virtual string getControlText(RepeaterItem repeaterItem, string controlName) {
            return getControlText(repeaterItem.FindControl(controlName));
        }

        protected virtual string getControlText(Control control) {
            return TELVINIA.Web.Utils.GetControlValue(control);
        }

        /// <summary>
        /// Depth-first and in control order, a parent before its children. It collects each control
        /// whose ID starts with the input prefix; an UpdatePanel is never collected itself, but its
        /// children still are.
        /// </summary>
        protected virtual void findEditControls(Control parent, ICollection<Control> result) {
            if (parent.Controls == null) return;
            for (int i = 0; i < parent.Controls.Count; i++) {
                Control control = parent.Controls[i];
                if (control.ID != null && control.ID.StartsWith(TemplateHelper.InputFieldPrefix) && !(control is UpdatePanel)) {
                    result.Add(control);
                }
                findEditControls(control, result);
            }
        }

        protected void processEditControls(Control parent, EditControlsCallback callback) {
            List<Control> edits = new List<Control>();
            // Collects from this control, then decodes each ID and passes it to the callback; a
            // callback result of false stops the loop.
            findEditControls(this, edits);
            for (int i = 0; i < edits.Count; i++) {
                Control edit = edits[i];
                // After the prefix, "_" becomes ".", then "^d^" becomes "$" and "^u^" becomes "_",
                // in that order, so encoded underscores are not turned into dots. For example
                // "User_First^u^Name" gives "User.First_Name".
                string fullName = edit.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
                int dLoc = fullName.IndexOf(".");
                // The decoded name must contain a dot, otherwise Substring with a length of -1
                // throws.
                string entityName = fullName.Substring(0, dLoc);
                string attrName = fullName.Substring(dLoc + 1);
                string value = TELVINIA.Web.Utils.GetControlValue(edit);

                if (attrName.IndexOf("^req^") > -1) {
                    attrName = attrName.Replace("^req^", "");
                }

                if (!callback.Invoke(edit, fullName, entityName, attrName, value)) return;
            }
        }

        /// <summary>
        /// Return true to continue with the next edit control, or false to stop.
        /// </summary>
        public delegate bool EditControlsCallback(Control edit, string fullName, string entityName, string attrName, string value);

        public delegate bool SaveDataCallback(Control edit, string fullName, string entityName, string attrName, string value);

        protected Control getControl(string controlName) {
            return getControl(controlName, (IUser)null, null);
        }

        protected Control getControl(string controlName, TokenInfo tokenInfo) {
            return getControl(controlName, (IUser)null, tokenInfo);
        }

        protected virtual Control getControl(string controlName, IUser user, TokenInfo tokenInfo) {
            Control c = PortalUtils.GetControl(controlName, user);
            // Any ITokenAware control gets the token, even a null one.
            if (c is ITokenAware) ((ITokenAware)c).SetToken(tokenInfo);
            return c;
        }

        protected Control getControl(string dir, string controlName) {
            return getControl(dir, controlName, null, null);
        }

        protected Control getControl(string dir, string controlName, TokenInfo tokenInfo) {
            return getControl(dir, controlName, null, tokenInfo);
        }

        protected virtual Control getControl(string dir, string controlName, IUser user, TokenInfo tokenInfo) {
            Control c = PortalUtils.GetControl(dir, controlName, user);
            if (c is ITokenAware) ((ITokenAware)c).SetToken(tokenInfo);
            return c;
        }

        protected virtual string getText(string textId, string defaultText) {
            return PortalController.Globalization.GetText(textId, defaultText);
        }

        protected string getText(string textID, string redefinitionID, string defaultText) {
            return PortalController.Globalization.GetText(textID, redefinitionID, defaultText);
        }

        /// <summary>
        /// To take part in the access check, this must be called before OnInit, because OnInit
        /// reads FunctionDefinition.
        /// </summary>
        public void SetQIFunction(IQIFunction function) {
            externalFunctionDefinition = function;
        }

        /// <summary>
        /// Tries the configuration names in order and keeps the first non-empty value, then falls
        /// back to InvalidDataHttpStatus. For ("A","B") with A empty and B "404", the status
        /// becomes 404 and true is returned. A non-numeric value makes int.Parse throw, and an
        /// empty argument list throws on configName[0].
        /// </summary>
        protected virtual bool SetHttpStatusByConfig(params string[] configName) {
            int i = 0;
            string status = PortalController.Configuration.GetConfigurationValue(null, configName[i]);
            while (string.IsNullOrEmpty(status) && i < configName.Length - 1) {
                i++;
                status = PortalController.Configuration.GetConfigurationValue(null, configName[i]);
            }
            if (string.IsNullOrEmpty(status)) {
                status = PortalController.Configuration.GetConfigurationValue(null, "InvalidDataHttpStatus");
            }
            if (!string.IsNullOrEmpty(status)) {
                Response.StatusCode = int.Parse(status);
                return true;
            } else return false;
        }

        protected string GetNodeIfEmpty(string value) {
            // A null or empty value is replaced by the configured default node.
            return string.IsNullOrEmpty(value) ? PortalController.Settings.GetDefaultNode() : value;
        }

        /// <summary>
        /// First pass only validates and touches no entity. A "^req^" suffix on an unchecked
        /// CheckBox, or a failing validator with ID "validator_" plus the control ID, marks the
        /// input as invalid. The first invalid control is remembered for focus.
        /// </summary>
        protected virtual bool saveData(Control editControl) {
            var controls = new List<Control>();
            findEditControls(editControl, controls);
            bool valid = true;
            Control invalidControl = null;
            for (int i = 0; i < controls.Count; i++) {
                Control control = controls[i];
                string fullName = control.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");

                int dLoc = fullName.IndexOf(".");
                string attrName = fullName.Substring(dLoc + 1);
                if (attrName.EndsWith("^req^")) {
                    if (control is CheckBox && !((CheckBox)control).Checked) {
                        valid = false;
                        if (invalidControl == null) invalidControl = control;
                    }
                }
                var validator = TELVINIA.Web.Utils.FindControlByID(this, "validator_" + control.ID, true) as IValidator;
                if (validator != null) {
                    validator.Validate();
                    if (!validator.IsValid) {
                        valid = false;
                        if (invalidControl == null) invalidControl = control;
                    }
                }
            }

            // The captcha is checked only when every field passed, and on failure its own control
            // receives the focus.
            if (captchaControl != null & valid) {
                captchaControl.Validate();
                valid = captchaControl.IsValid;
                if (!valid) invalidControl = captchaControl.GetControl();
            }

            if (!valid) {
                invalidControl.Focus();
                return false;
            }

            // Second pass: controls whose entity is "Basket" or "User" (exact, case-sensitive)
            // write into the basket service or current user, and other entities are skipped.
            var user = PortalController.GetUser();
            var userPropertyMapper = EntityHelper.GetEntityPropertyMapper<IUser>();
            var basket = PortalController.GetService<IBasket>();
            var basketPropertyMApper = EntityHelper.GetEntityPropertyMapper<IBasket>();
            for (int i = 0; i < controls.Count; i++) {
                Control control = controls[i];

                string fullName = control.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");

                int dLoc = fullName.IndexOf(".");
                string entityName = fullName.Substring(0, dLoc);
                string attrName = fullName.Substring(dLoc + 1);
                if (attrName.EndsWith("^req^")) {
                    // Removes the five characters of the "^req^" suffix.
                    attrName = attrName.Substring(0, attrName.Length - 5);
                }
                string value = TELVINIA.Web.Utils.GetControlValue(control);

                IEntityPropertyMapper propertyMapper = null;
                IEntity entity = null;
                if (entityName.Equals("Basket")) {
                    propertyMapper = basketPropertyMApper;
                    entity = (IEntity)basket;
                } else if (entityName.Equals("User")) {
                    propertyMapper = userPropertyMapper;
                    entity = user;
                }
                if (entity != null && propertyMapper != null) {
                    if (!string.IsNullOrEmpty(value)) {
                        var attributeType = propertyMapper.GetPropertyType(attrName);
                        // A non-empty value is set only for a property the mapper knows. A
                        // conversion error focuses the control, adds a red "!" marker right after
                        // it and returns false, and properties already assigned in this pass keep
                        // their new values.
                        if (attributeType != null) {
                            try {
                                propertyMapper.SetProperty(entity, attrName, value);
                            } catch (Exception e) {
                                control.Focus();
                                control.Parent.Controls.AddAt(control.Parent.Controls.IndexOf(control) + 1, new LiteralControl("<span style=\"color:red;font-size:18px\" class=\"problemMark\"> !</span>"));
                                return false;
                            }
                        }
                    } else {
                        // An empty value clears the property to null without checking the property
                        // type.
                        propertyMapper.SetProperty(entity, attrName, null);
                    }
                }
            }

            return true;
        }

        #region SelfReferenceCanon

        /// <summary>
        /// Works only when the page has a Literal with the self-reference container name. It emits
        /// a canonical link when the given link appears in the site map.
        /// </summary>
        protected void CreateSelfRefCanon(string link) {
            var linkContainer = Page.FindControl(QIPageBase.SelfReferenceContainerName) as Literal;
            if (linkContainer != null) {
                if (siteMapHash == null) {
                    XmlElement config = null;

                    // The site map path is read from the user configuration first and then from
                    // the general configuration; without either, "~/SiteMap.xml" is used.
                    if (PortalController.Configuration.GetConfigurationManager() is QIConfigurationManager manager) {
                        config = manager.GetUserConfiguration("FENDANIA.Shop.Extensions.SiteMap") as XmlElement;
                        if (config == null) config = manager.GetConfiguration("FENDANIA.Shop.Extensions.SiteMap") as XmlElement;
                    }

                    if (config != null) {
                        string outputPath = config.GetAttribute("OutputPath");
                        if (!string.IsNullOrEmpty(outputPath)) {
                            _outputPath = outputPath;
                        }
                    }

                    XDocument xdoc = XDocument.Load(HostingEnvironment.MapPath(_outputPath));

                    // Every element with local name "loc" is taken whatever its namespace, and
                    // only the hash codes of their text are kept.
                    var hashes = xdoc.Root.Descendants()
                        .Where(e => e.Name.LocalName == "loc")
                        .Select(x => x.Value.GetHashCode());

                    siteMapHash = new HashSet<int>(hashes);
                }

                // Matching compares string hash codes, so the link must equal a loc value exactly,
                // including case and any trailing slash.
                bool contains = siteMapHash.Contains(link.GetHashCode());

                if (contains) {
                    linkContainer.Text = "<link rel='canonical' href='" + link + "' />";
                }
            }
        }

        #endregion SelfReferenceCanon

        /// <summary>
        /// Static, so it is built once by the first call and reused for every later call and
        /// instance.
        /// </summary>
        public static HashSet<int> siteMapHash = null;

        #region Properties

        private string _outputPath = "~/SiteMap.xml";

        private bool _nextStepEnabled = true;
        private bool _prevStepEnabled = true;

        private static string _cachedTitle = null;

        #endregion Properties

    }
}
