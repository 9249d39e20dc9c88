using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// A template value [$Prefix.PropertyName] that no entity of the template holds. The handler sets Handled and
    /// Result; with TestOnly it only tells whether it knows the value.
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

        public string Prefix { get; }
        public string PropertyName { get; }
        public TokenInfo TokenInfo { get; }
        public bool TestOnly { get; }
        public bool Handled { get; set; }
        public object Result { get; set; }

        /// <summary>
        /// Same as <see cref="Result"/>.
        /// </summary>
        public object Value { get => Result; set => Result = value; }
    }
}
