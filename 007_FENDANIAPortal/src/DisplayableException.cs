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

        /// <param name="code">what went wrong, for the code that shows it (e.g. "NewPwdLinkExpired")</param>
        /// <param name="message">the text for the user</param>
        public DisplayableException(string code, string message) : base(message)
        {
            Code = code;
        }

        /// <param name="log">the error is also written to the log (e.g. data a page should have posted)</param>
        public DisplayableException(string message, bool log) : base(message)
        {
            Log = log;
        }

        public string Code { get; }

        public bool Log { get; }
    }
}
