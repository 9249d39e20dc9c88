/*
 * Renders a nested tree of publishing post groups as ASP.NET controls, one item template per
 * group. CreateControl returns an empty panel at once and fills it when the page raises
 * LoadComplete, after reading the token's properties. Each group is rendered by processing the
 * item template with that group set as the "PostGroup" entity. Tokens in the template that the
 * helper does not know reach unknownToken, which reads that entity back to emit child lists, CSS
 * classes, attachments and expand/collapse markers. Child lists call ProcessNode again, so
 * rendering recurses down the hierarchy until EndLevel.
 */
namespace FENDANIA.Publish
{
    using TELVINIA.Utils.Collections;
    using FENDANIA.Portal;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class PostCategoryTreeTemplate
    {
        private readonly TemplateHelper _templateHelper;
        private readonly FunctionModule _functionModule;
        /// <summary>
        /// Group the tree counts levels from; the constructor loads it, and the RootIC/RootU
        /// properties can replace it. Levels are compared to it by reference.
        /// </summary>
        private IQIPublishPostGroup _root;
        /// <summary>
        /// Every group sorted by Order, so children come out in that order; all parent, child and
        /// level lookups search this array.
        /// </summary>
        private IQIPublishPostGroup[] _allGroups;
        /// <summary>
        /// Per-request name such as "CategoryTree0", used as a prefix in NodeId attributes and
        /// script keys so several trees on one page stay apart.
        /// </summary>
        private string _treeName;
        private String _isInPathClass;
        private String _isActiveClass;
        private String _levelClass;
        private String _collapsedClass;
        private String _expandedClass;
        private String _parentClass;
        private String _leafClass;
        private String _styleClass;
        private HttpContext _context;
        /// <summary>
        /// Script keys already registered for this tree, so each node's client script and NodeId
        /// attribute are added only once.
        /// </summary>
        private List<string> _scripts;
        /// <summary>
        /// Number of levels below the root that count as open by default; 0 when
        /// ExpandedLevelsCount is not given.
        /// </summary>
        private int _expandedLevel;
        private String _expand;
        private bool _showRoot;
        private int _endLevel;
        private string _script;
        /// <summary>
        /// Panel returned to the page before it is filled; the LoadComplete handler adds the
        /// rendered nodes to it later.
        /// </summary>
        private Panel _result;

        public PostCategoryTreeTemplate()
        {
            _functionModule = FunctionModule.QIPublish;
            // Template tokens the helper cannot resolve are passed to unknownToken, which supplies
            // the tree-specific tokens.
            _templateHelper = new TemplateHelper(PortalController.WebPage.Instance, _functionModule, "PostCategoryTreeItem.htm", unknownToken);
            _templateHelper.NoHtmlEscape = true;

            _root = PublishController.PostGroups.Controller.GetRoot();
            _allGroups = PublishController.PostGroups.Controller?.AllGroups?.OrderBy((x) => x.Order)?.ToArray();
            // With no groups the constructor returns here, before the script list, context and
            // result panel are assigned.
            if (Tools.IsNullOrEmpty(_allGroups))
            {
                return; // nothing to show
            }
            _scripts = new List<string>();
            _context = HttpContext.Current;
            _result = new Panel();
        }

        public System.Web.UI.Control CreateControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            // The work runs at LoadComplete rather than now, and the handler keeps tokenInfo to
            // read its properties at that time.
            PortalController.WebPage.Instance.LoadComplete += (e, g) =>
            {
                _isInPathClass = tokenInfo.GetPropertyValue("IsInPathClass", true) ?? "treeIsInPath";
                _isActiveClass = tokenInfo.GetPropertyValue("IsActiveClass", true) ?? "treeIsActive";
                _levelClass = tokenInfo.GetPropertyValue("LevelClass", true) ?? "treeLevel";
                _collapsedClass = tokenInfo.GetPropertyValue("CollapsedClass", true) ?? "treeCollapsed";
                _expandedClass = tokenInfo.GetPropertyValue("ExpandedClass") ?? "treeExpanded";
                _parentClass = tokenInfo.GetPropertyValue("ParentClass") ?? "parentClass";
                _leafClass = tokenInfo.GetPropertyValue("LeafClass") ?? "leafClass";
                _expand = tokenInfo.GetPropertyValue("Expand") ?? "current";
                // EndLevel must be an integer string; int.Parse throws on any other text.
                _endLevel = int.Parse(tokenInfo.GetPropertyValue("EndLevel") ?? "999");
                _showRoot = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("ShowRoot", true) ?? "false");

                // Both halves of the id are needed; they are joined as "IC,U", for example "12,3",
                // to look up the replacement root.
                if (tokenInfo.HasProperty("RootIC") && tokenInfo.HasProperty("RootU"))
                {
                    var fid = tokenInfo.GetPropertyValue("RootIC") + "," + tokenInfo.GetPropertyValue("RootU");
                    _root = PublishController.PostGroups.GetGroup(fid);
                }
                if (tokenInfo.HasProperty("ExpandedLevelsCount"))
                {
                    _expandedLevel = int.Parse(tokenInfo.GetPropertyValue("ExpandedLevelsCount", true));
                }
                else
                {
                    _expandedLevel = 0;
                }
                _styleClass = tokenInfo.GetPropertyValue("TreeClass", true);
               
                // Finds the first unused name in the request items, so the first tree gets
                // CategoryTree0, the second CategoryTree1, and so on.
                var i = 0;
                var prefix = "CategoryTree";
                while (_context.Items.Contains(prefix + i))
                {
                    i++;
                }
                _treeName = prefix + i;
                _context.Items[_treeName] = _treeName;

                _script = tokenInfo.GetPropertyValue("script", true) ?? "CategoryTree";
                _templateHelper.TemplateName = tokenInfo.GetPropertyValue("Template", true) ?? "PostCategoryTreeItem.htm";

                var functionName = tokenInfo.GetPropertyValue("FunctionModule");
                var fm = string.IsNullOrEmpty(functionName) ? PortalController.Functions.GetCurrentFunctionModule() : PortalController.Functions.GetFunctionModule(functionName);
                PortalController.WebPage.RegisterScriptInclude(FunctionModule.None, PortalController.WebPage.Instance, "CategoryNode", _script + ".min.js", _script + ".js");
                _result.CssClass = _styleClass;

                // Without ShowRoot the root's children become the top-level items; with it, the
                // root itself is rendered with its subtree below it.
                if (!_showRoot)
                {
                    var allGroups = GetAllGroups(_root);
                    foreach (var item in allGroups)
                    {
                        _result.Controls.Add(ProcessNode(item));
                    }
                }
                else
                {
                    _result.Controls.Add(ProcessNode(_root));
                }

            };
            return _result;
        }

        /// <summary>
        /// Returns the direct children of a group, meaning groups whose ParentIC/ParentU equal its
        /// IC/U; a null group matches parent 0,0, giving the top-level groups.
        /// </summary>
        private List<IQIPublishPostGroup> GetAllGroups(IQIPublishPostGroup group)
        {
            var gIC = group?.IC ?? 0;
            var gU = group?.U ?? 0;
            return _allGroups.Where(g => g.ParentIC == gIC && g.ParentU == gU).ToList();
        }
        private IQIPublishPostGroup GetParentGroup(IQIPublishPostGroup group)
        {
            // SingleOrDefault throws if more than one group has the same IC/U pair, and returns
            // null when the parent is not in the list.
            var parent = _allGroups.SingleOrDefault(g => g.IC == (group?.ParentIC ?? 0) && g.U == (group?.ParentU ?? 0));
            return parent;
        }
        /// <summary>
        /// Depth counted from the top of the whole hierarchy: a group with no parent in the list is
        /// 0, its child 1.
        /// </summary>
        private int GetLevel(IQIPublishPostGroup group)
        {
            var parent = GetParentGroup(group);
            if (parent == null)
            {
                return 0;
            }
            return GetLevel(parent) + 1;
        }

        /// <summary>
        /// Depth relative to _root, found by walking up parents until a group is the same object as
        /// _root: a child of the root is 1, a grandchild 2.
        /// </summary>
        private int GetLevelToCurrentRoot(IQIPublishPostGroup group)
        {
            var parent = GetParentGroup(group);
            if (group == _root)
            {
                return 0;
            }
            return GetLevelToCurrentRoot(parent) + 1;
        }

        /// <summary>
        /// True when CheckedGroup is curentGroup itself or one of its ancestors; for example, with
        /// A above B above C, IsGroupInPath(C, A) is true and IsGroupInPath(A, C) is false.
        /// </summary>
        private bool IsGroupInPath(IQIPublishPostGroup curentGroup, IQIPublishPostGroup CheckedGroup)
        {
            if (curentGroup == CheckedGroup)
                return true;
            var parent = GetParentGroup(curentGroup);
            if (parent != null)
            {
                return IsGroupInPath(parent, CheckedGroup);
            }
            return false;
        }

        /// <summary>
        /// A true result makes the children token add the expanded class to a child list. Expand is
        /// matched without regard to case; "none" and any unknown value give false.
        /// </summary>
        private bool IsCollapsed(IQIPublishPostGroup group, IQIPublishPostGroup activeGroup, bool isInPath)
        {
            var expand = _expand.ToLowerInvariant();
            if (expand == "none")
            {
                return false;
            }

            if (expand == "current")
            {
                // The non-short-circuit | evaluates all three tests. With ExpandedLevelsCount 1,
                // root children (level 1) are not below it, so only the active group and its
                // ancestors open.
                if (GetLevelToCurrentRoot(group) < _expandedLevel | isInPath | group == activeGroup)
                {
                    return true;
                }
            }

            if (expand == "expandlevel")
            {
                if (GetLevelToCurrentRoot(group) < _expandedLevel)
                {
                    return true;
                }
            }

            if (expand == "all")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A null group renders every top-level group; otherwise the group becomes the current
        /// "PostGroup" entity and one template pass renders it, calling unknownToken for its
        /// tokens.
        /// </summary>
        private Control ProcessNode(IQIPublishPostGroup group)
        {
            if (group == null)
            {
                var result = new Control();
                foreach (var itemGroup in _allGroups.Where(g => g.ParentIC == 0 && g.ParentU == 0))
                {
                    _templateHelper.AddEntity("PostGroup", itemGroup);
                    result.Controls.Add(_templateHelper.Process());
                }
                return result;
            }
            _templateHelper.AddEntity("PostGroup", group);
            return _templateHelper.Process();
        }

        /// <summary>
        /// Turns a comma-separated list of names into the configured classes, each followed by a
        /// space. Names must match exactly, with no trimming, so " LevelClass" is ignored. For
        /// "LevelClass,GroupId" on group IC 5, U 2 one level below the root, the default result is
        /// "treeLevel1 id_5_2 ".
        /// </summary>
        private string ParseCssClass(string classes)
        {
            var group = _templateHelper.GetEntity("PostGroup") as IQIPublishPostGroup;
            var sgroup = PublishController.PostGroups.GetSelectedGroup();
            var activedPostGroup = PublishController.PostGroups.GetGroup(sgroup);

            var computedClass = new StringBuilder();
            // With no list the result is an empty string.
            if (classes == null)
                return computedClass.ToString();
            var cls = classes.Split(',').ToList();
            foreach (var item in cls)
            {
                if (item == "IsInPathClass" && activedPostGroup != null)
                {
                    if (IsGroupInPath(activedPostGroup, group))
                    {
                        computedClass.Append(_isInPathClass).Append(" ");
                    }
                }
                if (item == "IsActiveClass" && group == activedPostGroup)
                {
                    computedClass.Append(_isActiveClass).Append(" ");
                }
                if (item == "CollapseExpandTagClass")
                {
                    if (GetLevelToCurrentRoot(group) < _expandedLevel)
                    {
                        computedClass.Append(_collapsedClass).Append(" ");
                    }
                    else
                    {
                        computedClass.Append(_expandedClass).Append(" ");
                    }
                }
                if (item == "LevelClass")
                {
                    computedClass.Append(_levelClass).Append(GetLevelToCurrentRoot(group).ToString()).Append(" ");
                }
                if (item == "GroupId")
                {
                    computedClass.Append(String.Format("id_{0}_{1}", group.IC, group.U));
                    computedClass.Append(" ");
                }
                if (item == "LeafClass")
                {
                    computedClass.Append(_leafClass).Append(" ");
                }
                if (item == "ParentClass")
                {
                    computedClass.Append(_parentClass).Append(" ");
                }
            }
            return computedClass.ToString();
        }

        /// <summary>
        /// Handles the template tokens children, addclass, attachment and collapseexpandtag,
        /// matched without regard to case; the helper's current "PostGroup" entity is the group
        /// being rendered.
        /// </summary>
        private System.Web.UI.Control unknownToken(TokenInfo tokenInfo)
        {
            var tokenName = tokenInfo.TokenName.ToLowerInvariant();
            if (tokenName == "children")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                var result = new Panel();
                var cssClass = tokenInfo.GetPropertyValue("Class", true);
                var entity = _templateHelper.GetEntity("PostGroup") as IQIPublishPostGroup;
                // Child lists stop once a group is EndLevel levels below the root; at that depth
                // the token renders nothing.
                if (GetLevelToCurrentRoot(entity) < _endLevel)
                {
                    var sgroup = PublishController.PostGroups.GetSelectedGroup();
                    var activedPostGroup = PublishController.PostGroups.GetGroup(sgroup);
                    var isPath = IsGroupInPath(activedPostGroup, entity);
                    if (IsCollapsed(entity, activedPostGroup, isPath))
                    {
                        cssClass = cssClass + " " + _expandedClass;
                    }
                    result.CssClass = cssClass;
                    var groupChilds = GetAllGroups(entity);
                    // The list's NodeId is the tree name plus "IC,U", such as "CategoryTree0,5,2".
                    var nodeId = entity.IC.ToString() + "," + entity.U.ToString();
                    result.Attributes.Add("NodeId", _treeName + "," + nodeId);
                    foreach (var item in groupChilds)
                    {
                        result.Controls.Add(ProcessNode(item));
                    }
                    // Rendering the children replaced the "PostGroup" entity, so it is set back
                    // for the remaining tokens of this group's template.
                    _templateHelper.AddEntity("PostGroup", entity);
                    return result;
                }
                return null;
            }

            if (tokenName == "addclass")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                var value = tokenInfo.GetPropertyValue("value", true);
                return new LiteralControl(ParseCssClass(value));
            }

            if (tokenName == "attachment")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                var attachment = PublishTemplateTokenHandlers.CreatePostGroupAttachment(tokenInfo);
                return attachment;
            }

            if (tokenName == "collapseexpandtag")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;

                var group = _templateHelper.GetEntity("PostGroup") as IQIPublishPostGroup;
                var imgHolder = new HtmlGenericControl("span");

                var colapsedUrl = tokenInfo.GetPropertyValue("ColapsedUrl", true) ?? "~/Modules/QIShop/images/TreeView/TreeView_Arrows_Collapse.gif";
                var expandedUrl = tokenInfo.GetPropertyValue("ExpandedUrl", true) ?? "~/Modules/QIShop/images/TreeView/TreeView_Arrows_Expand.gif";
                var noExpandUrl = tokenInfo.GetPropertyValue("NoExpandUrl", true) ?? "~/Modules/QIShop/images/TreeView/TreeView_Arrows_NoExpand.gif";

                colapsedUrl = VirtualPathUtility.ToAbsolute(colapsedUrl);
                expandedUrl = VirtualPathUtility.ToAbsolute(expandedUrl);
                var nodeId = group.IC.ToString() + "," + group.U.ToString();
                // Text or a glyph replaces the arrow image; this branch keys its script and NodeId
                // on InternalID rather than IC,U.
                if (tokenInfo.HasProperty("Text") || tokenInfo.HasProperty("glyphtype"))
                {
                    var lit = new LiteralControl();
                    if (tokenInfo.HasProperty("glyphtype"))
                    {
                        var glyphtype = tokenInfo.GetPropertyValue("glyphtype");
                        if (glyphtype == null) return null;
                        // The configuration value for the glyph type is loaded as a stylesheet by
                        // a document-ready script whose key is the glyph type. If there is no
                        // value, the empty literal set above is kept.
                        var css = PortalController.Configuration.GetConfigurationValue(glyphtype);
                        if (css != null)
                        {
                            var script = "var link = document.createElement('link');\r\n" +
                              "link.rel = 'stylesheet';\r\n" +
                              "link.href = '" + css + "';\r\n" +
                              "document.head.appendChild(link);\r\n";
                            PortalController.WebPage.RegisterDocReadyScript(glyphtype, script);
                            var glyphname = tokenInfo.GetPropertyValue("glyphname");
                            if (glyphname == null) return null;
                            lit = new LiteralControl("<i class=\" " + glyphname + "\"></i>");
                        }
                    }
                    else
                    {
                        lit = new LiteralControl(tokenInfo.GetPropertyValue("Text"));
                    }
                    // The NodeId attribute is the node key with a trailing "b", and like the
                    // script it is added only the first time this group's marker is rendered in
                    // this tree.
                    if (!_scripts.Contains(_treeName + group.InternalID.ToString()))
                    {
                        _scripts.Add(_treeName + group.InternalID.ToString());
                        imgHolder.Attributes.Add("NodeId", _treeName + "," + group.InternalID.ToString() + "b");
                        PortalController.WebPage.RegisterDocReadyScript("CategoryTree" + _treeName + "CategoryNode" + group.InternalID.ToString(),
                            "QIPortalAPI.CategoryNode('" + _treeName + "," + group.InternalID + "','" + _collapsedClass + "','" + _expandedClass + "','" + colapsedUrl + "','" + expandedUrl + "','" + lit.Text + "');\n");
                    }

                    imgHolder.Controls.Add(lit);
                    return imgHolder;
                }
                // Without Text or glyphtype the marker is an image that starts with the no-expand
                // picture.
                var image = new Image();

                image.ImageUrl = noExpandUrl;
                if (!_scripts.Contains(_treeName + nodeId))
                {
                    _scripts.Add(_treeName + nodeId);
                    PortalController.WebPage.RegisterDocReadyScript("CategoryTree" + _treeName + "CategoryNode" + nodeId,
                            "QIPortalAPI.CategoryNode('" + _treeName + "," + nodeId + "','" + _collapsedClass + "','" + _expandedClass + "','" + colapsedUrl + "','" + expandedUrl + "','');\n");
                    image.Attributes.Add("NodeId", _treeName + "," + nodeId + "b");
                }

                imgHolder.Controls.Add(image);
                return imgHolder;
            }

            // Any other token name returns null.
            return null;
        }
    }
}
