/*
 * Renders the publish post-group hierarchy as a navigation tree. OnInit may replace the declared
 * Nav tree with a portal tree variant chosen by the token's TreeType. OnLoad fills the tree on the
 * first request, or on every request when view state is off, either from generated XML or by
 * recursively building nodes from the flat group list. preRender selects and expands the path to
 * the selected group or to a token post. Selecting a node stores its value path in the ticket
 * items and redirects. Values set through properties or the token take precedence over
 * configuration defaults.
 */
using TELVINIA.Utils;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Publish;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TreeView = System.Web.UI.WebControls.TreeView;
using TreeNode = System.Web.UI.WebControls.TreeNode;

namespace FENDANIA.Publish.Controls
{
    public class PostCategoryTree : QIUserControl, ITokenAware
	{
        protected TreeView Nav;

        private bool _displayRoot = true;
        /// <summary>
        /// Set by both the DisplayRoot and ShowRoot setters; when true, buildTree uses _displayRoot
        /// instead of the configuration value.
        /// </summary>
        private bool _rootOverriden = false;
        private string _expand = "current";
        /// <summary>
        /// int.MinValue marks "not set", so buildTree then reads the token and then the
        /// configuration.
        /// </summary>
        private int _startLevel = int.MinValue;
        private bool _startLevelOverriden = false;
        /// <summary>
        /// int.MaxValue marks "not set", in the same way as _startLevel.
        /// </summary>
        private int _endLevel = int.MaxValue;
        private bool _endLevelOverriden = false;
        private string _preferredDisplayAttr = "GroupName";
        /// <summary>
        /// Raw token text from SetToken; null means the token gave no value, otherwise
        /// Tools.StringToBool decides whether node CSS classes get an " id_IC_U" suffix.
        /// </summary>
        private string _setClassNodeID = null;

        #region Properties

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
        /// Shares the backing field and override flag with DisplayRoot.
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
        public int StartLevel
        {
            get
            {
                return _startLevel;
            }
            // Marking the override makes buildTree skip the token and configuration lookups for
            // the start level.
            set
            {
                _startLevelOverriden = true;
                _startLevel = value;
            }
        }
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
        /// When true, OnLoad binds the tree to getTreeXml instead of calling buildTree; here it
        /// returns false, and an override can switch the path.
        /// </summary>
        protected virtual bool useXmlBinding
        {
            get
            {
                return false;
            }
        }
		/// <summary>
		/// Default mode for preRender: "current", "main", "all" or "none". A token Expand value
		/// replaces it and is lowercased; this property's value is compared as given.
		/// </summary>
		public string Expand
		{
			get { return _expand; }
			set { _expand = value; }
		}
		#endregion

        /// <summary>
        /// Access depends solely on the AllowPublishPosts configuration value; throwException is
        /// not used.
        /// </summary>
        protected override bool checkFunctionAccessRights(bool throwException)
        {
            return Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"));
        }

        protected override void OnInit(EventArgs e)
        {
            FunctionName = "PostCategoryTree";
            if (tokenInfo != null)
            {
                // With no TreeType in the token, variant "2" is used; "1" and unknown values keep
                // the declared Nav.
                string treeType = "2";
                if (tokenInfo.HasProperty("TreeType"))
                    treeType = tokenInfo.GetPropertyValue("TreeType");

                bool hasPrefix = tokenInfo.HasProperty("CssClassPrefix");
                // Read even when absent, but used only when hasPrefix is true; otherwise each
                // variant sets its own default, e.g. TreeType 3 gives "TreeType3-".
                string cssClassPrefix = tokenInfo.GetPropertyValue("CssClassPrefix");

                var oldTreeView = this.Nav;
                FENDANIA.Portal.Controls.TreeView treeView = null;
                switch (treeType)
                {
                    case "1": break;
                    case "2":
                        treeView = new FENDANIA.Portal.Controls.TreeView2();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType2-";
                        break;
                    case "3":
                        treeView = new FENDANIA.Portal.Controls.TreeView3();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType3-";
                        break;
                    case "4":
                        treeView = new FENDANIA.Portal.Controls.TreeView4();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType4-";
                        break;
                    case "5":
                        treeView = new FENDANIA.Portal.Controls.TreeView5();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType5-";
                        break;
                    case "6":
                        treeView = new FENDANIA.Portal.Controls.TreeView6();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType6-";
                        break;
                    case "7":
                        treeView = new FENDANIA.Portal.Controls.TreeView7();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType7-";
                        break;
                    case "8":
                        treeView = new FENDANIA.Portal.Controls.TreeView8();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType8-";
                        break;
                    case "9":
                        treeView = new FENDANIA.Portal.Controls.TreeView9();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType9-";
                        break;
                    case "10":
                        treeView = new FENDANIA.Portal.Controls.TreeView10();
                        this.Nav = treeView;
                        if (!hasPrefix)
                            cssClassPrefix = "TreeType10-";
                        break;
                    default: break;
                }

                if (treeView != null)
                {
                    treeView.TokenInfo = tokenInfo;
                    if (oldTreeView != null)
                    {
                        // The replacement is inserted at the old tree's index before the old one
                        // is removed, so its position among the parent's controls is kept; the old
                        // tree must have a parent here.
                        int pos = oldTreeView.Parent.Controls.IndexOf(oldTreeView);
                        oldTreeView.Parent.Controls.AddAt(pos, treeView);
                        oldTreeView.Parent.Controls.Remove(oldTreeView);
                    }
                    else
                    {
                        // Without a declared tree, the new one is appended to this control.
                        Controls.Add(treeView);
                    }

                    if (tokenInfo.HasProperty("ExpandLevelsCount"))
                        treeView.ExpandLevelsCount = int.Parse(tokenInfo.GetPropertyValue("ExpandLevelsCount"));
                    if (tokenInfo.HasProperty("ExpandMarkPosition"))
                    {
                        var expandPosition = tokenInfo.GetPropertyValue("ExpandMarkPosition");
                        // Normalizing case lets Enum.Parse, which is case-sensitive, accept "LEFT"
                        // or "right"; other text goes through unchanged and must match a member
                        // name exactly.
                        if ("left".Equals(expandPosition, StringComparison.InvariantCultureIgnoreCase))
                            expandPosition = "Left";
                        else if ("right".Equals(expandPosition, StringComparison.InvariantCultureIgnoreCase))
                            expandPosition = "Right";
                        treeView.ExpandMarkPosition = (ExpandMarkPosition)Enum.Parse(typeof(ExpandMarkPosition), expandPosition);
                    }
                    // An empty token prefix leaves the tree's own CssClassPrefix untouched.
                    if (!string.IsNullOrEmpty(cssClassPrefix))
                        treeView.CssClassPrefix = cssClassPrefix;
                }
            }
            base.OnInit(e);
        }
		protected override void OnLoad(EventArgs e)
		{
			DateTime startTime = System.DateTime.Now;
			base.OnLoad(e);
			// On a postback with view state enabled, the nodes come back from view state, so
			// rebuilding would duplicate them.
			if (!this.IsPostBack || !Nav.EnableViewState)
			{
                if (useXmlBinding)
                {
                    var treeXml = getTreeXml();
                    var dataSource = new XmlDataSource();
                    dataSource.Data = treeXml;
                    var bind = new TreeNodeBinding();
                    bind.DataMember = "Group";
                    bind.TextField = "Name";
                    bind.ValueField = "InternalID";
                    Nav.ExpandDepth = 1;
                    Nav.DataSource = dataSource;
                    Nav.DataBindings.Add(bind);
                    Nav.DataBind();
                }
                else
                {
                    buildTree(Nav);
                }
			}
			// Event handlers are not kept across requests, so the handler is attached on every
			// load.
			Nav.SelectedNodeChanged += selectedNodeChanged;

			DateTime endTime = System.DateTime.Now;
			// Elapsed load time is added to the page as an HTML comment through the page debug
			// info.
			string DebugFragment = String.Format("<!-- PostCategoryTree OnLoad, Total: {0}ms --> ", (endTime-startTime).TotalMilliseconds.ToString());
			PortalController.WebPage.AddPageDebugInfo(DebugFragment);

		}

		/// <summary>
		/// Resolves the expand mode, then acts on it. In "current" mode, a selected group value is
		/// split into IC and U and its full path expanded; if no path is found, it falls back to
		/// "main". With no selected group, nothing is expanded.
		/// </summary>
		protected override void preRender(EventArgs e)
		{
			string expand = Expand;

			if (tokenInfo != null && tokenInfo.HasProperty("ImageSet"))
				Nav.ImageSet = (TreeViewImageSet)Enum.Parse(typeof(TreeViewImageSet), tokenInfo.GetPropertyValue("ImageSet"));
			if (tokenInfo != null && tokenInfo.HasProperty("Expand")) expand = tokenInfo.GetPropertyValue("Expand").ToLowerInvariant();
			if ("current".Equals(expand))
			{
				string selectedGroupValue = PublishController.PostGroups.GetSelectedGroup();
				if (selectedGroupValue != null)
				{
					long selectedGroupIC;
					int selectedGroupU;
					PortalUtils.SplitICU(selectedGroupValue, out selectedGroupIC, out selectedGroupU);
					IQIPublishPostGroup[] groups = PublishController.PostGroups.Controller.GetFullGroupsPath(selectedGroupIC, selectedGroupU);
					if (groups != null)
					{
						expandGroups(groups);
					}
					else
					{
						expand = "main";
					}
				}
			}
			if ("main".Equals(expand))
			{
				// "main" expands the group path of the post given by the token's Post ICU; without
				// a Post property the tree is left as built.
				if (tokenInfo != null && tokenInfo.HasProperty("Post"))
				{
					string postICU = tokenInfo.GetPropertyValue("Post", true);
					long postIC;
					int postU;
					IQIPublishPost post;
					PortalUtils.SplitICU(postICU, out postIC, out postU);
					post = PortalController.Entity.GetEntityByICU<IQIPublishPost>(postIC, postU);
					IQIPublishPostGroup[] groups = PublishController.PostGroups.Controller.GetFullGroupsPath(post);
					expandGroups(groups);
				}
			}
			else if ("all".Equals(expand))
				Nav.ExpandAll();
			else if ("none".Equals(expand))
				Nav.CollapseAll();
            base.preRender(e);
		}

		/// <summary>
		/// Turns a group path into a tree ValuePath and selects that node. Leading groups are
		/// skipped until one matches a top-level node, because the tree may start below the real
		/// root. For example, with path 1_0, 5_0, 7_0 and a tree whose top node is 5_0, 1_0 is
		/// skipped and "5_0/7_0" is looked up. The found node and each of its ancestors are then
		/// expanded.
		/// </summary>
		protected void expandGroups(IQIPublishPostGroup[] groups)
		{
			if (groups != null && groups.Length > 0)
			{
				bool foundRoot = false;
				List<string> pathA = new List<string>(groups.Length);
				foreach (var g in groups)
				{
					string gValuePath = string.Format("{0}_{1}", g.IC, g.U);
					if (!foundRoot)
					{
						// A single-segment value path only matches a node in Nav.Nodes, so this
						// tests whether the group is shown at the top of the tree.
						var node1 = Nav.FindNode(gValuePath);
						if (node1 != null)
							foundRoot = true;
						else
							continue;
					}
					pathA.Add(gValuePath);
				}
				var path = string.Join("/", pathA.ToArray());
				var node = Nav.FindNode(path);
				if (node != null)
					node.Select();
				while (node != null)
				{
					node.Expand();
					node = node.Parent;
				}
			}
		}

		/// <summary>
		/// The request's PostGroup value wins; if it is empty, the configured default is used.
		/// </summary>
		protected virtual string getPostGroup()
		{
			string pg = Request["PostGroup"];
			if (string.IsNullOrEmpty(pg))
				pg = getDefaultPostGroup();
			return pg;
		}

		/// <summary>
		/// Returns the cached value path from the ticket. It recomputes and stores the path when
		/// the request names a group and either nothing is cached or the request group differs from
		/// the currently selected one. The stored result may be null.
		/// </summary>
		protected string checkPostGroup()
		{
			string pgVal = PortalController.GetTicket().Items["System.SelectedPostGroupValuePath"] as string;
			string currentPG = PublishController.PostGroups.GetSelectedGroup();
			if (!String.IsNullOrEmpty(getPostGroup()))
			{
				if (String.IsNullOrEmpty(pgVal) || (!String.IsNullOrEmpty(currentPG) && !getPostGroup().Equals(currentPG)))
				{
					pgVal = getSelectedPostGroup();
					PortalController.GetTicket().Items["System.SelectedPostGroupValuePath"] = pgVal;
				}
			}
			return pgVal;
		}

		protected virtual string getSelectedPostGroup()
		{
            if (String.IsNullOrEmpty(getPostGroup()))
                return null;

			// Both ticket keys are cleared before searching, so a stale path is gone even if no
			// node matches.
			var items = PortalController.GetTicket().Items; items.Remove("System.SelectedPostGroupValuePath");
			items.Remove("System.SelectedPostGroupPaths");

			string groupVal = getPostGroup();

			if (Nav.Nodes.Count > 0)
			{
				// findNode checks the first top node, then searches every top node with its
				// subtree.
				var node = findNode(Nav.Nodes, Nav.Nodes[0], groupVal);
				if (node != null)
					return node.ValuePath;
			}
			return null;
		}

		/// <summary>
		/// Depth-first search that tests node itself and then each entry of nodes together with its
		/// children, returning the first node whose Value equals value, or null.
		/// </summary>
		internal TreeNode findNode(TreeNodeCollection nodes, TreeNode node, string value)
		{
			if (node.Value == value)
				return node;
			for (int i = 0; i < nodes.Count; i++)
			{
				var res = findNode(nodes[i].ChildNodes, nodes[i], value);
				if (res != null)
					return res;
			}
			return null;
		}

		/// <summary>
		/// Builds nodes from all groups sorted by Order; an empty or missing list leaves the tree
		/// untouched. Root visibility comes from the property setter or configuration, and a token
		/// ShowRoot or DisplayRoot then overrides both.
		/// </summary>
		protected virtual void buildTree(TreeView treeView)
		{
			treeView.SkipLinkText = "";

			IQIPublishPostGroup[] ePostGroups = PublishController.PostGroups.Controller?.AllGroups?.OrderBy(x => x.Order).ToArray();
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(ePostGroups))
				return;
			FENDANIA.Portal.Controls.TreeNode rootNode = null;
			bool showRoot;
			if(_rootOverriden)
				showRoot = _displayRoot;
			else
				showRoot = PortalController.Configuration.GetConfigurationValue(null, "PostCategoryTree.DisplayRoot", "false").StringToBool();
			if (tokenInfo != null)
			{
				if (tokenInfo.HasProperty("ShowRoot"))
					showRoot = tokenInfo.GetPropertyValue("ShowRoot").StringToBool();
				else if (tokenInfo.HasProperty("DisplayRoot"))
					showRoot = tokenInfo.GetPropertyValue("DisplayRoot").StringToBool();
			}
			if (!_startLevelOverriden)
			{
				// An unparseable token value yields 0. An absent token property leaves the
				// int.MinValue marker, so configuration is consulted next, defaulting to 0.
				if (tokenInfo != null && tokenInfo.HasProperty("StartLevel") && !int.TryParse(tokenInfo.GetPropertyValue("StartLevel"), out _startLevel))
					_startLevel = 0;
				if (_startLevel == int.MinValue)
				{
					//config
					if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "PostCategoryTree.StartLevel", "0"), out _startLevel))
						_startLevel = 0; //default
				}
			}
			if (!_endLevelOverriden)
			{
				// Same scheme as the start level, with 999999 as the default.
				if (tokenInfo != null && tokenInfo.HasProperty("EndLevel") && !int.TryParse(tokenInfo.GetPropertyValue("EndLevel"), out _endLevel))
					_endLevel = 999999;
				if (_endLevel == int.MaxValue)
				{
					//config
					if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "PostCategoryTree.EndLevel", "999999"), out _endLevel))
						_endLevel = 999999; //default
				}
			}

			IQIPublishPostGroup root = PublishController.PostGroups.Controller.GetRoot();
			// The token can move the tree's root, but only when RootIC and RootU both parse and
			// name an existing group.
			if (tokenInfo != null && tokenInfo.HasProperty("RootIC"))
			{
				long rootIC;
				int rootU;
				if (long.TryParse(tokenInfo.GetPropertyValue("RootIC", true), out rootIC) && int.TryParse(tokenInfo.GetPropertyValue("RootU", true), out rootU))
				{
                    var newRoot = PublishController.PostGroups.Controller.GetGroup(rootIC, rootU);
					if(newRoot!=null)
						root = newRoot;
				}
			}


			// A root node is only made when the tree starts at the top, since a positive start
			// level hides the upper levels.
			if (showRoot && !(_startLevel > 0))
			{
				if (root == null)
				{
					// With no root group, a synthetic node with value "0_0" stands for the top.
					rootNode = new FENDANIA.Portal.Controls.TreeNode(PortalController.Globalization.GetText("Text.PostGroups", "Rubriky"), "0_0");
					if (Tools.StringToBool(_setClassNodeID))
						rootNode.CssClass += " id_0_0";
				}
				else
				{
					// Text is the preferred attribute or, if that is empty, GroupName; a token
					// PreferedDisplayAttr or PreferredDisplayAttr replaces it when the named
					// attribute has a non-null value.
					string displayProp = root.IsPropertyEmpty(_preferredDisplayAttr) ? root.GroupName : root[_preferredDisplayAttr].ToString();
					if (tokenInfo != null)
					{
						if (tokenInfo.HasProperty("PreferedDisplayAttr") || tokenInfo.HasProperty("PreferredDisplayAttr"))
						{
							var customDisplayAtt = root[tokenInfo.GetPropertyValue("PreferedDisplayAttr") ?? tokenInfo.GetPropertyValue("PreferredDisplayAttr")];
							if (customDisplayAtt != null)
								displayProp = customDisplayAtt.ToString();
						}
					}
					rootNode = new FENDANIA.Portal.Controls.TreeNode(displayProp, string.Format("{0}_{1}", root.IC, root.U));
					rootNode.ToolTip = displayProp;
					rootNode.NavigateUrl = string.Format("~/{0}", PublishController.PostGroups.CreateGroupLink(root));
					if (_setClassNodeID != null)
					{
						if (Tools.StringToBool(_setClassNodeID))
							rootNode.CssClass += string.Format(" id_{0}_{1}", root.IC, root.U);
					}
				}
			}
			// Groups whose parent is the root, or 0 and 0 when there is none, start at level 1.
			// They go under rootNode if one was made, otherwise straight into the tree. The root
			// is added after its subtree is built.
			buildTreeNode(treeView, rootNode, ePostGroups, root != null ? root.IC : 0L, root != null ? root.U : 0, 1);
			if (rootNode != null)
				treeView.Nodes.Add(rootNode);

			bool wasExpanded = false;
			if (tokenInfo != null)
			{
				string expandedTokenProperty = "ExpandedLevelList";
				// ExpandedLevelList is a comma list of depths; for example "0,2" expands nodes at
				// Depth 0 and 2 and collapses all others. int.Parse throws on any non-numeric
				// entry.
				if (tokenInfo.HasProperty(expandedTokenProperty))
				{
					wasExpanded = true;
					string[] expandLevelsString = tokenInfo.GetPropertyValue(expandedTokenProperty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
					int[] elList = new int[expandLevelsString.Length];
					for (int i = 0; i < expandLevelsString.Length; i++)
					{
						elList[i] = int.Parse(expandLevelsString[i].Trim());
					}
					nodesIterator(treeView.Nodes, treeNode => {
						int depth = treeNode.Depth;
						if (Array.IndexOf(elList, depth) > -1)
							treeNode.Expanded = true;
						else
							treeNode.Expanded = false;
					});
				}
			}
			// Without that list, a lone top node is expanded so its children show.
			if (!wasExpanded && treeView.Nodes.Count==1)
				treeView.Nodes[0].Expanded = true;
		}


		/// <summary>
		/// Applies action to every node in pre-order, parents before their children.
		/// </summary>
		private void nodesIterator(TreeNodeCollection nodes, Action<TreeNode> action) {
			if (nodes == null || nodes.Count == 0)
				return;
			for (int i = 0; i < nodes.Count; i++) {
				var tn = nodes[i];
				action(tn);
				nodesIterator(tn.ChildNodes, action);
			}
		}

		/// <summary>
		/// Expands nodes whose Depth is in elList and collapses the rest, recursing through all
		/// descendants.
		/// </summary>
		private void setExpandLevels(TreeNodeCollection nodes, int[] elList)
		{
			if (nodes == null || nodes.Count == 0)
				return;
			for (int i = 0; i < nodes.Count; i++)
			{
				var tn = nodes[i];
				int depth = tn.Depth;
				if (Array.IndexOf(elList, depth) > -1)
					tn.Expanded = true;
				else
					tn.Expanded = false;
				setExpandLevels(tn.ChildNodes, elList);
			}
		}

		/// <summary>
		/// Each call scans the whole flat list for children of parentIC/parentU. Hidden groups are
		/// skipped, and so is their whole subtree, since their children are only reached through
		/// them.
		/// </summary>
		private void buildTreeNode(TreeView treeView, TreeNode parentNode, IQIPublishPostGroup[] groups, long parentIC, int parentU, int level)
		{
			for (int i = 0; i < groups.Length; i++)
			{
				var ppg = groups[i];

				if (ppg.Hidden)
					continue;
				if (ppg.ParentIC.Equals(parentIC) && ppg.ParentU.Equals(parentU))
				{
					//subnodes
					TemplateHelper th = null;
					if (tokenInfo != null)
					{
						// A template helper holding the group is made only with a token; it is
						// needed only for AddItemClassIf, which likewise requires a token.
						th = TemplateHelper.GetInstanceFromToken(tokenInfo);
						th.AddEntity("PostGroup", ppg);
					}

					string displayProp = ppg.IsPropertyEmpty(_preferredDisplayAttr) ? ppg.GroupName : ppg[_preferredDisplayAttr].ToString();
					if (tokenInfo != null)
					{
						if (tokenInfo.HasProperty("PreferedDisplayAttr") || tokenInfo.HasProperty("PreferredDisplayAttr"))
						{
							var customDisplayAtt = ppg[tokenInfo.GetPropertyValue("PreferedDisplayAttr") ?? tokenInfo.GetPropertyValue("PreferredDisplayAttr")];
							if (customDisplayAtt != null)
								displayProp = customDisplayAtt.ToString();
						}
					}
					FENDANIA.Portal.Controls.TreeNode node = new FENDANIA.Portal.Controls.TreeNode(displayProp, string.Format("{0}_{1}", ppg.IC, ppg.U));
					node.ToolTip = displayProp;
					if (Tools.StringToBool(_setClassNodeID))
					{
						node.CssClass += string.Format(" id_{0}_{1}", ppg.IC, ppg.U);
					}
					if (tokenInfo != null && tokenInfo.HasProperty("AddItemClass"))
					{
						bool doAdd = true;
						if (tokenInfo.HasProperty("AddItemClassIf"))
						{
							object cond = th.EvaluateExpression(tokenInfo, "AddItemClassIf");
							// The expression must yield the boolean true; any other result,
							// including null, suppresses the class.
							doAdd = cond is bool && (bool)cond;
						}
						if (doAdd)
						{
							string addItemClass = tokenInfo.GetPropertyValue("AddItemClass", true);
							if (!String.IsNullOrEmpty(addItemClass))
								node.CssClass += " " + addItemClass;
						}
					}
					node.NavigateUrl = string.Format("~/{0}", PublishController.PostGroups.CreateGroupLink(ppg));
					node.Expanded = false;
					// Levels above the start level are not added: their children are built with a
					// null parent and so become top nodes. With StartLevel 2, level-1 groups are
					// omitted and level-2 groups appear at the top.
					if (_startLevel > 0 && level < _startLevel)
					{
						buildTreeNode(treeView, null, groups, ppg.IC, ppg.U, level + 1);
					}
					else
					{
						// Every group in this loop shares one level, so returning stops the whole
						// level. With EndLevel 2, levels 1 and 2 are shown and level 3 returns at
						// its first child.
						if (level > _endLevel)
							return;
						// The subtree is built before the node is attached.
						buildTreeNode(treeView, node, groups, ppg.IC, ppg.U, level + 1);
						if (parentNode == null)
							treeView.Nodes.Add(node);
						else
							parentNode.ChildNodes.Add(node);
					}
				}
			}
		}

		/// <summary>
		/// Loads every group sorted by parent and Order, and nests them as Group elements under a
		/// synthetic "0_0" element. Names are escaped with SecurityElement.Escape so they are valid
		/// in attributes.
		/// </summary>
		protected virtual string getTreeXml()
		{
			IQIPublishPostGroup[] groups = EntityHelper.GetEntities<IQIPublishPostGroup>((TELVINIA.Utils.Data.Condition)null, "#[ParentGroupIC], [ParentGroupU], [Order]#", int.MaxValue);
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("<Group Name=\"{0}\" Id=\"{1}\">", System.Security.SecurityElement.Escape(PortalController.Globalization.GetText("Text.PostGroups", "Rubriky")), "0_0");
			buildXmlTree(groups, sb, 0, 0);
			sb.Append("</Group>");

			return sb.ToString();
		}

		/// <summary>
		/// Unlike buildTreeNode, this does not skip hidden groups or apply level limits.
		/// </summary>
		private void buildXmlTree(IQIPublishPostGroup[] groups, StringBuilder sb, long parentIC, int parentU)
		{
			for (int i = 0; i < groups.Length; i++)
			{
				var ppg = groups[i];
				if (ppg.ParentIC.Equals(parentIC) && ppg.ParentU.Equals(parentU))
				{
					string displayProp = ppg.IsPropertyEmpty(_preferredDisplayAttr) ? ppg.GroupName : ppg[_preferredDisplayAttr].ToString();
					if (tokenInfo != null)
					{
						if (tokenInfo.HasProperty("PreferedDisplayAttr") || tokenInfo.HasProperty("PreferredDisplayAttr"))
						{
							var customDisplayAtt = ppg[tokenInfo.GetPropertyValue("PreferedDisplayAttr") ?? tokenInfo.GetPropertyValue("PreferredDisplayAttr")];
							if (customDisplayAtt != null)
								displayProp = customDisplayAtt.ToString();
						}
					}
					sb.AppendFormat("<Group Name=\"{0}\" Id=\"{1}_{2}\">", System.Security.SecurityElement.Escape(displayProp), ppg.IC, ppg.U);
					buildXmlTree(groups, sb, ppg.IC, ppg.U);
					sb.Append("</Group>");
				}
			}
		}

		/// <summary>
		/// Replaces the cached ticket paths with the chosen node's ValuePath, marks its value as
		/// the selected group, and redirects to that group's link.
		/// </summary>
		protected virtual void selectedNodeChanged(object sender, EventArgs e)
		{
			var treeView = sender as TreeView;
			if (treeView?.SelectedNode != null)
			{
				var node = treeView.SelectedNode;
				var items = PortalController.GetTicket().Items; items.Remove("System.SelectedPostGroupValuePath"); items.Remove("System.SelectedPostGroupPaths");
				items["System.SelectedPostGroupValuePath"] = node.ValuePath;
				PublishController.PostGroups.SetSelectedGroup(node.Value);
				PortalController.Navigation.Redirect(PublishController.PostGroups.CreateGroupLink(PublishController.PostGroups.GetGroup(node.Value)));
			}
		}
		/// <summary>
		/// Commas become underscores so the configured value matches the IC_U node format, e.g.
		/// "12,3" becomes "12_3".
		/// </summary>
		protected virtual string getDefaultPostGroup()
		{
			var obj = PortalController.Configuration.GetConfigurationValue((string)null, "DefaultPostGroup");
			return obj != null ? obj.ToString().Replace(",", "_") : null;
		}


		#region ITokenAware Members

		public virtual void SetToken(TokenInfo tokenInfo)
		{
			this.tokenInfo = tokenInfo;

			// The token is also passed to Nav when it is a portal tree variant.
			var tv = Nav as FENDANIA.Portal.Controls.TreeView;
			if (tv != null)
				tv.TokenInfo = tokenInfo;
			if (tokenInfo != null && tokenInfo.HasProperty("SetClassNodeID"))
			{
				_setClassNodeID = tokenInfo.GetPropertyValue("SetClassNodeID");
			}
		}
		#endregion


	}
}
