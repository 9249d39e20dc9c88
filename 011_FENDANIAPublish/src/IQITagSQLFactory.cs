using System.Collections.Generic;

namespace FENDANIA.Publish
{
    /// <summary>
    /// IQITagSQLFactory handles SQL Queries used while using Tags
    /// </summary>
    public interface IQITagSQLFactory
    {

        /// <summary>
        /// Returns all Post Tags values from Database.
        /// </summary>
        /// <param name="postIC">Post ItemCode value.</param>
        /// <param name="postU">Post Unit value.</param>
        /// <returns>All Post Tags values from Database</returns>
        IEnumerable<IQITag> GetPostTags(long postIC, int postU);

        /// <summary>
        /// Returns all Post Tags Values.
        /// </summary>
        /// <param name="sortBy">Sorting <example>PostIC desc</example></param>
        /// <returns>All Post Tags values from Database</returns>
        IEnumerable<IQITag> GetPostTags(string sortBy);
    }
}
