/*
 * Defines the SQL entity factory for attribute value redefinitions. Every constructor passes its
 * connection setup to the base factory and then calls initialize, which turns paging off and binds
 * the factory to the AttrValueRedefinitions table. The query override only forwards to the base
 * implementation.
 */
using TELVINIA.Web;
using System.Data.SqlClient;

namespace FENDANIA.Portal
{
    public class QIAttrValueRedefinitionSQLFactory : QIEntitySQLFactoryBase<QIAttrValueRedefinition>
    {
        #region variables

        private readonly string _sqlTableName = "AttrValueRedefinitions";

        #endregion

        #region constructors

        public QIAttrValueRedefinitionSQLFactory() : base()
        {
            initialize();
        }

        public QIAttrValueRedefinitionSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIAttrValueRedefinitionSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        #endregion

        #region private functions

        private void initialize()
        {
            pagingSupported = false;

            // Only the table name is passed here. Unlike the other factories, no entity property
            // list is given to the base initialize.
            initialize(_sqlTableName);
        }

        #endregion

        #region protected functions

        protected override System.Collections.ArrayList createEntitiesExecuteSqlQuery(string sql, System.Collections.Generic.IList<string> colNames)
        {
            return base.createEntitiesExecuteSqlQuery(sql, colNames);
        }

        #endregion
    }
}
