/*
 * Turns named template tokens, each with a set of properties, into ASP.NET controls or plain
 * values for the portal's page templates. ProcessToken lowercases the token name and switches on
 * it, either building a result inline or handing off to a private or public builder. Builders
 * record the computed value in tokenInfo.Value, mark the token Handled, and remove properties they
 * have consumed so later generic attribute handling does not apply them again. Every control
 * ProcessToken returns passes through ProcessBeforeAfterHtmlProperty, which wraps it in parsed
 * HTML.Before and HTML.After fragments. Link-producing builders share CreateLink and then
 * SetControlAttributes. Paired section tokens depend on ProcessSection and ProcessSectionEnd
 * registering and unregistering a visibility flag with the TemplateHelper in matching order.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.AccessControl;
using System.Linq;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FENDANIA.HelpDesk;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.src;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using TELVINIA.Web.Controls;
using TELVINIA.Web;
using TELVINIA.Web.Controls.Captcha;
using TELVINIA.Utils.Net;
using System.Web.Hosting;

namespace FENDANIA.Portal {
  /// <summary>
  /// Every member is static, so the only state kept between calls is the static fields below and
  /// per-request values stored in HttpContext.Items or the helper's UserValues.
  /// </summary>
  public class CommonTemplateTokenHandlers {

    /// <summary>
    /// A detached UserControl kept only for its LoadControl method. It lets .ascx files be loaded
    /// when a token has no Page, and it is shared by all requests because it is static.
    /// </summary>
    private static UserControl _tmpUserControl = new UserControl();
		/// <summary>
		/// Lowercase IDs of system functions that CreateFunctionLink refuses to link to. The
		/// function ID is lowercased before the lookup, so entries here must stay lowercase.
		/// </summary>
		private static string[] _noLinkFunctions = {"goodsdetail","ordercompleted","orderdetail","basketgoodsselect"};

    /// <summary>
    /// When non-null, CreateCaptchaControl uses this definition for tokens that give no
    /// CaptchaType, instead of reading the Captcha configuration.
    /// </summary>
    private static XmlElement _defaultCaptchaDef = null;
    /// <summary>
    /// When non-null, cloneable and of exactly the resolved captcha type, CreateCaptchaControl
    /// clones this instance and reuses the clone's Settings instead of building the settings from
    /// XML.
    /// </summary>
    private static ICaptchaControl _defaultCaptchaControl = null;


	/// <summary>
	/// Obsolete use <see cref="ProcessToken"/> instead
	/// </summary>
	/// <param name="tokenInfo"></param>
	/// <returns></returns>
		[Obsolete("Use method  Control ProcessToken(TokenInfo tokenInfo)  instead.")]
    public static Control TokenHandler(TokenInfo tokenInfo)
    {
			return ProcessToken(tokenInfo);
		}

		/// <summary>
		/// Returns null for any token name not listed below, and Handled is then left unchanged so
		/// another handler can take the token. Some cases only set tokenInfo.Value or cause a side
		/// effect (redirect, page title, status code) and return no control.
		/// </summary>
		public static Control ProcessToken(TokenInfo tokenInfo)
		{
			TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
			// Inside a section the helper has marked invisible, the method returns before the
			// switch, so hidden tokens render nothing and cause no side effects such as redirects
			// or header changes.
			if (helper != null && !helper.IsCurrentVisible) return null;
			// The name is lowercased with the invariant culture, so every case label below must be
			// written in lowercase to match.
			var tokenName = tokenInfo.TokenName.ToLowerInvariant();
			Control ctrl = null;
			// Only the usercontrol case sets this flag. It keeps a LiteralControl returned by that
			// case from having its properties ignored by the final step.
			bool isUserControlOrDataList = false;
			switch (tokenName)
			{
				// Produces no control; only the boolean Value is set, for use by expressions that
				// test tokens.
				case "booltest":
					tokenInfo.Handled = true;
					tokenInfo.Value = true;
					break;
				case "search":
				case "search.fulltext":
				case "fulltextsearch":
					ctrl = createSearchControl(tokenInfo);
					break;
				case "datalist":
					ctrl = createDataListControl(tokenInfo);
					break;
				case "system.resolvepath":
				case "resolvepath":
					// A throwaway Control exists only to reach ResolveClientUrl. The Path property
					// is first parsed as a template, so it may contain nested tokens, and its
					// rendered text is what gets resolved.
					ctrl = new Control();
					var pathControl = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("Path"));
					var path = TemplateHelper.GetControlTexts(pathControl, true);
					ctrl = new LiteralControl(ctrl.ResolveClientUrl(path));
					break;
				case "resolveurl":
					// Same as resolvepath but uses ResolveUrl, which replaces a leading ~ with the
					// application path instead of producing a client-relative URL.
					ctrl = new Control();
					var urlControl = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("Url"));
					var url = TemplateHelper.GetControlTexts(urlControl, true);
					ctrl = new LiteralControl(ctrl.ResolveUrl(url));
					break;
				case "usercontrol":
					ctrl = createUserControl(tokenInfo);
					isUserControlOrDataList = true;
					break;
				case "hiddenfield":
					// The HiddenField is not a LiteralControl, so the final step leaves
					// IgnoreProperties as it is and the token's properties stay available to the
					// caller.
					tokenInfo.Handled = true;
					ctrl = new HiddenField();
					break;
				case "include":
					ctrl = includeTemplate(tokenInfo);
					break;
				case "includeheader":
					// includeHeader inserts into the page header itself and ctrl stays null, so
					// the final Handled and wrapping step is skipped; includeHeader marks the
					// token Handled on its own.
					includeHeader(tokenInfo);
					break;
				case "system.clientid":
					// The false flag makes getClientId output ClientID; system.clientname below
					// passes true to get UniqueID, the name used in form posts.
					ctrl = getClientId(tokenInfo, false);
					break;
				case "system.clientname":
					ctrl = getClientId(tokenInfo, true);
					break;
				case "system.mappath":
				case "mappath":
					Control mapPathControl = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("Path"));
					// The Path property is parsed as a template and mapped to a physical server
					// path. The path is output without HTML encoding.
					var mappedPath = System.Web.Hosting.HostingEnvironment.MapPath(TemplateHelper.GetControlTexts(mapPathControl, true));
					tokenInfo.Value = mappedPath;
					ctrl = new LiteralControl(mappedPath);
					break;
				case "applicationroot":
				case "applicationpath":
					string appPath = TELVINIA.Web.Utils.GetApplicationRoot();
					tokenInfo.Value = appPath;
					ctrl = new LiteralControl(appPath);
					break;
				case "skinpath":
				  // Only the directory part of the skin path is kept, for example
				  // "~/Skins/Blue/skin.ascx" gives "~/Skins/Blue/".
				  string skinPath = VirtualPathUtility.GetDirectory(PortalController.WebPage.GetSkinPath());
				  tokenInfo.Value = skinPath;
           ctrl = new LiteralControl(skinPath);
					break;
				case "nextstep":
					ctrl = BuildNavigationControl(tokenInfo, true);
					break;
				case "previousstep":
					ctrl = BuildNavigationControl(tokenInfo, false);
					break;
				case "logindialog":
					// Signed-in users, or portals where the Login function is not allowed, get an
					// empty literal returned directly. This bypasses the final step, so no Handled
					// flag and no HTML.Before/After wrapping are applied.
					if (!PortalController.User.IsAnonymous() || !PortalController.Security.CheckAllowedFunction("Login")) return new LiteralControl("");
					ctrl = CreateLoginDialog(tokenInfo);
					break;
				case "newpassworddialog":
					if (!PortalController.User.IsAnonymous() || !PortalController.Security.CheckAllowedFunction("Login")) return new LiteralControl("");
					ctrl = CreateNewPasswordDialog(tokenInfo);
					break;
				case "functionlink":
					ctrl = CreateFunctionLink(tokenInfo);
				break;
				case "currentfunctionid":
					// Handled is set before the lookup, so the token is consumed and renders
					// nothing even when there is no current function.
					tokenInfo.Handled = true;
					var function = PortalController.Functions.GetCurrentFunction();
					if (function != null)
					{
						tokenInfo.Value = function.FunctionID;
						ctrl = new LiteralControl(function.FunctionID);
					}
				break;
				case "currentfunctionname":
					tokenInfo.Handled = true;
					var function1 = PortalController.Functions.GetCurrentFunction();
					if (function1 != null)
					{
						tokenInfo.Value = function1.Name;
						ctrl = new LiteralControl(function1.Name);
					}
					break;
				case "currentfunctionshortname":
					tokenInfo.Handled = true;
					var function2 = PortalController.Functions.GetCurrentFunction();
					if (function2 != null)
					{
						tokenInfo.Value = function2.ShortName;
						ctrl = new LiteralControl(function2.ShortName);
					}
					break;
				case "currentfunctionissystem":
					tokenInfo.Handled = true;
					var function3 = PortalController.Functions.GetCurrentFunction();
					if (function3 != null)
					{
						tokenInfo.Value = function3.SystemFunction;
						ctrl = new LiteralControl(function3.SystemFunction.ToString());
					}
					break;
				case "currentfunctionmodule":
					tokenInfo.Handled = true;
					FunctionModule functionModule;
					var function4 = PortalController.Functions.GetCurrentFunction();
					// Without a current function, the module falls back to the controller's
					// current module. Value receives the enum name here, while
					// currentfunctionmoduleid below stores the enum's integer value.
					if (function4 != null) functionModule = function4.FunctionModule; else functionModule = PortalController.Functions.GetCurrentFunctionModule();
					tokenInfo.Value = functionModule.ToString();
					ctrl = new LiteralControl(functionModule.ToString());
					break;
				case "currentfunctionmoduleid":
					tokenInfo.Handled = true;
					FunctionModule functionModule1;
					var function5 = PortalController.Functions.GetCurrentFunction();
					if (function5 != null) functionModule1 = function5.FunctionModule; else functionModule1 = PortalController.Functions.GetCurrentFunctionModule();
					tokenInfo.Value = (int) functionModule1;
					ctrl = new LiteralControl(((int) functionModule1).ToString());
					break;
				case "textinfolink":
					ctrl = createTextInfoLink(tokenInfo);
					break;
				case "textinfo":
				case "textinfocontent":
					ctrl = createTextInfoControl(tokenInfo);
					break;
				case "imagesrc":
					string resultUrl;
					// An optional FunctionModule property chooses which module's images are
					// searched. The result is resolved against the token's page or the current
					// handler; when neither is a Page, the unresolved URL is used.
					if (tokenInfo.HasProperty("FunctionModule"))
					{
						FunctionModule module = PortalController.Functions.GetFunctionModule(tokenInfo.GetPropertyValue("FunctionModule"));
						resultUrl = PortalUtils.GetImageUrl(tokenInfo.GetPropertyValue("Image", true), module);
					}
					else
					{
						resultUrl = PortalUtils.GetImageUrl(tokenInfo.GetPropertyValue("Image", true));
					}
					var page = tokenInfo.Page ?? (HttpCallContext.Current.CurrentHandler as Page);
					tokenInfo.Value = page != null ? page.ResolveClientUrl(resultUrl) : resultUrl;
					ctrl = new LiteralControl(((string) tokenInfo.Value));
					break;
				case "templatesdir":
					string tplDir = PortalController.Configuration.GetConfigurationValue("TemplatesDir");
					// The configured TemplatesDir is appended to the templates directory and a
					// trailing slash is ensured. For example, "~/Templates/" plus "Blue" gives
					// "~/Templates/Blue/", and an empty setting gives "~/Templates/".
					tplDir = VirtualPathUtility.AppendTrailingSlash(PortalController.Settings.GetTemplatesDirectory() + (!string.IsNullOrEmpty(tplDir) ? tplDir : ""));
					tokenInfo.Value = tplDir;
					ctrl = new LiteralControl(tplDir);
					break;
				case "searchquery":
                    HttpContext context = HttpCallContext.Current;
                    // Returning null without a request leaves the token unhandled. Value receives
                    // the raw FullText parameter, while the rendered literal is HTML-encoded.
                    if (context == null || context.Request == null || context.Request.QueryString == null) return null;
					tokenInfo.Value = context.Request.QueryString["FullText"];
                    ctrl = new LiteralControl(HttpUtility.HtmlEncode(context.Request.QueryString["FullText"]));
                    break;
				case "querystring":
				case "system.querystring":
													var context1 = HttpCallContext.Current;
					if (context1 == null || context1.Request == null || context1.Request.QueryString == null) return null;
          					var qsQueryStr = tokenInfo.GetPropertyValue("Name", true);
          					// With no Name property, the whole query string is output as text.
          					// Otherwise only the named parameter is output, null when absent.
          					// Value stays raw and the output is HTML-encoded.
          					var data = string.IsNullOrEmpty(qsQueryStr) ? context1.Request.QueryString.ToString() : context1.Request.QueryString[qsQueryStr];
					tokenInfo.Value = data;
                    ctrl = new LiteralControl(HttpUtility.HtmlEncode(data));
                    break;
				case "queryform":
				case "system.form":
													var context2 = HttpCallContext.Current;
					if (context2 == null || context2.Request == null || context2.Request.Form == null) return null;
          					var qsFormStr = tokenInfo.GetPropertyValue("Name", true);

          					// Same rules as the querystring case but reads posted form fields.
          					var formData = string.IsNullOrEmpty(qsFormStr) ? context2.Request.Form.ToString() : context2.Request.Form[qsFormStr];
					tokenInfo.Value = formData;
                    ctrl = new LiteralControl(HttpUtility.HtmlEncode(formData));
                    break;
				case "shoppricetype":
					// Outputs "1" when shop prices include VAT and "0" otherwise.
					ctrl = new LiteralControl(PortalController.Settings.ShopPricesInclVAT ? "1" : "0");
					break;
				case "gethtml":
					// Renders the Value property's template to HTML at once and outputs it as a
					// literal; see GetControlHtml for the immediate-evaluation flag.
					ctrl = GetControlHtml(tokenInfo, tokenInfo.GetPropertyValue("Value"));
					break;
				case "redirect":
					string redirectUrl = null;
					// The URL as requested before rewriting, stored in Items by the rewriting
					// step. It is used as the target when neither Function nor Url is given, and
					// as the source of parameters for Params="*".
					string originalUrl = HttpCallContext.Current.Items["UrlRewrite:OriginalUrl"] as string;
					if (tokenInfo.HasProperty("Function"))
					{
						var destFunction = PortalController.Functions.GetFunction(tokenInfo.GetPropertyValue("Function"));
						if (destFunction != null)
						{
							string functionName = destFunction.Name;
							// Builds "~/name" when short URLs are on and "~/name.aspx" otherwise.
							// An unknown function leaves redirectUrl null, so no redirect happens.
							redirectUrl = PortalController.Settings.UseShortUrls ?
								string.Format("~/{0}", TELVINIA.Web.Utils.CreateWebName(functionName)) :
								string.Format("~/{0}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName));
						}
					}
					else if (tokenInfo.HasProperty("Url"))
					{
						redirectUrl = tokenInfo.GetPropertyValue("Url", true);
					}
					else
					{
						redirectUrl = originalUrl;
					}

					if (!string.IsNullOrEmpty(redirectUrl))
					{
						string queryStr = null;
						// Params is a semicolon list of name=value pairs. The value "*" copies the
						// original request's query string, split on '&', but only when redirecting
						// somewhere other than the original URL.
						var urlParams = tokenInfo.GetPropertyValue("Params", true);
						if (!string.IsNullOrEmpty(urlParams))
						{
							char splitter = ';';
							if ("*".Equals(urlParams))
							{
								if (redirectUrl != originalUrl)
								{
									var originalUri = new Uri(originalUrl);
									urlParams = originalUri.Query;
									if (urlParams?.Length > 0)
									{
										splitter = '&';
										if (urlParams[0] == '?') urlParams = urlParams.Substring(1);
									}
								}
							}

							var prms = new List<string>();
							var arr = urlParams.Split(splitter);
							foreach (var p in arr)
							{
								var ss = p.IndexOf('=');
								// An empty item, or one ending in '=', is kept as is. Otherwise
								// the text after the first '=' is escaped, and an item with no '='
								// is escaped whole because ss is -1. Example: "a=1;b=x y" becomes
								// "a=1&b=x%20y".
								if (ss == p.Length - 1)
									prms.Add(p);
								else 
									prms.Add(p.Substring(0, ss + 1) + Uri.EscapeDataString(p.Substring(ss + 1)));
							}
							queryStr = string.Join("&", prms);

						}

						// A query already on the target URL is kept ahead of the new parameters.
						// Example: "~/p?z=3" with parameters "a=1" becomes "~/p?z=3&a=1". When
						// queryStr is empty, the URL is used unchanged.
						int qp = redirectUrl.LastIndexOf('?');
						if (qp > -1 && !string.IsNullOrEmpty(queryStr))
						{
							var querySS = redirectUrl.Substring(qp + 1);
							redirectUrl = redirectUrl.Substring(0, qp);
							queryStr = querySS + "&" + queryStr;
						}

						// The redirect is the whole effect of this token; ctrl stays null, so
						// nothing is rendered for it.
						if (string.IsNullOrEmpty(queryStr))
							PortalController.Navigation.Redirect(redirectUrl);
						else
							PortalController.Navigation.Redirect(redirectUrl + "?" + queryStr);
					}
					break;
				case "userhasaccess":
					tokenInfo.Handled = true;
					// Properties are ignored so Function is not applied as an attribute. The
					// output is "True" or "False", and an unknown function yields no control while
					// the token still counts as handled.
					tokenInfo.IgnoreProperties = true;
					var fnc = PortalController.Functions.GetFunction(tokenInfo.GetPropertyValue("Function"));
					if (fnc != null)
					{
						tokenInfo.Value = fnc.IsAccessible();
						ctrl = new LiteralControl(((bool) tokenInfo.Value).ToString());
					}
					break;
				case "browsermajorversion":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    // The literal defaults to "-1" when the capability is missing. Because v is
                    // assigned before int.Parse, a non-numeric value is still output as raw text
                    // while Value stays unset.
                    var v = "-1";
                    try
                    {
                        var sv = HttpCallContext.Current.Request.Browser["majorversion"];
                        if (!string.IsNullOrEmpty(sv))
                        {
                            v = sv;
                            tokenInfo.Value = int.Parse(v);
                        }
                    }
                    catch (FormatException) { }
                    catch (HttpUnhandledException) { }
                    ctrl = new LiteralControl(v);
                    break;
				case "browserminorversion":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    try
                    {
                        // If reading the browser capabilities throws HttpUnhandledException, no
                        // control is produced and the token stays handled with empty output.
                        ctrl = new LiteralControl(HttpCallContext.Current.Request.Browser.MinorVersionString);
                        tokenInfo.Value = HttpCallContext.Current.Request.Browser.MinorVersion;
                    }
                    catch (HttpUnhandledException) { }
                    break;
				case "browserisie":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    try
                    {
                        // When the browser capability lookup returns null, the raw User-Agent
                        // header is used instead, with empty text if the header is absent. Any UA
                        // containing "Trident", in any case, counts as true.
                        var uaStr = HttpCallContext.Current.Request.Browser[""]; if (uaStr == null) uaStr = HttpCallContext.Current.Request.Headers["User-Agent"] ?? string.Empty;
                        var isIE = uaStr.IndexOf("Trident", StringComparison.InvariantCultureIgnoreCase) > -1;
                        ctrl = new LiteralControl(isIE.ToString());
                        tokenInfo.Value = isIE;
                    }
                    catch (HttpUnhandledException) { }
                    break;
				case "browseristouch":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    try
                    {
						// The IsTouchScreen capability is tried first; only when it is false is
						// the user agent searched for "Touch".
						var isTouch = HttpCallContext.Current.Request.Browser["IsTouchScreen"].ToBool();
                        if (!isTouch)
                        {
                            var uaStr = HttpCallContext.Current.Request.Browser[""]; if (uaStr == null) uaStr = HttpCallContext.Current.Request.Headers["User-Agent"] ?? string.Empty;
                            isTouch = uaStr.IndexOf("Touch", StringComparison.InvariantCultureIgnoreCase) > -1;
                        }
                        ctrl = new LiteralControl(isTouch.ToString());
                        tokenInfo.Value = isTouch;
                    }
                    catch (HttpUnhandledException) { }
                    break;
				case "browserismobile":
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;
					try
					{
						var isMobile = HttpCallContext.Current.Request.Browser.IsMobileDevice;
						ctrl = new LiteralControl(isMobile.ToString());
						tokenInfo.Value = isMobile;
                    }
					catch (HttpUnhandledException) { }
					break;
				case "setpagetitle":
					tokenInfo.Handled = true;
					if (tokenInfo.Page != null)
					{
						// QIPageBase pages receive the title through SetPageTitle; other pages get
						// the trimmed value in Title. The Items flag records that a template set
						// the title. Nothing happens without a page.
						if (tokenInfo.Page is QIPageBase)
							(tokenInfo.Page as QIPageBase).SetPageTitle(tokenInfo.GetPropertyValue("Value", true), true);
						else
							tokenInfo.Page.Title = tokenInfo.GetPropertyValue("Value", true).Trim();
						tokenInfo.Page.Items["System.UserTitleSet"] = true;
					}
					break;
				case "setpagedescription":
					tokenInfo.Handled = true;
					if (tokenInfo.Page != null)
					{
						// Same pattern as setpagetitle, writing the meta description and recording
						// it under a separate Items flag.
						if (tokenInfo.Page is QIPageBase)
							(tokenInfo.Page as QIPageBase).SetDescription(tokenInfo.GetPropertyValue("Value", true), true);
						else
							tokenInfo.Page.MetaDescription = tokenInfo.GetPropertyValue("Value", true).Trim();
						tokenInfo.Page.Items["System.DescSet"] = true;
					}
					break;
				case "currentpagelink":
					string pageLink = HttpCallContext.Current.Request.RawUrl;
					// Params are merged into the current URL's query, and a parameter in Params
					// wins over one of the same name. Example: "/p?a=1&b=2" with Params "b=5&c=3"
					// gives "/p?b=5&c=3&a=1".
					if (tokenInfo.HasProperty("Params"))
					{
						NameValueCollection exParams = null;
						int ind = pageLink.IndexOf("?");
						if (ind > -1)
						{
							exParams = HttpUtility.ParseQueryString(pageLink.Substring(ind+1));
						}
						var newParams = HttpUtility.ParseQueryString(tokenInfo.GetPropertyValue("Params"));
						
						if (exParams != null)
						{
							for (int i = 0; i < exParams.Count; i++)
							{
								var key = exParams.GetKey(i);
								var val = newParams[key];
								if (val == null) newParams.Add(key, exParams[key]);
							}
						}
						
						if(ind > -1) pageLink = pageLink.Substring(0, ind);
						// The merged query is URL-decoded and then passed through EscapeUriString,
						// which escapes only characters not allowed in a URI, so '&' and '=' stay
						// as separators.
						pageLink = pageLink + "?" + Uri.EscapeUriString(HttpUtility.UrlDecode(newParams.ToString()));
					}
					// The link is built by CreateLink, which reads DisplayType, Text and Image
					// from the token itself because nulls are passed.
					ctrl = CreateLink(tokenInfo, null, null, pageLink, null);
					break;
				case "currenturl":
					ctrl = new LiteralControl(HttpUtility.HtmlEncode(
						HttpCallContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpCallContext.Current.Request.RawUrl
							));
					break;
				case "sethttpstatus":
				case "sethttpstatuscode":
					// Value must be an integer string; int.Parse throws otherwise. No control is
					// produced, so the final step does not mark the token handled.
					HttpContext.Current.Response.StatusCode = int.Parse(tokenInfo.GetPropertyValue("Value"));
					break;
            case "webdomain":
                tokenInfo.Handled = true;
                ctrl = TemplateHelper.CreateWebDomain(tokenInfo);
                break;
            case "uniqueid":
                tokenInfo.Handled = true;
                ctrl = TemplateHelper.CreateUniqueID(tokenInfo);
                break;
			case "currentlanguage":
				ctrl = TemplateHelper.CreateCurrentLanguage();
				break;
			case "input":
				ctrl = TemplateHelper.CreateInputControl(tokenInfo);
				break;
			}

        // Any produced control marks the token handled. A LiteralControl result ignores remaining
        // properties because a literal has no attributes to carry them, except when it comes from
        // the usercontrol case.
        if (ctrl != null)
        {
            tokenInfo.Handled = true;
            if(!isUserControlOrDataList && ctrl is LiteralControl) tokenInfo.IgnoreProperties = true;
            ctrl = ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);
        }

        return ctrl;
    }

    /// <summary>
    /// Sets the helper's "System.ImmediateEval" flag to "1" while the template is processed, so
    /// builders that check it (such as createDataListControl) create their content at once. The
    /// output can then be rendered to an HTML string and wrapped in a literal.
    /// </summary>
    public static Control GetControlHtml(TokenInfo tokenInfo, string templateText)
    {
        tokenInfo.Handled = true;
        tokenInfo.IgnoreProperties = true;
        object immEvalValue = null;
			  TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
			  if (helper != null)
			  {
				  // The previous flag value is remembered so nested calls restore the outer state
				  // instead of clearing it.
				  helper.UserValues.TryGetValue("System.ImmediateEval", out immEvalValue);
				  helper.UserValues["System.ImmediateEval"] = "1";
			  }
        // Going through the helper keeps its context and UserValues; without a helper, the token's
        // own ParseTemplate is used.
        Control ctrl =  helper != null ? helper.Process(templateText) : tokenInfo.ParseTemplate(templateText);
        if (helper != null)
        {
					// The key is removed again when it did not exist before, so the flag does not
					// leak into later tokens of the same template.
					if (immEvalValue == null)
						helper.UserValues.Remove("System.ImmediateEval");
					else
						helper.UserValues["System.ImmediateEval"] = immEvalValue;
				}
        if (ctrl == null) return null;
        return new LiteralControl(GetControlHtml(ctrl));
    }

    /// <summary>
    /// Renders the control and its children through an HtmlTextWriter over a StringBuilder and
    /// returns the markup as a string.
    /// </summary>
    public static string GetControlHtml(Control ctrl)
    {
      StringBuilder sb = new StringBuilder();
      using (StringWriter sw = new StringWriter(sb))
      {
        using (HtmlTextWriter tw = new HtmlTextWriter(sw))
        {
          ctrl.RenderControl(tw);
					return sb.ToString();
        }
      }
    }

    /// <summary>
    /// The Function property must name an existing function of ProgramType.Text. Failures are
    /// returned as visible literal messages instead of exceptions, and the content comes from the
    /// controller.
    /// </summary>
    private static Control createTextInfoControl(TokenInfo tokenInfo)
    {
        tokenInfo.Handled = true;
        tokenInfo.IgnoreProperties = true;

        var fname = tokenInfo.GetPropertyValue("Function");
        var textInfoFunction = PortalController.Functions.GetFunction(fname);
        if (textInfoFunction == null) return new LiteralControl(string.Format("Function \"{0}\" not found.", fname));
        else if (textInfoFunction.ProgramType != ProgramType.Text) return new LiteralControl(string.Format("Function \"{0}\" is not of type \"Text\".", fname));
        return PortalController.Functions.GetFunctionContent(tokenInfo.Page, textInfoFunction);
    }

		/// <summary>
		/// Finds a control whose ID starts with ControlID (or ID) under the current template
		/// control. Otherwise it tries the input-field form of the name, for example
		/// "Customer.Name" becomes InputFieldPrefix + "Customer_Name". The text is filled in only
		/// at PreRenderComplete, after naming containers are final.
		/// </summary>
		private static Control getClientId(TokenInfo info, bool useName)
		{
			info.Handled = true;
			info.IgnoreProperties = true;

			IList<Control> controls = new List<Control>();
			string id = info.GetPropertyValue("ControlID");
			if (string.IsNullOrEmpty(id)) id = info.GetPropertyValue("ID");

			TELVINIA.Web.Utils.FindControlsByIDStarting(info.Controller.CurrentTemplateControl, id, controls, true, false, 1);
			if (controls.Count == 0)
			{
				TELVINIA.Web.Utils.FindControlsByIDStarting(info.Controller.CurrentTemplateControl, TemplateHelper.InputFieldPrefix + id.Replace(".", "_"), controls, true, false, 1);
			}

      LiteralControl lc = new LiteralControl();
      if (controls.Count > 0)
      {
         // A control already found has its ClientID or UniqueID read only at PreRenderComplete,
         // because those values depend on the final control tree.
         info.Page.PreRenderComplete += delegate
          {
						lc.Text = useName ? controls[0].UniqueID : controls[0].ClientID;
						};
        }
        else
        {
        // When nothing matches yet, the same two searches run again at PreRenderComplete, so
        // controls created later in the page lifecycle can still be found. If neither finds one,
        // the literal stays empty.
        info.Page.PreRenderComplete += delegate
        {
          TELVINIA.Web.Utils.FindControlsByIDStarting(info.Controller.CurrentTemplateControl, id, controls, true, false, 1);
          if (controls.Count == 0)
          {
            TELVINIA.Web.Utils.FindControlsByIDStarting(info.Controller.CurrentTemplateControl, TemplateHelper.InputFieldPrefix + id.Replace(".", "_"), controls, true, false, 1);
          }
          if (controls.Count > 0) lc.Text = useName ? controls[0].UniqueID : controls[0].ClientID;
        };
      }
      info.Value = lc.Text;
      return lc;
    }

		private static Control createDataListControl(TokenInfo tokenInfo)
		{
			// DataList.ascx is looked up in the portal module first and the shop module second. A
			// loaded control that is not an IDataListControl yields null.
			var ctrl = PortalUtils.GetControl(FunctionModule.QIPortal, "DataList.ascx");
			if(ctrl == null) ctrl = PortalUtils.GetControl(FunctionModule.QIShop, "DataList.ascx");
			if (ctrl != null)
			{
				IDataListControl listCtrl = ctrl as IDataListControl;
				if (listCtrl == null) return null;
				ITokenAware tokenCtrl = listCtrl as ITokenAware;
				if (tokenCtrl != null) tokenCtrl.SetToken(tokenInfo);

				listCtrl.EntityPrefix = tokenInfo.GetPropertyValue("Entity");
				// ItemsCount is applied only when it parses as an integer; an invalid value leaves
				// the control's own default.
				if (tokenInfo.HasProperty("ItemsCount"))
				{
					int count;
					if (int.TryParse(tokenInfo.GetPropertyValue("ItemsCount", true), out count))
						listCtrl.ItemsCount = count;
				}
				listCtrl.SortBy = tokenInfo.GetPropertyValue("SortBy");
				string filterAttr = tokenInfo.GetPropertyValue("FilterAttribute");
				// A FilterAttribute or FilterValue containing "[" holds nested tokens. It is
				// parsed and replaced by its rendered text before being handed to the list.
				if (!string.IsNullOrEmpty(filterAttr) && filterAttr.IndexOf("[", StringComparison.Ordinal) > -1) filterAttr = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(filterAttr), true);
				listCtrl.FilterAttribute = filterAttr;
				listCtrl.FilterAttributeIsLiteral = Tools.StringToBool(tokenInfo.GetPropertyValue("FilterAttrIsLiteral"));
				listCtrl.FilterByGroup = Tools.StringToBool(tokenInfo.GetPropertyValue("FilterByGroup"));
				string filterValue = tokenInfo.GetPropertyValue("FilterValue");
				if (!string.IsNullOrEmpty(filterValue) && filterValue.IndexOf("[", StringComparison.Ordinal) > -1) filterValue = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(filterValue), true);
				listCtrl.FilterValue = filterValue;
				listCtrl.FilterOperator = tokenInfo.GetPropertyValue("FilterOperator");
				listCtrl.FilterName = tokenInfo.GetPropertyValue("FilterName");
				listCtrl.HeaderTemplate = tokenInfo.GetPropertyValue("HeaderTemplate");
				listCtrl.ItemsTemplate = tokenInfo.GetPropertyValue("ItemsTemplate");
				listCtrl.FooterTemplate = tokenInfo.GetPropertyValue("FooterTemplate");

				TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
				object val;
				// Under immediate evaluation (see GetControlHtml), the list builds its content now
				// rather than later in the page lifecycle; this needs the control to implement
				// IStandaloneControl.
				if (helper.UserValues.TryGetValue("System.ImmediateEval",out val) && "1".Equals(val))
				  ((IStandaloneControl)listCtrl).CreateControl();

				return (Control) listCtrl;
			}
			return null;
		}

		private static Control createSearchControl(TokenInfo tokenInfo)
    {
      // The portal module's controls directory is tried first; the shop directory is used only
      // when nothing is found there.
      string uiPath = PortalController.Settings.GetControlsDirectory(FunctionModule.QIPortal);

			Control ctrl = createSearchControl(tokenInfo, uiPath);
			if (ctrl == null)
			{
				uiPath = PortalController.Settings.GetControlsDirectory(FunctionModule.QIShop);
				ctrl = createSearchControl(tokenInfo, uiPath);
			}

			return ctrl;
    }

		private static Control createSearchControl(TokenInfo tokenInfo, string path)
		{
			// Preference order: anonymous_Search.ascx for anonymous users when it exists, then
			// user_Search.ascx, then Search.ascx. If the chosen file is missing, Search.ascx is
			// checked. Handled is set only when a file is found, so a null result leaves the token
			// for the caller.
			string fileName = path + "user_Search.ascx";
		  if (PortalController.Security.IsAnonymous())
		  {
        if (File.Exists(HttpCallContext.Current.Server.MapPath(path + "anonymous_Search.ascx")))
          fileName = path + "anonymous_Search.ascx";
      };
		  if (!(File.Exists(HttpCallContext.Current.Server.MapPath(fileName))))
        fileName = path + "Search.ascx";

      if (File.Exists(HttpCallContext.Current.Server.MapPath(fileName)))
      {
        tokenInfo.Handled = true;
        tokenInfo.IgnoreProperties = true;
        var ctrl = _tmpUserControl.LoadControl(fileName);

        if (ctrl is ITokenAware) (ctrl as ITokenAware).SetToken(tokenInfo);
        return ctrl;
      }
			return null;
	  }

    private static Control createUserControl(TokenInfo tokenInfo)
    {
      tokenInfo.Handled = true;
      Control ctrl = null;

      // A Type property is resolved and created with its parameterless constructor; an unresolved
      // name returns an error literal. Without Type, FileName or else Src names an .ascx, loaded
      // through the page when present and otherwise through the static loader.
      if (tokenInfo.HasProperty("Type"))
      {
        var type = TELVINIA.Utils.TypeResolver.CommonTypeResolver.GetType(tokenInfo.GetPropertyValue("Type", true));

        if (type != null) ctrl = Activator.CreateInstance(type) as Control;
        else return new LiteralControl(string.Format("Invalid Control type: \"{0}\".", tokenInfo.GetPropertyValue("Type", true)));
      }
      else
      {
				string file = tokenInfo.GetPropertyValue("FileName");
				if (string.IsNullOrEmpty(file)) file = tokenInfo.GetPropertyValue("Src");
				if (!string.IsNullOrEmpty(file))
        {
					if (tokenInfo.Page != null) ctrl = tokenInfo.Page.LoadControl(file);
					else ctrl = _tmpUserControl.LoadControl(file);
        if (ctrl == null)  return new LiteralControl(string.Format("Invalid User Control or Control not found : \"{0}\".", file));

        // FileName and Src are removed after loading, so the properties that remain can be applied
        // to the loaded control without these two becoming attributes.
        tokenInfo.RemoveProperty("FileName");
						tokenInfo.RemoveProperty("Src");
        }
      }
      return ctrl;
    }

    /// <summary>
    /// Includes a script, stylesheet, raw file or template named by File, or the template of the
    /// first usable function in Function, but never both. The current function module is switched
    /// to the token's module while resolving paths and restored in the finally block. A missing
    /// template falls back to the Default property.
    /// </summary>
    private static Control includeTemplate(TokenInfo tokenInfo)
    {
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;

			Control ctrl = new Control();

			bool multiFiles = false;
			string fileFullName = null;

			string file = tokenInfo.GetPropertyValue("File", true);
			string functions = tokenInfo.GetPropertyValue("Function", true);

			bool debug = Tools.StringToBool(tokenInfo.GetPropertyValue("Debug"));
			// With Debug on, HTML comments tracing the token and each tested path are added to the
			// returned container.
			if (debug) ctrl.Controls.Add(new LiteralControl(string.Format("<!-- Template Token: {0} -->\n", tokenInfo)));

			if (!string.IsNullOrEmpty(file) && !string.IsNullOrEmpty(functions))
				return new LiteralControl("Parameters File and Function cannot be used at the same time");

			FunctionModule prevModule = PortalController.Functions.GetCurrentFunctionModule();
			try
			{
				FunctionModule module;
				try
				{
					// FunctionModule is nullable here, and reading Value on null throws
					// InvalidOperationException, which maps to FunctionModule.Unknown.
					module = (FunctionModule)tokenInfo.FunctionModule.Value;
				}
				catch (InvalidOperationException)
				{
					module = FunctionModule.Unknown;
				}
				string funcModuleStr = tokenInfo.GetPropertyValue("FunctionModule");
				if (!string.IsNullOrEmpty(funcModuleStr)) module = PortalController.Functions.GetFunctionModule(funcModuleStr);

				PortalController.Functions.SetCurrentFunctionModule(module);

				if (!string.IsNullOrEmpty(functions))
				{
					multiFiles = true;
					file = null;
					// Candidates are tried in order, and only those the user may read are
					// considered. Names are held without the .htm extension, which is appended
					// when checking. The loop stops at the first with an existing .htm, and
					// otherwise fileFullName keeps the last readable candidate, which the Default
					// fallback later replaces.
					string[] funcs = functions.Split(new [] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					for(int i = 0; i < funcs.Length; i++)
					{
						var fn = funcs[i].Trim();
						var right = (int) AccessTypes.Read;
						if ((PortalController.Security.GetAccessRights(fn) & right) == right)
						{
							fileFullName = TemplateHelper.GetTemplateFileName(tokenInfo, fn, true);
							if (File.Exists(fileFullName + ".htm")) break;
						}
					}
				}
				
				if (!string.IsNullOrEmpty(file) || multiFiles)
				{
					#region include
					if (!multiFiles)
					{
						if (file.EndsWith(".js"))
						{
							fileFullName = file;
							// Bare script names, not starting with ~, / or . and not an http(s)
							// URL, are searched in this order: skin scripts folder, skin root,
							// module template scripts folder, module template folder, module
							// scripts directory. The first existing file wins; with none, nothing
							// is registered.
							if (file[0] != '~' && file[0] != '/' && file[0] != '.' && !file.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !file.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
							{
								fileFullName = locateFile(
									(PortalController.Settings.GetSkinDirectory() + "scripts/") + file,
									(PortalController.Settings.GetSkinDirectory() + file),
									PortalController.Settings.GetModuleDirectory(module) + TemplateHelper.TemplateFolder + "scripts/" + file,
									PortalController.Settings.GetModuleDirectory(module) + TemplateHelper.TemplateFolder + file,
									PortalController.Settings.GetScriptsDirectory(module) + file
									);
							}
							if (!string.IsNullOrEmpty(fileFullName))
							{
								// Params is appended directly after the resolved URL, so it must
								// carry its own "?", for example "?v=2".
								string prms = tokenInfo.HasProperty("Params") ? tokenInfo.GetPropertyValue("Params") : string.Empty;

								string name;
								// The registration key is the id property or the file name without
								// extension, lowercased. A key already registered is not
								// registered again unless override is true, in which case the
								// earlier entry is removed first.
								if (tokenInfo.HasProperty("id")) name = tokenInfo.GetPropertyValue("id").ToLowerInvariant();
								else name = (Path.GetFileNameWithoutExtension(fileFullName) ?? string.Empty).ToLowerInvariant();

								if (Tools.StringToBool(tokenInfo.GetPropertyValue("override")) && PortalController.WebPage.IsScriptIncludeRegistered(name))
								{
									PortalController.WebPage.RemoveScriptInclude(name);
								}
								
								if (!PortalController.WebPage.IsScriptIncludeRegistered(name))
								{
									PortalController.WebPage.RegisterScriptInclude(name, tokenInfo.Page.ResolveUrl(fileFullName) + prms);
								}
							}
						}
						else if (file.EndsWith(".css") || file.EndsWith(".less") || file.EndsWith(".scss") || file.EndsWith(".sass"))
						{
							bool isUri = false;
							fileFullName = file;
				            // http(s) stylesheets are registered without any existence check. Bare
				            // names are searched in the skin css folder, skin root, module
				            // template css folder and module template folder, then the module
				            // styles directory, and finally the Default property.
				            if (file.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) || file.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
								{
									isUri = true;
								}
								else if (file[0] != '~' && file[0] != '/' && file[0] != '.')
								{
									fileFullName = locateFile(
										(PortalController.Settings.GetSkinDirectory() + "/css/") + file,
										PortalController.Settings.GetSkinDirectory() + file,
										PortalController.Settings.GetModuleDirectory(module) + TemplateHelper.TemplateFolder + "css/" + file,
										PortalController.Settings.GetModuleDirectory(module) + TemplateHelper.TemplateFolder + file
										);
									if (debug) ctrl.Controls.Add(new LiteralControl(string.Format("<!-- testing path: {0} -->\n", fileFullName)));
									if (fileFullName == null || !File.Exists(HostingEnvironment.MapPath(fileFullName)))
									{
										fileFullName = PortalController.Settings.GetStylesDirectory(module) + file;
										if (debug) ctrl.Controls.Add(new LiteralControl(string.Format("<!-- testing path: {0} -->\n", fileFullName)));
									}
									if (!File.Exists(HostingEnvironment.MapPath(fileFullName)) && tokenInfo.HasProperty("Default"))
									{
										var def = tokenInfo.GetPropertyValue("Default", true);
										// A bare Default is taken from the module's controls
										// directory template folder; a rooted or relative Default
										// is used as given.
										if (def[0] != '~' && def[0] != '/' && def[0] != '.') fileFullName = PortalController.Settings.GetControlsDirectory(module) + TemplateHelper.TemplateFolder + def;
										else fileFullName = def;
									}
									if (debug) ctrl.Controls.Add(new LiteralControl(string.Format("<!-- testing path: {0} -->\n", fileFullName)));
								}
							

									if (isUri || File.Exists(HostingEnvironment.MapPath(fileFullName)))
									{
										if (debug) ctrl.Controls.Add(new LiteralControl(string.Format("<!-- FOUND: {0} -->\n", fileFullName)));

										string name;
										if (tokenInfo.HasProperty("id")) name = tokenInfo.GetPropertyValue("id");
										else name = Path.GetFileNameWithoutExtension(fileFullName);
								  
										var context = HttpCallContext.Current;
										if (context != null)
										{
											int cnt;
											// A per-request counter in Items gives every
											// stylesheet include its own key. For example, the
											// second include in a request of "site.css" is named
											// "*usercss*include_2_site".
											if (context.Items.Contains("System.CssIncludeCnt")) 
												cnt = (int)context.Items["System.CssIncludeCnt"];
											else
												cnt = 0;
											++cnt;
											name = string.Format("include_{0}_{1}", cnt, name);
											context.Items["System.CssIncludeCnt"] = cnt;
										}

										name = "*usercss*" + name;
										if (Tools.StringToBool(tokenInfo.GetPropertyValue("override")) && PortalController.WebPage.IsStyleSheetRegistered(name))
										{
											PortalController.WebPage.RemoveStyleSheet(name);
										}
										PortalController.WebPage.RegisterStyleSheet(name, fileFullName);
										if (debug) ctrl.Controls.Add(new LiteralControl(string.Format("<!-- REGISTERED: name: {0}, path: {1} -->\n", name, fileFullName)));
									}
						}
						else
						{
							string ext = Path.GetExtension(file);
							// Files with an extension other than .htm or .ascx are read straight
							// from their mapped path without searching. They are output as text,
							// or parsed when ParseTemplate is true, and any read error is shown
							// inline as "Include exception".
							if (!string.IsNullOrEmpty(ext) && !".htm".Equals(ext, StringComparison.InvariantCultureIgnoreCase) && !".ascx".Equals(ext, StringComparison.InvariantCultureIgnoreCase))
							{
								//pokud se jedná o jiný soubor, zkus ho jen načíst
								try
								{
									var fileMapPath = HostingEnvironment.MapPath(file);
									if (File.Exists(fileMapPath))
									{
										string fileContent;
										using (StreamReader stream = new StreamReader(fileMapPath))
										{
											fileContent = stream.ReadToEnd();
										}

										if (Tools.StringToBool(tokenInfo.GetPropertyValue("ParseTemplate")))
											return tokenInfo.ParseTemplate(fileContent);

										ctrl.Controls.Add(new LiteralControl(fileContent));
										return ctrl;
									}
								}
								catch (Exception ex)
								{
									ctrl.Controls.Add(new LiteralControl("Include exception: " + ex.Message));
									return ctrl;
								}

								// For a missing raw file, NotFoundAction "message" returns a
								// visible notice. "404" sets the status and throws an
								// HttpException, and any other value or none renders nothing.
								string notFoundAction = tokenInfo.GetPropertyValue("NotFoundAction");
								if (!string.IsNullOrEmpty(notFoundAction))
								{
									if ("message".Equals(notFoundAction, StringComparison.InvariantCultureIgnoreCase))
									{
										return new LiteralControl("File " + file + " not found." );
									}
									else if ("404".Equals(notFoundAction, StringComparison.InvariantCultureIgnoreCase))
									{
										HttpCallContext.Current.Response.StatusCode = 404;
										throw new HttpException("File " + file + " not found.");
								  }
								}
								return null;
							}

							// Template names go through the helper's resolver. An .ascx result is
							// loaded as a user control with properties re-enabled and File and
							// Default removed, so the rest flow to the control. An .htm result
							// loses its extension so the shared code below can append it.
							fileFullName = TemplateHelper.GetTemplateFileName(tokenInfo, file, true);
							if (!string.IsNullOrEmpty(fileFullName))
							{
								if (fileFullName.EndsWith(".ascx", StringComparison.InvariantCultureIgnoreCase))
								{
									tokenInfo.IgnoreProperties = false;
									tokenInfo.RemoveProperty("File");
									tokenInfo.RemoveProperty("Default");
									var ctrl1 = _tmpUserControl.LoadControl(fileFullName);
									if (ctrl1 is ITokenAware) (ctrl1 as ITokenAware).SetToken(tokenInfo);
									return ctrl1;
								}
								else if (fileFullName.EndsWith(".htm")) fileFullName = fileFullName.Substring(0, fileFullName.Length - 4);
							}
						}
						
					 }


					// When no template file exists, the Default property is resolved the same way.
					// An .ascx default is added into the container rather than returned alone. If
					// nothing exists, the container is returned empty apart from any debug
					// comments.
					if (string.IsNullOrEmpty(fileFullName) || !File.Exists(fileFullName + ".htm"))
					{
						if (!tokenInfo.HasProperty("Default")) return ctrl;

						fileFullName = TemplateHelper.GetTemplateFileName(tokenInfo, tokenInfo.GetPropertyValue("Default", true), true);

						if (string.IsNullOrEmpty(fileFullName)) return ctrl;

						if (fileFullName.EndsWith(".ascx", StringComparison.InvariantCultureIgnoreCase))
						{
							tokenInfo.IgnoreProperties = false;
							tokenInfo.RemoveProperty("File");
							tokenInfo.RemoveProperty("Default");
							var ctrl1 = _tmpUserControl.LoadControl(fileFullName);
							if (ctrl1 is ITokenAware) (ctrl1 as ITokenAware).SetToken(tokenInfo);
							ctrl.Controls.Add(ctrl1);
							return ctrl;
						}
						else if (fileFullName.EndsWith(".htm")) fileFullName = fileFullName.Substring(0, fileFullName.Length - 4);
						if (!File.Exists(fileFullName + ".htm")) return ctrl;
					}
					string text;
					using (StreamReader sr = new StreamReader(fileFullName + ".htm"))
					{
						text = sr.ReadToEnd();
					}

					// Template text is parsed unless ParseTemplate is present and false. The
					// raw-file branch above parses only when ParseTemplate is explicitly true.
					if (!tokenInfo.HasProperty("ParseTemplate") || Tools.StringToBool(tokenInfo.GetPropertyValue("ParseTemplate")))
						return tokenInfo.ParseTemplate(text);

					ctrl.Controls.Add(new LiteralControl(text));

					#endregion
				}
			}
			finally
			{
				// The module switched above is restored on every exit, including early returns and
				// the thrown 404 exception.
				PortalController.Functions.SetCurrentFunctionModule(prevModule);
			}

			return ctrl;

    }

  /// <summary>
  /// Returns the first candidate whose mapped path exists, in argument order, or null when none
  /// does.
  /// </summary>
  private static string locateFile(params string[] fileNames)
{
	for (int i = 0; i < fileNames.Length; i++)
	{
		string fileName = fileNames[i];
		if (System.IO.File.Exists(HostingEnvironment.MapPath(fileName))) return fileName;
	}
	return null;
}
    
		private static void includeHeader(TokenInfo tokenInfo)
    {
      tokenInfo.Handled = true;
      tokenInfo.IgnoreProperties = true;

      // Position "begin" inserts at index 0 of the page header; any other value, or none, appends.
      // LiteralValue takes precedence over Value. The page must have a server-side head.
      string position = "end";
      if (tokenInfo.HasProperty("Position")) position = tokenInfo.GetPropertyValue("Position").ToLowerInvariant();

      LiteralControl ctrl = tokenInfo.HasProperty("LiteralValue") ? new LiteralControl(tokenInfo.GetPropertyValue("LiteralValue", false)) : new LiteralControl(tokenInfo.GetPropertyValue("Value", true));
      if (position == "begin") tokenInfo.Page.Header.Controls.AddAt(0, ctrl);
      else tokenInfo.Page.Header.Controls.Add(ctrl);
    }

    public static Control BuildNavigationControl(TokenInfo tokenInfo, bool next)
    {
        // Uses the navigation item of the current action; the overload below does the work.
        var navItem = PortalController.Navigation.GetCurrentActionItem();
        return BuildNavigationControl(navItem, tokenInfo, next);
	}

    public static Control BuildNavigationControl(PortalController.Navigation.NavigationItem navItem, TokenInfo tokenInfo, bool next)
    {
		  string action = next ? navItem.NextAction : navItem.PreviousAction;
      // A step with no next or previous action renders nothing but still consumes the token, so
      // templates can place the token on every step.
      if (action == null) { tokenInfo.Handled = true; return null;}

      // An OnSubmit script is registered once per ID, which is navNext or navPrev unless
      // OnSubmitID overrides it, so several tokens on one page do not repeat the script.
      if (tokenInfo.HasProperty("OnSubmit") && tokenInfo.Page != null)
      {
        var control = typeof(Page);
        var submitErrorScriptId = next ? "navNext" : "navPrev";
        if (tokenInfo.HasProperty("OnSubmitID")) submitErrorScriptId = tokenInfo.GetPropertyValue("OnSubmitID");


        var clientScript = tokenInfo.Page.ClientScript;
        if (!clientScript.IsOnSubmitStatementRegistered(control, submitErrorScriptId))
        {
          clientScript.RegisterOnSubmitStatement(control, submitErrorScriptId, tokenInfo.GetPropertyValue("OnSubmit"));
        }
      }

		  // A javascript: action is used as is. Otherwise the action's URL gets navNext=1 or
		  // navPrev=1 added to mark which direction was taken.
		  string url = action.StartsWith("javascript:") ? action : TELVINIA.Web.Utils.AddQueryString(PortalController.Navigation.BuildUrl(action), next ? "navNext=1" : "navPrev=1");

      string displayType = tokenInfo.GetPropertyValue("DisplayType");
      if (string.IsNullOrEmpty(displayType)) displayType = "button";

      string text = tokenInfo.GetPropertyValue("Text", true);
      // Label order: the Text property, then the short name of the function the action names, then
      // the localized Next or Previous text.
      if (string.IsNullOrEmpty(text))
      {
	  	var fn = PortalController.Functions.GetFunction(action);
				if (fn != null)
		{
			text = fn.ShortName;
				} else {
      	if (next) text = PortalController.Globalization.GetText("Text.Next", "Next");
      	else text = PortalController.Globalization.GetText("Text.Previous", "Previous");
      }
      }

		var postBack = next ? navItem.NextActionPostBack : navItem.PreviousActionPostBack;
      Control ctrl = null;
      if ("link".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
      {
        tokenInfo.RemoveProperty("Text");
        tokenInfo.RemoveProperty("DisplayType");

        HyperLink control = new HyperLink();
		  control.ID = next ? "qiShopNavNextStep" : "qiShopNavPrevStep";
        control.Text = text;
		  // Postback steps get a javascript: href that posts back with the step's arguments.
		  // Validation is on unless PerformValidation turns it off, and ValidationGroup is
		  // optional. Steps without postback link to the URL.
		  if (postBack)
		  {
          PostBackOptions options = new PostBackOptions(control);
          options.PerformValidation = true;
          options.RequiresJavaScriptProtocol = true;
          options.Argument = next ? navItem.NextActionArgs : navItem.PreviousActionArgs;
          if (tokenInfo.HasProperty("PerformValidation")) options.PerformValidation = Tools.StringToBool(tokenInfo.GetPropertyValue("PerformValidation"));
          if (tokenInfo.HasProperty("ValidationGroup")) options.ValidationGroup = tokenInfo.GetPropertyValue("ValidationGroup");
          control.NavigateUrl = tokenInfo.Page.ClientScript.GetPostBackEventReference(options);
		  }
		  else control.NavigateUrl = url;
        ctrl = control;
      }
      else if ("glyph".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
      {
        tokenInfo.RemoveProperty("Text");
        tokenInfo.RemoveProperty("DisplayType");
        HyperLink control = new HyperLink();
        control.ID = next ? "qiShopNavNextStep" : "qiShopNavPrevStep";
          string glyphClass = GlyphHelper.CreateGlyphClassString(tokenInfo);
          // A glyph link without a resolvable glyph class would be invisible, so no control is
          // returned.
          if (string.IsNullOrEmpty(glyphClass))
          {
              return null;
          }

          control.CssClass = " " + glyphClass;
          if (postBack)
          {
              PostBackOptions options = new PostBackOptions(control);
              options.PerformValidation = true;
              options.RequiresJavaScriptProtocol = true;
              options.Argument = next ? navItem.NextActionArgs : navItem.PreviousActionArgs;
              if (tokenInfo.HasProperty("PerformValidation"))
                  options.PerformValidation = Tools.StringToBool(tokenInfo.GetPropertyValue("PerformValidation"));
              if (tokenInfo.HasProperty("ValidationGroup")) options.ValidationGroup = tokenInfo.GetPropertyValue("ValidationGroup");
              control.NavigateUrl = tokenInfo.Page.ClientScript.GetPostBackEventReference(options);
          }
          else control.NavigateUrl = url;
          ctrl = control;
	  }
      else if ("button".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
      {

        HtmlInputButton control = new HtmlInputButton();
        control.CausesValidation = true;
		  control.ID = next ? "qiShopNavNextStep" : "qiShopNavPrevStep";
        control.Value = text;
        // StandardButton is the default class only when no Class property is given; a Class
        // property is left for the caller to apply.
        if (!(tokenInfo.HasProperty("Class"))) control.Attributes["class"] = "StandardButton";
		  if (postBack)
		  {
          PostBackOptions options = new PostBackOptions(control);
          options.PerformValidation = true;
          options.RequiresJavaScriptProtocol = false;
          options.Argument = next ? navItem.NextActionArgs : navItem.PreviousActionArgs;
          if (tokenInfo.HasProperty("PerformValidation")) options.PerformValidation = Tools.StringToBool(tokenInfo.GetPropertyValue("PerformValidation"));
          if (tokenInfo.HasProperty("ValidationGroup")) options.ValidationGroup = tokenInfo.GetPropertyValue("ValidationGroup");
          control.Attributes["onclick"] = tokenInfo.Page.ClientScript.GetPostBackEventReference(options);
		  }
		  else control.Attributes["onclick"] = url.StartsWith("javascript:") ? url : string.Format("location.replace('{0}')", url);
        tokenInfo.RemoveProperty("Text");
        tokenInfo.RemoveProperty("DisplayType");
        ctrl = control;
      }

	  if (ctrl!=null) {
		  List<Control> foundCtrls = new List<Control>();
          // Existing controls whose IDs start with the base ID are searched for in the template,
          // then in the whole page. A count suffix keeps IDs distinct; with two matches the new ID
          // becomes "qiShopNavNextStep_2".
          TELVINIA.Web.Utils.FindControlsByIDStarting(tokenInfo.Controller.CurrentTemplateControl, ctrl.ID, foundCtrls, true, false);
		  if (foundCtrls.Count==0) TELVINIA.Web.Utils.FindControlsByIDStarting(tokenInfo.Page, ctrl.ID, foundCtrls, true, false);
		  if (foundCtrls.Count>0) {
		  	ctrl.ID = ctrl.ID + "_" + foundCtrls.Count.ToString(System.Globalization.CultureInfo.InvariantCulture);
		  }
	  }

	  return ctrl;
    }

		public static Control CreateLoginDialog(TokenInfo tokenInfo)
		{
			Control ctrl;
			string controlsDir = PortalController.Settings.GetControlsDirectory(PortalController.Functions.GetFunction("Login"));
			// A user_Login.ascx in the Login function's controls directory replaces Login.ascx,
			// unless the configuration value Templates.IgnoreUser is true.
			if (!Tools.StringToBool(PortalController.Configuration.GetConfigurationValue((string)null, "Templates.IgnoreUser")) && File.Exists(HostingEnvironment.MapPath(controlsDir + "user_Login.ascx")))
				ctrl = _tmpUserControl.LoadControl(controlsDir + "user_Login.ascx");
			else
				ctrl = _tmpUserControl.LoadControl(controlsDir + "Login.ascx");

			if (ctrl is ITokenAware) (ctrl as ITokenAware).SetToken(tokenInfo);
			return ctrl;
		}

		public static Control CreateNewPasswordDialog(TokenInfo tokenInfo)
		{
			Control ctrl;
			string controlsDir = PortalController.Settings.GetControlsDirectory(FunctionModule.QIPortal);
			// Same user-override rule as CreateLoginDialog, looked up in the portal module's
			// controls directory.
			if (!Tools.StringToBool(PortalController.Configuration.GetConfigurationValue((string)null, "Templates.IgnoreUser")) && File.Exists(HostingEnvironment.MapPath(controlsDir + "user_NewPassword.ascx")))
				ctrl = _tmpUserControl.LoadControl(controlsDir + "user_NewPassword.ascx");
			else
				ctrl = _tmpUserControl.LoadControl(controlsDir + "NewPassword.ascx");

			if (ctrl is ITokenAware) (ctrl as ITokenAware).SetToken(tokenInfo);
			return ctrl;
		}

		public static ICaptchaControl CreateCaptchaControl(TokenInfo tokenInfo)
    {
      ICaptchaControl captcha = null;
			XmlElement def = null;
			string ctype = tokenInfo.GetPropertyValue("CaptchaType");
			// The user-specific Captcha configuration is checked before the general one. The first
			// <Captcha> element whose CaptchaType attribute matches case-insensitively is used, or
			// the first element when the token names no type. Without a match an exception is
			// thrown.
			if (string.IsNullOrEmpty(ctype) && _defaultCaptchaDef != null)
			{
				def = _defaultCaptchaDef;
			}
			else
			{
				XmlElement capDef = null;
				var configManager = PortalController.Configuration.GetConfigurationManager() as QIConfigurationManager;
				if (configManager != null) capDef = configManager.GetUserConfiguration("Captcha") as XmlElement;
				if (capDef == null) capDef = PortalController.Configuration.GetConfigurationManager().GetConfiguration("Captcha") as XmlElement;
				if (capDef != null)
				{
					var all = capDef.GetElementsByTagName("Captcha");
					foreach (XmlElement captchaDef in all)
					{
						if (string.IsNullOrEmpty(ctype) || ctype.Equals(captchaDef.GetAttribute("CaptchaType"), StringComparison.InvariantCultureIgnoreCase))
						{						
							def = captchaDef;
							break;
						}
					}
				}
			}

			if(def == null) throw new Exception("Captcha definition for DisplayType=\"" + ctype +"\" not found.");

			NameValueCollection settings = new NameValueCollection();
			Type type = TELVINIA.Utils.TypeResolver.CommonTypeResolver.GetType(def.GetAttribute("Class"));
			if (type == null) throw new Exception("Captcha type definition of \"" + def.GetAttribute("Class")+ "\" not found.");

			if (_defaultCaptchaControl != null && type.Equals(_defaultCaptchaControl.GetType()) && _defaultCaptchaControl is ICloneable)
			{
				captcha = (_defaultCaptchaControl as ICloneable).Clone() as ICaptchaControl;
				// The clone's own Settings collection is reused, so token properties are added to
				// the prototype's settings instead of to XML-built ones.
				settings = captcha.Settings;
			}
			else
			{
							captcha = Activator.CreateInstance(type) as ICaptchaControl;
							var dfn = def["Settings"];
							if (dfn != null)
							{
								// Each non-empty child of <Settings> becomes a setting named after
								// its element. Text containing "[" is parsed as a template first,
								// so settings can embed tokens.
								foreach (XmlNode dfNode in dfn.ChildNodes)
								{
									XmlElement dfPart = dfNode as XmlElement;
									if (dfPart == null) continue;
									var v = dfPart.InnerText;
									if (!string.IsNullOrEmpty(v))
									{
										if (v.IndexOf("[") > -1) v = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(v));
										settings[dfPart.LocalName] = v;
									}
								}
							}
			}

			if (captcha == null) throw new Exception("Instance of type \"" + type.FullName + "\" does not implement ICaptchaControl interface.");

			// CaptchaType is removed first so it does not end up as a setting. Every other token
			// property then overrides a configured setting of the same name, for example
			// Theme="light" replacing <Theme>dark</Theme>.
			tokenInfo.RemoveProperty("CaptchaType");
			var properties = tokenInfo.Properties;
			if (properties != null)
			{
				for (int i = 0; i < properties.Length; i++)
				{
					settings[tokenInfo.GetPropertyName(i)] = tokenInfo.GetPropertyValue(i);
				}
			}

			captcha.Settings = settings;

			return captcha;
    }
    
		/// <summary>
		/// Opens a paired section for one record and decides whether it is shown; content up to the
		/// matching ProcessSectionEnd follows the result. PairType marks this token as the opening
		/// tag.
		/// </summary>
		public static Control ProcessSection(TokenInfo tokenInfo, int recNo, int recCount)
    {
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;
			tokenInfo.PairType = TokenPairType.OpenTag;

			Control ctrl = new PlaceHolder();
			
			bool showRec = true;
			TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);

			if (helper != null)
			{
				if (tokenInfo.HasProperty("ShowIf"))
				{
					// ShowIf shows only when it evaluates to true. HideIf is evaluated second, so
					// when both are present HideIf alone decides.
					var v = helper.EvaluateExpression(tokenInfo, "ShowIf");
					if (v is bool && ((bool)v)) showRec = true;
					else showRec = false;
				}
				if (tokenInfo.HasProperty("HideIf"))
				{
					var v = helper.EvaluateExpression(tokenInfo, "HideIf");
					if (v is bool && ((bool)v)) showRec = false;
					else showRec = true;
				}
			}

			int startAt = 0;
			string startAtStr = tokenInfo.GetPropertyValue("StartAt");
			if (!string.IsNullOrEmpty(startAtStr))
			{
				// StartAt shifts record numbering. Records before StartAt are hidden, and
				// StartAt="2" makes record 3 count as 1. A non-numeric StartAt throws.
				startAt = int.Parse(startAtStr);
				recNo -= startAt;
				if (recNo < 0) showRec = false;
			}


			string showEvery = tokenInfo.GetPropertyValue("ShowEvery");
			if(string.IsNullOrEmpty(showEvery)) showEvery = "1";

			// With StartAt set, the StartAt record itself (shifted number 0) skips the ShowEvery
			// test and keeps the visibility decided so far.
			if ((showRec) && ((startAt == 0) || (recNo > 0)))
			{
				showRec = false;
				// odd and even test the shifted record number, first matches number 1, and last
				// matches when the number equals recCount.
				if ("odd".Equals(showEvery, StringComparison.InvariantCultureIgnoreCase))
				{
					if (recNo%2 != 0) showRec = true;
				}
				else if ("even".Equals(showEvery, StringComparison.InvariantCultureIgnoreCase))
				{
					if (recNo%2 == 0) showRec = true;
				}
				else if ("first".Equals(showEvery, StringComparison.InvariantCultureIgnoreCase))
				{
					if (recNo == 1) showRec = true;
				}
				else if ("last".Equals(showEvery, StringComparison.InvariantCultureIgnoreCase))
				{
					if (recNo == recCount) showRec = true;
				}
				else
				{
					// A numeric ShowEvery, possibly produced by a nested token, shows every Nth
					// record. With 3 and seven records, records 3 and 6 show; IncludeLast adds 7,
					// and IgnoreLast hides the last record even when it is a multiple. A value of
					// 0 makes the modulo throw DivideByZeroException.
					if (showEvery.IndexOf("[") > -1) showEvery = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(showEvery), true);
					int everyN;
					if (!int.TryParse(showEvery, out everyN))
						throw new Exception(string.Format("SECTION token contains invalid value of parameter \"ShowEvery\": {0}", showEvery));

					if (Tools.StringToBool(tokenInfo.GetPropertyValue("IgnoreLast")) && recNo == recCount)
					{
						showRec = false;
					}
					else
					{
						if (recNo%everyN == 0 || (Tools.StringToBool(tokenInfo.GetPropertyValue("IncludeLast")) && recNo == recCount))
						{							
							showRec = true;
						}
					}
				}
			}
			
			if (!showRec) ctrl.Visible = false;

			if(helper != null)
			{
				// The helper records the decision so tokens up to the section end are hidden
				// together with this placeholder.
				helper.RegisterPairToken(showRec);
			}
			return ctrl;
		}

		/// <summary>
		/// Closes the pair opened by ProcessSection. Every section must end here so the helper's
		/// visibility state is released in matching order.
		/// </summary>
		public static Control ProcessSectionEnd(TokenInfo tokenInfo)
		{
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;
			tokenInfo.PairType = TokenPairType.CloseTag;

			TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);

			if (helper != null)
			{
				helper.UnregisterPairToken();
			}
			return null;
		}

		public delegate void RecCountSelectionChangedDelegate(int value);
		
		/// <summary>
		/// Builds a selector for page size. A single choice produces nothing, and the value
		/// int.MaxValue is shown with the localized "all" text. Each selection calls
		/// recCountChanged with the chosen count.
		/// </summary>
		public static Control ProcessRecCountSelectionControl(TokenInfo tokenInfo, int currentValue, IList<int> recList, RecCountSelectionChangedDelegate recCountChanged)
		{
			tokenInfo.Handled = true;
			if (recList.Count == 1) return null;

			string all = PortalController.Globalization.GetText("Text.RecCountAll", "Vše");

			string dt = tokenInfo.GetPropertyValue("DisplayType");
			if (string.IsNullOrEmpty(dt)) dt = "ComboBox";

			string dir = tokenInfo.GetPropertyValue("Direction");
			bool vertical = "vertical".Equals(dir, StringComparison.InvariantCultureIgnoreCase);

			Control ctrl = null;
			switch (dt.ToLowerInvariant())
			{
				case "combobox":
					var list = new DropDownList();
					list.EnableViewState = false;
					list.SelectedIndex = 0;
					list.CssClass = "Normal RecCountSelection";
					for (int i = 0; i < recList.Count; i++)
					{
						var v = recList[i];
						// Item text is the count, or the "all" text for int.MaxValue; the item
						// value is always the number, which the change handler parses back.
						list.Items.Add(new ListItem(v.Equals(int.MaxValue) ? all : v.ToString(), v.ToString()));
					}
					if (currentValue > 0)
						list.SelectedValue = currentValue.ToString();
					// AutoPostBack makes a selection post back at once, which raises
					// SelectedIndexChanged and passes the parsed value to the callback.
					list.SelectedIndexChanged += delegate(object sender, EventArgs e) { recCountChanged(int.Parse(list.SelectedValue)); };
					list.AutoPostBack = true;
					ctrl = list;
					break;
				case "radiobuttons":
				case "radiobutton":
					var rlist = new RadioButtonList();
					rlist.EnableViewState = false;
					rlist.SelectedIndex = 0;
					rlist.CssClass = "Normal RecCountSelection";
					for (int i = 0; i < recList.Count; i++)
					{
						var v = recList[i];
						rlist.Items.Add(new ListItem(v.Equals(int.MaxValue) ? all : v.ToString(), v.ToString()));
					}
					if (currentValue > 0)
						rlist.SelectedValue = currentValue.ToString();
					rlist.SelectedIndexChanged += delegate(object sender, EventArgs e) { recCountChanged(int.Parse(rlist.SelectedValue)); };
					rlist.RepeatDirection = vertical ? RepeatDirection.Vertical : RepeatDirection.Horizontal;
					rlist.RepeatLayout = RepeatLayout.Flow;
					rlist.AutoPostBack = true;
					ctrl = rlist;
					break;
				case "links":
				case "link":
					var lc = new Control();
					int cnt = recList.Count;
					for (int i = 0; i < cnt; i++)
					{
						// v is declared inside the loop, so each click closure captures its own
						// count instead of the last one.
						var v = recList[i];
						var con = new LinkButton();
						con.CssClass = "Normal RecCountSelectionLink" + (currentValue == v ? " CurrentSelection" : "");
						con.Text = v.Equals(int.MaxValue) ? all : v.ToString();
						con.Click += delegate {recCountChanged(v);  };
						lc.Controls.Add(con);
						if (vertical && i < cnt - 1) lc.Controls.Add(new LiteralControl("<br />"));
					}
					ctrl = lc;
					break;
				case "images":
				case "image":
					var imgExt = PortalController.Configuration.GetConfigurationValue("Template.RecCountImageExt", "jpg");
					if (tokenInfo.HasProperty("ImageExt")) imgExt = tokenInfo.GetPropertyValue("ImageExt");

                    Control iconCtrl = new Control();
                    int iconCnt = recList.Count;
                    for (int i = 0; i < iconCnt; i++)
                    {
                        var v = recList[i];
                        ImageButton con = new ImageButton();
                        con.CssClass = "Normal RecCountSelectionImage" + (currentValue == v ? " CurrentSelection" : "");
						// Image names follow the count, for example
						// "Images/RecCountSelection_20.jpg" or "Images/RecCountSelection_all.jpg".
						// The extension comes from Template.RecCountImageExt (default jpg) or the
						// ImageExt property.
						con.ImageUrl = string.Format("Images/RecCountSelection_{0}.{1}", v.Equals(int.MaxValue) ? "all" : v.ToString(), imgExt);
						con.ToolTip = v.Equals(int.MaxValue) ? all : v.ToString();
						con.AlternateText = con.ToolTip;
						con.Click += delegate { recCountChanged(v); };
						iconCtrl.Controls.Add(con);
                        if (vertical && i < iconCnt - 1) iconCtrl.Controls.Add(new LiteralControl("<br />"));
                    }
                    ctrl = iconCtrl;
                    break;
			}
			if (ctrl != null)
			{

			  var span = new System.Web.UI.HtmlControls.HtmlGenericControl("span");
			  // The selector is wrapped in a span whose class records the layout direction.
			  // HTML.Before and HTML.After go inside the span, and the consumed properties are
			  // then removed.
			  span.Attributes.Add("class", string.Format("Normal {0}RecCountSelectionBox", vertical ? "Vertical" : "Horizontal"));
			  span.Controls.Add(ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl));
			  ctrl = span;
			  
			  tokenInfo.RemoveProperty("DisplayType");
				tokenInfo.RemoveProperty("Direction");
				tokenInfo.RemoveProperty("HTML.Before");
				tokenInfo.RemoveProperty("HTML.After");
			}

			return ctrl;

		}
		
		public static Control CreateSortSelectionControlForAttribute(TokenInfo tokenInfo)
		{
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;

			string objectName = null;
			// Attribute may be "Object.Field". Without a prefix, the object is taken from the
			// current function ID containing Ticket, Goods or Post. Tickets sort through the query
			// parameter "sidx" and goods through "sort", and any goods price attribute maps to
			// FilterSortPrice.
			string att = tokenInfo.GetPropertyValue("Attribute");
			int dotPos = att.IndexOf(".", StringComparison.Ordinal);
			if (dotPos > -1)
			{
				objectName = att.Substring(0, dotPos);
				att = att.Substring(dotPos + 1);
			}
			var curFunction = PortalController.Functions.GetCurrentFunction();
			if (curFunction == null) return null;
			string sortParam = null;
			if ("Ticket".Equals(objectName) || curFunction.FunctionID.IndexOf("Ticket", StringComparison.InvariantCultureIgnoreCase) > -1) {
				objectName = "Ticket";
				sortParam = "sidx";
			}
			else if ("Goods".Equals(objectName) || curFunction.FunctionID.IndexOf("Goods", StringComparison.InvariantCultureIgnoreCase) > -1) {
				objectName = "Goods";
				sortParam = "sort";
                if (att.IndexOf("Price", System.StringComparison.InvariantCultureIgnoreCase) > -1) {
                    att = "FilterSortPrice";
                }
			}
			else if ("Post".Equals(objectName) || curFunction.FunctionID.IndexOf("Post", StringComparison.InvariantCultureIgnoreCase) > -1) {
				objectName = "Post";
			}

			string att_text = tokenInfo.GetPropertyValue("Text", true);
			if (string.IsNullOrEmpty(att_text))
			{
			  // Without Text, the label is the localized text keyed "Object.Attribute", for
			  // example "Goods.Name".
			  att_text = PortalController.Globalization.GetText(objectName + "." + att);
			}

			bool attIsCurrentSortField = false; // true pokud je toto pole právě určené pro řízení
			bool attIsDesc = false; // true pokud právě probíhá řízení podle tohoto pole a je směrem Desc
			var qsSorting = HttpCallContext.Current?.Request.QueryString[sortParam]; // aktuální styl řízení
			if(!String.IsNullOrEmpty(qsSorting))
			{
				// When the current sort starts with this attribute in ascending order, the link
				// asks for "_Desc". Example: ?sort=Name gives change('Name_Desc') with classes
				// "SortAttribute CurrentSortAttribute", while ?sort=Name_desc gives change('Name')
				// with "CurrentSortAttributeDesc".
				attIsCurrentSortField = (qsSorting.StartsWith(att));// tohle test je dost hrubý, protože nebere ohled na tečku v Attribute, ale v reálu by to nemelo vadit
				attIsDesc = qsSorting.EndsWith("_desc", StringComparison.InvariantCultureIgnoreCase);

				if (attIsCurrentSortField && !attIsDesc) 	att += "_Desc";
			}

			string cssClass = "SortAttribute";
			if(tokenInfo.HasProperty("Class")) cssClass = tokenInfo.GetPropertyValue("Class");

			if (attIsCurrentSortField) 
			{
				cssClass += " CurrentSortAttribute";
				if (attIsDesc) cssClass += "Desc";
			}

				Control ctrl = new LiteralControl("<a href=\"javascript:void(0);\" onclick=\"QIPortalAPI.sorting.change('" + att + "')\" class=\"" + cssClass + "\">" + att_text + "</a>");
				return ProcessBeforeAfterHtmlProperty(tokenInfo, ctrl);

			}

    /// <summary>
    /// Parses one property's value as a template and returns the result, or null when the property
    /// is absent.
    /// </summary>
    public static Control ProcessPropertyToken(TokenInfo tokenInfo, string propertyName)
    {
      if (!tokenInfo.HasProperty(propertyName)) return null;
      return tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue(propertyName));
    }
		
		/// <summary>
		/// Wraps the control in a new container that holds the parsed HTML.Before, then the
		/// control, then the parsed HTML.After. Both properties are removed once used, so a second
		/// call does not wrap twice. A null control gives null even when the properties exist.
		/// </summary>
		public static Control ProcessBeforeAfterHtmlProperty(TokenInfo tokenInfo, Control ctrl)
		{
			if (ctrl == null) return null;
			if (tokenInfo == null) return ctrl;

			Control container = ctrl;
			var createdContainer = false;
			if (tokenInfo.HasProperty("HTML.Before"))
			{
				var origCtrl = container;
				container = new Control();
				Control mc = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.Before"));
				if (mc != null) container.Controls.Add(mc);
				container.Controls.Add(origCtrl);
				createdContainer = true;
				tokenInfo.RemoveProperty("HTML.Before");
			}
			if (tokenInfo.HasProperty("HTML.After"))
			{
				if(!createdContainer)
				{
					var origCtrl = container;
					container = new Control();
					container.Controls.Add(origCtrl);
				}
				Control mc = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.After"));
				if (mc != null) container.Controls.Add(mc);
				tokenInfo.RemoveProperty("HTML.After");
			}
			return container;
		}

		public static Control CreateFunctionLink(TokenInfo tokenInfo)
		{
			return CreateFunctionLink(tokenInfo, null);
		}

		public static Control CreateFunctionLink(TokenInfo tokenInfo, EventHandler clickHandler)
		{
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;

			Control ctrl;
			string functionId = tokenInfo.GetPropertyValue("Function");
			string displayType = "link";
			if (tokenInfo.HasProperty("DisplayType")) displayType = tokenInfo.GetPropertyValue("DisplayType").ToLowerInvariant();
			string image = tokenInfo.GetPropertyValue("Image");
			bool isLogout = "Logout".Equals(functionId) || "Portal.Logout".Equals(functionId);

			IQIFunction function = PortalController.Functions.GetFunction(functionId);
			// A function that is not registered but whose ID contains "SearchResult" is taken from
			// the first token entity whose key contains "SearchResult".
			if (function == null && functionId.Contains("SearchResult"))
				function = (IQIFunction)tokenInfo.Entities.Where(en => en.Key.Contains("SearchResult")).Select(en => en.Value).FirstOrDefault();

			if (function == null && !isLogout) return new LiteralControl(string.Format("Function \"{0}\" not found.", functionId));

			if (function != null)
			{
				// Inaccessible functions render nothing. Publish-module functions also render
				// nothing unless the configuration allows publishing posts.
				if (!function.IsAccessible()) return null;
				if (function.FunctionModule == FunctionModule.QIPublish && !Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"))) return null;
			}

			if (!isLogout)
			{
				// Outside logout, the function is non-null here because of the earlier not-found
				// return. Only ordinary functions can be linked, and system functions listed in
				// _noLinkFunctions are refused with a message.
				if (function.FunctionType != FunctionType.Function)
					return new LiteralControl(string.Format("Function \"{0}\" is of incorrect type. Link cannot be created.", functionId));
				if (function.SystemFunction && Array.IndexOf(_noLinkFunctions, function.FunctionID.ToLowerInvariant()) > -1)
					return new LiteralControl(string.Format("Link to function \"{0}\" cannot be created.", functionId));
			}

			string functionName = null;
			string text = null;
			if (tokenInfo.HasProperty("Text")) text = tokenInfo.GetPropertyValue("Text", true);
			if (function != null)
			{
				// Label order is the Text property, then the function's short name, then its full
				// name.
				if (string.IsNullOrEmpty(text)) text = function.ShortName;
				if (string.IsNullOrEmpty(text)) text = function.Name;
				functionName = function.Name;
			}

			string url;
			if (isLogout)
			{
				if (string.IsNullOrEmpty(text)) text = PortalController.Globalization.GetShortText("Portal.Logout");
				string returnParams;
				// ReturnFunction is passed as given, while ReturnUrl or the current raw URL is
				// URL-encoded. The anti-forgery token is always appended, giving for example
				// "~/Logout.aspx?ReturnUrl=%2fshop&aft=...".
				if (tokenInfo.HasProperty("ReturnFunction")) returnParams = "?ReturnFunction=" + tokenInfo.GetPropertyValue("ReturnFunction");
				else if (tokenInfo.HasProperty("ReturnUrl")) returnParams = "?ReturnUrl=" + HttpUtility.UrlEncode(tokenInfo.GetPropertyValue("ReturnUrl"));
				else returnParams = "?ReturnUrl=" + HttpUtility.UrlEncode(HttpCallContext.Current.Request.RawUrl);
				returnParams = returnParams + "&aft=" + HttpUtility.UrlEncode(PortalController.User.CreateContextCachedAntiForgeryToken());
				url = "~/Logout.aspx" + returnParams;
			}
			else if ("TicketDetail".Equals(function.FunctionID))
			{
				// IC and U are read before getTicket because getTicket removes these properties
				// from the token.
				string ticketIC = tokenInfo.GetPropertyValue("Params.IC", true);
				string ticketU = tokenInfo.GetPropertyValue("Params.U", true);
				IQIHelpDeskTicket ticket = getTicket(tokenInfo);
				var helpDeskSecurity = PortalController.GetService<IHelpDeskSecurity>();
				// A registered help-desk security service makes the per-ticket decision; without
				// one, plain access rights to the function decide. With IC 123 and U 4, the URL
				// ends "-td123" when short and "-_td123_4.aspx" otherwise.
				if (helpDeskSecurity != null)
				{
					if (!helpDeskSecurity.IsTicketAccessible(ticket)) return null;
				}
				else if (!PortalController.Security.HasAccessRights("TicketDetail")) return null;

				url = PortalController.Settings.UseShortUrls
					? string.Format("~/{0}-td{1}", TELVINIA.Web.Utils.CreateWebName(functionName), ticketIC)
					: string.Format("~/{0}-_td{1}_{2}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName), ticketIC, ticketU);
				tokenInfo.RemoveProperty("Params.IC");
				tokenInfo.RemoveProperty("Params.U");
			}
			else if ("EditTicket".Equals(function.FunctionID))
			{
				string ticketIC = tokenInfo.GetPropertyValue("Params.IC", true);
				string ticketU = tokenInfo.GetPropertyValue("Params.U", true);
				IQIHelpDeskTicket ticket = getTicket(tokenInfo);
				var helpDeskSecurity = PortalController.GetService<IHelpDeskSecurity>();
				if (helpDeskSecurity != null)
				{
					if (!helpDeskSecurity.IsTicketEditable(ticket)) return null;
				}
				else if (!PortalController.Security.HasAccessRights("EditTicket")) return null;

				url = PortalController.Settings.UseShortUrls
					? string.Format("~/{0}-et{1}", TELVINIA.Web.Utils.CreateWebName(functionName), ticketIC)
					: string.Format("~/{0}-_et{1}_{2}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName), ticketIC, ticketU);
				tokenInfo.RemoveProperty("Params.IC");
				tokenInfo.RemoveProperty("Params.U");
			}
			else if ("NewTicketDesc".Equals(function.FunctionID))
			{
				string ticketIC = tokenInfo.GetPropertyValue("Params.IC", true);
				string ticketU = tokenInfo.GetPropertyValue("Params.U", true);
				IQIHelpDeskTicket ticket = getTicket(tokenInfo);
				var helpDeskSecurity = PortalController.GetService<IHelpDeskSecurity>();
				if (helpDeskSecurity != null)
				{
					if (!helpDeskSecurity.CanAddNewTicketDescription(ticket)) return null;
				}
				else if (!PortalController.Security.HasAccessRights("NewTicketDesc")) return null;

				// Without a ticket IC, the link goes to the plain function page instead of a
				// ticket-specific one.
				if (!string.IsNullOrEmpty(ticketIC))
					url = PortalController.Settings.UseShortUrls
						? string.Format("~/{0}-ntd{1}", TELVINIA.Web.Utils.CreateWebName(functionName), ticketIC)
						: string.Format("~/{0}-_ntd{1}_{2}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName), ticketIC, ticketU);
				else
					url = PortalController.Settings.UseShortUrls
						? string.Format("~/{0}", TELVINIA.Web.Utils.CreateWebName(functionName))
						: string.Format("~/{0}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName));
				tokenInfo.RemoveProperty("Params.IC");
				tokenInfo.RemoveProperty("Params.U");
			}
			else if ("PrintTicketDetail".Equals(function.FunctionID))
			{
				// A user_ print page in the module directory overrides the standard one. The query
				// comes from the current request's id (URL-encoded twice) or iid, or else from the
				// token's IC and U as "icu=IC_U".
				string printPage = PortalController.Settings.GetModuleDirectory(FunctionModule.QIHelpDesk) + "user_PrintTicketDetail.aspx";
				if (!File.Exists(HostingEnvironment.MapPath(printPage))) printPage = PortalController.Settings.GetModuleDirectory(FunctionModule.QIHelpDesk) + "PrintTicketDetail.aspx";

				string printQuery = null;
				NameValueCollection query = HttpCallContext.Current.Request.QueryString;
				if (!string.IsNullOrEmpty(query["id"]))
					printQuery = "id=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(query["id"]));
				else if (!string.IsNullOrEmpty(query["iid"]))
					printQuery = "iid=" + HttpUtility.UrlEncode(query["iid"]);
				else if (tokenInfo.HasProperty("Params.IC"))
					printQuery = string.Format("icu={0}_{1}", tokenInfo.GetPropertyValue("Params.IC", true), tokenInfo.GetPropertyValue("Params.U", true));

				url = string.Format("javascript:window.open('{0}?{1}'); QIPortalAPI.cancelEvent();", tokenInfo.Page.ResolveUrl(printPage), printQuery);
				tokenInfo.RemoveProperty("Params.IC");
				tokenInfo.RemoveProperty("Params.U");
			}
			else if ("PrintTicketList".Equals(function.FunctionID))
			{
				string printQuery = null;
				string printPage = PortalController.Settings.GetModuleDirectory(FunctionModule.QIHelpDesk) + "user_PrintTicketList.aspx";
				if (!File.Exists(HostingEnvironment.MapPath(printPage))) printPage = PortalController.Settings.GetModuleDirectory(FunctionModule.QIHelpDesk) + "PrintTicketList.aspx";
				printPage = tokenInfo.Page.ResolveUrl(printPage);

				var request = HttpCallContext.Current.Request;
				// The print URL repeats the current full-text search and every "flt_" filter
				// parameter. These are taken from the URL before rewriting when one is recorded,
				// so the printed list matches what is shown.
				if (!string.IsNullOrEmpty(request.QueryString["FullText"]))
				{
					printQuery = "?FullText=" + HttpUtility.UrlEncode(request.QueryString["FullText"]);
					if (!string.IsNullOrEmpty(request.QueryString["FullTextAttrs"])) printQuery = printQuery + "&FullTextAttrs=" + HttpUtility.UrlEncode(request.QueryString["FullTextAttrs"]);
				}

				string queryPart = null;
				string originalUrl = HttpCallContext.Current.Items["UrlRewrite:OriginalUrl"] as string;
				if (string.IsNullOrEmpty(originalUrl))
				{
					queryPart = request.Url.Query;
				}
				else
				{
					int queryPos = originalUrl.IndexOf("?");
					if (queryPos > -1) queryPart = originalUrl.Substring(queryPos + 1);
				}

				if (!string.IsNullOrEmpty(queryPart))
				{
					if (queryPart.StartsWith("?")) queryPart = queryPart.Substring(1);
					foreach (var part in queryPart.Split('&'))
					{
						string lowerPart = part.ToLowerInvariant();
						if (lowerPart.StartsWith("flt_") || lowerPart.StartsWith("fulltext=") || lowerPart.StartsWith("fulltextattrs="))
							printQuery = printQuery + (string.IsNullOrEmpty(printQuery) ? "?" : "&") + part;
					}
				}

				url = string.Format("javascript:QIHelpDesk.printTicketList('{0}{1}');", printPage, printQuery);
			}
			else if ("PrintPostDetail".Equals(function.FunctionID))
			{
				string printPage = PortalController.Settings.GetModuleDirectory(FunctionModule.QIPublish) + "user_PrintPostDetail.aspx";
				if (!File.Exists(HostingEnvironment.MapPath(printPage))) printPage = PortalController.Settings.GetModuleDirectory(FunctionModule.QIPublish) + "PrintPostDetail.aspx";

				string printQuery = null;
				NameValueCollection query = HttpCallContext.Current.Request.QueryString;
				if (!string.IsNullOrEmpty(query["id"]))
				{
					printQuery = "id=" + HttpUtility.UrlEncode(HttpUtility.UrlEncode(query["id"]));
				}
				else if (!string.IsNullOrEmpty(query["iid"]))
				{
					printQuery = "iid=" + HttpUtility.UrlEncode(query["iid"]);
				}
				else if (tokenInfo.HasProperty("Params.IC"))
				{
					printQuery = string.Format("PostIC={0}&PostU={1}", tokenInfo.GetPropertyValue("Params.IC", true), tokenInfo.GetPropertyValue("Params.U", true));
					tokenInfo.RemoveProperty("Params.IC");
					tokenInfo.RemoveProperty("Params.U");
				}

				url = string.Format("javascript:window.open('{0}?{1}'); QIPortalAPI.cancelEvent();", tokenInfo.Page.ResolveUrl(printPage), printQuery);
			}
			else
			{
				url = PortalController.Settings.UseShortUrls
					? string.Format("~/{0}", TELVINIA.Web.Utils.CreateWebName(functionName))
					: string.Format("~/{0}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName));
			}

			if (tokenInfo.HasProperty("UrlParams"))
			{
				// UrlParams is inserted before ".aspx", for example "~/Shop.aspx" with "-_p5"
				// becomes "~/Shop-_p5.aspx". Short URLs contain no ".aspx" and stay unchanged.
				url = url.Replace(".aspx", string.Format("{0}.aspx", tokenInfo.GetPropertyValue("UrlParams", true)));
			}

			bool hasQuery = false;
			if (tokenInfo.HasProperty("Params"))
			{
				// Params is appended unencoded as the start of the query. Each "Params.X" property
				// is then added URL-encoded, for example Params.id=5 adds "id=5". Ticket cases
				// removed Params.IC and Params.U earlier, so they are not added twice.
				url = url + "?" + tokenInfo.GetPropertyValue("Params", true);
				hasQuery = true;
			}

			var urlParams = new List<string>();
			for (int i = 0; i < tokenInfo.Properties.Length; i++)
			{
				string propertyName = tokenInfo.GetPropertyName(i);
				if (propertyName.StartsWith("Params.", StringComparison.InvariantCultureIgnoreCase))
					urlParams.Add(HttpUtility.UrlEncode(propertyName.Substring(7)) + "=" + HttpUtility.UrlEncode(tokenInfo.GetPropertyValue(propertyName)));
			}
			if (urlParams.Count > 0)
			{
				url = url + (hasQuery ? "&" : "?") + string.Join("&", urlParams);
			}

			ctrl = CreateLink(tokenInfo, displayType, text, url, image, clickHandler);
			tokenInfo.MainControl = ctrl;

			if (url.StartsWith("javascript:"))
			{
				string onClick = TELVINIA.Web.Utils.GetControlAttributeValue(ctrl, "onclick");
				// For script URLs, stopPropagation is appended to any existing onclick, so the
				// click does not also trigger handlers on enclosing elements.
				onClick = (string.IsNullOrEmpty(onClick) ? "" : onClick + ";") + "window.event.stopPropagation();";
				SetControlAttribute(ctrl, "onclick", onClick, false);
			}

			if (tokenInfo.HasProperty("HighlightClass"))
			{
				var currentFunction = PortalController.Functions.GetCurrentFunction();
				// Highlighting happens when Function equals the current function ID, or when
				// HighlightIf evaluates to true, which replaces the ID test when a helper exists.
				// It must precede SetControlAttributes, which applies the updated Class.
				bool highlight = currentFunction != null && functionId.Equals(currentFunction.FunctionID);
				if (tokenInfo.HasProperty("HighlightIf"))
				{
					TemplateHelper helper = TemplateHelper.GetInstanceFromToken(tokenInfo);
					if (helper != null)
					{
						var result = helper.EvaluateExpression(tokenInfo, "HighlightIf");
						highlight = result is bool && (bool)result;
					}
				}
				if (highlight)
				{
					string highlightClass = tokenInfo.GetPropertyValue("HighlightClass");
					if (tokenInfo.HasProperty("Class")) highlightClass = tokenInfo.GetPropertyValue("Class") + " " + highlightClass;
					tokenInfo.SetProperty("Class", highlightClass);
				}
			}

			SetControlAttributes(ctrl, tokenInfo);
			return ctrl;
		}

		private static IQIHelpDeskTicket getTicket(TokenInfo tokenInfo)
		{
			// The ticket comes from the token's "Ticket" entity. When Params.IC is given and names
			// a different ticket, the ticket is loaded by IC and U instead. Both values must parse
			// as numbers, and the properties are removed afterward.
			IQIHelpDeskTicket ticket = tokenInfo.GetEntity("Ticket") as IQIHelpDeskTicket;
			if (tokenInfo.HasProperty("Params.IC"))
			{
				long ticketIC = long.Parse(tokenInfo.GetPropertyValue("Params.IC", true));
				int ticketU = int.Parse(tokenInfo.GetPropertyValue("Params.U", true));
				if (ticket == null || !((IQIObjectBase)ticket).Equals(ticketIC, ticketU))
					ticket = PortalController.Entity.GetEntityByICU<IQIHelpDeskTicket>(ticketIC, ticketU);
				tokenInfo.RemoveProperty("Params.IC");
				tokenInfo.RemoveProperty("Params.U");
			}
			return ticket;
		}

		public static void SetControlAttributes(Control ctrl, TokenInfo tokenInfo)
		{
			SetControlAttributes(ctrl, tokenInfo, false);
		}

		public static void SetControlAttributes(Control ctrl, TokenInfo tokenInfo, bool removeAttributeFromTokenInfo)
		{
			if (tokenInfo == null) return;

			// A fixed set of common attributes is copied first, each HTML-attribute-encoded.
			SetControlAttribute(ctrl, tokenInfo, "Class");
			SetControlAttribute(ctrl, tokenInfo, "Title");
			SetControlAttribute(ctrl, tokenInfo, "Hint");
			SetControlAttribute(ctrl, tokenInfo, "Style");
			SetControlAttribute(ctrl, tokenInfo, "Alt");
			SetControlAttribute(ctrl, tokenInfo, "Rel");

			string[] properties = tokenInfo.Properties;
			if (properties == null) return;

			for (int i = 0; i < properties.Length; i++)
			{
				string property = tokenInfo.Properties[i];
				// html.* properties become attributes named without the prefix, except html.before
				// and html.after, which are handled by ProcessBeforeAfterHtmlProperty.
				if (property.StartsWith("html.", StringComparison.InvariantCultureIgnoreCase))
				{
					string name = tokenInfo.GetPropertyName(i);
					if ("html.before".Equals(name, StringComparison.InvariantCultureIgnoreCase) || "html.after".Equals(name, StringComparison.InvariantCultureIgnoreCase)) continue;
					SetControlAttribute(ctrl, name.Substring(5), tokenInfo.GetPropertyValue(i, true), true);
					if (removeAttributeFromTokenInfo) tokenInfo.RemoveProperty(name);
				}
				else if (property.StartsWith("data-", StringComparison.InvariantCultureIgnoreCase))
				{
					// data-* properties become attributes, with a leading "!" removed from the
					// name. data-gtm* attributes are skipped unless a GtmId is configured.
					if (property.StartsWith("data-gtm", StringComparison.InvariantCultureIgnoreCase) && string.IsNullOrEmpty(PortalController.Configuration.GetConfigurationValue("GtmId"))) continue;
					string name = tokenInfo.GetPropertyName(i);
					if (name.StartsWith("!")) name = name.Substring(1);
					SetControlAttribute(ctrl, name, tokenInfo.GetPropertyValue(i, true), true);
					if (removeAttributeFromTokenInfo) tokenInfo.RemoveProperty(name);
				}
			}
		}

		public static void SetControlAttribute(Control ctrl, TokenInfo tokenInfo, string attributeName)
		{
			SetControlAttribute(ctrl, tokenInfo, attributeName, false);
		}

		public static void SetControlAttribute(Control ctrl, TokenInfo tokenInfo, string attributeName, bool removeAttributeFromTokenInfo)
		{
			if (tokenInfo == null || !tokenInfo.HasProperty(attributeName)) return;
			SetControlAttribute(ctrl, attributeName, tokenInfo.GetPropertyValue(attributeName, true), true);
			if (removeAttributeFromTokenInfo) tokenInfo.RemoveProperty(attributeName);
		}

		public static void SetControlAttribute(Control ctrl, string attributeName, string attributeValue, bool htmlEncode = true)
		{
			// Values are HTML-attribute-encoded unless the caller passes false, as
			// CreateFunctionLink does for onclick script.
			TELVINIA.Web.Utils.SetControlAttributeValue(ctrl, attributeName, htmlEncode ? HttpUtility.HtmlAttributeEncode(attributeValue) : attributeValue);
		}

		private static Control createTextInfoLink(TokenInfo tokenInfo)
		{
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;

			var textInfoFunction = PortalController.Functions.GetFunction("TextInfo");
			// TextInfo links appear only when the TextInfo function is accessible to the user.
			if (!textInfoFunction.IsAccessible()) return null;

			long textIC;
			int textU;
			IQIUIText uiText;
			// The text is found by TextID, or else by numeric TextIC and TextU. Parse failures and
			// missing texts return visible messages.
			if (tokenInfo.HasProperty("TextID"))
			{
				uiText = PortalController.Globalization.GetUIText(tokenInfo.GetPropertyValue("TextID")) as IQIUIText;
				if (uiText == null)
					return new LiteralControl(string.Format("Text with ID \"{0}\" not found.", tokenInfo.GetPropertyValue("TextID")));
				textIC = uiText.IC;
				textU = uiText.U;
			}
			else
			{
				string icStr = tokenInfo.GetPropertyValue("TextIC");
				string uStr = tokenInfo.GetPropertyValue("TextU");
				if (!long.TryParse(icStr, out textIC)) return new LiteralControl("Invalid TextIC: " + icStr);
				if (!int.TryParse(uStr, out textU)) return new LiteralControl("Invalid TextU: " + uStr);
				uiText = PortalController.Entity.GetEntityByICU<IUIText>(textIC, textU) as IQIUIText;
				if (uiText == null)
					return new LiteralControl(string.Format("Text with ID \"{0},{1}\" not found.", textIC, textU));
			}

			string displayType = "link";
			if (tokenInfo.HasProperty("DisplayType")) displayType = tokenInfo.GetPropertyValue("DisplayType").ToLowerInvariant();
			string image = tokenInfo.GetPropertyValue("Image");

			string text = null;
			if (tokenInfo.HasProperty("Text")) text = tokenInfo.GetPropertyValue("Text", true);
			if (string.IsNullOrEmpty(text)) text = uiText.ShortText;
			if (string.IsNullOrEmpty(text)) text = uiText.Text;
			if (string.IsNullOrEmpty(text)) text = textInfoFunction.ShortName;

			string functionName = textInfoFunction.Name;
			string icu = string.Format("{0}_{1}", textIC, textU);
			// With IC 7 and U 2, the URL ends "-ti7" when short and "-_t7_2.aspx" otherwise.
			string url = PortalController.Settings.UseShortUrls
				? string.Format("~/{0}-ti{1}", TELVINIA.Web.Utils.CreateWebName(functionName), textIC)
				: string.Format("~/{0}-_t{1}.aspx", TELVINIA.Web.Utils.CreateWebName(functionName), icu);

			Control ctrl = CreateLink(tokenInfo, displayType, text, url, image);
			SetControlAttribute(ctrl, tokenInfo, "Class");
			SetControlAttribute(ctrl, tokenInfo, "Title");
			SetControlAttribute(ctrl, tokenInfo, "Hint");
			SetControlAttribute(ctrl, tokenInfo, "Style");
			SetControlAttribute(ctrl, tokenInfo, "Alt");
			return ctrl;
		}

		public static Control CreateLink(TokenInfo tokenInfo, string url)
		{
			return CreateLink(tokenInfo, null, null, url, null);
		}

		public static Control CreateLink(TokenInfo tokenInfo, EventHandler clickHandler)
		{
			return CreateLink(tokenInfo, null, null, null, null, clickHandler);
		}

		public static Control CreateLink(TokenInfo tokenInfo, string displayType, string text, string url, string image)
		{
			return CreateLink(tokenInfo, displayType, text, url, image, null);
		}

		public static Control CreateLink(TokenInfo tokenInfo, string displayType, string text, string url, string image, EventHandler clickHandler)
		{
			Control ctrl = null;
			string htmlId = null;
			bool performValidation = false;
			string validationGroup = null;

			if (tokenInfo != null)
			{
				// Arguments take precedence and token properties fill in whatever is null or
				// empty; DisplayType defaults to "link".
				if (string.IsNullOrEmpty(displayType))
				{
					displayType = tokenInfo.GetPropertyValue("DisplayType");
					if (string.IsNullOrEmpty(displayType)) displayType = "link";
				}
				if (string.IsNullOrEmpty(text)) text = tokenInfo.GetPropertyValue("Text", true);
				if (string.IsNullOrEmpty(image)) image = tokenInfo.GetPropertyValue("Image");
				htmlId = tokenInfo.GetPropertyValue("HTML.ID");
				if (tokenInfo.HasProperty("PerformValidation")) performValidation = Tools.StringToBool(tokenInfo.GetPropertyValue("PerformValidation"));
				if (performValidation && tokenInfo.HasProperty("ValidationGroup")) validationGroup = tokenInfo.GetPropertyValue("ValidationGroup");
			}

			switch (displayType.ToLowerInvariant())
			{
				case "url":
					ctrl = new LiteralControl(url);
					break;
				case "resolvedurl":
					ctrl = new LiteralControl(new Control().ResolveUrl(url));
					break;
				case "link":
					if (clickHandler == null)
					{
						var link = new HyperLink();
						link.Text = text;
						link.NavigateUrl = url;
						// A URL like "page.aspx|javascript:doIt()" is split into NavigateUrl
						// "page.aspx" and onclick "doIt()". The offset 12 is the length of
						// "|javascript:", and Target is applied only when no script part is
						// present.
						int jsPos = url.IndexOf("|javascript:");
						if (jsPos > -1)
						{
							link.NavigateUrl = url.Substring(0, jsPos);
							link.Attributes["onclick"] = url.Substring(jsPos + 12);
						}
						else if (tokenInfo.HasProperty("Target"))
						{
							link.Target = tokenInfo.GetPropertyValue("Target");
						}
						if (!string.IsNullOrEmpty(htmlId)) link.Attributes["id"] = htmlId;
						ctrl = link;
					}
					else
					{
						// With a click handler, a server-side LinkButton replaces the hyperlink
						// and honors PerformValidation and ValidationGroup.
						var linkButton = new LinkButton();
						linkButton.Text = text;
						linkButton.Click += clickHandler;
						linkButton.CausesValidation = performValidation;
						linkButton.ValidationGroup = validationGroup;
						ctrl = linkButton;
					}
					break;
				case "glyph":
					string glyphClass = GlyphHelper.CreateGlyphClassString(tokenInfo);
					if (clickHandler == null)
					{
						// Glyph links carry no text; Text is removed so it is not applied later,
						// and the glyph class is appended to the link's CSS class.
						var glyphLink = new HyperLink();
						glyphLink.Text = "";
						tokenInfo.RemoveProperty("Text");
						glyphLink.NavigateUrl = url;
						int jsPos = url.IndexOf("|javascript:");
						if (jsPos > -1)
						{
							glyphLink.NavigateUrl = url.Substring(0, jsPos);
							glyphLink.Attributes["onclick"] = url.Substring(jsPos + 12);
						}
						else if (tokenInfo.HasProperty("Target"))
						{
							glyphLink.Target = tokenInfo.GetPropertyValue("Target");
						}
						if (!string.IsNullOrEmpty(htmlId)) glyphLink.Attributes["id"] = htmlId;
						glyphLink.CssClass += glyphClass;
						ctrl = glyphLink;
					}
					else
					{
						var glyphButton = new LinkButton();
						glyphButton.Click += clickHandler;
						glyphButton.CausesValidation = performValidation;
						glyphButton.ValidationGroup = validationGroup;
						glyphButton.CssClass += glyphClass;
						ctrl = glyphButton;
					}
					break;
				case "button":
					// The regex matches an opening tag closed by a tag of the same name, so
					// "<span>Go</span>" produces an HtmlButton with that inner HTML while plain
					// "Go" produces a Button.
					if (Regex.IsMatch(text, "<\\s*([^ >]+)[^>]*>.*?<\\s*/\\s*\\1\\s*>"))
					{
						var htmlButton = new HtmlButton();
						htmlButton.InnerHtml = text;
						htmlButton.CausesValidation = performValidation;
						if (performValidation && validationGroup != null) htmlButton.Attributes.Add("validationgroup", validationGroup);

						string buttonClass = "StandardButton";
						if (tokenInfo != null)
						{
							// The class comes from HTML.Class, then Class, and defaults to
							// StandardButton. It is removed from the token so later attribute
							// handling does not set it again.
							string classProperty = "HTML.Class";
							if (!tokenInfo.HasProperty(classProperty)) classProperty = "Class";
							if (tokenInfo.HasProperty(classProperty))
							{
								buttonClass = tokenInfo.GetPropertyValue(classProperty);
								tokenInfo.RemoveProperty(classProperty);
							}
						}
						htmlButton.Attributes.Add("class", buttonClass);

						if (clickHandler == null)
						{
							// Script URLs run without the "javascript:" prefix (11 characters).
							// Other URLs navigate via document.location, and "return false" keeps
							// the button from submitting the form.
							if (url != null && url.StartsWith("javascript:"))
								htmlButton.Attributes["onclick"] = url.Substring(11) + "; return false;";
							else if (url != null)
								htmlButton.Attributes["onclick"] = "document.location='" + url + "'; return false;";
						}
						else
						{
							htmlButton.ServerClick += clickHandler;
							htmlButton.Attributes["onclick"] = "return false;";
						}
						ctrl = htmlButton;
					}
					else
					{
						var button = new Button();
						// UseSubmitBehavior false renders a plain button that posts back through
						// script instead of a form submit.
						button.UseSubmitBehavior = false;
						button.Text = text;
						button.CausesValidation = performValidation;
						button.ValidationGroup = validationGroup;

						string buttonClass = "StandardButton";
						if (tokenInfo != null)
						{
							string classProperty = "HTML.Class";
							if (!tokenInfo.HasProperty(classProperty)) classProperty = "Class";
							if (tokenInfo.HasProperty(classProperty))
							{
								buttonClass = tokenInfo.GetPropertyValue(classProperty);
								tokenInfo.RemoveProperty(classProperty);
							}
						}
						button.CssClass = buttonClass;

						if (clickHandler == null)
						{
							// Without a click handler, a non-script URL is followed by a
							// server-side redirect when the button posts back.
							if (url.StartsWith("javascript:"))
								button.Attributes["onclick"] = url.Substring(11);
							else
								button.Click += delegate { PortalController.Navigation.Redirect(url); };
						}
						else
						{
							button.Click += clickHandler;
						}
						ctrl = button;
					}
					break;
				case "image":
					// Nothing is rendered when the image cannot be resolved. The image is set only
					// when its file exists under the mapped path.
					string imageUrl = PortalUtils.GetImageUrl(image);
					if (string.IsNullOrEmpty(imageUrl)) break;
					if (clickHandler == null)
					{
						var imageLink = new HyperLinkEx();
						imageLink.ImageUrl = "";
						if (imageLink.ImageUrl == "" && File.Exists(HostingEnvironment.MapPath(imageUrl)))
							imageLink.ImageUrl = imageLink.ResolveUrl(imageUrl);
						imageLink.NavigateUrl = url;
						int jsPos = url.IndexOf("|javascript:");
						if (jsPos > -1)
						{
							imageLink.NavigateUrl = url.Substring(0, jsPos);
							imageLink.Attributes["onclick"] = url.Substring(jsPos + 12);
						}
						else if (tokenInfo.HasProperty("Target"))
						{
							imageLink.Target = tokenInfo.GetPropertyValue("Target");
						}
						if (!string.IsNullOrEmpty(htmlId)) imageLink.Attributes["id"] = htmlId;
						if (tokenInfo.HasProperty("Title")) imageLink.Text = tokenInfo.GetPropertyValue("Title", true);
						if (tokenInfo.HasProperty("Class")) imageLink.CssClass = tokenInfo.GetPropertyValue("Class", true);
						ctrl = imageLink;
					}
					else
					{
						var imageButton = new ImageButton();
						imageButton.ImageUrl = "";
						imageButton.CausesValidation = performValidation;
						imageButton.ValidationGroup = validationGroup;
						string imageClass = tokenInfo.GetPropertyValue("Class", true);
						if (!string.IsNullOrEmpty(imageClass)) imageButton.CssClass = imageClass;
						string altText = tokenInfo.GetPropertyValue("Alt", true);
						if (string.IsNullOrEmpty(altText)) altText = tokenInfo.GetPropertyValue("Title", true);
						if (!string.IsNullOrEmpty(altText)) imageButton.AlternateText = altText;
						imageButton.CausesValidation = false;
						if (imageButton.ImageUrl == "" && File.Exists(HostingEnvironment.MapPath(imageUrl)))
							imageButton.ImageUrl = imageButton.ResolveUrl(imageUrl);
						// Wraps the plain EventHandler so it can receive the ImageButton's
						// ImageClickEventArgs, which derive from EventArgs.
						imageButton.Click += delegate(object sender, ImageClickEventArgs args) { clickHandler(sender, args); };
						ctrl = imageButton;
					}
					break;
			}

			return ctrl;
		}

}
}
