-- Publishing (FENDANIA.Publish): the tables of the post, group, tag and attachment factories, run by Install.InstallDB
-- after Portal_schema.sql (every Portal_schema*.sql runs). Root groups have NULL ParentIC/ParentU.

-- Posts (QIPublishPostSQLFactory)
CREATE TABLE {DBOwner}[qi_Posts] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[Code] nvarchar(50) {DBCollate} NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[ShortName] nvarchar(255) {DBCollate} NULL,
	[Author] nvarchar(255) {DBCollate} NULL,
	[Annotation] nvarchar(max) {DBCollate} NULL,
	[PublicationDate] datetime NULL,
	[PublicationEndDate] datetime NULL,
	[DisplayInListEndDate] datetime NULL,
	[Important] bit NULL,
	[GroupIC] bigint NULL,
	[GroupU] int NULL,
	[Hidden] int NULL,
	[Availability] int NULL,
	[Description] nvarchar(max) {DBCollate} NULL,
	[DescriptionHTML] nvarchar(max) {DBCollate} NULL,
	CONSTRAINT [PK_qi_Posts] PRIMARY KEY ([IC], [U])
)
GO
-- Post groups (QIPublishPostGroupSQLFactory, the group tree of QIPublishPostGroupsController)
CREATE TABLE {DBOwner}[qi_PostGroups] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[GroupName] nvarchar(255) {DBCollate} NULL,
	[GroupShortName] nvarchar(255) {DBCollate} NULL,
	[GroupShortPath] nvarchar(255) {DBCollate} NULL,
	[GroupDescription] nvarchar(max) {DBCollate} NULL,
	[GroupShortDescription] nvarchar(max) {DBCollate} NULL,
	[ParentIC] bigint NULL,
	[ParentU] int NULL,
	[Order] int NULL,
	[Hidden] bit NULL,
	[GroupPicture] varbinary(max) NULL,
	CONSTRAINT [PK_qi_PostGroups] PRIMARY KEY ([IC], [U])
)
GO
-- Tags (QITagSQLFactory) and the tags of posts (QIPublishPostTagsSQLFactory)
CREATE TABLE {DBOwner}[qi_Tags] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[TagName] nvarchar(255) {DBCollate} NULL,
	[TagDescription] nvarchar(max) {DBCollate} NULL,
	[Hidden] bit NULL,
	CONSTRAINT [PK_qi_Tags] PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_PostTags] (
	[PostIC] bigint NOT NULL,
	[PostU] int NOT NULL,
	[TagIC] bigint NOT NULL,
	[TagU] int NOT NULL,
	[Order] int NULL
)
GO
-- Attachments (QIPublishPostAttachmentSQLFactory, QIPostFileProvider) and their posts
CREATE TABLE {DBOwner}[qi_PostAttachments] (
	[InternalID] uniqueidentifier NULL,
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[FileName] nvarchar(255) {DBCollate} NULL,
	[SearchCode] nvarchar(100) {DBCollate} NULL,
	[Type] int NULL,
	[Data] varbinary(max) NULL,
	[DataEncoding] nvarchar(50) {DBCollate} NULL,
	[MD5Hash] varchar(50) {DBCollate} NULL,
	[FileSize] int NULL,
	[IsImported] bit NULL,
	[ISDataState] int NULL,
	[LastDataUpdate] datetime NULL,
	CONSTRAINT [PK_qi_PostAttachments] PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_PostAttachmentRelations] (
	[PostIC] bigint NOT NULL,
	[PostU] int NOT NULL,
	[AttachmentIC] bigint NOT NULL,
	[AttachmentU] int NOT NULL
)
GO
-- Who may read a post of availability 2 (QIPublishPostSQLFactory.SetAvailabilityCondition)
CREATE TABLE {DBOwner}[qi_PostOrganizations] (
	[PostIC] bigint NOT NULL,
	[PostU] int NOT NULL,
	[OrganizationIC] bigint NOT NULL,
	[OrganizationU] int NOT NULL
)
GO
CREATE TABLE {DBOwner}[qi_PostExternalLogins] (
	[PostIC] bigint NOT NULL,
	[PostU] int NOT NULL,
	[LoginIC] bigint NOT NULL,
	[LoginU] int NOT NULL
)
GO
