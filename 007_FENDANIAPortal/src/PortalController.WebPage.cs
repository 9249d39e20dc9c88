/*
 * Registers style sheets, scripts, client texts and page debug notes per request, then writes them
 * into a page. Each registry is a collection kept under a fixed key in the current call context's
 * Items, created on first use. Register methods only add entries. SetStyles and SetScripts later
 * call ApplyStyles and ApplyScripts, which turn the entries into links, script includes and
 * startup blocks on a QIPageBase page. With clear set to true, those calls empty the style,
 * include, client text, startup and doc-ready collections afterwards. Style and script names
 * follow a convention: a "user_" or "anonymous_" variant of a file sits beside it in the same
 * directory, and browser-specific variants add the browser name and major version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Specialized;
using System.Text;
using Newtonsoft.Json;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.IO;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using SC = System.ComponentModel;
using TELVINIA.Utils;
namespace FENDANIA.Portal
{
	public partial class PortalController
	{
		public static partial class WebPage
		{
			/// <summary>
			/// Registers a module style under regName and returns whether a file was registered. If
			/// the "user_" variant of the file exists, that variant is used instead of the plain
			/// file. Debug and normal names are chosen by which files exist under the module's
			/// styles directory.
			/// </summary>
			public static bool RegisterStyleSheet( FunctionModule module, Page page, string regName, bool useDebugStyles, string styleFileName, string styleFileNameDebug, bool ignoreUser = false )
			{
				// A name that is already registered counts as success, so the first registration
				// of a name wins.
				if( IsStyleSheetRegistered( regName ) )
					return true;

				// Tries the "user_" variant first. The recursive call gets names that already
				// start with "user_", so it recurses only once. If it succeeds, the plain file is
				// never registered under the same name.
				if( !ignoreUser && !styleFileName.StartsWith( "user_", StringComparison.InvariantCultureIgnoreCase ) )
				{
					if( RegisterStyleSheet( module, page, regName, useDebugStyles, "user_" + styleFileName, "user_" + styleFileNameDebug ) )
						return true;
				}
				
				string dir = Settings.GetStylesDirectory( module );
				// Without a page, the unresolved directory path becomes the href prefix.
				string href = page == null ? dir : page.ResolveUrl(dir);
				// An empty registration name falls back to the file name, so the same file is not
				// registered twice.
				if( string.IsNullOrEmpty( regName ) ) regName = styleFileName;
				string file = href + styleFileName;

				// && binds tighter than ||, so the debug name is used when debug styles are wanted
				// and the debug file exists, or whenever the normal file is missing. For example,
				// with "a.css" absent and "a.debug.css" present, the debug file is picked even if
				// useDebugStyles is false.
				if( useDebugStyles && File.Exists( HostingEnvironment.MapPath( dir + styleFileNameDebug ) ) || !File.Exists( HostingEnvironment.MapPath( dir + styleFileName ) ) )
				{
					file = href + styleFileNameDebug;
					styleFileName = styleFileNameDebug;
				}

				bool ok = false;
				// The file chosen above is checked again. If neither name exists on disk, nothing
				// is registered and false is returned.
				if( File.Exists( HostingEnvironment.MapPath( dir + styleFileName ) ) )
				{
					RegisterStyleSheet( regName, file );
					ok = true;
				}

				return ok;
			}

			/// <summary>
			/// Stil-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// Neuer Stil von Portal 8
			/// </summary>
			public static bool RegisterStyleSheet( string regName, string styleFileName, Version bsVersion )
			{
				// With no version given, this is the plain two-argument registration.
				if( bsVersion == null )
				{
					return RegisterStyleSheet( regName, styleFileName );
				}

				if( styleFileName.EndsWith(".css") )
				{
					styleFileName = styleFileName.Substring( 0, styleFileName.Length - 3 );
				}
				bool ok = !RegisterStyleSheet( regName, styleFileName + ".bs" + bsVersion + ".js" )
				          || !RegisterStyleSheet( regName, styleFileName + ".bs" + bsVersion.Major + ".js" )
				          || !RegisterStyleSheet( regName, styleFileName + ".bs.js" );
				return ok;
			}

			/// <summary>
			/// Stil-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterStyleSheet( string regName, string styleFileName )
			{
				var styleSheets = GetRegisteredStyleSheets( );
				// Duplicate names are ignored but reported as success, so callers cannot tell a
				// new registration from an existing one.
				if( styleSheets.Exists( x => x.Key == regName ) )
					return true;
					
				if( !string.IsNullOrEmpty( styleFileName ) )
				{
					if( ( styleFileName.Substring( 1, 1 ) == ":" || styleFileName.StartsWith("file://") ) && !File.Exists( styleFileName ) )
						return false;
				}

				// Entries are appended, and ApplyStyles emits them in list order, so registration
				// order becomes link order on the page.
				styleSheets.Add( new KeyValuePair<string,string>( regName, styleFileName ) );
				return true;
			}

			/// <summary>
			/// Stil-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterStyleSheet( string insertPointName, string regName, string styleFileName )
			{
				// Same rules as the two-argument overload, but the new entry is placed in front of
				// the entry named insertPointName.
				var styleSheets = GetRegisteredStyleSheets( );
				if( styleSheets.Exists( x => x.Key == regName ) )
					return true;

				if( styleFileName.Substring( 1, 1 ) == ":" || styleFileName.StartsWith("file://") )
				{
					if( !File.Exists( styleFileName ) )
						return false;
				}
				
				// When insertPointName is empty or no entry has that key, the entry is appended at
				// the end instead.
				int pos = string.IsNullOrEmpty( insertPointName ) ? -1 : styleSheets.FindIndex( x => x.Key == insertPointName );
				if( pos == -1 )
				{
					styleSheets.Add( new KeyValuePair<string,string>( regName, styleFileName ) );
				}
				else
				{
					// Insert at the marker's index puts the new sheet before the marker. Later
					// inserts at the same marker land after earlier ones, so they keep their
					// registration order.
					styleSheets.Insert( pos, new KeyValuePair<string,string>( regName, styleFileName ) );
				}

				return true;
			}

			/// <summary>
			/// Stil-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static void RegisterStyleSheet( FunctionModule module, string regName, string styleFileName ) 
			{
				var styleSheets = GetRegisteredStyleSheets( );
				if( styleSheets.Exists( x => x.Key == regName ) )
					return;

				string dir = Settings.GetStylesDirectory( module );
				// The module's styles directory is joined with the file name as is, with no
				// existence check and no result.
				styleSheets.Add( new KeyValuePair<string,string>( regName, dir + styleFileName ) );
			}
				
			/// <summary>
			/// Prüft, ob eine Stil-Datei unter dem angegebenen Namen registriert ist.
			/// </summary>
			public static bool IsStyleSheetRegistered( string regName ) 
			{
				var styleSheets = GetRegisteredStyleSheets( );
				return styleSheets.Exists( x => x.Key == regName );
			}

			/// <summary>
			/// Stil-Datei mit dem angegebenen Namen aus der Registrierung entfernen.
			/// </summary>
			public static void RemoveStyleSheet( string regName ) 
			{
				var styleSheets = GetRegisteredStyleSheets( );
				// Removes every entry with this key. An unknown name does nothing.
				styleSheets.RemoveAll( x => x.Key == regName );
			}

			[SC.DesignerSerializationVisibility( SC.DesignerSerializationVisibility.Hidden )]
			public static List<KeyValuePair<string,string>> GetRegisteredStyleSheets( ) 
			{
				// Without a call context there is nowhere to keep the list. A fresh, unstored list
				// is returned, so anything registered into it is lost.
				if( HttpCallContext.Current == null || HttpCallContext.Current.Items == null )
				{
					return new List<KeyValuePair<string, string>>();	// if called from Global.asax and no context/page available
				}

				// The list lives in the call context's Items under "System.StyleSheets", so all
				// callers in the same request share it.
				List<KeyValuePair<string,string>> styleSheets = HttpCallContext.Current.Items[ "System.StyleSheets" ] as List<KeyValuePair<string,string>>;
				if( styleSheets == null )
				{
					// Double-checked creation under a lock on Items: the lookup is repeated inside
					// the lock so that two concurrent first calls cannot each store their own
					// list.
					lock( HttpCallContext.Current.Items )
					{
						styleSheets = HttpCallContext.Current.Items[ "System.StyleSheets" ] as List<KeyValuePair<string,string>>;
						if( styleSheets == null )
						{
							styleSheets = new List<KeyValuePair<string, string>>( );
							HttpCallContext.Current.Items[ "System.StyleSheets" ] = styleSheets;
						}
					}
				}

				return styleSheets;
			}

			public static void ApplyStyles( Page webPage, bool clear )
			{
				// Only QIPageBase pages can receive links. Other pages leave the registry
				// untouched, even when clear is true.
				if( webPage is QIPageBase page )
				{
					var styleSheets = GetRegisteredStyleSheets();
					if( styleSheets != null && styleSheets.Count > 0 )
					{
						bool useSystemCssFiles = Settings.UseSystemCssFiles;
						string appVer = HttpUtility.UrlEncode(Settings.ResourceVersion);
						for( int n = 0; n < styleSheets.Count; n++ )
						{
							var regNameFilePair = styleSheets[n];
							string regName = regNameFilePair.Key;
							// Names wrapped in "***" on both sides mark insertion points (such as
							// "***ModuleStyles***") and are never written as links.
							if( regName.StartsWith("***") && regName.EndsWith("***") )
								continue;

							// When system CSS files are switched off, only entries whose name
							// starts with "*usercss*" are emitted. That prefix is stripped from
							// the name passed to AddStyleSheet.
							if( !useSystemCssFiles && !regName.StartsWith( "*usercss*" ) )
								continue;

							// erzwinge das Neuladen der Seite nach einem Upgrade des Portals
							string href = page.ResolveUrl( regNameFilePair.Value );
							// The resource version is appended as a query value so browsers fetch
							// a new copy after an upgrade. "/css/a.css" gets "?" plus the encoded
							// version, while "/css/a.css?t=1" gets "&" plus it.
							string ver = (href.IndexOf( "?", StringComparison.Ordinal ) == -1 ? "?" : "&") + appVer;

							page.AddStyleSheet( regName.Replace( "*usercss*", "" ), href + ver );
						}

						// Clearing after emitting keeps a second ApplyStyles call in the same
						// request from adding the same links again.
						if( clear ) styleSheets.Clear();
					}
				}
			}

			/// <summary>
			/// Builds the style list for a page and then writes it. Skin, module and template
			/// styles are registered only when system CSS files are on. Applying, reordering and
			/// de-duplicating happen in every case.
			/// </summary>
			public static void SetStyles( Page page )
			{
				if( Settings.UseSystemCssFiles )
				{
					bool ignoreUserTemplate = Tools.StringToBool( Configuration.GetConfigurationValue( null, "Templates.IgnoreUser" ) );
					// set FENDANIA-Portal skin stylesheet
					string skinPath = GetSkinPath( );
					if( skinPath != null )
					{
						// The skin control path is turned into a lower-case CSS path, for example
						// "~/Skins/Main.ascx" becomes "~/skins/main.css".
						string skinUrl = skinPath.ToLower().Replace(".ascx", ".css");
						int pos = skinUrl.LastIndexOf('/');
						if( pos > -1 )
						{
							// Anonymous visitors get "anonymous_main.css" if it exists, otherwise
							// "user_main.css". Signed-in users always get "user_main.css". A path
							// without '/' keeps its plain name.
							if( User.IsAnonymous() )
							{
								skinUrl = skinUrl.Substring(0,pos) + "/anonymous_" + skinUrl.Substring( pos + 1 );
								if( !File.Exists( HostingEnvironment.MapPath( skinUrl ) ) )
									skinUrl = skinUrl.Substring(0,pos) + "/user_" + skinUrl.Substring( pos + 1 );
							}
							else 
							{
								skinUrl = skinUrl.Substring(0,pos) + "/user_" + skinUrl.Substring( pos + 1 );
							}
						}

						if( File.Exists( HostingEnvironment.MapPath( skinUrl ) ) )
							RegisterStyleSheet( "QIPortal_user_skin_css", skinUrl );
					}

					// set Skin-Dependent module styles
					var ctx = HttpCallContext.Current;
					// The browser name picks the browser-specific variants of the style files.
					string bName = ctx.Request.Browser.Browser;
					string userAgent = ctx.Request.Browser[""] ?? ctx.Request.Headers["User-Agent"] ?? string.Empty;
					// A user agent reported as Safari that contains "chrome/" is treated as
					// "CHROME". Any other user agent containing "Trident" becomes "IE".
					if( "AppleMAC-Safari".Equals( bName, StringComparison.InvariantCultureIgnoreCase ) )
					{
						if( userAgent.IndexOf( "chrome/", StringComparison.InvariantCultureIgnoreCase ) > -1 )
						{
							bName = "CHROME";
						}
					}
					else if( userAgent.IndexOf( "Trident", StringComparison.InvariantCultureIgnoreCase ) > -1 )
					{
						bName = "IE";
					}

					// Drops an existing link ending in "/module.css" from the page's CSS container
					// before module styles are registered.
					RemoveStyle( page, "module.css" );
					// The list of modules used on the page is read once and removed from Items. A
					// second SetStyles call in the same request therefore falls back to QIPortal
					// styles only.
					var fms = ctx.Items["System.FunctionModulesUsed"] as List<FunctionModule>;
					ctx.Items.Remove( "System.FunctionModulesUsed" );

					if( fms != null )
					{
						for( int fm = 0; fm < fms.Count; fm++ )
						{
							SetFunctionModuleStyles( ignoreUserTemplate, bName, fms[fm] );
						}
					}
					else
					{
						SetFunctionModuleStyles( ignoreUserTemplate, bName, FunctionModule.QIPortal );
					}

					// set Portal-Skins
					string templateStyleName = Configuration.GetConfigurationValue( "TemplatesDir" );
					// Template styles are looked up for four fixed modules, under the same
					// "TemplatesDir" subfolder of each module's templates directory.
					if( !string.IsNullOrEmpty( templateStyleName ) )
					{
						templateStyleName = VirtualPathUtility.AppendTrailingSlash( templateStyleName );
						// For example, with TemplatesDir "Blue" the QIPortal lookup starts from
						// its templates directory plus "Blue/", then checks Template.css and its
						// browser variants.
						RegisterTemplateStyle( Settings.GetTemplatesDirectory( FunctionModule.QIPortal ) + templateStyleName, bName, "QIPortal" );
						RegisterTemplateStyle( Settings.GetTemplatesDirectory( FunctionModule.QIShop ) + templateStyleName, bName, "QIShop" );
						RegisterTemplateStyle( Settings.GetTemplatesDirectory( FunctionModule.QIHelpDesk ) + templateStyleName, bName, "QIHelpDesk" );
						RegisterTemplateStyle( Settings.GetTemplatesDirectory( FunctionModule.QIPublish ) + templateStyleName, bName, "QIPublish" );
					}
				}

				// The order matters: styles are written first, include links are then moved to the
				// end so they can override portal styles, and duplicate hrefs are removed last.
				ApplyStyles( page, true );
				MoveIncludeStyleSheetsToEnd( page ); // move link-includes (scripts from global include directory) after portal.js for correct overloading!
				RemoveDuplicateStyleSheets( page );
			}

			/// <summary>
			/// Registers a module's base and user styles in front of the "***ModuleStyles***"
			/// marker. Base styles use the "{module}_css" key and user or anonymous styles the
			/// "{module}_user_css" key. Browser variants of each are added unless the user template
			/// is ignored.
			/// </summary>
			public static void SetFunctionModuleStyles( bool ignoreUserTemplate, string bName, FunctionModule functionModule )
			{
				if( !Settings.UseSystemCssFiles )
					return;
					
				// With DevelopmentPortal on, the ".min.css" files are skipped and the readable
				// ".css" files are always used.
				bool developmentPortal = Tools.StringToBool( Configuration.GetConfigurationValue( null, "DevelopmentPortal" ) );

				string moduleName = null;
				// The four known modules have fixed names. Any other module except Unknown uses
				// its enum name. Unknown registers nothing.
				if( functionModule == FunctionModule.QIShop )
					moduleName = "QIShop";
				else if( functionModule == FunctionModule.QIHelpDesk )
					moduleName = "QIHelpDesk";
				else if( functionModule == FunctionModule.QIPublish )
					moduleName = "QIPublish";
				else if( functionModule == FunctionModule.QIPortal )
					moduleName = "QIPortal";
				else if( functionModule != FunctionModule.Unknown )
					moduleName = functionModule.ToString();
				
				if( moduleName == null )
					return;
					  
				// For example, QIShop first tries "{module dir}/css/QIShop.min.css" and then
				// "{module dir}/css/QIShop.css".
				string moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/{moduleName}.min.css";
				if( !developmentPortal && File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
					RegisterStyleSheet( "***ModuleStyles***", $"{moduleName}_css", moduleStyle );
				else 
				{
					moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/{moduleName}.css";
					if( File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
						RegisterStyleSheet( "***ModuleStyles***", $"{moduleName}_css", moduleStyle );
				}

				// moduleStyle here is the path tested last. It may be the ".css" fallback even
				// when that file does not exist, and the browser variants are derived from it
				// either way.
				if( !ignoreUserTemplate )
					CheckForBrowserTemplate( moduleStyle, bName, moduleName );

				// Anonymous visitors try anonymous_{module}.min.css, then anonymous_{module}.css,
				// then the user_ pair. Each .min file is skipped in development mode or when it is
				// missing.
				if( User.IsAnonymous() )
				{
					moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/anonymous_{moduleName}.min.css";
					if( developmentPortal || !File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
						moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/anonymous_{moduleName}.css";
					if( !File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
					{
						moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/user_{moduleName}.min.css";
						if( developmentPortal || !File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
							moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/user_{moduleName}.css";
					}
				}
				else
				{
					moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/user_{moduleName}.min.css";
					if( developmentPortal || !File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
						moduleStyle = $"{Settings.GetModuleDirectory( functionModule )}/css/user_{moduleName}.css";
				}
				// Only the final candidate is checked. If it is missing, no user style is
				// registered, but its browser variants are still looked for below.
				if( File.Exists( HostingEnvironment.MapPath( moduleStyle ) ) )
					RegisterStyleSheet( "***ModuleStyles***", $"{moduleName}_user_css", moduleStyle );

				if( !ignoreUserTemplate )
					CheckForBrowserTemplate( moduleStyle, bName, moduleName );
			}

			/// <summary>
			/// Registers browser-specific variants of a style path when they exist. For
			/// "x/QIShop.css", bName "IE" and major version "11", it checks "x/QIShop_IE.css" and
			/// then "x/QIShop_IE11.css".
			/// </summary>
			public static void CheckForBrowserTemplate( string path, string bName, string moduleName )
			{
				// Replace affects every ".css" in the path, so "QIShop.min.css" becomes
				// "QIShop.min_IE.css".
				path = path.Replace(".css", "_" + bName + ".css");
				if( File.Exists( HostingEnvironment.MapPath( path ) ) )
					RegisterStyleSheet( moduleName + "_user_skin_" + bName + "_css", path);

				// Reading the browser capabilities can throw HttpUnhandledException. That only
				// skips the version variant, and the catch ignores it.
				try 
				{
					var req = HttpCallContext.Current.Request;
					var version = req.Browser["majorversion"];
					if( !string.IsNullOrEmpty( version ) )
					{
						// The version is added to the already browser-specific path, so the result
						// carries both the browser name and the version.
						path = path.Replace(".css", version + ".css");
						if( File.Exists( HostingEnvironment.MapPath( path ) ) )
							RegisterStyleSheet( moduleName + "_user_skin_" + bName + version + "_css", path);
					}
				}
				catch(HttpUnhandledException)
				{
				}
			}

			/// <summary>
			/// Registers "Template.css", "Template_{bName}.css" and "Template_{bName}{major}.css"
			/// from bPath, each only if it exists, under keys built from regName, for example
			/// "QIShop_template_IE_css".
			/// </summary>
			public static void RegisterTemplateStyle( string bPath, string bName, string regName )
			{
				string path = bPath + "Template.css";
				if( File.Exists( HostingEnvironment.MapPath( path ) ) )
					RegisterStyleSheet( regName + "_template_css", path);

				path = bPath + "Template_" + bName + ".css";
				if( File.Exists( HostingEnvironment.MapPath( path ) ) )
					RegisterStyleSheet( regName + "_template_" + bName + "_css", path);

				try 
				{
					var req = HttpCallContext.Current.Request;
					var version = req.Browser["majorversion"];
					if( !string.IsNullOrEmpty( version ) )
					{
						// As in CheckForBrowserTemplate, a failure while reading the major version
						// only skips this last variant.
						path = bPath + "Template_" + bName + version + ".css";
						if( File.Exists( HostingEnvironment.MapPath( path ) ) )
							RegisterStyleSheet( regName + "_template_" + bName + version + "_css", path);
					}
				}
				catch(HttpUnhandledException)
				{
				}
			}

			/// <summary>
			/// Removes links whose href repeats an earlier one, comparing hrefs case-insensitively
			/// by lowering them. The first occurrence in control order is kept.
			/// </summary>
			public static void RemoveDuplicateStyleSheets( Page page )
			{
				var headCtrl = page.FindControl(QIPageBase.CssContainerName);
				if( headCtrl != null )
				{
					List<string> links = new List<string>();
					List<Control> cRemove = new List<Control>();
					for( int n = 0; n < headCtrl.Controls.Count; n++ )
					{
						var link = headCtrl.Controls[n] as HtmlLink;
						if( link == null )
							continue;

						// A link without an href would make ToLower fail here.
						string href = link.Href.ToLower();
						if( links.Contains(href) )
							cRemove.Add(link);
						else 
							links.Add(href);
					}

					// Removal happens after the scan so that removing controls does not shift the
					// indices still being visited.
					for( int n = 0; n < cRemove.Count; n++ )
						headCtrl.Controls.Remove(cRemove[n]);
				}
			}

			/// <summary>
			/// Removes the first link whose lower-cased href ends with "/" plus styleName. The name
			/// must be given in lower case to match, and later matches stay on the page.
			/// </summary>
			public static void RemoveStyle( Page page, string styleName )
			{
				var headCtrl = page.FindControl(QIPageBase.CssContainerName);
				if( headCtrl != null )
				{
					for( int n = 0; n < headCtrl.Controls.Count; n++ )
					{
						var link = headCtrl.Controls[n] as HtmlLink;
						if( link == null )
							continue;

						string href = link.Href.ToLower();
						if( href.EndsWith( "/" + styleName ) )
						{
							headCtrl.Controls.RemoveAt(n);
							break;
						}
					}
				}
			}

			/// <summary>
			/// Always writes the text to the diagnostics stream. It is kept for the page head only
			/// when debug output is requested, and ApplyScripts writes the collected notes into the
			/// header.
			/// </summary>
			public static void AddPageDebugInfo( string text )
			{
				// write page take result to debug stream
				PortalController.Diagnostics.WriteDebugLine( text );       

				// write debug info into page (only when requested)
				var ctx = HttpCallContext.Current;
				// The query string value "1" switches page output on for one request. Otherwise
				// the configuration value System/WritePageDebugInfo decides, and it defaults to
				// "false".
				bool writeDebugInfo = ctx.Request.QueryString[ "WritePageDebugInfo" ] == "1";
				if( !writeDebugInfo )
					writeDebugInfo = Tools.StringToBool( Configuration.GetConfigurationValue( "System", "WritePageDebugInfo", "false" ) );

				if( !writeDebugInfo )
					return;

				// Per-request list under "System.PageDebugInfo", created with the same
				// double-checked locking as the other registries.
				List<string> scripts = HttpCallContext.Current.Items[ "System.PageDebugInfo" ] as List<string>;
				if( scripts == null )
				{
					lock( HttpCallContext.Current.Items )
					{
						scripts = HttpCallContext.Current.Items[ "System.PageDebugInfo" ] as List<string>;
						if( scripts == null )
						{
							scripts = new List<string>( );
							HttpCallContext.Current.Items[ "System.PageDebugInfo" ] = scripts;
						}
					}
				}

				// Text that does not already contain "<!--" is wrapped in an HTML comment, so it
				// is not visible in the rendered page.
				scripts.Add( text.Contains( "<!--" ) ? text : "<!-- " + text + " -->" );
			}

			/// <summary>
			/// Script registrieren.
			/// </summary>
			public static void RegisterStartupScript( string regName, string script )
			{
				var startupScripts = GetRegisteredStartupScripts( );
				// The NameValueCollection indexer returns null for a missing key, so the first
				// script registered under a name wins and later ones are ignored.
				if( startupScripts[ regName ] != null )
					return;

				startupScripts.Add( regName, script );
			}

			/// <summary>
			/// Script registrieren.
			/// </summary>
			public static void RegisterStartupScript( string regName, string script, int insertPos )
			{
				var startupScripts = GetRegisteredStartupScripts();
				if( startupScripts[regName] != null )
					return;

				// An insertPos at or beyond the count simply appends.
				if( insertPos >= startupScripts.Count )
					startupScripts.Add( regName, script );
				else 
				{
					// NameValueCollection has no insert, so the entries are copied into a new
					// collection with the new script placed at insertPos. For keys A, B, C and
					// insertPos 1 the order becomes A, new, B, C.
					NameValueCollection newScript = new NameValueCollection();
					for( int n = 0; n < insertPos; n++ )
					{
						newScript.Add( startupScripts.GetKey(n), startupScripts[n] );
					}
					newScript.Add( regName, script );
					for( int n = insertPos; n < startupScripts.Count; n++ )
					{
						newScript.Add( startupScripts.GetKey(n), startupScripts[n] );
					}
					// The rebuilt entries are copied back into the same collection object, so the
					// copy stored in Items and any held references see the new order.
					startupScripts.Clear();
					startupScripts.Add( newScript );
				}
			}

			/// <summary>
			/// Prüft, ob eine JavaScript-Datei unter dem angegebenen Namen registriert ist.
			/// </summary>
			public static bool IsStartupScriptRegistered( string regName )
			{
				var startupScripts = GetRegisteredStartupScripts();
				return startupScripts[regName] != null;
			}

			/// <summary>
			/// Script aus der Registrierung entfernen.
			/// </summary>
			public static void RemoveStartupScript( string regName )
			{
				var startupScripts = GetRegisteredStartupScripts();
				startupScripts.Remove( regName );
			}

			[ SC.DesignerSerializationVisibility( SC.DesignerSerializationVisibility.Hidden ) ]
			public static NameValueCollection GetRegisteredStartupScripts( )
			{
				// Unlike the style and doc-ready registries, this one has no branch for a missing
				// call context. Items must be available here.
				NameValueCollection scripts = HttpCallContext.Current.Items[ "System.ClientStartupScripts" ] as NameValueCollection;
				if( scripts == null )
				{
					lock( HttpCallContext.Current.Items )
					{
						scripts = HttpCallContext.Current.Items[ "System.ClientStartupScripts" ] as NameValueCollection;
						if( scripts == null )
						{
							scripts = new NameValueCollection( );
							HttpCallContext.Current.Items[ "System.ClientStartupScripts" ] = scripts;
						}
					}
				}

				return scripts;
			}

			/// <summary>
			/// Script registrieren.
			/// </summary>
			public static void RegisterDocReadyScript( string regName, string script )
			{
				var startupScripts = GetRegisteredDocReadyScripts( );
				// Setting through the indexer replaces an earlier script with the same name, so
				// for doc-ready scripts the last registration wins.
				startupScripts[ regName ] = script;
			}

			/// <summary>
			/// Prüft, ob eine JavaScript-Datei unter dem angegebenen Namen registriert ist.
			/// </summary>
			public static bool IsDocReadyScriptRegistered( string regName )
			{
				var startupScripts = GetRegisteredDocReadyScripts( );
				return startupScripts[regName] != null;
			}

			/// <summary>
			/// Script aus der Registrierung entfernen.
			/// </summary>
			public static void RemoveDocReadyScript( string regName )
			{
				var startupScripts = GetRegisteredDocReadyScripts( );
				startupScripts.Remove( regName );
			}

			[ SC.DesignerSerializationVisibility( SC.DesignerSerializationVisibility.Hidden ) ]
			public static NameValueCollection GetRegisteredDocReadyScripts( )
			{
				if( HttpCallContext.Current == null || HttpCallContext.Current.Items == null )
				{
					return new NameValueCollection( );
				}

				NameValueCollection scripts = HttpCallContext.Current.Items[ "System.ClientDocReadyScripts" ] as NameValueCollection;
				if( scripts == null )
				{
					lock( HttpCallContext.Current.Items )
					{
						scripts = HttpCallContext.Current.Items[ "System.ClientDocReadyScripts" ] as NameValueCollection;
						if( scripts == null )
						{
							scripts = new NameValueCollection( );
							HttpCallContext.Current.Items[ "System.ClientDocReadyScripts" ] = scripts;
						}
					}
				}

				return scripts;
			}

			public static void RegisterClientText( string textID )
			{
				RegisterClientText( textID, null );
			}
			public static void RegisterClientText( string textID, string defaultText )
			{
				var texts = GetRegisteredClientTexts( );
				// Registering the same ID again overwrites its default text.
				texts[textID] = defaultText;
			}
			public static bool IsClientTextRegistered( string textID )
			{
				var texts = GetRegisteredClientTexts();
				return texts[textID] != null;
			}
			public static void RemoveClientText( string textID )
			{
				var texts = GetRegisteredClientTexts();
				texts.Remove( textID );
			}

			[ SC.DesignerSerializationVisibility( SC.DesignerSerializationVisibility.Hidden ) ]
			public static NameValueCollection GetRegisteredClientTexts( )
			{
				// Outside a request an empty, unstored collection is returned, so registrations
				// made then are dropped.
				if( HttpCallContext.Current == null || HttpCallContext.Current.Items == null )
				{
					return new NameValueCollection( );
				}

				NameValueCollection texts = HttpCallContext.Current.Items[ "System.ClientTexts" ] as NameValueCollection;
				if( texts == null )
				{
					lock( HttpCallContext.Current.Items )
					{
						texts = HttpCallContext.Current.Items[ "System.ClientTexts" ] as NameValueCollection;
						if( texts == null )
						{
							texts = new NameValueCollection( );
							HttpCallContext.Current.Items[ "System.ClientTexts" ] = texts;
						}
					}
				}

				return texts;
			}

			public static void ApplyScripts( Page webPage, bool clear )
			{
				if( webPage is QIPageBase page )
				{
					// Debug notes collected by AddPageDebugInfo are written into the page header,
					// one per line. This list is not cleared here.
					var pageDebugInfo = HttpCallContext.Current.Items[ "System.PageDebugInfo" ] as List<string>;
					if( pageDebugInfo != null )
					{
						var debugInfo = new LiteralControl( "\n" + string.Join( "\n", pageDebugInfo.ToArray( ) ) + "\n" );
						webPage.Header.Controls.Add( debugInfo );
					}

					var scripts = GetRegisteredIncludeScripts();
					if( scripts != null && scripts.Count > 0 )
					{
						// Include scripts get the same version query as styles, so cached copies
						// are replaced after an upgrade.
						string appVer = HttpUtility.UrlEncode(Settings.ResourceVersion);
						// DeferJavaScripts from configuration decides whether every include is
						// added deferred.
						bool defer = Tools.StringToBool( Configuration.GetConfigurationValue( null, "DeferJavaScripts", "false" ) );
						
						for( int n = 0; n < scripts.Count; n++ )
						{ 
							string regName = scripts.GetKey( n );

							// erzwinge das Neuladen der Seite nach einem Upgrade des Portals
							string script = webPage.ResolveUrl( scripts[n] );
							string ver = (script.IndexOf( "?", StringComparison.Ordinal )==-1 ? "?" : "&" )  + appVer;

							page.AddScriptInclude( regName, script + ver, defer );
						}
						
						if( clear ) scripts.Clear();
					}

					var sb = new StringBuilder();
					scripts = GetRegisteredClientTexts();
					if( scripts != null && scripts.Count > 0 )
					{
						for( int n = 0; n < scripts.Count; n++ )
						{ 
							var key = scripts.GetKey(n);
							var defaultText = scripts[n];
							// Each client text becomes a QIPortalAPI.setText call. Its value comes
							// from the localized text for the ID, and the registered default is
							// passed along to that lookup.
							sb.AppendFormat( "QIPortalAPI.setText('{0}', '{1}');\n", key, PortalController.Globalization.GetText( key, defaultText ) );
						}
						
						if( clear ) scripts.Clear();
					}
					if( sb.Length > 0 )
					{
						// All client texts go into one startup block keyed "clientTexts". The
						// builder is then emptied so it can collect the next block.
						webPage.ClientScript.RegisterStartupScript( typeof(Page), "clientTexts", sb.ToString(), true ); 
						sb.Length = 0;
					}

					// Startup scripts are concatenated in their registration order into a single
					// block registered as "StartupScripts".
					scripts = GetRegisteredStartupScripts();
					if( scripts != null && scripts.Count > 0 )
					{
						for( int n = 0; n < scripts.Count; n++ )
						{ 
							sb.Append( scripts[n] );
						}
						
						if( clear ) scripts.Clear();
					}
					if( sb.Length > 0 )
					{
						webPage.ClientScript.RegisterStartupScript( typeof(Page), "StartupScripts", sb.ToString(), true ); 
						sb.Length = 0;
					}

					// Doc-ready scripts are collected into the builder but not registered on their
					// own. They become part of the block built below.
					scripts = GetRegisteredDocReadyScripts();
					if( scripts != null && scripts.Count > 0 )
					{
						for( int n = 0; n < scripts.Count; n++ )
						{ 
							sb.Append( scripts[n] );
						}
						
						if( clear ) scripts.Clear();
					}

					// The cookie consent line is always added to the doc-ready code: signed-in
					// users get their stored choice, and anonymous visitors get the cookie bar.
					if( User.IsUserAuthenticated() )
					{
						var pp = GetService<IPortalPersistence>();
						string csa = null;
						DateTime lasts = DateTime.Now;
						DateTime? lastc;
						pp?.Get("CookiesConsent", null, User.CurrentUserId, out csa, out lasts, out lastc );

						// A stored "false" expires after CookieConsentResetMonths months (default
						// 12), counted from the date returned by the persistence call. With 12 and
						// a stored date over a year old, the choice is dropped and the user is
						// asked again.
						if( "false".Equals( csa ) )
						{
							int months = int.Parse( Configuration.GetConfigurationValue( null, "CookieConsentResetMonths", "12" ) );
							if( DateTime.Now > lasts.AddMonths( months ) )
							{
								// Cookie Consent Reset
								csa = null;
							}
						}
						// When there is no stored value, for example because no persistence
						// service exists, the literal undefined is passed, which marks the consent
						// as unknown.
						if( string.IsNullOrEmpty( csa ) )
							csa = "undefined";    // unknown state
						// The stored value is inserted as a raw JavaScript literal, so only values
						// such as "true", "false" or "undefined" form a valid call.
						sb.Append( "QIPortalAPI.setCookiesAllowed(" + csa + ");\n" );
					}
					else
					{
						// The cookie bar is shown only when the $.cookieBar plugin is loaded on
						// the page.
						sb.Append( "if ($.cookieBar)\n\t$.cookieBar(QIPortalAPI.cookieBarOptions);" );
					}

					// The doubled braces are literal braces in the interpolated string. The
					// collected code runs inside a listener for the 'QIPortal.init' event rather
					// than immediately.
					string docReadyScripts = $"\ndocument.addEventListener('QIPortal.init', function() {{\n{sb}\n}});\n";

					// This block is registered on every call for a QIPageBase page, even when no
					// doc-ready scripts were registered, because it always carries the cookie
					// line.
					webPage.ClientScript.RegisterStartupScript( typeof(Page), "docReadyScripts", docReadyScripts, true ); 
				}
			}

			/// <summary>
			/// Standard JavaScript- und CSS-Dateien registrieren.
			/// </summary>
			public static void SetScripts( Page page )
			{
				// register scripts in page
				ApplyScripts( page, true );
			}
			
			/// <summary>
			/// Patch JavaScript-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterScriptInclude( string regName, string scriptFileName )
			{
				var scriptIncludes = GetRegisteredIncludeScripts();
				if( scriptIncludes[regName] != null )
					return true;

				string scriptPath = scriptFileName;
				// Paths starting with "/", "~" or "." are mapped to a physical path only for the
				// existence check below. The original path is what gets stored.
				if( scriptFileName.StartsWith("/") || scriptFileName.StartsWith("~") || scriptFileName.StartsWith(".") )
					scriptFileName = HostingEnvironment.MapPath( scriptFileName );
				
				if( scriptFileName.Substring( 1, 1 ) == ":" || scriptFileName.StartsWith("file://") )
				{
					if( !File.Exists( scriptFileName ) )
						return false;
				}

				// Adding is safe from duplicate keys because an existing name returned early
				// above.
				scriptIncludes.Add( regName, scriptPath );
				return true;
			}

			/// <summary>
			/// JavaScript-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterScriptInclude( FunctionModule module, string regName, string scriptFileName ) 
			{
				var scriptIncludes = GetRegisteredIncludeScripts();
				if( scriptIncludes[regName] != null )
					return true;

				scriptFileName = Settings.GetScriptsDirectory( module ) + scriptFileName;
				if( scriptFileName.Substring( 1, 1 ) == ":" || scriptFileName.StartsWith("file://") )
				{
					if( !File.Exists( scriptFileName ) )
						return false;
				}

				scriptIncludes.Add( regName, scriptFileName );
				return true;
			}

			/// <summary>
			/// JavaScript-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterScriptInclude( FunctionModule module, System.Web.UI.Page page, string regName, string scriptName ) 
			{
				// Uses the class's UseDebugScripts setting and the same name for the normal and
				// the debug file.
				return RegisterScriptInclude( module, page, regName, UseDebugScripts, scriptName, scriptName );
			}

			/// <summary>
			/// JavaScript-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterScriptInclude( FunctionModule module, System.Web.UI.Page page, string regName, string scriptName, string scriptNameDebug ) 
			{
				return RegisterScriptInclude( module, page, regName, UseDebugScripts, scriptName, scriptNameDebug );
			}

			/// <summary>
			/// JavaScript-Datei mit dem angegebenen Namen registrieren (wenn noch nicht vorhanden).
			/// </summary>
			public static bool RegisterScriptInclude( FunctionModule module, System.Web.UI.Page page, string regName, bool useDebugScripts, string scriptName, string scriptNameDebug ) 
			{
				// Unlike the style version, both the base script and its "user_" variant are
				// registered here. The user script is added under "user_" plus regName after the
				// base script, so it loads later.
				if( IsScriptIncludeRegistered( regName ) )
					return true;
					
				string dir = Settings.GetScriptsDirectory( module );
				string href = page.ResolveUrl(dir);
				if( string.IsNullOrEmpty( regName ) ) regName = scriptName;

				string file = href + scriptName;
				// The same precedence rule applies as for style sheets: the debug file is used
				// when debug is on and it exists, or whenever the normal file is missing.
				if( useDebugScripts && File.Exists( HostingEnvironment.MapPath( dir + scriptNameDebug ) ) || !File.Exists( HostingEnvironment.MapPath( dir + scriptName ) ) )
				{
					file = href + scriptNameDebug;
					scriptName = scriptNameDebug;
				}

				bool ok = false;
				if( File.Exists( HostingEnvironment.MapPath( dir + scriptName ) ) )
				{
					RegisterScriptInclude( regName, file );
					ok = true;
				}

				if( !scriptName.StartsWith( "user_", StringComparison.InvariantCultureIgnoreCase ) )
				{
					// The result is true if either the base or the user script was registered. The
					// recursion stops after one level because the names it passes already start
					// with "user_".
					ok |= RegisterScriptInclude( module, page, "user_" + regName, useDebugScripts, "user_" + scriptName, "user_" + scriptNameDebug );
				}

				return ok;
			}
		}
	}
}
