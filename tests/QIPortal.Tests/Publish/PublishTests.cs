using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Publish;
using FENDANIA.Publish.Data;
using QIPortal.Tests.Entities;
using QIPortal.Tests.SqlServer;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using Xunit;

namespace QIPortal.Tests.Publish
{
	/// <summary>
	/// Publishing behind the licence check: the publish factories on the SQL Server stand-in, the
	/// post reader of the post list and detail, the group tree and the access rules.
	/// Groups: root 1 > A 2 > A1 3, root > B 4, root > C 5 (no posts).
	/// </summary>
	[Collection("EntityServices")]
	public class PublishTests : EntityServicesTestBase, IDisposable
	{
		static readonly DateTime Future = DateTime.Now.AddDays(10), Past = DateTime.Now.AddDays(-10);

		readonly IQIPublishPostGroupsController _groups;

		public PublishTests()
		{
			string cs = new StandIn().ConnectionString;
			PortalController.Settings.ConnectionString = cs;
			using (var sql = new SqlHelper(cs))
			{
				foreach (string ddl in Tables)
				{
					string name = ddl.Substring(0, ddl.IndexOf(' '));
					sql.ExecSqlNonQuery($"IF OBJECT_ID(N'[dbo].[{name}]') IS NOT NULL DROP TABLE [dbo].[{name}]");
					sql.ExecSqlNonQuery($"CREATE TABLE [dbo].{ddl}");
				}
				foreach (string insert in Rows) sql.ExecSqlNonQuery(insert);
			}

			Factories.AddFactory(typeof(IQIPublishPost), typeof(QIPublishPostSQLFactory));
			Factories.AddFactory(typeof(IQIPublishPostGroup), typeof(QIPublishPostGroupSQLFactory));
			Factories.AddFactory(typeof(IQITag), typeof(QITagSQLFactory));
			Factories.AddFactory(typeof(IQIPublishPostTags), typeof(QIPublishPostTagsSQLFactory));
			Factories.AddFactory(typeof(IQIPublishPostAttachment), typeof(QIPublishPostAttachmentSQLFactory));
			Factories.AddFactory(typeof(IQIPublishPostAttachmentRelations), typeof(QIPublishPostAttachmentRelationsSQLFactory));
			Factories.AddFactory(typeof(IQIPublishPostOrganization), typeof(QIPublishPostOrganizationSQLFactory));
			Factories.AddFactory(typeof(IQIPublishPostExternalLogins), typeof(QIPublishPostExternalLoginsSQLFactory));

			_groups = new QIPublishPostGroupsController();
			ServiceContainer.ApplicationServiceContainer.RemoveService(typeof(IQIPublishPostGroupsController));
			ServiceContainer.ApplicationServiceContainer.AddService(typeof(IQIPublishPostGroupsController), _groups);
			PortalController.User.ThreadCurrentUser = null;
			if (PortalController.Events == null)
				ServiceContainer.ApplicationServiceContainer.AddService(typeof(TELVINIA.Utils.Events.IAppEventsController), new FENDANIA.Portal.Events.AppEventsController());
		}

		public new void Dispose()
		{
			ServiceContainer.ApplicationServiceContainer.RemoveService(typeof(IQIPublishPostGroupsController));
			PortalController.User.ThreadCurrentUser = null;
			base.Dispose();
		}

		static readonly string[] Tables =
		{
			"qi_Posts ([IC] bigint NOT NULL, [U] int NOT NULL, [LastUpdate] datetime NULL, [Code] nvarchar(50) NULL, [Name] nvarchar(255) NULL, [ShortName] nvarchar(255) NULL, [Author] nvarchar(255) NULL, [Annotation] nvarchar(max) NULL, [PublicationDate] datetime NULL, [PublicationEndDate] datetime NULL, [DisplayInListEndDate] datetime NULL, [Important] bit NULL, [GroupIC] bigint NULL, [GroupU] int NULL, [Hidden] int NULL, [Availability] int NULL, [Description] nvarchar(max) NULL, [DescriptionHTML] nvarchar(max) NULL, CONSTRAINT [PK_qi_Posts] PRIMARY KEY ([IC], [U]))",
			"qi_PostGroups ([IC] bigint NOT NULL, [U] int NOT NULL, [LastUpdate] datetime NULL, [GroupName] nvarchar(255) NULL, [GroupShortName] nvarchar(255) NULL, [GroupShortPath] nvarchar(255) NULL, [GroupDescription] nvarchar(max) NULL, [GroupShortDescription] nvarchar(max) NULL, [ParentIC] bigint NULL, [ParentU] int NULL, [Order] int NULL, [Hidden] bit NULL, [GroupPicture] varbinary(max) NULL, CONSTRAINT [PK_qi_PostGroups] PRIMARY KEY ([IC], [U]))",
			"qi_Tags ([IC] bigint NOT NULL, [U] int NOT NULL, [LastUpdate] datetime NULL, [TagName] nvarchar(255) NULL, [TagDescription] nvarchar(max) NULL, [Hidden] bit NULL, CONSTRAINT [PK_qi_Tags] PRIMARY KEY ([IC], [U]))",
			"qi_PostTags ([PostIC] bigint NOT NULL, [PostU] int NOT NULL, [TagIC] bigint NOT NULL, [TagU] int NOT NULL, [Order] int NULL)",
			"qi_PostAttachments ([InternalID] uniqueidentifier NULL, [IC] bigint NOT NULL, [U] int NOT NULL, [LastUpdate] datetime NULL, [Name] nvarchar(255) NULL, [FileName] nvarchar(255) NULL, [SearchCode] nvarchar(100) NULL, [Type] int NULL, [Data] varbinary(max) NULL, [DataEncoding] nvarchar(50) NULL, [MD5Hash] varchar(50) NULL, [FileSize] int NULL, [IsImported] bit NULL, [ISDataState] int NULL, [LastDataUpdate] datetime NULL, CONSTRAINT [PK_qi_PostAttachments] PRIMARY KEY ([IC], [U]))",
			"qi_PostAttachmentRelations ([PostIC] bigint NOT NULL, [PostU] int NOT NULL, [AttachmentIC] bigint NOT NULL, [AttachmentU] int NOT NULL)",
			"qi_PostOrganizations ([PostIC] bigint NOT NULL, [PostU] int NOT NULL, [OrganizationIC] bigint NOT NULL, [OrganizationU] int NOT NULL)",
			"qi_PostExternalLogins ([PostIC] bigint NOT NULL, [PostU] int NOT NULL, [LoginIC] bigint NOT NULL, [LoginU] int NOT NULL)",
		};

		static string Post(long ic, string name, long groupIC, DateTime published, string extra = null, string extraValues = null) =>
			$"INSERT INTO [dbo].[qi_Posts] ([IC], [U], [Name], [Author], [GroupIC], [GroupU], [PublicationDate]{extra}) VALUES ({ic}, 1, N'{name}', N'{(ic % 2 == 0 ? "Eva" : "Jan")}', {groupIC}, 1, {SqlHelper.MakeSQLValue(published)}{extraValues})";

		static readonly string[] Rows =
		{
			"INSERT INTO [dbo].[qi_PostGroups] ([IC], [U], [GroupName], [ParentIC], [ParentU], [Order]) VALUES (1, 1, N'Root', NULL, NULL, 0), (2, 1, N'News', 1, 1, 1), (3, 1, N'Local News', 2, 1, 1), (4, 1, N'Blog', 1, 1, 2), (5, 1, N'Empty', 1, 1, 3)",
			Post(101, "March fair", 2, new DateTime(2024, 3, 5)),
			Post(102, "Town match", 3, new DateTime(2024, 3, 20)),
			Post(103, "April race", 2, new DateTime(2024, 4, 2)),
			Post(104, "Blog entry", 4, new DateTime(2024, 3, 10)),
			Post(105, "Not yet", 2, Future),
			Post(106, "Ended", 2, new DateTime(2024, 1, 1), ", [PublicationEndDate]", ", " + SqlHelper.MakeSQLValue(Past)),
			Post(107, "Hidden", 2, new DateTime(2024, 1, 2), ", [Hidden]", ", 1"),
			Post(108, "Members", 2, new DateTime(2024, 1, 3), ", [Availability]", ", 2"),
			Post(109, "Out of lists", 2, new DateTime(2024, 1, 4), ", [DisplayInListEndDate]", ", " + SqlHelper.MakeSQLValue(Past)),
			Post(110, "Signed in", 4, new DateTime(2024, 1, 5), ", [Availability]", ", 1"),
			"INSERT INTO [dbo].[qi_Tags] ([IC], [U], [TagName], [Hidden]) VALUES (201, 1, N'news', 0), (202, 1, N'sport', 0), (203, 1, N'internal', 1)",
			"INSERT INTO [dbo].[qi_PostTags] ([PostIC], [PostU], [TagIC], [TagU], [Order]) VALUES (101, 1, 201, 1, 1), (101, 1, 203, 1, 2), (102, 1, 202, 1, 2), (102, 1, 201, 1, 1), (103, 1, 202, 1, 1)",
			"INSERT INTO [dbo].[qi_PostOrganizations] ([PostIC], [PostU], [OrganizationIC], [OrganizationU]) VALUES (108, 1, 900, 1)",
			"INSERT INTO [dbo].[qi_PostExternalLogins] ([PostIC], [PostU], [LoginIC], [LoginU]) VALUES (108, 1, 700, 1)",
			"INSERT INTO [dbo].[qi_PostAttachments] ([InternalID], [IC], [U], [Name], [FileName], [SearchCode], [Type], [Data], [FileSize]) VALUES (NEWID(), 101, 1, N'Fair', N'fair.jpg', N'MainPicture', 1, 0x0102030405, 5), (NEWID(), 301, 1, N'Programme', N'programme.pdf', N'Doc', 2, 0x0A0B0C, 3), (NEWID(), 302, 1, N'Other', N'other.pdf', N'Doc', 2, 0x0D, 1)",
			"INSERT INTO [dbo].[qi_PostAttachmentRelations] ([PostIC], [PostU], [AttachmentIC], [AttachmentU]) VALUES (101, 1, 101, 1), (101, 1, 301, 1), (103, 1, 302, 1)",
		};

		static NameValueCollection Query(params string[] pairs)
		{
			var query = new NameValueCollection();
			for (int i = 0; i < pairs.Length; i += 2) query.Add(pairs[i], pairs[i + 1]);
			return query;
		}

		static string[] List(NameValueCollection query, int pageSize = int.MaxValue, int page = 1)
		{
			var posts = new PublishPosts { UseRequestFilter = true };
			var list = new List<QIPublishPost>();
			posts.ReadPostList(query, list, pageSize, page, "PublicationDate DESC");
			return list.Select(p => p.Name).ToArray();
		}

		static QIUser User(long ic, long organizationIC)
		{
			var user = new QIUser();
			user.IC = ic; user.U = 1; user.OrganizationIC = organizationIC; user.OrganizationU = 1;
			user["LoginType"] = (int)LoginType.Normal;
			return user;
		}

		[Fact]
		public void PostsAreListedByGroupTagAndDateWithPaging()
		{
			var query = Query("PostGroup", "2_1");
			Assert.Equal(3, new PublishPosts { UseRequestFilter = true }.GetRecordCount(query, true));
			Assert.Equal(new[] { "April race", "Town match" }, List(query, 2, 1));
			Assert.Equal(new[] { "March fair" }, List(query, 2, 2));

			Assert.Equal(new[] { "April race", "Town match" }, List(Query("Tag", "sport")));
			Assert.Equal(new[] { "Town match", "Blog entry", "March fair" }, List(Query("date", "2024-03")));
			Assert.Equal(new[] { "Blog entry" }, List(Query("PostGroup", "4_1", "Author", "Eva")));
		}

		[Fact]
		public void APostIsFoundWithItsAttachments()
		{
			IQIPublishPost post = new PublishPosts().ReadPost(101, 1);
			Assert.Equal("March fair", post.Name);

			var attachments = EntityHelper.GetEntities<IQIPublishPostAttachment>(new SqlEntityCondition("PostIC", post.IC, ComparsionOperator.Equals).And("PostU", post.U, ComparsionOperator.Equals), "SearchCode", int.MaxValue);
			Assert.Equal(new[] { "Programme", "Fair" }, attachments.Select(a => a.Name).ToArray());
			Assert.All(attachments, a => Assert.True(post.Equals(a.PostIC, a.PostU)));

			var files = new QIPostFileProvider();
			Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, files.GetFile(101, 1, null, out string type, out string name, out _, out _));
			Assert.Equal("fair.jpg", name);
			Assert.Equal(new byte[] { 13 }, files.GetFile(103, 1, "Doc", out _, out name, out _, out _));
			Assert.Equal("other.pdf", name);
			files.Dispose();

			Assert.Equal(new[] { "news" }, new QITagSQLFactory().GetPostTags(101, 1).Select(t => t.TagName).ToArray());
		}

		[Fact]
		public void ASavedAttachmentKeepsItsContentsUntilTheyChange()
		{
			var factory = new QIPublishPostAttachmentSQLFactory();
			var attachment = new QIPublishPostAttachment { IC = 303, U = 1, Name = "Map", FileName = "map.png", SearchCode = "Map", Type = QIAttachmentTypes.Image, Data = new byte[] { 7, 8, 9 } };
			factory.SaveEntity(attachment);
			new QIPublishPostAttachmentRelationsSQLFactory().SaveEntity(new QIPublishPostAttachmentRelations { PostIC = 103, PostU = 1, AttachmentIC = 303, AttachmentU = 1 });

			QIPublishPostAttachment saved = factory.GetEntities(new SqlEntityCondition("SearchCode", "Map", ComparsionOperator.Equals), null, 2).Single();
			Assert.Equal(new byte[] { 7, 8, 9 }, saved.Data);
			Assert.Equal(3, saved.FileSize);
			Assert.Equal(103, saved.PostIC);
			Assert.False(string.IsNullOrEmpty(saved.MD5Hash));

			saved.Name = "City map";
			factory.SaveEntity(saved);
			saved = factory.GetEntities(new SqlEntityCondition("SearchCode", "Map", ComparsionOperator.Equals), null, 2).Single();
			Assert.Equal("City map", saved.Name);
			Assert.Equal(new byte[] { 7, 8, 9 }, saved.Data);
		}

		[Fact]
		public void TheGroupTreeHoldsTheGroupsWithPostsAndLinksThem()
		{
			IQIPublishPostGroup root = _groups.GetRoot();
			Assert.Equal("Root", root.GroupName);
			Assert.Equal(new[] { "News", "Blog" }, _groups.GetChildGroups(root, false, 0).Select(g => g.GroupName).ToArray());
			Assert.Equal(new[] { "Blog", "Local News", "News" }, _groups.GetChildGroups(root, true, -1).Select(g => g.GroupName).OrderBy(n => n).ToArray());
			Assert.Null(_groups.GetGroup(5, 1));
			Assert.Equal(new[] { "Root", "News", "Local News" }, _groups.GetFullGroupsPath(3, 1).Select(g => g.GroupName).ToArray());

			IQIPublishPostGroup local = _groups.GetGroup(3, 1);
			Assert.Equal(2, ((QIPublishPostGroup)local).Level);
			Assert.Equal("/Root/News/Local-News-_pg3_1.aspx", PublishController.PostGroups.CreateGroupLink(local, true));
		}

		[Fact]
		public void ListsKeepThePublishedVisiblePostsTheUserMayRead()
		{
			Assert.Equal(new[] { "April race", "Town match", "Blog entry", "March fair" }, List(Query()));
			var reader = new PublishPosts();
			Assert.Equal("Hidden", reader.ReadPost(107, 1)?.Name);
			Assert.Equal("Out of lists", reader.ReadPost(109, 1)?.Name);
			Assert.Null(reader.ReadPost(105, 1));
			Assert.Null(reader.ReadPost(106, 1));
			Assert.Null(reader.ReadPost(108, 1));

			PortalController.User.ThreadCurrentUser = User(1, 900);
			Assert.Equal(new[] { "April race", "Town match", "Blog entry", "March fair", "Signed in", "Members" }, List(Query()));
			PortalController.User.ThreadCurrentUser = User(1, 1);
			Assert.Equal(new[] { "April race", "Town match", "Blog entry", "March fair", "Signed in" }, List(Query()));
			Assert.Null(reader.ReadPost(108, 1));
		}

		[Fact]
		public void APostIsAccessibleByItsAvailability()
		{
			var security = new PublishSecurity();
			IQIPublishPost members = new QIPublishPost { IC = 108, U = 1, Availability = 2 };
			IQIPublishPost signedIn = new QIPublishPost { IC = 110, U = 1, Availability = 1 };
			var anonymous = new QIUser(); anonymous["LoginType"] = (int)LoginType.Anonymous;

			Assert.True(security.IsPostAccessible(new QIPublishPost { IC = 101, U = 1 }, anonymous));
			Assert.False(security.IsPostAccessible(signedIn, anonymous));
			Assert.True(security.IsPostAccessible(signedIn, User(1, 1)));
			Assert.True(security.IsPostAccessible(members, User(1, 900)));
			Assert.True(security.IsPostAccessible(members, User(700, 1)));
			Assert.False(security.IsPostAccessible(members, User(1, 1)));
			Assert.False(security.IsPostAccessible(null, User(1, 900)));
		}
	}
}
