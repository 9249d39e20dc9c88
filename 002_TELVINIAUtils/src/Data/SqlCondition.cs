/*
 * Builds WHERE and HAVING conditions for SQL by pairing the Condition base with
 * SqlConditionExpression leaves. The constructors either wrap one expression or join two sides,
 * each an expression or a condition, with a logical operator. The overrides make the base factory
 * methods produce SQL types. The protected createCondition overrides decide how this condition
 * joins another: a null other returns this, an empty this returns the other, and otherwise a new
 * node combines both.
 */
namespace TELVINIA.Utils.Data
{
    public class SqlCondition : Condition
    {
        public SqlCondition()
            : base()
        { }
        /// <summary>
        /// The expression is built as a SqlConditionExpression, so a null value with Equals becomes
        /// IS NULL, as in new SqlCondition("Deleted", null).
        /// </summary>
        public SqlCondition(string attributeName, object value, ComparsionOperator comparsionOperator)
            : base(CreateExpression(attributeName, value, comparsionOperator))
        {
        }
        /// <summary>
        /// attributeName = value.
        /// </summary>
        public SqlCondition(string attributeName, object value)
            : this(attributeName, value, ComparsionOperator.Equals)
        {
        }
        public SqlCondition(ConditionExpression leftSide)
            : base(leftSide)
        {
        }
        public SqlCondition(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
            : base(leftSide, rightSide, logicalOperator)
        {
        }
        public SqlCondition(Condition letfSide, Condition rightSide, LogicalOperator logicalOperator)
            : base(letfSide, rightSide, logicalOperator)
        {
        }
        public SqlCondition(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
            : base(leftSide, rightSide, logicalOperator)
        {
        }
        public SqlCondition(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
            : base(leftSide, rightSide, logicalOperator)
        {
        }
        public override Condition CreateCondition(string columnName, object value, ComparsionOperator comparsionOperator)
        {
            return new SqlCondition(columnName, value, comparsionOperator);
        }

        public static ConditionExpression CreateExpression(string columnName, object value, ComparsionOperator comparsionOperator)
        {
            return new SqlConditionExpression(columnName, value, comparsionOperator);
        }

        public static ConditionExpression CreateExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
        {
            return new SqlConditionExpression(column, value, comparsionOperator);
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
        /// No new node is made when one side is missing. Combining with null returns this, and an
        /// empty condition returns the given condition object itself rather than a copy.
        /// </summary>
        protected override Condition createCondition(Condition condition, LogicalOperator logicalOperator)
        {
            if (condition == null)
                return this;
            else if (leftSide == null && rightSide == null)
                return condition;
            else
                return new SqlCondition(this, condition, logicalOperator);
        }
        /// <summary>
        /// An empty condition wraps a single expression in a new one-sided SqlCondition instead of
        /// joining it to nothing.
        /// </summary>
        protected override Condition createCondition(ConditionExpression conditionExpression, LogicalOperator logicalOperator)
        {
            if (conditionExpression == null)
                return this;
            else if (leftSide == null && rightSide == null)
                return new SqlCondition(conditionExpression);
            else
                return new SqlCondition(this, conditionExpression, logicalOperator);
        }

    }
}
