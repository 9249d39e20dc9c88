using FENDANIA.Portal;

namespace FENDANIA.Shop
{
    /// <summary>
    /// Attachment of goods whose HTML content is kept with its encoding and length.
    /// </summary>
    public interface IQIGoodsAttachment : IQIEntity, IQIGoodsReference, IAttachment
    {
        /// <summary>
        /// Kod pretrage (po liniji, origin...)
        /// </summary>
        string SearchCode { get; set; }

        /// <summary>
        /// Tip kodiranja HTML-a, koriste se constante Encoding klase sa svim postojećim enkodinzima
        /// </summary>
        string DataEncoding { get; set; }

        /// <summary>
        /// Dužina HTML-a
        /// </summary>
        int DataLength { get; set; }

        /// <summary>
        /// HTML koji se prikazuje kad bi se video ovaj artikl.
        /// </summary>
        string DataHTML { get; set; }

    }
}
