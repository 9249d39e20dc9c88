/*
 * A post attachment entity linked to its post by PostIC and PostU, with a search code, a data
 * encoding and a data length.
 */
using FENDANIA.Portal;

namespace FENDANIA.Publish
{
    public interface IQIPublishPostAttachment : IQIEntity, IAttachment
	{
        long PostIC { get; set; }
        int PostU { get; set; }
        string SearchCode { get; set;}        
        string DataEncoding { get; set;}        
        int DataLength { get; set;}
    }
}
