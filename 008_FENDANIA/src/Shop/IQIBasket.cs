using FENDANIA.Portal;
using System;
using TELVINIA.Utils;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Basket of the portal where goods, users, countries and methods are referred to by an IC and
    /// U pair.
    /// </summary>
    public interface IQIBasket : IBasket, IQIObject, IDisposable
    {
        /// <summary>
        /// Goods are identified by the ic and u pair instead of a single goods ID.
        /// </summary>
        IQIBasketItem AddItem(long ic, int u, decimal quantity, decimal priceExclVAT, decimal priceInclVAT, decimal VATPct, string itemNote);
        void SetItemNote(long ic, int u, string itemNote);
        void RemoveItem(long ic, int u);
        void RemoveItem(IQIGoods goods);
        IBasketItem GetItemByGoodsICU(long ic, int u);
        /// <summary>
        /// Moves the basket content to the given user, like MoveBasketToUser in IBasket.
        /// </summary>
        void MoveBasketToUser(IQIUser qiUser);
        void MoveBasketToUser(long newUserIC, int newUserU);
        void Clear(IQIUser qiUser);

        //Inicijalni podaci
        string Note { get; set; }
        string ExtendedNote { get; set; }
        string CustomerOrderNumber { get; }
        DateTime DeliveryDate { get; }

        //Customer info
        string CustomerName { get; set; }
        string CustomerFirstName { get; set; }
        string CustomerLastName { get; set; }
        string CustomerOrganizationName { get; set; }
        string CustomerEmail { get; set; }
        string CustomerPhone { get; set; }
        string CustomerRegNumber { get; set; }
        string CustomerVATNumber { get; set; }
        string CustomerStreet { get; set; }
        string CustomerCity { get; set; }
        string CustomerZIPCode { get; set; }
        string CustomerCountry { get; set; }
        /// <summary>
        /// The country name and its IC and U pair describe the same country and are set together.
        /// </summary>
        long CustomerCountryIC { get; set; }
        int CustomerCountryU { get; set; }

        //Recipient info
        string RecipientName { get; set; }
        string RecipientStreet { get; set; }
        string RecipientCity { get; set; }
        string RecipientZIPCode { get; set; }
        string RecipientCountry { get; set; }
        /// <summary>
        /// Recipient country pair, kept apart from the customer country for shipments to another
        /// address.
        /// </summary>
        long RecipientCountryIC { get; set; }
        int RecipientCountryU { get; set; }

        //Dostava
        long ShipmentMethodIC { get; set; }
        int ShipmentMethodU { get; set; }
        string ShipmentMethodName { get; set; }
        /// <summary>
        /// Discount on the whole order tied to the chosen shipment method.
        /// </summary>
        decimal ShipmentOrderDiscountPct { get; set; } //Popust na celu porudzbinu koji je osigurao player dostave

        //Način plaćanja
        long PaymentMethodIC { get; set; }
        int PaymentMethodU { get; set; }
        string PaymentMethodName { get; set; }
        /// <summary>
        /// Discount on the whole order tied to the chosen payment method.
        /// </summary>
        decimal PaymentOrderDiscountPct { get; set; } //Popust na celu porudzbinu koji je osigurao player plaćanja

        //Izabrana lokacija na nekoj teritoriji
        long TransportLocationIC { get; set; }
        int TransportLocationU { get; set; }
        /// <summary>
        /// Location selected through TransportLocationIC and TransportLocationU.
        /// </summary>
        IQITransportLocation TransportLocation { get; }

        //Opsti terms&conditions koje je korisnik prihvatio, odredjeni flagom
        int TermsConditions { get; set; }

        //Custom data items koji su vezani za korpu
        string CustomDataItems { get; }
        /// <summary>
        /// Named values kept with the basket; CustomDataItems exposes the whole set.
        /// </summary>
        string GetCustomDataItem(string name);
        void SetCustomDataItem(string name, string value);
        void ClearCustomDataItems();
        string CustomData { get; set; }

        //Gets for IS reference
        void GetISFinalPrice(out decimal finalPriceExclVAT, out decimal finalPriceInclVAT, out decimal finalVAT, out decimal financialVAT, out decimal finalForeignPriceExclVAT, out decimal finalForeignPriceInclVAT, out decimal finalForeignVAT);

        /// <summary>
        /// Funkcija vraca maksimalne dimenzije od dimenzija svih artikala u korpi.
        /// </summary>
        decimal[] GetMaxDimensions();
    }

}
