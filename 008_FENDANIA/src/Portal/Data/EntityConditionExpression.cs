/*
 * Renders one comparison of a column with a value as SQL condition text. When the column is an
 * EntitySelectColumn, its entity property name is mapped to the real column name through an
 * IEntityFactory. The instance ToString overloads and the public static CreateCondition overloads
 * all end in the protected static CreateCondition. That method picks the column name and its
 * prefix, then passes them with a sign table to the base CreateCondition.
 */
using System;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Reflection;
using TELVINIA.Utils.Configuration;

namespace FENDANIA.Portal.Data
{
	/// <summary>
	///  Expression for SQL Entities
	///  It has support to convert the name of a entity property into the real SQL field name
	/// </summary>
	public class EntityConditionExpression : ConditionExpression
	{
		/// <summary>
		/// Leaves the expression uninitialised for subclasses; the public constructors set the
		/// column, value and operator through init.
		/// </summary>
		protected EntityConditionExpression()
			: base()
		{
		}

		public EntityConditionExpression(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			// The attribute name is wrapped in an EntitySelectColumn, so CreateCondition later
			// resolves it through the entity factory.
			init(new EntitySelectColumn(attributeName), value, comparsionOperator);
		}

		public EntityConditionExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			init(column, value, comparsionOperator);
		}

		public override string ToString()
		{
			// With no factory, an EntitySelectColumn is resolved with a null factory.
			return ToString((IEntityFactory)null);
		}

		public virtual string ToString(IEntityFactory entityFactory)
		{
			// Uses the virtual Signs, so a subclass's sign table applies, together with the alias
			// stored on this expression.
			return CreateCondition(Signs, this, entityFactory, _tableAlias);
		}

		public virtual string ToString(IEntityFactory entityFactory, string tableAlias)
		{
			return CreateCondition(Signs, this, entityFactory, tableAlias);
		}

		public static string CreateCondition(ConditionExpression expression, IEntityFactory entityFactory)
		{
			return CreateCondition(expression, entityFactory, null);
		}

		public static string CreateCondition(ConditionExpression expression, IEntityFactory entityFactory, string tableAlias)
		{
			return CreateCondition(_signs, expression, entityFactory, tableAlias);
		}

		protected static string CreateCondition(string[] signs, ConditionExpression expression, IEntityFactory entityFactory, string tableAlias)
		{
			string column;
			EntitySelectColumn entityColumn = expression.Column as EntitySelectColumn;
			// The expression's own TableAlias takes precedence; the passed alias is only used when
			// that is null.
			if (entityColumn != null)
				column = entityColumn.GetNameWithPrefix(entityFactory, expression.TableAlias ?? tableAlias);
			else
				column = expression.Column.GetNameWithPrefix(expression.TableAlias ?? tableAlias);
			return CreateCondition(column, signs, expression);
		}

		public override bool Equals(object obj)
		{
			if (obj is EntityConditionExpression)
				return Equals(obj as EntityConditionExpression);
			return base.Equals(obj);
		}

		public bool Equals(EntityConditionExpression expression)
		{
			if (expression == null)
				return false;

			// Only column name, operator and value are compared; table alias and prefix are
			// ignored.
			if (string.Equals(Column.ColumnName, expression.Column.ColumnName) && ComparsionOperator == expression.ComparsionOperator &&
				object.Equals(Value, expression.Value))
				return true;

			return false;
		}
	}
}
