/*
 * Saves log rows to the Log table through the generic entity factory base and drops
 * near-duplicates of recent entries. Each constructor calls initialize, which binds the table name
 * and QILogItem's property list to the base before any save. saveEntity looks up to ten recent
 * rows with the same type, function and correlation ID. It compares their message text and stack
 * trace with the new item and passes the item to the base save only when none matches. The
 * CheckLogItemForExistence setting turns the check off, and it never applies to Profile, Trace or
 * Debug items or to items flagged to always be written.
 */
using System;
using System.Data.SqlClient;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
	#region QILogItemSQLFactory

	public class QILogItemSQLFactory : QIEntitySQLFactoryBase<QILogItem>
	{
		public QILogItemSQLFactory()
		{
			initialize();
		}

		public QILogItemSQLFactory(SqlConnection connection)
			: base(connection)
		{
			initialize();
		}

		public QILogItemSQLFactory(string connectionString)
			: base(connectionString)
		{
			initialize();
		}

		#region Private methodes

		/// <summary>
		/// A field initializer, so the value is already set when any constructor body calls
		/// initialize.
		/// </summary>
		private readonly string _sqlTableName = "Log";

		private void initialize()
		{
			initialize(_sqlTableName, QILogItem.EntityProperties);
		}

		#endregion

		#region DB

		protected override void saveEntity(QILogItem entity, string[] updateTestColumns, bool useTransaction)
		{
			// An entity with no ID, or with an empty Guid, gets a fresh one before the duplicate
			// check and the save.
			if (entity.InternalID == null || (entity.InternalID is Guid && (Guid)entity.InternalID == Guid.Empty))
			{
				entity.CreateNewId();
			}
			bool isDuplicateLogItem = false;

			if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "CheckLogItemForExistence", "true"))
				&& !entity.AllwaysWriteToLog
				&& entity.LogType != TELVINIA.Utils.Logging.LogItemTypes.Profile
				&& entity.LogType != TELVINIA.Utils.Logging.LogItemTypes.Trace
				&& entity.LogType != TELVINIA.Utils.Logging.LogItemTypes.Debug
				)
			{
				if (entity.IsPropertyModified("LogType") ||
					entity.IsPropertyModified("FunctionName") ||
					entity.IsPropertyModified("CorrelationID"))
				{
					Condition condition = new SqlEntityCondition("LogType", entity.LogType, TELVINIA.Utils.Data.ComparsionOperator.Equals);
					// Through createConditionCondition a null value becomes an IS NULL test, so
					// items with no function name or correlation ID still match each other.
					condition = createConditionCondition(condition, "FunctionName", entity.FunctionName, TELVINIA.Utils.Data.ComparsionOperator.Equals);
					condition = createConditionCondition(condition, "CorrelationID", entity.CorrelationID, TELVINIA.Utils.Data.ComparsionOperator.Equals);
					// Keeps only rows whose Date plus one day is later than now, which is the last
					// 24 hours; the ten newest by Date are compared.
					condition = condition.And(new EntityLiteralSelectColumn("DATEADD(DAY, 1, [Date])"), new LiteralValue("GETDATE()"), TELVINIA.Utils.Data.ComparsionOperator.GreaterThan);
					var sqlArgs = new TELVINIA.Utils.Data.SelectQueryArgs();
					sqlArgs.Top = 10;
					sqlArgs.AddColumn("MessageText");
					sqlArgs.AddColumn("StackTrace");
					sqlArgs.AddOrderBy("Date DESC");
					sqlArgs.Where = condition;
					var messageText = entity.MessageText;
					var exceptionStackTrace = entity.StackTrace?.Trim();
					var items = EntityHelper.GetEntities<TELVINIA.Utils.Logging.ILogItem>(sqlArgs);
					if (items != null && items.Length > 0)
					{
						foreach (var item in items)
						{
							// A stored message counts as the same when it is equal to the new text
							// or contains it, ignoring case; for example, a stored 'Timeout
							// calling X (retry 2)' matches a new 'timeout calling x'.
							if (string.Equals(item.MessageText, messageText) || item.MessageText.IndexOf(messageText, StringComparison.CurrentCultureIgnoreCase) > -1)
							{
								var itemException = item.StackTrace?.Trim();
								// Equal trimmed traces, including both being null, mark a
								// duplicate; otherwise, when both traces exist, the top frame of
								// the stored trace decides.
								if (string.Equals(exceptionStackTrace, itemException))
								{
									isDuplicateLogItem = true;
								}
								else if(!string.IsNullOrEmpty(exceptionStackTrace) && !string.IsNullOrEmpty(itemException))
								{
									// Splitting on 'at ' and taking the first non-blank trimmed
									// piece gives the top frame: a stored '   at A.B() at C.D()'
									// splits into '   ', 'A.B() ' and 'C.D()', so 'A.B()' is
									// searched for in the new trace.
									var first = itemException.Split(new string[] { "at " }, StringSplitOptions.RemoveEmptyEntries);
									if (first.Length > 0)
									{
										string line = null;
										for (int i = 0; i < first.Length; i++)
										{
											line = first[i].Trim();
											if (!string.IsNullOrEmpty(line))
											{
												break;
											}
										}
										if(!string.IsNullOrEmpty(line))
										{
											isDuplicateLogItem = exceptionStackTrace.IndexOf(line, StringComparison.CurrentCultureIgnoreCase) > -1;
										}
									}
								}
								if (isDuplicateLogItem)
								{
									break;
								}
							}
						}
					}
				}
			}
			// Only non-duplicates reach the base save; a suppressed item is not written, although
			// it keeps any ID assigned above.
			if (!isDuplicateLogItem)
			{
				base.saveEntity(entity, updateTestColumns, useTransaction);
			}
		}

		private string createSQLCondition(IEntity entity, string entityPropertyName)
		{
			object value = entity[entityPropertyName];
			string factoryPropertyName = MapEntityToFactoryProperty(entityPropertyName);
			if (value == null || value is DBNull)
			{
				return TELVINIA.Utils.Data.SqlHelper.MakeColumnName(factoryPropertyName) + " IS NULL";
			}
			else
			{
				if (entityPropertyName.Equals("StackTrace"))
				{
					return string.Format("SUBSTRING({0}, 1, 4000) = {1}", TELVINIA.Utils.Data.SqlHelper.MakeColumnName(factoryPropertyName), TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(value));
				}
				else
				{
					return TELVINIA.Utils.Data.SqlHelper.MakeColumnName(factoryPropertyName) + " = " + TELVINIA.Utils.Data.SqlHelper.MakeSQLValue(value);
				}
			}
		}

		/// <summary>
		/// Adds an AND clause; a null value becomes an IS NULL test instead of a comparison with
		/// the given operator, so rows whose column is null match.
		/// </summary>
		internal static Condition createConditionCondition(Condition condition, string attributeName,
			object attributeValue, ComparsionOperator comparsionOperator)
		{
			if (attributeValue == null)
			{
				return condition.And(attributeName, null, TELVINIA.Utils.Data.ComparsionOperator.IsNull);
			}
			return condition.And(attributeName, attributeValue, comparsionOperator);
		}

		#endregion
	}

	#endregion
}
