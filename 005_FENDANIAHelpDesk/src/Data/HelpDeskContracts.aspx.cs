/*
 * Serves help-desk contract data for a page request. With act=rData it returns one page of
 * contracts; with act=chData it checks whether the request's filter picks out a single contract.
 * Both paths filter through buildRequestCondition, which narrows the base filter to the current
 * user's organization through CreateOrganizationCondition. That filter widens to child
 * organizations when the user holds the ChildOrganizationContract right. The two ReadData
 * overloads share readData with the same column name, so typed and ArrayList callers get the same
 * rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;

namespace FENDANIA.HelpDesk.Data
{
    public class HelpDeskContracts : HelpDeskDataPageBase<IQIHelpDeskContract>
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The two act checks are independent ifs; an act value other than rData or chData
            // makes this method write nothing.
            if ("rData".Equals(Request["act"]))
            {
                var helpDeskContracts = new List<IQIHelpDeskContract>();
                var totalRecords = ReadData(Request.Params, helpDeskContracts, this.pageSize, this.pageNumber);
                writeEntitiesToOutput(this.pageSize, this.pageNumber, totalRecords, helpDeskContracts, "Contract", Request.Params["fmt"]);
            }
            if ("chData".Equals(Request["act"]))
            {
                this.checkData();
            }
        }

        #region ReadData
        public int ReadData(NameValueCollection @params, List<IQIHelpDeskContract> entitiesList, int pSize, int pNumber)
        {
            return this.readData(@params, entitiesList, pSize, pNumber, "ContractNumber");
        }

        public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            var helpDeskContracts = new List<IQIHelpDeskContract>();
            var count = this.readData(@params, helpDeskContracts, pSize, pNumber, "ContractNumber");
            // Clears first so the caller's list holds only this page's contracts, in the order
            // readData produced them.
            entitiesList.Clear(); entitiesList.AddRange(helpDeskContracts);
            return count;
        }
        #endregion ReadData

        protected virtual void checkData()
        {
            // A user with OrganizationIC 0 gets no XML written at all, not even the zero-count
            // answer of the other branch.
            var user = PortalController.GetUser() as IQIUser;
            if (user.OrganizationIC != 0)
            {
                Condition condition = buildRequestCondition(this.Request.Params);
                IQIHelpDeskContract[] helpDeskContracts = EntityHelper.GetEntities<IQIHelpDeskContract>(condition);

                writeXmlToOutput(delegate (System.Xml.XmlTextWriter xtw)
                {
                    // Answer rules: no match writes Contract with text 0, and several matches
                    // write the count (4 matches give 4). Exactly one match writes the contract's
                    // key and requested field with text 1.
                    if (helpDeskContracts == null || helpDeskContracts.Length > 1)
                        xtw.WriteElementString("Contract", helpDeskContracts == null ? "0" : helpDeskContracts.Length.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    else
                    {
                        IQIHelpDeskContract iQIHelpDeskContract = helpDeskContracts[0];

                        xtw.WriteStartElement("Contract");
                        // The key is IC and U joined by an underscore, so IC 42 and U 3 give 42_3;
                        // the field named by the ReturnField request parameter is read through the
                        // entity indexer.
                        xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", iQIHelpDeskContract.IC, iQIHelpDeskContract.U));
                        xtw.WriteAttributeString("Value", iQIHelpDeskContract[this.Request["ReturnField"]].ToString());

                        xtw.WriteString("1");
                        xtw.WriteEndElement();
                    }
                });
            }
        }

        protected override Condition buildRequestCondition(NameValueCollection @params)
		{
            Condition condition = base.buildRequestCondition(@params);

            return CreateOrganizationCondition(condition, "ChildOrganizationContract");
        }
    }
}
