/*
 * Read-only shipment service: its shipment method as IC, U, name and object, plus price, dimension
 * and weight limits and a shipment goods item.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIShipmentService:IEntity {
long ShipmentMethodIC{ get; }
int ShipmentMethodU{ get; }
string ShipmentMethodName{ get; }
IQIShipmentMethod ShipmentMethod{ get; }
decimal LimitPrice{ get; }
decimal LimitDimension{ get; }
decimal LimitWeight{ get; }
IQIGoods ShipmentGoodsItem{ get; }
}
}
