using System;
using System.Collections.Generic;
using System.Xml;
using TELVINIA.Utils;

namespace FENDANIA.Portal
{
    /// <summary>
    /// Definition of an entity of the portal, read from the configuration (element Entity of /Configuration/Entities):
    /// Prefix (the name templates and conditions use), Type (the interface), Class, Factory, Mapper, AutoCreate,
    /// RegisterAsService, RegisterAsUserService, ConfigId, Override, UserData; child elements give ConfigData by name.
    /// </summary>
    public class EntityDefinition : IEntityDefinition
    {
        private readonly Dictionary<string, string> _configData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private IEntityPropertyMapper _mapper;

        public EntityDefinition(string prefix, Type entityType, Type classType, Type factoryType, Type mapperType)
        {
            Prefix = prefix;
            EntityType = entityType;
            ClassType = classType;
            FactoryType = factoryType;
            MapperType = mapperType;
        }

        public EntityDefinition(XmlElement element, Func<string, Type> resolveType)
        {
            Element = element;
            Prefix = element.GetAttribute("Prefix");
            EntityType = typeOf(element, "Type", resolveType);
            ClassType = typeOf(element, "Class", resolveType) ?? EntityType;
            FactoryType = typeOf(element, "Factory", resolveType);
            MapperType = typeOf(element, "Mapper", resolveType);
            AutoCreate = Tools.StringToBool(element.GetAttribute("AutoCreate"));
            RegisterAsService = Tools.StringToBool(element.GetAttribute("RegisterAsService"));
            RegisterAsUserService = Tools.StringToBool(element.GetAttribute("RegisterAsUserService"));
            IsOverride = Tools.StringToBool(element.GetAttribute("Override"));
            string guid = element.GetAttribute("ConfigGuid");
            if (!string.IsNullOrEmpty(guid)) ConfigGuid = new Guid(guid);
            ConfigId = element.HasAttribute("ConfigId") ? element.GetAttribute("ConfigId") : null;
            UserData = element.HasAttribute("UserData") ? element.GetAttribute("UserData") : null;
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement data) _configData[data.Name] = data.InnerText;
        }

        private static Type typeOf(XmlElement element, string attribute, Func<string, Type> resolveType)
        {
            string name = element.GetAttribute(attribute);
            if (string.IsNullOrEmpty(name)) return null;
            Type type = resolveType(name);
            if (type == null) throw new TypeLoadException($"Entity {element.GetAttribute("Prefix")}: type {name} ({attribute}) not found.");
            return type;
        }

        /// <summary>
        /// The configuration element of the definition (null for a definition made in code).
        /// </summary>
        public XmlElement Element { get; }
        public string Prefix { get; }
        public Type EntityType { get; }
        public Type ClassType { get; }
        public Type FactoryType { get; }
        public Type MapperType { get; }
        public bool AutoCreate { get; set; }
        public bool RegisterAsService { get; set; }
        public bool RegisterAsUserService { get; set; }
        public Guid? ConfigGuid { get; }
        public string ConfigId { get; }
        public IDictionary<string, string> ConfigData { get => _configData; }
        public bool IsOverride { get; }
        public string UserData { get; }

        public string GetConfigData(string configName)
        {
            return _configData.TryGetValue(configName, out string value) ? value : null;
        }

        /// <summary>
        /// Attribute of the configuration element, null when there is none.
        /// </summary>
        public string GetAttribute(string name)
        {
            return Element != null && Element.HasAttribute(name) ? Element.GetAttribute(name) : null;
        }

        /// <summary>
        /// The property mapper of the entity: of the definition, else the one registered for its type.
        /// </summary>
        public IEntityPropertyMapper Mapper
        {
            get
            {
                if (_mapper == null)
                {
                    if (MapperType != null)
                    {
                        _mapper = Activator.CreateInstance(MapperType) as IEntityPropertyMapper;
                        // a generic mapper (QISQLBasedPropertyMapper: the ext_ columns of its entity's table) adds to the
                        // entity's own properties, joined with them by the composite mapper of the entity's class
                        if (_mapper is IGenericEntityPropertyMapper)
                        {
                            EntityCompositePropertyMapper composite = new EntityCompositePropertyMapper();
                            composite.AddMapper(_mapper);
                            composite.SetMappedEntityType(ClassType ?? EntityType);
                            _mapper = composite;
                        }
                    }
                    else if (EntityType != null) _mapper = EntityHelper.GetEntityPropertyMapper(EntityType);
                }
                return _mapper;
            }
        }

        public object GetNewInstance()
        {
            return Activator.CreateInstance(ClassType);
        }

        public override string ToString()
        {
            return Prefix + ": " + EntityType?.FullName;
        }
    }
}
