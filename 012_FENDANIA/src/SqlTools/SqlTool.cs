/*
 * Runs SQL against the one static connection string through helpers that each open their own
 * connection per call. Every public method builds its command with prepareSqlCommand, so the SQL
 * text must refer to arguments as @1, @2 and so on. ConnectionString must be assigned before any
 * call.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace SqlTools
{
    public class SqlTool
    {
        public static string ConnectionString;

        public static void Execute(string sql, params object[] sqlParams)
        {
            SqlCommand cmd = prepareSqlCommand(sql, sqlParams);
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                cmd.Connection = conn;
                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public static int ExecuteInsertGetId(string sql, params object[] sqlParams)
        {
            // Appends a second statement so the returned scalar is the identity generated in this
            // scope, for example "insert ..." becomes "insert ...;select scope_identity()".
            int id = Convert.ToInt32(SqlTool.QueryScalar(sql + ";select scope_identity()", sqlParams));
            return id;
        }

        public static Object QueryScalar(string sql, params object[] sqlParams)
        {
            SqlCommand cmd = prepareSqlCommand(sql, sqlParams);
            Object result;
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                cmd.Connection = conn;
                conn.Open();
                result = cmd.ExecuteScalar();
                conn.Close();
            }
            return result;
        }

        public static DataTable QueryTable(string sql, params object[] sqlParams)
        {
            SqlCommand cmd = prepareSqlCommand(sql, sqlParams);
            DataTable table = new DataTable();
            using (SqlConnection conn = new SqlConnection(ConnectionString))
            {
                cmd.Connection = conn;
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                // Fill opens and closes the connection itself, which is why no explicit Open
                // appears here.
                da.Fill(table);
            }
            return table;
        }

        protected static SqlCommand prepareSqlCommand(string sql, params object[] sqlParams)
        {
            SqlCommand result = new SqlCommand(sql);
            int i = 1;
            foreach (object param in sqlParams)
            {
                // Binds arguments by position, so the third argument becomes @3; null arguments
                // become DBNull.Value so the database receives NULL.
                result.Parameters.AddWithValue("@" + i.ToString(), param ?? DBNull.Value);
                i++;
            }
            return result;
        }
    }
}
