using System;
using System.Collections.Generic;

namespace TELVINIA.Utils.Collections
{
	/// <summary>
	/// One name/value pair of a NameStringCollection.
	/// </summary>
	[Serializable]
	public class NameStringItem
	{
		public NameStringItem(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; set; }
		public string Value { get; set; }
	}

	/// <summary>
	/// An ordered list of name/value string pairs (e.g. a source table name and the DataSet table
	/// name it maps to); a name may occur more than once.
	/// </summary>
	[Serializable]
	public class NameStringCollection : List<NameStringItem>
	{
		public void Add(string name, string value)
		{
			Add(new NameStringItem(name, value));
		}
	}
}
