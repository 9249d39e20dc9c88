/*
 * Provides ASP.NET Web Forms controls and a helper for the portal's pages. The calendar text box
 * fills its day and month names from the current UI culture at construction, lets callers replace
 * them, and at prerender registers script and style includes plus client scripts that merge the
 * texts and create a date-time picker. The search result list runs a full-text search, then builds
 * its header, one item per hit and its footer from templates, and resolves their unknown tokens
 * through a shared static handler. The button takes its caption from localized UI texts found by
 * its text id or control id. The forgotten-password helper moves a user through login, security
 * question, new password and finish across postbacks; its click handlers set a step and the login
 * travels in an encrypted forms ticket in a hidden field, which the helper's OnPreRender uses to
 * pick the visible panel.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Globalization;

namespace FENDANIA.Portal.Controls
{
    #region Calendar class
    /// <summary>
    /// Text box rendered as a client-side date-time picker. Culture names are loaded in the
    /// constructor; the setters must run before OnPreRender, which serializes the current names and
    /// messages into script.
    /// </summary>
    public class Calendar : TextBox, ITokenAware
    {
        TokenInfo _tokenInfo = null;
        /// <summary>
        /// Calendar type from the constructor, emitted unchanged as the calType picker option.
        /// </summary>
        private int _type;
        /// <summary>
        /// Index 0 is Monday and index 6 is Sunday, unlike DayOfWeek, where Sunday is 0.
        /// </summary>
        private string[] _dayNames = new string[7];
        private string[] _shortDayNames = new string[7];
        private string[] _monthNames = new string[12];
        /// <summary>
        /// Default texts, kept unless SetDateEmptyMessage or SetTodayMessage replaces them; they
        /// are placed between single quotes in the script literal.
        /// </summary>
        private string _dateEmptyMsg = "Empty";
        private string _todayMsg = "Today";
        /// <summary>
        /// Fills all three name arrays from CurrentUICulture, so a calendar built during a request
        /// uses that request's UI culture.
        /// </summary>
        public Calendar(int calendarType)
        {
            _type = calendarType;
            fillShortSystemDayNames();
            fillSystemDayNames();
            fillSystemMonthNames();
        }

        private void fillSystemDayNames ()
        {
            DateTimeFormatInfo dateInfo = CultureInfo.CurrentUICulture.DateTimeFormat;
            // Days are listed Monday first by hand because DayOfWeek starts at Sunday; the order
            // must match the 7 slots that OnPreRender writes.
            _dayNames = new string[7] { dateInfo.GetDayName(DayOfWeek.Monday), dateInfo.GetDayName(DayOfWeek.Tuesday), dateInfo.GetDayName(DayOfWeek.Wednesday), dateInfo.GetDayName(DayOfWeek.Thursday), dateInfo.GetDayName(DayOfWeek.Friday), dateInfo.GetDayName(DayOfWeek.Saturday), dateInfo.GetDayName(DayOfWeek.Sunday) };
        }

        private void fillShortSystemDayNames()
        {
            DateTimeFormatInfo dateInfo = CultureInfo.CurrentUICulture.DateTimeFormat;
            // Shortest names, e.g. two letters in English; only this array goes into the DayNames
            // text sent to the client.
            _shortDayNames = new string[7] { dateInfo.GetShortestDayName(DayOfWeek.Monday), dateInfo.GetShortestDayName(DayOfWeek.Tuesday), dateInfo.GetShortestDayName(DayOfWeek.Wednesday), dateInfo.GetShortestDayName(DayOfWeek.Thursday), dateInfo.GetShortestDayName(DayOfWeek.Friday), dateInfo.GetShortestDayName(DayOfWeek.Saturday), dateInfo.GetShortestDayName(DayOfWeek.Sunday) };
        }

        private void fillSystemMonthNames ()
        {
            const int longestMonthNumber = 12;
            DateTimeFormatInfo dateInfo = CultureInfo.CurrentUICulture.DateTimeFormat;
            // GetMonthName is 1-based, so month i goes into slot i - 1; only months 1 to 12 are
            // read, even in a calendar that has a thirteenth month.
            for (int i = 1; i <= longestMonthNumber; i++)
            {
                _monthNames[i - 1] = dateInfo.GetMonthName(i);
            }
        }

        /// <summary>
        /// A null argument restores the culture's names; otherwise exactly 7 Monday-first names are
        /// needed, and they are copied into the existing array element by element.
        /// </summary>
        public void SetDayNames(string[] dayNames)
        {
            if (dayNames == null)
            {
                fillSystemDayNames();
                return;
            }
            // Any length other than 7 throws before anything is copied, so the current names stay
            // as they were.
            if (dayNames.Length != 7)
                throw new ArgumentException("Invalid array size.");
            dayNames.CopyTo(_dayNames, 0);
        }

        public void SetShortDayNames(string[] shortDayNames)
        {
            if (shortDayNames == null)
            {
                fillShortSystemDayNames();
                return;
            }
            if (shortDayNames.Length != 7)
                throw new ArgumentException("Invalid array size.");
            shortDayNames.CopyTo(_shortDayNames, 0);
        }

        /// <summary>
        /// Takes 12 month names, January first; null restores the culture's names, and any other
        /// length throws.
        /// </summary>
        public void SetMonthDayNames(string[] monthNames)
        {
            if (monthNames == null)
            {
                fillSystemMonthNames();
                return;
            }
            if (monthNames.Length != 12)
                throw new ArgumentException("Invalid array size.");
            monthNames.CopyTo(_monthNames, 0);
        }

        /// <summary>
        /// A null message is written as an empty string, because string.Format turns a null
        /// argument into "".
        /// </summary>
        public void SetDateEmptyMessage(string dateEmptyMessage)
        {
            _dateEmptyMsg = dateEmptyMessage;
        }

        public void SetTodayMessage(string todayMessage)
        {
            _todayMsg = todayMessage;
        }

        /// <summary>
        /// Serializes the names into JavaScript literals and registers the page-wide texts and this
        /// control's picker creation as document-ready scripts.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            string dayNames = string.Format("['{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}']", _dayNames[0], _dayNames[1], _dayNames[2], _dayNames[3], _dayNames[4], _dayNames[5], _dayNames[6]);
            // Builds a literal such as ['Mo', 'Tu', 'We', 'Th', 'Fr', 'Sa', 'Su'] from the
            // shortest names.
            string shortDayNames = string.Format("['{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}']", _shortDayNames[0], _shortDayNames[1], _shortDayNames[2], _shortDayNames[3], _shortDayNames[4], _shortDayNames[5], _shortDayNames[6]);
            string monthNames = string.Format("['{0}', '{1}', '{2}', '{3}', '{4}', '{5}', '{6}', '{7}', '{8}', '{9}', '{10}', '{11}']", _monthNames[0], _monthNames[1], _monthNames[2], _monthNames[3], _monthNames[4], _monthNames[5], _monthNames[6], _monthNames[7], _monthNames[8], _monthNames[9], _monthNames[10], _monthNames[11]);
            // Doubled braces produce literal braces, giving e.g. {DayNames: [...], MonthNames:
            // [...], Today: 'Today', Empty: 'Empty'}.
            string texts = string.Format("{{DayNames: {0}, MonthNames: {1}, Today: '{2}', Empty: '{3}'}}", shortDayNames, monthNames, _todayMsg, _dateEmptyMsg);

            // Any '@' in the client id is turned into '_' before the id goes into the '#' selector
            // passed to createDateTimePicker.
            string id = this.ClientID.Replace('@', '_');

            // The script includes are registered before the ready scripts that call into them.
            RegisterScripts(this.Page);

            List<string> options = new List<string>();
            options.Add(string.Format("calType: {0}", _type));
            if (ReadOnly)
            {
                options.Add("readOnly: true");
            }
            // For type 2 and a read-only box this gives "{ calType: 2,readOnly: true  }"; without
            // ReadOnly only calType is sent.
            string opts = "{ " + string.Join(",", options.ToArray()) + "  }";

            // The text merge is registered once per page under the key "ui_cal_init", so the first
            // calendar rendered supplies the texts for every calendar on the page. Object spread
            // keeps the existing Texts keys and overrides the ones given here.
            if (!PortalController.WebPage.IsDocReadyScriptRegistered("ui_cal_init")) PortalController.WebPage.RegisterDocReadyScript("ui_cal_init", "QIPortalAPI.ui.Texts = { ...QIPortalAPI.ui.Texts,  ..." + texts + " };\n");
            // One creation script per control, keyed by its id, so two calendars never share a
            // registration.
            PortalController.WebPage.RegisterDocReadyScript("ui_" + id, "QIPortalAPI.ui.createDateTimePicker('#" + id + "', " + opts + ");\n");
        }

        // Calendar scripts
        public static void RegisterScripts(Page page)
        {
            // Public and static so other code can load the calendar scripts on a page; once an
            // include under the "QIPortal.ui" key exists, nothing more is registered.
            if (!PortalController.WebPage.IsScriptIncludeRegistered("QIPortal.ui"))
            {
                Version bsVer = PortalController.Settings.BootstrapVersion;
                // With no configured version, bsVer?.Major is null and the comparison is false, so
                // the original script set is used. Version 5.1 takes the Bootstrap path; 3.3 does
                // not.
                if (bsVer?.Major > 3)
                {
                    RegisterBSScripts(page, bsVer);
                }
                else
                {
                    RegisterOriginalVersion(page);
                }
            }
        }

        private static void RegisterBSScripts (Page page, Version bsVer)
        {
            // Attempts run from the most to the least specific suffix: for 5.1 they are "bs5.1",
            // "bs5" and finally "bs". Evaluation stops at the first attempt that returns false,
            // and that false sends registration to the original script set.
            if (!RegisterScriptInclude(page, bsVer.ToString()) || !RegisterScriptInclude(page, bsVer.Major.ToString()) || !RegisterScriptInclude(page, "")) 
            {
                RegisterOriginalVersion(page);
            }
        }

        /// <summary>
        /// Registers the script pair under the "QIPortal.ui" key and, only when that succeeds, the
        /// stylesheet with the same suffix; the return value reports whether the script was
        /// registered.
        /// </summary>
        static bool RegisterScriptInclude(Page page, string bsVer)
        {
            if (PortalController.WebPage.RegisterScriptInclude(FunctionModule.QIPortal, page, "QIPortal.ui", "QIPortal.ui.bs" + bsVer + ".min.js", "QIPortal.ui.bs" + bsVer + ".js"))
            {
                PortalController.WebPage.RegisterStyleSheet(FunctionModule.QIPortal, page, "QIPortal.ui", "QIPortal.ui.bs" + bsVer + ".min.css", "QIPortal.ui.bs" + bsVer + ".css");
                return true;
            }
            return false;

        }

        /// <summary>
        /// Runs only when common.js exists under the module's scripts folder. It then adds a
        /// stylesheet link to the page head and registers the consts, common and calendar scripts,
        /// followed by the language-specific portal UI script.
        /// </summary>
        private static void RegisterOriginalVersion(Page page)
        {
            if (System.IO.File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath("~/Modules/QIIC/scripts/new/common.js")))
            {
                // PortalICControls.css is preferred and objects.css is the fallback. page.Header
                // must exist, so the page needs a server-side head element.
                if (System.IO.File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath("~/Modules/QIIC/styles/new/PortalICControls.css")))
                    page.Header.Controls.Add(new LiteralControl("<link rel=\"stylesheet\" href=\"" + page.ResolveUrl("~/Modules/QIIC/styles/new/PortalICControls.css") + "\" type=\"text/css\" />"));
                else
                    page.Header.Controls.Add(new LiteralControl("<link rel=\"stylesheet\" href=\"" + page.ResolveUrl("~/Modules/QIIC/styles/new/objects.css") + "\" type=\"text/css\" />"));
                // The three includes are registered in dependency order: consts, then common, then
                // calendar.
                page.ClientScript.RegisterClientScriptInclude(
                    "QIPortal_IC_Controls_consts",
                    page.ResolveUrl("~/Modules/QIIC/scripts/new/consts.js"));
                page.ClientScript.RegisterClientScriptInclude(
                    "QIPortal_IC_Controls_common",
                    page.ResolveUrl("~/Modules/QIIC/scripts/new/common.js"));
                page.ClientScript.RegisterClientScriptInclude(
                    "QIPortal_IC_Controls_calendar",
                    page.ResolveUrl("~/Modules/QIIC/scripts/new/calendar.js"));
                // For the culture name "en-US" the first attempt is "QIPortal.ui.en-US.min.js"; if
                // that is not registered, the culture-neutral "QIPortal.ui.min.js" is tried.
                string lang = PortalController.Globalization.CurrentLanguageCultureName;
                if (!PortalController.WebPage.RegisterScriptInclude(FunctionModule.QIPortal, page, "QIPortal.ui", "QIPortal.ui." + lang + ".min.js", "QIPortal.ui." + lang + ".js"))
                {
                    PortalController.WebPage.RegisterScriptInclude(FunctionModule.QIPortal, page, "QIPortal.ui", "QIPortal.ui.min.js", "QIPortal.ui.js");
                }

                PortalController.WebPage.RegisterStyleSheet(FunctionModule.QIPortal, page, "QIPortal.ui", "QIPortal.ui.min.css", "QIPortal.ui.css");
            }
        }

        /// <summary>
        /// ITokenAware hook; stores the token info supplied by the template engine.
        /// </summary>
        public void SetToken(TokenInfo tokenInfo)
        {
            _tokenInfo = tokenInfo;
        }
    }
    #endregion

    #region HiddenFieldEx class
    /// <summary>
    /// ValidationProperty lets validators such as a RequiredFieldValidator target this hidden
    /// field's Value.
    /// </summary>
    [ValidationProperty("Value")]
    public class HiddenFieldEx : HiddenField
    {
    }
    #endregion

    #region HyperLinkEx class
    /// <summary>
    /// Hyperlink that, when given an image, renders the image itself and carries over the link's
    /// size, tooltip, text and CSS class.
    /// </summary>
    public class HyperLinkEx : HyperLink
    {
        protected override void RenderContents(HtmlTextWriter writer)
        {
            string imageUrl = this.ImageUrl;

            // With an empty ImageUrl, the normal hyperlink contents (its text) are rendered
            // instead.
            if (imageUrl.Length > 0)
            {
                Image image = new Image();
                image.ImageUrl = imageUrl;
                // Makes sure an alt attribute is written even when Text is empty, in which case it
                // is alt="".
                image.GenerateEmptyAlternateText = true;

                // Only sizes that were set are copied, so an unset size leaves the image at its
                // natural dimensions.
                if (this.ImageHeight != Unit.Empty) image.Height = this.ImageHeight;
                if (this.ImageWidth != Unit.Empty) image.Width = this.ImageWidth;

                string toolTip = this.ToolTip;
                if (toolTip.Length != 0) image.ToolTip = toolTip;
                string txt = this.Text;
                // The link text becomes the image's alternate text, because the image replaces the
                // visible text.
                if (txt.Length != 0) image.AlternateText = txt;
                string cssClass = this.CssClass;
                if (cssClass.Length != 0) image.CssClass = cssClass;
                image.RenderControl(writer);
            }
            else
            {
                base.RenderContents(writer);
            }
        }
    }
    #endregion

    #region SearchResultList class
    /// <summary>
    /// User control that renders full-text search results from the header, item and footer
    /// templates.
    /// </summary>
    public class SearchResultList : QIUserControl
    {
        /// <summary>
        /// Entity of the item being rendered, pushed onto the active-entities stack while its
        /// template is processed.
        /// </summary>
        IEntity _currentEntity;
        /// <summary>
        /// Hit count, assigned before any template is processed so the header can already show
        /// totalrecordcount.
        /// </summary>
        int _recCount;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string fulltext = Request["FullText"];
            IList<string> attrs = null;
            // In advanced search the attribute flags are taken from the request first, then from
            // the login ticket's items, then from the user's persisted setting.
            if ("1".Equals(Request["AdvSearch"]))
            {
                string fullTextAttrs = Request["FullTextAttrs"];
                if (string.IsNullOrEmpty(fullTextAttrs)) fullTextAttrs = PortalController.GetTicket().Items["System.FullTextAttrs"] as string;
                if (string.IsNullOrEmpty(fullTextAttrs))
                {
                    var persistence = PortalController.GetService<IPortalPersistence>();
                    fullTextAttrs = persistence?.Get("SearchFullTextAttrs", null, PortalController.User.CurrentUserId);
                }
                attrs = PortalController.Search.GetFullTextAttributesByFlags(fullTextAttrs);
            }

            int maxResults;
            // A missing setting defaults to "1000", and a value that does not parse also falls
            // back to 1000.
            if (!int.TryParse(PortalController.Configuration.GetConfigurationValue("FullText", "MaxResults", "1000"), out maxResults))
                maxResults = 1000;

            GlobalSearch gs = new GlobalSearch();
            gs.MaxResults = maxResults;
            var result = gs.Search(fulltext, attrs, true);
            // A null result renders nothing at all, not even the header or footer.
            if (result == null) return;

            _recCount = result.Count;

            // The term is saved to autocomplete only when the search found hits, tagged with the
            // current function module.
            if (result.Count > 0)
            {
                int fm = (int)PortalController.Functions.GetCurrentFunctionModule();
                Autocomplete ac = new Autocomplete();
                ac.SaveTerm(fulltext, fm);
            }


            TemplateHelper tp = new TemplateHelper(this, FunctionModule.QIPortal, "SearchResultListHeader.htm", unknownToken);
            tp.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;
            Control ctrl = tp.Process();
            if (ctrl != null) this.Controls.Add(ctrl);

            // A single item template helper is reused for every hit; AddEntity replaces the
            // "SearchResult" entity before each Process.
            TemplateHelper tpi = new TemplateHelper(this, FunctionModule.QIPortal, "SearchResultListItem.htm", unknownToken);
            tpi.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;

            for (int i = 0; i < result.Count; i++)
            {
                _currentEntity = result[i];
                Type evtType = null;
                // The first matching interface wins, so an entity implementing several of them is
                // pushed under the first type in this chain.
                if (_currentEntity is FENDANIA.Shop.IGoods) evtType = typeof(FENDANIA.Shop.IGoods);
                else if (_currentEntity is FENDANIA.HelpDesk.IQIHelpDeskTicket) evtType = typeof(FENDANIA.HelpDesk.IQIHelpDeskTicket);
                else if (_currentEntity is FENDANIA.Publish.IQIPublishPost) evtType = typeof(FENDANIA.Publish.IQIPublishPost);
                else if (_currentEntity is FENDANIA.Shop.IQIGoodsGroup) evtType = typeof(FENDANIA.Shop.IQIGoodsGroup);
                else if (_currentEntity is FENDANIA.Publish.IQIPublishPostGroup) evtType = typeof(FENDANIA.Publish.IQIPublishPostGroup);
                else if (_currentEntity is IQIFunction) evtType = typeof(IQIFunction);
                // Push comes before processing and Pop is in finally, so the active-entities stack
                // stays balanced even if a template throws.
                if (evtType != null) PortalController.Entity.ActiveEntitiesManager?.Push(evtType, _currentEntity);
                try
                {
                    tpi.AddEntity("SearchResult", _currentEntity);
                    ctrl = tpi.Process();
                    if (ctrl != null) this.Controls.Add(ctrl);
                }
                finally
                {
                    if (evtType != null) PortalController.Entity.ActiveEntitiesManager?.Pop(evtType);
                }
            }


            tp = new TemplateHelper(this, FunctionModule.QIPortal, "SearchResultListFooter.htm", unknownToken);
            tp.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;
            ctrl = tp.Process();
            if (ctrl != null) this.Controls.Add(ctrl);
        }

        /// <summary>
        /// Adapts the static handler to the template delegate and passes it this list's hit count.
        /// </summary>
        Control unknownToken(TokenInfo tokenInfo)
        {
            return ResultListUnknownTokenHandler(tokenInfo, _recCount);
        }

        /// <summary>
        /// Returns null when the current template section is hidden. SearchResult value tokens that
        /// test a type give "True" or "False", type gives localized text, totalrecordcount gives
        /// the count, and any other token goes to the handler for the entity's own type.
        /// </summary>
        internal static Control ResultListUnknownTokenHandler(TokenInfo tokenInfo, int totalRecordCount)
        {
            Control ctrl = null;
            var th = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (!th.IsCurrentVisible) return null;
            IEntity ent = tokenInfo.GetEntity("SearchResult");
            // Token names are compared lowercased, so "SearchResult.IsGoods" and
            // "searchresult.isgoods" are treated the same.
            string tokenName = tokenInfo.TokenName.ToLowerInvariant();

            if (tokenInfo.IsValueToken && tokenName.StartsWith("searchresult."))
            {
                // IgnoreProperties keeps the token's properties from being applied to these
                // computed values.
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                string sname = tokenName.Substring("searchresult.".Length);
                switch (sname)
                {
                    case "isgoods":
                        if (ent is FENDANIA.Shop.IGoods)
                        {
                            tokenInfo.Value = true;
                            return new LiteralControl("True");
                        }
                        else
                        {
                            tokenInfo.Value = false;
                            return new LiteralControl("False");
                        }
                    case "isgoodsgroup":
                        if (ent is FENDANIA.Shop.IQIGoodsGroup)
                        {
                            tokenInfo.Value = true;
                            return new LiteralControl("True");
                        }
                        else
                        {
                            tokenInfo.Value = false;
                            return new LiteralControl("False");
                        }
                    case "isticket":
                        if (ent is FENDANIA.HelpDesk.IQIHelpDeskTicket)
                        {
                            tokenInfo.Value = true;
                            return new LiteralControl("True");
                        }
                        else
                        {
                            tokenInfo.Value = false;
                            return new LiteralControl("False");
                        }
                    case "ispost":
                        if (ent is FENDANIA.Publish.IQIPublishPost)
                        {
                            tokenInfo.Value = true;
                            return new LiteralControl("True");
                        }
                        else
                        {
                            tokenInfo.Value = false;
                            return new LiteralControl("False");
                        }
                    case "ispostgroup":
                        if (ent is FENDANIA.Publish.IQIPublishPostGroup)
                        {
                            tokenInfo.Value = true;
                            return new LiteralControl("True");
                        }
                        else
                        {
                            tokenInfo.Value = false;
                            return new LiteralControl("False");
                        }
                    case "isfunction":
                        if (ent is IQIFunction)
                        {
                            tokenInfo.Value = true;
                            return new LiteralControl("True");
                        }
                        else
                        {
                            tokenInfo.Value = false;
                            return new LiteralControl("False");
                        }
                    // Ticket maps to 1, post 2, goods group 3, post group 4 and function 5; any
                    // other entity, goods included, maps to 0. tokenInfo.Value is not set for this
                    // token.
                    case "type":
                        int resType = 0;
                        if (ent is FENDANIA.HelpDesk.IQIHelpDeskTicket)
                        {
                            resType = 1;
                        }
                        else if (ent is FENDANIA.Publish.IQIPublishPost)
                        {
                            resType = 2;
                        }
                        else if (ent is FENDANIA.Shop.IQIGoodsGroup)
                        {
                            resType = 3;
                        }
                        else if (ent is FENDANIA.Publish.IQIPublishPostGroup)
                        {
                            resType = 4;
                        }
                        else if (ent is IQIFunction)
                        {
                            resType = 5;
                        }
                        // The token's Redefinition property selects which variant of the
                        // "SearchResult.Type" enum texts is used.
                        return new LiteralControl(PortalController.Globalization.GetEnumText("SearchResult.Type", tokenInfo.GetPropertyValue("Redefinition"), resType));
                    default:
                        // 13 is the length of "searchresult.", so "SearchResult.Name" becomes
                        // "Name". Handled is reset so the type-specific handler below can resolve
                        // it against the entity.
                        tokenInfo.TokenName = tokenInfo.TokenName.Substring(13);
                        tokenInfo.Handled = false;
                        tokenInfo.IgnoreProperties = false;
                        break;
                }
            }
            else if ("totalrecordcount".Equals(tokenName))
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                tokenInfo.Value = totalRecordCount;
                return new LiteralControl(totalRecordCount.ToString());
            }
            // Reached by unrecognized SearchResult suffixes and by any other token. The hit is
            // added under its type's usual entity name, e.g. "Goods", before the type's token
            // handler service is asked; with no registered handler the result is null.
            if (ent is FENDANIA.Shop.IGoods)
            {
                th.AddEntity("Goods", ent);
                var khandler = PortalController.GetService<ITokenHandler<FENDANIA.Shop.IGoods>>();
                if (khandler != null) ctrl = khandler.ProcessToken(tokenInfo);
            }
            else if (ent is FENDANIA.Shop.IQIGoodsGroup)
            {
                th.AddEntity("GoodsGroup", ent);
                var khandler = PortalController.GetService<ITokenHandler<FENDANIA.Shop.IQIGoodsGroup>>();
                if (khandler != null) ctrl = khandler.ProcessToken(tokenInfo);
            }
            else if (ent is FENDANIA.HelpDesk.IQIHelpDeskTicket)
            {
                th.AddEntity("Ticket", ent);
                var khandler = PortalController.GetService<ITokenHandler<FENDANIA.HelpDesk.IQIHelpDeskTicket>>();
                if (khandler != null) ctrl = khandler.ProcessToken(tokenInfo);
            }
            else if (ent is FENDANIA.Publish.IQIPublishPost)
            {
                th.AddEntity("Post", ent);
                var khandler = PortalController.GetService<ITokenHandler<FENDANIA.Publish.IQIPublishPost>>();
                if (khandler != null) ctrl = khandler.ProcessToken(tokenInfo);
            }
            else if (ent is FENDANIA.Publish.IQIPublishPostGroup)
            {
                th.AddEntity("PostGroup", ent);
                var khandler = PortalController.GetService<ITokenHandler<FENDANIA.Publish.IQIPublishPostGroup>>();
                if (khandler != null) ctrl = khandler.ProcessToken(tokenInfo);
            }
            else if (ent is IQIFunction)
            {
                th.AddEntity("Function", ent);
                var khandler = PortalController.GetService<ITokenHandler<IQIFunction>>();
                if (khandler != null) ctrl = khandler.ProcessToken(tokenInfo);
            }
            return ctrl;
        }
    }
    #endregion

    #region ButtonEx class
    /// <summary>
    /// Button whose caption comes from localized UI texts and falls back to the Text that was
    /// assigned.
    /// </summary>
    public class ButtonEx : Button, IButtonControl
    {
        string textType = "text";
        string redefinition = null;
        string textId = null;
        string baseText = null;

        /// <summary>
        /// The explicit interface member sends IButtonControl.Text through the same lookup as the
        /// public Text.
        /// </summary>
        string IButtonControl.Text {
            get { return this.textInternal; }
            set { this.textInternal = value; }
        }

        public new string Text
        {
            get { return this.textInternal; }
            set { this.textInternal = value; }
        }

        /// <summary>
        /// The id is TextID, or the control ID after template processing when it contains '['. A
        /// "btn_" prefix is dropped, then the lookup tries the id as is, with its first segment
        /// joined by a dot, and with every underscore made a dot. For ID "btn_Order_Send_Now" the
        /// tries are "Order_Send_Now", "Order.Send_Now" and "Order.Send.Now"; if none is found, the
        /// assigned text is used.
        /// </summary>
        public string textInternal
        {
            get
            {
                string retval = null;
                string _textID = TextID;
                if (string.IsNullOrEmpty(_textID))
                {
                    _textID = this.ID;
                    if (!string.IsNullOrEmpty(_textID) && _textID.IndexOf('[') > -1)
                        _textID = TemplateHelper.GetControlTexts(new TemplateHelper().Process(_textID));
                }
                if (!string.IsNullOrEmpty(_textID))
                {
                    string id = _textID;
                    if (id.StartsWith("btn_")) id = id.Substring(4);
                    // Matches case-insensitively but keeps the original first four characters, so
                    // "text_Hello" becomes "text.Hello".
                    if (id.StartsWith("Text_", StringComparison.InvariantCultureIgnoreCase)) id = id.Substring(0, 4) + "." + id.Substring(5);
                    retval = getText(id);
                    if (retval == null)
                    {
                        string id2;
                        // Despite its name, this is the first underscore, so only the first
                        // segment is turned into a prefix with a dot.
                        int lastPrefixIndex = id.IndexOf("_");
                        if (lastPrefixIndex > -1)
                        {
                            id2 = id.Replace(id.Substring(0, lastPrefixIndex + 1), id.Substring(0, lastPrefixIndex) + ".");
                            retval = getText(id2);
                        }
                        if (retval == null) 
                        {
                            id2 = id.Replace("_", ".");
                            retval = getText(id2);
                        }
                    }
                }
                if (retval == null) retval = baseText;
                // A resolved text containing '[' is processed as a template, so captions can
                // contain tokens.
                if (!string.IsNullOrEmpty(retval) && retval.IndexOf('[') > -1)
                {
                    retval = TemplateHelper.GetControlTexts(new TemplateHelper().Process(retval));
                }
                return retval;
            }
            // The value goes both to the base Button and to baseText, which serves as the fallback
            // when no UI text is found.
            set 
            {
                base.Text = value;
                baseText = value;
            }
        }

        /// <summary>
        /// Returns null when no UI text exists for the id. An unknown TextType keeps res.Text,
        /// because txt is set before the switch.
        /// </summary>
        string getText(string id)
        {
            string txt = null;
            var res = PortalController.Globalization.GetUIText(id, Redefinition) as IQIUIText;
            if (res != null)
            {
                string tType = TextType;
                if (string.IsNullOrEmpty(tType)) tType = "text";
                txt = res.Text;
                switch (tType.ToLowerInvariant())
                {
                    case "text":
                        txt = res.Text;
                        break;
                    // Long text prefers the HTML version; otherwise LongText, or Text when that is
                    // empty, is passed through AutoFormatText.
                    case "longtext":
                        txt = res.LongTextHTML;
                        if (string.IsNullOrEmpty(txt))
                        {
                            txt = res.LongText;
                            if (string.IsNullOrEmpty(txt)) txt = res.Text;
                            txt = PortalController.Globalization.AutoFormatText(txt);
                        }
                        break;
                    case "shorttext":
                        txt = res.ShortText;
                        break;
                }
            }
            return txt;
        }

        /// <summary>
        /// Read back after template processing when it contains '['; the raw value is what gets
        /// stored.
        /// </summary>
        public string TextID
        {
            get
            {
                if (!string.IsNullOrEmpty(textId) && textId.IndexOf('[') > -1)
                    return TemplateHelper.GetControlTexts(new TemplateHelper().Process(textId));
                return textId;
            }
            set
            {
                textId = value;
            }
        }

        public string TextType
        {
            get
            {
                return textType;
            }
            set
            {
                textType = value;
            }
        }

        public string Redefinition
        {
            get
            {
                return redefinition;
            }
            set
            {
                redefinition = value;
            }
        }
    }
    #endregion

    #region DynamicControlsPlaceholder
    /// <summary>
    /// Placeholder that can persist and restore RepeaterItem children; all other controls go to the
    /// base implementation.
    /// </summary>
    public class DynamicControlsPlaceholder : TELVINIA.Web.Controls.DynamicControlsPlaceholder
    {
        protected override string persistControl(Control control, string controlCollectionName)
        {
            RepeaterItem item = control as RepeaterItem;
            if (item != null)
            {
                // Produces e.g. "items;RI:<assembly-qualified type>:3:AlternatingItem;ctl05".
                // restoreControlFromType reads element 0 as the "RI" marker, element 2 as the item
                // index and element 3 as the ListItemType name.
                string typeName = "RI:" + control.GetType().AssemblyQualifiedName + ":" + item.ItemIndex + ":" + item.ItemType;
                return controlCollectionName + ";" + typeName + ";" + control.ID;
            }
            else
                return base.persistControl(control, controlCollectionName);
        }
        protected override Control restoreControlFromType(string[] typeName)
        {
            if ("RI".Equals(typeName[0]))
            {
                // Only the index and item type are rebuilt; ItemType.ToString() wrote the enum
                // name, which Enum.Parse reads back.
                RepeaterItem ri = new RepeaterItem(int.Parse(typeName[2]), (ListItemType)Enum.Parse(typeof(ListItemType), typeName[3]));
                return ri;
            }
            else
                return base.restoreControlFromType(typeName);
        }
    }
    #endregion

    #region ForgottenPasswordHelper class
    /// <summary>
    /// Drives password recovery over postbacks. Step 0 asks for the login, 1 for the security
    /// answer, 2 for the new password, and 3 shows the finished panel. The host page wires the
    /// click handlers and must call OnPreRender so the panels follow the step.
    /// </summary>
    public class ForgottenPasswordHelper
    {
        private Panel MessagePanel;
        private Panel LoginPanel;
        private Panel QuestionValidationPanel;
        private Panel NewPasswordPanel;
        private Panel FinishedPanel;

        private TextBox Login;
        private TextBox Password;
        private TextBox PasswordConfirm;
        private System.Web.UI.WebControls.Label SecurityQuestion;
        private TextBox SecurityAnswer;
        private HiddenField Help;

        /// <summary>
        /// Not persisted between requests; each click handler sets it afresh, and 0 leaves the
        /// panels as the page set them.
        /// </summary>
        private int _step = 0;

        public ForgottenPasswordHelper(Panel messagePanel, Panel loginPanel, Panel questionValidationPanel, Panel newPasswordPanel, Panel finishedPanel, TextBox login, TextBox password, TextBox passwordConfirm, System.Web.UI.WebControls.Label securityQuestion, TextBox securityAnswer, HiddenField help)
        {
            this.MessagePanel = messagePanel;
            this.LoginPanel = loginPanel;
            this.QuestionValidationPanel = questionValidationPanel;
            this.NewPasswordPanel = newPasswordPanel;
            this.FinishedPanel = finishedPanel;

            this.Login = login;
            this.Password = password;
            this.PasswordConfirm = passwordConfirm;
            this.SecurityQuestion = securityQuestion;
            this.SecurityAnswer = securityAnswer;
            this.Help = help;
        }

        /// <summary>
        /// Returns the localized text for textId, falling back to defaultText.
        /// </summary>
        public string translate(string textId, string defaultText)
        {
            return PortalController.Globalization.GetText(textId, defaultText);
        }

        /// <summary>
        /// When the login box is empty but the hidden field holds a ticket, the login is taken from
        /// that ticket's UserData.
        /// </summary>
        public void SubmitLoginClick(object sender, EventArgs e)
        {
            _step = 0;
            string loginname = Login.Text;
            if (string.IsNullOrEmpty(loginname) && !string.IsNullOrEmpty(Help.Value))
            {
                System.Web.Security.FormsAuthenticationTicket tck = System.Web.Security.FormsAuthentication.Decrypt(Help.Value);
                loginname = tck.UserData;
            }
            var cnd = new Data.SqlEntityCondition("Login", loginname, TELVINIA.Utils.Data.ComparsionOperator.Equals);
            IQIUser user = EntityHelper.GetEntity<IUser>(cnd) as IQIUser;
            if (user == null)
            {
                setMessage(translate("Text.LoginNotFound", "Uživatel nenalezen!"));
            }
            else
            {
                // Recovery needs both a stored control question and an answer.
                if (string.IsNullOrEmpty(user.ControlQuestion) || string.IsNullOrEmpty(user.Answer))
                {
                    setMessage(translate("Text.CannotRecoverPassword", "Heslo nelze obnovit, nebyla zadána kontrolní otázka nebo odpověď!"));
                }
                else
                {
                    _step = 1;
                    SecurityQuestion.Text = user.ControlQuestion;
                    // Ticket named "Login", valid for one hour and not persistent, carrying the
                    // user's stored login for the next step.
                    var ticket = new System.Web.Security.FormsAuthenticationTicket(1, "Login", DateTime.Now, DateTime.Now.AddHours(1), false, ((IUser)user).Login);
                    Help.Value = System.Web.Security.FormsAuthentication.Encrypt(ticket);
                }
            }
        }

        /// <summary>
        /// Reads the login from the hidden ticket; on a wrong answer the step stays 1, so the
        /// question panel is shown again.
        /// </summary>
        public void SubmitAnswerClick(object sender, EventArgs e)
        {
            _step = 1;
            var ticket = System.Web.Security.FormsAuthentication.Decrypt(Help.Value);
            var cnd = new Data.SqlEntityCondition("Login", ticket.UserData, TELVINIA.Utils.Data.ComparsionOperator.Equals);
            IQIUser user = (EntityHelper.GetEntity<IUser>(cnd)) as IQIUser;
            if (user == null)
            {
                setMessage(translate("Text.LoginNotFound", "Uživatel nenalezen!"));
            }
            else
            {
                // The question text is set again so it is still shown after a failed answer.
                SecurityQuestion.Text = user.ControlQuestion;
                if (!user.ValidateAnswer(SecurityAnswer.Text))
                {
                    setMessage(translate("Text.InvalidAnswer", "Chybná odpověď!"));
                }
                else
                {
                    _step = 2;
                    // A ticket named "Answer" is the only kind SubmitPasswordClick accepts.
                    var answerTicket = new System.Web.Security.FormsAuthenticationTicket(1, "Answer", DateTime.Now, DateTime.Now.AddHours(1), false, ((IUser)user).Login);
                    Help.Value = System.Web.Security.FormsAuthentication.Encrypt(answerTicket);
                }
            }
        }

        public void SubmitPasswordClick(object sender, EventArgs e)
        {
            _step = 2;
            // Empty or mismatched passwords are reported before the ticket is read, and the step
            // stays 2.
            if (string.IsNullOrEmpty(Password.Text))
                setMessage(translate("Text.EmptyPassword", "Prázdné heslo!"));
            else if (!Password.Text.Equals(PasswordConfirm.Text))
                setMessage(translate("Text.PasswordNotSame", "Hesla nejsou totožná!"));
            else
            {
                var ticket = System.Web.Security.FormsAuthentication.Decrypt(Help.Value);
                // A missing or expired ticket, or one not named "Answer", ends the handler
                // silently at step 2.
                if (ticket == null || ticket.Expired || !"Answer".Equals(ticket.Name)) return;
                var cnd = new Data.SqlEntityCondition("Login", ticket.UserData, TELVINIA.Utils.Data.ComparsionOperator.Equals);
                IQIUser user = (EntityHelper.GetEntity<IUser>(cnd)) as IQIUser;
                if (user == null) return;
                ((IEntity)user)["ClearPassword"] = Password.Text;

                IOrganization userorg = null;
                IOrganization userShippingAddress = null;
                IPerson userPerson = null;

                // Organization, shipping address and person are loaded only for positive IC
                // values, so the registration XML can be rebuilt with the new data.
                if (user.OrganizationIC > 0)
                    userorg = PortalController.Entity.GetEntityByICU<IOrganization>(user.OrganizationIC, user.OrganizationU);
                if (userorg != null && (userorg as IQIOrganization).ShippingAddressIC > 0L)
                    userShippingAddress = PortalController.Entity.GetEntityByICU<IOrganization>((userorg as IQIOrganization).ShippingAddressIC, ((userorg as IQIOrganization).ShippingAddressU));
                if (user.PersonIC > 0)
                    userPerson = PortalController.Entity.GetEntityByICU<IPerson>(user.PersonIC, user.PersonU);

                ((IEntity)user)["XMLRegistrationData"] = PortalController.Registrations.Controller.GetRegistrationXml((IUser)user, userorg, userShippingAddress, userPerson);

                ((IEntity)user)["ProcessStatus"] = 0;

                // The step becomes 3 only after SaveEntity returns; if the save throws, the step
                // stays 2.
                EntityHelper.SaveEntity((IEntity)user);
                _step = 3;
            }
        }

        /// <summary>
        /// Shows only the panel for the current step and focuses its input; step 0 changes nothing.
        /// </summary>
        public void OnPreRender(EventArgs e)
        {
            if (_step == 0)
            {
            }
            else if (_step == 1)
            {
                LoginPanel.Visible = false;
                QuestionValidationPanel.Visible = true;
                NewPasswordPanel.Visible = false;
                FinishedPanel.Visible = false;

                SecurityAnswer.Focus();
            }
            else if (_step == 2)
            {
                LoginPanel.Visible = false;
                QuestionValidationPanel.Visible = false;
                NewPasswordPanel.Visible = true;
                FinishedPanel.Visible = false;

                Password.Focus();
            }
            else if (_step == 3)
            {
                LoginPanel.Visible = false;
                QuestionValidationPanel.Visible = false;
                NewPasswordPanel.Visible = false;
                FinishedPanel.Visible = true;
            }
        }

        /// <summary>
        /// Each call adds a separate label, so several messages in one request build up in the
        /// message panel.
        /// </summary>
        private void setMessage(string message)
        {
            Label msg = new Label();
            msg.Text = message;
            msg.CssClass = "ErrorMessage";
            MessagePanel.Controls.Add(msg);
            MessagePanel.Visible = true;
        }

    }
    #endregion
}
