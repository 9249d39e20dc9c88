/*
 * Handles the browser's return from the GoPay payment gateway. It works out the payment outcome,
 * loads the matching order, checks that the current user may see it, then fires order events and
 * shows a completed, pending or not-completed result. The outcome comes from one of three sources:
 * a flag left in the call context by an earlier pass of this control, a cancel query string
 * carrying the order id, or the provider parsing the gateway's request. A failed, incomplete or
 * cancelled payment cancels the order, moves its items back to the basket, stores the flag and
 * order id in the call context and transfers to the same page, so the second pass renders the
 * not-completed result. A per-user persistent marker keyed by payment number records which events
 * already ran, and each result is shown through a configured function page, else a
 * provider-specific or generic template, else built-in HTML.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Payments;
using FENDANIA.Portal.Payments.GoPay;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
	public class GoPayPaymentReplay : QIUserControl
	{
		private IQIOrder _orgOrderState=null;
		/// <summary>
		/// Set in OnLoad by looking the order up by InternalID, and read by every handler and by
		/// the cancel link's click. Stays null when no id is found or no order matches.
		/// </summary>
		private IQIOrder _order=null;
		/// <summary>
		/// Parses the replay, supplies the provider name used to pick templates and function pages,
		/// and builds the payment-link control.
		/// </summary>
		private GoPayProvider _provider = null;

		public GoPayPaymentReplay(GoPayProvider provider)
		{
			this._provider = provider;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Set to "1" only by this control, just before its Server.Transfer below.
			// string.Equals(object) returns false for a missing or non-string item, so a normal
			// gateway return takes one of the other branches.
			bool paymentNotCompleted = "1".Equals(TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.PaymentNotCompleted"]);

#pragma warning disable CS0618 // Type or member is obsolete
			PaymentStatus paymentStatus;
#pragma warning restore CS0618 // Type or member is obsolete

			Dictionary<string, string> replayParams = null;
			string orderInternalId = null;
			bool sameAsBefore = false;
			if (paymentNotCompleted)
			{
				paymentStatus = PaymentStatus.Incomplete;
				orderInternalId = TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.OnlinePaymentOrderId"] as string;
			}
			else if ("cancel".Equals(this.Request.QueryString["internalAct"]))
			{
				// Return through the gateway's cancel link. There is no replay parsing, so
				// replayParams stays null and no error details are logged later. The order id
				// comes from the oid query value.
				paymentStatus = PaymentStatus.Incomplete;
				orderInternalId = this.Request.QueryString["oid"];
			}
			else
			{
#pragma warning disable CS0618 // Type or member is obsolete
				// The provider reads the gateway's request and fills replayParams. The rest of
				// OnLoad reads the order id, the original status values and the error texts from
				// it.
				paymentStatus = this._provider.HandleReplay(this.Request, out replayParams);
#pragma warning restore CS0618 // Type or member is obsolete

				// If the key is absent, orderInternalId stays null. No order is loaded, and the
				// no-access message is shown.
				replayParams.TryGetValue("orderInternalId", out orderInternalId);
			}


			if (!string.IsNullOrEmpty(orderInternalId))
			{
				this._order = FENDANIA.Portal.EntityHelper.GetEntity<IOrder>(
					new SqlEntityCondition("InternalID", orderInternalId))
					as IQIOrder;

				// True only when the replay carried both original status values and both still
				// equal what is stored on the loaded order.
				if (replayParams != null && this._order != null
					&& replayParams.ContainsKey("orgPaymentStatus")
					&& this._order.PaymentStatus.ToString() == replayParams["orgPaymentStatus"]
					&& replayParams.ContainsKey("orgPaymentExternalStatus")
					&& this._order.PaymentExternalStatus == replayParams["orgPaymentExternalStatus"]
					)
				{
					sameAsBefore = true;
				}

				PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Info,
					"OnlinePayment", this._order != null ? this._order.InternalID.ToString() : orderInternalId,
					"GoPay replay: " + this.Request.QueryString.ToString());
			}

			// The null check comes first, so CheckUserAccessToOrder never receives a null order. A
			// missing order and a denied user both get the same message.
			if (this._order == null || !ShopController.Order.CheckUserAccessToOrder(
				null, this._order))
			{
				Label l = new Label
				{
					Text = PortalController.Globalization.GetText("Text.NoAccessRightsToOrder", "Nejste oprávněn prohlížet si uvedený doklad."),
					CssClass = "Normal",
				};

				this.Controls.Add(l);
			}
			else
			{
				// On the transferred second pass, paymentNotCompleted is true and paymentStatus is
				// Incomplete. This branch then only reports the outcome and does not cancel again.
				if (paymentNotCompleted)
				{
					this.handlePaymentNotCompleted(sameAsBefore);
				}
				else
				{
#pragma warning disable CS0618 // Type or member is obsolete
					if (paymentStatus == PaymentStatus.Completed)
#pragma warning restore CS0618 // Type or member is obsolete
					{
						this.handlePaymentCompleted(sameAsBefore);
					}
#pragma warning disable CS0618 // Type or member is obsolete
					else if (paymentStatus == PaymentStatus.Pending)
#pragma warning restore CS0618 // Type or member is obsolete
					{
						this.handlePaymentPending(sameAsBefore);
					}
#pragma warning disable CS0618 // Type or member is obsolete
					else if (paymentStatus == PaymentStatus.Failed
						|| paymentStatus == PaymentStatus.Incomplete || paymentStatus == PaymentStatus.Cancelled)
					{
						// replayParams is null on the cancel-link path, so only gateway replays
						// are logged here. errorText is used when present, otherwise substate.
						if (replayParams != null)
						{
							string statusText;
							string logdetail = null;
							if (replayParams.TryGetValue("errorText", out statusText))
								logdetail = statusText;
							else if (replayParams.TryGetValue("substate", out statusText))
								logdetail = statusText; //v GoPay into je to substate. U Tatra payment ten error

							if (!string.IsNullOrEmpty(logdetail))
							{
								var portalUser = PortalController.GetUser() as IQIUser;

								// The log text starts with the InternalID line, which is replaced
								// by the order-number line when OrderNumber is set. Customer order
								// number and payment number lines are appended only when
								// non-empty, followed by login, full name, the error or substate
								// text, and the gateway's resultText if given.
								string detail = "InternalID: " + this._order.InternalID.ToString();

								if (!String.IsNullOrEmpty(this._order.OrderNumber))
								{
									detail = PortalController.Globalization.GetText("Order.OrderNumber") + ": " + this._order.OrderNumber + "\n";
								}

								if (!String.IsNullOrEmpty(this._order.CustomerOrderNumber))
								{
									detail += PortalController.Globalization.GetText("Order.CustomerOrderNumber") + ": " + this._order.CustomerOrderNumber + "\n";
								}

								if (!String.IsNullOrEmpty(this._order.PaymentNumber))
								{
									detail += PortalController.Globalization.GetText("Order.PaymentNumber") + ": " + this._order.PaymentNumber + "\n";
								}						

								detail += PortalController.Globalization.GetText("User.Login") + ": " + portalUser.Login + "\n";
								detail += PortalController.Globalization.GetText("User.FirstName") + ": " + portalUser.FirstName + " " + portalUser.LastName + "\n";

								detail += logdetail;
						
								if (replayParams.ContainsKey("resultText"))
									detail += "\nText chyby z platební brány: " + replayParams["resultText"];
						
								PortalController.Logging.LogItem(
									TELVINIA.Utils.Logging.LogItemTypes.Error, "OnlinePayment", orderInternalId,
									detail);
							}
						}



						// Cancellation must happen here, before the transfer, because the second
						// pass only fires the cancelled event and renders the message. It never
						// cancels the order itself.
						this.cancelOrderAndPutToBasketAgain();

						// The top of OnLoad reads these two items on the transferred request.
						// Server.Transfer ends the current page's processing, so nothing after it
						// runs.
						TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.PaymentNotCompleted"] = "1";
						TELVINIA.Utils.Web.HttpCallContext.Current.Items["System.OnlinePaymentOrderId"] = orderInternalId;
						this.Server.Transfer(this.Request.AppRelativeCurrentExecutionFilePath);
					}
				}
			}
		}
#pragma warning restore CS0618 // Type or member is obsolete

		/// <summary>
		/// Fires OrderCompleted at most once per payment number, using the persistent marker. With
		/// no marker or "-1", it fires the event and stores "1". With "3", the pending handler
		/// already fired it, so only "1" is stored. With "1", nothing happens. The marker expires
		/// after two days. It then redirects to the PaymentCompleted function page, or renders a
		/// template or the default message.
		/// </summary>
		private void handlePaymentCompleted(bool sameAsBefore)
		{
#pragma warning disable CS0618 // Type or member is obsolete
			PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Info,
				"OnlinePayment", this._order.InternalID.ToString(), "Successfu payment, status: " + PaymentStatus.Completed.ToString());
#pragma warning restore CS0618 // Type or member is obsolete

			string eventDone = PortalController.User.GetPersistentData("OrderCompletedEvent",
				this._order.PaymentNumber.ToString());
			if (!"1".Equals(eventDone))
			{
				if (!"3".Equals(eventDone))
				{
					PortalController.Events.Invoke<IOrderCompletedEvent>(
						new OrderCompletedEvent(null, PortalController.GetTicket(), this._order));
				}

				PortalController.User.SetPersistentData("OrderCompletedEvent",
					this._order.PaymentNumber.ToString(), "1", DateTime.Now.AddDays(2));
			}

			FENDANIA.Portal.IQIFunction paymentCompletedFunction = PortalController.Functions.GetFunction("PaymentCompleted");
			if (paymentCompletedFunction != null)
			{
				string functionName = paymentCompletedFunction.Name;
				// The target is "~/" plus CreateWebName of the function name, with ".aspx"
				// appended only when short URLs are off.
				string newUrl = PortalController.Settings.UseShortUrls
					? $"~/{TELVINIA.Web.Utils.CreateWebName(functionName)}"
					: $"~/{TELVINIA.Web.Utils.CreateWebName(functionName)}.aspx";
				PortalController.Navigation.Redirect(newUrl);
			}
			else
			{
				string templatesPath = PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.Shop);
				// Tries ProviderName + "PaymentCompleted.htm" first, then the generic
				// "PaymentCompleted.htm". A null GetTemplateInfo is treated as "no such template",
				// which falls through to the built-in div.
				var th = new FENDANIA.Portal.TemplateHelper(this.Page, templatesPath, this._provider.ProviderName + "PaymentCompleted.htm");
				if (th.GetTemplateInfo() == null) th = new FENDANIA.Portal.TemplateHelper(this.Page, templatesPath, "PaymentCompleted.htm");
				if (th.GetTemplateInfo() == null)
				{
					Control paymentCompletedServerControl = new Control();
					paymentCompletedServerControl.Controls.Add(new LiteralControl("<div class=\"PaymentCompleted " + this._provider.ProviderName +
						"PaymentCompleted\">" + PortalController.Globalization.GetText("Text.PaymentCompleted", "On-line platba byla úspěšně provedena. Děkujeme.") + "</div>"));

                    this.Controls.Add(paymentCompletedServerControl);

					// Ecommerce scripts are added in both rendering branches, but not when
					// redirecting to a function page.
					ShopController.Order.AddEcommerceScripts(this.Page, this._order);
				}
				else
				{
					th.AddEntity("Order", this._order);
					Control ctrl = th.Process();
					if (ctrl != null) this.Controls.Add(ctrl);

					ShopController.Order.AddEcommerceScripts(this.Page, this._order);
				}
			}
		}

#pragma warning disable CS0618 // Type or member is obsolete
		/// <summary>
		/// Fires the PaymentPending event and, unless the marker is "1" (completed already fired),
		/// OrderCompleted as well, then stores "3". A marker of "3" skips both, so a repeated
		/// pending return fires nothing. A "-1" marker does not block either event.
		/// </summary>
		private void handlePaymentPending(bool sameAsBefore)
#pragma warning restore CS0618 // Type or member is obsolete
		{
#pragma warning disable CS0618 // Type or member is obsolete
			PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Info,
				"OnlinePayment", this._order.InternalID.ToString(), "Čekající platba, status: " + PaymentStatus.Pending.ToString());
#pragma warning restore CS0618 // Type or member is obsolete

			bool cashOnDelivery = !this._order.IsPropertyEmpty("PaymentInstrument")
				&& this._order.PaymentInstrument == (int)PaymentInstruments.OnlineCashOnDelivery;

			string eventDone = PortalController.User.GetPersistentData("OrderCompletedEvent",
				this._order.PaymentNumber.ToString());

			if (!"3".Equals(eventDone))
			{
				PortalController.Events.Invoke<IOrderPaymentPendingEvent>(
					new OrderPaymentPendingEvent(null, PortalController.GetTicket(), this._order));

				if (!"1".Equals(eventDone))
				{
					PortalController.Events.Invoke<IOrderCompletedEvent>(
						new OrderCompletedEvent(null, PortalController.GetTicket(), this._order));
				}

				PortalController.User.SetPersistentData("OrderCompletedEvent",
					this._order.PaymentNumber.ToString(), "3", DateTime.Now.AddDays(2));
			}

			FENDANIA.Portal.IQIFunction paymentPendingFunction = PortalController.Functions.GetFunction("PaymentPending");
			if (paymentPendingFunction != null)
			{
				string functionName = paymentPendingFunction.Name;
				string newUrl = PortalController.Settings.UseShortUrls
					? $"~/{TELVINIA.Web.Utils.CreateWebName(functionName)}"
					: $"~/{TELVINIA.Web.Utils.CreateWebName(functionName)}.aspx";
				PortalController.Navigation.Redirect(newUrl);
			}
			else
			{
				string templatesPath = PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.Shop);
				var th = new FENDANIA.Portal.TemplateHelper(this.Page, templatesPath, this._provider.ProviderName + "PaymentPending.htm");
				if (th.GetTemplateInfo() == null) th = new FENDANIA.Portal.TemplateHelper(this.Page, templatesPath, "PaymentPending.htm");
				if (th.GetTemplateInfo() == null)
				{
					Control paymentPendingServerControl = new Control();
					paymentPendingServerControl.Controls.Add(new LiteralControl("<div class=\"PaymentPending " + this._provider.ProviderName +
						"PaymentPending\">" + PortalController.Globalization.GetText("Text.PaymentPending", "Objednávka byla zaregistrována, ale čeká na dokončení vybrané platby. Děkujeme.") + "</div>"));
					// The built-in fallback puts the provider's payment link for this order inside
					// its own wrapper div below the message.
					Control paymentLinkControl = this._provider.CreatePaymentLinkControl(this._order, null);
					paymentPendingServerControl.Controls.Add(new LiteralControl("<div class=\"PaymentPendingLink " + this._provider.ProviderName + "PaymentPendingLink\">"));
					paymentPendingServerControl.Controls.Add(paymentLinkControl);
					paymentPendingServerControl.Controls.Add(new LiteralControl("</div>"));

					this.Controls.Add(paymentPendingServerControl);
				}
				else
				{
					// This delegate recognizes only the PaymentLink token and returns null for
					// every other token. Unlike unknownToken, it gives the pending template no
					// CancelLink.
					th.UnknownTokenDelegate = delegate(TokenInfo ti) {
						if ("PaymentLink".Equals(ti.TokenName, StringComparison.InvariantCultureIgnoreCase))
						{
							ti.Handled = true;
							ti.IgnoreProperties = true;
							return this._provider.CreatePaymentLinkControl(this._order, ti);
						}
						else return null;
					};
					th.AddEntity("Order", this._order);
					Control ctrl = th.Process();
					if (ctrl != null) this.Controls.Add(ctrl);
				}
			}
		}

#pragma warning disable CS0618 // Type or member is obsolete
		/// <summary>
		/// Fires PaymentCancelled once per payment number and stores "-1"; repeated passes with
		/// that marker fire nothing. The order was already cancelled before the transfer, so this
		/// method only notifies and renders.
		/// </summary>
		private void handlePaymentNotCompleted(bool sameAsBefore)
#pragma warning restore CS0618 // Type or member is obsolete
		{
#pragma warning disable CS0618 // Type or member is obsolete
			PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Info,
				"OnlinePayment", this._order.InternalID.ToString(), "Platba zrušena, status: " + PaymentStatus.Incomplete.ToString());
#pragma warning restore CS0618 // Type or member is obsolete

			string eventDone = PortalController.User.GetPersistentData("OrderCompletedEvent",
				this._order.PaymentNumber.ToString());
			if (!"-1".Equals(eventDone))
			{
				PortalController.Events.Invoke<IOrderPaymentCancelledEvent>(
					new OrderPaymentCancelledEvent(null, PortalController.GetTicket(), this._order));

				PortalController.User.SetPersistentData("OrderCompletedEvent",
					this._order.PaymentNumber.ToString(), "-1", DateTime.Now.AddDays(2));
			}

			FENDANIA.Portal.IQIFunction paymentNotCompletedFunction =
				PortalController.Functions.GetFunction(this._provider.ProviderName + "PaymentNotCompleted");
			if (paymentNotCompletedFunction == null)
				paymentNotCompletedFunction = PortalController.Functions.GetFunction("PaymentNotCompleted");

			if (paymentNotCompletedFunction != null)
			{
				string functionName = paymentNotCompletedFunction.Name;
				string newUrl = PortalController.Settings.UseShortUrls
					? $"~/{TELVINIA.Web.Utils.CreateWebName(functionName)}"
					: $"~/{TELVINIA.Web.Utils.CreateWebName(functionName)}.aspx";
				PortalController.Navigation.Redirect(newUrl);
			}
			else
			{
				Control paymentNotCompletedServerControl = null;

				string templatesPath = PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.Shop);
				// unknownToken is passed to both template helpers, so these templates can place
				// PaymentLink and CancelLink tokens.
				var th = new FENDANIA.Portal.TemplateHelper(this.Page, templatesPath, this._provider.ProviderName + "PaymentNotCompleted.htm",
					this.unknownToken);
				if (th.GetTemplateInfo() == null) th = new FENDANIA.Portal.TemplateHelper(this.Page, templatesPath, "PaymentNotCompleted.htm",
					this.unknownToken);
				if (th.GetTemplateInfo() == null)
				{
					paymentNotCompletedServerControl = new Control();
					paymentNotCompletedServerControl.Controls.Add(new LiteralControl("<div class=\"PaymentNotCompleted " + this._provider.ProviderName +
						"PaymentNotCompleted\">"));
					paymentNotCompletedServerControl.Controls.Add(new LiteralControl("<div class=\"Message\">" + PortalController.Globalization.GetText("Text.PaymentNotCompleted", "On-line platba neproběhla úspěšně.") + "</div>"));
					paymentNotCompletedServerControl.Controls.Add(new LiteralControl("<div>&nbsp;</div>"));
					paymentNotCompletedServerControl.Controls.Add(new LiteralControl("<div class=\"OrderMovedToBasket\">" + PortalController.Globalization.GetText("Text.OrderMovedToBasket", "Objednávka byla zrušena a položky byly převedeny zpět do nákupního košíku.") + "</div>"));
					paymentNotCompletedServerControl.Controls.Add(new LiteralControl("</div>"));
				}
				else
				{
					th.AddEntity("Order", this._order);
					paymentNotCompletedServerControl = th.Process();
				}
				// Process may return null, in which case nothing is added.
				if (paymentNotCompletedServerControl != null) this.Controls.Add(paymentNotCompletedServerControl);
			}
		}

		/// <summary>
		/// Sets Handled and IgnoreProperties before building the control for the two recognized
		/// tokens. The name match ignores case; any other token yields null.
		/// </summary>
		private Control unknownToken(TokenInfo tokenInfo)
		{
			if ("PaymentLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
			{
				tokenInfo.Handled = true;
				tokenInfo.IgnoreProperties = true;
				return this._provider.CreatePaymentLinkControl(this._order, tokenInfo);
			}
			else if ("CancelLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
			{
				tokenInfo.Handled = true;
				tokenInfo.IgnoreProperties = true;
				return this.createCancelLink(tokenInfo);
			}
			else return null;
		}

		/// <summary>
		/// Uses the token's Text property as the link text when the token has one, otherwise the
		/// localized default. tokenInfo may be null, in which case attributes are not applied.
		/// </summary>
		private Control createCancelLink(TokenInfo tokenInfo)
		{
			LinkButton cancelLink = new LinkButton();
			if (tokenInfo != null && tokenInfo.HasProperty("Text")) cancelLink.Text = tokenInfo.GetPropertyValue("Text", true);
			else cancelLink.Text = PortalController.Globalization.GetText("Text.CancelOrder", "Zrušit objednávku a převést položky do košíku.");
			cancelLink.Click += (sender, e) => {
				// With no loaded order, the click does nothing and no redirect happens. Otherwise
				// it cancels the order, refills the basket, then redirects to the BasketList
				// function.
				if (this._order == null) return;
				this.cancelOrderAndPutToBasketAgain();

				PortalController.Navigation.RedirectToFunction("BasketList");
			};

			Control ctrl = FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, cancelLink);
			if (tokenInfo != null)
			{
				FENDANIA.Portal.CommonTemplateTokenHandlers.SetControlAttributes(ctrl, tokenInfo);
			}

			return ctrl;
		}

		/// <summary>
		/// The null guard lets both the failure branch in OnLoad and the cancel link's click call
		/// this without checking the order themselves.
		/// </summary>
		private void cancelOrderAndPutToBasketAgain()
		{
			if (this._order == null) return;
			ShopController.Order.CancelOrderAndPutToBasketAgain(this._order);
		}
	}
}
