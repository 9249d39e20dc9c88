/*
 * Serves help-desk device version data. With act=rData it returns a page of versions, optionally
 * limited to one device through the deviceID parameter. With act=chData it checks whether the
 * filter identifies a single version. No organization filter applies here; the base condition plus
 * the device filter is all that narrows the query. The check path retries without itemID when
 * nothing was found, and on several hits it tries to settle on one through an exact match of
 * searchField against searchString.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Data;
using System.Xml;
using System.Globalization;

namespace FENDANIA.HelpDesk.Data
{
	public class HelpDeskDeviceVersions : FENDANIA.Portal.Data.DataPageBase<IQIHelpDeskDeviceVersion>
	{
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if ("rData".Equals(Request["act"]))
			{
				List<IQIHelpDeskDeviceVersion> helpDeskDeviceVersions = new List<IQIHelpDeskDeviceVersion>();
				// Request.Params is read-only, so a copy is made before the sort column is
				// rewritten; a sidx of DeviceVersion in any letter case becomes Version.
				NameValueCollection reqParams = new NameValueCollection(Request.Params);
				string sortColumn = reqParams["sidx"];
				if ("DeviceVersion".Equals(sortColumn, StringComparison.InvariantCultureIgnoreCase))
					reqParams["sidx"] = "Version"; //override sort to make sure objects will be sorted by Version      

				int totalRecords = ReadData(reqParams, helpDeskDeviceVersions, this.pageSize, this.pageNumber);
				writeEntitiesToOutput(this.pageSize, this.pageNumber, totalRecords, helpDeskDeviceVersions, "DeviceVersion", reqParams["fmt"]);
			}
			if ("chData".Equals(Request["act"]))
			{
				checkData();
			}
		}

		#region ReadData
		/// <summary>
		/// Both overloads pass Version to readData, so typed and ArrayList callers read the same
		/// rows.
		/// </summary>
		public int ReadData(NameValueCollection @params, List<IQIHelpDeskDeviceVersion> entitiesList, int pSize, int pNumber)
		{
			return readData(@params, entitiesList, pSize, pNumber, "Version");
		}

		public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
		{
			List<IQIHelpDeskDeviceVersion> helpDeskDeviceVersions = new List<IQIHelpDeskDeviceVersion>();
			int count = readData(@params, helpDeskDeviceVersions, pSize, pNumber, "Version");
			entitiesList.Clear(); entitiesList.AddRange(helpDeskDeviceVersions);
			return count;
		}
		#endregion ReadData

		protected override Condition buildRequestCondition(NameValueCollection @params)
		{
			Condition condition = base.buildRequestCondition(@params);
			string deviceID = @params["deviceID"];
			if (!string.IsNullOrEmpty(deviceID))
			{
				long deviceIC; int deviceU;
				// deviceID carries IC and U joined by an underscore; 15_2 filters on DeviceIC 15
				// AND DeviceU 2.
				PortalUtils.SplitICU(deviceID, out deviceIC, out deviceU);
				condition = PortalUtils.AddICUCondition(condition, "DeviceIC", "DeviceU", deviceIC, deviceU, LogicalOperator.And);
			}

			return condition;
		}

		protected virtual void checkData()
		{
			Condition condition = buildRequestCondition(this.Request.Params);
			IQIHelpDeskDeviceVersion[] helpDeskDeviceVersions = EntityHelper.GetEntities<IQIHelpDeskDeviceVersion>(condition);
			//in case it's called from edit grid (like Version fmt)
			if (helpDeskDeviceVersions == null && !string.IsNullOrEmpty(Request.Params["itemID"]))
			{
				// A copy is needed to drop itemID; the query is rebuilt from the same parameters
				// minus that one.
				NameValueCollection reqParams = new NameValueCollection(Request.Params);
				reqParams.Remove("itemID");
				condition = buildRequestCondition(reqParams);
				helpDeskDeviceVersions = EntityHelper.GetEntities<IQIHelpDeskDeviceVersion>(condition);
			}

			writeXmlToOutput(delegate (System.Xml.XmlTextWriter xtw)
			{
				IQIHelpDeskDeviceVersion iQIHelpDeskDeviceVersion = null;

				if (helpDeskDeviceVersions == null)
					xtw.WriteElementString("DeviceVersion", "0");
				else if (helpDeskDeviceVersions.Length > 1)
				{
					int matched = 0;
					string searchField = this.Request["searchField"];
					string searchString = this.Request["searchString"];

					// The comparison is exact and ignores case; entity values that are null or
					// DBNull never match. Example: three versions and searchString 1.2, where one
					// version has the value 1.2, writes that version. Two matches or none write
					// the total count 3.
					for (int i = 0; i < helpDeskDeviceVersions.Length; i++)
					{
						IQIHelpDeskDeviceVersion helpDeskDeviceVersion = helpDeskDeviceVersions[i];
						object value = EntityHelper.GetEntityProperty(helpDeskDeviceVersion, searchField);
						if (value != null && !(value is DBNull) && searchString.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
						{
							if (matched == 0)
								iQIHelpDeskDeviceVersion = helpDeskDeviceVersion;
							matched++;
						}
					}
					// Anything but exactly one match writes the total row count, not the match
					// count, and clears the chosen version.
					if (matched != 1)
					{
						xtw.WriteElementString("DeviceVersion", helpDeskDeviceVersions.Length.ToString(CultureInfo.InvariantCulture));
						iQIHelpDeskDeviceVersion = null;
					}

				} else
					iQIHelpDeskDeviceVersion = helpDeskDeviceVersions[0];

				// Reached with one version from either the single-row branch or the unique-match
				// branch; writes its IC_U key, the ReturnField value and text 1.
				if (iQIHelpDeskDeviceVersion != null)
				{
					xtw.WriteStartElement("DeviceVersion");
					xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", iQIHelpDeskDeviceVersion.IC, iQIHelpDeskDeviceVersion.U));
					xtw.WriteAttributeString("Value", iQIHelpDeskDeviceVersion[this.Request["ReturnField"]].ToString());
					xtw.WriteString("1");
					xtw.WriteEndElement();
				}

			});
		}
	}
}
