/*
 * Hooks into the portal's global order-completed event and, for each completed order, sends the
 * customer's email and the ordered goods to the Heureka "Ověřeno zákazníky" service through
 * HeurekaOvereno. The constructor subscribes orderCompleted, which captures the current call
 * context and starts orderCompletedAsync through the delegate's BeginInvoke, so the send runs on
 * another thread. That method restores the context when hosted, finds an API key, honours a user
 * refusal flag, builds the request and logs any send failure.
 */
using System;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using System.Web;
using System.Web.Hosting;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Poskytuje možnost odesílat informace o objednávce pro službu Ověřeno zákazníky
    /// 
    /// poskytovatel v ConfigurationManager by měl mít takovuto konfiguraci
    /// <contentController.provider id="HeurekaOvereno" classHandler="FENDANIA.Shop.HeurekaOverenoProvider, FENDANIA.Shop" loadAt="{110}">
    ///  <parameters>
    ///    <parameter name="ApiKey" type="string" />
    ///  </parameters>
    ///</contentController.provider>
    /// </summary>
    public class HeurekaOverenoProvider
    {
        public HeurekaOverenoProvider()
        {
            PortalController.Events.AddGlobalHandler<IOrderCompletedEvent>(orderCompleted);
        }

        private void orderCompleted(IOrderCompletedEvent appEvent)
        {
            OrderCompletedDelegate d = new OrderCompletedDelegate(orderCompletedAsync);
            // The call context is read here on the event's own thread and passed along, because
            // the delegate's worker thread gets it only through this argument; no callback is
            // given.
            d.BeginInvoke(TELVINIA.Utils.Web.HttpCallContext.Current, appEvent, null, null);
        }

        private delegate void OrderCompletedDelegate(HttpContext ctx, IOrderCompletedEvent appEvent);

        private void orderCompletedAsync(HttpContext ctx, IOrderCompletedEvent appEvent)
        {
            // The captured context is put back only under ASP.NET hosting, so the configuration
            // and user lookups below run with the originating request's context.
            if (HostingEnvironment.IsHosted)
                TELVINIA.Utils.Web.HttpCallContext.Current = ctx;

            // The global "HeurekaCustVerifiedKey" value wins; the provider's ApiKey parameter is
            // the fallback, and with both empty nothing is sent.
            var apiKey = PortalController.Configuration.GetConfigurationValue("HeurekaCustVerifiedKey");
            if (string.IsNullOrEmpty(apiKey))
                apiKey = PortalController.Configuration.GetConfigurationValue("HeurekaOvereno", "ApiKey");
            if (string.IsNullOrEmpty(apiKey))
                return;
            // A "1" flag means the user declined; it is cleared before returning, so the refusal
            // covers only this one order.
            if ("1".Equals(PortalController.User.GetPersistentData("CustVerifiedRefused")))
            {
                PortalController.User.SetPersistentData("CustVerifiedRefused", null);
                return;
            }
            var order = appEvent.Order as IQIOrder;
            IOrderItem[] goodsItems = order.Items;

            var login = PortalController.Entity.GetEntityByICU<IUser>(order.LoginIC, order.LoginU) as IQIUser;
            HeurekaOvereno h = new HeurekaOvereno(apiKey);
            h.Email = !string.IsNullOrEmpty(order.CustomerEmail) ? order.CustomerEmail : login.Email;

            for (int i = 0; i < goodsItems.Length; i++)
            {
                var o = goodsItems[i] as IQIOrderItem;
                // Each item is sent as "IC_U", e.g. GoodsIC 5 and GoodsU 12 give "5_12".
                h.AddProductItemId(string.Format("{0}_{1}", o.GoodsIC, o.GoodsU));
            }
            try
            {
                h.Send();
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed because no caller waits on this background
                // call.
                PortalController.Logging.LogException(ex, "HeurekaOverenoProvider", null);
            }
        }
 

    }
}
