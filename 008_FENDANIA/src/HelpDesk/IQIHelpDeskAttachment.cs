/*
 * Describes a help-desk attachment that is both an entity and an attachment. It is linked to a
 * ticket description by an IC and U pair. It also carries sync-progress fields (status, error,
 * dates, retries, bytes sent) and two flags.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskAttachment : IQIEntity, IAttachment
    {
        long TicketDescIC { get; set; }
        int TicketDescU { get; set; }

        int ProcessStatus { get; set; }
        string ErrorMessage { get; set; }
        DateTime SyncStartDate { get; set; }
        DateTime SyncEndDate { get; set; }
        DateTime SyncLastCallDate { get; set; }
        int SyncRetryCount { get; set; }
        int SyncBytesSent { get; set; }

        bool NoData { get; set; }
        bool FromPortal { get; set; }
    }
}
