using System;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using System.Reflection;

namespace TELVINIA.Utils
{
    /// <summary>
    /// Resolves type names into <see cref="System.Type"/> objects and caches the results.
    /// </summary>
    public class TypeResolver: ITypeResolver
    {
        /// <summary>
        /// Created lazily on the first lookup. The key is the exact string the caller passed, so
        /// differently spelled names are cached separately.
        /// </summary>
        private HybridDictionary _typeList = null;
        private ServiceContainer _serviceContainer = null;

        #region  Constructors  /////////////////////////////////////////////////////////
        /// <summary>
        /// Instance constructor using the given service container.
        /// </summary>
        public TypeResolver(ServiceContainer serviceContainer)
        {
            _serviceContainer = serviceContainer;
        }

        /// <summary>
        /// Static constructor.  Initalizes the common type resolver object.
        /// </summary>
        static TypeResolver()
        {
            // The shared instance is built over ServiceContainer.CommonServiceContainer.
            CommonTypeResolver = new TypeResolver();
        }
        public TypeResolver()
            : this(ServiceContainer.CommonServiceContainer)
        {
        }

        #endregion
        
        #region  Public Interface  /////////////////////////////////////////////////////
        public static readonly TypeResolver CommonTypeResolver;
        #endregion

        #region ITypeResolver Members

        /// <summary>
        /// Resolves the name of a type into a <see cref="System.Type"/> object.
        /// </summary>
        /// <param name="typeName">  The type to resolve.  This type can be specified in the
        /// format supported by the Type.GetType() method, or it can be specified using any 
        /// identifier used for an assembly reference.
        /// </param>
        /// <returns>  The <see cref="System.Type"/> object representing the type specified
        /// by the <paramref name="typeName"/> argument.
        /// </returns>
        public Type GetType(string typeName)
        {
            return GetType(typeName, false);
        }

        /// <summary>
        /// Resolves the name of a type into a <see cref="System.Type"/> object.
        /// </summary>
        /// <param name="typeName">  The type to resolve.  This type can be specified in the
        /// format supported by the Type.GetType() method, or it can be specified using any 
        /// identifier used for an assembly reference.
        /// </param>
        /// <param name="throwOnError">  If true, an exception will be thrown if the type
        /// can't be loaded.  Otherwise, if can't be loaded, null will be returned.
        /// </param>
        /// <returns>  The <see cref="System.Type"/> object representing the type specified
        /// by the <paramref name="typeName"/> argument.
        /// </returns>
        public Type GetType(string typeName, bool throwOnError)
        {
            return GetType(typeName, throwOnError, false);
        }

        /// <summary>
        /// Resolves the name of a type into a <see cref="System.Type"/> object.
        /// </summary>
        /// <param name="typeName">  The type to resolve.  This type can be specified in the
        /// format supported by the Type.GetType() method, or it can be specified using any 
        /// identifier used for an assembly reference.
        /// </param>
        /// <param name="throwOnError">  If true, an exception will be thrown if the type
        /// can't be loaded.  Otherwise, if can't be loaded, null will be returned.
        /// </param>
        /// <param name="ignoreCase">  If true, the resolution will ignore character case.
        /// </param>
        /// <returns>  The <see cref="System.Type"/> object representing the type specified
        /// by the <paramref name="typeName"/> argument.
        /// </returns>
        /// <remarks>
        /// The type cache is checked first.  Then Type.GetType and the type resolution service
        /// of the service container are tried.  If the type name is qualified with assembly
        /// information, the newest loaded assembly with that name is searched, or the assembly
        /// is loaded by name.  A type name without assembly information is searched for in all
        /// loaded assemblies.  Every type found is added to the type cache.
        /// </remarks>
        public Type GetType(string typeName, bool throwOnError, bool ignoreCase)
        {
            //it is unsound to return type when its name is empty or null because
            //if input is not scalar we will get full set of Types returned
            if (string.IsNullOrEmpty(typeName)) return null;

            if (_typeList == null)
                _typeList = new HybridDictionary();

            // A cache hit is returned whatever ignoreCase is on this call.
            Type objectType = (Type)_typeList[typeName];
            if (objectType != null)
                return objectType;

            //First attempt, use Type.GetType to do the default Microsoft lookup
            objectType = Type.GetType(typeName, false, ignoreCase);
            if (objectType != null)
            {
                addToTypeList(typeName, objectType);
                return objectType;
            }

            //Second attempt, check the type resolution service
            ITypeResolutionService typeResolutionService = _serviceContainer.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
            if (typeResolutionService != null)
            {
                objectType = typeResolutionService.GetType(typeName, false, ignoreCase);
                if (objectType != null)
                {
                    addToTypeList(typeName, objectType);
                    return objectType;
                }
            }

            //Third attempt, check for fully qualified names by 
            //spliting the type & assembly, loading the assembly,
            //and then getting the Type
            string[] typeParts = typeName.Split(',');
            if (typeParts.Length > 1)
            {
                Assembly asm = null;

                string assemblyName = String.Join(",", typeParts, 1, typeParts.Length - 1).Trim();
                string strTypeName = typeParts[0];
                
                try
                {
                    // A malformed assembly name throws even when throwOnError is false.
                    asm = findAssemblyByShortName(new AssemblyName(assemblyName));
                }
                catch (Exception e)
                {
                    throw new Exception("Assembly name \"" + assemblyName + "\" is not valid", e);
                }

                if (asm == null)
                {
                    try // to use partial name
                    {
                        // A load failure is swallowed, so the lookup ends in null or a
                        // TypeLoadException below.
                        asm = Assembly.Load(new AssemblyName(assemblyName));
                    }
                    catch (Exception)
                    {
                    }
                }

                if (asm != null)
                {
                    objectType = asm.GetType(strTypeName, false, ignoreCase);
                    if (objectType != null)
                    {
                        addToTypeList(typeName, objectType);
                        return objectType;
                    }
                }
            }
            else
            {
                //Fourth attempt, it's a naked typename, so we have to search our
                //loaded assemblies for the first instance.  If successful, cache it.
                objectType = findTypeInAssemblies(typeParts[0], ignoreCase);
                if (objectType != null)
                {
                    addToTypeList(typeName, objectType);
                    return objectType;
                }
            }

            if (throwOnError) throw new TypeLoadException("No such type found: " + typeName);

            return null;
        }
        #endregion

        #region  Private Methods  ////////////////////////////////////////////////////
        /// <summary>
        /// Adds a type to the hybrid dictionary index containing cached type lookups
        /// </summary>
        /// <param name="typeName">  The type to add, specified as a string.</param>
        /// <param name="type">  The type to add.</param>
        private void addToTypeList(string typeName, Type type)
        {
            // The first type cached under a name is kept; later adds for the same key are ignored.
            if (!_typeList.Contains(typeName))
                _typeList.Add(typeName, type);
        }

        private Assembly findAssemblyByShortName(string shortName)
        {
            return findAssemblyByShortName(new AssemblyName(shortName));
        }
        /// <summary>
        /// Matches loaded assemblies by simple name only, case-sensitively; culture and public key
        /// are ignored. When several versions are loaded, the highest Version wins.
        /// </summary>
        private Assembly findAssemblyByShortName(AssemblyName assemblyName)
        {
            AssemblyName latestMatch = null;
            Assembly latestMatchAssembly = null;
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                AssemblyName otherName = new AssemblyName(asm.FullName);
                if (otherName.Name.Equals(assemblyName.Name))
                {
                    if (latestMatch == null)
                    {
                        latestMatch = otherName;
                        latestMatchAssembly = asm;
                    }
                    else if (otherName.Version > latestMatch.Version)
                    {
                        latestMatch = otherName;
                        latestMatchAssembly = asm;
                    }
                }
            }
            return latestMatchAssembly;
        }
        #endregion
        
        #region  Protected Methods  //////////////////////////////////////////////////
        /// <summary>
        /// Looks for a type in the assemblies already loaded in the app domain.
        /// </summary>
        /// <param name="typeName">  The name of the type to find.
        /// </param>
        /// <returns>  The Type, if found, otherwise null.
        /// </returns>
        protected virtual Type findTypeInAssemblies(string typeName, bool ignoreCase)
        {
            Type type;
            Assembly[] asmArray = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly asm in asmArray)
            {
                type = asm.GetType(typeName, false, ignoreCase);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
        #endregion
    }
}
