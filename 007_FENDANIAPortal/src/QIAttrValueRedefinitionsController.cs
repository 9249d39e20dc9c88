/*
 * Answers value-redefinition lookups for a portal id and redefinition id, in either threshold or
 * enumerated mode, from an in-memory list guarded by a ReaderWriterLock, with entity queries as
 * the fallback. The list is filled on first use and rebuilt whenever the AttrValueRedefinitions
 * sync reports it has stopped, but it is loaded only when there are at most 100 entities. When a
 * database lookup finds nothing, a marker entity flagged System.IsNull is added to the list, so
 * later lookups for that portal and redefinition pair return null without a query.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;

namespace FENDANIA.Portal
{
	public class QIAttrValueRedefinitionsController
		: IAttrValueRedefinitionsController
	{
		ReaderWriterLock _lock = new ReaderWriterLock();
		/// <summary>
		/// Null until the first checkCache; after refreshCache it is a list, possibly empty.
		/// </summary>
		List<IAttrValueRedefinition> _cache = null;
		/// <summary>
		/// True when the list holds loaded entities or markers. While false, lookups skip the scan
		/// and go to the database.
		/// </summary>
		bool _isCached = false;

		public QIAttrValueRedefinitionsController()
		{
			// Subscribes for the lifetime of the instance so that synchronisation rebuilds the
			// list.
			PortalController.Events.AddHandler<ISyncStatusChangedEvent>(onSyncFinished);
		}

		private void onSyncFinished(ISyncStatusChangedEvent sscEvent)
		{
			// Only the Stopped status of the sync with this exact name triggers a reload; other
			// events are ignored.
			if (sscEvent.ProcessStatus == ProcessStatus.Stopped && "AttrValueRedefinitions".Equals(sscEvent.SyncName))
			{
				_lock.AcquireWriterLock(-1);
				try
				{
					refreshCache();
				}
				finally
				{
					_lock.ReleaseWriterLock();
				}
			}
		}

		private void refreshCache()
		{
			_isCached = false;
			_cache = new List<IAttrValueRedefinition>();

			// Above 100 entities the list stays empty and _isCached stays false, so lookups query
			// the database.
			int count = EntityHelper.GetEntitiesCount<IAttrValueRedefinition>();
			if (count > 100)
				return;

			SelectQueryArgs args = new EntitySelectQueryArgs();
			// Ascending LimitValue order lets the threshold scan in GetRedefinition return the
			// smallest limit that covers a value.
			args.AddOrderBy("LimitValue");

			IAttrValueRedefinition[] allValues = EntityHelper.GetEntities<IAttrValueRedefinition>(args);

			if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(allValues))
			{
				_cache.AddRange(allValues);
				_isCached = true;
			}
		}

		private void checkCache()
		{
			_lock.AcquireReaderLock(-1);
			try
			{
				// Only the first call loads. Later calls see a non-null list, even an empty one,
				// and return at once. The reader lock is upgraded to a writer lock for the load
				// and downgraded afterwards.
				if (_cache == null)
				{
					LockCookie upgradeCookie = _lock.UpgradeToWriterLock(-1);
					try
					{
						refreshCache();
					}
					finally
					{
						_lock.DowngradeFromWriterLock(ref upgradeCookie);
					}
				}
			}
			finally
			{
				_lock.ReleaseReaderLock();
			}
		}

		#region IAttrValueRedefinitionsController Members

		/// <summary>
		/// Joins entity type and attribute with a dot: X and Y give the portal id X.Y.
		/// </summary>
		public bool HasRedefinition(string entityTypeName, string attributeName, string redefinitionID, decimal limitValue)
		{
			return HasRedefinition(String.Format("{0}.{1}", entityTypeName, attributeName), redefinitionID, limitValue);
		}

		public bool HasRedefinition(string portalID, string redefinitionID, object limitValue)
		{
			return GetRedefinition(portalID, redefinitionID, limitValue) != null;
		}

		public IAttrValueRedefinition GetRedefinition(string portalID, string redefinitionID, object limitValue)
		{
			// true maps to 1 and false to 0. Any other non-numeric value throws ArgumentException
			// before any lookup is made.
			if (limitValue is bool)
				limitValue = ((bool)limitValue) ? 1 : 0;
			else if (!TELVINIA.Utils.Tools.IsNumeric(limitValue))
				throw new ArgumentException("Argument is not of numeric type", "limitValue");

			if (String.IsNullOrEmpty(redefinitionID))
			{
				redefinitionID = PortalController.Globalization.GetDefaultTextRedefinitionID(portalID);
			}
			bool isEnumerated = PortalController.Globalization.HasEnumTexts(portalID);

			checkCache();
			Condition condition;
			if (_isCached)
			{
				_lock.AcquireReaderLock(-1);
				try
				{
					decimal val = default(decimal);
					if (limitValue is decimal)
						val = (decimal)limitValue;
					else
						val = TypeConverter.ChangeType<decimal>(limitValue);
					for (int i = 0; i < _cache.Count; i++)
					{
						IAttrValueRedefinition arv = _cache[i];
						if (portalID == arv.PortalID && redefinitionID == arv.RedefinitionID)
						{
							// A marker for this pair returns null at once, whatever the value.
							// Once a marker exists, every value for that pair gives null until the
							// list is rebuilt.
							if (arv["System.IsNull"] != null)
								return null;
							else if (isEnumerated)
							{
								// Enumerated texts need an exact RedefinitionValue match.
								if ((decimal)arv.RedefinitionValue == val)
									return arv;
							}
							else
							{
								// Returns the first entry whose LimitValue is at least the value.
								// With limits 10, 50 and 100, a value of 30 skips 10 and returns
								// the 50 entry, while 120 matches none and falls through to the
								// query.
								if (arv.LimitValue >= val)
									return arv;
							}
						}
					}
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}

			// Reached when nothing is cached or the scan found no match. The query follows the
			// same rules as the scan and takes one row ordered by LimitValue.
			if (isEnumerated)
				condition = buildEnumCondition(portalID, redefinitionID, limitValue);
			else
				condition = buildCondition(portalID, redefinitionID, limitValue);
			IAttrValueRedefinition[] list = EntityHelper.GetEntities<IAttrValueRedefinition>(condition, "LimitValue", 1);
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(list))
			{
				// No row: a marker for this portal and redefinition id is appended under the
				// writer lock, and _isCached is set so later scans meet it.
				LockCookie upgradeCookie = _lock.UpgradeToWriterLock(-1);
				try
				{
					IAttrValueRedefinition lava = EntityHelper.CreateNewEntity<IAttrValueRedefinition>();
					lava.PortalID = portalID;
					lava.RedefinitionID = redefinitionID;
					lava["System.IsNull"] = "1";
					_isCached = true;
					_cache.Add(lava);
				}
				finally
				{
					_lock.DowngradeFromWriterLock(ref upgradeCookie);
				}
				return null;
			}
			return list[0];
		}

		public IAttrValueRedefinition[] GetRedefinitions(string portalID, string redefinitionID)
		{
			List<IAttrValueRedefinition> list = new List<IAttrValueRedefinition>();
			if (String.IsNullOrEmpty(redefinitionID))
			{
				redefinitionID = PortalController.Globalization.GetDefaultTextRedefinitionID(portalID);
			}
			bool isEnumerated = PortalController.Globalization.HasEnumTexts(portalID);

			checkCache();
			Condition condition;
			if (_isCached)
			{
				_lock.AcquireReaderLock(-1);
				try
				{
					bool foundNull = false;
					for (int i = 0; i < _cache.Count; i++)
					{
						IAttrValueRedefinition arv = _cache[i];
						if (portalID == arv.PortalID && redefinitionID == arv.RedefinitionID)
						{
							if (arv["System.IsNull"] != null)
								foundNull = true;
							else
								list.Add(arv);
						}
					}
					// Real entries take priority over a marker. A marker alone means the pair is
					// known to be empty, and finding nothing at all falls through to the query.
					if (list.Count > 0)
						return list.ToArray();
					if (foundNull == true)
						return null;
				}
				finally
				{
					_lock.ReleaseReaderLock();
				}
			}

			if (isEnumerated)
				condition = buildEnumCondition(portalID, redefinitionID, null);
			else
				condition = buildCondition(portalID, redefinitionID, null);
			// With a null limit value the condition filters only by portal id and redefinition id.
			IAttrValueRedefinition[] xarray = EntityHelper.GetEntities<IAttrValueRedefinition>(condition, "LimitValue", -1);
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(xarray))
			{
				LockCookie upgradeCookie = _lock.UpgradeToWriterLock(-1);
				try
				{
					IAttrValueRedefinition lava = EntityHelper.CreateNewEntity<IAttrValueRedefinition>();
					lava.PortalID = portalID;
					lava.RedefinitionID = redefinitionID;
					lava["System.IsNull"] = "1";
					_isCached = true;
					_cache.Add(lava);
				}
				finally
				{
					_lock.DowngradeFromWriterLock(ref upgradeCookie);
				}
				return null;
			}
			return xarray;
		}

		/// <summary>
		/// Returns the input unchanged when no redefinition applies; otherwise returns the
		/// redefined enum text for the entry's RedefinitionValue. A bool input comes back as the
		/// bool, because GetRedefinition converts only its own copy.
		/// </summary>
		public object GetRedefinedValue(string portalID, string redefinitionID, object limitValue)
		{
			IAttrValueRedefinition arv = GetRedefinition(portalID, redefinitionID, limitValue);
			if (arv == null)
				return limitValue;
			else
			{
				String value = PortalController.Globalization.GetRedefinedEnumText(portalID, redefinitionID, arv.RedefinitionValue);
				return value;
			}
		}

		#endregion IAttrValueRedefinitionsController Members

		/// <summary>
		/// Threshold condition: LimitValue &gt;= the value, with that clause left out when the
		/// value is null.
		/// </summary>
		private Condition buildCondition(string portalID, string redefinitionID, object limitValue)
		{
			Condition condition = new SqlEntityCondition("PortalID", portalID)
				.And("RedefinitionID", redefinitionID, ComparsionOperator.Equals);
			if (limitValue != null)
				condition = condition.And("LimitValue", limitValue, ComparsionOperator.GreaterThanOrEqual);
			return condition;
		}

		/// <summary>
		/// Enumerated condition: RedefinitionValue equal to the value, with that clause left out
		/// when the value is null.
		/// </summary>
		private Condition buildEnumCondition(string portalID, string redefinitionID, object limitValue)
		{
			Condition condition = new SqlEntityCondition("PortalID", portalID)
				.And("RedefinitionID", redefinitionID, ComparsionOperator.Equals);
			if (limitValue != null)
				condition = condition.And("RedefinitionValue", limitValue, ComparsionOperator.Equals);
			return condition;
		}
	}
}
