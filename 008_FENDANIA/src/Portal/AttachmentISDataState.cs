/*
 * Lists whether attachment data exists, is missing, or has its file or database unavailable.
 */
namespace FENDANIA.Portal
{
    public enum AttachmentISDataState :
    int
    {
        Exists = 0,
        NotExists = 1,
        FileUnavailable = 2,
        DBUnavailable = 3
    }
}
