/*
 * Reads and writes shipment services on top of the shared SQL factory base. Reading builds one
 * SELECT that joins services (t1) to shipment methods (t2) and goods (t3), with column aliases
 * prefixed by 'Shipment.' or 'Goods.'. Each row is then split into a QIShipmentService and a goods
 * entity, which is stored as its ShipmentGoodsItem. Saving runs an UPDATE, then an INSERT if no
 * row changed. A static instance count manages one sync-status handler: the constructor that
 * brings the count to one subscribes it, and Dispose removes it when the count returns to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Events;

namespace FENDANIA.Shop {

    public class QIShipmentServiceSQLFactory : QIEntitySQLFactoryBase<QIShipmentService> {
        private static int _instanceCount;
        private readonly string _sqlTableName = "ShipmentServices";

        public QIShipmentServiceSQLFactory() {
            initialize();
        }

        public QIShipmentServiceSQLFactory(SqlConnection connection) : base(connection) {
            initialize();
        }

        public QIShipmentServiceSQLFactory(string connectionString) : base(connectionString) {
            initialize();
        }

        private void initialize() {
            base.initialize(_sqlTableName, QIShipmentService.EntityProperties);

            System.Threading.Interlocked.Increment(ref _instanceCount);
            if (_instanceCount == 1)
                PortalController.Events.AddHandler<ISyncStatusChangedEvent>(synchronizationFinished);
        }

        /// <summary>
        /// After a shipment-method sync finishes, deletes services whose ShipmentMethodIC and
        /// ShipmentMethodU pair matches no method row.
        /// </summary>
        private void synchronizationFinished(ISyncStatusChangedEvent eventArgs) {
            if ("ShipmentMethods".Equals(eventArgs.SyncName) && eventArgs.ProcessStatus == ProcessStatus.Finished) {
                string sqlCmd = String.Format("DELETE FROM {0} WHERE NOT EXISTS (SELECT * FROM {1} m WHERE m.IC = {0}.ShipmentMethodIC AND m.U = {0}.ShipmentMethodU)",
                    SqlHelper.MakeTableName(dbSchema, "qi_ShipmentServices"), SqlHelper.MakeTableName(dbSchema, "qi_ShipmentMethods"));
                getSqlHelper().ExecSqlNonQuery(sqlCmd);
            }                
        }

        /// <summary>
        /// Qualifies bracketed column names in caller conditions and orderings with the alias of
        /// the table holding them, t1 for service columns and t2 for method columns, so they stay
        /// unambiguous in the join; for example, "[LimitPrice] &gt; 10" becomes "t1.[LimitPrice]
        /// &gt; 10". Matching is plain text, so only these exact bracketed forms are rewritten.
        /// </summary>
        private string setPrefix(string names) {
            StringBuilder namesPrefix = new StringBuilder(names);
			namesPrefix.Replace("[ShipmentMethodIC]", "t1.[ShipmentMethodIC]")
				.Replace("[ShipmentMethodU]", "t1.[ShipmentMethodU]")
				.Replace("[GoodsIC]", "t1.[GoodsIC]")
				.Replace("[GoodsU]", "t1.[GoodsU]")
				.Replace("[ShipmentMethodName]", "t2.[ShipmentMethodName]")
				.Replace("[LimitPrice]", "t1.[LimitPrice]")
				.Replace("[LimitDimension]", "t1.[LimitDimension]")
				.Replace("[LimitWeight]", "t1.[LimitWeight]")
				.Replace("[AllowedLoginType]", "t2.[AllowedLoginType]")
				.Replace("[MaxDimension1]", "t2.[MaxDimension1]")
				.Replace("[MaxDimension2]", "t2.[MaxDimension2]")
				.Replace("[MaxDimension3]", "t2.[MaxDimension3]")
				.Replace("[MaxDimensionSum]", "t2.[MaxDimensionSum]")
                .Replace("[MaxCircumLength]", "t2.[MaxCircumLength]")
                .Replace("[MaxWeight]", "t2.[MaxWeight]");

            return namesPrefix.ToString();            
        }

        protected override IEnumerable<QIShipmentService> getEntities(Condition condition, string orderBy, int maxCount) {
            string[] sqlColumnsBase = sqlColumns;
            string[] sqlColumnsTemp = new string[sqlColumnsBase.Length];
            for (int i = 0; i < sqlColumnsBase.Length; i++)
                sqlColumnsTemp[i] = SqlHelper.MakeColumnName(sqlColumnsBase[i]);

            // The goods columns come from a new goods entity's persistable property names, mapped
            // to factory column names. The loop below pairs the two lists by index, so the mapped
            // list must match in order and length.
            IEntityFactory goodsFactory = EntityHelper.GetEntityFactory<IGoods>();
            IEntityPropertyMapper goodsPropertyMapper = EntityHelper.GetEntityPropertyMapper<IGoods>();
            IEntity shoppingCartItemEntity = goodsFactory.CreateNewEntity() as IEntity;
            string[] goodsPropertiesNames = shoppingCartItemEntity.PersistablePropertyNames;
            IList<string> goodsMappedColumnsNames = goodsFactory.MapEntityToFactoryProperty(new List<string>(goodsPropertiesNames));

            string[] goodsSqlColumns = new string[goodsMappedColumnsNames.Count];
            // A mapped column X for property P becomes t3.[X] AS 'Goods.P', and the row loop
            // strips this back to P.
            for (int i = 0; i < goodsMappedColumnsNames.Count; i++)
                goodsSqlColumns[i] = String.Format("t3.[{0}] AS 'Goods.{1}'", goodsMappedColumnsNames[i], goodsPropertiesNames[i]);


            string sqlMaxCount = String.Empty;
            // TOP is added only for a count from 1 to Int32.MaxValue - 1; zero, a negative count
            // or Int32.MaxValue leaves the result unlimited.
            if (maxCount > 0 && maxCount < Int32.MaxValue) {
                sqlMaxCount = "TOP " + maxCount.ToString();
            }
            string sqlCondition = String.Empty;
            if (condition != null) {
                sqlCondition = "WHERE " + setPrefix(condition.ToString());
            }
            string sqlOrderBy = String.Empty;
            // Splits a trailing ASC or DESC off the text so only the name is bracketed. For
            // "LimitPrice DESC" the index is 10, so columnName is "LimitPrice" and order is "DESC"
            // without its space. Text without either keyword is used whole as the column.
            if (!String.IsNullOrEmpty(orderBy)) {
                string columnName = orderBy;
                string order = String.Empty;
                int index = orderBy.IndexOf(" ASC", StringComparison.InvariantCultureIgnoreCase);
                if (index == -1) index = orderBy.IndexOf(" DESC", StringComparison.InvariantCultureIgnoreCase);
                if (index > -1) {
                    columnName = orderBy.Substring(0, index);
                    order = orderBy.Substring(index + 1);
                }
                sqlOrderBy = "ORDER BY " + setPrefix(SqlHelper.MakeColumnName(columnName) + order);
            }

            // Placeholders: {0} the goods columns, {1} the WHERE clause, {2} the TOP, {3} the
            // ORDER BY, and {4} and {5} the schema-qualified services and methods tables. The
            // inner joins drop any service whose method or goods row is missing.
            string sqlString = string.Format("SELECT {2} t1.[ShipmentMethodIC] AS 'Shipment.ShipmentMethodIC', t1.[ShipmentMethodU] AS 'Shipment.ShipmentMethodU', t1.[LimitPrice] AS 'Shipment.LimitPrice', t1.[LimitDimension] AS 'Shipment.LimitDimension', t1.[LimitWeight] AS 'Shipment.LimitWeight', t2.[ShipmentMethodName] AS 'Shipment.ShipmentMethodName', {0} FROM {4} t1 inner join {5} t2 on t2.IC = t1.ShipmentMethodIC and t2.U = t1.ShipmentMethodU inner join qi_Goods t3 on t3.IC = t1.GoodsIC and t3.U = t1.GoodsU {1} {3}",
                String.Join(",", goodsSqlColumns), sqlCondition, sqlMaxCount, sqlOrderBy, SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_ShipmentServices"), SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_ShipmentMethods"));

            List<String> columnNameList = new List<string>();
            ArrayList entityArrayList = getSqlHelper().ExecSqlReaderToArrayList(sqlString, columnNameList);
            // A query with no rows returns null, not an empty sequence.
            if (entityArrayList.Count == 0) return null;
            List<QIShipmentService> entityList = new List<QIShipmentService>();
            foreach (object[] values in entityArrayList) {
                QIShipmentService entity = createEntityInstance();
                IQIGoods shoppingCartItem = null;
                entityList.Add(entity);
                for (int i = 0; i < values.Length; i++) {
                    // Substring(9) removes 'Shipment.' and Substring(6) removes 'Goods.'. Goods
                    // values are applied only when a goods property mapper exists, and the goods
                    // entity is created on its first column.
                    if (columnNameList[i].StartsWith("Shipment")) setEntityProperty(null, entity, columnNameList[i].Substring(9), values[i]);
                    else if (columnNameList[i].StartsWith("Goods") && goodsPropertyMapper != null) {
                        if (shoppingCartItem == null) shoppingCartItem = goodsFactory.CreateNewEntity() as IQIGoods;
                        goodsPropertyMapper.SetProperty(shoppingCartItem, columnNameList[i].Substring(6), values[i]);
                    }
                }
                // The goods item is marked as a shipment-service item. It is then attached to the
                // service, even when it stayed null.
                if (shoppingCartItem != null) shoppingCartItem["GoodsType"] = QIGoodsType.ShipmentService;
                setEntityProperty(null, entity, "ShipmentGoodsItem", shoppingCartItem);                
            }
            return entitiesCreated(entityList.ToArray());
        }

        protected override void saveEntity(QIShipmentService entity, string[] updateTestColumns, bool useTransaction) {
            // SafeInsert is forced on for this save and cleared afterwards only if it was not
            // already set, so the caller's flag ends as it began.
            bool safeInsert = (entity.State & EntityState.SafeInsert) == EntityState.SafeInsert;
            entity.State |= EntityState.SafeInsert;

			IEntityFactory shipmentMethodFactory = EntityHelper.GetEntityFactory<IShipmentMethod>();
			IQIGoods goodsItem = entity.ShipmentGoodsItem;

			// A null or empty-Guid InternalID gets a new id before the statement is built.
			if (entity.InternalID == null || (entity.InternalID is Guid && (Guid)entity.InternalID == Guid.Empty)) 
				entity.CreateNewId();

			// Placeholders {1}-{4} are filled by the format call below with method and goods IC/U.
			// An upsert is matched on these unless the caller asks to match by InternalID alone.
			string whereColumns = "[ShipmentMethodIC] = {1} AND [ShipmentMethodU] = {2} AND [GoodsIC] = {3} AND [GoodsU] = {4}";
			// Only an updateTestColumns holding exactly InternalID (in any case) switches matching
			// to InternalID; any other list keeps the key-column match.
			if (updateTestColumns != null && updateTestColumns.Length == 1 && "InternalID".Equals(updateTestColumns[0], StringComparison.InvariantCultureIgnoreCase)) {
				whereColumns = "[InternalID] = " + SqlHelper.MakeSQLValue(entity.InternalID);
			}
			// An empty limit is passed to MakeSQLValue as null instead of being read through the
			// decimal getter; LimitPrice is always read.
			object limitDimension = null;
			if (!entity.IsPropertyEmpty("LimitDimension")) {
				limitDimension = entity.LimitDimension;
			}
			object limitWeight = null;
			if (!entity.IsPropertyEmpty("LimitWeight")) {
				limitWeight = entity.LimitWeight;
			}

			// UPDATE followed by IF @@ROWCOUNT = 0 INSERT acts as an upsert, because @@ROWCOUNT
			// reflects the UPDATE just before it. ShipmentGoodsItem must be set, since its IC and
			// U fill {3} and {4}.
			string sqlString = string.Format(@"UPDATE {0} SET [LimitPrice] = {5}, [LimitDimension] = {6}, [LimitWeight] = {7} WHERE " + whereColumns + @"  
IF (@@ROWCOUNT = 0) 
  INSERT INTO {0}([ShipmentMethodIC], [ShipmentMethodU], [GoodsIC], [GoodsU], [LimitPrice], [LimitDimension], [LimitWeight]) VALUES ({1}, {2}, {3}, {4}, {5}, {6}, {7}) 

",				SqlHelper.MakeTableName(dbSchema, this.TableName), SqlHelper.MakeSQLValue(entity.ShipmentMethodIC), SqlHelper.MakeSQLValue(entity.ShipmentMethodU), SqlHelper.MakeSQLValue(goodsItem.IC), SqlHelper.MakeSQLValue(goodsItem.U), SqlHelper.MakeSQLValue(entity.LimitPrice), SqlHelper.MakeSQLValue(limitDimension), SqlHelper.MakeSQLValue(limitWeight));

			// SET DATEFORMAT ymd goes in the same batch as the upsert, and useTransaction is
			// passed through to the helper.
			getSqlHelper().ExecSqlNonQuery(String.Format("SET DATEFORMAT ymd\n{0}", sqlString), useTransaction);
			if (!safeInsert) entity.State ^= EntityState.SafeInsert;
		}

        /// <summary>
        /// Reverses the constructor's count while isDisposed is false; the sync handler is removed
        /// when the count reaches zero.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (!isDisposed) {
                System.Threading.Interlocked.Decrement(ref _instanceCount);
                if (_instanceCount == 0)
                    PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(synchronizationFinished);
                base.Dispose(disposing);
            }
        }

    }

}
