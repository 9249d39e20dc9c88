using System;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Cena zboží pro kategorii obchodních partnerů (dealerů), případně pro množstevní rozsah.
    /// </summary>
    public class QIGoodsDealerPrice : GoodsOrganizationPrice, IQIGoodsDealerPrice
    {
        new public static string[] EntityProperties
        {
            get
            {
                List<string> props = new List<string>(GoodsOrganizationPrice.EntityProperties);
                props.AddRange(new string[] { "GoodsIC", "GoodsU", "PriceType", "DealerCategoryIC", "DealerCategoryU" });
                // The goods reference is the GoodsIC/GoodsU pair.
                props.Remove("GoodsID");
                props.Remove("InternalID");
                return props.ToArray();
            }
        }

        public QIGoodsDealerPrice()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);
        }

        public long GoodsIC { get { return GetPropertyWithNoCheck<long>("GoodsIC"); } }
        public int GoodsU { get { return GetPropertyWithNoCheck<int>("GoodsU"); } }
        public long DealerCategoryIC { get { return GetPropertyWithNoCheck<long>("DealerCategoryIC"); } }
        public int DealerCategoryU { get { return GetPropertyWithNoCheck<int>("DealerCategoryU"); } }

        /// <summary>
        /// The same price row: goods, dealer category, price type and quantity range.
        /// </summary>
        public override bool Equals(IEntity entity)
        {
            QIGoodsDealerPrice other = entity as QIGoodsDealerPrice;
            return other != null && GoodsIC == other.GoodsIC && GoodsU == other.GoodsU &&
                DealerCategoryIC == other.DealerCategoryIC && DealerCategoryU == other.DealerCategoryU &&
                PriceType == other.PriceType && QuantityFrom == other.QuantityFrom && QuantityTo == other.QuantityTo;
        }

        public override object Clone()
        {
            QIGoodsDealerPrice entity = new QIGoodsDealerPrice();
            CloneTo(entity);
            return entity;
        }
    }
}
