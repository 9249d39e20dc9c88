/*
 * Works with one goods set. Initialize chooses the set, by IC/U or by goods object, together with
 * a token. The members after it take no set argument, so they work on that set. They read the
 * set's goods and definition, item price percentages and fixed-price flags, and build or parse the
 * JSON for settings and for the items picked in the basket.
 */
using FENDANIA.Portal;
using System.Collections.Generic;
using System.Data;
using TELVINIA.Utils.Data;
using System.Web;

namespace FENDANIA.Shop
{
    public interface IQIGoodsSetController
    {
        void Initialize(long goodsSetIC, int goodsSetU, TokenInfo tokenInfo);
        void Initialize(IQIGoods goodsSet, TokenInfo tokenInfo);
        DataTable GetAllSetGoods();
        DataSet GetSetDefinition();
        /// <summary>
        /// Returns decimal?, so a set item at a given order can have no percentage price.
        /// </summary>
        decimal? GetSetItemPriceAsPct(long goodsSetItemIC, int goodsSetItemU, int setItemOrder);
        string SerializeToJson(object objectToSerialize);
        string CreateDataJson(object basketInternalID, IBasketItem setBasketItem,
                              IList<IBasketItem> basketItems, bool stockFromCache);
        /// <summary>
        /// Like the overload above, and also takes the items already selected from the parsed order
        /// JSON.
        /// </summary>
        string CreateDataJson(object basketInternalID, IBasketItem setBasketItem,
                              IList<IBasketItem> basketItems,
                              List<GoodsSetOrderSerializer.Item> selectedItems, bool stockFromCache);
        string CreateSettingsJson(IDictionary<string, string> clientIDList);

        List<IQIGoods> GetSetGoods();
        GoodsSetSettingsSerializer.Root PrepareSettingsJson(IDictionary<string, string> clientIDList);
        GoodsSetSettingsSerializer.Root ParseSettingsJson(string json);
        GoodsSetOrderSerializer.SelectedValues ParseSelectedItemsJson(string json);

        bool IsFixedPriceSet { get; }
        bool IsFixedPriceItem(long itemIC, int itemU);
    }
}
