/*
 * Renders the page shown after online payment is chosen for an order, which must be set through
 * the constructor or SetOrder before OnLoad. When the inline gateway setting is on, it gets the
 * provider's send-order URL and registers a script that loads the gateway's embed script, sandbox
 * or live, and opens an inline checkout. Otherwise, with automatic redirect configured, it either
 * redirects at once (no redirect template) or renders the redirect template plus a delayed script
 * redirect. Without automatic redirect it renders a provider-specific or generic PaymentInfo
 * template, or built-in markup. unknownToken resolves the PaymentLink token into a plain URL or a
 * link button that resets the payment status before redirecting.
 */
using System;
using System.Web.UI;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Security;
using FENDANIA.Portal.Payments;
using TELVINIA.Utils.Logging;

namespace FENDANIA.Shop.Controls
{
	/// <summary>
	/// Ovlada informacni stranku o online platbe a presmerovani na strankav pateb. brane.
	/// </summary>
	public class OnLinePaymentInfo : QIUserControl
	{
		/// <summary>
		/// Passed to the provider lookup and to templates as the "Order" entity. Nothing here
		/// checks it for null.
		/// </summary>
		IQIOrder _order = null;

		public OnLinePaymentInfo()
		{

		}

		/// <summary>
		/// Kontruktor naplni objednavku
		/// </summary>
		/// <param name="order">Interni identifikator objednavky</param>
		public OnLinePaymentInfo(IQIOrder order)
		{
			this.SetOrder(order);
		}

		/// <summary>
		/// Nastavi identifikator objednavky, podle kterej se objednavka zjistuje
		/// </summary>
		/// <param name="order">Interni identifikator objednavky</param>
		public void SetOrder(IQIOrder order)
		{
			_order = order;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Control resultCtrl;

			string templatesDirectory = getModulePath();
			TemplateHelper template = null;
			string providerString = null;

			// pro GPGopay odesloani vypada cele jinak
			bool isInlineGatewayPaymentType = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "GoPayInlineGateway"));

			bool sandbox = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "OnLinePayment.Sandbox"));

			if (isInlineGatewayPaymentType)
			{
				// The null-conditional call means a missing payment controller leads to the same
				// "gateway unavailable" message as an empty URL.
				IOnlinePaymentProvider goPayProvider = ShopController.PaymentShipment.OnlinePaymentController?.GetProvider(_order);
				if (goPayProvider != null)
					providerString = goPayProvider.GetSendOrderUrl(_order);

				if (String.IsNullOrEmpty(providerString))
				{
					// Nepodarilo se udelat spojeni s platebni branou a vytvorit odkaz na platbu.
					this.Controls.Add(new LiteralControl(PortalController.Globalization.GetText("Text.PaymentGatewayUnavailable", "S platební bránou se nelze spojit a není proto možné vytvořit odkaz na platbu.")));
				}
				else
				{
					// The sandbox setting only switches which host serves the embed script.
					string url = sandbox ? "https://gw.sandbox.gopay.com/gp-gw/js/embed.js" : "https://gate.gopay.cz/gp-gw/js/embed.js";

					// The script loads the embed script, then opens an inline checkout for the
					// send-order URL. Its callback navigates with location.replace, which puts no
					// new history entry after this page. A load failure is only written to the
					// console.
					string script = @"function loadScript(scriptUrl) {
  const script = document.createElement('script');
  script.src = scriptUrl;
  document.body.appendChild(script);

  return new Promise((res, rej) => {
    script.onload = function() {
      res();
    }
    script.onerror = function () {
      rej();
    }
  });
}

 loadScript('" + url + @"')
  .then(() => {
    _gopay.checkout({gatewayUrl: '" + providerString + @"', inline: true}, (checkoutResult) => { window.location.replace(checkoutResult.url); });
  })
  
  .catch((err) => {
    console.error(err);
  });";

					PortalController.WebPage.RegisterDocReadyScript("GoPayJsApiScript", script);
				}
			}
			else
			{
				// bez GoPay Inline Gateway
				bool automaticRedirect = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("eShop", "PaymentAutoRedirect"));
				// An empty template setting falls back to "OnlinePaymentRedirect.htm", but only if
				// that file exists in the core templates directory, resolved through MapPath.
				string onLinePaymentAutoRedirectTemplate = PortalController.Configuration.GetConfigurationValue(null, "PaymentAutoRedirectTemplate");

				{
					// pokud neni nastavena sablona pro presmerovani na online platbu a existuje
					// sablona "OnlinePaymentRedirect.htm", tak pouzije pro dalsi zpracovani.
					if (String.IsNullOrEmpty(onLinePaymentAutoRedirectTemplate))
					{
						if (System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(PortalController.Settings.GetTemplatesDirectory(FunctionModule.Core) + "OnlinePaymentRedirect.htm")))
							onLinePaymentAutoRedirectTemplate = "OnlinePaymentRedirect.htm";
					}
				}

				IOnlinePaymentProvider onLinePaymentProvider = ShopController.PaymentShipment.OnlinePaymentController?.GetProvider(_order);

				// Only the automatic-redirect path asks the provider for the URL up front. The
				// manual path gets it later, inside the PaymentLink token.
				if (automaticRedirect)
				{
					if (onLinePaymentProvider != null)
						providerString = onLinePaymentProvider.GetSendOrderUrl(_order);
					if (String.IsNullOrEmpty(providerString))
					{
						// Nepodarilo se udelat spojeni s platebni branou a vytvorit odkaz na platbu.
						this.Controls.Add(new LiteralControl(PortalController.Globalization.GetText("Text.PaymentGatewayUnavailable", "S platební bránou se nelze spojit a není proto možné vytvořit odkaz na platbu.")));
					}
					else if (String.IsNullOrEmpty(onLinePaymentAutoRedirectTemplate))
					{
						// bez sablony
						PortalController.Logging.LogItem(LogItemTypes.Debug, "OnlinePayment", ((IEntity)_order).InternalID.ToString(), "Automatic redirection to: " + providerString);
						PortalController.Navigation.Redirect(providerString);
						// The early return keeps the page from also rendering a template while the
						// redirect is under way.
						return;
					}
				}
				// With automatic redirect and a redirect template, that template is used.
				// Otherwise "<ProviderName>PaymentInfo.htm" is used when a provider exists, and
				// "PaymentInfo.htm" is the last file fallback.
				if (automaticRedirect && !String.IsNullOrEmpty(onLinePaymentAutoRedirectTemplate))
					// sablonita pro automaticke presmerovani
					template = new TemplateHelper(this.Page, templatesDirectory, onLinePaymentAutoRedirectTemplate, new ProcessTokenDelegate(unknownToken));
				else
				{
					if (onLinePaymentProvider != null)
						template = new TemplateHelper(this.Page, templatesDirectory, onLinePaymentProvider.ProviderName + "PaymentInfo.htm", new ProcessTokenDelegate(unknownToken));
				}
				if (template == null || template.GetTemplateInfo() == null)
					template = new TemplateHelper(this.Page, templatesDirectory, "PaymentInfo.htm", new ProcessTokenDelegate(unknownToken));
				// When no template file exists, the same helper processes built-in markup instead.
				// Its PaymentLink token still goes through unknownToken, so the fallback also gets
				// a working link.
				if (template.GetTemplateInfo() == null)
				{
					template.AddEntity("Order", _order);
					resultCtrl = template.Process("<div class=\"OnLinePaymentInfo\"><div>[UI::ID=Text.OnLinePaymentSelected::Text=Byla vybrána on-line platba] ([$Order.PaymentMethodName])</div><div class=\"PaymentLink\">[PaymentLink::Text=[UI::ID=Text.PaymentLink::Text=Přejít na platební bránu.]]</div></div>");
				}
				else
				{
					template.AddEntity("Order", _order);
					resultCtrl = template.Process();
				}
				if (resultCtrl != null) Controls.Add(resultCtrl);

				if (!String.IsNullOrEmpty(providerString))
				{
					if (automaticRedirect && !String.IsNullOrEmpty(onLinePaymentAutoRedirectTemplate))
					{
						PortalController.Logging.LogItem(LogItemTypes.Debug, "OnlinePayment", ((IEntity)_order).InternalID.ToString(), "Template with automatic redirection to: " + providerString);
						// Navigates to the gateway 200 ms after document ready, so the rendered
						// redirect template is on the page first. The doubled braces are
						// string.Format escapes for literal braces.
						string script = string.Format("window.setTimeout(function(){{ location.href='{0}';  }}, 200)", providerString);
						PortalController.WebPage.RegisterDocReadyScript("PaymentRedirect", script);
					}
					else
					{
						PortalController.Logging.LogItem(LogItemTypes.Debug, "OnlinePayment", ((IEntity)_order).InternalID.ToString(), "Template with manual redirection to: " + providerString);
					}
				}
			}
		}

		/// <summary>
		/// Returns null without marking the token handled when no provider exists, so the template
		/// helper treats PaymentLink like any unknown token. The URL is fetched during template
		/// processing.
		/// </summary>
		private Control unknownToken(TokenInfo tokenInfo)
		{
			if("PaymentLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
			{
				string orderUrl = null;
				IOnlinePaymentProvider onlinePaymentProvider = ShopController.PaymentShipment.OnlinePaymentController?.GetProvider(_order);
				if (onlinePaymentProvider == null) return null;

				tokenInfo.Handled = true;
				tokenInfo.IgnoreProperties = true;
				orderUrl = onlinePaymentProvider.GetSendOrderUrl(_order);

				if (String.IsNullOrEmpty(orderUrl))
				{
					return new LiteralControl(PortalController.Globalization.GetText("Text.PaymentGatewayUnavailable", "S platební bránou se nelze spojit a není proto možné vytvořit odkaz na platbu."));
				}
				else if ("url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
				{
					return new LiteralControl(orderUrl);
				}
				else
				{
					System.Web.UI.WebControls.LinkButton lb = new System.Web.UI.WebControls.LinkButton();
					if (tokenInfo.HasProperty("Text"))
						lb.Text = tokenInfo.GetPropertyValue("Text", true);
					else
						lb.Text = PortalController.Globalization.GetText("Text.PaymentLink", "Přejít na platební bránu.");
					// On click, the handler sets PaymentStatus to 0 and saves the order before
					// redirecting. It captures the URL computed during rendering rather than
					// asking the provider again.
					lb.Click += delegate(Object sender, EventArgs e)
					{
						((IEntity)_order)["PaymentStatus"] = 0;
						EntityHelper.SaveEntity(_order);
						PortalController.Navigation.Redirect(orderUrl);
					};

					Control control = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, lb);
					CommonTemplateTokenHandlers.SetControlAttributes(control, tokenInfo);
					return control;
				}
			}
			else
				return null;
		}
	}
}
