/*
 * Wraps text that ConditionExpression inserts verbatim, without MakeSQLValue quoting.
 */
namespace TELVINIA.Utils.Data
{
	public class LiteralValue
	{
		private string _value;

		public LiteralValue(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
		}
		public override string ToString()
		{
			return _value;
		}
	}
}
