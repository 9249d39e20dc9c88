/*
 * Puts rows in the portal database back to ProcessStatus 0 so they can be processed again. It
 * covers login rows, orders, help-desk tickets and ticket descriptions. Execute runs the resets in
 * a fixed order: logins, then orders, then tickets. Each reset opens its own SqlHelper connection,
 * so the logins and orders updates are not part of one shared transaction. Orders can be narrowed
 * to the Order child elements of the command XML, while the other resets use fixed status filters.
 */
using System;
using System.Xml;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Xml;
using FENDANIA.Portal;

namespace FENDANIA.Shop.WS.Commands
{
    public class ResendOrders : ICommandExecutor
    {
        #region ICommandExecutor Members

        /// <summary>
        /// Each reset commits separately. An exception in the logins or orders update skips the
        /// later resets, but a ticket failure is rolled back and swallowed, so Execute then still
        /// returns null.
        /// </summary>
        public object Execute(XmlNode commandElement)
        {
            // === RESET Logins ===
            resetLogins();

            // === Reset Orders ===
            resetOrders(commandElement);

            // === Reset Tickets ===
            resetTickets();

            return null;
        }

        #endregion

        #region ICommandExecutor Members

        object ICommandExecutor.Execute(string commandName, XmlNode commandElement)
        {
            return Execute(commandElement);
        }

        #endregion

        #region ICommandExecutor Members

        /// <summary>
        /// Only the XML form is supported; calls with an argument array always throw.
        /// </summary>
        object ICommandExecutor.Execute(string commandName, params object[] args)
        {
            throw new NotSupportedException();
        }

        #endregion

        private void resetOrders(XmlNode commandElement)
        {
            string sqlUpdateOrders;

            // === Get filter for Orders ===
            string filter;
            var orderNodeList = XPathCache.SelectNodes(commandElement, "./Order");
            // With no Order elements, every order whose ProcessStatus is 3, 4 or 5 is reset.
            // Otherwise only the listed orders are reset, whatever their status.
            if (orderNodeList == null || orderNodeList.Count == 0)
            {
                filter = "[ProcessStatus] IN (3, 4, 5)";
            }
            else
            {
                var internalOrderIDs = new string[orderNodeList.Count];
                for (var j = 0; j < orderNodeList.Count; j++)
                {
                    var orderElement = orderNodeList[j] as XmlElement;
                    // Each OrderInternalID value goes through MakeSQLValue before joining. Two
                    // Order elements give "[InternalID] IN (x, y)", where x and y are those
                    // rendered values.
                    internalOrderIDs[j] = SqlHelper.MakeSQLValue(orderElement.GetAttribute("OrderInternalID"));
                }
                filter = string.Format("[InternalID] IN ({0})", string.Join(", ", internalOrderIDs));
            }

            // The name defaults to prefix plus "Orders" and is replaced by the factory's TableName
            // when GetEntityFactory returns a factory for IOrder.
            string orderTableName = PortalController.Settings.DefaultTablePrefix + "Orders";
            var factoryOrders = EntityHelper.GetEntityFactory(typeof(IOrder));
            if (factoryOrders != null)
                orderTableName = factoryOrders.TableName;

            // Besides the status, SyncLastCallDate is cleared for every selected order.
            sqlUpdateOrders = string.Format("UPDATE {0} SET [ProcessStatus] = 0, [SyncLastCallDate] = NULL WHERE {1}",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), orderTableName),
                filter);

            using (var sql = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                sql.ExecSqlNonQuery(sqlUpdateOrders);
            }
        }

        private void resetLogins()
        {
            string userTableName = PortalController.Settings.DefaultTablePrefix + "Logins";
            var factoryUsers = EntityHelper.GetEntityFactory<IUser>();
            if (factoryUsers != null)
                userTableName = factoryUsers.TableName;

            // Only logins with registration XML and a status strictly between 2 and 999 are reset.
            // Statuses up to 2, and 999 or higher, stay untouched.
            var sqlUpdateLogins = string.Format("UPDATE {0} " +
                                                "SET ProcessStatus = 0 " +
                                                "WHERE (XmlRegistrationData IS NOT NULL) AND (ProcessStatus > 2) AND (ProcessStatus < 999)",
                                                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), userTableName));

            using (var sql = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                sql.ExecSqlNonQuery(sqlUpdateLogins);
            }
        }

        private void resetTickets()
        {
            // Unlike logins and orders, both ticket table names come only from the prefix, with no
            // entity factory lookup.
            string hdDeskTableName = PortalController.Settings.DefaultTablePrefix + "HelpDeskTickets";
            var sqlUpdateHdDesk = string.Format(
                "UPDATE {0} " +
                "SET ProcessStatus = 0, SyncRetryCount = 0 " +
                "WHERE ([ProcessStatus] IN (3, 4, 5)) AND (XMLTicketData IS NOT NULL)",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), hdDeskTableName));

            string hdDeskDescTableName = PortalController.Settings.DefaultTablePrefix + "HelpDeskTicketDescs";
            var sqlUpdateHdDeskDesc = string.Format(
                "UPDATE {0} " +
                "SET ProcessStatus = 0, SyncRetryCount = 0 " +
                "WHERE ([ProcessStatus] IN (3, 4, 5)) AND (XMLTicketDescData IS NOT NULL)",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), hdDeskDescTableName));

            using (var sql = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                // Both updates share one transaction, so tickets and their descriptions are reset
                // together or not at all, with SyncRetryCount zeroed as well.
                sql.BeginTransaction();
                try
                {
                    sql.ExecSqlNonQuery(sqlUpdateHdDesk);
                    sql.ExecSqlNonQuery(sqlUpdateHdDeskDesc);
                    sql.CommitTransaction();
                }
                catch (Exception)
                {
                    // The error is rolled back and not rethrown, so callers cannot see that the
                    // ticket reset failed.
                    sql.RollbackTransaction();
                }
            }
        }
    }
}
