/*
 * Renders the page shown after checkout. OnLoad first handles inactive users and payment gateway
 * replays. Without an OID query value it turns the basket into an order and redirects back with
 * that id. With an OID it loads the order, checks access and online payment status, and builds
 * header, item and footer controls from HTML templates. createItem and the template callbacks
 * share the loaded order, user, current item and goods through fields that OnLoad sets before each
 * Process call. The finally block of OnLoad clears the stored order exception on every exit path,
 * including early returns and redirects.
 */
using System;
using System.Data;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.UI;
using TELVINIA.Utils.Data;
using TELVINIA.Web;
using FENDANIA.Shop.Controls;
using FENDANIA.Portal;
using FENDANIA.Portal.Payments;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Controls;
using Label = System.Web.UI.WebControls.Label;
using System.Runtime.Remoting.Contexts;

namespace FENDANIA.Shop.Controls
{
	public class OrderCompleted : QIUserControl
	{
		#region private fields
		/// <summary>
		/// Set in OnLoad and read by createItem, the token callbacks and the final message logic;
		/// it stays null when no order could be loaded.
		/// </summary>
		private IQIOrder _order = null;
		private IUser _user = null;
		private IGoods _goods = null;
		private TemplateHelper _headerTemplateHelper;
		private TemplateHelper _itemsTemplateHelper;
		private TemplateHelper _footerTemplateHelper;
		/// <summary>
		/// Must be assigned before each createItem call, because unknownTemplateFieldValue reads
		/// prices from this field while the item template is processed.
		/// </summary>
		private IQIOrderItem _currentItem;
		/// <summary>
		/// Running sums are updated only in createItem, so discount coupons and gift certificates
		/// are not counted.
		/// </summary>
		private decimal _totalQuantity = 0;
		private decimal _totalPrice = 0;
		private decimal _totalPriceInclVAT = 0;
		/// <summary>
		/// Template prefixes and property names are matched ignoring case, so "orderitem.price" and
		/// "OrderItem.Price" resolve alike.
		/// </summary>
		private readonly StringComparison compType = StringComparison.InvariantCultureIgnoreCase;
		/// <summary>
		/// Becomes true only when at least one of the three templates exists; while false, the
		/// plain "order registered" label text is shown instead.
		/// </summary>
		private bool _templateProcessed = false;
		protected System.Web.UI.WebControls.Label lbl_message;
		protected System.Web.UI.Control orderCompletedPanel;
		#endregion

		public OrderCompleted()
		{
			FunctionName = "OrderCompleted";
		}

		protected override void OnInit( EventArgs e )
		{
			base.OnInit( e );
			markExpiresImmediately();
		}

		protected override void OnLoad( EventArgs e )
		{
			try
			{
				base.OnLoad( e );

				var user = PortalController.GetUser();
				// Při aktivaci nového uživatele - se zobrazí upozornění
				if( user.Active == 2 )
				{
					HtmlGenericControl divMsg = new HtmlGenericControl( "h2" );
					divMsg.Attributes["class"] = "TemporaryLoginMsg";
					divMsg.InnerHtml = PortalController.Globalization.GetText( "Text.RegNotConfirmed", "Vyčkejte do potvrzení Vaší registrace ze strany provozovatele." );
					this.Controls.Add( divMsg );

					return;
				}

				var onlinePaymentController = ShopController.PaymentShipment.OnlinePaymentController;
				if( onlinePaymentController != null )
				{
					Control gatewayControl;
					// On a gateway replay, processing stops here whether or not a control was
					// returned; a returned control replaces the normal order panel.
					if( onlinePaymentController.IsGatewayReplay( out gatewayControl ) )
					{
						if( gatewayControl != null )
						{
							if( orderCompletedPanel != null )
								orderCompletedPanel.Visible = false;

							this.Controls.Add( gatewayControl );
						}

						return;
					}
				}

				// A missing OID means the first arrival from checkout, where the basket still has
				// to be turned into an order.
				string sOrderID = Request["OID"];

				if( string.IsNullOrEmpty( sOrderID ) )
				{
					// checkBasket has already put any reason into lbl_message, so returning here
					// leaves that text visible.
					if( !checkBasket() )
						return;

					// True whenever the persisted "CustVerifiedRefused" value is anything other
					// than "1", including when it is missing; it is read before FinishOrder runs.
					var verificationRefused = 
						!"1".Equals( PortalController.User.GetPersistentData( "CustVerifiedRefused" ) );
						
					var basket = ShopController.Order.FinishOrder();
					// A null basket or null id gives an empty string, which skips the redirect and
					// ends in the "order not registered" message.
					sOrderID = basket?.InternalID?.ToString() ?? string.Empty;

					if( !string.IsNullOrEmpty( sOrderID ) )
					{
						var url = Request.RawUrl;
						// For example, "/shop/done.aspx" becomes "/shop/done.aspx?OID=123", and
						// "/done.aspx?x=1" becomes "/done.aspx?x=1&OID=123". The redirected
						// request then takes the loading branch instead of finishing the basket
						// again.
						url += ( url.IndexOf( "?" ) > -1 ? "&" : "?" ) + "OID=" + sOrderID;

						if( verificationRefused )
							url += "&cver=1";

						PortalController.Navigation.Redirect( url );
						return;
					}
				}

				// An exception stored under this key is logged with the order id, and its message
				// is shown later if it is a DisplayableException; the finally block removes it.
				Exception exc = PortalController.GetException( "System.OrderException" );

				if( exc != null )
				{
					PortalController.Logging.LogException( exc, "OrderCompleted", sOrderID );
				}

				if( !string.IsNullOrEmpty( sOrderID ) )
				{
					// Nacteni aktualni objednavky
					try
					{
						// The id is looked up as IOrder and cast with as, so an entity that is not
						// an IQIOrder leaves _order null.
						_order = EntityHelper.GetEntityById<IOrder>( sOrderID ) as IQIOrder;

						if( _order != null )
						{
							if( !ShopController.Order.CheckUserAccessToOrder( _order ) )
							{
								var lblAccessDeny = new Label();
								lblAccessDeny.Text = PortalController.Globalization.GetText( "Text.NoAccessRightsToOrder", "Nejste oprávněn prohlížet si uvedený doklad." );
								lblAccessDeny.CssClass = "Normal";

								this.Controls.Add( lblAccessDeny );

								return;
							}

							// Zkontroluje, zda probehla on-line platba
							if( !_order.IsPropertyEmpty( "PaymentNumber" ) )
							{
								// False whenever there is no controller or provider, or the
								// provider cannot check status.
								bool checkPaymentStatus =
									ShopController.PaymentShipment.OnlinePaymentController?.GetProvider( _order )?.SupportsStatusCheck ?? false;

								// A payment still Running with no way to check it is treated as
								// abandoned. The order is marked cancelled, saved, its items go
								// back to the basket, and the same URL is reloaded.
								if( !_order.IsPropertyEmpty( "PaymentStatus" ) && _order.PaymentStatus == ( int )PaymentStatus.Running
									&& !checkPaymentStatus )
								{
									PortalController.Logging.LogItem( TELVINIA.Utils.Logging.LogItemTypes.Error, "OrderCompleted.OnLoad", _order.InternalID.ToString(),
																	  "Online order cancelled.", Environment.StackTrace );

									_order["ProcessStatus"] = 99;
									_order["PaymentStatus"] = PaymentStatus.Cancelled;
									_order["PaymentStatusChangeDate"] = DateTime.Now;

									EntityHelper.UpdateEntity( _order );

									ShopController.Order.CancelOrderAndPutToBasketAgain( _order );

									PortalController.Navigation.RedirectToCurrentUrl( Request );
									return;
								}
								else if( !_order.IsPropertyEmpty( "PaymentStatus" ) && _order.PaymentStatus == ( int ) PaymentStatus.Error )
								{
									IQIFunction paymentNotCompletedFunc = PortalController.Functions.GetFunction( "PaymentNotCompleted" );

									if( paymentNotCompletedFunc != null )
									{
										string functionName = paymentNotCompletedFunc.Name;
										// With short URLs the path is "~/" plus the web name of
										// the function; otherwise ".aspx" is appended.
										string functionPath = PortalController.Settings.UseShortUrls ?
											string.Format( "~/{0}", TELVINIA.Web.Utils.CreateWebName( functionName ) ) :
											string.Format( "~/{0}.aspx", TELVINIA.Web.Utils.CreateWebName( functionName ) );

										PortalController.Navigation.Redirect( functionPath );
										return;
									}
									else
									{
										string modulePath = PortalController.Settings.GetModuleDirectory( FunctionModule.Shop );

										TemplateHelper paymentNotCompletedTemplateHelper = new TemplateHelper( this.Page, modulePath, "PaymentNotCompleted.htm", new ProcessTokenDelegate( unknownToken ), null, null );
										Control resultControl = new Control();

										if( paymentNotCompletedTemplateHelper.GetTemplateInfo() != null )
										{
											paymentNotCompletedTemplateHelper.AddEntity( "Order", _order );
											resultControl = paymentNotCompletedTemplateHelper.Process();
										}
										else
										{
											resultControl.Controls.Add( new LiteralControl( "<div class=\"PaymentNotCompleted\">" ) );
											resultControl.Controls.Add( new LiteralControl( "<div class=\"Message\">" + PortalController.Globalization.GetText( "Text.PaymentNotCompleted", "On-line platba neproběhla úspěšně." ) + "</div>" ) );
											resultControl.Controls.Add( new LiteralControl( "<div>&nbsp;</div>" ) );
											resultControl.Controls.Add( new LiteralControl( "<div class=\"OrderMovedToBasket\">" + PortalController.Globalization.GetText( "Text.OrderMovedToBasket", "Objednávka byla zrušena a položky byly převedeny zpět do nákupního košíku." ) + "</div>" ) );
											resultControl.Controls.Add( new LiteralControl( "</div>" ) );
										}

										this.Controls.Add( resultControl );

										return;
									}
								}
								else if( _order.PaymentStatus < 0 )
								{
									PortalController.Navigation.RedirectToFunction( "BasketList" );
									return;
								}
							}

							// Loads every item of the order, since the limit is int.MaxValue.
							SqlEntityCondition cnd = new SqlEntityCondition( "OrderInternalID", _order.InternalID, ComparsionOperator.Eq );
							IOrderItem[] items = EntityHelper.GetEntities<IOrderItem>( cnd, null, int.MaxValue );

							if( items != null )
							{
								string modulePath = getModulePath();

								_headerTemplateHelper = new TemplateHelper( this.Page, modulePath, "OrderCompletedHeader.htm", new ProcessTokenDelegate( unknownToken ), null, new UnknownTemplateFieldValueDelegate( unknownTemplateFieldValue ) );
								_itemsTemplateHelper = new TemplateHelper( this.Page, modulePath, "OrderCompletedItem.htm", new ProcessTokenDelegate( unknownToken ), null, new UnknownTemplateFieldValueDelegate( unknownTemplateFieldValue ) );
								_footerTemplateHelper = new TemplateHelper( this.Page, modulePath, "OrdercompletedFooter.htm", new ProcessTokenDelegate( unknownToken ), null, new UnknownTemplateFieldValueDelegate( unknownTemplateFieldValue ) );

								// A null GetTemplateInfo means that template file is not
								// available, so that section is skipped.
								bool headerContainsTemplate = _headerTemplateHelper.GetTemplateInfo() != null;
								bool itemsContainsTemplate = _itemsTemplateHelper.GetTemplateInfo() != null;
								bool footerContainsTemplate = _footerTemplateHelper.GetTemplateInfo() != null;

								if( headerContainsTemplate || itemsContainsTemplate || footerContainsTemplate )
								{
									// All three helpers share one formatter, so fields are
									// formatted the same way in every section.
									_itemsTemplateHelper.FormatFieldValueHandler = _footerTemplateHelper.FormatFieldValueHandler =
										_headerTemplateHelper.FormatFieldValueHandler = new FormatFieldValueDelegate( formatFieldValue );

									// The order owner is loaded once here and reused by the
									// header, the footer and every createItem call.
									_user = PortalController.Entity.GetEntityByICU<IUser>( _order.LoginIC, _order.LoginU );

									if( headerContainsTemplate )
									{
										_headerTemplateHelper.AddEntity( "Order", _order );
										_headerTemplateHelper.AddEntity( "User", _user );

										// Hlavicka
										Control headerControl = _headerTemplateHelper.Process();

										if( headerControl != null )
											this.Controls.Add( headerControl );
									}

									// Polozky
									if( itemsContainsTemplate )
									{
										_itemsTemplateHelper.AddEntity( "Order", _order );

										for( int i = 0; i < items.Length; i++ )
										{
											// The field is set before createItem so that the
											// field-value callback sees the same item being
											// rendered.
											_currentItem = items[i] as IQIOrderItem;

											Control itemControl = createItem( _currentItem );

											if( itemControl != null )
												this.Controls.Add( itemControl );
										}
									}

									// Paticka
									if( footerContainsTemplate )
									{
										if( _footerTemplateHelper.GetTemplateInfo() != null )
										{
											_footerTemplateHelper.AddEntity( "Order", _order );
											_footerTemplateHelper.AddEntity( "User", _user );

											Control footerControl = _footerTemplateHelper.Process();

											if( footerControl != null )
												this.Controls.Add( footerControl );
										}
									}

									_templateProcessed = true;
								}
							}
						}
					}
					catch( Exception ex )
					{
						// Because the exception is only stored, an order loaded before the failure
						// still counts as registered below.
						PortalController.SetException( ex );
					}
				}

				if( _order == null )
				{
					lbl_message.Text = PortalController.Globalization.GetText( "Text.OrderNotRegistered", "Je nám líto, ale vyskytla se chyba a Vaše objednávka nebyla správně zaregistrována." );

					if( exc is DisplayableException )
					{
						lbl_message.Text += "\n" + exc.Message;
					}

					lbl_message.CssClass += " OrderNotRegistered";
				}
				else
				{
					// The label is used only when no template output was produced.
					if( !_templateProcessed )
					{
						lbl_message.Text = PortalController.Globalization.GetText( "Text.OrderRegistered", "Vaše objednávka byla zaregistrována." );
						lbl_message.CssClass += " OrderRegistered";
					}

					// Zkontroluje, zda soucasti objednavky je on-line platba
					if( checkIsOnlinePayment( _order ) )
					{
						this.Controls.Add( new OnLinePaymentInfo( _order ) );
					}
					else
					{
						// Přídání skriptů pro E-Commerce pouze pokud není objednávka platba on-line platební kartou
						ShopController.Order.AddEcommerceScripts( this.Page, _order );
					}
				}
			}
			finally
			{
				PortalController.ClearException( "System.OrderException" );
			}
		}

		/// <summary>
		/// Check that basket contains only proper values.
		/// </summary>
		private bool checkBasket()
		{
			var basket = ShopController.Basket.GetBasket();

			string message;
			if( basket != null && !basket.CanCheckout( out message ) )
			{
				if( "PricelessItem".Equals( message ) )
				{
					lbl_message.Text = PortalController.Globalization.GetText( "Text.BasketNotComplete", "Objednávku nelze dokončit, košík obsahuje položky bez určené ceny." );
				}
				else if( "NoAccountingRate".Equals( message ) )
				{
					lbl_message.Text = PortalController.Globalization.GetText( "Text.BasketNotCompleteRate", "Objednávku nelze dokončit, není stanoven účetní směnný kurz." );
				}
				else if( "NoItems".Equals( message ) )
				{
					lbl_message.Text = PortalController.Globalization.GetText( "Text.BasketIsEmpty", "Objednávku nelze dokončit, košík neobsahuje žádné položky." );
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Check if order is online payment.
		/// </summary>
		private bool checkIsOnlinePayment( IQIOrder order )
		{
			// Both conditions must hold: the order uses online payment and PaymentStatus is at
			// most 0.
			return ShopController.Order.IsOnlinePayment( order ) && ( order.PaymentStatus <= 0 );
		}

		/// <summary>
		/// Creates order item control.
		/// </summary>
		private Control createItem( IQIOrderItem item )
		{
			if( item.GoodsType == ( int ) GoodsTypes.DiscountCoupon || item.GoodsType == ( int ) GoodsTypes.GiftCertificate )
				return null;	// slevove kupony se nezobrazi v seznamu zakoupenych polozek; se zobrazi ale celkova cena celeho dokladu

			// Soucty
			_totalQuantity += item.Quantity;
			_totalPrice += item.PriceExclVAT * item.Quantity;
			_totalPriceInclVAT += item.PriceInclVAT * item.Quantity;

			_goods = PortalController.Entity.GetEntityByICU<IGoods>( item.GoodsIC, item.GoodsU );

			// A placeholder with the item's IC and U in its name and zero prices lets the row
			// still render when the goods record is missing.
			if( _goods == null )
			{
				QIGoods gds = new QIGoods();
				gds.IC = item.GoodsIC;
				gds.U = item.GoodsU;
				gds.State = EntityState.New;
				gds.Name = PortalController.Globalization.GetText( "Text.GoodsNotFound", "Zboží nenalezeno" ) +
					string.Format( " ({0},{1})", item.GoodsIC, item.GoodsU );
				gds.BasicPriceInclVAT = 0;
				gds.BasicPriceExclVAT = 0;
				gds.PromotionPriceExclVAT = 0;
				gds.PromotionPriceInclVAT = 0;

				_goods = gds;
			}

			// Attribute values chosen for this order line are applied to the goods so the template
			// can show them.
			QIGoodsDistingAttrs distingAttrs = ShopController.Goods.GetGoodsDistingAttrs( _goods as IQIGoods );

			if( distingAttrs != null )
				distingAttrs.SetAttributesCurrentValues( item.DistingAttrValues );	// key attrs and normal attrs

			// Nastaveni zasobniku
			var entityManager = PortalController.Entity.ActiveEntitiesManager;
			// Each Push is matched by a Pop of the same type in the finally block, so the entities
			// are removed even if Process throws.
			if( entityManager != null )
			{
				entityManager.Push<IGoods>( _goods );
				entityManager.Push<IUser>( _user );
				entityManager.Push<IOrder>( _order );
				entityManager.Push<IOrderItem>( _currentItem );
			}

			try
			{
				_itemsTemplateHelper.AddEntity( "Goods", _goods );
				_itemsTemplateHelper.AddEntity( "User", _user );
				_itemsTemplateHelper.AddEntity( "Order", _order );
				_itemsTemplateHelper.AddEntity( "OrderItem", _currentItem );

				// The order item becomes the default entity of the items template before
				// processing.
				_itemsTemplateHelper.DefaultEntity = _currentItem;

				// polozka
				return _itemsTemplateHelper.Process();
			}
			finally
			{
				if( entityManager != null )
				{
					entityManager.Pop<IGoods>();
					entityManager.Pop<IUser>();
					entityManager.Pop<IOrder>();
					entityManager.Pop<IOrderItem>();
				}
			}

		}

		/// <summary>
		/// Returns null for a null token or a hidden template section. Because the header is
		/// processed before any createItem call, _goods is null there, while the footer sees the
		/// goods of the last rendered item.
		/// </summary>
		protected Control unknownToken( TokenInfo tokenInfo )
		{
			if( tokenInfo == null )
				return null;

			TemplateHelper helper = TemplateHelper.GetInstanceFromToken( tokenInfo );

			if( helper != null && !helper.IsCurrentVisible )
				return null;


			// The token name is lower-cased, so matching ignores case.
			string tokenName = tokenInfo.TokenName.ToLowerInvariant();
			switch( tokenName )
			{
				// ProductParams
				case "goodsparams":
					return ShopUtils.ProcessDistingAttrsAndVariantsDisplayControls( tokenInfo, _goods as IQIGoods );

				// BreadCrumb
				case "breadcrumb":
					{
						// Only the breadcrumb branch marks the token handled here; goodsparams
						// returns its control without setting Handled.
						tokenInfo.Handled = true;
						return ShopUtils.CreateBreadCrumb( tokenInfo );
					}

				default:
					{
						return null;
					}
			}
		}

		/// <summary>
		/// Supplies computed prices for OrderItem fields; TestOnly requests are only marked handled
		/// and get no result.
		/// </summary>
		private void unknownTemplateFieldValue( UnknownPropertyEventArgs args )
		{
			if( "OrderItem".Equals( args.Prefix, compType ) )
			{
				// poskytnuti informaci cen a jejich formatovani
				if( args.PropertyName.Equals( "UserPrice", compType ) ||
					args.PropertyName.Equals( "Price", compType ) )
				{
					args.Handled = true;

					if( args.TestOnly )
						return;

					IQIOrderItem item = _currentItem;

					// Cena za jednotku
					if( PortalController.Settings.ShopPricesInclVAT )
						args.Result = item.PriceInclVAT;
					else
						args.Result = item.PriceExclVAT;

					return;
				}

				if( args.PropertyName.Equals( "PriceExclVAT", compType ) )
				{
					args.Handled = true;
					if( args.TestOnly )
						return;

					IQIOrderItem item = _currentItem;
					args.Result = item.PriceExclVAT;

					return;
				}

				if( args.PropertyName.Equals( "TotalPrice", compType ) )
				{
					args.Handled = true;

					if( args.TestOnly )
						return;

					IQIOrderItem item = _currentItem;

					// Using the same numbers, TotalPrice gives 36.3 with VAT included and 30
					// without it.
					if( PortalController.Settings.ShopPricesInclVAT )
						args.Result = item.Quantity * item.PriceInclVAT;
					else
						args.Result = item.Quantity * item.PriceExclVAT;

					return;
				}
				if( args.PropertyName.Equals( "TotalPriceExclVAT", compType ) )
				{
					args.Handled = true;

					if( args.TestOnly )
						return;

					IQIOrderItem item = _currentItem;
					args.Result = item.Quantity * item.PriceExclVAT;

					return;
				}
				if( args.PropertyName.Equals( "TotalPriceInclVAT", compType ) )
				{
					args.Handled = true;

					if( args.TestOnly )
						return;

					IQIOrderItem item = _currentItem;
					args.Result = item.Quantity * item.PriceInclVAT;

					return;
				}
			}

			// Other prefixes and other OrderItem property names fall through here unhandled.
			args.Handled = false;
		}

		private object formatFieldValue( string fieldName, object value, TokenInfo tokenInfo )
		{
			// All three template helpers send their formatting here, and it is passed on unchanged
			// to the shared shop formatter.
			return ShopUtils.FormatFieldValue( fieldName, value, tokenInfo );
		}
	}
}
