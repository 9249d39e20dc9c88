/*
 * Links a ticket description to an attachment through two IC and U pairs.
 */
namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskAttachmentRelations
    {
        long TicketDescIC { get; set; }
        int TicketDescU { get; set; }
        long AttachmentIC { get; set; }
        int AttachmentU { get; set; }
    }
}
