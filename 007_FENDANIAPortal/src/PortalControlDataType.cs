namespace FENDANIA.Portal
{
	/// <summary>
	/// Data type of a field as the QI system sends it (DataType of the AddField/DeleteField commands).
	/// No code gives these numbers: numbers of their own, in the order ExtendedAttributesWSCommandExecutor lists them.
	/// </summary>
	public enum PortalControlDataType
	{
		String = 0,
		HTMLString = 1,
		Integer = 2,
		Date = 3,
		Int = 4,
		Short = 5,
		VeryBigInt = 6,
		Real = 7,
		DateTime = 8,
		DateTimeFrom = 9,
		DateTimeTo = 10,
		LongString = 11,
		XMLData = 12,
		BinaryData = 13,
		Bit = 14
	}
}
