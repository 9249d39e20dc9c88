/*
 * Exposes the operations of a remote application server as SOAP RPC client methods. Each operation
 * sends string arguments and gets string replies through a synchronous method and an asynchronous
 * pair of methods. The synchronous method calls Invoke, which blocks until the reply arrives, and
 * then copies the reply values back into its ref parameters. The short Async overload passes a
 * null user state to the long one. The long overload creates one SendOrPostCallback per operation
 * on first use, keeps it in an instance field, and hands it to InvokeAsync; a private handler then
 * turns the finished call into an operation-specific event args object and raises that operation's
 * Completed event. Names without a suffix take a Ticket string, while the _ex names take User and
 * Password in its place.
 */
namespace FENDANIA.Shop.Import.QIConnection {
	
public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
    
    /// <summary>
    /// Passes null as the user state, so a Completed handler gets a null UserState and cannot use
    /// it to tell apart several calls of this operation that are pending at once.
    /// </summary>
    public void ProcessTransportLocations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.ProcessTransportLocations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Starts the call and returns at once. The reply arrives only through the
    /// ProcessTransportLocations_exCompleted event, never through the XmlOut argument, because that
    /// argument is a plain string passed by value.
    /// </summary>
    public void ProcessTransportLocations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        // Creates the callback delegate only on the first asynchronous call of this operation on
        // this instance. Later calls reuse the stored delegate.
        if ((this.ProcessTransportLocations_exOperationCompleted == null)) {
            this.ProcessTransportLocations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnProcessTransportLocations_exOperationCompleted);
        }
        // InvokeAsync finds the operation by this name string, so the string has to match the name
        // of a SOAP-attributed method of the class. The six values go out in the order given,
        // matching that method's parameter order, and XmlOut is sent with its current value as
        // part of the request.
        this.InvokeAsync("ProcessTransportLocations_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.ProcessTransportLocations_exOperationCompleted, userState);
    }
    
    /// <summary>
    /// Runs once for each finished call, in the synchronization context that InvokeAsync captured
    /// when the call started. Its argument is the InvokeCompletedEventArgs built by the base class.
    /// </summary>
    private void OnProcessTransportLocations_exOperationCompleted(object arg) {
        // With no subscriber the outcome is dropped without notice, and that includes any Error
        // from a failed call. Callers who need the reply or the failure must subscribe before
        // calling the Async method.
        if ((this.ProcessTransportLocations_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Results, Error, Cancelled and UserState are passed through unchanged. Results holds
            // the reply values in the same order the synchronous method reads them, here with
            // XmlOut at index 0.
            this.ProcessTransportLocations_exCompleted(this, new ProcessTransportLocations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <summary>
    /// Marks the method as RPC-style SOAP. The first argument is sent as the SOAPAction header, and
    /// the request and response wrapper elements use the namespace urn:AppServer. Invoke and
    /// InvokeAsync read this attribute by looking up the method through the name string, so
    /// renaming the method breaks both calls.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#TransportLocations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void TransportLocations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        // Blocks until the server answers. A SOAP fault or a transport error is thrown from here,
        // before XmlOut is assigned, so on failure the caller's variable keeps the value it had
        // going in.
        object[] results = this.Invoke("TransportLocations", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // The method returns void, so results holds only the ref values and index 0 is XmlOut. For
        // example, if the reply carries the string "<r/>", results is { "<r/>" } and the caller's
        // XmlOut becomes "<r/>". A reply with no value for it gives null.
        XmlOut = ((string)(results[0]));
    }
    
    /// <summary>
    /// Short form of the overload below. It uses the same Ticket-based argument list as
    /// TransportLocations and passes no user state.
    /// </summary>
    public void TransportLocationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.TransportLocationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Unlike TransportLocations, the XmlOut passed here is only sent; the server's XmlOut comes
    /// back as element 0 of Results in the TransportLocationsCompleted event args.
    /// </summary>
    public void TransportLocationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.TransportLocationsOperationCompleted == null)) {
            // Each operation keeps its own callback field, so the completion of a
            // TransportLocations call is routed only to OnTransportLocationsOperationCompleted and
            // never to the handler of another operation.
            this.TransportLocationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTransportLocationsOperationCompleted);
        }
        // The name string refers to the attributed TransportLocations method, which supplies the
        // SOAP action and namespaces for this asynchronous call as well.
        this.InvokeAsync("TransportLocations", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.TransportLocationsOperationCompleted, userState);
    }
    
    /// <summary>
    /// Converts the generic completion data into TransportLocationsCompletedEventArgs so that
    /// subscribers receive a type specific to this operation.
    /// </summary>
    private void OnTransportLocationsOperationCompleted(object arg) {
        if ((this.TransportLocationsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Raised with this client as the sender. If one client instance has several calls
            // pending, the UserState passed when each call started is the only value here that
            // tells the calls apart.
            this.TransportLocationsCompleted(this, new TransportLocationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <summary>
    /// Same XML-in/XML-out shape as TransportLocations, except that the Ticket argument is replaced
    /// by User and Password, which travel in the message body as ordinary string parameters.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#TransportLocations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void TransportLocations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        // The array has six elements, one for each SOAP parameter. Its order must match the
        // parameter list of this method, because the values are written into the request by
        // position.
        object[] results = this.Invoke("TransportLocations_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // XmlOut is the only ref parameter, so the server's value is read from results[0]. The
        // cast expects a string and accepts null.
        XmlOut = ((string)(results[0]));
    }
    
    public void TransportLocations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        // Forwards to the seven-argument overload with a null user state.
        this.TransportLocations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Returns before the request completes. The caller must not expect the XmlOut variable it
    /// passed to change; the result arrives through TransportLocations_exCompleted.
    /// </summary>
    public void TransportLocations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.TransportLocations_exOperationCompleted == null)) {
            // Binds the delegate to this instance's private handler. The stored field lets every
            // later TransportLocations_ex call on this client share one delegate.
            this.TransportLocations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnTransportLocations_exOperationCompleted);
        }
        // Sends User and Password in the same order as the synchronous signature. Swapping them
        // here would send each value under the other parameter.
        this.InvokeAsync("TransportLocations_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.TransportLocations_exOperationCompleted, userState);
    }
    
    /// <summary>
    /// Called by the base class when a TransportLocations_ex call ends, whether it succeeded,
    /// failed or was cancelled. Each of these cases reaches subscribers through the fields of the
    /// event args.
    /// </summary>
    private void OnTransportLocations_exOperationCompleted(object arg) {
        if ((this.TransportLocations_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Wraps the outcome in TransportLocations_exCompletedEventArgs. Subscribers should
            // check Error and Cancelled before reading results.
            this.TransportLocations_exCompleted(this, new TransportLocations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <summary>
    /// Uses the same RPC binding and namespaces as the other operations, but the parameter list
    /// differs: a free-form Parameters string goes in, and two values, Data and RecordCount, come
    /// back.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#BusinessPartners", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void BusinessPartners(string Ticket, string Parameters, ref string Data, ref string RecordCount) {
        // Data and RecordCount are sent with their current values because ref parameters are both
        // input and output in RPC encoding.
        object[] results = this.Invoke("BusinessPartners", new object[] {
                    Ticket,
                    Parameters,
                    Data,
                    RecordCount});
        // Reply values come back in the declaration order of the ref parameters, so Data is
        // results[0].
        Data = ((string)(results[0]));
        // RecordCount is results[1] and arrives as text. For example, a reply of Data "<list/>"
        // and RecordCount "3" gives results { "<list/>", "3" }, and the caller has to parse "3" to
        // get a number.
        RecordCount = ((string)(results[1]));
    }
    
    public void BusinessPartnersAsync(string Ticket, string Parameters, string Data, string RecordCount) {
        // Forwards all four values and a null user state to the full overload.
        this.BusinessPartnersAsync(Ticket, Parameters, Data, RecordCount, null);
    }
    
    /// <summary>
    /// The Data and RecordCount arguments are only sent. Their replies are elements 0 and 1 of
    /// Results in BusinessPartnersCompleted.
    /// </summary>
    public void BusinessPartnersAsync(string Ticket, string Parameters, string Data, string RecordCount, object userState) {
        if ((this.BusinessPartnersOperationCompleted == null)) {
            this.BusinessPartnersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBusinessPartnersOperationCompleted);
        }
        // Four request values, in the order Ticket, Parameters, Data, RecordCount. This operation
        // takes no ExtAppID or PortalVersion, unlike the XML-based operations.
        this.InvokeAsync("BusinessPartners", new object[] {
                    Ticket,
                    Parameters,
                    Data,
                    RecordCount}, this.BusinessPartnersOperationCompleted, userState);
    }
    
    private void OnBusinessPartnersOperationCompleted(object arg) {
        // If no handler is attached, both returned strings are discarded.
        if ((this.BusinessPartnersCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Results holds two elements here, in the same order the synchronous BusinessPartners
            // reads them.
            this.BusinessPartnersCompleted(this, new BusinessPartnersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <summary>
    /// Same two-value reply as BusinessPartners, with User and Password in place of Ticket.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#BusinessPartners_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void BusinessPartners_ex(string User, string Password, string Parameters, ref string Data, ref string RecordCount) {
        // Five values in total, with credentials first, then Parameters and the two in/out
        // strings.
        object[] results = this.Invoke("BusinessPartners_ex", new object[] {
                    User,
                    Password,
                    Parameters,
                    Data,
                    RecordCount});
        // Data is read from index 0 and RecordCount from index 1. This keeps the same ordering as
        // BusinessPartners, so the two methods can be used in place of each other apart from how
        // they authenticate.
        Data = ((string)(results[0]));
        RecordCount = ((string)(results[1]));
    }
    
    public void BusinessPartners_exAsync(string User, string Password, string Parameters, string Data, string RecordCount) {
        // Supplies a null user state to the six-argument form.
        this.BusinessPartners_exAsync(User, Password, Parameters, Data, RecordCount, null);
    }
    
    public void BusinessPartners_exAsync(string User, string Password, string Parameters, string Data, string RecordCount, object userState) {
        // Creates the BusinessPartners_ex callback on the first asynchronous call of this
        // operation.
        if ((this.BusinessPartners_exOperationCompleted == null)) {
            this.BusinessPartners_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnBusinessPartners_exOperationCompleted);
        }
        // The reply strings for Data and RecordCount are delivered later through
        // BusinessPartners_exCompleted and are never written back to the arguments passed here.
        this.InvokeAsync("BusinessPartners_ex", new object[] {
                    User,
                    Password,
                    Parameters,
                    Data,
                    RecordCount}, this.BusinessPartners_exOperationCompleted, userState);
    }
    
    private void OnBusinessPartners_exOperationCompleted(object arg) {
        if ((this.BusinessPartners_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Builds BusinessPartners_exCompletedEventArgs from the four pieces of the base-class
            // completion data and raises the event synchronously from inside this handler.
            this.BusinessPartners_exCompleted(this, new BusinessPartners_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    /// <summary>
    /// XML-in/XML-out operation bound to the Countries SOAP action. It uses the Ticket argument
    /// list: Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut.
    /// </summary>
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Countries", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void Countries(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        // If Invoke throws, XmlOut keeps the value the caller passed in.
        object[] results = this.Invoke("Countries", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // Copies the single reply value, XmlOut at index 0, back to the caller.
        XmlOut = ((string)(results[0]));
    }
    
    public void CountriesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.CountriesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Starts a Countries call without blocking. XmlOut is sent, and its reply comes back only in
    /// CountriesCompleted.
    /// </summary>
    public void CountriesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.CountriesOperationCompleted == null)) {
            this.CountriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCountriesOperationCompleted);
        }
        // The name string ties this call to the attributes on the Countries method.
        this.InvokeAsync("Countries", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.CountriesOperationCompleted, userState);
    }
    
    private void OnCountriesOperationCompleted(object arg) {
        if ((this.CountriesCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Completion is reported as CountriesCompletedEventArgs, with XmlOut at Results index
            // 0.
            this.CountriesCompleted(this, new CountriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Countries_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void Countries_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("Countries_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // Reads the returned XmlOut from results[0].
        XmlOut = ((string)(results[0]));
    }
    
    public void Countries_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.Countries_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous form of Countries_ex. The user state passed here comes back unchanged in the
    /// event args.
    /// </summary>
    public void Countries_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.Countries_exOperationCompleted == null)) {
            this.Countries_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCountries_exOperationCompleted);
        }
        this.InvokeAsync("Countries_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.Countries_exOperationCompleted, userState);
    }
    
    private void OnCountries_exOperationCompleted(object arg) {
        if ((this.Countries_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Raised on the context captured at call time, so a handler that touches UI objects
            // runs on the thread that started the call, if that thread had a synchronization
            // context.
            this.Countries_exCompleted(this, new Countries_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MeasurementUnits", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void MeasurementUnits(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("MeasurementUnits", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // The single reply value is at results[0] and is written back to XmlOut.
        XmlOut = ((string)(results[0]));
    }
    
    public void MeasurementUnitsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.MeasurementUnitsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Starts MeasurementUnits asynchronously, using a callback that is created once per client
    /// instance.
    /// </summary>
    public void MeasurementUnitsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.MeasurementUnitsOperationCompleted == null)) {
            this.MeasurementUnitsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMeasurementUnitsOperationCompleted);
        }
        this.InvokeAsync("MeasurementUnits", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.MeasurementUnitsOperationCompleted, userState);
    }
    
    private void OnMeasurementUnitsOperationCompleted(object arg) {
        if ((this.MeasurementUnitsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Subscribers receive MeasurementUnitsCompletedEventArgs and must check Error before
            // reading the reply.
            this.MeasurementUnitsCompleted(this, new MeasurementUnitsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MeasurementUnits_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void MeasurementUnits_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("MeasurementUnits_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void MeasurementUnits_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.MeasurementUnits_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// If the callback field were cleared between calls, the null check would create it again, so
    /// only the null check guards this field.
    /// </summary>
    public void MeasurementUnits_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.MeasurementUnits_exOperationCompleted == null)) {
            this.MeasurementUnits_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMeasurementUnits_exOperationCompleted);
        }
        this.InvokeAsync("MeasurementUnits_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.MeasurementUnits_exOperationCompleted, userState);
    }
    
    private void OnMeasurementUnits_exOperationCompleted(object arg) {
        if ((this.MeasurementUnits_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Forwards the outcome of a finished MeasurementUnits_ex call to subscribers of
            // MeasurementUnits_exCompleted.
            this.MeasurementUnits_exCompleted(this, new MeasurementUnits_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ExternalLogins", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void ExternalLogins(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("ExternalLogins", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // XmlOut is changed only if the call returns normally.
        XmlOut = ((string)(results[0]));
    }
    
    public void ExternalLoginsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.ExternalLoginsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Starts ExternalLogins without waiting for the reply.
    /// </summary>
    public void ExternalLoginsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.ExternalLoginsOperationCompleted == null)) {
            this.ExternalLoginsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExternalLoginsOperationCompleted);
        }
        this.InvokeAsync("ExternalLogins", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.ExternalLoginsOperationCompleted, userState);
    }
    
    private void OnExternalLoginsOperationCompleted(object arg) {
        if ((this.ExternalLoginsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Repackages the completion data as ExternalLoginsCompletedEventArgs.
            this.ExternalLoginsCompleted(this, new ExternalLoginsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ExternalLogins_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void ExternalLogins_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("ExternalLogins_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void ExternalLogins_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.ExternalLogins_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// The reply of ExternalLogins_exAsync reaches only handlers of ExternalLogins_exCompleted.
    /// </summary>
    public void ExternalLogins_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.ExternalLogins_exOperationCompleted == null)) {
            this.ExternalLogins_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExternalLogins_exOperationCompleted);
        }
        this.InvokeAsync("ExternalLogins_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.ExternalLogins_exOperationCompleted, userState);
    }
    
    private void OnExternalLogins_exOperationCompleted(object arg) {
        if ((this.ExternalLogins_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.ExternalLogins_exCompleted(this, new ExternalLogins_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AccessRights", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void AccessRights(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("AccessRights", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        // Copies the returned XML string from index 0 into XmlOut.
        XmlOut = ((string)(results[0]));
    }
    
    public void AccessRightsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.AccessRightsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous AccessRights call, whose result goes to AccessRightsCompleted.
    /// </summary>
    public void AccessRightsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.AccessRightsOperationCompleted == null)) {
            this.AccessRightsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAccessRightsOperationCompleted);
        }
        this.InvokeAsync("AccessRights", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.AccessRightsOperationCompleted, userState);
    }
    
    private void OnAccessRightsOperationCompleted(object arg) {
        if ((this.AccessRightsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.AccessRightsCompleted(this, new AccessRightsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#AccessRights_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void AccessRights_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("AccessRights_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void AccessRights_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.AccessRights_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous AccessRights_ex. Credentials are sent in the same order as in the synchronous
    /// method.
    /// </summary>
    public void AccessRights_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.AccessRights_exOperationCompleted == null)) {
            this.AccessRights_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnAccessRights_exOperationCompleted);
        }
        this.InvokeAsync("AccessRights_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.AccessRights_exOperationCompleted, userState);
    }
    
    private void OnAccessRights_exOperationCompleted(object arg) {
        if ((this.AccessRights_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.AccessRights_exCompleted(this, new AccessRights_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Goods", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void Goods(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("Goods", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void GoodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.GoodsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous Goods call, with its own lazily created callback.
    /// </summary>
    public void GoodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.GoodsOperationCompleted == null)) {
            this.GoodsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsOperationCompleted);
        }
        this.InvokeAsync("Goods", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.GoodsOperationCompleted, userState);
    }
    
    private void OnGoodsOperationCompleted(object arg) {
        if ((this.GoodsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GoodsCompleted(this, new GoodsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Goods_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void Goods_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("Goods_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void Goods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.Goods_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous Goods_ex, whose reply is delivered through Goods_exCompleted.
    /// </summary>
    public void Goods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.Goods_exOperationCompleted == null)) {
            this.Goods_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoods_exOperationCompleted);
        }
        this.InvokeAsync("Goods_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.Goods_exOperationCompleted, userState);
    }
    
    private void OnGoods_exOperationCompleted(object arg) {
        if ((this.Goods_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.Goods_exCompleted(this, new Goods_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Organizations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void Organizations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("Organizations", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void OrganizationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.OrganizationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous Organizations call, reported through OrganizationsCompleted.
    /// </summary>
    public void OrganizationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.OrganizationsOperationCompleted == null)) {
            this.OrganizationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizationsOperationCompleted);
        }
        this.InvokeAsync("Organizations", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.OrganizationsOperationCompleted, userState);
    }
    
    private void OnOrganizationsOperationCompleted(object arg) {
        if ((this.OrganizationsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.OrganizationsCompleted(this, new OrganizationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Organizations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void Organizations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("Organizations_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void Organizations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.Organizations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous Organizations_ex call, using a callback stored per operation.
    /// </summary>
    public void Organizations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.Organizations_exOperationCompleted == null)) {
            this.Organizations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOrganizations_exOperationCompleted);
        }
        this.InvokeAsync("Organizations_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.Organizations_exOperationCompleted, userState);
    }
    
    private void OnOrganizations_exOperationCompleted(object arg) {
        if ((this.Organizations_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.Organizations_exCompleted(this, new Organizations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsGroups", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void GoodsGroups(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("GoodsGroups", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void GoodsGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.GoodsGroupsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous GoodsGroups call. The XmlOut argument is sent but never updated.
    /// </summary>
    public void GoodsGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.GoodsGroupsOperationCompleted == null)) {
            this.GoodsGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsGroupsOperationCompleted);
        }
        this.InvokeAsync("GoodsGroups", new object[] {
                    Ticket,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.GoodsGroupsOperationCompleted, userState);
    }
    
    private void OnGoodsGroupsOperationCompleted(object arg) {
        if ((this.GoodsGroupsCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            this.GoodsGroupsCompleted(this, new GoodsGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
    
    [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsGroups_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
    public void GoodsGroups_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
        object[] results = this.Invoke("GoodsGroups_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut});
        XmlOut = ((string)(results[0]));
    }
    
    public void GoodsGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
        this.GoodsGroups_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
    }
    
    /// <summary>
    /// Asynchronous GoodsGroups_ex call, routed to OnGoodsGroups_exOperationCompleted when it
    /// finishes.
    /// </summary>
    public void GoodsGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
        if ((this.GoodsGroups_exOperationCompleted == null)) {
            this.GoodsGroups_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsGroups_exOperationCompleted);
        }
        this.InvokeAsync("GoodsGroups_ex", new object[] {
                    User,
                    Password,
                    ExtAppID,
                    PortalVersion,
                    XmlIn,
                    XmlOut}, this.GoodsGroups_exOperationCompleted, userState);
    }
    
    private void OnGoodsGroups_exOperationCompleted(object arg) {
        if ((this.GoodsGroups_exCompleted != null)) {
            System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
            // Raises GoodsGroups_exCompleted with the reply in Results at index 0, or with Error
            // set if the call failed.
            this.GoodsGroups_exCompleted(this, new GoodsGroups_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
        }
    }
}
}
