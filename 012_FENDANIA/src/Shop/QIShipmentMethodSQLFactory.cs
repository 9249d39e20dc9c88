/*
 * Loads and saves shipment method entities through the shared SQL factory base, which every
 * constructor binds to the ShipmentMethods table name and QIShipmentMethod's property list.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop {
    public class QIShipmentMethodSQLFactory : QIEntitySQLFactoryBase<QIShipmentMethod> {
        private readonly string _sqlTableName = "ShipmentMethods";

        public QIShipmentMethodSQLFactory() {
            initialize();
        }

        public QIShipmentMethodSQLFactory(System.Data.SqlClient.SqlConnection connection) : base(connection) {
            initialize();
        }

        public QIShipmentMethodSQLFactory(string connectionString) : base(connectionString) {
            initialize();
        }

        private void initialize() {
            base.initialize(_sqlTableName, QIShipmentMethod.EntityProperties);
        }
    }
}
