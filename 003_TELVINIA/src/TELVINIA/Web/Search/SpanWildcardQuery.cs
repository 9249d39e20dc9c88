/*
 * Lets a wildcard pattern take part in Lucene span queries, restricted to the start of the field.
 * Rewrite expands the pattern against the index into its matching terms and returns a SpanOrQuery
 * of SpanFirstQuery clauses, so the span machinery never needs this class's own GetSpans.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Lucene.Net.Search.Spans;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Util;

namespace TELVINIA.Web.Search
{

    public class SpanWildcardQuery : SpanQuery
    {
        private Term term;

        public SpanWildcardQuery(Term term)
        {
            this.term = term;
        }

        public override Query Rewrite(IndexReader reader)
        {
            WildcardQuery wildcardQuery = new WildcardQuery(term);
            // Expanded into a BooleanQuery of TermQuery clauses, one per matching term.
            wildcardQuery.MultiTermRewriteMethod = MultiTermQuery.SCORING_BOOLEAN_QUERY_REWRITE;
            Query expandedQuery = wildcardQuery.Rewrite(reader);
            SpanQuery[] spanQueries = null;

            if (expandedQuery is BooleanQuery)
            {
                BooleanQuery q = (BooleanQuery)expandedQuery;
                BooleanClause[] clauses = q.GetClauses();
                spanQueries = new SpanQuery[clauses.Length];
                for (int i = 0; i < clauses.Length; i++)
                {
                    BooleanClause clause = clauses[i];
                    TermQuery tq = (TermQuery)clause.Query;
                    // An end of 1 means the term must sit at position 0, the field's first token;
                    // a later occurrence does not match.
                    spanQueries[i] = new SpanFirstQuery(new SpanTermQuery(tq.Term), 1);
                    // Carries over the boost each term got from the expansion.
                    spanQueries[i].Boost = tq.Boost;
                }
            }
            else
            {
                // Taken when the rewrite yields a single term query instead of a boolean one; it
                // is wrapped the same way, as the only clause.
                TermQuery tq = (TermQuery)expandedQuery;
                SpanQuery sq = new SpanFirstQuery(new SpanTermQuery(tq.Term), 1);
                sq.Boost = tq.Boost;
                spanQueries = new SpanQuery[] { sq };
            }

            float boost = wildcardQuery.Boost;
            // All clauses come from the term's field, which SpanOrQuery requires; when no term
            // matches, the boolean query has no clauses and the array is empty.
            SpanOrQuery spanOrQuery = new SpanOrQuery(spanQueries);
            spanOrQuery.Boost = boost;
            return spanOrQuery;
        }

        public override Spans GetSpans(AtomicReaderContext context, IBits acceptDocs, IDictionary<Term, TermContext> termContexts)
        {
            // This never gets called since we override rewrite
            throw new NotSupportedException();
        }

        public override String Field
        {
            get { return term.Field; }
        }

        /// <summary>
        /// Returns a new one-item list holding the unexpanded pattern term, not the terms it
        /// matches.
        /// </summary>
        public ICollection GetTerms()
        {
            ArrayList terms = new ArrayList();
            terms.Add(term);
            return terms;
        }

        /// <summary>
        /// Adds the term to the set; a term already there stays once.
        /// </summary>
        public override void ExtractTerms(ISet<Term> terms)
        {
            terms.Add(term);
        }

        public override string ToString(string field)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append("spanWildcardQuery(");
            buffer.Append(term);
            buffer.Append(")");
            // ToStringUtils.Boost adds a suffix only when the boost differs from 1, so a term
            // title:tel* with the default boost prints spanWildcardQuery(title:tel*).
            buffer.Append(ToStringUtils.Boost(Boost));
            return buffer.ToString();
        }
    }
}
