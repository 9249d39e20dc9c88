/*
 * Serves help-desk importance records. With act=rData it returns a page read with Order passed to
 * readData; with act=chData it checks whether the request's filter selects a single record. The
 * filter is the base request condition, optionally narrowed to one ticket type through the
 * ticketType parameter; no organization restriction applies.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Data;
using System.Xml;
using System.Globalization;
using FENDANIA.Portal;

namespace FENDANIA.HelpDesk.Data
{
    public class HelpDeskImportances : FENDANIA.Portal.Data.DataPageBase<IQIHelpDeskImportance>
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if ("rData".Equals(Request["act"]))
            {
                var helpDeskImportances = new List<IQIHelpDeskImportance>();
                var totalRecords = ReadData(Request.Params, helpDeskImportances, this.pageSize, this.pageNumber);
                writeEntitiesToOutput(this.pageSize, this.pageNumber, totalRecords, helpDeskImportances, "Importance", Request.Params["fmt"]);
            }
            if ("chData".Equals(Request["act"]))
            {
                this.checkData();
            }
        }

        #region ReadData
        /// <summary>
        /// Both overloads pass Order to readData, so typed and ArrayList callers read the same
        /// rows.
        /// </summary>
        public int ReadData(NameValueCollection @params, List<IQIHelpDeskImportance> entitiesList, int pSize, int pNumber)
        {
            return this.readData(@params, entitiesList, pSize, pNumber, "Order");
        }

        public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            var helpDeskImportances = new List<IQIHelpDeskImportance>();
            int count = this.readData(@params, helpDeskImportances, pSize, pNumber, "Order");
            entitiesList.Clear(); entitiesList.AddRange(helpDeskImportances);
            return count;
        }
        #endregion ReadData

        /// <summary>
        /// Private, unlike the virtual checkData of the sibling pages, so subclasses cannot replace
        /// it.
        /// </summary>
        private void checkData()
        {
            Condition condition = buildRequestCondition(this.Request.Params);
            IQIHelpDeskImportance[] helpDeskImportances = EntityHelper.GetEntities<IQIHelpDeskImportance>(condition);

            writeXmlToOutput(delegate(System.Xml.XmlTextWriter xtw)
                                 {
                                     // No match writes Importance with text 0 and several write
                                     // the count. Exactly one writes an element with the IC_U key
                                     // (for example 5_1), the field named by ReturnField as Value,
                                     // and text 1.
                                     if (helpDeskImportances == null || helpDeskImportances.Length > 1)
                                         xtw.WriteElementString("Importance", helpDeskImportances == null ? "0" : helpDeskImportances.Length.ToString(CultureInfo.InvariantCulture));
                                     else
                                     {
                                         IQIHelpDeskImportance iQIHelpDeskImportance = helpDeskImportances[0];

                                         xtw.WriteStartElement("Importance");
                                         xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", iQIHelpDeskImportance.IC, iQIHelpDeskImportance.U));
                                         xtw.WriteAttributeString("Value", iQIHelpDeskImportance[this.Request["ReturnField"]].ToString());

                                         xtw.WriteString("1");
                                         xtw.WriteEndElement();
                                     }

                                 });
        }

        protected override Condition buildRequestCondition(NameValueCollection @params)
        {
            Condition condition = base.buildRequestCondition(@params);

            // ticketType must be an integer when present; ticketType=2 adds TicketType = 2 with
            // AND to the base condition. An absent or empty value leaves the condition as the base
            // built it.
            string state = @params["ticketType"];
            if (!string.IsNullOrEmpty(state))
            {
                condition = condition.And("TicketType", int.Parse(state), ComparsionOperator.Equal);
            }

            return condition;
        }
    }
}
