/*
 * Extends the shared stock info with an availability code, its date, and reserved and on-way
 * quantities.
 */
using System;

using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIGoodsStockInfo: IGoodsStockInfo {
int Availability { get; }
DateTime AvailabilityDate { get; }
decimal QuantityReserved { get; }
decimal QuantityOnWay { get; }
}
}
