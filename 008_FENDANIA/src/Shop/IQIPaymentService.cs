/*
 * Read-only payment service: its payment method as IC, U, name and object, plus a limit price and
 * a payment goods item.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIPaymentService: IEntity {
long PaymentMethodIC{ get; }
int PaymentMethodU{ get; }
string PaymentMethodName{ get; }
decimal LimitPrice{ get; }
IQIGoods PaymentGoodsItem{ get; }
IQIPaymentMethod PaymentMethod{ get; }
}
}
