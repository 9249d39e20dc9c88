/*
 * Exposes each remote application-server operation through three kinds of entry point on a SOAP
 * client proxy: a blocking method, a pair of non-blocking overloads, and a private completion
 * handler that raises a typed event. A blocking call packs its arguments into an object array in
 * declaration order and hands it, with the operation name, to the base class Invoke. Invoke finds
 * this class's method of that name, reads its SOAP attributes, sends the RPC request and returns
 * the decoded output values, of which element 0 is the string result. A non-blocking call goes
 * through InvokeAsync, creates one reusable callback per operation on first use and stores it in a
 * field, and later has that callback run with an InvokeCompletedEventArgs that the handler rewraps
 * for subscribers. Every operation except MCLGetConfiguration has an _ex twin that sends a user
 * name and password in place of the ticket and keeps the remaining arguments unchanged.
 */
namespace FENDANIA.Shop.Import.QIConnection
{
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The SOAP action "urn:TELVINIA.AppServer#WaterIndustryOfftakePoints" and the request and
        /// response namespaces "urn:AppServer" are what the server dispatches on. They must match
        /// the service contract exactly. RPC style means each argument is sent as its own named
        /// part, so the parameter names here are also the wire names.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WaterIndustryOfftakePoints", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WaterIndustryOfftakePoints(string Ticket, string XMLIN) {
            // The string passed to Invoke must equal the name of this very method, because the
            // base class looks the method up by that name to read its SOAP action and namespaces.
            // Renaming the method without changing this literal makes the call fail at run time.
            // The array is matched to the parameters by position, so Ticket must stay first and
            // XMLIN second.
            object[] results = this.Invoke("WaterIndustryOfftakePoints", new object[] {
                        Ticket,
                        XMLIN});
            // Invoke returns the return value and any out parameters as an object array, with the
            // return value at index 0. The cast yields null if the response carries a nil value. A
            // SOAP fault from the server is thrown out of Invoke as an exception, so this line
            // runs only when a normal response came back.
            return ((string)(results[0]));
        }

        /// <summary>
        /// Passes a null user state, so callers that start several calls at once should use the
        /// overload that takes a state if they need to tell the results apart.
        /// </summary>
        public void WaterIndustryOfftakePointsAsync(string Ticket, string XMLIN) {
            this.WaterIndustryOfftakePointsAsync(Ticket, XMLIN, null);
        }

        /// <summary>
        /// userState is carried through InvokeAsync untouched and comes back as UserState on the
        /// completion event. It is also the key that CancelAsync on the base class uses to abort
        /// this particular outstanding call.
        /// </summary>
        public void WaterIndustryOfftakePointsAsync(string Ticket, string XMLIN, object userState) {
            // The delegate is built on first use and then kept in the field, so every later
            // non-blocking call to this operation reuses the same callback object instead of
            // allocating a new one.
            if ((this.WaterIndustryOfftakePointsOperationCompleted == null)) {
                this.WaterIndustryOfftakePointsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWaterIndustryOfftakePointsOperationCompleted);
            }
            // InvokeAsync returns at once while the request runs in the background. The callback
            // is later posted through the synchronization context captured at this point, so a
            // call started on a UI thread reports back on that thread.
            this.InvokeAsync("WaterIndustryOfftakePoints", new object[] {
                        Ticket,
                        XMLIN}, this.WaterIndustryOfftakePointsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the background request ends, whether it succeeded, failed or was cancelled;
        /// arg is the InvokeCompletedEventArgs built by the base class.
        /// </summary>
        private void OnWaterIndustryOfftakePointsOperationCompleted(object arg) {
            // With no subscriber the outcome is dropped, including any error. The error of a
            // failed background request is delivered only through this event, not thrown to
            // whoever started the call.
            if ((this.WaterIndustryOfftakePointsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied into the operation-specific
                // event args, and this proxy instance is passed as sender.
                this.WaterIndustryOfftakePointsCompleted(this, new WaterIndustryOfftakePointsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Twin of the ticket-based call: user name and password take the ticket's place as the
        /// first two RPC parts. The action string differs only by its _ex suffix, and that string
        /// is what routes the request to a separate server operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WaterIndustryOfftakePoints_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WaterIndustryOfftakePoints_ex(string User, string Password, string XMLIN) {
            // User and Password are sent as ordinary body arguments on each call; this method
            // neither obtains nor keeps a ticket.
            object[] results = this.Invoke("WaterIndustryOfftakePoints_ex", new object[] {
                        User,
                        Password,
                        XMLIN});
            // As in the ticket variant, index 0 holds the returned string, and a fault is thrown
            // by Invoke before this line is reached.
            return ((string)(results[0]));
        }

        /// <summary>
        /// Convenience overload with a null user state, leaving completion handlers unable to
        /// distinguish concurrent calls by state.
        /// </summary>
        public void WaterIndustryOfftakePoints_exAsync(string User, string Password, string XMLIN) {
            this.WaterIndustryOfftakePoints_exAsync(User, Password, XMLIN, null);
        }

        public void WaterIndustryOfftakePoints_exAsync(string User, string Password, string XMLIN, object userState) {
            if ((this.WaterIndustryOfftakePoints_exOperationCompleted == null)) {
                // Uses its own callback field, separate from the ticket variant's, so the two
                // operations raise different completion events.
                this.WaterIndustryOfftakePoints_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWaterIndustryOfftakePoints_exOperationCompleted);
            }
            // The operation name here must carry the _ex suffix so that the base class resolves
            // the _ex method's SOAP action and not the ticket variant's.
            this.InvokeAsync("WaterIndustryOfftakePoints_ex", new object[] {
                        User,
                        Password,
                        XMLIN}, this.WaterIndustryOfftakePoints_exOperationCompleted, userState);
        }
        
        private void OnWaterIndustryOfftakePoints_exOperationCompleted(object arg) {
            if ((this.WaterIndustryOfftakePoints_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results still hold the raw output array; index 0 is the server's string reply
                // once the request has succeeded.
                this.WaterIndustryOfftakePoints_exCompleted(this, new WaterIndustryOfftakePoints_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same ticket-plus-XML shape as the offtake-point call but a different SOAP action. XMLIN
        /// travels as a single string part, so markup inside it is escaped as text by the
        /// serializer rather than embedded as XML elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WaterIndustryCreateSMS", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WaterIndustryCreateSMS(string Ticket, string XMLIN) {
            // Argument order follows the parameter list, and Invoke maps the array onto the SOAP
            // parts by position.
            object[] results = this.Invoke("WaterIndustryCreateSMS", new object[] {
                        Ticket,
                        XMLIN});
            // Blocks the calling thread until the reply arrives or the proxy's Timeout elapses; a
            // timeout surfaces as an exception from Invoke.
            return ((string)(results[0]));
        }

        public void WaterIndustryCreateSMSAsync(string Ticket, string XMLIN) {
            this.WaterIndustryCreateSMSAsync(Ticket, XMLIN, null);
        }

        /// <summary>
        /// Same pattern as the other non-blocking overloads: create the callback once, then queue
        /// the request with the caller's state.
        /// </summary>
        public void WaterIndustryCreateSMSAsync(string Ticket, string XMLIN, object userState) {
            if ((this.WaterIndustryCreateSMSOperationCompleted == null)) {
                this.WaterIndustryCreateSMSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWaterIndustryCreateSMSOperationCompleted);
            }
            this.InvokeAsync("WaterIndustryCreateSMS", new object[] {
                        Ticket,
                        XMLIN}, this.WaterIndustryCreateSMSOperationCompleted, userState);
        }
        
        /// <summary>
        /// Invoked on the captured synchronization context once the background request ends.
        /// </summary>
        private void OnWaterIndustryCreateSMSOperationCompleted(object arg) {
            // Reading the event field and then raising it would race with a subscriber that
            // unsubscribes on another thread; as written, the field is read twice.
            if ((this.WaterIndustryCreateSMSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WaterIndustryCreateSMSCompleted(this, new WaterIndustryCreateSMSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin of the SMS call; the three RPC parts are sent in the order User,
        /// Password, XMLIN.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WaterIndustryCreateSMS_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WaterIndustryCreateSMS_ex(string User, string Password, string XMLIN) {
            // The array length must match the method's three parameters, because Invoke serializes
            // exactly the parts listed for this method.
            object[] results = this.Invoke("WaterIndustryCreateSMS_ex", new object[] {
                        User,
                        Password,
                        XMLIN});
            // A null here means the server answered with a nil or empty return part; callers
            // should check before parsing it as XML.
            return ((string)(results[0]));
        }

        public void WaterIndustryCreateSMS_exAsync(string User, string Password, string XMLIN) {
            this.WaterIndustryCreateSMS_exAsync(User, Password, XMLIN, null);
        }

        /// <summary>
        /// The state object passed in is returned untouched in the event args; the proxy never
        /// inspects it.
        /// </summary>
        public void WaterIndustryCreateSMS_exAsync(string User, string Password, string XMLIN, object userState) {
            if ((this.WaterIndustryCreateSMS_exOperationCompleted == null)) {
                this.WaterIndustryCreateSMS_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWaterIndustryCreateSMS_exOperationCompleted);
            }
            // The same three values are re-listed here, so any parameter change must be made both
            // in this array and in the blocking method.
            this.InvokeAsync("WaterIndustryCreateSMS_ex", new object[] {
                        User,
                        Password,
                        XMLIN}, this.WaterIndustryCreateSMS_exOperationCompleted, userState);
        }
        
        private void OnWaterIndustryCreateSMS_exOperationCompleted(object arg) {
            if ((this.WaterIndustryCreateSMS_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The completion event for the _ex variant is raised only for calls started
                // through the _ex overloads.
                this.WaterIndustryCreateSMS_exCompleted(this, new WaterIndustryCreateSMS_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The XML argument is named xmlInput here rather than XMLIN. Under RPC style the parameter
        /// name is the wire element name, so renaming it to match the others would change the
        /// request the server receives.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#TerminalCommunicate", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string TerminalCommunicate(string Ticket, string xmlInput) {
            // Ticket first, xmlInput second, exactly as declared on the method.
            object[] results = this.Invoke("TerminalCommunicate", new object[] {
                        Ticket,
                        xmlInput});
            // The reply is returned as a raw string; no parsing or validation happens on the
            // client.
            return ((string)(results[0]));
        }

        public void TerminalCommunicateAsync(string Ticket, string xmlInput) {
            this.TerminalCommunicateAsync(Ticket, xmlInput, null);
        }

        /// <summary>
        /// Starts the background request and returns before any network traffic is complete.
        /// </summary>
        public void TerminalCommunicateAsync(string Ticket, string xmlInput, object userState) {
            if ((this.TerminalCommunicateOperationCompleted == null)) {
                this.TerminalCommunicateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTerminalCommunicateOperationCompleted);
            }
            // The name string matches the blocking method so that its SOAP attribute drives the
            // async request as well.
            this.InvokeAsync("TerminalCommunicate", new object[] {
                        Ticket,
                        xmlInput}, this.TerminalCommunicateOperationCompleted, userState);
        }
        
        private void OnTerminalCommunicateOperationCompleted(object arg) {
            if ((this.TerminalCommunicateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers read the outcome from the event args and should check Error and
                // Cancelled before using the result.
                this.TerminalCommunicateCompleted(this, new TerminalCommunicateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin of the terminal call, with the same xmlInput element name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#TerminalCommunicate_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string TerminalCommunicate_ex(string User, string Password, string xmlInput) {
            // Three parts: User, Password and xmlInput, in declaration order.
            object[] results = this.Invoke("TerminalCommunicate_ex", new object[] {
                        User,
                        Password,
                        xmlInput});
            return ((string)(results[0]));
        }

        public void TerminalCommunicate_exAsync(string User, string Password, string xmlInput) {
            this.TerminalCommunicate_exAsync(User, Password, xmlInput, null);
        }

        /// <summary>
        /// The userState overload lets one handler match each completion to the call that started
        /// it.
        /// </summary>
        public void TerminalCommunicate_exAsync(string User, string Password, string xmlInput, object userState) {
            if ((this.TerminalCommunicate_exOperationCompleted == null)) {
                this.TerminalCommunicate_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTerminalCommunicate_exOperationCompleted);
            }
            // Shares nothing with the ticket variant but the pattern; each has its own callback
            // field and event.
            this.InvokeAsync("TerminalCommunicate_ex", new object[] {
                        User,
                        Password,
                        xmlInput}, this.TerminalCommunicate_exOperationCompleted, userState);
        }
        
        private void OnTerminalCommunicate_exOperationCompleted(object arg) {
            if ((this.TerminalCommunicate_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Sender is this proxy, so a handler attached to several proxies can tell which
                // one completed.
                this.TerminalCommunicate_exCompleted(this, new TerminalCommunicate_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes an extra ExtAppID argument between the ticket and the XML payload; all three are
        /// sent as strings.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WMSCall", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WMSCall(string Ticket, string ExtAppID, string xmlInput) {
            // ExtAppID must stay between Ticket and xmlInput in this array, because the parts are
            // matched to the method signature by position.
            object[] results = this.Invoke("WMSCall", new object[] {
                        Ticket,
                        ExtAppID,
                        xmlInput});
            // Index 0 is the single return value; this operation has no out parameters, so the
            // array holds nothing further the client uses.
            return ((string)(results[0]));
        }

        public void WMSCallAsync(string Ticket, string ExtAppID, string xmlInput) {
            this.WMSCallAsync(Ticket, ExtAppID, xmlInput, null);
        }

        /// <summary>
        /// Four-argument overload carrying the caller's state through to the completion event.
        /// </summary>
        public void WMSCallAsync(string Ticket, string ExtAppID, string xmlInput, object userState) {
            if ((this.WMSCallOperationCompleted == null)) {
                this.WMSCallOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWMSCallOperationCompleted);
            }
            // The same three values in the same order as the blocking call, so both paths build an
            // identical request.
            this.InvokeAsync("WMSCall", new object[] {
                        Ticket,
                        ExtAppID,
                        xmlInput}, this.WMSCallOperationCompleted, userState);
        }
        
        private void OnWMSCallOperationCompleted(object arg) {
            if ((this.WMSCallCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed event args wrap the output array from which the string result is read.
                this.WMSCallCompleted(this, new WMSCallCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin of the ExtAppID call, with four RPC parts: User, Password,
        /// ExtAppID, xmlInput.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WMSCall_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WMSCall_ex(string User, string Password, string ExtAppID, string xmlInput) {
            // Four parts; removing or reordering one without changing the method signature breaks
            // the positional mapping.
            object[] results = this.Invoke("WMSCall_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        xmlInput});
            return ((string)(results[0]));
        }

        public void WMSCall_exAsync(string User, string Password, string ExtAppID, string xmlInput) {
            this.WMSCall_exAsync(User, Password, ExtAppID, xmlInput, null);
        }

        /// <summary>
        /// The callback field is checked and filled before InvokeAsync so that the callback passed
        /// in is never null.
        /// </summary>
        public void WMSCall_exAsync(string User, string Password, string ExtAppID, string xmlInput, object userState) {
            if ((this.WMSCall_exOperationCompleted == null)) {
                this.WMSCall_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWMSCall_exOperationCompleted);
            }
            // Queues the request with all four arguments and the caller's state.
            this.InvokeAsync("WMSCall_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        xmlInput}, this.WMSCall_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the _ex completion event only when a handler is attached.
        /// </summary>
        private void OnWMSCall_exOperationCompleted(object arg) {
            if ((this.WMSCall_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WMSCall_exCompleted(this, new WMSCall_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same argument layout as WMSCall but a separate SOAP action, so the server handles it as
        /// its own operation.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WMSCallSystem", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WMSCallSystem(string Ticket, string ExtAppID, string xmlInput) {
            // Ticket, ExtAppID and xmlInput are serialized in this order.
            object[] results = this.Invoke("WMSCallSystem", new object[] {
                        Ticket,
                        ExtAppID,
                        xmlInput});
            // Returns whatever string the server put in the return part, or null for nil.
            return ((string)(results[0]));
        }

        public void WMSCallSystemAsync(string Ticket, string ExtAppID, string xmlInput) {
            this.WMSCallSystemAsync(Ticket, ExtAppID, xmlInput, null);
        }

        /// <summary>
        /// Non-blocking variant; the result arrives later through the completion event.
        /// </summary>
        public void WMSCallSystemAsync(string Ticket, string ExtAppID, string xmlInput, object userState) {
            if ((this.WMSCallSystemOperationCompleted == null)) {
                this.WMSCallSystemOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWMSCallSystemOperationCompleted);
            }
            // The name literal must match the blocking method exactly, including case, for the
            // SOAP metadata lookup to succeed.
            this.InvokeAsync("WMSCallSystem", new object[] {
                        Ticket,
                        ExtAppID,
                        xmlInput}, this.WMSCallSystemOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called after the background request finishes, on the captured context.
        /// </summary>
        private void OnWMSCallSystemOperationCompleted(object arg) {
            if ((this.WMSCallSystemCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WMSCallSystemCompleted(this, new WMSCallSystemCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin with the ExtAppID layout; credentials come first, then the shared
        /// arguments.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#WMSCallSystem_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string WMSCallSystem_ex(string User, string Password, string ExtAppID, string xmlInput) {
            // Four string parts, matched to the parameters by position.
            object[] results = this.Invoke("WMSCallSystem_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        xmlInput});
            return ((string)(results[0]));
        }

        public void WMSCallSystem_exAsync(string User, string Password, string ExtAppID, string xmlInput) {
            this.WMSCallSystem_exAsync(User, Password, ExtAppID, xmlInput, null);
        }

        /// <summary>
        /// Follows the same create-once callback rule as every other operation here.
        /// </summary>
        public void WMSCallSystem_exAsync(string User, string Password, string ExtAppID, string xmlInput, object userState) {
            if ((this.WMSCallSystem_exOperationCompleted == null)) {
                this.WMSCallSystem_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnWMSCallSystem_exOperationCompleted);
            }
            // Every argument is also listed here, so signature changes must be mirrored in both
            // arrays.
            this.InvokeAsync("WMSCallSystem_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        xmlInput}, this.WMSCallSystem_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Only subscribers of this operation's event are notified; other operations' events are
        /// untouched.
        /// </summary>
        private void OnWMSCallSystem_exOperationCompleted(object arg) {
            if ((this.WMSCallSystem_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.WMSCallSystem_exCompleted(this, new WMSCallSystem_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Mixes string, bool and int arguments. With RPC encoding each is written as a typed part,
        /// so GetDefinition and GetData go out as boolean values and RecNoStart and RecNoCount as
        /// integers.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLGetFunction", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLGetFunction(string Ticket, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount) {
            // Eight parts in declaration order; the bool and int values are boxed into the object
            // array and unboxed by the serializer.
            object[] results = this.Invoke("MCLGetFunction", new object[] {
                        Ticket,
                        FunctionID,
                        MasterID,
                        GetDefinition,
                        GetData,
                        Filter,
                        RecNoStart,
                        RecNoCount});
            // The whole server reply comes back as one string, whatever combination of the boolean
            // flags was sent.
            return ((string)(results[0]));
        }

        /// <summary>
        /// The bool and int values are passed through unchanged; the client checks no ranges, so
        /// negative record numbers reach the server as given.
        /// </summary>
        public void MCLGetFunctionAsync(string Ticket, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount) {
            this.MCLGetFunctionAsync(Ticket, FunctionID, MasterID, GetDefinition, GetData, Filter, RecNoStart, RecNoCount, null);
        }

        /// <summary>
        /// Carries all eight arguments plus the caller's state into the background request.
        /// </summary>
        public void MCLGetFunctionAsync(string Ticket, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount, object userState) {
            if ((this.MCLGetFunctionOperationCompleted == null)) {
                this.MCLGetFunctionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLGetFunctionOperationCompleted);
            }
            // Value-type arguments are boxed here just as in the blocking call, and the order must
            // match the parameter list.
            this.InvokeAsync("MCLGetFunction", new object[] {
                        Ticket,
                        FunctionID,
                        MasterID,
                        GetDefinition,
                        GetData,
                        Filter,
                        RecNoStart,
                        RecNoCount}, this.MCLGetFunctionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Receives the outcome of a background MCLGetFunction request and forwards it to
        /// subscribers.
        /// </summary>
        private void OnMCLGetFunctionOperationCompleted(object arg) {
            if ((this.MCLGetFunctionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLGetFunctionCompleted(this, new MCLGetFunctionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin of MCLGetFunction: nine parts, with User and Password in place of
        /// Ticket.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLGetFunction_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLGetFunction_ex(string User, string Password, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount) {
            // User, Password, then the seven remaining arguments in the same order as the ticket
            // variant.
            object[] results = this.Invoke("MCLGetFunction_ex", new object[] {
                        User,
                        Password,
                        FunctionID,
                        MasterID,
                        GetDefinition,
                        GetData,
                        Filter,
                        RecNoStart,
                        RecNoCount});
            // Index 0 of the output array is the only value this operation returns.
            return ((string)(results[0]));
        }

        public void MCLGetFunction_exAsync(string User, string Password, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount) {
            this.MCLGetFunction_exAsync(User, Password, FunctionID, MasterID, GetDefinition, GetData, Filter, RecNoStart, RecNoCount, null);
        }

        /// <summary>
        /// The longest overload here; userState is again passed as the final argument to
        /// InvokeAsync.
        /// </summary>
        public void MCLGetFunction_exAsync(string User, string Password, string FunctionID, string MasterID, bool GetDefinition, bool GetData, string Filter, int RecNoStart, int RecNoCount, object userState) {
            if ((this.MCLGetFunction_exOperationCompleted == null)) {
                this.MCLGetFunction_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLGetFunction_exOperationCompleted);
            }
            // Must list the same nine values in the same order as the blocking method for an
            // identical request.
            this.InvokeAsync("MCLGetFunction_ex", new object[] {
                        User,
                        Password,
                        FunctionID,
                        MasterID,
                        GetDefinition,
                        GetData,
                        Filter,
                        RecNoStart,
                        RecNoCount}, this.MCLGetFunction_exOperationCompleted, userState);
        }
        
        private void OnMCLGetFunction_exOperationCompleted(object arg) {
            if ((this.MCLGetFunction_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The Results array passed along still holds the string reply at index 0.
                this.MCLGetFunction_exCompleted(this, new MCLGetFunction_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends one XML payload under a ticket; XmlData is escaped as text like every other string
        /// part.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLSetData", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLSetData(string Ticket, string XmlData) {
            // Two parts, Ticket then XmlData.
            object[] results = this.Invoke("MCLSetData", new object[] {
                        Ticket,
                        XmlData});
            // The string reply is passed back unparsed; callers decide how to read it.
            return ((string)(results[0]));
        }

        public void MCLSetDataAsync(string Ticket, string XmlData) {
            this.MCLSetDataAsync(Ticket, XmlData, null);
        }

        /// <summary>
        /// Standard non-blocking overload with caller state.
        /// </summary>
        public void MCLSetDataAsync(string Ticket, string XmlData, object userState) {
            if ((this.MCLSetDataOperationCompleted == null)) {
                this.MCLSetDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLSetDataOperationCompleted);
            }
            // Sends the same two parts as the blocking call.
            this.InvokeAsync("MCLSetData", new object[] {
                        Ticket,
                        XmlData}, this.MCLSetDataOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion of a background MCLSetData request.
        /// </summary>
        private void OnMCLSetDataOperationCompleted(object arg) {
            if ((this.MCLSetDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLSetDataCompleted(this, new MCLSetDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin of MCLSetData: three parts, User, Password, XmlData.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLSetData_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLSetData_ex(string User, string Password, string XmlData) {
            // Credentials precede the payload, following the signature's order.
            object[] results = this.Invoke("MCLSetData_ex", new object[] {
                        User,
                        Password,
                        XmlData});
            return ((string)(results[0]));
        }

        public void MCLSetData_exAsync(string User, string Password, string XmlData) {
            this.MCLSetData_exAsync(User, Password, XmlData, null);
        }

        /// <summary>
        /// Starts the _ex request in the background and returns at once.
        /// </summary>
        public void MCLSetData_exAsync(string User, string Password, string XmlData, object userState) {
            if ((this.MCLSetData_exOperationCompleted == null)) {
                this.MCLSetData_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLSetData_exOperationCompleted);
            }
            // Uses the _ex name so that the _ex method's SOAP action is used.
            this.InvokeAsync("MCLSetData_ex", new object[] {
                        User,
                        Password,
                        XmlData}, this.MCLSetData_exOperationCompleted, userState);
        }
        
        private void OnMCLSetData_exOperationCompleted(object arg) {
            if ((this.MCLSetData_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the raw completion values for subscribers of the _ex event.
                this.MCLSetData_exCompleted(this, new MCLSetData_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Six string parts: the ticket followed by DSPFID, FieldName, XmlData, Filter and
        /// FieldSelectValue.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLGetSelectFunction", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLGetSelectFunction(string Ticket, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue) {
            // The array follows the signature exactly; the parts are positional.
            object[] results = this.Invoke("MCLGetSelectFunction", new object[] {
                        Ticket,
                        DSPFID,
                        FieldName,
                        XmlData,
                        Filter,
                        FieldSelectValue});
            // Returns the server's string reply, or null for a nil return part.
            return ((string)(results[0]));
        }

        public void MCLGetSelectFunctionAsync(string Ticket, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue) {
            this.MCLGetSelectFunctionAsync(Ticket, DSPFID, FieldName, XmlData, Filter, FieldSelectValue, null);
        }

        /// <summary>
        /// Queues the six-argument request with the caller's state.
        /// </summary>
        public void MCLGetSelectFunctionAsync(string Ticket, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue, object userState) {
            if ((this.MCLGetSelectFunctionOperationCompleted == null)) {
                this.MCLGetSelectFunctionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLGetSelectFunctionOperationCompleted);
            }
            // Any signature change must be repeated in this array as well.
            this.InvokeAsync("MCLGetSelectFunction", new object[] {
                        Ticket,
                        DSPFID,
                        FieldName,
                        XmlData,
                        Filter,
                        FieldSelectValue}, this.MCLGetSelectFunctionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the completion to subscribers of this operation's event only.
        /// </summary>
        private void OnMCLGetSelectFunctionOperationCompleted(object arg) {
            if ((this.MCLGetSelectFunctionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLGetSelectFunctionCompleted(this, new MCLGetSelectFunctionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin taking seven parts, with User and Password first.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLGetSelectFunction_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLGetSelectFunction_ex(string User, string Password, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue) {
            // Seven string parts in declaration order.
            object[] results = this.Invoke("MCLGetSelectFunction_ex", new object[] {
                        User,
                        Password,
                        DSPFID,
                        FieldName,
                        XmlData,
                        Filter,
                        FieldSelectValue});
            return ((string)(results[0]));
        }

        public void MCLGetSelectFunction_exAsync(string User, string Password, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue) {
            this.MCLGetSelectFunction_exAsync(User, Password, DSPFID, FieldName, XmlData, Filter, FieldSelectValue, null);
        }

        /// <summary>
        /// Creates the callback once and reuses it for every later _ex call on this proxy.
        /// </summary>
        public void MCLGetSelectFunction_exAsync(string User, string Password, string DSPFID, string FieldName, string XmlData, string Filter, string FieldSelectValue, object userState) {
            if ((this.MCLGetSelectFunction_exOperationCompleted == null)) {
                this.MCLGetSelectFunction_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLGetSelectFunction_exOperationCompleted);
            }
            // Sends the same seven values in the same order as the blocking _ex method.
            this.InvokeAsync("MCLGetSelectFunction_ex", new object[] {
                        User,
                        Password,
                        DSPFID,
                        FieldName,
                        XmlData,
                        Filter,
                        FieldSelectValue}, this.MCLGetSelectFunction_exOperationCompleted, userState);
        }
        
        private void OnMCLGetSelectFunction_exOperationCompleted(object arg) {
            if ((this.MCLGetSelectFunction_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Typed wrapper over the raw outcome, sent with this proxy as sender.
                this.MCLGetSelectFunction_exCompleted(this, new MCLGetSelectFunction_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Shares DSPFID, FieldName and XmlData with MCLGetSelectFunction but takes a second XML
        /// string, XmlDataSelectFunction, in place of Filter and FieldSelectValue.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLExecuteSelectFunction", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLExecuteSelectFunction(string Ticket, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction) {
            // Five parts in the order given by the signature.
            object[] results = this.Invoke("MCLExecuteSelectFunction", new object[] {
                        Ticket,
                        DSPFID,
                        FieldName,
                        XmlData,
                        XmlDataSelectFunction});
            // The result is returned as received, without client-side parsing.
            return ((string)(results[0]));
        }

        public void MCLExecuteSelectFunctionAsync(string Ticket, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction) {
            this.MCLExecuteSelectFunctionAsync(Ticket, DSPFID, FieldName, XmlData, XmlDataSelectFunction, null);
        }

        /// <summary>
        /// Caller state travels with the request and comes back in the event args.
        /// </summary>
        public void MCLExecuteSelectFunctionAsync(string Ticket, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction, object userState) {
            if ((this.MCLExecuteSelectFunctionOperationCompleted == null)) {
                this.MCLExecuteSelectFunctionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLExecuteSelectFunctionOperationCompleted);
            }
            // Mirrors the blocking call's five arguments and their order.
            this.InvokeAsync("MCLExecuteSelectFunction", new object[] {
                        Ticket,
                        DSPFID,
                        FieldName,
                        XmlData,
                        XmlDataSelectFunction}, this.MCLExecuteSelectFunctionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raised after the background MCLExecuteSelectFunction request completes.
        /// </summary>
        private void OnMCLExecuteSelectFunctionOperationCompleted(object arg) {
            if ((this.MCLExecuteSelectFunctionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLExecuteSelectFunctionCompleted(this, new MCLExecuteSelectFunctionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Credential-based twin taking six parts, with User and Password in place of Ticket.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLExecuteSelectFunction_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLExecuteSelectFunction_ex(string User, string Password, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction) {
            // User and Password lead, then the four shared arguments.
            object[] results = this.Invoke("MCLExecuteSelectFunction_ex", new object[] {
                        User,
                        Password,
                        DSPFID,
                        FieldName,
                        XmlData,
                        XmlDataSelectFunction});
            return ((string)(results[0]));
        }

        public void MCLExecuteSelectFunction_exAsync(string User, string Password, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction) {
            this.MCLExecuteSelectFunction_exAsync(User, Password, DSPFID, FieldName, XmlData, XmlDataSelectFunction, null);
        }

        /// <summary>
        /// Non-blocking _ex overload; it creates its callback once, then queues the request.
        /// </summary>
        public void MCLExecuteSelectFunction_exAsync(string User, string Password, string DSPFID, string FieldName, string XmlData, string XmlDataSelectFunction, object userState) {
            if ((this.MCLExecuteSelectFunction_exOperationCompleted == null)) {
                this.MCLExecuteSelectFunction_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLExecuteSelectFunction_exOperationCompleted);
            }
            // The six values here must match the blocking _ex method's parameter order.
            this.InvokeAsync("MCLExecuteSelectFunction_ex", new object[] {
                        User,
                        Password,
                        DSPFID,
                        FieldName,
                        XmlData,
                        XmlDataSelectFunction}, this.MCLExecuteSelectFunction_exOperationCompleted, userState);
        }
        
        private void OnMCLExecuteSelectFunction_exOperationCompleted(object arg) {
            if ((this.MCLExecuteSelectFunction_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Delivers the outcome, including any error or cancellation, to _ex subscribers.
                this.MCLExecuteSelectFunction_exCompleted(this, new MCLExecuteSelectFunction_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The attribute on Params1 makes its wire part name "Params", so the server receives a
        /// part called Params even though the C# parameter has a different name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLGetConfiguration", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLGetConfiguration(string Ticket, [System.Xml.Serialization.SoapElementAttribute("Params")] string Params1) {
            // Params1 fills the second position; the part name comes from the attribute on the
            // blocking method, not from this variable.
            object[] results = this.Invoke("MCLGetConfiguration", new object[] {
                        Ticket,
                        Params1});
            // Index 0 holds the configuration reply as a string.
            return ((string)(results[0]));
        }

        /// <summary>
        /// These overloads carry no attribute on Params1, yet the request still uses the wire name
        /// Params, because InvokeAsync reads the metadata of the blocking method named below.
        /// </summary>
        public void MCLGetConfigurationAsync(string Ticket, string Params1) {
            this.MCLGetConfigurationAsync(Ticket, Params1, null);
        }

        public void MCLGetConfigurationAsync(string Ticket, string Params1, object userState) {
            if ((this.MCLGetConfigurationOperationCompleted == null)) {
                this.MCLGetConfigurationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLGetConfigurationOperationCompleted);
            }
            // The name literal ties this call to the blocking method whose attributes, including
            // the Params rename, shape the request.
            this.InvokeAsync("MCLGetConfiguration", new object[] {
                        Ticket,
                        Params1}, this.MCLGetConfigurationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the configuration completion event, if any handler is attached, after the
        /// background request ends.
        /// </summary>
        private void OnMCLGetConfigurationOperationCompleted(object arg) {
            if ((this.MCLGetConfigurationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers receive the outcome as a typed event args object, with this proxy as
                // sender.
                this.MCLGetConfigurationCompleted(this, new MCLGetConfigurationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
