#pragma warning disable 1591

namespace FENDANIA.Shop.Import.QIConnection {
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;
    using System.Data;
    using System.Xml;
    using System.Net;
    using System.Linq;
    
    
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLGetConfiguration_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLGetConfiguration_ex(string User, string Password, [System.Xml.Serialization.SoapElementAttribute("Params")] string Params1) {
            object[] results = this.Invoke("MCLGetConfiguration_ex", new object[] {
                        User,
                        Password,
                        Params1});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLGetConfiguration_exAsync(string User, string Password, string Params1) {
            this.MCLGetConfiguration_exAsync(User, Password, Params1, null);
        }
        
        /// <remarks/>
        public void MCLGetConfiguration_exAsync(string User, string Password, string Params1, object userState) {
            if ((this.MCLGetConfiguration_exOperationCompleted == null)) {
                this.MCLGetConfiguration_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLGetConfiguration_exOperationCompleted);
            }
            this.InvokeAsync("MCLGetConfiguration_ex", new object[] {
                        User,
                        Password,
                        Params1}, this.MCLGetConfiguration_exOperationCompleted, userState);
        }
        
        private void OnMCLGetConfiguration_exOperationCompleted(object arg) {
            if ((this.MCLGetConfiguration_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLGetConfiguration_exCompleted(this, new MCLGetConfiguration_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLExecuteFunction", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLExecuteFunction(string Ticket, string PFPFID, string xmlData) {
            object[] results = this.Invoke("MCLExecuteFunction", new object[] {
                        Ticket,
                        PFPFID,
                        xmlData});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLExecuteFunctionAsync(string Ticket, string PFPFID, string xmlData) {
            this.MCLExecuteFunctionAsync(Ticket, PFPFID, xmlData, null);
        }
        
        /// <remarks/>
        public void MCLExecuteFunctionAsync(string Ticket, string PFPFID, string xmlData, object userState) {
            if ((this.MCLExecuteFunctionOperationCompleted == null)) {
                this.MCLExecuteFunctionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLExecuteFunctionOperationCompleted);
            }
            this.InvokeAsync("MCLExecuteFunction", new object[] {
                        Ticket,
                        PFPFID,
                        xmlData}, this.MCLExecuteFunctionOperationCompleted, userState);
        }
        
        private void OnMCLExecuteFunctionOperationCompleted(object arg) {
            if ((this.MCLExecuteFunctionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLExecuteFunctionCompleted(this, new MCLExecuteFunctionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLExecuteFunction_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLExecuteFunction_ex(string User, string Password, string PFPFID, string xmlData) {
            object[] results = this.Invoke("MCLExecuteFunction_ex", new object[] {
                        User,
                        Password,
                        PFPFID,
                        xmlData});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLExecuteFunction_exAsync(string User, string Password, string PFPFID, string xmlData) {
            this.MCLExecuteFunction_exAsync(User, Password, PFPFID, xmlData, null);
        }
        
        /// <remarks/>
        public void MCLExecuteFunction_exAsync(string User, string Password, string PFPFID, string xmlData, object userState) {
            if ((this.MCLExecuteFunction_exOperationCompleted == null)) {
                this.MCLExecuteFunction_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLExecuteFunction_exOperationCompleted);
            }
            this.InvokeAsync("MCLExecuteFunction_ex", new object[] {
                        User,
                        Password,
                        PFPFID,
                        xmlData}, this.MCLExecuteFunction_exOperationCompleted, userState);
        }
        
        private void OnMCLExecuteFunction_exOperationCompleted(object arg) {
            if ((this.MCLExecuteFunction_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLExecuteFunction_exCompleted(this, new MCLExecuteFunction_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLProcessData", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLProcessData(string Ticket, string xmlData) {
            object[] results = this.Invoke("MCLProcessData", new object[] {
                        Ticket,
                        xmlData});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLProcessDataAsync(string Ticket, string xmlData) {
            this.MCLProcessDataAsync(Ticket, xmlData, null);
        }
        
        /// <remarks/>
        public void MCLProcessDataAsync(string Ticket, string xmlData, object userState) {
            if ((this.MCLProcessDataOperationCompleted == null)) {
                this.MCLProcessDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLProcessDataOperationCompleted);
            }
            this.InvokeAsync("MCLProcessData", new object[] {
                        Ticket,
                        xmlData}, this.MCLProcessDataOperationCompleted, userState);
        }
        
        private void OnMCLProcessDataOperationCompleted(object arg) {
            if ((this.MCLProcessDataCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLProcessDataCompleted(this, new MCLProcessDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLProcessData_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLProcessData_ex(string User, string Password, string xmlData) {
            object[] results = this.Invoke("MCLProcessData_ex", new object[] {
                        User,
                        Password,
                        xmlData});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLProcessData_exAsync(string User, string Password, string xmlData) {
            this.MCLProcessData_exAsync(User, Password, xmlData, null);
        }
        
        /// <remarks/>
        public void MCLProcessData_exAsync(string User, string Password, string xmlData, object userState) {
            if ((this.MCLProcessData_exOperationCompleted == null)) {
                this.MCLProcessData_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLProcessData_exOperationCompleted);
            }
            this.InvokeAsync("MCLProcessData_ex", new object[] {
                        User,
                        Password,
                        xmlData}, this.MCLProcessData_exOperationCompleted, userState);
        }
        
        private void OnMCLProcessData_exOperationCompleted(object arg) {
            if ((this.MCLProcessData_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLProcessData_exCompleted(this, new MCLProcessData_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLLoginRegistrationRequest", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLLoginRegistrationRequest(string Ticket, string XmlIn, ref int NewAccount, ref string Message) {
            object[] results = this.Invoke("MCLLoginRegistrationRequest", new object[] {
                        Ticket,
                        XmlIn,
                        NewAccount,
                        Message});
            NewAccount = ((int)(results[1]));
            Message = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLLoginRegistrationRequestAsync(string Ticket, string XmlIn, int NewAccount, string Message) {
            this.MCLLoginRegistrationRequestAsync(Ticket, XmlIn, NewAccount, Message, null);
        }
        
        /// <remarks/>
        public void MCLLoginRegistrationRequestAsync(string Ticket, string XmlIn, int NewAccount, string Message, object userState) {
            if ((this.MCLLoginRegistrationRequestOperationCompleted == null)) {
                this.MCLLoginRegistrationRequestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLLoginRegistrationRequestOperationCompleted);
            }
            this.InvokeAsync("MCLLoginRegistrationRequest", new object[] {
                        Ticket,
                        XmlIn,
                        NewAccount,
                        Message}, this.MCLLoginRegistrationRequestOperationCompleted, userState);
        }
        
        private void OnMCLLoginRegistrationRequestOperationCompleted(object arg) {
            if ((this.MCLLoginRegistrationRequestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLLoginRegistrationRequestCompleted(this, new MCLLoginRegistrationRequestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#MCLLoginRegistrationRequest_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string MCLLoginRegistrationRequest_ex(string User, string Password, string XmlIn, ref int NewAccount, ref string Message) {
            object[] results = this.Invoke("MCLLoginRegistrationRequest_ex", new object[] {
                        User,
                        Password,
                        XmlIn,
                        NewAccount,
                        Message});
            NewAccount = ((int)(results[1]));
            Message = ((string)(results[2]));
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void MCLLoginRegistrationRequest_exAsync(string User, string Password, string XmlIn, int NewAccount, string Message) {
            this.MCLLoginRegistrationRequest_exAsync(User, Password, XmlIn, NewAccount, Message, null);
        }
        
        /// <remarks/>
        public void MCLLoginRegistrationRequest_exAsync(string User, string Password, string XmlIn, int NewAccount, string Message, object userState) {
            if ((this.MCLLoginRegistrationRequest_exOperationCompleted == null)) {
                this.MCLLoginRegistrationRequest_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnMCLLoginRegistrationRequest_exOperationCompleted);
            }
            this.InvokeAsync("MCLLoginRegistrationRequest_ex", new object[] {
                        User,
                        Password,
                        XmlIn,
                        NewAccount,
                        Message}, this.MCLLoginRegistrationRequest_exOperationCompleted, userState);
        }
        
        private void OnMCLLoginRegistrationRequest_exOperationCompleted(object arg) {
            if ((this.MCLLoginRegistrationRequest_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.MCLLoginRegistrationRequest_exCompleted(this, new MCLLoginRegistrationRequest_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OptimSys_prichozi_hovor", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string OptimSys_prichozi_hovor(string Ticket, string callId, string callerNumber, string calledNumber, string connectedNumber, string queue, long time, string callType, string state, string recording, string activeExtensions) {
            object[] results = this.Invoke("OptimSys_prichozi_hovor", new object[] {
                        Ticket,
                        callId,
                        callerNumber,
                        calledNumber,
                        connectedNumber,
                        queue,
                        time,
                        callType,
                        state,
                        recording,
                        activeExtensions});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OptimSys_prichozi_hovorAsync(string Ticket, string callId, string callerNumber, string calledNumber, string connectedNumber, string queue, long time, string callType, string state, string recording, string activeExtensions) {
            this.OptimSys_prichozi_hovorAsync(Ticket, callId, callerNumber, calledNumber, connectedNumber, queue, time, callType, state, recording, activeExtensions, null);
        }
        
        /// <remarks/>
        public void OptimSys_prichozi_hovorAsync(string Ticket, string callId, string callerNumber, string calledNumber, string connectedNumber, string queue, long time, string callType, string state, string recording, string activeExtensions, object userState) {
            if ((this.OptimSys_prichozi_hovorOperationCompleted == null)) {
                this.OptimSys_prichozi_hovorOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOptimSys_prichozi_hovorOperationCompleted);
            }
            this.InvokeAsync("OptimSys_prichozi_hovor", new object[] {
                        Ticket,
                        callId,
                        callerNumber,
                        calledNumber,
                        connectedNumber,
                        queue,
                        time,
                        callType,
                        state,
                        recording,
                        activeExtensions}, this.OptimSys_prichozi_hovorOperationCompleted, userState);
        }
        
        private void OnOptimSys_prichozi_hovorOperationCompleted(object arg) {
            if ((this.OptimSys_prichozi_hovorCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.OptimSys_prichozi_hovorCompleted(this, new OptimSys_prichozi_hovorCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#OptimSys_prichozi_hovor_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public string OptimSys_prichozi_hovor_ex(string User, string Password, string callId, string callerNumber, string calledNumber, string connectedNumber, string queue, long time, string callType, string state, string recording, string activeExtensions) {
            object[] results = this.Invoke("OptimSys_prichozi_hovor_ex", new object[] {
                        User,
                        Password,
                        callId,
                        callerNumber,
                        calledNumber,
                        connectedNumber,
                        queue,
                        time,
                        callType,
                        state,
                        recording,
                        activeExtensions});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void OptimSys_prichozi_hovor_exAsync(string User, string Password, string callId, string callerNumber, string calledNumber, string connectedNumber, string queue, long time, string callType, string state, string recording, string activeExtensions) {
            this.OptimSys_prichozi_hovor_exAsync(User, Password, callId, callerNumber, calledNumber, connectedNumber, queue, time, callType, state, recording, activeExtensions, null);
        }
        
        /// <remarks/>
        public void OptimSys_prichozi_hovor_exAsync(string User, string Password, string callId, string callerNumber, string calledNumber, string connectedNumber, string queue, long time, string callType, string state, string recording, string activeExtensions, object userState) {
            if ((this.OptimSys_prichozi_hovor_exOperationCompleted == null)) {
                this.OptimSys_prichozi_hovor_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnOptimSys_prichozi_hovor_exOperationCompleted);
            }
            this.InvokeAsync("OptimSys_prichozi_hovor_ex", new object[] {
                        User,
                        Password,
                        callId,
                        callerNumber,
                        calledNumber,
                        connectedNumber,
                        queue,
                        time,
                        callType,
                        state,
                        recording,
                        activeExtensions}, this.OptimSys_prichozi_hovor_exOperationCompleted, userState);
        }
        
        private void OnOptimSys_prichozi_hovor_exOperationCompleted(object arg) {
            if ((this.OptimSys_prichozi_hovor_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.OptimSys_prichozi_hovor_exCompleted(this, new OptimSys_prichozi_hovor_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

    public class QIAppServerService : AppServerService
    {
        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            if (request is HttpWebRequest httpWebRequest)
                httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }
		
        public static void CopyProperties<T>(T source, T dest)
        {
            var properties = typeof(T).GetProperties().Where(x => x.CanRead && x.CanWrite).ToList();
            foreach (var property in properties)
            {
                var sourceValue = property.GetValue(source, null);
                var destValue = property.GetValue(dest, null);
                if ((sourceValue != null && !sourceValue.Equals(destValue)) || (sourceValue == null && destValue != null))
                {
                    try
                    {
                        property.SetValue(dest, sourceValue, null);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <remarks/>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LoginMobileExt", RequestNamespace = "urn:AppServer", ResponseNamespace = "urn:AppServer")]
        public string LoginMobileExt(string ExtAppID, string User, string Password)
        {
            object[] results = this.Invoke("LoginMobileExt", new object[] {
                        ExtAppID,
                        User,
                        Password});
            return ((string)(results[0]));
        }
    }
}

#pragma warning restore 1591
