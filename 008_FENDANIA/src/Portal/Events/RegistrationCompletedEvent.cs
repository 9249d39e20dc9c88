/*
 * Describes a completed registration by bundling the user, organization and person with the
 * sender; all four are fixed by the constructor and read through typed properties, and three of
 * them can also be read through a string-keyed indexer.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public class RegistrationCompletedEvent : IRegistrationCompletedEvent
    {
        private object _sender;
        private IUser _user;
        private IOrganization _organization;
        private IPerson _person;

        /// <summary>
        /// Null arguments are accepted and stored as given.
        /// </summary>
        public RegistrationCompletedEvent(object sender, IUser user, IOrganization organization, IPerson person)
        {
            _sender = sender;
            _user = user;
            _organization = organization;
            _person = person;
            if(user != null)
                this["Event.CorrelationID"] = user.InternalID;
        }

        #region IAppEvent Members

        public object Sender
        {
            get
            {
                return _sender;
            }
        }

        public object this[string paramName]
        {
            get
            {
                // Recognizes "User", "Organization" and "Person"; the sender is not reachable
                // here, so "Sender" and any other name, including null, return null.
                switch (paramName)
                {
                    case "User":
                        return _user;
                    case "Organization":
                        return _organization;
                    case "Person":
                        return _person;
                    default:
                        return null;
                }
            }
            // Assignments are discarded, so neither the constructor's write nor a caller's write
            // changes the event.
            set
            {
            }
        }

        #endregion

        #region IRegistrationCompletedEvent Members

        public IUser User
        {
            get
            {
                return _user;
            }
        }

        public IOrganization Organization
        {
            get
            {
                return _organization;
            }
        }

        public IPerson Person
        {
            get
            {
                return _person;
            }
        }

        #endregion
    }
}
