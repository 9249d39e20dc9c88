/*
 * Declares permission checks on help-desk tickets: whether a ticket can be accessed, edited, given
 * a new description or closed. Each check has several overloads. Overloads without an IUser leave
 * the choice of user to the implementation. The out errorText variants return a message together
 * with the boolean answer.
 */
using TELVINIA.Utils;
using FENDANIA.Portal;
using FENDANIA.HelpDesk;

namespace FENDANIA.HelpDesk
{
    public interface IHelpDeskSecurity
    {
        bool IsTicketAccessible(IQIHelpDeskTicket ticket);
        bool IsTicketAccessible(IQIHelpDeskTicket ticket, IUser user);

        bool IsTicketEditable(IQIHelpDeskTicket ticket);
        bool IsTicketEditable(IQIHelpDeskTicket ticket, out string errorText);
        bool IsTicketEditable(IQIHelpDeskTicket ticket, IUser user, out string errorText);

        bool CanAddNewTicketDescription(IQIHelpDeskTicket ticket);
        bool CanAddNewTicketDescription(IQIHelpDeskTicket ticket, out string errorText);
        bool CanAddNewTicketDescription(IQIHelpDeskTicket ticket, IUser user, out string errorText);

        bool CanCloseTicket(IQIHelpDeskTicket ticket);
        bool CanCloseTicket(IQIHelpDeskTicket ticket, IUser user);
    }
}
