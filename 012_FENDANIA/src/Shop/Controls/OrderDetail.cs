/*
 * Renders one order as a header template, a Repeater with one item template per order item, and a
 * footer template. CreateControl runs once, from OnLoad or when a host calls it first. It picks
 * the template files, resolves the order from the Order property, an encrypted "id" request value
 * or a plain "OrderId" value, checks access, and then builds the controls. While the Repeater
 * binds, ItemDataBound keeps each row's event args so that the field handler and the price helpers
 * read the item being rendered. unknownToken and unknownTemplateFieldValue serve all three
 * templates.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using FENDANIA.Portal;
using FENDANIA.Portal.Security;

using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Security;
using TELVINIA.Web;

using FENDANIA.Portal.Controls;
using TELVINIA.Web.Controls;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
	/// <summary>
	/// User control
	/// </summary>
	public class OrderDetail : QIUserControl, IStandaloneControl
	{
		/// <summary>
		/// Container that receives the generated controls; if it is still null once an order is
		/// found, the control itself is used.
		/// </summary>
		protected Control detail;
		/// <summary>
		/// If this is null when the order is rendered, a Repeater is created and added to detail;
		/// the header and footer are then inserted around its position in its parent.
		/// </summary>
		protected Repeater dataList;

		private TemplateHelper _headerTemplateHelper;
		private TemplateHelper _itemsTemplateHelper;
		private TemplateHelper _footerTemplateHelper;
		private TemplateHelper _currentTemplateHelper;
    	/// <summary>
    	/// Order items cast to IQIOrderItem, used to detect set parents by matching
    	/// ParentInternalID and to build goods-set info.
    	/// </summary>
    	private List<IQIOrderItem> _orderItems;

		private string _headerTemplateName;
		private string _itemTemplateName;
		private string _footerTemplateName;

		private IQIOrder _order = null;
		private IUser _user = null;
		private IGoods _goods = null;
		/// <summary>
		/// Running totals added up by ItemDataBound over top-level rows that are not service goods.
		/// </summary>
		private decimal _totalQuantity = 0;
		private decimal _totalPrice = 0;
		private decimal _TotalPriceInclVAT = 0;

		/// <summary>
		/// When true, the template names come from the constructor, the module path comes from the
		/// current function module, and no order is read from the request.
		/// </summary>
		private bool _standAlone = false;
		private bool _created = false;
		/// <summary>
		/// Event args of the row being bound; getItemPrice, getTotalPrice and getFinalPrice read
		/// the current item from it, so they only give meaningful values while a row is being
		/// bound.
		/// </summary>
		private RepeaterItemEventArgs _itemEventArgs = null;


		private readonly StringComparison compType = StringComparison.InvariantCultureIgnoreCase;

		public OrderDetail()
		{
			// Function name for user control
			FunctionName = "OrderDetail";
		}

		/// <summary>
		/// Passes a null order, so a standalone instance renders nothing unless Order is set before
		/// CreateControl runs.
		/// </summary>
		public OrderDetail(bool standAlone, string headerTemplate, string itemTemplate,
			string footerTemplate) : this(standAlone, null, headerTemplate, itemTemplate, footerTemplate)
		{}

		public OrderDetail(bool standAlone, IQIOrder order, string headerTemplate, string itemTemplate,
			string footerTemplate)
		{
			_standAlone = standAlone;
			_order = order;

			_headerTemplateName = headerTemplate;
			_itemTemplateName = itemTemplate;
			_footerTemplateName = footerTemplate;
		}


		public IQIOrder Order
		{
			get => _order;
            set => _order = value;
        }

		/// <summary>
		/// When the request carries an "id" value, the function access check is skipped, because
		/// CreateControl treats a decrypted id as its own permission.
		/// </summary>
		protected override bool checkFunctionAccessRights(bool throwException)
		{
			return string.IsNullOrEmpty(Request["id"]) ? base.checkFunctionAccessRights(throwException) : true;
		}

		public override string getModulePath()
		{
			if (_standAlone) return PortalController.Settings.GetModuleDirectory(PortalController.Functions.GetCurrentFunctionModule());
			else return base.getModulePath();
		}

		/// <summary>
		/// If a host has already called CreateControl, the _created guard makes this call do
		/// nothing.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			CreateControl();
		}

		public void CreateControl()
		{
			if (_created) return;
			_created = true;

			string controlFilesFolder = getModulePath();
			if (_standAlone)
			{
				_headerTemplateHelper = new TemplateHelper(Page, controlFilesFolder, _headerTemplateName,
					unknownToken, null, unknownTemplateFieldValue);
				_itemsTemplateHelper = new TemplateHelper(Page, controlFilesFolder, _itemTemplateName, unknownToken,
					null, unknownTemplateFieldValue);
				_footerTemplateHelper = new TemplateHelper(Page, controlFilesFolder, _footerTemplateName,
					unknownToken, null, unknownTemplateFieldValue);
			}
			else
			{
				_headerTemplateHelper = new TemplateHelper((Control) Page, controlFilesFolder,
					"OrderDetailHeader.htm", unknownToken, null, unknownTemplateFieldValue);
				_itemsTemplateHelper = new TemplateHelper((Control) Page, controlFilesFolder, "OrderDetailItem.htm",
					unknownToken, null, unknownTemplateFieldValue);
				_footerTemplateHelper = new TemplateHelper((Control) Page, controlFilesFolder,
					"OrderDetailFooter.htm", unknownToken, null, unknownTemplateFieldValue);
			}

			// All three templates share one formatter, so a field renders the same way in header,
			// rows and footer.
			_headerTemplateHelper.FormatFieldValueHandler = _itemsTemplateHelper.FormatFieldValueHandler =
				_footerTemplateHelper.FormatFieldValueHandler = formatFieldValue;

			// access rights test
			// Superadmin test - can view orders of other users
			bool rigthtTest = !PortalController.Security.IsSuperAdminThread;
			string orderId = null;
			if ((_order == null) && (!_standAlone))
			{
				// get order from id
				string id = Request["id"];
				// An "id" value takes precedence over "OrderId" and turns off the per-user access
				// test.
				if (!string.IsNullOrEmpty(id))
				{
					// unescape id
					if (id[0] == '_')
						id = id.Substring(1);

					// Each FormatException moves on to the next attempt: AesQI on the raw value,
					// AesQI on the URL-decoded value, RC6_QI on the Base64-decoded raw value, then
					// on the Base64-decoded URL-decoded value. A FormatException from the last
					// attempt propagates. Both use ExtAppID as key material.
					var trip = new AesQI(PortalController.Settings.ExtAppID);
					try
					{
						orderId = trip.Decrypt(id);
					}
					catch (FormatException)
					{
						try
						{
							orderId = trip.Decrypt(HttpUtility.UrlDecode(id));
						}
						catch (FormatException)
						{
							byte[] key = System.Text.Encoding.ASCII.GetBytes(PortalController.Settings.ExtAppID);
							var rc6 = new RC6_QI(key, false);
							try
							{
								orderId = rc6.Decode(Convert.FromBase64String(id));
							}
							catch (FormatException)
							{
								orderId = rc6.Decode(Convert.FromBase64String(HttpUtility.UrlDecode(id)));
							}
						}
					}

					// Only the text after the first '|' is kept, so "x|42" yields "42"; a value
					// without '|' is used whole.
					int idx = orderId.IndexOf('|');
					if (idx > -1)
						orderId = orderId.Substring(idx + 1);

					// We are going to use id from url - no access rights test
					rigthtTest = false;
				}
				else
				{
					// A plain OrderId keeps the access test unless the thread runs as superadmin.
					orderId = Request["OrderId"];
				}
			}

			if ((_order == null) && (!string.IsNullOrEmpty(orderId)))
			{
				// The "as" cast gives null for an entity that is not an IQIOrder, and then nothing
				// is rendered.
				_order = EntityHelper.GetEntityById<IOrder>(orderId) as IQIOrder;
			}

			if (_order != null)
			{
				if (detail == null)
				{
					detail = this;
				}


				// On failure only a message label is added and the Repeater is hidden; no header,
				// rows or footer are built.
				if (rigthtTest && !ShopController.Order.CheckUserAccessToOrder(null, _order))
				{
					var err = new Label
					{
						Text = PortalController.Globalization.GetText("Text.NoAccessRightsToOrder",
							"Nejste oprávněn prohlížet si uvedený doklad."),
						CssClass = "Normal"
					};
					detail.Controls.Add(err);
					if (dataList != null) dataList.Visible = false;
				}
				else
				{
					if (dataList == null)
					{
						dataList = new Repeater();
                        dataList.ID = "dataList";
						detail.Controls.Add(dataList);
					}

					// Position used to place the header before the Repeater and the footer after
					// it. Example: the Repeater at index 3 and the header inserted at 3 push the
					// Repeater to 4, so the footer goes to 5 (idx + 2); without a header it goes
					// to 4 (idx + 1).
					int idx = dataList.Parent.Controls.IndexOf(dataList);

					_user = PortalController.Entity.GetEntityByICU<IUser>(_order.LoginIC, _order.LoginU);
					_orderItems = _order.Items.Select(x => (IQIOrderItem)x).ToList();

					// create header
					Control header = null;
					// Each template is processed only when its file is found.
					if (_headerTemplateHelper.GetTemplateInfo() != null)
					{
						_headerTemplateHelper.AddEntity("User", _user);
						_headerTemplateHelper.AddEntity("Order", _order);
						_currentTemplateHelper = _headerTemplateHelper;
						header = _headerTemplateHelper.Process();

						if (header != null)
							dataList.Parent.Controls.AddAt(idx, header);
					}

					// create body
					dataList.ItemDataBound += ItemDataBound;

					// Binds the raw Items collection; each row is cast to IQIOrderItem inside the
					// handler.
					dataList.DataSource = _order.Items;
					dataList.DataBind();

					// create footer
					if (_footerTemplateHelper.GetTemplateInfo() != null)
					{
						_footerTemplateHelper.AddEntity("User", _user);
						_footerTemplateHelper.AddEntity("Order", _order);

						Control footer = _footerTemplateHelper.Process();
						if (footer != null)
							dataList.Parent.Controls.AddAt(((header == null) ? idx + 1 : idx + 2), footer);
					}
				}
			}
		}

		protected virtual void ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			_itemEventArgs = e;

			var item = e.Item.DataItem as IQIOrderItem;
			// Child items and service goods return before the template is processed, so their rows
			// stay empty and are left out of the totals.
			if ((item == null) || (item.ParentInternalID != null)) return;

			// These types are not calculated in sum
			if ((item.GoodsType == (int)QIGoodsType.BaseService) || (item.GoodsType == (int)QIGoodsType.SupplierService)) return;

			// Example: quantity 2, PriceExclVAT 100 and PriceInclVAT 121 add 2, 200 and 242.
			_totalQuantity += item.Quantity;
			_totalPrice += item.PriceExclVAT * item.Quantity;
			_TotalPriceInclVAT += item.PriceInclVAT * item.Quantity;

			_goods = PortalController.Entity.GetEntityByICU<IGoods>(item.GoodsIC, item.GoodsU);

			// Goods no longer found get an in-memory placeholder marked Deleted, named with the
			// localized not-found text plus "(IC,U)" and priced at zero. It is not saved.
			if (_goods == null) // Lze zakoupit, ale již není nabízeno - může být i smazáno, lze smazat jen zboží, které
								// již nebylo bylo použito v žádném uzávěrkovém období
			{
				// nechceme zde mazat zboží, které bylo odstraněno
				var fakeGoods = new QIGoods();
				fakeGoods.IC = item.GoodsIC;
				fakeGoods.U = item.GoodsU;
				fakeGoods.State = EntityState.Deleted;
				fakeGoods.Name = PortalController.Globalization.GetText("Text.GoodsNotFound", "Zboží nenalezeno") +
					$" ({item.GoodsIC},{item.GoodsU})";
				fakeGoods.BasicPriceInclVAT = 0;
				fakeGoods.BasicPriceExclVAT = 0;
				fakeGoods.PromotionPriceExclVAT = 0;
				fakeGoods.PromotionPriceInclVAT = 0;

				// pokud má položka podřízené položky, jde o kombinaci
				if (_orderItems.Any(x => item.InternalID.Equals(x.ParentInternalID)))
				{
					fakeGoods.GoodsType = QIGoodsType.GoodsSet;
				}

				_goods = fakeGoods;
			}

			if (_goods != null)
			{
				// Loads the item's chosen distinguishing attribute values into the goods so the
				// template shows what was ordered.
				var gda = ShopController.Goods.GetGoodsDistingAttrs(_goods as IQIGoods);
				if (gda != null)
					gda.SetAttributesCurrentValues(item.DistingAttrValues);
			}

			// The four entities stay pushed only while the item template is processed; the finally
			// block pops the same four even if Process throws.
			ActiveEntitiesManager aem = PortalController.Entity.ActiveEntitiesManager;
			if (aem != null)
			{
				aem.Push<IGoods>(_goods);
				aem.Push<IUser>(_user);
				aem.Push<IOrder>(_order);
				aem.Push<IOrderItem>(e.Item.DataItem);
			}
			try
			{
				// cart item template
				_itemsTemplateHelper.AddEntity("Goods", _goods);
				_itemsTemplateHelper.AddEntity("User", _user);
				_itemsTemplateHelper.AddEntity("Order", _order);
				_itemsTemplateHelper.AddEntity("OrderItem", e.Item.DataItem as IEntity);
				// Fields without a prefix resolve against the order item.
				_itemsTemplateHelper.DefaultEntity = e.Item.DataItem as IEntity;

				_currentTemplateHelper = _itemsTemplateHelper;
				Control cartItem = _itemsTemplateHelper.Process();
				if (cartItem != null)
					e.Item.Controls.Add(cartItem);
			}
			finally
			{
				if (aem != null)
				{
					aem.Pop<IGoods>();
					aem.Pop<IUser>();
					aem.Pop<IOrder>();
					aem.Pop<IOrderItem>();
				}
			}
		}

		/// <summary>
		/// Click handler for the copyorder controls: it copies the order into the basket and
		/// reloads the current URL.
		/// </summary>
		private void copyToBasket(object sender, EventArgs e)
		{
			_order.OrderToBasket();
			PortalController.Navigation.RedirectToCurrentUrl(Request);
		}

		/// <summary>
		/// Returns the control for a template token. A hidden helper gets null; unhandled tokens
		/// fall through to the shared shop handler.
		/// </summary>
		protected Control unknownToken(TokenInfo tokenInfo)
		{
			if (tokenInfo == null) return null;

			TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
			if ((th != null) && !th.IsCurrentVisible)
				return null;

			string name = tokenInfo.TokenName.ToLowerInvariant();
			switch (name)
			{
				case "goodsparams":
				{
					// Is used only in templates for combinations, because templates
					// OrderDetailItem.htm and OrderListItem.htm do not have tag for goodsparams - tokenInfo.Handled = true;
					return ShopUtils.ProcessDistingAttrsAndVariantsDisplayControls(tokenInfo, _goods as IQIGoods);
				}

				// copy complete order to basket
				case "copyorder":

					// DisplayType defaults to "button"; other values choose "link" or "glyph", and
					// an unknown value falls through to the shared handler.
					string displayType = tokenInfo.GetPropertyValue("DisplayType");
					if (string.IsNullOrEmpty(displayType)) displayType = "button";

					string Text = tokenInfo.GetPropertyValue("Text", true);
					if (string.IsNullOrEmpty(Text)) Text = getText("Text.CopyOrderToBasket", "Kopírovat do košíku");

					if ("button".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
					{
						var c = new Button();
						// With UseSubmitBehavior set to false, the click is raised through a
						// client-side postback instead of a form submit.
						c.UseSubmitBehavior = false;
						c.CssClass = "StandardButton";
						c.Click += copyToBasket;
						c.Text = Text;
						tokenInfo.Handled = true;
						return c;
					}
					else if ("link".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
					{
						var c = new LinkButton();
						c.Click += copyToBasket;
						c.Text = Text;
						tokenInfo.Handled = true;
						return c;
					}
					else if ("glyph".Equals(displayType, StringComparison.InvariantCultureIgnoreCase))
					{
						var gs = FENDANIA.Portal.src.GlyphHelper.CreateGlyphClassString(tokenInfo);
						var c = new LinkButton();
						if (gs != null)
						{
							c.CssClass = $"{c.CssClass} {gs}";
						}

						c.Click += copyToBasket;
						return c;
					}

					break;

					case "goodssetinfo":
						// Handled is set before the goods check, so for goods that are not a set
						// the token renders nothing and is not passed on.
						tokenInfo.Handled = true;
						tokenInfo.IgnoreProperties = true;

						// only for combination
						if (_goods is IQIGoods goods && goods.GoodsType == QIGoodsType.GoodsSet)
						{
							var result = ShopUtils.ProcessOrderGoodsSetInfo(this._orderItems, tokenInfo);
							result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);
							return result;
						}
						break;

				case "paymentlink":

						// The link is only tried when an online payment controller exists; a null
						// result falls through to the shared handler.
						var paymentController = ShopController.PaymentShipment.OnlinePaymentController;
						if (paymentController != null)
						{
							var btn = ShopUtils.CreatePaymentLink(this._order, tokenInfo);
							if (btn != null)
								return btn;
						}

						break;
			}

			Control result2 = null;
			if (!tokenInfo.Handled) result2 = ShopTemplateTokenHandlers.ProcessTokenInfo(tokenInfo);

			return result2;
		}

		/// <summary>
		/// Resolves OrderItem price fields for the current row. When TestOnly is set, the caller
		/// only asks whether the field is known, so Handled is set without computing Result.
		/// "Price" and "UserPrice" are excluding VAT when ShopPricesInclVAT is false.
		/// </summary>
		private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			if ("OrderItem".Equals(args.Prefix, compType))
			{
				if ((args.PropertyName.Equals("UserPrice", compType)) ||
					(args.PropertyName.Equals("Price", compType)))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getItemPrice(!PortalController.Settings.ShopPricesInclVAT);
					return;
				}
				else if (args.PropertyName.Equals("PriceExclVAT", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getItemPrice(true);
					return;
				}
				else if (args.PropertyName.Equals("PriceInclVAT", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getItemPrice(false);
					return;
				}
				// totals without rebate
				else if (args.PropertyName.Equals("TotalPrice", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getTotalPrice();
					return;
				}
				else if (args.PropertyName.Equals("TotalPriceExclVAT", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getTotalPrice(true);
					return;
				}
				else if (args.PropertyName.Equals("TotalPriceInclVAT", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getTotalPrice(false);
					return;
				}
				else if (args.PropertyName.Equals("FinalPrice", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getFinalPrice();
					return;
				}
				else if (args.PropertyName.Equals("FinalPriceExclVAT", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getFinalPrice(true);
					return;
				}
				else if (args.PropertyName.Equals("FinalPriceInclVAT", compType))
				{
					args.Handled = true;
					if (args.TestOnly) return;
					args.Result = getFinalPrice(false);
					return;
				}
			}

			// Any other prefix or name is reported as not handled.
			args.Handled = false;
		}


		/// <summary>
		/// Unit price of the current row, without quantity or discounts.
		/// </summary>
		private decimal getItemPrice(bool exclVAT)
		{
			var item = _itemEventArgs.Item.DataItem as IQIOrderItem;

			decimal total = exclVAT ? item.PriceExclVAT : item.PriceInclVAT;

			return total;
		}

		/// <summary>
		/// Follows the shop setting, but switches to excluding VAT when the current user's
		/// organization has NoVATClaim equal to 1.
		/// </summary>
		private decimal getTotalPrice()
		{
			bool exclVAT = !PortalController.Settings.ShopPricesInclVAT;

			if (!exclVAT)
			{
				// neplátce - nemá nárok na odpočet DPH:
				var user = PortalController.GetUser() as IQIUser;
				if ((user != null) && (user.Organization != null))
					exclVAT = user.Organization.NoVATClaim == 1;
			}

			return getTotalPrice(exclVAT);
		}

		/// <summary>
		/// Line total before discounts. Example: 3 × 50 = 150.
		/// </summary>
		private decimal getTotalPrice(bool exclVAT)
		{
			var item = _itemEventArgs.Item.DataItem as IQIOrderItem;

			decimal total = (exclVAT ? item.PriceExclVAT : item.PriceInclVAT) * item.Quantity;

			return total;
		}

		/// <summary>
		/// Chooses the VAT mode by the same rule as getTotalPrice().
		/// </summary>
		private decimal getFinalPrice()
		{
			bool exclVAT = !PortalController.Settings.ShopPricesInclVAT;

			if (!exclVAT)
			{
				// neplátce - nemá nárok na odpočet DPH:
				var user = PortalController.GetUser() as IQIUser;
				if ((user != null) && (user.Organization != null))
					exclVAT = user.Organization.NoVATClaim == 1;
			}

			return getFinalPrice(exclVAT);
		}

		/// <summary>
		/// Line total after the order's volume and order discount percentages. If the order
		/// currency differs from the shop currency, both unit prices are converted to the user
		/// currency before multiplying and discounting. Otherwise the discounted total in the
		/// chosen mode goes to NormalizePrices with the VAT percentage, accounting rate and
		/// coefficient, which returns both the including and excluding values.
		/// </summary>
		private decimal getFinalPrice(bool exclVAT)
		{
			decimal priceExclVAT;
			decimal priceInclVAT;
			decimal priceCoefExclVAT;
			decimal priceCoefInclVAT;

			var item = _itemEventArgs.Item.DataItem as IQIOrderItem;

			// is transition period
			bool isSameCurrencies = ShopController.Currency.GetShopISOCurrencyRecord().Equals(_order.Currency, StringComparison.InvariantCultureIgnoreCase);

			if (!isSameCurrencies)
			{
				// exkluzivní ceny
				priceExclVAT = ShopController.GetPriceInUserCurrency(item.PriceExclVAT) * item.Quantity;

				priceExclVAT = ShopController.Basket.GetTotalPriceWithDiscount(priceExclVAT, false,
					new decimal[] {_order.VolumeDiscountPct, _order.OrderDiscountPct});

				// inkluzivní ceny
				priceInclVAT = ShopController.GetPriceInUserCurrency(item.PriceInclVAT) * item.Quantity;
				priceInclVAT = ShopController.Basket.GetTotalPriceWithDiscount(priceInclVAT, false,
					new decimal[] {_order.VolumeDiscountPct, _order.OrderDiscountPct});
			}
			else
			{
				decimal total = (exclVAT ? item.PriceExclVAT : item.PriceInclVAT) * item.Quantity;
				total = ShopController.Basket.GetTotalPriceWithDiscount(total, false,
					new decimal[] {_order.VolumeDiscountPct, _order.OrderDiscountPct});

				decimal rate = _order.AccountingRate;
				decimal coef = (decimal)_order.AccountingRateCoef;

				ShopController.NormalizePrices(!exclVAT,
					// normalized tottal price is calculated above
					total, item.VATPct, rate, coef,
					out priceInclVAT, out priceExclVAT, out priceCoefExclVAT, out priceCoefInclVAT);
			}

			return exclVAT ? priceExclVAT : priceInclVAT;
		}

		/// <summary>
		/// Formating field values
		/// </summary>
		/// <param name="fieldName"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		private object formatFieldValue(string fieldName, object value, TokenInfo tokenInfo)
		{
			return ShopUtils.FormatFieldValue(fieldName, value, tokenInfo);
		}
	}
}
