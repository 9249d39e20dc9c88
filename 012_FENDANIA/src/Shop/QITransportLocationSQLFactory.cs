using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Trida pro vytvoreni SQL prikazu pro persistentni IQITransportLocation.
    /// </summary>
    public class QITransportLocationSQLFactory : QIEntitySQLFactoryBase<QITransportLocation>
    {
        private string _sqlTableName = "TransportLocations";

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QITransportLocationSQLFactory"/> tridy.
        /// </summary>
        public QITransportLocationSQLFactory()
        {
            initialize();
        }

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QITransportLocationSQLFactory"/> tridy s danou konfiguraci.
        /// </summary>
        /// <param name="connection">Spojeni s databazi.</param>
        public QITransportLocationSQLFactory(SqlConnection connection)
            : base(connection)
        {
            initialize();
        }

        /// <summary>
        /// (nemelo by se pouzivat) Konstruktor <see cref="QITransportLocationSQLFactory"/> tridy s danou konfiguraci.
        /// </summary>
        /// <param name="connectionString">Retezec s konfiguraci pro pripojeni k databazi.</param>
        public QITransportLocationSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        private void initialize()
        {
            base.initialize(_sqlTableName, QITransportLocation.EntityProperties);
        }

        /// <summary>
        /// Vytvori SQL prikaz naplnujici do DB k provedeni operace Update, Insert nebo Delete nad
        /// danymi entitami o presne danem ICU.
        /// </summary>
        /// <param name="sb">Retezec s predpisem.</param>
        /// <param name="sql">Data s provadenou operaci.</param>
        /// <param name="ICUList">Seznam ICU, nad kterymi bude operace provedena.</param>
        protected override void buildICUListTempTableSqlQuery(StringBuilder sb, string sql, IList<QIObjectID> ICUList)
        {
            // A single ICU with IC 0 stands for "all locations", which are then filtered through
            // the process link table instead of a list of IDs.
            if ((ICUList.Count == 1) && (ICUList[0].IC == 0))
            {
                long transportProcessIC = 0;
                int transportProcessU = 0;
                object obj;
                if (UserParams.TryGetValue("TransportProcessIC", out obj))
                {
                    // These casts throw if the caller stored a value of another numeric type, for
                    // example an int under TransportProcessIC.
                    transportProcessIC = (long)obj;
                }
                if (UserParams.TryGetValue("TransportProcessU", out obj))
                {
                    transportProcessU = (int)obj;
                }

                // With no process IC given, the join keeps every location linked to any process,
                // for example any location that has at least one row in the link table.
                if (transportProcessIC > 0)
                {
                    // The trailing JOIN marker is added back so that later builders can still
                    // insert further joins.
                    sb.Append(sql.Replace("/*JOIN*/",
                        String.Format("INNER JOIN qi_ProcessTransportLocations __ptpl ON " +
                        "(/*TABLEORALIASWITHDOT*/IC = __ptpl.TransportLocationIC AND /*TABLEORALIASWITHDOT*/U = __ptpl.TransportLocationU AND " +
                        "__ptpl.TransportProcessIC = {0} AND __ptpl.TransportProcessU = {1} ) /*JOIN*/ ",
                        transportProcessIC, transportProcessU)));
                }
                else
                {
                    sb.Append(sql.Replace("/*JOIN*/",
                        "INNER JOIN qi_ProcessTransportLocations __ptpl ON (/*TABLEORALIASWITHDOT*/IC = __ptpl.TransportLocationIC AND /*TABLEORALIASWITHDOT*/U = __ptpl.TransportLocationU) /*JOIN*/ "));
                }
            }
            else
            {
                base.buildICUListTempTableSqlQuery(sb, sql, ICUList);
            }
        }
    }
}
