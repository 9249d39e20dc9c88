using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Kód kombinace rozlišovacích atributů přiřazený příloze zboží.
    /// </summary>
    public class QIGoodsAttachmentCodes : EntityBase, IQIGoodsAttachmentCodes
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "AttachmentIC", "AttachmentU", "CombinationCode" };

        public QIGoodsAttachmentCodes()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public long AttachmentIC
        {
            get { return GetPropertyWithNoCheck<long>("AttachmentIC"); }
            set { SetPropertyWithNoCheck("AttachmentIC", value); }
        }
        public int AttachmentU
        {
            get { return GetPropertyWithNoCheck<int>("AttachmentU"); }
            set { SetPropertyWithNoCheck("AttachmentU", value); }
        }
        public string CombinationCode
        {
            get { return GetPropertyWithNoCheck<string>("CombinationCode"); }
            set { SetPropertyWithNoCheck("CombinationCode", value); }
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
            QIGoodsAttachmentCodes other = entity as QIGoodsAttachmentCodes;
            if (other == null)
                return false;
            return IC.Equals(other.IC) &&
                U.Equals(other.U);
        }

        public override object Clone()
        {
            QIGoodsAttachmentCodes entity = new QIGoodsAttachmentCodes();
            CloneTo(entity);
            return entity;
        }
    }
}
