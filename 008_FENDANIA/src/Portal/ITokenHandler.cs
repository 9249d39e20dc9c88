/*
 * A generic handler that turns a TokenInfo into a web Control.
 */
using System.Web.UI;


namespace FENDANIA.Portal
{
    public interface ITokenHandler<T>
    {
        Control ProcessToken(TokenInfo tokenInfo);
    }
}
