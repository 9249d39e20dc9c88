/*
 * Entity interfaces for product parameters, their values, and the link from a ticket to a
 * parameter and its chosen value. Each reference is held as a pair of long and int properties.
 */
using System.Web;
using TELVINIA.Utils;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	public interface  IQIProductParamValue : IQIEntity
    {
		long ProductParamIC { get; set; }
		int ProductParamU { get; set; }
        
		string ValueName { get; set; }
		
	}

	public interface IQIProductParam : IQIEntity
    {
		string Name { get; set; }
		int DataType { get; set; }
		
	}

	/// <summary>
	/// The link holds ticket, parameter and value references along with a free-text Value. It also
	/// has read-only properties for the parameter name, data type and value name.
	/// </summary>
	public  interface  IQIHelpDeskTicketProductParam : IEntity
    {
		long TicketIC { get; set; }
		int TicketU { get; set; }
        
		long ProductParamIC { get; set; }
		int ProductParamU { get; set; }
        
		long ValueIC { get; set; }
		int ValueU { get; set; }
        
		string Value { get; set; }
        
		string ProductParamName { get; }
		int ProductParamDataType { get; }
		string ProductParamValueName { get; }
	}
}
