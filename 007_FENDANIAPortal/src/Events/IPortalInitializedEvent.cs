using System.Xml;

using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
	/// <summary>
	///	Occurs whenever QI.Portal is being initialized - after the configuration document is being loaded.
	/// </summary>
	public interface IPortalInitializedEvent : IAppEvent
	{
		/// <summary>
		/// The configuration document that was just loaded.
		/// </summary>
		XmlDocument ConfigDocument { get; }		
	}
}
