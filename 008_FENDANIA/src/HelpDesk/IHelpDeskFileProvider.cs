using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// Service that serves the help desk attachments (GetFile with fm=1).
    /// </summary>
    public interface IHelpDeskFileProvider : IFileProvider
    {
    }
}
