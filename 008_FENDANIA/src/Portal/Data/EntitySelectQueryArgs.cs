/*
 * Query arguments whose columns are entity-aware. The typed Add methods append to the inherited
 * Columns, GroupBy and OrderBy lists. The create hooks mean that any column the base class builds
 * from a plain name is an entity-aware type. AddGroupBy and AddOrderBy accept any
 * EntitySelectColumn, so each entry renders according to its own runtime type.
 */
using System.Collections.Generic;

using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	public class EntitySelectQueryArgs : SelectQueryArgs
	{
		public void AddColumn(EntitySelectColumn column)
		{
			this.Columns.Add(column);
		}

		/// <summary>
		/// Appends the given columns in list order after any existing ones.
		/// </summary>
		public void AddColumns(IList<EntitySelectColumn> columns)
		{			
			for ( int i=0; i < columns.Count; i++)
			{
				this.Columns.Add(columns[i]);
			}
		}

		public void AddGroupBy(EntitySelectColumn column)
		{
			this.GroupBy.Add(column);
		}

		public void AddOrderBy(EntitySelectColumn column)
		{
			this.OrderBy.Add(column);
		}

		protected override TELVINIA.Utils.Data.SelectColumn createSelectColumn(string columnName)
		{
			return new EntitySelectColumn(columnName);
		}

		protected override TELVINIA.Utils.Data.SelectColumn createLiteralSelectColumn(string columnName)
		{
			return new EntityLiteralSelectColumn(columnName);
		}

		protected override TELVINIA.Utils.Data.SelectColumn createOrderByColumn(string columnName)
		{
			return new EntityOrderByColumn(columnName);
		}

		protected override TELVINIA.Utils.Data.SelectColumn createGroupByColumn(string columnName)
		{
			return new EntityGroupByColumn(columnName);
		}
	}
}
