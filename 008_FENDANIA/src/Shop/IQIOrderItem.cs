using FENDANIA.Portal;
using System.Collections.Generic;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Order line of the QI shop: the goods by IC and U, its measurement unit, the price type it was
    /// sold at, its variant (disting attribute) values and its order within a goods set.
    /// </summary>
    public interface IQIOrderItem : IOrderItem, IQIGoodsReference, IQIObject
    {
        IList<IQIGoodsDistingAttrValue> DistingAttrValues { get; }
        long MeasurementUnitIC { get; }
        int MeasurementUnitU { get; }
        int PriceType { get; }
        int SetItemOrder { get; }
    }
}
