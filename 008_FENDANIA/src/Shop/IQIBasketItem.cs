/*
 * Basket line that also points to goods by IC/U and adds the chosen distinguishing attribute
 * values, the login keys and an order within a set.
 */
using FENDANIA.Portal;
using System.Collections.Generic;

namespace FENDANIA.Shop
{
    public interface IQIBasketItem : IBasketItem, IQIGoodsReference, IQIObject
    {
        IList<IQIGoodsDistingAttrValue> DistingAttrValues { get; set; }
        long LoginIC { get; }
        int LoginU { get; }
        int SetItemOrder { get; }
    }
}
