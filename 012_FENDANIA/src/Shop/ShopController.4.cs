/*
 * Holds the shop controller logic that covers listing preferences, module start-up, and the life
 * of an order. The goods list page size is cached per request ticket and kept per user in portal
 * persistence. Global event handlers clear shop caches after synchronization or configuration
 * start-up. An order is finished in two stages: the parameterless FinishOrder checks the user and
 * basket and collects order properties, then the overload converts the basket, raises the before
 * and after events, saves the order and empties the basket. Failures are recorded under the
 * OrderException category, and both finishing stages and the callers read that category to decide
 * what happened.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Events;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Mail;
using FENDANIA.Portal.Payments;

using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Globalization;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;

namespace FENDANIA.Shop
{
	public partial class ShopController:IShopController
	{
		public partial class GoodsList
		{
			#region Inner classes

			public partial class ViewSettings
			{
				/// <summary>
				/// Page size for this list, looked up first in the request ticket, then in the
				/// user's stored settings, then falling back to the default. When there is no
				/// ticket, the default is returned and nothing is cached.
				/// </summary>
				public int Records
				{
					get
					{
						int count = _defaultRecCount;

						var ticket = PortalController.GetTicket();
						if (ticket != null)
						{

							// The ticket caches the value under a key per list (TextID), so
							// persistence is read at most once per ticket.
							object ticketCount = ticket.Items["System.GoodsListRecords_"+TextID];
							if (ticketCount != null)
								count = (int)ticketCount;
							else
							{
								IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
								if (persistence != null)
								{
									// A stored value that is not numeric makes int.Parse throw out
									// of the getter.
									string pCount = persistence.Get("GoodsListRecords_"+TextID, null, PortalController.User.CurrentUserId);
									if (!string.IsNullOrEmpty(pCount))
										count = int.Parse(pCount);

									bool found=false;
									// Only a stored value that appears in RecordsList is kept. For
									// example, if 30 is stored and RecordsList is {10,20,50}, the
									// default is used. A value already cached in the ticket is not
									// checked again.
									foreach (var rec in RecordsList)
									{
										if (rec==count)
										{
											found=true;
											break;
										}
									}

									if (!found)
									{
										count = _defaultRecCount;
									}

								}
							}
							// The chosen value is cached even when persistence is absent, so later
							// reads in the same ticket skip the lookup.
							ticket.Items["System.GoodsListRecords_"+TextID] = count;
						}
						return count;
					}
					// The setter does not check RecordsList, so any value goes into the ticket and
					// persistence. If there is no ticket, nothing is stored at all, not even in
					// persistence.
					set
					{
						IInstanceTicket ticket = PortalController.GetTicket();
						if (ticket != null)
						{
							ticket.Items["System.GoodsListRecords_"+TextID] = value;

							IPortalPersistence persistence = PortalController.GetService<IPortalPersistence>();
							if (persistence != null)
							{
								persistence.Set("GoodsListRecords_"+TextID, null, PortalController.User.CurrentUserId, value.ToString());
							}
						}
					}
				}
			}

			#endregion
		}

		public static class Initialization
		{
			/// <summary>
			/// The flag is set only after all three registrations, so Init does nothing on calls
			/// after the first that completes.
			/// </summary>
			internal static volatile bool _initialized;

			public static void Init()
			{
				if (!_initialized)
				{
					PortalController.Events.AddGlobalHandler<ISyncStatusChangedEvent>(syncFinished);
					PortalController.Events.AddHandler<IConfigManagerInitializedEvent>(onConfigInitialized);
					TemplateHelper.AddGlobalTokenHandler(ShopTemplateTokenHandlers.ProcessTokenInfo);
					_initialized = true;
				}
			}

			private static void syncFinished(ISyncStatusChangedEvent syncEvent)
			{
				// Only a finished sync of measurement units clears the unit cache. Other syncs and
				// other statuses are ignored.
				if ("MeasurementUnit".Equals(syncEvent.SyncName) && syncEvent.ProcessStatus == (int)SyncProcessStatuses.Synchronized)
				{
					Goods._muCache=null;
				}
			}

			/// <summary>
			/// After configuration is loaded, the view list and the currency and unit caches are
			/// cleared so they are rebuilt from the new settings.
			/// </summary>
			private static void onConfigInitialized(IConfigManagerInitializedEvent appevent)
			{
				GoodsList.resetViewList();

				Currency._currency=null;
				Goods._muCache=null;
			}
		}

		public partial class Order
		{
			/// <summary>
			/// Basket property names copied into every finished order, in this order. Later steps
			/// overwrite the recipient fields and CustomData.
			/// </summary>
			private static string[]	_basketOrderProps;
			/// <summary>
			/// Cached, checked sort direction for GetUserOrders. It stays null until first use and
			/// is never reset here.
			/// </summary>
			private static volatile string _sortDir;
			private static Dictionary<string, string> _deliveryTypeMap;

			/// <summary>
			/// Registers the registration handler once per process. The static constructor runs
			/// before the first access to any Order member.
			/// </summary>
			static Order()
			{
				_basketOrderProps=new string[]
				{
					"Note","ExtendedNote",
					"CustomerOrderNumber","DeliveryDate",
					"CustomerName","CustomerFirstName","CustomerLastName","CustomerOrganizationName","CustomerEmail","CustomerPhone",
					"CustomerRegNumber","CustomerVATNumber",
					"CustomerStreet","CustomerCity","CustomerZIPCode","CustomerCountry","CustomerCountryIC","CustomerCountryU",
					"RecipientName","RecipientStreet","RecipientCity","RecipientZIPCode","RecipientCountry","RecipientCountryIC","RecipientCountryU",
					"CustomData"
				};
				_sortDir=null;

				PortalController.Events.AddGlobalHandler<IRegistrationSynchronizedEvent>(registrationSynchronized);

			}

			/// <summary>
			/// Empty on purpose: calling it runs the static constructor and so registers the
			/// handler.
			/// </summary>
			public static void Init()
			{
			}

			private static void registrationSynchronized(IRegistrationSynchronizedEvent appEvent)
			{
				IQIUser orgUser = appEvent.OrgUser as IQIUser;
				IQIUser newUser = appEvent.NewUser as IQIUser;

				// Orders move only when the ICU identity changed. For example, a user going from
				// IC 5/U 1 to IC 9/U 1 has all orders of 5/1 reassigned to 9/1.
				if (newUser.IC!=orgUser.IC || newUser.U!=orgUser.U)
				{
					MoveOrderToUser(orgUser.IC, orgUser.U, newUser.IC, newUser.U);
				}
			}

			#region static methods

			/// <summary>
			/// Builds the order properties from the current basket, user and selected services,
			/// then saves the order. It returns null on failure, with the error stored under
			/// OrderException.
			/// </summary>
			public static IOrder FinishOrder()
			{
				PortalController.ClearException(PortalExceptionCategories.OrderException);

				NameObjectCollection orderProps=new NameObjectCollection();
				// The rate is read outside the try block, so a failure here throws to the caller
				// instead of being recorded as an order exception.
				IQIExchangeRate rate=(IQIExchangeRate)ShopController.ExchangeRates.Controller.GetRate(
					Currency.GetISOCurrency(),
					Currency.GetShopISOCurrencyRecord());
				orderProps.Add("Currency",Currency.GetISOCurrency());
				orderProps.Add("AccountingRate",rate.ExchangeRate);
				orderProps.Add("AccountingRateCoef",rate.NumberTargetCurrUnits);
				orderProps.Add("PricesStated",(PortalController.Settings.ShopPricesInclVAT ? 1 : 0));

				IQIBasket basket=Basket.GetBasket() as IQIBasket;
				IQIShipmentService shippingSvc;
				IQIPaymentService paymentSvc;
				PaymentShipment.GetPaymentShipmentServices(out shippingSvc,out paymentSvc);

				IOrder result=null;
				try
				{
					// Unlike the overload, a missing right here throws a displayable message, so
					// the user is told why the order failed.
					if (!PortalController.Security.IsAccessible(OrderController.ORDER_COMPLETED_FNC))
					{
						throw new DisplayableException(PortalController.Globalization.GetText("Text.NoOrderRights","Nemáte oprávnění na dokončení objednávky."));
					}

					IQIUser user = PortalController.GetUser() as IQIUser;
					if (user==null)
						return null;

					if (user.Active==(int)UserActiveStates.Inactive)
					{
						throw new DisplayableException(PortalController.Globalization.GetText("Text.RegNotConfirmed","Vyčkejte do potvrzení Vaší registrace ze strany provozovatele."));
					}
					else if ((shippingSvc==null && EntityHelper.GetEntitiesCount<IShipmentMethod>()>0) ||
						(paymentSvc==null && EntityHelper.GetEntitiesCount<IPaymentMethod>()>0))
					{
						throw new DisplayableException(PortalController.Globalization.GetText("Text.ShipmentPaymentNotSel","Není vybrán způsob dopravy nebo úhrady."));
					}

					// For an anonymous buyer with only first and last names filled in,
					// CustomerName is composed. For example, "A", "B" and no organization give "A
					// B " with a trailing space.
					if (user.IsAnonymous && basket.IsPropertyEmpty("CustomerName") && !basket.IsPropertyEmpty("CustomerFirstName") && !basket.IsPropertyEmpty("CustomerLastName"))
					{
						basket.CustomerFirstName=RemoveNotAllowedCharacters(basket.CustomerFirstName);
						basket.CustomerLastName=RemoveNotAllowedCharacters(basket.CustomerLastName);

						basket.CustomerName=basket.CustomerFirstName+" "+basket.CustomerLastName+" "+basket.CustomerOrganizationName;
					}

					// An anonymous order needs at least a name, an email and a city.
					if (user.IsAnonymous && ((basket.IsPropertyEmpty("CustomerName") || basket.IsPropertyEmpty("CustomerEmail")) || basket.IsPropertyEmpty("CustomerCity")))
					{
						throw new DisplayableException(PortalController.Globalization.GetText("Text.InvalidOrderData","Pro anonymního uživatele chybějí vyplněné údaje o osobě kupujícího."));
					}

					for (int i=0;i<_basketOrderProps.Length;i++)
					{
						string key=_basketOrderProps[i];
						orderProps.Add(key,basket[key]);
					}
					if (shippingSvc!=null)
					{
						if (shippingSvc.ShipmentGoodsItem!=null)
						{
							// The shipment fee goods item is added to the basket with quantity
							// one, so it becomes an order line. It is removed again below if
							// finishing fails.
							Basket.AddOrUpdateBasketItems(new IGoods[]{shippingSvc.ShipmentGoodsItem},new decimal[]{Decimal.One});
						}
						orderProps.Add("ShipmentMethodIC",shippingSvc.ShipmentMethodIC);
						orderProps.Add("ShipmentMethodU",shippingSvc.ShipmentMethodU);
						orderProps.Add("ShipmentMethodName",shippingSvc.ShipmentMethodName);
					}

					// A chosen pickup location replaces the recipient address copied from the
					// basket above.
					if (basket.TransportLocationIC>0)
					{
						IQITransportLocation loc=basket.TransportLocation;
						orderProps["TransportLocationIC"]=loc.IC;
						orderProps["TransportLocationU"]=loc.U;
						orderProps["LocationName"]=loc.LocationName;
						orderProps["LocationCode"]=loc.LocationCode;
						orderProps["RecipientCity"]=loc.City;
						orderProps["RecipientStreet"]=loc.Street;
						orderProps["RecipientZIPCode"]=loc.ZIPCode;
						orderProps["RecipientCountry"]=loc.Country;
						orderProps["RecipientCountryIC"]=loc.CountryIC;
						orderProps["RecipientCountryU"]=loc.CountryU;
					}

					if (paymentSvc!=null)
					{
						if (paymentSvc.PaymentGoodsItem!=null)
						{
							Basket.AddOrUpdateBasketItems(new IGoods[]{paymentSvc.PaymentGoodsItem},new decimal[]{Decimal.One});
						}
						orderProps.Add("PaymentMethodIC",paymentSvc.PaymentMethodIC);
						orderProps.Add("PaymentMethodU",paymentSvc.PaymentMethodU);
						orderProps.Add("PaymentMethodName",paymentSvc.PaymentMethodName);
					}

					if (basket.CustomData!=null)
					{
						orderProps["CustomData"]=basket.CustomData;
					}

					// The shop order number is drawn from the database sequence before saving, so
					// a failed save still uses up a number.
					orderProps["ShopOrderNumber"]=CreateShopOrderNumber();
					result=FinishOrder(orderProps,true);
				}
				catch (Exception exc)
				{
					PortalController.Logging.LogException(exc);
					PortalController.SetException(PortalExceptionCategories.OrderException,exc);
				}

				// Cleanup runs only when an order exception is recorded. A null result without an
				// exception, such as a cancel by an event handler, leaves the service items in the
				// basket.
				if (result==null && PortalController.GetException(PortalExceptionCategories.OrderException)!=null)
				{
					try
					{
						if (shippingSvc!=null && shippingSvc.ShipmentGoodsItem!=null)
							basket.RemoveItem(shippingSvc.ShipmentGoodsItem);
						if (paymentSvc!=null && paymentSvc.PaymentGoodsItem!=null)
							basket.RemoveItem(paymentSvc.PaymentGoodsItem);
					}
					catch (Exception)
					{
						// tohle je OK
					}
				}

				return result;
			}

			/// <summary>
			/// Converts the basket into an order from the given properties and, when save is true,
			/// raises the before event, saves, and raises completion. Missing rights return null
			/// silently.
			/// </summary>
			public static IOrder FinishOrder(NameObjectCollection orderProperties, bool save)
			{
				IQIOrder result=null;
				try
				{
					if (!PortalController.Security.HasAccessRights(OrderController.ORDER_COMPLETED_FNC, AccessTypes.Execute) || !PortalController.Security.CheckAllowedFunction(OrderController.ORDER_COMPLETED_FNC))
						return null;

					IOrder completedOrder=PortalController.GetService<IOrder>();
					if (completedOrder!=null)
					{
						PortalController.ClearException(PortalExceptionCategories.OrderException);
						// Errors from the conversion are recorded by the service under
						// OrderException rather than thrown, so they are checked right after.
						result=completedOrder.BasketToOrder(orderProperties) as IQIOrder;
						if (save)
						{
							// When saving, a conversion error is only logged and then cleared, so
							// it does not stop the save. Without saving, it stays and skips the
							// completion block below.
							if (PortalController.GetException(PortalExceptionCategories.OrderException)!=null)
							{
								PortalController.Logging.LogException(PortalController.GetException(),"FinishOrder");
							}

							PortalController.ClearException(PortalExceptionCategories.OrderException);
							IBeforeOrderCompletedEvent beforeOrderCompletedEvent=new BeforeOrderCompletedEvent(null, PortalController.GetTicket(), result);
							PortalController.Events.Invoke<IBeforeOrderCompletedEvent>(beforeOrderCompletedEvent);
							// Any handler can cancel. The order is then not saved and null is
							// returned, with the basket left untouched.
							if (beforeOrderCompletedEvent.Cancel)
								return null;

							EntityHelper.SaveEntity(result);
							PortalController.ClearException(PortalExceptionCategories.OrderException);
						}
						if (PortalController.GetException(PortalExceptionCategories.OrderException)==null)
						{
							bool onlinePaym=false;
							// Only unpaid orders can wait for online payment. For those, the
							// completed event is left for the payment flow to raise.
							if (result.PaymentStatus==(int)PaymentStatuses.NotPayed)
							{
								onlinePaym=IsOnlinePayment(result);
							}
							if (!onlinePaym)
								PortalController.Events.Invoke<IOrderCompletedEvent>(new OrderCompletedEvent(null, PortalController.GetTicket(), result));

							IBasket basket=Basket.GetBasket();
							// With KeepDeliveryData true, only the items are removed and the
							// customer and delivery data stay in the basket. Otherwise the whole
							// basket is cleared.
							if (TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("Basket","KeepDeliveryData")))
								basket.RemoveAllItems();
							else
								basket.Clear();
						}
					}
				}
				catch (Exception exc)
				{
					IUser user=PortalController.GetUser();
					PortalController.Logging.LogException(exc,"FinishOrder",user!=null?user.Login:null);
					PortalController.SetException(PortalExceptionCategories.OrderException,exc);
					result=null;
				}

				return result;
			}

			/// <summary>
			/// Returns a payment number built from the database counter. For example, counter 42
			/// with prefix "7" gives "07" + "00000042" = "0700000042". An empty prefix gives "00",
			/// and prefixes of two or more characters are used unchanged.
			/// </summary>
			public static string CreatePaymentNumber()
			{
				string result=null;
				using (SqlCommand cmd=new SqlCommand("qi_CreateOrderNumber"))
				{
					cmd.CommandType=CommandType.StoredProcedure;
					using (SqlHelper sqlHelper=new SqlHelper(PortalController.Settings.ConnectionString))
					{
						// The scalar is cast straight to int. "D8" pads to eight digits but does
						// not cut longer numbers.
						result=((int)sqlHelper.ExecSqlScalar(cmd)).ToString("D8");

						string prefix=PortalController.Configuration.GetConfigurationValue("eShop","PaymentNumberPrefix");
						if (string.IsNullOrEmpty(prefix))
							prefix="00";
						else if (prefix.Length==1)
							prefix="0"+prefix;
						result=prefix+result;
					}
				}
				return result;
			}

			public static int CreateShopOrderNumber()
			{
				int result=0;
				using (SqlCommand cmd=new SqlCommand("qi_CreateShopOrderNumber"))
				{
					cmd.CommandType=CommandType.StoredProcedure;
					using (SqlHelper sqlHelper=new SqlHelper(PortalController.Settings.ConnectionString))
					{
						result=(int)sqlHelper.ExecSqlScalar(cmd);
					}
				}
				return result;
			}

			/// <summary>
			/// Builds a new condition on each read: the order is not in NotAccepted state, and it
			/// has a payment number, an empty payment number, or a paid or refunded status.
			/// </summary>
			public static Condition PaymentStatusCondition
			{
				get
				{
					Condition condOrder=new SqlCondition("OrderStatus",(int)OrderStatuses.NotAccepted,ComparsionOperator.NotEquals);
					Condition condTransStatus=new SqlCondition("PaymentNumber",null,ComparsionOperator.IsNotNull)
						.Or("PaymentNumber","",ComparsionOperator.Equals)
						.Or("PaymentStatus",(int)PaymentStatuses.Payed,ComparsionOperator.Equals)
						.Or("PaymentStatus",(int)PaymentStatuses.Refunded,ComparsionOperator.Equals);
					return condOrder.And(condTransStatus);
				}
			}

			/// <summary>
			/// Returns one page of the current user's orders, newest first by default. It returns
			/// null when no user service exists, and a page size of zero or less means all orders.
			/// </summary>
			public static IOrder[] GetUserOrders(int pageNumber, int pageSize, Condition subCondition=null)
			{
				IUser user=PortalController.GetService<IUser>();
				if (user==null)
				{
					return null;
				}

				if (!(pageSize>0))
					pageSize=Int32.MaxValue;
				Condition loginCond;
				IQIUser quser=user as IQIUser;
				if (quser!=null)
				{
					loginCond=PortalUtils.AddICUCondition("LoginIC","LoginU",quser);

					// For users with organization access, the organization factory gives the
					// orders of the whole organization. That path does not use the configured sort
					// direction.
					if (quser.OrganizationIC>0 && quser.OrganizationU>0 && (int)(UserOrganizationAccess)quser.OrganizationAccess>0)
					{
						IEntityFactory factory=EntityHelper.GetEntityFactory<IOrder>();
						if (factory is IQIOrderEntityFactory)
						{
							IEnumerable<IQIOrder> orgOrders=(factory as IQIOrderEntityFactory).GetOrdersByOrganization(quser.OrganizationIC,quser.OrganizationU,pageNumber,pageSize,subCondition);
							return orgOrders==null ? null : orgOrders.Cast<IOrder>().ToArray();
						}
					}
				}
				else
				{
					loginCond=new SqlEntityCondition("InternalID",user.InternalID,ComparsionOperator.Equals);
				}

				// The direction is read from configuration once and then cached. An invalid value
				// is logged and replaced by DESC, and because DESC is cached the warning is logged
				// only once.
				string sortDir=_sortDir;
				if (sortDir==null)
				{
					sortDir=PortalController.Configuration.GetConfigurationValue("OrderList","SortDirection","DESC").ToUpperInvariant();
					if (sortDir!="ASC" && sortDir!="DESC")
					{
						PortalController.Logging.LogItem(LogItemTypes.Warning,"GetUserOrders",null,"Invalid configuration OrderList.SortDirection value:"+sortDir);
						sortDir="DESC";
					}
					_sortDir=sortDir;
				}

				Condition filter=subCondition==null ? loginCond : loginCond.And(subCondition);

				IOrder[] result=EntityHelper.GetEntitiesOnPage<IOrder>(filter,"RegistrationDate "+sortDir,pageNumber,pageSize);
				return result;
			}

			/// <summary>
			/// Counts with the same filters as GetUserOrders, so the totals match its pages. It
			/// returns 0 without a user.
			/// </summary>
			public static int GetUserOrdersCount(Condition subCondition=null)
			{
				IUser user=PortalController.GetService<IUser>();
				if (user==null)
				{
					return 0;
				}

				Condition loginCond;
				IQIUser quser=user as IQIUser;
				if (quser!=null)
				{
					loginCond=PortalUtils.AddICUCondition("LoginIC","LoginU",quser);

					if (quser.OrganizationIC>0 && quser.OrganizationU>0 && (int)(UserOrganizationAccess)quser.OrganizationAccess>0)
					{
						IEntityFactory factory=EntityHelper.GetEntityFactory<IOrder>();
						if (factory is IQIOrderEntityFactory)
							return (factory as IQIOrderEntityFactory).GetOrdersCountByOrganization(quser.OrganizationIC,quser.OrganizationU,subCondition);
					}
				}
				else
				{
					loginCond=new SqlEntityCondition("InternalID",user.InternalID,ComparsionOperator.Equals);
				}
				Condition filter=subCondition==null ? loginCond : loginCond.And(subCondition);

				int result=EntityHelper.GetEntitiesCount<IOrder>(filter);
				return result;
			}

			/// <summary>
			/// Returns every item of the given order, with no paging limit.
			/// </summary>
			public static IOrderItem[] GetOrderItemsList(object orderId)
			{
				Condition filter=new SqlEntityCondition("OrderInternalID",orderId,ComparsionOperator.Equals);
				IOrderItem[] result=EntityHelper.GetEntities<IOrderItem>(filter,null, Int32.MaxValue);
				return result;
			}

			public static bool CheckUserAccessToOrder(IOrder order)
			{
				return CheckUserAccessToOrder(PortalController.User.CurrentUser,order);
			}

			/// <summary>
			/// Decides access in order: an active QI user, then owning the order, then sharing the
			/// owner's organization when organization access is not None. A null user means the
			/// current user.
			/// </summary>
			public static bool CheckUserAccessToOrder(IUser user, IOrder order)
			{
				if (user==null)
					user=PortalController.User.CurrentUser;

				IQIUser quser=user as IQIUser;
				if (quser==null) return false;

				if (quser.Active==(int)UserActiveStates.Inactive) return false;
				
				IQIOrder qorder=order as IQIOrder;
				if (qorder==null) return false;

				if (qorder.LoginIC==quser.IC && qorder.LoginU==quser.U) return true;

				UserOrganizationAccess orgAccess=(UserOrganizationAccess)quser.OrganizationAccess;
				if (orgAccess==UserOrganizationAccess.None)
				{
					return false;
				}

				// The owner is loaded only after the cheaper checks fail. A missing owner denies
				// access.
				IQIUser oUser=PortalController.Entity.GetEntityByICU<IUser>(qorder.LoginIC, qorder.LoginU) as IQIUser;
				if (oUser==null) return false;

				return (quser.OrganizationIC==oUser.OrganizationIC && quser.OrganizationU==oUser.OrganizationU);
			}

			/// <summary>
			/// Reassigns all orders of one login to another and saves them by InternalID. It does
			/// nothing when none are found.
			/// </summary>
			public static void MoveOrderToUser(long fromLoginIC, int fromLoginU, long toLoginIC, int toLoginU)
			{
				Condition cond=PortalUtils.AddICUCondition("LoginIC", "LoginU", fromLoginIC, fromLoginU);
				IQIOrder[] orders=EntityHelper.GetEntities<IQIOrder>(cond);
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(orders))
				{
					foreach (IQIOrder order in orders)
					{
						order["LoginIC"]=toLoginIC;
						order["LoginU"]=toLoginU;
					}
					EntityHelper.SaveEntities(orders, "InternalID");
				}
			}

			/// <summary>
			/// Reverses a placed order: it restores its items and chosen services into the user's
			/// basket, marks the order cancelled, and mails the customer if a template exists.
			/// Orders already cancelled (negative status) are skipped.
			/// </summary>
			public static void CancelOrderAndPutToBasketAgain(IQIOrder order)
			{
				if (order==null || order.OrderStatus<0) return;

				IUser orderUser=PortalController.Entity.GetEntityByICU<IUser>(order.LoginIC, order.LoginU);
				if (orderUser==null) return;
				// An anonymous owner's basket lives only in the request ticket, so there is
				// nothing to restore into without one.
				if (orderUser.IsAnonymous && PortalController.GetTicket()==null) return;

				long paymId=order.PaymentMethodIC;
				int paymVersion=order.PaymentMethodU;
				string paymName=order.PaymentMethodName;
				long shipId=order.ShipmentMethodIC;
				int shipVersion=order.ShipmentMethodU;
				string shipName=order.ShipmentMethodName;
				long paymSvcGoodsIC=0;
				long shipmentSvcGoodsIC=0;
				int paymSvcGoodsVersion=0;
				int shipmentSvcGoodsVersion=0;
				// The fee goods lines are found by goods type. If several lines have the same
				// type, the last one wins.
				foreach (IOrderItem itm in order.Items)
				{
					IQIOrderItem qitm=itm as IQIOrderItem;
					if (qitm!=null)
					{
						if (qitm.GoodsType==(int)OrderItemGoodsType.Shipment)
						{
							shipmentSvcGoodsIC=qitm.GoodsIC;
							shipmentSvcGoodsVersion=qitm.GoodsU;
						}
						else if (qitm.GoodsType==(int)OrderItemGoodsType.Payment)
						{
							paymSvcGoodsIC=qitm.GoodsIC;
							paymSvcGoodsVersion=qitm.GoodsU;
						}
					}
				}
				// A service record is matched on both the method version and the fee goods
				// version, so a changed method gives null and its discount falls back to 0.
				Condition cond=new SqlEntityCondition("ShipmentMethodIC",shipId).And("ShipmentMethodU", shipVersion, ComparsionOperator.Equals).And("GoodsIC", shipmentSvcGoodsIC, ComparsionOperator.Equals).And("GoodsU", shipmentSvcGoodsVersion, ComparsionOperator.Equals);
				IQIShipmentService shipSvc=EntityHelper.GetEntity<IQIShipmentService>(cond);
				cond=new SqlEntityCondition("PaymentMethodIC",paymId).And("PaymentMethodU", paymVersion, ComparsionOperator.Equals).And("GoodsIC", paymSvcGoodsIC, ComparsionOperator.Equals).And("GoodsU", paymSvcGoodsVersion, ComparsionOperator.Equals);
				IQIPaymentService paymSvc=EntityHelper.GetEntity<IQIPaymentService>(cond);

				IQIBasket basket=Basket.GetBasket() as IQIBasket;
				if (basket==null)
				{
					basket=new QIBasket(order.LoginIC,order.LoginU);
				}
				else
				{
					IQIUser bUser=basket.User as IQIUser;
					// The current basket is reused only if it belongs to the order's owner.
					// Otherwise a new basket is built for that login.
					if (bUser==null || !bUser.Equals(order.LoginIC,order.LoginU))
						basket=new QIBasket(order.LoginIC,order.LoginU);
				}

				order.OrderToBasket(basket);

				basket["System.PaymentSvc"]=paymSvc;
				basket.PaymentMethodIC=paymId;
				basket.PaymentMethodU=paymVersion;
				basket.PaymentMethodName=paymName;
				basket.PaymentOrderDiscountPct=paymSvc!=null ? paymSvc.PaymentMethod.PaymentOrderDiscountPct : 0;

				basket["System.ShipmentSvc"]=shipSvc;
				basket.ShipmentMethodIC=shipId;
				basket.ShipmentMethodU=shipVersion;
				basket.ShipmentMethodName=shipName;
				basket.ShipmentOrderDiscountPct=shipSvc!=null ? shipSvc.ShipmentMethod.ShipmentOrderDiscountPct : 0;

				// Cancelling negates a positive status, for example 3 becomes -3, so the guard at
				// the top rejects a second call. NotAccepted maps to CancelledByUser instead.
				if (order.OrderStatus==(int)OrderStatuses.NotAccepted)
					order["OrderStatus"]=(int)OrderStatuses.CancelledByUser;
				else if (order.OrderStatus>0)
					order["OrderStatus"]=-order.OrderStatus;

				if (order.PaymentStatus==(int)PaymentStatuses.NotAllowed)
					order["ProcessStatus"]=(int)ProcessStatuses.Completed;
				else
					order["ProcessStatus"]=(int)ProcessStatuses.Registered;

				// Clearing the last sync call date lets the changed order be picked up by the next
				// synchronization.
				order["SyncLastCallDate"]=null;

				EntityHelper.UpdateEntity(order);

				string tplPath=PortalController.Settings.GetModuleDirectory(FunctionModule.Shop);
				// The mail is sent only if the template is present. Errors while mailing are
				// logged and do not undo the status update above.
				TemplateHelper t=new TemplateHelper(null, tplPath, "PaymentNotCompletedMail.htm",null,null,null);
				if (t.GetTemplateInfo()!=null)
				{
					try
					{
						t.AddEntity("User",orderUser);
						t.AddEntity("Basket",basket);
						t.AddEntity("Order",order);
						string mailBody=t.ProcessAsHtml();
						
						string mailAddress=order.CustomerEmail;
						// The address given on the order comes first. The owner's account email is
						// the fallback.
						if (string.IsNullOrEmpty(mailAddress))
						{
							mailAddress=EntityHelper.GetEntityProperty<string>(orderUser, "Email");
						}

						if (!string.IsNullOrEmpty(mailBody) && !string.IsNullOrEmpty(mailAddress))
						{
							string subject=PortalController.Globalization.GetText("Text.PaymentNotCompleted", "On-line platba neproběhla úspěšně.");
							IMailController cntr=PortalController.Mail.Controller;
							cntr.SendMail(cntr.Settings.SenderAddress,mailAddress,subject,mailBody,true,false);
						}
					}
					catch(Exception exc)
					{
						PortalController.Logging.LogException(exc,"OrderMovedToBasket",order.InternalID.ToString());
					}
				}
			}

			/// <summary>
			/// Returns false when no online payment controller is configured.
			/// </summary>
			public static bool IsOnlinePayment(IQIOrder order)
			{
				IOnlinePaymentController onlinePaymCntr=PaymentShipment.OnlinePaymentController;
				return onlinePaymCntr!=null && onlinePaymCntr.IsOnlinePaymentSelected(order);
			}
			#endregion
		}
	}
}
