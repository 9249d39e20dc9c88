/*
 * Post detail that sets its own function name and the print template.
 */
using System.Web;
using System.Web.UI;

namespace FENDANIA.Publish.Controls
{
	public class PrintPostDetail : PostDetail
	{
		public PrintPostDetail()
		{
			this.FunctionName = "PrintPostDetail";
			this.TemplateName = "PrintPostDetail.htm";
		}
	}
}
