/*
 * Keeps IEntityPropertyMapper objects per entity Type. AddMapper and RemoveMapper edit the
 * registry, and GetMapper looks a mapper up by Type or by entity instance, with a
 * deepInheritanceCheck flag.
 */
namespace FENDANIA.Portal
{
    public interface IEntityPropertyMappingManager
    {
        IEntityPropertyMapper GetMapper(System.Type entityType, bool deepInheritanceCheck);
        IEntityPropertyMapper GetMapper(IEntity entity, bool deepInheritanceCheck);
        void AddMapper(System.Type entityType, IEntityPropertyMapper mapper);
        void RemoveMapper(System.Type entityType);
    }
}
