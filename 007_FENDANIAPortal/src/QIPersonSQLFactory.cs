/*
 * SQL factory for QIPerson entities stored in the Persons table, with extended columns enabled.
 * Every constructor calls initialize, which registers the table name and QIPerson.EntityProperties
 * with the base factory.
 */
using System;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	public class QIPersonSQLFactory : QIEntitySQLFactoryBase<QIPerson>
	{
		private IEntity _instance;

		private readonly string _sqlTableName = "Persons";
		private IEntityPropertyMapper mapper = null;

		public QIPersonSQLFactory() : base()
		{
			initialize();
		}
		public QIPersonSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}
		public QIPersonSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		protected override string[] entityMappings
		{
			get
			{
				// The column list is resolved lazily. It comes from the IPerson property mapper if
				// one is registered, otherwise from the persistable names of a created instance.
				// It is kept in entityMappingList until that list is cleared.
				if (mapper == null || entityMappingList == null)
				{
					if (mapper == null) mapper = EntityHelper.GetEntityPropertyMapper<IPerson>();
					if (mapper == null)
					{
						if (_instance == null) _instance = createEntityInstance();
						entityMappingList = _instance.PersistablePropertyNames;
					}
					else
						entityMappingList = mapper.GetPersistablePropertiesList();
				}
				return base.entityMappings;
			}
		}

		private void initialize()
		{
			initialize(_sqlTableName, QIPerson.EntityProperties);
		}

		protected override bool supportsExtendedColumns
		{
			get
			{
				return true;
			}
		}

		protected override bool columnAllowsNull(string columnName)
		{
			// Extended columns and SendInfoApproval always accept NULL; every other column follows
			// the base rule.
			if (columnName.StartsWith(extColumnsPrefix)) return true;
			else if ("SendInfoApproval".Equals(columnName)) return true;
			else
				return base.columnAllowsNull(columnName);
		}

	}
}
