/*
 * Read-only description of one operation tied to a function and an event, with integer operation
 * and address types, an address, a text ID and a parameter string.
 */
namespace FENDANIA.Portal.Events
{
	public interface IFunctionEventOperation
	{
		#region Public Members

		string FunctionID { get; }

		string EventID { get; }

		int OperationType { get; }

		int AddressType { get; }

		string Address { get; }

		string TextID { get; }

		string Parameters { get; }

		#endregion Public Members
	}
}
