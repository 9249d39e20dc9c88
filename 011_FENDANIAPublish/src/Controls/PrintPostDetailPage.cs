/*
 * Page that shows a post ready for printing. It initializes the portal before the base page
 * initializes, then loads the print-detail user control into ContentBody, then Body, then the page
 * itself.
 */
using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;

namespace FENDANIA.Publish.Controls
{
	public class PrintPostDetailPage : QIPageBase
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
			base.OnLoad (e);

			{
				// A user_PrintPostDetail.ascx in the module's controls directory is preferred when
				// the file exists; otherwise PrintPostDetail.ascx is loaded.
				string url = PortalController.Settings.GetControlsDirectory(FunctionModule.QPublish) + "user_PrintPostDetail.ascx";
                if (!File.Exists(MapPath(url))) url = PortalController.Settings.GetControlsDirectory(FunctionModule.QPublish) + "PrintPostDetail.ascx";
                Control ctrlData = LoadControl(url);
				if(ctrlData != null) 
				{
					if(ContentBody != null)
					{
						ContentBody.Controls.Add(ctrlData);
					}
					else if(Body != null)
					{
						Body.Controls.Add(ctrlData);
					}
					else 
					{
						this.Controls.Add(ctrlData);
					}
				}
			}

		}
	}
}
