/*
 * Declares an empty, stateless class with only a default constructor.
 */
using System.Web;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
  public class PrintTicketList
  {
    public PrintTicketList()
    {
    }
  }
}
