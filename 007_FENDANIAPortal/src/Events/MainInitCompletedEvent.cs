/*
 * Event raised with only a sender, signalling completed main initialization.
 */
namespace FENDANIA.Portal.Events
{
    public class MainInitCompletedEvent : TELVINIA.Utils.Events.AppEventBase, IMainInitCompletedEvent
    {
        public MainInitCompletedEvent(object sender)
            : base(sender)
        { }
    }
}
