using System;
using System.Collections;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;

namespace FENDANIA.Shop
{
    /// <summary>
	/// Košík rozšiřující základní košík o vlastní vlastnosti
	/// </summary>
    public class QIBasket : Basket, IQIBasket, IDisposable
    {
        #region PropertyDescriptions

        /// <summary>
        /// Names that initialize appends to propertiesList after the base class has filled it. The
        /// array is built on first access, kept in a static field and then shared by every
        /// instance, so a change to the list below reaches all baskets.
        /// </summary>
        public static string[] EntityProperties
        {
            get
            {
                // Only the first access builds the array; later reads return the stored one
                // without rebuilding.
                if (_propCache == null)
                {
                    List<string> props = new List<string>();
                    // Most of these names match IsTicketProperty's prefixes or _orderProps, so
                    // their values are kept on the ticket instead of in the base entity storage.
                    props.AddRange(new[]
                    {
                        "Note",
                        "ExtendedNote",
                        "CustomerOrderNumber",
                        "DeliveryDate",
                        "CustomerName",
                        "CustomerFirstName",
                        "CustomerLastName",
                        "CustomerOrganizationName",
                        "CustomerEmail",
                        "CustomerPhone",
                        "CustomerRegNumber",
                        "CustomerVATNumber",
                        "CustomerStreet",
                        "CustomerCity",
                        "CustomerZIPCode",
                        "CustomerCountry",
                        "RecipientName",
                        "RecipientStreet",
                        "RecipientCity",
                        "RecipientZIPCode",
                        "RecipientCountry",
                        "ShipmentMethodIC",
                        "ShipmentMethodU",
                        "ShipmentMethodName",
                        "PaymentMethodIC",
                        "PaymentMethodU",
                        "PaymentMethodName",
                        "TransportLocationIC",
                        "TransportLocationU",
                        "TermsConditions",
                        "CustomData"
                    });

                    // if this is only a prefill - do not show
                    props.Remove("InternalID");
                    // but avoid copy to has table in EntityHelper
                    props.Remove("SupplierID");
                    props.Remove("SupplierPrice");
                    props.Remove("MeasurementUnitId");

                    // The array, not the list, is cached, so callers get a fixed-size snapshot of
                    // the names.
                    _propCache = props.ToArray();
                }

                return _propCache;
            }
        }

        /// <summary>
        /// Backing store for EntityProperties; null until the getter runs the first time.
        /// </summary>
        private static string[] _propCache;

        #endregion

        #region Fields

        /// <summary>
        /// Fixed identifier returned by ObjectUID for serialization; it is the same for every
        /// instance.
        /// </summary>
        private readonly Guid objectUID = new Guid("{34DADAF8-FE64-4b22-A0ED-79434812C3B6}");
        /// <summary>
        /// Returned by ObjectMajorVersion; nothing in this class changes it after construction.
        /// </summary>
        private ushort _objectMajorVersion = 1;
        private ushort _objectMinorVersion = 0;
        /// <summary>
        /// Login IC given to the (long, int) constructor; zero means the basket was not built for a
        /// specific user. initializeServices uses it to load the user, and addItem copies it into
        /// LoginIC of new items.
        /// </summary>
        private long _userIC = 0;
        /// <summary>
        /// Login U paired with _userIC; it is read only when _userIC is nonzero.
        /// </summary>
        private int _userU = 0;

        /// <summary>
        /// Set only while ClearCustomDataItems runs, so its own write of a null CustomData does not
        /// call ClearCustomDataItems again through SetPropertyWithNoCheck.
        /// </summary>
        private bool _clearing = false;

        /// <summary>
        /// Custom data items loaded by getCustomDataItems; null until something loads or creates
        /// them, then reused for the life of the basket.
        /// </summary>
        private IDictionary<string, string> _customDataItems;

        /// <summary>
        /// Property names that IsTicketProperty treats as ticket properties even though they match
        /// none of its prefixes.
        /// </summary>
        private string[] _orderProps = new[] {"Note", "ExtendedNote", "DeliveryDate"};

        #endregion

        #region Constructors

        /// <summary>
        /// Only this constructor registers syncFinished; the other two call base constructors
        /// directly and leave the event unsubscribed. Clone also goes through here, so each clone
        /// registers its own handler, which Dispose or the finalizer removes.
        /// </summary>
        public QIBasket()
        {
            if (PortalController.Events != null)
                PortalController.Events.AddHandler<ISyncStatusChangedEvent>(syncFinished);
        }

        /// <summary>
        /// Clearing before base.initialize makes the resulting list the same however often
        /// initialize runs: whatever the base adds, followed by EntityProperties once.
        /// </summary>
        protected override void initialize()
        {
            propertiesList.Clear();
            base.initialize();
            propertiesList.AddRange(EntityProperties);
        }

        /// <summary>
        /// Key under which SetTicketInfo keeps a Hashtable of basket properties in ticket.Items;
        /// clear removes that whole entry.
        /// </summary>
        private const string _basketTicketPropsName = "System.BasketProps";

        /// <summary>
        /// Drops the volume discount cached by getVolumeDiscountPct when the "Discounts" sync
        /// finishes with method type "2" or "4", so the next VolumeDiscountPct read queries the
        /// discount table again. Other syncs, statuses and method types leave the cache alone.
        /// </summary>
        private void syncFinished(ISyncStatusChangedEvent eventArgs)
        {
            if (eventArgs.ProcessStatus == ProcessStatus.Finished && "Discounts".Equals(eventArgs.SyncName) &&
                ("2".Equals(eventArgs.SyncMethodType) || "4".Equals(eventArgs.SyncMethodType)))
            {
                HttpCallContext.Current.Items.Remove("System.VolumeDiscountCache");
            }
        }

        /// <summary>
        /// Konstruktor, který inicializuje nový košík pro daného uživatele
        /// </summary>
        public QIBasket(long userIC, int userU)
            : base(false)
        {
            // The user fields are set before initialize() runs, so any override reached from it,
            // such as initializeServices or addItem, already sees them.
            _userIC = userIC;
            _userU = userU;

            initialize();
        }

        /// <summary>
        /// The flag goes straight to the base constructor; _userIC stays zero and no sync handler
        /// is registered.
        /// </summary>
        public QIBasket(bool doInit)
            : base(doInit) { }

        #endregion

        /// <summary>
        /// Lets the base set up its services, then, only if no user was set before and the basket
        /// was built for a login IC/U, loads that user as an IUser entity. A user already present
        /// is kept even when _userIC is set.
        /// </summary>
        protected override void initializeServices()
        {
            IUser originalUser = user;
            base.initializeServices();
            if (originalUser == null && _userIC != 0)
            {
                Condition cond = PortalUtils.AddICUCondition(_userIC, _userU);
                user = EntityHelper.GetEntity<IUser>(cond);
            }
        }

        #region Initialize

        /// <summary>
        /// Services are set up first because the user, ticket and basketItemFactory read below come
        /// from them.
        /// </summary>
        protected override void initializeItems()
        {
            initializeServices();

            //když košík nechci načítat
            string ignoreBasket = HttpCallContext.Current.Items["System.IgnoreBasket"] as string;
            // Any non-empty "System.IgnoreBasket" value in the current call context stops loading,
            // leaving itemsList as it was.
            if (!string.IsNullOrEmpty(ignoreBasket))
                return;

            // Users that are not IQIEntity take the base loading path; for the rest, items are
            // read through basketItemFactory, and nothing loads when that factory is null.
            if (!(user is IQIEntity))
            {
                base.initializeItems();
            }
            else if (basketItemFactory != null)
            {
                // Items are selected by the user's LoginIC and LoginU; an anonymous user with a
                // ticket is further limited to rows whose SessionID equals the ticket id.
                Condition cond = PortalUtils.AddICUCondition("LoginIC", "LoginU", user as IQIEntity);
                if (user.IsAnonymous && ticket != null)
                    cond = cond.And("SessionID", ticket.Id, ComparsionOperator.Equals);

                // Sort order comes from the "Basket"/"OrderBy" configuration value, with
                // "CreationDate DESC" when none is set.
                var orderBy = PortalController.Configuration.GetConfigurationValue("Basket", "OrderBy",
                    "CreationDate DESC");

                // int.MaxValue is passed as the row limit; a null result from the factory becomes
                // a null array through the null-conditional call.
                IBasketItem[] items =
                    basketItemFactory.GetEntities<IBasketItem>(cond, orderBy, int.MaxValue)?.ToArray();

                // Loaded items are appended to whatever itemsList already holds; the list is not
                // cleared here.
                if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(items))
                    itemsList.AddRange(items);
            }
        }
        #endregion

        #region Object Persistence

        /// <summary>
		/// Unikátní identifikátor generovaný pro každou serializovatelnou třídu pomocí příkazu Framework SDK uuidgen.exe.
		/// </summary>
		public override Guid ObjectUID
        {
            get
            {
                return objectUID;
            }
        }

        /// <summary>
		/// Hlavní číslo verze serializovatelného objektu používané při čtení.
		/// </summary>
		public override ushort ObjectMajorVersion
        {
            get
            {
                return _objectMajorVersion;
            }
        }

        /// <summary>
        /// Vedlejší číslo verze serializovatelného objektu používané při čtení.
		/// </summary>
		public override ushort ObjectMinorVersion
        {
            get
            {
                return _objectMinorVersion;
            }
        }

        #endregion

        #region IBasket Members

        /// <summary>
        /// The clone comes from the parameterless constructor, so it has no _userIC/_userU of its
        /// own and registers its own sync handler; CloneTo then copies the basket state into it.
        /// </summary>
        public override object Clone()
        {
            QIBasket clone = new QIBasket();
            CloneTo(clone);
            return clone;
        }

        #region Items Methods

        #region Find Basket Item

        /// <summary>
        /// Finds the specified basket item
        /// </summary>
        /// <param name="ic"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        protected virtual IBasketItem findItem(long ic, int u)
        {
            // Convenience form of the search over the basket's own itemsList.
            return findItem(itemsList, ic, u);
        }

        /// <summary>
        /// Finds the specified basket item
        /// </summary>
        /// <param name="itemsList"></param>
        /// <param name="ic"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        protected virtual IBasketItem findItem(List<IBasketItem> itemsList, long ic, int u)
        {
            // Returns the first item in list order whose goods IC and U match, ignoring attribute
            // values and set membership; since addItem inserts new items at index 0, that is the
            // most recently added match. Items that are not IQIGoodsReference are skipped, and
            // null means nothing matched.
            var items = itemsList;
            for (int i = 0; i < items.Count; i++)
            {
                IBasketItem item = items[i];
                if (item is IQIGoodsReference)
                {
                    IQIGoodsReference qiItem = item as IQIGoodsReference;
                    if (qiItem.GoodsIC == ic && qiItem.GoodsU == u)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Decides whether two attribute value lists describe the same variant. Order does not
        /// matter, since each value of addAttrs is searched for anywhere in itemAttrs with Equals.
        /// For example, [Red, XL] and [XL, Red] match, while [Red] and [Red, XL] fail on the count
        /// check.
        /// </summary>
        protected virtual bool TestDistingAttrsMatch(IList<IQIGoodsDistingAttrValue> itemAttrs, IList<IQIGoodsDistingAttrValue> addAttrs)
        {
            // Two null lists count as the same variant, which is the case for goods without
            // distinguishing attributes.
            if (itemAttrs == null && addAttrs == null)
                return true;
            // Null and an empty list do not match: a null list against a zero-length one returns
            // false here because only one of them is null.
            if (itemAttrs == null || addAttrs == null || itemAttrs.Count != addAttrs.Count)
                return false;
            for (int i = 0; i < addAttrs.Count; i++)
            {
                IQIGoodsDistingAttrValue addAttr = addAttrs[i];
                bool found = false;
                for (int j = 0; j < itemAttrs.Count; j++)
                {
                    IQIGoodsDistingAttrValue itemAttr = itemAttrs[j];
                    if (itemAttr.Equals(addAttr))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Used by addItem to find the item a new one should merge into. A match needs the same
        /// goods IC and U, the same SetItemOrder and ParentInternalID, so the same goods in two
        /// different sets stay separate items, and equal attribute values per
        /// TestDistingAttrsMatch. Entries that are not IQIBasketItem are skipped.
        /// </summary>
        protected virtual IBasketItem findItem(List<IBasketItem> itemsList, IQIBasketItem itemToAdd)
        {
            var items = itemsList;
            for (int i = 0; i < items.Count; i++)
            {
                IQIBasketItem item = items[i] as IQIBasketItem;
                if (item != null)
                {
                    if (item.GoodsIC == itemToAdd.GoodsIC && item.GoodsU == itemToAdd.GoodsU &&
                        item.SetItemOrder == itemToAdd.SetItemOrder && item.ParentInternalID == itemToAdd.ParentInternalID)
                    {
                        IList<IQIGoodsDistingAttrValue> itemDistingAttrValues = item.DistingAttrValues;
                        IList<IQIGoodsDistingAttrValue> addDistingAttrValues = itemToAdd.DistingAttrValues;
                        if (TestDistingAttrsMatch(itemDistingAttrValues, addDistingAttrValues))
                            return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Vrací existující položku košíku reprezentující zboží.
        /// </summary>
        /// <param name="itemsList"></param>
        /// <param name="goods"></param>
        /// <returns></returns>
        protected virtual IBasketItem findItem(List<IBasketItem> itemsList, IQIGoods goods)
        {
            // Attribute values are read from the controller's current values only for plain goods;
            // for other goods types the list stays null, so only items without attribute values
            // can match.
            IList<IQIGoodsDistingAttrValue> addDistingAttrValues = null;
            if (goods.GoodsType == (int)GoodsType.Goods)
            {
                var qiGoodsDistingAttrs = ShopController.Goods.GetGoodsDistingAttrs(goods);
                if (qiGoodsDistingAttrs != null)
                    addDistingAttrValues = qiGoodsDistingAttrs.GetAttributesCurrentValues();
            }

            var items = itemsList;
            for (int i = 0; i < items.Count; i++)
            {
                IQIBasketItem item = items[i] as IQIBasketItem;
                if (item != null)
                {
                    if (item.GoodsIC == goods.IC && item.GoodsU == goods.U)
                    {
                        // For goods that belong to a set (GoodsSetIC above zero), only an item
                        // whose InternalID equals the goods' GoodsSetBasketParentInternalID is
                        // accepted; every other item with the same IC and U is skipped.
                        if (goods.GoodsSetIC > 0 && !item.InternalID.Equals(goods.GoodsSetBasketParentInternalID))
                            continue;

                        if (TestDistingAttrsMatch(item.DistingAttrValues, addDistingAttrValues))
                            return item;
                    }
                }
            }

            return null;
        }

        #endregion Find Basket Item

        #region Add Basket Item

        /// <summary>
        /// Přidá do košíku danou položku.
        /// </summary>
        /// <param name="goods"></param>
        /// <param name="quantity"></param>
        /// <param name="price"></param>
        /// <param name="priceInclVAT"></param>
        /// <param name="vatPct"></param>
        /// <param name="itemNote"></param>
        /// <returns></returns>
        public override IBasketItem AddItem(IGoods goods, decimal quantity, decimal price, decimal priceInclVAT, decimal vatPct, string itemNote)
        {
            // The goods are expected to be IQIGoods. Attribute values come from the goods object
            // itself and, when it has none, from the controller's current values; goods without
            // distinguishing attributes, or of another type, add with null values.
            IQIGoods qiGoods = goods as IQIGoods;
            IList<IQIGoodsDistingAttrValue> settings = null;
            if (qiGoods.GoodsType == (int)GoodsType.Goods && qiGoods.HasDistingAttrs)
            {
                settings = qiGoods.DistingAttrValues;
                if (settings == null || settings.Count == 0)
                {
                    QIGoodsDistingAttrs distingAttrs = ShopController.Goods.GetGoodsDistingAttrs(qiGoods);
                    if (distingAttrs != null)
                    {
                        settings = distingAttrs.GetAttributesCurrentValues();
                    }
                }
            }

            // Zero quantity means removal of the item matching these goods and attribute values,
            // and the call returns null; a negative quantity goes on to addItem, which returns
            // null without changing anything.
            if (quantity == 0)
            {
                RemoveItem(qiGoods);
                return null;
            }
            else
                return addItem(itemsList, qiGoods, settings, quantity, price, priceInclVAT, vatPct, itemNote);
        }

        /// <summary>
        /// Parses goods ids of the form "IC,U", for example "1234,5" gives IC 1234 and U 5. A
        /// non-string id, or a part that does not parse, leaves that value at zero, and callers
        /// read 0/0 as "not an IC/U id" and fall back to the base class.
        /// </summary>
        private void IdToICU(object Id, out long IC, out int U)
        {
            string idStr = Id as string;
            IC = 0;
            U = 0;
            if (idStr != null)
            {
                string id = idStr;
                string[] idArr = id.Split(',');
                Int64.TryParse(idArr[0], out IC);
                Int32.TryParse(idArr[1], out U);
            }
        }

        /// <summary>
        /// Přidá do košíku danou položku.
        /// </summary>
        /// <param name="GoodsID"></param>
        /// <param name="quantity"></param>
        /// <param name="price"></param>
        /// <param name="priceInclVAT"></param>
        /// <param name="vatPct"></param>
        /// <param name="itemNote"></param>
        /// <returns></returns>
        public override IBasketItem AddItem(object GoodsID, decimal quantity, decimal price, decimal priceInclVAT, decimal vatPct, string itemNote)
        {
            // Negative quantities are refused before parsing; zero still goes through and ends in
            // removal further down.
            if (quantity < 0)
                return null;

            IBasketItem item;

            Int64 IC;
            Int32 U;

            IdToICU(GoodsID, out IC, out U);

            // A 0/0 result means the id is not in IC/U form, so the base class handles it as its
            // own goods id.
            if (IC == 0 && U == 0)
            {
                item = base.AddItem(GoodsID, quantity, price, priceInclVAT, vatPct, itemNote);
            }
            else
            {
                item = AddItem(IC, U, quantity, price, priceInclVAT, vatPct, itemNote);
            }

            return item;
        }

        /// <summary>
        /// Allows add item with exact IC and U - when duplicates of goods like transport/payment fees are added to basket.
        /// </summary>
        /// <param name="ic">IC</param>
        /// <param name="u">U</param>
        /// <param name="quantity">Quantity</param>
        /// <param name="priceExclVAT">Price excl. VAT</param>
        /// <param name="priceInclVAT">Price incl. VAT</param>
        /// <param name="VATPct">VAT percentage</param>
        /// <param name="itemNote">Item note</param>
        /// <returns></returns>
        public IQIBasketItem AddItem(long ic, int u, decimal quantity, decimal priceExclVAT, decimal priceInclVAT, decimal VATPct, string itemNote)
        {
            // Builds the item from the bare IC and U without a goods object, so it carries no
            // attribute values. The result is null for a negative quantity, for a zero quantity,
            // which removes the matching item, and when the sell-out stock check refuses it.
            if (quantity < 0)
                return null;

            return addItem(itemsList, ic, u, quantity, priceExclVAT, priceInclVAT, VATPct, itemNote) as IQIBasketItem;
        }

        /// <summary>
        /// Changes the note of the first item with these goods IC and U, the newest one as ordered
        /// by addItem; nothing happens when no item matches. The note is only set on the object
        /// here and not saved through the factory.
        /// </summary>
        public void SetItemNote(long ic, int u, string itemNote)
        {
            var qiItem = findItem(itemsList, ic, u) as IQIBasketItem;
            if (qiItem != null)
                qiItem.ItemNote = itemNote;
        }

        /// <summary>
        /// Přidá do košíku danou položku.
        /// </summary>
        protected IBasketItem addItem(List<IBasketItem> itemsList, IQIGoods goods, IList<IQIGoodsDistingAttrValue> distingAttrValues, decimal quantity, decimal priceExclVAT, decimal priceInclVAT, decimal VATPct, string itemNote)
        {
            // Wraps the goods, prices and attribute values in a new QIBasketItem and hands it to
            // the core addItem with saving on; the returned item may be an existing one that was
            // updated instead of the new object.
            if (quantity < 0)
                return null;

            IQIBasketItem qiBasketItem = new QIBasketItem(goods, quantity, priceExclVAT, priceInclVAT, VATPct, itemNote, distingAttrValues);

            var basketItem = addItem(itemsList, qiBasketItem, true);

            return basketItem;
        }

        /// <summary>
        /// Same as the goods-based overload, but the item is created from IC and U alone.
        /// </summary>
        protected IBasketItem addItem(List<IBasketItem> itemsList, long ic, int u, decimal quantity, decimal priceExclVAT, decimal priceInclVAT, decimal VATPct, string itemNote)
        {
            if (quantity < 0)
                return null;

            return addItem(itemsList,
                new QIBasketItem(ic, u, quantity, priceExclVAT, priceInclVAT, VATPct, itemNote), true);
        }

        /// <summary>
        /// Core add path shared by every AddItem overload. A zero quantity removes the matching
        /// goods, a negative one is ignored, otherwise the item is merged into an existing match or
        /// inserted, and it is saved only when something changed.
        /// </summary>
        protected virtual IBasketItem addItem(List<IBasketItem> itemsList, IQIBasketItem itemToAdd, bool doSave)
        {
            if (itemToAdd == null)
                return null;
            // Removal here goes by goods IC and U only, through removeItem's backward search, so
            // with several variants of the same goods it is not tied to the variant described by
            // itemToAdd.
            if (itemToAdd.Quantity == 0)
            {
                removeItem(itemsList, itemToAdd.GoodsIC, itemToAdd.GoodsU);
                return null;
            }

            if (itemToAdd.Quantity < 0)
                return null;

            IBasketItem item = null;
            var qiGoods = itemToAdd.Goods as IQIGoods;
            // Set wrappers are never merged: each added wrapper skips the search and becomes a new
            // item. Items with no IQIGoods are still searched for.
            if (qiGoods == null || qiGoods.GoodsType != (int)GoodsType.GoodsWrapper)
            {
                item = findItem(itemsList, itemToAdd);
            }

            // When "LimitSellOutGoodsToStockLevel" is on, goods marked NotForSale cannot be added
            // above their stock level. For example, with StockLevel 3, a quantity of 5 returns
            // null and neither inserts nor updates anything, while 3 is accepted.
            if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LimitSellOutGoodsToStockLevel")) && qiGoods != null && qiGoods.SalesStatus == SalesStatus.NotForSale)
            {
                if (itemToAdd.Quantity > qiGoods.StockLevel)
                    return null;
            }

            // Stays true for new items; cleared below only when an existing match already has the
            // same quantity and prices, so no save is issued.
            var isChanged = true;

            if (item == null)
            {
                item = itemToAdd;
                // New items go to the front, which is why the first-match searches return the
                // newest entry.
                itemsList.Insert(0, item);

                //zatím jen zkopírování fyzického uživatele
                //podle toho jak se bude přesně basket používat to
                //potom budu upravovat
                if (_userIC != 0 && item != null)
                {
                    ((IEntity)item)["LoginIC"] = _userIC;
                    ((IEntity)item)["LoginU"] = _userU;
                }
            }
            else
            {
                // The existing item's quantity is replaced, not increased: an item holding 2 that
                // is added again with 3 ends at 3. Prices and VAT rate are overwritten together
                // with it.
                if (item.Quantity != itemToAdd.Quantity ||
                    item.PriceExclVAT != itemToAdd.PriceExclVAT ||
                    item.PriceInclVAT != itemToAdd.PriceInclVAT ||
                    item.VATPct != itemToAdd.VATPct)
                {
                    item.Quantity = itemToAdd.Quantity;
                    item.PriceExclVAT = itemToAdd.PriceExclVAT;
                    item.PriceInclVAT = itemToAdd.PriceInclVAT;
                    item.VATPct = itemToAdd.VATPct;
                }
                else
                {
                    isChanged = false;
                }
            }

            // Services are set up again before saving so basketItemFactory is available even if
            // nothing has set it up yet; with no factory the item stays only in memory.
            if (doSave & isChanged)
            {
                initializeServices();
                if (basketItemFactory != null)
                    basketItemFactory.SaveEntity(item);
            }

            return item;
        }

        #endregion Add Basket Item

        #region Remove Basket Item

        /// <summary>
        /// Odstraní danou položku z košíku.
        /// </summary>
        /// <param name="GoodsID"></param>
        public override void RemoveItem(object GoodsID)
        {
            // Same IC/U dispatch as AddItem(object): ids that parse to 0/0 go to the base removal,
            // the rest to RemoveItem(long, int).
            long IC;
            int U;

            IdToICU(GoodsID, out IC, out U);

            if (IC == 0 && U == 0)
            {
                base.RemoveItem(GoodsID);
            }
            else
            {
                RemoveItem(IC, U);
            }
        }

        /// <summary>
        /// Odstraní danou položku z košíku. Rozšiřuje chování o vícenásobné položky - používá se v případě, že nechceme povolit více různých položek stejného zboží. Implementace v sobě zahrnuje i volání metody removeItem bez ICU! 
        /// </summary>
        /// <param name="ic">IC</param>
        /// <param name="u">U</param>
        public void RemoveItem(long ic, int u)
        {
            // Removes one item with these goods IC and U from the basket's own list.
            removeItem(itemsList, ic, u);
        }

        /// <summary>
        /// Odstraní danou položku z košíku. Rozšiřuje chování o vícenásobné položky - používá se v případě, že nechceme povolit více různých položek stejného zboží. Implementace v sobě zahrnuje i volání metody removeItem bez ICU! 
        /// </summary>
        /// <param name="items"></param>
        /// <param name="ic"></param>
        /// <param name="u"></param>
        protected virtual void removeItem(List<IBasketItem> items, long ic, int u)
        {
            // Looks from the end of the list for one item with matching goods IC and U, takes it
            // out, then passes it, or null when nothing matched, to removeItem(items, item), which
            // removes children of a wrapper and runs the base removal.
            IBasketItem item = null;

            //taky to v sobě zahrnuje volání metody removeItem bez ICU!

            if (items == null)
                return;

            // Going backwards means the match found is the one nearest the end, the oldest in
            // addItem's front-insert order, and the loop stops after that single removal.
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i] is IQIGoodsReference)
                {
                    IQIGoodsReference qiItem = items[i] as IQIGoodsReference;
                    if (qiItem.GoodsIC == ic && qiItem.GoodsU == u)
                    {
                        item = items[i];
                        items.RemoveAt(i);
                        break;
                    }
                }
            }

            removeItem(items, item);
        }

        /// <summary>
        /// Odstraní danou položku reprezentující zboží.
        /// </summary>
        /// <param name="goods"></param>
        public void RemoveItem(IQIGoods goods)
        {
            // Unlike RemoveItem(long, int), this finds the item by goods, attribute values and set
            // parent through findItem(itemsList, goods).
            removeItem(itemsList, goods);
        }

        /// <summary>
        /// Odstraní danou položku reprezentující zboží.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="goods"></param>
        protected virtual void removeItem(List<IBasketItem> items, IQIGoods goods)
        {
            // A null from findItem is passed on unchanged to removeItem(items, item).
            removeItem(items, findItem(items, goods));
        }

        /// <summary>
        /// Removing a set wrapper first removes every item whose ParentInternalID equals the
        /// wrapper's InternalID, then the wrapper itself; any other item goes straight to the base
        /// removal.
        /// </summary>
        protected override void removeItem(List<IBasketItem> items, IBasketItem item)
        {
            var qiItem = item as IQIBasketItem;

            if (qiItem != null)
            {
                var id = item.InternalID;

                if (qiItem.Goods is IQIGoods qiGoods && qiGoods.GoodsType == (int)GoodsType.GoodsWrapper)
                {
                    // remove items with wrapper
                    var itemsToRemove = items.Where(x => id.Equals(x.ParentInternalID)).ToArray();
                    for (int i = 0; i < itemsToRemove.Length; i++)
                    {
                        // The children were copied into an array beforehand, so base.removeItem
                        // may change items while this loop runs.
                        base.removeItem(items, itemsToRemove[i]);
                    }
                }
            }

            base.removeItem(items, item);
        }

        /// <summary>
        /// Users that are not QIUser use the base removal. For a QIUser, every row with its LoginIC
        /// and LoginU, and for an anonymous user also the ticket's SessionID, is deleted in one
        /// call, then the in-memory list is emptied.
        /// </summary>
        protected override void removeAllItems()
        {
            if (!(user is QIUser))
            {
                base.removeAllItems();
            }
            else
            {
                Condition cond = createRemoveAllCondition("LoginIC", ((QIUser)user).IC, ComparsionOperator.Eq);
                cond = cond.And(createRemoveAllCondition("LoginU", ((QIUser)user).U, ComparsionOperator.Eq));
                if (user.IsAnonymous && ticket != null)
                    cond = cond.And(createRemoveAllCondition("SessionID", ticket.Id, ComparsionOperator.Eq));

                //delete from db
                basketItemFactory.RemoveEntities(cond);

                //delete in cache
                itemsList.Clear();
            }
        }

        #endregion Remove Basket Item

        #region Clear basket

        /// <summary>
        /// Besides the base clearing, drops the ticket hashtable with all ticket-kept properties,
        /// removes every "BasketInfo" entry the persistence service holds for the current user, and
        /// clears custom data items.
        /// </summary>
        protected override void clear()
        {
            base.clear();
            ticket.Items.Remove(_basketTicketPropsName);
            IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
            if (persistence != null)
            {
                string userId = PortalController.User.CurrentUserId;
                persistence.Remove("BasketInfo", "*", userId);
            }
            // Setting CustomData to null triggers ClearCustomDataItems through
            // SetPropertyWithNoCheck, which also removes the persisted custom data.
            CustomData = null;
        }

        /// <summary>
        /// A user that is not IQIUser becomes null here and the call does nothing.
        /// </summary>
        public override void Clear(IUser user)
        {
            Clear(user as IQIUser);
        }

        /// <summary>
        /// For the basket's own user, clears in memory and in storage through base.Clear; for any
        /// other user, only that user's stored rows with matching LoginIC and LoginU are deleted,
        /// with no SessionID filter, and the in-memory items stay.
        /// </summary>
        public virtual void Clear(IQIUser qiUser)
        {
            if (qiUser == null)
                return;

            if (qiUser.Equals(user as QIUser))
            {
                //from cache and DB
                base.Clear();
            }
            else
            {
                //only from DB
                Condition cond = createRemoveAllCondition("LoginIC", ((IQIUser)qiUser).IC, ComparsionOperator.Eq);
                cond = cond.And(createRemoveAllCondition("LoginU", ((IQIUser)qiUser).U, ComparsionOperator.Eq));

                basketItemFactory.RemoveEntities(cond);
            }
        }

        #endregion Clear basket

        #region Get Item

        /// <summary>
        /// IC/U ids go to GetItemByGoodsICU, which returns the newest item with those goods
        /// regardless of attribute values; other ids go to the base lookup.
        /// </summary>
        public override IBasketItem GetItemByGoodsID(object GoodsID)
        {
            long IC;
            int U;

            IdToICU(GoodsID, out IC, out U);

            if (IC == 0 && U == 0)
            {
                return base.GetItemByGoodsID(GoodsID);
            }
            else
            {
                return GetItemByGoodsICU(IC, U);
            }
        }

        /// <summary>
        /// Vrací položku košíku z daného zboží.
        /// </summary>
        /// <param name="goods"></param>
        /// <returns></returns>
        public override IBasketItem GetItemByGoods(IGoods goods)
        {
            // For IQIGoods, returns the first item with the same IC and U whose attribute values
            // match the controller's current values; goods without distinguishing attributes match
            // only items with null values. Unlike findItem(itemsList, goods), set parents are not
            // checked. Other goods are looked up by their InternalID as a goods id.
            if (goods == null)
                return null;

            if (goods is IQIGoods)
            {
                IQIGoods qiGoods = goods as IQIGoods;
                IList<IQIGoodsDistingAttrValue> distingAttrValues = null;
                if (qiGoods.GoodsType == (int)GoodsType.Goods && qiGoods.HasDistingAttrs)
                {
                    var qiGoodsDistingAttrs = ShopController.Goods.GetGoodsDistingAttrs(qiGoods);
                    if (qiGoodsDistingAttrs != null)
                        distingAttrValues = qiGoodsDistingAttrs.GetAttributesCurrentValues();
                }

                var items = itemsList;
                for (int i = 0; i < items.Count; i++)
                {
                    IQIBasketItem item = items[i] as IQIBasketItem;
                    if (item != null)
                    {
                        if (item.GoodsIC == qiGoods.IC && item.GoodsU == qiGoods.U)
                        {
                            IList<IQIGoodsDistingAttrValue> itemDistingAttrValues = item.DistingAttrValues;

                            if (TestDistingAttrsMatch(itemDistingAttrValues, distingAttrValues))
                                return item;
                        }
                    }
                }

                return null;
            }
            else
                return GetItemByGoodsID(goods.InternalID);
        }

        /// <summary>
        /// Vrací položku košíku ze zboží daného IC a U.
        /// </summary>
        /// <param name="ic"></param>
        /// <param name="u"></param>
        /// <returns></returns>
        public IBasketItem GetItemByGoodsICU(long ic, int u)
        {
            // First match by goods IC and U in list order, ignoring attribute values and set
            // membership.
            return findItem(ic, u);
        }

        #endregion Get Item

        #endregion Items Methods

        #region Totals Methods

        /// <summary>
        /// Celková cena zboží v košíku bez DPH.
        /// </summary>
        public override decimal TotalPriceExclVAT
        {
            // Sums, over items that includeItemInTotals accepts, the rounded unit price times
            // quantity. Rounding happens per unit before multiplying, so for example two items at
            // 10 and 5 with quantities 2 and 3 give 35 when rounding leaves those prices
            // unchanged.
            get
            {
                decimal value = 0;
                for (int i = 0; i < itemsList.Count; i++)
                {
                    var item = itemsList[i];
                    if (includeItemInTotals(item))
                    {
                        var priceInfo = new GoodsPriceInfo(item);
                        priceInfo = ShopController.Goods.RoundGoodsPriceInfo(priceInfo);
                        value += priceInfo.PriceExclVAT * item.Quantity;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Celková cena zboží v košíku s DPH.
        /// </summary>
        public override decimal TotalPriceInclVAT
        {
            // Same loop as TotalPriceExclVAT, adding the rounded price including VAT times
            // quantity.
            get
            {
                decimal value = 0;

                for (int i = 0; i < itemsList.Count; i++)
                {
                    var item = itemsList[i];
                    if (includeItemInTotals(item))
                    {
                        var priceInfo = new GoodsPriceInfo(item);
                        priceInfo = ShopController.Goods.RoundGoodsPriceInfo(priceInfo);
                        value += priceInfo.PriceInclVAT * item.Quantity;
                    }
                }

                return value;
            }
        }

        /// <summary>
        /// Vrací procentuální sazbu objemové slevy pro danou cenovou hladinu košíku.
        /// </summary>
        public override decimal VolumeDiscountPct
        {
            // Takes the total including or excluding VAT according to ISPricesInclVAT, lets
            // CalculateUserPrice convert it, and looks up the discount for the result. A false
            // result from CalculateUserPrice, or any exception, such as "NoAccountingRate" from
            // getVolumeDiscountPct, gives 0.
            get
            {
                try
                {
                    var total = PortalController.Settings.ISPricesInclVAT ? TotalPriceInclVAT : TotalPriceExclVAT;
                    decimal disocuntedTotal;
                    if (ShopController.CalculateUserPrice(total, out disocuntedTotal))
                        return getVolumeDiscountPct(disocuntedTotal);
                }
                catch (Exception)
                { }

                return 0;
            }
        }

        /// <summary>
        /// A registered IVolumeDiscountProvider answers directly and skips the cache. Otherwise the
        /// result is cached in the call context per price and currency pair, the price is converted
        /// into the shop currency when the user currency differs, and the discount row with the
        /// highest Amount not above the price is used.
        /// </summary>
        private decimal getVolumeDiscountPct(decimal price)
        {
            IVolumeDiscountProvider provider = PortalController.GetService<IVolumeDiscountProvider>();
            if (provider != null)
                return provider.GetVolumeDiscountPct(price);
            
            string fromCurr = ShopController.Currency.GetISOCurrency();
            string toCurr = ShopController.Currency.GetShopISOCurrencyRecord();

            // The cache holds one entry; a hit needs the same price and the same currency pair,
            // and any other request replaces it below. syncFinished removes it when discounts are
            // synchronized.
            cachedDiscount cached = HttpCallContext.Current.Items["System.VolumeDiscountCache"] as cachedDiscount;
            if (cached != null)
            {
                if (cached.price == price &&
                    cached.fromCurr == fromCurr && cached.toCurr == toCurr)
                {
                    return cached.discount;
                }
            }

            // Currencies are compared without regard to case; a missing accounting rate throws
            // "NoAccountingRate", which VolumeDiscountPct turns into 0.
            if (!fromCurr.Equals(toCurr, StringComparison.InvariantCultureIgnoreCase))
            {
                if (!ShopController.ExchangeRates.Controller.ConvertValue(price, fromCurr, toCurr, ExchangeRateTypes.Accounting, out price))
                {
                    throw new Exception("NoAccountingRate");//additional info is used for exception description in general
                }
            }

            // Returns only the largest tier not above the price. For example, with tiers at 1000
            // (2 %) and 5000 (5 %), a price of 3200 picks the 1000 row and gives 2; a price under
            // every tier gives 0.
            Condition cond = new SqlEntityCondition("Amount", price, ComparsionOperator.LessThanOrEqual);
            var disocunts = EntityHelper.GetEntities<IVolumeDiscount>(cond, "Amount DESC", 1);

            decimal discountPct = 0;

            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(disocunts))
            {
                discountPct = disocunts[0].DiscountPct;
            }

            cached = new cachedDiscount(price, discountPct, fromCurr, toCurr);
            HttpCallContext.Current.Items["System.VolumeDiscountCache"] = cached;
            return discountPct;
        }

        /// <summary>
        /// Adds the shop-wide percentage from configuration, chosen by whether the current user is
        /// anonymous, to the payment and shipment discounts. The configured text is parsed with
        /// invariant culture, so "2.5" with a payment discount of 1 and no shipment discount yields
        /// 3.5; text that does not parse counts as 0.
        /// </summary>
        public override decimal OrderDiscountPct
        {
            get
            {
                string orderDiscountPctStr;
                if (PortalController.User.IsAnonymous())
                    orderDiscountPctStr = PortalController.Configuration.GetConfigurationValue("eShop",
                                                                                               "AnonymousOrderDiscountPct");
                else
                    orderDiscountPctStr = PortalController.Configuration.GetConfigurationValue("eShop",
                                                                                               "RegUserOrderDiscountPct");

                decimal shopOrderDiscountPct;
                if (!Decimal.TryParse(orderDiscountPctStr, System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out shopOrderDiscountPct))
                    shopOrderDiscountPct = 0;

                return shopOrderDiscountPct + PaymentOrderDiscountPct + ShipmentOrderDiscountPct;
            }
        }

        #endregion Totals Methods

        #region Item Management

        /// <summary>
        /// The decision about which items count in totals is delegated to the basket controller.
        /// </summary>
        protected override bool includeItemInTotals(IBasketItem basketItem)
        {
            return ShopController.Basket.IncludeBasketItemInTotals(basketItem);
        }

        #endregion Item Management

        #region Actions

        /// <summary>
        /// Checkout requires an accounting exchange rate from the user currency to the shop
        /// currency; GetISFinalPrice reads the same rate. Without it the reason is
        /// "NoAccountingRate" and the base checks are not run.
        /// </summary>
        public override bool CanCheckout(out string reason)
        {
            var exchangeRate = ShopController.ExchangeRates.Controller.GetRate(ShopController.Currency.GetISOCurrency(), ShopController.Currency.GetShopISOCurrencyRecord(), ExchangeRateTypes.Accounting);
            if (exchangeRate == null)
            {
                reason = "NoAccountingRate";
                return false;
            }
            return base.CanCheckout(out reason);
        }

        /// <summary>
        /// Goods with a type at or above NonstandardGoods pass without any stock check. Items
        /// without IQIGoods skip the sell-out check and go to the base check.
        /// </summary>
        protected override string canCheckoutCheckItem(IBasketItem item)
        {
            var qiGoods = item.Goods as IQIGoods;
            if (qiGoods?.GoodsType >= (int)GoodsType.NonstandardGoods)
                return null;//nelimitovat nenormovatelné zboží (nemá cenu ho řešit, naopak by bylo problematické ho v budoucnu nemít možnost kupovat) 
            // With "LimitSellOutGoodsToStockLevel" on, a NotForSale item above stock returns the
            // localized message followed by the goods name, stock level and unit name. For
            // example, 5 pieces against a stock of 3 is refused, while 3 passes to the base check.
            if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LimitSellOutGoodsToStockLevel")) &&
                qiGoods?.SalesStatus == SalesStatus.NotForSale)
            {
                decimal itemQuantity = item?.Quantity ?? 0;
                if (itemQuantity > qiGoods.StockLevel)
                {
                    return string.Format("{0} {1}, {2} {3}",
                                         PortalController.Globalization.GetText("Text.SellOutOverStock",
                                                                                "Výprodejové zboží lze nakoupit jen v množství dostupném na skladu."),
                                         qiGoods.Name, qiGoods.StockLevel,
                                         ShopController.Goods.GetMeasurementUnitNameForGoods(qiGoods));
                }
            }

            return base.canCheckoutCheckItem(item);
        }

        #endregion Actions

        #region Functions

        /// <summary>
        /// Creates condition to be used for removing
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="value"></param>
        /// <param name="comparsionOperator"></param>
        /// <returns></returns>
        protected override Condition createRemoveAllCondition(string columnName, object value,
                                                           ComparsionOperator comparsionOperator)
        {
            // Every removal condition built by removeAllItems and Clear is a SqlEntityCondition on
            // the named column.
            return new SqlEntityCondition(columnName, value, comparsionOperator);
        }

        /// <summary>
        /// Users that are not IQIUser become null and nothing is moved.
        /// </summary>
        public override void MoveBasketToUser(IUser user)
        {
            MoveBasketToUser(user as IQIUser);
        }

        public void MoveBasketToUser(IQIUser qiUser)
        {
            if (qiUser == null)
                return;

            MoveBasketToUser(qiUser.IC, qiUser.U);
        }

        /// <summary>
        /// Moves the session's persisted "BasketCustomDataItems" and "TransportLocation" to the new
        /// user's id, even for an empty basket. It then re-adds the items through a basket created
        /// for that user, top-level items first and set members under their new parent. The items
        /// in this basket's own list are not removed here.
        /// </summary>
        public virtual void MoveBasketToUser(long newUserIC, int newUserU)
        {
            //custom basket items
            IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
            if (persistence != null)
            {
                persistence.MoveItemToUser("BasketCustomDataItems", null,
                    PortalController.User.GetSessionId(),
                    PortalController.User.GetUserId(newUserIC, newUserU));
            }
            if (persistence != null)
            {
                persistence.MoveItemToUser("TransportLocation", null,
                PortalController.User.GetSessionId(),
                PortalController.User.GetUserId(newUserIC, newUserU));
            }

            if (itemsList.Count == 0)
                return;

            // Services are set up before the new basket is created and filled.
            initializeServices();

            // Adding through a basket built for the new login makes its addItem write the new
            // LoginIC and LoginU into each item and save it.
            QIBasket basket = new QIBasket(newUserIC, newUserU);

            //skopíruje se prvně zboží
            IEnumerable<IBasketItem> relatedItems = itemsList.Where(x => x.ParentInternalID == null);

            foreach (var item in relatedItems)
            {
                var qiItem = ((IQIBasketItem)item);
                IQIBasketItem newItem = basket.AddItem(item.Goods, item.Quantity, item.PriceExclVAT, item.PriceInclVAT,
                                                       item.VATPct, item.ItemNote) as IQIBasketItem;

                // Only parents whose InternalID is a Guid are searched for dependents, because the
                // new parent id below is read as a Guid.
                if (qiItem.InternalID is Guid)
                {
                    var dependentItems = itemsList.Where(x => qiItem.InternalID.Equals(x.ParentInternalID));
                    foreach (IQIBasketItem dependentItem in dependentItems)
                    {
                        (dependentItem.Goods as IQIGoods).GoodsSetBasketParentInternalID = (Guid)newItem.InternalID;
                        (dependentItem.Goods as IQIGoods).GoodsSetOrder = dependentItem.SetItemOrder;
                        IQIBasketItem newDependentItem = basket.AddItem(dependentItem.Goods, dependentItem.Quantity, dependentItem.PriceExclVAT, dependentItem.PriceInclVAT,
                                                        dependentItem.VATPct, dependentItem.ItemNote) as IQIBasketItem;
                    }
                }
            }
        }

        #endregion Functions

        #endregion IBasket Members

        #region IEntity Members

        #region Order Properties

        /// <summary>
		/// Poznámka objednávky
		/// </summary>
		public string Note
        {
            get
            {
                // Note is listed in _orderProps, so the value is read from and written to the
                // ticket, not the entity storage.
                return GetPropertyWithNoCheck<string>("Note");
            }
            set
            {
                SetPropertyWithNoCheck("Note", value);
            }
        }

        /// <summary>
		/// Rozšířená poznámka objednávky
		/// </summary>
		public string ExtendedNote
        {
            get
            {
                return GetPropertyWithNoCheck<string>("ExtendedNote");
            }
            set
            {
                SetPropertyWithNoCheck("ExtendedNote", value);
            }
        }

        /// <summary>
		/// Číslo objednávky na straně zákazníka
		/// </summary>
		public string CustomerOrderNumber
        {
            get
            {
                // The "Customer" prefix makes this a ticket property, persisted as "BasketInfo"
                // data for the user.
                return GetPropertyWithNoCheck<string>("CustomerOrderNumber");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerOrderNumber", value);
            }
        }

        /// <summary>
		/// Požadované datum doručení
		/// </summary>
		public DateTime DeliveryDate
        {
            get
            {
                // Ticket-kept through _orderProps; when nothing has been stored, GetTicketInfo
                // returns default(DateTime).
                return GetPropertyWithNoCheck<DateTime>("DeliveryDate");
            }
            set
            {
                SetPropertyWithNoCheck("DeliveryDate", value);
            }
        }

        #endregion Order Properties

        #region Customer Properties

        /// <summary>
		/// Celé jméno zákazníka.
		/// </summary>
		public string CustomerName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerName");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerName", value);
            }
        }

        /// <summary>
		/// Jméno zákazníka.
		/// </summary>
		public string CustomerFirstName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerFirstName");
            }
            set
            {
                // Unlike the neighbouring setters, this one writes through InternalSetProperty
                // instead of SetPropertyWithNoCheck.
                InternalSetProperty("CustomerFirstName", value);
            }
        }


        /// <summary>
		/// Příjmení zákazníka.
		/// </summary>
		public string CustomerLastName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerLastName");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerLastName", value);
            }
        }

        /// <summary>
		/// Název organizace zákazníka.
		/// </summary>
		public string CustomerOrganizationName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerOrganizationName");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerOrganizationName", value);
            }
        }


        /// <summary>
		/// E-mailová adresa zákazníka.
		/// </summary>
		public string CustomerEmail
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerEmail");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerEmail", value);
            }
        }

        /// <summary>
		/// Telefon zákazníka.
		/// </summary>
		public string CustomerPhone
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerPhone");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerPhone", value);
            }
        }

        /// <summary>
		/// Registační číslo zákazníka.
		/// </summary>
		public string CustomerRegNumber
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerRegNumber");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerRegNumber", value);
            }
        }


        /// <summary>
		/// DIČ zákazníka.
		/// </summary>
		public string CustomerVATNumber
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerVATNumber");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerVATNumber", value);
            }
        }

        /// <summary>
		/// Ulice, na které zákazník sídlí.
		/// </summary>
		public string CustomerStreet
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerStreet");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerStreet", value);
            }
        }

        /// <summary>
		/// Obec, ve které zákazník sídlí.
		/// </summary>
		public string CustomerCity
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerCity");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerCity", value);
            }
        }

        /// <summary>
		/// PSČ města, ve kterém zákazník sídlí.
		/// </summary>
		public string CustomerZIPCode
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerZIPCode");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerZIPCode", value);
            }
        }

        /// <summary>
		/// International catalog identifier of country, in which the customer is from.
		/// </summary>
		public long CustomerCountryIC
        {
            get
            {
                // Not listed in EntityProperties, but the "Customer" prefix still routes it to the
                // ticket.
                return GetPropertyWithNoCheck<long>("CustomerCountryIC");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerCountryIC", value);
            }
        }

        /// <summary>
		/// Universal identifier of country, in which the customer is from.
		/// </summary>
		public int CustomerCountryU
        {
            get
            {
                return GetPropertyWithNoCheck<int>("CustomerCountryU");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerCountryU", value);
            }
        }

        /// <summary>
		/// Zkratka státu, ve kterém zákazník sídlí.
		/// </summary>
		public string CustomerCountry
        {
            get
            {
                return GetPropertyWithNoCheck<string>("CustomerCountry");
            }
            set
            {
                SetPropertyWithNoCheck("CustomerCountry", value);
            }
        }

        #endregion Customer Properties

        #region Recipient Properties

        /// <summary>
        /// Celé jméno adresáta zásilky.
        /// </summary>
        public string RecipientName
        {
            get
            {
                // The "Recipient" prefix routes every recipient field to the ticket and user
                // persistent data.
                return GetPropertyWithNoCheck<string>("RecipientName");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientName", value);
            }
        }

        /// <summary>
        /// Jméno adresáta zásilky.
        /// </summary>
        public string RecipientFirstName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientFirstName");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientFirstName", value);
            }
        }


        /// <summary>
        /// Příjmení adresáta zásilky. 
        /// </summary>
        public string RecipientLastName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientLastName");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientLastName", value);
            }
        }

        /// <summary>
        /// Název organizace adresáta zásilky.
        /// </summary>
        public string RecipientCompanyName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientCompanyName");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientCompanyName", value);
            }
        }

        /// <summary>
        /// Ulice adresáta zásilky.
        /// </summary>
        public string RecipientStreet
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientStreet");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientStreet", value);
            }
        }

        /// <summary>
        /// Obec adresáta zásilky.
        /// </summary>
        public string RecipientCity
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientCity");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientCity", value);
            }
        }

        /// <summary>
        /// PSČ obce, kam je zásilka adresována.
        /// </summary>
        public string RecipientZIPCode
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientZIPCode");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientZIPCode", value);
            }
        }

        /// <summary>
        /// Zkratka státu, na který je zásilka adresována.
        /// </summary>
        public string RecipientCountry
        {
            get
            {
                return GetPropertyWithNoCheck<string>("RecipientCountry");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientCountry", value);
            }
        }

        /// <summary>
		/// International catalog identifier of country, in which the recipient is from.
		/// </summary>
		public long RecipientCountryIC
        {
            get
            {
                return GetPropertyWithNoCheck<long>("RecipientCountryIC");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientCountryIC", value);
            }
        }

        /// <summary>
		/// Universal identifier of country, in which the recipient is from.
		/// </summary>
		public int RecipientCountryU
        {
            get
            {
                return GetPropertyWithNoCheck<int>("RecipientCountryU");
            }
            set
            {
                SetPropertyWithNoCheck("RecipientCountryU", value);
            }
        }

        #endregion Recipient Properties

        #region Shipment method Properties

        /// <summary>
		/// Mezinárodní číslo způsobu dopravy. 
		/// </summary>
		public long ShipmentMethodIC
        {
            get
            {
                // The "Shipment" prefix routes shipment fields to the ticket; numeric values are
                // also persisted as their string form.
                return GetPropertyWithNoCheck<long>("ShipmentMethodIC");
            }
            set
            {
                SetPropertyWithNoCheck("ShipmentMethodIC", value);
            }
        }

        /// <summary>
		/// Lokální číslo způsobu dopravy. 
		/// </summary>
		public int ShipmentMethodU
        {
            get
            {
                return GetPropertyWithNoCheck<int>("ShipmentMethodU");
            }
            set
            {
                SetPropertyWithNoCheck("ShipmentMethodU", value);
            }
        }

        /// <summary>
		/// Název dopravy.
		/// </summary>
		public string ShipmentMethodName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("ShipmentMethodName");
            }
            set
            {
                SetPropertyWithNoCheck("ShipmentMethodName", value);
            }
        }

        /// <summary>
		/// Sleva z objednávky pro způsob dopravy - poskytnutá přepravcem.
		/// </summary>
		public virtual decimal ShipmentOrderDiscountPct
        {
            get
            {
                // A stored value, even zero, takes precedence; only when the property is empty is
                // the discount read from the shipment service kept under "System.ShipmentSvc".
                // Without such a service the result is 0.
                decimal result = 0;
                if (IsPropertyEmpty("ShipmentOrderDiscountPct"))
                {
                    // Names starting with "System." are kept only in the ticket hashtable and
                    // never read from persistent data, so the service object must have been put
                    // there during the current ticket.
                    IQIShipmentService svc = this["System.ShipmentSvc"] as IQIShipmentService;
                    if (svc != null)
                    {
                        result = svc.ShipmentMethod.ShipmentOrderDiscountPct;
                    }
                }
                else
                {
                    result = GetPropertyWithNoCheck<decimal>("ShipmentOrderDiscountPct");
                }
                return result;
            }
            set
            {
                SetPropertyWithNoCheck("ShipmentOrderDiscountPct", value);
            }
        }

        #endregion Transport method

        #region Payment method Properties

        /// <summary>
		/// Mezinárodní číslo způsobu platby. 
		/// </summary>
		public long PaymentMethodIC
        {
            get
            {
                return GetPropertyWithNoCheck<long>("PaymentMethodIC");
            }
            set
            {
                SetPropertyWithNoCheck("PaymentMethodIC", value);
            }
        }

        /// <summary>
		/// Lokální číslo způsobu platby. 
		/// </summary>
		public int PaymentMethodU
        {
            get
            {
                return GetPropertyWithNoCheck<int>("PaymentMethodU");
            }
            set
            {
                SetPropertyWithNoCheck("PaymentMethodU", value);
            }
        }

        /// <summary>
		/// Název zasílací služby. 
		/// </summary>
		public string PaymentMethodName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("PaymentMethodName");
            }
            set
            {
                SetPropertyWithNoCheck("PaymentMethodName", value);
            }
        }
        /// <summary>
		/// Sleva z objednávky pro způsob platby - poskytnutá přepravcem.
		/// </summary>
		public virtual decimal PaymentOrderDiscountPct
        {
            get
            {
                decimal result = 0;
                // Same rule as ShipmentOrderDiscountPct: a stored value wins, otherwise the
                // discount of the payment method in "System.PaymentSvc" is used, or 0.
                if (IsPropertyEmpty("PaymentOrderDiscountPct"))
                {
                    IQIPaymentService svc = this["System.PaymentSvc"] as IQIPaymentService;
                    if (svc != null)
                    {
                        result = svc.PaymentMethod.PaymentOrderDiscountPct;
                    }
                }
                else
                {
                    result = GetPropertyWithNoCheck<decimal>("PaymentOrderDiscountPct");
                }
                return result;
            }
            set
            {
                SetPropertyWithNoCheck("PaymentOrderDiscountPct", value);
            }
        }
        #endregion Payment method

        #region Transport location Properties

        /// <summary>
		/// Mezinárodní číslo místa pro přebírání ani dopravu pro danou dopravní službu.
		/// </summary>
		public long TransportLocationIC
        {
            get
            {
                // This name matches neither a ticket prefix nor _orderProps, so it is read from
                // the base entity storage, not the ticket.
                return GetPropertyWithNoCheck<long>("TransportLocationIC");
            }
            set
            {
                SetPropertyWithNoCheck("TransportLocationIC", value);
            }
        }

        /// <summary>
		/// Lokální číslo místa pro přebírání ani dopravu pro danou dopravní službu.
		/// </summary>
		public int TransportLocationU
        {
            get
            {
                return GetPropertyWithNoCheck<int>("TransportLocationU");
            }
            set
            {
                SetPropertyWithNoCheck("TransportLocationU", value);
            }
        }

        public IQITransportLocation TransportLocation
        {
            // Not stored in the basket: every read asks the payment/shipment controller, passing
            // null.
            get
                => ShopController.PaymentShipment.GetTansportLocation(null);
        }

        #endregion

        /// <summary>
        /// Ujištění, že uživatel má souhlas s všeobecnými obchodními podmínkami
        /// </summary>
        public int TermsConditions
        {
            get
            {
                // Matched by name in IsTicketProperty, so the value is kept on the ticket and
                // persisted as text.
                return GetPropertyWithNoCheck<int>("TermsConditions");
            }
            set
            {
                SetPropertyWithNoCheck("TermsConditions", value);
            }
        }

        /// <summary>
        /// Once custom data items are loaded, the getter returns them serialized as XML; until then
        /// it returns the raw string kept on the ticket.
        /// </summary>
        public string CustomData
        {
            get
            {
                // Passing false means the getter does not create an empty dictionary, though it
                // may still load one from persistence.
                var customDataItems = getCustomDataItems(false);
                if (customDataItems == null)
                    return GetPropertyWithNoCheck<string>("CustomData");
                else
                    return dictionaryToXml(customDataItems);
            }

            set
            {
                // Writing null here clears all custom data items through SetPropertyWithNoCheck.
                SetPropertyWithNoCheck("CustomData", value);
            }
        }

        /// <summary>
        /// Serializes the dictionary as one Items element with an Item child per entry, the key in
        /// the name attribute and the value as text. For example, {"gift": "yes"} becomes
        /// &lt;Items&gt;&lt;Item name="gift"&gt;yes&lt;/Item&gt;&lt;/Items&gt;.
        /// </summary>
        private string dictionaryToXml(IDictionary<string, string> dictionary)
        {
            var xml = new XElement("Items",
                dictionary.Select(kv => new XElement("Item", new XAttribute("name", kv.Key), kv.Value)));
            var reader = xml.CreateReader();
            reader.MoveToContent();
            return reader.ReadOuterXml();
        }

        /// <summary>
        /// Inverse of dictionaryToXml: each child element's name attribute becomes the key and its
        /// text the value. Null or empty input returns null, and repeated names make ToDictionary
        /// throw.
        /// </summary>
        private IDictionary<string, string> xmlStringToDictionary(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString))
                return null;

            var elements = XElement.Parse(xmlString);
            return elements.Elements().ToDictionary(el => el.Attribute("name").Value, el => el.Value);
        }

        /// <summary>
        /// Loads the dictionary once from persistence for the current user id and caches it; with
        /// createNew, a missing or empty entry yields an empty in-memory dictionary, which is not
        /// persisted until SetCustomDataItem runs.
        /// </summary>
        private IDictionary<string, string> getCustomDataItems(bool createNew)
        {
            if (_customDataItems == null)
            {
                IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
                if (persistence != null)
                {
                    var dataXml = persistence.Get("BasketCustomDataItems", null,
                                                             PortalController.User.CurrentUserId);
                    if (!string.IsNullOrEmpty(dataXml))
                    {
                        _customDataItems = this.xmlStringToDictionary(dataXml);
                        // The loaded XML is also written to the CustomData ticket property; it is
                        // non-null here, so no clearing is triggered.
                        CustomData = dataXml;//save in ticket/viewstate
                    }
                }
            }
            if (_customDataItems == null && createNew)
            {
                _customDataItems = new Dictionary<string, string>();
            }

            return _customDataItems;
        }

        private IDictionary<string, string> customDataItems
        {
            get
            {
                // Always returns a dictionary, creating an empty one when nothing is stored.
                return getCustomDataItems(true);
            }
        }

        public string CustomDataItems
        {
            get
            {
                // Returns null instead of an empty XML document when no items have been loaded or
                // created.
                var customDataItems = getCustomDataItems(false);
                if (customDataItems == null)
                    return null;

                return dictionaryToXml(customDataItems);
            }
        }

        public string GetCustomDataItem(string name)
        {
            string value;
            // Reading through customDataItems creates an empty dictionary when none exists; a
            // missing name returns null.
            if (customDataItems.TryGetValue(name, out value))
                return value;

            return null;
        }

        public void SetCustomDataItem(string name, string value)
        {
            // Adds or replaces the entry, then writes the whole dictionary as XML both to
            // persistence and to the CustomData ticket property so the two stay equal.
            customDataItems[name] = value;
            var dataXml = dictionaryToXml(customDataItems);
            IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
            if (persistence != null)
            {
                persistence.Set("BasketCustomDataItems", null, PortalController.User.CurrentUserId, dataXml);
            }
            CustomData = dataXml;//save to ticket/viewstate
        }

        public void ClearCustomDataItems()
        {
            // The flag keeps the null CustomData write below from calling this method again;
            // finally resets it even if persistence throws.
            _clearing = true;
            try
            {
                // The cached dictionary is emptied, not dropped, so later reads see no items
                // instead of reloading.
                customDataItems.Clear();
                IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
                if (persistence != null)
                {
                    persistence.Remove("BasketCustomDataItems", null, PortalController.User.CurrentUserId);
                }

                // Writing through SetPropertyWithNoCheck, not the CustomData setter, still stores
                // null on the ticket while the flag blocks recursion.
                SetPropertyWithNoCheck("CustomData", null);
            }
            finally
            {
                _clearing = false;
            }
        }

        /// <summary>
        /// Computes final totals in user currency, foreign totals in shop currency and VAT for the
        /// order. It works on a copy of the items to which shipment and payment fees are added when
        /// absent from the basket, unordered members of fixed-price sets are dropped, wrappers are
        /// skipped and discounts applied before currency normalization.
        /// </summary>
        public void GetISFinalPrice(out decimal finalPriceExclVAT, out decimal finalPriceInclVAT, out decimal finalVAT,
            out decimal financialVAT,
            out decimal finalForeignPriceExclVAT, out decimal finalForeignPriceInclVAT, out decimal finalForeignVAT)
        {
            // These plain totals are what the caller receives when Items is null; every other
            // output stays 0 in that case.
            finalPriceExclVAT = ShopController.GetPriceInUserCurrency(TotalPriceExclVAT, false);
            finalPriceInclVAT = ShopController.GetPriceInUserCurrency(TotalPriceInclVAT, false);
            finalForeignPriceInclVAT = finalForeignPriceExclVAT = finalForeignVAT = financialVAT = finalVAT = 0;

            bool doSameCurrency = ShopController.Currency.UserSameAsShopCurrencyRecord;
            bool onlineRoundingSpecialType = false;

            // Volume and order discounts are added into one percentage applied to goods lines but
            // not to shipment or payment fees.
            var discountPct = VolumeDiscountPct + OrderDiscountPct;

            decimal totalPriceExclVATShopCurrency = 0;

            //vats by VAT rate for same currency
            IDictionary<decimal, decimal> totalVAT = new Dictionary<decimal, decimal>();

            if (Items == null)
                return;
            // A copy, so the fee lines added and the set members removed below never touch the
            // basket.
            List<IBasketItem> items = new List<IBasketItem>(Items);
            if (items.Count > 0)
            {
                // True when the shop's configured prices exclude VAT; it picks which price of each
                // line is normalized.
                bool originalPricesExclVAT = !PortalController.Settings.ShopPricesInclVAT;
                IQIShipmentService shipmentService;
                IQIPaymentService paymentService;
                ShopController.PaymentShipment.GetPaymentShipmentServices(out shipmentService, out paymentService);

                QIBasketItem shipmentItem = null;
                QIBasketItem paymentItem = null;

                //if the goods item is not here it would be pointless to create shipmentItem even if service is not null
                if (shipmentService != null && shipmentService.ShipmentGoodsItem != null)
                {
                    shipmentItem =
                        GetItemByGoodsICU(shipmentService.ShipmentGoodsItem.IC, shipmentService.ShipmentGoodsItem.U) as
                        QIBasketItem;
                    if (shipmentItem == null)
                    {
                        //not in basket, but external volume discount cannot influence this item later
                        var priceInfo =
                            ShopController.Goods.GetGoodsOrganizationPriceInfo(shipmentService.ShipmentGoodsItem, 1);
                        decimal priceExclVAT = priceInfo.PriceExclVAT;
                        // With shop prices excluding VAT, both prices of the built fee line carry
                        // the price excluding VAT.
                        decimal priceInclVAT = originalPricesExclVAT
                                                   ? priceInfo.PriceExclVAT
                                                   : priceInfo.PriceInclVAT;
                        // The built line uses the shipment method's IC and U, not the fee goods'
                        // own.
                        shipmentItem = new QIBasketItem(shipmentService.ShipmentMethodIC, shipmentService.ShipmentMethodU, 1,
                                                        priceExclVAT, priceInclVAT,
                                                        shipmentService.ShipmentGoodsItem.VATPct);
                        items.Add(shipmentItem);
                    }
                }

                if (paymentService != null)
                {
                    // Online payment turns on the extra rounding of per-rate VAT in the
                    // same-currency branch below.
                    onlineRoundingSpecialType = ShopController.PaymentShipment.IsOnlinePayment(paymentService.PaymentMethod);

                    if (paymentService.PaymentGoodsItem != null)
                    {
                        paymentItem =
                            GetItemByGoodsICU(paymentService.PaymentGoodsItem.IC, paymentService.PaymentGoodsItem.U) as
                            QIBasketItem;
                        if (paymentItem == null)
                        {
                            //not in basket, but external volume discount cannot influence this item later
                            var priceInfo =
                                ShopController.Goods.GetGoodsOrganizationPriceInfo(paymentService.PaymentGoodsItem, 1);
                            decimal priceExclVAT = priceInfo.PriceExclVAT;
                            decimal priceInclVAT = originalPricesExclVAT
                                                       ? priceInfo.PriceExclVAT
                                                       : priceInfo.PriceInclVAT;
                            paymentItem = new QIBasketItem(paymentService.PaymentMethodIC, paymentService.PaymentMethodU, 1,
                                                        priceExclVAT, priceInclVAT,
                                                        paymentService.PaymentGoodsItem.VATPct);
                            // As with shipment, a payment fee line is only added to the working
                            // copy, with quantity 1.
                            items.Add(paymentItem);
                        }
                    }
                }

                // The plain totals set at the start are reset, because the loop below rebuilds
                // them from normalized line prices.
                finalForeignVAT = finalForeignPriceInclVAT = finalForeignPriceExclVAT = finalPriceInclVAT = finalPriceExclVAT = finalVAT = 0;

                // The accounting rate's value and its count of target currency units are passed to
                // NormalizePrices for every line; CanCheckout refuses checkout when this rate is
                // missing.
                IQIExchangeRate exchangeRate = ShopController.ExchangeRates.Controller.GetRate(ShopController.Currency.GetISOCurrency(), ShopController.Currency.GetShopISOCurrencyRecord(), ExchangeRateTypes.Accounting);
                decimal baseUnit = exchangeRate.ExchangeRate;
                decimal baseUnitCount = exchangeRate.NumberTargetCurrUnits;

                // remove unordered items of fixed price sets
                bool itemRemoved;
                // For each fixed-price set wrapper, removes its members that the set controller
                // does not list as fixed-price items. After a wrapper loses members the scan
                // breaks off and starts again from the end, and it repeats until a full pass
                // removes nothing.
                do
                {
                    itemRemoved = false;
                    for (int i = items.Count - 1; i >= 0; i--)
                    {
                        var item = items[i] as IQIBasketItem;
                        if (item.Goods is IQIGoods && ((IQIGoods)item.Goods).GoodsType == (int)GoodsType.GoodsWrapper)
                        {
                            var wrapperController = ShopController.Goods.GetGoodsSetController(item.Goods as IQIGoods);
                            if (wrapperController.IsFixedPriceSet)
                            {
                                for (int j = items.Count - 1; j >= 0; j--)
                                {
                                    var relatedItem = items[j] as IQIBasketItem;
                                    if (item.InternalID.Equals(relatedItem.ParentInternalID) && !wrapperController.IsFixedPriceItem(relatedItem.GoodsIC, relatedItem.GoodsU))
                                    {
                                        items.RemoveAt(j);
                                        itemRemoved = true;
                                    }
                                }
                                if (itemRemoved)
                                {
                                    break;
                                }
                            }
                        }
                    }
                } while (itemRemoved);

                for (int i = 0; i < items.Count; i++)
                {
                    var item = items[i] as IQIBasketItem;

                    // Wrapper lines carry no price of their own in the total; their members are
                    // summed instead.
                    if (item.Goods != null && ((IQIGoods)item.Goods).GoodsType == (int)GoodsType.GoodsWrapper)
                    {
                        // do not add price of set wrapper
                        continue;
                    }

                    decimal quantity = item.Quantity;

                    // A percentage of -10 gives a factor of 0.9 and 10 gives 1.1; with no
                    // discount, and always for the shipment and payment lines, the factor is 1.
                    decimal discountPctToUse = 1;
                    if (discountPct != 0 && item != shipmentItem && item != paymentItem)
                        discountPctToUse = 1 + discountPct / 100;

                    GoodsPriceInfo priceInfo = new GoodsPriceInfo(item.PriceExclVAT * discountPctToUse, item.PriceInclVAT * discountPctToUse, item.VATPct);

                    // Discounted unit prices are converted to the user currency before the line
                    // total is built.
                    priceInfo = ShopController.GetPriceInUserCurrency(priceInfo, true);

                    decimal originalPrice = originalPricesExclVAT ? priceInfo.PriceExclVAT : priceInfo.PriceInclVAT;
                    decimal pricePriceExclVAT, pricePriceInclVAT, priceVAT, priceForeign;
                    // NormalizePrices takes the line total, quantity times converted unit price,
                    // and returns prices including and excluding VAT, the VAT and the foreign VAT,
                    // which are then added up.
                    ShopController.NormalizePrices(!originalPricesExclVAT,
                                                   originalPrice * quantity, item.VATPct,
                                                   baseUnit, baseUnitCount, out pricePriceInclVAT,
                                                   out pricePriceExclVAT, out priceVAT, out priceForeign);

                    finalPriceExclVAT += pricePriceExclVAT;
                    finalPriceInclVAT += pricePriceInclVAT;

                    finalVAT += priceVAT;

                    if (!doSameCurrency)
                    {
                        // Despite the name, this sums the original-basis line totals, including or
                        // excluding VAT according to the shop setting, and is used only when the
                        // currencies differ.
                        totalPriceExclVATShopCurrency += originalPrice * quantity;
                    }

                    finalForeignVAT += priceForeign;

                    if (originalPricesExclVAT && doSameCurrency)
                    {
                        //we need accounting total price excl VAT
                        if (totalVAT.ContainsKey(item.VATPct))
                        {
                            // Collects prices excluding VAT per rate, so VAT can be recomputed
                            // once per rate instead of summed per line.
                            totalVAT[item.VATPct] += pricePriceExclVAT;
                        }
                        else
                            totalVAT[item.VATPct] = pricePriceExclVAT;
                    }
                }

                // Defaults to the summed line VAT; the same-currency branch replaces it with the
                // per-rate figure.
                financialVAT = finalVAT;

                if (!doSameCurrency)
                {
                    //general order always excl. vat, forgeign
                    if (originalPricesExclVAT)//this shop field settings
                    {
                        // With shop prices excluding VAT, the foreign price excluding VAT is the
                        // rounded line sum and the price including VAT adds the foreign VAT. For
                        // example, a sum of 100 with VAT 21 gives 100 and 121.
                        finalForeignPriceExclVAT = TELVINIA.Utils.Math.RoundEx(totalPriceExclVATShopCurrency, ShopController.Settings.VATRoundingMethod, "Min,Max,-2");
                        finalForeignPriceInclVAT =
                            TELVINIA.Utils.Math.RoundEx(totalPriceExclVATShopCurrency + finalForeignVAT, ShopController.Settings.VATRoundingMethod, "Min,Max,-2");
                    }
                    else
                    {
                        //general order always excl. vat, forgeign
                        finalForeignPriceExclVAT =
                            TELVINIA.Utils.Math.RoundEx(totalPriceExclVATShopCurrency - finalForeignVAT, ShopController.Settings.VATRoundingMethod, "Min,Max,-2");
                        finalForeignPriceInclVAT = TELVINIA.Utils.Math.RoundEx(totalPriceExclVATShopCurrency, ShopController.Settings.VATRoundingMethod, "Min,Max,-2");
                    }
                }
                else
                {
                    //online special case
                    financialVAT = 0;
                    // Recomputes VAT per rate from the summed price excluding VAT, for example 200
                    // at rate 21 gives 42. For online payments each per-rate amount first passes
                    // through ShopController.M1492167_10 with the configured VAT rounding
                    // precision and method.
                    foreach (var kvp in totalVAT)
                    {
                        decimal newVAT = kvp.Value * kvp.Key / 100;
                        if (onlineRoundingSpecialType) newVAT = ShopController.M1492167_10(newVAT, ShopController.Settings.VATRoundingPrecision, ShopController.Settings.VATRoundingMethod);
                        financialVAT += newVAT;
                    }
                }
            }
        }

        /// <summary>
        /// Returns, for each of the three positions, the largest value any item's ordered
        /// dimensions hold there. For example, items with (30, 20, 10) and (25, 25, 5) give (30,
        /// 25, 10), and an empty basket gives three zeros.
        /// </summary>
        public decimal[] GetMaxDimensions()
		{
            var result =
                new decimal[3];
			foreach (IQIBasketItem item in base.Items)
			{
                var goods = item.Goods as IQIGoods;
                decimal[] dimensions = ShopController.Goods.GetOrderedDimensions(goods);
                for (int i = 0; i < 3; i++)
                    result[i] = System.Math.Max(result[i], dimensions[i]);
			}
            return result;
		}

		#endregion

		#region IDataEntity Members

		/// <summary>
		/// "CustomDataItem.&lt;name&gt;" reads one custom data item, since 15 is the length of that
		/// prefix, so "CustomDataItem.gift" reads "gift". Ticket properties come from the ticket
		/// and everything else from the base storage.
		/// </summary>
		protected override object GetPropertyWithNoCheck(string propertyName)
		{
            if (propertyName.StartsWith("CustomDataItem."))
            {
                return GetCustomDataItem(propertyName.Substring(15));
            }

            if (IsTicketProperty(propertyName))
            {
                return GetTicketInfo<object>(propertyName);
            }

            return base.GetPropertyWithNoCheck(propertyName);
		}

        /// <summary>
        /// The typed overload has no CustomDataItem branch; such names match none of the ticket
        /// rules and go to the base storage.
        /// </summary>
        protected override T GetPropertyWithNoCheck<T>(string propertyName)
        {
            if (IsTicketProperty(propertyName))
            {
                return this.GetTicketInfo<T>(propertyName);
            }

            return base.GetPropertyWithNoCheck<T>(propertyName);
        }

		/// <summary>
		/// "CustomDataItem.&lt;name&gt;" writes one custom data item and returns; a value that is
		/// not a string is stored as null. All other names go to the ticket or the base storage.
		/// </summary>
		protected override void SetPropertyWithNoCheck(string propertyName, object value)
		{
            if (propertyName.StartsWith("CustomDataItem."))
            {
                this.SetCustomDataItem(propertyName.Substring(15), value as string);
                return;
            }

            if ("CustomData".Equals(propertyName))
            {
                // A null CustomData written from outside ClearCustomDataItems first clears all
                // custom data items, then is still stored as null below.
                if (value == null && !_clearing)
                    ClearCustomDataItems();
            }

            if (IsTicketProperty(propertyName))
                {
                SetTicketInfo(propertyName, value);
                }
                else
                {
                base.SetPropertyWithNoCheck(propertyName, value);
            }
        }

        /// <summary>
        /// Decides which properties live on the ticket. The prefixes are compared case-sensitively,
        /// while "TermsConditions" and "CustomData" ignore case. For example, "ShipmentMethodIC"
        /// and "System.PaymentSvc" are ticket properties, "TransportLocationIC" is not, and "Note"
        /// is one only through _orderProps.
        /// </summary>
        private bool IsTicketProperty(string propertyName)
        {
            return (propertyName.StartsWith("Customer") ||
                        propertyName.StartsWith("Recipient") ||
                        propertyName.StartsWith("Shipment") ||
                        propertyName.StartsWith("Payment") ||
                        propertyName.StartsWith("System.") ||
                        propertyName.StartsWith("Custom.") ||
                        "TermsConditions".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase) ||
                        "CustomData".Equals(propertyName, StringComparison.InvariantCultureIgnoreCase))
                    || Array.IndexOf(_orderProps, propertyName) > -1;
        }

        /// <summary>
        /// Refreshes the ticket from the portal, then returns a value stored on it; the stored
        /// object is unboxed with a direct cast, so it must already have type T. Missing "System."
        /// names return default, and other names fall back to the user's "BasketInfo" persistent
        /// data converted to T, or default when that is empty.
        /// </summary>
        private T GetTicketInfo<T>(string propertyName)
        {
            ticket = PortalController.GetTicket();
            Hashtable basketProps = ticket.Items[_basketTicketPropsName] as Hashtable;
            if (basketProps != null && basketProps.ContainsKey(propertyName))
                return (T)basketProps[propertyName];

            if (propertyName.StartsWith("System."))
                return default(T);

            string value = PortalController.User.GetPersistentData("BasketInfo", propertyName);
            if (!string.IsNullOrEmpty(value))
                return TypeConverter.ChangeType<T>(value);

            return default(T);
        }

        /// <summary>
        /// Stores the value in the ticket hashtable, creating it on first use, and removes the key
        /// for null. When no ticket is available the call does nothing.
        /// </summary>
        private void SetTicketInfo(string propertyName, object value)
        {
            ticket = PortalController.GetTicket();

            if (ticket == null)
                return; //in command line on server

            Hashtable basketProps = ticket.Items[_basketTicketPropsName] as Hashtable;
            if (basketProps == null)
            {
                basketProps = new Hashtable();
                ticket.Items[_basketTicketPropsName] = basketProps;
            }
            if (value == null)
                basketProps.Remove(propertyName);
            else
                basketProps[propertyName] = value;

            // Names starting with "System." and any non-string class instance, such as a service
            // object, stay only on the ticket. Strings, value types and null are also written to
            // "BasketInfo" as text, so a DeliveryDate is persisted through ToString().
            if (propertyName.StartsWith("System.") || !(value is string) && value?.GetType().IsClass == true)
                return;

            PortalController.User.SetPersistentData("BasketInfo", propertyName, (value != null ? value.ToString() : null));
        }

        /// <summary>
        /// Every "CustomDataItem." name is reported as existing, with origin None, so the entity
        /// layer accepts it without a declared property.
        /// </summary>
        protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
        {
            if (propertyName.StartsWith("CustomDataItem."))
            {
                propertyOrigin = EntityPropertyOrigin.None;
                return true;
            }

            return base.hasProperty(propertyName, out propertyOrigin);
        }

        protected override Type GetPropertyType(string propertyName, bool checkValueTypeFirst)
        {
            // Custom data item values are always typed as string, matching how they are stored.
            if (propertyName.StartsWith("CustomDataItem."))
            {
                return typeof(string);
            }

            return base.GetPropertyType(propertyName, checkValueTypeFirst);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Tracks whether the sync handler has been removed, so repeated Dispose calls unsubscribe
        /// only once.
        /// </summary>
        private bool _isDisposed = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted: both explicit disposal and the finalizer remove the
        /// sync handler when the events service exists.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (PortalController.Events != null)
                    PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(syncFinished);
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Runs only when Dispose was not called, because Dispose suppresses finalization; it
        /// unregisters the handler the same way.
        /// </summary>
        ~QIBasket()
        {
            Dispose(false);
        }

        #endregion
    }
}
