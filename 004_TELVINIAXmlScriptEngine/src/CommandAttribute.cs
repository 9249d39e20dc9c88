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
        /// When set on any of the executor's CommandAttributes, CommandInfo maps every property of
        /// the executor by its own name instead of by its CommandProperty attributes.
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
