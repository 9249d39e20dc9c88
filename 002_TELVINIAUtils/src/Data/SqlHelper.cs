using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using TELVINIA.Utils.Xml;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Logging;
using System.Runtime.InteropServices;
using System.Data.Common;
using System.Runtime.ExceptionServices;


namespace TELVINIA.Utils.Data
{
    #region Sql Helper Implementation


    public class SqlHelper: IDisposable, ISqlBasedProvider
    {
        #region Other Structures and enums

        /// <summary>
        /// This is an immutable snapshot of server properties, cached per connection string.
        /// </summary>
        public class SqlServerInfo
        {
            public readonly string ProductVersion;
            public readonly string ProductLevel;
            public readonly string Edition;
            public readonly string Collation;
            public readonly bool IsFullTextInstalled;
            public readonly SqlServerVersion ServerVersion;
            
            #region Constructor

            public SqlServerInfo(string productVersion, string productLevel, string edition, string collation, int isFullTextInstalled )
            {
                ProductVersion = productVersion;
                ProductLevel = productLevel;
                Edition = edition;
                Collation = collation;
                // Only the value 1 counts as installed. Any other value gives false.
                IsFullTextInstalled = isFullTextInstalled == 1;

                // The major version is taken from the text before the first dot. For example,
                // "10.50.1600.1" gives 10. A non-numeric first part makes int.Parse throw.
                string[] vers = ProductVersion.Split('.');
                int intVersion = int.Parse(vers[0]);
                ServerVersion = (SqlServerVersion)intVersion;
            }
            #endregion

            public bool Is2005OrNewer
            {
                get
                {
                    // For example, a ProductVersion starting with "9." returns true and one
                    // starting with "8." returns false.
                    return ((int) ServerVersion) >= 9;
                }
                
            }
        }


        #endregion

        


        #region Private Members

        /// <summary>
        /// Holds information about query server versions. Key is connection string and SqlServerInfo object
        /// </summary>
        static IDictionary<string, SqlServerInfo> _sqlServerInfo = new Dictionary<string, SqlServerInfo>();

        private string _connStr;
        /// <summary>
        /// determines whether the internal queue is currently being written out to file
        /// to avoid file lock conflicts when saving individual queries.
        /// </summary>
        private bool _isProcessingPerfQueue;
        private object _syncLock = new object();

        /// <summary>
        /// This dictionary is shared by all instances and accessed only while locking on the
        /// dictionary itself, from callers and from the timer thread.
        /// </summary>
        static IDictionary<int, connectionInfo> _watchOpenConnections = new Dictionary<int, connectionInfo>();
        /// <summary>
        /// The single-argument Timer constructor creates a timer that does not fire until Change is
        /// called.
        /// </summary>
        static Timer _watchConnCheckTimer = new Timer(checkForOpenConnections);
        /// <summary>
        /// Watch ids only increase, so a removed id is never handed out again.
        /// </summary>
        static int _watchConnCounter = 0;

        bool _useTransaction = false;
        SqlTransaction _transaction = null;

        static IConfigManager _config = null;
        static bool _watchIncludeStackTrace = false;

        bool _markedToRollback = false;

        /// <summary>
        /// Internal transaction counter since we don't track internal 
        /// SQL Server transactions properly with @@trancount.
        /// </summary>
        int _tranCount = 0;

        /// <summary>
        /// Global timeout in seconds for all queries. Default = 90
        /// </summary>
        private int _timeout = 90;

        /// <summary>
        /// Handle to read only connection
        /// </summary>
        private SqlConnection _connection = null;

        /// <summary>
        /// Determines whether connection will remain open for the life of the object.
        /// 
        /// Note: Clean up of object requires that Dispose() is called as GC will not
        ///       automatically close the connection.
        /// </summary>
        private bool _keepConnectionOpen = false;
        string _sqlDateFormat = "ymd";
        /// <summary>
        /// A value of -1 means the connection is not registered. Removing or updating -1 has no
        /// effect.
        /// </summary>
        int _watchId = -1;

        TimeSpan _lastQueryExecutionTime = TimeSpan.Zero;

        string _performanceLogFile = null;
        /// <summary>
        /// Callers add to this queue, and a background flush drains it.
        /// </summary>
        Queue<string> _perfDataQueue = new Queue<string>();

        #endregion
        #region Constructor and Destructors

        /// <summary>
        /// No connection is created here. openConnection builds one from this string on first use.
        /// </summary>
        public SqlHelper(string connectionString)
        {
            _connStr = connectionString;
        }

        /// <summary>
        /// This helper never closes a connection passed in here through its own close calls,
        /// because keep-open is forced. Dispose still closes and disposes it. Server info is read
        /// at once only if the connection is already open.
        /// </summary>
        public SqlHelper(SqlConnection connection)
        {
            _connection = connection;
            if (_connection != null)
                _connStr = _connection.ConnectionString;
            _keepConnectionOpen = true;

            if (_connection.State == ConnectionState.Open)
                initSqlServerInfo();
        }

        #endregion

        #region Connection Management and Performance

        /// <summary>
        /// This is the timer callback, which runs every 20 seconds while connections are watched.
        /// Entries whose connection was collected or closed are dropped silently. Entries idle for
        /// more than 2 minutes are dropped too, and a warning is logged only if the connection is
        /// still open. The connection itself is never closed here. When the list becomes empty, the
        /// timer is stopped.
        /// </summary>
        static void checkForOpenConnections(object state)
        {
            lock (_watchOpenConnections)
            {
                if (_watchOpenConnections.Count == 0)                   
                    return;

                DateTime utcNow = DateTime.UtcNow;
                IList<int> removeItems = new List<int>();
                foreach (KeyValuePair<int, connectionInfo> kvp in _watchOpenConnections)
                {
                    int key = kvp.Key;
                    connectionInfo ci = kvp.Value;
                    if (ci == null ||
                        ci.Connection == null ||
                        ci.Connection.State == ConnectionState.Closed)
                        removeItems.Add(key);
                    else if ((utcNow - ci.LastAccess).TotalMinutes > 2)
                    {
                        // An idle connection is reported once. Its entry is removed, so later
                        // activity on it does not report it again.
                        removeItems.Add(key);
                    }
                }

                for (int i = 0; i < removeItems.Count; i++)
                {
                    int key = removeItems[i];

                    connectionInfo ci = _watchOpenConnections[key];
                    if (ci != null && ci.Connection != null && ci.Connection.State != ConnectionState.Closed)
                    {
                        // The warning is written only when an ILogProvider is registered. The
                        // stack trace is null unless WatchStackTrace is configured.
                        ILogProvider log = ServiceContainer.ApplicationServiceContainer.GetService<ILogProvider>();
                        if (log != null)
                            log.LogWarning(null, null, "SQLHelper.Watch", null, "Connection was open for more than 2 minutes.", ci.StackTrace);

                    }

                    _watchOpenConnections.Remove(key);
                }

                // Change(-1, -1) disables the timer until addWatchedConnection starts it again.
                if (_watchOpenConnections.Count == 0)
                    _watchConnCheckTimer.Change(-1, -1);

            }
        }

        /// <summary>
        /// This is a watch entry. It holds the connection weakly together with its last access time
        /// and an optional stack trace from when it opened.
        /// </summary>
        class connectionInfo
        {
            public DateTime LastAccess;
            public string StackTrace;
            /// <summary>
            /// A weak reference is used so the watch list does not keep a forgotten connection
            /// alive. Once it is collected, Connection returns null and the entry is dropped.
            /// </summary>
            WeakReference _connRef = null;

            public connectionInfo(SqlConnection connection, DateTime lastAccess)
            {
                _connRef = new WeakReference(connection);
                LastAccess = lastAccess;
                StackTrace = null;

                // The configuration is read once per process, by the first watched connection that
                // finds an IConfigManager. If none is registered, the lookup is repeated on each
                // later construction.
                if (_config == null)
                {
                    _config = ServiceContainer.ApplicationServiceContainer.GetService<IConfigManager>();
                    
                    // ensure we're not getting called recursively
                    if (_config != null)
                    {
                        string value = _config.GetValue("SQLHelper", "WatchStackTrace");
                        if (value != null)
                            _watchIncludeStackTrace = Tools.StringToBool(value);
                    }
                }

                if (_watchIncludeStackTrace)
                {
                    // When enabled, a stack trace with file information is captured each time a
                    // connection opens. This is so the warning can show where a long-lived
                    // connection came from.
                    StackTrace st = new StackTrace(true);
                    StackTrace = st.ToString();
                }
            }

            public SqlConnection Connection
            {
                get
                {
                    if (_connRef == null || !_connRef.IsAlive)
                        return null;

                    return _connRef.Target as SqlConnection;
                }
            }
        }

        static int addWatchedConnection(SqlConnection connection)
        {
            int id;
            lock (_watchOpenConnections)
            {
                ++_watchConnCounter;
                id = _watchConnCounter;
                connectionInfo ci = new connectionInfo(connection, DateTime.UtcNow);
                _watchOpenConnections.Add(id, ci);
                // The timer is started only when the first entry is added, with a 20-second delay
                // and a 20-second period.
                if (_watchOpenConnections.Count == 1)
                    _watchConnCheckTimer.Change(20000, 20000);
            }

            return id;
        }

        /// <summary>
        /// A missing key is ignored. This covers an entry that the timer already removed, or a
        /// watch id of -1.
        /// </summary>
        static void updateWatchedConnection(int key)
        {
            lock (_watchOpenConnections)
            {
                connectionInfo ci;
                if (_watchOpenConnections.TryGetValue(key, out ci))
                {
                    ci.LastAccess = DateTime.UtcNow;
                }
            }
        }
        static void removeWatchedConnection(int key)
        {
            lock (_watchOpenConnections)
            {
                _watchOpenConnections.Remove(key);
                if (_watchOpenConnections.Count == 0)
                    _watchConnCheckTimer.Change(-1, -1);

            }
        }

        /// <summary>
        /// The connection is always disposed. The method returns true only if Open succeeded;
        /// otherwise the exception is returned through the out parameter.
        /// </summary>
        public static bool TestConnection(string connectionString, out Exception exception)
        {
            exception = null;
            SqlConnection connection = new SqlConnection(connectionString);

            try
            {
                connection.Open();
            }
            catch (Exception e)
            {
                exception = e;
                return false;
            }
            finally
            {
                connection.Dispose();
            }

            return true;
        }


        #endregion

        #region Connections and Transaction Management Methods

        /// <summary>
        /// Connection transaction
        /// </summary>
        public SqlTransaction Transaction
        {
            get { return _transaction; }
        }

        DbTransaction ISqlBasedProvider.Transaction
        {
            get { return this.Transaction; }
        }
        /// <summary>
        /// Returns transaction count with optional incrementing/decrementing
        /// of transaction count.
        /// 
        /// Uses internal transaction counter since SQL Server doesn't 
        /// properly track internal transaction counts with @@tran_count
        /// inside of data functions.
        /// </summary>
        /// <returns></returns>
        int incTranCount()
        {
            _tranCount++;
            return _tranCount;
        }
        int decTranCount()
        {
            _tranCount--;
            // A count below zero means the internal counter lost track. The server's @@TRANCOUNT
            // is then adopted. If the server also reports zero, there is nothing left to end, so
            // this throws.
            if (_tranCount < 0)
            {
                int level = GetDBTranCount(_connection);
                if (level == 0)
                    throw new Exception("Decreasing transaction count below zero.");

                _tranCount = level;
            }
            return _tranCount;
        }
        public int InternalTranCount
        {
            get { return _tranCount; }
        }
        public int GetDbTranCount(bool forceFromDb)
        {
            if (forceFromDb)
                return this.InternalTranCount;
            else
            {
                openConnection();
                return GetDBTranCount(_connection);
            }
        }

        public static int GetDBTranCount(SqlConnection connection)
        {
            // Without an open connection, 0 is returned and the database is not queried.
            if (connection == null || connection.State != ConnectionState.Open)
                return 0;

            SqlCommand cmd = connection.CreateCommand();
            cmd.CommandText = "SELECT @@TRANCOUNT";
            cmd.CommandType = CommandType.Text;

            return (int)cmd.ExecuteScalar();
        }

        /// <summary>
        /// Starts a connection level transaction.
        /// </summary>
        /// <returns></returns>
        public SqlTransaction BeginTransaction()
        {
            // createNew is passed as true, so a transaction is started even when UseTransaction is
            // off.
            return BeginTransaction(IsolationLevel.Unspecified, null, true);
        }

        DbTransaction ISqlBasedProvider.BeginTransaction()
        {
            return this.BeginTransaction();
        }

        /// <summary>
        /// Begins a Transaction using the default behavior
        /// of standard UseTransaction property setting.
        /// 
        /// Use this method to create a command explicit
        /// transaction. Use CreateNew for ExecuteSql* functions.
        /// </summary>
        /// <param name="createNew">If set to true will always ensure a new transaction.
        /// If false and there's a transaction that hasn't been completed will use the 
        /// existing transactions.
        /// </param>
        /// <returns>Returns a SqlTransaction object if a transaction is created otherwise null.</returns>
        public SqlTransaction BeginTransaction(bool createNew)
        {
            checkDisposed();

            // openConnection after check so connection doesn't open unnecessarily
            openConnection();

            return BeginTransaction(IsolationLevel.Unspecified, null, createNew);
        }

        DbTransaction ISqlBasedProvider.BeginTransaction(bool createNew)
        {
            return this.BeginTransaction(createNew);
        }

        /// <summary>
        /// Begins a new Transaction and sets the internal Transaction variable.
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <param name="transactionName"></param>
        /// <param name="createNew"></param>
        /// <returns></returns>
        public SqlTransaction BeginTransaction(IsolationLevel isolationLevel, string transactionName, bool createNew)
        {
            checkDisposed();

            // The result becomes the shared transaction. It is null when no transaction was
            // started, which happens when createNew and UseTransaction are both false.
            _transaction = internalBeginTransaction(isolationLevel, transactionName, createNew);
            return _transaction;
        }

        DbTransaction ISqlBasedProvider.BeginTransaction(IsolationLevel isolationLevel, string transactionName, bool createNew)
        {
            return this.BeginTransaction(isolationLevel, transactionName, createNew);
        }

        /// <summary>
        /// Commit a SQL transaction. Logic will automatically
        /// check whether a transaction exists.
        /// </summary>
        public void CommitTransaction()
        {
            CommitTransaction(_transaction);
        }

        /// <summary>
        /// Commit a SQL transaction. Logic will automatically
        /// check whether a transaction exists.
        /// </summary>
        public void CommitTransaction(SqlTransaction transaction)
        {
            checkDisposed();

            // A null transaction or a closed connection makes this a no-op instead of an error.
            if (transaction == null ||
                _connection == null ||
                _connection.State != ConnectionState.Open)
                return;

            internalCommitTransaction(transaction);
        }


        /// <summary>
        /// Rollback a SQL transaction Logic will automatically
        /// check whether a transaction exists.
        /// </summary>
        public void RollbackTransaction()
        {
            RollbackTransaction(_transaction);
        }

        /// <summary>
        /// Rollback a SQL transaction Logic will automatically
        /// check whether a transaction exists.
        /// </summary>
        public void RollbackTransaction(SqlTransaction transaction)
        {
            checkDisposed();

            if (transaction == null ||
                _connection == null ||
                _connection.State != ConnectionState.Open)
                return;

            internalRollbackTransaction(transaction);
        }

        /// <summary>
        /// Commit or Rolls back a transaction if the transaction count has been
        /// decremented to match the initial transaction in BeginTransaction().
        /// Only then will the transaction actually be commited or rolled back.
        /// </summary>
        private void commitOrRollback()
        {
            // Rollback or commit runs only once, when the nesting count has reached zero.
            // _transaction is cleared in the finally block even if Commit or Rollback throws, so a
            // failed end never leaves a dead shared transaction behind.
            if (_transaction == null)
                return;

            try
            {
                if (_markedToRollback)
                {
                    // The flag is reset before Rollback so that a throwing Rollback does not mark
                    // the next transaction.
                    _markedToRollback = false;
                    _transaction.Rollback();
                }
                else
                    _transaction.Commit();
            }
            finally
            {
                _transaction = null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Determines whether transactions are started and committed automatically.
        /// This flag is used as the default for all operations using UseTransaction.
        /// 
        /// Specific transaction methods (like ExecSqlNonQuery() ) allow overriding this setting
        /// if a transaction is passed in.
        /// </summary>
        public bool UseTransaction
        {
            get { return _useTransaction; }
            set { _useTransaction = value; }
        }

        /// <summary>
        /// Global command timeout for Commands in seconds.
        /// </summary>
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        /// <summary>
        /// Determines whether the connection remains open until
        /// KeepOpen is set to false or the object is disposed.
        /// 
        /// Use this method to keep the connection open. Otherwise the
        /// connection is opened and closed for each method to conserve
        /// resources and connection count.
        /// </summary>
        public bool KeepConnectionOpen
        {
            get { return _keepConnectionOpen; }
            set { _keepConnectionOpen = value; }
        }



        /// <summary>
        /// SQL Date format that's used to format dates in SQL statements as a responds to the
        /// server setting. The default is 'ymd'. Use whatever DBCC USEROPTIONS returns in
        /// dateformat:
        ///
        /// (3) “ymd” 
        /// or
        /// (4) “dmy” 
        /// </summary>
        public string SqlDateFormat
        {
            get { return _sqlDateFormat; }
            set { _sqlDateFormat = value; }
        }

        /// <summary>
        /// Returns whether the internal connection of this object is active.
        /// </summary>
        public bool IsConnectionOpen
        {
            get
            {
                if (_connection == null) return false;
                return _connection.State == ConnectionState.Open;
            }
        }

        /// <summary>
        /// Elaspsed time of the last SQL operation that 
        /// was performed on this connection.
        /// </summary>
        public TimeSpan LastQueryExecutionTime
        {
            get { return _lastQueryExecutionTime; }
        }

        #endregion

        #region Sql Server Info

        /// <summary>
        /// This is a cache lookup keyed by the exact connection string. On a miss, a temporary
        /// helper is opened and closed only to fill the cache. Connection errors are swallowed, so
        /// null is returned for an unreachable server.
        /// </summary>
        public static SqlServerInfo GetSqlServerInfo(string connectionString)
        {
            SqlServerInfo info = null;
            
            // see if we have it in the cache
            if (!_sqlServerInfo.TryGetValue(connectionString, out info))
            {
                using (SqlHelper helper = new SqlHelper(connectionString))
                {
                    try
                    {
                        helper.openConnection();                    
                        helper.closeConnection();
                    }
                    catch
                    {
                        /* squelch */
                    }
                }

                // opening the connection fills the cache
                _sqlServerInfo.TryGetValue(connectionString, out info);
            }

            return info;
        }

        public SqlServerInfo GetSqlServerInfo()
        {
            if (_connection != null)
                return GetSqlServerInfo(_connection.ConnectionString);
            else
                return GetSqlServerInfo(_connStr);
        }

        /// <summary>
        /// Internal method that is called from openConnection.
        /// Reads some basic server info about SQL Server
        /// that can be useful for some operations.
        /// </summary>
        private SqlServerInfo initSqlServerInfo()
        {
            SqlServerInfo info = null;
            lock (_sqlServerInfo)
            {
                // The info is cached under the open connection's ConnectionString and also under
                // _connStr when that differs. This lets the static lookup find it by either
                // string.
                info = initSqlServerInfo(_connection.ConnectionString);

                // cache it with connection string as key
                if (!string.IsNullOrEmpty(_connStr) && 
                    !_sqlServerInfo.ContainsKey(_connStr))
                    _sqlServerInfo.Add(_connStr, info);
            }
            return info;
        }

        /// <summary>
        /// Internal method that is called from openConnection.
        /// Reads some basic server info about SQL Server
        /// that can be useful for some operations.
        /// </summary>
        private SqlServerInfo initSqlServerInfo(string connectionString)
        {
            SqlServerInfo info = null;

            // Monitor locks are reentrant, so the caller that already holds this lock can enter
            // again on the same thread.
            lock (_sqlServerInfo)
            {
                if (!_sqlServerInfo.ContainsKey(connectionString))
                {
                    // KeepConnectionOpen is forced on while the info query runs and is restored
                    // afterwards, even on failure. The nested ExecSqlReaderToArrayList finds the
                    // connection already open, so it neither reopens it nor re-enters this query.
                    bool oldValue = _keepConnectionOpen;
                    try
                    {
                        string sql = "SELECT SERVERPROPERTY('ProductVersion') ProductVersion, SERVERPROPERTY ('ProductLevel') ProductLevel, SERVERPROPERTY ('Edition') Edition, SERVERPROPERTY('Collation') Collation, SERVERPROPERTY('IsFullTextInstalled') IsFullTextInstalled";
                        _keepConnectionOpen = true;
                        ArrayList list = ExecSqlReaderToArrayList(sql);
                        object[] row = list[0] as object[];

                        // row[4] must unbox as int. A server returning NULL there throws, and the
                        // catch below then leaves info null.
                        info = new SqlServerInfo(row[0].ToString(), row[1].ToString(), row[2].ToString(), row[3].ToString(), (int)row[4]);
                        _sqlServerInfo.Add(connectionString, info);
                    }
                    catch { /* eat exceptions */ }
                    _keepConnectionOpen = oldValue;
                }
            }

            return info;
        }

        #endregion

        #region Opening and Closing Global Connection and Command Creation

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <returns>Returns true if the connection was opened otherwise false if the
        /// connection was open already.</returns>
        private bool openConnection()
        {
            checkDisposed();

            // An already open connection is left as is and only its watch timestamp is refreshed.
            // Returning false tells the caller it did not open the connection and so must not
            // close it.
            if (_connection != null && _connection.State == ConnectionState.Open)
            {
                updateWatchedConnection(_watchId);
                return false;
            }

            bool opened = false;
            if (_connection == null)
                _connection = new SqlConnection(_connStr);

            // retry connection up to 3 times in case of timeout
            int count = 0;
            // Open is tried at most three times with a 100 ms pause between tries. The third
            // failure is rethrown. A connection is registered with the watch list only after a
            // successful Open.
            while (true)
            {
                try
                {
                    _connection.Open();
                    _watchId = addWatchedConnection(_connection);
                    opened = true;
                }
                catch (Exception)
                {
                    count++;
                    if (count == 3)
                        throw;

                    Thread.Sleep(100);
                    continue;
                }
                break;
            }

            // Read some basic SQL Server Info
            if (_connection.State == ConnectionState.Open)
            {
                // The server info is read on every open, but initSqlServerInfo skips the query
                // once the connection string is cached.
                initSqlServerInfo();
            }

            return opened;
        }

        /// <summary>
        /// Closes the internal data connection.
        /// </summary>        
        public bool CloseConnection()
        {

            return closeConnection();
        }

        private bool closeConnection()
        {
            return closeConnection(_transaction);
        }

        /// <summary>
        /// Closes the internal data connection.
        /// </summary>
        /// <returns>Returns true if the connection was closed. If there's a transaction pending the
        /// connection won't be closed.</returns>
        private bool closeConnection(IDbTransaction transaction)
        {
            // The connection is closed only when KeepConnectionOpen is off and no shared
            // transaction is in use. A transaction that is the shared _transaction keeps the
            // connection open so the outer scope can still commit it. A null or foreign
            // transaction does not block the close.
            if (_connection != null && !_keepConnectionOpen &&
                ( transaction == null || transaction != _transaction))
            {
                _connection.Close();
                _connection.Dispose();

                removeWatchedConnection(_watchId);

                _connection = null;                
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns a SqlCommand instance whose Connection and Transaction properties are
        /// already linked up to the current connection. Enter your SQL text
        /// in the returned Command.SqlText property and use one of the
        /// SqlCommand methods for execution. Make sure you Dispose the 
        /// SqlCommand object when you're done to the close the Connection
        /// otherwise the Connection stays open.
        /// </summary>
        /// <returns></returns>
        private SqlCommand createCommand(string sql, IDbTransaction transaction)
        {
            SqlCommand cmd = new SqlCommand(sql, _connection, transaction as SqlTransaction);
            cmd.CommandTimeout = _timeout;

            return cmd;
        }

        /// <summary>
        /// Returns a SqlCommand instance whose Connection and Transaction properties is
        /// already linked up to the current connection. Enter your SQL text
        /// in the returned Command.SqlText property and use one of the
        /// SqlCommand methods for execution. Make sure you Dispose the 
        /// SqlCommand object when you're done to the close the Connection
        /// otherwise the Connection stays open.
        /// </summary>
        /// <returns></returns>
        public SqlCommand CreateCommand()
        {
            // The command is bound to the connection and shared transaction as they are at call
            // time. Before any connection has been opened, its Connection is null.
            SqlCommand cmd = new SqlCommand("", _connection, _transaction);
            cmd.CommandTimeout = _timeout;
            return cmd;
        }

        IDbCommand ISqlBasedProvider.CreateCommand()
        {
            return this.CreateCommand();
        }

        #endregion

        #region Transaction Helper Methods

        /// <summary>
        /// Internal function that creates a new transaction and 
        /// sets the _transaction object controled by the established
        /// policy.        
        /// 
        /// This method doesn't set _transaction. It only checks to see if
        /// a new transaction should even be created (based on UseTransaction
        /// property setting) 
        /// 
        /// </summary>
        /// <returns></returns>
        private SqlTransaction internalBeginTransaction(bool forceTransaction)
        {
            return this.internalBeginTransaction(IsolationLevel.Unspecified, null, forceTransaction);
        }        

        /// <summary>
        /// Internal function that creates a new transaction based on the _transaction
        /// variable. If _transaction is initialized and is on the same
        /// connection the _tranCount variable is incremented.
        /// </summary>
        /// <param name="isolationLevel"></param>
        /// <param name="transactionName"></param>
        /// <param name="forceTransaction"></param>
        /// <returns></returns>
        private SqlTransaction internalBeginTransaction(
            IsolationLevel isolationLevel = IsolationLevel.Unspecified,
            string transactionName = null,
            bool forceTransaction = false
        )
        {
            // see if we already have a transaction we can use
            if ( _transaction != null )
            {
                // An existing shared transaction is reused, and its count raised, only if it
                // belongs to the current connection object. This applies even when
                // forceTransaction is true, so BeginTransaction(createNew: true) still joins an
                // open shared transaction.
                if (_transaction.Connection != null && _transaction.Connection == _connection)
                {
                    incTranCount();
                    return _transaction;
                }
                else
                {
                    // A shared transaction tied to another or a dropped connection is discarded
                    // and the counter restarts at zero, so stale nesting does not carry over.
                    _transaction = null;
                    _tranCount = 0;
                }
            }

            // Start Transaction if this call should have one
            if (forceTransaction || _useTransaction)
            {
                openConnection();
                // The new transaction is returned but not stored in _transaction here. Only the
                // public BeginTransaction overload stores it. Until then,
                // internalCommit/RollbackTransaction treat it as a foreign transaction and end it
                // directly.
                SqlTransaction trans = _connection.BeginTransaction(isolationLevel, transactionName);
                incTranCount();
                
                return trans;
            }

            return null;
        }
        private void internalCommitTransaction(IDbTransaction transaction)
        {
            // nothing to do
            if (transaction == null)
                return;

            // A transaction equal to the shared _transaction only lowers the nesting count. The
            // real commit happens only when the count reaches zero. For example,
            // BeginTransaction() sets the count to 1. An inner ExecSqlNonQuery with useTransaction
            // reuses the same transaction and raises the count to 2. Its commit lowers the count
            // to 1 and sends nothing to the server. The outer CommitTransaction then lowers it to
            // 0 and commits.
            if (transaction.Equals(_transaction))
            {
                decTranCount();
                if (_tranCount == 0)
                {
                    commitOrRollback();
                }
            }
            else
            {
                // Any transaction other than the shared one is committed directly, with no count
                // bookkeeping.
                transaction.Commit();
            }
        }

        private void internalRollbackTransaction(IDbTransaction transaction)
        {
            if (transaction == null)
                return;

            // must be the internal transaction - controls transaction stacking
            if (transaction.Equals(_transaction))
            {
                decTranCount();
                if (_tranCount == 0)
                {
                    // mark the transaction to rollback - we still need to commit/rollback the transaction on SQL
                    _markedToRollback = true;
                    commitOrRollback();
                }
            }
            else
            {
                transaction.Rollback();
            }

        }

        /// <summary>
        /// Sets common command properties of any of the following Exec* commands
        /// Includes setting connection, timeout and transaction.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private void setCommandProperties(IDbCommand cmd, IDbTransaction transaction)
        {
            cmd.Connection = _connection;
            cmd.CommandTimeout = _timeout;
            if (transaction != null && cmd.Transaction == null)
                cmd.Transaction = transaction;
        }

        #endregion 


        #region Exec* Data Methods

        #region ExecSqlNonQuery

        /// <summary>
        /// Executes a non-query SQL statement and returns the result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if
        /// UseTransaction is true. Error handling is automatically provided for any Update
        /// or other SQL statements created with this method.
        /// </summary>
        /// <param name="sql">SQL Statement</param>
        public int ExecSqlNonQuery(string sql)
        {
            using (SqlCommand cmd = new SqlCommand(sql))
            {
                return ExecSqlNonQuery(cmd);
            }
        }

        /// <summary>
        /// Executes a non-query SQL statement and returns the
        /// result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if.
        /// UseTransaction is true.
        /// </summary>
        /// <param name="sql">SQL statement to execute as non-query</param>
        /// <param name="useTransaction">
        /// If this parameter is passed and not null it overrides the UseTransaction
        /// property to determine transaction semantics.
        /// </param>
		public int ExecSqlNonQuery(string sql, bool useTransaction)
		{
            using (SqlCommand cmd = new SqlCommand(sql))
            {
                return ExecSqlNonQuery(cmd, useTransaction);
            }
        }

		/// <summary>
		/// Executes a non-query SQL statement and returns the result as an integer.
		/// 
		/// Use this method for any statements where you aren't returning recordsets.
		/// 
		/// If not transaction is passed a transaction is automatically created if.
		/// UseTransaction is true.
		/// </summary>
		/// <param name="sql">SQL statement to execute as non-query</param>
		/// <param name="sqlParameters">parameter to push into SQL statement</param>
		public int ExecSqlNonQuery(string sql, SqlParameter[] sqlParameters)
        {
            return ExecSqlNonQuery(sql, sqlParameters, false);
		}


        /// <summary>
        /// Executes a non-query SQL statement and returns the result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if.
        /// UseTransaction is true.
        /// </summary>
        /// <param name="sql">SQL statement to execute as non-query</param>
        /// <param name="sqlParameters">parameter to push into SQL statement</param>
        /// <param name="useTransaction">
        /// If this parameter is passed and not null it overrides the UseTransaction
        /// property to determine transaction semantics.
        /// </param>
        public int ExecSqlNonQuery(string sql, SqlParameter[] sqlParameters, bool useTransaction)
        {
            // Every Exec* method follows the same pattern. It records whether it opened the
            // connection and closes it only in that case. Nested calls on an already open
            // connection therefore leave it open for the outer caller.
            bool opened = openConnection();
            SqlTransaction transaction = internalBeginTransaction(useTransaction);
            int result = 0;
            try
            {
                result = ExecSqlNonQuery(sql, sqlParameters, transaction);

                internalCommitTransaction(transaction);
            }
            catch
            {
                internalRollbackTransaction(transaction);
                throw;
            }
            finally
            {
                if (opened)
                    closeConnection(transaction);
            }
            return result;
        }

        /// <summary>
        /// Executes a non-query SQL statement and returns the result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if.
        /// UseTransaction is true.
        /// </summary>
        /// <param name="sql">SQL statement to execute as non-query</param>
        /// <param name="sqlParameters">parameter to push into SQL statement</param>
        /// <param name="transaction">explicit transaction to use</param>
        public int ExecSqlNonQuery(string sql, SqlParameter[] sqlParameters, IDbTransaction transaction)
        {
            // The timing is reset first, so a call that throws leaves LastQueryExecutionTime at
            // zero rather than showing an older value.
            _lastQueryExecutionTime = TimeSpan.Zero;
            DateTime tStart = DateTime.UtcNow;

            int result = 0;

            bool opened = openConnection();
            // When the caller passes a transaction, it is used as is and left for the caller to
            // end. Otherwise a transaction is started only if UseTransaction is on or a shared one
            // already exists.
            IDbTransaction isTransaction = transaction ?? internalBeginTransaction(false);
            try
            {
                using (SqlCommand cmd = createCommand(sql, isTransaction))
                {
                    // sqlParameters must not be null. A SqlParameter can belong to only one
                    // command's collection, and disposing the command does not detach it. The same
                    // parameter instances therefore cannot be passed to a second call.
                    for (int i = 0; i < sqlParameters.Length; i++)
                    {
                        cmd.Parameters.Add(sqlParameters[i]);
                    }
                    result = cmd.ExecuteNonQuery();

                    // isTransaction differs from transaction only when this method obtained it, so
                    // only then does this method commit or roll it back.
                    if (isTransaction != transaction)
                        internalCommitTransaction(isTransaction);
                }
            }
            catch
            {
                if (isTransaction != transaction)
                    internalRollbackTransaction(isTransaction);
                throw;
            }
            finally
            {
                if (opened)
                    closeConnection(isTransaction);
            }
            _lastQueryExecutionTime = DateTime.UtcNow -  tStart;
            return result;
        }


        /// <summary>
        /// Executes a non-query ADO.NET Command object and returns the
        /// result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if.
        /// UseTransaction is true.
        /// </summary>
        /// <param name="cmd">Command object preconfigured</param>
        public int ExecSqlNonQuery(IDbCommand cmd)
        {
            return ExecSqlNonQuery(cmd as SqlCommand);
        }

        /// <summary>
        /// Executes a non-query ADO.NET Command object and returns the
        /// result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if
        /// UseTransaction is true.
        /// </summary>
        /// <param name="cmd">Command object preconfigured</param>
        public int ExecSqlNonQuery(SqlCommand cmd)
        {
            return ExecSqlNonQuery((IDbCommand)cmd, false);
            
        }


        /// <summary>
        /// Executes a non-query ADO.NET Command object and returns the
        /// result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if.
        /// UseTransaction is true.
        /// </summary>
        /// <param name="cmd">Command object preconfigured</param>
        /// <param name="useTransaction">
        /// If this parameter is passed and not null it overrides the UseTransaction
        /// property to determine transaction semantics.
        /// </param>
        public int ExecSqlNonQuery(IDbCommand cmd, bool useTransaction)
        {
            bool opened = openConnection();
            SqlTransaction transaction = internalBeginTransaction(useTransaction);
            int result = 0;
            try
            {
                result = ExecSqlNonQuery(cmd, transaction);

                internalCommitTransaction(transaction);
            }
            catch
            {
                internalRollbackTransaction(transaction);
                throw;
            }
            finally
            {
                if (opened)
                    closeConnection(transaction);
            }
            return result;

        }


        /// <summary>
        /// Executes a non-query ADO.NET Command object and returns the
        /// result as an integer.
        /// 
        /// Use this method for any statements where you aren't returning recordsets.
        /// 
        /// If not transaction is passed a transaction is automatically created if.
        /// </summary>
        /// <param name="cmd">Command object preconfigured</param>
        /// <param name="transaction">
        /// If this parameter is passed and not null this
        /// transaction will be used to execute in.
        /// </param>
        public int ExecSqlNonQuery(IDbCommand cmd, IDbTransaction transaction)
        {
            _lastQueryExecutionTime = TimeSpan.Zero;
            DateTime tStart = DateTime.UtcNow;

            int result = 0;

            bool opened = openConnection();
            IDbTransaction isTransaction = transaction ?? internalBeginTransaction(false);
            try
            {
                // Connection and timeout are overwritten on the caller's command. A transaction
                // the command already carries is kept.
                setCommandProperties(cmd, isTransaction);

                try
                {                
                    result = cmd.ExecuteNonQuery();
                    if (isTransaction != transaction)
                        internalCommitTransaction(isTransaction);
                }
                catch (Exception)
                {
                    if (isTransaction != transaction)
                        internalRollbackTransaction(isTransaction);
                    throw;
                }
                finally
                {
                    // The caller's command is always disposed here, whether execution succeeded or
                    // failed.
                    cmd.Dispose();
                }
            }
            finally
            {
                if (opened)
                    closeConnection(isTransaction);
            }

            _lastQueryExecutionTime = DateTime.UtcNow - tStart;
            return result;
        }

        

        #endregion

        #region ExecSqlTableSchema

        /// <summary>
        /// Retrieves schema information for a given table from the server.
        /// 
        /// Returns a DataTable that represents the high level schema.
        /// 
        /// The following columns are returned
        ///     Column Name
        ///     DataType
        ///     Length of the Column
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public DataTable GetSqlTableSchema(string tableName)
        {
            bool opened = openConnection();

            DataTable dt = null;
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    setCommandProperties(cmd, null);
                    cmd.CommandText = string.Format("SELECT * FROM {0}", MakeColumnName(tableName));
                    // KeyInfo adds key and base-table details to the schema table. The SELECT *
                    // makes it cover every column.
                    SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.KeyInfo);
                    dt = reader.GetSchemaTable();
                }
            }
            finally
            {
                if (opened)
                    closeConnection();
            }

            return dt;
        }

        /// <summary>
        /// Retrieves extended schema information for a given table from the server.
        /// </summary>
        /// <param name="tableName">Name of the underlying SQL table</param>
        /// <param name="columnFilter">If specified filters the list of columns to
        /// this value. Column name can be a simple column value or
        /// a full on SQL LIKE statement with wildcards provided.
        /// </param>
        /// <returns>DataTable with the following columns:
        ///    COLUMN_DESCRIPTION
        /// </returns>
        public DataTable GetSqlTableSchemaEx(string tableName, string columnFilter)
        {
            bool opened = openConnection();

            DataTable dt = null;

            // Before the version 9 check passes, descriptions come from sysproperties. From
            // version 9 on, they come from sys.extended_properties. Only the table and column id
            // names differ between the two.
            string systemTableName = "sysproperties";
            string minorIdName = "smallid";
            string majorIdName = "id";

            initSqlServerInfo();
            if (GetSqlServerInfo(_connStr).Is2005OrNewer)
            {
                // SQL Server 9+ uses new extended_properties class
                systemTableName = "sys.extended_properties";
                majorIdName = "major_id";
                minorIdName = "minor_id";
            }

            string whereColumnFilter = string.Empty;

            if (!string.IsNullOrEmpty(columnFilter))
            {
                // A filter containing % or ? is compared with LIKE. Anything else must match the
                // column name exactly. Both are embedded as N'' literals.
                if (columnFilter.IndexOf("%") > -1 || columnFilter.IndexOf("?") > -1)
                    whereColumnFilter = string.Format(" AND COLUMN_NAME like {0}", MakeSQLValue(columnFilter));
                else
                    whereColumnFilter = string.Format(" AND COLUMN_NAME = {0}", MakeSQLValue(columnFilter));

            }
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                {
                    setCommandProperties(cmd, null);
                    cmd.CommandText = string.Format(@"SELECT cols.*, props.value as COLUMN_DESCRIPTION from INFORMATION_SCHEMA.COLUMNS cols 
LEFT JOIN {2} props ON 
(props.[{3}] = cols.ORDINAL_POSITION 
AND props.[{4}] = OBJECT_ID({0})
AND props.[name] = 'MS_Description' 
AND DATALENGTH(props.value) > 0)
WHERE 
TABLE_CATALOG = DB_NAME() 
AND TABLE_NAME = {0} {1}", MakeSQLValue(tableName), whereColumnFilter, systemTableName, minorIdName, majorIdName);

                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                    dt = new DataTable();

                    adapter.Fill(dt);
                }
            }
            finally
            {
                if (opened)
                    closeConnection();
            }

            return dt;
        }

        #endregion 

        #region ExecSqlReaderToArrayList

        /// <summary>
        /// Returns data from a SQL statement in an ArrayList. This effectively
        /// extracts all data from the query and turns it into a collection.
        /// 
        /// The query can return multiple result sets and the array list
        /// will contain multiple. ArrayList can be bound to almost any control.
        /// </summary>
        /// <param name="sql"></param>
        public ArrayList ExecSqlReaderToArrayList(string sql)
        {
            return ExecSqlReaderToArrayList(sql, (IDbTransaction)null);
        }

        public ArrayList ExecSqlReaderToArrayList(string sql, IDbTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand(sql))
            {
                return ExecSqlReaderToArrayList(cmd, null, transaction);
            }
        }

        /// <summary>
        /// Returns a list of field names in addition to the data of the query.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="fieldNames"></param>
        /// <returns></returns>
        public ArrayList ExecSqlReaderToArrayList(string sql, IList<string> fieldNames)
        {
            using (SqlCommand cmd = new SqlCommand(sql))
            {
                return ExecSqlReaderToArrayList(cmd, fieldNames);
            }
        }

        /// <summary>
        /// Returns data from a SQL statement in an ArrayList. This effectively
        /// extracts all data from the query and turns it into a collection.
        /// 
        /// The query can return multiple result sets and the array list
        /// will contain multiple. ArrayList can be bound to almost any control.
        /// </summary>
        /// <param name="cmd"></param>
        
        public ArrayList ExecSqlReaderToArrayList(IDbCommand cmd)
        {
            return ExecSqlReaderToArrayList(cmd, null);
        }

        /// <summary>
        /// Returns a list of field names in addition to the data of the query.
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="fieldNames"></param>
        /// <returns></returns>
        public ArrayList ExecSqlReaderToArrayList(IDbCommand cmd, IList<string> fieldNames)
        {
            return ExecSqlReaderToArrayList(cmd, fieldNames, null);
        }

        /// <summary>
        /// Returns data from a SQL statement in an ArrayList. This effectively
        /// extracts all data from the query and turns it into a collection.
        /// 
        /// The query can return multiple result sets and the array list
        /// will contain multiple. ArrayList can be bound to almost any control.
        /// </summary>
        /// <param name="cmd"></param>
        public ArrayList ExecSqlReaderToArrayList(IDbCommand cmd, IList<string> fieldNames, IDbTransaction transaction)
        {
            _lastQueryExecutionTime = TimeSpan.Zero;
            Stopwatch profileWatch = Stopwatch.StartNew();

            ArrayList results = new ArrayList();
            IDbTransaction isTransaction = null;
                        
            bool opened = openConnection();            
            try
            {
                // With no arguments, forceTransaction is false. A transaction is joined or started
                // only through UseTransaction or an existing shared transaction.
                isTransaction = transaction ?? internalBeginTransaction();
                setCommandProperties(cmd, isTransaction);

                try
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Field names come from the first result set only, and are appended to the
                        // caller's list.
                        if (fieldNames != null && reader.FieldCount > 0)
                        {
                            for (int idx = 0; idx < reader.FieldCount; idx++)
                                fieldNames.Add(reader.GetName(idx));
                        }

                        // Rows from every result set are appended to one flat list. Each row array
                        // is sized to its own result set's column count, so rows of different sets
                        // can differ in length.
                        do
                        {
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                results.Add(row);
                            }
                        } while (reader.NextResult());
                        reader.Close();
                    }

                    internalCommitTransaction(isTransaction);
                }
                catch
                {
                    internalRollbackTransaction(isTransaction);
                    throw;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                if (opened)
                    closeConnection(isTransaction);
            }

            profileWatch.Stop();
            _lastQueryExecutionTime = profileWatch.Elapsed;
            
            // add to performance profiling
            processPerformanceData(cmd.CommandText, _lastQueryExecutionTime, results.Count);
                        
            return results;
        }

        #endregion        

        #region Performance Profiling

        /// <summary>
        /// Optional: SQL Performance Profiling output file
        /// </summary>
        public string PerformanceLogFile
        {
            get { return _performanceLogFile; }
            set { _performanceLogFile = value; }
        }

        public ILogProvider Logger { get; set; }

        private delegate void saveDataDelegate();

        /// <summary>
        /// Nothing is queued unless a log file or Logger is set. Entries use local time and
        /// invariant number formatting. For example, a query taking 12.5 ms that returned 3 rows
        /// logs "Fetched 3 records in 12.5ms".
        /// </summary>
        void processPerformanceData(string commandText, TimeSpan lastQueryExecutionTime, int dataCount)
        {
            if (string.IsNullOrEmpty(_performanceLogFile) && Logger == null)
                return;

            _perfDataQueue.Enqueue(("----------------------------- " + " " +
                ( DateTime.Now).ToString("dd.MM.yyyy HH:mm:ss") + " " + "Fetched " +
                dataCount.ToString(NumberFormatInfo.InvariantInfo) + " records in " +
                 lastQueryExecutionTime.TotalMilliseconds.ToString(NumberFormatInfo.InvariantInfo) + "ms\n" + commandText + "\n\n"));

            if (!_isProcessingPerfQueue)
            {
                saveDataDelegate sData = new saveDataDelegate(savePerformanceDataToFile);
                // Delegate.BeginInvoke runs the flush on a thread-pool thread. It is supported on
                // .NET Framework only.
                sData.BeginInvoke(null, null);
            }
        }

        void savePerformanceDataToFile()
        {
            // The flag stops a second flush from draining the same queue at the same time as one
            // already running.
            if (_isProcessingPerfQueue)
                return;

            _isProcessingPerfQueue = true;            
                
            try
            {
                // flush out queue
                while (_perfDataQueue.Count > 0)
                {
                    // Each entry is peeked, written, and only then dequeued in the finally block.
                    // An entry that fails to write is still removed, so one bad write cannot stall
                    // the loop.
                    string data = _perfDataQueue.Peek();
                    try
                    {
                        if (Logger != null)
                        {
                            Logger.LogItem(LogItemTypes.Profile, null, null, "SQL", null, data, null);
                        }

                        if (!string.IsNullOrEmpty(_performanceLogFile)) 
                            File.AppendAllText(_performanceLogFile, data);
                    }
                    catch (Exception) { /* Ignore exceptions from FileOpen and FileAppendAllText */ }
                    finally
                    {
                        // always clear otherwise queries that don't write won't be removed
                        try
                        {
                            _perfDataQueue.Dequeue();
                        }
                        catch (Exception) { /* Ignore Empty Queue error */ }
                    }
                }
            }
            finally
            {
                _isProcessingPerfQueue = false;
            }
        }
        #endregion
        #region ExecSqlDataSet

        
		/// <summary>
		/// Returns data in a dataset from a SQL statement.
		/// If the select statement is a stored procedure call
		/// make sure to add the '@RETURN_VALUE = ' to your select statement string.
		/// </summary>
		/// <param name="sql">Command object preconfigured</param>
		public DataSet ExecSqlDataSet(string sql)
		{
			return ExecSqlDataSet(sql, (SqlTransaction) null);
		}

		public DataSet ExecSqlDataSet(string sql, SqlTransaction transaction)
		{
			return ExecSqlDataSet(sql, _timeout, transaction);
		}

        DataSet ISqlBasedProvider.ExecSqlDataSet(string sql, IDbTransaction transaction)
        {
            return this.ExecSqlDataSet(sql, transaction as SqlTransaction);
        }

        public DataSet ExecSqlDataSet(string sql, int timeout)
        {
            return ExecSqlDataSet(sql, timeout, null);
        }


        public DataSet ExecSqlDataSet(string sql, int timeout, SqlTransaction transaction)
        {
            using (SqlCommand cmd = new SqlCommand(sql))
            {
                return ExecSqlDataSet(cmd, timeout);
            }
        }

        DataSet ISqlBasedProvider.ExecSqlDataSet(string sql, int timeout, IDbTransaction transaction)
        {
            return this.ExecSqlDataSet(sql, timeout, transaction as SqlTransaction);

        }

        public DataSet ExecSqlDataSet(SqlCommand cmd)
        {
            return ExecSqlDataSet(cmd, _timeout);
        }

        DataSet ISqlBasedProvider.ExecSqlDataSet(IDbCommand cmd)
        {
            return this.ExecSqlDataSet(cmd as SqlCommand);
        }

        /// <summary>
		/// Returns data in a dataset from a SQL statement.
		/// </summary>
		/// <param name="cmd">Command object preconfigured</param>
		public DataSet ExecSqlDataSet(SqlCommand cmd, int timeout)
        {
            DataSet ds = new DataSet();

            ExecSqlDataSet(cmd, timeout, ds);

            return ds;
		}

        DataSet ISqlBasedProvider.ExecSqlDataSet(IDbCommand cmd, int timeout)
        {
            return this.ExecSqlDataSet(cmd as SqlCommand, timeout);
        }

        public void ExecSqlDataSet(SqlCommand cmd, int timeout, object dataSetOrTable)
        {
            this.ExecSqlDataSet(cmd, timeout, dataSetOrTable, null);
        }

        void ISqlBasedProvider.ExecSqlDataSet(IDbCommand cmd, int timeout, object dataSetOrTable)
        {
            this.ExecSqlDataSet(cmd as SqlCommand, timeout, dataSetOrTable, null);
        }

        public void ExecSqlDataSet(SqlCommand cmd, int timeout, object dataSetOrTable, SqlTransaction transaction)
        {
            _lastQueryExecutionTime = TimeSpan.Zero;
            DateTime tStart = DateTime.UtcNow;

            // A timeout of -1 means the global Timeout is used.
            if (timeout == -1)
                timeout = _timeout;

            bool opened = openConnection();
            IDbTransaction isTransaction = transaction ?? internalBeginTransaction();
            setCommandProperties(cmd, isTransaction);

            try
            {
                cmd.CommandTimeout = timeout;
                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    // Only a DataSet or a DataTable is accepted. Any other object throws, and an
                    // automatic transaction is rolled back.
                    if (dataSetOrTable is DataSet)
                        adapter.Fill(dataSetOrTable as DataSet);
                    else if (dataSetOrTable is DataTable)
                        adapter.Fill(dataSetOrTable as DataTable);
                    else
                        throw new ApplicationException("dataSetOrTable is not of correct type.");
                }

                internalCommitTransaction(isTransaction);
            }
            catch
            {
                internalRollbackTransaction(isTransaction);
                throw;
            }
            finally
            {
                if (opened)
                    closeConnection(isTransaction);
            }

            _lastQueryExecutionTime = DateTime.UtcNow - tStart;
        }

        void ISqlBasedProvider.ExecSqlDataSet(IDbCommand cmd, int timeout, object dataSetOrTable, IDbTransaction transaction)
        {
            this.ExecSqlDataSet(cmd as SqlCommand, timeout, dataSetOrTable, transaction as SqlTransaction);
        }

        /// <summary>
		/// Returns data in a dataset from a SQL statement.
		/// </summary>
		/// <param name="sql">Command object preconfigured.
		/// </param>
		/// <param name="missingSchemaAction">MissingSchemaAction specificies how schema information that is missing from the select
		/// query should be handled. By default it's ignored and the contained fields are ananymous.
		/// Other options include: MappedSchema, Add, AddWithKey.
		/// </param>
		public DataSet ExecSqlDataSet(string sql, MissingSchemaAction missingSchemaAction)
		{
			_lastQueryExecutionTime = TimeSpan.Zero;
			DateTime tStart = DateTime.UtcNow;

			DataSet ds = new DataSet();

			bool opened = openConnection();            
			try
			{
				using (SqlDataAdapter da = new SqlDataAdapter(sql, _connection))
				{
					da.SelectCommand.CommandTimeout = _timeout;
					da.MissingSchemaAction = missingSchemaAction;
					da.Fill(ds);
				}
			}
			finally
			{
				if (opened)
					closeConnection();
			}

            _lastQueryExecutionTime = DateTime.UtcNow - tStart;
			return ds;
		}

		/// <summary>
		/// This is a method that allows you to return a dataset
		/// that has table mappings and relations set up already.
		/// 
		/// In this method you sets the table relations via the tableMapping.
		/// The last item of tableMapping[n] plus 1 will contain the relation to the parent.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="tableMapping"></param>
		/// <returns></returns>
		public DataSet ExecSqlDataSet(string sql, NameStringCollection tableMapping)
		{
			_lastQueryExecutionTime = TimeSpan.Zero;
			DateTime tStart = DateTime.UtcNow;

			DataSet ds = new DataSet();

			bool opened = openConnection();
			try
			{
				using (SqlDataAdapter da = new SqlDataAdapter(sql, _connection))
				{
					da.SelectCommand.CommandTimeout = _timeout;
					for (int x = 0; x < tableMapping.Count; x++)
					{
						// Each name/value pair maps a source table name from Fill to the DataSet
						// table name.
						da.TableMappings.Add(tableMapping[x].Name, tableMapping[x].Value);
					}
					da.Fill(ds);
				}
			}
			finally
			{
				if (opened)
					closeConnection();
			}

			_lastQueryExecutionTime = DateTime.UtcNow - tStart;
			return ds;			
		}

		/// <summary>
		/// This is a method that allows you to return a dataset
		/// that has table mappings and relations set up already.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="tableMapping"></param>
		/// <returns></returns>
		public DataSet ExecSqlDataSet(string sql, DataTableMapping[] tableMapping)
		{
			_lastQueryExecutionTime = TimeSpan.Zero;
			DateTime tStart = DateTime.UtcNow;

			DataSet ds = new DataSet();

			bool opened = openConnection();
			try
			{
				using (SqlDataAdapter da = new SqlDataAdapter(sql, _connection))
				{
					da.SelectCommand.CommandTimeout = _timeout;
					for (int x = 0; x < tableMapping.Length; x++)
					{
						da.TableMappings.AddRange(tableMapping);
					}
					da.Fill(ds);
				}
			}
			finally
			{
				if (opened)
					closeConnection();
			}

			_lastQueryExecutionTime = DateTime.UtcNow - tStart;
			return ds;
		}

		/// <summary>
		/// This method allows you to create complete datasets and return them based on the SQL output.
		/// Change the datastructure and call it without breaking code.
		/// </summary>
		/// <param name="sql"></param>
		/// <param name="tableMapping">tableMapping.TableName is in this case the name of the cursor/table.
		/// tableMapping.DataSetTableName is the actual Table name in the DataSet.
		/// Fill is Case Sensitive - ex: Table > Table1 > Table2
		/// </param>
		/// <param name="missingSchemaAction"></param>
		/// <returns></returns>
		public DataSet ExecSqlDataSet(string sql, DataTableMapping[] tableMapping, MissingSchemaAction missingSchemaAction)
		{
			_lastQueryExecutionTime = TimeSpan.Zero;
			DateTime tStart = DateTime.UtcNow;

			DataSet ds = new DataSet();

			bool opened = openConnection();            
			try
			{
				using (SqlDataAdapter da = new SqlDataAdapter(sql, _connection))
				{
					da.SelectCommand.CommandTimeout = _timeout;
					da.MissingSchemaAction = missingSchemaAction;
					for (int x = 0; x < tableMapping.Length; x++)
					{
						da.TableMappings.AddRange(tableMapping);
					}
					da.Fill(ds);
				}
			}
			finally
			{
				if (opened)
					closeConnection();
			}

            _lastQueryExecutionTime = DateTime.UtcNow - tStart;
			return ds;
		}

		#endregion

		#region ExecSqlScalar

		/// <summary>
		/// Performs a SqlStatement that returns a single value as the return value:
		/// "Select Count(*) from Table_Name"
		/// </summary>
		/// <returns></returns>
		public object ExecSqlScalar(string sql)
		{
			return this.ExecSqlScalar(sql, null);
		}

		public object ExecSqlScalar(string sql, IDbTransaction transaction)
		{
			using (SqlCommand cmd = new SqlCommand(sql))
			{
				return this.ExecSqlScalar(cmd, transaction);
			}
		}

		public object ExecSqlScalar(IDbCommand cmd)
		{
			return this.ExecSqlScalar(cmd, null);
		}

		public object ExecSqlScalar(IDbCommand cmd, IDbTransaction transaction)
		{
			_lastQueryExecutionTime = TimeSpan.Zero;
			DateTime tStart = DateTime.UtcNow;

			object value = null;

			bool opened = openConnection();
			IDbTransaction isTransaction = transaction ?? internalBeginTransaction();
			setCommandProperties(cmd, isTransaction);

			try
			{
				try
				{
					// ExecuteScalar returns null when there are no rows and DBNull when the first
					// column is NULL.
					value = cmd.ExecuteScalar();
					internalCommitTransaction(isTransaction);
				}
				catch
				{
					internalRollbackTransaction(isTransaction);
					throw;
				}
				finally
				{
					cmd.Dispose();
				}
			}
			finally
			{
				if (opened)
					closeConnection();
			}
            _lastQueryExecutionTime = DateTime.UtcNow - tStart;
			return value;
		}

		#endregion

		#region ExecSqlXml

		/// <summary>
		/// Executes a command and returns the values of the returned rows as XML.
		/// Each value is written as an element named after its column, all
		/// wrapped in a Data root element.
		/// </summary>
		/// <param name="cmd">Command object preconfigured</param>
		/// <returns>XML string.</returns>
		public string ExecSqlXml(IDbCommand cmd)
		{
			return this.ExecSqlXml(cmd, null);
		}

		public string ExecSqlXml(IDbCommand cmd, IDbTransaction transaction)
		{
			_lastQueryExecutionTime = TimeSpan.Zero;
			DateTime tStart = DateTime.UtcNow;

            // All rows are written as sibling column elements directly under Data, with no row
            // wrapper. For example, two rows of Id and Name give Id, Name, Id, Name. Only the
            // first result set is read.
            StringWriter sw = new StringWriter();
			XmlTextWriter output = new XmlTextWriter(sw);

			output.Formatting = Formatting.Indented;
			output.Indentation = 1;
			output.IndentChar = '\t';			
			output.WriteStartElement("Data");

            IDbTransaction isTransaction = null;
            bool opened = openConnection();
            try
            {
                isTransaction = transaction ?? internalBeginTransaction();
                setCommandProperties(cmd, isTransaction);

                try
                {
                    // *** Execute command 
                    //    write out the results                
                    IDataReader reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        int columns = reader.FieldCount;
                        object[] values = new object[columns];
                        reader.GetValues(values);
                        for (int i = 0; i < columns; i++)
                        {
                            output.WriteStartElement(reader.GetName(i));
                            output.WriteString(XmlConvertEx.ToString(values[i]));
                            output.WriteEndElement();
                        }
                    }

                    reader.Close();

                    internalCommitTransaction(isTransaction);
                }
                catch
                {
                    internalRollbackTransaction(isTransaction);
                    throw;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
            finally
            {
                if (opened)
                    closeConnection(isTransaction);
                // This closes the Data element started above.
                output.WriteEndElement(); // Results
            }

			output.Flush();
			output.Close();    

			_lastQueryExecutionTime = DateTime.UtcNow - tStart;
			return sw.ToString();                        
		}
        
		#endregion

		#region UpdateSql

		/// <summary>
		/// Update using dataset update command. You can leave off the 'Select ' in the beginning of
		/// a SQL string.
		/// 
		/// If you are using stored procedures to update make sure you create update/insert/delete commands and then
		/// use DataSet.Update(DataAdapter);
		/// </summary>
		/// <param name="selectSql"></param>
		/// <param name="ds"></param>
		public void UpdateSql(string selectSql, DataSet ds)
		{
			this.UpdateSql(selectSql, ds, null);
		}

		public void UpdateSql(string selectSql, DataSet ds, SqlTransaction transaction)
		{
			SqlTransaction isTransaction = null;

			bool opened = openConnection();
			try
			{
				using (SqlDataAdapter da = new SqlDataAdapter(selectSql, _connection))
				{
					da.SelectCommand.CommandTimeout = _timeout;

					// SqlCommandBuilder derives the insert, update and delete commands from
					// selectSql. The select must return a key column for update and delete to be
					// built.
					using (SqlCommandBuilder bld = new SqlCommandBuilder(da))
					{
						isTransaction = transaction ?? internalBeginTransaction();
						
						try
						{
                            da.UpdateCommand = bld.GetUpdateCommand();
							// Each generated command gets the transaction and timeout explicitly.
							da.UpdateCommand.Transaction = isTransaction;
							da.UpdateCommand.CommandTimeout = _timeout;
							da.InsertCommand = bld.GetInsertCommand();
							da.InsertCommand.Transaction = isTransaction;
							da.InsertCommand.CommandTimeout = _timeout;
							da.DeleteCommand = bld.GetDeleteCommand();
							da.DeleteCommand.Transaction = isTransaction;
							da.DeleteCommand.CommandTimeout = _timeout;

							da.Update(ds);

							internalCommitTransaction(isTransaction);
						}
						catch // bubble exception up
						{
							internalRollbackTransaction(isTransaction);
							throw;
						}
					}
				}
			}
			finally
			{
				if (opened)
					closeConnection(isTransaction);
			}
		}
		#endregion

		#endregion

        #region Public Static (Utility) Methods

        #region Command Building Methods

        /// <summary>
        /// Fixes up an SQL column and makes it safe for SQL Insert or Update
        /// statements by wrapping [ ] brackets around literal 
        /// be carefull not to do it more than once, as it is using EndWith
        /// to check if there are not [] signs, thus we cannot distinguish between
        /// appropriate formatting and column names like d[ream].Foo 
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string MakeColumnName(string columnName)
        {
            string result = string.Empty;
            
            if ( columnName != null && columnName.StartsWith("/*")) {
                int pos = columnName.IndexOf("*/", StringComparison.Ordinal);
                result = columnName.Substring(0, pos+2);
                columnName = columnName.Substring(pos+2);
            }

            // Closing brackets are doubled inside the brackets, so "a]b" gives "[a]]b]". A name
            // starting with "[" is returned unchanged, which makes a second call harmless.
            if (columnName != null && !columnName.StartsWith("["))
                return result + "[" + columnName.Replace("]", "]]") + "]";
            else
                return columnName;
        }


        /// <summary>
        /// Fixes up an SQL Table name or full SQL name and ensures
        /// that the column names are wrapped in brackets as needed.
        /// 
        /// Handles full formatted SQL strings with complex nesting or
        /// simple table names.
        /// 
        /// Fix also processes simple SQL functions where Column or 
        /// column names are passed in a typical format: column, column
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string MakeTableName(string tableName)
        {
            return MakeTableName(null, tableName);
        }


        /// <summary>
        /// Makes a table name optionally prepending a schema name as in DBO.xxxx;
        /// </summary>
        /// <param name="schemaName"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static string MakeTableName(string schemaName, string tableName)
        {
            // Only the table part is bracketed, and the schema is used as given. For example,
            // "dbo" with "Orders" gives "dbo.[Orders]". A schema already ending in a dot gets no
            // second dot.
            if (!string.IsNullOrEmpty(tableName) && !tableName.StartsWith("["))
                tableName = "[" + tableName.Replace("]", "]]") + "]";

            // optionally append a schema name as in DBO.tablename;
            // this is particularly important for returning 
            // DataTables returned from non-explicit statements
            if (!string.IsNullOrEmpty(schemaName))
            {
                tableName = schemaName + (schemaName.EndsWith(".") ? "" : ".") + tableName;
            }

            return tableName;

        }

        /// <summary>
        /// Takes an Order by column in SQL format
        /// Column Asc|Desc and returns [Column] Asc|Desc
        /// Wraps column names in [] in order by fields.
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public static string MakeOrderByColumnName(string columnName)
        {
            // TrimEnd with an empty array trims whitespace. A trailing asc or desc after the last
            // space stays outside the brackets: "Last Name desc" gives "[Last Name] desc", and
            // "Last Name" gives "[Last Name]".
            if (columnName != null && !columnName.StartsWith("["))
            {
                string lcName = columnName.ToLowerInvariant().TrimEnd(new char[] { });

                int pos = lcName.LastIndexOf(' ');
                if (pos > -1 && (lcName.EndsWith("asc") || lcName.EndsWith("desc")))
                {
                    return MakeColumnName(columnName.Substring(0, pos)) + columnName.Substring(pos);
                }
                else
                    return "[" + columnName.Replace("]", "]]") + "]";
            }
            else
                return columnName;
        }

        #endregion

        #region SQL and Typing Helper Methods

        /// <summary>
        /// Attempt to fix up a string so it ensures it has no embedded
        /// quotes that break our parsing or break stuff in SQL.
        /// 
        /// This function needs improvement especially on parsing out
        /// values that might prematurely end the statement.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeValidSqlValue(string value)
        {
            // Only single quotes are doubled, so "O'Brien" becomes "O''Brien". A null value
            // throws.
            return value.Replace("'", "''");
        }

        public static SqlParameter MakeSqlParameter(string parameterName, SqlDbType dbType, int size, object value)
        {
            // This sized overload assigns the value as given. Null is not replaced with
            // DBNull.Value here, unlike the overload below.
            SqlParameter parameter = new SqlParameter(parameterName, dbType, size);
            parameter.Value = value;
            return parameter;
        }

        public static SqlParameter MakeSqlParameter(string parameterName, SqlDbType dbType, object value)
        {
            SqlParameter parameter = new SqlParameter(parameterName, dbType);
            if (value == null)
                parameter.Value = DBNull.Value;
            else
                parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(int value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(long value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(uint value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(double value)
        {
            // The invariant culture always gives '.' as the decimal separator.
            return value.ToString(NumberFormatInfo.InvariantInfo);
        }


        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(decimal value)
        {
            return value.ToString(NumberFormatInfo.InvariantInfo);
        }

        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(bool value)
        {
            if (value)
                return "1";
            else
                return "0";
        }


        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(string value)
        {
            if (value == null)
                return "NULL";

            // The N prefix makes a Unicode literal, so "O'Brien" becomes N'O''Brien'. Null becomes
            // the unquoted keyword NULL.
            return "N'" + MakeValidSqlValue(value) + "'";
        }

        /// <summary>
        /// Creates a SQL safe text string to be embedded in a SQL command.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string MakeSQLValue(DateTime value)
        {
            // Style 121 parses yyyy-mm-dd text the same way regardless of the server's date format
            // setting. The date-only form is used when hour, minute and second are all zero.
            // Otherwise milliseconds are kept to three digits and smaller ticks are dropped. The
            // quoted separators ignore the current culture.
            if (value.Hour == 0 && value.Minute == 0 && value.Second == 0)
                return "CONVERT(DATETIME, '" + value.ToString("yyyy-MM-dd") + "', 121)";
            else
                return "CONVERT(DATETIME, '" + value.ToString("yyyy'-'MM'-'dd HH':'mm':'ss.fff") + "', 121)";
        }

        #region SQL Value Routines
        /// <summary>
        /// Tries to figure out the type of object and formats it
        /// into a SQL friendly value.
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static string MakeSQLValue(object o)
        {
            if (o == null || o is DBNull)
                return "NULL";

            Type t = o.GetType();

            if (o is bool)
            {
                if ((bool)o)
                    return "1";
                else
                    return "0";
            }
            // Decimal and primitive numbers use the current culture's ToString, and commas are
            // then turned into dots, so 1,5 in such a culture becomes 1.5.
            if (o is decimal || (t.IsValueType && t.IsPrimitive && !t.IsEnum))
                return o.ToString().Replace(",", ".");  // force no commas (intn'l behavior fix)

            byte[] binVal = o as byte[];
            if (binVal != null)
            {
                // Byte arrays are turned into text through code page 1252 and written as a plain,
                // non-N quoted literal.
                return "'" + MakeValidSqlValue(Encoding.GetEncoding(1252).GetString(binVal)) + "'";
            }

            if (o is DateTime)
                return MakeSQLValue((DateTime)o);

            if (o is string)
                return MakeSQLValue(o as string);

            if (o is Enum)
            {
                // Only enums backed by int become numbers. Other enums fall through to their
                // quoted name text.
                if (Enum.GetUnderlyingType(o.GetType()) == typeof(int))
                    return Convert.ToInt32(o).ToString();
            }

            // Any other type is written as a quoted, non-N literal of its ToString result.
            return "'" + MakeValidSqlValue(o.ToString()) + "'";
        }
        #endregion


        /// <summary>
        /// Checks whether a string contains wildcards (%) or (_)
        /// so you can decide to use a 'like' comparison rather than
        /// a '=' comparison.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ContainsWildcard(string value)
        {
            // A % or _ directly after "[" counts as escaped. For example, "50[%]" returns false
            // and "a_b" returns true. A null value throws.
            int len = 0;
            int pos = value.IndexOf('%');
            while (pos > -1)
            {
                if (pos == 0 || value[pos - 1] != '[')
                    len++;

                pos = value.IndexOf('%', pos + 1);
            }
            if (len > 0)
                return true;

            pos = value.IndexOf('_');
            while (pos > -1)
            {
                if (pos == 0 || value[pos - 1] != '[')
                    len++;

                pos = value.IndexOf('_', pos + 1);
            }

            return len > 0;
        }

        /// <summary>
        /// Converts a TimeStamp into a Long value.
        /// 
        /// Note: Probably only works on a SQL Server based TimeStamp!!!
        /// Not sure exactly what conversions other services do to fix up
        /// the bytes (BitConverter might work??)
        /// </summary>
        /// <param name="timeStamp">Byte array as returned from SQL Server. Should be 8 bytes.</param>
        /// <returns></returns>
        public static ulong ConvertTimeStampToLong(byte[] timeStamp)
        {
            if (timeStamp == null)
                throw new ArgumentNullException("timeStamp", "TimeStamp cannot be null");

            if (timeStamp.Length != 8)
                throw new ArgumentOutOfRangeException("timeStamp", "TimeStamp must be eight bytes long");

            // The input is copied so the caller's array is not reversed in place. The stored value
            // is read as big-endian: bytes 00 00 00 00 00 00 01 00 give 256.
            byte[] ts = new byte[8];
            Array.Copy(timeStamp, ts, 8);

            if (BitConverter.IsLittleEndian)
                Array.Reverse(ts);

            return BitConverter.ToUInt64(ts, 0);
        }

        /// <summary>
        /// Converts a Timestamp into a byte array.
        /// </summary>
        /// <param name="timeStamp"></param>
        /// <returns></returns>
        public static byte[] ConvertLongToTimeStamp(ulong timeStamp)
        {
            byte[] ts = BitConverter.GetBytes(timeStamp);

            // This is the reverse of ConvertTimeStampToLong, so the two round-trip. For example,
            // 256 gives 00 00 00 00 00 00 01 00.
            if (BitConverter.IsLittleEndian)
                Array.Reverse(ts);

            return ts;
        }

        /// <summary>
        /// Allows serialization of a Dataset to XML. As we read more and more
        /// data from the business objects the challenge is to pass the 
        /// data around over a stateless middle tier.
        /// </summary>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static string SerializeDataSetToXml(DataSet ds)
        {
            XmlSerializer xSer = new XmlSerializer(typeof(DataSet));
            StringWriter strWriter = new StringWriter();
            xSer.Serialize(strWriter, ds);

            return strWriter.ToString();
        }

        /// <summary>
        /// Converts a value into a .NET or Sql Type value based on
        /// the type of the object.
        /// </summary>
        /// <param name="type">Resulting .NET type</param>
        /// <param name="o">Object to convert</param>
        /// <returns>Converted object</returns>
        public static object ConvertBySqlDbType(SqlDbType type, object o)
        {
            // Null and DBNull both return DBNull.Value. Guid and DateTime text that cannot be
            // parsed throws. Types not listed are returned unchanged.
            if (o == null || o is DBNull)
                return DBNull.Value;

            switch (type)
            {
                case SqlDbType.UniqueIdentifier:
                    return new Guid(o.ToString());
                case SqlDbType.DateTime:
                    if (o is DateTime)
                        return o;
                    // Parsing uses the invariant culture so the result does not depend on the
                    // thread culture.
                    return DateTime.Parse(o.ToString(), DateTimeFormatInfo.InvariantInfo);
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NText:
                case SqlDbType.NVarChar:
                case SqlDbType.Text:
                case SqlDbType.VarChar:
                    if (o is string)
                        return o;

                    return o.ToString();

            }

            return o;
        }


        #endregion

        #region Error Handling and Transaction Helpers

        /// <summary>
        /// Indicates that a data transport problem occurred. This could be any
        /// communication problem when calling SQL.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>

        public static bool IsTransportProblem(Exception exception)
        {
            // Both severity class and error number must match. The same number at another class
            // does not count.
            SqlException sqlE = exception as SqlException;
            if (sqlE != null)
            {
                // General Network
                if (sqlE.Class == 20 && sqlE.Number == 121)
                {
                    return true;
                }

                // Timeout              
                if (sqlE.Class == 11 && sqlE.Number == -2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether the exception is a SQL deadlock exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool IsDeadLockException(Exception exception)
        {
            SqlException sqlE = exception as SqlException;
            if (sqlE != null)
            {
                // Deadlock Victims
                if (sqlE.Class == 13 && sqlE.Number == 1205)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determine whether the exception is a SQL Primary Key Violation exception.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool IsPrimaryKeyViolationException(Exception exception)
        {
            SqlException sqlE = exception as SqlException;
            if (sqlE != null)
            {
                // Primary key violation
                if (sqlE.Class == 14 && sqlE.Number == 2627)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine whether the exception is a SQL Statement terminated error.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public static bool IsStatementTerminatedException(Exception exception)
        {
            SqlException sqlE = exception as SqlException;
            if (sqlE != null)
            {
                // Statement terminated
                if (sqlE.Class == 00 && sqlE.Number == 3621)
                {
                    return true;
                }
            }

            return false;
        }

        public delegate void SQLCallDelegate();

        public static void DeadLockHandledQuery(SQLCallDelegate d)
        {
            DeadLockHandledQuery(d, 3, 200, true);
        }

        /// <summary>
        /// retryCount is the total number of attempts, so 3 runs the delegate at most 3 times. With
        /// incrementalSleep on and sleep set to 200, the pauses are 200 ms and then 400 ms.
        /// </summary>
        public static void DeadLockHandledQuery(SQLCallDelegate d, int retryCount, int sleep, bool incrementalSleep)
        {
            int retries = 0;

            while (true)
            {
                try
                {
                    d();
                }
                catch (Exception e)
                {

                    // The search moves through inner exceptions to the first SqlException. Without
                    // one, e becomes null and the check fails. `throw;` still rethrows the
                    // original caught exception with its stack, not the unwrapped one.
                    while (e != null && !(e is SqlException))
                    {
                        e = e.InnerException;
                    }

                    if (IsDeadLockException(e))
                    {
                        retries++;
                        // A retryCount of 1 or less means a deadlock is rethrown without any
                        // retry.
                        if (retries < retryCount)
                        {
                            if (incrementalSleep)
                                Thread.Sleep(retries * sleep);
                            else
                                Thread.Sleep(sleep);
                            continue;
                        }
                    }

                    throw;
                }
                break;
            }
        }

        /// <summary>
        /// These are the defaults used by MultiProblemHandledQuery when no checks are passed.
        /// </summary>
        static readonly SqlProblemDelegate[] defaultProblemDelegates = new SqlProblemDelegate[] { new SqlProblemDelegate(SqlHelper.IsDeadLockException), new SqlProblemDelegate(SqlHelper.IsTransportProblem) };

        /// <summary>
        /// Delegate that can determine whether a SQL exception
        /// was handled.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public delegate bool SqlProblemDelegate(Exception exception);

        /// <summary>
        /// Provides a framework for you to handle Deadlock exceptions or
        /// other exceptions and retry a command you pass in. All command logic
        /// is passed through a delegate that you create.
        /// 
        /// Note you should roll your own transaction or ensure your code is
        /// re-entrant.
        /// </summary>
        /// <param name="d"></param>
        public static void MultiProblemHandledQuery(SQLCallDelegate d, params SqlProblemDelegate[] handledProblemDelegates)
        {
            MultiProblemHandledQuery(d, 3, 200, true, handledProblemDelegates);
        }

        /// <summary>
        /// Provides a framework for you to handle Deadlock exceptions or
        /// other exceptions and retry a command you pass in. All command logic
        /// is passed through a delegate that you create.
        /// 
        /// Note you should roll your own transaction or ensure your code is
        /// re-entrant.
        /// </summary>
        /// <param name="d">Delegate to call repeatedly</param>
        /// <param name="retryCount">Number of retries</param>
        /// <param name="sleep">Sleep time in milliseconds between retries. Increments 
        /// with each retry so the sleeps become longer for each retry.</param>
        /// <param name="handledProblemDelegates">Specific delegates that can handle an exception condtion
        /// and return whether we should retry or not. The delegate 
        /// determines whether the exception is handled correctly.</param>
        public static void MultiProblemHandledQuery(SQLCallDelegate d, int retryCount, int sleep, bool incrementalSleep, params SqlProblemDelegate[] handledProblemDelegates)
        {
            // A null or empty list falls back to the deadlock and transport checks.
            if (handledProblemDelegates == null || handledProblemDelegates.Length == 0)
                handledProblemDelegates = defaultProblemDelegates;

            int retries = 0;

            while (true)
            {
                try
                {
                    d();
                }
                catch (Exception e)
                {
                    // snip off intermediary exceptions to check for the SqlException
                    // which could be nested
                    while (e != null && !(e is SqlException))
                    {
                        e = e.InnerException;
                    }

                    // determine if any of the delegates handle the exception and retry if yes.
                    if (handledProblemDelegates != null)
                    {
                        bool Retry = false;
                        // Every delegate that matches adds to the single retry counter shared by
                        // all problem kinds. An exception matched by two delegates therefore uses
                        // up two retries.
                        for (int i = 0; i < handledProblemDelegates.Length; i++)
                        {
                            SqlProblemDelegate sDelegate = handledProblemDelegates[i];
                            if (sDelegate(e))
                            {
                                retries++;
                                if (retries < retryCount)
                                {
                                    if (incrementalSleep)
                                        Thread.Sleep(retries * sleep);
                                    else
                                        Thread.Sleep(sleep);
                                    Retry = true;
                                }
                            }
                        }
                        if (Retry)
                            continue;
                    }
                    throw;
                }
                break;
            }
        }


        #endregion

        #endregion

        #region Lock/Unlock

        /// <summary>
        /// Lock and UnLock must be paired on the same thread. UnLock without a matching Lock throws
        /// SynchronizationLockException.
        /// </summary>
        public void Lock()
        {
            System.Threading.Monitor.Enter(_syncLock);
        }

        public void UnLock()
        {
            System.Threading.Monitor.Exit(_syncLock);
        }

        #endregion

         
        #region SqlInjection Security

        public void ValidateColumnValue(string value)
        {
            ValidateColumnValueForInjection(value);
        }
        
        /// <summary>
        /// Performs a validation on a value to pick up dangerous values sent via user
        /// input.
        /// 
        /// Note this code can inadvertantly pick up false
        /// positives (ie. a table/date named "Select_9 23") so be careful how you
        /// use it. This code probably should be used as a reporting mechanism
        /// rather then invalidating requests.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static void ValidateColumnValueForInjection(string value)
        {
            // The check runs on a lowercased copy. Any critical fragment throws at once. Keywords
            // from the second list are counted as raw substrings, including overlapping and nested
            // matches, and the running total across all keywords throws once it reaches 5. For
            // example, "nvarchar" alone counts 3 (char, varchar, nvarchar) and "execute" counts 2
            // (exec, execute), so "nvarchar execute" throws.
            if (string.IsNullOrEmpty(value))
                return;

            string lvalue = value.ToLowerInvariant();

            // critical fragments, we don't tolerate these even if not separated from others by non alphanumeric characters
            foreach (string check in sqlBlackListCritical)
            {
                // Entries such as "db[_]name" are matched as literal text, brackets included, not
                // as LIKE patterns.
                if (lvalue.IndexOf(check, StringComparison.Ordinal) > -1)
                    throw new SqlInjectionException((string)null);
            }

            int foundWords = 0;
            // may be multiple occurrences of any of these keywords since they can be names of database objects
            foreach (string check in sqlBlackList)
            {
                int found = 0;
                int pos = 0;
                while (true)
                {
                    pos = lvalue.IndexOf(check, pos, StringComparison.Ordinal);
                    if (pos == -1)
                        break;

                    ++found;
                    // A match on the last character ends the scan. Otherwise the search moves one
                    // character on, so overlapping occurrences are counted.
                    if (pos == lvalue.Length - 1)
                        break;

                    ++pos;
                }
                foundWords += found;

                // The total is checked after each keyword, so the exception is raised as soon as
                // the fifth match is counted.
                if (foundWords >= 5)
                    throw new SqlInjectionException((string)null);
            }
        }


        static string[] sqlBlackList = 
		{ 
			"alter", "create", "cursor", "declare @", "declare", "delete", "drop", "truncate", 
			"exec", "execute", "cast", "fetch", "insert", "kill", 
			"select *", "inner join", "left join", "table", "update", "char", "nchar", "varchar", "nvarchar" 
		};

        static string[] sqlBlackListCritical = 
		{ 
			// system db objects
			"db_name", "db[_]name", "table_name", "table[_]name", "column_name", "column[_]name",
			"information_schema", "sys.databases", "sysindexes", "sysobjects", "syscolumns", 
			"@@fetch_status", "has_dbaccess", "tempdb", "msdb", 

			// these significant keywords would never normally appear in a correct request
			"cursor for select", "fetch next from" 
		};

        #endregion

        #region Table/Column Schema Functions

        /// <summary>
        /// Creates a create table statement from column information
        /// </summary> 
        /// <param name="tableName">Table to create</param>
        /// <param name="columns">Columns as returned from GetColumnsInfo</param>
        /// <returns></returns>
        public string GetCreateTableStatement(string tableName, IList<SqlColumnInfo> columns)
        {
            return GetCreateTableStatement(tableName, columns, null);
        }


        /// <summary>
        /// Creates a create table statement from column information
        /// </summary> 
        /// <param name="tableName">Table to create</param>        
        /// <param name="columns">Columns as returned from GetColumnsInfo</param>
        /// <param name="colNamesFilter">
        /// Filters the list of columns by name.
        /// </param>
        /// <returns></returns>
        public string GetCreateTableStatement(string tableName, IList<SqlColumnInfo> columns, IList<string> colNamesFilter)
        {
            // Filter names are compared case-insensitively. A null filter keeps every column, but
            // an empty filter keeps none. The table name is inserted as given, without brackets.
            List<String> vals = new List<String>();

            for (int i = 0; i < columns.Count; i++)
            {
                SqlColumnInfo cs = columns[i];

                bool addColumn = true;
                if (colNamesFilter != null)
                {
                    addColumn = false;
                    for (int j=0; j < colNamesFilter.Count; j++)
                    {
                        string colNameFilter = colNamesFilter[j];
                        if (colNameFilter.Equals(cs.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            addColumn = true;
                            break;
                        }
                    }
                }

                if (addColumn)
                    vals.Add(cs.ToString(tableName));
            }

            string sql = string.Format("CREATE TABLE {0}(\n{1}\n)\n", tableName,
                    string.Join(",\n", vals.ToArray()));

            return sql;
        }

        public IList<SqlColumnInfo> GetColumnsInfo(string tableName)
        {
            return GetColumnsInfo(tableName, null);
        }

        public IList<SqlColumnInfo> GetColumnsInfo(string tableName, string columnFilter)
        {
            List<SqlColumnInfo> cols = new List<SqlColumnInfo>();

            DataTable dt = this.GetSqlTableSchemaEx(tableName, columnFilter);

            // Rows are read from last to first, so the list is in reverse of the schema table's
            // row order.
            for (int i = dt.Rows.Count-1; i >= 0; i--)
            {
                DataRow row = dt.Rows[i];

                string columnName = row["COLUMN_NAME"] as string;

                // getRowValue turns NULL value-type cells into a non-null value. The unboxing
                // casts must still match each column's exact type in the filled table, or they
                // throw.
                SqlColumnInfo col = new SqlColumnInfo(columnName,
                    getRowValue(row, "DATA_TYPE") as string, (int)getRowValue(row,"CHARACTER_MAXIMUM_LENGTH"),
                    (byte)getRowValue(row, "NUMERIC_PRECISION"), (int)getRowValue(row, "NUMERIC_SCALE"),
                    Tools.StringToBool(getRowValue(row, "IS_NULLABLE") as string), getRowValue(row, "COLUMN_DESCRIPTION") as string, 
                    getRowValue(row, "COLUMN_DEFAULT") as string, getRowValue(row, "COLLATION_NAME") as string);

                cols.Add(col);        
            }            

            return cols;
        }

        private object getRowValue(DataRow row, string colName)
        {
            object o = row[colName];

            if ( o is DBNull )
            {
                Type type = row.Table.Columns[colName].DataType;

                // DBNull in a primitive value-type column is replaced with
                // TypeConverter.ChangeType(0, type). Callers that cast the result therefore do not
                // get DBNull.
                if ( type.IsValueType && !type.IsEnum && type.IsPrimitive)
                {    
                    return TypeConverter.ChangeType(0,type);                    
                }
                else if ( o is DateTime)
                    return DateTime.MinValue;

                return null;
            }

            return o;
        }

        public static SqlDbType GetSqlDbType(string typeName)
        {
            // The parse ignores case, so "nvarchar" gives SqlDbType.NVarChar. An unknown name
            // throws ArgumentException.
            return (SqlDbType)Enum.Parse(typeof(SqlDbType), typeName, true);
        }

        #endregion

        #region IDisposable Member


        bool _disposed = false;

        /// <summary>
        /// Dispose method
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Determines whether to force close any open transactions.
        /// By default if a transaction is pending the host or calling program
        /// is expected to complete the transaction. 
        /// 
        /// By default if a transaction is pending the connection will not be
        /// closed!
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose rolls back any pending shared transaction regardless of its nesting count.
            // An InvalidOperationException is swallowed only for the one HResult checked below.
            // All other exceptions are rethrown.
            if (!_disposed)
            {
                // we _always_ close our transaction.
                if (_transaction != null && _transaction.Connection != null)
                {
                    try
                    {
                        _transaction.Rollback();
                    }
                    catch (InvalidOperationException ex)
                    {
                        // eat Doomed exceptions, throw anything else
                        if (ex.HResult != -2146233079)
                            throw;
                    }
                }

                // we ignore keepOpen requests on close as we're disposing
                if (_connection != null)
                {
                    removeWatchedConnection(_watchId);
                    try
                    {
                        _connection.Close();
                        _connection.Dispose();
                    }
                    catch (Exception)
                    {
                        /* eat any connection close errors or when connection was non longed valid */
                    }
                }

                // wait until queue processing is complete before we destroy - cheesy but it works
                while (_isProcessingPerfQueue)
                    Thread.Sleep(5);

                // write out any unwritten data
                if (_perfDataQueue.Count > 0)
                    savePerformanceDataToFile();

                _connection = null;
                _transaction = null;
            }
            // The flag is set even on a repeated call, so every later public call through
            // checkDisposed throws ObjectDisposedException.
            _disposed = true;
        }

        /// <summary>
        /// Destructor for this object.
        /// </summary>
        ~SqlHelper()
        {
            Dispose(false);
        }

        /// <summary>
        /// Private method that checks internally for whether the object is disposed
        /// when properties are accessed.
        /// </summary>
        private void checkDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException("SqlHelper");
        }

        #endregion        
    }

    #endregion
}
