/*
 * Organization price for goods, naming the organization by IC/U.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsOrganizationPrice : IGoodsOrganizationPrice, IQIGoodsReference
    {
        long OrganizationIC { get; }
        int OrganizationU { get; }
    }
}
