namespace FENDANIA.Portal
{
    /// <summary>
    /// Hash code of several values: new HashCodeCombiner().Add(a).Add(b).CombinedHash.
    /// </summary>
    public class HashCodeCombiner
    {
        private long _combinedHash = 5381;

        public HashCodeCombiner Add(object value)
        {
            int hash = value == null ? 0 : value.GetHashCode();
            _combinedHash = ((_combinedHash << 5) + _combinedHash) ^ hash;
            return this;
        }

        public int CombinedHash
        {
            get { return _combinedHash.GetHashCode(); }
        }
    }
}
