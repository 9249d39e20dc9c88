namespace FENDANIA.Shop.Import.QIConnection {
    
    public partial class AppServerService {
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ExchangeRates", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ExchangeRates(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("ExchangeRates", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void ExchangeRatesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.ExchangeRatesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void ExchangeRatesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.ExchangeRatesOperationCompleted == null)) {
                this.ExchangeRatesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExchangeRatesOperationCompleted);
            }
            this.InvokeAsync("ExchangeRates", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ExchangeRatesOperationCompleted, userState);
        }
        
        private void OnExchangeRatesOperationCompleted(object arg) {
            if ((this.ExchangeRatesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExchangeRatesCompleted(this, new ExchangeRatesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ExchangeRates_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ExchangeRates_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("ExchangeRates_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void ExchangeRates_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.ExchangeRates_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void ExchangeRates_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.ExchangeRates_exOperationCompleted == null)) {
                this.ExchangeRates_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnExchangeRates_exOperationCompleted);
            }
            this.InvokeAsync("ExchangeRates_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ExchangeRates_exOperationCompleted, userState);
        }
        
        private void OnExchangeRates_exOperationCompleted(object arg) {
            if ((this.ExchangeRates_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ExchangeRates_exCompleted(this, new ExchangeRates_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseOrdersStatus", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseOrdersStatus(string Ticket, string NDN, string Version, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("LicenseOrdersStatus", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void LicenseOrdersStatusAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut) {
            this.LicenseOrdersStatusAsync(Ticket, NDN, Version, XmlIn, XmlOut, null);
        }
        
        public void LicenseOrdersStatusAsync(string Ticket, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            if ((this.LicenseOrdersStatusOperationCompleted == null)) {
                this.LicenseOrdersStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseOrdersStatusOperationCompleted);
            }
            this.InvokeAsync("LicenseOrdersStatus", new object[] {
                        Ticket,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseOrdersStatusOperationCompleted, userState);
        }
        
        private void OnLicenseOrdersStatusOperationCompleted(object arg) {
            if ((this.LicenseOrdersStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LicenseOrdersStatusCompleted(this, new LicenseOrdersStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#LicenseOrdersStatus_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void LicenseOrdersStatus_ex(string User, string Password, string NDN, string Version, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("LicenseOrdersStatus_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void LicenseOrdersStatus_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut) {
            this.LicenseOrdersStatus_exAsync(User, Password, NDN, Version, XmlIn, XmlOut, null);
        }
        
        public void LicenseOrdersStatus_exAsync(string User, string Password, string NDN, string Version, string XmlIn, string XmlOut, object userState) {
            if ((this.LicenseOrdersStatus_exOperationCompleted == null)) {
                this.LicenseOrdersStatus_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLicenseOrdersStatus_exOperationCompleted);
            }
            this.InvokeAsync("LicenseOrdersStatus_ex", new object[] {
                        User,
                        Password,
                        NDN,
                        Version,
                        XmlIn,
                        XmlOut}, this.LicenseOrdersStatus_exOperationCompleted, userState);
        }
        
        private void OnLicenseOrdersStatus_exOperationCompleted(object arg) {
            if ((this.LicenseOrdersStatus_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LicenseOrdersStatus_exCompleted(this, new LicenseOrdersStatus_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Logout", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Logout(string Ticket) {
            this.Invoke("Logout", new object[] {
                        Ticket});
        }
        
        public void LogoutAsync(string Ticket) {
            this.LogoutAsync(Ticket, null);
        }
        
        public void LogoutAsync(string Ticket, object userState) {
            if ((this.LogoutOperationCompleted == null)) {
                this.LogoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnLogoutOperationCompleted);
            }
            this.InvokeAsync("Logout", new object[] {
                        Ticket}, this.LogoutOperationCompleted, userState);
        }
        
        private void OnLogoutOperationCompleted(object arg) {
            if ((this.LogoutCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.LogoutCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PaymentMethods", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PaymentMethods(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("PaymentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void PaymentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.PaymentMethodsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void PaymentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.PaymentMethodsOperationCompleted == null)) {
                this.PaymentMethodsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPaymentMethodsOperationCompleted);
            }
            this.InvokeAsync("PaymentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PaymentMethodsOperationCompleted, userState);
        }
        
        private void OnPaymentMethodsOperationCompleted(object arg) {
            if ((this.PaymentMethodsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PaymentMethodsCompleted(this, new PaymentMethodsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PaymentMethods_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PaymentMethods_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("PaymentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void PaymentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.PaymentMethods_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void PaymentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.PaymentMethods_exOperationCompleted == null)) {
                this.PaymentMethods_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPaymentMethods_exOperationCompleted);
            }
            this.InvokeAsync("PaymentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PaymentMethods_exOperationCompleted, userState);
        }
        
        private void OnPaymentMethods_exOperationCompleted(object arg) {
            if ((this.PaymentMethods_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PaymentMethods_exCompleted(this, new PaymentMethods_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Persons", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Persons(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("Persons", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void PersonsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.PersonsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void PersonsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.PersonsOperationCompleted == null)) {
                this.PersonsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPersonsOperationCompleted);
            }
            this.InvokeAsync("Persons", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PersonsOperationCompleted, userState);
        }
        
        private void OnPersonsOperationCompleted(object arg) {
            if ((this.PersonsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PersonsCompleted(this, new PersonsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Persons_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Persons_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("Persons_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void Persons_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.Persons_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void Persons_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.Persons_exOperationCompleted == null)) {
                this.Persons_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPersons_exOperationCompleted);
            }
            this.InvokeAsync("Persons_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Persons_exOperationCompleted, userState);
        }
        
        private void OnPersons_exOperationCompleted(object arg) {
            if ((this.Persons_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Persons_exCompleted(this, new Persons_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#PostPictures_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void PostPictures_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("PostPictures_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void PostPictures_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.PostPictures_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void PostPictures_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.PostPictures_exOperationCompleted == null)) {
                this.PostPictures_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnPostPictures_exOperationCompleted);
            }
            this.InvokeAsync("PostPictures_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.PostPictures_exOperationCompleted, userState);
        }
        
        private void OnPostPictures_exOperationCompleted(object arg) {
            if ((this.PostPictures_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.PostPictures_exCompleted(this, new PostPictures_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#QIWSTest", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void QIWSTest(string Ticket, string ExtAppID, string Count, string InternalID, ref string XmlOut, string QIWSTestParam) {
            object[] results = this.Invoke("QIWSTest", new object[] {
                        Ticket,
                        ExtAppID,
                        Count,
                        InternalID,
                        XmlOut,
                        QIWSTestParam});
            XmlOut = ((string)(results[0]));
        }
        
        public void QIWSTestAsync(string Ticket, string ExtAppID, string Count, string InternalID, string XmlOut, string QIWSTestParam) {
            this.QIWSTestAsync(Ticket, ExtAppID, Count, InternalID, XmlOut, QIWSTestParam, null);
        }
        
        public void QIWSTestAsync(string Ticket, string ExtAppID, string Count, string InternalID, string XmlOut, string QIWSTestParam, object userState) {
            if ((this.QIWSTestOperationCompleted == null)) {
                this.QIWSTestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQIWSTestOperationCompleted);
            }
            this.InvokeAsync("QIWSTest", new object[] {
                        Ticket,
                        ExtAppID,
                        Count,
                        InternalID,
                        XmlOut,
                        QIWSTestParam}, this.QIWSTestOperationCompleted, userState);
        }
        
        private void OnQIWSTestOperationCompleted(object arg) {
            if ((this.QIWSTestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QIWSTestCompleted(this, new QIWSTestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Registration", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Registration(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("Registration", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void RegistrationAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.RegistrationAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void RegistrationAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.RegistrationOperationCompleted == null)) {
                this.RegistrationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegistrationOperationCompleted);
            }
            this.InvokeAsync("Registration", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.RegistrationOperationCompleted, userState);
        }
        
        private void OnRegistrationOperationCompleted(object arg) {
            if ((this.RegistrationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RegistrationCompleted(this, new RegistrationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Registration_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Registration_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("Registration_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void Registration_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.Registration_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void Registration_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.Registration_exOperationCompleted == null)) {
                this.Registration_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRegistration_exOperationCompleted);
            }
            this.InvokeAsync("Registration_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Registration_exOperationCompleted, userState);
        }
        
        private void OnRegistration_exOperationCompleted(object arg) {
            if ((this.Registration_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Registration_exCompleted(this, new Registration_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#RetiringDate", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void RetiringDate(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("RetiringDate", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void RetiringDateAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.RetiringDateAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void RetiringDateAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.RetiringDateOperationCompleted == null)) {
                this.RetiringDateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRetiringDateOperationCompleted);
            }
            this.InvokeAsync("RetiringDate", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.RetiringDateOperationCompleted, userState);
        }
        
        private void OnRetiringDateOperationCompleted(object arg) {
            if ((this.RetiringDateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RetiringDateCompleted(this, new RetiringDateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#RetiringDate_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void RetiringDate_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("RetiringDate_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void RetiringDate_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.RetiringDate_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void RetiringDate_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.RetiringDate_exOperationCompleted == null)) {
                this.RetiringDate_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRetiringDate_exOperationCompleted);
            }
            this.InvokeAsync("RetiringDate_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.RetiringDate_exOperationCompleted, userState);
        }
        
        private void OnRetiringDate_exOperationCompleted(object arg) {
            if ((this.RetiringDate_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RetiringDate_exCompleted(this, new RetiringDate_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#SendUBLOrder", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void SendUBLOrder(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("SendUBLOrder", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void SendUBLOrderAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.SendUBLOrderAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void SendUBLOrderAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.SendUBLOrderOperationCompleted == null)) {
                this.SendUBLOrderOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendUBLOrderOperationCompleted);
            }
            this.InvokeAsync("SendUBLOrder", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.SendUBLOrderOperationCompleted, userState);
        }
        
        private void OnSendUBLOrderOperationCompleted(object arg) {
            if ((this.SendUBLOrderCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendUBLOrderCompleted(this, new SendUBLOrderCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#SendUBLOrder_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void SendUBLOrder_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("SendUBLOrder_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void SendUBLOrder_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.SendUBLOrder_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void SendUBLOrder_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.SendUBLOrder_exOperationCompleted == null)) {
                this.SendUBLOrder_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendUBLOrder_exOperationCompleted);
            }
            this.InvokeAsync("SendUBLOrder_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.SendUBLOrder_exOperationCompleted, userState);
        }
        
        private void OnSendUBLOrder_exOperationCompleted(object arg) {
            if ((this.SendUBLOrder_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendUBLOrder_exCompleted(this, new SendUBLOrder_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ShipmentMethods", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ShipmentMethods(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("ShipmentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void ShipmentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.ShipmentMethodsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void ShipmentMethodsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.ShipmentMethodsOperationCompleted == null)) {
                this.ShipmentMethodsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnShipmentMethodsOperationCompleted);
            }
            this.InvokeAsync("ShipmentMethods", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ShipmentMethodsOperationCompleted, userState);
        }
        
        private void OnShipmentMethodsOperationCompleted(object arg) {
            if ((this.ShipmentMethodsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ShipmentMethodsCompleted(this, new ShipmentMethodsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#ShipmentMethods_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void ShipmentMethods_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("ShipmentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void ShipmentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.ShipmentMethods_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void ShipmentMethods_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.ShipmentMethods_exOperationCompleted == null)) {
                this.ShipmentMethods_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnShipmentMethods_exOperationCompleted);
            }
            this.InvokeAsync("ShipmentMethods_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.ShipmentMethods_exOperationCompleted, userState);
        }
        
        private void OnShipmentMethods_exOperationCompleted(object arg) {
            if ((this.ShipmentMethods_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ShipmentMethods_exCompleted(this, new ShipmentMethods_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
