/*
 * Print page for the logged-in user's registration data: after portal initialization, load fills
 * the RegData placeholder from the PrintRegData.htm template, only for an authenticated IQIUser
 * with access to Portal.PrintRegData.
 */
using System;

using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Utils;

// ReSharper disable once CheckNamespace
namespace FENDANIA.Portal.Controls {
	/// <summary>
    /// The RegPrint page class
    /// </summary>
    public class RegPrint : QIPageBase
    {
        protected HtmlLink DesktopModules_QI_eShop_DNN_Module;
        protected PlaceHolder RegData;

        protected override void OnInit(EventArgs e)
        {
	        PortalController.Initialization.Initialize();

			base.OnInit(e);
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Any failed check leaves RegData empty without an error message.
            if (!PortalController.Security.IsUserAuthenticated() || !PortalController.Security.IsAccessible("Portal.PrintRegData")) return;
            IQIUser user = PortalController.GetUser() as IQIUser;
            if (user == null) return;
            Control cont = RegistrationOverview.ProcessTemplate(Page, user, "PrintRegData.htm");
            if (cont != null) RegData.Controls.Add(cont);
        }
    }
}
