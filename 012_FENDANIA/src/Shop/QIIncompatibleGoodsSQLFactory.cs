/*
 * Supplies SQL access for the IncompatibleGoods table. Each constructor ends in initialize, which
 * sets a four-column composite key and binds the table and QIIncompatibleGoods properties.
 */
using System.Data.SqlClient;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Obsahuje SQL přikazy pro tabulku IncompatibleGoods
    /// </summary>
    public class QIIncompatibleGoodsSQLFactory : QIEntitySQLFactoryBase<QIIncompatibleGoods>
    {
        private string _sqlTableName = "IncompatibleGoods";

        public QIIncompatibleGoodsSQLFactory()
            : base()
        {
            initialize();
        }


        public QIIncompatibleGoodsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        public QIIncompatibleGoodsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            // A row is keyed by both goods' IC and U pairs, so each ordered pair of incompatible
            // goods is stored once; with alwaysUseIdentityColumns these keys are always used.
            identityColumnName = "GoodsIC,GoodsU,IncompatibleGoodsIC,IncompatibleGoodsU";
            alwaysUseIdentityColumns = true;
            base.initialize(_sqlTableName, QIIncompatibleGoods.EntityProperties);
        }
    }
}
