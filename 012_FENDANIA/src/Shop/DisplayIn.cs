namespace FENDANIA.Shop
{
	/// <summary>
	/// Values of a goods' DisplayInLists: 0 keeps it out of the goods lists (a variant listed through
	/// its representative), as the lists' "DisplayInLists = 1" condition and its "= 0" variants branch read it.
	/// </summary>
	public static class DisplayIn
	{
		public const byte No = 0;
	}
}
