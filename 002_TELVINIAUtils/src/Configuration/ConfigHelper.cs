/*
 * Collects connection-string items from an XML configuration document, combining the shared Common
 * section with the Common section of one application. Each matching Item element becomes a
 * ConnectionStringConfigItem that keeps its key, a builder parsed from its text, and references to
 * the source file name, document and node. The overloads differ only in how the document is
 * obtained, and all of them end in the three-argument method.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Principal;
using System.Runtime.Serialization.Formatters.Binary;
using TELVINIA.Utils.Security;
using TELVINIA.Utils.Serialization;
using TELVINIA.Utils.Integration;
using TELVINIA.Utils.Xml;
using TELVINIA.Utils.Integration.Data;
using System.Security;
using TELVINIA.Utils.Data;

namespace TELVINIA.Utils.Configuration
{
	/// <summary>
	/// Configuration helper class.
	/// </summary>
  public class ConfigHelper
	{
		/// <summary>
		/// Private constructor, so the class is used only through its static methods.
		/// </summary>
		private ConfigHelper() {}

		public static ConnectionStringConfigItemCollection GetConnectionStrings(string fileName, string ApplicationId)
		{
			XmlDocument XDocument = new XmlDocument();
			XDocument.Load(fileName);
			// The file name is passed along so each item can point back to the file it came from.
			return GetConnectionStrings(fileName, XDocument, ApplicationId);
		}
    
    public static ConnectionStringConfigItemCollection GetConnectionStrings(XmlDocument doc, string ApplicationId)
		{
			// With no file, the items record an empty file name.
			return GetConnectionStrings("", doc, ApplicationId);
		}

    public static ConnectionStringConfigItemCollection GetConnectionStrings(string fileName, XmlDocument doc, string ApplicationId) {
      ConnectionStringConfigItemCollection connectionStringItems = new ConnectionStringConfigItemCollection();

      // The XPath union returns the global and the application-specific items in document order,
      // so a key defined in both places yields two items.
      XmlNodeList connectionStringNodes =
              XPathCache.SelectNodes(doc, string.Format("/Configuration/Common/Item[@Type='{0}'] | /Configuration/AppConfig/Application[@Id='{1}']/Common/Item[@Type='{0}']",
              "ConnectionString",
              ApplicationId));

      foreach (XmlElement connectionStringNode in connectionStringNodes) {
        SqlConnectionStringBuilder connectionString;

        // A Value attribute takes precedence over the element's text content.
        if (connectionStringNode.HasAttribute("Value"))
          connectionString = new SqlConnectionStringBuilder(connectionStringNode.GetAttribute("Value"));
        else
          connectionString = new SqlConnectionStringBuilder(connectionStringNode.InnerText);

        ConnectionStringConfigItem item =
          new ConnectionStringConfigItem(
            connectionStringNode.GetAttribute("Key"),
            connectionString,
            fileName, doc, connectionStringNode);
        connectionStringItems.Add(item);
      }

      return connectionStringItems;
    }
  }
}
