/*
 * Goods price for an organization, keyed to a dealer category by IC/U.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsDealerPrice : IGoodsDealerPrice, IGoodsOrganizationPrice, IQIGoodsReference
    {
        long DealerCategoryIC { get; }
        int DealerCategoryU { get; }
    }
}
