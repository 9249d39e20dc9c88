/*
 * Builds the help-desk filter: it loads filter attributes from the attribute definition table,
 * fills each attribute's control with distinct values and their counts, and combines the selected
 * values into the SQL condition that getFilterCondition returns. parseFilters copies posted values
 * into the attributes and then calls RefreshGlobalAttrControls, which rebuilds _filterCondition.
 * Attributes named User.* are matched through EXISTS subqueries over the login and organization
 * tables, while other attributes apply directly to ticket rows. When the FilterHelpDeskSequence
 * setting is on, each selection also narrows the value lists of the attributes after it. A flag
 * stops readFilterAttributes from re-entering itself, and a per-request item lets a null-controls
 * refresh run only once per request in single mode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;

using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Web;

using FENDANIA.HelpDesk.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Filter wtih built-in default filters.
	/// </summary>
	public class HelpDeskFilterController : FilterController, IHelpDeskFilterController
	{
		/// <summary>
		/// Attributes in FilterOrder, loaded once from the definition table and emptied by Reset;
		/// index i here matches index i of attrConditions in RefreshGlobalAttrControls.
		/// </summary>
		private List<FilterAttribute> _filterAttributes = new List<FilterAttribute>();
		/// <summary>
		/// Rebuilt by every RefreshGlobalAttrControls call that gets past its early returns; stays
		/// null until the first such call.
		/// </summary>
		private Condition _filterCondition = null;
		/// <summary>
		/// Base restriction on ticket rows that every value query starts from; when it is null,
		/// readFilterAttributes fills it from HelpDeskTickets.GetCommonTicketCondition.
		/// </summary>
		private Condition _commonTicketCondition = null;

		public HelpDeskFilterController()
		{
		}

		/// <summary>
		/// Stored as given and used from the next refresh on; passing null lets the next
		/// readFilterAttributes put the default condition back.
		/// </summary>
		public void SetCommonTicketCondition(Condition commonCondition)
		{
			_commonTicketCondition = commonCondition;
		}

		/// <summary>
		/// Returns whatever the last refresh built, so it is null until a refresh has run.
		/// </summary>
		protected override Condition getFilterCondition()
		{
			return _filterCondition;
		}	
 
        /// <summary>
        /// Reads the same configuration key that RefreshGlobalAttrControls turns into
        /// setAllConditions, so 1 means the mode in which each selection narrows the attributes
        /// after it.
        /// </summary>
        public override int SequenceType
        {
            get { return TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("eShop", "FilterHelpDeskSequence")) ? 1 /*MULTIPLE*/: 0 /*SINGLE*/; } 
        }

        /// <summary>
        /// Member names, taken after the "User." prefix, that belong to the organization: such
        /// attributes are queried as IOrganization and joined through qi_Organizations.
        /// </summary>
        private static readonly string[] _orgProps = new string[] { 
            "OrganizationName", 
            "OrganizationCode",
            "VATNumber",
            "RegNumber", 
            "DealerCategoryName",
            "DealerCategoryIC",
            "DealerCategoryU",
            "Currency",
            "IndDiscountPctBasic",
            "ShippingAddressIC",
            "ShippingAddressU", 
            "NoVATClaim"
        };
        /// <summary>
        /// User.* members queried as IPerson; User.* members found in neither list are queried as
        /// IUser.
        /// </summary>
        private static readonly string[] _personProps = new string[] {
            "FirstName",
            "LastName"
        };

        /// <summary>
        /// Re-entrancy guard: readFilterAttributes calls RefreshGlobalAttrControls(null), which
        /// calls readFilterAttributes again, and the flag makes that inner call return at once.
        /// </summary>
        private bool _readingAttributes = false;

        private void readFilterAttributes()
        {
            if (_readingAttributes) return;
            _readingAttributes = true;
            try
            {
                // Runs on every read, before the list is checked, so the definition table is ready
                // for the Select below.
                initializeAttributes();

                // The table is queried only while the list is empty, so after the first load only
                // the fallback for the common condition still runs; Reset empties the list to
                // force a reload.
                if (_filterAttributes.Count == 0)
                {
                    // Keeps rows whose PortalID starts with Ticket. or TicketDesc. and sorts them
                    // by FilterOrder, which fixes each attribute's index and so the order in which
                    // selections narrow later attributes.
                    DataRow[] rows = attributesDefTable.Select("(PortalID LIKE 'Ticket.%') OR (PortalID LIKE 'TicketDesc.%')", "FilterOrder");
                    for (int i = 0; i < rows.Length; i++)
                    {
                        DataRow row = rows[i];
                        // These are direct unboxing casts, so a DBNull or a value of another type
                        // in these columns throws InvalidCastException, whereas the "as string"
                        // reads give null for DBNull.
                        long ic = (long)row["IC"];
                        int u = (int)row["U"];
                        string attrName = row["PortalID"] as string;
                        int filterOrder = (int)row["FilterOrder"];
                        int valuesDisplayType = (int)row["ValuesDisplayType"];
                        int valuesSelectionType = (int)row["ValuesSelectionType"];
                        string redefinitionID = row["FilterRedefinitionID"] as string;
                        int dataType = (int)row["DataType"];
                        // An empty or missing redefinition ID falls back to the default one for
                        // this attribute name.
                        if (string.IsNullOrEmpty(redefinitionID))
                        {
                            redefinitionID = PortalController.Globalization.GetDefaultTextRedefinitionID(attrName);
                        }
                        FilterAttribute filterAttribute = new FilterAttribute(ic, u, attrName, filterOrder, valuesDisplayType, 
                            valuesSelectionType, redefinitionID, 8);

                        _filterAttributes.Add(filterAttribute);
                    }

                    // Fills the controls straight after loading; since _readingAttributes is still
                    // true, the nested readFilterAttributes call returns at once instead of
                    // recursing.
                    RefreshGlobalAttrControls(null);
                }

                // Runs on every read, not only on the first load, so a null set through
                // SetCommonTicketCondition is replaced again here.
                if (_commonTicketCondition == null) _commonTicketCondition = new HelpDeskTickets().GetCommonTicketCondition();
            }
            finally
            {
                // Clears the guard even if loading throws, so later calls can retry.
                _readingAttributes = false; 
            }
        }

        protected override void parseFilters(System.Collections.Specialized.NameValueCollection filters)
        {
            // Attributes must exist before the loop below matches posted values to them.
            readFilterAttributes();
            base.parseFilters(filters);

            // With no attributes there is nothing to copy values into, and the refresh below is
            // skipped as well.
            if (Tools.IsNullOrEmpty((ICollection)_filterAttributes)) return;
            for (int i = 0; i < _filterAttributes.Count; i++)
            {
                FilterAttribute attr = _filterAttributes[i];
                
                List<string> values;
                // filterValues is read after base.parseFilters has run and is keyed by each
                // attribute's ICU; an attribute with no posted entry gets null, which clears an
                // earlier selection and keeps it out of the next filter condition.
                if (filterValues.TryGetValue(attr.ICU, out values))
                {
                    attr.Values = values.ToArray();
                }
                else
                {
                    attr.Values = null;
                }
            }
            // to force dynamic call of RefreshGlobalAttrControls
            HttpCallContext.Current.Items.Remove("System.QIHD.Filters.RefreshGlobalCalled");
            RefreshGlobalAttrControls(null); // to clear values and mark selected values
        }

        /// <summary>
        /// Works in two passes: first it gathers conditions for attributes up to the first one
        /// whose value changed, then it re-queries the value lists of every attribute after it, and
        /// finally it ANDs all non-null attribute conditions into _filterCondition.
        /// </summary>
        public override void RefreshGlobalAttrControls(IList<System.Web.UI.Control> controls)
        {
            bool setAllConditions = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("eShop", "FilterHelpDeskSequence"));
            
            // In single mode the first null-controls call of a request sets the marker and later
            // null-controls calls return early; calls that pass a list of controls, and every call
            // in chained mode, go on.
            if (!setAllConditions && controls == null)
            {
                object obj = HttpCallContext.Current.Items["System.QIHD.Filters.RefreshGlobalCalled"];
                if (obj != null) return; // refreshing global filters dynamically is called with RefreshGlobalAttrControls(null) and then with list of controls
                HttpCallContext.Current.Items["System.QIHD.Filters.RefreshGlobalCalled"] = "1";
            }
            
            readFilterAttributes();
            if (Tools.IsNullOrEmpty((ICollection)_filterAttributes)) return;

            // Worked out before the try block because the finally block uses it to write the trace
            // end marker.
            bool traceEnabled = controls != null && controls.Count > 0 && controls[0].Page != null && controls[0].Page.Trace.IsEnabled;
            // Schema prefix put directly before the table names in the literal SQL below.
            string dbSchema = PortalController.Settings.GetDBSchema();
            try
            {
                // Three running restrictions: one for ticket rows, one for login rows and one for
                // organization rows; each becomes the WHERE clause of the value query for
                // attributes on that table.
                Condition commonHelpdeskCondition = new SqlEntityCondition();
                Condition commonLogins1Condition = new SqlEntityCondition();
                Condition commonOrgsCondition = new SqlEntityCondition();
                // One slot per attribute; slots left null are skipped when the final filter
                // condition is assembled.
                Condition[] attrConditions = new Condition[_filterAttributes.Count];
                if (_commonTicketCondition != null)
                {
                    commonHelpdeskCondition = commonHelpdeskCondition.And(_commonTicketCondition);
                    // Rendered with alias t1 so it fits inside the subquery; if it renders empty,
                    // the login and organization restrictions are left open.
                    string commonTicketsValue = commonHelpdeskCondition.ToString("t1");
                    if (!string.IsNullOrEmpty(commonTicketsValue))
                    {
                        // Keeps a login row t only if it has at least one ticket that meets the
                        // common condition.
                        string commonLoginTicketsCond = string.Format("EXISTS (SELECT * FROM {0}qi_HelpDeskTickets t1 WHERE t1.LoginIC = t.IC AND t1.LoginU = t.U AND {1})", dbSchema, commonTicketsValue);
                        // Keeps an organization row t only if one of its logins has such a ticket;
                        // the condition is rendered with t2 because t1 is the login table here.
                        string commonOrganizationTicketsCond = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 INNER JOIN {0}qi_HelpDeskTickets t2 ON t2.LoginIC = t1.IC AND t2.LoginU = t1.U WHERE t1.OrganizationIC = t.IC AND t1.OrganizationU = t.U AND {1})", dbSchema, commonHelpdeskCondition.ToString("t2"));
                        commonLogins1Condition = commonLogins1Condition.And(new LiteralCondition(commonLoginTicketsCond));
                        commonOrgsCondition = commonOrgsCondition.And(new LiteralCondition(commonOrganizationTicketsCond));
                    }
                }
                // Starts empty so that conditions from an earlier refresh do not carry over.
                _filterCondition = new SqlEntityCondition();

                // Index of the first attribute whose value changed; attributes up to and including
                // it keep their lists and only add conditions, while those after it are
                // re-queried. With five attributes and attribute 2 changed, dependFrom becomes 2
                // and the second loop runs for i = 3 and 4; if none changed it stays -1 and all
                // five are re-queried.
                int dependFrom = -1;
                // This pass runs only after an earlier refresh has filled the first attribute; on
                // the first refresh every attribute is handled by the query loop below.
                if (_filterAttributes[0].HasBeenPopulated)
                {
                    for (int i = 0; i < _filterAttributes.Count; i++)
                    {
                        FilterAttribute attr = _filterAttributes[i];
                        string attrName = EntityHelper.GetAttributeName(attr.AttributeID);

                        // Once a changed attribute has been found, the remaining iterations do
                        // nothing.
                        if (dependFrom == -1)
                        {
                            if (attr.Values != null && attr.Values.Length > 0)
                            {
                                if (attr.AttributeName.StartsWith("User."))
                                {
                                    Condition condition = getAttributeCondition(attr);

                                    #region [.prepare organizations condition.]
                                    // Drops the first five characters, the length of "User.",
                                    // leaving the member name that is checked against _orgProps.
                                    string memberName2 = attrName.Substring(5);
                                    bool isOrgProp = Array.IndexOf(_orgProps, memberName2) > -1;

                                    string loginCondition = null;
                                    string orgCondition = null;
                                    // Used only to test whether the condition renders to anything;
                                    // if it does not, no subqueries are built and
                                    // attrConditions[i] stays null.
                                    string cond = condition.ToString("t1");
                                    if (!string.IsNullOrEmpty(cond))
                                    {
                                        if (isOrgProp)
                                        {
                                            // For ticket rows t: the ticket's login must belong to
                                            // an organization that matches, so the condition is
                                            // rendered with t2, the organization alias.
                                            loginCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 INNER JOIN {0}qi_Organizations t2 ON t2.IC = t1.OrganizationIC AND t2.U = t1.OrganizationU WHERE t1.IC = t.LoginIC AND t1.U = t.LoginU AND {1})", dbSchema, condition.ToString("t2"));
                                            // For login rows t: the login's own organization must
                                            // match.
                                            orgCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Organizations t1 WHERE t1.IC = t.OrganizationIC AND t1.U = t.OrganizationU AND {1})", dbSchema, condition.ToString("t1"));
                                        }
                                        else
                                        {
                                             // For ticket rows t: the ticket's login must match.
                                             loginCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 WHERE t1.IC = t.LoginIC AND t1.U = t.LoginU AND {1})", dbSchema, condition.ToString("t1"));
                                             // For organization rows t: at least one login of the
                                             // organization must match.
                                             orgCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 WHERE t1.OrganizationIC = t.IC AND t1.OrganizationU = t.U AND {1})", dbSchema, condition.ToString("t1"));
                                        }

                                        // The ticket-level form is what goes into the final filter
                                        // condition.
                                        attrConditions[i] = new LiteralCondition(loginCondition);
                                    }
                                    #endregion

                                    // In chained mode the raw condition narrows its own table's
                                    // restriction, and the EXISTS forms narrow the other two
                                    // tables.
                                    if (setAllConditions)
                                    {
                                        if (isOrgProp) 
                                        {
                                            commonOrgsCondition = commonOrgsCondition.And(condition);
                                            if (!string.IsNullOrEmpty(orgCondition)) commonLogins1Condition = commonLogins1Condition.And(new LiteralCondition(orgCondition));
                                        }
                                        else
                                        {
                                            commonLogins1Condition = commonLogins1Condition.And(condition);
                                            if (!string.IsNullOrEmpty(orgCondition)) commonOrgsCondition = commonOrgsCondition.And(new LiteralCondition(orgCondition));
                                        }
                                        if (!string.IsNullOrEmpty(loginCondition))
                                        {
                                            commonHelpdeskCondition = commonHelpdeskCondition.And(new LiteralCondition(loginCondition));
                                        }
                                    }
                                }
                                else
                                {
                                    Condition condition = getAttributeCondition(attr);
                                    
                                    string loginCondition = null;
                                    string orgCondition = null;

                                    // Tests the accumulated ticket condition, not this
                                    // attribute's, for emptiness; the subqueries themselves wrap
                                    // only this attribute's condition.
                                    string cond = commonHelpdeskCondition.ToString("t1");
                                    if (!string.IsNullOrEmpty(cond))
                                    {
                                        // For login rows t: at least one ticket of the login must
                                        // meet this attribute's condition.
                                        loginCondition = string.Format("EXISTS (SELECT * FROM {0}qi_HelpDeskTickets t1 WHERE t1.LoginIC = t.IC AND t1.LoginU = t.U AND {1})", dbSchema, condition.ToString("t1"));
                                        orgCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 INNER JOIN {0}qi_HelpDeskTickets t2 ON t2.LoginIC = t1.IC AND t2.LoginU = t1.U WHERE t1.OrganizationIC = t.IC AND t1.OrganizationU = t.U AND {1})", dbSchema, condition.ToString("t2"));
                                    }

                                    // Ticket attributes apply directly to ticket rows, so the raw
                                    // condition is stored.
                                    attrConditions[i] = condition;

                                    if (setAllConditions)
                                    {
                                        commonHelpdeskCondition = commonHelpdeskCondition.And(condition);
                                        if (!string.IsNullOrEmpty(cond))
                                        {
                                            commonLogins1Condition = commonLogins1Condition.And(new LiteralCondition(loginCondition));
                                            commonOrgsCondition = commonOrgsCondition.And(new LiteralCondition(orgCondition));
                                        }
                                    }
                                }
                            }
                            // Checked after the attribute's conditions have been added, so the
                            // changed attribute's own selection still takes part in the filter.
                            if (attr.ValueChanged) dependFrom = i;
                        }
                    }
                }

                // Makes sure the attribute definitions are loaded before values are formatted
                // against them.
                if (_filterAttributes.Count > 0 && FilterController.attributesDef == null) initializeAttributes();

                Stopwatch sw = Stopwatch.StartNew();
                // Starts right after the changed attribute, or at 0 when none changed or the first
                // pass was skipped.
                for (int i = dependFrom + 1; i < _filterAttributes.Count; i++)
                {
                    long elapsedMillis = sw.ElapsedMilliseconds;

                    FilterAttribute attr = _filterAttributes[i];
                    string redefinitionID = attr.FilterRedefinitionID;

                    System.Web.UI.Control ctrl = null;
                    if (controls != null) 
                    {
                        // Finds the control whose ID equals the attribute name; when controls is
                        // null or nothing matches, ctrl stays null and SetControlItems is given
                        // null.
                        for (int cIdx = 0; cIdx < controls.Count; cIdx++)
                        {
                            System.Web.UI.Control c = controls[cIdx];
                            if (c.ID.Equals(attr.AttributeName))
                            {
                                ctrl = c;
                                break;
                            }
                        }
                    }

                    bool itemsSet = false;
                    IEntity[] entities = null;
                    Condition cond = new SqlEntityCondition();
                    List<string> items = new List<string>(); 

                    string memberName = EntityHelper.GetAttributeName(attr.AttributeID);
                    // The property type is looked up on the ticket entity, using the member name
                    // taken from AttributeID.
                    Type fieldType = EntityHelper.GetEntityPropertyType<IQIHelpDeskTicket>(memberName);

                    bool isOrgProp = false;
                    if (attr.AttributeName.StartsWith("User."))
                    {
                        // For User.* attributes the member name is taken from AttributeName with
                        // the "User." prefix removed.
                        memberName = attr.AttributeName.Substring(5);
                        isOrgProp = Array.IndexOf(_orgProps, memberName) > -1;
                        // Organization members are queried under the organization restriction and
                        // other user members under the login restriction; ticket attributes use
                        // the ticket restriction.
                        cond = isOrgProp ? commonOrgsCondition : commonLogins1Condition;
                    }
                    else cond = commonHelpdeskCondition;

                    // Builds one row per distinct value of the member together with its row count,
                    // sorted by value, against the table aliased t.
                    EntitySelectQueryArgs args = new EntitySelectQueryArgs();
                    args.TableAlias = "t";
                    if (fieldType == typeof(DateTime))
                    {
                        // Date-time members are read and sorted by their date part, with the
                        // column kept under the member's own name so the entity property still
                        // maps.
                        args.AddColumn(new LiteralSelectColumn(String.Format("CAST(t.{0} AS Date) {0}", SqlHelper.MakeColumnName(memberName))));
                        args.AddOrderBy(new LiteralSelectColumn(String.Format("CAST(t.{0} AS Date)", SqlHelper.MakeColumnName(memberName))));
                    }
                    else
                    {
                        args.AddColumn(memberName);
                        args.AddOrderBy(memberName);
                    }
                    // The count is read back through this alias and stored per value with
                    // SetGoodsCounts.
                    args.AddColumn(new LiteralSelectColumn("COUNT(*) AS [_GoodsCount_]"));
                    args.AddGroupBy(memberName);
                    args.Distinct = true;
                    args.QueryName = "System.HelpDeskFilter";
                    args.Where = cond;

                    long sqlMillis = sw.ElapsedMilliseconds;

                    if (attr.AttributeName.StartsWith("User."))
                    {
                        // Entity type follows the member: organization properties, person names,
                        // other user properties, or the ticket itself.
                        if (isOrgProp)
                        {
                            entities = EntityHelper.GetEntities<IOrganization>(args);
                        }
                        else if (Array.IndexOf(_personProps, memberName) > -1)
                        {
                            entities = EntityHelper.GetEntities< IPerson>(args);
                        }
                        else
                        {
                            entities = EntityHelper.GetEntities<IUser>(args);
                        }
                    }
                    else
                    {
                        entities = EntityHelper.GetEntities<IQIHelpDeskTicket>(args);
                    }

                    long readSqlMillis = sw.ElapsedMilliseconds - sqlMillis;

                    // reset values
                    long readRedefMillis = 0;
                    long setCondsMillis = 0;

					// Set before the rows are read; on the next refresh the first pass checks this
					// flag on the first attribute.
					attr.HasBeenPopulated = true;

                    // With no rows, items stays empty, the control is cleared at the end of the
                    // loop and this pass adds no condition for the attribute.
                    if (!Tools.IsNullOrEmpty((ICollection)entities))
                    {
                        bool hasEnumTexts = PortalController.Globalization.HasEnumTexts(attr.AttributeID);
                        IQIUIText uiText = PortalController.Globalization.GetUIText(attr.AttributeID) as IQIUIText;
                        // Boolean attributes get localized Yes/No texts in place of raw values.
                        bool isBooleanEnum = uiText != null && uiText.DataType == QIDataType.Boolean;

                        // values holds the stored value strings and texts the display strings,
                        // index for index; both are used to check selections further down.
                        List<string> values = new List<string>(); // helper
                        List<string> texts = new List<string>(); // helper

                        sqlMillis = sw.ElapsedMilliseconds;
                        for (int idx = 0; idx < entities.Length; idx++)
                        {
                            object dbVal = null;
                            object val = null;
                            int goodsCount = 0;
                            IEntity entity = entities[idx];
                            if (entity != null)
                            {
                                dbVal = EntityHelper.GetEntityProperty(entity, memberName);
                                val = dbVal;
                                // Direct unboxing cast, so the count column must come back as an
                                // int.
                                goodsCount = (int)entity["_GoodsCount_"];
                            }

                            // Rows whose value is null or DBNull add no item.
                            if (dbVal == null || dbVal is DBNull) continue;

                            // helper
                            object redefVal = null;
                            string redefValTag = null;

                            // Read the redefined value !!!
                            if (!String.IsNullOrEmpty(redefinitionID))
                            {
                                // Looks up the display value through the UI text when one exists,
                                // otherwise through the name "Ticket." plus the member name.
                                object tmp = uiText != null
                                    ? PortalController.Entity.GetRedefinedValue(uiText, dbVal, redefinitionID, out redefVal)
                                    : PortalController.Entity.GetRedefinedValue("Ticket." + memberName, dbVal, redefinitionID, out redefVal);
                                // The out value wins, then the returned value; with neither, val
                                // stays the raw database value.
                                if (redefVal != null) val = redefVal;
                                else if (tmp != null) val = tmp;
                                if (hasEnumTexts) redefValTag = tmp.ToString();
                            }

                            // set some values
                            if (isBooleanEnum)
                            {
                                // A bool becomes 1 or 0 before conversion, so true yields the item
                                // "<Yes text>|1", the value "1" and a count keyed "1".
                                if (dbVal is bool) dbVal = ((bool)dbVal) ? 1 : 0;
                                int dbInt = (int)TELVINIA.Utils.TypeConverter.ChangeType(dbVal, typeof(int));
                                string iStr = dbInt.ToString(NumberFormatInfo.InvariantInfo);

                                // Items in this branch use the form text|value so the control
                                // shows the text and posts the number.
                                items.Add(String.Format("{0}|{1}", PortalController.Globalization.GetText(dbInt == 1 ? "Text.Yes" : "Text.No"), dbInt));
                                values.Add(iStr);
                                texts.Add(val.ToString());
                                attr.SetGoodsCounts(iStr, goodsCount);
                            }
                            else if (hasEnumTexts)
                            {
                                if (dbVal is bool) dbVal = ((bool)dbVal) ? 1 : 0;
                                int dbInt = (int)TELVINIA.Utils.TypeConverter.ChangeType(dbVal, typeof(int));
                                string iStr = dbInt.ToString(NumberFormatInfo.InvariantInfo);
                                // Prefers the tag from the redefinition lookup and otherwise the
                                // enum text for this number.
                                items.Add(String.Format("{0}|{1}", redefValTag ?? PortalController.Globalization.GetEnumText(attr.AttributeID, dbInt), dbInt));
                                values.Add(iStr);
                                // Here texts gets the number string rather than the shown text, so
                                // selections are compared against numbers.
                                texts.Add(iStr);
                                attr.SetGoodsCounts(iStr, goodsCount);
                            }
                            else
                            {
                                string originalStr;
                                string valueStr;
                                // Decimals use the invariant culture, so 12.50m becomes "12.50";
                                // dates use the configured DateFormat or else dd.MM.yyyy.
                                if (dbVal is decimal) originalStr = ((decimal)dbVal).ToString(NumberFormatInfo.InvariantInfo);
                                else if (dbVal is DateTime) originalStr = PortalController.FormatDateTime((DateTime)dbVal, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
                                else originalStr = dbVal.ToString();
                                if (val is decimal) valueStr = ((decimal)val).ToString(NumberFormatInfo.InvariantInfo);
                                else if (val is DateTime) valueStr = PortalController.FormatDateTime((DateTime)val, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
                                else valueStr = val.ToString();
                                // Plain items carry only the raw string, and the count is keyed by
                                // that same string.
                                items.Add(originalStr);
                                attr.SetGoodsCounts(originalStr, goodsCount);
                                values.Add(originalStr);
                                texts.Add(valueStr);
                            }
                        }

                        readRedefMillis = (sw.ElapsedMilliseconds - sqlMillis);

                        sqlMillis = sw.ElapsedMilliseconds;

                        // matchup selected Values with Text or Values in the Items in order
                        // to distinguish different values in the same Text
                        if (attr.Values != null && attr.Values.Length > 0)
                        {
                            // Multi-select attributes fill the control here (itemsSet stops a
                            // second fill further down) and store the raw condition for both
                            // ticket and User.* attributes without remapping the selection.
                            if (attr.ValuesSelectionType == (int)FilterValuesSelectionType.Multi)
                            {
                                attr.SetControlItems(ctrl, items);
                                itemsSet = true;
                                Condition att_cond = getAttributeCondition(attr);
                                attrConditions[i] = att_cond;
                                if (setAllConditions)
                                {
                                    commonHelpdeskCondition = commonHelpdeskCondition.And(att_cond);
                                }
                            }
                            else
                            {
                                // Keeps each selected value found among the display texts or the
                                // raw values and drops the rest; with texts ["Open"] and values
                                // ["1"], a selection of ["Open", "X"] becomes ["Open"].
                                if (attr.ValuesDisplayType == (int)FilterValuesDisplayType.Value)
                                {
                                    List<string> newValues = new List<string>(attr.Values.Length);
                                    for (int valIdx = 0; valIdx < attr.Values.Length; valIdx++)
                                    {
                                        string oldVal = attr.Values[valIdx];
                                        int txtIdx = texts.IndexOf(oldVal);
                                        if (txtIdx > -1) 
                                        {
                                            newValues.Add(texts[txtIdx]);
                                        }
                                        else if (values.IndexOf(oldVal) > -1) {
                                            newValues.Add(oldVal);
                                        }
                                    }
                                    attr.Values = newValues.ToArray();
                                }
                                // If every selected value was dropped, the attribute adds no
                                // condition.
                                if (!Tools.IsNullOrEmpty((Array)attr.Values))
                                {
                                    if (attr.AttributeName.StartsWith("User."))
                                    {
                                        Condition att_cond = getAttributeCondition(attr);
                                        
                                        string loginCondition;
                                        string orgCondition;
                                        // Built the same way as in the first pass: the login form
                                        // filters ticket rows, and the organization form filters
                                        // the table of the other kind.
                                        if (isOrgProp)
                                        {
                                            #region condition based on organization properties
                                            loginCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 INNER JOIN {0}qi_Organizations t2 ON t2.IC = t1.OrganizationIC AND t2.U = t1.OrganizationU WHERE t1.IC = t.LoginIC AND t1.U = t.LoginU AND {1})", dbSchema, att_cond.ToString("t2"));
                                            orgCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Organizations t1 WHERE t1.IC = t.OrganizationIC AND t1.U = t.OrganizationU AND {1})", dbSchema, att_cond.ToString("t1"));
                                            #endregion
                                        }
                                        else
                                        {
                                            #region condition based on user properties
                                            loginCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 WHERE t1.IC = t.LoginIC AND t1.U = t.LoginU AND {1})", dbSchema, att_cond.ToString("t1"));
                                            orgCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 WHERE t1.OrganizationIC = t.IC AND t1.OrganizationU = t.U AND {1})", dbSchema, att_cond.ToString("t1"));
                                            #endregion
                                        }
                                        // Ticket-level form goes into the final filter; in chained
                                        // mode this pass adds only EXISTS forms to the
                                        // restrictions, not the raw condition.
                                        attrConditions[i] = new LiteralCondition(loginCondition);
                                        if (setAllConditions)
                                        {
                                            if (isOrgProp)
                                            {
                                                commonLogins1Condition = commonLogins1Condition.And(new LiteralCondition(orgCondition));
                                            }
                                            else
                                            {
                                                commonOrgsCondition = commonOrgsCondition.And(new LiteralCondition(orgCondition));
                                            }
                                            commonHelpdeskCondition = commonHelpdeskCondition.And(new LiteralCondition(loginCondition));
                                        }
                                    }
                                    else
                                    {

                                        Condition condition = getAttributeCondition(attr);

                                        string loginCondition = null;
                                        string orgCondition = null;
                                        // As in the first pass, emptiness is tested on the
                                        // accumulated ticket condition while the subqueries wrap
                                        // only this attribute's condition.
                                        string ticketsCond = commonHelpdeskCondition.ToString("t1");
                                        if (!string.IsNullOrEmpty(ticketsCond))
                                        {
                                            loginCondition = string.Format("EXISTS (SELECT * FROM {0}qi_HelpDeskTickets t1 WHERE t1.LoginIC = t.IC AND t1.LoginU = t.U AND {1})", dbSchema, condition.ToString("t1"));
                                            orgCondition = string.Format("EXISTS (SELECT * FROM {0}qi_Logins t1 INNER JOIN {0}qi_HelpDeskTickets t2 ON t2.LoginIC = t1.IC AND t2.LoginU = t1.U WHERE t1.OrganizationIC = t.IC AND t1.OrganizationU = t.U AND {1})", dbSchema, condition.ToString("t2"));
                                        }

                                        attrConditions[i] = condition;
                                        if (setAllConditions)
                                        {
                                            commonHelpdeskCondition = commonHelpdeskCondition.And(condition);
                                            if (!string.IsNullOrEmpty(ticketsCond))
                                            {
                                                commonLogins1Condition = commonLogins1Condition.And(new LiteralCondition(loginCondition));
                                                commonOrgsCondition = commonOrgsCondition.And(new LiteralCondition(orgCondition));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        setCondsMillis += (sw.ElapsedMilliseconds - sqlMillis);
                    }
                    // Fills the control with the new item list, empty if no rows came back, unless
                    // the multi-select branch already did so.
                    if (!itemsSet) attr.SetControlItems(ctrl, items);

                    // Adds per-attribute timings to the page debug output: query, value lookup,
                    // condition building and total.
                    PortalController.WebPage.AddPageDebugInfo(String.Format("HelpDeskController.RefreshGlobalAttrControls, attribute {0}, sql time: {1}ms, read redef values: {2}ms, set conditions: {3}ms, total time {4}ms.",
										attr.AttributeName, readSqlMillis, readRedefMillis, setCondsMillis, sw.ElapsedMilliseconds - elapsedMillis));
                }
                sw.Stop();


                // Ands every non-null slot in attribute order; slots before the re-queried range
                // keep their conditions from the first pass.
                for (int i = 0; i < _filterAttributes.Count; i++)
                {
                    Condition attrCondition = attrConditions[i];
                    if (attrCondition != null) _filterCondition = _filterCondition.And(attrCondition);
                }
            }
            finally
            {
                // Writes the end marker to the first control's page trace when tracing was on at
                // the start.
                if (traceEnabled && !Tools.IsNullOrEmpty(controls as ICollection)) (controls[0] as System.Web.UI.UserControl).Trace.Write("QIPortal", "RefreshGlobalAttrControls End");
            }
        }

        public override FilterAttribute[] GetGlobalAttributes()
        {
            readFilterAttributes();
            // Reads again if the list is still empty; every read queries the table again as long
            // as the list stays empty.
            if (_filterAttributes.Count == 0) readFilterAttributes();  // we have to refresh filters ....
            return _filterAttributes.ToArray();
        }

        public override FilterAttribute GetGlobalAttribute(string attributeID)
        {
            readFilterAttributes();

            if (Tools.IsNullOrEmpty((ICollection)_filterAttributes)) return null;
            for (int i = 0; i < _filterAttributes.Count; i++)
            {
                FilterAttribute attr = _filterAttributes[i];
                // First attribute whose AttributeID matches without regard to case wins; returns
                // null when none matches.
                if (attr.AttributeID.Equals(attributeID, StringComparison.InvariantCultureIgnoreCase)) return attr;
            }
            return null;
        }

        /// <summary>
        /// Resets filter controller to uninitialized state.
        /// </summary>
        public override void Reset()
        {
            // Only the attribute list is emptied here, so the next read reloads it from the table;
            // _filterCondition and _commonTicketCondition keep their values.
            base.Reset();

            _filterAttributes.Clear();
        }
    }
}
