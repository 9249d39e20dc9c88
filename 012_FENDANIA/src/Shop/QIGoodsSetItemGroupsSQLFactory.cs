/*
 * Supplies SQL access for the GoodsSetItemGroups table. Each constructor prepares the base
 * connection the way its arguments ask and then calls initialize, which binds the base factory to
 * the table name and the QIGoodsSetItemGroups property list.
 */
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using FENDANIA.Shop;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Obsahuje SQL przíkazy pro tabulku QIGoodsSetItemGroups
    /// </summary>
    public class QIGoodsSetItemGroupsSQLFactory : FENDANIA.Portal.QIEntitySQLFactoryBase<QIGoodsSetItemGroups>
    {
        private string _sqlTableName = "GoodsSetItemGroups";

        public QIGoodsSetItemGroupsSQLFactory() : base()
        {
            initialize();
        }


        public QIGoodsSetItemGroupsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIGoodsSetItemGroupsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            // Unlike the other set factories, no identity columns are set, so the base defaults
            // apply.
            base.initialize(_sqlTableName, QIGoodsSetItemGroups.EntityProperties);
        }


    }
}
