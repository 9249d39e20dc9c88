/*
 * Describes one search hit: its entity type, its key value, its score and an optional dictionary
 * of stored field values, all set once in the constructor.
 */
using System;
using System.Collections.Generic;

namespace TELVINIA.Web.Search
{
    public class SearchItem
    {
        #region fields...
        private Type _entityType;
        private string _keyValue;
        private float _scoring;
        private IDictionary<string, string> _values;
        #endregion fields...

        #region Constructors...
        /// <summary>
        /// A hit found without the index (e.g. by SQL): no score and no stored values.
        /// </summary>
        public SearchItem(Type entityType, string keyValue)
            : this(entityType, keyValue, 0f, null)
        {
        }

        public SearchItem(Type entityType, string keyValue, float scoring, IDictionary<string, string> values)
        {
            _entityType = entityType;
            _keyValue = keyValue;
            _scoring = scoring;
            // Values are copied so later edits to the caller's dictionary do not change this hit;
            // null stays null, so users of Values must check for it.
            if (values != null)
                _values = new Dictionary<string, string>(values);
            else
                _values = null;
        }
        #endregion Constructors...

        #region Propreties...
        public Type EntityType
        {
            get { return _entityType; }
        }

        public string KeyValue
        {
            get { return _keyValue; }
        }

        /// <summary>
        /// Zero for hits built with the two-argument constructor.
        /// </summary>
        public float Scoring
        {
            get { return _scoring; }
        }

        public IDictionary<string, string> Values
        {
            get { return _values; }
        }
        #endregion Propreties...
    }
}
