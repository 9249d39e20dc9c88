/*
 * Holds raw condition text as a Condition node whose leftSide points to itself, so tree walks
 * treat it as a leaf. Rendering replaces alias placeholders in the text. Joining with a Condition
 * wraps this node in a new LiteralCondition, bypassing the base class's empty and
 * NonMatchingCondition shortcuts.
 */
using System;

namespace TELVINIA.Utils.Data
{
	public class LiteralCondition : Condition
	{
		private string _condition = null;

		public LiteralCondition() : base()
		{
			// The self-reference marks a pure literal, which Clone and IsEmpty test.
			leftSide = this;
		}

		public LiteralCondition(string condition) : base()
		{
			_condition = condition;
			leftSide = this;
		}

		public LiteralCondition(Condition leftSide, Condition rightSide, LogicalOperator logicalOperator)
			: base(leftSide, rightSide, logicalOperator)
		{
		}

		public override bool IsEmpty
		{
			get{ return (leftSide == null || leftSide == this) && rightSide == null && String.IsNullOrEmpty(_condition); }
		}
		
		public void Set(string condition)
		{
			_condition = condition;
		}
		
		protected override string toString(string tableAlias)
		{
			if (rightSide is Condition)
				return base.toString(tableAlias);
			else if (String.IsNullOrEmpty(_condition) && leftSide is Condition && leftSide != this)
				return (leftSide as Condition).ToString(tableAlias);
			else
				return (!String.IsNullOrEmpty(_condition) && !String.IsNullOrEmpty(tableAlias)) ? _condition.Replace("/*alias*/", tableAlias + ".").Replace("/*ALIAS*/", tableAlias + ".").Replace("/*TABLEORALIAS*/", tableAlias + ".") : _condition;
		}

		protected override Condition createCondition(Condition condition, LogicalOperator logicalOperator)
		{
			if(condition == null) return this;
			return new LiteralCondition(this, condition, logicalOperator);
		}
		#region Cloning
		/// <summary>
		/// A pure literal is rebuilt from its text so the clone points to itself.
		/// </summary>
		public override Condition Clone()
		{
			if(leftSide == this)
			{//well this is literal condition only
				return new LiteralCondition(_condition);
			}
			return base.Clone();
		}
		#endregion
	}
}
