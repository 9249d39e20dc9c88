namespace FENDANIA.Portal.Controls
{
	/// <summary>
	///	Represents the position of the expand mark.
	/// </summary>
	public enum ExpandMarkPosition
	{
		/// <summary>
		///	Mark is on the left side.
		/// </summary>
		Left = 0,

		/// <summary>
		///	Mark is on the right side.
		/// </summary>
		Right = 1,
	}
}
