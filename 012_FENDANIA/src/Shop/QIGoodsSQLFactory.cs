namespace FENDANIA.Shop
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using TELVINIA.Utils;
    using TELVINIA.Utils.Data;
    using TELVINIA.Utils.Events;
    using TELVINIA.Utils.Logging;
    using FENDANIA.Portal;
    using FENDANIA.Portal.Data;
    using System.Linq;
    using Portal.Events;

    /// <summary>
    /// Represents a factory providing objects of IGoods type.
    /// </summary>
    public class QIGoodsSQLFactory : QIEntitySQLFactoryBase<QIGoods>, IQIGoodsSQLFactory, IEntityFactory, IIndexingFactory
    {
        /// <summary>
        /// Static, so it is shared by all instances: the sync handler is registered only by the
        /// first instance constructed, and later instances skip registration.
        /// </summary>
        private static volatile bool _initialized = false;

        /// <summary>
        /// Table name handed to base.initialize on every construction.
        /// </summary>
        private readonly string _sqlTableName = "Goods";

        private string _alias = null;
        /// <summary>
        /// Alias used to qualify WHERE conditions; when it is null or empty, getAlias derives one
        /// from the count, filter and ICU-list flags.
        /// </summary>
        private string _whereAlias = null;
        private string _orderAlias = null;
        /// <summary>
        /// Alias given to GoodsGroup condition columns; null means the joined relation alias
        /// "grel".
        /// </summary>
        private string _goodsGroupAlias = null;
        /// <summary>
        /// Property mapper for IQIGoods, resolved lazily by entityMappings and then kept for the
        /// lifetime of the instance.
        /// </summary>
        private IEntityPropertyMapper mapper = null;

        /// <summary>
        /// Each constructor ends in initialize, which registers the sync handler at most once per
        /// process and binds this instance to the Goods table.
        /// </summary>
        public QIGoodsSQLFactory()
        {
            initialize();
        }

        public QIGoodsSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIGoodsSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        /// <summary>
        /// Registers the stock recalculation handler once, then prepares the per-instance table
        /// binding and clears the alias.
        /// </summary>
        private void initialize()
        {
            if (!_initialized)
            {
                // The flag below is set even when Events is null, so a later instance does not
                // retry the registration.
                if (PortalController.Events != null)
                    PortalController.Events.AddHandler<ISyncStatusChangedEvent>(this.syncFinished);

                _initialized = true;
            }

            // Runs for every instance, unlike the one-time registration above.
            base.initialize(_sqlTableName);
            _alias = null;
        }

        /// <summary>
        /// Recalculates representative stock after a finished "Goods" or "StockLevel" sync whose
        /// SyncMethodType is neither "3" nor "4"; events that fail any of these checks are ignored.
        /// </summary>
        private void syncFinished(ISyncStatusChangedEvent eventArgs)
        {
            if (eventArgs.ProcessStatus == FENDANIA.Portal.ProcessStatus.Finished
                && ((ISyncEvent)eventArgs).SyncMethodType != "3"
                && ((ISyncEvent)eventArgs).SyncMethodType != "4"
                && ("Goods".Equals(((ISyncEvent)eventArgs).SyncName)
                    || "StockLevel".Equals(((ISyncEvent)eventArgs).SyncName))
               )
            {
                try
                {
                    // For rows with GoodsType 2, StockLevel becomes the sum of the positive stock
                    // levels of the variants that point to them through
                    // RepresentativeIC/RepresentativeU. For example, variants holding 5, -2 and 3
                    // give 8, because the -2 is excluded.
                    string sql = string.Format(
                        @"update {0} set StockLevel = (select SUM(var.StockLevel) from {0} var where var.StockLevel > 0 and var.RepresentativeIC = {0}.IC and var.RepresentativeU = {0}.U) where GoodsType = 2;
",
                        SqlHelper.MakeTableName(dbSchema, TableName));

                    // A representative with no variants in positive stock gets a NULL sum from the
                    // first statement, and this statement turns it into StockLevel 0 with
                    // Availability -1. Any other row whose StockLevel is null is reset the same
                    // way.
                    sql += string.Format(@"update {0} set StockLevel = 0, Availability = -1 where StockLevel is null;",
                        SqlHelper.MakeTableName(dbSchema, TableName));

                    // Both statements are concatenated and sent as one batch through a single
                    // ExecSqlNonQuery call.
                    var provider = getSqlHelper();
                    SqlHelper.MultiProblemHandledQuery(() =>
                    {
                        provider.ExecSqlNonQuery(sql);
                    });
                }
                catch (Exception e)
                {
                    // The exception is logged under "RecalcRepresentativeStock" and not rethrown,
                    // so it does not leave the event handler.
                    PortalController.Logging.LogException(e, "RecalcRepresentativeStock");
                }
            }
        }

        /// <summary>
        /// Yields the persistable column names, taken from the mapper when one exists and otherwise
        /// from the static QIGoods.EntityProperties. The list is rebuilt only while the mapper or
        /// the cached list is still null.
        /// </summary>
        protected override string[] entityMappings
        {
            get
            {
                if (mapper == null || this.entityMappingList == null)
                {
                    if (mapper == null)
                        mapper = EntityHelper.GetEntityPropertyMapper<IQIGoods>();

                    if (mapper == null)
                        entityMappingList = QIGoods.EntityProperties;
                    else
                        entityMappingList = mapper.GetPersistablePropertiesList();
                }

                return entityMappingList;
            }
        }

        /// <summary>
        /// The SQL column set is exactly the entity mapping list, so every column-building loop
        /// below iterates over the same names.
        /// </summary>
        protected override string[] sqlColumns => entityMappings;

        /// <summary>
        /// Per-query mode flags read by the SQL helpers. A count query omits the computed subquery
        /// columns and the representative and goods-set joins, and a filters query omits the
        /// representative join. When set, _includeRepreJoin forces the representative join even if
        /// NoRepresentativeJoin is requested.
        /// </summary>
        bool _isCountQuery = false, _isFiltersQuery = false, _includeRepreJoin = false;
        /// <summary>
        /// Set by saveEntity for imported entities; it suppresses the representative columns and
        /// join while the save runs.
        /// </summary>
        bool _isImporting = false;
        /// <summary>
        /// Marks the call as a count query for any SQL building done inside base.getCount, then
        /// restores the previous value in finally. Because of this, nested or failing calls leave
        /// the flag as it was before.
        /// </summary>
        protected override int getCount(string sql)
        {
            var backCurrentCountQuery = _isCountQuery;
            _isCountQuery = true;

            int rs;
            try
            {
                rs = base.getCount(sql);
            }
            finally
            {
                _isCountQuery = backCurrentCountQuery;
            }

            return rs;
        }

        /// <summary>
        /// Counts the goods in an ICU list that match subCondition, saving and restoring
        /// _isCountQuery in the same way as getCount.
        /// </summary>
        protected override int getEntitiesCount(IList<QIObjectID> ICUList, Condition subCondition)
        {
            var backCurrentCountQuery = _isCountQuery;
            _isCountQuery = true;

            bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));
            bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
            int rs;
            try
            {
                // With both Distinct and FilterSortPrice set, the count wraps a DISTINCT
                // projection so that the computed price columns take part in deduplication.
                if (Distinct & filterSortPrice)
                {
                    var sql = string.Format(
@"SELECT COUNT(*) FROM (SELECT DISTINCT {0} FROM {1} /*JOIN*/) tbl WHERE {2} /*WHERE2*/",
getSelectSQLColumns(subCondition),
SqlHelper.MakeTableName(dbSchema, this.TableName),
subCondition);
                    var sb = new StringBuilder();
                    // Prefixes the query with the temporary-table setup for the ICU list before
                    // the conditions are applied.
                    buildICUListTempTableSqlQuery(sb, sql, ICUList);
                    // Makes the conditions target the derived table "tbl" and not the base table,
                    // because the outer WHERE runs outside the subquery.
                    this._whereAlias = "tbl";
                    replaceCondition(sb, subCondition, null);

                    rs = getCount(sb.ToString());
                }
                else
                {
                    // Works on a clone so that re-pointing the expression aliases does not change
                    // the caller's condition.
                    var newCond = subCondition.Clone();
                    foreach (var expression in newCond.GetAllExpressions())
                    {
                        // For example, a GoodsGroupIC expression gets _goodsGroupAlias or "grel",
                        // while a Name expression gets FullTableName.
                        expression.TableAlias = (expression.Column.ColumnName.StartsWith("GoodsGroup") ? (this._goodsGroupAlias ?? "grel") : this.FullTableName);
                    }

                    rs = base.getEntitiesCount(ICUList, newCond);
                }
            }
            finally
            {
                _isCountQuery = backCurrentCountQuery;
            }

            return rs;
        }

        /// <summary>
        /// Counts the goods matching a condition, saving and restoring _isCountQuery around the
        /// work.
        /// </summary>
        protected override int getEntitiesCount(Condition condition)
        {
            var currentCountQuery = _isCountQuery;
            _isCountQuery = true;

            int rs;
            try
            {
                bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));

                if (Distinct & filterSortPrice)
                {
                    var columns = this.sqlColumns;
                    var count = columns.Length;
                    var lst = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        var columnName = columns[i];
                        // These three names are computed subquery columns, and count mode does not
                        // produce them, so they cannot be selected from the derived table.
                        if ("DependentsCount".Equals(columnName)
                            || "HasMainPicture".Equals(columnName)
                            || "ParamValuesCount".Equals(columnName)
                        ) continue;
                        lst.Add(SqlHelper.MakeColumnName(columnName));
                    }
                    // Deduplicates on all entity columns plus FilterSortPrice, so two rows that
                    // differ only in price are counted separately.
                    var sql =
                        string.Format(
@"SELECT COUNT(*) FROM (SELECT DISTINCT {0}, FilterSortPrice FROM (SELECT DISTINCT {1} FROM {2} /*JOIN*/) tbl /*WHERE*/ ) tbl2",
string.Join(",", lst.ToArray()), getSelectSQLColumns(), SqlHelper.MakeTableName(dbSchema, this.TableName));

                    if (condition != null)
                    {
                        // The condition is applied to the inner derived table "tbl".
                        this._whereAlias = "tbl";
                        sql = replaceCondition(sql, condition, null);
                    }
                    // Set only after replaceCondition has run, so the alias resolution above still
                    // sees the earlier _alias.
                    this._alias = "tbl";

                    rs = getCount(sql);
                }
                else
                {
                    // Stays set until initInstance resets it, which also forces the representative
                    // join in later queries of this instance.
                    _includeRepreJoin = true;
                    rs = base.getEntitiesCount(condition);
                }
            }
            finally
            {
                _isCountQuery = currentCountQuery;
            }

            return rs;
        }

        /// <summary>
        /// Builds a ROW_NUMBER paging query over nested derived tables. A NonMatchingCondition
        /// returns null, and any caller must handle that null.
        /// </summary>
        protected override string buildEntitiesOnPageSqlQuery(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
        {
            if (condition is NonMatchingCondition) return null;

            // The full table name serves as the alias while getSelectSQLColumns builds the
            // correlated subqueries, which must reference the inner FROM table.
            _alias = SqlHelper.MakeTableName(dbSchema, this.TableName);
            // Page 3 with pageSize 20 and recordsCount 20 gives startRowIndex 41 and endRowIndex
            // 60. The end index is derived from recordsCount, not from pageSize.
            int startRowIndex = (pageNumber - 1) * pageSize + 1;// we assume that rows are indexed starting from 1
            int endRowIndex = (pageNumber - 1) * pageSize + recordsCount;
            string sql = string.Format(
        @"
;WITH SubQuery AS 
( 
    SELECT ROW_NUMBER() OVER(/*ORDER*/) AS RowNum 
          , *  
FROM ( SELECT /*DISTINCT*/ /*COLUMNS2*/       FROM ( SELECT {0} /*COLUMNS*/ FROM {1} /*JOIN*/ /* WHERE*/ /*GROUP*/ ) tbl 
/*WHERE*/) tbl2 /* WHERE_OUTER*/ 
) 
SELECT /*DISTINCT*/ /*COLUMNS2*/  
  FROM SubQuery 
 WHERE RowNum BETWEEN {2}  
                  AND {3} 
 /*ORDER*/; ", getSelectSQLColumns(), SqlHelper.MakeTableName(dbSchema, this.TableName), startRowIndex, endRowIndex);

            // Cleared so that getAlias inside replaceCondition derives the aliases again instead
            // of reusing the table name.
            _alias = null;

            // Conditions apply to the "tbl" derived table, which sits one level out from the
            // base-table FROM.
            this._whereAlias = "tbl";
            sql = replaceCondition(sql, condition, null);

            return sql;
        }

        protected override string getSelectSQLColumns()
        {
            // The parameterless overload used by the base class; it adds no group columns.
            return this.getSelectSQLColumns(null);
        }

        /// <summary>
        /// Builds the SELECT column list, skipping the three computed names from the mapping and
        /// re-adding them as correlated subqueries outside count mode. Price CASE columns are added
        /// for OrderByPrice or FilterSortPrice, and group columns when cond references
        /// GoodsGroupIC. The result depends on _alias, _isCountQuery, _isFiltersQuery, _isImporting
        /// and _isICUListQuery at the time of the call.
        /// </summary>
        protected string getSelectSQLColumns(Condition cond)
        {
            var tableName = this._alias;
            // Outside count mode an empty alias becomes "tbl" and is stored, so the queries built
            // afterwards qualify columns with the same alias.
            if (!this._isCountQuery && string.IsNullOrEmpty(tableName))
            {
                tableName = "tbl";
                this._alias = tableName;
            }
            bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
            bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));
            bool noRepresentativeJoin = Tools.StringToBool((getUserParam("NoRepresentativeJoin") as string));
            var columns = this.sqlColumns;
            var count = columns.Length;
            var lst = new List<string>();
            for (int i = 0; i < count; i++)
            {
                var columnName = columns[i];
                if ("DependentsCount".Equals(columnName)
                    || "HasMainPicture".Equals(columnName)
                    || "ParamValuesCount".Equals(columnName)
                ) continue;
                // The placeholder is resolved later to "alias." or to nothing, so the same list
                // works whether or not the table is aliased.
                lst.Add("/*TABLEORALIASWITHDOT*/" + SqlHelper.MakeColumnName(columnName));
            }
            if (!this._isCountQuery)
            {
                // The correlated subqueries are qualified with tableName, so the FROM clause must
                // expose the goods table under that same alias.
                lst.Add(
string.Format(
@"(SELECT COUNT(*) FROM {0} da WHERE da.DistingAttrGroupIC = {1}.DistingAttrGroupIC AND da.DistingAttrGroupU = {1}.DistingAttrGroupU) DependentsCount
",
SqlHelper.MakeTableName(dbSchema, "qi_GoodsDistingAttrGroups"),
tableName));
                lst.Add(
string.Format(
@"(SELECT COUNT(*) FROM {0} att INNER JOIN {1} rel ON rel.AttachmentIC = att.IC AND rel.AttachmentU = att.U WHERE rel.[GoodsIC] = {2}.IC AND rel.[GoodsU] = {2}.U AND [SearchCode] = N'MainPicture') HasMainPicture
",
SqlHelper.MakeTableName(dbSchema, "qi_GoodsAttachments"),
SqlHelper.MakeTableName(dbSchema, "qi_GoodsAttachmentRelations"),
tableName));
                lst.Add(
string.Format(
@"(SELECT COUNT(*) FROM {0} pVals WHERE pVals.[GoodsIC] = {1}.IC AND pVals.[GoodsU] = {1}.U) ParamValuesCount
/*ADDCOLUMNS*/",
SqlHelper.MakeTableName(dbSchema, "qi_GoodsParamValues"),
tableName));
                // These columns read from gRepre, which addJoinsToSqlQuery joins only under
                // matching flags: not importing, not a filters query, not a count query and
                // NoRepresentativeJoin off.
                if (!this._isFiltersQuery && !_isImporting && !noRepresentativeJoin)
                {
                    lst.Add("gRepre.Name RepresentativeName\r\n");
                    lst.Add("gRepre.GoodsType RepresentativeGoodsType\r\n");
                    lst.Add("gRepre.DisplayInLists RepresentativeDisplayInLists\r\n");
                }
                lst.Add(string.Format(
@"(SELECT COUNT(*) FROM {0} vars WHERE {1}.[IC] = vars.RepresentativeIC AND {1}.[U] = vars.RepresentativeU) VariantsCount
",
SqlHelper.MakeTableName(dbSchema, "qi_Goods"),
tableName));
                // These read from the gsr goods-set join, which addJoinsToSqlQuery adds to every
                // query that is not a count query.
                lst.Add("gsr.GoodsSetIC");
                lst.Add("gsr.GoodsSetU");
            }
            if (orderByPrice | filterSortPrice)
            {
                // Resolves the effective price in order: representatives (GoodsType 2) use
                // qi_RepresentativePriceFn, then the organization price of type 1, then type 2,
                // then the dealer price of type 4, lowered to the promotion price when that is
                // cheaper, then the promotion price, then the basic price, with a basic price of 0
                // mapped to NULL. For example, with only a dealer price of 100 and a promotion of
                // 90 the result is 90; with a promotion of 120 it is 100. ICU-list queries qualify
                // columns with the alias, and other queries with the qi_Goods table name.
                var columnStr = string.Format(
@" CASE
WHEN ({0}.GoodsType = 2) THEN {1}({0}.IC, {0}.U)
WHEN (gop1.PriceType is not null) THEN gop1.OrgPriceExclVAT
WHEN (gop2.PriceType is not null) THEN gop2.OrgPriceExclVAT
WHEN (gdp.PriceType is not null) THEN
    CASE
      WHEN (({0}.PromotionPriceExclVAT is null) OR ({0}.PromotionPriceExclVAT > gdp.DealerPriceExclVAT)) THEN
        gdp.DealerPriceExclVAT
      ELSE
        {0}.PromotionPriceExclVAT
    END
ELSE
  CASE
    WHEN ({0}.PromotionPriceExclVAT IS NULL) THEN
       CASE
        WHEN ({0}.BasicPriceExclVAT = 0) THEN
          NULL
        ELSE          {0}.BasicPriceExclVAT
        END
    ELSE
      {0}.PromotionPriceExclVAT
  END
END as RealPriceExclVAT
",
                (_isICUListQuery ? tableName : SqlHelper.MakeTableName(dbSchema, "qi_Goods")),
                SqlHelper.MakeTableName(dbSchema, "qi_RepresentativePriceFn"));
                lst.Add(columnStr);

                if (filterSortPrice)
                {
                    var inclVAT = PortalController.Settings.ShopPricesInclVAT;
                    if (inclVAT)
                    {
                        // The alias is renamed first, and then every ExclVAT becomes InclVAT,
                        // including gop1.OrgPriceExclVAT and gdp.DealerPriceExclVAT, so the filter
                        // price is computed from the VAT-inclusive columns.
                        lst.Add(columnStr.Replace("END as RealPriceExclVAT", "END as FilterSortPrice")
                            .Replace("ExclVAT", "InclVAT"));
                    }
                    else
                    {
                        lst.Add(columnStr.Replace("END as RealPriceExclVAT", "END as FilterSortPrice"));
                    }
                }
            }
            // The group columns are projected so that an outer condition on GoodsGroupIC can still
            // reach them outside the derived table.
            if (cond != null)
            {
                var columns2 = cond.GetAllColumns();
                if (columns2.IndexOf("GoodsGroupIC") > -1)
                {
                    lst.Add("GoodsGroupIC");
                    lst.Add("GoodsGroupU");
                }
            }
            return string.Join(",", lst.ToArray()) + (this._isCountQuery ? "\n/*ADDCOLUMNS*/" : "");
        }

        /// <summary>
        /// Builds and runs a query from SelectQueryArgs, adding the computed columns unless the
        /// query is "System.GoodsFilter". It records the elapsed time as page debug info even when
        /// an exception is thrown.
        /// </summary>
        protected override IEnumerable<QIGoods> getEntities(SelectQueryArgs queryArgs)
        {
            if (queryArgs.Where is NonMatchingCondition) return null;

            DateTime start = DateTime.Now, end;
            try
            {
                // A missing alias defaults to "tbl", and it is also stored in _alias for the
                // placeholder resolution that follows.
                if (queryArgs.TableAlias == null)
                {
                    queryArgs.TableAlias = "tbl";
                    this._alias = queryArgs.TableAlias;
                }
                if (!"System.GoodsFilter".Equals(queryArgs.QueryName))
                {
                    string tableName = queryArgs.TableAlias;
                    // With no explicit columns, "*" keeps the full row so that the literal columns
                    // are added alongside it.
                    if (queryArgs.Columns == null || queryArgs.Columns.Count == 0)
                    {
                        queryArgs.AddColumn("*");
                    }

                    queryArgs.AddLiteralColumn(string.Format(
@"(SELECT COUNT(*) FROM {0} da WHERE da.DistingAttrGroupIC = {1}.DistingAttrGroupIC AND da.DistingAttrGroupU = {1}.DistingAttrGroupU) DependentsCount
",
  SqlHelper.MakeTableName(dbSchema, "qi_GoodsDistingAttrGroups"),
  tableName));
                    queryArgs.AddLiteralColumn(string.Format(
@"(SELECT COUNT(*) FROM {0} att INNER JOIN {1} rel ON rel.AttachmentIC = att.IC AND rel.AttachmentU = att.U WHERE rel.[GoodsIC] = {2}.IC AND rel.[GoodsU] = {2}.U AND [SearchCode] = N'MainPicture') HasMainPicture
",
  SqlHelper.MakeTableName(dbSchema, "qi_GoodsAttachments"),
  SqlHelper.MakeTableName(dbSchema, "qi_GoodsAttachmentRelations"),
  tableName));
                    queryArgs.AddLiteralColumn(string.Format(
@"(SELECT COUNT(*) FROM {0} pVals WHERE pVals.[GoodsIC] = {1}.IC AND pVals.[GoodsU] = {1}.U) ParamValuesCount
",
  SqlHelper.MakeTableName(dbSchema, "qi_GoodsParamValues"),
  tableName));
                    // RepresentativeName comes from a correlated subquery here, not from the
                    // gRepre join used by the template-based queries.
                    queryArgs.AddLiteralColumn(string.Format(
@"(SELECT Name FROM {0} repr WHERE repr.[IC] = {1}.RepresentativeIC AND repr.[U] = {1}.RepresentativeU) RepresentativeName
",
  SqlHelper.MakeTableName(dbSchema, "qi_Goods"),
  tableName));
                    queryArgs.AddLiteralColumn(string.Format(
@"(SELECT COUNT(*) FROM {0} vars WHERE {1}.[IC] = vars.RepresentativeIC AND {1}.[U] = vars.RepresentativeU) VariantsCount
",
  SqlHelper.MakeTableName(dbSchema, "qi_Goods"),
  tableName));
                }
                MSSQLSelectQueryBuilder builder = new MSSQLSelectQueryBuilder(this);
                bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
                bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));
                if (orderByPrice | filterSortPrice)
                {
                    // This CASE is qualified with the qi_Goods table name and not with
                    // queryArgs.TableAlias.
                    var columnStr = string.Format(
@" CASE
WHEN ({0}.GoodsType = 2) THEN {1}({0}.IC, {0}.U)
WHEN (gop1.PriceType is not null) THEN gop1.OrgPriceExclVAT
WHEN (gop2.PriceType is not null) THEN gop2.OrgPriceExclVAT
WHEN (gdp.PriceType is not null) THEN
    CASE
      WHEN (({0}.PromotionPriceExclVAT is null) OR ({0}.PromotionPriceExclVAT > gdp.DealerPriceExclVAT)) THEN
        gdp.DealerPriceExclVAT
      ELSE
        {0}.PromotionPriceExclVAT
    END
ELSE
  CASE
    WHEN ({0}.PromotionPriceExclVAT IS NULL) THEN
       CASE
        WHEN ({0}.BasicPriceExclVAT = 0) THEN
          NULL
        ELSE          {0}.BasicPriceExclVAT
        END
    ELSE
      {0}.PromotionPriceExclVAT
  END
END as RealPriceExclVAT
",
                SqlHelper.MakeTableName(dbSchema, "qi_Goods"),
                SqlHelper.MakeTableName(dbSchema, "qi_RepresentativePriceFn"));
                    queryArgs.AddLiteralColumn(columnStr);
                    if (filterSortPrice)
                    {
                        var inclVAT = PortalController.Settings.ShopPricesInclVAT;
                        if (inclVAT)
                        {
                            queryArgs.AddLiteralColumn(columnStr.Replace("END as RealPriceExclVAT", "END as FilterSortPrice").Replace("ExclVAT", "InclVAT"));
                        }
                        else
                        {
                            queryArgs.AddLiteralColumn(columnStr.Replace("END as RealPriceExclVAT", "END as FilterSortPrice"));
                        }
                    }

                    // With the encapsulated builder, conditions target the outer wrapper "__tbl",
                    // and the empty order alias removes the column prefix in ORDER BY.
                    _whereAlias = "__tbl";
                    _orderAlias = "";
                    builder.Encapsulate = true;
                }
                if (queryArgs.Where != null)
                {
                    foreach (var exp in queryArgs.Where.GetAllExpressions())
                    {
                        // Group columns are pointed at the relation alias before the query is
                        // built; other expressions keep their aliases.
                        if (exp.Column.ColumnName.StartsWith("GoodsGroup")) exp.TableAlias = (this._goodsGroupAlias ?? "grel");
                    }
                }
                var sql = builder.BuildQuery(queryArgs, this);
                // Fills the JOIN, alias and schema placeholders that BuildQuery left in the text.
                sql = replaceCondition(sql, queryArgs.Where, queryArgs.TableAlias);
                // Restarts the timer so that the logged time covers the call that turns the SQL
                // into entities.
                start = DateTime.Now;
                var result = createEntitiesFromSqlQuery(sql);
                return result;
            }
            finally
            {
                end = DateTime.Now;
                string time = string.Format("<!-- QIGoodsSQLFactory getEntities(SelectQueryArgs queryArgs): {0}ms --> ",
                    (end - start).TotalMilliseconds.ToString());
                PortalController.WebPage.AddPageDebugInfo(time);
            }
        }

        /// <summary>
        /// After the base processing, evicts the goods from the entity cache and, unless the user
        /// parameter IgnoreAttachments is "1", loads their group relations from
        /// qi_GoodsGroupRelations and attaches them to each good.
        /// </summary>
        protected override IEnumerable<QIGoods> entitiesCreated(IEnumerable<QIGoods> entities)
        {
            // The result is materialized into an array, so the batching below can index it and the
            // same objects are returned.
            QIGoods[] goods = base.entitiesCreated(entities)?.ToArray();

            PortalController.Entity.RemoveCachedEntities(goods);

            if (this.UserParams.ContainsKey("IgnoreAttachments") && "1".Equals(this.UserParams["IgnoreAttachments"])) return goods;

            if (goods != null && goods.Length > 0)
            {
                int count = goods.Length;
                int itemCount;
                List<IQIObjectBase> subGoodsList = new List<IQIObjectBase>();
                var builder = new MSSQLSelectQueryBuilder(this);
                var groupArgs = new SelectQueryArgs { TableName = "qi_GoodsGroupRelations" };
                groupArgs.AddColumns("GoodsIC", "GoodsU", "GoodsGroupIC", "GoodsGroupU", "Primary");
                groupArgs.Where = null;

                // Takes goods from the end of the array in batches of at most 3000. With 7000
                // goods the batches hold 3000, 3000 and 1000, and the loop stops once count
                // reaches 0.
                while (true)
                {
                    itemCount = 0;
                    subGoodsList.Clear();
                    while (true)
                    {
                        subGoodsList.Add(goods[count - 1]);
                        count--;
                        itemCount++;
                        if (count == 0 || itemCount == 3000)
                            break;
                    }
                    if (subGoodsList.Count == 0) break;
                    // Restricts the relation query to the IC/U pairs of the current batch.
                    groupArgs.Where = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", subGoodsList);
                    var groupSql = builder.BuildQuery(groupArgs, this);
                    ArrayList items = getSqlHelper().ExecSqlReaderToArrayList(groupSql);
                    if (items != null && items.Count > 0)
                    {
                        foreach (object[] groupValues in items)
                        {
                            // The casts assume the reader returns long and int for the IC and U
                            // columns, in the order of AddColumns above.
                            long goodsIC = (long)groupValues[0];
                            int goodsU = (int)groupValues[1];

                            long goodsGroupIC = (long)groupValues[2];
                            int goodsGroupU = (int)groupValues[3];

                            bool isPrimary = Tools.ToBool(groupValues[4]);

                            // Each relation row is matched against every good in the batch, which
                            // costs rows times batch size per query.
                            for (int i = 0; i < subGoodsList.Count; i++)
                            {
                                QIGoods goods1 = subGoodsList[i] as QIGoods;
                                if (goods1.Equals(goodsIC, goodsU))
                                {
                                    goods1.AddGroupRelation(goodsGroupIC, goodsGroupU, isPrimary);
                                }
                            }
                        }
                    }
                    // Cleared so that the next batch builds its own condition.
                    groupArgs.Where = null;
                    if (count <= 0)
                        break;
                }
            }
            return goods;
        }

        /// <summary>
        /// Once set by getEntitiesByICUList, it changes alias choices in getAlias,
        /// getSelectSQLColumns, replaceCondition and addJoinsToSqlQuery.
        /// </summary>
        bool _isICUListQuery = false;
        /// <summary>
        /// Replaces the basic select with a DISTINCT wrapper around the aliased goods table before
        /// the base class runs the ICU-list query.
        /// </summary>
        protected override IEnumerable<QIGoods> getEntitiesByICUList(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount)
        {
            _isICUListQuery = true;
            // These aliases must be in place before getSelectSQLColumns below, because the
            // correlated subqueries are built against _alias.
            this._alias = "tbl";
            this._whereAlias = "__tbl";
            this._orderAlias = "";
            // Inner columns are qualified with "tbl", and conditions apply to the outer "__tbl"
            // wrapper.
            this.basicSelectSQLStatement = string.Intern(string.Format(@"SELECT DISTINCT /*COLUMNS2*/ FROM (SELECT /*DISTINCT*/ /*TOP*/ {0} /*COLUMNS*/ FROM {1} tbl /*JOIN*/) __tbl /*WHERE*/ /*GROUP*/ /*ORDER*/",
                                getSelectSQLColumns(subCondition), SqlHelper.MakeTableName(dbSchema, this.TableName)));
            return base.getEntitiesByICUList(ICUList, subCondition, orderBy, maxCount);
        }


        /// <summary>
        /// Works out the column alias and the WHERE alias. An explicit tableAlias is used for both;
        /// otherwise the stored fields are tried first and then the mode flags decide.
        /// </summary>
        protected void getAlias(string tableAlias, bool orderByPrice, bool filterSortPrice, out string alias, out string wherealias)
        {
            alias = tableAlias;
            wherealias = tableAlias;
            if (string.IsNullOrEmpty(tableAlias))
            {
                alias = _alias;
                if (string.IsNullOrEmpty(alias))
                {
                    // For example, an ICU-list query that is not a FilterSortPrice count gets
                    // "tbl", and a plain entity query gets FullTableName. The chosen value is
                    // stored in _alias.
                    alias = (_isICUListQuery && !(_isCountQuery & filterSortPrice) ? "tbl" : this.FullTableName);
                    _alias = alias;
                }
                wherealias = _whereAlias;
                if (string.IsNullOrEmpty(wherealias))
                {
                    // For example, a count without FilterSortPrice gets FullTableName, a
                    // FilterSortPrice count over an ICU list gets "tbl", and a regular entity
                    // query gets "tbl".
                    wherealias = ((this._isCountQuery || this._isFiltersQuery)
                        && (!(_isCountQuery & filterSortPrice) || !_isICUListQuery))
                        ? (this.FullTableName) : "tbl";
                }
            }
        }

        /// <summary>
        /// String overload. It applies the condition, then inserts the group join, the price joins
        /// and the alias substitutions into the placeholders. A null sql is returned unchanged.
        /// </summary>
        protected override string replaceCondition(string sql, Condition condition, string tableAlias)
        {
            if (sql == null) return sql;
            bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
            bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));
            string alias, whereAlias;
            getAlias(tableAlias, orderByPrice, filterSortPrice, out alias, out whereAlias);

            Condition goodsGroupCondition = null;
            if (condition != null)
            {
                // Found before the expression aliases below are changed, and later used to decide
                // whether the grel join is needed.
                goodsGroupCondition = EntityHelper.FindGroupCondition(condition, false);

                var exps = condition.GetAllExpressions();
                foreach (var exp in exps)
                {
                    if (string.IsNullOrEmpty(exp.TableAlias) && exp.Column.ColumnName.StartsWith("GoodsGroup"))
                    {
                        // Group expressions without an alias point at "tbl" when the price columns
                        // wrap the query, and otherwise at the group alias.
                        if (_isCountQuery & filterSortPrice || (!_isCountQuery && (orderByPrice | filterSortPrice)))
                            exp.TableAlias = "tbl";
                        else
                            exp.TableAlias = _goodsGroupAlias ?? "grel";
                    }
                }
            }

            var sb = new StringBuilder();
            // Plain counts apply the condition directly; every other query goes through the
            // outer-condition path against whereAlias.
            sb.Append(_isCountQuery && !filterSortPrice ? base.replaceCondition(sql, condition, whereAlias) : base.replaceOuterCondition(sql, condition, whereAlias));

            if (goodsGroupCondition != null)
            {
                sb = sb.Replace("/*JOIN*/", string.Format("INNER JOIN {0} grel ON grel.GoodsIC = {1}.IC AND grel.GoodsU = {1}.U /*JOIN*/",
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsGroupRelations"), alias));
                // The group columns are appended to the projection for outer filtering, except in
                // plain counts.
                if (!_isCountQuery | filterSortPrice)
                    sb = sb.Replace("/*ADDCOLUMNS*/", ",grel.GoodsGroupIC,grel.GoodsGroupU");
            }

            if (orderByPrice | filterSortPrice)
            {
                // When there is no user or organization, the IC/U values stay 0, so the
                // organization and dealer joins match no rows and the CASE falls back to the
                // promotion or basic price.
                var user = PortalController.GetUser() as IQIUser;
                long organizationIC = 0;
                long dealerCategoryIC = 0;
                int organizationU = 0;
                int dealerCategoryU = 0;
                var organization = user?.Organization;
                if (organization != null)
                {
                    organizationIC = organization.IC;
                    organizationU = organization.U;
                }
                // When a price provider service is registered, it chooses the dealer category;
                // otherwise the dealer category comes from the user's organization.
                var service = PortalController.GetService<IGoodsPriceProvider>() as IQIGoodsPriceProvider;
                if (service == null)
                {
                    if (organization != null)
                    {
                        dealerCategoryIC = organization.DealerCategoryIC;
                        dealerCategoryU = organization.DealerCategoryU;
                    }
                }
                else
                {
                    service.GetDealerICU(user, out dealerCategoryIC, out dealerCategoryU);
                }
                sb = sb.Replace("/*JOIN*/",
                    string.Format(
@"LEFT JOIN {0} gop1 ON (gop1.GoodsIC = {2}.IC) AND (gop1.GoodsU = {2}.U) AND (gop1.OrganizationIC = {3}) AND (gop1.OrganizationU = {4}) AND (gop1.PriceType = 1)
LEFT JOIN {0} gop2 ON (gop2.GoodsIC = {2}.IC) AND (gop2.GoodsU = {2}.U) AND (gop2.OrganizationIC = {3}) AND (gop2.OrganizationU = {4}) AND (gop2.PriceType = 2)
LEFT JOIN {1} gdp ON  (gdp.GoodsIC = {2}.IC) AND (gdp.GoodsU = {2}.U) AND (gdp.DealerCategoryIC = {5}) AND (gdp.DealerCategoryU = {6}) AND (gdp.PriceType = 4)
/*JOIN*/",
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsOrganizationPrices"),
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsDealerPrices"),
                    alias,
                    organizationIC,
                    organizationU,
                    dealerCategoryIC,
                    dealerCategoryU)
                   );
            }

            if (_isCountQuery)
            {
                if (this.Distinct & filterSortPrice)
                {
                    sb = sb.Replace("/*DBSCHEMA*/", _whereAlias ?? _alias ?? "tbl");
                }
                else
                {
                    sb = sb.Replace("/*DBSCHEMA*/", SqlHelper.MakeTableName(dbSchema, TableName));
                }
            }
            else
            {
                sb = sb.Replace("/*DBSCHEMA*/", _whereAlias ?? alias ?? "tbl");
            }
            // Resolves the alias placeholders last, after all the joins that contain them have
            // been inserted.
            sb = sb.Replace("/*TABLEORALIAS*/", alias ?? "");
            sb = sb.Replace("/*TABLEORALIASWITHDOT*/", alias == null ? "" : alias + ".");
            sb = sb.Replace("/*ORDERALIASWITHDOT*/", alias == null ? "" : alias + ".");

            return sb.ToString();
        }

        /// <summary>
        /// StringBuilder overload used by the count and ICU-list paths. It does nothing when sb or
        /// condition is null, so the joins and aliases are then left unresolved.
        /// </summary>
        protected override void replaceCondition(StringBuilder sb, Condition condition, string tableAlias)
        {
            if (sb == null || condition == null) return;

            bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
            bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));

            string alias, wherealias;
            getAlias(tableAlias, orderByPrice, filterSortPrice, out alias, out wherealias);
            // The base condition is written with the WHERE alias, or with the column alias when no
            // WHERE alias is known.
            base.replaceCondition(sb, condition, wherealias ?? alias);

            Condition goodsGroupCondition = EntityHelper.FindGroupCondition(condition, false);

            if (goodsGroupCondition != null)
            {
                if (this._isICUListQuery)
                {
                    alias = this._alias;
                    // In ICU-list queries the group columns are already projected into the derived
                    // table, so the grel qualifier is removed and the join is made against _alias.
                    sb = sb.Replace("grel.[GoodsGroup", "[GoodsGroup");
                }

                sb = sb.Replace("/*JOIN*/", string.Format("INNER JOIN {0} grel ON grel.GoodsIC = {1}.IC AND grel.GoodsU = {1}.U /*JOIN*/",
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsGroupRelations"), alias));
            }

            if (orderByPrice | filterSortPrice)
            {
                // The price joins need a table qualifier, so an empty alias falls back to the full
                // table name.
                if (string.IsNullOrEmpty(alias)) alias = this.FullTableName;
                var user = PortalController.GetUser() as IQIUser;
                long organizationIC = 0;
                long dealerCategoryIC = 0;
                int organizationU = 0;
                int dealerCategoryU = 0;
                var organization = user?.Organization;
                if (organization != null)
                {
                    organizationIC = organization.IC;
                    organizationU = organization.U;
                }
                var service = PortalController.GetService<IGoodsPriceProvider>() as IQIGoodsPriceProvider;
                if (service == null)
                {
                    if (organization != null)
                    {
                        dealerCategoryIC = organization.DealerCategoryIC;
                        dealerCategoryU = organization.DealerCategoryU;
                    }
                }
                else
                {
                    service.GetDealerICU(user, out dealerCategoryIC, out dealerCategoryU);
                }
                // ICU-list queries join the prices against _alias, the alias of the inner goods
                // table.
                sb = sb.Replace("/*JOIN*/", string.Format(
@"LEFT JOIN {0} gop1 ON (gop1.GoodsIC = {2}.IC) AND (gop1.GoodsU = {2}.U) AND (gop1.OrganizationIC = {3}) AND (gop1.OrganizationU = {4}) AND (gop1.PriceType = 1)
LEFT JOIN {0} gop2 ON (gop2.GoodsIC = {2}.IC) AND (gop2.GoodsU = {2}.U) AND (gop2.OrganizationIC = {3}) AND (gop2.OrganizationU = {4}) AND (gop2.PriceType = 2)
LEFT JOIN {1} gdp ON  (gdp.GoodsIC = {2}.IC) AND (gdp.GoodsU = {2}.U) AND (gdp.DealerCategoryIC = {5}) AND (gdp.DealerCategoryU = {6}) AND (gdp.PriceType = 4)
 /*JOIN*/",
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsOrganizationPrices"),
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsDealerPrices"),
                    _isICUListQuery ? _alias : alias,
                    organizationIC,
                    organizationU,
                    dealerCategoryIC,
                    dealerCategoryU));
            }

            sb = sb.Replace("/*DBSCHEMA*/", _whereAlias ?? alias ?? "tbl");
            sb = sb.Replace("/*TABLEORALIAS*/", alias);
            sb = sb.Replace("/*TABLEORALIASWITHDOT*/", alias == null ? "" : alias + ".");
            sb = sb.Replace("/*ORDERALIASWITHDOT*/", alias == null ? "" : alias + ".");
        }

        protected override string replaceSqlQueryParameters(string sql, int maxCount, string orderBy)
        {
            if (Tools.StringToBool((getUserParam("OrderByPrice") as string)))
            {
                if ("BasicPriceExclVAT".Equals(orderBy) || "Price".Equals(orderBy) || "FilterSortPrice".Equals(orderBy))
                {
                    // Sorting by price becomes a composite key wrapped in # markers, which skip
                    // the TmpNullOrder column below. For example, "Price" becomes
                    // COALESCE(RealPriceExclVAT, 0), then Name, IC and U.
                    orderBy = "#COALESCE(RealPriceExclVAT, 0), [Name], IC, U#";
                }
            }
            var columns = this.sqlColumns;
            var count = columns.Length;
            var lst = new List<string>(count + 3);
            for (int i = 0; i < count; i++)
            {
                lst.Add(SqlHelper.MakeColumnName(columns[i]));
            }

            bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
            bool filterSortPrice = Tools.StringToBool((getUserParam("FilterSortPrice") as string));
            if (orderByPrice)
            {
                // NULL prices become 0 in the outer projection, matching the COALESCE in the price
                // ordering.
                lst.Add("COALESCE(RealPriceExclVAT, 0) AS RealPriceExclVAT");
            }
            if (filterSortPrice) lst.Add("FilterSortPrice");
            // The computed subquery columns exist only outside count mode, so only then can they
            // be selected from the derived table.
            if (!this._isCountQuery)
            {
                lst.Add("DependentsCount");
                lst.Add("HasMainPicture");
                lst.Add("VariantsCount");
                lst.Add("ParamValuesCount");
            }

            // The marker is kept after the list so that the order helper column can be appended
            // after it.
            sql = sql.Replace("/*COLUMNS2*/", string.Join(",", lst.ToArray()) + "/*COLUMNS2*/");

            if (!string.IsNullOrEmpty(orderBy) && !(orderBy.StartsWith("#") && orderBy.EndsWith("#")))
            {
                var str = orderBy.Trim();
                if (!str.EndsWith(" DESC", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (str.EndsWith(" ASC", StringComparison.InvariantCultureIgnoreCase))
                    {
                        str = string.Format("/*ORDERALIASWITHDOT*/[{0}]",
                                    this.MapEntityToFactoryProperty(str.Substring(0, str.Length - 4)));
                    }
                    else
                    {
                        str = string.Format("/*ORDERALIASWITHDOT*/[{0}]", this.MapEntityToFactoryProperty(str));
                    }
                    // Produces TmpNullOrder, which is 1 when the sort column is NULL and 0
                    // otherwise.
                    str = string.Format("CASE WHEN /*ORDERALIASWITHDOT*/{0} IS NULL THEN 1 ELSE 0 END TmpNullOrder", str);
                    sql = sql.Replace("/*COLUMNS2*/", "," + str + "/*COLUMNS2*/");
                }
            }
            sql = base.replaceSqlQueryParameters(sql, maxCount, orderBy);

            // Runs after the base replacement, so any placeholders the base class emitted are
            // resolved as well.
            sql = sql.Replace("/*TABLEORALIAS*/", _alias ?? "tbl");
            sql = sql.Replace("/*TABLEORALIASWITHDOT*/", _alias == null ? "tbl." : _alias + ".");
            // _orderAlias takes precedence even when it is an empty string, which leaves ORDER BY
            // columns unqualified for the wrapped queries.
            sql = sql.Replace("/*ORDERALIASWITHDOT*/", _orderAlias ?? (_alias == null ? "tbl." : _alias + "."));
            return sql;
        }

        /// <summary>
        /// Adds the gRepre representative join and the gsr goods-set join that getSelectSQLColumns
        /// reads, and then lets the base class add its own joins.
        /// </summary>
        protected override string addJoinsToSqlQuery(string queryType, string sql)
        {
            // ICU-list queries fall back to "tbl", and other queries to the bare table name.
            string alias = _alias ?? (_isICUListQuery ? "tbl" : this.TableName);
            bool noRepresentativeJoin = Tools.StringToBool((getUserParam("NoRepresentativeJoin") as string));
            if ((!_isImporting && !_isFiltersQuery && !_isCountQuery))
            {
                // _includeRepreJoin overrides NoRepresentativeJoin, but only within the non-count,
                // non-filter, non-import case checked above.
                if (!noRepresentativeJoin || _includeRepreJoin)
                    sql = sql.Replace("/*JOIN*/", string.Format("LEFT JOIN {0} gRepre ON gRepre.[IC] = {1}.RepresentativeIC AND gRepre.[U] = {1}.RepresentativeU\n/*JOIN*/",
                         SqlHelper.MakeTableName(dbSchema, "qi_Goods"), alias ?? "tbl"));
            }
            if (!_isCountQuery)
            {
                sql = sql.Replace("/*JOIN*/", string.Format("LEFT JOIN {0} gsr ON gsr.[GoodsItemIC] = {1}.IC AND gsr.[GoodsItemU] = {1}.U\n/*JOIN*/",
                   SqlHelper.MakeTableName(dbSchema, "qi_GoodsSetRelations"), alias ?? "tbl"));
            }

            return base.addJoinsToSqlQuery(queryType, sql);
        }

        protected override string buildPagedEntitiesSqlQuery(QIGoods firstOrLastEntity, Condition condition, string orderBy, int maxCount, bool forward, bool includeFirstOrLastEntity, bool countOnly)
        {
            // Called with true, unlike the other lookups in this class, and the result is rendered
            // against "grel" below.
            var grpExp = EntityHelper.FindGroupCondition(condition, true);
            string sql = base.buildPagedEntitiesSqlQuery(firstOrLastEntity, condition, orderBy, maxCount, forward, includeFirstOrLastEntity, countOnly);

            sql = sql.Replace("/*TABLEORALIAS*/", _alias ?? "tbl");
            sql = sql.Replace("/*TABLEORALIASWITHDOT*/", _alias == null ? "tbl." : _alias + ".");
            sql = sql.Replace("/*ORDERALIASWITHDOT*/", _alias == null ? "tbl." : _alias + ".");
            if (grpExp != null)
            {
                // The join references the bare table name, so the FROM clause must expose the
                // goods table under that name.
                var alias = this.TableName;
                sql = sql.Replace("/*JOIN*/", string.Format("INNER JOIN {0} grel ON grel.GoodsIC = {1}.IC AND grel.GoodsU = {1}.U /*JOIN*/",
                    SqlHelper.MakeTableName(dbSchema, "qi_GoodsGroupRelations"), alias));
                sql = sql.Replace("/*WHERE2*/", "AND " + grpExp.ToString("grel"));
            }
            return sql;
        }

        /// <summary>
        /// Runs a paged query restricted to an ICU list. _orderAlias is saved and restored in
        /// finally, so the empty order alias applies only to this call.
        /// </summary>
        public override IEnumerable<QIGoods> GetEntitiesOnPage(IList<QIObjectID> ICUList, Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
        {
            var backOrderAlias = _orderAlias;
            try
            {
                _orderAlias = "";
                bool orderByPrice = Tools.StringToBool((getUserParam("OrderByPrice") as string));
                // Without price ordering, group conditions are written against the derived table
                // "tbl".
                if (!orderByPrice)
                    _goodsGroupAlias = "tbl";
                string sql = buildEntitiesOnPageSqlQuery(condition, orderBy, pageNumber, pageSize, recordsCount);
                sql = replaceSqlQueryParameters(sql, pageSize, orderBy);
                var sb = new StringBuilder();
                // The paged SQL is wrapped with the temporary-table setup for the ICU list.
                buildICUListTempTableSqlQuery(sb, sql, ICUList);
                // Any prefix placeholders still left are qualified with the full table name.
                sb.Replace("/*TABLEORALIASWITHDOT*/", FullTableName + ".");
                sb.Replace("/*/*ORDERALIASWITHDOT*/*/", "");

                return createEntitiesFromSqlQuery(sb.ToString());
            }
            finally
            {
                _orderAlias = backOrderAlias;
            }
        }

        /// <summary>
        /// Runs a paged query without an ICU list, restoring both the order alias and the group
        /// alias in finally.
        /// </summary>
        protected override IEnumerable<QIGoods> getEntitiesOnPage(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
        {
            var backOrderAlias = _orderAlias;
            var backGoodsGroupAlias = _goodsGroupAlias;
            try
            {
                _orderAlias = "";
                _goodsGroupAlias = "tbl";
                if (condition != null)
                {
                    foreach (var exp in condition.GetAllExpressions())
                    {
                        // Condition expressions already bound to "grel" are moved to "tbl",
                        // because the group columns are projected into the derived table; this
                        // changes the caller's condition object.
                        if ("grel".Equals(exp.TableAlias)) exp.TableAlias = (this._goodsGroupAlias);
                    }
                }
                string sql = buildEntitiesOnPageSqlQuery(condition, orderBy, pageNumber, pageSize, recordsCount);
                sql = replaceSqlQueryParameters(sql, pageSize, orderBy);
                sql = sql.Replace("/*TABLEORALIASWITHDOT*/", FullTableName + ".");
                sql = sql.Replace("/*/*ORDERALIASWITHDOT*/*/", "");
                // Outside the join's scope, the representative flag is read through its projected
                // alias RepresentativeDisplayInLists.
                sql = sql.Replace("gRepre.DisplayInLists =", "RepresentativeDisplayInLists =");

                return createEntitiesFromSqlQuery(sql);
            }
            finally
            {
                _orderAlias = backOrderAlias;
                _goodsGroupAlias = backGoodsGroupAlias;
            }
        }

        protected override IEnumerable<QIGoods> getEntities(Condition condition, string orderBy, int maxCount)
        {
            // Null and non-matching conditions go straight to the base class with _alias
            // unchanged; real conditions first set _alias to "tbl".
            if (condition == null || condition is NonMatchingCondition) return base.getEntities(condition, orderBy, maxCount);
            _alias = "tbl";
            return base.getEntities(condition, orderBy, maxCount);
        }

        /// <summary>
        /// Lets the base class handle extension columns, which columnAllowsNull treats as always
        /// nullable.
        /// </summary>
        protected override bool supportsExtendedColumns => true;

        /// <summary>
        /// Goods columns that may be saved as NULL, in addition to those the base class allows.
        /// </summary>
        static readonly string[] _nullableColumns = new string[] {
                "ShortName",
                "ShortNote",
                "Description",
                "Code",
                "EAN",
                "PromotionPriceExclVAT",
                "PromotionPriceInclVAT",
                "SalesStatus",
                "Color",
                "BarCode",
                "Dimension1",
                "Dimension2",
                "Dimension3",
                "Weight",
                "Volume",
                "Warranty",
                "ResponsiblePerson",
                "StockLevel",
                "StockLevelValidity",
                "Availability",
                "SaleabilityOrder",

                "RecommendedPriceInclVAT",
                "RecommendedPriceExclVAT",

                "RepresentativeIC",
                "RepresentativeU",
                "DistingAttrGroupIC",
                "DistingAttrGroupU",
                "DistingAttrGroupValueIC",
                "DistingAttrGroupValueU"
        };
        protected override bool columnAllowsNull(string columnName)
        {
            // Any column with the extension prefix is nullable, then the listed names, and after
            // that the base class decides.
            if (columnName.StartsWith(extColumnsPrefix)) return true;
            int index = Array.IndexOf(_nullableColumns, columnName);
            if (index > -1) return true;
            return base.columnAllowsNull(columnName);
        }

        /// <summary>
        /// Saves a goods entity. For some imports it forces update-only mode, and afterwards
        /// restores the previous updateOnly value.
        /// </summary>
        protected override void saveEntity(QIGoods entity, string[] updateTestColumns, bool useTransaction)
        {
            // Locking the instance keeps concurrent saves from interleaving their changes to the
            // shared updateOnly and _isImporting fields.
            lock (this)
            {
                bool backUpdate = this.updateOnly;
                _isImporting = (entity.State & EntityState.Imported) == EntityState.Imported;
                // Import method type "6" or import method "StockLevel" switches to update-only
                // mode, but only outside temporary-table imports.
                if (_isImporting && !this.UseTemporaryTable && ("6".Equals(entity["System.ImportMethodType"].ToString()) || "StockLevel".Equals(entity["System.ImportMethod"])))
                    this.updateOnly = true;
                base.saveEntity(entity, updateTestColumns, useTransaction);
                updateOnly = backUpdate;
            }
        }

        /// <summary>
        /// Maps entity property names to factory columns. FilterSortPrice is sorted by
        /// RealPriceExclVAT, and the two Real* prices pass through unchanged because they are
        /// computed columns.
        /// </summary>
        protected override string mapEntityToFactoryProperty(string entityPropertyName)
        {
            if ("FilterSortPrice".Equals(entityPropertyName)) return "RealPriceExclVAT";
            if ("RealPriceExclVAT".Equals(entityPropertyName)) return entityPropertyName;
            if ("RealPriceInclVAT".Equals(entityPropertyName)) return entityPropertyName;
            return base.mapEntityToFactoryProperty(entityPropertyName);
        }

        /// <summary>
        /// Builds the default SELECT template once and interns it; later reads return the cached
        /// text.
        /// </summary>
        protected override string basicSelect
        {
            get
            {
                if (string.IsNullOrEmpty(basicSelectSQLStatement))
                {
                    basicSelectSQLStatement = string.Intern(string.Format(@"SELECT /*DISTINCT*/ /*TOP*/ {0} /*COLUMNS*/ FROM {1} tbl /*JOIN*/ /*WHERE*/ /*GROUP*/ /*ORDER*/",
                                getSelectSQLColumns(), SqlHelper.MakeTableName(dbSchema, this.TableName)));
                    // Set after the columns are built, so statements built afterwards qualify with
                    // the "tbl" alias from this template.
                    _alias = "tbl";
                }
                return basicSelectSQLStatement;
            }
        }

        /// <summary>
        /// Resets every per-query flag and alias except _isICUListQuery, so state from one query
        /// does not leak into the next.
        /// </summary>
        protected override void initInstance()
        {
            base.initInstance();
            this._isCountQuery = false;
            this._isFiltersQuery = false;
            this._alias = null;
            this._whereAlias = null;
            this._includeRepreJoin = false;
            this._isImporting = false;
            this._orderAlias = null;
            this._goodsGroupAlias = null;
        }
        /// <summary>
        /// Returns each distinct value of a goods attribute with the number of matching goods,
        /// exposed through the [_GoodsCount_] column. It logs and returns null when the attribute
        /// does not map to a factory column.
        /// </summary>
        public IQIGoods[] GetFilterAttributeValues(string attributeName, Condition condition)
        {
            // Filters mode leaves out the representative columns and join; it is reset in finally.
            this._isFiltersQuery = true;
            try
            {
                string attrName = MapEntityToFactoryProperty(attributeName);
                if (String.IsNullOrEmpty(attrName))
                {
                    PortalController.Logging.LogItem(LogItemTypes.Backward, "GetFilterAttributeValues", null,
                                                    "Attribute " + attributeName + " not found.", null);
                    return null;
                }
                // The inner DISTINCT on IC and the attribute makes each good count once per value
                // even when the group join duplicates its rows; for example, a red good in two
                // groups still adds 1 to red.
                string template = string.Format(@"SELECT DISTINCT {0}, COUNT(*) AS [_GoodsCount_] FROM
(
SELECT 
DISTINCT  
IC,
{0}
FROM {1}
/*JOIN*/
/*WHERE*/
 ) q
GROUP BY {0}
ORDER BY {0}
",
                                               SqlHelper.MakeColumnName(attrName),
                                               SqlHelper.MakeTableName(dbSchema, "qi_Goods")
                                               );

                template = replaceCondition(template, condition);
                IQIGoods[] rs = createEntitiesFromSqlQuery(template)?.ToArray();
                return rs;

            }
            finally
            {
                this._isFiltersQuery = false;
            }
        }

        public void Index(IList<IEntity> entities)
        {
            // Looks up the search provider registered for goods and passes the entities to the
            // portal search indexer.
            var searchProv = PortalController.GetService<IQIEntitySearchProvider<IGoods>>();
            PortalController.Search.Index(searchProv, entities);
        }
    }
}
