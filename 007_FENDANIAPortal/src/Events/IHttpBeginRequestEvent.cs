using System.Web;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
	/// <summary>
	///	Occurs whenever HttpApplication.BeginRequest application event occurs.
	/// </summary>
	public interface IHttpBeginRequestEvent : IAppEvent
	{
		/// <summary>
		/// Setting Handled tells later handlers the request was already dealt with.
		/// </summary>
		HttpContext Context { get; }

		bool Handled { get; set; }		
	}
}
