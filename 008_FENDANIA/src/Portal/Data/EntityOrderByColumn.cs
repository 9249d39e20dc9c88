/*
 * Order-by column that carries a sort direction and renders a descending direction as a trailing
 * DESC. The direction is either passed explicitly or parsed from the end of the column text.
 * Rendering reuses the inherited prefix and entity-name mapping, then wraps any function name.
 */
using System;

using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	public class EntityOrderByColumn : EntitySelectColumn
	{
		protected ColumnOrderDirection _direction;

		public EntityOrderByColumn(string columnName)
			: this((string)null, columnName)
		{
		}

		/// <summary>
		/// Relies on the protected parameterless base constructor and initializes here, because the
		/// direction must be parsed first. After trimming, a trailing " DESC" or " ASC" is
		/// stripped, matched case-insensitively, so "Name desc" gives column "Name" sorted Desc and
		/// a plain "Name" stays Asc.
		/// </summary>
		public EntityOrderByColumn(string tablePrefix, string columnName)			
		{
			string columnNameTmp = columnName.Trim();
			ColumnOrderDirection direction = ColumnOrderDirection.Asc;

			if (columnNameTmp.EndsWith(" DESC", StringComparison.InvariantCultureIgnoreCase))
			{
				columnNameTmp = columnNameTmp.Substring(0, columnNameTmp.Length - 5);
				direction = ColumnOrderDirection.Desc;
			}
			else if (columnNameTmp.EndsWith(" ASC", StringComparison.InvariantCultureIgnoreCase))
			{
				columnNameTmp = columnNameTmp.Substring(0, columnNameTmp.Length - 4);
			}

			this.initialize(null, tablePrefix, columnNameTmp, null);
			_direction = direction;
		}

		public EntityOrderByColumn(string columnName, ColumnOrderDirection orderDirection)
			: this(null, columnName, orderDirection)
		{
		}

		public EntityOrderByColumn(string tablePrefix, string columnName, ColumnOrderDirection orderDirection)
			: this(null, tablePrefix, columnName, orderDirection)
		{
		}

		/// <summary>
		/// Constructors with an explicit direction do not parse any suffix from the column name.
		/// </summary>
		public EntityOrderByColumn(string functionName, string tablePrefix, string columnName, ColumnOrderDirection orderDirection)
			: base(functionName, tablePrefix, columnName, null)
		{
			_direction = orderDirection;
		}

		protected override string getFullName(IEntityFactory factory, string tablePrefix)
		{
			return getNameWithPrefix(factory, tablePrefix);
		}

		/// <summary>
		/// Ascending order adds no keyword. No alias is appended here, and getFullName reuses this
		/// method.
		/// </summary>
		protected override string getNameWithPrefix(IEntityFactory factory, string tablePrefix)
		{
			if (IsLiteral)
				return ColumnName;

			string columnName = base.getNameWithPrefix(factory, tablePrefix);

			if (!String.IsNullOrEmpty(FunctionName))
				columnName = String.Format("{0}({1})", FunctionName, columnName);

			if (_direction == ColumnOrderDirection.Desc)
				columnName += " DESC";

			return columnName;
		}
	}
}
