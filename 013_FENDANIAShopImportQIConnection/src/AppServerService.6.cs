/*
 * Sends remote calls to a SOAP application server. Each operation takes up to three forms: a
 * blocking method that passes its arguments to Invoke and copies the first returned value back
 * into a ref parameter, an Async overload that forwards a null userState, and a full Async
 * overload that lazily creates a SendOrPostCallback field and queues the call through InvokeAsync.
 * When a queued call finishes, the matching private On...OperationCompleted method casts the
 * InvokeCompletedEventArgs it receives. If the public ...Completed event has subscribers, it
 * raises that event with a typed args object built from Results, Error, Cancelled and UserState.
 * Most operations come in pairs: one sends a Ticket first, and its _ex twin sends User and
 * Password in that place, with the rest of the list unchanged. Most calls exchange XML text
 * through XmlIn and XmlOut, the attachment uploads add a base64 byte array, and the registration
 * calls use byte arrays instead of XML strings.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public void HelpDeskAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The completion delegate is created only on the first async call and then reused.
            // Every later HelpDeskAttachments_ex call on this instance reports through the same
            // OnHelpDeskAttachments_exOperationCompleted method instead of allocating a new
            // delegate each time.
            if ((this.HelpDeskAttachments_exOperationCompleted == null)) {
                this.HelpDeskAttachments_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskAttachments_exOperationCompleted);
            }
            // InvokeAsync returns at once, and the request runs in the background. The name string
            // selects the SoapRpcMethod metadata of HelpDeskAttachments_ex, and the array is
            // matched to that method's parameters by position. XmlOut is sent as an input value,
            // but the reply reaches the caller only through the completion event.
            this.InvokeAsync("HelpDeskAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskAttachments_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the library reports that a queued HelpDeskAttachments_ex call has ended. The
        /// callback is posted through the context captured when InvokeAsync was called, so in a UI
        /// application it typically runs on the thread that started the call.
        /// </summary>
        private void OnHelpDeskAttachments_exOperationCompleted(object arg) {
            // With no subscribers, the outcome is dropped, including any Error. A caller that
            // needs the reply or the fault must attach to HelpDeskAttachments_exCompleted before
            // starting the call.
            if ((this.HelpDeskAttachments_exCompleted != null)) {
                // The library hands this callback an InvokeCompletedEventArgs typed as object, so
                // the cast recovers the outcome fields.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results holds the out and ref values of the SOAP response, so XmlOut sits at
                // index 0. On a failed or cancelled call, Error or Cancelled describes the outcome
                // and Results carries no reply values.
                this.HelpDeskAttachments_exCompleted(this, new HelpDeskAttachments_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskTickets", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskTickets(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Invoke blocks until the reply arrives or the inherited Timeout elapses, and it
            // reports a server fault by throwing SoapException. The current XmlOut is also put in
            // the request, because a ref parameter travels both ways.
            object[] results = this.Invoke("HelpDeskTickets", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The method returns void, so results contains only the ref value. Index 0 is the new
            // XmlOut, and it overwrites whatever string the caller passed in.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskTicketsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards a null userState. This leaves the call without a token for telling it apart
            // from other pending HelpDeskTickets calls in the completion event, or for cancelling
            // it alone through CancelAsync.
            this.HelpDeskTicketsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskTicketsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One SendOrPostCallback exists per operation. It is created on first use and shared
            // by all later HelpDeskTickets calls on this instance.
            if ((this.HelpDeskTicketsOperationCompleted == null)) {
                this.HelpDeskTicketsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskTicketsOperationCompleted);
            }
            // The name string selects the metadata of HelpDeskTickets, so the SOAPAction and
            // namespaces match the blocking call. XmlOut is a plain string here, so its reply
            // value arrives only through HelpDeskTicketsCompleted.
            this.InvokeAsync("HelpDeskTickets", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskTicketsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the finished HelpDeskTickets call and turns the untyped outcome into the typed
        /// event.
        /// </summary>
        private void OnHelpDeskTicketsOperationCompleted(object arg) {
            if ((this.HelpDeskTicketsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // sender is this proxy, and UserState is the token given to the six-argument
                // overload. A handler can use it to match a reply to its request when several
                // calls overlap.
                this.HelpDeskTicketsCompleted(this, new HelpDeskTicketsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskTickets_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskTickets_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The _ex form sends User and Password as the first two body values, where the Ticket
            // form sends Ticket. ExtAppID, PortalVersion, XmlIn and XmlOut follow in the same
            // order as before.
            object[] results = this.Invoke("HelpDeskTickets_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // As in the Ticket form, index 0 is the only returned value and replaces the caller's
            // XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskTickets_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Convenience overload that passes null as userState to the full
            // HelpDeskTickets_exAsync.
            this.HelpDeskTickets_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskTickets_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The callback field belongs to this one operation, so HelpDeskTickets_ex completions
            // never reach the HelpDeskTickets handler, even when both kinds of call are pending at
            // once.
            if ((this.HelpDeskTickets_exOperationCompleted == null)) {
                this.HelpDeskTickets_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskTickets_exOperationCompleted);
            }
            // Values are matched to the declared parameters by position, so swapping User and
            // Password in this array would send each value under the other parameter's name.
            this.InvokeAsync("HelpDeskTickets_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskTickets_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for HelpDeskTickets_ex. It does nothing when no handler is attached.
        /// </summary>
        private void OnHelpDeskTickets_exOperationCompleted(object arg) {
            if ((this.HelpDeskTickets_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error carries any transport failure or SoapException from the call. A handler
                // checks it and Cancelled before using the returned XmlOut.
                this.HelpDeskTickets_exCompleted(this, new HelpDeskTickets_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskTicketDescs", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskTicketDescs(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Uses the same Ticket-based parameter list as HelpDeskTickets. Only the operation
            // name differs, and with it the SOAPAction taken from the attribute.
            object[] results = this.Invoke("HelpDeskTicketDescs", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // If the reply value is null, XmlOut becomes null; casting a null object to string
            // does not throw.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskTicketDescsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards a null userState to the full overload.
            this.HelpDeskTicketDescsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskTicketDescsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.HelpDeskTicketDescsOperationCompleted == null)) {
                this.HelpDeskTicketDescsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskTicketDescsOperationCompleted);
            }
            // Starts the request and returns. The reply or error arrives later in
            // OnHelpDeskTicketDescsOperationCompleted through the stored callback.
            this.InvokeAsync("HelpDeskTicketDescs", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskTicketDescsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called once per finished HelpDeskTicketDescs call, whether it succeeded, failed or was
        /// cancelled.
        /// </summary>
        private void OnHelpDeskTicketDescsOperationCompleted(object arg) {
            if ((this.HelpDeskTicketDescsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The whole Results array is passed on, so the typed args can reach the returned
                // XmlOut at index 0.
                this.HelpDeskTicketDescsCompleted(this, new HelpDeskTicketDescsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskTicketDescs_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskTicketDescs_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password take the place of Ticket, and ExtAppID, PortalVersion, XmlIn and
            // XmlOut follow, matching the declared signature of HelpDeskTicketDescs_ex.
            object[] results = this.Invoke("HelpDeskTicketDescs_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Overwrites the caller's XmlOut with the reply value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskTicketDescs_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // userState defaults to null here.
            this.HelpDeskTicketDescs_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskTicketDescs_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.HelpDeskTicketDescs_exOperationCompleted == null)) {
                this.HelpDeskTicketDescs_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskTicketDescs_exOperationCompleted);
            }
            // Queued under the name HelpDeskTicketDescs_ex, so the library uses that method's
            // SoapRpcMethod attribute for this request.
            this.InvokeAsync("HelpDeskTicketDescs_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskTicketDescs_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for HelpDeskTicketDescs_ex.
        /// </summary>
        private void OnHelpDeskTicketDescs_exOperationCompleted(object arg) {
            if ((this.HelpDeskTicketDescs_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args are built even when Error is set, so handlers receive failures
                // through the same event.
                this.HelpDeskTicketDescs_exCompleted(this, new HelpDeskTicketDescs_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateTicket", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateTicket(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The server's answer comes back only through XmlOut, since the method has no return
            // value. A fault surfaces as an exception from Invoke, and XmlOut is then left
            // unchanged.
            object[] results = this.Invoke("CreateTicket", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the reply XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateTicketAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null as userState.
            this.CreateTicketAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void CreateTicketAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Same lazy, once-per-instance creation of the completion delegate as for every other
            // queued operation here.
            if ((this.CreateTicketOperationCompleted == null)) {
                this.CreateTicketOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateTicketOperationCompleted);
            }
            // XmlOut travels as an input value only. The caller gets the reply from
            // CreateTicketCompleted, not from this argument.
            this.InvokeAsync("CreateTicket", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.CreateTicketOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs after a queued CreateTicket call ends.
        /// </summary>
        private void OnCreateTicketOperationCompleted(object arg) {
            if ((this.CreateTicketCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Without this event there is no other way to see the CreateTicket outcome of an
                // async call, since the Async method returns void.
                this.CreateTicketCompleted(this, new CreateTicketCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateTicket_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateTicket_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The _ex twin of CreateTicket, sending User and Password in place of Ticket.
            object[] results = this.Invoke("CreateTicket_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply replaces the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateTicket_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState, so this call cannot be cancelled by token.
            this.CreateTicket_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void CreateTicket_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.CreateTicket_exOperationCompleted == null)) {
                this.CreateTicket_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateTicket_exOperationCompleted);
            }
            // The SendOrPostCallback stored just above routes completion to
            // OnCreateTicket_exOperationCompleted.
            this.InvokeAsync("CreateTicket_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.CreateTicket_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises CreateTicket_exCompleted only if someone subscribed.
        /// </summary>
        private void OnCreateTicket_exOperationCompleted(object arg) {
            if ((this.CreateTicket_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied unchanged from the library's
                // args.
                this.CreateTicket_exCompleted(this, new CreateTicket_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateTicketDesc", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateTicketDesc(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Takes the Ticket-based parameter list. Its SOAPAction ends in CreateTicketDesc, per
            // the attribute.
            object[] results = this.Invoke("CreateTicketDesc", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the reply XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateTicketDescAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards a null userState.
            this.CreateTicketDescAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void CreateTicketDescAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.CreateTicketDescOperationCompleted == null)) {
                this.CreateTicketDescOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateTicketDescOperationCompleted);
            }
            // Returns before the server answers, and any exception from the request is delivered
            // later as Error in the event args.
            this.InvokeAsync("CreateTicketDesc", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.CreateTicketDescOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for CreateTicketDesc.
        /// </summary>
        private void OnCreateTicketDescOperationCompleted(object arg) {
            if ((this.CreateTicketDescCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the untyped outcome for CreateTicketDescCompleted subscribers.
                this.CreateTicketDescCompleted(this, new CreateTicketDescCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateTicketDesc_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateTicketDesc_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The _ex variant sends User and Password first, followed by the same four values as
            // CreateTicketDesc.
            object[] results = this.Invoke("CreateTicketDesc_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Copies the reply into XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateTicketDesc_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // userState defaults to null.
            this.CreateTicketDesc_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void CreateTicketDesc_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.CreateTicketDesc_exOperationCompleted == null)) {
                this.CreateTicketDesc_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateTicketDesc_exOperationCompleted);
            }
            // Queued with the name CreateTicketDesc_ex, so the request uses that method's
            // attribute.
            this.InvokeAsync("CreateTicketDesc_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.CreateTicketDesc_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished CreateTicketDesc_ex call.
        /// </summary>
        private void OnCreateTicketDesc_exOperationCompleted(object arg) {
            if ((this.CreateTicketDesc_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A cancelled call still reaches handlers here, with Cancelled set to true.
                this.CreateTicketDesc_exCompleted(this, new CreateTicketDesc_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateAttachment", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateAttachment(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] Data) {
            // Data follows XmlOut in the array because that is its declared position. Its
            // SoapElement attribute makes the serializer write the bytes as base64 text, which
            // grows the payload by a third: 3,000 bytes become 4,000 characters.
            object[] results = this.Invoke("CreateAttachment", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data});
            // Data is input only, so results still holds just XmlOut at index 0.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateAttachmentAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data) {
            // The Data array is passed on as is, with a null userState.
            this.CreateAttachmentAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, Data, null);
        }
        
        /// <remarks/>
        public void CreateAttachmentAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data, object userState) {
            // The callback field is created on the first CreateAttachment call and then reused.
            if ((this.CreateAttachmentOperationCompleted == null)) {
                this.CreateAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateAttachmentOperationCompleted);
            }
            // No copy of Data is made in this method, so the same array object is handed to
            // InvokeAsync along with the other values.
            this.InvokeAsync("CreateAttachment", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data}, this.CreateAttachmentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for CreateAttachment.
        /// </summary>
        private void OnCreateAttachmentOperationCompleted(object arg) {
            if ((this.CreateAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Even though Data was sent, the typed args carry only the reply values in
                // Results.
                this.CreateAttachmentCompleted(this, new CreateAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#CreateAttachment_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void CreateAttachment_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] Data) {
            // Seven values in total: User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut and
            // then the base64-encoded Data.
            object[] results = this.Invoke("CreateAttachment_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data});
            // Only XmlOut is returned, at index 0.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void CreateAttachment_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data) {
            // Forwards Data unchanged and a null userState.
            this.CreateAttachment_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, Data, null);
        }
        
        /// <remarks/>
        public void CreateAttachment_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, byte[] Data, object userState) {
            if ((this.CreateAttachment_exOperationCompleted == null)) {
                this.CreateAttachment_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateAttachment_exOperationCompleted);
            }
            // InvokeAsync reads the base64 marking of Data from the CreateAttachment_ex signature
            // through the name string.
            this.InvokeAsync("CreateAttachment_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut,
                        Data}, this.CreateAttachment_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when a queued CreateAttachment_ex call ends.
        /// </summary>
        private void OnCreateAttachment_exOperationCompleted(object arg) {
            if ((this.CreateAttachment_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Handlers should check Error before trusting that the upload reached the server.
                this.CreateAttachment_exCompleted(this, new CreateAttachment_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DownloadAttachments", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DownloadAttachments(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Unlike the upload calls, this signature carries no byte array, so the reply is the
            // XmlOut string alone.
            object[] results = this.Invoke("DownloadAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the reply XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DownloadAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload.
            this.DownloadAttachmentsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void DownloadAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.DownloadAttachmentsOperationCompleted == null)) {
                this.DownloadAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDownloadAttachmentsOperationCompleted);
            }
            // Queued under the name DownloadAttachments, with completion through the stored
            // callback.
            this.InvokeAsync("DownloadAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DownloadAttachmentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for DownloadAttachments.
        /// </summary>
        private void OnDownloadAttachmentsOperationCompleted(object arg) {
            if ((this.DownloadAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is passed whole to the typed args.
                this.DownloadAttachmentsCompleted(this, new DownloadAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DownloadAttachments_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DownloadAttachments_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The _ex twin of DownloadAttachments, with User and Password in place of Ticket.
            object[] results = this.Invoke("DownloadAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply overwrites the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void DownloadAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // userState defaults to null.
            this.DownloadAttachments_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void DownloadAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.DownloadAttachments_exOperationCompleted == null)) {
                this.DownloadAttachments_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDownloadAttachments_exOperationCompleted);
            }
            // Returns at once, and the outcome arrives in
            // OnDownloadAttachments_exOperationCompleted.
            this.InvokeAsync("DownloadAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DownloadAttachments_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished DownloadAttachments_ex call.
        /// </summary>
        private void OnDownloadAttachments_exOperationCompleted(object arg) {
            if ((this.DownloadAttachments_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised with this proxy as sender.
                this.DownloadAttachments_exCompleted(this, new DownloadAttachments_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AppRegistration", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void AppRegistration(string Ticket, string Version, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] InParam, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] ref byte[] OutParam) {
            // Both arrays are base64-encoded on the wire. OutParam is ref, so the bytes it holds
            // on entry are sent too: a 600-byte buffer adds 800 characters to the request.
            object[] results = this.Invoke("AppRegistration", new object[] {
                        Ticket,
                        Version,
                        InParam,
                        OutParam});
            // results[0] is the returned OutParam. The caller's reference is replaced rather than
            // filled in place, so other references to the old array keep the old bytes.
            OutParam = ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void AppRegistrationAsync(string Ticket, string Version, byte[] InParam, byte[] OutParam) {
            // Forwards both arrays and a null userState.
            this.AppRegistrationAsync(Ticket, Version, InParam, OutParam, null);
        }
        
        /// <remarks/>
        public void AppRegistrationAsync(string Ticket, string Version, byte[] InParam, byte[] OutParam, object userState) {
            if ((this.AppRegistrationOperationCompleted == null)) {
                this.AppRegistrationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAppRegistrationOperationCompleted);
            }
            // Four values are sent: Ticket, Version, InParam and OutParam, in that order.
            this.InvokeAsync("AppRegistration", new object[] {
                        Ticket,
                        Version,
                        InParam,
                        OutParam}, this.AppRegistrationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for AppRegistration.
        /// </summary>
        private void OnAppRegistrationOperationCompleted(object arg) {
            if ((this.AppRegistrationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Here Results[0] is a byte array rather than a string.
                this.AppRegistrationCompleted(this, new AppRegistrationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AppRegistration_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void AppRegistration_ex(string User, string Password, string Version, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] InParam, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] ref byte[] OutParam) {
            // There is no ExtAppID or PortalVersion here; the list is User, Password, Version,
            // InParam and OutParam.
            object[] results = this.Invoke("AppRegistration_ex", new object[] {
                        User,
                        Password,
                        Version,
                        InParam,
                        OutParam});
            // The returned byte array replaces OutParam.
            OutParam = ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void AppRegistration_exAsync(string User, string Password, string Version, byte[] InParam, byte[] OutParam) {
            // userState defaults to null.
            this.AppRegistration_exAsync(User, Password, Version, InParam, OutParam, null);
        }
        
        /// <remarks/>
        public void AppRegistration_exAsync(string User, string Password, string Version, byte[] InParam, byte[] OutParam, object userState) {
            if ((this.AppRegistration_exOperationCompleted == null)) {
                this.AppRegistration_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAppRegistration_exOperationCompleted);
            }
            // Queued under the name AppRegistration_ex, so the base64 markings from that signature
            // apply.
            this.InvokeAsync("AppRegistration_ex", new object[] {
                        User,
                        Password,
                        Version,
                        InParam,
                        OutParam}, this.AppRegistration_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs after a queued AppRegistration_ex call ends.
        /// </summary>
        private void OnAppRegistration_exOperationCompleted(object arg) {
            if ((this.AppRegistration_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Handlers receive the returned bytes through Results, or the failure through
                // Error.
                this.AppRegistration_exCompleted(this, new AppRegistration_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamValueRedefinitions", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamValueRedefinitions(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Takes the Ticket-based parameter list, with the reply in XmlOut.
            object[] results = this.Invoke("ParamValueRedefinitions", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the reply XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamValueRedefinitionsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload.
            this.ParamValueRedefinitionsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamValueRedefinitionsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.ParamValueRedefinitionsOperationCompleted == null)) {
                this.ParamValueRedefinitionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamValueRedefinitionsOperationCompleted);
            }
            // Completion is routed through ParamValueRedefinitionsOperationCompleted.
            this.InvokeAsync("ParamValueRedefinitions", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamValueRedefinitionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for ParamValueRedefinitions.
        /// </summary>
        private void OnParamValueRedefinitionsOperationCompleted(object arg) {
            if ((this.ParamValueRedefinitionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The outcome fields are copied unchanged into the typed args.
                this.ParamValueRedefinitionsCompleted(this, new ParamValueRedefinitionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ParamValueRedefinitions_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ParamValueRedefinitions_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // The _ex twin, with User and Password replacing Ticket.
            object[] results = this.Invoke("ParamValueRedefinitions_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply replaces the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ParamValueRedefinitions_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // userState defaults to null.
            this.ParamValueRedefinitions_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ParamValueRedefinitions_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.ParamValueRedefinitions_exOperationCompleted == null)) {
                this.ParamValueRedefinitions_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnParamValueRedefinitions_exOperationCompleted);
            }
            // Returns at once, and the result is seen only in ParamValueRedefinitions_exCompleted.
            this.InvokeAsync("ParamValueRedefinitions_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ParamValueRedefinitions_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished ParamValueRedefinitions_ex call.
        /// </summary>
        private void OnParamValueRedefinitions_exOperationCompleted(object arg) {
            if ((this.ParamValueRedefinitions_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised with this proxy as sender and the caller's token as UserState.
                this.ParamValueRedefinitions_exCompleted(this, new ParamValueRedefinitions_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OrganizationShipmentMethods", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void OrganizationShipmentMethods(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Uses the same Ticket-based list as HelpDeskTickets, with its own SOAPAction from the
            // attribute.
            object[] results = this.Invoke("OrganizationShipmentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the reply XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OrganizationShipmentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards a null userState.
            this.OrganizationShipmentMethodsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void OrganizationShipmentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The callback field is created once and reused by later OrganizationShipmentMethods
            // calls.
            if ((this.OrganizationShipmentMethodsOperationCompleted == null)) {
                this.OrganizationShipmentMethodsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationShipmentMethodsOperationCompleted);
            }
            // Completion goes through the delegate stored in
            // OrganizationShipmentMethodsOperationCompleted, with the caller's userState attached.
            this.InvokeAsync("OrganizationShipmentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrganizationShipmentMethodsOperationCompleted, userState);
        }
    }
}
