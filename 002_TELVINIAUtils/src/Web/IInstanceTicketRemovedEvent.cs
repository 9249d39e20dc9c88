/*
 * An application event that carries the ticket that was removed.
 */
using TELVINIA.Utils.Events;

namespace TELVINIA.Utils.Web {
  public interface IInstanceTicketRemovedEvent : IAppEvent {
    IInstanceTicket Ticket { get; }
  }
}
