/*
 * Kinds of order item: goods, shipment or payment, with the values 0, 1 and 2.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public enum OrderItemGoodsType {
Goods = 0,
Shipment = 1,
Payment = 2
}
}
