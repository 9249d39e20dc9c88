/*
 * Extends the Organization entity with currency, discount, shipping, payment, dealer, parent and
 * country fields, each read or written by property name through the base no-check accessors. The
 * static EntityProperties list is the base list plus these names, minus HouseNumber. The instance
 * property list and the SQL factory's initialisation both use it. Two organizations are equal when
 * their IC and U values match.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using TELVINIA.Utils;
using TELVINIA.Utils.Reflection;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Data;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Implements IOrganization interface 
	/// </summary>
	public class QIOrganization
		: Organization, IQIOrganization
	{
		/// <summary>
		/// Built on the first access to EntityProperties and reused by every instance afterwards.
		/// </summary>
		private static string[] _propCache = null;
		public static new string[] EntityProperties
		{
			get
			{
				if (_propCache == null)
				{
					// Order is kept, base names first and the added ones after. HouseNumber is
					// removed last, so it is absent even when the base list contains it.
					List<string> properties = new List<string>(Organization.EntityProperties);
					properties.AddRange(new string[] {
						"Currency", "IndDiscountPctBasic", "IndDiscountPctDealer", "IndDiscountPctPromotion", "IndDiscountPctOrgFixed", "IndDiscountPctOrgPromotion", 
						"IndDiscountPctSetItem", "ShippingAddressIC", "ShippingAddressU", "DealerCategoryIC", "DealerCategoryU", "NoVATClaim", 
						"PricesStated", "PreferredShipmentMethodIC", "PreferredShipmentMethodU", "PreferredPaymentMethodIC", "PreferredPaymentMethodU", "TaxNumber", 
						"ParentOrganizationIC", "ParentOrganizationU", "CountryIC", "CountryU"});

					properties.Remove("HouseNumber");

					_propCache = properties.ToArray();
				}
				return _propCache;
			}
		}

		/// <summary>
		/// The same identifier is returned by ObjectUID for every instance of this type.
		/// </summary>
		private readonly Guid _objectUID = new Guid("{A2AD4601-A061-4e6b-971A-285D7718DA66}");

		public QIOrganization()
		{
			initialize();
		}

		/// <summary>
		/// Replaces the inherited property list with this type's list plus the FENDANIA common
		/// properties; the order is base, added, then common.
		/// </summary>
		private void initialize()
		{
			this.propertiesList.Clear();
			this.propertiesList.AddRange(EntityProperties);
			this.propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return _objectUID; }
		}

		/// <summary>
		/// Declared with new, so it hides the base IC; a call through a base-typed reference
		/// reaches the base member instead.
		/// </summary>
		public new Int64 IC
		{
			get { return GetPropertyWithNoCheck<Int64>("IC"); }
			set { SetPropertyWithNoCheck("IC", value); }
		}

		public new Int32 U
		{
			get { return GetPropertyWithNoCheck<Int32>("U"); }
			set { SetPropertyWithNoCheck("U", value); }
		}

		public new DateTime LastUpdate
		{
			get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
			set { SetPropertyWithNoCheck("LastUpdate", value); }
		}

		/// <summary>
		/// Read-only. In this type only IC, U, LastUpdate and the shipping address, shipment method
		/// and payment method pairs have setters.
		/// </summary>
		public string Currency
		{
			get { return GetPropertyWithNoCheck<string>("Currency"); }
		}

		public decimal IndDiscountPctBasic
		{
			get { return GetPropertyWithNoCheck<decimal>("IndDiscountPctBasic"); }
		}

		public decimal IndDiscountPctDealer
		{
			get { return GetPropertyWithNoCheck<decimal>("IndDiscountPctDealer"); }
		}

		public decimal IndDiscountPctPromotion
		{
			get { return GetPropertyWithNoCheck<decimal>("IndDiscountPctPromotion"); }
		}

		public decimal IndDiscountPctOrgFixed
		{
			get { return GetPropertyWithNoCheck<decimal>("IndDiscountPctOrgFixed"); }
		}

		public decimal IndDiscountPctOrgPromotion
		{
			get { return GetPropertyWithNoCheck<decimal>("IndDiscountPctOrgPromotion"); }
		}

		public decimal IndDiscountPctSetItem
		{
			get { return GetPropertyWithNoCheck<decimal>("IndDiscountPctSetItem"); }
		}

		public Int64 ShippingAddressIC
		{
			get { return GetPropertyWithNoCheck<Int64>("ShippingAddressIC"); }
			set { SetPropertyWithNoCheck("ShippingAddressIC", value); }
		}

		public Int32 ShippingAddressU
		{
			get { return GetPropertyWithNoCheck<Int32>("ShippingAddressU"); }
			set { SetPropertyWithNoCheck("ShippingAddressU", value); }
		}

		public Int64 DealerCategoryIC
		{
			get { return GetPropertyWithNoCheck<Int64>("DealerCategoryIC"); }
		}

		public Int32 DealerCategoryU
		{
			get { return GetPropertyWithNoCheck<Int32>("DealerCategoryU"); }
		}

		public Int32 NoVATClaim
		{
			get { return GetPropertyWithNoCheck<Int32>("NoVATClaim"); }
		}

		public Int32 PricesStated
		{
			get { return GetPropertyWithNoCheck<Int32>("PricesStated"); }
		}

		public Int64 PreferredShipmentMethodIC
		{
			get { return GetPropertyWithNoCheck<Int64>("PreferredShipmentMethodIC"); }
			set { SetPropertyWithNoCheck("PreferredShipmentMethodIC", value); }
		}

		public Int32 PreferredShipmentMethodU
		{
			get { return GetPropertyWithNoCheck<Int32>("PreferredShipmentMethodU"); }
			set { SetPropertyWithNoCheck("PreferredShipmentMethodU", value); }
		}

		public Int64 PreferredPaymentMethodIC
		{
			get { return GetPropertyWithNoCheck<Int64>("PreferredPaymentMethodIC"); }
			set { SetPropertyWithNoCheck("PreferredPaymentMethodIC", value); }
		}

		public Int32 PreferredPaymentMethodU
		{
			get { return GetPropertyWithNoCheck<Int32>("PreferredPaymentMethodU"); }
			set { SetPropertyWithNoCheck("PreferredPaymentMethodU", value); }
		}

		public string TaxNumber
		{
			get { return GetPropertyWithNoCheck<string>("TaxNumber"); }
		}

		public Int64 ParentOrganizationIC
		{
			get { return GetPropertyWithNoCheck<Int64>("ParentOrganizationIC"); }
		}

		public Int32 ParentOrganizationU
		{
			get { return GetPropertyWithNoCheck<Int32>("ParentOrganizationU"); }
		}

		public Int64 CountryIC
		{
			get => GetPropertyWithNoCheck<Int64>("CountryIC");
		}

		public Int32 CountryU
		{
			get => GetPropertyWithNoCheck<Int32>("CountryU");
		}

		/// <summary>
		/// Identity is the IC and U pair; no other property is compared.
		/// </summary>
		public Boolean Equals(Int64 ic, Int32 u)
		{
			return this.IC.Equals(ic) && this.U.Equals(u);
		}

		public Boolean Equals(IQIOrganization organization)
		{
			if (organization == null)
				return false;
			return Equals(organization.IC, organization.U);
		}

		public Boolean Equals(QIOrganization organization)
		{
			if (organization == null)
				return false;
			return Equals(organization.IC, organization.U);
		}

		/// <summary>
		/// Any IQIOrganization is compared by IC and U; every other object goes to the base rule.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is IQIOrganization)
				return this.Equals(obj as IQIOrganization);
			else
				return base.Equals(obj);
		}

		#region ICloneable Members

		/// <summary>
		/// Creates a fresh instance, whose constructor rebuilds the property list, then lets
		/// CloneTo copy the values into it.
		/// </summary>
		public override object Clone()
		{
			QIOrganization copy = new QIOrganization();
			this.CloneTo(copy);
			return copy;
		}

		#endregion ICloneable Members		
	}
}
