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

    /// <summary>
    /// Span query for a wildcard term that matches only when the term sits at the first position of
    /// its field.
    /// </summary>
    public class SpanWildcardQuery : SpanQuery
    {
        private Term term;

        public SpanWildcardQuery(Term term)
        {
            this.term = term;
        }

        /// <summary>
        /// Expands the wildcard against the index's terms. Each matching term is wrapped in a
        /// SpanFirstQuery with end 1, so it counts only at position 0. The terms are then combined
        /// with OR.
        /// </summary>
        public override Query Rewrite(IndexReader reader)
        {
            WildcardQuery wildcardQuery = new WildcardQuery(term);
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
                    // Assumes every clause of the expanded boolean query is a TermQuery. Each term
                    // keeps its own boost.
                    TermQuery tq = (TermQuery)clause.GetQuery();
                    spanQueries[i] = new SpanFirstQuery(new SpanTermQuery(tq.GetTerm()), 1);
                    spanQueries[i].SetBoost(tq.GetBoost());
                }
            }
            else
            {
                // A non-boolean expansion is assumed to be a single TermQuery.
                TermQuery tq = (TermQuery)expandedQuery;
                SpanQuery sq = new SpanFirstQuery(new SpanTermQuery(tq.GetTerm()), 1);
                sq.SetBoost(tq.GetBoost());
                spanQueries = new SpanQuery[] { sq };
            }

            float boost = wildcardQuery.GetBoost();
            SpanOrQuery spanOrQuery = new SpanOrQuery(spanQueries);
            spanOrQuery.SetBoost(boost);
            return spanOrQuery;
        }

        public override Spans GetSpans(IndexReader reader)
        {
            // This never gets called since we override rewrite
            throw new NotSupportedException();
        }

        public override String GetField()
        {
            return term.Field();
        }

        public override ICollection GetTerms()
        {
            ArrayList terms = new ArrayList();
            terms.Add(term);
            return terms;
        }

        /// <summary>
        /// Adds the term only when it is absent, since Hashtable.Add throws on a duplicate key.
        /// </summary>
        public override void ExtractTerms(Hashtable terms)
        {
            if (!terms.Contains(term))
                terms.Add(term, term);
        }

        public override string ToString(string field)
        {
            StringBuilder buffer = new StringBuilder();
            buffer.Append("spanWildcardQuery(");
            buffer.Append(term);
            buffer.Append(")");
            buffer.Append(ToStringUtils.Boost(GetBoost()));
            return buffer.ToString();
        }
    }
}
