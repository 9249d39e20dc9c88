/*
 * Builds the query condition for reading publish posts, then uses it to read a paged list, a
 * record count or a single post. Every read goes through the overridden buildRequestCondition. It
 * starts from the base page condition and adds the Condition property, request filter parameters,
 * factory conditions, a post-group restriction, and tag, date, author and full-text criteria. The
 * _isListRequested flag is shared state: the public readers set it before the condition is built,
 * and it decides whether the factory gets list-mode conditions and whether the group restriction
 * is added. Date ranges come from a compact "year[-month[-day]][|year[-month[-day]]]" string
 * parsed by getDates.
 */
using System;
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using System.Text.RegularExpressions;
using System.Globalization;

namespace FENDANIA.Publish.Data
{
    public class PublishPosts : DataPageBase<QIPublishPost>
    {
        /// <summary>
        /// Factory for post entities, created once per instance. buildRequestCondition passes it to
        /// the generic request filter and, when it is a SQL factory, lets it add its own
        /// conditions.
        /// </summary>
        private IEntityFactory _fact = EntityHelper.GetEntityFactory<IQIPublishPost>();
        /// <summary>
        /// Set by each public reader before the condition is built. True adds the list-mode factory
        /// conditions and the post-group restriction.
        /// </summary>
        private bool _isListRequested;

        #region Properties

        /// <summary>
        /// Extra condition ANDed onto every request condition when non-null, after the base
        /// condition and before the request filter.
        /// </summary>
        public Condition Condition
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the <see cref="IEntityFactory"/> that is used for reading posts.
        /// </summary>
        public IEntityFactory Factory
        {
            get { return _fact; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the request filter.
        /// </summary>
        public bool UseRequestFilter
        {
            get;
            set;
        }

        #endregion


        // Posts lesen und Anzahl gleich mitliefern
        public virtual int ReadPostList(System.Collections.Specialized.NameValueCollection @params, List<QIPublishPost> ticketList, int pSize, int pNumber, string sort)
        {
            // An empty sort falls back to the controller's selected sorting. The flag must be set
            // before readData, because building the condition reads it.
            if (string.IsNullOrEmpty(sort)) sort = PublishController.SelectedSorting;
            _isListRequested = true;
            var ret = readData(@params, ticketList, pSize, pNumber, sort);
            return ret;
        }

        /// <summary>
        /// Gets the record count.
        /// </summary>
        /// <param name="params"></param>
        /// <param name="isListRequest">If true, the SQL server statement differs (better performance)</param>
        /// <returns></returns>
        public virtual int GetRecordCount(System.Collections.Specialized.NameValueCollection @params, bool isListRequest)
        {
            // Saves the flag and restores it in finally, so a count in a different list mode
            // leaves the mode unchanged for later reads on this instance, even when counting
            // throws.
            bool oldVal = _isListRequested;
            try
            {
                _isListRequested = isListRequest;
                var ret = getRecordCount(@params);
                return ret;
            }
            finally
            {
                _isListRequested = oldVal;
            }
        }

        // einzelnen Post lesen.
        // Request-Parameter werden nicht berücksichtigt (auch user.filter, ...)
        public virtual IQIPublishPost ReadPost(long ic, int u)
        {
            _isListRequested = false;
            // List mode is cleared first, so neither the group restriction nor the list-mode
            // factory conditions apply. With null params, only the base condition, the Condition
            // property and the factory conditions are combined with the IC/U match.
            Condition condition = buildRequestCondition(null).And(PortalUtils.AddICUCondition(null, ic, u));
            return EntityHelper.GetEntity<IQIPublishPost>(condition);
        }

        // IBuildRequestCondition-Methodee liefert Bedingung für Entities, die mit diesem Request gefunden werden sollen
        protected override Condition buildRequestCondition(System.Collections.Specialized.NameValueCollection @params)
        {
            // A null base condition is replaced by an empty EntityCondition, so the And calls
            // below always have a target.
            Condition condition = base.buildRequestCondition(@params) ?? new EntityCondition();

            // unerlaubte Post-IC's (z.B. Post der anderen Instanz)
            if (condition is NonMatchingCondition)
                return condition;

            if (Condition != null)
                condition = condition.And(Condition);

            // Filter-Parameter
            if (UseRequestFilter && @params != null)
            {
                var filter = @params["Filter"];
                // The Filter parameter names the field. "tag" (any case) goes to the tag factory,
                // which adds a tag match using the operator from FilterOp; every other name goes
                // to the generic field filter. If the tag factory is not the SQL type, no tag
                // filter is added.
                if ("tag".Equals(filter, StringComparison.InvariantCultureIgnoreCase))
                {
                    var factTag = EntityHelper.GetEntityFactory<IQIPublishPostTags>() as IQIPublishPostTagsSQLFactory;
                    if (factTag != null)
                    {
                        condition = factTag.SetTagConditionForPost(@params["FilterValue"], condition, PortalUtils.GetComparsionOperator(@params["FilterOp"]));
                    }
                }
                else
                {
                    PortalUtils.SetFilterCondition(Factory, ref condition, filter, @params["FilterOp"], @params["FilterValue"]);
                }
            }


            if (Factory is IQIPublishPostSQLFactory factory)
            {
                // The SQL factory adds its own conditions and is told whether this is a list read.
                condition = factory.SetAllConditions(condition, _isListRequested);
            }

            // The group restriction applies only in list mode.
            if (_isListRequested)
                setGroupCondition(@params, ref condition);


            // tagicu holds a combined IC/U string, which SplitICU separates to match posts linked
            // to that tag record. The tag parameter below matches by tag text with EqualsTo
            // instead, and both can apply at once.
            var tagicu = @params?["tagicu"];
            if (!string.IsNullOrEmpty(tagicu))
            {
                long tagIC;
                int tagU;
                PortalUtils.SplitICU(tagicu, out tagIC, out tagU);
                var factTag = EntityHelper.GetEntityFactory<IQIPublishPostTags>() as IQIPublishPostTagsSQLFactory;
                condition = factTag.SetTagConditionForPost(tagIC, tagU, condition);
            }

            var tag = @params?["tag"];
            if (!string.IsNullOrEmpty(tag))
            {
                var factTag = EntityHelper.GetEntityFactory<IQIPublishPostTags>() as IQIPublishPostTagsSQLFactory;
                condition = factTag.SetTagConditionForPost(tag, condition, ComparsionOperator.EqualsTo);
            }

            var dateString = @params?["date"];
            if (!string.IsNullOrEmpty(dateString))
            {
                DateTime dtFrom;
                DateTime dtTo;
                getDates(dateString, out dtFrom, out dtTo);
                // getDates keeps MinValue/MaxValue when the string doesn't match its pattern, so
                // the range is added only for a parsed date. Both bounds are inclusive on
                // PublicationDate.
                if (dtFrom != DateTime.MinValue && dtTo != DateTime.MaxValue)
                {
                    Condition dateCondition = condition.CreateCondition(nameof(IQIPublishPost.PublicationDate), dtFrom, ComparsionOperator.GreaterThanOrEqualsTo).And(nameof(IQIPublishPost.PublicationDate), dtTo, ComparsionOperator.LesserThanOrEqualsTo);
                    condition = condition.And(dateCondition);
                }
            }


            var author = @params?["author"];
            if (!string.IsNullOrEmpty(author))
            {
                condition = condition.And(nameof(IQIPublishPost.Author), author, ComparsionOperator.EqualsTo);
            }

            // FullText takes precedence over Search. The searched attributes default to the
            // portal's full-text attributes for posts.
            var fullText = @params?["FullText"] ?? @params?["Search"];
            if (!string.IsNullOrEmpty(fullText))
            {
                // Felder für die Volltextsuche bestimmen.
                var attributes = new List<string>();
                attributes.AddRange(PortalController.Search.GetFullTextAttributes("Post", false));

                string searchAttr = null;
                // Only advanced search (AdvSearch exactly "1") selects attributes. It tries the
                // request first, then the ticket item, then the current user's persisted setting,
                // and stops at the first non-empty value.
                if ("1".Equals(@params?["AdvSearch"]))
                {
                    searchAttr = @params?["FullTextAttrs"] ?? @params?["SearchAttrs"];
                    if (string.IsNullOrEmpty(searchAttr)) searchAttr = PortalController.GetTicket().Items["System.FullTextAttrs"] as string;
                    if (string.IsNullOrEmpty(searchAttr)) searchAttr = PortalController.GetService<IPortalPersistence>()?.Get("SearchFullTextAttrs", null, PortalController.User.CurrentUserId);
                }

                fullText = System.Web.HttpUtility.UrlDecode(fullText);
                // The search fills fullTextIDList, which setGroupCondition reads when deciding
                // whether to include subgroups. A null list is replaced by an empty one.
                PortalController.Search.SetSearchCondition<IQIPublishPost>(attributes, null, fullText, searchAttr, true, out fullTextIDList);

                if (fullTextIDList == null) fullTextIDList = new List<QIObjectID>();
                // A term that found results is saved for autocomplete only when no page parameter
                // is present, so paging through results doesn't store it again.
                if (fullTextIDList.Count > 0 && string.IsNullOrEmpty(@params?["page"]))
                {
                    var funcModule = (int)PortalController.Functions.GetCurrentFunctionModule();
                    //Add to autocomplete persistence
                    var autoComplete = new Portal.Autocomplete();
                    autoComplete.SaveTerm(fullText, funcModule);
                }
            }

            return condition;
        }

        /// <summary>
        /// Matches a start date of a 4-digit year with optional 1–2 digit month and day, optionally
        /// followed by "|" and an end date of the same shape. Groups 1–6 are start year, month,
        /// day, then end year, month, day.
        /// </summary>
        private static readonly Regex _dateRegex = new Regex(@"^(\d{4})(?:\-(\d{1,2}))?(?:\-(\d{1,2}))?(?:\|(\d{4})(?:\-(\d{1,2}))?(?:\-(\d{1,2}))?)?$", RegexOptions.Compiled);

        /// <summary>
        /// Turns the date parameter into an inclusive range and fills in missing parts. For
        /// "2020-5" the parts are [2020,5,0,0,0,0]: the end takes the start year and month, the
        /// start day becomes 1, and the end day becomes the last of May, giving 2020-05-01 00:00 to
        /// 2020-05-31 23:59:59. For "2020", month 0 makes the start month 1 and the end month 12,
        /// covering the whole year. For "2019|2021" the range is 2019-01-01 to 2021-12-31.
        /// </summary>
        private void getDates(string tag, out DateTime dtFrom, out DateTime dtTo)
        {
            dtFrom = DateTime.MinValue;
            dtTo = DateTime.MaxValue;

            var matches = _dateRegex.Match(tag);
            if (matches.Success)
            {
                // Unmatched groups stay 0, which the steps below treat as "not given".
                var dateParts = new int[6];
                for (int i = 1; i < matches.Groups.Count; i++)
                {
                    var group = matches.Groups[i].Value;
                    if (!string.IsNullOrEmpty(group))
                        dateParts[i - 1] = int.Parse(group);
                }

                //ohne Monate im state -> alle Monate + Tage der Jahre berücksichtigen
                if (dateParts[1] == 0)
                {
                    dateParts[1] = 1;
                    if (dateParts[4] == 0) dateParts[4] = 12;
                }
                //ohne Monate im end -> start-month und start-year berücksichtigen
                else if (dateParts[3] == 0 && dateParts[4] == 0)
                {
                    dateParts[3] = dateParts[0];
                    dateParts[4] = dateParts[1];
                }

                // A start month above 12 is clamped. A start day beyond the month's length is cut
                // to its last day, so 2021-2-30 starts on 2021-02-28.
                if (dateParts[1] > 12) dateParts[1] = 12;

                if (dateParts[2] == 0)
                {
                    dateParts[2] = 1;
                }
                else
                {
                    var iDays = getDaysOfMonth(dateParts[0], dateParts[1]);
                    if (dateParts[2] > iDays) dateParts[2] = iDays;
                }

                if (dateParts[3] == 0)
                {
                    dateParts[3] = dateParts[0];
                }

                // A missing or out-of-range end month becomes December. A missing end day becomes
                // the last day of the end month, computed the same way as getDaysOfMonth.
                if (dateParts[4] == 0 || dateParts[4] > 12) dateParts[4] = 12;

                if (dateParts[5] == 0)
                {
                    var dt = new DateTime(dateParts[3], (dateParts[4] == 12) ? 1 : dateParts[4] + 1, 1);
                    dateParts[5] = dt.AddDays(-1).Day;
                }
                else
                {
                    var iDays = getDaysOfMonth(dateParts[3], dateParts[4]);
                    if (dateParts[5] > iDays) dateParts[5] = iDays;
                }

                // Invariant formatting keeps the parse independent of the server's date settings.
                // The end time 23:59:59 includes the whole last day.
                dtFrom = DateTime.Parse(string.Format("{0}-{1}-{2}", dateParts[0], dateParts[1], dateParts[2]), DateTimeFormatInfo.InvariantInfo);
                dtTo = DateTime.Parse(string.Format("{0}-{1}-{2} 23:59:59", dateParts[3], dateParts[4], dateParts[5]), DateTimeFormatInfo.InvariantInfo);
            }
        }

        /// <summary>
        /// Returns a month's length as the day before the first of the next month. For December it
        /// steps back from January 1 of the same year, landing on December 31 of the previous year,
        /// which still yields 31.
        /// </summary>
        private static int getDaysOfMonth(int year, int month)
        {
            var dt = new DateTime(year, (month == 12) ? 1 : month + 1, 1);
            return dt.AddDays(-1).Day;
        }

        // alle Beiträge innerhalb einer Gruppe (nur wenn die Gruppe im Request mitgegeben wurde)
        protected void setGroupCondition(System.Collections.Specialized.NameValueCollection @params, ref Condition condition)
        {
            // Takes the group from the PostGroup request parameter.
            string groupId = @params["PostGroup"];
            setGroupCondition(groupId, ref condition);
        }

        /// <summary>
        /// Restricts posts to a group given as an IC/U string. An empty ID falls back to the
        /// default group; no default group, or the root group, means no restriction.
        /// </summary>
        protected virtual void setGroupCondition(string groupId, ref Condition condition)
        {
            if (string.IsNullOrEmpty(groupId))
            {
                // Default-Group nur wenn nichts anderes übergeben wurde.
                groupId = PublishController.PostGroups.GetDefaultGroup();

                // keine Default-Group, keine Filterung
                if (groupId == null)
                    return;
            }

            // mit Root-Group (0_0) wird nicht gefiltert
            if (PublishController.PostGroups.IsRoot(groupId))
                return;

            long ic; int u;
            PortalUtils.SplitICU(groupId, out ic, out u);

            // Subgroups are included when the GoodsList configuration value ShowItemsFromSubGroups
            // is true (default "true") or when fullTextIDList is non-null.
            bool showItemssubgroups = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("GoodsList", "ShowItemsFromSubGroups", "true")) ||
                fullTextIDList != null;
            Condition groupCondition = PublishController.PostGroups.BuildGroupCondition(ic, u, showItemssubgroups);

            // A null incoming condition is replaced outright, since there is nothing to AND it
            // with.
            if (condition == null)
                condition = groupCondition;
            else
                condition = condition.And(groupCondition);
        }

    }
}
