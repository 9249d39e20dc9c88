/*
 * Extends typed paging with overloads that take an IList<QIObjectID> alongside a Condition. They
 * cover anchor-based fetches, counts, and selection by page number. It lists both
 * IPagingFactory<T> and IPagingFactory, though the first already implies the second, so
 * implementers supply every method of both.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    public interface IQIPagingFactory<T> : IPagingFactory<T>, IPagingFactory
    {
        IEnumerable<T> GetPrevEntities(T firstEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, int maxCount, bool includeFirstEntity);
        IEnumerable<T> GetNextEntities(T lastEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, int maxCount, bool includeLastEntity);
        int GetPrevEntitiesCount(T firstEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, bool includeFirstEntity);
        int GetNextEntitiesCount(T lastEntity, IList<QIObjectID> ICUList, Condition condition, string orderBy, bool includeLastEntity);
        IEnumerable<T> GetEntitiesOnPage(IList<QIObjectID> ICUList, Condition condition, string orderBy, int pageNumber, int pageSize);
        IEnumerable<T> GetEntitiesOnPage(IList<QIObjectID> ICUList, Condition condition, string orderBy, int pageNumber, int pageSize, int recordsCount);
    }
}
