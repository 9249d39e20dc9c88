-- Users and their rights (PortalController.Security, Registrations): the tables of QIUserSQLFactory ("Logins"),
-- QIAccessRightsSQLFactory ("AccessRights") and QIExternalLoginRelationsSQLFactory ("ExternalLoginRelations"), with the
-- columns of their entities' property lists; run by Install.InstallDB after Portal_schema.sql.

-- Logins (QIUser: User's properties without the person's names, and the QI login's)
CREATE TABLE {DBOwner}[qi_Logins] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[InternalID] uniqueidentifier NULL,
	[Login] nvarchar(100) {DBCollate} NOT NULL,
	[Password] nvarchar(255) {DBCollate} NULL,
	[Active] int NULL,
	[LoginType] int NULL,
	[UserName] nvarchar(255) {DBCollate} NULL,
	[Salt] nvarchar(100) {DBCollate} NULL,
	[PersonIC] bigint NULL,
	[PersonU] int NULL,
	[OrganizationIC] bigint NULL,
	[OrganizationU] int NULL,
	[NextOrganizationIC] bigint NULL,
	[NextOrganizationU] int NULL,
	[OrganizationAccess] int NULL,
	[Email] nvarchar(255) {DBCollate} NULL,
	[Phone] nvarchar(50) {DBCollate} NULL,
	[MobilePhone] nvarchar(50) {DBCollate} NULL,
	[RegistrationDate] datetime NULL,
	[ControlQuestion] nvarchar(255) {DBCollate} NULL,
	[Answer] nvarchar(255) {DBCollate} NULL,
	[XMLRegistrationData] nvarchar(max) {DBCollate} NULL,
	[ProcessStatus] int NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncLastCallDate] datetime NULL,
	[CustomData] nvarchar(max) {DBCollate} NULL,
	PRIMARY KEY ([IC], [U])
)
GO
CREATE INDEX [IX_qi_Logins_Login] ON {DBOwner}[qi_Logins] ([Login])
GO
-- Rights of a login to a function (AccessTypes flags)
CREATE TABLE {DBOwner}[qi_AccessRights] (
	[InternalID] uniqueidentifier NULL,
	[LoginIC] bigint NOT NULL,
	[LoginU] int NOT NULL,
	[FunctionName] nvarchar(100) {DBCollate} NOT NULL,
	[AccessRights] int NOT NULL DEFAULT 0,
	PRIMARY KEY ([LoginIC], [LoginU], [FunctionName])
)
GO
-- Parent logins whose rights a login inherits
CREATE TABLE {DBOwner}[qi_ExternalLoginRelations] (
	[InternalID] uniqueidentifier NULL,
	[LoginIC] bigint NOT NULL,
	[LoginU] int NOT NULL,
	[ParentLoginIC] bigint NOT NULL,
	[ParentLoginU] int NOT NULL,
	PRIMARY KEY ([LoginIC], [LoginU], [ParentLoginIC], [ParentLoginU])
)
GO
