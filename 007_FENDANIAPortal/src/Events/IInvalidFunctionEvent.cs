using System.Web.UI;

using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
	/// <summary>
	///	Occurs whenever an invalid function should be loaded.
	/// </summary>
	public interface IInvalidFunctionEvent : IAppEvent, ICancellableEvent
	{
		#region Public Members

		/// <summary>
		/// Control and function involved; the event can be cancelled.
		/// </summary>
		Control Control { get; }

		IQIFunction Function { get; }

		#endregion Public Members
	}
}
