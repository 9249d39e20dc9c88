using System;
using System.Collections.Specialized;

namespace TELVINIA.Utils.Collections
{
	/// <summary>
	/// Objects stored under string names, in the order they were added; Keys[i] gives the i-th name.
	/// Setting a value under a name that is not there adds it.
	/// </summary>
	[Serializable]
	public class NameObjectCollection : NameObjectCollectionBase
	{
		public NameObjectCollection() : base() { }

		public void Add(string name, object value)
		{
			BaseAdd(name, value);
		}

		public void Remove(string name)
		{
			BaseRemove(name);
		}

		public object this[string name]
		{
			get { return BaseGet(name); }
			set { BaseSet(name, value); }
		}

		public object this[int index]
		{
			get { return BaseGet(index); }
			set { BaseSet(index, value); }
		}

		public string[] AllKeys
		{
			get { return BaseGetAllKeys(); }
		}
	}
}
