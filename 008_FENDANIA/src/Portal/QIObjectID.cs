/*
 * Identifies an object by an IC/U number pair, parsed from or written as text such as '12,3';
 * ToString uses a comma, so its output parses back to an equal ID.
 */
using System;

namespace FENDANIA.Portal
{
	public class QIObjectID
	{
		public long IC;
		public int U;

		public QIObjectID(long ic, int u)
		{
			IC = ic; U = u;
		}

		public QIObjectID(string id)
		{
			// A comma takes precedence over '_', and spaces are trimmed, so '12 _ 3' gives IC 12,
			// U 3; text with neither separator makes Substring throw.
			int idx = id.IndexOf(',');
			if (idx == -1) idx = id.IndexOf('_');
			IC = Int64.Parse(id.Substring(0, idx).Trim());
			U = int.Parse(id.Substring(idx + 1).Trim());
		}

		public bool Equals(long ic, int u)
		{
			return IC == ic && U == u;
		}

		public bool Equals(QIObjectID objectId)
		{
			return IC == objectId.IC && U == objectId.U;
		}

		public bool Equals(string id)
		{
			if (string.IsNullOrEmpty(id)) return false;
			int idx = id.IndexOf(',');
			if (idx == -1) idx = id.IndexOf('_');
			long ic = Int64.Parse(id.Substring(0, idx).Trim());
			int u = int.Parse(id.Substring(idx + 1).Trim());
			return IC == ic && U == u;
		}

		public override string ToString()
		{
			return ToString(',');
		}
		public string ToString(char separator)
		{
			return string.Format("{0}{1}{2}", IC, separator, U);
		}

	}
}
