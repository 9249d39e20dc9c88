/*
 * Supplies an ASP.NET template that, on each instantiation, adds either fixed HTML text or one
 * given control to the container.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace TELVINIA.Web.Controls
{
	public class LiteralTemplate : ITemplate
    {
        
        private Control _objControl;
        private string _contentHtml = "";

        public LiteralTemplate(string html)
        {
            _contentHtml = html;
        }

        public LiteralTemplate(Control ctl)
        {
            _objControl = ctl;
        }

        public void InstantiateIn(Control container)
        {
            // A given control wins; passing a null control falls back to an empty literal.
            if ((_objControl == null))
            {
                container.Controls.Add(new LiteralControl(_contentHtml));
            }
            else
            {
                container.Controls.Add(_objControl);
            }
        }
    }
}
