/*
 * Holds one redefinition entry: portal ID, redefinition ID, a decimal limit value, an integer
 * redefinition value and an image file name.
 */
namespace FENDANIA.Portal
{
    public interface IAttrValueRedefinition : IEntity
    {
        string PortalID { get; set; }
        string RedefinitionID { get; set; }
        decimal LimitValue { get; set; }
        int RedefinitionValue { get; set; }
        string RedefinitionImageFile { get; set; }
    }
}
