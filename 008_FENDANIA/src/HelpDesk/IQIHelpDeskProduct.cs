/*
 * Describes a help-desk product entity with a name and a numeric type.
 */
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
    public interface IQIHelpDeskProduct : IQIEntity
    {
        string ProductName { get; set; }
        int ProductType { get; set; }
    }
}
