using System;
using System.Data;
using System.Data.Common;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Xml;
using TELVINIA.Web;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Tovarni tridu pro praci s objekty typu <see cref="QIAccessRights"/> v relacni databazi
	/// </summary>
	public class QIAccessRightsSQLFactory : QIEntitySQLFactoryBase<QIAccessRights>
	{
		#region Private fields
		/// <summary>
		/// Database table that holds QIAccessRights rows.
		/// </summary>
		private string _sqlTableName = "AccessRights";
		#endregion
		#region Constructors

		/// <summary>
		/// Vytvori novou instanci tovarni tridy
		/// </summary>
		public QIAccessRightsSQLFactory()
		{
			this.initialize();
		}

		/// <summary>
		/// Vytvori novou instanci tovarni tridy navazanou na dane pripojeni
		/// </summary>
		/// <param name="connection">Pripojeni k databazi</param>
		public QIAccessRightsSQLFactory(IDbConnection connection)
			: base(connection)
		{
			this.initialize();

		}


		/// <summary>
		/// Vytvori novou instanci tovarni tridy navazanou na dane SQL spojeni
		/// </summary>
		/// <param name="connectionString">Connektc string pro pripojeni k databazi</param>
		public QIAccessRightsSQLFactory(string connectionString)
			: base(connectionString)
		{
			this.initialize();
		}

		#endregion

		#region Initialization methods

		private void initialize()
		{
			// Binds the factory to the AccessRights table, using the same property list as the
			// entity.
			this.initialize(_sqlTableName, QIAccessRights.EntityProperties);
		}

		#endregion


		/// <summary>
		/// When the only update test column is InternalID, rows are matched by InternalID.
		/// Otherwise any update matches on the natural key login IC + U + FunctionName, and the
		/// given columns are not used. Values are formatted with SqlHelper.MakeSQLValue.
		/// </summary>
		protected override string createUpdateWhereCondition(QIAccessRights entity, string[] updateTestColumns)
		{
			if (updateTestColumns != null && updateTestColumns.Length == 1 && "InternalID".Equals(updateTestColumns[0]))
				return string.Format("[InternalID] = {0}", SqlHelper.MakeSQLValue(entity["InternalID"]));
			else
				return string.Format("[LoginIC]={0} AND [LoginU]={1} AND [FunctionName]={2}", SqlHelper.MakeSQLValue(entity.LoginIC), SqlHelper.MakeSQLValue(entity.LoginU), SqlHelper.MakeSQLValue(entity.FunctionName));
		}

	}
}
