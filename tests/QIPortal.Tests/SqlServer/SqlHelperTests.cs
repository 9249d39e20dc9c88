using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.SqlServer
{
	/// <summary>The product's SqlHelper against the SQL Server stand-in: the T-SQL forms the product sends.</summary>
	[Collection("SqlServer")]
	public class SqlHelperTests
	{
		readonly string cs;

		public SqlHelperTests(StandIn standIn) { cs = standIn.ConnectionString; }

		SqlHelper Helper() => new SqlHelper(cs);

		/// <summary>A fresh table shaped like the product's entities (IC bigint + U int key).</summary>
		void CreateGoods(string table)
		{
			using (var sql = Helper())
			{
				sql.ExecSqlNonQuery($"IF OBJECT_ID(N'[dbo].[{table}]') IS NOT NULL DROP TABLE [dbo].[{table}]");
				sql.ExecSqlNonQuery($@"CREATE TABLE [dbo].[{table}] (
	[IC] [bigint] NOT NULL, [U] [int] NOT NULL, [Name] [nvarchar](100) COLLATE Czech_CI_AI NULL,
	[LastUpdate] [datetime] NULL, [Price] [money] NULL, [Visible] [bit] NOT NULL DEFAULT ((1)), [Data] [varbinary](max) NULL,
	[Guid] [uniqueidentifier] NULL, [Counter] [int] IDENTITY(1,1) NOT NULL,
	CONSTRAINT [PK_{table}] PRIMARY KEY CLUSTERED ([IC] ASC, [U] ASC) WITH (PAD_INDEX = OFF, IGNORE_DUP_KEY = OFF) ON [PRIMARY]
) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY]");
			}
		}

		[Fact]
		public void TextAndDatesMadeByMakeSQLValueComeBackUnchanged()
		{
			CreateGoods("qi_SqlTextDates");
			var when = new DateTime(2024, 2, 29, 13, 45, 7, 123);
			using (var sql = Helper())
			{
				int n = sql.ExecSqlNonQuery("INSERT INTO dbo.[qi_SqlTextDates] (IC, U, Name, LastUpdate, Price) VALUES (1, 1, "
					+ SqlHelper.MakeSQLValue("Příliš žluťoučký kůň ''úpěl''") + ", " + SqlHelper.MakeSQLValue(when) + ", 12.5)");
				Assert.Equal(1, n);
				ArrayList rows = sql.ExecSqlReaderToArrayList("SELECT Name, LastUpdate, DATEADD(day, 1, LastUpdate), Price, Visible FROM dbo.[qi_SqlTextDates] WHERE LastUpdate >= " + SqlHelper.MakeSQLValue(when.Date));
				var row = (object[])Assert.Single(rows);
				Assert.Equal("Příliš žluťoučký kůň ''úpěl''", row[0]);
				Assert.Equal(when, row[1]);
				Assert.Equal(when.AddDays(1), row[2]);
				Assert.Equal(12.5m, row[3]);
				Assert.Equal(true, row[4]);
			}
		}

		[Fact]
		public void TypedParametersAreStoredAndCompared()
		{
			CreateGoods("qi_SqlParams");
			var guid = Guid.NewGuid();
			var data = new byte[70000];
			new Random(1).NextBytes(data);
			using (var sql = Helper())
			{
				int n = sql.ExecSqlNonQuery("INSERT INTO qi_SqlParams (IC, U, Name, LastUpdate, Visible, Data, Guid) VALUES (@IC, @U, @Name, @LastUpdate, @Visible, @Data, @Guid)", new[]
				{
					SqlHelper.MakeSqlParameter("@IC", SqlDbType.BigInt, 5000000000L),
					SqlHelper.MakeSqlParameter("@U", SqlDbType.Int, 7),
					SqlHelper.MakeSqlParameter("@Name", SqlDbType.NVarChar, 100, new string('ř', 90)),
					SqlHelper.MakeSqlParameter("@LastUpdate", SqlDbType.DateTime, new DateTime(2023, 12, 31, 23, 59, 59)),
					SqlHelper.MakeSqlParameter("@Visible", SqlDbType.Bit, false),
					SqlHelper.MakeSqlParameter("@Data", SqlDbType.VarBinary, -1, data),
					SqlHelper.MakeSqlParameter("@Guid", SqlDbType.UniqueIdentifier, guid),
				});
				Assert.Equal(1, n);
				var cmd = new SqlCommand("SELECT Data FROM qi_SqlParams WHERE IC = @IC AND Guid = @Guid AND Visible = 0 AND LastUpdate < @Day");
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@IC", SqlDbType.BigInt, 5000000000L));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Guid", SqlDbType.UniqueIdentifier, guid));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Day", SqlDbType.DateTime, new DateTime(2024, 1, 1)));
				Assert.Equal(data, (byte[])sql.ExecSqlScalar(cmd));
				Assert.Equal(new string('ř', 90), sql.ExecSqlScalar("SELECT Name FROM qi_SqlParams"));
			}
		}

		[Fact]
		public void UpsertInsertsOnceThenUpdates()
		{
			CreateGoods("qi_SqlUpsert");
			using (var sql = Helper())
			{
				foreach (string name in new[] { "first", "second" })
				{
					int n = sql.ExecSqlNonQuery("SET DATEFORMAT ymd\nUPDATE dbo.qi_SqlUpsert SET [Name]=@Name, [LastUpdate]=GETDATE() WHERE [IC]=@IC AND [U]=@U \n"
						+ "IF (@@ROWCOUNT = 0) INSERT INTO dbo.qi_SqlUpsert ([IC], [U], [Name], [LastUpdate]) VALUES (@IC, @U, @Name, GETDATE())", new[]
					{
						SqlHelper.MakeSqlParameter("@IC", SqlDbType.BigInt, 3L),
						SqlHelper.MakeSqlParameter("@U", SqlDbType.Int, 1),
						SqlHelper.MakeSqlParameter("@Name", SqlDbType.NVarChar, 100, name),
					});
					Assert.Equal(1, n);
				}
				var row = (object[])Assert.Single(sql.ExecSqlReaderToArrayList("SELECT Name, COUNT(*) FROM qi_SqlUpsert GROUP BY Name"));
				Assert.Equal("second", row[0]);
				Assert.Equal(1, row[1]);
			}
		}

		[Fact]
		public void TopLimitsTheQueryItStandsIn()
		{
			CreateGoods("qi_SqlTop");
			using (var sql = Helper())
			{
				for (int i = 1; i <= 5; i++)
					sql.ExecSqlNonQuery($"INSERT INTO qi_SqlTop (IC, U, Name, Price) VALUES ({i}, 1, N'g' + CAST({i} AS nvarchar(10)), {i * 10})");
				ArrayList rows = sql.ExecSqlReaderToArrayList("SELECT TOP 2 IC, Name, (SELECT TOP 1 Price FROM qi_SqlTop ORDER BY Price) AS Lowest FROM qi_SqlTop ORDER BY IC DESC");
				Assert.Equal(2, rows.Count);
				Assert.Equal(new object[] { 5L, "g5", 10m }, (object[])rows[0]);
				Assert.Equal(4L, ((object[])rows[1])[0]);
			}
		}

		[Fact]
		public void DataSetGetsOneTablePerResultSet()
		{
			CreateGoods("qi_SqlDataSet");
			using (var sql = Helper())
			{
				sql.ExecSqlNonQuery("INSERT INTO qi_SqlDataSet (IC, U, Name) VALUES (1, 1, N'a') INSERT INTO qi_SqlDataSet (IC, U, Name) VALUES (2, 1, N'b')");
				DataSet ds = sql.ExecSqlDataSet("SELECT IC, Name FROM qi_SqlDataSet ORDER BY IC; SELECT COUNT(*) AS Total, MAX(Counter) AS LastCounter FROM qi_SqlDataSet");
				Assert.Equal(2, ds.Tables.Count);
				Assert.Equal(2, ds.Tables[0].Rows.Count);
				Assert.Equal("b", ds.Tables[0].Rows[1]["Name"]);
				Assert.Equal(2, ds.Tables[1].Rows[0]["Total"]);
				Assert.Equal(2, ds.Tables[1].Rows[0]["LastCounter"]);
			}
		}

		[Fact]
		public void CommittedTransactionStaysAndRolledBackOneGoes()
		{
			CreateGoods("qi_SqlTransactions");
			using (var sql = Helper())
			{
				sql.BeginTransaction();
				sql.ExecSqlNonQuery("INSERT INTO qi_SqlTransactions (IC, U, Name) VALUES (1, 1, N'kept')");
				sql.CommitTransaction();

				sql.BeginTransaction();
				sql.ExecSqlNonQuery("INSERT INTO qi_SqlTransactions (IC, U, Name) VALUES (2, 1, N'dropped')");
				Assert.Equal(2, sql.ExecSqlScalar("SELECT COUNT(*) FROM qi_SqlTransactions"));
				sql.RollbackTransaction();
			}
			using (var other = Helper())
				Assert.Equal("kept", ((DataRow)Assert.Single(other.ExecSqlDataSet("SELECT Name FROM qi_SqlTransactions").Tables[0].Rows))[0]);
		}

		[Fact]
		public void StoredProcedureCalledByNameReturnsItsValue()
		{
			CreateGoods("qi_SqlProcTable");
			using (var sql = Helper())
			{
				sql.ExecSqlNonQuery("DROP PROCEDURE IF EXISTS dbo.qi_SqlTestNextID");
				sql.ExecSqlNonQuery(@"CREATE PROCEDURE [dbo].[qi_SqlTestNextID] @U int, @Step bigint = 10
AS
BEGIN
	SET NOCOUNT ON
	DECLARE @next bigint
	SELECT @next = ISNULL(MAX(IC), 0) + @Step FROM qi_SqlProcTable WHERE U = @U
	INSERT INTO qi_SqlProcTable (IC, U) VALUES (@next, @U)
	SELECT @next AS ID
END");
				var cmd = new SqlCommand("qi_SqlTestNextID") { CommandType = CommandType.StoredProcedure };
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@U", SqlDbType.Int, 4));
				Assert.Equal(10L, (long)sql.ExecSqlScalar(cmd));
				Assert.Equal(20L, (long)sql.ExecSqlScalar(cmd));
			}
		}

		[Fact]
		public void DuplicateKeyRaisesSqlException2627()
		{
			CreateGoods("qi_SqlDuplicate");
			using (var sql = Helper())
			{
				sql.ExecSqlNonQuery("INSERT INTO qi_SqlDuplicate (IC, U) VALUES (1, 1)");
				var e = Assert.Throws<SqlException>(() => sql.ExecSqlNonQuery("INSERT INTO qi_SqlDuplicate (IC, U) VALUES (1, 1)"));
				Assert.Equal(2627, e.Number);
				Assert.True(SqlHelper.IsPrimaryKeyViolationException(e));
				Assert.Equal(1, sql.ExecSqlScalar("SELECT COUNT(*) FROM qi_SqlDuplicate"));
			}
		}

		[Fact]
		public void ServerInfoAndColumnSchemaComeFromTheDatabase()
		{
			CreateGoods("qi_SqlSchema");
			SqlHelper.SqlServerInfo info = SqlHelper.GetSqlServerInfo(cs);
			Assert.NotNull(info);
			Assert.True(info.Is2005OrNewer);
			Assert.Contains("_ai_ci", info.Collation);
			using (var sql = Helper())
			{
				DataRow row = (DataRow)Assert.Single(sql.GetSqlTableSchemaEx("qi_SqlSchema", "Na%").Rows);
				Assert.Equal("Name", row["COLUMN_NAME"]);
				Assert.Equal(DBNull.Value, row["COLUMN_DESCRIPTION"]);
			}
		}

		[Fact]
		public void ComparisonIgnoresCaseAndAccents()
		{
			CreateGoods("qi_SqlCollation");
			using (var sql = Helper())
			{
				sql.ExecSqlNonQuery("INSERT INTO qi_SqlCollation (IC, U, Name) VALUES (1, 1, N'Žluťoučký kůň'), (2, 1, N'my_name'), (3, 1, N'myXname')");
				Assert.Equal(1L, sql.ExecSqlScalar("SELECT IC FROM qi_SqlCollation WHERE Name = N'ZLUTOUCKY KUN'"));
				Assert.Equal(1L, sql.ExecSqlScalar("SELECT IC FROM qi_SqlCollation WHERE [NAME] LIKE N'%kůn%'"));
				Assert.Equal(2L, sql.ExecSqlScalar("SELECT IC FROM qi_SqlCollation WHERE Name LIKE N'MY[_]%'"));
			}
		}
	}
}
