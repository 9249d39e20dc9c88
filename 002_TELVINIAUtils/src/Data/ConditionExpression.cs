/*
 * A single comparison leaf holding a column, a value and a comparison operator, rendered to text
 * by the static CreateCondition overloads. Rendering prefixes the column with a table alias, and
 * the expression's own TableAlias wins over the one passed in. The value is then formatted by
 * kind: LiteralValue text goes in verbatim, In lists are joined with commas, strings follow a
 * bracket escape rule, and other values go through SqlHelper.MakeSQLValue. Operator text comes
 * from a sign table indexed by the operator's numeric value.
 */
using System;
using System.Collections;

using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Data
{
	/// <summary>
	/// Represents an simple Attribute - Value - Condition Expression
	/// </summary>
	public class ConditionExpression: ICloneable
	{
		protected SelectColumn _column;
		protected object _value;
		protected ComparsionOperator _comparsionOperator;
		/// <summary>
		/// When set, it overrides the alias passed to ToString(tableAlias) or to CreateCondition.
		/// </summary>
		protected string _tableAlias = null;
		/// <summary>
		/// Replaces the default _signs through the protected Signs setter; null means the defaults
		/// are used.
		/// </summary>
		protected string[] _customSigns = null;

		/// <summary>
		/// For derived types only; all fields stay unset.
		/// </summary>
		protected ConditionExpression()
		{}

		public ConditionExpression(string attributeName, object value, ComparsionOperator comparsionOperator)
		{
			init(new SelectColumn(attributeName), value, comparsionOperator);
		}

		public ConditionExpression(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			init(column, value, comparsionOperator);
		}

		/// <summary>
		/// For In, value must be non-null and either an array or an IList; other operators accept
		/// any value, including null.
		/// </summary>
		protected virtual void init(SelectColumn column, object value, ComparsionOperator comparsionOperator)
		{
			if(comparsionOperator == ComparsionOperator.In && !value.GetType().IsArray && !(value is IList))
				throw new ArgumentException("Value of type object[] must be used to comply \"IN\"", "value, sign");
			_column = column;
			_value = value;
			_comparsionOperator = comparsionOperator;
		}

		protected virtual string[] Signs
		{
			get { return _customSigns != null ? _customSigns : _signs; }
			set { _customSigns = value; }
		}

		public SelectColumn Column
		{
			get { return _column; }
		}

		public object Value
		{
			get { return _value; }
		}

		public ComparsionOperator ComparsionOperator
		{
			get { return _comparsionOperator; }
		}

		public string TableAlias
		{
			get {return _tableAlias;}
			set {_tableAlias = value;}
		}

		public override string ToString()
		{
			// Renders with the expression's own alias and the current Signs.
			return CreateCondition(Signs, this, _tableAlias);
		}

		public virtual string ToString(string tableAlias)
		{
			return CreateCondition(Signs, this, tableAlias);
		}

		#region CreateCondition
		/// <summary>
		/// The public static overloads always use the default _signs, even for an expression that
		/// has custom signs.
		/// </summary>
		public static string CreateCondition(ConditionExpression expression)
		{
			return CreateCondition(expression, null);
		}

		public static string CreateCondition(ConditionExpression expression, string tableAlias)
		{
			return CreateCondition(_signs, expression, tableAlias);
		}

		protected static string CreateCondition(string[] signs, ConditionExpression expression, string tableAlias)
		{
			//If there is TableAlias in ConditionExpression then the expression has priority
			string colName = expression.Column.GetNameWithPrefix(expression.TableAlias ?? tableAlias);

			return CreateCondition(colName, signs, expression);
		}

		protected static string CreateCondition(string colName, string[] signs, ConditionExpression expression)
		{
			string s;
			// LiteralValue text is inserted without any quoting; for other values s is set only
			// when the value is a string.
			bool isLiteralValue = expression.Value is LiteralValue;
			if(isLiteralValue)
				s = (expression.Value as LiteralValue).Value;
			else
				s = expression.Value as string;

			// Taken from the raw value, so an Equals or Unequal against null becomes a null test
			// below.
			bool isNull = expression.Value == null;

			if(expression.ComparsionOperator == ComparsionOperator.In)
			{
				// Values that are neither a string nor a LiteralValue are enumerated, each item
				// formatted by MakeSQLValue and joined with commas, giving "col in (x,y)".
				if(!isLiteralValue && s == null)
				{
					IEnumerable a = expression.Value as IEnumerable;
					System.Collections.Generic.List<string> vals = new System.Collections.Generic.List<string>();
					foreach(object item in a)
					{
						vals.Add(SqlHelper.MakeSQLValue(item));
					}
					s = string.Join(",", vals.ToArray());
				}

				return string.Format("{0} {1} ({2})", colName, signs[(int)expression.ComparsionOperator], RemoveSharpChar(s));
			}
			// Null tests ignore the value entirely.
			if(expression.ComparsionOperator == ComparsionOperator.IsNull || expression.ComparsionOperator == ComparsionOperator.IsNotNull)
			{
				return string.Format("{0} {1}", colName, signs[(int)expression.ComparsionOperator]);
			}
			if(!isLiteralValue)
			{
				if(s != null)
				{
					// A value wrapped in single brackets is inserted raw without quoting, for
					// example "[a]" becomes a. Double brackets strip two characters from each end
					// and then quote, so "[[a]]" becomes MakeSQLValue("a").
					if(s.StartsWith("[") && s.EndsWith("]"))
					{
						if(s.StartsWith("[[") && s.EndsWith("]]"))
						{
							s = s.Substring(2, s.Length - 4);
							s = SqlHelper.MakeSQLValue(s);
						}
						else
						{
							s = s.Substring(1, s.Length - 2);
						}
					}
					else
					{
						s = SqlHelper.MakeSQLValue(s);
					}
				}
				else
					s = SqlHelper.MakeSQLValue(expression.Value);
			}

			string val = RemoveSharpChar(s);

			if(isNull)
			{
				if(expression.ComparsionOperator == ComparsionOperator.Equals)
				{
					return string.Format("{0} {1}", colName, signs[(int)ComparsionOperator.IsNull]);
				}
				else if(expression.ComparsionOperator == ComparsionOperator.Unequal)
				{
					return string.Format("{0} {1}", colName, signs[(int)ComparsionOperator.IsNotNull]);
				}
			}
			return string.Format("{0} {1} {2}", colName, signs[(int)expression.ComparsionOperator], val);
		}

		/// <summary>
		/// Returns the value unchanged; every rendered value still passes through here.
		/// </summary>
		protected static string RemoveSharpChar(string value)
		{
			return value;
		}

		#endregion

		#region Equals
		public override bool Equals(object obj)
		{
			if (obj is ConditionExpression)
				return Equals((ConditionExpression)obj);
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Matches on an ordinal column-name comparison and an equal operator, then on the values.
		/// Two nulls are equal. A list value needs a list of the same count with items equal
		/// position by position, so new object[]{1,2} equals a List of 1 and 2. Anything else uses
		/// object.Equals.
		/// </summary>
		public bool Equals(ConditionExpression expression)
		{
			if (expression == null)
				return false;

			if (string.Equals(Column.ColumnName, expression.Column.ColumnName) && ComparsionOperator == expression.ComparsionOperator)
			{
				if (Value == null && expression.Value == null)
					return true;

				
				if(Value is IList)
				{
					IList val = Value as IList;
					IList compVal; 
					compVal = expression.Value as IList;
						if(compVal == null)
							return false;
					if(val.Count != compVal.Count)
							return false;
					for(int i = 0; i < val.Count; i ++)
					{
						if(!object.Equals(val[i], compVal[i]))
							return false;
					}
					return true;
				}
				else if (object.Equals(Value, expression.Value))
					return true;
			}
			return false;
		}
		#endregion

		#region Cloning
		/// <summary>
		/// Only the column is cloned; the value, including any list, stays shared with the
		/// original.
		/// </summary>
		public virtual ConditionExpression Clone()
		{
			ConditionExpression res = MemberwiseClone() as ConditionExpression;

			res._column = _column.Clone();

			return res;
		}

		object ICloneable.Clone()
		{
			return Clone();
		}
		#endregion

		/// <summary>
		/// The entry at each operator's numeric value is its text; null comparisons borrow the
		/// IsNull and IsNotNull entries.
		/// </summary>
		protected static string[] _signs = {"==", ">", ">=", "<", "<=", "!=", "in", "like", "== null", "!= null", "!like"};
	}
}
