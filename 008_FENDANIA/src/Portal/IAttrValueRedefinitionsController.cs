/*
 * Looks up redefinitions by portal ID and redefinition ID. It can return all of them or the single
 * one matching a limit value. It can also return the redefined value directly and test whether one
 * exists.
 */
namespace FENDANIA.Portal
{
    public interface IAttrValueRedefinitionsController
    {
        bool HasRedefinition(string portalID, string redefinitionID, object limitValue);
        IAttrValueRedefinition GetRedefinition(string portalID, string redefinitionID, object limitValue);
        IAttrValueRedefinition[] GetRedefinitions(string portalID, string redefinitionID);
        object GetRedefinedValue(string portalID, string redefinitionID, object limitValue);

    }
}
