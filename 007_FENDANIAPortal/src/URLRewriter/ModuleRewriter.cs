using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Security;
using URLRewriter.Config;
using TELVINIA.Utils;

/********
 * These Rewriters are intended to enable short URLs for navigation 
 * and resource(recordset) selection
*********/

namespace URLRewriter
{
	public abstract class BaseModuleRewriter : IHttpModule 
	{
		/// <summary>
		/// Abstract method forces the concrete class to implement this method.
		/// </summary>
		/// <param name="requestedPath">The requested URL.</param>
		/// <param name="app">HttpApplication context.</param>
		protected abstract void Rewrite(String requestedPath, HttpApplication app );

        public virtual void Init( HttpApplication app ) 
		{
            // Hook in the BeginRequest handler
            app.BeginRequest += new EventHandler(beginRequest);
		}

        /// <summary>
        /// Clean up Handler to free the resources
        /// </summary>
        public virtual void Dispose() 
		{
		}

        /// <summary>
        /// Called when a new request is received.
        /// </summary>
        /// <param name="sender">Object that triggered the event.</param>
        /// <param name="e">Event arguments.</param>
        protected virtual void beginRequest(object sender, EventArgs e) 
		{
            HttpApplication app = (HttpApplication)sender;
			// Request.Path excludes the query string, so patterns match the path only.
			Rewrite(app.Request.Path, app);
		}

	}

	/// <summary>
	/// This rewriter allows the developer to specify Urls using Regex and
	/// replacement strings in the web.config file. www.codeproject.com/KB/aspnet/URLRewriter.aspx
	/// </summary>
	public class ModuleRewriter : BaseModuleRewriter 
	{
        /// <summary>
        /// These fields carry state from BeginRequest to EndRequest. ASP.NET gives each
        /// HttpApplication its own module instance and runs one request on it at a time.
        /// </summary>
        private HttpApplication _application;
        private bool _writeDebug = false;
        private string _beginTime;

		#region BaseModuleRewriter Members

		public override void Init(HttpApplication app)
		{
            base.Init(app);

			// EndRequest is hooked so the debug timing can be written after the page output.
			app.EndRequest += new EventHandler(this.endRequest);
		}

		/// <summary>
		/// Called on every HttpApplicationStarts event.  This method determines if the
		/// current URL matches any Rewrite url rules.  If so the appropriate replacement
		/// is made.
		/// </summary>
		protected override void Rewrite(String requestedPath, HttpApplication app) 
		{
			//Set variables
            _application = app;

			String redirectStg = null;
            String incomingUrl;

            try
            {
                // This takes the last URL segment, so "/app/Home.aspx" gives "Home.aspx".
                incomingUrl = app.Context.Request.Url.Segments[app.Context.Request.Url.Segments.Length - 1];
            }
            catch (UriFormatException)
            {
                // On a malformed URL, the module does nothing: no rewrite and no not-found
                // redirect.
                return;
            }


            string extension = Path.GetExtension(incomingUrl).ToLowerInvariant();
            bool isAspx = (".aspx").Equals(extension) //we're dealing with pages, not resources
                             && incomingUrl.IndexOf("-_a", StringComparison.InvariantCultureIgnoreCase) == -1 //not a resource
                             && (app.Request.RawUrl.IndexOf("dataProviders", StringComparison.InvariantCultureIgnoreCase) == -1) //dataProviders handled in aspx()
                             && incomingUrl.IndexOf("usersettings", StringComparison.InvariantCultureIgnoreCase) == -1 //old menupages
                             && incomingUrl.IndexOf("captcha", StringComparison.InvariantCultureIgnoreCase) == -1;
            // isAspx only gates the debug timing. The configuration value is read again on every
            // request.
            _writeDebug = isAspx && Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "DevelopmentPortal"));
            if (_writeDebug)
            {
                _beginTime = DateTime.Now.ToString("HH:mm:ss.fffffff");
            }
            
            // Static Regex methods cache patterns passed as strings. A larger cache keeps more
            // rule patterns from being parsed again on every request.
            if (Regex.CacheSize < 150) Regex.CacheSize = 150;

			app.Context.Trace.Write("ModuleRewriter", "Entering ModuleRewriter");

            // save original URL for future use
            app.Context.Items["UrlRewrite:OriginalUrl"] = app.Context.Request.Url.AbsoluteUri;
            bool urlHandled = false;

			// The presence of "__noRewrite" with any value skips the rules, but the not-found
			// handling below still runs.
			if(app.Request.QueryString["__noRewrite"] == null)
			{
                RewriterRuleCollection rules = RewriterConfiguration.GetConfig().Rules;
				if (rules != null)
				{
                    for (int i = 0; i < rules.Count; i++)
                    {
                        // Anchoring makes the pattern match the whole path, not just a part of it.
                        string lookForPattern = "^" + RewriterUtils.ResolveUrl(app.Context.Request.ApplicationPath, rules[i].LookFor) + "$";

                        bool rulAspx = Tools.StringToBool(rules[i].Function); //this indicates the pattern was built for processing ASPx pages (typically navigation and searches)
                        string lookForPatternNoAspx = lookForPattern;
                        // A rule with Function set and ".aspx" in its pattern gets a second try
                        // with every ".aspx" removed. For example, "^/app/Search.aspx$" becomes
                        // "^/app/Search$", which matches "/app/Search".
                        if (rulAspx && lookForPattern.Contains(".aspx"))
                        {
                            lookForPatternNoAspx = lookForPattern.Replace(".aspx", "");
                        }

                        // Does the incoming url match the pattern
                        bool pattMatch = Regex.IsMatch(requestedPath, lookForPattern, RegexOptions.IgnoreCase);
                        //if the pattern doesn't match and we're in an aspx context compare without the aspx extension just to be safe.
                        if (!pattMatch && lookForPattern != lookForPatternNoAspx)
                        {
                            pattMatch = Regex.IsMatch(requestedPath, lookForPatternNoAspx, RegexOptions.IgnoreCase);
                            if (pattMatch)
                            {
                                // The stripped pattern is the one that matched, so it must also be
                                // used for Regex.Replace. The original pattern would leave the
                                // path unchanged.
                                lookForPattern = lookForPatternNoAspx;
                            }
                        }

                        if (pattMatch)
                        {
                            urlHandled = true;

                            //found rule that match, perform the rewrite
                            redirectStg = RewriterUtils.ResolveUrl(app.Context.Request.ApplicationPath
                                , Regex.Replace(requestedPath, lookForPattern, rules[i].SendTo, RegexOptions.IgnoreCase));

                            app.Context.Trace.Write("ModuleRewriter", "Rewriting URL to " + redirectStg);
                            RewriterUtils.RewriteUrl(app.Context, redirectStg);
                            // The first matching rule wins, so rule order decides which rewrite
                            // applies.
                            break;
                        }
                    }
                }
			}

            //after all required rules are run, make sure if we still don't have a path that we render a 404
            //we can do it after Module Rules instead of Global Application Start because we are dealing with
            //extensionless URLs, not valid .aspx paths.
            if (!urlHandled)
            {
                try
                {
                    // A path that matched no rule still counts as handled if a real file exists
                    // for it. If the physical path can't be resolved, it is treated as not found.
                    urlHandled = File.Exists(app.Context.Request.PhysicalPath);
                }
                catch (Exception)
                {
                    //ignore if the url is so malformed that it can't be physically determined
                }
                if (!urlHandled)
                {
                    //redirect to a 404 handler
                    String redirectUrl = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("Redirect404Url");

                    // Redirect404Url takes precedence over Redirect404Function. If neither is set,
                    // the request continues unchanged.
                    if (!String.IsNullOrEmpty(redirectUrl))
                    {
                        FENDANIA.Portal.PortalController.Navigation.Redirect(redirectUrl, true);
                    }
                    else
                    {
                        string redirectFunctionStg = FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("Redirect404Function");
                        if (!String.IsNullOrEmpty(redirectFunctionStg))
                        {
                            FENDANIA.Portal.PortalController.Navigation.RedirectToFunction(redirectFunctionStg);
                        }
                    }
                }
            }

            app.Context.Trace.Write("ModuleRewriter", "Exiting ModuleRewriter");
		}

        private void endRequest(object sender, EventArgs e)
        {
            // The timing comment is added only when the content type is exactly "text/html".
            if (_writeDebug && "text/html".Equals(_application.Response.ContentType))
            {
                _application.Response.Write(string.Format("{0}<!-- Begin Request Time: {1}, End Request Time: {2:HH:mm:ss.fffffff} -->"
                    , Environment.NewLine, _beginTime, DateTime.Now));
            }
        }

		#endregion
	}
}

namespace URLRewriter.Config
{
	/// <summary>
	/// This class serializes the SectionHandler xml into Ruleconfiguration class
	/// </summary>
	public class RewriterConfigSerializerSectionHandler : System.Configuration.IConfigurationSectionHandler
	{
		#region IConfigurationSectionHandler Members
		public object Create(object parent, object configContext, XmlNode section)
		{
			XmlSerializer xs = new XmlSerializer( typeof( RewriterConfiguration ) );
			return xs.Deserialize(new XmlNodeReader(section));
		}
		#endregion
	}

	/// <summary>
	/// Summary description for RewriterConfiguration.
	/// </summary>
	[System.Serializable()]
	[XmlRoot("RewriterConfig")]
	public class RewriterConfiguration
	{
        /// <summary>
        /// This collection is now deprecated but is here so the old web.config
        /// file can create this collection from it
        /// </summary>
        private RewriterRuleCollection rules = null;


        /// <summary>
        /// Static method that returns the RewriterConfig object
        /// </summary>
        /// <returns>RuleConfiguration</returns>
        public static RewriterConfiguration GetConfig()
        {
            //pull in my swanky cache
               
            if (System.Web.HttpContext.Current.Cache["RewriterConfig"] == null)
            {
                string pSiteUrlsFileName = System.Web.Hosting.HostingEnvironment.MapPath("~/SiteUrls.config");
                
                //check to see if a client SiteUrl file is present.
                //Because it should be small...we'll combine the file into one to make dependencies easier later
                string cSiteUrlsFileName = System.Web.Hosting.HostingEnvironment.MapPath("~/user_SiteUrls.config");

                //without any rules file there is nothing to read
                if (!System.IO.File.Exists(pSiteUrlsFileName) && !System.IO.File.Exists(cSiteUrlsFileName))
                    return new RewriterConfiguration();
                
                XmlSerializer xs = new XmlSerializer(typeof(RewriterConfiguration));
                RewriterConfiguration config = null;

                if (System.IO.File.Exists(pSiteUrlsFileName))
                {
                    using (XmlTextReader r = new XmlTextReader(pSiteUrlsFileName))
                    {
                        // No resolver is set, so external resources referenced by the file are not
                        // fetched while reading it.
                        r.XmlResolver = null;
                        config = xs.Deserialize(r) as RewriterConfiguration;
                    }
                }
                
                //Read the client rules (if any)...
                if (System.IO.File.Exists(cSiteUrlsFileName))
                {
                    RewriterConfiguration configClient = null;

                    using (XmlTextReader r = new XmlTextReader(cSiteUrlsFileName))
                    {
                        r.XmlResolver = null;
                        configClient = xs.Deserialize(r) as RewriterConfiguration;
                    }

                    //Combine for the configuration file or replace it if it isn't present
                    if (config == null)
                    {
                        // With no main file, the client file is used as it is. Nothing is merged,
                        // so its Delete attributes have no effect.
                        config = configClient;
                        configClient = null;
                    }

                    if (configClient != null)
                    {
                        List<RewriterRule> futureConfigs = new List<RewriterRule>();

                        for (int i = 0, j = configClient.Rules.Count; (i < j); i++)
                        {
                            RewriterRule newRule = configClient.Rules[i];

                            String thisPage = newRule.LookFor;
                            bool isReplace = false;

                            //look for an existing rule with the same pattern
                            for (int k = config.Rules.Count - 1; k >= 0; k--)
                            {
                                RewriterRule oldRule = config.Rules[k];
                                // Rules are matched by exact, case-sensitive LookFor text. The
                                // scan runs from the end, so only the last main rule with that
                                // text is changed or removed.
                                if (oldRule.LookFor == thisPage)
                                {
                                    string deleteRule = oldRule.Delete;
                                    // The delete flag is read from the matched main-file rule.
                                    // Only "true" in any case, or "1", removes it. Otherwise only
                                    // SendTo is copied from the client rule, and the main rule
                                    // keeps its Function and position.
                                    if ((!string.IsNullOrEmpty(deleteRule)) && ("true".Equals(deleteRule.ToLowerInvariant()) || "1".Equals(deleteRule)))
                                    {
                                        config.Rules.RemoveAt(k);
                                    }
                                    else
                                    {
                                        oldRule.SendTo = newRule.SendTo;
                                    }

                                    isReplace = true;
                                    break;
                                }
                            }

                            if (!isReplace)
                            {
                                futureConfigs.Add(newRule);
                            }
                        }

                        //now insert all our new rules at the TOP of the list
                        //We do it this way because if we didn't "overwrite" the
                        // "old rule" in the last step, then this entry is
                        // brand new and needs to be added to the top.
                        foreach (RewriterRule newRule in futureConfigs)
                        {
                            // Each new client rule is inserted at index 0 in turn, so new rules
                            // end up above all main rules and in reverse file order. Client rules
                            // A then B give B, A, then the main rules. This matters because
                            // Rewrite stops at the first match.
                            config.rules.Insert(0, newRule);
                        }
                    }
                }

                //watch for changes needing to be made to the files....
                System.Web.Caching.CacheDependency dependency = new System.Web.Caching.CacheDependency(new String[]
                        {
                            System.Web.Hosting.HostingEnvironment.MapPath("~/SiteUrls.config"),
                            System.Web.Hosting.HostingEnvironment.MapPath("~/user_SiteUrls.config")
                        });
                

                // Editing either file evicts the merged entry, so the next request rebuilds it
                // from both files.
                System.Web.HttpContext.Current.Cache.Insert("RewriterConfig", config, dependency);
            }

            return (RewriterConfiguration) System.Web.HttpContext.Current.Cache["RewriterConfig"];
        }


        /// <summary>
        /// This collection is now deprecated but is here so the old web.config
        /// file can create this collection from it
        /// </summary>
        public RewriterRuleCollection Rules
        {
            set { rules = value; }
            get { return rules; }
        }
    }


    /// <summary>
    /// Summary description for RewriterRule
    /// </summary>
    [System.Serializable()]
    public class RewriterRule
    {
        private string _lookFor;
        private string _sendTo;
        /// <summary>
        /// Function and Delete bind only to attributes in the namespace given on their properties.
        /// Attributes of the same name without that namespace leave them null.
        /// </summary>
        private string _qiFunction;
        private string _qiDelete;

        /// <summary>
        /// The Regex pattern to look for.
        /// </summary>
        public string LookFor
        {
            get { return _lookFor; }
            set { _lookFor = value; }
        }

        /// <summary>
        /// The string to Send the browser to if a match is found.
        /// </summary>
        public string SendTo
        {
            get { return _sendTo; }
            set { _sendTo = value; }
        }

        /// <summary>
        /// The FENDANIA pattern we were able to convert, this tells the ModuleRewriter to try the pattern without the 
        /// .aspx.  This will need to remain since there are some urls sent out that do not end in *.aspx but still
        /// need to be resolved to a menu system.
        /// </summary>
        [XmlAttribute(Namespace = "urn:com-dralerel-portal")]
        public string Function
        {
            get { return _qiFunction; }
            set { _qiFunction = value; }
        }

        /// <summary>
        /// The FENDANIA hint that this rule should be deleted.  Used only in the 
        /// /user_SiteUrls.config file.
        /// </summary>
        [XmlAttribute(Namespace = "urn:com-dralerel-portal")]
        public string Delete
        {
            get { return _qiDelete; }
            set { _qiDelete = value; }
        }
    }
}
