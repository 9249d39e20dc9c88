using System;
using System.Web;
using System.Web.Security;
using TELVINIA.Utils.Web;
using static FENDANIA.Portal.PortalController;
using System.Web.UI;
using TELVINIA.Web;

using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;
using System.Xml.Serialization;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;

using System.Resources;

namespace FENDANIA.Portal.Controls
{
	public class QIModuleBase : UserControl
	{
		/// <summary>
		/// Sets the current module and module directory from which to extract the skin path
		/// </summary>
		/// <param name="currentModule">The module that will be processed on this portal insstace</param>
		public void SetCurrentModule(PortalController.WebPage.Module currentModule)
		{
			this.currentModule = currentModule;
		}
		/// <summary>
		/// Sets the container control
		/// </summary>
		/// <param name="containerControl">container control of the current web control</param>
		public void SetContainer(Control containerControl)
		{
			_containerControl = containerControl;
		}

		protected override void OnInit(EventArgs e)
		{
			init();
			PortalController.Security.CheckForPortalLicense();
			if (QIPortalController.Instance.Status == PortalStatus.Updating) {
				Server.Transfer("~/Updating.aspx");
			} else {
				base.OnInit(e);
				this.Error += new EventHandler(QIDNNModuleBase_Error);
			}
		}
		protected override void OnLoad(EventArgs e)
		{
			if (_ticket == null) init();
		}
		private void init()
		{
			Initialization.Initialize();
			_ticket = PortalController.GetTicket();
		}

		private void QIDNNModuleBase_Error(object sender, EventArgs e)
		{
		}
		protected IInstanceTicket Ticket
		{
			get
			{
				return _ticket;
			}
		}
		/// <summary>
		/// The current DNN portal container control. This may become null as the user navigates away!!
		/// </summary>
		protected Control ContainerControl
		{
			get
			{
				return _containerControl;
			}
			set
			{
				_containerControl = value;
			}
		}
		public string PaneName
		{
			get;
			set;
		}

		/// <summary>
		/// Sets the page title, taking into account any custom pre/suffices
		/// </summary>
		/// <param name="title">Title that will be set</param>
		protected virtual void setPageTitle(string title)
		{
			if (_titlePrefix == null)
			{
				_titlePrefix = PortalController.Configuration.GetConfigurationValue("Page", "TitlePrefix", "");
				_titleSuffix = PortalController.Configuration.GetConfigurationValue("Page", "TitleSuffix", "");
				_defaultTitle = PortalController.Configuration.GetConfigurationValue("Page", "DefaultTitle", "");
			}

			if (title == null) {
				if (string.IsNullOrEmpty(_defaultTitle))
					title = getPageTitle();
				else
					title = _defaultTitle;
			}

			if (!string.IsNullOrEmpty(_titlePrefix))
			{
				if (title == null || !title.StartsWith(_titlePrefix))
					title = _titlePrefix + title;
			}

			if (!string.IsNullOrEmpty(_titleSuffix))
			{
				if (title == null || !title.EndsWith(_titleSuffix))
					title += _titleSuffix;
			}

			this.Page.Title = string.IsNullOrEmpty(title) ? null :  title.Trim();
		}

		/// <summary>
		/// Gets the page title
		/// </summary>
		/// <returns>The page title</returns>
		protected virtual string getPageTitle()
		{
			return this.Page.Title;
		}

		/// <summary>
		/// Gets value from request by control id
		/// </summary>
		/// <param name="controlId">Contro id</param>
		/// <returns>Value or null</returns>
		protected virtual string GetRequestValueByControlId(string controlId)
		{
			return Request[this.ClientID.Replace("_", "$") + "$" + controlId];
		}

		protected virtual Control getControl(string dir, string controlName, IUser user)
		{
			return PortalUtils.GetControl(dir, controlName, user);
		}

		/// <summary>
		/// Sets the function title
		/// </summary>
		/// <param name="label">Title of the function</param>
		protected void SetLabel(string label)
		{
			if (label == null) return;

			if (this.ContainerControl is IContainerBase)
			{
				(ContainerControl as IContainerBase).Title = label;
			}
			else
			{
				Control c = Utils.FindControlByID(ContainerControl, PortalController.WebPage.ModuleTitleLabelName, true)
					?? Utils.FindControlByID(ContainerControl, "title", true)
					?? Utils.FindControlByID(ContainerControl, "Title", true)
					?? Utils.FindControlByID(ContainerControl, "dnnTITLE", true);
				if (c != null) {
					if (c.Controls.Count > 0) c = c.Controls[0];
					Utils.SetControlValue(c, label);
				}
			}
		}

		private IInstanceTicket _ticket = null;
		private Control _containerControl = null;
		protected PortalController.WebPage.Module currentModule = null;
		/// <summary>
		/// The path of SkinSrc. Used to choose a different skin.
		/// </summary>
		protected string SkinSrc
		{
			get
			{
				if (_skinSrc == null)
					return PortalController.WebPage.GetSkinPath();
				else
					return _skinSrc;
			}
			set
			{
				_skinSrc = value;
			}
		}
		private string _skinSrc = null;
		private static string _titlePrefix = null;
		private static string _titleSuffix = null;
		private static string _defaultTitle = null;
	}
}
