/*
 * Serves the post publishing module of the portal: it registers its template token handler and
 * script include, loads the sortable post attributes, and keeps per-user selections for the post
 * group, the post list group, the page size and the sort order. Request-scoped values are cached
 * in HttpCallContext.Current.Items, and per-session selections in the instance ticket's Items. The
 * page size and sort order are also written through to IPortalPersistence per user, so the ticket
 * is filled from persistence on first read. Group lookups go through the
 * IQIPublishPostGroupsController service, and groups are addressed by strings of the form "IC_U",
 * with "0_0" standing for the root. QIPostGroupImageFileProvider uses PostGroups to serve a
 * group's picture as a file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using System.Linq;

namespace FENDANIA.Publish {
  
  /// <summary>
  /// Explicit interface members forward to the static members, so instance and static callers share
  /// the same ticket-backed state.
  /// </summary>
  public class PublishController : IPublishController {
    /// <summary>
    /// Process-wide flag checked before registering the global token handler, so later instances
    /// skip the registration.
    /// </summary>
    private static volatile bool _initialized;
    public PublishController() {
      if (!_initialized) {
        TemplateHelper.AddGlobalTokenHandler(PublishTemplateTokenHandlers.GlobalPublishTokenHandler);
        _initialized = true;
      }
    }

    /// <summary>
    /// Resolved from the portal service registry on every access; nothing is cached here.
    /// </summary>
    public static IPublishSecurity Security => PortalController.GetService<IPublishSecurity>();

    /// <summary>
    /// Both explicit properties delegate to the static properties below, which read and write the
    /// ticket and persistence.
    /// </summary>
    int IPublishController.SelectedRecordCount { get => SelectedRecordCount; set => SelectedRecordCount = value; }
    string IPublishController.SelectedSorting { get => SelectedSorting; set => SelectedSorting = value; }

    public Control GetAttachment(IQIPublishPost post, string attachmentId, TokenInfo tokenInfo) {
      return PublishTemplateTokenHandlers.GetAttachment(post, attachmentId, tokenInfo);
    }
    IList<Tuple<string, string, string>> IPublishController.GetSortingAttributes(TokenInfo tokenInfo) {
      return GetSortingAttributes(tokenInfo);
    }

    /// <summary>
    /// Passes both the minified and the unminified script file names under the "qipublish" key;
    /// which one is emitted is decided inside RegisterScriptInclude.
    /// </summary>
    public static void InitializePage(Page page) {
      PortalController.WebPage.RegisterScriptInclude(FunctionModule.QIPublish, page, "qipublish", "QIPublish.min.js", "QIPublish.js");
    }

    /// <summary>
    /// Does nothing if the key is already registered. Otherwise the URL is resolved relative to the
    /// scripts directory of the current function.
    /// </summary>
    public static void RegisterIncludeScript(Page page, string key, string url) {
      if (!PortalController.WebPage.IsScriptIncludeRegistered(key))
        PortalController.WebPage.RegisterScriptInclude(key, page.ResolveUrl(PortalController.Settings.GetScriptsDirectory(PortalController.Functions.GetCurrentFunction(false)) + url));
    }

    /// <summary>
    /// The built list is cached per request under "System.PublishSortDef", so the first call in a
    /// request decides the result. A later call with a different tokenInfo, such as the null passed
    /// from getSelectedSorting, gets that same cached list.
    /// </summary>
    public static IList<Tuple<string, string, string>> GetSortingAttributes(TokenInfo tokenInfo) {
      if (HttpCallContext.Current.Items.Contains("System.PublishSortDef"))
        return HttpCallContext.Current.Items["System.PublishSortDef"] as IList<Tuple<string, string, string>>;
      // Each tuple holds the attribute name, the ascending redefinition id and the descending
      // redefinition id.
      IList<Tuple<string, string, string>> result = new List<Tuple<string, string, string>>();

      ArrayList rows = null;
      string sql = $"SELECT PortalID, SortAscRedefinitionID, SortDescRedefinitionID FROM {SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes")} " +
                   "WHERE EnableSorting = 1 AND PortalID LIKE 'Post.%' ORDER BY SortOrder";
      using (SqlHelper sqlx = new SqlHelper(PortalController.Settings.ConnectionString)) {
        rows = sqlx.ExecSqlReaderToArrayList(sql);
      }
      // The "items" token property is used only when no attribute rows come back. For example,
      // "Title;Author" becomes two tuples whose redefinition ids are null.
      if (Tools.IsNullOrEmpty(rows)) {
        if (tokenInfo != null && tokenInfo.HasProperty("items")) {
          string[] items = tokenInfo.GetPropertyValue("items").Split(';');
          for (int i = 0; i < items.Length; i++) {
            result.Add(new Tuple<string, string, string>(items[i], null, null));
          }
        }
      }
      else {
        for (int i = 0; i < rows.Count; i++) {
          object[] row = rows[i] as object[];
          string col1 = row[0].ToString().Trim();
          // Trims PortalID and drops its first seven characters to form the attribute name.
          result.Add(new Tuple<string, string, string>(col1.Substring(7), row[1] as string, row[2] as string));
        }
      }

      // When a full-text search is active, "FullTextScoring" is appended after the configured
      // attributes.
      string fullText = HttpCallContext.Current.Request["FullText"];
      if (!string.IsNullOrEmpty(fullText))
        result.Add(new Tuple<string, string, string>("FullTextScoring", null, null));

      HttpCallContext.Current.Items["System.PublishSortDef"] = result;
      return result;
    }

    /// <summary>
    /// Resolves, selects and describes post groups addressed by "IC_U" strings, keeping the current
    /// selection in the ticket under "System.SelectedPostGroup".
    /// </summary>
    public class PostGroups {
      public static IQIPublishPostGroupsController Controller => PortalController.GetService<IQIPublishPostGroupsController>();

      /// <summary>
      /// Builds a filter of GroupIC in (the group's IC, plus every sub-group IC when
      /// includeSubGroups is set) AND GroupU equal to the group's U. An unknown group, or a missing
      /// controller, yields a NonMatchingCondition, so the query returns no posts instead of all of
      /// them.
      /// </summary>
      public static Condition BuildGroupCondition(long groupIC, int groupU, bool includeSubGroups) {
        IQIPublishPostGroup group = Controller?.GetGroup(groupIC, groupU);
        if (group == null) return new NonMatchingCondition();

        long activeIC = group.IC;
        int activeU = group.U;
        Condition condition2 = new QIGroupCondition("GroupU", activeU, ComparsionOperator.Equal);
        List<object> groupIdList = new List<object>();
        groupIdList.Add(activeIC.ToString());

        Condition condition1;
        if (includeSubGroups) {
          var subGroups = Controller.GetChildGroups(group, true, -1);
          if (!Tools.IsNullOrEmpty(subGroups)) {
            groupIdList.AddRange(subGroups.Select(subGroup => subGroup.IC).Cast<object>());
          }
        }
        condition1 = new QIGroupCondition("GroupIC", groupIdList.ToArray(), ComparsionOperator.In);
        return condition1.And(condition2);
      }

      /// <summary>
      /// Gives "0_0" when either the controller or the root group is missing, which matches the
      /// sentinel accepted by IsRoot and GetGroup.
      /// </summary>
      public static string GetRootICU() {
        IQIPublishPostGroup root = Controller?.GetRoot();
        if (root == null) return "0_0";
        return $"{root.IC}_{root.U}";
      }

      /// <summary>
      /// Accepts either the real root's IC_U string or the "0_0" sentinel.
      /// </summary>
      public static bool IsRoot(string icu) {
        string rootIcu = GetRootICU();
        return rootIcu.Equals(icu) || "0_0".Equals(icu);
      }

      public static bool IsRoot(IQIPublishPostGroup group) {
        if (Controller == null) return false;
        return Controller.IsRoot(group);
      }

      /// <summary>
      /// An empty string or "0_0" maps to the root group. Any other value is split into its IC and
      /// U parts.
      /// </summary>
      public static IQIPublishPostGroup GetGroup(string icu) {
        if (string.IsNullOrEmpty(icu) || "0_0".Equals(icu))
          return Controller?.GetRoot();
        PortalUtils.SplitICU(icu, out long objectIC, out int objectU);
        return Controller?.GetGroup(objectIC, objectU);
      }

      public static string CreateGroupLink(IQIPublishPostGroup group) {
        return Controller.CreateGroupLink(group);
      }

      public static string CreateGroupLink(IQIPublishPostGroup group, bool displayRoot) {
        return Controller.CreateGroupLink(group, displayRoot);
      }

      public static void ClearSelectedGroup() {
        IInstanceTicket ticket = PortalController.GetTicket();
        if (ticket == null) return;
        ticket.Items?.Remove("System.SelectedPostGroup");
      }

      /// <summary>
      /// Ignored while a FullText request parameter is present, so a search does not overwrite the
      /// stored selection.
      /// </summary>
      public static void SetSelectedGroup(string value) {
        string fullText = HttpCallContext.Current.Request["FullText"];
        if (!string.IsNullOrEmpty(fullText)) return;
        IInstanceTicket ticket = PortalController.GetTicket();
        if (ticket?.Items != null) ticket.Items["System.SelectedPostGroup"] = value;
      }

      public static string GetSelectedGroup() {
        return GetSelectedGroup(true);
      }

      /// <summary>
      /// Resolution order: default group when there is no HTTP context; default group during
      /// full-text search if ignoreFullText; the postGroup request parameter, which is also stored
      /// in the ticket; else the ticket value; else the default. Any exception also falls back to
      /// the default group.
      /// </summary>
      public static string GetSelectedGroup(bool ignoreFullText) {
        try {
          if (HttpCallContext.Current == null) return GetDefaultGroup();

          bool fullText = !string.IsNullOrEmpty(HttpCallContext.Current.Request.Params["fullText"]);
          if (ignoreFullText & fullText) return GetDefaultGroup();

          string result = HttpCallContext.Current.Request.Params["postGroup"];
          // During full-text search with ignoreFullText false, the request parameter is bypassed
          // and the stored ticket value is used.
          if (string.IsNullOrEmpty(result) | fullText) {
            IInstanceTicket ticket = PortalController.GetTicket();
            if (ticket?.Items != null)
              result = ticket.Items["System.SelectedPostGroup"] as string;
            if (string.IsNullOrEmpty(result))
              return GetDefaultGroup();
          }
          else {
            SetSelectedGroup(result);
          }
          return result;
        } catch (Exception) {
          return GetDefaultGroup();
        }
      }

      /// <summary>
      /// Commas in the configured value become underscores, so "12,3" gives "12_3". A missing
      /// setting gives the root sentinel "0_0".
      /// </summary>
      public static string GetDefaultGroup() {
        object configValue = PortalController.Configuration.GetConfigurationValue(null, "DefaultPostGroup");
        if (configValue == null) return "0_0";
        return configValue.ToString().Replace(",", "_");
      }

      public static List<string[]> BuildGroupList() {
        return BuildGroupList(GetSelectedGroup());
      }

      public static List<string[]> BuildGroupList(string goodsGroup) {
        return BuildGroupList(goodsGroup, "GroupName");
      }

      /// <summary>
      /// Reads "PostCategoryTree.DisplayRoot" (default "false") to decide whether the root entry
      /// stays in the breadcrumb.
      /// </summary>
      public static List<string[]> BuildGroupList(string goodsGroup, string displayAttrName) {
        var bIncludeRoot = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "PostCategoryTree.DisplayRoot", "false"));
        return BuildGroupList(goodsGroup, displayAttrName, bIncludeRoot);
      }

      /// <summary>
      /// Returns null for an empty value, the root, "_" or an unknown group. Otherwise each row is
      /// {display name, "", "IC_U"}, ordered from the selected group up to the root.
      /// </summary>
      public static List<string[]> BuildGroupList(string goodsGroup, string displayAttrName, bool includeRoot) {
        if (string.IsNullOrEmpty(goodsGroup)) return null;
        if (IsRoot(goodsGroup) || "_".Equals(goodsGroup)) return null;

        PortalUtils.SplitICU(goodsGroup, out var groupIC, out var groupU);
        IQIPublishPostGroup group = Controller?.GetGroup(groupIC, groupU);
        if (group == null) return null;
        List<string[]> result = new List<string[]>();
        for (; group != null; group = Controller.GetParentGroup(group)) {
          string[] row = new string[3];
          
          // Falls back to GroupName when displayAttrName is empty, absent, empty on the group, or
          // renders as an empty string.
          if (
            string.IsNullOrEmpty(displayAttrName) || !group.HasProperty(displayAttrName) || group.IsPropertyEmpty(displayAttrName)
            || string.IsNullOrEmpty(group[displayAttrName].ToString())
          )
            row[0] = group.GroupName;
          else
            row[0] = group[displayAttrName].ToString();
          row[1] = "";
          row[2] = $"{group.IC}_{group.U}";
          result.Add(row);
        }

        // "CategoryTree.StartLevel" defaults to 1 when missing or not numeric, and includeRoot
        // forces it to 0.
        int categoryStartLevel;
        if (!int.TryParse(PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.StartLevel", null), out categoryStartLevel)) {
          categoryStartLevel = 1;
        }
        if (includeRoot) {
          categoryStartLevel = 0;
        }
        // Removes that many entries from the root end of the list. For the chain [B, A, Root] with
        // level 1, Root is dropped and [B, A] remains. The i >= 0 guard stops early when the level
        // exceeds the count, so level 5 on two rows empties the list.
        if (categoryStartLevel > 0) {
          int count = result.Count;
          for (var i = count - 1; i >= count - categoryStartLevel && i >= 0; i--) {
            result.RemoveAt(i);
          }
        }
        return result;
      }
    }

    /// <summary>
    /// Same selection logic as PostGroups, but under its own request parameter, ticket key and
    /// configuration key; the post list and the category tree both keep their selection in PostGroups.
    /// </summary>
    public class PostList {
      /// <summary>
      /// Removes only the post list's ticket entry; the PostGroups selection is left in place.
      /// </summary>
      public static void ClearSelectedGroup() {
        IInstanceTicket ticket = PortalController.GetTicket();
        if (ticket == null) return;
        ticket.Items?.Remove("System.SelectedPostsGroup");
      }

      public static void SetSelectedGroup(string value) {
        string fullText = HttpCallContext.Current.Request["FullText"];
        if (!string.IsNullOrEmpty(fullText)) return;
        IInstanceTicket ticket = PortalController.GetTicket();
        if (ticket?.Items != null) ticket.Items["System.SelectedPostsGroup"] = value;
      }

      public static string GetSelectedGroup() {
        return GetSelectedGroup(true);
      }

      /// <summary>
      /// Uses the same resolution order as PostGroups.GetSelectedGroup, but with the "PostGroup"
      /// parameter and the "System.SelectedPostsGroup" ticket key.
      /// </summary>
      public static string GetSelectedGroup(bool ignoreFullText) {
        try {
          if (HttpCallContext.Current == null) return GetDefaultGroup();

          bool fullText = !string.IsNullOrEmpty(HttpCallContext.Current.Request.Params["fullText"]);
          if (ignoreFullText & fullText) return GetDefaultGroup();

          string result = HttpCallContext.Current.Request.Params["PostGroup"];
          if (string.IsNullOrEmpty(result) | fullText) {
            IInstanceTicket ticket = PortalController.GetTicket();
            if (ticket?.Items != null)
              result = ticket.Items["System.SelectedPostsGroup"] as string;
            if (string.IsNullOrEmpty(result))
              return GetDefaultGroup();
          }
          else {
            SetSelectedGroup(result);
          }
          return result;
        } catch (Exception) {
          return GetDefaultGroup();
        }
      }

      /// <summary>
      /// Reads "DefaultPostsGroup". Commas become underscores, and a missing setting gives "0_0".
      /// </summary>
      public static string GetDefaultGroup() {
        object configValue = PortalController.Configuration.GetConfigurationValue(null, "DefaultPostsGroup");
        if (configValue == null) return "0_0";
        return configValue.ToString().Replace(",", "_");
      }
    }

    /// <summary>
    /// The getter checks the ticket first, then the user's persisted "PostListRecords" value, and
    /// gives -1 when neither exists or there is no ticket. The outcome, including -1, is written
    /// back to the ticket, so persistence is read at most once per ticket.
    /// </summary>
    public static int SelectedRecordCount {
      get {
        int result = -1;
        IInstanceTicket ticket = PortalController.GetTicket();
        if (ticket != null) {
          object ticketValue = ticket.Items["System.PostListRecords"];
          if (ticketValue != null)
            result = (int)ticketValue;
          else {
            IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
            string paramValue = persistence?.Get("PostListRecords", null, PortalController.User.CurrentUserId);
            if (!string.IsNullOrEmpty(paramValue))
              result = int.Parse(paramValue);
          }
          ticket.Items["System.PostListRecords"] = result;
        }
        return result;
      }
      // The setter writes to both the ticket and the user's persistence, but only when a ticket
      // exists.
      set {
        IInstanceTicket ticket = PortalController.GetTicket();
        if (ticket != null) {
          ticket.Items["System.PostListRecords"] = value;

          IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
          persistence?.Set("PostListRecords", null, PortalController.User.CurrentUserId, value.ToString());
        }
      }
    }
    public static string SelectedSorting {
      get {
        return getSelectedSorting();
      }
      set {
        setSelectedSorting(value);
      }
    }
    /// <summary>
    /// Lookup order: ticket, then user persistence (copied into the ticket), then the first sorting
    /// attribute, then "PublicationDate DESC". For example, a first attribute ("Title", null, "5")
    /// gives "Title DESC", and ("Title", null, null) gives "Title".
    /// </summary>
    private static string getSelectedSorting() {
      IInstanceTicket ticket = PortalController.GetTicket();
      string result = null;
      if (ticket != null && ticket.Items != null) {
        result = ticket.Items["System.SelectedPostsSorting"] as string;
        if (string.IsNullOrEmpty(result)) {
          IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
          if (persistence != null) {
            result = persistence.Get("SelectedPostsSorting", null, PortalController.User.CurrentUserId);
            ticket.Items["System.SelectedPostsSorting"] = result;
          }
        }
      }
      if (string.IsNullOrEmpty(result)) {
        IList<Tuple<string, string, string>> sortingAttributes = GetSortingAttributes(null);
        if (sortingAttributes == null || sortingAttributes.Count == 0)
          result = "PublicationDate DESC";
        else {
          result = sortingAttributes[0].Item1.Trim();
          if (!string.IsNullOrEmpty(sortingAttributes[0].Item3))
            result += " DESC";
        }
      }
      return result;
    }
    /// <summary>
    /// Nothing is stored, not even in persistence, when the ticket or its Items collection is
    /// missing.
    /// </summary>
    private static void setSelectedSorting(string sortingColumns) {
      IInstanceTicket ticket = PortalController.GetTicket();
      if (ticket?.Items != null) {
        ticket.Items["System.SelectedPostsSorting"] = sortingColumns;

        IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
        persistence?.Set("SelectedPostsSorting", null, PortalController.User.CurrentUserId, sortingColumns);
      }
    }
  }

  /// <summary>
  /// Serves a post group's GroupPicture as file bytes, with the MIME type detected from the image
  /// data; the path-based lookup returns nothing.
  /// </summary>
  public class QIPostGroupImageFileProvider : IQIPostGroupImageFileProvider, IPostGroupImageFileProvider, IFileProvider, IQIFileProvider {
    public object SyncRoot => _syncRoot;
    /// <summary>
    /// Lock object exposed through SyncRoot; this class itself never locks on it.
    /// </summary>
    private object _syncRoot = new object();

    public byte[] GetFile(string path, out string fileType) {
      fileType = null;
      return null;
    }

    /// <summary>
    /// Looks up the group directly through the controller. fileName and hash are always null here,
    /// and modified stays DateTime.MaxValue.
    /// </summary>
    public byte[] GetFile(long ic, int u, out string fileType, out string fileName, out string hash, out DateTime modified) {
      fileType = null;
      fileName = null;
      hash = null;
      modified = DateTime.MaxValue;

      IQIPublishPostGroup group = PublishController.PostGroups.Controller.GetGroup(ic, u);
      if (group == null) return null;

      byte[] picture = group.GroupPicture;
      fileType = this.getImageMimeType(picture);
      return picture;
    }

    /// <summary>
    /// The name argument is ignored, and the call is answered as the IC/U lookup above.
    /// </summary>
    public byte[] GetFile(long ic, int u, string name, out string fileType, out string fileName, out string hash, out DateTime modified) {
      return GetFile(ic, u, out fileType, out fileName, out hash, out modified);
    }

    /// <summary>
    /// internalID must be an "IC_U" string; any other type returns null. Unlike the IC/U overloads,
    /// this one reports the group's LastUpdate as the modified time.
    /// </summary>
    public byte[] GetFile(object internalID, out string fileType, out string fileName, out string hash, out DateTime modified) {
      fileType = null;
      fileName = null;
      hash = null;
      modified = DateTime.MaxValue;

      string icu = internalID as string;
      if (icu == null) return null;
      IQIPublishPostGroup group = PublishController.PostGroups.GetGroup(icu);

      if (group == null) return null;
      fileType = this.getImageMimeType(group.GroupPicture);
      modified = group.LastUpdate;
      return group.GroupPicture;
    }

    /// <summary>
    /// Returns null for a null picture; otherwise the type is detected from the image bytes and
    /// mapped to a MIME string.
    /// </summary>
    private string getImageMimeType(byte[] picture) {
      if (picture == null) return null;
      return TELVINIA.Utils.Graphics.ImageHelper.GetImageType(picture).GetAsMimeType();
    }
  }
}
