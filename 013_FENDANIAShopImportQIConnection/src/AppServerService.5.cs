#pragma warning disable 1591

namespace FENDANIA.Shop.Import.QIConnection {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public void GoodsKeywordsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // A null userState makes the completion event report UserState as null, so a handler
            // cannot use it to tell two concurrent GoodsKeywords calls apart. The XmlOut passed
            // here is only sent as request content, and the reply never comes back through this
            // argument.
            this.GoodsKeywordsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsKeywordsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is built on the first async GoodsKeywords call and kept in the field,
            // so later calls on the same proxy reuse it instead of allocating a new one each time.
            if ((this.GoodsKeywordsOperationCompleted == null)) {
                // InvokeAsync later calls this delegate through the synchronization context that
                // was current when the call started. In a UI application, the completion handler
                // therefore runs on the UI thread.
                this.GoodsKeywordsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsKeywordsOperationCompleted);
            }
            // The name string must match a proxy method that carries the SoapRpcMethod attribute,
            // because the framework reads the SOAPAction and namespaces from that attribute. The
            // array lists the arguments in that method's parameter order, five entries with XmlOut
            // last. The call returns before the server replies.
            this.InvokeAsync("GoodsKeywords", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsKeywordsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once for each finished GoodsKeywords async call, whether the call succeeded, failed
        /// or was cancelled.
        /// </summary>
        private void OnGoodsKeywordsOperationCompleted(object arg) {
            // With no subscriber, the outcome is dropped here, including any server fault or
            // transport error, so nothing reaches the caller.
            if ((this.GoodsKeywordsCompleted != null)) {
                // The completion data arrives typed as object because SendOrPostCallback takes a
                // single object argument.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results holds the reply's out values in parameter order, with XmlOut at index 0
                // after a success. Error, Cancelled and UserState pass through unchanged, so a
                // subscriber should check Error and Cancelled before reading the result.
                this.GoodsKeywordsCompleted(this, new GoodsKeywordsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsKeywords_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsKeywords_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Invoke finds the SOAPAction and the request and response namespaces by this name,
            // from the SoapRpcMethod attribute above. The action sits under urn:TELVINIA.AppServer
            // while the namespaces are urn:AppServer, and the server must accept both exactly as
            // written. Only User and Password identify the caller here, with no session ticket.
            object[] results = this.Invoke("GoodsKeywords_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Invoke returns the reply's out values in parameter order, and the method returns
            // void, so index 0 is the ref parameter XmlOut. Whatever the caller passed in, for
            // example an empty string, is sent with the request and then overwritten with the
            // server's reply text. If Invoke throws on a fault or a network error, this line is
            // never reached and XmlOut keeps the caller's value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsKeywords_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Same shape as the ticket-based overload above: it passes a null userState, so the
            // completion event cannot be matched to this particular call by its state.
            this.GoodsKeywords_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsKeywords_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // This field is separate from the GoodsKeywords one, so each operation keeps its own
            // callback and raises its own completion event.
            if ((this.GoodsKeywords_exOperationCompleted == null)) {
                this.GoodsKeywords_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsKeywords_exOperationCompleted);
            }
            // User and Password go first, ahead of ExtAppID, PortalVersion, XmlIn and XmlOut. The
            // order must match GoodsKeywords_ex, the method whose attribute InvokeAsync looks up
            // by this name.
            this.InvokeAsync("GoodsKeywords_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsKeywords_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for GoodsKeywords_ex. It receives the same kind of
        /// InvokeCompletedEventArgs as the ticket-based handler, but raises only
        /// GoodsKeywords_exCompleted.
        /// </summary>
        private void OnGoodsKeywords_exOperationCompleted(object arg) {
            // Without a subscriber to GoodsKeywords_exCompleted, the reply, any error and any
            // cancellation go unreported.
            if ((this.GoodsKeywords_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The sender is this proxy, so one handler attached to several proxy instances can
                // tell which one finished.
                this.GoodsKeywords_exCompleted(this, new GoodsKeywords_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsGroupKeywords", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsGroupKeywords(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Blocks the calling thread until the server replies or the proxy's Timeout elapses.
            // Invoke raises a WebException on a timeout or transport failure and a SoapException
            // when the server answers with a fault. The request goes to the endpoint held in the
            // proxy's Url property.
            object[] results = this.Invoke("GoodsGroupKeywords", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Replaced only after a normal reply. On any exception from Invoke, the caller's
            // XmlOut stays as it was.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsGroupKeywordsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Convenience overload. GoodsGroupKeywords results come back only through
            // GoodsGroupKeywordsCompleted, never through the XmlOut argument given here.
            this.GoodsGroupKeywordsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsGroupKeywordsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The lazy check keeps a single SendOrPostCallback for this operation for the life of
            // the proxy instance.
            if ((this.GoodsGroupKeywordsOperationCompleted == null)) {
                this.GoodsGroupKeywordsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsGroupKeywordsOperationCompleted);
            }
            // Starts the request and returns at once. If CancelAsync is called with the same
            // userState before the reply arrives, the handler reports Cancelled instead of
            // results.
            this.InvokeAsync("GoodsGroupKeywords", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsGroupKeywordsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Bridges the untyped framework callback to the typed GoodsGroupKeywordsCompleted event.
        /// </summary>
        private void OnGoodsGroupKeywordsOperationCompleted(object arg) {
            // Checking for subscribers first means no event args object is built when nobody
            // listens.
            if ((this.GoodsGroupKeywordsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The constructor receives all four completion values, so Error and Cancelled stay
                // visible to the subscriber next to the raw Results array.
                this.GoodsGroupKeywordsCompleted(this, new GoodsGroupKeywordsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsGroupKeywords_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsGroupKeywords_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential-based counterpart of GoodsGroupKeywords. Invoke matches these six values
            // to the method's parameters by position, so the order here must follow the signature
            // above.
            object[] results = this.Invoke("GoodsGroupKeywords_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Reached only when Invoke returned normally. Index 0 is XmlOut because the remote
            // method has no return value of its own.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsGroupKeywords_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes a null userState. Use the seven-argument overload to correlate results or to
            // cancel one specific call with CancelAsync.
            this.GoodsGroupKeywords_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsGroupKeywords_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The first call creates the delegate; every later GoodsGroupKeywords_ex async call
            // reuses it.
            if ((this.GoodsGroupKeywords_exOperationCompleted == null)) {
                this.GoodsGroupKeywords_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsGroupKeywords_exOperationCompleted);
            }
            // The string selects GoodsGroupKeywords_ex and its SoapRpcMethod attribute at run
            // time. The compiler does not check the name, so it must be kept in step with the
            // method name when either changes.
            this.InvokeAsync("GoodsGroupKeywords_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsGroupKeywords_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the framework's completion data into GoodsGroupKeywords_exCompletedEventArgs
        /// for subscribers.
        /// </summary>
        private void OnGoodsGroupKeywords_exOperationCompleted(object arg) {
            // An unsubscribed event means the reply is discarded after the request has already run
            // on the server.
            if ((this.GoodsGroupKeywords_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is handed on as the raw object array, and XmlOut sits at index 0 when
                // Error is null and Cancelled is false.
                this.GoodsGroupKeywords_exCompleted(this, new GoodsGroupKeywords_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskImportances", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskImportances(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket-based call. The Ticket string is sent first, ahead of ExtAppID and
            // PortalVersion, with the request XML in XmlIn.
            object[] results = this.Invoke("HelpDeskImportances", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // On success XmlOut now holds the reply. The caller's original XmlOut was also sent,
            // because a ref parameter is serialized in both directions.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskImportancesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with a null userState to the overload that does the work.
            this.HelpDeskImportancesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskImportancesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One callback per operation: HelpDeskImportances has its own field and its own
            // handler below.
            if ((this.HelpDeskImportancesOperationCompleted == null)) {
                this.HelpDeskImportancesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskImportancesOperationCompleted);
            }
            // Argument order matches HelpDeskImportances: Ticket, ExtAppID, PortalVersion, XmlIn,
            // XmlOut.
            this.InvokeAsync("HelpDeskImportances", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskImportancesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called through the captured synchronization context once the HelpDeskImportances request
        /// completes or fails.
        /// </summary>
        private void OnHelpDeskImportancesOperationCompleted(object arg) {
            if ((this.HelpDeskImportancesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers read the outcome from the typed args; when Error is set, Results
                // carries no usable XmlOut.
                this.HelpDeskImportancesCompleted(this, new HelpDeskImportancesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskImportances_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskImportances_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Same remote data as HelpDeskImportances, but the caller is identified by User and
            // Password in the request body instead of a Ticket. Six values, in signature order.
            object[] results = this.Invoke("HelpDeskImportances_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Overwrites XmlOut with the reply string. The assignment follows Invoke, so a thrown
            // exception leaves the caller's variable untouched.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskImportances_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState: the completion event carries no marker tying it to this call.
            this.HelpDeskImportances_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskImportances_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily created and kept, so repeated HelpDeskImportances_ex async calls share one
            // delegate.
            if ((this.HelpDeskImportances_exOperationCompleted == null)) {
                this.HelpDeskImportances_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskImportances_exOperationCompleted);
            }
            // Returns immediately, and the reply arrives later through
            // OnHelpDeskImportances_exOperationCompleted.
            this.InvokeAsync("HelpDeskImportances_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskImportances_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Unpacks the completion data for HelpDeskImportances_ex and raises its event.
        /// </summary>
        private void OnHelpDeskImportances_exOperationCompleted(object arg) {
            if ((this.HelpDeskImportances_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // UserState is echoed back exactly as given to InvokeAsync, or as null when the
                // five-argument overload was used.
                this.HelpDeskImportances_exCompleted(this, new HelpDeskImportances_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskProducts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskProducts(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Synchronous ticket-based call. It blocks until reply, fault or timeout, and the
            // endpoint is the proxy's Url.
            object[] results = this.Invoke("HelpDeskProducts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The element at index 0 is the returned XmlOut; it is the only value in the results
            // array because there is no return value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskProductsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Shorter overload, with a null userState passed on.
            this.HelpDeskProductsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskProductsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Created on first use only; later calls find the field already set.
            if ((this.HelpDeskProductsOperationCompleted == null)) {
                this.HelpDeskProductsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskProductsOperationCompleted);
            }
            // The five values are sent in HelpDeskProducts parameter order, XmlOut included, even
            // though its reply is delivered only to the completion event.
            this.InvokeAsync("HelpDeskProducts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskProductsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs for every finished HelpDeskProducts async call, including failed and cancelled
        /// ones.
        /// </summary>
        private void OnHelpDeskProductsOperationCompleted(object arg) {
            if ((this.HelpDeskProductsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the untyped results for HelpDeskProductsCompleted subscribers, keeping
                // Error and Cancelled alongside them.
                this.HelpDeskProductsCompleted(this, new HelpDeskProductsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskProducts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskProducts_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential-based variant. User and Password precede the shared ExtAppID,
            // PortalVersion, XmlIn and XmlOut arguments.
            object[] results = this.Invoke("HelpDeskProducts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Reached only on a normal reply, so XmlOut changes only when the server answered
            // without a fault.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskProducts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState, so the caller cannot cancel this particular request by state.
            this.HelpDeskProducts_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskProducts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // This field belongs only to HelpDeskProducts_ex; sharing another operation's callback
            // would raise the wrong event.
            if ((this.HelpDeskProducts_exOperationCompleted == null)) {
                this.HelpDeskProducts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskProducts_exOperationCompleted);
            }
            // The name string must equal HelpDeskProducts_ex so the framework finds its
            // SoapRpcMethod attribute.
            this.InvokeAsync("HelpDeskProducts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskProducts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Turns the completion of a HelpDeskProducts_ex call into a HelpDeskProducts_exCompleted
        /// event.
        /// </summary>
        private void OnHelpDeskProducts_exOperationCompleted(object arg) {
            // Without a subscriber, errors from this call are swallowed here.
            if ((this.HelpDeskProducts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The proxy itself is the sender, and the typed args carry the raw Results array
                // with XmlOut at index 0.
                this.HelpDeskProducts_exCompleted(this, new HelpDeskProducts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskTopics", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskTopics(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Blocks the calling thread; a caller on a UI thread freezes until HelpDeskTopics
            // answers or Timeout expires.
            object[] results = this.Invoke("HelpDeskTopics", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 holds XmlOut, since the only out value of this void method is its ref
            // parameter.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskTopicsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState; completion still reaches HelpDeskTopicsCompleted.
            this.HelpDeskTopicsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskTopicsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is built once per proxy instance and reused for later HelpDeskTopics
            // async calls.
            if ((this.HelpDeskTopicsOperationCompleted == null)) {
                this.HelpDeskTopicsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskTopicsOperationCompleted);
            }
            // Returns before the request completes; the result, error or cancellation arrives
            // through the handler below.
            this.InvokeAsync("HelpDeskTopics", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskTopicsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handler for HelpDeskTopics completions, whatever their outcome.
        /// </summary>
        private void OnHelpDeskTopicsOperationCompleted(object arg) {
            if ((this.HelpDeskTopicsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds HelpDeskTopicsCompletedEventArgs from the four completion values and
                // raises the event with this proxy as sender.
                this.HelpDeskTopicsCompleted(this, new HelpDeskTopicsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskTopics_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskTopics_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Six values, with User and Password first. Invoke pairs them with the signature by
            // position.
            object[] results = this.Invoke("HelpDeskTopics_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // XmlOut takes the server's reply text; the value the caller passed was sent with the
            // request and is now replaced.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskTopics_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards to the seven-argument overload with no userState.
            this.HelpDeskTopics_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskTopics_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Reused after the first HelpDeskTopics_ex async call.
            if ((this.HelpDeskTopics_exOperationCompleted == null)) {
                this.HelpDeskTopics_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskTopics_exOperationCompleted);
            }
            // Begins the HelpDeskTopics_ex request asynchronously; userState comes back unchanged
            // in the completion event.
            this.InvokeAsync("HelpDeskTopics_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskTopics_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Dispatches HelpDeskTopics_ex completions to their typed event.
        /// </summary>
        private void OnHelpDeskTopics_exOperationCompleted(object arg) {
            if ((this.HelpDeskTopics_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled pass through unchanged, so subscribers can tell a failed
                // call from an empty reply.
                this.HelpDeskTopics_exCompleted(this, new HelpDeskTopics_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskContracts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskContracts(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket-based call that blocks until the server answers. Invoke throws on a SOAP
            // fault or transport failure.
            object[] results = this.Invoke("HelpDeskContracts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Assigned only after Invoke returns without throwing.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskContractsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState passed to the full overload.
            this.HelpDeskContractsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskContractsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Separate lazily created callback for HelpDeskContracts.
            if ((this.HelpDeskContractsOperationCompleted == null)) {
                this.HelpDeskContractsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskContractsOperationCompleted);
            }
            // Ticket, ExtAppID, PortalVersion, XmlIn and XmlOut are sent in the order of
            // HelpDeskContracts.
            this.InvokeAsync("HelpDeskContracts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskContractsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for HelpDeskContracts async calls.
        /// </summary>
        private void OnHelpDeskContractsOperationCompleted(object arg) {
            if ((this.HelpDeskContractsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises HelpDeskContractsCompleted with the raw results array, in which XmlOut is
                // the first and only element on success.
                this.HelpDeskContractsCompleted(this, new HelpDeskContractsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskContracts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskContracts_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Same call as HelpDeskContracts, with User and Password in place of Ticket.
            object[] results = this.Invoke("HelpDeskContracts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 of the results is the ref XmlOut, so the caller's variable now holds the
            // reply.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskContracts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // No userState, so the completion cannot be correlated with this call.
            this.HelpDeskContracts_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskContracts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Built once and reused for every later HelpDeskContracts_ex async call on this proxy.
            if ((this.HelpDeskContracts_exOperationCompleted == null)) {
                this.HelpDeskContracts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskContracts_exOperationCompleted);
            }
            // The operation name selects the HelpDeskContracts_ex attribute. The argument array
            // follows that method's six-parameter order.
            this.InvokeAsync("HelpDeskContracts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskContracts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion data and raises HelpDeskContracts_exCompleted.
        /// </summary>
        private void OnHelpDeskContracts_exOperationCompleted(object arg) {
            if ((this.HelpDeskContracts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // This proxy is passed as sender, alongside Results, Error, Cancelled and
                // UserState.
                this.HelpDeskContracts_exCompleted(this, new HelpDeskContracts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskProductVersions", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskProductVersions(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Blocking ticket-based request, governed by the proxy's Timeout and sent to its Url.
            object[] results = this.Invoke("HelpDeskProductVersions", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // XmlOut is replaced by the reply. On a thrown exception this line is skipped and the
            // caller's value stays.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskProductVersionsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Shorter overload passing a null userState.
            this.HelpDeskProductVersionsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskProductVersionsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The first HelpDeskProductVersions async call creates the callback; later calls reuse
            // it.
            if ((this.HelpDeskProductVersionsOperationCompleted == null)) {
                this.HelpDeskProductVersionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskProductVersionsOperationCompleted);
            }
            // Sent in the parameter order of HelpDeskProductVersions, with XmlOut last.
            this.InvokeAsync("HelpDeskProductVersions", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskProductVersionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when a HelpDeskProductVersions request completes, fails or is cancelled.
        /// </summary>
        private void OnHelpDeskProductVersionsOperationCompleted(object arg) {
            if ((this.HelpDeskProductVersionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results holds XmlOut at index 0 after a successful reply.
                this.HelpDeskProductVersionsCompleted(this, new HelpDeskProductVersionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskProductVersions_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskProductVersions_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of HelpDeskProductVersions. Six positional values, User and Password
            // first.
            object[] results = this.Invoke("HelpDeskProductVersions_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Changed only on a normal reply, to the server's XmlOut text.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskProductVersions_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState forwarded.
            this.HelpDeskProductVersions_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskProductVersions_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily initialised once per proxy instance.
            if ((this.HelpDeskProductVersions_exOperationCompleted == null)) {
                this.HelpDeskProductVersions_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskProductVersions_exOperationCompleted);
            }
            // Returns at once; the outcome goes to OnHelpDeskProductVersions_exOperationCompleted.
            this.InvokeAsync("HelpDeskProductVersions_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskProductVersions_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handler for HelpDeskProductVersions_ex completions.
        /// </summary>
        private void OnHelpDeskProductVersions_exOperationCompleted(object arg) {
            if ((this.HelpDeskProductVersions_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes all four completion values on, so subscribers must check Error before
                // using the results.
                this.HelpDeskProductVersions_exCompleted(this, new HelpDeskProductVersions_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskDevices", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskDevices(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Synchronous ticket-based call that waits for a reply, a fault or the timeout.
            object[] results = this.Invoke("HelpDeskDevices", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The results array's first element is the ref XmlOut, because the method has no
            // return value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskDevicesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Delegates to the full overload with a null userState.
            this.HelpDeskDevicesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskDevicesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One callback field per operation keeps completions routed to
            // HelpDeskDevicesCompleted.
            if ((this.HelpDeskDevicesOperationCompleted == null)) {
                this.HelpDeskDevicesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskDevicesOperationCompleted);
            }
            // Five values in HelpDeskDevices parameter order; the call does not wait for the
            // server.
            this.InvokeAsync("HelpDeskDevices", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskDevicesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for HelpDeskDevices async calls.
        /// </summary>
        private void OnHelpDeskDevicesOperationCompleted(object arg) {
            if ((this.HelpDeskDevicesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised with this proxy as sender and XmlOut at index 0 of Results on success.
                this.HelpDeskDevicesCompleted(this, new HelpDeskDevicesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskDevices_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskDevices_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password replace Ticket. The remaining four arguments match the
            // ticket-based call.
            object[] results = this.Invoke("HelpDeskDevices_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Reached only after a normal reply; XmlOut then holds the server's text.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskDevices_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState forwarded.
            this.HelpDeskDevices_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskDevices_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Created on the first HelpDeskDevices_ex async call and kept afterwards.
            if ((this.HelpDeskDevices_exOperationCompleted == null)) {
                this.HelpDeskDevices_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskDevices_exOperationCompleted);
            }
            // The name string must equal HelpDeskDevices_ex for the framework to find that
            // method's SOAP metadata.
            this.InvokeAsync("HelpDeskDevices_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskDevices_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Routes HelpDeskDevices_ex completions to their typed event.
        /// </summary>
        private void OnHelpDeskDevices_exOperationCompleted(object arg) {
            if ((this.HelpDeskDevices_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args expose Error, Cancelled and UserState alongside the raw Results
                // array.
                this.HelpDeskDevices_exCompleted(this, new HelpDeskDevices_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskAttachments", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskAttachments(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Blocking ticket-based call; Invoke throws on a fault, a timeout or a connection
            // failure.
            object[] results = this.Invoke("HelpDeskAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // XmlOut becomes the reply text, taken from index 0 of the results.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with a null userState.
            this.HelpDeskAttachmentsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily created callback, specific to HelpDeskAttachments.
            if ((this.HelpDeskAttachmentsOperationCompleted == null)) {
                this.HelpDeskAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskAttachmentsOperationCompleted);
            }
            // Sent in HelpDeskAttachments parameter order; the reply comes back through the
            // handler below.
            this.InvokeAsync("HelpDeskAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskAttachmentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once for each finished HelpDeskAttachments async call.
        /// </summary>
        private void OnHelpDeskAttachmentsOperationCompleted(object arg) {
            if ((this.HelpDeskAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises HelpDeskAttachmentsCompleted with all four completion values, so a
                // failure still reaches subscribers through Error.
                this.HelpDeskAttachmentsCompleted(this, new HelpDeskAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskAttachments_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskAttachments_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential variant of HelpDeskAttachments. Six values, with User and Password first.
            object[] results = this.Invoke("HelpDeskAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Overwrites the caller's XmlOut only after Invoke returns without throwing.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes a null userState to the seven-argument overload, so the completion event
            // carries no marker for this call.
            this.HelpDeskAttachments_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
    }
}

#pragma warning restore 1591
