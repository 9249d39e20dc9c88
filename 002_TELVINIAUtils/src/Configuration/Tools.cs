using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Xml.XPath;
using TELVINIA.Utils.Configuration;

namespace TELVINIA.Utils.Src.Configuration
{	
	internal class Tools
	{
		/// <summary>
		/// Loads in the file config.xml and adds it as a service to the ServiceContainer.
		/// </summary>
		public static void InitializeConfigManager(ServiceContainer sc)
		{
			string configFile = Application.StartupPath + "\\config.xml";
			InitializeConfigManager(sc, configFile);
		}

		/// <summary>
		/// Loads in the given configuration file and adds it as a service to the ServiceContainer.
		/// </summary>
		public static void InitializeConfigManager(ServiceContainer sc, string configFile)
		{
			if (File.Exists(configFile))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(configFile);
				InitializeConfigManagerFromXml(sc, doc);
			}
		}

		public static void InitializeConfigManagerFromXml(ServiceContainer sc, string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			InitializeConfigManagerFromXml(sc, doc);
		}

		public static void InitializeConfigManagerFromXml(ServiceContainer sc, XmlNode xmlNode)
		{
			if (sc.GetService(typeof(IConfigManager)) != null)
				return;	// Don't want to have two ConfigManagers
			IConfigManager cfgMan = new ConfigManagerBase(xmlNode);
			sc.AddService(typeof(IConfigManager), cfgMan);
		}
  }
}
