/*
 * Maps help-desk contracts to the HelpDeskContracts table with the base factory's default
 * behaviour, except that the signature date and the two recipient key columns may be stored as
 * NULL.
 */
using System;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using System.Data.SqlClient;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskContractSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskContract>
	{
		private readonly string[] _nullable = { "ContractSignatureDate", "RecipientIC", "RecipientU" };
		

		#region Constructors

		public QIHelpDeskContractSQLFactory() {
			initialize();
		}

		public QIHelpDeskContractSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskContractSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskContracts", QIHelpDeskContract.EntityProperties);
		}
		#endregion

		/// <summary>
		/// The name lookup is an exact, case-sensitive match against _nullable; other columns fall
		/// back to the base rule.
		/// </summary>
		protected override bool columnAllowsNull(string columnName) {
			if (Array.IndexOf(_nullable, columnName) > -1)
				return true;
			else
				return base.columnAllowsNull(columnName);
		}
	}
}
