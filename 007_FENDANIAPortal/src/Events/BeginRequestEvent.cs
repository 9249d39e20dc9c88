/*
 * Event that carries only its sender, passed on to AppEventBase.
 */
using System.Web;
using TELVINIA.Utils.Events;


namespace FENDANIA.Portal.Events
{
    public class BeginRequestEvent : AppEventBase, IBeginRequestEvent
    {
        public BeginRequestEvent(object sender) : base(sender)
        {
        }
    }
}
