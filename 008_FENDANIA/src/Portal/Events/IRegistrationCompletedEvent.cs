/*
 * An event that bundles the user, organization and person records of one registration.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public interface IRegistrationCompletedEvent : IAppEvent
    {
        IUser User { get; }
        IOrganization Organization { get; }
        IPerson Person { get; }
    }
}
