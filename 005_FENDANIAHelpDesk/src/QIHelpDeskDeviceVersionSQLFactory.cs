/*
 * SQL factory for device versions stored in HelpDeskDeviceVersions. Its entity query, existence
 * check and count all pass their SQL through replaceValues first. Unless the NoGoodsRelation user
 * parameter is true, that step joins the relation table and reads the device columns from it.
 * Otherwise it drops those columns from the query.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

using FENDANIA.Portal;
using TELVINIA.Utils.Data;


namespace FENDANIA.HelpDesk
{
  public class QIHelpDeskDeviceVersionSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskDeviceVersion>
  {
    public QIHelpDeskDeviceVersionSQLFactory() : base()
    {
      this.initialize();
    }

    public QIHelpDeskDeviceVersionSQLFactory(SqlConnection connection)
      : base(connection)
    {
      this.initialize();
    }

    public QIHelpDeskDeviceVersionSQLFactory(String connectionString) : base(connectionString)
    {
      this.initialize();
    }

    private void initialize()
    {
      base.initialize("HelpDeskDeviceVersions", QIHelpDeskDeviceVersion.EntityProperties);
    }

    protected virtual string replaceValues(string sql)
    {
      StringBuilder sb = new StringBuilder(sql);

      bool ngr = false;

      if (UserParams != null && UserParams.ContainsKey("NoGoodsRelation")) ngr = (bool)UserParams["NoGoodsRelation"];
      if (!ngr)
      {
        // Both forms go through the #DIC# and #DU# markers so the later Replace of the bare name
        // cannot hit text already rewritten; "[DeviceIC]" ends as "rel.[DeviceIC]", not
        // "rel.[rel.[DeviceIC]]".
        sb.Replace("[DeviceIC]", "#DIC#");
        sb.Replace("DeviceIC", "#DIC#");

        sb.Replace("[DeviceU]", "#DU#");
        sb.Replace("DeviceU", "#DU#");

        sb.Replace("#DIC#", "rel.[DeviceIC]");
        sb.Replace("#DU#", "rel.[DeviceU]");

        sb.Replace("/*JOIN*/", $"INNER JOIN {SqlHelper.MakeTableName(dbSchema, "qi_HelpDeskDeviceVersionRelations")} rel ON rel.DeviceVersionIC = IC AND rel.DeviceVersionU = U /*JOIN*/");
      }
      else
      {
        // Without the relation table the device columns have no source, so they are removed from
        // the column list.
        sb.Replace("[DeviceIC],[DeviceU],", "");
      }
      return sb.ToString();
    }

    protected override IEnumerable<QIHelpDeskDeviceVersion> createEntitiesFromSqlQuery(string sql)
    {
      sql = replaceValues(sql);
      return base.createEntitiesFromSqlQuery(sql);
    }

    protected override bool exists(string sql)
    {
      sql = replaceValues(sql);
      return base.exists(sql);
    }

    protected override int getCount(string sql)
    {
      sql = replaceValues(sql);
      return base.getCount(sql);
    }
  }
}
