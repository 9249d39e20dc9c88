/*
 * A callback that computes a control property's value from a token and may set cancel.
 */
using System.Web.UI;

namespace FENDANIA.Portal
{
    public delegate object ProcessPropertyTokenDelegate(TokenInfo tokenInfo, Control control, string propertyName, string value, out bool cancel);
}
