/*
 * Keeps the basket's transport location, given as an IC/U pair, and copies it into per-user portal
 * persistence so it can be rebuilt when the basket holds none. It also loads shipment and payment
 * methods, services and their relations through a cache-then-database pattern. It checks goods
 * IC/U pairs against payment services and asks the online payment service about payment methods.
 * All members are static. Callers reach the basket through ShopController.Basket and reach
 * services through PortalController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Data;
using Newtonsoft.Json;
using FENDANIA.Portal;
using System.Web;
using System.Web.UI;
using Newtonsoft.Json.Linq;

namespace FENDANIA.Shop
{
	public partial class ShopController : IShopController
	{
		public static partial class PaymentShipment
		{
			/// <summary>
			/// Sets IC and U on the basket first, then mirrors them for the current user under
			/// "TransportLocationICU" as "ic,u". For example, ic 15 and u 2 store "15,2". An ic of
			/// 0 removes the entry instead. With no persistence service registered, only the basket
			/// changes.
			/// </summary>
			public static void SetTransportLocation(long ic, int u)
			{
				IQIBasket basket = ShopController.Basket.GetBasket() as IQIBasket;
				FENDANIA.Portal.IPortalPersistence persistence = FENDANIA.Portal.PortalController.GetService<FENDANIA.Portal.IPortalPersistence>();

				basket.TransportLocationIC = ic;
				basket.TransportLocationU = u;

				if (ic == 0)
				{
					if (persistence == null) return;
					persistence.Remove("TransportLocationICU", null, FENDANIA.Portal.PortalController.User.CurrentUserId);
				}
				else
				{
					if (persistence == null) return;
					persistence.Set("TransportLocationICU", null, FENDANIA.Portal.PortalController.User.CurrentUserId, string.Format("{0},{1}", ic, u));
				}
			}

			/// <summary>
			/// A positive IC on the basket wins, and the entity is loaded by IC/U. Otherwise a new
			/// unsaved entity is filled from persistence: the stored "ic,u" pair plus each name in
			/// TransportLocationNames that has a value. It returns null when nothing is stored or
			/// when persistence is unavailable.
			/// </summary>
			public static IQITransportLocation GetTansportLocation(IQIBasket basket = null)
			{
				if (basket == null) basket = ShopController.Basket.GetBasket() as IQIBasket;

				FENDANIA.Portal.IPortalPersistence persistence = FENDANIA.Portal.PortalController.GetService<FENDANIA.Portal.IPortalPersistence>();

				if (basket.TransportLocationIC > 0)
				{
					return FENDANIA.Portal.PortalController.Entity.GetEntityByICU<IQITransportLocation>(basket.TransportLocationIC, basket.TransportLocationU);
				}
				else if (persistence != null)
				{
					var tl = FENDANIA.Portal.EntityHelper.CreateNewEntity<IQITransportLocation>();
					// Stays true only while no stored value has been found, so one found value is
					// enough to return the rebuilt entity.
					bool result = true;
					string tlkey = persistence.Get("TransportLocationICU", null, FENDANIA.Portal.PortalController.User.CurrentUserId);
					if (!string.IsNullOrEmpty(tlkey))
					{
						long tic = 0;
						int tu = 0;
						PortalUtils.SplitICU(tlkey, out tic, out tu);
						tl.IC = tic;
						tl.U = tu;
						result = false;
					}
					foreach (string name in TransportLocationNames)
					{
						string value = persistence.Get(name, null, FENDANIA.Portal.PortalController.User.CurrentUserId);
						if (!string.IsNullOrEmpty(value))
						{
							// The field set on the entity is the persisted name with its first 17
							// characters dropped.
							tl[name.Substring(17)] = value;
							result = false;
						}
					}
					return result ? null : tl;
				}
				else
				{
					return null;
				}
			}

			/// <summary>
			/// Only the lowercase fields are written to JSON; Method and Service stay server-side
			/// because of JsonIgnore.
			/// </summary>
			public class PaymentDef
			{
				public string id;
				public string dataId;
				public string text;
				public string price;
				public string currency;
				[JsonIgnore]
				public IQIPaymentMethod Method;
				[JsonIgnore]
				public IQIPaymentService Service;
			}

			/// <summary>
			/// The payments array goes to JSON, while PaymentsIds, Method and Service are excluded
			/// by JsonIgnore.
			/// </summary>
			public class ShipmentDef
			{
				public string id;
				public string dataId;
				public string text;
				public string price;
				public string currency;
				public string tpId;
				public int[] payments;
				[JsonIgnore]
				public string[] PaymentsIds;
				[JsonIgnore]
				public IQIShipmentMethod Method;
				[JsonIgnore]
				public IQIShipmentService Service;
			}

			/// <summary>
			/// Reads "QIShop.ShipmentMethods" from the portal cache. When the value is absent or
			/// empty, it loads all methods ordered by "Order", with Int32.MaxValue as the limit,
			/// and caches them at Normal priority. With no cache service, every call queries the
			/// entities.
			/// </summary>
			public static IShipmentMethod[] GetAllShipmentMethods()
			{
				var cache = PortalController.GetCache();
				var methods = cache?.GetCachedItemValue("QIShop.ShipmentMethods") as IShipmentMethod[];
				if (Tools.IsNullOrEmpty(methods))
				{
					methods = EntityHelper.GetEntities<IShipmentMethod>(null, "Order", Int32.MaxValue);
					if (cache != null)
					{
						cache.Add(new CacheItem("QIShop.ShipmentMethods", methods, CacheItemPriority.Normal));
					}
				}
				return methods;
			}

			/// <summary>
			/// Same cache-or-load pattern under "QIShop.ShipmentServices", using GetEntities with
			/// its default arguments.
			/// </summary>
			public static IQIShipmentService[] GetAllShipmentServices()
			{
				var cache = PortalController.GetCache();
				var services = cache?.GetCachedItemValue("QIShop.ShipmentServices") as IQIShipmentService[];
				if (Tools.IsNullOrEmpty(services))
				{
					services = EntityHelper.GetEntities<IQIShipmentService>();
					if (cache != null)
					{
						cache.Add(new CacheItem("QIShop.ShipmentServices", services, CacheItemPriority.Normal));
					}
				}
				return services;
			}

			/// <summary>
			/// Same pattern as shipment methods, keyed "QIShop.PaymentMethods" and ordered by
			/// "Order".
			/// </summary>
			public static IPaymentMethod[] GetAllPaymentMethods()
			{
				var cache = PortalController.GetCache();
				var methods = cache?.GetCachedItemValue("QIShop.PaymentMethods") as IPaymentMethod[];
				if (Tools.IsNullOrEmpty(methods))
				{
					methods = EntityHelper.GetEntities<IPaymentMethod>(null, "Order", Int32.MaxValue);
					if (cache != null)
					{
						cache.Add(new CacheItem("QIShop.PaymentMethods", methods, CacheItemPriority.Normal));
					}
				}
				return methods;
			}

			public static IQIPaymentService[] GetAllPaymentServices()
			{
				var cache = PortalController.GetCache();
				var services = cache?.GetCachedItemValue("QIShop.PaymentServices") as IQIPaymentService[];
				if (Tools.IsNullOrEmpty(services))
				{
					services = EntityHelper.GetEntities<IQIPaymentService>();
					if (cache != null)
					{
						cache.Add(new CacheItem("QIShop.PaymentServices", services, CacheItemPriority.Normal));
					}
				}
				return services;
			}

			/// <summary>
			/// Loads every relation with no filter and no ordering, then caches it under
			/// "QIShop.RelatedPaymentShipmentMethods".
			/// </summary>
			private static IQIRelatedPaymentShipmentMethod[] getAllRelatedPaymentShipmentMethods()
			{
				var cache = PortalController.GetCache();
				var related = cache?.GetCachedItemValue("QIShop.RelatedPaymentShipmentMethods") as IQIRelatedPaymentShipmentMethod[];
				if (Tools.IsNullOrEmpty(related))
				{
					related = EntityHelper.GetEntities<IQIRelatedPaymentShipmentMethod>(null, null, Int32.MaxValue);
					if (cache != null)
					{
						cache.Add(new CacheItem("QIShop.RelatedPaymentShipmentMethods", related,
							CacheItemPriority.Normal));
					}
				}
				return related;
			}

			/// <summary>
			/// Returns the price unchanged when the shop currency record equals the ISO currency,
			/// compared ignoring case. Otherwise it converts with the default exchange-rate type
			/// and returns zero if the conversion fails.
			/// </summary>
			private static decimal userToAccountingShopPrice(decimal shopPrice)
			{
				string currency = Currency.GetShopISOCurrencyRecord();
				string accCurrency = Currency.GetISOCurrency();

				if (currency.Equals(accCurrency, StringComparison.InvariantCultureIgnoreCase))
				{
					return shopPrice;
				}
				else
				{
					decimal accPrice;
					if (ExchangeRates.Controller.ConvertValue(shopPrice, accCurrency, currency, ExchangeRateTypes.DefaultForCurrency, out accPrice))
					{
						return accPrice;
					}
					else
					{
						return decimal.Zero;
					}
				}
			}

			public static bool IsPayment(IQIGoods goods)
			{
				return IsPayment(goods.IC, goods.U);
			}

			/// <summary>
			/// True when any payment service's PaymentGoodsItem matches the IC/U pair. A null
			/// service array gives false through the null-conditional call.
			/// </summary>
			public static bool IsPayment(long ic, int u)
			{
				var payments = GetAllPaymentServices();
				return
					payments?.FirstOrDefault(x => x.PaymentGoodsItem.Equals(ic, u)) != null;
			}

			public static bool IsShipment(IQIGoods goods)
			{
				return IsShipment(goods.IC, goods.U);
			}

			public static bool IsShipment(long ic, int u)
			{
				var payments = GetAllPaymentServices();
				return
					payments?.FirstOrDefault(x => x.PaymentGoodsItem.Equals(ic, u)) != null;
			}

			public static bool IsPaymentOrShipment(IQIGoods goods)
			{
				return IsPaymentOrShipment(goods.IC, goods.U);
			}

			/// <summary>
			/// Short-circuits, so the second check runs only when the first is false.
			/// </summary>
			public static bool IsPaymentOrShipment(long ic, int u)
			{
				return IsPayment(ic, u) || IsShipment(ic, u);
			}

			/// <summary>
			/// Each IsOnlinePayment overload returns false when no IOnlinePaymentController service
			/// is registered.
			/// </summary>
			public static bool IsOnlinePayment(IQIPaymentMethod paymentMethod)
			{
				var ctrl = OnlinePaymentController;
				return ctrl?.IsOnlinePaymentSelected(paymentMethod) ?? false;
			}

			public static bool IsOnlinePayment(IQIPaymentService paymentService)
			{
				var ctrl = OnlinePaymentController;
				return ctrl?.IsOnlinePaymentSelected(paymentService) ?? false;
			}

			public static bool IsOnlinePayment(long paymentMethodIC, int paymentMethodU)
			{
				var ctrl = OnlinePaymentController;
				return ctrl?.IsOnlinePaymentSelected(paymentMethodIC, paymentMethodU) ?? false;
			}

			/// <summary>
			/// Resolved from PortalController on every access rather than stored.
			/// </summary>
			public static FENDANIA.Portal.Payments.IOnlinePaymentController OnlinePaymentController
			{
				get
				{
					return PortalController.GetService<FENDANIA.Portal.Payments.IOnlinePaymentController>();
				}
			}
		}

		/// <summary>
		/// Anonymous, Person and Organization use distinct bit values 1, 2 and 4, and Any is 0.
		/// </summary>
		public enum AllowedLoginType
		{
			Any = 0,

			Anonymous = 1,

			Person = 2,

			Organization = 4,
		}
	}
}
