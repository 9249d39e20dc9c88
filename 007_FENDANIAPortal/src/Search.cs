using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
	partial class PortalController
	{
		public partial class Search
		{
			static object _syncLock = new object();

			/// <summary>
			/// Holds fields that are by default used for search.
			/// Search provider may override this.
			/// </summary>
			static readonly IDictionary<string, IList<string>> _defaultFullTextAttrs = new Dictionary<string, IList<string>>{
				{ "goods", new[] {"Name", "ShortName", "Code", "Description", "ShortNote"}},
				{ "ticket", new[] { "TicketNumber", "CustomerName", "Subject" } },
				{ "ticketdesc", new[] {"UserName", "Description"} },
				{ "goodsgroup", new[] {"GroupCode", "GroupName", "GroupShortName", "GroupDescription", "GroupShortDescription"} },
				{ "postgroup", new [] { "GroupName", "GroupShortName", "GroupDescription", "GroupShortDescription" } },
				{ "function", new[] {"Name", "ShortName", "Description", "ShortDescription", "LongText"} }
			};

			/// <summary>
			/// Holds kind of all fields that will need to go into full text index.
			/// There are fields from default providers, fields from default configuration
			/// and fields that providers override.
			/// </summary>
			private static IList<string> _allFullTextAttrs = null;

			static Search()
			{
				PortalController.Events.AddGlobalHandler<FENDANIA.Portal.Events.IConfigManagerInitializedEvent>(configManagerInitialized);

				bool indexOnStartup = TELVINIA.Utils.Tools.ToBool(PortalController.Configuration.GetConfigurationValue(null, "RebuildFullTextIndexesOnStartup", "1"));
				if (indexOnStartup)
				{
					RebuildAllIndexes(false);
				}
			}

			private static void configManagerInitialized(FENDANIA.Portal.Events.IConfigManagerInitializedEvent appevent)
			{
				lock (Search._syncLock)
				{
					_allFullTextAttrs = null;
				}
			}

			/// <summary>
			/// This should be called ONLY from Global Module or once total per application instance.
			/// When such function is executed on the frontend pool application it causes the lock on full text index.
			/// </summary>
			/// <param name="waitForFinish"></param>
			public static void RebuildAllIndexes(bool waitForFinish = false)
			{
				var wh = waitForFinish ? new ManualResetEvent(false) : null;

				ThreadPool.QueueUserWorkItem(delegate
				{
					foreach (var p in GetAllProviders())
					{
						try
						{
							PortalController.Logging.LogItem(LogItemTypes.Information, "PortalController.Search", null, "Reindexing: " + p.EntityType.Name);
							p.ReIndex();
							PortalController.Logging.LogItem(LogItemTypes.Information, "PortalController.Search", null, "Finished reindexing: " + p.EntityType.Name);
						}
						catch (Exception ex)
						{
							PortalController.Logging.LogException(ex, "Startup fulltext reindex", p.EntityType?.Name);
						}
					}

					wh?.Set();
				});

				if (waitForFinish)
				{
					wh.WaitOne();
					wh.Dispose();
				}
			}

			public static void DeleteIndexes(FunctionModule fm)
			{
				DirectoryInfo di = new DirectoryInfo(PortalController.Settings.GetFullTextPhysicalDirectory(fm));
				if (di.Exists)
				{
					TELVINIA.Utils.Extensions.FileExtensions.DeleteFiles(di, "*.*");
				}
			}

			/// <summary>
			/// Enumerates all search providers in the application. THis is a helper for
			/// e.g. reindex operations.
			/// </summary>
			/// <returns></returns>
			public static IEnumerable<IEntitySearchProvider> GetAllProviders()
			{
				// first straight search in application assemblies
				var types = PortalController.Entity.GetEntityDefinitionsOfSubclass(typeof(IEntitySearchProvider));

				var toRet = new List<IEntitySearchProvider>();
				foreach (var t in types)
				{
					var provider = PortalController.GetService(t.EntityType) as IEntitySearchProvider;
					if (provider != null)
					{
						toRet.Add(provider);
					}
				}

				return toRet;
			}

			public static IEntitySearchProvider GetProviderForEntity<T>() where T : IEntity
			{
				return GetAllProviders().SingleOrDefault(x => x.EntityType == typeof(T));
			}

			public static IEntitySearchProvider GetProviderForEntity(Type entityType)
			{
				return GetAllProviders().SingleOrDefault(x => x.EntityType == entityType);
			}
		}
	}
}
