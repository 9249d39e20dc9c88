/*
 * Renders a goods item's attachments as ASP.NET controls and reports stock quantities for goods.
 * GetGoodsAttachment reads display options from a template token, then builds each attachment as
 * one of several things: template output, HTML or text, an external link, a file download link, or
 * an image. Image query strings come from getAdditionalProps. In link-only modes it returns just a
 * URL literal. The GetGoodsStock overloads either pass IQIGoods on to the IQIGoods array overload
 * or ask an IGoodsStockProvider service, using decimal.MinValue wherever no quantity is known.
 */
using System;
using System.Web;
using TELVINIA.Utils;
using FENDANIA.Portal;

namespace FENDANIA.Shop {

  public partial class ShopController : IShopController {

    #region inner class: Goods

    public partial class Goods {

      /// <summary>
      /// Server control with goods attachment(s).
      /// </summary>
      /// <param name="attachments">Array of attachments to display</param>
      /// <param name="tokenInfo">Details for control like: display type, image type,dynamic, lazyload, progressive image formants, etc...</param>
      public static System.Web.UI.Control GetGoodsAttachment(IQIGoodsAttachment[] attachments, FENDANIA.Portal.TokenInfo tokenInfo) {
        // A null or empty array yields null rather than an empty container, so callers must handle
        // a null control.
        if(attachments == null || attachments.Length == 0) { return null; }
        // The entity is looked up under the token's "Entity" property, or under "Goods" if that
        // property is absent; iqiGoods stays null when the entity is not an IQIGoods.
        IGoods goods = tokenInfo.GetEntity(tokenInfo.GetPropertyValue("Entity") ?? "Goods") as IGoods;
        IQIGoods iqiGoods = goods as IQIGoods;
        try {
          System.Web.UI.Control ctrl = null;

          bool showAsImage = "Image".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase);
          bool showAsLink = "Url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase);
          bool lightBoxed = "LightBox".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase);
          bool useLazyLoader = false;
          // Lazy loading is only considered when the page has registered the jquery.unveil script.
          // It stays off for dynamic goods whose token sets Dynamic. A missing LazyLoad property
          // counts as true.
          if(PortalController.WebPage.IsScriptIncludeRegistered("jquery.unveil")) {
            bool isDynamic = iqiGoods.GoodsType == (int)GoodsTypes.Dynamic && Tools.StringToBool(tokenInfo.GetPropertyValue("Dynamic"));
            useLazyLoader = (!tokenInfo.HasProperty("LazyLoad") || Tools.StringToBool(tokenInfo.GetPropertyValue("LazyLoad"))) && !isDynamic;
          }
          // DisplayType "ImageUrl" sets both flags, so the file and image branches return a bare
          // image URL instead of a control.
          if("ImageUrl".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase)) {
            showAsImage = true;
            showAsLink = true;
          }

          ctrl = new System.Web.UI.Control();
          for(int i = 0; i < attachments.Length; i++) {
            IQIGoodsAttachment gattach = attachments[i];
            QIAttachmentTypes type = gattach.Type;
            string attachSearchCode = System.Web.HttpUtility.UrlEncode(gattach.SearchCode);
            string itemTemplate = tokenInfo.GetPropertyValue("ItemTemplate");
            string textTemplate = tokenInfo.GetPropertyValue("TextTemplate");
            // Either template property switches the item to template rendering, and the built-in
            // branches below are skipped for it, including the separator.
            if(!string.IsNullOrEmpty(itemTemplate) || !string.IsNullOrEmpty(textTemplate)) {
              TemplateHelper parent = TemplateHelper.GetInstanceFromToken(tokenInfo);
              TemplateHelper t = new TemplateHelper(parent, itemTemplate);
              t.CurrentTemplateFolder = null;
              // The child template answers the "url" token itself and passes other unknown tokens
              // to the parent's handler. For "url" it renders this single attachment through a
              // cloned token with DisplayType "Url" and both templates removed; removing them
              // keeps the nested call from entering this template branch again.
              t.UnknownTokenDelegate = delegate (TokenInfo tInfo) {
                if(tInfo.TokenName.Equals("url", StringComparison.InvariantCultureIgnoreCase)) {
                  tInfo.Handled = true;
                  tInfo.IgnoreProperties = true;
                  TokenInfo ti = tokenInfo.Clone();
                  ti.SetProperty("DisplayType", "Url");
                  ti.RemoveProperty("ItemTemplate");
                  ti.RemoveProperty("TextTemplate");
                  string att = TELVINIA.Web.Utils.GetControlValue(GetGoodsAttachment(new IQIGoodsAttachment[] { gattach }, ti));
                  // An empty URL makes the token resolve to null. Otherwise the URL text becomes
                  // the token value and is wrapped with any html.Before/html.After content.
                  if(string.IsNullOrEmpty(att)) {
                    return null;
                  }
                  else {
                    tInfo.Value = att;
                    return CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tInfo, new System.Web.UI.LiteralControl(att));
                  }
                }
                else if(parent.UnknownTokenDelegate != null) {
                  return parent.UnknownTokenDelegate(tInfo);
                }
                else {
                  return null;
                }
              };
              // The template can reach both the attachment and its goods by entity name;
              // unqualified fields resolve against the attachment.
              t.AddEntity("Attachment", gattach);
              t.AddEntity("Goods", goods);
              t.DefaultEntity = gattach;
              // TextTemplate, when set, is processed instead of the ItemTemplate given to the
              // constructor.
              var c = !string.IsNullOrEmpty(textTemplate) ? t.Process(textTemplate) : t.Process();
              if(c != null) ctrl.Controls.Add(c);
            }
            else {
              if(type == QIAttachmentTypes.DataHTML) {
                // Stored HTML is used unless it is empty or DisplayType is "PlainText". In either
                // of those cases the raw Data bytes, if any, are decoded as UTF-8 and
                // auto-formatted as text.
                if(!gattach.IsPropertyEmpty("DataHTML") && !"PlainText".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase)) {
                  System.Web.UI.LiteralControl ltlText = new System.Web.UI.LiteralControl(FENDANIA.Portal.src.ImageDetail.WrapContent(gattach.DataHTML));
                  ctrl.Controls.Add(ltlText);
                }
                else if(gattach.Data != null) {
                  System.Web.UI.LiteralControl ltlText = new System.Web.UI.LiteralControl(PortalController.Globalization.AutoFormatText(System.Text.Encoding.UTF8.GetString(gattach.Data), tokenInfo));
                  ctrl.Controls.Add(ltlText);
                }
              }
              else if(type == QIAttachmentTypes.ExternalLink) {
                // The link target comes from Data decoded as UTF-8, falling back to FileName. If
                // both are missing, only a warning is logged and nothing is added for this
                // attachment.
                string lnkDataRef;
                if(gattach.Data != null) {
                  lnkDataRef = System.Text.Encoding.UTF8.GetString(gattach.Data);
                } else {
                  lnkDataRef = gattach.FileName;
                }
                if(lnkDataRef == null) {
                  PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Warning, "GetGoodsAttachment", null, string.Format("Attachment '{0}'({1},{2}) for goods '{3},{4}' is of type 'link' but is empty (no name or data provided).", gattach.Name, gattach.IC, gattach.U, iqiGoods.IC, iqiGoods.U), null);
                } else {
                  if(showAsLink) {
                    // In URL mode the first link found is returned at once, so later attachments
                    // and the property cleanup at the end are skipped.
                    return new System.Web.UI.LiteralControl(lnkDataRef);
                  }
                  System.Web.UI.WebControls.HyperLink lnkText = new System.Web.UI.WebControls.HyperLink();
                  lnkText.Text = gattach.Name;
                  if(lnkDataRef.IndexOf("://") == -1) {
                    if(lnkDataRef.StartsWith("ftp.")) lnkDataRef = "ftp://" + lnkDataRef;
                    else lnkDataRef = "http://" + lnkDataRef;
                  }
                  lnkText.NavigateUrl = lnkDataRef;
                  lnkText.Target = tokenInfo.HasProperty("Target") ? tokenInfo.GetPropertyValue("Target") : "_blank";
                  ctrl.Controls.Add(lnkText);
                }
              }
              else if(type == QIAttachmentTypes.File && !showAsImage) {
                // Attachments with no data add nothing.
                if(gattach.DataLength > 0) {
                  // download
                  string format;
                  // The extension defaults to "aspx". It takes the file name's own extension when
                  // UseAttachmentFormatExtension is on (default "true") and the name has a dot
                  // after its first character. For example, "manual.pdf" gives ".pdf", and the dot
                  // is removed later.
                  string fileExt = "aspx";
                  if(Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "UseAttachmentFormatExtension", "true")) &&
                    gattach.FileName?.IndexOf('.') > 0) {
                    fileExt = System.IO.Path.GetExtension(gattach.FileName);
                  }
                  string fileParams = null;
                  // A present but empty "format" forces "jpg". Otherwise the value is lowercased,
                  // and the value "original" means the file's own extension.
                  if(tokenInfo.HasProperty("format")) {
                    format = tokenInfo.GetPropertyValue("format");
                    if(string.IsNullOrEmpty(format)) {
                      fileExt = format = "jpg";
                    }
                    else {
                      format = format.ToLowerInvariant();
                      fileExt = format;
                      if(format.StartsWith(".")) format = format.Substring(1);
                    }

                    if("original".Equals(format, StringComparison.InvariantCultureIgnoreCase) && gattach.FileName?.IndexOf('.') > -1) {
                      //use orixginal format
                      fileExt = format = System.IO.Path.GetExtension(gattach.FileName).Substring(1);
                    }
                    // Formats listed in ProgressiveImageFormats lose their first character and add
                    // the p=1 query flag.
                    if(Array.IndexOf(PortalController.Settings.ProgressiveImageFormats, format) > -1) {
                      format = format.Substring(1);

                      if(string.IsNullOrEmpty(fileParams)) {
                        fileParams = "?p=1";
                      }
                      else {
                        fileParams += "&p=1";
                      }
                    }
                  }

                  // Strips the leading dot that Path.GetExtension or a ".xxx" format value leaves.
                  if(fileExt.StartsWith(".")) fileExt = fileExt.Substring(1);
                  System.Web.UI.WebControls.HyperLink lnkData = new System.Web.UI.WebControls.HyperLink();
                  // SEO URLs follow "~/{web name}-a{IC}.{ext}" when short URLs are on, or "~/{web
                  // name}-_a{IC}_{U}.{ext}" otherwise. For example, IC 12, U 3 and ext "pdf" give
                  // "~/name-_a12_3.pdf". Without SEO URLs, the link goes to GetFile.aspx by
                  // internal ID. For goods that are not IQIGoods, it goes by goods internal ID
                  // plus the attachment's already URL-encoded search code.
                  if(iqiGoods != null) {
                    // SEO friendly URL 
                    if(PortalController.Settings.SEOFriendlyUrls) {
                      string url = PortalController.Settings.UseShortUrls ?
                        string.Format("~/{0}-a{1}.{2}{3}", showAsLink ? HttpUtility.UrlEncode(TELVINIA.Web.Utils.CreateWebName(iqiGoods.Name, "Default")) : TELVINIA.Web.Utils.CreateWebName(iqiGoods.Name, "Default"), gattach.IC, fileExt, fileParams) :
                        string.Format("~/{0}-_a{1}_{2}.{3}{4}", showAsLink ? HttpUtility.UrlEncode(TELVINIA.Web.Utils.CreateWebName(iqiGoods.Name, "Default")) : TELVINIA.Web.Utils.CreateWebName(iqiGoods.Name, "Default"), gattach.IC, gattach.U, fileExt, fileParams);
                      lnkData.NavigateUrl = PortalUtils.PrepareUrl(url);
                    }
                    else
                      lnkData.NavigateUrl = PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.Shop) + "GetFile.aspx" +
                        string.Format("?iid={0}{1}", HttpUtility.UrlEncode(gattach.InternalID.ToString()), fileParams);
                  } else
                    lnkData.NavigateUrl = PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.Shop) + "GetFile.aspx" +
                      string.Format("?pid={0}&name={1}{2}", goods.InternalID, attachSearchCode, fileParams);
                  if(showAsLink) {
                    // Replaces the first two characters, the "~/" of an app-relative path, with
                    // ApplicationPath. For example, "~/x.pdf" becomes ApplicationPath + "x.pdf".
                    string result = PortalController.Settings.ApplicationPath + lnkData.NavigateUrl.Substring(2);
                    TemplateHelper t = TemplateHelper.GetInstanceFromToken(tokenInfo);
                    // The URL is XML-escaped, and stored as the token value, when XmlSafe is set
                    // or the current template is an XML template.
                    if(Tools.StringToBool(tokenInfo.GetPropertyValue("XmlSafe")) || (t != null && t.IsXmlTemplate)) {
                      result = System.Security.SecurityElement.Escape(result);
                      tokenInfo.Value = result;
                    }
                    return new System.Web.UI.LiteralControl(result);
                  }
                  if(tokenInfo != null && Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath")) && lnkData.NavigateUrl.StartsWith("~/")) lnkData.NavigateUrl = PortalController.Settings.ApplicationPath + lnkData.NavigateUrl.Substring(2);
                  // The link text is the file name only when DisplayFileName is set and a name
                  // exists; otherwise it is the attachment name.
                  lnkData.Text = Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayFileName")) && !string.IsNullOrEmpty(gattach.FileName) ? gattach.FileName : gattach.Name;
                  if(Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayFileSize"))) {
                    // Size is bytes divided by 1,000,000, so 2,500,000 bytes displays as " (2.5
                    // MB)".
                    lnkData.Text += string.Format(" ({0} MB)", (decimal)gattach.FileSize / 1000000);
                  }
                  lnkData.Target = tokenInfo.HasProperty("Target") ? tokenInfo.GetPropertyValue("Target") : "_blank";
                  ctrl.Controls.Add(lnkData);
                }
              } else {
                // Image
                if(gattach.DataLength > 0 || gattach.IC == 0) {
                  System.Web.UI.WebControls.Image imgCtrl = new System.Web.UI.WebControls.Image();
                  // Also copies the class and style token properties onto the image control.
                  string additionalImageProperties = getAdditionalProps(imgCtrl, tokenInfo);
                  string dataFile;
                  string srcDataFile;
                  string fnameParams;
                  // The format resolves as follows: empty gives "jpg", the value is lowercased
                  // with any leading dot dropped, and "original" takes the file's own extension.
                  // Progressive formats are trimmed by one character and add p=1.
                  string format = tokenInfo.GetPropertyValue("format");
                  if(string.IsNullOrEmpty(format)) {
                    // use default format
                    format = "jpg";
                  }
                  else {
                    format = format.ToLowerInvariant();
                    if(format.StartsWith(".")) format = format.Substring(1);
                  }

                  if("original".Equals(format, StringComparison.InvariantCultureIgnoreCase) && gattach.FileName?.IndexOf('.') > -1) {
                    //use orixginal format
                    format = System.IO.Path.GetExtension(gattach.FileName).Substring(1);

                  }
                  if(Array.IndexOf(PortalController.Settings.ProgressiveImageFormats, format) > -1) {
                    //progressive loading
                    format = format.Substring(1);
                    
                    if(string.IsNullOrEmpty(additionalImageProperties)) {
                      additionalImageProperties = "?p=1";
                    }
                    else {
                      additionalImageProperties += "&p=1";
                    }
                  }

                  // The extension becomes "aspx" in any of these cases: the format is not in
                  // SupportedImageFormats, either the configuration switch or the token's
                  // UseFormatExtension is off, or the runtime's major version is below 4.
                  if(Array.IndexOf(PortalController.Settings.SupportedImageFormats, format) == -1 ||
                    !Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "UseAttachmentFormatExtension", "true")) ||
                    !Tools.StringToBool(tokenInfo.GetPropertyValue("UseFormatExtension", "true")) || System.Environment.Version.Major < 4) {
                    format = "aspx";
                  }
                  
                  // With SEO URLs, the image path is "{web name}-a{IC}.{format}" (short) or "{web
                  // name}-_a{IC}_{U}.{format}", prefixed with ApplicationPath.
                  if(iqiGoods != null && PortalController.Settings.SEOFriendlyUrls) {
                    // SEO FRIENDLY URLs
                    srcDataFile = PortalController.Settings.UseShortUrls ?
                      string.Format("{0}-a{1}.{2}", TELVINIA.Web.Utils.CreateWebName(iqiGoods.Name, "Default"), gattach.IC, format) :
                      string.Format("{0}-_a{1}_{2}.{3}", TELVINIA.Web.Utils.CreateWebName(iqiGoods.Name, "Default"), gattach.IC, gattach.U, format);
                    srcDataFile = PortalController.Settings.ApplicationPath + srcDataFile;
                    if(tokenInfo != null && Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath"))) srcDataFile = PortalController.Settings.ApplicationPath + srcDataFile.Substring(2);
                    dataFile = srcDataFile;
                    if(string.IsNullOrEmpty(additionalImageProperties)) {
                      imgCtrl.ImageUrl = PortalUtils.PrepareUrl(dataFile);
                      if(gattach.IC == 0) {
                        imgCtrl.ImageUrl += "?name=" + HttpUtility.UrlEncode(gattach.Name);
                        srcDataFile += "?name=" + HttpUtility.UrlEncode(gattach.Name);
                      }
                    } else {
                      // getAdditionalProps returns a string starting with "&", so its first
                      // character is swapped for "?". For example, "&fm=0&width=100" becomes
                      // "?fm=0&width=100".
                      imgCtrl.ImageUrl = PortalUtils.PrepareUrl(dataFile) + "?" + additionalImageProperties.Substring(1);
                      srcDataFile += "?" + additionalImageProperties.Substring(1);
                      if(gattach.IC == 0) {
                        imgCtrl.ImageUrl += "&name=" + HttpUtility.UrlEncode(gattach.Name);
                        srcDataFile += "&name=" + HttpUtility.UrlEncode(gattach.Name);
                      }
                    }
                    // SEO image URLs need no extra parameters on the plain file link built later.
                    fnameParams = string.Empty;
                  }
                  else {
                    // Without SEO URLs, images go through GetFile.aspx. The displayed image uses
                    // the internal ID (iid), while srcDataFile uses goods IC/U and the search
                    // code. For non-IQI goods, both use pid and name.
                    string imgFileParams = string.Empty;
                    dataFile = PortalController.Settings.GetModuleDirectory(FENDANIA.Portal.FunctionModule.Shop) + "GetFile.aspx";
                    if(iqiGoods != null) {
                      imgFileParams = string.Format("?pic={0}&pu={1}&name={2}", iqiGoods.IC, iqiGoods.U, HttpUtility.UrlEncode(attachSearchCode));
                      fnameParams = string.Format("?iid={0}", HttpUtility.UrlEncode(gattach.InternalID.ToString()));
                    } else {
                      fnameParams = string.Format("?pid={0}&name={1}", goods.InternalID, HttpUtility.UrlEncode(attachSearchCode));
                      imgFileParams = fnameParams;
                    }
                    if(tokenInfo != null && Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath"))) dataFile = PortalController.Settings.ApplicationPath + dataFile.Substring(2);
                    // For example, dataFile "…/GetFile.aspx", fnameParams "?iid=5" and extra
                    // "&fm=0&width=100" join to "…/GetFile.aspx?iid=5&fm=0&width=100".
                    imgCtrl.ImageUrl = PortalUtils.PrepareUrl(dataFile + fnameParams + additionalImageProperties);
                    srcDataFile = dataFile + imgFileParams + additionalImageProperties;
                  }

                  // In URL mode only the image source URL is returned, prefixed with
                  // ApplicationPath unless it already contains it or UseFullWebPath is set. It is
                  // XML-escaped under the same conditions as file links.
                  if(showAsLink) {
                    string imgSrcUrl = srcDataFile;
                    if((tokenInfo == null || !Tools.StringToBool(tokenInfo.GetPropertyValue("UseFullWebPath"))) && !srcDataFile.Contains(PortalController.Settings.ApplicationPath))
                      imgSrcUrl = PortalController.Settings.ApplicationPath + srcDataFile.Substring(2);
                    TemplateHelper t = TemplateHelper.GetInstanceFromToken(tokenInfo);
                    if(Tools.StringToBool(tokenInfo.GetPropertyValue("XmlSafe")) || (t != null && t.IsXmlTemplate)) {
                      imgSrcUrl = System.Security.SecurityElement.Escape(imgSrcUrl);
                      tokenInfo.Value = imgSrcUrl;
                    }
                    return new System.Web.UI.LiteralControl(PortalUtils.PrepareUrl(imgSrcUrl));
                  }
                  // The default text is the goods name, or the attachment name if goods is null.
                  // For IC 0 it is the localized "Text.NoImage" text.
                  string txt = gattach.IC != 0 ? goods?.Name ?? gattach.Name : PortalController.Globalization.GetText("Text.NoImage");
                  string att = null;
                  // A Tooltip property overrides the default text. An Alt property sets the alt
                  // text unless it is "none", and it also becomes the tooltip when no tooltip was
                  // given. Without an Alt property, the alt text mirrors the tooltip.
                  if(tokenInfo.HasProperty("Tooltip")) att = tokenInfo.GetPropertyValue("Tooltip", true);
                  imgCtrl.ToolTip = att ?? txt;
                  if(tokenInfo.HasProperty("Alt")) {
                    string alt = tokenInfo.GetPropertyValue("Alt", true);
                    if(!"none".Equals(alt, StringComparison.InvariantCultureIgnoreCase)) {
                      imgCtrl.AlternateText = alt;
                      if(string.IsNullOrEmpty(att)) imgCtrl.ToolTip = alt;
                    }
                  }
                  else {
                    imgCtrl.AlternateText = imgCtrl.ToolTip;
                  }
                  // ImageType "Image" forces a bare image and "Link" forces the file link.
                  // ShowDetail, or ImageType "DetailLink", selects the goods detail link, and that
                  // choice also suppresses the file link.
                  bool noDetailLink = Tools.StringToBool(tokenInfo.GetPropertyValue("NoDetailLink"));
                  bool showDetail = Tools.StringToBool(tokenInfo.GetPropertyValue("ShowDetail")) || "DetailLink".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase);
                  if("Image".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase)) {
                    showDetail = false;
                    noDetailLink = true;
                  } else if("Link".Equals(tokenInfo.GetPropertyValue("ImageType"), StringComparison.InvariantCultureIgnoreCase)) {
                    showDetail = false;
                    noDetailLink = false;
                  }

                  if(showDetail) {
                    // detail overrides no link
                    noDetailLink = true;
                  }

                  // A lightbox takes precedence over every other link mode. It wraps the image in
                  // a zoom link whose URL has the token width/height pairs replaced by the
                  // LightBox sizes. For example, "width=100" with LightBoxWidth 800 becomes
                  // "width=800", and an empty LightBoxWidth removes the pair.
                  if(lightBoxed) {
                    PortalController.WebPage.RegisterLightBoxScripts(tokenInfo.Page ?? PortalController.WebPage.Instance);
                    string url = imgCtrl.ImageUrl;
                    string w = tokenInfo.GetPropertyValue("LightBoxWidth") ?? tokenInfo.GetPropertyValue("LightBox.Width") ?? string.Empty;
                    string h = tokenInfo.GetPropertyValue("LightBoxHeight") ?? tokenInfo.GetPropertyValue("LightBox.Height") ?? string.Empty;
                    if(tokenInfo.HasProperty("width")) url = url.Replace("width=" + tokenInfo.GetPropertyValue("width"), string.IsNullOrEmpty(w) ? string.Empty : "width=" + w);
                    else if(!string.IsNullOrEmpty(w)) url += "&width=" + w;
                    if(tokenInfo.HasProperty("height")) url = url.Replace("height=" + tokenInfo.GetPropertyValue("height"), string.IsNullOrEmpty(h) ? string.Empty : "height=" + h);
                    else if(!string.IsNullOrEmpty(h)) url += "&height=" + h;
                    System.Web.UI.WebControls.HyperLink zoomLink = new System.Web.UI.WebControls.HyperLink();
                    zoomLink.NavigateUrl = PortalUtils.PrepareUrl(url);
                    // A group name yields rel "lightbox[group]", which groups images in the
                    // lightbox; without one, rel is plain "lightbox".
                    if(tokenInfo.HasProperty("LightBoxGroup")) zoomLink.Attributes["rel"] = "lightbox[" + tokenInfo.GetPropertyValue("LightBoxGroup") + "]";
                    else zoomLink.Attributes["rel"] = "lightbox" + (tokenInfo.HasProperty("LightBox.Group") ? "[" + tokenInfo.GetPropertyValue("LightBox.Group") + "]" : string.Empty);
                    zoomLink.ToolTip = imgCtrl.ToolTip;
                    zoomLink.Controls.Add(imgCtrl);
                    ctrl.Controls.Add(zoomLink);
                  } else if(!noDetailLink) {
                    // The default link opens the file URL, built from dataFile and fnameParams, in
                    // a new window.
                    ctrl.Controls.Add(new System.Web.UI.LiteralControl(string.Format("<a href=\"{0}\" target=\"_blank\">", imgCtrl.ResolveUrl(dataFile + fnameParams))));
                    ctrl.Controls.Add(imgCtrl);
                    ctrl.Controls.Add(new System.Web.UI.LiteralControl("</a>"));
                  } else {
                    if(showDetail) {
                      string url = ShopUtils.CreateDetailLink(iqiGoods, null);
                      ctrl.Controls.Add(new System.Web.UI.LiteralControl(string.Format("<a href=\"{0}\" class=\"ImageDetailLink\">", url)));
                      ctrl.Controls.Add(imgCtrl);
                      ctrl.Controls.Add(new System.Web.UI.LiteralControl("</a>"));
                    }
                    else {
                      ctrl.Controls.Add(imgCtrl);
                    }
                  }
                  // Runs after the image is placed, but it edits the same control. The real URL
                  // moves to data-src and src becomes a transparent placeholder. The zoom link
                  // above already captured the real URL.
                  if(useLazyLoader) {
                    imgCtrl.Attributes["data-src"] = imgCtrl.ResolveUrl(imgCtrl.ImageUrl);
                    imgCtrl.ImageUrl = PortalController.Settings.QIPortalDirectory + "images/transparent.gif";
                  }
                  // Each "html.name=value" property becomes an image attribute. For example,
                  // "html.class=big" sets class to "big". Values containing '[' are first rendered
                  // as a template. Before and After are skipped here.
                  if(tokenInfo.Properties != null) {
                    foreach(string prop in tokenInfo.Properties) {
                      if(prop.StartsWith("html.", StringComparison.InvariantCultureIgnoreCase)) {
                        string attribName = prop.Substring(5);
                        int pos = attribName.IndexOf('=');
                        string attribVal = attribName.Substring(pos + 1);
                        attribName = attribName.Substring(0, pos);
                        if("Before".Equals(attribName, StringComparison.InvariantCultureIgnoreCase) || "After".Equals(attribName, StringComparison.InvariantCultureIgnoreCase)) {
                          // skip
                        } else {
                          if(attribVal.IndexOf('[') > -1) attribVal = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(attribVal), true);
                          imgCtrl.Attributes[attribName] = attribVal;
                        }
                      }
                    }
                  }
                }
              }
              // Separators go only between non-template items, never after the last one; the
              // default is "<br/>".
              if(i < attachments.Length - 1) {
                if(tokenInfo.HasProperty("Separator")) ctrl.Controls.Add(new System.Web.UI.LiteralControl(tokenInfo.GetPropertyValue("Separator")));
                else ctrl.Controls.Add(new System.Web.UI.LiteralControl("<br/>"));
              }
            }
          }
          // The image-processing properties consumed into URLs are removed from the shared token
          // after building; the LightBox size and group properties are removed only in lightbox
          // mode.
          tokenInfo.RemoveProperty("fitToSize");
          tokenInfo.RemoveProperty("bgColor");
          tokenInfo.RemoveProperty("format");
          tokenInfo.RemoveProperty("noContentDisp");
          if(lightBoxed) {
            tokenInfo.RemoveProperty("LightBoxWidth");
            tokenInfo.RemoveProperty("LightBoxHeight");
            tokenInfo.RemoveProperty("LightBoxGroup");
          }
          return ctrl;
        }
        catch(Exception ex) {
          // The goods IC/U context goes only into the logged exception; `throw;` rethrows the
          // original exception unchanged.
          if(iqiGoods!=null)ex = new Exception(string.Format("Exception reading attachment for goods ICU: {0},{1}", iqiGoods.IC, iqiGoods.U), ex);
          PortalController.Logging.LogException(ex, "GetGoodsAttachment", null);
          throw;
        }
      }

      /// <summary>
      /// Builds the image-processing query fragment and applies class and style to the image. Each
      /// present token property is appended as "name=value&amp;"; then the trailing "&amp;" is
      /// dropped and a leading "&amp;" is added. For example, width 100 and height 50 give
      /// "&amp;fm=0&amp;width=100&amp;height=50". With a null token the raw "fm=0&amp;" is
      /// returned.
      /// </summary>
      private static string getAdditionalProps(System.Web.UI.WebControls.Image image, TokenInfo tokenInfo) {
        // Query string holding size parameters for image processing
        string p = "fm=0&";
        // Insert all attributess if token-based web control is being processed
        if(tokenInfo != null) {
          if(image != null) {
            if(tokenInfo.HasProperty("class")) {
              image.CssClass = tokenInfo.GetPropertyValue("class");
            }
            if(tokenInfo.HasProperty("style")) {
              // Universal CSS support
              image.Attributes["style"] = tokenInfo.GetPropertyValue("style");
            }
          }
          if(tokenInfo.HasProperty("width")) {
            p += "width=" + tokenInfo.GetPropertyValue("width") + "&";
          }
          if(tokenInfo.HasProperty("height")) {
            p += "height=" + tokenInfo.GetPropertyValue("height") + "&";
          }
          if(tokenInfo.HasProperty("fitToSize")) {
            p += "fitToSize=" + tokenInfo.GetPropertyValue("fitToSize") + "&";
          }
          if(tokenInfo.HasProperty("bgColor")) {
            // Only bgColor is URL-encoded; the other values are inserted as given.
            p += "bgColor=" + System.Web.HttpUtility.UrlEncode(tokenInfo.GetPropertyValue("bgColor")) + "&";
          }
          if(tokenInfo.HasProperty("format")) {
            p += "format=" + tokenInfo.GetPropertyValue("format") + "&";
          }
          if(tokenInfo.HasProperty("noContentDisp")) {
            p += "noContentDisp=" + tokenInfo.GetPropertyValue("noContentDisp") + "&";
          }
          // Remove trailing &
          if(p.Length > 0) p = "&" + p.Remove(p.Length - 1);
        }
        return p;
      }

      /// <summary>
      /// Return stock value for goods.
      /// </summary>
      /// <param name="goods">Goods to check.</param>
      /// <returns></returns>
      public static decimal GetGoodsStock(IGoods goods, bool withRefresh) {
        // IQIGoods go to the IQIGoods overload. Any other goods ask the registered
        // IGoodsStockProvider, and decimal.MinValue stands for "no value": no provider (also
        // logged as a warning) or no stock info.
        if(goods is IQIGoods ){
          return GetGoodsStock(goods as IQIGoods, withRefresh);
        }
        else {
          IGoodsStockProvider provider = PortalController.GetService<IGoodsStockProvider>();
          if(provider == null) {
            PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Warning, "ShopController.Goods.GetGoodsStock", null, "Stock requested but no provider found.", null);
            return decimal.MinValue;
          }
          var stockinfo = provider.GetStock(goods, withRefresh);
          if(stockinfo == null) {
            return decimal.MinValue;
          }
          return stockinfo.Quantity;
        }
      }
      /// <summary>
      /// Return stock values for list of goods.
      /// </summary>
      /// <param name="goodsList">Goods list to check.</param>
      /// <returns></returns>
      public static decimal[] GetGoodsStock(IGoods[] goodsList, bool withRefresh) {
        // A null or empty list returns null. When the first item is IQIGoods, the whole array is
        // copied into an IQIGoods array, which requires every element to be IQIGoods, and handled
        // by that type.
        if(TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goodsList)) return null;
        if(goodsList[0] is IQIGoods) {
          IQIGoods[] iqiList = new IQIGoods[goodsList.Length];
          Array.Copy(goodsList, iqiList, goodsList.Length);
          return GetGoodsStock(iqiList, withRefresh);
        }
        // A missing provider, or a null or empty provider answer, returns null rather than an
        // array of MinValue.
        IGoodsStockProvider provider = PortalController.GetService<IGoodsStockProvider>();
        if(provider == null) {
          PortalController.Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Warning, "ShopController.Goods.GetGoodsStock", null, "Stock requested but no provider found.", null);
          return null;
        }
        var stockinfo = provider.GetStock(goodsList, withRefresh);
        if(TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(stockinfo)) return null;
        // Results line up with the input. Every slot starts at decimal.MinValue, and each returned
        // entry is placed at the first index of its goods via Array.IndexOf. Unmatched goods keep
        // MinValue, and for a duplicate goods entry only its first position is filled.
        var result = new decimal[goodsList.Length];
        for(int i = 0; i < result.Length; i++) result[i] = decimal.MinValue;
        for(int i = 0; i < stockinfo.Length; i++) {
          var si = stockinfo[i];
          if(si == null) continue;
          int iIndex = Array.IndexOf(goodsList, si.Goods);
          if(iIndex > -1) result[iIndex] = si.Quantity;
        }
        return result;
      }
      /// <summary>
      /// Return stock value for goods.
      /// </summary>
      /// <param name="goods">Goods to check.</param>
      /// <returns></returns>
      public static decimal GetGoodsStock(IQIGoods goods, bool withRefresh) {
        // Wraps the single goods in an array and returns its first value, or decimal.MinValue when
        // the batch call yields nothing.
        var stockValues = GetGoodsStock(new IQIGoods[] { goods }, withRefresh);
        if(!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(stockValues)) return stockValues[0];
        return decimal.MinValue;
      }
    }
    #endregion
  }
}
