// Stands in for UnidecodeSharp (BinaryAnalysis.UnidecodeSharp, not served): transliterates text to
// ASCII. Letters with diacritics lose their marks (decomposed form, marks dropped), a few letters
// with no decomposition get their usual ASCII spelling, and other non-ASCII characters are dropped.
using System.Globalization;
using System.Text;

namespace BinaryAnalysis.UnidecodeSharp
{
	public static class Unidecoder
	{
		public static string Unidecode(this string input)
		{
			if (string.IsNullOrEmpty(input)) return string.Empty;
			var sb = new StringBuilder(input.Length);
			foreach (char c in input.Normalize(NormalizationForm.FormD))
			{
				if (c < 0x80) { sb.Append(c); continue; }
				switch (c)
				{
					case 'ß': sb.Append("ss"); break;
					case 'Æ': sb.Append("AE"); break;
					case 'æ': sb.Append("ae"); break;
					case 'Ø': sb.Append('O'); break;
					case 'ø': sb.Append('o'); break;
					case 'Ł': sb.Append('L'); break;
					case 'ł': sb.Append('l'); break;
					case 'Đ': sb.Append('D'); break;
					case 'đ': sb.Append('d'); break;
					case '\u00A0': sb.Append(' '); break;
					case '–': case '—': sb.Append('-'); break;
					case '„': case '“': case '”': sb.Append('"'); break;
					case '‚': case '‘': case '’': sb.Append('\''); break;
					case '€': sb.Append("EUR"); break;
					default:
						if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.SpaceSeparator) sb.Append(' ');
						break;
				}
			}
			return sb.ToString();
		}
	}
}
