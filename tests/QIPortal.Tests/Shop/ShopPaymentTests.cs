using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using FENDANIA.Portal;
using FENDANIA.Portal.Payments;
using FENDANIA.Portal.Payments.GoPay;
using FENDANIA.Portal.Payments.GPWebPay;
using FENDANIA.Portal.Payments.PayPal;
using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using FENDANIA.Portal.Events;
using FENDANIA.Shop;
using Moq;
using QIPortal.Tests.Entities;
using TELVINIA.Utils.Configuration;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// Online payments: the payment controller of the site's configuration with its providers, GP webpay's order
	/// request signed with the merchant's key and the gateway's signed reply checked with the gateway's certificate.
	/// </summary>
	[Collection("EntityServices")]
	public class ShopPaymentTests : EntityServicesTestBase
	{
		// A self-signed RSA key and certificate (openssl req -x509 -newkey rsa:1024; pkcs12 -export, password "test"),
		// standing for both the merchant's and the gateway's key.
		private const string KeyPfx = "MIIGCQIBAzCCBc8GCSqGSIb3DQEHAaCCBcAEggW8MIIFuDCCArcGCSqGSIb3DQEHBqCCAqgwggKkAgEAMIICnQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQIRBZaK/QW0ZMCAggAgIICcAYzphD9URXhm8Ghj8eWs8X55Htj8CuQvY4sgODxk/DtnuqLSNVPssA868yuq8R6qnoqRijOWvczf0FM4iZ0AacdOE8f8oNf01N7kx8zHxZYzk+Oq0tEdlrFj4zAxVFpkR90FexT0IvfLG8tID7rHhGskbEEwGh1vaTbX5uZOENBfBYED8CV/V/eVFVDvSaBeTGZ3WSji1zHcCRC1pv4iYVwEShReJxX8hqUs/lmftGnBSpt29O9ZsU3HSKAnZIQ6hp2aTl66lWOi9Xg9r+uyf8O2fmRrO+/E4s5jxQW4OOphTX9XPvWD0wUyQJ4EsmYPp2GxtnqUmni5EmRipOUgecnky/QM8s7/WVCaoUEn/VdvlxfbGfR+RO8Pj9SR8VzdcAGTY4Jpox6EyE0ejCi7ALQOz02L4umfwLP5vTIzH1kP54UhIEicKzuZVnT/bB9IItY9K84Htbo+ua8TpdFXPr/Xgaf+CYSYu7/qJXg7j03HbK6DtwALd5V2Vnx6YGmR9w1IofkUsGUt6t5jc08uUYmAwRH5NbwWMj78G9Etf9RE+z6MYLGe8oM+WvscfzG3zPFq60SRBp2yQimxWKJHeKZB1pUKctKguGTx4QSB9X4fAN06Z4yUmZBnQ9mm365fZ/N2nCc8LvlZZz/Vt3TtcFU8xQ6iIOU0OFy472qpfVbCkuHxn1F2K5z0ypsJZ4VxTM83xtZ4lFjJfubXu45pmOIBmdbojZZIrch/k4IjJ9EnP7CX3IS/EAUl4T8K2VVaF3aiw1bZ1WJxRWjvSKbvqB4GwOi+v91P+uwGRWgW4Ix7ag/VzgJ48oA3i3VsJ0DxDCCAvkGCSqGSIb3DQEHAaCCAuoEggLmMIIC4jCCAt4GCyqGSIb3DQEMCgECoIICpjCCAqIwHAYKKoZIhvcNAQwBAzAOBAju9pPeZI1YswICCAAEggKAoiZco9SAvN6UiTLapTPTxzR3O469yym23RF1t5kk0FBAIlmY1E0W3bo236IsI6HpGv1yCRE1FQdyDL9KSZMx0QccC6ZGx+LiAcUMErjsi7k3E3Pf5M/T9sTs1nze3WJBjxkmr1wpAyL4GcpiqgLTpITdTycE5fmg6QLbyrh+6tdvE5FV5xz2cx7z2vU9Kh0iaxZ9DdrXoBa1xltByNuqjEDydyNTWPvxWKvbj2fmmD/AFGzHFdTrcxbDYqYRNBhDuGlMkJevncpZiHq4Vr8sGAkjrqIVhQnSwUsOWuk3DUuUbdLlnsUEDJo8G2qDoyHpR9n0n0j/ozPrI1RGR/+oiH9V090g3QsmWSDnvUEtzjTxJ86kZajIGFnQhEsdzqcYWN+nGamghpNOY33fO1H3X7qa5HcIgljeMX7QKTMMFDly/2MKFyJitxvaDlBQ9wJWoGWaMbgBNPWxuI81EjIKN9NkX6eSAltTNWjwEvfzDyLkzXuvH0lHYn2otF7RvXAPCVYjGT9BgQbPF3dsgYHYNOKHTsdZuPECoxsAdPCxuAO+GBSyK3Pe5Kdx0hvq3ESZW+yB9VS+gOS9fz1nCEfwC8joh6/zefSBmX+fb5vUyhOyBQl5yV1JFyUzm9/F2zw/1TSMsXo3pZ5si0UQaCzsRTpt1wtnPm/Q/Iw+uhBx79p4NRGXq6R1GYHRB3SKGiS9LSh1Tzrs8XXSGTOmjbpRhbGUaHDd44qbVOmd+llQVYtRsEj4wdaW9WkEqzbhALLzWf26vrmEM7dySkkVQy2mQ/xbpMEVxYhIXrx+jFpCJTFQXhaBXtODcXLsR1KYFU82mPAP3fn04G087iKzA/UR9TElMCMGCSqGSIb3DQEJFTEWBBRy6hIi+Ea+NrtGhAvj+uK/P4hRyjAxMCEwCQYFKw4DAhoFAAQUnTa87uKVsAWFSn4fM2tNheuve+IECLVKVnP2V1QeAgIIAA==";
		private const string CertificateDer = "MIICDDCCAXWgAwIBAgIUC6z767MsVTfQ/EZCjXSQeUQT174wDQYJKoZIhvcNAQELBQAwGDEWMBQGA1UEAwwNZ3B3ZWJwYXktdGVzdDAeFw0yNjEyMTQwMjAwNDdaFw0zNjEyMTEwMjAwNDdaMBgxFjAUBgNVBAMMDWdwd2VicGF5LXRlc3QwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBANGzGp/bSC//OCWUGaBcLuYSDvShWOTM9/uNG6mmCUkGtDzSfoMt0Hj5CWxQNwhYYZo+BOy1zJ1weOQOKQeBZqK+VqhIWPamd02rMKDQAIzZjSdBsgoyYx+bhTe5TK1YvgRpdOF9h/V9JcZXJr5irCuyNxlWG3XCLDmWeqpaFak5AgMBAAGjUzBRMB0GA1UdDgQWBBQ1idpaWpPS641EpB+YERyGxHGEuDAfBgNVHSMEGDAWgBQ1idpaWpPS641EpB+YERyGxHGEuDAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAFQJs650BHrLVs9yVBSWc20EJ3YTz8Rd1FP6tMhJcCJcXtiRBo4MpZVLOdkPQWELK+Ort2UAVkEiBwGhJgKJtps8Y60YRcEVFdMQ9M9aN7kEgap8wD/lSGJw02g/3DmoOTLSvf6mlNb6xuV4GoI0rryF8CcbrqrY3oGxiRiE8qSq";

		private static byte[] key { get { return Convert.FromBase64String(KeyPfx); } }
		private static byte[] certificate { get { return Convert.FromBase64String(CertificateDer); } }

		[Fact]
		public void PaymentController_OfTheSiteConfiguration_GivesEachProviderByItsType()
		{
			var element = siteEntity("OnlinePaymentController");
			var definition = new EntityDefinition(element, name => Type.GetType(name, false));
			Assert.True(definition.RegisterAsService);
			Assert.Equal(typeof(IOnlinePaymentController), definition.EntityType);

			// the providers listen to the application's events (payment methods synchronised, order completing)
			if (ServiceContainer.ApplicationServiceContainer.GetService<IAppEventsController>() == null)
				ServiceContainer.ApplicationServiceContainer.AddService(typeof(IAppEventsController), new AppEventsController());
			var controller = new OnlinePaymentController(new ServiceContainer(false), definition);

			// PayPalIPN.aspx asks for the PayPal provider by its exact type
			Assert.IsType<PayPalProvider>(controller.GetProvider(typeof(PayPalProvider)));
			Assert.IsType<GPWebPayProvider>(controller.GetProvider(typeof(GPWebPayProvider)));
			Assert.IsType<GoPayProvider>(controller.GetProvider(typeof(GoPayProvider)));
			Assert.Null(controller.GetProvider(typeof(string)));
		}

		[Fact]
		public void GoPay_PaymentOfAnOrder_IsCreatedAtTheGateway_AndAnswersUnpaid()
		{
			string cs = QIPortal.Tests.Extensions.PortalServices.Start().ConnectionString;
			ServiceContainer.SetCurrentContainerGetter(() => Services);
			ShopConfigurationTests.InstallShopSchema(cs);
			Factories.AddFactory(typeof(IOrder), new QIOrderSQLFactory(cs));
			Factories.AddFactory(typeof(IOrderItem), new QIOrderItemSQLFactory(cs));
			// the installation's data key, which keeps the merchant's secret (qidata.bin beside the site; here there is no site)
			var dataKey = typeof(FENDANIA.Portal.Security.AesQI).GetField("encKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			if (dataKey.GetValue(null) == null) dataKey.SetValue(null, QIPortal.Tests.Portal.InstallerTests.NewDataKey());
			// the shop's GoPay payment method (payment type 2) with the merchant's credentials
			var method = new QIPaymentMethod();
			method["IC"] = 31L; method["U"] = 1; method["PaymentType"] = 2;
			method["PaymentConfiguration"] = "<PaymentConfiguration><ClientId>shop</ClientId><ClientSecret>"
				+ new FENDANIA.Portal.Security.AesQI().Encrypt("secret") + "</ClientSecret><GoId>8123456789</GoId></PaymentConfiguration>";
			var methods = new Mock<IEntityFactory>();
			methods.Setup(f => f.GetEntities<IPaymentMethod>("PaymentType", 2, null, 1)).Returns(new IPaymentMethod[] { method });
			Factories.AddFactory(typeof(IPaymentMethod), methods.Object);
			// the gateway's address as the settings name it
			var config = new Mock<IConfigManager>();
			config.Setup(c => c.GetValue("GoPay", "Url")).Returns("http://127.0.0.1/gopay/api");
			config.Setup(c => c.GetValue((string)null, "ApplicationRoot")).Returns("http://127.0.0.1/shop/");
			var configField = typeof(PortalController).GetField("_configManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			configField.SetValue(null, config.Object);
			var definition = new EntityDefinition(siteEntity("OnlinePaymentController"), name => Type.GetType(name, false));
			try
			{
				var order = new QIOrder();
				order["InternalID"] = Guid.NewGuid(); order["PaymentMethodIC"] = 31L; order["PaymentMethodU"] = 1;
				order["Currency"] = "CZK"; order["PaymentNumber"] = "2026000042"; order["FinalPriceInclVAT"] = 1210m;
				using (var orders = new QIOrderSQLFactory(cs)) orders.SaveEntity(order);

				// the payment controller hands out GoPay for the order's payment method
				IOnlinePaymentProvider provider = new OnlinePaymentController(new ServiceContainer(false), definition).GetProvider(order);
				Assert.IsType<GoPayProvider>(provider);
				Assert.StartsWith("http://127.0.0.1/gopay/api/gw/", provider.GetSendOrderUrl(order));
				Assert.False(string.IsNullOrEmpty(order.PaymentTransactionID));

				// the gateway has the payment created, not paid: the order waits for its payment
				provider.CheckPaymentStatus(order);
				using (var orders = new QIOrderSQLFactory(cs))
				{
					IQIOrder stored = orders.GetEntities("InternalID", order.InternalID).Single();
					Assert.Equal(order.PaymentTransactionID, stored.PaymentTransactionID);
					Assert.Equal((int)PaymentStatus.Pending, stored.PaymentStatus);
					Assert.Equal("CREATED", stored.PaymentExternalStatus);
				}
			}
			finally
			{
				configField.SetValue(null, null);
			}
		}

		private static XmlElement siteEntity(string prefix)
		{
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			var config = new XmlDocument();
			config.Load(Path.Combine(repo, "site", "Modules", "QIPortal", "QIPortal.config"));
			return (XmlElement)config.SelectSingleNode("/Configuration/Entities/Entity[@Prefix='" + prefix + "']");
		}

		[Fact]
		public void GPWebPay_OrderRequestCarriesTheSignatureOfItsFields_AndTheSignedReplyIsAccepted()
		{
			string url = Muzo.CreateOrderExt("http://localhost/gpwebpay/order.do", "http://localhost/shop/reply", key, "test",
				"1234567", "42", "12990", "203", "1", "2024001", " Zboží ", "md-1", "Jan", "jan@example.org");

			var query = HttpUtility.ParseQueryString(new Uri(url).Query);
			Assert.Equal("CREATE_ORDER", query["OPERATION"]);
			Assert.Equal("Zboží", query["DESCRIPTION"]);
			string signed = string.Join("|", "1234567", "CREATE_ORDER", "42", "12990", "203", "1", "2024001",
				"http://localhost/shop/reply", "Zboží", "md-1", query["ADDINFO"]);
			Assert.True(Signing.Verify(signed, query["DIGEST"], certificate));

			string reply = "CREATE_ORDER|42|2024001|md-1|0|0|OK";
			string digest = Signing.Sign(reply, key, "test"), digest1 = Signing.Sign(reply + "|1234567", key, "test");
			Assert.True(Muzo.ReceiveReplyExt(certificate, "42", "2024001", "md-1", "0", "0", "OK", digest, "1234567", digest1));
		}

		[Fact]
		public void GPWebPay_OrderDescription_IsSentInAsciiAndCutTo125Characters()
		{
			Assert.Equal("Zidle c. 5 - dub", GPWebPaySupp.FixDescription(" Židle č. 5 – dub "));
			string longName = new string('ř', 200);
			Assert.Equal(new string('r', 125), GPWebPaySupp.FixDescription(longName));
		}

		[Fact]
		public void GPWebPay_ReplyWithAChangedField_AnotherMerchantsDigestOrNoSignature_IsRefused()
		{
			string reply = "CREATE_ORDER|42|2024001|md-1|0|0|OK";
			string digest = Signing.Sign(reply, key, "test"), digest1 = Signing.Sign(reply + "|1234567", key, "test");

			// the gateway said PRCODE 0; a reply claiming 14 (or leaving out MD) no longer matches the digest
			Assert.False(Muzo.ReceiveReplyExt(certificate, "42", "2024001", "md-1", "14", "0", "OK", digest, "1234567", digest1));
			Assert.False(Muzo.ReceiveReplyExt(certificate, "42", "2024001", null, "0", "0", "OK", digest, "1234567", digest1));
			// DIGEST1 binds the reply to the merchant number
			Assert.False(Muzo.ReceiveReplyExt(certificate, "42", "2024001", "md-1", "0", "0", "OK", digest, "7654321", digest1));
			// no DIGEST: the gateway has not answered
			Assert.False(Muzo.ReceiveReplyExt(certificate, "42", "2024001", "md-1", "0", "0", "OK", "", "1234567", digest1));
		}
	}
}
