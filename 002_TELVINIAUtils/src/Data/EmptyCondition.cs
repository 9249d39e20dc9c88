/*
 * A Condition with no sides, so IsEmpty is true.
 */
namespace TELVINIA.Utils.Data
{
	public class EmptyCondition : Condition
	{
		public EmptyCondition() : base()
		{
		}
	}
}
