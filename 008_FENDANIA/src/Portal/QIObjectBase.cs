using System.Data.SqlClient;
using TELVINIA.Utils;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	/// 	Class QIObjectBase is a base class for all FENDANIA objects.
	/// 	Currently it has IC and U properties.
	/// </summary>
	public class QIObjectBase : IQIObjectBase
	{
		#region Private members

		private long _ic;
		private int _u;

		#endregion Private members

		#region Constructors

		public QIObjectBase(long ic, int u)
		{
			_ic = ic;
			_u = u;
		}


		#endregion Constructor

		#region IQIObjectBase Members

		public long IC
		{
			get { return _ic; }
			set { _ic = value; }
		}

		public int U
		{
			get { return _u; }
			set { _u = value; }
		}

		public bool Equals(long ic, int u)
		{
			return _ic == ic && _u == u;
		}

		#endregion
	}
}
