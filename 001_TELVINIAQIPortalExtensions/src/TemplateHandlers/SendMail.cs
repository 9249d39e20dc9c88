/*
 * Registers a global template token handler that, when a token matching the configured name
 * (default "SendMail") is met, renders a mail form and sends what the visitor entered through the
 * portal mail controller when the form's button is clicked. A token with a Template property gets
 * a fresh SendMail instance, which renders that template with its own TemplateHelper and collects
 * Input controls and mailtext literals into _controls; DoSendMail later turns them into "label
 * value" lines. A token without Template goes to CreateAscxControl, which loads a SendMailControl
 * user control, or builds a plain DIV form if the load does not yield one, and both click paths
 * end in sendMail. All settings come through getConfig, keyed by the definition's config GUID, its
 * config id, or defaultTokenName. The fields filled while building a form are read again on click,
 * so the instance that built a form must be the one whose handler receives the click.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using System.IO;
using System.Net.Mail;
using System.Web.UI.HtmlControls;

using FENDANIA.Portal;
using TELVINIA.Utils;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Common.QI.Portal;

namespace TELVINIA.QIPortal.Extensions.TemplateHandlers
{
    /// <summary>
    /// Template token handler that builds mail forms and sends their content.
    /// </summary>
    public class SendMail
    {
        /// <summary>
        /// Picks the configuration source in getConfig; when null, settings are read under
        /// defaultTokenName.
        /// </summary>
        protected EntityDefinition _definition;
        /// <summary>
        /// Set only when the template contains a captcha token; while null, DoSendMail sends
        /// without any captcha check, and with several captcha tokens only the last one is kept.
        /// </summary>
        private TELVINIA.Web.Controls.Captcha.ICaptchaControl _captcha = null;
        /// <summary>
        /// Ordered pieces of the mail body in template order; mailtext entries carry a null
        /// tokenInfo and a LiteralControl, Input entries carry their token and the control that
        /// holds the value.
        /// </summary>
        private List<(TokenInfo tokenInfo, Control control)> _controls = new List<(TokenInfo tokenInfo, Control control)>();
        /// <summary>
        /// Set by tokenHandler from the token's SendAsHtml property and read by DoSendMail on the
        /// same instance as the HTML flag.
        /// </summary>
        private bool SendAsHTML;

        /// <summary>
        /// Subject from the template token; later replaced by a subject token or by a Mail.Subject
        /// input at send time.
        /// </summary>
        private string _subject = null;
        /// <summary>
        /// Recipient values from the template token; DoSendMail prefers them to the configured
        /// recipient.
        /// </summary>
        private string _recipientName = null;
        private string _recipientEmail = null;
        /// <summary>
        /// Entity exposed to the template under the name "Mail", with its Subject set from the
        /// token.
        /// </summary>
        private Mail _mail;
        /// <summary>
        /// Helper that renders the template form; DoSendMail calls its GetInputType, so
        /// CreateTemplateControl must have run on this instance before a click.
        /// </summary>
        private TemplateHelper _th;
        /// <summary>
        /// Loaded on first use from the "TokenName" setting; stays null while that setting is
        /// missing, so the lookup is repeated on later calls.
        /// </summary>
        protected string _tokenName = null;

        /// <summary>
        /// Every construction, including the one through the definition constructor, adds
        /// tokenHandler as a global token handler.
        /// </summary>
        public SendMail()
            :base()
        {
            TemplateHelper.AddGlobalTokenHandler(new ProcessTokenDelegate(tokenHandler));
        }

        /// <summary>
        /// Chains to the parameterless constructor, so this instance is registered globally as
        /// well.
        /// </summary>
        public SendMail(EntityDefinition definition)
            :this()
        {
            _definition = definition;
        }

        /// <summary>
        /// Reads the setting only while _tokenName is null; an empty string from the configuration
        /// counts as loaded.
        /// </summary>
        private void initTokenName()
        {
            if (_tokenName == null)
            {
                _tokenName = getConfig("TokenName");
            }
        }

        /// <summary>
        /// Lookup order is the definition's ConfigGuid, then its ConfigId, then defaultTokenName
        /// used as the config id; once a ConfigGuid is set its result is returned even when null,
        /// without trying the other two.
        /// </summary>
        protected virtual string getConfig(string paramName)
        {
            if (_definition != null)
            {
                if (_definition.ConfigGuid != null)
                    return PortalController.Configuration.GetConfigurationManager().GetValue(_definition.ConfigGuid.Value, paramName);
                if (!string.IsNullOrEmpty(_definition.ConfigId))
                    return PortalController.Configuration.GetConfigurationValue(_definition.ConfigId, paramName);
            }

            return PortalController.Configuration.GetConfigurationValue(defaultTokenName, paramName);
        }

        /// <summary>
        /// Subclasses can override this to react to a different token name and read a different
        /// configuration section.
        /// </summary>
        protected virtual string defaultTokenName => "SendMail";


        /// <summary>
        /// Compares token names case-insensitively, so "sendmail" matches a configured "SendMail";
        /// tokens with other names and any token met while no mail controller exists return null.
        /// </summary>
        private Control tokenHandler(TokenInfo tokenInfo)
        {
            initTokenName();
            string tn = _tokenName;
            if (string.IsNullOrEmpty(tn))
                tn = defaultTokenName;

            if (tokenInfo.TokenName.Equals(tn, StringComparison.InvariantCultureIgnoreCase))
            {
                if (PortalController.Mail.Controller == null)
                    return null;

                Control ctrl;
                if (tokenInfo.HasProperty("Template"))
                {
                    SendMail sender = new SendMail(_definition);
                    // The form's own instance keeps its state for the click; it is no global handler.
                    TemplateHelper.RemoveGlobalTokenHandler(sender.tokenHandler);
                    // The new instance keeps _th, _controls and _mail for this one form, so the
                    // fields of the handler instance stay free for the next matching token.
                    ctrl = sender.CreateTemplateControl(tokenInfo);
                }
                else
                {
                    // The resolved token name tn also names the CSS class of the fallback DIV
                    // form.
                    ctrl = CreateAscxControl(tn, tokenInfo);
                }
                // A missing SendAsHtml property becomes "True", so mail goes out as HTML unless
                // the token says otherwise.
                SendAsHTML = Tools.StringToBool(tokenInfo.GetPropertyValue("SendAsHtml") ?? "True");

                return ctrl;
            }
            return null;
        }

        /// <summary>
        /// Marks the token as handled, reads the recipient and subject properties while the outer
        /// helper's NoHtmlEscape is switched on, and restores the previous value before processing
        /// the inner template.
        /// </summary>
        private Control CreateTemplateControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            TemplateHelper thOrg = TemplateHelper.GetInstanceFromToken(tokenInfo);
            var noEscape = thOrg.NoHtmlEscape;
            thOrg.NoHtmlEscape = true;

            _subject = tokenInfo.GetPropertyValue("Subject", true);
            _recipientName = tokenInfo.GetPropertyValue("RecipientName", true);
            // RecipientMail wins; RecipientEmail is read only when RecipientMail yields null.
            _recipientEmail = tokenInfo.GetPropertyValue("RecipientMail", true) ?? tokenInfo.GetPropertyValue("RecipientEmail", true);

            string template = tokenInfo.GetPropertyValue("Template");
            var functionModuleName = tokenInfo.GetPropertyValue("FunctionModule");
            // An absent or empty FunctionModule property selects the current function module.
            FunctionModule moduleName = string.IsNullOrEmpty(functionModuleName) ?
                PortalController.Functions.GetCurrentFunctionModule() :
                PortalController.Functions.GetFunctionModule(functionModuleName);

            // Registers the toast script whose QIPortalAPI.Toast function the scripts from
            // DoSendMail call.
            PortalController.WebPage.RegisterScriptInclude(FunctionModule.Undefined, PortalController.WebPage.Instance, "MailToast", "QIPortal.toast.min.js", "QIPortal.toast.js");

            // unknownToken builds the tokens special to this form, and tokenProcessed sees every
            // processed token so Input controls can be collected.
            _th = new TemplateHelper(PortalController.WebPage.Instance, moduleName, template, unknownToken);
            _th.TokenProcessedHandler = tokenProcessed;
            _th.NoHtmlEscape = true;
            _mail = new Mail();
            _mail.Subject = _subject;
            _th.AddEntity("Mail", _mail);

            TemplateHelper thCurrent = TemplateHelper.GetInstanceFromToken(tokenInfo);

            // Entities of the page's current helper are copied into the inner helper, which
            // already holds the Mail entity.
            thCurrent.CopyEntities(_th);

            thOrg.NoHtmlEscape = noEscape;
            // Process runs unknownToken and tokenProcessed as tokens are met, which fills
            // _controls in template order.
            return _th.Process();
        }

        /// <summary>
        /// Names are lowercased first, so these token names match in any case; any other unknown
        /// token returns null.
        /// </summary>
        private Control unknownToken(TokenInfo tokenInfo)
        {
            var token = tokenInfo.TokenName.ToLowerInvariant();
            switch (token)
            {
                case "sendmailbutton":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    Button btn = new Button();
                    btn.Text = tokenInfo.GetPropertyValue("Text", true);
                    // Without a Class property the button gets the CSS class "StandardButton".
                    btn.CssClass = tokenInfo.GetPropertyValue("Class") ?? "StandardButton";

                    // The click goes to DoSendMail on this form instance, which holds the state
                    // built during Process.
                    btn.Click += DoSendMail;
                    return btn;
                case "captcha":
                    tokenInfo.Handled = true;
                    _captcha = CommonTemplateTokenHandlers.CreateCaptchaControl(tokenInfo);
                    Control captchaCtrl = _captcha.GetControl();

                    return captchaCtrl;
                case "mailtext":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    // Returns no control, so the text appears only in the mail body and not on the
                    // page.
                    _controls.Add((null, new LiteralControl(tokenInfo.GetPropertyValue("Value", true))));
                    return null;
                case "subject":
                    // Handled is not set here, unlike the other cases; only _subject changes.
                    _subject = tokenInfo.GetPropertyValue("Value", true);
                    return null;
            }
            return null;

        }

        /// <summary>
        /// Compares the name "Input" case-sensitively; other tokens pass through unchanged.
        /// </summary>
        private void tokenProcessed(TokenInfo tokenInfo, ref Control result)
        {
            if (tokenInfo.TokenName == "Input")
            {
                Control c = result;
                // When the result is a plain Control container with children, its first child is
                // taken as the input whose value is read later.
                if (result.Controls.Count > 0 && result.GetType() == typeof(Control))
                    c = result.Controls[0];
                _controls.Add((tokenInfo, c));
            }
        }

        /// <summary>
        /// Builds the body from _controls in order, checks required fields, then sends through the
        /// mail controller and reports the outcome as a toast script.
        /// </summary>
        private void DoSendMail(object sender, EventArgs e)
        {
            string reSenderEmail = null;
            string email = null;
            string name = null;
            string reSenderName = null;

            // Recipient precedence is the token property, then the settings "RecepientEmail",
            // "RecipientAddress" and "RecepientAddress" in that order, each used only when the
            // earlier one is null.
            var toEmail = _recipientEmail ?? getConfig("RecepientEmail") ?? getConfig("RecipientAddress") ?? getConfig("RecepientAddress");
            var toName = _recipientName ?? getConfig("RecepientName") ?? getConfig("RecipientName");

            string resultMessage;

            // Localized success and error texts, each with a built-in default when no translation
            // exists.
            string validationMessage = PortalController.Globalization.GetText("Text.MailSuccess", "E-mailová zpráva byla úspěšně odeslána.");
            string errorMessage = PortalController.Globalization.GetText("Text.MailError", "E-mailovou zprávu se nepodařilo odeslat.");

            System.Text.StringBuilder mailText = new System.Text.StringBuilder();
            foreach (var dfCtrl in _controls)
            {
                if (dfCtrl.control is LiteralControl literalControl)
                {
                    mailText.AppendLine(literalControl.Text);
                }
                else
                {
                    var inputType = _th.GetInputType(dfCtrl.tokenInfo, out IQIUIText inputText);
                    // Label falls back from ShortText to Text to the token's Attribute name.
                    string label = inputText?.ShortText ?? inputText?.Text  ?? dfCtrl.tokenInfo.GetPropertyValue("Attribute");
                    var ctrlValue = TELVINIA.Web.Utils.GetControlValue(dfCtrl.control);
                    if (inputText != null && inputText.Required > 0 && string.IsNullOrEmpty(ctrlValue))
                    {
                        // Thrown before the try block below, so an empty required field produces
                        // neither a toast nor a log entry from this method.
                        throw (new Exception(PortalController.Globalization.GetText("Text.EmptyFields", "Nejsou vyplněny všechny povinné údaje")));
                    }
                    var attName = dfCtrl.tokenInfo.GetPropertyValue("Attribute");
                    // Attribute names are compared exactly and case-sensitively.
                    if (attName == "Mail.SenderEmail")
                    {
                        reSenderEmail = ctrlValue;
                    }
                    if (attName == "Mail.SenderName")
                    {
                        reSenderName = ctrlValue;
                    }
                    if (attName == "Mail.Subject")
                    {
                        _subject = ctrlValue;
                        // The subject input sets the subject only and adds no body line.
                        continue;
                    }
                    mailText.AppendLine(label + " " + ctrlValue);
                }
            }
            // Without a mail controller nothing is sent and no message is registered.
            var mc = PortalController.Mail.Controller;
            if (mc != null)
            {
                try
                {
                    // Runs only when a captcha token was rendered; an invalid code focuses the
                    // captcha, shows a failure toast and keeps all field values.
                    if (_captcha?.IsValid == false)
                    {
                        _captcha.GetControl().Focus();
                        resultMessage = PortalController.Globalization.GetText("Text.InvalidCaptcha", "Chybný kód Captcha!");
                        PortalController.WebPage.RegisterDocReadyScript("MailToast", $"QIPortalAPI.Toast('{resultMessage}', 'fail');\n");
                    }
                    else
                    {
                        // The From address and name come from the mail controller settings; the
                        // visitor's entries reach the message only through the reply-to callback.
                        email = PortalController.Mail.Controller.Settings.SenderAddress;
                        name = PortalController.Mail.Controller.Settings.SenderName;

                        mc.SendMail(email, name, toEmail, toName, _subject, mailText.ToString(), SendAsHTML, false, (msg) =>
                        {
                            // Reply-to is built from the values captured from the Mail.SenderEmail
                            // and Mail.SenderName inputs.
                            msg.ReplyToList.Add(new MailAddress(reSenderEmail, reSenderName));
                        });
                        resultMessage = validationMessage;
                        PortalController.WebPage.RegisterDocReadyScript("MailToast", $"QIPortalAPI.Toast('{resultMessage}', 'success');\n");

                        // After a successful send every input is emptied while literals stay,
                        // ready for the next message.
                        foreach (var dfCtrl in _controls)
                        {
                            if (!(dfCtrl.control is LiteralControl))
                            {
                                TELVINIA.Web.Utils.SetControlValue(dfCtrl.control, "");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Example: an SmtpException with status MailboxBusy yields the error text, its
                    // message and " (450, MailboxBusy)".
                    resultMessage = errorMessage + " " + ex.Message;
                    if (ex is SmtpException smtpException)
                    {
                        resultMessage += $" ({(int)smtpException.StatusCode}, {smtpException.StatusCode.ToString()})";
                    }
                    // This toast text carries exception text and is JavaScript-string encoded
                    // before being placed in the script.
                    PortalController.WebPage.RegisterDocReadyScript("MailToast", $"QIPortalAPI.Toast('{System.Web.HttpUtility.JavaScriptStringEncode(resultMessage)}', 'fail');\n");
                    PortalController.Logging.LogException(ex, "SendMail", null); ;
                }
            }
        }


        /// <summary>
        /// The control path comes from the "ControlPath" setting, is replaced by the token's
        /// ControlPath property and defaults to the module's SendMail.ascx; a path with no file
        /// name gets _tokenName plus ".ascx", e.g. "~/Modules/X/" becomes
        /// "~/Modules/X/SendMail.ascx" when _tokenName is "SendMail".
        /// </summary>
        private Control CreateAscxControl(string token, TokenInfo tokenInfo)
        {
            // Kept for the click handlers below, which run after this method has returned.
            TokenInfo localTokenInfo = tokenInfo;
            UserControl loader = new UserControl();
            string controlPath = getConfig("ControlPath");
            if (tokenInfo.HasProperty("ControlPath"))
                controlPath = tokenInfo.GetPropertyValue("ControlPath");
            if (string.IsNullOrEmpty(controlPath))
            {
                controlPath = "~/Modules/QIPortal/controls/SendMail.ascx";
            }
            var file = Path.GetFileName(controlPath);
            if (string.IsNullOrEmpty(file))
                controlPath = System.Web.VirtualPathUtility.AppendTrailingSlash(controlPath) + _tokenName + ".ascx";
            // When the loaded control is no SendMailControl the cast yields null and the plain DIV
            // form further down is built instead.
            var mailControl = loader.LoadControl(controlPath) as SendMailControl;

            if (mailControl != null)
            {
                // Each label that is not a LabelEx is treated the same way: text containing '[' is
                // parsed as a template, otherwise it serves as the default for its localization
                // key, e.g. "Sender" becomes GetText("Text.MailSender", "Sender").
                if (mailControl.senderLabel != null && !(mailControl.senderLabel is FENDANIA.Portal.Controls.LabelEx))
                {
                    if (!string.IsNullOrEmpty(mailControl.senderLabel.Text) && mailControl.senderLabel.Text.IndexOf('[') > -1)
                        mailControl.senderLabel.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.senderLabel.Text));
                    else
                        mailControl.senderLabel.Text = PortalController.Globalization.GetText("Text.MailSender", mailControl.senderLabel.Text);

                }
                if (mailControl.senderNameLabel != null && !(mailControl.senderNameLabel is FENDANIA.Portal.Controls.LabelEx))
                {
                    if (!string.IsNullOrEmpty(mailControl.senderNameLabel.Text) && mailControl.senderNameLabel.Text.IndexOf('[') > -1)
                        mailControl.senderNameLabel.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.senderNameLabel.Text));
                    else
                        mailControl.senderNameLabel.Text = PortalController.Globalization.GetText("Text.MailSenderName", mailControl.senderNameLabel.Text);
                }
                if (mailControl.senderPhoneLabel != null && !(mailControl.senderPhoneLabel is FENDANIA.Portal.Controls.LabelEx))
                {
                    if (!string.IsNullOrEmpty(mailControl.senderPhoneLabel.Text) && mailControl.senderPhoneLabel.Text.IndexOf('[') > -1)
                        mailControl.senderPhoneLabel.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.senderPhoneLabel.Text));
                    else
                        mailControl.senderPhoneLabel.Text = PortalController.Globalization.GetText("Text.MailSenderPhone", mailControl.senderPhoneLabel.Text);
                }
                if (mailControl.subjectLabel != null && !(mailControl.subjectLabel is FENDANIA.Portal.Controls.LabelEx))
                {
                    if (!string.IsNullOrEmpty(mailControl.subjectLabel.Text) && mailControl.subjectLabel.Text.IndexOf('[') > -1)
                        mailControl.subjectLabel.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.subjectLabel.Text));
                    else
                        mailControl.subjectLabel.Text = PortalController.Globalization.GetText("Text.MailSubject", mailControl.subjectLabel.Text);

                }
                if (mailControl.bodyLabel != null && !(mailControl.bodyLabel is FENDANIA.Portal.Controls.LabelEx))
                {
                    if (!string.IsNullOrEmpty(mailControl.bodyLabel.Text) && mailControl.bodyLabel.Text.IndexOf('[') > -1)
                        mailControl.bodyLabel.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.bodyLabel.Text));
                    else
                        mailControl.bodyLabel.Text = PortalController.Globalization.GetText("Text.MailBody", mailControl.bodyLabel.Text);

                }
                // The send button is used without a null check, so the markup must provide
                // sendBtn; its text follows the same '[' rule as the labels.
                if (!string.IsNullOrEmpty(mailControl.sendBtn.Text) && mailControl.sendBtn.Text.IndexOf('[') > -1)
                {
                    mailControl.sendBtn.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.sendBtn.Text));
                }
                else
                {
                    mailControl.sendBtn.Text = PortalController.Globalization.GetText("Text.Send", mailControl.sendBtn.Text);
                }
                // A subject prefilled in the markup is parsed only when it contains '['.
                if (mailControl.subject != null &&
                    !string.IsNullOrEmpty(mailControl.subject.Text) && mailControl.subject.Text.IndexOf('[') > -1)
                {
                    mailControl.subject.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(mailControl.subject.Text));
                }

                // For a signed-in user the sender email is filled and locked only when the user
                // has an email; name, phone and mobile phone are written even when their values
                // are null.
                if (!PortalController.Security.IsAnonymous())
                {
                    IUser user = PortalController.GetUser();
                    string email = EntityHelper.GetEntityProperty(user, "Email") as string;
                    if (email != null)
                    {
                        mailControl.senderEmail.Text = email;
                        mailControl.senderEmail.Enabled = false;
                    }
                    string uname = EntityHelper.GetEntityProperty(user, "UserName") as string;
                    if (mailControl.senderName != null)
                    {
                        mailControl.senderName.Text = uname;
                    }
                    string phone = EntityHelper.GetEntityProperty(user, "Phone") as string;
                    if (mailControl.senderPhone != null)
                    {
                        mailControl.senderPhone.Text = phone;
                    }
                    var mobilePhone = EntityHelper.GetEntityProperty(user, "MobilePhone") as string;
                    if (mailControl.senderMobilePhone != null)
                    {
                        mailControl.senderMobilePhone.Text = mobilePhone;
                    }

                }

                // The Subject property beats the "DefaultSubjectText" setting and, when non-empty,
                // replaces any subject text set above.
                string subjectText = tokenInfo.HasProperty("Subject") ? tokenInfo.GetPropertyValue("Subject") : getConfig("DefaultSubjectText");
                if (!string.IsNullOrEmpty(subjectText))
                {
                    mailControl.subject.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(subjectText));
                }
                // The body is filled when the control loads and only while it is empty, so text
                // already in the box is not overwritten.
                mailControl.Load += (object e, EventArgs u) =>
                {
                    if (mailControl.body != null && string.IsNullOrEmpty(mailControl.body.Text))
                    {
                        string body = getBodyText(tokenInfo);
                        mailControl.body.Text = body;
                    }
                };



                mailControl.sendBtn.Click += (object e, EventArgs u) =>
                {
                    var sb = new System.Text.StringBuilder();
                    bool bodyOnly = false;
                    if (localTokenInfo != null && localTokenInfo.HasProperty("BodyOnly"))
                        bodyOnly = Tools.StringToBool(localTokenInfo.GetPropertyValue("BodyOnly"));

                    if (bodyOnly)
                    {
                        if (mailControl.body == null)
                            sb.Append(getBodyText(localTokenInfo));
                        else
                            sb.Append(mailControl.body.Text);
                    }
                    else
                    {
                        if (mailControl.senderEmail != null)
                        {
                            if (mailControl.senderLabel != null)
                            {
                                sb.Append(getLabel(mailControl.senderLabel.Text));
                                sb.Append(" ");
                            }
                            sb.Append(string.Format("{0}\n", mailControl.senderEmail.Text));
                        }
                        if (mailControl.senderName != null)
                        {
                            if (mailControl.senderNameLabel != null)
                            {
                                sb.Append(getLabel(mailControl.senderNameLabel.Text));
                                sb.Append(" ");
                            }
                            sb.Append(string.Format("{0}\n", mailControl.senderName.Text));
                        }
                        if (mailControl.senderPhone != null)
                        {
                            if (mailControl.senderPhoneLabel != null)
                            {
                                sb.Append(getLabel(mailControl.senderPhoneLabel.Text));
                                sb.Append(" ");
                            }
                            sb.Append(string.Format("{0}\n", mailControl.senderPhone.Text));
                        }

                        if (mailControl.bodyLabel != null)
                            sb.Append(string.Format("\n{0}", getLabel(mailControl.bodyLabel.Text)));
                        else
                            sb.Append("\n");

                        if (mailControl.body == null)
                            sb.Append(getBodyText(localTokenInfo));
                        else
                            sb.Append(mailControl.body.Text);
                    }

                    // An empty or missing recipient field lets sendMail fall back to the
                    // configured recipient.
                    string recipient = null;
                    if (mailControl.recipientEmail != null)
                        recipient = mailControl.recipientEmail.Text;

                    string errorMsg;
                    // The HTML flag here comes from the token's "HTML" property, not from
                    // SendAsHtml.
                    if (sendMail(mailControl, mailControl.senderEmail?.Text, recipient, mailControl.subject?.Text, sb?.ToString(),
                        localTokenInfo != null && Tools.StringToBool(localTokenInfo.GetPropertyValue("HTML")), out errorMsg))
                    {
                        // The non-short-circuit & still requires both a RedirectOK property and a
                        // current HTTP call context; otherwise a successful send clears the body.
                        if (localTokenInfo != null && localTokenInfo.HasProperty("RedirectOK") & TELVINIA.Utils.Web.HttpCallContext.Current != null)
                        {
                            PortalController.Navigation.Redirect(localTokenInfo.GetPropertyValue("RedirectOK", true));
                        }
                        else if (mailControl.body != null)
                            mailControl.body.Text = string.Empty;
                    }
                    else
                    {
                        // Example: RedirectErr "/err" with error "Failure sending mail." redirects
                        // to "/err?Failure+sending+mail."; a target already holding '?' gets "&"
                        // instead.
                        if (localTokenInfo != null && localTokenInfo.HasProperty("RedirectErr") & TELVINIA.Utils.Web.HttpCallContext.Current != null)
                        {
                            string redirect = localTokenInfo.GetPropertyValue("RedirectErr", true);
                            if (redirect.IndexOf('?') > -1)
                                redirect = redirect + "&" + System.Web.HttpUtility.UrlEncode(errorMsg);
                            else
                                redirect = redirect + "?" + System.Web.HttpUtility.UrlEncode(errorMsg);

                            PortalController.Navigation.Redirect(redirect);
                        }
                    }
                };
                // Only called when the token names a ValidationGroup.
                if (tokenInfo.HasProperty("ValidationGroup"))
                {
                    setValidationGroup(mailControl, mailControl.sendBtn, tokenInfo.GetPropertyValue("ValidationGroup"));
                }

                // Set only after the control is fully wired, just before it is returned.
                tokenInfo.Handled = true;
                return mailControl;
            }
            else
            {
                // Fallback form: a DIV with class token plus "Area", e.g. "SendMailArea", holding
                // sender, subject and body rows and a send button.
                TextBox sender;
                TextBox subject;
                TextBox body;



                HtmlGenericControl ctrl = new HtmlGenericControl("DIV");
                ctrl.Attributes.Add("class", token + "Area");
                Control senderCtrl = createSenderControl(out sender);
                Control subjectCtrl = createSubjectControl(tokenInfo, out subject);
                Control bodyCtrl = createBodyControl(tokenInfo, out body);
                Button btn = new Button();
                btn.Text = PortalController.Globalization.GetText("Text.Send", "Odeslat");

                btn.Click += (object e, EventArgs u) =>
                {
                    string errorMsg;
                    // Passes no recipient, so the configured recipient is used; the body is
                    // cleared only on success.
                    if (sendMail(ctrl, sender.Text, null, subject.Text, body.Text, Tools.StringToBool(localTokenInfo.GetPropertyValue("HTML")), out errorMsg))
                    {
                        body.Text = string.Empty;
                    }
                };

                ctrl.Controls.Add(senderCtrl);
                ctrl.Controls.Add(subjectCtrl);
                ctrl.Controls.Add(bodyCtrl);
                ctrl.Controls.Add(btn);

                tokenInfo.Handled = true;
                return ctrl;
            }
        }

        /// <summary>
        /// Adds a colon unless the trimmed text already ends with one or is empty: "Name" gives
        /// "Name:", "Name: " and "   " stay unchanged, null stays null.
        /// </summary>
        private string getLabel(string label)
        {
            if (label == null) return null;
            string txt = label.TrimEnd();
            if (txt.EndsWith(":") || txt == string.Empty)
                return label;
            else
                return label + ":";

        }

        /// <summary>
        /// Set validation group to all validation controls.
        /// </summary>
        private void setValidationGroup(SendMailControl control, Button submitButton, string validationGroup)
        {
            // Validators with no group, or with the button's previous group, are moved to the new
            // group; others keep theirs, and the button changes only when at least one validator
            // was found.
            string oldGroup = submitButton.ValidationGroup;
            List<BaseValidator> validators = new List<BaseValidator>();
            TELVINIA.Web.Utils.FindControlsByType<BaseValidator>(control, validators, true);
            if (validators.Count > 0)
            {
                for (int i = 0; i < validators.Count; i++)
                {
                    BaseValidator validator = validators[i];
                    if (string.IsNullOrEmpty(validator.ValidationGroup) || string.Equals(oldGroup, validator.ValidationGroup))
                        validator.ValidationGroup = validationGroup;
                }
                submitButton.ValidationGroup = validationGroup;
            }
        }
        /// <summary>
        /// Sets "System.ImmediateEval" to "1" while the Body property is read, then restores the
        /// previous value or removes the key when there was none.
        /// </summary>
        private string getBodyText(TokenInfo tokenInfo)
        {
            object immed = null;
            TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (th != null)
            {
                th.UserValues.TryGetValue("System.ImmediateEval", out immed);
                th.UserValues["System.ImmediateEval"] = "1";
            }

            // The Body property beats the "DefaultBodyText" setting, and the setting is returned
            // as read, without ParseTemplate.
            string body = tokenInfo.HasProperty("Body") ? tokenInfo.GetPropertyValue("Body", true) : getConfig("DefaultBodyText");
            if (th != null)
            {
                if (immed == null)
                    th.UserValues.Remove("System.ImmediateEval");
                else
                    th.UserValues["System.ImmediateEval"] = immed;
            }

            return body;
        }

        /// <summary>
        /// The validator finds the textbox through its ID "Sender"; for a signed-in user with an
        /// email the box is prefilled and disabled.
        /// </summary>
        private Control createSenderControl(out TextBox sender)
        {
            HtmlGenericControl ctrl = new HtmlGenericControl("DIV");
            Label lbl = new Label();
            lbl.Text = PortalController.Globalization.GetText("Text.MailSender", "Odesílatel");
            lbl.CssClass = "Normal Label";

            sender = new TextBox();
            sender.ID = "Sender";
            IUser user = PortalController.GetUser();
            string email = null;
            if (!PortalController.Security.IsAnonymous())
            {
                email = (user as QIUser).Email;
            }
            RequiredFieldValidator val = new RequiredFieldValidator();
            val.ControlToValidate = "Sender";
            val.ErrorMessage = "*";
            val.SetFocusOnError = true;
            if (!string.IsNullOrEmpty(email))
            {
                sender.Text = email;
                sender.Enabled = false;
            }
            sender.CssClass = "Normal Sender";
            ctrl.Controls.Add(lbl);
            ctrl.Controls.Add(sender);
            ctrl.Controls.Add(val);
            return ctrl;
        }
        /// <summary>
        /// Prefills the subject from the "DefaultSubjectText" setting parsed as a template, when
        /// that setting is non-empty.
        /// </summary>
        private Control createSubjectControl(TokenInfo tokenInfo, out TextBox subject)
        {
            HtmlGenericControl ctrl = new HtmlGenericControl("DIV");
            Label lbl = new Label();
            lbl.Text = PortalController.Globalization.GetText("Text.MailSubject", "Předmět");
            lbl.CssClass = "Normal Label";

            subject = new TextBox();
            string subjectText = getConfig("DefaultSubjectText");
            if (!string.IsNullOrEmpty(subjectText))
            {
                subject.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(subjectText));
            }
            subject.CssClass = "Normal Subject";
            ctrl.Controls.Add(lbl);
            ctrl.Controls.Add(subject);
            return ctrl;
        }
        /// <summary>
        /// Multi-line body box of 10 rows by 50 columns, prefilled from the parsed
        /// "DefaultBodyText" setting when present.
        /// </summary>
        private Control createBodyControl(TokenInfo tokenInfo, out TextBox body)
        {
            HtmlGenericControl ctrl = new HtmlGenericControl("DIV");
            Label lbl = new Label();
            lbl.Text = PortalController.Globalization.GetText("Text.MailBody", "Tělo");
            lbl.CssClass = "Normal Label";
            body = new TextBox();
            body.TextMode = TextBoxMode.MultiLine;
            body.Rows = 10;
            body.Columns = 50;
            string bodyText = getConfig("DefaultBodyText");
            if (!string.IsNullOrEmpty(bodyText))
            {
                body.Text = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(bodyText));
            }
            body.CssClass = "Normal Body";
            ctrl.Controls.Add(lbl);
            ctrl.Controls.Add(body);
            return ctrl;
        }

        /// <summary>
        /// An empty recipient is replaced by the configured address and name, each trying
        /// "Recipient" then "Recepient" keys; the sender address goes out with no display name.
        /// </summary>
        private bool sendMail(Control parent, string sender, string recipient, string subject, string body, bool isBodyHtml, out string errorMessage)
        {
            errorMessage = null;
            string email = sender;
            string toEmail = recipient;
            string toName = null;

            if (string.IsNullOrEmpty(recipient))
            {
                toEmail = getConfig("RecipientAddress") ?? getConfig("RecepientAddress");
                toName = getConfig("RecipientName") ?? getConfig("RecepientName");
            }
            string aSubject = subject;
            string aBody = body;


            // Result texts come from "SuccessText" and "ErrorText" settings, with built-in
            // defaults when missing.
            string txt = getConfig("SuccessText") ?? "Váš dotaz byl úspěšně odeslán";
            string err = getConfig("ErrorText") ?? "Při odesílání mailu došlo k chybě:";

            bool res = false;
            var control = parent as SendMailControl;

            string resultMessage;
            string resultType;

            // Returns true only when the mail controller exists and SendMail does not throw;
            // errorMessage then holds the bare exception message used for RedirectErr.
            var mc = PortalController.Mail.Controller;
            if (mc != null)
            {
                try
                {
                    mc.SendMail(email, null, toEmail, toName, aSubject, aBody, isBodyHtml, false);
                    resultMessage = txt;
                    resultType = "OK";
                    res = true;
                }
                catch (Exception ex)
                {
                    resultMessage = err + " " + ex.Message;
                    if (ex is SmtpException smtpException)
                    {
                        resultMessage += $" ({(int)smtpException.StatusCode}, {smtpException.StatusCode.ToString()})";
                    }
                    resultType = "Error";
                    errorMessage = ex.Message;
                    PortalController.Logging.LogException(ex, "SendMail", null); ;
                }
                // The result goes to the control's sendStatus when there is one, otherwise into
                // the parent itself.
                if (control != null && control.sendStatus != null)
                {
                    TELVINIA.Web.Utils.SetControlValue(control.sendStatus, resultMessage);
                }
                else if (parent != null)
                {
                    TELVINIA.Web.Utils.SetControlValue(parent, resultMessage);
                }
                else
                {
                    parent.Controls.AddAt(0, new LiteralControl(@"<div class=""Normal " + resultType + @""">" + resultMessage + @"</div>"));
                }
            }
            return res;

        }

    }

    /// <summary>
    /// View for goods item email form.
    /// </summary>
    public class GoodsItemMailControl : SendMailControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public GoodsItemMailControl() { }
    }

    /// <summary>
    /// Control for mail sending.
    /// </summary>
    public class SendMailControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Result column.
        /// </summary>
        public Control sendStatus;

        /// <summary>
        /// Recipient address.
        /// </summary>
        public TextBox recipientEmail;

        /// <summary>
        /// Form content.
        /// </summary>
        public HtmlGenericControl content;

        /// <summary>
        /// Sender column.
        /// </summary>
        public Label senderLabel;

        /// <summary>
        /// Sender email.
        /// </summary>
        public TextBox senderEmail;
        /// <summary>
        /// Validator of sender email.
        /// </summary>
        protected RequiredFieldValidator SenderEmailValidator;

        /// <summary>
        /// Sender name column.
        /// </summary>
        public Label senderNameLabel;
        /// <summary>
        /// Sender name.
        /// </summary>
        public TextBox senderName;
        /// <summary>
        /// Sender phone column.
        /// </summary>
        public Label senderPhoneLabel;
        /// <summary>
        /// Sender phone.
        /// </summary>
        public TextBox senderPhone;
        /// <summary>
        /// Sender mobile phone column.
        /// </summary>
        public Label senderMobilePhoneLabel;
        /// <summary>
        /// Sender mobile phone.
        /// </summary>
        public TextBox senderMobilePhone;

        /// <summary>
        /// Mail subject column.
        /// </summary>
        public Label subjectLabel;
        /// <summary>
        /// Mail subject.
        /// </summary>
        public TextBox subject;

        /// <summary>
        /// Mail text column.
        /// </summary>
        public Label bodyLabel;
        /// <summary>
        /// Mail text.
        /// </summary>
        public TextBox body;

        /// <summary>
        /// Send mail button
        /// </summary>
        public Button sendBtn;

    }

    /// <summary>
    /// Code-behind base for a subscription form view; its public fields receive the controls whose
    /// IDs match in the markup that inherits it.
    /// </summary>
    public class NewsSubscriptionControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// Message info
        /// </summary>
        public Control sendStatus;

        /// <summary>
        /// Label, input and submit button of the subscription form; sendStatus above holds the
        /// message shown after submitting.
        /// </summary>
        public Label emailLabel;
        public TextBox email;
        public Button submitBtn;
    }



}
