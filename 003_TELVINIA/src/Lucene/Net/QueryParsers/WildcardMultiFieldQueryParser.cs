using System;
using System.Collections;
using System.Collections.Generic;
using Lucene.Net;
using Lucene.Net.Analysis;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Search.Spans;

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
			: base(fields,analyzer, boosts)
		{

		}
		
		public WildcardMultiFieldQueryParser(string[] fields, Analyzer analyzer)
			: base(fields,analyzer)
		{

		}
		
		public WildcardMultiFieldQueryParser(string[] fields, Analyzer mainAnalyzer, 
			IDictionary<string, Analyzer> fieldAnalyzers, IDictionary boosts)
			: base(fields,mainAnalyzer, boosts)
		{

			initialize(fieldAnalyzers);
		}
		
		public WildcardMultiFieldQueryParser(string[] fields, Analyzer mainAnalyzer, 
			IDictionary<string, Analyzer> fieldAnalyzers)
			: base(fields,mainAnalyzer)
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
		/// Translate the queryText into a string array of tokens
		/// </summary>
		ArrayList getTokens(String field, String queryText, out int positionCount, out bool severalTokensAtSamePosition) 
		{
			// Translate the query into tokens
			TokenStream source  = getFieldAnalyzer(field).TokenStream(field, new System.IO.StringReader(queryText));
			ArrayList list      = ArrayList.Synchronized(new ArrayList(10));
			positionCount = 0;
			severalTokensAtSamePosition = false;
			
			while (true) 
			{
				Token t;
				try 
				{
					// A read failure is treated as the end of the stream, and the tokens read so
					// far are kept.
					t = source.Next();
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
				if (t.GetPositionIncrement() != 0)
					positionCount += t.GetPositionIncrement();
				else
					severalTokensAtSamePosition = true;
			}
			try 
			{
				source.Close();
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
		public override Query GetFieldQuery(string field, string queryText)
		{
			// A null field is handed to the base parser.
			if (field == null) {
				return base.GetFieldQuery(field, queryText);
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
					return GetWildcardQuery(field, "*" + token.TermText() + "*");
				else
					return GetPrefixQuery(field, token.TermText());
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
								currentQuery = GetWildcardQuery(field, "*" + token.TermText() + "*");
							else
								currentQuery = GetPrefixQuery(field, token.TermText());

							q.Add(currentQuery, BooleanClause.Occur.SHOULD);
						}
						return q;
					}
					else {
						MultiPhraseQuery mpq = new MultiPhraseQuery();
						mpq.SetSlop(GetPhraseSlop());
						ArrayList multiTerms = new ArrayList();
						// Starting at -1 makes the first token's increment of 1 land on position
						// 0.
						int position = -1;
						for (int i = 0; i < tokens.Count; i++) {
							Token token = (Token)tokens[i];

							// Terms collected for one position are flushed as a group when the
							// next token moves forward.
							if (token.GetPositionIncrement() > 0 && multiTerms.Count > 0) {
								if (GetEnablePositionIncrements()) {
									mpq.Add((Term[])multiTerms.ToArray(typeof(Term)), position);
								} else {
									mpq.Add((Term[])multiTerms.ToArray(typeof(Term)));
								}

								multiTerms.Clear();
							}

							position += token.GetPositionIncrement();
							multiTerms.Add(new Term(field, token.TermText()));
						}
						if (GetEnablePositionIncrements()) {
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
						fieldNames = this.fields;

					for (int j = 0; j < fieldNames.Length; j++) {
						string _field = fieldNames[j];

						// With the AND operator, or for an untokenized field, the tokens must
						// appear together as a phrase within the parser's slop.
						if (GetDefaultOperator() == AND_OPERATOR || _field.StartsWith("$untokenized$")) {
							// When operator is AND, it means that all tokens must match.

							PhraseQuery phraseQuery = new PhraseQuery();
							phraseQuery.SetSlop(GetPhraseSlop());
							int pos = -1;
							for (int i = 0; i < tokens.Count; i++) {
								Token t = (Token)tokens[i];
								Term currentTerm = new Term(_field, t.TermText());

								if (GetEnablePositionIncrements()) {
									pos += t.GetPositionIncrement();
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
								if (boosts != null && boosts.Contains(realField))
									boost *= (float)boosts[realField];
								phraseQuery.SetBoost(boost);
							}
							// With a single configured field, the phrase is returned without a
							// boolean wrapper.
							if (fields.Length == 1)
								return phraseQuery;
							clauses.Add(new BooleanClause(phraseQuery, BooleanClause.Occur.SHOULD));

						} else {
							// When operator is OR, then any of the tokens needs to be present

							for (int i = 0; i < tokens.Count; i++) {
								Token t = (Token)tokens[i];

								if (UseFullWildCards)
									clauses.Add(new BooleanClause(GetWildcardQuery(field, "*" + t.TermText() + "*"), BooleanClause.Occur.SHOULD));
								else {
									Term currentTerm = new Term(_field, t.TermText());
									TermQuery tq = new TermQuery(currentTerm);
									clauses.Add(new BooleanClause(tq, BooleanClause.Occur.SHOULD));
								}
							}
						}
					}
					return GetBooleanQuery(clauses, true);
				}
			}
		}
		
		Analyzer getFieldAnalyzer(string field) 
		{
			if (_analyzers == null)
				return GetAnalyzer();
			
			Analyzer analyzer;
			// Fields without their own analyzer fall back to the main analyzer.
			if (!_analyzers.TryGetValue(field, out analyzer)) 
			{
				return GetAnalyzer();
			}
			return analyzer;
		}

		/// <summary>
		/// Overrides Lucene.Net.QueryParsers.GetWildcardQuery so that a wildcard query also favours exact matches
		/// and matches at the first position of the field.
		/// A field of * only matches all documents when the term is * as well.
		/// </summary>
		public override Query GetWildcardQuery(string field, string termStr)  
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
		    fullQuery.Add(new BooleanClause(termQuery, BooleanClause.Occur.SHOULD));
		    // Only the wildcard clause is required; the exact and first-position clauses add score
		    // to documents that already match it.
		    fullQuery.Add(new BooleanClause(wildcardQuery, BooleanClause.Occur.MUST));
		    fullQuery.Add(new BooleanClause(spanFirstQuery, BooleanClause.Occur.SHOULD));
		    
		    // The boost is set on each inner clause and on the combined query. Boost values must
		    // be boxed floats, or the unboxing cast throws.
		    if (boosts != null && boosts.Contains(field))
		    {
		        var boost = (float) boosts[field];
		        termQuery.SetBoost(boost);
		        wildcardQuery.SetBoost(boost);
		        spanFirstQuery.SetBoost(boost);
		        fullQuery.SetBoost(boost);
		    }

		    return fullQuery;
		}
	}
}
