namespace TELVINIA.Utils.Data
{
	/// <summary>
	/// Represents a condition that never matches. Combining it with AND yields a NonMatchingCondition again.
	/// </summary>
	public class NonMatchingCondition : Condition
	{
		public NonMatchingCondition() : base()
		{
		}

		/// <summary>
		/// AND with anything never matches, so a new NonMatchingCondition is returned. Other
		/// operators reach the base, where this empty node returns the argument, so Or(x) yields x
		/// itself.
		/// </summary>
		protected override Condition createCondition(Condition condition, LogicalOperator logicalOperator)
		{
			if (logicalOperator == LogicalOperator.And)
				return new NonMatchingCondition();

			return base.createCondition(condition, logicalOperator);
		}

		protected override Condition createCondition(ConditionExpression conditionExpression, LogicalOperator logicalOperator)
		{
			if (logicalOperator == LogicalOperator.And)
				return new NonMatchingCondition();

			return base.createCondition(conditionExpression, logicalOperator);
		}
	}
}
