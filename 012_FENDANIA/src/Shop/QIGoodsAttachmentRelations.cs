using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Vazba přílohy na zboží.
    /// </summary>
    public class QIGoodsAttachmentRelations : EntityBase, IQIGoodsAttachmentRelations
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "AttachmentIC", "AttachmentU", "GoodsIC", "GoodsU" };

        public QIGoodsAttachmentRelations()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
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

        /// <summary>
        /// Equal when the key (GoodsIC, GoodsU, AttachmentIC, AttachmentU) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIGoodsAttachmentRelations other = entity as QIGoodsAttachmentRelations;
            if (other == null)
                return false;
            return GoodsIC.Equals(other.GoodsIC) &&
                GoodsU.Equals(other.GoodsU) &&
                AttachmentIC.Equals(other.AttachmentIC) &&
                AttachmentU.Equals(other.AttachmentU);
        }

        public override object Clone()
        {
            QIGoodsAttachmentRelations entity = new QIGoodsAttachmentRelations();
            CloneTo(entity);
            return entity;
        }
    }
}
