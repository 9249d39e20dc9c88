/*
 * Hidden field whose Value property ASP.NET validator controls can check.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace FENDANIA.Portal.controls {
    [ValidationProperty("Value")]
    public class HiddenFieldEx : HiddenField {
        public HiddenFieldEx() : base() {
        }
    }
}
