/*
 * Renders the shop's goods-group hierarchy as a TreeView and configures it from token properties,
 * public properties and portal configuration values, in that order of precedence where they
 * overlap. OnInit can replace the designer-declared Nav with a portal TreeView subclass chosen by
 * the TreeType token, in the same place in the control tree. OnLoad fills Nav either from
 * generated XML or by recursively matching each group's parent IC/U pair. preRender then selects
 * and expands nodes according to the Expand mode and the currently selected group. Selecting a
 * node stores its value path in the ticket items, marks the group as selected and redirects to the
 * group's page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using FENDANIA.Portal;


namespace FENDANIA.Shop.Controls
{
    /// <summary>
    /// SetToken has to run before OnInit for the TreeType swap to happen, and before OnLoad for
    /// SetClassNodeID to reach the node CSS classes.
    /// </summary>
    public class CategoryTree : FENDANIA.Portal.Controls.QIUserControl, ITokenAware
    {
        /// <summary>
        /// OnInit may replace this reference with a portal TreeView subclass, so later code must
        /// read Nav rather than keep an earlier copy.
        /// </summary>
        protected System.Web.UI.WebControls.TreeView Nav;

        private bool _displayRoot = true;
        /// <summary>
        /// Either setter, DisplayRoot or ShowRoot, sets this flag. While it is false, buildTree
        /// reads "CategoryTree.DisplayRoot" from configuration, which defaults to false. A ShowRoot
        /// or DisplayRoot token still overrides the property.
        /// </summary>
        private bool _rootOverriden = false;

        public bool DisplayRoot
        {
            get
            {
                return _displayRoot;
            }

            set
            {
                _rootOverriden = true;
                _displayRoot = value;
            }
        }

        /// <summary>
        /// Alias of DisplayRoot that writes the same two fields, so whichever setter runs last
        /// decides the value.
        /// </summary>
        public bool ShowRoot
        {
            get
            {
                return _displayRoot;
            }

            set
            {
                _rootOverriden = true;
                _displayRoot = value;
            }
        }

        /// <summary>
        /// preRender recognises "current", "main", "all" and "none". The property value is compared
        /// case-sensitively, while an Expand token is lowercased first. Any other value leaves the
        /// expansion that buildTree produced.
        /// </summary>
        private string _expand = "current";

        /// <summary>
        /// int.MinValue is the "not yet resolved" marker. If the property was not set, buildTree
        /// replaces it with the StartLevel token, or else with "CategoryTree.StartLevel" from
        /// configuration (default 0).
        /// </summary>
        private int _startLevel = int.MinValue;
        /// <summary>
        /// When true, the StartLevel token and the configuration value are both ignored.
        /// </summary>
        private bool _startLevelOverriden = false;

        public int StartLevel
        {
            get
            {
                return _startLevel;
            }

            set
            {
                _startLevelOverriden = true;
                _startLevel = value;
            }
        }

        /// <summary>
        /// int.MaxValue is the "not yet resolved" marker. buildTree takes the EndLevel token or
        /// "CategoryTree.EndLevel" from configuration, and falls back to 999999 when either fails
        /// to parse.
        /// </summary>
        private int _endLevel = int.MaxValue;
        private bool _endLevelOverriden = false;

        public int EndLevel
        {
            get
            {
                return _endLevel;
            }

            set
            {
                _endLevelOverriden = true;
                _endLevel = value;
            }
        }

        /// <summary>
        /// Group attribute shown as node text. When it is empty on a group, GroupName is used
        /// instead. A PreferedDisplayAttr or PreferredDisplayAttr token is applied on top of it.
        /// </summary>
        private string _preferredDisplayAttr = "GroupName";

        public string PreferredDisplayAttr
        {
            get
            {
                return _preferredDisplayAttr;
            }

            set
            {
                _preferredDisplayAttr = value;
            }
        }

        /// <summary>
        /// When a subclass returns true, OnLoad binds Nav to the XML from getTreeXml instead of
        /// calling buildTree.
        /// </summary>
        protected virtual bool useXmlBinding
        {
            get { return false; }
        }

        public string Expand
        {
            get
            {
                return _expand;
            }

            set
            {
                _expand = value;
            }
        }

        /// <summary>
        /// The swap is done during Init so the new tree takes the old tree's slot before loading
        /// and rendering. Nothing changes when no token is set.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            startWatcher();
            FunctionName = "CategoryTree";
            if (tokenInfo != null)
            {
                // Without a TreeType token, type "2" is used. Type "1", or any value not listed
                // below, keeps the designer Nav and applies none of the token settings after the
                // switch.
                string treeType = "2";
                if (tokenInfo.HasProperty("TreeType"))
                    treeType = tokenInfo.GetPropertyValue("TreeType");
                bool hasCCSS = tokenInfo.HasProperty("CssClassPrefix");
                // Read unconditionally; for types 2 to 10 it is replaced by the "TreeTypeN-"
                // default only when the token has no CssClassPrefix property.
                string cssClass = tokenInfo.GetPropertyValue("CssClassPrefix");
                System.Web.UI.WebControls.TreeView old = this.Nav;
                FENDANIA.Portal.Controls.TreeView tview = null;
                switch (treeType)
                {
                    case "1":
                        // default Nav from designer
                        break;
                    case "2":
                        tview = new FENDANIA.Portal.Controls.TreeView2();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType2-";
                        break;
                    case "3":
                        tview = new FENDANIA.Portal.Controls.TreeView3();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType3-";
                        break;
                    case "4":
                        tview = new FENDANIA.Portal.Controls.TreeView4();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType4-";
                        break;
                    case "5":
                        tview = new FENDANIA.Portal.Controls.TreeView5();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType5-";
                        break;
                    case "6":
                        tview = new FENDANIA.Portal.Controls.TreeView6();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType6-";
                        break;
                    case "7":
                        tview = new FENDANIA.Portal.Controls.TreeView7();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType7-";
                        break;
                    case "8":
                        tview = new FENDANIA.Portal.Controls.TreeView8();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType8-";
                        break;
                    case "9":
                        tview = new FENDANIA.Portal.Controls.TreeView9();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType9-";
                        break;
                    case "10":
                        tview = new FENDANIA.Portal.Controls.TreeView10();
                        this.Nav = tview;
                        if (!hasCCSS)
                            cssClass = "TreeType10-";
                        break;
                }
                if (tview != null)
                {
                    tview.TokenInfo = tokenInfo;

                    // The new tree is inserted at the old tree's index and the old one is then
                    // removed, which keeps its position among siblings. With no old tree, it is
                    // appended to this control.
                    if (old != null)
                    {
                        int index = old.Parent.Controls.IndexOf(old);
                        old.Parent.Controls.AddAt(index, tview);
                        old.Parent.Controls.Remove(old);
                    }
                    else
                    {
                        Controls.Add(tview);
                    }

                    // int.Parse throws on a non-numeric value, so the token must hold an integer.
                    if (tokenInfo.HasProperty("ExpandLevelsCount"))
                        tview.ExpandLevelsCount =
                            int.Parse(tokenInfo.GetPropertyValue("ExpandLevelsCount"));
                    if (tokenInfo.HasProperty("ExpandMarkPosition"))
                    {
                        string v = tokenInfo.GetPropertyValue("ExpandMarkPosition");
                        // "left" and "right" are normalised case-insensitively to the enum member
                        // spelling. Any other text goes to Enum.Parse unchanged, which is
                        // case-sensitive and throws on unknown names.
                        if ("left".Equals(v, StringComparison.InvariantCultureIgnoreCase))
                            v = "Left";
                        else if ("right".Equals(v, StringComparison.InvariantCultureIgnoreCase))
                            v = "Right";
                        tview.ExpandMarkPosition =
                            (FENDANIA.Portal.Controls.ExpandMarkPosition)Enum.Parse(typeof(FENDANIA.Portal.Controls.ExpandMarkPosition), v);
                    }
                    // An empty prefix, from the token with no TreeType default, is not assigned,
                    // so the tree keeps its own prefix.
                    if (!string.IsNullOrEmpty(cssClass))
                        tview.CssClassPrefix = cssClass;
                }
            }
            base.OnInit(e);
            stopWatcher();
        }

        protected override void OnLoad(EventArgs e)
        {
            startWatcher();
            base.OnLoad(e);
            // Nodes are built on the first request, or on every request when Nav keeps no view
            // state. Otherwise the postback restores them from view state.
            if (!IsPostBack || !Nav.EnableViewState)
            {
                if (useXmlBinding)
                {
                    string xml = getTreeXml();
                    XmlDataSource data = new XmlDataSource();
                    data.Data = xml;
                    TreeNodeBinding binding = new TreeNodeBinding();
                    binding.DataMember = "Group";
                    binding.TextField = "Name";
                    binding.ValueField = "InternalID";
                    // Only the first level below the synthetic root starts expanded in the
                    // XML-bound tree.
                    Nav.ExpandDepth = 1;
                    Nav.DataSource = data;
                    Nav.DataBindings.Add(binding);
                    Nav.DataBind();
                }
                else
                {
                    buildTree(Nav);
                }
            }
            // Attached on every request, including postbacks, because handlers are not persisted;
            // that is how a node click reaches selectedNodeChanged.
            Nav.SelectedNodeChanged += selectedNodeChanged;
            stopWatcher();
        }

        protected override void preRender(EventArgs e)
        {
            startWatcher();
            // An Expand token wins over the property. It is lowercased, so "ALL" and "all" behave
            // the same.
            string expand = Expand;
            if (tokenInfo != null)
            {
                if (tokenInfo.HasProperty("ImageSet"))
                    Nav.ImageSet = (TreeViewImageSet)Enum.Parse(typeof(TreeViewImageSet), tokenInfo.GetPropertyValue("ImageSet"));
                if (tokenInfo.HasProperty("Expand"))
                    expand = tokenInfo.GetPropertyValue("Expand").ToLowerInvariant();
            }

            // When no group is selected, nothing is expanded here. When a selected group's path
            // cannot be resolved, the mode falls through to "main" below.
            if ("current".Equals(expand))
            {
                string selected = ShopController.GoodsGroups.GetSelectedGoodsGroup();
                if (selected != null)
                {
                    // find goods group in category tree to expand it
                    IQIGoodsGroup[] tail = null;
                    // tail is fullPath to expanded node
                    long ic;
                    int u;
                    // GetFullGroupsPath is called only when the selected value splits into IC and
                    // U. A failed split leaves tail null and therefore switches to "main".
                    if (PortalUtils.SplitICU(selected, out ic, out u))
                    {
                        tail = ShopController.GoodsGroups.Controller.GetFullGroupsPath(ic, u);
                    }
                    if (tail != null)
                    {
                        expandGroups(tail);
                    }
                    else
                    {
                        expand = "main";
                    }
                }
            }

            // "main" acts only when the token names a Goods entity. The returned flag of SplitICU
            // is not checked, and the goods' primary group path is expanded.
            if ("main".Equals(expand))
            {
                if (tokenInfo != null)
                {
                    if(tokenInfo.HasProperty("Goods"))
                    {
                        string icu = tokenInfo.GetPropertyValue("Goods", true);
                        long ic;
                        int u;
                        PortalUtils.SplitICU(icu, out ic, out u);
                        IQIGoods goods = PortalController.Entity.GetEntityByICU<IGoods>(ic, u) as IQIGoods;

                        IQIGoodsGroup[] tail = ShopController.GoodsGroups.Controller.GetPrimaryFullGroupsPath(goods);
                        expandGroups(tail);
                    }
                }
            }
            else if ("all".Equals(expand))
            {
                this.Nav.ExpandAll();
            }
            else if ("none".Equals(expand))
            {
                this.Nav.CollapseAll();
            }
            // The watcher is stopped before base.preRender runs, so the base class's work is not
            // measured inside this span.
            stopWatcher();
            base.preRender(e);

        }

        /// <summary>
        /// groups is a top-down path. Example: for path [1_0, 5_1, 7_1] with no root displayed,
        /// FindNode("1_0") finds nothing at top level, "5_1" is a top-level value, so the collected
        /// path is "5_1/7_1". That node is selected and it and every ancestor are expanded.
        /// </summary>
        protected void expandGroups(IQIGoodsGroup[] groups)
        {
            if (groups != null && groups.Length > 0)
            {
                bool found = false;
                // go from top, searching for first item of goods group path that is represented by node
                // collect path of members into list
                List<string> pathMembers = new List<string>(groups.Length);
                for (int i = 0; i < groups.Length; i++)
                {
                    IQIGoodsGroup g = groups[i];
                    string id = string.Format("{0}_{1}", g.IC, g.U);
                    // Only the first member to be found has to match a top-level node value. Once
                    // it matches, every later member is appended without a check, and the joined
                    // value path is verified as a whole below.
                    if (!found)
                    {
                        TreeNode tNode = Nav.FindNode(id);
                        if (tNode != null)
                            found = true;
                        else
                            continue;
                    }
                    pathMembers.Add(id);
                }

                // "/" must match Nav.PathSeparator for the value path lookup to succeed.
                string pathMemberid = string.Join("/", pathMembers.ToArray());
                TreeNode node = Nav.FindNode(pathMemberid);
                if (node != null)
                    node.Select();
                // expand only matching nodes
                while (node != null)
                {
                    node.Expand();
                    node = node.Parent;
                }
            }
        }

        /// <summary>
        /// Request's indexer looks the key up across the request collections, not only the query
        /// string. An empty or missing value falls back to the shop's default group.
        /// </summary>
        protected virtual string getGoodsGroup()
        {
            string retVal = Request["GoodsGroup"];
            if (string.IsNullOrEmpty(retVal))
                retVal = getDefaultGoodsGroup();

            return retVal;
        }

        /// <summary>
        /// Returns the value path cached in the ticket items. It recomputes the path when a group
        /// is requested and either nothing is cached or the requested group differs from the
        /// currently selected one. The result can be null when no group is requested or no node
        /// matches.
        /// </summary>
        protected string checkGoodsGroup()
        {
            string currentValuePath = PortalController.GetTicket().Items["System.SelectedGoodsGroupValuePath"] as string;
            string selectedGoodsGroup = ShopController.GoodsGroups.GetSelectedGoodsGroup();
            if (!string.IsNullOrEmpty(getGoodsGroup()))
            {
                if (string.IsNullOrEmpty(currentValuePath) ||
                    (!string.IsNullOrEmpty(selectedGoodsGroup) && !getGoodsGroup().Equals(selectedGoodsGroup))
                    )
                {
                    currentValuePath = getSelectedGoodsGroup();
                    PortalController.GetTicket().Items["System.SelectedGoodsGroupValuePath"] = currentValuePath;
                }
            }
            return currentValuePath;
        }

        /// <summary>
        /// Both ticket keys are removed before the search, so a failed lookup leaves no stale value
        /// path behind.
        /// </summary>
        protected virtual string getSelectedGoodsGroup()
        {
            if (string.IsNullOrEmpty(getGoodsGroup()))
                return null;

            IDictionary items = PortalController.GetTicket().Items;
            items.Remove("System.SelectedGoodsGroupValuePath");
            items.Remove("System.SelectedGoodsGroupPaths");

            // find node and save its valuepath
            string value = getGoodsGroup();
            TreeNode node;
            if (Nav.Nodes.Count < 1)
                return null;

            if (Nav.Nodes.Count > 0)
            {
                // Starting from the first top-level node, findNode checks that node and then walks
                // every top-level node and its descendants.
                node = findNode(Nav.Nodes, Nav.Nodes[0], value);
                if (node != null)
                    return node.ValuePath;
            }
            return null;
        }

        /// <summary>
        /// Depth-first, pre-order search comparing node values, which have the form "IC_U". node is
        /// checked first, then each entry of nodes is searched together with its own children. node
        /// must not be null. The first match in document order is returned.
        /// </summary>
        internal TreeNode findNode(TreeNodeCollection nodes, TreeNode node, string value)
        {

            if (node.Value == value)
                return node;
            for (int i = 0; i < nodes.Count; i++)
            {
                TreeNode found = findNode(nodes[i].ChildNodes, nodes[i], value);
                if (found != null)
                    return found;
            }

            return null;
        }


        protected virtual void buildTree(TreeView treeView)
        {
            // An empty SkipLinkText stops the TreeView from rendering its accessibility skip link.
            treeView.SkipLinkText = "";
            IGoodsGroup[] groups = ShopController.GoodsGroups.Controller.AllGroups;
            // if there are no groups, no tree may be build
            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(groups))
                return;

            FENDANIA.Portal.Controls.TreeNode rootNode = null;
            bool displayRoot;
            // Root visibility resolves as follows: the ShowRoot token, then the DisplayRoot token,
            // then the property if it was set, then configuration.
            if (_rootOverriden)
            {
                displayRoot = _displayRoot;
            }
            else
            {
                displayRoot = TELVINIA.Utils.Tools.StringToBool(
                PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.DisplayRoot", "false"));
            }
            if (tokenInfo != null)
            {
                if (tokenInfo.HasProperty("ShowRoot"))
                    displayRoot =
                        TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("ShowRoot"));
                else if (tokenInfo.HasProperty("DisplayRoot"))
                    displayRoot =
                        TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayRoot"));
            }
            // use if _startLevelOverriden is false
            if (!_startLevelOverriden)
            {
                if (tokenInfo != null)
                    if (tokenInfo.HasProperty("StartLevel"))
                        if (!int.TryParse(tokenInfo.GetPropertyValue("StartLevel"), out _startLevel))
                            _startLevel = 0;

                if (_startLevel == int.MinValue)
                {
                    if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null,
                                    "CategoryTree.StartLevel", "0"), out _startLevel))
                        _startLevel = 0;
                }
            }
            // use if  _endLevelOverriden is false 
            if (!_endLevelOverriden)
            {
                if (tokenInfo != null)
                    if (tokenInfo.HasProperty("EndLevel"))
                        if (!int.TryParse(tokenInfo.GetPropertyValue("EndLevel"), out _endLevel))
                            _endLevel = 999999;

                if (_endLevel == int.MaxValue)
                {
                    if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null,
                                    "CategoryTree.EndLevel", "999999"), out _endLevel))
                        _endLevel = 999999;
                }

            }
            // A RootIC/RootU token pair replaces the shop root only when both numbers parse and a
            // group with that IC and U exists.
            IQIGoodsGroup root = ShopController.GoodsGroups.Controller.GetRoot();
            if (tokenInfo != null)
            {
                if (tokenInfo.HasProperty("RootIC"))
                {
                    long ic;
                    int u;
                    if (long.TryParse(tokenInfo.GetPropertyValue("RootIC", true), out ic) &&
                            int.TryParse(tokenInfo.GetPropertyValue("RootU", true), out u))
                    {
                        IQIGoodsGroup rg = ShopController.GoodsGroups.Controller.GetGroup(ic, u);
                        if (rg != null)
                            root = rg;
                    }
                }
            }

            // A root node is built only when the tree starts at level 0 or below. Any positive
            // StartLevel hides the root regardless of displayRoot.
            if (displayRoot && _startLevel <= 0)
            {
                if (root == null)
                {
                    // Without a shop root, a synthetic node with value "0_0" and localised caption
                    // stands in for it. Either accepted SetClassNodeID form adds the same "
                    // id_0_0" class.
                    rootNode = new FENDANIA.Portal.Controls.TreeNode(PortalController.Globalization.GetText("Text.GoodsGroups", "Skupiny zboží"), "0_0");
                    if (_setClassNodeID != null)
                    {
                        if (_setClassNodeID.Equals("GoodsGroupID", StringComparison.InvariantCultureIgnoreCase))
                            rootNode.CssClass += " id_0_0";
                        else if (TELVINIA.Utils.Tools.StringToBool(_setClassNodeID))
                            rootNode.CssClass += " id_0_0";
                    }
                }
                else
                {
                    string displayValue = root.IsPropertyEmpty(_preferredDisplayAttr) ? root.GroupName : root[_preferredDisplayAttr].ToString();
                    if (tokenInfo != null && (tokenInfo.HasProperty("PreferedDisplayAttr") || tokenInfo.HasProperty("PreferredDisplayAttr")))
                    {
                        // The misspelled token name is tried first, and the other spelling is used
                        // only when the first yields null. A null attribute value keeps the text
                        // chosen above.
                        object attrValue = root[
                            tokenInfo.GetPropertyValue("PreferedDisplayAttr") ?? tokenInfo.GetPropertyValue("PreferredDisplayAttr")];
                        if (attrValue != null)
                            displayValue = attrValue.ToString();
                    }

                    rootNode = new FENDANIA.Portal.Controls.TreeNode(displayValue, string.Format("{0}_{1}", root.IC, root.U));
                    rootNode.ToolTip = displayValue;
                    rootNode.NavigateUrl = string.Format("~/{0}", ShopUtils.CreateGroupLink(root, false));
                    if (_setClassNodeID != null)
                    {
                        if (_setClassNodeID.Equals("GoodsGroupID", StringComparison.InvariantCultureIgnoreCase))
                            rootNode.CssClass += string.Format(" id_{0}_{1}", root.GoodsGroupIC, root.GoodsGroupU);
                        else if (TELVINIA.Utils.Tools.StringToBool(_setClassNodeID))
                            rootNode.CssClass += string.Format(" id_{0}_{1}", root.IC, root.U);
                    }
                }
            }
            // Children of the root, or of IC 0/U 0 when there is none, start at level 1. They go
            // under rootNode when it exists, otherwise straight into treeView. rootNode is
            // attached only after its subtree is complete.
            buildTreeNode(treeView, rootNode, groups, root != null ? root.IC : 0, root != null ? root.U : 0, 1);
            if (rootNode != null)
                treeView.Nodes.Add(rootNode);

            bool expandedFromTokenIsSet = false;

            if (tokenInfo != null)
            {

                string expandedLevelListToken = "ExpandedLevelList";
                if (tokenInfo.HasProperty(expandedLevelListToken))
                {

                    expandedFromTokenIsSet = true;
                    // A list such as "0, 2" expands nodes at depth 0 and 2 and collapses all
                    // others. Empty entries are dropped, but a non-numeric entry makes int.Parse
                    // throw.
                    string[] strList = tokenInfo.GetPropertyValue(expandedLevelListToken).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    int[] elList = new int[strList.Length];

                    for (int i = 0; i < strList.Length; i++)
                    {
                        elList[i] = int.Parse(strList[i].Trim());
                    }

                    nodesIterator(treeView.Nodes, treeNode =>
                    {
                        int depth = treeNode.Depth;
                        if (Array.IndexOf(elList, depth) > -1)
                            treeNode.Expanded = true;
                        else
                            treeNode.Expanded = false;
                    });
                }
            }

            // Without a level list, a tree with exactly one top-level node, typically the root,
            // shows its first level opened.
            if (!expandedFromTokenIsSet && treeView.Nodes.Count == 1)
                treeView.Nodes[0].Expanded = true;
        }

        /// <summary>
        /// Pre-order walk: the action runs on a node before any of its descendants.
        /// </summary>
        private void nodesIterator(System.Web.UI.WebControls.TreeNodeCollection nodes, Action<System.Web.UI.WebControls.TreeNode> action)
        {
            if (nodes == null || nodes.Count == 0)
                return;
            for (int i = 0; i < nodes.Count; i++)
            {
                System.Web.UI.WebControls.TreeNode current = nodes[i];
                action.Invoke(current);
                nodesIterator(current.ChildNodes, action);
            }
        }

        /// <summary>
        /// Sets Expanded to true exactly for nodes whose depth appears in elList, visiting in
        /// pre-order like the lambda in buildTree.
        /// </summary>
        private void setExpandLevels(System.Web.UI.WebControls.TreeNodeCollection nodes, int[] elList)
        {
            if (nodes == null || nodes.Count == 0)
                return;
            for (int i = 0; i < nodes.Count; i++)
            {
                System.Web.UI.WebControls.TreeNode current = nodes[i];
                int level = current.Depth;
                if (Array.IndexOf(elList, level) > -1)
                    current.Expanded = true;
                else
                    current.Expanded = false;
                setExpandLevels(current.ChildNodes, elList);
            }
        }

        /// <summary>
        /// For each parent, the whole groups array is scanned for children whose ParentIC/ParentU
        /// match, so siblings keep their array order. level counts from 1 for the root's children.
        /// </summary>
        private void buildTreeNode(TreeView treeView, System.Web.UI.WebControls.TreeNode parentNode, IGoodsGroup[] groups, long parentIC, int parentU, int level)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                IQIGoodsGroup grp = groups[i] as IQIGoodsGroup;
                if (grp.ParentIC.Equals(parentIC) && grp.ParentU.Equals(parentU))
                {
                    FENDANIA.Portal.TemplateHelper th = null;
                    if (tokenInfo != null)
                    {
                        // A template helper is created per group only when a token exists. It
                        // exposes the group as "GoodsGroup" to the AddItemClassIf expression
                        // below.
                        th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                        th.AddEntity("GoodsGroup", grp);
                    }
                    string displayValue = grp.IsPropertyEmpty(_preferredDisplayAttr) ? grp.GroupName : grp[_preferredDisplayAttr].ToString();
                    if (tokenInfo != null && (tokenInfo.HasProperty("PreferedDisplayAttr") || tokenInfo.HasProperty("PreferredDisplayAttr")))
                    {
                        object attrValue =
                            grp[tokenInfo.GetPropertyValue("PreferedDisplayAttr") ?? tokenInfo.GetPropertyValue("PreferredDisplayAttr")];
                        if (attrValue != null)
                            displayValue = attrValue.ToString();
                    }

                    FENDANIA.Portal.Controls.TreeNode node =
                        new FENDANIA.Portal.Controls.TreeNode(displayValue, string.Format("{0}_{1}", grp.IC, grp.U));

                    if (_setClassNodeID != null)
                    {
                        // "GoodsGroupID" adds a class from GoodsGroupIC/GoodsGroupU. Any other
                        // value that StringToBool treats as true uses IC/U instead.
                        if (_setClassNodeID.Equals("GoodsGroupID", StringComparison.InvariantCultureIgnoreCase))
                            node.CssClass += string.Format(" id_{0}_{1}", grp.GoodsGroupIC, grp.GoodsGroupU);
                        else if (TELVINIA.Utils.Tools.StringToBool(_setClassNodeID))
                            node.CssClass += string.Format(" id_{0}_{1}", grp.IC, grp.U);
                    }

                    node.ToolTip = displayValue;
                    if (tokenInfo != null)
                    {
                        if (tokenInfo.HasProperty("AddItemClass"))
                        {
                            bool exec = true;
                            if (tokenInfo.HasProperty("AddItemClassIf"))
                            {
                                object execResult = th.EvaluateExpression(tokenInfo, "AddItemClassIf");
                                // The extra class is added only when the expression yields the
                                // boolean true; any other result, including null, suppresses it.
                                exec = execResult is bool && (bool)execResult;
                            }

                            if (exec)
                            {
                                string val = tokenInfo.GetPropertyValue("AddItemClass", true);
                                if (!string.IsNullOrEmpty(val))
                                    node.CssClass = node.CssClass + " " + val;
                            }
                        }
                    }
                    node.NavigateUrl = string.Format("~/{0}", ShopUtils.CreateGroupLink(grp, false));
                    node.Expanded = false;
                    // Levels above StartLevel are skipped, and their children are promoted.
                    // Example: with StartLevel 2, each level-1 group is built but discarded, and
                    // its children are built with a null parent, so they become top-level nodes.
                    if (_startLevel > 0 && level < _startLevel)
                    {
                        buildTreeNode(treeView, null, groups, grp.IC, grp.U, level + 1);
                    }
                    else
                    {
                        // Nodes deeper than EndLevel are neither added nor recursed into. Example:
                        // with EndLevel 2, level-2 nodes are added, their level-3 children are
                        // rejected, and no deeper search follows.
                        if (level <= _endLevel)
                        {
                            // The subtree is filled before the node is attached, so a node is
                            // added to its parent already complete.
                            buildTreeNode(treeView, node, groups, grp.IC, grp.U, level + 1);
                            // add child node
                            if (parentNode == null)
                            {
                                treeView.Nodes.Add(node);
                            }
                            else
                                parentNode.ChildNodes.Add(node);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups are fetched sorted by parent IC, parent U and Order, so siblings appear in their
        /// Order sequence. All of them sit under a synthetic root Group element with Id "0_0" and a
        /// localised name.
        /// </summary>
        protected virtual string getTreeXml()
        {
            IGoodsGroup[] groups = EntityHelper.GetEntities<IGoodsGroup>(null, "#[ParentGroupIC], [ParentGroupU], [Order]#", int.MaxValue);
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("<Group Name=\"{0}\" Id=\"{1}\">", PortalController.Globalization.GetText("Text.GoodsGroups", "Skupiny zboží"), "0_0");
            buildXmlTree(groups, sb, 0, 0);
            sb.Append("</Group>");
            return sb.ToString();
        }

        /// <summary>
        /// Emits nested Group elements whose nesting mirrors ParentIC/ParentU, starting from the
        /// parent pair passed in. The display text follows the same attribute rules as the rendered
        /// tree.
        /// </summary>
        private void buildXmlTree(IGoodsGroup[] groups, StringBuilder sb, long parentIC, int parentU)
        {
            for (int i = 0; i < groups.Length; i++)
            {
                IQIGoodsGroup grp = groups[i] as IQIGoodsGroup;
                if (grp.ParentIC.Equals(parentIC) && grp.ParentU.Equals(parentU))
                {
                    string displayValue = grp.IsPropertyEmpty(_preferredDisplayAttr) ? grp.GroupName : grp[_preferredDisplayAttr].ToString();
                    if (tokenInfo != null && (tokenInfo.HasProperty("PreferedDisplayAttr") || tokenInfo.HasProperty("PreferredDisplayAttr")))
                    {
                        object attrValue =
                            grp[tokenInfo.GetPropertyValue("PreferedDisplayAttr") ?? tokenInfo.GetPropertyValue("PreferredDisplayAttr")];
                        if (attrValue != null)
                            displayValue = attrValue.ToString();
                    }
                    sb.AppendFormat("<Group Name=\"{0}\" Id=\"{1}_{2}\">", displayValue, grp.IC, grp.U);
                    buildXmlTree(groups, sb, grp.IC, grp.U);
                    sb.Append("</Group>");
                }
            }
        }

        /// <summary>
        /// Records the clicked node's value path, replacing both ticket keys, and passes its "IC_U"
        /// value as the selected group. It then redirects to that group's link, so nothing after
        /// the redirect is rendered for this request.
        /// </summary>
        protected virtual void selectedNodeChanged(object sender, EventArgs e)
        {
            TreeView nav = sender as TreeView;
            if (nav.SelectedNode != null)
            {
                TreeNode node = nav.SelectedNode;
                // save ValuePath string of node, which representes selected goods group
                IDictionary items = PortalController.GetTicket().Items;
                items.Remove("System.SelectedGoodsGroupValuePath");
                items.Remove("System.SelectedGoodsGroupPaths");
                items["System.SelectedGoodsGroupValuePath"] = node.ValuePath;
                ShopController.GoodsGroups.SetSelectedGoodsGroup(node.Value);
                // redirect to group
                PortalController.Navigation.Redirect(ShopUtils.CreateGroupLink(ShopController.GoodsGroups.GetGroup(node.Value), false));
            }
        }

        protected virtual string getDefaultGoodsGroup()
        {
            return ShopController.GoodsGroups.GetDefaultGoodsGroup();
        }

        #region ITokenAware Members

        /// <summary>
        /// Copies the token to Nav when it is already a portal TreeView. A tree created later in
        /// OnInit receives the token there instead. SetClassNodeID is captured here for buildTree
        /// and buildTreeNode.
        /// </summary>
        public virtual void SetToken(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            this.tokenInfo = tokenInfo;
            FENDANIA.Portal.Controls.TreeView tinfo = this.Nav as FENDANIA.Portal.Controls.TreeView;

            if (tinfo != null)
                tinfo.TokenInfo = tokenInfo;

            if (tokenInfo != null && tokenInfo.HasProperty("SetClassNodeID"))
            {
                _setClassNodeID = tokenInfo.GetPropertyValue("SetClassNodeID");
            }

        }
        /// <summary>
        /// null means no id class is added to any node.
        /// </summary>
        private string _setClassNodeID = null;
        #endregion
    }
}
