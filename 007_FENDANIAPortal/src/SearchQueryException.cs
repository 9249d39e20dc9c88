using System;

namespace FENDANIA.Portal
{
    /// <summary>
    /// A search query that can't be made into a condition (e.g. an empty or invalid full-text query).
    /// </summary>
    public class SearchQueryException : Exception
    {
        public SearchQueryException(string message) : base(message)
        {
        }

        public SearchQueryException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
