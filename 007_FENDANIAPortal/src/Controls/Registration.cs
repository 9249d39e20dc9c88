/*
 * Builds a user registration form, or an account-settings form for a signed-in user, from an HTML
 * template, then turns the posted values into a dictionary that the registration controller uses
 * to build and save user, organization, person and shipping entities. The constructor and OnInit
 * resolve the user and set _settings, which switches most behaviour between creating a new account
 * and editing an existing one. While the template is processed, unknownToken builds the password,
 * control-answer, captcha and person/organization selector controls, and tokenProcessed attaches
 * address autocomplete to address inputs. The login box posts back asynchronously to check the
 * name, and OnPreRender registers client scripts for section visibility, focus and the Enter key.
 * finishRegistration validates, saves the user in a transaction, may log the new user in, and
 * redirects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Drawing;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Extensions;
using TELVINIA.Web;
using TELVINIA.Web.Controls;
using TELVINIA.Web.Controls.Captcha;

using FENDANIA.Portal;
using FENDANIA.Portal.Entities;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Web;
using System.Text.RegularExpressions;



namespace FENDANIA.Portal.Controls
{
    /// <summary>
    /// Page control that serves both the registration function and the login-settings function;
    /// which one depends on whether a signed-in, non-anonymous user exists.
    /// </summary>
    public class Registration : QIUserControl
    {
        /// <summary>
        /// Created in OnInit for the Registration.htm template; its token callbacks fill the panel
        /// and captcha fields below during Process.
        /// </summary>
        private TemplateHelper _template;

        /// <summary>
        /// Container for the processed template and for the error label; OnInit creates it when the
        /// markup does not declare it.
        /// </summary>
        protected System.Web.UI.WebControls.PlaceHolder regForm;

        /// <summary>
        /// Submit button; when the markup does not bind it, OnInit looks it up by ID and hooks
        /// finishRegistration to its Click.
        /// </summary>
        protected System.Web.UI.WebControls.Button submit;

        /// <summary>
        /// When false, finishRegistration returns at once and nothing is validated or saved.
        /// </summary>
        protected bool UserValidation = true;

        /// <summary>
        /// When true, OnLoad returns before doing any work.
        /// </summary>
        protected bool isConfirmation = false;

        /// <summary>
        /// Set by unknownToken only in registration mode; when present, its radio buttons decide
        /// between registering a person and an organization, otherwise the DefaultUserType setting
        /// decides.
        /// </summary>
        private System.Web.UI.WebControls.PlaceHolder _orgPersonSelector = null;

        /// <summary>
        /// Holds the original-password box (settings mode only), the new and confirmation password
        /// boxes and the mismatch label; finishRegistration reads these boxes from it.
        /// </summary>
        private System.Web.UI.WebControls.PlaceHolder _passwordPanel = null;

        /// <summary>
        /// Holds the control-answer box and, when an answer is required, its validator;
        /// finishRegistration also looks for the login validator inside it.
        /// </summary>
        private System.Web.UI.WebControls.PlaceHolder _controlAnswerPanel = null;

        /// <summary>
        /// Label placed right after the login box to show login-name errors; created only in
        /// registration mode.
        /// </summary>
        private System.Web.UI.WebControls.Label _checkLoginLbl = null;


        /// <summary>
        /// The user whose data the form shows; OnInit reloads it from the database by IC and U, or
        /// loads the LoginType 1 user when no one is signed in.
        /// </summary>
        private IQIUser _user = null;

        /// <summary>
        /// True when an existing, non-anonymous user is editing account settings; false for a new
        /// registration.
        /// </summary>
        private bool _settings = false;

        /// <summary>
        /// Error text set by finishRegistration when it stops early; OnPreRender shows it at the
        /// top of regForm.
        /// </summary>
        private string _errMessage = null;

        /// <summary>
        /// First control that failed validation; OnPreRender focuses it in preference to the first
        /// editable text box.
        /// </summary>
        private Control _focusField = null;

        /// <summary>
        /// From configuration; when true, recipient address boxes stay editable and settings mode
        /// does not show the organization section for an organization user.
        /// </summary>
        private bool _usePersonData;

        /// <summary>
        /// Captcha created for a "captcha" template token; checkForRequiredFields validates it
        /// after the field validators.
        /// </summary>
        private ICaptchaControl _captcha = null;

        /// <summary>
        /// Whatever control sits immediately after the login box in its parent, taken as its
        /// validator; it is revalidated on every async postback.
        /// </summary>
        private IValidator _loginTBValidator = null;

        /// <summary>
        /// Autocomplete parameters for the main address group; passed by ref so the provider can
        /// update them while controls are created.
        /// </summary>
        private FENDANIA.Portal.Entities.AddressAutocompleteJavascriptParameters _adressValidatorJavascriptParameters;
        /// <summary>
        /// Same kind of parameters for the recipient address group, kept apart so the two address
        /// blocks run separate client scripts.
        /// </summary>
        private FENDANIA.Portal.Entities.AddressAutocompleteJavascriptParameters _adressValidatorJavascriptParametersRecipient;
        /// <summary>
        /// Provider that creates autocomplete controls for address inputs; the constructor fills it
        /// from the service container and the setter can replace it.
        /// </summary>
        public IAddressAutocompleteProvider AddressAutocompleteProvider
        {
            get
            {
                return _addressAutocompleteProvider;
            }
            set
            {
                _addressAutocompleteProvider = value;
            }
        }


        private IAddressAutocompleteProvider _addressAutocompleteProvider;

        /// <summary>
        /// Display attribute chosen for the main country input, kept so the injected country script
        /// uses the same one.
        /// </summary>
        private string _CountryDisplayAttribute;
        /// <summary>
        /// Display attribute chosen for the recipient country input.
        /// </summary>
        private string _RecipientCountryDisplayAttribute;

        /// <summary>
        /// Every country loaded once in the constructor; used to look up a country by IC and U and
        /// to build the country scripts.
        /// </summary>
        private IEnumerable<QICountry> _qiCountries;
        /// <summary>
        /// Runs before any child control exists: resolves the current user, makes sure the
        /// autocomplete services are registered, picks the provider and sets up the two client-side
        /// validator names.
        /// </summary>
        public Registration()
        {
            _user = PortalController.GetUser() as IQIUser;
            _settings = _user != null && !_user.IsAnonymous;
            // Services are registered only once; later instances see IsRegistered and skip this.
            if (!FENDANIA.Portal.Web.AddressAutocompleteConfig.IsRegistered)
            {
                FENDANIA.Portal.Web.AddressAutocompleteConfig.RegisterServices();
            }

            // The provider comes from the service container that RegisterServices filled.
            if (_addressAutocompleteProvider == null)
            {
                _addressAutocompleteProvider =
                    ServiceContainer.CurrentServiceContainer.GetService<IAddressAutocompleteProvider>();
            }
            _adressValidatorJavascriptParameters = new FENDANIA.Portal.Entities.AddressAutocompleteJavascriptParameters();
            _adressValidatorJavascriptParametersRecipient = new FENDANIA.Portal.Entities.AddressAutocompleteJavascriptParameters();
            // These names are the client-side objects the autocomplete script uses, one for each
            // address group.
            _adressValidatorJavascriptParameters.JavascriptName = "AddressValidator";
            _adressValidatorJavascriptParametersRecipient.JavascriptName = "RecipientAddressValidator";
            _adressValidatorJavascriptParameters.IsRegistered = false;
            _adressValidatorJavascriptParametersRecipient.IsRegistered = false;

            // The factory instance returned by GetInstance is cast back to the SQL factory to read
            // every country entity.
            var countriesFactory = new QICountriesSQLFactory();
            var qicountriesfactory = countriesFactory.GetInstance() as QICountriesSQLFactory;
            _qiCountries = qicountriesfactory.GetAllEntities();
        }

        /// <summary>
        /// Page title for the function: the configured Registration name for new users,
        /// LoginSettings when editing; the second argument is the fallback text.
        /// </summary>
        public override string ControlName
        {
            get
            {
                if (!_settings)
                    return PortalController.Functions.GetFunctionName("Registration", "Registrace");
                else
                    return PortalController.Functions.GetFunctionName("LoginSettings", "Nastavení účtu");
            }
        }

        /// <summary>
        /// Either activates an account from a confirmation link or builds the form; on the
        /// confirmation path base.OnInit is not called and no template is processed.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // The User.UsePersonRecipientData key wins; the older UsePersonRecipientData key is
            // read only when the first one returns null.
            this._usePersonData = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData") ?? PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));
            // pokud je tohle registrace na zaklade linku v mailove zprave k potvrzeni registrace, provede se pouze aktivace usera
            // jinak formular pro zadani finalniho nastaveni pri registraci apod.
            if ("1".Equals(Request["Confirm"]))
            {
                confirmUser();
            }
            else
            {
                // The autocomplete client script is included only when the form is built, passing
                // both the minified and the full script names.
                PortalController.WebPage.RegisterScriptInclude(FunctionModule.QIPortal, PortalController.WebPage.Instance, "AddressAutocomplete", "QIPortal.addressAutocomplete.min.js", "QIPortal.addressAutocomplete.js");
                try
                {
                    // Recursive search, so the button can sit anywhere below this control.
                    if (submit == null)
                        submit = Utils.FindControlByID(this, "submit", true) as Button;

                    base.OnInit(e);

                    bool auto = false;
                    // Created here so later steps always have a container, even when the markup
                    // has none.
                    if (regForm == null)
                    {
                        regForm = new PlaceHolder();
                        regForm.ID = "regForm";
                        this.Controls.Add(regForm);
                    }

                    // While the ExternalLogins import runs, the form is replaced by a notice,
                    // submit is hidden and NextStepEnabled is cleared, so OnLoad hides the
                    // next-step control too.
                    if ("ExternalLogins".Equals(PortalController.CurrentImport))
                    {
                        Label lbl = new Label();
                        lbl.Text = getText("Text.RunningLoginSync", "Je nám líto, ale probíhá synchronizace uživatelských účtů. Vaše registrační údaje není možné editovat. Zkuste prosím později.");
                        regForm.Controls.Add(lbl);
                        if (submit != null)
                            submit.Visible = false;
                        NextStepEnabled = false;
                        return;
                    }

                    // Second attempt in case the constructor ran before a user was available.
                    if (_user == null)
                    {
                        _user = PortalController.GetUser() as IQIUser;
                        _settings = _user != null && !_user.IsAnonymous;
                    }

                    // Without a user the form is based on the user entity with LoginType 1;
                    // otherwise the user is reloaded by IC and U so the form shows stored data
                    // rather than the cached object.
                    if (_user == null)
                        _user = EntityHelper.GetEntity<IUser>("LoginType", 1) as IQIUser;
                    else
                    {
                        Condition userCondition = PortalUtils.AddICUCondition(_user.IC, _user.U);
                        _user = EntityHelper.GetEntity<IUser>(userCondition) as IQIUser;
                    }

                    // pokud probíha synchronizace uživatelských účtů editace není možná
                    if (!_user.IsPropertyEmpty("ProcessStatus") && (int)_user["ProcessStatus"] == 1)
                    {
                        Label lbl = new Label();
                        lbl.Text = getText("Text.RunningLoginSync", "Je nám líto, ale probíhá synchronizace uživatelských účtů. Vaše registrační údaje není možné editovat. Zkuste prosím později.");
                        regForm.Controls.Add(lbl);
                        if (submit != null)
                            submit.Visible = false;
                        NextStepEnabled = false;
                        return;
                    }

                    // Recomputed because _user may have been replaced; a LoginType 1 user that is
                    // anonymous keeps the control in registration mode.
                    _settings = _user != null && !_user.IsAnonymous;
                    if (_settings)
                        FunctionName = "LoginSettings";
                    else
                        FunctionName = "Registration";

                    // zkontroluju, zda má aktuální uživatel přístup k této funkci - jinak ukončí zpracování požadavku
                    checkFunctionAccessRights();

                    // The template file is read from the module path; unknownToken builds the
                    // tokens that the template helper itself does not handle.
                    string moduleDir = getModulePath();
                    _template = new TemplateHelper(Page, moduleDir, "Registration.htm", unknownToken, null, null);
                    if (_settings)
                    {
                        // Only in settings mode is the user bound as the User entity, so the
                        // inputs show current values; in registration they start empty.
                        _template.AddEntity("User", _user);
                    }
                    // Must be set before Process, since tokenProcessed is called for each token
                    // during processing.
                    _template.TokenProcessedHandler = tokenProcessed;

                    // During this call unknownToken and tokenProcessed fill _captcha,
                    // _passwordPanel, _controlAnswerPanel and _orgPersonSelector.
                    Control control = _template.Process();


                    if (control != null)
                        regForm.Controls.Add(control);

                    // Input IDs are the template prefix plus entity and property joined by an
                    // underscore, here User_Login.
                    TextBox loginTB = Utils.FindControlByID(regForm, TemplateHelper.InputFieldPrefix + "User_Login", true) as TextBox;
                    if (loginTB != null)
                    {
                        // With auto false, the login box is read-only in settings mode and gets
                        // the live duplicate check in registration mode.
                        if (auto)
                        {
                            loginTB.TextChanged += loginTB_TextChanged;
                            loginTB.AutoPostBack = true;
                        }
                        else
                        {
                            if (_settings)
                            {
                                // An existing account cannot change its login name.
                                loginTB.ReadOnly = true;
                                loginTB.Enabled = false;
                            }
                            else
                            {
                                // Registration starts with an empty login box.
                                loginTB.Text = "";                         
                                int idx = loginTB.Parent.Controls.IndexOf(loginTB);
                                _checkLoginLbl = new Label();
                                _checkLoginLbl.ID = "checkLoginLbl";
                                _checkLoginLbl.Text = "";
                                _checkLoginLbl.Style.Add("padding-left", "10px;");
                                // The validator is read at idx + 1 before the label is inserted
                                // there; after AddAt that slot would hold the label instead.
                                _loginTBValidator = loginTB.Parent.Controls[loginTB.Parent.Controls.IndexOf(loginTB) + 1] as IValidator;
                                loginTB.Parent.Controls.AddAt(idx + 1, _checkLoginLbl);                           
                                // A changed login posts back and runs loginTB_TextChanged, which
                                // checks the characters and looks for duplicates.
                                loginTB.TextChanged += loginTB_TextChanged;
                                loginTB.AutoPostBack = true;
                                // Script that runs ahead of the auto-postback call and returns
                                // early, skipping the postback, when the value still equals the
                                // one the page was rendered with.
                                loginTB.Attributes["onchange"] = "let e=arguments[0]; if (e.target.defaultValue == e.target.value) { return true; }";

                                // Turns off focus-on-error for the login validator, or for each
                                // inner validator of a composite one; focus after a login check is
                                // set by the script from setLoginErrorMsg.
                                CompositeValidator compositeValidator = _loginTBValidator as CompositeValidator;
                                if (compositeValidator != null)
                                {
                                    if (compositeValidator.Validators != null)
                                        compositeValidator.Validators.ToList().ForEach(i => i.SetFocusOnError = false);
                                }
                                else if ((_loginTBValidator as BaseValidator) is BaseValidator)
                                {
                                    ((_loginTBValidator as BaseValidator)).SetFocusOnError = false;
                                }

                                // Wraps the login box in an update panel so its postback is
                                // partial; the validator is moved into the same panel so its
                                // message refreshes with the box.
                                Control loginAjaxControl = PortalController.WebPage.CreateAjaxUpdatePanelControl(loginTB);
                                if (loginAjaxControl as UpdatePanel is UpdatePanel)
                                {
                                    if (_loginTBValidator != null)
                                    {
                                        ((UpdatePanel)loginAjaxControl).ContentTemplateContainer.Controls.Add(_loginTBValidator as Control);    
                                    }
                                     
                                    ((UpdatePanel)loginAjaxControl).RenderMode = UpdatePanelRenderMode.Inline;
                                }

                                // The message label gets its own inline panel with UpdateMode
                                // Always, so it is refreshed on every async postback, including
                                // the one raised by the login box.
                                Control checkLoginAjaxMessage = PortalController.WebPage.CreateAjaxUpdatePanelControl(_checkLoginLbl);
                                if (checkLoginAjaxMessage as UpdatePanel is UpdatePanel)
                                {
                                    ((UpdatePanel)checkLoginAjaxMessage).RenderMode = UpdatePanelRenderMode.Inline;
                                    ((UpdatePanel)checkLoginAjaxMessage).UpdateMode = UpdatePanelUpdateMode.Always;
                                }
                            }
                        }
                    }

                    if (!auto)
                    {
                        // The submit button is labelled from the OK text and runs
                        // finishRegistration when clicked.
                        if (submit != null)
                        {
                            submit.Text = getText("Text.OK", "OK");
                            submit.Click += finishRegistration;
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Errors while building the form are logged and rethrown so the page still
                    // fails.
                    PortalController.Logging.LogException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Handles async postbacks, hides the next-step control when the form is blocked, and runs
        /// the submit logic when navigation asks for the next step.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (isConfirmation)
                return;
            try
            {
                base.OnLoad(e);

                // An async postback comes from the login box; only the login validator is rerun so
                // its message updates, and the rest of the load is skipped.
                if (ScriptManager.GetCurrent(this.Page).IsInAsyncPostBack)
                {
                    if (_loginTBValidator != null)
                        _loginTBValidator.Validate();
                    return;
                }

                // pokud nemam zobrazit formular, je treba skryt tlacitko OK
                if (!NextStepEnabled)
                {
                    Control nextStepControl = getNextStepControl();
                    if (nextStepControl != null)
                        nextStepControl.Visible = false;
                }
                else if ("Next".Equals(navigationAction))
                    finishRegistration(this, new EventArgs());
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                    return;                     // aborted exception -> redirect -> not a real exception

                PortalController.Logging.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Registers client scripts that depend on final control IDs and state: password match
        /// check, person/organization section visibility, focus, login blur handling, the error
        /// label and Enter-key submission.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);

                // ClientIDs are final only now, so the confirm box's onblur check is wired here
                // with the IDs of the new-password box and the mismatch label.
                if (_passwordPanel != null)
                {
                    // pokud není heslo vyplněno -> nemusí je zadávat znovu
                    TextBox newPasswordTextBox = Utils.FindControlByID(_passwordPanel, TemplateHelper.InputFieldPrefix + "User_Password", true) as TextBox;
                    TextBox passwordConfirmTextBox = Utils.FindControlByID(_passwordPanel, TemplateHelper.InputFieldPrefix + "User_PasswordConfirm", true) as TextBox;
                    Label pwdNoMatch = Utils.FindControlByID(_passwordPanel, "PwdNoMatch", true) as Label;
                    passwordConfirmTextBox.Attributes["onblur"] = "QIPortalAPI.checkNewPasswordValues(event, this, document.getElementById('" + newPasswordTextBox.ClientID + "'), document.getElementById('" + pwdNoMatch.ClientID + "'));";
                }

                // DefaultUserType is 0 when the setting is missing or not a number.
                string defType = PortalController.Configuration.GetConfigurationValue(null, "DefaultUserType");
                int defaultUserType;
                if (!Int32.TryParse(defType, out defaultUserType))
                    defaultUserType = 0;

                if (_orgPersonSelector != null)
                {
                    RadioButton personSel = Utils.FindControlByID(_orgPersonSelector, "PersonSelector", true) as RadioButton;
                    RadioButton orgSel = Utils.FindControlByID(_orgPersonSelector, "OrgSelector", true) as RadioButton;

                    // After a postback the radio selection overrides the configured default:
                    // organization selected gives 1, person gives 0.
                    if (Page.IsPostBack) // uz bylo stisknuto nejake tlacitko, je treba zjistit aktualni stav
                        defaultUserType = orgSel.Checked ? 1 : 0;

                    // Only type 1 selects the organization radio and passes true to the client
                    // script; any other value keeps the person radio checked.
                    string showDivPerson = "false";
                    if (defaultUserType == 1)
                    {
                        personSel.Checked = false;
                        orgSel.Checked = true;
                        showDivPerson = "true";
                    }
                    // Switching the radio button changes the visible sections on the client
                    // without a postback.
                    personSel.Attributes["onclick"] = "QIPortal.selectRegUserType(false)";
                    orgSel.Attributes["onclick"] = "QIPortal.selectRegUserType(true)";

                    PortalController.WebPage.RegisterDocReadyScript("hideSelector",
                        "\n QIPortalAPI.selectRegUserType(" + showDivPerson + ");\n");
                }
                else
                {
                    // In settings mode the type comes from the user: an organization IC above zero
                    // (when person data are not used) gives 1, and with a person IC as well it
                    // gives 2; for example OrganizationIC 5 and PersonIC 7 give 2.
                    if (_settings)
                    {
                        defaultUserType = 0;
                        bool showOrg = false;
                        if (_user.OrganizationIC > 0 && !_usePersonData)
                        {
                            showOrg = true;
                            defaultUserType = 1;
                            if (_user.PersonIC > 0)
                                defaultUserType = 2;
                        }
                        // Passes true only when the organization side applies; the same script key
                        // is used as in the selector branch.
                        PortalController.WebPage.RegisterDocReadyScript("hideSelector",
                            string.Format("\n QIPortalAPI.selectRegUserType({0});\n", showOrg.ToString().ToLowerInvariant()));
                    }
                }

                string divOrg = "#regForm_Organization";
                string divClassOrg = ".regFormOrganization";

                string divPerson = "#regForm_Person";
                string divClassPerson = ".regFormPerson";

                // Type 0 hides #regForm_Person and displays #regForm_Organization, each with its
                // class selector; type 1 swaps the two.
                string showDiv = divOrg;
                string showDivClass = divClassOrg;
                string hideDiv = divPerson;
                string hideDivClass = divClassPerson;

                if (defaultUserType == 1)
                {
                    showDiv = divPerson;
                    showDivClass = divClassPerson;
                    hideDiv = divOrg;
                    hideDivClass = divClassOrg;
                }

                // Types 0 and 1 hide one section and display the other; type 2 displays both and
                // makes the organization boxes read-only.
                if (defaultUserType < 2)
                    PortalController.WebPage.RegisterDocReadyScript("hideDiv",
                        string.Format("QIPortalAPI.hideElem('{0}', '{1}'); QIPortalAPI.displayElem('{2}', '{3}');", hideDiv, hideDivClass, showDiv, showDivClass));
                else if (defaultUserType == 2)
                {
                    disableOrganizationControls();
                    PortalController.WebPage.RegisterDocReadyScript("showDivs",
                        string.Format("QIPortalAPI.displayElem('{0}', '{1}'); QIPortalAPI.displayElem('{2}', '{3}');", hideDiv, hideDivClass, showDiv, showDivClass));
                }

                // A control that failed validation is focused first; otherwise the first enabled,
                // writable text box.
                Control fieldToFocus = _focusField;
                if (fieldToFocus == null)
                    fieldToFocus = findFocusableControl();
                if (fieldToFocus != null)
                    PortalController.WebPage.RegisterDocReadyScript("setFocus",
                        string.Format("QIPortalAPI.setFocus('{0}');", fieldToFocus.ClientID));

                TextBox loginTB = Utils.FindControlByID(regForm, TemplateHelper.InputFieldPrefix + "User_Login", true) as TextBox;


                if (loginTB != null)
                {
                    PortalController.WebPage.RegisterDocReadyScript("setOnBlur",
                        string.Format("\n QIPortalAPI.setOnBlur('{0}');\n", loginTB.ClientID));
                }

                // Inserted at index 0 so the message appears above the form.
                if (!string.IsNullOrEmpty(_errMessage))
                {
                    Label lblError = new Label();
                    lblError.CssClass = "Normal ErrorMessage RegErrMessage";
                    lblError.Text = _errMessage;
                    regForm.Controls.AddAt(0, lblError);
                }

                // Enter in any text box triggers the next-step control, or the submit button when
                // there is none, and only while that control is visible.
                Control nextStepControl = getNextStepControl();
                if (nextStepControl == null)
                    nextStepControl = submit;

                if (nextStepControl != null && nextStepControl.Visible)
                {
                    List<Control> editControls = new List<Control>();
                    findEditControls(regForm, editControls);
                    foreach (Control c in editControls)
                    {
                        TextBox tb = c as TextBox;
                        if (tb == null)
                            continue;
                        setEnterKeyHandler(tb, nextStepControl);
                    }
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex);
                throw;
            }
            finally
            {
                // Runs even after an exception so the client splash is always hidden.
                PortalController.WebPage.RegisterDocReadyScript("hidesplash",
                       "QIPortalAPI.hideSplash();\n");
            }
        }

        /// <summary>
        /// Activates the user named by the id parameter and shows whether registration finished;
        /// for an active user whose organization was not yet active, it stores the registration XML
        /// and resets ProcessStatus before saving.
        /// </summary>
        private void confirmUser()
        {
            IQIUser user = PortalController.User.ActivateUser(Request["id"]) as IQIUser;
            // On the confirmation path OnInit does not create regForm, so it exists only when
            // declared in markup; otherwise messages go into this control.
            Control ctl = regForm;
            if (ctl == null)
                ctl = this;
            // A null result or Active 0 shows the failure message and Active 1 shows success; any
            // other Active value adds no message.
            if (user == null || user.Active == 0)
                ctl.Controls.Add(new LiteralControl(
                    "<div class=\"RegNotCompleted\">" + PortalController.Globalization.GetText("Text.RegNotCompleted", "Registraci nelze dokončit. Kontaktujte provozovatele.") + "</div>"));
            else if (user.Active == 1)
            {
                int orgActive = (int)user["System.OrgActive"];
                if (orgActive != 1) // pokud nebyla organizace dříve aktivní (diky vyplneni udaju v registraci je ted aktivni)
                {
                    // Existing registration data rebuild their XML; otherwise the XML is generated
                    // from the user, organization, shipping organization and person.
                    if (user.RegistrationData != null)
                    {
                        user.RegistrationData.UpdateXml();
                    }
                    else
                    {
                        IQIOrganization orgShip = null; // organizace s adresou pro zasilani
                        IPerson person = user.Person;
                        IQIOrganization org = user.Organization;
                        // The shipping organization is loaded only when the organization points to
                        // one with an IC above zero.
                        if (org != null && org.ShippingAddressIC > 0)
                            orgShip = PortalController.Entity.GetEntityByICU<IOrganization>(org.ShippingAddressIC, org.ShippingAddressU) as IQIOrganization;
                        user["XMLRegistrationData"] = PortalController.Registrations.Controller.GetRegistrationXml(user, org, orgShip, person);
                    }

                    // ProcessStatus 0 clears the state that blocks editing in OnInit.
                    user["ProcessStatus"] = 0;
                    EntityHelper.SaveEntity(user);
                }

                ctl.Controls.Add(new LiteralControl(
                    "<div class=\"Normal RegCompleted\">" + PortalController.Globalization.GetText("Text.RegCompleted", "Registrace byla dokončena. Nyní je možné se přihlasit.") + "</div>"));
            }
        }

        // kontrola přihlašovacího jména -> nesmí být duplicitní
        private void loginTB_TextChanged(object sender, EventArgs e)
        {
            // Runs on the login box's async postback; writes any problem into _checkLoginLbl and
            // moves focus back to the box.
            TextBox loginTB = sender as TextBox;
            try
            {
                string login = loginTB.Text;
                // An empty login, or no message label (settings mode), goes to the else branch
                // with a null message.
                if (!string.IsNullOrEmpty(login) && _checkLoginLbl != null)
                {
                    // Trimmed and stripped of diacritics in the same way finishRegistration does
                    // before its own check, so both checks see the same name.
                    login = Tools.RemoveDiacritics(login.Trim());
                    _checkLoginLbl.Text = "";
                    // Invalid characters produce a message containing the HTML-encoded login; a
                    // valid, unused login leaves the label empty.
                    if (!PortalController.User.CheckLogin(login))
                    {
                        setLoginErrorMsg(getText("Text.InvalidLoginChar", $"Přihlašovací jméno ({System.Web.HttpUtility.HtmlEncode(login)}) obsahuje nepovolené znaky!"));
                        return; 
                    }
                    else
                    {
                        // Any existing user with this Login value counts as a duplicate.
                        IUser usr = EntityHelper.GetEntity<IUser>("Login", login);
                        if (usr != null)
                        {
                            setLoginErrorMsg(getText("Text.DuplicateLogin", "Přihlašovací jméno již existuje!"));
                        }
                        
                    }
                    
                }
                else
                {
                    setLoginErrorMsg(null);
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// Shows a non-empty message in red and always registers a script that selects and focuses
        /// the login box.
        /// </summary>
        private void setLoginErrorMsg(string message)
        {
            TextBox loginTB = Utils.FindControlByID(regForm, TemplateHelper.InputFieldPrefix + "User_Login", true) as TextBox;
            // A null or empty message leaves the label text as it is; callers clear it first.
            if (!string.IsNullOrEmpty(message))
            {
                _checkLoginLbl.Text = message;
                _checkLoginLbl.ControlStyle.ForeColor = Color.Red;
            }

            // Registered on the label's parent so the script runs after the partial update; it
            // moves the box's onchange handler to onblur and clears onchange, so leaving the box
            // triggers the check again.
            ScriptManager.RegisterClientScriptBlock(_checkLoginLbl.Parent, typeof(Registration), "alert",
                "//<![CDATA[\n" +
                string.Format
                    (" var loginElem = document.getElementById('{0}'); if (loginElem != null) {{ loginElem.select(); loginElem.focus(); loginElem.onblur = loginElem.onchange; loginElem.onchange = '';}}\n",
                    loginTB.ClientID) +
                "//]]>", true);                         
        }

        // pokud uživatel potvrdí registrační formulář, provede se vytvoření uživatelských a firemních záznamů atd.
        private void finishRegistration(object sender, EventArgs e)
        {
            if (!this.UserValidation)
                return;
            bool passwordOk = true;
            bool validationOK = true;
            // Reset so a message from an earlier attempt is not shown again.
            _errMessage = string.Empty;
            // The login validator is looked up inside the control-answer panel; when absent,
            // validation continues as OK.
            IValidator login_validator = Utils.FindControlByID(_controlAnswerPanel, "validator_" + TemplateHelper.InputFieldPrefix + "User_Login", true) as IValidator; 
            if (login_validator != null)
            {
                login_validator.Validate();
                validationOK = login_validator.IsValid;
            }
            // A direct FindControl on the panel is tried first, then a recursive search; the
            // confirmation and answer boxes are found the same way.
            TextBox orgPasswordTextBox = _passwordPanel.FindControl(TemplateHelper.InputFieldPrefix + "User_OrgPassword") as TextBox;
            if (orgPasswordTextBox == null)
                orgPasswordTextBox = Utils.FindControlByID(_passwordPanel ?? (Control)this, TemplateHelper.InputFieldPrefix + "User_OrgPassword", true) as TextBox;
            TextBox passwordTextBox = _passwordPanel.FindControl(TemplateHelper.InputFieldPrefix + "User_Password") as TextBox;
            if (passwordTextBox == null)
                passwordTextBox = Utils.FindControlByID(_passwordPanel, TemplateHelper.InputFieldPrefix + "User_Password", true) as TextBox;
            TextBox passwordConfirmTextBox = _passwordPanel.FindControl(TemplateHelper.InputFieldPrefix + "User_PasswordConfirm") as TextBox;
            if (passwordConfirmTextBox == null)
                passwordConfirmTextBox = Utils.FindControlByID(_passwordPanel, TemplateHelper.InputFieldPrefix + "User_PasswordConfirm", true) as TextBox;
            TextBox answerTextBox = (_controlAnswerPanel ?? (Control)this).FindControl(TemplateHelper.InputFieldPrefix + "User_ControlAnswer") as TextBox;
            if (answerTextBox == null)
                answerTextBox = Utils.FindControlByID(_controlAnswerPanel ?? (Control)this, TemplateHelper.InputFieldPrefix + "User_ControlAnswer", true) as TextBox;

            if (validationOK)
            {
                #region password
                // Boxes that still show their placeholder text count as empty, so both
                // new-password boxes must be empty or unchanged for the password to be left alone.
                if (_settings) // jde o aktualizaci hesla -> pokud nejsou vyplněna nové heslo a potvrzení, jde pouze o ostatní změnu, která se týká jiných atributů než hesla
                {
                    string orgPassword = getText("Text.OriginalPassword", "Původní heslo");
                    string passwordInit = getText("Text.NewPassword", "Nové heslo");
                    string confirmInit = getText("Text.PasswordConfirm", "Potvrzení hesla");

                    if ((passwordTextBox == null || string.IsNullOrEmpty(passwordTextBox.Text) || passwordInit.Equals(passwordTextBox.Text)) &&
                        (passwordConfirmTextBox == null || string.IsNullOrEmpty(passwordConfirmTextBox.Text) || confirmInit.Equals(passwordConfirmTextBox.Text)))
                    {
                        // passwordOk false means no password change: no match check, no complexity
                        // check and no ClearPassword entry.
                        passwordOk = false; // netreba kontrolovat dal heslo
                    }
                    else
                    {
                        // The original password is verified only when a new one is entered.
                        if (!_user.ValidatePassword(orgPasswordTextBox.Text))
                        {
                            _errMessage = getText("Text.IncorrectPassword", "Chybné heslo");
                            return;
                        }
                    }
                }

                // In registration passwordOk is always true here, so the two boxes must match.
                if (passwordOk)
                {
                    if (!passwordTextBox.Text.Equals(passwordConfirmTextBox.Text))
                    {
                        _errMessage = getText("Text.PasswordNotSame", "Hesla nejsou totožná!");
                        return;
                    }
                }
                #endregion password
            }

            if (passwordOk)
            { 
                // The PasswordRegEx setting is optional; when set, the new password must match it,
                // for example a pattern that demands a digit rejects a password without one.
                string passwordRegEx = PortalController.Configuration.GetConfigurationValue("PasswordRegEx");
                if (!string.IsNullOrEmpty(passwordRegEx))
                {
                    validationOK = Regex.IsMatch(passwordTextBox.Text, passwordRegEx);
                    if (!validationOK)
                    {
                        _errMessage = getText("Text.PasswordComplexityError", "Heslo nesplňuje požadavky bezpečnosti.");
                        return;
                    }
                }
            }

            // The answer is trimmed; it stays null when the template has no answer box.
            string answer = answerTextBox == null ? null : answerTextBox.Text.Trim();

            List<Control> editControls = new List<Control>();
            findEditControls(regForm, editControls);
            IDictionary<string, string> regData = new Dictionary<string, string>();
            for (int i = 0; i < editControls.Count; i++)
            {
                Control editCtl = editControls[i];
                // The ID after the prefix becomes the property name: underscores turn into dots
                // first, then ^d^ into $ and ^u^ into an underscore, so User_Note^u^2 becomes
                // User.Note_2; this order keeps escaped underscores from turning into dots.
                string entProperty = editCtl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
                if (entProperty.StartsWith("^none^"))
                    continue; // jde o pomocna pole, kterym je ^none^ a ma se jedna o checkbox

                // Control values are trimmed; a null value stays null.
                string sValue = Utils.GetControlValue(editCtl)?.Trim();
                if (("User.RegNumber".Equals(entProperty) || "User.VATNumber".Equals(entProperty)) && !string.IsNullOrEmpty(sValue))
                {
                    // Spaces are removed from the registration and VAT numbers, so 12 34 56
                    // becomes 123456.
                    sValue = sValue.Replace(" ", ""); //odstranění mezer z RegNumber a VATNumber
                }
                // Add throws if two inputs map to the same property name.
                regData.Add(entProperty, sValue);
            }
            // Without a new password the original-password box is dropped from the list so the
            // required-field check does not demand it.
            if (_settings && orgPasswordTextBox != null && !passwordOk)
                editControls.Remove(orgPasswordTextBox);

            bool registerOrg;
            bool registerPerson;
            if (!_settings)
            {
                #region user settings
                // The User.Login entry must exist in registration mode; it is normalized and
                // rechecked here because the asynchronous check may not have run.
                string newLogin = Tools.RemoveDiacritics(regData["User.Login"].Trim());
                if (!PortalController.User.CheckLogin(newLogin))
                {
                    setLoginErrorMsg(getText("Text.InvalidLoginChar", $"Přihlašovací jméno ({System.Web.HttpUtility.HtmlEncode(newLogin)}) obsahuje nepovolené znaky!"));
                    return;
                }

                // The normalized login replaces the typed one in the saved data.
                regData["User.Login"] = newLogin;

                // kontroluju duplicitu přihlašovacího jména
                IUser usr = EntityHelper.GetEntity<IUser>("Login", newLogin);
                if (usr != null)
                {
                    setLoginErrorMsg(getText("Text.DuplicateLogin", "Přihlašovací jméno již existuje!"));
                    return;
                }

                // With the selector, a checked person radio registers a person; anything else
                // registers an organization.
                if (_orgPersonSelector != null)
                {
                    RadioButton personSel = Utils.FindControlByID(_orgPersonSelector, "PersonSelector", true) as RadioButton;
                    if (personSel.Checked)
                    {
                        registerOrg = false;
                        registerPerson = true;
                    }
                    else
                    {
                        registerOrg = true;
                        registerPerson = false;
                    }
                }
                else
                {
                    // Without a selector, DefaultUserType 1 registers an organization; any other
                    // value, including a missing or non-numeric one, registers a person.
                    string defType = PortalController.Configuration.GetConfigurationValue(null, "DefaultUserType");
                    int defaultUserType;
                    if (!Int32.TryParse(defType, out defaultUserType))
                        defaultUserType = 0;

                    registerOrg = defaultUserType == 1;
                    registerPerson = !registerOrg;
                }

                string newUserActiveValue;
                // The chosen side gets IC and U of -1 and the other side 0; the Active value comes
                // from the matching RegistrationType setting.
                if (registerOrg)
                {
                    regData.Add("User.OrganizationIC", "-1");
                    regData.Add("User.OrganizationU", "-1");
                    regData.Add("User.PersonIC", "0");
                    regData.Add("User.PersonU", "0");
                    newUserActiveValue = PortalController.Configuration.GetConfigurationValue(null, "RegistrationTypeOrganization");
                }
                else
                {
                    regData.Add("User.OrganizationIC", "0");
                    regData.Add("User.OrganizationU", "0");
                    regData.Add("User.PersonIC", "-1");
                    regData.Add("User.PersonU", "-1");
                    newUserActiveValue = PortalController.Configuration.GetConfigurationValue(null, "RegistrationTypePerson");
                }
                regData.Add("User.Active", newUserActiveValue);
                // Registration time is the server's local time in a sortable text format.
                regData.Add("User.RegistrationDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                #endregion user settings
            }
            else
            {
                // When editing, the kinds come from the stored user: an IC above zero means that
                // side exists.
                registerOrg = _user.OrganizationIC > 0;
                registerPerson = _user.PersonIC > 0;
            }

            // For a person the user name becomes last name, a space, then first name, and only
            // when both are filled in.
            if (registerPerson)
            {
                string firstName;
                regData.TryGetValue("User.FirstName", out firstName);
                string lastName;
                regData.TryGetValue("User.LastName", out lastName);
                if (!string.IsNullOrEmpty(firstName) && !string.IsNullOrEmpty(lastName))
                {
                    regData.Add("User.UserName", lastName + " " + firstName);
                }
            }
            else
                if (!_settings || regData.ContainsKey("User.OrganizationName"))
                    regData.Add("User.UserName", regData["User.OrganizationName"]);


            // Runs the field validators and the captcha on top of the earlier result; a single
            // failure stops the save.
            validationOK = checkForRequiredFields(editControls, registerOrg, registerPerson, validationOK);
            if (!validationOK)
            {
                _errMessage = getText("Text.EmptyFields", "Nejsou vyplněny všechny povinné údaje");
                return;
            }

            string countryVal;
            string recipCountryVal;
            // Country values are read before ResolveCountryType rewrites or removes their entries.
            regData.TryGetValue("User.Country", out countryVal);
            regData.TryGetValue("User.RecipientCountry", out recipCountryVal);

            /* Pokud je hodnota pole z plugginu, přiřadíme hodnotu vybráného atributu a ICU země */
            ResolveCountryType(ref regData, countryVal, false);
            ResolveCountryType(ref regData, recipCountryVal, true);

            // pokud probihalo vyplnovani nastaveni uctu a bylo zadano nove heslo, ulozi se do registracnich dat
            if (passwordOk)
            {
                regData.Add("User.ClearPassword", passwordTextBox.Text);
            }
            if (!string.IsNullOrEmpty(answer) && answerTextBox != null) 
            {
                regData.Add("User.ClearAnswer", answerTextBox.Text);
            }
            
            // A signed-in user's IC and U are passed as Login.IC and Login.U with the registration
            // data.
            IQIUser loginUser = PortalController.GetUser() as IQIUser;
            if (loginUser != null && PortalController.User.IsUserAuthenticated())
            {
                regData["Login.IC"] = loginUser.IC.ToString();
                regData["Login.U"] = loginUser.U.ToString();
            }
            // CustomData from the request is passed unchanged.
            if (!string.IsNullOrEmpty(Request["CustomData"]))
                regData["Login.CustomData"] = Request["CustomData"];

            // The controller returns the user plus any organization, shipping organization and
            // person; those three are saved one by one when their U is above zero, outside the
            // user's transaction below.
            PortalController.Registrations.Controller.UpdateRegistration(regData, out var resultUser, out var org, out var orgShip, out var person);
            QIOrganization qiOrg = org as QIOrganization;
            if (qiOrg != null && qiOrg.U > 0)
                EntityHelper.SaveEntity(org);
            QIPerson qiPerson = person as QIPerson;
            if (qiPerson != null && qiPerson.U > 0)
                EntityHelper.SaveEntity(person);
            QIOrganization qiOrgShip = orgShip as QIOrganization;
            if (qiOrgShip != null && qiOrgShip.U > 0)
                EntityHelper.SaveEntity(orgShip);

            // Without a new password the Password property is unmarked so the stored password is
            // not overwritten.
            if (_settings && orgPasswordTextBox != null && !passwordOk)
            {
                ((EntityBase)resultUser).RemoveModifiedProperty("Password");
            }

            // Clears the sync state so the account is not treated as blocked by a running
            // synchronization.
            resultUser["ProcessStatus"] = 0;
            resultUser["SyncStartDate"] = null;
            resultUser["SyncEndDate"] = null;
            resultUser["SyncLastCallDate"] = null;
            resultUser["ErrorMessage"] = null;
            try
            {
                // Saving the user and changing an external password share one transaction; any
                // exception rolls it back and the factory is always disposed.
                IEntityFactory entityFactory = EntityHelper.GetEntityFactory(resultUser.GetType());
                entityFactory.BeginTransaction();
                try
                {
                    entityFactory.SaveEntity(resultUser);
                    if (_settings && passwordOk) {
                        // With LDAP authentication the external password is changed with the
                        // original and the new password.
                        if (PortalController.Security.IsLdapAuth())
                        {
                            PortalController.Security.ChangeExternalPassword(resultUser.Login, orgPasswordTextBox.Text, passwordTextBox.Text);
                        }
                    }
                    entityFactory.CommitTransaction();
                }
                catch (Exception)
                {
                    entityFactory.RollbackTransaction();
                    throw;
                }
                finally
                {
                    EntityHelper.DisposeEntityFactory(entityFactory);
                }
            }
            catch (Exception ex)
            {
                // A failed save shows the HTML-encoded error at the top of the control and skips
                // the login and redirect.
                this.Controls.AddAt(0, new LiteralControl(String.Format(
                    "<div class=\"Error ErrorMessage\">{0} {1}</div>", PortalController.Globalization.GetText("Text.Error", "Chyba!"), System.Web.HttpUtility.HtmlEncode(ex.Message))));
                return;
            }

            loginUser = resultUser as IQIUser;
            var autoLogin = true;
            // In settings mode autoLogin stays true; for a new registration it follows the
            // Registration AutoLogin setting, true by default.
            if (!_settings)
            {
                autoLogin = Tools.StringToBool(
                    PortalController.Configuration.GetConfigurationValue("Registration", "AutoLogin", "true"));

                if (autoLogin)
                {
                    var allowTemporaryLogin = Tools.StringToBool(
                        PortalController.Configuration.GetConfigurationValue("Login", "AllowTemporary", "true"));

                    // Active 3 never logs in automatically; Active 2 does only when Login
                    // AllowTemporary is true.
                    if (resultUser != null && ((resultUser.Active == 2 && !allowTemporaryLogin) || resultUser.Active == 3))
                    {
                        autoLogin = false;
                    }
                }

                // Automatic login is attempted only when no one is signed in yet.
                if (!PortalController.User.IsUserAuthenticated())
                {
                    if (autoLogin)
                    {
                        // pokud jsou položky v košíku, je treba je přesunout na nového uživatele
                        FENDANIA.Shop.IBasket basket = PortalController.GetService<FENDANIA.Shop.IBasket>();
                        // The basket is moved only when it holds items and a user exists.
                        if (loginUser != null && basket != null && basket.Count > 0)
                        {
                            basket.MoveBasketToUser(loginUser);
                        }

                        string eventResult;
                        if (PortalController.Security.Login(resultUser, out eventResult))
                        {
                            autoLogin = true;
                            IDictionary items = PortalController.GetTicket().Items;
                            // After a successful login the return action is read from the ticket
                            // item or the ReturnAction query value, the ticket item is removed,
                            // and GoodsList is the fallback.
                            string afterRegAction = items["Registration.ReturnAction"] as string;
                            if (afterRegAction == null)
                                afterRegAction = Request.QueryString["ReturnAction"];
                            items.Remove("Registration.ReturnAction");
                            if (string.IsNullOrEmpty(afterRegAction))
                                afterRegAction = "GoodsList";
                        }
                    }
                }
            }

            if (!_settings)
            {
                // The completion event is raised only for a new registration.
                PortalController.Events.Invoke<IRegistrationCompletedEvent>(new RegistrationCompletedEvent(this, resultUser, org, person));
            }

            if (autoLogin)
            {
                // Runs whenever autoLogin is true, which includes every settings-mode save.
                PortalController.RemoveUserServices();
            }

            // With Registration.DisplaySensitiveData (true by default) the clear password and
            // answer are put in the ticket for the next page; the password only when it was
            // changed.
            bool displaySensitive = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "Registration.DisplaySensitiveData", "true"));
            if (displaySensitive)
            {
                // ulozim do ticketu pro tisk a ulozim i do view stavu
                if (passwordOk)
                {
                    PortalController.GetTicket().Items["System.ClearPassword"] = passwordTextBox.Text;
                }
                if (!string.IsNullOrEmpty(answer))
                {
                    PortalController.GetTicket().Items["System.ClearAnswer"] = answer;
                }
            }
            // A new user who is not signed in is identified for the next page by IC and U in the
            // ticket.
            if (!_settings && !PortalController.User.IsUserAuthenticated() && !autoLogin)
            {
                PortalController.GetTicket().Items["Registration.NewUserIC"] = loginUser.IC;
                PortalController.GetTicket().Items["Registration.NewUserU"] = loginUser.U;
            }

            // The next navigation item's action wins over RegistrationOverview; Set=1 marks a
            // settings save and Set=0 a registration. OnLoad ignores the abort this redirect may
            // raise.
            PortalController.GetTicket().Items["System.IgnoreLoginRedirect"] = true;
            string nextAction = "RegistrationOverview";
            var nextItem = PortalController.Navigation.GetNextItem();
            if (!nextItem.IsEmpty)
                nextAction = nextItem.Action;
            PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl(nextAction) + "?Set=" + (_settings ? "1" : "0"));
        }

        /// <summary>
        /// Runs every applicable validator and returns the combined result; only the first failure
        /// sets _focusField, and an unchecked required helper checkbox returns false at once.
        /// </summary>
        private bool checkForRequiredFields(IList<Control> edits, bool isOrg, bool isPerson, bool validationOK)
        {
            for (int i = 0; i < edits.Count; i++)
            {
                Control ctl = edits[i];
                string entProperty = ctl.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_");
                IValidator validator = Utils.FindControlByID(regForm, "validator_" + ctl.ID, true) as IValidator;

                if (validator == null)
                {
                    // A control without a validator matters only when its name starts with ^none^
                    // and ends with ^req^, such as ^none^Terms^req^; that checkbox must be
                    // checked.
                    if (entProperty.StartsWith("^none^") && entProperty.EndsWith("^req^")) // musi byt zaskrtnuto
                    {
                        if (ctl is CheckBox && !((CheckBox)ctl).Checked)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Organization fields are checked only for an organization and name fields
                    // only for a person; every other validated field is always checked.
                    switch (entProperty)
                    {
                        case "User.OrganizationName":
                        case "User.OrganizationCode":
                        case "User.RegNumber":
                        case "User.VATNumber":
                            if (!isOrg)
                                break;
                            // Validate runs even after an earlier failure so every message shows,
                            // but validationOK and the focus field change only on the first
                            // failure.
                            validator.Validate();
                            if (validationOK)
                            {
                                validationOK = validator.IsValid;
                                if (!validationOK)
                                    _focusField = _focusField == null ? ctl : _focusField;
                            }
                            break;
                        case "User.FirstName":
                        case "User.LastName":
                            if (!isPerson)
                                break;
                            validator.Validate();
                            if (validationOK)
                            {
                                validationOK = validator.IsValid;
                                if (!validationOK)
                                    _focusField = _focusField == null ? ctl : _focusField;
                            }
                            break;
                        default:
                            validator.Validate();
                            if (validationOK)
                            {
                                validationOK = validator.IsValid;
                                if (!validationOK)
                                    _focusField = _focusField == null ? ctl : _focusField;
                            }
                            break;
                    }
                }
            }
            // The captcha is checked last; when it fails first, its control receives focus.
            if (_captcha != null)
            {
                _captcha.Validate();
                if (validationOK)
                {
                    validationOK = _captcha.IsValid;
                    if (!validationOK && _focusField == null)
                        _focusField = _captcha.GetControl();
                }

            }
            return validationOK;
        }

        /// <summary>
        /// Makes the organization and address text boxes read-only and disabled, used when a user
        /// has both an organization and a person; recipient boxes stay editable when person
        /// recipient data are used.
        /// </summary>
        private void disableOrganizationControls()
        {
            string[] orgNames = { "OrganizationName", "OrganizationCode", "RegNumber", "VATNumber", "Street", "City", "ZIPCode", "District", "Country", "RecipientName", "RecipientStreet", "RecipientCity", "RecipientZIPCode", "RecipientCountry" };
            string orgPrefix = TemplateHelper.InputFieldPrefix + "User_";
            List<TextBox> tboxes = new List<TextBox>();
            Utils.FindControlsByType(regForm, tboxes, true);

            for (int i = 0; i < tboxes.Count; i++)
            {
                TextBox tb = tboxes[i];
                // The ID after prefix plus User_ is looked up among the listed names, so the box
                // for User_City matches City.
                int idx = Array.IndexOf<string>(orgNames, tb.ID.Substring(orgPrefix.Length));
                if (tb.ID.StartsWith(orgPrefix) && idx > -1)
                {
                    if (_usePersonData && orgNames[idx].StartsWith("Recipient")) continue;
                    tb.ReadOnly = true;
                    tb.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Returns the first enabled, writable text box in control-tree order, or null when there
        /// is none.
        /// </summary>
        private Control findFocusableControl()
        {
            List<TextBox> tboxes = new List<TextBox>();
            Control ctl = null;
            Utils.FindControlsByType(regForm, tboxes, true);
            for (int i = 0; i < tboxes.Count; i++)
            {
                TextBox tb = tboxes[i];
                if (tb.Enabled && !tb.ReadOnly)
                {
                    ctl = tb;
                    break;
                }
            }
            return ctl;
        }

        /// <summary>
        /// Template callback for tokens that the helper does not build itself; returns the control
        /// to insert, or null when the current template section is hidden.
        /// </summary>
        private Control unknownToken(TokenInfo tokenInfo)
        {
            // check if this handler should handle this token
            TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo as TokenInfo);
            if (helper == null || helper.IsCurrentVisible)
            {
                string tName = tokenInfo.TokenName.ToLowerInvariant();
                if (tName.Equals("captcha"))
                {
                    // Marking the token handled keeps the template helper from processing it
                    // again.
                    tokenInfo.Handled = true;
                    _captcha = CommonTemplateTokenHandlers.CreateCaptchaControl(tokenInfo);
                    Control ctrl = _captcha.GetControl();

                    return ctrl;                    
                }

                if (tName.Equals("password") || tName.Equals("passworddialog"))
                {
                    tokenInfo.Handled = true;
                    _passwordPanel = new PlaceHolder();
                    // View state is off, so the typed passwords are not stored in the page's view
                    // state.
                    _passwordPanel.EnableViewState = false;

                    TextBoxEx textBox;

                    // In settings mode the original password is asked for first, and
                    // finishRegistration verifies it when a new password is given.
                    if (_settings)
                    {
                        // nejdriv se zadava puvodni heslo
                        textBox = new TextBoxEx();
                        textBox.ID = TemplateHelper.InputFieldPrefix + "User_OrgPassword";
                        textBox.TextMode = TextBoxMode.Password;
                        textBox.AutoCompleteType = AutoCompleteType.Disabled;
                        textBox.CssClass = "Normal";
                        textBox.EmptyValueText = getText("Text.OriginalPassword", "Původní heslo");
                        textBox.ToolTip = textBox.EmptyValueText;
                        _passwordPanel.Controls.Add(textBox);
                        _passwordPanel.Controls.Add(new LiteralControl("<br/>"));
                    }

                    textBox = new TextBoxEx();
                    textBox.ID = TemplateHelper.InputFieldPrefix + "User_Password";
                    textBox.TextMode = TextBoxMode.Password;
                    textBox.AutoCompleteType = AutoCompleteType.Disabled;
                    textBox.CssClass = "Normal NewPassword";
                    // setElementValue keeps the typed password in the box after a postback during
                    // registration.
                    textBox.PreRender += setElementValue;
                    textBox.EmptyValueText = getText("Text.NewPassword", "Nové heslo");
                    textBox.ToolTip = textBox.EmptyValueText;
                    // The new password is required only in registration; in settings both boxes
                    // may stay empty to keep the current password.
                    textBox.Required = !_settings;

                    _passwordPanel.Controls.Add(textBox);
                    _passwordPanel.Controls.Add(new LiteralControl("<br/>"));

                    textBox = new TextBoxEx();
                    textBox.ID = TemplateHelper.InputFieldPrefix + "User_PasswordConfirm";
                    textBox.TextMode = TextBoxMode.Password;
                    textBox.AutoCompleteType = AutoCompleteType.Disabled;
                    textBox.CssClass = "Normal ConfirmPassword";
                    textBox.PreRender += setElementValue;
                    textBox.EmptyValueText = getText("Text.PasswordConfirm", "Potvrzení hesla");
                    textBox.ToolTip = textBox.EmptyValueText;
                    textBox.Required = !_settings;

                    _passwordPanel.Controls.Add(textBox);

                    Label passwordNotMatch = new Label();
                    // Hidden at first; OnPreRender's onblur script shows it when the two passwords
                    // differ.
                    passwordNotMatch.ID = "PwdNoMatch";
                    passwordNotMatch.Attributes["style"] = "padding-left: 10px; color: red; font-size: 14px; display: none;";
                    passwordNotMatch.Text = getText("Text.PasswordNotSame", "Hesla nejsou totožná");
                    passwordNotMatch.CssClass = "Normal PwdConfirmNotMatch";
                    _passwordPanel.Controls.Add(passwordNotMatch);

                    return _passwordPanel;
                }

                if (tName.Equals("controlanswer"))
                {
                    tokenInfo.Handled = true;
                    _controlAnswerPanel = new PlaceHolder();
                    _controlAnswerPanel.EnableViewState = false;

                    TextBox textBox;
                    // An existing answer in settings mode gets the extended text box; a new
                    // registration or an account without an answer gets a plain one.
                    if (_settings && !string.IsNullOrEmpty(_user.Answer))
                        textBox = new TextBoxEx();
                    else
                        textBox = new TextBox();
                    textBox.ID = TemplateHelper.InputFieldPrefix + "User_ControlAnswer";
                    textBox.CssClass = "Normal";
                    _controlAnswerPanel.Controls.Add(textBox);

                    // The validator ID follows the validator_ plus control ID pattern that the
                    // other lookups use.
                    if (!_settings || string.IsNullOrEmpty(_user.Answer))
                    {
                        RequiredFieldValidator val = new RequiredFieldValidator();
                        val.ID = "validator_" + textBox.ID;
                        val.ControlToValidate = textBox.ID;
                        val.Display = ValidatorDisplay.Dynamic;
                        val.ErrorMessage = " *";
                        val.EnableClientScript = true;
                        val.SetFocusOnError = true;
                        _controlAnswerPanel.Controls.Add(val);
                    }
                    return _controlAnswerPanel;
                }
                
                if (tName.Equals("orgpersonselector"))
                {
                    tokenInfo.Handled = true;

                    // Settings mode returns an empty control, so _orgPersonSelector stays null
                    // there.
                    if (_settings) // v settings se nezobrazuje
                        return new LiteralControl("");

                    _orgPersonSelector = new PlaceHolder();
                    RadioButton rbPerson = new RadioButton();
                    rbPerson.ID = "PersonSelector";
                    rbPerson.Text = getText("Text.Person", "Osoba");
                    // Both radio buttons share a group so only one can be selected; the person is
                    // selected by default.
                    rbPerson.GroupName = "orgPersonSelector";
                    rbPerson.Checked = true;
                    RadioButton rbOrg = new RadioButton();
                    rbOrg.ID = "OrgSelector";
                    rbOrg.Text = getText("Text.Organization", "Organizace");
                    rbOrg.GroupName = "orgPersonSelector";
                    _orgPersonSelector = new PlaceHolder();
                    _orgPersonSelector.Controls.Add(rbPerson);
                    _orgPersonSelector.Controls.Add(rbOrg);
                    return _orgPersonSelector;
                }
                // Any other token goes to the shared handlers.
                return CommonTemplateTokenHandlers.ProcessToken(tokenInfo);
            }

            return null;
        }

        // zpracování tokenu - registrace na integrační platformu - atributy pole jsou vyplněny až po zpracování celého
        // w3 tagu, proto musím token zpracovat zpětně
        private void tokenProcessed(TokenInfo tokenInfo, ref Control result)
        {
            string tName = tokenInfo.TokenName.ToLowerInvariant();
            string attribute = tokenInfo.GetPropertyValue("attribute");
            if (tName.Equals("input") && (attribute == "User.RecipientCity" || attribute == "User.RecipientStreet" || attribute == "User.RecipientZIPCode" || attribute == "User.RecipientCountry")) 
            {
                
                // Country inputs get country controls with the chosen display attribute, plus a
                // script with the signed-in user's saved country; missing IC or U values become 0.
                if (attribute == "User.RecipientCountry")
                {
                    _RecipientCountryDisplayAttribute = this.GetDisplayAttribute(tokenInfo);
                    _addressAutocompleteProvider.CreateAutoCompleteCountryControls(attribute, ref result, ref _adressValidatorJavascriptParametersRecipient, _RecipientCountryDisplayAttribute);

                    IQIUser qiuser = PortalController.GetUser() as IQIUser;
                    long? recipientCountryIC = EntityHelper.GetEntityProperty(qiuser, "RecipientCountryIC") as long?;
                    int? recipientCountryU = EntityHelper.GetEntityProperty(qiuser, "RecipientCountryU") as int?;
                    long usrcountryIC = recipientCountryIC.GetValueOrDefault();
                    int usrcountryU = recipientCountryU.GetValueOrDefault();
                    string userReceipientCountry = EntityHelper.GetEntityProperty(qiuser, "RecipientCountry") as string;


                if (qiuser != null)
                {
                    AddressAutocompleteCountryDataInclude.InjectUserRecipientCountryScript(userReceipientCountry, usrcountryIC, usrcountryU, _qiCountries, _RecipientCountryDisplayAttribute);
                }

            }
                else
                {
                    // Street, city and ZIP inputs of the recipient address get the regular
                    // autocomplete controls.
                    _addressAutocompleteProvider.CreateAutoCompleteControls(attribute, ref result, ref _adressValidatorJavascriptParametersRecipient, tokenInfo);
                }

            }
            
            if (tName.Equals("input") && (attribute == "User.City" || attribute == "User.Street" || attribute == "User.ZIPCode" || attribute == "User.Country"))
            {

                // The main country input is handled like the recipient one but reads the Country,
                // CountryIC and CountryU properties.
                if (attribute == "User.Country")
                {
                    _CountryDisplayAttribute = this.GetDisplayAttribute(tokenInfo);
                    _addressAutocompleteProvider.CreateAutoCompleteCountryControls(attribute, ref result, ref _adressValidatorJavascriptParameters, _CountryDisplayAttribute);

                    IQIUser qiuser = PortalController.GetUser() as IQIUser;
                    long? countryIC = EntityHelper.GetEntityProperty(qiuser, "CountryIC") as long?;
                    int? countryU = EntityHelper.GetEntityProperty(qiuser, "CountryU") as int?;
                    long usrcountryIC = countryIC.GetValueOrDefault();
                    int usrcountryU = countryU.GetValueOrDefault();
                    string userCountry = EntityHelper.GetEntityProperty(qiuser, "Country") as string;


                    if (qiuser != null)
                    {
                        AddressAutocompleteCountryDataInclude.InjectUserCountryScript(userCountry, usrcountryIC, usrcountryU, _qiCountries, _CountryDisplayAttribute);
                    }

                }
                else
                {
                    _addressAutocompleteProvider.CreateAutoCompleteControls(attribute, ref result, ref _adressValidatorJavascriptParameters, tokenInfo);
                }
                    
            }
        }

        /// <summary>
        /// The token's PreferredDisplayAttr wins, then the CountryPreferredDisplayAttr setting,
        /// then FullName.
        /// </summary>
        private string GetDisplayAttribute(TokenInfo tokenInfo)
        {
            if (tokenInfo.HasProperty("PreferredDisplayAttr"))
            {
                return tokenInfo.GetPropertyValue("PreferredDisplayAttr");
            }
            else
                return PortalController.Configuration.GetConfigurationValue("CountryPreferredDisplayAttr") ?? "FullName";
        }

        /// <summary>
        /// Password boxes do not render their text after a postback; in registration the text is
        /// written to the value attribute so the user need not type it again.
        /// </summary>
        private void setElementValue(object sender, EventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (!_settings && tb != null && tb.TextMode == TextBoxMode.Password && !string.IsNullOrEmpty(tb.Text))
            {
                tb.Attributes["value"] = tb.Text;
            }
        }

        /// <summary>
        /// The country value ends with a two-character suffix telling how it was chosen; the
        /// entries for country, country IC and country U are rewritten to match.
        /// </summary>
        private void ResolveCountryType(ref IDictionary<string, string> regData, string country, bool isRecipient)
        {
            // A null value means the form has no such field, so nothing changes.
            if (country == null)
            {
                return;
            }
            string countryProperty = isRecipient ? "User.RecipientCountry" : "User.Country";
            string countryIcProperty = isRecipient ? "User.RecipientCountryIC" : "User.CountryIC";
            string countryUProperty = isRecipient ? "User.RecipientCountryU" : "User.CountryU";
            // Type 4 applies to a non-empty value with no known suffix; no branch below handles
            // it, so regData keeps the original value.
            int typeNum = 4;

            // An empty value is type 5 and clears all three entries.
            if (country == "") //sanita selectu, kdyz si vyberu prazdnou hodnotu
            {
                typeNum = 5;
            }
            if (country.EndsWith("_0")) //z pluginu - country: postfix: _0
            {
                typeNum = 0;
            }

            if (country.EndsWith("_1")) //z pluginu - country: postfix: _1
            {
                typeNum = 1;
            }
            if (country.EndsWith("_2")) //z pluginu - country: postfix: _2
            {
                typeNum = 2;
            }
            // The _4 suffix maps to type 3, which removes the three entries so the stored values
            // are kept.
            if (country.EndsWith("_4")) //z pluginu - country: postfix: _4
            {               
                typeNum = 3;
            }

            if (!country.IsNullOrEmpty())
            {
                // Cuts the two-character suffix, so 12_3_0 becomes 12_3.
                country = country.Substring(0, country.Length - 2);
            }

            if (typeNum == 0) 
            {
                // The remainder holds IC and U, so 12_3 gives IC 12 and U 3; the country's ISO
                // name is stored with both numbers.
                string[] countryArr = country.Split('_');
                long countryIC = long.Parse(countryArr[0]);
                int countryU = int.Parse(countryArr[1]);

                QICountry qicountry = AddressAutocompleteCountryDataInclude.FindCountryByICU(countryIC, countryU, this._qiCountries);
                regData[countryProperty] = qicountry.ISOName;
                regData[countryIcProperty] = countryIC.ToString();
                regData[countryUProperty] = countryU.ToString();
            }
            // Free text is stored as the country name without IC and U.
            if (typeNum == 2)// else if postfix is _2
            {
                //free text
                regData[countryProperty] = country;
            }

            // A country name is stored as typed, without its suffix.
            if (typeNum == 1)
            {
                // country name, format(0_1) 
                regData[countryProperty] = country;             
            }
            if (typeNum == 3)
            {
                // country name, format(0_4)
                //remove record from dict - keep default user configuration
                regData.Remove(countryProperty);
                regData.Remove(countryIcProperty);
                regData.Remove(countryUProperty);
            }
            if (typeNum == 5) // Empty option - removed from regdata
            {
                regData[countryProperty] = null;
                regData[countryIcProperty] = null;
                regData[countryUProperty] = null;
            }
        }


    }
}
