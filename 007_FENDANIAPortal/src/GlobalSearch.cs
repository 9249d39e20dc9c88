/*
 * Runs one keyword query across goods, goods groups, helpdesk tickets, publish posts, post groups
 * and portal functions, then turns each type's hits into loaded entities. SearchAll picks the
 * types that take part from the user's function rights and the AllowPublishPosts setting. It then
 * splits the requested attribute names among those types and calls each type's search provider.
 * Autocomplete and Search both start from SearchAll, add a per-type filter condition, load the hit
 * IDs through the type's entity factory and drop tickets the user cannot access. Results are
 * ordered by the providers' scoring, and Search also caps them at MaxResults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TELVINIA.Web.Search;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	public class GlobalSearch
	{
		/// <summary>
		/// Passed to every provider as its per-type hit limit, and used by Search as the cap on the
		/// combined list; the constructor sets it to 100.
		/// </summary>
		public int MaxResults { get; set; }

		/// <summary>
		/// These Type values pick the branch that handles each GlobalSearchResult, compared with
		/// Equals against its EntityType, and select the search provider and property mapper for
		/// each type.
		/// </summary>
		private Type _goodsType = typeof (FENDANIA.Shop.IGoods);
		private Type _ticketType = typeof(FENDANIA.HelpDesk.IQIHelpDeskTicket);
		private Type _postType = typeof(FENDANIA.Publish.IQIPublishPost);
		private Type _goodsGroupType = typeof(FENDANIA.Shop.IQIGoodsGroup);
		private Type _postGroupType = typeof(FENDANIA.Publish.IQIPublishPostGroup);
		private Type _functionType = typeof (IQIFunction);

		public GlobalSearch()
		{
			MaxResults = 100;
		}

		/// <summary>
		/// Returns null for a null or empty keyword string. When functionModuleId names a module,
		/// only attributes for that module's own type and for functions are searched, and functions
		/// are further limited to that module. Unlike Search, the result is not capped by
		/// MaxResults.
		/// </summary>
		public IList<IEntity> Autocomplete(string keywords, IList<string> attributes, int functionModuleId = PortalController.InvalidFunctionModuleID)
		{
			if (string.IsNullOrEmpty(keywords)) return null;

			// For example, with QIShop the list "Goods.Name", "Ticket.Subject", "Function.Title"
			// becomes "Goods.Name", "Function.Title". The prefix test is case-sensitive, and a
			// module not listed in the switch leaves the attributes unchanged.
			if (functionModuleId != PortalController.InvalidFunctionModuleID)
			{
				switch (functionModuleId)
				{
					case (int)FunctionModule.QIShop :	
						attributes = attributes.Where(a => a.StartsWith("Goods") || a.StartsWith("Function")).ToList();
						break;
					case (int)FunctionModule.QIHelpDesk:
						attributes = attributes.Where(a => a.StartsWith("Ticket") || a.StartsWith("Function")).ToList();
						break;
					case (int)FunctionModule.QIPublish:
						attributes = attributes.Where(a => a.StartsWith("Post") || a.StartsWith("Function")).ToList();
						break;
				}
			}


			var entities = new List<IEntity>();
			var ress = this.SearchAll(keywords, attributes);
			if (ress != null && ress.Count > 0)
			{
				for (int i = 0; i < ress.Count; i++)
				{
					var res = ress[i];
					// Starts empty for every result set, so a type with no branch below, such as
					// the two group types, is loaded with a null condition.
					Condition c = null;
					if (res.EntityType.Equals(_postType))
					{
						var postFactory = EntityHelper.GetEntityFactory<FENDANIA.Publish.IQIPublishPost>() as FENDANIA.Publish.IQIPublishPostSQLFactory;
						if (postFactory != null)
						{
							// The factory adds its own conditions to the post query; the meaning
							// of the true argument is defined in that factory.
							c = postFactory.SetAllConditions(c, true);
						}
					}
					else if (res.EntityType.Equals(_ticketType))
					{
						var ticketFactory = EntityHelper.GetEntityFactory<FENDANIA.HelpDesk.IQIHelpDeskTicket>() as FENDANIA.HelpDesk.IQIHelpDeskTicketSQLFactory;
						if (ticketFactory != null)
						{
							c = ticketFactory.SetAllConditions(c);
						}
					}
					else if (res.EntityType.Equals(_goodsType))
					{
						// zobrazit jen aktivni
						Condition c1 = new Data.SqlEntityCondition("DisplayInLists", 1, ComparsionOperator.Equals);
						// Goods are only loaded when their DisplayInLists column equals 1.
						if (c == null) c = c1; else c = c.And(c1);
					}
					else if (res.EntityType.Equals(_goodsGroupType))
					{
					}
					else if (res.EntityType.Equals(_postGroupType))
					{
					}
					else if (res.EntityType.Equals(_functionType))
					{
						// Functions are limited to member-page functions that are not system
						// functions. c5 starts as an empty SqlEntityCondition and only becomes a
						// FunctionModuleID filter when a module was passed in.
						Condition c1 = new Data.SqlEntityCondition("FunctionType", (int)FunctionType.OnlyForMemberPage, ComparsionOperator.Equals);
						Condition c4 = new Data.SqlEntityCondition("SystemFunction", 1, ComparsionOperator.Unequal);
						Condition c5 = new Data.SqlEntityCondition();
						if (functionModuleId != PortalController.InvalidFunctionModuleID)
						{
							c5 = new Data.SqlEntityCondition("FunctionModuleID", functionModuleId, ComparsionOperator.Equals);
							
						}

						Condition c2 = c1.And(c4).And(c5);
						if (c == null) c = c2; else c = c.And(c2);
					}


					var entityFactory = EntityHelper.GetEntityFactory(res.EntityType) as IQIEntityFactory;
					// The hit IDs are read again from the database with the extra condition, so a
					// hit that fails it is dropped here. If the factory is not an
					// IQIEntityFactory, results stay null and the type contributes nothing.
					var results = entityFactory?.GetEntitiesByICUList<IEntity>(res.IDList, c, null, int.MaxValue); 
					if (results != null)
					{
						
						// Tickets get an extra per-item check, because IsAccessible decides
						// visibility for each ticket rather than through the SQL condition.
						if (res.EntityType.Equals(_ticketType))
						{
							foreach (FENDANIA.HelpDesk.IQIHelpDeskTicket t in results)
							{
								if (t.IsAccessible(null))
									entities.Add((IEntity)t);
							}
						}
						else
						{
							entities.AddRange(results);
						}


					}
				}
			}


			// Scores come from all result sets at once, so entities of different types are
			// interleaved by score; an entity whose key has no search item is left out by the
			// sort.
			var searchItems = ress.Where(x => x.EntityResults != null).SelectMany(x => x.EntityResults);
			entities = SortEntitiesByScoring(entities, searchItems).ToList();
			return entities;
		}

		/// <summary>
		/// Same pipeline as Autocomplete but without the module filter. Each condition factory is
		/// disposed after use, score sorting is optional and the list is cut to MaxResults at the
		/// end. Returns null for a null or empty keyword string.
		/// </summary>
		public IList<IEntity> Search(string keywords, IList<string> attributes, bool sortByScoring)
		{
			if (string.IsNullOrEmpty(keywords)) return null;

			var entities = new List<IEntity>();
			var ress = this.SearchAll(keywords, attributes);
			if (ress != null && ress.Count > 0)
			{
				for (int i = 0; i < ress.Count; i++)
				{
					var res = ress[i];
					Condition c = null;
					if (res.EntityType.Equals(_postType))
					{
						var postFactory = EntityHelper.GetEntityFactory<FENDANIA.Publish.IQIPublishPost>() as FENDANIA.Publish.IQIPublishPostSQLFactory;
						if (postFactory != null)
						{
							// The finally block releases the factory even when SetAllConditions
							// throws.
							try
							{
								c = postFactory.SetAllConditions(c, true);
							}
							finally
							{
								EntityHelper.DisposeEntityFactory(postFactory);
							}
						}
					}
					else if (res.EntityType.Equals(_ticketType))
					{
						var ticketFactory = EntityHelper.GetEntityFactory<FENDANIA.HelpDesk.IQIHelpDeskTicket>() as FENDANIA.HelpDesk.IQIHelpDeskTicketSQLFactory;
						if (ticketFactory != null)
						{
							try
							{
								c = ticketFactory.SetAllConditions(c);
							}
							finally
							{
								EntityHelper.DisposeEntityFactory(ticketFactory);
							}
						}
					}
					else if (res.EntityType.Equals(_goodsType))
					{
						// zobrazit jen aktivni
						Condition c1 = new Data.SqlEntityCondition("DisplayInLists", 1, ComparsionOperator.Equals);
						if (c == null) c = c1; else c = c.And(c1);
					}
					else if (res.EntityType.Equals(_goodsGroupType))
					{
					}
					else if (res.EntityType.Equals(_postGroupType))
					{
					}
					else if (res.EntityType.Equals(_functionType))
					{
						// Same function filter as Autocomplete, with no module restriction.
						Condition c1 = new Data.SqlEntityCondition("FunctionType", (int)FunctionType.OnlyForMemberPage, ComparsionOperator.Equals);
						Condition c2 = new Data.SqlEntityCondition("SystemFunction", 1, ComparsionOperator.Unequal);
						Condition c3 = c1.And(c2);
						if (c == null) c = c3; else c = c.And(c3);
					}


					var entityFactory = EntityHelper.GetEntityFactory(res.EntityType) as IQIEntityFactory;
					var results = entityFactory?.GetEntitiesByICUList<IEntity>(res.IDList, c, null, int.MaxValue);
					if (results != null)
					{
						if (res.EntityType.Equals(_ticketType))
						{
							foreach (FENDANIA.HelpDesk.IQIHelpDeskTicket t in results)
							{
								if (t.IsAccessible(null))
									entities.Add((IEntity)t);
							}
						}
						else
						{
							entities.AddRange(results);
						}


					}

					// The sort runs after each result set is added and uses the items of all sets
					// each time, so the list is re-ordered once per type.
					if (sortByScoring)
					{
						var searchItems = ress.Where(x => x.EntityResults != null).SelectMany(x => x.EntityResults);
						entities = SortEntitiesByScoring(entities, searchItems).ToList();
					}
				}

			}


			// Applied after sorting, so with sortByScoring the best-scored entities are kept; for
			// example, 130 entities become the first 100.
			if (entities.Count > MaxResults)
			{
				entities = entities.Take(MaxResults).ToList();
			}
			return entities;


		}


		/// <summary>
		/// Builds one GlobalSearchResult per searched type, in the order goods, goods groups,
		/// tickets, posts, post groups, functions. A type is skipped when its provider is missing
		/// or it received no attributes. Never returns null; the list is empty when attributes is
		/// null and the search service supplies none.
		/// </summary>
		public IList<GlobalSearchResult> SearchAll(string keywords, IList<string> attributes) {
			IList<GlobalSearchResult> ress = new List<GlobalSearchResult>();
			// Goods and goods groups need the Shop.Core right, tickets need HelpDesk.Core, and
			// posts and post groups need AllowPublishPosts to read as true; functions are searched
			// without a right check here.
			var goodsSecured = PortalController.Security.CheckAllowedFunction("Shop.Core");
			var ticketSecured = PortalController.Security.CheckAllowedFunction("HelpDesk.Core");
			var QIPublishSPP_allow_publish_posts = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AllowPublishPosts"));

			// A null list means the default full-text attributes configured for the search
			// service.
			if (attributes == null)
				attributes = PortalController.Search.GetFullTextAttributes(null);
			if (attributes != null)
			{
				IEntitySearchProvider goodsSearch = goodsSecured ? PortalController.Search.GetProviderForEntity(_goodsType) : null;
				IEntitySearchProvider goodsGroupSearch = (goodsSecured) ? PortalController.Search.GetProviderForEntity(_goodsGroupType) : null;
				IEntitySearchProvider ticketSearch = ticketSecured ? PortalController.Search.GetProviderForEntity(_ticketType) : null;
				IEntitySearchProvider postSearch = (QIPublishSPP_allow_publish_posts) ? PortalController.Search.GetProviderForEntity(_postType) : null;
				IEntitySearchProvider postGroupSearch = (QIPublishSPP_allow_publish_posts) ? PortalController.Search.GetProviderForEntity(_postGroupType) : null;
				IEntitySearchProvider functionSearch = PortalController.Search.GetProviderForEntity(_functionType);

				IEntityPropertyMapper goodsPropertyMapper = EntityHelper.GetEntityPropertyMapper(_goodsType);
				IEntityPropertyMapper goodsGroupPropertyMapper = EntityHelper.GetEntityPropertyMapper(_goodsGroupType);
				IEntityPropertyMapper ticketPropertyMapper = EntityHelper.GetEntityPropertyMapper(_ticketType);
				IEntityPropertyMapper postPropertyMapper = EntityHelper.GetEntityPropertyMapper(_postType);
				IEntityPropertyMapper postGroupPropertyMapper = EntityHelper.GetEntityPropertyMapper(_postGroupType);
				IEntityPropertyMapper functionPropertyMapper = EntityHelper.GetEntityPropertyMapper(_functionType);

				List<string> goodsProps = new List<string>();
				List<string> goodsGroupProps = new List<string>();
				List<string> ticketProps = new List<string>();
				List<string> postProps = new List<string>();
				List<string> postGroupProps = new List<string>();
				List<string> functionProps = new List<string>();

				for (int i = 0; i < attributes.Count; i++)
				{
					string attrName = attributes[i];
					int dot = attrName.IndexOf(".", StringComparison.Ordinal);
					// An attribute without a dot goes to every permitted type whose property
					// mapper reports that property, so "Name" can be searched in several types at
					// once.
					if (dot == -1) // neobsahuje tecku
					{
						if (goodsSecured && goodsPropertyMapper != null && goodsPropertyMapper.HasProperty(attrName))
							goodsProps.Add(attrName);
						if (goodsSecured && goodsGroupPropertyMapper != null && goodsGroupPropertyMapper.HasProperty(attrName))
							goodsGroupProps.Add(attrName);
						if (ticketSecured && ticketPropertyMapper != null && ticketPropertyMapper.HasProperty(attrName))
							ticketProps.Add(attrName);
						if (QIPublishSPP_allow_publish_posts && postPropertyMapper != null && postPropertyMapper.HasProperty(attrName))
							postProps.Add(attrName);
						if (QIPublishSPP_allow_publish_posts && postGroupPropertyMapper != null && postGroupPropertyMapper.HasProperty(attrName))
							postGroupProps.Add(attrName);
						if (functionPropertyMapper != null && functionPropertyMapper.HasProperty(attrName))
							functionProps.Add(attrName);
					}
					else
					{
						// A prefixed attribute goes to at most one type, chosen by the lower-cased
						// prefix, and the prefix is stripped. "Goods.Name" adds "Name" to the
						// goods list and "TicketDesc.Text" adds "Text" to the ticket list, while
						// an unknown or unpermitted prefix is ignored. The part after the prefix
						// is not checked against the mapper.
						string typePrefix = attrName.Substring(0, dot).ToLowerInvariant();
						string attrWithoutPrefix = attrName.Substring(dot + 1);

						if (goodsSecured && "goods".Equals(typePrefix))
							goodsProps.Add(attrWithoutPrefix);
						else if (goodsSecured && "goodsgroup".Equals(typePrefix))
							goodsGroupProps.Add(attrWithoutPrefix);
						else if (ticketSecured && ("ticket".Equals(typePrefix) || "ticketdesc".Equals(typePrefix)))
							ticketProps.Add(attrWithoutPrefix);
						else if (QIPublishSPP_allow_publish_posts && "post".Equals(typePrefix))
							postProps.Add(attrWithoutPrefix);
						else if (QIPublishSPP_allow_publish_posts && "postgroup".Equals(typePrefix))
							postGroupProps.Add(attrWithoutPrefix);
						else if ("function".Equals(typePrefix))
							functionProps.Add(attrWithoutPrefix);
					}
				}

				if (goodsSearch != null && goodsProps.Count > 0)
				{
					Condition c;
					// The provider returns the hits and, through c, the condition it used; both
					// are stored in the result together with whether this provider supports
					// scoring.
					var results = goodsSearch.Search(keywords, goodsProps, MaxResults, out c);
					ress.Add(new GlobalSearchResult(_goodsType, results, c, goodsSearch.IsScoringSupported));
				}

				if (goodsGroupSearch != null && goodsGroupProps.Count > 0)
				{
					Condition c;
					var results = goodsGroupSearch.Search(keywords, goodsGroupProps, MaxResults, out c);
					ress.Add(new GlobalSearchResult(_goodsGroupType, results, c, goodsGroupSearch.IsScoringSupported));
				}

				if (ticketSearch != null && ticketProps.Count > 0)
				{
					Condition c;
					var results = ticketSearch.Search(keywords, ticketProps, MaxResults, out c);
					ress.Add(new GlobalSearchResult(_ticketType, results, c, ticketSearch.IsScoringSupported));
				}

				if (postSearch != null && postProps.Count > 0)
				{
					Condition c;
					var results = postSearch.Search(keywords, postProps, MaxResults, out c);
					ress.Add(new GlobalSearchResult(_postType, results, c, postSearch.IsScoringSupported));
				}

				if (postGroupSearch != null && postGroupProps.Count > 0)
				{
					Condition c;
					var results = postGroupSearch.Search(keywords, postGroupProps, MaxResults, out c);
					ress.Add(new GlobalSearchResult(_postGroupType, results, c, postGroupSearch.IsScoringSupported));
				}

				// Function hits are loaded as IQIFunction objects and kept only when accessible.
				// Functions of the shop, publish or helpdesk module also need the same right or
				// setting as their module's own type.
				if (functionSearch != null && functionProps.Count > 0)
				{
					Condition c;
					var results = functionSearch.Search(keywords, functionProps, MaxResults, out c);
					var functionList = new List<SearchItem>();

					if (results != null)
					{
						var functionIDList = results.Select(a => new QIObjectID(a.KeyValue)).ToList();

						var functionFactory = EntityHelper.GetEntityFactory(typeof(IQIFunction)) as IQIEntityFactory;
						var functions = functionFactory?.GetEntitiesByICUList<IQIFunction>(functionIDList, null, null, int.MaxValue);
						
						foreach (var function in functions)
						{
							if (function.FunctionModule != FunctionModule.QIShop && 
								function.FunctionModule != FunctionModule.QIPublish &&
								function.FunctionModule != FunctionModule.QIHelpDesk  &&
								function.IsAccessible())
							{
								// The search item is found again by its key, which is IC and U
								// joined by a comma, for example "1200,3".
								functionList.Add(results.Where(a => a.KeyValue.Equals($"{function.IC},{function.U}")).SingleOrDefault());
							}
							else if (function.FunctionModule == FunctionModule.QIShop && goodsSecured && function.IsAccessible())
							{
								functionList.Add(results.Where(a => a.KeyValue.Equals($"{function.IC},{function.U}")).SingleOrDefault());
							}
							else if (function.FunctionModule == FunctionModule.QIPublish && QIPublishSPP_allow_publish_posts && function.IsAccessible())
							{
								functionList.Add(results.Where(a => a.KeyValue.Equals($"{function.IC},{function.U}")).SingleOrDefault());
							}
							else if (function.FunctionModule == FunctionModule.QIHelpDesk && ticketSecured && function.IsAccessible())
							{
								functionList.Add(results.Where(a => a.KeyValue.Equals($"{function.IC},{function.U}")).SingleOrDefault());
							}


						}


					}
					// Added even when the filtering kept no functions, so a function search that
					// ran always yields a result set.
					ress.Add(new GlobalSearchResult(_functionType, 	functionList, c, functionSearch.IsScoringSupported));
				}
			}


			return ress;
		}



		/// <summary>
		/// Returns the entities in descending order of search score, matching each search item to
		/// an entity by the IC and U parsed from its key. Entities with no matching item are
		/// omitted. Returns null when either argument is null.
		/// </summary>
		public IEnumerable<IEntity> SortEntitiesByScoring(IEnumerable<IEntity> entities, IEnumerable<SearchItem> searchResults)
		{
			IEnumerable<IEntity> results = null;
			if (entities != null && searchResults != null)
			{
				List<IEntity> sortedEntities = new List<IEntity>();
				foreach (SearchItem srchres in searchResults.OrderByDescending(x => x.Scoring))
				{
					// For a key "1200,3" this gives ic 1200 and u 3; a key without two numeric
					// parts makes the parse throw.
					string[] keyValues = srchres.KeyValue.Split(',');
					long ic = long.Parse(keyValues[0]);
					int u = int.Parse(keyValues[1]);
					// The match uses the IQIObjectBase comparison on IC and U, and SingleOrDefault
					// throws if two entities share the pair.
					IEntity sortedEntity = entities.SingleOrDefault(x => ((x as IQIObjectBase).Equals(ic, u)));
					if (sortedEntity != null)
						sortedEntities.Add(sortedEntity);
				}
				results = sortedEntities;
			}
			return results;
		}
	}
}
