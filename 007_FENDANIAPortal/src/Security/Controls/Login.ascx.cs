/*
 * Renders and drives a login form: OnLoad localizes the labels, pre-fills the user name, wires the
 * click handlers, picks the kind of submit control and hooks the Enter key, while preRender hides
 * the form whenever a password subcontrol is shown. The click path trims the name and strips its
 * diacritics, loads the user entity by login and passes it to the portal security login. On
 * success it raises the authenticated event, drops cached user services and redirects; on failure
 * it logs, records the client IP and shows the message. Token properties set through SetToken take
 * precedence over request parameters for the button settings and supply the return function.
 */
using System;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Configuration;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.src;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;
using TELVINIA.Web;
namespace FENDANIA.Portal.Security.Controls {
	public class Login : QIUserControl, ITokenAware {
		/// <summary>
		/// When set, its properties replace the lbt, btnText, btnCls and lbi request parameters,
		/// give the ReturnFunction for the redirect and are handed to the password subcontrols and
		/// to the authenticated event.
		/// </summary>
		private TokenInfo _tokenInfo;
		/// <summary>
		/// The control that really submits: cmdLogin, or the image, link or glyph control that
		/// checkLoginButtonType puts in its place; OnLoad reads its ClientID for the Enter key
		/// script.
		/// </summary>
		private IButtonControl _sumbitControl;

		protected System.Web.UI.WebControls.Label lbl_Username;
		protected System.Web.UI.WebControls.Label lbl_Password;
		protected TextBox username;
		protected TextBox password;
		protected Button cmdLogin;
		protected PlaceHolder loginForm;

		protected LinkButton btnForgottenPassword;
		protected Control forgottenPwd;

		protected System.Web.UI.HtmlControls.HtmlControl forgottenPwdLink;
		protected System.Web.UI.HtmlControls.HtmlControl forgottenPwdPanel;

		protected LinkButton btnNewPassword;
		protected Control newPwd;

		protected System.Web.UI.HtmlControls.HtmlControl newPwdLink;
		protected System.Web.UI.HtmlControls.HtmlControl newPwdPanel;

		protected ImageButton imgBtn;

		protected Panel MessagePanel;

		/// <summary>
		/// Walks up from Parent through every ancestor, trying four IDs in order at each level; the
		/// first match (or its first child, if it has one) gets the text and the walk stops, so a
		/// null label or no match changes nothing.
		/// </summary>
		void setLabel(string label) {
			if (label != null) {
				Control lbl = Parent;
				while (lbl != null) {
					Control title = Utils.FindControlByID(lbl, FENDANIA.Portal.PortalController.WebPage.ModuleTitleLabelName, false) ??
					 Utils.FindControlByID(lbl, @"title", false) ??
					 Utils.FindControlByID(lbl, @"Title", false) ??
					 Utils.FindControlByID(lbl, @"dnnTITLE", false);
						// first search for title label inside parent DNN panels next 'title'
					if (title != null) {
						if (title.Controls.Count > 0) title = title.Controls[0];
						Utils.SetControlValue(title, label);
						break;
					}
					lbl = lbl.Parent;
				}
			}
		}

		protected override void OnInit(EventArgs e) {
			startWatcher();
			// The default is set before base.OnInit so that the base class sees a function name
			// during initialization.
			if (string.IsNullOrEmpty(FunctionName)) FunctionName = "Login";

			base.OnInit(e);

			stopWatcher();
		}

		protected override bool checkFunctionAccessRights(bool throwException) {
			// On the login page, an anonymous request gets access when the function is allowed,
			// without the base check; every other case calls the base with throwException false
			// whatever the argument was.
			if (PortalController.Navigation.IsOnLoginPage() && !Request.IsAuthenticated && PortalController.Security.CheckAllowedFunction(FunctionDefinition.FunctionID)) return true;
			return base.checkFunctionAccessRights(false);
		}

		protected override void OnLoad(EventArgs e) {

			startWatcher();
			if (string.IsNullOrEmpty(FunctionName)) FunctionName = "Login";

			base.OnLoad(e);
			if (lbl_Username != null) {
				lbl_Username.Text = PortalController.Globalization.GetText("User.Login", lbl_Username.Text);
			}

			if (lbl_Password != null) {
				lbl_Password.Text = PortalController.Globalization.GetText("User.Password", lbl_Password.Text);
			}

			if (!Request.IsAuthenticated) {
				// The query string name is copied only on the first request, so a name typed
				// before a postback is not overwritten.
				if (!this.Page.IsPostBack) {
					if (Request.QueryString[@"username"] != null) {
						username.Text = Request.QueryString[@"username"];
					}
				}
				password.AutoCompleteType = AutoCompleteType.Disabled;
				// Writes the posted password back as the value attribute so the field keeps its
				// content after a postback.
				password.Attributes.Add("value", password.Text);
			}

			// Without submit behavior the button posts back through the client postback script,
			// which keeps the browser's default form submit out of it.
			cmdLogin.UseSubmitBehavior = false;
			// Handlers are attached on every load because ASP.NET does not keep event wiring
			// between requests.
			cmdLogin.Click += new EventHandler(cmdLogin_Click);
			if (btnForgottenPassword != null) {
				// must check if the link is visible
				if (PortalController.Security.IsAccessible("ForgottenPassword")) {
					// When the function has no short name, the text from the markup is kept.
					btnForgottenPassword.Text = PortalController.Functions.GetFunctionShortName("ForgottenPassword") ?? btnForgottenPassword.Text;
					btnForgottenPassword.Click += new EventHandler(btnForgottenPasswordClick);
				}
				else {
					btnForgottenPassword.Visible = false;
				}
			}
			if (btnNewPassword != null) {
				// Unlike the forgotten password link, this button is wired without an
				// accessibility check.
				btnNewPassword.Text = PortalController.Functions.GetFunctionShortName("NewPassword") ?? btnNewPassword.Text;
				btnNewPassword.Click += new EventHandler(btnNewPasswordClick);
			}

			// Must run before the Enter key hook below, which reads the _sumbitControl that this
			// call sets.
			checkLoginButtonType();

			if (PortalController.Navigation.IsOnLoginPage()) {
				// on the login page show the password links and panels

				if (forgottenPwdLink != null) {
					forgottenPwdLink.Visible = true;
				}
				if (forgottenPwdPanel != null) {
					forgottenPwdPanel.Visible = true;
				}
				if (newPwdLink != null) {
					newPwdLink.Visible = true;
				}
				if (newPwdPanel != null) {
					newPwdPanel.Visible = true;
				}
			}
			else {
				// hook "press Enter" event to the password field
				password.Attributes.Add("onkeypress", string.Format("return QIPortalAPI.onEnterKey(event, '{0}');", ((Control)_sumbitControl).ClientID));
			}

			// set title from function name
			FENDANIA.Portal.IQIFunction function = PortalController.Functions.GetFunction("Login");
			if (function != null) {
				// The Login function's name becomes the text of the nearest enclosing title
				// control.
				setLabel(function.Name);
			}
			stopWatcher();
		}
		/// <summary> Check for login Button mode. This method has to be colled before return of aspx main method. Set the button visible = false, to hide the server side button. </summary>
		private void checkLoginButtonType() {
			// always do not validate in login form ;)
			cmdLogin.CausesValidation = false;

			// button type
			string btnType = _tokenInfo != null ? _tokenInfo.GetPropertyValue("ButtonType") : Request["lbt"];
			// A missing type falls back to "button", which keeps cmdLogin and only restyles it.
			if (string.IsNullOrEmpty(btnType)) btnType = "button";
			// button text
			string btnText = _tokenInfo != null ? _tokenInfo.GetPropertyValue("ButtonText") : Request["btnText"];
			// button class
			string btnClass = _tokenInfo != null ? _tokenInfo.GetPropertyValue("ButtonClass") : Request["btnCls"];
			// The localized text is looked up under "Text.LoginButton", with a Czech default
			// string.
			if (string.IsNullOrEmpty(btnText)) btnText = PortalController.Globalization.GetText("Text.LoginButton", "Přihlásit");

			// The default covers "none", "button" and any unknown type; an unknown type matches no
			// case and leaves cmdLogin with its markup text.
			_sumbitControl = cmdLogin;
			// Lower-casing lets "Image" or "LINK" match too.
			switch (btnType.ToLowerInvariant()) {
				case "none":	// no visible login button
					// Hidden by CSS but still rendered, so its ClientID stays valid for the Enter
					// key script.
					cmdLogin.Attributes["style"] += ";display:none;";
					return;
				case "image":	// image button
					cmdLogin.Visible = false;		// hide orig. btn
					imgBtn = new ImageButton();
					imgBtn.AlternateText = btnText;
					imgBtn.ToolTip = btnText;
					imgBtn.CausesValidation = false;
					imgBtn.Click += new System.Web.UI.ImageClickEventHandler(cmdLogin_Click);
					if (!string.IsNullOrEmpty(btnClass)) imgBtn.CssClass = btnClass;
					// The image comes from the ButtonImage token property, or from the lbi
					// parameter when there is no token.
					string btnImage = _tokenInfo != null ? _tokenInfo.GetPropertyValue("ButtonImage") : Request["lbi"];
					imgBtn.ImageUrl = PortalUtils.GetImageUrl(btnImage);
					// place the button into orig. position
					int idx = cmdLogin.Parent.Controls.IndexOf(cmdLogin); ;
					cmdLogin.Parent.Controls.AddAt(idx, imgBtn);
					_sumbitControl = imgBtn;
					break;
				case "link":    // link button
					cmdLogin.Visible = false;		// hide orig. btn
					LinkButton link = new LinkButton();
					link.Text = btnText;
					link.CausesValidation = false;
					link.Click += new EventHandler(cmdLogin_Click);
					if (!string.IsNullOrEmpty(btnClass)) link.CssClass = btnClass;
					// place the control into orig. position
					int idx2 = cmdLogin.Parent.Controls.IndexOf(cmdLogin); ;
					cmdLogin.Parent.Controls.AddAt(idx2, link);
					_sumbitControl = link;
					break;
				case "glyph":
					//hide orig. btn
					cmdLogin.Visible = false; 
					LinkButton lbbtnGlyph = new LinkButton();
					string cls = "" ;
					cls = GlyphHelper.CreateGlyphClassString(tokenInfo);
					// A null glyph class is treated as empty so the concatenation below cannot
					// produce "null".
					if (cls == null) 
					{
						cls = "";
					}
					lbbtnGlyph.Text = "";
					lbbtnGlyph.CausesValidation = false;
					lbbtnGlyph.Click += new EventHandler(cmdLogin_Click);
					if(!String.IsNullOrEmpty(btnClass)) lbbtnGlyph.CssClass = btnClass;
					// The glyph class is appended after a space; with no btnClass the result
					// starts with that space.
					lbbtnGlyph.CssClass = lbbtnGlyph.CssClass + " " + cls;
					//place the control into the orig. position
					int idxBtnGlyph = cmdLogin.Parent.Controls.IndexOf(cmdLogin);
					cmdLogin.Parent.Controls.AddAt(idxBtnGlyph, lbbtnGlyph);
					_sumbitControl = lbbtnGlyph;
					break;
				case "button":
					cmdLogin.Text = btnText;
					if (!string.IsNullOrEmpty(btnClass)) cmdLogin.CssClass = btnClass;
					break;
			}
		}

		/// <summary>
		/// Runs after the click handlers, so a password panel shown by a click hides the form here.
		/// The Enter key handler is added only when OnLoad did not already attach one, which
		/// happens on the login page.
		/// </summary>
		protected override void preRender(EventArgs e) {
			base.preRender(e);
			if (forgottenPwd != null && forgottenPwd.Visible) {
				loginForm.Visible = false;
			}
			else if (newPwd != null && newPwd.Visible) {
				loginForm.Visible = false;
			}
			if (loginForm.Visible) {
				string oldentrker = password.Attributes["onkeypress"];
				if (string.IsNullOrEmpty(oldentrker) || oldentrker.IndexOf("onEnterKey", StringComparison.Ordinal) == -1) {
					setEnterKeyHandler(password, cmdLogin);
				}
			}
			if (PortalController.Navigation.IsOnLoginPage()) {
				// On the login page, focus moves to the user name field once the document is
				// ready.
				string jsSet = string.Format("QIPortalAPI.setFocus('{0}');\n", username.ClientID);
				PortalController.WebPage.RegisterDocReadyScript("loginFocus", jsSet);
			}
		}

		private void btnForgottenPasswordClick(object sender, EventArgs e) {
			loginForm.Visible = false;
			// The ForgottenPassword control is loaded only once, into its panel if there is one,
			// else into this control itself.
			if (forgottenPwd == null) {
				forgottenPwd = PortalUtils.GetControl("ForgottenPassword.ascx", PortalController.GetUser());
				if (forgottenPwd != null) {
					if (forgottenPwdPanel != null) forgottenPwdPanel.Controls.Add(forgottenPwd);
					else Controls.Add(forgottenPwd);
				}
			}
			if (forgottenPwd != null) {
				// Passing the token on lets the subcontrol use the same token settings.
				if (_tokenInfo != null && forgottenPwd is ITokenAware) ((ITokenAware)forgottenPwd).SetToken(_tokenInfo);
				forgottenPwd.Visible = true;
			}
		}

		private void btnNewPasswordClick(object sender, EventArgs e) {
			loginForm.Visible = false;
			if (newPwd == null) newPwd = forgottenPwd;  // this is for giving access to the XMLScript of the New Password function 
			if (newPwd == null) {
				newPwd = PortalUtils.GetControl("NewPassword.ascx", PortalController.GetUser());
				if (newPwd != null) {
					if (newPwdPanel != null) newPwdPanel.Controls.Add(newPwd);
					else Controls.Add(newPwd);
				}
			}
			if (newPwd != null) {
				if (_tokenInfo != null && newPwd is ITokenAware) ((ITokenAware)newPwd).SetToken(_tokenInfo);
				newPwd.Visible = true;
			}
		}

		/// <summary>
		/// Exceptions are logged with the typed user name and not rethrown, so a failing login
		/// shows no message in MessagePanel.
		/// </summary>
		private void cmdLogin_Click(object sender, EventArgs e) {
			try {
				loginButtonClicked(sender, e);
			}
			catch (Exception ex) {
				PortalController.Logging.LogException(ex, "Login", username.Text);
			}
		}

		private void loginButtonClicked(object sender, EventArgs e) {
			string message;
			// Persistent tickets are on unless the Authentication/PersistentTicket setting says
			// otherwise.
			bool remember = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("Authentication", "PersistentTicket", "true"));
			string user = username.Text;
			// An empty user name ends the click without logging or a message.
			if (string.IsNullOrEmpty(user)) return;

			FENDANIA.Shop.IBasket basket = PortalController.GetService<FENDANIA.Shop.IBasket>();
			// there might be leading or trailing spaces in the username
			user = Tools.RemoveDiacritics(user.Trim());
			Condition cond = new SqlEntityCondition("Login", user, ComparsionOperator.Equals);
			IUser userInfo = EntityHelper.GetEntity<IUser>(cond);
			bool res = PortalController.Security.Login(userInfo, password.Text, remember, false, out message);
			if (res) {
				PortalController.Logging.LogItem(LogItemTypes.Debug, "Login", null, string.Format("Successful login for user: {0}. IP address: {1}", userInfo.Login, Context.Request.UserHostAddress));
				IUserAuthenticatedEvent evt = new UserAuthenticatedEvent(null, userInfo, PortalController.GetTicket());
				evt["TokenInfo"] = _tokenInfo;
				PortalController.Events.Invoke<IUserAuthenticatedEvent>(evt);
				TELVINIA.Utils.ServiceContainer sic = PortalController.GetServiceContainer();
				// After the login these services are removed from the container, which otherwise
				// would keep the values resolved before the login.
				sic.RemoveService<FENDANIA.Portal.IUser>();
				sic.RemoveService<FENDANIA.Portal.IOrganization>();
				sic.RemoveService<FENDANIA.Portal.IPerson>();

				// Redirect priority: a ReturnFunction of "default" goes to the default function, a
				// known function name goes to its URL, and an unknown name falls through to the
				// returnurl handling below.
				if (_tokenInfo != null && _tokenInfo.HasProperty(@"ReturnFunction")) {
					string ReturnFunction = _tokenInfo.GetPropertyValue(@"ReturnFunction");
					if ("default".Equals(ReturnFunction, StringComparison.InvariantCultureIgnoreCase)) {
						PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl(PortalController.Functions.GetDefaultFunction()));
						return;
					}
					FENDANIA.Portal.IQIFunction func = PortalController.Functions.GetFunction(ReturnFunction);
					if (func != null) {
						string funcName = func.Name;
						// For a function named by CreateWebName as X, short URLs give "~/X" and
						// otherwise "~/X.aspx".
						string url = PortalController.Settings.UseShortUrls ? string.Format(@"~/{0}", TELVINIA.Web.Utils.CreateWebName(funcName, "default")) : string.Format(@"~/{0}.aspx", TELVINIA.Web.Utils.CreateWebName(funcName, "default"));
						PortalController.Navigation.Redirect(url);
						return;
					}
				}
				// A missing or non-local returnurl leads back to the application path or the
				// current URL, never to a foreign host.
				if (!isLocalUrl(Request["returnurl"])) {
					if (PortalController.Navigation.IsOnLoginPage() || PortalController.Navigation.IsOnNewPasswordPage()) {
						// this eliminates endless loop for user without def. page ...(if we are on login page, do not redirect to it!)
						PortalController.Navigation.Redirect(PortalController.Settings.ApplicationPath);
					}
					else {
						PortalController.Navigation.RedirectToCurrentUrl(Request);
					}
				}
				else {
					PortalController.Navigation.Redirect(Request["returnurl"]);
				}
			}
			else {
				// Failed attempts are always written to the log, whatever the log level, and the
				// IP is passed to AddBadIP before the message is shown.
				QILogItem logItem = QILogItem.Create(LogItemTypes.Debug, user, null, "Login", user, "Login failed for user: " + user + ", reason: " + message + ".\nIP address: " + Request.UserHostAddress, null, false, null);
				logItem.AllwaysWriteToLog = true;
				PortalController.Logging.LogItem(logItem);
				PortalController.Internals.AddBadIP(Request.UserHostAddress);
				setMessage(message);
			}
		}

		/// <summary>
		/// Rejects empty input and control characters. An absolute URL must be http or https with
		/// the request's host; any other URL loses a leading "~" and is rejected if it starts with
		/// "\", "//" or "/\", or has a colon before any '/', '?' or '#'.
		/// </summary>
		private bool isLocalUrl(string url) {
			if (string.IsNullOrEmpty(url)) return false;
			foreach (char c in url) {
				if (char.IsControl(c)) return false;
			}
			Uri absolute;
			if (Uri.TryCreate(url, UriKind.Absolute, out absolute)) {
				return (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps)
					&& string.Equals(absolute.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
			}
			string path = url.StartsWith("~", StringComparison.Ordinal) ? url.Substring(1) : url;
			if (path.StartsWith("\\", StringComparison.Ordinal)) return false;
			if (path.Length > 1 && path[0] == '/' && (path[1] == '/' || path[1] == '\\')) return false;
			int colon = path.IndexOf(':');
			int sep = path.IndexOfAny(new char[] { '/', '?', '#' });
			// For "a/b:c" the colon is at 3 and the '/' at 1, so it counts as local; "/x?y" has no
			// colon and counts as local too.
			return colon < 0 || (sep >= 0 && sep < colon);
		}

		private void setMessage(string message) {
			// Each call appends another literal, so several messages stack up in the panel.
			MessagePanel.Controls.Add(new System.Web.UI.LiteralControl(message));
			MessagePanel.Visible = true;

		}

		#region ITokenAware Members

		/// <summary>
		/// Forwards the token to password subcontrols that already exist; ones created later get it
		/// in their click handlers.
		/// </summary>
		public void SetToken(TokenInfo tokenInfo) {
			_tokenInfo = tokenInfo;
			if (forgottenPwd is ITokenAware) ((ITokenAware)forgottenPwd).SetToken(tokenInfo);
			if (newPwd is ITokenAware) ((ITokenAware)newPwd).SetToken(tokenInfo);
		}

		#endregion

		/// <summary>
		/// Intentionally left empty so that the title stays the one set in OnLoad.
		/// </summary>
		protected override void setPageTitle(string title, bool force) {
			// title is set in OnLoad phase from function name. NO user interaction !
		}
	}

}
