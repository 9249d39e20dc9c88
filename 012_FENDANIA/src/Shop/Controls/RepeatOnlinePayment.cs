/*
 * Shows the outcome of an order's online payment and lets an unpaid order be paid again. OnLoad
 * finds the order by the "Id" request value. An order already marked Success gets the paid view
 * from processOrderPaid. Otherwise the order's payment provider is asked to check the status, and
 * the status is read again afterwards. An order that is still unpaid and not Pending gets a fresh
 * payment number and a reset payment state before the repeat-payment template is rendered.
 */
using System;
using System.Web.UI;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Payments;
using FENDANIA.Shop.Controls;

using FENDANIA.Portal.Extensions;

namespace FENDANIA.Shop.Controls
{
	public class RepeatOnlinePayment : QIUserControl
	{
		public RepeatOnlinePayment()
		{
		}

        /// <summary>
        /// The override returns true, so this control passes the function access check without
        /// looking at any rights.
        /// </summary>
        protected override bool checkFunctionAccessRights(bool throwException)
        {
            return true;
        }


        protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

            string orderNum = Request["Id"];
            if (string.IsNullOrEmpty(orderNum))
                return;

            Condition c;
            Guid uid;
            // An Id that parses as a Guid is matched against InternalID. Any other value is
            // treated as an OrderNumber.
            if (Guid.TryParse(orderNum, out uid))
            {
                c = new SqlCondition("InternalID", orderNum);
            }
            else
            {
                c = new SqlCondition("OrderNumber", orderNum);
            }

            var order = EntityHelper.GetEntity<IOrder>(c) as IQIOrder;

            if (order == null)
            {
                var orderNotFoundTemplate = new TemplateHelper(this, FunctionModule.Global, "OrderNotFound.htm");
                // When the OrderNotFound.htm template is missing, a localized text is shown
                // instead.
                this.Controls.Add(orderNotFoundTemplate.GetTemplateInfo() != null ? orderNotFoundTemplate.Process() : new LiteralControl(PortalController.Globalization.GetText("Text.NoAccessRightsToOrder", "Nejste oprávněn prohlížet si uvedený doklad.")));
                return;
            }

            if (order.PaymentStatus == (int)PaymentStatus.Success)
                processOrderPaid(order);
            else
            {
                var provider = ShopController.PaymentShipment.OnlinePaymentController?.GetProvider(order);
                if (provider == null)
                {
                    throw new DisplayableException($"Payment provider not found.");
                }
                // The status is compared again after this call because the provider's check can
                // change order.PaymentStatus.
                provider.CheckPaymentStatus(order);
                if (order.PaymentStatus == (int)PaymentStatus.Success)
                {
                    processOrderPaid(order);
                }
                else
                {
                    // A Pending payment keeps its number. Any other unpaid state gets a new
                    // payment number, and the transaction ID is cleared so a new payment can be
                    // started.
                    if (order.PaymentStatus != (int)PaymentStatus.Pending)
                    {
                        var oldPaymentNumber = order.PaymentNumber;
                        var newPaymentNumber = ShopController.Order.CreatePaymentNumber();

                        ((IEntity)order)["PaymentTransactionID"] = null;
                        ((IEntity)order)["PaymentNumber"] = newPaymentNumber;
                        ((IEntity)order)["PaymentStatus"] = PaymentStatus.Unknown;
                        ((IEntity)order)["PaymentLog"] = string.Format("{0:yyyy-MM-dd HH:mm:ss}: Created new payment number: {1}. Previous value: {2}{3}{4}",
                            DateTime.Now, newPaymentNumber, oldPaymentNumber, Environment.NewLine, order.PaymentLog);

                        // The new log line is placed before the old PaymentLog, so the newest
                        // entry comes first.
                        EntityHelper.UpdateEntity(order);

                    }

                    string tempName = "RepeatOnlinePayment.htm";
                    var paymentTemplate = new TemplateHelper(this, FunctionModule.Global, tempName,
                        tokenInfo =>
                        {
                            if (tokenInfo.TokenName.Equals("PaymentLink", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Only the PaymentLink token is changed: it is told to offer the
                                // link for every unpaid state.
                                tokenInfo.SetProperty("AllUnpaidStates", "true");
                            }
                            return null;
                        });
                    if (paymentTemplate.GetTemplateInfo() == null)
                    {
                        // Only the template name is replaced, so the PaymentLink token callback
                        // also applies to PaymentPending.htm.
                        paymentTemplate.TemplateName = "PaymentPending.htm";
                    }
                    paymentTemplate.AddEntity("Order", order);

                    Control content = paymentTemplate.Process();
                    this.Controls.Add(content);
                }
            }



        }

        /// <summary>
        /// Uses PaymentProcessed.htm with the order when that template exists. Otherwise it adds a
        /// localized PaymentCompleted div.
        /// </summary>
        private void processOrderPaid(IQIOrder order)
        {
            var paymentCompletedTemplate = new TemplateHelper(this, FunctionModule.Global, "PaymentProcessed.htm");
            if (paymentCompletedTemplate.GetTemplateInfo() == null)
            {
                this.Controls.Add(new LiteralControl("<div class=\"PaymentCompleted\">" + PortalController.Globalization.GetText("Text.PaymentCompleted", "On-line platba byla úspěšně provedena. Děkujeme.") + "</div>"));
            }
            else
            {
                paymentCompletedTemplate.AddEntity("Order", order);
                this.Controls.Add(paymentCompletedTemplate.Process());
            }
        }

    }
}
