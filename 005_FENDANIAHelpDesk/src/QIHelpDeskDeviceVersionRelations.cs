using System;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk
{
	/// <summary>
	/// Links a device to one of its versions (HelpDeskDeviceVersionRelations); the four keys
	/// together identify the row.
	/// </summary>
	public class QIHelpDeskDeviceVersionRelations : EntityBase, IQIHelpDeskDeviceVersionRelations
	{
		public static string[] EntityProperties
		{
			get { return new string[] { "DeviceIC", "DeviceU", "DeviceVersionIC", "DeviceVersionU" }; }
		}

		public QIHelpDeskDeviceVersionRelations()
		{
			propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{0C5D3B8E-2F41-4B7A-9E16-6A0D5C7E3B21}"); }
		}

		public long DeviceIC
		{
			get { return GetPropertyWithNoCheck<long>("DeviceIC"); }
			set { SetPropertyWithNoCheck("DeviceIC", value); }
		}

		public int DeviceU
		{
			get { return GetPropertyWithNoCheck<int>("DeviceU"); }
			set { SetPropertyWithNoCheck("DeviceU", value); }
		}

		public long DeviceVersionIC
		{
			get { return GetPropertyWithNoCheck<long>("DeviceVersionIC"); }
			set { SetPropertyWithNoCheck("DeviceVersionIC", value); }
		}

		public int DeviceVersionU
		{
			get { return GetPropertyWithNoCheck<int>("DeviceVersionU"); }
			set { SetPropertyWithNoCheck("DeviceVersionU", value); }
		}

		public override bool Equals(IEntity entity)
		{
			IQIHelpDeskDeviceVersionRelations rel = entity as IQIHelpDeskDeviceVersionRelations;
			return rel != null && DeviceIC == rel.DeviceIC && DeviceU == rel.DeviceU
				&& DeviceVersionIC == rel.DeviceVersionIC && DeviceVersionU == rel.DeviceVersionU;
		}

		public override int GetHashCode()
		{
			return DeviceIC.GetHashCode() ^ DeviceU ^ DeviceVersionIC.GetHashCode() ^ DeviceVersionU;
		}
	}
}
