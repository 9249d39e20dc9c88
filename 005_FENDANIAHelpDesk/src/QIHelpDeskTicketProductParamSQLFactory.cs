/*
 * Reads and writes the product parameter values attached to tickets. Each row is keyed by ticket
 * and parameter, and queries are joined to the parameter and value tables so that the parameter
 * name, data type and value name are filled in. Property names are translated in both directions
 * between the entity and those joined columns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskTicketProductParamSQLFactory : QIEntitySQLFactoryBase<QIHelpDeskTicketProductParam>
	{
		#region Constructors

		public QIHelpDeskTicketProductParamSQLFactory() {
			initialize();
		}

		public QIHelpDeskTicketProductParamSQLFactory(SqlConnection connection)
			: base(connection) {
			initialize();
		}

		public QIHelpDeskTicketProductParamSQLFactory(string connectionString)
			: base(connectionString){
			initialize();
		}

		private void initialize() {
			initialize("HelpDeskTicketProductParams", QIHelpDeskTicketProductParam.EntityProperties);
			// The row identity is the four-column composite of the ticket key and the parameter
			// key.
			identityColumnName = "TicketIC, TicketU, ProductParamIC, ProductParamU";
			// Paging is turned off for this factory.
			pagingSupported = false;
		}
		#endregion

		/// <summary>
		/// Converts the entity's prefixed names to the plain column names used in the joined
		/// tables.
		/// </summary>
		protected override string mapEntityToFactoryProperty(string entityPropertyName) {
			switch (entityPropertyName) {
				case "ProductParamName":
					return "Name";
				case "ProductParamDataType":
					return "DataType";
				case "ProductParamValueName":
					return "ValueName";
				default:
					return base.mapEntityToFactoryProperty(entityPropertyName);
			}
		}

		/// <summary>
		/// Resolves those plain names to the aliases of the joined tables, params and vals, so they
		/// are unambiguous in the joined query.
		/// </summary>
		protected override string mapFactoryToEntityProperty(string sqlName) {
			switch (sqlName) {
				case "Name":
					return "params.ProductParamName";
				case "DataType":
					return "params.ProductParamDataType";
				case "ValueName":
					return "vals.ProductParamValueName";
				default:
					return base.mapFactoryToEntityProperty(sqlName);
			}
		}

		protected override IEnumerable<QIHelpDeskTicketProductParam> createEntitiesFromSqlQuery(string sql) {
			sql = sql.Replace("/*JOIN*/", String.Format(
					"INNER JOIN {0} params ON params.IC = ProductParamIC AND params.U = ProductParamU\n" +
					"INNER JOIN {1} vals ON vals.IC = ValueIC AND vals.U = ValueU " + 
					"/*JOIN*/",
				SqlHelper.MakeTableName(dbSchema, "qi_ProductParams"),
				SqlHelper.MakeTableName(dbSchema, "qi_ProductParamValues")));

			return base.createEntitiesFromSqlQuery(sql);
		}

		public IEnumerable<QIHelpDeskTicketProductParam> GetParamsForTicket(IQIHelpDeskTicket ticket) {
			// The ticket must be non-null; only its IC and U are used.
			return GetParamsForTicket(ticket.IC, ticket.U);
		}

		public IEnumerable<QIHelpDeskTicketProductParam> GetParamsForTicket(long ticketIC, int ticketU) {
			var condition = PortalUtils.AddICUCondition("TicketIC", "TicketU", ticketIC, ticketU);

			// Selects rows by TicketIC and TicketU through the joined query, passing null as the
			// second argument and int.MaxValue as the third.
			return GetEntities(condition, null, int.MaxValue);
		}
	}
}
