using System.Web.UI;

namespace TELVINIA.Web.Controls
{
	/// <summary>
	/// A plain container that is its own naming container: the IDs of its children are unique
	/// within it (their client IDs get its ID as a prefix), so the same child ID can repeat per row.
	/// </summary>
	public class NamingControl : Control, INamingContainer
	{
	}
}
