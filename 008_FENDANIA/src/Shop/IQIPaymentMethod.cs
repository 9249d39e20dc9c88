/*
 * Payment method with an allowed login type and an order discount percentage.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIPaymentMethod: IPaymentMethod, IQIObjectBase, IQIObject {
int AllowedLoginType { get; set; }
decimal PaymentOrderDiscountPct { get; set; }
}
}
