/*
 * Builds a binary tree of filter conditions. Each node holds a left and a right side, and each
 * side is null, a ConditionExpression leaf or a nested Condition, joined by a LogicalOperator. The
 * And, AndNot, Or, OrNot and Not methods go through the virtual createCondition, which returns the
 * receiver, the argument or a new node holding both, leaving the receiver's fields as they were.
 * Only the constructors and Set methods assign fields, through doSet. Recursive walks over the
 * sides collect columns or leaves, search for a column, render text with operator words from
 * Agregators, compare trees side by side and deep-clone them.
 */
using System;
using System.Collections.Generic;

using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Data
{
	/// <summary>
	/// Represents binary condition logic, which leftSide and rightSide can represent a ConditionExpression or a Condition.
	/// </summary>
	public class Condition: ICloneable
	{
		/// <summary>
		/// Holds null, a ConditionExpression or a nested Condition; a LiteralCondition stores
		/// itself here. It is typed as object so one field takes either kind, and every walk checks
		/// the runtime type.
		/// </summary>
		protected object leftSide;
		/// <summary>
		/// Same kinds as leftSide; null means a one-sided node, which toString renders alone or
		/// wrapped in the Not word.
		/// </summary>
		protected object rightSide;
		/// <summary>
		/// Stays at the enum's default value until a binary constructor, Set or doSet assigns it;
		/// toString reads it as an index into Agregators.
		/// </summary>
		protected LogicalOperator logicalOperator;

		/// <summary>
		/// Indexed by (int)logicalOperator in toString, so the order of these words must follow the
		/// numeric values of LogicalOperator.
		/// </summary>
		protected string[] _agregators = {"AND", "AND NOT", "OR", "OR NOT", "NOT"};

		/// <summary>
		/// An empty node: IsEmpty is true, toString returns null, and combining it with a Condition
		/// returns that argument itself.
		/// </summary>
		public Condition()
		{
			leftSide = null;
			rightSide = null;
		}

        /// <summary>
        /// One-leaf condition built through the static CreateExpression, because instance members
        /// cannot be called from a constructor initializer; it has no right side and no operator.
        /// </summary>
        public Condition(string attributeName, object value, ComparsionOperator comparsionOperator)
            : this(CreateExpression(attributeName, value, comparsionOperator))
		{}

		public Condition(ConditionExpression leftSide)
		{
			this.leftSide = leftSide;
			this.rightSide = null;
		}

		/// <summary>
		/// Stores both leaves directly, without the empty-side check of the Condition-Condition
		/// constructor.
		/// </summary>
		public Condition(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			Set(leftSide, rightSide, logicalOperator);
		}

		/// <summary>
		/// A null leftSide on either argument marks it as empty, and the other argument's fields
		/// are copied in instead of nesting, so joining with an empty condition adds no tree level.
		/// Both arguments must be non-null because their fields are read directly.
		/// </summary>
		public Condition(Condition leftSide, Condition rightSide, LogicalOperator logicalOperator)
		{
			if (leftSide.leftSide == null)
				doSet(rightSide);
			else if (rightSide.leftSide == null)
				doSet(leftSide);
			else
				Set(leftSide, rightSide, logicalOperator);
		}

		public Condition(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
		{
			Set(leftSide, rightSide, logicalOperator);
		}

		public Condition(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			Set(leftSide, rightSide, logicalOperator);
		}

		public object LeftSide
		{
			get { return leftSide; }
		}

		public object RightSide
		{
			get { return rightSide; }
		}

		public void Set(ConditionExpression leftSide)
		{
			doSet(leftSide);
		}

		public void Set(Condition leftSide)
		{
			doSet(leftSide);
		}

		public void Set(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		public void Set(Condition leftSide, Condition rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		public void Set(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		public void Set(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		/// <summary>
		/// Turns this node into a single leaf and clears the right side; logicalOperator keeps its
		/// previous value.
		/// </summary>
		protected void doSet(ConditionExpression leftSide)
		{
			this.leftSide = leftSide;
			this.rightSide = null;
		}

		/// <summary>
		/// Copies the other node's sides and operator into this one; the side objects are shared
		/// between both nodes, not copied.
		/// </summary>
		protected virtual void doSet(Condition leftSide)
		{
			this.leftSide = leftSide.leftSide;
			this.rightSide = leftSide.rightSide;
			this.logicalOperator = leftSide.logicalOperator;
		}

		protected virtual void doSet(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		protected virtual void doSet(Condition leftSide, Condition rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		protected virtual void doSet(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		protected virtual void doSet(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		/// <summary>
		/// Virtual, so a derived class can supply its own operator words to toString.
		/// </summary>
		protected virtual string[] Agregators{
			get{return _agregators;}
		}

		/// <summary>
		/// Virtual factories, so a derived class can return its own node types.
		/// </summary>
		public virtual Condition CreateCondition()
		{
			return new Condition();
		}

		public virtual Condition CreateCondition(string columnName, object value, ComparsionOperator comparsionOperator)
		{
			return new Condition(columnName, value, comparsionOperator);
		}

		public static ConditionExpression CreateExpression(string columnName, object value, ComparsionOperator comparsionOperator)
		{
			return new ConditionExpression(columnName, value, comparsionOperator);
		}

		public static ConditionExpression CreateExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return new ConditionExpression(column, value, comparsionOperator);
		}

		/// <summary>
		/// Used by every combinator overload that takes a column and value, so a derived class can
		/// substitute its own expression type.
		/// </summary>
		public virtual ConditionExpression CreateConditionExpression(string columnName, object value, ComparsionOperator comparsionOperator)
		{
			return CreateExpression(columnName, value, comparsionOperator);
		}

		public virtual ConditionExpression CreateConditionExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return CreateExpression(column, value, comparsionOperator);
		}

		/// <summary>
		/// A NonMatchingCondition argument is returned as the same instance, with no new node, so
		/// x.And(n) is n for any x; every other argument goes to createCondition.
		/// </summary>
		public Condition And(Condition condition)
		{
			if (condition is NonMatchingCondition) return condition;

			return createCondition(condition, LogicalOperator.And);
		}

		/// <summary>
		/// This overload has no shortcut of its own; createCondition checks the sides for
		/// NonMatchingCondition.
		/// </summary>
		public Condition And(ConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.And);
		}
		public Condition And(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			return And(CreateConditionExpression(attributeName, value, comparsionOperator));
		}
		public Condition And(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return And(CreateConditionExpression(column, value, comparsionOperator));
		}

		public Condition AndNot(Condition condition)
		{
			return createCondition(condition, LogicalOperator.AndNot);
		}

		public Condition AndNot(ConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.AndNot);
		}
		public Condition AndNot(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			return AndNot(CreateConditionExpression(attributeName, value, comparsionOperator));
		}
		public Condition AndNot(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return AndNot(CreateConditionExpression(column, value, comparsionOperator));
		}



		public Condition Or(Condition condition)
		{
			return createCondition(condition, LogicalOperator.Or);
		}

		public Condition Or(ConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.Or);
		}
		public Condition Or(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			return Or(CreateConditionExpression(attributeName, value, comparsionOperator));
		}
		public Condition Or(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return Or(CreateConditionExpression(column, value, comparsionOperator));
		}


		public Condition OrNot(Condition condition)
		{
			return createCondition(condition, LogicalOperator.OrNot);
		}

		public Condition OrNot(ConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.OrNot);
		}

		public Condition OrNot(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			return OrNot(CreateConditionExpression(attributeName, value, comparsionOperator));
		}
		public Condition OrNot(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return OrNot(CreateConditionExpression(column, value, comparsionOperator));
		}


		public Condition Not(Condition condition)
		{
			return createCondition(condition, LogicalOperator.Not);
		}

		public Condition Not(ConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.Not);
		}

		public Condition Not(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			return Not(CreateConditionExpression(attributeName, value, comparsionOperator));
		}

		public Condition Not(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			return Not(CreateConditionExpression(column, value, comparsionOperator));
		}

		#region Creation of Condition

		/// <summary>
		/// A null argument returns this. An empty receiver returns the argument itself, not a copy,
		/// so the two names then refer to one object. A NonMatchingCondition as the argument, or as
		/// either direct side of this node, yields a new NonMatchingCondition whatever the
		/// operator. Otherwise a new node is built through the flattening constructor.
		/// </summary>
		protected virtual Condition createCondition(Condition condition, LogicalOperator logicalOperator)
		{
			if(condition == null) return this;
			if(leftSide == null && rightSide == null) return condition;

			if (condition is NonMatchingCondition || leftSide is NonMatchingCondition || rightSide is NonMatchingCondition)
				return new NonMatchingCondition();

			// Example: with a and b each holding one leaf, a.Or(b) returns a new node with
			// leftSide a, rightSide b and operator Or; a is unchanged and is now shared by the new
			// tree.
			return new Condition(this, condition, logicalOperator);
			
		}

		/// <summary>
		/// A null expression returns this. An empty receiver gets a fresh one-leaf Condition, which
		/// does not record the operator. A NonMatchingCondition on a direct side yields a new
		/// NonMatchingCondition.
		/// </summary>
		protected virtual Condition createCondition(ConditionExpression conditionExpression, LogicalOperator logicalOperator)
		{
			if(conditionExpression == null) return this;
			if(leftSide == null && rightSide == null) return new Condition(conditionExpression);
			if(leftSide is NonMatchingCondition || rightSide is NonMatchingCondition)
				return new NonMatchingCondition();

			return new Condition(this, conditionExpression, logicalOperator);
		}
		#endregion

		#region Get Columns
		/// <summary>
		/// Depth-first walk that appends each leaf's column name once, in left-to-right order.
		/// NonMatchingCondition and LiteralCondition nodes add nothing, and skipping the literal
		/// also keeps the walk from following a leftSide that points back to its own node.
		/// </summary>
		protected virtual void getColumns(Condition cond, List<string> columns)
		{
			if (cond == null || cond is NonMatchingCondition || cond is LiteralCondition) return;

			ConditionExpression expression = null; //dummy

			if (cond.LeftSide is Condition)
			{
				getColumns(cond.LeftSide as Condition, columns);
			}
			else if (cond.LeftSide is ConditionExpression)
			{
				expression = cond.LeftSide as ConditionExpression;
				// List.Contains uses default string equality, so two names that differ only in
				// case are both kept.
				if (!columns.Contains(expression.Column.ColumnName))
					columns.Add(expression.Column.ColumnName);
			}

			if (cond.RightSide is Condition)
			{
				getColumns(cond.RightSide as Condition, columns);
			}
			else if (cond.RightSide is ConditionExpression)
			{
				expression = cond.RightSide as ConditionExpression;
				if (!columns.Contains(expression.Column.ColumnName))
					columns.Add(expression.Column.ColumnName);
			}

		}

		/// <summary>
		/// Returns a new list on each call; an empty condition gives an empty list.
		/// </summary>
		public List<string> GetAllColumns()
		{
			List<string> cols = new List<string>();

			getColumns(this, cols);

			return cols;
		}
		#endregion

		#region Get Expressions

		/// <summary>
		/// Collects leaves in left-to-right order, keeping duplicates and the very instances held
		/// in the tree. Unlike getColumns it descends into LiteralCondition nodes. The reference
		/// checks against cond stop a literal whose leftSide is itself from recursing, so a plain
		/// literal adds no expressions.
		/// </summary>
		protected virtual void getExpressions(Condition cond, List<ConditionExpression> expressions)
		{
			if (cond == null || cond is NonMatchingCondition) return;

			ConditionExpression expression = null; //dummy

			if (cond.LeftSide != null)
			{
				if (cond.LeftSide is Condition && cond != cond.leftSide)
				{
					getExpressions(cond.LeftSide as Condition, expressions);
				}
				else if (cond.LeftSide is ConditionExpression)
				{
					expression = cond.LeftSide as ConditionExpression;
					expressions.Add(expression);
				}
			}

			if (cond.RightSide != null)
			{
				if (cond.RightSide is Condition && cond != cond.RightSide)
				{
					getExpressions(cond.RightSide as Condition, expressions);
				}
				else if (cond.RightSide is ConditionExpression)
				{
					expression = cond.RightSide as ConditionExpression;
					expressions.Add(expression);
				}
			}
		}

		/// <summary>
		/// The returned leaves are the tree's own objects, so setting TableAlias on one changes how
		/// this condition renders.
		/// </summary>
		public List<ConditionExpression> GetAllExpressions()
		{
			List<ConditionExpression> expressions = new List<ConditionExpression>();

			getExpressions(this, expressions);

			return expressions;
		}

		#endregion

		#region ContainsColumn
		/// <summary>
		/// Depth-first search that stops at the first leaf whose column name equals columnName
		/// exactly, case-sensitively. NonMatchingCondition and LiteralCondition nodes never match.
		/// columnName must be non-null once any leaf is reached, since Equals is called on it.
		/// </summary>
		private bool containsColumns(Condition cond, string columnName)
		{
			if (cond == null || cond is NonMatchingCondition || cond is LiteralCondition) return false;

			ConditionExpression expression = null; //dummy

			if (cond.LeftSide is Condition)
			{
				if (containsColumns(cond.LeftSide as Condition, columnName)) return true;
			}
			else if (cond.LeftSide is ConditionExpression)
			{
				expression = cond.LeftSide as ConditionExpression;
				if (columnName.Equals(expression.Column.ColumnName))
					return true;
			}

			if (cond.RightSide is Condition)
			{
				if (containsColumns(cond.RightSide as Condition, columnName)) return true;
			}
			else if (cond.RightSide is ConditionExpression)
			{
				expression = cond.RightSide as ConditionExpression;
				if (columnName.Equals(expression.Column.ColumnName))
					return true;
			}

			return false;
		}

		public bool ContainsColumn(string columnName)
		{
			return containsColumns(this, columnName);
		}
		#endregion

		/// <summary>
		/// Checks if the condition is empty (eg. it is created just by the constructor and nothing more was called).
		/// </summary>
		public virtual bool IsEmpty
		{
			get { return leftSide == null && rightSide == null; }
		}

		public override string ToString()
		{
			return ToString(null);
		}

		public string ToString(string tableAlias)
		{
			return toString(tableAlias);
		}

		/// <summary>
		/// Renders recursively and passes tableAlias down to every leaf. An empty node gives null.
		/// A lone left side is returned as is, or as the Not word followed by the text in
		/// parentheses when the operator is Not. With two sides, a side that renders null or empty
		/// is dropped and the other side is returned without an operator.
		/// </summary>
		protected virtual string toString(string tableAlias)
		{
			string leftSideValue = "";
			string rightSideValue = "";
			if (leftSide == null && rightSide == null) return null;

			if (leftSide is Condition)
				leftSideValue = (leftSide as Condition).ToString(tableAlias);
			else if (leftSide is ConditionExpression)
				leftSideValue = (leftSide as ConditionExpression).ToString(tableAlias);

			if (rightSide is Condition)
				rightSideValue = (rightSide as Condition).ToString(tableAlias);
			else if (rightSide is ConditionExpression)
				rightSideValue = (rightSide as ConditionExpression).ToString(tableAlias);
			
			if (rightSide == null)
			{
				if (logicalOperator == LogicalOperator.Not && !string.IsNullOrEmpty(leftSideValue))
					return string.Format("{1}({0})", leftSideValue, Agregators[(int)logicalOperator]);
				else
					return leftSideValue;
			}
			else
			{
				if(string.IsNullOrEmpty(rightSideValue)) 
				{
					return leftSideValue;
				}
				else if(string.IsNullOrEmpty(leftSideValue))
				{
					return rightSideValue;
				}
			}

			// Example: a left side rendering as A, a right side as B and operator word W give "(A
			// W B)"; each binary node adds one pair of parentheses.
			return string.Format("({0} {1} {2})", leftSideValue, Agregators[(int)logicalOperator], rightSideValue);
		}

		#region Equality
		/// <summary>
		/// Object.Equals returns true for two nulls and false when only one is null, and calls the
		/// virtual Equals only for two non-null objects. So the null checks inside Equals finish
		/// without re-entering Equals.
		/// </summary>
		public static bool operator == (Condition a, Condition b)
		{
			return Object.Equals(a, b);
		}

		public static bool operator != (Condition a, Condition b)
		{
			return !Object.Equals(a, b);
		}

		/// <summary>
		/// Objects that are not Condition fall back to the reference equality of object.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Condition)
				return Equals((Condition)obj);
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Structural comparison. Two empty nodes are equal. Otherwise the left sides must be of
		/// the same kind (both null, both Condition or both ConditionExpression) and equal
		/// recursively, and then the right sides likewise. Sides are compared by position, so A
		/// joined with B differs from B joined with A.
		/// </summary>
		public bool Equals(Condition condition)
		{
			if(condition == null) return false;
			if(leftSide == null && condition.leftSide == null && rightSide == null && condition.rightSide == null)
				return true;

			bool retVal = false;

			if(leftSide == null)
			{
				retVal = condition.leftSide == null;
			}
			else if(leftSide is Condition)
			{
				// When the kinds differ, retVal stays false and the right sides are not examined.
				if (condition.leftSide is Condition)
					retVal = (leftSide as Condition).Equals((condition.leftSide as Condition));
			}
			else if(leftSide is ConditionExpression)
			{
				if(condition.leftSide is ConditionExpression)
					retVal = leftSide.Equals((condition.leftSide as ConditionExpression));
			}

			if(retVal)
			{
				if(rightSide == null)
				{
					retVal = condition.rightSide == null;
				}
				else if(rightSide is Condition)
				{
					retVal = false;
					if(condition.rightSide is Condition)
						retVal = (rightSide as Condition).Equals(condition.rightSide as Condition);
				}
				else if(rightSide is ConditionExpression)
				{
					retVal = false;
					if(condition.rightSide is ConditionExpression)
						retVal = rightSide.Equals((condition.rightSide as ConditionExpression));
				}
			}
			return retVal;
		}
		#endregion

		#region Cloning
		/// <summary>
		/// MemberwiseClone copies the operator and shares the Agregators array. Sides that
		/// implement ICloneable are cloned recursively, but a side referring to this node itself is
		/// not, which stops endless cloning of a LiteralCondition; LiteralCondition overrides Clone
		/// for that case.
		/// </summary>
		public virtual Condition Clone()
		{
			Condition clone = MemberwiseClone() as Condition;

			if(leftSide is ICloneable && leftSide != this)
				clone.leftSide = (leftSide as ICloneable).Clone();
			if(rightSide is ICloneable && rightSide != this)
				clone.rightSide = (rightSide as ICloneable).Clone();

			return clone;
		}

		/// <summary>
		/// ICloneable entry point returning the same deep copy as the typed Clone.
		/// </summary>
		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion

	}
}
