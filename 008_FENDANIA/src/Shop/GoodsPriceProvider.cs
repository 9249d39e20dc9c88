/*
 * Chooses the price of goods for a user by starting from the goods' basic price, replacing it with
 * the user's stored organization price whose quantity band contains the ordered quantity, and then
 * with the goods' promotion price when that is lower. Short overloads pass Undefined as the price
 * type and no user; the full methods fall back to the IUser service when no user is given. Stored
 * prices are loaded through the entity factory by goods and user, in one query per goods item or
 * one combined query for a list. A required price type either stops the choice early or filters
 * out results of any other type.
 */
using System.Collections.Generic;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using static TELVINIA.Utils.ServiceContainer;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using System.Linq;

namespace FENDANIA.Shop
{
  public class GoodsPriceProvider : IGoodsPriceProvider
  {
    #region IGoodsPriceProvider Members

    public GoodsPriceInfo GetPrice(IGoods goods, decimal quantity)
    {
      return GetPrice(goods, quantity, null);
    }

    public virtual GoodsPriceInfo GetPrice(IGoods goods, decimal quantity, IUser user)
    {
      return GetPrice(PriceType.Undefined, goods, quantity, user);
    }

    public GoodsPriceInfo[] GetAllPrices(IGoods goods)
    {
      return GetAllPrices(goods, null);
    }

    public GoodsPriceInfo[] GetAllPrices(IGoods goods, IUser user)
    {
      return GetAllPrices(PriceType.Undefined, goods, user);
    }

    public virtual GoodsPriceInfo[] GetAllPrices(PriceType requiredPriceType, IGoods goods, IUser user)
    {
      return getAllPrices(requiredPriceType, goods, user, null);
    }

    /// <summary>
    /// Returns null, not an empty array, when no entity factory is registered or no stored prices
    /// are found; otherwise one GoodsPriceInfo per stored price, using the goods' VAT rate and kept
    /// only when its type equals requiredPriceType, unless that is Undefined.
    /// </summary>
    protected virtual GoodsPriceInfo[] getAllPrices(PriceType requiredPriceType, IGoods goods, IUser user, IOrganization organization)
    {
      GoodsPriceInfo[] prices = null;
      IEntityFactory priceEntityFactory = EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>();
      if (priceEntityFactory != null)
      {
        IGoodsOrganizationPrice[] gPrices = findGoodsOrganizationPrices(priceEntityFactory, goods, user, organization);
        if (!Tools.IsNullOrEmpty(gPrices))
        {
          if (requiredPriceType == PriceType.Undefined)
            prices = (from priceItem in gPrices
                      select new GoodsPriceInfo(priceItem, (decimal)goods.VATPct)).ToArray();
          else
            prices = (from priceItem in gPrices
                      where priceItem.PriceType == (int)requiredPriceType
                      select new GoodsPriceInfo(priceItem, (decimal)goods.VATPct)).ToArray();
        }
      }
      return prices;
    }

    /// <summary>
    /// The steps run in order Goods, Partner, GoodsPromotion, and the method returns as soon as the
    /// current type equals requiredPriceType, so asking for Goods skips the database lookup. For
    /// example, with basic 100, promotion 95 and a partner price 90 for quantities 10 and up:
    /// quantity 12 gives Partner 90, since 95 is not lower; quantity 5 gives GoodsPromotion 95.
    /// </summary>
    public virtual GoodsPriceInfo GetPrice(PriceType requiredPriceType, IGoods goods, decimal quantity, IUser user)
    {
      GoodsPriceInfo result = new GoodsPriceInfo(goods.BasicPriceExclVAT, goods.BasicPriceInclVAT, (decimal)goods.VATPct, PriceType.Goods);
      if (requiredPriceType == result.PriceType)
        return result;
      if (user == null)
      {
        user = ApplicationServiceContainer.GetService(typeof(IUser)) as IUser;
      }
      if (user != null)
      {
        IEntityFactory priceEntityFactory = EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>();
        if (priceEntityFactory != null)
        {
          IGoodsOrganizationPrice[] gPrices = findGoodsOrganizationPrices(priceEntityFactory, goods, user, null);
          if (!Tools.IsNullOrEmpty(gPrices))
          {
            // The first stored price whose band contains the quantity wins, so overlapping bands
            // depend on the order returned by the entity factory.
            foreach (IGoodsOrganizationPrice priceItem in gPrices)
            {
              decimal qtyFrom = priceItem.QuantityFrom;
              decimal qtyTo = priceItem.QuantityTo;
              // An empty bound leaves that side open, so a band with only QuantityFrom 10 matches
              // every quantity of 10 or more.
              if (priceItem.IsPropertyEmpty("QuantityFrom"))
                qtyFrom = decimal.MinValue;
              if (priceItem.IsPropertyEmpty("QuantityTo"))
                qtyTo = decimal.MaxValue;

              if ((quantity >= qtyFrom) && (quantity <= qtyTo))
              {
                result.PriceExclVAT = priceItem.PriceExclVAT;
                result.PriceInclVAT = priceItem.PriceInclVAT;
                result.PriceType = PriceType.Partner;
                break;
              }
            }
          }
        }
      }
      if (requiredPriceType == result.PriceType)
        return result;
      // A promotion is used only when it is positive and lower than the price without VAT chosen
      // so far, and both promotion prices are then copied.
      if ((goods.PromotionPriceExclVAT > 0) && (result.PriceExclVAT > goods.PromotionPriceExclVAT))
      {
        result.PriceExclVAT = goods.PromotionPriceExclVAT;
        result.PriceInclVAT = goods.PromotionPriceInclVAT;
        result.PriceType = PriceType.GoodsPromotion;
      }
      // A specific type that was not reached, such as Partner with no matching band, gives null
      // instead of a price of another type.
      if ((requiredPriceType != result.PriceType) && (requiredPriceType != PriceType.Undefined))
        return null;
      return result;
    }

    public GoodsPriceInfo[] GetPrice(IList<IGoods> goodsList, IList<decimal> quantities)
    {
      return GetPrice(goodsList, quantities, null);
    }

    public virtual GoodsPriceInfo[] GetPrice(IList<IGoods> goodsList, IList<decimal> quantities, IUser user)
    {
      return GetPrice(PriceType.Undefined, goodsList, quantities, user);
    }

    /// <summary>
    /// The same choice as for one item, run over a list: quantities[i] belongs to goodsList[i] and
    /// must exist for each index. When requiredPriceType is set, results of other types are removed
    /// at the end, so the returned array can be shorter and its positions then no longer match the
    /// input list.
    /// </summary>
    public virtual GoodsPriceInfo[] GetPrice(PriceType requiredPriceType, IList<IGoods> goodsList, IList<decimal> quantities, IUser user)
    {
      List<GoodsPriceInfo> result = new List<GoodsPriceInfo>(goodsList.Count);
      for (int i = 0; i < goodsList.Count; i++)
      {
        result.Add(new GoodsPriceInfo(goodsList[i].BasicPriceExclVAT, goodsList[i].BasicPriceInclVAT, (decimal)goodsList[i].VATPct, PriceType.Goods));
      }
      if (user == null)
      {
        user = ApplicationServiceContainer.GetService(typeof(IUser)) as IUser;
      }
      if (user != null)
      {
        IEntityFactory priceEntityFactory = EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>();
        if (priceEntityFactory != null)
        {
          // The combined query reads goodsList[0], so the list must not be empty when a user is
          // found.
          IGoodsOrganizationPrice[] allPrices = findGoodsOrganizationPrices(priceEntityFactory, goodsList, user, null);
          for (int i = 0; i < goodsList.Count; i++)
          {
            IGoods goodsItem = goodsList[i];
            if (!Tools.IsNullOrEmpty(allPrices))
            {
              for (int j = 0; j < allPrices.Length; j++)
              {
                IGoodsOrganizationPrice priceItem = allPrices[j];
                decimal qtyFrom = priceItem.QuantityFrom;
                decimal qtyTo = priceItem.QuantityTo;
                if (priceItem.IsPropertyEmpty("QuantityFrom"))
                  qtyFrom = decimal.MinValue;
                if (priceItem.IsPropertyEmpty("QuantityTo"))
                  qtyTo = decimal.MaxValue;

                // Every stored price is checked against each goods item, and the first that
                // belongs to the item and whose band contains its quantity ends the search for
                // that item.
                if (isSameGoods(goodsItem, priceItem) && (quantities[i] >= qtyFrom) && (quantities[i] <= qtyTo))
                {
                  // Each result still has type Goods here, so when Goods is the required type the
                  // basic price is kept and the partner price is skipped.
                  if (result[i].PriceType != requiredPriceType)
                  {
                    result[i].PriceExclVAT = priceItem.PriceExclVAT;
                    result[i].PriceInclVAT = priceItem.PriceInclVAT;
                    result[i].PriceType = PriceType.Partner;
                  }
                  break;
                }
              }
            }
          }
        }
      }
      for (int i = 0; i < goodsList.Count; i++)
      {
        IGoods goodsItem = goodsList[i];
        // Same promotion rule as for one item, but skipped once an item already has the required
        // type, so it does not change the result that is kept.
        if ((goodsItem.PromotionPriceExclVAT > 0) && (result[i].PriceExclVAT > goodsItem.PromotionPriceExclVAT) &&
            (result[i].PriceType != requiredPriceType))
        {
          result[i].PriceExclVAT = goodsItem.PromotionPriceExclVAT;
          result[i].PriceInclVAT = goodsItem.PromotionPriceInclVAT;
          result[i].PriceType = PriceType.GoodsPromotion;
        }
      }
      // Walks backwards so that RemoveAt does not shift the entries still to be checked.
      if (requiredPriceType != PriceType.Undefined)
        for (int k = result.Count - 1; k >= 0; k--)
        {
          GoodsPriceInfo gpInfo = result[k];
          if (gpInfo.PriceType != requiredPriceType)
            result.RemoveAt(k);
        }
      return result.ToArray();
    }

    /// <summary>
    /// Matches a stored price to goods by comparing the goods' InternalID with the price's GoodsID
    /// using Equals.
    /// </summary>
    protected virtual bool isSameGoods(IGoods goods, IGoodsOrganizationPrice goodsOrganizationPrice)
    {
      if (goods.InternalID.Equals(goodsOrganizationPrice.GoodsID))
        return true;
      return false;
    }

    public IGoodsOrganizationPrice[] GetGoodsOrganizationPrices(IGoods goods, IUser user, IOrganization organization)
    {
      return findGoodsOrganizationPrices(EntityHelper.GetEntityFactory<IGoodsOrganizationPrice>(), goods, user, organization);
    }

    #endregion

    /// <summary>
    /// Loads the stored prices whose GoodsID and UserID equal those of the goods and user; the
    /// organization is not part of this query.
    /// </summary>
    protected virtual IGoodsOrganizationPrice[] findGoodsOrganizationPrices(IEntityFactory entityFactory, IGoods goods, IUser user, IOrganization organization)
    {
      return entityFactory.GetEntities<IGoodsOrganizationPrice>(new string[] { "GoodsID", "UserID" },
                new object[] { goods.InternalID, user.InternalID })?.ToArray();
    }

    /// <summary>
    /// Chains one GoodsID equality per goods item with Or, adds the UserID equality with And, and
    /// asks for at most int.MaxValue records, so no practical limit.
    /// </summary>
    protected virtual IGoodsOrganizationPrice[] findGoodsOrganizationPrices(IEntityFactory entityFactory, IList<IGoods> goodsList, IUser user, IOrganization organization)
    {
      EntityConditionExpression expression = new EntityConditionExpression("GoodsID", goodsList[0].InternalID, ComparsionOperator.Equals);
      EntityCondition condition = new EntityCondition(expression);
      for (int i = 1; i < goodsList.Count; i++)
      {
        expression = new EntityConditionExpression("GoodsID", goodsList[i].InternalID, ComparsionOperator.Equals);
        condition = condition.Or(expression);
      }
      condition = condition.And(new EntityConditionExpression("UserID", user.InternalID, ComparsionOperator.Equals));
      return entityFactory.GetEntities<IGoodsOrganizationPrice>(condition, null, int.MaxValue)?.ToArray();
    }
  }
}
