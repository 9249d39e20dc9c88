namespace TELVINIA.Utils.Graphics
{
	/// <summary>
	/// CLS for anchor position specification
	/// </summary>
	public enum AnchorPosition 
	{ 
		/// <summary>
		/// The explicit values keep stored or cast numbers stable; Top, Center and Bottom are
		/// vertical positions, Left and Right horizontal ones.
		/// </summary>
		Top 		= 0, 
		Center 		= 1, 
		Bottom 		= 2, 
		Left 		= 3, 
		Right		= 4 
	};
}
