/*
 * Replaces each incoming token's text with a Czech stem, either from a stemmer chosen by the
 * aggressive and accent flags or from one passed in. Term-to-stem results can be kept in a
 * caller-supplied dictionary so repeated terms skip the stemmer. Terms containing any digit are
 * passed through unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis.TokenAttributes;

namespace Lucene.Net.Analysis.Czech
{
	public class CzechFilter:TokenFilter
	{

        private IStemmer _stemmer = null;
		private readonly ICharTermAttribute _termAtt;

		public CzechFilter(TokenStream tokenStream, bool agressive, bool accentSensitive)
			: this(tokenStream, agressive, accentSensitive, null)
		{			
		}

		/// <summary>
		/// Null disables memoizing; a non-null dictionary is written to, so sharing it shares stems
		/// between filters.
		/// </summary>
		private IDictionary<string, string> _cache = null;

		public CzechFilter(TokenStream tokenStream, bool agressive, bool accentSensitive, IDictionary<string, string> cache)
			: base(tokenStream)
		{
			_cache = cache;
			_termAtt = AddAttribute<ICharTermAttribute>();

			try
			{
				// Two flags pick one of four stemmers, e.g. agressive=false, accentSensitive=false
				// gives CzechStemmerLightAI.
				_stemmer = agressive ?
					(!accentSensitive ? new CzechStemmerAgressiveAI() as IStemmer : new CzechStemmerAgressive() as IStemmer) :
					(!accentSensitive ? new CzechStemmerLightAI() as IStemmer : new CzechStemmerLight() as IStemmer);				
			}
			catch (System.Exception ex)
			{
				throw new System.SystemException(ex.ToString());
			}
		}

		public CzechFilter(TokenStream tokenStream, IStemmer stemmer, IDictionary<string, string> cache)
			: base(tokenStream)
		{
			_cache = cache;
			_termAtt = AddAttribute<ICharTermAttribute>();
			_stemmer = stemmer;			
		}

		public IDictionary<string, string> Cache
		{
			get { return _cache; }
		}

		public override sealed bool IncrementToken()
		{
			if (!m_input.IncrementToken())
				return false;

			string term = _termAtt.ToString();
			string stem = term;
			// The digit test runs first, so "abc2" never touches the cache and keeps stem == term;
			// on a cache hit TryGetValue sets stem and stemming is skipped.
			if (!term.Any(c => char.IsDigit(c)) && (Cache == null || !Cache.TryGetValue(term, out stem)))
			{
				stem = _stemmer.Stem(term);

				if (Cache != null)
				{
					// Only freshly computed stems are stored; hits are not rewritten.
					Cache[term] = stem;
				}
			}

			// Only the term text changes; offsets, type and position increment stay as they came, so
			// positions still match the source text.
			_termAtt.SetEmpty().Append(stem);

			return true;
		}

		private string removeEndingNumbers(string result) {
			if(!string.IsNullOrEmpty(result))
			{
				var lastNumberPosition = result.Length;
				while (lastNumberPosition > 0)
				{
					char c = result[lastNumberPosition - 1];
					if (char.IsNumber(c))
						lastNumberPosition--;
					else break;
				}
				if (lastNumberPosition > 0 && lastNumberPosition != result.Length)
					result = result.Remove(lastNumberPosition, result.Length - lastNumberPosition);
			}
			return result;
		}
	}
}
