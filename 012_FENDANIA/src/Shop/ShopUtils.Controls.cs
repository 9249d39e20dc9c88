using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Shop.Controls;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Shop
{
    /// <summary>
    /// The shop's template controls that read the shop's state (selected goods group, sorting,
    /// currency, prices and goods sets) through ShopController.
    /// </summary>
    public static partial class ShopUtils
    {
        static IQIGoods tokenGoods(TokenInfo tokenInfo)
        {
            string entityName = tokenInfo.GetPropertyValue("Entity");
            return tokenInfo.GetEntity(string.IsNullOrEmpty(entityName) ? "Goods" : entityName) as IQIGoods;
        }

        /// <summary>
        /// The token's goods group: Group (IC_U or IC,U), else the primary group of the token's Goods
        /// (IC_U) or GoodsIC and GoodsU, else the selected group.
        /// </summary>
        static IQIGoodsGroup tokenGroup(TokenInfo tokenInfo, out IQIGoods goods)
        {
            goods = null;
            long ic;
            int u;
            if (tokenInfo.HasProperty("Group"))
            {
                PortalUtils.SplitICU(tokenInfo.GetPropertyValue("Group", true).Replace(",", "_"), out ic, out u);
                return groupsController.GetGroup(ic, u);
            }
            if (tokenInfo.HasProperty("Goods") || tokenInfo.HasProperty("GoodsIC"))
            {
                if (tokenInfo.HasProperty("Goods"))
                    PortalUtils.SplitICU(tokenInfo.GetPropertyValue("Goods", true).Replace(",", "_"), out ic, out u);
                else
                {
                    long.TryParse(tokenInfo.GetPropertyValue("GoodsIC", true), out ic);
                    int.TryParse(tokenInfo.GetPropertyValue("GoodsU", true), out u);
                }
                goods = PortalController.Entity.GetEntityByICU<IGoods>(ic, u) as IQIGoods;
                if (goods != null) return groupsController.GetPrimaryGroup(goods);
            }
            return ShopController.GoodsGroups.GetGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());
        }

        /// <summary>
        /// Path of goods groups from the root to the token's group (see tokenGroup), each a link, and
        /// the goods' name last when the token names goods; joined by the token's Separator
        /// (" &gt; " by default). ShowRoot includes the root group.
        /// </summary>
        public static Control CreateBreadCrumb(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoods goods;
            IQIGoodsGroup group = tokenGroup(tokenInfo, out goods);
            string separator = tokenInfo.HasProperty("Separator") ? tokenInfo.GetPropertyValue("Separator") : " &gt; ";
            bool showRoot = Tools.StringToBool(tokenInfo.GetPropertyValue("ShowRoot", "false"));

            HtmlGenericControl holder = new HtmlGenericControl("span");
            holder.Attributes["class"] = "BreadCrumb";
            IQIGoodsGroup[] path = group != null ? groupsController.GetFullGroupsPath(group) : null;
            if (path != null)
            {
                foreach (IQIGoodsGroup item in path)
                {
                    if (!showRoot && groupsController.IsRoot(item)) continue;
                    if (holder.Controls.Count > 0) holder.Controls.Add(new LiteralControl(separator));
                    HyperLink link = new HyperLink();
                    link.Text = HttpUtility.HtmlEncode(item.GroupName);
                    link.NavigateUrl = CreateGroupLink(item, showRoot);
                    holder.Controls.Add(link);
                }
            }
            if (goods != null)
            {
                if (holder.Controls.Count > 0) holder.Controls.Add(new LiteralControl(separator));
                holder.Controls.Add(new LiteralControl(string.Format("<span class=\"BreadCrumbGoods\">{0}</span>", HttpUtility.HtmlEncode(((IGoods)goods).Name))));
            }
            return holder;
        }

        /// <summary>
        /// The token's (or the selected) goods group's name (tokens GroupName, CurrentGroupName), IC
        /// (GroupIC, CurrentGroupIC) or U (GroupU, CurrentGroupU); the value is also the token's value.
        /// </summary>
        public static Control CreateGroupNameControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoods goods;
            IQIGoodsGroup group = tokenGroup(tokenInfo, out goods);
            string name = tokenInfo.TokenName.ToLowerInvariant();
            string value;
            if (name.EndsWith("ic")) value = group != null ? group.IC.ToString(CultureInfo.InvariantCulture) : "0";
            else if (name.EndsWith("u")) value = group != null ? group.U.ToString(CultureInfo.InvariantCulture) : "0";
            else value = group != null ? group.GroupName : string.Empty;
            tokenInfo.Value = value;
            return new LiteralControl(name.EndsWith("name") ? HttpUtility.HtmlEncode(value) : value);
        }

        /// <summary>
        /// Link to the goods list of the token's (or the selected) goods group, with the token's Text
        /// (the group's name by default); DisplayType "url" gives the address only.
        /// </summary>
        public static Control CreateGoodsListLink(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoods goods;
            IQIGoodsGroup group = tokenGroup(tokenInfo, out goods);
            string url = group != null && !groupsController.IsRoot(group)
                ? CreateGroupLink(group, false)
                : PortalUtils.PrepareUrl(PortalController.Functions.GetFunctionUrl("GoodsList"));
            string text = tokenInfo.GetPropertyValue("Text", true);
            if (string.IsNullOrEmpty(text)) text = group != null ? group.GroupName : PortalController.Globalization.GetText("Text.GoodsList", "Katalog");
            return createLinkControl(tokenInfo, text, url);
        }

        /// <summary>
        /// Selection of the goods sorting: every sortable attribute ascending and descending (texts
        /// from their redefinitions, else the attribute's UI text with "↑"/"↓"), the selected sorting
        /// preselected. Choosing one posts back and keeps it as the selected sorting.
        /// </summary>
        public static Control CreateSortSelectionControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            DropDownList list = new DropDownList();
            list.ID = "sortSelection";
            list.AutoPostBack = true;
            foreach (Tuple<string, string, string> attribute in ShopController.Goods.GetSortingAttributes())
            {
                string text = PortalController.Globalization.GetText("Goods." + attribute.Item1, attribute.Item1);
                list.Items.Add(new ListItem(string.IsNullOrEmpty(attribute.Item2) ? text + " \u2191" : PortalController.Globalization.GetText(attribute.Item2, text + " \u2191"), attribute.Item1 + " asc"));
                list.Items.Add(new ListItem(string.IsNullOrEmpty(attribute.Item3) ? text + " \u2193" : PortalController.Globalization.GetText(attribute.Item3, text + " \u2193"), attribute.Item1 + " desc"));
            }
            string selected = ShopController.GoodsList.GetSelectedGoodsSorting();
            ListItem current = selected != null ? list.Items.FindByValue(selected) : null;
            if (current != null) current.Selected = true;
            list.SelectedIndexChanged += (sender, args) =>
            {
                ShopController.GoodsList.SetSelectedGoodsSorting(((DropDownList)sender).SelectedValue);
                PortalController.Navigation.RedirectToCurrentUrl(HttpContext.Current.Request);
            };
            return list;
        }

        /// <summary>
        /// Selection of the user's currency: the shop's currency and every currency it has a rate to,
        /// the user's currency preselected. ShopMain finds the selection by the ID kept in the ticket
        /// (System.CurrencySelectorID) and sets the posted currency.
        /// </summary>
        public static Control CreateCurrencySelector(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            string shopCurrency = ShopController.Currency.GetShopISOCurrency();
            List<string> currencies = new List<string> { shopCurrency };
            IQIExchangeRate[] rates = ShopController.ExchangeRates.Controller != null ? ShopController.ExchangeRates.Controller.GetAllTargetRates(shopCurrency) : null;
            if (rates != null)
                foreach (IQIExchangeRate rate in rates)
                    if (!string.IsNullOrEmpty(rate.TargetCurrency) && !currencies.Contains(rate.TargetCurrency)) currencies.Add(rate.TargetCurrency);

            DropDownList list = new DropDownList();
            list.ID = "currencySelector";
            list.AutoPostBack = true;
            foreach (string currency in currencies)
                list.Items.Add(new ListItem(ShopController.Currency.GetCurrencySymbol(currency), currency));
            ListItem selected = list.Items.FindByValue(ShopController.Currency.GetUserISOCurrency());
            if (selected != null) selected.Selected = true;
            list.PreRender += (sender, args) =>
            {
                var ticket = PortalController.GetTicket();
                if (ticket != null) ticket.Items["System.CurrencySelectorID"] = ((Control)sender).ClientID;
            };
            return list;
        }

        /// <summary>
        /// The goods groups tree (control CategoryTree; it takes the token's properties).
        /// </summary>
        public static Control CreateCategoryTreeControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            return new CategoryTree();
        }

        /// <summary>
        /// The quick basket (control QuickBasket; it takes the token's properties).
        /// </summary>
        public static Control CreateQuickBasketControl(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            return new QuickBasket();
        }

        /// <summary>
        /// The token's goods' prices by quantity: one row per quantity from which a price of the goods
        /// starts ("from" quantity and the user's price for it), in a table QuantityPriceInfo; null
        /// when the goods has no quantity prices.
        /// </summary>
        public static Control ProcessQuantityPriceInfo(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoods goods = tokenGoods(tokenInfo);
            if (goods == null) return null;
            Condition condition = new SqlEntityCondition("GoodsIC", goods.IC, ComparsionOperator.Equals).And("GoodsU", goods.U, ComparsionOperator.Equals);
            IGoodsOrganizationPrice[] prices = EntityHelper.GetEntities<IGoodsOrganizationPrice>(condition);
            if (prices == null) return null;
            decimal[] quantities = prices.Select(p => p.QuantityFrom).Where(q => q > 1).Distinct().OrderBy(q => q).ToArray();
            if (quantities.Length == 0) return null;

            HtmlTable table = new HtmlTable();
            table.Attributes["class"] = "QuantityPriceInfo";
            string from = PortalController.Globalization.GetText("Text.QuantityFrom", "od");
            foreach (decimal quantity in new[] { decimal.One }.Concat(quantities))
            {
                decimal price = ShopController.Goods.GetGoodsOrganizationPrice(goods, quantity);
                HtmlTableRow row = new HtmlTableRow();
                row.Cells.Add(new HtmlTableCell { InnerText = from + " " + quantity.ToString("0.####", CultureInfo.CurrentCulture) });
                row.Cells.Add(new HtmlTableCell { InnerText = Convert.ToString(FormatFieldValue("Goods.Price", price, tokenInfo), CultureInfo.CurrentCulture) });
                table.Rows.Add(row);
            }
            return table;
        }

        /// <summary>
        /// The items of the token's goods set (a list GoodsSetInfo of their names); null for goods
        /// that are no set.
        /// </summary>
        public static Control ProcessGoodsSetInfo(TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIGoods goods = tokenGoods(tokenInfo);
            IQIGoodsSetController controller = goods != null ? ShopController.Goods.GetGoodsSetController(goods) : null;
            List<IQIGoods> items = controller != null ? controller.GetSetGoods() : null;
            if (items == null || items.Count == 0) return null;
            return goodsSetList(items.Select(g => HttpUtility.HtmlEncode(((IGoods)g).Name)));
        }

        /// <summary>
        /// The items ordered with the token's order item (a goods set): the order items whose parent
        /// is it, as "quantity × name" in a list GoodsSetInfo; null when it has none.
        /// </summary>
        public static Control ProcessOrderGoodsSetInfo(IList<IQIOrderItem> orderItems, TokenInfo tokenInfo)
        {
            tokenInfo.Handled = true;
            IQIOrderItem setItem = tokenInfo.GetEntity("OrderItem") as IQIOrderItem;
            if (setItem == null || orderItems == null) return null;
            var children = orderItems.Where(i => i != null && i.ParentInternalID != null && i.ParentInternalID.Equals(setItem.InternalID)).ToList();
            if (children.Count == 0) return null;
            return goodsSetList(children.Select(i => string.Format("{0} &times; {1}",
                i.Quantity.ToString("0.####", CultureInfo.CurrentCulture), HttpUtility.HtmlEncode(i.Goods != null ? i.Goods.Name : string.Empty))));
        }

        static Control goodsSetList(IEnumerable<string> items)
        {
            HtmlGenericControl list = new HtmlGenericControl("ul");
            list.Attributes["class"] = "GoodsSetInfo";
            foreach (string item in items)
                list.Controls.Add(new LiteralControl("<li>" + item + "</li>"));
            return list;
        }
    }
}
