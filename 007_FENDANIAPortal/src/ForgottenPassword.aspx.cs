/*
 * Runs a password-recovery page by handing its message panel, four step panels, input boxes,
 * question label and hidden field to a ForgottenPasswordHelper whose handlers receive the button
 * clicks. Each load builds a fresh helper, sets the page title and wires the three submit buttons
 * to it. Pre-render is forwarded to the same helper.
 */
using System;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FENDANIA.Portal.Controls;

namespace FENDANIA.Portal
{
	public class ForgottenPassword : System.Web.UI.Page
	{
		protected HtmlLink DesktopModules_QI_eShop_DNN_Module;
		protected HtmlLink Portals__default_;
		protected HtmlForm PwdForm;
		protected System.Web.UI.WebControls.Panel MessagePanel;
		protected Panel LoginPanel;
		protected LabelEx lbl_User_Login;
		protected TextBox Login;
		protected Button SubmitLogin;
		protected HiddenField Help;
		protected Panel QuestionValidationPanel;
		protected LabelEx lbl_User_ControlQuestion;
		protected System.Web.UI.WebControls.Label SecurityQuestion;
		protected LabelEx lbl_User_Answer;
		protected TextBox SecurityAnswer;
		protected Button SubmitAnswer;
		protected Panel NewPasswordPanel;
		protected LabelEx lbl_User_Password;
		protected TextBox Password;
		protected LabelEx lbl_Text_PasswordConfirm;
		protected TextBox PasswordConfirm;
		protected Button SubmitPassword;
		protected Panel FinishedPanel;
		protected LabelEx lbl_Text_PasswordChanged;

		private ForgottenPasswordHelper _helper;

		protected override void OnLoad(
			EventArgs e
		)
		{
			base.OnLoad(e);
			// A new helper is built on every request. It must exist before the Click wiring below
			// and before OnPreRender, which calls it with no null check.
			_helper = new ForgottenPasswordHelper(
				MessagePanel,
				LoginPanel,
				QuestionValidationPanel,
				NewPasswordPanel,
				FinishedPanel,
				Login,
				Password,
				PasswordConfirm,
				SecurityQuestion,
				SecurityAnswer,
				Help
			);
			Title = PortalController.Functions.GetFunctionShortName("ForgottenPassword", "Zapomenuté heslo");
			Login.Focus();
			// Handlers are attached in OnLoad, which ASP.NET runs before it raises postback
			// control events, so a click on this request still reaches the helper.
			SubmitLogin.Click += _helper.SubmitLoginClick;
			SubmitAnswer.Click += _helper.SubmitAnswerClick;
			SubmitPassword.Click += _helper.SubmitPasswordClick;
		}

		protected override void OnPreRender(
			EventArgs e
		)
		{
			_helper.OnPreRender(e);
		}
	}
}
