namespace FENDANIA.Shop.Import.QIConnection {
    public partial class AppServerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#QIWSTest_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void QIWSTest_ex(string User, string Password, string ExtAppID, string Count, string InternalID, ref string XmlOut, string QIWSTestParam) {
            object[] results = this.Invoke("QIWSTest_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        Count,
                        InternalID,
                        XmlOut,
                        QIWSTestParam});
            XmlOut = ((string)(results[0]));
        }
        
        public void QIWSTest_exAsync(string User, string Password, string ExtAppID, string Count, string InternalID, string XmlOut, string QIWSTestParam) {
            this.QIWSTest_exAsync(User, Password, ExtAppID, Count, InternalID, XmlOut, QIWSTestParam, null);
        }
        
        public void QIWSTest_exAsync(string User, string Password, string ExtAppID, string Count, string InternalID, string XmlOut, string QIWSTestParam, object userState) {
            if ((this.QIWSTest_exOperationCompleted == null)) {
                this.QIWSTest_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnQIWSTest_exOperationCompleted);
            }
            this.InvokeAsync("QIWSTest_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        Count,
                        InternalID,
                        XmlOut,
                        QIWSTestParam}, this.QIWSTest_exOperationCompleted, userState);
        }
        
        private void OnQIWSTest_exOperationCompleted(object arg) {
            if ((this.QIWSTest_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.QIWSTest_exCompleted(this, new QIWSTest_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsSaleabilities", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsSaleabilities(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsSaleabilities", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsSaleabilitiesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsSaleabilitiesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsSaleabilitiesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsSaleabilitiesOperationCompleted == null)) {
                this.GoodsSaleabilitiesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsSaleabilitiesOperationCompleted);
            }
            this.InvokeAsync("GoodsSaleabilities", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsSaleabilitiesOperationCompleted, userState);
        }
        
        private void OnGoodsSaleabilitiesOperationCompleted(object arg) {
            if ((this.GoodsSaleabilitiesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsSaleabilitiesCompleted(this, new GoodsSaleabilitiesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsSaleabilities_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsSaleabilities_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsSaleabilities_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsSaleabilities_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsSaleabilities_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsSaleabilities_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsSaleabilities_exOperationCompleted == null)) {
                this.GoodsSaleabilities_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsSaleabilities_exOperationCompleted);
            }
            this.InvokeAsync("GoodsSaleabilities_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsSaleabilities_exOperationCompleted, userState);
        }
        
        private void OnGoodsSaleabilities_exOperationCompleted(object arg) {
            if ((this.GoodsSaleabilities_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsSaleabilities_exCompleted(this, new GoodsSaleabilities_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAttachmentRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAttachmentRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsAttachmentRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsAttachmentRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsAttachmentRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsAttachmentRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsAttachmentRelationsOperationCompleted == null)) {
                this.GoodsAttachmentRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAttachmentRelationsOperationCompleted);
            }
            this.InvokeAsync("GoodsAttachmentRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAttachmentRelationsOperationCompleted, userState);
        }
        
        private void OnGoodsAttachmentRelationsOperationCompleted(object arg) {
            if ((this.GoodsAttachmentRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsAttachmentRelationsCompleted(this, new GoodsAttachmentRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsAttachmentRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsAttachmentRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsAttachmentRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsAttachmentRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsAttachmentRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsAttachmentRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsAttachmentRelations_exOperationCompleted == null)) {
                this.GoodsAttachmentRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsAttachmentRelations_exOperationCompleted);
            }
            this.InvokeAsync("GoodsAttachmentRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsAttachmentRelations_exOperationCompleted, userState);
        }
        
        private void OnGoodsAttachmentRelations_exOperationCompleted(object arg) {
            if ((this.GoodsAttachmentRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsAttachmentRelations_exCompleted(this, new GoodsAttachmentRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DistingAttrValues", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DistingAttrValues(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("DistingAttrValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void DistingAttrValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.DistingAttrValuesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void DistingAttrValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.DistingAttrValuesOperationCompleted == null)) {
                this.DistingAttrValuesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDistingAttrValuesOperationCompleted);
            }
            this.InvokeAsync("DistingAttrValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DistingAttrValuesOperationCompleted, userState);
        }
        
        private void OnDistingAttrValuesOperationCompleted(object arg) {
            if ((this.DistingAttrValuesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DistingAttrValuesCompleted(this, new DistingAttrValuesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DistingAttrValues_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DistingAttrValues_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("DistingAttrValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void DistingAttrValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.DistingAttrValues_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void DistingAttrValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.DistingAttrValues_exOperationCompleted == null)) {
                this.DistingAttrValues_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDistingAttrValues_exOperationCompleted);
            }
            this.InvokeAsync("DistingAttrValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DistingAttrValues_exOperationCompleted, userState);
        }
        
        private void OnDistingAttrValues_exOperationCompleted(object arg) {
            if ((this.DistingAttrValues_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DistingAttrValues_exCompleted(this, new DistingAttrValues_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DistingAttrValueRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DistingAttrValueRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("DistingAttrValueRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void DistingAttrValueRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.DistingAttrValueRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void DistingAttrValueRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.DistingAttrValueRelationsOperationCompleted == null)) {
                this.DistingAttrValueRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDistingAttrValueRelationsOperationCompleted);
            }
            this.InvokeAsync("DistingAttrValueRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DistingAttrValueRelationsOperationCompleted, userState);
        }
        
        private void OnDistingAttrValueRelationsOperationCompleted(object arg) {
            if ((this.DistingAttrValueRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DistingAttrValueRelationsCompleted(this, new DistingAttrValueRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#DistingAttrValueRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void DistingAttrValueRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("DistingAttrValueRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void DistingAttrValueRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.DistingAttrValueRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void DistingAttrValueRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.DistingAttrValueRelations_exOperationCompleted == null)) {
                this.DistingAttrValueRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDistingAttrValueRelations_exOperationCompleted);
            }
            this.InvokeAsync("DistingAttrValueRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.DistingAttrValueRelations_exOperationCompleted, userState);
        }
        
        private void OnDistingAttrValueRelations_exOperationCompleted(object arg) {
            if ((this.DistingAttrValueRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DistingAttrValueRelations_exCompleted(this, new DistingAttrValueRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsDistingAttrGroups", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsDistingAttrGroups(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsDistingAttrGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsDistingAttrGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsDistingAttrGroupsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsDistingAttrGroupsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsDistingAttrGroupsOperationCompleted == null)) {
                this.GoodsDistingAttrGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsDistingAttrGroupsOperationCompleted);
            }
            this.InvokeAsync("GoodsDistingAttrGroups", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsDistingAttrGroupsOperationCompleted, userState);
        }
        
        private void OnGoodsDistingAttrGroupsOperationCompleted(object arg) {
            if ((this.GoodsDistingAttrGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsDistingAttrGroupsCompleted(this, new GoodsDistingAttrGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsDistingAttrGroups_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsDistingAttrGroups_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsDistingAttrGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsDistingAttrGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsDistingAttrGroups_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsDistingAttrGroups_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsDistingAttrGroups_exOperationCompleted == null)) {
                this.GoodsDistingAttrGroups_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsDistingAttrGroups_exOperationCompleted);
            }
            this.InvokeAsync("GoodsDistingAttrGroups_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsDistingAttrGroups_exOperationCompleted, userState);
        }
        
        private void OnGoodsDistingAttrGroups_exOperationCompleted(object arg) {
            if ((this.GoodsDistingAttrGroups_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsDistingAttrGroups_exCompleted(this, new GoodsDistingAttrGroups_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsDistingAttrValues", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsDistingAttrValues(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsDistingAttrValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsDistingAttrValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsDistingAttrValuesAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsDistingAttrValuesAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsDistingAttrValuesOperationCompleted == null)) {
                this.GoodsDistingAttrValuesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsDistingAttrValuesOperationCompleted);
            }
            this.InvokeAsync("GoodsDistingAttrValues", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsDistingAttrValuesOperationCompleted, userState);
        }
        
        private void OnGoodsDistingAttrValuesOperationCompleted(object arg) {
            if ((this.GoodsDistingAttrValuesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsDistingAttrValuesCompleted(this, new GoodsDistingAttrValuesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsDistingAttrValues_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsDistingAttrValues_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsDistingAttrValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsDistingAttrValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsDistingAttrValues_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsDistingAttrValues_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsDistingAttrValues_exOperationCompleted == null)) {
                this.GoodsDistingAttrValues_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsDistingAttrValues_exOperationCompleted);
            }
            this.InvokeAsync("GoodsDistingAttrValues_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsDistingAttrValues_exOperationCompleted, userState);
        }
        
        private void OnGoodsDistingAttrValues_exOperationCompleted(object arg) {
            if ((this.GoodsDistingAttrValues_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsDistingAttrValues_exCompleted(this, new GoodsDistingAttrValues_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsGroupRelations", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsGroupRelations(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsGroupRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsGroupRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsGroupRelationsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsGroupRelationsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsGroupRelationsOperationCompleted == null)) {
                this.GoodsGroupRelationsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsGroupRelationsOperationCompleted);
            }
            this.InvokeAsync("GoodsGroupRelations", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsGroupRelationsOperationCompleted, userState);
        }
        
        private void OnGoodsGroupRelationsOperationCompleted(object arg) {
            if ((this.GoodsGroupRelationsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsGroupRelationsCompleted(this, new GoodsGroupRelationsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsGroupRelations_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsGroupRelations_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsGroupRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void GoodsGroupRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.GoodsGroupRelations_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void GoodsGroupRelations_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.GoodsGroupRelations_exOperationCompleted == null)) {
                this.GoodsGroupRelations_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGoodsGroupRelations_exOperationCompleted);
            }
            this.InvokeAsync("GoodsGroupRelations_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.GoodsGroupRelations_exOperationCompleted, userState);
        }
        
        private void OnGoodsGroupRelations_exOperationCompleted(object arg) {
            if ((this.GoodsGroupRelations_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GoodsGroupRelations_exCompleted(this, new GoodsGroupRelations_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Keywords", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Keywords(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("Keywords", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void KeywordsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.KeywordsAsync(Ticket, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void KeywordsAsync(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.KeywordsOperationCompleted == null)) {
                this.KeywordsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnKeywordsOperationCompleted);
            }
            this.InvokeAsync("Keywords", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.KeywordsOperationCompleted, userState);
        }
        
        private void OnKeywordsOperationCompleted(object arg) {
            if ((this.KeywordsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.KeywordsCompleted(this, new KeywordsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#Keywords_ex", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void Keywords_ex(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("Keywords_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
        
        public void Keywords_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut) {
            this.Keywords_exAsync(User, Password, ExtAppID, PortalVersion, XmlIn, XmlOut, null);
        }
        
        public void Keywords_exAsync(string User, string Password, string ExtAppID, string PortalVersion, string XmlIn, string XmlOut, object userState) {
            if ((this.Keywords_exOperationCompleted == null)) {
                this.Keywords_exOperationCompleted = new System.Threading.SendOrPostCallback(this.OnKeywords_exOperationCompleted);
            }
            this.InvokeAsync("Keywords_ex", new object[] {
                        User,
                        Password,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut}, this.Keywords_exOperationCompleted, userState);
        }
        
        private void OnKeywords_exOperationCompleted(object arg) {
            if ((this.Keywords_exCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Keywords_exCompleted(this, new Keywords_exCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("urn:TELVINIA.AppServer#GoodsKeywords", RequestNamespace="urn:AppServer", ResponseNamespace="urn:AppServer")]
        public void GoodsKeywords(string Ticket, string ExtAppID, string PortalVersion, string XmlIn, ref string XmlOut) {
            object[] results = this.Invoke("GoodsKeywords", new object[] {
                        Ticket,
                        ExtAppID,
                        PortalVersion,
                        XmlIn,
                        XmlOut});
            XmlOut = ((string)(results[0]));
        }
    }
}
