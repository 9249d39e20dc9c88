/*
 * One login's rating of goods, both by IC/U, with an integer value and a date.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IQIGoodsRating : IEntity, ICloneable, INotifyPropertyChanged
    {
        long LoginIC { get; set; }
        int LoginU { get; set; }
        long GoodsIC { get; set; }
        int GoodsU { get; set; }
        int RatingValue { get; set; }
        DateTime RatingDate { get; set; }
    }
}
