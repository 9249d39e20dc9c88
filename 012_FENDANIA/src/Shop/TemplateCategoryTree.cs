/*
 * Renders a category tree of goods groups as nested ASP.NET panels, one template-processed item
 * per group. CreateControl returns an empty panel at once and fills it when the page raises
 * LoadComplete: it reads the token's properties, picks a page-unique tree name and renders either
 * the root or the root's children. ProcessNode puts each group into the template helper as the
 * "GoodsGroup" entity, and the template's custom tokens call back into unknownToken, which reads
 * that entity. That entity is shared state that nested rendering overwrites, so it must be
 * restored afterwards. Levels and paths are counted by walking up through parent groups and stop
 * at the configured root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using TELVINIA.Web.Controls;
using TELVINIA.Utils;

using FENDANIA.Portal.src;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public class TemplateCategoryTree
    {
        /// <summary>
        /// Renders the item template once per group; its callback for unknown tokens is
        /// unknownToken, and it holds the current group as the GoodsGroup entity.
        /// </summary>
        readonly TemplateHelper _templateHelper;
        readonly FunctionModule _functionModule;
        /// <summary>
        /// Top of the displayed tree, where level counting and parent walks stop. The LoadComplete
        /// handler replaces it when both RootIC and RootU are given.
        /// </summary>
        IQIGoodsGroup _root;
        /// <summary>
        /// Page-unique name such as CategoryTree0, used as the prefix of NodeId attributes and
        /// script keys so that several trees on one page do not clash.
        /// </summary>
        string _treeName;

        string _isInPathClass;
        string _isActiveClass;
        string _levelClass;
        string _collapsedClass;
        string _expandedClass;
        string _parentClass;
        string _leafClass;

        string _styleClass;
        HttpContext _context;

        /// <summary>
        /// Keys made of tree name plus group InternalID that already have a client script
        /// registered, so a node gets one script even if its toggle token appears more than once.
        /// </summary>
        List<string> _scripts;

        /// <summary>
        /// Number of levels below the root treated as open in the Current and ExpandLevel modes; it
        /// is 0 when ExpandedLevelsCount is absent.
        /// </summary>
        int _expandedLevel;
        string _expand;
        bool _showRoot;
        /// <summary>
        /// Children are rendered only for groups whose level below the root is less than this; it
        /// defaults to 999.
        /// </summary>
        int _endLevel;
        string _script;

        /// <summary>
        /// Returned from CreateControl while still empty; the LoadComplete handler adds the nodes
        /// later.
        /// </summary>
        Panel _result;

        public TemplateCategoryTree()
        {
            // The module passed to the helper is the default value of FunctionModule.
            _functionModule = default(FunctionModule);
            _templateHelper = new TemplateHelper(PortalController.WebPage.Instance, _functionModule, "CategoryTreeItem.htm", unknownToken);
            _templateHelper.NoHtmlEscape = true;

            // The null-conditional call leaves _root null when there is no controller yet;
            // CreateControl looks it up again without the null check.
            _root = ShopController.GoodsGroups.Controller?.GetRoot();
            _scripts = new List<string>();
            _context = HttpContext.Current;
            _result = new Panel();
        }

        public Control CreateControl(TokenInfo tokenInfo)
        {
            if (_root == null)
                _root = ShopController.GoodsGroups.Controller.GetRoot();

            // Marks the token as consumed and stops the template engine from applying the token's
            // properties itself, since the handler below reads them.
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            // Property reading and group lookups are deferred to LoadComplete, late in the page
            // life cycle; the panel returned below gets its content only then.
            PortalController.WebPage.Instance.LoadComplete += (a, b) =>
            {
                _isInPathClass = tokenInfo.GetPropertyValue("IsInPathClass", true) ?? "treeIsInPath";
                _isActiveClass = tokenInfo.GetPropertyValue("IsActiveClass", true) ?? "treeIsActive";
                _levelClass = tokenInfo.GetPropertyValue("LevelClass", true) ?? "treeLevel";
                _collapsedClass = tokenInfo.GetPropertyValue("CollapsedClass", true) ?? "treeCollapsed";
                _expandedClass = tokenInfo.GetPropertyValue("ExpandedClass") ?? "treeExpanded";
                _parentClass = tokenInfo.GetPropertyValue("ParentClass") ?? "parentClass";
                _leafClass = tokenInfo.GetPropertyValue("LeafClass") ?? "leafClass";
                _expand = tokenInfo.GetPropertyValue("Expand") ?? "Current";
                // int.Parse throws if EndLevel is not numeric.
                _endLevel = int.Parse(tokenInfo.GetPropertyValue("EndLevel") ?? "999");
                _showRoot = (tokenInfo.GetPropertyValue("ShowRoot", true) ?? "false").StringToBool();

                if (tokenInfo.HasProperty("RootIC") && tokenInfo.HasProperty("RootU"))
                {
                    // The group code is IC and U joined by a comma, e.g. RootIC 5 and RootU 3 give
                    // "5,3".
                    var code = tokenInfo.GetPropertyValue("RootIC") + "," + tokenInfo.GetPropertyValue("RootU");
                    _root = ShopController.GoodsGroups.GetGroup(code);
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
                ////uniq name of tree
                var _treeNumber = 0;
                var tName = "CategoryTree";
                // Picks the first free number: if CategoryTree0 and CategoryTree1 are already in
                // the request's Items, the loop stops at 2 and the tree is named CategoryTree2.
                while (_context.Items.Contains(tName + _treeNumber.ToString()))
                    _treeNumber++;
                _treeName = tName + _treeNumber.ToString();

                // Storing the name claims it, so a later tree in the same request gets the next
                // number.
                _context.Items[_treeName] = _treeName;

                _script = tokenInfo.GetPropertyValue("script", true) ?? "CategoryTree";

                _templateHelper.TemplateName = tokenInfo.GetPropertyValue("Template", true) ?? "CategoryTreeItem.htm";

                // Registers the client script include under the key CategoryNode, using the
                // minified and full file names built from the script property.
                PortalController.WebPage.RegisterScriptInclude(FunctionModule.CMS, PortalController.WebPage.Instance, "CategoryNode", _script + ".min.js", _script + ".js");

                _result.CssClass = _styleClass;

                // Without ShowRoot the root itself is not drawn, and each of its children becomes
                // a top-level item at level 1; with ShowRoot, one item for the root at level 0
                // holds the rest.
                if (!_showRoot)
                {
                    var list = GetAllGroups(_root);
                    foreach (var group in list)
                    {
                        _result.Controls.Add(ProcessNode(group));
                    }
                }
                else
                {
                    _result.Controls.Add(ProcessNode(_root));
                }
            };

            return _result;
        }

        private List<IQIGoodsGroup> GetAllGroups(IQIGoodsGroup group)
        {
            // Asks the controller for the child groups of the given group and copies them into a
            // list; the false and -1 arguments are passed on as they stand.
            return ShopController.GoodsGroups.Controller.GetChildGroups(group, false, -1).ToList();
        }

        private IQIGoodsGroup GetParentGroup(IQIGoodsGroup group)
        {
            // Returning null at _root makes the configured root the top of the tree even when it
            // has parents higher up, so level and path walks end here.
            if (group == _root)
            {
                return null;
            }

            return ShopController.GoodsGroups.Controller.GetParentGroup(group);
        }

        private int GetLevel(IQIGoodsGroup group)
        {
            // Counts parent steps up to the configured root, where GetParentGroup returns null: a
            // grandchild of _root gives 2.
            var parent = GetParentGroup(group);
            if (parent == null)
            {
                return 0;
            }

            return GetLevel(parent) + 1;
        }

        private int GetLevelToCurrentRoot(IQIGoodsGroup group)
        {
            var parent = GetParentGroup(group);
            // Tests the group itself against _root: the root gives 0, its child 1 (0 + 1) and its
            // grandchild 2.
            if (group == _root)
            {
                return 0;
            }

            return GetLevelToCurrentRoot(parent) + 1;
        }

        private bool IsGroupInPath(IQIGoodsGroup curentGroup, IQIGoodsGroup CheckedGroup)
        {
            // Walks up from curentGroup through its parents and returns true when it meets
            // CheckedGroup. Callers pass the active group first, so the result says whether the
            // node is the active group or one of its ancestors up to _root.
            if (curentGroup == CheckedGroup)
                return true;

            var parent = GetParentGroup(curentGroup);
            if (parent != null)
            {
                return IsGroupInPath(parent, CheckedGroup);
            }
            return false;
        }

        private bool IsCollapsed(IQIGoodsGroup group, IQIGoodsGroup activeGroup, bool isInPath)
        {
            // Decides by the Expand property, ignoring case. None gives false for every group and
            // All gives true for every group. Current gives true above the expanded level, on the
            // active path or for the active group, and ExpandLevel gives true only above the
            // expanded level. Any other value gives false. Example: ExpandLevel with
            // ExpandedLevelsCount 2 gives true at levels 0 and 1 and false from level 2 down.
            var expand = _expand.ToLowerInvariant();
            if (expand == "none")
            {
                return false;
            }
            if (expand == "current")
            {
                if ((GetLevelToCurrentRoot(group) < _expandedLevel) || isInPath || group == activeGroup)
                {
                    return true;
                }
            }
            if (expand == "all")
            {
                return true;
            }
            if (expand == "expandlevel")
            {
                if (GetLevelToCurrentRoot(group) < _expandedLevel)
                {
                    return true;
                }
            }
            return false;
        }

        private string ParseCssClass(string classes)
        {
            // Turns the addclass token's comma-separated names into the configured CSS classes for
            // the current template group, each followed by a space.
            var group = _templateHelper.GetEntity("GoodsGroup") as IQIGoodsGroup;

            var code = ShopController.GoodsGroups.GetSelectedGoodsGroup();
            // The active group is the one currently selected in the shop, looked up by its code.
            var activeGroup = ShopController.GoodsGroups.GetGroup(code);
            var result = new StringBuilder();
            if (classes == null) return result.ToString();
            // Names must match exactly, with no spaces around the commas. An unknown name adds
            // nothing, and a repeated name adds its class again.
            var enm = classes.Split(',').ToList();
            foreach (var c in enm)
            {
                // True when the current group is the active group or one of its ancestors.
                bool isInPath = IsGroupInPath(activeGroup, group);

                // With no active group, the in-path class is never added.
                if (c == "IsInPathClass" && activeGroup != null)
                {
                    if (isInPath)
                    {
                        result.Append(_isInPathClass).Append(" ");
                    }
                }

                if (c == "IsActiveClass" && group == activeGroup)
                {
                    result.Append(_isActiveClass).Append(" ");
                }

                if (c == "CollapseExpandTagClass")
                {
                    // Adds the collapsed class when IsCollapsed returns true and the expanded
                    // class otherwise.
                    if (IsCollapsed(group, activeGroup, isInPath))
                    {
                        result.Append(_collapsedClass).Append(" ");
                    }
                    else
                    {
                        result.Append(_expandedClass).Append(" ");
                    }
                }

                if (c == "LevelClass")
                {
                    // Example: a group two levels below the root with the default LevelClass gives
                    // "treeLevel2 ".
                    result.Append(_levelClass).Append(GetLevelToCurrentRoot(group).ToString()).Append(" ");
                }

                if (c == "GroupId")
                {
                    // The root gets id_0_0, and other groups use IC and U, so IC 5 and U 3 give
                    // id_5_3.
                    if (group.IsRoot)
                    {
                        result.Append(string.Format("id_{0}_{1}", 0, 0));
                    }
                    else
                    {
                        result.Append(string.Format("id_{0}_{1}", group.IC, group.U));
                    }
                    result.Append(" ");
                }

                if (c == "LeafClass")
                {
                    // The leaf and parent classes are added whenever they are listed, without
                    // looking at the group's children.
                    result.Append(_leafClass).Append(" ");
                }

                if (c == "ParentClass")
                {
                    result.Append(_parentClass).Append(" ");
                }
            }

            return result.ToString();
        }

        private Control ProcessNode(IQIGoodsGroup group)
        {
            // Sets the shared GoodsGroup entity before processing so that tokens in the template,
            // handled by unknownToken, see this group.
            _templateHelper.AddEntity("GoodsGroup", group);
            return _templateHelper.Process();
        }

        private Control unknownToken(TokenInfo tokenInfo)
        {
            // Handles the template's custom tokens by lower-cased name: children, addclass,
            // attachment and collapseexpandtag. Any other token gives null.
            var funcName = tokenInfo.TokenName.ToLowerInvariant();
            if (funcName == "children")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                var group = _templateHelper.GetEntity("GoodsGroup") as IQIGoodsGroup;
                // Stops descending at EndLevel: with EndLevel 2, a level-1 group gets its children
                // panel and a level-2 group gets null.
                if (GetLevelToCurrentRoot(group) < _endLevel)
                {
                    var result = new Panel();
                    var cssClass = tokenInfo.GetPropertyValue("Class", true);

                    var code = ShopController.GoodsGroups.GetSelectedGoodsGroup();
                    var activeGroup = ShopController.GoodsGroups.GetGroup(code);
                    // Adds the expanded class to the children panel when IsCollapsed returns true
                    // for this group.
                    if (IsCollapsed(group, activeGroup, IsGroupInPath(activeGroup, group)))
                    {
                        cssClass = cssClass + " " + _expandedClass;
                    }

                    result.CssClass = cssClass;

                    var list = GetAllGroups(group);

                    // NodeId pairs the tree name with the group's InternalID, e.g.
                    // CategoryTree0,17; the toggle for the same group carries the same value with
                    // a b suffix.
                    result.Attributes.Add("NodeId", string.Format("{0},{1}", _treeName, group.InternalID));


                    foreach (var child in list)
                    {
                        // ProcessNode renders each child, reaches here again for grandchildren,
                        // and overwrites the GoodsGroup entity each time.
                        result.Controls.Add(ProcessNode(child));
                    }


                    // Restores the parent as the current entity after its children replaced it;
                    // otherwise tokens after children in the parent's template would see the last
                    // child.
                    _templateHelper.AddEntity("GoodsGroup", group);
                    return result;
                }
                else
                    return null;

            }

            else
                if (funcName == "addclass")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                // The value property holds the comma-separated names that ParseCssClass resolves.
                var classes = tokenInfo.GetPropertyValue("value", true);
                var result = new LiteralControl(ParseCssClass(classes));
                return result;
            }

            else if (funcName == "attachment")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;

                // ShopUtils builds the attachment control from the token passed through.
                var control = ShopUtils.CreateGoodsGroupAttachment(tokenInfo);
                return control;
            }

            else
                if (funcName == "collapseexpandtag")
            {
                tokenInfo.Handled = true;
                tokenInfo.IgnoreProperties = true;
                var group = _templateHelper.GetEntity("GoodsGroup") as IQIGoodsGroup;

                var result = new HtmlGenericControl("span");

                var collapsedUrl = tokenInfo.GetPropertyValue("ColapsedUrl", true) ?? "~/Modules/QIShop/images/TreeView/TreeView_Arrows_Collapse.gif";
                var expandedUrl = tokenInfo.GetPropertyValue("ExpandedUrl", true) ?? "~/Modules/QIShop/images/TreeView/TreeView_Arrows_Expand.gif";
                var noexpandUrl = tokenInfo.GetPropertyValue("NoExpandUrl", true) ?? "~/Modules/QIShop/images/TreeView/TreeView_Arrows_NoExpand.gif";

                // These two URLs go into the client script as plain strings, so app-relative paths
                // are resolved here; the no-expand URL is only used by the Image control.
                collapsedUrl = VirtualPathUtility.ToAbsolute(collapsedUrl);
                expandedUrl = VirtualPathUtility.ToAbsolute(expandedUrl);

                var collapsedName = "";
                var expandedName = "";
                var noExpandName = "";

                bool hasGlyph = false;

                // Text or glyph mode renders a span with text or a glyph class instead of an
                // image.
                if (tokenInfo.HasProperty("Text") || tokenInfo.HasProperty("glyphtype"))
                {
                    var test = new LiteralControl();
                    // With GlyphType, the glyph names are used only if the glyph configuration is
                    // read; otherwise all three stay empty and hasGlyph stays false. The literal
                    // stays empty in glyph mode, so the script receives empty text.
                    if (tokenInfo.HasProperty("GlyphType"))
                    {
                        var glyphType = tokenInfo.GetPropertyValue("GlyphType");
                        if (glyphType != null)
                        {
                            if (GlyphHelper.ReadGlyphConfiguration(glyphType))
                            {
                                collapsedName = tokenInfo.GetPropertyValue("CollapsedGlyphName", true);
                                expandedName = tokenInfo.GetPropertyValue("ExpandedGlyphName", true);
                                noExpandName = tokenInfo.GetPropertyValue("NoExpandGlyphName", true);

                                hasGlyph = true;
                            }
                        }
                    }
                    else
                    {
                        test = new LiteralControl(tokenInfo.GetPropertyValue("Text"));
                    }


                    // Registers the script once per tree and group; a second toggle for the same
                    // node still renders but gets no NodeId and no script.
                    if (!_scripts.Contains(_treeName + group.InternalID))
                    {
                        _scripts.Add(_treeName + group.InternalID);

                        result.Attributes.Add("NodeId", string.Format("{0},{1}b", _treeName, group.InternalID));
                        // The arguments are written in quotes as strings, except hasGlyph, which
                        // is written as lower-case true or false and so reaches the script as a
                        // boolean.
                        var script = string.Format("QIPortalAPI.CategoryNode('{0},{1}','{2}','{3}','{4}','{5}','{6}',{7},'{8}','{9}');"
            , _treeName, group.InternalID, _collapsedClass, _expandedClass, collapsedUrl, expandedUrl, test.Text, hasGlyph.ToString().ToLower(), collapsedName, expandedName);
                        PortalController.WebPage.RegisterDocReadyScript("CategoryTree" + _treeName + "CategoryNode" + group.InternalID, script);
                    }

                    result.Controls.Add(test);
                    // The span's class is the no-expand glyph name, which is empty unless the
                    // glyph configuration was read.
                    result.Attributes.Add("class", noExpandName);
                    return result;
                }
                else
                {
                    // Image mode starts the toggle with the no-expand image and gives the script
                    // the collapsed and expanded image URLs.
                    var image = new Image();
                    image.ImageUrl = noexpandUrl;

                    if (!_scripts.Contains(_treeName + group.InternalID))
                    {
                        _scripts.Add(_treeName + group.InternalID);
                        // Uses the same key as text mode, so a node gets one script whichever mode
                        // renders it first; this call passes no glyph arguments.
                        PortalController.WebPage.RegisterDocReadyScript("CategoryTree" + _treeName + "CategoryNode" + group.InternalID, "QIPortalAPI.CategoryNode('" + _treeName + "," + group.InternalID + "','" + _collapsedClass + "','" + _expandedClass + "','" + collapsedUrl + "','" + expandedUrl + "','');\n");
                        image.Attributes.Add("NodeId", string.Format("{0},{1}b", _treeName, group.InternalID));
                    }


                    result.Controls.Add(image);
                    return result;

                }
            }

            return null;
        }
    }

}
