/*
 * Stores formatted-text images in the FormattedTextImages table. The constructors pass the
 * connection to the base factory and bind the table and its property list. Saving is overridden
 * with one SQL batch that acts as an upsert. It updates the Image of the row keyed by object IC,
 * object U, object name, attribute name and file name, or inserts a new row when no row was
 * updated.
 */
using TELVINIA.Utils.Data;
using System.Data;
using System.Data.SqlClient;

namespace FENDANIA.Portal
{
    public class QIFormattedTextImageSQLFactory : QIEntitySQLFactoryBase<QIFormattedTextImage>
	{
        #region constructors

        public QIFormattedTextImageSQLFactory() : base()
        {
            initialize();
        }
        
        public QIFormattedTextImageSQLFactory(SqlConnection connection) : base(connection)
        {
            initialize();
        }

        public QIFormattedTextImageSQLFactory(string connectionString) : base(connectionString)
        {
            initialize();
        }

        #endregion

        #region private functions

		private void initialize()
		{
			initialize("FormattedTextImages", QIFormattedTextImage.EntityProperties);
		}

        #endregion

        #region protected functions

        protected override void saveEntityWithCondition(QIFormattedTextImage entity, string updateTestCondition, bool useTransaction)
        {
            // A null entity is ignored and nothing is written.
            if (entity == null)
                return;

            ISqlBasedProvider helper = getSqlHelper();
            
            using (IDbCommand command = helper.CreateCommand())
            {
                // The UPDATE runs first, and an @@ROWCOUNT of 0 triggers the INSERT, so one
                // command either replaces the image or adds the row. Only these six columns are
                // written. The table name is qualified with dbSchema.
                command.CommandText = string.Format("SET DATEFORMAT ymd\n" +
                    "UPDATE {0} SET [Image]=@Image WHERE [ObjectIC]=@ObjectIC AND [ObjectU]=@ObjectU AND [ObjectName]=@ObjectName AND [AttributeName]=@AttributeName AND [FileName]=@FileName \n" +
                    "IF (@@ROWCOUNT = 0) INSERT INTO {0} ([ObjectIC], [ObjectU], [ObjectName], [AttributeName], [FileName], [Image]) VALUES (@ObjectIC, @ObjectU, @ObjectName, @AttributeName, @FileName, @Image)", SqlHelper.MakeTableName(dbSchema, TableName));

                // BigInt and Int match the long IC and int U used elsewhere for object keys.
                command.Parameters.Add(SqlHelper.MakeSqlParameter("@ObjectIC", SqlDbType.BigInt, entity.ObjectIC));
                command.Parameters.Add(SqlHelper.MakeSqlParameter("@ObjectU", SqlDbType.Int, entity.ObjectU));
                command.Parameters.Add(SqlHelper.MakeSqlParameter("@ObjectName", SqlDbType.NVarChar, entity.ObjectName));
                command.Parameters.Add(SqlHelper.MakeSqlParameter("@AttributeName", SqlDbType.NVarChar, entity.AttributeName));
                command.Parameters.Add(SqlHelper.MakeSqlParameter("@FileName", SqlDbType.NVarChar, entity.FileName));
                // The image bytes go in as a VarBinary parameter, with -1 passed where the other
                // parameters give no size.
                command.Parameters.Add(SqlHelper.MakeSqlParameter("@Image", SqlDbType.VarBinary, -1, entity.Image));

                helper.ExecSqlNonQuery(command);
            }
        }

        #endregion
    }
}
