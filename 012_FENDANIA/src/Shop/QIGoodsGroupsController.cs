/*
 * Serves the goods-group category tree from an in-memory cache filled by one query. checkCache
 * loads all groups lazily on first use, ordered by parent and then by the configured sort, and
 * indexes them by an "IC,U" key in _groupsDict; nearly every public method calls it first and
 * returns null when it yields nothing. Parent and single-group lookups go through the dictionary,
 * while child, primary-group and goods lookups scan the cached array. Path methods walk parent
 * links upward and reverse them into root-first order, and Refresh drops the cache and root so the
 * next call reloads.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public class QIGoodsGroupsController : IQIGoodsGroupsController, IGoodsGroupsController
    {
        #region private members

        /// <summary>
        /// Array of every loaded group; volatile so the double-checked test in checkCache sees a
        /// fully assigned reference. Null means not yet loaded or refreshed.
        /// </summary>
        private volatile IGoodsGroup[] _cache;
        /// <summary>
        /// Found lazily by GetRoot from the cache and cleared by Refresh.
        /// </summary>
        private IQIGoodsGroup _root;
        /// <summary>
        /// Maps text keys such as "42,1" (IC, comma, U) to groups; rebuilt from the cache each time
        /// checkCache reloads.
        /// </summary>
        private Dictionary<string, IQIGoodsGroup> _groupsDict = new Dictionary<string, IQIGoodsGroup>();

        /// <summary>
        /// Loads at most once per Refresh: the outer null test skips the lock on the common path,
        /// and the inner one stops a thread that waited on the lock from loading again. The load
        /// always orders by [ParentIC], [ParentU] first, so siblings come out together and follow
        /// the configured columns within each parent.
        /// </summary>
        private IGoodsGroup[] checkCache()
        {
            if (_cache == null)
            {
                lock (this)
                {
                    if (_cache == null)
                    {
					    // get sort method for category tree from admin; possible combination of base columns (ic, u, code, ...) or "@Order"
					    string config = PortalController.Configuration.GetConfigurationValue("CategoryTree", "SortBy", "Order");

					    // parse sort method and prepare order by clause
					    if (config.IndexOf(",") > -1)
					    {
						    // A comma list such as "Code, Order" is split, each entry trimmed and
						    // converted by MakeOrderByColumnName, then rejoined; a single value
						    // goes through MakeColumnName instead.
						    string[] sortByArr = config.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						    string[] orderByClause = new string[sortByArr.Length];
						    for (int i = 0; i < sortByArr.Length; i++)
						    {
							    orderByClause[i] = TELVINIA.Utils.Data.SqlHelper.MakeOrderByColumnName(sortByArr[i].Trim());
						    }
						    config = string.Join(",", orderByClause);
					    }
					    else
					    {
						    config = TELVINIA.Utils.Data.SqlHelper.MakeColumnName(config);
					    }
						
					    // get order by argument
					    _cache = EntityHelper.GetEntities<IGoodsGroup>((TELVINIA.Utils.Data.Condition)null, string.Format("#[ParentIC], [ParentU], {0}#", config), int.MaxValue);

                        if(_groupsDict == null)
                        {
                            PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Error, "QIGoodsGroupController", null, "Groups dictionary is null.", null);
                            _groupsDict = new Dictionary<string, IQIGoodsGroup>();
                        }

                        // The dictionary is cleared and refilled to match the new cache;
                        // Dictionary.Add throws if two cached groups share the same IC and U.
                        _groupsDict.Clear();
                        if (_cache != null)
                        {
                            for (int i = 0; i < _cache.Length; ++i)
                            {
                                IQIGoodsGroup group = _cache[i] as IQIGoodsGroup;
                                _groupsDict.Add($"{group.IC},{group.U}", group);
                            }
                        }
                    }
                }
            }

            return _cache;
        }

        #endregion

        #region IQIGoodsGroupsController Members

        /// <summary>
        /// Gets all groups from cache.
        /// </summary>
        /// <value>All groups.</value>
        IGoodsGroup[] IGoodsGroupsController.AllGroups => this.AllGroups;

        /// <summary>
        /// Gets all child groups.
        /// </summary>
        /// <param name="goodsGroup">The goods group.</param>
        /// <param name="includeSubGroups">True to include sub groups on depths greater than 1. False to get only first depth groups.</param>
        /// <param name="level">Depth to which sub groups are gotten. If default, 0 is sent to function - levels are unlimited.</param>
        /// <returns></returns>
        IGoodsGroup[] IGoodsGroupsController.GetChildGroups(IGoodsGroup goodsGroup, bool includeSubGroups, int level)
        {
            // The as cast turns a group that is not an IQIGoodsGroup into null, which the typed
            // overload answers with null, or with an empty array when sub groups are requested.
            return this.GetChildGroups(goodsGroup as IQIGoodsGroup, includeSubGroups, level);
        }

        IGoodsGroup[] IGoodsGroupsController.GetChildGroups(IGoodsGroup[] goodsGroups, bool includeSubGroups, int level)
        {
            // Cast<IQIGoodsGroup> throws InvalidCastException for any element that is not an
            // IQIGoodsGroup; a null array is passed on, and the typed overload then starts from
            // the top-level groups.
            return this.GetChildGroups(goodsGroups == null ? null : goodsGroups.Cast<IQIGoodsGroup>().ToArray(), includeSubGroups, level);
        }

        IGoodsGroup IGoodsGroupsController.GetParentGroup(IGoodsGroup goodsGroup)
        {
            return GetParentGroup(goodsGroup as IQIGoodsGroup);
        }


        /// <summary>
        /// With includeSubGroups the work goes to getAllSubChildGroups at the given level;
        /// otherwise only direct children are returned, found by scanning the whole cache for
        /// groups whose ParentIC and ParentU match through goodsGroup.Equals(ic, u). A loaded cache
        /// yields an empty array, not null, for a group without children.
        /// </summary>
        public IQIGoodsGroup[] GetChildGroups(IQIGoodsGroup goodsGroup, bool includeSubGroups, int level)
        {
            // if we need to include sub-goups as well
            if (includeSubGroups)
                return getAllSubChildGroups(new IQIGoodsGroup[] { goodsGroup }, level);

            // we need only second-level child groups
            else
            {
                IGoodsGroup[] groups = checkCache();
                if (groups == null || goodsGroup == null)
                    return null;
                return groups.Cast<IQIGoodsGroup>().Where((cacheItem) => goodsGroup.Equals(cacheItem.ParentIC, cacheItem.ParentU)).ToArray();
            }
        }

        /// <summary>
        /// A false includeSubGroups fixes the depth at 1 and ignores level; with true, a negative
        /// level walks every descendant, 0 descends until no children remain, and a positive n
        /// stops after n levels. A null array starts from the top-level groups and includes them in
        /// the result.
        /// </summary>
        public IQIGoodsGroup[] GetChildGroups(IQIGoodsGroup[] goodsGroups, bool includeSubGroups, int level)
        {
            // if we need to include sub-goups as well
            if (includeSubGroups)
                return getAllSubChildGroups(goodsGroups, level);

            // we need only child groups for level one
            return getAllSubChildGroups(goodsGroups, 1);
        }
		

        /// <summary>
        /// ParentIC and ParentU both 0 mark a top-level group and give null without touching the
        /// cache; any other pair is looked up in _groupsDict, so a parent absent from the cache
        /// also gives null.
        /// </summary>
        public IQIGoodsGroup GetParentGroup(IQIGoodsGroup goodsGroup)
        {
            if (goodsGroup == null)
                return null;

            long ic = goodsGroup.ParentIC;
            int u = goodsGroup.ParentU;

            if (ic == 0 && u == 0) // if top-level group
                return null;

            IGoodsGroup[] groups = checkCache();
            if (groups == null)
                return null;

            if (_groupsDict.TryGetValue($"{ic},{u}", out var group))
                return group;

            return null;
        }

        /// <summary>
        /// Scans every cached group whose GoodsGroupIC and GoodsGroupU equal the goods' primary
        /// pair; the first one flagged Primary wins, otherwise the first match in cache order is
        /// returned. A PrimaryGoodsGroupIC of 0 returns null at once.
        /// </summary>
        public IQIGoodsGroup GetPrimaryGroup(IQIGoods goods)
        {
            if (goods == null || goods.PrimaryGoodsGroupIC == 0)
                return null;          

            IGoodsGroup[] groups = checkCache();
            if (groups == null)
                return null;

            IQIGoodsGroup firstGroup = null;          

            for (int i = 0; i < groups.Length; ++i)
            {
                IQIGoodsGroup group = groups[i] as IQIGoodsGroup;
                if (group.GoodsGroupIC == goods.PrimaryGoodsGroupIC && group.GoodsGroupU == goods.PrimaryGoodsGroupU)
                {
                    if (group.Primary)
                        return group;
                    else if (firstGroup == null)
                        firstGroup = group;
                }
            }
            return firstGroup;
        }

        /// <summary>
        /// Returns the cached groups matched by each of the goods' relations, in relation order,
        /// with the group of a primary relation moved to index 0. Example: relations A (primary)
        /// and B matching groups G1 and G2 give [G1, G2]. If several groups match primary
        /// relations, only the last one found is kept and the others are left out.
        /// </summary>
        public IQIGoodsGroup[] GetGroupsForGoods(IQIGoods goods)
        {
            if (goods == null || goods.GoodsGroupRelations == null || goods.GoodsGroupRelations.Count == 0)
                return null;

            IGoodsGroup[] groups = checkCache();
            if (groups == null)
                return null;

            List<IQIGoodsGroup> result = new List<IQIGoodsGroup>(groups.Length);
            IQIGoodsGroup primaryGroup = null;

            for (int i = 0; i < goods.GoodsGroupRelations.Count; i++)
            {
                var groupRelation = goods.GoodsGroupRelations[i];
                for(int j = 0; j < groups.Length; ++j)
                {
                    IQIGoodsGroup group = groups[j] as IQIGoodsGroup;
                    if (group.GoodsGroupIC == groupRelation.GoodsGroupIC && group.GoodsGroupU == groupRelation.GoodsGroupU)
                    {
                        if (groupRelation.Primary)
                            primaryGroup = group;
                        else
                            result.Add(group);
                    }
                }
            }

            if (primaryGroup != null)
                result.Insert(0, primaryGroup);

            return result.ToArray();
        }

		/// <summary>Returns primary group plus all parent groups.</summary>
		public IQIGoodsGroup[] GetPrimaryFullGroupsPath(IQIGoods goods)
		{
			// GetPrimaryGroup may return null, which GetFullGroupsPath passes back as null.
			return GetFullGroupsPath(GetPrimaryGroup(goods));
		}
		
		/// <summary>Returns group and all parent groups above that group in which category it's included.</summary>
		public IQIGoodsGroup[] GetFullGroupsPath(long ic, int u)
		{
			// Because GetGroup maps (0, 0) to the root, that pair yields the root's path.
			return GetFullGroupsPath(GetGroup(ic, u));
		}
		
		/// <summary>Returns group and all parent groups above that group in which category it's included.</summary>
		public IQIGoodsGroup[] GetFullGroupsPath(IQIGoodsGroup group)
		{
			// Collects the group and each parent up to a top-level group, then reverses, so the
			// result runs root-first: a group C under B under top-level A gives [A, B, C].
			if (group == null)
				return null;
			
			List<IQIGoodsGroup> groups = new List<IQIGoodsGroup>();
            for (; group != null; group = GetParentGroup(group))
			{
				groups.Add(group);
			}
			groups.Reverse();
			return groups.ToArray();
		}

        /// <summary>
        /// Builds one root-first path per group from GetGroupsForGoods, in the same order, so the
        /// primary group's path comes first. The working list is reversed, copied and cleared for
        /// each group so it can be reused. Returns null when the goods match no cached group.
        /// </summary>
        public IList<IQIGoodsGroup[]> GetFullGroupsPath(IQIGoods goods)
        {
            IQIGoodsGroup[] groupsForGoods = GetGroupsForGoods(goods);
            if(groupsForGoods == null || groupsForGoods.Length == 0)
                return null;

            IList<IQIGoodsGroup[]> categoriesResult = new List<IQIGoodsGroup[]>(groupsForGoods.Length);

            List<IQIGoodsGroup> groups = new List<IQIGoodsGroup>(groupsForGoods.Length);
            for (int i = 0; i < groupsForGoods.Length; ++i)
            {
                for (var group = groupsForGoods[i]; group != null; group = GetParentGroup(group))
                {
                    groups.Add(group);
                }
                groups.Reverse();
                categoriesResult.Add(groups.ToArray());
                groups.Clear();
            }
            return categoriesResult;
        }

		/// <summary>
		/// Gets all groups for goods group. 
		/// </summary>
		/// <param name="goodsGroupIC">IC of goods group.</param>
		/// <param name="goodsGroupU">U of goods group.</param>
		/// <returns>Groups for goods group.</returns>
		public IQIGoodsGroup[] GetGroupsForGoodsGroup(long goodsGroupIC, int goodsGroupU)
		{
			// Every cached group pointing at the given goods group is returned, so the result may
			// hold several groups or be empty.
			IGoodsGroup[] groups = checkCache();
			if (groups == null)
				return null;

			return groups.Cast<IQIGoodsGroup>().Where((cacheItem) => cacheItem.GoodsGroupIC == goodsGroupIC && cacheItem.GoodsGroupU == goodsGroupU).ToArray();
		}

        /// <summary>
        /// Pushes in enumeration order, so the last item is popped first.
        /// </summary>
        private void pushToStack<T>(Stack<T> stack, IEnumerable<T> collection)
        {
            foreach (T t in collection)
            {
                stack.Push(t);
            }
        }

        /// <summary>
        /// A null input means the whole tree: the top-level groups are put into the result first
        /// and used as the start. A negative level walks every descendant of each start group with
        /// the stack method; otherwise getChildGroups descends level by level, and the start groups
        /// themselves appear in the result only when they were the top-level groups.
        /// </summary>
        private IQIGoodsGroup[] getAllSubChildGroups(IQIGoodsGroup[] goodsGroups, int level)
        {
            // initialize the results array
            List<IQIGoodsGroup> result = new List<IQIGoodsGroup>(100);

            // groups presumably null if end result expected (if waiting for whole categories tree from db)
            if (goodsGroups == null)
            {
                goodsGroups = GetTopLevelGroups(); // zero level groups are first groups
                if (goodsGroups != null) result.AddRange(goodsGroups);
            }

            if (level < 0 && goodsGroups != null)
            { // if we're gonna recurse through all child level
                for (int i = 0; i < goodsGroups.Length; ++i)
                {
                    IQIGoodsGroup group = goodsGroups[i];
                    IQIGoodsGroup[] subGroups = getAllSubChildGroups(group);
                    if (subGroups != null)
                        result.AddRange(subGroups);
                }
                return result.ToArray();
            }

            // add zero and first depth level
            if (result.Count == 0) result.AddRange(getChildGroups(goodsGroups, 0, level));
            else result.AddRange(getChildGroups(result, 0, level));

            return result.ToArray();
        }


        /// <summary>
        /// Gathers the direct children of all parents on one level, then recurses on those
        /// children, stopping when currLevel after incrementing equals maxLevel or a level has no
        /// children. Since currLevel becomes at least 1, maxLevel 0 never matches and the walk goes
        /// to the bottom. Example with maxLevel 2: children of P at level 1, then their children at
        /// level 2, returned as [children..., grandchildren...].
        /// </summary>
        private List<IQIGoodsGroup> getChildGroups(IList<IQIGoodsGroup> parentGroups, int currLevel, int maxLevel)
        {
            List<IQIGoodsGroup> groups = new List<IQIGoodsGroup>(100);
            if (parentGroups == null) return groups;

            for (int i = 0; i < parentGroups.Count; ++i)
            {
                IQIGoodsGroup parentGroup = parentGroups[i];
                IQIGoodsGroup[] childGroups = GetChildGroups(parentGroup, false, 0);

                if (childGroups != null)
                    groups.AddRange(childGroups);
            }

            currLevel++;

            // test if we've reached maximum level depth
            if (currLevel == maxLevel || groups.Count == 0)
                return groups;

            List<IQIGoodsGroup> childSubGroups = getChildGroups(groups, currLevel, maxLevel);
            groups.AddRange(childSubGroups);

            return groups;
        }

        /// <summary>
        /// Depth-first walk with an explicit stack, returning all descendants but not the group
        /// itself. Children of a popped group are added together, then the last child is expanded
        /// first: R with children [A, B], where A has A1 and B has B1, gives [A, B, B1, A1].
        /// </summary>
        private IQIGoodsGroup[] getAllSubChildGroups(IQIGoodsGroup goodsGroup)
        {
            if (checkCache() == null || goodsGroup == null)
                return null;

            List<IQIGoodsGroup> result = new List<IQIGoodsGroup>();
            Stack<IQIGoodsGroup> stack = new Stack<IQIGoodsGroup>();
            stack.Push(goodsGroup);

            while (stack.Count > 0)
            {
                IQIGoodsGroup group = stack.Pop();
                IQIGoodsGroup[] subGroups = GetChildGroups(group, false, 0);
                if (subGroups == null)
                    continue;

                result.AddRange(subGroups);
                pushToStack(stack, subGroups);
            }
            return result.ToArray();
        }

        /// <summary>
        /// The pair (0, 0) means the root, resolved by GetRoot; any other pair comes from
        /// _groupsDict, or null if absent.
        /// </summary>
        public IQIGoodsGroup GetGroup(long ic, int u)
        {
            IGoodsGroup[] groups = checkCache();
            if (groups == null)
                return null;

            if (ic == 0 && u == 0)
                return GetRoot();

            if (_groupsDict.TryGetValue($"{ic},{u}", out var group))
                return group;

            return null;
        }

        /// <summary>
        /// Top-level means both ParentIC and ParentU are empty properties, tested with
        /// IsPropertyEmpty rather than a zero value; returns null instead of an empty array when
        /// there are none.
        /// </summary>
        public IQIGoodsGroup[] GetTopLevelGroups()
        {
            IGoodsGroup[] groups = checkCache();
            if (groups == null)
                return null;

            List<IQIGoodsGroup> rootGroup =
                groups.Select((t) => t as IQIGoodsGroup).Where((item) => item.IsPropertyEmpty("ParentIC") && item.IsPropertyEmpty("ParentU")).ToList();

            if (rootGroup.Count == 0)
                return null;

            return rootGroup.ToArray();
        }

        /// <summary>
        /// Gets the root group.
        /// </summary>
        /// <returns>Root group. ICol this returns first group that has empty(zero) ParentIC and ParentU.</returns>
        IGoodsGroup IGoodsGroupsController.GetRoot()
        {
            return GetRoot();
        }
        /// <summary>
        /// The root is the first cached group, in loaded order, with empty ParentIC and ParentU,
        /// kept in _root until Refresh. If none is found, _root stays null and the search repeats
        /// on the next call.
        /// </summary>
        public IQIGoodsGroup GetRoot()
        {
            IGoodsGroup[] groups = checkCache();
            if (groups == null)
                return null;

            if (_root == null)
            {
                _root = groups.FirstOrDefault((cacheItem) => cacheItem.IsPropertyEmpty("ParentIC") && cacheItem.IsPropertyEmpty("ParentU")) as IQIGoodsGroup;
            }
            return _root;
        }

        /// <summary>
        /// Determines whether the specified group is root.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <returns>True if specified group is root.</returns>
        public bool IsRoot(IGoodsGroup group)
        {
            return IsRoot(group as IQIGoodsGroup);
        }

        /// <summary>
        /// Determines whether the specified group is root.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <returns>True if specified group is root.</returns>
        public bool IsRoot(long ic, int u)
        {
            IQIGoodsGroup group = GetGroup(ic, u);
            if (group == null)
                return false;

            return IsRoot(group);
        }

        /// <summary>
        /// Determines whether the specified group is root.
        /// </summary>
        /// <param name="group">The group to check.</param>
        /// <returns>True if specified group is root.</returns>
        public bool IsRoot(IQIGoodsGroup group)
        {
            // Without a root in the cache, a null group or one with IC and U both 0 counts as
            // root; with a root, a null group does not, and any other group is compared through
            // Equals.
            IQIGoodsGroup rootGroup = GetRoot();
            if (rootGroup == null)
                return group == null || (group.IC == 0 && group.U == 0);

            if (group == null)
                return false;

            return rootGroup.Equals(group);
        }

        /// <summary>
        /// Resolves the paths through ShopController.GoodsGroups.Controller rather than this
        /// instance. A group on any path matches if its own IC and U equal the pair or its
        /// GoodsGroupIC and GoodsGroupU do; the first hit ends both loops.
        /// </summary>
        public bool GoodsIsInGroup(IQIGoods goods, long groupIC, int groupU)
        {
            bool found = false;
            var categories = ShopController.GoodsGroups.Controller.GetFullGroupsPath(goods);
            if (categories == null)
                return false;

            for (int j = 0; j < categories.Count; ++j)
            {
                var category = categories[j];
                for (int i = 0; i < category.Length; ++i)
                {
                    if(category[i].Equals(groupIC, groupU) || (category[i].GoodsGroupIC.Equals(groupIC) && category[i].GoodsGroupU.Equals(groupU)))
                    {
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            return found;
        }

        #endregion

        #region Public members

        /// <summary>
        /// Gets all groups from cache.
        /// </summary>
        /// <value>All groups.</value>
        public IQIGoodsGroup[] AllGroups
        {
            get
            {
                // Returns a new array on each call, so changing the array does not change the
                // cache, though the group objects are shared.
                IGoodsGroup[] groups = checkCache();
                if (groups == null)
                    return null;

                return groups.Cast<IQIGoodsGroup>().ToArray();
            }
        }
        
        public IGoodsGroup GetGroupForGoods(IGoods goods)
        {
            // Only IQIGoods are handled; any other goods, or null, give null.
            if (goods is IQIGoods)
                return GetPrimaryGroup(goods as IQIGoods);

            return null;
        }

        /// <summary>
        /// Forwards IQIGoodsGroup instances to the private stack walk; any other type, or null,
        /// gives null.
        /// </summary>
        public IGoodsGroup[] getAllSubChildGroups(IGoodsGroup goodsGroup)
        {
            if (goodsGroup is IQIGoodsGroup)
            {
                IGoodsGroup[] result = getAllSubChildGroups(goodsGroup as IQIGoodsGroup);
                return result;
            }
            return null;
        }

        #endregion
        IGoodsGroup[] IGoodsGroupsController.GetTopLevelGroups()
        {
            IGoodsGroup[] groups = this.GetTopLevelGroups();
            return groups;
        }

        /// <summary>
        /// Only clears the references; the next checkCache reloads from the database and rebuilds
        /// _groupsDict, which keeps its old entries until then.
        /// </summary>
        public void Refresh()
        {
            _cache = null;
            _root = null;
        }
    }
}
