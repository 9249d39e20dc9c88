using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using Lucene.Net.Util;
using LuceneDirectory = Lucene.Net.Store.Directory;
using FSDirectory = Lucene.Net.Store.FSDirectory;

namespace TELVINIA.Web.Search
{
    /// <summary>
    /// Full-text index of one entity type in a folder: documents keyed by a key field (e.g. "icu"),
    /// one text field per indexed attribute; search over chosen attributes with per-field boosts and
    /// autocomplete of the beginning of a field. Values pass through the field's regex (if any)
    /// before indexing, keywords through SearchValueRegex before searching.
    /// </summary>
    public class FullText
    {
        private readonly Type _entityType;
        private readonly string _directoryPath;
        private readonly Analyzer _defaultAnalyzer;
        private readonly object _syncRoot = new object();

        public FullText(Type entityType, string directory, Analyzer defaultAnalyzer)
        {
            _entityType = entityType;
            _directoryPath = directory;
            _defaultAnalyzer = defaultAnalyzer ?? new Lucene.Net.Analysis.Standard.StandardAnalyzer(LuceneVersion.LUCENE_48);
            MaxResults = 1000;
            MaxClauseCount = BooleanQuery.MaxClauseCount;
            StoreValuesInIndex = true;
        }

        #region Settings

        /// <summary>Analyzers of single fields; other fields use the default analyzer.</summary>
        public IDictionary<string, Analyzer> FieldAnalyzers { get; set; }

        /// <summary>A field's value is indexed as the matches of its regex, joined by spaces.</summary>
        public IDictionary<string, Regex> FieldRegexes { get; set; }

        /// <summary>Keywords are searched as the matches of this regex, joined by spaces.</summary>
        public Regex SearchValueRegex { get; set; }

        /// <summary>Field values are stored in the index and returned with the hits.</summary>
        public bool StoreValuesInIndex { get; set; }

        /// <summary>A keyword matches anywhere in a word; otherwise at the word's beginning.</summary>
        public bool UseFullWildCards { get; set; }

        /// <summary>Every keyword must match; otherwise any one.</summary>
        public bool UseAndOperator { get; set; }

        /// <summary>Each hit carries the score's explanation under the value "Explanation".</summary>
        public bool CreateExplanation { get; set; }

        /// <summary>Fields are indexed without length normalisation.</summary>
        public bool OmitFieldNormalization { get; set; }

        /// <summary>Highest number of clauses of an expanded query.</summary>
        public int MaxClauseCount { get; set; }

        /// <summary>Highest number of hits returned.</summary>
        public int MaxResults { get; set; }

        #endregion

        #region Index

        public bool IndexExists()
        {
            using (LuceneDirectory dir = openDirectory())
                return DirectoryReader.IndexExists(dir);
        }

        /// <summary>
        /// The document stored under the key; null when the index or the document does not exist.
        /// </summary>
        public Document GetDocumentByKey(string keyName, string keyValue)
        {
            lock (_syncRoot)
            {
                using (LuceneDirectory dir = openDirectory())
                {
                    if (!DirectoryReader.IndexExists(dir))
                        return null;
                    using (DirectoryReader reader = DirectoryReader.Open(dir))
                    {
                        IndexSearcher searcher = new IndexSearcher(reader);
                        TopDocs top = searcher.Search(new TermQuery(new Term(keyName, keyValue)), 1);
                        return top.ScoreDocs.Length == 0 ? null : searcher.Doc(top.ScoreDocs[0].Doc);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the items to the index, replacing the documents with the same keys.
        /// </summary>
        public void Index(IList<IndexingItem> items)
        {
            write(items, OpenMode.CREATE_OR_APPEND);
        }

        /// <summary>
        /// Builds the index anew from the items.
        /// </summary>
        public void ReIndex(IList<IndexingItem> items)
        {
            write(items, OpenMode.CREATE);
        }

        private void write(IList<IndexingItem> items, OpenMode mode)
        {
            lock (_syncRoot)
            {
                using (LuceneDirectory dir = openDirectory())
                {
                    IndexWriterConfig config = new IndexWriterConfig(LuceneVersion.LUCENE_48, createAnalyzer()) { OpenMode = mode };
                    using (IndexWriter writer = new IndexWriter(dir, config))
                    {
                        if (items != null)
                        {
                            foreach (IndexingItem item in items)
                            {
                                Document doc = createDocument(item);
                                if (mode == OpenMode.CREATE)
                                    writer.AddDocument(doc);
                                else
                                    writer.UpdateDocument(new Term(item.KeyName, item.KeyValue), doc);
                            }
                        }
                        writer.Commit();
                    }
                }
            }
        }

        private Document createDocument(IndexingItem item)
        {
            Document doc = new Document();
            doc.Add(new StringField(item.KeyName, item.KeyValue, Field.Store.YES));
            FieldType type = new FieldType(StoreValuesInIndex ? TextField.TYPE_STORED : TextField.TYPE_NOT_STORED) { OmitNorms = OmitFieldNormalization };
            if (item.Values != null)
            {
                foreach (KeyValuePair<string, string> pair in item.Values)
                {
                    if (string.IsNullOrEmpty(pair.Value) || pair.Key == item.KeyName)
                        continue;
                    Regex regex;
                    string value = FieldRegexes != null && FieldRegexes.TryGetValue(pair.Key, out regex) ? matches(regex, pair.Value) : pair.Value;
                    doc.Add(new Field(pair.Key, value, type));
                }
            }
            return doc;
        }

        #endregion

        #region Search

        /// <summary>
        /// Documents whose attributes hold the keywords, best first. Each keyword is analysed as the
        /// field is and must match a word's beginning (anywhere with UseFullWildCards, within edit
        /// distance with fuzzy); boosts (attribute name -> float) weigh the attributes.
        /// </summary>
        public IList<SearchItem> Search(string keyName, IList<string> attributes, IDictionary boosts, string keywords, bool fuzzy)
        {
            if (SearchValueRegex != null)
                keywords = matches(SearchValueRegex, keywords);
            if (string.IsNullOrWhiteSpace(keywords) || attributes == null || attributes.Count == 0)
                return new List<SearchItem>();

            BooleanQuery query = new BooleanQuery();
            Analyzer analyzer = createAnalyzer();
            foreach (string word in keywords.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                BooleanQuery wordQuery = new BooleanQuery();
                foreach (string field in attributes)
                {
                    foreach (string token in analyze(analyzer, field, word))
                    {
                        Term term = new Term(field, token);
                        Query q;
                        if (fuzzy)
                            q = new FuzzyQuery(term);
                        else if (UseFullWildCards)
                            q = new WildcardQuery(new Term(field, "*" + token + "*"));
                        else
                            q = new PrefixQuery(term);
                        if (boosts != null && boosts[field] is float)
                            q.Boost = (float)boosts[field];
                        wordQuery.Add(q, Occur.SHOULD);
                    }
                }
                if (wordQuery.Clauses.Count > 0)
                    query.Add(wordQuery, UseAndOperator ? Occur.MUST : Occur.SHOULD);
            }
            return search(keyName, query);
        }

        /// <summary>
        /// Documents in which one of the attributes begins with the keywords' first word.
        /// </summary>
        public IList<SearchItem> Autocomplete(string keyName, IList<string> attributes, string keywords)
        {
            if (SearchValueRegex != null)
                keywords = matches(SearchValueRegex, keywords);
            if (string.IsNullOrWhiteSpace(keywords) || attributes == null || attributes.Count == 0)
                return new List<SearchItem>();

            BooleanQuery query = new BooleanQuery();
            Analyzer analyzer = createAnalyzer();
            string word = keywords.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)[0];
            foreach (string field in attributes)
            {
                foreach (string token in analyze(analyzer, field, word))
                    query.Add(new SpanWildcardQuery(new Term(field, token + "*")), Occur.SHOULD);
            }
            return search(keyName, query);
        }

        private IList<SearchItem> search(string keyName, Query query)
        {
            List<SearchItem> result = new List<SearchItem>();
            if (query is BooleanQuery && ((BooleanQuery)query).Clauses.Count == 0)
                return result;
            lock (_syncRoot)
            {
                BooleanQuery.MaxClauseCount = MaxClauseCount;
                using (LuceneDirectory dir = openDirectory())
                using (DirectoryReader reader = DirectoryReader.Open(dir))
                {
                    IndexSearcher searcher = new IndexSearcher(reader);
                    TopDocs top = searcher.Search(query, Math.Max(1, MaxResults));
                    foreach (ScoreDoc hit in top.ScoreDocs)
                    {
                        Document doc = searcher.Doc(hit.Doc);
                        Dictionary<string, string> values = new Dictionary<string, string>();
                        foreach (IIndexableField field in doc.Fields)
                        {
                            if (field.Name != keyName && !values.ContainsKey(field.Name))
                                values.Add(field.Name, field.GetStringValue());
                        }
                        if (CreateExplanation)
                            values["Explanation"] = searcher.Explain(query, hit.Doc).ToString();
                        result.Add(new SearchItem(_entityType, doc.Get(keyName), hit.Score, values));
                    }
                }
            }
            return result;
        }

        #endregion

        #region Helpers

        private LuceneDirectory openDirectory()
        {
            return FSDirectory.Open(new DirectoryInfo(_directoryPath));
        }

        private Analyzer createAnalyzer()
        {
            if (FieldAnalyzers == null || FieldAnalyzers.Count == 0)
                return _defaultAnalyzer;
            return new PerFieldAnalyzerWrapper(_defaultAnalyzer, FieldAnalyzers);
        }

        private static IList<string> analyze(Analyzer analyzer, string field, string text)
        {
            List<string> tokens = new List<string>();
            using (TokenStream stream = analyzer.GetTokenStream(field, text))
            {
                ICharTermAttribute term = stream.AddAttribute<ICharTermAttribute>();
                stream.Reset();
                while (stream.IncrementToken())
                    tokens.Add(term.ToString());
                stream.End();
            }
            return tokens;
        }

        private static string matches(Regex regex, string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            List<string> parts = new List<string>();
            foreach (Match m in regex.Matches(value))
                parts.Add(m.Value);
            return string.Join(" ", parts);
        }

        #endregion
    }
}
