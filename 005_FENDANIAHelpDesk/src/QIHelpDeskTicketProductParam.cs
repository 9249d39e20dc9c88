using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Value of a product parameter given on a ticket (HelpDeskTicketProductParams): the chosen
	/// value ValueIC/U or the text Value. ProductParamName, ProductParamDataType and
	/// ProductParamValueName are read from the parameter and value tables its factory joins
	/// (stored as "params.*" and "vals.*") and are not saved.
	/// </summary>
	public class QIHelpDeskTicketProductParam : EntityBase, IQIHelpDeskTicketProductParam
	{
		private static readonly string[] _joinedProperties = { "ProductParamName", "ProductParamDataType", "ProductParamValueName" };

		public static string[] EntityProperties
		{
			get
			{
				return new string[] { "TicketIC", "TicketU", "ProductParamIC", "ProductParamU", "ValueIC", "ValueU", "Value",
					"ProductParamName", "ProductParamDataType", "ProductParamValueName" };
			}
		}

		public QIHelpDeskTicketProductParam()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{5E2B7C94-1D8A-4F36-B0C5-93A7E1F4D268}"); }
		}

		public long TicketIC
		{
			get { return GetPropertyWithNoCheck<long>("TicketIC"); }
			set { SetPropertyWithNoCheck("TicketIC", value); }
		}

		public int TicketU
		{
			get { return GetPropertyWithNoCheck<int>("TicketU"); }
			set { SetPropertyWithNoCheck("TicketU", value); }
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

		public long ValueIC
		{
			get { return GetPropertyWithNoCheck<long>("ValueIC"); }
			set { SetPropertyWithNoCheck("ValueIC", value); }
		}

		public int ValueU
		{
			get { return GetPropertyWithNoCheck<int>("ValueU"); }
			set { SetPropertyWithNoCheck("ValueU", value); }
		}

		public string Value
		{
			get { return GetPropertyWithNoCheck<string>("Value"); }
			set { SetPropertyWithNoCheck("Value", value); }
		}

		public string ProductParamName
		{
			get { return GetPropertyWithNoCheck<string>("ProductParamName"); }
		}

		public int ProductParamDataType
		{
			get { return GetPropertyWithNoCheck<int>("ProductParamDataType"); }
		}

		public string ProductParamValueName
		{
			get { return GetPropertyWithNoCheck<string>("ProductParamValueName"); }
		}

		/// <summary>
		/// The joined values come as "params.ProductParamName", "params.ProductParamDataType" and
		/// "vals.ProductParamValueName"; they are read under their names without the alias.
		/// </summary>
		protected override object GetPropertyWithNoCheck(string propertyName)
		{
			if (propertyName == "ProductParamValueName")
				return base.GetPropertyWithNoCheck("vals." + propertyName);
			if (Array.IndexOf(_joinedProperties, propertyName) > -1)
				return base.GetPropertyWithNoCheck("params." + propertyName);
			return base.GetPropertyWithNoCheck(propertyName);
		}

		protected override string[] persistablePropertyNames
		{
			get { return Array.FindAll(EntityProperties, n => Array.IndexOf(_joinedProperties, n) < 0); }
		}

		/// <summary>
		/// A ticket holds one value per product parameter.
		/// </summary>
		public override bool Equals(IEntity entity)
		{
			IQIHelpDeskTicketProductParam param = entity as IQIHelpDeskTicketProductParam;
			return param != null && TicketIC == param.TicketIC && TicketU == param.TicketU
				&& ProductParamIC == param.ProductParamIC && ProductParamU == param.ProductParamU;
		}

		public override int GetHashCode()
		{
			return TicketIC.GetHashCode() ^ TicketU ^ ProductParamIC.GetHashCode() ^ ProductParamU;
		}
	}
}
