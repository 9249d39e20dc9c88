namespace TELVINIA.Utils.Events
{
	/// <summary>
	/// Event that comes from applications or it they parts and threads, that
	/// want to be informed about the application status.
	/// </summary>
	public interface IApplicationStatusChangedEvent : IAppEvent
	{
		/// <summary>
		/// Carries the new ApplicationStatus value.
		/// </summary>
		ApplicationStatus Status {get;}
	}
}
