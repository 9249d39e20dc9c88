using System.Collections;
using System.Collections.Generic;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Czech;
using Lucene.Net.QueryParsers;
using Lucene.Net.QueryParsers.Classic;
using Xunit;

namespace QIPortal.Tests.Telvinia
{
	public class WildcardMultiFieldQueryParserTests
	{
		static readonly string[] Fields = { "Name", "Code" };

		[Fact]
		public void FieldTermBecomesPrefixOrWildcardQuery()
		{
			WildcardMultiFieldQueryParser parser = new WildcardMultiFieldQueryParser(Fields, new CzechAnalyzer());
			Assert.Equal("Name:strom*", parser.Parse("Name:stromy").ToString());

			Hashtable boosts = new Hashtable { { "Name", 2f } };
			parser = new WildcardMultiFieldQueryParser(Fields, new CzechAnalyzer(), boosts);
			parser.UseFullWildCards = true;
			parser.AllowLeadingWildcard = true;
			Assert.Equal("(Name:strom^2.0 +Name:*strom*^2.0 spanFirst(Name:strom, 1)^2.0)^2.0", parser.Parse("Name:stromy").ToString());
		}

		[Fact]
		public void SeveralTokensFollowTheDefaultOperator()
		{
			WildcardMultiFieldQueryParser parser = new WildcardMultiFieldQueryParser(Fields, new CzechAnalyzer());
			Assert.Equal("Name:zeln Name:strom", parser.Parse("Name:zelené-stromy").ToString());

			parser.DefaultOperator = Operator.AND;
			Assert.Equal("Name:\"zeln strom\"", parser.Parse("Name:zelené-stromy").ToString());
		}

		[Fact]
		public void StopWordsAndFieldAnalyzers()
		{
			IDictionary<string, Analyzer> fieldAnalyzers = new Dictionary<string, Analyzer> { { "Code", new KeywordAnalyzer() } };
			WildcardMultiFieldQueryParser parser = new WildcardMultiFieldQueryParser(Fields, new CzechAnalyzer(), fieldAnalyzers);

			// A term that is only a stop word gives no clause; Code keeps its value whole.
			Assert.Equal("+Name:strom* +Code:ab-12*", parser.Parse("+Name:a +Name:stromy +Code:AB-12").ToString());
		}
	}
}
