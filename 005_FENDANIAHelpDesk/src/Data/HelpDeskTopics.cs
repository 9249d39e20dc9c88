/*
 * Serves help desk topics sorted by TopicName. The rData action writes one page of topics, and the
 * chData action reports how many topics match the request condition.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Web;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Extensions;
using FENDANIA.Portal;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;

namespace FENDANIA.HelpDesk.Data
{
	public class HelpDeskTopics : DataPageBase<IQIHelpDeskTopic>
	{
		#region overrides

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if ("rData".Equals(Request["act"]))
			{
				var entities = new List<IQIHelpDeskTopic>();
				var count = ReadData(Request.Params, entities, pageSize, pageNumber);
				writeEntitiesToOutput(pageSize, pageNumber, count, entities, "Topic", Request.Params["fmt"]);
			}

            if ("chData".Equals(Request["act"]))
            {
                CheckData();
            }
		}

        public int ReadData(NameValueCollection @params, List<IQIHelpDeskTopic> entitiesList, int pSize, int pNumber)
		{
			return readData(@params, entitiesList, pSize, pNumber, "TopicName");
		}

		/// <summary>
		/// Writes Topic as 0 when nothing matches and as the match count when several match. For
		/// exactly one match, it writes a Topic element with an ICU attribute (IC_U), a Value
		/// attribute and the text 1.
		/// </summary>
		protected virtual void CheckData()
		{
			var condition = buildRequestCondition(Request.Params);
			var entities = EntityHelper.GetEntities<IQIHelpDeskTopic>(condition);

			writeXmlToOutput(xtw =>
			{
				IQIHelpDeskTopic e = null;
				if (entities == null || entities.Length == 0)
				{
					xtw.WriteElementString("Topic", "0");
				}
				else if (entities.Length > 1)
				{
					switch (entities.Length)
					{
						case 1:
							break;
						default:
							xtw.WriteElementString("Topic", entities.Length.ToString(CultureInfo.InvariantCulture));
							break;
					}
				}
				else
					e = entities[0];

				if (e != null)
				{
					xtw.WriteStartElement("Topic");
					xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", e.IC, e.U));
					// Value is read from the topic field named by the ReturnField request
					// parameter.
					xtw.WriteAttributeString("Value", e[Request["ReturnField"]].ToString());
					xtw.WriteString("1");
					xtw.WriteEndElement();
				}
			});
		}

		/// <summary>
		/// Non-generic overload. It clears entitiesList, copies every topic read into it, and
		/// returns the count from readData.
		/// </summary>
		public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
		{
			var list = new List<IQIHelpDeskTopic>();
			var count = readData(@params, list, pSize, pNumber, "TopicName");

			entitiesList.Clear();
			entitiesList.AddRange(list);

			return count;
		}
		#endregion overrides
	}
}
