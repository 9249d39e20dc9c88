/*
 * Maintains the link table that pairs shipment methods with payment methods, on the shared SQL
 * factory base in insert-only mode, with an existence check on save and no paging. Every
 * constructor calls initialize, which also counts instances in a static field. The instance whose
 * increment brings the count to one subscribes to sync-status events. When a shipment-method or
 * payment-method sync reports Finished, that handler deletes link rows whose method no longer
 * exists.
 */
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using TELVINIA.Utils.Data;
using System;
using System.Data.SqlClient;
using TELVINIA.Utils.Events;

namespace FENDANIA.Shop {
    public class QIRelatedPaymentShipmentMethodSQLFactory : QIEntitySQLFactoryBase<QIRelatedPaymentShipmentMethod> {
        private static int _instanceCount;
        private readonly string _sqlTableName = "RelatedPaymentShipmentMethods";

        public QIRelatedPaymentShipmentMethodSQLFactory() {
            initialize();
        }
        
        public QIRelatedPaymentShipmentMethodSQLFactory(SqlConnection connection) : base(connection) {            
            initialize();
        }

        public QIRelatedPaymentShipmentMethodSQLFactory(string connectionString) : base(connectionString) {            
            initialize();
        }

        private void initialize() {
            base.initialize(_sqlTableName, QIRelatedPaymentShipmentMethod.EntityProperties);
            insertOnly = true;
            checkForExistenceOnSave = true;
            // The identity is the IC and U key columns of both linked methods, given together as
            // one comma-separated string.
            identityColumnName = "ShipmentMethodIC, ShipmentMethodU, PaymentMethodIC, PaymentMethodU";
            pagingSupported = false;

            System.Threading.Interlocked.Increment(ref _instanceCount);
            if (_instanceCount == 1)
                PortalController.Events.AddHandler<ISyncStatusChangedEvent>(synchronizationFinished);
        }

        /// <summary>
        /// Runs on the instance that subscribed it, so both deletes use that instance's dbSchema
        /// and SQL helper. A link row survives only when a method row has the same IC and U pair;
        /// for example, a row with ShipmentMethodIC 7 needs a shipment method with IC 7 and a
        /// matching U.
        /// </summary>
        private void synchronizationFinished(ISyncStatusChangedEvent eventArgs) {
            if ("ShipmentMethods".Equals(eventArgs.SyncName) && eventArgs.ProcessStatus == ProcessStatus.Finished) {
                string sqlCmd = String.Format("DELETE FROM {0} WHERE NOT EXISTS (SELECT * FROM {1} m WHERE m.IC = {0}.ShipmentMethodIC AND m.U = {0}.ShipmentMethodU)",
                    SqlHelper.MakeTableName(dbSchema, "qi_RelatedPaymentShipmentMethods"), SqlHelper.MakeTableName(dbSchema, "qi_ShipmentMethods"));
                getSqlHelper().ExecSqlNonQuery(sqlCmd);
            }
            if ("PaymentMethods".Equals(eventArgs.SyncName) && eventArgs.ProcessStatus == ProcessStatus.Finished) {
                string sqlCmd = String.Format("DELETE FROM {0} WHERE NOT EXISTS (SELECT * FROM {1} m WHERE m.IC = {0}.PaymentMethodIC AND m.U = {0}.PaymentMethodU)",
                    SqlHelper.MakeTableName(dbSchema, "qi_RelatedPaymentShipmentMethods"), SqlHelper.MakeTableName(dbSchema, "qi_PaymentMethods"));
                getSqlHelper().ExecSqlNonQuery(sqlCmd);
            }
        }
    }
}
