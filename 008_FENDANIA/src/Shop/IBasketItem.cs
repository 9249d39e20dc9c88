using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    /// <summary>
    /// One basket line: goods, user, quantity, prices with and without VAT, VAT rate and note, with
    /// ParentInternalID pointing to a parent line.
    /// </summary>
    public interface IBasketItem : IEntity, ICloneable, INotifyPropertyChanged
    {
        object GoodsID { get; }
        IGoods Goods { get; set; }
        object UserID { get; }
        decimal Quantity { get; set; }
        decimal PriceExclVAT { get; set; }
        decimal PriceInclVAT { get; set; }
        decimal VATPct { get; set; }
        string ItemNote { get; set; }
        object ParentInternalID { get; }
    }
}
