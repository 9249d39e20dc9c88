/*
 * Entity that pairs an amount with a discount percentage.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IVolumeDiscount:IEntity {
decimal Amount {
get;
}
decimal DiscountPct {
get;
}
}
}
