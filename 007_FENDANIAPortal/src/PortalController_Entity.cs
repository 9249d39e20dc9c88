/*
 * Loads entities through the factory registered for their type, resolves property mappers, keeps
 * two entity stores and turns raw attribute values into display values. A factory that implements
 * IQIEntityFactory is asked by IC and U; any other factory is asked by Id. One store is a
 * dictionary in HttpCallContext.Current.Items, keyed "IC_U", that lives for one call context. The
 * other is PortalController._tempEntities, keyed with PortalController.ICUFormat.
 * GetRedefinedEntityProperty reads a property, finds the UI text definition for its full name, and
 * passes the value through attribute redefinitions and then enum texts. The hash helpers combine
 * IC and U, so entities with the same pair hash alike.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using FENDANIA.Portal;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        public partial class Entity
        {
            /// <summary>
            /// Pokud je třeba u entity speciálně manipulovat s prováděním jednotlivých operací (např. pro entity s explicitně daným N), je možno pro typ entity zaregistrovat vlastní "entity manager", který si onu entitu bude vždy v požadavcích vytvářet a přijímat zpět už hotovou.
            /// </summary>
            public static T GetEntityByIdentifier<T>(long ic, int u, object id)
            {
                // Delegates with distinct set to false.
                return GetEntityByIdentifier<T>(ic, u, id, false);
            }


            /// <summary>
            /// Distinct is set on the factory before the lookup. A factory implementing
            /// IQIEntityFactory ignores Id and uses ic and u; any other factory ignores ic and u
            /// and uses Id. Without a registered factory the result is default(T), which is null
            /// for reference types.
            /// </summary>
            public static T GetEntityByIdentifier<T>(long ic, int u, object Id, bool distinct)
            {
                IEntityFactory entityFactory = EntityHelper.GetEntityFactory<T>();
                if (entityFactory != null)
                    entityFactory.Distinct = distinct;

                // This test comes first, so a factory that is IQIEntityFactory always takes the
                // IC/U path, even though it could also answer by Id.
                if (entityFactory is IQIEntityFactory)
                    return (entityFactory as IQIEntityFactory).GetEntityByICU<T>(ic, u);
                else if (entityFactory != null)
                {
                    return entityFactory.GetEntityById<T>(Id);
                }
                else
                    return default(T);
            }

            public static IEntityPropertyMapper GetEntityPropertyMapper<T>()
            {
                return GetEntityPropertyMapper(typeof(T));
            }

            public static IEntityPropertyMapper GetEntityPropertyMapper(object entityInstance)
            {
                // entityInstance must not be null, because GetType is called on it.
                return GetEntityPropertyMapper(entityInstance.GetType());
            }

            public static IEntityPropertyMapper GetEntityPropertyMapper(Type entityType)
            {
                var mm = PortalController.GetService<IEntityPropertyMappingManager>();
                // Without a registered mapping manager this overload returns null. The IEntity
                // overload below falls back to the entity itself instead.
                if (mm == null)
                    return null;

                return mm.GetMapper(entityType, true);
            }
            /// <summary>
            /// Entities of the current request kept by their IC and U (e.g. the goods of a list page while
            /// its items are bound), so lookups during the binding reuse the loaded instances.
            /// </summary>
            private static Dictionary<string, IEntity> getEntityCache(bool create)
            {
                // Outside a call context every cache method does nothing and GetCachedEntity
                // returns null.
                var ctx = TELVINIA.Utils.Web.HttpCallContext.Current;
                if (ctx == null) return null;
                var cache = ctx.Items["System.EntityCache"] as Dictionary<string, IEntity>;
                // Only CacheEntities asks for creation, so removals and lookups on a request that
                // never cached anything allocate nothing.
                if (cache == null && create)
                    ctx.Items["System.EntityCache"] = cache = new Dictionary<string, IEntity>();
                return cache;
            }

            public static void CacheEntities(IEnumerable<IEntity> entities)
            {
                var cache = getEntityCache(true);
                if (cache == null || entities == null) return;
                foreach (var entity in entities)
                    if (entity is IQIObjectBase qi) cache[qi.IC + "_" + qi.U] = entity;
            }

            public static void CacheEntity(IEntity entity)
            {
                // A null entity becomes a one-element array holding null, which fails the
                // IQIObjectBase test, so nothing is cached.
                CacheEntities(new[] { entity });
            }

            public static void RemoveCachedEntities(IEnumerable<IEntity> entities)
            {
                var cache = getEntityCache(false);
                if (cache == null || entities == null) return;
                foreach (var entity in entities)
                    if (entity is IQIObjectBase qi) cache.Remove(qi.IC + "_" + qi.U);
            }

            public static IEntity GetCachedEntity(long ic, int u)
            {
                var cache = getEntityCache(false);
                // Returns null both when no cache exists yet and when the key is missing.
                return cache != null && cache.TryGetValue(ic + "_" + u, out IEntity entity) ? entity : null;
            }

            public static IEntityPropertyMapper GetEntityPropertyMapper(IEntity entity)
            {
                var mm = PortalController.GetService<IEntityPropertyMappingManager>();
                if (mm == null)
                    return entity as IEntityPropertyMapper;

                return mm.GetMapper(entity, true);
            }

            public static object GetRedefinedEntityProperty(IEntity entity, string propertyName)
            {
                return GetRedefinedEntityProperty(entity, propertyName, null);
            }
            public static object GetRedefinedEntityProperty(IEntity entity, string propertyName, string redefinitionID)
            {
                object numvalue;
                return GetRedefinedEntityProperty(entity, propertyName, redefinitionID, out numvalue);
            }
            public static object GetRedefinedEntityProperty(IEntity entity, string propertyName, string redefinitionID, out object newNumValue)
            {
                // The full name keeps its prefix for the text lookup, while only the part after
                // the first dot is read from the entity. For "Goods.Price", "Price" is read and
                // "Goods.Price" is looked up. "A.B.C" reads "B.C".
                string fullName = propertyName;

                var dot = propertyName.IndexOf('.');
                if (dot > -1)
                {
                    propertyName = propertyName.Substring(dot + 1);
                }

                var value = EntityHelper.GetEntityProperty(TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer, entity, propertyName, false);

                return GetRedefinedValue(fullName, value, redefinitionID, out newNumValue);
            }


            /// <summary>
            /// Zápis <b>ext_NazevFunkce.Atribut</b> se před vyhledáním textu převede na <b>NazevFunkce.Atribut</b>.
            /// </summary>
            public static object GetRedefinedValue(string fullName, object value, string redefinitionID, out object newNumValue)
            {
                if (fullName.IndexOf(".ext_", StringComparison.InvariantCulture) > -1)
                {
                    // Every ".ext_" is replaced, so "Goods.ext_Color" is looked up as
                    // "Goods.Color".
                    fullName = fullName.Replace(".ext_", ".");
                }

                // A missing definition, or one that is not an IQIUIText, becomes null, and the
                // next overload then returns the value unchanged.
                var uiTextDef = PortalController.Globalization.GetUIText(fullName) as IQIUIText;

                return GetRedefinedValue(uiTextDef, value, redefinitionID, out newNumValue);
            }

            public static object GetRedefinedValue(IQIUIText uiTextDef, object value, string redefinitionID, out object newNumValue)
            {
                bool jsonSkipString = false;
                newNumValue = null;

                // "None", in any letter case, switches all translation off for this call.
                if (uiTextDef == null || "None".Equals(redefinitionID, StringComparison.InvariantCultureIgnoreCase))
                    return value;

                // The definition's PortalID is the key for both the redefinition lookup and the
                // enum-text lookup below.
                var redefLanguage = uiTextDef.PortalID;

                // Pokud datový typ atributu je Bit, tak nemá cenu dotazovat speciální controler pro Bity, protože ten s ním již nakládat nebude (textově se pak zobrazí nelokalizované hodnoty true/false) a tak si to rovnou překladem a definicemi vyřešíme tady.
                if (uiTextDef.DataType == QIDataType.Bit)
                {
                    // A null Bit value stays null. Any other value becomes the localized Text.Yes
                    // or Text.No, no redefinitions are consulted, and newNumValue stays null.
                    if (value == null)
                        return null;
                    else
                        return (Tools.ToBool(value) ? PortalController.Globalization.GetText("Text.Yes") : PortalController.Globalization.GetText("Text.No"));
                }
                else
                {
                    // Pokud je hodnota numerická a existuje pro attr. hodnotu definice
                    IAttrValueRedefinitionsController redefController = _redefController;
                    // The controller is resolved once and kept in the static _redefController.
                    // While the service is not registered, the lookup is repeated on each call.
                    if (redefController == null)
                    {
                        redefController = PortalController.GetService<IAttrValueRedefinitionsController>();

                        if (_redefController == null) _redefController = redefController;
                    }

                    // Only numeric or bool values are redefined here; strings reach only the
                    // enum-text step.
                    if (value != null && redefController != null && (Tools.IsNumeric(value) || value is bool)) 
                    {
                        IAttrValueRedefinition redef;
                        // An empty redefinitionID falls back to the language's default
                        // redefinition ID.
                        if (!String.IsNullOrEmpty(redefinitionID))
                            redef = redefController.GetRedefinition(redefLanguage, redefinitionID, value);
                        else
                            redef = redefController.GetRedefinition(redefLanguage, PortalController.Globalization.GetDefaultTextRedefinitionID(redefLanguage), value);

                        if (redef != null)
                        {
                            var redefText = PortalController.Globalization.GetRedefinedEnumText(redef.PortalID, redef.RedefinitionID, redef.RedefinitionValue);

                            if (redefText != null)
                            {
                                // A text equal to "[$" + PortalID + "]", compared ignoring case
                                // (for PortalID "Color", "[$Color]"), returns the original value
                                // at once. It skips the image and enum-text steps and reports the
                                // value as newNumValue.
                                if (String.Format("[${0}]", redefLanguage).Equals(redefText, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    newNumValue = value;
                                    return value;
                                }

                                // newNumValue takes the redefinition's value only when a text was
                                // found.
                                newNumValue = redef.RedefinitionValue;
                            }

                            if (!string.IsNullOrEmpty(redef.RedefinitionImageFile))
                            {
                                // The value becomes an Image control, so callers must handle a
                                // control as well as text. The alternate text and tooltip can be
                                // null when no text was found.
                                var img = new Image();
                                img.AlternateText = redefText;
                                img.ToolTip = redefText;
                                img.ImageUrl = PortalUtils.GetImageUrl(redef.RedefinitionImageFile);
                                value = img;
                            }
                            else
                            {
                                value = redefText;

                                // Try to interpret string representation of a number as number so that the numeric sorting can be supported
                                decimal n;
                                // A text such as "12" becomes 12m here, so lists sort it as a
                                // number.
                                if (decimal.TryParse(redefText, out n))
                                    value = n;
                            }
                        }
                    }

                    // Pokud je value enuměrální číslo, a existují na něj texty, tak se zobrazí text.
                    if (!jsonSkipString && PortalController.Globalization.HasEnumTexts(redefLanguage) && (value is string || (Tools.IsNumeric(value) || value is bool)))
                    {
                        // Enum texts are applied only when GetText for the PortalID itself returns
                        // non-null.
                        string text = PortalController.Globalization.GetText(redefLanguage) as string;
                        if (text != null)
                        {
                            if (value is string)
                            {
                                //Zkusíme jestli to není číslo ve stringu
                                int i;
                                // A numeric string such as "3" becomes int 3, so it gets an enum
                                // text like a number would.
                                if (Int32.TryParse(value as string, out i))
                                    value = i;
                            }

                            if (Tools.IsNumeric(value))
                            {
                                // Numbers of any type, including a decimal from the redefinition
                                // step, are converted to int for the enum lookup.
                                value = TypeConverter.ChangeType(value, typeof(int));
                            }

                            if (value is bool)
                            {
                                // true becomes 1 and false becomes 0, so bool attributes use the
                                // enum texts for 1 and 0.
                                value = ((bool)value) ? 1 : 0;
                            }

                            if (value is int)
                            {
                                // This overwrites any newNumValue set by the redefinition step.
                                newNumValue = (int)value;

                                if (!String.IsNullOrEmpty(redefinitionID))
                                    value = PortalController.Globalization.GetRedefinedEnumText(redefLanguage, redefinitionID, (int)value);
                                else
                                    value = PortalController.Globalization.GetRedefinedEnumText(redefLanguage, PortalController.Globalization.GetDefaultTextRedefinitionID(redefLanguage), (int)value);

                            }
                        }
                    }

                    // The result may be the original value, a string, a decimal, an Image or an
                    // enum text.
                    return value;
                }
            }

            public static ActiveEntitiesManager ActiveEntitiesManager
            {
                get
                {
                    // Resolved from the service container on every access; nothing is stored here.
                    return PortalController.GetService<ActiveEntitiesManager>();
                }
            }

            public static void SetTemporaryEntity(long ic, int u, IEntity entity)
            {
                // The string overloads find this entry only if they are given a key in the same
                // ICUFormat.
                SetTemporaryEntity(string.Format(PortalController.ICUFormat, ic, u), entity);
            }

            public static void SetTemporaryEntity(string key, IEntity entity)
            {
                // Assigning through the indexer replaces any entity already stored under the key.
                PortalController._tempEntities[key] = entity;
            }

            public static IEntity GetTemporaryEntity(long ic, int u)
            {
                return GetTemporaryEntity(string.Format(PortalController.ICUFormat, ic, u));
            }

            public static T GetTemporaryEntity<T>(long ic, int u)
            {
                // The cast throws InvalidCastException when the stored entity is not a T. A
                // missing key yields null for reference types.
                return (T)(object)GetTemporaryEntity(string.Format(PortalController.ICUFormat, ic, u));
            }

            public static T GetTemporaryEntity<T>(string entityKey)
            {
                return (T)(object)GetTemporaryEntity(entityKey);
            }

            public static IEntity GetTemporaryEntity(string entityKey)
            {
                IEntity entity;
                // A missing key yields null rather than an exception.
                if (PortalController._tempEntities.TryGetValue(entityKey, out entity))
                    return entity;

                return null;
            }

            public static void RemoveTemporaryEntity(long ic, int u)
            {
                RemoveTemporaryEntity(string.Format(PortalController.ICUFormat, ic, u));
            }

            public static void RemoveTemporaryEntity(string entityKey)
            {
                PortalController._tempEntities.Remove(entityKey);
            }

            public static void CreateTempICU(out long ic, out int u)
            {
                // The stored procedure returns the new IC as a scalar, and the unboxing cast
                // requires a boxed long. U is always 0 for temporary identifiers.
                using (var cmd = new SqlCommand("qi_CreateTempID"))
                {
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;

                    using (var h = new SqlHelper(PortalController.Settings.ConnectionString))
                    {
                        ic = (long)h.ExecSqlScalar(cmd);
                        u = 0;
                    }
                }
            }

            #region Equality helpers

            /// <summary>
            /// Null hashes to 0. IQIObjectBase entities hash by IC and U, so two instances with the
            /// same pair collide on purpose; other entities keep their own hash.
            /// </summary>
            public static int GetHashCode(IEntity entity)
            {
                if (entity == null) return 0;

                if (entity is IQIObjectBase)
                {
                    var ent = entity as IQIObjectBase;
                    var ic = ent.IC;
                    var u = ent.U;

                    return GetHashCode(ic, u);
                }
                else
                    return entity.GetHashCode();
            }

            public static int GetHashCode(long ic, int u)
            {
                // The IC is added before the U, and the order matters: swapping the Add calls
                // would change every hash.
                return new HashCodeCombiner()
                    .Add(ic)
                    .Add(u)
                    .CombinedHash;
            }

            #endregion
        }
    }
}
