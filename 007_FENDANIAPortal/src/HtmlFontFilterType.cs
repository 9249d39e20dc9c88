using System;

namespace FENDANIA.Portal
{
	/// <summary>
	///	Represents filtering type to be applied when remote resource requests Font element.
	/// </summary>
	public enum HtmlFontFilterType
	{
		/// <summary>
		///	Font element will be removed.
		/// </summary>
		Remove = 1,

		/// <summary>
		///	Font element will be converted to Span element with specific style properties.
		/// </summary>
		ReplaceWithStyles = 2,

		/// <summary>
		///	No change.
		/// </summary>
		None = 3
	}
}
