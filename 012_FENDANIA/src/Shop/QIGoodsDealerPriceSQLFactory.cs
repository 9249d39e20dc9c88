/*
 * Maps goods dealer prices to the GoodsDealerPrices table through the generic entity factory, as
 * insert-only with no paging. It picks which columns identify an existing row based on the price
 * type, and renames the entity's price properties to the table's DealerPrice column names in both
 * directions.
 */
using System.Data;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public class QIGoodsDealerPriceSQLFactory : EntitySQLFactoryBase<QIGoodsDealerPrice> {
        private readonly string _sqlTableName = "GoodsDealerPrices";

        public QIGoodsDealerPriceSQLFactory() {
            initialize();
        }
        public QIGoodsDealerPriceSQLFactory(IDbConnection connection) : base(connection) {
            initialize();
        }
        public QIGoodsDealerPriceSQLFactory(string connectionString) : base(connectionString) {
            initialize();
        }

        private void initialize() {
            initialize(_sqlTableName, QIGoodsDealerPrice.EntityProperties);
            // These flags are read by the base factory and are set here for every constructor
            // path.
            insertOnly = true;
            pagingSupported = false;
        }

        protected override void saveEntity(QIGoodsDealerPrice entity, string[] updateTestColumns, bool useTransaction) {
            base.saveEntity(entity, updateTestColumns, useTransaction);
        }

        protected override string createUpdateWhereCondition(QIGoodsDealerPrice entity, string[] updateTestColumns) {
            // Price type 5 rows are matched by goods and quantity range. For example, QuantityFrom
            // 10, QuantityTo 50, GoodsIC 7, GoodsU 1 gives [QuantityFrom] = 10 AND [QuantityTo] =
            // 50 AND [GoodsIC] = 7 AND [GoodsU] = 1. All other types are matched by dealer
            // category only.
            if (entity.PriceType == 5) {
                return string.Format("[QuantityFrom] = {0} AND [QuantityTo] = {1} AND [GoodsIC] = {2} AND [GoodsU] = {3}", entity.QuantityFrom, entity.QuantityTo, entity.GoodsIC, entity.GoodsU);
            }
            return string.Format("[DealerCategoryIC] = {0} AND [DealerCategoryU] = {1}", entity.DealerCategoryIC, entity.DealerCategoryU);
        }
        /// <summary>
        /// This must stay the exact inverse of mapFactoryToEntityProperty, so that values read and
        /// written use the same column pairs.
        /// </summary>
        protected override string mapEntityToFactoryProperty(string entityPropertyName)
        {
            if ("PriceExclVAT".Equals(entityPropertyName))
                return "DealerPriceExclVAT";
            else if ("PriceInclVAT".Equals(entityPropertyName))
                return "DealerPriceInclVAT";
            return base.mapEntityToFactoryProperty(entityPropertyName);
        }

        protected override string mapFactoryToEntityProperty(string sqlName)
        {
            if ("DealerPriceExclVAT".Equals(sqlName))
                return "PriceExclVAT";
            else if ("DealerPriceInclVAT".Equals(sqlName))
                return "PriceInclVAT";
            return base.mapFactoryToEntityProperty(sqlName);
        }
    }
}
