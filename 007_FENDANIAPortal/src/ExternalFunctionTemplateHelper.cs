/*
 * Turns a template token into the control that renders a portal function as a link or button.
 * ProcessExternalFunctionToken builds a Button or LinkButton from the token's DisplayType, labels
 * it through getText, and then either hands IC tokens to processICToken, which wires a client-side
 * script call, or switches on the lower-cased token name. Each case of that switch either attaches
 * a static click handler that redirects to a portal action, or swaps the control for an anchor or
 * for login/logout markup. When an access check fails, an empty LiteralControl is returned so
 * nothing renders. Otherwise the result is wrapped in a container, together with optional
 * HTML.Before and HTML.After fragments parsed from the token.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Hosting;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;

using TELVINIA.Web;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Web;

namespace FENDANIA.Portal
{
    public class ExternalFunctionTemplateHelper
    {
        public static Control ProcessExternalFunctionToken(TemplateHelper templateHelper, TokenInfo tokenInfo, bool isIC, bool loginRequired)
        {
            // Set before any early return, so every path out of this method, including the empty
            // results below, leaves the token marked handled.
            tokenInfo.Handled = true;

            // On the success path this is what is returned: the main control plus any HTML.Before
            // and HTML.After fragments.
            Control container = new Control();
            // The lower-cased name is used for matching the switch cases; TokenName keeps its
            // original casing for the control ID and for most access checks.
            string functionName = tokenInfo.TokenName.ToLowerInvariant();
            
            string newFunctionName = tokenInfo.TokenName;
            // HTML.Class wins over Class; when neither is present, each control type below falls
            // back to its own default class.
            string classPropName = "HTML.Class";
            if (!tokenInfo.HasProperty(classPropName))
                classPropName = "Class";

            WebControl webControl;
            // DisplayType is compared case-insensitively; a missing or any other value produces a
            // LinkButton.
            if ("Button".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                webControl = new Button();
                webControl.CssClass = tokenInfo.HasProperty(classPropName) ? tokenInfo.GetPropertyValue(classPropName) : "StandardButton";
                (webControl as Button).OnClientClick = tokenInfo.Page.ClientScript.GetPostBackEventReference(webControl, "");
            }
            else
            {
                webControl = new LinkButton();
                webControl.CssClass = tokenInfo.HasProperty(classPropName) ? tokenInfo.GetPropertyValue(classPropName) : "Normal";
            }

            // Both Button and LinkButton implement IButtonControl, so this cast always succeeds
            // here. Turning off validation means a click never runs the page's validators.
            IButtonControl buttonControl = webControl as IButtonControl;
            buttonControl.CausesValidation = false;
            // Dots become underscores, so "shop.basket" gives "shop_basket". otherFunction later
            // reads this ID back as the action name.
            webControl.ID = tokenInfo.TokenName.Replace(".", "_");
            buttonControl.Text = getText(tokenInfo);
        
            // Renames the function used for the label and for the permission checks. An explicit
            // Text property still takes priority for the label. The property is removed so that
            // later processing of the same token does not see it.
            if (tokenInfo.HasProperty("system.NewFunctionName"))
            {
                var tmp = tokenInfo.GetPropertyValue("system.NewFunctionName");
                if (tokenInfo.HasProperty("Text"))
                    buttonControl.Text = tokenInfo.GetPropertyValue("Text", true);
                else
                    buttonControl.Text = PortalController.Globalization.GetShortText(tmp, tmp);
                tokenInfo.RemoveProperty("system.NewFunctionName");
                newFunctionName = tmp;
            }

            // IC tokens need an authenticated user with show rights on TokenName. The button built
            // above is dropped because processICToken builds its own control.
            if (isIC)
            {
                if (!PortalController.Security.IsUserAuthenticated() || !PortalController.Security.HasAccessRights(tokenInfo.TokenName, AccessTypes.show))
                    return new LiteralControl(); // Control toto nemá vidět, tak vrací prázdný objekt

                Control ctrl = processICToken(templateHelper, tokenInfo, loginRequired);
                if (ctrl == null)
                    return new LiteralControl(); // Control toto nemá vidět, tak vrací prázdný objekt

                container.Controls.Add(ctrl);
                webControl = null;                
            }
            else
            {
                // Each case either keeps webControl and attaches a click handler, so the button is
                // added after the switch, or adds a substitute control and nulls webControl so
                // nothing is added twice.
                switch (functionName)
                {
                    case "shop.basket":
                        // With SEO-friendly URLs, a link display becomes a plain anchor to
                        // BasketList.aspx. A Button display keeps the postback handler.
                        if (PortalController.Settings.SEOFriendlyUrls && (!(webControl is Button)))
                        {
                            var a = new HtmlAnchor();
                            Utils.SetControlValue(a, buttonControl.Text);
                            a.ID = webControl.ID;
                            a.HRef = "~/BasketList.aspx";
                            a.Attributes.Add("class", webControl.CssClass);
                            a.Visible = true;
                            webControl = null;
                            container.Controls.Add(a);
                        }
                        else
                        {
                            buttonControl.Click += basket;
                        }
                        break;

                    case "shop.quickbasket":
                        // Quick basket always renders as an anchor, whatever the DisplayType, once
                        // the function is allowed for the user.
                        if (!PortalController.Security.CheckAllowedFunction(newFunctionName))
                            return new LiteralControl(""); // QuickBasket funkce pro daného uživatele není povolen - funkce link nebude zobrazena

                        var acbasket = new HtmlAnchor();
                        Utils.SetControlValue(acbasket, buttonControl.Text);
                        acbasket.Visible = true;
                        acbasket.ID = webControl.ID;
                        acbasket.HRef = "~/QuickBasket.aspx";
                        acbasket.Attributes.Add("class", webControl.CssClass);
                        webControl = null;
                        container.Controls.Add(acbasket);
                        break;

                    case "shop.search":
                        buttonControl.Click += search;
                        break;

                    case "shop.order":
                        // Both authentication and show rights on the possibly renamed function are
                        // required before the order list handler is attached.
                        if (!PortalController.Security.IsUserAuthenticated() || !PortalController.Security.HasAccessRights(newFunctionName, AccessTypes.show))
                            return new LiteralControl(""); // Funkce náhledu seznamu objednávek je dostupná pouze pro přihlášené uživatele. Jinak se funkce link vůbec nezobrazí
                        buttonControl.Click += orderList;
                        break;

                    // Only anonymous users get a login control. createLogin re-processes the
                    // token's own text as a different token.
                    case "portal.login":
                        if (PortalController.Security.IsUserAuthenticated() || !PortalController.Security.CheckAllowedFunction(newFunctionName))
                            return new LiteralControl(""); // pro přihlášené uživatele není definice v šabloně přípustná

                        container.Controls.Add(createLogin(webControl as WebControl, tokenInfo));
                        webControl = null;
                        break;

                    case "portal.logout":
                        if (!PortalController.Security.IsUserAuthenticated() || !PortalController.Security.CheckAllowedFunction(newFunctionName))
                            return new LiteralControl(""); // pro nepřihlášené uživatele není definice v šabloně přípustná

                        container.Controls.Add(createLogout(webControl as WebControl, tokenInfo));
                        webControl = null;
                        break;

                    case "portal.registration":
                        if ((PortalController.Security.IsUserAuthenticated() || !PortalController.Security.CheckAllowedFunction(newFunctionName)) ||
                            !PortalController.Security.HasAccessRights(newFunctionName, AccessTypes.show))
                            return new LiteralControl(""); // Funkce registrace je dostupná pouze pro nepřihlášené uživatele. Jinak se funkce link vůbec nezobrazí

                        // Remembers the current QIShopAction as the place to return to after
                        // registration, unless the user is already on Registration or
                        // PortalSettings.
                        string act = HttpCallContext.Current.Request.QueryString["QIShopAction"];

                        if (!"Registration".Equals(act) && !"PortalSettings".Equals(act))
                            PortalController.GetTicket().Items["Registration.ReturnAction"] = HttpCallContext.Current.Request.QueryString["QIShopAction"];
                        
                        var ar = new HtmlAnchor();
                        Utils.SetControlValue(ar, buttonControl.Text);
                        ar.ID = webControl.ID;
                        ar.HRef = "~/Registration.aspx";
                        ar.Attributes.Add("class", webControl.CssClass);
                        ar.Visible = true;
                        webControl = null;
                        container.Controls.Add(ar);
                        break;

                    case "portal.loginsettings":
                        // Login settings require an authenticated user for whom the function is
                        // both allowed and visible.
                        if (!PortalController.Security.IsUserAuthenticated() || !PortalController.Security.CheckAllowedFunction(functionName)
                            || !PortalController.Security.HasAccessRights(functionName, AccessTypes.show))
                            return new LiteralControl(""); // Funkce nastavení přihlašovací a fakturační adresy dostupná jen pro přihlášené uživatele. Jinak se funkce link vůbec nezobrazí

                        buttonControl.Click += loginSettings;
                        break;

                    case "portal.forgottenpassword":
                        if (PortalController.Security.IsUserAuthenticated() || !PortalController.Security.CheckAllowedFunction(newFunctionName))
                            return new LiteralControl(""); // pro přihlášené uživatele není definice v šabloně přípustná

                        // The anchor is only built when ForgottenPassword.aspx exists on disk in
                        // the module directory. When the file is absent, webControl stays set and
                        // the button is added below without a click handler.
                        string fullPath = PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal) + "ForgottenPassword.aspx";
                        if (File.Exists(HostingEnvironment.MapPath(fullPath)))
                        {
                            var a = new HtmlAnchor();
                            Utils.SetControlValue(a, buttonControl.Text);
                            a.ID = webControl.ID;
                            a.HRef = fullPath;
                            a.Attributes.Add("class", webControl.CssClass);
                            a.Visible = true;
                            webControl = null;
                            container.Controls.Add(a);
                        }
                        break;

                    case "portal.printregdata":
                        if (!PortalController.Security.IsUserAuthenticated() || !PortalController.Security.CheckAllowedFunction(newFunctionName))
                            return new LiteralControl(""); // Funkce tisku přihlašovacích a faktačních údajů je dostupná jen pro přihlášené uživatele. Jinak se funkce link vůbec nezobrazí

                        // A Button opens the print page in a new window through client-side
                        // onclick and is still added after the switch. A link becomes an anchor
                        // with target _blank and no ID.
                        if (webControl is Button)
                        {
                            webControl.Attributes["onclick"] = string.Format("window.open('{0}Modules/QIPortal/PrintRegData.aspx')", Utils.GetApplicationRoot());
                        }
                        else
                        {
                            var a = new HtmlAnchor();
                            Utils.SetControlValue(a, buttonControl.Text);
                            a.HRef = PortalController.Settings.GetModuleDirectory(FunctionModule.QIPortal) + "PrintRegData.aspx";
                            a.Target = "_blank";
                            a.Attributes.Add("class", tokenInfo.HasProperty(classPropName) ? tokenInfo.GetPropertyValue(classPropName) : "Normal");
                            a.Visible = true;
                            container.Controls.Add(a);
                            webControl = null;
                        }
                        break;

                    default:
                        // Any other token name needs the function to be allowed and visible. Its
                        // click is routed to otherFunction, which redirects by the control ID.
                        if (!PortalController.Security.CheckAllowedFunction(newFunctionName)
                            || !PortalController.Security.HasAccessRights(tokenInfo.TokenName, AccessTypes.show))
                            return new LiteralControl(""); // funkce link pro daného uživatele není povolena

                        buttonControl.Click += otherFunction;
                        break;
                }
            }

            // This is null whenever a case or the IC branch has already placed its own control in
            // the container.
            if (webControl != null)
                container.Controls.Add(webControl);

            // The Before fragment is inserted at index 0 so it renders ahead of the main control;
            // the After fragment below is appended last.
            if (tokenInfo.HasProperty("HTML.Before"))
            {
                Control ctrl = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.Before"));

                if (ctrl != null)
                    container.Controls.AddAt(0, ctrl);
            }

            if (tokenInfo.HasProperty("HTML.After"))
            {
                Control ctrl = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.After"));

                if (ctrl != null)
                    container.Controls.Add(tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.After")));
            }

            return container;
        }

        /// <summary>
        /// Builds the client-side call for an IC token. For example, token "ic.foo" with properties
        /// IC.Mode=x and IC.Id=5, and loginRequired true, gives icProps ", 'Mode=x|Id=5'" and the
        /// script "...callFunction(true, 'ic.foo', 'Mode=x|Id=5')". Without any IC. properties, the
        /// third argument is left out.
        /// </summary>
        private static Control processICToken(TemplateHelper templateHelper, TokenInfo tokenInfo, bool loginRequired)
        {
            string functionName = tokenInfo.TokenName.ToLowerInvariant();
            string icProps = "";
            if (!Tools.IsNullOrEmpty(tokenInfo.Properties))
            {
                List<string> propList = new List<string>();
                StringBuilder strb = new StringBuilder();
                for (int i = 0; i < tokenInfo.Properties.Length; i++)
                {
                    string propName = tokenInfo.GetPropertyName(i);
                    // Only properties with an "IC." prefix, in any case, are passed on;
                    // Substring(3) strips that prefix.
                    if (!propName.StartsWith("IC.", StringComparison.InvariantCultureIgnoreCase))
                        continue;
                    propList.Add(string.Format("{0}={1}", propName.Substring(3), tokenInfo.GetPropertyValue(i, true)));
                }
                if (propList.Count > 0)
                {
                    icProps = ", '" + string.Join("|", propList.ToArray()) + "'";
                }
            }

            // The scripts are registered on the main page. The generated call also checks for
            // window.portalIC, so a page without it does nothing on click.
            PortalController.WebPage.RegisterICScripts(FENDANIA.Portal.Controls.Main.Instance.Page);
            string script = string.Format("if ((window != null) && (window.portalIC)) window.portalIC.callFunction({0}, '{1}'{2})", loginRequired.ToString().ToLowerInvariant(), tokenInfo.TokenName, icProps);

            string classPropName = "HTML.Class";
            if (!tokenInfo.HasProperty(classPropName))
                classPropName = "Class";

            if ("Button".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                Button button = new Button();
                button.CssClass = tokenInfo.HasProperty(classPropName) ? tokenInfo.GetPropertyValue(classPropName) : "StandardButton";
                button.CausesValidation = false;
                // This ID is built from the lower-cased name, while ProcessExternalFunctionToken
                // uses the original casing.
                button.ID = functionName.Replace(".", "_");
                button.Text = getText(tokenInfo);

                button.Attributes.Add("onclick", script);

                return button;
            }
            else
            {
                HtmlAnchor anchor = new HtmlAnchor();
                anchor.CausesValidation = false;
                anchor.ID = functionName.Replace(".", "_");
                anchor.InnerText = getText(tokenInfo);
                anchor.Attributes.Add("class", tokenInfo.HasProperty(classPropName) ? tokenInfo.GetPropertyValue(classPropName) : "Normal");
                // The "javascript:" href keeps the anchor clickable without navigating; the actual
                // call is in onclick.
                anchor.HRef = "javascript:";

                anchor.Attributes.Add("onclick", script);

                return anchor;
            }
        }
        
        /// <summary>
        /// The label is chosen in this order: "Text!" used as is, then globalized text for UI.ID,
        /// then Text, then the short globalized text for the token name, then the ShortName of a
        /// registered function with that name, and finally the token name itself.
        /// </summary>
        private static string getText(TokenInfo tokenInfo)
        {
            if (tokenInfo.HasProperty("Text!"))
            {
                return tokenInfo.GetPropertyValue("Text!");
            }
            else if (tokenInfo.HasProperty("UI.ID"))
            {
                string id = tokenInfo.GetPropertyValue("UI.ID");
                return PortalController.Globalization.GetText(id, tokenInfo.TokenName);
            }
            else if (tokenInfo.HasProperty("Text"))
            {
                return tokenInfo.GetPropertyValue("Text", true);
            }
            else
            {
                string text = PortalController.Globalization.GetShortText(tokenInfo.TokenName, null);

                if (text == null)
                {
                    text = tokenInfo.TokenName;
                    var func = PortalController.Functions.GetFunction(text);
                    if (func != null)
                        text = func.ShortName;
                }

                return text;
            }
        }
        
        private static Control createLogin(WebControl control, TokenInfo tokenInfo)
        {
            // Rewrites the token source, for example "[portal.login ...]" into
            // "[functionlink::function=login ...]", and renders it with a fresh TemplateHelper.
            // The whole token is lower-cased first, so property values lose their casing too.
            string tok = tokenInfo.ToString().ToLowerInvariant().Replace("[portal.login", "[functionlink::function=login");
            var templateHelper = new TemplateHelper();
            return templateHelper.Process(tok);
        }

        private static Control createLogout(WebControl control, TokenInfo tokenInfo)
        {
            IButtonControl buttonControl = control as IButtonControl;

            // The return target is chosen in this order: ReturnFunction as is, then ReturnUrl
            // URL-encoded, and otherwise the current request's raw URL URL-encoded.
            string logoffPar = "";
            if (tokenInfo != null)
            {
                if (tokenInfo.HasProperty("ReturnFunction"))
                    logoffPar = "?ReturnFunction=" + tokenInfo.GetPropertyValue("ReturnFunction");
                else if (tokenInfo.HasProperty("ReturnUrl"))
                    logoffPar = "?ReturnUrl=" + HttpUtility.UrlEncode(tokenInfo.GetPropertyValue("ReturnUrl"));
                else
                    logoffPar = "?ReturnUrl=" + HttpUtility.UrlEncode(HttpCallContext.Current.Request.RawUrl);
            }

            // An anti-forgery token is always added to the logout query. For example,
            // ReturnFunction=Home gives "?ReturnFunction=Home&aft=" followed by the encoded token.
            logoffPar = logoffPar + (string.IsNullOrEmpty(logoffPar) ? "?aft" : "&aft=") + HttpUtility.UrlEncode(PortalController.User.CreateContextCachedAntiForgeryToken());

            Control ctrl;
            // The ID, CSS class and label are carried over from the control built by the caller,
            // which itself is then discarded.
            if ("Button".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                var button = new HtmlInputButton()
                {
                    ID = control.ID,
                    CausesValidation = false,
                    Value = buttonControl.Text
                };
                button.Attributes["class"] = control.CssClass;
                button.Attributes["onclick"] = Utils.GetApplicationRoot() + "Logout.aspx" + logoffPar;
                ctrl = button;
            }
            else
            {
                // Glyph display gives an empty-text LinkButton whose classes come from GlyphHelper
                // and which posts back to Logout.aspx. The Text property is also removed from the
                // token.
                if ("Glyph".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
                {
                    var linkButton = new LinkButton();
                    string classes = FENDANIA.Portal.src.GlyphHelper.CreateGlyphClassString(tokenInfo);
                    if (classes != null)
                    {
                        linkButton.CssClass += " " + classes;
                    }

                    linkButton.Text = "";
                    tokenInfo.RemoveProperty("Text");

                    linkButton.ID = control.ID;
                    linkButton.PostBackUrl = Utils.GetApplicationRoot() + "Logout.aspx" + logoffPar;
                    ctrl = linkButton;
                }
                else
                {
                    // Any other display becomes a plain anchor that navigates to the logout URL.
                    var anchor = new HtmlAnchor()
                    {
                        ID = control.ID,
                        InnerText = buttonControl.Text,
                        HRef = Utils.GetApplicationRoot() + "Logout.aspx" + logoffPar
                    };
                    anchor.Attributes["class"] = control.CssClass;
                    ctrl = anchor;
                }
            }

            return ctrl;
        }

        private static void quickBasket(object sender, EventArgs e)
        {
            PortalController.Navigation.RedirectToAction("QuickBasket");
        }

        /// <summary>
        /// Click handler for the shop.order link.
        /// </summary>
        private static void orderList(object sender, EventArgs e)
        {
            PortalController.Navigation.RedirectToAction("OrderList");
        }

        /// <summary>
        /// FullText is read from the request, which takes it from the query string or the form.
        /// Empty text opens the plain search. Otherwise the text goes to checkSpecialRedirect
        /// first, then to Search with the text URL-encoded.
        /// </summary>
        private static void search(object sender, EventArgs e)
        {
            string txt = HttpCallContext.Current.Request["FullText"];
            if (string.IsNullOrEmpty(txt))
            {
                PortalController.Navigation.RedirectToAction("Search");
            }
            else
            {
                PortalController.Search.checkSpecialRedirect(txt, "Search");
                PortalController.Navigation.RedirectToAction("Search", "FullText=" + HttpUtility.UrlEncode(txt));
            }
        }

        /// <summary>
        /// Click handler for the basket when SEO-friendly anchors are not used.
        /// </summary>
        private static void basket(object sender, EventArgs e)
        {
            PortalController.Navigation.RedirectToAction("BasketList");
        }

        private static void registration(object sender, EventArgs e)
        {
            PortalController.Navigation.RedirectToAction("Registration");
        }

        /// <summary>
        /// Click handler for portal.loginsettings; it redirects to the LoginSetting action.
        /// </summary>
        private static void loginSettings(object sender, EventArgs e)
        {
            PortalController.Navigation.RedirectToAction("LoginSetting");
        }

        /// <summary>
        /// The sender's ID is the token name with underscores, and it is used as the action name.
        /// When RedirectToAction returns false, the user is sent to the URL of the default
        /// function.
        /// </summary>
        private static void otherFunction(object sender, EventArgs e)
        {
            if (!PortalController.Navigation.RedirectToAction((sender as Control).ID)) // Funkce nemá žádnou standartní akci
            {
                // jdeme na základní funkci
                PortalController.Navigation.Redirect(PortalController.Functions.GetFunctionUrl(PortalController.Functions.GetDefaultFunction()));
            }
        }
    }
}
