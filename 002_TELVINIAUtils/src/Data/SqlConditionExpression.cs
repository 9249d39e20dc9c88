/*
 * Adds SQL operator text and null handling to ConditionExpression, and builds a SelectColumn from
 * a plain column name when needed.
 */
using System;

namespace TELVINIA.Utils.Data
{
    public class SqlConditionExpression : ConditionExpression
    {
        protected SqlConditionExpression()
        {
        }

        public SqlConditionExpression(string columnName, object value, ComparsionOperator comparsionOperator)
            : this(new SelectColumn(columnName), value, comparsionOperator)
        {
        }
        public SqlConditionExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
        {
            // In SQL, comparing with NULL by = or <> never matches, so Equals becomes IsNull and
            // Unequal becomes IsNotNull. Other operators keep the null value.
            if (value == null)
            {
                if (comparsionOperator == ComparsionOperator.Equals)
                    comparsionOperator = ComparsionOperator.IsNull;
                else if (comparsionOperator == ComparsionOperator.Unequal)
                    comparsionOperator = ComparsionOperator.IsNotNull;
            }
            init(column, value, comparsionOperator);
        }

        /// <summary>
        /// Static, so one array is shared by every instance. Signs hands it to the base class as
        /// this type's operator text.
        /// </summary>
        protected static string[] _signs = new string[] { "=", ">", ">=", "<", "<=", "<>", "IN", "LIKE", "IS NULL", "IS NOT NULL", "NOT LIKE" };
        protected override string[] Signs
        {
            get { return _signs; }
        }

    }
}
