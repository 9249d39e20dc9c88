/*
 * Renders a paged list of publish posts from header, item and footer templates. It runs either
 * standalone, driven by its own group and filter properties, or as the page function, driven by
 * the request query string. OnInit checks access, picks the post group, lets the request override
 * template names, and enforces the group's canonical URL. OnLoad resolves page number and page
 * size, reads the record count and the current page of posts, and renders each post through one
 * shared TemplateHelper. Non-standalone lists then set the page title and description.
 * unknownToken answers the paging tokens from currentPage, pageSize, recCount, totalRecCount and
 * currentRecNo. A record-count choice is saved and the page is reloaded with a new cnt parameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using TELVINIA.Web.Controls;

using FENDANIA.Portal;
using FENDANIA.Portal.Controls;

namespace FENDANIA.Publish.Controls
{
	public class PostList : QIUserControl, IPagingEnabledDataList, IPostList
	{
		public PostList()
		{
			FunctionName = "PostList";
			// OnInit and OnLoad do nothing while allowPublish is false.
			allowPublish = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"));
		}

		public bool Standalone { get; set; }
		public string EntityPrefix {get;set;}
		public int ItemsCount { get; set; }

		/// <summary>
		/// Default template file names; non-standalone lists can replace them through the htpl,
		/// itpl and ftpl request parameters.
		/// </summary>
		private string _headerTemplate = "PostListHeader.htm";
		public string HeaderTemplate
		{
			set{_headerTemplate = value;}
			get{return _headerTemplate;}
		}

		private string _itemsTemplate = "PostListItem.htm";
		public string ItemsTemplate
		{
			set{_itemsTemplate = value;}
			get{return _itemsTemplate;}
		}

		private string _footerTemplate = "PostListFooter.htm";
		public string FooterTemplate
		{
			set{_footerTemplate = value;}
			get{return _footerTemplate;}
		}

		protected int currentPage;
		/// <summary>
		/// Number of posts returned by ReadPostList for the current page request; PageCount and the
		/// section tokens use it.
		/// </summary>
		protected int recCount;
		protected int pageSize;
		protected bool allowPublish;
		public int PageSize
		{
			get
			{
				return pageSize;
			}
			set
			{
				pageSize = value;
			}
		}

		public long GroupIC { get; set; }
		public int GroupU { get; set; }

		/// <summary>
		/// Stays -1 until OnLoad reads the total, which lets the count tokens defer their text to
		/// PreRender.
		/// </summary>
		protected int totalRecCount = -1;
		protected IQIPublishPostGroup currentGroup = null;
		protected IQIPublishPost currentPost = null;

		public PostList(bool standalone)
		{
			this.Standalone = standalone;
			// When this constructor is used, the saved record-count choice becomes the page size,
			// which skips the request and configuration lookup in OnLoad whenever it is positive.
			this.pageSize = PublishController.SelectedRecordCount;
		}

		public string FilterAttribute { get; set; }
		public bool FilterAttributeIsLiteral { get; set; }
		public string FilterOperator { get; set; }
		public string FilterName { get; set; }
		public string FilterValue { get; set; }

		public string SortBy { get; set; }
		public bool FilterByGroup { get; set; }

		protected int currentRecNo = 0;
		protected bool hasAccessRights = false;

		protected override bool checkFunctionAccessRights(bool throwException)
		{
			// A standalone list never throws on missing rights. The result is kept because OnInit
			// and OnLoad both stop early while hasAccessRights is false.
			this.hasAccessRights = base.checkFunctionAccessRights(throwException && !this.Standalone);
			return hasAccessRights;
		}

		protected override void OnInit(EventArgs e)
		{
			if(!this.allowPublish) return;

			base.OnInit(e);
			if (!hasAccessRights) return;

			// A standalone list with a positive GroupIC looks up that exact group. Otherwise the
			// group selected for the current request is used.
			if(this.Standalone && GroupIC > 0)
				currentGroup = PublishController.PostGroups.Controller.GetGroup(GroupIC, GroupU);
			else
				currentGroup = PublishController.PostGroups.GetGroup(PublishController.PostGroups.GetSelectedGroup());

			if (!Standalone)
			{
				// Request-supplied template names are only accepted when isRelativeTemplateName
				// approves them; otherwise the current name stays.
				if (isRelativeTemplateName(Request["htpl"])) HeaderTemplate = Request["htpl"];
				if (isRelativeTemplateName(Request["itpl"])) ItemsTemplate = Request["itpl"];
				if (isRelativeTemplateName(Request["ftpl"])) FooterTemplate = Request["ftpl"];
			}

			// Canonical URL enforcement runs only for the page's own list and not for AJAX
			// requests. A false result means a permanent redirect has been issued.
			if (currentGroup != null && !Standalone && !PortalController.WebPage.IsAjaxRequest())
			{
				if (!this.CheckUrl(currentGroup)) return;
			}
		}

		private static bool isRelativeTemplateName(string name)
		{
			// Rejects empty names, names with invalid path characters, a colon, a leading "~",
			// rooted paths and any segment equal to "..". For example, "blog/item.htm" passes and
			// "blog/../item.htm" fails.
			if (string.IsNullOrEmpty(name)) return false;
			if (name.IndexOfAny(System.IO.Path.GetInvalidPathChars()) > -1) return false;
			if (name.IndexOf(':') > -1 || name.StartsWith("~") || System.IO.Path.IsPathRooted(name)) return false;
			foreach (string part in name.Split('/', '\\'))
			{
				if (part.Trim() == "..") return false;
			}
			return true;
		}

		TemplateHelper _templateHelper;

		protected override void OnLoad(EventArgs e)
		{
            // Rendering is skipped while the portal is shutting down, when publishing is off, or
            // when the access check failed.
            if (QIPortalController.Instance.IsShuttingDown || !allowPublish || !hasAccessRights) return;

			// A standalone list whose configured group does not exist shows a not-found block and
			// reads no posts.
			if(Standalone && GroupIC > 0 && currentGroup == null)
			{
                // skupina nebyla nalezena -> nebudeme načítat záznamy, ale vypíšeme informaci o tom, 
                // že požadovaná skupina nebyla nalezena

                TemplateHelper th = new TemplateHelper(this, this.getModulePath(), "PostGroupNotFound.htm");
                if (th.GetTemplateInfo() != null)
				{
                    this.Controls.Add(th.Process());
				} 
				else
				{
					this.Controls.Add(new LiteralControl(string.Format("<div class=\"PostGroupNotFound\">{0}</div>", PortalController.Globalization.GetText("Text.PostGroupNotFound", "Skupina příspěvků nenalezena"))));
				}

                // The status code comes from the InvalidPostGroupHttpStatus configuration key.
                SetHttpStatusByConfig("InvalidPostGroupHttpStatus");
			}
			else
			{
                PortalController.Diagnostics.WriteDebugLine("PostList OnLoad begin");

				// A missing or non-numeric page parameter means page 1.
				if(!int.TryParse(Request["page"], out currentPage)) currentPage = 1;

				// pokud jsme nedostali informaci o velikosti stránky, pokusím se zjistit informaci o tom, kolik záznamů
				// se bude zobrazovat a nakonec určím hodnotu na základě konfigurace
				if(pageSize <= 0)
				{
					string recCount = Request["cnt"];
					if(string.IsNullOrEmpty(recCount) || !int.TryParse(recCount, out pageSize))
					{
						pageSize = PublishController.SelectedRecordCount;

						if(pageSize < 0)
						{
							string listRecordCounts = PortalController.Configuration.GetConfigurationValue("Publish", "PostListRecCount", "10;20;50;*");
							if(!string.IsNullOrEmpty(listRecordCounts))
							{
								int sepPos = listRecordCounts.IndexOf(';');
								if(sepPos > -1)
								{
									listRecordCounts = listRecordCounts.Substring(0, sepPos);
								}

								int.TryParse(listRecordCounts, out pageSize);
							}
						}

						if(pageSize < 0)
						{
							if(!int.TryParse(PortalController.Configuration.GetConfigurationValue("Publish", "PageSize"), out pageSize)) pageSize = 10;
						}
					}
				}

				base.OnLoad(e);

                string templatePath = getModulePath();

                TemplateHelper headerHelper = new TemplateHelper(this, templatePath, HeaderTemplate, new ProcessTokenDelegate(this.unknownToken));
                this._templateHelper = new TemplateHelper(this, templatePath, ItemsTemplate, new ProcessTokenDelegate(this.unknownToken));
                TemplateHelper footerHelper = new TemplateHelper(this, templatePath, FooterTemplate, new ProcessTokenDelegate(this.unknownToken));
                // All three helpers share the same field formatter, so header, items and footer
                // format values the same way.
                headerHelper.FormatFieldValueHandler = footerHelper.FormatFieldValueHandler = _templateHelper.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;

                if (headerHelper.GetTemplateInfo() != null)
                {
                    Control ctrlHader = headerHelper.Process();
                    if (ctrlHader != null)
                    {
                        // Header output goes into the ContentHeader placeholder when present,
                        // otherwise it is appended to this control.
                        Control ctrlContentHeader = Utils.FindControlByID(this, "ContentHeader");
                        if (ctrlContentHeader != null)
                            ctrlContentHeader.Controls.Add(ctrlHader);
                        else
                            this.Controls.Add(ctrlHader);
                    }
                }

                Control ctrlContentBody = Utils.FindControlByID(this, "ContentBody");
                Repeater rep = new Repeater();
				// Each processed item is added as a child of this Repeater, which sits in
				// ContentBody when that placeholder exists.
				if(ctrlContentBody != null) ctrlContentBody.Controls.Add(rep); else this.Controls.Add(rep);

				Data.PublishPosts posts = new FENDANIA.Publish.Data.PublishPosts();
				posts.UseRequestFilter = true;
                List<QIPublishPost> postList = new List<QIPublishPost>();
                NameValueCollection rqFilter;
				// The page's own list filters by the whole query string. A standalone list builds
				// a filter from its properties and adds the group as "IC_U"; GroupIC 15 with
				// GroupU 2 gives "15_2".
				if(!this.Standalone)
				{
					rqFilter = this.Request.QueryString;
				}
				else
				{
					rqFilter = new NameValueCollection();
					if(!string.IsNullOrEmpty(FilterAttribute))
					{
						rqFilter.Add("Filter", FilterAttribute);
						rqFilter.Add("FilterOp", FilterOperator);
						rqFilter.Add("FilterValue", FilterValue);
					}

					if(GroupIC > 0)
					{
						rqFilter.Add("PostGroup", string.Format("{0}_{1}", GroupIC, GroupU));
					}
				}

				// The total is read before the page of posts, so the count tokens already have the
				// value when the templates are processed.
				totalRecCount = posts.GetRecordCount(rqFilter, true);
				// získám aktuální seznam příspěvků
				recCount = posts.ReadPostList(rqFilter, postList, pageSize, currentPage, string.IsNullOrEmpty(this.SortBy) ? PublishController.SelectedSorting : SortBy);

				if(postList.Count > 0)
				{
					this.processItems(rep, postList);
				}

                if (footerHelper.GetTemplateInfo() != null)
                {
                    Control ctrlFooter = footerHelper.Process();
                    if (ctrlFooter != null)
                    {
                        Control ctrlContentFooter = Utils.FindControlByID(this, "ContentFooter");
                        if (ctrlContentFooter != null)
                            ctrlContentFooter.Controls.Add(ctrlFooter);
                        else
                            this.Controls.Add(ctrlFooter);
                    }
                }

                if (!Standalone)
                {
                    // The title is left alone when the list is narrowed by a Tag, Author or Filter
                    // request parameter.
                    if (string.IsNullOrEmpty(Request["Tag"]) && string.IsNullOrEmpty(Request["Author"]) && string.IsNullOrEmpty(Request["Filter"]))
                    {
                        // Bit 2 of UseShortNameURL picks short group names for the breadcrumb; the
                        // default 3 sets that bit, so GroupShortName is used.
                        int autoUrlStructure = int.Parse(PortalController.Configuration.GetConfigurationValue("Publish", "UseShortNameURL", "3"));
                        if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("Publish", "FullPathInTitle", "false")))
                        {
                            // When FullPathInTitle is on, the root group gets its own name as
                            // title. Other groups get a " > " breadcrumb of the selected group's
                            // path, which is used only when it is not empty.
                            if (PublishController.PostGroups.IsRoot(currentGroup))
                            {
                                if (this.currentGroup != null)
                                {
                                    setPageTitle(!string.IsNullOrEmpty(currentGroup.GroupShortName) ? currentGroup.GroupShortName : currentGroup.GroupName, true);
                                }
                            }
                            else
                            {
                                string breadCrumb = PublishTemplateTokenHandlers.CreateBreadCrumb(PublishController.PostGroups.GetSelectedGroup(), (autoUrlStructure & 2) == 2 ? "GroupShortName" : "GroupName", " > ", false);
                                if (!string.IsNullOrEmpty(breadCrumb)) setPageTitle(breadCrumb, true);
                            }
                        }
                        else
                        {
                            if (this.currentGroup != null)
                            {
                                setPageTitle(!string.IsNullOrEmpty(currentGroup.GroupShortName) ? currentGroup.GroupShortName : currentGroup.GroupName, true);
                            }
                        }
                    }

                    // The page description is set only when the page supports SEO data and
                    // buildDescription returns a value.
                    ISEODataAware seo = this.Page as ISEODataAware;
                    if (seo != null)
                    {
                        string pageDesc = this.buildDescription();
                        if (pageDesc != null) seo.SetDescription(pageDesc, false);
                    }
                }

				PortalController.Diagnostics.WriteDebugLine("PostList OnLoad end");
			}
		}

		protected override void setPageTitle(string title, bool force)
		{
			// A standalone list never changes the page title.
			if (Standalone) return;
			base.setPageTitle(title, force);
		}

		protected virtual string buildDescription()
		{
			// Uses the request's selected group rather than currentGroup. Its short description is
			// preferred, falling back to the full description; with no group it returns null.
			string selectedGroup = PublishController.PostGroups.GetSelectedGroup();
			IQIPublishPostGroup group = PublishController.PostGroups.GetGroup(selectedGroup);
			if(group != null)
			{
				string shortDesc = group.GroupShortDescription;
				if(string.IsNullOrEmpty(shortDesc)) shortDesc = group.GroupDescription;

				return shortDesc;
			}
			else return null;
		}

		private void processItems(Control parentControl, IEnumerable<QIPublishPost> postList)
		{
			// currentRecNo counts items from 1 on each page and is read by the pagerecordnumber
			// and section tokens while each item is processed.
			this.currentRecNo = 0;

			foreach(QIPublishPost post in postList)
			{
				this.currentRecNo++;
				this.currentPost = post;

				// The same helper is re-pointed at each post before Process, so every item renders
				// with its own data.
				_templateHelper.AddEntity("Post", post);
				_templateHelper.DefaultEntity = post;

                Control ctrl = _templateHelper.Process();
				if(ctrl != null) parentControl.Controls.Add(ctrl);
			}
		}

		private Control unknownToken(TokenInfo tokenInfo)
		{
			Control ret = null;
			string tokenName = tokenInfo.TokenName.ToLowerInvariant();
			if(tokenName.Equals("navigationpageselection"))
			{
				tokenInfo.Handled = true;
				// Loaded from the portal's common controls directory and returned at once, without
				// the fallback handler.
				Control sel = getControl(PortalController.Settings.GetControlsDirectory(FunctionModule.ANY), "NavigationPageSelection.ascx");
				return sel;
			}
			else if(tokenName.Equals("recordcountselection"))
			{
				IList<int> counts = new List<int>();

				// The items token property overrides the configured list. Each entry is trimmed
				// and "*" becomes int.MaxValue, so "10;20;*" gives 10, 20 and int.MaxValue.
				string size = PortalController.Configuration.GetConfigurationValue("Publish", "PostListRecCount", "10;20;50;*");
				if(tokenInfo.HasProperty("items"))
				{
					size = tokenInfo.GetPropertyValue("items");
				}

				string[] siz = size.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
				for(int i = 0; i < siz.Length; i++)
				{
					string s = siz[i].Trim();
					if(s.Equals("*")) counts.Add(int.MaxValue);
					else counts.Add(int.Parse(s));
				}

				// Choosing a count calls recCountSelectionChanged, which saves the value and
				// reloads the page.
				Control ctrl = CommonTemplateTokenHandlers.ProcessRecCountSelectionControl(tokenInfo, this.pageSize, counts, new CommonTemplateTokenHandlers.RecCountSelectionChangedDelegate(this.recCountSelectionChanged));

				return ctrl;
			}
			else if(tokenName.Equals("totalrecordcount"))
			{
				tokenInfo.Handled = true;
				LiteralControl ctrl = new LiteralControl();
				// A negative total at this point defers the text to PreRender. If the value is
				// still negative then, "0" is shown.
				if(totalRecCount < 0)
				{
					ctrl.PreRender += delegate(object sender, EventArgs e)
					{
						ctrl.Text = totalRecCount < 0 ? "0" : totalRecCount.ToString(CultureInfo.InvariantCulture);
					};
				}
				else
				{
					ctrl.Text = totalRecCount.ToString(CultureInfo.InvariantCulture);
				}
				return ctrl;
			}
			else if(tokenName.Equals("totalpagecount"))
			{
				tokenInfo.Handled = true;
				LiteralControl ctrl = new LiteralControl();
				// PageCount is computed from recCount and pageSize each time it is read.
				if(PageCount < 0)
				{
					ctrl.PreRender += delegate(object sender, EventArgs e)
					{
						ctrl.Text = PageCount < 0 ? "0" : PageCount.ToString(CultureInfo.InvariantCulture);
					};
				}
				else
				{
					ctrl.Text = PageCount.ToString(CultureInfo.InvariantCulture);
				}
				return ctrl;
			}
			else if(tokenName.Equals("pagenumber"))
			{
				tokenInfo.Handled = true;
				LiteralControl ctrl = new LiteralControl();
				if(CurrentPage < 0)
				{
					ctrl.PreRender += delegate(object sender, EventArgs e)
					{
						ctrl.Text = CurrentPage < 0 ? "0" : CurrentPage.ToString(CultureInfo.InvariantCulture);
					};
				}
				else
				{
					ctrl.Text = CurrentPage.ToString(CultureInfo.InvariantCulture);
				}
				return ctrl;
			}
			else if(tokenName.Equals("pagerecordnumber"))
			{
				tokenInfo.Handled = true;
				LiteralControl ctrl = new LiteralControl();
				ctrl.Text = this.currentRecNo.ToString(CultureInfo.InvariantCulture);
				return ctrl;
			}
			else if(tokenName.Equals("pagesize"))
			{
				tokenInfo.Handled = true;
				LiteralControl ctrl = new LiteralControl();
				ctrl.Text = this.pageSize.ToString(CultureInfo.InvariantCulture);
				return ctrl;
			}
			else if(tokenName.Equals("section"))
			{
				// Sections receive the current item number and the page's record count, so they
				// can react to the item's position in the page.
				Control ctrl = CommonTemplateTokenHandlers.ProcessSection(tokenInfo, this.currentRecNo, this.recCount);
				return ctrl;
			}
			else if(tokenName.Equals("/section"))
			{
				Control ctrl = CommonTemplateTokenHandlers.ProcessSectionEnd(tokenInfo);
				return ctrl;
			}
			else
			{
				if (!tokenInfo.Handled)
				{
					// Any other unhandled token goes to the registered post token handler; when no
					// handler service exists, the token produces no control.
					ITokenHandler<IQIPublishPost> tokenHandler = PortalController.GetService<ITokenHandler<IQIPublishPost>>();
					ret = tokenHandler?.ProcessToken(tokenInfo);
				}
				return ret;
			}
		}

		private void recCountSelectionChanged(int value)
		{
			// The URL before rewriting is used so the redirect keeps the address the visitor
			// requested.
			string requestUrl = this.Context.Items["UrlRewrite:OriginalUrl"] as string;

			string newUrl;
			Uri url = new Uri(requestUrl);
			// Without a query the result is the path plus "?cnt=" and the value. Otherwise cnt is
			// set or replaced among the existing parameters; "/news?page=2" with 50 becomes
			// "/news?page=2&cnt=50".
			if(string.IsNullOrEmpty(url.Query)) newUrl = url.LocalPath + "?cnt=" + value.ToString();
			else
			{
				NameValueCollection qsCol = HttpUtility.ParseQueryString(url.Query);
				qsCol["cnt"] = value.ToString();
				newUrl = url.LocalPath + "?" + Uri.EscapeUriString(HttpUtility.UrlDecode(qsCol.ToString()));
			}

			// Saved before redirecting, so the new count is still chosen when the page is
			// requested again.
			PublishController.SelectedRecordCount = value;
			PortalController.Navigation.Redirect(newUrl);
		}

		#region IPagingEnabledDataList Members

		/// <summary>
		/// Aktuální stránka, která se právě zobrazuje
		/// </summary>
		public int CurrentPage
		{
			get {return currentPage;}
		}

		/// <summary>
		/// Počet stránek
		/// </summary>
		public int PageCount
		{
			// Rounds up, so 45 records with a page size of 20 give 2.25, shown as 3 pages.
			get {return (int)System.Math.Ceiling(((decimal)recCount)/(decimal)pageSize);}
		}

		#endregion

		public void CreateControl()
		{
		}

		private bool CheckUrl(IQIPublishPostGroup postGroup)
		{
			IQIPublishPostGroupsController postGroupController = PortalController.GetService<IQIPublishPostGroupsController>();

			// The group's canonical link is compared with the request path. When they differ and
			// AlwaysUseMainGoodsGroupPath (default "true") is on, the visitor gets a permanent
			// redirect with the original query appended, for example "/old?page=2" to the
			// canonical path plus "?page=2". Otherwise a self-referencing canonical link is
			// recorded.
			string postGroupLink = postGroupController.CreateGroupLink(postGroup);
			bool forceUrlRewrite = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "AlwaysUseMainGoodsGroupPath", "true"));
			if (forceUrlRewrite)
			{

				Uri uri = new Uri(postGroupLink);

				string qsPart = "";
				string path = this.Request.RawUrl;
				int qsPartPos = path.IndexOf('?');
				if (qsPartPos > -1)
				{
					qsPart = path.Substring(qsPartPos);
					path = path.Substring(0, qsPartPos);
				}

				if (path != uri.AbsolutePath)
				{
					PortalController.Navigation.RedirectPermanent(postGroupLink + qsPart);
					return false;
				}
			}

			this.CreateSelfRefCanon(postGroupLink);
			return true;
		}
	}
}
