/*
 * Returns the rows of the qi_SyncQueue table as an ExecuteResponse XML string, optionally
 * filtered. Execute checks that the portal has an ExtAppID and that the request carries the same
 * one, then builds a SELECT whose WHERE clause comes from the SyncQueueParams elements.
 * addMultiValue turns each semicolon-separated list into an OR group, each params element ANDs its
 * filters, and the elements are ORed together. Each result row becomes a SyncQueueItem element
 * whose attributes are set by setAttribute and whose error text goes into a CDATA child. Errors
 * after the initialization check are logged with the request XML and rethrown.
 */
using System;
using System.Collections;
using System.Xml;

using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal.WS.Commands
{
    /// <summary>
    /// Returns content of internal sync queue.
    /// </summary>
    public class GetSyncQueue : ICommandExecutor
	{
		#region ICommandExecutor Members
		/// <summary>
		/// Handles GetSyncQueue webservice request.
		/// </summary>
		/// <param name="commandElement">Command element.</param>
		/// <returns>String containing XML with response.</returns>
		public object Execute(XmlNode commandElement)
		{
			// This check runs before the try block, so an uninitialized portal fails without the
			// request being logged here.
			if (string.IsNullOrEmpty(PortalController.Settings.ExtAppID))
				throw new Exception("QIPortal is not initialized. Please click the settings button from FENDANIA first.");

			XmlDocument xmlOut = new XmlDocument();
			try
			{
				XmlElement elem = commandElement.NodeType == XmlNodeType.Document ? ((XmlDocument)commandElement).DocumentElement : commandElement as XmlElement;

				string extAppID = elem.GetAttribute("ExtAppID");
				if (!PortalController.Settings.ExtAppID.Equals(extAppID))
					throw new Exception("External Application ID does not match.");

				xmlOut.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ExecuteResponse Command=\"GetSyncQueue\" />");
				xmlOut.DocumentElement.SetAttribute("ExtAppID", extAppID);

				// SET DATEFORMAT ymd is sent in the same batch, ahead of the SELECT.
				string sql = "SET DATEFORMAT ymd\n";
				// GetElementsByTagName finds SyncQueueParams at any depth below the command
				// element, not only among direct children.
				XmlNodeList paramParNodes = elem.GetElementsByTagName("SyncQueueParams");
				if (paramParNodes != null && paramParNodes.Count > 0)
				{
					// pozor na where podminku 
					// result = (p.Cond1 && (p.Cond21 || p.Cond22)) || q.Cond3 || (q.Cond41 && q.Cond42);
					TELVINIA.Utils.Data.Condition result = new SqlEntityCondition();
					for (int i = 0; i < paramParNodes.Count; i++)
					{
						TELVINIA.Utils.Data.Condition p = new SqlEntityCondition();
						XmlElement paramPar = paramParNodes[i] as XmlElement;
						string dateFrom = paramPar.GetAttribute("DateFrom");
						string dateTo = paramPar.GetAttribute("DateTo");
						string WSNames = paramPar.GetAttribute("WSNames");
						string Methods = paramPar.GetAttribute("Methods");
						string ProcessStatuses = paramPar.GetAttribute("ProcessStatuses");
						string Orders = paramPar.GetAttribute("Orders");

						// "yyyy-MM-ddThh:mm:ss.fff+02:00";
						DateTime dt;
						// Dates are parsed with the current culture, and a missing or unparseable
						// DateFrom or DateTo simply adds no bound. The range includes the start
						// and excludes the end.
						if (DateTime.TryParse(dateFrom, out dt))
							p = p.And("Date", dt, ComparsionOperator.GreaterThanOrEqual);
						if (DateTime.TryParse(dateTo, out dt))
							p = p.And("Date", dt, ComparsionOperator.LessThan);

						// WSName values are compared as strings; the other three lists are parsed
						// as integers.
						p = addMultiValue(p, "WSName", WSNames, false);
						p = addMultiValue(p, "Method", Methods, true);
						p = addMultiValue(p, "ProcessStatus", ProcessStatuses, true);
						p = addMultiValue(p, "Order", Orders, true);

						// Each params element becomes one OR branch. For example, two elements
						// give (p1) OR (p2), where each p is its own AND chain.
						result = result.Or(p);
					}

					// When the combined condition renders as empty text, the query is sent without
					// a WHERE clause.
					string where = result.ToString();
					// orderCol as [Order] - jinak spatne nacita
					sql += string.Format("SELECT [Order], [Date], [WSName], [Method], [ProcessStatus], [Priority], [SyncStartDate], [SyncEndDate], [SyncLastCallDate], [ErrorMessage] FROM {0} {1} ORDER BY [Order]\n",
						SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_SyncQueue"), string.IsNullOrEmpty(where) ? "" : "WHERE " + where);
				}
				else
				{
					// dont use staticDBSchema
					sql += string.Format("SELECT [Order], [Date], [WSName], [Method], [ProcessStatus], [Priority], [SyncStartDate], [SyncEndDate], [SyncLastCallDate], [ErrorMessage] FROM {0} ORDER BY [Order] \n",
						SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_SyncQueue"));
				}

				using (SqlHelper db = new SqlHelper(PortalController.Settings.ConnectionString))
				{
					// Each row is an object array whose indexes follow the column order of the
					// SELECT above; changing that column list requires changing the indexes below.
					ArrayList rows = db.ExecSqlReaderToArrayList(sql);
					if(rows != null && rows.Count > 0)
                    {
						for(int i = 0; i < rows.Count; i++)
                        {
							object[] row = rows[i] as object[];
							XmlElement itemElem = xmlOut.CreateElement("SyncQueueItem");
							xmlOut.DocumentElement.AppendChild(itemElem);
							setAttribute(itemElem, "Order", row[0]);
							setAttribute(itemElem, "Date", row[1]);
							setAttribute(itemElem, "WSName", row[2]);
							setAttribute(itemElem, "Method", row[3]);
							setAttribute(itemElem, "ProcessStatus", row[4]);
							setAttribute(itemElem, "Priority", row[5]);
							setAttribute(itemElem, "SyncStartDate", row[6]);
							setAttribute(itemElem, "SyncEndDate", row[7]);
							setAttribute(itemElem, "SyncLastCallDate", row[8]);
							object errMsg = row[9];
							// An ErrorMessage element is added only for a non-null value, and
							// CDATA keeps the text as it is.
							if (errMsg != null && !(errMsg is System.DBNull))
							{
								XmlNode errorElement = itemElem.AppendChild(xmlOut.CreateElement("ErrorMessage"));
								errorElement.AppendChild(xmlOut.CreateCDataSection(errMsg.ToString()));
							}
						}
                    }
				}
			}
			catch (Exception ex)
			{
				string commandXml = commandElement == null ? "commandElement is null" : commandElement.OuterXml;
				PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "GetSyncQueue", "", ex.Message + "\n------------------\n" + commandXml, ex.StackTrace);
				throw;
			}

			return xmlOut.OuterXml;
		}

		private void setAttribute(XmlElement element, string name, object value)
		{
			// Null and DBNull values leave the attribute out entirely instead of writing an empty
			// string.
			if (value == null || value is System.DBNull)
				return;
			if (value is DateTime)
				value = ((DateTime)value).ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff");

			element.SetAttribute(name, value.ToString());
		}

		private TELVINIA.Utils.Data.Condition addMultiValue(TELVINIA.Utils.Data.Condition cond, string colName, string value, bool numValues)
		{
			// An empty or missing list adds no filter and returns the condition unchanged.
			if (string.IsNullOrEmpty(value))
				return cond;

			TELVINIA.Utils.Data.Condition inner = null;
			// Values are split on semicolons, so "1;4" on Method yields Method = 1 OR Method = 4,
			// ANDed onto the caller's condition. For numeric columns, an empty piece such as one
			// from a trailing semicolon makes int.Parse throw.
			string[] values = value.Split(';');
			for (int i = 0; i < values.Length; i++)
			{
				object val = values[i];
				if (numValues)
					val = int.Parse(values[i]);
				if (inner == (TELVINIA.Utils.Data.Condition)null)
					inner = new SqlEntityCondition(colName, val, ComparsionOperator.Equals);
				else
					inner = inner.Or(colName, val, ComparsionOperator.Equals);
			}
			return cond.And(inner);
		}

		/// <summary>
		/// The command name is ignored; the call delegates to the single-argument Execute.
		/// </summary>
		public object Execute(string commandName, XmlNode commandElement)
		{
			return Execute(commandElement);
		}

		public object Execute(string commandName, params object[] args)
		{
			throw new NotSupportedException();
		}
		#endregion
	}
}
