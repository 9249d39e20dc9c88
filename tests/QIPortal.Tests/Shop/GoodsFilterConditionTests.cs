using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FENDANIA.Portal;
using FENDANIA.Shop;
using QIPortal.Tests.Extensions;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The goods filter's condition: the parameter values chosen in the request (flt_IC_U) become EXISTS conditions on the
	/// goods' parameter values, by the parameter's type and selection type as qi_Params defines them; values of one
	/// parameter are ORed, parameters ANDed. The condition selects the goods on the SQL Server stand-in.
	/// </summary>
	[Collection("EntityServices")]
	public class GoodsFilterConditionTests
	{
		private class RequestFilter : GoodsFilterController
		{
			public RequestFilter()
			{
				// The parameter definitions are cached for the application; these tests define their own.
				paramsDefTable = null;
				paramsDef = null;
				paramValuesRedefTable = null;
				// The attributes of this request are read (none in a group).
				HttpCallContext.Current = new System.Web.HttpContext(new System.Web.HttpRequest("", "http://localhost/GoodsList", ""), new System.Web.HttpResponse(new StringWriter()));
				HttpCallContext.Current.Items["System.GoodsFilterController.filtersRead"] = true;
			}

			public void Choose(string param, params string[] values)
			{
				foreach (string value in values)
					processFilterDef(param, value);
			}
		}

		private static SqlHelper install()
		{
			string cs = PortalServices.Start().ConnectionString;
			ShopConfigurationTests.InstallShopSchema(cs);
			var sql = new SqlHelper(cs);
			string repo = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(repo, "QIPortal.slnx"))) repo = Path.GetDirectoryName(repo);
			string portal = File.ReadAllText(Path.Combine(repo, "site", "Install", "QIPortal", "Install", "DB", "Portal_schema.sql"));
			foreach (string table in new[] { "qi_Params", "qi_ParamValueRedefinitions" })
			{
				sql.ExecSqlNonQuery($"IF OBJECT_ID(N'[dbo].[{table}]') IS NOT NULL DROP TABLE [dbo].[{table}]");
				sql.ExecSqlNonQuery(Regex.Match(portal, @"CREATE TABLE \{DBOwner\}\[" + table + @"\][^;]*?\r?\nGO").Value
					.Replace("{DBOwner}", "[dbo].").Replace("{DBCollate}", "").TrimEnd('G', 'O'));
			}
			// Weight: a number chosen as a range; colour: a list value, several at once.
			sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Params] ([IC], [U], [ParamName], [ParamType], [EnableFiltering], [ValuesSelectionType], [ValuesDisplayType]) VALUES "
				+ "(5, 1, 'Weight', 0, 1, 2, 0), (6, 1, 'Colour', 2, 1, 1, 1)");
			sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_ParamValues] ([IC], [U], [ParamValue]) VALUES (60, 1, 'red'), (61, 1, 'blue'), (62, 1, 'green')");
			sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Goods] ([IC], [U], [GoodsType]) VALUES (1, 1, 0), (2, 1, 0), (3, 1, 0), (4, 1, 0)");
			sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_GoodsParamValues] ([GoodsIC], [GoodsU], [ParamIC], [ParamU], [ParamValueIC], [ParamValueU], [Value], [Existence]) VALUES "
				+ "(1, 1, 5, 1, NULL, NULL, 3, NULL), (1, 1, 6, 1, 60, 1, NULL, NULL), "
				+ "(2, 1, 5, 1, NULL, NULL, 12, NULL), (2, 1, 6, 1, 60, 1, NULL, NULL), "
				+ "(3, 1, 5, 1, NULL, NULL, 5, NULL), (3, 1, 6, 1, 62, 1, NULL, NULL), "
				+ "(4, 1, 5, 1, NULL, NULL, 4, NULL), (4, 1, 6, 1, 61, 1, NULL, NULL)");
			return sql;
		}

		private static long[] select(SqlHelper sql, Condition condition)
		{
			string where = condition.ToString().Replace("/*DBSCHEMA*/", "g");
			var table = sql.ExecSqlDataSet("SELECT g.IC FROM [dbo].[qi_Goods] g WHERE " + where + " ORDER BY g.IC").Tables[0];
			return table.Rows.Cast<System.Data.DataRow>().Select(r => (long)r["IC"]).ToArray();
		}

		[Fact]
		public void ChosenParameterValues_SelectTheGoodsHavingThem()
		{
			using (SqlHelper sql = install())
			using (var filter = new RequestFilter())
			{
				Assert.Null(filter.FilterCondition);

				filter.Choose("5_1", "2|8");
				filter.Choose("6_1", "60,1", "61,1");
				Assert.Equal(new long[] { 1, 4 }, select(sql, filter.FilterCondition));
			}
			using (SqlHelper sql = new SqlHelper(PortalServices.Start().ConnectionString))
			{
				// Weight chosen as "exists" (a single yes box): every goods with a weight, whatever it is.
				sql.ExecSqlNonQuery("UPDATE [dbo].[qi_Params] SET [ValuesSelectionType] = 3 WHERE [IC] = 5");
				sql.ExecSqlNonQuery("INSERT INTO [dbo].[qi_Goods] ([IC], [U], [GoodsType]) VALUES (5, 1, 0)");
				using (var filter = new RequestFilter())
				{
					filter.Choose("5_1", "1");
					Assert.Equal(new long[] { 1, 2, 3, 4 }, select(sql, filter.FilterCondition));
				}
			}
		}

		[Fact]
		public void ANumberOutsideARange_IsMatchedExactly_AndAParameterNotFiltered_AddsNothing()
		{
			using (SqlHelper sql = install())
			{
				sql.ExecSqlNonQuery("UPDATE [dbo].[qi_Params] SET [ValuesSelectionType] = 1 WHERE [IC] = 5");
				using (var filter = new RequestFilter())
				{
					filter.Choose("5_1", "4,0");
					filter.Choose("99_1", "x");
					Assert.Equal(new long[] { 4 }, select(sql, filter.FilterCondition));
				}
			}
		}
	}
}
