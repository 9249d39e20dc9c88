/*
 * Holds a basket survey configuration (questions, their answers, and mappings of questions to
 * goods, goods groups or the whole basket) and keeps each shopper's survey answers as an XML
 * string until the order is synchronized. A single instance loads the configuration from a file
 * when the class is first used and registers portal event handlers. The handlers move the answers
 * from the user key to the order ID when the order completes, add them to the order document
 * before sync, and delete them once the order is synchronized. When the administration saves a
 * configuration that contains Surveys, that section is written back to the config file and loaded
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using TELVINIA.Utils;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using FENDANIA.Portal;
using FENDANIA.Portal.Events;
using FENDANIA.Shop;

namespace TELVINIA.QIPortal.Extensions.BasketSurvey
{
    /// <summary>
    /// Singleton reached through Instance; the private constructor runs once, when the static
    /// _instance field is initialized.
    /// </summary>
    public class Controller
    {
        private const string AppName = "BasketSurvey";

        public static Controller Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Reads stored answers by order ID; with a null or empty ID it finds data stored under the
        /// current user key.
        /// </summary>
        public string GetSurveyData(string internalOrderId)
        {
            string value = null;

            IPortalPersistence pp = PortalController.GetService<IPortalPersistence>();
            // Without a persistence service, data lives in the ticket's single "BasketSurvey.Data"
            // slot, so the order ID is ignored and only one value exists per ticket.
            if (pp != null)
            {
                // The order-keyed lookup runs first; the user-keyed lookup runs only when it
                // returns no string.
                value = pp.Get("BasketSurvey.Data", internalOrderId, null) as string;
                if (value == null)
                    value = pp.Get("BasketSurvey.Data", internalOrderId, getUserId()) as string;
            }
            else
                value = PortalController.GetTicket().Items["BasketSurvey.Data"] as string;

            return value;
        }

        /// <summary>
        /// Stores answers, or removes them when value is null or empty; the counterpart of
        /// GetSurveyData.
        /// </summary>
        public void SetSurveyData(string internalOrderId, string value)
        {
            IPortalPersistence pp = PortalController.GetService<IPortalPersistence>();
            if (pp != null)
            {
                string userId = null;
                // The user key is used only when there is no order ID, so order-keyed data is
                // stored with a null user and stays independent of who is logged in.
                if (string.IsNullOrEmpty(internalOrderId))
                    userId = getUserId();
                if (string.IsNullOrEmpty(value))
                    pp.Remove("BasketSurvey.Data", internalOrderId, userId);
                else
                    pp.Set("BasketSurvey.Data", internalOrderId, userId, value);
            }
            else
                PortalController.GetTicket().Items["BasketSurvey.Data"] = value;
        }

        /// <summary>
        /// Builds the key for data written before an order exists: the ticket ID for anonymous or
        /// non-QIUser users (null if there is no ticket), otherwise IC and U joined by a comma,
        /// e.g. IC "7" and U "2" give "7,2".
        /// </summary>
        private string getUserId()
        {
            string userId = null;
            QIUser user = PortalController.GetUser() as QIUser;
            if (user == null || user.IsAnonymous)
            {
                IInstanceTicket ticket = PortalController.GetTicket();
                if (ticket != null)
                    userId = ticket.Id;
            }
            else
            {
                userId = string.Format("{0},{1}", user.IC, user.U);
            }

            return userId;
        }

        private readonly static Controller _instance = new Controller();


        /// <summary>
        /// Loads the configuration first, then registers the four global handlers; a load failure
        /// is only logged, so the handlers are registered even with empty dictionaries.
        /// </summary>
        private Controller()
        {
            try
            {
                loadConfig();
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "BasketSurvey.portalInitialized", null);
            }

            PortalController.Events.AddGlobalHandler<IBeforeOrderCompletedEvent>(beforeOrderCompletedEvent);
            PortalController.Events.AddGlobalHandler<IBeforeOrderSyncEvent>(beforeSyncEvent);
            PortalController.Events.AddGlobalHandler<IOrderSynchronizedEvent>(orderSynchronizedEvent);
            PortalController.Events.AddGlobalHandler<IPortalInitializedEvent>(portalInitialized);
        }

        /// <summary>
        /// Persists the Surveys section of an administration config document to BasketSurvey.config
        /// and reloads it, so changes take effect without a restart.
        /// </summary>
        private void portalInitialized(IPortalInitializedEvent appEvent)
        {
            // When data is changed in Portal Administration
            // we need to refresh own configuration
            System.Xml.XmlDocument cfgDoc = appEvent.ConfigDocument;
            if (cfgDoc == null || cfgDoc.DocumentElement == null)
                return;

            // Only the document of the administration has a Configuration child; the portal's own
            // configuration (root Configuration) gives null here and is left alone.
            System.Xml.XmlElement surveysElement = cfgDoc.DocumentElement["Configuration"]?["Surveys"];
            if (surveysElement == null)
                return;

            // Surveys becomes the root of the new document, matching the root that loadConfig
            // reads Questions and Mappings from.
            System.Xml.XmlDocument newConfig = new System.Xml.XmlDocument();
            newConfig.AppendChild(newConfig.ImportNode(surveysElement, true));

            string path;
            // _shopPath holds where loadConfig last found the file, so the write goes back to the
            // same place.
            if (_shopPath)
            {
                path = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.Shop));
            }
            else
            {
                path = HostingEnvironment.MapPath("~");
            }
            string configFileName = Tools.EnsureEndingSeparator(path) + AppName + ".config";
            // If no file is at the chosen location, the write goes to the shop module directory,
            // the first place loadConfig looks.
            if (!File.Exists(configFileName))
            {
                path = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.Shop));
                configFileName = Tools.EnsureEndingSeparator(path) + AppName + ".config";
            }
            try
            {
                // Overwrites the whole file in UTF-8; the reload reads from disk, so the saved XML
                // and the in-memory state match after a successful write.
                using (TextWriter output = new StreamWriter(configFileName, false, System.Text.Encoding.UTF8))
                {
                    newConfig.Save(output);
                }
                loadConfig();
            }
            catch (Exception ex)
            {
                PortalController.Logging.LogException(ex, "BasketSurvey.portalInitialized", null);
            }
        }

        /// <summary>
        /// True when the config was read from the shop module directory, false when it came from
        /// the application root; it also stays true when neither file exists.
        /// </summary>
        private bool _shopPath = false;
        /// <summary>
        /// Question definitions keyed by their ID attribute.
        /// </summary>
        private IDictionary<string, Question> _questions = new Dictionary<string, Question>();
        /// <summary>
        /// Questions asked once for the whole basket, keyed by question ID.
        /// </summary>
        private IDictionary<string, MapItem> _globalQuestions = new Dictionary<string, MapItem>();
        /// <summary>
        /// Mappings per single goods, keyed by the goods ID string from the config;
        /// GetGoodsQuestions looks them up as "IC,U".
        /// </summary>
        private IDictionary<string, List<MapItem>> _goodsQuestions = new Dictionary<string, List<MapItem>>();
        /// <summary>
        /// Mappings per goods group, keyed by the group ID string; lookups use
        /// "GoodsGroupIC,GoodsGroupU".
        /// </summary>
        private IDictionary<string, List<MapItem>> _goodsGroupQuestions = new Dictionary<string, List<MapItem>>();

        /// <summary>
        /// Rebuilds all four dictionaries from the config file; they are cleared first, so an early
        /// return or an exception leaves them empty or partly filled.
        /// </summary>
        private void loadConfig()
        {
            _questions.Clear();
            _globalQuestions.Clear();
            _goodsQuestions.Clear();
            _goodsGroupQuestions.Clear();

            System.Xml.XmlDocument configDocument = new System.Xml.XmlDocument();
            string configFileName;
            // The shop module directory takes precedence; the application root is only tried when
            // no file is there.
            _shopPath = true;
            configFileName = HostingEnvironment.MapPath(PortalController.Settings.GetModuleDirectory(FunctionModule.Shop)) + AppName + ".config";
            FileInfo configInfo = new FileInfo(configFileName);
            if (!configInfo.Exists)
            {
                configFileName = HostingEnvironment.MapPath("~/" + AppName + ".config");
                configInfo = new FileInfo(configFileName);
                if (!configInfo.Exists)
                    return;
                _shopPath = false;
            }
            // An empty file counts the same as a missing one: no questions and no mappings.
            if (configInfo.Length == 0)
                return;
            configDocument.Load(configFileName);
            if (configDocument.DocumentElement == null)
                return;

            System.Xml.XmlElement questionsElement = configDocument.DocumentElement["Questions"];
            if (questionsElement == null)
                return;
            foreach (System.Xml.XmlElement questionElement in questionsElement.GetElementsByTagName("Question"))
            {
                Question que = new Question(questionElement);
                // A repeated question ID makes Add throw, which ends loading; the exception
                // reaches the caller's catch block, which logs it.
                _questions.Add(que.Id, que);
            }

            // A Map has two forms: with a Question attribute it assigns one question to globals or
            // to goods/groups listed in children, otherwise a Goods or GoodsGroup attribute names
            // one target and Question children list the question IDs.
            foreach (System.Xml.XmlElement mapElement in configDocument.DocumentElement["Mappings"].GetElementsByTagName("Map"))
            {
                bool displayOnce = Tools.StringToBool(mapElement.GetAttribute("DisplayOnce"));
                bool required = Tools.StringToBool(mapElement.GetAttribute("Required"));
                if (mapElement.HasAttribute("Question"))
                {
                    string questionId = mapElement.GetAttribute("Question");
                    // Only a Map with no child nodes at all becomes global; whitespace or comment
                    // nodes count as children, so such a Map goes to the loop below and adds
                    // nothing.
                    if (mapElement.HasChildNodes == false)
                    {
                        MapItem mapItem = new MapItem(questionId, null, displayOnce, required);
                        // For globals the first Map for a question wins; later duplicates are
                        // ignored.
                        if (!_globalQuestions.ContainsKey(questionId))
                            _globalQuestions.Add(questionId, mapItem);
                    }
                    else
                    {
                        foreach (System.Xml.XmlNode childNode in mapElement.ChildNodes)
                        {
                            System.Xml.XmlElement childElement = childNode as System.Xml.XmlElement;
                            if (childElement == null)
                                continue;
                            // A child's own Required attribute overrides the Map's value;
                            // DisplayOnce always comes from the Map.
                            bool _required = required;
                            if (childElement.HasAttribute("Required"))
                                _required = Tools.StringToBool(childElement.GetAttribute("Required"));
                            IDictionary<string, List<MapItem>> addDictionaryMap;
                            if (childElement.Name == "Goods") addDictionaryMap = _goodsQuestions;
                            else if (childElement.Name == "GoodsGroup") addDictionaryMap = _goodsGroupQuestions;
                            else continue;

                            // The text is a semicolon list, e.g. "A;B;;C" gives the IDs A, B and
                            // C, because empty entries are dropped.
                            string[] ids = childElement.InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < ids.Length; i++)
                            {
                                List<MapItem> mapitems;
                                string gid = ids[i];
                                if (!addDictionaryMap.TryGetValue(gid, out mapitems))
                                {
                                    mapitems = new List<MapItem>();
                                    addDictionaryMap.Add(gid, mapitems);
                                }
                                MapItem mitem = new MapItem(questionId, gid, displayOnce, _required);
                                // Within one target each question appears once; a later mapping
                                // for the same question replaces the earlier one in place, keeping
                                // its position.
                                int mapItemPosition = findMapItem(mapitems, questionId);
                                if (mapItemPosition == -1)
                                {
                                    mapitems.Add(mitem);
                                }
                                else
                                {
                                    mapitems[mapItemPosition] = mitem;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // If both attributes are present, Goods is used and GoodsGroup is ignored; a
                    // Map with neither adds nothing.
                    bool assignToGood = mapElement.HasAttribute("Goods");
                    bool assignToGroup = mapElement.HasAttribute("GoodsGroup");

                    if (assignToGood || assignToGroup)
                    {
                        IDictionary<string, List<MapItem>> addDictionaryMap = assignToGood ? _goodsQuestions : _goodsGroupQuestions;
                        string gid = assignToGood ? mapElement.GetAttribute("Goods") : mapElement.GetAttribute("GoodsGroup");
                        List<MapItem> mapitems;
                        if (!addDictionaryMap.TryGetValue(gid, out mapitems))
                        {
                            mapitems = new List<MapItem>();
                            addDictionaryMap.Add(gid, mapitems);
                        }

                        foreach (System.Xml.XmlNode childNode in mapElement.ChildNodes)
                        {
                            System.Xml.XmlElement childElement = childNode as System.Xml.XmlElement;
                            if (childElement == null || !"Question".Equals(childElement.Name))
                                continue;
                            bool _required = required;
                            if (childElement.HasAttribute("Required"))
                                _required = Tools.StringToBool(childElement.GetAttribute("Required"));
                            // The text holds question IDs separated by semicolons; like the form
                            // above, each one replaces an existing entry for the same question on
                            // this target.
                            string[] qids = childElement.InnerText.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                            for (int i = 0; i < qids.Length; i++)
                            {
                                string qid = qids[i];
                                MapItem mapItem = new MapItem(qid, gid, displayOnce, _required);
                                int mapItemPosition = findMapItem(mapitems, qid);
                                if (mapItemPosition == -1)
                                {
                                    mapitems.Add(mapItem);
                                }
                                else
                                {
                                    mapitems[mapItemPosition] = mapItem;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by question ID; returns the index or -1, including for a null or empty
        /// list.
        /// </summary>
        private int findMapItem(List<MapItem> mapItems, string questionId)
        {
            if (mapItems == null || mapItems.Count == 0)
                return -1;
            for (int i = 0; i < mapItems.Count; i++)
            {
                MapItem item = mapItems[i];
                if (item.QuestionId == questionId)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns null for an unknown ID instead of throwing.
        /// </summary>
        internal Question GetQuestion(string questionId)
        {
            Question question;
            _questions.TryGetValue(questionId, out question);
            return question;
        }

        /// <summary>
        /// Builds the basket-level question list: DisplayOnce questions from the groups of every
        /// basket item, then the global questions not already present.
        /// </summary>
        internal List<MapItem> GetSurveyQuestions(IBasket basket)
        {
            List<MapItem> questions = new List<MapItem>();
            IBasket qib = basket;

            foreach (IQIBasketItem item in qib.Items)
            {
                List<MapItem> goodsQuestions;

                IQIGoods goods = item.Goods as IQIGoods;
                // Assumes the registered goods-groups service implements IQIGoodsGroupsController
                // and that every basket item is an IQIBasketItem.
                IQIGoodsGroup[] groups = (PortalController.GetService<IGoodsGroupsController>() as IQIGoodsGroupsController).GetGroupsForGoods(goods);
                if (!Utils.Collections.Tools.IsNullOrEmpty(groups))
                {
                    for (int j = 0; j < groups.Length; j++)
                    {
                        IQIGoodsGroup group = groups[j];
                        string goodsGroupIC = string.Format("{0},{1}", group.GoodsGroupIC, group.GoodsGroupU);
                        // Group questions are not deduplicated here, so two items in the same
                        // group add that group's DisplayOnce items twice.
                        if (_goodsGroupQuestions.TryGetValue(goodsGroupIC, out goodsQuestions))
                        {
                            for (int i = 0; i < goodsQuestions.Count; i++)
                            {
                                MapItem mi = goodsQuestions[i];
                                if (mi.DisplayOnce)
                                    questions.Add(mi);
                            }
                        }
                    }
                }
            }

            foreach (KeyValuePair<string, MapItem> kvp in _globalQuestions)
            {
                MapItem mi = kvp.Value;
                // Globals are skipped only when a group question with the same ID is already in
                // the list, so the group mapping's Required value is kept.
                int mapItemPosition = findMapItem(questions, mi.QuestionId);
                if (mapItemPosition == -1)
                    questions.Add(mi);
            }

            return questions;
        }

        /// <summary>
        /// Returns the per-item questions: non-DisplayOnce questions from the item's groups, then
        /// every question mapped to the goods itself; null when goods is not IQIGoods.
        /// </summary>
        internal List<MapItem> GetGoodsQuestions(IGoods goods)
        {
            List<MapItem> questions = null;

            IQIGoods qig = goods as IQIGoods;
            if (qig != null)
            {
                questions = new List<MapItem>();
                List<MapItem> goodsQuestions;

                IQIGoodsGroup[] groups = (PortalController.GetService<IGoodsGroupsController>() as IQIGoodsGroupsController).GetGroupsForGoods(qig);
                if (!Utils.Collections.Tools.IsNullOrEmpty(groups))
                {
                    for (int j = 0; j < groups.Length; j++)
                    {
                        IQIGoodsGroup group = groups[j];
                        string goodsGroupIC = string.Format("{0},{1}", group.GoodsGroupIC, group.GoodsGroupU);
                        if (_goodsGroupQuestions.TryGetValue(goodsGroupIC, out goodsQuestions))
                        {
                            for (int i = 0; i < goodsQuestions.Count; i++)
                            {
                                MapItem mi = goodsQuestions[i];
                                if (! mi.DisplayOnce)
                                    questions.Add(mi);
                            }
                        }
                    }
                }

                string goodsIC = string.Format("{0},{1}", qig.IC, qig.U);
                // Goods-level mappings are added whatever their DisplayOnce value, and no check
                // stops a question that already came from a group.
                if (_goodsQuestions.TryGetValue(goodsIC, out goodsQuestions))
                {
                    for (int i = 0; i < goodsQuestions.Count; i++)
                    {
                        questions.Add(goodsQuestions[i]);
                    }
                }

            }

            return questions;
        }

        #region Events

        /// <summary>
        /// While the basket is open, data is stored under a null order ID, i.e. under the user key;
        /// completing the order moves it to the new internal order ID.
        /// </summary>
        private void beforeOrderCompletedEvent(IBeforeOrderCompletedEvent appEvent)
        {
            string newInternalOrderId = appEvent.Order.InternalID.ToString();
            string oldDataKey = null;
            string data = GetSurveyData(oldDataKey);
            // The user-keyed entry is cleared before the copy, so the next basket starts with no
            // answers; when there is no persistence service both calls write the same ticket slot
            // and the last one wins.
            SetSurveyData(oldDataKey,null);
            SetSurveyData(newInternalOrderId, data);
        }

        /// <summary>
        /// Adds the stored survey XML to the order document's root as a new child before the order
        /// is sent.
        /// </summary>
        private void beforeSyncEvent(IBeforeOrderSyncEvent appEvent)
        {
            string orderId = appEvent.Order.InternalID.ToString();
            string data = GetSurveyData(orderId);
            if (string.IsNullOrEmpty(data))
                return;
            System.Xml.XmlDocument od = appEvent.OrderDocument;
            System.Xml.XmlDocument cd = new System.Xml.XmlDocument();
            // The stored value must be well-formed XML with a root element, or LoadXml throws
            // inside the event handler.
            cd.LoadXml(data);
            od.DocumentElement.AppendChild(od.ImportNode(cd.DocumentElement,true));
        }

        /// <summary>
        /// Once the order is synchronized its survey data has been sent, so the stored copy is
        /// removed.
        /// </summary>
        private void orderSynchronizedEvent(IOrderSynchronizedEvent appEvent)
        {
            string orderId = appEvent.Order.InternalID.ToString();
            SetSurveyData(orderId, null);
        }

        #endregion Events

        #region Supporting inner classes

        /// <summary>
        /// A question parsed from a Question element; Answers stays null unless the Answers element
        /// holds at least two Answer elements.
        /// </summary>
        internal class Question
        {
            private readonly string _textId;
            private readonly string _text;

            public readonly string Id;
            public readonly string Description;
            public readonly Answer[] Answers;

            public Question(System.Xml.XmlElement configElement)
            {
                // Guards against being given a wrong element, such as a Map.
                if (!configElement.Name.Equals("Question"))
                    throw new Exception("Invalid element.");

                Id = configElement.GetAttribute("ID");

                _textId = configElement.GetAttribute("TextID");
                _text = configElement.GetAttribute("Text");
                // The Text attribute takes precedence; the child Text element is read only when
                // the attribute is missing or empty.
                if (string.IsNullOrEmpty(_text))
                {
                    System.Xml.XmlElement textNode = configElement["Text"];
                    if (textNode != null)
                        _text = textNode.InnerText;
                }

                System.Xml.XmlElement descriptionNode = configElement["Description"];
                if (descriptionNode != null)
                    Description = descriptionNode.InnerText;

                System.Xml.XmlElement answersNode = configElement["Answers"];
                if (answersNode != null)
                {
                    List<Answer> answers = new List<Answer>();
                    foreach (System.Xml.XmlElement answerElement in answersNode.GetElementsByTagName("Answer"))
                    {
                        answers.Add(new Answer(answerElement));
                    }
                    if (answers.Count > 1)
                        Answers = answers.ToArray();
                }
            }

            /// <summary>
            /// With a TextID the text is resolved through globalization, with the configured text
            /// passed along with it; without a TextID the configured text is returned as is.
            /// </summary>
            public string Text
            {
                get
                {
                    if (!string.IsNullOrEmpty(_textId))
                        return PortalController.Globalization.GetText(_textId, _text);
                    else
                        return _text;
                }
            }
        }

        /// <summary>
        /// One answer option; EnterText marks options where the user types their own text.
        /// </summary>
        internal class Answer
        {
            private readonly string _textId;
            private readonly string _text;
            private readonly bool _enterText = false;

            public readonly string Value;
            public readonly string Description;

            public Answer(System.Xml.XmlElement configElement)
            {
                Value = configElement.GetAttribute("Value");
                _textId = configElement.GetAttribute("TextID");
                _text = configElement.GetAttribute("Text");
                if (string.IsNullOrEmpty(_text))
                {
                    System.Xml.XmlElement textNode = configElement["Text"];
                    if (textNode != null)
                        _text = textNode.InnerText;
                }

                System.Xml.XmlElement descriptionNode = configElement["Description"];
                if (descriptionNode != null)
                    Description = descriptionNode.InnerText;
                _enterText = Tools.StringToBool(configElement.GetAttribute("EnterText"));
            }

            public string Text
            {
                get
                {
                    if (!string.IsNullOrEmpty(_textId))
                        return PortalController.Globalization.GetText(_textId, _text);
                    else
                        return _text;
                }
            }

            public bool EnterText
            {
                get { return _enterText; }
            }
        }

        /// <summary>
        /// One question assigned to a target; GoodsOrGroupId is null for global questions.
        /// </summary>
        internal class MapItem
        {
            public readonly string QuestionId;
            public readonly string GoodsOrGroupId;
            public readonly bool DisplayOnce;
            public readonly bool Required;

            public MapItem(string questionId, string goodsOrGroupId, bool displayOnce, bool required)
            {
                QuestionId = questionId;
                GoodsOrGroupId = goodsOrGroupId;
                DisplayOnce = displayOnce;
                Required = required;
            }
        }

        #endregion
    }
}
