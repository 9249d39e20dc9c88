/*
 * Describes a help-desk ticket entity. Each related object is referenced by an IC and U pair, and
 * a read-only property returns that object; the related objects are device, product, product
 * version, topic, importance, contract, device version, user and organization. All of these
 * references except the organization also keep a settable copy of a display value, such as a name
 * or number, next to the pair. Customer and recipient names and addresses are plain text fields on
 * the ticket itself. The ticket also carries sync-progress fields and a per-user access check.
 */
using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskTicket : IQIEntity
    {
        DateTime LastISUpdate { get; set; }

        /// <summary>
        /// The copied name and number strings are separate settable values, so nothing in this
        /// interface keeps them in step with what DeviceInstance returns.
        /// </summary>
        long DeviceIC { get; set; }
        int DeviceU { get; set; }
        string DeviceName { get; set; }
        string SerialNumber { get; set; }
        string ReferenceNumber { get; set; }
        string BatchNumber { get; set; }
        IQIHelpDeskDevice DeviceInstance { get; }

        long ProductIC { get; set; }
        int ProductU { get; set; }
        string ProductName { get; set; }
        IQIHelpDeskProduct ProductInstance { get; }

        long ProductVersionIC { get; set; }
        int ProductVersionU { get; set; }
        string Version { get; set; }
        IQIHelpDeskProductVersion ProductVersionInstance { get; }

        long TopicIC { get; set; }
        int TopicU { get; set; }
        string TopicName { get; set; }
        IQIHelpDeskTopic Topic { get; }

        long ImportanceIC { get; set; }
        int ImportanceU { get; set; }
        string ImportanceName { get; set; }
        IQIHelpDeskImportance ImportanceInstance { get; }

        long ContractIC { get; set; }
        int ContractU { get; set; }
        string ContractNumber { get; set; }
        IQIHelpDeskContract Contract { get; }

        long DeviceVersionIC { get; set; }
        int DeviceVersionU { get; set; }
        string DeviceVersion { get; set; }
        IQIHelpDeskDeviceVersion DeviceVersionInstance { get; }

        /// <summary>
        /// The login reference pairs with UserName and exposes the related user as IQIUser, which
        /// is not the IUser type that IsAccessible takes.
        /// </summary>
        long LoginIC { get; set; }
        int LoginU { get; set; }
        string UserName { get; set; }
        IQIUser User { get; }

        /// <summary>
        /// Organization is the only reference here without a copied display string; the customer
        /// name and address fields below are held separately from it.
        /// </summary>
        long OrganizationIC { get; set; }
        int OrganizationU { get; set; }
        IQIOrganization OrganizationInstance { get; }

        string CustomerName { get; set; }
        string CustomerStreet { get; set; }
        string CustomerCity { get; set; }
        string CustomerZIPCode { get; set; }
        string CustomerCountry { get; set; }
        string CustomerRegNumber { get; set; }
        string CustomerVATNumber { get; set; }

        /// <summary>
        /// Recipient has an IC and U pair but, unlike the other references, no instance property;
        /// its name and address exist only as the text fields that follow.
        /// </summary>
        long RecipientIC { get; set; }
        int RecipientU { get; set; }
        string RecipientName { get; set; }
        string RecipientStreet { get; set; }
        string RecipientCity { get; set; }
        string RecipientZIPCode { get; set; }
        string RecipientCountry { get; set; }

        bool IsPublic { get; set; }
        string Subject { get; set; }
        int TicketType { get; set; }
        string CustomTicketNumber { get; set; }
        /// <summary>
        /// All ticket dates are non-nullable DateTime, so a date that has not been set must be
        /// shown by some DateTime value rather than by null.
        /// </summary>
        DateTime RequiredSolutionDate { get; set; }
        DateTime RegistrationDate { get; set; }
        DateTime CreateDate { get; set; }
        DateTime ConfirmedSolutionDate { get; set; }
        DateTime ReactionDate { get; set; }
        DateTime ConfirmationDate { get; set; }

        string ContactName { get; set; }
        string ContactEmail { get; set; }
        string ContactPhone { get; set; }
        /// <summary>
        /// Extra To and CC addresses are single strings, so several addresses must all fit into one
        /// value.
        /// </summary>
        string OtherContactEmailsTo { get; set; }
        string OtherContactEmailsCC { get; set; }

        string TicketNumber { get; set; }
        int SolutionRating { get; set; }

        DateTime LastChangeDate { get; set; }
        string LastChangeUserName { get; set; }
        int TicketStatus { get; set; }
        string Keywords { get; set; }
        string XMLTicketData { get; set; }

        /// <summary>
        /// These process and sync fields match those on IQIHelpDeskTicketDesc and
        /// IQIHelpDeskAttachment; only the attachment also counts bytes sent.
        /// </summary>
        int ProcessStatus { get; set; }
        string ErrorMessage { get; set; }
        DateTime SyncStartDate { get; set; }
        DateTime SyncEndDate { get; set; }
        DateTime SyncLastCallDate { get; set; }
        int SyncRetryCount { get; set; }

        /// <summary>
        /// Unlike IHelpDeskSecurity.IsTicketAccessible, this check is asked of the ticket itself
        /// for a given user.
        /// </summary>
        bool IsAccessible(IUser user);
    }
}
