/*
 * Stores named string settings per user in the qi_UserSettings table, keyed by name, id and user
 * id, with a create date and an optional expiry. A read-through copy is kept in the portal cache
 * under the key persist_{name}_{id}_{userId}. Reads check the cache first, then run one SELECT
 * whose result is cached even when no row exists. Writes update any cached copy and run an
 * update-or-insert, and removals delete both the row and the cache key. A null id or user id is
 * compared with IS instead of =, so rows with NULL in those columns can be matched.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	public class PortalPersistence : IPortalPersistence
	{
		static string _tableName = "qi_UserSettings";

		/// <summary>
		/// Cached form of one table row. A null Value together with CreateDate 1800-01-01 marks a
		/// key known to have no row.
		/// </summary>
		internal class PersistenceItem
		{
			public String Name;
			public String Id;
			public String UserId;
			public String Value;
			public DateTime CreateDate;
			public DateTime? ExpirationDate;
		}

		#region IPortalPersistence Members

		/// <summary>
		/// Drops the dates and returns only the value, or null when no row exists.
		/// </summary>
		public string Get(string name, string id, string userId)
		{
			string value;
			DateTime createDate;
			DateTime? expirationDate;
			Get(name, id, userId, out value, out createDate, out expirationDate);
			return value;
		}

		public string[] GetByName(string name, string userId)
		{
			return null;
		}

		public void Get(
			String name,
			String id,
			String userId,
			out String value,
			out DateTime createDate,
			out DateTime? expirationDate
		)
		{
			PersistenceItem item = null;
			string itemName = String.Format("persist_{0}_{1}_{2}", name, id, userId);
			ICacheStore cache = PortalController.GetCache();
			CacheItem ci = cache.GetCachedItem(itemName);
			if (ci != null)
			{
				item = ci.Value as PersistenceItem;

				if (item != null)
				{
					// A null value with DateTime.MinValue or the SQL minimum date is evicted and
					// the database is queried. The not-found marker dated 1800-01-01 fails this
					// test, so it is returned as a cached miss.
					if (item.Value == null && (item.CreateDate == DateTime.MinValue || item.CreateDate == (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue))
					{
						// item without date is not from DB
						cache.Remove(itemName);
					}
					else
					{
						value = item.Value;
						createDate = item.CreateDate;
						expirationDate = item.ExpirationDate;
						return;
					}
				}
			}

			using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				// With id null the clause becomes ID IS plus the null literal, because = never
				// matches NULL in SQL. Only the first returned row is used.
				String sql = String.Format(
					"SELECT Name, ID, UserID, Value, CreateDate, ExpirationDate FROM {0} WHERE Name={1} AND ID{2}{3} AND UserID{4}{5}",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), _tableName),
					SqlHelper.MakeSQLValue(name),
					id == null ? " IS " : "=",
					SqlHelper.MakeSQLValue(id),
					userId == null ? " IS " : "=",
					SqlHelper.MakeSQLValue(userId)
				);

				ArrayList list = sqlHelper.ExecSqlReaderToArrayList(sql);
				if (list != null && list.Count > 0)
				{
					object[] data = (object[])list[0];
					value = data[3] as string;
					createDate = (DateTime)data[4];
					// DBNull from the reader becomes a null expiry; CreateDate is cast directly
					// and must be non-null.
					expirationDate = data[5] is DBNull ? null : (DateTime?)data[5];
					item = new PersistenceItem()
					{
						Name = data[0] as string,
						Id = data[1] as string,
						UserId = data[2] as string,
						Value = value,
						CreateDate = createDate,
						ExpirationDate = expirationDate
					};
				}
				else
				{
					value = null;
					// Not-found marker. 1800-01-01 is later than both minimum dates tested above,
					// so a repeated lookup of a missing key is answered from the cache without a
					// query.
					createDate = new DateTime(1800, 1, 1);
					expirationDate = null;
					item = new PersistenceItem() { Name = name, Id = id, UserId = userId, Value = null, CreateDate = createDate, ExpirationDate = null };
				}
				cache.Insert(itemName, item);
			}
		}

		public bool Set(
			String name,
			String id,
			String userId,
			String value
		)
		{
			return Set(
				name,
				id,
				userId,
				value,
				DateTime.Now,
				null
			);
		}

		public bool Set(
			String name,
			String id,
			String userId,
			String value,
			System.DateTime createDate,
			DateTime? expirationDate
		)
		{
			// Setting null means delete: the row and the cache key are removed and true is
			// returned.
			if (value == null)
			{
				Remove(name, id, userId);
				return true;
			}

			PersistenceItem item = null;
			string itemName = String.Format("persist_{0}_{1}_{2}", name, id, userId);
			ICacheStore cache = PortalController.GetCache();
			CacheItem ci = cache != null ? cache.GetCachedItem(itemName) : null;
			if (ci != null)
			{
				// A cached item is changed in place. Only Value and ExpirationDate are updated;
				// CreateDate keeps its cached value.
				item = ci.Value as PersistenceItem;
				if (item != null)
				{
					item.Value = value;
					item.ExpirationDate = expirationDate;
				}
			}

			using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				// SET DATEFORMAT ymd makes the server read the date literals as year-month-day.
				// The UPDATE runs first and the INSERT runs only when it matched no row, so this
				// statement never adds a second row for a key. Placeholders 7 and 8 carry the = or
				// IS operators for id and user id.
				string sql = String.Format(
					"SET DATEFORMAT ymd\n" +
					"UPDATE {0} SET Value={1}, CreateDate={2}, ExpirationDate={3} WHERE Name={4} AND ID{7}{5} AND UserID{8}{6}\n" +
					"IF (@@ROWCOUNT = 0) INSERT INTO {0} (Name, ID, UserID, Value, CreateDate, ExpirationDate) VALUES({4}, {5}, {6}, {1}, {2}, {3})\n",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), _tableName),
					SqlHelper.MakeSQLValue(value),
					SqlHelper.MakeSQLValue(createDate),
					SqlHelper.MakeSQLValue(expirationDate),
					SqlHelper.MakeSQLValue(name),
					SqlHelper.MakeSQLValue(id),
					SqlHelper.MakeSQLValue(userId),
					id == null ? " IS " : "=",
					userId == null ? " IS " : "="
				);
				sqlHelper.ExecSqlNonQuery(sql);
			}

			// A new cache entry is made only when no cached object existed; with no cache store
			// nothing is cached.
			if (cache != null && item == null)
			{
				item = new PersistenceItem() 
				{ 
					Name = name,
					Id = id,
					Value = value,
					CreateDate = createDate,
					ExpirationDate = expirationDate,
				};
				cache.Insert(itemName, item);
			}

			// Every path that completes returns true; SQL errors are not caught in this method.
			return true;
		}

		public void Remove(
			String name,
			String id,
			String userId
		)
		{
			using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				String sql = String.Format(
					"DELETE FROM {0} WHERE Name={1} AND ID{2}{3} AND UserID{4}{5}\n",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), _tableName),
					SqlHelper.MakeSQLValue(name),
					id == null ? " IS " : "=",
					SqlHelper.MakeSQLValue(id),
					userId == null ? " IS " : "=",
					SqlHelper.MakeSQLValue(userId)
				);
				// An id of "*" widens the delete to every id for this name and user by cutting the
				// ID clause out of the text. This relies on MakeSQLValue rendering "*" as N'*'.
				// The cache key removed below is built with "*" as the id.
				if (id == "*")
					sql = sql.Replace(" AND ID=N'*'", "");
				sqlHelper.ExecSqlNonQuery(sql);
			}
			ICacheStore cache = PortalController.GetCache();
			if (cache != null)
				cache.Remove(String.Format("persist_{0}_{1}_{2}", name, id, userId));
		}

		/// <summary>
		/// Deletes every row of the user in one statement; cache entries are left as they are.
		/// </summary>
		public void RemoveAllForUser(String userId)
		{
			using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				String sql = String.Format(
					"DELETE FROM {0} WHERE UserID={1}\n",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), _tableName),
					SqlHelper.MakeSQLValue(userId)
				);
				sqlHelper.ExecSqlNonQuery(sql);
			}
		}

		/// <summary>
		/// Reassigns one row to another user, matching the source user with = only. If the old key
		/// is cached, the same cache item is moved under the new user's key.
		/// </summary>
		public void MoveItemToUser(
			String name,
			String id,
			String orgUserId,
			String newUserId
		)
		{
			using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				String sql = String.Format(
					"UPDATE {0} SET UserID={1} WHERE Name={2} AND ID{3}{4} AND UserID={5}\n",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), _tableName),
					SqlHelper.MakeSQLValue(newUserId),
					SqlHelper.MakeSQLValue(name),
					id == null ? " IS " : "=",
					SqlHelper.MakeSQLValue(id),
					SqlHelper.MakeSQLValue(orgUserId)
				);
				sqlHelper.ExecSqlNonQuery(sql);
				ICacheStore cache = PortalController.GetCache();
				if (cache != null)
				{
					string itemOldName = String.Format("persist_{0}_{1}_{2}", name, id, orgUserId);
					CacheItem cachedItem = cache.GetCachedItem(itemOldName);
					if (cachedItem != null)
					{
						cache.Remove(itemOldName);
						cache.Insert(String.Format("persist_{0}_{1}_{2}", name, id, newUserId), cachedItem);
					}
				}
			}
		}

		/// <summary>
		/// Reassigns all rows of one user to another in a single UPDATE; the cache is not changed.
		/// </summary>
		public void MoveAllItemsToUser(String orgUserId, String newUserId)
		{
			using (SqlHelper sqlHelper = new SqlHelper(PortalController.Settings.ConnectionString))
			{
				String sql = String.Format(
					"UPDATE {0} SET UserID={1} WHERE UserID={2}\n",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), _tableName),
					SqlHelper.MakeSQLValue(newUserId),
					SqlHelper.MakeSQLValue(orgUserId)
				);
				sqlHelper.ExecSqlNonQuery(sql);
			}
		}
		#endregion
	}
}
