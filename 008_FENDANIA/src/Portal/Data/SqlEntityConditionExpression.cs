/*
 * EntityConditionExpression that supplies its own SQL sign table through the Signs override, which
 * its instance ToString calls use.
 */
using System.Data.SqlTypes;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	/// <summary>
	/// An SQL Expression for an entity.
	/// </summary>
	public class SqlEntityConditionExpression : EntityConditionExpression
	{
		/// <summary>
		/// A bare column name becomes an EntitySelectColumn, resolved through the entity factory
		/// when rendered.
		/// </summary>
		public SqlEntityConditionExpression(string columnName, object value, ComparsionOperator comparsionOperator)
			: this(new EntitySelectColumn(columnName), value, comparsionOperator)
		{
		}

		public SqlEntityConditionExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
			: base(column, value, comparsionOperator)
		{
		}

		public SqlEntityConditionExpression(EntitySelectColumn column, object value, ComparsionOperator comparsionOperator)
			: base(column, value, comparsionOperator)
		{
		}

		#region Internal Members
		protected override string[] Signs
		{
			get { return _signs; }
		}

		/// <summary>
		/// The static CreateCondition overloads in EntityConditionExpression do not read this
		/// table; only calls through Signs do.
		/// </summary>
		protected static string[] _signs = new string[] 
												{"=", ">", ">=", "<", "<=", "<>", "IN", "LIKE",
												 "IS NULL", "IS NOT NULL", "NOT LIKE"};
		#endregion //Internal Members
	}
}
