/*
 * Turns filter template tokens into ASP.NET controls, and for each page collects JSON filter
 * definitions and client-side init scripts that are emitted together once the page finishes
 * loading. ProcessToken works on the lowercased token name. Single-attribute and all-filters
 * tokens build JSONFilterDef entries whose items carry value, text, selection and goods count. The
 * globals and locals tokens build server-side list controls laid out as spans or table rows.
 * Displayed values can be replaced through attribute value redefinitions, and equal value/text
 * pairs are merged. The shared _filterDefs and _scripts lists are filled during token processing
 * and control Load, then serialized by a LoadComplete handler into one document-ready script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Globalization;

using TELVINIA.Utils;
using TELVINIA.Utils.Extensions;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using Label = System.Web.UI.WebControls.Label;

namespace FENDANIA.Shop
{
	/// <summary>
	/// Keeps per-instance state, so the filter definitions and scripts from every token processed
	/// by the same instance end up in one serialized block.
	/// </summary>
	public class GoodsFilterTemplateTokenHandlers
	{
		/// <summary>
		/// Filled by createGlobalFilterControls and by each filter.global div, and handed to
		/// RefreshGlobalAttrControls in globalFilterChanged.
		/// </summary>
		private List<Control> _globalFilterControls = new List<Control>();
		/// <summary>
		/// Cleared and refilled on every createLocalFilterControls call, and passed to
		/// RefreshLocalAttrControls whenever a local list changes selection.
		/// </summary>
		private List<Control> _localFilterControls = new List<Control>();
		/// <summary>
		/// Created once and then only emptied, so a rebuild puts its new children into the same
		/// container that an earlier call returned into the page.
		/// </summary>
		private Control _localFilterHolder = null;
		/// <summary>
		/// Token of the last filter.locals call; the local layout reads its direction from here, so
		/// a rebuild started with a null token keeps the original layout.
		/// </summary>
		private TokenInfo _localFilterToken = null;
		/// <summary>
		/// Definitions from every handled token, serialized in order as one array assigned to the
		/// client filters definitions.
		/// </summary>
		private List<JSONFilterDef> _filterDefs = new List<JSONFilterDef>();
		/// <summary>
		/// Script fragments queued from Load handlers and appended after the definitions
		/// assignment, in the order the controls loaded.
		/// </summary>
		private List<string> _scripts = new List<string>();

		private FilterController _controller = null;
		/// <summary>
		/// Leaves the controller unset so the filterController property resolves it from the
		/// current module.
		/// </summary>
		public GoodsFilterTemplateTokenHandlers()
		{
		}

		public GoodsFilterTemplateTokenHandlers(FilterController controller)
		{
			_controller = controller;
		}

		/// <summary>
		/// Lazily resolves the controller: the Shop module uses the goods filter service and
		/// HelpDesk uses the help desk one. In any other module, or when the service is not a
		/// FilterController, it stays null and the lookup is retried on each access.
		/// </summary>
		private FilterController filterController
		{
			get
			{
				if (_controller == null)
				{
					if(PortalController.Functions.GetCurrentFunctionModule() == FunctionModule.Shop)
						_controller = PortalController.GetService<IGoodsFilterController>() as FilterController;
					else if (PortalController.Functions.GetCurrentFunctionModule() == FunctionModule.HelpDesk)
						_controller = PortalController.GetService<FENDANIA.HelpDesk.IHelpDeskFilterController>() as FilterController;
				}
  				return _controller;
			}
		}

		/// <summary>
		/// Rewrites item texts (and sometimes values) of an existing list control by attribute
		/// value redefinitions, then merges items that end up with the same value and text.
		/// attrName must have the form Entity.Property, because the part before the first dot picks
		/// the entity and the rest picks the property whose type drives conversion.
		/// </summary>
		private void setRedefinedValues(string id, string attrName, ListControl control, TokenInfo tokenInfo)
		{
			if (control == null || tokenInfo == null)
				return;

			// The fetched redefinitions only decide whether to continue; the new texts themselves
			// come from TemplateHelper.GetRedefinedValue per item.
			IAttrValueRedefinitionsController redefCtrl = PortalController.GetService<IAttrValueRedefinitionsController>();
			if (redefCtrl == null)
				return;

			IAttrValueRedefinition[] redefinitions;
			// A Redefinition property on the token selects the redefinition set; otherwise the
			// attribute's default text redefinition is used.
			if (tokenInfo.HasProperty("Redefinition"))
				redefinitions = redefCtrl.GetRedefinitions(attrName, tokenInfo.GetPropertyValue("Redefinition"));
			else
				redefinitions = redefCtrl.GetRedefinitions(attrName, PortalController.Globalization.GetDefaultTextRedefinitionID(attrName));
			if (redefinitions == null)
				return;

			int sepIdx = attrName.IndexOf('.');
			string entityName = attrName.Substring(0, sepIdx);
			IEntity entity = tokenInfo.GetEntity(entityName);
			Type propertyType = EntityHelper.GetEntityPropertyType(entity, attrName.Substring(sepIdx + 1));

			// For numeric properties, item values are converted to the property type before
			// lookup; for others, the item text is what gets looked up.
			bool numericType = Tools.IsNumericType(propertyType);

			Dictionary<string, ListItem> allItems = new Dictionary<string, ListItem>();

			for (int i = 0; i < control.Items.Count; i++)
			{
				ListItem item = control.Items[i];
				string value = item.Value;
				string text = item.Text;
				// Default lookup key is the display text, not the value.
				object entityValue = item.Text;
				// For numeric attributes "--" counts as zero; for example, value "--" becomes "0"
				// and is converted to the property type. The "*" item and empty values keep the
				// text as the key.
				if (numericType && value == "--")
					value = "0";
				if (numericType && value != "*" && !String.IsNullOrEmpty(value))
					entityValue = TypeConverter.ChangeType(value, propertyType);

                object redefinedEntityValue;
                // A result that is not a string leaves the item untouched.
                string redefinedValue = TemplateHelper.GetRedefinedValue(attrName, entityValue, tokenInfo, false, false, null, out redefinedEntityValue) as string;
                if (redefinedValue != null && item.Text != redefinedValue)
				{
					item.Text = redefinedValue;
					// With a redefined entity value, the item takes it as its new value and
					// re-reads its selection from the controller under the filter id. Otherwise it
					// keeps its value ("0" for "--"), or takes the old text when the value was
					// empty.
					if (redefinedEntityValue != null)
					{
						item.Value = redefinedEntityValue.ToString();
						item.Selected = this.filterController.IsParamSelected(id, item.Value);
					}
					else if (String.IsNullOrEmpty(value))
						item.Value = text;
					else
						item.Value = value;
				}
				ListItem otherItem;
				// Items are merged on value concatenated with text. For example, two items that
				// both become value "1" and text "Yes" collapse into the first; a selection on the
				// removed one moves to the kept one, and i-- keeps the loop on the item that slid
				// into the freed index.
				string key = item.Value + item.Text;
				if (allItems.TryGetValue(key, out otherItem))
				{
					control.Items.RemoveAt(i);
					i--;
					if(item.Selected)
						otherItem.Selected = true;
				}
				else
				{
					allItems.Add(key, item);
				}
			}
		}

		/// <summary>
		/// Builds a fresh check box list for a non-combo attribute. If redefinitions exist, each
		/// one becomes an item. Otherwise it uses a single Yes box, a No/Yes pair for bit-bool
		/// data, or one box per enum value. Failing those it returns null, or a single "*err*" item
		/// reporting the missing redefinition when a redefinition ID was configured. It also
		/// returns null when the redefinitions service is missing.
		/// </summary>
		private ListControl getAttributeRedefinedControls(FilterAttribute attr)
		{
			string id = attr.ICU;
			string attrName = attr.AttributeID;
			string attrDisplayName = attr.AttributeName;
			string redefID = attr.FilterRedefinitionID;
			IAttrValueRedefinitionsController redefCtrl = PortalController.GetService<IAttrValueRedefinitionsController>();
			if (redefCtrl == null)
				return null;

			IAttrValueRedefinition[] redefinitions;
			// An empty FilterRedefinitionID falls back to the attribute's default text
			// redefinition.
			if (String.IsNullOrEmpty(redefID))
				redefinitions = redefCtrl.GetRedefinitions(attrName, PortalController.Globalization.GetDefaultTextRedefinitionID(attrName));
			else
				redefinitions = redefCtrl.GetRedefinitions(attrName, redefID);
			ListControl destControl = null;
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(redefinitions))
			{
				IQIUIText uiText = PortalController.Globalization.GetUIText(attrName) as IQIUIText;
				// Selection type 3 is checked before the data type, so it always yields only the
				// "1" box even for bit-bool attributes.
				if (attr.ValuesSelectionType == 3)
				{
					destControl = new CheckBoxList();

					ListItem checkItem = new ListItem(PortalController.Globalization.GetText("text.Yes"), "1");
					checkItem.Selected = filterController.IsParamSelected(id, checkItem.Value);

					destControl.Items.Add(checkItem);
					return destControl;
				}
				else if (uiText != null && uiText.DataType == QIDataType.BitBool)
				{
					destControl = new CheckBoxList();

					ListItem checkItem = new ListItem(PortalController.Globalization.GetText("text.No"), "0");
					checkItem.Selected = filterController.IsParamSelected(id, checkItem.Value);
					destControl.Items.Add(checkItem);

					checkItem = new ListItem(PortalController.Globalization.GetText("text.Yes"), "1");
					checkItem.Selected = filterController.IsParamSelected(id, checkItem.Value);
					destControl.Items.Add(checkItem);
					return destControl;
				}
				else if (PortalController.Globalization.HasEnumTexts(attrName))
				{
					// Enum texts come from the configured redefinition when one is set, otherwise
					// from the attribute's own UI text.
					IQIUIText enumUIText;
					if (String.IsNullOrEmpty(redefID))
						enumUIText = PortalController.Globalization.GetUIText(attrName) as IQIUIText;
					else
						enumUIText = PortalController.Globalization.GetUIText(attrName, redefID) as IQIUIText;
					if (enumUIText != null)
					{
						int[] enumValues = enumUIText.EnumValues;
						string[] enumTexts = enumUIText.EnumTexts;
						destControl = new CheckBoxList();
						for (int i = 0; i < enumValues.Length; i++)
						{
							int value = enumValues[i];
							// Missing texts get a generated label; for example, values [1,2,3]
							// with texts [a,b] give a third item "No text - 3".
							string text = enumTexts.Length > i ? enumTexts[i] : (String.Format("No text - {0}", value));
							// Invariant formatting keeps values comparable with the controller's
							// selection whatever the page culture.
							ListItem listItem = new ListItem(text, value.ToString(CultureInfo.InvariantCulture));
							listItem.Selected = filterController.IsParamSelected(id, listItem.Value);
							destControl.Items.Add(listItem);
						}
						return destControl;
					}
					else
					{
						if (!String.IsNullOrEmpty(redefID))
						{
							destControl = new CheckBoxList();
							// The error item has value "*err*" and is returned like any other
							// item, so it shows up as a selectable filter entry.
							ListItem listItem = new ListItem("Redefinition \"" + redefID + "\" for attribute \"" + attrDisplayName + "\" not found.", "*err*");
							destControl.Items.Add(listItem);
						}
						return destControl;
					}
				}
				else
				{
					if (!String.IsNullOrEmpty(redefID))
					{
						destControl = new CheckBoxList();
						ListItem listItem = new ListItem("Redefinition \"" + redefID + "\" for attribute \"" + attrDisplayName + "\" not found.", "*err*");
						destControl.Items.Add(listItem);
					}
					return destControl;
				}
			}

			destControl = new CheckBoxList();
			for (int i = 0; i < redefinitions.Length; i++)
			{
				IAttrValueRedefinition validValue = redefinitions[i];

				// Item text comes from the enum text for the redefinition's portal ID, redefID and
				// value, and the value is that redefinition value in invariant form.
				ListItem listItem = new ListItem(PortalController.Globalization.GetEnumText(validValue.PortalID, redefID, validValue.RedefinitionValue),
								 validValue.RedefinitionValue.ToString(CultureInfo.InvariantCulture));
				listItem.Selected = filterController.IsParamSelected(id, listItem.Value);
				destControl.Items.Add(listItem);
			}
			return destControl;
		}

		/// <summary>
		/// Handles one filter token and returns the control to insert, or null when the token is
		/// not a filter token, no controller is available, or the attribute is unknown. For any
		/// handled non-null result it also hooks the shared LoadComplete serialization.
		/// </summary>
		public Control ProcessToken(TokenInfo tokenInfo)
		{
			string tokenName = tokenInfo.TokenName.ToLowerInvariant();

			if (filterController == null)
				return null;

			Control result = null;
			bool infoHandler = false;

			// Two legacy names map onto the current ones before dispatch: "globalfilterselection"
			// to filter.global and "filterselection" to filter.all.
			if ("globalfilterselection".Equals(tokenName))
				tokenName = "filter.global";
			else if ("filterselection".Equals(tokenName))
				tokenName = "filter.all";
			if ("filter.global".Equals(tokenName))
			{
				// Renders one global attribute, named by the Attribute property, as a definition
				// with its own init call.
				bool isShop = PortalController.Functions.GetCurrentFunctionModule() == FunctionModule.Shop;
				// A controller implementing ITokenAware gets the token before any attribute
				// lookup; every filter branch repeats this.
				if (filterController is ITokenAware)
					(filterController as ITokenAware).SetToken(tokenInfo);
				
				// Marked handled before the lookup, so an unknown attribute returns null while the
				// token still counts as handled.
				tokenInfo.Handled = true;

				string attrName = tokenInfo.GetPropertyValue("Attribute");
				FilterAttribute filterAttribute = filterController.GetGlobalAttribute(attrName);
				if (filterAttribute == null)
					return null;
				ListControl originalControl;
				// Combo attributes reuse the controller's own list, with redefinitions applied in
				// place; other display types get a freshly built check box list.
				if (filterAttribute.ValuesDisplayType == FilterAttribute.DISPLAY_TYPE_COMBO)
				{
					originalControl = filterAttribute.Control as ListControl;
					if (originalControl == null)
						return null;
					setRedefinedValues(filterAttribute.ICU, attrName, originalControl, tokenInfo);
				}
				else
				{
					originalControl = getAttributeRedefinedControls(filterAttribute);
				}
				
				#region filter controls

				List<JSONFilterItem> filterItems = new List<JSONFilterItem>();
				for (int i = 0; i < originalControl.Items.Count; i++)
				{
					ListItem originalItem = originalControl.Items[i];
					int goodsCount = 0;
					// The "*" item shows the total goods count instead of a per-value count.
					if (originalItem.Value == "*")
						goodsCount = filterAttribute.TotalGoodsCount;
					else
						goodsCount = filterAttribute.GetGoodsCount(originalItem.Value);
					// In the Shop module, box items with no goods are dropped when SequenceType is
					// above zero. For example, with SequenceType 1 a zero-count box item is
					// skipped, while with SequenceType 0 it stays.
					if(isShop && filterAttribute.ValuesDisplayType == FilterAttribute.DISPLAY_TYPE_BOX && goodsCount == 0 && filterController.SequenceType > 0)
						continue;
					// Value and text are HTML-escaped because they are later written into inline
					// page script.
					filterItems.Add(new JSONFilterItem(
											 originalItem.Value.EscapeHtmlChars(),
											 originalItem.Text.EscapeHtmlChars(),
											 originalItem.Selected,
											 goodsCount, filterAttribute.DataType));
				}
				#endregion

				#region Range selection min & max
				string minValue = "";
				string maxValue = "";
				// Range filters send their bounds as text: dates use the configured DateFormat or
				// "dd.MM.yyyy", and numbers use invariant formatting such as "12.5".
				if (filterAttribute.ValuesSelectionType == FilterAttribute.FILTER_TYPE_RANGE)
				{
					if (filterAttribute.IsDateTime)
					{
						minValue = PortalController.FormatDateTime(filterAttribute.MinDateTimeValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
						maxValue = PortalController.FormatDateTime(filterAttribute.MaxDateTimeValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
						// Calendar scripts are needed when DisplayTypeRange is absent or
						// "textboxes", in any letter case.
						if ((!tokenInfo.HasProperty("DisplayTypeRange")) || ("textboxes".Equals(tokenInfo.GetPropertyValue("DisplayTypeRange"), StringComparison.InvariantCultureIgnoreCase)))
						{
							FENDANIA.Portal.Controls.Calendar.RegisterScripts(tokenInfo.Page);
						}
					}
					else
					{
						minValue = filterAttribute.MinValue.ToString(NumberFormatInfo.InvariantInfo);
						maxValue = filterAttribute.MaxValue.ToString(NumberFormatInfo.InvariantInfo);
					}
				}
				#endregion

				#region create filter control & JS registration

				// The first argument is 0 here, the same as for global attributes in
				// createAllFilterControls, where local attributes use 1 and parameters use 2.
				JSONFilterDef filterDef = new JSONFilterDef(
										0,
											filterAttribute.ICU,
											PortalController.Globalization.GetText(filterAttribute.AttributeID),
											null,
										filterAttribute.ValuesSelectionType,
									    (tokenInfo.GetPropertyValue("DisplayType", "")).ToLowerInvariant(),
											 minValue,
											 maxValue, "",

											 filterItems.ToArray());
				// Only non-date, non-range definitions are sorted by item text; range and date
				// items keep the controller's order.
				if (!filterAttribute.IsDateTime && filterAttribute.ValuesSelectionType != FilterAttribute.FILTER_TYPE_RANGE)
					filterDef.SortItemsByText();
				
				_filterDefs.Add(filterDef);
				WebControl ctrl = new WebControl(HtmlTextWriterTag.Div);
				ctrl.CssClass = "Normal FilterSelection";
				ctrl.EnableViewState = false;

				// The client ID is read in Load because it depends on where the div ends up in the
				// page tree. filterDef is the same object already queued in _filterDefs, so the id
				// appears when LoadComplete serializes it.
				ctrl.Load += delegate(object snd, EventArgs e2)
				{
					filterDef.controlId = ctrl.ClientID;
					// Marks this init as a single global item, with the other groups off, and
					// passes class, separators and render type from the token.
					_scripts.Add(String.Format("QIPortalAPI.filters.init('{0}', {{globalItem:true,global:false,local:false,params:false,vertical:false,cls:'{1}',labelSep:'{2}',itemSep:'{3}',renderType:'{4}'}});\n",
						 filterDef.controlId,
						 tokenInfo.GetPropertyValue("Class"),
						 tokenInfo.GetPropertyValue("LabelSeparator"),
						 tokenInfo.GetPropertyValue("ItemSeparator"),
                         (tokenInfo.GetPropertyValue("RenderType", "")).ToLowerInvariant()
						 ));
				};

				// Registered with the global controls so RefreshGlobalAttrControls also covers
				// single-attribute filters.
				_globalFilterControls.Add(ctrl);

				// A plain container holds the div plus the optional HTML.Before (inserted first)
				// and HTML.After templates.
				Control filter = new Control();
				filter.Controls.Add(ctrl);

				if (tokenInfo.HasProperty("HTML.Before"))
				{
					Control beforeHtml = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.Before"));
					if(beforeHtml != null) filter.Controls.AddAt(0, beforeHtml);
				}
				if (tokenInfo.HasProperty("HTML.After"))
				{
					Control afterHtml = tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.After"));
					if (afterHtml != null) filter.Controls.Add(tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.After")));
				}

				result = filter;
				#endregion
			}
			else if (tokenName.Equals("filter.locals"))
			{
				// Stores the token so later local rebuilds keep its direction properties.
				if (filterController is ITokenAware)
					(filterController as ITokenAware).SetToken(tokenInfo);
				_localFilterToken = tokenInfo;
				tokenInfo.Handled = true;
				result = createLocalFilterControls(tokenInfo);
				if (result != null) 
                {
					result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);
				}
			}
			else if (tokenName.Equals("filter.globals") || tokenName.Equals("filterglobals")) 
            {
				if (filterController is ITokenAware)
					(filterController as ITokenAware).SetToken(tokenInfo);
				tokenInfo.Handled = true;
				result = createGlobalFilterControls(tokenInfo);
				if (result != null) 
				{
					result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);
				}
			}
			else if (tokenName.Equals("filter.all"))
			{
				if (filterController is ITokenAware)
					(filterController as ITokenAware).SetToken(tokenInfo);
				tokenInfo.Handled = true;
				// Token properties are ignored for filter.all after its controls are built from
				// them.
				tokenInfo.IgnoreProperties = true;
				result = createAllFilterControls(tokenInfo);
				if (result != null) 
				{
					result = CommonTemplateTokenHandlers.ProcessBeforeAfterHtmlProperty(tokenInfo, result);
				}
			}
			else if (tokenName.Equals("filterinfo"))
			{
				// Filter info needs no multiselect or tab scripts, so infoHandler skips their
				// registration below.
				result = CreateFilterInfo(tokenInfo);
				infoHandler = true;
			}

			// Only handled tokens with a control get script includes and the serialization hook.
			if (result != null && tokenInfo.Handled)
			{
				if (!infoHandler)
					registerJavaScripts(tokenInfo);

				// Every handled token adds its own LoadComplete handler, but the "filtersDef" key
				// check lets only the first one that runs register. By then all Load handlers have
				// filled _scripts, and it serializes all definitions collected by this instance.
				tokenInfo.Page.LoadComplete += delegate(object sender, EventArgs e) {
					if (_filterDefs.Count > 0 && !PortalController.WebPage.IsDocReadyScriptRegistered("filtersDef"))
					{
						string scripts = "";
						Newtonsoft.Json.JsonSerializer serializer = new Newtonsoft.Json.JsonSerializer();
						// Null properties are omitted and names are left unquoted, which gives a
						// JavaScript object literal rather than strict JSON.
						serializer.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
						using (StringWriter sw = new StringWriter())
						{
							using (Newtonsoft.Json.JsonTextWriter writer = new Newtonsoft.Json.JsonTextWriter(sw))
							{
								writer.QuoteName = false;
								serializer.Serialize(writer, _filterDefs);
							}
							// The definitions assignment comes before the queued init and info
							// calls, so those calls run after the array is set.
							scripts += String.Format("\nQIPortalAPI.filters.definitions={0};\n", sw.ToString());

						}

						for (int i = 0; i < _scripts.Count; i++)
						{
							scripts += _scripts[i];
						}
						PortalController.WebPage.RegisterDocReadyScript("filtersDef", scripts);
					}
				};
			}

			return result;
		}

		/// <summary>
		/// Returns an empty div whose Load handler queues a setFilterInfo call for it, with cancel
		/// text, separators and optional HTML wrappers.
		/// </summary>
		public Control CreateFilterInfo(TokenInfo tokenInfo)
		{
			tokenInfo.Handled = true;
			tokenInfo.IgnoreProperties = true;

			WebControl ctrl = new WebControl(HtmlTextWriterTag.Div);
			ctrl.CssClass = "Normal FilterInfo";
			ctrl.EnableViewState = false;
			ctrl.Load += delegate
			{
				string htmlBefore = null;
				string htmlAfter = null;
				if (tokenInfo.HasProperty("HTML.Before"))
				{
					// Before and after templates are rendered to HTML, HTML-encoded, and single
					// quotes are turned into &#39; so the markup fits inside a single-quoted
					// script string. Each property is removed after it is read.
					htmlBefore = HttpUtility.HtmlEncode(TemplateHelper.GetControlHtml(tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.Before", true)))).Replace("'", "&#39;");
					tokenInfo.RemoveProperty("HTML.Before");
				}
				if (tokenInfo.HasProperty("HTML.After"))
				{
					htmlAfter = HttpUtility.HtmlEncode(TemplateHelper.GetControlHtml(tokenInfo.ParseTemplate(tokenInfo.GetPropertyValue("HTML.After", true)))).Replace("'", "&#39;");
					tokenInfo.RemoveProperty("HTML.After");
				}
				_scripts.Add(String.Format("QIPortalAPI.filters.setFilterInfo('{0}', {{textCancel: '{1}', labelSep: '{2}', itemSep: '{3}', htmlBefore: '{4}', htmlAfter: '{5}'}});\n",
					ctrl.ClientID,
					PortalController.Globalization.GetText("Text.Cancel", "Zrušit"),
					tokenInfo.GetPropertyValue("LabelSeparator"),
					tokenInfo.GetPropertyValue("ItemSeparator"),
					htmlBefore,
					htmlAfter
					));
			};
			return ctrl;
		}

		/// <summary>
		/// Registers the multiselect and easytabs client libraries once per page, keyed by include
		/// name. useDebug chooses between the two file names given for each include.
		/// </summary>
		private void registerJavaScripts(TokenInfo tokenInfo)
		{
			Page page = tokenInfo.Page;
			if (page != null)
			{
				bool useDebug = PortalController.WebPage.UseDebugScripts;
				if (!PortalController.WebPage.IsScriptIncludeRegistered("jquery-multiselect"))
				{
					PortalController.WebPage.RegisterJQueryUIScripts(page);
					string scrDirectory = PortalController.Settings.GetScriptsDirectory(FunctionModule.Any);
					// Locale files follow the current two-letter language; for example, "de" loads
					// i18n/jquery.multiselect.de.js and i18n/jquery.multiselect.filter.de.js.
					string lang = PortalController.Globalization.CurrentLanguageCulture.TwoLetterISOLanguageName;
					PortalController.WebPage.RegisterScriptInclude(FunctionModule.Any, page,
						"jquery-multiselect", useDebug, "jquery.multiselect.min.js", "jquery.multiselect.js");
					PortalController.WebPage.RegisterScriptInclude("jquery.multiselect.locale",
						scrDirectory + "i18n/jquery.multiselect." + lang + ".js");
					PortalController.WebPage.RegisterScriptInclude(FunctionModule.Any, page,
						"jquery-multiselect-filter", useDebug, "jquery.multiselect.filter.min.js", "jquery.multiselect.filter.js");
					PortalController.WebPage.RegisterScriptInclude("jquery.multiselect.filter.locale",
						scrDirectory + "i18n/jquery.multiselect.filter." + lang + ".js");

					PortalController.WebPage.RegisterStyleSheet(FunctionModule.Any, "jquery-multiselect", "jquery.multiselect.css");
					PortalController.WebPage.RegisterStyleSheet(FunctionModule.Any, "jquery-multiselect-filter", "jquery.multiselect.filter.css");
				}
				if (!PortalController.WebPage.IsScriptIncludeRegistered("jquery-easytabs"))
				{
					PortalController.WebPage.RegisterScriptInclude(FunctionModule.Any, page,
						"jquery-easytabs", useDebug, "jquery.easytabs.min.js", "jquery.easytabs.js");
					PortalController.WebPage.RegisterScriptInclude(FunctionModule.Any, page,
						"jquery-hashchange", useDebug, "jquery.hashchange.min.js", "jquery.hashchange.js");
				}
			}
		}

		/// <summary>
		/// Refreshes the global controls, then rebuilds the local list. The null token means local
		/// controls are recreated without a display type argument, while the direction still comes
		/// from _localFilterToken.
		/// </summary>
		private void globalFilterChanged(object sender, EventArgs e)
		{
			filterController.RefreshGlobalAttrControls(_globalFilterControls);
			createLocalFilterControls(null);
		}

		/// <summary>
		/// Returns true only when ItemsDirection (or, when it is absent, Direction) trims to
		/// "Vertical" in any letter case; a null token gives false.
		/// </summary>
		private bool checkVertical(TokenInfo token)
		{
			bool vertical = false;
			if (token != null)
			{
				string dir = token.HasProperty("ItemsDirection") ? token.GetPropertyValue("ItemsDirection") : token.GetPropertyValue("Direction");
				if (!String.IsNullOrEmpty(dir))
					vertical = "Vertical".Equals(dir.Trim(), StringComparison.InvariantCultureIgnoreCase);
			}
			return vertical;
		}

		/// <summary>
		/// Rebuilds the local filter controls into the reused holder, as a table when vertical and
		/// as inline spans otherwise. Returns null when there is no controller or there are no
		/// local attributes; in that case a vertical layout leaves an empty table in the holder.
		/// </summary>
		private Control createLocalFilterControls(TokenInfo tokenInfo)
		{
			// Direction comes from the stored locals token, not the argument, so rebuilds without
			// a token keep the layout.
			bool vertical = checkVertical(_localFilterToken);
			_localFilterControls.Clear();
			if (_localFilterHolder == null)
				_localFilterHolder = new Control();
			else
				_localFilterHolder.Controls.Clear();

			if (filterController == null)
				return null;

			HtmlTable localFilters = null;
			if (vertical)
			{
				localFilters = new HtmlTable();
				localFilters.Attributes.Add("class", "Normal LocalFilters");
				_localFilterHolder.Controls.Add(localFilters);
			}

			FilterAttribute[] attrs = filterController.GetLocalAttributes();
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(attrs))
				return null;

			//list of local filters
			int last = attrs.Length - 1;
			for (int i = 0; i < attrs.Length; i++)
			{
				WebControl control = createControl(tokenInfo, attrs[i].Control, null);
				// Each local list posts back on change, and the handler refreshes all local
				// controls together through the controller.
				if (control is ListControl)
				{
					(control as ListControl).AutoPostBack = true;
					(control as ListControl).SelectedIndexChanged += delegate(object sender, EventArgs e)
					{
						filterController.RefreshLocalAttrControls(_localFilterControls);
						checkControls(_localFilterControls);
					};
				}
				_localFilterControls.Add(control);
				if (vertical)
				{
					// Only the final item gets isLast, which suppresses the trailing item
					// separator in the horizontal layout.
					localFilters.Rows.Add(createFilterItem(control, tokenInfo, i == last) as HtmlTableRow);
				}
				else
				{
					_localFilterHolder.Controls.Add(createFilterItem(control, tokenInfo, i == last));
				}
			}
			checkControls(_localFilterControls);

			return _localFilterHolder;
		}

		/// <summary>
		/// Builds a fresh holder of global filter list controls, with selections taken from
		/// attr.Values and client-side change handlers instead of postbacks. Returns null without a
		/// controller or global attributes.
		/// </summary>
		private Control createGlobalFilterControls(TokenInfo tokenInfo)
		{
			bool vertical = checkVertical(tokenInfo);
			_globalFilterControls.Clear();

			Control _globalFilterHolder = new Control();

			if (filterController == null)
				return null;

			HtmlTable globalFilters = null;
			if (vertical)
			{
				globalFilters = new HtmlTable();
				globalFilters.Attributes.Add("class", "Normal GlobalFilters");
				_globalFilterHolder.Controls.Add(globalFilters);
			}

			FilterAttribute[] attrs = filterController.GetGlobalAttributes();
			if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(attrs))
				return null;

			//list of global filters
			int last = attrs.Length - 1;
			for (int i = 0; i < attrs.Length; i++)
			{
				FilterAttribute attr = attrs[i];
				WebControl control = createControl(tokenInfo, attr.Control, attr.AttributeID);
				setControlValues(control, attr.Values);
				if (control is ListControl)
				{
					// Check box items each get an onclick carrying their own value, while
					// single-control lists report through one onchange; both address the filter as
					// "flt_" plus the attribute ICU.
					if (control is CheckBoxList)
					{
						ListControl list = control as ListControl;
						foreach (ListItem item in list.Items)
						{
							item.Attributes.Add("onclick", String.Format("QIPortalAPI.filters.change('flt_{0}', this, '{1}');", attr.ICU, item.Value));
						}
					}
					else
					{
						control.Attributes["onchange"] = String.Format("QIPortalAPI.filters.change('flt_{0}', this);", attr.ICU);
					}
				}
				_globalFilterControls.Add(control);
				if (vertical)
				{
					globalFilters.Rows.Add(createFilterItem(control, tokenInfo, i == last) as HtmlTableRow);
				}
				else
				{
					_globalFilterHolder.Controls.Add(createFilterItem(control, tokenInfo, i == last));
				}
			}
			
			return _globalFilterHolder;
		}

		/// <summary>
		/// Wraps a filter control with its label. It returns a table row (label cell, control cell)
		/// when the token says vertical, and otherwise a span holding the label plus separator, the
		/// control, and an item separator unless it is the last item.
		/// </summary>
		private Control createFilterItem(WebControl filter, TokenInfo tokenInfo, bool isLast)
		{
			bool vertical = checkVertical(tokenInfo);
			string id = filter.ID;
			// A three-character prefix is dropped from known IDs; for example, "ga_Price" becomes
			// "Price", giving item_Price, lbl_Price and the label text key Goods.Price.
			if (id.StartsWith("ga_") || id.StartsWith("la_") || id.StartsWith("pa_"))
				id = id.Substring(3);
			HtmlGenericControl item = new HtmlGenericControl("span");
			item.ID = "item_" + id;
			item.Attributes.Add("class", "Normal FilterItem");

			Label label = new Label();
			label.ID = "lbl_" + id;
			string sep = string.Empty;
			if (tokenInfo != null && tokenInfo.HasProperty("LabelSeparator"))
			{
				sep = tokenInfo.GetPropertyValue("LabelSeparator");
			}
			
			// The label falls back to the bare id, except GroupName, which has its own fixed
			// fallback text.
			label.Text = PortalController.Globalization.GetText("Goods." + id, id == "GroupName" ? "Skupiny zboží" : id);
			label.CssClass = "Normal FilterLabel";
			filter.CssClass = "Normal FilterSelection";
			filter.EnableViewState = false;

			string itemSep = null;
			if (tokenInfo != null)
				itemSep = tokenInfo.GetPropertyValue("ItemSeparator");

			if (vertical)
			{
				HtmlTableCell labelCell = new HtmlTableCell();
				labelCell.Controls.Add(label);

				HtmlTableCell controlCell = new HtmlTableCell();
				controlCell.Controls.Add(filter);

				HtmlTableRow row = new HtmlTableRow();
				row.Cells.Add(labelCell);
				row.Cells.Add(controlCell);
				return row;
			}
			else
			{
				label.Text += sep;
				item.Controls.Add(label);
				item.Controls.Add(filter);
				if (!isLast && !String.IsNullOrEmpty(itemSep))
					item.Controls.Add(new LiteralControl(itemSep));
				return item;
			}
		}

		/// <summary>
		/// Builds the combined filter for filter.all: global, local and parameter definitions go
		/// into _filterDefs, and a single div's Load handler queues one init call describing which
		/// groups exist. Returns null when no group produced attributes or nothing is defined.
		/// </summary>
		private Control createAllFilterControls(TokenInfo tokenInfo)
		{
			if (filterController == null)
				return null;

			bool globalFilters = false;
			bool localFilters = false;
			bool paramFilters = false;
			bool hasFilters = false;

			// Type is lowercased, stripped of spaces and split on commas; for example, "Globals,
			// Params" becomes globals and params, and "all" expands to all three.
			string types = "all";
			if(tokenInfo.HasProperty("Type"))
				types = tokenInfo.GetPropertyValue("Type").ToLowerInvariant().Replace(" ", "");
			if("all".Equals(types))
				types = "globals,locals,params";
			bool isShop = PortalController.Functions.GetCurrentFunctionModule() == FunctionModule.Shop;
			string[] typesSplitted = types.Split(',');
			globalFilters = Array.IndexOf(typesSplitted, "globals") > -1;
			// Local and parameter groups are only possible in the Shop module; the
			// non-short-circuit & gives the same result as && for these bools.
			localFilters = Array.IndexOf(typesSplitted, "locals") > -1 & isShop;
			paramFilters = Array.IndexOf(typesSplitted, "params") > -1 & isShop;

			string displayTypeExistence = tokenInfo.GetPropertyValue("DisplayTypeExistence", "").ToLowerInvariant();
			string displayTypeSingle = tokenInfo.GetPropertyValue("DisplayTypeSingle", "").ToLowerInvariant();
			string displayTypeMultiple = tokenInfo.GetPropertyValue("DisplayTypeMultiple", "").ToLowerInvariant();
			string displayTypeRange = tokenInfo.GetPropertyValue("DisplayTypeRange", "").ToLowerInvariant();
			// Display types are picked by ValuesSelectionType as index: 0 single, 1 multiple, 2
			// range, 3 "checkbox". Only the global branch checks the bound and falls back to an
			// empty type.
			string[] valueTypes = new string[] { displayTypeSingle, displayTypeMultiple, displayTypeRange, "checkbox" };

			WebControl globalFiltersHolder = null;
			WebControl localFiltersHolder = null;
			WebControl paramFiltersHolder = null;

			string[] filterDisabledForAnonymous = null;
			IUser user = PortalController.GetUser();
			// Anonymous or missing users get the DisableAnonymousFilters list, and attribute IDs
			// are matched against it case-insensitively after trimming.
			if (user == null || user.IsAnonymous)
			{
				string filterDisabled = PortalController.Configuration.GetConfigurationValue(null, "DisableAnonymousFilters");
				if (!String.IsNullOrEmpty(filterDisabled))
				{
					filterDisabledForAnonymous = filterDisabled.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
				}
			}

			#region Create Global filters
			if (globalFilters)
			{
				FilterAttribute[] attrs = filterController.GetGlobalAttributes();
				if (attrs != null && attrs.Length > 0)
				{
					hasFilters = true;
					globalFiltersHolder = new WebControl(HtmlTextWriterTag.Div);
					globalFiltersHolder.CssClass = "Normal FilterSelection";
					globalFiltersHolder.EnableViewState = false;

					//list of global filters
					for (int i = 0; i < attrs.Length; i++)
					{
						FilterAttribute filterAttribute = attrs[i];
						#region Filter attribute controls
						string attrID = filterAttribute.AttributeID;
						// Goods group attributes get special handling against the currently
						// selected group below.
						bool isGoodsGroupAttr = "Goods.GroupName".Equals(filterAttribute.AttributeID) || "Goods.GroupCode".Equals(filterAttribute.AttributeID);
						string selectedGroupICUToken = ShopController.GoodsGroups.GetSelectedGoodsGroup();

						List<JSONFilterItem> filterItems = new List<JSONFilterItem>();
						ListControl originalControl;
						if (filterAttribute.ValuesDisplayType == FilterAttribute.DISPLAY_TYPE_COMBO)
						{
							originalControl = filterAttribute.Control as ListControl;
							setRedefinedValues(filterAttribute.ICU, attrID, originalControl, tokenInfo);
						}
						else
						{
							originalControl = getAttributeRedefinedControls(filterAttribute);
							// Outside the Shop module, with box display and SequenceType above
							// zero, redefined items are kept only if the controller's own list has
							// an equal value. The comparison is numeric when both parse as
							// decimals, otherwise by string; for example, "1.0" matches "1".
							// Walking backwards keeps RemoveAt from skipping items.
							if (originalControl != null && !isShop &&
									filterAttribute.ValuesDisplayType == FilterAttribute.DISPLAY_TYPE_BOX &&
									filterController.SequenceType > 0 )
							{
								ListControl mControl = (filterAttribute.Control as ListControl);
								if (mControl != null)
								{
									for (int cit = originalControl.Items.Count - 1; cit >= 0; cit--)
									{
										string v1 = originalControl.Items[cit].Value;
										bool searchValues = false;
										for (int mit = 0; mit < mControl.Items.Count; mit++)
										{
											string v2 = mControl.Items[mit].Value;
											decimal n1;decimal n2;
											bool dec1 = decimal.TryParse(v1, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out n1);
											bool dec2 = decimal.TryParse(v2, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out n2);

											if ((dec1 && dec2 && n1 == n2) || v1 == v2)
											{
												searchValues = true;
												break;
											}
										}
										if (!searchValues)
											originalControl.Items.RemoveAt(cit);
									}
								}
							}
						}

						if (originalControl != null && originalControl.Items != null)
						{
							for (int i2 = 0; i2 < originalControl.Items.Count; i2++)
							{
								ListItem originalItem = originalControl.Items[i2];
								int goodsCount = 0;
								if (originalItem.Value == "*")
									goodsCount = filterAttribute.TotalGoodsCount;
								else
									goodsCount = filterAttribute.GetGoodsCount(originalItem.Value);
								// Same zero-count rule as for single global tokens: Shop, box
								// display, SequenceType above zero.
								if(isShop && filterAttribute.ValuesDisplayType == FilterAttribute.DISPLAY_TYPE_BOX && goodsCount == 0 && filterController.SequenceType > 0)
									continue;

								// A group list whose only item is the already selected group adds
								// nothing to choose, so that item is dropped.
								if (isGoodsGroupAttr && originalControl.Items.Count == 1 && String.Equals(selectedGroupICUToken, originalItem.Value))
								{
										continue;
								}

								filterItems.Add(new JSONFilterItem(
														 originalItem.Value.EscapeHtmlChars(),
														 originalItem.Text.EscapeHtmlChars(),
														 originalItem.Selected,
														 goodsCount, filterAttribute.DataType));
							}
						}
						#endregion

						#region Range selection min & max
						string minValue = "";
						string maxValue = "";
						if (filterAttribute.ValuesSelectionType == FilterAttribute.FILTER_TYPE_RANGE)
						{
							if (filterAttribute.IsDateTime)
							{
								minValue = PortalController.FormatDateTime(filterAttribute.MinDateTimeValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
								maxValue = PortalController.FormatDateTime(filterAttribute.MaxDateTimeValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
								if ((!tokenInfo.HasProperty("DisplayTypeRange")) || ("textboxes".Equals(tokenInfo.GetPropertyValue("DisplayTypeRange"), StringComparison.InvariantCultureIgnoreCase)))
								{
									FENDANIA.Portal.Controls.Calendar.RegisterScripts(tokenInfo.Page);
								}
							}
							else
							{
								minValue = filterAttribute.MinValue.ToString(NumberFormatInfo.InvariantInfo);
								maxValue = filterAttribute.MaxValue.ToString(NumberFormatInfo.InvariantInfo);
							}
						}
						#endregion

						// Attributes left without items produce no definition at all.
						if (filterItems.Count == 0)
							continue;
						string displayType = filterAttribute.ValuesSelectionType < valueTypes.Length ? valueTypes[filterAttribute.ValuesSelectionType] : "";
						JSONFilterDef filterDef = new JSONFilterDef(0,
											filterAttribute.ICU,
											PortalController.Globalization.GetText(attrID),
											null,
											filterAttribute.ValuesSelectionType,
											displayType,
											 minValue,
											 maxValue, "",

											 filterItems.ToArray());
						if (isGoodsGroupAttr)
						{
							IQIGoodsGroup selGrp = ShopController.GoodsGroups.GetGroup(ShopController.GoodsGroups.GetSelectedGoodsGroup());
							if (selGrp != null && ShopController.GoodsGroups.GetDisplayGoodsType(selGrp) > 0)
							{
								//hide filter, because it's used as catalogue
								continue;
							}
							else
								filterDef.isGroupAttr = true;
						}
						// IDs containing "Date" are split at the first dot; for example,
						// "Goods.ValidDate" gives entity Goods and property ValidDate. isDateTime
						// is set only when the mapped type is exactly DateTime.
						if (attrID.Contains("Date"))
						{
							int lastDot = attrID.IndexOf(".", StringComparison.Ordinal);
							string entityName = attrID.Substring(0, lastDot);
							string propertyName = attrID.Substring(lastDot + 1);
							var propType = PortalController.Entity.GetEntityDefinition(entityName).Mapper.GetPropertyType(propertyName);
							if (propType == typeof(DateTime))
							{
								filterDef.isDateTime = true;
							}
						}
                        // Disabled attributes are skipped only after their definition is built, so
                        // it is simply not queued.
                        if (filterDisabledForAnonymous != null && filterDisabledForAnonymous
																			.SingleOrDefault(x => attrID.Equals(x.Trim(), StringComparison.InvariantCultureIgnoreCase)) != null)
                        {
							continue;
						}

						if (!filterAttribute.IsDateTime && filterAttribute.ValuesSelectionType != FilterAttribute.FILTER_TYPE_RANGE)
							filterDef.SortItemsByText();
						_filterDefs.Add(filterDef);
					}
				}
			}
			#endregion

			#region Create Local filters
			if (localFilters)
			{
				// Local attributes keep every item, zero counts included, and their lists come
				// straight from the controller.
				FilterAttribute[] localAttributes = filterController.GetLocalAttributes();
				if (localAttributes != null && localAttributes.Length > 0)
				{
					hasFilters = true;
					localFiltersHolder = new WebControl(HtmlTextWriterTag.Div);
					localFiltersHolder.CssClass = "Normal FilterSelection";

					for (int i = 0; i < localAttributes.Length; i++)
					{
						FilterAttribute localAttribute = localAttributes[i];
						List<JSONFilterItem> filterItems = new List<JSONFilterItem>();
						ListControl originalControl = localAttribute.Control as ListControl;
						for (int i2 = 0; i2 < originalControl.Items.Count; i2++)
						{
							ListItem originalItem = originalControl.Items[i2];
							int goodsCount = 0;
							if (originalItem.Value == "*")
								goodsCount = localAttribute.TotalGoodsCount;
							else
								goodsCount = localAttribute.GetGoodsCount(originalItem.Value);
							filterItems.Add(new JSONFilterItem(
													 originalItem.Value.EscapeHtmlChars(),
													 originalItem.Text.EscapeHtmlChars(),
													 originalItem.Selected,
													 goodsCount, localAttribute.DataType));
						}

						#region Range selection min & max
						string minValue = "";
						string maxValue = "";
						if (localAttribute.ValuesSelectionType == FilterAttribute.FILTER_TYPE_RANGE)
						{
							if (localAttribute.IsDateTime)
							{
								minValue = PortalController.FormatDateTime(localAttribute.MinDateTimeValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
								maxValue = PortalController.FormatDateTime(localAttribute.MaxDateTimeValue, PortalController.Configuration.GetConfigurationValue("DateFormat") ?? "dd.MM.yyyy");
								if ((!tokenInfo.HasProperty("DisplayTypeRange")) || ("textboxes".Equals(tokenInfo.GetPropertyValue("DisplayTypeRange"), StringComparison.InvariantCultureIgnoreCase)))
								{
									FENDANIA.Portal.Controls.Calendar.RegisterScripts(tokenInfo.Page);
								}
							}
							else
							{
								minValue = localAttribute.MinValue.ToString(NumberFormatInfo.InvariantInfo);
								maxValue = localAttribute.MaxValue.ToString(NumberFormatInfo.InvariantInfo);
							}
						}
						#endregion


						if (filterItems.Count == 0)
							continue;
						if (filterDisabledForAnonymous != null && filterDisabledForAnonymous
															.SingleOrDefault(x => localAttribute.AttributeID.Equals(x.Trim(), StringComparison.InvariantCultureIgnoreCase)) != null)
						{
							continue;
						}

						// Kind 1 marks local definitions.
						JSONFilterDef filterDef = new JSONFilterDef(1,
											localAttribute.ICU,
											PortalController.Globalization.GetText(localAttribute.AttributeID),
											null,
											localAttribute.ValuesSelectionType,

											valueTypes[localAttribute.ValuesSelectionType],
											minValue,
											maxValue, "",
											filterItems.ToArray());
						if (!localAttribute.IsDateTime && localAttribute.ValuesSelectionType != FilterAttribute.FILTER_TYPE_RANGE)
							filterDef.SortItemsByText();
						_filterDefs.Add(filterDef);
					}
				}
			}
			#endregion

			#region Create Parameters filters
			if (paramFilters)
			{
				// Parameters come in groups; each tuple's second element is passed into every
				// definition of the group, and its third holds the parameters.
				List<Tuple<string, string, FilterGoodsParam[]>> paramGroups = (filterController as GoodsFilterController).GetParams();
				if (paramGroups != null && paramGroups.Count > 0)
				{
					hasFilters = true;
					paramFiltersHolder = new WebControl(HtmlTextWriterTag.Div);
					paramFiltersHolder.CssClass = "Normal FilterSelection";
					for (int i = 0; i < paramGroups.Count; i++)
					{
						Tuple<string, string, FilterGoodsParam[]> paramGroup = paramGroups[i];
						for (int j = 0; j < paramGroup.Item3.Length; j++)
						{
							FilterGoodsParam filterParam = paramGroup.Item3[j];
							List<JSONFilterItem> filterItems = new List<JSONFilterItem>();
							ListControl originalControl = filterParam.GetControl(false) as ListControl;

							for (int i2 = 0; i2 < originalControl.Items.Count; i2++)
							{
								ListItem originalItem = originalControl.Items[i2];
								int goodsCount;
								bool itemSelected = false;
								// Redefined parameters count goods per redefinition; others look
								// up the parameter value and count 0 when it is not found.
								if (filterParam.IsRedefined)
								{
									goodsCount = filterParam.GetGoodsCountForRedefinition(originalItem.Value);
								}
								else
								{
									FilterGoodsParamValue fgpv = filterParam.GetGoodsParamValue(originalItem.Value, true);
									goodsCount = fgpv == null ? 0 : fgpv.GoodsCount;
								}

								// A leading "*" item always shows the parameter's total count.
								if (i2 == 0 && originalControl.Items[0].Value == "*")
									goodsCount = filterParam.TotalGoodsCount;

								itemSelected = originalItem.Selected;
								// A range parameter counts as selected when either current bound
								// is set and differs from the full range. For example, MinValue 10
								// with ValueMinValue 15 is selected, while ValueMinValue at
								// decimal.MaxValue means the lower bound is unset.
								if (filterParam.ValuesSelectionType == FilterAttribute.FILTER_TYPE_RANGE)
									itemSelected = (filterParam.ValueMinValue != decimal.MaxValue && filterParam.ValueMinValue != filterParam.MinValue) ||
																 (filterParam.ValueMaxValue != decimal.MinValue && filterParam.ValueMaxValue != filterParam.MaxValue);
								filterItems.Add(new JSONFilterItem(
														 originalItem.Value.EscapeHtmlChars(),
														 originalItem.Text.EscapeHtmlChars(),
														 itemSelected, goodsCount, (int)QIDataType.Int));
							}
							// Parameters with no items are still kept when they have static
							// values.
							if (filterItems.Count == 0 && filterParam.StaticValues == null)
								continue;

							string measUnit = "";
							// A measurement unit IC above zero adds the unit name to the
							// definition.
							if (filterParam.MeasurementUnitIC.HasValue && filterParam.MeasurementUnitIC.Value > 0)
							{
								IMeasurementUnit unit = ShopController.Goods.GetMeasurementUnit(filterParam.MeasurementUnitIC.Value, filterParam.MeasurementUnitU.Value);
								if (unit != null)
									measUnit = unit.MeasurementUnit;
							}
							string rangeMinValue = "";
							string rangeMaxValue = "";
							if (filterParam.ValuesSelectionType == FilterAttribute.FILTER_TYPE_RANGE)
							{
								rangeMinValue = filterParam.InitMinValue.ToString(NumberFormatInfo.InvariantInfo);
								rangeMaxValue = filterParam.InitMaxValue.ToString(NumberFormatInfo.InvariantInfo);
							}

							// Parameter type 1 uses the DisplayTypeExistence display type; the
							// others use the display type for their selection type.
							string displayType = filterParam.ParamType == 1 ?
								displayTypeExistence : valueTypes[filterParam.ValuesSelectionType];

							JSONFilterDef filterDef = new JSONFilterDef(2,
											filterParam.ICU,
											filterParam.ParamName,
											paramGroup.Item2,
											filterParam.ValuesSelectionType,

											displayType,
											rangeMinValue,
											rangeMaxValue, measUnit,
											filterItems.ToArray());
							// Box-displayed parameters also send their static values, each marked
							// selected from the controller by the parameter ICU.
							if(filterParam.ValuesDisplayType == FilterAttribute.DISPLAY_TYPE_BOX)
							{
								Tuple<long, int, string>[] staticParamValues = filterParam.StaticValues;
								if (staticParamValues != null)
								{
									List<JSONStaticItem> sValues = new List<JSONStaticItem>();
									
									for (int k = 0; k < staticParamValues.Length; k++)
									{
										JSONStaticItem sv = new JSONStaticItem(staticParamValues[k]);
										sv.selected = filterController.IsParamSelected(filterParam.ICU, sv.value);
										sValues.Add(sv);
									}
									filterDef.staticValues = sValues.ToArray();
								}
							}
							// Sorting applies only to parameters with a nonzero type, some values
							// and no range selection.
							if (filterParam.ParamType != 0 && filterParam.Values.Length > 0 && filterParam.ValuesSelectionType != FilterAttribute.FILTER_TYPE_RANGE)
							{
								filterDef.SortItemsByText();
							}
							_filterDefs.Add(filterDef);
						}
					}
				}
			}
			#endregion

			WebControl filterHolder = null;

			if (hasFilters)
			{
				// _filterDefs may also hold definitions from earlier tokens handled by this
				// instance.
				if (_filterDefs.Count > 0)
				{
					filterHolder = new WebControl(HtmlTextWriterTag.Div);
					filterHolder.CssClass = "Normal FilterSelection";
					
					filterHolder.Load += delegate(object sender, EventArgs e)
					{
						// Outside the Shop module a positive SequenceType queues a help desk
						// sequence flag ahead of the init call.
						if (!isShop && filterController.SequenceType > 0)
						{
							_scripts.Add("QIPortalAPI.filters.helpDeskSequence = true;\n");
						}
						// The init call lists which groups exist and passes layout, separators,
						// render type, SequenceType, display count, zero-count handling and unit
						// position. Booleans go out as lowercase "true"/"false", and
						// UnitDisplayPos defaults to "none".
						_scripts.Add(String.Format("QIPortalAPI.filters.init('{0}', {{global:{1},local:{2},params:{3},vertical:{4},cls:'{5}',labelSep:'{6}',itemSep:'{7}',renderType:'{8}',sequenceType:{9},displayCount:{10},disableZeroCountItems:{11},unitDisplayPos:'{12}'}});\n",
						filterHolder.ClientID,
						globalFiltersHolder != null ? "true" : "false",
						localFiltersHolder != null ? "true" : "false",
						paramFiltersHolder != null ? "true" : "false",
						"vertical".Equals(tokenInfo.GetPropertyValue("Direction"), StringComparison.InvariantCultureIgnoreCase) ? "true" : "false",
						tokenInfo.GetPropertyValue("Class"),
						tokenInfo.GetPropertyValue("LabelSeparator"),
						tokenInfo.GetPropertyValue("ItemSeparator"),
                        (tokenInfo.GetPropertyValue("RenderType", "")).ToLowerInvariant(),
						filterController.SequenceType,
						Tools.StringToBool(tokenInfo.GetPropertyValue("DisplayCount")).ToString(CultureInfo.InvariantCulture).ToLowerInvariant(),
						Tools.StringToBool(tokenInfo.GetPropertyValue("DisableZeroCountItems")).ToString(CultureInfo.InvariantCulture).ToLowerInvariant(),
						tokenInfo.GetPropertyValue("UnitDisplayPos", "none").ToLowerInvariant()
						));
					};
				}
			}

			return filterHolder;
		}

		/// <summary>
		/// Marks as selected every item whose value exactly equals one of the given values;
		/// existing selections are never cleared, and values must not be null.
		/// </summary>
		private void setControlValues(WebControl control, string[] values)
		{
			ListControl lc = control as ListControl;
			if (lc != null)
			{
				for (int i = 0; i < values.Length; i++)
				{
					string value = values[i];
					for (int i2 = 0; i2 < lc.Items.Count; i2++)
					{
						ListItem li = lc.Items[i2];
						if(li.Value.Equals(value))
							li.Selected = true;
					}
				}
			}
		}

		/// <summary>
		/// Creates the list control named by DisplayType (default ComboBox): a drop-down, a
		/// multi-select list box, or a three-column check box list. Any other type returns null.
		/// The new control takes the original ID and the same ListItem objects rather than copies,
		/// so redefinitions applied here also change the original list's items.
		/// </summary>
		private WebControl createControl(TokenInfo tokenInfo, Control orgControl, string attributeID)
		{
			string type = tokenInfo.HasProperty("DisplayType") ? tokenInfo.GetPropertyValue("DisplayType") : "ComboBox";
			WebControl control = null;
			if ("ComboBox".Equals(type, StringComparison.InvariantCultureIgnoreCase))
			{
				control = new DropDownList();
			}
			else if ("ListBox".Equals(type, StringComparison.InvariantCultureIgnoreCase))
			{
				control = new ListBox();
				(control as ListBox).SelectionMode = ListSelectionMode.Multiple;
			}
			else if ("CheckBox".Equals(type, StringComparison.InvariantCultureIgnoreCase))
			{
				control = new CheckBoxList();
				(control as CheckBoxList).RepeatColumns = 3;
			}

			if (control is ListControl)
			{
				ListControl lcNew = control as ListControl;
				ListControl oldNC = orgControl as ListControl;

				lcNew.ID = oldNC.ID;
				for (int i = 0; i < oldNC.Items.Count; i++)
				{
					lcNew.Items.Add(oldNC.Items[i]);
				}
				lcNew.EnableViewState = false;
				// Only global controls pass an attribute ID, so only they get redefined values;
				// local controls keep the controller's texts.
				if (!String.IsNullOrEmpty(attributeID))
					setRedefinedValues(oldNC.ID, attributeID, lcNew, tokenInfo);
			}
			else
			{
				return null;
			}
			control.CssClass = "Normal FilterSelection";
			return control;
		}

		private void checkControls(IList<Control> controls)
		{
		}
	}
}
