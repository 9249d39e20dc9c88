namespace TELVINIA.Utils.Events
{
	/// <summary>
	/// Metoda klasifikující asynchronní požadavek na provedení operace.
	/// </summary>
  /// 
  // Zmiňovaný stav se týká Async operací a NE Async požadavků
	public interface IAsyncOpStatusChangeRequest : IAppEvent
	{
		/// <summary>
		/// WaitFor tells whether the requester waits for the operation to reach the requested
		/// status.
		/// </summary>
		AsyncOpStatus RequestedStatus {get;}
    bool WaitFor {get;}
	}
}
