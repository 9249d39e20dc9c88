/*
 * Binds the SQL entity factory for external login relations to the ExternalLoginRelations table
 * and its entity property list. Each constructor passes the connection to the base factory and
 * then calls initialize, which sets a comma-separated identity key and makes the factory always
 * use identity columns.
 */
namespace FENDANIA.Portal
{
    public class QIExternalLoginRelationsSQLFactory : QIEntitySQLFactoryBase<QIExternalLoginRelations>
	{
        #region variables

        private string _sqlTableName = "ExternalLoginRelations";

		#endregion

		#region constructors

		public QIExternalLoginRelationsSQLFactory() : base()
		{
			initialize();
		}

		public QIExternalLoginRelationsSQLFactory(System.Data.SqlClient.SqlConnection connection): base(connection)
		{
            initialize();
        }

		public QIExternalLoginRelationsSQLFactory(string connectionString): base(connectionString)
		{
            initialize();
        }

		#endregion

		#region private functions

		private void initialize()
		{
			identityColumnName = "LoginIC,LoginU,ParentLoginIC,ParentLoginIC";
			alwaysUseIdentityColumns = true;
			initialize(_sqlTableName, QIExternalLoginRelations.EntityProperties);
		}

		#endregion
	}
}
