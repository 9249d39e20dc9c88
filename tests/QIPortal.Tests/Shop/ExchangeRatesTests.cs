using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.Shop;
using QIPortal.Tests.Entities;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// Currency conversion through the exchange rates controller: the rates of qi_ExchangeRates (read once and cached),
	/// chosen by currencies and rate type, multiplied or divided as the rate says and rounded to its precision; the cache
	/// is dropped when the "ExchangeRates" synchronization finishes.
	/// </summary>
	[Collection("EntityServices")]
	public class ExchangeRatesTests : EntityServicesTestBase
	{
		private readonly SqlHelper _sql;

		public ExchangeRatesTests()
		{
			string cs = PortalServices.Start().ConnectionString;
			TELVINIA.Utils.ServiceContainer.SetCurrentContainerGetter(() => Services);
			ShopConfigurationTests.InstallShopSchema(cs);
			Factories.AddFactory(typeof(IExchangeRate), new QIExchangeRateSQLFactory(cs));
			_sql = new SqlHelper(cs);
			// EUR to CZK: business 25.37 (to 2 places, rounded up), accounting 24.5 (whole crowns); CZK to EUR divides by 25.
			_sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_ExchangeRates] ([IC], [U], [RateType], [RoundingPrecisionExclVAT], [RoundingMethod], [CalculationMethod], "
				+ "[InitialCurrency], [TargetCurrency], [ExchangeRate], [NumberTargetCurrUnits]) VALUES "
				+ "(1, 1, 1, -2, 1, 0, 'EUR', 'CZK', 25.37, 1), (2, 1, 0, 0, 0, 0, 'EUR', 'CZK', 24.5, 1), (3, 1, 1, -2, 0, 1, 'CZK', 'EUR', 25, 1)");
		}

		[Fact]
		public void ConvertValue_ByTheRateOfTheCurrenciesAndType_RoundedAsTheRateSays()
		{
			var rates = new QIExchangeRatesController();
			decimal converted;

			Assert.True(rates.ConvertValue(9.99m, "EUR", "CZK", out converted));
			Assert.Equal(253.45m, converted); // 253.4463 rounded up to hundredths
			Assert.True(rates.ConvertValue(9.99m, "EUR", "CZK", ExchangeRateTypes.Accounting, out converted));
			Assert.Equal(245m, converted); // 244.755 to whole crowns
			Assert.True(rates.ConvertValue(100m, "CZK", "EUR", out converted));
			Assert.Equal(4m, converted);
			Assert.True(rates.ConvertValue(7m, "czk", "CZK", out converted));
			Assert.Equal(7m, converted);
		}

		[Fact]
		public void NoRate_GivesFalse_AndAFinishedRatesSyncReadsTheNewRates()
		{
			var rates = new QIExchangeRatesController();
			decimal converted;
			Assert.False(rates.ConvertValue(10m, "EUR", "USD", out converted));
			Assert.Equal(0m, converted);

			_sql.ExecSqlNonQuery("UPDATE [dbo].[qi_ExchangeRates] SET [ExchangeRate] = 26 WHERE [IC] = 1");
			rates.ConvertValue(1m, "EUR", "CZK", out converted);
			Assert.Equal(25.37m, converted); // still the cached rate
			PortalController.Events.Invoke<ISyncStatusChangedEvent>(new SyncStatusChangedEvent(null, "Goods", 1, "1", ProcessStatus.Finished));
			rates.ConvertValue(1m, "EUR", "CZK", out converted);
			Assert.Equal(25.37m, converted);
			PortalController.Events.Invoke<ISyncStatusChangedEvent>(new SyncStatusChangedEvent(null, "ExchangeRates", 1, "1", ProcessStatus.Finished));
			rates.ConvertValue(1m, "EUR", "CZK", out converted);
			Assert.Equal(26m, converted);
		}
	}
}
