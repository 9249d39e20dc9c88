using System;
using System.IO;
using System.Linq;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Shop;
using QIPortal.Tests.Entities;
using TELVINIA.Utils;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Data;
using Xunit;
using AllowedLoginType = FENDANIA.Shop.ShopController.AllowedLoginType;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The checkout's payment choice as the site joins it: the payment, shipment and related rows of QIPortal.config,
	/// their factories on the tables of Portal_schema_shop.sql, and ShopController.PaymentShipment listing the payment
	/// methods a chosen shipment method allows.
	/// </summary>
	[Collection("EntityServices")]
	public class PaymentShipmentTests : EntityServicesTestBase
	{
		[Fact]
		public void PaymentsOfferedForAShipment_AreThoseRelatedToIt()
		{
			string cs = QIPortal.Tests.Extensions.PortalServices.Start().ConnectionString;
			ServiceContainer.SetCurrentContainerGetter(() => Services);
			ShopConfigurationTests.InstallShopSchema(cs);
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			var config = new XmlDocument();
			config.Load(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
			foreach (string prefix in new[] { "ShipmentMethod", "PaymentMethod", "RelatedPaymentShipmentMethod" })
			{
				var def = new EntityDefinition((XmlElement)config.SelectSingleNode("/Configuration/Entities/Entity[@Prefix='" + prefix + "']"), name => Type.GetType(name, false));
				Factories.AddFactory(def.EntityType, (IEntityFactory)Activator.CreateInstance(def.FactoryType, cs));
			}
			ICacheStore cache = PortalController.GetCache();
			foreach (string key in new[] { "QIShop.ShipmentMethods", "QIShop.PaymentMethods", "QIShop.RelatedPaymentShipmentMethods" })
				if (cache != null && cache.GetCachedItem(key) != null) cache.Remove(key);

			using (var sql = new SqlHelper(cs))
			{
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_ShipmentMethods] ([IC], [U], [Order], [AllowedLoginType], [ShipmentMethodName]) VALUES (1, 1, 1, 7, 'Courier'), (2, 1, 2, 7, 'Pickup')");
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_PaymentMethods] ([IC], [U], [Order], [AllowedLoginType], [PaymentMethodName]) VALUES (13, 1, 1, 7, 'Transfer'), (11, 1, 2, 7, 'Card'), (12, 1, 3, 7, 'Cash on delivery')");
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_RelatedPaymentShipmentMethods] ([ShipmentMethodIC], [ShipmentMethodU], [PaymentMethodIC], [PaymentMethodU]) VALUES (1, 1, 11, 1), (1, 1, 13, 1), (2, 1, 12, 1), (2, 1, 99, 1)");
			}

			var courier = (IQIShipmentMethod)ShopController.PaymentShipment.GetShipmentMethod(1, 1);
			var pickup = (IQIShipmentMethod)ShopController.PaymentShipment.GetShipmentMethod(2, 1);
			Assert.Equal("Pickup", pickup.ShipmentMethodName);
			Assert.Equal(new[] { "Card", "Transfer" }, ShopController.PaymentShipment.GetPaymentMethodsForShipments(new IShipmentMethod[] { courier }, AllowedLoginType.Any)
				.Cast<IQIPaymentMethod>().Select(m => m.PaymentMethodName).OrderBy(n => n));
			// a relation to a payment method that is gone is not offered
			Assert.Equal(new[] { "12,1" }, ShopController.PaymentShipment.GetRelatedShipmentPayments(pickup));
		}
		[Fact]
		public void ShipmentService_SavedAgain_KeepsOneRowWithTheNewLimit()
		{
			string cs = QIPortal.Tests.Extensions.PortalServices.Start().ConnectionString;
			ShopConfigurationTests.InstallShopSchema(cs);
			var goods = new QIGoods();
			goods["IC"] = 5L; goods["U"] = 1;
			using (var services = new QIShipmentServiceSQLFactory(cs))
			{
				foreach (decimal limit in new[] { 1000m, 2500m })
				{
					QIShipmentService service = services.CreateNewEntity();
					service["ShipmentMethodIC"] = 1L; service["ShipmentMethodU"] = 1; service["ShipmentGoodsItem"] = goods;
					service["LimitPrice"] = limit;
					services.SaveEntity(service);
				}
			}
			using (var sql = new SqlHelper(cs))
				Assert.Equal(2500m, Convert.ToDecimal(sql.ExecSqlScalar("SELECT SUM([LimitPrice]) FROM [dbo].[qi_ShipmentServices]")));
		}
	}
}
