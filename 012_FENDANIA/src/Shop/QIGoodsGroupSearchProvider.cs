/*
 * Maintains and queries a Lucene full-text index of goods groups, keyed by an "IC,U" string stored
 * in the icu field. The constructor reads the FullText configuration once to choose analyzers,
 * regexes, boosts and limits, and builds one shared FullText wrapper over the shop module's
 * fullTextIndexes/goodsGroup directory. Index updates entities incrementally by merging their
 * modified properties into the stored document, while ReIndex rebuilds everything from a SQL table
 * scan; both pass their values through addIndexingItem, which groups them per key. Search and
 * Autocomplete turn index hits back into an entity Condition, and the _isIndexing flag makes them
 * wait while a rebuild runs.
 */
using System;
using System.IO;
using System.Web;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web.UI;
using System.Web.Hosting;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using FENDANIA.Portal;
using TELVINIA.Web.Search;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using static TELVINIA.Utils.TypeResolver;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Extensions;
using Lucene.Net.Analysis;
using FENDANIA.Portal.Extensions;
using Lucene.Net.Analysis.Czech;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using Tools = TELVINIA.Utils.Tools;

namespace FENDANIA.Shop
{
	public class QIGoodsGroupSearchProvider : IQIEntitySearchProvider<IQIGoodsGroup>, IEntitySearchProvider
	{
		/// <summary>
		/// Shared wrapper around the on-disk index; every indexing and search call goes through
		/// this one instance, so settings changed on it, such as MaxResults, persist between calls.
		/// </summary>
		private FullText _fullText;
		private IEntityPropertyMapper _mapper;
		/// <summary>
		/// True only while ReIndex runs; Index returns without work and searches wait in
		/// checkIsIndexing while it is set.
		/// </summary>
		private bool _isIndexing = false;
		/// <summary>
		/// Field name to float boost, filled once from the GoodsGroupBoosts setting and passed to
		/// every Search call.
		/// </summary>
		private Hashtable _boosts = new Hashtable();

		/// <summary>
		/// Resolves the default analyzer in order: the configured AnalyzerClass if that type loads
		/// and is an Analyzer, otherwise a CzechAnalyzer built from StopWords or the built-in
		/// lists. Entries in the joined FullText.GoodsGroup section can then override it, and a
		/// FieldAnalyzer entry whose type cannot be loaded throws TypeLoadException, which stops
		/// construction.
		/// </summary>
		public QIGoodsGroupSearchProvider()
		{
			Analyzer defaultAnalyzer = null;

			_mapper = EntityHelper.GetEntityPropertyMapper(typeof(IQIGoodsGroup));
			string analyzer = PortalController.Configuration.GetConfigurationValue("FullText", "AnalyzerClass");

			if (!String.IsNullOrEmpty(analyzer))
			{
				Type analyzerType = CommonTypeResolver.GetType(analyzer);

				if (analyzerType != null)
				{
					defaultAnalyzer = Activator.CreateInstance(analyzerType) as Analyzer;
				}
			}

			if (defaultAnalyzer == null)
			{
				string stopWords = PortalController.Configuration.GetConfigurationValue("FullText", "StopWords");
				bool accentSensitive = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("FullText", "AccentSensitive", "false"));

				if (String.IsNullOrEmpty(stopWords))
				{
					// Without configured stop words the built-in list is chosen to match accent
					// sensitivity, so stop words are in the same form as the tokens the analyzer
					// produces.
					defaultAnalyzer = new CzechAnalyzer(accentSensitive ? CzechAnalyzer.STOP_WORDS : CzechAnalyzer.STOP_WORDS_AI);
				}
				else
				{
					string[] stopWordsArray = stopWords.Split(',');

					for (int i = 0; i < stopWordsArray.Length; i++)
						stopWordsArray[i] = (accentSensitive ? stopWordsArray[i].Trim() : Tools.RemoveDiacritics(stopWordsArray[i])).Trim();

					defaultAnalyzer = new CzechAnalyzer(stopWordsArray);
				}

				((CzechAnalyzer)defaultAnalyzer).AccentSensitive = accentSensitive;
				((CzechAnalyzer)defaultAnalyzer).UseAgressiveStemmer = true;
			}

			// Applies only when the analyzer is a CzechAnalyzer; a custom AnalyzerClass keeps its
			// own tokenizer.
			if (defaultAnalyzer is CzechAnalyzer)
			{
				string basicTokenizer = PortalController.Configuration.GetConfigurationValue("FullText", "BasicTokenizer");

				if (!String.IsNullOrEmpty(basicTokenizer))
				{
					Type basicTokenizerType = CommonTypeResolver.GetType(basicTokenizer);

					if (basicTokenizerType != null)
					{
						((CzechAnalyzer)defaultAnalyzer).BasicTokenizer = basicTokenizerType;
					}
				}
			}

			// Vypnout normalizci fieldu (B/E30-179)
			bool omitFieldNormalization = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("FullText", "OmitFieldNormalization", "false"));
			Regex searchRegex = null;
			IDictionary<string, Analyzer> fieldAnalyzers = new Dictionary<string, Analyzer>(StringComparer.OrdinalIgnoreCase);
			IDictionary<string, Regex> fieldRegexes = new Dictionary<string, Regex>(StringComparer.OrdinalIgnoreCase);

			// Keys are scanned in order, and an OmitFieldNormalization entry here replaces the
			// global value read just above.
			NameValueCollection configuration = PortalController.Configuration.GetJoinedConfiguration("FullText.GoodsGroup") as NameValueCollection;

			if (configuration != null && configuration.Count > 0)
			{
				for (int i = 0; i < configuration.Count; i++)
				{
					string key = configuration.Keys[i];
					string value = configuration[i];

					if (key.StartsWith("FieldAnalyzer.", StringComparison.InvariantCultureIgnoreCase))
					{
						// 14 is the length of "FieldAnalyzer.", so "FieldAnalyzer.Name" configures
						// the Name field, while the key "*" replaces the default analyzer instead
						// of adding a field entry.
						key = key.Substring(14);
						Type analyzerType = CommonTypeResolver.GetType(value);

						if (analyzerType != null)
						{
							Analyzer analyzerInstance = Activator.CreateInstance(analyzerType) as Analyzer;

							if ("*".Equals(key))
								defaultAnalyzer = analyzerInstance;
							else
								fieldAnalyzers.Add(key, analyzerInstance);
						}
						else
						{
							throw new TypeLoadException("Cannot load type " + value);
						}
					}
					else if (key.StartsWith("FieldRegex.", StringComparison.InvariantCultureIgnoreCase))
					{
						// 11 is the length of "FieldRegex."; because the dictionary ignores case,
						// two keys differing only in case make Add throw.
						key = key.Substring(11);
						fieldRegexes.Add(key, new Regex(value));
					}
					else if (key.Equals("SearchValueRegex", StringComparison.InvariantCultureIgnoreCase))
					{
						// A SearchValueRegex in this section takes precedence over the global
						// setting of the same name read later.
						searchRegex = new Regex(value);
					}
					else if (key.Equals("OmitFieldNormalization", StringComparison.InvariantCultureIgnoreCase))
					{
						omitFieldNormalization = Tools.StringToBool(value);
					}
				}
			}

			// B / E29-206 - Specific version is deprecated
			if (!fieldAnalyzers.ContainsKey("Code") && !fieldAnalyzers.ContainsKey("*"))
			{
				// The Code field gets a StandardAnalyzer unless a Code analyzer was configured in
				// the section above.
				fieldAnalyzers["Code"] = (Analyzer)new global::Lucene.Net.Analysis.Standard.StandardAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
			}

			// The directory is created if absent so FullText can open it; ReIndex computes the
			// same path to clear it.
			string directory = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.Shop) + "fullTextIndexes/goodsGroup");

			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);

			_fullText = new FullText(typeof(IQIGoodsGroup), directory, defaultAnalyzer);

			// Empty collections are not assigned, leaving whatever FullText has by default.
			if (fieldAnalyzers.Count > 0)
			{
				_fullText.FieldAnalyzers = fieldAnalyzers;
			}

			if (fieldRegexes.Count > 0)
			{
				_fullText.FieldRegexes = fieldRegexes;
			}

			if (searchRegex == null)
			{
				string regexConfig = PortalController.Configuration.GetConfigurationValue("SearchValueRegex");

				if (!String.IsNullOrEmpty(regexConfig))
					searchRegex = new Regex(regexConfig);
			}

			_fullText.SearchValueRegex = searchRegex;
			// Defaults when unset: values stored in the index, wildcard matching anywhere on, AND
			// operator off, no explanations.
			_fullText.StoreValuesInIndex = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("FullText", "StoreValuesInIndex", "true"));
			_fullText.UseFullWildCards = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("FullText", "SearchAnywhere", "true"));
			_fullText.UseAndOperator = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("FullText", "UseAndOperator", "false"));
			_fullText.CreateExplanation = Tools.ToBool(PortalController.Configuration.GetConfigurationValue("FullText", "CreateExplanation", "false"));
			_fullText.OmitFieldNormalization = omitFieldNormalization;

			string boosts = PortalController.Configuration.GetConfigurationValue("FullText", "GoodsGroupBoosts");

			if (!String.IsNullOrEmpty(boosts))
			{
				// Boosts are semicolon-separated name=value pairs with an optional GoodsGroup.
				// prefix; for example "GoodsGroup.Name=2.5;Code=3" yields Name to 2.5 and Code to
				// 3, splitting each pair at its first '='.
				string[] boostsArray = boosts.Split(';');

				for (int i = 0; i < boostsArray.Length; i++)
				{
					string boost = boostsArray[i].Trim();

					if (boost.StartsWith("GoodsGroup.", StringComparison.InvariantCultureIgnoreCase))
						boost = boost.Substring("GoodsGroup.".Length);

					int index = boost.IndexOf('=');
					_boosts.Add(boost.Substring(0, index), float.Parse(boost.Substring(index + 1)));
				}
			}

			int maxClauseCount;
			// 10000 is the clause limit unless MaxClauseCount parses as an integer.
			_fullText.MaxClauseCount = 10000;

			if (int.TryParse(PortalController.Configuration.GetConfigurationValue("FullText", "MaxClauseCount"), out maxClauseCount))
				_fullText.MaxClauseCount = maxClauseCount;
		}

		/// <summary>
		/// Attributes flagged for full text on GoodsGroup; used by both indexing paths and by
		/// searches that pass no attributes.
		/// </summary>
		private IList<string> getAttributesForIndexing()
		{
			return PortalController.Search.GetFullTextAttributes("GoodsGroup", false);
		}

		/// <summary>
		/// A non-goods-group entity becomes null through the as cast and is then skipped in the
		/// list overload.
		/// </summary>
		public void Index(IEntity entity)
		{
			Index(entity as IQIGoodsGroup);
		}

		public void Index(IQIGoodsGroup entity)
		{
			Index((IList<IQIGoodsGroup>)new IQIGoodsGroup[] { entity });
		}

		public void Index(IList<IEntity> entities)
		{
			// Cast throws for any element that is not a goods group.
			Index((IList<IQIGoodsGroup>)entities.Cast<IQIGoodsGroup>().ToArray());
		}

		/// <summary>
		/// If no index exists yet the whole table is rebuilt instead, and the passed entities get
		/// no separate processing. Otherwise each entity's document is rebuilt from its stored
		/// fields plus its modified properties and written back through FullText.Index.
		/// </summary>
		public void Index(IList<IQIGoodsGroup> entities)
		{
			if (entities == null || entities.Count == 0 || _isIndexing)
				return;

			if (!_fullText.IndexExists())
			{
				ReIndex();
			}
			else
			{
				IList<string> attributes = getAttributesForIndexing();

				if (attributes == null || attributes.Count == 0)
					return;

				if (_mapper == null)
					_mapper = EntityHelper.GetEntityPropertyMapper(typeof(IQIGoodsGroup));

				List<IndexingItem> indexingItems = new List<IndexingItem>();
				Dictionary<string, IndexingItem> itemsDic = new Dictionary<string, IndexingItem>();

				for (int i = 0; i < entities.Count; i++)
				{
					var entity = entities[i];

					if (entity == null)
						continue;

					string icu;

					// A positive GoodsGroupIC takes precedence over IC as the key source; for IC
					// 42 and U 1 the key is "42,1", the same form ReIndex writes and Search
					// parses.
					if (entity.GoodsGroupIC > 0)
						icu = string.Format("{0},{1}", entity.GoodsGroupIC.ToString(), entity.GoodsGroupU.ToString());
					else
						icu = string.Format("{0},{1}", entity.IC.ToString(), entity.U.ToString());

					Dictionary<string, string> values = new Dictionary<string, string>();

					// Looks up the current document so unchanged properties keep their indexed
					// values.
					Document doc = _fullText.GetDocumentByKey("icu", icu);

					// Fill in the values from a current index
					if (doc != null)
					{
						var fields = doc.Fields;

						for (int j = 0; j < fields.Count; j++)
						{
							Field field = fields[j] as Field;

							if (field == null)
								continue;

							string propertyName = field.Name;

							if (propertyName.Equals("icu"))
								continue;

							// Only unmodified properties are copied from the index; modified ones
							// are left to addProperty, so the two steps do not add the same key.
							if (!entity.IsPropertyModified(propertyName) && !values.ContainsKey(propertyName))
							{
								string propertyValue = field.GetStringValue();
								values.Add(propertyName, propertyValue);
							}
						}
					}

					for (int j = 0; j < attributes.Count; j++)
					{
						addProperty(values, entity, attributes[j]);
					}

					// Entities sharing a key within one batch end up in a single item.
					addIndexingItem(indexingItems, itemsDic, icu, values);
				}

				_fullText.Index(indexingItems);
			}
		}

		/// <summary>
		/// The first values for a key create an IndexingItem; later values for that key are
		/// appended to it with a space, so Name "Red" then Name "Blue" under "42,1" become "Red
		/// Blue". Empty values are skipped, and a dictionary is never merged into itself.
		/// </summary>
		private void addIndexingItem(List<IndexingItem> indexingItems, Dictionary<string, IndexingItem> itemsDic, string key, Dictionary<string, string> values)
		{
			IndexingItem indexingItem;

			if (itemsDic.ContainsKey(key))
			{
				System.Diagnostics.Debug.WriteLine("addIndexingItem " + key);
				indexingItem = itemsDic[key];

				foreach (var kvp in values)
				{
					if (String.IsNullOrEmpty(kvp.Value))
						continue;

					if (ReferenceEquals(indexingItem.Values, values))
						continue;

					if (indexingItem.Values.ContainsKey(kvp.Key))
					{
						indexingItem.Values[kvp.Key] += (" " + kvp.Value);
					}
					else
					{
						indexingItem.Values.Add(kvp.Key, kvp.Value);
					}
				}
			}
			else
			{
				indexingItem = new IndexingItem("icu", key, values);
				indexingItems.Add(indexingItem);
				itemsDic.Add(key, indexingItem);
			}
		}

		/// <summary>
		/// Reads IC, U and every mapped full-text column for all rows, groups them by key, clears
		/// the index directory and hands the items to FullText.ReIndex. Returns early when a
		/// rebuild is already running, when no attribute list is returned, or when no attribute
		/// maps to a column.
		/// </summary>
		public void ReIndex()
		{
			if (_isIndexing)
				return;

			// Log reindexation to know when and why it occurs
			if (Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("LogFullTextReindex")))
			{
				// The stack trace is logged so the caller that triggered the rebuild can be found.
				var stackTrace = new System.Diagnostics.StackTrace(true);
				PortalController.Logging.LogItem(LogItemTypes.StringInfo, "GoodsGroupFullText.ReIndex", null, "ReIndex() called.", stackTrace.ToString());
			}

			var factory = EntityHelper.GetEntityFactory<IQIGoodsGroup>();
			var attributes = getAttributesForIndexing();

			if (attributes == null)
				return;

			List<IndexingItem> indexingItems = new List<IndexingItem>();
			Dictionary<string, IndexingItem> itemsDic = new Dictionary<string, IndexingItem>();

			// Column i+2 of the reader is stored under attributes[i], so the mapping must keep the
			// order and count of the attribute list.
			string[] propertyNames = TELVINIA.Utils.Collections.Tools.ListToArray<string>(factory.MapEntityToFactoryProperty(attributes));

			if (propertyNames == null || propertyNames.Length == 0)
				return;

			string sql = "SELECT IC, U, " + String.Join(",", propertyNames) + " FROM " + SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), factory.TableName);
			// Set only after the early returns and cleared in finally, so a failed rebuild does
			// not leave searches waiting.
			_isIndexing = true;

			try
			{
				using (SqlConnection cn = new SqlConnection(PortalController.Settings.ConnectionString))
				{
					using (SqlCommand cmd = new SqlCommand(sql, cn))
					{
						cmd.Connection.Open();

						SqlDataReader reader = cmd.ExecuteReader();

						while (reader.Read())
						{
							long ic = reader.GetInt64(0);
							int u = reader.GetInt32(1);
							Dictionary<string, string> values = new Dictionary<string, string>();

							for (int i = 0; i < propertyNames.Length; i++)
							{
								// A database null converts to an empty string and, like any empty
								// value, is left out.
								string value = reader.GetValue(i + 2).ToString();

								if (!string.IsNullOrEmpty(value))
									values.Add(attributes[i], value);
							}

							string icu = string.Format("{0},{1}", ic, u);
							addIndexingItem(indexingItems, itemsDic, icu, values);
						}
					}
				}

				// Clear full text cache
				string directory = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.Shop) + "fullTextIndexes/goodsGroup");

				if (Directory.Exists(directory))
				{
					try
					{
						// Any exception from clearing the directory is swallowed so the rebuild
						// still runs.
						new DirectoryInfo(directory).DeleteFiles("*.*");
					}
					catch (Exception) { }
				}

				_fullText.ReIndex(indexingItems);
			}
			finally
			{
				_isIndexing = false;
			}
		}

		/// <summary>
		/// Adds a value, converted with ToString, only when the property is non-empty and modified;
		/// unmodified properties rely on values copied from the existing document.
		/// </summary>
		private void addProperty(IDictionary<string, string> values, IQIGoodsGroup entity, string propertyName)
		{
			if (!EntityHelper.IsPropertyEmpty(entity, propertyName))
			{
				if (_mapper == null)
					_mapper = EntityHelper.GetEntityPropertyMapper(typeof(IQIGoodsGroup));

				if (entity.IsPropertyModified(propertyName))
					values.Add(propertyName, _mapper.GetProperty(entity, propertyName).ToString());
			}
		}

		/// <summary>
		/// Runs the typed search and copies the results into an IEntity array.
		/// </summary>
		IList<IEntity> IEntitySearchProvider.Search(string keywords, Condition subCondition, IList<string> attributes)
		{
			if (string.IsNullOrEmpty(keywords) || checkIsIndexing())
				return null;

			IList<IQIGoodsGroup> entities = Search(keywords, subCondition, attributes);

			if (entities == null)
				return null;

			IEntity[] entitiesArr = new IEntity[entities.Count];

			for (int i = 0; i < entities.Count; i++)
			{
				entitiesArr[i] = entities[i];
			}

			return entitiesArr;
		}

		/// <summary>
		/// ANDs the hit condition with the optional subCondition and loads the matching entities;
		/// empty keywords give null without a query.
		/// </summary>
		public IList<IQIGoodsGroup> Search(string keywords, Condition subCondition, IList<string> attributes)
		{
			if (string.IsNullOrEmpty(keywords) || checkIsIndexing())
				return null;

			IQIGoodsGroup[] result = null;
			Condition condition;

			// -1 leaves the shared MaxResults setting unchanged.
			IList<SearchItem> items = Search(keywords, attributes, -1, out condition);

			if (condition != null)
			{
				if (subCondition != null)
					condition = condition.And(subCondition);
			}

			if (condition != null)
				result = EntityHelper.GetEntities<IQIGoodsGroup>(condition);

			return result;
		}

		/// <summary>
		/// A missing or corrupt index is logged, rebuilt and queried once more, and a
		/// ParseException becomes SearchQueryException. Other exceptions are caught and leave
		/// searchResults null, so condition becomes a NonMatchingCondition.
		/// </summary>
		public IList<SearchItem> Search(string keywords, IList<string> attributes, int maxResults, out Condition condition)
		{
			condition = null;

			if (string.IsNullOrEmpty(keywords) || checkIsIndexing())
				return null;

			if (attributes == null || attributes.Count == 0)
				attributes = getAttributesForIndexing();

			// MaxResults stays on the shared FullText, so a positive value remains in effect for
			// later calls that pass zero or less.
			if (maxResults > 0)
				_fullText.MaxResults = maxResults;

			IList<SearchItem> searchResults = null;

			try
			{
				if (searchResults == null || searchResults.Count == 0)
					searchResults = _fullText.Search("icu", attributes, _boosts, keywords, false);
			}
			catch (Exception ex)
			{
				if (ex is FileNotFoundException || ex is CorruptIndexException)
				{
					PortalController.Logging.LogItem(
						LogItemTypes.Warning,
						"GoodsGroupSearchProvider.Search",
						"",
						ex is CorruptIndexException ? "FullText index was corrupted and has been rebuilt." : "FullText index was not found and has been rebuilt.",
						null
					);

					ReIndex();

					if (searchResults == null || searchResults.Count == 0)
						searchResults = _fullText.Search("icu", attributes, _boosts, keywords, false);
				}
				else if (ex is ParseException)
				{
					throw new SearchQueryException("Invalid query.", ex);
				}
			}

			if (searchResults != null)
			{
				for (int i = 0; i < searchResults.Count; i++)
				{
					SearchItem item = searchResults[i];
					// Keys have the form "IC,U", so "42,1" adds a condition for IC 42 and U 1.
					string[] splited = item.KeyValue.Split(',');
					long ic = long.Parse(splited[0]);
					int u = int.Parse(splited[1]);

					condition = PortalUtils.AddICUCondition(condition, ic, u);
				}
			}
			else
			{
				condition = new NonMatchingCondition();
			}

			return searchResults;
		}

		/// <summary>
		/// Follows the same flow as Search, calling FullText.Autocomplete without boosts, including
		/// the rebuild and retry on a missing or corrupt index.
		/// </summary>
		public IList<SearchItem> Autocomplete(string keywords, IList<string> attributes, int maxResults, out Condition condition)
		{
			condition = null;

			if (string.IsNullOrEmpty(keywords) || checkIsIndexing())
				return null;

			if (attributes == null || attributes.Count == 0)
				attributes = getAttributesForIndexing();

			if (maxResults > 0)
				_fullText.MaxResults = maxResults;

			IList<SearchItem> searchResults = null;

			try
			{
				if (searchResults == null || searchResults.Count == 0)
					searchResults = _fullText.Autocomplete("icu", attributes, keywords);
			}
			catch (Exception ex)
			{
				if (ex is FileNotFoundException || ex is CorruptIndexException)
				{
					PortalController.Logging.LogItem(
						LogItemTypes.Warning,
						"GoodsGroupSearchProvider.Search",
						"",
						ex is CorruptIndexException ? "FullText index was corrupted and has been rebuilt." : "FullText index was not found and has been rebuilt.",
						null
					);

					ReIndex();

					if (searchResults == null || searchResults.Count == 0)
						searchResults = _fullText.Autocomplete("icu", attributes, keywords);
				}
				else if (ex is ParseException)
				{
					throw new SearchQueryException("Invalid query.", ex);
				}
			}

			if (searchResults != null)
			{
				for (int i = 0; i < searchResults.Count; i++)
				{
					SearchItem item = searchResults[i];
					string[] splited = item.KeyValue.Split(',');
					long ic = long.Parse(splited[0]);
					int u = int.Parse(splited[1]);

					condition = PortalUtils.AddICUCondition(condition, ic, u);
				}
			}
			else
			{
				condition = new NonMatchingCondition();
			}

			return searchResults;
		}

		/// <summary>
		/// Keeps only goods groups, sorts them, and converts back to IEntity; null input gives
		/// null.
		/// </summary>
		public IList<IEntity> SortEntitiesByScoring(IList<IEntity> entities, IList<SearchItem> searchResults)
		{
			List<IQIGoodsGroup> qiEntities = entities.OfType<IQIGoodsGroup>().ToList();
			IList<IQIGoodsGroup> sorted = SortEntitiesByScoring(qiEntities, searchResults);

			return sorted != null ? sorted.OfType<IEntity>().ToList() : null;
		}

		/// <summary>
		/// Orders entities by hit order: for each hit, every entity whose Equals(ic, u) is true is
		/// appended, so entities without a hit are dropped. For hits "5,1","3,1" and entities with
		/// IC 3 and 5, the result lists 5 then 3.
		/// </summary>
		public IList<IQIGoodsGroup> SortEntitiesByScoring(IList<IQIGoodsGroup> entities, IList<SearchItem> searchResults)
		{
			if (entities == null || searchResults == null)
				return null;

			IList<IQIGoodsGroup> result = new List<IQIGoodsGroup>(entities.Count);

			for (int i = 0; i < searchResults.Count; i++)
			{
				SearchItem item = searchResults[i];
				string[] splited = item.KeyValue.Split(',');
				long ic = long.Parse(splited[0]);
				int u = int.Parse(splited[1]);

				for (int j = 0; j < entities.Count; j++)
				{
					var entity = entities[j];

					if (entity != null && entity.Equals(ic, u))
						result.Add(entity);
				}
			}

			return result;
		}

		/// <summary>
		/// Polls up to 100 times at 100 ms, about 10 seconds, for a rebuild to finish. On timeout
		/// an alert literal is added to the current page and false is returned, so the caller goes
		/// on searching; otherwise the current flag is returned.
		/// </summary>
		private bool checkIsIndexing()
		{
			int i = 0;

			while (_isIndexing && i < 100)
			{
				Thread.Sleep(100);
				i++;
			}

			if (_isIndexing && i >= 100)
			{
				Page currentPage = HttpContext.Current.CurrentHandler as Page;
				currentPage.Controls.Add(new LiteralControl(@"<div class=""alert alert-danger mb-0"">Právě probíhá údržba. Zkuste to prosím později.</div>"));
				return false;
			}

			return _isIndexing;
		}

		/// <summary>
		/// Reports the rebuild flag without waiting.
		/// </summary>
		public bool IsIndexing
		{
			get { return _isIndexing; }
		}

		public bool IsScoringSupported
		{
			get { return true; }
		}

		public Type EntityType
		{
			get { return typeof(IQIGoodsGroup); }
		}
	}
}
