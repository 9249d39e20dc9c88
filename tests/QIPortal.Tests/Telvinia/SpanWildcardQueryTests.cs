using System.Collections.Generic;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using TELVINIA.Web.Search;
using Xunit;

namespace QIPortal.Tests.Telvinia
{
	public class SpanWildcardQueryTests
	{
		[Fact]
		public void MatchesWildcardOnlyAtFirstPosition()
		{
			using (RAMDirectory dir = new RAMDirectory())
			{
				IndexWriterConfig config = new IndexWriterConfig(LuceneVersion.LUCENE_48, new WhitespaceAnalyzer(LuceneVersion.LUCENE_48));
				using (IndexWriter writer = new IndexWriter(dir, config))
				{
					string[] names = { "stromy zelené", "zelené stromy", "stromek u cesty", "strana" };
					for (int i = 0; i < names.Length; i++)
					{
						Document doc = new Document();
						doc.Add(new StringField("id", (i + 1).ToString(), Field.Store.YES));
						doc.Add(new TextField("Name", names[i], Field.Store.NO));
						writer.AddDocument(doc);
					}
				}

				using (DirectoryReader reader = DirectoryReader.Open(dir))
				{
					IndexSearcher searcher = new IndexSearcher(reader);
					TopDocs hits = searcher.Search(new SpanWildcardQuery(new Term("Name", "strom*")), 10);
					List<string> ids = new List<string>();
					foreach (ScoreDoc hit in hits.ScoreDocs)
						ids.Add(searcher.Doc(hit.Doc).Get("id"));
					ids.Sort();
					Assert.Equal(new[] { "1", "3" }, ids);
				}
			}
		}
	}
}
