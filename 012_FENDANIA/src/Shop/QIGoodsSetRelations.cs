using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Položka sady zboží.
    /// </summary>
    public class QIGoodsSetRelations : EntityBase, IQIGoodsSetRelations
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "GoodsSetIC", "GoodsSetU", "GoodsItemIC", "GoodsItemU", "SetItemOrder", "Quantity", "Required", "DefaultSelected", "DefaultGoodsVariantIC", "DefaultGoodsVariantU", "IndQuantity", "MinQuantity", "MaxQuantity", "SetItemGroupIC", "SetItemGroupU", "PriceAsPct", "ItemDisplayType", "AffectsSetPicture" };

        public QIGoodsSetRelations()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long GoodsSetIC
        {
            get { return GetPropertyWithNoCheck<long>("GoodsSetIC"); }
            set { SetPropertyWithNoCheck("GoodsSetIC", value); }
        }
        public int GoodsSetU
        {
            get { return GetPropertyWithNoCheck<int>("GoodsSetU"); }
            set { SetPropertyWithNoCheck("GoodsSetU", value); }
        }
        public long GoodsItemIC
        {
            get { return GetPropertyWithNoCheck<long>("GoodsItemIC"); }
            set { SetPropertyWithNoCheck("GoodsItemIC", value); }
        }
        public int GoodsItemU
        {
            get { return GetPropertyWithNoCheck<int>("GoodsItemU"); }
            set { SetPropertyWithNoCheck("GoodsItemU", value); }
        }
        public int SetItemOrder
        {
            get { return GetPropertyWithNoCheck<int>("SetItemOrder"); }
            set { SetPropertyWithNoCheck("SetItemOrder", value); }
        }
        public decimal Quantity
        {
            get { return GetPropertyWithNoCheck<decimal>("Quantity"); }
            set { SetPropertyWithNoCheck("Quantity", value); }
        }
        public bool Required
        {
            get { return GetPropertyWithNoCheck<bool>("Required"); }
            set { SetPropertyWithNoCheck("Required", value); }
        }
        public bool DefaultSelected
        {
            get { return GetPropertyWithNoCheck<bool>("DefaultSelected"); }
            set { SetPropertyWithNoCheck("DefaultSelected", value); }
        }
        public long DefaultGoodsVariantIC
        {
            get { return GetPropertyWithNoCheck<long>("DefaultGoodsVariantIC"); }
            set { SetPropertyWithNoCheck("DefaultGoodsVariantIC", value); }
        }
        public int DefaultGoodsVariantU
        {
            get { return GetPropertyWithNoCheck<int>("DefaultGoodsVariantU"); }
            set { SetPropertyWithNoCheck("DefaultGoodsVariantU", value); }
        }
        public bool IndQuantity
        {
            get { return GetPropertyWithNoCheck<bool>("IndQuantity"); }
            set { SetPropertyWithNoCheck("IndQuantity", value); }
        }
        public decimal MinQuantity
        {
            get { return GetPropertyWithNoCheck<decimal>("MinQuantity"); }
            set { SetPropertyWithNoCheck("MinQuantity", value); }
        }
        public decimal MaxQuantity
        {
            get { return GetPropertyWithNoCheck<decimal>("MaxQuantity"); }
            set { SetPropertyWithNoCheck("MaxQuantity", value); }
        }
        public long SetItemGroupIC
        {
            get { return GetPropertyWithNoCheck<long>("SetItemGroupIC"); }
            set { SetPropertyWithNoCheck("SetItemGroupIC", value); }
        }
        public int SetItemGroupU
        {
            get { return GetPropertyWithNoCheck<int>("SetItemGroupU"); }
            set { SetPropertyWithNoCheck("SetItemGroupU", value); }
        }
        public decimal PriceAsPct
        {
            get { return GetPropertyWithNoCheck<decimal>("PriceAsPct"); }
            set { SetPropertyWithNoCheck("PriceAsPct", value); }
        }
        public int ItemDisplayType
        {
            get { return GetPropertyWithNoCheck<int>("ItemDisplayType"); }
            set { SetPropertyWithNoCheck("ItemDisplayType", value); }
        }
        public bool AffectsSetPicture
        {
            get { return GetPropertyWithNoCheck<bool>("AffectsSetPicture"); }
            set { SetPropertyWithNoCheck("AffectsSetPicture", value); }
        }

        /// <summary>
        /// Equal when the key (GoodsSetIC, GoodsSetU, GoodsItemIC, GoodsItemU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIGoodsSetRelations other = entity as QIGoodsSetRelations;
            if (other == null)
                return false;
            return GoodsSetIC.Equals(other.GoodsSetIC) &&
                GoodsSetU.Equals(other.GoodsSetU) &&
                GoodsItemIC.Equals(other.GoodsItemIC) &&
                GoodsItemU.Equals(other.GoodsItemU);
        }

        public override object Clone()
        {
            QIGoodsSetRelations entity = new QIGoodsSetRelations();
            CloneTo(entity);
            return entity;
        }
    }
}
