/*
 * Binds the exchange-rate entity to the ExchangeRates table: each constructor passes its
 * connection choice to the base factory, then registers the table name and QIExchangeRate's
 * property list.
 */
#region Usings

using System.Data.SqlClient;

using TELVINIA.Utils.Data;
using FENDANIA.Portal;

#endregion

namespace FENDANIA.Shop
{
    /// <summary>
    /// SQL továrna pro měnové kurzy
    /// </summary>
    public class QIExchangeRateSQLFactory : QIEntitySQLFactoryBase<QIExchangeRate>
    {
        #region Constructors

        public QIExchangeRateSQLFactory() : base()
        {
            initialize();
            
        }

        public QIExchangeRateSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();

        }

        public QIExchangeRateSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();

        }
        #endregion
        #region Implementation of IPortalEntitySQLFactory
        private string _sqlTableName = "ExchangeRates";

        private void initialize()
        {
            // Field initializers run before the base constructor, so _sqlTableName is already set
            // here.
            base.initialize(_sqlTableName, QIExchangeRate.EntityProperties);
        }

        #endregion
    }
}
