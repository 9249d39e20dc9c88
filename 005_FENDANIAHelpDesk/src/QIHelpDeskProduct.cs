using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Product a ticket or device refers to; ProductType 1 is a product that has devices. Stored in HelpDeskProducts.
	/// </summary>
	public class QIHelpDeskProduct : QIEntityBase<QIHelpDeskProduct>, IQIHelpDeskProduct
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
					"ProductName",
					"ProductType"
				};
			}
		}

		public QIHelpDeskProduct()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{BC67D4EE-A688-4A0F-9AC5-8568E44DE0DE}"); }
		}

		public string ProductName
		{
			get { return GetPropertyWithNoCheck<string>("ProductName"); }
			set { SetPropertyWithNoCheck("ProductName", value); }
		}

		public int ProductType
		{
			get { return GetPropertyWithNoCheck<int>("ProductType"); }
			set { SetPropertyWithNoCheck("ProductType", value); }
		}
	}
}
