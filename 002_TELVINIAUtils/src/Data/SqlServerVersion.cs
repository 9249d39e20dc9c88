/*
 * Gives SQL Server releases integer values, from 8 for 2000 to 13 for 2016.
 */
using System.Data.SqlClient;

namespace TELVINIA.Utils.Data
{
  public enum SqlServerVersion
  {
    SqlServer2000	= 8,
    SqlServer2005 = 9,
    SqlServer2008 = 10,
    SqlServer2012 = 11,
    SqlServer2014 = 12,
    SqlServer2016 = 13
  }
}
