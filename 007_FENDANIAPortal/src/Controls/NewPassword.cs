/*
 * Runs a multi-step password reset inside a portal page. On a first visit it renders an email and
 * login form (step 1). On a Next postback it validates the inputs, looks up the account and raises
 * INewPasswordEvent (step 2). A request carrying a token value renders the new-password form (step
 * 3); submitting that form saves the password and then either logs the user in or shows a
 * completion message. The current step travels between requests in a hidden field named after the
 * ClientID, and OnInit must rebuild the form for that step before OnLoad, so posted values and
 * _passwordPanel exist when nextStep reads them.
 */
using System;
using System.Collections.Generic;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using TELVINIA.Web;
using TELVINIA.Web.Controls.Captcha;
using TELVINIA.XmlScriptEngine;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;

namespace FENDANIA.Portal.Controls
{
    public class NewPassword : QIUserControl, ITokenAware
    {
        /// <summary>
        /// Set through SetToken when a template token places this control; a token named
        /// LoginDialog switches the whole control off via _ignore.
        /// </summary>
        private TokenInfo _tokenInfo;
        #region Private variables
        /// <summary>
        /// Created by unknownToken when a template contains a captcha token; while it is null,
        /// checkForRequiredFields skips captcha validation.
        /// </summary>
        ICaptchaControl _captcha = null;
        /// <summary>
        /// Set only when the captcha fails; OnPreRender then focuses that control on document
        /// ready.
        /// </summary>
        Control _focusField = null;
        /// <summary>
        /// Built by unknownToken for the password token while the step 3 template renders;
        /// finishReset reads both password boxes from it, so it must exist before nextStep runs.
        /// </summary>
        PlaceHolder _passwordPanel;
        /// <summary>
        /// 0 means nothing rendered yet, 1 the email and login form, 2 the mail sent, 3 the
        /// new-password form; the value is echoed to the client in a hidden input and parsed back
        /// in OnInit.
        /// </summary>
        int _step = 0;
        string _email = null;
        string _login = null;
        bool _ignore = false;
        /// <summary>
        /// Set by sendMail only when exactly one account matches; the newpasswordtoken and
        /// newpasswordlink tokens generate their token for this user.
        /// </summary>
        IUser _user = null;
        #endregion

        #region Override methods

        protected override void OnInit(EventArgs e)
        {
            // Checked before base.OnInit, so an ignored instance also skips base initialization
            // and every later phase.
            _ignore = _tokenInfo != null && "LoginDialog".Equals(_tokenInfo.TokenName);
            if (_ignore) return;
            base.OnInit(e);
            // A token value, as produced by the newpasswordlink token, takes precedence over any
            // posted step and opens step 3 directly.
            string token = Request["token"];
            if (!string.IsNullOrEmpty(token))
            {
                // Forced visible so that a control hidden by default still shows the form for the
                // link or the postback.
                if (!Visible) Visible = true;
                createNewPasswordForm(token);
                return;
            }
            // Rebuilding step 1 here lets the template's input controls receive the posted email
            // and login; int.Parse throws if the posted step is not numeric, and other step values
            // are not rebuilt.
            string newPwdStep = Request[ClientID + "_newPwdStep"];
            if (IsPostBack && !string.IsNullOrEmpty(newPwdStep))
            {
                if (!Visible) Visible = true;
                _step = int.Parse(newPwdStep);
                switch (_step)
                {
                    case 1:
                        createInputForm();
                        break;
                }
            }
        }

        protected override void OnLoad(System.EventArgs e)
        {
            if (_ignore) return;
            base.OnLoad(e);
            // nextStep may move _step to 2, run the step 3 save, or leave _step at 1 when
            // validation fails.
            if ("Next".Equals(navigationAction))
                nextStep();
            if (_step == 0)
                createInputForm(); // 1. Krok
            // Emitted after the step is decided so the next postback restores it; for example,
            // after a successful sendMail the value is 2, which OnInit does not rebuild.
            Controls.Add(new LiteralControl(string.Format("<input type=\"hidden\" id=\"{0}_newPwdStep\" name=\"{0}_newPwdStep\" value=\"{1}\">",
                ClientID, _step)));
        }

        protected override void OnPreRender(EventArgs e)
        {
            if (_ignore) return;
            // Only a failed captcha sets _focusField, so the focus script is registered just in
            // that case.
            if (_focusField != null)
                PortalController.WebPage.RegisterDocReadyScript("setFocus", string.Format("QIPortalAPI.setFocus('{0}');", _focusField.ClientID));
            base.OnPreRender(e);
        }

        #endregion

        #region Private methods

        // Vytvoření prvního kroku - zadání emailu a loginu
        private void createInputForm()
        {
            _step = 1;
            // unknownToken resolves the portal-specific tokens in the NewPasswordLogin.htm
            // template.
            TemplateHelper thelper = new TemplateHelper(Page, FunctionModule.QIPortal, "NewPasswordLogin.htm", unknownToken);
            // Clears a User.Login input whose value is Anonymous in any letter case, using a
            // TextBox found inside the generated control or, failing that, the control itself.
            thelper.TokenProcessedHandler = delegate (TokenInfo ti, ref Control result)
            {
                if (ti.TokenName.Equals("Input", StringComparison.InvariantCultureIgnoreCase) &&
                    ti.GetPropertyValue("Attribute").Equals("User.Login"))
                {
                    Control ctrl = result.FindControlByType<TextBox>(true) ?? result;
                    string value = ctrl.GetControlValue();
                    if ("Anonymous".Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ctrl.SetControlValue("");
                    }
                }
            };
            Control c = thelper.Process();
            Controls.Add(c);
        }

        private void sendMail()
        {
            // Step 2 stays unless an informative error below resets it to 1, so that the input
            // form is posted again.
            _step = 2;
            // A typed login of anonymous is replaced by a fixed string so the query cannot select
            // the account with that login.
            if ("anonymous".Equals(_login, StringComparison.InvariantCultureIgnoreCase))
                _login = "#$^&nonsenselogin&^$#";
            Condition cond = new FENDANIA.Portal.Data.SqlEntityCondition("Email", _email, ComparsionOperator.Equals);
            // An empty login leaves the lookup to email alone; for example, an email shared by two
            // accounts with no login gives two results and ends in the last branch below.
            if (!string.IsNullOrEmpty(_login))
                cond = cond.And(new FENDANIA.Portal.Data.SqlEntityCondition("Login", _login, ComparsionOperator.Equals));
            IUser[] ulist = EntityHelper.GetEntities<IUser>(cond);
            // Only an exact single match raises the event, which receives this control and the
            // user.
            if (ulist != null && ulist.Length == 1)
            {
                _user = ulist[0];
                PortalController.Logging.LogItem(LogItemTypes.Information, "NewPassword", null, "New password event invoked", null);
                PortalController.Events.Invoke<INewPasswordEvent>(new NewPasswordEvent(this, _user));
            }
            else if (ulist == null)
            {
                PortalController.Logging.LogItem(LogItemTypes.Information, "NewPassword", null,
                    string.Format("Mail has not been sent, user not found. Email: \"{0}\", Login: \"{1}\".", _email, _login), null);
                // With NewPasswordInformNonExisting off, execution falls through and the same sent
                // confirmation is shown as for a match.
                if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("NewPasswordInformNonExisting")))
                {
                    _step = 1;
                    Controls.Add(new LiteralControl(string.Format("<div class=\"NewPasswordLoginNotFound\">{0}</div>",
                        PortalController.Globalization.GetText("Text.LoginNotFound", "Uživatelský účet nenalezen."))));
                    return;
                }
            }
            else
            {
                // Covers any non-null result other than exactly one user, that is zero or several.
                PortalController.Logging.LogItem(LogItemTypes.Information, "NewPassword", null,
                    string.Format("Multiple users found. Email: \"{0}\", Login: \"{1}\".", _email, _login), null);
                if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("NewPasswordInformNonExisting")))
                {
                    _step = 1;
                    string notFound = PortalController.Globalization.GetText("Text.LoginNotFound", "Uživatelský účet nenalezen.");
                    // The extra sentence asks the visitor to fill in all values when the login was
                    // left empty.
                    if (string.IsNullOrEmpty(_login))
                        notFound += " Vyplňte prosím všechny hodnoty.";
                    Controls.Add(new LiteralControl(notFound));
                    return;
                }
            }
            // Removes the input form so only the confirmation remains; NewPasswordSent.htm is used
            // when it exists, otherwise a localized text plus, on the login page, a login link.
            Controls.Clear();
            TemplateHelper thelper = new TemplateHelper(Page, FunctionModule.QIPortal, "NewPasswordSent.htm", unknownToken);
            Control c;
            if (thelper.GetTemplateInfo() != null)
            {
                c = thelper.Process();
            } else {
                string text = PortalController.Globalization.GetText("Text.NewPasswordSent", "Na uvedený mail byly zaslány instrukce pro zadání nového hesla.");
                c = new LiteralControl(text);
                if (PortalController.Navigation.IsOnLoginPage())
                {
                    Control wrapper = new Control();
                    wrapper.Controls.Add(c);
                    // Processes an inline template string, so the FunctionLink token renders
                    // through the same handler chain.
                    Control e = thelper.Process("<div class=\"LoginLink\">[FunctionLink::Function=Login]</div>");
                    if (e != null)
                        wrapper.Controls.Add(e);
                    c = wrapper;
                }
            }
            Controls.Add(c);
        }

        private void nextStep()
        {
            List<Control> editControls = new List<Control>();
            findEditControls(this, editControls);
            if (!checkForRequiredFields(editControls))
                return;
            for (int i = 0; i < editControls.Count; i++)
            {
                Control ctrl = editControls[i];
                string attr = ctrl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
                if ("User.Email".Equals(attr, StringComparison.InvariantCultureIgnoreCase))
                {
                    _email = ctrl.GetControlValue();
                }
                if ("User.Login".Equals(attr, StringComparison.InvariantCultureIgnoreCase))
                {
                    _login = ctrl.GetControlValue();
                }
            }
            switch (_step)
            {
                case 1:
                    sendMail();
                    break;
                case 3:
                    finishReset();
                    break;
            }
        }

        private void createNewPasswordForm(string token)
        {
            // Step 3 is set even when the token resolves to no user, in which case nothing is
            // rendered; an expired link throws from getUserFromToken.
            _step = 3;
            IQIUser user = getUserFromToken(token);
            if (user == null) return;
            TemplateHelper thelper = new TemplateHelper(Page, FunctionModule.QIPortal, "NewPasswordSet.htm", unknownToken);
            Control c = thelper.Process();
            this.Controls.Add(c);
        }

        private void finishReset()
        {
            // Each password box is looked up among direct children first, with a recursive search
            // by ID as the fallback.
            TextBox textbox1 = _passwordPanel.FindControl(TemplateHelper.InputFieldPrefix + "User_Password") as TextBox;
            if (textbox1 == null)
            {
                textbox1 = Utils.FindControlByID(_passwordPanel, TemplateHelper.InputFieldPrefix + "User_Password", true) as TextBox;
            }
            TextBox textbox2 = _passwordPanel.FindControl(TemplateHelper.InputFieldPrefix + "User_PasswordConfirm") as TextBox;
            if (textbox2 == null)
            {
                textbox2 = Utils.FindControlByID(_passwordPanel, TemplateHelper.InputFieldPrefix + "User_PasswordConfirm", true) as TextBox;
            }
            // Mismatched passwords end the step silently, with no message from the server.
            if (textbox1.Text != textbox2.Text)
                return;
            string token = Request["token"];
            // The token is resolved again on submit, so the active and expiry checks run both when
            // the form is shown and when it is saved.
            IQIUser user = getUserFromToken(token);
            if (user == null || (user.Active != (int)UsersActive.Active && user.Active != (int)UsersActive.NotActiveTmp))
                return;
            IOrganization org = null;
            IOrganization org2 = null;
            IPerson person = null;
            org = user.Organization;
            // A positive ShippingAddressIC loads a second organization by that IC and U pair,
            // which is passed to the registration XML builder alongside the first.
            if (org != null && (org as IQIOrganization).ShippingAddressIC > 0)
            {
                org2 = PortalController.Entity.GetEntityByICU<IOrganization>((org as IQIOrganization).ShippingAddressIC, (org as IQIOrganization).ShippingAddressU);
            }
            person = user.Person;
            // ClearPassword is set before XMLRegistrationData is built, so the XML is generated
            // with the new password.
            user["ClearPassword"] = textbox1.Text;
            user["XMLRegistrationData"] = PortalController.Registrations.Controller.GetRegistrationXml(user, org, org2, person);
            // If building the XML changed ClearPassword, the typed text is assigned again and the
            // XML is rebuilt once more.
            if (!textbox1.Text.Equals(user["ClearPassword"]))
            {
                user["ClearPassword"] = textbox1.Text;
                user["XMLRegistrationData"] = PortalController.Registrations.Controller.GetRegistrationXml(user, org, org2, person);
            }
            // ProcessStatus is reset to 0 before the single save of all changes.
            user["ProcessStatus"] = 0;
            EntityHelper.SaveEntity(user);
            // With LoginAfterNewPassword on, the user is logged in with the new password and sent
            // to MainPage; PersistentTicket defaults to true.
            if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "LoginAfterNewPassword")))
            {
                bool persistent = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("Authentication", "PersistentTicket", "true"));
                string ticket;
                PortalController.Security.Login(user, textbox1.Text, persistent, true, out ticket);
                PortalController.Navigation.RedirectToFunction("MainPage");
            }
            else {
                // Otherwise the form is replaced by NewPasswordCompleted.htm or, without that
                // template, by a localized text with a login link on the login page.
                this.Controls.Clear();
                TemplateHelper thelper = new TemplateHelper(Page, FunctionModule.QIPortal, "NewPasswordCompleted.htm", unknownToken);
                Control c;
                if (thelper.GetTemplateInfo() != null)
                {
                    c = thelper.Process();
                }
                else {
                    string text = PortalController.Globalization.GetText("Text.NewPasswordCompleted", "Vaše heslo bylo nastaveno, nyní se můžete přihlásit.");
                    c = new LiteralControl(text);
                    if (PortalController.Navigation.IsOnLoginPage())
                    {
                        Control wrapper = new Control();
                        wrapper.Controls.Add(c);
                        Control e = thelper.Process("<div class=\"LoginLink\">[FunctionLink::Function=Login]</div>");
                        if (e != null)
                            wrapper.Controls.Add(e);
                        c = wrapper;
                    }
                }
                this.Controls.Add(c);
            }
        }

        private IQIUser getUserFromToken(string token)
        {
            DateTime sentTime;
            // The token carries the login and the time it was generated, and both are recovered
            // here.
            string login = PortalController.Security.GetLoginFromToken(token, out sentTime);
            Condition cond = new FENDANIA.Portal.Data.SqlEntityCondition("Login", login, ComparsionOperator.Equals);
            IQIUser user = EntityHelper.GetEntity<IUser>(cond) as IQIUser;
            // Only Active and NotActiveTmp accounts can use a token; all others yield null.
            if (user == null || (user.Active != (int)UsersActive.Active && user.Active != (int)UsersActive.NotActiveTmp))
            {
                return null;
            }
            // The expiry applies only to Active accounts. Example: a token sent at 10:00 with the
            // default timeout of 2 is accepted until 12:00 and throws NewPwdLinkExpired
            // afterwards; a timeout of 0 or less, or DevelopmentPortal set true, disables the
            // check.
            if (user.Active != (int)UsersActive.NotActiveTmp)
            {
                int timeout;
                if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "NewPasswordTimeout", "2"), out timeout))
                {
                    timeout = 2; // 2 hours by default
                }
                if (timeout > 0 && (DateTime.Now > sentTime.AddHours(timeout)) && !PortalController.Configuration.GetConfigurationValue("DevelopmentPortal").ToBool())
                {
                    throw new DisplayableException("NewPwdLinkExpired", PortalController.Globalization.GetText("Text.NewPasswordTimeout", "Platnost odkazu pro zadání nového hesla vypršela."));
                }
            }
            return user;
        }

        private bool checkForRequiredFields(IList<Control> edits)
        {
            bool ctrl_ok = true;
            for (int i = 0; i < edits.Count; i++)
            {
                Control ctrl = edits[i];
                // Field IDs encode the attribute: underscores stand for dots, ^d^ for a dollar
                // sign and ^u^ for a literal underscore, so the prefix plus User_Custom^u^Name
                // decodes to User.Custom_Name.
                string attr = ctrl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
                IValidator validator = this.FindControlByID("validator_" + ctrl.ID, true) as IValidator;
                // Without a validator, only a ^none^...^req^ checkbox is enforced and must be
                // checked; every other such field passes.
                if (validator == null)
                {
                    if (attr.StartsWith("^none^"))
                    {
                        if (attr.EndsWith("^req^"))
                        {
                            if (ctrl is CheckBox)
                            {
                                if (!(ctrl as CheckBox).Checked)
                                {
                                    return false;
                                }
                            }
                        }
                    }
                    continue;
                }
                validator.Validate();
                // The first failing validator returns false at once, so the captcha is checked
                // only after all fields pass.
                if (!validator.IsValid) return false;
            }
            if (_captcha != null)
            {
                _captcha.Validate();
                ctrl_ok = _captcha.IsValid;
                if (!ctrl_ok && _focusField == null)
                {
                    _focusField = _captcha.GetControl();
                }
            }
            return ctrl_ok;
        }
        #endregion

        #region Template processing

        private Control unknownToken(TokenInfo tokenInfo)
        {
            TemplateHelper thelper = TemplateHelper.GetInstanceFromToken(tokenInfo);
            // Tokens in a hidden template section produce no control.
            if (thelper != null && !thelper.IsCurrentVisible)
            {
                return null;
            }
            string tname = tokenInfo.TokenName.ToLowerInvariant();
            if (tname.Equals("captcha"))
            {
                tokenInfo.Handled = true;
                // Kept in a field so checkForRequiredFields can validate it on postback.
                _captcha = CommonTemplateTokenHandlers.CreateCaptchaControl(tokenInfo);
                Control c = _captcha.GetControl();
                return c;
            }
            if (tname.Equals("newpasswordtoken"))
            {
                tokenInfo.Handled = true;
                // Both token handlers depend on _user, which stays null unless sendMail found
                // exactly one account.
                return new LiteralControl(PortalController.Security.GenerateNewPasswordToken(_user));
            }
            if (tname.Equals("newpasswordlink"))
            {
                tokenInfo.Handled = true;
                IQIFunction func = PortalController.Functions.GetFunction("NewPassword");
                // The link points at the page of the NewPassword function with a token parameter,
                // which OnInit reads to open step 3.
                string link = tokenInfo.Page.ResolveClientUrl(string.Format("~/{0}.aspx?token={1}", TELVINIA.Web.Utils.CreateWebName(func.Name, "default"), PortalController.Security.GenerateNewPasswordToken(_user)));
                return new LiteralControl(link);
            }
            if (tname.Equals("password") || tname.Equals("passworddialog"))
            {
                tokenInfo.Handled = true;
                // The IDs of the two boxes must match the lookups in finishReset; the PwdNoMatch
                // label starts with display none, and nothing in this control changes that.
                _passwordPanel = new PlaceHolder();
                _passwordPanel.EnableViewState = false;
                TextBoxEx pwdCtrl = new TextBoxEx();
                pwdCtrl.ID = TemplateHelper.InputFieldPrefix + "User_Password";
                pwdCtrl.TextMode = TextBoxMode.Password;
                pwdCtrl.AutoCompleteType = AutoCompleteType.Disabled;
                pwdCtrl.CssClass = "Normal";
                pwdCtrl.EmptyValueText = getText("Text.NewPassword", "Nové heslo");
                pwdCtrl.ToolTip = pwdCtrl.EmptyValueText;
                pwdCtrl.Required = true;
                _passwordPanel.Controls.Add(pwdCtrl);
                _passwordPanel.Controls.Add(new LiteralControl("<br/>"));

                pwdCtrl = new TextBoxEx();
                pwdCtrl.ID = TemplateHelper.InputFieldPrefix + "User_PasswordConfirm";
                pwdCtrl.TextMode = TextBoxMode.Password;
                pwdCtrl.AutoCompleteType = AutoCompleteType.Disabled;
                pwdCtrl.CssClass = "Normal";
                pwdCtrl.EmptyValueText = getText("Text.PasswordConfirm", "Potvrzení hesla");
                pwdCtrl.ToolTip = pwdCtrl.EmptyValueText;
                pwdCtrl.Required = true;
                _passwordPanel.Controls.Add(pwdCtrl);

                Label noMatch = new Label();
                noMatch.ID = "PwdNoMatch";
                noMatch.Attributes["style"] = "padding-left: 10px; color: red; font-size: 14px; display: none;";
                noMatch.Text = getText("Text.PasswordNotSame", "Hesla nejsou totožná");
                noMatch.CssClass = "Normal";
                _passwordPanel.Controls.Add(noMatch);
                return _passwordPanel;
            }
            // Outside the login page, nextstep falls through to the common handler.
            if (tname.Equals("nextstep") && PortalController.Navigation.IsOnLoginPage())
            {
                tokenInfo.Handled = true;
                return CommonTemplateTokenHandlers.BuildNavigationControl(PortalController.Navigation.GetItem("NewPassword"), tokenInfo, true);
            }
            return CommonTemplateTokenHandlers.ProcessToken(tokenInfo);
        }
        #endregion
        /// <summary>
        /// Called with the token that placed this control; it must run before OnInit for the
        /// LoginDialog check to take effect.
        /// </summary>
        public void SetToken(TokenInfo tokenInfo)
        {
            _tokenInfo = tokenInfo;
        }
        /// <summary>
        /// Empty override, so calls through this method leave the page title unchanged.
        /// </summary>
        protected override void setPageTitle(string title, bool force) {}
    }
}
