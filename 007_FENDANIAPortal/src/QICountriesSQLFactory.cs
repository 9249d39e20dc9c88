using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace FENDANIA.Portal {
    /// <summary>
    /// Factory for building QICountry entities from SQL storage
    /// </summary>
    public class QICountriesSQLFactory: QIEntitySQLFactoryBase<QICountry> {
        /// <summary>
        /// Table backing QICountry rows.
        /// </summary>
        private readonly string _sqlTableName = "Countries";

        /// <summary>
        /// Initializes a new instance of the <see cref="QICountriesSQLFactory"/> class.
        /// </summary>
        public QICountriesSQLFactory()
        {
            initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QICountriesSQLFactory"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public QICountriesSQLFactory(SqlConnection connection): base((connection as IDbConnection)) {
            initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QICountriesSQLFactory"/> class.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        public QICountriesSQLFactory(string connectionString): base(connectionString) {
            initialize();
        }

        //-------------------------------------
        private void initialize()
        {
            // Only the country-specific properties are mapped to columns; the common entity
            // properties are not passed here.
            List<string> properties = new List<string>(QICountry.EntityProperties);
            initialize(_sqlTableName, properties.ToArray());
        }

        //-------------------------------------
        protected override bool columnAllowsNull(string columnName)
        {
            // Default may be NULL in storage even if the base factory's rule says otherwise.
            if("Default".Equals(columnName, StringComparison.InvariantCultureIgnoreCase)) return true;
            return base.columnAllowsNull(columnName);
        }
    }
}
