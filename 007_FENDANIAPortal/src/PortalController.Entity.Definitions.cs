using System;
using System.Collections.Generic;
using System.Linq;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        public partial class Entity
        {
            private static IAttrValueRedefinitionsController _redefController = null;

            /// <summary>
            /// The entity of the type with the QI identification IC/U, default when there is none.
            /// </summary>
            public static T GetEntityByICU<T>(long ic, int u)
            {
                return EntityHelper.GetEntity<T>(PortalUtils.AddICUCondition(ic, u));
            }

            public static T[] GetEntities<T>(Condition condition)
            {
                return EntityHelper.GetEntities<T>(condition);
            }

            /// <summary>
            /// Definition of the entity with the prefix (e.g. "User", "Goods"), null when there is none.
            /// </summary>
            public static EntityDefinition GetEntityDefinition(string prefix)
            {
                EntityDefinition[] defs = _entityConfigs;
                if (defs == null || prefix == null) return null;
                return defs.FirstOrDefault(d => string.Equals(d.Prefix, prefix, StringComparison.OrdinalIgnoreCase));
            }

            /// <summary>
            /// Definition of the entity the type is (its interface or class), null when there is none.
            /// </summary>
            public static EntityDefinition GetEntityDefinition(Type type)
            {
                EntityDefinition[] defs = _entityConfigs;
                if (defs == null || type == null) return null;
                return defs.FirstOrDefault(d => d.EntityType == type || d.ClassType == type)
                    ?? defs.FirstOrDefault(d => d.EntityType != null && d.EntityType.IsAssignableFrom(type));
            }

            /// <summary>
            /// Definitions whose class is (or implements) <paramref name="baseType"/>.
            /// </summary>
            public static IList<EntityDefinition> GetEntityDefinitionsOfSubclass(Type baseType)
            {
                EntityDefinition[] defs = _entityConfigs ?? new EntityDefinition[0];
                return defs.Where(d => (d.ClassType != null && baseType.IsAssignableFrom(d.ClassType)) || (d.EntityType != null && baseType.IsAssignableFrom(d.EntityType))).ToList();
            }

            /// <summary>
            /// The configuration element of the definition (its Service elements etc.).
            /// </summary>
            public static object GetEntitityDefinitionConfiguration(IEntityDefinition entityDefinition)
            {
                return (entityDefinition as EntityDefinition)?.Element;
            }
        }
    }
}
