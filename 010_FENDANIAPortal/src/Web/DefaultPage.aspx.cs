/*
 * Builds the portal's main Web Forms page. During init it registers script bundles and adds the
 * layout control to the form. At prerender it raises a page event, points the form at the
 * requested URL and fills in the html lang attribute and meta tags. Just before rendering it
 * finalizes styles and scripts and records the build time as debug info. A shared shutdown flag
 * short-circuits init and load, and each lifecycle override rethrows a few request-level exception
 * types so application-wide error handling sees them, sending the rest to processException.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using TELVINIA.Utils;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;

using FENDANIA.Portal.Common;
using FENDANIA.Portal.Common.AppEvents;
using FENDANIA.Portal.Controls;

namespace FENDANIA.Portal.Web
{
    public class DefaultPage : QIPageBase
    {
        /// <summary>
        /// Started at the beginning of OnInit and stopped in RenderControl, so the reported time
        /// covers the page lifecycle between them.
        /// </summary>
        private Stopwatch _startTime;

        /// <summary>
        /// Description prefix and suffix are shared by all requests; they are loaded from
        /// configuration on the first setMetaInformation call and reused afterwards.
        /// </summary>
        private static string _descPrefix;
        private static string _descSuffix;

        /// <summary>
        /// ASP.NET wires these protected fields to the server controls with matching IDs in the
        /// page markup.
        /// </summary>
        protected Literal documentType;
        protected HtmlGenericControl html;
        protected HtmlHead head;
        protected HtmlMeta metaDescription;
        protected HtmlMeta metaKeywords;
        protected HtmlMeta metaCopyright;
        protected HtmlMeta metaGenerator;
        protected HtmlLink shortcutIcon;
        protected PlaceHolder cssContainer;
        protected HtmlGenericControl body;
        protected HtmlForm mainForm;

        protected override void OnInit(EventArgs e)
        {
            _startTime = Stopwatch.StartNew();
            // While the portal is shutting down, only a notice is added and base.OnInit is
            // skipped, so no layout is built.
            if (QIPortalController.Instance.IsShuttingDown)
            {
                mainForm.Controls.Add(new LiteralControl("Portal is shutting down."));
                return;
            }

            // Initializes the portal when this instance has no ticket yet, before any
            // controller-dependent registration runs.
            IInstanceTicket ticket = PortalController.GetTicket();
            if (ticket == null) PortalController.Initialization.Initialize();

            IQIFunction currentFunction = PortalController.Functions.GetCurrentFunction(false);
            try
            {
                ScriptManager sManager = PortalController.WebPage.RegisterScriptManager(this);
                // Script includes are registered only on full requests, because during an
                // asynchronous partial postback the client already has them. A null script manager
                // counts as a full request.
                if (sManager == null || !sManager.IsInAsyncPostBack)
                {
                    PortalController.WebPage.RegisterAutoIncludeScripts(this);
                    PortalController.WebPage.RegisterJQueryScripts(this);
                    if (TELVINIA.Utils.Tools.ToBool(PortalController.Configuration.GetConfigurationValue("AlwaysIncludeJQueryUI"))) PortalController.WebPage.RegisterJQueryUIScripts(this);
                    PortalController.WebPage.RegisterBootstrapScripts(this);

                    // UseOldGA defaults to "0", so the GA4 scripts are registered unless
                    // configuration turns the older script on.
                    if (TELVINIA.Utils.Tools.ToBool(PortalController.Configuration.GetConfigurationValue(null, "UseOldGA", "0"))) PortalController.WebPage.RegisterGAScripts(this);
                    else PortalController.WebPage.RegisterGA4Scripts(this);

                    PortalController.WebPage.RegisterCookieBar(this);
                    
                    // IC scripts are added only when a current function exists and is flagged as
                    // an IC function.
                    if (currentFunction != null && currentFunction.IsICFunction) PortalController.WebPage.RegisterICScripts(this);
                    PortalController.WebPage.RegisterQIPortalScripts(this);
                    PortalController.WebPage.RegisterQIShopScripts(this);
                    PortalController.WebPage.RegisterQIPublishScripts(this);
                    PortalController.WebPage.RegisterGTMScripts(this);
                }

                // base.OnInit runs after script registration and before the layout control is
                // added to mainForm.
                base.OnInit(e);
                Control layout = PortalController.WebPage.GetLayout(this);
                mainForm.Controls.Add(layout);
            }
            catch (Exception ex)
            {
                // These types are rethrown so they reach Application_Error, which answers
                // ViewState, validation and SQL-injection errors with a 400; ThreadAbortException,
                // raised by Response.End and redirects, is passed on unchanged.
                if (ex is System.Threading.ThreadAbortException || ex is ViewStateException || ex is HttpRequestValidationException || ex is TELVINIA.Utils.Data.SqlInjectionException) throw;
                processException(ex);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            if (QIPortalController.Instance.IsShuttingDown) return;
            try
            {
                base.OnLoad(e);
            }
            catch (Exception ex)
            {
                if (ex is ViewStateException || ex is HttpRequestValidationException || ex is TELVINIA.Utils.Data.SqlInjectionException) throw;
                processException(ex);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
                // The prerender event is raised even during shutdown; only the form action and
                // meta updates are skipped then.
                PortalController.Events.Invoke<IPagePreRenderEvent>(new PagePreRenderEvent(this));
                if (QIPortalController.Instance.IsShuttingDown) return;
                // RawUrl is the URL as the client sent it, so postbacks return to that address
                // rather than to the handler path.
                mainForm.Action = Request.RawUrl;
                setMetaInformation();
            }
            catch (Exception ex)
            {
                if (ex is ViewStateException || ex is HttpRequestValidationException || ex is TELVINIA.Utils.Data.SqlInjectionException) throw;
                processException(ex);
            }
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            // Styles and scripts are finalized here, after all prerender work, so registrations
            // made late in the lifecycle are still included.
            PortalController.WebPage.UnregisterBootstrapIfRequested();
            PortalController.WebPage.SetStyles(this);
            string browserName = Request.Browser.Browser.ToLowerInvariant();
            if ("ie".Equals(browserName) || "internetexplorer".Equals(browserName) || "msie".Equals(browserName) || "trident".Equals(browserName)) //IE is not supported any more
            {
                string unsupportedMsg = PortalController.Globalization.GetText("Text.UnsupportedBrowser");
                // The localized message is embedded in a document-ready script, so the notice is
                // shown on the client.
                PortalController.WebPage.RegisterDocReadyScript("showBrowserUnsupported", "QIPortalAPI.showBrowserUnsupported('" + unsupportedMsg + "');\n");
            }
            PortalController.WebPage.RegisterScriptInclude(FunctionModule.None, this, "qiportal.init", "QIPortal.init.min.js", "QIPortal.init.js");
            PortalController.WebPage.SetScripts(this);

            _startTime.Stop();
            // For example, 237 ms produces the HTML comment "<!-- DefaultPage - OnInit to
            // RenderControl: 237ms --> ".
            string pageCreationTime = "<!-- DefaultPage - OnInit to RenderControl: " + _startTime.ElapsedMilliseconds + "ms --> ";
            PortalController.WebPage.AddPageDebugInfo(pageCreationTime);

            base.RenderControl(writer);
        }

        private void setMetaInformation()
        {
            // When the html element is a server control, lang is set only if it is not already
            // present, using the current culture's two-letter code such as "de".
            if (html != null)
            {
                if (string.IsNullOrEmpty(html.Attributes["lang"]))
                    html.Attributes["lang"] = PortalController.Globalization.CurrentLanguageCulture.TwoLetterISOLanguageName;
            }
            else
            {
                // Otherwise the opening html tag lives in a literal, so each top-level literal is
                // scanned. Example: '<html class="x">' gives startIndex 0 and endIndex 15, so
                // headerTag is 'html class="x"', and the tag becomes '<html class="x" lang="en">'.
                for (int i = 0; i < Controls.Count; i++)
                {
                    LiteralControl literal = Controls[i] as LiteralControl;
                    if (literal != null)
                    {
                        string literalHtml = literal.Text;
                        int startIndex = literalHtml.IndexOf("<html", StringComparison.OrdinalIgnoreCase);
                        if (startIndex > -1)
                        {
                            int endIndex = literalHtml.IndexOf(">", startIndex, StringComparison.OrdinalIgnoreCase);
                            string headerTag = literalHtml.Substring(startIndex + 1, endIndex - startIndex - 1);
                            if (headerTag.IndexOf("lang=", StringComparison.OrdinalIgnoreCase) == -1)
                            {
                                literal.Text = literalHtml.Replace(headerTag, headerTag + " lang=\"" + PortalController.Globalization.CurrentLanguageCulture.TwoLetterISOLanguageName + "\"");
                            }
                        }
                    }
                }
            }
            metaKeywords.Content = Keywords;
            // Meta tags with empty content are hidden so that they are not rendered.
            metaKeywords.Visible = !string.IsNullOrEmpty(Keywords);
            if (_descPrefix == null)
            {
                _descPrefix = PortalController.Configuration.GetConfigurationValue("Page", "DescriptionPrefix", "");
                _descSuffix = PortalController.Configuration.GetConfigurationValue("Page", "DescriptionSuffix", "");
            }
            // Prefix and suffix are added even when Description is empty, so the description tag
            // still renders if either of them is configured.
            string descriptionContent = _descPrefix + Description + _descSuffix;

            metaDescription.Content = descriptionContent;
            metaDescription.Visible = !string.IsNullOrEmpty(descriptionContent);
            metaCopyright.Content = Copyright;
            metaCopyright.Visible = !string.IsNullOrEmpty(Copyright);
            metaGenerator.Content = Generator;
            metaGenerator.Visible = !string.IsNullOrEmpty(Generator);
            documentType.Text = DocType;
        }
    }
}
