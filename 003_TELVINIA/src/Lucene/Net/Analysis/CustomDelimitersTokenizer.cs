using System;
using System.Linq;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace Lucene.Net.Analysis
{
	/// <summary>
	/// CustomDelimitersTokenizer is a TokenStream that tokenize chars and symbols using the specified delimiters
	/// It subclasses Lucene.Net's CharTokenizer which can only tokenize sequences of chars
	/// </summary>
#pragma warning disable Lucene1000 // IncrementToken is already sealed in CharTokenizer
	public class CustomDelimitersTokenizer:CharTokenizer
#pragma warning restore Lucene1000
	{
		/// <summary>
		/// Default delimiter list when no delimiter specified
		/// </summary>
		public static readonly char[] DefaultDelimiters = new char[] {' ', '-', '/', ',', '.', ':', '|', '\n', '\r', '\t' };
		
		char[] _userDelimiters = null;

		/// <summary>
		/// Construct a new CustomDelimitersTokenizer using Default delimiter list with by default does not filter white spaces 
		/// </summary>
		/// <param name="input">A .NET TextReader</param>
		public CustomDelimitersTokenizer(TextReader input):this(input, DefaultDelimiters)
		{
		}

		/// <summary>
		/// Construct a new CustomDelimitersTokenizer using the user defined delimiters.
		/// while by default does not filter white spaces 
		/// </summary>
		/// <param name="input">A .NET TextReader</param>
		/// <param name="delimiters">A list of chars used to tokenize input</param>
		public CustomDelimitersTokenizer(TextReader input, char[] delimiters):this(input, delimiters, false)
		{
		}

		/// <summary>
		/// Construct a new CustomDelimitersTokenizer using Default delimiter list and user defined white space filter behavior
		/// </summary>
		/// <param name="input">A .NET TextReader</param>
		/// <param name="filterAllWhitespaces">Indicates the filter behavior of 
		///     Char.IsWhiteSpace.
		///     true: all the white spaces will be filtered out from tokenized results.
		///     false: white spaces will be converted to tokens.
		///     </param>
		public CustomDelimitersTokenizer(TextReader input, bool filterAllWhitespaces):this(input, DefaultDelimiters, filterAllWhitespaces)
		{
		}

		/// <summary>
		/// Construct a new CustomDelimitersTokenizer using User defined delimiter list and user defined white space filter behavior
		/// </summary>
		/// <param name="input">A .NET TextReader</param>
		/// <param name="delimiters">A list of chars used to tokenize input</param>
		/// <param name="filterAllWhitespaces">Indicates the filter behavior of 
		///     Char.IsWhiteSpace.
		///     true: all the white spaces will be filtered out from tokenized results.
		///     false: white spaces will be converted to tokens.
		///     </param>
		public CustomDelimitersTokenizer(TextReader input, char[] delimiters, bool filterAllWhitespaces):base(LuceneVersion.LUCENE_48, input)
		{
			// Assigned through the property, so passing null here also selects the default list.
			Delimiters = delimiters;
			FilterAllWhitespaces = filterAllWhitespaces;
		}		

		/// <summary>
		/// Get or Set delimiters being used
		/// </summary>
		public char[] Delimiters
		{
			// A null list falls back to DefaultDelimiters, so IsTokenChar never searches a null
			// array.
			get { return _userDelimiters ?? DefaultDelimiters; }
			set { _userDelimiters = value; }
		}

		/// <summary>
		/// Get or set the flag which indicates filter or not of all the white spaces
		/// </summary>
		public bool FilterAllWhitespaces { get; set; }

		protected override bool IsTokenChar(int codePoint)
		{
			// Characters beyond the BMP are neither delimiters nor whitespace.
			if (codePoint > char.MaxValue)
				return true;
			char c = (char)codePoint;
			var isWhiteSpace = FilterAllWhitespaces && char.IsWhiteSpace(c);
			// A char belongs to a token only if it is not in Delimiters and, when
			// FilterAllWhitespaces is set, is not whitespace. With the flag off, whitespace
			// missing from the list stays inside tokens: '\f' is not a default delimiter, so
			// "a\fb" stays one token.
			return Array.IndexOf(Delimiters, c) == -1 && !isWhiteSpace;
		}
	}
}
