/*
 * Ties an attachment, given by IC/U, to a combination code string.
 */
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    public interface IQIGoodsAttachmentCodes : IQIEntity
    {
        long AttachmentIC { get; set; }
        int AttachmentU { get; set; }
        string CombinationCode { get; set; }
    }
}
