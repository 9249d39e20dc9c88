/*
 * Carries a failure raised while a script command ran. It keeps the CommandInfo being run and the
 * element's source XML beside the original exception.
 */
using System;

namespace TELVINIA.XmlScriptEngine
{
    public class CommandException : Exception
    {
        private CommandInfo _ci = null;
        private string _srcLine = null;

        /// <summary>
        /// The message given to the base is null, so the cause is read from InnerException.
        /// Engine.ProcessCommand passes that cause already unwrapped from any
        /// TargetInvocationException.
        /// </summary>
        public CommandException(CommandInfo commandInfo,
                                string srcLineText,
                                Exception innerException)
            :
            base(null, innerException)
        {
            _ci = commandInfo;
            _srcLine = srcLineText;
        }

        protected CommandException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }



        public CommandInfo CommandInfo
        {
            get
            {
                return _ci;
            }
        }

        public string SrcLineText
        {
            get
            {
                return _srcLine;
            }
        }
    }
}
