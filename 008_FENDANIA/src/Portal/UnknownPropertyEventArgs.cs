using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Carries a property name nobody knows to the handlers. A handler that knows it sets Handled
    /// and, unless TestOnly (the caller only asks whether the name is known), the Result.
    /// </summary>
    public class UnknownPropertyEventArgs : EventArgs
    {
        public UnknownPropertyEventArgs(object entity, string prefix, string propertyName, bool testOnly)
        {
            Entity = entity;
            Prefix = prefix;
            PropertyName = propertyName;
            TestOnly = testOnly;
        }

        public object Entity { get; private set; }
        public string Prefix { get; private set; }
        public string PropertyName { get; private set; }
        public bool TestOnly { get; private set; }
        public bool Handled { get; set; }
        public object Result { get; set; }
    }
}
