/*
 * Declares settable long and int property pairs for a ticket description and an attachment.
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
