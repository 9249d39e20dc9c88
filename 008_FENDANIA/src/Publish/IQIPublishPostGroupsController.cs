/*
 * Works over the post groups in AllGroups. It gives the root, the top-level groups, a parent
 * group, child groups down to a level, and the group of a post. It also returns the full chain of
 * groups for a group, a post or an IC/U pair, and builds link and path strings for groups and
 * posts. Refresh takes no arguments and returns nothing.
 */
namespace FENDANIA.Publish
{
    public interface IQIPublishPostGroupsController
    {
        IQIPublishPostGroup[] AllGroups { get; }

        string CreateDetailLink(IQIPublishPost post);
        /// <summary>
        /// This overload takes the group path, the name and the post's IC and U already as strings.
        /// </summary>
        string CreateDetailLink(string groupsPath, string name, string postIC, string postU);
        string CreateGroupLink(IQIPublishPostGroup group);
        string CreateGroupLink(IQIPublishPostGroup group, bool displayRoot);
        IQIPublishPostGroup[] GetChildGroups(IQIPublishPostGroup goodsGroup, bool includeSubGroups, int level);
        IQIPublishPostGroup[] GetChildGroups(IQIPublishPostGroup[] goodsGroups, bool includeSubGroups, int level);
        IQIPublishPostGroup GetParentGroup(IQIPublishPostGroup goodsGroup);
        IQIPublishPostGroup GetGroupForPost(IQIPublishPost post);
        IQIPublishPostGroup[] GetFullGroupsPath(long ic, int u);
        IQIPublishPostGroup[] GetFullGroupsPath(IQIPublishPostGroup group);
        IQIPublishPostGroup[] GetFullGroupsPath(IQIPublishPost post);
        IQIPublishPostGroup GetGroup(long ic, int u);
        string GetGroupPath(IQIPublishPostGroup group, bool includeRoot, bool useShortNameURL);
        string GetMainGroupPath(IQIPublishPost post, bool includeRoot, bool useShortNameURL);
        IQIPublishPostGroup[] GetTopLevelGroups();
        IQIPublishPostGroup GetRoot();
        bool IsRoot(long ic, int u);
        bool IsRoot(IQIPublishPostGroup group);
        void Refresh();
    }
}
