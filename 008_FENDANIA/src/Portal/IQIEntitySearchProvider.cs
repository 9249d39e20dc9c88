/*
 * A typed layer over IEntitySearchProvider for entity type T. Its Search hides the base method
 * with the same parameters and returns IList<T>. The Index and SortEntitiesByScoring overloads
 * take T.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using TELVINIA.Web.Search;

namespace FENDANIA.Portal
{
    public interface IQIEntitySearchProvider<T> : IEntitySearchProvider
        where T : IEntity
    {
        void Index(T entity);
        void Index(IList<T> entities);

        new IList<T> Search(string keywords, Condition subCondition, IList<string> attributes);
        IList<T> SortEntitiesByScoring(IList<T> entities, IList<SearchItem> searchResults);
    }
}
