/*
 * A property mapper that is given its entity type at run time through SetMappedEntityType.
 */
using System;

namespace FENDANIA.Portal
{
    public interface IGenericEntityPropertyMapper : IEntityPropertyMapper
    {
        void SetMappedEntityType(Type entityType);
    }
}
