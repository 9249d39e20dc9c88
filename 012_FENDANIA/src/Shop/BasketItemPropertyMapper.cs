using System;
using System.Linq;
using FENDANIA.Portal;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils;


namespace FENDANIA.Shop
{
	/// <summary>
	/// Převodník položek v košíku
	/// </summary>
	public class BasketItemPropertyMapper : EntityPropertyMapperBase, ITemplateBasedEntityPropertyMapper
	{
		/// <summary>
		/// Přídavné vlastnosti cenového okruhu
		/// </summary>
		private readonly string[] _priceProps = new string[] {
				"Price", "FinalPrice", "FinalPriceExclVAT", "FinalPriceInclVAT",
				"TotalPrice", "TotalPriceExclVAT", "TotalPriceInclVAT",
			};

		/// <summary>
		/// Přídavné vlastnosti
		/// </summary>
		private readonly string[] _additionalProperties = new string[] {
				"Price", "FinalPrice", "FinalPriceExclVAT", "FinalPriceInclVAT",
				"TotalPrice", "TotalPriceExclVAT", "TotalPriceInclVAT",
				"TotalWeight",
			};
		#region Constructors
		public BasketItemPropertyMapper()
		{
			// Vytvořím referenční instanci entity
			entityInstance = new QIBasketItem();
		}
		#endregion Constructors

		#region Operations
		#region Read operations
		/// <summary>
		/// Vrátí hodnotu vlastnosti entity
		/// </summary>
		/// <param name="entity">Instance entity. Může být NULL, pokud validate == ExistsOnly</param>
		/// <param name="propertyName">Název vlastnosti entity</param>
		/// <returns>Hodnota vlastnosti entity</returns>
		protected override object getProperty(IEntity entity, string propertyName)
		{
			return getPropertyInternal(entity, propertyName, true, false);
		}

		/// <summary>
		/// Resolves the computed price, quantity and weight properties; userPrices converts to the
		/// user's currency first, roundPrices rounds the result. Other names fall through to the
		/// base mapper.
		/// </summary>
		private object getPropertyInternal(IEntity entity, string propertyName, Boolean userPrices, Boolean roundPrices)
		{
			// Any other entity type is rejected with an exception, so callers must pass basket
			// items only.
			IBasketItem basketItem = entity as IBasketItem;
			if (basketItem == null)
				throw new Exception("Entity is not of type IBasketItem.");

			Boolean exclVAT;
			Boolean noVATClaim = false;

			// Prices are shown without VAT when the shop setting says so, or when the user's
			// organization has NoVATClaim set to 1.
			exclVAT = !PortalController.Settings.ShopPricesInclVAT;

			IQIUser user = PortalController.GetUser() as IQIUser;
			if (user != null && user.Organization != null)
				noVATClaim = user.Organization.NoVATClaim == 1;

			switch (propertyName.ToLowerInvariant())
			{
				// The name is matched in lower case, so "Quantity" and "QUANTITY" both land here.
				case "quantity":
					// Pokud mám k dispozici zboží, pak upravím aktuální množství na všechny membery
					if (!(basketItem.Goods is IQIGoods goods))
						return basketItem.Quantity;

					// Only bundle members get a summed quantity; ordinary goods and goods without
					// IQIGoods return their own quantity.
					if (goods.GoodsType != (int)QIGoodsTypes.Member)
						return basketItem.Quantity;

					decimal sumMemberQuantity = 0;

					// Jsou to členy balíčku, pak si načtu celé množství ze základního produktu
					var basketItems = ShopController.Basket.GetBasket().Items;
					// Adds up the quantity of every basket line whose goods name this goods as
					// their representative. For example, lines of 2 and 3 give 5. No matching line
					// gives 0.
					for (var cntr = 0; cntr < basketItems.Length; cntr++)
					{
						IQIBasketItem bitem = basketItems[cntr] as IQIBasketItem;
						IQIGoods itemGoods = bitem.Goods as IQIGoods;
						if (itemGoods != null && goods.Equals(itemGoods.RepresentativeIC, itemGoods.RepresentativeU))
							sumMemberQuantity += bitem.Quantity;
					}

					return sumMemberQuantity;

				case "price":
					GoodsPriceInfo priceInfo = new GoodsPriceInfo(basketItem);
					if (userPrices)
					{
						priceInfo = ShopController.GetPriceInUserCurrency(priceInfo);
					}

					// The organization's NoVATClaim forces the net price even in a shop that shows
					// gross prices.
					decimal price = (exclVAT || noVATClaim) ? priceInfo.PriceExclVAT : priceInfo.PriceInclVAT;
					return roundPrices ? ShopController.Goods.RoundPrice(price) : price;

				case "finalprice":
				case "totalprice":
					// Re-enters through getProperty with a suffix, so "FinalPrice" resolves to
					// "FinalPriceExclVAT" or "FinalPriceInclVAT" and always uses user prices
					// without rounding.
					var priceTypeSuffix = exclVAT ? "ExclVAT" : noVATClaim ? "ExclVAT" : "InclVAT";
					return (decimal)getProperty(entity, $"{propertyName}{priceTypeSuffix}");

				case "finalpriceexclvat":
					var finalPriceExclVAT = getFinalPrice(basketItem, true, userPrices);
					return finalPriceExclVAT;

				case "finalpriceinclvat":
					// With NoVATClaim the "incl VAT" value is still computed net.
					var finalPriceInclVAT = getFinalPrice(basketItem, noVATClaim, userPrices);
					return finalPriceInclVAT;

				case "totalpriceinclvat":
					var itemPriceInclVAT = getItemPrice(basketItem, noVATClaim, userPrices, roundPrices);
					return itemPriceInclVAT;

				case "totalpriceexclvat":
					var itemPriceExclVAT = getItemPrice(basketItem, true, userPrices, roundPrices);
					return itemPriceExclVAT;

				case "totalweight":
					return getTotalWeight(basketItem);
			}

			return base.getProperty(entity, propertyName);
		}

		/// <summary>
		/// Line total: the unit price, optionally converted, is rounded before it is multiplied by
		/// quantity. Unit 10.004 rounded to 10.00 times 3 gives 30.00 rather than 30.012.
		/// </summary>
		private decimal getItemPrice(IBasketItem item, bool exclVAT, bool userPrice, bool roundPrice)
		{
			GoodsPriceInfo priceInfo = new GoodsPriceInfo(item);
			if (userPrice)
			{
				priceInfo = ShopController.GetPriceInUserCurrency(priceInfo);
			}

			ShopController.Goods.RoundGoodsPriceInfo(priceInfo);

			decimal itemPrice = (exclVAT ? priceInfo.PriceExclVAT : priceInfo.PriceInclVAT) * item.Quantity;
			return roundPrice ? ShopController.Goods.RoundPrice(itemPrice) : itemPrice;
		}

		/// <summary>
		/// Final line price after the basket's volume and order discounts, multiplied by quantity.
		/// </summary>
		private decimal getFinalPrice(IBasketItem item, bool exclVAT, bool userPrice)
		{
			decimal exclVATPrice, inclVATPrice, exclVATVAT, inclVATVAT;

			var basket = ShopController.Basket.GetBasket();

			var priceExclVATWDiscount = ShopController.Basket.GetTotalPriceWithDiscount(item.PriceExclVAT, false, basket.VolumeDiscountPct, basket.OrderDiscountPct);
			var priceInclVATWDiscount = ShopController.Basket.GetTotalPriceWithDiscount(item.PriceInclVAT, false, basket.VolumeDiscountPct, basket.OrderDiscountPct);

			GoodsPriceInfo priceInfo = new GoodsPriceInfo(priceExclVATWDiscount, priceInclVATWDiscount, item.VATPct);
			// The discounted price is always converted to the user's currency here, whether or not
			// userPrice is set.
			priceInfo = ShopController.GetPriceInUserCurrency(priceInfo, true);

			if (userPrice && !ShopController.Currency.UserSameAsShopCurrencyRecord)
			{
				// User uses a different currency then the shop and users preferes prices in their currency
				exclVATPrice = priceInfo.PriceExclVAT * item.Quantity;
				inclVATPrice = priceInfo.PriceInclVAT * item.Quantity;
			}
			else
			{
				decimal priceWithoutVAT;

				// This is the gross amount when exclVAT is false, despite the variable name.
				priceWithoutVAT = (exclVAT ? priceInfo.PriceExclVAT : priceInfo.PriceInclVAT) * item.Quantity;

				// Mám cenu v měně uživatele, ale uživatel preferuje ceny v měně prodejce a ta je jiná než uživatelova
				// -> Aktualizace ceny na sazby prodejce
				var exchangeRateRecord = ShopController.ExchangeRates.Controller.GetRate(ShopController.Currency.GetISOCurrency(), ShopController.Currency.GetShopISOCurrencyRecord());
				// Converts from the user's currency back to the shop currency, so the result is in
				// shop currency whenever the first branch is not taken.
				var rate = exchangeRateRecord.ExchangeRate;
				var units = exchangeRateRecord.NumberTargetCurrUnits;
				ShopController.NormalizePrices(!exclVAT, priceWithoutVAT, item.VATPct, rate, units, out inclVATPrice, out exclVATPrice, out exclVATVAT, out inclVATVAT);
			}

			return exclVAT ? exclVATPrice : inclVATPrice;
		}
		#endregion Read operations

		#region Template operations
		/// <summary>
		/// Vrátí hodnotu vlastnosti entity
		/// </summary>
		/// <param name="entity">Instance entity. Může být NULL, pokud validate == ExistsOnly</param>
		/// <param name="propertyName">Název vlastnosti entity</param>
		/// <param name="tokenInfo">Další vlastnosti vlastnosti</param>
		/// <returns>Hodnota vlastnosti</returns>
		public object GetProperty(
				IEntity entity, string propertyName,
				TokenInfo tokenInfo
			)
		{
			// Only the seven price properties accept a Currency attribute; TotalWeight does not.
			Boolean property = Array.IndexOf(_priceProps, propertyName) > -1;
			if (tokenInfo == null || !property || !tokenInfo.HasProperty("Currency"))
			{
				// Případ, kdy v šabloně není zadána měna
				object normal = base.GetProperty(entity, propertyName);
				// Without an explicit currency, price values are still rounded for templates. A
				// null tokenInfo skips rounding.
				if (property && tokenInfo != null && normal is decimal)
				{
					normal = ShopController.Goods.RoundPrice((decimal)normal);
				}

				return normal;
			}

			// Prices for a template currency are taken in shop currency, rounded, and converted
			// below. The user's currency is not used here.
			decimal price = (decimal)getPropertyInternal(entity, propertyName, false, true);
			if (price == 0)
			{
				// A zero price stays numeric when formatting is off, inside an evaluated variable,
				// or when NoFormat is true.
				if (!(tokenInfo.FormatValues && !tokenInfo.UserValues.ContainsKey("System.EvalVariable")) || TELVINIA.Utils.Tools.StringToBool(tokenInfo.GetPropertyValue("NoFormat")))
					return price;

				PriceType priceType = PriceType.Standard;
				if (entity["System.PriceType"] is PriceType)
					priceType = (PriceType)entity["System.PriceType"];
				// Standard, release and undefined price types show the "no price" text. Other
				// price types yield 0.
				if (priceType == PriceType.Standard ||
					priceType == PriceType.Release ||
					priceType == PriceType.Undefined)
					return ShopController.Text_GoodsNoPrice;
				return 0;
			}

			String currency = tokenInfo.GetPropertyValue("Currency", true);

			Decimal convValue;
			// When no rate is set for the currency, the result is a message string, not a number.
			if (!ShopController.ExchangeRates.Controller.ConvertValue(price, ShopController.Currency.GetShopISOCurrency(), currency, out convValue))
				return PortalController.Globalization.GetText("Text.RateNotSet", "Směnný kurz nebyl stanoven.");

			return convValue;
		}
		#endregion Template operations

		#region Help methods
		protected override bool hasProperty(string propertyName, out EntityPropertyOrigin propertyOrigin)
		{
			// Advertises TotalWeight as well as the price names. getPropertiesList only lists the
			// price names.
			if (Array.IndexOf(_additionalProperties, propertyName) > -1)
			{
				propertyOrigin = EntityPropertyOrigin.Custom;
				return true;
			}
			else
				return base.hasProperty(propertyName, out propertyOrigin);
		}

		/// <summary>
		/// Vrací pole názvů vlastností entity
		/// </summary>
		/// <returns>Pole názvů vlastností</returns>
		protected override string[] getPropertiesList()
		{
			return TELVINIA.Utils.Collections.Tools.MergeStringArrays(base.getPropertiesList(), _priceProps);
		}

		/// <summary>
		/// Vrací pole názvů perzistovatelných vlastností entity
		/// </summary>
		/// <returns>Pole názvů perzistovatelných vlastností entity</returns>
		protected override string[] getPersistablePropertiesList()
		{
			return entityInstance.PersistablePropertyNames;
		}
		#endregion Help methods

		/// <summary>
		/// Vrátí celkovou váhu položky. V případě, že se jedná o sadu,
		/// se vrací i váha všech členů sady.
		/// </summary>
		/// <param name="basketItem">Instance položky v košíku</param>
		/// <returns>Hmotnost</returns>
		private decimal getTotalWeight(IBasketItem basketItem)
		{
			decimal retVal;

			retVal = 0M;

			// Získám zboží
			IQIGoods goods = basketItem.Goods as IQIGoods;
			// Goods that are not IQIGoods give weight 0.
			if (goods != null)
			{
				// Načítám normálně váhu pro zboží
				var oWeight = EntityHelper.GetEntityProperty(goods, "Weight");
				// A missing or DBNull weight adds nothing, while the line's quantity still counts
				// for other members.
				if (oWeight != null && !(oWeight is DBNull))
					retVal += (decimal)oWeight * (decimal)EntityHelper.GetEntityProperty(basketItem, "Quantity");

				// Jedná se o sadu, pak je potřeba načíst i její jednotlivé položky
				if (goods.GoodsType == (int)QIGoodsTypes.Assortment)
				{
					// Načítáme komponenty sady
					var memberItems = ShopController.Basket.GetBasket().Items.Where(x => x.ParentInternalID == basketItem.InternalID).ToArray();
					for (var cntr = 0; cntr < memberItems.Length; cntr++)
					{
						IBasketItem item = memberItems[cntr];

						IQIGoods member = item.Goods as IQIGoods;
						if (member == null)
							continue;
						oWeight = EntityHelper.GetEntityProperty(member, "Weight");
						if (oWeight != null && !(oWeight is DBNull))
							retVal += (decimal)oWeight * (decimal)EntityHelper.GetEntityProperty(item, "Quantity");
					}
				}
			}

			return retVal;
		}
		#endregion Operations
	}
}
