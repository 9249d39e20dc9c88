-- Help desk (FENDANIA.HelpDesk): the tables of the ticket, description, attachment and lookup factories, run by
-- Install.InstallDB after Portal_schema.sql (every Portal_schema*.sql runs). Tickets, descriptions and attachments made
-- on the portal carry temporary IC/U keys until the ERP gives theirs; the relation tables have no key of their own.

-- HelpDeskTickets (QIHelpDeskTicketSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskTickets] (
	[InternalID] uniqueidentifier NULL,
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[LastISUpdate] datetime NULL,
	[DeviceIC] bigint NULL,
	[DeviceU] int NULL,
	[DeviceName] nvarchar(255) {DBCollate} NULL,
	[SerialNumber] nvarchar(255) {DBCollate} NULL,
	[ReferenceNumber] nvarchar(255) {DBCollate} NULL,
	[BatchNumber] nvarchar(255) {DBCollate} NULL,
	[ProductIC] bigint NULL,
	[ProductU] int NULL,
	[ProductName] nvarchar(255) {DBCollate} NULL,
	[ProductVersionIC] bigint NULL,
	[ProductVersionU] int NULL,
	[Version] nvarchar(255) {DBCollate} NULL,
	[TopicIC] bigint NULL,
	[TopicU] int NULL,
	[TopicName] nvarchar(255) {DBCollate} NULL,
	[ImportanceIC] bigint NULL,
	[ImportanceU] int NULL,
	[ImportanceName] nvarchar(255) {DBCollate} NULL,
	[ContractIC] bigint NULL,
	[ContractU] int NULL,
	[ContractNumber] nvarchar(255) {DBCollate} NULL,
	[DeviceVersionIC] bigint NULL,
	[DeviceVersionU] int NULL,
	[DeviceVersion] nvarchar(255) {DBCollate} NULL,
	[LoginIC] bigint NULL,
	[LoginU] int NULL,
	[UserName] nvarchar(255) {DBCollate} NULL,
	[OrganizationIC] bigint NULL,
	[OrganizationU] int NULL,
	[CustomerName] nvarchar(255) {DBCollate} NULL,
	[CustomerStreet] nvarchar(255) {DBCollate} NULL,
	[CustomerCity] nvarchar(255) {DBCollate} NULL,
	[CustomerZIPCode] nvarchar(255) {DBCollate} NULL,
	[CustomerCountry] nvarchar(255) {DBCollate} NULL,
	[CustomerRegNumber] nvarchar(255) {DBCollate} NULL,
	[CustomerVATNumber] nvarchar(255) {DBCollate} NULL,
	[RecipientIC] bigint NULL,
	[RecipientU] int NULL,
	[RecipientName] nvarchar(255) {DBCollate} NULL,
	[RecipientStreet] nvarchar(255) {DBCollate} NULL,
	[RecipientCity] nvarchar(255) {DBCollate} NULL,
	[RecipientZIPCode] nvarchar(255) {DBCollate} NULL,
	[RecipientCountry] nvarchar(255) {DBCollate} NULL,
	[IsPublic] bit NULL,
	[Subject] nvarchar(255) {DBCollate} NULL,
	[TicketType] int NULL,
	[CustomTicketNumber] nvarchar(255) {DBCollate} NULL,
	[RequiredSolutionDate] datetime NULL,
	[ContactName] nvarchar(255) {DBCollate} NULL,
	[ContactEmail] nvarchar(255) {DBCollate} NULL,
	[ContactPhone] nvarchar(255) {DBCollate} NULL,
	[OtherContactEmailsTo] nvarchar(max) {DBCollate} NULL,
	[OtherContactEmailsCC] nvarchar(max) {DBCollate} NULL,
	[TicketNumber] nvarchar(255) {DBCollate} NULL,
	[RegistrationDate] datetime NULL,
	[CreateDate] datetime NULL,
	[ConfirmedSolutionDate] datetime NULL,
	[ReactionDate] datetime NULL,
	[SolutionRating] int NULL,
	[LastChangeDate] datetime NULL,
	[LastChangeUserName] nvarchar(255) {DBCollate} NULL,
	[TicketStatus] int NULL,
	[Keywords] nvarchar(max) {DBCollate} NULL,
	[ConfirmationDate] datetime NULL,
	[XMLTicketData] nvarchar(max) {DBCollate} NULL,
	[ProcessStatus] int NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncLastCallDate] datetime NULL,
	[SyncRetryCount] int NULL,
	CONSTRAINT [PK_qi_HelpDeskTickets] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskTicketDescs (QIHelpDeskTicketDescSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskTicketDescs] (
	[InternalID] uniqueidentifier NULL,
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[TicketIC] bigint NULL,
	[TicketU] int NULL,
	[LoginIC] bigint NULL,
	[LoginU] int NULL,
	[UserName] nvarchar(255) {DBCollate} NULL,
	[Date] datetime NULL,
	[Direction] int NULL,
	[IsFirst] bit NULL,
	[Description] nvarchar(max) {DBCollate} NULL,
	[DescriptionHTML] nvarchar(max) {DBCollate} NULL,
	[XMLTicketDescData] nvarchar(max) {DBCollate} NULL,
	[ProcessStatus] int NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncLastCallDate] datetime NULL,
	[SyncRetryCount] int NULL,
	[IsSystemCreated] bit NULL,
	CONSTRAINT [PK_qi_HelpDeskTicketDescs] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskAttachments (QIHelpDeskAttachmentSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskAttachments] (
	[InternalID] uniqueidentifier NULL,
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[TicketDescIC] bigint NULL,
	[TicketDescU] int NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[FileName] nvarchar(255) {DBCollate} NULL,
	[Type] int NULL,
	[Data] varbinary(max) NULL,
	[MD5Hash] varchar(50) NULL,
	[FileSize] int NULL,
	[ProcessStatus] int NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncLastCallDate] datetime NULL,
	[SyncRetryCount] int NULL,
	[SyncBytesSent] int NULL,
	[IsImported] bit NULL,
	[ISDataState] int NULL,
	[LastDataUpdate] datetime NULL,
	[NoData] bit NULL,
	[FromPortal] bit NULL,
	CONSTRAINT [PK_qi_HelpDeskAttachments] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskAttachmentRelations (QIHelpDeskAttachmentRelationsSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskAttachmentRelations] (
	[TicketDescIC] bigint NOT NULL,
	[TicketDescU] int NOT NULL,
	[AttachmentIC] bigint NOT NULL,
	[AttachmentU] int NOT NULL
)
GO
-- HelpDeskTicketProductParams (QIHelpDeskTicketProductParamSQLFactory; the parameter's name and type and the value's
-- name come from qi_ProductParams and qi_ProductParamValues, which the factory joins)
CREATE TABLE {DBOwner}[qi_HelpDeskTicketProductParams] (
	[TicketIC] bigint NOT NULL,
	[TicketU] int NOT NULL,
	[ProductParamIC] bigint NOT NULL,
	[ProductParamU] int NOT NULL,
	[ValueIC] bigint NULL,
	[ValueU] int NULL,
	[Value] nvarchar(max) {DBCollate} NULL
)
GO
-- HelpDeskContracts (QIHelpDeskContractSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskContracts] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[OrganizationIC] bigint NULL,
	[OrganizationU] int NULL,
	[RecipientIC] bigint NULL,
	[RecipientU] int NULL,
	[ContractNumber] nvarchar(255) {DBCollate} NULL,
	[ContractSubject] nvarchar(255) {DBCollate} NULL,
	[ContractSignatureDate] datetime NULL,
	[ForeignContractNumber] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_HelpDeskContracts] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskDevices (QIHelpDeskDeviceSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskDevices] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[OrganizationIC] bigint NULL,
	[OrganizationU] int NULL,
	[RecipientIC] bigint NULL,
	[RecipientU] int NULL,
	[ProductIC] bigint NULL,
	[ProductU] int NULL,
	[DeviceName] nvarchar(255) {DBCollate} NULL,
	[SerialNumber] nvarchar(255) {DBCollate} NULL,
	[ReferenceNumber] nvarchar(255) {DBCollate} NULL,
	[BatchNumber] nvarchar(255) {DBCollate} NULL,
	[ProductRepresentativeIC] bigint NULL,
	[ProductRepresentativeU] int NULL,
	CONSTRAINT [PK_qi_HelpDeskDevices] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskDeviceVersions (QIHelpDeskDeviceVersionSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskDeviceVersions] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[Version] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_HelpDeskDeviceVersions] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskDeviceVersionRelations (QIHelpDeskDeviceVersionRelationsSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskDeviceVersionRelations] (
	[DeviceIC] bigint NOT NULL,
	[DeviceU] int NOT NULL,
	[DeviceVersionIC] bigint NOT NULL,
	[DeviceVersionU] int NOT NULL
)
GO
-- HelpDeskProducts (QIHelpDeskProductSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskProducts] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[ProductName] nvarchar(255) {DBCollate} NULL,
	[ProductType] int NULL,
	CONSTRAINT [PK_qi_HelpDeskProducts] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskProductVersions (QIHelpDeskProductVersionSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskProductVersions] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[ProductIC] bigint NULL,
	[ProductU] int NULL,
	[Version] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_HelpDeskProductVersions] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskImportances (QIHelpDeskImportanceSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskImportances] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[ImportanceName] nvarchar(255) {DBCollate} NULL,
	[TicketType] int NULL,
	[Order] int NULL,
	CONSTRAINT [PK_qi_HelpDeskImportances] PRIMARY KEY ([IC], [U])
)
GO
-- HelpDeskTopics (QIHelpDeskTopicSQLFactory)
CREATE TABLE {DBOwner}[qi_HelpDeskTopics] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[TopicName] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_HelpDeskTopics] PRIMARY KEY ([IC], [U])
)
GO
-- ProductParams (QIProductParamSQLFactory)
CREATE TABLE {DBOwner}[qi_ProductParams] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[DataType] int NULL,
	CONSTRAINT [PK_qi_ProductParams] PRIMARY KEY ([IC], [U])
)
GO
-- ProductParamValues (QIProductParamValueSQLFactory)
CREATE TABLE {DBOwner}[qi_ProductParamValues] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[LastUpdate] datetime NULL,
	[ProductParamIC] bigint NULL,
	[ProductParamU] int NULL,
	[ValueName] nvarchar(255) {DBCollate} NULL,
	CONSTRAINT [PK_qi_ProductParamValues] PRIMARY KEY ([IC], [U])
)
GO
