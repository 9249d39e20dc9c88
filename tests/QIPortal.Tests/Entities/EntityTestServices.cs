using System;
using FENDANIA.Portal;
using FENDANIA.Shop;
using TELVINIA.Utils;
using Xunit;

namespace QIPortal.Tests.Entities
{
	/// <summary>
	/// The entity tests share the static current service container, so they run one at a time.
	/// </summary>
	[CollectionDefinition("EntityServices", DisableParallelization = true)]
	public class EntityServicesCollection { }

	/// <summary>
	/// Gives each test a fresh current service container holding the factory and mapper registries.
	/// </summary>
	public abstract class EntityServicesTestBase : IDisposable
	{
		protected readonly ServiceContainer Services = new ServiceContainer(false);
		protected readonly EntityFactoriesManager Factories = new EntityFactoriesManager();
		protected readonly EntityPropertyMappingManager Mappers = new EntityPropertyMappingManager();

		protected EntityServicesTestBase()
		{
			Services.AddService(typeof(IEntityFactoriesManager), Factories);
			Services.AddService(typeof(IEntityPropertyMappingManager), Mappers);
			ServiceContainer.SetCurrentContainerGetter(() => Services);
		}

		public void Dispose()
		{
			ServiceContainer.SetCurrentContainerGetter(null);
		}
	}

	/// <summary>
	/// Goods for the tests: the IGoods properties in the entity's property bag.
	/// </summary>
	public class TestGoods : EntityBase, IGoods
	{
		public TestGoods()
		{
			propertiesList.AddRange(new[] { "InternalID", "Name", "EAN", "ShortNote", "Description", "SupplierID", "SupplierPrice",
				"PromotionPriceExclVAT", "PromotionPriceInclVAT", "BasicPriceExclVAT", "BasicPriceInclVAT", "VATPct",
				"MeasurementUnitId", "GoodsType" });
		}

		public string Name { get { return GetPropertyWithNoCheck<string>("Name"); } set { SetPropertyWithNoCheck("Name", value); } }
		public string EAN { get { return GetPropertyWithNoCheck<string>("EAN"); } set { SetPropertyWithNoCheck("EAN", value); } }
		public string ShortNote { get { return GetPropertyWithNoCheck<string>("ShortNote"); } set { SetPropertyWithNoCheck("ShortNote", value); } }
		public string Description { get { return GetPropertyWithNoCheck<string>("Description"); } set { SetPropertyWithNoCheck("Description", value); } }
		public string SupplierID { get { return GetPropertyWithNoCheck<string>("SupplierID"); } set { SetPropertyWithNoCheck("SupplierID", value); } }
		public decimal SupplierPrice { get { return GetPropertyWithNoCheck<decimal>("SupplierPrice"); } set { SetPropertyWithNoCheck("SupplierPrice", value); } }
		public decimal PromotionPriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("PromotionPriceExclVAT"); } set { SetPropertyWithNoCheck("PromotionPriceExclVAT", value); } }
		public decimal PromotionPriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("PromotionPriceInclVAT"); } set { SetPropertyWithNoCheck("PromotionPriceInclVAT", value); } }
		public decimal BasicPriceExclVAT { get { return GetPropertyWithNoCheck<decimal>("BasicPriceExclVAT"); } set { SetPropertyWithNoCheck("BasicPriceExclVAT", value); } }
		public decimal BasicPriceInclVAT { get { return GetPropertyWithNoCheck<decimal>("BasicPriceInclVAT"); } set { SetPropertyWithNoCheck("BasicPriceInclVAT", value); } }
		public int VATPct { get { return GetPropertyWithNoCheck<int>("VATPct"); } set { SetPropertyWithNoCheck("VATPct", value); } }
		public object MeasurementUnitId { get { return GetPropertyWithNoCheck("MeasurementUnitId"); } set { SetPropertyWithNoCheck("MeasurementUnitId", value); } }
		public int GoodsType { get { return GetPropertyWithNoCheck<int>("GoodsType"); } set { SetPropertyWithNoCheck("GoodsType", value); } }

		public bool Equals(IGoods goods)
		{
			return InternalIDEquals(goods);
		}
	}
}
