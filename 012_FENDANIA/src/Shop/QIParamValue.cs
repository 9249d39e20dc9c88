using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Hodnota parametru z číselníku hodnot.
    /// </summary>
    public class QIParamValue : QIEntityBase<QIParamValue>, IQIParamValue
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "ParamIC", "ParamU", "ParamValue" };

        public QIParamValue()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public long ParamIC
        {
            get { return GetPropertyWithNoCheck<long>("ParamIC"); }
            set { SetPropertyWithNoCheck("ParamIC", value); }
        }
        public int ParamU
        {
            get { return GetPropertyWithNoCheck<int>("ParamU"); }
            set { SetPropertyWithNoCheck("ParamU", value); }
        }
        public string ParamValue
        {
            get { return GetPropertyWithNoCheck<string>("ParamValue"); }
            set { SetPropertyWithNoCheck("ParamValue", value); }
        }

        public override object Clone()
        {
            QIParamValue entity = new QIParamValue();
            CloneTo(entity);
            return entity;
        }
    }
}
