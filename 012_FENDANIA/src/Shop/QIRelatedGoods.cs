using System;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Goods related to a goods item (its accessory, recommended goods, goods bought with it): one row
    /// of qi_RelatedGoods. The goods of both ends are read when first asked for.
    /// </summary>
    public class QIRelatedGoods : EntityBase, IQIRelatedGoods
    {
        /// <summary>
        /// Persistable properties (the columns of the table).
        /// </summary>
        public static readonly string[] EntityProperties = { "GoodsIC", "GoodsU", "RelatedGoodsIC", "RelatedGoodsU", "RelationType" };

        private IGoods _goods;
        private IGoods _relatedGoods;

        public QIRelatedGoods()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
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
        public long RelatedGoodsIC
        {
            get { return GetPropertyWithNoCheck<long>("RelatedGoodsIC"); }
            set { SetPropertyWithNoCheck("RelatedGoodsIC", value); }
        }
        public int RelatedGoodsU
        {
            get { return GetPropertyWithNoCheck<int>("RelatedGoodsU"); }
            set { SetPropertyWithNoCheck("RelatedGoodsU", value); }
        }
        public RelatedGoodsType RelationType
        {
            get { return (RelatedGoodsType)GetPropertyWithNoCheck<int>("RelationType"); }
            set { SetPropertyWithNoCheck("RelationType", (int)value); }
        }

        public IGoods Goods
        {
            get { return _goods ?? (_goods = PortalController.Entity.GetEntityByICU<IGoods>(GoodsIC, GoodsU)); }
        }
        public IGoods RelatedGoods
        {
            get { return _relatedGoods ?? (_relatedGoods = PortalController.Entity.GetEntityByICU<IGoods>(RelatedGoodsIC, RelatedGoodsU)); }
        }

        /// <summary>
        /// Equal when the key (both goods and the kind of relation) is.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIRelatedGoods other = entity as QIRelatedGoods;
            if (other == null)
                return false;
            return GoodsIC.Equals(other.GoodsIC) && GoodsU.Equals(other.GoodsU) &&
                RelatedGoodsIC.Equals(other.RelatedGoodsIC) && RelatedGoodsU.Equals(other.RelatedGoodsU) &&
                RelationType == other.RelationType;
        }

        public override object Clone()
        {
            QIRelatedGoods entity = new QIRelatedGoods();
            CloneTo(entity);
            return entity;
        }
    }
}
