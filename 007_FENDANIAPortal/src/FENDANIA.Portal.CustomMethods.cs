/*
 * Deletes stale rows from four portal tables in one pass: baskets older than 14 days that belong
 * to the user whose Login is "Anonymous", plus rows in the user settings, log and sync queue
 * tables. PurgeTables opens one SQL helper and runs each purge in its own try/catch, so a failure
 * on one table is logged under that table's name and the other purges still run.
 * GetAnonymousUserCondition builds the basket filter, which is then cached in a field for later
 * calls.
 */
using System;
using System.Data.SqlClient;

using Newtonsoft.Json;

using TELVINIA;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Data;

using FENDANIA.Portal.Data;
using FENDANIA.Shop;

namespace FENDANIA.Portal
{
	public class Maintenance
	{
		/// <summary>
		/// Cached basket filter. It stays null, and is rebuilt on the next call, while no anonymous
		/// user is found. Its date check is SQL text evaluated by the server, so caching it does
		/// not freeze the cutoff.
		/// </summary>
		TELVINIA.Utils.Data.Condition _anonymousBasketCondition = null;

		public void PurgeTables()
		{
			string dbOwner = PortalController.Settings.GetDBSchema();
			try
			{
				using (ISqlBasedProvider sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
				{
					try
					{
						if (_anonymousBasketCondition == null)
							_anonymousBasketCondition = GetAnonymousUserCondition();
						if (_anonymousBasketCondition != null)
						{
							EntityHelper.RemoveEntities<IBasket>(_anonymousBasketCondition);
						}
					}
					catch (Exception ex)
					{
						PortalController.Logging.LogException(ex, "Maintenance.PurgeTables", "qi_Basket");
					}
					try
					{
						// Removes settings rows older than 14 days whose UserId contains no comma,
						// and also any row past its ExpirationDate, whatever its age.
						sqlHelper.ExecSqlNonQuery("DELETE FROM " +
							SqlHelper.MakeTableName(dbOwner, "qi_UserSettings")
							+ " WHERE ([CreateDate] < DATEADD(day, -14, GETDATE()) AND CHARINDEX(',', [UserId]) = 0) OR ([ExpirationDate] < GETDATE())");
					}
					catch (Exception ex)
					{
						PortalController.Logging.LogException(ex, "Maintenance.PurgeTables", "qi_UserSettings");
					}
					try
					{
						// Only log rows older than 14 days with LogType 6 or ProcessStatus 2 are
						// removed.
						sqlHelper.ExecSqlNonQuery("DELETE FROM " +
							SqlHelper.MakeTableName(dbOwner, "qi_Log")
							+ " WHERE [Date] < DATEADD(day, -14, GETDATE()) AND (([LogType] = 6) OR ([ProcessStatus] = 2))");
					}
					catch (Exception ex)
					{
						PortalController.Logging.LogException(ex, "Maintenance.PurgeTables", "qi_Log");
					}
					try
					{
						sqlHelper.ExecSqlNonQuery("DELETE FROM " +
							SqlHelper.MakeTableName(dbOwner, "qi_SyncQueue")
							+ " WHERE ([SyncEndDate] < DATEADD(day, -14, GETDATE())) AND ([ProcessStatus] = 2)");
					}
					catch (Exception ex)
					{
						PortalController.Logging.LogException(ex, "Maintenance.PurgeTables", "qi_SyncQueue");
					}
				}
			}
			catch (Exception ex)
			{
				PortalController.Logging.LogException(ex, "DeleteSearchedTerms", null);
			}
		}

		private Condition GetAnonymousUserCondition()
		{
			Condition condition = null;
			EntitySelectQueryArgs args = new EntitySelectQueryArgs();
			args.AddColumns(new string[] { "IC", "U" });
			args.Where = new SqlEntityCondition("Login", "Anonymous");
			IUser[] users = EntityHelper.GetEntities<IUser>(args);
			if (users != null && users.Length > 0)
			{
				// Only the first matching user is used: its IC/U pair, combined with a
				// CreationDate older than 14 days, forms the filter.
				condition = PortalUtils.AddICUCondition((Condition)null, users[0] as IQIObjectBase).And(
					new LiteralCondition(
						"[CreationDate] < DATEADD(day, -14, GETDATE())"
						));
			}
			return condition;
		}
	}
}
