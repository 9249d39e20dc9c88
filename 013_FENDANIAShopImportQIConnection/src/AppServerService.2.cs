/*
 * Client-side SOAP proxy calls to a remote application server. Each operation is exposed three
 * ways: a blocking method that sends its arguments through Invoke and copies the reply back, a
 * pair of Async overloads that start the same call through InvokeAsync, and a private handler that
 * turns the base class's InvokeCompletedEventArgs into a typed Completed event. The two paths
 * share one SendOrPostCallback field per operation, which is created on the first async call and
 * reused afterwards. Login returns a string. Every other operation here is a void method whose XML
 * answer comes back in the ref parameter XmlOut. Operations come in pairs: the plain variant takes
 * a Ticket string, and the _ex variant takes User and Password in its place.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    

    /// <remarks/>
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public event LicenseContractsCompletedEventHandler LicenseContractsCompleted;
        
        /// <remarks/>
        public event LicenseContracts_exCompletedEventHandler LicenseContracts_exCompleted;
        
        /// <remarks/>
        public event LicenseNDNContractsCompletedEventHandler LicenseNDNContractsCompleted;
        
        /// <remarks/>
        public event LicenseNDNContracts_exCompletedEventHandler LicenseNDNContracts_exCompleted;
        
        /// <remarks/>
        public event AttendanceBioAddCompletedEventHandler AttendanceBioAddCompleted;
        
        /// <remarks/>
        public event AttendanceBioAdd_exCompletedEventHandler AttendanceBioAdd_exCompleted;
        
        /// <remarks/>
        public event HelpDeskDeviceVersionsCompletedEventHandler HelpDeskDeviceVersionsCompleted;
        
        /// <remarks/>
        public event HelpDeskDeviceVersions_exCompletedEventHandler HelpDeskDeviceVersions_exCompleted;
        
        /// <remarks/>
        public event HelpDeskDeviceVersionRelationsCompletedEventHandler HelpDeskDeviceVersionRelationsCompleted;
        
        /// <remarks/>
        public event HelpDeskDeviceVersionRelations_exCompletedEventHandler HelpDeskDeviceVersionRelations_exCompleted;
        
        /// <remarks/>
        public event ProcessTransportLocationsCompletedEventHandler ProcessTransportLocationsCompleted;
        
        /// <remarks/>
        public event ProcessTransportLocations_exCompletedEventHandler ProcessTransportLocations_exCompleted;
        
        /// <remarks/>
        public event TransportLocationsCompletedEventHandler TransportLocationsCompleted;
        
        /// <remarks/>
        public event TransportLocations_exCompletedEventHandler TransportLocations_exCompleted;
        
        /// <remarks/>
        public event BusinessPartnersCompletedEventHandler BusinessPartnersCompleted;
        
        /// <remarks/>
        public event BusinessPartners_exCompletedEventHandler BusinessPartners_exCompleted;
        
        /// <remarks/>
        public event CountriesCompletedEventHandler CountriesCompleted;
        
        /// <remarks/>
        public event Countries_exCompletedEventHandler Countries_exCompleted;
        
        /// <remarks/>
        public event MeasurementUnitsCompletedEventHandler MeasurementUnitsCompleted;
        
        /// <remarks/>
        public event MeasurementUnits_exCompletedEventHandler MeasurementUnits_exCompleted;
        
        /// <remarks/>
        public event ExternalLoginsCompletedEventHandler ExternalLoginsCompleted;
        
        /// <remarks/>
        public event ExternalLogins_exCompletedEventHandler ExternalLogins_exCompleted;
        
        /// <remarks/>
        public event AccessRightsCompletedEventHandler AccessRightsCompleted;
        
        /// <remarks/>
        public event AccessRights_exCompletedEventHandler AccessRights_exCompleted;
        
        /// <remarks/>
        public event GoodsCompletedEventHandler GoodsCompleted;
        
        /// <remarks/>
        public event Goods_exCompletedEventHandler Goods_exCompleted;
        
        /// <remarks/>
        public event OrganizationsCompletedEventHandler OrganizationsCompleted;
        
        /// <remarks/>
        public event Organizations_exCompletedEventHandler Organizations_exCompleted;
        
        /// <remarks/>
        public event GoodsGroupsCompletedEventHandler GoodsGroupsCompleted;
        
        /// <remarks/>
        public event GoodsGroups_exCompletedEventHandler GoodsGroups_exCompleted;
        
        /// <remarks/>
        public event CreateOrderCompletedEventHandler CreateOrderCompleted;
        
        /// <remarks/>
        public event CreateOrder_exCompletedEventHandler CreateOrder_exCompleted;
        
        /// <remarks/>
        public event DiscountsCompletedEventHandler DiscountsCompleted;
        
        /// <remarks/>
        public event Discounts_exCompletedEventHandler Discounts_exCompleted;
        
        /// <remarks/>
        public event ConfigurationCompletedEventHandler ConfigurationCompleted;
        
        /// <remarks/>
        public event Configuration_exCompletedEventHandler Configuration_exCompleted;
        
        /// <remarks/>
        public event GoodsAttachmentsCompletedEventHandler GoodsAttachmentsCompleted;
        
        /// <remarks/>
        public event GoodsAttachments_exCompletedEventHandler GoodsAttachments_exCompleted;
        
        /// <remarks/>
        public event GoodsPricesCompletedEventHandler GoodsPricesCompleted;
        
        /// <remarks/>
        public event GoodsPrices_exCompletedEventHandler GoodsPrices_exCompleted;
        
        /// <remarks/>
        public event StockLevelCompletedEventHandler StockLevelCompleted;
        
        /// <remarks/>
        public event StockLevel_exCompletedEventHandler StockLevel_exCompleted;
        
        /// <remarks/>
        public event GoodsPicturesCompletedEventHandler GoodsPicturesCompleted;
        
        /// <remarks/>
        public event GoodsPictures_exCompletedEventHandler GoodsPictures_exCompleted;
        
        /// <remarks/>
        public event AddLogsCompletedEventHandler AddLogsCompleted;
        
        /// <remarks/>
        public event AddLogs_exCompletedEventHandler AddLogs_exCompleted;
        
        /// <remarks/>
        public event GoodsAccessoriesCompletedEventHandler GoodsAccessoriesCompleted;
        
        /// <remarks/>
        public event GoodsAccessories_exCompletedEventHandler GoodsAccessories_exCompleted;
        
        /// <remarks/>
        public event OrdersCompletedEventHandler OrdersCompleted;
        
        /// <remarks/>
        public event Orders_exCompletedEventHandler Orders_exCompleted;
        
        /// <remarks/>
        public event UITextsCompletedEventHandler UITextsCompleted;
        
        /// <remarks/>
        public event UITexts_exCompletedEventHandler UITexts_exCompleted;
        
        /// <remarks/>
        public event DownloadUpdateCompletedEventHandler DownloadUpdateCompleted;
        
        /// <remarks/>
        public event DownloadUpdate_exCompletedEventHandler DownloadUpdate_exCompleted;
        
        /// <remarks/>
        public event UpdateFinishedCompletedEventHandler UpdateFinishedCompleted;
        
        /// <remarks/>
        public event UpdateFinished_exCompletedEventHandler UpdateFinished_exCompleted;
        
        /// <remarks/>
        public event Jidelna_OsobaCompletedEventHandler Jidelna_OsobaCompleted;
        
        /// <remarks/>
        public event Jidelna_Osoba_exCompletedEventHandler Jidelna_Osoba_exCompleted;
        
        /// <remarks/>
        public event Jidelna_MenuCompletedEventHandler Jidelna_MenuCompleted;
        
        /// <remarks/>
        public event Jidelna_Menu_exCompletedEventHandler Jidelna_Menu_exCompleted;
        
        /// <remarks/>
        public event Jidelna_ObjednavkaCompletedEventHandler Jidelna_ObjednavkaCompleted;
        
        /// <remarks/>
        public event Jidelna_Objednavka_exCompletedEventHandler Jidelna_Objednavka_exCompleted;
        
        /// <remarks/>
        public event GetMenuCompletedEventHandler GetMenuCompleted;
        
        /// <remarks/>
        public event GetMenu_exCompletedEventHandler GetMenu_exCompleted;
        
        /// <remarks/>
        public event WriteMenuCompletedEventHandler WriteMenuCompleted;
        
        /// <remarks/>
        public event WriteMenu_exCompletedEventHandler WriteMenu_exCompleted;
        
        /// <remarks/>
        public event AccessCheckQICompletedEventHandler AccessCheckQICompleted;
        
        /// <remarks/>
        public event AccessCheckQI_exCompletedEventHandler AccessCheckQI_exCompleted;
        
        /// <remarks/>
        public event WaterIndustryOfftakePointsCompletedEventHandler WaterIndustryOfftakePointsCompleted;
        
        /// <remarks/>
        public event WaterIndustryOfftakePoints_exCompletedEventHandler WaterIndustryOfftakePoints_exCompleted;
        
        /// <remarks/>
        public event WaterIndustryCreateSMSCompletedEventHandler WaterIndustryCreateSMSCompleted;
        
        /// <remarks/>
        public event WaterIndustryCreateSMS_exCompletedEventHandler WaterIndustryCreateSMS_exCompleted;
        
        /// <remarks/>
        public event TerminalCommunicateCompletedEventHandler TerminalCommunicateCompleted;
        
        /// <remarks/>
        public event TerminalCommunicate_exCompletedEventHandler TerminalCommunicate_exCompleted;
        
        /// <remarks/>
        public event WMSCallCompletedEventHandler WMSCallCompleted;
        
        /// <remarks/>
        public event WMSCall_exCompletedEventHandler WMSCall_exCompleted;
        
        /// <remarks/>
        public event WMSCallSystemCompletedEventHandler WMSCallSystemCompleted;
        
        /// <remarks/>
        public event WMSCallSystem_exCompletedEventHandler WMSCallSystem_exCompleted;
        
        /// <remarks/>
        public event MCLGetFunctionCompletedEventHandler MCLGetFunctionCompleted;
        
        /// <remarks/>
        public event MCLGetFunction_exCompletedEventHandler MCLGetFunction_exCompleted;
        
        /// <remarks/>
        public event MCLSetDataCompletedEventHandler MCLSetDataCompleted;
        
        /// <remarks/>
        public event MCLSetData_exCompletedEventHandler MCLSetData_exCompleted;
        
        /// <remarks/>
        public event MCLGetSelectFunctionCompletedEventHandler MCLGetSelectFunctionCompleted;
        
        /// <remarks/>
        public event MCLGetSelectFunction_exCompletedEventHandler MCLGetSelectFunction_exCompleted;
        
        /// <remarks/>
        public event MCLExecuteSelectFunctionCompletedEventHandler MCLExecuteSelectFunctionCompleted;
        
        /// <remarks/>
        public event MCLExecuteSelectFunction_exCompletedEventHandler MCLExecuteSelectFunction_exCompleted;
        
        /// <remarks/>
        public event MCLGetConfigurationCompletedEventHandler MCLGetConfigurationCompleted;
        
        /// <remarks/>
        public event MCLGetConfiguration_exCompletedEventHandler MCLGetConfiguration_exCompleted;
        
        /// <remarks/>
        public event MCLExecuteFunctionCompletedEventHandler MCLExecuteFunctionCompleted;
        
        /// <remarks/>
        public event MCLExecuteFunction_exCompletedEventHandler MCLExecuteFunction_exCompleted;
        
        /// <remarks/>
        public event MCLProcessDataCompletedEventHandler MCLProcessDataCompleted;
        
        /// <remarks/>
        public event MCLProcessData_exCompletedEventHandler MCLProcessData_exCompleted;
        
        /// <remarks/>
        public event MCLLoginRegistrationRequestCompletedEventHandler MCLLoginRegistrationRequestCompleted;
        
        /// <remarks/>
        public event MCLLoginRegistrationRequest_exCompletedEventHandler MCLLoginRegistrationRequest_exCompleted;
        
        /// <remarks/>
        public event OptimSys_prichozi_hovorCompletedEventHandler OptimSys_prichozi_hovorCompleted;
        
        /// <remarks/>
        public event OptimSys_prichozi_hovor_exCompletedEventHandler OptimSys_prichozi_hovor_exCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Login", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Login(string User, string Password) {
            // Invoke finds the SOAP metadata by the method-name string, so "Login" must match the
            // C# method name and the array must follow its parameter order. The call blocks until
            // the reply arrives and throws if the server returns a SOAP fault or the transport
            // fails.
            object[] results = this.Invoke("Login", new object[] {
                        User,
                        Password});
            // Invoke puts the return value first and any ref or out values after it. Login has
            // none of the latter, so results holds one element: for a reply of "abc", results is
            // {"abc"} and "abc" is returned. A null reply element casts to null without error.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LoginAsync(string User, string Password) {
            // This overload passes null as userState, so the LoginCompleted event reports a null
            // UserState and cannot be matched to a particular call by it.
            this.LoginAsync(User, Password, null);
        }
        
        /// <remarks/>
        public void LoginAsync(string User, string Password, object userState) {
            // The delegate is built on the first async call and cached in this field, so later
            // calls reuse the same callback instead of creating a new one each time.
            if ((this.LoginOperationCompleted == null)) {
                this.LoginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLoginOperationCompleted);
            }
            // InvokeAsync returns at once. It reuses the metadata of the synchronous Login method,
            // found by the same name string, and later calls OnLoginOperationCompleted with
            // userState attached to the outcome.
            this.InvokeAsync("Login", new object[] {
                        User,
                        Password}, this.LoginOperationCompleted, userState);
        }
        
        /// <summary>
        /// The base class runs this callback when the async Login ends and delivers it through the
        /// SendOrPostCallback. Under a SynchronizationContext it therefore runs on the context that
        /// started the call, not on a network thread.
        /// </summary>
        private void OnLoginOperationCompleted(object arg) {
            // Nobody has subscribed to LoginCompleted in this case, so the result, and any error
            // with it, is dropped without notice.
            if ((this.LoginCompleted != null)) {
                // The base class hands the callback an InvokeCompletedEventArgs, so this cast
                // holds. Its Results array has the same layout as the array the synchronous Invoke
                // returns.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, Cancelled and UserState pass through unchanged. A failed async call
                // reports through Error; nothing is thrown on this thread.
                this.LoginCompleted(this, new LoginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamGroups", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamGroups(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // XmlOut is a ref parameter, so it goes into the request with the inputs and whatever
            // the caller stored in it is sent to the server. The order Ticket, ExtAppID,
            // PortalVersion, XmlIn, XmlOut must match the method signature.
            object[] results = this.Invoke("ParamGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // ParamGroups returns void, so results[0] is the updated XmlOut rather than a return
            // value. For example, a reply carrying "<r/>" overwrites the caller's variable with
            // "<r/>".
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // XmlOut is taken by value here because the async path cannot write back into the
            // caller's variable. The server's answer arrives only through
            // ParamGroupsCompletedEventArgs, and userState is null for this overload.
            this.ParamGroupsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Each operation caches its own callback field. Pairing this field with
            // OnParamGroupsOperationCompleted is what sends the result to ParamGroupsCompleted and
            // not to another operation's event.
            if ((this.ParamGroupsOperationCompleted == null)) {
                this.ParamGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamGroupsOperationCompleted);
            }
            // The string "ParamGroups" selects the synchronous method's SOAP metadata. The async
            // overload therefore depends on that method keeping this name and this parameter list.
            this.InvokeAsync("ParamGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion path for both ParamGroupsAsync overloads, and it does nothing
        /// unless ParamGroupsCompleted has a subscriber.
        /// </summary>
        private void OnParamGroupsOperationCompleted(object arg) {
            if ((this.ParamGroupsCompleted != null)) {
                // Results holds the returned XmlOut at index 0, the same as in the synchronous
                // call.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args wrap the raw Results array. Handlers should look at Error and
                // Cancelled before they read the XML out of it.
                this.ParamGroupsCompleted(this, new ParamGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamGroups_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamGroups_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // This call authenticates with User and Password sent as ordinary SOAP parameters in
            // place of a Ticket, which makes six parameters. Their order here must match the
            // ParamGroups_ex signature.
            object[] results = this.Invoke("ParamGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] is the new XmlOut because the method returns void. The value the caller
            // passed in is replaced by the server's value even when that value is null.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This forwards with a null userState. Two concurrent ParamGroups_ex calls started
            // this way raise events that cannot be told apart by UserState.
            this.ParamGroups_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The callback is created lazily, as for the other operations. Until the first async
            // call this field is null, which is what the check relies on.
            if ((this.ParamGroups_exOperationCompleted == null)) {
                this.ParamGroups_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamGroups_exOperationCompleted);
            }
            // The six arguments are packed in the same order as the synchronous call because
            // InvokeAsync maps them by position onto the ParamGroups_ex metadata.
            this.InvokeAsync("ParamGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamGroups_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// This raises ParamGroups_exCompleted after an async ParamGroups_ex finishes. With no
        /// subscriber, the reply is discarded.
        /// </summary>
        private void OnParamGroups_exOperationCompleted(object arg) {
            if ((this.ParamGroups_exCompleted != null)) {
                // The cast is to the base class's completion args. Their Results array has one
                // element, the returned XmlOut, when the call succeeded.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A ParamGroups_exCompletedEventArgs is built for each completion, so a handler
                // receives a fresh object per call, carrying that call's userState.
                this.ParamGroups_exCompleted(this, new ParamGroups_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamGroupRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamGroupRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The request is sent under the name "ParamGroupRelations" with Ticket, ExtAppID,
            // PortalVersion, XmlIn and XmlOut in that order. The call blocks the current thread
            // until the server answers or the request fails.
            object[] results = this.Invoke("ParamGroupRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The only element of results is the reply's XmlOut. Its value is assigned to the
            // caller's variable through the ref parameter.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamGroupRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This two-step overload lets callers leave out userState, and null is used in its
            // place.
            this.ParamGroupRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamGroupRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The first async call creates the delegate, and every later call reuses it. The
            // operation's name appears both in the field and in the handler it points to.
            if ((this.ParamGroupRelationsOperationCompleted == null)) {
                this.ParamGroupRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamGroupRelationsOperationCompleted);
            }
            // The call is queued under the same name string as the synchronous method. The XmlOut
            // value given here is sent to the server but never updated locally.
            this.InvokeAsync("ParamGroupRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamGroupRelationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// This turns the base class's untyped callback argument into the
        /// ParamGroupRelationsCompleted event.
        /// </summary>
        private void OnParamGroupRelationsOperationCompleted(object arg) {
            if ((this.ParamGroupRelationsCompleted != null)) {
                // Results, Error, Cancelled and UserState come from the base class. If the call
                // failed, Results may not hold a usable XmlOut.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The event fires only after the null check above, so unsubscribing between calls
                // simply stops delivery.
                this.ParamGroupRelationsCompleted(this, new ParamGroupRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamGroupRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamGroupRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credentials travel as the first two SOAP parameters in place of a Ticket. The rest
            // of the array keeps the same order as ParamGroupRelations.
            object[] results = this.Invoke("ParamGroupRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // As with the Ticket variant, the reply's XmlOut is copied back through the ref
            // parameter. With a reply of "<rel/>", XmlOut becomes "<rel/>".
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamGroupRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // The caller's XmlOut string is only sent, not updated. The answer is read from
            // ParamGroupRelations_exCompletedEventArgs.
            this.ParamGroupRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamGroupRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached callback is created once for this operation and is independent of the
            // Ticket variant's field.
            if ((this.ParamGroupRelations_exOperationCompleted == null)) {
                this.ParamGroupRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamGroupRelations_exOperationCompleted);
            }
            // InvokeAsync looks up "ParamGroupRelations_ex" by name. Renaming the synchronous
            // method without changing this string would make the lookup fail.
            this.InvokeAsync("ParamGroupRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamGroupRelations_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// This is the completion handler for ParamGroupRelations_exAsync, and it runs through the
        /// SendOrPostCallback cached above.
        /// </summary>
        private void OnParamGroupRelations_exOperationCompleted(object arg) {
            if ((this.ParamGroupRelations_exCompleted != null)) {
                // The async result has the same one-element Results layout as the blocking call's
                // return.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed event args are raised with this proxy as the sender, so one handler
                // can serve several proxy instances and tell them apart.
                this.ParamGroupRelations_exCompleted(this, new ParamGroupRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Params", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Params(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The operation name "Params" and the five-element array must match the synchronous
            // signature. XmlOut is included because ref parameters are sent in both directions.
            object[] results = this.Invoke("Params", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Params returns void, so index 0 holds XmlOut. A server that returns no value for it
            // leaves XmlOut null.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This supplies a null userState and forwards all five arguments unchanged.
            this.ParamsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is cached per instance, so two proxy objects each build their own on
            // first use.
            if ((this.ParamsOperationCompleted == null)) {
                this.ParamsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamsOperationCompleted);
            }
            // The call starts and returns immediately. The outcome is reported later through
            // ParamsCompleted, never through the XmlOut argument passed here.
            this.InvokeAsync("Params", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamsOperationCompleted, userState);
        }
        
        /// <summary>
        /// This maps the async completion of Params onto the ParamsCompleted event.
        /// </summary>
        private void OnParamsOperationCompleted(object arg) {
            if ((this.ParamsCompleted != null)) {
                // The raw args carry the server's XmlOut in Results[0] when the call succeeded.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Cancellation and errors both reach the handler through the same event,
                // distinguished by Cancelled and Error.
                this.ParamsCompleted(this, new ParamsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Params_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Params_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // This is the credential-based form of Params. User and Password take the place of
            // Ticket, giving six SOAP parameters in this exact order.
            object[] results = this.Invoke("Params_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The server's XmlOut replaces the caller's value. Whatever was passed in was also
            // sent along with the request.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void Params_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This overload uses null as userState.
            this.Params_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void Params_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The completion delegate is created on the first async Params_ex call and reused
            // after that.
            if ((this.Params_exOperationCompleted == null)) {
                this.Params_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParams_exOperationCompleted);
            }
            // The arguments go in the same positions as in the blocking Params_ex call, because
            // the metadata is shared by name.
            this.InvokeAsync("Params_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Params_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// This raises Params_exCompleted when the async call ends, provided someone has
        /// subscribed.
        /// </summary>
        private void OnParams_exOperationCompleted(object arg) {
            if ((this.Params_exCompleted != null)) {
                // The base class supplies InvokeCompletedEventArgs here. Results is read from it
                // without further checks.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A new Params_exCompletedEventArgs carries the one-element result together with
                // error, cancellation and userState.
                this.Params_exCompleted(this, new Params_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamValues", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamValues(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The Ticket-based ParamValues call sends five parameters, including the current
            // XmlOut, and waits for the reply.
            object[] results = this.Invoke("ParamValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply's XmlOut is at index 0 since nothing else is returned. For example, a
            // reply of "<v/>" leaves XmlOut equal to "<v/>".
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Callers without a userState use this overload, which passes null in its place.
            this.ParamValuesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The field is checked and filled on first use only, so the delegate points at
            // OnParamValuesOperationCompleted for the proxy's lifetime.
            if ((this.ParamValuesOperationCompleted == null)) {
                this.ParamValuesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamValuesOperationCompleted);
            }
            // The request is queued under "ParamValues", sharing the synchronous method's SOAP
            // description.
            this.InvokeAsync("ParamValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamValuesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This delivers the async ParamValues result as the ParamValuesCompleted event.
        /// </summary>
        private void OnParamValuesOperationCompleted(object arg) {
            if ((this.ParamValuesCompleted != null)) {
                // Results mirrors the synchronous array, with XmlOut at index 0.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The handler receives this proxy as the sender and the typed args holding the
                // result.
                this.ParamValuesCompleted(this, new ParamValuesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamValues_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamValues_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The User/Password variant of ParamValues sends six parameters. Their positions
            // follow the ParamValues_ex signature.
            object[] results = this.Invoke("ParamValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The ref XmlOut is updated from the only result element.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This forwards with a null userState, so completions of concurrent calls carry no
            // token to tell them apart.
            this.ParamValues_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached callback for ParamValues_ex is created lazily and kept in its own field.
            if ((this.ParamValues_exOperationCompleted == null)) {
                this.ParamValues_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamValues_exOperationCompleted);
            }
            // The arguments are passed positionally to InvokeAsync under the "ParamValues_ex"
            // name.
            this.InvokeAsync("ParamValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamValues_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// This raises ParamValues_exCompleted, if it has subscribers, once the async call
        /// completes.
        /// </summary>
        private void OnParamValues_exOperationCompleted(object arg) {
            if ((this.ParamValues_exCompleted != null)) {
                // The base class's completion args carry Results, Error, Cancelled and UserState
                // for this call.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // They are wrapped in ParamValues_exCompletedEventArgs so the handler gets a typed
                // view of the same data.
                this.ParamValues_exCompleted(this, new ParamValues_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamParamGroups", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamParamGroups(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The Ticket-based ParamParamGroups call sends five parameters in signature order and
            // blocks for the answer.
            object[] results = this.Invoke("ParamParamGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the returned XmlOut because the method has no return value of its own.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamParamGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This overload fills in null for userState.
            this.ParamParamGroupsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamParamGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The completion delegate for ParamParamGroups is created on first async use.
            if ((this.ParamParamGroupsOperationCompleted == null)) {
                this.ParamParamGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamParamGroupsOperationCompleted);
            }
            // The call is queued by name, and XmlOut is sent along with the other inputs.
            this.InvokeAsync("ParamParamGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamParamGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// This converts the base completion into the ParamParamGroupsCompleted event.
        /// </summary>
        private void OnParamParamGroupsOperationCompleted(object arg) {
            if ((this.ParamParamGroupsCompleted != null)) {
                // Results holds the XmlOut reply when there was no error.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are passed on so the handler can decide whether the result
                // is usable.
                this.ParamParamGroupsCompleted(this, new ParamParamGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamParamGroups_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamParamGroups_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The credential-based ParamParamGroups call sends User and Password first, then the
            // same four parameters as the Ticket form.
            object[] results = this.Invoke("ParamParamGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // XmlOut takes the server's value from the single result element.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamParamGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This passes null for userState and forwards the rest.
            this.ParamParamGroups_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamParamGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached delegate for ParamParamGroups_ex is built once per proxy instance.
            if ((this.ParamParamGroups_exOperationCompleted == null)) {
                this.ParamParamGroups_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamParamGroups_exOperationCompleted);
            }
            // The positional arguments must stay in the same order as the synchronous
            // ParamParamGroups_ex signature.
            this.InvokeAsync("ParamParamGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamParamGroups_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// This raises ParamParamGroups_exCompleted when subscribed. Otherwise the async result is
        /// ignored.
        /// </summary>
        private void OnParamParamGroups_exOperationCompleted(object arg) {
            if ((this.ParamParamGroups_exCompleted != null)) {
                // The cast gives access to the raw Results array and the completion status.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A typed args object is created per completion and handed to subscribers with
                // this proxy as the sender.
                this.ParamParamGroups_exCompleted(this, new ParamParamGroups_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsParamValues", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsParamValues(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The Ticket-based GoodsParamValues request carries five parameters, including the
            // caller's current XmlOut.
            object[] results = this.Invoke("GoodsParamValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] becomes the new XmlOut. A null element leaves the caller's variable null.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsParamValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This overload supplies a null userState.
            this.GoodsParamValuesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsParamValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The callback field is filled on the first async GoodsParamValues call and reused for
            // every later one.
            if ((this.GoodsParamValuesOperationCompleted == null)) {
                this.GoodsParamValuesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsParamValuesOperationCompleted);
            }
            // The request is queued under "GoodsParamValues" and returns before the server
            // replies.
            this.InvokeAsync("GoodsParamValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsParamValuesOperationCompleted, userState);
        }
        
        /// <summary>
        /// This maps the async result onto GoodsParamValuesCompleted.
        /// </summary>
        private void OnGoodsParamValuesOperationCompleted(object arg) {
            if ((this.GoodsParamValuesCompleted != null)) {
                // The result layout matches the blocking call: one element, the XmlOut string.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers receive error, cancellation and userState together with the wrapped
                // results.
                this.GoodsParamValuesCompleted(this, new GoodsParamValuesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsParamValues_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsParamValues_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The User/Password variant of GoodsParamValues sends six parameters in signature
            // order.
            object[] results = this.Invoke("GoodsParamValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The server's XmlOut overwrites the ref argument.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsParamValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This forwards with null as userState.
            this.GoodsParamValues_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsParamValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The GoodsParamValues_ex callback is created lazily, like the rest.
            if ((this.GoodsParamValues_exOperationCompleted == null)) {
                this.GoodsParamValues_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsParamValues_exOperationCompleted);
            }
            // The arguments are mapped positionally onto the GoodsParamValues_ex metadata found by
            // name.
            this.InvokeAsync("GoodsParamValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsParamValues_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// This raises GoodsParamValues_exCompleted after the async call ends, when there is a
        /// subscriber.
        /// </summary>
        private void OnGoodsParamValues_exOperationCompleted(object arg) {
            if ((this.GoodsParamValues_exCompleted != null)) {
                // The base completion args are read without any further checks.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // They are wrapped as GoodsParamValues_exCompletedEventArgs for the handler.
                this.GoodsParamValues_exCompleted(this, new GoodsParamValues_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OrganizationDiscounts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void OrganizationDiscounts(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The Ticket-based OrganizationDiscounts call sends five parameters in signature order
            // and blocks until the reply arrives.
            object[] results = this.Invoke("OrganizationDiscounts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // As in the other void operations, the single element returned is the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OrganizationDiscountsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // This overload fills in a null userState.
            this.OrganizationDiscountsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void OrganizationDiscountsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached callback is set up on the first async OrganizationDiscounts call and
            // points at OnOrganizationDiscountsOperationCompleted.
            if ((this.OrganizationDiscountsOperationCompleted == null)) {
                this.OrganizationDiscountsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationDiscountsOperationCompleted);
            }
            // The call is queued by name. The caller's XmlOut is sent but not updated, and the
            // reply is delivered through that completion handler.
            this.InvokeAsync("OrganizationDiscounts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrganizationDiscountsOperationCompleted, userState);
        }
    }
}
