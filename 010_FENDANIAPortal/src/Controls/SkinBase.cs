/*
 * Returns the skin control's template directory as a URL the browser can use, or null when the
 * control has no app-relative template directory.
 */
using System.Web.UI;

using TELVINIA.Utils;

using FENDANIA.Portal.Common;

namespace FENDANIA.Portal.Controls
{
    public class SkinBase : UserControl
    {
        public string SkinPath
        {
            get
            {
                if (!string.IsNullOrEmpty(AppRelativeTemplateSourceDirectory)) return Page.ResolveUrl(AppRelativeTemplateSourceDirectory);
                return null;
            }
        }
    }
}
