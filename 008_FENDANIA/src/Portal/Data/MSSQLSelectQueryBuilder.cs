/*
 * Builds MSSQL select statements whose table, columns and conditions come from an entity factory
 * when one is set, and from the base builder when it is not. BuildQuery stores the query arguments
 * and factory on the instance and then runs the base buildQuery. The hook overrides below read
 * that stored factory.
 */
using System.Collections;
using System.Collections.Generic;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	/// <summary>
	/// Managed select queries for MSSQL for entities.
	/// </summary>
	public class MSSQLSelectQueryBuilder : MsSqlSelectQueryBuilder
	{
		/// <summary>
		/// Shared by every hook override; null sends each hook to the base behaviour. BuildQuery
		/// replaces it, and the new value stays for later calls on the same instance.
		/// </summary>
		IEntityFactory _factory = null;

		public MSSQLSelectQueryBuilder()
		{
		}

		public MSSQLSelectQueryBuilder(IEntityFactory factory)
		{
			_factory = factory;
		}
		
		public string BuildQuery<T>(SelectQueryArgs queryArgs)
		{
			IEntityFactory factory = EntityHelper.GetEntityFactory<T>();
			return BuildQuery(queryArgs, factory);
		}

		public string BuildQuery(SelectQueryArgs queryArgs, IEntityFactory factory)
		{
			this.queryArgs = queryArgs;
			_factory = factory;

			return buildQuery();
		}

		/// <summary>
		/// Returns the name of the table, or is the factory is not null, it takes the tablename from there
		/// </summary>
		/// <returns></returns>
		protected override string getTableName()
		{
			if (_factory == null)
				return base.getTableName();
			else
				return _factory.FullTableName;
		}

		protected override void addColumns(List<SelectColumn> columns)
		{
			if(_factory == null)
			{
				base.addColumns(columns);
			}
			else
			{
				// If the factory's new instance is not an IEntity, the list passed in is left as
				// it was.
				IEntity entity = _factory.CreateNewEntity() as IEntity;
				if(entity != null)
				{
					IList<string> factoryProperties = _factory.MapEntityToFactoryProperty(entity.PersistablePropertyNames);
					// Any columns already requested are discarded, so the select lists exactly the
					// entity's persistable properties, mapped to factory property names.
					columns.Clear();
					for (int i = 0; i < factoryProperties.Count; i++)
					{
						columns.Add(new EntitySelectColumn(factoryProperties[i]));
					}
				}
			}
		}

		protected override string getColumnFullName(SelectColumn column)
		{
			EntitySelectColumn col = column as EntitySelectColumn;
			if(col != null)
				return col.GetFullName(_factory);

			return base.getColumnFullName(column);
		}

		protected override string getNameWithPrefix(SelectColumn column)
		{
			EntitySelectColumn col = column as EntitySelectColumn;
			if (col != null)
				return col.GetNameWithPrefix(_factory);

			return base.getNameWithPrefix(column);
		}

		protected override string getCondition(Condition cond, string tableAlias)
		{
			EntityCondition entityCondition = cond as EntityCondition;
			// Entity conditions render themselves with the stored factory and the alias of the
			// current table.
			if (entityCondition != null)
				return entityCondition.ToString(_factory, tableAlias);

			return base.getCondition(cond, tableAlias);
		}
	}
}
