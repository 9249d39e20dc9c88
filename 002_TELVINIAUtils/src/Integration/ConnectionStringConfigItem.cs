using System;
using System.Collections.Generic;
using System.Xml;
using TELVINIA.Utils.Data;

namespace TELVINIA.Utils.Integration.Data
{
	/// <summary>
	/// A connection string read from a configuration file
	/// (&lt;Item Type="ConnectionString" Key=".." Value=".."/&gt;), with the document and element it
	/// came from. A change of the connection string is written back to the element: into the Value
	/// attribute when the element has one, otherwise into its text.
	/// </summary>
	public class ConnectionStringConfigItem
	{
		private string _key;
		private SqlConnectionStringBuilder _connectionString;
		private string _fileName;
		private XmlDocument _document;
		private XmlElement _element;

		public ConnectionStringConfigItem(string key, SqlConnectionStringBuilder connectionString,
			string fileName, XmlDocument document, XmlElement element)
		{
			_key = key;
			_connectionString = connectionString;
			_fileName = fileName;
			_document = document;
			_element = element;
			if (_connectionString != null)
				_connectionString.PropertyChanged += new EventHandler(connectionStringChanged);
		}

		public string Key { get { return _key; } }
		public SqlConnectionStringBuilder ConnectionString { get { return _connectionString; } }
		public string FileName { get { return _fileName; } }
		public XmlDocument Document { get { return _document; } }
		public XmlElement Element { get { return _element; } }

		private void connectionStringChanged(object sender, EventArgs e)
		{
			if (_element == null) return;
			if (_element.HasAttribute("Value"))
				_element.SetAttribute("Value", _connectionString.ConnectionString);
			else
				_element.InnerText = _connectionString.ConnectionString;
		}
	}

	/// <summary>
	/// Connection strings of a configuration, in file order, also reachable by their Key.
	/// </summary>
	public class ConnectionStringConfigItemCollection : List<ConnectionStringConfigItem>
	{
		/// <summary>
		/// The first item with the given key, or null.
		/// </summary>
		public ConnectionStringConfigItem this[string key]
		{
			get { return Find(delegate(ConnectionStringConfigItem i) { return i.Key == key; }); }
		}
	}
}
