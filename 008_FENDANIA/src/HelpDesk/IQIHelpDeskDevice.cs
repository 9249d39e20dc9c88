/*
 * Describes a help-desk device that references its organization, recipient, product and product
 * representative, each by an IC and U pair. It also carries a name and serial, reference and batch
 * numbers.
 */
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskDevice : IQIEntity
    {
        long OrganizationIC { get; set; }
        int OrganizationU { get; set; }

        long RecipientIC { get; set; }
        int RecipientU { get; set; }

        long ProductIC { get; set; }
        int ProductU { get; set; }

        string DeviceName { get; set; }
        string SerialNumber { get; set; }
        string ReferenceNumber { get; set; }
        string BatchNumber { get; set; }

        long ProductRepresentativeIC { get; set; }
        int ProductRepresentativeU { get; set; }
    }
}
