/*
 * A single-method contract that takes a list of entities to index.
 */
using System.Collections.Generic;

namespace FENDANIA.Portal
{
    public interface IIndexingFactory
    {
        void Index(IList<IEntity> entities);
    }
}
