/*
 * Configures the entity SQL factory for GoodsDistingAttrValues, the link table that
 * getGoodsAttrValues joins to connect a group value with attribute values.
 */
namespace FENDANIA.Shop
{
    using System.Data.SqlClient;
    using FENDANIA.Portal;

    public class QIGoodsDistingAttrValuesSQLFactory : QIEntitySQLFactoryBase<QIGoodsDistingAttrValues>
    {
        public QIGoodsDistingAttrValuesSQLFactory()
        {
            initialize();
        }

        public QIGoodsDistingAttrValuesSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIGoodsDistingAttrValuesSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            initialize("GoodsDistingAttrValues", QIGoodsDistingAttrValues.EntityProperties);
            // The factory is flagged insert-only with an existence check on save, and its identity
            // is the four-column key given as one comma-separated string. Paging is disabled.
            this.insertOnly = true;
            this.checkForExistenceOnSave = true;
            this.identityColumnName = "DistingAttrGroupValueIC, DistingAttrGroupValueU, ValueIC, ValueU";
            this.pagingSupported = false;
        }
    }
}
