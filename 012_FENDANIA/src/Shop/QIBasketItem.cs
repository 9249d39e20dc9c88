/*
 * Represents a shopping basket line that identifies its goods by an IC/U pair instead of a single
 * goods ID, and that can belong to a goods set through a parent internal ID and an order within
 * the set. The constructors fill the inherited _values store and mark those fields as modified.
 * initialize sets which property names the item exposes and which it persists, and it leaves the
 * three price fields out of persistence. Reading PriceExclVAT or PriceInclVAT goes through
 * GetPropertyWithNoCheck, which for goods of type 3 computes the price from this line's child
 * items in the basket, while the NoCalc names still return the stored numbers. Goods are loaded by
 * IC/U on first use and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FENDANIA.Portal;


namespace FENDANIA.Shop
{
    /// <summary>
    /// Položka víceprodukového nákupního košíku
    /// </summary>
    public class QIBasketItem : BasketItem, IQIBasketItem
    {
        /// <summary>
        /// Cache for the static EntityProperties list, shared by all instances.
        /// </summary>
        private static string[] _entityProperties;

        /// <summary>
        /// Vlastnosti FENDANIA rozšíření entity key/value
        /// </summary>
        public new static string[] EntityProperties
        {
            get
            {
                // Built only on the first read; later reads return the same array.
                if (_entityProperties == null)
                {
                    // Starts from the base item's property names and replaces the single GoodsID
                    // and UserID keys with IC/U pairs for goods and login, then adds the creation
                    // date and set order.
                    var eps = new List<string>(BasketItem.EntityProperties);
                    eps.Remove("GoodsID");
                    eps.Remove("UserID");
                    eps.AddRange(new string[]
                        {
                            "GoodsIC", "GoodsU",
                            "LoginIC", "LoginU",
                            "CreationDate", 
                            "SetItemOrder"
                        });
                    _entityProperties = eps.ToArray();
                }
                return _entityProperties;
            }
        }


        /// <summary>
        /// Fixed identifier returned by ObjectUID, the same for every instance.
        /// </summary>
        readonly Guid _objectUID = new Guid("{752F64EB-D8A6-4cd5-A460-BA49F77A3061}");

        /// <summary>
        /// Set only by the goods constructor or the DistingAttrValues setter, and null otherwise;
        /// it is not one of the entity properties.
        /// </summary>
        IList<IQIGoodsDistingAttrValue> _distingAttrValues = null;
        /// <summary>
        /// Filled by initialize, which every constructor reaches, so persistablePropertyNames
        /// always has a value after construction.
        /// </summary>
        string[] _persistableProps = null;        
        
        /// <summary>
        /// Konstruktor
        /// </summary>
        public QIBasketItem()
        {
            initialize();
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="goods">Zboží položky košíku</param>
        /// <param name="quantity">Množství položky košíku v kartézském vyjádření</param>
        /// <param name="price">Cena za položky košíku zboží bez DPH</param>
        /// <param name="priceInclVAT">Cena za položky košíku zboží s DPH</param>
        /// <param name="VATPct">Procenta DPH zboží</param>
        /// <param name="itemNote">Poznámka k položce košíku</param>
        /// <param name="distingAttrValues">Hodnoty identitních atributů zboží</param>
        public QIBasketItem(IQIGoods goods, decimal quantity, decimal price, decimal priceInclVAT, decimal VATPct, string itemNote, IList<IQIGoodsDistingAttrValue> distingAttrValues)
            : this(goods.IC, goods.U, quantity, price, priceInclVAT, VATPct, itemNote, goods.GoodsSetBasketParentInternalID, goods.GoodsSetOrder)
        {
            // The attribute values and the goods object are kept only in memory; caching the goods
            // spares the Goods getter a lookup by IC/U.
            _distingAttrValues = distingAttrValues;
            cachedGoods = goods;
        } 

        /// <summary>
        /// konstruktor
        /// </summary>
        /// <param name="goodsIC">Zboží položky košíku</param>
        /// <param name="goodsU">Zboží položky košíku</param>
        /// <param name="quantity">Množství položky košíku v kartézském vyjádření</param>
        /// <param name="price">Cena za položky košíku zboží bez DPH</param>
        /// <param name="priceInclVAT">Cena za položky košíku zboží s DPH</param>
        /// <param name="VATPct">Procenta DPH zboží</param>
        /// <param name="itemNote">Poznámka k položce košíku</param>
        public QIBasketItem(long goodsIC, int goodsU, decimal quantity, decimal price, decimal priceInclVAT, decimal VATPct, string itemNote)
            : this(goodsIC, goodsU, quantity, price, priceInclVAT, VATPct, itemNote, null, -1)
        {
        }

        /// <summary>
        /// konstruktor položky bez poznámky (poplatek za dopravu nebo platbu)
        /// </summary>
        public QIBasketItem(long goodsIC, int goodsU, decimal quantity, decimal price, decimal priceInclVAT, decimal VATPct)
            : this(goodsIC, goodsU, quantity, price, priceInclVAT, VATPct, null)
        {
        }

        /// <summary>
        /// konstruktor
        /// </summary>
        public QIBasketItem(long goodsIC, int goodsU, decimal quantity, decimal price, decimal priceInclVAT, decimal VATPct, string itemNote, object parentInternalID, int setItemOrder)
        {
            // initialize sets the property list and persistable names before any value is stored.
            initialize();
            _values.Add("GoodsIC", goodsIC);
            _values.Add("GoodsU", goodsU);
            _values.Add("Quantity", quantity);
            _values.Add("PriceExclVAT", price);
            _values.Add("PriceInclVAT", priceInclVAT);
            _values.Add("VATPct", VATPct);
            _values.Add("ItemNote", itemNote);
            // A null parent or Guid.Empty means the item is not in a set, so no ParentInternalID
            // is stored; a parent ID that is not a Guid is stored as given.
            if ((parentInternalID != null) && !((parentInternalID is Guid) && ((Guid)parentInternalID)== Guid.Empty))
                _values.Add("ParentInternalID", parentInternalID);

            // The shorter constructors pass -1, so SetItemOrder is stored only when the order is 0
            // or more.
            if (setItemOrder >= 0)
                _values.Add("SetItemOrder", setItemOrder);

            // All nine names are marked modified, including ParentInternalID and SetItemOrder when
            // those two were not stored.
            AddModifiedProperties(new string[]
            {
                "GoodsIC", "GoodsU", 
                "Quantity",
                "PriceExclVAT", "PriceInclVAT", 
                "VATPct",
                "ItemNote",
                "ParentInternalID",
                "SetItemOrder"
            });
        }       
        
        /// <summary>
        /// Resets the property list to EntityProperties. It then builds the persisted names from
        /// that list without the two prices and the VAT rate, so those three stay in _values but
        /// are left out of persistablePropertyNames.
        /// </summary>
        void initialize()
        {
            propertiesList.Clear();
            propertiesList.AddRange(EntityProperties);

            List<string> ppns = new List<string>(propertiesList);
            ppns.Remove("PriceExclVAT");
            ppns.Remove("PriceInclVAT");
            ppns.Remove("VATPct");
            _persistableProps = ppns.ToArray();
        }

        /// <summary>
        /// Názvy ukládaných vlastností
        /// </summary>
        protected override string[] persistablePropertyNames
        {
            get
            { 
                return _persistableProps;
            }
        }

        /// <summary>
        /// ID objektu
        /// </summary>
        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }
       
        /// <summary>
        /// Maticové číslo objektu položky košíku
        /// </summary>
        public long GoodsIC
        {
            get { return GetPropertyWithNoCheck<long>("GoodsIC"); }
        }

        /// <summary>
        /// Aktuální verze objektu
        /// </summary>
        public int GoodsU
        {
            get { return GetPropertyWithNoCheck<int>("GoodsU"); }
        }

        /// <summary>
        /// Zboží položky košíku
        /// </summary>
        public override IGoods Goods
        {
            get
            {
                // Loaded by the IC/U pair on first use. If the loaded entity is not an IQIGoods,
                // the cast yields null and the lookup runs again on the next read.
                if (cachedGoods == null)
                    cachedGoods = PortalController.Entity.GetEntityByICU<IGoods>(GoodsIC, GoodsU) as IQIGoods;
                return cachedGoods;
            }
            set
            {
                // The new goods are cached only when they match this item's IC/U pair; otherwise
                // the cache stays unchanged.
                var qiGoods = value as IQIGoods;
                if (qiGoods.Equals(GoodsIC, GoodsU))
                    cachedGoods = value as IQIGoods;
            }
        }

        /// <summary>
        /// Hodnoty identitních atributů zboží
        /// </summary>
        public IList<IQIGoodsDistingAttrValue> DistingAttrValues
        {
            // Plain accessor; assigning here does not mark any property as modified.
            get { return _distingAttrValues; }
            set { _distingAttrValues = value; }
        }    

        /// <summary>
        /// maticové číslo entity login, pokud je entita vytvářena tímto loginem
        /// </summary>
        public long LoginIC
        {
            get { return GetPropertyWithNoCheck<long>("LoginIC"); }
        }

        /// <summary>
        /// číslo verze přihlašovací entity v době, pokud je entita vytvářena tímto loginem
        /// </summary>
        public int LoginU
        {
            get { return GetPropertyWithNoCheck<int>("LoginU"); }
        }

        /// <summary>
        /// pořadí položky v sadě
        /// </summary>
        public int SetItemOrder
        {
            // Items built through the shorter constructors have no value stored under this name,
            // because -1 is not stored.
            get { return GetPropertyWithNoCheck<int>("SetItemOrder"); }
        }

        /// <summary>
        /// Names are compared case-insensitively. The NoCalc names return the raw stored prices,
        /// the plain price names go through getPrice, and any other name goes to the base lookup.
        /// </summary>
        protected override object GetPropertyWithNoCheck(string propertyName)
        {
            if ("NoCalcPriceExclVAT".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                return base.GetPropertyWithNoCheck("PriceExclVAT");
            else if ("NoCalcPriceInclVAT".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                return base.GetPropertyWithNoCheck("PriceInclVAT");
            else if ("PriceExclVAT".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase)) 
                return getPrice(propertyName, true);
            else if ("PriceInclVAT".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                return getPrice(propertyName, false);            
            else
                return base.GetPropertyWithNoCheck(propertyName);
        }

        /// <summary>
        /// For ordinary goods, returns the stored price. For goods of type 3, which get a set
        /// controller, it sums the prices of the basket items whose ParentInternalID equals this
        /// item's InternalID, each weighted by its quantity per unit of this item.
        /// </summary>
        private object getPrice(string propertyName, bool exclVAT)
        {
            var qiGoods = Goods as IQIGoods;
            if (qiGoods == null || qiGoods.GoodsType != 3)
            {
                return (decimal)base.GetPropertyWithNoCheck(propertyName);
            }
            else
            {
                // An item without an InternalID finds no children, so its set price is 0.
                decimal price = 0;
                decimal setPrice = 0;

                var setController = ShopController.Goods.GetGoodsSetController(qiGoods);

                if (InternalID != null)
                {
                    // The children are looked up in the current basket through ShopController;
                    // they are not held on this item.
                    var setItemsInBasket = 
                        ShopController.Basket.GetBasket().Items
                       .Where(x => InternalID.Equals(x.ParentInternalID))
                       .ToArray();
                    for (int i = 0; i < setItemsInBasket.Length; i++)
                    {
                        decimal? pct = null;
                        var item = setItemsInBasket[i] as IQIBasketItem;
                        // In a fixed-price set, only fixed-price children count and the others are
                        // skipped. A fixed-price child whose price is still 0 receives this item's
                        // stored prices, so reading the price also writes to child items.
                        if (setController.IsFixedPriceSet)
                        {
                            if (setController.IsFixedPriceItem(item.GoodsIC, item.GoodsU))
                            {
                                if (item.PriceExclVAT == 0)
                                {
                                    item.PriceExclVAT = (decimal)base.GetPropertyWithNoCheck("PriceExclVAT");
                                    item.PriceInclVAT = (decimal)base.GetPropertyWithNoCheck("PriceInclVAT");
                                }
                            }
                            else
                                continue;
                        }
                        else
                            pct = setController.GetSetItemPriceAsPct(item.GoodsIC, item.GoodsU, item.SetItemOrder);


                        // In a non-fixed set, the controller may give a child a percentage, which
                        // is summed apart from the prices. For example, a child priced 100 with
                        // quantity 2 under a parent with quantity 1 adds 200.
                        if (pct.HasValue)
                            setPrice += pct.Value;
                        else
                            price += (exclVAT ? item.PriceExclVAT : item.PriceInclVAT) * (item.Quantity / Quantity);
                    }

                    // The summed percentages scale the total. With 200 and one child at -10
                    // percent, the price becomes (-10 / 100 + 1) × 200 = 180. If every child has a
                    // percentage, price stays 0 and so does the result.
                    if (setPrice != 0)
                        price = (setPrice / 100M + 1M) * price; // cena je v procentech, proto dělíme 100

                }

                return price;
            }
        }      

        #region ICloneable Members

        /// <summary>
        /// The parameterless constructor runs initialize, and CloneTo then copies the state into
        /// the new item.
        /// </summary>
        public override object Clone()
        {
            QIBasketItem item = new QIBasketItem();
            CloneTo(item);
            return item;
        }

        #endregion
    }
}
