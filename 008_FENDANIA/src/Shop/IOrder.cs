/*
 * Placed order: registration and delivery dates, user account and note from the basket, order
 * numbers, currency, totals and discounts, customer details, payment confirmation and its lines.
 * AddItem is the only member that appends lines. BasketToOrder and OrderToBasket move data between
 * an order and a basket in both directions.
 */
using System;
using FENDANIA.Portal;
using System.ComponentModel;
using TELVINIA.Utils.Collections;

namespace FENDANIA.Shop
{
    public interface IOrder : IEntity, ICloneable, INotifyPropertyChanged
    {
        //Inicijalni podaci iz pripadajuće korpe
        DateTime RegistrationDate { get; }
        object UserAccountID { get; }
        DateTime DeliveryDate { get; }
        string Note { get; }

        //Detalji same narudžbine
        string OrderNumber { get; }
        string CustomerOrderNumber { get; }
        string Currency { get; }
        decimal TotalPriceExclVAT { get; }
        decimal TotalPriceInclVAT { get; }
        decimal VolumeDiscountPct { get; }
        decimal OrderDiscountPct { get; }

        //Customer info
        string CustomerName { get; }
        string CustomerFirstName { get; }
        string CustomerLastName { get; }
        string CustomerOrganizationName { get; }
        string CustomerVATNumber { get; }
        string CustomerRegNumber { get; }
        string CustomerStreet { get; }
        string CustomerHouseNumber { get; }
        string CustomerCity { get; }
        string CustomerZIPCode { get; }
        string CustomerCountry { get; }
        string CustomerEmail { get; }
        string CustomerPhone { get; }

        //Payment confirmation details
        string ExternalConfirmationID { get; }
        DateTime ConfirmationDate { get; }
        IUser UserAccount { get; }
        IOrderItem[] Items { get; }

        void AddItem(IOrderItem item);

        /// <summary>
        /// Builds the order from a name-to-object collection of extra properties and returns it as
        /// IOrder.
        /// </summary>
        IOrder BasketToOrder(NameObjectCollection properties);
        void OrderToBasket();
        /// <summary>
        /// Fills the basket that is passed in; the overload above names no basket.
        /// </summary>
        void OrderToBasket(IBasket basket);
    }
}
