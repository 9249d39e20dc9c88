/*
 * A SqlEntityCondition variant used to nest conditions. Combining it with another condition or
 * expression makes the current tree the left side of a new QIGroupCondition. Its constructors only
 * forward to the base, and the single-attribute one builds a SqlEntityConditionExpression.
 */
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	/// <summary>
	/// Groups conditions and condition expressions
	/// </summary>
	public class QIGroupCondition : SqlEntityCondition
	{
		public QIGroupCondition()
			: base()
		{
		}

		public QIGroupCondition(string attributeName, object value, ComparsionOperator comparsionOperator)
			: base(CreateExpression(attributeName, value, comparsionOperator))
		{
		}

		public QIGroupCondition(ConditionExpression leftSide)
			: base(leftSide)
		{
		}

		public QIGroupCondition(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public QIGroupCondition(Condition letfSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(letfSide, rightSide, logicalOperator)
		{
		}

		public QIGroupCondition(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public QIGroupCondition(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{ 
		}

		protected override Condition createCondition(Condition condition, LogicalOperator logicalOperator)
		{
			// A null operand leaves the tree unchanged and returns this instance.
			if(condition == null)
				return this;

			// An empty group contributes nothing, so the other condition is returned as it is,
			// without an operator node.
			if(leftSide == null && rightSide == null)
				return condition;

			return new QIGroupCondition(this, condition, logicalOperator);
		}

        protected override Condition createCondition(ConditionExpression conditionExpression, LogicalOperator logicalOperator)
        {
			if (conditionExpression == null)
				return this;

			// Unlike SqlEntityCondition, an empty group here yields a plain Condition around the
			// expression, not a QIGroupCondition.
			if (leftSide == null && rightSide == null)
				return new Condition(conditionExpression);

			return new QIGroupCondition(this, conditionExpression, logicalOperator);
    }
	}
}
