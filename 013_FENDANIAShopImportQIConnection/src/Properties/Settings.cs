namespace FENDANIA.Shop.Import.Properties {
    
    
    // Application settings of this assembly: the address of the QI application server the proxy
    // starts with. Config section applicationSettings/FENDANIA.Shop.Import.Properties.Settings
    // overrides the default; callers set Url from UrlWSIS anyway.
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8093/?act=soap")]
        public string QI_Shop_Import_QIConnection_AppServerService {
            get {
                return ((string)(this["QI_Shop_Import_QIConnection_AppServerService"]));
            }
        }
    }
}
