using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lucene.Net;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;
using Lucene.Net.Util;
using Token = Lucene.Net.Analysis.Token;

namespace Lucene.Net.QueryParsers
{
    /// <summary>
    /// A modified version of MultiFieldQueryParser that will modify any phrase queries into a prefix query.
    /// </summary>	
	public class WildcardMultiFieldQueryParser : MultiFieldQueryParser
	{
		IDictionary<string, Analyzer> _analyzers = null;
		bool _useFullWildCards = false;

		public WildcardMultiFieldQueryParser(string[] fields, Analyzer analyzer, IDictionary boosts)
			: base(LuceneVersion.LUCENE_48, fields, analyzer, toBoosts(boosts))
		{

		}
		
		public WildcardMultiFieldQueryParser(string[] fields, Analyzer analyzer)
			: base(LuceneVersion.LUCENE_48, fields, analyzer)
		{

		}
		
		public WildcardMultiFieldQueryParser(string[] fields, Analyzer mainAnalyzer, 
			IDictionary<string, Analyzer> fieldAnalyzers, IDictionary boosts)
			: base(LuceneVersion.LUCENE_48, fields, mainAnalyzer, toBoosts(boosts))
		{

			initialize(fieldAnalyzers);
		}
		
		public WildcardMultiFieldQueryParser(string[] fields, Analyzer mainAnalyzer, 
			IDictionary<string, Analyzer> fieldAnalyzers)
			: base(LuceneVersion.LUCENE_48, fields, mainAnalyzer)
		{
			
			initialize(fieldAnalyzers);
		}

		/// <summary>
		/// When set, a * will be added before and after a term e.g. tes becomes *tes*.  This will make your search 
		/// as broad as possible: terms that start with the term and terms that have the term in it.
		/// Otherwise a single term becomes a prefix query.
		/// </summary>
		public bool UseFullWildCards
		{
			get { return _useFullWildCards; }
			set { _useFullWildCards = value; }
		}
		
		void initialize(IDictionary<string, Analyzer> fieldAnalyzers) 
		{
			_analyzers = fieldAnalyzers;
		}

		/// <summary>
		/// Field boosts come as a map of field name to boxed float; the base parser takes them typed.
		/// </summary>
		static IDictionary<string, float> toBoosts(IDictionary boosts)
		{
			if (boosts == null)
				return null;
			Dictionary<string, float> result = new Dictionary<string, float>();
			foreach (DictionaryEntry entry in boosts)
				result[(string)entry.Key] = (float)entry.Value;
			return result;
		}

		/// <summary>
		/// Translate the queryText into a string array of tokens
		/// </summary>
		ArrayList getTokens(String field, String queryText, out int positionCount, out bool severalTokensAtSamePosition) 
		{
			// Translate the query into tokens
			TokenStream source  = getFieldAnalyzer(field).GetTokenStream(field, new System.IO.StringReader(queryText));
			ICharTermAttribute termAtt = source.AddAttribute<ICharTermAttribute>();
			IPositionIncrementAttribute posIncrAtt = source.AddAttribute<IPositionIncrementAttribute>();
			IOffsetAttribute offsetAtt = source.AddAttribute<IOffsetAttribute>();
			ArrayList list      = ArrayList.Synchronized(new ArrayList(10));
			positionCount = 0;
			severalTokensAtSamePosition = false;
			source.Reset();
			
			while (true) 
			{
				Token t;
				try 
				{
					// A read failure is treated as the end of the stream, and the tokens read so
					// far are kept.
					t = null;
					if (source.IncrementToken())
					{
						t = new Token(termAtt.ToString(), offsetAtt.StartOffset, offsetAtt.EndOffset);
						t.PositionIncrement = posIncrAtt.PositionIncrement;
					}
				}
				catch (System.IO.IOException) 
				{
					t = null;
				}
				if (t == null) 
				{
					break;
				}
				list.Add(t);
				// A zero increment marks a token stacked on the previous position, such as a
				// synonym.
				if (t.PositionIncrement != 0)
					positionCount += t.PositionIncrement;
				else
					severalTokensAtSamePosition = true;
			}
			try 
			{
				source.End();
				source.Dispose();
			}
			catch (System.IO.IOException) 
			{
				// ignore
			}
			return list;
		}

		/// <summary>
		/// Overrides Lucene.Net.QueryParsers.GetFieldQuery so that single terms will be translated into prefix or wildcard queries.
		/// </summary>
		protected override Query GetFieldQuery(string field, string queryText, bool quoted)
		{
			// A null field is handed to the base parser.
			if (field == null) {
				return base.GetFieldQuery(field, queryText, quoted);
			}
			
			int positionCount = 0;
			bool severalTokensAtSamePosition = false;

			// Use the analyzer to get all the tokens, and then build a TermQuery,
			// PhraseQuery, or BooleanQuery based on what we got.

			ArrayList tokens = getTokens(field, queryText, out positionCount, out severalTokensAtSamePosition);

			// Input that analyzes to no tokens, such as only stop words, produces no query.
			if (tokens.Count == 0)
				return null;
			else if (tokens.Count == 1) {
				Token token = (Token)tokens[0];

				if (UseFullWildCards)
					return GetWildcardQuery(field, "*" + token.ToString() + "*");
				else
					return GetPrefixQuery(field, token.ToString());
			}
			else {
				// Source tokens might contain synonyms and can contain
				// terms at the same position, treat this differently
				if (severalTokensAtSamePosition) {
					// Several tokens sharing one position are synonyms of a single word, so any
					// one of them may match.
					if (positionCount == 1) {
						BooleanQuery q = new BooleanQuery(true);
						for (int i = 0; i < tokens.Count; i++) {
							Token token = (Token)tokens[i];
							Query currentQuery;
							if (UseFullWildCards)
								currentQuery = GetWildcardQuery(field, "*" + token.ToString() + "*");
							else
								currentQuery = GetPrefixQuery(field, token.ToString());

							q.Add(currentQuery, Occur.SHOULD);
						}
						return q;
					}
					else {
						MultiPhraseQuery mpq = new MultiPhraseQuery();
						mpq.Slop = PhraseSlop;
						ArrayList multiTerms = new ArrayList();
						// Starting at -1 makes the first token's increment of 1 land on position
						// 0.
						int position = -1;
						for (int i = 0; i < tokens.Count; i++) {
							Token token = (Token)tokens[i];

							// Terms collected for one position are flushed as a group when the
							// next token moves forward.
							if (token.PositionIncrement > 0 && multiTerms.Count > 0) {
								if (EnablePositionIncrements) {
									mpq.Add((Term[])multiTerms.ToArray(typeof(Term)), position);
								} else {
									mpq.Add((Term[])multiTerms.ToArray(typeof(Term)));
								}

								multiTerms.Clear();
							}

							position += token.PositionIncrement;
							multiTerms.Add(new Term(field, token.ToString()));
						}
						if (EnablePositionIncrements) {
							mpq.Add((Term[])multiTerms.ToArray(typeof(Term)), position);
						} else {
							mpq.Add((Term[])multiTerms.ToArray(typeof(Term)));
						}
						return mpq;
					}
				}
				else {
					ArrayList clauses = ArrayList.Synchronized(new ArrayList(10));

					string[] fieldNames;
					if (field != null)
						fieldNames = new string[] { field };
					else
						fieldNames = this.m_fields;

					for (int j = 0; j < fieldNames.Length; j++) {
						string _field = fieldNames[j];

						// With the AND operator, or for an untokenized field, the tokens must
						// appear together as a phrase within the parser's slop.
						if (DefaultOperator == Operator.AND || _field.StartsWith("$untokenized$")) {
							// When operator is AND, it means that all tokens must match.

							PhraseQuery phraseQuery = new PhraseQuery();
							phraseQuery.Slop = PhraseSlop;
							int pos = -1;
							for (int i = 0; i < tokens.Count; i++) {
								Token t = (Token)tokens[i];
								Term currentTerm = new Term(_field, t.ToString());

								if (EnablePositionIncrements) {
									pos += t.PositionIncrement;
									phraseQuery.Add(currentTerm, pos);
								} else {
									phraseQuery.Add(currentTerm);
								}
							}
							if (_field.StartsWith("$untokenized$")) {
								// 13 is the length of "$untokenized$", so "$untokenized$title"
								// looks up the boost for "title".
								string realField = _field.Substring(13);
								float boost = 1.0f;
								if (m_boosts != null && m_boosts.ContainsKey(realField))
									boost *= m_boosts[realField];
								phraseQuery.Boost = boost;
							}
							// With a single configured field, the phrase is returned without a
							// boolean wrapper.
							if (m_fields.Length == 1)
								return phraseQuery;
							clauses.Add(new BooleanClause(phraseQuery, Occur.SHOULD));

						} else {
							// When operator is OR, then any of the tokens needs to be present

							for (int i = 0; i < tokens.Count; i++) {
								Token t = (Token)tokens[i];

								if (UseFullWildCards)
									clauses.Add(new BooleanClause(GetWildcardQuery(field, "*" + t.ToString() + "*"), Occur.SHOULD));
								else {
									Term currentTerm = new Term(_field, t.ToString());
									TermQuery tq = new TermQuery(currentTerm);
									clauses.Add(new BooleanClause(tq, Occur.SHOULD));
								}
							}
						}
					}
					return GetBooleanQuery(clauses.Cast<BooleanClause>().ToList(), true);
				}
			}
		}
		
		Analyzer getFieldAnalyzer(string field) 
		{
			if (_analyzers == null)
				return Analyzer;
			
			Analyzer analyzer;
			// Fields without their own analyzer fall back to the main analyzer.
			if (!_analyzers.TryGetValue(field, out analyzer)) 
			{
				return Analyzer;
			}
			return analyzer;
		}

		/// <summary>
		/// Overrides Lucene.Net.QueryParsers.GetWildcardQuery so that a wildcard query also favours exact matches
		/// and matches at the first position of the field.
		/// A field of * only matches all documents when the term is * as well.
		/// </summary>
		protected override Query GetWildcardQuery(string field, string termStr)  
		{
		    if (field == null)
		        return base.GetWildcardQuery(field, termStr);
		    
		    // A "*" field gives match-all only for a "*" term; any other term falls through and is
		    // searched in a field literally named "*".
		    if ("*".Equals(field))
		    {
		        if ("*".Equals(termStr)) 
					return new MatchAllDocsQuery();
		    }
            // The exact-term and first-position clauses use the pattern with every * removed, so
            // "*tes*" becomes "tes".
            var termQuery = new TermQuery(new Term(field, termStr.Replace("*", "")));
		    var wildcardQuery = base.GetWildcardQuery(field, termStr);
		    // An end of 1 means the span must end by position 1, so this matches only when the
		    // term is the first token of the field.
		    var spanFirstQuery = new SpanFirstQuery(new SpanTermQuery(new Term(field, termStr.Replace("*", ""))), 1);

		    var fullQuery = new BooleanQuery();
		    fullQuery.Add(new BooleanClause(termQuery, Occur.SHOULD));
		    // Only the wildcard clause is required; the exact and first-position clauses add score
		    // to documents that already match it.
		    fullQuery.Add(new BooleanClause(wildcardQuery, Occur.MUST));
		    fullQuery.Add(new BooleanClause(spanFirstQuery, Occur.SHOULD));
		    
		    // The boost is set on each inner clause and on the combined query.
		    if (m_boosts != null && m_boosts.ContainsKey(field))
		    {
		        var boost = m_boosts[field];
		        termQuery.Boost = boost;
		        wildcardQuery.Boost = boost;
		        spanFirstQuery.Boost = boost;
		        fullQuery.Boost = boost;
		    }

		    return fullQuery;
		}
	}
}
