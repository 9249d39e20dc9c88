using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    /// <summary>
    /// Help desk file provider that finds an attachment by its IC and U or its InternalID.
    /// </summary>
    public interface IQIHelpDeskFileProvider : IHelpDeskFileProvider, IQIFileProvider
    {
    }
}
