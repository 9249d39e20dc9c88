using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;

using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;

using FENDANIA.Portal.Events;

namespace FENDANIA.Portal
{
    /// <summary>
    /// QI Implementation of UITextFactory
    /// </summary>
    public class QIUITextSQLFactory : QIEntitySQLFactoryBase<QIUIText>
    {
        /// <summary>
        /// A static cache shared by all factory instances, keyed by the SQL text of each query.
        /// </summary>
        private static ICacheStore _cache = new HashtableCacheStore();

        private static int _instanceCount = 0;

        /// <summary>
        /// Name of related sql table
        /// </summary>
        private readonly string _sqlTableName = "UITexts";
        
        #region ctors
        /// <summary>
        /// multiple ctor override with no SqlConnection parameter
        /// </summary>
        public QIUITextSQLFactory()
        {
            initialize();
        }

        /// <summary>
        /// multiple ctor override with initial SqlConnection parameter
        /// </summary>
        /// <param name="connection">initial SqlConnection</param>
        public QIUITextSQLFactory(SqlConnection connection)
            :base(connection)
        {
            initialize();
        }

        /// <summary>
        /// multiple ctor override with connection string parameter (will create SqlConnection)
        /// </summary>
        /// <param name="connectionString">connection string</param>
        public QIUITextSQLFactory(string connectionString)
            : base(connectionString)
        {
            initialize();
        }

        /// <summary>
        /// Common constructor code.
        /// </summary>
        private void initialize()
        {
            // The static counter makes sure only the first live instance subscribes to sync
            // events. The increment and the comparison are separate steps, so two constructors
            // running at once can both see a value other than 1.
            Interlocked.Increment(ref _instanceCount);

            if (_instanceCount == 1)
                PortalController.Events.AddHandler<ISyncStatusChangedEvent>(this.synchronizationFinished);

            // Rows are identified by the composite PortalID and RedefinitionID. Paging is turned
            // off.
            identityColumnName = "PortalID, RedefinitionID";
            pagingSupported = false;
            initialize(_sqlTableName, QIUIText.EntityProperties);
        }

        void synchronizationFinished(ISyncStatusChangedEvent eventArgs)
        {
            // After the UITexts sync finishes, all cached queries are dropped, because they may
            // hold stale texts.
            if (_sqlTableName.Equals(eventArgs.SyncName) && eventArgs.ProcessStatus == ProcessStatus.Finished)
            {
                _cache.RemoveAll();

                //clean formatted text image objects for removed items
                string sql = @"DELETE FROM qi_FormattedTextImages
WHERE ObjectName = 'UITexts' AND AttributeName = 'LongTextHTML'
AND NOT EXISTS (SELECT * FROM qi_UITexts t where t.IC = qi_FormattedTextImages.ObjectIC AND t.U = qi_FormattedTextImages.ObjectU)";
                this.getSqlHelper().ExecSqlNonQuery(sql);
            }
        }
        #endregion
        protected override IEnumerable<QIUIText> createEntitiesFromSqlQuery(string sql)
        {
            // find cache item with appropriate SQL query which corresponds to unmodified data we read previously
            CacheItem cacheItem = _cache.GetCachedItem(sql);

            if (!(cacheItem is null))
            {
                // Cache hits return the stored object cast to QIUIText[]. If the base method
                // returned a different enumerable type, this cast yields null.
                return cacheItem.Value as QIUIText[];
            }
            else
            {
                // data are not cached, we must read them from DB
                IEnumerable<QIUIText> result = base.createEntitiesFromSqlQuery(sql);

                // create cache item
                CacheItem ci = new CacheItem(sql, result, CacheItemPriority.Default);

                // add expiration checker - 10 minute sliding expiration from last access
                ci.AddExpirationChecker(new SlidingTimeExpirationChecker(TimeSpan.FromMinutes(10)));

                _cache.Add(ci);

                return result;
            }
        }

        /// <summary>
        /// Imported rows use "None" as a marker for no redefinition. It is stored as null instead.
        /// </summary>
        protected override void saveEntityWithCondition(QIUIText entity, string updateTestCondition, bool useTransaction)
        {
            if ((entity.State & EntityState.FastCreation) == EntityState.FastCreation)
            {
                if ("None".Equals(entity.RedefinitionID))
                {
                    entity["RedefinitionID"] = null;
                }
            }

            base.saveEntityWithCondition(entity, updateTestCondition, useTransaction);
        }

        protected override void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                // The last disposed instance unsubscribes the handler. The isDisposed check keeps
                // a second Dispose from decrementing twice.
                Interlocked.Decrement(ref _instanceCount);

                if (_instanceCount == 0)
                    PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(this.synchronizationFinished);

                base.Dispose(disposing);
            }
        }
    }
}
