/*
 * Carries event data built from a sender and a function name; the name is fixed at construction.
 * The control, function and cancel flag start as null, null and false, and are plain read-write
 * slots that any holder of the event can fill in or read.
 */
using System.Web.UI;
using TELVINIA.Utils.Events;
using FENDANIA.Portal;

namespace FENDANIA.Portal.Events
{
    public class InvalidFunctionEvent : AppEventBase, IInvalidFunctionEvent
    {
        private string _functionName;
        private System.Web.UI.Control _control;
        private IQIFunction _function;
        private bool _cancel;

        /// <summary>
        /// Passes the sender to the base class and stores functionName as given, even if it is
        /// null.
        /// </summary>
        public InvalidFunctionEvent(object sender, string functionName) : base(sender)
        {
            _functionName = functionName;
        }

        public string FunctionName
        {
            get
            {
                return _functionName;
            }
        }

        public System.Web.UI.Control Control
        {
            get
            {
                return _control;
            }
            set
            {
                _control = value;
            }
        }

        public IQIFunction Function
        {
            get
            {
                return _function;
            }
            set
            {
                _function = value;
            }
        }

        /// <summary>
        /// Defaults to false; nothing in this class acts on it.
        /// </summary>
        public bool Cancel
        {
            get
            {
                return _cancel;
            }
            set
            {
                _cancel = value;
            }
        }
    }
}
