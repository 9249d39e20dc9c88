/*
 * An organization entity extended with a currency, six individual discount percentages, tax
 * number, VAT-claim and prices-stated integers, and IC/U links. The links point to the shipping
 * address, dealer category, preferred shipment and payment methods, parent organization and
 * country.
 */
namespace FENDANIA.Portal
{
    public interface IQIOrganization : IOrganization, IQIEntity
    {
        string Currency { get; }

        decimal IndDiscountPctBasic { get; }
        decimal IndDiscountPctDealer { get; }
        decimal IndDiscountPctPromotion { get; }
        decimal IndDiscountPctOrgFixed { get; }
        decimal IndDiscountPctOrgPromotion { get; }
        decimal IndDiscountPctSetItem { get; }

        /// <summary>
        /// Only the shipping address and the two preferred-method links can be set here; the dealer
        /// category, parent organization and country pairs are read-only.
        /// </summary>
        long ShippingAddressIC { get; set; }
        int ShippingAddressU { get; set; }

        long DealerCategoryIC { get; }
        int DealerCategoryU { get; }

        int NoVATClaim { get; }
        int PricesStated { get; }

        long PreferredShipmentMethodIC { get; set; }
        int PreferredShipmentMethodU { get; set; }

        long PreferredPaymentMethodIC { get; set; }
        int PreferredPaymentMethodU { get; set; }

        string TaxNumber { get; }

        long ParentOrganizationIC { get; }
        int ParentOrganizationU { get; }

        long CountryIC { get; }
        int CountryU { get; }

        bool Equals(IQIOrganization organization);
    }
}
