namespace TELVINIA.Utils.Events
{
	/// <summary>
	/// Interface vyjadřující aplikační událost
	/// </summary>
	public interface IAppEvent
	{
		/// <summary>
		/// The indexer gives the event named parameters beyond Sender, both readable and writable.
		/// </summary>
		object Sender { get; }

		object this[string paramName] {get;set;}
	}
}
