/*
 * Renders the registration summary for the current user. OnLoad picks which user to show, adds a
 * pending-confirmation notice when that user's Active value is 2, then fills the RegData
 * placeholder from the RegistrationOverview.htm template. ProcessTemplate is public and static, so
 * other code can render the same template for any user: it binds the user as entity "User" and
 * sends tokens the template helper leaves unresolved to unknownToken. That handler fills
 * User.Password and User.Answer from the ticket items System.ClearPassword and System.ClearAnswer,
 * so they show text only while those items are present.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;

namespace FENDANIA.Portal.Controls
{
	/// <summary>
	/// Summary description for Registration.
	/// </summary>
	public class RegistrationOverview : QIUserControl
	{
		bool _usePersonData = false;
		protected PlaceHolder RegData;

    public override string ControlName
    {
      get
      {
        // The title switches to the account-settings function name only when the query string
        // carries Set=1; any other value, or no parameter, yields the registration function name.
        if ("1".Equals(Request.QueryString["Set"]))
          return FENDANIA.Portal.PortalController.Functions.GetFunctionName("LoginSettings", "Nastavení účtu");
        else
          return FENDANIA.Portal.PortalController.Functions.GetFunctionName("Registration", "Registrace");
      }
    }

    protected override void OnLoad(EventArgs e)
		{
			// The key "User.UsePersonRecipientData" wins; the unprefixed key is read only when the
			// first lookup returns null.
			_usePersonData = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "User.UsePersonRecipientData") ?? FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "UsePersonRecipientData"));

			base.OnLoad(e);

			IQIUser user = PortalController.GetUser() as IQIUser;
      // With no user nothing is rendered at all, not even the confirmation notice.
      if (user == null) return;

      if (user.IsAnonymous)
			{
        // uživatel čerstvě zaregistrován
        object newUserICObj = PortalController.GetTicket().Items["Registration.NewUserIC"];
				// Right after registration the visitor is still anonymous, so the new account's
				// IC/U key is passed through the ticket and that account is shown instead of the
				// anonymous user.
				if (newUserICObj != null)
				{
					// The items are unboxed as exactly long and int, so whatever stores them must
					// box those types; any other boxed type throws InvalidCastException.
					long newUserIC = (long)newUserICObj;
          int newUserU = (int)PortalController.GetTicket().Items["Registration.NewUserU"];
					user = PortalController.Entity.GetEntityByICU<IUser>(newUserIC, newUserU) as IQIUser;
          // Both items are removed once read, so the new account is shown on this load only and a
          // later request falls back to the anonymous user.
          PortalController.GetTicket().Items.Remove("Registration.NewUserIC");
          PortalController.GetTicket().Items.Remove("Registration.NewUserU");
        }
			}

			if (user.Active == 2)
			{
				// registrace ve stavu čekání na potvrzení
				Label info = new Label();
				info.CssClass = "ConfirmedRegInfo";
				info.Text = getText("Text.ConfirmedRegInfo", "Proces registrace byl započat, vyžaduje však potvrzení ze strany provozovatele. O dokončení budete informováni e-mailem.");
				// Added before the template, so the notice renders above the registration data.
				RegData.Controls.Add(info);
				RegData.Controls.Add(new LiteralControl("<br/><br/>"));
			}

			Control tpl = ProcessTemplate(Page, user, "RegistrationOverview.htm");

			if (tpl != null)
			{
				RegData.Controls.Add(tpl);
			
				// The lookup runs only after tpl is in the control tree, so it can reach a Print
				// control that comes from the template.
				Control regDataPrintBtn = FindControl("Print");
				if (regDataPrintBtn != null)
				{
					// For a pending registration the print button is kept even without login;
					// otherwise the user must be authenticated and have access to
					// Portal.PrintRegData, or the button is hidden.
					if (user.Active == 2 || (PortalController.Security.IsUserAuthenticated() && PortalController.Security.IsAccessible("Portal.PrintRegData")))
					{
						setControlText(regDataPrintBtn, PortalController.Functions.GetFunctionShortName("Portal.PrintRegData", "Tisk registračních údajů"));
					}
					else
					{
						regDataPrintBtn.Visible = false;
					}
				}
			}
		}

    public static Control ProcessTemplate(System.Web.UI.Page page, IQIUser user, string templateName)
    {
      // A null or empty name falls back to the default template, so callers may pass null.
      if (string.IsNullOrEmpty(templateName))
        templateName = "RegistrationOverview.htm";

      TemplateHelper th = new TemplateHelper(page, PortalController.Settings.GetModuleDirectory("RegistrationOverview"), templateName, new ProcessTokenDelegate(unknownToken), null, null);
      th.AddEntity("User", user);

      Control tpl = th.Process();
      return tpl;
    }

    private static Control unknownToken(TokenInfo tokenInfo)
    {
			TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
			// Tokens inside a section the template helper is currently hiding produce nothing.
			if (th != null && !th.IsCurrentVisible) return null;

      if (tokenInfo.TokenName.Equals("User.Password"))
			{
				tokenInfo.Handled = true;
        // The value is read from the ticket at render time; a missing or non-string item gives
        // null through the "as" cast, so the literal is empty.
        return new LiteralControl(FENDANIA.Portal.PortalController.GetTicket().Items["System.ClearPassword"] as string);
			}

      if (tokenInfo.TokenName.Equals("User.Answer"))
      {
        tokenInfo.Handled = true;
        return new LiteralControl(FENDANIA.Portal.PortalController.GetTicket().Items["System.ClearAnswer"] as string);
      }

      // Any other token is returned with Handled left unset and no control.
      return null;
    }
  }
}
