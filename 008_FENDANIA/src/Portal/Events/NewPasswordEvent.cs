/*
 * Describes a new-password notification: the constructor stores the sender and the user, which can
 * be read through typed properties or through the string-keyed indexer, and the indexer can also
 * replace either one.
 */
using TELVINIA.Utils.Events;

namespace FENDANIA.Portal.Events
{
    public class NewPasswordEvent : INewPasswordEvent
    {
        private object _sender;
        private IUser _user;

        public NewPasswordEvent(object sender, IUser user)
        {
            _sender = sender;
            _user = user;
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
                // Only the keys "Sender" and "User" are recognized; any other name, including
                // null, returns null.
                switch (paramName)
                {
                    case "Sender":
                        return _sender;
                    case "User":
                        return _user;
                    default:
                        return null;
                }
            }
            set
            {
                switch (paramName)
                {
                    case "Sender":
                        _sender = value;
                        break;
                    case "User":
                        // The as cast stores null when the value is not an IUser, so the User
                        // property then reads null; keys other than these two are ignored.
                        _user = value as IUser;
                        break;
                }
            }
        }

        #endregion

        #region INewPasswordEvent Members

        public IUser User
        {
            get
            {
                return _user;
            }
        }

        #endregion
    }
}
