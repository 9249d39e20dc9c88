using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    /// <summary>
    /// One line of an order, with prices fixed at the moment of ordering.
    /// </summary>
    public interface IOrderItem : IEntity, ICloneable, INotifyPropertyChanged
    {
        //Order detail
        object OrderInternalID { get; }

        //Order item detail
        object GoodsID { get; } //moze da bude ili ovo ili internal id
        decimal Quantity { get; }
        object MeasurementUnitId { get; }
        decimal PriceExclVAT { get; }
        decimal PriceInclVAT { get; }
        decimal VATPct { get; }
        string ItemNote { get; }

        /// <summary>
        /// Holds a GoodsType enum value as an int.
        /// </summary>
        int GoodsType { get; }
        /// <summary>
        /// Internal ID of the parent order item, matching parented basket items.
        /// </summary>
        object ParentInternalID { get; }
        IGoods Goods { get; }
    }
}
