/*
 * Exposes SOAP operations that an external system calls to configure and feed the portal.
 * PortalInit calls back into that system through a proxy type loaded by reflection and receives a
 * Configuration XML. It turns that XML into SQL upserts and deletes on qi_Configuration, rewrites
 * the attribute, filter, redefinition and module tables, saves function entities, and regenerates
 * SiteUrls.config and robots.txt. It can also install a downloaded package whose name arrives in
 * ExtAppTypeID, coordinating with another request through PortalController.DPortalPending.
 * SyncRequest queues work into qi_SyncQueue, Execute dispatches to a configured command class,
 * SetAllowedFuncs stores a licence string, and ConnectionTrace builds a round-trip diagnostic
 * document. Failures in most operations are logged and rethrown as SoapException through
 * createSoapException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.UI;
using System.Xml;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Security;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Xml;
using TELVINIA.Web;
using FENDANIA.HelpDesk;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Security;
using FENDANIA.Publish;
using FENDANIA.Shop;
using FENDANIA.Shop.WS;
using Install = FENDANIA.Portal.Installer.Install;
using Utils = TELVINIA.Web.Utils;

namespace FENDANIA.Portal.WS
{
    /// <summary>
    /// The namespace given here is reused as the fault actor in createSoapException and as the
    /// attribute namespace that updateSiteUrls uses to mark generated rewrite rules. ScriptService
    /// also makes the web methods callable from client script, not only over SOAP.
    /// </summary>
    [WebService(Namespace = "urn:com-dralerel-portal")]
    [WebServiceBinding(ConformsTo = WsiProfiles.BasicProfile1_1)]
    [System.Web.Script.Services.ScriptService]
    public class PortalService : WebService
    {
        public PortalService()
        {
        }

        /// <summary>
        /// Returns the portal version on success. Every step runs inside one try block, so any
        /// failure is logged under "eShop" and surfaces to the caller as a SoapException. Some
        /// helpers write to the database immediately while others only append to a shared
        /// StringBuilder that is executed near the end, so a failure partway through can leave the
        /// first group of tables already changed.
        /// </summary>
        [WebMethod]
        public string PortalInit(string Password, string ExtAppID, string ExtAppTypeID, string UrlWSIS,
            string LoginIS, string PasswordIS, ref XmlDocument XmlOut)
        {
            string result;
            // Created outside the try block because the remote reply loaded into it is passed to
            // the PortalInitialized event after the try has completed.
            XmlDocument dummy = new XmlDocument();
            try
            {
                // XmlOut is cleared and never filled again, so callers always get null back
                // through this ref parameter.
                XmlOut = null;
                //inicializace systemu
                PortalController.Initialization.Initialize();
                // Rejects the call before any work is done if the portal already has a different
                // ExtAppID stored.
                checkExtAppID(ExtAppID);
                // The update guard is skipped when ExtAppTypeID is given, so a package install can
                // proceed while the portal is flagged as updating.
                if (PortalController.IsUpdating && string.IsNullOrEmpty(ExtAppTypeID))
                    throw new Exception("QIPortal is currently being updated.");

                //nacteni konfigurace importu dat
                result = PortalController.Settings.PortalVersion;
                // Selects the Import child of the data-import configuration whose Name attribute
                // is "Configuration"; its Method and ProxyClass attributes drive the remote call
                // below.
                string typeName = "Configuration";
                XmlNode importConf = PortalController.Configuration.GetConfigurationManager()
                    .GetConfiguration("QI.Shop.DataImport") as XmlNode;
                if (importConf == null)
                    throw new Exception("Cannot find configuration for Data Import.");
                XmlElement importTypeConf = XPathCache.SelectSingleNode(importConf,
                    string.Format("./Import[@Name='{0}']", typeName)) as XmlElement;
                if (importTypeConf == null)
                    throw new Exception(string.Format("Cannot find configuration for Data Import of '{0}'.",
                        typeName));

                //urceni url pro volani WS metody
                string url = UrlWSIS;
                // A UrlWSIS passed by the caller takes precedence. Only when it is null or empty
                // does the Url attribute on the data-import root apply.
                if (string.IsNullOrEmpty(url))
                    url = (importConf as XmlElement).GetAttribute("Url");
                if (!string.IsNullOrEmpty(url))
                {
                    if (url.EndsWith("act=wsdl", StringComparison.InvariantCultureIgnoreCase))
                        url = url.Replace("act=wsdl", "act=soap");
                }

                //vytvoreni Proxy objektu
                string method = importTypeConf.GetAttribute("Method");
                string proxyClass = importTypeConf.GetAttribute("ProxyClass");
                // Falls back to the global QI.Proxy configuration value when the Import element
                // names no proxy class.
                if (string.IsNullOrEmpty(proxyClass))
                    proxyClass = PortalController.Configuration.GetConfigurationValue(null, "QI.Proxy");
                Type proxyType = CommonTypeResolver.GetType(proxyClass);
                // The proxy needs a public parameterless constructor, a writable Url property and
                // a public method named after the Method attribute plus "_ex".
                object proxyObj = Activator.CreateInstance(proxyType);
                PropertyInfo urlProp = proxyType.GetProperty("Url");
                urlProp.SetValue(proxyObj, url, null);
                MethodInfo subMethod = proxyType.GetMethod(method + "_ex");

                //aktualizace qi_Configuration v QIPortalu + dalsi inicializace
                string query = string.Format(PortalController.DataImport.Query, ExtAppID, "", "", "", "", "", "", "2", "", "");
                string outStr = "";
                var aes = new AesQI();
                object[] sParams;
                try
                {
                    // The parameter order is login, plain password, ExtAppID, version, query,
                    // output. Slot 5 starts empty and is filled by the remote call through a ref
                    // or out parameter.
                    sParams = new object[] { LoginIS, aes.Decrypt(PasswordIS), ExtAppID, result, query, outStr };
                }
                catch (Exception)
                {
                    // When AesQI cannot decrypt PasswordIS, the same value is decoded with RC6_QI
                    // instead. If that also throws, the outer catch reports the error.
                    var rc6 = new RC6_QI(RC6_QI.RC6Key, true);
                    sParams = new object[] { LoginIS, rc6.DecodeQIText(PasswordIS), ExtAppID, result, query, outStr };
                }

                try
                {
                    QIWS.CallQIWS(subMethod, proxyObj, sParams);
                }
                catch (TargetInvocationException tex)
                {
                    // Rethrows the exception raised inside the proxy method, so the outer handler
                    // sees the remote error rather than the reflection wrapper.
                    throw tex.InnerException;
                }

                // Reflection writes ref and out arguments back into the same array, which is why
                // the reply is read from sParams rather than from outStr.
                outStr = sParams[5] as string;

                // An empty or malformed reply makes LoadXml throw, which ends in the outer catch.
                // The reply must contain a Configuration element under its root, because getAttr
                // dereferences configElem without a null check.
                dummy.LoadXml(outStr);
                XmlElement configElem = dummy.DocumentElement["Configuration"];
                // These three are read into locals first because each gets a "0" default below.
                string PricesStated = getAttr(configElem, "PricesStated");
                string ISPricesStated = getAttr(configElem, "ISPricesStated");
                string LogDetailLevel = getAttr(configElem, "LogDetailLevel");

                // Collects the qi_Configuration statements; nothing in it runs until execQuery
                // near the end of the method.
                StringBuilder sb = new StringBuilder();

                // The URL actually used is stored, after the wsdl-to-soap rewrite, not necessarily
                // the one the caller passed.
                createSqlStatement(sb, "UrlWSIS", url);
                createSqlStatement(sb, "ExtAppID", ExtAppID);
                createSqlStatement(sb, "AdminEmail", getAttr(configElem, "Email"));
                createSqlStatement(sb, "SMTPServer", getAttr(configElem, "SMTPServer"));
                createSqlStatement(sb, "LoginIS", LoginIS);
                // Stores PasswordIS as the caller sent it, still in encoded form, not the
                // decrypted value used for the call.
                createSqlStatement(sb, "PasswordIS", PasswordIS);
                // The "0" default applies only when the attribute is present but empty. A missing
                // attribute gives null from getAttr, null != "" is true, so null reaches
                // createSqlStatement and the row is deleted.
                createSqlStatement(sb, "LogDetailLevel", LogDetailLevel != "" ? LogDetailLevel : "0");
                createSqlStatement(sb, "ISMainLangCP", getAttr(configElem, "ISMainLangCP"));
                createSqlStatement(sb, "MainLangID", getAttr(configElem, "MainLangID"));
                createSqlStatement(sb, "RegistrationTypeOrganization",
                    getAttr(configElem, "RegistrationTypeOrganization"));
                createSqlStatement(sb, "RegistrationTypePerson", getAttr(configElem, "RegistrationTypePerson"));
                createSqlStatement(sb, "DefaultUserType", getAttr(configElem, "DefaultUserType"));
                createSqlStatement(sb, "GATrackID", getAttr(configElem, "GATrackID"));
                createSqlStatement(sb, "GAEcommerceID", getAttr(configElem, "GAEcommerceID"));
                // The stored key is spelled GtmID while the reply attribute is GTMID; keys and
                // attribute names do not always match.
                createSqlStatement(sb, "GtmID", getAttr(configElem, "GTMID"));
                createSqlStatement(sb, "HeurekaCustVerifiedKey", getAttr(configElem, "HeurekaCustVerifiedKey"));
                createSqlStatement(sb, "HeurekaEcommerceKey", getAttr(configElem, "HeurekaEcommerceKey"));
                createSqlStatement(sb, "HeurekaCountry", getAttr(configElem, "HeurekaCountry"));
                createSqlStatement(sb, "ZboziEcommerceID", getAttr(configElem, "ZboziEcommerceID"));
                createSqlStatement(sb, "ZboziSecretKey", getAttr(configElem, "ZboziSecretKey"));
                createSqlStatement(sb, "AllowPublishPosts", getAttr(configElem, "AllowPublishPosts"));
                createSqlStatement(sb, "MaxDecimals", getAttr(configElem, "MaxDecimals"));

                // Shop settings get an "eShop_" prefix on the stored key while the reply attribute
                // carries no prefix.
                createSqlStatement(sb, "eShop_Currency", getAttr(configElem, "Currency"));
                createSqlStatement(sb, "eShop_CurrencyRecord", getAttr(configElem, "CurrencyRecord"));
                createSqlStatement(sb, "eShop_PricesStated", PricesStated != "" ? PricesStated : "0");
                createSqlStatement(sb, "eShop_ISPricesStated", ISPricesStated != "" ? ISPricesStated : "0");
                createSqlStatement(sb, "eShop_SupplementaryListCount", getAttr(configElem, "SupplementaryListCount"));
                createSqlStatement(sb, "eShop_SupplementaryListGroupFilter",
                    getAttr(configElem, "SupplementaryListGroupFilter"));
                createSqlStatement(sb, "eShop_RegUserOrderDiscountPct",
                    getAttr(configElem, "RegUserOrderDiscountPct"));
                createSqlStatement(sb, "eShop_AnonymousOrderDiscountPct",
                    getAttr(configElem, "AnonymousOrderDiscountPct"));
                createSqlStatement(sb, "eShop_AllowedXmlFeed", getAttr(configElem, "AllowedXMLFeed"));
                createSqlStatement(sb, "eShop_UseFullPathURL", getAttr(configElem, "UseFullPathURL"));
                createSqlStatement(sb, "eShop_UseShortNameURL", getAttr(configElem, "UseShortNameURL"));
                createSqlStatement(sb, "eShop_InheritGroupKeywords", getAttr(configElem, "InheritGroupKeywords"));
                createSqlStatement(sb, "eShop_MaxPageKeywords", getAttr(configElem, "MaxPageKeywords"));
                createSqlStatement(sb, "eShop_PaymentAutoRedirect", getAttr(configElem, "PaymentAutoRedirect"));
                createSqlStatement(sb, "eShop_PaymentNumberPrefix", getAttr(configElem, "PaymentNumberPrefix"));
                // Another case where the stored key and the attribute name differ:
                // eShop_UsePreferredPaymentShipmentMethod comes from UsePreferredMethods.
                createSqlStatement(sb, "eShop_UsePreferredPaymentShipmentMethod",
                    getAttr(configElem, "UsePreferredMethods"));
                createSqlStatement(sb, "eShop_PriceRoundingPrecisionExclVAT",
                    getAttr(configElem, "PriceRoundingPrecisionExclVAT"));
                createSqlStatement(sb, "eShop_PriceRoundingPrecisionInclVAT",
                    getAttr(configElem, "PriceRoundingPrecisionInclVAT"));
                createSqlStatement(sb, "eShop_PricesStatedByOrganization",
                    getAttr(configElem, "PricesStatedByOrganization"));
                createSqlStatement(sb, "eShop_AllowIntegerMUs", getAttr(configElem, "AllowIntegerMUs"));
                createSqlStatement(sb, "eShop_VATRoundingPrecision", getAttr(configElem, "VATRoundingPrecision"));
                createSqlStatement(sb, "eShop_VATRoundingMethod", getAttr(configElem, "VATRoundingMethod"));
                createSqlStatement(sb, "eShop_FinalPriceRounding", getAttr(configElem, "FinalPriceRounding"));
                createSqlStatement(sb, "eShop_ISLegislative", getAttr(configElem, "ISLegislative"));
                createSqlStatement(sb, "eShop_GoodsAddedToBasketAction",
                    getAttr(configElem, "GoodsAddedToBasketAction"));

                // The old value is read before the new statement runs, so the comparison sees the
                // setting from the previous initialization.
                string oldAttrStorage = PortalController.Configuration.GetConfigurationValue("AttachmentsStorage");
                // Only the value "1" enables disk storage; anything else, including an absent
                // attribute, gives null, and createSqlStatement then deletes the setting.
                string newAttrStorage = "1".Equals(configElem.GetAttribute("AttachmentsStorage")) ? "disk" : null;
                createSqlStatement(sb, "AttachmentsStorage", newAttrStorage);
                // Files are purged only on a switch away from disk storage. For example, old
                // "disk" and new attribute "0" clear the folder, while old null and new null do
                // nothing.
                if (!string.Equals(oldAttrStorage, newAttrStorage) && newAttrStorage == null)
                {
                    removeGoodsAttachmentsOnDisk();
                }

                // Help desk settings use a "HelpDesk_" key prefix with unprefixed reply
                // attributes.
                createSqlStatement(sb, "HelpDesk_TicketStatusNew", getAttr(configElem, "TicketStatusNew"));
                createSqlStatement(sb, "HelpDesk_TicketStatusEdit", getAttr(configElem, "TicketStatusEdit"));
                createSqlStatement(sb, "HelpDesk_TicketStatusNewDesc", getAttr(configElem, "TicketStatusNewDesc"));
                createSqlStatement(sb, "HelpDesk_MaxAttachmentSize", getAttr(configElem, "MaxAttachmentSize"));
                createSqlStatement(sb, "HelpDesk_AllowEditTicketStatus", getAttr(configElem, "AllowEditTicketStatus"));
                createSqlStatement(sb, "HelpDesk_AllowNewTicketDescStatus",
                    getAttr(configElem, "AllowNewTicketDescStatus"));
                createSqlStatement(sb, "HelpDesk_NoDataAttachments", getAttr(configElem, "NoDataAttachments"));
                createSqlStatement(sb, "HelpDesk_DefaultTicketType", getAttr(configElem, "DefaultTicketType"));
                createSqlStatement(sb, "HelpDesk_TicketListRecCount", getAttr(configElem, "TicketListRecCount"));
                createSqlStatement(sb, "HelpDesk_SupplementaryTicketListCount",
                    getAttr(configElem, "SupplementaryTicketListCount"));
                createSqlStatement(sb, "HelpDesk_TicketDetailUrlAccess", getAttr(configElem, "TicketDetailUrlAccess"));

                // When attachments are not kept as data, the reply must name a folder the server
                // can reach, and it is checked before anything is saved under
                // HelpDesk_AttachmentsPath.
                bool noDataAttachments = Tools.StringToBool(getAttr(configElem, "NoDataAttachments"));
                if (noDataAttachments)
                {
                    //overu i pristupnost attachment diru
                    bool ok = false;
                    string attPath = getAttr(configElem, "AttachmentsPath");
                    string testPath = null;
                    try
                    {
                        if (!string.IsNullOrEmpty(attPath))
                        {
                            // The first character picks the resolution rule. "~", "/" and "." are
                            // treated as application-virtual paths, while anything else is parsed
                            // as a URI. For example, "files/att" is relative and maps to
                            // "~/files/att".
                            switch (attPath[0])
                            {
                                case '~':
                                case '/':
                                case '.':
                                    testPath = HostingEnvironment.MapPath(attPath);
                                    ok = true;
                                    break;
                                default:
                                    Uri uriPath = null;
                                    if (Uri.TryCreate(attPath, UriKind.RelativeOrAbsolute, out uriPath))
                                    {
                                        if (uriPath.IsUnc)
                                        {
                                            // A UNC URI uses its LocalPath so the share path can
                                            // be tested with Directory.Exists.
                                            testPath = uriPath.LocalPath;
                                        }
                                        else if (uriPath.IsAbsoluteUri)
                                        {
                                            testPath = uriPath.AbsolutePath;
                                        }
                                        else
                                        {
                                            testPath = HostingEnvironment.MapPath("~/" + attPath);
                                        }

                                        ok = true;
                                    }

                                    break;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        //nothing
                    }

                    if (ok)
                    {
                        // A path that parsed but does not exist as a directory also counts as a
                        // failure.
                        ok = !string.IsNullOrEmpty(testPath) && Directory.Exists(testPath);
                    }

                    if (!ok)
                        throw new Exception(string.Format("Attachments path not found. (\"{0}\")", testPath));

                    // Stores the path with an ending separator so that file names can be appended
                    // directly.
                    createSqlStatement(sb, "HelpDesk_AttachmentsPath", Tools.EnsureEndingSeparator(testPath));
                }

                // Publishing settings use the "Publish_" prefix; the URL flags come from
                // attributes with "Post" in their names.
                createSqlStatement(sb, "Publish_PostListRecCount", getAttr(configElem, "PostListRecCount"));
                createSqlStatement(sb, "Publish_AnnotationCropMethod", getAttr(configElem, "AnnotationCropMethod"));
                createSqlStatement(sb, "Publish_AnnotationMaxChars", getAttr(configElem, "AnnotationMaxChars"));
                createSqlStatement(sb, "Publish_SupplementaryPostListCount",
                    getAttr(configElem, "SupplementaryPostListCount"));
                createSqlStatement(sb, "Publish_UseFullPathURL", getAttr(configElem, "UsePostFullPathURL"));
                createSqlStatement(sb, "Publish_UseShortNameURL", getAttr(configElem, "UsePostShortNameURL"));

                createSqlStatement(sb, "SearchMode", getAttr(configElem, "SearchMode"));
                createSqlStatement(sb, "AllowChangeSearchMode", getAttr(configElem, "AllowChangeSearchMode"));

                XmlElement commSettingsElem = (XmlElement)configElem["CommSettings"];
                // Stores the CommSettings element as raw XML, or deletes the setting when the
                // element is absent.
                setCommSettings(commSettingsElem, sb);

                XmlElement listViewSettingsElem = (XmlElement)configElem["ListViewSettings"];
                // The whole ListViewSettings element is stored as its OuterXml string; if it is
                // absent, the setting is deleted.
                createSqlStatement(sb, "eShop_ListViewSettings",
                    listViewSettingsElem != null ? listViewSettingsElem.OuterXml : null);

                XmlElement eventOperationsElem = (XmlElement)configElem["FunctionEventOperations"];
                // From here to setRedefinitionAttributes each helper executes its own SQL right
                // away instead of adding to sb. These tables are therefore rewritten even if later
                // layout or function checks throw.
                setEventOperations(eventOperationsElem);

                XmlElement fullTextAttrElem = (XmlElement)configElem["FullTextAttributes"];
                setFullTextAttributes(fullTextAttrElem);

                XmlElement sortingAttrElem = (XmlElement)configElem["SortingAttributes"];
                setSortingAttributes(sortingAttrElem);

                XmlElement filteringAttrElem = (XmlElement)configElem["FilteringAttributes"];
                setFilteringAttributes(filteringAttrElem);

                XmlElement redefAttrElem = (XmlElement)configElem["RedefinitionAtrtibutes"];
                // The element name is looked up exactly as written here, so the reply must use the
                // same spelling.
                setRedefinitionAttributes(redefAttrElem);

                XmlElement userValsElem = (XmlElement)configElem["UserValues"];
                // User values join the shared sb, so their deletes and upserts run with the rest
                // of the configuration at the end.
                setUserValues(userValsElem, sb);

                //stahnuti DPortalu (pokud je k tomu podnet)
                Install DPortalInstall = null;
                // A non-empty ExtAppTypeID asks for a package install. Another request is expected
                // to download the package and publish its name in PortalController.DPortalPending.
                if (!string.IsNullOrEmpty(ExtAppTypeID))
                {
                    //savnout cekam, nez se dp stahne
                    int ct = 0;
                    // "***" in DPortalPending means a download is still running. The loop polls
                    // every 100 ms and gives up after 600 polls, that is 60 seconds.
                    while ("***".Equals(PortalController.DPortalPending))
                    {
                        System.Threading.Thread.Sleep(100);
                        if ((++ct) > 600)
                            throw new Exception(string.Format("DPortal {0} not downloaded in 60 seconds.",
                                ExtAppTypeID));
                    }

                    // A null or empty value after waiting means the download finished without a
                    // package, so initialization stops.
                    if (string.IsNullOrEmpty(PortalController.DPortalPending))
                        throw new Exception(string.Format("Error downloading DPortal {0}.", ExtAppTypeID));

                    //skutecne chci instalovat tento DPortal?
                    if (!ExtAppTypeID.Equals(PortalController.DPortalPending))
                        throw new Exception(string.Format(
                            "Downloaded DPortal ({0}) doesn't match DPortal requested for installation ({1}).",
                            PortalController.DPortalPending, ExtAppTypeID));

                    DPortalInstall = new Install();
                    // The package is read from ~/Install/QIPortal/ under the name in ExtAppTypeID.
                    // setLayout and checkFunctions look inside this zip before it is installed.
                    DPortalInstall.ZipFileName = HttpCallContext.Current.Server.MapPath("~/Install/QIPortal/" + ExtAppTypeID);
                }

                //ulozeni strukturalni casti konfigurace
                List<IQIFunction> funcs = null;
                // Functions are parsed before the layout so that setLayout can check each module
                // definition against them. They are saved later by setFunctions.
                XmlElement functionsElem = (XmlElement)configElem["Functions"];
                if (functionsElem != null)
                {
                    funcs = getFunctions(functionsElem);
                }

                // Setting PortalInit.IgnoreLayout to true leaves modules, skin and layout settings
                // untouched.
                if (!Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null,
                        "PortalInit.IgnoreLayout", "false")))
                {
                    XmlElement layoutElem = (XmlElement)configElem["Layout"];
                    if (layoutElem != null)
                    {
                        // DefaultFunctionModuleID goes to the shared sb, while setLayout writes
                        // its own module tables directly.
                        createSqlStatement(sb, "DefaultFunctionModuleID",
                            layoutElem.GetAttribute("DefaultFunctionModuleID"));
                        setLayout(layoutElem, funcs, DPortalInstall);
                    }
                    else
                        deleteAllModuleDefinitions();
                }

                if (DPortalInstall != null)
                {
                    // Installation runs only after setLayout has checked the skin, templates and
                    // controls against the zip. The previous files are backed up under
                    // ~/Install/QIPortal/Backup/ as "bkp_" plus the package file name.
                    DPortalInstall.DoInstall(DPortalInstall.ZipFileName, HttpCallContext.Current.Server.MapPath("~"),
                        HttpCallContext.Current.Server.MapPath("~/Install/QIPortal/Backup/bkp_" +
                                                               Path.GetFileName(DPortalInstall.ZipFileName)));
                }

                // A reply with no Functions element, or with an empty one, removes all stored
                // functions.
                if ((funcs != null) && (funcs.Count > 0))
                {
                    setFunctions(funcs);
                }
                else
                {
                    removeAllFunctions();
                }

                // Both calls also run when funcs is null; in that case updateSiteUrls only removes
                // generated rules and updateRobotsTxt keeps the lines that do not come from
                // functions.
                updateSiteUrls(funcs);
                // updateRobotsTxt resolves names through PortalController.Functions, so it must
                // run before the Clear call below.
                updateRobotsTxt(funcs);

                //cista
                PortalController.Functions.Clear();

                // Runs every statement gathered in sb as one command, after all validation and
                // entity writes have succeeded.
                execQuery(sb);

                // Reloads configuration so that the rows just written take effect for later
                // requests.
                PortalController.Initialization.InitializeConfigManager();
            }
            catch (Exception ex)
            {
                //logovani chyby
                PortalController.Logging.LogException(ex, "eShop");

                // Reflection can nest TargetInvocationException several levels deep; the loop
                // reaches the innermost cause so its message goes into the fault.
                while (ex is TargetInvocationException)
                    ex = ex.InnerException;

                // A SoapException is passed on unchanged; any other exception is wrapped so the
                // caller gets a server fault whose detail holds the message.
                if (ex is SoapException)
                    throw;

                throw createSoapException(ex);
            }
            finally
            {
                // Clears the pending marker after every package request, whether it succeeded or
                // failed, so the next install does not see a stale name.
                if (!string.IsNullOrEmpty(ExtAppTypeID))
                    PortalController.DPortalPending = null;
            }

            //odeslani eventu PortalInitialized
            PortalController.Events.Invoke<IPortalInitializedEvent>(new PortalInitializedEvent(this, dummy));

            return result;
        }

        /// <summary>
        /// Returns null for an absent attribute rather than an empty string, which lets
        /// createSqlStatement turn absence into a DELETE.
        /// </summary>
        string getAttr(XmlElement elem, string name)
        {
            return elem.HasAttribute(name) ? elem.GetAttribute(name) : null;
        }

        /// <summary>
        /// Deletes the files directly in the on-disk attachment folder; subfolders are not touched.
        /// </summary>
        void removeGoodsAttachmentsOnDisk()
        {
            int ct = 0;
            while (true)
            {
                try
                {
                    // Each pass restarts the listing, so files already deleted are not revisited.
                    ct++;
                    var dirInfo =
                        new DirectoryInfo(
                            PortalController.Settings.GetAttachmentOnDiskPhysicalDirectory());
                    if (dirInfo.Exists)
                    {
                        foreach (var item in dirInfo.GetFiles())
                        {
                            item.Delete();
                        }
                    }
                }
                catch (IOException)
                {
                    // An IOException is retried up to three passes with 100 ms between them. After
                    // the third failure the method returns without reporting the error.
                    if (ct == 3)
                        return;
                    System.Threading.Thread.Sleep(100);
                    continue;
                }
                catch
                {
                }

                break;
            }
        }

        /// <summary>
        /// A portal with no stored ExtAppID accepts any caller's value, which lets the first
        /// initialization set it.
        /// </summary>
        void checkExtAppID(string extAppID)
        {
            string portalExtAppId = PortalController.Settings.ExtAppID;
            if (!string.IsNullOrEmpty(portalExtAppId) && !portalExtAppId.Equals(extAppID))
            {
                // The mismatch details go only to the log; the exception sent back carries a
                // generic message without either ID.
                PortalController.Logging.LogItem(LogItemTypes.Error, "QIPortalWS", null,
                    String.Format("ExtAppID ({0}) does not match portal's ExtAppID ({1}).", extAppID,
                        portalExtAppId), null);
                throw new Exception("ExtAppID does not match portal's ExtAppID.");
            }
        }

        /// <summary>
        /// Appends one statement per setting, using a null value as the signal to remove the row.
        /// </summary>
        void createSqlStatement(StringBuilder sb, string configName, string configValue)
        {
            if (configValue == null)
            {
                // For example, name "GATrackID" with a null value becomes a DELETE of that row
                // from qi_Configuration in the configured schema.
                sb.AppendFormat("DELETE FROM {0} WHERE [Name] = {1}\n",
                    SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"),
                    SqlHelper.MakeSQLValue(configName));
            }
            else
            {
                // Emits an update-then-insert pair: if UPDATE touches no row, @@ROWCOUNT is 0 and
                // the INSERT adds one. Name and value are formatted as SQL literals by
                // SqlHelper.MakeSQLValue.
                sb.AppendFormat(
                    "UPDATE {0} SET [Value] = {2} WHERE [Name] = {1}\nIF (@@ROWCOUNT = 0) \n\tINSERT INTO {0} ([Name], [Value]) VALUES({1}, {2})\n",
                    SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"),
                    SqlHelper.MakeSQLValue(configName), SqlHelper.MakeSQLValue(configValue));
            }
        }

        /// <summary>
        /// Stores the CommSettings element's OuterXml under "CommSettings", or deletes that row
        /// when the element is absent.
        /// </summary>
        void setCommSettings(XmlElement settingsElem, StringBuilder sb)
        {
            if (settingsElem == null)
            {
                createSqlStatement(sb, "CommSettings", null);
            }
            else
                createSqlStatement(sb, "CommSettings", settingsElem.OuterXml);
        }

        /// <summary>
        /// Replaces every row of qi_FuncEventOperations. The TRUNCATE runs even when the element is
        /// absent, which leaves the table empty.
        /// </summary>
        void setEventOperations(XmlElement eventOperationsElem)
        {
            StringBuilder sb = new StringBuilder("TRUNCATE TABLE qi_FuncEventOperations\n");
            if (eventOperationsElem != null)
            {
                foreach (XmlNode node in eventOperationsElem)
                {
                    XmlElement elem = node as XmlElement;
                    // Only child elements named Operation are used; other nodes are skipped.
                    if (elem == null || !"Operation".Equals(elem.Name))
                        continue;
                    string funcID = elem.GetAttribute("FunctionID");
                    string evntID = elem.GetAttribute("EventID");
                    // OperationType and AddressType must be integers; a missing or non-numeric
                    // value throws before anything in this builder runs.
                    int operType = int.Parse(elem.GetAttribute("OperationType"));
                    int addrType = int.Parse(elem.GetAttribute("AddressType"));
                    string addr = elem.GetAttribute("Address");
                    string txtID = elem.GetAttribute("TextID");
                    sb.AppendFormat(
                        "INSERT INTO {0}(FunctionID, EventID, OperationType, AddressType, Address, TextID) VALUES ({1}, {2}, {3}, {4}, {5}, {6})",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_FuncEventOperations"),
                        SqlHelper.MakeSQLValue(funcID), SqlHelper.MakeSQLValue(evntID),
                        SqlHelper.MakeSQLValue(operType), SqlHelper.MakeSQLValue(addrType),
                        SqlHelper.MakeSQLValue(addr), SqlHelper.MakeSQLValue(txtID));
                }
            }

            // Runs immediately, independent of the shared configuration batch in PortalInit.
            execQuery(sb);
        }

        /// <summary>
        /// Disables full-text on every attribute, then re-enables those listed in the element.
        /// Afterwards each entity group whose set of full-text attributes changed is reindexed.
        /// </summary>
        void setFullTextAttributes(XmlElement fullTextElem)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("UPDATE {0} SET EnableFullText = 0 WHERE EnableFullText = 1\n",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"));

            IDictionary<string, IList<string>> orgFTAttrs = new Dictionary<string, IList<string>>();
            IDictionary<string, IList<string>> newFTAttrs = new Dictionary<string, IList<string>>();
            // The current full-text lists are read before the reset statement executes, so they
            // describe the state before this call.
            orgFTAttrs.Add("Goods", PortalController.Search.GetFullTextAttributes("Goods", true));
            orgFTAttrs.Add("GoodsAttachment", PortalController.Search.GetFullTextAttributes("GoodsAttachment", true));
            orgFTAttrs.Add("GoodsGroup", PortalController.Search.GetFullTextAttributes("GoodsGroup", true));
            orgFTAttrs.Add("Ticket", PortalController.Search.GetFullTextAttributes("Ticket", true));
            orgFTAttrs.Add("TicketDesc", PortalController.Search.GetFullTextAttributes("TicketDesc", true));
            orgFTAttrs.Add("TicketAttachment", PortalController.Search.GetFullTextAttributes("TicketAttachment", true));
            orgFTAttrs.Add("Post", PortalController.Search.GetFullTextAttributes("Post", true));
            orgFTAttrs.Add("PostGroup", PortalController.Search.GetFullTextAttributes("PostGroup", true));
            orgFTAttrs.Add("PostAttachment", PortalController.Search.GetFullTextAttributes("PostAttachment", true));
            orgFTAttrs.Add("Function", PortalController.Search.GetFullTextAttributes("Function", true));

            if (fullTextElem != null)
            {
                // Defaults to "2" when empty, and is stored only when the element is present.
                string ggLevel = fullTextElem.GetAttribute("GoodsGroupsLevel");
                if (string.IsNullOrEmpty(ggLevel))
                    ggLevel = "2";
                createSqlStatement(sb, "eShop_FullTextGoodsGroupsLevel", ggLevel);
                foreach (XmlNode node in fullTextElem)
                {
                    XmlElement elem = node as XmlElement;
                    if (elem == null || !"Attribute".Equals(elem.Name))
                        continue;
                    // IC and U are parsed as long and int; a bad value throws and nothing from
                    // this builder is executed.
                    long IC = long.Parse(elem.GetAttribute("IC"));
                    int U = int.Parse(elem.GetAttribute("U"));
                    string pID = elem.GetAttribute("PortalID");
                    sb.AppendFormat(
                        "UPDATE {0} SET PortalID = {3}, EnableFullText = 1 WHERE IC = {1} AND U = {2} \nIF @@ROWCOUNT = 0 \nINSERT INTO {0}(IC, U, PortalID, EnableFullText) VALUES({1}, {2}, {3}, 1) \n",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"),
                        SqlHelper.MakeSQLValue(IC), SqlHelper.MakeSQLValue(U), SqlHelper.MakeSQLValue(pID));

                    // PortalID must contain a dot; the text before it names the entity group, for
                    // example "Goods.Name" belongs to "Goods". Without a dot, Substring gets
                    // length -1 and throws.
                    int ix = pID.IndexOf('.');
                    string entName = pID.Substring(0, ix);
                    if (newFTAttrs.ContainsKey(entName))
                    {
                        newFTAttrs[entName].Add(pID);
                    }
                    else
                    {
                        IList<string> lst = new List<string>();
                        lst.Add(pID);
                        newFTAttrs.Add(entName, lst);
                    }
                }
            }

            // The builder always holds at least the reset statement, so this branch always runs.
            if (sb.Length > 0)
            {
                //ulozeni do DB
                execQuery(sb);

                // Related names are compared together, so adding a GoodsAttachment attribute
                // triggers reindexing of goods.
                reindex<IGoods>(orgFTAttrs, newFTAttrs, "Goods", "GoodsAttachment");
                reindex<IQIGoodsGroup>(orgFTAttrs, newFTAttrs, "GoodsGroup");
                reindex<IQIHelpDeskTicket>(orgFTAttrs, newFTAttrs, "Ticket", "TicketDesc", "TicketAttachment");
                reindex<IQIPublishPost>(orgFTAttrs, newFTAttrs, "Post", "PostAttachment");
                reindex<IQIPublishPostGroup>(orgFTAttrs, newFTAttrs, "PostGroup");
                reindex<IQIFunction>(orgFTAttrs, newFTAttrs, "Function");
            }
        }

        /// <summary>
        /// Merges the old and new lists of the given names, sorts both and compares them position
        /// by position. For example, old ["Goods.Name"] and new ["Goods.Code", "Goods.Name"] differ
        /// in count, so the provider for T reindexes. Identical sets in a different order match
        /// after sorting.
        /// </summary>
        void reindex<T>(IDictionary<string, IList<string>> orgFTAttrs, IDictionary<string, IList<string>> newFTAttrs,
            params string[] names)
            where T : IEntity
        {
            bool orgAndNewDifferent = false;
            List<string> lstOrg = new List<string>();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (orgFTAttrs.ContainsKey(name))
                    lstOrg.AddRange(orgFTAttrs[name]);
            }

            lstOrg.Sort();
            List<string> lstNew = new List<string>();
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                if (newFTAttrs.ContainsKey(name))
                    lstNew.AddRange(newFTAttrs[name]);
            }

            lstNew.Sort();

            if (lstOrg.Count != lstNew.Count)
            {
                orgAndNewDifferent = true;
            }
            else
            {
                for (int i = 0; i < lstOrg.Count; i++)
                {
                    if (lstOrg[i] != lstNew[i])
                    {
                        orgAndNewDifferent = true;
                        break;
                    }
                }
            }

            //pokud se seznamy pro dany entity type lisi, provede se reindexace
            if (orgAndNewDifferent)
            {
                IEntitySearchProvider provider = PortalController.Search.GetProviderForEntity<T>();
                // Entities without a search provider are skipped silently.
                if (provider == null)
                    return;
                provider.ReIndex();
            }
        }

        /// <summary>
        /// Makes qi_Attributes sorting flags match the element and then adds or drops database
        /// indexes for the attributes whose sorting status changed.
        /// </summary>
        void setSortingAttributes(XmlElement sortingElem)
        {
            ArrayList srtPortalAttrIDs = null;
            using (SqlHelper sh = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                string srtPortalAttrIDsSql = string.Format(
                    "SELECT PortalID FROM {0} WHERE EnableSorting = 1",
                    SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"));
                // This query runs before the reset below, so it captures the attributes that were
                // sortable before this call.
                srtPortalAttrIDs = sh.ExecSqlReaderToArrayList(srtPortalAttrIDsSql);
            }

            List<string> existPortalAttrIDs = new List<string>();
            if (srtPortalAttrIDs != null && srtPortalAttrIDs.Count > 0)
            {
                for (int i = 0; i < srtPortalAttrIDs.Count; i++)
                    existPortalAttrIDs.Add((srtPortalAttrIDs[i] as object[])[0].ToString().Trim());
            }

            //reset na pusty stav
            StringBuilder sb = new StringBuilder();
            // Clears sorting on every attribute first, so attributes left out of the element end
            // up unsortable.
            sb.AppendFormat(
                "UPDATE {0} SET EnableSorting = 0, SortOrder = NULL, SortAscRedefinitionID = NULL, SortDescRedefinitionID = NULL WHERE EnableSorting = 1\n",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"));

            List<string> newPortalAttrIDs = new List<string>();

            if (sortingElem != null)
            {
                foreach (XmlNode node in sortingElem)
                {
                    XmlElement elem = node as XmlElement;
                    if (elem == null || !"Attribute".Equals(elem.Name))
                        continue;
                    long IC = long.Parse(elem.GetAttribute("IC"));
                    int U = int.Parse(elem.GetAttribute("U"));
                    string pID = elem.GetAttribute("PortalID");
                    string order = elem.GetAttribute("Order");
                    // An empty Order becomes NULL in SQL rather than an empty string.
                    if (string.IsNullOrEmpty(order))
                        order = null;

                    sb.AppendFormat(
                        "UPDATE {0} SET PortalID = {3}, EnableSorting = 1, SortOrder = {4}, SortAscRedefinitionID = {5}, SortDescRedefinitionID = {6} WHERE IC = {1} AND U = {2} \nIF @@ROWCOUNT = 0 \n\tINSERT INTO {0}(IC, U, PortalID, EnableSorting, SortOrder, SortAscRedefinitionID, SortDescRedefinitionID) VALUES({1}, {2}, {3}, 1, {4}, {5}, {6}) \n",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"),
                        SqlHelper.MakeSQLValue(IC), SqlHelper.MakeSQLValue(U), SqlHelper.MakeSQLValue(pID),
                        SqlHelper.MakeSQLValue(order),
                        SqlHelper.MakeSQLValue(elem.HasAttribute("AscRedefinitionID")
                            ? elem.GetAttribute("AscRedefinitionID")
                            : null),
                        SqlHelper.MakeSQLValue(elem.HasAttribute("DescRedefinitionID")
                            ? elem.GetAttribute("DescRedefinitionID")
                            : null));
                    newPortalAttrIDs.Add(pID);
                }
            }

            // The table update must finish before index changes, which are computed from the lists
            // gathered above.
            execQuery(sb);

            createIndexes(newPortalAttrIDs, existPortalAttrIDs);
        }

        /// <summary>
        /// Takes the new and old lists of "Entity.Attribute" IDs and drops indexes for IDs only in
        /// the old list, then creates indexes for IDs only in the new list. For example, old
        /// ["Goods.Name", "Goods.Code"] and new ["Goods.Code", "Goods.Price"] drop the Name index
        /// and create the Price index. One factory is kept while consecutive IDs share an entity
        /// definition and is disposed when the definition changes.
        /// </summary>
        void createIndexes(IList<string> indexAttrs, IList<string> orgIndexAttrs)
        {
            EntityDefinition orgEDef = null;
            IEntityFactory factory = null;

            for (int i = 0; i < orgIndexAttrs.Count; i++)
            {
                string idx = orgIndexAttrs[i];
                if (indexAttrs.IndexOf(idx) > -1)
                    continue;

                int pointIx = idx.IndexOf('.');
                string entityID = idx.Substring(0, pointIx);
                string attrID = idx.Substring(pointIx + 1);
                EntityDefinition EDef = PortalController.Entity.GetEntityDefinition(entityID);
                // IDs whose entity prefix has no definition are skipped without error.
                if (EDef == null)
                    continue;
                if (orgEDef != EDef)
                {
                    orgEDef = EDef;
                    if (factory != null)
                        EntityHelper.DisposeEntityFactory(factory);
                    factory = EntityHelper.GetEntityFactory(EDef);
                }

                IEntityPropertyMapper mapper = EntityHelper.GetEntityPropertyMapper<IGoods>();
                factory.RemoveIndex(new[] { mapper.GetFactoryPropertyName(attrID) });
            }

            for (int i = 0; i < indexAttrs.Count; i++)
            {
                string idx = indexAttrs[i];
                if (orgIndexAttrs.IndexOf(idx) > -1)
                    continue;

                int pointIx = idx.IndexOf('.');
                string entityID = idx.Substring(0, pointIx);
                string attrID = idx.Substring(pointIx + 1);
                EntityDefinition EDef = PortalController.Entity.GetEntityDefinition(entityID);
                if (EDef == null)
                    continue;
                if (orgEDef != EDef)
                {
                    orgEDef = EDef;
                    if (factory != null)
                        EntityHelper.DisposeEntityFactory(factory);
                    factory = EntityHelper.GetEntityFactory(EDef);
                }

                IEntityPropertyMapper mapper = EDef.Mapper;
                string prpName = mapper.GetFactoryPropertyName(attrID);
                if (string.IsNullOrEmpty(prpName))
                {
                    PortalController.Logging.LogItem(LogItemTypes.Error, "Setup - createIndex", null,
                        string.Format("Cannot map entity attribute \"{0}\" to sql column name.", attrID),
                        null);
                    return;
                }

                factory.CreateIndex(new[] { prpName }, false, 90, false);
            }

            if (factory != null)
                EntityHelper.DisposeEntityFactory(factory);
        }

        /// <summary>
        /// Rebuilds filter configuration. It empties qi_GroupsAttributes, clears filter flags on
        /// all attributes, stores the four sequence settings and then re-enables each listed
        /// attribute together with its per-group order rows.
        /// </summary>
        void setFilteringAttributes(XmlElement filteringElem)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(
                "TRUNCATE TABLE {0}\nUPDATE {1} SET EnableFiltering = 0, FilterOrder = NULL, FilterIsGlobal = 0 WHERE EnableFiltering = 1\n",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_GroupsAttributes"),
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"));

            if (filteringElem != null)
            {
                // Each setting has a default when the attribute is empty: GoodsGroupsLevel "2",
                // the three sequences "0". All four are written only when the element exists.
                string ggLevel = filteringElem.GetAttribute("GoodsGroupsLevel");
                if (string.IsNullOrEmpty(ggLevel))
                    ggLevel = "2";
                string glbSeq = filteringElem.GetAttribute("GlobalSequence");
                if (string.IsNullOrEmpty(glbSeq))
                    glbSeq = "0";
                string lclSeq = filteringElem.GetAttribute("LocalSequence");
                if (string.IsNullOrEmpty(lclSeq))
                    lclSeq = "0";
                string hdskSeq = filteringElem.GetAttribute("HelpDeskSequence");
                if (string.IsNullOrEmpty(hdskSeq))
                    hdskSeq = "0";
                createSqlStatement(sb, "eShop_FilterGoodsGroupsLevel", ggLevel);
                createSqlStatement(sb, "eShop_FilterGlobalSequence", glbSeq);
                createSqlStatement(sb, "eShop_FilterLocalSequence", lclSeq);
                createSqlStatement(sb, "eShop_FilterHelpDeskSequence", hdskSeq);

                foreach (XmlNode node in filteringElem)
                {
                    XmlElement elem = node as XmlElement;
                    if (elem == null || !"Attribute".Equals(elem.Name))
                        continue;
                    long IC = long.Parse(elem.GetAttribute("IC"));
                    int U = int.Parse(elem.GetAttribute("U"));
                    string pID = elem.GetAttribute("PortalID");
                    bool glb = Tools.StringToBool(elem.GetAttribute("IsGlobal"));
                    object order = null;
                    string order_s = elem.GetAttribute("Order");
                    // Order counts only for global filters. For a non-global attribute FilterOrder
                    // stays NULL even if Order is given.
                    if (glb && !string.IsNullOrEmpty(order_s))
                        order = int.Parse(order_s);
                    int valSel = 0;
                    string valSel_s = elem.GetAttribute("ValuesSelectionType");
                    // Missing selection and display types default to 0; present values must be
                    // integers.
                    if (!string.IsNullOrEmpty(valSel_s))
                        valSel = int.Parse(valSel_s);
                    int valDis = 0;
                    string valDis_s = elem.GetAttribute("ValuesDisplayType");
                    if (!string.IsNullOrEmpty(valDis_s))
                        valDis = int.Parse(valDis_s);
                    string redefID = elem.GetAttribute("FilterRedefinitionID");
                    if (string.IsNullOrEmpty(redefID))
                        redefID = null;

                    sb.AppendFormat(
                        "UPDATE {0} SET PortalID = {3}, EnableFiltering = 1, FilterOrder = {4}, FilterIsGlobal = {5}, ValuesSelectionType = {6}, ValuesDisplayType = {7}, FilterRedefinitionID = {8} WHERE IC = {1} AND U = {2} \nIF @@ROWCOUNT = 0 \nINSERT INTO {0}(IC, U, PortalID, EnableFiltering, FilterOrder, FilterIsGlobal, ValuesSelectionType, ValuesDisplayType, FilterRedefinitionID) VALUES({1}, {2}, {3}, 1, {4}, {5}, {6}, {7}, {8}) \n",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"),
                        SqlHelper.MakeSQLValue(IC), SqlHelper.MakeSQLValue(U), SqlHelper.MakeSQLValue(pID),
                        SqlHelper.MakeSQLValue(order), SqlHelper.MakeSQLValue(glb),
                        SqlHelper.MakeSQLValue(valSel), SqlHelper.MakeSQLValue(valDis), SqlHelper.MakeSQLValue(redefID));

                    if (elem.HasChildNodes)
                    {
                        foreach (XmlNode chNode in elem.ChildNodes)
                        {
                            XmlElement chElem = chNode as XmlElement;
                            // Child rows must be named GroupAtribute, spelled exactly as written
                            // here; other children are ignored.
                            if (chElem == null || !"GroupAtribute".Equals(chElem.Name))
                                continue;
                            long gIC = long.Parse(chElem.GetAttribute("GoodsGroupIC"));
                            int gU = int.Parse(chElem.GetAttribute("GoodsGroupU"));
                            // A group row without an Order attribute gets order 0, unlike the
                            // attribute-level order, which falls back to NULL.
                            object gOrder = 0;
                            order_s = chElem.GetAttribute("Order");
                            if (!string.IsNullOrEmpty(order_s))
                                gOrder = int.Parse(order_s);

                            sb.AppendFormat(
                                "INSERT INTO {0}(AttributeIC, AttributeU, GoodsGroupIC, GoodsGroupU, FilterOrder) VALUES({1}, {2}, {3}, {4}, {5})\n",
                                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(),
                                    "qi_GroupsAttributes"),
                                SqlHelper.MakeSQLValue(IC), SqlHelper.MakeSQLValue(U),
                                SqlHelper.MakeSQLValue(gIC), SqlHelper.MakeSQLValue(gU),
                                SqlHelper.MakeSQLValue(gOrder));
                        }
                    }
                }
            }

            execQuery(sb);

            // The event is raised only after the SQL has run, so handlers read the new filter
            // state.
            PortalController.Events.Invoke<INamedAppEvent>(new NamedAppEvent(this, "System.FiltersSet", null));
        }

        /// <summary>
        /// Replaces all rows in qi_AttrValueRedefinitions with one row per Attribute child and then
        /// raises a sync-status event for that table.
        /// </summary>
        void setRedefinitionAttributes(XmlElement redefElem)
        {
            StringBuilder sb = new StringBuilder("TRUNCATE TABLE qi_AttrValueRedefinitions\n");
            if (redefElem != null)
            {
                foreach (XmlNode node in redefElem)
                {
                    XmlElement elem = node as XmlElement;
                    if (elem == null || !"Attribute".Equals(elem.Name))
                        continue;

                    string pID = elem.GetAttribute("PortalID");
                    string redefID = elem.GetAttribute("RedefinitionID");
                    decimal limVal;
                    // LimitValue stays 0 when the attribute is absent, and decimal.TryParse also
                    // leaves 0 when the text does not parse.
                    limVal = 0M;
                    if (elem.HasAttribute("LimitValue"))
                        decimal.TryParse(elem.GetAttribute("LimitValue"), out limVal);
                    // RedefinitionValue is required; a missing or non-integer value throws before
                    // the builder executes.
                    int redefVal = int.Parse(elem.GetAttribute("RedefinitionValue"));
                    string imgFile = null;
                    if (elem.HasAttribute("RedefinitionImageFile"))
                        imgFile = elem.GetAttribute("RedefinitionImageFile");

                    sb.AppendFormat(
                        "INSERT INTO {0}(PortalID, RedefinitionID, LimitValue, RedefinitionValue, RedefinitionImageFile) VALUES({1}, {2}, {3}, {4}, {5})\n",
                        SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_AttrValueRedefinitions"),
                        SqlHelper.MakeSQLValue(pID), SqlHelper.MakeSQLValue(redefID), SqlHelper.MakeSQLValue(limVal),
                        SqlHelper.MakeSQLValue(redefVal), SqlHelper.MakeSQLValue(imgFile));
                }
            }

            execQuery(sb);

            PortalController.Events.Invoke<ISyncStatusChangedEvent>(new SyncStatusChangedEvent(this,
                "AttrValueRedefinitions", -1, "2", 2));
        }

        /// <summary>
        /// Adds statements to the shared batch that first delete every stored "user_" row and then
        /// store each attribute and each child element of the UserValues element under a "user_"
        /// prefix. For example, &lt;UserValues
        /// Color="red"&gt;&lt;Footer&gt;&lt;b&gt;x&lt;/b&gt;&lt;/Footer&gt;&lt;/UserValues&gt;
        /// stores user_Color = "red" and user_Footer = "&lt;b&gt;x&lt;/b&gt;".
        /// </summary>
        void setUserValues(XmlElement redefElem, StringBuilder sb)
        {
            sb.AppendFormat("DELETE FROM {0} WHERE [Name] like 'user_%'\n",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"));

            // With no element, only the delete remains, so all user values are removed.
            if (redefElem == null)
                return;

            //obecne uzivatelske hodnoty (atributy)
            foreach (XmlAttribute attr in redefElem.Attributes)
            {
                createSqlStatement(sb, "user_" + attr.LocalName, attr.Value);
            }

            //zdetailnujici podelementy s obecnymi uziv. val.
            if (redefElem.HasChildNodes)
            {
                foreach (XmlNode node in redefElem.ChildNodes)
                {
                    XmlElement elem = node as XmlElement;
                    if (elem == null)
                        continue;
                    // Child elements are stored as InnerXml, so markup inside them is kept. A
                    // child with the same name as an attribute overwrites it, because its upsert
                    // comes later in the batch.
                    createSqlStatement(sb, "user_" + elem.LocalName, elem.InnerXml);
                }
            }
        }

        /// <summary>
        /// Opens one connection and sends each builder as a single command in order. A null or
        /// empty argument list does nothing.
        /// </summary>
        void execQuery(params StringBuilder[] sb)
        {
            if (sb == null || sb.Length == 0)
                return;

            using (SqlHelper sh = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                for (int i = 0; i < sb.Length; i++)
                {
                    sh.ExecSqlNonQuery(sb[i].ToString());
                }
            }
        }

        /// <summary>
        /// Stores an incoming request in qi_SyncQueue and returns the new row's identity. It
        /// returns 0 when the insert fails, because that failure is only logged.
        /// </summary>
        [WebMethod]
        public int SyncRequest(string Password, string XmlIn, ref XmlDocument XmlOut)
        {
            int result = 0;
            XmlOut = null;
            try
            {
                //inicializace systemu
                PortalController.Initialization.Initialize();
                // Needs the Portal.Sync licence function; without it the caller gets a fault.
                if (!PortalController.Security.CheckAllowedFunction("Portal.Sync"))
                    throw new Exception("Incorrect license for QIPortal data synchronization.");
                if (PortalController.IsUpdating)
                    throw new Exception("QIPortal is currently being updated.");

                try
                {
                    SqlHelper sh = new SqlHelper(PortalController.Settings.ConnectionString);
                    XmlDocument xmlIn = new XmlDocument();
                    xmlIn.LoadXml(XmlIn);
                    checkExtAppID(xmlIn.DocumentElement.GetAttribute("ExtAppID"));

                    string wsName = xmlIn.DocumentElement.GetAttribute("WSName");
                    int meth;
                    // A missing or non-numeric Method gives 0. The Params element must exist, or
                    // the null dereference ends in the outer catch and becomes a fault.
                    int.TryParse(xmlIn.DocumentElement["Params"].GetAttribute("Method"), out meth);
                    int priority;
                    int.TryParse(xmlIn.DocumentElement["Params"].GetAttribute("Priority"), out priority);
                    // Priorities below 1, including a missing value, become 10.
                    if (priority < 1)
                        priority = 10;

                    try
                    {
                        using (System.Data.SqlClient.SqlCommand cmd = sh.CreateCommand())
                        {
                            // This insert uses SQL parameters, unlike the formatted statements
                            // elsewhere. SCOPE_IDENTITY returns the identity created by this
                            // insert.
                            cmd.CommandText = string.Format(
                                "INSERT INTO {0} ([Date], [WSName], [Method], [Priority], [Request]) VALUES (@Date, @WSName, @Method, @Priority, @Request) \nSELECT CAST(SCOPE_IDENTITY() AS int)",
                                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_SyncQueue"));
                            cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Date", System.Data.SqlDbType.DateTime,
                                DateTime.Now));
                            cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@WSName", System.Data.SqlDbType.NVarChar,
                                wsName));
                            cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Method", System.Data.SqlDbType.Int, meth));
                            cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Priority", System.Data.SqlDbType.TinyInt,
                                priority));
                            cmd.Parameters.Add(SqlHelper.MakeSqlParameter("@Request", System.Data.SqlDbType.NText,
                                XmlIn));
                            result = (int)sh.ExecSqlScalar(cmd);

                            // The event carries the new queue ID, so handlers can pick up the
                            // stored request.
                            PortalController.Events.Invoke<ISyncRequestEvent>(
                                new SyncRequestEvent(this, wsName, meth, priority, XmlIn, result));
                        }
                    }
                    catch (Exception e)
                    {
                        // Insert or event failures are logged and swallowed, and the method then
                        // returns the result value as it stands.
                        PortalController.Logging.LogException(e, "eShop");
                    }
                }
                finally
                {
                }
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "eShop");
                throw createSoapException(ex);
            }

            return result;
        }

        /// <summary>
        /// Runs a named command from the request XML. It looks up the Command element with that
        /// Name under QI.Shop.WS.Execute, creates the class given in its Class attribute, and
        /// returns that executor's result as XmlOut.
        /// </summary>
        [WebMethod]
        public void Execute(string Password, string XmlIn, ref XmlDocument XmlOut)
        {
            try
            {
                //inicializace systemu
                PortalController.Initialization.Initialize();
                if (PortalController.IsUpdating)
                    throw new Exception("QIPortal is currently being updated.");

                XmlDocument inDoc = new XmlDocument();
                inDoc.LoadXml(XmlIn);
                checkExtAppID(inDoc.DocumentElement.GetAttribute("ExtAppID"));

                string cmd = inDoc.DocumentElement.GetAttribute("Command");
                XmlNode configRoot = PortalController.Configuration.GetConfigurationManager().GetConfiguration("QI.Shop.WS.Execute") as XmlNode;
                // The command name is placed inside the XPath predicate as given, so a name
                // containing an apostrophe breaks the expression.
                XmlElement cmdConfig = XPathCache.SelectSingleNode(configRoot, string.Format("./Command[@Name='{0}']", cmd)) as XmlElement;
                if (cmdConfig == null)
                    throw new Exception(string.Format("Configuration for command \"{0}\" not found in configuration file.", cmd));
                string classHandler = cmdConfig.GetAttribute("Class");
                Type type = CommonTypeResolver.GetType(classHandler);
                if (type == null)
                {
                    throw new Exception("Definition of handler for command \"" + cmd + "\" not found.");
                }

                // A class that does not implement ICommandExecutor gives null here, and the call
                // on the next line then throws, which is reported as a fault.
                var exec = Activator.CreateInstance(type) as ICommandExecutor;
                object outVal = exec.Execute(inDoc);
                // A null result becomes an empty <Result /> document; any other result must be
                // well-formed XML when turned into a string, or LoadXml throws.
                string sRes = outVal == null ? "<Result />" : outVal.ToString();
                XmlOut = new XmlDocument();
                XmlOut.LoadXml(sRes);
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "eShop");
                if (ex is SoapException)
                    throw;
                throw createSoapException(ex);
            }
        }

        /// <summary>
        /// Stores the allowed-functions text. The incoming value is decrypted to check it and
        /// obtain the plain text, which is then compressed, encrypted again and saved with a "gz_"
        /// prefix under AllowedFuncs. Errors here are not wrapped in SoapException.
        /// </summary>
        [WebMethod]
        public void SetAllowedFuncs(string Password, string Functions)
        {
            //inicializace systemu
            PortalController.Initialization.Initialize();
            string txt;
            using (var aes = new AesQI())
            {
                try
                {
                    txt = aes.Decrypt(Functions);
                }
                catch (Exception)
                {
                    // Any decryption failure is replaced by one generic message, so the underlying
                    // cause is not reported.
                    throw new Exception("Web Service SetAllowedFuncs failed - incorrect input string.");
                }

                var bt = PortalController.Compression.ZipText(txt);
                Functions = "gz_" + aes.Encrypt(bt);
            }

            using (SqlHelper sh = new SqlHelper(PortalController.Settings.ConnectionString))
            {
                StringBuilder sb = new StringBuilder();
                createSqlStatement(sb, "AllowedFuncs", Functions);
                sh.ExecSqlNonQuery(sb.ToString());
            }

            // The configuration manager is reloaded before async operations restart, so they see
            // the new licence value.
            PortalController.Initialization.InitializeConfigManager();
            PortalController.StartAsyncOperations(true);
        }

        /// <summary>
        /// Adds to the trace document passed in XmlTrace. A direction "1" item is recorded, the
        /// remote side is called with the trace, its returned trace is adopted, and a final
        /// direction "2" item is appended; the resulting XML goes back through the same ref
        /// parameter.
        /// </summary>
        [WebMethod]
        public void ConnectionTrace(string RemoteUrl, ref string XmlTrace)
        {
            //inicializace systemu
            PortalController.Initialization.Initialize();

            XmlDocument Xml = new XmlDocument();
            if (!string.IsNullOrEmpty(XmlTrace))
                Xml.LoadXml(XmlTrace);

            if (Xml == null)
            {
                Xml = new XmlDocument();
            }

            // An empty or absent trace starts a new document with a ConnectionTrace root in the
            // empty namespace.
            if (Xml.DocumentElement == null)
            {
                Xml.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConnectionTrace xmlns=\"\"/>");
            }

            XmlElement elem;

            Exception qEx = null;
            if (!string.IsNullOrEmpty(RemoteUrl))
            {
                // A malformed RemoteUrl makes the Uri constructor throw; this method has no catch
                // around it, so the exception reaches the caller unwrapped.
                Uri url = new Uri(RemoteUrl);
                int remotePort = url.Port;

                // This first item is appended before the remote call, so it is part of the XML
                // sent to the remote side.
                elem = Xml.CreateElement("TraceItem", "");
                Xml.DocumentElement.AppendChild(elem);
                createTraceItemValue(elem, "Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                createTraceItemValue(elem, "Application", "QIPortal");
                createTraceItemValue(elem, "Version", PortalController.Settings.PortalVersion);
                createTraceItemValue(elem, "Direction", "1");
                createTraceItemValue(elem, "LocalAddress", Utils.GetApplicationRoot());
                createTraceItemValue(elem, "LocalPort", HttpCallContext.Current.Request.Url.Port.ToString());
                createTraceItemValue(elem, "RemoteAddress", RemoteUrl);
                createTraceItemValue(elem, "RemotePort", remotePort.ToString());

                string iapiUrl = PortalController.Configuration.GetConfigurationValue(null, "UrlWSIS");

                string proxyClass = PortalController.Configuration.GetConfigurationValue(null, "QI.Proxy");
                if (string.IsNullOrEmpty(proxyClass))
                    proxyClass = "QI.Shop.Import.QIConnection.AppServerService, QI.Shop.Import";

                const string method = "ConnectionTrace";
                Type proxyType = CommonTypeResolver.GetType(proxyClass);
                object proxyObj = Activator.CreateInstance(proxyType);

                PropertyInfo urlProp = proxyType.GetProperty("Url");
                // The remote call goes to RemoteUrl itself, not to the configured UrlWSIS.
                urlProp.SetValue(proxyObj, RemoteUrl, null);

                urlProp = proxyType.GetProperty("Timeout");
                urlProp.SetValue(proxyObj, 300000, null);

                MethodInfo subMethod = proxyType.GetMethod(method);

                string data = Xml.OuterXml;
                object[] sParams = new object[] { RemoteUrl, Xml.OuterXml };
                try
                {
                    // Failures are held in qEx and recorded in the trace instead of being thrown.
                    PortalController.WS.CallWS(subMethod, proxyObj, sParams);
                }
                catch (Exception ex)
                {
                    qEx = ex;
                }


                // The second argument is read back after the call. If the proxy did not replace
                // it, this is still the outgoing trace, and reloading it changes nothing.
                data = sParams[1] as string;

                if (!string.IsNullOrEmpty(data))
                {
                    Xml.LoadXml(data);
                }
            }

            // The return item is created now but appended only at the end, so it follows any items
            // copied from a remote fault.
            elem = Xml.CreateElement("TraceItem", "");
            createTraceItemValue(elem, "Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            createTraceItemValue(elem, "Application", "QIPortal");
            createTraceItemValue(elem, "Version", PortalController.Settings.PortalVersion);
            createTraceItemValue(elem, "Direction", "2");
            createTraceItemValue(elem, "LocalAddress", Utils.GetApplicationRoot());
            createTraceItemValue(elem, "LocalPort", HttpCallContext.Current.Request.Url.Port.ToString());
            if (qEx != null)
            {
                string st = "Stack:\n" + qEx.StackTrace;
                // For a SoapException the local item gets no error attributes. If the fault detail
                // holds an XmlTrace/ConnectionTrace, each of its TraceItem children is copied into
                // the document, with an ErrorDetail child copied as text.
                if (qEx is SoapException)
                {
                    SoapException spEx = qEx as SoapException;
                    if (spEx.Detail != null)
                    {
                        st = spEx.Detail.OuterXml + "\n\n\n" + st;
                        XmlElement xTrace = (XmlElement)spEx.Detail["XmlTrace"];
                        if (xTrace != null)
                        {
                            xTrace = (XmlElement)xTrace["ConnectionTrace"];
                            if (xTrace != null && xTrace.HasChildNodes)
                            {
                                for (int i = 0; i < xTrace.ChildNodes.Count; i++)
                                {
                                    XmlElement ce = xTrace.ChildNodes[i] as XmlElement;
                                    if (ce == null || ce.Name != "TraceItem")
                                        continue;
                                    XmlElement el = Xml.CreateElement("TraceItem", "");
                                    createTraceItemValue(el, "Date", ce.GetAttribute("Date"));
                                    createTraceItemValue(el, "Application", ce.GetAttribute("Application"));
                                    createTraceItemValue(el, "Version", ce.GetAttribute("Version"));
                                    createTraceItemValue(el, "Direction", ce.GetAttribute("Direction"));
                                    createTraceItemValue(el, "LocalAddress", ce.GetAttribute("LocalAddress"));
                                    createTraceItemValue(el, "LocalPort", ce.GetAttribute("LocalPort"));
                                    createTraceItemValue(el, "RemoteAddress", ce.GetAttribute("RemoteAddress"));
                                    createTraceItemValue(el, "RemotePort", ce.GetAttribute("RemotePort"));
                                    createTraceItemValue(el, "ErrorMessage", ce.GetAttribute("ErrorMessage"));
                                    XmlElement eed = (XmlElement)ce["ErrorDetail"];
                                    if (eed != null)
                                        createTraceItemElement(el, "ErrorDetail", eed.InnerText);
                                    Xml.DocumentElement.AppendChild(el);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Errors other than SoapException are written on the local return item: the
                    // message as an attribute and the stack trace as a child element.
                    createTraceItemValue(elem, "ErrorMessage", qEx.Message);
                    createTraceItemElement(elem, "ErrorDetail", st);
                }
            }

            Xml.DocumentElement.AppendChild(elem);

            XmlTrace = Xml.OuterXml;
        }

        /// <summary>
        /// Trace values are stored as attributes of the TraceItem element.
        /// </summary>
        void createTraceItemValue(XmlElement parent, string name, string value)
        {
            parent.SetAttribute(name, value);
        }

        /// <summary>
        /// Used for longer text such as error details, which goes into a child element instead of
        /// an attribute.
        /// </summary>
        void createTraceItemElement(XmlElement parent, string name, string value)
        {
            parent.AppendChild(parent.OwnerDocument.CreateElement(name)).InnerText = value;
        }

        /// <summary>
        /// Validates the layout and then replaces all module rows. The skin, its panes, the
        /// templates folder, function controls and containers are checked on disk or inside the
        /// package zip, and errors are collected. Only after every check passes are existing
        /// modules deleted, the truncates and layout settings executed, and the new module and
        /// module-definition rows inserted in a second batch.
        /// </summary>
        void setLayout(XmlElement layout, List<IQIFunction> functions, Install DPortalInstall)
        {
            string modTableName = SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Modules");
            string modDefTableName = SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(),
                "qi_ModuleDefinitions");

            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("TRUNCATE TABLE {0};\n", modTableName);
            sb.AppendFormat("TRUNCATE TABLE {0};\n", modDefTableName);

            XmlElement sknElem = (XmlElement)layout["Skin"];
            // The Layout element must contain a Skin child; otherwise this line throws.
            string skin = sknElem.GetAttribute("SkinPath");
            string orgSkin = skin;
            bool skinExists = false;

            bool isHtmlSkin = false;
            if (!string.IsNullOrEmpty(skin))
            {
                // Backslashes become slashes before lookup. For example "Default\skin.ascx" is
                // checked as ~/Layout/Default/skin.ascx, then as ~/Layout/Default/skin.htm, which
                // marks the skin as HTML.
                skin = skin.Replace("\\", "/");
                //defaultni SkinSrc (overuji, zda existuje fyzicky soubor)
                skinExists = File.Exists(HostingEnvironment.MapPath("~/Layout/" + skin));
                if (!skinExists)
                {
                    string htmSkin = Tools.ReplaceEx(skin, ".ascx", ".htm",
                        StringComparison.InvariantCultureIgnoreCase);
                    skinExists = File.Exists(HostingEnvironment.MapPath("~/Layout/" + htmSkin));
                    if (skinExists)
                    {
                        isHtmlSkin = true; // default.htm
                        skin = htmSkin;
                    }
                }
            }

            XmlNodeList mods = sknElem.ChildNodes;

            string templatesDir = sknElem.GetAttribute("TemplatesDir");
            if (string.IsNullOrEmpty(templatesDir))
                templatesDir = null;
            // An empty TemplatesDir deletes the setting rather than storing an empty string.
            createSqlStatement(sb, "TemplatesDir", templatesDir);

            IDictionary<string, IList<string>> panes = new Dictionary<string, IList<string>>();

            string err = null;

            if (string.IsNullOrEmpty(skin))
            {
                // Without a skin path the panes are checked against the controls of the skin
                // already configured in SkinSrc.
                checkPanes(mods);
            }
            else
            {
                //nahrat soubor skinu
                bool onlyInDPortal = false;

                //a) mam obsah skinu?
                if (DPortalInstall != null)
                {
                    // Reading the zip entries is retried only for the sharing error that the
                    // comment below describes: up to five tries, 200 ms apart. Any other
                    // IOException, or a fifth sharing failure, is rethrown.
                    int tryCount = 0;
                    string[] entries;
                    while (true)
                    {
                        try
                        {
                            entries = DPortalInstall.GetAllZipFileEntries();
                        }
                        catch (IOException ex)
                        {
                            int ihr = Marshal.GetHRForException(ex);
                            if (ihr == -2147024864)
                            {
                                //The process cannot access the file '<dport.zip>' because it is being used by another process.
                                tryCount++;
                                if (tryCount < 5)
                                {
                                    System.Threading.Thread.Sleep(200);
                                    continue;
                                }
                            }

                            throw;
                        }
                        break;
                    }

                    // A skin found in the package takes priority over the disk copy, and its panes
                    // are read from the zip content with the tag-ID parser, whatever its
                    // extension.
                    int ix = Array.IndexOf(entries, "Layout/" + skin);
                    if (ix > -1)
                    {
                        onlyInDPortal = skinExists = true;
                        string cnt = DPortalInstall.GetZipEntryAsString("Layout/" + skin);
                        checkPanes(mods, cnt);
                    }
                }

                // Runs whenever a skin path is given, including skins found only on disk.
                checkTemplatesDir(templatesDir, DPortalInstall);

                //b) existuje ve fspu?
                if (!skinExists)
                {
                    throw new Exception(string.Format("Skin {0} not found.", orgSkin));
                }

                // Disk skins are read only when the package does not provide them. HTML skins are
                // searched for [pane::id=...] markers, others for tag id attributes.
                if (!onlyInDPortal)
                {
                    //kontrola paneControls
                    if (isHtmlSkin)
                        checkTemplatePanes(mods, File.ReadAllText(HostingEnvironment.MapPath("~/Layout/" + skin)));
                    else
                        checkPanes(mods, File.ReadAllText(HostingEnvironment.MapPath("~/Layout/" + skin)));
                }
            }

            err = null;
            // checkFunctions appends one line per problem to err, so all problems are reported
            // together.
            checkFunctions(functions, mods, templatesDir, DPortalInstall, ref err);
            if (!string.IsNullOrEmpty(err))
                throw new Exception(err);

            // When no skin path was given, skinExists stays false and the stored SkinPath and
            // GlobalContainerPath rows are left as they were.
            if (skinExists)
            {
                string globalContainer = sknElem.GetAttribute("GlobalContainerPath");
                if (!string.IsNullOrEmpty(globalContainer))
                {
                    globalContainer = globalContainer.Replace("\\", "/");
                }

                createSqlStatement(sb, "SkinPath", skin);
                createSqlStatement(sb, "GlobalContainerPath", globalContainer);
            }

            for (int i = 0; i < mods.Count; i++)
            {
                XmlElement elem = mods[i] as XmlElement;
                if (elem == null || !elem.Name.Equals("PaneModule"))
                    continue;
                if (DPortalInstall == null)
                {
                    // Containers are checked on disk only when no package is being installed; a
                    // missing .ascx container is also accepted as an .htm file.
                    string containerPath = elem.GetAttribute("ContainerPath");
                    if (!string.IsNullOrEmpty(containerPath))
                    {
                        if (!File.Exists(HostingEnvironment.MapPath("~/Layout/" + containerPath)))
                        {
                            if (!File.Exists(HostingEnvironment.MapPath("~/Layout/" + Tools.ReplaceEx(containerPath, ".ascx", ".htm", StringComparison.InvariantCultureIgnoreCase))))
                            {
                                err += string.Format("Container {0} not found.\n", containerPath);
                            }
                        }
                    }

                    // Once an error has been collected, the remaining modules are still checked
                    // for containers but no longer added to the pane map.
                    if (!string.IsNullOrEmpty(err))
                        continue;
                }

                string pane = elem.GetAttribute("PaneName");
                long IC = long.Parse(elem.GetAttribute("ModuleIC"));
                int U = int.Parse(elem.GetAttribute("ModuleU"));
                // The module ID joins ModuleIC and ModuleU with an underscore, for example 15 and
                // 2 give "15_2". The same format is used for the inserted rows below.
                string pID = string.Format("{0}_{1}", IC, U);
                // Pane names are grouped case-insensitively by lower-casing the key.
                string pPaneLow = pane.ToLowerInvariant();
                if (panes.ContainsKey(pPaneLow))
                {
                    IList<string> lst = panes[pPaneLow];
                    lst.Add(pID);
                }
                else
                {
                    IList<string> lst = new List<string>();
                    lst.Add(pID);
                    panes.Add(pPaneLow, lst);
                }
            }

            if (!string.IsNullOrEmpty(err))
                throw new Exception(err);

            //vymazat stavajic ModulDefs
            PortalController.WebPage.DeleteAllModules();
            execQuery(sb);
            // The builder is emptied and reused for the insert batch.
            sb.Length = 0;

            for (int i = 0; i < mods.Count; i++)
            {
                XmlElement elem = mods[i] as XmlElement;
                if (elem == null || !elem.Name.Equals("PaneModule"))
                    continue;

                long IC = long.Parse(elem.GetAttribute("ModuleIC"));
                int U = int.Parse(elem.GetAttribute("ModuleU"));
                string pane = elem.GetAttribute("PaneName");
                int modType = int.Parse(elem.GetAttribute("ModuleType"));
                string pID = string.Format("{0}_{1}", IC, U);
                string titleText = elem.GetAttribute("TitleTextID");
                string funcModuleID = elem.GetAttribute("FunctionModuleID");
                int orderID;
                // A missing or non-numeric Order is stored as -1.
                if (!int.TryParse(elem.GetAttribute("Order"), out orderID))
                    orderID = -1;
                string deniedFuncs = null;
                XmlElement denied = (XmlElement)elem["DeniedFunctions"];
                // DeniedFunctions is stored as the element's inner text, unparsed.
                if (denied != null)
                    deniedFuncs = denied.InnerText;

                string contPath = elem.GetAttribute("ContainerPath");

                sb.AppendFormat(
                    "INSERT INTO {0} (ModuleID, PaneName, [Order], TitleTextID, ModuleType, FunctionModuleID, DeniedFunctions, ContainerPath) VALUES ({1}, {2}, {3}, {4}, {5}, {6}, {7}, {8})\n",
                    modTableName, SqlHelper.MakeSQLValue(pID), SqlHelper.MakeSQLValue(pane),
                    SqlHelper.MakeSQLValue(orderID),
                    SqlHelper.MakeSQLValue(titleText), SqlHelper.MakeSQLValue(modType),
                    SqlHelper.MakeSQLValue(funcModuleID), SqlHelper.MakeSQLValue(deniedFuncs),
                    SqlHelper.MakeSQLValue(contPath));

                for (int j = 0; j < elem.ChildNodes.Count; j++)
                {
                    XmlElement fEl = elem.ChildNodes[j] as XmlElement;
                    if (fEl == null || !fEl.Name.Equals("ModuleDefinition"))
                        continue;

                    // Order is passed as text. A missing Default is written as the literal 0, and
                    // a missing SoleView as NULL.
                    sb.AppendFormat(
                        "INSERT INTO {0}(ModuleID, FunctionID, [Order], [Default], [SoleView]) VALUES ({1}, {2}, {3}, {4}, {5})\n",
                        modDefTableName,
                        SqlHelper.MakeSQLValue(pID), SqlHelper.MakeSQLValue(fEl.GetAttribute("FunctionID")),
                        SqlHelper.MakeSQLValue(fEl.GetAttribute("Order")),
                        fEl.HasAttribute("Default")
                            ? SqlHelper.MakeSQLValue(Tools.StringToBool(fEl.GetAttribute("Default")))
                            : "0",
                        fEl.HasAttribute("SoleView")
                            ? SqlHelper.MakeSQLValue(Tools.StringToBool(fEl.GetAttribute("SoleView")))
                            : "NULL");
                }
            }

            execQuery(sb);
        }

        /// <summary>
        /// Always checks the folder for FunctionModule.Undefined, and also checks the shop and help
        /// desk folders when their core licence functions are allowed.
        /// </summary>
        void checkTemplatesDir(string templatesDir, Install DPortalInstall)
        {
            checkTemplatesDir(FunctionModule.Undefined, templatesDir, DPortalInstall);
            if (PortalController.Security.CheckAllowedFunction("Shop.Core"))
                checkTemplatesDir(FunctionModule.Shop, templatesDir, DPortalInstall);
            if (PortalController.Security.CheckAllowedFunction("HelpDesk.Core"))
                checkTemplatesDir(FunctionModule.HelpDesk, templatesDir, DPortalInstall);
        }

        /// <summary>
        /// Joins the module's template directory with templatesDir and checks that the folder
        /// exists, either as a directory entry in the package zip or on disk. With a template
        /// directory of, for example, "~/Templates/" and templatesDir "Blue", the zip must list
        /// "Templates/Blue/". An empty templatesDir skips the check.
        /// </summary>
        void checkTemplatesDir(FunctionModule functionModule, string templatesDir, Install DPortalInstall)
        {
            if (!string.IsNullOrEmpty(templatesDir))
            {
                string checkPath = string.Format("{0}{1}", PortalController.Settings.GetTemplatesDirectory(functionModule), templatesDir);
                if (DPortalInstall != null)
                {
                    // Zip entries have no "~/" prefix and folder entries end with a slash, so the
                    // path is normalized to that form before the lookup.
                    if (checkPath.StartsWith("~/"))
                        checkPath = checkPath.Remove(0, 2);
                    checkPath = VirtualPathUtility.AppendTrailingSlash(checkPath);
                    string[] entries = DPortalInstall.GetAllZipDirEntries();

                    bool ok = false;
                    if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(entries))
                    {
                        ok = Array.IndexOf(entries, checkPath) > -1;
                    }

                    if (!ok)
                        throw new Exception(string.Format("Templates directory {0} not found in {1}", templatesDir,
                            Path.GetFileName(DPortalInstall.ZipFileName)));
                }
                else
                {
                    if (!Directory.Exists(HostingEnvironment.MapPath(checkPath)))
                    {
                        // The error message shows the path without its "~/" prefix.
                        if (checkPath.StartsWith("~/"))
                            checkPath = checkPath.Remove(0, 2);
                        throw
                            new Exception(string.Format("Templates directory not found: {0}",
                                checkPath));
                    }
                }
            }
        }

        /// <summary>
        /// Collects the PaneName of every PaneModule and checks those names against the controls of
        /// the skin currently configured in SkinSrc.
        /// </summary>
        void checkPanes(XmlNodeList modules)
        {
            var panes = new List<string>();
            for (int i = 0; i < modules.Count; i++)
            {
                XmlElement elem = modules[i] as XmlElement;
                if (elem == null || !elem.Name.Equals("PaneModule"))
                    continue;

                string pane = elem.GetAttribute("PaneName");
                panes.Add(pane);
            }

            checkPanes(panes);
        }

        /// <summary>
        /// Removes each requested pane that matches a skin pane name, ignoring case, and throws
        /// listing whatever remains. The loop runs backwards so RemoveAt does not shift entries
        /// that have not been checked yet.
        /// </summary>
        void checkPanes(XmlNodeList modules, IList<string> skinPanes)
        {
            var panes = new List<string>();
            for (int i = 0; i < modules.Count; i++)
            {
                XmlElement elem = modules[i] as XmlElement;
                if (elem == null || !elem.Name.Equals("PaneModule"))
                    continue;

                string pane = elem.GetAttribute("PaneName");
                panes.Add(pane);
            }

            for (int i = panes.Count - 1; i >= 0; i--)
            {
                var pane = panes[i];
                for (int l = 0; l < skinPanes.Count; l++)
                {
                    var sp = skinPanes[l];
                    if (sp.Equals(pane, StringComparison.InvariantCultureIgnoreCase))
                    {
                        panes.RemoveAt(i);
                        break;
                    }
                }
            }

            if (panes.Count > 0)
            {
                throw new Exception("These Panes are used in QI definition, but not found in Skin: " + string.Join(", ", panes.ToArray()));
            }
        }

        List<Control> getSkinControls()
        {
            return getSkinControls(PortalController.Configuration.GetConfigurationValue("SkinSrc"));
        }

        /// <summary>
        /// Loads the skin user control and gathers, recursively, the controls whose ID ends in
        /// "Pane"; checkPanes compares against their IDs.
        /// </summary>
        List<Control> getSkinControls(string skinSrc)
        {
            FileInfo fi = new FileInfo(HostingEnvironment.MapPath(skinSrc));
            List<Control> controls = new List<Control>();
            Control skin = new UserControl().LoadControl(skinSrc);
            Utils.FindControlsByIDEnding(skin, "Pane", controls, true, true);
            return controls;
        }

        void checkPanes(List<string> panes)
        {
            checkPanes(getSkinControls(), panes);
        }

        /// <summary>
        /// Finds pane names in skin markup. The lookahead allows the id attribute anywhere inside
        /// the tag, so &lt;div class="x" id="LeftPane"&gt; yields "LeftPane". IDs not ending in
        /// "Pane" (ignoring case) are dropped.
        /// </summary>
        void checkPanes(XmlNodeList modules, string skinContent)
        {
            var panes = new List<string>();
            var pattern = "<[a-zA-Z]*(?=[^>]*id=\"([a-zA-Z0-9\\-_]*)\")[^>]*>";
            var matches = System.Text.RegularExpressions.Regex.Matches(skinContent, pattern);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                if (!match.Groups[1].Value.EndsWith("Pane", StringComparison.InvariantCultureIgnoreCase))
                    continue;
                panes.Add(match.Groups[1].Value);
            }

            checkPanes(modules, panes);
        }

        /// <summary>
        /// Finds pane names in an HTML template. Because ".*" is greedy and does not cross line
        /// breaks, only the first marker on a line is found when a line holds several.
        /// </summary>
        void checkTemplatePanes(XmlNodeList modules, string skinContent)
        {
            var panes = new List<string>();
            //  [pane::id=DefaultPane startmarker=1,3-flag]
            var pattern = "\\[(?i:pane)::id=([a-zA-Z0-9\\-_]*).*\\]";
            var matches = System.Text.RegularExpressions.Regex.Matches(skinContent, pattern);
            foreach (System.Text.RegularExpressions.Match match in matches)
            {
                if (!match.Groups[1].Value.EndsWith("Pane", StringComparison.InvariantCultureIgnoreCase))
                    continue;
                panes.Add(match.Groups[1].Value);
            }

            checkPanes(modules, panes);
        }

        /// <summary>
        /// Same check as the XML-based overload, but against control IDs loaded from the configured
        /// skin.
        /// </summary>
        void checkPanes(List<Control> skinControls, List<string> panes)
        {
            for (int i = panes.Count - 1; i >= 0; i--)
            {
                var pane = panes[i];
                for (int l = 0; l < skinControls.Count; l++)
                {
                    var sc = skinControls[l];
                    if (pane.Equals(sc.ID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        panes.RemoveAt(i);
                        break;
                    }
                }
            }

            if (panes.Count > 0)
            {
                throw new Exception("These Panes are used in QI definition, but not found in Skin: " + string.Join(", ", panes.ToArray()));
            }
        }

        /// <summary>
        /// Case-insensitive lookup of one pane name among the skin controls.
        /// </summary>
        bool checkPane(List<Control> skinControls, string paneName)
        {
            for (int i = 0; i < skinControls.Count; i++)
            {
                var sc = skinControls[i];
                if (paneName.Equals(sc.ID, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        void deleteAllModuleDefinitions()
        {
            PortalController.WebPage.DeleteAllModules();
        }

        /// <summary>
        /// Builds function entities from every Function element under the given element at any
        /// depth, since GetElementsByTagName searches all descendants. IC, U and FunctionID are
        /// required. Text fields stay null when absent, and numeric and boolean flags default to 0
        /// or false.
        /// </summary>
        List<IQIFunction> getFunctions(XmlElement functionsElem)
        {
            XmlNodeList funcs = functionsElem.GetElementsByTagName("Function");

            var lstFuncs = new List<IQIFunction>();
            for (int i = 0; i < funcs.Count; i++)
            {
                XmlElement funcElem = funcs[i] as XmlElement;
                IQIFunction func = new QIFunction();
                func.IC = long.Parse(funcElem.GetAttribute("IC"));
                func.U = int.Parse(funcElem.GetAttribute("U"));
                func.FunctionID = funcElem.GetAttribute("FunctionID");
                func.Name = getAttribute(funcElem, "Name");
                func.ShortName = getAttribute(funcElem, "ShortName");
                func.ShortDescription = getAttribute(funcElem, "ShortDescription");
                if (funcElem.HasAttribute("ProgramType"))
                    func.ProgramType = int.Parse(funcElem.GetAttribute("ProgramType"));
                else
                    func.ProgramType = 0;
                if (funcElem.HasAttribute("SystemFunction"))
                    func.SystemFunction = Tools.StringToBool(funcElem.GetAttribute("SystemFunction"));
                else
                    func.SystemFunction = false;
                if (funcElem.HasAttribute("ISLoginRequired"))
                    func.ISLoginRequired = Tools.StringToBool(funcElem.GetAttribute("ISLoginRequired"));
                else
                    func.ISLoginRequired = false;
                if (funcElem.HasAttribute("FunctionType"))
                    func.FunctionType = int.Parse(funcElem.GetAttribute("FunctionType"));
                else
                    func.FunctionType = 0;
                if (funcElem.HasAttribute("FunctionModuleID"))
                    func.FunctionModuleID =
                        PortalController.Functions.GetFunctionModuleID(funcElem.GetAttribute("FunctionModuleID"));
                func.TextID = getAttribute(funcElem, "TextID");
                func.Keywords = getAttribute(funcElem, "Keywords");
                if (funcElem.HasAttribute("FormIC"))
                {
                    // FormU is read only together with FormIC and must then be present as an
                    // integer.
                    func.FormIC = long.Parse(funcElem.GetAttribute("FormIC"));
                    func.FormU = int.Parse(funcElem.GetAttribute("FormU"));
                }

                XmlElement descElem = funcElem["Description"];
                if (descElem != null)
                    func.Description = descElem.InnerText;
                lstFuncs.Add(func);
            }

            return lstFuncs;
        }

        void setFunctions(XmlElement functionsElem)
        {
            var funcs = getFunctions(functionsElem);
            setFunctions(funcs);
        }

        /// <summary>
        /// Removes every stored function before saving, so the list fully replaces them; an empty
        /// list leaves none.
        /// </summary>
        void setFunctions(List<IQIFunction> list)
        {
            removeAllFunctions();
            if (list.Count > 0)
            {
                IEntity[] values = list.ToArray();
                EntityHelper.SaveEntities(values);
            }
        }

        /// <summary>
        /// Checks that each ModuleDefinition refers to a function in the parsed list and that the
        /// function's control or template file exists. Problems are appended to err as separate
        /// lines. Files inside the package zip count as present. Disk checks can be turned off with
        /// PortalInit.CheckForFileExistence, which defaults to "1".
        /// </summary>
        void checkFunctions(List<IQIFunction> functions, XmlNodeList modules, string templatesDir, Install DPortalInstall, ref string err)
        {
            //provadet overeni existence funkci?
            bool checkFuncs = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null,
                "PortalInit.CheckForFileExistence", "1"));
            for (int i = 0; i < modules.Count; i++)
            {
                XmlElement elem = modules[i] as XmlElement;
                if (elem == null || !elem.Name.Equals("PaneModule"))
                    continue;

                for (int j = 0; j < elem.ChildNodes.Count; j++)
                {
                    XmlElement fEl = elem.ChildNodes[j] as XmlElement;
                    if (fEl == null || !fEl.Name.Equals("ModuleDefinition"))
                        continue;

                    string funcID = fEl.GetAttribute("FunctionID");

                    IQIFunction func = null;
                    for (int k = 0; k < functions.Count; k++)
                    {
                        IQIFunction fe = functions[k];
                        // FunctionIDs are matched exactly, with case respected.
                        if (funcID.Equals(fe.FunctionID))
                        {
                            func = fe;
                            break;
                        }
                    }

                    if (func == null)
                    {
                        err += string.Format("Function {0} not found in definition.\n", funcID);
                    }
                    else
                    {
                        if (func.FunctionType < 2)
                            return;
                        if (func.ProgramType == 0)
                        {
                            // ProgramType 0 needs a user control named after the function, for
                            // example "Basket.ascx" in the function's controls directory.
                            string ctl = func.FunctionID + ".ascx";
                            bool onlyInDPortal = false;
                            if (DPortalInstall != null)
                            {
                                string c = PortalController.Settings.GetControlsDirectory(func) + ctl;
                                if (c.StartsWith("~/"))
                                    c = c.Remove(0, 2);
                                onlyInDPortal = Array.IndexOf(DPortalInstall.GetAllZipFileEntries(), c) > -1;
                            }

                            if (!onlyInDPortal && checkFuncs)
                            {
                                if (
                                    !File.Exists(
                                        HostingEnvironment.MapPath(
                                            PortalController.Settings.GetControlsDirectory(func) + ctl)))
                                {
                                    err += string.Format("Control {0} not found.\n",
                                        PortalController.Settings.GetControlsDirectory(func) + ctl);
                                }
                            }
                        }
                        else if (func.ProgramType == 1)
                        {
                            // ProgramType 1 needs an HTML template. A copy in the templatesDir
                            // subfolder is looked for first, then one in the templates root;
                            // either satisfies the check.
                            string html = func.FunctionID + ".htm";

                            string htmlTd = html;
                            if (!string.IsNullOrEmpty(templatesDir))
                                htmlTd = templatesDir + "/" + html;

                            bool onlyInDPortal = false;
                            if (DPortalInstall != null)
                            {
                                string c = PortalController.Settings.GetTemplatesDirectory(func) + htmlTd;
                                if (c.StartsWith("~/"))
                                    c = c.Remove(0, 2);
                                onlyInDPortal = Array.IndexOf(DPortalInstall.GetAllZipFileEntries(), c) > -1;
                                if (!onlyInDPortal)
                                {
                                    c = PortalController.Settings.GetTemplatesDirectory(func) + html;
                                    if (c.StartsWith("~/"))
                                        c = c.Remove(0, 2);
                                    onlyInDPortal = Array.IndexOf(DPortalInstall.GetAllZipFileEntries(), c) > -1;
                                }
                            }

                            if (!onlyInDPortal && checkFuncs)
                            {
                                if (
                                    !File.Exists(
                                        HostingEnvironment.MapPath(
                                            PortalController.Settings.GetTemplatesDirectory(func) + htmlTd)))
                                {
                                    if (
                                        !File.Exists(
                                            HostingEnvironment.MapPath(
                                                PortalController.Settings.GetTemplatesDirectory(func) + html)))
                                    {
                                        err += string.Format("Template {0} not found.\n",
                                            PortalController.Settings.GetTemplatesDirectory(func) + html);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites SiteUrls.config. Previously generated rules, marked with qi:Function="true",
        /// are removed, and a new rule is added for each function of FunctionType 3. Because each
        /// new rule is inserted directly after the qi:FunctionRules marker, functions A then B end
        /// up in the order B, A. A missing file is logged and the method returns.
        /// </summary>
        void updateSiteUrls(List<IQIFunction> functions)
        {
            var doc = new XmlDocument();
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("qi", "urn:com-dralerel-portal");
            string webUrl = HostingEnvironment.MapPath("~/SiteUrls.config");
            if (!File.Exists(webUrl))
            {
                PortalController.Logging.LogItem(LogItemTypes.Error, "PortalInit", null,
                    "SiteUrls.config not found!", null);
                return;
            }

            doc.Load(webUrl);
            XmlNodeList xRemoveNodes = doc.SelectNodes("/RewriterConfig/Rules/RewriterRule[@qi:Function=\"true\"]", ns);
            if (xRemoveNodes != null)
            {
                foreach (XmlElement xRNode in xRemoveNodes)
                {
                    xRNode.ParentNode.RemoveChild(xRNode);
                }
            }

            if (functions != null && functions.Count > 0)
            {
                XmlElement xRules = doc.SelectSingleNode("/RewriterConfig/Rules/qi:FunctionRules", ns) as XmlElement;
                XmlElement xParent = doc.SelectSingleNode("/RewriterConfig/Rules", ns) as XmlElement;
                for (var i = 0; i < functions.Count; i++)
                {
                    var f = functions[i];
                    if (f.FunctionType != 3)
                        continue;

                    XmlElement xRule = doc.CreateElement("RewriterRule");
                    xRule.SetAttribute("Function", "urn:com-dralerel-portal", "true");
                    XmlElement xLookup = doc.CreateElement("LookFor");
                    // The pattern matches "<web name>.aspx" at the end of any path, followed by
                    // any text, before a query string.
                    xLookup.InnerText = string.Format("[^?]*/{0}.aspx(.*)", Utils.CreateWebName(f.Name, "default"));
                    XmlElement xSendTo = doc.CreateElement("SendTo");
                    // Functions with ProgramType 2 are routed by their numeric key pair; all
                    // others by FunctionID as the action name.
                    if (f.FunctionType == 3 && f.ProgramType == 2)
                    {
                        xSendTo.InnerText = string.Format(
                            "~/Default.aspx?QIShopAction=Function&FunctionIC={0}&FunctionU={1}", f.IC, f.U);
                    }
                    else
                    {
                        xSendTo.InnerText = string.Format(
                            "~/Default.aspx?QIShopAction={0}", f.FunctionID);
                    }

                    xRule.AppendChild(xLookup);
                    xRule.AppendChild(xSendTo);
                    if (xRules != null)
                        xParent.InsertAfter(xRule, xRules);
                    else
                        xParent.AppendChild(xRule);
                }
            }

            // The file is saved in place as UTF-8, indented with one tab per level.
            using (XmlTextWriter writer = new XmlTextWriter(webUrl, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.IndentChar = '\t';
                writer.Indentation = 1;
                doc.Save(writer);
                writer.Close();
            }
        }

        /// <summary>
        /// Regenerates robots.txt. Lines are copied up to and including the first "#QIRules" line.
        /// Each "Disallow:" line for an .aspx page whose name is a known function is then
        /// re-emitted with that function's web name. Lines from user_robots.txt not already present
        /// follow, then a Sitemap line, and the result overwrites robots.txt. Nothing happens if
        /// robots.txt does not exist.
        /// </summary>
        void updateRobotsTxt(List<IQIFunction> functions)
        {
            var robotsTxtPath = HostingEnvironment.MapPath("~/robots.txt");
            if (!File.Exists(robotsTxtPath))
                return;

            string nRobotsTxt = robotsTxtPath;
            var lines = new List<string>();
            string[] lns = File.ReadAllLines(robotsTxtPath);
            // prochazet robots.txt, kopirovat do defaultniho (bez QIRules) a na konec pridat verejne funkce (tzn. zachovat user sekci, prepsat systemove)
            // nazvy systemovych funkci si zaznamenat a vzus zapasovat do novych verejnych funkci
            var systemFuncs = new List<(string fileName, string parameters)>();
            for (int i = 0; i < lns.Length; i++)
            {
                string ln = lns[i];
                if (ln == null)
                    continue;

                lines.Add(ln);
                if (ln.StartsWith("Disallow:", StringComparison.InvariantCultureIgnoreCase)
                    && ln.IndexOf(".aspx", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    // Substring(9) skips the nine characters of "Disallow:". For "Disallow:
                    // /Basket.aspx?x=1" the file name is "Basket" and the parameters are "?x=1".
                    var fileName = Path.GetFileNameWithoutExtension(ln.Substring(9).Trim());
                    string parameters = "";
                    var ix = ln.IndexOf("?", StringComparison.InvariantCultureIgnoreCase);
                    if (ix > -1)
                        parameters = ln.Substring(ix).Trim();
                    if (!string.IsNullOrEmpty(fileName))
                    {
                        systemFuncs.Add((fileName, parameters));
                    }
                }

                if (ln.StartsWith("#QIRules"))
                {
                    break;
                }
            }

            if (functions != null && functions.Count > 0)
            {
                for (var i = 0; i < systemFuncs.Count; i++)
                {
                    (string fileName, string parameters) item = systemFuncs[i];
                    // Looked up before PortalInit clears PortalController.Functions, so functions
                    // resolve against the state held at that point.
                    IQIFunction func = PortalController.Functions.GetFunction(item.fileName);
                    if (func == null)
                        continue;
                    var fn = Utils.CreateWebName(func.Name, null);
                    if (fn == null)
                        continue;

                    // Parameters found on the original line are carried over, for example
                    // "Disallow: /<web name>.aspx?x=1".
                    var ln = string.IsNullOrEmpty(item.parameters)
                        ? "Disallow: /" + fn + ".aspx"
                        : "Disallow: /" + fn + ".aspx" + item.parameters;
                    lines.Add(ln);
                }
            }

            robotsTxtPath = HostingEnvironment.MapPath("~/user_robots.txt");
            if (File.Exists(robotsTxtPath))
            {
                lns = File.ReadAllLines(robotsTxtPath);
                // Lines from the user file are skipped when an identical line is already in the
                // output.
                var lns2 = lns.Where(x => lines.IndexOf(x) == -1);
                lines.AddRange(lns2);
            }
            // The Sitemap line is added on every run, pointing at SiteMap.xml under the
            // application path.
            lines.Add("Sitemap: " + PortalController.Settings.ApplicationPath + "SiteMap.xml");

            File.WriteAllLines(nRobotsTxt, lines.ToArray());
        }

        void removeAllFunctions()
        {
            EntityHelper.RemoveAllEntities<IQIFunction>();
        }

        /// <summary>
        /// Same rule as getAttr: null for an absent attribute, otherwise its value, which may be
        /// empty.
        /// </summary>
        string getAttribute(XmlElement elem, string attrName)
        {
            if (elem.HasAttribute(attrName))
                return elem.GetAttribute(attrName);
            return null;
        }

        /// <summary>
        /// Wraps any exception in a server-side fault. The message goes both into the fault string
        /// and into a SOAP detail element, and the service namespace is used as the actor. An
        /// existing SoapException is returned unchanged.
        /// </summary>
        SoapException createSoapException(Exception ex)
        {
            if (ex is SoapException)
                return ex as SoapException;

            XmlDocument doc = new XmlDocument();
            XmlNode detailNode = doc.CreateNode(XmlNodeType.Element, SoapException.DetailElementName.Name,
                SoapException.DetailElementName.Namespace);
            detailNode.InnerText = ex.Message;
            return new SoapException(ex.Message, SoapException.ServerFaultCode,
                "urn:com-dralerel-portal", detailNode);
        }
    }
}
