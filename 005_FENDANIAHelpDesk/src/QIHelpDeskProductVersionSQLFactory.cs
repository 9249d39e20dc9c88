/*
 * Binds help-desk product version entities to the HelpDeskProductVersions table; the three
 * constructors differ only in how the connection is supplied, and all data access comes from the
 * base factory.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using System.Data.SqlClient;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskProductVersionSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskProductVersion>
	{
		#region Constructors

		public QIHelpDeskProductVersionSQLFactory() {
			initialize();
		}

		public QIHelpDeskProductVersionSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskProductVersionSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskProductVersions", QIHelpDeskProductVersion.EntityProperties);
		}
		#endregion
	}
}
