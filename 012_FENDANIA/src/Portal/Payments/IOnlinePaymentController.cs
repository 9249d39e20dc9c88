using System;
using System.Web.UI;
using FENDANIA.Shop;

namespace FENDANIA.Portal.Payments
{
    /// <summary>
    /// Služba portálu, která sdružuje poskytovatele online plateb.
    /// </summary>
    public interface IOnlinePaymentController
    {
        bool IsOnlinePaymentSelected(IQIOrder order);
        bool IsOnlinePaymentSelected(IQIPaymentMethod paymentMethod);
        bool IsOnlinePaymentSelected(IQIPaymentService paymentService);
        bool IsOnlinePaymentSelected(long paymentMethodIC, int paymentMethodU);
        IOnlinePaymentProvider GetProvider(Type providerType);
        IOnlinePaymentProvider GetProvider(IQIOrder order);
        IOnlinePaymentProvider GetProvider(IQIPaymentMethod paymentMethod);
        IOnlinePaymentProvider GetProvider(IQIPaymentService paymentService);
        bool IsGatewayReplay(out Control ctrl);
    }
}
