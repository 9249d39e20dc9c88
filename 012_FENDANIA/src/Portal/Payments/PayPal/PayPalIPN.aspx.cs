/*
 * Receives PayPal's notification request. When an OnlinePaymentController exists and holds a
 * PayPalProvider, it passes the request to that provider's HandleIPN and discards the parsed data;
 * nothing is written to the response.
 */
using TELVINIA.Utils;

using FENDANIA.Shop;

using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;

namespace FENDANIA.Portal.Payments.PayPal
{
    public class PayPalIPN : System.Web.UI.Page
    {
        protected override void OnLoad(EventArgs e)
        {
            var opc = ShopController.PaymentShipment.OnlinePaymentController;
            if (opc?.GetProvider(typeof(PayPalProvider)) is PayPalProvider ppp)
            {
                ppp.HandleIPN(Request, out Dictionary<string, string> IPNData);
            }
        }
    }

}
