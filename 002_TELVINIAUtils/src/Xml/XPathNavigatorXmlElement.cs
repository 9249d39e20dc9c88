/*
 * Presents the node under an XPathNavigator as a read-only XmlElement, so XPath results from
 * navigators without backing XmlNodes can pass through XmlNode APIs. The base element is a
 * placeholder named "dummy" in a shared empty document. Names, values, XML text and schema info
 * are read from the wrapper's own navigator clone. Properties that move, such as FirstChild,
 * NextSibling, ParentNode and PreviousSibling, build a new wrapper and move its clone, leaving
 * this one in place. Every setter throws NotSupportedException.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
namespace TELVINIA.Utils.Xml
{
    internal class XPathNavigatorXmlElement : XmlElement
    {
        public XPathNavigatorXmlElement(XPathNavigator navigator)
            : base(string.Empty, "dummy", string.Empty, dummyXmlDocument)
        {
            // Cloning means the caller moving its navigator does not move this element, and the
            // reverse.
            this.navigator = navigator.Clone();
        }

        public override XPathNavigator CreateNavigator()
        {
            // Returns a fresh navigator at the same position, so callers cannot move the wrapper's
            // own navigator.
            return navigator.CreateNavigator();
        }

        public override XmlNode Clone()
        {
            return CloneNode(true);
        }

        public override XmlNode CloneNode(bool deep)
        {
            return new XPathNavigatorXmlElement(navigator);
        }

        public override string GetAttribute(string name)
        {
            // The single-name form passes the element's own namespace URI as the attribute
            // namespace.
            return navigator.GetAttribute(name, navigator.NamespaceURI);
        }

        public override string GetAttribute(string localName, string namespaceURI)
        {
            return navigator.GetAttribute(localName, namespaceURI);
        }

        public override bool HasAttribute(string name)
        {
            // navMoveToAttribute leaves the navigator on the attribute after a match, so it must
            // be moved back to the element before returning.
            if (!navMoveToAttribute(name))
                return false;
            navigator.MoveToParent();
            return true;
        }

        public override bool HasAttribute(string localName, string namespaceURI)
        {
            // Works on a copy, so the move onto the attribute never shifts this element's
            // navigator.
            var nav = new XPathNavigatorXmlElement(navigator);
            return nav.navigator.MoveToAttribute(localName, namespaceURI);
        }

        protected virtual string navGetAttribute(string name)
        {
            if (!navMoveToAttribute(name))
                return string.Empty;
            string val = navigator.Value;
            navigator.MoveToParent();
            return val;
        }
        /// <summary>
        /// Walks the attributes and compares each one through the Name property, which reads the
        /// navigator while it sits on that attribute. On a match the navigator stays there;
        /// otherwise it is returned to the element.
        /// </summary>
        protected virtual bool navMoveToAttribute(string name)
        {
            if (navigator.MoveToFirstAttribute())
            {
                do
                {
                    if (name == this.Name)
                        return true;
                } while (navigator.MoveToNextAttribute());
                navigator.MoveToParent();
            }
            return false;
        }

        public override string BaseURI
        {
            get { return navigator.BaseURI; }
        }

        public override XmlNode FirstChild
        {
            get
            {
                var nav = new XPathNavigatorXmlElement(navigator);
                if (!nav.navigator.MoveToFirstChild())
                    return null;
                return nav;
            }
        }

        public override XmlNodeList ChildNodes
        {
            get
            {
                // Child nodes of every kind are selected, but XPathNodeList keeps only those it
                // can turn into XmlNode objects.
                XPathNodeIterator iter = navigator.SelectChildren(XPathNodeType.All);
                return new XPathNodeList(iter);
            }
        }

        public override bool HasAttributes
        {
            get { return navigator.HasAttributes; }
        }

        public override bool IsReadOnly
        {
            get { return true; }
        }

        public override string InnerText
        {
            get
            {
                return navigator.Value;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override string InnerXml
        {
            get
            {
                return navigator.InnerXml;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override string LocalName
        {
            get { return navigator.LocalName; }
        }

        public override string Name
        {
            get { return navigator.Name; }
        }

        public override string NamespaceURI
        {
            get { return navigator.NamespaceURI; }
        }

        public override XmlNode NextSibling
        {
            get
            {
                var nav = new XPathNavigatorXmlElement(navigator);
                if (!nav.navigator.MoveToNext())
                    return null;
                return nav;
            }
        }

        public override string OuterXml
        {
            get { return navigator.OuterXml; }
        }

        public override XmlDocument OwnerDocument
        {
            // Returns null because the wrapper belongs to no live document; the base placeholder
            // document is not exposed.
            get { return null; }
        }

        public override XmlNode ParentNode
        {
            get
            {
                var nav = new XPathNavigatorXmlElement(navigator);
                if (!nav.navigator.MoveToParent())
                    return null;
                return nav;
            }
        }

        public override string Prefix
        {
            get
            {
                return navigator.Prefix;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override XmlNode PreviousSibling
        {
            get
            {
                var nav = new XPathNavigatorXmlElement(navigator);
                if (!nav.navigator.MoveToPrevious())
                    return null;
                return nav;
            }
        }

        public override IXmlSchemaInfo SchemaInfo
        {
            get { return navigator.SchemaInfo; }
        }

        public override string Value
        {
            get
            {
                return navigator.Value;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The field is readonly, but the navigator it points to is moved by the attribute helpers.
        /// </summary>
        protected readonly XPathNavigator navigator;

        /// <summary>
        /// One shared empty document serves as the owner for every wrapper's base XmlElement.
        /// </summary>
        private static readonly XmlDocument dummyXmlDocument = new XmlDocument();
    }
}
