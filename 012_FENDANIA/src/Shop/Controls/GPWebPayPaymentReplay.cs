/*
 * Handles a customer's return from the payment gateway. OnLoad takes a status and order number
 * from one of three sources: a flag left in the call context by an earlier pass, a "cancel" query
 * action, or the provider's parsing of the gateway reply. It then loads the order into _order and
 * checks the user's access before choosing a branch. A completed payment raises the
 * order-completed event and then either redirects to a configured function or renders a template.
 * A failed payment logs the gateway error, cancels the order back into the basket and stores the
 * flag and order id. It then Server.Transfers to the same page, so the second pass renders the
 * not-completed view, whose template tokens offer a new payment link or a cancel link.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Payments;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal.Payments.GPWebPay;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
	/// <summary>
	/// Provadi vyhodnoceni replayingu on-line platby z platebni brany GPWebPay.
	/// </summary>
	public class GPWebPayPaymentReplay : QIUserControl
	{
		/// <summary>
		/// Set once in OnLoad and then read by both result handlers, by the template token callback
		/// and by the cancel link's click handler, which is why the cancel paths guard against
		/// null.
		/// </summary>
		IQIOrder _order = null;
		FENDANIA.Portal.Payments.GPWebPay.GPWebPayProvider _provider = null;

		/// <summary>
		/// The provider parses the reply, makes payment link controls, and supplies ProviderName,
		/// the prefix for provider-specific function and template names such as
		/// "&lt;ProviderName&gt;PaymentCompleted".
		/// </summary>
		public GPWebPayPaymentReplay(FENDANIA.Portal.Payments.GPWebPay.GPWebPayProvider provider)
		{
			_provider = provider;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// platba jiz byla vyhodnocena jako neuspesna a stranka se zpracovava znovu
			bool paymentNotCompleted = "1".Equals(TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.PaymentNotCompleted"]);

			PaymentStatus result;
			string orderNo;
			Dictionary<string, string> paymentResult = null;

			// On the second pass the order id comes from the call context. It does not come from
			// the query string or the reply, because those still describe the original gateway
			// call.
			if (paymentNotCompleted)
			{
				result = PaymentStatus.Incomplete;
				orderNo = HttpCallContext.Current.Items["System.OnlinePaymentOrderId"] as string;
			}
			else if ("cancel".Equals(Request.QueryString["internalAct"]))
			{
				result = PaymentStatus.Incomplete;
				orderNo = Request.QueryString["oid"];
			}
			else
			{
				// HandleReplay fills paymentResult, and the order number is the second '|' part of
				// its "custom" value minus its first three characters; for example "A|ID:42"
				// splits to ["A","ID:42"] and Substring(3) gives "42".
				result = _provider.HandleReplay(Request, out paymentResult);
				string[] customStrings = paymentResult["custom"].Split('|');
				orderNo = customStrings[1].Substring(3);
			}
			// ziskame objednavku podle cisla
			Condition orderNoCond = new SqlEntityCondition("InternalID", orderNo);
			// The number is matched against InternalID. The "as" cast yields null for an entity
			// that is not an IQIOrder.
			_order = EntityHelper.GetEntity<IOrder>(orderNoCond) as IQIOrder;

			PortalController.Logging.LogItem(LogItemTypes.Debug, "OnlinePayment", ((IEntity)_order).InternalID.ToString(),
				_provider.ProviderName + " replay: " + Request.QueryString.ToString());

			// test, jestli uzivatel muze k objednavce pristoupit
			if (!ShopController.Order.CheckUserAccessToOrder(null, _order))
			{
				Label l = new Label();
				l.Text = PortalController.Globalization.GetText("Text.NoAccessRightsToOrder", "Nejste oprávněn prohlížet si uvedený doklad.");
				l.CssClass = "Normal";
				Controls.Add(l);
			}
			else if (paymentNotCompleted)
			{
				HandlePaymentNotCompleted();
			}
			// Úspěšně provedená platba.
			else if (result == PaymentStatus.Completed)
			{
				HandlePaymentCompleted();
			}
			else
			{
				// paymentResult is non-null only when the provider parsed a reply. The cancel
				// action and the second pass therefore skip this detailed error log.
				if (paymentResult != null && paymentResult.ContainsKey("errorText"))
				{
					IQIUser user = PortalController.GetUser() as IQIUser;
					string message = "InternalID: " + ((IEntity)_order).InternalID.ToString();
					if (!String.IsNullOrEmpty(((IOrder)_order).OrderNumber))
						message = PortalController.Globalization.GetText("Order.OrderNumber") + ": " + ((IOrder)_order).OrderNumber + "\n";
					if (!String.IsNullOrEmpty(((IOrder)_order).CustomerOrderNumber))
						message = message + PortalController.Globalization.GetText("Order.CustomerOrderNumber") + ": " + ((IOrder)_order).CustomerOrderNumber + "\n";
					if (!String.IsNullOrEmpty(_order.PaymentNumber))
						message = message + PortalController.Globalization.GetText("Order.PaymentNumber") + ": " + _order.PaymentNumber + "\n";
					message = message + PortalController.Globalization.GetText("User.Login") + ": " + ((IUser)user).Login + "\n";
					message = message + PortalController.Globalization.GetText("User.FirstName") + ": " + ((IUser)user).FirstName + " " + ((IUser)user).LastName + "\n";
					message += paymentResult["errorText"];
					if (paymentResult.ContainsKey("resultText"))
						message = message + "\nText chyby z platební brány: " + paymentResult["resultText"];
					PortalController.Logging.LogItem(LogItemTypes.Error, "OnlinePayment", orderNo, message);
				}

				// The order is cancelled before the transfer, so the not-completed view rendered
				// on the second pass can report that the items are back in the basket.
				cancelOrderAndPutToBasketAgain();

				// pokusime se pokladat stranku znovu => aby se otevrelo okenko zaplackou metodou
				HttpCallContext.Current.Items["System.PaymentNotCompleted"] = "1";
				HttpCallContext.Current.Items["System.OnlinePaymentOrderId"] = orderNo;
				Server.Transfer(Request.AppRelativeCurrentExecutionFilePath);
			}
		}

		/// <summary>
		/// Raises the order-completed event first, then looks up a function named
		/// "&lt;ProviderName&gt;PaymentCompleted" and falls back to "PaymentCompleted". If a
		/// function is found it redirects to "~/&lt;web name&gt;", with ".aspx" appended when short
		/// URLs are off.
		/// </summary>
		private void HandlePaymentCompleted()
		{
			// Úspěšně provedená platba.
			PortalController.Logging.LogItem(LogItemTypes.Debug, "OnlinePayment", ((IEntity)_order).InternalID.ToString(),
				"Úspěšná platba, status: " + PaymentStatus.Completed.ToString());

			// Trigger order.
			IInstanceTicket ticket = PortalController.GetTicket();
			PortalController.Events.Invoke<IOrderCompletedEvent>(new OrderCompletedEvent(null, ticket, _order));

			IQIFunction providerFunction = PortalController.Functions.GetFunction(_provider.ProviderName + "PaymentCompleted");
			if (providerFunction == null)
			{
				providerFunction = PortalController.Functions.GetFunction("PaymentCompleted");
			}

			if (providerFunction != null)
			{
				string providerFunctionName = providerFunction.Name;
				string url = PortalController.Settings.UseShortUrls ?
					string.Format("~/{0}", Utils.CreateWebName(providerFunctionName, "default")) :
					string.Format("~/{0}.aspx", Utils.CreateWebName(providerFunctionName, "default"));
				PortalController.Navigation.Redirect(url);
			}
			else
			{
				// Template lookup runs from the provider-specific file to the generic
				// "PaymentCompleted.htm" and then to built-in markup. GetTemplateInfo() returning
				// null means the file was not found.
				string templatesDirectory = PortalController.Settings.GetModuleDirectory(FunctionModule.Core);
				TemplateHelper template = new TemplateHelper(Page, templatesDirectory, _provider.ProviderName + "PaymentCompleted.htm", null);
				if (template.GetTemplateInfo() == null)
					template = new TemplateHelper(Page, templatesDirectory, "PaymentCompleted.htm", null);
				Control control = null;
				if (template.GetTemplateInfo() == null)
				{
					control = new Control();
					control.Controls.Add(new LiteralControl("<div class=\"PaymentCompleted " + _provider.ProviderName + "PaymentCompleted\">" +
						PortalController.Globalization.GetText("Text.PaymentCompleted", "On-line platba byla úspěšně provedena. Děkujeme.") +
						"</div>"));
				}
				else
				{
					template.AddEntity("Order", _order);
					control = template.Process();
				}
				if (control != null) Controls.Add(control);
				// Kouzlo je v tom, ze Add..Script podporuji zpracovani v pokracujicim callbacku,
				// takze zde kod proste pouzivam, vzniknou scripty a ty se prekopiruji do stranky drive, nez se stranka vrati uzivateli.
				ShopController.Order.AddEcommerceScripts(Page, _order);
			}
		}

		/// <summary>
		/// Zakaznik si vobjednavce zadal zpusob platby "online platebni karta",
		/// Ovsem online platba nebyla muzna a i pokusu o zkoani bylo neuspesnych.
		/// Proto jsou veskere polozky vrazeny do objednavky ponovu do nakupniho kose
		/// a zakaznikovi je zobrazena informcae o tom a okno, ktere mu neguje pokusit se 
		/// provest online platbu znovu.
		/// </summary>
		private void HandlePaymentNotCompleted()
		{
			// Trigger order.
			IInstanceTicket ticket = PortalController.GetTicket();
			// The cancelled-payment event fires on every pass through here, before deciding
			// between a redirect and inline rendering.
			PortalController.Events.Invoke<IOrderPaymentCancelledEvent>(new OrderPaymentCancelledEvent(null, ticket, _order));
			// zobrazim hlasku, ze platba nebyla uspesna a ze se polozky ponovu vracely k objednavce
			// a nabidnu k dispozici link na zkonuseni platby online

			IQIFunction providerFunction = PortalController.Functions.GetFunction(_provider.ProviderName + "PaymentNotCompleted");
			if (providerFunction == null)
			{
				providerFunction = PortalController.Functions.GetFunction("PaymentNotCompleted");
			}

			if (providerFunction != null)
			{
				string providerFunctionName = providerFunction.Name;
				string url = PortalController.Settings.UseShortUrls ?
					string.Format("~/{0}", Utils.CreateWebName(providerFunctionName, "default")) :
					string.Format("~/{0}.aspx", Utils.CreateWebName(providerFunctionName, "default"));
				PortalController.Navigation.Redirect(url);
			}
			else
			{
				Control control = null;
				string templatesDirectory = PortalController.Settings.GetModuleDirectory(FunctionModule.Core);
				// Both candidate templates get unknownToken as their token callback, so they can
				// place the PaymentLink and CancelLink tokens.
				TemplateHelper template = new TemplateHelper(Page, templatesDirectory, _provider.ProviderName + "PaymentNotCompleted.htm",
					new ProcessTokenDelegate(unknownToken));
				if (template.GetTemplateInfo() == null)
					template = new TemplateHelper(Page, templatesDirectory, "PaymentNotCompleted.htm",
						new ProcessTokenDelegate(unknownToken));
				if (template.GetTemplateInfo() == null)
				{
					control = new Control();
					control.Controls.Add(new LiteralControl("<div class=\"PaymentNotCompleted " + _provider.ProviderName + "PaymentNotCompleted\">"));
					control.Controls.Add(new LiteralControl("<div class=\"Message\">" +
						PortalController.Globalization.GetText("Text.PaymentNotCompleted", "On-line platba neproběhla úspěšně.") +
						"</div>"));
					control.Controls.Add(new LiteralControl("<div>&nbsp;</div>"));
					control.Controls.Add(new LiteralControl("<div class=\"OrderMovedToBasket\">" +
						PortalController.Globalization.GetText("Text.OrderMovedToBasket", "Objednávka byla zrušena a položky byly převedeny zpět do nákupního košíku.") +
						"</div>"));
					control.Controls.Add(new LiteralControl("</div>"));
				}

				// control is null here only when one of the template files was found, so the
				// built-in markup and the template are never both added.
				if (control == null && template.GetTemplateInfo() != null)
				{
					template.AddEntity("Order", _order);
					control = template.Process();
				}
				if (control != null) Controls.Add(control);
			}
		}

		/// <summary>
		/// Resolves the two custom template tokens for the not-completed view. It marks each token
		/// Handled and IgnoreProperties so the template helper does not process it further. Any
		/// other token name returns null.
		/// </summary>
		private Control unknownToken(TokenInfo tokenInfo)
		{
			if ("PaymentLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
			{
				tokenInfo.Handled = true;
				tokenInfo.IgnoreProperties = true;
				Control result = _provider.CreatePaymentLinkControl(_order, tokenInfo);
				return result;
			}
			else if ("CancelLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
			{
				tokenInfo.Handled = true;
				tokenInfo.IgnoreProperties = true;
				Control result = createCancelLink(tokenInfo);
				return result;
			}

			return null;
		}

		/// <summary>
		/// A "Text" property on the token overrides the localized default label, and a null
		/// tokenInfo falls back to the default text and skips attribute copying.
		/// </summary>
		private Control createCancelLink(TokenInfo tokenInfo)
		{
			LinkButton lb = new LinkButton();
			if (tokenInfo != null && tokenInfo.HasProperty("Text"))
				lb.Text = tokenInfo.GetPropertyValue("Text", true);
			else
				lb.Text = PortalController.Globalization.GetText("Text.CancelOrder", "Zrušit objednávku a převést položky do košíku.");
			// The handler runs on a later postback and reads _order at that time, so it does
			// nothing if no order was loaded. Otherwise it cancels the order and sends the user to
			// the basket list.
			lb.Click += delegate(object sender, EventArgs e)
			{
				if (_order == null) return;
				cancelOrderAndPutToBasketAgain();
				PortalController.Navigation.RedirectToFunction("BasketList");
			};

			Control control = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, lb);

			if (tokenInfo != null)
			{
				CommonTemplateTokenHandlers.SetControlAttributes(control, tokenInfo);
			}

			return control;
		}

		/// <summary>
		/// Shared by the failure path in OnLoad and the cancel link. With no loaded order it does
		/// nothing.
		/// </summary>
		private void cancelOrderAndPutToBasketAgain()
		{
			if (_order == null) return;
			ShopController.Order.CancelOrderAndPutToBasketAgain(_order);
		}
	}
}
