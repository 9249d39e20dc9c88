using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Skupina položek sady zboží.
    /// </summary>
    public class QIGoodsSetItemGroups : QIEntityBase<QIGoodsSetItemGroups>, IQIGoodsSetItemGroups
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

        public override object Clone()
        {
            QIGoodsSetItemGroups entity = new QIGoodsSetItemGroups();
            CloneTo(entity);
            return entity;
        }
    }
}
