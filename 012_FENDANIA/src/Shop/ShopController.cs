/*
 * Provides the shop layer's static services and its IShopController entry points. It wires shop
 * initialization and basket event handlers into the portal, reads rounding settings from the eShop
 * configuration, converts shop prices into the user's currency, splits prices into their with-VAT
 * and without-VAT parts, and answers shop-specific global template values. The first
 * ShopController instance runs a one-time initialization guarded by a static flag, and it hooks
 * the main-init event that inserts the ShopMain control. NormalizePrices picks a country routine
 * from configuration; the exact CZ routine rounds VAT through M1492167_10 using the VAT settings.
 * Currency conversion goes through one lazily created exchange-rates controller held in a static
 * field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Shop.Controls;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Logging;
using Math = TELVINIA.Utils.Math;
using SystemMath = System.Math;


namespace FENDANIA.Shop
{
	public partial class ShopController : IShopController
	{
        /// <summary>
        /// Static, so the one-time setup in the constructor runs for the first instance in the
        /// application domain only, not once per instance.
        /// </summary>
        private static volatile bool _initialized = false;

        /// <summary>
        /// Evaluated once, when the type is initialized. The text comes from globalization, with
        /// the configured NoPriceMessage as the fallback and then a built-in literal when that
        /// setting is absent.
        /// </summary>
        public static string Text_GoodsNoPrice = PortalController.Globalization.GetText("Text.GoodsNoPrice", PortalController.Configuration.GetConfigurationValue(null, "NoPriceMessage") ?? "* Cena nebyla stanovena *");


        public ShopController()
        {
            // Initialization.Init, Basket.Init and Order.Init are called before the global handler
            // is registered. The flag is set last.
            if (ShopController._initialized == false)
            {
			    Initialization.Init();
			    // Basket.Init has an empty body, but calling it forces Basket's static constructor
			    // to run. That constructor registers the basket's user and login event handlers.
			    Basket.Init();
			    Order.Init();

				PortalController.Events.AddGlobalHandler<IMainInitCompletedEvent>(mainInitCompleted);
				ShopController._initialized = true;
            }
        }

        /// <summary>
        /// Runs when the portal finishes main initialization. It adds a new ShopMain control to the
        /// event's sender, so the sender must be a Control.
        /// </summary>
        private void mainInitCompleted(IMainInitCompletedEvent appEvent)
        {
			Control ctrl = appEvent.Sender as Control;

			ShopMain sc = new ShopMain();

			ctrl.Controls.Add(sc);

		}

		/// <summary>
		/// The instance members in this region implement IShopController by forwarding to the
		/// static Goods and ShopUtils helpers.
		/// </summary>
		public bool HasGoodsAttachment(IGoods goods, string attachmentId)
		{
			return Goods.HasGoodsAttachment(goods, attachmentId);
		}




		public Control GetGoodsAttachment(IGoods goods, string attachmentId, TokenInfo tokenInfo)
		{
			return Goods.GetGoodsAttachment(goods, attachmentId, tokenInfo);
		}

		public Control CreateGoodsGroupAttachment(TokenInfo tokenInfo)
		{
			return ShopUtils.CreateGoodsGroupAttachment(tokenInfo);
		}

        #region Settings

		public class Settings
		{
			/// <summary>
			/// The raw precision string for VAT rounding, from eShop/VATRoundingPrecision. It
			/// defaults to "-2" when the setting is absent.
			/// </summary>
			public static string VATRoundingPrecision
			{
				get
				{
					return PortalController.Configuration.GetConfigurationValue(
						"eShop", "VATRoundingPrecision", "-2");
				}
			}

            /// <summary>
            /// 0 - Round
            /// 1 - RoundUp
            /// 2 - RoundDown
            /// </summary>
			public static Math.RoundType VATRoundingMethod
			{
				get
				{
					// int.Parse throws when the configured value is not numeric. Codes 3 and 4 map
					// to BankersRound and FiftyGrRound through getRoundingMethod.
					int rMethod = int.Parse(PortalController.Configuration.GetConfigurationValue(
						"eShop", "VATRoundingMethod", "0"));
					return getRoundingMethod(rMethod);
				}
			}

			/// <summary>
			/// Maps a numeric configuration code to a RoundType. Any code outside 0–4 falls back to
			/// Round; for example, 4 gives FiftyGrRound and 7 gives Round.
			/// </summary>
			private static Math.RoundType getRoundingMethod(int rMethod)
			{
				Math.RoundType rt = TELVINIA.Utils.Math.RoundType.Round;
				switch (rMethod)
				{
					case 0: rt = TELVINIA.Utils.Math.RoundType.Round; break;
					case 1: rt = TELVINIA.Utils.Math.RoundType.RoundUp; break;
					case 2: rt = TELVINIA.Utils.Math.RoundType.RoundDown; break;
					case 3: rt = TELVINIA.Utils.Math.RoundType.BankersRound; break;
                    case 4: rt = TELVINIA.Utils.Math.RoundType.FiftyGrRound; break;
				}
				return rt;
			}

			/// <param name="roundingMethod">0 - Round<br />
			/// 1 - RoundUp<br />
			/// 2 - RoundDown</param>
			public static void GetFinalRounding(string currency, out string roundingPrecision, out Math.RoundType roundingMethod)
			{
				// These defaults are what callers get when no setting exists or no currency entry
				// matches.
				roundingPrecision = "-2";
				roundingMethod = TELVINIA.Utils.Math.RoundType.Round;
				// Expected format: entries separated by '|', each written as
				// "currency;precision;methodCode". For example, "EUR;-2;1|CZK;0;0" with currency
				// "czk" yields precision "0" and Round, because the match ignores case.
				string list = PortalController.Configuration.GetConfigurationValue(
					"eShop", "FinalPriceRounding");
				if (string.IsNullOrEmpty(list))
				{
					return;
				}

				string[] currencies = list.Split('|');
				for (int i = 0; i < currencies.Length; i++)
				{
					string cur = currencies[i];
					string[] curInfo = cur.Split(';');
					if (curInfo[0].Equals(currency, StringComparison.InvariantCultureIgnoreCase))
					{
						roundingPrecision = curInfo[1];
						roundingMethod = getRoundingMethod(int.Parse(curInfo[2]));
						// Stops at the first matching entry, so a duplicate entry for the same
						// currency later in the list is never used.
						break;
					}
				}
			}

			/// <summary>
			/// Uses the portal's ShopPricesInclVAT setting to choose between the incl-VAT and
			/// excl-VAT keys.
			/// </summary>
			public static int GetPriceRoundingPrecision()
			{
				return GetPriceRoundingPrecision(PortalController.Settings.ShopPricesInclVAT);
			}

			public static int GetPriceRoundingPrecision(bool inclVAT)
			{
				// Reads eShop/PriceRoundingPrecisionInclVAT or PriceRoundingPrecisionExclVAT. The
				// value -99 is the "not configured" sentinel.
				int prec = int.Parse(PortalController.Configuration.GetConfigurationValue(
					"eShop", "PriceRoundingPrecision" + (inclVAT ? "InclVAT" : "ExclVAT"), "-99"));
				if (prec == -99)
				{
					// Falls back to the negated global MaxDecimals. With no settings at all this
					// gives -4.
					prec = -int.Parse(PortalController.Configuration.GetConfigurationValue(null, "MaxDecimals", "4"));
				}
				return prec;
			}
		}

		#endregion Settings


		#region ExchangeRates

		/// <summary>
		/// Shared lock and cached controllers for the ExchangeRates region.
		/// _exchangeRatesController is filled once by ExchangeRates.Controller.
		/// </summary>
		private static object _syncObject = new object();
		private static IQIGoodsGroupsController _goodsGroupsController;
		private static IQIExchangeRatesController _exchangeRatesController;


        public class ExchangeRates
        {
            public static IQIExchangeRatesController Controller
            {
                get
                {
                    // Double-checked locking: the unlocked test skips the lock once the controller
                    // exists, and the second test inside the lock stops two threads from both
                    // creating it.
                    if (_exchangeRatesController == null)
                    {
                        lock (_syncObject)
                        {
                            if (_exchangeRatesController == null)
                            {
                                IExchangeRatesController result = PortalController.GetService<IExchangeRatesController>();
                                // A registered service is reused only when it also implements
                                // IQIExchangeRatesController.
                                _exchangeRatesController = result as IQIExchangeRatesController;
                                if (_exchangeRatesController == null)
                                {
                                    _exchangeRatesController = new QIExchangeRatesController();
                                    // The new QIExchangeRatesController is added to the service
                                    // container only when no IExchangeRatesController was
                                    // registered. When a service exists but is not the IQI kind,
                                    // the new instance is cached here but not registered.
                                    if (result == null) PortalController.GetServiceContainer().AddService(typeof(IExchangeRatesController), _exchangeRatesController);
                                }
                            }
                        }
                    }
                    return _exchangeRatesController;
                }
            }
        }
        

        #endregion

        #region Basket

        public partial class Basket
        {
            /// <summary>
            /// Runs once per application domain, triggered through Basket.Init. It subscribes the
            /// basket to user initialization, registration sync, login and logout events.
            /// </summary>
            static Basket()
            {
                PortalController.Events.AddGlobalHandler<IInitializeUserInfo>(initializeUserInfo);
                PortalController.Events.AddGlobalHandler<IRegistrationSynchronizedEvent>(registrationSynchronized);
                PortalController.Events.AddGlobalHandler<IUserAuthenticatedEvent>(userAuthenticated);
                PortalController.Events.AddGlobalHandler<IBeforeUserLogoutEvent>(userLogout);
            }

            public static void Init()
            {
            }

			private static void initializeUserInfo(IInitializeUserInfo appEvent)
			{
			    // A request can opt out of basket creation by putting a non-empty string under
			    // this HttpCallContext key.
			    var ignoreBasket = HttpCallContext.Current.Items["System.IgnoreBasket"] as string;

                if (appEvent.User != null && string.IsNullOrEmpty(ignoreBasket))
				{
					InitializeBasket();
				}
			}

			private static void registrationSynchronized(IRegistrationSynchronizedEvent appEvent)
            {
                IQIUser orgUser = appEvent.OrgUser as IQIUser;
                IQIUser newUser = appEvent.NewUser as IQIUser;

				// The basket moves only when the user identity (IC or U) actually changed.
				// Otherwise the existing basket already belongs to the right user.
				if (newUser.IC != orgUser.IC || newUser.U != orgUser.U)
				{
					IBasket orgBasket = GetBasket(orgUser.IC, orgUser.U);
					if (orgBasket != null)
					{
						orgBasket.MoveBasketToUser(newUser);
					}
				}
            }

            private static void userAuthenticated(IUserAuthenticatedEvent appEvent)
            {
                // Looks up the logged-in user by an exact Login match. When no user is found, the
                // basket is left where it is.
                Condition cond = new SqlEntityCondition("Login", appEvent.Login, ComparsionOperator.Equals);
                IUser us = EntityHelper.GetEntity<IUser>(cond);
                if (us != null)
                {
                    ShopController.Basket.MoveBasketToUser(us, appEvent["TokenInfo"] as TokenInfo);
                }
            }

            private static void userLogout(IBeforeUserLogoutEvent appEvent)
            {
				// The basket is handed back to the anonymous user only when the logout event
				// carries a System.MoveBasket entry. Otherwise it stays with the logged-out user.
				if (appEvent["System.MoveBasket"] != null)
				{
				    ShopController.Basket.MoveBasketToUser(PortalController.User.AnonymousUser, null);
				}
            }

			public static bool IncludeBasketItemInTotals(IBasketItem basketItem)
			{
				// Child items are excluded from totals. Items that are not FENDANIA items, or that
				// have no FENDANIA goods, are always counted.
				if (basketItem.ParentInternalID != null)
				{
					return false;
				}

				IQIBasketItem qi = basketItem as IQIBasketItem;

				if (qi == null)
				{
					return true;
				}

				IQIGoods goods = basketItem.Goods as IQIGoods;

				if (goods == null)
				{
					return true;
				}

				// Physical falls through to the service cases. Along with ExactlyOnceService and
				// PeriodicService, it is counted.
				switch (goods.GoodsType)
				{
					case (int) GoodsType.Physical:

					// Services
					case (int) GoodsType.ExactlyOnceService:
					case (int) GoodsType.PeriodicService:
						return true;

					default:
						// Any other type code counts only within 100–123 inclusive. For example,
						// 105 returns true and 99 returns false.
						return (goods.GoodsType >= 100 && goods.GoodsType <= 123);
				}
			}

			#region Get basket total informations

			/// <summary>
			/// Convenience overloads: both pass roundPrices = false, and this one also passes
			/// userPrices = false.
			/// </summary>
			public static void GetBasketInfo(out int count, out decimal totalQuantity, out decimal totalPriceExclVAT, out decimal totalPriceInclVAT,
				out decimal volumeDiscountPct, out decimal orderDiscountPct)
			{
				GetBasketInfo(false, false, out count, out totalQuantity, out totalPriceExclVAT, out totalPriceInclVAT,
					out volumeDiscountPct, out orderDiscountPct);
			}
			public static void GetBasketInfo(bool userPrices, out int count, out decimal totalQuantity, out decimal totalPriceExclVAT, out decimal totalPriceInclVAT,
				out decimal volumeDiscountPct, out decimal orderDiscountPct)
			{
				GetBasketInfo(userPrices, false, out count, out totalQuantity, out totalPriceExclVAT, out totalPriceInclVAT,
					out volumeDiscountPct, out orderDiscountPct);
			}

			/// <summary>
			/// Fills every out value from the current basket, or zeros them all when there is no
			/// basket, so callers never see an unassigned value.
			/// </summary>
			public static void GetBasketInfo(bool userPrices, bool roundPrices, out int count, out decimal totalQuantity, out decimal totalPriceExclVAT, out decimal totalPriceInclVAT,
				out decimal volumeDiscountPct, out decimal orderDiscountPct)
			{
				IBasket basket = GetBasket();
				if (basket != null)
				{
					count = basket.GetCount(false, true);
					totalQuantity = basket.TotalQuantity;
					volumeDiscountPct = basket.VolumeDiscountPct;
					orderDiscountPct = basket.OrderDiscountPct;

					totalPriceInclVAT = basket.TotalPriceInclVAT;
					totalPriceExclVAT = basket.TotalPriceExclVAT;

					// When the user's currency differs from the shop's, the basket totals are
					// rebuilt by summing each item's TotalPriceInclVAT and TotalPriceExclVAT
					// properties. Only items passing IncludeBasketItemInTotals are summed, so
					// child items drop out.
					if (userPrices && !UserHasShopCurrency)
					{
						totalPriceInclVAT = totalPriceExclVAT = decimal.Zero;
						IBasketItem[] items = basket.Items;
						foreach (IBasketItem basketItem in items)
						{
							if (IncludeBasketItemInTotals(basketItem))
							{
								totalPriceInclVAT += EntityHelper.GetEntityProperty<decimal>(basketItem, "TotalPriceInclVAT");
								totalPriceExclVAT += EntityHelper.GetEntityProperty<decimal>(basketItem, "TotalPriceExclVAT");
							}
						}
					}

					// Rounding is applied last, after any recalculation, using Goods.RoundPrice.
					if (roundPrices)
					{
						totalPriceInclVAT = ShopController.Goods.RoundPrice(totalPriceInclVAT);
						totalPriceExclVAT = ShopController.Goods.RoundPrice(totalPriceExclVAT);
					}
				}
				else
				{
					count = 0;
					totalQuantity = totalPriceInclVAT = totalPriceExclVAT
						= volumeDiscountPct = orderDiscountPct = decimal.Zero;
				}
			}

			#endregion Total informations

			// Method to add goods to the basket. Goods is picked by the Condition
			public static void AddOrUpdateBasketItems(Condition cond, decimal[] quantities)
			{
				// Passes no repeater items. quantities[i] must belong to the i-th goods in the
				// sorted query result.
				addOrUpdateBasketItems(cond, quantities, null);
			}


            /// <summary>
            /// Quantities are looked up by a key built from each goods' IC and U with
            /// PortalController.ICUFormat. A goods missing from the dictionary makes the indexer
            /// throw KeyNotFoundException.
            /// </summary>
            private static IBasketItem[] addOrUpdateBasketItems(Condition cond, IDictionary<string, decimal> quantityList, RepeaterItemCollection items)
            {
                IGoods[] goodsList = EntityHelper.GetEntities<IGoods>(cond);

                // A null or empty result ends the call with null, and nothing is added.
                if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(goodsList)) return null;

                decimal[] quantities = new decimal[goodsList.Length];

                for (int i = 0; i < goodsList.Length; i++)
                {
                    QIGoods qiGoods = goodsList[i] as QIGoods;
                    quantities[i] = quantityList[string.Format(PortalController.ICUFormat, qiGoods.IC, qiGoods.U)];
                }
                return AddOrUpdateBasketItems(goodsList, quantities, items);
            }

			private static IBasketItem[] addOrUpdateBasketItems(Condition cond, decimal[] quantities,
				RepeaterItemCollection items)
			{
                // Uses the currently selected goods sorting and no row limit, so the result order
                // matches the order the quantities array was built in.
                IGoods[] goodsList = EntityHelper.GetEntities<IGoods>(cond, ShopController.GoodsList.GetSelectedGoodsSorting(), int.MaxValue);

				return AddOrUpdateBasketItems(goodsList, quantities, items);
			}

			public static IBasketItem AddOrUpdateBasketItem(IGoods goods, decimal quantity)
			{
				// Wraps the single goods and quantity in arrays. It returns null when the batch
				// call yields nothing, otherwise the first item.
				IBasketItem[] basketItems = AddOrUpdateBasketItems(new IGoods[] { goods }, new decimal[] { quantity }, null);
				if (basketItems == null || basketItems.Length == 0)
				{
					return null;
				}
				return basketItems[0];
			}

			public static IBasketItem[] AddOrUpdateBasketItems(IGoods[] goodsList, decimal[] quantities)
			{
				return AddOrUpdateBasketItems(goodsList, quantities, null);
			}
		}

		#endregion Basket

		#region User Prices

		/// <summary>
		/// Vraci cenu prepocitanou do meny uzivatele
		/// </summary>
		public static decimal GetPriceInUserCurrency(decimal price)
		{
			// Rounds by default. A failed conversion yields zero, not the original price.
			return GetPriceInUserCurrency(price, true);
		}

		public static decimal GetPriceInUserCurrency(decimal price, bool round)
		{
			decimal result;
			if (CalculateUserPrice(price, out result))
				return round ? Goods.RoundPrice(result) : result;
			else
				return decimal.Zero;
		}

		/// <summary>
		/// Vybere ceny zbozi tak aby reflectovaly uzivatelskou menu
		/// </summary>
		public static GoodsPriceInfo GetPriceInUserCurrency(GoodsPriceInfo goodsPriceInfo)
		{
			// Defaults to no rounding in RecalculateGoodsPriceInfo.
			return GetPriceInUserCurrency(goodsPriceInfo, false);
		}

		/// <summary>
		/// Vybere ceny zbozi tak aby reflectovaly uzivatelskou menu a s možností zaokrouhlení do desetin
		/// </summary>
		public static GoodsPriceInfo GetPriceInUserCurrency(GoodsPriceInfo goodsPriceInfo, bool withRounding)
		{
			string shopISO = Currency.GetShopISOCurrency();
			string userISO = Currency.GetISOCurrency();

			// Work is done on the clone. Prices are converted unrounded only when the shop and
			// user currencies differ, and the recalculation runs in both cases.
			GoodsPriceInfo result = goodsPriceInfo.Clone();
			if (!shopISO.Equals(userISO, StringComparison.InvariantCultureIgnoreCase))
			{
				result.PriceInclVAT = GetPriceInUserCurrency(result.PriceInclVAT, false);
				result.PriceExclVAT = GetPriceInUserCurrency(result.PriceExclVAT, false);
			}
			Goods.RecalculateGoodsPriceInfo(result, withRounding);
			return result;
		}

		/// <summary>
		/// Vraci cenu prepocitanou do meny uzivatele
		/// </summary>
		public static bool CalculateUserPrice(decimal shopPrice, out decimal calculatedPrice)
		{
		    // Preset so the same-currency path returns the price unchanged. When ConvertValue is
		    // called, it overwrites this out value, including on failure.
		    calculatedPrice = shopPrice;
			string shopISO = Currency.GetShopISOCurrency();
			string userISO = Currency.GetISOCurrency();

			if (shopISO.Equals(userISO, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}

			if (ExchangeRates.Controller.ConvertValue(shopPrice, shopISO, userISO, out calculatedPrice))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Vraci cenu prepocitanou do meny uzivatele
		/// </summary>
		public static bool CalculateUserPrice(decimal shopPrice, ExchangeRateTypes rateType, out decimal calculatedPrice)
		{
			// Unlike the overload above, this one has no same-currency shortcut: ConvertValue is
			// always called with the given rate type. On failure the price is reset to shopPrice.
			if (ExchangeRates.Controller.ConvertValue(shopPrice, Currency.GetShopISOCurrency(), Currency.GetISOCurrency(), rateType, out calculatedPrice))
			{
				return true;
			}
			else
			{
			    calculatedPrice = shopPrice;
				return false;
			}
		}

		#endregion User Prices

		#region Norm prices

		/// <summary> Metoda normalizuje ceny tzn. dopocita zaokrouhlene KURYZAMI,
		/// je jedno k predani ci zprava!
		/// </summary>
		public static void NormalizePrices(bool priceIncludesVAT, decimal price, decimal vatPCT, decimal uk, decimal k,
			out decimal priceInclVAT, out decimal priceExclVAT, out decimal vat,
			out decimal vatForeign)
		{
			// 740878 SR; 745998 CR
			string countryGroup = PortalController.Configuration.GetConfigurationValue("eShop", "ISLegislative", "745998,10");
			// An exact match on this ISLegislative value selects the SK routines. Any other value,
			// including the default, selects the CZ routines.
			if ("740878,10".Equals(countryGroup))
			{
				// k equal to one picks the plain routine. Any other k picks the Exact variant,
				// which divides the converted amounts by k.
				if (k == decimal.One)
					NormalizePricesSK(priceIncludesVAT, price, vatPCT, uk, out priceInclVAT, out priceExclVAT, out vat, out vatForeign);
				else
					NormalizePricesSKExact(priceIncludesVAT, price, vatPCT, uk, k, out priceInclVAT, out priceExclVAT, out vat, out vatForeign);
			}
			else
			{
				if (k == decimal.One)
					NormalizePricesCZ(priceIncludesVAT, price, vatPCT, uk, out priceInclVAT, out priceExclVAT, out vat, out vatForeign);
				else
					NormalizePricesCZExact(priceIncludesVAT, price, vatPCT, uk, k, out priceInclVAT, out priceExclVAT, out vat, out vatForeign);
			}
		}

		/// <summary>
		/// Prepocet já
		/// </summary>
		public static void NormalizePricesCZ(bool priceIncludesVAT, decimal price, decimal vatPCT, decimal uk,
			out decimal priceInclVAT, out decimal priceExclVAT, out decimal vat,
			out decimal vatForeign)
		{
			// vatForeign stays zero when uk is one. It is only filled when prices are converted by
			// uk.
			vatForeign = decimal.Zero;

			if (!priceIncludesVAT)
			{
				if (uk == decimal.One)
				{
					vat = Math.RoundEx(price * (vatPCT / 100), Math.RoundType.Round, "Min,Max,-2");
					priceExclVAT = Math.RoundEx(price, Math.RoundType.Round, "Min,Max,-2");
					// In the excl-VAT branch, priceInclVAT is the sum of the two rounded parts, so
					// incl = excl + VAT holds exactly.
					priceInclVAT = vat + priceExclVAT;
				}
				else
				{
					// vatForeign is VAT in the unconverted price and is rounded last. Example:
					// price 10, vatPCT 21, uk 25 gives vatForeign 2.10, vat 52.50, priceExclVAT
					// 250.00 and priceInclVAT 302.50.
					vatForeign = price * (vatPCT / 100);
					vat = Math.RoundEx(vatForeign * uk, Math.RoundType.Round, "Min,Max,-2");
					priceExclVAT = Math.RoundEx(price * uk, Math.RoundType.Round, "Min,Max,-2");
					priceInclVAT = vat + priceExclVAT;
					vatForeign = Math.RoundEx(vatForeign, Math.RoundType.Round, "Min,Max,-2");
				}
			}
			else
			{
				string vatRoundingPrec = ShopController.Settings.VATRoundingPrecision;
				// An empty precision setting falls back to "-2".
				if (string.IsNullOrEmpty(vatRoundingPrec))
					vatRoundingPrec = "-2";

				Math.RoundType roundingMethod = ShopController.Settings.VATRoundingMethod;

				if (uk == decimal.One)
				{
					price = Math.RoundEx(price, Math.RoundType.Round, "Min,Max,-2");
					// The net price is backed out of the gross price. For example, 121.00 at 21 %
					// gives 121 * 100 / 121 = 100.00, so vat is 21.00.
					decimal priceWithoutVAT = Math.RoundEx(price * 100 / (100 + vatPCT), Math.RoundType.Round, "Min,Max,-2");
					vat = Math.RoundEx(price - priceWithoutVAT, Math.RoundType.Round, "Min,Max," + vatRoundingPrec);
					priceInclVAT = price;
					// priceExclVAT is derived by subtraction, so the three outputs always
					// reconcile whatever precision the VAT was rounded to.
					priceExclVAT = price - vat;
				}
				else
				{
					price = Math.RoundEx(price, Math.RoundType.Round, "Min,Max,-2");

					decimal country1priceWithoutVAT = Math.RoundEx(price * 100 / (100 + vatPCT), Math.RoundType.Round, "Min,Max,-2");
					vatForeign = price - country1priceWithoutVAT;
					vatForeign = Math.RoundEx(vatForeign, Math.RoundType.Round, "Min,Max,-2");

					// The gross price is converted first and the VAT is then backed out of the
					// converted amount. vatForeign is computed separately from the unconverted
					// price.
					priceInclVAT = Math.RoundEx(price * uk, Math.RoundType.Round, "Min,Max,-2");
					country1priceWithoutVAT = Math.RoundEx(priceInclVAT * 100 / (100 + vatPCT), Math.RoundType.Round, "Min,Max,-2");
					vat = Math.RoundEx(priceInclVAT - country1priceWithoutVAT, Math.RoundType.Round, "Min,Max," + vatRoundingPrec);
					priceExclVAT = priceInclVAT - vat;
				}
			}
		}

		/// <summary>
		/// Prepocet já - EXACT
		/// </summary>
		public static void NormalizePricesCZExact(bool priceIncludesVAT, decimal price, decimal vatPCT, decimal uk, decimal k,
			out decimal priceInclVAT, out decimal priceExclVAT, out decimal vat,
			out decimal vatForeign)
		{
			vatForeign = decimal.Zero;

			if (!priceIncludesVAT)
			{
				if (uk == decimal.One && k == decimal.One)
				{
					vat = Math.RoundEx(price * (vatPCT / 100), Math.RoundType.Round, "Min,Max,-2");
					priceExclVAT = Math.RoundEx(price, Math.RoundType.Round, "Min,Max,-2");
					priceInclVAT = vat + priceExclVAT;
				}
				else
				{
					vatForeign = price * (vatPCT / 100);
					vat = Math.RoundEx(vatForeign * uk / k, Math.RoundType.Round, "Min,Max,-2");
					priceExclVAT = Math.RoundEx(price * uk / k, Math.RoundType.Round, "Min,Max,-2");
					priceInclVAT = vat + priceExclVAT;
					vatForeign = Math.RoundEx(vatForeign, Math.RoundType.Round, "Min,Max,-2");
				}
			}
			else
			{
				// An empty precision is not replaced here; M1492167_10 maps "" to "-2" itself.
				string vatRoundingPrec = ShopController.Settings.VATRoundingPrecision;
				Math.RoundType roundingMethod = ShopController.Settings.VATRoundingMethod;


				if (uk == decimal.One && k == decimal.One)
				{
					price = Math.RoundEx(price, Math.RoundType.Round, "Min,Max,-2");
					// The VAT share of a gross price, rounded to four places. At 21 %, 21 / 121 =
					// 0.17355… becomes 0.1736, so a gross 121.00 yields a raw VAT of 21.0056
					// before M1492167_10 rounds it.
					decimal cof = vatPCT / (100 + vatPCT);
					cof = SystemMath.Round(cof, 4);
					vat = price * cof;
					vat = M1492167_10(vat, vatRoundingPrec, roundingMethod);
					priceInclVAT = price;
					priceExclVAT = price - vat;
				}
				else
				{
					decimal cof = vatPCT / (100 + vatPCT);
					cof = SystemMath.Round(cof, 4);
					vatForeign = price * cof;
					vatForeign = Math.RoundEx(vatForeign, Math.RoundType.Round, "Min,Max,-2");

					// The converted gross price is price * uk / k. VAT is taken from it with the
					// same four-place coefficient, and priceExclVAT is the remainder.
					priceInclVAT = Math.RoundEx(price * uk / k, Math.RoundType.Round, "Min,Max,-2");
					vat = priceInclVAT * cof;
					vat = M1492167_10(vat, vatRoundingPrec, roundingMethod);
					priceExclVAT = priceInclVAT - vat;
				}
			}
		}

		/// <summary>
		/// Prepocet sk
		/// </summary>
		public static void NormalizePricesSK(bool priceIncludesVAT, decimal price, decimal vatPCT, decimal uk,
			out decimal priceInclVAT, out decimal priceExclVAT, out decimal vat,
			out decimal vatForeign)
		{
			vatForeign = decimal.Zero;

			Math.RoundType roundType = Math.RoundType.Round;

			string roundPrecision = "-2";


			// Each VAT amount is scaled by 10000, rounded to an integer with System.Math.Round
			// (banker's rounding on a decimal), and divided back. This fixes it to four decimal
			// places before the final RoundEx.
			decimal priceDivider = 10000;

			if (!priceIncludesVAT)
			{
				if (uk == decimal.One)
				{
					priceExclVAT = Math.RoundEx(price, roundType, "Min,Max," + roundPrecision);
					// Example: price 10, vatPCT 20 gives 10 * 20 * 10000 / 100 = 20000, then
					// 2.0000, so vat is 2 and priceInclVAT is 12.
					vat = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / 100) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceInclVAT = vat + priceExclVAT;
				}
				else
				{
					priceExclVAT = Math.RoundEx(price * uk, roundType, "Min,Max," + roundPrecision);
					vat = Math.RoundEx(SystemMath.Round(price * uk * vatPCT * priceDivider / 100) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceInclVAT = priceExclVAT + vat;
					vatForeign = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / 100) / priceDivider, roundType, "Min,Max,-2");
				}
			}
			else
			{
				if (uk == decimal.One)
				{
					priceInclVAT = Math.RoundEx(price, roundType, "Min,Max," + roundPrecision);
					// Example: a gross 12 at 20 % gives 12 * 20 * 10000 / 120 = 20000, so vat is 2
					// and priceExclVAT is 10.
					vat = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / (100 + vatPCT)) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceExclVAT = priceInclVAT - vat;
				}
				else
				{
					priceInclVAT = Math.RoundEx(price * uk, roundType, "Min,Max," + roundPrecision);
					vat = Math.RoundEx(SystemMath.Round(price * uk * vatPCT * priceDivider / (100 + vatPCT)) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceExclVAT = priceInclVAT - vat;
					// vatForeign is always computed from the unconverted price, so it stays in the
					// source currency.
					vatForeign = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / (100 + vatPCT)) / priceDivider, roundType, "Min,Max,-2");
				}
			}
		}

		/// <summary>
		/// Prepocet sk - EXACT
		/// </summary>
		public static void NormalizePricesSKExact(bool priceIncludesVAT, decimal price, decimal vatPCT, decimal uk, decimal k,
			out decimal priceInclVAT, out decimal priceExclVAT, out decimal vat,
			out decimal vatForeign)
		{
			vatForeign = decimal.Zero;

			Math.RoundType roundType = Math.RoundType.Round;

			string roundPrecision = "-2";


			decimal priceDivider = 10000;

			if (!priceIncludesVAT)
			{
				if (uk == decimal.One)
				{
					priceExclVAT = Math.RoundEx(price, roundType, "Min,Max," + roundPrecision);
					vat = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / 100) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceInclVAT = vat + priceExclVAT;
				}
				else
				{
					priceExclVAT = Math.RoundEx(price * uk / k, roundType, "Min,Max," + roundPrecision);
					// Same four-place scheme as NormalizePricesSK, with the converted amounts
					// divided by k after multiplying by uk.
					vat = Math.RoundEx(SystemMath.Round(price * uk * vatPCT * priceDivider / k / 100) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceInclVAT = priceExclVAT + vat;
					vatForeign = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / 100) / priceDivider, roundType, "Min,Max,-2");
				}
			}
			else
			{
				if (uk == decimal.One)
				{
					priceInclVAT = Math.RoundEx(price, roundType, "Min,Max," + roundPrecision);
					vat = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / (100 + vatPCT)) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceExclVAT = priceInclVAT - vat;
				}
				else
				{
					// Here the converted gross price is also fixed to four places before RoundEx,
					// unlike the non-exact SK routine.
					priceInclVAT = Math.RoundEx(SystemMath.Round(price * uk * priceDivider / k) / priceDivider, roundType, "Min,Max," + roundPrecision);
					vat = Math.RoundEx(SystemMath.Round(price * vatPCT * uk * priceDivider / k / (100 + vatPCT)) / priceDivider, roundType, "Min,Max," + roundPrecision);
					priceExclVAT = priceInclVAT - vat;
					vatForeign = Math.RoundEx(SystemMath.Round(price * vatPCT * priceDivider / (100 + vatPCT)) / priceDivider, roundType, "Min,Max,-2");
				}
			}
		}

		/// <summary>
		/// M1492167_10 - Pouziti metody zaokrhouhlovani RoundType pro Cesko
		/// (zatim pouzivano pro Ceskou Republiku)
		/// </summary>
		public static decimal M1492167_10(decimal amount, string precision, Math.RoundType rt)
		{
			decimal sign;
			bool use250 = false, use500 = false;
			bool useEuro = false, usePoland = false;
			// Special precision codes: "" becomes "-2"; "10", "11", "12" and "13" select the
			// dedicated step modes below. Every other value is passed to RoundEx as a precision.
			switch (precision)
			{
				case "":
					precision = "-2";
					break;
				case "10":
					use250 = true;
					break;
				case "11":
					useEuro = true;
					break;
				case "12":
					usePoland = true;
					break;
				case "13":
					use500 = true;
					break;
			}
			string rps = "Min,Max," + precision;
			// Rounding works on the magnitude and the sign is restored at the end, so negative
			// amounts round symmetrically. For example, -1.13 rounded down in quarter steps
			// becomes -1.00.
			sign = amount >= 0 ? decimal.One : decimal.MinusOne;
			if (sign < 0)
				amount = sign * amount;
			if (use250)
			{
				switch (rt)
				{
					case TELVINIA.Utils.Math.RoundType.Round:
						// In this mode RoundUp adds 0.24 and RoundDown subtracts 0.25 before a
						// banker's rounding to zero decimal places.
						amount = Math.RoundEx(amount, TELVINIA.Utils.Math.RoundType.BankersRound, "Min,Max,0");
						break;
					case TELVINIA.Utils.Math.RoundType.RoundUp:
						amount = Math.RoundEx(amount + (decimal)0.24, TELVINIA.Utils.Math.RoundType.BankersRound, "Min,Max,0");
						break;
					case TELVINIA.Utils.Math.RoundType.RoundDown:
						amount = Math.RoundEx(amount - (decimal)0.25, TELVINIA.Utils.Math.RoundType.BankersRound, "Min,Max,0");
						break;
				}
			}
			else if (useEuro)
			{
				switch (rt)
				{
					case TELVINIA.Utils.Math.RoundType.Round:
						// Rounds to quarter steps by scaling. RoundDown truncates the quotient, so
						// 1.13 / 0.25 = 4.52 truncates to 4, giving 1.00.
						amount = (decimal)0.25 * Math.RoundEx(amount / (decimal)0.25, rt, "Min,Max,0");
						break;
					case TELVINIA.Utils.Math.RoundType.RoundUp:
						amount = (decimal)0.25 * Math.RoundEx(amount / (decimal)0.25, rt, "Min,Max,0");
						break;
					case TELVINIA.Utils.Math.RoundType.RoundDown:
						amount = (decimal)0.25 * System.Math.Truncate(amount / (decimal)0.25);
						break;
				}
			}
			else if (usePoland)
			{
				switch (rt)
				{
					case TELVINIA.Utils.Math.RoundType.Round:
						// Same scheme in 0.05 steps. For example, RoundDown on 0.12 gives 0.12 /
						// 0.05 = 2.4, which truncates to 2, giving 0.10.
						amount = (decimal)0.05 * Math.RoundEx(amount / (decimal)0.05, rt, "Min,Max,0");
						break;
					case TELVINIA.Utils.Math.RoundType.RoundUp:
						amount = (decimal)0.05 * Math.RoundEx(amount / (decimal)0.05, rt, "Min,Max,0");
						break;
					case TELVINIA.Utils.Math.RoundType.RoundDown:
						amount = (decimal)0.05 * SystemMath.Truncate(amount / (decimal)0.05);
						break;
				}
			}
			else if (use500)
			{
				// Every amount up to 0.0749, zero included, becomes 0.05. Larger amounts get
				// banker's rounding at precision -1.
				if (amount <= (decimal)0.0749)
					amount = (decimal)0.05;
				else if (amount > (decimal)0.0749)
					amount = Math.RoundEx(amount, Math.RoundType.BankersRound, "Min,Max,-1");
			}
			else
			{
				amount = Math.RoundEx(amount, rt, rps);
			}
			if (sign < 0)
				amount = sign * amount;

			return amount;
		}

		#endregion Norm prices

		#region GetGlobalTemplateValue

		public static object GetGlobalTemplateValue(string prefix, string attributeName, out bool handled)
		{
			return GetGlobalTemplateValue(prefix, attributeName, null, out handled);
		}

		public static object GetGlobalTemplateValue(string prefix, string attributeName, TokenInfo tokenInfo, out bool handled)
		{
			// Only "global.Currency" and "global.ISOCurrency" are answered here, matched without
			// regard to case. Only Currency uses tokenInfo.
			handled = false;
			if (prefix.Equals("global", StringComparison.InvariantCultureIgnoreCase))
			{
				if (attributeName.Equals("Currency", StringComparison.InvariantCultureIgnoreCase))
				{
					handled = true;
					return Currency.GetCurrency(tokenInfo);
				}
				else if (attributeName.Equals("ISOCurrency", StringComparison.InvariantCultureIgnoreCase))
				{
					handled = true;
					return Currency.GetISOCurrency();
				}
			}
			// Every other prefix or attribute is handled by the portal, which sets handled itself.
			return PortalController.GetGlobalTemplateValue(prefix, attributeName, tokenInfo, out handled);
		}

		#endregion

		#region IShopController

		public static bool UserHasShopCurrency
		{
			get
			{
				// A null shop ISO code is treated as empty, so it matches only an empty user code.
				string shopISO = ShopController.Currency.GetShopISOCurrency() ?? "";
				string userISO = ShopController.Currency.GetISOCurrency();
				return shopISO.Equals(userISO, StringComparison.InvariantCultureIgnoreCase);
			}
		}

		/// <summary>
		/// The link builders forward directly to ShopUtils with the same arguments.
		/// </summary>
		public string CreateDetailLink(IQIGoods goods, IQIGoods representative = null)
		{
			return ShopUtils.CreateDetailLink(goods, representative);
		}

		public string CreateDetailLink(string goodsGroupsPath, string goodsName, string goodsIC, string goodsU)
		{
			return ShopUtils.CreateDetailLink(goodsGroupsPath, goodsName, goodsIC, goodsU);
		}

		public string CreateGroupLink(IGoodsGroup group, bool displayRoot = false)
		{
			return ShopUtils.CreateGroupLink(group, displayRoot);
		}

		#endregion IShopController
	}
}
