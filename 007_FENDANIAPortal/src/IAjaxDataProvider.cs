using System.Collections.Generic;
using System.Web.UI;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Represents data provider for controls managed by AJAX framework.
	/// </summary>
	public interface IAjaxDataProvider
	{
		/// <summary>
		/// Fills results with name-value pairs for the AJAX framework.
		/// </summary>
		void GetData(Page page, Dictionary<string, string> results);
	}
}
