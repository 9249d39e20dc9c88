/*
 * Puts stored orders, help-desk tickets, logins and log entries back into the unprocessed state so
 * they are sent again, and reports how many rows each reset changed. Execute checks ExtAppID,
 * reads which groups to reset from an optional ResendDataParams element, and runs resetOrders,
 * resetTickets, resetLogins and resetLogs in that order. Each reset issues an UPDATE that sets
 * ProcessStatus and SyncRetryCount to 0. The affected-row count returned by ExecuteCommand is
 * written as an attribute on the ResendDataCounts element of the response.
 */
using System;
using System.Xml;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal.WS.Commands
{
    public class ResendData : ICommandExecutor
	{
		public object Execute(XmlNode commandElement)
		{
			XmlElement messageElem = commandElement.NodeType == XmlNodeType.Document ? ((XmlDocument)commandElement).DocumentElement : commandElement as XmlElement;

			string extAppID = messageElem.GetAttribute("ExtAppID");
			if (!PortalController.Settings.ExtAppID.Equals(extAppID))
				throw new Exception("External Application ID does not match.");

			// Without a ResendDataParams child every group is reset. With it, each group is reset
			// only if its attribute converts to true.
			XmlElement dataElem = TELVINIA.Utils.Xml.XPathCache.SelectSingleNode(messageElem, "./ResendDataParams") as XmlElement;

			XmlDocument outputDoc = new XmlDocument();
			outputDoc.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ExecuteResponse Command=\"ResendData\" ExtAppID=\"" + extAppID + "\"><ResendDataCounts/></ExecuteResponse>");

			XmlElement statsElem = outputDoc.DocumentElement["ResendDataCounts"];

			bool doOrders = true;
			bool doTickets = true;
			bool doLogins = true;
			bool doLogs = true;

			if (dataElem != null)
			{
				doOrders = Tools.ToBool(dataElem.GetAttribute("Orders"));
				doTickets = Tools.ToBool(dataElem.GetAttribute("Tickets"));
				doLogins = Tools.ToBool(dataElem.GetAttribute("Logins"));
				doLogs = Tools.ToBool(dataElem.GetAttribute("Logs"));
			}

			if (doOrders)
			{
				resetOrders(messageElem, statsElem);
			}

			if (doTickets)
			{
				resetTickets(messageElem, statsElem);
			}

			if (doLogins)
			{
				resetLogins(messageElem, statsElem);
			}

			if (doLogs)
			{
				resetLogs(messageElem, statsElem);
			}

			return outputDoc.OuterXml;
		}

		private void resetOrders(XmlElement inElem, XmlElement outElem)
		{
			string sql;
			string cond;
			var orderNodes = TELVINIA.Utils.Xml.XPathCache.SelectNodes(inElem, "./Order");
			if (orderNodes == null || orderNodes.Count == 0)
			{
				// With no Order elements, orders with status 3, 4 or 5, or with status 99 and a
				// non-negative OrderStatus, are reset. Otherwise only the listed InternalIDs are
				// reset.
				cond = "([ProcessStatus] IN (3, 4, 5)) OR ([ProcessStatus] = 99 AND [OrderStatus] >= 0)";
			}
			else
			{
				string[] ids = new string[orderNodes.Count];
				for (int i = 0; i < orderNodes.Count; i++)
				{
					XmlElement orderElem = orderNodes[i] as XmlElement;
					// MakeSQLValue turns each OrderInternalID into a SQL literal before it is
					// joined into the IN list.
					ids[i] = SqlHelper.MakeSQLValue(orderElem.GetAttribute("OrderInternalID"));
				}
				cond = string.Format("[InternalID] IN ({0})", string.Join(", ", ids));
			}

			// NOTE: obtaining from configuration manager cause problem when voucherID is exported to webservice - order save ends exception 
			string tableName = PortalController.Settings.DefaultTablePrefix + "Orders";
			IEntityFactory factory = EntityHelper.GetEntityFactory(typeof(FENDANIA.Shop.IOrder));
			if (factory != null)
				tableName = factory.TableName;

			// Orders also get SyncLastCallDate cleared, unlike the other groups.
			sql = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncLastCallDate] = NULL, [SyncRetryCount] = 0 WHERE {1}",
				SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), tableName), cond);

			string rows = ExecuteCommand(sql);
			outElem.SetAttribute("Orders", rows);
		}

		private void resetLogins(XmlElement inElem, XmlElement outElem)
		{
			// NOTE: obtaining from configuration manager cause problem when voucherID is exported to webservice - order save ends exception 
			string tableName = PortalController.Settings.DefaultTablePrefix + "Logins";
			IEntityFactory factory = EntityHelper.GetEntityFactory<IUser>();
			if (factory != null)
				tableName = factory.TableName;
			// Only logins that carry XmlRegistrationData and have a status from 3 to 998 are
			// reset.
			string sql = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncRetryCount] = 0 WHERE ([XmlRegistrationData] IS NOT NULL) AND ([ProcessStatus] > 2) AND ([ProcessStatus] < 999)",
				SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), tableName));

			string rows = ExecuteCommand(sql);
			outElem.SetAttribute("Logins", rows);
		}

		private void resetLogs(XmlElement inElem, XmlElement outElem)
		{
			// NOTE: obtaining from configuration manager cause problem when voucherID is exported to webservice - order save ends exception 
			string tableName = PortalController.Settings.DefaultTablePrefix + "Log";
			IEntityFactory factory = EntityHelper.GetEntityFactory<IQILogItem>();
			if (factory != null)
				tableName = factory.TableName;
			// Log entries with a status from 3 to 998 are reset.
			string sql = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncRetryCount] = 0 WHERE ([ProcessStatus] > 2) AND ([ProcessStatus] < 999)",
				SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), tableName));

			string rows = ExecuteCommand(sql);
			outElem.SetAttribute("Logs", rows);
		}

		private void resetTickets(XmlElement inElem, XmlElement outElem)
		{
			// NOTE: obtaining from configuration manager cause problem when voucherID is exported to webservice - order save ends exception 
			string tableName = PortalController.Settings.DefaultTablePrefix + "HelpDeskTickets";
			// Ticket table names always come from the default prefix; no entity factory is
			// consulted here.
			string sql = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncRetryCount] = 0 WHERE ([ProcessStatus] IN (3, 4, 5)) AND ([XMLTicketData] IS NOT NULL)",
				SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), tableName));

			string tableName2 = PortalController.Settings.DefaultTablePrefix + "HelpDeskTicketDescs";
			string sql2 = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncRetryCount] = 0 WHERE ([ProcessStatus] IN (3, 4, 5)) AND ([XMLTicketDescData] IS NOT NULL)",
				SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), tableName2));

			string tableName3 = PortalController.Settings.DefaultTablePrefix + "HelpDeskAttachments";
			string sql3 = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncRetryCount] = 0 WHERE ([ProcessStatus] IN (3, 4, 5))",
				SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), tableName3));

			using (SqlHelper helper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				// The three ticket updates run in one transaction, so either all three resets
				// apply or none do.
				helper.BeginTransaction();
				try
				{
					string rows = ExecuteCommand(helper, sql);
					string rows2 = ExecuteCommand(helper, sql2);
					string rows3 = ExecuteCommand(helper, sql3);
					helper.CommitTransaction();
					// The counts are written only after a successful commit.
					outElem.SetAttribute("Tickets", rows);
					outElem.SetAttribute("TicketDescs", rows2);
					outElem.SetAttribute("TicketAttachments", rows3);
				}
				catch (Exception)
				{
					// After a rollback the exception is not rethrown. The response then lacks the
					// three ticket attributes, and the other groups still run.
					helper.RollbackTransaction();
				}
			}
		}

		private string ExecuteCommand(string sql)
		{
			string rowCount = string.Empty;
			// Opens a connection for a single statement and closes it after the count is read.
			using (SqlHelper helper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				rowCount = ExecuteCommand(helper, sql);
			}
			return rowCount;
		}

		private string ExecuteCommand(SqlHelper helper, string sql)
		{
			string rowCount = string.Empty;
			// Appending SELECT @@ROWCOUNT in the same batch makes the scalar result the number of
			// rows the UPDATE touched, so an update of 7 rows yields "7". A null result leaves the
			// count as an empty string.
			string result = helper.ExecSqlScalar(sql+";\r\nSELECT @@ROWCOUNT;")?.ToString();
			if (result != null && !DBNull.Value.Equals(result))
				rowCount = result.ToString();
			return rowCount;
		}

		#region ICommandExecutor Members
		/// <summary>
		/// Implemented explicitly, so this overload is reachable only through the ICommandExecutor
		/// interface; the command name is ignored.
		/// </summary>
		object ICommandExecutor.Execute(string commandName, XmlNode commandElement)
		{
			return Execute(commandElement);
		}

		object ICommandExecutor.Execute(string commandName, params object[] args)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
