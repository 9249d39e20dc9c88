/*
 * Calls a remote SOAP application server. Each operation has a blocking method that sends its
 * arguments with Invoke and reads the reply from the returned array, plus a pair of Async methods
 * that queue the same call with InvokeAsync. The async path uses a SendOrPostCallback field per
 * operation, created on first use, which the base class calls on completion. The matching private
 * completion handler wraps the InvokeCompletedEventArgs in an operation-specific args object and
 * raises the public Completed event. Most operations come in two forms, one taking a Ticket and an
 * _ex form taking User and Password in its place, and ref parameters such as XmlOut and Data are
 * both sent with the request and overwritten from the reply.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    
    
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Starts the Orders call without blocking. XmlOut is taken by value here because its reply
        /// value arrives later through OrdersCompletedEventArgs, not through a ref parameter.
        /// </summary>
        public void OrdersAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is built on first use and kept in the field, so later calls reuse the
            // same instance instead of allocating a new one each time.
            if ((this.OrdersOperationCompleted == null)) {
                this.OrdersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrdersOperationCompleted);
            }
            // The string "Orders" must match the name of a SOAP method on this proxy class,
            // because InvokeAsync reads that method's attributes and parameter list to build the
            // request. The values are matched by position, so their order must follow that
            // method's parameters. userState is returned unchanged in the event args so a handler
            // can tell calls apart.
            this.InvokeAsync("Orders", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrdersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the base class reports the end of an Orders call. InvokeAsync posts it through
        /// the AsyncOperation it created, so it runs on the synchronization context captured when
        /// the call began, for example a UI thread.
        /// </summary>
        private void OnOrdersOperationCompleted(object arg) {
            // With no subscriber the outcome, whether a reply or an error, is dropped without any
            // notice.
            if ((this.OrdersCompleted != null)) {
                // The base class hands this callback an InvokeCompletedEventArgs, so the cast
                // holds for calls started by OrdersAsync.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are passed through as they are, so a failed or cancelled
                // call still raises the event and the handler must check them before using the
                // results.
                this.OrdersCompleted(this, new OrdersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Blocking Orders_ex call, shaped like the Ticket-based operations but with User and
        /// Password sent in the Ticket's place. The attribute marks an RPC-style SOAP call with the
        /// given SOAP action and urn:AppServer as both request and response namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Orders_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Orders_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Invoke sends the six values in parameter order and blocks until the reply arrives. A
            // SOAP fault is thrown as a SoapException, and because the throw happens before the
            // assignment below, XmlOut keeps its old value on failure.
            object[] results = this.Invoke("Orders_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // For a void RPC method the returned array holds only the ref values, so index 0 is
            // the new XmlOut. A null reply value is copied as null, since casting null to string
            // succeeds.
            XmlOut = ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Orders_ex with a null userState, so the completion event carries no token to tell
        /// this call from others.
        /// </summary>
        public void Orders_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.Orders_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <summary>
        /// Takes XmlOut by value and still sends it, because on the SOAP method it is a ref
        /// parameter and so also part of the request.
        /// </summary>
        public void Orders_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily creates the Orders_ex callback once per proxy instance. Later calls reuse it.
            if ((this.Orders_exOperationCompleted == null)) {
                this.Orders_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrders_exOperationCompleted);
            }
            // The name "Orders_ex" ties this call to the Orders_ex method above, whose
            // SoapRpcMethodAttribute supplies the SOAP action and namespaces. Renaming either one
            // without the other breaks the lookup.
            this.InvokeAsync("Orders_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Orders_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Turns the generic completion data into Orders_exCompletedEventArgs and raises
        /// Orders_exCompleted. Nothing happens if no handler is attached.
        /// </summary>
        private void OnOrders_exOperationCompleted(object arg) {
            if ((this.Orders_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Orders_exCompleted(this, new Orders_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Blocking UITexts call authenticated by Ticket. XmlIn goes only to the server, while
        /// XmlOut is sent and then replaced by the reply value.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#UITexts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void UITexts(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The five arguments are positional and must stay in the method's parameter order,
            // since the serializer pairs them with the declared parameters by index.
            object[] results = this.Invoke("UITexts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Only the ref parameter XmlOut comes back, so the reply array has it at index 0.
            XmlOut = ((string)(results[0]));
        }
        
        /// <summary>
        /// Overload with a null userState. It forwards to the full version below.
        /// </summary>
        public void UITextsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.UITextsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <summary>
        /// The same request as UITexts, but the reply is delivered through UITextsCompleted instead
        /// of a ref parameter.
        /// </summary>
        public void UITextsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.UITextsOperationCompleted == null)) {
                this.UITextsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUITextsOperationCompleted);
            }
            // The callback created on first use is passed with userState. The base class calls it
            // once the call completes, fails or is cancelled.
            this.InvokeAsync("UITexts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.UITextsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion data into UITextsCompletedEventArgs, including any exception in
        /// Error, and raises UITextsCompleted if it has subscribers.
        /// </summary>
        private void OnUITextsOperationCompleted(object arg) {
            if ((this.UITextsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UITextsCompleted(this, new UITextsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of UITexts. The other four parameters and the XmlOut handling
        /// match the Ticket form.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#UITexts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void UITexts_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The credentials are the first two values in the message, ahead of ExtAppID,
            // PortalVersion, XmlIn and XmlOut.
            object[] results = this.Invoke("UITexts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply XmlOut is at index 0 and overwrites the caller's variable.
            XmlOut = ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts UITexts_ex with a null userState.
        /// </summary>
        public void UITexts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.UITexts_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <summary>
        /// Non-blocking UITexts_ex. XmlOut is an ordinary input here and its reply value comes back
        /// in UITexts_exCompletedEventArgs.
        /// </summary>
        public void UITexts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.UITexts_exOperationCompleted == null)) {
                this.UITexts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUITexts_exOperationCompleted);
            }
            // The operation name and argument order must match the UITexts_ex method so the base
            // class builds the same message as the blocking call.
            this.InvokeAsync("UITexts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.UITexts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises UITexts_exCompleted with the wrapped results. A missing handler means the reply
        /// is discarded.
        /// </summary>
        private void OnUITexts_exOperationCompleted(object arg) {
            if ((this.UITexts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UITexts_exCompleted(this, new UITexts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Besides XmlOut, this call exchanges Data as a ref byte array. The SoapElementAttribute
        /// encodes it as base64Binary, so the whole payload travels as one base64 element and is
        /// held in memory as a single array in both directions.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DownloadUpdate", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DownloadUpdate(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] ref byte[] Data) {
            // Data is part of the request as well as the reply, so whatever array the caller
            // passes in is encoded and sent.
            object[] results = this.Invoke("DownloadUpdate", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data});
            // The reply array lists the ref values in declaration order, so index 0 is XmlOut.
            XmlOut = ((string)(results[0]));
            // Index 1 is Data, decoded from base64 back to bytes. Reordering the ref parameters on
            // the method would shift both indexes.
            Data = ((byte[])(results[1]));
        }
        
        /// <summary>
        /// Starts DownloadUpdate with a null userState, forwarding the given Data unchanged.
        /// </summary>
        public void DownloadUpdateAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data) {
            this.DownloadUpdateAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, Data, null);
        }
        
        /// <summary>
        /// Non-blocking DownloadUpdate. XmlOut and Data are plain inputs here, and their reply
        /// values are reached through DownloadUpdateCompletedEventArgs.
        /// </summary>
        public void DownloadUpdateAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data, object userState) {
            if ((this.DownloadUpdateOperationCompleted == null)) {
                this.DownloadUpdateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDownloadUpdateOperationCompleted);
            }
            // Six values go out in the same order as the blocking method's parameters, with Data
            // last, matching its position in the SOAP message.
            this.InvokeAsync("DownloadUpdate", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data}, this.DownloadUpdateOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the completion data, including both reply values when the call succeeds, in
        /// DownloadUpdateCompletedEventArgs and raises DownloadUpdateCompleted.
        /// </summary>
        private void OnDownloadUpdateOperationCompleted(object arg) {
            if ((this.DownloadUpdateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DownloadUpdateCompleted(this, new DownloadUpdateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of DownloadUpdate. It takes seven parameters, and Data is again
        /// encoded as base64Binary in both directions.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DownloadUpdate_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DownloadUpdate_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] ref byte[] Data) {
            // The credentials come first and the two ref values last, in declaration order.
            object[] results = this.Invoke("DownloadUpdate_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data});
            // XmlOut is taken from index 0 of the reply array.
            XmlOut = ((string)(results[0]));
            // Data is taken from index 1. If Invoke throws, neither ref argument is changed.
            Data = ((byte[])(results[1]));
        }
        
        /// <summary>
        /// Starts DownloadUpdate_ex with a null userState.
        /// </summary>
        public void DownloadUpdate_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data) {
            this.DownloadUpdate_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, Data, null);
        }
        
        /// <summary>
        /// Non-blocking DownloadUpdate_ex. The reply's XmlOut and Data are read from the completion
        /// event, not from the arguments passed here.
        /// </summary>
        public void DownloadUpdate_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data, object userState) {
            if ((this.DownloadUpdate_exOperationCompleted == null)) {
                this.DownloadUpdate_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDownloadUpdate_exOperationCompleted);
            }
            // "DownloadUpdate_ex" must name the blocking method above, whose parameter list
            // decides how these seven values are serialized.
            this.InvokeAsync("DownloadUpdate_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data}, this.DownloadUpdate_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises DownloadUpdate_exCompleted on the captured synchronization context, or does
        /// nothing when no handler is attached.
        /// </summary>
        private void OnDownloadUpdate_exOperationCompleted(object arg) {
            if ((this.DownloadUpdate_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DownloadUpdate_exCompleted(this, new DownloadUpdate_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Blocking UpdateFinished call with the same Ticket, ExtAppID, PortalVersion, XmlIn and
        /// ref XmlOut shape as UITexts.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#UpdateFinished", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void UpdateFinished(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Sends the five values and waits. Faults surface as exceptions before XmlOut is
            // touched.
            object[] results = this.Invoke("UpdateFinished", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 holds the reply XmlOut, the only ref value of this method.
            XmlOut = ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts UpdateFinished with a null userState.
        /// </summary>
        public void UpdateFinishedAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.UpdateFinishedAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <summary>
        /// Non-blocking UpdateFinished. Its outcome arrives through UpdateFinishedCompleted.
        /// </summary>
        public void UpdateFinishedAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.UpdateFinishedOperationCompleted == null)) {
                this.UpdateFinishedOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateFinishedOperationCompleted);
            }
            // Passes the five values and the shared callback to the base class, which sends the
            // request without blocking the caller.
            this.InvokeAsync("UpdateFinished", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.UpdateFinishedOperationCompleted, userState);
        }
        
        /// <summary>
        /// Builds UpdateFinishedCompletedEventArgs from the generic args and raises the event if
        /// anyone listens.
        /// </summary>
        private void OnUpdateFinishedOperationCompleted(object arg) {
            if ((this.UpdateFinishedCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateFinishedCompleted(this, new UpdateFinishedCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of UpdateFinished. XmlOut is replaced by the reply as in the
        /// Ticket form.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#UpdateFinished_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void UpdateFinished_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Six positional values: the credentials, then ExtAppID, PortalVersion, XmlIn and
            // XmlOut.
            object[] results = this.Invoke("UpdateFinished_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply XmlOut is read from index 0.
            XmlOut = ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts UpdateFinished_ex with a null userState.
        /// </summary>
        public void UpdateFinished_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.UpdateFinished_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <summary>
        /// Non-blocking UpdateFinished_ex, reporting through UpdateFinished_exCompleted.
        /// </summary>
        public void UpdateFinished_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.UpdateFinished_exOperationCompleted == null)) {
                this.UpdateFinished_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateFinished_exOperationCompleted);
            }
            // The name must match the blocking UpdateFinished_ex method so the same SOAP action
            // and namespaces are used.
            this.InvokeAsync("UpdateFinished_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.UpdateFinished_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises UpdateFinished_exCompleted with results, error, cancel flag and userState copied
        /// from the base class's args.
        /// </summary>
        private void OnUpdateFinished_exOperationCompleted(object arg) {
            if ((this.UpdateFinished_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateFinished_exCompleted(this, new UpdateFinished_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Jidelna_Osoba", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Jidelna_Osoba(string Ticket, string @params) {
            // Only two values are sent: the Ticket and the params string.
            object[] results = this.Invoke("Jidelna_Osoba", new object[] {
                        Ticket,
                        @params});
            // With a return value and no ref outputs, results[0] is the returned string, and a
            // null reply comes back as null.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Jidelna_Osoba with a null userState.
        /// </summary>
        public void Jidelna_OsobaAsync(string Ticket, string @params) {
            this.Jidelna_OsobaAsync(Ticket, @params, null);
        }
        
        /// <summary>
        /// Non-blocking Jidelna_Osoba. The returned string is delivered through
        /// Jidelna_OsobaCompletedEventArgs.
        /// </summary>
        public void Jidelna_OsobaAsync(string Ticket, string @params, object userState) {
            if ((this.Jidelna_OsobaOperationCompleted == null)) {
                this.Jidelna_OsobaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJidelna_OsobaOperationCompleted);
            }
            // The two values are passed in the same order as the blocking method's parameters.
            this.InvokeAsync("Jidelna_Osoba", new object[] {
                        Ticket,
                        @params}, this.Jidelna_OsobaOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises Jidelna_OsobaCompleted with the wrapped outcome. With no handler the returned
        /// string is lost.
        /// </summary>
        private void OnJidelna_OsobaOperationCompleted(object arg) {
            if ((this.Jidelna_OsobaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Jidelna_OsobaCompleted(this, new Jidelna_OsobaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of Jidelna_Osoba. It returns the reply string directly.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Jidelna_Osoba_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Jidelna_Osoba_ex(string User, string Password, string @params) {
            // The credentials precede params in the request, in the declared order.
            object[] results = this.Invoke("Jidelna_Osoba_ex", new object[] {
                        User,
                        Password,
                        @params});
            // results[0] is the method's return value.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Jidelna_Osoba_ex with a null userState.
        /// </summary>
        public void Jidelna_Osoba_exAsync(string User, string Password, string @params) {
            this.Jidelna_Osoba_exAsync(User, Password, @params, null);
        }
        
        /// <summary>
        /// Non-blocking Jidelna_Osoba_ex. The callback field is created on first use.
        /// </summary>
        public void Jidelna_Osoba_exAsync(string User, string Password, string @params, object userState) {
            if ((this.Jidelna_Osoba_exOperationCompleted == null)) {
                this.Jidelna_Osoba_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJidelna_Osoba_exOperationCompleted);
            }
            // The three values must follow the order User, Password, params to line up with the
            // blocking method.
            this.InvokeAsync("Jidelna_Osoba_ex", new object[] {
                        User,
                        Password,
                        @params}, this.Jidelna_Osoba_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the completion in Jidelna_Osoba_exCompletedEventArgs and raises the event if
        /// subscribed.
        /// </summary>
        private void OnJidelna_Osoba_exOperationCompleted(object arg) {
            if ((this.Jidelna_Osoba_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Jidelna_Osoba_exCompleted(this, new Jidelna_Osoba_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Ticket-based call that sends one params string and returns the server's reply string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Jidelna_Menu", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Jidelna_Menu(string Ticket, string @params) {
            // The request carries exactly Ticket and params.
            object[] results = this.Invoke("Jidelna_Menu", new object[] {
                        Ticket,
                        @params});
            // The reply string is at index 0 because the method has no ref parameters.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Jidelna_Menu with a null userState.
        /// </summary>
        public void Jidelna_MenuAsync(string Ticket, string @params) {
            this.Jidelna_MenuAsync(Ticket, @params, null);
        }
        
        /// <summary>
        /// Non-blocking Jidelna_Menu. The result is delivered through Jidelna_MenuCompleted.
        /// </summary>
        public void Jidelna_MenuAsync(string Ticket, string @params, object userState) {
            if ((this.Jidelna_MenuOperationCompleted == null)) {
                this.Jidelna_MenuOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJidelna_MenuOperationCompleted);
            }
            // "Jidelna_Menu" selects the blocking method's attributes, which define the SOAP
            // action used for this request.
            this.InvokeAsync("Jidelna_Menu", new object[] {
                        Ticket,
                        @params}, this.Jidelna_MenuOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises Jidelna_MenuCompleted with the wrapped results when a handler exists.
        /// </summary>
        private void OnJidelna_MenuOperationCompleted(object arg) {
            if ((this.Jidelna_MenuCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Jidelna_MenuCompleted(this, new Jidelna_MenuCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of Jidelna_Menu, returning the reply string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Jidelna_Menu_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Jidelna_Menu_ex(string User, string Password, string @params) {
            // Three positional values: User, Password, params.
            object[] results = this.Invoke("Jidelna_Menu_ex", new object[] {
                        User,
                        Password,
                        @params});
            // Returns the single value from the reply array.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Jidelna_Menu_ex with a null userState.
        /// </summary>
        public void Jidelna_Menu_exAsync(string User, string Password, string @params) {
            this.Jidelna_Menu_exAsync(User, Password, @params, null);
        }
        
        /// <summary>
        /// Non-blocking Jidelna_Menu_ex, sharing one callback instance across calls.
        /// </summary>
        public void Jidelna_Menu_exAsync(string User, string Password, string @params, object userState) {
            if ((this.Jidelna_Menu_exOperationCompleted == null)) {
                this.Jidelna_Menu_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJidelna_Menu_exOperationCompleted);
            }
            // The argument order matches the blocking Jidelna_Menu_ex so both paths build the same
            // message.
            this.InvokeAsync("Jidelna_Menu_ex", new object[] {
                        User,
                        Password,
                        @params}, this.Jidelna_Menu_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises Jidelna_Menu_exCompleted, or drops the result when nothing is subscribed.
        /// </summary>
        private void OnJidelna_Menu_exOperationCompleted(object arg) {
            if ((this.Jidelna_Menu_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Jidelna_Menu_exCompleted(this, new Jidelna_Menu_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Ticket-based call with one params string and a string reply, the same shape as
        /// Jidelna_Osoba and Jidelna_Menu.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Jidelna_Objednavka", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Jidelna_Objednavka(string Ticket, string @params) {
            // Sends Ticket and params, then blocks until the reply or a SOAP fault.
            object[] results = this.Invoke("Jidelna_Objednavka", new object[] {
                        Ticket,
                        @params});
            // results[0] is the returned string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Jidelna_Objednavka with a null userState.
        /// </summary>
        public void Jidelna_ObjednavkaAsync(string Ticket, string @params) {
            this.Jidelna_ObjednavkaAsync(Ticket, @params, null);
        }
        
        /// <summary>
        /// Non-blocking Jidelna_Objednavka. The reply comes through Jidelna_ObjednavkaCompleted.
        /// </summary>
        public void Jidelna_ObjednavkaAsync(string Ticket, string @params, object userState) {
            if ((this.Jidelna_ObjednavkaOperationCompleted == null)) {
                this.Jidelna_ObjednavkaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJidelna_ObjednavkaOperationCompleted);
            }
            // The base class pairs these two values with the blocking method's parameters by
            // position.
            this.InvokeAsync("Jidelna_Objednavka", new object[] {
                        Ticket,
                        @params}, this.Jidelna_ObjednavkaOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises Jidelna_ObjednavkaCompleted with the wrapped outcome if a handler is attached.
        /// </summary>
        private void OnJidelna_ObjednavkaOperationCompleted(object arg) {
            if ((this.Jidelna_ObjednavkaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Jidelna_ObjednavkaCompleted(this, new Jidelna_ObjednavkaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of Jidelna_Objednavka, returning the reply string.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Jidelna_Objednavka_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string Jidelna_Objednavka_ex(string User, string Password, string @params) {
            // Sends User, Password and params in that order.
            object[] results = this.Invoke("Jidelna_Objednavka_ex", new object[] {
                        User,
                        Password,
                        @params});
            // The returned string is read from index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts Jidelna_Objednavka_ex with a null userState.
        /// </summary>
        public void Jidelna_Objednavka_exAsync(string User, string Password, string @params) {
            this.Jidelna_Objednavka_exAsync(User, Password, @params, null);
        }
        
        /// <summary>
        /// Non-blocking Jidelna_Objednavka_ex. Its result is read from the completion event args.
        /// </summary>
        public void Jidelna_Objednavka_exAsync(string User, string Password, string @params, object userState) {
            if ((this.Jidelna_Objednavka_exOperationCompleted == null)) {
                this.Jidelna_Objednavka_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnJidelna_Objednavka_exOperationCompleted);
            }
            // The name string must match the blocking method exactly, including the _ex suffix.
            this.InvokeAsync("Jidelna_Objednavka_ex", new object[] {
                        User,
                        Password,
                        @params}, this.Jidelna_Objednavka_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises Jidelna_Objednavka_exCompleted with the copied results, error, cancel flag and
        /// userState.
        /// </summary>
        private void OnJidelna_Objednavka_exOperationCompleted(object arg) {
            if ((this.Jidelna_Objednavka_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Jidelna_Objednavka_exCompleted(this, new Jidelna_Objednavka_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends Datum and Jidelna as plain strings and returns the reply string. No format is
        /// checked on this side; whatever text is passed is sent as is.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GetMenu", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string GetMenu(string Ticket, string Datum, string Jidelna) {
            // Three values in order: Ticket, Datum, Jidelna.
            object[] results = this.Invoke("GetMenu", new object[] {
                        Ticket,
                        Datum,
                        Jidelna});
            // results[0] is the method's return value.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts GetMenu with a null userState.
        /// </summary>
        public void GetMenuAsync(string Ticket, string Datum, string Jidelna) {
            this.GetMenuAsync(Ticket, Datum, Jidelna, null);
        }
        
        /// <summary>
        /// Non-blocking GetMenu. The returned string arrives through GetMenuCompleted.
        /// </summary>
        public void GetMenuAsync(string Ticket, string Datum, string Jidelna, object userState) {
            if ((this.GetMenuOperationCompleted == null)) {
                this.GetMenuOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMenuOperationCompleted);
            }
            // The same three values as the blocking call, in the same order.
            this.InvokeAsync("GetMenu", new object[] {
                        Ticket,
                        Datum,
                        Jidelna}, this.GetMenuOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetMenuCompleted with the wrapped results when subscribed.
        /// </summary>
        private void OnGetMenuOperationCompleted(object arg) {
            if ((this.GetMenuCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMenuCompleted(this, new GetMenuCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of GetMenu. Datum and Jidelna follow the credentials.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GetMenu_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string GetMenu_ex(string User, string Password, string Datum, string Jidelna) {
            // Four positional values: User, Password, Datum, Jidelna.
            object[] results = this.Invoke("GetMenu_ex", new object[] {
                        User,
                        Password,
                        Datum,
                        Jidelna});
            // Returns the reply string from index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts GetMenu_ex with a null userState.
        /// </summary>
        public void GetMenu_exAsync(string User, string Password, string Datum, string Jidelna) {
            this.GetMenu_exAsync(User, Password, Datum, Jidelna, null);
        }
        
        /// <summary>
        /// Non-blocking GetMenu_ex, reporting through GetMenu_exCompleted.
        /// </summary>
        public void GetMenu_exAsync(string User, string Password, string Datum, string Jidelna, object userState) {
            if ((this.GetMenu_exOperationCompleted == null)) {
                this.GetMenu_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetMenu_exOperationCompleted);
            }
            // The order must mirror the blocking GetMenu_ex parameters, or values would be sent
            // under the wrong element names.
            this.InvokeAsync("GetMenu_ex", new object[] {
                        User,
                        Password,
                        Datum,
                        Jidelna}, this.GetMenu_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises GetMenu_exCompleted if a handler exists. Otherwise the reply is dropped.
        /// </summary>
        private void OnGetMenu_exOperationCompleted(object arg) {
            if ((this.GetMenu_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetMenu_exCompleted(this, new GetMenu_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends five strings, Ticket, IDKarty, Datum, ObjKod and Jidelna, and returns the server's
        /// reply string. All are plain strings with no checks here.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WriteMenu", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WriteMenu(string Ticket, string IDKarty, string Datum, string ObjKod, string Jidelna) {
            // The values are positional, so swapping two same-typed strings such as Datum and
            // ObjKod would still compile but send each under the other's name.
            object[] results = this.Invoke("WriteMenu", new object[] {
                        Ticket,
                        IDKarty,
                        Datum,
                        ObjKod,
                        Jidelna});
            // results[0] is the returned string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts WriteMenu with a null userState.
        /// </summary>
        public void WriteMenuAsync(string Ticket, string IDKarty, string Datum, string ObjKod, string Jidelna) {
            this.WriteMenuAsync(Ticket, IDKarty, Datum, ObjKod, Jidelna, null);
        }
        
        /// <summary>
        /// Non-blocking WriteMenu. The reply is delivered through WriteMenuCompleted.
        /// </summary>
        public void WriteMenuAsync(string Ticket, string IDKarty, string Datum, string ObjKod, string Jidelna, object userState) {
            if ((this.WriteMenuOperationCompleted == null)) {
                this.WriteMenuOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWriteMenuOperationCompleted);
            }
            // Passes the five values in the blocking method's order together with the shared
            // callback.
            this.InvokeAsync("WriteMenu", new object[] {
                        Ticket,
                        IDKarty,
                        Datum,
                        ObjKod,
                        Jidelna}, this.WriteMenuOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises WriteMenuCompleted with the wrapped outcome, including any error.
        /// </summary>
        private void OnWriteMenuOperationCompleted(object arg) {
            if ((this.WriteMenuCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WriteMenuCompleted(this, new WriteMenuCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of WriteMenu. It takes six strings, with the credentials ahead of
        /// IDKarty, Datum, ObjKod and Jidelna.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WriteMenu_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WriteMenu_ex(string User, string Password, string IDKarty, string Datum, string ObjKod, string Jidelna) {
            // Six positional values that must keep the declared parameter order.
            object[] results = this.Invoke("WriteMenu_ex", new object[] {
                        User,
                        Password,
                        IDKarty,
                        Datum,
                        ObjKod,
                        Jidelna});
            // Returns the reply string from index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts WriteMenu_ex with a null userState.
        /// </summary>
        public void WriteMenu_exAsync(string User, string Password, string IDKarty, string Datum, string ObjKod, string Jidelna) {
            this.WriteMenu_exAsync(User, Password, IDKarty, Datum, ObjKod, Jidelna, null);
        }
        
        /// <summary>
        /// Non-blocking WriteMenu_ex. The callback field is filled on first use.
        /// </summary>
        public void WriteMenu_exAsync(string User, string Password, string IDKarty, string Datum, string ObjKod, string Jidelna, object userState) {
            if ((this.WriteMenu_exOperationCompleted == null)) {
                this.WriteMenu_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWriteMenu_exOperationCompleted);
            }
            // The name and six values must match the blocking WriteMenu_ex so the message is built
            // the same way.
            this.InvokeAsync("WriteMenu_ex", new object[] {
                        User,
                        Password,
                        IDKarty,
                        Datum,
                        ObjKod,
                        Jidelna}, this.WriteMenu_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises WriteMenu_exCompleted when a handler is attached.
        /// </summary>
        private void OnWriteMenu_exOperationCompleted(object arg) {
            if ((this.WriteMenu_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WriteMenu_exCompleted(this, new WriteMenu_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The SoapElementAttribute makes the third argument travel under the element name Params,
        /// although the C# parameter is called Params1. The server sees Params, and the C# name can
        /// change without affecting the message.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AccessCheckQI", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AccessCheckQI(string Ticket, string KindOfCheck, [System.Xml.Serialization.SoapElementAttribute("Params")] string Params1) {
            // Sends Ticket, KindOfCheck and the Params value, then blocks for the reply.
            object[] results = this.Invoke("AccessCheckQI", new object[] {
                        Ticket,
                        KindOfCheck,
                        Params1});
            // results[0] is the returned string.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts AccessCheckQI with a null userState.
        /// </summary>
        public void AccessCheckQIAsync(string Ticket, string KindOfCheck, string Params1) {
            this.AccessCheckQIAsync(Ticket, KindOfCheck, Params1, null);
        }
        
        /// <summary>
        /// Non-blocking AccessCheckQI. Params1 is still sent as Params because the base class uses
        /// the blocking method's attributes.
        /// </summary>
        public void AccessCheckQIAsync(string Ticket, string KindOfCheck, string Params1, object userState) {
            if ((this.AccessCheckQIOperationCompleted == null)) {
                this.AccessCheckQIOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAccessCheckQIOperationCompleted);
            }
            // The name "AccessCheckQI" is what links this call to the element renaming declared on
            // the blocking method.
            this.InvokeAsync("AccessCheckQI", new object[] {
                        Ticket,
                        KindOfCheck,
                        Params1}, this.AccessCheckQIOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises AccessCheckQICompleted with the wrapped results, error and userState.
        /// </summary>
        private void OnAccessCheckQIOperationCompleted(object arg) {
            if ((this.AccessCheckQICompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AccessCheckQICompleted(this, new AccessCheckQICompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// User and Password form of AccessCheckQI. Params1 is again sent under the element name
        /// Params.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AccessCheckQI_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AccessCheckQI_ex(string User, string Password, string KindOfCheck, [System.Xml.Serialization.SoapElementAttribute("Params")] string Params1) {
            // Four positional values: User, Password, KindOfCheck, Params1.
            object[] results = this.Invoke("AccessCheckQI_ex", new object[] {
                        User,
                        Password,
                        KindOfCheck,
                        Params1});
            // Returns the reply string from index 0.
            return ((string)(results[0]));
        }
        
        /// <summary>
        /// Starts AccessCheckQI_ex with a null userState.
        /// </summary>
        public void AccessCheckQI_exAsync(string User, string Password, string KindOfCheck, string Params1) {
            this.AccessCheckQI_exAsync(User, Password, KindOfCheck, Params1, null);
        }
        
        /// <summary>
        /// Non-blocking AccessCheckQI_ex. The result comes through AccessCheckQI_exCompleted.
        /// </summary>
        public void AccessCheckQI_exAsync(string User, string Password, string KindOfCheck, string Params1, object userState) {
            if ((this.AccessCheckQI_exOperationCompleted == null)) {
                this.AccessCheckQI_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAccessCheckQI_exOperationCompleted);
            }
            // The order must match the blocking AccessCheckQI_ex so each value lands in its named
            // element.
            this.InvokeAsync("AccessCheckQI_ex", new object[] {
                        User,
                        Password,
                        KindOfCheck,
                        Params1}, this.AccessCheckQI_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises AccessCheckQI_exCompleted with the wrapped outcome, or does nothing when no
        /// handler is attached.
        /// </summary>
        private void OnAccessCheckQI_exOperationCompleted(object arg) {
            if ((this.AccessCheckQI_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.AccessCheckQI_exCompleted(this, new AccessCheckQI_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
