using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace Lucene.Net.Analysis.Czech
{
	/// <summary>
	/// Analyzer for Czech text: BasicTokenizer (CustomDelimitersTokenizer unless another tokenizer type
	/// is set), lower case, diacritics folded unless AccentSensitive, stop words removed, then CzechFilter
	/// with the light or the aggressive stemmer (the accent-insensitive variant unless AccentSensitive).
	/// </summary>
	public class CzechAnalyzer : Analyzer
	{
		/// <summary>
		/// Czech stop words with diacritics (Lucene's Czech stop word list).
		/// </summary>
		public static readonly string[] STOP_WORDS = getDefaultStopWords();

		/// <summary>
		/// STOP_WORDS without diacritics, for the accent-insensitive analysis.
		/// </summary>
		public static readonly string[] STOP_WORDS_AI = foldStopWords(STOP_WORDS);

		private readonly string[] _stopWords;
		private bool _accentSensitive = false;
		private bool _useAgressiveStemmer = false;
		private Type _basicTokenizer = typeof(CustomDelimitersTokenizer);

		/// <summary>
		/// Uses STOP_WORDS or STOP_WORDS_AI, as AccentSensitive says.
		/// </summary>
		public CzechAnalyzer()
			: this(null)
		{
		}

		/// <summary>
		/// Uses the given stop words; they must be in the form the analysis gives (lower case, without
		/// diacritics unless AccentSensitive).
		/// </summary>
		public CzechAnalyzer(string[] stopWords)
		{
			_stopWords = stopWords;
		}

		public bool AccentSensitive
		{
			get { return _accentSensitive; }
			set { _accentSensitive = value; }
		}

		public bool UseAgressiveStemmer
		{
			get { return _useAgressiveStemmer; }
			set { _useAgressiveStemmer = value; }
		}

		/// <summary>
		/// The Tokenizer type splitting the text; it needs a (LuceneVersion, TextReader) or a (TextReader)
		/// constructor.
		/// </summary>
		public Type BasicTokenizer
		{
			get { return _basicTokenizer; }
			set
			{
				if (value == null || !typeof(Tokenizer).IsAssignableFrom(value))
					throw new ArgumentException("BasicTokenizer must be a Lucene Tokenizer type.");
				_basicTokenizer = value;
			}
		}

		protected override TokenStreamComponents CreateComponents(string fieldName, TextReader reader)
		{
			Tokenizer source = createTokenizer(reader);
			TokenStream result = new LowerCaseFilter(LuceneVersion.LUCENE_48, source);
			if (!_accentSensitive)
				result = new ASCIIFoldingFilter(result);
			string[] stopWords = _stopWords ?? (_accentSensitive ? STOP_WORDS : STOP_WORDS_AI);
			result = new StopFilter(LuceneVersion.LUCENE_48, result, new CharArraySet(LuceneVersion.LUCENE_48, stopWords, false));
			result = new CzechFilter(result, _useAgressiveStemmer, _accentSensitive);
			return new TokenStreamComponents(source, result);
		}

		private Tokenizer createTokenizer(TextReader reader)
		{
			if (_basicTokenizer.GetConstructor(new Type[] { typeof(LuceneVersion), typeof(TextReader) }) != null)
				return (Tokenizer)Activator.CreateInstance(_basicTokenizer, LuceneVersion.LUCENE_48, reader);
			return (Tokenizer)Activator.CreateInstance(_basicTokenizer, reader);
		}

		private static string[] getDefaultStopWords()
		{
			List<string> words = new List<string>();
			foreach (string word in Lucene.Net.Analysis.Cz.CzechAnalyzer.DefaultStopSet)
				words.Add(word);
			return words.ToArray();
		}

		private static string[] foldStopWords(string[] stopWords)
		{
			HashSet<string> words = new HashSet<string>();
			for (int i = 0; i < stopWords.Length; i++)
				words.Add(CzechSuffixRules.Fold(stopWords[i]));
			return new List<string>(words).ToArray();
		}
	}
}
