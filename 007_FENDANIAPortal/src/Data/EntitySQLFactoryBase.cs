using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Entity factory over one SQL Server table (prefix and schema from the portal settings). Queries are built from
	/// a select with markers (/*DISTINCT*/ /*TOP*/ /*COLUMNS*/ /*JOIN*/ /*WHERE*/ /*GROUP*/ /*ORDER*/) that subclasses
	/// may fill in further; saves write the persistable properties through parameters, as an insert for a new entity
	/// and otherwise as an update that inserts when no row matched.
	/// </summary>
	public abstract class EntitySQLFactoryBase<T> : EntitySQLFactoryBase, IEntityFactory<T>, IPagingFactory<T>, IRequiresNewInstance
		where T : IEntity
	{
		#region Fields

		private string _tableName;
		private bool _useTemporaryTable;
		private readonly Dictionary<string, object> _userParams = new Dictionary<string, object>();
		private static readonly HashSet<string> _lockedEntities = new HashSet<string>();
		private static readonly Regex _markers = new Regex(@"/\*\s*[A-Z0-9_]+\s*\*/");
		private static readonly Regex _whereParams = new Regex(@"@w_(\w+)");

		/// <summary>Entity property names the factory reads and writes; null takes the persistable properties of a new entity.</summary>
		protected string[] entityMappingList;
		/// <summary>Comma separated key column(s) of the table.</summary>
		protected string identityColumnName;
		/// <summary>The key columns of identityColumnName are used for every save, whatever columns the caller names.</summary>
		protected bool alwaysUseIdentityColumns = false;
		protected bool pagingSupported = true;
		/// <summary>Saves only insert.</summary>
		protected bool insertOnly = false;
		/// <summary>Saves only update.</summary>
		protected bool updateOnly = false;
		/// <summary>An insert is skipped when a row with the entity's key is stored.</summary>
		protected bool checkForExistenceOnSave = false;
		protected string extColumnsPrefix = "ext_";
		protected string basicSelectSQLStatement;

		#endregion Fields

		#region Constructors

		protected EntitySQLFactoryBase()
		{
		}

		protected EntitySQLFactoryBase(string connectionString)
			: base(connectionString)
		{
		}

		/// <summary>
		/// Works on the caller's connection, which stays the caller's (it is not disposed with the factory).
		/// </summary>
		protected EntitySQLFactoryBase(IDbConnection connection)
			: base(connection == null ? null : new SqlHelper((SqlConnection)connection), connection == null)
		{
		}

		protected void initialize(string tableName)
		{
			initialize(tableName, null);
		}

		protected void initialize(string tableName, string[] entityProperties)
		{
			_tableName = tableName;
			entityMappingList = entityProperties;
			basicSelectSQLStatement = null;
		}

		#endregion Constructors

		#region Table

		/// <summary>Table name with the portal prefix (qi_); the import table (suffix _Import) while UseTemporaryTable is set.</summary>
		public virtual string TableName
		{
			get
			{
				string prefix = PortalController.Settings.DefaultTablePrefix;
				string name = _tableName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? _tableName : prefix + _tableName;
				return _useTemporaryTable ? name + "_Import" : name;
			}
		}

		public string FullTableName
		{
			get { return SqlHelper.MakeTableName(dbSchema, TableName); }
		}

		protected virtual string dbSchema
		{
			get { return PortalController.Settings.GetDBSchema(); }
		}

		public bool UseTemporaryTable
		{
			get { return _useTemporaryTable; }
			set
			{
				_useTemporaryTable = value;
				basicSelectSQLStatement = null;
			}
		}

		public string SourceTypeName
		{
			get { return TableName; }
		}

		public Type EntityType
		{
			get { return typeof(T); }
		}

		public bool Distinct { get; set; }

		public IDictionary<string, object> UserParams
		{
			get { return _userParams; }
		}

		protected object getUserParam(string name)
		{
			object value;
			return _userParams.TryGetValue(name, out value) ? value : null;
		}

		#endregion Table

		#region Mapping

		protected virtual string[] entityMappings
		{
			get
			{
				if (entityMappingList == null)
					entityMappingList = createEntityInstance().PersistablePropertyNames;
				return entityMappingList;
			}
		}

		/// <summary>Columns of the table, the mapped entity properties.</summary>
		protected virtual string[] sqlColumns
		{
			get { return entityMappings.Select(p => mapEntityToFactoryProperty(p)).Where(c => c != null).ToArray(); }
		}

		protected virtual string mapEntityToFactoryProperty(string entityPropertyName)
		{
			if (entityPropertyName == null || entityPropertyName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
				return null;
			return entityPropertyName;
		}

		protected virtual string mapFactoryToEntityProperty(string sqlName)
		{
			return sqlName;
		}

		public string MapEntityToFactoryProperty(string entityPropertyName)
		{
			return mapEntityToFactoryProperty(entityPropertyName);
		}

		public IList<string> MapEntityToFactoryProperty(IList<string> entityPropertyNames)
		{
			return entityPropertyNames.Select(p => mapEntityToFactoryProperty(p)).ToList();
		}

		public string MapFactoryToEntityProperty(string factoryProperty)
		{
			return mapFactoryToEntityProperty(factoryProperty);
		}

		public IList<string> MapFactoryToEntityProperty(IList<string> factoryPropertyNames)
		{
			return factoryPropertyNames.Select(p => mapFactoryToEntityProperty(p)).ToList();
		}

		protected override string[] getSelectSQLColumnList()
		{
			return sqlColumns.Select(c => SqlHelper.MakeColumnName(c)).ToArray();
		}

		protected override string getSelectSQLColumns()
		{
			return string.Join(", ", getSelectSQLColumnList());
		}

		/// <summary>Key columns matched by saves and removals when the caller names none.</summary>
		protected virtual string[] keyColumns
		{
			get
			{
				return string.IsNullOrEmpty(identityColumnName) ? new string[] { "InternalID" }
					: identityColumnName.Split(',').Select(c => c.Trim()).Where(c => c.Length > 0).Distinct().ToArray();
			}
		}

		protected virtual T createEntityInstance()
		{
			return (T)Activator.CreateInstance(typeof(T), true);
		}

		protected IEntityPropertyMapper getPropertyMapper(T entity)
		{
			return TELVINIA.Utils.ServiceContainer.CurrentServiceContainer == null ? null : EntityHelper.GetEntityPropertyMapper(entity);
		}

		protected void setEntityProperty(IEntityPropertyMapper mapper, T entity, string propertyName, object value)
		{
			if (mapper != null && mapper.HasProperty(propertyName))
				mapper.SetProperty(entity, propertyName, value);
			else
				entity[propertyName] = value;
		}

		protected object getPropertyValue(IEntityPropertyMapper mapper, T entity, string propertyName)
		{
			object value = mapper != null && mapper.HasProperty(propertyName) ? mapper.GetProperty(entity, propertyName) : entity[propertyName];
			return value is Enum ? Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType())) : value;
		}

		protected virtual bool isPropertyPersistable(IEntityPropertyMapper mapper, T entity, string propertyName, bool isSaveQuery)
		{
			if (propertyName.StartsWith("System.", StringComparison.OrdinalIgnoreCase))
				return false;
			return mapper == null || !mapper.HasProperty(propertyName) || mapper.IsPropertyPersistable(propertyName);
		}

		/// <summary>A column the update of an existing row may write.</summary>
		protected virtual bool checkUpdateColumnForSave(T entity, string colName)
		{
			return true;
		}

		protected virtual bool supportsExtendedColumns
		{
			get { return false; }
		}

		#endregion Mapping

		#region Query text

		protected virtual string basicSelect
		{
			get
			{
				if (string.IsNullOrEmpty(basicSelectSQLStatement))
					basicSelectSQLStatement = string.Format("SELECT /*DISTINCT*/ /*TOP*/ {0} /*COLUMNS*/ FROM {1} /*JOIN*/ /*WHERE*/ /*GROUP*/ /*ORDER*/",
						getSelectSQLColumns(), FullTableName);
				return basicSelectSQLStatement;
			}
		}

		/// <summary>Condition text for the factory's columns (entity conditions map their attribute names).</summary>
		protected string conditionToString(Condition condition, string tableAlias)
		{
			if (condition == null)
				return null;
			EntityCondition entityCondition = condition as EntityCondition;
			string text = entityCondition != null ? entityCondition.ToString(this, tableAlias) : condition.ToString(tableAlias);
			return string.IsNullOrWhiteSpace(text) ? null : text;
		}

		protected virtual string replaceCondition(string sql, Condition condition, string tableAlias)
		{
			if (sql == null)
				return sql;
			StringBuilder sb = new StringBuilder(sql);
			replaceCondition(sb, condition, tableAlias);
			return sb.ToString();
		}

		protected virtual void replaceCondition(StringBuilder sb, Condition condition, string tableAlias)
		{
			string where = conditionToString(condition, tableAlias);
			if (where != null)
				sb.Replace("/*WHERE*/", "WHERE " + where);
		}

		protected string replaceCondition(string sql, Condition condition)
		{
			return replaceCondition(sql, condition, null);
		}

		/// <summary>
		/// Condition of the outer query of a wrapped select ("SELECT ... FROM (...) tbl /*WHERE*/") on the wrapper's
		/// alias: the condition text alone, without the hooks derived factories hang on the inner query.
		/// </summary>
		protected string replaceOuterCondition(string sql, Condition condition, string tableAlias)
		{
			string where = sql == null ? null : conditionToString(condition, tableAlias);
			return where == null ? sql : sql.Replace("/*WHERE*/", "WHERE " + where);
		}

		/// <summary>
		/// ORDER BY text of entity property names ("Name DESC, Code"); a value between '#' is taken as written.
		/// </summary>
		protected virtual string buildOrderBy(string orderBy)
		{
			if (string.IsNullOrWhiteSpace(orderBy))
				return null;
			orderBy = orderBy.Trim();
			if (orderBy.Length > 1 && orderBy.StartsWith("#") && orderBy.EndsWith("#"))
				return orderBy.Substring(1, orderBy.Length - 2);
			List<string> parts = new List<string>();
			foreach (string part in orderBy.Split(','))
			{
				string item = part.Trim();
				if (item.Length == 0) continue;
				string direction = "";
				int pos = item.LastIndexOf(' ');
				if (pos > -1 && (item.EndsWith(" asc", StringComparison.OrdinalIgnoreCase) || item.EndsWith(" desc", StringComparison.OrdinalIgnoreCase)))
				{
					direction = item.Substring(pos).ToUpperInvariant();
					item = item.Substring(0, pos).Trim();
				}
				string column = item.StartsWith("[") ? item : mapEntityToFactoryProperty(item) ?? item;
				parts.Add(SqlHelper.MakeColumnName(column) + direction);
			}
			return parts.Count == 0 ? null : string.Join(", ", parts);
		}

		protected virtual string replaceSqlQueryParameters(string sql, int maxCount, string orderBy)
		{
			sql = sql.Replace("/*DISTINCT*/", Distinct ? "DISTINCT" : "");
			if (maxCount > 0 && maxCount < int.MaxValue)
				sql = sql.Replace("/*TOP*/", "TOP " + maxCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
			string order = buildOrderBy(orderBy);
			if (order != null)
				sql = sql.Replace("/*ORDER*/", "ORDER BY " + order);
			return sql;
		}

		/// <summary>Joins a subclass adds at /*JOIN*/; queryType is "select", "count", "page" or "exists".</summary>
		protected virtual string addJoinsToSqlQuery(string queryType, string sql)
		{
			return sql;
		}

		/// <summary>Qualifies the column markers with the table and drops the markers left.</summary>
		protected virtual string finishSqlQuery(string sql)
		{
			sql = sql.Replace("/*TABLEORALIASWITHDOT*/", FullTableName + ".").Replace("/*ORDERALIASWITHDOT*/", "");
			return _markers.Replace(sql, "");
		}

		protected virtual string buildSelectSqlQuery(Condition condition, string orderBy, int maxCount)
		{
			string sql = replaceSqlQueryParameters(basicSelect, maxCount, orderBy);
			sql = replaceCondition(sql, condition, null);
			return addJoinsToSqlQuery("select", sql);
		}

		#endregion Query text

		#region Reading

		protected virtual ArrayList createEntitiesExecuteSqlQuery(string sql, IList<string> colNames)
		{
			return getSqlHelper().ExecSqlReaderToArrayList(finishSqlQuery(sql), colNames);
		}

		protected virtual IEnumerable<T> createEntitiesFromSqlQuery(string sql)
		{
			List<string> colNames = new List<string>();
			ArrayList rows = createEntitiesExecuteSqlQuery(sql, colNames);
			string[] properties = colNames.Select(c => "RowNum".Equals(c, StringComparison.OrdinalIgnoreCase) ? null : mapFactoryToEntityProperty(c)).ToArray();
			T[] entities = new T[rows.Count];
			for (int r = 0; r < rows.Count; r++)
			{
				object[] row = (object[])rows[r];
				NameObjectCollection values = new NameObjectCollection();
				for (int i = 0; i < row.Length && i < properties.Length; i++)
				{
					if (properties[i] != null)
						values.Add(properties[i], row[i] is DBNull ? null : row[i]);
				}
				T entity = createEntityInstance();
				entity.Initialize(values);
				entities[r] = entity;
			}
			return entitiesCreated(entities);
		}

		/// <summary>Called with the entities a query created, before they are returned.</summary>
		protected virtual IEnumerable<T> entitiesCreated(IEnumerable<T> entities)
		{
			return entities;
		}

		protected virtual IEnumerable<T> getEntities(Condition condition, string orderBy, int maxCount)
		{
			if (condition is NonMatchingCondition)
				return new T[0];
			return createEntitiesFromSqlQuery(buildSelectSqlQuery(condition, orderBy, maxCount));
		}

		protected virtual IEnumerable<T> getEntities(SelectQueryArgs queryArgs)
		{
			if (queryArgs.Where is NonMatchingCondition)
				return new T[0];
			string sql = new MSSQLSelectQueryBuilder(this).BuildQuery(queryArgs, this);
			return createEntitiesFromSqlQuery(addJoinsToSqlQuery("select", sql));
		}

		protected Condition createCondition(string[] properties, object[] values)
		{
			if (properties == null || properties.Length == 0)
				return null;
			Condition condition = new SqlEntityCondition();
			for (int i = 0; i < properties.Length; i++)
			{
				object value = values[i];
				condition = condition.And(properties[i], value, value == null || value is DBNull ? ComparsionOperator.IsNull : ComparsionOperator.Equals);
			}
			return condition;
		}

		/// <summary>Condition on the key of an entity given by its id (InternalID, or the key column values in key order).</summary>
		protected virtual Condition createIdCondition(object id)
		{
			string[] keys = keyColumns;
			object[] values = id is object[] ? (object[])id : new object[] { id };
			return createCondition(keys.Select(k => mapFactoryToEntityProperty(k)).ToArray(), values);
		}

		public T GetEntityById(object Id)
		{
			return getEntities(createIdCondition(Id), null, 1).FirstOrDefault();
		}

		public IEnumerable<T> GetAllEntities()
		{
			return getEntities(null, null, int.MaxValue);
		}

		public IEnumerable<T> GetEntities(int maxCount)
		{
			return getEntities(null, null, maxCount);
		}

		public IEnumerable<T> GetEntities(string attributeName, object value)
		{
			return getEntities(createCondition(new[] { attributeName }, new[] { value }), null, int.MaxValue);
		}

		public IEnumerable<T> GetEntities(string attributeName, object value, string orderBy, int maxCount)
		{
			return getEntities(createCondition(new[] { attributeName }, new[] { value }), orderBy, maxCount);
		}

		public IEnumerable<T> GetEntities(string[] attributeNames, object[] values)
		{
			return getEntities(createCondition(attributeNames, values), null, int.MaxValue);
		}

		public IEnumerable<T> GetEntities(string[] attributeNames, object[] values, string orderBy, int maxCount)
		{
			return getEntities(createCondition(attributeNames, values), orderBy, maxCount);
		}

		public IEnumerable<T> GetEntities(Condition condition, string orderBy, int maxCount)
		{
			return getEntities(condition, orderBy, maxCount);
		}

		public IEnumerable<T> GetEntities(SelectQueryArgs queryArgs)
		{
			return getEntities(queryArgs);
		}

		public T CreateNewEntity()
		{
			T entity = createEntityInstance();
			entity.State |= EntityState.New;
			return entity;
		}

		public object GetInstance()
		{
			return Activator.CreateInstance(GetType());
		}

		#endregion Reading

		#region Count and exists

		protected virtual int getCount(string sql)
		{
			return Convert.ToInt32(getSqlHelper().ExecSqlScalar(finishSqlQuery(sql)));
		}

		protected virtual bool exists(string sql)
		{
			object result = getSqlHelper().ExecSqlScalar(finishSqlQuery(sql));
			return result != null && !(result is DBNull);
		}

		protected virtual int getEntitiesCount(Condition condition)
		{
			if (condition is NonMatchingCondition)
				return 0;
			string sql = string.Format("SELECT COUNT(*) FROM {0} /*JOIN*/ /*WHERE*/", FullTableName);
			return getCount(addJoinsToSqlQuery("count", replaceCondition(sql, condition, null)));
		}

		public int GetEntitiesCount(string property, object value)
		{
			return getEntitiesCount(createCondition(new[] { property }, new[] { value }));
		}

		public int GetEntitiesCount(string[] properties, object[] values)
		{
			return getEntitiesCount(createCondition(properties, values));
		}

		public int GetEntitiesCount(Condition condition)
		{
			return getEntitiesCount(condition);
		}

		protected bool entityExists(Condition condition)
		{
			string sql = string.Format("SELECT TOP 1 1 FROM {0} /*JOIN*/ /*WHERE*/", FullTableName);
			return exists(addJoinsToSqlQuery("exists", replaceCondition(sql, condition, null)));
		}

		public bool EntityExists(string attributeName, object value)
		{
			return entityExists(createCondition(new[] { attributeName }, new[] { value }));
		}

		public bool EntityExists(string[] attributeNames, object[] values)
		{
			return entityExists(createCondition(attributeNames, values));
		}

		public bool[] EntitiesExist(object[] IDList)
		{
			return IDList.Select(id => entityExists(createIdCondition(id))).ToArray();
		}

		#endregion Count and exists

		#region Saving

		/// <summary>WHERE text matching the stored row of the entity; @w_Column stands for the entity's value of Column.</summary>
		protected virtual string createUpdateWhereCondition(T entity, string[] updateTestColumns)
		{
			string[] columns = (alwaysUseIdentityColumns || updateTestColumns == null || updateTestColumns.Length == 0) ? keyColumns
				: updateTestColumns.Select(c => mapEntityToFactoryProperty(c) ?? c).ToArray();
			return string.Join(" AND ", columns.Select(c => SqlHelper.MakeColumnName(c) + " = @w_" + c));
		}

		protected virtual void invokeBeforeEntitySavedEvent(T entity)
		{
			IEntity[] entities = new IEntity[] { entity };
			PortalController.Events?.Invoke<IBeforeEntitySavedEvent>(new BeforeEntitySavedEvent(this, entities, UseTemporaryTable));
			PortalController.Events?.Invoke<IBeforeEntitySavedEvent<T>>(new BeforeEntitySavedEvent<T>(this, entity, UseTemporaryTable));
		}

		protected virtual void invokeEntitySavedEvent(T entity)
		{
			IEntity[] entities = new IEntity[] { entity };
			PortalController.Events?.Invoke<IEntitySavedEvent>(new EntitySavedEvent(this, entities, UseTemporaryTable));
			PortalController.Events?.Invoke<IEntitySavedEvent<T>>(new EntitySavedEvent<T>(this, entity, UseTemporaryTable));
		}

		protected virtual void saveEntity(T entity, string[] updateTestColumns, bool useTransaction)
		{
			if (entity == null)
				return;
			invokeBeforeEntitySavedEvent(entity);
			string condition = insertOnly && !checkForExistenceOnSave ? null : createUpdateWhereCondition(entity, updateTestColumns);
			saveEntityWithCondition(entity, condition, useTransaction);
		}

		/// <summary>
		/// A new entity (or any with insertOnly) is inserted, with checkForExistenceOnSave only when no row matches
		/// updateTestCondition; otherwise the row matching updateTestCondition is updated
		/// with the modified properties, and inserted when none matched (not with updateOnly). A null value of a column
		/// that allows no null is left to the stored row or the column default.
		/// </summary>
		protected virtual void saveEntityWithCondition(T entity, string updateTestCondition, bool useTransaction)
		{
			if (entity == null)
				return;
			IEntityPropertyMapper mapper = getPropertyMapper(entity);
			bool forceUpdate = (entity.State & EntityState.ForceUpdate) == EntityState.ForceUpdate;
			List<SqlParameter> parameters = new List<SqlParameter>();
			List<string> insertColumns = new List<string>(), insertValues = new List<string>(), updates = new List<string>();
			foreach (string property in entityMappings)
			{
				string column = mapEntityToFactoryProperty(property);
				if (column == null || !isPropertyPersistable(mapper, entity, property, true))
					continue;
				object value = getPropertyValue(mapper, entity, property);
				if ((value == null || value is DBNull) && !columnAllowsNull(column))
					continue;
				string name = "@p" + parameters.Count;
				parameters.Add(new SqlParameter(name, value ?? DBNull.Value));
				insertColumns.Add(SqlHelper.MakeColumnName(column));
				insertValues.Add(name);
				if (checkUpdateColumnForSave(entity, column) && (forceUpdate || entity.IsPropertyModified(property)))
					updates.Add(SqlHelper.MakeColumnName(column) + " = " + name);
			}
			if (insertColumns.Count == 0)
				return;

			string insert = string.Format("INSERT INTO {0} ({1}) VALUES ({2})", FullTableName, string.Join(", ", insertColumns), string.Join(", ", insertValues));
			string sql;
			if (string.IsNullOrEmpty(updateTestCondition))
				sql = insert;
			else
			{
				foreach (Match m in _whereParams.Matches(updateTestCondition))
				{
					if (parameters.Any(p => p.ParameterName.Equals(m.Value, StringComparison.OrdinalIgnoreCase)))
						continue;
					string property = mapFactoryToEntityProperty(m.Groups[1].Value);
					parameters.Add(new SqlParameter(m.Value, getPropertyValue(mapper, entity, property) ?? DBNull.Value));
				}
				if (insertOnly || ((entity.State & EntityState.New) == EntityState.New && !updateOnly))
					sql = checkForExistenceOnSave ? string.Format("IF NOT EXISTS (SELECT * FROM {0} WHERE {1}) {2}", FullTableName, updateTestCondition, insert) : insert;
				else if (updates.Count == 0)
					sql = updateOnly ? null : string.Format("IF NOT EXISTS (SELECT * FROM {0} WHERE {1}) {2}", FullTableName, updateTestCondition, insert);
				else
					sql = string.Format("UPDATE {0} SET {1} WHERE {2}", FullTableName, string.Join(", ", updates), updateTestCondition)
						+ (updateOnly ? "" : "\nIF (@@ROWCOUNT = 0) " + insert);
			}
			if (sql != null)
				getSqlHelper().ExecSqlNonQuery(sql, parameters.ToArray(), useTransaction);

			entity.State = (entity.State & ~(EntityState.New | EntityState.Modified)) | EntityState.Loaded;
			invokeEntitySavedEvent(entity);
		}

		/// <summary>Throws when the factory is used after it was disposed.</summary>
		protected void checkBaseInstanceCalls()
		{
			if (isDisposed)
				throw new ObjectDisposedException(GetType().Name);
		}

		protected virtual void saveEntities(IEnumerable<T> entities, string[] updateTestColumns)
		{
			ISqlBasedProvider helper = getSqlHelper();
			helper.BeginTransaction();
			try
			{
				foreach (T entity in entities)
					saveEntity(entity, updateTestColumns, true);
				helper.CommitTransaction();
			}
			catch
			{
				helper.RollbackTransaction();
				throw;
			}
		}

		public void SaveEntity(T entity)
		{
			saveEntity(entity, null, false);
		}

		public void SaveEntity(T entity, string[] updateTestColumns)
		{
			saveEntity(entity, updateTestColumns, false);
		}

		public void SaveEntity(T entity, Condition updateCondition)
		{
			if (entity == null)
				return;
			invokeBeforeEntitySavedEvent(entity);
			saveEntityWithCondition(entity, conditionToString(updateCondition, null), false);
		}

		public void SaveEntities(IEnumerable<T> entities)
		{
			saveEntities(entities, null);
		}

		public void SaveEntities(IEnumerable<T> entities, string[] updateTestColumns)
		{
			saveEntities(entities, updateTestColumns);
		}

		#endregion Saving

		#region Removing

		protected virtual void removeEntity(T entity)
		{
			IEntityPropertyMapper mapper = getPropertyMapper(entity);
			string condition = createUpdateWhereCondition(entity, null);
			List<SqlParameter> parameters = new List<SqlParameter>();
			foreach (Match m in _whereParams.Matches(condition))
			{
				if (!parameters.Any(p => p.ParameterName.Equals(m.Value, StringComparison.OrdinalIgnoreCase)))
					parameters.Add(new SqlParameter(m.Value, getPropertyValue(mapper, entity, mapFactoryToEntityProperty(m.Groups[1].Value)) ?? DBNull.Value));
			}
			getSqlHelper().ExecSqlNonQuery(string.Format("DELETE FROM {0} WHERE {1}", FullTableName, condition), parameters.ToArray());
			entity.State |= EntityState.Deleted;
		}

		protected virtual void removeEntities(Condition condition)
		{
			if (condition is NonMatchingCondition)
				return;
			string where = conditionToString(condition, null);
			getSqlHelper().ExecSqlNonQuery(string.Format("DELETE FROM {0}", FullTableName) + (where == null ? "" : " WHERE " + where));
		}

		protected virtual void removeAllEntities()
		{
			getSqlHelper().ExecSqlNonQuery(string.Format("DELETE FROM {0}", FullTableName));
		}

		public void RemoveEntity(T entity)
		{
			if (entity != null)
				removeEntity(entity);
		}

		public void RemoveEntities(Condition condition)
		{
			removeEntities(condition);
		}

		public void RemoveAllEntities()
		{
			removeAllEntities();
		}

		#endregion Removing

		#region Locks and transactions

		/// <summary>Key of the entity in the table, for the locks of this application.</summary>
		protected virtual string getEntityKey(T entity)
		{
			return TableName + "|" + string.Join(",", keyColumns.Select(c => Convert.ToString(entity[mapFactoryToEntityProperty(c)], System.Globalization.CultureInfo.InvariantCulture)));
		}

		public bool LockEntity(T entity)
		{
			lock (_lockedEntities)
				return _lockedEntities.Add(getEntityKey(entity));
		}

		public void UnlockEntity(T entity)
		{
			lock (_lockedEntities)
				_lockedEntities.Remove(getEntityKey(entity));
		}

		public bool IsEntityLocked(T entity)
		{
			lock (_lockedEntities)
				return _lockedEntities.Contains(getEntityKey(entity));
		}

		public void BeginTransaction()
		{
			getSqlHelper().BeginTransaction();
		}

		public void BeginTransaction(IsolationLevel isolationLevel, string transactionName = null)
		{
			getSqlHelper().BeginTransaction(isolationLevel, transactionName, false);
		}

		public void CommitTransaction()
		{
			getSqlHelper().CommitTransaction();
		}

		public void RollbackTransaction()
		{
			getSqlHelper().RollbackTransaction();
		}

		#endregion Locks and transactions

		#region Paging

		/// <summary>Rows (pageNumber - 1) * pageSize + 1 to (pageNumber - 1) * pageSize + recordsCount in orderBy order (the key when none).</summary>
		protected virtual string buildEntitiesOnPageSqlQuery(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
		{
			string order = buildOrderBy(orderBy) ?? string.Join(", ", keyColumns.Select(c => SqlHelper.MakeColumnName(c)));
			int first = (pageNumber - 1) * pageSize + 1;
			int last = (pageNumber - 1) * pageSize + recordsCount;
			string inner = replaceSqlQueryParameters(basicSelect, 0, null).Replace("/*ORDER*/", "");
			inner = addJoinsToSqlQuery("page", replaceCondition(inner, condition, null));
			return string.Format("WITH SubQuery AS (SELECT ROW_NUMBER() OVER(ORDER BY {0}) AS RowNum, * FROM ({1}) tbl)\nSELECT * FROM SubQuery WHERE RowNum BETWEEN {2} AND {3} ORDER BY RowNum",
				order, inner, first, last);
		}

		/// <summary>One page, or null when the page holds no entity.</summary>
		protected virtual IEnumerable<T> getEntitiesOnPage(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
		{
			if (!pagingSupported)
				throw new NotSupportedException(string.Format("The factory of {0} does not support paging.", TableName));
			if (condition is NonMatchingCondition || pageNumber < 1 || pageSize < 1 || recordsCount < 1)
				return null;
			T[] entities = createEntitiesFromSqlQuery(buildEntitiesOnPageSqlQuery(condition, orderBy, pageNumber, pageSize, recordsCount)).ToArray();
			return entities.Length == 0 ? null : entities;
		}

		public IEnumerable<T> GetEntitiesOnPage(Condition condition, string orderBy, int pageNumber, int pageSize)
		{
			return getEntitiesOnPage(condition, orderBy, pageNumber, pageSize, pageSize);
		}

		public IEnumerable<T> GetEntitiesOnPage(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
		{
			return getEntitiesOnPage(condition, orderBy, pageNumber, pageSize, recordsCount);
		}

		public IEnumerable<T> GetEntitiesOnPage(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize)
		{
			return getEntitiesOnPage(queryArgs.Where, orderBy, pageNumber, pageSize, pageSize);
		}

		public IEnumerable<T> GetEntitiesOnPage(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize, int recordsCount)
		{
			return getEntitiesOnPage(queryArgs.Where, orderBy, pageNumber, pageSize, recordsCount);
		}

		/// <summary>
		/// Entities after (forward) or before the given one in orderBy order, the key deciding ties: the condition is
		/// extended by "(c1 &gt; v1) OR (c1 = v1 AND c2 &gt; v2) ..." over the order columns and the key.
		/// </summary>
		protected virtual string buildPagedEntitiesSqlQuery(T firstOrLastEntity, Condition condition, string orderBy, int maxCount, bool forward, bool includeFirstOrLastEntity, bool countOnly)
		{
			List<KeyValuePair<string, bool>> order = new List<KeyValuePair<string, bool>>();
			if (!string.IsNullOrWhiteSpace(orderBy))
			{
				foreach (string part in orderBy.Split(','))
				{
					string[] words = part.Trim().Split(' ');
					if (words[0].Length > 0)
						order.Add(new KeyValuePair<string, bool>(words[0], words.Length > 1 && words[words.Length - 1].Equals("desc", StringComparison.OrdinalIgnoreCase)));
				}
			}
			foreach (string key in keyColumns.Select(c => mapFactoryToEntityProperty(c)))
			{
				if (!order.Any(o => o.Key.Equals(key, StringComparison.OrdinalIgnoreCase)))
					order.Add(new KeyValuePair<string, bool>(key, false));
			}

			Condition keyset = null;
			for (int i = 0; i <= order.Count; i++)
			{
				if (i == order.Count && !includeFirstOrLastEntity)
					break;
				Condition part = new SqlEntityCondition();
				for (int j = 0; j < i; j++)
					part = part.And(order[j].Key, firstOrLastEntity[order[j].Key], ComparsionOperator.Equals);
				if (i < order.Count)
					part = part.And(order[i].Key, firstOrLastEntity[order[i].Key], (forward ^ order[i].Value) ? ComparsionOperator.GreaterThan : ComparsionOperator.LessThan);
				keyset = keyset == null ? part : keyset.Or(part);
			}
			Condition where = condition == null ? keyset : new SqlEntityCondition(condition, keyset, LogicalOperator.And);

			if (countOnly)
			{
				string count = string.Format("SELECT COUNT(*) FROM {0} /*JOIN*/ /*WHERE*/", FullTableName);
				return addJoinsToSqlQuery("count", replaceCondition(count, where, null));
			}
			string orderText = string.Join(", ", order.Select(o => o.Key + ((forward ^ o.Value) ? " ASC" : " DESC")));
			return buildSelectSqlQuery(where, orderText, maxCount);
		}

		protected IEnumerable<T> getPagedEntities(T entity, Condition condition, string orderBy, int maxCount, bool forward, bool include)
		{
			IEnumerable<T> entities = createEntitiesFromSqlQuery(buildPagedEntitiesSqlQuery(entity, condition, orderBy, maxCount, forward, include, false));
			return forward ? entities : entities.Reverse().ToArray();
		}

		public IEnumerable<T> GetPrevEntities(T firstEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeFirstEntity)
		{
			return getPagedEntities(firstEntity, createCondition(attributeNames, values), orderBy, maxCount, false, includeFirstEntity);
		}

		public IEnumerable<T> GetNextEntities(T lastEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeLastEntity)
		{
			return getPagedEntities(lastEntity, createCondition(attributeNames, values), orderBy, maxCount, true, includeLastEntity);
		}

		public IEnumerable<T> GetPrevEntities(T firstEntity, Condition condition, string orderBy, int maxCount, bool includeFirstEntity)
		{
			return getPagedEntities(firstEntity, condition, orderBy, maxCount, false, includeFirstEntity);
		}

		public IEnumerable<T> GetNextEntities(T lastEntity, Condition condition, string orderBy, int maxCount, bool includeLastEntity)
		{
			return getPagedEntities(lastEntity, condition, orderBy, maxCount, true, includeLastEntity);
		}

		public int GetPrevEntitiesCount(T firstEntity, Condition condition, string orderBy, bool includeFirstEntity)
		{
			return getCount(buildPagedEntitiesSqlQuery(firstEntity, condition, orderBy, 0, false, includeFirstEntity, true));
		}

		public int GetNextEntitiesCount(T lastEntity, Condition condition, string orderBy, bool includeLastEntity)
		{
			return getCount(buildPagedEntitiesSqlQuery(lastEntity, condition, orderBy, 0, true, includeLastEntity, true));
		}

		#endregion Paging

		#region Extended columns and indexes

		public bool SupportsExtendedColumns
		{
			get { return supportsExtendedColumns; }
		}

		private void checkExtendedColumns()
		{
			if (!supportsExtendedColumns)
				throw new NotSupportedException(string.Format("Table {0} has no extended columns.", TableName));
		}

		private string extendedColumnName(string name)
		{
			return name.StartsWith(extColumnsPrefix, StringComparison.OrdinalIgnoreCase) ? name : extColumnsPrefix + name;
		}

		public ExtendedColumnInfo[] GetExtendedColumnsInfo()
		{
			checkExtendedColumns();
			using (IDbCommand cmd = getSqlHelper().CreateCommand())
			{
				cmd.CommandText = "SELECT COLUMN_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE, COLLATION_NAME FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table ORDER BY ORDINAL_POSITION";
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@table", SqlDbType.NVarChar, TableName));
				return getSqlHelper().ExecSqlReaderToArrayList(cmd).Cast<object[]>()
					.Where(r => ((string)r[0]).StartsWith(extColumnsPrefix, StringComparison.OrdinalIgnoreCase)).Select(r => new ExtendedColumnInfo(
					((string)r[0]).Substring(extColumnsPrefix.Length), (string)r[1],
					r[2] is DBNull ? -1 : Convert.ToInt32(r[2]), r[3] is DBNull ? (byte)0 : Convert.ToByte(r[3]), r[4] is DBNull ? -1 : Convert.ToInt32(r[4]),
					null, null, r[5] as string)).ToArray();
			}
		}

		/// <summary>Adds the column (name given without the ext_ prefix) to the table unless it is there.</summary>
		public void CreateExtendedColumn(ExtendedColumnInfo columnInfo)
		{
			checkExtendedColumns();
			string name = extendedColumnName(columnInfo.Name);
			if (HasColumn(name))
				return;
			ExtendedColumnInfo column = new ExtendedColumnInfo(name, columnInfo.DataTypeName, columnInfo.Length, columnInfo.Precision, columnInfo.Scale,
				columnInfo.Description, columnInfo.DefaultValue, columnInfo.Collation);
			getSqlHelper().ExecSqlNonQuery(string.Format("ALTER TABLE {0} ADD {1}", FullTableName, column.ToString(FullTableName)));
			basicSelectSQLStatement = null;
		}

		public void RemoveExtendedColumn(string name)
		{
			checkExtendedColumns();
			name = extendedColumnName(name);
			if (!HasColumn(name))
				return;
			getSqlHelper().ExecSqlNonQuery(string.Format("ALTER TABLE {0} DROP COLUMN {1}", FullTableName, SqlHelper.MakeColumnName(name)));
			basicSelectSQLStatement = null;
		}

		public bool HasColumn(string columnName)
		{
			using (IDbCommand cmd = getSqlHelper().CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @table AND COLUMN_NAME = @column";
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@table", SqlDbType.NVarChar, TableName));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@column", SqlDbType.NVarChar, columnName));
				return Convert.ToInt32(getSqlHelper().ExecSqlScalar(cmd)) > 0;
			}
		}

		/// <summary>Attribute flags FullText, Sort and Filter of the attribute ("Entity.Column") set in qi_Attributes; empty when it has no row.</summary>
		public IDictionary<string, bool> GetColumnFlags(string columnName)
		{
			Dictionary<string, bool> flags = new Dictionary<string, bool>();
			using (IDbCommand cmd = getSqlHelper().CreateCommand())
			{
				cmd.CommandText = string.Format("SELECT EnableFullText, EnableSorting, EnableFiltering FROM {0} WHERE PortalID = @id",
					SqlHelper.MakeTableName(dbSchema, PortalController.Settings.DefaultTablePrefix + "Attributes"));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@id", SqlDbType.NVarChar, columnName));
				foreach (object[] row in getSqlHelper().ExecSqlReaderToArrayList(cmd))
				{
					string[] names = { "FullText", "Sort", "Filter" };
					for (int i = 0; i < names.Length; i++)
					{
						bool set = !(row[i] is DBNull) && Convert.ToBoolean(row[i]);
						flags[names[i]] = (flags.ContainsKey(names[i]) && flags[names[i]]) || set;
					}
				}
			}
			return flags;
		}

		private string indexName(string[] attributeNames)
		{
			return "IX_" + TableName + "_" + string.Join("_", attributeNames);
		}

		public void CreateIndex(string[] attributeNames, bool clustered, int fillFactor, bool padIndex)
		{
			if (IndexExists(attributeNames))
				return;
			getSqlHelper().ExecSqlNonQuery(string.Format("CREATE {0} INDEX {1} ON {2} ({3}) WITH (FILLFACTOR = {4}, PAD_INDEX = {5})",
				clustered ? "CLUSTERED" : "NONCLUSTERED", SqlHelper.MakeColumnName(indexName(attributeNames)), FullTableName,
				string.Join(", ", attributeNames.Select(a => SqlHelper.MakeColumnName(a))), fillFactor, padIndex ? "ON" : "OFF"));
		}

		public void RemoveIndex(string[] attributeNames)
		{
			if (IndexExists(attributeNames))
				getSqlHelper().ExecSqlNonQuery(string.Format("DROP INDEX {0} ON {1}", SqlHelper.MakeColumnName(indexName(attributeNames)), FullTableName));
		}

		public bool IndexExists(string[] attributeNames)
		{
			using (IDbCommand cmd = getSqlHelper().CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM sys.indexes i INNER JOIN sys.tables t ON t.object_id = i.object_id WHERE i.name = @name AND t.name = @table";
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@name", SqlDbType.NVarChar, indexName(attributeNames)));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@table", SqlDbType.NVarChar, TableName));
				return Convert.ToInt32(getSqlHelper().ExecSqlScalar(cmd)) > 0;
			}
		}

		#endregion Extended columns and indexes

		#region IEntityFactory (untyped and generic-method forms)

		object IEntityFactory.GetEntityById(object Id) { return GetEntityById(Id); }
		IEnumerable<object> IEntityFactory.GetAllEntities() { return GetAllEntities().Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(int maxCount) { return GetEntities(maxCount).Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(string property, object value) { return GetEntities(property, value).Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(string property, object value, string orderBy, int maxCount) { return GetEntities(property, value, orderBy, maxCount).Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(string[] properties, object[] values) { return GetEntities(properties, values).Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(string[] properties, object[] values, string orderBy, int maxCount) { return GetEntities(properties, values, orderBy, maxCount).Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(Condition condition, string orderBy, int maxCount) { return GetEntities(condition, orderBy, maxCount).Cast<object>(); }
		IEnumerable<object> IEntityFactory.GetEntities(SelectQueryArgs queryArgs) { return GetEntities(queryArgs).Cast<object>(); }
		object IEntityFactory.CreateNewEntity() { return CreateNewEntity(); }
		bool IEntityFactory.LockEntity(object entity) { return LockEntity((T)entity); }
		void IEntityFactory.UnlockEntity(object entity) { UnlockEntity((T)entity); }
		bool IEntityFactory.IsEntityLocked(object entity) { return IsEntityLocked((T)entity); }
		void IEntityFactory.SaveEntity(object entity) { SaveEntity((T)entity); }
		void IEntityFactory.SaveEntity(object entity, string[] updateTestColumns) { SaveEntity((T)entity, updateTestColumns); }
		void IEntityFactory.SaveEntity(object entity, Condition updateCondition) { SaveEntity((T)entity, updateCondition); }
		void IEntityFactory.SaveEntities(IEnumerable<object> entities) { SaveEntities(entities.Cast<T>()); }
		void IEntityFactory.SaveEntities(IEnumerable<object> entities, string[] updateTestColumns) { SaveEntities(entities.Cast<T>(), updateTestColumns); }
		void IEntityFactory.RemoveEntity(object entity) { RemoveEntity((T)entity); }

		eT IEntityFactory.GetEntityById<eT>(object Id) { return (eT)(object)GetEntityById(Id); }
		IEnumerable<eT> IEntityFactory.GetAllEntities<eT>() { return GetAllEntities().Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(int maxCount) { return GetEntities(maxCount).Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(string property, object value) { return GetEntities(property, value).Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(string property, object value, string orderBy, int maxCount) { return GetEntities(property, value, orderBy, maxCount).Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(string[] properties, object[] values) { return GetEntities(properties, values).Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(string[] properties, object[] values, string orderBy, int maxCount) { return GetEntities(properties, values, orderBy, maxCount).Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(Condition condition, string orderBy, int maxCount) { return GetEntities(condition, orderBy, maxCount).Cast<eT>(); }
		IEnumerable<eT> IEntityFactory.GetEntities<eT>(SelectQueryArgs queryArgs) { return GetEntities(queryArgs).Cast<eT>(); }
		void IEntityFactory.SaveEntity<eT>(eT entity) { SaveEntity((T)(object)entity); }
		void IEntityFactory.SaveEntity<eT>(eT entity, string[] updateTestColumns) { SaveEntity((T)(object)entity, updateTestColumns); }
		void IEntityFactory.SaveEntity<eT>(eT entity, Condition updateCondition) { SaveEntity((T)(object)entity, updateCondition); }
		void IEntityFactory.SaveEntities<eT>(IEnumerable<eT> entities) { SaveEntities(entities.Cast<T>()); }
		void IEntityFactory.SaveEntities<eT>(IEnumerable<eT> entities, string[] updateTestColumns) { SaveEntities(entities.Cast<T>(), updateTestColumns); }
		void IEntityFactory.RemoveEntity<eT>(eT entity) { RemoveEntity((T)(object)entity); }

		IEnumerable<eT> IPagingFactory.GetPrevEntities<eT>(eT firstEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeFirstEntity) { return GetPrevEntities((T)(object)firstEntity, attributeNames, values, orderBy, maxCount, includeFirstEntity).Cast<eT>(); }
		IEnumerable<eT> IPagingFactory.GetNextEntities<eT>(eT lastEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeLastEntity) { return GetNextEntities((T)(object)lastEntity, attributeNames, values, orderBy, maxCount, includeLastEntity).Cast<eT>(); }
		IEnumerable<eT> IPagingFactory.GetPrevEntities<eT>(eT firstEntity, Condition condition, string orderBy, int maxCount, bool includeFirstEntity) { return GetPrevEntities((T)(object)firstEntity, condition, orderBy, maxCount, includeFirstEntity).Cast<eT>(); }
		IEnumerable<eT> IPagingFactory.GetNextEntities<eT>(eT lastEntity, Condition condition, string orderBy, int maxCount, bool includeLastEntity) { return GetNextEntities((T)(object)lastEntity, condition, orderBy, maxCount, includeLastEntity).Cast<eT>(); }
		int IPagingFactory.GetPrevEntitiesCount<eT>(eT firstEntity, Condition condition, string orderBy, bool includeFirstEntity) { return GetPrevEntitiesCount((T)(object)firstEntity, condition, orderBy, includeFirstEntity); }
		int IPagingFactory.GetNextEntitiesCount<eT>(eT lastEntity, Condition condition, string orderBy, bool includeLastEntity) { return GetNextEntitiesCount((T)(object)lastEntity, condition, orderBy, includeLastEntity); }
		IEnumerable<eT> IPagingFactory.GetEntitiesOnPage<eT>(Condition condition, string orderBy, int pageNumber, int pageSize) { return GetEntitiesOnPage(condition, orderBy, pageNumber, pageSize)?.Cast<eT>(); }
		IEnumerable<eT> IPagingFactory.GetEntitiesOnPage<eT>(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize) { return GetEntitiesOnPage(queryArgs, orderBy, pageNumber, pageSize)?.Cast<eT>(); }
		IEnumerable<eT> IPagingFactory.GetEntitiesOnPage<eT>(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount) { return GetEntitiesOnPage(condition, orderBy, pageNumber, pageSize, recordsCount)?.Cast<eT>(); }
		IEnumerable<eT> IPagingFactory.GetEntitiesOnPage<eT>(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize, int recordsCount) { return GetEntitiesOnPage(queryArgs, orderBy, pageNumber, pageSize, recordsCount)?.Cast<eT>(); }

		#endregion IEntityFactory (untyped and generic-method forms)
	}
}
