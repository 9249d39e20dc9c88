using System;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Zboží obchodu: název, popisy, dodavatel, základní a akční cena bez DPH i s DPH, sazba DPH,
    /// měrná jednotka a typ zboží (hodnota GoodsType jako int).
    /// </summary>
    public class Goods : EntityBase, IGoods
    {
        /// <summary>
        /// Vlastnosti zboží; každé čtení vrací nové pole.
        /// </summary>
        public static string[] EntityProperties
        {
            get
            {
                return new string[] { "InternalID", "Name", "EAN", "ShortNote", "Description", "SupplierID", "SupplierPrice",
                    "PromotionPriceExclVAT", "PromotionPriceInclVAT", "BasicPriceExclVAT", "BasicPriceInclVAT", "VATPct",
                    "MeasurementUnitId", "GoodsType" };
            }
        }

        public Goods()
        {
            propertiesList.AddRange(EntityProperties);
        }

        public string Name { get { return GetPropertyWithNoCheck<string>("Name"); } set { SetPropertyWithNoCheck("Name", value); } }
        public string EAN { get { return GetPropertyWithNoCheck<string>("EAN"); } set { SetPropertyWithNoCheck("EAN", value); } }
        public string ShortNote { get { return GetPropertyWithNoCheck<string>("ShortNote"); } set { SetPropertyWithNoCheck("ShortNote", value); } }
        public string Description { get { return GetPropertyWithNoCheck<string>("Description"); } set { SetPropertyWithNoCheck("Description", value); } }
        public string SupplierID { get { return GetPropertyWithNoCheck<string>("SupplierID"); } set { SetPropertyWithNoCheck("SupplierID", value); } }
        public decimal SupplierPrice { get { return GetPropertyWithNoCheck<decimal>("SupplierPrice"); } set { SetPropertyWithNoCheck("SupplierPrice", value); } }
        public decimal PromotionPriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("PromotionPriceExclVAT"); } set { SetPropertyWithNoCheck("PromotionPriceExclVAT", value); } }
        public decimal PromotionPriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("PromotionPriceInclVAT"); } set { SetPropertyWithNoCheck("PromotionPriceInclVAT", value); } }
        public decimal BasicPriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("BasicPriceExclVAT"); } set { SetPropertyWithNoCheck("BasicPriceExclVAT", value); } }
        public decimal BasicPriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("BasicPriceInclVAT"); } set { SetPropertyWithNoCheck("BasicPriceInclVAT", value); } }
        public int VATPct { get { return GetPropertyWithNoCheck<int>("VATPct"); } set { SetPropertyWithNoCheck("VATPct", value); } }
        public object MeasurementUnitId { get { return GetPropertyWithNoCheck("MeasurementUnitId"); } set { SetPropertyWithNoCheck("MeasurementUnitId", value); } }
        public int GoodsType { get { return GetPropertyWithNoCheck<int>("GoodsType"); } set { SetPropertyWithNoCheck("GoodsType", value); } }

        /// <summary>
        /// Zboží je totéž, má-li shodné InternalID.
        /// </summary>
        public virtual bool Equals(IGoods goods)
        {
            return goods != null && (ReferenceEquals(this, goods) || InternalIDEquals(goods));
        }

        public override bool Equals(IEntity entity)
        {
            return Equals(entity as IGoods);
        }
    }
}
