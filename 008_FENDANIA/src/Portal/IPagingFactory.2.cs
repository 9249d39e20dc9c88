/*
 * A typed paging contract for entities of type T. It extends the generic-method IPagingFactory, so
 * an implementer supplies both sets. Entities are fetched either relative to an anchor entity
 * (GetPrev/GetNextEntities, capped by maxCount, with a flag for including the anchor) or by page
 * number and page size. Filters come as attribute-name and value arrays or as a Condition, and
 * orderBy sets the sequence. The Count methods take the same anchor inputs without maxCount.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    public interface IPagingFactory<T> : IPagingFactory
    {
        IEnumerable<T> GetPrevEntities(T firstEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeFirstEntity);
        IEnumerable<T> GetNextEntities(T lastEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeLastEntity);
        IEnumerable<T> GetPrevEntities(T firstEntity, Condition condition, string orderBy, int maxCount, bool includeFirstEntity);
        IEnumerable<T> GetNextEntities(T lastEntity, Condition condition, string orderBy, int maxCount, bool includeLastEntity);

        int GetPrevEntitiesCount(T firstEntity, Condition condition, string orderBy, bool includeFirstEntity);
        int GetNextEntitiesCount(T lastEntity, Condition condition, string orderBy, bool includeLastEntity);

        IEnumerable<T> GetEntitiesOnPage(Condition condition, string orderBy, int pageNumber, int pageSize);
        IEnumerable<T> GetEntitiesOnPage(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize);
        IEnumerable<T> GetEntitiesOnPage(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount);
        IEnumerable<T> GetEntitiesOnPage(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize, int recordsCount);
    }
}
