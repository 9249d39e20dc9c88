/*
 * Works out the price a user sees for goods, for one item or a batch. It starts from the goods'
 * basic price and swaps in a promotion, recommended, dealer, quantity or organization price when
 * the requested price type and the user allow it. Both GetPrice overloads first resolve the user:
 * from a thread data slot on the feed thread, otherwise the current portal user, otherwise
 * anonymous. They then fetch price rows through findGoodsOrganizationPrices and pass each item to
 * processGoodsPrice, which walks those rows and then applies the organization's individual
 * discount percentage. Price rows are cached on each goods object under a per-user key from
 * getCacheKey, so later calls for the same user skip the queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.Threading;

using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;

using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using System.Linq;

namespace FENDANIA.Shop
{
	public class QIGoodsPriceProvider : GoodsPriceProvider, IQIGoodsPriceProvider
	{
		/// <summary>
		/// Dealer category pairs used when the user or organization gives none: dealer, person,
		/// anonymous and new-user. Only the dealer pair has initializers; the constructor copies it
		/// into the other three before reading their own settings.
		/// </summary>
		long _defaultPersonIC, _defaultDealerIC = 85635;
		int _defaultPersonU, _defaultDealerU = 10;
		long _defaultAnonymousIC, _defaultDefaultIC;
		int _defaultAnonymousU, _defaultDefaultU;

		/// <summary>
		/// The order of steps matters. The dealer pair is read first, then copied into the person,
		/// anonymous and new-user pairs, and only then are their own keys read. So any key that is
		/// missing or does not parse falls back to the dealer value, which in turn falls back to
		/// the field initializers.
		/// </summary>
		public QIGoodsPriceProvider()
		{
			long longValue;
			int intValue;

			if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "DefaultDealerIC"), out longValue)) _defaultDealerIC = longValue;
			if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "DefaultDealerU"), out intValue)) _defaultDealerU = intValue;

			_defaultAnonymousIC = _defaultPersonIC = _defaultDefaultIC = _defaultDealerIC;
			_defaultAnonymousU = _defaultPersonU = _defaultDefaultU = _defaultDealerU;

			if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "PersonDealerIC"), out longValue)) _defaultPersonIC = longValue;
			if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "PersonDealerU"), out intValue)) _defaultPersonU = intValue;

			if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "AnonymousDealerIC"), out longValue)) _defaultAnonymousIC = longValue;
			if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "AnonymousDealerU"), out intValue)) _defaultAnonymousU = intValue;

			if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "NewUserDealerIC"), out longValue)) _defaultDefaultIC = longValue;
			if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "NewUserDealerU"), out intValue)) _defaultDefaultU = intValue;
		}


		/// <summary>
		/// Hook through which prices pass before they are stored in a GoodsPriceInfo; a subclass
		/// can override it to round, and here the price is returned unchanged.
		/// </summary>
		protected virtual decimal roundPrice(decimal price)
		{
			return price;
		}


		public override GoodsPriceInfo GetPrice(PriceType requiredPriceType, IGoods goods, decimal quantity, IUser user)
		{
			// A null goods gives null, not a basic-price result.
			if (goods == null) return null;

			bool isDiscount = (goods.GoodsType == (int)GoodsTypes.Discount);
			// Discount goods start with the numeric price type 95 instead of Basic. Because of
			// that, a request for Basic on such goods differs from the initial type, so the lookup
			// below still runs.
			PriceType basicPriceType = isDiscount ? (PriceType)95 : PriceType.Basic;

			GoodsPriceInfo goodsPriceInfo = new GoodsPriceInfo(
				roundPrice(goods.BasicPriceExclVAT),
				roundPrice(goods.BasicPriceInclVAT),
				(decimal)goods.VATPct,
				basicPriceType);

			IQIOrganization organization = null;



			// On the thread with this name, the user in the named data slot replaces whatever user
			// was passed in, even a non-null one, and anonymous is used when the slot is empty.
			if (Thread.CurrentThread.Name == "QIPortal.SystemThread.XmlFeed")
			{//v případě pro do XML a EET se ve vlákně nastaví přihlášený uživatel
				var systemThreadSlot = Thread.GetNamedDataSlot("QIPortal.SystemThread.XmlFeed.User");
				user = Thread.GetData(systemThreadSlot) as IUser;
				if (user == null)
					user = PortalController.User.AnonymousUser;
			}
			else
			{
				// The organization is taken here only when the user came from
				// PortalController.GetUser and is a QIUser; every other path leaves it null so
				// that getOrganization resolves it below.
				if (user == null)
				{
					user = PortalController.GetUser();
					if (user is QIUser)
						organization = (user as QIUser).Organization;
				}
				if (user == null)
					user = PortalController.User.AnonymousUser;
			}




			if (organization == null)
				organization = getOrganization(user);

			if (user != null)
			{
				IGoodsOrganizationPrice[] goodsOrganizationPrices = null;

				// Price rows are only fetched when the requested type differs from the initial one
				// (Basic, or 95 for discount goods). Otherwise goodsOrganizationPrices stays null
				// and processGoodsPrice works from the goods' own prices.
				if (requiredPriceType != goodsPriceInfo.PriceType)
				{
					IEntityFactory goodsOrganizationPriceEntityFactory = EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>();
					if (goodsOrganizationPriceEntityFactory != null)
					{
						goodsOrganizationPrices = findGoodsOrganizationPrices(goodsOrganizationPriceEntityFactory, goods, user, organization);
					}
				}

				processGoodsPrice(requiredPriceType, user, goods, quantity, goodsOrganizationPrices, goodsPriceInfo, organization);

			}

			// A specific request that the resolved price cannot satisfy gives null. For example, a
			// request for Dealer when only the basic price applies returns null, while a request
			// for Any always returns the result.
			if (requiredPriceType != goodsPriceInfo.PriceType && requiredPriceType != PriceType.Any)
				return null;

			// hack - nemusime vsude prototypovat IDiscountShipment, postacuje vyviset to tady
			// .. ale je to topouc
			if (isDiscount)
			{
				goodsPriceInfo.PriceType = (PriceType)95;
			}

			return goodsPriceInfo;
		}

		/// <summary>
		/// Resets the info to the basic price and then applies a promotion or recommended price
		/// when one is asked for. If the requested type is still not met, it walks the price rows,
		/// which arrive sorted ascending by PriceType. Within the loop, PriceType.Any is used as a
		/// marker meaning the current row did not apply. Finally it applies the organization's
		/// individual discount and always calls RecalculateGoodsPriceInfo.
		/// </summary>
		private void processGoodsPrice(
			PriceType requiredPriceType,
			IUser user, 
			IGoods goods, 
			decimal quantity,
			IGoodsOrganizationPrice[] goodsOrganizationPrices,
			GoodsPriceInfo goodsPriceInfo,
			IQIOrganization organization)
		{
			long idealDealerIC;
			int idealDealerU;
			GetDealerICU(user, out idealDealerIC, out idealDealerU);

			goodsPriceInfo.PriceExclVAT = roundPrice(goods.BasicPriceExclVAT);
			goodsPriceInfo.PriceInclVAT = roundPrice(goods.BasicPriceInclVAT);
			goodsPriceInfo.PriceType = PriceType.Basic;

			if (requiredPriceType == PriceType.Promotion)
			{
				goodsPriceInfo.PriceExclVAT = roundPrice(goods.PromotionPriceExclVAT);
				goodsPriceInfo.PriceInclVAT = roundPrice(goods.PromotionPriceInclVAT);
				goodsPriceInfo.PriceType = requiredPriceType;
			}

			// Recommended prices exist only on IQIGoods; for other goods a Recommended request
			// leaves the basic price, and the row walk below runs.
			if (requiredPriceType == PriceType.Recommended && goods is IQIGoods)
			{
				goodsPriceInfo.PriceExclVAT = roundPrice((goods as IQIGoods).RecommendedPriceExclVAT);
				goodsPriceInfo.PriceInclVAT = roundPrice((goods as IQIGoods).RecommendedPriceInclVAT);
				goodsPriceInfo.PriceType = requiredPriceType;
			}

			// Only false when Basic was requested, or Promotion, or Recommended on IQIGoods; in
			// those cases the row walk is skipped.
			if (requiredPriceType != goodsPriceInfo.PriceType)
			{
				if (!Tools.IsNullOrEmpty(goodsOrganizationPrices))
				{
					decimal dealerPriceExclVAT = decimal.MinValue;
					decimal dealerPriceInclVAT = 0;
					int lasttype = 0;

					foreach (IGoodsOrganizationPrice price in goodsOrganizationPrices)
					{
						// Rows for other goods are skipped, which matters when a batch query
						// returned rows for several goods.
						if (!isSameGoods(goods, price))
						{
							continue;
						}

						decimal quantityFrom = price.QuantityFrom;
						decimal quantityTo = price.QuantityTo;
						// An empty bound means open-ended, so a row with no QuantityTo covers
						// every quantity from QuantityFrom up.
						if (price.IsPropertyEmpty("QuantityFrom")) quantityFrom = decimal.MinValue;
						if (price.IsPropertyEmpty("QuantityTo")) quantityTo = decimal.MaxValue;

						// Each applicable row first overwrites the info with its own price and
						// type, and lasttype records the type of the last row examined, including
						// the one a break stops on.
						lasttype = price.PriceType;
						goodsPriceInfo.PriceExclVAT = roundPrice(price.PriceExclVAT);
						goodsPriceInfo.PriceInclVAT = roundPrice(price.PriceInclVAT);
						goodsPriceInfo.PriceType = (PriceType)price.PriceType;

						// For a specific request, the first row of that type wins; otherwise the
						// info holds whatever row came last, and the check after
						// processGoodsPrice's caller rejects it.
						if (requiredPriceType != PriceType.Any)
						{
							if (requiredPriceType == goodsPriceInfo.PriceType)
							{
								break;
							}
							continue;
						}

						// With Any requested, the promotion price wins as soon as a row
						// numerically above Promotion is reached, provided the goods have a
						// promotion price.
						if (!goods.IsPropertyEmpty("PromotionPriceExclVAT") && price.PriceType > (int)PriceType.Promotion)
						{
							goodsPriceInfo.PriceExclVAT = roundPrice(goods.PromotionPriceExclVAT);
							goodsPriceInfo.PriceInclVAT = roundPrice(goods.PromotionPriceInclVAT);
							goodsPriceInfo.PriceType = PriceType.Promotion;

							break;
						}

						// An organization row ends the walk and keeps its price.
						if ((price.PriceType == (int)PriceType.RelatedOrganization || price.PriceType == (int)PriceType.NotRelatedOrganization) &&
							(requiredPriceType == PriceType.Any || requiredPriceType == PriceType.RelatedOrganization || requiredPriceType == PriceType.NotRelatedOrganization))
						{
							break;
						}
						else
							if (price.PriceType == (int)PriceType.Dealer)
						{
							// A Dealer row counts only if its category equals the user's category
							// from GetDealerICU. A matching row is remembered but does not stop
							// the loop, so later rows still get their chance.
							IQIGoodsDealerPrice goodsDealerPrice = price as IQIGoodsDealerPrice;
							if (goodsDealerPrice != null && idealDealerIC == goodsDealerPrice.DealerCategoryIC && idealDealerU == goodsDealerPrice.DealerCategoryU)
							{
								dealerPriceExclVAT = goodsPriceInfo.PriceExclVAT;
								dealerPriceInclVAT = goodsPriceInfo.PriceInclVAT;
							}
							else
								goodsPriceInfo.PriceType = PriceType.Any;
						}
						else
							if (price.PriceType == (int)PriceType.Quantity)
						{
							// Quantity row example: QuantityFrom 10, QuantityTo empty, and
							// quantity 12 gives 12 >= 10 and 12 <= decimal.MaxValue, so the row's
							// price is kept.
							if (quantity >= quantityFrom &&
								quantity <= quantityTo)
							{
								break;
							}
							else
								goodsPriceInfo.PriceType = PriceType.Any;
						}
					}

					// A remembered dealer price replaces the result if the walk ended with no
					// applying row (Any). It also replaces it if the last row was a Quantity row
					// and the dealer price is lower. For example, a dealer price of 90 beats a
					// quantity price of 95.
					if (dealerPriceExclVAT > decimal.MinValue && 
						(
							(lasttype == (int)PriceType.Quantity && dealerPriceExclVAT < goodsPriceInfo.PriceExclVAT) || 
							goodsPriceInfo.PriceType == PriceType.Any))
					{
						goodsPriceInfo.PriceExclVAT = roundPrice(dealerPriceExclVAT);
						goodsPriceInfo.PriceInclVAT = roundPrice(dealerPriceInclVAT);
						goodsPriceInfo.PriceType = PriceType.Dealer;
					}
				}
				// For Any, a walk that found nothing usable falls back to the basic price. A
				// result equal to the basic price then yields to the promotion price when one is
				// set.
				if (requiredPriceType == PriceType.Any)
				{
					if (goodsPriceInfo.PriceType == PriceType.Any)
					{
						goodsPriceInfo.PriceExclVAT = roundPrice(goods.BasicPriceExclVAT);
						goodsPriceInfo.PriceInclVAT = roundPrice(goods.BasicPriceInclVAT);
						goodsPriceInfo.PriceType = PriceType.Basic;
					}
					if (goodsPriceInfo.PriceExclVAT == goods.BasicPriceExclVAT && !goods.IsPropertyEmpty("PromotionPriceExclVAT"))
					{
						goodsPriceInfo.PriceExclVAT = roundPrice(goods.PromotionPriceExclVAT);
						goodsPriceInfo.PriceInclVAT = roundPrice(goods.PromotionPriceInclVAT);
						goodsPriceInfo.PriceType = PriceType.Promotion;
					}
				}
			}

			// The individual discount applies only with an organization, and only to goods of type
			// below 100 that are neither VoucherShipment nor a payment or shipment item.
			if (organization != null && goods.GoodsType != (int)GoodsTypes.VoucherShipment && goods.GoodsType < 100 && !ShopController.PaymentShipment.IsPaymentOrShipment(goods as IQIGoods))
			{
				decimal indDiscountPct = 0;

				// The percentage is chosen by the final price type; Recommended, Any and the other
				// types keep 0 and so get no discount.
				switch ((PriceType)goodsPriceInfo.PriceType)
				{
					case PriceType.Promotion:
						indDiscountPct = organization.IndDiscountPctPromotion;
						break;
					case PriceType.Basic:
						indDiscountPct = organization.IndDiscountPctBasic;
						break;
					case PriceType.Dealer:
					case PriceType.Quantity:
						indDiscountPct = organization.IndDiscountPctDealer;
						break;
					case PriceType.RelatedOrganization:
						indDiscountPct = organization.IndDiscountPctOrgFixed;
						break;
					case PriceType.NotRelatedOrganization:
						indDiscountPct = organization.IndDiscountPctOrgPromotion;
						break;
				}

				if (indDiscountPct != 0)
				{
					this.CalculateIndividualDiscount(goodsPriceInfo, indDiscountPct);
				}
			}

			ShopController.Goods.RecalculateGoodsPriceInfo(goodsPriceInfo);
		}

		/// <summary>
		/// Copies the info's prices into locals, adjusts them through the ref overload, and writes
		/// both back; a zero percentage changes nothing.
		/// </summary>
		public void CalculateIndividualDiscount(GoodsPriceInfo goodsPriceInfo, decimal indDiscount)
		{
			if (indDiscount != 0)
			{
				decimal priceExclVAT = goodsPriceInfo.PriceExclVAT;
				decimal priceInclVAT = goodsPriceInfo.PriceInclVAT;

				CalculateIndividualDiscount(ref priceExclVAT, ref priceInclVAT, indDiscount);

				goodsPriceInfo.PriceExclVAT = priceExclVAT;
				goodsPriceInfo.PriceInclVAT = priceInclVAT;
			}
		}


		public void CalculateIndividualDiscount(ref decimal priceExclVAT, ref decimal priceInclVAT, decimal indDiscount)
		{
			if (indDiscount != 0)
			{
				// The factor is 1 + pct/100 for a positive price and 1 - pct/100 for zero or a
				// negative price, so a negative value always moves toward zero. For example, price
				// 200 with -10 gives 200 × 0.9 = 180, and price -50 with -10 gives -50 × 1.1 =
				// -55.
				decimal planned_price_indiscount_pct = priceExclVAT > 0 ? 1 + indDiscount / 100 : 1 - indDiscount / 100;
				decimal vatpct_indiscount_pct = priceInclVAT > 0 ? 1 + indDiscount / 100 : 1 - indDiscount / 100;

				priceExclVAT = roundPrice(priceExclVAT * planned_price_indiscount_pct);
				priceInclVAT = roundPrice(priceInclVAT * vatpct_indiscount_pct);
			}
		}


		/// <summary>
		/// quantities must line up by index with goodsList.
		/// </summary>
		public override GoodsPriceInfo[] GetPrice(PriceType requiredPriceType, IList<IGoods> goodsList, IList<decimal> quantities, IUser user)
		{
			if (goodsList == null || goodsList.Count == 0) return null;

			List<GoodsPriceInfo> goodsPriceInfos = new List<GoodsPriceInfo>(goodsList.Count);

			for (int i = 0; i < goodsList.Count; i++)
			{
				goodsPriceInfos.Add(
					new GoodsPriceInfo(
						roundPrice(goodsList[i].BasicPriceExclVAT),
						roundPrice(goodsList[i].BasicPriceInclVAT),
						(decimal)goodsList[i].VATPct,
						PriceType.Basic)
					);
			}

			// Every info starts as Basic, so a Basic request returns the basic prices at once, one
			// per goods and in input order, with no lookup.
			if (requiredPriceType == goodsPriceInfos[0].PriceType)
				return goodsPriceInfos.ToArray();

			IQIOrganization organization;
			if (Thread.CurrentThread.Name == "QIPortal.SystemThread.XmlFeed")
			{//v případě pro do XML a EET se ve vlákně nastaví přihlášený uživatel
				var systemThreadSlot = Thread.GetNamedDataSlot("QIPortal.SystemThread.XmlFeed.User");
				user = Thread.GetData(systemThreadSlot) as IUser;
				if (user == null)
					user = PortalController.User.AnonymousUser;
			}
			else
			{
				if (user == null)
				{
					// Unlike the single-goods overload, the user here comes from GetService<IUser>
					// and the organization always comes from getOrganization.
					user = PortalController.GetService<IUser>();
				}
				if (user == null)
					user = PortalController.User.AnonymousUser;
			}


			organization = getOrganization(user);

			if (user != null)
			{
				IEntityFactory entityFactory = EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>();
				if (entityFactory != null)
				{
					string cacheKey = getCacheKey(user, organization);
					IGoodsOrganizationPrice[] prices;
					IList<IGoods> goodsLookup = new List<IGoods>();

					// Goods that already hold cached rows for this user are priced at once; the
					// rest are gathered so that one batched query serves them all.
					for (int i = 0; i < goodsList.Count; i++)
					{
						IGoods goods = goodsList[i];
						prices = goods[cacheKey] as IGoodsOrganizationPrice[];
						if (prices != null)
						{
							processGoodsPrice(requiredPriceType, user, goods, quantities[i], prices, goodsPriceInfos[i], organization);
						}
						else
						{
							goodsLookup.Add(goods);
						}
					}

					if (goodsLookup.Count > 0)
					{
						IGoodsOrganizationPrice[] goodsOrganizationPrices = findGoodsOrganizationPrices(entityFactory, goodsLookup, user, organization);
						List<IGoodsOrganizationPrice> foundGoodsPrices = new List<IGoodsOrganizationPrice>();

						for (int i = 0; i < goodsLookup.Count; i++)
						{
							IGoods goods = goodsLookup[i];
							// The batched result holds rows for every looked-up goods, so each
							// goods takes only its own rows by isSameGoods. An empty array is also
							// cached, so the next call for that goods skips the query.
							foundGoodsPrices.Clear();

							if (!Tools.IsNullOrEmpty(goodsOrganizationPrices))
							{
								for (int j = 0; j < goodsOrganizationPrices.Length; j++)
								{
									IGoodsOrganizationPrice goodsOrganizationPrice = goodsOrganizationPrices[j];
									if (isSameGoods(goods, goodsOrganizationPrice))
										foundGoodsPrices.Add(goodsOrganizationPrice);
								}
							}

							prices = foundGoodsPrices.ToArray();
							goods[cacheKey] = prices;
							// IndexOf maps back to the position in the caller's list; if the same
							// goods object appears twice, the first position is used.
							int goodsIndex = goodsList.IndexOf(goods);

							processGoodsPrice(requiredPriceType, user, goods, quantities[goodsIndex], prices, goodsPriceInfos[goodsIndex], organization);
						}
					}
				}
			}

			if (requiredPriceType != PriceType.Any)
			{
				// Goods whose result does not match a specific request are removed, walking
				// backwards so that RemoveAt does not shift unvisited items. The returned array
				// can then be shorter than goodsList, with positions no longer matching it.
				for (int i = goodsPriceInfos.Count - 1; i >= 0; i--)
				{
					GoodsPriceInfo goodsPriceInfo = goodsPriceInfos[i];
					if (goodsPriceInfo.PriceType != requiredPriceType)
						goodsPriceInfos.RemoveAt(i);
				}
			}

			return goodsPriceInfos.ToArray();
		}

		/// <summary>
		/// Resolves the user and takes the organization from an IQIUser. It passes them to
		/// getAllPrices and runs the result through RecalculateGoodsPriceInfo.
		/// </summary>
		public override GoodsPriceInfo[] GetAllPrices(PriceType requiredPriceType, IGoods goods, IUser user)
		{
			if (user == null)
				user = PortalController.GetUser();

			IOrganization organization = null;

			IQIUser qiUser = user as IQIUser;
			if (qiUser != null)
				organization = qiUser.Organization;

			if (user == null)
				user = PortalController.User.AnonymousUser;

			return
				ShopController.Goods.RecalculateGoodsPriceInfo(
					getAllPrices(requiredPriceType, goods, user, organization));
		}


		/// <summary>
		/// Picks the dealer category pair for a user. Anonymous users with no organization or
		/// person get the anonymous pair, and LoginType 2 gets the new-user pair. An organization
		/// whose DealerCategoryU is positive supplies its own pair. Otherwise a user with a person
		/// gets the person pair, and one without gets the dealer pair.
		/// </summary>
		public void GetDealerICU(IUser user, out long dealerIC, out int dealerU)
		{
			IQIUser qiUser = user as IQIUser;
			if (user == null)
			{
				dealerIC = _defaultAnonymousIC;
				dealerU = _defaultAnonymousU;
			}
			else
			{
				IQIOrganization organization = qiUser.Organization;
				IQIPerson person = qiUser.Person;

				dealerIC = person == null ? _defaultDealerIC : _defaultPersonIC;
				dealerU = person == null ? _defaultDealerU : _defaultPersonU;

				if (user.IsAnonymous && organization == null && person == null)
				{
					dealerIC = _defaultAnonymousIC;
					dealerU = _defaultAnonymousU;
				}
				else if (user.LoginType == 2)
				{
					dealerIC = _defaultDefaultIC;
					dealerU = _defaultDefaultU;
				}
				else
					if (organization != null && organization.DealerCategoryU > 0)
				{
					dealerIC = organization.DealerCategoryIC;
					dealerU = organization.DealerCategoryU;
				}
			}
		}

		/// <summary>
		/// The key is per user: by IC,U for FENDANIA objects, or by InternalID otherwise. Without a
		/// user it is just the base name, shared by all callers. Cached rows therefore stay
		/// separate for different users.
		/// </summary>
		string getCacheKey(IUser user, IOrganization organization)
		{
			string cacheKey = "System.OrganizationPrices";
			IEntity entity = user;
			if (entity != null)
			{
				IQIObjectBase qiObject = entity as IQIObjectBase;
				if (qiObject != null)
				{
					// String.Intern makes equal keys share one string instance; IC 5 and U 10 give
					// "System.OrganizationPrices_5,10".
					cacheKey += String.Intern(String.Format("_{0},{1}", qiObject.IC, qiObject.U));
				}
				else
				{
					cacheKey += String.Intern(String.Format("_{0}", entity.InternalID.ToString()));
				}
			}
			return cacheKey;
		}

		protected override IGoodsOrganizationPrice[] findGoodsOrganizationPrices(IEntityFactory entityFactory, IGoods goods, IUser user, IOrganization organization)
		{
			if (goods == null) return null;

			string cacheKey = getCacheKey(user, organization);
			IGoodsOrganizationPrice[] prices = goods[cacheKey] as IGoodsOrganizationPrice[];
			// A cache hit returns at once, including a cached empty array, which callers treat
			// like null through IsNullOrEmpty.
			if (prices != null) return prices;

			if (goods is IQIEntity)
			{
				IQIEntity qiGoods = goods as IQIEntity;
				IQIUser qiUser = user as IQIUser;
				List<IGoodsOrganizationPrice> goodsOrganizationPrices = new List<IGoodsOrganizationPrice>();

				Condition goodsCondition = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", qiGoods.IC, qiGoods.U);
				long dealerIC;
				int dealerU;
				GetDealerICU(user, out dealerIC, out dealerU);

				// Dealer rows match the user's category from GetDealerICU or have no category at
				// all.
				Condition dealerCondition =
					PortalUtils.AddICUCondition("DealerCategoryIC", "DealerCategoryU", dealerIC, dealerU).Or("DealerCategoryIC", null, ComparsionOperator.IsNull);
				IGoodsDealerPrice[] goodsDealerPrices =
					EntityHelper.GetEntities<IGoodsDealerPrice>(goodsCondition.And(dealerCondition), "PriceType", Int32.MaxValue);
				if (!Tools.IsNullOrEmpty(goodsDealerPrices))
				{
					goodsOrganizationPrices.AddRange(goodsDealerPrices);
				}

				Condition organizationCondition;
				// A user with an organization gets that organization's rows plus rows without one.
				// A user without one gets only rows that have no organization and PriceType 2.
				if (qiUser.OrganizationIC != 0)
				{
					organizationCondition =
						PortalUtils.AddICUCondition("OrganizationIC", "OrganizationU", qiUser.OrganizationIC, qiUser.OrganizationU).Or("OrganizationIC", null, ComparsionOperator.IsNull);
				}
				else
				{
					organizationCondition =
						new SqlEntityCondition("OrganizationIC", null, ComparsionOperator.IsNull).And("PriceType", 2, ComparsionOperator.Equal);
				}

				goodsCondition = goodsCondition.And(organizationCondition);
				if (entityFactory == null)
				{
					entityFactory = EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>();
				}

				IGoodsOrganizationPrice[] goodsPrices = entityFactory.GetEntities<IGoodsOrganizationPrice>(goodsCondition, "PriceType", Int32.MaxValue)?.ToArray();
				if (goodsPrices != null)
				{
					goodsOrganizationPrices.AddRange(goodsPrices);
				}

				if (goodsOrganizationPrices.Count > 0)
				{
					// Both result sets are merged and sorted ascending by PriceType, the order
					// processGoodsPrice's walk relies on.
					goodsOrganizationPrices.Sort((price1, price2) => price1.PriceType.CompareTo(price2.PriceType));

					prices = goodsOrganizationPrices.ToArray();
					goods[cacheKey] = prices;
				}
				else
				{
					// No rows caches an empty array for this user but returns null to this caller.
					goods[cacheKey] = new GoodsOrganizationPrice[] { };
					prices = null;
				}
			}
			else
			{
				prices = base.findGoodsOrganizationPrices(entityFactory, goods, user, organization);
			}

			return prices;
		}

		/// <summary>
		/// Returns the merged rows of all goods in the list, sorted by PriceType, or null if there
		/// are none. Callers split the rows per goods with isSameGoods.
		/// </summary>
		protected override IGoodsOrganizationPrice[] findGoodsOrganizationPrices(IEntityFactory entityFactory, IList<IGoods> goodsList, IUser user, IOrganization organization)
		{

			List<IGoodsOrganizationPrice> goodsOrganizationPrices = new List<IGoodsOrganizationPrice>();
			string cacheKey = getCacheKey(user, organization);
			IGoodsOrganizationPrice[] prices;

			IList<IGoods> goodsList2 = new List<IGoods>(goodsList);

			// Goods with cached rows add those rows and are dropped from the copy; walking
			// backwards keeps RemoveAt from skipping items.
			for (int i = goodsList2.Count - 1; i >= 0; i--)
			{
				IGoods goods = goodsList2[i];
				prices = goods[cacheKey] as IGoodsOrganizationPrice[];
				if (prices != null)
				{
					goodsOrganizationPrices.AddRange(prices);
					goodsList2.RemoveAt(i);
				}
			}

			if (goodsList2.Count > 0)
			{
				// Only the first item's type decides whether the FENDANIA query or the base lookup
				// handles the whole remaining list.
				IQIEntity qiGoods = goodsList2[0] as IQIEntity;
				if (qiGoods == null)
				{
					return base.findGoodsOrganizationPrices(entityFactory, goodsList2, user, organization);
				}
				else
				{
					IQIUser qiUser = user as IQIUser;
					IQIOrganization qiOrganization = organization as IQIOrganization;
					IQIPerson qiPerson = qiUser.Person;

					Condition goodsCondition;
					if (goodsList2.Count == 1)
					{
						goodsCondition = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", qiGoods);
					}
					else
					{
						List<IQIObjectBase> list = goodsList2.Cast<IQIObjectBase>().ToList();
						goodsCondition = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", list);
					}

					// Mirrors GetDealerICU, except that the organization's category is used when
					// DealerCategoryIC is positive.
					long dealerIC = qiPerson != null ? _defaultPersonIC : _defaultDealerIC;
					int dealerU = qiPerson != null ? _defaultPersonU : _defaultDealerU;

					if (user.IsAnonymous && qiOrganization == null && qiPerson == null)
					{
						dealerIC = _defaultAnonymousIC;
						dealerU = _defaultAnonymousU;
					}
					else
					if (user.LoginType == 2)
					{
						dealerIC = _defaultDefaultIC;
						dealerU = _defaultDefaultU;
					}
					else if (qiOrganization != null && qiOrganization.DealerCategoryIC > 0)
					{
						dealerIC = qiOrganization.DealerCategoryIC;
						dealerU = qiOrganization.DealerCategoryU;
					}

					Condition dealerCondition =
						PortalUtils.AddICUCondition("DealerCategoryIC", "DealerCategoryU", dealerIC, dealerU).Or("DealerCategoryIC", null, ComparsionOperator.IsNull);
					IGoodsDealerPrice[] goodsDealerPrices =
						EntityHelper.GetEntities<IGoodsDealerPrice>(goodsCondition.And(dealerCondition), "PriceType", Int32.MaxValue);
					if (!Tools.IsNullOrEmpty(goodsDealerPrices))
					{
						goodsOrganizationPrices.AddRange(goodsDealerPrices);
					}

					Condition organizationCondition;
					if (qiUser.OrganizationIC != 0)
					{
						organizationCondition =
							PortalUtils.AddICUCondition("OrganizationIC", "OrganizationU", qiUser.OrganizationIC, qiUser.OrganizationU).Or("OrganizationIC", null, ComparsionOperator.IsNull);
					}
					else
					{
						organizationCondition =
							new SqlEntityCondition("OrganizationIC", null, ComparsionOperator.IsNull).And("PriceType", 2, ComparsionOperator.Equal);
					}

					goodsCondition = goodsCondition.And(organizationCondition);

					IGoodsOrganizationPrice[] goodsPrices = entityFactory.GetEntities<IGoodsOrganizationPrice>(goodsCondition, "PriceType", Int32.MaxValue)?.ToArray();
					if (goodsPrices != null)
					{
						goodsOrganizationPrices.AddRange(goodsPrices);
					}

					for (int i = 1; i < goodsList2.Count; i++)
					{
						qiGoods = goodsList2[i] as IQIGoods;

						List<IGoodsOrganizationPrice> orderedGoodsOrganizationPrices = goodsOrganizationPrices.FindAll(x => qiGoods.Equals((x as IQIGoodsReference).GoodsIC, (x as IQIGoodsReference).GoodsU));
						orderedGoodsOrganizationPrices.Sort((price1, price2) => price1.PriceType.CompareTo(price2.PriceType));

						qiGoods[cacheKey] = orderedGoodsOrganizationPrices;
					}
				}
			}

			// The result mixes rows of every goods, sorted by PriceType; an empty result gives
			// null.
			if (goodsOrganizationPrices.Count > 0)
			{
				goodsOrganizationPrices.Sort((price1, price2) => price1.PriceType.CompareTo(price2.PriceType));

				prices = goodsOrganizationPrices.ToArray();
			}
			else
			{
				prices = null;
			}

			return prices;
		}

		/// <summary>
		/// For FENDANIA goods with a FENDANIA reference, the match is by GoodsIC and GoodsU. If
		/// either side is not a FENDANIA type, the base comparison decides.
		/// </summary>
		protected override bool isSameGoods(IGoods goods, IGoodsOrganizationPrice goodsOrganizationPrice)
		{
			if (goods is IQIEntity && goodsOrganizationPrice is IQIGoodsReference)
			{
				IQIEntity qiGoods = goods as IQIEntity;
				IQIGoodsReference qiGoodsOrganizationPrice = goodsOrganizationPrice as IQIGoodsReference;

				if (qiGoods.Equals(qiGoodsOrganizationPrice.GoodsIC, qiGoodsOrganizationPrice.GoodsU))
					return true;
			}
			else
			{
				return base.isSameGoods(goods, goodsOrganizationPrice);
			}

			// Reached only when both sides are FENDANIA types but GoodsIC and GoodsU differ.
			return false;

		}

		IQIOrganization getOrganization(IUser user)
		{
			IQIUser qiUser = user as IQIUser;

			// Users that are not IQIUser, or that have an OrganizationIC of zero or below, get no
			// organization, so processGoodsPrice applies no individual discount for them.
			if (qiUser == null || qiUser.OrganizationIC <= 0)
				return null;

			IQIOrganization organization = qiUser.Organization;

			return organization;
		}

	}
}
