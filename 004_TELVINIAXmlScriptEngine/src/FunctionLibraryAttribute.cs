/*
 * Marks a class as a library of script functions under a prefix, such as "file" and "web".
 */
using System;

namespace TELVINIA.XmlScriptEngine
{
    public class FunctionLibraryAttribute:Attribute
    {
        private string _prefix;

        public FunctionLibraryAttribute()
        { }

        public FunctionLibraryAttribute(string prefix)
        {
            _prefix = prefix;
        }

        public string Prefix
        {
            get
            {
                return _prefix;
            }
            set
            {
                _prefix = value;
            }
        }
    }
}
