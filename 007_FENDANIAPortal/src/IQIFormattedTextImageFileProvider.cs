namespace FENDANIA.Portal
{
    /// <summary>
    /// Files of the images of formatted texts (the IQIFormattedTextImageFileProvider service, e.g. for images inlined in mails).
    /// </summary>
    public interface IQIFormattedTextImageFileProvider : IQIFileProvider
    {
    }
}
