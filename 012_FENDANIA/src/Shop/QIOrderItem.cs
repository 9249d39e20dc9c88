using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Položka objednávky QI: zboží podle IC a U, množství v měrné jednotce, cenový typ a ceny,
    /// sazba DPH, poznámka, typ položky (zboží, doprava, platba), nadřazená položka sady a pořadí
    /// v sadě, hodnoty rozlišovacích atributů (varianta).
    /// </summary>
    public class QIOrderItem : EntityBase, IQIOrderItem
    {
        public static readonly string[] EntityProperties = { "InternalID", "OrderInternalID", "ParentInternalID", "SetItemOrder",
            "GoodsIC", "GoodsU", "GoodsType", "Quantity", "MeasurementUnitIC", "MeasurementUnitU", "PriceType",
            "PriceExclVAT", "PriceInclVAT", "VATPct", "ItemNote" };

        private IGoods _goods;
        private IList<IQIGoodsDistingAttrValue> _distingAttrValues;

        public QIOrderItem()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public object OrderInternalID { get { return GetPropertyWithNoCheck("OrderInternalID"); } }
        public object ParentInternalID { get { return GetPropertyWithNoCheck("ParentInternalID"); } }
        public int SetItemOrder { get { return GetPropertyWithNoCheck<int>("SetItemOrder"); } }
        public long GoodsIC { get { return GetPropertyWithNoCheck<long>("GoodsIC"); } }
        public int GoodsU { get { return GetPropertyWithNoCheck<int>("GoodsU"); } }
        public int GoodsType { get { return GetPropertyWithNoCheck<int>("GoodsType"); } }
        public decimal Quantity { get { return GetPropertyWithNoCheck<decimal>("Quantity"); } }
        public long MeasurementUnitIC { get { return GetPropertyWithNoCheck<long>("MeasurementUnitIC"); } }
        public int MeasurementUnitU { get { return GetPropertyWithNoCheck<int>("MeasurementUnitU"); } }
        public int PriceType { get { return GetPropertyWithNoCheck<int>("PriceType"); } }
        public decimal PriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("PriceExclVAT"); } }
        public decimal PriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("PriceInclVAT"); } }
        public decimal VATPct { get { return GetPropertyWithNoCheck<decimal>("VATPct"); } }
        public string ItemNote { get { return GetPropertyWithNoCheck<string>("ItemNote"); } }

        /// <summary>
        /// Zboží položky jako identifikátor "IC,U".
        /// </summary>
        public object GoodsID
        {
            get { return GoodsIC == 0 && GoodsU == 0 ? null : new QIObjectID(GoodsIC, GoodsU); }
        }

        /// <summary>
        /// Měrná jednotka jako identifikátor "IC,U"; null bez jednotky.
        /// </summary>
        public object MeasurementUnitId
        {
            get { return MeasurementUnitIC == 0 && MeasurementUnitU == 0 ? null : new QIObjectID(MeasurementUnitIC, MeasurementUnitU); }
        }

        /// <summary>
        /// Zboží položky, načtené podle IC a U při prvním čtení.
        /// </summary>
        public IGoods Goods
        {
            get
            {
                if (_goods == null && GoodsIC > 0)
                    _goods = PortalController.Entity.GetEntityByICU<IGoods>(GoodsIC, GoodsU);
                return _goods;
            }
        }

        public IList<IQIGoodsDistingAttrValue> DistingAttrValues
        {
            get { return _distingAttrValues; }
            set { _distingAttrValues = value; }
        }

        public override bool Equals(IEntity entity)
        {
            return entity is IQIOrderItem && InternalIDEquals(entity);
        }

        public override object Clone()
        {
            QIOrderItem item = new QIOrderItem();
            CloneTo(item);
            item._goods = _goods;
            item._distingAttrValues = _distingAttrValues;
            return item;
        }
    }
}
