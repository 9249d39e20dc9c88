using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using Moq;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;

namespace QIPortal.Tests.Extensions
{
	/// <summary>
	/// The application services the portal's static parts read, as the portal's start registers them: events, cache,
	/// persistence over the SQL Server stand-in (qi_UserSettings), and the UI texts the portal's static fields look up
	/// (no texts defined, so every text is its default). These tests share the static containers with the entity
	/// tests, so they run in their collection.
	/// </summary>
	public static class PortalServices
	{
		static readonly object _sync = new object();
		static StandIn _db;

		public static StandIn Start()
		{
			lock (_sync)
			{
				ServiceContainer.SetCurrentContainerGetter(null);
				if (_db != null) return _db;
				_db = new StandIn();
				using (var sql = new SqlHelper(_db.ConnectionString))
				{
					sql.ExecSqlNonQuery("IF OBJECT_ID(N'[dbo].[qi_UserSettings]') IS NOT NULL DROP TABLE [dbo].[qi_UserSettings]");
					sql.ExecSqlNonQuery("CREATE TABLE [dbo].[qi_UserSettings] ([Name] nvarchar(255) NOT NULL, [ID] nvarchar(255) NULL, [UserID] nvarchar(255) NULL, "
						+ "[Value] nvarchar(max) NULL, [CreateDate] datetime NULL, [ExpirationDate] datetime NULL)");
				}
				var sc = ServiceContainer.ApplicationServiceContainer;
				var factories = sc.GetService<IEntityFactoriesManager>();
				if (factories == null)
				{
					factories = new EntityFactoriesManager();
					sc.AddService(typeof(IEntityFactoriesManager), factories);
				}
				factories.AddFactory(typeof(IUIText), new Mock<IEntityFactory>().Object);
				if (sc.GetService<IAppEventsController>() == null) sc.AddService(typeof(IAppEventsController), new AppEventsController());
				if (sc.GetService<ICacheStore>() == null) sc.AddService(typeof(ICacheStore), new HashtableCacheStore());
				if (sc.GetService<IPortalPersistence>() == null) sc.AddService(typeof(IPortalPersistence), new PortalPersistence());
				PortalController.Settings.ConnectionString = _db.ConnectionString;
				return _db;
			}
		}
	}
}
