/*
 * Provides keyword search over SQL-stored entities by querying the table on every call, with no
 * index to maintain. The four-argument Search runs a LIKE match on each given attribute and
 * selects only IC and U. It turns each hit into a SearchItem keyed "IC,U" and builds a condition
 * that matches those IC/U pairs. The typed Search then ANDs that condition with the caller's
 * subCondition and loads the full entities. SortEntitiesByScoring uses the "IC,U" keys to put
 * loaded entities in the order of the search results.
 */
using TELVINIA.Utils.Data;
using TELVINIA.Web.Search;
using FENDANIA.Portal.Data;
using System.Collections.Generic;
using System.Linq;

namespace FENDANIA.Portal
{
    /// <summary>
    /// The search code reads IC and U through IQIEntity, so entities of type T are expected to
    /// implement it as well as IEntity.
    /// </summary>
    public abstract class QIEntitySearchSQLProviderBase<T> : IQIEntitySearchProvider<T> where T : IEntity
    {
        #region IQIEntitySearchProvider

        /// <summary>
        /// The Index and ReIndex members do nothing, because searches read the table directly each
        /// time.
        /// </summary>
        public void Index(IEntity entity)
        {
        }

        public void Index(IList<IEntity> entities)
        {
        }

        public void Index(T entity)
        {
        }

        public void Index(IList<T> entities)
        {
        }

        public void ReIndex()
        {
        }

        public IList<T> Search(string keywords, Condition subCondition, IList<string> attributes)
        {
            // Null or empty keywords give null rather than an empty list.
            if (string.IsNullOrEmpty(keywords))
                return null;

            T[] entities = null;
            IList<SearchItem> results = Search(keywords, attributes, -1, out Condition condition);

            // The inner Search always sets condition to a non-null value: a NonMatchingCondition
            // when nothing matched, otherwise an IC/U condition. So the subCondition is ANDed in
            // whenever it is present.
            if (condition != null)
            {
                if (subCondition != null)
                    condition = condition.And(subCondition);
            }

            if (condition != null)
                entities = EntityHelper.GetEntities<T>(condition);

            return entities;
        }

        /// <summary>
        /// Entities that are not of type T are dropped by OfType before sorting. The typed result
        /// is then converted back to IEntity, and stays null if the typed sort returned null.
        /// </summary>
        public IList<IEntity> SortEntitiesByScoring(IList<IEntity> entities, IList<SearchItem> searchResults)
        {
            List<T> entitiesTemp = entities.OfType<T>().ToList();
            IList<T> result = SortEntitiesByScoring(entitiesTemp, searchResults);

            return result?.OfType<IEntity>().ToList();
        }

        public IList<T> SortEntitiesByScoring(IList<T> entities, IList<SearchItem> searchResults)
        {
            // If either input is null, null is returned.
            if (entities == null || searchResults == null)
                return null;
            
            IList<T> result = new List<T>(entities.Count);
            int lastMatchedIndex = 0;

            // Output order follows searchResults, and entities that match no result are left out.
            // For example, keys "7,1" and "3,2" over entities (3,2),(7,1),(9,1) give (7,1),(3,2).
            for (int searchResultsIndex = 0; searchResultsIndex < searchResults.Count; searchResultsIndex++)
            {
                SearchItem searchItem = searchResults[searchResultsIndex];
                // Each key must have the form "IC,U". A key without a comma throws
                // IndexOutOfRangeException, and a non-numeric part throws FormatException.
                string[] keysParts = searchItem.KeyValue.Split(',');
                long IC = long.Parse(keysParts[0]);
                int U = int.Parse(keysParts[1]);

                // Every entity equal to the pair is appended. If two results carry the same key,
                // that entity appears twice.
                for (int entitiesIndex = lastMatchedIndex; entitiesIndex < entities.Count; entitiesIndex++)
                {
                    if (entities[entitiesIndex] is IQIEntity entity && entity.Equals(IC, U))
                        result.Add(entities[entitiesIndex]);
                }
            }

            return result;
        }

        #endregion

        #region IEntitySearchProvider

        /// <summary>
        /// This explicit interface version copies the typed results into an IEntity array, one
        /// element per result.
        /// </summary>
        IList<IEntity> IEntitySearchProvider.Search(string keywords, Condition subCondition, IList<string> attributes)
        {
            if (string.IsNullOrEmpty(keywords))
                return null;

            IList<T> result = Search(keywords, subCondition, attributes);
            IEntity[] entities = new IEntity[result.Count];

            for (int i = 0; i < result.Count; i++)
            {
                entities[i] = result[i];
            }

            return entities;
        }

        public IList<SearchItem> Search(string keywords, IList<string> attributes, int maxResults, out Condition condition)
        {
            IList<SearchItem> result = new List<SearchItem>();
            // This starts as a NonMatchingCondition, so a query with no hits hands back that
            // condition rather than null.
            condition = new NonMatchingCondition();

            // Only the IC and U columns are fetched, because the hits are needed only as keys.
            SelectQueryArgs args = new EntitySelectQueryArgs();
            args.AddColumn("IC");
            args.AddColumn("U");

            Condition entityCondition = new SqlEntityCondition();

            for (int i = 0; i < attributes.Count; i++)
            {
                // The LIKE conditions are ORed across the attributes. For example, attributes Name
                // and Code with keywords "ab" give Name LIKE '%ab%' OR Code LIKE '%ab%'.
                entityCondition = entityCondition.Or(attributes[i], "%" + keywords + "%", ComparsionOperator.Like);
            }

            args.Where = entityCondition;

            T[] entities = EntityHelper.GetEntities<T>(args);

            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(entities))
            {
                // The condition is reset, then one IC/U pair is added per hit, so the caller can
                // reload exactly these rows with all columns.
                condition = new SqlEntityCondition();

                for (int i = 0; i < entities.Length; i++)
                {
                    IQIEntity entity = entities[i] as IQIEntity;

                    // The key format "IC,U" here is the one SortEntitiesByScoring splits on ','.
                    result.Add(new SearchItem(typeof(T), string.Format("{0},{1}", entity.IC, entity.U)));

                    condition = PortalUtils.AddICUCondition(condition, entity.IC, entity.U);
                }
            }

            return result;
        }

        /// <summary>
        /// Runs the same LIKE query and builds the same SearchItems and IC/U condition as Search.
        /// </summary>
        public IList<SearchItem> Autocomplete(string keywords, IList<string> attributes, int maxResults, out Condition condition)
        {
            IList<SearchItem> result = new List<SearchItem>();
            condition = new NonMatchingCondition();

            SelectQueryArgs args = new EntitySelectQueryArgs();
            args.AddColumn("IC");
            args.AddColumn("U");

            Condition entityCondition = new SqlEntityCondition();

            for (int i = 0; i < attributes.Count; i++)
            {
                entityCondition = entityCondition.Or(attributes[i], "%" + keywords + "%", ComparsionOperator.Like);
            }

            args.Where = entityCondition;

            T[] entities = EntityHelper.GetEntities<T>(args);

            if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(entities))
            {
                condition = new SqlEntityCondition();

                for (int i = 0; i < entities.Length; i++)
                {
                    IQIEntity entity = entities[i] as IQIEntity;

                    result.Add(new SearchItem(typeof(T), string.Format("{0},{1}", entity.IC, entity.U)));

                    condition = PortalUtils.AddICUCondition(condition, entity.IC, entity.U);
                }
            }

            return result;
        }

        /// <summary>
        /// The provider reports that it is never indexing and computes no scores.
        /// </summary>
        public virtual bool IsIndexing => false;

        public virtual bool IsScoringSupported => false;

        public virtual System.Type EntityType => typeof(T);

        #endregion
    }
}
