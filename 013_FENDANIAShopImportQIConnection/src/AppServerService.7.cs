/*
 * Client proxy methods for SOAP RPC operations on a remote application server, each exchanging XML
 * text through the XmlIn and XmlOut strings. Every operation comes in three forms: a synchronous
 * method that blocks in Invoke and copies the first returned value into its ref XmlOut; two async
 * overloads that start InvokeAsync with a cached SendOrPostCallback; and a private handler that
 * turns the completion into a typed Completed event. The plain forms send a Ticket, the _ex forms
 * send User and Password instead, and RequestsInformation and LicenseCreateOrder send Version (and
 * NDN) in place of ExtAppID and PortalVersion. The state all methods share is the per-operation
 * callback fields and Completed events of this partial class, so a caller must subscribe to an
 * event before starting its async call.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Completion handler for the async OrganizationShipmentMethods call, whose starting
        /// methods sit in another part of this class. The framework calls it through the cached
        /// callback field, on the synchronization context captured when the call began, so a UI
        /// subscriber gets the event on its own thread.
        /// </summary>
        private void OnOrganizationShipmentMethodsOperationCompleted(object arg) {
            // With no subscriber the result, including any Error, is dropped silently and nothing
            // is thrown, so subscribe before starting the call.
            if ((this.OrganizationShipmentMethodsCompleted != null)) {
                // The cast always succeeds because InvokeAsync passes an InvokeCompletedEventArgs
                // to the callback it was given.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed on unchanged, so a fault on
                // the server arrives here as Error and is not thrown.
                this.OrganizationShipmentMethodsCompleted(this, new OrganizationShipmentMethodsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OrganizationShipmentMethods_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void OrganizationShipmentMethods_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Invoke blocks until the response arrives and finds this operation's metadata by the
            // method name string, so the string must match this C# method's name. The array must
            // follow the parameter order, and the current XmlOut value is sent too because it is a
            // ref parameter. A SOAP fault surfaces here as a SoapException and a transport failure
            // as a WebException.
            object[] results = this.Invoke("OrganizationShipmentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] holds the first value that comes back, here the new XmlOut, since the
            // method returns void. A null coming back casts to null without error; a non-string
            // value would throw InvalidCastException.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OrganizationShipmentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes a null userState, so the caller cannot tell overlapping calls apart when the
            // Completed event fires, and CancelAsync cannot target this call by a state object.
            this.OrganizationShipmentMethods_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void OrganizationShipmentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is created once, on first use, and reused by every later async call to
            // this operation on the same instance.
            if ((this.OrganizationShipmentMethods_exOperationCompleted == null)) {
                this.OrganizationShipmentMethods_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationShipmentMethods_exOperationCompleted);
            }
            // Returns at once and the request runs in the background. XmlOut is taken by value
            // here, so the reply reaches the caller only through the Completed event, never
            // through this argument. The same name string finds the metadata that the attribute on
            // the synchronous method describes.
            this.InvokeAsync("OrganizationShipmentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrganizationShipmentMethods_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises OrganizationShipmentMethods_exCompleted for calls started by
        /// OrganizationShipmentMethods_exAsync; the cached field above points to this method.
        /// </summary>
        private void OnOrganizationShipmentMethods_exOperationCompleted(object arg) {
            // Results of a call that finishes with no handler attached are lost, and no later
            // subscriber can fetch them.
            if ((this.OrganizationShipmentMethods_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Cancelled is true when the call was stopped through CancelAsync with the same
                // userState, in which case Results should not be read.
                this.OrganizationShipmentMethods_exCompleted(this, new OrganizationShipmentMethods_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OrganizationPaymentMethods", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public void OrganizationPaymentMethods(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut)
        {
            // Same pattern as the _ex form above, but a Ticket is sent in place of User and
            // Password, so the array has five entries whose order must match the parameters.
            object[] results = this.Invoke("OrganizationPaymentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Overwrites the caller's XmlOut with the first result; the value the caller passed in
            // only went into the request.
            XmlOut = ((string)(results[0]));
        }

        /// <remarks/>
        public void OrganizationPaymentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Convenience overload that passes a null userState to the full overload below.
            this.OrganizationPaymentMethodsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }

        /// <remarks/>
        public void OrganizationPaymentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState)
        {
            // Lazy creation keeps the delegate allocation to one per proxy instance for this
            // operation.
            if ((this.OrganizationPaymentMethodsOperationCompleted == null))
            {
                this.OrganizationPaymentMethodsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationPaymentMethodsOperationCompleted);
            }
            // InvokeAsync posts the completion to OnOrganizationPaymentMethodsOperationCompleted
            // through the cached callback and hands it userState unchanged.
            this.InvokeAsync("OrganizationPaymentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrganizationPaymentMethodsOperationCompleted, userState);
        }

        /// <summary>
        /// Turns the completion of OrganizationPaymentMethodsAsync into the typed
        /// OrganizationPaymentMethodsCompleted event.
        /// </summary>
        private void OnOrganizationPaymentMethodsOperationCompleted(object arg)
        {
            // Does nothing when nobody has subscribed, so the outcome of the call, including a
            // failure, goes unseen.
            if ((this.OrganizationPaymentMethodsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the raw result array in the operation's own event args type, with this
                // proxy as the sender.
                this.OrganizationPaymentMethodsCompleted(this, new OrganizationPaymentMethodsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OrganizationPaymentMethods_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void OrganizationPaymentMethods_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Sends User and Password along with ExtAppID, PortalVersion, XmlIn and the current
            // XmlOut, in that order, and blocks until the server replies or a fault is thrown.
            object[] results = this.Invoke("OrganizationPaymentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Only the first returned value is read, and it replaces the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OrganizationPaymentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Delegates with userState null; call the seven-argument overload to tag a call.
            this.OrganizationPaymentMethods_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void OrganizationPaymentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is built on the first async call and kept in the field for reuse.
            if ((this.OrganizationPaymentMethods_exOperationCompleted == null)) {
                this.OrganizationPaymentMethods_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationPaymentMethods_exOperationCompleted);
            }
            // Errors are not thrown here; they come back later through the Error of the
            // completion.
            this.InvokeAsync("OrganizationPaymentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrganizationPaymentMethods_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Callback for OrganizationPaymentMethods_exAsync that forwards the outcome to its
        /// Completed event.
        /// </summary>
        private void OnOrganizationPaymentMethods_exOperationCompleted(object arg) {
            // Skipped entirely when no handler is attached.
            if ((this.OrganizationPaymentMethods_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands the raw results over unchanged, so the subscriber has to check Error and
                // Cancelled before reading any result.
                this.OrganizationPaymentMethods_exCompleted(this, new OrganizationPaymentMethods_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsSetRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsSetRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket-based form of GoodsSetRelations; the synchronous call blocks the calling
            // thread for the whole round trip.
            object[] results = this.Invoke("GoodsSetRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply XML replaces XmlOut; if the call throws, XmlOut keeps its old value
            // because this line is never reached.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsSetRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards to the full overload with a null userState.
            this.GoodsSetRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsSetRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // A single cached SendOrPostCallback serves every GoodsSetRelationsAsync call made
            // through this instance.
            if ((this.GoodsSetRelationsOperationCompleted == null)) {
                this.GoodsSetRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsSetRelationsOperationCompleted);
            }
            // Starts the request and returns at once; the completion runs
            // OnGoodsSetRelationsOperationCompleted.
            this.InvokeAsync("GoodsSetRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsSetRelationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for GoodsSetRelationsAsync.
        /// </summary>
        private void OnGoodsSetRelationsOperationCompleted(object arg) {
            // A missing subscriber means the result is discarded.
            if ((this.GoodsSetRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes this proxy as sender and copies the four completion values into the typed
                // event args.
                this.GoodsSetRelationsCompleted(this, new GoodsSetRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsSetRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsSetRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password form of GoodsSetRelations; the six array entries must stay in
            // parameter order.
            object[] results = this.Invoke("GoodsSetRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Reads the first returned value into XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsSetRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload of GoodsSetRelations_exAsync.
            this.GoodsSetRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsSetRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the delegate only if an earlier call has not done so already.
            if ((this.GoodsSetRelations_exOperationCompleted == null)) {
                this.GoodsSetRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsSetRelations_exOperationCompleted);
            }
            // The reply XML arrives only in the Completed event, since XmlOut here is an ordinary
            // input parameter.
            this.InvokeAsync("GoodsSetRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsSetRelations_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GoodsSetRelations_exCompleted when a GoodsSetRelations_exAsync call finishes,
        /// fails or is cancelled.
        /// </summary>
        private void OnGoodsSetRelations_exOperationCompleted(object arg) {
            // Nothing happens without a subscriber.
            if ((this.GoodsSetRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, Cancelled and UserState pass through unchanged next to the result array.
                this.GoodsSetRelations_exCompleted(this, new GoodsSetRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsSetItemGroups", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsSetItemGroups(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Sends Ticket, ExtAppID, PortalVersion, XmlIn and the current XmlOut; the name string
            // must match this method for the proxy to find its metadata.
            object[] results = this.Invoke("GoodsSetItemGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The first returned value becomes the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsSetItemGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Overload without userState, forwarding null.
            this.GoodsSetItemGroupsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsSetItemGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached callback field avoids creating a new delegate on each async call.
            if ((this.GoodsSetItemGroupsOperationCompleted == null)) {
                this.GoodsSetItemGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsSetItemGroupsOperationCompleted);
            }
            // Returns immediately; OnGoodsSetItemGroupsOperationCompleted receives the outcome
            // later.
            this.InvokeAsync("GoodsSetItemGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsSetItemGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for GoodsSetItemGroupsAsync.
        /// </summary>
        private void OnGoodsSetItemGroupsOperationCompleted(object arg) {
            // Results of an unobserved call are dropped.
            if ((this.GoodsSetItemGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds the typed event args from the completion values and raises the event with
                // this proxy as sender.
                this.GoodsSetItemGroupsCompleted(this, new GoodsSetItemGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsSetItemGroups_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsSetItemGroups_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential-based form: User and Password take the place of Ticket at the front of
            // the argument array.
            object[] results = this.Invoke("GoodsSetItemGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Stores the first returned value in XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsSetItemGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with a null userState.
            this.GoodsSetItemGroups_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsSetItemGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is created on first use and reused afterwards.
            if ((this.GoodsSetItemGroups_exOperationCompleted == null)) {
                this.GoodsSetItemGroups_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsSetItemGroups_exOperationCompleted);
            }
            // The server's reply comes back through GoodsSetItemGroups_exCompleted, not through
            // the XmlOut argument.
            this.InvokeAsync("GoodsSetItemGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsSetItemGroups_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Callback that the cached field above points to.
        /// </summary>
        private void OnGoodsSetItemGroups_exOperationCompleted(object arg) {
            // Does nothing when no handler is attached to GoodsSetItemGroups_exCompleted.
            if ((this.GoodsSetItemGroups_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A server fault shows up as Error in these args rather than as an exception.
                this.GoodsSetItemGroups_exCompleted(this, new GoodsSetItemGroups_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#IncompatibleGoods", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void IncompatibleGoods(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Blocking Ticket-based call; the array order Ticket, ExtAppID, PortalVersion, XmlIn,
            // XmlOut must match the signature.
            object[] results = this.Invoke("IncompatibleGoods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Replaces XmlOut with the first returned value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void IncompatibleGoodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState convenience overload.
            this.IncompatibleGoodsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void IncompatibleGoodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Caches the completion delegate for IncompatibleGoodsAsync on first use.
            if ((this.IncompatibleGoodsOperationCompleted == null)) {
                this.IncompatibleGoodsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIncompatibleGoodsOperationCompleted);
            }
            // Starts the call in the background; the completion goes to
            // OnIncompatibleGoodsOperationCompleted.
            this.InvokeAsync("IncompatibleGoods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.IncompatibleGoodsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion of IncompatibleGoodsAsync to its typed event.
        /// </summary>
        private void OnIncompatibleGoodsOperationCompleted(object arg) {
            // Without a subscriber the outcome is discarded.
            if ((this.IncompatibleGoodsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises IncompatibleGoodsCompleted with the raw results and the caller's
                // userState.
                this.IncompatibleGoodsCompleted(this, new IncompatibleGoodsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#IncompatibleGoods_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void IncompatibleGoods_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential-based form of IncompatibleGoods with six positional arguments.
            object[] results = this.Invoke("IncompatibleGoods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The first returned value becomes the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void IncompatibleGoods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null for userState.
            this.IncompatibleGoods_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void IncompatibleGoods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is built once per instance for this operation.
            if ((this.IncompatibleGoods_exOperationCompleted == null)) {
                this.IncompatibleGoods_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIncompatibleGoods_exOperationCompleted);
            }
            // XmlOut is sent as an input value only; the reply is delivered through
            // IncompatibleGoods_exCompleted.
            this.InvokeAsync("IncompatibleGoods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.IncompatibleGoods_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for IncompatibleGoods_exAsync.
        /// </summary>
        private void OnIncompatibleGoods_exOperationCompleted(object arg) {
            // Skipped when no handler is attached.
            if ((this.IncompatibleGoods_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies Results, Error, Cancelled and UserState into the operation's event args
                // type.
                this.IncompatibleGoods_exCompleted(this, new IncompatibleGoods_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAttachmentCodes", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAttachmentCodes(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket-based GoodsAttachmentCodes call that blocks until the reply or an exception.
            object[] results = this.Invoke("GoodsAttachmentCodes", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The first returned value overwrites XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsAttachmentCodesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards to the full overload with null userState.
            this.GoodsAttachmentCodesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsAttachmentCodesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the completion delegate on the first async call only.
            if ((this.GoodsAttachmentCodesOperationCompleted == null)) {
                this.GoodsAttachmentCodesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAttachmentCodesOperationCompleted);
            }
            // Returns at once; OnGoodsAttachmentCodesOperationCompleted receives the result.
            this.InvokeAsync("GoodsAttachmentCodes", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAttachmentCodesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GoodsAttachmentCodesCompleted for calls started by GoodsAttachmentCodesAsync.
        /// </summary>
        private void OnGoodsAttachmentCodesOperationCompleted(object arg) {
            // An unobserved completion is dropped without trace.
            if ((this.GoodsAttachmentCodesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The subscriber must check Error and Cancelled before using the results.
                this.GoodsAttachmentCodesCompleted(this, new GoodsAttachmentCodesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAttachmentCodes_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAttachmentCodes_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password form with six arguments in signature order.
            object[] results = this.Invoke("GoodsAttachmentCodes_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Copies the first returned value into XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsAttachmentCodes_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload.
            this.GoodsAttachmentCodes_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsAttachmentCodes_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached delegate is shared by every GoodsAttachmentCodes_exAsync call on this
            // instance.
            if ((this.GoodsAttachmentCodes_exOperationCompleted == null)) {
                this.GoodsAttachmentCodes_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAttachmentCodes_exOperationCompleted);
            }
            // The reply arrives through GoodsAttachmentCodes_exCompleted; XmlOut here only feeds
            // the request.
            this.InvokeAsync("GoodsAttachmentCodes_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAttachmentCodes_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for GoodsAttachmentCodes_exAsync.
        /// </summary>
        private void OnGoodsAttachmentCodes_exOperationCompleted(object arg) {
            // Does nothing without a subscriber.
            if ((this.GoodsAttachmentCodes_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the completion values on unchanged, with this proxy as sender.
                this.GoodsAttachmentCodes_exCompleted(this, new GoodsAttachmentCodes_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#RequestsInformation", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void RequestsInformation(string Ticket, string Version, string XmlIn, ref string XmlOut) {
            // Unlike the operations above, this one sends only Ticket, Version, XmlIn and XmlOut,
            // four entries in that order, with no ExtAppID or PortalVersion.
            object[] results = this.Invoke("RequestsInformation", new object[] {
                        Ticket,
                        Version,
                        XmlIn,
                        XmlOut});
            // The first returned value becomes the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RequestsInformationAsync(string Ticket, string Version, string XmlIn, string XmlOut) {
            // Four-argument overload forwarding a null userState.
            this.RequestsInformationAsync(Ticket, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void RequestsInformationAsync(string Ticket, string Version, string XmlIn, string XmlOut, object userState) {
            // Caches the delegate that routes completions to
            // OnRequestsInformationOperationCompleted.
            if ((this.RequestsInformationOperationCompleted == null)) {
                this.RequestsInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestsInformationOperationCompleted);
            }
            // The array has four entries, matching the synchronous RequestsInformation signature
            // that supplies the metadata.
            this.InvokeAsync("RequestsInformation", new object[] {
                        Ticket,
                        Version,
                        XmlIn,
                        XmlOut}, this.RequestsInformationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises RequestsInformationCompleted when a RequestsInformationAsync call ends.
        /// </summary>
        private void OnRequestsInformationOperationCompleted(object arg) {
            // Discards the outcome when no handler is attached.
            if ((this.RequestsInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The results, error, cancel flag and userState go into the typed args unchanged.
                this.RequestsInformationCompleted(this, new RequestsInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#RequestsInformation_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void RequestsInformation_ex(string User, string Password, string Version, string XmlIn, ref string XmlOut) {
            // Sends User, Password, Version, XmlIn and XmlOut: five entries, with no ExtAppID or
            // PortalVersion.
            object[] results = this.Invoke("RequestsInformation_ex", new object[] {
                        User,
                        Password,
                        Version,
                        XmlIn,
                        XmlOut});
            // Replaces XmlOut with the first returned value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void RequestsInformation_exAsync(string User, string Password, string Version, string XmlIn, string XmlOut) {
            // Forwards with userState null.
            this.RequestsInformation_exAsync(User, Password, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void RequestsInformation_exAsync(string User, string Password, string Version, string XmlIn, string XmlOut, object userState) {
            // Builds the callback once and keeps it for later RequestsInformation_exAsync calls.
            if ((this.RequestsInformation_exOperationCompleted == null)) {
                this.RequestsInformation_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestsInformation_exOperationCompleted);
            }
            // Returns at once; the result arrives through RequestsInformation_exCompleted.
            this.InvokeAsync("RequestsInformation_ex", new object[] {
                        User,
                        Password,
                        Version,
                        XmlIn,
                        XmlOut}, this.RequestsInformation_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Callback the cached field points to for RequestsInformation_exAsync.
        /// </summary>
        private void OnRequestsInformation_exOperationCompleted(object arg) {
            // No subscriber means no notification and no error.
            if ((this.RequestsInformation_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion values in the operation's own event args type.
                this.RequestsInformation_exCompleted(this, new RequestsInformation_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ExternalLoginRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ExternalLoginRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket-based ExternalLoginRelations call with the usual five positional arguments.
            object[] results = this.Invoke("ExternalLoginRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The first returned value overwrites XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExternalLoginRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload.
            this.ExternalLoginRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ExternalLoginRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the delegate on first use only.
            if ((this.ExternalLoginRelationsOperationCompleted == null)) {
                this.ExternalLoginRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExternalLoginRelationsOperationCompleted);
            }
            // Background call; completion goes to OnExternalLoginRelationsOperationCompleted.
            this.InvokeAsync("ExternalLoginRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ExternalLoginRelationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion of ExternalLoginRelationsAsync to its event.
        /// </summary>
        private void OnExternalLoginRelationsOperationCompleted(object arg) {
            // Results are lost if nobody has subscribed.
            if ((this.ExternalLoginRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises ExternalLoginRelationsCompleted with this proxy as sender.
                this.ExternalLoginRelationsCompleted(this, new ExternalLoginRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ExternalLoginRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ExternalLoginRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password form; its six arguments must stay in signature order for the RPC
            // mapping.
            object[] results = this.Invoke("ExternalLoginRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Stores the first returned value in XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ExternalLoginRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null for userState.
            this.ExternalLoginRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ExternalLoginRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is reused by every later call once it has been created.
            if ((this.ExternalLoginRelations_exOperationCompleted == null)) {
                this.ExternalLoginRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExternalLoginRelations_exOperationCompleted);
            }
            // The reply arrives only through ExternalLoginRelations_exCompleted.
            this.InvokeAsync("ExternalLoginRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ExternalLoginRelations_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for ExternalLoginRelations_exAsync.
        /// </summary>
        private void OnExternalLoginRelations_exOperationCompleted(object arg) {
            // Skipped without a subscriber.
            if ((this.ExternalLoginRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled come through as they are, so faults do not throw here.
                this.ExternalLoginRelations_exCompleted(this, new ExternalLoginRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseCreateOrder", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseCreateOrder(string Ticket, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Sends Ticket, NDN, Version, XmlIn and XmlOut in that order; NDN takes the slot that
            // ExtAppID holds in most other operations.
            object[] results = this.Invoke("LicenseCreateOrder", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // The first returned value becomes the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseCreateOrderAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut) {
            // Forwards to the full overload with null userState.
            this.LicenseCreateOrderAsync(Ticket, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseCreateOrderAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // The completion delegate for LicenseCreateOrderAsync is created once.
            if ((this.LicenseCreateOrderOperationCompleted == null)) {
                this.LicenseCreateOrderOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseCreateOrderOperationCompleted);
            }
            // Returns at once; OnLicenseCreateOrderOperationCompleted receives the outcome.
            this.InvokeAsync("LicenseCreateOrder", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseCreateOrderOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises LicenseCreateOrderCompleted when the async call ends.
        /// </summary>
        private void OnLicenseCreateOrderOperationCompleted(object arg) {
            // No handler means the result is dropped.
            if ((this.LicenseCreateOrderCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the four completion values into the typed event args.
                this.LicenseCreateOrderCompleted(this, new LicenseCreateOrderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseCreateOrder_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseCreateOrder_ex(string User, string Password, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Credential-based form with six arguments: User, Password, NDN, Version, XmlIn and
            // the current XmlOut.
            object[] results = this.Invoke("LicenseCreateOrder_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // Replaces XmlOut with the first returned value; on an exception it keeps its old
            // value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseCreateOrder_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut) {
            // Null userState convenience overload.
            this.LicenseCreateOrder_exAsync(User, Password, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseCreateOrder_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // Caches the completion delegate on the first call for this instance.
            if ((this.LicenseCreateOrder_exOperationCompleted == null)) {
                this.LicenseCreateOrder_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseCreateOrder_exOperationCompleted);
            }
            // The reply reaches the caller only through LicenseCreateOrder_exCompleted, since
            // XmlOut is passed by value here.
            this.InvokeAsync("LicenseCreateOrder_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseCreateOrder_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for LicenseCreateOrder_exAsync, the last operation of this part of
        /// the class.
        /// </summary>
        private void OnLicenseCreateOrder_exOperationCompleted(object arg) {
            // Does nothing when no handler is attached.
            if ((this.LicenseCreateOrder_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the event with the raw results; subscribers check Error and Cancelled
                // first.
                this.LicenseCreateOrder_exCompleted(this, new LicenseCreateOrder_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
