using TELVINIA.Utils;

using FENDANIA.Shop;

using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Web.UI;

using static FENDANIA.Shop.ShopController;

namespace FENDANIA.Portal.Payments
{
    /// <summary>
    /// Kontroler platby zde se rozhodne jestli platbu ovladnou paypal, gopay nebo commgate.
    /// </summary>
    public class OnlinePaymentController : ServiceAggregator<IOnlinePaymentProvider>, IOnlinePaymentController
    {
        /// <summary>
        /// Che jsem konstruktor
        /// </summary>
        public OnlinePaymentController() : base()
        {
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        public OnlinePaymentController(IServiceContainer serviceContainer, IEntityDefinition entityDefinition) : base(serviceContainer, entityDefinition)
        {
        }

        /// <summary>
        /// Existuje platba online? Zjisti, jestli sada poskytovatelů online plateb nějakou poskytuje.
        /// </summary>
        /// <param name="order">Dotčená objednávka</param>
        /// <returns>True, jestli je platba vybraná jako online</returns>
        public bool IsOnlinePaymentSelected(IQIOrder order)
        {
            return Instances.Any(opp => opp.IsPaymentSelected(order.PaymentMethodIC, order.PaymentMethodU));
        }

        /// <summary>
        /// Existuje platba online? Zjisti, jestli sada poskytovatelů online plateb nějakou poskytuje.
        /// </summary>
        /// <param name="paymentMethod">Dotčený způsob platby</param>
        /// <returns>True, jestli je zadaný způsob platby vybraný jako online</returns>
        public bool IsOnlinePaymentSelected(IQIPaymentMethod paymentMethod)
        {
            return Instances.Any(opp => opp.IsPaymentSelected(paymentMethod.IC, paymentMethod.U));
        }

        /// <summary>
        /// Existuje platba online? Zjisti, jestli sada poskytovatelů online plateb nějakou poskytuje.
        /// </summary>
        /// <param name="paymentService">Dotčená transakce objednávky</param>
        /// <returns>True, jestli je zadaný způsob platby vybraný jako online</returns>
        public bool IsOnlinePaymentSelected(IQIPaymentService paymentService)
        {
            return Instances.Any(opp => opp.IsPaymentSelected(paymentService.PaymentMethodIC, paymentService.PaymentMethodU));
        }

        /// <summary>
        /// Existuje platba online? Zjisti, jestli sada poskytovatelů online plateb nějakou poskytuje.
        /// </summary>
        /// <param name="paymentMethodIC">IC dotčeného způsobu platby</param>
        /// <param name="paymentMethodU">U dotčeného způsobu platby</param>
        /// <returns>True, jestli je zadaný způsob platby vybraný jako online</returns>
        public bool IsOnlinePaymentSelected(long paymentMethodIC, int paymentMethodU)
        {
            return Instances.Any(opp => opp.IsPaymentSelected(paymentMethodIC, paymentMethodU));
        }

        /// <summary>
        /// Poskytne objekt implementující IOnlinePaymentProvider pro zadaný typ implementace
        /// </summary>
        public IOnlinePaymentProvider GetProvider(Type providerType)
        {
            for (int i = 0; i < Instances.Length; i++)
            {
                IOnlinePaymentProvider p = Instances[i];
                if (providerType.IsInstanceOfType(p))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Vrací provider pro vybraný online způsob platby
        /// </summary>
        /// <param name="order">Objednávka pro kterou se dotazuje</param>
        public IOnlinePaymentProvider GetProvider(IQIOrder order)
        {
            for (int i = 0; i < Instances.Length; i++)
            {
                IOnlinePaymentProvider p = Instances[i];
                if (p.IsPaymentSelected(order.PaymentMethodIC, order.PaymentMethodU))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Vrací provider pro vybraný online způsob platby
        /// </summary>
        /// <param name="paymentMethod">Způsob platební</param>
        public IOnlinePaymentProvider GetProvider(IQIPaymentMethod paymentMethod)
        {
            for (int i = 0; i < Instances.Length; i++)
            {
                IOnlinePaymentProvider p = Instances[i];
                if (p.IsPaymentSelected(paymentMethod.IC, paymentMethod.U))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Vrací provider pro vybraný online způsob platby
        /// </summary>
        /// <param name="paymentService">Platba</param>
        public IOnlinePaymentProvider GetProvider(IQIPaymentService paymentService)
        {
            for (int i = 0; i < Instances.Length; i++)
            {
                IOnlinePaymentProvider p = Instances[i];
                if (p.IsPaymentSelected(paymentService.PaymentMethodIC, paymentService.PaymentMethodU))
                    return p;
            }
            return null;
        }

        /// <summary>
        /// Odchycuje odpověď brány
        /// </summary>
        /// <returns>True, jestliže zpracovalo</returns>
        public bool IsGatewayReplay(out Control ctrl)
        {
            ctrl = null;
            for (int i = 0; i < Instances.Length; i++)
            {
                IOnlinePaymentProvider p = Instances[i];
                if (p.IsGatewayReplay(out ctrl))
                    return true;
            }
            return false;
        }

    }
}
