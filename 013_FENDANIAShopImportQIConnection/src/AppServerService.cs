namespace FENDANIA.Shop.Import.QIConnection {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9037.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AppServer.Binding", Namespace="urn:TELVINIA.AppServer")]
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback LoginOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamGroups_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamGroupRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamGroupRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Params_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamValues_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamParamGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamParamGroups_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsParamValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsParamValues_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationDiscountsOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationDiscounts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Posts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostOrganizationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostOrganizations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostExternalLoginsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostExternalLogins_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostGroups_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback TagsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Tags_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostTagsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostTags_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostAttachmentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostAttachments_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostAttachmentRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostAttachmentRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostPicturesOperationCompleted;
        
        private System.Threading.SendOrPostCallback PostPictures_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseOrdersStatusOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseOrdersStatus_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback LogoutOperationCompleted;
        
        private System.Threading.SendOrPostCallback RetiringDateOperationCompleted;
        
        private System.Threading.SendOrPostCallback RetiringDate_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExchangeRatesOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExchangeRates_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendUBLOrderOperationCompleted;
        
        private System.Threading.SendOrPostCallback SendUBLOrder_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback RegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback Registration_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PersonsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Persons_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ShipmentMethodsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ShipmentMethods_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback PaymentMethodsOperationCompleted;
        
        private System.Threading.SendOrPostCallback PaymentMethods_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback QIWSTestOperationCompleted;
        
        private System.Threading.SendOrPostCallback QIWSTest_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsSaleabilitiesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsSaleabilities_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAttachmentRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAttachmentRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback DistingAttrValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback DistingAttrValues_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback DistingAttrValueRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback DistingAttrValueRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsDistingAttrGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsDistingAttrGroups_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsDistingAttrValuesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsDistingAttrValues_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsGroupRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsGroupRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback KeywordsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Keywords_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsKeywordsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsKeywords_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsGroupKeywordsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsGroupKeywords_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskImportancesOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskImportances_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskProductsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskProducts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskTopicsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskTopics_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskContracts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskProductVersionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskProductVersions_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskDevicesOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskDevices_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskAttachmentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskAttachments_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskTicketsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskTickets_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskTicketDescsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskTicketDescs_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateTicketOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateTicket_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateTicketDescOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateTicketDesc_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateAttachmentOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateAttachment_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadAttachmentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadAttachments_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AppRegistrationOperationCompleted;
        
        private System.Threading.SendOrPostCallback AppRegistration_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamValueRedefinitionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ParamValueRedefinitions_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationShipmentMethodsOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationShipmentMethods_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationPaymentMethodsOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationPaymentMethods_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsSetRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsSetRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsSetItemGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsSetItemGroups_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback IncompatibleGoodsOperationCompleted;
        
        private System.Threading.SendOrPostCallback IncompatibleGoods_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAttachmentCodesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAttachmentCodes_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestsInformationOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestsInformation_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalLoginRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalLoginRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseCreateOrderOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseCreateOrder_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseConfigurationOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseConfiguration_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AttendanceWriteOperationCompleted;
        
        private System.Threading.SendOrPostCallback AttendanceWrite_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AttendanceReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback AttendanceRead_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseContracts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseNDNContractsOperationCompleted;
        
        private System.Threading.SendOrPostCallback LicenseNDNContracts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AttendanceBioAddOperationCompleted;
        
        private System.Threading.SendOrPostCallback AttendanceBioAdd_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskDeviceVersionsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskDeviceVersions_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskDeviceVersionRelationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback HelpDeskDeviceVersionRelations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProcessTransportLocationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ProcessTransportLocations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback TransportLocationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback TransportLocations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback BusinessPartnersOperationCompleted;
        
        private System.Threading.SendOrPostCallback BusinessPartners_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback CountriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback Countries_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MeasurementUnitsOperationCompleted;
        
        private System.Threading.SendOrPostCallback MeasurementUnits_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalLoginsOperationCompleted;
        
        private System.Threading.SendOrPostCallback ExternalLogins_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AccessRightsOperationCompleted;
        
        private System.Threading.SendOrPostCallback AccessRights_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Goods_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrganizationsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Organizations_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsGroupsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsGroups_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateOrderOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateOrder_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback DiscountsOperationCompleted;
        
        private System.Threading.SendOrPostCallback Discounts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback ConfigurationOperationCompleted;
        
        private System.Threading.SendOrPostCallback Configuration_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAttachmentsOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAttachments_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsPricesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsPrices_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockLevelOperationCompleted;
        
        private System.Threading.SendOrPostCallback StockLevel_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsPicturesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsPictures_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddLogsOperationCompleted;
        
        private System.Threading.SendOrPostCallback AddLogs_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAccessoriesOperationCompleted;
        
        private System.Threading.SendOrPostCallback GoodsAccessories_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback OrdersOperationCompleted;
        
        private System.Threading.SendOrPostCallback Orders_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback UITextsOperationCompleted;
        
        private System.Threading.SendOrPostCallback UITexts_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadUpdateOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadUpdate_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateFinishedOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateFinished_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback Jidelna_OsobaOperationCompleted;
        
        private System.Threading.SendOrPostCallback Jidelna_Osoba_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback Jidelna_MenuOperationCompleted;
        
        private System.Threading.SendOrPostCallback Jidelna_Menu_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback Jidelna_ObjednavkaOperationCompleted;
        
        private System.Threading.SendOrPostCallback Jidelna_Objednavka_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMenuOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetMenu_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback WriteMenuOperationCompleted;
        
        private System.Threading.SendOrPostCallback WriteMenu_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback AccessCheckQIOperationCompleted;
        
        private System.Threading.SendOrPostCallback AccessCheckQI_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback WaterIndustryOfftakePointsOperationCompleted;
        
        private System.Threading.SendOrPostCallback WaterIndustryOfftakePoints_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback WaterIndustryCreateSMSOperationCompleted;
        
        private System.Threading.SendOrPostCallback WaterIndustryCreateSMS_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback TerminalCommunicateOperationCompleted;
        
        private System.Threading.SendOrPostCallback TerminalCommunicate_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback WMSCallOperationCompleted;
        
        private System.Threading.SendOrPostCallback WMSCall_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback WMSCallSystemOperationCompleted;
        
        private System.Threading.SendOrPostCallback WMSCallSystem_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLGetFunctionOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLGetFunction_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLSetDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLSetData_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLGetSelectFunctionOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLGetSelectFunction_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLExecuteSelectFunctionOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLExecuteSelectFunction_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLGetConfigurationOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLGetConfiguration_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLExecuteFunctionOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLExecuteFunction_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLProcessDataOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLProcessData_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLLoginRegistrationRequestOperationCompleted;
        
        private System.Threading.SendOrPostCallback MCLLoginRegistrationRequest_exOperationCompleted;
        
        private System.Threading.SendOrPostCallback OptimSys_prichozi_hovorOperationCompleted;
        
        private System.Threading.SendOrPostCallback OptimSys_prichozi_hovor_exOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ConnectionTrace", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ConnectionTrace(string RemoteUrl, ref string XmlTrace) {
            object[] results = this.Invoke("ConnectionTrace", new object[] {
                        RemoteUrl,
                        XmlTrace});
            XmlTrace = ((string)(results[0]));
        }
        
        public AppServerService() {
            this.Url = global::FENDANIA.Shop.Import.Properties.Settings.Default.QI_Shop_Import_QIConnection_AppServerService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event LoginCompletedEventHandler LoginCompleted;
        
        public event ParamGroupsCompletedEventHandler ParamGroupsCompleted;
        
        public event ParamGroups_exCompletedEventHandler ParamGroups_exCompleted;
        
        public event ParamGroupRelationsCompletedEventHandler ParamGroupRelationsCompleted;
        
        public event ParamGroupRelations_exCompletedEventHandler ParamGroupRelations_exCompleted;
        
        public event ParamsCompletedEventHandler ParamsCompleted;
        
        public event Params_exCompletedEventHandler Params_exCompleted;
        
        public event ParamValuesCompletedEventHandler ParamValuesCompleted;
        
        public event ParamValues_exCompletedEventHandler ParamValues_exCompleted;
        
        public event ParamParamGroupsCompletedEventHandler ParamParamGroupsCompleted;
        
        public event ParamParamGroups_exCompletedEventHandler ParamParamGroups_exCompleted;
        
        public event GoodsParamValuesCompletedEventHandler GoodsParamValuesCompleted;
        
        public event GoodsParamValues_exCompletedEventHandler GoodsParamValues_exCompleted;
        
        public event OrganizationDiscountsCompletedEventHandler OrganizationDiscountsCompleted;
        
        public event OrganizationDiscounts_exCompletedEventHandler OrganizationDiscounts_exCompleted;
        
        public event PostsCompletedEventHandler PostsCompleted;
        
        public event Posts_exCompletedEventHandler Posts_exCompleted;
        
        public event PostOrganizationsCompletedEventHandler PostOrganizationsCompleted;
        
        public event PostOrganizations_exCompletedEventHandler PostOrganizations_exCompleted;
        
        public event PostExternalLoginsCompletedEventHandler PostExternalLoginsCompleted;
        
        public event PostExternalLogins_exCompletedEventHandler PostExternalLogins_exCompleted;
        
        public event PostGroupsCompletedEventHandler PostGroupsCompleted;
        
        public event PostGroups_exCompletedEventHandler PostGroups_exCompleted;
        
        public event TagsCompletedEventHandler TagsCompleted;
        
        public event Tags_exCompletedEventHandler Tags_exCompleted;
        
        public event PostTagsCompletedEventHandler PostTagsCompleted;
        
        public event PostTags_exCompletedEventHandler PostTags_exCompleted;
        
        public event PostAttachmentsCompletedEventHandler PostAttachmentsCompleted;
        
        public event PostAttachments_exCompletedEventHandler PostAttachments_exCompleted;
        
        public event PostAttachmentRelationsCompletedEventHandler PostAttachmentRelationsCompleted;
        
        public event PostAttachmentRelations_exCompletedEventHandler PostAttachmentRelations_exCompleted;
        
        public event PostPicturesCompletedEventHandler PostPicturesCompleted;
        
        public event PostPictures_exCompletedEventHandler PostPictures_exCompleted;
        
        public event LicenseOrdersStatusCompletedEventHandler LicenseOrdersStatusCompleted;
        
        public event LicenseOrdersStatus_exCompletedEventHandler LicenseOrdersStatus_exCompleted;
        
        public event LogoutCompletedEventHandler LogoutCompleted;
        
        public event RetiringDateCompletedEventHandler RetiringDateCompleted;
        
        public event RetiringDate_exCompletedEventHandler RetiringDate_exCompleted;
        
        public event ExchangeRatesCompletedEventHandler ExchangeRatesCompleted;
        
        public event ExchangeRates_exCompletedEventHandler ExchangeRates_exCompleted;
        
        public event SendUBLOrderCompletedEventHandler SendUBLOrderCompleted;
        
        public event SendUBLOrder_exCompletedEventHandler SendUBLOrder_exCompleted;
        
        public event RegistrationCompletedEventHandler RegistrationCompleted;
        
        public event Registration_exCompletedEventHandler Registration_exCompleted;
        
        public event PersonsCompletedEventHandler PersonsCompleted;
        
        public event Persons_exCompletedEventHandler Persons_exCompleted;
        
        public event ShipmentMethodsCompletedEventHandler ShipmentMethodsCompleted;
        
        public event ShipmentMethods_exCompletedEventHandler ShipmentMethods_exCompleted;
        
        public event PaymentMethodsCompletedEventHandler PaymentMethodsCompleted;
        
        public event PaymentMethods_exCompletedEventHandler PaymentMethods_exCompleted;
        
        public event QIWSTestCompletedEventHandler QIWSTestCompleted;
        
        public event QIWSTest_exCompletedEventHandler QIWSTest_exCompleted;
        
        public event GoodsSaleabilitiesCompletedEventHandler GoodsSaleabilitiesCompleted;
        
        public event GoodsSaleabilities_exCompletedEventHandler GoodsSaleabilities_exCompleted;
        
        public event GoodsAttachmentRelationsCompletedEventHandler GoodsAttachmentRelationsCompleted;
        
        public event GoodsAttachmentRelations_exCompletedEventHandler GoodsAttachmentRelations_exCompleted;
        
        public event DistingAttrValuesCompletedEventHandler DistingAttrValuesCompleted;
        
        public event DistingAttrValues_exCompletedEventHandler DistingAttrValues_exCompleted;
        
        public event DistingAttrValueRelationsCompletedEventHandler DistingAttrValueRelationsCompleted;
        
        public event DistingAttrValueRelations_exCompletedEventHandler DistingAttrValueRelations_exCompleted;
        
        public event GoodsDistingAttrGroupsCompletedEventHandler GoodsDistingAttrGroupsCompleted;
        
        public event GoodsDistingAttrGroups_exCompletedEventHandler GoodsDistingAttrGroups_exCompleted;
        
        public event GoodsDistingAttrValuesCompletedEventHandler GoodsDistingAttrValuesCompleted;
        
        public event GoodsDistingAttrValues_exCompletedEventHandler GoodsDistingAttrValues_exCompleted;
        
        public event GoodsGroupRelationsCompletedEventHandler GoodsGroupRelationsCompleted;
        
        public event GoodsGroupRelations_exCompletedEventHandler GoodsGroupRelations_exCompleted;
        
        public event KeywordsCompletedEventHandler KeywordsCompleted;
        
        public event Keywords_exCompletedEventHandler Keywords_exCompleted;
        
        public event GoodsKeywordsCompletedEventHandler GoodsKeywordsCompleted;
        
        public event GoodsKeywords_exCompletedEventHandler GoodsKeywords_exCompleted;
        
        public event GoodsGroupKeywordsCompletedEventHandler GoodsGroupKeywordsCompleted;
        
        public event GoodsGroupKeywords_exCompletedEventHandler GoodsGroupKeywords_exCompleted;
        
        public event HelpDeskImportancesCompletedEventHandler HelpDeskImportancesCompleted;
        
        public event HelpDeskImportances_exCompletedEventHandler HelpDeskImportances_exCompleted;
        
        public event HelpDeskProductsCompletedEventHandler HelpDeskProductsCompleted;
        
        public event HelpDeskProducts_exCompletedEventHandler HelpDeskProducts_exCompleted;
        
        public event HelpDeskTopicsCompletedEventHandler HelpDeskTopicsCompleted;
        
        public event HelpDeskTopics_exCompletedEventHandler HelpDeskTopics_exCompleted;
        
        public event HelpDeskContractsCompletedEventHandler HelpDeskContractsCompleted;
        
        public event HelpDeskContracts_exCompletedEventHandler HelpDeskContracts_exCompleted;
        
        public event HelpDeskProductVersionsCompletedEventHandler HelpDeskProductVersionsCompleted;
        
        public event HelpDeskProductVersions_exCompletedEventHandler HelpDeskProductVersions_exCompleted;
        
        public event HelpDeskDevicesCompletedEventHandler HelpDeskDevicesCompleted;
        
        public event HelpDeskDevices_exCompletedEventHandler HelpDeskDevices_exCompleted;
        
        public event HelpDeskAttachmentsCompletedEventHandler HelpDeskAttachmentsCompleted;
        
        public event HelpDeskAttachments_exCompletedEventHandler HelpDeskAttachments_exCompleted;
        
        public event HelpDeskTicketsCompletedEventHandler HelpDeskTicketsCompleted;
        
        public event HelpDeskTickets_exCompletedEventHandler HelpDeskTickets_exCompleted;
        
        public event HelpDeskTicketDescsCompletedEventHandler HelpDeskTicketDescsCompleted;
        
        public event HelpDeskTicketDescs_exCompletedEventHandler HelpDeskTicketDescs_exCompleted;
        
        public event CreateTicketCompletedEventHandler CreateTicketCompleted;
        
        public event CreateTicket_exCompletedEventHandler CreateTicket_exCompleted;
        
        public event CreateTicketDescCompletedEventHandler CreateTicketDescCompleted;
        
        public event CreateTicketDesc_exCompletedEventHandler CreateTicketDesc_exCompleted;
        
        public event CreateAttachmentCompletedEventHandler CreateAttachmentCompleted;
        
        public event CreateAttachment_exCompletedEventHandler CreateAttachment_exCompleted;
        
        public event DownloadAttachmentsCompletedEventHandler DownloadAttachmentsCompleted;
        
        public event DownloadAttachments_exCompletedEventHandler DownloadAttachments_exCompleted;
        
        public event AppRegistrationCompletedEventHandler AppRegistrationCompleted;
        
        public event AppRegistration_exCompletedEventHandler AppRegistration_exCompleted;
        
        public event ParamValueRedefinitionsCompletedEventHandler ParamValueRedefinitionsCompleted;
        
        public event ParamValueRedefinitions_exCompletedEventHandler ParamValueRedefinitions_exCompleted;
        
        public event OrganizationShipmentMethodsCompletedEventHandler OrganizationShipmentMethodsCompleted;
        
        public event OrganizationShipmentMethods_exCompletedEventHandler OrganizationShipmentMethods_exCompleted;
        
        public event OrganizationPaymentMethodsCompletedEventHandler OrganizationPaymentMethodsCompleted;
        
        public event OrganizationPaymentMethods_exCompletedEventHandler OrganizationPaymentMethods_exCompleted;
        
        public event GoodsSetRelationsCompletedEventHandler GoodsSetRelationsCompleted;
        
        public event GoodsSetRelations_exCompletedEventHandler GoodsSetRelations_exCompleted;
        
        public event GoodsSetItemGroupsCompletedEventHandler GoodsSetItemGroupsCompleted;
        
        public event GoodsSetItemGroups_exCompletedEventHandler GoodsSetItemGroups_exCompleted;
        
        public event IncompatibleGoodsCompletedEventHandler IncompatibleGoodsCompleted;
        
        public event IncompatibleGoods_exCompletedEventHandler IncompatibleGoods_exCompleted;
        
        public event GoodsAttachmentCodesCompletedEventHandler GoodsAttachmentCodesCompleted;
        
        public event GoodsAttachmentCodes_exCompletedEventHandler GoodsAttachmentCodes_exCompleted;
        
        public event RequestsInformationCompletedEventHandler RequestsInformationCompleted;
        
        public event RequestsInformation_exCompletedEventHandler RequestsInformation_exCompleted;
        
        public event ExternalLoginRelationsCompletedEventHandler ExternalLoginRelationsCompleted;
        
        public event ExternalLoginRelations_exCompletedEventHandler ExternalLoginRelations_exCompleted;
        
        public event LicenseCreateOrderCompletedEventHandler LicenseCreateOrderCompleted;
        
        public event LicenseCreateOrder_exCompletedEventHandler LicenseCreateOrder_exCompleted;
        
        public event LicenseConfigurationCompletedEventHandler LicenseConfigurationCompleted;
        
        public event LicenseConfiguration_exCompletedEventHandler LicenseConfiguration_exCompleted;
        
        public event AttendanceWriteCompletedEventHandler AttendanceWriteCompleted;
        
        public event AttendanceWrite_exCompletedEventHandler AttendanceWrite_exCompleted;
        
        public event AttendanceReadCompletedEventHandler AttendanceReadCompleted;
        
        public event AttendanceRead_exCompletedEventHandler AttendanceRead_exCompleted;
    }
}
