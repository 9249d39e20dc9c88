using System;

namespace TELVINIA.Utils.Data
{
	/// <summary>
	/// Arguments of the DataChanged event: whether one object was added, changed or removed, or all
	/// objects were removed.
	/// </summary>
	public class DataChangeEventArgs : EventArgs
	{
		private DataChangeAction _action;

		public DataChangeEventArgs(DataChangeAction action)
		{
			_action = action;
		}

		public DataChangeAction Action { get { return _action; } }
	}
}
