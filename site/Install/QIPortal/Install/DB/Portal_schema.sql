-- QIPortal database schema, run by FENDANIA.Portal.Installer.Install.InstallDB ({DBOwner}, {DBCollate} filled in).
-- Tables and columns are those the code reads and writes by explicit SQL; the entity tables of the portal start
-- (qi_Functions, qi_UITexts, qi_Log) take their columns from the entity property lists. Entity keys are IC bigint + U int.
-- Statements are separated by GO lines (LF line ends: the installer removes only "GO" + CRLF, the SQL Server stand-in
-- splits the batch at GO).

-- Settings (QIConfigurationManager, PortalService.createSqlStatement)
CREATE TABLE {DBOwner}[qi_Configuration] (
	[Name] nvarchar(255) {DBCollate} NOT NULL PRIMARY KEY,
	[Value] nvarchar(max) {DBCollate} NULL
)
GO
-- Page layout (WebPage.readModules, PortalService.setLayout)
CREATE TABLE {DBOwner}[qi_Modules] (
	[ModuleID] nvarchar(50) {DBCollate} NOT NULL PRIMARY KEY,
	[PaneName] nvarchar(100) {DBCollate} NOT NULL,
	[Order] int NOT NULL,
	[TitleTextID] nvarchar(255) {DBCollate} NULL,
	[ModuleType] int NOT NULL,
	[FunctionModuleID] nvarchar(50) {DBCollate} NULL,
	[DeniedFunctions] nvarchar(max) {DBCollate} NULL,
	[ContainerPath] nvarchar(255) {DBCollate} NULL
)
GO
CREATE TABLE {DBOwner}[qi_ModuleDefinitions] (
	[ModuleID] nvarchar(50) {DBCollate} NOT NULL,
	[FunctionID] nvarchar(100) {DBCollate} NOT NULL,
	[Order] int NULL,
	[Default] bit NOT NULL DEFAULT 0,
	[SoleView] bit NULL,
	PRIMARY KEY ([ModuleID], [FunctionID])
)
GO
-- Functions (entity IQIFunction)
CREATE TABLE {DBOwner}[qi_Functions] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[FunctionModuleID] int NULL,
	[FunctionID] nvarchar(100) {DBCollate} NOT NULL,
	[Name] nvarchar(255) {DBCollate} NULL,
	[ShortName] nvarchar(100) {DBCollate} NULL,
	[Description] nvarchar(max) {DBCollate} NULL,
	[ShortDescription] nvarchar(1000) {DBCollate} NULL,
	[ProgramType] int NOT NULL DEFAULT 0,
	[SystemFunction] bit NOT NULL DEFAULT 0,
	[FunctionType] int NOT NULL DEFAULT 0,
	[TextID] nvarchar(255) {DBCollate} NULL,
	[Keywords] nvarchar(1000) {DBCollate} NULL,
	[ISLoginRequired] bit NOT NULL DEFAULT 0,
	[FormIC] bigint NULL,
	[FormU] int NULL,
	PRIMARY KEY ([IC], [U])
)
GO
-- UI texts (entity QIUIText; FuncEventOperations join on PortalID, FilterController reads DataType)
CREATE TABLE {DBOwner}[qi_UITexts] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[PortalID] nvarchar(255) {DBCollate} NOT NULL,
	[LangID] nvarchar(10) {DBCollate} NULL,
	[Text] nvarchar(max) {DBCollate} NULL,
	[ShortText] nvarchar(1000) {DBCollate} NULL,
	[LongText] nvarchar(max) {DBCollate} NULL,
	[LongTextHTML] nvarchar(max) {DBCollate} NULL,
	[EnumValues] nvarchar(max) {DBCollate} NULL,
	[EnumTexts] nvarchar(max) {DBCollate} NULL,
	[DataType] int NULL,
	[Required] bit NULL,
	[FieldAccessLevel] int NULL,
	[RedefinitionID] nvarchar(100) {DBCollate} NULL,
	[DefaultRedefinition] bit NULL,
	PRIMARY KEY ([IC], [U])
)
GO
CREATE INDEX [IX_qi_UITexts_PortalID] ON {DBOwner}[qi_UITexts] ([PortalID])
GO
-- Log (entity QILogItem, Maintenance.PurgeTables, DeleteLogs)
CREATE TABLE {DBOwner}[qi_Log] (
	[InternalID] uniqueidentifier NOT NULL PRIMARY KEY,
	[Date] datetime NOT NULL,
	[LogType] int NOT NULL,
	[FunctionName] nvarchar(255) {DBCollate} NULL,
	[CorrelationID] nvarchar(255) {DBCollate} NULL,
	[MessageText] nvarchar(max) {DBCollate} NULL,
	[StackTrace] nvarchar(max) {DBCollate} NULL,
	[Login] nvarchar(255) {DBCollate} NULL,
	[SessionID] nvarchar(100) {DBCollate} NULL,
	[CustomData] nvarchar(max) {DBCollate} NULL,
	[ProcessStatus] int NULL,
	[SentDate] datetime NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncLastCallDate] datetime NULL,
	[SyncRetryCount] int NULL
)
GO
-- Per-user values (PortalPersistence, Handlers.UserSettings)
CREATE TABLE {DBOwner}[qi_UserSettings] (
	[Name] nvarchar(255) {DBCollate} NOT NULL,
	[ID] nvarchar(255) {DBCollate} NULL,
	[UserID] nvarchar(255) {DBCollate} NULL,
	[Value] nvarchar(max) {DBCollate} NULL,
	[CreateDate] datetime NULL,
	[ExpirationDate] datetime NULL
)
GO
CREATE INDEX [IX_qi_UserSettings] ON {DBOwner}[qi_UserSettings] ([Name], [UserID])
GO
-- Requests to the ERP queued by PortalService (GetSyncQueue, ResendData, DeleteLogs)
CREATE TABLE {DBOwner}[qi_SyncQueue] (
	[Order] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[Date] datetime NOT NULL,
	[WSName] nvarchar(255) {DBCollate} NULL,
	[Method] int NULL,
	[Priority] tinyint NULL,
	[Request] ntext {DBCollate} NULL,
	[ProcessStatus] int NULL,
	[SyncStartDate] datetime NULL,
	[SyncEndDate] datetime NULL,
	[SyncLastCallDate] datetime NULL,
	[SyncRetryCount] int NULL,
	[ErrorMessage] nvarchar(max) {DBCollate} NULL
)
GO
-- Search terms for autocomplete (Autocomplete)
CREATE TABLE {DBOwner}[qi_SearchedTerms] (
	[Term] nvarchar(255) {DBCollate} NOT NULL,
	[Stem] nvarchar(255) {DBCollate} NULL,
	[SearchCount] int NOT NULL DEFAULT 0,
	[FunctionModuleID] int NOT NULL,
	[LastSearchDate] datetime NULL,
	PRIMARY KEY ([Term], [FunctionModuleID])
)
GO
-- Mails and operations per function event (FunctionEventOperation, PortalService)
CREATE TABLE {DBOwner}[qi_FuncEventOperations] (
	[FunctionID] nvarchar(100) {DBCollate} NOT NULL,
	[EventID] nvarchar(100) {DBCollate} NOT NULL,
	[OperationType] int NOT NULL,
	[AddressType] int NOT NULL,
	[Address] nvarchar(1000) {DBCollate} NULL,
	[TextID] nvarchar(255) {DBCollate} NULL,
	[Parameters] nvarchar(max) {DBCollate} NULL
)
GO
-- Images of formatted texts (QIFormattedTextImageSQLFactory, QIUITextSQLFactory)
CREATE TABLE {DBOwner}[qi_FormattedTextImages] (
	[ObjectIC] bigint NOT NULL,
	[ObjectU] int NOT NULL,
	[ObjectName] nvarchar(100) {DBCollate} NOT NULL,
	[AttributeName] nvarchar(100) {DBCollate} NOT NULL,
	[FileName] nvarchar(255) {DBCollate} NOT NULL,
	[Image] varbinary(max) NULL,
	PRIMARY KEY ([ObjectIC], [ObjectU], [ObjectName], [AttributeName], [FileName])
)
GO
-- Attribute settings for full text, sorting and filters (FilterController, PortalService, Controller)
CREATE TABLE {DBOwner}[qi_Attributes] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[PortalID] nvarchar(255) {DBCollate} NULL,
	[EnableFullText] bit NOT NULL DEFAULT 0,
	[EnableSorting] bit NOT NULL DEFAULT 0,
	[SortOrder] int NULL,
	[SortAscRedefinitionID] nvarchar(100) {DBCollate} NULL,
	[SortDescRedefinitionID] nvarchar(100) {DBCollate} NULL,
	[EnableFiltering] bit NOT NULL DEFAULT 0,
	[FilterOrder] int NULL,
	[FilterIsGlobal] bit NOT NULL DEFAULT 0,
	[ValuesSelectionType] int NULL,
	[ValuesDisplayType] int NULL,
	[FilterRedefinitionID] nvarchar(100) {DBCollate} NULL,
	PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_GroupsAttributes] (
	[AttributeIC] bigint NOT NULL,
	[AttributeU] int NOT NULL,
	[GoodsGroupIC] bigint NOT NULL,
	[GoodsGroupU] int NOT NULL,
	[FilterOrder] int NULL,
	PRIMARY KEY ([AttributeIC], [AttributeU], [GoodsGroupIC], [GoodsGroupU])
)
GO
CREATE TABLE {DBOwner}[qi_AttrValueRedefinitions] (
	[PortalID] nvarchar(255) {DBCollate} NOT NULL,
	[RedefinitionID] nvarchar(100) {DBCollate} NOT NULL,
	[LimitValue] nvarchar(255) {DBCollate} NULL,
	[RedefinitionValue] nvarchar(255) {DBCollate} NULL,
	[RedefinitionImageFile] nvarchar(255) {DBCollate} NULL
)
GO
-- Goods parameters in filters (FilterController)
CREATE TABLE {DBOwner}[qi_Params] (
	[IC] bigint NOT NULL,
	[U] int NOT NULL,
	[ParamCode] nvarchar(100) {DBCollate} NULL,
	[ParamName] nvarchar(255) {DBCollate} NULL,
	[ParamType] int NULL,
	[EnableFiltering] bit NOT NULL DEFAULT 0,
	[ValuesSelectionType] int NULL,
	[ValuesDisplayType] int NULL,
	PRIMARY KEY ([IC], [U])
)
GO
CREATE TABLE {DBOwner}[qi_ParamValueRedefinitions] (
	[ParamIC] bigint NOT NULL,
	[ParamU] int NOT NULL,
	[TextID] nvarchar(255) {DBCollate} NULL,
	[LimitValue] nvarchar(255) {DBCollate} NULL,
	[RedefinitionValue] nvarchar(255) {DBCollate} NULL
)
GO
-- GP webpay payments (GPWebPaySupp through SqlTool)
CREATE TABLE {DBOwner}[gpwebpay_SupportLib] (
	[id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	[merOrderNum] nvarchar(50) {DBCollate} NULL,
	[amount] decimal(18,2) NULL,
	[currency] nvarchar(10) {DBCollate} NULL,
	[depositFlag] int NULL,
	[description] nvarchar(255) {DBCollate} NULL,
	[orderDate] datetime NULL,
	[orderNumber] nvarchar(50) {DBCollate} NULL,
	[replyDate] datetime NULL,
	[prCode] int NULL,
	[srCode] int NULL,
	[resultText] nvarchar(255) {DBCollate} NULL
)
GO
-- Number series of qi_CreateTempID, qi_CreateOrderNumber and qi_CreateShopOrderNumber
CREATE TABLE {DBOwner}[qi_NumberSeries] (
	[Name] nvarchar(50) {DBCollate} NOT NULL PRIMARY KEY,
	[Value] bigint NOT NULL
)
GO
-- Temporary IC of an entity not yet in the ERP (PortalController.Entity.CreateTempICU): bigint
CREATE PROCEDURE {DBOwner}[qi_CreateTempID]
AS
	UPDATE {DBOwner}[qi_NumberSeries] SET [Value] = [Value] + 1 WHERE [Name] = 'TempID'
	SELECT CAST([Value] AS bigint) FROM {DBOwner}[qi_NumberSeries] WHERE [Name] = 'TempID'
GO
-- Payment number (ShopController.CreatePaymentNumber): int
CREATE PROCEDURE {DBOwner}[qi_CreateOrderNumber]
AS
	UPDATE {DBOwner}[qi_NumberSeries] SET [Value] = [Value] + 1 WHERE [Name] = 'OrderNumber'
	SELECT CAST([Value] AS int) FROM {DBOwner}[qi_NumberSeries] WHERE [Name] = 'OrderNumber'
GO
-- Shop order number (ShopController.CreateShopOrderNumber): int
CREATE PROCEDURE {DBOwner}[qi_CreateShopOrderNumber]
AS
	UPDATE {DBOwner}[qi_NumberSeries] SET [Value] = [Value] + 1 WHERE [Name] = 'ShopOrderNumber'
	SELECT CAST([Value] AS int) FROM {DBOwner}[qi_NumberSeries] WHERE [Name] = 'ShopOrderNumber'
GO
