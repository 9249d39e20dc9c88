using System;
using System.Web.UI;

namespace TELVINIA.Web.Controls
{
    /// <summary>
    /// Event data for DynamicControlEventHandler: the dynamically created control the event is about.
    /// </summary>
    [Serializable]
    public class DynamicControlEventArgs : EventArgs
    {
        private Control _control;

        public DynamicControlEventArgs(Control control)
        {
            _control = control;
        }

        public Control Control
        {
            get { return _control; }
        }
    }
}
