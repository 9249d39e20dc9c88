using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FENDANIA.Portal;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Shared helpers of the shop: links of goods and goods groups and the variants of goods.
    /// ShopController, the basket and the shop controls call them.
    /// </summary>
    public static partial class ShopUtils
    {
        /// <summary>
        /// Goods groups controller registered for IGoodsGroupsController.
        /// </summary>
        static IQIGoodsGroupsController groupsController
        {
            get { return PortalController.GetService<IGoodsGroupsController>() as IQIGoodsGroupsController; }
        }

        /// <summary>
        /// Reads a number of the "eShop" configuration section; bit 1 affects goods links, bit 2
        /// group links (the same scheme as the publish links). The default "3" turns both on.
        /// </summary>
        static int getUrlFlags(string key)
        {
            int value;
            if (!int.TryParse(PortalController.Configuration.GetConfigurationValue("eShop", key, "3"), out value)) value = 3;
            return value;
        }

        /// <summary>
        /// Goods whose representative is the given goods (RepresentativeIC and RepresentativeU).
        /// Empty when the goods has none.
        /// </summary>
        public static IList<IQIGoods> GetVariants(IQIGoods goods)
        {
            return GetVariants(goods, null);
        }

        /// <summary>
        /// The variants (as above) ordered by <paramref name="orderBy"/> (e.g. "Code"); null keeps the factory's order.
        /// </summary>
        public static IList<IQIGoods> GetVariants(IQIGoods goods, string orderBy)
        {
            if (goods == null) return new List<IQIGoods>();
            Condition condition = new SqlEntityCondition("RepresentativeIC", goods.IC, ComparsionOperator.Equals)
                .And("RepresentativeU", goods.U, ComparsionOperator.Equals);
            IGoods[] variants = EntityHelper.GetEntities<IGoods>(condition, orderBy, int.MaxValue);
            if (variants == null) return new List<IQIGoods>();
            return variants.OfType<IQIGoods>().ToList();
        }

        /// <summary>
        /// Link of the goods detail: the path of its primary group (of the representative's group
        /// for a variant without groups of its own), its web name and its IC and U.
        /// </summary>
        public static string CreateDetailLink(IQIGoods goods, IQIGoods representative)
        {
            if (goods == null) return null;
            int useFullPath = getUrlFlags("UseFullPathURL");
            int useShortName = getUrlFlags("UseShortNameURL");
            bool displayRoot = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "CategoryTree.DisplayRoot", "false"));

            string groupsPath = null;
            if ((useFullPath & 1) == 1 && groupsController != null)
            {
                IQIGoodsGroup[] path = groupsController.GetPrimaryFullGroupsPath(goods);
                if ((path == null || path.Length == 0) && representative != null)
                    path = groupsController.GetPrimaryFullGroupsPath(representative);
                groupsPath = createGroupsPath(path, displayRoot, (useShortName & 1) == 1);
            }

            string name = null;
            string nameAttribute = PortalController.Configuration.GetConfigurationValue("GoodsLinkAttribute");
            if (!string.IsNullOrEmpty(nameAttribute))
            {
                object o = goods[nameAttribute];
                if (o != null) name = o.ToString();
            }
            else
            {
                name = ((IGoods)goods).Name;
                if ((useShortName & 1) == 1 && !string.IsNullOrEmpty(goods.ShortName))
                    name = goods.ShortName;
            }
            // Falls back to Name when the configured attribute is missing or empty.
            if (string.IsNullOrEmpty(name)) name = ((IGoods)goods).Name;

            return CreateDetailLink(groupsPath, name, goods.IC.ToString(), goods.U.ToString());
        }

        /// <summary>
        /// "a/b/" from the groups of a root-to-leaf path; the root is left out unless displayRoot.
        /// </summary>
        static string createGroupsPath(IQIGoodsGroup[] groups, bool displayRoot, bool useShortName)
        {
            if (groups == null) return null;
            string path = string.Empty;
            for (int i = 0; i < groups.Length; i++)
            {
                IQIGoodsGroup group = groups[i];
                if (!displayRoot && groupsController.IsRoot(group)) continue;
                string name = group.GroupName;
                if (useShortName && !string.IsNullOrEmpty(group.GroupShortName)) name = group.GroupShortName;
                path += TELVINIA.Web.Utils.CreateWebName(name, "Default") + "/";
            }
            return path;
        }

        /// <summary>
        /// Goods detail link: "{path}{name}-d{IC}" with short URLs, "{path}{name}-_d{IC}_{U}.aspx"
        /// otherwise (GoodsDetail swaps the IC, or IC_U, of a variant into such a link).
        /// </summary>
        public static string CreateDetailLink(string goodsGroupsPath, string goodsName, string goodsIC, string goodsU)
        {
            string goodsname = TELVINIA.Web.Utils.CreateWebName(goodsName, "Default");
            if (!string.IsNullOrEmpty(goodsGroupsPath))
            {
                if (goodsGroupsPath.StartsWith("/")) goodsGroupsPath = goodsGroupsPath.Substring(1);
                if (!goodsGroupsPath.EndsWith("/")) goodsGroupsPath += "/";
                // Drops the last groups one at a time while the link would be longer than 260.
                while (goodsGroupsPath.Length > 2 && goodsGroupsPath.Length + goodsname.Length + 25 > 260)
                {
                    int index = goodsGroupsPath.LastIndexOf('/', goodsGroupsPath.Length - 2);
                    if (index == -1) break;
                    goodsGroupsPath = goodsGroupsPath.Substring(0, index + 1);
                }
            }
            string url = PortalController.Settings.UseShortUrls
                ? string.Format(PortalController.Settings.ApplicationPath + "{0}{1}-d{2}", goodsGroupsPath, goodsname, goodsIC)
                : string.Format(PortalController.Settings.ApplicationPath + "{0}{1}-_d{2}_{3}.aspx", goodsGroupsPath, goodsname, goodsIC, goodsU);
            return PortalUtils.PrepareUrl(url);
        }

        /// <summary>
        /// Goods group link: "{path}-g{IC}" with short URLs, "{path}-_g{IC}_{U}.aspx" otherwise.
        /// The path holds the group's parents when bit 2 of UseFullPathURL is set; a GroupShortPath
        /// on the group or a parent replaces everything above it.
        /// </summary>
        public static string CreateGroupLink(IGoodsGroup group, bool displayRoot)
        {
            if (group == null) return null;
            int useShortName = getUrlFlags("UseShortNameURL");
            int fullPath = getUrlFlags("UseFullPathURL");
            IQIGoodsGroupsController controller = groupsController;

            string path = string.Empty;
            int cnt = 0;
            IQIGoodsGroup g = group as IQIGoodsGroup;
            while (g != null)
            {
                IQIGoodsGroup prnt = controller != null ? controller.GetParentGroup(g) : null;
                // Without displayRoot the top level group is left out, unless it is the linked group.
                if (!displayRoot && prnt == null && cnt > 0) break;

                string name = g.GroupName;
                if ((useShortName & 2) == 2 && !string.IsNullOrEmpty(g.GroupShortName)) name = g.GroupShortName;

                if (!string.IsNullOrEmpty(g.GroupShortPath))
                {
                    string shortPath = TELVINIA.Web.Utils.CreateWebName(g.GroupShortPath, "Default");
                    path = string.IsNullOrEmpty(path) ? shortPath : string.Format("{0}/{1}", shortPath, path);
                    break;
                }

                if (cnt == 0)
                {
                    path = TELVINIA.Web.Utils.CreateWebName(name, "Default");
                    if ((fullPath & 2) != 2) break;
                }
                else
                    path = string.Format("{0}/{1}", TELVINIA.Web.Utils.CreateWebName(name, "Default"), path);

                cnt++;
                g = prnt;
            }
            if (g == null && cnt == 0)
                path = TELVINIA.Web.Utils.CreateWebName(group.GroupName, "Default");

            string url = PortalController.Settings.UseShortUrls
                ? string.Format(PortalController.Settings.ApplicationPath + "{0}-g{1}", path, group["IC"])
                : string.Format(PortalController.Settings.ApplicationPath + "{0}-_g{1}_{2}.aspx", path, group["IC"], group["U"]);
            return PortalUtils.PrepareUrl(url);
        }
            /// <summary>
        /// IC and U of the goods of a repeater row, read from its hidden "GoodsIC"/"GoodsU"
        /// controls, or "IC"/"U" when those are missing; 0 when the row has neither.
        /// </summary>
        public static void GetICUFromRepeaterItem(RepeaterItem item, out long goodsIC, out int goodsU)
        {
            goodsIC = 0;
            goodsU = 0;
            if (item == null) return;
            Control c = item.FindControl("GoodsIC") ?? item.FindControl("IC");
            Control cU = item.FindControl("GoodsU") ?? item.FindControl("U");
            if (c == null || cU == null) return;
            long.TryParse(TELVINIA.Web.Utils.GetControlValue(c), out goodsIC);
            int.TryParse(TELVINIA.Web.Utils.GetControlValue(cU), out goodsU);
        }

        /// <summary>
        /// IC and U of the goods of a repeater row: from the row's data item while it is bound,
        /// otherwise (after a postback) from the row's identifier controls.
        /// </summary>
        public static void GetGoodsICU(RepeaterItem item, out long goodsIC, out int goodsU)
        {
            IQIObjectBase goods = item != null ? item.DataItem as IQIObjectBase : null;
            if (goods != null)
            {
                goodsIC = goods.IC;
                goodsU = goods.U;
            }
            else
                GetICUFromRepeaterItem(item, out goodsIC, out goodsU);
        }

        /// <summary>
        /// Quantity entered in the row's quantity box (ID "quantity" or "quantity_IC_U"), times the
        /// box's multiplier; null when the row has none or it holds no number. A comma is read as
        /// the decimal point.
        /// </summary>
        static decimal? getRepeaterItemQuantity(RepeaterItem item)
        {
            Control c = item.FindControl("quantity") ?? TELVINIA.Web.Utils.FindControlByIDStarting(item, "quantity", true, true);
            if (c == null) return null;
            decimal quantity;
            string value = (TELVINIA.Web.Utils.GetControlValue(c) ?? string.Empty).Trim().Replace(",", ".");
            if (!decimal.TryParse(value, NumberStyles.Number, NumberFormatInfo.InvariantInfo, out quantity)) return null;
            return CheckBasketMultiplier(c, quantity);
        }

        /// <summary>
        /// Condition over the goods of the repeater rows (IC and U pairs joined by OR) and their
        /// quantities keyed "IC_U". When quantities are added to the basket (increment) a row with
        /// no positive quantity adds nothing and is left out; otherwise a row with quantity 0 stays
        /// and sets its quantity to 0. Null when no row has goods and a quantity.
        /// </summary>
        public static Condition CreateGoodsConditionFromRepeaterItems(RepeaterItemCollection items, bool increment, out Dictionary<string, decimal> goodsQuantities)
        {
            goodsQuantities = new Dictionary<string, decimal>();
            Condition condition = null;
            if (items == null) return null;
            foreach (RepeaterItem item in items)
            {
                long goodsIC;
                int goodsU;
                GetICUFromRepeaterItem(item, out goodsIC, out goodsU);
                if (goodsIC == 0) continue;
                decimal? quantity = getRepeaterItemQuantity(item);
                if (!quantity.HasValue || quantity.Value < 0 || (increment && quantity.Value == 0)) continue;
                string key = string.Format("{0}_{1}", goodsIC, goodsU);
                if (goodsQuantities.ContainsKey(key))
                {
                    goodsQuantities[key] += quantity.Value;
                    continue;
                }
                goodsQuantities.Add(key, quantity.Value);
                condition = PortalUtils.AddICUCondition(condition, "IC", "U", goodsIC, goodsU);
            }
            return condition;
        }

        /// <summary>
        /// CreateGoodsConditionFromRepeaterItems for a single row.
        /// </summary>
        public static Condition CreateGoodsConditionFromRepeaterItem(RepeaterItem item, bool increment, out Dictionary<string, decimal> goodsQuantities)
        {
            return CreateGoodsConditionFromRepeaterItems(new RepeaterItemCollection(new System.Collections.ArrayList(new RepeaterItem[] { item })), increment, out goodsQuantities);
        }
            /// <summary>
        /// Display text of a value of the shop's templates (goods, basket, orders): prices by the
        /// price mask, other numbers and dates by the token's Mask and culture or the UI text's data
        /// type of the field (e.g. "Goods.AvailabilityDate"); see PortalController.Format.
        /// </summary>
        public static object FormatFieldValue(string fieldName, object value, TokenInfo tokenInfo = null)
        {
            return PortalController.Format(tokenInfo, value, fieldName);
        }
            /// <summary>
        /// Picture of a goods group (the file handler serves it with fm=ggrp), or only its URL with
        /// DisplayType "url"; null when the group has no picture. GroupIC and GroupU take precedence
        /// over the token's "GoodsGroup" entity. Image properties: width, height, fitToSize,
        /// bgColor, format, alt, class.
        /// </summary>
        public static Control CreateGoodsGroupAttachment(TokenInfo tokenInfo)
        {
            IQIGoodsGroup group;
            string icValue = tokenInfo.GetPropertyValue("GroupIC", true);
            string uValue = tokenInfo.GetPropertyValue("GroupU", true);
            if (!string.IsNullOrEmpty(icValue))
                group = groupsController.GetGroup(long.Parse(icValue), int.Parse(uValue));
            else
                group = tokenInfo.GetEntity("GoodsGroup") as IQIGoodsGroup;
            if (group == null || group.GroupPicture == null || group.GroupPicture.Length == 0) return null;

            string groupName = group.GroupShortName;
            if (string.IsNullOrEmpty(groupName)) groupName = group.GroupName;

            string extension = tokenInfo.GetPropertyValue("format");
            if (string.IsNullOrEmpty(extension))
                extension = "jpg";
            else
            {
                extension = extension.ToLowerInvariant();
                if (extension.StartsWith(".")) extension = extension.Substring(1);
            }
            string suffix = extension;
            if (!(Array.IndexOf(PortalController.Settings.SupportedImageFormats, extension) != -1 &&
                  Tools.StringToBool(PortalController.Configuration.GetConfigurationValue(null, "UseAttachmentFormatExtension", "true")) &&
                  Tools.StringToBool(tokenInfo.GetPropertyValue("UseFormatExtension") ?? "true")))
                suffix = "aspx";

            string webName = TELVINIA.Web.Utils.CreateWebName(groupName, "Default");
            string url = PortalController.Settings.UseShortUrls
                ? string.Format("{0}{1}-a{2}.{3}?fm=ggrp", PortalController.Settings.ApplicationPath, webName, group.IC, suffix)
                : string.Format("{0}{1}-_a{2}_{3}.{4}?fm=ggrp", PortalController.Settings.ApplicationPath, webName, group.IC, group.U, suffix);
            if (tokenInfo.HasProperty("width")) url += "&width=" + tokenInfo.GetPropertyValue("width");
            if (tokenInfo.HasProperty("height")) url += "&height=" + tokenInfo.GetPropertyValue("height");
            if (tokenInfo.HasProperty("fitToSize")) url += "&fitToSize=" + tokenInfo.GetPropertyValue("fitToSize");
            if (tokenInfo.HasProperty("bgColor")) url += "&bgColor=" + System.Web.HttpUtility.UrlEncode(tokenInfo.GetPropertyValue("bgColor"));
            if (tokenInfo.HasProperty("format")) url += "&format=" + tokenInfo.GetPropertyValue("format");

            if ("url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
                return new LiteralControl(PortalUtils.PrepareUrl(url));

            Image img = new Image();
            if (tokenInfo.HasProperty("alt")) img.ToolTip = tokenInfo.GetPropertyValue("alt");
            if (tokenInfo.HasProperty("class")) img.CssClass = tokenInfo.GetPropertyValue("class");
            img.ImageUrl = PortalUtils.PrepareUrl(url);
            return img;
        }
            /// <summary>
        /// Link to the detail of the token's goods (entity named by the Entity property, "Goods" by
        /// default, or GoodsIC and GoodsU): a hyperlink with the Display or Text property, the
        /// DisplayAttribute's value or the goods' (short) name, or only the URL with DisplayType
        /// "url". QueryParams and Target (with ItemTemplate as itemTpl) are added to the link.
        /// </summary>
        public static Control ProcessDetailLinkControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            string entityName = tokenInfo.GetPropertyValue("Entity");
            if (string.IsNullOrEmpty(entityName)) entityName = "Goods";
            IQIGoods goods = tokenInfo.GetEntity(entityName) as IQIGoods;
            if (tokenInfo.HasProperty("GoodsIC"))
            {
                long ic;
                int u;
                if (!long.TryParse(tokenInfo.GetPropertyValue("GoodsIC"), out ic) || !int.TryParse(tokenInfo.GetPropertyValue("GoodsU"), out u))
                    return new LiteralControl(string.Format("Invalid Goods id value ({0}, {1})", tokenInfo.GetPropertyValue("GoodsIC"), tokenInfo.GetPropertyValue("GoodsU")));
                if (goods == null || !goods.Equals(ic, u))
                    goods = PortalController.Entity.GetEntityByICU<IGoods>(ic, u) as IQIGoods;
            }
            if (goods == null) return null;

            string text = getLinkText(tokenInfo, goods, "Goods.");
            if (string.IsNullOrEmpty(text)) text = !string.IsNullOrEmpty(goods.ShortName) ? goods.ShortName : ((IGoods)goods).Name;
            return createLinkControl(tokenInfo, text, CreateDetailLink(goods, goods.Representative as IQIGoods));
        }

        /// <summary>
        /// Link to the token's goods group (entity "GoodsGroup", or GroupIC and GroupU), as
        /// ProcessDetailLinkControl; the text defaults to the group's (short) name.
        /// </summary>
        public static Control ProcessGroupLinkControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoodsGroup group = tokenInfo.GetEntity("GoodsGroup") as IQIGoodsGroup;
            if (tokenInfo.HasProperty("GroupIC"))
            {
                long ic;
                int u;
                if (long.TryParse(tokenInfo.GetPropertyValue("GroupIC"), out ic) && int.TryParse(tokenInfo.GetPropertyValue("GroupU"), out u))
                    group = groupsController.GetGroup(ic, u);
            }
            if (group == null) return null;

            string text = getLinkText(tokenInfo, group, "GoodsGroup.");
            if (string.IsNullOrEmpty(text)) text = !string.IsNullOrEmpty(group.GroupShortName) ? group.GroupShortName : group.GroupName;
            return createLinkControl(tokenInfo, text, CreateGroupLink(group, false));
        }

        static string getLinkText(TokenInfo tokenInfo, IEntity entity, string prefix)
        {
            string text = tokenInfo.HasProperty("Display") ? tokenInfo.GetPropertyValue("Display", true) : tokenInfo.GetPropertyValue("Text", true);
            if (string.IsNullOrEmpty(text) && tokenInfo.HasProperty("DisplayAttribute"))
            {
                string colName = tokenInfo.GetPropertyValue("DisplayAttribute");
                if (colName.StartsWith(prefix, StringComparison.InvariantCulture)) colName = colName.Substring(prefix.Length);
                object value = entity[colName];
                text = value != null ? value.ToString() : null;
            }
            return text;
        }

        static Control createLinkControl(TokenInfo tokenInfo, string text, string linkPath)
        {
            TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
            if ("url".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase))
            {
                tokenInfo.IgnoreProperties = true;
                Control c = tokenInfo.ParseTemplate(linkPath);
                if (th != null && th.IsXmlTemplate)
                {
                    string value = System.Security.SecurityElement.Escape(TemplateHelper.GetControlTexts(c));
                    tokenInfo.Value = value;
                    return new LiteralControl(value);
                }
                return c;
            }
            if (tokenInfo.HasProperty("QueryParams"))
                linkPath = linkPath + "?" + tokenInfo.GetPropertyValue("QueryParams");
            HyperLink hyp = new HyperLink();
            hyp.Text = text;
            if (tokenInfo.HasProperty("Target"))
            {
                hyp.Target = tokenInfo.GetPropertyValue("Target");
                if (tokenInfo.HasProperty("ItemTemplate"))
                    linkPath += (linkPath.IndexOf('?') == -1 ? "?" : "&") + "itemTpl=" + tokenInfo.GetPropertyValue("ItemTemplate");
            }
            hyp.NavigateUrl = TemplateHelper.GetControlTexts(tokenInfo.ParseTemplate(linkPath), true);
            tokenInfo.RemoveProperty("Text");
            tokenInfo.RemoveProperty("Entity");
            return hyp;
        }
            /// <summary>
        /// "1" when the token's goods (entity named by Entity, "Goods" by default) lies in the goods
        /// group given by GroupIC and GroupU (or Group as "IC_U"), in any of its group paths,
        /// otherwise "0"; the value is also the token's value.
        /// </summary>
        public static Control ProcessGoodsIsInGroup(TokenInfo tokenInfo)
        {
            string entityName = tokenInfo.GetPropertyValue("Entity");
            if (string.IsNullOrEmpty(entityName)) entityName = "Goods";
            IQIGoods goods = tokenInfo.GetEntity(entityName) as IQIGoods;

            long groupIC = 0;
            int groupU = 0;
            if (tokenInfo.HasProperty("GroupIC"))
            {
                long.TryParse(tokenInfo.GetPropertyValue("GroupIC", true), out groupIC);
                int.TryParse(tokenInfo.GetPropertyValue("GroupU", true), out groupU);
            }
            else if (tokenInfo.HasProperty("Group"))
                PortalUtils.SplitICU(tokenInfo.GetPropertyValue("Group", true).Replace(",", "_"), out groupIC, out groupU);

            bool inGroup = goods != null && groupIC != 0 && groupsController != null && groupsController.GoodsIsInGroup(goods, groupIC, groupU);
            string value = inGroup ? "1" : "0";
            tokenInfo.Value = value;
            return new LiteralControl(value);
        }
            /// <summary>
        /// Stock level of the token's goods (entity named by Entity, "Goods" by default) after the
        /// redefinitions of Goods.StockLevel (the token's Redefinition): a redefined image as it is,
        /// a number formatted, a redefined text with "[...]" tokens evaluated over the goods when
        /// EvaluateStockLevel is set. A web control, so pages can mark it for refreshing.
        /// </summary>
        public static Control ProcessStockLevelControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            string entityName = tokenInfo.GetPropertyValue("Entity");
            if (string.IsNullOrEmpty(entityName)) entityName = "Goods";
            IQIGoods goods = tokenInfo.GetEntity(entityName) as IQIGoods;
            if (goods == null) return null;

            object val = PortalController.Entity.GetRedefinedEntityProperty(goods, "Goods.StockLevel", tokenInfo.GetPropertyValue("Redefinition"));
            if (val is WebControl) return (WebControl)val;
            if (val is decimal)
                val = FormatFieldValue("Goods.StockLevel", val, tokenInfo);
            else if (val is string && Tools.StringToBool(tokenInfo.GetPropertyValue("EvaluateStockLevel")) && ((string)val).IndexOf("[") > -1)
            {
                TemplateHelper th = new TemplateHelper(tokenInfo);
                th.AddEntity("Goods", goods);
                val = TELVINIA.Web.Utils.GetControlValue(th.Process((string)val));
            }
            string text = val == null ? string.Empty : val.ToString();
            tokenInfo.Value = text;
            Label label = new Label();
            label.Text = text;
            if (tokenInfo.HasProperty("class")) label.CssClass = tokenInfo.GetPropertyValue("class");
            return label;
        }
            /// <summary>
        /// The root goods group's name (token RootGroupName), IC (RootGroupIC) or U (RootGroupU);
        /// the value is also the token's value. Without a root group the name is empty and IC and U
        /// are 0, as the shop writes the root "0_0".
        /// </summary>
        public static Control CreateRootGroupNameControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoodsGroup root = groupsController != null ? groupsController.GetRoot() : null;
            string name = tokenInfo.TokenName.ToLowerInvariant();
            string value;
            if (name.EndsWith("ic")) value = root != null ? root.IC.ToString() : "0";
            else if (name.EndsWith("u")) value = root != null ? root.U.ToString() : "0";
            else value = root != null ? root.GroupName : string.Empty;
            tokenInfo.Value = value;
            return new LiteralControl(value);
        }
            /// <summary>
        /// Quantity box of a goods or basket row (ID "quantity"; the callers append "_IC_U"): its
        /// value is the token's Value, else the row's basket item quantity, else 1, written with a
        /// dot as the decimal point (the shop reads a comma or a dot). The token's class goes on the
        /// box, and its Multiplier is kept on it for CheckBasketMultiplier.
        /// </summary>
        public static Control ProcessShoppingCartQuantityControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            HtmlInputText input = new HtmlInputText();
            input.ID = "quantity";
            string value = tokenInfo.GetPropertyValue("Value", true);
            if (string.IsNullOrEmpty(value))
            {
                IBasketItem basketItem = tokenInfo.GetEntity("BasketItem") as IBasketItem;
                decimal quantity = basketItem != null ? basketItem.Quantity : decimal.One;
                value = quantity.ToString("0.####", NumberFormatInfo.InvariantInfo);
            }
            input.Value = value;
            if (tokenInfo.HasProperty("class")) input.Attributes["class"] = tokenInfo.GetPropertyValue("class");
            if (tokenInfo.HasProperty("Multiplier")) input.Attributes["multiplier"] = tokenInfo.GetPropertyValue("Multiplier", true);
            return input;
        }

        /// <summary>
        /// The entered quantity multiplied by the Multiplier its quantity box was created with (see
        /// ProcessShoppingCartQuantityControl); a comma is read as the decimal point. Unchanged
        /// without a multiplier, or when it is 0 or no number.
        /// </summary>
        public static decimal CheckBasketMultiplier(Control quantityField, decimal quantity)
        {
            string multiplierText = null;
            if (quantityField is HtmlControl) multiplierText = ((HtmlControl)quantityField).Attributes["multiplier"];
            else if (quantityField is WebControl) multiplierText = ((WebControl)quantityField).Attributes["multiplier"];
            decimal multiplier;
            if (string.IsNullOrEmpty(multiplierText) ||
                !decimal.TryParse(multiplierText.Replace(",", "."), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out multiplier) || multiplier == 0)
                return quantity;
            return quantity * multiplier;
        }

        /// <summary>
        /// Fields a goods, basket or order row's template asks for that no entity of the template
        /// holds: the row's ItemIndex and RowNumber (from 1), else the property of the row's entity,
        /// else of the row's goods (a basket or order row's Goods).
        /// </summary>
        public static void UnknownTemplateFieldValue(RepeaterItemEventArgs e, UnknownPropertyEventArgs args)
        {
            if (e == null || e.Item == null || args == null || args.Handled) return;
            string name = args.PropertyName;
            if ("ItemIndex".Equals(name, StringComparison.OrdinalIgnoreCase) || "RowNumber".Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                args.Result = "ItemIndex".Equals(name, StringComparison.OrdinalIgnoreCase) ? e.Item.ItemIndex : e.Item.ItemIndex + 1;
                args.Handled = true;
                return;
            }
            object row = e.Item.DataItem;
            IEntity goods = row as IGoods ?? (row is IBasketItem ? ((IBasketItem)row).Goods : (row is IOrderItem ? ((IOrderItem)row).Goods : null));
            foreach (IEntity entity in new[] { row as IEntity, goods })
            {
                if (entity == null || !entity.HasProperty(name)) continue;
                args.Entity = entity;
                args.Result = entity[name];
                args.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Basket button of a repeater row, named by the row's index (see the string form).
        /// </summary>
        public static Control ProcessShoppingCartControl(TokenInfo tokenInfo, RepeaterItemEventArgs e, EventHandler click)
        {
            return ProcessShoppingCartControl(tokenInfo, e != null && e.Item != null ? e.Item.ItemIndex.ToString(CultureInfo.InvariantCulture) : "0", click);
        }

        /// <summary>
        /// Basket button: an image button with the token's Image, else a link button with its Text
        /// (UI text Text.PutToBasket by default), ID "cart_" + <paramref name="itemToken"/> (a row
        /// index or the goods' IC_U: the callers find the row by the part after "_"), in a span
        /// "shoppingCart". The button is the token's main control (it takes the token's properties);
        /// without <paramref name="click"/> it only posts back (AJAX pages add their onclick).
        /// </summary>
        public static Control ProcessShoppingCartControl(TokenInfo tokenInfo, string itemToken, EventHandler click)
        {
            tokenInfo.Handled = true;
            string text = tokenInfo.GetPropertyValue("Text", true);
            if (string.IsNullOrEmpty(text)) text = PortalController.Globalization.GetText("Text.PutToBasket", "Do košíku");
            string image = tokenInfo.GetPropertyValue("Image", true);
            WebControl button;
            if (!string.IsNullOrEmpty(image))
            {
                ImageButton imageButton = new ImageButton();
                imageButton.ImageUrl = PortalUtils.PrepareUrl(image);
                imageButton.AlternateText = text;
                if (click != null) imageButton.Click += (sender, args) => click(sender, args);
                button = imageButton;
            }
            else
            {
                LinkButton linkButton = new LinkButton();
                linkButton.Text = text;
                if (click != null) linkButton.Click += click;
                button = linkButton;
            }
            button.ID = "cart_" + itemToken;
            button.ToolTip = text;
            tokenInfo.RemoveProperty("Text");
            tokenInfo.RemoveProperty("Image");
            tokenInfo.MainControl = button;

            HtmlGenericControl holder = new HtmlGenericControl("span");
            holder.ID = "shoppingCart";
            holder.Controls.Add(button);
            return holder;
        }

        /// <summary>
        /// A basket button's own token properties (Image, Text, ToolTip, class), put on the button
        /// of <paramref name="control"/> (the control itself or its first child).
        /// </summary>
        public static void SetShoppingCartProperties(Control control, string propertyName, string value)
        {
            if (control == null || string.IsNullOrEmpty(propertyName)) return;
            WebControl button = control as WebControl ?? (control.Controls.Count > 0 ? control.Controls[0] as WebControl : null);
            if (button == null) return;
            switch (propertyName.ToLowerInvariant())
            {
                case "image":
                    if (button is ImageButton) ((ImageButton)button).ImageUrl = PortalUtils.PrepareUrl(value);
                    break;
                case "text":
                    if (button is LinkButton) ((LinkButton)button).Text = value;
                    else if (button is ImageButton) ((ImageButton)button).AlternateText = value;
                    else if (button is Button) ((Button)button).Text = value;
                    break;
                case "tooltip":
                    button.ToolTip = value;
                    break;
                case "class":
                case "cssclass":
                    button.CssClass = value;
                    break;
            }
        }

        /// <summary>
        /// What follows putting goods into the basket: the token's AfterAddAction, else the shop's
        /// setting eShop/GoodsAddedToBasketAction. "Modal" keeps the GoodsAddedToBasket function's
        /// content, in a dialog "basketModal", in the ticket (System.BasketModal) for the next page
        /// to show once; "Basket" opens the basket; another name opens that function; empty or
        /// "None" stays on the page.
        /// </summary>
        public static void HandleActionWhenGoodsAddedToBasket(TokenInfo tokenInfo)
        {
            string action = tokenInfo != null ? tokenInfo.GetPropertyValue("AfterAddAction") : null;
            if (string.IsNullOrEmpty(action))
                action = PortalController.Configuration.GetConfigurationValue("eShop", "GoodsAddedToBasketAction", null);
            if (string.IsNullOrEmpty(action) || "None".Equals(action, StringComparison.OrdinalIgnoreCase)) return;

            if ("Modal".Equals(action, StringComparison.OrdinalIgnoreCase))
            {
                Page page = tokenInfo != null && tokenInfo.Page != null ? tokenInfo.Page : System.Web.HttpContext.Current?.Handler as Page;
                Control content = page != null ? PortalController.Functions.GetFunctionContent(page, "GoodsAddedToBasket") : null;
                var ticket = PortalController.GetTicket();
                if (content == null || ticket == null) return;
                HtmlGenericControl dialog = new HtmlGenericControl("div");
                dialog.ID = "basketModal";
                dialog.ClientIDMode = ClientIDMode.Static;
                dialog.Attributes["class"] = "modal";
                dialog.Controls.Add(content);
                ticket.Items["System.BasketModal"] = dialog;
                return;
            }
            if ("Basket".Equals(action, StringComparison.OrdinalIgnoreCase)) action = "BasketList";
            string url = PortalController.Functions.GetFunctionUrl(action);
            if (!string.IsNullOrEmpty(url)) PortalController.Navigation.Redirect(url);
        }

        /// <summary>
        /// Link to pay the order (<paramref name="order"/>, else the token's Order entity) online
        /// through its payment method's provider; null when the order is paid or its payment method
        /// is not an online one.
        /// </summary>
        public static Control CreatePaymentLink(IQIOrder order, TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            if (order == null) order = tokenInfo.GetEntity("Order") as IQIOrder;
            if (order == null || order.PaymentStatus == (int)FENDANIA.Portal.Payments.PaymentStatus.Completed) return null;
            var controller = PortalController.GetService<FENDANIA.Portal.Payments.IOnlinePaymentController>();
            var provider = controller != null ? controller.GetProvider(order) : null;
            return provider != null ? provider.CreatePaymentLinkControl(order, tokenInfo) : null;
        }

        /// <summary>
        /// The goods' distinguishing attributes with their current values ("name: value", in spans
        /// GoodsParamName and GoodsParamValue, joined by the token's Separator, ", " by default), or
        /// for a representative goods links to its variants; null when there is nothing to show.
        /// </summary>
        public static Control ProcessDistingAttrsAndVariantsDisplayControls(TokenInfo tokenInfo, IQIGoods goods)
        {
            tokenInfo.Handled = true;
            if (goods == null) return null;
            IGoodsDistingAttrsController controller = PortalController.GetService<IGoodsDistingAttrsController>();
            QIGoodsDistingAttrs attrs = controller != null ? controller.GetGoodsDistingAttrs(goods) : new QIGoodsDistingAttrs(goods);
            if (attrs == null) return null;
            string separator = tokenInfo.HasProperty("Separator") ? tokenInfo.GetPropertyValue("Separator") : ", ";

            HtmlGenericControl holder = new HtmlGenericControl("span");
            holder.Attributes["class"] = "GoodsParams";
            if (attrs.Attributes != null)
            {
                foreach (QIGoodsDADefinition attribute in attrs.Attributes)
                {
                    if (attribute.Hidden || string.IsNullOrEmpty(attribute.CurrentValue)) continue;
                    if (holder.Controls.Count > 0) holder.Controls.Add(new LiteralControl(separator));
                    holder.Controls.Add(new LiteralControl(string.Format("<span class=\"GoodsParamName\">{0}</span>: <span class=\"GoodsParamValue\">{1}</span>",
                        System.Web.HttpUtility.HtmlEncode(attribute.Name), System.Web.HttpUtility.HtmlEncode(attribute.CurrentValue))));
                }
            }
            else if (attrs.Variants != null)
            {
                foreach (IQIGoods variant in attrs.Variants)
                {
                    if (holder.Controls.Count > 0) holder.Controls.Add(new LiteralControl(separator));
                    HyperLink link = new HyperLink();
                    link.Text = System.Web.HttpUtility.HtmlEncode(((IGoods)variant).Name);
                    link.NavigateUrl = CreateDetailLink(variant, goods);
                    holder.Controls.Add(link);
                }
            }
            return holder.Controls.Count > 0 ? holder : null;
        }

        /// <summary>
        /// One parameter's value of the goods (the token's ParamCode, else ParamName); the goods'
        /// parameter values are read when the caller has none. Display "Name" gives the parameter's
        /// name, "Note" its note, otherwise the value; the value is also the token's value. Null when
        /// the goods has no such parameter.
        /// </summary>
        public static Control CreateGoodsParamItem(TokenInfo tokenInfo, IQIGoodsParamValue[] paramValues, IQIGoods goods)
        {
            tokenInfo.Handled = true;
            if (paramValues == null && goods != null)
            {
                using (QIGoodsParamValueSQLFactory factory = EntityHelper.GetEntityFactory<IQIGoodsParamValue>() as QIGoodsParamValueSQLFactory)
                    paramValues = factory != null ? factory.GetGoodsParamValues(goods.IC, goods.U) : null;
            }
            if (paramValues == null) return null;
            string code = tokenInfo.GetPropertyValue("ParamCode", true);
            string name = tokenInfo.GetPropertyValue("ParamName", true);
            IQIGoodsParamValue value = paramValues.FirstOrDefault(v => v != null && v.Param != null &&
                (!string.IsNullOrEmpty(code) ? string.Equals(v.Param.ParamCode, code, StringComparison.OrdinalIgnoreCase)
                                             : string.Equals(v.ParamName, name, StringComparison.OrdinalIgnoreCase)));
            if (value == null) return null;
            string display = tokenInfo.GetPropertyValue("Display");
            string text = "Name".Equals(display, StringComparison.OrdinalIgnoreCase) ? value.ParamName
                : ("Note".Equals(display, StringComparison.OrdinalIgnoreCase) ? value.Note : value.CurrentValue);
            tokenInfo.Value = text;
            return new LiteralControl(System.Web.HttpUtility.HtmlEncode(text ?? string.Empty));
        }
    }
}
