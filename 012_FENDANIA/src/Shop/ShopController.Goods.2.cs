/*
 * Computes and rounds goods prices, looks up measurement units, and finds goods attachments for
 * display. Price lookup either hands off to a registered IGoodsPriceProvider or takes the lower of
 * the promotion and basic price for each item, rounds it with RoundPrice and fills in the other
 * VAT side through RecalculateGoodsPriceInfo. FillGoodsPrices runs that for basket quantities and
 * stores each result on the goods under a key built from login, quantity and price type.
 * Measurement unit lookups scan a shared cache, matching by IC/U pairs or by InternalID depending
 * on the cache's first entry. Attachment code turns comma or semicolon separated patterns into
 * SearchCode conditions, reads or fills per-entity "System.Attachments." entries, and falls back
 * from a variant to its representative goods when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;

using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Web.Controls;

namespace FENDANIA.Shop
{
	public partial class ShopController : IShopController
	{
		public partial class Goods
		{
			/// <summary>
			/// Vrátí pole ceny zboží odpovídající množství zboží v košíku nebo předaného zboží.<br/>
			///     Cena se bere dle zákaznického účtu.
			/// </summary>
			/// <param name="requiredPriceType">Požadovaný typ ceny.</param>
			/// <param name="goodsList">Goods list.</param>
			/// <param name="quantities">Pole objemu, pro které musí cena platit.</param>
			/// <param name="user">Uživatel, pro kterého se cena vypočítá.</param>
			/// <returns>The goods prices array for given goods, paired with quantities array.</returns>
			public static GoodsPriceInfo[] GetGoodsOrganizationPricesInfo(
				PriceType requiredPriceType,
				IList<IGoods> goodsList, IList<decimal> quantities,
				IUser user)
			{
				// The two lists are paired by index, so result i belongs to goodsList[i] and
				// quantities[i]; a length mismatch is rejected before any pricing.
				if (goodsList.Count != quantities.Count)
					throw new Exception("goodsList.Length != quantities.Length   in method GetGoodsOrganizationPrices");
				// if a IGoodsPriceProvider is registered as a separated service - it is used, otherwise this implementation is used
				GoodsPriceInfo[] priceInfos;
				IGoodsPriceProvider priceProvider = PortalController.GetService<IGoodsPriceProvider>();
				if (priceProvider != null)
					priceInfos = priceProvider.GetPrice(requiredPriceType, goodsList, quantities, user);
				else
				{
					// In this default path the quantities and user arguments are not read, so the
					// price depends only on the goods' own price fields.
					priceInfos = new GoodsPriceInfo[goodsList.Count];
					for (int i = 0; i < priceInfos.Length; i++)
					{
						// Example: basic 100 and promotion 90 gives 90 with the promotion type; a
						// promotion equal to basic, e.g. 100 and 100, keeps the basic price.
						IGoods goods = goodsList[i];
						// slevovou cenu porovnávám se základní cenou. Pokud je slevová cena vyšší nebo stejná, použiji základní cenu, jinak vracím slevovou cenu.
						if (goods.PromotionPriceExclVAT >= goods.BasicPriceExclVAT)
							priceInfos[i] = new GoodsPriceInfo(RoundPrice(goods.BasicPriceExclVAT), RoundPrice(goods.BasicPriceInclVAT), goods.VATPct,
								PriceType.BasicPriceIncludingOrganizationPrice);
						else
							priceInfos[i] = new GoodsPriceInfo(RoundPrice(goods.PromotionPriceExclVAT), RoundPrice(goods.PromotionPriceInclVAT), goods.VATPct,
								PriceType.PromotionPriceIncludingOrganizationPrice);
					}

					// pokud je ve správci nastavena cena včetně DPH, přepočítá se cena bez DPH, jinak cena s DPH
					RecalculateGoodsPriceInfo(priceInfos);
				}

				// Whichever path produced it, the array has one entry per goods item in the same
				// order.
				return priceInfos;
			}

			/// <summary>
			/// Reads the quantity in the basket for each item, prices all items in one call and
			/// caches each price on the goods entity itself; a null array is ignored.
			/// </summary>
			public static void FillGoodsPrices(PriceType requiredGoodsPriceType, IGoods[] goods)
			{
				if (goods == null) return;
				decimal[] quantities = new decimal[goods.Length];
				for (int i = 0; i < goods.Length; i++)
				{
					quantities[i] = GetQuantityInBasket(goods[i]);
				}

				// The user is passed as null, yet the cache key below still uses the current
				// user's login, so prices are stored per login even if a registered provider
				// ignores the user.
				GoodsPriceInfo[] prices = GetGoodsOrganizationPricesInfo(requiredGoodsPriceType, goods, quantities, null);
				IUser user = PortalController.User.CurrentUser;
				// Without a logged-in user every anonymous visitor shares the "Anonymous" segment
				// of the key.
				string login = user == null ? "Anonymous" : user.Login;
				for (int i = 0; i < goods.Length; i++)
				{
					IGoods good = goods[i];
					GoodsPriceInfo priceInfo = prices[i];
					// The key has the form System.PriceInfo.{login}.{quantity}.{priceType}; for an
					// anonymous visitor and a quantity of 2 it begins
					// "System.PriceInfo.Anonymous.2.". Interning makes equal keys share one string
					// instance.
					good[string.Intern(string.Format("System.PriceInfo.{0}.{1}.{2}", login, quantities[i], requiredGoodsPriceType.ToString()))] = priceInfo;
				}
			}

			/// <summary>
			/// Zaokrouhlí cenu na nejmenší jednotku.
			/// </summary>
			/// <param name="price">Cena bez DPH připravená k zaokrouhlení.</param>
			/// <returns></returns>
			public static decimal RoundPrice(decimal price)
			{
				// Either extreme int value from the settings returns the price unchanged instead
				// of rounding.
				int decimals = PortalController.Settings.GoodsPriceDecimals;
				if (decimals == int.MinValue || decimals == int.MaxValue)
					return price;
				return RoundPrice(price, decimals);
			}

			public static decimal RoundPrice(decimal price, int decimals)
			{
				// Rounding is delegated to RoundEx with a format string ending in the given
				// decimals value, the same form the configuration-driven rounding below uses.
				return TELVINIA.Utils.Math.RoundEx(price, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimals);
			}

			/// <summary>
			/// Zaokrouhlí ceny na nejmenší jednotku podle nastavení.
			/// </summary>
			/// <param name="priceInfo"><see cref="GoodsPriceInfo"/> <see langword="object"/>.</param>
			/// <returns>Zaokrouhlená <see cref="GoodsPriceInfo"/> cena v <paramref name="priceInfo"/>.</returns>
			public static GoodsPriceInfo RoundGoodsPriceInfo(GoodsPriceInfo priceInfo)
			{
				// The same instance is changed in place and returned, so callers holding a
				// reference see the rounded values.
				if (priceInfo == null) return null;
				// When the user's currency differs from the shop currency the prices are returned
				// without rounding.
				if (!ShopController.Currency.UserSameAsShopCurrency) return priceInfo;

				#region mo_zaokrouhleni_ceny
				// get rounding aproaches for price inclusive and price exlusive of VAT
				string decimalsIC = PortalController.Configuration.GetConfigurationValue("eShop", "PriceRoundingPrecisionInclVAT", "-2");
				// Both precision settings default to "-2" when absent from the eShop configuration
				// section.
				string decimalsE = PortalController.Configuration.GetConfigurationValue("eShop", "PriceRoundingPrecisionExclVAT", "-2");
				// round prices to specified decimal places
				priceInfo.PriceInclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceInclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsIC);
				// Each side is rounded on its own; neither price is derived from the other here.
				priceInfo.PriceExclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceExclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsE);
				#endregion mo_zaokrouhleni_ceny

				return priceInfo;
			}
			/// <summary>
			/// Function for recalculating the GoodsPriceInfo
			/// </summary>
			/// <param name="priceInfo"><see cref="GoodsPriceInfo"/></param>
			/// <returns><see cref="GoodsPriceInfo"/></returns>
			public static GoodsPriceInfo RecalculateGoodsPriceInfo(GoodsPriceInfo priceInfo)
			{
				// Without rounding, only the configuration-controlled recalculation below can
				// change the price.
				return RecalculateGoodsPriceInfo(priceInfo, false);
			}
			/// <summary>
			/// Function for recalculating the GoodsPriceInfo
			/// </summary>
			/// <param name="priceInfo"><see cref="GoodsPriceInfo"/></param>
			/// <param name="withRounding"><see cref="bool"/> value for rounding the result</param>
			/// <returns><see cref="GoodsPriceInfo"/></returns>
			public static GoodsPriceInfo RecalculateGoodsPriceInfo(GoodsPriceInfo priceInfo, bool withRounding)
			{
				// Works in place on the given instance; a null input gives null.
				if (priceInfo == null) return null;

				// The RecalculateComplementaryPrice setting decides whether the price the shop
				// does not hold is derived from the one it does, or is left as stored.
				bool recalculate = Tools.ToBool(PortalController.Configuration.GetConfigurationValue(null, "RecalculateComplementaryPrice", "false"));
				if (!withRounding)
				{
					if (recalculate)
					{
						// When the shop holds prices including VAT, the excluding price is
						// derived: inclusive 121 at 21 % gives 121 - 121*21/121 = 100.
						if (PortalController.Settings.ShopPricesInclVAT)
						{
							priceInfo.PriceExclVAT = priceInfo.PriceInclVAT -
								(priceInfo.PriceInclVAT * priceInfo.VATPct) / (100 + priceInfo.VATPct);
						}
						else
						{
							// Otherwise the inclusive price is derived: exclusive 100 at 21 %
							// gives 100 + 100*21/100 = 121.
							priceInfo.PriceInclVAT = priceInfo.PriceExclVAT +
								(priceInfo.PriceExclVAT * priceInfo.VATPct) / 100;
						}
					}
				}
				else
				{
					#region mo_zaokrouhleni_ceny
					// get rounding aproaches for price inclusive and price exlusive of VAT
					string decimalsInfoPagesPriceVal = PortalController.Configuration.GetConfigurationValue(null, "InfoPriceRoundingPrecision");
					// InfoPriceRoundingPrecision, when set, overrides the precision used for the
					// derived or secondary price only; the price the shop holds always uses its
					// own eShop setting.
					string decimalsIC = PortalController.Configuration.GetConfigurationValue("eShop", "PriceRoundingPrecisionInclVAT", "-2");
					string decimalsE = PortalController.Configuration.GetConfigurationValue("eShop", "PriceRoundingPrecisionExclVAT", "-2");
					// round prices to specified decimal places
					if (PortalController.Settings.ShopPricesInclVAT)
					{
						// The primary price is rounded first so that a recalculated secondary
						// price is based on the rounded value, not the raw one.
						priceInfo.PriceInclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceInclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsIC);
						if (recalculate)
						{
							priceInfo.PriceExclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceInclVAT - (priceInfo.PriceInclVAT * priceInfo.VATPct) / (100 + priceInfo.VATPct)
								, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + (decimalsInfoPagesPriceVal ?? decimalsE));
						}
						else
						{
							// Without recalculation the stored excluding price is kept and only
							// rounded.
							priceInfo.PriceExclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceExclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + (decimalsInfoPagesPriceVal ?? decimalsE));
						}
					}
					else
					{
						// Mirror of the branch above for shops that hold prices excluding VAT.
						priceInfo.PriceExclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceExclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsE);
						if (recalculate)
						{
							priceInfo.PriceInclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceExclVAT + (priceInfo.PriceExclVAT * priceInfo.VATPct) / 100
								, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + (decimalsInfoPagesPriceVal ?? decimalsIC));
						}
						else
						{
							// Without recalculation the stored inclusive price is kept and only
							// rounded.
							priceInfo.PriceInclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceInclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + (decimalsInfoPagesPriceVal ?? decimalsIC));
						}
					}
					#endregion mo_zaokrouhleni_ceny
				}

				return priceInfo;
			}
			/// <summary>
			/// Recalculates or rounds the GoodsPriceInfo for the collection
			/// </summary>
			/// <param name="priceInfos">a collection of <see cref="GoodsPriceInfo"/></param>
			/// <returns>all rounded or recalculated</returns>
			public static GoodsPriceInfo[] RecalculateGoodsPriceInfo(GoodsPriceInfo[] priceInfos)
			{
				// Unlike the single-item overload, the array form does not read
				// RecalculateComplementaryPrice; it always derives the complementary price.
				return RecalculateGoodsPriceInfo(priceInfos, false);
			}
			/// <summary>
			/// Recalculates or rounds the GoodsPriceInfo for the collection
			/// </summary>
			/// <param name="priceInfos">a collection of <see cref="GoodsPriceInfo"/></param>
			/// <param name="withRounding"><see cref="bool"/> value for rounding the result</param>
			/// <returns>all rounded or recalculated</returns>
			public static GoodsPriceInfo[] RecalculateGoodsPriceInfo(GoodsPriceInfo[] priceInfos, bool withRounding)
			{
				// Each element is changed in place and the same array is returned; a null array
				// gives null.
				if (priceInfos == null) return null;

				// Read once before the loop so every element in the call uses the same VAT mode.
				bool shopPriceVatIncl = PortalController.Settings.ShopPricesInclVAT;
				if (!withRounding)
				{
					// Every element must be non-null here, since each one is dereferenced without
					// a check.
					for (int i = 0; i < priceInfos.Length; i++)
					{
						GoodsPriceInfo priceInfo = priceInfos[i];
						if (shopPriceVatIncl)
						{
							priceInfo.PriceExclVAT = priceInfo.PriceInclVAT -
								(priceInfo.PriceInclVAT * priceInfo.VATPct) / (100 + priceInfo.VATPct);
						}
						else
						{
							priceInfo.PriceInclVAT = priceInfo.PriceExclVAT +
								(priceInfo.PriceExclVAT * priceInfo.VATPct) / 100;
						}
					}
				}
				else
				{
					#region mo_zaokrouhleni_ceny
					// get rounding aproaches for price inclusive and price exlusive of VAT
					string decimalsIC = PortalController.Configuration.GetConfigurationValue("eShop", "PriceRoundingPrecisionInclVAT", "-2");
					// Precision strings are read once and reused for every element.
					string decimalsE = PortalController.Configuration.GetConfigurationValue("eShop", "PriceRoundingPrecisionExclVAT", "-2");
					for (int i = 0; i < priceInfos.Length; i++)
					{
						GoodsPriceInfo priceInfo = priceInfos[i];
						// round prices to specified decimal places
						if (shopPriceVatIncl)
						{
							// Rounds the held price, then derives and rounds the other one from
							// the rounded value, as in the single-item overload with recalculation
							// on.
							priceInfo.PriceInclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceInclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsIC);
							priceInfo.PriceExclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceInclVAT - (priceInfo.PriceInclVAT * priceInfo.VATPct) / (100 + priceInfo.VATPct)
								, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsE);
						}
						else
						{
							priceInfo.PriceExclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceExclVAT, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsE);
							priceInfo.PriceInclVAT = TELVINIA.Utils.Math.RoundEx(priceInfo.PriceExclVAT + (priceInfo.PriceExclVAT * priceInfo.VATPct) / 100
								, TELVINIA.Utils.Math.RoundType.Round, @"min, max, " + decimalsIC);
						}
					}
					#endregion mo_zaokrouhleni_ceny
				}

				// The VAT formulas are the same as in the single-item overload, e.g. 121 inclusive
				// at 21 % yields 100 exclusive.
				return priceInfos;
			}

			/// <summary>
			/// Returns an empty string rather than null when no unit is found.
			/// </summary>
			public static string GetMeasurementUnitNameForGoods(IGoods goods)
			{
				IMeasurementUnit mu = GetMeasurementUnit(goods);
				return mu?.MeasurementUnit ?? "";
			}

			/// <summary>
			/// Vrátí měrnou jednotku zboží.
			/// </summary>
			/// <param name="goods">Zboží.</param>
			public static IMeasurementUnit GetMeasurementUnit(IGoods goods)
			{
				// The cache must be initialised before _muCache is read; when it stays null the
				// lookup simply returns null.
				initMeasurementUnitsCache();

				if (_muCache != null)
				{
					QIGoods qiGoods = goods as QIGoods;
					// The first cached unit decides the matching mode for the whole lookup: IC/U
					// pairs for FENDANIA entities, InternalID otherwise.
					bool qiMU = _muCache[0] is IQIEntity;
					// Linear scan; the first matching unit is returned, so with duplicate keys
					// later entries are never reached.
					for (int i = 0; i < _muCache.Length; i++)
					{
						IMeasurementUnit mu = _muCache[i];
						if (qiGoods != null && qiMU)
						{
							if ((mu as IQIEntity).IC == qiGoods.MeasurementUnitIC && (mu as IQIEntity).U == qiGoods.MeasurementUnitU)
								return mu;
						}
						else if (mu.InternalID.Equals(goods.MeasurementUnitId))
							return mu;
					}
				}
				// No matching unit gives null, which callers such as
				// GetMeasurementUnitNameForGoods turn into a default.
				return null;
			}

			/// <summary>
			/// Looks a unit up by its IC/U pair instead of by goods, using the same cache and the
			/// same mode choice from its first entry.
			/// </summary>
			public static IMeasurementUnit GetMeasurementUnit(long ic, int u)
			{
				initMeasurementUnitsCache();

				if (_muCache != null)
				{
					// The matching mode is decided by the first cached unit only, as in the
					// goods-based overload.
					bool qiMU = _muCache[0] is IQIEntity;
					// In non-FENDANIA mode the id is built as "ic_u". For example, ic 15 and u 2
					// give "15_2".
					string id = qiMU ? null : $"{ic}_{u}";
					for (int i = 0; i < _muCache.Length; i++)
					{
						IMeasurementUnit mu = _muCache[i];
						if (qiMU)
						{
							if ((mu as IQIEntity).Equals(ic, u))
								return mu;
						}
						else if (mu.InternalID.Equals(id))
							return mu;
					}
				}
				// Returns null when the cache is null or no unit matches.
				return null;
			}

			/// <summary>
			/// Returns MeasurementUnitName, unlike GetMeasurementUnitNameForGoods, which returns
			/// MeasurementUnit and an empty string on a miss; this one returns null.
			/// </summary>
			public static string GetMeasurementUnitName(long ic, int u)
			{
				IMeasurementUnit mu = GetMeasurementUnit(ic, u);
				if (mu != null)
					return mu.MeasurementUnitName;
				return null;
			}

			public static bool IsSameGoods(IGoods goods, IGoodsOrganizationPrice goodsOrganizationPrice)
			{
				// IC/U comparison is used only when both sides are FENDANIA types. Any other
				// pairing compares InternalID with GoodsID.
				if (goods is IQIEntity && goodsOrganizationPrice is IQIGoodsReference)
				{
					IQIEntity entity = goods as IQIEntity;
					IQIGoodsReference goodsReference = goodsOrganizationPrice as IQIGoodsReference;
					if (entity.IC.Equals(goodsReference.GoodsIC) && entity.U.Equals(goodsReference.GoodsU))
						return true;
				}
				else
				{
					// This branch is also taken when only one side has the IC/U interfaces, so
					// such mixed pairs are compared by identifiers alone.
					if (goods.InternalID.Equals(goodsOrganizationPrice.GoodsID))
						return true;
				}
				return false;
			}

			/// <summary>
			/// Stores the result under "System.Attachments.MainPicture", the entry
			/// GetGoodsAttachment reads before querying.
			/// </summary>
			public static void FillGoodsMainPictures(IEnumerable<IGoods> goods)
			{
				FillGoodsAttachments(goods, "MainPicture");
			}

			/// <summary>
			/// Loads the attachments of many goods in one query and stores each item's subset on
			/// its entity.
			/// </summary>
			public static void FillGoodsAttachments(IEnumerable<IGoods> goods, string searchCode)
			{
				if (goods == null) return;
				// '*' is accepted as a wildcard and turned into '%'; any '%' switches the
				// comparison from Equal to LikeOr.
				searchCode = searchCode.Replace('*', '%');
				ComparsionOperator compOper = searchCode.IndexOf('%') == -1 ? ComparsionOperator.Equal : ComparsionOperator.LikeOr;
				// Every goods item must be castable to IQIObjectBase, otherwise the LINQ Cast
				// throws an InvalidCastException when the list is built.
				Condition c = PortalUtils.AddICUCondition("GoodsIC", "GoodsU", goods.Cast<IQIObjectBase>().ToList()).And("SearchCode", searchCode, compOper);
				IEntityFactory factory = EntityHelper.GetEntityFactory<IQIGoodsAttachment>();
				try
				{
					if (factory != null)
					{
						// Binary data is skipped here, so the stored attachments carry metadata
						// only.
						factory.UserParams["NoData"] = true; // we don't want binary data here (slows massive searches) 

						// One query covers all goods; results are split per item below by matching
						// GoodsIC and GoodsU.
						IEnumerable<IQIGoodsAttachment> attachments = factory.GetEntities<IQIGoodsAttachment>(c, null, int.MaxValue);
						foreach (IQIObjectBase goodsItem in goods)
						{
							if (attachments != null)
							{
								// The entity key uses the search code after the '*' to '%' change,
								// which matches the key GetGoodsAttachment builds after the same
								// replacement; items without attachments receive an empty array,
								// not null.
								IQIGoodsAttachment[] arr = attachments.Where(x => goodsItem.Equals(x.GoodsIC, x.GoodsU)).ToArray();
								(goodsItem as IEntity)["System.Attachments." + searchCode] = arr;
							}
							else
							{
								(goodsItem as IEntity)["System.Attachments." + searchCode] = new IQIGoodsAttachment[0];
							}
						}
					}
				}
				finally
				{
					// The factory is disposed even when the query throws.
					EntityHelper.DisposeEntityFactory(factory);
				}
			}

			public static bool HasGoodsAttachment(IGoods goods, string attachmentId)
			{
				// Passing no token info means no Type filter and, for variants, the default
				// fallback to the representative goods.
				int count = GetGoodsAttachmentCount(goods, attachmentId, null);
				return count > 0;
			}

			/// <summary>
			/// Counts attachments of IQIGoods matching a SearchCode pattern list; any other goods
			/// type counts as 0.
			/// </summary>
			public static int GetGoodsAttachmentCount(IGoods goods, string attachmentId, TokenInfo tokenInfo)
			{
				IQIGoods qiGoods = goods as IQIGoods;
				int itemCount = 0;
				try
				{
					if (string.IsNullOrEmpty(attachmentId) && tokenInfo != null) attachmentId = tokenInfo.GetPropertyValue("SearchCode");
					string at;
					// A leading "Attachment." prefix, eleven characters, is removed before the
					// name is compared.
					if (attachmentId.StartsWith("Attachment.")) at = attachmentId.Substring(11);
					else at = attachmentId;					
					if (qiGoods != null)
					{
						// Goods flagged as having no main picture count 0 for "MainPicture"
						// without a query.
						if ("MainPicture".Equals(at, StringComparison.InvariantCultureIgnoreCase) && qiGoods.HasMainPicture == 0)
							return 0;
						// When the token asks for the representative value, a variant is counted
						// entirely from its representative goods.
						if (qiGoods.IsVariant && tokenInfo != null && Tools.StringToBool(tokenInfo.GetPropertyValue("RepresentativeValue")))
						{
							return GetGoodsAttachmentCount(qiGoods.Representative, attachmentId, tokenInfo);
						}

						// Entries are split on ',' or ';'. Plain entries are joined with OR,
						// entries starting with '!' become exclusions joined with AND; e.g.
						// "MainPicture,Gallery*,!Thumb*" matches SearchCode equal to MainPicture
						// or like Gallery%, and not like Thumb%.
						string[] searches = attachmentId.Split(new char[] { ',', ';' });
						List<string> notValues = new List<string>();
						Condition c = new SqlEntityCondition("GoodsIC", qiGoods.IC, ComparsionOperator.Equal).And("GoodsU", qiGoods.U, ComparsionOperator.Equal);
						string type = tokenInfo?.GetPropertyValue("Type");
						if (!string.IsNullOrEmpty(type))
						{
							// A Type value that is not an integer is ignored rather than rejected.
							if (int.TryParse(type, out int atType))
							{
								c = c.And("Type", atType, ComparsionOperator.Equal);
							}
						}
						Condition subc = new SqlEntityCondition();
						int searchCount = 0;
						bool hasNull = false;
						for (int i = 0; i < searches.Length; i++)
						{
							attachmentId = searches[i].Trim();
							if (string.IsNullOrEmpty(attachmentId)) continue;
							if (attachmentId.StartsWith("!")) { notValues.Add(attachmentId.Substring(1)); continue; }
							at = attachmentId.StartsWith("Attachment.") ? attachmentId.Substring(11) : attachmentId;
							at = at.Replace("*", "%");
							if (at.Contains("%"))
							{
								// A lone "%" matches everything, so it adds no condition and is
								// not counted as a search.
								if (at != "%")
								{
									searchCount++;
									subc = subc.Or("SearchCode", at, ComparsionOperator.LikeOr);
								}
							}
							else
							{
								searchCount++;
								// The literal "null", in any case, selects attachments whose
								// SearchCode is null.
								if (at.Equals("null", StringComparison.InvariantCultureIgnoreCase))
								{
									hasNull = true;
									subc = subc.Or("SearchCode", null, ComparsionOperator.Is);
								}
								else
								{
									subc = subc.Or("SearchCode", at, ComparsionOperator.Equals);
								}
							}
						}
						// When only exclusions were given, the empty OR group is replaced by this
						// condition.
						if (searchCount == 0 && notValues.Count > 0)
						{
							subc = new SqlEntityCondition("SearchCode", at, ComparsionOperator.Is);
						}
						c = c.And(subc);
						if (notValues.Count > 0)
						{
							Condition subc2 = new SqlEntityCondition();
							for (int i = 0; i < notValues.Count; i++)
							{
								if (notValues[i].Equals("null", StringComparison.InvariantCultureIgnoreCase))
								{
									hasNull = true;
									subc2 = subc2.And("SearchCode", null, ComparsionOperator.IsNot);
								}
								else
								{
									// Exclusions use NotLikeOr, so they can carry '%' wildcards as
									// well.
									subc2 = subc2.And("SearchCode", notValues[i], ComparsionOperator.NotLikeOr);
								}
							}
							if (!hasNull && searchCount == 0 && notValues.Count > 0)
							{
								subc2 = subc2.Or("SearchCode", at, ComparsionOperator.Is);
							}
							c = c.And(subc2);
						}

						itemCount = EntityHelper.GetEntitiesCount<IQIGoodsAttachment>(c);
						// A variant with no matches falls back to its representative unless the
						// token sets RepresentativeValue to false.
						if (itemCount == 0 && qiGoods.IsVariant)
						{
							if (tokenInfo == null || !tokenInfo.HasProperty("RepresentativeValue") || Tools.StringToBool(tokenInfo.GetPropertyValue("RepresentativeValue")))
							{
								return GetGoodsAttachmentCount(qiGoods.Representative, attachmentId, tokenInfo);
							}
						}
					}
				}
				catch (Exception ex)
				{
					// The context message goes only to the log; the bare throw rethrows the
					// original exception to the caller.
					if(qiGoods != null) ex = new Exception($"Exception reading attachment for goods ICU: {qiGoods.IC},{qiGoods.U}", ex);
					PortalController.Logging.LogException(ex, "GetGoodsAttachment", null);
					throw;
				}
				return itemCount;
			}

			/// <summary>
			/// Finds the attachments of IQIGoods for a token and hands them, possibly with a
			/// default image, to the array-based GetGoodsAttachment overload; other goods types
			/// give null.
			/// </summary>
			public static Control GetGoodsAttachment(IGoods goods, string attachmentId, TokenInfo tokenInfo)
			{
				IQIGoods qiGoods = goods as IQIGoods;
				if (string.IsNullOrEmpty(attachmentId) && tokenInfo != null) attachmentId = tokenInfo.GetPropertyValue("SearchCode");
				// The default "*" becomes "%" below and is skipped, so it places no SearchCode
				// restriction.
				if (string.IsNullOrEmpty(attachmentId)) attachmentId = "*"; // say so by defaults
				if (qiGoods != null)
				{
					#region Attachments
					string at  = attachmentId;					
					string[] searches = attachmentId.Split(new char[]{',',';'});
					List<string> notValues = new List<string>();
					Condition c = FENDANIA.Portal.PortalUtils.AddICUCondition("GoodsIC", "GoodsU", qiGoods.IC, qiGoods.U);
					string type = tokenInfo?.GetPropertyValue("Type");
					if (!string.IsNullOrEmpty(type))
					{
						if (int.TryParse(type, out int atType))
						{
							c = c.And("Type", atType, ComparsionOperator.Equal);
						}
					}
					Condition subc = new SqlEntityCondition();
					int searchCount = 0;
					bool hasNull = false;
					for(int i = 0; i < searches.Length; i++)
					{
						attachmentId = searches[i].Trim();
						if (string.IsNullOrEmpty(attachmentId)) continue;
						if (attachmentId.StartsWith("!")) { notValues.Add(attachmentId.Substring(1)); continue; }
						at = attachmentId.StartsWith("Attachment.") ? attachmentId.Substring(11) : attachmentId; 
						// Inside the loop, the first plain entry already redirects a variant to
						// its representative when the token asks for it.
						if (qiGoods.IsVariant && Tools.StringToBool(tokenInfo?.GetPropertyValue("RepresentativeValue")))
						{
							return GetGoodsAttachment(qiGoods.Representative, attachmentId, tokenInfo);
						}

						bool isMainPic = "MainPicture".Equals(at, StringComparison.InvariantCultureIgnoreCase);
						// Returns null early only for non-variant goods flagged as having no main
						// picture when the token has no default image to show instead.
						if (isMainPic && qiGoods.HasMainPicture == 0 && !qiGoods.IsVariant && (tokenInfo == null || !tokenInfo.HasProperty("DefaultImage")))
							return null;
						at = at.Replace("*", "%");
						if (at.Contains("%"))
						{
							if (at != "%")
							{
								searchCount++;
								subc = subc.Or("SearchCode", at, ComparsionOperator.LikeOr);
							}
						}
						else
						{
							searchCount++;
							if (at.Equals("null", StringComparison.InvariantCultureIgnoreCase))
							{
								hasNull = true;
								subc = subc.Or("SearchCode", null, ComparsionOperator.Is);
							}
							else
							{
								subc = subc.Or("SearchCode", at, ComparsionOperator.Equals);
							}
						}
					}
					c = c.And(subc);
					if (notValues.Count > 0)
					{
						Condition subc2 = new SqlEntityCondition();
						for (int i = 0; i < notValues.Count; i++)
						{
							if (notValues[i].Equals("null", StringComparison.InvariantCultureIgnoreCase))
							{
								hasNull = true;
								subc2 = subc2.And("SearchCode", null, ComparsionOperator.IsNot);
							}
							else
							{
								subc2 = subc2.And("SearchCode", notValues[i], ComparsionOperator.NotLikeOr);
							}
						}
						if (!hasNull && searchCount == 0 && notValues.Count > 0)
						{
							subc2 = subc2.Or("SearchCode", at, ComparsionOperator.Is);
						}
						c = c.And(subc2);
					}

					IQIGoodsAttachment[] attachmentArray = null;
					// This decision uses the last plain entry processed, so with several entries
					// only that one picks the cache key.
					bool isMainPicture = "MainPicture".Equals(at, StringComparison.InvariantCultureIgnoreCase);
					if (isMainPicture)
					{
						attachmentArray = (goods as IEntity)["System.Attachments.MainPicture"] as IQIGoodsAttachment[];
					}
					else
					{
						// A non-main-picture key matches what FillGoodsAttachments stored for the
						// same pattern, e.g. "Gallery*" reads "System.Attachments.Gallery%".
						attachmentArray = (goods as IEntity)["System.Attachments." + at] as IQIGoodsAttachment[];
					}
					// The database is queried only on a cache miss, and never for a main picture
					// of goods flagged as having none.
					if (attachmentArray == null && (!isMainPicture || qiGoods.HasMainPicture != 0))
					{
						IEntityFactory factoryA = EntityHelper.GetEntityFactory<IQIGoodsAttachment>();
						try
						{
							if (factoryA != null)
							{
								if (isMainPicture)
								{
									factoryA.UserParams["NoData"] = true; // we don't want binary data here (slows massive searches)
								}
								string sortBy = tokenInfo.GetPropertyValue("SortBy");
								attachmentArray = factoryA.GetEntities<IQIGoodsAttachment>(c, sortBy, int.MaxValue)?.ToArray();
								// Only main picture results are written back to the entity, as an
								// empty array when the query gave null, so later calls skip the
								// query.
								if (isMainPicture)
								{
									(goods as IEntity)["System.Attachments.MainPicture"] = attachmentArray ?? new IQIGoodsAttachment[0];
								}
							}
						}
						finally
						{
							EntityHelper.DisposeEntityFactory(factoryA);
						}
					}
					if (attachmentArray == null || attachmentArray.Length == 0)
					{
						// Same representative fallback as in the count method: it applies unless
						// the token sets RepresentativeValue to false.
						if (qiGoods.IsVariant && (tokenInfo == null || !tokenInfo.HasProperty("RepresentativeValue") || Tools.StringToBool(tokenInfo.GetPropertyValue("RepresentativeValue"))))
						{
							return GetGoodsAttachment(qiGoods.Representative, attachmentId, tokenInfo);
						}
						else
						{ // no attachment found - look for default image
							bool isImage = "Image".Equals(tokenInfo.GetPropertyValue("DisplayType"), StringComparison.InvariantCultureIgnoreCase);
							// A placeholder attachment is made only when the token names a default
							// image and the display type is Image or the request is for the main
							// picture.
							if (tokenInfo.HasProperty("DefaultImage") && (isImage | isMainPicture))
							{
								QIGoodsAttachment ga = new QIGoodsAttachment();
								ga["Name"] = tokenInfo.GetPropertyValue("DefaultImage");
								ga["Type"] = QIAttachmentTypes.Image;
								ga["SearchCode"] = "*default*";
								attachmentArray = new IQIGoodsAttachment[] { ga };
							}
						}
					}

					// pokud v kontextu ještě není zboží, přidáme jej
					string entityName = tokenInfo.GetPropertyValue("Entity");
					// The entity name defaults to "Goods" when the token does not give one.
					if (string.IsNullOrEmpty(entityName)) entityName = "Goods";
					if (tokenInfo.Entities != null)
					{
						// An entity already present under that name is left in place; the goods
						// are added only when none is there.
						IGoods g = tokenInfo.Entities[entityName] as IGoods;
						if (g == null)
						{
							TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
							th.AddEntity(entityName, goods);
						}
					}
					else
					{
						TemplateHelper th = TemplateHelper.GetInstanceFromToken(tokenInfo);
						if (th != null)
						{
							th.AddEntity(entityName, goods);
						}
						else
						{
							// Without a template helper the goods are added directly to the token.
							tokenInfo.AddEntity(entityName, goods);
						}
					}

					// The array may still be null or empty here; the overload receives it as is.
					return GetGoodsAttachment(attachmentArray, tokenInfo);
					#endregion
				}
				// Goods that are not IQIGoods have no attachments to show.
				return null;
			}
		}
	}
}
