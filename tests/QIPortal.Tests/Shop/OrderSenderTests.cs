using System;
using System.Collections.Generic;
using System.Reflection;
using FENDANIA.Portal;
using FENDANIA.Shop;
using Moq;
using QIPortal.Tests.Entities;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The order sender's choice of the orders to send to the QI system: new ones, and failed ones only until they were
	/// tried five times (a resend command resets the count); each attempt is counted on the order.
	/// </summary>
	[Collection("EntityServices")]
	public class OrderSenderTests : EntityServicesTestBase
	{
		private readonly Dictionary<string, string> _config = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		[Fact]
		public void SendOrders_TriesNewOrdersAndFailedOnesUnderTheRetryLimit_CountingEachAttempt()
		{
			string cs = PortalServices.Start().ConnectionString;
			TELVINIA.Utils.ServiceContainer.SetCurrentContainerGetter(() => Services);
			var config = new Mock<IConfigManager>();
			config.Setup(c => c.GetValue(It.IsAny<string>(), It.IsAny<string>()))
				.Returns((string section, string key) => _config.TryGetValue((section ?? "") + "|" + key, out string v) ? v : null);
			typeof(PortalController).GetField("_configManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, config.Object);
			_config["|UrlWSIS"] = "http://127.0.0.1:9/QIService"; // the QI system's address: here no user account is found before it is called
			ShopConfigurationTests.InstallShopSchema(cs);
			Factories.AddFactory(typeof(IOrder), new QIOrderSQLFactory(cs));
			Factories.AddFactory(typeof(IUser), new Mock<IEntityFactory>().Object);

			Guid fresh = Guid.NewGuid(), failed = Guid.NewGuid(), givenUp = Guid.NewGuid();
			using (var sql = new SqlHelper(cs))
			{
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Orders] ([InternalID], [LoginIC], [LoginU], [RegistrationDate], [ProcessStatus], [SyncRetryCount]) VALUES "
					+ $"('{fresh}', 7, 1, '2026-01-01', 0, NULL), ('{failed}', 7, 1, '2026-01-02', 4, 4), ('{givenUp}', 7, 1, '2026-01-03', 3, 5)");

				new QIOrderSender().SendOrders();

				// Tried: the login account is missing, so both end in status 6 with one more attempt counted.
				Assert.Equal("6/1", row(sql, fresh));
				Assert.Equal("6/5", row(sql, failed));
				Assert.Equal("3/5", row(sql, givenUp));
			}
		}

		private static string row(SqlHelper sql, Guid id)
		{
			return Convert.ToString(sql.ExecSqlScalar($"SELECT CONCAT([ProcessStatus], '/', [SyncRetryCount]) FROM [dbo].[qi_Orders] WHERE [InternalID] = '{id}'"));
		}
	}
}
