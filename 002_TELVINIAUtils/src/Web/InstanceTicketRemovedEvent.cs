/*
 * Carries the sender and the removed ticket as a read-only event. The string indexer returns the
 * ticket only for the exact, case-sensitive name "Ticket", returns null for any other name, and
 * ignores assignments.
 */
using System;
using TELVINIA.Utils.Events;

namespace TELVINIA.Utils.Web
{
  public class InstanceTicketRemovedEvent : IInstanceTicketRemovedEvent, IAppEvent
  {
    private object _sender;
    private IInstanceTicket _ticket;

    public InstanceTicketRemovedEvent(object sender, IInstanceTicket ticket)
    {
      _sender = sender;
      _ticket = ticket;
    }

    public object this[string paramName]
    {
      get
      {
        if ("Ticket".Equals(paramName))
          return this.Ticket;
        return null;
      }
      set
      {
        return;
      }
    }
    public object Sender
    {
      get
      {
        return _sender;
      }
    }

    public IInstanceTicket Ticket
    {
      get
      {
        return _ticket;
      }
    }
  }
}
