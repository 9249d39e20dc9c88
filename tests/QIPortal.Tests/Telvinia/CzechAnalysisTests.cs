using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Czech;
using Lucene.Net.Analysis.TokenAttributes;
using Xunit;

namespace QIPortal.Tests.Telvinia
{
	public class CzechAnalysisTests
	{
		// Each token as "term/position increment".
		internal static List<string> Analyze(Analyzer analyzer, string text)
		{
			List<string> tokens = new List<string>();
			using (TokenStream ts = analyzer.GetTokenStream(null, new StringReader(text)))
			{
				ICharTermAttribute term = ts.AddAttribute<ICharTermAttribute>();
				IPositionIncrementAttribute posIncr = ts.AddAttribute<IPositionIncrementAttribute>();
				ts.Reset();
				while (ts.IncrementToken())
					tokens.Add(term + "/" + posIncr.PositionIncrement);
				ts.End();
			}
			return tokens;
		}

		[Fact]
		public void AnalyzerSplitsStemsAndDropsStopWords()
		{
			string text = "Červené domečky a zelených stromů, 12ks";

			CzechAnalyzer aggressive = new CzechAnalyzer { AccentSensitive = true, UseAgressiveStemmer = true };
			// "a" is a stop word: it leaves a gap; a term with a digit is not stemmed.
			Assert.Equal(new[] { "červn/1", "dom/1", "zeln/2", "strom/1", "12ks/1" }, Analyze(aggressive, text));

			CzechAnalyzer light = new CzechAnalyzer(CzechAnalyzer.STOP_WORDS) { AccentSensitive = true };
			Assert.Equal(new[] { "červn/1", "domečk/1", "zeln/2", "strom/1", "12ks/1" }, Analyze(light, text));
		}

		[Fact]
		public void AccentInsensitiveAnalysisIgnoresDiacritics()
		{
			CzechAnalyzer analyzer = new CzechAnalyzer { UseAgressiveStemmer = true };

			Assert.Equal(Analyze(analyzer, "Červené domečky který stromů"), Analyze(analyzer, "cervene domecky ktery stromu"));
			Assert.Equal(new[] { "cervn/1", "dom/1", "strom/2" }, Analyze(analyzer, "cervene domecky ktery stromu"));
			Assert.Contains("ktery", CzechAnalyzer.STOP_WORDS_AI);

			// With accents kept, the unaccented spelling is neither a stop word nor stemmed the same way.
			CzechAnalyzer sensitive = new CzechAnalyzer { AccentSensitive = true, UseAgressiveStemmer = true };
			Assert.Equal(new[] { "červn/1", "ktr/1" }, Analyze(sensitive, "červené ktery který"));
		}
	}
}
