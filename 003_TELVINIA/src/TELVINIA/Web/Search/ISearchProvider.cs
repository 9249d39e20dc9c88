/*
 * Contract for search providers: Index stores named string values under a key name and value, and
 * Search takes a keywords string and returns a SearchItem.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Lucene.Net.Analysis;


namespace TELVINIA.Web.Search
{
    public interface ISearchProvider
    {
        void Index(string keyName, string keyValue, IDictionary<string, string> values);

        SearchItem Search(string keywords);
    }
}
