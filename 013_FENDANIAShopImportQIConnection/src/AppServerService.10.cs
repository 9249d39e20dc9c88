/*
 * Wraps a remote SOAP application server as typed calls that each send an XML string in and get an
 * XML string back. Every blocking operation calls Invoke and copies the server's reply into the
 * caller's ref XmlOut argument. Every matching Async method calls InvokeAsync instead, and a
 * private handler later raises a completion event with the results. Each operation comes in two
 * forms: one identified by a Ticket, and an _ex form that takes User and Password in its place,
 * with ExtAppID, PortalVersion and XmlIn shared by both. The async forms create one callback
 * delegate per operation on first use and keep it in a field for later calls.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateOrder", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateOrder(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Invoke sends the array as the RPC parameters in the order given, so the positions
            // must match this method's parameter list. The string must be this method's own name,
            // because the proxy looks up the SOAP attribute by that name; renaming the method
            // without changing the string breaks the call. Because XmlOut is a ref parameter, its
            // current value is sent to the server too.
            object[] results = this.Invoke("CreateOrder", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // With a void return, the reply array holds only the ref parameter, so index 0 is the
            // new XmlOut. For example, a caller passing XmlOut = "" gets the server's reply text
            // back in the same variable. If Invoke throws on a SOAP fault, this line is skipped
            // and the caller's XmlOut keeps its old value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateOrderAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with a null userState, so the completion event carries no state that could
            // tell this call apart from other CreateOrder calls still pending.
            this.CreateOrderAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void CreateOrderAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The callback delegate is built only on the first async call and then reused by every
            // later CreateOrderAsync call on this instance.
            if ((this.CreateOrderOperationCompleted == null)) {
                this.CreateOrderOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateOrderOperationCompleted);
            }
            // InvokeAsync returns at once, and the reply later arrives through the stored
            // callback, posted to the synchronization context that was current when this call
            // started, such as a UI thread. The async form has no ref parameter, so XmlOut is only
            // sent; the reply has to be read from the completion event's results.
            this.InvokeAsync("CreateOrder", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.CreateOrderOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs on the context captured by InvokeAsync and turns the framework's generic completion
        /// data into this operation's own event.
        /// </summary>
        private void OnCreateOrderOperationCompleted(object arg) {
            // With no handler attached, the reply, any Error and the Cancelled flag are all
            // dropped, so a caller must subscribe before calling CreateOrderAsync.
            if ((this.CreateOrderCompleted != null)) {
                // InvokeAsync posts an InvokeCompletedEventArgs to the callback it was given, so
                // this cast matches the delegate created in CreateOrderAsync.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed on, so the handler sees the
                // same userState that was given to CreateOrderAsync and the reply array whose
                // index 0 the blocking form reads.
                this.CreateOrderCompleted(this, new CreateOrderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateOrder_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateOrder_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Same RPC shape as the Ticket form but with six parts: User and Password take
            // Ticket's place, and both travel in the SOAP body as ordinary string parameters. The
            // order User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut must match the
            // signature above.
            object[] results = this.Invoke("CreateOrder_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // XmlOut is still the only ref parameter, so six values go out and one comes back at
            // index 0.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateOrder_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // A null userState gives a handler nothing to match this particular call against.
            this.CreateOrder_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void CreateOrder_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // This delegate field is separate from the Ticket form's field, so an _ex completion
            // raises only CreateOrder_exCompleted and never CreateOrderCompleted.
            if ((this.CreateOrder_exOperationCompleted == null)) {
                this.CreateOrder_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateOrder_exOperationCompleted);
            }
            // User and Password are captured in the request array now, so changing the caller's
            // variables after this returns does not affect the call already started.
            this.InvokeAsync("CreateOrder_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.CreateOrder_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called once per finished CreateOrder_ex request, whether it succeeded, failed or was
        /// cancelled.
        /// </summary>
        private void OnCreateOrder_exOperationCompleted(object arg) {
            if ((this.CreateOrder_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // When Error is set, the Results in the args are not a usable reply, so a handler
                // should check Error and Cancelled before reading the XML.
                this.CreateOrder_exCompleted(this, new CreateOrder_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Discounts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Discounts(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Blocks the calling thread until the server answers or the proxy's Timeout elapses.
            // Calling it from a UI thread therefore freezes that thread for the whole round trip;
            // DiscountsAsync avoids this.
            object[] results = this.Invoke("Discounts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply string replaces the caller's XmlOut; a nil reply from the server ends up
            // as null here.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DiscountsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // A convenience overload: it is equivalent to calling the six-argument form with
            // userState = null.
            this.DiscountsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void DiscountsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // A null check, not a lock, guards this field, so it is only a lazy cache of the
            // delegate for OnDiscountsOperationCompleted.
            if ((this.DiscountsOperationCompleted == null)) {
                this.DiscountsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDiscountsOperationCompleted);
            }
            // The operation name passed here selects the same SOAP method and action as the
            // blocking Discounts call, so both forms reach the same server operation.
            this.InvokeAsync("Discounts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DiscountsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Invoked through the SendOrPostCallback, so it receives its data as a plain object that
        /// has to be cast back.
        /// </summary>
        private void OnDiscountsOperationCompleted(object arg) {
            // Only raises DiscountsCompleted when something is subscribed to it.
            if ((this.DiscountsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args wrap the same four values the framework produced, with the reply
                // in Results[0].
                this.DiscountsCompleted(this, new DiscountsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Discounts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Discounts_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Sends the Discounts request under User and Password instead of a Ticket. Apart from
            // those two leading values, the parameters match the Ticket form one for one.
            object[] results = this.Invoke("Discounts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // As with every call in this class, element 0 is the sole ref parameter coming back.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void Discounts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null as the userState, so every call made through this overload looks the
            // same to the handler.
            this.Discounts_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void Discounts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Created once per instance, the delegate is shared by all Discounts_exAsync calls on
            // it.
            if ((this.Discounts_exOperationCompleted == null)) {
                this.Discounts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDiscounts_exOperationCompleted);
            }
            // Supplying a distinct userState through the other overload lets a later
            // CancelAsync(userState) or a completion handler identify this request.
            this.InvokeAsync("Discounts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Discounts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// The completion for Discounts_exAsync, routed here by the delegate stored above.
        /// </summary>
        private void OnDiscounts_exOperationCompleted(object arg) {
            if ((this.Discounts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // UserState is passed back as it was given, which is how concurrent Discounts_ex
                // results can be matched to their requests.
                this.Discounts_exCompleted(this, new Discounts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Configuration", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Configuration(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // For example, Configuration(ticket, appId, version, "<q/>", ref reply) sends five
            // parameters, with reply's current value last, and then blocks for the answer.
            object[] results = this.Invoke("Configuration", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // After a successful call, reply holds the server's string and the old value is gone.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ConfigurationAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // The overload without userState.
            this.ConfigurationAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ConfigurationAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Ensures the completion path for ConfigurationAsync exists before the request is
            // started, since InvokeAsync needs the callback up front.
            if ((this.ConfigurationOperationCompleted == null)) {
                this.ConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConfigurationOperationCompleted);
            }
            // The SOAPAction and the urn:AppServer request namespace come from the attribute on
            // Configuration, looked up by this name.
            this.InvokeAsync("Configuration", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ConfigurationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Translates the framework's completion into ConfigurationCompleted.
        /// </summary>
        private void OnConfigurationOperationCompleted(object arg) {
            if ((this.ConfigurationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Cancelled is true only if the call was cancelled before finishing, and in that
                // case there is no reply to read.
                this.ConfigurationCompleted(this, new ConfigurationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Configuration_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Configuration_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Configuration with a User and Password login; six positional values, in the same
            // order as the method signature.
            object[] results = this.Invoke("Configuration_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The ref XmlOut is overwritten only when Invoke returns normally.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void Configuration_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Delegates to the overload below with userState = null.
            this.Configuration_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void Configuration_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazy creation keeps one delegate per operation instead of a new one for every call.
            if ((this.Configuration_exOperationCompleted == null)) {
                this.Configuration_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnConfiguration_exOperationCompleted);
            }
            // Returns before the server answers; the caller learns the outcome only through
            // Configuration_exCompleted.
            this.InvokeAsync("Configuration_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Configuration_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// The handler for Configuration_ex replies, never used for the Ticket-based Configuration
        /// call.
        /// </summary>
        private void OnConfiguration_exOperationCompleted(object arg) {
            if ((this.Configuration_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds the typed args from the untyped completion data without changing any of
                // the four values.
                this.Configuration_exCompleted(this, new Configuration_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAttachments", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAttachments(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // GoodsAttachments follows the same Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut
            // order as every Ticket-based call here, so one request-building pattern fits all of
            // them.
            object[] results = this.Invoke("GoodsAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The (string) cast requires the reply element to come back as a string, which matches
            // XmlOut's declared type.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with userState null.
            this.GoodsAttachmentsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // First use on this instance stores the delegate, and later calls skip straight to
            // InvokeAsync.
            if ((this.GoodsAttachmentsOperationCompleted == null)) {
                this.GoodsAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAttachmentsOperationCompleted);
            }
            // XmlOut travels as a request value only; the updated value is found in the event's
            // Results, not in any caller variable.
            this.InvokeAsync("GoodsAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAttachmentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Routed here by the GoodsAttachmentsOperationCompleted delegate.
        /// </summary>
        private void OnGoodsAttachmentsOperationCompleted(object arg) {
            if ((this.GoodsAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The reply XML for the handler is Results[0], exactly as in the synchronous
                // GoodsAttachments.
                this.GoodsAttachmentsCompleted(this, new GoodsAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAttachments_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAttachments_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Six values, headed by User and Password, go to GoodsAttachments_ex on the server.
            object[] results = this.Invoke("GoodsAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // One value comes back, the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload.
            this.GoodsAttachments_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Separate from the Ticket form's delegate, so the two attachment calls report through
            // different events.
            if ((this.GoodsAttachments_exOperationCompleted == null)) {
                this.GoodsAttachments_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAttachments_exOperationCompleted);
            }
            // Runs in the background; the calling thread continues at once.
            this.InvokeAsync("GoodsAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAttachments_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called once per completed GoodsAttachments_ex request.
        /// </summary>
        private void OnGoodsAttachments_exOperationCompleted(object arg) {
            if ((this.GoodsAttachments_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the event only after the null check above, so an unsubscribed event never
                // throws here.
                this.GoodsAttachments_exCompleted(this, new GoodsAttachments_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsPrices", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsPrices(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // A blocking price request: the call returns only once the server replies, or throws
            // if the call fails or times out.
            object[] results = this.Invoke("GoodsPrices", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // For example, with XmlOut passed as null, the caller's variable holds the price reply
            // string after this line runs.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsPricesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null for userState.
            this.GoodsPricesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsPricesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The check runs on every call, but the delegate is assigned only while the field is
            // still null.
            if ((this.GoodsPricesOperationCompleted == null)) {
                this.GoodsPricesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsPricesOperationCompleted);
            }
            // The completion will be posted to the context that was current here, so a UI caller
            // gets GoodsPricesCompleted on its own thread.
            this.InvokeAsync("GoodsPrices", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsPricesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the posted argument into the GoodsPrices event.
        /// </summary>
        private void OnGoodsPricesOperationCompleted(object arg) {
            if ((this.GoodsPricesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The handler reads the price reply from Results[0] when Error is null and
                // Cancelled is false.
                this.GoodsPricesCompleted(this, new GoodsPricesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsPrices_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsPrices_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Same prices call, authenticated by name and password; the order must stay as written
            // for positional RPC binding.
            object[] results = this.Invoke("GoodsPrices_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Reads the single returned value into XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsPrices_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Shortcut overload with no state.
            this.GoodsPrices_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsPrices_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One delegate serves all GoodsPrices_ex completions on this proxy instance.
            if ((this.GoodsPrices_exOperationCompleted == null)) {
                this.GoodsPrices_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsPrices_exOperationCompleted);
            }
            // Starts the request and returns without waiting for it.
            this.InvokeAsync("GoodsPrices_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsPrices_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once for each finished GoodsPrices_ex call.
        /// </summary>
        private void OnGoodsPrices_exOperationCompleted(object arg) {
            if ((this.GoodsPrices_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Hands on all four completion values unchanged.
                this.GoodsPrices_exCompleted(this, new GoodsPrices_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#StockLevel", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void StockLevel(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // StockLevel blocks, just like every other non-Async method in this class. For
            // example, XmlIn = "<in/>" and XmlOut = "" send five parameters, the last one empty.
            object[] results = this.Invoke("StockLevel", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // In that example, XmlOut then holds whatever string the server returned for
            // StockLevel.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void StockLevelAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with null as the state.
            this.StockLevelAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void StockLevelAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the stock-level callback on first use only.
            if ((this.StockLevelOperationCompleted == null)) {
                this.StockLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStockLevelOperationCompleted);
            }
            // Any reply, fault or cancellation later reaches StockLevelCompleted through the
            // stored callback.
            this.InvokeAsync("StockLevel", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.StockLevelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion entry point for StockLevelAsync.
        /// </summary>
        private void OnStockLevelOperationCompleted(object arg) {
            if ((this.StockLevelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Reply text is at Results[0]; Error holds the failure instead when the request
                // did not succeed.
                this.StockLevelCompleted(this, new StockLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#StockLevel_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void StockLevel_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password stand where the Ticket form has Ticket; the remaining four values
            // are identical.
            object[] results = this.Invoke("StockLevel_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The returned value is cast to string and assigned to the caller's variable.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void StockLevel_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // No-state overload.
            this.StockLevel_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void StockLevel_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // A delegate kept apart from the StockLevel field, so the two events never mix.
            if ((this.StockLevel_exOperationCompleted == null)) {
                this.StockLevel_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnStockLevel_exOperationCompleted);
            }
            // Queues the StockLevel_ex call and returns.
            this.InvokeAsync("StockLevel_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.StockLevel_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of StockLevel_ex.
        /// </summary>
        private void OnStockLevel_exOperationCompleted(object arg) {
            if ((this.StockLevel_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the results on to subscribers of StockLevel_exCompleted.
                this.StockLevel_exCompleted(this, new StockLevel_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsPictures", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsPictures(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // GoodsPictures uses the same five-value layout; the string passed to Invoke picks the
            // SOAP method.
            object[] results = this.Invoke("GoodsPictures", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Only the ref XmlOut comes back, so index 0 is the whole reply.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsPicturesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Calls the full overload with userState = null.
            this.GoodsPicturesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsPicturesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Cached per instance after the first GoodsPicturesAsync call.
            if ((this.GoodsPicturesOperationCompleted == null)) {
                this.GoodsPicturesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsPicturesOperationCompleted);
            }
            // Begins the request in the background.
            this.InvokeAsync("GoodsPictures", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsPicturesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for pictures requests.
        /// </summary>
        private void OnGoodsPicturesOperationCompleted(object arg) {
            if ((this.GoodsPicturesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised on the synchronization context captured when GoodsPicturesAsync was
                // called.
                this.GoodsPicturesCompleted(this, new GoodsPicturesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsPictures_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsPictures_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Picture request with User and Password instead of a Ticket.
            object[] results = this.Invoke("GoodsPictures_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Overwrites the caller's XmlOut with the reply.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsPictures_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Overload with a null userState.
            this.GoodsPictures_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsPictures_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Own delegate for the _ex form.
            if ((this.GoodsPictures_exOperationCompleted == null)) {
                this.GoodsPictures_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsPictures_exOperationCompleted);
            }
            // Returns immediately; the result is delivered by GoodsPictures_exCompleted.
            this.InvokeAsync("GoodsPictures_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsPictures_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished GoodsPictures_ex call.
        /// </summary>
        private void OnGoodsPictures_exOperationCompleted(object arg) {
            if ((this.GoodsPictures_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards Results, Error, Cancelled and UserState.
                this.GoodsPictures_exCompleted(this, new GoodsPictures_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AddLogs", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void AddLogs(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // AddLogs also takes XML in and returns XML through XmlOut; the array order must match
            // the parameters.
            object[] results = this.Invoke("AddLogs", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Reply copied into the ref argument when the call succeeds.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AddLogsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null-state overload for AddLogsAsync.
            this.AddLogsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void AddLogsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is stored on first use.
            if ((this.AddLogsOperationCompleted == null)) {
                this.AddLogsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddLogsOperationCompleted);
            }
            // Sends the request without waiting; with no AddLogsCompleted subscriber, any failure
            // of this call goes unseen.
            this.InvokeAsync("AddLogs", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.AddLogsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for AddLogsAsync.
        /// </summary>
        private void OnAddLogsOperationCompleted(object arg) {
            if ((this.AddLogsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion data in the AddLogs event args.
                this.AddLogsCompleted(this, new AddLogsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AddLogs_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void AddLogs_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // AddLogs under a User and Password login, with six positional values.
            object[] results = this.Invoke("AddLogs_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Element 0 becomes the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AddLogs_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Calls the state-taking overload with null.
            this.AddLogs_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void AddLogs_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Per-instance delegate for AddLogs_ex completions.
            if ((this.AddLogs_exOperationCompleted == null)) {
                this.AddLogs_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAddLogs_exOperationCompleted);
            }
            // Starts the call and returns at once.
            this.InvokeAsync("AddLogs_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.AddLogs_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of AddLogs_ex.
        /// </summary>
        private void OnAddLogs_exOperationCompleted(object arg) {
            if ((this.AddLogs_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises AddLogs_exCompleted with the four completion values.
                this.AddLogs_exCompleted(this, new AddLogs_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAccessories", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAccessories(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The blocking accessories call; it has the same parameter order as the other
            // Ticket-based calls.
            object[] results = this.Invoke("GoodsAccessories", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply string lands in the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsAccessoriesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with a null userState.
            this.GoodsAccessoriesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsAccessoriesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the accessories callback once per instance.
            if ((this.GoodsAccessoriesOperationCompleted == null)) {
                this.GoodsAccessoriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAccessoriesOperationCompleted);
            }
            // Returns before the server replies.
            this.InvokeAsync("GoodsAccessories", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAccessoriesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for GoodsAccessoriesAsync.
        /// </summary>
        private void OnGoodsAccessoriesOperationCompleted(object arg) {
            if ((this.GoodsAccessoriesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results[0] carries the accessories reply XML.
                this.GoodsAccessoriesCompleted(this, new GoodsAccessoriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAccessories_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAccessories_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Accessories request with User and Password in front; six values in signature order.
            object[] results = this.Invoke("GoodsAccessories_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Assigns the single returned value to XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GoodsAccessories_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null-state overload.
            this.GoodsAccessories_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void GoodsAccessories_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // A separate field keeps the _ex completions apart from the Ticket form's.
            if ((this.GoodsAccessories_exOperationCompleted == null)) {
                this.GoodsAccessories_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAccessories_exOperationCompleted);
            }
            // Queues the request and returns.
            this.InvokeAsync("GoodsAccessories_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAccessories_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles completion of GoodsAccessories_ex.
        /// </summary>
        private void OnGoodsAccessories_exOperationCompleted(object arg) {
            if ((this.GoodsAccessories_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises GoodsAccessories_exCompleted, but only when a handler is attached.
                this.GoodsAccessories_exCompleted(this, new GoodsAccessories_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Orders", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Orders(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Orders blocks like the other calls and sends the five values in signature order.
            object[] results = this.Invoke("Orders", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The server's order reply replaces the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OrdersAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null as userState, so this call cannot be told apart by state from other
            // OrdersAsync calls still pending.
            this.OrdersAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
    }
}
