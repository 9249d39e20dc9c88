using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using FENDANIA.Shop;

namespace FENDANIA.Portal.Payments
{
    /// <summary>
    /// Poskytovatel online plateb (platební brána): pozná své způsoby platby, sestaví odkaz
    /// na bránu, zpracuje odpověď brány a zjistí stav platby objednávky.
    /// </summary>
    public interface IOnlinePaymentProvider
    {
        /// <summary>
        /// Název poskytovatele; předpona funkcí portálu, které platbu zobrazují.
        /// </summary>
        string ProviderName { get; }

        /// <summary>
        /// Poskytovatel umí zjistit stav platby přímo u brány (CheckPaymentStatus).
        /// </summary>
        bool SupportsStatusCheck { get; }

        bool IsPaymentSelected(long paymentMethodIC, int paymentMethodU);

        bool IsPaymentSelected(IPaymentMethod paymentMethod);

        string GetSendOrderUrl(IQIOrder order);

        Control CreatePaymentLinkControl(IQIOrder order, TokenInfo tokenInfo);

        void CheckPaymentStatus(IQIOrder order);

        /// <summary>
        /// True, když aktuální požadavek je odpověď brány tohoto poskytovatele; ctrl je ovládací
        /// prvek, který ji zpracuje.
        /// </summary>
        bool IsGatewayReplay(out Control ctrl);

        PaymentStatus HandleReplay(HttpRequest request, out Dictionary<string, string> replayData);
    }
}
