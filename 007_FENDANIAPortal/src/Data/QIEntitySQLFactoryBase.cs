using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	/// SQL factory of QI entities, keyed by IC and U (QIEntityHelper.QICommonEntityProperties), with queries limited
	/// to a list of IC,U pairs through a temporary table.
	/// </summary>
	public abstract class QIEntitySQLFactoryBase<T> : EntitySQLFactoryBase<T>, IQIEntityFactory<T>, IQIEntityFactory, IQIPagingFactory<T>
		where T : IEntity
	{
		protected QIEntitySQLFactoryBase()
		{
		}

		protected QIEntitySQLFactoryBase(string connectionString)
			: base(connectionString)
		{
		}

		protected QIEntitySQLFactoryBase(IDbConnection connection)
			: base(connection)
		{
		}

		private string[] _commonProperties;

		/// <summary>
		/// The given properties and the common QI properties (IC, U, LastUpdate) the entity has, which factories
		/// giving only their own properties leave out.
		/// </summary>
		protected override string[] entityMappings
		{
			get
			{
				string[] list = base.entityMappings;
				if (_commonProperties == null)
				{
					T instance = createEntityInstance();
					_commonProperties = QIEntityHelper.QICommonEntityProperties.Where(p => instance.HasProperty(p)).ToArray();
				}
				string[] missing = _commonProperties.Where(p => !list.Contains(p, StringComparer.OrdinalIgnoreCase)).ToArray();
				return missing.Length == 0 ? list : missing.Concat(list).ToArray();
			}
		}

		/// <summary>IC and U, or the columns of identityColumnName when alwaysUseIdentityColumns is set.</summary>
		protected override string[] keyColumns
		{
			get
			{
				return alwaysUseIdentityColumns && !string.IsNullOrEmpty(identityColumnName) ? base.keyColumns
					: QIEntityHelper.QICommonEntityProperties.Take(2).ToArray();
			}
		}

		/// <summary>An id is a QIObjectID, an "IC,U" text or the key values.</summary>
		protected override Condition createIdCondition(object id)
		{
			QIObjectID icu = id as QIObjectID ?? (id is string ? new QIObjectID((string)id) : null);
			return icu != null ? createICUCondition(icu.IC, icu.U) : base.createIdCondition(id);
		}

		protected Condition createICUCondition(long ic, int u)
		{
			return createCondition(new[] { "IC", "U" }, new object[] { ic, u });
		}

		public T GetEntityByICU(long ic, int u)
		{
			return getEntities(createICUCondition(ic, u), null, 1).FirstOrDefault();
		}

		public void CreateTempICU(out long ic, out int u)
		{
			PortalController.Entity.CreateTempICU(out ic, out u);
		}

		/// <summary>
		/// An entity made on the portal (LastUpdate 1800-01-01 until the ERP sends it back) gets an InternalID when it
		/// has none and temporary IC/U when both are 0, before it is saved.
		/// </summary>
		protected override void saveEntity(T entity, string[] updateTestColumns, bool useTransaction)
		{
			IQIObjectBase qiObject = entity as IQIObjectBase;
			if (entity != null && entity.HasProperty("LastUpdate") && new DateTime(1800, 1, 1).Equals(entity["LastUpdate"]))
			{
				if (entity.InternalID == null || Guid.Empty.Equals(entity.InternalID))
					entity.CreateNewId();
				if (qiObject != null && qiObject.IC == 0 && qiObject.U == 0)
				{
					CreateTempICU(out long ic, out int u);
					qiObject.IC = ic;
					qiObject.U = u;
				}
			}
			base.saveEntity(entity, updateTestColumns, useTransaction);
		}

		#region IC,U lists

		/// <summary>
		/// Puts the IC,U pairs into the temporary table #ICUList (ListIC, ListU: names the table's columns don't
		/// share) before sql and joins it at /*JOIN*/ (the table's columns qualified by /*TABLEORALIASWITHDOT*/).
		/// </summary>
		protected virtual void buildICUListTempTableSqlQuery(StringBuilder sb, string sql, IList<QIObjectID> ICUList)
		{
			sb.Append("CREATE TABLE #ICUList (ListIC bigint NOT NULL, ListU int NOT NULL)\n");
			for (int i = 0; i < ICUList.Count; i += 1000)
			{
				sb.Append("INSERT INTO #ICUList (ListIC, ListU) VALUES ");
				sb.Append(string.Join(", ", ICUList.Skip(i).Take(1000).Select(id => string.Format("({0}, {1})", id.IC, id.U))));
				sb.Append("\n");
			}
			sb.Append(sql.Replace("/*JOIN*/", "INNER JOIN #ICUList __icu ON /*TABLEORALIASWITHDOT*/IC = __icu.ListIC AND /*TABLEORALIASWITHDOT*/U = __icu.ListU /*JOIN*/"));
			sb.Append("\nDROP TABLE #ICUList");
		}

		protected virtual IEnumerable<T> getEntitiesByICUList(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount)
		{
			if (ICUList == null || ICUList.Count == 0 || subCondition is NonMatchingCondition)
				return new T[0];
			StringBuilder sb = new StringBuilder();
			buildICUListTempTableSqlQuery(sb, buildSelectSqlQuery(subCondition, orderBy, maxCount), ICUList);
			return createEntitiesFromSqlQuery(sb.ToString());
		}

		protected virtual int getEntitiesCount(IList<QIObjectID> ICUList, Condition subCondition)
		{
			if (ICUList == null || ICUList.Count == 0 || subCondition is NonMatchingCondition)
				return 0;
			string sql = string.Format("SELECT COUNT(*) FROM {0} /*JOIN*/ /*WHERE*/", FullTableName);
			StringBuilder sb = new StringBuilder();
			buildICUListTempTableSqlQuery(sb, addJoinsToSqlQuery("count", replaceCondition(sql, subCondition, null)), ICUList);
			return getCount(sb.ToString());
		}

		public IEnumerable<T> GetEntitiesByICUList(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount)
		{
			return getEntitiesByICUList(ICUList, subCondition, orderBy, maxCount);
		}

		public int GetEntitiesCount(IList<QIObjectID> ICUList, Condition subCondition)
		{
			return getEntitiesCount(ICUList, subCondition);
		}

		/// <summary>One page of the entities of the list, or null when the page holds none.</summary>
		public virtual IEnumerable<T> GetEntitiesOnPage(IList<QIObjectID> ICUList, Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount)
		{
			if (ICUList == null || ICUList.Count == 0 || condition is NonMatchingCondition || pageNumber < 1 || pageSize < 1 || recordsCount < 1)
				return null;
			StringBuilder sb = new StringBuilder();
			buildICUListTempTableSqlQuery(sb, buildEntitiesOnPageSqlQuery(condition, orderBy, pageNumber, pageSize, recordsCount), ICUList);
			T[] entities = createEntitiesFromSqlQuery(sb.ToString()).ToArray();
			return entities.Length == 0 ? null : entities;
		}

		public IEnumerable<T> GetEntitiesOnPage(IList<QIObjectID> ICUList, Condition condition, string orderBy, int pageNumber, int pageSize)
		{
			return GetEntitiesOnPage(ICUList, condition, orderBy, pageNumber, pageSize, pageSize);
		}

		private Condition listCondition(IList<QIObjectID> ICUList, Condition condition)
		{
			Condition inList = new NonMatchingCondition();
			if (ICUList != null && ICUList.Count > 0)
			{
				inList = null;
				foreach (QIObjectID id in ICUList)
					inList = inList == null ? createICUCondition(id.IC, id.U) : inList.Or(createICUCondition(id.IC, id.U));
			}
			return condition == null || inList is NonMatchingCondition ? inList : new Data.SqlEntityCondition(condition, inList, LogicalOperator.And);
		}

		public IEnumerable<T> GetPrevEntities(T firstEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, int maxCount, bool includeFirstEntity)
		{
			return GetPrevEntities(firstEntity, listCondition(ICUList, condition), orderBy, maxCount, includeFirstEntity);
		}

		public IEnumerable<T> GetNextEntities(T lastEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, int maxCount, bool includeLastEntity)
		{
			return GetNextEntities(lastEntity, listCondition(ICUList, condition), orderBy, maxCount, includeLastEntity);
		}

		public int GetPrevEntitiesCount(T firstEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, bool includeFirstEntity)
		{
			return GetPrevEntitiesCount(firstEntity, listCondition(ICUList, condition), orderBy, includeFirstEntity);
		}

		public int GetNextEntitiesCount(T lastEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, bool includeLastEntity)
		{
			return GetNextEntitiesCount(lastEntity, listCondition(ICUList, condition), orderBy, includeLastEntity);
		}

		#endregion IC,U lists

		#region IQIEntityFactory (untyped and generic-method forms)

		object IQIEntityFactory.GetEntityByICU(long ic, int u) { return GetEntityByICU(ic, u); }
		eT IQIEntityFactory.GetEntityByICU<eT>(long ic, int u) { return (eT)(object)GetEntityByICU(ic, u); }
		IEnumerable<eT> IQIEntityFactory.GetEntitiesByICUList<eT>(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount) { return GetEntitiesByICUList(ICUList, subCondition, orderBy, maxCount).Cast<eT>(); }
		object[] IQIEntityFactory.GetEntitiesByICUList(IList<QIObjectID> ICUList, Condition subCondition, string orderBy, int maxCount) { return GetEntitiesByICUList(ICUList, subCondition, orderBy, maxCount).Cast<object>().ToArray(); }

		#endregion IQIEntityFactory (untyped and generic-method forms)
	}
}
