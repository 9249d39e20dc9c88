/*
 * Shipment method entity with a settable name.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IShipmentMethod: IEntity {
string ShipmentMethodName {
get;
set;
}
}
}
