/*
 * A user control that renders the template named in TemplateName. An ".ascx" name is loaded as a
 * child control. Any other name is processed by TemplateHelper with the current User and Basket
 * entities. Tokens the helper does not know go to a shared goods filter token handler. The output
 * goes into the content control when present, otherwise into this control.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Shop;

namespace FENDANIA.Portal.Controls
{
	public class Template : QIUserControl
	{
		/// <summary>
		/// Optional placeholder for the rendered output; when null, the output is added to this
		/// control's own Controls.
		/// </summary>
		protected Control content;
		private string _templateName;
		private TemplateHelper _template;

		public string TemplateName
		{
			get { return _templateName; }
			set { _templateName = value; }
		}

		protected override void OnInit(EventArgs e)
		{
			// Portal initialization runs before base.OnInit, so it is in place for this control
			// and its base class.
			PortalController.Initialization.Initialize();

			base.OnInit(e);
		}
		private GoodsFilterTemplateTokenHandlers _filterTokenHandler = null;
		protected override void OnLoad(EventArgs e)
		{
			// On the login page the control renders nothing and skips base.OnLoad.
			if (PortalController.Navigation.IsOnLoginPage()) return;

			base.OnLoad(e);

			if (String.IsNullOrEmpty(TemplateName)) return;

			Control c;

            // The extension check ignores case, so "Box.ASCX" is also loaded as a user control.
            if (TemplateName.EndsWith(".ascx", StringComparison.InvariantCultureIgnoreCase))
            {
                c = getControl(TemplateName);
            }
            else
            {
                _template = new TemplateHelper(Page, getModulePath(), TemplateName, unknownToken, null, null);

                IUser user = PortalController.GetUser();
                _template.AddEntity("User", user);

                FENDANIA.Shop.IBasket bs = FENDANIA.Shop.ShopController.Basket.GetBasket();
                _template.AddEntity("Basket", bs);

                c = _template.Process();
            }

			if (c != null)
			{
				if (content != null) content.Controls.Add(c);
				else Controls.Add(c);
			}
		}

		/// <summary>
		/// Tokens whose template instance is currently hidden render nothing. All other tokens go
		/// to one GoodsFilterTemplateTokenHandlers, created on first use and reused for the rest of
		/// the template.
		/// </summary>
		private Control unknownToken(TokenInfo tokenInfo)
		{
			var th = TemplateHelper.GetInstanceFromToken(tokenInfo);
			if (th != null && !th.IsCurrentVisible) return null;

			if (_filterTokenHandler == null) _filterTokenHandler = new GoodsFilterTemplateTokenHandlers();

			Control c = _filterTokenHandler.ProcessToken(tokenInfo);

			return c;
		}
	}
}
