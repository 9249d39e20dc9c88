using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Data;

namespace FENDANIA.Publish
{
	/// <summary>
	/// Posts (table Posts). The conditions it adds say which posts the current user may see:
	/// published now (PublicationDate .. PublicationEndDate), in lists also not hidden and not past
	/// DisplayInListEndDate, and of an availability the user has (0 everyone, 1 signed-in users,
	/// 2 the organizations and logins linked to the post).
	/// </summary>
	public class QIPublishPostSQLFactory : QIEntitySQLFactoryBase<QIPublishPost>, IQIPublishPostSQLFactory
	{
		private readonly string[] _nullable = new string[] { "PublicationDate", "PublicationEndDate", "DisplayInListEndDate", "Hidden", "Availability", "GroupIC", "GroupU" };

		public QIPublishPostSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("Posts");
		}

		protected override bool columnAllowsNull(string columnName)
		{
			if (Array.IndexOf(_nullable, columnName) > -1) return true;
			return base.columnAllowsNull(columnName);
		}

		/// <summary>
		/// Lists leave out hidden posts; every read keeps only the availabilities the current user
		/// has.
		/// </summary>
		public Condition SetAvailabilityCondition(Condition condition, bool isList)
		{
			if (condition == null) condition = new SqlEntityCondition();

			if (isList)
				condition = condition.And(new SqlEntityCondition("Hidden", 0, ComparsionOperator.Equals).Or("Hidden", null, ComparsionOperator.IsNull));

			IQIUser user = PortalController.GetUser() as IQIUser;
			string availability = "([Availability] IS NULL OR [Availability] = 0";
			if (user != null && !user.IsAnonymous)
			{
				availability += string.Format(" OR [Availability] = 1 OR ([Availability] = 2 AND (" +
					"EXISTS (SELECT 1 FROM {0} WHERE [PostIC] = /*TABLEORALIAS*/[IC] AND [PostU] = /*TABLEORALIAS*/[U] AND [OrganizationIC] = {2} AND [OrganizationU] = {3}) OR " +
					"EXISTS (SELECT 1 FROM {1} WHERE [PostIC] = /*TABLEORALIAS*/[IC] AND [PostU] = /*TABLEORALIAS*/[U] AND [LoginIC] = {4} AND [LoginU] = {5})))",
					SqlHelper.MakeTableName(dbSchema, "qi_PostOrganizations"), SqlHelper.MakeTableName(dbSchema, "qi_PostExternalLogins"),
					SqlHelper.MakeSQLValue(user.OrganizationIC), SqlHelper.MakeSQLValue(user.OrganizationU),
					SqlHelper.MakeSQLValue(user.IC), SqlHelper.MakeSQLValue(user.U));
			}
			availability += ")";

			return condition.And(new LiteralCondition(availability));
		}

		/// <summary>
		/// Keeps the posts published now; lists also drop the posts past DisplayInListEndDate.
		/// </summary>
		public Condition SetDatesCondition(Condition condition, bool isList)
		{
			if (condition == null) condition = new SqlEntityCondition();

			string dates = "([PublicationDate] IS NULL OR [PublicationDate] <= GETDATE()) AND ([PublicationEndDate] IS NULL OR [PublicationEndDate] >= GETDATE())";
			if (isList)
				dates += " AND ([DisplayInListEndDate] IS NULL OR [DisplayInListEndDate] >= GETDATE())";

			return condition.And(new LiteralCondition(dates));
		}

		public Condition SetAllConditions(Condition condition, bool isList)
		{
			return SetDatesCondition(SetAvailabilityCondition(condition, isList), isList);
		}
	}

	/// <summary>
	/// Post groups (table PostGroups).
	/// </summary>
	public class QIPublishPostGroupSQLFactory : QIEntitySQLFactoryBase<QIPublishPostGroup>
	{
		private readonly string[] _nullable = new string[] { "ParentIC", "ParentU", "Order", "Hidden", "GroupPicture" };

		public QIPublishPostGroupSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostGroupSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostGroupSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("PostGroups");
		}

		protected override bool columnAllowsNull(string columnName)
		{
			if (Array.IndexOf(_nullable, columnName) > -1) return true;
			return base.columnAllowsNull(columnName);
		}
	}

	/// <summary>
	/// Tags (table Tags).
	/// </summary>
	public class QITagSQLFactory : QIEntitySQLFactoryBase<QITag>, IQITagSQLFactory
	{
		public QITagSQLFactory() : base()
		{
			initialize();
		}

		public QITagSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QITagSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("Tags");
		}

		/// <summary>
		/// The visible tags of a post in their PostTags order.
		/// </summary>
		public IEnumerable<IQITag> GetPostTags(long postIC, int postU)
		{
			string sql = string.Format("SELECT {0} FROM {1} t INNER JOIN {2} pt ON pt.[TagIC] = t.[IC] AND pt.[TagU] = t.[U] " +
				"WHERE pt.[PostIC] = @PostIC AND pt.[PostU] = @PostU AND (t.[Hidden] IS NULL OR t.[Hidden] = 0) ORDER BY pt.[Order], t.[TagName]",
				tagColumns("t"), SqlHelper.MakeTableName(dbSchema, "qi_Tags"), SqlHelper.MakeTableName(dbSchema, "qi_PostTags"));

			List<IQITag> result = new List<IQITag>();
			ISqlBasedProvider sqlHelper = getSqlHelper();
			using (System.Data.IDbCommand cmd = sqlHelper.CreateCommand())
			{
				cmd.CommandText = sql;
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@PostIC", System.Data.SqlDbType.BigInt, postIC));
				cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@PostU", System.Data.SqlDbType.Int, postU));
				foreach (object[] row in sqlHelper.ExecSqlReaderToArrayList(cmd))
					result.Add(createTag(row));
			}
			return result;
		}

		/// <summary>
		/// The visible tags that some post has, sorted by the given columns (e.g. "TagName" or
		/// "TagName DESC").
		/// </summary>
		public IEnumerable<IQITag> GetPostTags(string sortBy)
		{
			Condition condition = new SqlEntityCondition("Hidden", 0, ComparsionOperator.Equals).Or("Hidden", null, ComparsionOperator.IsNull);
			condition = condition.And(new LiteralCondition(string.Format("EXISTS (SELECT 1 FROM {0} WHERE [TagIC] = /*TABLEORALIAS*/[IC] AND [TagU] = /*TABLEORALIAS*/[U])",
				SqlHelper.MakeTableName(dbSchema, "qi_PostTags"))));
			return GetEntities(condition, sortBy, int.MaxValue);
		}

		private static readonly string[] _tagColumns = new string[] { "IC", "U", "LastUpdate", "TagName", "TagDescription", "Hidden" };

		private static string tagColumns(string alias)
		{
			return alias + ".[" + string.Join("], " + alias + ".[", _tagColumns) + "]";
		}

		private static QITag createTag(object[] row)
		{
			TELVINIA.Utils.Collections.NameObjectCollection values = new TELVINIA.Utils.Collections.NameObjectCollection();
			for (int i = 0; i < _tagColumns.Length; i++)
				values.Add(_tagColumns[i], row[i] is DBNull ? null : row[i]);
			QITag tag = new QITag();
			tag.Initialize(values);
			return tag;
		}
	}

	/// <summary>
	/// Tags of the posts (table PostTags); builds the post conditions of the tag filters.
	/// </summary>
	public class QIPublishPostTagsSQLFactory : QIEntitySQLFactoryBase<QIPublishPostTags>, IQIPublishPostTagsSQLFactory
	{
		public QIPublishPostTagsSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostTagsSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostTagsSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("PostTags");
			identityColumnName = "PostIC, PostU, TagIC, TagU";
			alwaysUseIdentityColumns = true;
			pagingSupported = false;
		}

		/// <summary>
		/// The tag links of one post.
		/// </summary>
		public Condition SetPostCondition(long postIC, int postU, Condition condition)
		{
			Condition postCondition = new SqlEntityCondition("PostIC", postIC, ComparsionOperator.Equals).And("PostU", postU, ComparsionOperator.Equals);
			return condition == null ? postCondition : condition.And(postCondition);
		}

		/// <summary>
		/// The posts (of a Posts query) that have the tag.
		/// </summary>
		public Condition SetTagConditionForPost(long tagIC, int tagU, Condition condition)
		{
			Condition tagCondition = new SqlEntityCondition("TagIC", tagIC, ComparsionOperator.Equals).And("TagU", tagU, ComparsionOperator.Equals);
			return andPostsWithTag(condition, tagCondition.ToString());
		}

		/// <summary>
		/// The posts (of a Posts query) that have a tag whose TagName compares to tagName.
		/// </summary>
		public Condition SetTagConditionForPost(string tagName, Condition condition, ComparsionOperator compOp)
		{
			string tagCondition = string.Format("EXISTS (SELECT 1 FROM {0} WHERE [IC] = [TagIC] AND [U] = [TagU] AND {1})",
				SqlHelper.MakeTableName(dbSchema, "qi_Tags"), new SqlEntityCondition("TagName", tagName, compOp));
			return andPostsWithTag(condition, tagCondition);
		}

		private Condition andPostsWithTag(Condition condition, string tagCondition)
		{
			LiteralCondition exists = new LiteralCondition(string.Format("EXISTS (SELECT 1 FROM {0} WHERE [PostIC] = /*TABLEORALIAS*/[IC] AND [PostU] = /*TABLEORALIAS*/[U] AND {1})",
				SqlHelper.MakeTableName(dbSchema, "qi_PostTags"), tagCondition));
			return condition == null ? exists : condition.And(exists);
		}
	}

	/// <summary>
	/// Links of posts to attachments (table PostAttachmentRelations).
	/// </summary>
	public class QIPublishPostAttachmentRelationsSQLFactory : QIEntitySQLFactoryBase<QIPublishPostAttachmentRelations>
	{
		public QIPublishPostAttachmentRelationsSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostAttachmentRelationsSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostAttachmentRelationsSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("PostAttachmentRelations");
			// the key columns find an existing link, so a link saved again is not inserted twice
			alwaysUseIdentityColumns = true;
			identityColumnName = "PostIC, PostU, AttachmentIC, AttachmentU";
			pagingSupported = false;
		}
	}

	/// <summary>
	/// Organizations that may read a post (table PostOrganizations).
	/// </summary>
	public class QIPublishPostOrganizationSQLFactory : QIEntitySQLFactoryBase<QIPublishPostOrganization>
	{
		public QIPublishPostOrganizationSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostOrganizationSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostOrganizationSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("PostOrganizations");
			// the key columns find an existing link, so a link saved again is not inserted twice
			alwaysUseIdentityColumns = true;
			identityColumnName = "PostIC, PostU, OrganizationIC, OrganizationU";
			pagingSupported = false;
		}
	}

	/// <summary>
	/// Logins that may read a post (table PostExternalLogins).
	/// </summary>
	public class QIPublishPostExternalLoginsSQLFactory : QIEntitySQLFactoryBase<QIPublishPostExternalLogins>
	{
		public QIPublishPostExternalLoginsSQLFactory() : base()
		{
			initialize();
		}

		public QIPublishPostExternalLoginsSQLFactory(SqlConnection connection) : base(connection)
		{
			initialize();
		}

		public QIPublishPostExternalLoginsSQLFactory(string connectionString) : base(connectionString)
		{
			initialize();
		}

		private void initialize()
		{
			initialize("PostExternalLogins");
			// the key columns find an existing link, so a link saved again is not inserted twice
			alwaysUseIdentityColumns = true;
			identityColumnName = "PostIC, PostU, LoginIC, LoginU";
			pagingSupported = false;
		}
	}
}
