using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Skupina položek sady zboží.
    /// </summary>
    public class QIGoodsSetItemGroups : EntityBase, IQIGoodsSetItemGroups
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "GroupName" };

        public QIGoodsSetItemGroups()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public string GroupName
        {
            get { return GetPropertyWithNoCheck<string>("GroupName"); }
            set { SetPropertyWithNoCheck("GroupName", value); }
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
            QIGoodsSetItemGroups other = entity as QIGoodsSetItemGroups;
            if (other == null)
                return false;
            return IC.Equals(other.IC) &&
                U.Equals(other.U);
        }

        public override object Clone()
        {
            QIGoodsSetItemGroups entity = new QIGoodsSetItemGroups();
            CloneTo(entity);
            return entity;
        }
    }
}
