/*
 * Condition tree for entity queries whose factory methods all produce SqlEntityCondition nodes and
 * SqlEntityConditionExpression leaves. Conditions created or combined through it therefore keep
 * these types and render column names through the entity factory. Constructors either wrap one
 * expression or join two sides, each a condition or an expression, with a logical operator. The
 * protected createCondition overrides combine the current tree with a new part.
 */
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	/// <summary>
	/// Condition for an entity and manages nice names
	/// </summary>
	public class SqlEntityCondition : EntityCondition
	{
		public SqlEntityCondition()
		{}

		/// <summary>
		/// The attribute name becomes an EntitySelectColumn inside a SqlEntityConditionExpression.
		/// </summary>
		public SqlEntityCondition(string attributeName, object value, ComparsionOperator comparsionOperator)
			: base(CreateExpression(attributeName, value, comparsionOperator))
		{
		}

		/// <summary>
		/// The attribute equals the value (IS NULL for null).
		/// </summary>
		public SqlEntityCondition(string attributeName, object value)
			: this(attributeName, value, ComparsionOperator.Equals)
		{
		}

		public SqlEntityCondition(SelectColumn column, object value, ComparsionOperator comparsionOperator)
			: base(CreateExpression(column, value, comparsionOperator))
		{
		}

		public SqlEntityCondition(ConditionExpression leftSide)
			: base(leftSide)
		{
		}

		public SqlEntityCondition(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public SqlEntityCondition(Condition leftSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public SqlEntityCondition(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public SqlEntityCondition(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		/// <summary>
		/// Returns an empty condition with no sides, which createCondition treats as a neutral
		/// starting point.
		/// </summary>
		public override Condition CreateCondition()
		{
			return new SqlEntityCondition();
		}

		public override Condition CreateCondition(string columnName, object value, ComparsionOperator comparsionOperator)
		{
			return new SqlEntityCondition(columnName, value, comparsionOperator);
		}

		/// <summary>
		/// Static so constructors can build their expression before base construction runs;
		/// CreateConditionExpression delegates here.
		/// </summary>
		public static ConditionExpression CreateExpression(string columnName, object value, ComparsionOperator comparsionOperator)
		{
			return new SqlEntityConditionExpression(columnName, value, comparsionOperator);
		}

		public static ConditionExpression CreateExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return new SqlEntityConditionExpression(column, value, comparsionOperator);
		}

		public override ConditionExpression CreateConditionExpression(string columnName, object value, ComparsionOperator comparsionOperator)
		{
			return CreateExpression(columnName, value, comparsionOperator);
		}

		public override ConditionExpression CreateConditionExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return CreateExpression(column, value, comparsionOperator);
		}

		/// <summary>
		/// Example: an empty condition combined with A returns A itself; A then combined with B
		/// returns a new SqlEntityCondition(A, B, op) with A as the left side. A null operand
		/// returns this unchanged.
		/// </summary>
		protected override Condition createCondition(Condition condition, LogicalOperator logicalOperator)
		{
			if (condition == null)
				return this;

			if (leftSide == null && rightSide == null)
				return condition;

			return new SqlEntityCondition(this, condition, logicalOperator);
		}

		protected override Condition createCondition(ConditionExpression conditionExpression, LogicalOperator logicalOperator)
		{
			if (conditionExpression == null)
				return this;

			// The lone expression is wrapped in a new SqlEntityCondition rather than returned
			// bare, since the result must be a Condition.
			if (leftSide == null && rightSide == null)
			{
				return new SqlEntityCondition(conditionExpression);
			}

			return new SqlEntityCondition(this, conditionExpression, logicalOperator);
		}
	}
}
