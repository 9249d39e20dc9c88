/*
 * Two exception types for SQL failures: SqlQueryException can carry the failing query text
 * alongside the message, and SqlInjectionException adds nothing beyond its type. Both provide the
 * protected serialization constructor that Exception subclasses use.
 */
using System;
using System.Runtime.Serialization;

namespace TELVINIA.Utils.Data
{
	//Invalid SQL Query exception
	public class SqlQueryException: Exception
	{
		#region Private fields

		/// <summary>
		/// Null when created through the constructors that take no query.
		/// </summary>
		private string _sqlQuery;

		#endregion

		#region Constructors

		public SqlQueryException(string message): base (message)
		{

		}

		public SqlQueryException (string sqlQuery, string message): base(message)
		{
			_sqlQuery=sqlQuery;
		}

		public SqlQueryException (string message, Exception innerException): base( message, innerException)
		{

		}

		public SqlQueryException (string sqlQuery, string message,Exception innerException):base(message,innerException)
		{
			_sqlQuery=sqlQuery;
		}

		protected SqlQueryException (SerializationInfo info, StreamingContext context): base (info, context)
		{
		}

		#endregion

		#region Properties
		public string SqlQuery
		{
			get{return _sqlQuery;}
		}
		#endregion
	}

	public class SqlInjectionException: Exception
	{
		#region Constructors
		public SqlInjectionException(string message): base(message)
		{
		}

		public SqlInjectionException (string message,Exception innerException): base(message,innerException)
		{
		}

		protected SqlInjectionException(SerializationInfo info, StreamingContext context): base (info,context)
		{
		}
		#endregion
	}
}
