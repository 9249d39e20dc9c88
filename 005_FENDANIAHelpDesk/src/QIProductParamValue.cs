using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// One of the values offered for a product parameter. Stored in ProductParamValues.
	/// </summary>
	public class QIProductParamValue : QIEntityBase<QIProductParamValue>, IQIProductParamValue
	{
		/// <summary>
		/// Columns of the entity besides IC, U and LastUpdate; a new array on every read.
		/// </summary>
		public static string[] EntityProperties
		{
			get
			{
				return new string[]
				{
					"ProductParamIC",
					"ProductParamU",
					"ValueName"
				};
			}
		}

		public QIProductParamValue()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{90546409-3759-4410-848A-B9933E9D2FE7}"); }
		}

		public long ProductParamIC
		{
			get { return GetPropertyWithNoCheck<long>("ProductParamIC"); }
			set { SetPropertyWithNoCheck("ProductParamIC", value); }
		}

		public int ProductParamU
		{
			get { return GetPropertyWithNoCheck<int>("ProductParamU"); }
			set { SetPropertyWithNoCheck("ProductParamU", value); }
		}

		public string ValueName
		{
			get { return GetPropertyWithNoCheck<string>("ValueName"); }
			set { SetPropertyWithNoCheck("ValueName", value); }
		}
	}
}
