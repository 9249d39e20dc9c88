using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Hodnota rozlišovacího atributu.
    /// </summary>
    public class QIDistingAttrValues : QIEntityBase<QIDistingAttrValues>, IQIDistingAttrValues
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "AttributeIC", "AttributeU", "Value", "DisplayValue" };

        public QIDistingAttrValues()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public long AttributeIC
        {
            get { return GetPropertyWithNoCheck<long>("AttributeIC"); }
            set { SetPropertyWithNoCheck("AttributeIC", value); }
        }
        public int AttributeU
        {
            get { return GetPropertyWithNoCheck<int>("AttributeU"); }
            set { SetPropertyWithNoCheck("AttributeU", value); }
        }
        public string Value
        {
            get { return GetPropertyWithNoCheck<string>("Value"); }
            set { SetPropertyWithNoCheck("Value", value); }
        }
        public string DisplayValue
        {
            get { return GetPropertyWithNoCheck<string>("DisplayValue"); }
            set { SetPropertyWithNoCheck("DisplayValue", value); }
        }

        public override object Clone()
        {
            QIDistingAttrValues entity = new QIDistingAttrValues();
            CloneTo(entity);
            return entity;
        }
    }
}
