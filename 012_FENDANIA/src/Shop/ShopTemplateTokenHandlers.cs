/*
 * Turns template tokens into web controls for shop pages. It matches the lowercased token name,
 * and tokens it leaves unhandled fall through to CommonTemplateTokenHandlers. Each "shoppingcart"
 * token gets an "IC_U" ID suffix, which is recorded in a static list. Its click handler takes that
 * suffix, finds the matching entry and adds the goods to the basket. The quantity comes from a
 * "quantity_" control under the nearest ancestor whose ID contains "contentPanel", and the handler
 * then redirects. Because the static fields are shared by every use of this class in the process,
 * the last rendered cart control sets where quantities are searched.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Shop.Controls;

namespace FENDANIA.Shop
{
	/// <summary>
	/// Class used for registration of TTK token handling.
	/// </summary>
	public class ShopTemplateTokenHandlers : ITokenHandler<IGoods>
	{
		/// <summary>
		/// The last cart control built here. At click time, its "contentPanel" ancestor is the root
		/// searched for quantity controls.
		/// </summary>
		private static System.Web.UI.Control _lastCartControl = null;
		private static System.Web.UI.Control _lastQuantityControl = null;
		/// <summary>
		/// Every "IC_U" suffix given to a cart control. This class only ever adds to it.
		/// </summary>
		private static List<string> _cartItemsList = new List<string>();
		#region ITokenHandler Members

		/// <summary>
		/// The interface entry point delegates to the static handler so callers can use either.
		/// </summary>
		public Control ProcessToken(TokenInfo tokenInfo)
		{
			return ProcessTokenInfo(tokenInfo);
		}

		#endregion

		/// <summary>
		/// Returns null at once when the template reports it is not currently visible. Token names
		/// compare case-insensitively because of ToLowerInvariant, and each alias pair shares one
		/// case.
		/// </summary>
		public static Control ProcessTokenInfo(TokenInfo tokenInfo)
		{

			// 27.12.2007 Allow disabling the entire template via this property.
			TemplateHelper currentTemplate = TemplateHelper.GetInstanceFromToken(tokenInfo);
			if (currentTemplate != null && !currentTemplate.IsCurrentVisible)
				return null;
			string name = tokenInfo.TokenName.ToLowerInvariant();
			Control control = null;

			switch (name)
			{
				case "shop.usercurrency":
				case "usercurrencyselection":
					control = ShopUtils.CreateCurrencySelector(tokenInfo);
					break;
				case "sort.selection":
				case "sortselection":
					control = ShopUtils.CreateSortSelectionControl(tokenInfo);
					break;
				case "goodscategorytree":
				case "categorytree":
					control = ShopUtils.CreateCategoryTreeControl(tokenInfo);
					break;
				case "goodsgrouplist":
				case "categorylist":
					control = new GoodsGroupList();
					break;
				case "shoppricetype":
					// Renders "1" when shop prices include VAT, and "0" otherwise.
					control = new LiteralControl(PortalController.Settings.ShopPricesInclVAT ? "1" : "0");
					break;
				case "quickbasket":
					control = ShopUtils.CreateQuickBasketControl(tokenInfo);
					break;
				case "goodslistlink":
					control = ShopUtils.CreateGoodsListLink(tokenInfo);
					break;
				case "groupname":
				case "currentgroupname":
				case "groupic":
				case "currentgroupic":
				case "groupu":
				case "currentgroupu":
					control = ShopUtils.CreateGroupNameControl(tokenInfo);
					break;
				case "rootgroupname":
				case "rootgroupic":
				case "rootgroupu":
					control = ShopUtils.CreateRootGroupNameControl(tokenInfo);
					break;
				case "goodsdetaillink":
				case "detaillink":
					control = ShopUtils.ProcessDetailLinkControl(tokenInfo);
					break;
				case "goodsgroupdetaillink":
					control = ShopUtils.ProcessGroupLinkControl(tokenInfo);
					break;
				// In each currency case, the LowerCase property lowercases the text. The same text
				// is stored in tokenInfo.Value and rendered as a literal.
				case "currency":
				case "selectedcurrency":
					string currency = ShopController.Currency.GetCurrency(tokenInfo);
					if (tokenInfo.GetPropertyValue("LowerCase").StringToBool()) currency = currency.ToLower();
					tokenInfo.Value = currency;
					control = new LiteralControl(currency);
					break;
				case "isocurrency":
				case "selectedisocurrency":
					string isoCurrency = ShopController.Currency.GetISOCurrency();
					if (tokenInfo.GetPropertyValue("LowerCase").StringToBool()) isoCurrency = isoCurrency.ToLower();
					tokenInfo.Value = isoCurrency;
					control = new LiteralControl(isoCurrency);
					break;
				case "maincurrency":
					string mainCurrency = ShopController.Currency.GetShopCurrency();
					if (tokenInfo.GetPropertyValue("LowerCase").StringToBool()) mainCurrency = mainCurrency.ToLower();
					tokenInfo.Value = mainCurrency;
					control = new LiteralControl(mainCurrency);
					break;
				case "mainisocurrency":
					string mainIsoCurrency = ShopController.Currency.GetShopISOCurrency();
					if (tokenInfo.GetPropertyValue("LowerCase").StringToBool()) mainIsoCurrency = mainIsoCurrency.ToLower();
					tokenInfo.Value = mainIsoCurrency;
					control = new LiteralControl(mainIsoCurrency);
					break;
				case "dualcurrency":
					string dualCurrency = ShopController.Currency.GetDualCurrency();
					if (tokenInfo.GetPropertyValue("LowerCase").StringToBool()) dualCurrency = dualCurrency.ToLower();
					tokenInfo.Value = dualCurrency;
					control = new LiteralControl(dualCurrency);
					break;
				case "dualisocurrency":
					string dualIsoCurrency = ShopController.Currency.GetDualISOCurrency();
					if (tokenInfo.GetPropertyValue("LowerCase").StringToBool()) dualIsoCurrency = dualIsoCurrency.ToLower();
					tokenInfo.Value = dualIsoCurrency;
					control = new LiteralControl(dualIsoCurrency);
					break;
				case "config.currentpricesstated":
					// Looks up the enum text for 1 (incl. VAT) or 0 under
					// "Config.CurrentPricesStated", with the optional Redefinition property. A
					// null text renders as empty.
					int pricesStated = PortalController.Settings.ShopPricesInclVAT ? 1 : 0;
					string pricesStatedText = PortalController.Globalization.GetEnumText("Config.CurrentPricesStated", tokenInfo.GetPropertyValue("Redefinition"), pricesStated);
					control = new LiteralControl(pricesStatedText ?? string.Empty);
					break;
				case "shoppingcartquantity":
					tokenInfo.Handled = true;
					var q = (getGoodsEntity(tokenInfo) as QIGoods);
					control = ShopUtils.ProcessShoppingCartQuantityControl(tokenInfo);
					string quantityToken;
					while (Utils.FindControlByID(tokenInfo.Page, control.ID + (quantityToken = string.Format("{0}_{1}", q.IC.ToString(), q.U.ToString())), true) != null)
					{
					}
					// Appends "_IC_U" to the ID, so for IC 1200 and U 3 the ID ends in "_1200_3".
					control.ID = control.ID + "_" + quantityToken;
					_lastQuantityControl = control;
					break;
				case "shoppingcart":
					tokenInfo.Handled = true;
					var ident = getGoodsEntity(tokenInfo) as QIGoods;
					string itemToken;
					while (Utils.FindControlByID(tokenInfo.Page, (itemToken = string.Format("{0}_{1}", ident.IC.ToString(), ident.U.ToString())), true) != null)
					{
					}

					// The click handler captures this tokenInfo, so properties such as UpdateAll
					// are read from the token that rendered the button.
					control = ShopUtils.ProcessShoppingCartControl(tokenInfo, itemToken, (s, e) => cartClick(s, e, tokenInfo));

					control.ID = control.ID + "_" + itemToken;
					_lastCartControl = control;
					// Recorded so putIntoBasket can match a clicked IC/U against rendered cart
					// controls.
					_cartItemsList.Add(itemToken);
					break;
				case "breadcrumb":
					tokenInfo.Handled = true;
					control = ShopUtils.CreateBreadCrumb(tokenInfo);
					break;
				// Produkty atachmenty
				case "attachment":
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;
					IGoods igoods = getGoodsEntity(tokenInfo);
					// A GroupIC property selects the group attachment. Otherwise the goods
					// attachment is chosen by its SearchCode property.
					if (tokenInfo.HasProperty("GroupIC"))
					{
						control = ShopUtils.CreateGoodsGroupAttachment(tokenInfo);
					}
					else
					{
                        control = ShopController.Goods.GetGoodsAttachment(igoods, tokenInfo.GetPropertyValue("SearchCode"), tokenInfo);
					}

					tokenInfo.RemoveProperty("Entity");
					break;
				// Parametry produktů
				case "goodsparams":
					tokenInfo.Handled = true;
					IGoods goods = getGoodsEntity(tokenInfo);
					control = ShopUtils.ProcessDistingAttrsAndVariantsDisplayControls(tokenInfo, goods as IQIGoods);
					tokenInfo.RemoveProperty("Entity");
					break;
				// Jednotlivé parametry produktů
				case "goodsparamitem":
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;
					IGoods igoods2 = getGoodsEntity(tokenInfo);

					// Returns directly, so the Handled fallback and the before/after HTML wrapping
					// below are skipped for this token.
					return ShopUtils.CreateGoodsParamItem(tokenInfo, null, igoods2 as IQIGoods);
				// Produkty atachmenty
				case "attachmentcount":
					tokenInfo.Handled = true;
					tokenInfo.IgnoreProperties = true;
					IGoods igoods3 = getGoodsEntity(tokenInfo);
					var value = ShopController.Goods.GetGoodsAttachmentCount(igoods3, tokenInfo.GetPropertyValue("SearchCode"), tokenInfo);
					tokenInfo.Value = value;
					// The count is rendered in invariant culture, so its format does not follow
					// the page culture.
					control = new LiteralControl(value.ToString(System.Globalization.CultureInfo.InvariantCulture));
					break;

				// Informace o skladbě produktu
				case "goodssetinfo":
					tokenInfo.Handled = true;
					control = ShopUtils.ProcessGoodsSetInfo(tokenInfo);
					break;
				case "quantitypriceinfo":
					tokenInfo.Handled = true;
					control = ShopUtils.ProcessQuantityPriceInfo(tokenInfo);
					break;
				case "goodsisingroup":
					tokenInfo.Handled = true;
					control = ShopUtils.ProcessGoodsIsInGroup(tokenInfo);
					break;
				case "removelastbasketitem":
					tokenInfo.Handled = true;
					// Removes "System.LastBasketItem" from the ticket and produces no control.
					// Because Handled is set, the common handler is not called and null is
					// returned.
					PortalController.GetTicket().Items.Remove("System.LastBasketItem");
					break;
				case "paymentlink":
					control = ShopUtils.CreatePaymentLink(null, tokenInfo);
					break;
				default:
					break;
			}

			// Any produced control marks the token handled, literals ignore the remaining
			// properties, and BeforeHtml/AfterHtml-style wrapping is applied. Only a null control
			// on an unhandled token goes to the common handler.
			if (control != null)
			{
				tokenInfo.Handled = true;
				if (control is LiteralControl) tokenInfo.IgnoreProperties = true;
				control = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, control);
			}
			else if (control == null && !tokenInfo.Handled)
			{
				control = CommonTemplateTokenHandlers.ProcessToken(tokenInfo);
			}

			return control;
		}

		/// <summary>
		/// Retrieves goods entity, by default configured by entity name Goods
		/// </summary>
		/// <param name="tokenInfo"></param>
		/// <returns></returns>
		private static IGoods getGoodsEntity(TokenInfo tokenInfo)
		{
			string name = tokenInfo.GetPropertyValue("Entity");
			// Falls back to the entity named "Goods". The result is null when that entity is not
			// an IGoods.
			if (string.IsNullOrEmpty(name)) name = "Goods";
			return tokenInfo.GetEntity(name) as IGoods;
		}

		private static void cartClick(object sender, EventArgs e, TokenInfo tokenInfo)
		{
			// Keeps the part of the sender ID after its first underscore, so "cart_1200_3" yields
			// "1200_3".
			string idx = ((Control)sender).ID;
			int pdel = idx.IndexOf("_");
			if (pdel > -1) idx = idx.Substring(pdel + 1);

			putIntoBasket(idx, tokenInfo);
		}

		private static void putIntoBasket(string index, TokenInfo tokenInfo)
		{
			// Stays null when the index has no underscore or no recorded suffix matches.
			string foundIndex = null;
			if (index.Contains("_"))
			{
				// ICU
				long ic; int u;
				PortalUtils.SplitICU(index, out ic, out u);
				// Splits each recorded "IC_U" and compares both parts numerically with the clicked
				// pair.
				foreach (var value in _cartItemsList)
				{
					var arr = value.Split(new char[] { '_' });
					var tmp_ic = Int64.Parse(arr[0]);
					var tmp_u = Int32.Parse(arr[1]);
					if (ic == tmp_ic && u == tmp_u)
					{
						foundIndex = value;
						break;
					}
				}
			}
			else
			{
				// Index
				var index2 = Int32.Parse(index);
			}

			// With UpdateAll true, each control found by "quantity_" under the contentPanel
			// ancestor is processed in update-all mode. Its ID after the "quantity_" prefix is
			// used as the IC/U. Otherwise only the matched item is added.
			if (tokenInfo != null && tokenInfo.HasProperty("UpdateAll") && tokenInfo.GetPropertyValue("UpdateAll").StringToBool())
			{
				Control parentControl = FindClosestParentWithClass(_lastCartControl);
				IList<Control> quantityControlsList = new List<Control>();
				Utils.FindControlsByID(parentControl, "quantity_", quantityControlsList, true);
				foreach (var item in quantityControlsList)
				{
					string tmp = item.ID;
					string putItemId = tmp.Substring("quantity_".Length);
					putIntoBasket(putItemId, tokenInfo, true);
				}
			}
			else
			{
				putIntoBasket(foundIndex, tokenInfo, false);
			}
		}

		/// <summary>
		/// Adds one goods item to the basket, or sends set-type goods to their detail page, and
		/// then redirects to the confirmation page.
		/// </summary>
		private static void putIntoBasket(string icu, TokenInfo tokenInfo, bool isUpdateAll)
		{
			var ok = true;
			long ic;
			int u;
			Control parentControl = FindClosestParentWithClass(_lastCartControl);
			string link;
			try
			{
				// Tady abych se dostal do nejvzdálenějšího kontextu s tímto tokenem
				HttpCallContext.Current.Items["System.CurrentShoppingCartToken"] = tokenInfo;

				PortalUtils.SplitICU(icu, out ic, out u);
				var goods = PortalController.Entity.GetEntityByICU<IGoods>(ic, u) as IQIGoods;

				string additionalUrlProperties = String.Empty;

				// Jedná se o množství. Tohle nastavujeme kvůli tomu, že je to zcela stejný kód pro volání této metody jako v setQuantity.
				decimal quantityDecimal = -1;
				// Reads the quantity from "quantity_" plus the IC/U. Commas become dots before an
				// invariant parse, so "2,5" gives 2.5. A missing or unparseable value leaves -1,
				// meaning no quantity was given.
				var quantityControl = Utils.FindControlByID(parentControl, "quantity_" + icu, true);
				if (quantityControl != null)
                    if (!decimal.TryParse(Utils.GetControlValue(quantityControl).Replace(",", "."), NumberStyles.Number, NumberFormatInfo.InvariantInfo, out quantityDecimal)) quantityDecimal = -1;

				// Returning inside try still runs the finally block, and no redirect happens.
				if (goods == null)
                    return;

				// Goods of type 2, or goods with dependents, are never added here. In update-all
				// mode they are skipped. Otherwise the user goes to the detail page, with
				// "?quantity=2.5" appended when a quantity was read.
				if (goods != null && (goods.GoodsType == 2 || goods.DependentsCount > 0))
				{
					// Tohle je kvůli tomu jestliže budu chtít updatnout veškeré množství na zboží, které je ve skupině.
					if (isUpdateAll)
						return;

					// Předáme tam to množství, na které mám nastaveno.
					if (quantityDecimal > -1)
						additionalUrlProperties = "?quantity="+quantityDecimal.ToString(NumberFormatInfo.InvariantInfo);
					
					string redirectUrl = ShopUtils.CreateDetailLink(goods, null) + additionalUrlProperties;
					PortalController.Navigation.Redirect(redirectUrl);
					return;
				}

				// Zpracujeme množství.
				IBasketItem id = null;
				// A parsed 0 passes the -1 check and is sent as quantity 0. When no quantity was
				// read, 1 is used.
				if (quantityDecimal > -1)
				{
					id = ShopController.Basket.AddOrUpdateBasketItem(goods, quantityDecimal);
				}
				else
				{
					id = ShopController.Basket.AddOrUpdateBasketItem(goods, 1);
				}
				// ok is false only when the basket call returns null. An exception propagates
				// after the finally block and skips both the action and the redirect.
				ok = id != null;
			}
			finally
			{
				HttpCallContext.Current.Items.Remove("System.CurrentShoppingCartToken");
			}
			if (ok)
				ShopUtils.HandleActionWhenGoodsAddedToBasket(tokenInfo);

			// Redirect to info page
			link = PortalController.Settings.UseShortUrls
				? PortalController.Settings.ApplicationPath + "Zbozi-vlozeno-do-kosiku"
				: PortalController.Settings.ApplicationPath + "Zbozi-vlozeno-do-kosiku.aspx";
			// The redirect target is the info page under ApplicationPath, with ".aspx" only when
			// short URLs are off. It is reached whether or not the add succeeded.
			PortalController.Navigation.Redirect(link);
		}

		/// <summary>
		/// Walks up the Parent chain and returns the first control whose ID contains
		/// "contentPanel". It returns null for null input or when no ancestor matches.
		/// </summary>
		private static Control FindClosestParentWithClass(Control control)
		{
			if (control == null)
				return null;

			string id = control.ID ?? "";
			if (id.Contains("contentPanel"))
			{
				return control;
			}

			return FindClosestParentWithClass(control.Parent);
		}
	}
}
