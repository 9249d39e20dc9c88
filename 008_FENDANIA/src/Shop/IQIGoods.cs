using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using System;
using System.Collections.Generic;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Portal goods with codes, dimensions, grouping, variants, set membership and stock data.
    /// </summary>
    public interface IQIGoods : IGoods, IQIEntity
    {
        string Code { get; set; }
        /// <summary>
        /// IC and U pair of the measurement unit, next to MeasurementUnitId inherited from IGoods.
        /// </summary>
        long MeasurementUnitIC { get; set; }
        int MeasurementUnitU { get; set; }
        int SalesStatus { get; set; }
        string Color { get; set; }
        string BarCode { get; set; }
        string ShortName { get; set; }

        #region Dimenzije
        /// <summary>
        /// Duzina
        /// </summary>
        decimal Dimension1 { get; set; }

        /// <summary>
        /// Sirina
        /// </summary>
        decimal Dimension2 { get; set; }

        /// <summary>
        /// Visina
        /// </summary>
        decimal Dimension3 { get; set; }

        /// <summary>
        /// Tezina u kg
        /// </summary>
        decimal Weight { get; set; }

        /// <summary>
        /// Zapremina u m3
        /// </summary>
        decimal Volume { get; set; }

        #endregion

        /// <summary>
        /// Primary group of the goods; GoodsGroupRelations lists all groups it belongs to.
        /// </summary>
        long PrimaryGoodsGroupIC { get; set; }
        int PrimaryGoodsGroupU { get; set; }
        IList<GoodsGroupRelation> GoodsGroupRelations { get; }
        int Warranty { get; set; }
        string ResponsiblePerson { get; set; }
        /// <summary>
        /// Stock quantity valid until StockLevelValidity.
        /// </summary>
        decimal StockLevel { get; set; }
        DateTime StockLevelValidity { get; set; }
        int Availability { get; set; }
        DateTime AvailabilityDate { get; set; }
        int SaleabilityOrder { get; set; }
        decimal RecommendedPriceInclVAT { get; set; }
        decimal RecommendedPriceExclVAT { get; set; }
        bool HasDistingAttrs { get; }
        /// <summary>
        /// Representative goods of this variant, referenced by RepresentativeIC and
        /// RepresentativeU.
        /// </summary>
        IQIGoods Representative { get; }
        long RepresentativeIC { get; set; }
        int RepresentativeU { get; set; }
        /// <summary>
        /// Distinguishing attribute group and its value define which variant this goods is.
        /// </summary>
        long DistingAttrGroupIC { get; set; }
        int DistingAttrGroupU { get; set; }
        long DistingAttrGroupValueIC { get; set; }
        int DistingAttrGroupValueU { get; set; }
        int DependentsCount { get; }
        int HasMainPicture { get; }
        int VariantsCount { get; }
        int ParamValuesCount { get; }
        string RepresentativeName { get; }
        int RepresentativeGoodsType { get; }
        byte RepresentativeDisplayInLists { get; }
        IList<IQIGoodsDistingAttrValue> DistingAttrValues { get; set; }
        string Keywords { get; set; }
        /// <summary>
        /// Keywords split into separate entries.
        /// </summary>
        string[] KeywordsList { get; }
        string ShortDescription { get; set; }
        long ParamGroupIC { get; set; }
        int ParamGroupU { get; set; }
        // Nekada je za u cilju inkrementalne vrednosti pri porucivanju nabitno znati da li su
        // jed. mere cele. Definise se na nivou artikla i zato je ova informacija ovde.
        int IntegerMU { get; set; }
        // Upotreba za razlicite liste - koji artikal je potrebno ispisivati ukoliko postoje
        // i druge varijante ili da se sve prikazu.
        byte DisplayInLists { get; set; }
        // Indikator varijante
        bool IsVariant { get; }
        // Indikator reprezentativnog artikla
        bool IsRepresentative { get; }
        // Indikator setne stavke
        bool IsGoodsSet { get; }
        // Indikator da je artikal u okviru setne stavke
        bool IsGoodsSetItem { get; }
        // Indikator setne stavke kojoj artikal pripada
        long GoodsSetIC { get; set; }
        int GoodsSetU { get; set; }
        int GoodsSetOrder { get; set; }
        // U pitanju je snabdevni artikl, reguje samo robni constraint
        byte StockItem { get; set; }
        // Kolicina rezervisana za pretehodne prodaje, odnosno kolicina koja se ne moze porucivati
        decimal QuantityReserved { get; set; }
        // Matrica QI_GoodsBasket
        Guid GoodsSetBasketParentInternalID { get; set; }
        // Kolicina koja je u toku porucivanja od kod dobavljaca
        decimal QuantityOnWay { get; set; }
        // Naknada za reciklažu podrazumevajuće korisničke valute. Za ovu vrednost se primenjuje PDV koji
        // je u polju VATPct.
        decimal RecyclingFee { get; set; }
        // Prosek ocena artikla.
        decimal AverageRating { get; set; }
        // Broj ocena artikla.
        int RatingsCount { get; set; }

        bool Equals(IQIGoods goods);
    }
}
