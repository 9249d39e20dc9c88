/*
 * Hosts a password-recovery form and passes its panels and inputs to a ForgottenPasswordHelper,
 * which handles the button clicks and the pre-render work. The helper is rebuilt on every load,
 * before the base load runs. The three buttons get localized texts and are wired to the helper's
 * click handlers, and pre-render is forwarded to the helper. The access check is made without
 * throwing.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Portal.Controls
{
public class ForgottenPassword : QIUserControl, ITokenAware
  {
	  protected IButtonControl SubmitLogin;
	  protected IButtonControl SubmitAnswer;
	  protected IButtonControl SubmitPassword;
	  private ForgottenPasswordHelper _helper;
	  protected Panel MessagePanel;
	  protected Panel LoginPanel;
	  protected LabelEx lbl_User_Login;
	  protected TextBox Login;
	  protected HiddenField Help;
	  protected Panel QuestionValidationPanel;
	  protected LabelEx lbl_User_ControlQuestion;
	  protected System.Web.UI.WebControls.Label SecurityQuestion;
	  protected LabelEx lbl_User_Answer;
	  protected TextBox SecurityAnswer;
	  protected Panel NewPasswordPanel;
	  protected LabelEx lbl_Text_NewPassword;
	  protected TextBox Password;
	  protected LabelEx lbl_Text_PasswordConfirm;
	  protected TextBox PasswordConfirm;
	  protected Panel FinishedPanel;
	  protected LabelEx lbl_Text_PasswordChanged;

	  public ForgottenPassword() : base()
      {
	    FunctionName = "ForgottenPassword";
	    setFunctionNameTitle = false;
      }
	  
	  /// <summary>
	  /// Passes false whatever the caller asks, so a failed access check returns false rather than
	  /// raising an exception.
	  /// </summary>
	  protected override bool checkFunctionAccessRights(bool throwException)
      {
	    return base.checkFunctionAccessRights(false);
      }

	  protected override void OnInit(EventArgs e)
      {
	    PortalController.Initialization.Initialize();
	    base.OnInit(e);
      }

	  protected override void OnLoad(EventArgs e)
      {
	    // Built on each request because the helper takes this request's control instances. It must
	    // exist before the click handlers below are attached.
	    _helper = new ForgottenPasswordHelper(MessagePanel, LoginPanel, QuestionValidationPanel,
		  NewPasswordPanel, FinishedPanel, Login, Password, PasswordConfirm, SecurityQuestion,
		  SecurityAnswer, Help);
	    base.OnLoad(e);
	    // The button's current markup text is the fallback when no "Text.OK" translation exists.
	    SubmitLogin.Text = PortalController.Globalization.GetText("Text.OK", SubmitLogin.Text);
	    SubmitAnswer.Text = PortalController.Globalization.GetText("Text.OK", SubmitAnswer.Text);
	    SubmitPassword.Text = PortalController.Globalization.GetText("Text.OK", SubmitPassword.Text);
	    Login.Focus();
	    // Attaching handlers in OnLoad works because ASP.NET raises postback click events after
	    // the Load stage.
	    SubmitLogin.Click += _helper.SubmitLoginClick;
	    SubmitAnswer.Click += _helper.SubmitAnswerClick;
	    SubmitPassword.Click += _helper.SubmitPasswordClick;
      }

	  protected override void OnPreRender(EventArgs e)
      {
	    _helper.OnPreRender(e);
      }
    #region ITokenAware Members
	  
	  private TokenInfo _tokenInfo = null;
	  public void SetToken(TokenInfo tokenInfo)
      {
	    _tokenInfo = tokenInfo;
      }
    #endregion
}
}
