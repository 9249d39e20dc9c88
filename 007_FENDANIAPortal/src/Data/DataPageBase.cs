/*
 * Serves one page of entities of type T as XML or JSON, shaped for grid-style clients that send
 * paging, sorting and search values in the request. OnInit first makes sure a portal ticket
 * exists, then copies "rows" and "page" into the pageSize and pageNumber fields. readData builds a
 * Condition from the request through buildRequestCondition and checks the sort expression through
 * getSorting. It then loads one page, either limited to fullTextIDList or through the generic
 * entity factory, and on page one may put the caller's original value in front. The
 * writeEntitiesTo*Output methods build the whole response in a memory stream and then copy it to
 * the response. Subclasses change filtering, factory setup and extra per-entity output through the
 * virtual hooks.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.Linq;
using System.Linq.Expressions;
using TELVINIA.Web;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;
using Newtonsoft.Json;
using FENDANIA.Portal.Extensions;

namespace FENDANIA.Portal.Data
{
    /// <summary>
    /// ReadData lets callers ask for data without knowing T; this base version returns -1 and adds
    /// nothing to the list.
    /// </summary>
    public class DataPageBase : System.Web.UI.Page
    {
        public virtual int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            return -1;
        }
    }

    /// <summary>
    /// Description of ReadDataPageBase.
    /// </summary>
    public abstract class DataPageBase<T> : DataPageBase where T : FENDANIA.Portal.IQIObjectBase
	{
        /// <summary>
        /// The callback gets an open writer, and the enclosing method writes the start and end
        /// around it.
        /// </summary>
        protected delegate void WriterJson(JsonTextWriter xtw);
        protected delegate void WriterXml(XmlTextWriter xtw);

        /// <summary>
        /// These defaults apply when the request has no "rows" or "page" value; OnInit overwrites
        /// them when it does.
        /// </summary>
        protected int pageSize = 20;
        protected int pageNumber = 1;
        /// <summary>
        /// When it is not null, readData limits results to these IDs, and an empty list gives zero
        /// records without a query. When it is null, the normal condition query runs.
        /// </summary>
        protected IList<QIObjectID> fullTextIDList = null;
		#region Web Form Designer generated code
        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event. This method notifies the server control that it should perform actions common to each HTTP request for the page it is associated with, such as setting up a database query.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
            // The portal is initialized when there is no ticket, before any request-driven work
            // happens.
            var ticket = PortalController.GetTicket();
            if (ticket == null)
                PortalController.Initialization.Initialize();

			if (Request["rows"] != null && !string.IsNullOrEmpty(Request["rows"]))
			{
				// int.Parse throws FormatException when "rows" is not numeric, and no range check
				// is applied.
				pageSize = int.Parse(Request["rows"]);
			}
			if (Request["page"] != null && !string.IsNullOrEmpty(Request["page"]))
			{
				pageNumber = int.Parse(Request["page"]);
			}
            // base.OnInit runs after the fields are set, so Init handlers already see the
            // request's paging.
            base.OnInit(e);
		}
		#endregion
		
        protected virtual int getRecordCount(NameValueCollection @params)
        {
            // It uses the same request condition as readData but ignores fullTextIDList.
            return EntityHelper.GetEntitiesCount<T>(buildRequestCondition(@params));
        }
        
        protected virtual string getSorting(NameValueCollection @params, string defaultOrderColumn)
        {
            // The default stays in place when sidx is missing or fails isValidSortExpression.
            string orderColumn = defaultOrderColumn;
            if (@params != null && !string.IsNullOrEmpty(@params["sidx"]))
            {
                string requestedOrder = @params["sidx"];
                string orderDir = @params["sord"];
                if (!string.IsNullOrEmpty(orderDir))
                {
                    // For example sidx=Name and sord=desc give "Name desc".
                    requestedOrder += " " + orderDir;
                }
                // A rejected expression falls back to the default without any error, so malformed
                // sort input only loses the requested ordering.
                if (isValidSortExpression(requestedOrder))
                    orderColumn = requestedOrder;
            }
            // mapping some typical mapping for sorting with ASC, DESC


            if (!string.IsNullOrEmpty(orderColumn))
                orderColumn = orderColumn.Replace("_Desc", " DESC").Replace("_desc", " DESC");
            
            // The result can be null or empty. The rewrite above applies to the default as well,
            // so "Created_Desc" becomes "Created DESC".
            return orderColumn;
        }
        
        /// <summary>
        /// Accepts a comma-separated list of "column [ASC|DESC]" items in which column names
        /// contain only letters, digits, '_' and '.'. For example "Name desc, Org.Code" passes and
        /// "Name)" fails.
        /// </summary>
        private static bool isValidSortExpression(string expression)
        {
            foreach (var part in expression.Split(','))
            {
                var tokens = part.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // An empty item, such as from the trailing comma in "Name,", rejects the whole
                // expression, and so does an item of three or more tokens.
                if (tokens.Length == 0 || tokens.Length > 2)
                    return false;
                if (!tokens[0].All(c => char.IsLetterOrDigit(c) || c == '_' || c == '.'))
                    return false;
                // The direction is compared without regard to case, so "asc" and "Desc" are both
                // accepted.
                if (tokens.Length == 2
                    && !"ASC".Equals(tokens[1], StringComparison.OrdinalIgnoreCase)
                    && !"DESC".Equals(tokens[1], StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the total number of matching records, not the page length, and appends only the
        /// current page to entitiesList. The pageSize and pageNumber parameters hide the fields of
        /// the same name.
        /// </summary>
        protected virtual int readData(NameValueCollection @params, List<T> entitiesList, int pageSize, int pageNumber, string defaultOrderColumn)
		{
			int recCount = 0;
			
            Condition condition = buildRequestCondition(@params);

            // A NonMatchingCondition means nothing can match, so the method returns 0 without
            // querying and without inserting the original value.
            if (condition is NonMatchingCondition)
                return 0;

            string orderColumn = getSorting(@params, defaultOrderColumn);
            // "FullTextScoring" anywhere in the sort means relevance order from fullTextIDList, so
            // the database sort column is cleared.
            bool fullTextScoredQuery = !string.IsNullOrEmpty(orderColumn) && orderColumn.IndexOf("FullTextScoring") > -1;
            if (fullTextScoredQuery)
                orderColumn = null;


            IEnumerable<T> entities = null;
            bool alreadyDone = false;
            // The factory is looked up twice. The second result is cast to the paging interface
            // and is null when the factory does not implement it.
            var entityFactory = EntityHelper.GetEntityFactory<T>();
            var factory = EntityHelper.GetEntityFactory<T>() as IQIPagingFactory<T>;

            if (fullTextIDList != null)
            {
                // An empty ID list counts as done with recCount 0, so the generic query below is
                // skipped.
                if (fullTextIDList.Count == 0)
                    alreadyDone = true;
                else
                {
                    try
                    {
                        // Without a paging factory, alreadyDone stays false and the generic path
                        // below runs, which does not filter by the ID list.
                        if (factory != null)
                        {
                            SetFactoryParams(factory as IEntityFactory, "ReadData.FullTextIDList");
                            // The count is limited to the listed IDs combined with the request
                            // condition.
                            recCount = (factory as IQIEntityFactory).GetEntitiesCount(fullTextIDList, condition);
                            if (recCount > 0)
                                entities = factory.GetEntitiesOnPage(fullTextIDList, condition, orderColumn, pageNumber, pageSize);
                            alreadyDone = true;
                            // Join enumerates fullTextIDList in order and matches on the IC and U
                            // pair, so page rows follow relevance order. Rows whose pair is not in
                            // the list are dropped.
                            if (fullTextScoredQuery && entities != null && entities.Any())
                            {

                                // keep the sorting order of the fulltext id list
                                entities = fullTextIDList.AsQueryable().Join(entities,
                                               x => new { x.IC, x.U },
                                               y => new { y.IC, y.U },
                                               (x, y) => y);
                                
                            }

                        }
                    }
                    finally
                    {
                        // The finally block disposes the paging factory even when counting or
                        // paging throws.
                        EntityHelper.DisposeEntityFactory(factory as IEntityFactory);
                    }

                }
            }
			if (!alreadyDone)
            {
                // The "ReadData" tag lets an override tell this path apart from
                // "ReadData.FullTextIDList".
                SetFactoryParams(factory as IEntityFactory, "ReadData");
                recCount = entityFactory.GetEntitiesCount(condition);
                // The page is queried only when the count is positive.
                if (recCount > 0)
                    entities = EntityHelper.GetEntitiesOnPage<T>(condition, orderColumn, pageNumber, pageSize);
            }

            if (entities != null)
                entitiesList.AddRange(entities);

            // insert current value as a first item, to keep it available in list
            if (pageNumber == 1)
                checkOriginalValue(@params, entitiesList, ref recCount);

			// This can be one higher than the database count when checkOriginalValue inserted a
			// placeholder.
			return recCount;
		}
        
        
        // builds standard condition as part of the HTTP request (f.ex. search)
        // this all can be overriden to get addtional conditions
        protected virtual Condition buildRequestCondition(NameValueCollection @params)
        {
            // It starts from an empty SqlEntityCondition, and null params return it unchanged,
            // with no filtering.
            Condition condition = new SqlEntityCondition();
            if (@params == null)
                return condition;

            // Both searchField and searchString are needed before any search filter is added.
            if (!string.IsNullOrEmpty(@params["searchField"]) && !string.IsNullOrEmpty(@params["searchString"]))
            {
                var searchFields = @params["searchField"];
                // Each field is ORed in as a LIKE match. For example searchField "Name,Code" with
                // searchString "ab" gives Name LIKE %ab% OR Code LIKE %ab%.
                var searchFieldsList = searchFields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < searchFieldsList.Length; i++)
                {
                    searchFields = searchFieldsList[i];
                    // For the ICU field, searchString must look like "IC_U", so "123_4" gives IC
                    // 123 and U 4. Without a '_' the index is -1 and Substring throws.
                    if ("ICU".Equals(searchFields, StringComparison.InvariantCultureIgnoreCase))
                    {
                        var searchValue = @params["searchString"];
                        var idx = searchValue.IndexOf('_');
                        // set condition to search in _IC and _U columns
                        condition = PortalUtils.AddICUCondition(condition, long.Parse(searchValue.Substring(0, idx)), int.Parse(searchValue.Substring(idx + 1)));

                    }
                    else
                    {
                        // The request field name is mapped to the entity property name before the
                        // LIKE is built.
                        var searchFieldMappedName = EntityHelper.GetMappedEntityProperytName<T>(searchFields);
                        condition = condition.Or(searchFieldMappedName, ("%" + @params["searchString"] + "%"), ComparsionOperator.Like);
                    }

                }
            }

            // When act is "chData", itemID is ANDed onto the search condition.
            if ("chData".Equals(@params["act"]))
            {
                if (!string.IsNullOrEmpty(@params["itemID"]))
                {
                    condition = PortalUtils.AddICUCondition(condition, @params["itemID"], LogicalOperator.And);
                }
            }

            return condition;
        }


        /// <summary>
        /// Applies the login filter for the current portal user.
        /// </summary>
        protected Condition addLoginCondition(Condition condition)
        {
            IQIUser user = PortalController.GetUser() as IQIUser;
            return addLoginCondition(condition, user);
        }

        /// <summary>
        /// A null or anonymous user leaves the condition unchanged. Otherwise the LoginIC and
        /// LoginU columns are matched to the user's IC and U.
        /// </summary>
        protected virtual Condition addLoginCondition(Condition condition, IQIUser user)
        {
            // use current user to filter
            if (user != null && !user.IsAnonymous)
            {
                condition = PortalUtils.AddICUCondition(condition, "LoginIC", "LoginU", user.IC, user.U);
            }
            return condition;
        }

        protected Condition addOrganizationCondition(Condition condition)
        {
            IQIUser user = PortalController.GetUser() as IQIUser;
            return addOrganizationCondition(condition, user);
        }

        /// <summary>
        /// OrganizationIC 0 means no organization, and the condition comes back unchanged.
        /// Otherwise the organization match is combined with Or, which widens the incoming
        /// condition instead of narrowing it.
        /// </summary>
        protected virtual Condition addOrganizationCondition(Condition condition, IQIUser user)
        {
            if (user != null)
            {
                if (user.OrganizationIC != 0L)
                {
                    var cond = PortalUtils.AddICUCondition(condition, "OrganizationIC", "OrganizationU", user.OrganizationIC, user.OrganizationU);
                    condition = (condition != null) ? condition.Or(cond) : cond;
                }
            }
            return condition;
        }

        /// <summary>
        /// This does nothing by default. calledFrom is "ReadData" or "ReadData.FullTextIDList".
        /// </summary>
        protected virtual void SetFactoryParams(IEntityFactory factory, string calledFrom = null)
        {

        }

        /// <summary>
        /// Dodaje polje original value na dvije situacije: 
        /// 1. u slucaju da je searchString null, dodaje se orgValueList[0]
        /// 2. u slucaju da je searchString startsWith 
        /// </summary>
        /// <param name="params"></param>
        /// <param name="entities"></param>
        /// <param name="recCount"></param>
        protected virtual void checkOriginalValue(NameValueCollection @params, List<T> entities, ref int recCount)
        {
            // A placeholder is added when searchString is empty or orgText/orgValue starts with it
            // ignoring case, orgIDValue and the value are both present, and GetEntityByICU finds
            // no entity. It then goes first in the list and recCount goes up by one.
            if (@params == null)
                return;

            string searchString = @params["searchString"];
            string orgValue = @params["orgText"];
            // orgText takes precedence, and orgValue is used only when orgText is absent.
            if (orgValue == null)
                orgValue = @params["orgValue"];

            // insert current value as a first item, to keep it available in list
            if (string.IsNullOrEmpty(searchString) || (!string.IsNullOrEmpty(orgValue) && orgValue.StartsWith(searchString, StringComparison.InvariantCultureIgnoreCase)))
            {
                if (!string.IsNullOrEmpty(@params["orgIDValue"]) && !string.IsNullOrEmpty(orgValue))
                {

                    bool entityExists = false;
                    long ic;
                    int u;
                    // orgIDValue is split into its IC and U parts, which become the placeholder's
                    // identity.
                    PortalUtils.SplitICU( @params["orgIDValue"], out ic, out u);
                    entityExists = (PortalController.Entity.GetEntityByICU<T>(ic, u) != null);

                    if (!entityExists)
                    {
                        var newEntity = EntityHelper.CreateNewEntity<T>();
                        newEntity.IC = ic;
                        newEntity.U = u;
                        IEntity newEntityGeneric = newEntity as IEntity;
                        var returnColumn = @params["returnColumn"];
                        // Without returnColumn, the placeholder carries only IC and U.
                        if (returnColumn != null)
                        {
                            if (returnColumn.IndexOf(',') > -1)
                            {
                                // Only the first column that is not "icu" gets the value, so
                                // "icu,Name,Code" sets Name alone.
                                string[] returnColumnsList = returnColumn.Split(',');
                                for (int i = 0; i < returnColumnsList.Length; i++)
                                {
                                    var propName = returnColumnsList[i];
                                    if (propName.Equals("icu", StringComparison.InvariantCultureIgnoreCase))
                                        continue;

                                    newEntityGeneric[propName] = orgValue;
                                    break;
                                }
                            }
                            else
                                newEntityGeneric[@params["returnColumn"]] = orgValue;
                        }
                        // Inserting at index 0 puts the value first and makes the page one item
                        // longer than pageSize.
                        entities.Insert(0, newEntity);
                        recCount++;
                    }
                }
            }

        }

		/// <summary>
		/// elementName is also passed as the property prefix.
		/// </summary>
		protected virtual void writeEntitiesToOutput(int pageSize, int pageNumber, int totalRecCount, List<T> entities, string elementName, string fmt = "xml")
		{
			writeEntitiesToOutput(pageSize, pageNumber, totalRecCount, elementName, entities, elementName, fmt);
		}

		protected virtual void writeEntitiesToOutput(int pageSize, int pageNumber, int totalRecCount, string entityPrefix, List<T> entities, string elementName, string fmt = "xml")
		{
            // fmt is compared without regard to case, and any value other than "json" gives XML.
            if ("json".Equals(fmt, StringComparison.InvariantCultureIgnoreCase))
            {
                writeEntitiesToJsonOutput(pageSize, pageNumber, totalRecCount, elementName,
                    entities, elementName);
                return;
            }
            writeEntitiesToXmlOutput(pageSize, pageNumber, totalRecCount, elementName, entities, elementName);
           
		}
        
        protected  virtual void writeEntitiesToXmlOutput(int pageSize, int pageNumber, int totalRecCount, string entityPrefix, List<T> entities, string elementName)
        {
            writeXmlToOutput((xtw) =>
                {
                     // to name elements in xml (they are related to the database table names!)
                    string elementPostfix = elementName.EndsWith("s") ? "es" : "s";
                    // The root name is a plural of elementName: "Order" becomes "Orders" and
                    // "Address" becomes "Addresses".
                    xtw.WriteStartElement(elementName + elementPostfix);
                    xtw.WriteElementString("Page", pageNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    // TotalPages is floor((total-1)/pageSize)+1. For example 45 records at 20 per
                    // page give 3, 40 give 2, and 0 give floor(-0.05)+1 = 0.
                    xtw.WriteElementString("TotalPages", ((int)(Math.Floor((decimal)(totalRecCount - 1) / pageSize) + 1)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    xtw.WriteElementString("TotalRecords", totalRecCount.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    var mapper = EntityHelper.GetEntityPropertyMapper<T>();
                    var propertiesList = (mapper != null) ? mapper.GetPropertiesList() : null;

                    // "cols" replaces the mapper's list with the requested names, in that order.
                    var cols = Request.Params["cols"];
                    if (!string.IsNullOrEmpty(cols))
                    {
                        propertiesList = cols.Split(',');
                    }

                    for (int i = 0; i < entities.Count; i++)
                    {
                        // Items that are not EntityBase are skipped entirely.
                        var entity = entities[i] as EntityBase;
                        if (entity == null)
                            continue;
                        xtw.WriteStartElement(elementName);

                        // ICU is written as "IC_U", for example 123_4, the same format the ICU
                        // search parses.
                        if (typeof(IQIObjectBase).IsAssignableFrom(typeof(T)))
                            xtw.WriteElementString("ICU", string.Format("{0}_{1}", (entities[i] as IQIObjectBase).IC, (entities[i] as IQIObjectBase).U));

                        if (mapper == null)
                        {
                            // Without a registered mapper, the first entity acts as the mapper,
                            // and later entities reuse it.
                            mapper = entity as IEntityPropertyMapper;
                        }
                        if (propertiesList == null)
                        {
                            // The property list is settled from the first entity when neither the
                            // mapper nor "cols" supplied one.
                            propertiesList = mapper.GetPropertiesList() ?? entity.PropertyNames;
                        }

                        foreach (string propName in propertiesList)
                        {
                            // LastUpdate and any property beginning with XMLTicket are never
                            // written.
                            if ("LastUpdate".Equals(propName) || propName.StartsWith("XMLTicket", StringComparison.InvariantCultureIgnoreCase))
                                continue;
                            // Empty properties produce no element at all here, while JSON writes
                            // null for them.
                            if (!mapper.IsPropertyEmpty(entity, propName))
                            {
                                var actualName = propName;
                                if (!string.IsNullOrEmpty(entityPrefix))
                                    actualName = string.Format("{0}.{1}", entityPrefix, propName);
                                // With a prefix, the lookup name becomes "Prefix.Prop", for
                                // example "Order.Name".
                                object value = PortalController.Entity.GetRedefinedEntityProperty(entity, actualName, null);
                                if (value is DateTime)
                                {
                                    var dt = (DateTime)value;
                                    // A value at exactly 00:00:00.000 uses DateFormat (default
                                    // dd.MM.yyyy), and any other time uses DateTimeFormat.
                                    if (dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0 && dt.Millisecond == 0)
                                        value = dt.ToString(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
                                    else
                                        value = dt.ToString(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateTimeFormat") ?? "dd.MM.yyyy HH:mm:ss");
                                        
                                }
                                else if (value is bool)
                                {
                                    // Booleans are written as "1" or "0".
                                    value = ((bool)value) ? "1" : "0";
                                }
                                var outName = propName;
                                // "ext_" is stripped and dots become underscores, so
                                // "ext_Org.Name" is written as "Org_Name".
                                if (propName.StartsWith("ext_"))
                                    outName = propName.Substring(4);

                                xtw.WriteElementString(outName.Replace('.', '_'), value.ToString());
                            }
                        }

                        // Subclasses can add elements inside each entity element after the
                        // standard fields.
                        writeCustomEntityProperties(xtw, entity);

                        xtw.WriteEndElement();
                    }

                    xtw.WriteEndElement();
                });
        }


		
		protected virtual void writeCustomEntityProperties(XmlTextWriter writer, EntityBase entity)
		{
		}
		
		/// <summary>
		/// The document is built in memory and copied to the response in one write, with content
		/// type text/xml.
		/// </summary>
		protected virtual void writeXmlToOutput(WriterXml writer)
		{
			Response.ContentType = "text/xml";
			using (MemoryStream ms = new MemoryStream())
			{
                XmlTextWriter xtw = new XmlTextWriter(ms, Encoding.UTF8);
				xtw.WriteStartDocument();

				writer(xtw);


                xtw.Flush();
				xtw.WriteEndDocument();
				// Only ms.Length bytes are written, because GetBuffer returns the whole underlying
				// array, including unused capacity.
				Response.OutputStream.Write(ms.GetBuffer(), 0, (int) ms.Length);
			}
		}
        
		
        /// <summary>
        /// Produces draw (echoed from the request), pagesTotal, recordsTotal, recordsFiltered and a
        /// data array. The counts are written as strings, and recordsFiltered equals recordsTotal.
        /// </summary>
        protected virtual void writeEntitiesToJsonOutput(int pageSize, int pageNumber, int totalRecCount, string entityPrefix, List<T> entities, string elementName)
        {
            writeJsonToOutput((tw) =>
            {
                // paging props
                tw.WriteProperty("draw", Request["draw"]);
                // This uses the same page formula as the XML output, so 0 records give "0".
                tw.WriteProperty("pagesTotal", ((int)(Math.Floor((decimal)(totalRecCount - 1) / pageSize) + 1)).ToString(System.Globalization.CultureInfo.InvariantCulture));
                tw.WriteProperty("recordsTotal", totalRecCount.ToString(System.Globalization.CultureInfo.InvariantCulture));
                tw.WriteProperty("recordsFiltered", totalRecCount.ToString(System.Globalization.CultureInfo.InvariantCulture));


                var mapper = EntityHelper.GetEntityPropertyMapper<T>();
                var propertiesList = (mapper != null) ? mapper.GetPropertiesList() : null;

                var cols = Request.Params["cols"];
                if (!string.IsNullOrEmpty(cols))
                {
                    propertiesList = cols.Split(',');
                }


                // draw data rows
                if (entities.Count > 0)
                {
                    tw.WritePropertyName("data");
                    tw.WriteStartArray();
                    for (int i = 0; i < entities.Count; i++)
                    {
                        var entity = entities[i] as EntityBase;
                        if (entity == null)
                            continue;

                        tw.WriteStartObject();

                        if (typeof(IQIObjectBase).IsAssignableFrom(typeof(T)))
                        {
                            tw.WriteProperty("ICU", string.Format("{0}_{1}", (entities[i] as IQIObjectBase).IC, (entities[i] as IQIObjectBase).U));
                        }
                        if (mapper == null)
                        {
                            mapper = entity as IEntityPropertyMapper;
                        }
                        if (propertiesList == null)
                        {
                            propertiesList = mapper.GetPropertiesList() ?? entity.PropertyNames;
                        }
                        foreach (string propName in propertiesList)
                        {
                            if ("LastUpdate".Equals(propName) || propName.StartsWith("XMLTicket", StringComparison.InvariantCultureIgnoreCase))
                                continue;

                            string propertyPublicName = propName;
                            if (propName.StartsWith("ext_"))
                                propertyPublicName = propName.Substring(4);
                            // The name is written before the emptiness check, so every row has
                            // every column and empty ones hold null.
                            tw.WritePropertyName(propertyPublicName.Replace('.', '_'));

                            if (!mapper.IsPropertyEmpty(entity, propName))
                            {
                                var actualName = propName;
                                if (!string.IsNullOrEmpty(entityPrefix))
                                    actualName = string.Format("{0}.{1}", entityPrefix, propName);
                                object value = PortalController.Entity.GetRedefinedEntityProperty(entity, actualName, null);
                                if (value is DateTime)
                                {
                                    var dt = (DateTime)value;
                                    if (dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0 && dt.Millisecond == 0)
                                        value = dt.ToString(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
                                    else
                                        value = dt.ToString(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("DateTimeFormat") ?? "dd.MM.yyyy HH:mm:ss");

                                }
                                else if (value is bool)
                                {
                                    value = ((bool)value) ? "1" : "0";
                                }
                                
                                tw.WriteValue(value);
                            }
                            else
                                tw.WriteNull();
                        }

                        // Subclasses can add properties inside each row object.
                        writeCustomEntityProperties(tw, entity);

                        tw.WriteEndObject();
                    }
                    tw.WriteEndArray();
                }
                else
                {
                    // An empty data array is still written, so clients always find "data".
                    tw.WritePropertyName("data");
                    tw.WriteStartArray();
                    tw.WriteEndArray();
                }
            });
        }


        protected virtual void writeCustomEntityProperties(JsonTextWriter writer, EntityBase entity)
        {
        }

        /// <summary>
        /// The root object is opened and closed here, so callbacks write only properties.
        /// </summary>
        protected virtual void writeJsonToOutput(WriterJson writer)
        {
            Response.ContentType = "text/json";
            using (MemoryStream ms = new MemoryStream())
            {
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    JsonTextWriter jtw = new JsonTextWriter(sw);
                    jtw.Formatting = Newtonsoft.Json.Formatting.None;
                    jtw.WriteStartObject();
                    writer(jtw);
                    jtw.WriteEndObject();
                    // Flushing the StreamWriter and rewinding the stream are both needed, or
                    // CopyTo would copy nothing.
                    sw.Flush();
                    ms.Position = 0;

                    ms.CopyTo(Response.OutputStream);


                 
                }
            }
        }
    }
}
