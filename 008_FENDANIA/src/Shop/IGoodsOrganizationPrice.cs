/*
 * Price of goods for an organization, tied to a quantity range, with prices excluding and
 * including VAT and a price type number.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IGoodsOrganizationPrice : IEntity, ICloneable, INotifyPropertyChanged
    {
        object GoodsID { get; }
        decimal QuantityFrom { get; }
        decimal QuantityTo { get; }
        decimal PriceExclVAT { get; }
        decimal PriceInclVAT { get; }
        int PriceType { get; }
    }
}
