/*
 * Turns remote SOAP RPC operations into typed methods on a SoapHttpClientProtocol client, most in
 * both a blocking form and an event-based asynchronous form. A blocking method packs its arguments
 * into an object array in signature order and hands it to Invoke with the operation name. It then
 * reads the one reply value from results[0] and either returns it or writes it back into the ref
 * XmlOut parameter. An async method lazily caches one SendOrPostCallback per operation and queues
 * the same arguments with InvokeAsync; its On...Completed handler later wraps Results, Error,
 * Cancelled and UserState in a typed event args object and raises the matching Completed event.
 * Operations come in pairs: the plain one takes a Ticket, and the _ex one takes User and Password
 * in its place, with the remaining arguments unchanged.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    
    
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseConfiguration", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseConfiguration(string Ticket, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Invoke blocks until the reply arrives. The base class finds this operation's
            // serialization metadata by the name string, so the string must equal the method name,
            // and the array must list the arguments in the same order as the signature. XmlOut is
            // sent as an input too, because it is a ref parameter.
            object[] results = this.Invoke("LicenseConfiguration", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // The method returns void and has one ref parameter, so the reply array holds just
            // that value and results[0] is the new XmlOut. If Invoke threw on a SOAP fault or a
            // network error, this line never runs and the caller's XmlOut keeps its old value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseConfigurationAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut) {
            // Forwards with a null userState. Several calls made this way can be pending at once,
            // but their completion events cannot be told apart by UserState.
            this.LicenseConfigurationAsync(Ticket, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseConfigurationAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // The callback delegate is built only on the first async call and kept in the field,
            // so later calls of this operation reuse the same delegate.
            if ((this.LicenseConfigurationOperationCompleted == null)) {
                this.LicenseConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseConfigurationOperationCompleted);
            }
            // InvokeAsync returns at once. The reply is posted to the cached callback through the
            // synchronization context captured when the call started, so in a UI application the
            // handler runs on the calling thread. XmlOut is passed by value here: the caller's
            // variable is never updated, and the server's new value arrives only in the event's
            // results.
            this.InvokeAsync("LicenseConfiguration", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseConfigurationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives what the base class posts when the LicenseConfiguration call ends and turns it
        /// into the typed LicenseConfigurationCompleted event.
        /// </summary>
        private void OnLicenseConfigurationOperationCompleted(object arg) {
            // With no subscriber the reply is discarded, including any Error, and nothing else
            // reports it.
            if ((this.LicenseConfigurationCompleted != null)) {
                // The base class passes an InvokeCompletedEventArgs as the callback argument, so
                // this cast matches what InvokeAsync delivers.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are forwarded unchanged. When Error is
                // set or Cancelled is true, handlers should not rely on Results.
                this.LicenseConfigurationCompleted(this, new LicenseConfigurationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseConfiguration_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseConfiguration_ex(string User, string Password, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Same request as LicenseConfiguration, except that User and Password replace Ticket
            // as the first two of six values, in signature order. The credentials travel as
            // ordinary RPC arguments in the message body.
            object[] results = this.Invoke("LicenseConfiguration_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // As in LicenseConfiguration, results[0] is the ref value written back into XmlOut. A
            // fault thrown by Invoke leaves XmlOut untouched.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseConfiguration_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut) {
            // Null userState again. The reply for XmlOut comes back only through
            // LicenseConfiguration_exCompleted, never through the argument.
            this.LicenseConfiguration_exAsync(User, Password, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseConfiguration_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // Lazily creates the cached callback for this operation. It is a separate field from
            // the one for LicenseConfiguration, so the two operations never share a completion
            // path.
            if ((this.LicenseConfiguration_exOperationCompleted == null)) {
                this.LicenseConfiguration_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseConfiguration_exOperationCompleted);
            }
            // A non-null userState must differ from the userState of every call still pending,
            // because the base class keys pending calls by it; reusing one makes InvokeAsync
            // throw. The same object is the key that CancelAsync takes.
            this.InvokeAsync("LicenseConfiguration_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseConfiguration_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Maps the untyped completion of LicenseConfiguration_ex onto
        /// LicenseConfiguration_exCompleted.
        /// </summary>
        private void OnLicenseConfiguration_exOperationCompleted(object arg) {
            // The handler does nothing unless someone has subscribed before the reply is posted.
            if ((this.LicenseConfiguration_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The userState given to LicenseConfiguration_exAsync comes back here as
                // UserState, which lets a subscriber match replies to the calls that caused them.
                this.LicenseConfiguration_exCompleted(this, new LicenseConfiguration_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AttendanceWrite", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AttendanceWrite(string Ticket, long AutoIDZaznam, string Datum, string Cas, string Snimac, string IDPohyb, string Pohyb, string Akce, string ID, string Metoda, string PorPpv, string Foto) {
            // Sends twelve values in signature order. AutoIDZaznam is a long and is boxed into the
            // object array, and the other eleven are strings. No argument is ref, so the reply
            // carries only the return value.
            object[] results = this.Invoke("AttendanceWrite", new object[] {
                        Ticket,
                        AutoIDZaznam,
                        Datum,
                        Cas,
                        Snimac,
                        IDPohyb,
                        Pohyb,
                        Akce,
                        ID,
                        Metoda,
                        PorPpv,
                        Foto});
            // Here results[0] is the operation's return string rather than a ref value. A null in
            // the reply stays null through the cast.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AttendanceWriteAsync(string Ticket, long AutoIDZaznam, string Datum, string Cas, string Snimac, string IDPohyb, string Pohyb, string Akce, string ID, string Metoda, string PorPpv, string Foto) {
            // Convenience overload: forwards all twelve values with a null userState.
            this.AttendanceWriteAsync(Ticket, AutoIDZaznam, Datum, Cas, Snimac, IDPohyb, Pohyb, Akce, ID, Metoda, PorPpv, Foto, null);
        }
        
        /// <remarks/>
        public void AttendanceWriteAsync(string Ticket, long AutoIDZaznam, string Datum, string Cas, string Snimac, string IDPohyb, string Pohyb, string Akce, string ID, string Metoda, string PorPpv, string Foto, object userState) {
            // Creates the AttendanceWrite callback once and reuses it for every later async write.
            if ((this.AttendanceWriteOperationCompleted == null)) {
                this.AttendanceWriteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAttendanceWriteOperationCompleted);
            }
            // The twelve values are copied into a new array now, so reassigning the caller's
            // variables after this call does not alter the queued request.
            this.InvokeAsync("AttendanceWrite", new object[] {
                        Ticket,
                        AutoIDZaznam,
                        Datum,
                        Cas,
                        Snimac,
                        IDPohyb,
                        Pohyb,
                        Akce,
                        ID,
                        Metoda,
                        PorPpv,
                        Foto}, this.AttendanceWriteOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the queued AttendanceWrite request finishes, fails or is cancelled.
        /// </summary>
        private void OnAttendanceWriteOperationCompleted(object arg) {
            // Skips raising the event when it has no subscriber, so a failed write queued this way
            // goes unnoticed.
            if ((this.AttendanceWriteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The returned string, when there is one, is the first element of Results inside
                // the new event args.
                this.AttendanceWriteCompleted(this, new AttendanceWriteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AttendanceWrite_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AttendanceWrite_ex(string User, string Password, long AutoIDZaznam, string Datum, string Cas, string Snimac, string IDPohyb, string Pohyb, string Akce, string ID, string Metoda, string PorPpv, string Foto) {
            // Thirteen values: User and Password take Ticket's place, followed by the same eleven
            // values as AttendanceWrite in the same order. AutoIDZaznam is the third element here,
            // so a reordering of this array would send it under the wrong parameter.
            object[] results = this.Invoke("AttendanceWrite_ex", new object[] {
                        User,
                        Password,
                        AutoIDZaznam,
                        Datum,
                        Cas,
                        Snimac,
                        IDPohyb,
                        Pohyb,
                        Akce,
                        ID,
                        Metoda,
                        PorPpv,
                        Foto});
            // The return string is the only reply value, read from the first slot.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AttendanceWrite_exAsync(string User, string Password, long AutoIDZaznam, string Datum, string Cas, string Snimac, string IDPohyb, string Pohyb, string Akce, string ID, string Metoda, string PorPpv, string Foto) {
            // Null userState, so several concurrent AttendanceWrite_ex calls cannot be told apart
            // by UserState on completion.
            this.AttendanceWrite_exAsync(User, Password, AutoIDZaznam, Datum, Cas, Snimac, IDPohyb, Pohyb, Akce, ID, Metoda, PorPpv, Foto, null);
        }
        
        /// <remarks/>
        public void AttendanceWrite_exAsync(string User, string Password, long AutoIDZaznam, string Datum, string Cas, string Snimac, string IDPohyb, string Pohyb, string Akce, string ID, string Metoda, string PorPpv, string Foto, object userState) {
            // Lazily caches the AttendanceWrite_ex callback so that each async call does not build
            // a new delegate.
            if ((this.AttendanceWrite_exOperationCompleted == null)) {
                this.AttendanceWrite_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAttendanceWrite_exOperationCompleted);
            }
            // Queues the thirteen values under the operation name "AttendanceWrite_ex"; that name
            // must match a method carrying SoapRpcMethodAttribute, or the base class cannot find
            // the message layout.
            this.InvokeAsync("AttendanceWrite_ex", new object[] {
                        User,
                        Password,
                        AutoIDZaznam,
                        Datum,
                        Cas,
                        Snimac,
                        IDPohyb,
                        Pohyb,
                        Akce,
                        ID,
                        Metoda,
                        PorPpv,
                        Foto}, this.AttendanceWrite_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Translates the base class's completion into AttendanceWrite_exCompleted.
        /// </summary>
        private void OnAttendanceWrite_exOperationCompleted(object arg) {
            // Without a subscriber the result and any error are dropped.
            if ((this.AttendanceWrite_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the four completion fields in AttendanceWrite_exCompletedEventArgs and
                // raises the event with this client as the sender.
                this.AttendanceWrite_exCompleted(this, new AttendanceWrite_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AttendanceRead", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AttendanceRead(string Ticket, string XMLIN) {
            // Only two values are sent: Ticket and XMLIN. The reply has no ref parameter, so it
            // contains only the return value.
            object[] results = this.Invoke("AttendanceRead", new object[] {
                        Ticket,
                        XMLIN});
            // Returns the first reply value cast to string. A SOAP fault makes Invoke throw before
            // this line runs, so no partial result is returned.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AttendanceReadAsync(string Ticket, string XMLIN) {
            // Forwards to the userState overload with null.
            this.AttendanceReadAsync(Ticket, XMLIN, null);
        }
        
        /// <remarks/>
        public void AttendanceReadAsync(string Ticket, string XMLIN, object userState) {
            // First use builds the AttendanceRead callback, and later calls find the field already
            // set.
            if ((this.AttendanceReadOperationCompleted == null)) {
                this.AttendanceReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAttendanceReadOperationCompleted);
            }
            // Starts the two-argument request without blocking; its outcome arrives through
            // OnAttendanceReadOperationCompleted.
            this.InvokeAsync("AttendanceRead", new object[] {
                        Ticket,
                        XMLIN}, this.AttendanceReadOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for AttendanceRead: converts the posted argument and raises the typed
        /// event.
        /// </summary>
        private void OnAttendanceReadOperationCompleted(object arg) {
            // The reply is raised only if a handler is attached.
            if ((this.AttendanceReadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards Results, Error, Cancelled and UserState unchanged into
                // AttendanceReadCompletedEventArgs.
                this.AttendanceReadCompleted(this, new AttendanceReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AttendanceRead_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AttendanceRead_ex(string User, string Password, string XMLIN) {
            // Three values in order: User, Password, then XMLIN. This is AttendanceRead with
            // credentials in place of the Ticket.
            object[] results = this.Invoke("AttendanceRead_ex", new object[] {
                        User,
                        Password,
                        XMLIN});
            // Returns the reply string from results[0]; the order of the request array has no
            // effect on this index because the reply holds only the return value.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AttendanceRead_exAsync(string User, string Password, string XMLIN) {
            // Convenience form with a null userState.
            this.AttendanceRead_exAsync(User, Password, XMLIN, null);
        }
        
        /// <remarks/>
        public void AttendanceRead_exAsync(string User, string Password, string XMLIN, object userState) {
            // The delegate is stored per operation, so AttendanceRead_ex completions are always
            // routed to their own handler.
            if ((this.AttendanceRead_exOperationCompleted == null)) {
                this.AttendanceRead_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAttendanceRead_exOperationCompleted);
            }
            // Queues the three values. Each call that is still pending and has a non-null
            // userState must use a distinct object.
            this.InvokeAsync("AttendanceRead_ex", new object[] {
                        User,
                        Password,
                        XMLIN}, this.AttendanceRead_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the posted completion of AttendanceRead_ex into the typed event.
        /// </summary>
        private void OnAttendanceRead_exOperationCompleted(object arg) {
            // No subscriber means the reply is discarded.
            if ((this.AttendanceRead_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises AttendanceRead_exCompleted with this client as sender and the completion
                // data copied across.
                this.AttendanceRead_exCompleted(this, new AttendanceRead_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseContracts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseContracts(string Ticket, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Same shape as LicenseConfiguration: four inputs plus XmlOut, which is sent now and
            // replaced by the reply.
            object[] results = this.Invoke("LicenseContracts", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // The single reply value is the new XmlOut. The cast to string fails only if the
            // server's value does not deserialize as a string.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseContractsAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut) {
            // Null userState overload; the reply for XmlOut is delivered only through
            // LicenseContractsCompleted.
            this.LicenseContractsAsync(Ticket, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseContractsAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // Caches the LicenseContracts callback on first use.
            if ((this.LicenseContractsOperationCompleted == null)) {
                this.LicenseContractsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseContractsOperationCompleted);
            }
            // The XmlOut passed here is sent as input only; the caller's variable is never written
            // by the async path.
            this.InvokeAsync("LicenseContracts", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseContractsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handler for the finished LicenseContracts call.
        /// </summary>
        private void OnLicenseContractsOperationCompleted(object arg) {
            // Guard against raising an event that has no subscribers, which would otherwise throw
            // NullReferenceException.
            if ((this.LicenseContractsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds LicenseContractsCompletedEventArgs from the posted data and raises the
                // event.
                this.LicenseContractsCompleted(this, new LicenseContractsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseContracts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseContracts_ex(string User, string Password, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Six values, with User and Password in place of Ticket. The remaining four keep the
            // order NDN, Version, XmlIn, XmlOut.
            object[] results = this.Invoke("LicenseContracts_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // Writes the reply back into the caller's XmlOut. This happens only after a successful
            // round trip.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseContracts_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut) {
            // Forwards with null as userState.
            this.LicenseContracts_exAsync(User, Password, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseContracts_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // Creates the LicenseContracts_ex delegate only when the field is still null.
            if ((this.LicenseContracts_exOperationCompleted == null)) {
                this.LicenseContracts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseContracts_exOperationCompleted);
            }
            // Queues the six values; completion arrives later through
            // OnLicenseContracts_exOperationCompleted.
            this.InvokeAsync("LicenseContracts_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseContracts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the untyped completion of LicenseContracts_ex into its typed event.
        /// </summary>
        private void OnLicenseContracts_exOperationCompleted(object arg) {
            // Does nothing when no handler is attached.
            if ((this.LicenseContracts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the four completion fields into LicenseContracts_exCompletedEventArgs
                // unchanged.
                this.LicenseContracts_exCompleted(this, new LicenseContracts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseNDNContracts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseNDNContracts(string Ticket, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Same argument layout as LicenseContracts but a different remote operation name, so
            // the two calls must not share a name string.
            object[] results = this.Invoke("LicenseNDNContracts", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // Reply slot zero holds the returned XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseNDNContractsAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut) {
            // Uses a null userState for a fire-and-forget style call whose reply appears only in
            // LicenseNDNContractsCompleted.
            this.LicenseNDNContractsAsync(Ticket, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseNDNContractsAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // One cached callback per operation; this field belongs to LicenseNDNContracts only.
            if ((this.LicenseNDNContractsOperationCompleted == null)) {
                this.LicenseNDNContractsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseNDNContractsOperationCompleted);
            }
            // Queues the five values and returns immediately.
            this.InvokeAsync("LicenseNDNContracts", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseNDNContractsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the posted completion for LicenseNDNContracts.
        /// </summary>
        private void OnLicenseNDNContractsOperationCompleted(object arg) {
            // Drops the result silently when nobody has subscribed.
            if ((this.LicenseNDNContractsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises LicenseNDNContractsCompleted with Results, Error, Cancelled and UserState
                // passed through.
                this.LicenseNDNContractsCompleted(this, new LicenseNDNContractsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseNDNContracts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseNDNContracts_ex(string User, string Password, string NDN, string Version, string XmlIn, ref string XmlOut) {
            // Six values: User and Password first, then NDN, Version, XmlIn and XmlOut, matching
            // the signature order.
            object[] results = this.Invoke("LicenseNDNContracts_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            // Replaces the caller's XmlOut with the reply value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void LicenseNDNContracts_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut) {
            // Null userState forwarding overload.
            this.LicenseNDNContracts_exAsync(User, Password, NDN, Version, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void LicenseNDNContracts_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            // Builds the LicenseNDNContracts_ex callback lazily and stores it for reuse.
            if ((this.LicenseNDNContracts_exOperationCompleted == null)) {
                this.LicenseNDNContracts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseNDNContracts_exOperationCompleted);
            }
            // Queues the request. A duplicate non-null userState among pending calls makes this
            // call throw instead of sending.
            this.InvokeAsync("LicenseNDNContracts_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseNDNContracts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for LicenseNDNContracts_ex.
        /// </summary>
        private void OnLicenseNDNContracts_exOperationCompleted(object arg) {
            // Raises nothing when no handler is attached.
            if ((this.LicenseNDNContracts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the completion data in LicenseNDNContracts_exCompletedEventArgs.
                this.LicenseNDNContracts_exCompleted(this, new LicenseNDNContracts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AttendanceBioAdd", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AttendanceBioAdd(string Ticket, string IDOsoba, string TextKod, string OtiskPrstu) {
            // Sends Ticket, IDOsoba, TextKod and OtiskPrstu as four strings in signature order.
            // Nothing is passed by ref, so the reply carries just the return value.
            object[] results = this.Invoke("AttendanceBioAdd", new object[] {
                        Ticket,
                        IDOsoba,
                        TextKod,
                        OtiskPrstu});
            // Returns the reply string, or throws if Invoke threw on a fault.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AttendanceBioAddAsync(string Ticket, string IDOsoba, string TextKod, string OtiskPrstu) {
            // Forwards with a null userState.
            this.AttendanceBioAddAsync(Ticket, IDOsoba, TextKod, OtiskPrstu, null);
        }
        
        /// <remarks/>
        public void AttendanceBioAddAsync(string Ticket, string IDOsoba, string TextKod, string OtiskPrstu, object userState) {
            // Caches the AttendanceBioAdd callback on first async use.
            if ((this.AttendanceBioAddOperationCompleted == null)) {
                this.AttendanceBioAddOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAttendanceBioAddOperationCompleted);
            }
            // Copies the four strings into a new array and queues the request.
            this.InvokeAsync("AttendanceBioAdd", new object[] {
                        Ticket,
                        IDOsoba,
                        TextKod,
                        OtiskPrstu}, this.AttendanceBioAddOperationCompleted, userState);
        }
        
        /// <summary>
        /// Handles the posted completion of AttendanceBioAdd.
        /// </summary>
        private void OnAttendanceBioAddOperationCompleted(object arg) {
            // Skips everything when the event has no subscribers.
            if ((this.AttendanceBioAddCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The return string, if the call succeeded, is inside Results of the new event
                // args.
                this.AttendanceBioAddCompleted(this, new AttendanceBioAddCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AttendanceBioAdd_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string AttendanceBioAdd_ex(string User, string Password, string IDOsoba, string TextKod, string OtiskPrstu) {
            // Five values: User and Password instead of Ticket, then IDOsoba, TextKod and
            // OtiskPrstu.
            object[] results = this.Invoke("AttendanceBioAdd_ex", new object[] {
                        User,
                        Password,
                        IDOsoba,
                        TextKod,
                        OtiskPrstu});
            // Returns the one reply value as a string.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void AttendanceBioAdd_exAsync(string User, string Password, string IDOsoba, string TextKod, string OtiskPrstu) {
            // Null userState overload.
            this.AttendanceBioAdd_exAsync(User, Password, IDOsoba, TextKod, OtiskPrstu, null);
        }
        
        /// <remarks/>
        public void AttendanceBioAdd_exAsync(string User, string Password, string IDOsoba, string TextKod, string OtiskPrstu, object userState) {
            // Creates the AttendanceBioAdd_ex delegate only once per client instance.
            if ((this.AttendanceBioAdd_exOperationCompleted == null)) {
                this.AttendanceBioAdd_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAttendanceBioAdd_exOperationCompleted);
            }
            // Queues the five values with the cached callback and the caller's userState.
            this.InvokeAsync("AttendanceBioAdd_ex", new object[] {
                        User,
                        Password,
                        IDOsoba,
                        TextKod,
                        OtiskPrstu}, this.AttendanceBioAdd_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the completion of AttendanceBioAdd_ex into its typed event.
        /// </summary>
        private void OnAttendanceBioAdd_exOperationCompleted(object arg) {
            // No subscriber, no notification.
            if ((this.AttendanceBioAdd_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the completion fields through unchanged to
                // AttendanceBioAdd_exCompletedEventArgs.
                this.AttendanceBioAdd_exCompleted(this, new AttendanceBioAdd_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskDeviceVersions", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskDeviceVersions(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Sends Ticket, ExtAppID, PortalVersion, XmlIn and the current XmlOut, in that order.
            object[] results = this.Invoke("HelpDeskDeviceVersions", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply's only value becomes the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersionsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload; the result is read from HelpDeskDeviceVersionsCompleted.
            this.HelpDeskDeviceVersionsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersionsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Caches the HelpDeskDeviceVersions callback on first use.
            if ((this.HelpDeskDeviceVersionsOperationCompleted == null)) {
                this.HelpDeskDeviceVersionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskDeviceVersionsOperationCompleted);
            }
            // XmlOut is passed by value here and is sent only as input.
            this.InvokeAsync("HelpDeskDeviceVersions", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskDeviceVersionsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Turns the posted completion of HelpDeskDeviceVersions into the typed event.
        /// </summary>
        private void OnHelpDeskDeviceVersionsOperationCompleted(object arg) {
            // With no handler attached the reply is discarded.
            if ((this.HelpDeskDeviceVersionsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises HelpDeskDeviceVersionsCompleted carrying Results, Error, Cancelled and
                // UserState.
                this.HelpDeskDeviceVersionsCompleted(this, new HelpDeskDeviceVersionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskDeviceVersions_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskDeviceVersions_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password replace Ticket, so this sends six values where the plain form
            // sends five.
            object[] results = this.Invoke("HelpDeskDeviceVersions_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Writes results[0] back into XmlOut after a successful call.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersions_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with null as userState.
            this.HelpDeskDeviceVersions_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersions_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates this operation's callback once and keeps it in its own field.
            if ((this.HelpDeskDeviceVersions_exOperationCompleted == null)) {
                this.HelpDeskDeviceVersions_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskDeviceVersions_exOperationCompleted);
            }
            // Queues the six values; the order must stay the same as in the blocking form.
            this.InvokeAsync("HelpDeskDeviceVersions_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskDeviceVersions_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for HelpDeskDeviceVersions_ex.
        /// </summary>
        private void OnHelpDeskDeviceVersions_exOperationCompleted(object arg) {
            // Does nothing without subscribers.
            if ((this.HelpDeskDeviceVersions_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises HelpDeskDeviceVersions_exCompleted with the unchanged completion data.
                this.HelpDeskDeviceVersions_exCompleted(this, new HelpDeskDeviceVersions_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskDeviceVersionRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskDeviceVersionRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Same five-value layout as HelpDeskDeviceVersions, but the operation name string
            // selects a different remote operation.
            object[] results = this.Invoke("HelpDeskDeviceVersionRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The returned value replaces the caller's XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersionRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState convenience overload.
            this.HelpDeskDeviceVersionRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersionRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily caches the HelpDeskDeviceVersionRelations callback.
            if ((this.HelpDeskDeviceVersionRelationsOperationCompleted == null)) {
                this.HelpDeskDeviceVersionRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskDeviceVersionRelationsOperationCompleted);
            }
            // Queues the request without blocking the caller.
            this.InvokeAsync("HelpDeskDeviceVersionRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskDeviceVersionRelationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the posted completion of HelpDeskDeviceVersionRelations.
        /// </summary>
        private void OnHelpDeskDeviceVersionRelationsOperationCompleted(object arg) {
            // Raises nothing when no handler is attached.
            if ((this.HelpDeskDeviceVersionRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the four completion fields in
                // HelpDeskDeviceVersionRelationsCompletedEventArgs.
                this.HelpDeskDeviceVersionRelationsCompleted(this, new HelpDeskDeviceVersionRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#HelpDeskDeviceVersionRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void HelpDeskDeviceVersionRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Six values: credentials first, then ExtAppID, PortalVersion, XmlIn and XmlOut.
            object[] results = this.Invoke("HelpDeskDeviceVersionRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Copies the reply into XmlOut; if Invoke threw, the caller's value is unchanged.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersionRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with null userState.
            this.HelpDeskDeviceVersionRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void HelpDeskDeviceVersionRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Builds the delegate on first use only.
            if ((this.HelpDeskDeviceVersionRelations_exOperationCompleted == null)) {
                this.HelpDeskDeviceVersionRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnHelpDeskDeviceVersionRelations_exOperationCompleted);
            }
            // Queues the six values together with the caller's userState.
            this.InvokeAsync("HelpDeskDeviceVersionRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.HelpDeskDeviceVersionRelations_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for HelpDeskDeviceVersionRelations_ex.
        /// </summary>
        private void OnHelpDeskDeviceVersionRelations_exOperationCompleted(object arg) {
            // Drops the reply when nobody listens.
            if ((this.HelpDeskDeviceVersionRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises the typed event with the completion data passed through.
                this.HelpDeskDeviceVersionRelations_exCompleted(this, new HelpDeskDeviceVersionRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ProcessTransportLocations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ProcessTransportLocations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Same five-value ref layout as the help-desk calls: Ticket, ExtAppID, PortalVersion,
            // XmlIn, XmlOut.
            object[] results = this.Invoke("ProcessTransportLocations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The one reply value becomes the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void ProcessTransportLocationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload; the result arrives through
            // ProcessTransportLocationsCompleted.
            this.ProcessTransportLocationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void ProcessTransportLocationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Caches the ProcessTransportLocations callback on first async use.
            if ((this.ProcessTransportLocationsOperationCompleted == null)) {
                this.ProcessTransportLocationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnProcessTransportLocationsOperationCompleted);
            }
            // Queues the request; XmlOut is sent by value and is never written back on this path.
            this.InvokeAsync("ProcessTransportLocations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ProcessTransportLocationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the posted completion of ProcessTransportLocations into its typed event.
        /// </summary>
        private void OnProcessTransportLocationsOperationCompleted(object arg) {
            // No subscriber means no notification and no error report.
            if ((this.ProcessTransportLocationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards Results, Error, Cancelled and UserState unchanged.
                this.ProcessTransportLocationsCompleted(this, new ProcessTransportLocationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ProcessTransportLocations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ProcessTransportLocations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Six values with User and Password in place of Ticket. Invoke blocks until the server
            // replies or throws.
            object[] results = this.Invoke("ProcessTransportLocations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Assigns the reply to XmlOut only after Invoke returns normally.
            XmlOut = ((string)(results[0]));
        }
    }
}
