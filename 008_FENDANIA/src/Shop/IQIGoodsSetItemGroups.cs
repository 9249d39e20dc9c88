/*
 * Named group of set items: an entity with only a group name.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsSetItemGroups : IQIEntity
    {
        string GroupName { get; set; }
    }
}
