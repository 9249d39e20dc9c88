/*
 * A serializable search result entity whose Clone creates a new SearchResult and copies its state
 * across with CloneTo.
 */
using System;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Base Serch entity.
	/// </summary>
	[Serializable]
	public class SearchResult : EntityBase
	{
		#region ICloneable Members

		public override object Clone()
		{
			SearchResult clone = new SearchResult();
			CloneTo(clone);
			return clone;
		}

		#endregion
	}
}
