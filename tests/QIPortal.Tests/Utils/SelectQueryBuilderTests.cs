using System;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Utils
{
	public class SelectQueryBuilderTests
	{
		[Fact]
		public void BuildsSelectWithTopDistinctAliasConditionsAndOrder()
		{
			SelectQueryArgs args = new SelectQueryArgs();
			args.Top = 10;
			args.Distinct = true;
			args.TableName = "Goods";
			args.TableAlias = "g";
			args.AddColumns("IC", "Name");
			args.Where = new SqlCondition("Price", 100, ComparsionOperator.GreaterThan)
				.And("Name", "A%", ComparsionOperator.Like)
				.OrNot("Hidden", 1, ComparsionOperator.Equals);
			args.AddOrderBy(new OrderByColumn("Name", ColumnOrderDirection.Desc));

			Assert.Equal("SELECT DISTINCT TOP 10 g.[IC],g.[Name] FROM Goods AS g /*JOIN*/ "
				+ "WHERE ((g.[Price] > 100 AND g.[Name] LIKE N'A%') OR NOT g.[Hidden] = 1)   ORDER BY g.[Name] DESC\n",
				new MsSqlSelectQueryBuilder().BuildQuery(args));
		}

		[Fact]
		public void ConditionTreesNestQuoteAndWrapTheDerivedTable()
		{
			Condition cond = new SqlCondition("A", new object[] { 1, 2 }, ComparsionOperator.In)
				.And(new SqlCondition("B", "x'y", ComparsionOperator.Unequal).Or("C", new DateTime(2024, 1, 2), ComparsionOperator.LessThanOrEqual))
				.AndNot("D", null, ComparsionOperator.IsNotNull);
			Assert.Equal("((t.[A] IN (1,2) AND (t.[B] <> N'x''y' OR t.[C] <= CONVERT(DATETIME, '2024-01-02', 121))) AND NOT t.[D] IS NOT NULL)",
				cond.ToString("t"));

			SelectQueryArgs args = new SelectQueryArgs();
			args.TableName = "Orders";
			args.Where = new SqlCondition("State", null, ComparsionOperator.IsNull);
			MsSqlSelectQueryBuilder builder = new MsSqlSelectQueryBuilder();
			builder.Encapsulate = true;
			Assert.Equal("SELECT * FROM(SELECT   * FROM Orders /*JOIN*/) __tbl WHERE [State] IS NULL   \n", builder.BuildQuery(args));
		}
	}
}
