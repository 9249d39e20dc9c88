/*
 * Serves a file request through a bare page: portal initialization runs during init, then the load
 * phase hands the current HttpApplication to GetFileBase.GetFile.
 */
using System;
using System.Web.UI;
using FENDANIA.Portal;

namespace FENDANIA.Portal.Controls
{
    public class GetFile : Page
    {
        private GetFileBase _getFile;
        protected override void OnInit(EventArgs e)
        {
            PortalController.Initialization.Initialize();
            _getFile = new GetFileBase();
            base.OnInit(e);
        }
        protected override void OnLoad(EventArgs e)
        {
            _getFile.GetFile(Context.ApplicationInstance);
        }
    }
}
