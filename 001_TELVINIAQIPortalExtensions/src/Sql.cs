/*
 * Runs a parameterless stored procedure against the portal database, adding the configured schema
 * to names that contain no dot.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Xml;
using FENDANIA.Portal;

namespace TELVINIA.QIPortal.Extensions
{
    public static class Sql
    {
        #region ExecSp
        public static void ExecSp(string spName)
        {
            using (var dal = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                // A name such as "MyProc" gets the configured schema added; "dbo.MyProc" is used
                // as it stands.
                if (spName.IndexOf(".", StringComparison.Ordinal) == -1) spName = SqlHelper.MakeTableName(PortalController.Settings.DBSchema, spName);

                SqlCommand cmd = new SqlCommand(spName);
                cmd.CommandType = CommandType.StoredProcedure;

                dal.ExecSqlNonQuery(cmd);
            }
        }
        #endregion
    }


}
