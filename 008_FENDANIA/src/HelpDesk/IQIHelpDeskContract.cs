/*
 * Describes a help-desk contract whose organization and recipient are each referenced by an IC and
 * U pair. It also holds a number, subject, signature date and foreign number.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskContract : IQIEntity
    {
        long OrganizationIC { get; set; }
        int OrganizationU { get; set; }

        long RecipientIC { get; set; }
        int RecipientU { get; set; }

        string ContractNumber { get; set; }
        string ContractSubject { get; set; }
        DateTime ContractSignatureDate { get; set; }
        string ForeignContractNumber { get; set; }
    }
}
