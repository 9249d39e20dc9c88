/*
 * Select column for grouping, built through the base constructor with an optional function and
 * table prefix and always a null alias.
 */
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	public class EntityGroupByColumn : EntitySelectColumn
	{
		public EntityGroupByColumn(string columnName)
			: this(null, null, columnName)
		{
		}

		public EntityGroupByColumn(string functionName, string tablePrefix, string columnName)
			: base(functionName, tablePrefix, columnName, null)
		{
		}
	}
}
