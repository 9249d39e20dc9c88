using System.Data.SqlClient;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Trida pro vytvoreni SQL prikazu pro persistentni IQIProcessTransportLocations.
    /// </summary>
    public class QIProcessTransportLocationsSQLFactory : QIEntitySQLFactoryBase<QIProcessTransportLocations>
    {
        private readonly string _sqlTableName = "ProcessTransportLocations";

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIProcessTransportLocationsSQLFactory"/> tridy.
        /// </summary>
        public QIProcessTransportLocationsSQLFactory()
        {
            initialize();
        }

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIProcessTransportLocationsSQLFactory"/> tridy s danou konfiguraci.
        /// </summary>
        /// <param name="connection">Spojeni s databazi.</param>
        public QIProcessTransportLocationsSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QIProcessTransportLocationsSQLFactory"/> tridy s danou konfiguraci.
        /// </summary>
        /// <param name="connectionString">Retezec s konfiguraci pro pripojeni k databazi.</param>
        public QIProcessTransportLocationsSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            // The base initialization must run first, so the flags set below are not overwritten
            // by it.
            base.initialize(_sqlTableName, QIProcessTransportLocations.EntityProperties);
            // This is a link table: rows are only ever added or removed, and insert-only avoids
            // updates to rows whose columns are all key columns.
            insertOnly = true;
            // An existence check before inserting keeps duplicate location links out of the table.
            checkForExistenceOnSave = true;
            // The four-part key is both sides of the link, so a location appears at most once per
            // transport process.
            identityColumnName = "TransportProcessIC, TransportProcessU, TransportLocationIC, TransportLocationU";
            pagingSupported = false;
        }
    }
}
