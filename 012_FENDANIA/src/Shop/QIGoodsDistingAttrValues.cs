using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Hodnota rozlišovacího atributu ve skupině hodnot zboží.
    /// </summary>
    public class QIGoodsDistingAttrValues : EntityBase, IQIGoodsDistingAttrValues
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "DistingAttrGroupValueIC", "DistingAttrGroupValueU", "ValueIC", "ValueU" };

        public QIGoodsDistingAttrValues()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long DistingAttrGroupValueIC
        {
            get { return GetPropertyWithNoCheck<long>("DistingAttrGroupValueIC"); }
            set { SetPropertyWithNoCheck("DistingAttrGroupValueIC", value); }
        }
        public int DistingAttrGroupValueU
        {
            get { return GetPropertyWithNoCheck<int>("DistingAttrGroupValueU"); }
            set { SetPropertyWithNoCheck("DistingAttrGroupValueU", value); }
        }
        public long ValueIC
        {
            get { return GetPropertyWithNoCheck<long>("ValueIC"); }
            set { SetPropertyWithNoCheck("ValueIC", value); }
        }
        public int ValueU
        {
            get { return GetPropertyWithNoCheck<int>("ValueU"); }
            set { SetPropertyWithNoCheck("ValueU", value); }
        }

        /// <summary>
        /// Equal when the key (DistingAttrGroupValueIC, DistingAttrGroupValueU, ValueIC, ValueU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIGoodsDistingAttrValues other = entity as QIGoodsDistingAttrValues;
            if (other == null)
                return false;
            return DistingAttrGroupValueIC.Equals(other.DistingAttrGroupValueIC) &&
                DistingAttrGroupValueU.Equals(other.DistingAttrGroupValueU) &&
                ValueIC.Equals(other.ValueIC) &&
                ValueU.Equals(other.ValueU);
        }

        public override object Clone()
        {
            QIGoodsDistingAttrValues entity = new QIGoodsDistingAttrValues();
            CloneTo(entity);
            return entity;
        }
    }
}
