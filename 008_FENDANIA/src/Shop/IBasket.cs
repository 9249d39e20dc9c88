/*
 * Shopping basket belonging to a user: it exposes the owner, the item lines with totals and
 * discounts, lookups by goods, internal ID or parent line, and calls that add, annotate, remove,
 * clear and move lines or check whether checkout is allowed. A line can sit under another line, so
 * several queries and counts take flags that include parented lines and service lines.
 */
using FENDANIA.Portal;
using System;
using System.ComponentModel;

namespace FENDANIA.Shop
{
    public interface IBasket : IEntity, ICloneable, INotifyPropertyChanged
    {
        //User info
        IUser User { get; }

        //Basket info
        IBasketItem[] Items { get; }
        int Count { get; }
        decimal TotalPriceExclVAT { get; }
        decimal TotalPriceInclVAT { get; }
        decimal TotalQuantity { get; }
        decimal VolumeDiscountPct { get; }
        decimal OrderDiscountPct { get; }
        IBasketItem[] GetItems(bool includeParentedItems);
        IBasketItem[] GetItems(bool includeParentedItems, bool includeServices);
        IBasketItem GetItemByGoodsID(object goodsID);
        IBasketItem GetItemByGoods(IGoods goods);
        IBasketItem GetItemByInternalID(object internalID);
        /// <summary>
        /// Returns the lines under the given internal ID as a list, unlike the other queries, which
        /// return arrays.
        /// </summary>
        System.Collections.Generic.IList<IBasketItem> GetItemsByParentInternalID(object internalID);
        int GetCount(bool includeParentedItems);
        int GetCount(bool includeParentedItems, bool includeServices);

        //Basket manipulation
        IBasketItem AddItem(IGoods goods, decimal quantity, decimal price, decimal priceInclVAT, decimal vatPct, string itemNote);
        /// <summary>
        /// The arrays line up by index with goodsList, and no item note is passed.
        /// </summary>
        IBasketItem[] AddItems(IGoods[] goodsList, decimal[] quantities, decimal[] prices, decimal[] pricesInclVAT, decimal[] VATPcts);
        IBasketItem AddItem(object goodsID, decimal quantity, decimal price, decimal priceInclVAT, decimal vatPct, string itemNote);
        void SetItemNote(object goodsID, string itemNote);
        void RemoveItem(object goodsID);
        void RemoveItem(IBasketItem item);
        void RemoveAllItems();
        void RemoveChildItems(object internalID);
        
        void Clear();

        bool CanCheckout();
        /// <summary>
        /// Gives the same answer as CanCheckout() and also returns the reason text.
        /// </summary>
        bool CanCheckout(out string reason);

        void MoveBasketToUser(object newUserInternalID);
        void MoveBasketToUser(IUser user);
        void Clear(IUser user);
    }
}
