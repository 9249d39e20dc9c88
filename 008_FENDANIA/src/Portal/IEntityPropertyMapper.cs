/*
 * Defines a mapper tied to one entity type. It lists property names and reads or writes properties
 * on a given IEntity by name. It maps names to factory property names and reports each property's
 * origin, type, persistability, visibility and emptiness. UnknownProperty is an event that
 * handlers can attach to.
 */
using System;

namespace FENDANIA.Portal {

	public interface IEntityPropertyMapper {
		event UnknownPropertyEventHandler UnknownProperty;

		string[] GetPropertiesList();
		string[] GetPersistablePropertiesList();

		object GetProperty(IEntity entity, string propertyName);
		T GetProperty<T>(IEntity entity, string propertyName);

		string GetFactoryPropertyName(string propertyName);

		void SetProperty(IEntity entity, string propertyName, object value);

		bool HasProperty(string propertyName);
		bool HasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin);

		bool IsPropertyPersistable(string propertyName);
		bool IsPropertyVisible(string propertyName);
		bool IsPropertyEmpty(IEntity entity, string propertyName);

		Type GetPropertyType(string propertyName);

		Type MappedEntity { get; }
	}

    /// <summary>
    /// Unknown is -1, below every defined origin. The later names are aliases: None and Dynamic
    /// equal Other (2), Calculated, Custom and Related equal Mapper (1), and PersistentSource
    /// equals EntityExtender (3).
    /// </summary>
    public enum EntityPropertyOrigin
    {
        Unknown = -1,
        Entity = 0,
        Mapper = 1,
        Other = 2,
        EntityExtender = 3,
        // Names the callers use for the origins above.
        None = Other,
        Dynamic = Other,
        EntityProperty = Entity,
        Custom = Mapper,
        Calculated = Mapper,
        Related = Mapper,
        PersistentSource = EntityExtender
    }
}
