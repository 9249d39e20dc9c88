/*
 * SQL factory for device-to-version relation rows in the HelpDeskDeviceVersionRelations table.
 * Every constructor runs initialize, which sets the table and columns and configures the base for
 * insert-only saves with an existence check, keyed by the four device and version columns, without
 * paging.
 */
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
  public class QIHelpDeskDeviceVersionRelationsSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskDeviceVersionRelations>
  {
    private readonly string _sqlTableName = "HelpDeskDeviceVersionRelations";

    public QIHelpDeskDeviceVersionRelationsSQLFactory() : base()
    {
      this.initialize();
    }

    public QIHelpDeskDeviceVersionRelationsSQLFactory(System.Data.SqlClient.SqlConnection connection)
      : base(connection)
    {
      this.initialize();
    }

    public QIHelpDeskDeviceVersionRelationsSQLFactory(string connectionString) : base(connectionString)
    {
      this.initialize();
    }

    private void initialize()
    {
      base.initialize(this._sqlTableName, QIHelpDeskDeviceVersionRelations.EntityProperties);

      this.insertOnly = true;

      this.checkForExistenceOnSave = true;

      this.identityColumnName = "DeviceIC, DeviceU, DeviceVersionIC, DeviceVersionU";

      this.pagingSupported = false;
    }
  }
}
