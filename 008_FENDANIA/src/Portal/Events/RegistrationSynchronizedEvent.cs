/*
 * An application event that carries two users, exposed as OrgUser and NewUser. The two shorter
 * constructors chain to the full one. One passes null for both the sender and the parameter
 * dictionary, the other only for the dictionary.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public class RegistrationSynchronizedEvent: AppEventBase, IRegistrationSynchronizedEvent {

        private IUser _orgUser;
        private IUser _newUser;

        public RegistrationSynchronizedEvent(IUser orgUser, IUser newUser): this(null, orgUser, newUser, null) {}

        public RegistrationSynchronizedEvent(object sender, IUser orgUser, IUser newUser): this(sender, orgUser, newUser, null) {}

        public RegistrationSynchronizedEvent(object sender, IUser orgUser, IUser newUser, IDictionary<string, object> @params)
        : base(sender, @params) {
            _orgUser = orgUser;
            _newUser = newUser;
        }

        public IUser OrgUser => _orgUser;

        public IUser NewUser => _newUser;

    }

}
