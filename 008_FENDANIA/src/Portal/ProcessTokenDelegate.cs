/*
 * A callback with the same shape as ITokenHandler.ProcessToken: a TokenInfo goes in and a Control
 * comes out.
 */
using System.Web.UI;

namespace FENDANIA.Portal
{
    public delegate Control ProcessTokenDelegate(TokenInfo tokenInfo);
}
