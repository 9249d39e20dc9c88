/*
 * A paging contract whose methods are generic per call (eT) rather than per interface, so one
 * factory can serve several entity types. The anchor-based methods return entities before
 * firstEntity or after lastEntity, at most maxCount, and optionally include the anchor. The
 * matching Count methods take the same inputs without maxCount. GetEntitiesOnPage selects by page
 * number and size from either a Condition or SelectQueryArgs, and some of its overloads also take
 * a recordsCount argument.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Data;


namespace FENDANIA.Portal
{
    public interface IPagingFactory
    {
        IEnumerable<eT> GetPrevEntities<eT>(eT firstEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeFirstEntity);
        IEnumerable<eT> GetNextEntities<eT>(eT lastEntity, string[] attributeNames, object[] values, string orderBy, int maxCount, bool includeLastEntity);
        IEnumerable<eT> GetPrevEntities<eT>(eT firstEntity, Condition condition, string orderBy, int maxCount, bool includeFirstEntity);
        IEnumerable<eT> GetNextEntities<eT>(eT lastEntity, Condition condition, string orderBy, int maxCount, bool includeLastEntity);

        int GetPrevEntitiesCount<eT>(eT firstEntity, Condition condition, string orderBy, bool includeFirstEntity);
        int GetNextEntitiesCount<eT>(eT lastEntity, Condition condition, string orderBy, bool includeLastEntity);

        IEnumerable<eT> GetEntitiesOnPage<eT>(Condition condition, string orderBy, int pageNumber, int pageSize);
        IEnumerable<eT> GetEntitiesOnPage<eT>(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize);
        IEnumerable<eT> GetEntitiesOnPage<eT>(Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount);
        IEnumerable<eT> GetEntitiesOnPage<eT>(SelectQueryArgs queryArgs, string orderBy, int pageNumber, int pageSize, int recordsCount);
    }
}
