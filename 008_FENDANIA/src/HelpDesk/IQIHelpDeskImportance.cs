/*
 * Describes an importance entry with a name, a ticket type number and an order number.
 */
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskImportance : IEntity, IQIObjectBase, IQIObject
    {
        string ImportanceName { get; set; }
        int TicketType { get; set; }
        int Order { get; set; }
    }
}
