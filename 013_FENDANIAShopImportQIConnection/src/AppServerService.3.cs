/*
 * Client calls to a remote SOAP RPC application server for organization discounts, posts,
 * organizations, external logins, groups, tags, attachments, attachment relations and pictures.
 * Each blocking method sends its credentials and an XML request string to the server, waits, and
 * writes the server's XML reply into its ref XmlOut parameter. Each Async pair starts the same
 * call without waiting: the short overload forwards to the long one, which creates its cached
 * SendOrPostCallback on first use and hands it to InvokeAsync. When the reply arrives, the
 * matching On...OperationCompleted method wraps it in an operation-specific event-args object and
 * raises the matching Completed event if anyone subscribed. Methods ending in _ex take User and
 * Password where the others take a Ticket.
 */
namespace FENDANIA.Shop.Import.QIConnection {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Completion callback for the asynchronous OrganizationDiscounts call. InvokeAsync posts
        /// it through the SynchronizationContext that was current when the call started, so
        /// handlers of OrganizationDiscountsCompleted run on that context (for example a UI thread)
        /// rather than on the network thread.
        /// </summary>
        private void OnOrganizationDiscountsOperationCompleted(object arg) {
            // With no subscriber, the reply, any error and the cancel flag are dropped without
            // notice; the check keeps the raise from throwing NullReferenceException on an empty
            // event.
            if ((this.OrganizationDiscountsCompleted != null)) {
                // InvokeAsync always hands its callback an InvokeCompletedEventArgs as the untyped
                // state, so this cast holds for calls started through InvokeAsync; it would fail
                // only if the method were wired to some other source.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The four values pass through unchanged: Results holds the decoded reply values,
                // Error is set when the call failed, Cancelled when it was cancelled, and
                // UserState is whatever the caller passed to the Async overload, which lets a
                // handler tell parallel calls apart.
                this.OrganizationDiscountsCompleted(this, new OrganizationDiscountsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OrganizationDiscounts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void OrganizationDiscounts_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Invoke finds the call's metadata (SOAP action, namespaces, parameter list) by this
            // method name string, so the string must match the C# method name exactly, and the
            // array must list the arguments in the signature's order. XmlOut is sent as well,
            // because a ref parameter is both input and output in an RPC message. The call blocks
            // until the reply arrives; a SOAP fault from the server surfaces as a SoapException
            // and a transport failure as a WebException.
            object[] results = this.Invoke("OrganizationDiscounts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The method returns void, so the reply array holds only the ref parameter: with six
            // inputs (User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut), results has one
            // entry and results[0] is the new XmlOut. A null reply value leaves XmlOut null.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OrganizationDiscounts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with a null userState, so the completed event reports UserState as null and
            // the handler cannot tell one call from another by it.
            this.OrganizationDiscounts_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void OrganizationDiscounts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The delegate is created on the first asynchronous OrganizationDiscounts_ex call and
            // then reused by every later call on this instance, so repeated calls do not allocate
            // new callbacks.
            if ((this.OrganizationDiscounts_exOperationCompleted == null)) {
                this.OrganizationDiscounts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationDiscounts_exOperationCompleted);
            }
            // Returns at once. XmlOut is passed by value here, so the caller's variable is never
            // updated; the server's reply reaches the caller only through the
            // OrganizationDiscounts_exCompleted event. The name given is that of the blocking
            // method, whose attribute supplies the SOAP action and namespaces for this call too.
            this.InvokeAsync("OrganizationDiscounts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.OrganizationDiscounts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs on the captured synchronization context once the asynchronous
        /// OrganizationDiscounts_ex call ends, whether it succeeded, failed or was cancelled.
        /// </summary>
        private void OnOrganizationDiscounts_exOperationCompleted(object arg) {
            // The event is checked first; raising an event with no handlers would throw, and
            // without a subscriber the reply is simply discarded.
            if ((this.OrganizationDiscounts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The reply is wrapped in the operation's own event-args type, so a handler reads
                // the reply from that object rather than from a ref parameter.
                this.OrganizationDiscounts_exCompleted(this, new OrganizationDiscounts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Posts", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Posts(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket-based variant: five values go out in signature order Ticket, ExtAppID,
            // PortalVersion, XmlIn, XmlOut. Reordering the array or renaming the method without
            // changing this string breaks the message Invoke builds, because the argument
            // positions are matched to the parameters of the method named here.
            object[] results = this.Invoke("Posts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // With a void return and one ref parameter, results has exactly one entry, so index 0
            // is always the server's XmlOut and overwrites whatever the caller sent in.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Shorthand overload: the same call with userState set to null.
            this.PostsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // First asynchronous Posts call on this instance creates the callback; later calls
            // skip this branch and reuse it.
            if ((this.PostsOperationCompleted == null)) {
                this.PostsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostsOperationCompleted);
            }
            // userState is carried by InvokeAsync and returned unchanged in the completed event; a
            // caller can also pass it to the protocol's CancelAsync to cancel this call, after
            // which the event reports Cancelled.
            this.InvokeAsync("Posts", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Posts completion callback: bridges the untyped InvokeAsync result to the typed
        /// PostsCompleted event.
        /// </summary>
        private void OnPostsOperationCompleted(object arg) {
            // No subscriber means the reply is lost; subscribe to PostsCompleted before calling
            // PostsAsync so that a fast reply is not missed.
            if ((this.PostsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The Error value is passed on rather than thrown here, so a failed asynchronous
                // call never throws into the caller; the handler has to inspect Error itself.
                this.PostsCompleted(this, new PostsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Posts_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Posts_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential variant of Posts: User and Password take the place of Ticket, giving six
            // values in signature order. The SOAP action comes from this method's attribute and
            // differs from that of Posts only in its _ex suffix.
            object[] results = this.Invoke("Posts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] is the single value the server returns; it replaces the incoming XmlOut
            // even when the caller passed a non-null value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void Posts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null as userState; callers that start several Posts_ex calls at once and need
            // to match replies should use the longer overload.
            this.Posts_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void Posts_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily sets up the shared Posts_ex callback once per proxy instance.
            if ((this.Posts_exOperationCompleted == null)) {
                this.Posts_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPosts_exOperationCompleted);
            }
            // Uses the blocking method's name, so any change to the Posts_ex signature must be
            // mirrored in this array's order and count.
            this.InvokeAsync("Posts_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Posts_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raised on the synchronization context captured at the start of the asynchronous Posts_ex
        /// call.
        /// </summary>
        private void OnPosts_exOperationCompleted(object arg) {
            if ((this.Posts_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Forwards the decoded reply, error, cancel flag and caller state into a
                // Posts_exCompletedEventArgs for the Posts_exCompleted handlers.
                this.Posts_exCompleted(this, new Posts_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostOrganizations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostOrganizations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostOrganizations; blocks the calling thread for the whole round
            // trip, so a slow server stalls a UI thread that calls it directly, and
            // PostOrganizationsAsync avoids that.
            object[] results = this.Invoke("PostOrganizations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply string replaces XmlOut; results has length one because the operation
            // declares no return value.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostOrganizationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // userState defaults to null in this overload.
            this.PostOrganizationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostOrganizationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the completion delegate for PostOrganizations once and keeps it on the
            // instance.
            if ((this.PostOrganizationsOperationCompleted == null)) {
                this.PostOrganizationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostOrganizationsOperationCompleted);
            }
            // Starts the request and returns without waiting; the initial XmlOut value is sent to
            // the server but the reply comes back only in PostOrganizationsCompleted.
            this.InvokeAsync("PostOrganizations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostOrganizationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for asynchronous PostOrganizations calls.
        /// </summary>
        private void OnPostOrganizationsOperationCompleted(object arg) {
            // The guard keeps the callback from throwing when nobody listens; the result is then
            // discarded.
            if ((this.PostOrganizationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Typed args let the handler read the reply without casting Results itself.
                this.PostOrganizationsCompleted(this, new PostOrganizationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostOrganizations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostOrganizations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // User and Password are sent as ordinary string parameters in the SOAP body alongside
            // the XML payload; the array order User, Password, ExtAppID, PortalVersion, XmlIn,
            // XmlOut must match the signature.
            object[] results = this.Invoke("PostOrganizations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 holds the returned XmlOut; there is no return value ahead of it to shift the
            // index.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostOrganizations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with no caller state.
            this.PostOrganizations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostOrganizations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One SendOrPostCallback per operation is cached, so PostOrganizations_ex completions
            // never run the PostOrganizations handler and the reverse.
            if ((this.PostOrganizations_exOperationCompleted == null)) {
                this.PostOrganizations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostOrganizations_exOperationCompleted);
            }
            // Asynchronous start of PostOrganizations_ex; the reply goes only to
            // PostOrganizations_exCompleted.
            this.InvokeAsync("PostOrganizations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostOrganizations_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the finished PostOrganizations_ex call to its handlers on the captured context.
        /// </summary>
        private void OnPostOrganizations_exOperationCompleted(object arg) {
            if ((this.PostOrganizations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, Cancelled and UserState are copied unchanged, so a handler that ignores
                // Error may work with an incomplete result.
                this.PostOrganizations_exCompleted(this, new PostOrganizations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostExternalLogins", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostExternalLogins(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostExternalLogins. Invoke throws on failure instead of returning a
            // status, so callers that need to continue after a failed upload must catch around
            // this call.
            object[] results = this.Invoke("PostExternalLogins", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The single returned value becomes XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostExternalLoginsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Same call with a null userState.
            this.PostExternalLoginsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostExternalLoginsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The callback field stays null until the first asynchronous PostExternalLogins call,
            // which creates it.
            if ((this.PostExternalLoginsOperationCompleted == null)) {
                this.PostExternalLoginsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostExternalLoginsOperationCompleted);
            }
            // Sends the five values in order Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, then
            // returns; completion arrives through OnPostExternalLoginsOperationCompleted.
            this.InvokeAsync("PostExternalLogins", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostExternalLoginsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Invoked once for each asynchronous PostExternalLogins call when it ends, including when
        /// it fails or is cancelled.
        /// </summary>
        private void OnPostExternalLoginsOperationCompleted(object arg) {
            if ((this.PostExternalLoginsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises PostExternalLoginsCompleted with this proxy as sender.
                this.PostExternalLoginsCompleted(this, new PostExternalLoginsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostExternalLogins_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostExternalLogins_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of PostExternalLogins; the method name string selects the metadata
            // of this method, not of the ticket form.
            object[] results = this.Invoke("PostExternalLogins_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Overwrites the caller's XmlOut with the server reply from results[0].
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostExternalLogins_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // No caller state is attached in this overload.
            this.PostExternalLogins_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostExternalLogins_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates and caches the PostExternalLogins_ex completion delegate on first use.
            if ((this.PostExternalLogins_exOperationCompleted == null)) {
                this.PostExternalLogins_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostExternalLogins_exOperationCompleted);
            }
            // The array count (six) and order must stay in step with the PostExternalLogins_ex
            // signature, since the blocking method's metadata drives serialization here.
            this.InvokeAsync("PostExternalLogins_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostExternalLogins_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for asynchronous PostExternalLogins_ex calls.
        /// </summary>
        private void OnPostExternalLogins_exOperationCompleted(object arg) {
            if ((this.PostExternalLogins_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Handlers receive the reply, error, cancel flag and user state in one
                // PostExternalLogins_exCompletedEventArgs.
                this.PostExternalLogins_exCompleted(this, new PostExternalLogins_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostGroups", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostGroups(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostGroups. As with the other calls, the request content travels only
            // as the XmlIn string, and the proxy does not parse or check that XML.
            object[] results = this.Invoke("PostGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] is the XML reply string, stored in XmlOut as is.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Short overload; userState is null.
            this.PostGroupsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One-time creation of the PostGroups completion callback.
            if ((this.PostGroupsOperationCompleted == null)) {
                this.PostGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostGroupsOperationCompleted);
            }
            // Non-blocking start; the caller's XmlOut argument is sent but never written back.
            this.InvokeAsync("PostGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostGroupsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Bridges the finished asynchronous PostGroups call to PostGroupsCompleted.
        /// </summary>
        private void OnPostGroupsOperationCompleted(object arg) {
            if ((this.PostGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The event fires only when a handler is attached, as checked just above.
                this.PostGroupsCompleted(this, new PostGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostGroups_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostGroups_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of PostGroups with six values in signature order.
            object[] results = this.Invoke("PostGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The server reply replaces XmlOut; the reply array has one entry because the method
            // is void.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Delegates with a null userState.
            this.PostGroups_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The cached delegate is shared by every asynchronous PostGroups_ex call on this
            // instance.
            if ((this.PostGroups_exOperationCompleted == null)) {
                this.PostGroups_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostGroups_exOperationCompleted);
            }
            // Returns before the server answers; read the reply in PostGroups_exCompleted.
            this.InvokeAsync("PostGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostGroups_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for PostGroups_ex, run on the context captured at call start.
        /// </summary>
        private void OnPostGroups_exOperationCompleted(object arg) {
            if ((this.PostGroups_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps and raises; Error is not thrown, only reported.
                this.PostGroups_exCompleted(this, new PostGroups_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Tags", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Tags(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of Tags; the same in/out shape as the posting calls: an XML string in,
            // an XML string back through XmlOut.
            object[] results = this.Invoke("Tags", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // Index 0 is the only reply value; XmlOut is replaced even if the server sends back
            // null.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void TagsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState variant.
            this.TagsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void TagsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the Tags completion delegate once.
            if ((this.TagsOperationCompleted == null)) {
                this.TagsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTagsOperationCompleted);
            }
            // Starts the request asynchronously with the five ticket-style values.
            this.InvokeAsync("Tags", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.TagsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Called when an asynchronous Tags call finishes.
        /// </summary>
        private void OnTagsOperationCompleted(object arg) {
            if ((this.TagsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args carry the reply for TagsCompleted handlers.
                this.TagsCompleted(this, new TagsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Tags_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Tags_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of Tags; the method name string must match this method so its own
            // SOAP action is used.
            object[] results = this.Invoke("Tags_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The returned XML replaces XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void Tags_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null for userState.
            this.Tags_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void Tags_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Caches the Tags_ex callback for reuse by later calls.
            if ((this.Tags_exOperationCompleted == null)) {
                this.Tags_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTags_exOperationCompleted);
            }
            // Non-blocking; the reply is delivered through Tags_exCompleted only.
            this.InvokeAsync("Tags_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Tags_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for asynchronous Tags_ex calls.
        /// </summary>
        private void OnTags_exOperationCompleted(object arg) {
            if ((this.Tags_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState pass unchanged into
                // Tags_exCompletedEventArgs.
                this.Tags_exCompleted(this, new Tags_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostTags", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostTags(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostTags; a SoapException carries any fault the server reports.
            object[] results = this.Invoke("PostTags", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] becomes the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostTagsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Same call without caller state.
            this.PostTagsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostTagsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the PostTags completion delegate on first asynchronous use.
            if ((this.PostTagsOperationCompleted == null)) {
                this.PostTagsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostTagsOperationCompleted);
            }
            // Sends Ticket, ExtAppID, PortalVersion, XmlIn and XmlOut in that order and returns
            // immediately.
            this.InvokeAsync("PostTags", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostTagsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for asynchronous PostTags calls.
        /// </summary>
        private void OnPostTagsOperationCompleted(object arg) {
            if ((this.PostTagsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised on the captured context with this proxy as sender.
                this.PostTagsCompleted(this, new PostTagsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostTags_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostTags_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of PostTags, six values in signature order.
            object[] results = this.Invoke("PostTags_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply replaces XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostTags_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // userState is null here.
            this.PostTags_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostTags_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // One cached callback per instance for PostTags_ex.
            if ((this.PostTags_exOperationCompleted == null)) {
                this.PostTags_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostTags_exOperationCompleted);
            }
            // The reply is available only in PostTags_exCompleted; the XmlOut argument is input
            // only.
            this.InvokeAsync("PostTags_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostTags_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for PostTags_ex.
        /// </summary>
        private void OnPostTags_exOperationCompleted(object arg) {
            if ((this.PostTags_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error is forwarded for the handler to check.
                this.PostTags_exCompleted(this, new PostTags_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostAttachments", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostAttachments(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostAttachments. Whatever attachment data is sent travels inside the
            // XmlIn string, since the signature has no other payload parameter.
            object[] results = this.Invoke("PostAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The single reply value overwrites XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Forwards with null caller state.
            this.PostAttachmentsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostAttachmentsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The PostAttachments callback is created once and reused.
            if ((this.PostAttachmentsOperationCompleted == null)) {
                this.PostAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostAttachmentsOperationCompleted);
            }
            // Asynchronous start with the five ticket-style values in signature order.
            this.InvokeAsync("PostAttachments", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostAttachmentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when an asynchronous PostAttachments call ends.
        /// </summary>
        private void OnPostAttachmentsOperationCompleted(object arg) {
            if ((this.PostAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises PostAttachmentsCompleted with the copied completion values.
                this.PostAttachmentsCompleted(this, new PostAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostAttachments_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostAttachments_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of PostAttachments; the array order must match the six parameters.
            object[] results = this.Invoke("PostAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] holds the returned XML.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Null userState overload.
            this.PostAttachments_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostAttachments_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Lazily caches the PostAttachments_ex completion delegate.
            if ((this.PostAttachments_exOperationCompleted == null)) {
                this.PostAttachments_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostAttachments_exOperationCompleted);
            }
            // Returns before the server replies; results arrive in PostAttachments_exCompleted.
            this.InvokeAsync("PostAttachments_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostAttachments_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for asynchronous PostAttachments_ex calls.
        /// </summary>
        private void OnPostAttachments_exOperationCompleted(object arg) {
            if ((this.PostAttachments_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The reply, error, cancel flag and user state reach the handler unchanged.
                this.PostAttachments_exCompleted(this, new PostAttachments_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostAttachmentRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostAttachmentRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostAttachmentRelations.
            object[] results = this.Invoke("PostAttachmentRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The reply array has one entry, the new XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostAttachmentRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Same call with userState null.
            this.PostAttachmentRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostAttachmentRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Creates the PostAttachmentRelations callback on first asynchronous use.
            if ((this.PostAttachmentRelationsOperationCompleted == null)) {
                this.PostAttachmentRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostAttachmentRelationsOperationCompleted);
            }
            // Starts the call asynchronously; completion goes to
            // OnPostAttachmentRelationsOperationCompleted.
            this.InvokeAsync("PostAttachmentRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostAttachmentRelationsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for asynchronous PostAttachmentRelations calls.
        /// </summary>
        private void OnPostAttachmentRelationsOperationCompleted(object arg) {
            if ((this.PostAttachmentRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Typed args hand the reply to PostAttachmentRelationsCompleted handlers.
                this.PostAttachmentRelationsCompleted(this, new PostAttachmentRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostAttachmentRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostAttachmentRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Credential form of PostAttachmentRelations with User and Password first, then the
            // shared four values.
            object[] results = this.Invoke("PostAttachmentRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // results[0] replaces XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostAttachmentRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Passes null for userState.
            this.PostAttachmentRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostAttachmentRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // Caches the PostAttachmentRelations_ex delegate once per instance.
            if ((this.PostAttachmentRelations_exOperationCompleted == null)) {
                this.PostAttachmentRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostAttachmentRelations_exOperationCompleted);
            }
            // The reply is delivered only through PostAttachmentRelations_exCompleted.
            this.InvokeAsync("PostAttachmentRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostAttachmentRelations_exOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for asynchronous PostAttachmentRelations_ex calls.
        /// </summary>
        private void OnPostAttachmentRelations_exOperationCompleted(object arg) {
            if ((this.PostAttachmentRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error and Cancelled are passed on for the handler to check before using the
                // result.
                this.PostAttachmentRelations_exCompleted(this, new PostAttachmentRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostPictures", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostPictures(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            // Ticket form of PostPictures; as with attachments, the picture data travels only
            // inside XmlIn.
            object[] results = this.Invoke("PostPictures", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            // The server reply in results[0] becomes XmlOut.
            XmlOut = ((string)(results[0]));
        }
        
        /// <remarks/>
        public void PostPicturesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            // Short overload with a null userState.
            this.PostPicturesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        /// <remarks/>
        public void PostPicturesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            // The PostPictures completion delegate is created on first use and reused.
            if ((this.PostPicturesOperationCompleted == null)) {
                this.PostPicturesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostPicturesOperationCompleted);
            }
            // Sends the five ticket-style values and returns at once; the reply comes back through
            // PostPicturesCompleted.
            this.InvokeAsync("PostPictures", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostPicturesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for asynchronous PostPictures calls, run on the captured context.
        /// </summary>
        private void OnPostPicturesOperationCompleted(object arg) {
            if ((this.PostPicturesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raises PostPicturesCompleted with the reply, error, cancel flag and caller
                // state.
                this.PostPicturesCompleted(this, new PostPicturesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
