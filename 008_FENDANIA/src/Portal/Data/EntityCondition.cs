/*
 * Represents a boolean filter as a tree in which each node holds a left side, an optional right
 * side and a logical operator, and each side is either a nested condition or a single expression.
 * The And, Or, AndNot, OrNot and Not methods never change the receiver. They go through the
 * createCondition overloads, which return the receiver when the argument is null, return the
 * argument when the receiver is empty, and otherwise build a new node with the receiver on the
 * left. Rendering walks the tree recursively and hands the entity factory and table alias down to
 * every side, and empty sides drop out of the text.
 */
using System;

using TELVINIA.Utils.Data;

namespace FENDANIA.Portal.Data
{
	public class EntityCondition : Condition
	{
		/// <summary>
		/// An empty condition has both sides null. Combining it with another operand yields that
		/// operand, and rendering it returns null.
		/// </summary>
		public EntityCondition()
		{
			this.leftSide = null;
			this.rightSide = null;			
		}

		/// <summary>
		/// Builds one comparison through CreateExpression and stores it through the base
		/// constructor.
		/// </summary>
		public EntityCondition(string attributeName, object value, ComparsionOperator comparsionOperator)
			: base(CreateExpression(attributeName, value, comparsionOperator))
		{			
		}

		/// <summary>
		/// Makes a single-expression node. The logical operator field is not set here.
		/// </summary>
		public EntityCondition(ConditionExpression leftSide)
		{
			this.leftSide = leftSide;
			this.rightSide = null;
		}

		public EntityCondition(ConditionExpression leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{			
		}

		public EntityCondition(Condition leftSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public EntityCondition(ConditionExpression leftSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public EntityCondition(Condition leftSide, ConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		/// <summary>
		/// Merges two entity conditions without nesting an empty operand. If leftSide has no left
		/// side, this node takes a copy of rightSide's three fields, and likewise the other way
		/// round. For example, combining new EntityCondition() with a condition on "Name" gives a
		/// node equal to the "Name" condition rather than a two-level tree. Emptiness is judged
		/// only by the operand's leftSide.
		/// </summary>
		public EntityCondition(EntityCondition leftSide, EntityCondition rightSide, LogicalOperator logicalOperator)			
		{
			if (leftSide.leftSide == null)
				doSet(rightSide);
			else if (rightSide.leftSide == null)
				doSet(leftSide);
			else
				this.Set(leftSide, rightSide, logicalOperator);			
		}

		public EntityCondition(EntityConditionExpression leftSide, EntityCondition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public EntityCondition(EntityCondition leftSide, EntityConditionExpression rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public void Set(EntityConditionExpression leftSide)
		{
			doSet(leftSide);
		}

		public void Set(EntityConditionExpression leftSide, EntityConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		public void Set(EntityCondition leftSide, EntityCondition rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		public void Set(EntityConditionExpression leftSide, EntityCondition rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}

		public void Set(EntityCondition leftSide, EntityConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			doSet(leftSide, rightSide, logicalOperator);
		}


		/// <summary>
		/// Turns this node into a single-expression leaf. The right side is cleared and the logical
		/// operator is kept.
		/// </summary>
		protected void doSet(EntityConditionExpression leftSide)
		{
			this.leftSide = leftSide;
			this.rightSide = null;
		}

		/// <summary>
		/// Copies another node's root fields into this one. The child objects are assigned, not
		/// cloned, so both trees share them.
		/// </summary>
		protected void doSet(EntityCondition leftSide)
		{
			this.leftSide = leftSide.leftSide;
			this.rightSide = leftSide.rightSide;
			this.logicalOperator = leftSide.logicalOperator;
		}

		/// <summary>
		/// The four binary doSet overloads differ only in their parameter types, so each Set and
		/// constructor signature binds to a matching one and subclasses can override them
		/// separately.
		/// </summary>
		protected virtual void doSet(EntityConditionExpression leftSide, EntityConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		protected virtual void doSet(EntityCondition leftSide, EntityCondition rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		protected virtual void doSet(EntityConditionExpression leftSide, EntityCondition rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}

		protected virtual void doSet(EntityCondition leftSide, EntityConditionExpression rightSide, LogicalOperator logicalOperator)
		{
			this.leftSide = leftSide;
			this.rightSide = rightSide;
			this.logicalOperator = logicalOperator;
		}


		/// <summary>
		/// Each combinator binds at compile time to the EntityCondition- or
		/// EntityConditionExpression-typed createCondition overload, not to the Condition-typed
		/// overrides.
		/// </summary>
		public EntityCondition And(EntityCondition condition)
		{
			return createCondition(condition, LogicalOperator.And);
		}

		public EntityCondition And(EntityConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.And);
		}

		public EntityCondition AndNot(EntityCondition condition)
		{
			return createCondition(condition, LogicalOperator.AndNot);
		}

		public EntityCondition AndNot(EntityConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.AndNot);
		}

		public EntityCondition Or(EntityCondition condition)
		{
			return createCondition(condition, LogicalOperator.Or);
		}

		public EntityCondition Or(EntityConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.Or);
		}

		public EntityCondition OrNot(EntityCondition condition)
		{
			return createCondition(condition, LogicalOperator.OrNot);
		}

		public EntityCondition OrNot(EntityConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.OrNot);
		}

		public EntityCondition Not(EntityCondition condition)
		{
			return createCondition(condition, LogicalOperator.Not);
		}

		public EntityCondition Not(EntityConditionExpression conditionExpression)
		{
			return createCondition(conditionExpression, LogicalOperator.Not);
		}


		/// <summary>
		/// Overrides the base hook used when the argument is typed only as Condition. A null
		/// argument returns this. A NonMatchingCondition as the argument or on either side absorbs
		/// the whole result, so the combination yields a fresh NonMatchingCondition whatever the
		/// operator. An empty receiver returns the argument object itself, not a copy.
		/// </summary>
		protected override Condition createCondition(Condition condition, LogicalOperator logicalOperator)
		{
			if (condition == null)
				return this;

			if (condition is NonMatchingCondition || (leftSide is NonMatchingCondition) || this.rightSide is NonMatchingCondition)
				return new NonMatchingCondition();

			if (leftSide == null && this.rightSide == null)
				return condition;

			return new EntityCondition(this, condition, logicalOperator);
		}

		/// <summary>
		/// Follows the same rules for a single expression, except that an empty receiver yields a
		/// new single-expression node wrapping the argument.
		/// </summary>
		protected override Condition createCondition(ConditionExpression conditionExpression, LogicalOperator logicalOperator)
		{						
			if (conditionExpression == null)
				return this;

			if (leftSide is NonMatchingCondition || this.rightSide is NonMatchingCondition)
				return new NonMatchingCondition();

			if (leftSide == null && this.rightSide == null)
				return new EntityCondition(conditionExpression);

			return new EntityCondition(this, conditionExpression, logicalOperator);
		}

		/// <summary>
		/// Applies only the null-argument and empty-receiver rules. For example, empty.And(c)
		/// returns c itself, and a.Or(b) returns a new node whose left side is a and whose right
		/// side is b.
		/// </summary>
		protected virtual EntityCondition createCondition(EntityCondition condition, LogicalOperator logicalOperator)
		{
			if (condition == null)
				return this;

			if (leftSide == null && this.rightSide == null)
				return condition;

			return new EntityCondition(this, condition, logicalOperator);
		}

		protected virtual EntityCondition createCondition(EntityConditionExpression conditionExpression, LogicalOperator logicalOperator)
		{			
			if (conditionExpression == null)
				return this;

			if (leftSide == null && this.rightSide == null)
				return new EntityCondition(conditionExpression);

			return new EntityCondition(this, conditionExpression, logicalOperator);
		}

		/// <summary>
		/// Renders with a null table alias.
		/// </summary>
		public string ToString(IEntityFactory entityFactory)
		{
			return ToString(
				entityFactory,
				null
			);
		}

		public virtual string ToString(IEntityFactory entityFactory, string tableAlias)
		{			
			return toString(entityFactory, tableAlias);
		}

		/// <summary>
		/// Ends the base class's alias-only rendering path here with a null entity factory.
		/// </summary>
		protected override string toString(string tableAlias)
		{
			return toString(null, tableAlias);
		}

		/// <summary>
		/// Renders each side by its runtime type so that entity-aware sides receive the factory.
		/// The EntityCondition check must stay ahead of the Condition check because EntityCondition
		/// derives from Condition.
		/// </summary>
		protected virtual string toString(IEntityFactory entityFactory, string tableAlias)
		{
			string leftSideString = "";
			string rightSideString = "";

			// An empty node renders as null, which a parent node treats as an empty side through
			// IsNullOrEmpty.
			if (leftSide == null && rightSide == null)
				return null;

			if (leftSide is EntityCondition)
				leftSideString = (leftSide as EntityCondition).ToString(entityFactory, tableAlias);
			else if (leftSide is EntityConditionExpression)
				leftSideString = (leftSide as EntityConditionExpression).ToString(entityFactory, tableAlias);
			else if (leftSide is ConditionExpression)
				leftSideString = (leftSide as ConditionExpression).ToString(tableAlias);
			else if (leftSide is Condition)
				leftSideString = (leftSide as Condition).ToString(tableAlias);

			if (rightSide is EntityCondition)
				rightSideString = (rightSide as EntityCondition).ToString(entityFactory, tableAlias);
			else if (rightSide is EntityConditionExpression)
				rightSideString = (rightSide as EntityConditionExpression).ToString(entityFactory, tableAlias);
			else if (rightSide is ConditionExpression)
				rightSideString = (rightSide as ConditionExpression).ToString(tableAlias);
			else if (rightSide is Condition)
				rightSideString = (rightSide as Condition).ToString(tableAlias);

			// A leaf renders as its left text, or as the Agregators text for Not followed by that
			// text in parentheses. A binary node with one empty side collapses to the other side.
			// Otherwise the sides are joined, so "A" and "B" with And give "(A " + Agregators[And]
			// + " B)". Agregators is indexed by the enum's integer value, so its order must follow
			// LogicalOperator.
			if (rightSide == null)
			{
				if (logicalOperator == LogicalOperator.Not && !String.IsNullOrEmpty(leftSideString))
					return String.Format("{1}({0})", leftSideString, Agregators[(int)logicalOperator]);
				else
					return leftSideString;
			}
			else if (String.IsNullOrEmpty(rightSideString))
			{
				return leftSideString;
			}
			else if (String.IsNullOrEmpty(leftSideString))
			{
				return rightSideString;
			}
			else
				return String.Format("({0} {1} {2})", leftSideString, Agregators[(int)logicalOperator], rightSideString);
		}

		#region override methods

		/// <summary>
		/// Object.Equals returns true for the same reference and false when only one operand is
		/// null; otherwise it calls the virtual Equals(object), so == compares structure rather
		/// than identity.
		/// </summary>
		public static bool operator ==(EntityCondition a, EntityCondition b)
		{
			return Object.Equals(a, b);
		}

		public static bool operator !=(EntityCondition a, EntityCondition b)
		{
			return !Object.Equals(a, b);
		}

		/// <summary>
		/// Routes entity conditions to the structural comparison below and anything else to the
		/// base comparison.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is EntityCondition)
				return this.Equals(obj as EntityCondition);
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Two empty nodes are equal. Otherwise both left sides must be EntityCondition, or both
		/// EntityConditionExpression, and must compare equal; a right side of either of those types
		/// must then match in the other node too. Left sides of any other type leave isEqual false.
		/// </summary>
		public bool Equals(EntityCondition condition)
		{
			if (condition == null)
				return false;

			if (this.leftSide == null && condition.leftSide == null && this.rightSide == null && condition.rightSide == null)
				return true;

			Boolean isEqual = false;
			if (this.leftSide is EntityCondition)
			{
				if (condition.leftSide is EntityCondition)
					isEqual = (this.leftSide as EntityCondition).Equals(condition.leftSide as EntityCondition);				
			}

			if (this.leftSide is EntityConditionExpression)
			{
				if (condition.leftSide is EntityConditionExpression)
					isEqual = this.leftSide.Equals(condition.leftSide as EntityConditionExpression);
			}
			
			if (isEqual && this.rightSide is EntityCondition)
			{
				isEqual = false;
				if (condition.rightSide is EntityCondition)
					isEqual = (this.rightSide as EntityCondition).Equals(condition.rightSide as EntityCondition);				
			}

			if (isEqual && this.rightSide is EntityConditionExpression)
			{
				isEqual = false;
				if (condition.rightSide is EntityConditionExpression)
					isEqual = this.rightSide.Equals(condition.rightSide as EntityConditionExpression);
			}

			return isEqual;
		}

		#endregion // override methods
	}
}
