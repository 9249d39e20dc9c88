using System;
using System.Collections.Generic;
using System.Linq;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Košík uživatele: položky (IBasketItem) drží v paměti a ukládá továrnou položek košíku;
    /// přihlášený uživatel má položky podle UserID, anonymní podle SessionID tiketu. Součty
    /// a slevy košíku, kontrola před objednáním, přesun košíku jinému uživateli.
    /// </summary>
    public abstract class Basket : EntityBase, IBasket
    {
        /// <summary>
        /// Vlastnosti košíku; každé čtení vrací nové pole.
        /// </summary>
        public static string[] EntityProperties
        {
            get { return new string[] { "InternalID" }; }
        }

        /// <summary>Uživatel, jemuž košík patří.</summary>
        protected IUser user;
        /// <summary>Tiket relace uživatele (SessionID položek anonymního uživatele).</summary>
        protected IInstanceTicket ticket;
        /// <summary>Položky košíku.</summary>
        protected List<IBasketItem> itemsList = new List<IBasketItem>();
        /// <summary>Továrna položek košíku; bez ní se položky neukládají.</summary>
        protected IEntityFactory basketItemFactory;

        protected Basket()
            : this(true)
        {
        }

        /// <summary>
        /// S doInit se košík hned naplní (uživatel, tiket, položky); bez něj volá initialize potomek.
        /// </summary>
        protected Basket(bool doInit)
        {
            if (doInit)
                initialize();
        }

        #region Initialize

        /// <summary>
        /// Vlastnosti košíku, služby a položky.
        /// </summary>
        protected virtual void initialize()
        {
            propertiesList.AddRange(EntityProperties);
            itemsList.Clear();
            initializeItems();
        }

        /// <summary>
        /// Aktuální uživatel a tiket portálu a továrna položek košíku.
        /// </summary>
        protected virtual void initializeServices()
        {
            if (user == null)
                user = PortalController.GetUser();
            if (ticket == null)
                ticket = PortalController.GetTicket();
            if (basketItemFactory == null)
                basketItemFactory = EntityHelper.GetEntityFactory<IBasketItem>();
        }

        /// <summary>
        /// Načte uložené položky uživatele (anonymního podle relace).
        /// </summary>
        protected virtual void initializeItems()
        {
            initializeServices();
            if (basketItemFactory == null)
                return;
            Condition cond = createOwnerCondition();
            if (cond == null)
                return;
            IEnumerable<IBasketItem> items = basketItemFactory.GetEntities<IBasketItem>(cond, null, int.MaxValue);
            if (items != null)
                itemsList.AddRange(items);
        }

        /// <summary>
        /// Podmínka na položky tohoto košíku: UserID uživatele, u anonymního SessionID tiketu.
        /// </summary>
        private Condition createOwnerCondition()
        {
            if (user == null)
                return null;
            if (user.IsAnonymous)
                return ticket == null ? null : createRemoveAllCondition("SessionID", ticket.Id, ComparsionOperator.Equal);
            return createRemoveAllCondition("UserID", user.InternalID, ComparsionOperator.Equal);
        }

        /// <summary>
        /// Nastaví vlastnost košíku i tam, kde ji rozhraní dává jen ke čtení.
        /// </summary>
        protected void InternalSetProperty(string propertyName, object value)
        {
            SetPropertyWithNoCheck(propertyName, value);
        }

        #endregion

        #region Items

        public IUser User
        {
            get { return user; }
        }

        public IBasketItem[] Items
        {
            get { return itemsList.ToArray(); }
        }

        public int Count
        {
            get { return itemsList.Count; }
        }

        /// <summary>
        /// Položka je služba košíku (typ zboží od služeb ke zboží dál).
        /// </summary>
        protected virtual bool isServiceItem(IBasketItem item)
        {
            IGoods goods = item.Goods;
            return goods != null && goods.GoodsType >= (int)GoodsType.GoodsServiceUserCount;
        }

        public IBasketItem[] GetItems(bool includeParentedItems)
        {
            return GetItems(includeParentedItems, true);
        }

        /// <summary>
        /// Položky bez podřízených položek (sad) nebo se službami podle přání.
        /// </summary>
        public IBasketItem[] GetItems(bool includeParentedItems, bool includeServices)
        {
            return itemsList.Where(i => (includeParentedItems || i.ParentInternalID == null) &&
                (includeServices || !isServiceItem(i))).ToArray();
        }

        public int GetCount(bool includeParentedItems)
        {
            return GetItems(includeParentedItems).Length;
        }

        public int GetCount(bool includeParentedItems, bool includeServices)
        {
            return GetItems(includeParentedItems, includeServices).Length;
        }

        public virtual IBasketItem GetItemByGoodsID(object goodsID)
        {
            return itemsList.FirstOrDefault(i => i.GoodsID != null && i.GoodsID.Equals(goodsID));
        }

        public virtual IBasketItem GetItemByGoods(IGoods goods)
        {
            return goods == null ? null : GetItemByGoodsID(goods.InternalID);
        }

        public IBasketItem GetItemByInternalID(object internalID)
        {
            return itemsList.FirstOrDefault(i => i.InternalID != null && i.InternalID.Equals(internalID));
        }

        public IList<IBasketItem> GetItemsByParentInternalID(object internalID)
        {
            return itemsList.Where(i => internalID != null && internalID.Equals(i.ParentInternalID)).ToList();
        }

        public decimal TotalQuantity
        {
            get { return itemsList.Where(includeItemInTotals).Sum(i => i.Quantity); }
        }

        public virtual decimal TotalPriceExclVAT
        {
            get { return itemsList.Where(includeItemInTotals).Sum(i => i.PriceExclVAT * i.Quantity); }
        }

        public virtual decimal TotalPriceInclVAT
        {
            get { return itemsList.Where(includeItemInTotals).Sum(i => i.PriceInclVAT * i.Quantity); }
        }

        /// <summary>Objemová sleva košíku v procentech.</summary>
        public abstract decimal VolumeDiscountPct { get; }

        /// <summary>Sleva na objednávku v procentech.</summary>
        public abstract decimal OrderDiscountPct { get; }

        /// <summary>
        /// Položka se počítá do součtů košíku.
        /// </summary>
        protected virtual bool includeItemInTotals(IBasketItem basketItem)
        {
            return true;
        }

        #endregion

        #region Add

        public virtual IBasketItem AddItem(IGoods goods, decimal quantity, decimal price, decimal priceInclVAT, decimal vatPct, string itemNote)
        {
            if (goods == null)
                return null;
            IBasketItem item = AddItem(goods.InternalID, quantity, price, priceInclVAT, vatPct, itemNote);
            if (item != null)
                item.Goods = goods;
            return item;
        }

        /// <summary>
        /// Přidá zboží, nebo u zboží už v košíku nastaví množství, ceny a poznámku; množství 0
        /// položku odebere, záporné se odmítne. Položka se uloží.
        /// </summary>
        public virtual IBasketItem AddItem(object goodsID, decimal quantity, decimal price, decimal priceInclVAT, decimal vatPct, string itemNote)
        {
            if (quantity < 0 || goodsID == null)
                return null;
            IBasketItem item = GetItemByGoodsID(goodsID);
            if (quantity == 0)
            {
                if (item != null)
                    removeItem(itemsList, item);
                return null;
            }
            if (item == null)
            {
                initializeServices();
                item = user != null && user.IsAnonymous && ticket != null
                    ? new BasketItem(ticket.Id, goodsID, quantity, price, priceInclVAT, vatPct, itemNote)
                    : new BasketItem(goodsID, quantity, price, priceInclVAT, vatPct, itemNote);
                item.CreateNewId();
                if (user != null && !user.IsAnonymous)
                    item["UserID"] = user.InternalID;
                itemsList.Add(item);
            }
            else
            {
                item.Quantity = quantity;
                item.PriceExclVAT = price;
                item.PriceInclVAT = priceInclVAT;
                item.VATPct = vatPct;
                item.ItemNote = itemNote;
            }
            if (basketItemFactory != null)
                basketItemFactory.SaveEntity(item);
            return item;
        }

        public IBasketItem[] AddItems(IGoods[] goodsList, decimal[] quantities, decimal[] prices, decimal[] pricesInclVAT, decimal[] VATPcts)
        {
            List<IBasketItem> added = new List<IBasketItem>();
            for (int i = 0; i < goodsList.Length; i++)
            {
                IBasketItem item = AddItem(goodsList[i], quantities[i], prices[i], pricesInclVAT[i], VATPcts[i], null);
                if (item != null)
                    added.Add(item);
            }
            return added.ToArray();
        }

        public void SetItemNote(object goodsID, string itemNote)
        {
            IBasketItem item = GetItemByGoodsID(goodsID);
            if (item == null)
                return;
            item.ItemNote = itemNote;
            if (basketItemFactory != null)
                basketItemFactory.SaveEntity(item);
        }

        #endregion

        #region Remove

        public virtual void RemoveItem(object goodsID)
        {
            IBasketItem item = GetItemByGoodsID(goodsID);
            if (item != null)
                removeItem(itemsList, item);
        }

        public void RemoveItem(IBasketItem item)
        {
            if (item != null)
                removeItem(itemsList, item);
        }

        /// <summary>
        /// Odebere položku ze seznamu a z úložiště.
        /// </summary>
        protected virtual void removeItem(List<IBasketItem> items, IBasketItem item)
        {
            items.Remove(item);
            if (basketItemFactory != null && item.InternalID != null)
                basketItemFactory.RemoveEntity(item);
        }

        /// <summary>
        /// Odebere podřízené položky (položky sady) dané položky.
        /// </summary>
        public void RemoveChildItems(object internalID)
        {
            foreach (IBasketItem child in GetItemsByParentInternalID(internalID))
                removeItem(itemsList, child);
        }

        public void RemoveAllItems()
        {
            removeAllItems();
        }

        /// <summary>
        /// Odebere všechny položky uživatele z úložiště i z paměti.
        /// </summary>
        protected virtual void removeAllItems()
        {
            initializeServices();
            Condition cond = createOwnerCondition();
            if (basketItemFactory != null && cond != null)
                basketItemFactory.RemoveEntities(cond);
            itemsList.Clear();
        }

        /// <summary>
        /// Podmínka, podle níž se mažou položky košíku.
        /// </summary>
        protected virtual Condition createRemoveAllCondition(string columnName, object value, ComparsionOperator comparsionOperator)
        {
            return new SqlEntityCondition(columnName, value, comparsionOperator);
        }

        public void Clear()
        {
            clear();
        }

        /// <summary>
        /// Vyprázdní košík (položky).
        /// </summary>
        protected virtual void clear()
        {
            removeAllItems();
        }

        /// <summary>
        /// Vyprázdní košík daného uživatele; u jiného než vlastníka jen v úložišti.
        /// </summary>
        public virtual void Clear(IUser user)
        {
            if (user == null)
                return;
            if (this.user != null && Equals(this.user.InternalID, user.InternalID))
            {
                Clear();
                return;
            }
            if (basketItemFactory != null)
                basketItemFactory.RemoveEntities(createRemoveAllCondition("UserID", user.InternalID, ComparsionOperator.Equal));
        }

        #endregion

        #region Checkout

        public bool CanCheckout()
        {
            string reason;
            return CanCheckout(out reason);
        }

        /// <summary>
        /// Košík lze objednat, má-li položky a žádná položka objednání nebrání; reason je důvod
        /// (NoItems, PricelessItem nebo text z kontroly položky).
        /// </summary>
        public virtual bool CanCheckout(out string reason)
        {
            reason = null;
            if (GetCount(false, false) == 0)
            {
                reason = "NoItems";
                return false;
            }
            foreach (IBasketItem item in itemsList)
            {
                if (!includeItemInTotals(item))
                    continue;
                reason = canCheckoutCheckItem(item);
                if (reason != null)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Důvod, proč položka brání objednání; null, když nebrání. Zboží bez ceny (obě ceny 0)
        /// brání.
        /// </summary>
        protected virtual string canCheckoutCheckItem(IBasketItem item)
        {
            if (item.PriceExclVAT == 0m && item.PriceInclVAT == 0m && !isServiceItem(item))
                return "PricelessItem";
            return null;
        }

        #endregion

        #region Move

        public void MoveBasketToUser(object newUserInternalID)
        {
            MoveBasketToUser(EntityHelper.GetEntityById<IUser>(newUserInternalID));
        }

        /// <summary>
        /// Položky košíku převezme daný uživatel (uloží se pod jeho UserID).
        /// </summary>
        public virtual void MoveBasketToUser(IUser user)
        {
            if (user == null)
                return;
            foreach (IBasketItem item in itemsList)
            {
                item["UserID"] = user.IsAnonymous ? null : user.InternalID;
                if (basketItemFactory != null)
                    basketItemFactory.SaveEntity(item);
            }
            this.user = user;
        }

        #endregion
    }
}
