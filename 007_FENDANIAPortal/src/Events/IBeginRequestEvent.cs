using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    /// <summary>
    /// A request of a page or service begins: its ticket and user services are ready.
    /// </summary>
    public interface IBeginRequestEvent : IAppEvent
    {
    }
}
