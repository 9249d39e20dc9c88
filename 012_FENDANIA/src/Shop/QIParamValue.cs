using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Hodnota parametru z číselníku hodnot.
    /// </summary>
    public class QIParamValue : EntityBase, IQIParamValue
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
        public DateTime LastUpdate
        {
            get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
            set { SetPropertyWithNoCheck("LastUpdate", value); }
        }
        public long IC
        {
            get { return GetPropertyWithNoCheck<long>("IC"); }
            set { SetPropertyWithNoCheck("IC", value); }
        }
        public int U
        {
            get { return GetPropertyWithNoCheck<int>("U"); }
            set { SetPropertyWithNoCheck("U", value); }
        }

        /// <summary>
        /// Compares by the IC and U pair alone.
        /// </summary>
        public bool Equals(long ic, int u)
        {
            return IC == ic && U == u;
        }

        /// <summary>
        /// Equal when the key (IC, U) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIParamValue other = entity as QIParamValue;
            if (other == null)
                return false;
            return IC.Equals(other.IC) &&
                U.Equals(other.U);
        }

        public override object Clone()
        {
            QIParamValue entity = new QIParamValue();
            CloneTo(entity);
            return entity;
        }
    }
}
