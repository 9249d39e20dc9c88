/*
 * Binds help-desk product entities to the HelpDeskProducts table; each constructor form only picks
 * the connection source and then registers the table and entity properties with the base factory.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using System.Data.SqlClient;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskProductSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskProduct>
	{
		#region Constructors

		public QIHelpDeskProductSQLFactory() {
			initialize();
		}

		public QIHelpDeskProductSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskProductSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskProducts", QIHelpDeskProduct.EntityProperties);
		}
		#endregion
	}
}
