using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using FENDANIA.Portal;
using FENDANIA.Portal.Data;

using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
	/// <summary>
	/// <c>QIOrderStateSynchronizationSQLFactory</c> provides the SQL related methods for entity <c>FENDANIA.Shop.QIOrderStateSynchronization</c>.
	/// </summary>
    public class QIOrderStateSynchronizationSQLFactory : EntitySQLFactoryBase<QIOrderStateSynchronization>
	{
		#region Constructors
		
		public QIOrderStateSynchronizationSQLFactory()
		{
		}

		public QIOrderStateSynchronizationSQLFactory(IDbConnection connection) : base(connection)
		{
		}

		public QIOrderStateSynchronizationSQLFactory(string connectionString) : base(connectionString)
		{
		}

		private void initialize()
		{
		}
		#endregion
		
		#region Reading
		//Reading methods are not supported.

		protected override IEnumerable<QIOrderStateSynchronization> createEntitiesFromSqlQuery(string sql)
		{
			throw new NotImplementedException("This factory doesn't support entity reading");
		}

		#endregion

		#region Saving

        protected override void saveEntities(IEnumerable<QIOrderStateSynchronization> entities, string[] updateTestColumns)
		{
			checkBaseInstanceCalls();

			// One IC/U condition covers every entity in the batch, and the matching orders are
			// then read a page at a time.
			Condition conditionParent = PortalUtils.AddICUCondition(entities.Cast<IQIObjectBase>().ToList());

			//We iterate through the orders by page of 100
			int pageIndex = 1;
			List<IOrder> ordersToUpdate = new List<IOrder>();
			IDictionary<string, IQIOrder> lookup = new Dictionary<string, IQIOrder>();

			IOrder[] orders = EntityHelper.GetEntitiesOnPage<IOrder>(conditionParent, null, pageIndex, 100);

			while (orders != null && orders.Length > 0)
			{
				//We cache the selected orders by ic-u for avoid multiple iterations
				foreach (IQIOrder order in orders)
				{
					// The key combines IC and U; for IC 12 and U 3 it is "12,3".
					string key = $"{order.IC},{order.U}";

					// A second order with the same key is logged as critical and skipped, so the
					// first one read keeps the key.
					if (lookup.ContainsKey(key))
					{
						PortalController.Logging.LogItem(LogItemTypes.Critical, "SaveEntities", key, "Duplicate key", null);
						continue;
					}

					lookup.Add(key, order);
				}

				//We iterate through the order states and update the corresponding order
				foreach (QIOrderStateSynchronization entity in entities)
				{
					// Only an entity that is itself marked Modified carries that flag over to the
					// order.
					bool keepModifiedState = (entity.State & EntityState.Modified) == EntityState.Modified;

					if (!lookup.TryGetValue($"{entity.IC},{entity.U}", out IQIOrder order))
						continue;

					order["OrderStatus"] = entity.OrderStatus;
					order["CoverStatus"] = entity.CoverStatus;
					order["LastUpdate"] = entity.LastUpdate;

					if (keepModifiedState) order.State |= EntityState.Modified;

					ordersToUpdate.Add((IOrder)order);
				}

				//We apply changes in bulk for page
				if (ordersToUpdate.Count > 0)
					EntityHelper.UpdateEntities(ordersToUpdate);

				// The list is cleared after each page so that each update call only sends orders
				// gathered on that page.
				ordersToUpdate.Clear();

				//Process next page
				pageIndex++;
				// The loop stops at the first page that comes back null or empty.
				orders = EntityHelper.GetEntitiesOnPage<IOrder>(conditionParent, null, pageIndex, 100);
			}
		}

        protected override void saveEntity(QIOrderStateSynchronization entity, string[] updateTestColumns, bool useTransaction)
		{
			//We try to find the internal order via IC-U
			Condition condition = new SqlEntityCondition("IC", entity.IC);
			// IC and U must both match for this branch of the condition to select an order.
			condition = condition.And("U", entity.U, ComparsionOperator.Equals);

			//And internal ID
			if (TELVINIA.Utils.Tools.IsValidGuid(entity.OrderId))
			{
				// The internal id is only added to the condition when it parses as a GUID, and it
				// is joined with OR.
				condition = condition.Or("InternalID", entity.OrderId, ComparsionOperator.Equals);
			}

			// At most one order is read, so if both the IC/U branch and the id branch match, only
			// one order is updated.
			IOrder[] orders = EntityHelper.GetEntities<IOrder>(condition, null, 1);

			// No matching order means the entity is ignored and nothing is written.
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(orders))
				return;

			bool keepModifiedState = (entity.State & EntityState.Modified) == EntityState.Modified;

			//This should be the only condition
			if (orders[0] is IQIOrder order)
			{
				order["OrderStatus"] = entity.OrderStatus;
				order["CoverStatus"] = entity.CoverStatus;
				order["LastUpdate"] = entity.LastUpdate;

				if (keepModifiedState) order.State |= EntityState.Modified;

				//We update the order
				EntityHelper.UpdateEntity(order);
			}
		}

		#endregion
	}
}
