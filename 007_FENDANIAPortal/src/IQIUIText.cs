/*
 * Extends IUIText with IC and U identity, language, data type, requirement and access settings,
 * redefinition info and short, long and HTML texts.
 */
using TELVINIA.Utils;

namespace FENDANIA.Portal
{
	public interface IQIUIText : IUIText
	{
		#region Public Members

		long IC { get; }

		int U { get; }

		int[] EnumValues { get; }

		string[] EnumTexts { get; 
		}

		string LangID { get; }

		/// <summary>
		/// DataType uses the QIDataType enum, while Required and FieldAccessLevel are plain
		/// integers.
		/// </summary>
		QIDataType DataType { get; }

		int Required { get; }

		int FieldAccessLevel { get; }

		string RedefinitionID { get; }

		bool DefaultRedefinition { get; }

		string LongText { get; }

		string LongTextHTML { get; }

		string ShortText { get; }

		#endregion Public Members
	}
}
