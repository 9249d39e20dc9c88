/*
 * Maps help-desk devices to the HelpDeskDevices table through the base factory, and additionally
 * lets the RecipientIC and RecipientU columns hold NULL, for example when a device has no
 * recipient.
 */
using System;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;
using System.Data.SqlClient;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskDeviceSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskDevice>
	{
		private readonly string[] _nullable = { "RecipientIC", "RecipientU" };
				
		#region Constructors

		public QIHelpDeskDeviceSQLFactory() {
			initialize();
		}

		public QIHelpDeskDeviceSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskDeviceSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskDevices", QIHelpDeskDevice.EntityProperties);
		}
		#endregion

		/// <summary>
		/// Column names must match the _nullable entries exactly, including case; others use the
		/// base rule.
		/// </summary>
		protected override bool columnAllowsNull(string columnName) {
			if (Array.IndexOf(_nullable, columnName) > -1)
				return true;
			else
				return base.columnAllowsNull(columnName);
		}
	}
}
