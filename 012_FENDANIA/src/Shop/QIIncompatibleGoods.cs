using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Dvojice zboží, které nelze objednat spolu.
    /// </summary>
    public class QIIncompatibleGoods : EntityBase, IQIIncompatibleGoods
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "GoodsIC", "GoodsU", "IncompatibleGoodsIC", "IncompatibleGoodsU" };

        public QIIncompatibleGoods()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long GoodsIC
        {
            get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
            set { SetPropertyWithNoCheck("GoodsIC", value); }
        }
        public int GoodsU
        {
            get { return GetPropertyWithNoCheck<int>("GoodsU"); }
            set { SetPropertyWithNoCheck("GoodsU", value); }
        }
        public long IncompatibleGoodsIC
        {
            get { return GetPropertyWithNoCheck<long>("IncompatibleGoodsIC"); }
            set { SetPropertyWithNoCheck("IncompatibleGoodsIC", value); }
        }
        public int IncompatibleGoodsU
        {
            get { return GetPropertyWithNoCheck<int>("IncompatibleGoodsU"); }
            set { SetPropertyWithNoCheck("IncompatibleGoodsU", value); }
        }

        /// <summary>
        /// Equal when the key (GoodsIC, GoodsU, IncompatibleGoodsIC, IncompatibleGoodsU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIIncompatibleGoods other = entity as QIIncompatibleGoods;
            if (other == null)
                return false;
            return GoodsIC.Equals(other.GoodsIC) &&
                GoodsU.Equals(other.GoodsU) &&
                IncompatibleGoodsIC.Equals(other.IncompatibleGoodsIC) &&
                IncompatibleGoodsU.Equals(other.IncompatibleGoodsU);
        }

        public override object Clone()
        {
            QIIncompatibleGoods entity = new QIIncompatibleGoods();
            CloneTo(entity);
            return entity;
        }
    }
}
