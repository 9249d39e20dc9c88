/*
 * Provides static helpers for shop goods, goods groups and goods lists: fetching stock and writing
 * it onto goods objects, comparing and enumerating variant attributes, building page keywords, and
 * turning group selections and configured filters into query conditions. Goods gets its services
 * through PortalController and keeps goods set controllers per request in HttpCallContext.Items.
 * GoodsGroups resolves groups through a lazily cached controller and keeps the selected group in
 * the user's ticket. GoodsList parses list view settings from configuration once into a static
 * list. It also builds fixed filter conditions from XML configuration and caches each parsed
 * filter in a shared dictionary under SyncLock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Logging;
using System.Xml.Serialization;
using TELVINIA.Utils.Threading;
using System.Xml;
using TELVINIA.Utils;
using TELVINIA.Utils.IO;
using TELVINIA.Utils.Web;
using FENDANIA.Portal;

namespace FENDANIA.Shop
{
	public partial class ShopController : IShopController
	{
		public partial class Goods{
			/// <summary>
			/// Returns one quantity for each goods sent to the provider, or null when no stock
			/// provider is registered or the provider returns nothing. Entry i of the result
			/// belongs to entry i of the internal list, so the first goodsList.Length entries keep
			/// the input order and any appended variants follow them.
			/// </summary>
			public static decimal[] GetGoodsStock(IQIGoods[] goodsList, bool withRefresh) {
				IQIGoodsStockProvider provider = PortalController.GetService<IGoodsStockProvider>() as IQIGoodsStockProvider;
				if (provider == null) {
					PortalController.Logging.LogItem(LogItemTypes.Warning, "ShopController.Goods.GetGoodsStock", null, "Stock requested but no provider found.", null);
					return null;
				}

				// A copy is made so that variants can be appended without changing the caller's
				// array.
				List<IQIGoods> _goodsList = new List<IQIGoods>(goodsList);
				if (withRefresh) { //for variants we need to add the variants themselves to get correct results
					// For example, input [A, B] where B has variants V1 and V2 becomes [A, B, V1,
					// V2], which gives a four-entry result.
					for (int i = 0; i < goodsList.Length; i++) {
						IQIGoods goods = goodsList[i];
						if (goods.GoodsType == QIGoodsTypes.DefinedSelectableVariants) {
							QIGoodsDistingAttrs distAttrs = GetGoodsDistingAttrs(goods);
							if (distAttrs != null && distAttrs.Variants != null && distAttrs.Variants.Count > 0) {
								for (int varNum = 0; varNum < distAttrs.Variants.Count; varNum++) {
									_goodsList.Add(distAttrs.Variants[varNum]);
								}
							}
						}
					}
				}
				// The provider's array is read index by index against _goodsList, so its order
				// must match the list that was sent.
				var stock = provider.GetStock(_goodsList.ToArray(), withRefresh);
				if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty((Array)stock)) return null;
				// After a refreshing call, the distinguishing attributes of each variant-type
				// input goods are removed through the controller once their variants have been
				// queried.
				if (withRefresh) {
					var iGDAController = PortalController.GetService<IGoodsDistingAttrsController>();
					if (iGDAController != null) {
						for (int i = 0; i < goodsList.Length; i++) {
							IQIGoods goods = goodsList[i];
							if (goods.GoodsType == QIGoodsTypes.DefinedSelectableVariants) {
								iGDAController.RemoveGoodsDistingAttrs(goods);
							}
						}
					}
				}

				//remake stock results to output array
				decimal[] quantities = new decimal[_goodsList.Count];
				// decimal.MinValue marks goods with no stock entry, so callers can tell an unknown
				// quantity apart from a real zero.
				for (int i = 0; i < quantities.Length; i++) quantities[i] = decimal.MinValue;
				for (int i = 0; i < stock.Length; i++) {
					IQIGoodsStockInfo stockInfo = stock[i];
					if (stockInfo == null) continue;
					int basketGoodsID = i;
					quantities[basketGoodsID] = stockInfo.Quantity;
					IQIGoods goods = _goodsList[basketGoodsID];
					// Stock details are copied onto the goods object only for refreshing calls or
					// for goods with distinguishing attributes. In other cases only the returned
					// array carries the quantity.
					if (withRefresh || goods.HasDistingAttrs) {
						goods.StockLevel = stockInfo.Quantity;
						// DateTime.MinValue and decimal.MinValue in the stock info mean that no
						// value was supplied, so the goods keeps its existing validity,
						// availability date, reserved quantity and on-way quantity. Availability
						// is always overwritten.
						if (stockInfo.Validity != DateTime.MinValue) goods.StockLevelValidity = stockInfo.Validity;
						goods.Availability = stockInfo.Availability;
						if (stockInfo.AvailabilityDate != DateTime.MinValue)
							goods.AvailabilityDate = stockInfo.AvailabilityDate;
						if (stockInfo.QuantityReserved != decimal.MinValue)
							goods.QuantityReserved = stockInfo.QuantityReserved;
						if (stockInfo.QuantityOnWay != decimal.MinValue)
							goods.QuantityOnWay = stockInfo.QuantityOnWay;
					}
				}
				return quantities;
			}

			/// <summary>
			/// Gets all attributes usable for goods sorting.
			/// Item1: sorting identifier
			/// Item2: ascending sorting redefinition
			/// Item3: descending sorting redefinition
			/// </summary>
			public static IList<Tuple<string, string, string>> GetSortingAttributes() {
				// The sortable attributes are qi_Attributes rows with EnableSorting = 1 and a
				// PortalID that starts with "Goods.", returned in SortOrder.
				IList<Tuple<string, string, string>> sortingList = new List<Tuple<string, string, string>>();
				ArrayList res = null;
				string sql = string.Format("SELECT PortalID, SortAscRedefinitionID, SortDescRedefinitionID FROM {0} WHERE EnableSorting = 1 AND PortalID LIKE 'Goods.%' ORDER BY SortOrder",
					SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Attributes"));
				using (SqlHelper sd = new SqlHelper(PortalController.Settings.ConnectionString)) {
					res = sd.ExecSqlReaderToArrayList(sql);
				}

				// This reads the current request, so it needs an active HttpCallContext.
				string fullText = HttpCallContext.Current.Request["FullText"];

				// When the query returns no rows, three built-in sort keys without redefinitions
				// are used instead.
				if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(res)) {
					// fallback hodnoty
					sortingList.Add(new Tuple<string, string, string>("Name", null, null));
					sortingList.Add(new Tuple<string, string, string>("Code", null, null));
					sortingList.Add(new Tuple<string, string, string>("FilterSortPrice", null, null));
				} else {
					for (int i = 0; i < res.Count; i++) {
						object[] attribute = res[i] as object[];
						string portalID = attribute[0].ToString().Trim();
						// Substring(6) removes the "Goods." prefix the query filtered on, so
						// "Goods.Price" becomes "Price". Redefinition columns that are not
						// strings, such as database nulls, become null.
						sortingList.Add(new Tuple<string, string, string>(portalID.Substring(6), attribute[1] as string, attribute[2] as string));
					}
				}
				// Full-text score sorting is offered only while the request has a non-empty
				// FullText value, and it is always added last.
				if (!string.IsNullOrEmpty(fullText)) {
					//append fulltext score sorting
					sortingList.Add(new Tuple<string, string, string>("FullTextScoring", null, null));
				}
				return sortingList;
			}

			/// <summary>
			/// Returns null for null goods or when no distinguishing attributes controller is
			/// registered, so callers must handle null.
			/// </summary>
			public static QIGoodsDistingAttrs GetGoodsDistingAttrs(IQIGoods goods) {
				if (goods == null) return null;
				var controller = PortalController.GetService<IGoodsDistingAttrsController>();
				if (controller == null) return null;
				return controller.GetGoodsDistingAttrs(goods);
			}

			/// <summary>
			/// Builds a new list that holds Clone() of each value. A null list stays null, and an
			/// empty list gives an empty list.
			/// </summary>
			public static IList<IQIGoodsDistingAttrValue> CopyDistingAttrsValues(IList<IQIGoodsDistingAttrValue> source) {
				if (source == null) return null;
				List<IQIGoodsDistingAttrValue> result = new List<IQIGoodsDistingAttrValue>(source.Count);
				for (int i = 0; i < source.Count; i++) result.Add(source[i].Clone());
				return result;
			}

			/// <summary>
			/// Compares the lists as unordered sets. Null counts as empty, the counts must match,
			/// and every value of the first list must Equal some value of the second. For example,
			/// [red, M] matches [M, red]. Duplicates are not counted, so [a, a] against [a, b]
			/// returns true. Two empty lists return true because the loop never runs.
			/// </summary>
			public static bool HasSameDistingAttrValues(IList<IQIGoodsDistingAttrValue> firstDistingAttrValues, IList<IQIGoodsDistingAttrValue> secondDistingAttrValues) {
				if (firstDistingAttrValues == null) return secondDistingAttrValues == null || secondDistingAttrValues.Count == 0;
				if (secondDistingAttrValues == null) return firstDistingAttrValues.Count == 0;
				if (firstDistingAttrValues.Count != secondDistingAttrValues.Count) return false;
				bool isFound = true;
				for (int i = 0; i < firstDistingAttrValues.Count; i++) {
					IQIGoodsDistingAttrValue distingAttrValue = firstDistingAttrValues[i];
					isFound = false;
					for (int j = 0; j < secondDistingAttrValues.Count; j++) {
						IQIGoodsDistingAttrValue distingAttrValue2 = secondDistingAttrValues[j];
						if (distingAttrValue2.Equals(distingAttrValue)) {
							isFound = true;
							break;
						}
					}
					// Stops at the first value with no match, which leaves isFound false as the
					// result.
					if (!isFound) break;
				}
				return isFound;
			}

			/// <summary>
			/// Null goods gives null; otherwise the goods' IC and U choose the cached controller.
			/// </summary>
			public static IQIGoodsSetController GetGoodsSetController(IQIGoods goods) {
				if (goods == null) return null;
				return GetGoodsSetController(goods.IC, goods.U);
			}

			/// <summary>
			/// Keeps one controller per goods set per call context, because the dictionary lives in
			/// HttpCallContext.Items. The key is "IC,U", so IC 1024 and U 3 give "1024,3".
			/// </summary>
			public static IQIGoodsSetController GetGoodsSetController(long goodsIC, int goodsU) {
				IQIGoodsSetController result;
				string key = string.Format("{0},{1}", goodsIC, goodsU);
				Dictionary<string, IQIGoodsSetController> goodsSetCtrlList = HttpCallContext.Current.Items["System.GoodsSetControllers"] as Dictionary<string, IQIGoodsSetController>;

				if (goodsSetCtrlList == null) {
					// create dictionary and save to the call context
					goodsSetCtrlList = new Dictionary<string, IQIGoodsSetController>();
					HttpCallContext.Current.Items["System.GoodsSetControllers"] = goodsSetCtrlList;
				}
				else {
					// goods set controller dictionary found
					// look for the existing controller for the goods set
					if (goodsSetCtrlList.TryGetValue(key, out result))
						return result;
				}
				// A registered service is used when one exists. A service marked
				// IRequiresNewInstance gives a fresh instance, so different goods sets do not
				// share a controller in the cache. With no service, the built-in
				// QIGoodsSetController is created.
				result = PortalController.GetService<IQIGoodsSetController>();
				if (result != null) {
					if (result is IRequiresNewInstance)
						result = (result as IRequiresNewInstance).GetInstance() as IQIGoodsSetController;
					result.Initialize(goodsIC, goodsU, null);
				}
				else {
					result = new QIGoodsSetController(goodsIC, goodsU, null);
				}
				// The key was either just missed by TryGetValue or the dictionary was just
				// created, so Add finds no existing entry.
				goodsSetCtrlList.Add(key, result);
				return result;
			}


			/// <summary>
			/// Callback for EnumGoodsVariants; returning false stops the enumeration.
			/// </summary>
			public delegate bool GoodsDelegate(IQIGoods goods);

			/// <summary>
			/// Calls the delegate once per variant, in Variants order. Goods of any other type, or
			/// goods without variants, produce no calls.
			/// </summary>
			public static void EnumGoodsVariants(IQIGoods goods, GoodsDelegate goodsDelegate) {
				if (goods.GoodsType == QIGoodsTypes.DefinedSelectableVariants) {
					QIGoodsDistingAttrs distAttrs = GetGoodsDistingAttrs(goods);
					if (distAttrs != null && distAttrs.Variants != null && distAttrs.Variants.Count > 0) {
						for (int varNum = 0; varNum < distAttrs.Variants.Count; varNum++) {
							IQIGoods variant = distAttrs.Variants[varNum];
							if (!goodsDelegate(variant)) break;
						}
					}
				}
			}

			/// <summary>
			/// Returns the three dimensions sorted ascending, whichever property held each one. For
			/// example, 30, 10, 20 gives 10, 20, 30.
			/// </summary>
			public static decimal[] GetOrderedDimensions(IQIGoods goods) {
				decimal[] dimensions = new decimal[] { goods.Dimension1, goods.Dimension2, goods.Dimension3 };
				Array.Sort<decimal>(dimensions);
				return dimensions;
			}

			/// <summary>
			/// Collects the goods' own keywords first. Then, if InheritGroupKeywords is on (default
			/// "1"), it adds keywords from the goods' group paths, capped at MaxPageKeywords.
			/// </summary>
			public static IList<string> BuildKeywords(IQIGoods goods) {
				// MaxPageKeywords defaults to 1000, and zero or a negative value also means 1000.
				// A non-numeric value makes int.Parse throw.
				var maxKeywordsCnt = int.Parse(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "MaxPageKeywords", "1000"));
				if (maxKeywordsCnt <= 0) maxKeywordsCnt = 1000;
				var inheritKeywordsFromGroups = TELVINIA.Utils.Tools.StringToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue("eShop", "InheritGroupKeywords", "1"));
				List<string> keywords = new List<string>();
				// Own keywords are added as they are, without trimming or duplicate checks.
				if (goods.KeywordsList != null) keywords.AddRange(goods.KeywordsList);
				if (inheritKeywordsFromGroups) {
					IList<IQIGoodsGroup[]> groupPaths = ShopController.GoodsGroups.Controller.GetFullGroupsPath(goods);
					if (groupPaths != null)
						for (int i = 0; i < groupPaths.Count; i++) {
							IQIGoodsGroup[] path = groupPaths[i];
							// Each path is walked from its last element back to the first. With a
							// cap of 3, goods keywords [x, y] and group keywords [a, b], only "a"
							// is added before the cap ends both loops.
							for (int j = path.Length - 1; j >= 0 && keywords.Count < maxKeywordsCnt; j--) {
								IQIGoodsGroup grp = path[j];
								if (grp.GroupKeywordsList != null) {
									for (int k = 0; k < grp.GroupKeywordsList.Length; k++) {
										// Group keywords are trimmed and added only when an exact,
										// case-sensitive match is not already in the list.
										string keyword = grp.GroupKeywordsList[k].Trim();
										if (keywords.IndexOf(keyword) == -1) {
											keywords.Add(keyword);
											if (keywords.Count >= maxKeywordsCnt)
												break;
										}
									}
								}
							}
							if (keywords.Count >= maxKeywordsCnt)
								break;
						}
				}
				// The goods' own keywords are not checked against the cap, so they alone can
				// exceed it; the list is cut back to maxKeywordsCnt here.
				if (keywords.Count > maxKeywordsCnt) keywords.RemoveRange(maxKeywordsCnt, keywords.Count - maxKeywordsCnt);
				return keywords;
			}
		}

		public class GoodsGroups
		{
			/// <summary>
			/// The controller is looked up on first use and kept in the shared
			/// ShopController._goodsGroupsController field. While the service returns null, the
			/// lookup runs again on every access.
			/// </summary>
			public static IQIGoodsGroupsController Controller {
				get {
					if (ShopController._goodsGroupsController == null) ShopController._goodsGroupsController = PortalController.GetService<IGoodsGroupsController>() as IQIGoodsGroupsController;
					return ShopController._goodsGroupsController;
				}
			}

			/// <summary>
			/// Constructs condition of goods by by parent ICU and optional child flags.
			/// </summary>
			/// <param name="groupIC"></param>
			/// <param name="groupU"></param>
			/// <param name="includeSubGroups"></param>
			/// <returns></returns>
			public static Condition BuildGroupCondition(long groupIC, int groupU, bool includeSubGroups) {
				// Returns null for an unknown group. The condition requires GoodsGroupU to equal
				// this group's U and GoodsGroupIC to be in the IC list, so child groups match only
				// through their IC together with the parent's U.
				IQIGoodsGroup group = Controller.GetGroup(groupIC, groupU);
				if (group == null) return null;
				long gr_IC = group.GoodsGroupIC;
				int gr_U = group.GoodsGroupU;
				Condition conditionICU = new QIGroupCondition("GoodsGroupU", gr_U, ComparsionOperator.Eq);
				List<object> icList = new List<object>();
				icList.Add(gr_IC);
				if (includeSubGroups) {
					// With includeSubGroups, the IC of every group returned by GetChildGroups is
					// added. For example, group IC 10 with children 11 and 12 gives GoodsGroupIC
					// In (10, 11, 12).
					IQIGoodsGroup[] subGroups = Controller.GetChildGroups(group, true, -1);
					if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(subGroups)) {
						for (int i = 0; i < subGroups.Length; i++) {
							IQIGoodsGroup childGroup = subGroups[i];
							icList.Add(childGroup.GoodsGroupIC);
						}
					}
				}
				Condition conditionIC = new QIGroupCondition("GoodsGroupIC", icList.ToArray(), ComparsionOperator.In);
				return conditionIC.And(conditionICU);
			}

			/// <summary>
			/// Formats the root as "IC_U", and uses "0_0" when the controller has no root.
			/// </summary>
			public static string GetRootICU() {
				IQIGoodsGroup grp = Controller.GetRoot();
				if (grp == null) return "0_0";
				else return string.Format("{0}_{1}", grp.IC, grp.U);
			}

			/// <summary>
			/// Both the real root's "IC_U" and the "0_0" alias count as root.
			/// </summary>
			public static bool IsRoot(string icu) {
				string rootIcu = GetRootICU();
				return rootIcu.Equals(icu) || "0_0".Equals(icu);
			}

			public static bool IsRoot(IQIGoodsGroup group) {
				return Controller.IsRoot(group);
			}

			/// <summary>
			/// An empty value or "0_0" resolves to the root. Any other value is split into IC and U
			/// by PortalUtils.SplitICU.
			/// </summary>
			public static IQIGoodsGroup GetGroup(string icu) {
				if (string.IsNullOrEmpty(icu) || "0_0".Equals(icu)) return Controller.GetRoot();
				long ic; int u;
				PortalUtils.SplitICU(icu, out ic, out u);
				return Controller.GetGroup(ic, u);
			}

			/// <summary>
			/// Gets the goods display type of the group, inherited from the parent groups when not set.
			/// </summary>
			public static int GetDisplayGoodsType(IQIGoodsGroup goodsGroup) {
				// Null gives 0.
				if (goodsGroup == null) return 0;
				// ShowItemsFromSubGroups (default true) decides the result when no group in the
				// chain sets a value. A request with a FullText value forces it on.
				bool showItemsFromSubGroups = TELVINIA.Utils.Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("GoodsList", "ShowItemsFromSubGroups", "true"));
				if (!showItemsFromSubGroups)
					showItemsFromSubGroups = HttpCallContext.Current != null && !string.IsNullOrEmpty(HttpCallContext.Current.Request["FullText"]);
				IQIGoodsGroup group = goodsGroup;
				int displayGoods;
				// Walks up the parent chain until a group has DisplayGoods explicitly set, and
				// returns the value read for that group. Going past the top gives 0 when items
				// from subgroups are shown, and 1 otherwise.
				while (true) {
					displayGoods = group.DisplayGoods;
					if (!((IEntity)group).IsPropertyEmpty("DisplayGoods")) break;
					group = Controller.GetParentGroup(group);
					if (group == null) {
						displayGoods = showItemsFromSubGroups ? 0 : 1;
						break;
					}
				}
				return displayGoods;
			}

			public static void ClearSelectedGoodsGroup() {
				// Removes the remembered group from the user's ticket, when a ticket exists.
				var ti = PortalController.GetTicket();
				if (ti != null && ti.Items != null)
					ti.Items.Remove("System.SelectedGoodsGroup");
			}

			public static void SetSelectedGoodsGroup(string value) {
				// During a full-text request the selection is not stored, so a search does not
				// overwrite the browsed group.
				if (!string.IsNullOrEmpty(HttpCallContext.Current.Request["FullText"])) return;
				var ti = PortalController.GetTicket();
				if (ti != null && ti.Items != null)
					ti.Items["System.SelectedGoodsGroup"] = value;
			}

			public static string GetSelectedGoodsGroup() {
				return GetSelectedGoodsGroup(true);
			}

			/// <summary>
			/// Resolution order: with no call context, the default group. With full text and
			/// ignoreFullText, the default. A GoodsGroup request value without full text is used
			/// and stored in the ticket. Otherwise the ticket value is used, then the default. Any
			/// exception also gives the default group.
			/// </summary>
			public static string GetSelectedGoodsGroup(bool ignoreFullText) {
				try {
					if (HttpCallContext.Current == null) return GetDefaultGoodsGroup();
					bool hasFullText = !string.IsNullOrEmpty(HttpCallContext.Current.Request.Params["fullText"]);
					if (ignoreFullText && hasFullText) return GetDefaultGoodsGroup();
					string goodsGroup = HttpCallContext.Current.Request.Params["GoodsGroup"];
					if (string.IsNullOrEmpty(goodsGroup) || hasFullText) {
						var ti = PortalController.GetTicket();
						if (ti != null && ti.Items != null)
							goodsGroup = ti.Items["System.SelectedGoodsGroup"] as string;
						if (string.IsNullOrEmpty(goodsGroup)) return GetDefaultGoodsGroup();
					} else {
						// Only the part before the first comma is kept, so "12_3,7_1" becomes
						// "12_3".
						int commaPos = goodsGroup.IndexOf(',');
						if (commaPos > -1) goodsGroup = goodsGroup.Substring(0, commaPos);
						SetSelectedGoodsGroup(goodsGroup);
					}
					return goodsGroup;
				} catch (Exception) {
					return GetDefaultGoodsGroup();
				}
			}

			public static string GetDefaultGoodsGroup() {
				// Reads the DefaultGoodsGroup setting and turns commas into underscores, so "12,3"
				// becomes "12_3". Gives "0_0" when the setting is not set.
				object defaultGroup = PortalController.Configuration.GetConfigurationValue(null, "DefaultGoodsGroup");
				if (defaultGroup == null) return "0_0";
				return defaultGroup.ToString().Replace(",", "_");
			}
		}

		public partial class GoodsList
		{
			/// <summary>
			/// Cached result of one parsed filter: its collected full-text string and its
			/// condition.
			/// </summary>
			private class goodsListCondition
			{
				public readonly string FullText;
				public readonly Condition Condition;

				public goodsListCondition(string fullText, Condition condition) {
					this.FullText = fullText;
					this.Condition = condition;
				}
			}

			/// <summary>
			/// Guards _fixedConditions. GetFixedCondition holds it for its whole run, and the
			/// nested call made for FromFilter re-enters it on the same thread, which a C# lock
			/// allows.
			/// </summary>
			public static object SyncLock = new object();
			/// <summary>
			/// Keys are a filter name, a qualifier such as "dealer:5,1", "login:..." or
			/// "loginType:...", a name joined to a qualifier such as "Saledealer:5,1", or "*all*".
			/// </summary>
			static Dictionary<string, goodsListCondition> _fixedConditions = new Dictionary<string, goodsListCondition>();

			/// <summary>
			/// Clearing the list makes the next access parse the configuration again.
			/// </summary>
			internal static void resetViewList() {
				__viewList = null;
			}
			private static IList<ViewSettings> __viewList = null;
			/// <summary>
			/// A double-checked lock on ShopController._syncObject parses eShop/ListViewSettings
			/// once. An empty setting leaves an empty list.
			/// </summary>
			private static void checkInit() {
				if (__viewList != null) return;
				lock (ShopController._syncObject) {
					if (__viewList != null) return;
					__viewList = new List<ViewSettings>();
					string configSettings = PortalController.Configuration.GetConfigurationValue("eShop", "ListViewSettings", "");

					if (string.IsNullOrEmpty(configSettings)) return;
					XmlDocument xmlDocument = new XmlDocument();
					xmlDocument.LoadXml(configSettings);
					XmlNodeList viewSettings = xmlDocument.DocumentElement.GetElementsByTagName("Settings");
					foreach (XmlElement ViewSetting in viewSettings) {
						int type;
						// A missing or non-numeric Type or Order becomes 0, and Columns becomes 1.
						if (!int.TryParse(ViewSetting.GetAttribute("Type"), out type)) type = 0;
						int order; int.TryParse(ViewSetting.GetAttribute("Order"), out order);
						string textID = ViewSetting.GetAttribute("TextID");
						string recCountDefinitions = ViewSetting.GetAttribute("RecCountDefinitions");
						string imageFile = ViewSetting.GetAttribute("ImageFile");
						int columns;
						if (!int.TryParse(ViewSetting.GetAttribute("Columns"), out columns)) columns = 1;
						ViewSettings view = new ViewSettings(type, order, textID, recCountDefinitions, columns, imageFile);
						__viewList.Add(view);
					}
				}
			}

			public static int ViewsCount {
				get {
					checkInit();
					return __viewList.Count;
				}
			}

			public static ViewSettings GetViewSettings(int viewIndex) {
				checkInit();
				// An index outside the list gets a one-column default view whose only record count
				// is DataPageSize.
				if (viewIndex < 0 || !(viewIndex < __viewList.Count))
					return new ViewSettings(0, 0, "", FENDANIA.Portal.PortalController.Settings.DataPageSize.ToString(), 1, null);
				return __viewList[viewIndex];
			}

			public static ViewSettings GetViewSettingsByOrder(int order) {
				// Returns the first view whose Order matches, or else the first configured view.
				checkInit();
				ViewSettings toReturn = null;
				for (int i = 0; i < __viewList.Count; i++) {
					ViewSettings viewSettings = __viewList[i];
					if (viewSettings.Order.Equals(order)) { toReturn = viewSettings; break; }
				}
				if (toReturn == null) {
					toReturn = __viewList[0];
				}
				return toReturn;
			}


			/// <summary>
			/// Save goods sorting per window
			/// </summary>
			/// <param name="sortingColumns"></param>
			public static void SetSelectedGoodsSorting(string sortingColumns) {
				// The sorting is stored in ticket Items. With PersistSelectedGoodsSorting (default
				// true) and a persistence service, it is also saved for the current user id.
				// Nothing is saved when there is no ticket.
				var ti = PortalController.GetTicket();
				if (ti != null && ti.Items != null) {
					ti.Items["System.SelectedGoodsSorting"] = sortingColumns;
					//save per user persistence
					if (TELVINIA.Utils.Tools.ToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "PersistSelectedGoodsSorting", "true"))) {
						var _persist = PortalController.GetService<IPortalPersistence>();
						if (_persist != null) {
							_persist.Set("SelectedGoodsSorting", null, PortalController.User.CurrentUserId, sortingColumns);
						}
					}

				}
			}

			public static string GetSelectedGoodsSorting() {
				// The ticket value comes first. When it is empty, the persisted per-user value is
				// read and written back into the ticket, so later calls skip persistence. Returns
				// null when there is no ticket.
				var ti = PortalController.GetTicket();
				if (ti != null && ti.Items != null) {
					//first try to get it from ti.items
					string sortOrder = ti.Items["System.SelectedGoodsSorting"] as string;
					if (string.IsNullOrEmpty(sortOrder)) {
						//let's look for per user persistence
						if (TELVINIA.Utils.Tools.ToBool(FENDANIA.Portal.PortalController.Configuration.GetConfigurationValue(null, "PersistSelectedGoodsSorting", "true"))) {
							var _persist = PortalController.GetService<IPortalPersistence>();
							if (_persist != null) {
								sortOrder = _persist.Get("SelectedGoodsSorting", null, PortalController.User.CurrentUserId);
								ti.Items["System.SelectedGoodsSorting"] = sortOrder;
							}
						}
					}
					return sortOrder;
				}

				return null;
			}

			public static string SelectedGoodsTemplate {
				get {
					// The template is kept only in the ticket and is not persisted per user.
					var ti = PortalController.GetTicket();
					if (ti != null && ti.Items != null)
						return ti.Items["System.SelectedGoodsTemplate"] as string;
					return null;
				}
				set {
					var ti = PortalController.GetTicket();
					if (ti != null && ti.Items != null)
						ti.Items["System.SelectedGoodsTemplate"] = value;
				}
			}

			/// <summary>
			/// Joins up to five filters with And, each cached or read from configuration: the
			/// requested named filter, then the dealer, login and login type filters, then the
			/// filter for everyone. Returns null when there is no configuration manager or no
			/// filter applies.
			/// </summary>
			public static TELVINIA.Utils.Data.Condition GetFixedCondition(string reqFilterName, out string fullText) {
				Condition result = null;
				fullText = null;
				lock (SyncLock) {
					goodsListCondition byFilterName = null;
					goodsListCondition byDealer = null;
					goodsListCondition byLogin = null;
					goodsListCondition byLoginType = null;

					goodsListCondition forAll = null;

					long dealerIC; int dealerU;
					PortalController.User.GetDealerICU(null, out dealerIC, out dealerU);
					// dealerKey has the form "dealer:IC,U", such as "dealer:5,1". Login keys exist
					// only when there is a current user.
					string dealerKey = string.Format("dealer:{0},{1}", dealerIC, dealerU);
					string loginKey = null;
					string loginTypeKey = null;
					var currUser = PortalController.User.CurrentUser;
					if (currUser != null) {
						loginKey = string.Format("login:{0}", currUser.Login);
						loginTypeKey = string.Format("loginType:{0}", currUser.LoginType);
					}
					// A named filter is looked up in the cache in this order: qualified by login,
					// then by login type, then by dealer, then by name alone. A qualified hit
					// replaces the matching general filter with an empty placeholder, so a hit on
					// "Saledealer:5,1" leaves out the plain dealer filter.
					if (!string.IsNullOrEmpty(reqFilterName)) {
						if (!string.IsNullOrEmpty(loginKey)) _fixedConditions.TryGetValue(reqFilterName + loginKey, out byFilterName);
						if (byFilterName != null) byLogin = new goodsListCondition(null, null); //filter cached per login, skip the login condition
						else if (!string.IsNullOrEmpty(loginTypeKey)) {
							_fixedConditions.TryGetValue(reqFilterName + loginTypeKey, out byFilterName);
							if (byFilterName != null) byLoginType = new goodsListCondition(null, null); //filter cached per login type, skip the login type condition
							else if (!string.IsNullOrEmpty(dealerKey)) {
								_fixedConditions.TryGetValue(reqFilterName + dealerKey, out byFilterName);
								if (byFilterName != null) byDealer = new goodsListCondition(null, null); //filter cached per dealer, skip the dealer condition
							}
						}
						if (byFilterName == null) _fixedConditions.TryGetValue(reqFilterName, out byFilterName);
					}
					if (byDealer == null && !string.IsNullOrEmpty(dealerKey)) _fixedConditions.TryGetValue(dealerKey, out byDealer);
					if (byLogin == null && !string.IsNullOrEmpty(loginKey)) _fixedConditions.TryGetValue(loginKey, out byLogin);
					if (byLoginType == null && !string.IsNullOrEmpty(loginTypeKey)) _fixedConditions.TryGetValue(loginTypeKey, out byLoginType);
					_fixedConditions.TryGetValue("*all*", out forAll);

					var cfgMan = PortalController.Configuration.GetConfigurationManager();
					if (cfgMan == null) {
						return null;
					}
					System.Xml.XmlElement filesConfig = cfgMan.GetConfiguration("QIShopFilters") as System.Xml.XmlElement;
					//if we don't find it, let's try the old name
					if (filesConfig == null) filesConfig = cfgMan.GetConfiguration("GoodsListFilters") as System.Xml.XmlElement;
					//final fallback is module name
					if (filesConfig == null) filesConfig = cfgMan.GetConfiguration("FENDANIA.eShop.GoodsList") as System.Xml.XmlElement;
					// Only cache misses are read from XML. getConditionFromConfig caches every
					// parsed result, even an absent filter, so each key is parsed once per
					// process.
					if (filesConfig != null) {
						XmlElement condDef;
						if (byFilterName == null && !string.IsNullOrEmpty(reqFilterName)) {
							string cacheId = reqFilterName + dealerKey;
							// For the named filter, the XML is searched by dealer, then login,
							// then login type, then name alone. cacheId follows the match, so the
							// result is stored under the same qualified key the cache lookup uses.
							condDef = filesConfig.SelectSingleNode(string.Format("Filter[@Name='{0}' and @DealerID='{1},{2}']", reqFilterName, dealerIC, dealerU)) as XmlElement;
							if (condDef == null && currUser != null) {
								cacheId = reqFilterName + loginKey;
								condDef = filesConfig.SelectSingleNode(string.Format("Filter[@Name='{0}' and @Login='{1}']", reqFilterName, currUser.Login)) as XmlElement;
								if (condDef == null) {
									cacheId = reqFilterName + loginTypeKey;
									condDef = filesConfig.SelectSingleNode(string.Format("Filter[@Name='{0}'and @LoginType='{1}']", reqFilterName, currUser.LoginType)) as XmlElement;
								}
							}
							if (condDef == null) {
								cacheId = reqFilterName;
								condDef = filesConfig.SelectSingleNode(string.Format("Filter[@Name='{0}']", reqFilterName)) as XmlElement;
							}

							byFilterName = getConditionFromConfig(condDef, cacheId);
						}
						if (byDealer == null) {
							// General filters have no Name attribute. The filter for everyone must
							// have none of Name, DealerID, Login or LoginType.
							condDef = filesConfig.SelectSingleNode(string.Format("Filter[not(@Name) and @DealerID='{0},{1}']", dealerIC, dealerU)) as XmlElement;
							byDealer = getConditionFromConfig(condDef, dealerKey);
						}
						if (currUser != null) {
							if (byLogin == null) {
								condDef = filesConfig.SelectSingleNode(string.Format("Filter[not(@Name) and @Login='{0}']", currUser.Login)) as XmlElement;
								byLogin = getConditionFromConfig(condDef, loginKey);
							}
							if (byLoginType == null) {
								condDef = filesConfig.SelectSingleNode(string.Format("Filter[not(@Name) and @LoginType='{0}']", currUser.LoginType)) as XmlElement;
								byLoginType = getConditionFromConfig(condDef, loginTypeKey);
							}
						}
						if (forAll == null) {
							condDef = filesConfig.SelectSingleNode("Filter[not(@Name) and not(@DealerID) and not (@Login) and not (@LoginType)]") as XmlElement;
							forAll = getConditionFromConfig(condDef, "*all*");
						}
					}

					// addCondition skips null and EmptyCondition entries, so placeholders and
					// absent filters add nothing.
					result = addCondition(result, byFilterName);
					result = addCondition(result, byDealer);
					result = addCondition(result, byLogin);
					result = addCondition(result, byLoginType);
					result = addCondition(result, forAll);
				}
				return result;
			}

			private static Condition addCondition(Condition condition, goodsListCondition glc) {
				// Returns the incoming condition unchanged for empty entries, and the entry alone
				// when nothing has been built yet. Otherwise it joins both with And.
				if (glc == null || glc.Condition == null || glc.Condition is EmptyCondition) return condition;
				if (condition == null)return glc.Condition;
				return condition.And(glc.Condition);
			}

			private static goodsListCondition getConditionFromConfig(XmlElement condDef, string name) {
				// Reads the Filter's child elements in order and always stores the result under
				// name. When nothing was built it stores an EmptyCondition, so an absent filter is
				// remembered and not searched for again.
				goodsListCondition res = null;
				string fullText = null;
				Condition condition = null;
				if (condDef != null && condDef.HasChildNodes) {
					string logOper = null;
					foreach (XmlNode xmlItem in condDef.ChildNodes) {
						XmlElement xe = xmlItem as XmlElement;
						if (xe == null) continue;
						if (xe.Name == "Condition") {
							Condition cond = null;
							string fromFilter = xe.GetAttribute("FromFilter");
							// FromFilter embeds another named filter through GetFixedCondition.
							// That call also adds the current user's dealer, login, login type and
							// global filters to the embedded condition.
							if (!string.IsNullOrEmpty(fromFilter)) {
								string fillFulltext;
								cond = GetFixedCondition(fromFilter, out fillFulltext);
								if (!string.IsNullOrEmpty(fillFulltext)) {
									if (string.IsNullOrEmpty(fullText)) fullText = fillFulltext;
									else fullText = fullText + " and " + fillFulltext;
								}
							} else {
								string attributeName = xe.GetAttribute("Attribute");
								string op = xe.GetAttribute("Operator");
								string value = xe.GetAttribute("Value");
								// The literal "null", in any letter case, becomes a null value.
								if ("null".Equals(value, StringComparison.InvariantCultureIgnoreCase)) value = null;
								// A fulltext attribute or operator adds its value to the full-text
								// string, joined by " and ", instead of adding a condition. The
								// continue skips the logOper reset, so a connector placed before
								// it applies to the next condition.
								if (attributeName.Equals("fulltext", StringComparison.InvariantCultureIgnoreCase)
									|| op.Equals("fulltext", StringComparison.InvariantCultureIgnoreCase)) {
									if (string.IsNullOrEmpty(fullText)) fullText = value;
									else fullText = fullText + " and " + value;
									continue;
								}
								PortalUtils.SetFilterCondition(ref cond, attributeName, op, value);
							}
							// Connector elements set the operator for the next Condition, with And
							// as the default, and are applied left to right. For example, A, Or,
							// B, And, C gives A.Or(B).And(C).
							if (condition == null) {
								condition = cond;
							} else {
								//default is And
								if (logOper == null || logOper == "And") condition = condition.And(cond);
								else if (logOper == "Or") condition = condition.Or(cond);
								else if (logOper == "AndNot") condition = condition.AndNot(cond);
								else if (logOper == "OrNot") condition = condition.OrNot(cond);
							}
							logOper = null;
						}
						if (xe.Name == "And" || xe.Name == "AndNot" || xe.Name == "Or" || xe.Name == "OrNot") {
							logOper = xe.Name;
						}
					}
					if (condition == null) condition = new EmptyCondition();
				}
				if (condition == null) condition = new EmptyCondition();
				res = new goodsListCondition(fullText, condition);
				_fixedConditions[name] = res;
				return res;
			}

			/// <summary>
			/// Updates condition according to the search parameters
			/// </summary>
			/// <param name="condition"></param>
			/// <param name="textToSearch"></param>
			/// <param name="attributesFlags"></param>
			public static Condition SetSearchCondition(TELVINIA.Utils.Data.Condition condition, string textToSearch, string attributesFlags, out IList<QIObjectID> IDList) {
				// Hands the work to the portal search for the "Goods" entity; IDList is whatever
				// that search returns.
				return PortalController.Search.SetSearchCondition<IGoods>("Goods", condition, textToSearch, attributesFlags, false, out IDList);
			}

			/// <summary>
			/// Structure for the view - perex, filter grupy, nejobchodovanější
			/// </summary>
			public partial class ViewSettings
			{
				/// <summary>
				/// Values come from one Settings element of ListViewSettings, or from the defaults
				/// built in GetViewSettings.
				/// </summary>
				public readonly int Type;
				public readonly int Order;
				public readonly string TextID;
				public readonly int Columns;
				public readonly string ImageFile;

				/// <summary>
				/// Record counts offered by the view; after construction the list always has at
				/// least one entry.
				/// </summary>
				private readonly List<int> _recs = new List<int>();
				private int _defaultRecCount = 10;

				/// <summary>
				/// The records string is split on ";" with empty parts dropped and each part
				/// trimmed. "*" stands for int.MaxValue, so "12; 24;*" gives [12, 24,
				/// int.MaxValue]. An empty string gives [30], and a non-numeric part makes
				/// int.Parse throw.
				/// </summary>
				public ViewSettings(int type, int order, string textId, string records, int columns, string imageFile) {
					this.Type = type;
					this.Order = order;
					this.TextID = textId;
					this.Columns = columns;
					this.ImageFile = imageFile;
					//split records by ';'
					if (string.IsNullOrEmpty(records))
						this._recs.Add(30);
					else if (records.IndexOf(";") == -1)//we did not find it, so no need to break it
						this._recs.Add(int.Parse(records));
					else {
						string[] cnts = records.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
						for (int i = 0; i < cnts.Length; i++) {
							string cnt = cnts[i].Trim();
							if (cnt.Equals("*")) this._recs.Add(int.MaxValue);
							else this._recs.Add(int.Parse(cnt));
						}
					}
					// The first listed count becomes the default.
					_defaultRecCount = _recs[0];
				}

				public IList<int> RecordsList {
					get {
						// Returns a read-only wrapper, so callers cannot change the counts.
						return _recs.AsReadOnly();
					}
				}
			}
		}
	}
}
