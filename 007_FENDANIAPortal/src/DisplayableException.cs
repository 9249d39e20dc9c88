using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// An error whose message is meant for the user (e.g. a wrong filter in a template) and is shown on the page.
    /// </summary>
    public class DisplayableException : Exception
    {
        public DisplayableException(string message) : base(message)
        {
        }

        public DisplayableException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
