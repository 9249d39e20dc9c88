using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Carries a property (a template value [$Prefix.PropertyName], or a name a property mapper
    /// does not know) to the handlers. A handler that knows it sets Handled and, unless TestOnly
    /// (the caller only asks whether the name is known), the Result.
    /// </summary>
    public class UnknownPropertyEventArgs : EventArgs
    {
        public UnknownPropertyEventArgs(string prefix, string propertyName, TokenInfo tokenInfo, bool testOnly)
        {
            Prefix = prefix;
            PropertyName = propertyName;
            TokenInfo = tokenInfo;
            TestOnly = testOnly;
        }

        public string Prefix { get; private set; }
        public string PropertyName { get; private set; }
        public TokenInfo TokenInfo { get; private set; }
        public bool TestOnly { get; private set; }

        /// <summary>
        /// The entity asked for the property, where there is one.
        /// </summary>
        public object Entity { get; set; }

        public bool Handled { get; set; }
        public object Result { get; set; }

        /// <summary>
        /// Same as Result.
        /// </summary>
        public object Value
        {
            get { return Result; }
            set { Result = value; }
        }
    }
}
