using System;

using TELVINIA.Utils.Logging;

namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents an entry in the QILog.
	/// </summary>
	public interface IQILogItem : ILogItem, IEntity
	{
		#region Public Members

		/// <summary>
		/// Processing state of the entry after it was logged.
		/// </summary>
		int ProcessStatus { get; }

		DateTime SentDate { get; }

		string ErrorMessage { get; }

		#endregion Public Members
	}
}
