/*
 * Read-only view of a shop order, exposing its statuses, totals, recipient address, shipment,
 * payment and transport-location references, payment tracking details and custom data. Related
 * objects mostly appear as IC and U pairs with their names alongside, and the transport location
 * is also offered as an object. Besides getters, it offers a keyed custom data lookup, a full
 * price breakdown and order copying.
 */
using System;

using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIOrder : IOrder, IEntity {
long LoginIC{ get; }
int LoginU{ get; }
/// <summary>
/// Hides the ProcessStatus inherited from IOrder, so code that holds an IQIOrder reads this int
/// version.
/// </summary>
new int ProcessStatus{ get; }
long IC{ get; }
int U{ get; }
int OrderStatus{ get; }
int CoverStatus{ get; }
string ErrorMessage{ get; }
decimal AccountingRate{ get; }
int AccountingRateCoef{ get; }
decimal FinalPriceExclVAT { get; }
decimal FinalPriceInclVAT { get; }
decimal FinalVAT { get; }
int PricesStated{ get; }
string RecipientName{ get; }
string RecipientStreet{ get; }
string RecipientCity{ get; }
string RecipientZIPCode{ get; }
string RecipientCountry{ get; }
long ShipmentMethodIC{ get; }
int ShipmentMethodU{ get; }
string ShipmentMethodName{ get; }
long PaymentMethodIC{ get; }
int PaymentMethodU{ get; }
string PaymentMethodName{ get; }
long TransportLocationIC{ get; }
int TransportLocationU{ get; }
IQITransportLocation TransportLocation{ get; }
string LocationName{ get; }
string LocationCode{ get; }
string ExtendedNote{ get; }
string PaymentNumber{ get; }
int PaymentStatus{ get; }
string PaymentExternalStatus{ get; }
string PaymentTransactionID{ get; }
string PaymentLog{ get; }
DateTime PaymentStatusChangeDate{ get; }
string EETInfo{ get; }
int PaymentInstrument{ get; }
string ShopOrderNumber { get; }
string CustomData{ get; }
string GetCustomDataItem(string name);
/// <summary>
/// Returns seven totals through out parameters: net, gross and VAT, a separate financial VAT, then
/// the foreign net, gross and VAT, with the roundVAT flag passed in.
/// </summary>
void GetISFinalPrice(bool roundVAT, out decimal finalPriceExclVAT, out decimal finalPriceInclVAT, out decimal finalVAT, out decimal financialVAT, out decimal finalForeignPriceExclVAT,
out decimal finalForeignPriceInclVAT, out decimal finalForeignVAT);
/// <summary>
/// Yields another IQIOrder built from this one.
/// </summary>
IQIOrder CopyOrder();
long CustomerCountryIC { get; }
int CustomerCountryU { get; }
long RecipientCountryIC { get; }
int RecipientCountryU { get; }
}
}
