/*
 * Saves QIOrganization entities through the SQL entity factory base, using the Organizations table
 * and the entity's extended property list. Before each save it fills a few column defaults and,
 * under a lock, may switch the shared updateOnly flag for that one save. It also widens the set of
 * columns allowed to hold null.
 */
using System;
using System.Data.SqlClient;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
	public class QIOrganizationSQLFactory
		: QIEntitySQLFactoryBase<QIOrganization>
	{
		private IEntity _instance = null;
		private readonly string _sqlTableName = "Organizations";
		private IEntityPropertyMapper mapper = null;

		public QIOrganizationSQLFactory()
		{
			initialize();
		}

		public QIOrganizationSQLFactory(SqlConnection connection)
			: base(connection)
		{
			initialize();
		}

		public QIOrganizationSQLFactory(String connectionString)
			: base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize(_sqlTableName, QIOrganization.EntityProperties);
		}

		protected override bool supportsExtendedColumns
		{
			get { return true; }
		}

		protected override String[] entityMappings
		{
			get
			{
				// Resolves the IOrganization property mapper once. Without a mapper, the
				// persistable names of a created entity instance are used instead. The result is
				// stored in entityMappingList, which the base getter returns.
				if (mapper == null || entityMappingList == null)
				{
					if (mapper == null)
						mapper = EntityHelper.GetEntityPropertyMapper<IOrganization>();

					if (mapper == null)
					{
						if (_instance == null)
							_instance = createEntityInstance();
						entityMappingList = _instance.PersistablePropertyNames;
					}
					else
						entityMappingList = mapper.GetPersistablePropertiesList();
				}
				return base.entityMappings;
			}
		}

		protected override void saveEntity(QIOrganization entity, String[] updateTestColumns, bool useTransaction)
		{
			// An empty basic discount is stored as 0. This is the one IndDiscount column that
			// columnAllowsNull below does not treat as nullable.
			if (entity.IsPropertyEmpty("IndDiscountPctBasic"))
				entity["IndDiscountPctBasic"] = 0;
			
			// Int64.MaxValue in ShippingAddressIC is stored as 0.
			if (entity.ShippingAddressIC == Int64.MaxValue)
				entity.ShippingAddressIC = 0;

			// updateOnly is instance state read by base.saveEntity, so the switch and its restore
			// run under a lock on the factory.
			lock (this)
			{
				bool tempUpdateOnly = updateOnly;
				// Update-only mode is forced only when state bit 64 is set, no temporary table is
				// in use and System.ImportMethodType is "6". The earlier flag is restored after
				// the base save returns.
				if (((int)entity.State & 64) == 64
					&& !UseTemporaryTable
					&& @"6".Equals(entity[@"System.ImportMethodType"].ToString()))
				{
					updateOnly = true;
				}
				base.saveEntity(entity, updateTestColumns, useTransaction);
				updateOnly = tempUpdateOnly;
			}
		}

		protected override bool columnAllowsNull(string columnName)
		{
			int index = Array.IndexOf(nullableColumns, columnName);
			// Listed columns and every IndDiscount column except IndDiscountPctBasic allow null.
			// For example, IndDiscountPctDealer returns true, while IndDiscountPctBasic is decided
			// by the base rule.
			if (index > -1 || (columnName.StartsWith("IndDiscount") && !columnName.Equals("IndDiscountPctBasic")))
				return true;

			return base.columnAllowsNull(columnName);
		}

		private static readonly string[] nullableColumns = new string[]
		{
			"OrganizationCode",
			"VATNumber",
			"RegNumber",
			"Street",
			"City",
			"ZIPCode",
			"District",
			"DealerCategoryName",
			"Currency",
			"Country",
			"ShippingAddressIC",
			"ShippingAddressU",
			"PreferredShipmentMethodIC",
			"PreferredShipmentMethodU",
			"PreferredPaymentMethodIC",
			"PreferredPaymentMethodU",
			"ParentOrganizationIC",
			"ParentOrganizationU"
		};
	}
}
