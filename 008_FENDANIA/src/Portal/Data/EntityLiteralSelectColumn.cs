/*
 * Column whose text is used exactly as written. It is flagged literal, and both naming hooks
 * return the stored name without prefix, quoting or entity mapping.
 */
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	public class EntityLiteralSelectColumn : EntitySelectColumn
	{
		public EntityLiteralSelectColumn(string columnName)
			: base(columnName)
		{
			this._isLiteral = true;
		}

		protected override string getFullName(IEntityFactory factory, string tablePrefix)
		{
			return this._columnName;
		}

		protected override string getNameWithPrefix(IEntityFactory factory, string tablePrefix)
		{
			return this._columnName;
		}
	}
}
