/*
 * Shows the outcome of a PayPal payment return for an order and raises the matching order events.
 * OnLoad either treats the request as a cancel, taking the order id from oid, or lets the
 * PayPalProvider turn the reply into a status and notification parameters from which the order id
 * is cut. After an access check, each status (completed, pending, anything else) logs, raises
 * events, then redirects to a configured function or renders a template, with a built-in message
 * as a last resort. The not-completed template uses UnknownToken, which builds payment and cancel
 * links from the _order field set in OnLoad.
 */
using System;
using System.Collections.Generic;
using FENDANIA.Shop;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using TELVINIA.Utils.Logging;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Payments;
using FENDANIA.Portal.Payments.PayPal;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
    /// <summary>
    /// PayPalové volání
    /// </summary>
    public class PayPalPaymentReplay : QIUserControl
    {
        /// <summary>
        /// The order is loaded in OnLoad and read again by UnknownToken and by the cancel link's
        /// click handler.
        /// </summary>
        private IQIOrder _order = null;
        private PayPalProvider _provider = null;

        /// <summary>
        /// The provider determines how the reply is parsed, supplies the name prefix for functions
        /// and templates through ProviderName, and builds the payment link.
        /// </summary>
        public PayPalPaymentReplay(PayPalProvider provider)
        {
            _provider = provider;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            Control control = null;
            TemplateHelper templateHelper = null;

            PaymentStatus status;
            Dictionary<string, string> notifyParams = null;
            string orderId = null;

            // A cancel return skips the provider entirely. notifyParams stays null, so nothing is
            // error-logged later, and status Incomplete leads into the not-completed branch.
            if ("cancel".Equals(Request.QueryString["internalAct"]))
            {
                status = PaymentStatus.Incomplete;
                orderId = Request.QueryString["oid"];
            }
            else
            {
                status = _provider.HandleReplay(Request, out notifyParams);
                string[] parts = null;
                // The order reference is looked for in the custom parameter, then cm in the
                // notification, then cm in the query string. The first one found wins.
                if (notifyParams.ContainsKey("custom"))
                    parts = notifyParams["custom"].Split(new char[] { '|' });
                else if (notifyParams.ContainsKey("cm"))
                    parts = notifyParams["cm"].Split(new char[] { '|' });
                else if (!string.IsNullOrEmpty(Request.QueryString["cm"]))
                    parts = Request.QueryString["cm"].Split(new char[] { '|' });
                // The order id is the second '|' segment with its first three characters dropped:
                // for "a|XYZ42" it becomes "42". If none of the three sources exists, orderId
                // stays null.
                if (parts != null) orderId = parts[1].Substring(3);
            }

            var condition = new SqlEntityCondition("InternalID", orderId);
            _order = EntityHelper.GetEntity<IOrder>(condition) as IQIOrder;
            // Access is checked before anything is logged or any event fires. When access is
            // denied, only a message label is rendered.
            if (!ShopController.Order.CheckUserAccessToOrder(null, _order))
            {
                Label label = new Label();
                label.Text = PortalController.Globalization.GetText("Text.NoAccessRightsToOrder", "Nejste oprávněn prohlížet si uvedený doklad.");
                label.CssClass = "Normal";
                this.Controls.Add(label);
                return;
            }

            if (status == PaymentStatus.Completed)
            {
                PortalController.Logging.LogItem(LogItemTypes.Information, "OnlinePayment", _order.InternalID.ToString(), "Úspěšná platba, status: " + status, null);
                PortalController.Events.Invoke<IOrderCompletedEvent>(new OrderCompletedEvent(null, PortalController.GetTicket(), _order));

                // The function lookup tries the provider-specific name first (ProviderName "X"
                // gives "XPaymentCompleted"), then the generic one. A found function ends the
                // request with a redirect, so nothing below it runs.
                IQIFunction function = PortalController.Functions.GetFunction(_provider.ProviderName + "PaymentCompleted");
                if (function == null)
                    function = PortalController.Functions.GetFunction("PaymentCompleted");
                if (function != null)
                {
                    string functionName = function.Name;
                    string url = PortalController.Settings.UseShortUrls ? string.Format("~/{0}", functionName.CreateWebName("default")) : string.Format("~/{0}.aspx", functionName.CreateWebName("default"));
                    PortalController.Navigation.Redirect(url);
                    return;
                }

                string templateDir = PortalController.Settings.GetModuleDirectory(FunctionModule.Default);
                // Templates use the same order: provider-specific file, then generic. Only when
                // neither resolves is a plain div built; templateHelper then stays set but has no
                // template info.
                templateHelper = new TemplateHelper(this.Page, templateDir, _provider.ProviderName + "PaymentCompleted.htm", null, null, null);
                if (templateHelper.GetTemplateInfo() == null) templateHelper = new TemplateHelper(this.Page, templateDir, "PaymentCompleted.htm", null, null, null);
                if (templateHelper.GetTemplateInfo() == null)
                {
                    control = new Control();
                    control.Controls.Add(new LiteralControl("<div class=\"PaymentCompleted " + _provider.ProviderName + "PaymentCompleted\">" + 
                        PortalController.Globalization.GetText("Text.PaymentCompleted", "On-line platba byla úspěšně provedena. Děkujeme.") + "</div>"));
                }

                // Ecommerce scripts are added only for completed payments that were not
                // redirected.
                ShopController.Order.AddEcommerceScripts(this.Page, _order);
            }
            else if (status == PaymentStatus.Pending)
            {
                // nezaplaceno, ale objednávka je uzavřena
                PortalController.Logging.LogItem(LogItemTypes.Information, "OnlinePayment", _order.InternalID.ToString(), "Čekající platba, status: " + status, null);
                // A pending payment still closes the order, so the pending event fires first and
                // then the completed event.
                PortalController.Events.Invoke<IOrderPaymentPendingEvent>(new OrderPaymentPendingEvent(null, PortalController.GetTicket(), _order));
                PortalController.Events.Invoke<IOrderCompletedEvent>(new OrderCompletedEvent(null, PortalController.GetTicket(), _order));

                IQIFunction function = PortalController.Functions.GetFunction(_provider.ProviderName + "PaymentPending");
                if (function == null)
                    function = PortalController.Functions.GetFunction("PaymentPending");
                if (function != null)
                {
                    string functionName = function.Name;
                    string url = PortalController.Settings.UseShortUrls ? string.Format("~/{0}", functionName.CreateWebName("default")) : string.Format("~/{0}.aspx", functionName.CreateWebName("default"));
                    PortalController.Navigation.Redirect(url);
                    return;
                }

                string templateDir = PortalController.Settings.GetModuleDirectory(FunctionModule.Default);
                templateHelper = new TemplateHelper(this.Page, templateDir, _provider.ProviderName + "PaymentPending.htm", null, null, null);
                if (templateHelper.GetTemplateInfo() == null) templateHelper = new TemplateHelper(this.Page, templateDir, "PaymentPending.htm", null, null, null);
                if (templateHelper.GetTemplateInfo() == null)
                {
                    control = new Control();
                    control.Controls.Add(new LiteralControl("<div class=\"PaymentPending " + _provider.ProviderName + "PaymentPending\">" + 
                        PortalController.Globalization.GetText("Text.PaymentPending", "Objednávka byla zaregistrována, ale čeká na dokončení vybrané platby. Děkujeme.") + "</div>"));
                }
            }
            else
            {
                // Error logging needs an errorText reported by the provider. Cancel returns and
                // failures without it log nothing.
                if (notifyParams != null && notifyParams.ContainsKey("errorText"))
                {
                    var user = PortalController.GetUser() as IQIUser;
                    string logText = "InternalID: " + this._order.InternalID.ToString();
                    if (!string.IsNullOrEmpty(_order.OrderNumber))
                    {
                        // When an order number exists, this assignment replaces the InternalID
                        // text instead of following it. The lines after it are appended, each
                        // ending in a newline.
                        logText = PortalController.Globalization.GetText("Order.OrderNumber") + ": " + _order.OrderNumber + "\n";
                    }
                    if (!string.IsNullOrEmpty(_order.CustomerOrderNumber))
                    {
                        logText += PortalController.Globalization.GetText("Order.CustomerOrderNumber") + ": " + _order.CustomerOrderNumber + "\n";
                    }
                    if (!string.IsNullOrEmpty(_order.PaymentNumber))
                    {
                        logText += PortalController.Globalization.GetText("Order.PaymentNumber") + ": " + _order.PaymentNumber + "\n";
                    }
                    logText += PortalController.Globalization.GetText("User.Login") + ": " + user.Login + "\n";
                    logText += PortalController.Globalization.GetText("User.FirstName") + ": " + user.FirstName + " " + user.LastName + "\n";
                    // The provider's errorText comes after the order and user details, followed by
                    // the gateway's resultText when present.
                    logText += notifyParams["errorText"];
                    if (notifyParams.ContainsKey("resultText"))
                        logText += "\nText chyby z platební brány: " + notifyParams["resultText"];
                    // This entry is logged under orderId taken from the request, while the success
                    // and pending entries use the order's InternalID.
                    PortalController.Logging.LogItem(LogItemTypes.Error, "OnlinePayment", orderId, logText, null);
                }

                // The cancelled event fires for every status other than completed or pending,
                // including an explicit cancel.
                PortalController.Events.Invoke<IOrderPaymentCancelledEvent>(new OrderPaymentCancelledEvent(null, PortalController.GetTicket(), _order));

                IQIFunction function = PortalController.Functions.GetFunction(_provider.ProviderName + "PaymentNotCompleted");
                if (function == null) 
                    function = PortalController.Functions.GetFunction("PaymentNotCompleted");
                if (function != null)
                {
                    string functionName = function.Name;
                    string url = PortalController.Settings.UseShortUrls ? string.Format("~/{0}", functionName.CreateWebName("default")) : string.Format("~/{0}.aspx", functionName.CreateWebName("default"));
                    PortalController.Navigation.Redirect(url);
                    return;
                }

                string templateDir = PortalController.Settings.GetModuleDirectory(FunctionModule.Default);
                // Only these not-completed templates get UnknownToken, so the PaymentLink and
                // CancelLink tokens work only on this page.
                templateHelper = new TemplateHelper(Page, templateDir, _provider.ProviderName + "PaymentNotCompleted.htm", UnknownToken, null, null);
                if (templateHelper.GetTemplateInfo() == null) templateHelper = new TemplateHelper(Page, templateDir, "PaymentNotCompleted.htm", UnknownToken, null, null);
                if (templateHelper.GetTemplateInfo() == null)
                {
                    control = new Control();
                    control.Controls.Add(new LiteralControl("<div class=\"PaymentNotCompleted " + _provider.ProviderName + "PaymentNotCompleted\">"));
                    control.Controls.Add(new LiteralControl("<div class=\"Message\">" + PortalController.Globalization.GetText("Text.PaymentNotCompleted", "On-line platba neproběhla úspěšně.") + "</div>"));
                    control.Controls.Add(new LiteralControl("<div>&nbsp;</div>"));
                    control.Controls.Add(new LiteralControl("<div class=\"OrderMovedToBasket\">" + PortalController.Globalization.GetText("Text.OrderMovedToBasket", "Objednávka byla zrušena a položky byly převedeny zpět do nákupního košíku.") + "</div>"));
                    control.Controls.Add(new LiteralControl("</div>"));
                }
            }

            // This point is reached only without a redirect. A built-in fallback has already set
            // control, so a template is processed only when one was found, and it sees the order
            // as the "Order" entity.
            if ((control == null) && (templateHelper.GetTemplateInfo() != null))
            {
                templateHelper.AddEntity("Order", _order);
                control = templateHelper.Process();
            }

            if (control != null) this.Controls.Add(control);
        }

        /// <summary>
        /// This is the token callback for the not-completed template. PaymentLink and CancelLink,
        /// compared case-insensitively, are marked handled with their properties ignored and
        /// replaced by a control. Any other token returns null and is not marked handled.
        /// </summary>
        private Control UnknownToken(TokenInfo tokenInfo)
        {
            if ("PaymentLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                // The provider builds the payment link control for the order loaded in OnLoad.
                var control = _provider.CreatePaymentLinkControl(_order, tokenInfo);
                return control;
            }
            else if ("CancelLink".Equals(tokenInfo.TokenName, StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                var control = createCancelLink(tokenInfo);
                return control;
            }
            else return null;
        }

        /// <summary>
        /// Builds a LinkButton whose text comes from the token's Text property or a localized
        /// default. On click it cancels the order, moves its items back to the basket and redirects
        /// to BasketList; it does nothing when no order was loaded. The button is then passed
        /// through the token's before/after HTML handling and given the token's attributes when a
        /// token exists.
        /// </summary>
        private Control createCancelLink(TokenInfo tokenInfo)
        {
            LinkButton button = new LinkButton();
            if ((tokenInfo != null) && tokenInfo.HasProperty("Text")) button.Text = tokenInfo.GetPropertyValue("Text", true);
            else button.Text = PortalController.Globalization.GetText("Text.CancelOrder", "Zrušit objednávku a převést položky do košíku.");
            button.Click += (sender, e) =>
            {
                if (this._order == null) return;
                ShopController.Order.CancelOrderAndPutToBasketAgain(this._order);
                PortalController.Navigation.RedirectToFunction("BasketList");
            };
            Control control = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, button);
            if (tokenInfo != null)
            {
                CommonTemplateTokenHandlers.SetControlAttributes(control, tokenInfo);
            }
            return control;
        }

    }
}
