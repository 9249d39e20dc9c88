/*
 * Exposes an IInstanceTicket through a get-only Ticket property.
 */
using TELVINIA.Utils.Web;

namespace TELVINIA.Utils.Events
{
  public interface IAppEventInstanceInfo
  {
    IInstanceTicket Ticket {get;}
  }
}
