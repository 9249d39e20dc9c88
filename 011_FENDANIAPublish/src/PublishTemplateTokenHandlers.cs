/*
 * Turns publishing-module template tokens into ASP.NET Web Forms controls. Two dispatchers
 * lowercase the token name and send known tokens to builder methods: category tree, post view,
 * list and detail links and tags in one, and attachments, attachment count and breadcrumb in the
 * other. A built control goes through CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty,
 * and unmatched tokens go to CommonTemplateTokenHandlers.ProcessToken. Builders read token
 * properties and find the post or group from explicit IC/U properties, the token's entities or the
 * owning TemplateHelper's default entity, then query tags or attachments through entity factories.
 * Many builders also change the TokenInfo itself (Handled, IgnoreProperties, Value, removed
 * properties), and main-picture attachment arrays are cached on each post under
 * "System.Attachments.MainPicture".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Data;
using System.Globalization;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.Compilation;
using System.Web.Caching;
using System.Security.Cryptography;
using System.Security;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Collections;
using System.Reflection.Emit;

#pragma warning disable CS1574, CS1591

namespace FENDANIA.Publish
{
    /// <summary>
    /// Serves as the ITokenHandler for posts through ProcessToken and also exposes
    /// GlobalPublishTokenHandler as a static entry point; all builders are static and share one
    /// static UserControl used only to load .ascx files.
    /// </summary>
    public class PublishTemplateTokenHandlers : FENDANIA.Portal.ITokenHandler<IQIPublishPost>
    {
        #region Product Admin Steering

        /// <summary>
        /// Dispatches six publishing token names; every other name falls through to the common
        /// handlers unless a builder already marked the token handled.
        /// </summary>
        public static System.Web.UI.Control GlobalPublishTokenHandler(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
            // When the owning template's current section is not visible, nothing is rendered and
            // the token is returned unhandled as null, before any builder runs.
            if (th != null && !th.IsCurrentVisible) return null;

            // Invariant lowercasing makes matching case-insensitive without culture effects, so
            // "PostView" and "POSTVIEW" both reach the "postview" case.
            string tokenlc = tokenInfo.TokenName.ToLowerInvariant();
            Control c = null;

            switch (tokenlc)
            {
                case "postcategorytree":
                    // Handled is set before each builder runs, so a builder that returns null
                    // still counts as consumed and the fallback at the end is skipped; the token
                    // then renders nothing.
                    tokenInfo.Handled = true;
                    c = CreateCategoryTreeControl(tokenInfo);
                    break;

                case "postview":
                    tokenInfo.Handled = true;
                    c = CreatePostViewControl(tokenInfo);
                    break;

                case "postlistlink":
                    tokenInfo.Handled = true;
                    c = CreatePostListLink(tokenInfo);
                    break;

                case "postdetaillink":
                    tokenInfo.Handled = true;
                    c = CreateDetailLinkControl(tokenInfo);
                    break;

                case "postgroupdetaillink":
                    tokenInfo.Handled = true;
                    c = CreateGroupDetailLinkControl(tokenInfo);
                    break;

                case "posttags":
                    tokenInfo.Handled = true;
                    c = CreatePostTagsControl(tokenInfo);
                    break;
            }

            if (c != null)
            {
                tokenInfo.Handled = true;
                // Literal results are flagged with IgnoreProperties; other control types keep
                // whatever flag the builder set.
                if (c is LiteralControl) tokenInfo.IgnoreProperties = true;
                c = (FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, c));
            }

            // The common handlers get the token only when no case matched, that is when c is null
            // and no builder set Handled.
            if (c == null && !tokenInfo.Handled)
            {
                //let CommonTemplateTokenHandlers process it
                c = (FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessToken(tokenInfo));
            }


            return c;
        }
        #endregion Product Admin Steering

        #region Goods Admin Steering

        /// <summary>
        /// Interface entry point; all work is in the static ProcessTokenInfo so the same logic can
        /// be called without an instance.
        /// </summary>
        public System.Web.UI.Control ProcessToken(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            return ProcessTokenInfo(tokenInfo);
        }

        /// <summary>
        /// Dispatches attachment, attachmentcount and breadcrumb tokens, with the same visibility
        /// check, before/after wrapping and fallback as GlobalPublishTokenHandler.
        /// </summary>
        public static System.Web.UI.Control ProcessTokenInfo(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
            if (th != null && !th.IsCurrentVisible) return null;

            string tokenlc = tokenInfo.TokenName.ToLowerInvariant();
            Control c = null;

            switch (tokenlc)
            {
                case "attachment":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    // Passing null post and id makes GetAttachment take the SearchCode property
                    // and find the post from the token or its template; the casts select the post
                    // overload instead of the array overload.
                    c = GetAttachment((IQIPublishPost)null, (string)null, tokenInfo);
                    break;

                case "attachmentcount":
                    tokenInfo.Handled = true;
                    tokenInfo.IgnoreProperties = true;
                    // The count is stored as an int in Value and printed with invariant culture,
                    // so 3 becomes "3" under any page culture.
                    int count = GetAttachmentCount(null, null, tokenInfo);
                    tokenInfo.Value = count;
                    c = new LiteralControl(count.ToString(CultureInfo.InvariantCulture));
                    break;

                case "breadcrumb":
                    // Handled is not set here in advance; it becomes true only at the check below
                    // when CreateBreadCrumb returns a control.
                    c = CreateBreadCrumb(tokenInfo);
                    break;
            }

            if (c != null)
            {
                tokenInfo.Handled = true;
                if (c is LiteralControl) tokenInfo.IgnoreProperties = true;
                c = (FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, c));
            }

            if (c == null && !tokenInfo.Handled)
            {
                //let CommonTemplateTokenHandlers process it
                c = (FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessToken(tokenInfo));
            }


            return c;
        }
        #endregion Goods Admin Steering

        #region Goods
        #region CreatePostTagsControl
        
        /// <summary>
        /// Lists tags either for one post, given by IC/U or PostIC/PostU, or for all posts when no
        /// id is given. Each tag is rendered through an item template, "PostTags.htm" by default.
        /// If that template cannot be loaded, each tag becomes a link to the PostList function with
        /// a Tag query. Items are joined by Separator or ItemSeparator, ", " by default. The method
        /// returns null when no tag factory of the expected type exists.
        /// </summary>
        private static Control CreatePostTagsControl(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;

            Control result = null;

            string postIC = tokenInfo.GetPropertyValue("IC", true);
            string postU = tokenInfo.GetPropertyValue("U", true);
            // The PostIC/PostU pair is consulted only when IC is empty, and then both values are
            // taken from that pair.
            if (string.IsNullOrEmpty(postIC))
            {
                postIC = tokenInfo.GetPropertyValue("PostIC", true);
                postU = tokenInfo.GetPropertyValue("PostU", true);
            }


            // ic stays 0 without an id and selects the all-tags query below; when an IC is
            // present, both IC and U must parse or the Parse exception propagates.
            long ic = 0; int u = 0;
            if (!string.IsNullOrEmpty(postIC))
            {
                ic = Int64.Parse(postIC);
                u = Int32.Parse(postU);
            }

            IEnumerable<IQITag> tags = null;
            // The factory is cast to IQITagSQLFactory; when the registered factory is another
            // type, tags stays null and the method returns null.
            var factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IQITag>() as IQITagSQLFactory;
            if (factory != null)
            {
                // Any ic of zero or below lists all post tags, sorted by the SortBy property or
                // "TagName".
                if(ic <= 0)
                {
                    tags = factory.GetPostTags(tokenInfo.GetPropertyValue("SortBy")??"TagName");
                }
                else
                {
                    tags = factory.GetPostTags(ic, u);
                }
            }
            if (tags != null)
            {
                result = new Control();

                string tagTemplate = tokenInfo.GetPropertyValue("ItemTemplate") ?? tokenInfo.GetPropertyValue("Template") ?? tokenInfo.GetPropertyValue("TemplateName") ?? "PostTags.htm";
                // Materialised once so Count can drive the separator test in both loops.
                List<IQITag> l = tags.ToList();
                var separator = tokenInfo.GetPropertyValue("Separator") ?? tokenInfo.GetPropertyValue("ItemSeparator") ?? ", ";

                var orgTH = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);

                // A child TemplateHelper built from the token's own helper renders each tag; a
                // null GetTemplateInfo sends control to the plain-link branch instead.
                var th = new FENDANIA.Portal.TemplateHelper(orgTH, tagTemplate);
                if (th.GetTemplateInfo() != null)
                {
                    th.FormatFieldValueHandler = FENDANIA.Portal.TemplateHelper.FormatFieldValue;
                    th.CurrentTemplateFolder = null;
                    // Tokens the tag template does not know are forwarded to the outer template's
                    // UnknownTokenDelegate, so outer-level custom tokens still resolve inside each
                    // tag.
                    th.UnknownTokenDelegate = (FENDANIA.Portal.TokenInfo tInfo) =>
                    {
                        if (orgTH.UnknownTokenDelegate != null) return orgTH.UnknownTokenDelegate(tInfo);
                        return null;
                    };
                    // The same helper is reused for every tag, and the "Tag" entity and
                    // DefaultEntity are replaced before each Process call; separators go only
                    // between items, so 3 tags give tag, sep, tag, sep, tag.
                    for (int i = 0; i < l.Count; i++)
                    {
                        var tag = l[i];
                        th.AddEntity("Tag", tag);
                        th.DefaultEntity = tag;

                        var c = th.Process();
                        if (c != null) result.Controls.Add(c);
                        if (!string.IsNullOrEmpty(separator) && (i < l.Count - 1))
                        {
                            result.Controls.Add(new LiteralControl(separator));
                        }
                    }
                }
                else
                {
                    // The PostList function URL is looked up once and shared by every tag link.
                    string postListLink = FENDANIA.Portal.PortalController.Functions.GetFunctionUrl(FENDANIA.Portal.PortalController.Functions.GetFunction("PostList"));
                    for (int i = 0; i < l.Count; i++)
                    {
                        var tag = l[i];
                        // Tag names are escaped with Uri.EscapeDataString, so "C# & .NET" becomes
                        // "?Tag=C%23%20%26%20.NET".
                        string link = "?Tag=" + Uri.EscapeDataString(tag.TagName);
                        var c = FENDANIA.Portal.CommonTemplateTokenHandlers.CreateLink(tokenInfo, "link", tag.TagName, postListLink + link, null);

                        result.Controls.Add(c);
                        if (!string.IsNullOrEmpty(separator) && (i < l.Count - 1))
                        {
                            result.Controls.Add(new LiteralControl(separator));
                        }
                    }
                }
            }

            return result;
        }
        #endregion CreatePostTagsControl
        #region CreatePostView

        /// <summary>
        /// Builds a PostDetail control for one post whose IC and U must both parse. A missing or
        /// bad value raises a DisplayableException that quotes the raw value. IC/U properties win
        /// over PostIC/PostU, which are read only when IC is empty.
        /// </summary>
        static Control CreatePostViewControl(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            string ic = tokenInfo.GetPropertyValue("IC", true);
            string u = tokenInfo.GetPropertyValue("U", true);
            if (string.IsNullOrEmpty(ic))
            {
                //allow the usage of PostIC/PostU parameters to pass the post id
                ic = tokenInfo.GetPropertyValue("PostIC", true);
                u = tokenInfo.GetPropertyValue("PostU", true);
            }

            long lIC;
            // TryParse fails on null, so a missing IC throws with an empty value, for example
            // "[PostView] - Invalid Post IC: ".
            if (!long.TryParse(ic, out lIC))
                throw new FENDANIA.Portal.DisplayableException("[PostView] - Invalid Post IC: " + ic);

            Int32 lU;
            if (!int.TryParse(u, out lU)) 
                throw new FENDANIA.Portal.DisplayableException("[PostView] - Invalid Post U: " + u);

            var postDetailView = new FENDANIA.Publish.Controls.PostDetail(lIC, lU, tokenInfo);

            string template = tokenInfo.GetPropertyValue("ItemTemplate") ?? tokenInfo.GetPropertyValue("Template") ?? tokenInfo.GetPropertyValue("TemplateName");
            // Template aliases are tried as ItemTemplate, then Template, then TemplateName;
            // PostDetail keeps its own TemplateName unless a non-empty one is found.
            if (!string.IsNullOrEmpty(template)) postDetailView.TemplateName = template;

            return postDetailView;
        }
        #endregion CreatePostView
        #region CategoryTree
        
        /// <summary>
        /// treetype "5" delegates to PostCategoryTreeTemplate. Any other value loads an .ascx from
        /// the Publish controls directory, trying in order a user_ file, then for anonymous
        /// visitors an anonymous_ file, then the default PostCategoryTree.ascx. When none exists on
        /// disk, a literal "not found" message naming the last path tried is returned instead of a
        /// control.
        /// </summary>
        public static Control CreateCategoryTreeControl(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            // Exact ordinal comparison, so only the string "5" selects the template tree; " 5" or
            // a missing property take the .ascx path.
            if(tokenInfo.GetPropertyValue("treetype") == "5")
            {//iframetree
                var th = new PostCategoryTreeTemplate();
                return th.CreateControl(tokenInfo);
            }

            Control c;
            string controlDirectory = FENDANIA.Portal.PortalController.Settings.GetControlsDirectory(FENDANIA.Portal.FunctionModule.Publish);
            string controlToken = controlDirectory + "user_PostCategoryTree.ascx";

            //if there is no user or current is anonymous, use the anonymous control
            if(FENDANIA.Portal.PortalController.Security.IsAnonymous())
            {
                // The anonymous variant replaces the user_ name only if its file exists under the
                // mapped server path.
                if (File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath(controlDirectory + "anonymous_PostCategoryTree.ascx")))
                    controlToken = controlDirectory + "anonymous_PostCategoryTree.ascx";
            }
            //if user or anonymous specific control does not exist, then use the default control
            if (!File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath(controlToken))) controlToken = controlDirectory + "PostCategoryTree.ascx";

            // Third existence check: if even the default PostCategoryTree.ascx is missing, the
            // literal message below is returned.
            if (File.Exists(TELVINIA.Utils.Web.HttpCallContext.Current.Server.MapPath(controlToken)))
            {
                // LoadControl is an instance member of TemplateControl, so the static method loads
                // through the shared _tmpUserControl.
                c = _tmpUserControl.LoadControl(controlToken);
            }
            else
            {
                return new LiteralControl("PostCategoryTree control \"" + controlToken + "\" not found.");
            }

            // Controls that implement ITokenAware receive the token through SetToken; others are
            // returned as loaded.
            FENDANIA.Portal.ITokenAware ta = c as FENDANIA.Portal.ITokenAware;
            if (ta != null) ta.SetToken(tokenInfo);

            return c;
        }
        #endregion CategoryTree
        #region OtherMethods
        /// <summary>
        /// Fills the main-picture cache for many posts with one query. All "MainPicture"
        /// attachments of the given posts are read once, then each post gets its own array under
        /// "System.Attachments.MainPicture". Later GetAttachment calls for MainPicture on those
        /// posts find the cache and skip their own query. When the factory is null, no post is
        /// touched.
        /// </summary>
        public static void FillPostsMainPictures(IList<IQIPublishPost> posts)
        {
            if (posts == null) return;

            // One condition covers the IC/U pairs of all given posts and is narrowed to SearchCode
            // equal to "MainPicture".
            var criteria = FENDANIA.Portal.PortalUtils.AddICUCondition("PostIC", "PostU", posts.Cast<FENDANIA.Portal.IQIObjectBase>().ToList())
                            .And("SearchCode", "MainPicture", TELVINIA.Utils.Data.ComparsionOperator.Equals);
            
            var factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IQIPublishPostAttachment>();

            try
            {
                if (factory != null)
                {
                    // Sets the same NoData user parameter that GetAttachment sets for main-picture
                    // queries, so both fill the cache the same way.
                    factory.UserParams["NoData"] = true;
                    // int.MaxValue as the row limit means no practical cap; the null sort argument
                    // leaves ordering to the factory.
                    var attachments = factory.GetEntities<IQIPublishPostAttachment>(criteria, null, int.MaxValue);

                    for (int i = 0; i < posts.Count; i++)
                    {
                        var post = posts[i];

                        if (attachments != null)
                        {
                            // Attachments are split per post in memory by matching PostIC/PostU,
                            // which costs posts × attachments comparisons; a post without a match
                            // gets an empty array.
                            var a = attachments.Where(x=>post.Equals(x.PostIC, x.PostU)).ToArray();
                            post["System.Attachments.MainPicture"] = a;
                        }
                        else
                        {
                            // When the query returns null, every post still gets an empty array,
                            // so GetAttachment sees a non-null cache entry and does not query
                            // again.
                            post["System.Attachments.MainPicture"] = new IQIPublishPostAttachment[0];
                        }
                    }
                }
            }
            finally
            {
                // Runs even when GetEntities throws, and also when the factory lookup returned
                // null.
                FENDANIA.Portal.EntityHelper.DisposeEntityFactory(factory);
            }
        }

        /// <summary>
        /// True when at least one attachment matches the id list. With no token, the post and
        /// attachmentId must be passed in and no Type filter applies.
        /// </summary>
        public static bool HasAttachment(IQIPublishPost post, string attachmentId)
        {
            var cnt = GetAttachmentCount(post, attachmentId, null);
            return cnt > 0;
        }

        /// <summary>
        /// Counts a post's attachments matching a comma- or semicolon-separated id list. It uses
        /// the same grammar as GetAttachment: "*" wildcards, "null" for no SearchCode, and "!" for
        /// exclusions. Any failure is logged, wrapped with the post's IC/U when known, and then
        /// rethrown.
        /// </summary>
        public static int GetAttachmentCount(IQIPublishPost post, string attachmentId, FENDANIA.Portal.TokenInfo tokenInfo)
        {
            int cnt = 0;
            try
            {
                // An empty id falls back to the token's SearchCode property; with a null token,
                // attachmentId must already be set.
                if (string.IsNullOrEmpty(attachmentId) && tokenInfo != null) attachmentId = tokenInfo.GetPropertyValue("SearchCode");
                string attCode;
                // Strips the 11-character "Attachment." prefix, so "Attachment.Logo" becomes
                // "Logo"; attCode keeps this whole-string value until the loop overwrites it.
                if (attachmentId.StartsWith("Attachment.")) attCode = attachmentId.Substring(11); else attCode = attachmentId;
                // The post is resolved in order: the argument, the token's "Post" entity, then the
                // template's DefaultEntity; without one, the count stays 0.
                if(post == null)
                {
                    post = tokenInfo?.GetEntity("Post") as  IQIPublishPost;
                    if(post == null)
                    {
                        var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                        post = th?.DefaultEntity as IQIPublishPost;
                    }
                }
                if (post != null)
                {
                    // "Logo;Photo*,!Thumb" splits into "Logo", "Photo*" and "!Thumb"; each part is
                    // trimmed, and empty parts are skipped.
                    var codes = attachmentId.Split(new char[] { ',', ';' });
                    List<string> excomponents = new List<string>();

                    var cond = new FENDANIA.Portal.Data.SqlEntityCondition("PostIC", post.IC).And("PostU", post.U, TELVINIA.Utils.Data.ComparsionOperator.Equals);
                    var type = tokenInfo?.GetPropertyValue("Type");
                    // Type narrows the count only when it parses as an integer; a non-numeric Type
                    // is ignored without error.
                    if (!string.IsNullOrEmpty(type))
                    {
                        if (int.TryParse(type, out var iType))
                        {
                            cond = cond.And("Type", iType, TELVINIA.Utils.Data.ComparsionOperator.Equals);
                        }
                    }
                    // scond starts empty and collects the positive codes joined with Or; positives
                    // counts how many were added.
                    TELVINIA.Utils.Data.Condition scond = new FENDANIA.Portal.Data.SqlEntityCondition();
                    int positives = 0;
                    bool nullAllowed = false;
                    for (int i = 0; i < codes.Length; i++)
                    {
                        attachmentId = codes[i].Trim();
                        if (string.IsNullOrEmpty(attachmentId)) continue;
                        // Exclusions keep their text after "!" without the "Attachment." strip or
                        // the "*" conversion and are handled after the loop.
                        if (attachmentId.StartsWith("!"))
                        {
                            excomponents.Add(attachmentId.Substring(1));
                            continue;
                        }
                        attCode = attachmentId.StartsWith("Attachment.") ? attachmentId.Substring(11) : attachmentId;
                        // "*" becomes the SQL LIKE wildcard, so "Photo*" gives SearchCode LIKE
                        // "Photo%". A lone "*" becomes "%", adds nothing and is not counted, so it
                        // places no SearchCode restriction.
                        attCode = attCode.Replace("*", "%");
                        if(attCode.Contains("%"))
                        {
                            if(attCode != "%")
                            {
                                positives++;
                                scond = scond.Or("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Like);
                            }
                        }
                        else
                        {
                            positives++;
                            // "null" in any case matches attachments without a SearchCode and sets
                            // nullAllowed, which later stops the extra Is clause from being added
                            // to the exclusions.
                            if(attCode.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                            {
                                nullAllowed = true;
                                scond = scond.Or("SearchCode", null, TELVINIA.Utils.Data.ComparsionOperator.Is);
                            }
                            else
                            {
                                scond = scond.Or("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Equals);
                            }
                        }
                    }
                    // With exclusions but no positive code, scond becomes an Is test against
                    // attCode. That value is the last non-excluded code processed, or the
                    // prefix-stripped input from the top when every code was excluded.
                    if(positives == 0 && excomponents.Count > 0)
                    {
                        scond = new FENDANIA.Portal.Data.SqlEntityCondition("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Is);
                    }
                    cond = cond.And(scond);

                    // Exclusions are joined with And: "!null" requires a SearchCode to be present
                    // (IsNot null), and any other text adds a NotLike test.
                    if(excomponents.Count > 0)
                    {
                        TELVINIA.Utils.Data.Condition ccond = new FENDANIA.Portal.Data.SqlEntityCondition();
                        for (int i = 0; i < excomponents.Count; i++)
                        {
                            if (excomponents[i].Equals("null", StringComparison.InvariantCultureIgnoreCase))
                            {
                                nullAllowed = true;
                                ccond = ccond.And("SearchCode", null, TELVINIA.Utils.Data.ComparsionOperator.IsNot);
                            }
                            else
                            {
                                ccond = ccond.And("SearchCode", excomponents[i], TELVINIA.Utils.Data.ComparsionOperator.NotLike);
                            }
                        }
                        // With only non-null exclusions and no positives, the exclusion group is
                        // extended with an Or on the same Is test against attCode used above.
                        if (!nullAllowed && positives == 0 && excomponents.Count > 0)
                            ccond = ccond.Or("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Is);
                        cond = cond.And(ccond);
                    }

                    // Only a count is fetched; no attachment entities or data are loaded here.
                    cnt = FENDANIA.Portal.EntityHelper.GetEntitiesCount<IQIPublishPostAttachment>(cond);
                }
            }
            catch(Exception exc)
            {
                // post can still be null if the failure came before it was resolved, and then the
                // original exception is logged unwrapped.
                if (post != null)
                    exc = new Exception(string.Format("Exception reading attachment for post ICU: {0},{1}", post.IC, post.U), exc);
                FENDANIA.Portal.PortalController.Logging.LogException(exc, "GetAttachment", null);
                // throw; rethrows the original exception with its stack; the wrapped exception
                // exists only in the log.
                throw;
            }

            return cnt;
        }

        /// <summary>
        /// Resolves the id list (default "*" meaning all), the post and a query condition, then
        /// loads attachments: from the post's main-picture cache when the code is MainPicture,
        /// otherwise from the factory. With no result it can substitute a DefaultImage placeholder.
        /// It then makes the post visible to the token under the Entity name and renders through
        /// the array overload. It returns null when no post can be found.
        /// </summary>
        public static System.Web.UI.Control GetAttachment(IQIPublishPost post, string attachmentId, FENDANIA.Portal.TokenInfo tokenInfo)
        {
            if (string.IsNullOrEmpty(attachmentId) && tokenInfo != null) attachmentId = tokenInfo.GetPropertyValue("SearchCode");
            // The default "*" becomes "%" in the loop and adds no SearchCode filter, so every
            // attachment of the post is returned, subject only to Type.
            if (string.IsNullOrEmpty(attachmentId)) attachmentId = "*";
            string attCode;
            bool isMainPicture;
            if (post == null)
            {
                post = tokenInfo?.GetEntity("Post") as IQIPublishPost;
                if (post == null)
                {
                    var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                    post = th?.DefaultEntity as IQIPublishPost;
                }
            }
            if (post != null)
            {
                // attCode starts as the whole id string, so the MainPicture test and
                // exclusion-only logic below have a value even when no positive code sets it.
                attCode = attachmentId;
                var codes = attachmentId.Split(new char[] { ',', ';' });
                List<string> excomponents = new List<string>();

                var cond = FENDANIA.Portal.PortalUtils.AddICUCondition("PostIC", "PostU", post.IC, post.U);
                var type = tokenInfo?.GetPropertyValue("Type");
                if (!string.IsNullOrEmpty(type))
                {
                    if (int.TryParse(type, out var iType))
                    {
                        cond = cond.And("Type", iType, TELVINIA.Utils.Data.ComparsionOperator.Equals);
                    }
                }
                TELVINIA.Utils.Data.Condition scond = new FENDANIA.Portal.Data.SqlEntityCondition();
                int positives = 0;
                bool nullAllowed = false;
                for (int i = 0; i < codes.Length; i++)
                {
                    attachmentId = codes[i].Trim();
                    if (string.IsNullOrEmpty(attachmentId)) continue;
                    if (attachmentId.StartsWith("!"))
                    {
                        excomponents.Add(attachmentId.Substring(1));
                        continue;
                    }
                    attCode = attachmentId.StartsWith("Attachment.") ? attachmentId.Substring(11) : attachmentId;
                    isMainPicture = "MainPicture".Equals(attCode, StringComparison.InvariantCultureIgnoreCase);

                    attCode = attCode.Replace("*", "%");
                    if (attCode.Contains("%"))
                    {
                        if (attCode != "%")
                        {
                            positives++;
                            scond = scond.Or("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Like);
                        }
                    }
                    else
                    {
                        positives++;
                        if (attCode.Equals("null", StringComparison.InvariantCultureIgnoreCase))
                        {
                            nullAllowed = true;
                            scond = scond.Or("SearchCode", null, TELVINIA.Utils.Data.ComparsionOperator.Is);
                        }
                        else
                        {
                            scond = scond.Or("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Equals);
                        }
                    }
                }
                // Unlike GetAttachmentCount, an exclusion-only list keeps the empty positive group
                // here instead of replacing it with an Is test.
                cond = cond.And(scond);
                if (excomponents.Count > 0)
                {
                    TELVINIA.Utils.Data.Condition ccond = new FENDANIA.Portal.Data.SqlEntityCondition();
                    for (int i = 0; i < excomponents.Count; i++)
                    {
                        if (excomponents[i].Equals("null", StringComparison.InvariantCultureIgnoreCase))
                        {
                            nullAllowed = true;
                            ccond = ccond.And("SearchCode", null, TELVINIA.Utils.Data.ComparsionOperator.IsNot);
                        }
                        else
                        {
                            ccond = ccond.And("SearchCode", excomponents[i], TELVINIA.Utils.Data.ComparsionOperator.NotLike);
                        }
                    }
                    if (!nullAllowed && positives == 0 && excomponents.Count > 0)
                        ccond = ccond.Or("SearchCode", attCode, TELVINIA.Utils.Data.ComparsionOperator.Is);
                    cond = cond.And(ccond);
                }

                IQIPublishPostAttachment[] atts = null;
                // The MainPicture decision uses the last processed code: "Attachment.MainPicture"
                // gives true, but "MainPicture,Logo" gives false because attCode ends as "Logo".
                isMainPicture = "MainPicture".Equals(attCode, StringComparison.InvariantCultureIgnoreCase);
                if (isMainPicture)
                {
                    // A missing or non-array cache entry yields null and leads to the query below;
                    // an empty array counts as cached.
                    atts = post["System.Attachments.MainPicture"] as IQIPublishPostAttachment[];
                }

                // The query runs only when no cached array was found, so posts prepared by
                // FillPostsMainPictures skip it for MainPicture.
                if(atts == null)
                {
                    var factory = FENDANIA.Portal.EntityHelper.GetEntityFactory<IQIPublishPostAttachment>();

                    try
                    {
                        if (factory != null)
                        {
                            if (isMainPicture)
                            {
                                factory.UserParams["NoData"] = true;
                            }
                            // tokenInfo must be non-null from here on, since SortBy is read from
                            // it without a null check.
                            string sortby = tokenInfo.GetPropertyValue("SortBy");
                            atts = factory.GetEntities<IQIPublishPostAttachment>(cond, sortby, int.MaxValue)?.ToArray();
                            if (isMainPicture)
                            {
                                // The result is cached even when empty, as a zero-length array, so
                                // later calls for the same post skip the query.
                                post["System.Attachments.MainPicture"] = atts ?? new IQIPublishPostAttachment[0];
                            }
                        }
                    }
                    finally
                    {
                        FENDANIA.Portal.EntityHelper.DisposeEntityFactory(factory);
                    }
                }
                // With no attachments, a placeholder is built only when the token has DefaultImage
                // and either DisplayType is Image or the code is MainPicture; otherwise atts stays
                // empty and the array overload returns null.
                if(atts == null || atts.Length == 0)
                {
                    bool isImage = "Image".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase);
                    if (tokenInfo.HasProperty("DefaultImage") && (isImage || "MainPicture".Equals(attCode, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        // The placeholder takes its Name from DefaultImage, has Image type and
                        // SearchCode "*default*", and is neither saved nor written into the post's
                        // cache.
                        var att = new QIPublishPostAttachment();
                        att["Name"] = tokenInfo.GetPropertyValue("DefaultImage");
                        att["Type"] = FENDANIA.Portal.QIAttachmentTypes.Image;
                        att["SearchCode"] = "*default*";
                        atts = new IQIPublishPostAttachment[] { att };
                    }
                }
                // The post is registered under the Entity property, "Post" by default, so the
                // array overload and nested item templates can fetch it with GetEntity.
                string entityName = tokenInfo.GetPropertyValue("Entity");
                if (string.IsNullOrEmpty(entityName)) entityName = "Post";
                // When the token already has entities but none under that name is a post, the post
                // is added to the template helper rather than to the token's own collection.
                if (tokenInfo.Entities != null)
                {
                    var p = tokenInfo.Entities[entityName] as IQIPublishPost;
                    if (p == null)
                    {
                        FENDANIA.Portal.TemplateHelper th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                        th.AddEntity(entityName, post);
                    }
                }
                else
                {
                    var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                    if (th != null) 
                    {
                        th.AddEntity(entityName, post);
                    }
                    else
                    {
                        // Without any template helper, the token gets a new entity collection that
                        // holds only this post.
                        var entities = new Dictionary<string, FENDANIA.Portal.IEntity>();
                        entities.Add(entityName, post);
                        tokenInfo.Entities = entities;
                    }
                }

                return GetAttachment(atts, tokenInfo);
            }
            return null;
        }

        /// <summary>
        /// Renders an attachment array. With ItemTemplate or TextTemplate, each attachment goes
        /// through a child template; otherwise output depends on type. Text notes become formatted
        /// text, links become hyperlinks or raw URLs, and file links become download links unless
        /// image display is requested. Everything else becomes an image with lightbox, detail-link,
        /// lazy-load and html.* attribute options. Items are separated by Separator or
        /// "&lt;br/&gt;". Url-style display returns early with only the first qualifying
        /// attachment. Null or empty input returns null.
        /// </summary>
        public static System.Web.UI.Control GetAttachment(IQIPublishPostAttachment[] attachments, FENDANIA.Portal.TokenInfo tokenInfo)
        {
            if (attachments == null || attachments.Length == 0) return null;
            // The post comes from the entity named by the Entity property, "Post" by default; file
            // and image URLs are built from its Name.
            var post = tokenInfo.GetEntity(tokenInfo.GetPropertyValue("Entity") ?? "Post") as IQIPublishPost;
            try
            {
                Control c = null;

                bool showAsImage = "Image".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase);
                bool showAsUrl = "Url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase);
                bool showAsLightBox = "LightBox".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase);
                bool lazyLoad = false;
                // Lazy loading is possible only when the jquery.unveil script include is
                // registered; it is then on unless LazyLoad is given and false, so
                // LazyLoad="false" turns it off.
                if(FENDANIA.Portal.PortalController.WebPage.IsScriptIncludeRegistered("jquery.unveil"))
                {
                    lazyLoad = !tokenInfo.HasProperty("LazyLoad") || TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("LazyLoad"));
                }
                // "ImageUrl" combines both flags: the image branch is used but only its URL is
                // returned as text.
                if ("ImageUrl".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
                {
                    showAsImage = true;
                    showAsUrl = true;
                }

                c = new Control();
                FENDANIA.Portal.TemplateHelper th = null;
                for (int n = 0; n < attachments.Length; n++)
                {
                    var attachment = attachments[n];
                    var type = attachment.Type;
                    var attId = System.Web.HttpUtility.UrlEncode(attachment.SearchCode);
                    var itemTemplate = tokenInfo.GetPropertyValue("ItemTemplate");
                    var textTemplate = tokenInfo.GetPropertyValue("TextTemplate");
                    // With either template property set, the attachment is rendered only through
                    // the child template; continue also skips the separator step at the loop's
                    // end, so templated items sit next to each other.
                    if (!string.IsNullOrEmpty(itemTemplate) || !string.IsNullOrEmpty(textTemplate))
                    {
                        var orgTH = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);

                        th = new FENDANIA.Portal.TemplateHelper(orgTH, itemTemplate);
                        th.CurrentTemplateFolder = null;
                        // Inside the child template, a "url" token clones the outer token and
                        // forces DisplayType Url. It drops both template properties so the
                        // recursion cannot re-enter this branch, then renders just this attachment
                        // and returns its URL text; an empty URL yields null. Other unknown tokens
                        // go to the outer template's delegate.
                        th.UnknownTokenDelegate = (FENDANIA.Portal.TokenInfo tInfo) =>
                        {
                            if (tInfo.TokenName.Equals("url", StringComparison.InvariantCultureIgnoreCase))
                            {
                                tInfo.Handled = true;
                                tInfo.IgnoreProperties = true;
                                var atInfo = tokenInfo.Clone();
                                atInfo.SetProperty("DisplayType", "Url");
                                atInfo.RemoveProperty("ItemTemplate"); atInfo.RemoveProperty("TextTemplate");
                                string s = TELVINIA.Web.Utils.GetControlValue(PublishTemplateTokenHandlers.GetAttachment(new[] { attachment }, atInfo));
                                if (string.IsNullOrEmpty(s)) return null;
                                tInfo.Value = s;
                                return FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tInfo, new LiteralControl(s));
                            }
                            else if (orgTH.UnknownTokenDelegate != null) return orgTH.UnknownTokenDelegate(tInfo);
                            return null;
                        };

                        // Both the attachment and the post are exposed to the child template, and
                        // the attachment is the default entity for unqualified fields.
                        th.AddEntity("Attachment", attachment);
                        th.AddEntity("Post", post);
                        th.DefaultEntity = attachment;

                        // TextTemplate wins: it is processed as inline template text; otherwise
                        // the helper processes the ItemTemplate file it was built with.
                        var t = !string.IsNullOrEmpty(textTemplate) 
                                    ? th.Process(textTemplate)
                                    : th.Process();
                        if(t != null) c.Controls.Add(t);
                        continue;
                    }
                    
                    // Text notes decode Data as UTF-8 and pass it through AutoFormatText with the
                    // token; a note without Data renders nothing.
                    if (type == FENDANIA.Portal.QIAttachmentTypes.TextNote)
                    {
                        if (attachment.Data != null)
                        {
                            var l = new LiteralControl(FENDANIA.Portal.PortalController.Globalization.AutoFormatText(Encoding.UTF8.GetString(attachment.Data), tokenInfo));
                            c.Controls.Add(l);
                        }
                    }
                    else if (type == FENDANIA.Portal.QIAttachmentTypes.Link)
                    {
                        string content;
                        // The link target is the UTF-8 text in Data when present, otherwise
                        // FileName.
                        if (attachment.Data != null) content = Encoding.UTF8.GetString(attachment.Data);
                        else content = attachment.FileName;
                        // When both are missing, only a warning naming the attachment and post
                        // IC/U is logged, and no control is added.
                        if (content == null)
                        {
                            FENDANIA.Portal.PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Warning, "GetAttachment", null, 
                                              string.Format("Attachment '{0}'({1},{2}) for post '{3},{4}' is of type 'link' but id empty (no name or data provided).", 
                                                        attachment.Name,
                                                        attachment.IC, attachment.U,
                                                        post.IC, post.U), null);
                        }
                        else
                        {
                            if (showAsUrl)
                            {
                                // Url display returns the first link's text at once, ending the
                                // loop; later attachments and the property removal after the loop
                                // are skipped.
                                return new LiteralControl(content);
                            }
                            else
                            {
                                HyperLink l = new HyperLink();
                                l.Text = attachment.Name;
                                if (content.IndexOf("://") == -1)
                                {
                                    if (content.StartsWith("ftp.")) content = "ftp://" + content;
                                    else content = "http://" + content;
                                }
                                l.NavigateUrl = content;
                                l.Target = tokenInfo.HasProperty("Target") ? tokenInfo.GetPropertyValue("Target") : "_blank";
                                c.Controls.Add(l);
                            }
                        }
                    }
                    else if (type == FENDANIA.Portal.QIAttachmentTypes.LinkToFile
                        && !showAsImage)
                    {
                        // File links render only with DataLength > 0; with DisplayType Image or
                        // ImageUrl, a file link falls through to the image branch instead.
                        if (attachment.DataLength > 0)
                        {
                            string extension;
                            // The URL suffix starts as "aspx" and becomes the file's own extension
                            // when UseAttachmentFormatExtension (default "true") is on and
                            // FileName has a dot after its first character, so "report.pdf" yields
                            // ".pdf", trimmed to "pdf" later.
                            string suffix = "aspx";
                            if (TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "UseAttachmentFormatExtension", "true"))
                                && attachment.FileName?.IndexOf('.') > 0) 
                            {
                                suffix = Path.GetExtension(attachment.FileName);
                            }
                            string addProps = null;
                            // A format property overrides the suffix: empty gives "jpg", ".PNG"
                            // gives suffix ".png" and extension "png", and "original" takes the
                            // extension from FileName.
                            if (tokenInfo.HasProperty("format"))
                            {
                                extension = tokenInfo.GetPropertyValue("format");
                                if (string.IsNullOrEmpty(extension))
                                {
                                    suffix = extension = "jpg";
                                }
                                else
                                {
                                    extension = extension.ToLowerInvariant();
                                    suffix = extension;
                                    if (extension.StartsWith(".")) extension = extension.Substring(1);
                                }
                                if ("original".Equals(extension, StringComparison.InvariantCultureIgnoreCase) 
                                        && attachment.FileName?.IndexOf('.') > -1)
                                    suffix = extension = Path.GetExtension(attachment.FileName).Substring(1);
                                // Formats listed in ProgressiveImageFormats add p=1 as the first
                                // query parameter.
                                if (Array.IndexOf(FENDANIA.Portal.PortalController.Settings.ProgressiveImageFormats, extension) > -1)
                                {
                                    if (string.IsNullOrEmpty(addProps))
                                    {
                                        addProps = "?p=1";
                                    }
                                    else
                                    {
                                        addProps += "&p=1";
                                    }
                                }
                            }
                            // getAdditionalProps returns a fragment such as "&fm=2&width=100";
                            // Substring(1) drops its leading '&', giving "?fm=2&width=100" or
                            // "?p=1&fm=2&width=100".
                            addProps = addProps + (string.IsNullOrEmpty(addProps) ? "?" : "&") + getAdditionalProps(null, tokenInfo).Substring(1);
                            if (suffix.StartsWith(".")) suffix = suffix.Substring(1);
                            HyperLink l = new HyperLink();
                            // The path has the form "~/<web name>-_a<IC>_<U>.<suffix><query>", for
                            // example "~/<web name>-_a42_1.pdf?fm=2" for attachment IC 42, U 1;
                            // the web name is URL-encoded here.
                            string linkPath = string.Format("~/{0}-_a{1}_{2}.{3}{4}",
                                                            HttpUtility.UrlEncode(TELVINIA.Web.Utils.CreateWebName(post.Name, "Default")),
                                                            attachment.IC, attachment.U,
                                                            suffix,
                                                            addProps);
                            l.NavigateUrl = FENDANIA.Portal.PortalUtils.PrepareUrl(linkPath);
                            if(showAsUrl)
                            {
                                // Url display turns "~/" into ApplicationPath, XML-escapes the URL
                                // for XML templates and stores it in Value, then returns only this
                                // first file link.
                                var value = FENDANIA.Portal.PortalController.Settings.ApplicationPath + l.NavigateUrl.Substring(2);
                                var th1 = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                                if (th1 != null && th1.IsXmlTemplate)
                                {
                                    value = System.Security.SecurityElement.Escape(value);
                                    tokenInfo.Value = value;
                                }
                                return new LiteralControl(value);
                            }
                            // UseFullWebPath replaces the leading "~/" of the link with
                            // ApplicationPath.
                            if (tokenInfo != null && TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath")) && l.NavigateUrl.StartsWith("~/")) l.NavigateUrl = FENDANIA.Portal.PortalController.Settings.ApplicationPath + l.NavigateUrl.Substring(2);
                            l.Text = (TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayFileName")) 
                                          && !string.IsNullOrEmpty(attachment.FileName)) 
                                         ? attachment.FileName : attachment.Name;
                            if(TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayFileSize")))
                            {
                                // Size is shown in decimal megabytes: 2,500,000 bytes gives " (2.5
                                // MB)", formatted with the current culture.
                                l.Text += string.Format(" ({0} MB)", (decimal)attachment.FileSize / 1000000);
                            }
                            l.Target = tokenInfo.HasProperty("Target") ? tokenInfo.GetPropertyValue("Target") : "_blank";
                            c.Controls.Add(l);
                        }
                    }
                    else 
                    {
                        // Images render when data exists or when IC is 0, the case this branch
                        // treats as a no-image entry; anything else in this branch renders
                        // nothing.
                        if (attachment.DataLength > 0 || attachment.IC == 0)
                        {
                            System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();

                            // Besides building the query fragment, getAdditionalProps applies the
                            // class and style properties to img.
                            string addProps = getAdditionalProps(img, tokenInfo);
                            string path, url, linkPath;
                            // The image extension defaults to "jpg", is lowercased without a
                            // leading dot, and "original" takes FileName's own extension.
                            string extension = tokenInfo.GetPropertyValue("format");
                            if (string.IsNullOrEmpty(extension))
                            {
                                extension = "jpg";
                            }
                            else
                            {
                                extension = extension.ToLowerInvariant();
                                if (extension.StartsWith(".")) extension = extension.Substring(1);
                            }
                            if ("original".Equals(extension, StringComparison.InvariantCultureIgnoreCase)
                                && attachment.FileName?.IndexOf('.') > -1)
                                extension = Path.GetExtension(attachment.FileName).Substring(1);
                            if (Array.IndexOf(FENDANIA.Portal.PortalController.Settings.ProgressiveImageFormats, extension) > -1)
                            {
                                extension = extension.Substring(1);
                                if (string.IsNullOrEmpty(addProps))
                                {
                                    addProps = "?p=1";
                                }
                                else
                                {
                                    addProps += "&p=1";
                                }
                            }

                            // The URL falls back to the "aspx" extension when the format is not in
                            // SupportedImageFormats, when the configuration or token
                            // UseFormatExtension is false, or when the runtime major version is
                            // below 4.
                            if ((Array.IndexOf(FENDANIA.Portal.PortalController.Settings.SupportedImageFormats, extension) == -1 ||
                                 !TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "UseAttachmentFormatExtension", "true")) ||
                                 !TELVINIA.Utils.Tools.StringToBool((tokenInfo.GetPropertyValue("UseFormatExtension") ?? "true"))) ||
                                Environment.Version.Major < 4)
                            {
                                extension = "aspx";
                            }
                            linkPath = string.Format("~/{0}-_a{1}_{2}.{3}",
                                                        TELVINIA.Web.Utils.CreateWebName(post.Name, "Default"),
                                                        attachment.IC, attachment.U,
                                                        extension);
                            if (tokenInfo != null && TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath"))) linkPath = FENDANIA.Portal.PortalController.Settings.ApplicationPath + linkPath.Substring(2);
                            url = linkPath;

                            // With a token, addProps always starts with "&fm=2", so the else
                            // branch is the usual one and gives, for example,
                            // "…jpg?fm=2&width=100"; entries with IC 0 also carry the encoded
                            // name.
                            if (string.IsNullOrEmpty(addProps))
                            {
                                img.ImageUrl = FENDANIA.Portal.PortalUtils.PrepareUrl(url);
                                if (attachment.IC == 0)
                                {
                                    img.ImageUrl += "?name=" + System.Web.HttpUtility.UrlEncode(attachment.Name);
                                    linkPath += "?name=" + System.Web.HttpUtility.UrlEncode(attachment.Name);
                                }
                            }
                            else
                            {
                                img.ImageUrl = FENDANIA.Portal.PortalUtils.PrepareUrl(url) + "?" + addProps.Substring(1);
                                linkPath = linkPath + "?" + addProps.Substring(1);
                                if (attachment.IC == 0)
                                {
                                    img.ImageUrl += "&name=" + System.Web.HttpUtility.UrlEncode(attachment.Name);
                                    linkPath = linkPath + "&name=" + System.Web.HttpUtility.UrlEncode(attachment.Name);
                                }
                            }
                            // The default detail link opens url + "?fm=2" in a new window, which
                            // is separate from the sized image URL.
                            path = "?fm=2";

                            if (showAsUrl)
                            {
                                string file = linkPath;
                                // Without UseFullWebPath the "~/" is replaced here; with it,
                                // linkPath was already made absolute above.
                                if (tokenInfo == null || !TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath"))) file = FENDANIA.Portal.PortalController.Settings.ApplicationPath + linkPath.Substring(2);
                                var th1 = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                                if (th1 != null && th1.IsXmlTemplate)
                                {
                                    file = System.Security.SecurityElement.Escape(file);
                                    tokenInfo.Value = file;
                                }
                                return new LiteralControl(FENDANIA.Portal.PortalUtils.PrepareUrl(file));
                            }
                            // Alt text is the localised "Text.NoImage" for IC 0 and the attachment
                            // name otherwise. A Tooltip property wins for ToolTip. An Alt property
                            // sets AlternateText, and ToolTip when no tooltip was given, unless
                            // its value is "none". Without Alt, AlternateText copies ToolTip.
                            string alt = attachment.IC == 0 ? FENDANIA.Portal.PortalController.Globalization.GetText("Text.NoImage") : attachment.Name;
                            string tooltip = null;
                            if (tokenInfo.HasProperty("Tooltip"))
                                tooltip = tokenInfo.GetPropertyValue("Tooltip", true);

                            img.ToolTip = tooltip ?? alt;
                            if (tokenInfo.HasProperty("Alt"))
                            {
                                string altText = tokenInfo.GetPropertyValue("Alt", true);
                                if (!"none".Equals(altText, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    img.AlternateText = altText;
                                    if (string.IsNullOrEmpty(tooltip)) img.ToolTip = altText;
                                }
                            }
                            else
                            {
                                img.AlternateText = img.ToolTip;
                            }

                            // ImageType sets the wrapper. "Image" gives a bare image, and "Link"
                            // gives the default ?fm=2 link. "DetailLink" or ShowDetail gives a
                            // link to the post's detail page, and showDetail then sets
                            // noDetailLink so the default link is skipped.
                            bool noDetailLink = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("NoDetailLink"));
                            bool showDetail = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("ShowDetail")) || "DetailLink".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase);
                            if("Image".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase))
                            {
                                showDetail = false;
                                noDetailLink = true;
                            }
                            else if("Link".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase))
                            {
                                showDetail = false;
                                noDetailLink = false;
                            }

                            if (showDetail)
                            {
                                noDetailLink = true;
                            }

                            // The lightbox link reuses the image URL with its size swapped: with
                            // width=100 and LightBoxWidth 800, "width=100" becomes "width=800".
                            // Without a lightbox width the pair is removed, and a width is
                            // appended only when the token had none. rel is "lightbox[group]" or
                            // plain "lightbox".
                            if(showAsLightBox)
                            {
                                FENDANIA.Portal.PortalController.WebPage.RegisterLightBoxScripts(tokenInfo.Page ?? FENDANIA.Portal.PortalController.WebPage.Instance);
                                var imageUrl = img.ImageUrl;
                                string w = tokenInfo.GetPropertyValue("LightBoxWidth") ?? tokenInfo.GetPropertyValue("LightBox.Width") ?? string.Empty;
                                string h = tokenInfo.GetPropertyValue("LightBoxHeight") ?? tokenInfo.GetPropertyValue("LightBox.Height") ?? string.Empty;
                                if (tokenInfo.HasProperty("width"))
                                {
                                    imageUrl = imageUrl.Replace("width=" + tokenInfo.GetPropertyValue("width"), string.IsNullOrEmpty(w) ? string.Empty : "width=" + w);
                                }
                                else if (!string.IsNullOrEmpty(w)) imageUrl += "&width=" + w;
                                if (tokenInfo.HasProperty("height"))
                                {
                                    imageUrl = imageUrl.Replace("height=" + tokenInfo.GetPropertyValue("height"), string.IsNullOrEmpty(h) ? string.Empty : "height=" + h);
                                }
                                else if (!string.IsNullOrEmpty(h)) imageUrl += "&height=" + h;

                                HyperLink l = new HyperLink();
                                l.NavigateUrl = FENDANIA.Portal.PortalUtils.PrepareUrl(imageUrl);
                                if (tokenInfo.HasProperty("LightBoxGroup"))
                                    l.Attributes["rel"] = "lightbox[" + tokenInfo.GetPropertyValue("LightBoxGroup") + "]";
                                else l.Attributes["rel"] = "lightbox" + 
                                    (tokenInfo.HasProperty("LightBox.Group") ? "[" + tokenInfo.GetPropertyValue("LightBox.Group") + "]": string.Empty);
                                l.ToolTip = img.ToolTip;
                                l.Controls.Add(img);
                                c.Controls.Add(l);
                            }
                            else if(!noDetailLink)
                            {
                                // The default link points to the resolved url + "?fm=2", not to
                                // the sized ImageUrl.
                                c.Controls.Add(new LiteralControl(string.Format("<a href=\"{0}\" target=\"_blank\">", img.ResolveUrl(url + path))));
                                c.Controls.Add(img);
                                c.Controls.Add(new LiteralControl("</a>"));
                            }
                            else
                            {
                                if(showDetail)
                                {
                                    string detailLink = CreateDetailLink(post);
                                    c.Controls.Add(new LiteralControl(string.Format("<a href=\"{0}\" class=\"ImageDetailLink\">", detailLink)));
                                    c.Controls.Add(img);
                                    c.Controls.Add(new LiteralControl("</a>"));
                                }
                                else
                                {
                                    c.Controls.Add(img);
                                }
                            }
                            // Runs after the wrappers are built, which read url or the earlier
                            // ImageUrl, and moves the resolved real URL into data-src while src
                            // points at transparent.gif in the portal directory.
                            if(lazyLoad)
                            {
                                img.Attributes["data-src"] = img.ResolveUrl(img.ImageUrl);
                                img.ImageUrl = FENDANIA.Portal.PortalController.Settings.QIPortalDirectory + "images/transparent.gif";
                            }
                            if (tokenInfo.Properties != null)
                            {
                                // Each "html.<name>=<value>" property becomes an image attribute,
                                // so "html.loading=lazy" sets loading="lazy". Before and After are
                                // skipped, and values containing '[' are first parsed as template
                                // text.
                                foreach(string prop in tokenInfo.Properties)
                                {
                                    if (prop.StartsWith("html.", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        var pname = prop.Substring(5);
                                        var index = pname.IndexOf('=');
                                        string propValue = pname.Substring(index + 1);
                                        pname = pname.Substring(0, index);
                                        if ("Before".Equals(pname, StringComparison.InvariantCultureIgnoreCase)
                                            || "After".Equals(pname, StringComparison.InvariantCultureIgnoreCase))
                                            continue;
                                        if (propValue.IndexOf('[') > -1)
                                            propValue = FENDANIA.Portal.TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(propValue), true);
                                        img.Attributes[pname] = propValue;
                                    }
                                }
                            }
                        }
                    }
                    // Separators go only between items, using the Separator property when present
                    // (even if empty) and "<br/>" otherwise.
                    if (n < attachments.Length - 1)
                    {
                        if(tokenInfo.HasProperty("Separator"))
                            c.Controls.Add(new LiteralControl(tokenInfo.GetPropertyValue("Separator")));
                        else
                            c.Controls.Add(new LiteralControl("<br/>"));
                    }
                }
                // Sizing and format properties are removed from the token only when the loop
                // completes; the early Url returns leave them in place.
                tokenInfo.RemoveProperty("fitToSize");
                tokenInfo.RemoveProperty("bgColor");
                tokenInfo.RemoveProperty("format");
                tokenInfo.RemoveProperty("noContentDisp");
                if(showAsLightBox)
                {
                    tokenInfo.RemoveProperty("LightBoxWidth"); tokenInfo.RemoveProperty("LightBoxHeight"); tokenInfo.RemoveProperty("LightBoxGroup");
                }
                return c;
            }
            catch(Exception e)
            {
                // The wrapped exception goes only to the log; throw; rethrows the original
                // exception.
                e = new Exception(string.Format("Exception reading attachment for post ICU: {0},{1}", post.IC, post.U), e);
                FENDANIA.Portal.PortalController.Logging.LogException(e, "GetAttachment", null);
                throw;
            }
        }

        /// <summary>
        /// Builds the image query fragment from width, height, fitToSize, bgColor, format and
        /// noContentDisp, and copies class and style onto the image when one is passed. Only
        /// bgColor is URL-encoded, so width=200 and bgColor "#fff" give
        /// "&amp;fm=2&amp;width=200&amp;bgColor=%23fff". With a null token, the raw "fm=2&amp;" is
        /// returned without the leading-'&amp;' rewrite.
        /// </summary>
        private static string getAdditionalProps(System.Web.UI.WebControls.Image image, FENDANIA.Portal.TokenInfo tokenInfo)
        {
            string addProps = "fm=2&";
            if (tokenInfo != null)
            {
                if (image != null)
                {
                    if (tokenInfo.HasProperty("class"))
                    {
                        image.CssClass = tokenInfo.GetPropertyValue("class");
                    }
                    if (tokenInfo.HasProperty("style"))
                    {
                        image.Attributes["style"] = tokenInfo.GetPropertyValue("style");
                    }
                }
                if (tokenInfo.HasProperty("width"))
                {
                    addProps += "width=" + tokenInfo.GetPropertyValue("width") + "&";
                }
                if (tokenInfo.HasProperty("height"))
                {
                    addProps += "height=" + tokenInfo.GetPropertyValue("height") + "&";
                }
                if (tokenInfo.HasProperty("fitToSize"))
                {
                    addProps += "fitToSize=" + tokenInfo.GetPropertyValue("fitToSize") + "&";
                }
                if (tokenInfo.HasProperty("bgColor"))
                {
                    addProps += "bgColor=" + System.Web.HttpUtility.UrlEncode(tokenInfo.GetPropertyValue("bgColor")) + "&";
                }
                if (tokenInfo.HasProperty("format"))
                {
                    addProps += "format=" + tokenInfo.GetPropertyValue("format") + "&";
                }
                if (tokenInfo.HasProperty("noContentDisp"))
                {
                    addProps += "noContentDisp=" + tokenInfo.GetPropertyValue("noContentDisp") + "&";
                }
                // The string always starts with "fm=2&", so this always trims the trailing '&' and
                // prepends one.
                if(addProps.Length > 0) addProps = "&" + addProps.Remove(addProps.Length - 1);
            }
            return addProps;
        }
        #endregion OtherMethods
        #endregion Goods

        #region PostGroups
        #region CreatePostGroupAttachment
        /// <summary>
        /// Builds the picture URL of a post group, taken from GroupIC/GroupU or the "GoodsGroup"
        /// entity, and returns null when the group has no picture. With UseShortUrls the path is
        /// "&lt;app&gt;&lt;name&gt;-a&lt;IC&gt;.&lt;suffix&gt;?fm=pgrp", otherwise
        /// "&lt;app&gt;&lt;name&gt;-_a&lt;IC&gt;_&lt;U&gt;.&lt;suffix&gt;?fm=pgrp". Sizing
        /// properties are appended, and DisplayType url returns the URL as text instead of an
        /// Image.
        /// </summary>
        public static Control CreatePostGroupAttachment(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            IQIPublishPostGroup group;
            var ICPropValue = tokenInfo.GetPropertyValue("GroupIC", true);
            var UPropValue = tokenInfo.GetPropertyValue("GroupU", true);
            if (!string.IsNullOrEmpty(ICPropValue))
            {
                // When GroupIC is given, GroupU must also parse; Parse exceptions propagate to the
                // caller.
                group = PublishController.PostGroups.Controller.GetGroup(Int64.Parse(ICPropValue), Int32.Parse(UPropValue));
            }
            else
            {
                group = tokenInfo.GetEntity("GoodsGroup") as IQIPublishPostGroup;
            }
            if (group?.GroupPicture == null || group.GroupPicture.Length == 0) return null;

            // The short name is preferred for the URL's web name, with GroupName used when it is
            // empty.
            string groupName = group.GroupShortName;
            if (string.IsNullOrEmpty(groupName)) groupName = group.GroupName;

            string extension = tokenInfo.GetPropertyValue("format");
            if (string.IsNullOrEmpty(extension))
            {
                extension = "jpg";
            }
            else
            {
                extension = extension.ToLowerInvariant();
                if (extension.StartsWith(".")) extension = extension.Substring(1);
            }

            string suffix = extension;
            // The suffix stays as the format only when that format is supported and both the
            // configuration and token UseFormatExtension flags allow it; otherwise it is "aspx".
            if (!(Array.IndexOf(FENDANIA.Portal.PortalController.Settings.SupportedImageFormats, extension) != -1 &&
                  TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "UseAttachmentFormatExtension", "true")) &&
                  TELVINIA.Utils.Tools.StringToBool((tokenInfo.GetPropertyValue("UseFormatExtension") ?? "true"))))
            {
                suffix = "aspx";
            }

            var l = FENDANIA.Portal.PortalController.Settings.UseShortUrls ? string.Format("{0}{1}-a{2}.{3}?fm=pgrp",
                FENDANIA.Portal.PortalController.Settings.ApplicationPath,
                TELVINIA.Web.Utils.CreateWebName(groupName, "Default"),group.IC,suffix) 
                : string.Format("{0}{1}-_a{2}_{3}.{4}?fm=pgrp",
                FENDANIA.Portal.PortalController.Settings.ApplicationPath,
                TELVINIA.Web.Utils.CreateWebName(groupName, "Default"),
                group.IC, group.U,
                suffix);
            if (tokenInfo.HasProperty("width")) l = l + "&width=" + tokenInfo.GetPropertyValue("width");
            if (tokenInfo.HasProperty("height")) l = l + "&height=" + tokenInfo.GetPropertyValue("height");
            if (tokenInfo.HasProperty("fitToSize")) l = l + "&fitToSize=" + tokenInfo.GetPropertyValue("fitToSize");
            if (tokenInfo.HasProperty("bgColor")) l = l + "&bgColor=" + HttpUtility.UrlEncode(tokenInfo.GetPropertyValue("bgColor"));
            if (tokenInfo.HasProperty("format")) l = l + "&format=" + tokenInfo.GetPropertyValue("format");

            if ("url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase) ||
                "url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                return new LiteralControl(FENDANIA.Portal.PortalUtils.PrepareUrl(l));
            }

            System.Web.UI.WebControls.Image img = new System.Web.UI.WebControls.Image();
            if (tokenInfo.HasProperty("alt")) img.ToolTip = tokenInfo.GetPropertyValue("alt");
            if (tokenInfo.HasProperty("class")) img.CssClass = tokenInfo.GetPropertyValue("class");

            img.ImageUrl = FENDANIA.Portal.PortalUtils.PrepareUrl(l);
            return img;
        }
        #endregion CreatePostGroupAttachment
        #region CreateDetailLink
        /// <summary>
        /// Thin wrapper over the post-group controller so templates and the image detail link share
        /// one way of building post URLs.
        /// </summary>
        public static string CreateDetailLink(IQIPublishPost post)
        {
            return PublishController.PostGroups.Controller.CreateDetailLink(post);
        }

        public static string GetGroupPath(IQIPublishPostGroup group, bool includeRoot, bool useShortNameURL)
        {
            return PublishController.PostGroups.Controller.GetGroupPath(group, includeRoot, useShortNameURL);
        }

        /// <summary>
        /// Builds a hyperlink to a post's detail page. The link is suppressed when the PostDetail
        /// function belongs to the Publish module and AllowPublishPosts is false. The post is the
        /// token's "Post" entity, replaced by a database read when PostIC/PostU name a different
        /// post. Text comes from Display, Text, DisplayAttribute, ShortName or Name. DisplayType
        /// url returns the link as text, glyph turns the link into an icon, and QueryParams and
        /// itemTpl extend the URL.
        /// </summary>
        public static System.Web.UI.Control CreateDetailLinkControl(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            var pd = FENDANIA.Portal.PortalController.Functions.GetFunction("PostDetail");
            // Suppression clears MainControl and marks the token handled so nothing is rendered
            // for it.
            if (pd != null && pd.FunctionModule == Portal.FunctionModule.Publish && !TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("AllowPublishPosts")))
            {
                tokenInfo.Handled = true;
                tokenInfo.MainControl = null;
                return null;
            }

            HyperLink hyp = new HyperLink();

            string text;
            if (tokenInfo.HasProperty("Display")) text = tokenInfo.GetPropertyValue("Display", true);
            else text = tokenInfo.GetPropertyValue("Text", true);

            if (text != null)
            {
                hyp.Text = text;
            }
            string linkPath = "";

            var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
            IQIPublishPost post = tokenInfo.GetEntity("Post") as IQIPublishPost;
            if (tokenInfo.HasProperty("PostIC"))
            {
                // Unparseable ids return a visible message with the raw values instead of
                // throwing, for example "Invalid Post id value (abc, )".
                if (!long.TryParse(tokenInfo.GetPropertyValue("PostIC"), out long ic) || !int.TryParse(tokenInfo.GetPropertyValue("PostU"), out int u))
                    return new LiteralControl(string.Format("Invalid Post id value ({0}, {1})", tokenInfo.GetPropertyValue("PostIC"), tokenInfo.GetPropertyValue("PostU")));

                // The post is read from the database only when the token's entity is missing or
                // has another IC/U.
                if (post == null || !post.Equals(ic, u))
                {
                    var pubPosts = new Publish.Data.PublishPosts();
                    post = pubPosts.ReadPost(ic, u);
                }
            }
            // Without a post there is nothing to link to, and null is returned.
            if (post == null) return null;

            if (string.IsNullOrEmpty(hyp.Text))
            {
                if (tokenInfo.HasProperty("DisplayAttribute"))
                {
                    string colName = tokenInfo.GetPropertyValue("DisplayAttribute");
                    // The 5-character "Post." prefix is removed, so "Post.Author" reads the Author
                    // field of the post.
                    if (colName.StartsWith("Post.", StringComparison.CurrentCulture)) colName = colName.Substring(5);
                    hyp.Text = post[colName]?.ToString();
                }
                if (string.IsNullOrEmpty(hyp.Text)) hyp.Text = (!string.IsNullOrEmpty(post.ShortName) ? post.ShortName : post.Name);
            }

            linkPath = CreateDetailLink(post);
            if ("url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.IgnoreProperties = true;
                // The link is parsed as a template so tokens inside it resolve; XML templates get
                // the escaped plain text and also store it in Value.
                var c = tokenInfo.ParseTemplate(linkPath);
                
                if (th != null && th.IsXmlTemplate)
                {
                    var value = System.Security.SecurityElement.Escape(FENDANIA.Portal.TemplateHelper.GetControlTexts(c));
                    tokenInfo.Value = value;
                    return new LiteralControl(value);
                }
                else return c;
            }
            if ("glyph".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.IgnoreProperties = true;
                // The glyph class string is appended to CssClass, and the link text is cleared so
                // only the icon shows.
                var s = FENDANIA.Portal.src.GlyphHelper.CreateGlyphClassString(tokenInfo);
                if(s != null)
                {
                    hyp.CssClass += s;
                }
                hyp.Text = "";
                tokenInfo.RemoveProperty("Text");
            }
            if (tokenInfo.HasProperty("QueryParams"))
            {
                linkPath = linkPath + "?" + tokenInfo.GetPropertyValue("QueryParams");
            }
            if (tokenInfo.HasProperty("Target"))
            {
                hyp.Target = tokenInfo.GetPropertyValue("Target");
                if(tokenInfo.HasProperty("ItemTemplate"))
                {
                    // itemTpl is added only when Target is set, with '?' or '&' chosen by the
                    // existing query, so "/p?x=1" with ItemTemplate "Card.htm" gives
                    // "/p?x=1&itemTpl=Card.htm".
                    linkPath += (linkPath.IndexOf('?') == -1 ? "?" : "&") + "itemTpl=" + tokenInfo.GetPropertyValue("ItemTemplate");
                }
            }

            hyp.NavigateUrl = FENDANIA.Portal.TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(linkPath), true);

            // Text and Entity are removed from the token after the link is built.
            tokenInfo.RemoveProperty("Text");
            tokenInfo.RemoveProperty("Entity");
            return hyp;
        }
        #endregion CreateDetailLink
        #region CreateGroupdDetailLink

        /// <summary>
        /// Group counterpart of CreateDetailLinkControl: the group comes only from the "PostGroup"
        /// entity, there is no AllowPublishPosts check, no glyph mode, and a "PostGroup." prefix
        /// (10 characters) is stripped from DisplayAttribute.
        /// </summary>
        public static System.Web.UI.Control CreateGroupDetailLinkControl(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            HyperLink hyp = new HyperLink();

            string text;
            if (tokenInfo.HasProperty("Display")) text = tokenInfo.GetPropertyValue("Display", true);
            else text = tokenInfo.GetPropertyValue("Text", true);

            if (text != null)
            {
                hyp.Text = text;
            }

            string linkPath = "";

            var th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
            var group = tokenInfo.GetEntity("PostGroup") as IQIPublishPostGroup;
            if (group == null) return null;

            if(string.IsNullOrEmpty(hyp.Text))
            {
                if (tokenInfo.HasProperty("DisplayAttribute"))
                {
                    string colName = tokenInfo.GetPropertyValue("DisplayAttribute");
                    if (colName.StartsWith("PostGroup.", StringComparison.CurrentCulture)) colName = colName.Substring(10);
                    hyp.Text = group[colName]?.ToString();
                }
                if (string.IsNullOrEmpty(hyp.Text)) hyp.Text = (!string.IsNullOrEmpty(group.GroupShortName) ? group.GroupShortName : group.GroupName);
            }

            // ResolveUrl on a fresh Control turns the "~/" group link into an application-relative
            // path.
            linkPath = new Control().ResolveUrl("~/" + PublishController.PostGroups.CreateGroupLink(group));
            if ("url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.IgnoreProperties = true;
                var c = tokenInfo.ParseTemplate(linkPath);
                if(th != null && th.IsXmlTemplate)
                {
                    var value = System.Security.SecurityElement.Escape(FENDANIA.Portal.TemplateHelper.GetControlTexts(c));
                    tokenInfo.Value = value;
                    return new LiteralControl(value);
                }
                else return c;
            }
            if (tokenInfo.HasProperty("QueryParams"))
            {
                linkPath = linkPath + "?" + tokenInfo.GetPropertyValue("QueryParams");
            }
            if (tokenInfo.HasProperty("Target"))
            {
                hyp.Target = tokenInfo.GetPropertyValue("Target");
                if(tokenInfo.HasProperty("ItemTemplate"))
                {
                    linkPath += (linkPath.IndexOf('?') == -1 ? "?" : "&") + "itemTpl=" + tokenInfo.GetPropertyValue("ItemTemplate");
                }
            }

            hyp.NavigateUrl = FENDANIA.Portal.TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(linkPath), true);

            tokenInfo.RemoveProperty("Text");
            tokenInfo.RemoveProperty("Entity");
            return hyp;
        }

        /// <summary>
        /// Reads Publish/UseFullPathURL (default "3"), where a non-numeric value makes int.Parse
        /// throw. Bit 0 alone decides the short-name flag, so 3 or 1 give true and 2 or 0 give
        /// false; the root is always included.
        /// </summary>
        public static string CreateDetailLink(IQIPublishPostGroup postGroup)
        {
            int n = int.Parse(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("Publish", "UseFullPathURL", "3"));
            string result;
            if ((n & 0x1) == 0x1)
            {
                result = GetGroupPath(postGroup, true, (n & 0x1) == 0x1);
            }
            else
            {
                result = GetGroupPath(postGroup, true, false);
            }
            return result;
        }
        #endregion CreateGroupDetailLink
        #region CreateBreadCrumb

        /// <summary>
        /// Builds breadcrumb text for a group path. The post comes from a "Post" IC_U property,
        /// PostIC/PostU, the token's "Post" entity or the template's default entity. The end group
        /// comes from Group, the selected group, or the post's own group. Options are Separator ("
        /// / "), NoLinks, ShowRoot and PreferredDisplayAttr ("Name"). In XML templates the
        /// resulting text is XML-escaped.
        /// </summary>
        public static Control CreateBreadCrumb(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            string separator = " / ";
            bool links = true;
            string endGoodsGroup = null;
            IQIPublishPost post = null;
            bool displayRoot = false;
            string displayAttr = "Name";
            FENDANIA.Portal.TemplateHelper th = null;

            if (tokenInfo != null)
            {
                th = FENDANIA.Portal.TemplateHelper.GetInstanceFromToken(tokenInfo);
                if (tokenInfo.HasProperty("Post"))
                {
                    string icu = tokenInfo.GetPropertyValue("Post", true);
                    FENDANIA.Portal.PortalUtils.SplitICU(icu, out long pICint, out int pUint);
                    post = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIPublishPost>(pICint, pUint);

                }
                if (tokenInfo.HasProperty("PostIC") && post == null)
                {
                    // With PostIC present, PostU must also parse; Parse exceptions propagate.
                    post = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIPublishPost>
                            (long.Parse(tokenInfo.GetPropertyValue("PostIC", true)), int.Parse(tokenInfo.GetPropertyValue("PostU", true)));
                }
                if(post == null)
                {
                    post = tokenInfo.GetEntity("Post") as IQIPublishPost;
                    if(post == null)
                    {
                        if (th != null) post = th.DefaultEntity as IQIPublishPost;
                    }
                }
                if (tokenInfo.HasProperty("Group"))
                {
                    endGoodsGroup = tokenInfo.GetPropertyValue("Group", true);
                }
                if (tokenInfo.HasProperty("Separator")) separator = tokenInfo.GetPropertyValue("Separator");
                if (tokenInfo.HasProperty("NoLinks")) links = !TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("NoLinks"));
                if (tokenInfo.HasProperty("ShowRoot")) displayRoot = TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("ShowRoot"));
                if (tokenInfo.HasProperty("PreferredDisplayAttr")) displayAttr = tokenInfo.GetPropertyValue("PreferredDisplayAttr"); 
            }
            if (string.IsNullOrEmpty(endGoodsGroup))
            {
                endGoodsGroup = PublishController.PostGroups.GetSelectedGroup();
            }
            // "_", null and "0_0" count as no group, so the post's own group is used.
            if (("_".Equals(endGoodsGroup) || endGoodsGroup == null) || "0_0".Equals(endGoodsGroup))
            {
                var group = PublishController.PostGroups.Controller.GetGroupForPost(post);

                // The key is formatted as IC_U, for example "12_3"; when no group is found, both
                // parts are empty and the key is "_".
                endGoodsGroup = string.Format("{0}_{1}", group?.IC, group?.U);
            }


            // A null breadcrumb becomes empty text, so the token still yields a literal control.
            string text = CreateBreadCrumb(endGoodsGroup, displayAttr, separator, links, displayRoot) ?? string.Empty;
            if (th != null && th.IsXmlTemplate) text = System.Security.SecurityElement.Escape(text);
            var c = new LiteralControl(text);

            //handle before after
            var result = FENDANIA.Portal.CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, c);

            return result;
        }

        /// <summary>
        /// Uses the currently selected group, no display attribute and no root entry.
        /// </summary>
        public static string CreateBreadCrumb(string separator, bool links)
        {
            return CreateBreadCrumb(PublishController.PostGroups.GetSelectedGroup(), null, separator, links);
        }

        /// <summary>
        /// Passes a null end group, which the main overload replaces with the selected group.
        /// </summary>
        public static string CreateBreadCrumb(string separator, bool links, bool displayRoot)
        {
            return CreateBreadCrumb(null, null, separator, links, displayRoot);
        }

        /// <summary>
        /// Same as the main overload with the root entry hidden.
        /// </summary>
        public static string CreateBreadCrumb(string endingGoodsGroup, string displayAttrName, string separator, bool links)
        {
            return CreateBreadCrumb(endingGoodsGroup, displayAttrName, separator, links, false);
        }

        /// <summary>
        /// Builds the group list for the end group through BuildGroupList; each entry's index 0 is
        /// the display text and index 2 the group key. Entries are written from the last index down
        /// to 0. NoLinks gives plain text, so entries [A, B, C] give "C / B / A". Otherwise a
        /// "GroupPath" panel of links is built and rendered to an HTML string. Null is returned
        /// when the list is empty.
        /// </summary>
        public static string CreateBreadCrumb(string endingGoodsGroup, string displayAttrName, string separator, bool links, bool displayRoot)
        {
            if (string.IsNullOrEmpty(endingGoodsGroup)) endingGoodsGroup = PublishController.PostGroups.GetSelectedGroup();
            List<string[]> groups = null;
            if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(groups)) groups = PublishController.PostGroups.BuildGroupList(endingGoodsGroup, displayAttrName, displayRoot);

            if (groups == null || groups.Count == 0) return null;

            if (!string.IsNullOrEmpty(endingGoodsGroup) && !TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(groups))
            {
                if (!links)
                {
                    string text = string.Empty;
                    for (int n = groups.Count - 1; n >= 0; n--)
                    {
                        var curGroup = groups[n];
                        text += curGroup[0] + (n > 0 ? separator : string.Empty);
                    }
                    return text;
                }
                else
                {
                    // Each entry becomes a "GroupPathLink" hyperlink, with the separator added
                    // before every link except the first written.
                    Panel panel = new Panel();
                    panel.CssClass = "GroupPath";
                    int indexEnd = groups.Count - 1;

                    for (int n = indexEnd; n >= 0; n--)
                    {
                        var group = groups[n];
                        HyperLink l = new HyperLink();
                        l.NavigateUrl = PublishController.PostGroups.CreateGroupLink(PublishController.PostGroups.GetGroup(group[2]));
                        l.Attributes["class"] = "GroupPathLink";
                        l.Text = group[0];

                        if (n < indexEnd) panel.Controls.Add(new LiteralControl(separator));
                        panel.Controls.Add(l);

                        // Output stops after the entry whose key equals the end group, so entries
                        // at lower indexes are not shown.
                        if (group[2].Equals(endingGoodsGroup))
                        {
                            break;
                        }
                    }

                    // The panel is rendered to a string, so callers get HTML text rather than a
                    // control tree.
                    using (TextWriter tw = new StringWriter())
                    {
                        using (HtmlTextWriter hW = new HtmlTextWriter(tw))
                        {
                            panel.RenderControl(hW);
                            return tw.ToString();
                        }
                    }

                }
            }
            return null;
        }

        #endregion CreateBreadCrumb

        #endregion PostGroups

        #region Links

        /// <summary>
        /// Builds a link to the PostList function, or to a group page when GroupIC is given. The
        /// query carries the Tag, Author, Date, filter and template parameters. The link
        /// suppression rule matches CreateDetailLinkControl. A missing Text is filled from the
        /// first source found in order: group name, tag, author, date, then the root group's name
        /// for filter links. A group, tag or root group that cannot be found yields a message
        /// literal instead of a link.
        /// </summary>
        public static Control CreatePostListLink(FENDANIA.Portal.TokenInfo tokenInfo)
        {
            // The token is marked handled with properties ignored before anything else, so even
            // the error literals below are not processed further.
            tokenInfo.Handled = true;
            tokenInfo.IgnoreProperties = true;

            var pd = FENDANIA.Portal.PortalController.Functions.GetFunction("PostList");
            if (pd != null && pd.FunctionModule == FENDANIA.Portal.FunctionModule.Publish && !TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("AllowPublishPosts")))
            {
                tokenInfo.Handled = true;
                tokenInfo.MainControl = null;
                return null;
            }

            var queryElements = new List<string>();
            string baseUrl = FENDANIA.Portal.PortalController.Functions.GetFunctionUrl(pd);
            string propValue;
            Control c;

            if (tokenInfo.HasProperty("GroupIC"))
            {
                // The group key is "IC_U", first looked up through the group cache and then as an
                // entity; when neither finds it, a message naming the key is returned.
                string key = string.Format("{0}_{1}", tokenInfo.GetPropertyValue("GroupIC", true), tokenInfo.GetPropertyValue("GroupU", true));

                var groupe = PublishController.PostGroups.GetGroup(key);
                if (groupe == null)
                {
                    var ic = long.Parse(tokenInfo.GetPropertyValue("GroupIC"));
                    var u = int.Parse(tokenInfo.GetPropertyValue("GroupU"));
                    groupe = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQIPublishPostGroup>(ic, u);
                    if (groupe == null) return new LiteralControl(string.Format("PostListLink cannot be created - group {0} not found!", key));
                }
                // A group replaces the PostList base URL with the group's own page, and any query
                // elements are appended to that page.
                baseUrl = new Control().ResolveUrl("~/" + PublishController.PostGroups.CreateGroupLink(groupe));
                if (!tokenInfo.HasProperty("Text"))
                {
                    // Text is added only when absent, so the first matching source wins and later
                    // sources leave it unchanged.
                    tokenInfo.AddProperty("Text", (string.IsNullOrEmpty(groupe.GroupShortName) ? groupe.GroupName : groupe.GroupShortName));
                }
            }
            // TagIC takes precedence over a plain Tag property; the tag's name is escaped into the
            // query.
            if (tokenInfo.HasProperty("TagIC"))
            {
                var ic = long.Parse(tokenInfo.GetPropertyValue("TagIC"));
                var u = int.Parse(tokenInfo.GetPropertyValue("TagU"));
                var tag = FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQITag>(ic, u);
                if (tag == null) return new LiteralControl(string.Format("PostListLink cannot be created - tag {0}, {1} not found!", ic, u));
                queryElements.Add("Tag=" + Uri.EscapeDataString(tag.TagName));
                if (!tokenInfo.HasProperty("Text"))
                {
                    tokenInfo.AddProperty("Text", tag.TagName);
                }
            }
            else if (tokenInfo.HasProperty("Tag"))
            {
                queryElements.Add("Tag=" + Uri.EscapeDataString(tokenInfo.GetPropertyValue("Tag", true)));
                if (!tokenInfo.HasProperty("Text"))
                {
                    tokenInfo.AddProperty("Text", tokenInfo.GetPropertyValue("Tag", true));
                }
            }
            if (tokenInfo.HasProperty("Author"))
            {
                queryElements.Add("Author=" + Uri.EscapeDataString(tokenInfo.GetPropertyValue("Author", true)));
                if (!tokenInfo.HasProperty("Text"))
                {
                    tokenInfo.AddProperty("Text", tokenInfo.GetPropertyValue("Author", true));
                }
            }
            if (tokenInfo.HasProperty("Date"))
            {
                queryElements.Add("Date=" + Uri.EscapeDataString(tokenInfo.GetPropertyValue("Date", true)));
                if (!tokenInfo.HasProperty("Text"))
                {
                    tokenInfo.AddProperty("Text", tokenInfo.GetPropertyValue("Date", true));
                }
            }
            if (tokenInfo.HasProperty("FilterAttribute"))
            {
                if (!tokenInfo.HasProperty("Text"))
                {
                    var rootGroup = PublishController.PostGroups.Controller.GetRoot();
                    if (rootGroup == null) return new LiteralControl("PostListLink cannot be created - root group not found!");
                    tokenInfo.AddProperty("Text", (string.IsNullOrEmpty(rootGroup.GroupShortName) ? rootGroup.GroupName : rootGroup.GroupShortName));
                }
                // Filter links carry the filter name, value and operator, with the value and
                // operator escaped by EscapeDataString.
                queryElements.Add(string.Format("Filter={0}&FilterValue={1}&FilterOp={2}", 
                    tokenInfo.GetPropertyValue("FilterAttribute"), 
                    Uri.EscapeDataString(tokenInfo.GetPropertyValue("FilterValue")),
                    Uri.EscapeDataString(tokenInfo.GetPropertyValue("FilterOperator"))));
            }
            if (tokenInfo.HasProperty("FilterName"))
            {
                if (!tokenInfo.HasProperty("Text"))
                {
                    var rootGroup = PublishController.PostGroups.Controller.GetRoot();
                    if (rootGroup == null) return new LiteralControl("PostListLink cannot be created - root group not found!");
                    tokenInfo.AddProperty("Text", (!string.IsNullOrEmpty(rootGroup.GroupShortName) ? rootGroup.GroupShortName : rootGroup.GroupName));
                }
                queryElements.Add(string.Format("FilterName={0}", tokenInfo.GetPropertyValue("FilterName")));
            }

            // Template names travel as short keys htpl, itpl and ftpl.
            propValue = tokenInfo.GetPropertyValue("HeaderTemplate");
            if (!string.IsNullOrEmpty(propValue))
            {
                queryElements.Add("htpl=" + propValue);
            }
            propValue = tokenInfo.GetPropertyValue("ItemsTemplate");
            if (!string.IsNullOrEmpty(propValue))
            {
                queryElements.Add("itpl=" + propValue);
            }
            propValue = tokenInfo.GetPropertyValue("FooterTemplate");
            if (!string.IsNullOrEmpty(propValue))
            {
                queryElements.Add("ftpl=" + propValue);
            }

            // Elements are joined with '&' after one '?', so Tag "news" and Author "editor" give
            // "<base>?Tag=news&Author=editor".
            baseUrl += queryElements.Count == 0 ? "" : "?" + string.Join("&", queryElements);
            c = FENDANIA.Portal.CommonTemplateTokenHandlers.CreateLink(tokenInfo, baseUrl);

            // Class, Title, Hint, Style and Alt properties are copied onto the link control.
            FENDANIA.Portal.CommonTemplateTokenHandlers.SetControlAttribute(c, tokenInfo, "Class");
            FENDANIA.Portal.CommonTemplateTokenHandlers.SetControlAttribute(c, tokenInfo, "Title");
            FENDANIA.Portal.CommonTemplateTokenHandlers.SetControlAttribute(c, tokenInfo, "Hint");
            FENDANIA.Portal.CommonTemplateTokenHandlers.SetControlAttribute(c, tokenInfo, "Style");
            FENDANIA.Portal.CommonTemplateTokenHandlers.SetControlAttribute(c, tokenInfo, "Alt");
            return c;
        }


        #endregion Links
        /// <summary>
        /// Shared by all requests and used only as the host for LoadControl in
        /// CreateCategoryTreeControl.
        /// </summary>
        private static UserControl _tmpUserControl = new UserControl();
    }
}
#pragma warning restore CS1574, CS1591
