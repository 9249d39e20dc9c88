/*
 * Keeps the post group tree in memory and builds group paths and detail and group URLs from it.
 * checkCache loads the groups from the database. It keeps only groups that contain posts, plus
 * their ancestors, and stores them in an array and in a dictionary keyed "IC,U". Every lookup and
 * tree query calls checkCache first, so the first read triggers the load. Refresh drops the cache;
 * portal events for finished post or group syncs, and login or logout on the ticket captured at
 * load time, call it. The link builders read the bit flags UseFullPathURL and UseShortNameURL to
 * decide how much of the group chain goes into a short or .aspx URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using TELVINIA.Web;

namespace FENDANIA.Publish
{
    /// <summary>
    /// Holds one cached snapshot of the group tree per instance and rebuilds it lazily after
    /// Refresh; dispose it so its event handlers are removed.
    /// </summary>
    public class QIPublishPostGroupsController : IQIPublishPostGroupsController, IDisposable
    {
        /// <summary>
        /// Volatile so that threads outside the lock in checkCache see the finished array; it is
        /// assigned only after the dictionary is filled, and null means the next read reloads.
        /// </summary>
        private volatile IQIPublishPostGroup[] _cache;
        /// <summary>
        /// Memoized result of GetRoot, cleared by Refresh together with the cache.
        /// </summary>
        private IQIPublishPostGroup _root;

        private bool _isDisposed;

        /// <summary>
        /// Ticket taken from PortalController when the cache was last built; the login and logout
        /// handlers compare against it with ==.
        /// </summary>
        private IInstanceTicket _ticket = null;

        /// <summary>
        /// Lookup of cached groups by the key "IC,U" (for example "12,3"), used by GetGroup and
        /// GetParentGroup instead of scanning the array.
        /// </summary>
        private Dictionary<string, IQIPublishPostGroup> _groupsDict = new Dictionary<string, IQIPublishPostGroup>();

        public QIPublishPostGroupsController()
        {
            // Handlers are registered only when the portal event hub exists; if it is null the
            // cache is never refreshed by events, only by explicit Refresh calls.
            if (PortalController.Events != null)
            {
                PortalController.Events.AddGlobalHandler<ISyncStatusChangedEvent>(syncFinished);
                PortalController.Events.AddHandler<IUserAuthenticatedEvent>(userAuthenticated);
                PortalController.Events.AddHandler<IAfterUserLogoutEvent>(userLogout);
            }

        }

        private void syncFinished(ISyncStatusChangedEvent evnt)
        {
            // Refreshes only when a sync has finished, its name is Posts or PostGroups, and its
            // method type is one of the three listed string codes; any other sync leaves the cache
            // alone.
            if (evnt.ProcessStatus == FENDANIA.Portal.ProcessStatus.Finished && ("Posts".Equals(evnt.SyncName) || "PostGroups".Equals(evnt.SyncName)) &&
                ("2".Equals(evnt.SyncMethodType) || "4".Equals(evnt.SyncMethodType) || "5".Equals(evnt.SyncMethodType)))
            {
                Refresh();
            }
        }


        private void userLogout(IAfterUserLogoutEvent evnt)
        {
            // Reacts only when the event carries the same ticket object that was current when the
            // cache was built, so that a login or logout on that ticket rebuilds the filtered
            // groups.
            if (evnt.Ticket == _ticket)
            {
                Refresh();
            }
        }

        private void userAuthenticated(IUserAuthenticatedEvent evnt)
        {
            if (evnt.Ticket == _ticket)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Double-checked locking: the first null test avoids the lock on the common path, and the
        /// second stops two threads that both saw null from loading twice.
        /// </summary>
        private IQIPublishPostGroup[] checkCache()
        {
            if (_cache == null)
            {
                lock (this)
                {
                    if (_cache == null)
                    {
                        // The configured sort may be one column or a comma-separated list, for
                        // example "Order, Code"; each part is converted with
                        // SqlHelper.MakeOrderByColumnName and the parts are joined back with
                        // commas.
                        var sortBy = PortalController.Configuration.GetConfigurationValue("PostCategoryTree", "SortBy", "Order");
                        if (sortBy.IndexOf(",") > -1)
                        {
                            var cols = sortBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            var sorts = new string[cols.Length];
                            for (int i = 0; i < cols.Length; i++)
                            {
                                sorts[i] = SqlHelper.MakeOrderByColumnName(cols[i].Trim());
                            }
                            sortBy = string.Join(",", sorts);
                        }
                        else
                        {
                            sortBy = SqlHelper.MakeOrderByColumnName(sortBy);
                        }

                        // GroupName is appended as a final tiebreaker unless the sort already
                        // names it; the check is ordinal and case-sensitive.
                        if (sortBy.IndexOf("GroupName", StringComparison.Ordinal) == -1)
                            sortBy += ", [GroupName]";

                        // Groups are ordered by parent first and then by the sort columns. All
                        // rows are fetched (limit int.MaxValue), and a null result is treated as
                        // an empty array.
                        var groups = EntityHelper.GetEntities<IQIPublishPostGroup>(null, string.Format("#[ParentIC], [ParentU], {0}#", sortBy), int.MaxValue);
                        if (groups == null)
                        {
                            groups = new IQIPublishPostGroup[0];
                        }

                        // Filtering by posts needs the SQL post factory; if the cast fails or no
                        // groups were loaded, the cache keeps every group.
                        var entityFactory = (EntityHelper.GetEntityFactory<IQIPublishPost>() as IQIPublishPostSQLFactory);
                        if (groups.Length > 0 && entityFactory != null)
                        {
                            // Applies the factory's usual post conditions with the flag true, so
                            // the distinct group keys come only from posts those conditions
                            // select.
                            Condition where = entityFactory.SetAllConditions(null, true);

                            //make an incomplete post select query to get list of GroupIC and GroupU
                            var query = new EntitySelectQueryArgs();
                            query.AddColumn("GroupIC");
                            query.AddColumn("GroupU");
                            query.Where = where;
                            query.AddGroupBy("GroupIC");
                            query.AddGroupBy("GroupU");

                            //retrieving for each post its GroupIC and GroupU
                            var posts = entityFactory.GetEntities<IQIPublishPost>(query);

                            if (posts != null)
                            {
                                // Inner join keeps the groups that directly hold at least one
                                // post, in the loaded group order, so empty groups drop out here.
                                var groupsNoSubgroups = groups.Join(posts, x => new { IC = x.IC, U = x.U }, y => new { IC = y.GroupIC, U = y.GroupU }, (x, y) => x);

                                var notEmptyGroups = new List<IQIPublishPostGroup>();

                                IQIPublishPostGroup prnt = null;

                                // Each group with posts is added, then its parents are added as
                                // well, so the tree stays connected. Example: Root > Books >
                                // Fiction with posts only in Fiction gives [Fiction, Books, Root],
                                // with children before parents and not in sort order.
                                foreach (var group in groupsNoSubgroups)
                                {
                                    if (!notEmptyGroups.Contains(group)) notEmptyGroups.Add(group);
                                    prnt = group;
                                    while (true)
                                    {
                                        // SingleOrDefault throws if more than one loaded group
                                        // matches the parent key; a null result means the parent
                                        // was not loaded and the climb stops.
                                        prnt = groups.SingleOrDefault(item => item.Equals(prnt.ParentIC, prnt.ParentU));

                                        if (prnt == null)
                                        {
                                            break;
                                        }

                                        if (!notEmptyGroups.Contains(prnt)) notEmptyGroups.Add(prnt);

                                        // The climb also stops after adding a group whose ParentIC
                                        // is 0.
                                        if (prnt.ParentIC == 0)
                                        {
                                            //Reached the root
                                            break;
                                        }
                                    }
                                }

                                // Replaces the loaded array only when the post query returned a
                                // result; a null posts result keeps every group.
                                groups = notEmptyGroups.ToArray();
                            }
                        }

                        if (_groupsDict == null)
                        {
                            PortalController.Logging.LogItem(LogItemTypes.Debug, "QIQIPublishPostGroupController", null, "Groups dictionary is null.");
                            _groupsDict = new Dictionary<string, IQIPublishPostGroup>();
                        }
                        // The dictionary is rebuilt from scratch; Dictionary.Add throws if two
                        // groups share the same IC and U.
                        _groupsDict.Clear();

                        if (groups.Length > 0)
                        {
                            for (int i = 0; i < groups.Length; i++)
                            {
                                var group = groups[i];
                                _groupsDict.Add(string.Format("{0},{1}", group.IC, group.U), group);
                            }
                        }
                        // The ticket and then the cache are set last, so the handlers compare
                        // against the ticket that matches this snapshot.
                        _ticket = PortalController.GetTicket();
                        _cache = groups;
                    }
                }
            }

            return _cache;
        }

        /// <summary>
        /// Returns a leading-slash path such as "/books/fiction", built from root to group with
        /// each name passed through CreateWebName. It returns null for a null or unknown group, and
        /// an empty string when the path holds only the root and includeRoot is false.
        /// </summary>
        public string GetGroupPath(IQIPublishPostGroup group, bool includeRoot, bool useShortNameURL)
        {
            string path = "";
            var fullGroupTree = PublishController.PostGroups.Controller.GetFullGroupsPath(group);
            if (fullGroupTree == null) return null;

            // The first array element is the root, so starting at index 1 leaves it out.
            int start = includeRoot ? 0 : 1;
            for (int i = start; i < fullGroupTree.Length; i++)
            {
                var item = fullGroupTree[i];
                string name = item.GroupName;
                if (useShortNameURL && !string.IsNullOrEmpty(item.GroupShortName)) name = item.GroupShortName;

                path = string.Format("{0}/{1}", path, TELVINIA.Web.Utils.CreateWebName(name, "Default"));
            }

            return path;
        }

        /// <summary>
        /// Walks upward from the post's group, adding each name in front, so the result has a
        /// trailing slash and no leading one, for example "books/fiction/". It is an empty string
        /// when the post has no cached group.
        /// </summary>
        public string GetMainGroupPath(IQIPublishPost post, bool includeRoot, bool useShortNameURL)
        {
            string path = "";

            var group = PublishController.PostGroups.Controller.GetGroupForPost(post);
            while (group != null)
            {
                var prnt = PublishController.PostGroups.Controller.GetParentGroup(group);
                // Without includeRoot the walk stops at the first group that has no parent, so
                // that group is left out.
                if (!includeRoot && prnt == null)
                {
                    break;
                }

                string name = group.GroupName;
                if (useShortNameURL && !string.IsNullOrEmpty(group.GroupShortName)) name = group.GroupShortName;

                path = string.Format("{0}/{1}", TELVINIA.Web.Utils.CreateWebName(name, "Default"), path);
                group = prnt;
            }
            return path;
        }

        /// <summary>
        /// Uses bit 1 of the UseFullPathURL and UseShortNameURL settings, whose default "3" sets
        /// it. int.Parse throws if a setting is not numeric.
        /// </summary>
        public string CreateDetailLink(IQIPublishPost post)
        {
            int useFullPath = int.Parse(PortalController.Configuration.GetConfigurationValue("Publish", "UseFullPathURL", "3"));
            int useShortName = int.Parse(PortalController.Configuration.GetConfigurationValue("Publish", "UseShortNameURL", "3"));

            bool dislayRoot = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "PostCategoryTree.DisplayRoot", "false"));

            string postGroupsPath = null;
            string selectedGroup = PublishController.PostGroups.GetSelectedGroup();

            // With the full-path bit set, the path follows the group the visitor has selected.
            // When that group is the root, the post's own group chain is used instead.
            if ((useFullPath & 1) == 1)
            {
                //if current address is root or selected group is not good (so we display post) then generate path url
                if (PublishController.PostGroups.IsRoot(selectedGroup))
                    postGroupsPath = PublishController.PostGroups.Controller.GetMainGroupPath(post, dislayRoot, (useShortName & 1) == 1);
                else
                    postGroupsPath = PublishController.PostGroups.Controller.GetGroupPath(PublishController.PostGroups.GetGroup(selectedGroup), dislayRoot, (useShortName & 1) == 1);
            }

            string name = null;

            // A configured GoodsLinkAttribute names the post property used for the URL name;
            // otherwise the name is Name, or ShortName when the short-name bit is set and
            // ShortName is non-empty.
            string nameAttribute = PortalController.Configuration.GetConfigurationValue("GoodsLinkAttribute");
            if (!string.IsNullOrEmpty(nameAttribute)) {
                var o = EntityHelper.GetEntityProperty(post, nameAttribute);
                if (o != null) name = o.ToString();
            }
            else {
                name = post.Name;
                if ((useShortName & 1) == 1 && !string.IsNullOrEmpty(post.ShortName))
                    name = post.ShortName;
            }

            // Any empty result falls back to post.Name, including a null property value.
            if (string.IsNullOrEmpty(name)) name = post.Name;

            return CreateDetailLink(postGroupsPath, name, post.IC.ToString(), post.U.ToString());
        }

        /// <summary>
        /// Normalizes the group path to "a/b/" form, shortens it so the link fits the length limit,
        /// and then formats either a short URL ending in -pd and the IC, or an .aspx URL that also
        /// carries U.
        /// </summary>
        public string CreateDetailLink(string groupsPath, string name, string postIC, string postU)
        {
            string postname = TELVINIA.Web.Utils.CreateWebName(name, "Default");

            if (!string.IsNullOrEmpty(groupsPath))
            {
                if (groupsPath.StartsWith("/")) groupsPath = groupsPath.Substring(1);
                if (!groupsPath.EndsWith("/"))
                {
                    groupsPath += "/";
                }

                //remove unnecessary groups until till 260 limit
                while (groupsPath.Length > 2 && groupsPath.Length + postname.Length + 25 > 260)
                {
                    // Searching from Length - 2 skips the trailing slash and finds the slash
                    // before the last segment; when there is none, the single remaining segment is
                    // kept.
                    var index = groupsPath.LastIndexOf('/', groupsPath.Length - 2);
                    if (index == -1)
                    {
                        break;
                    }
                    groupsPath = groupsPath.Substring(0, index + 1);
                }
            }
            
            // A null or empty groupsPath formats as nothing, so the post name follows the
            // application path directly.
            string url = PortalController.Settings.UseShortUrls ? string.Format(PortalController.Settings.ApplicationPath + "{0}{1}-pd{2}", groupsPath, postname, postIC) : string.Format(PortalController.Settings.ApplicationPath + "{0}{1}-_pd{2}_{3}.aspx", groupsPath, postname, postIC, postU);

            return PortalUtils.PrepareUrl(url);
        }

        public string CreateGroupLink(IQIPublishPostGroup group)
        {
            return CreateGroupLink(group, false);
        }

        /// <summary>
        /// Builds a group URL from the group up toward the root using bit 2 of UseShortNameURL and
        /// UseFullPathURL. A non-empty GroupShortPath on any group in the chain replaces everything
        /// above it and ends the walk. Returns null for a null group.
        /// </summary>
        public string CreateGroupLink(IQIPublishPostGroup group, bool displayRoot)
        {
            if (group == null) return null;

            int useShortName = int.Parse(PortalController.Configuration.GetConfigurationValue("Publish", "UseShortNameURL", "3"));
            int fullPath = int.Parse(PortalController.Configuration.GetConfigurationValue("Publish", "UseFullPathURL", "3"));

            string path = string.Empty;
            int cnt = 0;
            var g = group;
            while (g != null)
            {
                var prnt = GetParentGroup(g);
                if (!displayRoot)
                {
                    //if it is top level group
                    if (prnt == null && cnt > 0)
                    {
                        break;
                    }
                }

                string name = g.GroupName;

                if ((useShortName & 2) == 2 && g["GroupShortName"] is string n)
                {
                    if (!string.IsNullOrEmpty(n)) name = n;
                }

                // The short path is read through the indexer and used only when it is a non-empty
                // string. When it is set on the linked group itself, it replaces that group's
                // name.
                if (g["GroupShortPath"] is string p)
                {
                    if (!string.IsNullOrEmpty(p))
                    {
                        if (string.IsNullOrEmpty(path))
                        {
                            path = TELVINIA.Web.Utils.CreateWebName(p, "Default");
                        }
                        else {
                            path = string.Format("{0}/{1}", TELVINIA.Web.Utils.CreateWebName(p, "Default"), path);
                        }

                        break;
                    }
                }

                //if there is not set short path, then construct the path
                if (cnt == 0)
                {
                    path = TELVINIA.Web.Utils.CreateWebName(name, "Default");
                    if (!((fullPath & 2) == 2)) break;  //if path is not required to generate full path... then only display selecte group path
                }
                else
                {
                    path = string.Format("{0}/{1}", TELVINIA.Web.Utils.CreateWebName(name, "Default"), path);
                }
                
                cnt++;
                g = prnt;
            }

            // IC and U are read through the group's indexer; the short form carries only IC after
            // -pg, while the .aspx form adds U.
            string url = PortalController.Settings.UseShortUrls ? string.Format(PortalController.Settings.ApplicationPath + "{0}-pg{1}", path, group["IC"]) : string.Format(PortalController.Settings.ApplicationPath + "{0}-_pg{1}_{2}.aspx", path, group["IC"], group["U"]);

            return PortalUtils.PrepareUrl(url);
        }

        /// <summary>
        /// Without subgroups this scans the whole cache for items whose parent key matches the
        /// given group. A null group gives null, and a group with no children gives an empty array.
        /// </summary>
        public IQIPublishPostGroup[] GetChildGroups(IQIPublishPostGroup goodsGroup, bool includeSubGroups, int level)
        {
            if (includeSubGroups) return getAllSubChildGroups(new[] { goodsGroup }, level);

            var groupsCache = checkCache();
            if (groupsCache == null || goodsGroup == null) return null;
            return groupsCache.Where(cacheItem => goodsGroup.Equals(cacheItem.ParentIC, cacheItem.ParentU)).ToArray();
        }

        /// <summary>
        /// Gets all child groups of given goods groups
        /// </summary>
        /// <param name="goodsGroups">Goods group</param>
        /// <param name="includeSubGroups"></param>
        /// <param name="level">sub groups level depth</param>
        /// <returns></returns>
        public IQIPublishPostGroup[] GetChildGroups(IQIPublishPostGroup[] goodsGroups, bool includeSubGroups, int level)
        {
            // Without includeSubGroups the depth is forced to 1, giving the direct children of
            // every given group; a null array means the top-level groups.
            if (includeSubGroups) return getAllSubChildGroups(goodsGroups, level);

            return getAllSubChildGroups(goodsGroups, 1);
        }

        public IQIPublishPostGroup GetParentGroup(IQIPublishPostGroup goodsGroup)
        {
            if (goodsGroup == null) return null;

            long ic = goodsGroup.ParentIC;
            int u = goodsGroup.ParentU;
            // A parent key of 0 and 0 marks a top-level group. A parent that was filtered out of
            // the cache also yields null.
            if (ic == 0 && u == 0) return null;

            // Called to make sure the dictionary has been built before it is read.
            var groupCache = checkCache();
            if (groupCache == null) return null;

            if (_groupsDict.TryGetValue(string.Format("{0},{1}", ic, u), out IQIPublishPostGroup val)) return val;

            return null;
        }

        public IQIPublishPostGroup GetGroupForPost(IQIPublishPost post)
        {
            if (post == null) return null;
            var cache = checkCache();
            // Linear scan; yields null when the post's group is not in the cache, for example
            // after the cache dropped groups without posts.
            return cache != null ? cache.FirstOrDefault(x => x.Equals(post.GroupIC, post.GroupU)) : null;
        }

        public IQIPublishPostGroup[] GetFullGroupsPath(long ic, int u) 
        {
            return GetFullGroupsPath(GetGroup(ic, u));
        }

        /// <summary>
        /// Collects the group and each parent in turn, then reverses the list, so index 0 is the
        /// topmost group and the last element is the given group.
        /// </summary>
        public IQIPublishPostGroup[] GetFullGroupsPath(IQIPublishPostGroup group)
        {
            if (group == null) return null;

            var list = new List<IQIPublishPostGroup>();
            while (group != null)
            {
                list.Add(group);
                group = GetParentGroup(group);
            }
            list.Reverse();
            return list.ToArray();
        }

        public IQIPublishPostGroup[] GetFullGroupsPath(IQIPublishPost post) 
        {
            return GetFullGroupsPath(GetGroupForPost(post));
        }

        private void pushToStack<T>(Stack<T> stack, IEnumerable<T> collection)
        {
            foreach (var x in collection)
            {
                stack.Push(x);
            }
        }

        /// <summary>
        /// With a null array the top-level groups themselves start the result, so they appear
        /// before their descendants; given groups are not included. A negative level means
        /// unlimited depth via a per-group stack walk; otherwise getChildGroups collects level
        /// layers.
        /// </summary>
        private IQIPublishPostGroup[] getAllSubChildGroups(IQIPublishPostGroup[] goodsGroups, int level)
        {
            var topItems = new List<IQIPublishPostGroup>(100);

            if (goodsGroups == null)
            {
                goodsGroups = GetTopLevelGroups();
                if (goodsGroups != null) topItems.AddRange(goodsGroups);
            }

            if (level < 0 && goodsGroups != null)
            {
                //level is negative
                for (int i = 0; i < goodsGroups.Length; i++)
                {
                    var item = goodsGroups[i];
                    var items = getAllSubChildGroups(item);
                    if (items != null) topItems.AddRange(items);
                }

                return topItems.ToArray();
            }

            if (topItems.Count == 0)
                topItems.AddRange(getChildGroups(goodsGroups, 0, level));
            else
                topItems.AddRange(getChildGroups(topItems, 0, level));

            return topItems.ToArray();
        }

        /// <summary>
        /// Breadth-first by layer: first the children of all parentGroups, then the layer below,
        /// until currLevel reaches maxLevel. For example, maxLevel 2 returns the children followed
        /// by the grandchildren.
        /// </summary>
        private List<IQIPublishPostGroup> getChildGroups(IList<IQIPublishPostGroup> parentGroups, int currLevel, int maxLevel)
        {
            var list = new List<IQIPublishPostGroup>(100);

            if (parentGroups == null) return list;

            for (int i = 0; i < parentGroups.Count; i++)
            {
                var group = parentGroups[i];
                var items = GetChildGroups(group, false, 0);
                if (items != null) list.AddRange(items);
            }

            currLevel++;
            if (currLevel == maxLevel) return list;

            var itemsNext = getChildGroups(list, currLevel, maxLevel);
            list.AddRange(itemsNext);

            return list;
        }

        /// <summary>
        /// Depth-first walk with an explicit stack; the start group is not in the result, and each
        /// popped parent's children are appended together before any of their own children.
        /// </summary>
        private IQIPublishPostGroup[] getAllSubChildGroups(IQIPublishPostGroup goodsGroup)
        {
            var groupsCache = checkCache();
            if (groupsCache == null || goodsGroup == null) return null;

            var list = new List<IQIPublishPostGroup>();

            var stack = new Stack<IQIPublishPostGroup>();
            stack.Push(goodsGroup);
            while (stack.Count > 0)
            {
                var parent = stack.Pop();

                var terms = GetChildGroups(parent, false, 0);
                if (terms == null)
                    continue;

                list.AddRange(terms);
                pushToStack(stack, terms);
            }

            return list.ToArray();
        }

        public IQIPublishPostGroup GetGroup(long ic, int u)
        {
            var cache = checkCache();
            if (cache == null) return null;

            // The key 0,0 is treated as the root rather than looked up, so GetGroup(0, 0) returns
            // GetRoot().
            if (ic == 0 && u == 0)
                return GetRoot();

            if (_groupsDict.TryGetValue(string.Format("{0},{1}", ic, u), out IQIPublishPostGroup val)) return val;

            return null;
        }

        public IQIPublishPostGroup[] GetTopLevelGroups()
        {
            var cache = checkCache();
            if (cache == null) return null;

            // A top-level group is one whose ParentIC and ParentU properties are both empty; the
            // method returns null rather than an empty array when none exist.
            var arr = cache.Where(item => item.IsPropertyEmpty("ParentIC") && item.IsPropertyEmpty("ParentU")).ToList();
            if (arr.Count == 0) return null;
            return arr.ToArray();
        }

        public IQIPublishPostGroup GetRoot()
        {
            var cache = checkCache();

            if (cache == null) return null;

            // Takes the first parentless group in cache order; after the post filter, cache order
            // puts children before parents, so this is not necessarily the first in sort order.
            return _root ?? (_root = cache.FirstOrDefault(cacheItem => cacheItem.IsPropertyEmpty("ParentIC") && cacheItem.IsPropertyEmpty("ParentU")));
        }

        /// <summary>
        /// Returns false for keys that resolve to no group; 0,0 resolves to the root and so returns
        /// true whenever a root exists.
        /// </summary>
        public bool IsRoot(long ic, int u)
        {
            var g = GetGroup(ic, u);
            if (g == null) return false;
            return IsRoot(g);
        }

        public bool IsRoot(IQIPublishPostGroup group)
        {
            var root = GetRoot();
            // When there is no root, a null group or one with IC 0 and U 0 counts as the root.
            if (root == null) return (group == null || (group.IC == 0 && group.U == 0));

            if (group == null) return false;

            return root.Equals(group);
        }

        /// <summary>
        /// Returns a new array on each call so callers cannot reorder the cached array, though the
        /// group objects are shared.
        /// </summary>
        public IQIPublishPostGroup[] AllGroups
        {
            get
            {
                var cache = checkCache();
                return cache?.ToArray();
            }
        }

        /// <summary>
        /// Resets state so the next read rebuilds everything; the ticket is replaced during that
        /// rebuild.
        /// </summary>
        public void Refresh()
        {
            _cache = null;
            _root = null;
            _groupsDict.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _isDisposed so the three handler removals run once, whether from Dispose or
        /// from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed) return;
            _isDisposed = true;
            PortalController.Events.RemoveHandler<ISyncStatusChangedEvent>(syncFinished);
            PortalController.Events.RemoveHandler<IUserAuthenticatedEvent>(userAuthenticated);
            PortalController.Events.RemoveHandler<IAfterUserLogoutEvent>(userLogout);
        }

        ~QIPublishPostGroupsController()
        {
            Dispose(false);
        }

    }
}
