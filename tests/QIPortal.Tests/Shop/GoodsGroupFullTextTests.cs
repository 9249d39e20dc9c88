using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FENDANIA.Shop;
using Lucene.Net.Analysis.Czech;
using TELVINIA.Web.Search;
using Xunit;

namespace QIPortal.Tests.Shop
{
	/// <summary>
	/// The goods groups' full-text index as the shop's search provider sets it up: keyed by "ic,u",
	/// the Czech analyzer without accents and with the aggressive stemmer, boosts per attribute.
	/// </summary>
	public class GoodsGroupFullTextTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "qiportal-fulltext-" + Guid.NewGuid().ToString("N"));

		private FullText createIndex()
		{
			var analyzer = new CzechAnalyzer(CzechAnalyzer.STOP_WORDS_AI) { AccentSensitive = false, UseAgressiveStemmer = true };
			var fullText = new FullText(typeof(IQIGoodsGroup), _dir, analyzer);
			fullText.ReIndex(new List<IndexingItem>
			{
				item("1,1", "Zahradní nábytek", "Lavice a stoly na zahradu"),
				item("2,1", "Nářadí", "Zahradní nůžky, hrábě"),
				item("3,1", "Osvětlení", "Lampy"),
			});
			return fullText;
		}

		private static IndexingItem item(string icu, string name, string description)
		{
			return new IndexingItem("icu", icu, new Dictionary<string, string> { { "GroupName", name }, { "GroupDescription", description } });
		}

		[Fact]
		public void Search_FindsGroupsByWordsWithoutAccents_BoostedAttributeFirst()
		{
			FullText fullText = createIndex();
			var boosts = new Hashtable { { "GroupName", 5f } };

			IList<SearchItem> hits = fullText.Search("icu", new[] { "GroupName", "GroupDescription" }, boosts, "zahradni", false);

			Assert.Equal(new[] { "1,1", "2,1" }, hits.Select(h => h.KeyValue).ToArray());
			Assert.Equal("Zahradní nábytek", hits[0].Values["GroupName"]);
		}

		[Fact]
		public void Index_ReplacesTheDocumentOfTheSameKey_AndAutocompleteMatchesTheStartOfAField()
		{
			FullText fullText = createIndex();
			fullText.Index(new[] { item("3,1", "Svítidla", "Lampy a lustry") });

			Assert.Equal("Svítidla", fullText.GetDocumentByKey("icu", "3,1").Get("GroupName"));
			Assert.Empty(fullText.Search("icu", new[] { "GroupName" }, null, "osvetleni", false));
			Assert.Equal(new[] { "3,1" }, fullText.Autocomplete("icu", new[] { "GroupName" }, "svit").Select(h => h.KeyValue).ToArray());
			// "lampy" is in the description, not at the start of a name.
			Assert.Empty(fullText.Autocomplete("icu", new[] { "GroupName" }, "lamp"));
		}

		[Fact]
		public void Search_WithAndOperator_NeedsEveryWord_AndSearchValueRegexDropsOtherCharacters()
		{
			FullText fullText = createIndex();
			var attributes = new[] { "GroupName", "GroupDescription" };

			Assert.Equal(2, fullText.Search("icu", attributes, null, "zahradni naradi", false).Count);

			fullText.UseAndOperator = true;
			Assert.Equal(new[] { "2,1" }, fullText.Search("icu", attributes, null, "zahradni naradi", false).Select(h => h.KeyValue).ToArray());

			// With every word required, a catalogue year the customer types finds nothing...
			Assert.Empty(fullText.Search("icu", attributes, null, "naradi 2024", false));
			// ...unless the search value is reduced to words of letters.
			fullText.SearchValueRegex = new System.Text.RegularExpressions.Regex(@"\p{L}+");
			Assert.Equal(new[] { "2,1" }, fullText.Search("icu", attributes, null, "naradi 2024", false).Select(h => h.KeyValue).ToArray());
		}

		public void Dispose()
		{
			if (Directory.Exists(_dir))
				Directory.Delete(_dir, true);
		}
	}
}
