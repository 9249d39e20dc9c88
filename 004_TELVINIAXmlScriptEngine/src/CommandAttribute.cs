using System;

namespace TELVINIA.XmlScriptEngine
{
    /// <summary>
    /// Applied to a command executor class; several instances give one executor more than one
    /// script element name, each registered as an alias.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CommandAttribute: Attribute
    {
        private string _commandName;
        private bool _autoDiscoverProperties = false;

        public CommandAttribute()
        { }

        public CommandAttribute(string commandName)
        {
            CommandName = commandName;
        }

        public string CommandName
        {
            get
            {
                return _commandName;
            }
            set
            {
                _commandName = value;
            }
        }

        /// <summary>
        /// Stored only; nothing in the engine shown here reads this flag.
        /// </summary>
        public bool AutoDiscoverProperties
        {
            get
            {
                return _autoDiscoverProperties;
            }
            set
            {
                _autoDiscoverProperties = value;
            }
        }
    }
}
