/*
 * Caches compiled XPath expressions by their text and evaluates them into lazily filled node lists
 * that work over any XPathNavigator. Every SelectSingleNode and SelectNodes overload ends in the
 * navigator form of SelectNodes. That method fetches the expression from the shared cache, applies
 * an optional namespace manager and wraps the resulting iterator in XPathNodeList. The list pulls
 * nodes from the iterator only as indexes are requested, and XmlNodeListEnumerator walks it by
 * index until the list returns null.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace TELVINIA.Utils.Xml
{
    ///<summary>Кэширование скомпилированных выражений XPath</summary>
    public class XPathCache
    {
        private XPathCache(){}

        public static void ClearCache()
        {
            cache.Clear();
        }

        public static XPathExpression GetExpression(string xpath)
        {
            XPathExpression expr;
            // A missing or null entry is compiled and stored. A hit returns a clone, so a later
            // SetContext on it does not change the cached expression.
            if (!cache.TryGetValue(xpath, out expr) || expr == null)
            {
                // Compiling against a navigator over an empty document needs only the expression
                // text; namespace prefixes are bound later through SetContext.
                expr = new XmlDocument().CreateNavigator().Compile(xpath);
                cache[xpath] = expr;
            }
            else expr = expr.Clone();
            return expr;
        }

        public static XmlNode SelectSingleNode(XmlNode node, string xpath)
        {
            return SelectSingleNode(node, xpath, null);
        }
        public static XmlNode SelectSingleNode(XmlNode node, string xpath, XmlNamespaceManager nsmgr)
        {
            return SelectSingleNode(node.CreateNavigator(), xpath, nsmgr);
        }
        public static XmlNode SelectSingleNode(IXPathNavigable navigable, string xpath)
        {
            return SelectSingleNode(navigable, xpath, null);
        }
        public static XmlNode SelectSingleNode(IXPathNavigable navigable, string xpath, XmlNamespaceManager nsmgr)
        {
            return SelectSingleNode(navigable.CreateNavigator(), xpath, nsmgr);
        }
        public static XmlNode SelectSingleNode(XPathNavigator navigator, string xpath)
        {
            return SelectSingleNode(navigator, xpath, null);
        }
        public static XmlNode SelectSingleNode(XPathNavigator navigator, string xpath, XmlNamespaceManager nsmgr)
        {
            // An empty result yields null, because Item returns null for any index past the end.
            return SelectNodes(navigator, xpath, nsmgr)[0];
        }

        public static XmlNodeList SelectNodes(XmlNode node, string xpath)
        {
            return SelectNodes(node.CreateNavigator(), xpath);
        }
        public static XmlNodeList SelectNodes(XmlNode node, string xpath, XmlNamespaceManager nsmgr)
        {
            return SelectNodes(node.CreateNavigator(), xpath, nsmgr);
        }
        public static XmlNodeList SelectNodes(IXPathNavigable navigable, string xpath)
        {
            return SelectNodes(navigable, xpath, null);
        }
        public static XmlNodeList SelectNodes(IXPathNavigable navigable, string xpath, XmlNamespaceManager nsmgr)
        {
            return SelectNodes(navigable.CreateNavigator(), xpath, nsmgr);
        }
        public static XmlNodeList SelectNodes(XPathNavigator navigator, string xpath)
        {
            return SelectNodes(navigator, xpath, null);
        }
        public static XmlNodeList SelectNodes(XPathNavigator navigator, string xpath, XmlNamespaceManager nsmgr)
        {
            var xpathExpr = GetExpression(xpath);
            if (nsmgr != null) xpathExpr.SetContext(nsmgr);
            var iter = navigator.Select(xpathExpr);
            return new XPathNodeList(iter);
        }
         
        # region Private
        /// <summary>
        /// The concurrent dictionary allows lookups and inserts from several threads, and
        /// ClearCache empties it for all callers.
        /// </summary>
        private static readonly IDictionary<string, XPathExpression> cache = new ConcurrentDictionary<string, XPathExpression>();
        #endregion
    }

    internal class XPathNodeList : XmlNodeList
    {
        public XPathNodeList(XPathNodeIterator iterator)
        {
            // The iterator is cloned so the caller's iterator keeps its position while this list
            // advances its own.
            this.iterator = iterator.Clone();
            list = new List<XmlNode>();
            allRead = false;
        }

        public override XmlNode Item(int index)
        {
            if (index >= list.Count && !allRead)
                readToIndex(index);
            if (index < list.Count && index >= 0)
            {
                return list[index];
            }
            return null;
        }

        internal int readToIndex(int index)
        {
            int count = list.Count;
            // Example: with three nodes cached, index 4 pulls two more usable nodes or stops at
            // the end. Nodes that getNode rejects are skipped and do not count.
            while (!allRead && index >= count)
            {
                if (iterator.MoveNext())
                {
                    XmlNode node = getNode(iterator.Current);
                    if (node == null)
                    {
                        continue;
                    }
                    list.Add(node);
                    count++;
                }
                else
                {
                    allRead = true;
                    break;
                }
            }
            return count;
        }

        private XmlNode getNode(XPathNavigator navigator)
        {
            // Navigators over an XmlDocument hand back the real node. Other navigators yield a
            // read-only wrapper for elements and the root, and every other node type is dropped.
            var hxn = navigator as IHasXmlNode;
            if (hxn != null)
                return hxn.GetNode();
            
            if (navigator.NodeType == XPathNodeType.Element || navigator.NodeType == XPathNodeType.Root)
                return new XPathNavigatorXmlElement(navigator);
            return null;
        }

        public override System.Collections.IEnumerator GetEnumerator()
        {
            return new XmlNodeListEnumerator(this);
        }

        public override int Count
        {
            get
            {
                if (!allRead)
                {
                    // Count forces the whole iterator to be read, so skipped nodes are excluded
                    // from the total.
                    readToIndex(Int32.MaxValue);
                }
                return list.Count;
            }
        }

        private XPathNodeIterator iterator;
        private IList<XmlNode> list;
        private bool allRead;
    }



    internal class XmlNodeListEnumerator : System.Collections.IEnumerator
    {
        public XmlNodeListEnumerator(XPathNodeList nodeList)
        {
            _nodeList = nodeList;
            Reset();
        }

        #region IEnumerator Members

        public void Reset()
        {
            _index = -1;
        }

        public object Current
        {
            get { return _nodeList[_index]; }
        }

        public bool MoveNext()
        {
            _index++;
            // Enumeration ends at the first null, which Item returns once the index runs past the
            // last node.
            return _nodeList[_index] != null;
        }

        #endregion

        private XPathNodeList _nodeList;
        private int _index;
    }
}
