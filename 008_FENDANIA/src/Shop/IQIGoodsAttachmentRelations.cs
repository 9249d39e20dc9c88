/*
 * Links goods, through IQIGoodsReference, to an attachment by IC/U.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsAttachmentRelations : IQIGoodsReference, IQIObject
    {
        long AttachmentIC { get; set; }
        int AttachmentU { get; set; }
    }
}
