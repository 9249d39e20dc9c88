/*
 * Goods entity: name, EAN, texts, supplier ID and price, promotion and basic prices with and
 * without VAT, an integer VAT percentage, measurement unit and goods type.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IGoods : IEntity, ICloneable, INotifyPropertyChanged
    {
        string Name { get; set; }
        string EAN { get; set; }
        string ShortNote { get; set; }
        string Description { get; set; }
        string SupplierID { get; set; }
        decimal SupplierPrice { get; set; }
        decimal PromotionPriceExclVAT { get; set; }
        decimal PromotionPriceInclVAT { get; set; }
        decimal BasicPriceExclVAT { get; set; }
        decimal BasicPriceInclVAT { get; set; }
        int VATPct { get; set; }
        object MeasurementUnitId { get; set; }
        /// <summary>
        /// Holds the type as a plain int, not as a GoodsType value.
        /// </summary>
        int GoodsType { get; set; }

        /// <summary>
        /// Typed equality check against other goods.
        /// </summary>
        bool Equals(IGoods goods);
    }
}
