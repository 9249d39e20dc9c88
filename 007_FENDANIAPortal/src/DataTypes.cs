using System;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	///  Let's you enumerate XML data types.
	/// </summary>
	public enum QIDataType
	{
		#region Public Members

		/// <summary>
		///	Unknown daty type.
		/// </summary>
		Undefined = 0,

		/// <summary>
		///	Fixed lenght text.
		/// </summary>
		String = 1,

		/// <summary>
		///	Multilanguage fixed length text.
		/// </summary>
		MultilangString = 2,

		/// <summary>
		///	Integer number.
		/// </summary>
		Integer = 3,

		/// <summary>
		///	Floating point number.
		/// </summary>
		Numeric = 4,

		/// <summary>
		///	Date time value.
		/// </summary>
		DateTime = 5,

		/// <summary>
		///	Binary file (picture, executable, etc.)
		/// </summary>
		Binary = 6,

		/// <summary>
		///	Enumeration of any type.
		/// </summary>
		Enumeration = 7,

		/// <summary>
		///	Variable length text.
		/// </summary>
		Text = 8,

		/// <summary>
		///	Multilanguage variable length text.
		/// </summary>
		MultilangText = 9,

		/// <summary>
		///	Date value.
		/// </summary>
		Date = 10,

		/// <summary>
		///	Time value.
		/// </summary>
		Time = 11,

		/// <summary>
		///	Boolean value (true/false) or bit.
		/// </summary>
		Bit = 12,

		/// <summary>
		///	Multilanguage binary file (picture, executable, etc.)
		/// </summary>
		MultilangBinary = 13,

		/// <summary>
		///	Stored list of items.
		/// </summary>
		ValueSet = 14,

		/// <summary>
		///	16bit integer number.
		/// </summary>
		SmallInt = 15,

		/// <summary>
		///	64bit integer number.
		/// </summary>
		BigInt = 16,

		/// <summary>
		///	Decimal number that may be empty (the goods detail names it; no code gives its number).
		/// </summary>
		DecimalOrNull = 17,

		// The types of UI texts whose ticket values come as child elements (QIHelpDeskTicketDescSender names them; no
		// code gives their numbers, so they have numbers of their own in its order).
		/// <summary>
		///	QI object.
		/// </summary>
		Object = 18,

		/// <summary>
		///	Data of a QI object.
		/// </summary>
		ObjectData = 19,

		/// <summary>
		///	XML element.
		/// </summary>
		Element = 20,

		/// <summary>
		///	Several items selected from a list.
		/// </summary>
		MultiSelect = 21,

		// Other names the callers use for the types above.
		TEXT = Text,
		Int = Integer, INT = Integer, Int32 = Integer, Int16 = SmallInt,
		FLOAT = Numeric, FLOAT4 = Numeric, MONEY = Numeric, Decimal = Numeric,
		Boolean = Bit, BitBool = Bit, StringBoolean = Bit,

		#endregion Public Members
	}

	/// <summary>
	///  Let's you enumerate field access levels.
	/// </summary>
	public enum QIFieldAccessLevel
	{
		/// <summary>
		///	Field can be read and edited.
		/// </summary>
		Full = 0,

		/// <summary>
		///	Field can only be read.
		/// </summary>
		ReadOnly = 1,

		/// <summary>
		///	Field is not shown.
		/// </summary>
		Hidden = 2,
	}
}
