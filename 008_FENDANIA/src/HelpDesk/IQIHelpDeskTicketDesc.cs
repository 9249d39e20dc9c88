/*
 * Describes one description record of a ticket. It points to its ticket and its author login by IC
 * and U pairs. It holds the author name, date, direction, first-entry and system-created flags,
 * plain and HTML text, XML data and sync-progress fields.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskTicketDesc : IQIEntity
    {
        long TicketIC { get; set; }
        int TicketU { get; set; }

        long LoginIC { get; set; }
        int LoginU { get; set; }
        string UserName { get; set; }
        DateTime Date { get; set; }
        int Direction { get; set; }
        bool IsFirst { get; set; }
        string Description { get; set; }
        string DescriptionHTML { get; set; }
        string XMLTicketDescData { get; set; }

        int ProcessStatus { get; set; }
        string ErrorMessage { get; set; }
        DateTime SyncStartDate { get; set; }
        DateTime SyncEndDate { get; set; }
        DateTime SyncLastCallDate { get; set; }
        int SyncRetryCount { get; set; }

        bool IsSystemCreated { get; set; }
    }
}
