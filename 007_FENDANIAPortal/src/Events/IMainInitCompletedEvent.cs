using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    /// <summary>
    /// The main control of the page is initialized; the sender is that control (modules add their controls to it).
    /// </summary>
    public interface IMainInitCompletedEvent : IAppEvent
    {
    }
}
