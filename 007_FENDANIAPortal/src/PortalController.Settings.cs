using System;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using TELVINIA.Utils;

namespace FENDANIA.Portal
{
    public partial class PortalController
    {
        /// <summary>
        /// Settings of the portal: database (web.config), directories of the function modules and values of the configuration.
        /// </summary>
        public static class Settings
        {
            private static string _dbSchema = null;

            #region database

            /// <summary>
            /// Connection string "SiteSqlServer" of web.config (written by the installer).
            /// </summary>
            public static string ConnectionString
            {
                get
                {
                    if (_connectionString == null)
                        _connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["SiteSqlServer"]?.ConnectionString;
                    return _connectionString;
                }
                set { _connectionString = value; }
            }

            /// <summary>
            /// Schema of the portal's tables without the dot (databaseOwner of the SqlDataProvider in web.config, else "dbo").
            /// </summary>
            public static string GetDBSchema()
            {
                if (_dbSchema == null)
                {
                    string schema = null;
                    string webConfig = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/web.config") : null;
                    if (webConfig != null && File.Exists(webConfig))
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(webConfig);
                        XmlElement provider = doc.SelectSingleNode("/configuration/dotnetnuke/data[@defaultProvider='SqlDataProvider']/providers/add[@name='SqlDataProvider']") as XmlElement;
                        if (provider != null) schema = provider.GetAttribute("databaseOwner");
                    }
                    if (string.IsNullOrEmpty(schema)) schema = "dbo";
                    _dbSchema = schema.TrimEnd('.');
                }
                return _dbSchema;
            }

            public static void SetDBSchema(string schema)
            {
                _dbSchema = string.IsNullOrEmpty(schema) ? null : schema.TrimEnd('.');
            }

            /// <summary>
            /// Schema as prefix of table names, e.g. "dbo.".
            /// </summary>
            public static string DBSchema
            {
                get { return GetDBSchema() + "."; }
            }

            /// <summary>
            /// Prefix of the portal's tables.
            /// </summary>
            public static string DefaultTablePrefix
            {
                get { return "qi_"; }
            }

            public static int DataPageSize
            {
                get { return _dataPageSize; }
            }

            #endregion

            #region values of the configuration

            private static bool boolValue(string key, bool defaultValue)
            {
                string value = Configuration.GetConfigurationValue(null, key);
                return string.IsNullOrEmpty(value) ? defaultValue : Tools.StringToBool(value);
            }

            /// <summary>
            /// Identification of the portal as application of the QI system (setting ExtAppID).
            /// </summary>
            public static string ExtAppID
            {
                get { return Configuration.GetConfigurationValue(null, "ExtAppID"); }
            }

            /// <summary>
            /// Version of the installed portal (setting PortalVersion), e.g. "1.12.3".
            /// </summary>
            public static string PortalVersion
            {
                get { return Configuration.GetConfigurationValue(null, "PortalVersion"); }
            }

            /// <summary>
            /// Major and minor number of <see cref="PortalVersion"/> as one number: "1.12.3" gives 112.
            /// </summary>
            public static decimal PortalVersionNumber
            {
                get
                {
                    string version = PortalVersion;
                    if (string.IsNullOrEmpty(version)) return 0M;
                    string[] parts = version.Split('.');
                    int major, minor = 0;
                    if (!int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out major)) return 0M;
                    if (parts.Length > 1) int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out minor);
                    return major * 100M + minor;
                }
            }

            public static bool UseShortUrls { get { return boolValue("UseShortUrls", false); } }
            public static bool SEOFriendlyUrls { get { return boolValue("SEOFriendlyUrls", false); } }
            public static bool AjaxEnabled { get { return boolValue("AjaxEnabled", true); } }
            public static bool ShopPricesInclVAT { get { return boolValue("ShopPricesInclVAT", true); } }
            public static bool ISPricesInclVAT { get { return boolValue("ISPricesInclVAT", ShopPricesInclVAT); } }
            /// <summary>
            /// Decimal places goods prices are rounded to (configuration "GoodsPriceDecimals"); int.MinValue when not set.
            /// </summary>
            public static int GoodsPriceDecimals
            {
                get { return int.TryParse(Configuration.GetConfigurationValue(null, "GoodsPriceDecimals"), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : int.MinValue; }
            }
            public static bool UseSystemCssFiles { get { return boolValue("UseSystemCssFiles", true); } }
            public static bool UseSystemBootstrap { get { return boolValue("UseSystemBootstrap", true); } }
            public static bool AttachmentsStoredOnDisk { get { return boolValue("AttachmentsStoredOnDisk", false); } }
            public static bool IsPasswordEncrypted { get { return boolValue("IsPasswordEncrypted", false); } }
            public static string OrganizationUnitType { get { return Configuration.GetConfigurationValue(null, "OrganizationUnitType"); } }

            /// <summary>
            /// Canonical address of the site (setting CanonicalUrl), requests for another host are redirected to it.
            /// </summary>
            public static string CanonicalUrl { get { return Configuration.GetConfigurationValue(null, "CanonicalUrl"); } }

            /// <summary>
            /// Version of the bootstrap the templates use (setting BootstrapVersion, default 3).
            /// </summary>
            public static Version BootstrapVersion
            {
                get
                {
                    Version version;
                    string value = Configuration.GetConfigurationValue(null, "BootstrapVersion");
                    if (string.IsNullOrEmpty(value)) return new Version(3, 0);
                    if (value.IndexOf('.') == -1) value += ".0";
                    return Version.TryParse(value, out version) ? version : new Version(3, 0);
                }
            }

            /// <summary>
            /// Version added to the urls of scripts and styles so that browsers load them again after an update.
            /// </summary>
            public static string ResourceVersion
            {
                get { return Configuration.GetConfigurationValue(null, "ResourceVersion") ?? PortalVersion ?? ""; }
            }

            public static string[] SupportedImageFormats
            {
                get { return (Configuration.GetConfigurationValue(null, "SupportedImageFormats") ?? "jpg;jpeg;png;gif;bmp;webp").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries); }
            }

            public static string[] ProgressiveImageFormats
            {
                get { return (Configuration.GetConfigurationValue(null, "ProgressiveImageFormats") ?? "jpg;jpeg").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries); }
            }

            #endregion

            #region directories

            /// <summary>
            /// Virtual root of the application, ending with "/".
            /// </summary>
            public static string ApplicationPath
            {
                get { return _applicationPath ?? (_applicationPath = TELVINIA.Web.Utils.GetApplicationRoot()); }
            }

            public static string QIPortalDirectory { get { return GetModuleDirectory(FunctionModule.QIPortal); } }
            public static string QIPublishDirectory { get { return GetModuleDirectory(FunctionModule.QIPublish); } }
            public static string ICCMDirectory { get { return "~/Modules/QIIC/"; } }

            /// <summary>
            /// Directory of a function module: ~/Modules/QIPortal/, ~/Modules/QIShop/, ... ("~/" for None).
            /// </summary>
            public static string GetModuleDirectory(FunctionModule functionModule)
            {
                switch (functionModule)
                {
                    case FunctionModule.None: return "~/";
                    case FunctionModule.QIShop: return "~/Modules/QIShop/";
                    case FunctionModule.QIHelpDesk: return "~/Modules/QIHelpDesk/";
                    case FunctionModule.QIPublish: return "~/Modules/QIPublish/";
                    case FunctionModule.QIWebForms: return "~/Modules/QIWebForms/";
                    default: return "~/Modules/QIPortal/";
                }
            }

            public static string GetModuleDirectory(int? functionModuleID)
            {
                return GetModuleDirectory(functionModuleID.HasValue ? (FunctionModule)functionModuleID.Value : FunctionModule.QIPortal);
            }

            /// <summary>
            /// Directory of the module of the function.
            /// </summary>
            public static string GetModuleDirectory(IQIFunction function)
            {
                return GetModuleDirectory(function == null ? FunctionModule.QIPortal : function.FunctionModule);
            }

            public static string GetModuleDirectory(string functionName)
            {
                return GetModuleDirectory(Functions.GetFunction(functionName));
            }

            /// <summary>
            /// Directory of the module of the current function.
            /// </summary>
            public static string GetModuleDirectory()
            {
                return GetModuleDirectory(Functions.GetCurrentFunctionModule());
            }

            public static string ControlsDirectory { get { return GetControlsDirectory(FunctionModule.QIPortal); } }

            public static string GetControlsDirectory() { return GetControlsDirectory(Functions.GetCurrentFunctionModule()); }
            public static string GetControlsDirectory(FunctionModule functionModule) { return GetModuleDirectory(functionModule) + "Controls/"; }
            public static string GetControlsDirectory(IQIFunction function) { return GetModuleDirectory(function) + "Controls/"; }
            public static string GetControlsDirectory(int? functionModuleID) { return GetModuleDirectory(functionModuleID) + "Controls/"; }

            public static string GetTemplatesDirectory(FunctionModule functionModule) { return GetModuleDirectory(functionModule) + TemplateHelper.TemplateFolder; }
            public static string GetTemplatesDirectory(IQIFunction function) { return GetModuleDirectory(function) + TemplateHelper.TemplateFolder; }
            public static string GetTemplatesDirectory(int? functionModuleID) { return GetModuleDirectory(functionModuleID) + TemplateHelper.TemplateFolder; }
            public static string GetTemplatesDirectory() { return GetModuleDirectory() + TemplateHelper.TemplateFolder; }

            public static string GetScriptsDirectory(FunctionModule functionModule) { return GetModuleDirectory(functionModule) + "scripts/"; }
            public static string GetScriptsDirectory(IQIFunction function) { return GetModuleDirectory(function) + "scripts/"; }
            public static string GetStylesDirectory(FunctionModule functionModule) { return GetModuleDirectory(functionModule) + "css/"; }
            public static string GetImagesDirectory(FunctionModule functionModule) { return GetModuleDirectory(functionModule) + "images/"; }
            public static string GetImagesDirectory(int? functionModuleID) { return GetModuleDirectory(functionModuleID) + "images/"; }

            /// <summary>
            /// Directory of the current skin (of WebPage.GetSkinPath).
            /// </summary>
            public static string GetSkinDirectory()
            {
                return VirtualPathUtility.GetDirectory(WebPage.GetSkinPath());
            }

            /// <summary>
            /// Page the portal starts with (setting DefaultNode, default the application root).
            /// </summary>
            public static string GetDefaultNode()
            {
                return Configuration.GetConfigurationValue(null, "DefaultNode") ?? ApplicationPath;
            }

            /// <summary>
            /// Directory of the files users upload for a module (setting FileUploadPath{module}, default ~/Upload/{module}/).
            /// </summary>
            public static string GetUploadDirectory(FunctionModule functionModule)
            {
                string dir = Configuration.GetConfigurationValue(null, "FileUploadPath" + moduleName(functionModule));
                return VirtualPathUtility.AppendTrailingSlash(string.IsNullOrEmpty(dir) ? "~/Upload/" + moduleName(functionModule) + "/" : dir);
            }

            public static string GetTempUploadDirectory(FunctionModule functionModule) { return GetUploadDirectory(functionModule) + "temp/"; }
            public static string GetOldUploadDirectory(FunctionModule functionModule) { return GetModuleDirectory(functionModule) + "Upload/"; }

            public static string GetPhysicalUploadDirectory(FunctionModule functionModule) { return mapDirectory(GetUploadDirectory(functionModule)); }
            public static string GetPhysicalOldUploadDirectory(FunctionModule functionModule) { return mapDirectory(GetOldUploadDirectory(functionModule)); }
            public static string GetPhysicalUploadDirectory() { return GetPhysicalUploadDirectory(FunctionModule.QIPortal); }
            public static string GetPhysicalTempUploadDirectory(FunctionModule functionModule) { return mapDirectory(GetTempUploadDirectory(functionModule)); }

            /// <summary>
            /// Directory of the full-text indexes of a module (App_Data/FullText/{module}/).
            /// </summary>
            public static string GetFullTextPhysicalDirectory(FunctionModule functionModule) { return mapDirectory("~/App_Data/FullText/" + moduleName(functionModule) + "/"); }

            /// <summary>
            /// Directory of the attachments kept on disk (setting AttachmentOnDiskPath, default ~/App_Data/Attachments/).
            /// </summary>
            public static string GetAttachmentOnDiskDirectory()
            {
                return VirtualPathUtility.AppendTrailingSlash(Configuration.GetConfigurationValue(null, "AttachmentOnDiskPath") ?? "~/App_Data/Attachments/");
            }

            public static string GetAttachmentOnDiskPhysicalDirectory() { return mapDirectory(GetAttachmentOnDiskDirectory()); }

            /// <summary>
            /// Directory of the attachments of a module kept on disk.
            /// </summary>
            public static string GetAttachmentOnDiskDirectory(FunctionModule functionModule) { return GetAttachmentOnDiskDirectory() + moduleName(functionModule) + "/"; }

            /// <summary>
            /// Name of a function module for paths and setting names (the enum's values have several names).
            /// </summary>
            private static string moduleName(FunctionModule functionModule)
            {
                switch (functionModule)
                {
                    case FunctionModule.QIShop: return "QIShop";
                    case FunctionModule.QIHelpDesk: return "QIHelpDesk";
                    case FunctionModule.QIPublish: return "QIPublish";
                    case FunctionModule.QIWebForms: return "QIWebForms";
                    case FunctionModule.None: return "None";
                    default: return "QIPortal";
                }
            }

            private static string mapDirectory(string virtualDirectory)
            {
                // Mono maps a path only within a request: a background thread (the attachment download) maps it from the
                // application's root.
                string relative = virtualDirectory.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar);
                if (HostingEnvironment.IsHosted) return HostingEnvironment.MapPath(virtualDirectory) ?? Path.Combine(HttpRuntime.AppDomainAppPath, relative);
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relative);
            }

            #endregion
        }
    }
}
