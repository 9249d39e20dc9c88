using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Skupina zboží (kategorie katalogu) s vazbou na nadřazenou skupinu.
    /// </summary>
    public class QIGoodsGroup : QIEntityBase<QIGoodsGroup>, IQIGoodsGroup
    {
        /// <summary>
        /// Persistable properties (the columns of the table); the common QI properties are added
        /// to the property list by the constructor.
        /// </summary>
        public static readonly string[] EntityProperties = { "ParentIC", "ParentU", "GoodsGroupIC", "GoodsGroupU", "GroupKeywords", "GroupShortDescription", "GroupShortName", "GroupShortPath", "Primary", "ParamGroupIC", "ParamGroupU", "IgnoreParentParamGroups", "GroupPicture", "DisplaySubgroups", "DisplayGoods", "GroupCode", "GroupName", "GroupDescription", "Order" };

        public QIGoodsGroup()
        {
            initialize();
        }

        private void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(EntityProperties);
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
        public long GoodsGroupIC
        {
            get { return GetPropertyWithNoCheck<long>("GoodsGroupIC"); }
            set { SetPropertyWithNoCheck("GoodsGroupIC", value); }
        }
        public int GoodsGroupU
        {
            get { return GetPropertyWithNoCheck<int>("GoodsGroupU"); }
            set { SetPropertyWithNoCheck("GoodsGroupU", value); }
        }
        public string GroupKeywords
        {
            get { return GetPropertyWithNoCheck<string>("GroupKeywords"); }
            set { SetPropertyWithNoCheck("GroupKeywords", value); }
        }
        public string GroupShortDescription
        {
            get { return GetPropertyWithNoCheck<string>("GroupShortDescription"); }
            set { SetPropertyWithNoCheck("GroupShortDescription", value); }
        }
        public string GroupShortName
        {
            get { return GetPropertyWithNoCheck<string>("GroupShortName"); }
            set { SetPropertyWithNoCheck("GroupShortName", value); }
        }
        public string GroupShortPath
        {
            get { return GetPropertyWithNoCheck<string>("GroupShortPath"); }
            set { SetPropertyWithNoCheck("GroupShortPath", value); }
        }
        public bool Primary
        {
            get { return GetPropertyWithNoCheck<bool>("Primary"); }
            set { SetPropertyWithNoCheck("Primary", value); }
        }
        public long ParamGroupIC
        {
            get { return GetPropertyWithNoCheck<long>("ParamGroupIC"); }
            set { SetPropertyWithNoCheck("ParamGroupIC", value); }
        }
        public int ParamGroupU
        {
            get { return GetPropertyWithNoCheck<int>("ParamGroupU"); }
            set { SetPropertyWithNoCheck("ParamGroupU", value); }
        }
        public bool IgnoreParentParamGroups
        {
            get { return GetPropertyWithNoCheck<bool>("IgnoreParentParamGroups"); }
            set { SetPropertyWithNoCheck("IgnoreParentParamGroups", value); }
        }
        public byte[] GroupPicture
        {
            get { return GetPropertyWithNoCheck<byte[]>("GroupPicture"); }
            set { SetPropertyWithNoCheck("GroupPicture", value); }
        }
        public bool DisplaySubgroups
        {
            get { return GetPropertyWithNoCheck<bool>("DisplaySubgroups"); }
            set { SetPropertyWithNoCheck("DisplaySubgroups", value); }
        }
        public int DisplayGoods
        {
            get { return GetPropertyWithNoCheck<int>("DisplayGoods"); }
            set { SetPropertyWithNoCheck("DisplayGoods", value); }
        }
        public string GroupCode
        {
            get { return GetPropertyWithNoCheck<string>("GroupCode"); }
            set { SetPropertyWithNoCheck("GroupCode", value); }
        }
        public string GroupName
        {
            get { return GetPropertyWithNoCheck<string>("GroupName"); }
            set { SetPropertyWithNoCheck("GroupName", value); }
        }
        public string GroupDescription
        {
            get { return GetPropertyWithNoCheck<string>("GroupDescription"); }
            set { SetPropertyWithNoCheck("GroupDescription", value); }
        }
        public int Order
        {
            get { return GetPropertyWithNoCheck<int>("Order"); }
            set { SetPropertyWithNoCheck("Order", value); }
        }
        public bool IsActive
        {
            get { return GetPropertyWithNoCheck<bool>("IsActive"); }
            set { SetPropertyWithNoCheck("IsActive", value); }
        }
        public bool IsInPath
        {
            get { return GetPropertyWithNoCheck<bool>("IsInPath"); }
            set { SetPropertyWithNoCheck("IsInPath", value); }
        }
        public int NodeType
        {
            get { return GetPropertyWithNoCheck<int>("NodeType"); }
            set { SetPropertyWithNoCheck("NodeType", value); }
        }
        public int Level
        {
            get { return GetPropertyWithNoCheck<int>("Level"); }
            set { SetPropertyWithNoCheck("Level", value); }
        }
        /// <summary>
        /// Klíčová slova skupiny oddělená čárkou nebo středníkem; null, když skupina žádná nemá.
        /// </summary>
        public string[] GroupKeywordsList
        {
            get
            {
                string keywords = GroupKeywords;
                if (string.IsNullOrEmpty(keywords))
                    return null;
                return keywords.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Skupina bez nadřazené skupiny.
        /// </summary>
        public bool IsRoot
        {
            get { return ParentIC == 0 && ParentU == 0; }
        }

        /// <summary>
        /// Identifikátor nadřazené skupiny; null u kořenové skupiny.
        /// </summary>
        public object GroupParentID
        {
            get { return IsRoot ? null : new QIObjectID(ParentIC, ParentU); }
        }

        public bool Equals(IQIGoodsGroup goodsGroup)
        {
            return goodsGroup != null && Equals(goodsGroup.IC, goodsGroup.U);
        }

        public override object Clone()
        {
            QIGoodsGroup entity = new QIGoodsGroup();
            CloneTo(entity);
            return entity;
        }
    }
}
