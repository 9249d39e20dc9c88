/*
 * Select column that renders itself as SQL text and can map an entity property name to a factory
 * column name through IEntityFactory. The public GetFullName and GetNameWithPrefix forward to
 * protected virtual hooks that subclasses override. getFullName builds on GetNameWithPrefix and
 * then adds the function and the alias.
 */
using System;

using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	public class EntitySelectColumn : SelectColumn
	{
		/// <summary>
		/// For subclasses that call initialize themselves, such as the direction-parsing
		/// EntityOrderByColumn constructor.
		/// </summary>
		protected EntitySelectColumn()
		{
		}

		public EntitySelectColumn(string columnName)
			: this(null, columnName, null)
		{
		}

		public EntitySelectColumn(string columnName, string alias)
			: this(null, columnName, alias)
		{
		}

		public EntitySelectColumn(string tablePrefix, string columnName, string alias)
			: this(null, tablePrefix, columnName, alias)
		{
			
		}

		public EntitySelectColumn(string functionName, string tablePrefix, string columnName, string alias)
		{
			this.initialize(functionName, tablePrefix, columnName, alias);
		}

		public string GetFullName(IEntityFactory factory)
		{ 
			return getFullName(factory, null);
		}

		public string GetFullName(IEntityFactory factory, string tablePrefix)
		{
			return getFullName(factory, tablePrefix);
		}

		/// <summary>
		/// A function name containing "{0}" is used as a format template, so "ISNULL({0}, 0)" puts
		/// the prefixed column in place of {0}. Any other name wraps the column, as in "COUNT(" +
		/// column + ")". The alias follows after one space.
		/// </summary>
		protected virtual string getFullName(IEntityFactory factory, string tablePrefix)
		{
			if (IsLiteral)
				return _columnName;

			string columnName = GetNameWithPrefix(factory, tablePrefix);
			if (!String.IsNullOrEmpty(FunctionName))
			{				
				if (FunctionName.IndexOf("{0}") > -1)
					columnName = String.Format(FunctionName, columnName);
				else
					columnName = String.Format("{0}({1})", FunctionName, columnName);
			}
							
			if (!String.IsNullOrEmpty(_alias))
				columnName = columnName + " " + _alias;

			return columnName;
		}

		public string GetNameWithPrefix(IEntityFactory factory)
		{
			return getNameWithPrefix(factory, null);
		}

		public string GetNameWithPrefix(IEntityFactory factory, string tablePrefix)
		{
			return getNameWithPrefix(factory, tablePrefix);
		}

		/// <summary>
		/// This base-class hook has no factory, so names are rendered unmapped.
		/// </summary>
		protected override string getNameWithPrefix(string tablePrefix)
		{
			return getNameWithPrefix(null, tablePrefix);
		}

		/// <summary>
		/// A prefix passed in wins over the column's own TablePrefix. With a factory,
		/// MapEntityToFactoryProperty translates the name and falls back to the original when it
		/// returns null. "*" bypasses MakeColumnName in both branches.
		/// </summary>
		protected virtual string getNameWithPrefix(IEntityFactory factory, string tablePrefix)
		{
			if (IsLiteral)
				return _columnName;

			String prefixedColumn = String.Empty;
			if (!String.IsNullOrEmpty(tablePrefix))
				prefixedColumn += tablePrefix + ".";
			else if (!String.IsNullOrEmpty(TablePrefix))
				prefixedColumn += TablePrefix + ".";

			if (factory != null)
				prefixedColumn += _columnName == "*" ? "*" : SqlHelper.MakeColumnName(factory.MapEntityToFactoryProperty(_columnName) ?? _columnName);
			else
				prefixedColumn += _columnName == "*" ? "*" : SqlHelper.MakeColumnName(_columnName);

			return prefixedColumn;
		}
	}
}
