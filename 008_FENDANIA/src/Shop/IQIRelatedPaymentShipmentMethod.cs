/*
 * Entity that links a shipment method to a payment method, each given by its IC and U.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIRelatedPaymentShipmentMethod: IEntity {
long ShipmentMethodIC {
get;
set;
}
int ShipmentMethodU {
get;
set;
}
long PaymentMethodIC {
get;
set;
}
int PaymentMethodU {
get;
set;
}
}
}
