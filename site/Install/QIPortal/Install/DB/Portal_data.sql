-- QIPortal initial data, run by Install.InstallDB after Portal_schema*.sql ({DBOwner}, {PortalVersion} filled in).
-- No licence value: AllowedFuncs stays absent, so every portal page answers with the no-licence page.

-- Settings read at start (PortalController.Settings/Configuration) and by the ERP synchronisation
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('PortalVersion', '{PortalVersion}')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('DatabaseOwner', 'dbo.')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('SkinPath', 'Default/Skin.ascx')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('SkinSrc', '~/Layout/Default/Skin.ascx')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('GlobalContainerPath', 'Default/Container.ascx')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('DefaultLanguageICU', '1')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('FormattingCultureName', 'cs-CZ')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('UrlWSIS', 'http://127.0.0.1:8093/?act=soap')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('FENDANIA.Proxy', 'QI.Shop.Import.QIConnection.AppServerService, QI.Shop.Import')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('LoginIS', 'portal')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('ExtAppID', 'QIPORTAL')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('LogDetailLevel', '1')
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('DebugLogsToDB', '0')
-- Mail (MailController, CommSettings Type 0: SMTP): the mail sink of stubs/SmtpSink on this machine
INSERT INTO {DBOwner}[qi_Configuration] ([Name], [Value]) VALUES ('CommSettings', '<CommSettings><Settings Type="0" ServerAddress="127.0.0.1" ServerPort="2525" AdminAddress="admin@localhost" SenderAddress="portal@localhost" SenderName="QIPortal" /></CommSettings>')

-- Number series of the procedures
INSERT INTO {DBOwner}[qi_NumberSeries] ([Name], [Value]) VALUES ('TempID', 0)
INSERT INTO {DBOwner}[qi_NumberSeries] ([Name], [Value]) VALUES ('OrderNumber', 0)
INSERT INTO {DBOwner}[qi_NumberSeries] ([Name], [Value]) VALUES ('ShopOrderNumber', 0)

-- Functions: the main page and the not-found page (Functions.GetFunctionUrl("MainPage"), Global's "PageNotFound"),
-- both shown as their UI text (ProgramType 2: Text)
INSERT INTO {DBOwner}[qi_Functions] ([IC], [U], [FunctionModuleID], [FunctionID], [Name], [ProgramType], [SystemFunction], [FunctionType], [TextID], [ISLoginRequired])
	VALUES (1, 1, -1, 'MainPage', 'Main page', 2, 1, 0, 'Function.MainPage', 0)
INSERT INTO {DBOwner}[qi_Functions] ([IC], [U], [FunctionModuleID], [FunctionID], [Name], [ProgramType], [SystemFunction], [FunctionType], [TextID], [ISLoginRequired])
	VALUES (2, 1, -1, 'PageNotFound', 'Page not found', 2, 1, 0, 'Function.PageNotFound', 0)

-- Layout: the main module in the skin's ContentPane, showing the main page by default
INSERT INTO {DBOwner}[qi_Modules] ([ModuleID], [PaneName], [Order], [TitleTextID], [ModuleType], [FunctionModuleID], [DeniedFunctions], [ContainerPath])
	VALUES ('1_1', 'ContentPane', 1, NULL, 0, NULL, NULL, 'Default/Container.ascx')
INSERT INTO {DBOwner}[qi_ModuleDefinitions] ([ModuleID], [FunctionID], [Order], [Default], [SoleView]) VALUES ('1_1', 'MainPage', 1, 1, NULL)
INSERT INTO {DBOwner}[qi_ModuleDefinitions] ([ModuleID], [FunctionID], [Order], [Default], [SoleView]) VALUES ('1_1', 'PageNotFound', 2, 0, NULL)

-- UI texts the pages show
INSERT INTO {DBOwner}[qi_UITexts] ([IC], [U], [PortalID], [LangID], [Text], [DefaultRedefinition]) VALUES (1, 1, 'Function.MainPage', '1', 'Main page', 1)
INSERT INTO {DBOwner}[qi_UITexts] ([IC], [U], [PortalID], [LangID], [Text], [DefaultRedefinition]) VALUES (2, 1, 'Function.PageNotFound', '1', 'Page not found', 1)
INSERT INTO {DBOwner}[qi_UITexts] ([IC], [U], [PortalID], [LangID], [Text], [DefaultRedefinition]) VALUES (3, 1, 'Text.UnsupportedBrowser', '1', 'This browser is not supported.', 1)
INSERT INTO {DBOwner}[qi_UITexts] ([IC], [U], [PortalID], [LangID], [Text], [DefaultRedefinition]) VALUES (4, 1, 'Text.UnhandledException', '1', 'The request could not be processed.', 1)
