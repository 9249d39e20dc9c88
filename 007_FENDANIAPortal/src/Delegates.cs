using TELVINIA.Utils.Configuration;
using FENDANIA.Portal.Entities;

namespace FENDANIA.Portal
{
	#region "Delegates"

	/// <summary>
	///	Represents the method that will handle the unknown template field value event.
	/// </summary>
	public delegate void UnknownTemplateFieldValueDelegate(UnknownPropertyEventArgs args);

	/// <summary>
	///	Represents the method that will handle the token processed event.
	/// </summary>
	public delegate void TokenProcessedDelegate(TokenInfo tokenInfo, ref System.Web.UI.Control result);

	/// <summary>
	///	Represents the method that will handle the application shutdown event.
	/// </summary>
	public delegate void ShutDownEventHandler(bool immediate);

	/// <summary>
	///	Represents the method that will handle the portal status changing events.
	/// </summary>
	public delegate void PortalStatusChangeEventHandler(PortalStatus originalStatus, PortalStatus newStatus);
	#endregion "Delegates"
}
