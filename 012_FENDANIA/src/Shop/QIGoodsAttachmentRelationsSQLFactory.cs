/*
 * SQL factory that stores goods-attachment relation rows in the GoodsAttachmentRelations table.
 * Every constructor ends in initialize, which passes the table and property names to the base
 * class.
 */
using System.Data.SqlClient;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
	public class QIGoodsAttachmentRelationsSQLFactory : QIEntitySQLFactoryBase<QIGoodsAttachmentRelations>
	{
    private readonly string _sqlTableName = "GoodsAttachmentRelations";

    public QIGoodsAttachmentRelationsSQLFactory()
    {
      initialize();
    }
    public QIGoodsAttachmentRelationsSQLFactory(SqlConnection connection)
    : base(connection)
    {
      initialize();
    }
    public QIGoodsAttachmentRelationsSQLFactory(string connectionString)
    : base(connectionString)
    {
      initialize();
    }

    private void initialize()
    {
      base.initialize(_sqlTableName, QIGoodsAttachmentRelations.EntityProperties);

      // Rows are only inserted and are checked for existence on save. They are identified by four
      // key columns, and paging is turned off.
      insertOnly = true;
      checkForExistenceOnSave = true;
      base.identityColumnName = "GoodsIC, GoodsU, AttachmentIC, AttachmentU";
      pagingSupported = false;
    }
	}
}
