using FENDANIA.Portal;

namespace FENDANIA.Shop {
    /// <summary>
    /// Binds payment method entities to the "PaymentMethods" table; every constructor path runs
    /// initialize so the table name and property list are set before use.
    /// </summary>
    public class QIPaymentMethodSQLFactory : QIEntitySQLFactoryBase<QIPaymentMethod> {
        private readonly string _sqlTableName = "PaymentMethods";

        public QIPaymentMethodSQLFactory() {
            initialize();
        }

        public QIPaymentMethodSQLFactory(System.Data.SqlClient.SqlConnection connection) : base(connection) {
            initialize();
        }

        public QIPaymentMethodSQLFactory(string connectionString) : base(connectionString) {
            initialize();
        }

        private void initialize() {
            base.initialize(_sqlTableName, QIPaymentMethod.EntityProperties);
        }
    }
}
