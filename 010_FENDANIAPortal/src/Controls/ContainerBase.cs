/*
 * Base user control for page containers: it keeps the container's file path, from which it derives
 * the folder URL, and a title that it pushes into a title control in its own markup.
 */
namespace FENDANIA.Portal.Controls
{
    using System;
    using System.IO;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using TELVINIA.Web;

    public class ContainerBase : UserControl, IContainerBase
    {
        #region Vars
        private string _containerPath;
        private string _title;
        #endregion

        #region Overrides

        protected override void OnInit(EventArgs e)
        {
            // With view state off, nothing set on this container survives a postback, so Title has
            // to be set again on every request.
            this.EnableViewState = false;
            base.OnInit(e);
        }

        #endregion

        public string ContainerPath
        {
            get
            {
                return _containerPath;
            }
            set
            {
                _containerPath = value;
            }
        }

        public string SkinPath
        {
            get
            {
                // ContainerPath must be set first. Removing the file name leaves the folder, so
                // "~/Containers/Blue/Box.ascx" becomes "~/Containers/Blue/" before it is resolved.
                return this.Page.ResolveUrl(ContainerPath.Replace(Path.GetFileName(ContainerPath), ""));
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;

                // The IDs are tried in order and the first match wins. If none matches, the value
                // is still stored but nothing is shown.
                Control title = Utils.FindControlByID(this, "title", true);
                if (title == null) title = Utils.FindControlByID(this, "Title", true);
                if (title == null) title = Utils.FindControlByID(this, "dnnTITLE", true);
                if (title != null)
                {
                    Utils.SetControlValue(title, _title);
                }
            }
        }
    }
}
