/*
 * Collects page keywords, singly or in lists, optionally marked as priority, and a description.
 * SetDescription's force flag defaults to false when omitted.
 */
using System.Collections.Generic;

namespace FENDANIA.Portal
{
    public interface ISEODataAware
    {
        void AddKeyword(string keyword);
        void AddKeyword(string keyword, bool priority);
        void AddKeywords(IList<string> keywords);
        void AddKeywords(IList<string> keywords, bool priority);

        void RemoveKeyword(string keyword);
        
        string Description { get; }
        void SetDescription(string description, bool force = false);
    }
}
