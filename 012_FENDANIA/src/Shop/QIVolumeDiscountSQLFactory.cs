using System.Data;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// The volume discounts (qi_VolumeDiscounts: from the Amount of the basket the DiscountPct), read by the basket.
    /// </summary>
    public class QIVolumeDiscountSQLFactory : EntitySQLFactoryBase<VolumeDiscount> {
        private readonly string _sqlTableName = "VolumeDiscounts";

        public QIVolumeDiscountSQLFactory() {
            initialize();
        }
        public QIVolumeDiscountSQLFactory(IDbConnection connection) : base(connection) {
            initialize();
        }
        public QIVolumeDiscountSQLFactory(string connectionString) : base(connectionString) {
            initialize();
        }

        private void initialize() {
            initialize(_sqlTableName, VolumeDiscount.EntityProperties);
            pagingSupported = false;
        }
    }
}
