/*
 * Names a script attribute that sets a command executor property. Several may sit on one property,
 * so CopyFileCommand.Source answers to both Src and Source.
 */
using System;

namespace TELVINIA.XmlScriptEngine
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    internal class CommandPropertyAttribute: Attribute
    {
        private string _propertyName;

        public CommandPropertyAttribute()
        { }

        public CommandPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }
            set
            {
                _propertyName = value;
            }
        }

    }
}
