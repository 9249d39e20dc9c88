/*
 * Scans assembly files for public non-interface types assignable to a given type and turns the
 * resulting assembly-qualified names back into Type objects. GetTypeNames expands a
 * directory-and-mask path into files. It then runs the scan either in this domain or in a
 * temporary AppDomain that is unloaded afterwards. GetTypes resolves the names, loading the owning
 * .dll or .exe from the scanned directory when Type.GetType cannot find them.
 */
namespace TELVINIA.Utils
{
	using System;
	using System.Reflection;
	using System.Collections;
	using System.Xml.Serialization;
	using System.IO;

	/// <summary>
	/// Deriving from MarshalByRefObject lets an instance created in another AppDomain be reached
	/// through a proxy, so the scan runs inside that domain.
	/// </summary>
	public class DLLDiscovery : System.MarshalByRefObject
	{
		internal string[] FindDLLsByType(Type typeToFind, string[] assemblies)
		{			
			Guid profilingId = Diagnostics.Profiling.Begin(this,"FindDLLsByType");
			ArrayList providers = new ArrayList();
			for (int i=0;i<assemblies.Length;i++)
			{
				string dll=assemblies[i];
				try
				{
					Assembly asm=Assembly.LoadFrom(dll);
					Type[] types=asm.GetExportedTypes();
					foreach(Type t in types)
					{
						// IsAssignableFrom keeps the type itself, subclasses and implementers;
						// only interfaces are then dropped, so abstract classes stay in the
						// result.
						if (typeToFind.IsAssignableFrom(t))
						{
							if (!t.IsInterface)
								providers.Add(t.AssemblyQualifiedName);
						}
					}
				}
				catch(System.BadImageFormatException exc1)
				{
					// Only bad images, type-load failures and missing files are traced and
					// skipped; any other exception leaves the method.
					System.Diagnostics.Trace.WriteLine(exc1.GetType().ToString()+" : "+exc1.Message);
				}
				catch(System.TypeLoadException exc2)
				{
					System.Diagnostics.Trace.WriteLine(exc2.GetType().ToString()+" : "+exc2.Message);
				}
				catch(System.IO.FileNotFoundException exc3)
				{
					System.Diagnostics.Trace.WriteLine(exc3.GetType().ToString()+" : "+exc3.Message);
				}
			}
			Diagnostics.Profiling.End(profilingId);
			return providers.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Получить имена типов, поддерживающих определенный интерфейс.
		/// </summary>
		/// <param name="basicType">Interface</param>
		/// <param name="filePathAndMask">Путь и маска имени сборки.</param>
		/// <param name="useOtherDomain">Загружать во внешний AppDomain?</param>
		/// <returns>Найденные типы.</returns>
		public static string[] GetTypeNames(System.Type basicType, string filePathAndMask, bool useOtherDomain)
		{
			// For C:\plugins\*.dll the directory is C:\plugins and the mask is *.dll, and
			// Directory.GetFiles returns the matching full paths.
			string dllPath = System.IO.Path.GetDirectoryName(filePathAndMask);
			string mask = System.IO.Path.GetFileName(filePathAndMask);
			
			string[] dlls = System.IO.Directory.GetFiles(dllPath, mask);
			return GetTypeNames(basicType, dlls, useOtherDomain);			
		}

		public static string[] GetTypeNames(Type basicType, string[] assemblies, bool useOtherDomain)
		{
			string[] typeNames;
			if(useOtherDomain) {
				System.AppDomain domain = System.AppDomain.CreateDomain("Common.DLLDiscovery");
				// The object is created by assembly and type name in the new domain, so the scan
				// runs there and only the string array comes back; unloading the domain then
				// unloads the assemblies the scan loaded into it.
				DLLDiscovery dllDisc = (DLLDiscovery)domain.CreateInstanceAndUnwrap("PL.Common", "TELVINIA.Utils.DLLDiscovery");
				typeNames = dllDisc.FindDLLsByType(basicType, assemblies);
				System.AppDomain.Unload(domain);
			} else {
				typeNames = new DLLDiscovery().FindDLLsByType(basicType, assemblies);
			}
			return typeNames;
		}
		public static Type[] GetTypes(Type basicType, string filePathAndMask, bool useOtherDomain)
		{
			string[] typeNames = GetTypeNames(basicType, filePathAndMask, useOtherDomain);
			// The names are resolved in the calling domain, with the mask's directory as the place
			// to look for their files.
			return GetTypes(System.IO.Path.GetDirectoryName(filePathAndMask), typeNames);
		}

		public static Type[] GetTypes(string path, string[] typeNames)
		{
			ArrayList list = new ArrayList();
			if (!path.EndsWith("\\") && !path.EndsWith("/"))
				path += "\\";
			for (int i=0; i<typeNames.Length; i++)
			{
				Type type = Type.GetType(typeNames[i]);
				if(type == null) {
					string[] typeParts = typeNames[i].Split(',');					
					string assemblyFilePath = path.Trim() + typeParts[1].Trim() + ".dll";
					Assembly assembly;
					if (File.Exists(assemblyFilePath))
						assembly = Assembly.LoadFrom(assemblyFilePath);
					else {
						assemblyFilePath = path.Trim() + typeParts[1].Trim() + ".exe";
						assembly = Assembly.LoadFrom(assemblyFilePath);
					}
					type = assembly.GetType(typeParts[0]);
				}
				// Names that are still unresolved are left out, so the result can be shorter than
				// typeNames.
				if (type != null)
					list.Add(type);
			}
			return list.ToArray(typeof(Type)) as Type[];
		}
	}
}
