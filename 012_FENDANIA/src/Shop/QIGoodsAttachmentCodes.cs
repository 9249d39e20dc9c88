using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Kód kombinace rozlišovacích atributů přiřazený příloze zboží.
    /// </summary>
    public class QIGoodsAttachmentCodes : QIEntityBase<QIGoodsAttachmentCodes>, IQIGoodsAttachmentCodes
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

        public override object Clone()
        {
            QIGoodsAttachmentCodes entity = new QIGoodsAttachmentCodes();
            CloneTo(entity);
            return entity;
        }
    }
}
