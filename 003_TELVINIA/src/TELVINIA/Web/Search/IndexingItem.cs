/*
 * Carries one record to be indexed: the name and value of its key, plus a dictionary of further
 * field names and values.
 */
using System.Collections.Generic;

namespace TELVINIA.Web.Search
{
    public class IndexingItem
    {
        #region fields...
        private string _keyName;
        private string _keyValue;
        private IDictionary<string, string> _values;
        #endregion fields...

        #region Constructors...
        public IndexingItem(string keyName, string keyValue, IDictionary<string, string> values)
        {
            _keyName = keyName;
            _keyValue = keyValue;
            // The dictionary is kept by reference, not copied, so later changes by the caller show
            // through Values.
            _values = values;
        }
        #endregion Constructors...

        #region Propreties...


        public IDictionary<string, string> Values
        {
            get { return _values; }
        }

        public string KeyValue
        {
            get { return _keyValue; }
        }

        public string KeyName
        {
            get { return _keyName; }
        }
        #endregion Propreties...
    }

}
