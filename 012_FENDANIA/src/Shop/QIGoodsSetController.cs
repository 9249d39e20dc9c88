/*
 * Builds the data that a client-side configurator needs to show one goods set. It loads the set's
 * definition from the database in one multi-statement query, turns the member goods into priced
 * entities, and serializes items, variants, groups, distinguishing attributes, prices and stock
 * into JSON. An instance is bound to one set through Initialize, called directly or from a
 * constructor. GetSetDefinition then fills a cached DataSet, the shared _allSetGoods list and the
 * fixed-price flag. Every later reader, including CreateDataJson, getVariants and getDistingAttrs,
 * works from those cached tables by index. Selections from the client or from the basket become
 * GoodsSetOrderSerializer values, while PrepareSettingsJson and CreateSettingsJson produce a
 * separate settings document of styles and page element ids.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using Newtonsoft.Json;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Reprezentuje controller sestav
    /// </summary>
    public class QIGoodsSetController : IQIGoodsSetController, IRequiresNewInstance
    {
        /// <summary>
        /// A non-zero value marks the instance as bound to a set. checkInit and Initialize both
        /// test it, and together with _goodsSetU it is written directly into the SQL text of both
        /// queries.
        /// </summary>
        private long _goodsSetIC;
        private int _goodsSetU;
        private TokenInfo _tokenInfo;

        /// <summary>
        /// Taken from the configuration value "FixedSetPriceItemICU" during Initialize. It stays 0
        /// when that value is empty, and 0 turns off all fixed-price handling, because
        /// IsFixedPriceItem and GetSetDefinition both require it to be greater than 0.
        /// </summary>
        private long _fixedPriceItemIC;
        private int _fixedPriceItemU;

        /// <summary>
        /// Built by GetSetDefinition from table 3, with one entry per goods row and its
        /// SetItemOrder. Direct members carry their relation order and goods reached through a
        /// representative carry -9999999. CreateDataJson and getVariants look goods up here, and
        /// the stock refresh may replace an entry's Goods with a cached entity.
        /// </summary>
        private List<GoodsSetDataSerializer.SetGoods> _allSetGoods;
        /// <summary>
        /// Group keys in "IC,U" text form, trimmed, from the semicolon-separated configuration
        /// value "GoodsSetSingleItemSelectionGroups". Null when that value is empty, in which case
        /// no group gets single selection.
        /// </summary>
        private List<string> _singleItemSelectionGroups;

        /// <summary>
        /// Set only by GetSetDefinition: true when the configured fixed-price item is among the
        /// loaded set goods. Read through IsFixedPriceSet, which loads the definition first when
        /// needed.
        /// </summary>
        private bool _isFixedPriceSet = false;

        // DataSet definuje sestavu
        private DataSet _cachedSetDefinition = null;

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public QIGoodsSetController()
        {
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public QIGoodsSetController(long goodsSetIC, int goodsSetU, TokenInfo tokenInfo)
        {
            // Binds the new instance at once, so the configuration is read here, and a later
            // Initialize with a different set throws.
            Initialize(goodsSetIC, goodsSetU, tokenInfo);
        }

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public QIGoodsSetController(IQIGoods goodsSet, TokenInfo tokenInfo)
        {
            // Only goods whose GoodsType equals GoodsType.GoodsSet are accepted. A null argument
            // gets the same exception rather than a null reference error.
            if (goodsSet == null || goodsSet.GoodsType != (int)GoodsType.GoodsSet)
                throw new Exception("Goods is not of the set type.");

            Initialize(goodsSet.IC, goodsSet.U, tokenInfo);
        }

        /// <summary>
        /// Unlike the constructor that takes IQIGoods, this overload does not check the goods type.
        /// A null goodsSet fails when its IC is read.
        /// </summary>
        public void Initialize(IQIGoods goodsSet, TokenInfo tokenInfo)
        {
            Initialize(goodsSet.IC, goodsSet.U, tokenInfo);
        }

        public void Initialize(long goodsSetIC, int goodsSetU, TokenInfo tokenInfo)
        {
            // Re-initialising a bound instance with IC 0 and U 0 only swaps the token info and
            // keeps the cached definition, so the same controller can render under another token.
            // Example: bound to (100, 1), Initialize(0, 0, t) stores t and returns.
            if (_goodsSetIC != 0 && goodsSetIC == 0 && goodsSetU == 0)
            {
                _tokenInfo = tokenInfo;
                return;
            }

            // Binding an already bound instance to another set is refused. Calling again with the
            // same IC and U falls through, clears the cache and re-reads the configuration.
            if (_goodsSetIC != 0 && (goodsSetIC != _goodsSetIC || goodsSetU != _goodsSetU))
                throw new Exception(string.Format("Instance of controller already initialized with goods set {0},{1}.", _goodsSetIC, _goodsSetU));

            _goodsSetIC = goodsSetIC;
            _goodsSetU = goodsSetU;
            _tokenInfo = tokenInfo;
            // Clearing the cache forces the next GetSetDefinition to query again, which also
            // rebuilds _allSetGoods and recomputes _isFixedPriceSet.
            _cachedSetDefinition = null;

            var fixedItemIDStr = PortalController.Configuration.GetConfigurationValue("FixedSetPriceItemICU");

            if (!string.IsNullOrEmpty(fixedItemIDStr))
            {
                // The configured text is split into the fixed-price item's IC and U by
                // PortalUtils.SplitICU.
                PortalUtils.SplitICU(fixedItemIDStr, out _fixedPriceItemIC, out _fixedPriceItemU);
            }

            var singleItemSelectionGroups = PortalController.Configuration.GetConfigurationValue("GoodsSetSingleItemSelectionGroups");

            if (!string.IsNullOrEmpty(singleItemSelectionGroups))
            {
                // Example: "12,1; 15,2" splits into "12,1" and " 15,2". The trim loop turns the
                // second entry into "15,2", so it matches the "{IC},{U}" key that CreateDataJson
                // builds for each group.
                _singleItemSelectionGroups = new List<string>(singleItemSelectionGroups.Split(';'));

                for (int i = 0; i < _singleItemSelectionGroups.Count; i++)
                {
                    _singleItemSelectionGroups[i] = _singleItemSelectionGroups[i].Trim();
                }
            }
        }

        /// <summary>
        /// A new helper for each query; callers dispose of it with using.
        /// </summary>
        private SqlHelper getSqlHelper()
        {
            return new SqlHelper(PortalController.Settings.ConnectionString);
        }

        /// <summary>
        /// Guards the public readers that need a bound set. GetSetDefinition itself does not call
        /// it.
        /// </summary>
        private void checkInit()
        {
            if (_goodsSetIC == 0)
                throw new Exception("GoodsSetController not initialized.");
        }

        /// <summary>
        /// Vrací všechny položky sestavy, včetně varianty
        /// </summary>
        /// <returns>Data DataTable</returns>
        public DataTable GetAllSetGoods()
        {
            // When the full definition is already cached, this returns its goods table (index 3).
            // Otherwise it runs only the goods query below and does not fill the cache, so
            // _allSetGoods and the fixed-price flag stay unset.
            checkInit();

            if (_cachedSetDefinition != null)
                return _cachedSetDefinition.Tables[3];

            // kód pro obrázky ->
            string imageItemSearchCode = "MainPicture";

            // When present, the token property replaces the default "MainPicture" search code used
            // to count pictures. GetSetDefinition and getPictureUrl apply the same override.
            if (_tokenInfo != null && _tokenInfo.HasProperty("ImageItemSearchCode"))
            {
                imageItemSearchCode = _tokenInfo.GetPropertyValue("ImageItemSearchCode");
            }

            // The first branch returns the goods directly related to the set, with their
            // SetItemOrder. The second returns goods whose representative is a set member, tagged
            // with -9999999 so they sort before all members. HasPicture counts each goods'
            // attachments with the chosen search code; getPictureUrl later treats a count below 1
            // as no picture.
            string sql = $@"
select * 
from
(
select s.[SetItemOrder], g.*,
       (select count(*) from qi_GoodsAttachments inner join qi_GoodsAttachmentRelations rel on rel.AttachmentIC = IC and rel.AttachmentU = U where rel.[GoodsIC] = g.IC and rel.[GoodsU] = g.U and [SearchCode] = {SqlHelper.MakeSQLValue(imageItemSearchCode)}) HasPicture 
from qi_Goods g
inner join qi_GoodsSetRelations s on s.GoodsItemIC = g.IC and s.GoodsItemU = g.U
where s.GoodsSetIC = {_goodsSetIC} and s.GoodsSetU = {_goodsSetU}

union all 

select -9999999, g.*,
       (select count(*) from qi_GoodsAttachments inner join qi_GoodsAttachmentRelations rel on rel.AttachmentIC = IC and rel.AttachmentU = U where rel.[GoodsIC] = g.IC and rel.[GoodsU] = g.U and [SearchCode] = {SqlHelper.MakeSQLValue(imageItemSearchCode)}) HasPicture 
from qi_Goods g
inner join qi_GoodsSetRelations s on s.GoodsItemIC = g.RepresentativeIC and s.GoodsItemU = g.RepresentativeU
where s.GoodsSetIC = {_goodsSetIC} and s.GoodsSetU = {_goodsSetU}
) tbl
order by [SetItemOrder], Name

";

            DataSet ds;

            using (SqlHelper hlp = getSqlHelper())
            {
                ds = hlp.ExecSqlDataSet(sql);
            }

            // This query produces a single result set, so index 0 here has the same columns as
            // table 3 of the full definition.
            return ds.Tables[0];
        }

        /// <summary>
        /// Vrací definici sestavy
        /// </summary>
        /// <returns>Data DataSet obsahující 8 tabulek</returns>
        public DataSet GetSetDefinition()
        {
            // Served from the cache after the first load. Until then, each call repeats the query
            // and rebuilds the goods list.
            if (_cachedSetDefinition != null)
                return _cachedSetDefinition;

            // kód pro obrázky ->
            string imageItemSearchCode = "MainPicture";

            if (_tokenInfo != null && _tokenInfo.HasProperty("ImageItemSearchCode"))
            {
                imageItemSearchCode = _tokenInfo.GetPropertyValue("ImageItemSearchCode");
            }

            // kód pro obrázky <-

            string sql = string.Format(@"
select * 
into #GoodsTable
from
(
select s.SetItemOrder, g.*,
       (select count(*) from qi_GoodsAttachments inner join qi_GoodsAttachmentRelations rel on rel.AttachmentIC = IC and rel.AttachmentU = U where rel.GoodsIC = g.IC and rel.GoodsU = g.U and SearchCode = {2}) HasPicture 
from qi_Goods g
inner join qi_GoodsSetRelations s on s.GoodsItemIC = g.IC and s.GoodsItemU = g.U
where s.GoodsSetIC = {0} and s.GoodsSetU = {1}

union all 

select -9999999, g.*,
       (select count(*) from qi_GoodsAttachments inner join qi_GoodsAttachmentRelations rel on rel.AttachmentIC = IC and rel.AttachmentU = U where rel.GoodsIC = g.IC and rel.GoodsU = g.U and SearchCode = {2}) HasPicture 
from qi_Goods g
inner join qi_GoodsSetRelations s on s.GoodsItemIC = g.RepresentativeIC and s.GoodsItemU = g.RepresentativeU
where s.GoodsSetIC = {0} and s.GoodsSetU = {1}
) tbl
order by SetItemOrder, Name


-- 1. zboží sestavy
SELECT *
FROM qi_Goods where IC = {0} and U= {1}

-- 2. definice sestavy
SELECT * 
FROM qi_GoodsSetRelations 
WHERE GoodsSetIC = {0} AND GoodsSetU = {1}
ORDER BY SetItemOrder


-- 3. skupiny položek sestav
SELECT gset.SetItemOrder, gg.IC, gg.U, gg.GroupName
FROM qi_GoodsSetItemGroups gg
INNER JOIN qi_GoodsSetRelations gset ON gset.SetItemGroupIC = gg.IC AND gset.SetItemGroupU = gg.U
WHERE GoodsSetIC = {0} AND GoodsSetU = {1}
ORDER BY gset.SetItemOrder


-- 4. zboží v sestavě včetně variant
SELECT * FROM #GoodsTable


-- 5. nekompatibilní zboží
SELECT DISTINCT ig.*
FROM qi_IncompatibleGoods ig
INNER JOIN #GoodsTable gt ON ((gt.IC = ig.GoodsIC AND gt.U = ig.GoodsU) OR (gt.IC = ig.IncompatibleGoodsIC AND gt.U = ig.IncompatibleGoodsU))


-- 6. atributy ve skupině
SELECT DISTINCT gt.IC GoodsIC, gt.U GoodsU, gdag.IC, gdag.U, gdag.DistingAttrGroupIC, gdag.DistingAttrGroupU, gdag.AttributeIC, gdag.AttributeU, gdag.AffectsSetPicture,
(SELECT TOP 1 [Text] FROM qi_UITexts WHERE IC = gdag.AttributeIC AND U = gdag.AttributeU) Name,
gdag.Name GroupName, gdag.InputValueType, gdag.ParentIC, gdag.ParentU, gdag.DefaultValueIC, gdag.DefaultValueU, gdag.Hidden 
FROM dbo.[qi_GoodsDistingAttrGroups] gdag
INNER JOIN #GoodsTable gt ON gdag.DistingAttrGroupIC = gt.DistingAttrGroupIC AND gdag.DistingAttrGroupU = gt.DistingAttrGroupU


-- 7. atributy pokud InputValueType = 0 nebo 1
SELECT DISTINCT * FROM (
SELECT gt.IC GoodsIC, gt.U GoodsU, v.IC, v.U, v.AttributeIC, v.AttributeU, v.Value, v.DisplayValue
FROM dbo.[qi_GoodsDistingAttrGroups] g
INNER JOIN qi_DistingAttrValues v ON v.AttributeIC = g.AttributeIC AND v.AttributeU = g.AttributeU
INNER JOIN #GoodsTable gt ON g.DistingAttrGroupIC = gt.DistingAttrGroupIC AND g.DistingAttrGroupU = gt.DistingAttrGroupU
WHERE g.InputValueType = 0 OR g.InputValueType = 1

UNION ALL

-- atributy pokud InputValueType = 2
SELECT gt.IC GoodsIC, gt.U GoodsU, v.IC, v.U, v.AttributeIC, v.AttributeU, v.Value, v.DisplayValue
FROM dbo.[qi_GoodsDistingAttrGroups] g
INNER JOIN qi_DistingAttrValues v ON v.AttributeIC = g.AttributeIC and v.AttributeU = g.AttributeU
INNER JOIN qi_GoodsDistingAttrValues gv ON gv.ValueIC = v.IC AND gv.ValueU = v.U
INNER JOIN #GoodsTable gt ON g.DistingAttrGroupIC = gt.DistingAttrGroupIC AND g.DistingAttrGroupU = gt.DistingAttrGroupU
WHERE g.InputValueType = 2 AND gv.DistingAttrGroupValueIC = gt.DistingAttrGroupValueIC AND gv.DistingAttrGroupValueU = gt.DistingAttrGroupValueU
) t1

-- 8.relace mezi atributama, pokud ParentIC <> null
SELECT DISTINCT v.IC, v.U, v.AttributeIC, v.AttributeU, rel.ParentValueIC, rel.ParentValueU
FROM dbo.[qi_GoodsDistingAttrGroups] g
INNER JOIN qi_DistingAttrValues v ON v.AttributeIC = g.AttributeIC AND v.AttributeU = g.AttributeU
INNER JOIN qi_DistingAttrValueRelations rel ON rel.ValueIC = v.IC AND rel.ValueU = v.U
INNER JOIN #GoodsTable gt ON g.DistingAttrGroupIC = gt.DistingAttrGroupIC AND g.DistingAttrGroupU = gt.DistingAttrGroupU

DROP TABLE #GoodsTable
", _goodsSetIC, _goodsSetU, SqlHelper.MakeSQLValue(imageItemSearchCode));

            // The SELECT INTO statement returns no result set. The eight SELECTs after it
            // therefore arrive as tables 0 to 7, in the order of their numbered SQL comments: set
            // goods, relations, item groups, goods with variants, incompatible pairs, attributes
            // per group, attribute values, and value relations.
            DataSet tset = null;

            using (SqlHelper hlp = getSqlHelper())
            {
                SqlHelper.MultiProblemHandledQuery(delegate
                   {
                       tset = hlp.ExecSqlDataSet(sql);
                   });
            }

            // The cache is stored before the goods list is built. From here on, GetSetDefinition,
            // GetAllSetGoods and IsFixedPriceSet all serve this DataSet.
            _cachedSetDefinition = tset;

            // Table 3 holds the #GoodsTable rows, both direct members and representative-linked
            // goods, each led by its SetItemOrder column.
            DataTable goodsTable = tset.Tables[3];

            // When no property mapper exists for IGoods, values are set through the goods indexer
            // instead.
            var _emptyGoods = EntityHelper.GetEntityPropertyMapper<IGoods>();

            _allSetGoods = new List<GoodsSetDataSerializer.SetGoods>();

            List<IGoods> allGoods = new List<IGoods>();
            List<decimal> quantities = new List<decimal>();

            foreach (DataRow row in goodsTable.Rows)
            {
                var goods = new QIGoods();
                // The entity is flagged while the columns are copied in, then reset to
                // DiscardChanges with IsModified false. The loaded values therefore start out as
                // the entity's unmodified state.
                goods.State |= EntityState.SetAsUndefined;
                // Column 0 is the SetItemOrder from the query, not a goods field. It is skipped
                // here and read separately when the SetGoods entry is created.
                for (int i = 1; i < goodsTable.Columns.Count; i++)
                {
                    if (_emptyGoods != null)
                    {
                        _emptyGoods.SetProperty(goods, goodsTable.Columns[i].ColumnName, row[i]);
                    }
                    else
                    {
                        goods[goodsTable.Columns[i].ColumnName] = row[i];
                    }
                }
                goods.State = EntityState.DiscardChanges;
                goods.IsModified = false;
                allGoods.Add(goods);
                // Each goods gets quantity 0 in the parallel list, so the goods list and the
                // quantity list stay the same length for the price lookup.
                quantities.Add(0m);

                // The order is cast straight to int, so the -9999999 tag of representative-linked
                // goods is kept in the entry and getVariants can select by it.
                _allSetGoods.Add(new GoodsSetDataSerializer.SetGoods((int)row[0], goods));
            }

            // Organization prices and main pictures are filled for all goods with one call each.
            // When there are no rows, both calls are skipped.
            if (allGoods.Count > 0)
            {
                ShopController.Goods.GetGoodsOrganizationPricesInfo(allGoods, quantities, PortalController.User.CurrentUser);
                ShopController.Goods.FillGoodsMainPictures(allGoods);
            }

            // Without a configured fixed-price item, the flag keeps its previous value, which is
            // false for a new instance.
            if (_fixedPriceItemIC > 0)
            {
                _isFixedPriceSet = _allSetGoods.Exists(x => x.Goods.IC == _fixedPriceItemIC && x.Goods.U == _fixedPriceItemU);
            }

            return tset;
        }

        /// <summary>
        /// Vrací cenu komponenty sestavy (v procentech).
        /// </summary>
        public decimal? GetSetItemPriceAsPct(long goodsSetItemIC, int goodsSetItemU, int setItemOrder)
        {
            // Looks the component up in the relation table by goods IC, U and SetItemOrder
            // together, because the same goods can appear at several orders.
            checkInit();

            DataTable tInfoTbl = GetSetDefinition().Tables[1];

            // SingleOrDefault expects at most one matching relation row and throws when two match.
            DataRow drInfo = tInfoTbl.AsEnumerable().SingleOrDefault(
                delegate(DataRow x) { return x.Field<long>("GoodsItemIC").Equals(goodsSetItemIC) && x.Field<int>("GoodsItemU").Equals(goodsSetItemU) && x.Field<int>("SetItemOrder").Equals(setItemOrder); });

            // Returns null both when no row matches and when the row's PriceAsPct is a database
            // null.
            return (drInfo == null ? null : drInfo.Field<decimal?>("PriceAsPct"));
        }

        /// <summary>
        /// Convenience overload for callers that have no client selections.
        /// </summary>
        public string CreateDataJson(object basketInternalID, IBasketItem setBasketItem, IList<IBasketItem> basketItems, bool stockFromCache)
        {
            return CreateDataJson(basketInternalID, setBasketItem, basketItems, null, stockFromCache);
        }

        /// <summary>
        /// The arguments select one of three modes. A non-empty selectedItems list wins and
        /// discards basketItems. A non-null basketInternalID with basket items rebuilds the
        /// selection from the basket. A null basketInternalID with basket items shows only the
        /// goods found in the basket. The result is the JSON of a GoodsSetDataSerializer.Root.
        /// </summary>
        public string CreateDataJson(object basketInternalID, IBasketItem setBasketItem, IList<IBasketItem> basketItems, List<GoodsSetOrderSerializer.Item> selectedItems, bool stockFromCache)
        {
            string json;

            // Loading the definition here also ensures that _allSetGoods and _isFixedPriceSet are
            // filled before the loops below read them.
            DataSet tset = GetSetDefinition();
            DataTable setGoodsTable = tset.Tables[0];
            DataTable setGoodsRelTbl = tset.Tables[1];
            DataTable setItemGroupsTbl = tset.Tables[2];
            DataTable incompatibleItemsTbl = tset.Tables[4];
            DataTable distingAttrsInGroupTbl = tset.Tables[5];
            DataTable distingAttrsTbl = tset.Tables[6];
            DataTable distingAttrValueRelations = tset.Tables[7];

            GoodsSetOrderSerializer.SelectedValues selValues = null;
            bool hasSelectedItems = selectedItems != null && selectedItems.Count > 0;
            // A client selection replaces any basket data. The later basket-matching steps then
            // see no basket items, and selValues starts as a copy of the given list.
            if (hasSelectedItems)
            {
                basketItems = null;
                selValues = new GoodsSetOrderSerializer.SelectedValues();
                selValues.Items = new List<GoodsSetOrderSerializer.Item>(selectedItems);
            }
            bool hasBasketItems = basketItems != null && basketItems.Count > 0;
            // Filtering by basket contents happens only when no basket id is given. With an id,
            // the basket items feed the selected values instead.
            bool serializeBasketItems = basketInternalID == null && hasBasketItems;
            decimal setQuantity = 1m;

            // For a set already in the basket, the set's own basket item gives setQuantity, which
            // is used below to turn basket quantities into per-set quantities. When that item
            // can't be found, setQuantity stays 1.
            if (basketInternalID != null && !hasSelectedItems)
            {
                selValues = new GoodsSetOrderSerializer.SelectedValues();

                // The Items list is created only when basket items exist; the matching loop below
                // adds to it under the same condition.
                if (hasBasketItems)
                {
                    selValues.Items = new List<GoodsSetOrderSerializer.Item>();
                }

                IBasketItem setBasketItem1 = setBasketItem;
                if (setBasketItem1 == null)
                    setBasketItem1 = ShopController.Basket.GetBasket().GetItemByInternalID(basketInternalID);

                if (setBasketItem1 != null)
                    setQuantity = setBasketItem1.Quantity;
            }

            // Built from the first row of table 0, the set's own goods record. The query must
            // return that row, since Rows[0] has no fallback.
            QIGoods setGoods = new QIGoods();
            for (int j = 0; j < setGoodsTable.Columns.Count; j++)
            {
                setGoods[setGoodsTable.Columns[j].ColumnName] = setGoodsTable.Rows[0][j];
            }

            // The set's prices are read once and used both for the root and for the fixed-price
            // item.
            GoodsSetDataSerializer.SetPrice setPrice = new GoodsSetDataSerializer.SetPrice();
            setPrice.BasicPrice = setGoods.GetEntityProperty<decimal>("BasicPrice");
            setPrice.BasicPriceInclVat = setGoods.GetEntityProperty<decimal>("BasicPriceInclVAT");
            setPrice.BasicPriceExclVat = setGoods.GetEntityProperty<decimal>("BasicPriceExclVAT");
            setPrice.DealerPrice = setGoods.GetEntityProperty<decimal>("DealerPrice");
            setPrice.DealerPriceInclVat = setGoods.GetEntityProperty<decimal>("DealerPriceInclVAT");
            setPrice.DealerPriceExclVat = setGoods.GetEntityProperty<decimal>("DealerPriceExclVAT");
            setPrice.PartnerPrice = setGoods.GetEntityProperty<decimal>("OrgPrice");
            setPrice.PartnerPriceInclVat = setGoods.GetEntityProperty<decimal>("OrgPriceInclVAT");
            setPrice.PartnerPriceExclVat = setGoods.GetEntityProperty<decimal>("OrgPriceExclVAT");
            setPrice.Price = setGoods.GetEntityProperty<decimal>("Price");
            setPrice.PriceInclVat = setGoods.GetEntityProperty<decimal>("PriceInclVAT");
            setPrice.PriceExclVat = setGoods.GetEntityProperty<decimal>("PriceExclVAT");
            setPrice.PromotionPrice = setGoods.GetEntityProperty<decimal>("PromotionPrice");
            setPrice.PromotionPriceInclVat = setGoods.GetEntityProperty<decimal>("PromotionPriceInclVAT");
            setPrice.PromotionPriceExclVat = setGoods.GetEntityProperty<decimal>("PromotionPriceExclVAT");

            List<string[]> incompItems = new List<string[]>();
            // Each incompatible row becomes a pair of "IC,U" strings, from its first four columns
            // read by position. Example: values 10, 1, 20, 1 give ["10,1", "20,1"].
            for (int i = 0; i < incompatibleItemsTbl.Rows.Count; i++)
            {
                DataRow row = incompatibleItemsTbl.Rows[i];
                string[] incomp = new string[]{string.Format("{0},{1}",row[0],row[1].ToString()) , string.Format("{0},{1}",row[2],row[3].ToString())};
                incompItems.Add(incomp);
            }

            List<GoodsSetDataSerializer.Group> groups = new List<GoodsSetDataSerializer.Group>();
            // A group with IC 0, U 0 and order 0 collects the items that have no group.
            groups.Add(new GoodsSetDataSerializer.Group(0, 0, 0, ""));

            long groupIC = 0;
            int groupU = 0;
            // The group rows come ordered by SetItemOrder. Consecutive rows of the same group
            // collapse into one Group, but a group that reappears after another group gets a
            // second Group object with the later order. Example: group A at orders 1 and 2, B at
            // 3, and A at 4 yield A(1), B(3), A(4).
            foreach (DataRow row in setItemGroupsTbl.Rows)
            {
                long setItemGroupIC = (long)row["IC"];
                int setItemGroupU = (int)row["U"];
                int setItemOrder = (int)row["SetItemOrder"];
                string groupName = row["GroupName"] as string;

                if (setItemGroupIC == groupIC && setItemGroupU == groupU)
                    continue;

                groupIC = setItemGroupIC;
                groupU = setItemGroupU;

                GoodsSetDataSerializer.Group grp = new GoodsSetDataSerializer.Group(setItemGroupIC, setItemGroupU, setItemOrder, groupName);

                // A group is marked for single selection when its "IC,U" key is in the configured
                // list.
                if (_singleItemSelectionGroups != null)
                {
                    if (_singleItemSelectionGroups.IndexOf(string.Format("{0},{1}", setItemGroupIC, setItemGroupU)) > -1)
                        grp.SingleItemSelection = true;
                }

                groups.Add(grp);
            }

            // Walks the relation rows of table 1 in SetItemOrder and produces one item for each
            // relation whose goods was loaded.
            foreach (DataRow row in setGoodsRelTbl.Rows)
            {
                var goodsItemIC = row.Field<long>("GoodsItemIC");
                var goodsItemU = row.Field<int>("GoodsItemU");

                // In basket display mode, relations whose goods is not in the basket are left out.
                if (serializeBasketItems)
                {
                    var basketItems2 = basketItems.Where(x => ((IQIGoods)x.Goods).Equals(goodsItemIC, goodsItemU)).ToList();
                    if (basketItems2.Count == 0)
                    {
                        continue;
                    }
                }

                // Takes the first loaded entry with the relation's goods IC and U. A relation with
                // no loaded goods produces no item.
                var setGoodsItem = _allSetGoods.FirstOrDefault(x => x.Goods.IC == goodsItemIC && x.Goods.U == goodsItemU);

                if (setGoodsItem != null)
                {
                    var item = new GoodsSetDataSerializer.Item(goodsItemIC, goodsItemU);
                    item.GoodsType = setGoodsItem.Goods.GoodsType;
                    item.StockItem = setGoodsItem.Goods.StockItem;
                    item.Name = setGoodsItem.Goods.Name;

                    // For goods of type GoodsSetWithVariantGroups, the name stays the goods name
                    // here; getVariants may later replace it from the DisplayTemplate.
                    if (setGoodsItem.Goods.GoodsType != (int)GoodsType.GoodsSetWithVariantGroups)
                    {
                        // DisplayAttr takes precedence over DisplayTemplate. A "Goods." prefix is
                        // removed, so "Goods.Code" reads the property "Code". An empty property
                        // value keeps the goods name.
                        if (!string.IsNullOrEmpty(_tokenInfo?.GetPropertyValue("DisplayAttr")))
                        {
                            var displayAttr = _tokenInfo.GetPropertyValue("DisplayAttr");

                            if (displayAttr.StartsWith("Goods.", StringComparison.InvariantCultureIgnoreCase))
                            {
                                displayAttr = displayAttr.Substring("Goods.".Length);
                            }

                            var val = setGoodsItem.Goods.GetEntityProperty(displayAttr);

                            if (val != null && !string.IsNullOrEmpty(val.ToString()))
                                item.Name = val.ToString();
                        }
                        else if (!string.IsNullOrEmpty(_tokenInfo?.GetPropertyValue("DisplayTemplate")))
                        {
                            item.Name = ProcessTemplate(_tokenInfo, setGoodsItem.Goods);
                        }
                    }

                    // Without a DetailOpenType, the open type is "LightBox". That type, compared
                    // case-insensitively, appends "?ContentPaneOnly=1" to the detail link.
                    var openType = _tokenInfo?.GetPropertyValue("DetailOpenType") ?? "LightBox";
                    item.Url = ShopUtils.CreateDetailLink(setGoodsItem.Goods, null) + ("LightBox".Equals(openType, StringComparison.InvariantCultureIgnoreCase) ? "?ContentPaneOnly=1" : "");
                    item.SetItemOrder = row.Field<int>("SetItemOrder");
                    item.AffectsSetPicture = Tools.ToBool(row["AffectsSetPicture"]);
                    item.Required = Tools.ToBool(row["Required"]);

                    // The relation's default flag is used only when no selection is being
                    // restored; with a selection, the defaults come from selValues instead.
                    if (!row.IsNull("DefaultSelected") && selValues == null)
                        item.Default = Tools.ToBool(row["DefaultSelected"]);

                    bool uploadPictureUrl = false;

                    // 0 gives "text", 1 gives "picture" and 2 gives "textAndPicture". The two
                    // picture styles also request a picture URL, and any other value throws. A
                    // null ItemDisplayType leaves DisplayStyle unset and requests no picture.
                    if (!row.IsNull("ItemDisplayType"))
                    {
                        switch (row.Field<int>("ItemDisplayType"))
                        {
                            case 0:
                                item.DisplayStyle = "text";
                                break;
                            case 1:
                                item.DisplayStyle = "picture";
                                uploadPictureUrl = true;
                                break;
                            case 2:
                                item.DisplayStyle = "textAndPicture";
                                uploadPictureUrl = true;
                                break;
                            default:
                                throw new DisplayableException("Invalid ItemDisplayType: " + row["ItemDisplayType"]?.ToString());
                        }
                    }

                    if (uploadPictureUrl)
                    {
                        item.PictureUrl = getPictureUrl(setGoodsItem.Goods);
                    }

                    if (_tokenInfo != null)
                    {
                        if (_tokenInfo.HasProperty("ShortDetailTemplate"))
                        {
                            // Unless HasMainPicture already holds "1", it is filled from the
                            // HasPicture count before the short-detail template is rendered.
                            if (!"1".Equals(setGoodsItem.Goods["HasMainPicture"]))
                                setGoodsItem.Goods["HasMainPicture"] = setGoodsItem.Goods["HasPicture"];

                            var th = new TemplateHelper(_tokenInfo, _tokenInfo.GetPropertyValue("ShortDetailTemplate"));
                            th.AddEntity("Goods", setGoodsItem.Goods);
                            item.ShortDetail = th.ProcessAsHtml();
                        }
                    }

                    // In a fixed-price set every item is priced by value. The fixed-price item
                    // carries all fifteen price fields of the set itself, and every other item
                    // carries 0 in all of them.
                    if (_isFixedPriceSet)
                    {
                        item.PriceType = "value";

                        if (goodsItemIC == _fixedPriceItemIC && goodsItemU == _fixedPriceItemU)
                        {
                            item.BasicPrice = setPrice.BasicPrice;
                            item.BasicPriceInclVat = setPrice.BasicPriceInclVat;
                            item.BasicPriceExclVat = setPrice.BasicPriceExclVat;
                            item.DealerPrice = setPrice.DealerPrice;
                            item.DealerPriceInclVat = setPrice.DealerPriceInclVat;
                            item.DealerPriceExclVat = setPrice.DealerPriceExclVat;
                            item.PartnerPrice = setPrice.PartnerPrice;
                            item.PartnerPriceInclVat = setPrice.PartnerPriceInclVat;
                            item.PartnerPriceExclVat = setPrice.PartnerPriceExclVat;
                            item.Price = setPrice.Price;
                            item.PriceInclVat = setPrice.PriceInclVat;
                            item.PriceExclVat = setPrice.PriceExclVat;
                            item.PromotionPrice = setPrice.PromotionPrice;
                            item.PromotionPriceInclVat = setPrice.PromotionPriceInclVat;
                            item.PromotionPriceExclVat = setPrice.PromotionPriceExclVat;
                        }
                        else
                        {
                            item.Price = item.PriceInclVat = item.PriceExclVat =
                            item.BasicPrice = item.BasicPriceInclVat = item.BasicPriceExclVat =
                            item.DealerPrice = item.DealerPriceInclVat = item.DealerPriceExclVat =
                            item.PartnerPrice = item.PartnerPriceInclVat = item.PartnerPriceExclVat =
                            item.PromotionPrice = item.PromotionPriceInclVat = item.PromotionPriceExclVat = 0m;
                        }
                    }
                    else if (row.IsNull("PriceAsPct"))
                    {
                        // Without a percentage, the item is priced by value from its own goods
                        // prices, which GetSetDefinition filled through the organization price
                        // lookup.
                        IQIGoods goods = setGoodsItem.Goods;
                        item.PriceType = "value";
                        item.BasicPrice = goods.GetEntityProperty<decimal>("BasicPrice");
                        item.BasicPriceInclVat = goods.GetEntityProperty<decimal>("BasicPriceInclVAT");
                        item.BasicPriceExclVat = goods.GetEntityProperty<decimal>("BasicPriceExclVAT");
                        item.DealerPrice = goods.GetEntityProperty<decimal>("DealerPrice");
                        item.DealerPriceInclVat = goods.GetEntityProperty<decimal>("DealerPriceInclVAT");
                        item.DealerPriceExclVat = goods.GetEntityProperty<decimal>("DealerPriceExclVAT");
                        item.PartnerPrice = goods.GetEntityProperty<decimal>("OrgPrice");
                        item.PartnerPriceInclVat = goods.GetEntityProperty<decimal>("OrgPriceInclVAT");
                        item.PartnerPriceExclVat = goods.GetEntityProperty<decimal>("OrgPriceExclVAT");
                        item.Price = goods.GetEntityProperty<decimal>("Price");
                        item.PriceInclVat = goods.GetEntityProperty<decimal>("PriceInclVAT");
                        item.PriceExclVat = goods.GetEntityProperty<decimal>("PriceExclVAT");
                        item.PromotionPrice = goods.GetEntityProperty<decimal>("PromotionPrice");
                        item.PromotionPriceInclVat = goods.GetEntityProperty<decimal>("PromotionPriceInclVAT");
                        item.PromotionPriceExclVat = goods.GetEntityProperty<decimal>("PromotionPriceExclVAT");
                    }
                    else
                    {
                        // With a percentage, all fifteen price fields carry the percentage itself.
                        // Example: PriceAsPct 10 gives Price 10, BasicPriceInclVat 10 and so on,
                        // and PriceType "percent" marks them as percentages.
                        item.PriceType = "percent";
                        item.Price = row.Field<decimal>("PriceAsPct");

                        item.PriceInclVat = item.PriceExclVat = item.Price =
                        item.BasicPrice = item.BasicPriceInclVat = item.BasicPriceExclVat =
                        item.DealerPrice = item.DealerPriceInclVat = item.DealerPriceExclVat =
                        item.PartnerPrice = item.PartnerPriceInclVat = item.PartnerPriceExclVat =
                        item.PromotionPrice = item.PromotionPriceInclVat = item.PromotionPriceExclVat = item.Price;
                    }

                    // Quantities stay null when the relation leaves them empty, and null values
                    // are then omitted from the JSON.
                    item.MinQuantity = row.Field<decimal?>("MinQuantity");
                    item.MaxQuantity = row.Field<decimal?>("MaxQuantity");
                    item.DefaultQuantity = row.Field<decimal?>("Quantity");

                    // IndividualQuantity is set only when the column has a value.
                    if (!row.IsNull("IndQuantity"))
                        item.IndividualQuantity = (Tools.ToBool(row["IndQuantity"]));

                    item.ShowOnlyOptionalItems = Tools.StringToBool(_tokenInfo.GetPropertyValue("ShowOnlyOptionalItems", true));

                    // Variants are built only for variant-group goods. An empty list becomes null,
                    // so the serializer omits the key.
                    if (setGoodsItem.Goods.GoodsType == (int)GoodsType.GoodsSetWithVariantGroups)
                    {
                        item.Variants = getVariants(item, row, _allSetGoods, distingAttrsInGroupTbl, distingAttrsTbl, distingAttrValueRelations, setGoodsItem, selValues, basketItems, stockFromCache);
                        if (item.Variants != null && item.Variants.Count == 0)
                            item.Variants = null;
                    }

                    // Stock and availability fields are filled only for value-priced items, not
                    // for percentage-priced ones.
                    if (row.IsNull("PriceAsPct"))
                    {
                        // With stockFromCache, the portal's cached entity replaces the goods in
                        // the shared _allSetGoods entry. Later reads through that entry, in this
                        // call and in later calls on the same instance, see the cached object.
                        if (stockFromCache)
                        {
                            var cachedGoods = PortalController.Entity.GetCachedEntity(setGoodsItem.Goods.IC, setGoodsItem.Goods.U) as IQIGoods;
                            if (cachedGoods != null)
                            {
                                setGoodsItem.Goods = cachedGoods;
                            }
                        }

                        item.StockLevel = setGoodsItem.Goods.GetEntityProperty<decimal?>("StockLevel");
                        item.StockLevelDisp = getStockLevelDisp(setGoodsItem.Goods);
                        item.Availability = setGoodsItem.Goods.GetEntityProperty<int?>("Availability");
                        item.AvailabilityDisp = getAvailabilityDisp(setGoodsItem.Goods);
                        // AvailabilityDate is formatted as yyyy-MM-dd only when the property has a
                        // value.
                        if (!setGoodsItem.Goods.IsPropertyEmpty("AvailabilityDate"))
                            item.AvailabilityDate = PortalController.FormatDateTime(setGoodsItem.Goods.GetEntityProperty<DateTime>("AvailabilityDate"), "yyyy-MM-dd");
                        item.QuantityReserved = setGoodsItem.Goods.GetEntityProperty<decimal?>("QuantityReserved");
                        item.QuantityOnWay = setGoodsItem.Goods.GetEntityProperty<decimal?>("QuantityOnWay");
                        item.RecyclingFee = setGoodsItem.Goods.GetEntityProperty<decimal?>("RecyclingFee");
                    }

                    // In basket display mode, the basket items limit which attributes and values
                    // are shown; otherwise all of them are.
                    item.DistingAttrs = getDistingAttrs(distingAttrsInGroupTbl, distingAttrsTbl, distingAttrValueRelations, setGoodsItem.Goods, serializeBasketItems ? basketItems : null);

                    // The fixed-price item is always required and preselected, whatever its
                    // relation row says.
                    var isFixedPriceItem = IsFixedPriceItem(goodsItemIC, goodsItemU);

                    if (isFixedPriceItem)
                    {
                        item.FixedPriceItem = true;
                        item.Required = true;
                        item.Default = true;
                    }
                    else
                    {
                        item.FixedPriceItem = false;
                    }

                    // A required item with no distinguishing attributes offers nothing to choose,
                    // so it is preselected unless a selection is being restored.
                    if (item.Required && TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(item.DistingAttrs) && selValues == null)
                        item.Default = true;

                    // The item joins the last Group with its group key whose order is not above
                    // the item's order. With groups A(1), B(3), A(4), an A item at order 2 lands
                    // in A(1) and one at order 5 lands in A(4). An item with no earlier group of
                    // its key is not added to any group.
                    groupIC = 0;
                    groupU = 0;
                    if (!row.IsNull("SetItemGroupIC"))
                    {
                        groupIC = row.Field<long>("SetItemGroupIC");
                        groupU = row.Field<int>("SetItemGroupU");
                    }

                    var grp = groups.LastOrDefault(x => x.IC == groupIC && x.U == groupU && x.SetItemOrder <= item.SetItemOrder);

                    if (grp != null)
                    {
                        grp.Items.Add(item);
                    }

                    // Rebuilds the selection from basket items with the same goods and
                    // SetItemOrder. Quantities are divided by setQuantity, so 6 pieces in a basket
                    // set of quantity 3 give 2.
                    if (hasBasketItems && selValues != null)
                    {
                        for (int i = 0; i < basketItems.Count; i++)
                        {
                            var basketItem = basketItems[i] as IQIBasketItem;
                            if (basketItem.GoodsIC == goodsItemIC && basketItem.GoodsU == goodsItemU && basketItem.SetItemOrder == item.SetItemOrder)
                            {
                                var selValItem = new GoodsSetOrderSerializer.Item(goodsItemIC, goodsItemU);
                                selValItem.Quantity = basketItem.Quantity / setQuantity;
                                selValues.Items.Add(selValItem);

                                if (item.DistingAttrs != null && basketItem.DistingAttrValues != null)
                                {
                                    for (int j = 0; j < item.DistingAttrs.Count; j++)
                                    {
                                        var distingAttr = item.DistingAttrs[j];

                                        // Each attribute of the item is looked up among the basket
                                        // item's values; SingleOrDefault expects at most one value
                                        // per attribute.
                                        var distingAttrVal = basketItem.DistingAttrValues.SingleOrDefault(x => x.AttributeIC == distingAttr.IC && x.AttributeU == distingAttr.U);
                                        if (distingAttrVal != null)
                                        {
                                            var selValAttr = new GoodsSetOrderSerializer.DistingAttr(distingAttrVal.AttributeIC, distingAttrVal.AttributeU);

                                            // A value with IC 0 is a freely entered value and is
                                            // passed as text. A listed value is passed as "IC,U".
                                            if (distingAttrVal.IC == 0)
                                            {
                                                selValAttr.Value = distingAttrVal.Value;
                                            }
                                            else
                                            {
                                                selValAttr.Value = $"{distingAttrVal.IC},{distingAttrVal.U}";
                                            }

                                            selValItem.DistingAttrs.Add(selValAttr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The thread culture is switched to invariant while the root is filled and serialized.
            // Conversions such as the rounding precision's ToString therefore don't depend on the
            // user's culture. The previous culture is put back after serialization.
            var cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            GoodsSetDataSerializer.Root root = new GoodsSetDataSerializer.Root();
            root.SetID = basketInternalID?.ToString();
            root.SelectedValues = selValues;
            root.SetPrice = setPrice;

            // The discount and rounding precision are sent only for users with an organization;
            // otherwise both stay null and are left out of the JSON.
            var org = (PortalController.User.CurrentUser as IQIUser)?.Organization;

            if (org != null)
            {
                root.IndDiscountPct = org.IndDiscountPctSetItem;
                root.PriceRoundingPrecision = ShopController.Settings.GetPriceRoundingPrecision().ToString();
            }

            // Set-level stock and availability come from the set's own goods row and go through
            // the same display helpers as the items.
            root.SetStockLevel = setGoods.GetEntityProperty<decimal>("StockLevel");
            root.SetStockLevelDisp = getStockLevelDisp(setGoods);
            root.SetAvailability = setGoods.GetEntityProperty<int?>("Availability");
            root.SetAvailabilityDisp = getAvailabilityDisp(setGoods);
            root.SetAvailabilityDate = getAvailabilityDate(setGoods);
            root.SetQuantityReserved = setGoods.GetEntityProperty<decimal>("QuantityReserved");
            root.SetQuantityOnWay = setGoods.GetEntityProperty<decimal>("QuantityOnWay");
            root.SetRecyclingFee = setGoods.GetEntityProperty<decimal>("RecyclingFee");

            // Without incompatible pairs, the property stays null and is omitted.
            if (incompItems.Count > 0)
                root.incompatibleItems = incompItems;

            root.Groups = groups;

            // SerializeToJson drops null values, so every property left unset above is missing
            // from the JSON rather than written as null.
            json = SerializeToJson(root);
            System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;

            return json;
        }

        /// <summary>
        /// Processes DisplayTemplate with the goods registered as "Goods". Tokens the helper
        /// doesn't know are passed to ShopTemplateTokenHandlers. A null tokenInfo falls back to the
        /// instance token.
        /// </summary>
        private string ProcessTemplate(TokenInfo tokenInfo, IQIGoods goods)
        {
            if (tokenInfo == null)
                tokenInfo = _tokenInfo;

            var th = new TemplateHelper(tokenInfo, tokenInfo.GetPropertyValue("DisplayTemplate"));
            th.UnknownTokenDelegate = new ProcessTokenDelegate((tInfo) => ShopTemplateTokenHandlers.ProcessTokenInfo(tInfo));
            th.AddEntity("Goods", goods);
            return th.ProcessAsHtml();
        }

        /// <summary>
        /// Returns the text for the stock column. An image redefinition becomes "img:" plus its
        /// resolved URL, and a decimal is formatted by ShopUtils.FormatFieldValue. A string
        /// containing "[" is run through the template helper when the token's EvaluateStockLevel is
        /// true. Anything else is returned through ToString, and null becomes an empty string.
        /// </summary>
        private string getStockLevelDisp(IQIGoods goods)
        {
            string redef = _tokenInfo?.GetPropertyValue("StockLevelRedefinition");

            object val = PortalController.Entity.GetRedefinedEntityProperty(goods, "Goods.StockLevel", redef);

            if (val is System.Web.UI.WebControls.Image)
            {
                return "img:" + resolveUrl((val as System.Web.UI.WebControls.Image).ImageUrl);
            }
            else
            {
                if (val is decimal)
                    val = ShopUtils.FormatFieldValue("Goods.StockLevel", val);
                else
                {
                    if (val is string && Tools.StringToBool(_tokenInfo.GetPropertyValue("EvaluateStockLevel")) && (val as string).IndexOf("[") > -1)
                    {
                        var th = new TemplateHelper(_tokenInfo);
                        th.AddEntity("Goods", goods);
                        val = TELVINIA.Web.Utils.GetControlValue(th.Process(val as string));
                    }
                }

                return (val == null) ? string.Empty : val.ToString();
            }
        }

        /// <summary>
        /// Same steps as getStockLevelDisp, applied to Availability with the
        /// AvailabilityRedefinition and EvaluateAvailability token properties.
        /// </summary>
        private string getAvailabilityDisp(IQIGoods goods)
        {
            string redef = _tokenInfo?.GetPropertyValue("AvailabilityRedefinition");

            object val = PortalController.Entity.GetRedefinedEntityProperty(goods, "Goods.Availability", redef);

            if (val is System.Web.UI.WebControls.Image)
            {
                return "img:" + resolveUrl((val as System.Web.UI.WebControls.Image).ImageUrl);
            }
            else
            {
                if (val is decimal)
                    val = ShopUtils.FormatFieldValue("Goods.Availability", val);
                else
                {
                    if (val is string && Tools.StringToBool(_tokenInfo.GetPropertyValue("EvaluateAvailability")) && (val as string).IndexOf("[") > -1)
                    {
                        var th = new TemplateHelper(_tokenInfo);
                        th.AddEntity("Goods", goods);
                        val = TELVINIA.Web.Utils.GetControlValue(th.Process(val as string));
                    }
                }

                return (val == null) ? string.Empty : val.ToString();
            }
        }

        /// <summary>
        /// Shares AvailabilityRedefinition and EvaluateAvailability with getAvailabilityDisp but
        /// reads AvailabilityDate. A DateTime result is additionally formatted as yyyy-MM-dd.
        /// </summary>
        private string getAvailabilityDate(IQIGoods goods)
        {
            string redef = _tokenInfo?.GetPropertyValue("AvailabilityRedefinition");

            object val = PortalController.Entity.GetRedefinedEntityProperty(goods, "Goods.AvailabilityDate", redef);

            if (val is System.Web.UI.WebControls.Image)
            {
                return "img:" + resolveUrl((val as System.Web.UI.WebControls.Image).ImageUrl);
            }
            else
            {
                if (val is decimal)
                    val = ShopUtils.FormatFieldValue("Goods.AvailabilityDate", val);
                else
                {
                    if (val is string && Tools.StringToBool(_tokenInfo.GetPropertyValue("EvaluateAvailability")) && (val as string).IndexOf("[") > -1)
                    {
                        var th = new TemplateHelper(_tokenInfo);
                        th.AddEntity("Goods", goods);
                        val = TELVINIA.Web.Utils.GetControlValue(th.Process(val as string));
                    }
                }

                if (val is DateTime)
                    val = PortalController.FormatDateTime((DateTime)val, "yyyy-MM-dd");

                return (val == null) ? string.Empty : val.ToString();
            }
        }

        // tato funkce zajišťuje změnu relativní url na aktuální root
        private string resolveUrl(string relativeUrl)
        {
            // When the token has no page, a new Control is used as the resolver.
            var page = _tokenInfo?.Page ?? new System.Web.UI.Control();
            return page.ResolveUrl(relativeUrl);
        }

        /// <summary>
        /// Returns null when the goods has no picture for the query's search code. Otherwise it
        /// builds an attachment token and returns the value of the control that the goods
        /// controller renders for it.
        /// </summary>
        private string getPictureUrl(IQIGoods goods)
        {
            object val = goods["HasPicture"];

            // HasPicture comes from the count subquery; null, DBNull and 0 all mean no picture.
            if (val == null || val is DBNull || (int)val < 1)
                return null;

            string searchCode = "MainPicture";
            string additionalParams = string.Empty;

            // For each setting, the item-level token property is read after the set-level one. For
            // the search code, the item value replaces the other; for size, fit, colour and
            // format, both are appended. Example: ImageWidth 200 and ImageItemWidth 80 give
            // "::Width=200::Width=80".
            if (_tokenInfo != null)
            {
                if (_tokenInfo.HasProperty("ImageSearchCode"))
                {
                    searchCode = _tokenInfo.GetPropertyValue("ImageSearchCode");
                }

                if (_tokenInfo.HasProperty("ImageItemSearchCode"))
                {
                    searchCode = _tokenInfo.GetPropertyValue("ImageItemSearchCode");
                }

                if (_tokenInfo.HasProperty("ImageWidth"))
                {
                    additionalParams += "::Width=" + _tokenInfo.GetPropertyValue("ImageWidth");
                }

                if (_tokenInfo.HasProperty("ImageItemWidth"))
                {
                    additionalParams += "::Width=" + _tokenInfo.GetPropertyValue("ImageItemWidth");
                }

                if (_tokenInfo.HasProperty("ImageHeight"))
                {
                    additionalParams += "::Height=" + _tokenInfo.GetPropertyValue("ImageHeight");
                }

                if (_tokenInfo.HasProperty("ImageItemHeight"))
                {
                    additionalParams += "::Height=" + _tokenInfo.GetPropertyValue("ImageItemHeight");
                }

                if (_tokenInfo.HasProperty("ImageFitToSize"))
                {
                    additionalParams += "::FitToSize=" + _tokenInfo.GetPropertyValue("ImageFitToSize");
                }

                if (_tokenInfo.HasProperty("ImageItemFitToSize"))
                {
                    additionalParams += "::FitToSize=" + _tokenInfo.GetPropertyValue("ImageItemFitToSize");
                }

                if (_tokenInfo.HasProperty("ImageBgColor"))
                {
                    additionalParams += "::BgColor=" + _tokenInfo.GetPropertyValue("ImageBgColor");
                }

                if (_tokenInfo.HasProperty("ImageItemBgColor"))
                {
                    additionalParams += "::BgColor=" + _tokenInfo.GetPropertyValue("ImageItemBgColor");
                }

                if (_tokenInfo.HasProperty("ImageFormat"))
                {
                    additionalParams += "::Format=" + _tokenInfo.GetPropertyValue("ImageFormat");
                }

                if (_tokenInfo.HasProperty("ImageItemFormat"))
                {
                    additionalParams += "::Format=" + _tokenInfo.GetPropertyValue("ImageItemFormat");
                }
            }

            // With the default search code, the HasPicture count is also copied into
            // HasMainPicture.
            if (searchCode == "MainPicture")
                goods["HasMainPicture"] = goods["HasPicture"];

            // Example: search code "MainPicture" with ImageItemWidth 80 gives
            // "Attachment::SearchCode=MainPicture::DisplayType=ImageUrl::Width=80".
            string tokenStr = $"Attachment::SearchCode={searchCode}::DisplayType=ImageUrl{additionalParams}";
            var tokenInfo = new TokenInfo(
                tokenStr,
                TextTemplateController.ParseToken(tokenStr),                
                null,
                null,
                null
            );

            return Utils.GetControlValue(ShopController.Goods.GetGoodsAttachment(goods, null, tokenInfo));
        }

        /// <summary>
        /// Null properties are omitted; CreateSettingsJson uses the same serializer settings.
        /// </summary>
        public string SerializeToJson(object objectToSerialize)
        {
            string json;
            var serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            using (var sw = new StringWriter())
            {
                using (JsonWriter x = new JsonTextWriter(sw))
                {
                    serializer.Serialize(x, objectToSerialize);
                }
                json = sw.ToString();
            }

            return json;
        }

        /// <summary>
        /// Builds the variant list for a variant-group item from the goods whose representative is
        /// the item's goods. Prices, quantities, stock and display follow the same rules as items
        /// in CreateDataJson, using the item's relation row for order and quantities.
        /// </summary>
        private List<GoodsSetDataSerializer.Variant> getVariants(GoodsSetDataSerializer.Item item, DataRow row, List<GoodsSetDataSerializer.SetGoods> allSetGoods,
            DataTable daAttributesInGroup, DataTable daAttributes, DataTable daRelations, GoodsSetDataSerializer.SetGoods setItem, GoodsSetOrderSerializer.SelectedValues selValues, IList<IBasketItem> basketItems, bool stockFromCache)
        {
            var setItemGoods = setItem.Goods;
            List<GoodsSetDataSerializer.Variant> variants = new List<GoodsSetDataSerializer.Variant>();
            bool hasBasketItems = basketItems != null && basketItems.Count > 0;

            List<GoodsSetDataSerializer.SetGoods> setItems;
            // Basket filtering is on here when basket items exist and no selection is being
            // restored, which in CreateDataJson means a call without a basket id.
            bool serializeBasketItems = hasBasketItems && selValues == null;

            if (serializeBasketItems)
            {
                // In basket display mode, only the representative's goods that are present in the
                // basket are kept, whatever their SetItemOrder.
                setItems = allSetGoods.Where(x => x.Goods.RepresentativeIC == setItemGoods.IC && x.Goods.RepresentativeU == setItemGoods.U && basketItems.Any(xx => ((IQIGoods)xx.Goods).Equals(x.Goods))).ToList();
            }
            else
            {
                // Otherwise only entries with order -9999999 or below are taken, and that is the
                // tag the goods query gives to representative-linked goods.
                setItems = allSetGoods.FindAll(x => x.Goods.RepresentativeIC == setItemGoods.IC && x.Goods.RepresentativeU == setItemGoods.U && x.SetItemOrder <= -9999999);
            }

            // Database nulls in the default-variant columns become 0 and 0.
            long defVarIC = row.IsNull("DefaultGoodsVariantIC") ? 0 : row.Field<long>("DefaultGoodsVariantIC");
            int defVarU = row.IsNull("DefaultGoodsVariantU") ? 0 : row.Field<int>("DefaultGoodsVariantU");

            foreach (var si in setItems)
            {
                IQIGoods goods = si.Goods;
                var vi = new GoodsSetDataSerializer.Variant(goods.IC, goods.U);
                vi.GoodsType = goods.GoodsType;
                vi.StockItem = goods.StockItem;
                vi.Name = ((IGoods)goods).Name;

                var openType = _tokenInfo?.GetPropertyValue("DetailOpenType") ?? "LightBox";

                vi.Url = ShopUtils.CreateDetailLink(goods, null) + ("LightBox".Equals(openType, StringComparison.InvariantCultureIgnoreCase) ? "?ContentPaneOnly=1" : "");
                vi.SetItemOrder = row.Field<int>("SetItemOrder");
                vi.PriceType = "value";

                // Returns the flag already computed by GetSetDefinition, which CreateDataJson
                // loaded before calling this method.
                if (IsFixedPriceSet)
                {
                    vi.Price = vi.PriceInclVat = vi.PriceExclVat =
                    vi.BasicPrice = vi.BasicPriceInclVat = vi.BasicPriceExclVat =
                    vi.DealerPrice = vi.DealerPriceInclVat = vi.DealerPriceExclVat =
                    vi.PartnerPrice = vi.PartnerPriceInclVat = vi.PartnerPriceExclVat =
                    vi.PromotionPrice = vi.PromotionPriceInclVat = vi.PromotionPriceExclVat = 0m;
                }
                else
                {
                    vi.BasicPrice = goods.GetEntityProperty<decimal>("BasicPrice");
                    vi.BasicPriceInclVat = goods.GetEntityProperty<decimal>("BasicPriceInclVAT");
                    vi.BasicPriceExclVat = goods.GetEntityProperty<decimal>("BasicPriceExclVAT");
                    vi.DealerPrice = goods.GetEntityProperty<decimal>("DealerPrice");
                    vi.DealerPriceInclVat = goods.GetEntityProperty<decimal>("DealerPriceInclVAT");
                    vi.DealerPriceExclVat = goods.GetEntityProperty<decimal>("DealerPriceExclVAT");
                    vi.PartnerPrice = goods.GetEntityProperty<decimal>("OrgPrice");
                    vi.PartnerPriceInclVat = goods.GetEntityProperty<decimal>("OrgPriceInclVAT");
                    vi.PartnerPriceExclVat = goods.GetEntityProperty<decimal>("OrgPriceExclVAT");
                    vi.Price = goods.GetEntityProperty<decimal>("Price");
                    vi.PriceInclVat = goods.GetEntityProperty<decimal>("PriceInclVAT");
                    vi.PriceExclVat = goods.GetEntityProperty<decimal>("PriceExclVAT");
                    vi.PromotionPrice = goods.GetEntityProperty<decimal>("PromotionPrice");
                    vi.PromotionPriceInclVat = goods.GetEntityProperty<decimal>("PromotionPriceInclVAT");
                    vi.PromotionPriceExclVat = goods.GetEntityProperty<decimal>("PromotionPriceExclVAT");
                }

                vi.MinQuantity = row.Field<decimal?>("MinQuantity");
                vi.MaxQuantity = row.Field<decimal?>("MaxQuantity");
                vi.DefaultQuantity = row.Field<decimal?>("Quantity");

                if (!row.IsNull("IndQuantity"))
                    vi.IndividualQuantity = Tools.ToBool(row["IndQuantity"]);

                if (_tokenInfo != null)
                {
                    if (_tokenInfo.HasProperty("ShortDetailTemplate"))
                    {
                        if (!"1".Equals(goods["HasMainPicture"]))
                            goods["HasMainPicture"] = goods["HasPicture"];

                        var th = new TemplateHelper(_tokenInfo, _tokenInfo.GetPropertyValue("ShortDetailTemplate"));
                        th.AddEntity("Goods", goods);
                        vi.ShortDetail = th.ProcessAsHtml();
                    }
                }

                // Without a selection, a variant is preselected when the relation row is
                // default-selected or when it is the row's default variant. A default-selected row
                // therefore marks every variant.
                if (selValues == null && (Tools.ToBool(row["DefaultSelected"]) || goods.Equals(defVarIC, defVarU)))
                    vi.Default = true;

                // As in CreateDataJson, the cached entity replaces both the shared entry and the
                // local reference before the stock fields are read.
                if (stockFromCache)
                {
                    var cachedGoods = PortalController.Entity.GetCachedEntity(goods.IC, goods.U) as IQIGoods;
                    if (cachedGoods != null)
                    {
                        si.Goods = cachedGoods;
                        goods = cachedGoods;
                    }
                }

                vi.StockLevel = goods.GetEntityProperty<decimal?>("StockLevel");
                vi.StockLevelDisp = getStockLevelDisp(goods);
                vi.Availability = goods.GetEntityProperty<int?>("Availability");
                vi.AvailabilityDisp = getAvailabilityDisp(goods);
                if (!goods.IsPropertyEmpty("AvailabilityDate"))
                    vi.AvailabilityDate = PortalController.FormatDateTime(goods.GetEntityProperty<DateTime>("AvailabilityDate"), "yyyy-MM-dd");
                vi.QuantityReserved = goods.GetEntityProperty<decimal?>("QuantityReserved");
                vi.QuantityOnWay = goods.GetEntityProperty<decimal?>("QuantityOnWay");
                vi.RecyclingFee = goods.GetEntityProperty<decimal?>("RecyclingFee");

                // Variant pictures follow the display style that CreateDataJson set on the item.
                if ("picture".Equals(item.DisplayStyle) || "textAndPicture".Equals(item.DisplayStyle))
                {
                    vi.PictureUrl = getPictureUrl(goods);
                }

                // DisplayAttr yields a text attribute holding the property value and the variant's
                // detail link. An empty value leaves Attributes unset.
                if (!string.IsNullOrEmpty(_tokenInfo?.GetPropertyValue("DisplayAttr")))
                {
                    var displayAttr = _tokenInfo.GetPropertyValue("DisplayAttr");

                    if (displayAttr.StartsWith("Goods.", StringComparison.InvariantCultureIgnoreCase))
                    {
                        displayAttr = displayAttr.Substring("Goods.".Length);
                    }

                    var attr = new GoodsSetDataSerializer.Attribute() { Name = displayAttr, Type = "text" };
                    var val = goods[displayAttr];

                    if (val != null && !string.IsNullOrEmpty(val.ToString()))
                    {
                        attr.Value = val.ToString();
                        attr.Url = vi.Url;
                        vi.Attributes = new GoodsSetDataSerializer.Attribute[] { attr };
                    }
                }
                else if (!string.IsNullOrEmpty(_tokenInfo?.GetPropertyValue("DisplayTemplate")))
                {
                    // With a DisplayTemplate, the item name is rendered from the representative
                    // goods and the variant's attribute from the variant goods.
                    item.Name = ProcessTemplate(_tokenInfo , setItem.Goods);
                    var attr = new GoodsSetDataSerializer.Attribute() { Type = "text", Value = ProcessTemplate(_tokenInfo, goods), Url = vi.Url };
                    vi.Attributes = new GoodsSetDataSerializer.Attribute[] { attr };
                }

                vi.DistingAttrs = getDistingAttrs(daAttributesInGroup, daAttributes, daRelations, goods, serializeBasketItems ? basketItems : null);
                variants.Add(vi);

                // Restores selected variants from the basket. The set's own basket item is the one
                // without a parent id, and SingleOrDefault expects at most one. Example: a variant
                // quantity of 4 in a set of quantity 2 gives 2.
                if (hasBasketItems && selValues != null)
                {
                    decimal setQuantity = 1m;
                    IBasketItem setBasketItem = basketItems.SingleOrDefault(x => x.ParentInternalID == null);
                    if (setBasketItem != null)
                        setQuantity = setBasketItem.Quantity;

                    for (int i = 0; i < basketItems.Count; i++)
                    {
                        var basketItem = basketItems[i] as IQIBasketItem;

                        if (basketItem.GoodsIC == goods.IC && basketItem.GoodsU == goods.U && basketItem.SetItemOrder == vi.SetItemOrder)
                        {
                            // The selection entry is keyed by the representative goods, with the
                            // chosen variant beneath it.
                            var selValItem = new GoodsSetOrderSerializer.Item(setItemGoods.IC, setItemGoods.U);
                            var selValVar = new GoodsSetOrderSerializer.Variant(goods.IC, goods.U);
                            selValVar.Quantity = basketItem.Quantity / setQuantity;

                            selValItem.Variant = selValVar;
                            selValues.Items.Add(selValItem);

                            if (vi.DistingAttrs != null && basketItem.DistingAttrValues != null)
                            {
                                for (int j = 0; j < vi.DistingAttrs.Count; j++)
                                {
                                    var distingAttr = vi.DistingAttrs[j];

                                    var distingAttrVal = basketItem.DistingAttrValues.SingleOrDefault(x => x.AttributeIC == distingAttr.IC && x.AttributeU == distingAttr.U);
                                    if (distingAttrVal != null)
                                    {
                                        var selValAttr = new GoodsSetOrderSerializer.DistingAttr(distingAttrVal.AttributeIC, distingAttrVal.AttributeU);

                                        if (distingAttrVal.IC == 0)
                                        {
                                            selValAttr.Value = distingAttrVal.Value;
                                        }
                                        else
                                        {
                                            selValAttr.Value = $"{distingAttrVal.IC},{distingAttrVal.U}";
                                        }

                                        selValItem.DistingAttrs.Add(selValAttr);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return variants;
        }

        /// <summary>
        /// Returns the distinguishing attributes of one goods in display order, each with its
        /// selectable values. Returns null when the goods has no attribute group or no attribute
        /// rows.
        /// </summary>
        private List<GoodsSetDataSerializer.DistingAttr> getDistingAttrs(DataTable daAttributesInGroup, DataTable daAttributes, DataTable daRelations, IQIGoods goods, IList<IBasketItem> basketItems)
        {
            if (goods.DistingAttrGroupIC == 0)
                return null;

            List<IBasketItem> tmpBasketItems = null;

            // Table 5 rows carry the goods they were joined to, so filtering by GoodsIC and GoodsU
            // isolates this goods' attributes.
            var attrs = daAttributesInGroup.AsEnumerable().Where(x => goods.Equals(x.Field<long>("GoodsIC"), x.Field<int>("GoodsU")));
            List<DataRow> goodsAttributes;

            // With basket items, those holding this goods are kept for the attribute and value
            // filters below.
            if (basketItems != null && basketItems.Count > 0)
            {
                tmpBasketItems = basketItems.Where(x => ((IQIGoods)x.Goods).Equals(goods)).ToList();
                goodsAttributes = attrs.ToList();
            }
            else
            {
                goodsAttributes = attrs.ToList();
            }

            if (goodsAttributes.Count == 0)
                return null;

            List<DataRow> attrsInGroup = new List<DataRow>();
            // Top-level attributes without children go first, then top-level attributes that have
            // children. A child refers to its parent through the parent row's IC and U.
            attrsInGroup.AddRange(goodsAttributes.Where(x => x.IsNull("ParentIC") && !goodsAttributes.Any(xx => xx.Field<long?>("ParentIC") == x.Field<long?>("IC") && xx.Field<int?>("ParentU") == x.Field<int?>("U"))));
            attrsInGroup.AddRange(goodsAttributes.Where(x => x.IsNull("ParentIC") && !attrsInGroup.Any(xx => xx.Field<long>("IC") == x.Field<long>("IC") && xx.Field<int>("U") == x.Field<int>("U"))));

            // Child attributes are then inserted one by one directly after their parent. A pass
            // stops at the first child whose parent isn't placed yet, and the outer loop ends with
            // it. A child listed before its own parent therefore ends placement, and the children
            // not yet placed are left out.
            var rel = goodsAttributes.Where(x => !x.IsNull("ParentIC")).ToList();

            for (int i = 0; i < rel.Count;)
            {
                bool hasParent = false;

                foreach (DataRow row in rel)
                {
                    hasParent = false;

                    for (int j = 0; j < attrsInGroup.Count; j++)
                    {
                        DataRow r = attrsInGroup[j];
                        if (r.Field<long>("IC") == row.Field<long>("ParentIC") && r.Field<int>("U") == row.Field<int>("ParentU"))
                        {
                            if (j == attrsInGroup.Count - 1)
                            {
                                attrsInGroup.Add(row);
                            }
                            else
                            {
                                attrsInGroup.Insert(j + 1, row);
                            }

                            i++;
                            hasParent = true;
                            break;
                        }
                    }

                    if (!hasParent)
                    {
                        break;
                    }
                }

                if (!hasParent)
                {
                    break;
                }
            }

            // In basket display mode, only attributes for which some basket item of this goods has
            // a value are kept.
            if (tmpBasketItems != null)
            {
                attrsInGroup = attrsInGroup.Where(x => tmpBasketItems.Any(xx => (xx as IQIBasketItem).DistingAttrValues.Any(xxx => xxx.AttributeIC == x.Field<long>("AttributeIC") && xxx.AttributeU == x.Field<int>("AttributeU")))).ToList();
            }

            // Table 6 values for this goods. For InputValueType 2, the query already kept only the
            // values tied to this goods' DistingAttrGroupValue.
            var dvItems = daAttributes.AsEnumerable().Where(x => goods.Equals(x.Field<long>("GoodsIC"), x.Field<int>("GoodsU"))).ToList();
            var distingAttrs = new List<GoodsSetDataSerializer.DistingAttr>();

            foreach (DataRow row in attrsInGroup)
            {
                var attributeIC = row.Field<long>("AttributeIC");
                var attributeU = row.Field<int>("AttributeU");
                GoodsSetDataSerializer.DistingAttr dai = new GoodsSetDataSerializer.DistingAttr(attributeIC, attributeU);

                var parentIC = row.Field<long?>("ParentIC");
                var parentU = row.Field<int?>("ParentU");

                if (parentIC != null)
                {
                    // The parent is found among the placed rows by row IC and U, and the link is
                    // recorded with the parent's attribute IC and U.
                    var parentRow = attrsInGroup.SingleOrDefault(x => x.Field<long>("IC") == parentIC && x.Field<int>("U") == parentU);
                    if (parentRow != null)
                        dai.SetParentID(parentRow.Field<long>("AttributeIC"), parentRow.Field<int>("AttributeU"));
                }

                // The group-specific name wins, and the attribute's UI text is the fallback.
                dai.Name = row.IsNull("GroupName") ? row.Field<string>("Name") : row.Field<string>("GroupName");
                dai.Hidden = (Tools.ToBool(row["Hidden"]));
                dai.AffectsSetPicture = (Tools.ToBool(row["AffectsSetPicture"]));

                var defaultValueIC = row.Field<long?>("DefaultValueIC");
                var defaultValueU = row.Field<int?>("DefaultValueU");

                dai.SetDefaultValueID(defaultValueIC, defaultValueU);

                // Type 0 has no value list; only the default value's text is sent, as Value.
                if (row.Field<int>("InputValueType") == 0)
                {
                    dai.Values = null;

                    if (defaultValueIC != null)
                    {
                        var row2 = dvItems.SingleOrDefault(x => x.Field<long>("AttributeIC") == attributeIC && x.Field<int>("AttributeU") == attributeU
                        && x.Field<long>("IC") == defaultValueIC && x.Field<int>("U") == defaultValueU);
                        if (row2 != null)
                        {
                            dai.Value = row2.Field<string>("Value");
                        }
                    }
                }
                else
                {
                    var values = dvItems.Where(x => x.Field<long>("AttributeIC") == attributeIC && x.Field<int>("AttributeU") == attributeU).ToList();

                    foreach (DataRow value in values)
                    {
                        long ic = value.Field<long>("IC");
                        int u = value.Field<int>("U");
                        string val = value.Field<string>("Value");

                        // In basket display mode, a value is kept only if a basket item chose it,
                        // matched by IC and U or, for free values with IC 0, by equal text.
                        if (tmpBasketItems != null)
                        {
                            if (!tmpBasketItems.Any(xx => (xx as IQIBasketItem).DistingAttrValues.Any(xxx => xxx.AttributeIC == attributeIC && xxx.AttributeU == attributeU
                            && ((xxx.IC == ic && xxx.U == u) || (xxx.IC == 0 && xxx.Value == val)))))
                            {
                                continue;
                            }
                        }

                        GoodsSetDataSerializer.DistingAttrValue dav = new GoodsSetDataSerializer.DistingAttrValue(ic, u);
                        // DisplayValue is shown when present; otherwise the raw Value is shown.
                        var dispValue = value.Field<string>("DisplayValue") ?? value.Field<string>("Value");
                        dav.Name = dispValue;
                        dav.Value = val;

                        // Values of a child attribute need at least one relation row to a parent
                        // value. Values without one are left out, and each relation row adds one
                        // parent value id.
                        if (parentIC != null)
                        {
                            var parentRows = daRelations.AsEnumerable().Where(x => x.Field<long>("IC") == ic && x.Field<int>("U") == u
                            && x.Field<long>("AttributeIC") == attributeIC && x.Field<int>("AttributeU") == attributeU).ToList();

                            if (parentRows.Count == 0)
                            {
                                continue;
                            }

                            foreach (DataRow parentRow in parentRows)
                            {
                                dav.AddParentValueID(parentRow.Field<long>("ParentValueIC"), parentRow.Field<int>("ParentValueU"));
                            }
                        }

                        dai.Values.Add(dav);
                    }
                }

                // The attribute is added even when basket filtering removed all of its values.
                distingAttrs.Add(dai);
            }

            return distingAttrs;
        }

        /// <summary>
        /// Reads client selections back into the structure that CreateDataJson accepts through its
        /// selectedItems list. A null json makes the StringReader constructor throw.
        /// </summary>
        public GoodsSetOrderSerializer.SelectedValues ParseSelectedItemsJson(string json)
        {
            GoodsSetOrderSerializer.SelectedValues selVals = null;
            var serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            using (var sr = new StringReader(json))
            {
                using (JsonReader x = new JsonTextReader(sr))
                {
                    selVals = serializer.Deserialize<GoodsSetOrderSerializer.SelectedValues>(x);
                }
            }
            return selVals;
        }

        /// <summary>
        /// Loads the definition first when needed, so reading this property can run the database
        /// query.
        /// </summary>
        public bool IsFixedPriceSet
        {
            get
            {
                if (_cachedSetDefinition == null)
                    GetSetDefinition();

                return _isFixedPriceSet;
            }
        }

        /// <summary>
        /// False whenever no fixed-price item is configured. Otherwise it is a plain comparison
        /// with the configured IC and U, independent of whether this set contains the item.
        /// </summary>
        public bool IsFixedPriceItem(long itemIC, int itemU)
        {
            return (_fixedPriceItemIC > 0 && itemIC == _fixedPriceItemIC && itemU == _fixedPriceItemU);
        }

        /// <summary>
        /// Reads settings JSON back into the same root type that PrepareSettingsJson builds, using
        /// the same null handling.
        /// </summary>
        public GoodsSetSettingsSerializer.Root ParseSettingsJson(string json)
        {
            GoodsSetSettingsSerializer.Root root = null;
            var serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            using (var sr = new StringReader(json))
            {
                using (JsonReader x = new JsonTextReader(sr))
                {
                    root = serializer.Deserialize<GoodsSetSettingsSerializer.Root>(x);
                }
            }
            return root;
        }

        /// <summary>
        /// Vrací všechny položky zboží sestavy, včetně variant
        /// </summary>
        /// <returns>List(IQIGoods) </returns>
        public List<IQIGoods> GetSetGoods()
        {
            // Returns new entities from table 3, without the organization prices and pictures that
            // were filled into _allSetGoods. Column 0, the order, is skipped.
            DataSet tset = GetSetDefinition();
            DataTable goodsTable = tset.Tables[3];

            List<IQIGoods> goodsItems = new List<IQIGoods>();

            foreach (DataRow row in goodsTable.Rows)
            {
                var goods = new QIGoods();
                for (int i = 1; i < goodsTable.Columns.Count; i++)
                {
                    goods[goodsTable.Columns[i].ColumnName] = row[i];
                }
                goodsItems.Add(goods);
            }

            return goodsItems;
        }

        /// <summary>
        /// Builds default styles and remote controller ids. Client ids from the dictionary then
        /// fill the element ids for completing the order, stock, availability and each kind of
        /// price.
        /// </summary>
        public GoodsSetSettingsSerializer.Root PrepareSettingsJson(IDictionary<string, string> clientIDList)
        {
            var styles = new GoodsSetSettingsSerializer.Styles()
            {
                RenderType = "sections",
                TabsStyle = new GoodsSetSettingsSerializer.TabsStyle() { ShowControls = true, ControlsType = "link", PrevPictureUrl = null, NextPictureUrl = null },
                DetailStyle = "lightbox",
                LabelSeparator = " &nbsp; ",
            };
            styles.ItemStyle = new GoodsSetSettingsSerializer.ItemStyle() { Collapsible = true };

            styles.VariantStyle = new GoodsSetSettingsSerializer.VariantStyle()
            {
                Horizontal = false,
                DisplayType = "radioButton",
                AllowIndividualAsComboBox = false,
                ShowPrice = true,
                ShowStock = true,
                PriceType = "defRel",
                PercentPriceType = "rel"
            };

            styles.DAStyle = new GoodsSetSettingsSerializer.DAStyle()
            {
                DisplayType = "radioButton",
                AllowEmptyValue = true,
            };

            styles.ItemQuantityStyle = new GoodsSetSettingsSerializer.ItemQuantityStyle()
            {
                ShowAlways = true
            };

            GoodsSetSettingsSerializer.Root root = new GoodsSetSettingsSerializer.Root()
            {
                Styles = styles,
            };

            var remoteControllers = new GoodsSetSettingsSerializer.RemoteControllers();

            remoteControllers.SetSummary = new GoodsSetSettingsSerializer.SetSummary() { Id = "setSummary", PriceType = "price" };
            remoteControllers.SetPicture = new GoodsSetSettingsSerializer.SetPicture() { Id = "setPicture" };

            root.RemoteControllers = remoteControllers;

            // Once a non-empty dictionary is passed, every remote id is taken from it. A missing
            // key yields null, which also replaces the default "setSummary", "price" and
            // "setPicture" values set above.
            if (clientIDList != null && clientIDList.Count > 0)
            {
                string completeOrderIDs = getValue(clientIDList, "CompleteOrder");

                if (completeOrderIDs != null)
                {
                    // Several ids are separated by single spaces; for example, "btnA btnB" becomes
                    // two entries.
                    remoteControllers.CompleteOrder = new List<string>(completeOrderIDs.Split(' '));
                }

                remoteControllers.StockLevel = getValue(clientIDList, "StockLevel");
                remoteControllers.Availability = getValue(clientIDList, "Availability");
                remoteControllers.Price = getValue(clientIDList, "Price");
                remoteControllers.PriceInclVat = getValue(clientIDList, "PriceInclVat");
                remoteControllers.PriceExclVat = getValue(clientIDList, "PriceExclVat");
                remoteControllers.BasicPrice = getValue(clientIDList, "BasicPrice");
                remoteControllers.BasicPriceInclVat = getValue(clientIDList, "BasicPriceInclVAT");
                remoteControllers.BasicPriceExclVat = getValue(clientIDList, "BasicPriceExclVAT");
                remoteControllers.DealerPrice = getValue(clientIDList, "DealerPrice");
                remoteControllers.DealerPriceInclVat = getValue(clientIDList, "DealerPriceInclVAT");
                remoteControllers.DealerPriceExclVat = getValue(clientIDList, "DealerPriceExclVAT");
                remoteControllers.PromotionPrice = getValue(clientIDList, "PromotionPrice");
                remoteControllers.PromotionPriceInclVat = getValue(clientIDList, "PromotionPriceInclVAT");
                remoteControllers.PromotionPriceExclVat = getValue(clientIDList, "PromotionPriceExclVAT");
                remoteControllers.PartnerPrice = getValue(clientIDList, "PartnerPrice");
                remoteControllers.PartnerPriceInclVat = getValue(clientIDList, "PartnerPriceInclVAT");
                remoteControllers.PartnerPriceExclVat = getValue(clientIDList, "PartnerPriceExclVAT");
                remoteControllers.PartnerPromotionPrice = getValue(clientIDList, "PartnerPromotionPrice");
                remoteControllers.PartnerPromotionPriceInclVat = getValue(clientIDList, "PartnerPromotionPriceInclVAT");
                remoteControllers.PartnerPromotionPriceExclVat = getValue(clientIDList, "PartnerPromotionPriceExclVAT");

                remoteControllers.SetSummary.Id = getValue(clientIDList, "SetSummary");
                remoteControllers.SetSummary.PriceType = getValue(clientIDList, "SetSummaryPriceType");
                remoteControllers.SetPicture.Id = getValue(clientIDList, "SetPicture");
                remoteControllers.SetPicture.PictureUrl = getValue(clientIDList, "SetPictureUrl");
            }

            return root;
        }

        /// <summary>
        /// Uses the same serializer settings as SerializeToJson, so null ids and styles are
        /// omitted.
        /// </summary>
        public string CreateSettingsJson(IDictionary<string, string> clientIDList)
        {
            var root = PrepareSettingsJson(clientIDList);
            string json;

            var serializer = new JsonSerializer();
            serializer.NullValueHandling = NullValueHandling.Ignore;

            using (var sw = new StringWriter())
            {
                using (JsonWriter x = new JsonTextWriter(sw))
                {
                    serializer.Serialize(x, root);
                }
                json = sw.ToString();
            }

            return json;
        }

        /// <summary>
        /// Returns null when the key is absent, because TryGetValue leaves val at its default.
        /// </summary>
        private string getValue(IDictionary<string, string> clientIDList, string id)
        {
            string val;

            clientIDList.TryGetValue(id, out val);

            return val;
        }

        #region IRequiresNewInstance Members
        /// <summary>
        /// Factory for IRequiresNewInstance: returns an unbound controller that needs Initialize
        /// before any set data can be read.
        /// </summary>
        public object GetInstance()
        {
            return new QIGoodsSetController();
        }
        #endregion
    }
}
