using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Data
{
	/// <summary>
	/// Provides all neccessary methods and properties for use with SQL database servers.
	/// </summary>
	public interface ISqlBasedProvider: IDisposable
	{
    // Helper transaction
    DbTransaction Transaction {get;}
    /// <summary>
    /// When true, commands are run on the helper Transaction exposed above.
    /// </summary>
    bool UseTransaction {get;set;}

    // Utility
    int Timeout {get;set;}
    /// <summary>
    /// When true, the connection is left open between calls, and CloseConnection closes it
    /// explicitly.
    /// </summary>
    bool KeepConnectionOpen {get;set;}
    /// <summary>
    /// Format used when dates are written into SQL text, so it has to be one the server parses
    /// correctly.
    /// </summary>
    string SqlDateFormat {get;set;}
    // Exposed to outside world
    bool IsConnectionOpen {get;}
    /// <summary>
    /// File path for performance log output.
    /// </summary>
    string PerformanceLogFile {get;set;}

    /// <summary>
    /// Receives the provider's log output and may be replaced at run time.
    /// </summary>
    TELVINIA.Utils.Logging.ILogProvider Logger { get; set; }


    /// <summary>
    /// With forceFromDb the transaction count is read from the server rather than from any locally
    /// tracked state.
    /// </summary>
    int GetDbTranCount(bool forceFromDb);

    /// <summary>
    /// The overloads with createNew let a caller ask for a new transaction instead of joining one
    /// already open.
    /// </summary>
    DbTransaction BeginTransaction();
    DbTransaction BeginTransaction(bool createNew);
    /// <summary>
    /// Lets the caller choose the isolation level and a transaction name; SQL Server limits
    /// transaction names to 32 characters.
    /// </summary>
    DbTransaction BeginTransaction(IsolationLevel isolationLevel, string transactionName, bool createNew);

    /// <summary>
    /// The parameterless forms act on the helper Transaction; the overloads taking SqlTransaction
    /// act on the one passed in.
    /// </summary>
    void CommitTransaction();
    void CommitTransaction(SqlTransaction transaction);
    void RollbackTransaction();
    void RollbackTransaction(SqlTransaction transaction);


    /// <summary>
    /// Return the server version information.
    /// </summary>
    /// <returns></returns>
    SqlHelper.SqlServerInfo GetSqlServerInfo();

    /// <summary>
    /// Close the connection
    /// </summary>
    /// <returns></returns>
    bool CloseConnection();

    /// <summary>
    /// Creates a command using the referenced database connection.
    /// </summary>
    /// <returns>Transacted database command (ADO.NET IDbCommand object)</returns>
    IDbCommand CreateCommand ();

    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="sql">SQL statement to execute</param>
    /// <returns>Number of rows affected</returns>
    int ExecSqlNonQuery (string sql);

    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="sql">SQL statement to execute</param>
    /// <param name="useTransaction">If <c>True</c> the bApplyTran property is applyed for the command</param>
    /// <returns>Number of rows affected</returns>
    int ExecSqlNonQuery(string sql, bool useTransaction);
    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="sql">The SQL string.</param>
    /// <param name="sqlParameters">SQL paramteres to be passed with the SQL query</param>
    /// <returns>Number of rows affected</returns>
    int ExecSqlNonQuery (string sql, SqlParameter[] sqlParameters );
    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="sql">The paramterised SQL sting.</param>
    /// <param name="sqlParameters">SQL paramteres to be passed with the SQL query</param>
    /// <param name="useTransaction">If <c>True</c> the bApplyTran property is applyed for the command</param>
    /// <returns>Number of rows affected</returns>
    /// <remarks>The SQL string may contain named parameters designated by names starting with <c>@</c>.</remarks>
    int ExecSqlNonQuery(string sql, SqlParameter[] sqlParameters, bool useTransaction);
    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="sql">The SQL string.</param>
    /// <param name="sqlParameters">SQL paramteres to be passed with the SQL query</param>
    /// <param name="transaction">The transaction used for the execute. If <c>null</c> no transaction's used.</param>
    /// <returns>Number of rows affected</returns>
    int ExecSqlNonQuery( string sql, SqlParameter[] sqlParameters, IDbTransaction transaction );

    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="cmd"></param>
    /// <returns>Number of rows affected</returns>
    /// <remarks>Passed-in command must contain a <c>string</c>, that specifies a SQL statement to be executed, and a <c>SqlConnection</c> object that match columns of a table or stored procedure.</remarks>
    int ExecSqlNonQuery(IDbCommand cmd);

    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="useTransaction"></param>
    /// <returns>Number of rows affected</returns>
    /// <remarks>Passed-in command must contain a <c>string</c>, that specifies a SQL statement to be executed, and a <c>SqlConnection</c> object that match columns of a table or stored procedure.</remarks>
    int ExecSqlNonQuery(IDbCommand cmd, bool useTransaction);

    /// <summary>
    /// Executes passed-in SQL query synchronously on the database.
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="transaction"></param>
    /// <returns>Number of rows affected</returns>
    /// <remarks>Passed-in command must contain a <c>string</c>, that specifies a SQL statement to be executed, and a <c>SqlConnection</c> object that match columns of a table or stored procedure.</remarks>
    int ExecSqlNonQuery(IDbCommand cmd, IDbTransaction transaction);

    /// <summary>
    /// Returns the column schema of the named table as a DataTable.
    /// </summary>
    DataTable GetSqlTableSchema(string tableName);

    /// <summary>
    /// Like GetSqlTableSchema, but columnFilter limits which columns are returned.
    /// </summary>
    DataTable GetSqlTableSchemaEx(string tableName, string columnFilter);

		/// <summary>
		/// Executes an SQL query and produces the result as an ArrayList.
		/// </summary>
		/// <param name="sql">SQL sontaining query</param>
		/// <returns></returns>
		/// <remarks>
		/// Reference to an array list with the result is returned.
		/// </remarks>
    ArrayList ExecSqlReaderToArrayList(string sql);

	    /// <summary>
		/// Executes an SQL query on the specified transaction produces the result as an ArrayList.
		/// </summary>
    /// <param name="sql">SQL sontaining query</param>
    /// <param name="transaction">The transaction used for the execute. If <c>null</c> no transaction's used.</param>
    /// <returns></returns>
    /// <remarks>
    /// Reference to an array list with the result is returned.
    /// </remarks>
    ArrayList ExecSqlReaderToArrayList( string sql, IDbTransaction transaction );

    /// <summary>
    /// Execute the command using IDataReader and convert the fields to ArrayList
    /// </summary>
    /// <param name="sql">SQL query that is to be converted to an arra</param>
    /// <param name="fieldNames">strings with field names that are to be extracted in the given order</param>
    /// <returns>Return an ArrayList of HashTables (NameValueCollection1)</returns>
    ArrayList ExecSqlReaderToArrayList(string sql, IList<string> fieldNames);

    /// <summary>
    /// Executes command using IDataReader and convert the fields to ArrayList
    /// </summary>
    /// <param name="cmd"></param>
    /// <returns>Return an ArrayList of HashTables (NameValueCollection1)</returns>
    ArrayList ExecSqlReaderToArrayList(IDbCommand cmd);

    /// <summary>
    /// Executes command using IDataReader and convert the fields to ArrayList
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="fieldNames">strings with field names that are to be extracted in the given order</param>
    /// <returns>Return an ArrayList of HashTables (NameValueCollection1)</returns>
    ArrayList ExecSqlReaderToArrayList(IDbCommand cmd, IList<string> fieldNames);

    /// <summary>
    /// Executes command using IDataReader and convert the fields to ArrayList
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="fieldNames">strings with field names that are to be extracted in the given order</param>
    /// <param name="transaction">The transaction used for the execute. If <c>null</c> no transaction's used.</param>
    /// <returns>Return an ArrayList of HashTables (NameValueCollection1)</returns>
    ArrayList ExecSqlReaderToArrayList(IDbCommand cmd, IList<string> fieldNames, IDbTransaction transaction);

    /// <summary>
    /// Simple overloads that return a new DataSet filled from the SQL text.
    /// </summary>
    DataSet ExecSqlDataSet(string sql);
    DataSet ExecSqlDataSet(string sql, IDbTransaction transaction);

    /// <summary>
    /// The timeout argument applies to this call only and does not change the Timeout property.
    /// </summary>
    DataSet ExecSqlDataSet (string sql, int timeout);
    DataSet ExecSqlDataSet( string sql, int timeout, IDbTransaction transaction);

    DataSet ExecSqlDataSet(IDbCommand cmd );
    DataSet ExecSqlDataSet(IDbCommand cmd, int timeout );
    /// <summary>
    /// Fills the DataSet or DataTable the caller passes in instead of returning a new one, so
    /// dataSetOrTable has to be one of those two types.
    /// </summary>
    void ExecSqlDataSet( IDbCommand cmd, int timeout, object dataSetOrTable );
    void ExecSqlDataSet( IDbCommand cmd, int timeout, object dataSetOrTable, IDbTransaction transaction );

    // Simple data declaration by table type
    DataSet ExecSqlDataSet(string sql, MissingSchemaAction missingSchemaAction);

    // Simple data declaration by given name list
    DataSet ExecSqlDataSet(string sql, NameStringCollection tableMapping);

    // Advanced data declaration by table mapping array
    DataSet ExecSqlDataSet(string sql, DataTableMapping[] tableMapping);
    /// <summary>
    /// The mapping array names the resulting tables in result-set order, and MissingSchemaAction
    /// decides what happens to columns the mapping does not describe.
    /// </summary>
    DataSet ExecSqlDataSet(string sql, DataTableMapping[] tableMapping, MissingSchemaAction missingSchemaAction);

    /// <summary>
		/// Executes an SQL query and produces a scalar value from the result.
    /// The result of the SQL query must be a single value.
    /// </summary>
    /// <param name="sql">Sql containing query</param>
    /// <returns>The server response in as a string</returns>
    object ExecSqlScalar(string sql);

    /// <summary>
    /// Executes an SQL query and produces a scalar value from the result.
    /// The result of the SQL query must be a single value.
    /// </summary>
    /// <param name="sql">Sql containing query</param>
    /// <param name="transaction">The transaction used for the execute. If <c>null</c> no transaction's used.</param>
    /// <returns></returns>
    object ExecSqlScalar( string sql, IDbTransaction transaction );

    /// <summary>
    /// Executes an SQL query and produces a scalar value from the result.
    /// The result of the SQL query must be a single value.
    /// </summary>
    /// <param name="cmd"></param>
    /// <returns></returns>
    object ExecSqlScalar(IDbCommand cmd);

    /// <summary>
    /// Executes an SQL query and produces a scalar value from the result.
    /// The result of the SQL query must be a single value.
    /// </summary>
    /// <param name="cmd"></param>
    /// <param name="transaction"></param>
    /// <returns></returns>
    object ExecSqlScalar( IDbCommand cmd, IDbTransaction transaction );

      /// <summary>
      /// Executes the SQL query, constructing one or more XML fragments. 
      /// Returns a string containing an XML document constructed from the rows returned by the query. 
      /// Note that ADO.NET does not support a direct execution of Xml result instead of DataReader.
      /// </summary>
      /// <param name="cmd">IDbCommand</param>
      /// <returns> string containing XML</returns>
      string ExecSqlXml(IDbCommand cmd);

      /// <summary>
      /// Executes the SQL query, constructing one or more XML fragments. 
      /// Returns a string containing an XML document constructed from the rows returned by the query. 
      /// Note that ADO.NET does not support a direct execution of Xml result instead of DataReader.
      /// </summary>
      /// <param name="cmd">IDbCommand</param>
      /// <param name="transaction">The transaction used for the execute. If <c>null</c> no transaction's used.</param>
      /// <returns> string containing XML</returns>
      string ExecSqlXml(IDbCommand cmd, IDbTransaction transaction);

    // Utility

    void Lock();
    /// <summary>
    /// Must be paired with Lock, and every Lock needs a matching UnLock even when the work between
    /// them fails.
    /// </summary>
    void UnLock();

    /// <summary>
    /// Ověří hodnotu zadané hodnoty sloupce.
    /// </summary>
    /// <param name="value"></param>
    void ValidateColumnValue(string value);
	}
}
