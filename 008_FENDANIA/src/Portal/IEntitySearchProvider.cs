/*
 * A search index for one entity type, given by EntityType: Index adds one or many entities,
 * ReIndex rebuilds, and Search queries by keywords and attributes. One Search overload returns
 * entities filtered by a sub-condition. The other returns raw SearchItem hits capped at
 * maxResults, plus an out Condition. SortEntitiesByScoring takes such hits back to order a list of
 * entities, and IsScoringSupported reports whether scoring is available.
 */
using System;
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using TELVINIA.Web.Search;

namespace FENDANIA.Portal
{
    public interface IEntitySearchProvider
    {
        void Index(IEntity entity);
        void Index(IList<IEntity> entities);
        void ReIndex();

        IList<IEntity> Search(string keywords, Condition subCondition, IList<string> attributes);
        IList<SearchItem> Search(string keywords, IList<string> attributes, int maxResults, out Condition condition);
        IList<IEntity> SortEntitiesByScoring(IList<IEntity> entities, IList<SearchItem> searchResults);

        bool IsIndexing { get; }
        bool IsScoringSupported { get; }
        Type EntityType { get; }

        IList<SearchItem> Autocomplete(string keywords, IList<string> attributes, int maxResults, out Condition condition);
    }
}
