/*
 * Entity for a help-desk device version: besides the inherited key and timestamp columns it
 * carries one Version property, stored by name through the base property accessors.
 */
using System;
using FENDANIA.Portal;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;

namespace FENDANIA.HelpDesk
{
	public class QIHelpDeskDeviceVersion : QIEntityBase<QIHelpDeskDeviceVersion>, IQIHelpDeskDeviceVersion
	{
		public static string[] EntityProperties
		{
			get
			{
				return new string[] 
				{
					"IC",
					"U",
					"LastUpdate",
					// Properties
					"Version"
				};
			}
		}

		public QIHelpDeskDeviceVersion()
		  : base()
		{
			initialize();
		}

		private void initialize()
		{
			// Replaces the base property list with EntityProperties, whose names must match the
			// names used by the accessors below.
			this.propertiesList.Clear();
			this.propertiesList.AddRange(EntityProperties);
		}

		public override Guid ObjectUID
		{
			get { return new Guid("{719A9AEF-81C7-42B7-A13A-D42316247B87}"); }
		}

		public String Version
		{
			get { return GetPropertyWithNoCheck<string>("Version"); }
			set { SetPropertyWithNoCheck("Version", value); }
		}
	}
}
