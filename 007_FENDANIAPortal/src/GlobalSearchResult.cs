using System;
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using TELVINIA.Web.Search;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Hits of the full-text search in the entities of one type, with the condition that selects them.
    /// </summary>
    public class GlobalSearchResult
    {
        public GlobalSearchResult(Type entityType, IList<SearchItem> items, Condition condition, bool isScoringSupported)
        {
            EntityType = entityType;
            EntityResults = items ?? new List<SearchItem>();
            Condition = condition;
            IsScoringSupported = isScoringSupported;
            List<QIObjectID> ids = new List<QIObjectID>();
            foreach (SearchItem item in EntityResults)
                if (!string.IsNullOrEmpty(item.KeyValue)) ids.Add(new QIObjectID(item.KeyValue));
            IDList = ids;
        }

        public Type EntityType { get; }
        public IList<SearchItem> EntityResults { get; }
        /// <summary>
        /// IC/U of the hits, best first.
        /// </summary>
        public IList<QIObjectID> IDList { get; }
        public Condition Condition { get; }
        public bool IsScoringSupported { get; }
    }
}
