/*
 * Gives derived entity factories a SQL provider and the column lists they declare for SELECT
 * statements. The provider comes from a constructor or the SqlProvider setter, or is built on
 * first use from a connection string. Performance logging and query logging are set from portal
 * configuration when the provider is built. A lock guards creation and disposal, and an ownership
 * flag decides whether Dispose also disposes the provider.
 */
using System;

namespace FENDANIA.Portal
{
	public abstract class EntitySQLFactoryBase : IDisposable
	{
        protected bool isDisposed = false;
        private object _syncLock = new object();
        private TELVINIA.Utils.Data.ISqlBasedProvider _sqlHelper = null;
        /// <summary>
        /// True when this instance owns the provider and must dispose it; false for a provider the
        /// caller keeps.
        /// </summary>
        private bool _autoDisposeProvider = true;
        private readonly string _connectionString = null;

        /// <summary>
        /// Leaves the connection string null, so connectionString falls back to the portal
        /// settings.
        /// </summary>
        public EntitySQLFactoryBase()
        {
        }

        public EntitySQLFactoryBase(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// With autoDisposeProvider false, Dispose leaves the provider open; the configured logging
        /// is not applied, because getSqlHelper finds the field already set.
        /// </summary>
        public EntitySQLFactoryBase(TELVINIA.Utils.Data.ISqlBasedProvider sqlProvider, bool autoDisposeProvider)
        {
            _sqlHelper = sqlProvider;
            _autoDisposeProvider = autoDisposeProvider;
        }

        public TELVINIA.Utils.Data.ISqlBasedProvider SqlProvider
        {
            get
            {
            return getSqlHelper();
        }
            // An assigned provider is treated as owned by the caller, so Dispose will not dispose
            // it.
            set
            {
                _sqlHelper = value;
                _autoDisposeProvider = false;
            }
        }

        public string GetSelectSQLColumns()
        {
            return getSelectSQLColumns();
        }
        public string[] GetSelectSQLColumnList()
        {
            return getSelectSQLColumnList();
        }
        protected abstract string[] getSelectSQLColumnList();
        protected abstract string getSelectSQLColumns();
		protected virtual TELVINIA.Utils.Data.ISqlBasedProvider getSqlHelper()
		{
            // Double-checked creation: the unlocked test skips the lock once a provider exists,
            // and the locked test keeps two threads from each creating one.
            if (_sqlHelper == null)
			{
                lock (_syncLock)
                {
                    if (_sqlHelper == null)
                        _sqlHelper = new TELVINIA.Utils.Data.SqlHelper(connectionString);

                    // An empty setting leaves the log file untouched; when hosted, a virtual path
                    // such as ~/logs/sql.log is mapped to a physical path.
                    string pLog = PortalController.Configuration.GetConfigurationValue("", "SqlPerformanceLogFile");
                    if (!string.IsNullOrEmpty(pLog))
                    {
                        // map log file to server path if hosted
                        _sqlHelper.PerformanceLogFile = System.Web.Hosting.HostingEnvironment.IsHosted ? System.Web.Hosting.HostingEnvironment.MapPath(pLog) : pLog;
                    }

                    if(TELVINIA.Utils.Tools.ToBool(PortalController.Configuration.GetConfigurationValue("", "LogSqlQueries")))
                    {
                        _sqlHelper.Logger = TELVINIA.Utils.ServiceContainer.ApplicationServiceContainer.GetService<TELVINIA.Utils.Logging.ILogProvider>();
                    }
                }
			}

            return _sqlHelper;
        }

		protected virtual string connectionString
		{
			get
			{
				if(String.IsNullOrEmpty(_connectionString))
					return PortalController.Settings.ConnectionString;
				else
					return _connectionString;
			}
		}
		protected object syncLock
		{
			get
			{
				return _syncLock;
			}
		}
		/// <summary>
		/// Drops the provider reference without disposing it and replaces the lock, so the next
		/// getSqlHelper call builds a new provider.
		/// </summary>
		protected virtual void initInstance()
		{
            _sqlHelper = null;
            _syncLock = new object();
		}

        #region IDisposable Members

        public bool ColumnAllowsNull(string columnName)
        {
            return columnAllowsNull(columnName);
        }

        /// <summary>
        /// By default every column is reported as not nullable; derived factories override this.
        /// </summary>
        protected virtual bool columnAllowsNull(string columnName)
        {
            return false;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (_autoDisposeProvider)
                {
                    lock (_syncLock)
                    {
                        ((IDisposable)_sqlHelper)?.Dispose();
                    }
                }
                isDisposed = true;
            }
        }

        ~EntitySQLFactoryBase()
        {
            Dispose(false);
        }

        #endregion IDisposable Members
    }
}
