/*
 * Shipment method settings: display order, allowed login type, weight and dimension limits,
 * transport process reference and order discount percentage.
 */
using FENDANIA.Portal;



namespace FENDANIA.Shop {
public interface IQIShipmentMethod:IShipmentMethod, IQIObjectBase, IQIObject {
int Order {
get;
set;
}
int AllowedLoginType {
get;
set;
}
decimal MaxWeight {
get;
set;
}
decimal MaxDimension1 {
get;
set;
}
decimal MaxDimension2 {
get;
set;
}
decimal MaxDimension3 {
get;
set;
}
decimal MaxDimensionSum {
get;
set;
}
decimal MaxCircumLength {
get;
set;
}
long TransportProcessIC {
get;
set;
}
int TransportProcessU {
get;
set;
}
decimal ShipmentOrderDiscountPct {
get;
set;
}
/// <summary>
/// Tests the given dimensions and weight against the method's configured maximums and returns a
/// bool.
/// </summary>
bool CompareMaxDimensions(decimal[] dimensionsToCompare, decimal weight);
}
}
