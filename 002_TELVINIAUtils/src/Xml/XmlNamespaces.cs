/*
 * Holds well-known namespace URIs and a shared XmlNamespaceManager preloaded with the sys, xsd,
 * xsi and xsl prefixes. The static constructor fills CommonNSManager once. CreateNS builds an
 * independent manager with the same four prefixes over the caller's name table.
 */
using System.Xml;

namespace TELVINIA.Utils.Xml
{
    /// <summary>
    /// Common namespaces
    /// </summary>
    public sealed class XmlNamespaces
    {
        /// <summary>
        /// The field is public and writable, so every user shares the same manager and can alter
        /// it.
        /// </summary>
        public static XmlNamespaceManager CommonNSManager;
        
        #region Common namespaces
        /// <summary>
        /// Only System, Xsd, Xsi and Xsl are registered with prefixes; the remaining constants are
        /// values only.
        /// </summary>
        public const string Xml = "http://www.w3.org/XML/1998/namespace";
        public const string XmlNs = "http://www.w3.org/2000/xmlns/";
        public const string XmlNsPrefix = "xmlns";
        public const string Xsi = "http://www.w3.org/2001/XMLSchema-instance";
        public const string Xsd = "http://www.w3.org/2001/XMLSchema";
        public const string Xsl = "http://www.w3.org/1999/XSL/Transform";
        public const string Fo = "http://www.w3.org/1999/XSL/Format";
        public const string System = "System";
        #endregion

        static XmlNamespaces()
        {
            CommonNSManager = new XmlNamespaceManager(new NameTable());
            fillNSWithCommonValues(CommonNSManager);
        }

        private XmlNamespaces()
        {
        }
        private static void fillNSWithCommonValues(XmlNamespaceManager ns)
        {
            ns.AddNamespace("sys", System);
            ns.AddNamespace("xsd", Xsd);
            ns.AddNamespace("xsi", Xsi);
            ns.AddNamespace("xsl", Xsl);
        }

        /// <summary>
        /// Создать новый <b>XmlNamespaceManager</b>, основываясь на общей таблице имен (<see cref="CommonNSManager">CommonNSManager</see>).
        /// </summary>
        /// <param name="nameTable">Объект <see cref="System.Xml.XmlNameTable">XmlNameTable</see>, содержащий нужные имена.</param>
        public static XmlNamespaceManager CreateNS(XmlNameTable nameTable)
        {
            // Using the caller's name table lets the manager match names atomized by that caller's
            // reader or document.
            var ns = new XmlNamespaceManager(nameTable);
            fillNSWithCommonValues(ns);
            return ns;
        }
    }
}
