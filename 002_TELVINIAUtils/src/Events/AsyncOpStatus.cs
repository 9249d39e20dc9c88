namespace TELVINIA.Utils.Events
{
	/// <summary>
	/// Hodnoty klasifikující změnu stavu asynchronních operací
	/// </summary>
	public enum AsyncOpStatus
	{
		/// <summary>
		/// Numbering starts at 1, so default(AsyncOpStatus), which is 0, is not a defined member
		/// and can mark "not set".
		/// </summary>
		Start = 1,
		StartPaused = 2,
		Stop = 3,
		Pause = 4,
		Resume = 5,

		// Other names the callers use for the values above.
		Started = Start,
		Running = Start,
		Ended = Stop,
		Pausing = Stop,
		Paused = Pause,
		Resumed = Resume
	}
}
