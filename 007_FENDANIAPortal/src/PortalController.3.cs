/*
 * Registers client-side scripts, stylesheets and inline start-up code for portal pages, and also
 * loads and deletes the portal's module layout from the database. Script includes go into a
 * per-request registry kept in the current request's Items under a fixed key, so a name registered
 * once in a request is not registered again. Most register methods try a minified or versioned
 * file first and fall back to another file name, or to a public CDN for Bootstrap, when the first
 * registration call returns false. Several methods are gated by configuration values, by allowed
 * functions or by files existing on disk. readModules fills the static _modules and _allPanes
 * lists that GetAllPanes exposes, so it must run before GetAllPanes.
 */
using System;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Hosting;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Caching;
using System.Data.Common;

using Newtonsoft.Json;

using HtmlAgilityPack;
using System.Data.Sql;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
    public partial class PortalController : IDisposable
    {
        public static partial class WebPage
        {
            #region Client script includes

            /// <summary>
            /// Registrará načítání skriptu jednou za dobu trvání current request.
            /// </summary>
            /// <param name="page"></param>
            /// <param name="scriptName"></param>
            /// <param name="useDebugScripts"></param>
            /// <returns>true, pokud byl skript zaregistrován, jinak false</returns>
            public static bool RegisterScriptInclude(FunctionModule module, System.Web.UI.Page page, string regName, bool useDebugScripts, string scriptName, string scriptNameDebug, Version bsVersion)
            {
                // With no Bootstrap version this is a plain call to the six-argument overload.
                // With a version it tries up to three file names built from that version. The
                // first call that returns true ends the chain, because || short-circuits.
                if (bsVersion == null)
                {
                    return RegisterScriptInclude(module, page, regName, useDebugScripts, scriptName, scriptNameDebug);
                }
                else
                {
                    // The ".js" suffix is cut off so the ".bs…" part can go before it. Both names
                    // must be non-null, since EndsWith is called on each of them.
                    if (scriptName.EndsWith(".js")) scriptName = scriptName.Substring(0, scriptName.Length - 3);
                    if (scriptNameDebug.EndsWith(".js")) scriptNameDebug = scriptNameDebug.Substring(0, scriptNameDebug.Length - 3);
                    // Worked example: scriptName "QIHelpDesk.grid.min.js" with version 4.1 is
                    // tried as "QIHelpDesk.grid.min.bs4.1.js", then "QIHelpDesk.grid.min.bs4.js",
                    // then "QIHelpDesk.grid.min.bs.js". The debug name is built the same way in
                    // parallel.
                    bool result =
                    RegisterScriptInclude(module, page, regName, useDebugScripts, scriptName + ".bs" + bsVersion.ToString() + ".js", scriptNameDebug + ".bs" + bsVersion.ToString() + ".js")
                    ||
                    RegisterScriptInclude(module, page, regName, useDebugScripts, scriptName + ".bs" + bsVersion.Major.ToString() + ".js", scriptNameDebug + ".bs" + bsVersion.Major.ToString() + ".js")
                    ||
                    RegisterScriptInclude(module, page, regName, useDebugScripts, scriptName + ".bs.js", scriptNameDebug + ".bs.js");
                    // True means one of the three version-specific names was registered. The
                    // unversioned original name is never tried in this branch.
                    return result;
                }
            }


            /// <summary>
            /// Test whether script was already registered. Used to prevent double registration of the same script.
            /// </summary>
            /// <param name="regName"></param>
            /// <returns></returns>
            public static bool IsScriptIncludeRegistered(string regName)
            {
                // Reads the same per-request registry that the register and remove methods use, so
                // the answer holds only for the current request.
                NameValueCollection scriptRegistry = GetRegisteredIncludeScripts();
                // NameValueCollection returns null for a missing key, so any name that is present
                // counts as registered.
                return scriptRegistry[regName] != null;
            }

            public static void RemoveScriptInclude(string regName)
            {
                // Removing a name that is not present does nothing. After removal, a later
                // register call for the same name can add it again in this request.
                NameValueCollection scriptRegistry = GetRegisteredIncludeScripts();
                scriptRegistry.Remove(regName);
            }

            /// <summary>
            /// Returns script registry - name, script URL
            /// </summary>
            /// <returns></returns>
            public static NameValueCollection GetRegisteredIncludeScripts()
            {
                // When there is no request context, a new empty collection is returned and not
                // stored anywhere. Anything added to it is lost, and IsScriptIncludeRegistered
                // will report false.
                if (HttpCallContext.Current == null || HttpCallContext.Current.Items == null)
                {
                    return new System.Collections.Specialized.NameValueCollection();
                }
                // The registry is created on first use and kept in Items for the rest of the
                // request.
                NameValueCollection scripts = HttpCallContext.Current.Items["System.ClientIncludeScripts"] as NameValueCollection;
                if (scripts == null)
                {
                    // Double-checked creation: Items is locked and read a second time, so two
                    // threads sharing the request cannot each store a separate collection and lose
                    // registrations.
                    lock (HttpCallContext.Current.Items)
                    {
                        scripts = HttpCallContext.Current.Items["System.ClientIncludeScripts"] as NameValueCollection;
                        if (scripts == null)
                        {
                            scripts = new System.Collections.Specialized.NameValueCollection();
                            HttpCallContext.Current.Items["System.ClientIncludeScripts"] = scripts;
                        }
                    }
                }
                return scripts;
            }

            public static bool UseDebugScripts
            {
                get
                {
                    // Read from configuration on every access with a default of "false". Callers
                    // cache it in a local when they use it several times.
                    return Configuration.GetConfigurationValue("System", "UseDebugJavaScripts", "false").StringToBool();
                }
            }

            /// <summary>
            /// Adds the cookie consent bar once per request, under the registry name "cookies". It
            /// does so only when at least one tracking or e-commerce key is configured.
            /// </summary>
            public static void RegisterCookieBar(System.Web.UI.Page page)
            {
                if (!IsScriptIncludeRegistered("cookies"))
                {
                    // These five keys are the ones whose scripts can set cookies. If all five are
                    // empty, no bar is shown.
                    bool useAnyScript = !string.IsNullOrEmpty(Configuration.GetConfigurationValue("GATrackID"))
                        || !string.IsNullOrEmpty(Configuration.GetConfigurationValue("GAEcommerceID"))
                        || !string.IsNullOrEmpty(Configuration.GetConfigurationValue("HeurekaEcommerceKey"))
                        || !string.IsNullOrEmpty(Configuration.GetConfigurationValue("HeurekaCustVerifiedKey"))
                        || !string.IsNullOrEmpty(Configuration.GetConfigurationValue("ZboziEcommerceID"));
                    // The "cookies" name is left unregistered here, so a later call in the same
                    // request checks the configuration again.
                    if (!useAnyScript) return;
                    // Options and styles are added only when the include is newly registered. A
                    // failed or repeated registration adds nothing more.
                    if (RegisterScriptInclude(FunctionModule.QIPortal, page, "cookies", "jquery.cookiebar.min.js", "jquery.cookiebar.js"))
                    {
                        string text = "Webové stránky používají k poskytování služeb, personalizaci reklam a analýze návštěvnosti soubory cookie. Informace, jak tyto stránky používáte, jsou sdíleny se společností Google. Souhlasíte s použitím souborů cookies?";
                        // Texts are resolved in layers: the built-in Czech default, then the
                        // translation, then a configuration override. The last non-empty layer
                        // wins, depending on what GetConfigurationValue returns for a missing key.
                        string textTranslated = Globalization.GetText("Text.CookiesInfo", text);
                        textTranslated = Configuration.GetConfigurationValue(null, "CookiesInfo", textTranslated);
                        string acceptText = Globalization.GetText("Text.Accept", "Přijmout");
                        acceptText = Configuration.GetConfigurationValue(null, "CookiesAccept", acceptText);
                        string declineText = Globalization.GetText("Text.Decline", "Odmítnout");
                        declineText = Configuration.GetConfigurationValue(null, "CookiesDecline", declineText);
                        RegisterStyleSheet(FunctionModule.QIPortal, "cookies", "jquery.cookiebar.css");

                        // The value is normalised to the JavaScript literals true or false. For
                        // example, AutoEnableCookies "false" gives autoEnable: false. The default
                        // is true.
                        string autoEnable = Configuration.GetConfigurationValue(null, "AutoEnableCookies", "true").ToBool() ? "true" : "false";

                        // The doubled braces are string.Format escapes for a literal JavaScript
                        // object. The three texts are placed inside single-quoted JavaScript
                        // strings.
                        RegisterDocReadyScript("cookieBarOptions", string.Format("QIPortalAPI.cookieBarOptions = {{ message: '{0}', acceptText: '{1}', declineButton: true, declineText: '{2}', autoEnable: {3} }};\n", textTranslated, acceptText, declineText, autoEnable));
                    }
                }
            }

            /// <summary>
            /// Adds the Tag Manager loader only when GtmId is configured. The ID goes both into a
            /// script constant and into a noscript iframe.
            /// </summary>
            public static void RegisterGTMScripts(System.Web.UI.Page page)
            {
                var GtmId = Configuration.GetConfigurationValue("GtmId");
                if (String.IsNullOrEmpty(GtmId)) return;

                var scriptsDirectory = Settings.GetScriptsDirectory(FunctionModule.QIPortal);
                // ResolveUrl turns an application-relative scripts directory into a client URL
                // that gtm.js can be appended to.
                var resolvedDirectory = page.ResolveUrl(scriptsDirectory);
                LiteralControl script = new LiteralControl(
                    @"<!-- Google Tag Manager -->
                <script type='text/javascript'>const GtmId = '" + GtmId + @"';</script>
                <script type='text/javascript' src='" + resolvedDirectory + @"gtm.js'></script>
                <!-- End Google Tag Manager -->"
                    );

                // Inserted at index 0 so it comes before every other control already in the page
                // header.
                page.Header.Controls.AddAt(0, script);

                // Precondition: the page must contain a server-side HtmlGenericControl with the ID
                // "body". If it is missing, body is null and the AddAt call below throws a
                // NullReferenceException. If the control has another type, the cast throws.
                var body = (HtmlGenericControl)page.FindControl("body");
                var bodyNoScript = new LiteralControl(
                   "<noscript><iframe src='https://www.googletagmanager.com/ns.html?id="
                   + GtmId +
                    "' width='0' style='display:none;visibility:hidden'></iframe></noscript>");

                // Placed first inside the body element, so the noscript fallback comes before the
                // rest of the content.
                body.Controls.AddAt(0, bodyNoScript);

            }


            /// <summary>
            /// Classic Analytics setup. It needs GATrackID and registers one include under the name
            /// "ga".
            /// </summary>
            public static void RegisterGAScripts(System.Web.UI.Page page)
            {
                string GATrackID = Configuration.GetConfigurationValue("GATrackID");
                if (string.IsNullOrEmpty(GATrackID)) return;
                // ga-qi.js is preferred. ga.js is tried under the same name only when the first
                // registration returns false.
                if (!RegisterScriptInclude(FunctionModule.QIPortal, page, "ga", "ga-qi.js"))
                {
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "ga", "ga.js");
                }
                // The init call is guarded separately from the include, so it is queued at most
                // once per request even if the include was already there.
                if (!IsDocReadyScriptRegistered("ga"))
                {
                    string script = string.Format("QIPortalAPI.initializeGA('{0}');\n", GATrackID);
                    RegisterDocReadyScript("ga", script);
                }
            }

            /// <summary>
            /// GA4 variant. It loads the tag script straight from its external URL with the
            /// measurement ID as a query parameter, then queues initializeGA4 with the same ID.
            /// Unlike RegisterGAScripts, the doc-ready script is not checked for an earlier
            /// registration first.
            /// </summary>
            public static void RegisterGA4Scripts(System.Web.UI.Page page)
            {
                string GATrackID = Configuration.GetConfigurationValue("GATrackID");
                if (string.IsNullOrEmpty(GATrackID)) return;
                RegisterScriptInclude("ga4", "https://www.googletagmanager.com/gtag/js?id=" + GATrackID);
                string script = string.Format("QIPortalAPI.initializeGA4('{0}');\n", GATrackID);
                RegisterDocReadyScript("ga4", script);  
            }

            /// <summary>
            /// Each e-commerce integration is switched on by its own configuration key. The three
            /// are independent, so any mix of them can be active.
            /// </summary>
            public static void RegisterEcommerceScripts(System.Web.UI.Page page)
            {
                string GAEcommerceID = Configuration.GetConfigurationValue("GAEcommerceID");
                if (!string.IsNullOrEmpty(GAEcommerceID))
                {
                    // Goes through RegisterGAScripts, which returns early unless GATrackID is also
                    // set. GAEcommerceID alone therefore registers nothing.
                    RegisterGAScripts(page);
                }
                string key = Configuration.GetConfigurationValue("HeurekaEcommerceKey");
                if (!string.IsNullOrEmpty(key))
                {
                    string heurekaCountry = Configuration.GetConfigurationValue("HeurekaCountry");
                    // Only "sk", compared without regard to case, selects the Slovak script. Any
                    // other value, including an empty or missing country, gets the Czech one.
                    if ("sk".Equals(heurekaCountry, StringComparison.InvariantCultureIgnoreCase))
                    {
                        RegisterScriptInclude(FunctionModule.QIShop, page, "heureka", "heurekask.js");
                    }
                    else
                    {
                        RegisterScriptInclude(FunctionModule.QIShop, page, "heureka", "heurekacz.js");
                    }
                }
                key = Configuration.GetConfigurationValue("ZboziEcommerceID");
                if (!string.IsNullOrEmpty(key))
                {
                    RegisterScriptInclude(FunctionModule.QIShop, page, "zbozicz", "zbozi.js");
                }
            }

            /// <summary>
            /// jquery.min.js or jquery.js is preferred. The versioned 1.11.0 files are the fallback
            /// under the same registry name "jquery".
            /// </summary>
            public static void RegisterJQueryScripts(System.Web.UI.Page page)
            {
                bool useDebugScripts = UseDebugScripts;
                if (!RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery", useDebugScripts, "jquery.min.js", "jquery.js"))
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery", useDebugScripts, "jquery-1.11.0.min.js", "jquery-1.11.0.js");
                // The lazy-image plugin uses the overload without a debug flag.
                if (RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.unveil", "jquery.unveil.min.js", "jquery.unveil.js"))
                {
                    // Runs only when unveil was newly registered. The 150 is passed to unveil for
                    // every img element.
                    RegisterDocReadyScript("jquery.unveil", "$('img').unveil(150);\n");
                }
            }

            /// <summary>
            /// Registers jQuery UI with its stylesheet, the JSON and history plugins, and currency
            /// formatting. Each has an unversioned name first and a versioned fallback under the
            /// same registry name.
            /// </summary>
            public static void RegisterJQueryUIScripts(System.Web.UI.Page page)
            {
                bool useDebugScripts = UseDebugScripts;
                if (!RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery-ui", useDebugScripts, "jquery-ui.min.js", "jquery-ui.js"))
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery-ui", useDebugScripts, "jquery-ui-1.10.2.custom.min.js", "jquery-ui-1.10.2.custom.js");
                // The last argument false is passed the same way in every stylesheet call in this
                // file.
                if (!RegisterStyleSheet(FunctionModule.QIPortal, page, "jquery-ui", "jquery-ui.min.css", "jquery-ui.css", false))
                    RegisterStyleSheet(FunctionModule.QIPortal, page, "jquery-ui", "jquery-ui-1.10.2.custom.min.css", "jquery-ui-1.10.2.custom.css", false);
                if (!RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.json", useDebugScripts, "jquery.json.min.js", "jquery.json.js"))
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.json", useDebugScripts, "jquery.json-2.4.min.js", "jquery.json-2.4.js");
                RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.history", useDebugScripts, "jquery.history.min.js", "jquery.history.js");
                if (!RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.formatCurrency", "jquery.formatCurrency.min.js", "jquery.formatCurrency.js"))
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.formatCurrency", "jquery.formatCurrency-1.4.0.min.js", "jquery.formatCurrency-1.4.0.js");
            }

            /// <summary>
            /// Unregistruje bootstrap scripty, pokud je konfigurany nepouzivat
            /// </summary>
            public static void UnregisterBootstrapIfRequested()
            {
                // When system Bootstrap is turned off, the "bootstrap" name is taken out of both
                // the script and stylesheet registries, whoever added it.
                if (!Settings.UseSystemBootstrap)
                {
                    RemoveScriptInclude("bootstrap");
                    RemoveStyleSheet("bootstrap");
                }
            }



            /// <summary>
            /// Registers Bootstrap for versions 3 and up, trying in order: a full-version file, a
            /// major-version file, the unversioned file, and finally the public Bootstrap CDN. For
            /// the QIWebForms module, only Bootstrap 4 is kept.
            /// </summary>
            public static void RegisterBootstrapScripts(System.Web.UI.Page page)
            {
                // Returns at once when system Bootstrap is disabled, matching
                // UnregisterBootstrapIfRequested.
                if (!Settings.UseSystemBootstrap) return; // jiz unregistrovano
                // The current function module decides whether the QIWebForms Bootstrap-4-only rule
                // below applies.
                FunctionModule functionModule = PortalController.Functions.GetCurrentFunctionModule();
                string scriptName = "bootstrap";
                Version version = PortalController.Settings.BootstrapVersion;
                // Nothing is registered when no version is configured, when the major version is
                // below 3, or when "bootstrap" is already in the registry.
                if (version != null && version.Major >= 3 && !IsScriptIncludeRegistered(scriptName))
                {
                    // First tier uses the full version string. For example, version 4.3 gives
                    // "bootstrap4.3.min.js" and "bootstrap4.3.js".
                    if (RegisterScriptInclude(FunctionModule.QIPortal, page, scriptName, UseDebugScripts, string.Format("bootstrap{0}.min.js", version), string.Format("bootstrap{0}.js", version)))
                    {
                        // For QIWebForms with a major version other than 4, the include that was
                        // just added is removed again and no stylesheet is added.
                        if (functionModule == FunctionModule.QIWebForms && version.Major != 4)
                        {   //Pokud neni registrovano bootstrap.js verze 4, tak bootstrap uz explicitne nejde registrovat, pokud neni = 4
                            // Removing the name also lets a later call in the same request try
                            // again.
                            RemoveScriptInclude(scriptName);
                        }
                        else if (!RegisterStyleSheet(FunctionModule.QIPortal, page, scriptName, string.Format("bootstrap{0}.min.css", version), string.Format("bootstrap{0}.css", version), false))
                            RegisterStyleSheet(FunctionModule.QIPortal, page, scriptName, "bootstrap.min.css", "bootstrap.css", false);
                    }
                    else if (RegisterScriptInclude(FunctionModule.QIPortal, page, scriptName, UseDebugScripts, string.Format("bootstrap{0}.min.js", version.Major), string.Format("bootstrap{0}.js", version.Major)))
                    {
                        // Second tier, the same rule with major-only names. For example, version
                        // 4.3 gives "bootstrap4.min.js".
                        if (functionModule == FunctionModule.QIWebForms && version.Major != 4)
                        {   //Pokud neni registrovano bootstrap.js verze 4, tak bootstrap uz explicitne nejde registrovat, pokud neni = 4
                            RemoveScriptInclude(scriptName);
                        }
                        else if (!RegisterStyleSheet(FunctionModule.QIPortal, page, scriptName, string.Format("bootstrap{0}.min.css", version.Major), string.Format("bootstrap{0}.css", version.Major), false))
                            RegisterStyleSheet(FunctionModule.QIPortal, page, scriptName, "bootstrap.min.css", "bootstrap.css", false);
                    }
                    else
                    {
                        // Third tier: the unversioned local file. Its actual version cannot be
                        // read from the name, so for QIWebForms the file itself is checked.
                        if (RegisterScriptInclude(FunctionModule.QIPortal, page, scriptName, UseDebugScripts, "bootstrap.min.js", "bootstrap.js"))
                        {
                            if (functionModule == FunctionModule.QIWebForms)
                            {   //Pokud neni registrovano bootstrap.js verze 4, tak bootstrap uz explicitne nejde registrovat
                                bool is_for_4 = true;
                                // The minified file is read if it exists, otherwise bootstrap.js,
                                // both from the QIPortal scripts directory.
                                string webFormsPath = HostingEnvironment.MapPath(Settings.GetScriptsDirectory(FunctionModule.QIPortal));
                                string systemBootstrapPath = webFormsPath + (File.Exists(webFormsPath + "bootstrap.min.js") ? "bootstrap.min.js" : "bootstrap.js");
                                // File.ReadLines streams the file. Lines are matched against
                                // _bsRegex, and a match whose first group is not "4" ends the
                                // scan.
                                foreach (var line in File.ReadLines(systemBootstrapPath))
                                {
                                    MatchCollection bsMatch = _bsRegex.Matches(line);
                                    if (bsMatch.Count > 0)
                                    {
                                        // A match of "4" does not stop the loop, so a later match
                                        // with another value still clears the flag. If no line
                                        // matches at all, the file is treated as Bootstrap 4.
                                        if (bsMatch[0].Groups[1].Value != "4") // System bootstrap is not bootstrap 4, remove it
                                        {
                                            is_for_4 = false;
                                            break;
                                        }
                                    }
                                }
                                if (!is_for_4)
                                {
                                    RemoveScriptInclude(scriptName);
                                    // Returns without adding a stylesheet, so no Bootstrap files
                                    // stay registered for this page.
                                    return;
                                }
                            }
                            RegisterStyleSheet(FunctionModule.QIPortal, page, scriptName, "bootstrap.min.css", "bootstrap.css", false);
                        }
                        else
                        {
                            // Last tier: no local file registered. The scheme-relative CDN base
                            // makes the URL follow the page's http or https.
                            string bootstrapCDN = "//stackpath.bootstrapcdn.com/bootstrap";
                            // With a minor part, version.ToString() goes into the path. For
                            // example, 4.3 gives ".../4.3/js/bootstrap.min.js".
                            if (version.Minor > -1)
                            {
                                RegisterScriptInclude(scriptName, string.Format("{0}/{1}/js/bootstrap.min.js", bootstrapCDN, version));
                                RegisterStyleSheet(scriptName, string.Format("{0}/{1}/css/bootstrap.min.css", bootstrapCDN, version));
                            }
                            else
                            {
                                // Otherwise the configuration key is built from the major version,
                                // for example "LatestBS4Version". If it is empty, 3 maps to
                                // "3.4.1", 4 maps to "4.4.1", and anything else maps to the
                                // "latest" path segment.
                                string latestVer = PortalController.Configuration.GetConfigurationValue(string.Format("LatestBS{0}Version", version.Major));
                                string latest;
                                if (!string.IsNullOrEmpty(latestVer)) latest = latestVer;
                                else if (version.Major == 3) latest = "3.4.1";
                                else if (version.Major == 4) latest = "4.4.1";
                                else latest = "latest";
                                RegisterScriptInclude(scriptName, bootstrapCDN + "/" + latest + "/js/bootstrap.min.js");
                                RegisterStyleSheet(scriptName, bootstrapCDN + "/" + latest + "/css/bootstrap.min.css");
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Loads the core portal scripts and client configuration, but only when the unminified
            /// QIPortal.js exists on disk. That existence check decides whether any of the five
            /// includes are registered.
            /// </summary>
            public static void RegisterQIPortalScripts(System.Web.UI.Page page)
            {
                if (System.IO.File.Exists(HostingEnvironment.MapPath(Settings.GetScriptsDirectory(FunctionModule.QIPortal) + "QIPortal.js")))
                {
                    // The request's QIShopAction value is used only as a fallback. The current
                    // function's ID replaces it whenever a function is resolved.
                    string currentAction = (HttpCallContext.Current.Request["QIShopAction"] ?? "").Trim();
                    IQIFunction function = PortalController.Functions.GetCurrentFunction(false);
                    if (function != null) currentAction = function.FunctionID;
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "qiportal.prepare", "QIPortal.prepare.sync.min.js", "QIPortal.prepare.sync.js");
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "qiportal", "QIPortal.min.js", "QIPortal.js");
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "qiportalfilters", "QIPortal.filters.min.js", "QIPortal.filters.js");
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "qiportalsorting", "QIPortal.sorting.min.js", "QIPortal.sorting.js");
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "qiportautocomplete", "QIPortal.autocomplete.min.js", "QIPortal.autocomplete.js");
                    // Only currentAction is JavaScript-encoded. The other values are written into
                    // the startup script as they are.
                    string script = "QIPortalAPI.currentAction='" + HttpUtility.JavaScriptStringEncode(currentAction) + "';\n"
                        + "QIPortalAPI.appPath='" + Settings.ApplicationPath + "';\n"
                        + "QIPortalAPI.templatesDir='" + Configuration.GetConfigurationValue("TemplatesDir") + "';\n"
                        + "QIPortalAPI.formID='" + page.Form.ClientID + "';\n"
                        + "QIPortalAPI.ajaxEnabled=" + Settings.AjaxEnabled.ToString().ToLowerInvariant() + ";\n";
                    // Registered under "portalStartup" with 0 as the last argument, ahead of the
                    // doc-ready filters module name.
                    RegisterStartupScript("portalStartup", script, 0);
                    RegisterDocReadyScript("filtersModule", "QIPortalAPI.filters.module = '" + Functions.GetCurrentFunctionModule().ToString() + "';\n");
                }

                // Client texts are registered even when QIPortal.js is missing.
                registerClientTexts();
            }

            public static void RegisterQIShopScripts(System.Web.UI.Page page)
            {
                // Does nothing unless the "Shop.Core" function is allowed for the current context.
                if (!Security.CheckAllowedFunction("Shop.Core")) return;
                RegisterScriptInclude(FunctionModule.QIShop, page, "QIShop", "QIShop.min.js", "QIShop.js");
            }

            public static void RegisterTransportLocationsScripts(System.Web.UI.Page page)
            {
                // The transport locations grid is registered first. jqGrid and its locale are
                // added only if no earlier call in this request registered jqGrid.
                RegisterScriptInclude(FunctionModule.QIShop, page, "QIShopTransportLocations", "QIShop.transportLocations.grid.min.js", "QIShop.transportLocations.grid.js");
                string qiPortalDirectory = page.ResolveUrl(Settings.QIPortalDirectory);
                bool useDebugScripts = UseDebugScripts;
                if (!IsScriptIncludeRegistered("jquery.jqGrid"))
                {
                    // The locale file is chosen by the two-letter language code of the current
                    // culture. For example, Czech gives "grid.locale-cs.js".
                    string langCode = PortalController.Globalization.CurrentLanguageCulture.TwoLetterISOLanguageName;
                    // The locale is registered before jqGrid itself, in the same order as in
                    // RegisterQIHelpDeskScripts.
                    RegisterScriptInclude("jquery.jqGrid.locale", qiPortalDirectory + "scripts/i18n/grid.locale-" + langCode + ".js");
                    RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.jqGrid", useDebugScripts, "jquery.jqGrid.min.js", "jquery.jqGrid.src.js");
                    RegisterStyleSheet(FunctionModule.QIPortal, page, "ui.jqgrid", "ui.jqgrid.min.css", "ui.jqgrid.css", false);
                }
            }

            /// <summary>
            /// The goods-set editor depends on jQuery UI, the decimal and math helpers, and the
            /// common goods-set code, which are all registered before QIShop.goodsSet.
            /// </summary>
            public static void RegisterQIShopGoodsSetScripts(System.Web.UI.Page page)
            {
                RegisterJQueryUIScripts(page);
                RegisterScriptInclude(FunctionModule.QIPortal, page, "decimal", "decimal.min.js", "decimal.js");
                RegisterScriptInclude(FunctionModule.QIPortal, page, "QIPortal.math", "QIPortal.math.min.js", "QIPortal.math.js");
                RegisterScriptInclude(FunctionModule.QIShop, page, "QIShop.goodsSet.common", "QIShop.goodsSet.common.min.js", "QIShop.goodsSet.common.js");
                RegisterScriptInclude(FunctionModule.QIShop, page, "QIShop.goodsSet", "QIShop.goodsSet.min.js", "QIShop.goodsSet.js");
                // Unlike the calls around it, this stylesheet call passes null instead of the
                // page.
                RegisterStyleSheet(FunctionModule.QIShop, null, "QIShop.goodsSet", "QIShop.goodsSet.min.css", "QIShop.goodsSet.css", false);
                // The popup stylesheet is added only when the popup script is newly registered.
                if (RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.magnific-popup", "jquery.magnific-popup.min.js", "jquery.magnific-popup.js"))
                {
                    RegisterStyleSheet(FunctionModule.QIPortal, page, "jquery.magnific-popup", "magnific-popup.min.css", "magnific-popup.css", false);
                }
            }

            public static void RegisterQIPublishScripts(System.Web.UI.Page page)
            {
                RegisterScriptInclude(FunctionModule.QIPublish, page, "QIPublish", "QIPublish.min.js", "QIPublish.js");
            }

            /// <summary>
            /// Requires the "HelpDesk.Core" function. The grid scripts and jQuery UI are added only
            /// when includeGrid is true.
            /// </summary>
            public static void RegisterQIHelpDeskScripts(System.Web.UI.Page page, bool includeGrid = false)
            {
                if (!Security.CheckAllowedFunction("HelpDesk.Core")) return;

                string qiPortalDirectory = page.ResolveUrl(Settings.QIPortalDirectory);
                bool useDebugScripts = UseDebugScripts;
                RegisterScriptInclude(FunctionModule.QIHelpDesk, page, "QIHelpDesk", useDebugScripts, "QIHelpDesk.min.js", "QIHelpDesk.js");
                if (includeGrid)
                {
                    RegisterScriptInclude(FunctionModule.QIHelpDesk, page, "QIHelpDesk.grid.base", useDebugScripts, "QIHelpDesk.grid.base.min.js", "QIHelpDesk.grid.base.js");
                    // Tries a Bootstrap-specific grid through the versioned overload, for example
                    // "QIHelpDesk.grid.min.bs4.js" for Bootstrap 4.
                    if (RegisterScriptInclude(FunctionModule.QIHelpDesk, page, "QIHelpDesk.grid", useDebugScripts, "QIHelpDesk.grid.min.js", "QIHelpDesk.grid.js", Settings.BootstrapVersion))
                    {
                        RegisterStyleSheet(FunctionModule.QIHelpDesk, page, "QIHelpDesk.grid", "QIHelpDesk.grid.min.js", "QIHelpDesk.grid.js", false);
                    }
                    else
                    {
                        // If no Bootstrap-specific grid was registered, the method falls back to
                        // the jqGrid-based grid with its locale and stylesheet.
                        string langCode = PortalController.Globalization.CurrentLanguageCulture.TwoLetterISOLanguageName;
                        RegisterScriptInclude("jquery.jqGrid.locale", qiPortalDirectory + "scripts/i18n/grid.locale-" + langCode + ".js");
                        RegisterScriptInclude(FunctionModule.QIPortal, page, "jquery.jqGrid", useDebugScripts, "jquery.jqGrid.min.js", "jquery.jqGrid.src.js");
                        RegisterScriptInclude(FunctionModule.QIHelpDesk, page, "QIHelpDesk.grid", useDebugScripts, "QIHelpDesk.grid.min.js", "QIHelpDesk.grid.js");
                        RegisterStyleSheet(FunctionModule.QIPortal, page, "ui.jqgrid", "ui.jqgrid.min.css", "ui.jqgrid.css", false);
                    }
                    // jQuery UI is registered in both branches whenever the grid is requested.
                    RegisterJQueryUIScripts(page);
                }
            }

            /// <summary>
            /// Registers the IC portal script at most once per request, using its own flag in the
            /// request Items rather than the include registry. The request context must be
            /// non-null.
            /// </summary>
            public static void RegisterICScripts(System.Web.UI.Page page)
            {
                HttpContext context = HttpCallContext.Current;
                if (context.Items.Contains("System.ICScriptsRegistered")) return;
                // The flag is set before the file checks, so a later call in the same request
                // returns early even if no file was found.
                context.Items["System.ICScriptsRegistered"] = "1";
                bool icRegistered = false;
                // The minified file is preferred. icRegistered really means that only the
                // unminified file exists.
                bool fileExists = File.Exists(HostingEnvironment.MapPath(Settings.ICCMDirectory + "scripts/new/portal.min.js"));
                if (!fileExists) icRegistered = File.Exists(HostingEnvironment.MapPath(Settings.ICCMDirectory + "scripts/new/portal.js"));

                if (fileExists || icRegistered)
                {
                    if (fileExists)
                        RegisterScriptInclude("QIPortal_IC", page.ResolveUrl("~/Modules/QIIC/scripts/new/portal.min.js"));
                    else
                        RegisterScriptInclude("QIPortal_IC", page.ResolveUrl("~/Modules/QIIC/scripts/new/portal.js"));
                    // The start-up code creates an instance only when the qiPortal constructor
                    // exists on the client, and stores it as window.portalIC.
                    RegisterDocReadyScript("QIPortal_IC_start", "var qiPortalInstance=null;\n"
                        + "if (qiPortal) qiPortalInstance = window.portalIC = new qiPortal(true, '" + page.ResolveUrl("~/Modules/QIIC/") + "');\n");
                }
            }

            /// <summary>
            /// Registers every .js file in each module's scripts/AutoInclude folder, for four
            /// modules in a fixed order: QIPortal, QIShop, QIHelpDesk, QIPublish.
            /// </summary>
            public static void RegisterAutoIncludeScripts(System.Web.UI.Page page)
            {
                RegisterAutoIncludeScripts(FunctionModule.QIPortal, page);
                RegisterAutoIncludeScripts(FunctionModule.QIShop, page);
                RegisterAutoIncludeScripts(FunctionModule.QIHelpDesk, page);
                RegisterAutoIncludeScripts(FunctionModule.QIPublish, page);
            }

            public static void RegisterAutoIncludeScripts(FunctionModule functionModule, System.Web.UI.Page page)
            {
                // MapPath turns the virtual module folder into a physical directory. A module
                // without this folder is skipped.
                string path = HostingEnvironment.MapPath(Settings.GetModuleDirectory(functionModule) + "scripts/AutoInclude");
                if (Directory.Exists(path))
                {
                    // Directory.GetFiles does not guarantee any order, so the registration order
                    // within one folder can vary.
                    string[] files = Directory.GetFiles(path, "*.js");
                    foreach (string file in files)
                    {
                        // Each file is registered under its file name without extension. Files
                        // with the same name in two modules share one registry name.
                        string script = file.Substring(path.Length);
                        RegisterScriptInclude(System.IO.Path.GetFileNameWithoutExtension(script), page.ResolveUrl(Settings.GetModuleDirectory(functionModule) + "scripts/AutoInclude/" + script));
                    }
                }
            }

            /// <summary>
            /// Sets up the LightBox gallery. Unlike the other methods, it checks the page's own
            /// ClientScript registry for "lightbox", not the per-request registry.
            /// </summary>
            public static void RegisterLightBoxScripts(System.Web.UI.Page page)
            {
                if (page != null && !page.ClientScript.IsClientScriptIncludeRegistered("lightbox"))
                {
                    // The QIPortal copy of lightbox.js is preferred. The QIShop module directory
                    // is used when that copy is missing, and nothing is registered if neither
                    // exists.
                    string dir = Settings.GetModuleDirectory(FunctionModule.QIPortal);
                    if (!File.Exists(page.MapPath(dir + "scripts/LightBox/js/lightbox.js")))
                        dir = Settings.GetModuleDirectory(FunctionModule.QIShop);
                    if (File.Exists(page.MapPath(dir + "scripts/LightBox/js/lightbox.js")))
                    {
                        RegisterStyleSheet("LightBox_css", dir + "scripts/LightBox/css/lightbox.css");
                        // Tady jsou nějaké cesty natvrdo, ale pokud tyto soubory nejsou 
                        // v adresáři pro scripty JS, nemá smysl registrovat JS z adresáře LightBox
                        // a nic se nestane když neuděláme injekci přes nepoužívaný kód
                        if (File.Exists(page.MapPath(dir + "scripts/LightBox/js/prototype.js")))
                        {
                            // Prototype includovat neni vubec dobry napad. Muze zpusobit negativni efekty v RTE, jquery slideshow a podoben scriptech.
                            // Proto je jeho include volitelny
                            if (!IsScriptIncludeRegistered("prototype"))
                                RegisterScriptInclude("prototype", page.ResolveUrl(dir + "scripts/LightBox/js/prototype.js"));
                            // scriptaculous is loaded with the query string load=effects,builder.
                            // It is only considered when prototype.js is present in the same
                            // folder.
                            if (File.Exists(page.MapPath(dir + "scripts/LightBox/js/scriptaculous.js")) && !IsScriptIncludeRegistered("scriptaculous"))
                                RegisterScriptInclude("scriptaculous", page.ResolveUrl(dir + "scripts/LightBox/js/scriptaculous.js?load=effects,builder"));
                        }
                        RegisterScriptInclude("lightbox", page.ResolveUrl(dir + "scripts/LightBox/js/lightbox.js"));
                        string apppath = page.Request.ApplicationPath;
                        // The application root "/" becomes an empty prefix, and other paths lose
                        // their trailing slash. For example, "/shop/" becomes "/shop", so the
                        // image paths below read "/shop/Modules/...".
                        if (apppath == "/") apppath = "";
                        else apppath = VirtualPathUtility.RemoveTrailingSlash(apppath);
                        // These image paths always point to the QIShop LightBox folder, even when
                        // dir is the QIPortal one. They are applied only if LightboxOptions exists
                        // on the client.
                        RegisterStartupScript("LightBox_start_old", string.Format("if(typeof(LightboxOptions)!='undefined'){{LightboxOptions.fileLoadingImage = '{0}/{1}/' + LightboxOptions.fileLoadingImage; LightboxOptions.fileBottomNavCloseImage = '{0}/{1}/' + LightboxOptions.fileBottomNavCloseImage;}};\n", apppath, "Modules/QIShop/scripts/LightBox"));

                        // Builds a JavaScript expression from the label. The first %% becomes
                        // curImageNum and every later %% becomes albumSize.
                        string imageNumberLabel = Globalization.GetText("Text.LightBoxImageNumber", "Obrázek %% z %%");
                        int numberTag = imageNumberLabel.IndexOf("%%");
                        if (numberTag > -1)
                        {
                            // Trace for the default "Obrázek %% z %%": the first part is "Obrázek
                            // ", and the rest " z %%" turns into " z \" + albumSize". The result
                            // is the expression "Obrázek " + curImageNum + " z " + albumSize.
                            imageNumberLabel = "\"" + imageNumberLabel.Substring(0, numberTag) + "\" + curImageNum + \"" + imageNumberLabel.Substring(numberTag + 2).Replace("%%", "\" + albumSize");
                        }

                        // The label expression becomes the return value of albumLabel on
                        // QIPortalLightboxOptions, if that type is defined on the client.
                        RegisterStartupScript("LightBox_start",
                            "if(typeof(QIPortalLightboxOptions)!='undefined'){\n"
                            + "  QIPortalLightboxOptions.prototype.albumLabel = function(curImageNum, albumSize)\n"
                            + "  {\n"
                            + "     return " + imageNumberLabel + ";\n"
                            + "  };\n"
                            + "};\n");
                    }
                }
            }

            /// <summary>
            /// Makes these translation keys available to the client scripts. Only the first three
            /// and OriginalValue and InvalidValue have a Czech default here. The rest are
            /// registered by key alone.
            /// </summary>
            private static void registerClientTexts()
            {
                RegisterClientText("Text.Cancel", "Zrušit");
                RegisterClientText("Text.From", "Od");
                RegisterClientText("Text.To", "Do");
                RegisterClientText("Text.NoSelection");
                RegisterClientText("Text.Selected");
                RegisterClientText("Text.All");
                RegisterClientText("Text.OriginalValue", "Hodnota byla změněna, původní hodnota");
                RegisterClientText("Text.InvalidValue", "Chybná hodnota");
                RegisterClientText("Text.SelectValue");
                RegisterClientText("Text.Others");
                RegisterClientText("Text.EmptyFields");
                RegisterClientText("Text.Next");
                RegisterClientText("Text.Previous");
                RegisterClientText("Text.Warning");
                RegisterClientText("Text.UpdateSetOrNew");
                RegisterClientText("Text.UpdateInBasket");
                RegisterClientText("Text.AddInBasket");
                RegisterClientText("Text.NoItemSelected");
                RegisterClientText("Text.Item");
                RegisterClientText("Text.GoodsType");
                RegisterClientText("Text.GoodsParams");
                RegisterClientText("Text.Price");
                RegisterClientText("Text.TotalPrice");
            }
            #endregion
            #region Modules & Panes
            /// <summary>
            /// Vrátí pasivní seznam všech panes definovaných v systému
            /// </summary>
            /// <returns></returns>
            public static IList<string> GetAllPanes()
            {
                // Returns a read-only wrapper, so callers cannot change the shared list. _allPanes
                // is null until readModules has run, and then this call throws.
                return _allPanes.AsReadOnly();
            }

            /// <summary>
            /// Loads all module rows into _modules and builds _allPanes as the distinct pane names
            /// in order of first appearance. Any error is logged and swallowed.
            /// </summary>
            private static void readModules()
            {
                try
                {
                    // Both lists are replaced before the query runs. A failure therefore leaves
                    // them empty or partly filled, not holding the earlier data.
                    _modules = new List<Module>();
                    _allPanes = new List<string>();
                    using (SqlHelper sqlHelper = new SqlHelper(Settings.ConnectionString))
                    {
                        string sql = "SELECT ModuleID, PaneName, [Order], TitleTextID, ModuleType, FunctionModuleID, DeniedFunctions, ContainerPath"
                            + " FROM " + SqlHelper.MakeTableName(Settings.GetDBSchema(), "qi_Modules")
                            + " ORDER BY PaneName, [Order]";
                        ArrayList modules = sqlHelper.ExecSqlReaderToArrayList(sql);
                        foreach (object[] mod in modules)
                        {
                            // Each row is an object array in the column order of the SELECT, which
                            // the Module constructor receives as is.
                            Module m = new Module(mod);
                            _modules.Add(m);

                            // IndexOf does a linear search, so duplicates are skipped at the cost
                            // of one scan per row.
                            if (_allPanes.IndexOf(m.PaneName) == -1) _allPanes.Add(m.PaneName);
                        }
                    }
                    // Sorts again in memory by pane and then by order. LINQ OrderBy is stable and
                    // uses the .NET string comparer, which may differ from the SQL collation.
                    if (_modules.Count > 1) _modules = _modules.OrderBy(x => x.PaneName).ThenBy(x => x.Order).ToList();
                }
                catch (Exception ex)
                {
                    // The exception is not rethrown, so callers cannot tell an empty module table
                    // from a failed read.
                    Logging.LogException(ex, null, null, null, null);
                }
            }

            /// <summary>
            /// Truncates qi_Modules and qi_ModuleDefinitions in one batch. The in-memory _modules
            /// and _allPanes lists are left unchanged.
            /// </summary>
            public static void DeleteAllModules()
            {
                try
                {
                    using (SqlHelper sqlHelper = new SqlHelper(Settings.ConnectionString))
                    {
                        string sql = "TRUNCATE TABLE " + SqlHelper.MakeTableName(Settings.GetDBSchema(), "qi_Modules") + "\n"
                        + "TRUNCATE TABLE " + SqlHelper.MakeTableName(Settings.GetDBSchema(), "qi_ModuleDefinitions") + "\n";
                        // Errors are only logged. If the second TRUNCATE fails, the first may
                        // already have taken effect.
                        sqlHelper.ExecSqlNonQuery(sql);
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogException(ex, null, null, null, null);
                }
            }
            #endregion
            #region Ajax controls

            public static System.Web.UI.Control CreateAjaxUpdatePanelControl()
            {
                // Shortest overload: nothing to wrap and no progress display.
                return CreateAjaxUpdatePanelControl(null, false);
            }

            public static System.Web.UI.Control CreateAjaxUpdatePanelControl(System.Web.UI.Control controlToWrap)
            {
                // Wraps the given control without a progress display.
                return CreateAjaxUpdatePanelControl(controlToWrap, false);
            }

            public static System.Web.UI.Control CreateAjaxUpdatePanelControl(System.Web.UI.Control controlToWrap, bool displayProgress)
            {
                // Forwards to the three-argument overload with true as the middle argument and the
                // caller's displayProgress flag.
                return CreateAjaxUpdatePanelControl(controlToWrap, true, displayProgress);
            }
            #endregion
        }
    }
}
