/*
 * Returns the volume discount percentage that applies to a given price.
 */
namespace FENDANIA.Shop {
public interface IVolumeDiscountProvider {
decimal GetVolumeDiscountPct(decimal price);
}
}
