/*
 * Renders one publish post through the PostDetail.htm template and, when the post is missing, a
 * not-found block with a configured HTTP status. OnLoad takes the post identifiers from the
 * constructor or, when PostIC is 0, from the request. It reads the post, checks the request URL
 * against the post's canonical link, and binds the post as the only item of a Repeater.
 * itemDatabound then runs the template, and unknownToken supplies the print button or link.
 * OnPreRender sets the page title afterwards, and only for posts identified through the request.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using TELVINIA.Utils.Extensions;
using TELVINIA.Web;
using TELVINIA.Web.Controls;
using FENDANIA.Portal;

namespace FENDANIA.Publish.Controls
{
	public class PostDetail : FENDANIA.Portal.Controls.QIUserControl
	{
		/// <summary>
		/// Chains with zero identifiers, so OnLoad takes PostIC and PostU from the request instead.
		/// </summary>
		public PostDetail() : this(0, 0, null)
		{}

		/// <summary>
		/// Created in OnLoad and used later by itemDatabound, so item binding depends on OnLoad
		/// having built it first.
		/// </summary>
		private TemplateHelper _templateHelper;

		public PostDetail(long postIC, int postU, TokenInfo tokenInfo = null)
		{
			FunctionName = "PostDetail";
			TemplateName = "PostDetail.htm";
			this.PostIC = postIC;
			this.PostU = postU;
			this._tokenInfo = tokenInfo;
			// When the AllowPublishPosts setting is false, OnLoad and OnPreRender return at once
			// and nothing is rendered.
			allowPublish = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"));
		}

		public string TemplateName { get; set; }

		public long PostIC { get; set; }
		public int PostU { get; set; }

        protected bool allowPublish;
		private IQIPublishPost _post = null;
		/// <summary>
		/// Turned off when the post identifier was given to the constructor, which stops both
		/// OnPreRender and setPageTitle from changing the title.
		/// </summary>
		private bool _setTitle = true;
		/// <summary>
		/// A non-null value skips the URL check in OnLoad and lets the token's SetPageDescription
		/// property turn off the page description.
		/// </summary>
		private TokenInfo _tokenInfo;

		protected override void OnLoad(EventArgs e)
		{
			if (!this.allowPublish) return;
			base.OnLoad(e);

			// Unknown template tokens are routed to unknownToken, which handles the print token
			// and passes the rest on.
			_templateHelper = new TemplateHelper(this, FENDANIA.Portal.FunctionModule.QPublish, TemplateName, new ProcessTokenDelegate(this.unknownToken));
            _templateHelper.FormatFieldValueHandler = TemplateHelper.FormatFieldValue;

            Control ctrlContentBody = Utils.FindControlByID(this, "ContentBody");

			// The Repeater goes into the ContentBody placeholder when the template has one,
			// otherwise directly into this control.
			Control parent = ctrlContentBody ?? this;

            Repeater repeater = new Repeater();
            parent.Controls.Add(repeater);

            if (PostIC == 0)
			{
				string postIC = this.Request["PostIC"];
                // A missing PostU falls back to the portal's default node, so a request with only
                // PostIC still resolves.
                string postU = this.GetNodeIfEmpty(this.Request["PostU"]);
				if(!string.IsNullOrEmpty(postIC))
				{
                    // Both values must parse, otherwise nothing is read or rendered. When the
                    // request has no PostIC at all, the zero identifiers go to ReadPost unchanged.
                    if (!long.TryParse(postIC, out long nPostIC) || !int.TryParse(postU, out int nPostU))
                    {
                        return;
                    }

                    PostIC = nPostIC;
                    PostU = nPostU;
				}
			}
			else
			{
				_setTitle = false;
			}
			var posts = new FENDANIA.Publish.Data.PublishPosts();
			_post = posts.ReadPost(this.PostIC, this.PostU);
			if (_post != null)
			{
				// When CheckUrl has issued a permanent redirect it returns false and rendering
				// stops here.
				if(this._tokenInfo == null && !this.CheckUrl(_post)) return;

				// Wrapped before binding so the template sees the wrapped HTML.
				_post.DescriptionHTML = FENDANIA.Portal.src.ImageDetail.WrapContent(_post.DescriptionHTML);
				repeater.ItemDataBound +=new RepeaterItemEventHandler(this.itemDatabound);
                // A one-element array makes ItemDataBound fire exactly once, for this post.
                repeater.DataSource = new object[]{_post};
                repeater.DataBind();

                if (this.Page is FENDANIA.Portal.QIPageBase page)
				{
					page.SetPageScrollPosition();
					{
						// The description is set unless the token carries SetPageDescription with
						// a false value. It is the Description cropped by CropBySentence(200) with
						// line breaks turned into spaces, or the post Name when Description is
						// null.
						if (this._tokenInfo == null || !this._tokenInfo.HasProperty("SetPageDescription") || Tools.ToBool(this._tokenInfo.GetPropertyValue("SetPageDescription", true)))
							page.SetDescription(_post.Description?.CropBySentence(200)?.Replace("\n", " ") ?? _post.Name, false);
					}
				}
			}
			else
			{
				// A PostNotFound.htm template in the module path takes precedence over the
				// built-in localized message.
				TemplateHelper th = new TemplateHelper(this, getModulePath(),"PostNotFound.htm");
				if(th.GetTemplateInfo() != null) 
				{
					this.Controls.Add(th.Process());
				} 
				else 
				{
					this.Controls.Add(new LiteralControl(string.Format("<div class=\"PostNotFound\">{0}</div>", PortalController.Globalization.GetText("Text.PostNotFound", "Příspěvek nenalezen"))));
				}

                // The status code comes from the InvalidPostHttpStatus configuration key.
                SetHttpStatusByConfig("InvalidPostHttpStatus");
			}
		}

        protected override void OnPreRender(EventArgs e)
        {
            if (!allowPublish) return;

            if (_post != null && _setTitle)
            {
                string title;
                // If the UseFullNameInTitle setting contains "post" in any case, for example
                // "Post,Group", the full Name is used. Otherwise ShortName is used when it is not
                // empty.
                var fullName = PortalController.Configuration.GetConfigurationValue(null, "UseFullNameInTitle", string.Empty);
                if (fullName.IndexOf("post", StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    title = _post.Name;
                }
                else
                {
                    title = !string.IsNullOrEmpty(_post.ShortName) ? _post.ShortName : _post.Name;
                }
                this.setPageTitle(title, true);
            }

            base.OnPreRender(e);
        }

        protected override void setPageTitle(string title, bool force)
		{
            // The title is only changed when PostDetail is the portal's current function and the
            // post came from the request.
            if (PortalController.Functions.GetCurrentFunction(false)?.FunctionID != FunctionName) return;
			if (!this._setTitle) return;
			base.setPageTitle(title, force);
		}

		private void itemDatabound(object sender, RepeaterItemEventArgs e)
		{
			if(e?.Item == null || e.Item?.DataItem == null) return;

			IQIPublishPost post = e.Item.DataItem as IQIPublishPost;
			ActiveEntitiesManager aem = FENDANIA.Portal.PortalController.Entity.ActiveEntitiesManager;
			// The post is pushed before processing and popped in finally, so the active-entity
			// stack stays balanced even if template processing throws.
			aem?.Push<IQIPublishPost>(post);
			try
			{
				// Registers the post both under the name "Post" and as the default entity for
				// unqualified fields.
				_templateHelper.AddEntity("Post", post);
				_templateHelper.DefaultEntity = post;

				var itemCtrl = _templateHelper.Process();
				e.Item.Controls.Add(itemCtrl);
			}
			finally
			{
				aem?.Pop<IQIPublishPost>();
			}
		}

		private Control unknownToken(TokenInfo tokenInfo)
		{
			Control ret = null;
			string tokenName = tokenInfo.TokenName.ToLowerInvariant();

			if ("printpostdetail".Equals(tokenName))
			{
				// DisplayType defaults to "button". Any value other than "link" or "button"
				// creates no control, and the token then falls through to
				// PublishTemplateTokenHandlers.
				string display = tokenInfo.GetPropertyValue("DisplayType");
				if (string.IsNullOrEmpty(display)) display = "button";

				if ("link".Equals(display, StringComparison.InvariantCultureIgnoreCase))
				{
					// Removed before SetControlAttributes runs, while the other token properties
					// are passed on to it.
					tokenInfo.RemoveProperty("DisplayType");

					var ctrl = new HyperLink();
					ctrl.Text = tokenInfo.GetPropertyValue("Text", true);
					ret = ctrl;
				}

				if ("button".Equals(display, StringComparison.InvariantCultureIgnoreCase))
				{
					var ctrl = new Button();
					ctrl.CausesValidation = false;
					ctrl.Text = tokenInfo.GetPropertyValue("Text", true);
					ret = ctrl;
				}

				if (ret != null)
				{
					tokenInfo.Handled = true;

					// zpracuju atributy
					tokenInfo.IgnoreProperties = true;

					// doplním atributy controlu
					CommonTemplateTokenHandlers.SetControlAttributes(ret, tokenInfo);

					// A user_PrintPostDetail.aspx in the module directory is preferred when the
					// file exists on disk; otherwise PrintPostDetail.aspx is used.
					string url = FENDANIA.Portal.PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.QPublish) + "user_PrintPostDetail.aspx";
					if(!System.IO.File.Exists(MapPath(url))) url = FENDANIA.Portal.PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.QPublish) + "PrintPostDetail.aspx";
					(ret as WebControl).Attributes["onclick"] = string.Format("window.open('{0}?PostIC={1}&PostU={2}'); return false;", ResolveUrl(url), tokenInfo.GetPropertyValue("PostIC") ?? PostIC.ToString(), tokenInfo.GetPropertyValue("PostU") ?? PostU.ToString());
				}
			}

            if (ret != null)
            {
                tokenInfo.Handled = true;
                // Any control created above is marked handled and passed through
                // ProcessBeforeAfterHtmlProperty before it is returned.
                ret = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, ret);
            }

            if (!tokenInfo.Handled) ret = PublishTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);
			return ret;
		}

		private protected string GetNodeIfEmpty(string value)
		{
			// Returns the value unchanged when it is non-empty, otherwise the configured default
			// node.
			return !string.IsNullOrEmpty(value) ? value : PortalController.Settings.GetDefaultNode();
		}

		private bool CheckUrl(IQIPublishPost qiPost)
		{
			IQIPublishPostGroupsController postGroupController = PortalController.GetService<IQIPublishPostGroupsController>();

			string postGroupLink = postGroupController.CreateDetailLink(qiPost);
			// AlwaysUseMainGoodsGroupPath defaults to "true", so the redirect applies unless the
			// setting turns it off.
			bool forceUrlRewrite = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "AlwaysUseMainGoodsGroupPath", "true"));
			if (forceUrlRewrite)
			{
                Uri uri = new Uri(postGroupLink);

                string qsPart = "";
                // RawUrl is split at the first '?'. For "/blog/old-name?x=1" the path is
                // "/blog/old-name" and qsPart is "?x=1", which is carried over to the redirect
                // target.
                string path = this.Request.RawUrl;
                int qsPartPos = path.IndexOf('?');
                if (qsPartPos > -1)
                {
                    qsPart = path.Substring(qsPartPos);
                    path = path.Substring(0, qsPartPos);
                }

                // Only the path is compared with the canonical link's AbsolutePath, so scheme,
                // host and query differences do not cause a redirect.
                if (path != uri.AbsolutePath)
                {
                    PortalController.Navigation.RedirectPermanent(postGroupLink + qsPart);
                    return false;
                }
            }

            // Reached when the path already matches or the setting is off; the canonical link is
            // then recorded for the page.
            this.CreateSelfRefCanon(postGroupLink);
			return true;
		}
    }
}
