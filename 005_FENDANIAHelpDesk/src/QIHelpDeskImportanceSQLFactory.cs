/*
 * Binds help-desk importance entities to the HelpDeskImportances table; every constructor,
 * whatever its connection source, runs the same initialization, and all querying and saving comes
 * from the base factory unchanged.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using System.Data.SqlClient;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskImportanceSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskImportance>
	{
		#region Constructors

		public QIHelpDeskImportanceSQLFactory() {
			initialize();
		}

		public QIHelpDeskImportanceSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskImportanceSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskImportances", QIHelpDeskImportance.EntityProperties);
		}
		#endregion
	}
}
