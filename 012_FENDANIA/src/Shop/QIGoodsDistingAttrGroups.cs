using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Skupina rozlišovacích atributů zboží (varianty).
    /// </summary>
    public class QIGoodsDistingAttrGroups : QIEntityBase<QIGoodsDistingAttrGroups>, IQIGoodsDistingAttrGroups
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "DistingAttrGroupIC", "DistingAttrGroupU", "AttributeIC", "AttributeU", "Name", "InputValueType", "ParentIC", "ParentU", "DefaultValueIC", "DefaultValueU", "Hidden", "AffectsSetPicture" };

        public QIGoodsDistingAttrGroups()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
        }

        public long DistingAttrGroupIC
        {
            get { return GetPropertyWithNoCheck<long>("DistingAttrGroupIC"); }
            set { SetPropertyWithNoCheck("DistingAttrGroupIC", value); }
        }
        public int DistingAttrGroupU
        {
            get { return GetPropertyWithNoCheck<int>("DistingAttrGroupU"); }
            set { SetPropertyWithNoCheck("DistingAttrGroupU", value); }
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
        public string Name
        {
            get { return GetPropertyWithNoCheck<string>("Name"); }
            set { SetPropertyWithNoCheck("Name", value); }
        }
        public int InputValueType
        {
            get { return GetPropertyWithNoCheck<int>("InputValueType"); }
            set { SetPropertyWithNoCheck("InputValueType", value); }
        }
        public long ParentIC
        {
            get { return GetPropertyWithNoCheck<long>("ParentIC"); }
            set { SetPropertyWithNoCheck("ParentIC", value); }
        }
        public int ParentU
        {
            get { return GetPropertyWithNoCheck<int>("ParentU"); }
            set { SetPropertyWithNoCheck("ParentU", value); }
        }
        public long DefaultValueIC
        {
            get { return GetPropertyWithNoCheck<long>("DefaultValueIC"); }
            set { SetPropertyWithNoCheck("DefaultValueIC", value); }
        }
        public int DefaultValueU
        {
            get { return GetPropertyWithNoCheck<int>("DefaultValueU"); }
            set { SetPropertyWithNoCheck("DefaultValueU", value); }
        }
        public bool Hidden
        {
            get { return GetPropertyWithNoCheck<bool>("Hidden"); }
            set { SetPropertyWithNoCheck("Hidden", value); }
        }
        public bool AffectsSetPicture
        {
            get { return GetPropertyWithNoCheck<bool>("AffectsSetPicture"); }
            set { SetPropertyWithNoCheck("AffectsSetPicture", value); }
        }

        public override object Clone()
        {
            QIGoodsDistingAttrGroups entity = new QIGoodsDistingAttrGroups();
            CloneTo(entity);
            return entity;
        }
    }
}
