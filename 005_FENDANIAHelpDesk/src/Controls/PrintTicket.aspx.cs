/*
 * Two print pages, one for the ticket list and one for ticket detail. Each loads a user control
 * from the HelpDesk controls folder, using the "user_" prefixed .ascx when that file exists and
 * the default one otherwise. The control is placed in ContentBody, else in Body, else at the page
 * root.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk.Controls
{
	public class PrintTicketListPage : QIPageBase
	{
		protected PlaceHolder ContentBody;
		protected Control Body;

		protected override void OnInit(EventArgs e)
		{
			// The portal is initialized before base.OnInit so that the base page can use it.
			PortalController.Initialization.Initialize();

			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			IQIUser pUser = PortalController.GetUser() as IQIUser;
			// Nothing is loaded for a request without a portal user.
			if (pUser == null) return;

			Control c;
			string controlPath = PortalController.Settings.GetControlsDirectory(FunctionModule.HelpDesk) + "user_PrintTicketList.ascx";
			if (!File.Exists(MapPath(controlPath))) controlPath = PortalController.Settings.GetControlsDirectory(FunctionModule.HelpDesk) + "PrintTicketList.ascx";
			c = LoadControl(controlPath);
			if (c != null)
			{
				if (ContentBody != null)
				{
					ContentBody.Controls.Add(c);
				}
				else if (Body != null)
				{
					Body.Controls.Add(c);
				}
				else
				{
					Controls.Add(c);
				}
			}
		}
	}

	public class PrintTicketDetailPage : QIPageBase
	{
		protected PlaceHolder ContentBody;
		protected Control Body;

		protected override void OnInit(EventArgs e)
		{
			PortalController.Initialization.Initialize();

			base.OnInit(e);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			IQIUser pUser = PortalController.GetUser() as IQIUser;
			// The detail page also renders for a request without a user when an "id" parameter is
			// present.
			if (pUser == null && string.IsNullOrEmpty(Request["id"])) return;

			Control c;
			string controlPath = PortalController.Settings.GetControlsDirectory(FunctionModule.HelpDesk) + "user_PrintTicketDetail.ascx";
			if (!File.Exists(MapPath(controlPath))) controlPath = PortalController.Settings.GetControlsDirectory(FunctionModule.HelpDesk) + "PrintTicketDetail.ascx";
			c = LoadControl(controlPath);
			if (c != null)
			{
				if (ContentBody != null)
				{
					ContentBody.Controls.Add(c);
				}
				else if (Body != null)
				{
					Body.Controls.Add(c);
				}
				else
				{
					Controls.Add(c);
				}
			}
		}
	}

}
