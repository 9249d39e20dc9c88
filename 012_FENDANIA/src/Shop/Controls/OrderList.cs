/*
 * Lists the signed-in user's orders one page at a time; anonymous users get no output. OnLoad
 * reads the page size from configuration and the page number from the "page" request value, then
 * fetches the order count and the current page of orders. An empty page renders the EmptyOrderList
 * template or a fallback "NoItems" div. Otherwise a header, a Repeater of item templates and a
 * footer are rendered. Each row stores its event args for the TotalDiscPrice field handler and
 * gets a hidden label with the order id, which showDetail reads to redirect to the OrderDetail
 * page with OrderId.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

using FENDANIA.Portal;
using FENDANIA.Portal.Controls;

using TELVINIA.Web.Controls;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop.Controls
{
	/// <summary>
	/// User control
	/// </summary>
	public class OrderList : QIUserControl, IPagingEnabledDataList
	{
		/// <summary>
		/// Created again on every load and added to Controls only when there are orders.
		/// </summary>
		protected Repeater orderList;
		private TemplateHelper _templateHelper;
		private int _ordersCount;
		private int _currentPage;
		private int _pageSize;
		/// <summary>
		/// Args of the row being bound; unknownTemplateFieldValue reads the current order from
		/// here.
		/// </summary>
		private RepeaterItemEventArgs _itemEventArgs = null;


		private readonly StringComparison compType = StringComparison.InvariantCultureIgnoreCase;

		public OrderList()
		{
			// Function name for user control
			FunctionName = "OrderList";
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			orderList = new Repeater();

			IOrder[] orders = null;
			if (!PortalController.User.IsAnonymous())
			{
				// Defaults to 30 when the key is not configured; int.Parse throws on a configured
				// value that is not an integer.
				_pageSize = int.Parse(PortalController.Configuration.GetConfigurationValue(null, "OrderListItemCount", "30"));
				// A missing or non-numeric page value falls back to page 1.
				if (!int.TryParse(Request["page"], out _currentPage)) _currentPage = 1;

				_ordersCount = ShopController.Order.GetUserOrdersCount();
				orders = ShopController.Order.GetUserOrders(_currentPage, _pageSize);

				if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(orders))
				{
					var tp = new TemplateHelper(this, getModulePath(), "EmptyOrderList.htm");
					if (tp.GetTemplateInfo() != null)
					{
						Controls.Add(tp.Process());
					}
					else
					{
						// Empty order list
						var divData = new System.Web.UI.HtmlControls.HtmlGenericControl("div");
						divData.Attributes.Add("class", "NoItems");

						var lblText = new LabelEx
						{
							TextID = "Text.OrderListEmpty",
							Text = "Seznam objednávek je prázdný"
						};

						divData.Controls.Add(lblText);
						Controls.Add(divData);
					}
				}
				else // user has orders
				{
					// Start template processing

					string controlFilesFolder = getModulePath();
					var headerTemplateHelper = new TemplateHelper(Page, controlFilesFolder, "OrderListHeader.htm", unknownToken, null, unknownTemplateFieldValue);
					var footerTemplateHelper = new TemplateHelper(Page, controlFilesFolder, "OrderListFooter.htm", unknownToken, null, unknownTemplateFieldValue);

					_templateHelper = new TemplateHelper(Page, controlFilesFolder, "OrderListItem.htm", unknownToken, null, unknownTemplateFieldValue);
					headerTemplateHelper.FormatFieldValueHandler = _templateHelper.FormatFieldValueHandler = footerTemplateHelper.FormatFieldValueHandler = formatFieldValue;

					// create header
					Control header = headerTemplateHelper.Process();

					if (header != null)
						Controls.Add(header);

					// create body
					Controls.Add(orderList);

					// Attached before DataBind so every row is filled.
					orderList.ItemDataBound += orderList_ItemDataBound;

					orderList.DataSource = orders;
					orderList.DataBind();

					// create footer
					footerTemplateHelper.AddRelatedControl(header);

					Control footer = footerTemplateHelper.Process();
					if (footer != null)
						Controls.Add(footer);

				}
			}
		}

		/// <summary>
		/// Processes the item template for one order with the order and its user pushed as active
		/// entities; the finally block pops both even if processing throws.
		/// </summary>
		private void orderList_ItemDataBound(object sender, RepeaterItemEventArgs e)
		{
			_itemEventArgs = e;

			var order = e.Item.DataItem as IQIOrder;

			// user of the order
			var user = PortalController.Entity.GetEntityByICU<IUser>(order.LoginIC, order.LoginU);

			if (PortalController.Entity.ActiveEntitiesManager != null)
			{
				PortalController.Entity.ActiveEntitiesManager.Push<IOrder>(order);
				PortalController.Entity.ActiveEntitiesManager.Push<IUser>(user);
			}

			try
			{
				_templateHelper.AddEntity("Order", order);
				_templateHelper.AddEntity("User", user);
				_templateHelper.DefaultEntity = order;
				Control o = _templateHelper.Process();

				if (o != null)
					e.Item.Controls.Add(o);

				// order id for detail link
				var label = new Label();
				label.ID = "orderId";
				label.Text = order.InternalID.ToString();
				label.Visible = false;
				e.Item.Controls.Add(label);

				// detailLink only exists if the item template produced it, so the click handler is
				// attached after Process.
				var link = e.Item.FindControl("detailLink") as LinkButton;
				if (link != null)
				{
					link.Click += showDetail;
				}
			}
			finally
			{
				if (PortalController.Entity.ActiveEntitiesManager != null)
				{
					PortalController.Entity.ActiveEntitiesManager.Pop<IOrder>();
					PortalController.Entity.ActiveEntitiesManager.Pop<IUser>();
				}
			}
		}


		private void copyToBasket(object sender, EventArgs e)
		{
			PortalController.Navigation.RedirectToCurrentUrl(Request);
		}

		/// <summary>
		/// Handles detaillink and navigationpageselection tokens; any other token gets null.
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
				case "detaillink":
				{
					tokenInfo.Handled = true;
					return ShopUtils.ProcessDetailLinkControl(tokenInfo);
				}
				case "navigationpageselection":
				{
					tokenInfo.Handled = true;
					var c = getControl(PortalController.Settings.GetControlsDirectory(FunctionModule.Portal), "NavigationPageSelection.ascx");
					return c;
                }
            }

			return null;
		}

		/// <summary>
		/// Each TotalDiscPrice field applies the order's volume and order discount percentages and
		/// formats the result as a price. The plain name follows ShopPricesInclVAT. Names not
		/// listed leave Handled unchanged.
		/// </summary>
		private void unknownTemplateFieldValue(UnknownPropertyEventArgs args)
		{
			var order = _itemEventArgs.Item.DataItem as IOrder;

			if (args.PropertyName.Equals("TotalDiscPrice", compType))
			{
				args.Handled = true;
				if (args.TestOnly) return;

				decimal priceTotal = PortalController.Settings.ShopPricesInclVAT ? order.TotalPriceInclVAT : order.TotalPriceExclVAT;

				priceTotal = ShopController.Basket.GetTotalPriceWithDiscount(priceTotal, new decimal[] { order.VolumeDiscountPct, order.OrderDiscountPct });
				args.Result = PortalController.FormatPrice(priceTotal, null);
			}

			if (args.PropertyName.Equals("TotalDiscPriceExclVAT", compType))
			{
				args.Handled = true;
				if (args.TestOnly) return;

				decimal priceTotal = order.TotalPriceExclVAT;

				priceTotal = ShopController.Basket.GetTotalPriceWithDiscount(priceTotal, new decimal[] { order.VolumeDiscountPct, order.OrderDiscountPct });
				args.Result = PortalController.FormatPrice(priceTotal, null);
			}

			if (args.PropertyName.Equals("TotalDiscPriceInclVAT", compType))
			{
				args.Handled = true;
				if (args.TestOnly) return;

				decimal priceTotal = order.TotalPriceInclVAT;

				priceTotal = ShopController.Basket.GetTotalPriceWithDiscount(priceTotal, new decimal[] { order.VolumeDiscountPct, order.OrderDiscountPct });
				args.Result = PortalController.FormatPrice(priceTotal, null);
			}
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

		/// <summary>
		/// Builds "~/{web name}.aspx?OrderId={id}" from the OrderDetail function's name, which the
		/// OrderDetail control reads as its fallback order id.
		/// </summary>
		private void showDetail(object sender, EventArgs e)
		{
			var labelOrderId = (sender as Control).Parent.FindControl("orderId") as Label;
			if (labelOrderId == null) return;

			string orderId = labelOrderId.Text;

			IQIFunction functionObj = PortalController.Functions.GetFunction("OrderDetail");

			PortalController.Navigation.Redirect(string.Format("~/{0}.aspx?OrderId={1}", TELVINIA.Web.Utils.CreateWebName(functionObj.Name, ""), orderId));
		}

		public int CurrentPage => _currentPage;

        /// <summary>
        /// Example: 65 orders with a page size of 30 give Ceiling(2.17) = 3 pages; 0 orders give 0.
        /// </summary>
        public int PageCount => (int)Math.Ceiling(_ordersCount / (decimal)_pageSize);
    }
}
