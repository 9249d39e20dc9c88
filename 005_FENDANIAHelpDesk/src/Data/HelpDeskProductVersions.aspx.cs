/*
 * Serves help-desk product version data with no organization restriction. With act=rData it
 * returns a page of versions; with act=chData it checks whether the filter identifies one version.
 * buildRequestCondition adds an optional product filter from productID to the base condition, and
 * both paths use it. The check path retries without itemID when nothing was found. On several hits
 * it accepts one only when exactly one version's searchField value equals searchString.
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
    public class HelpDeskProductVersions : FENDANIA.Portal.Data.DataPageBase<IQIHelpDeskProductVersion>
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if ("rData".Equals(Request["act"]))
            {
                var helpDeskProductVersions = new List<IQIHelpDeskProductVersion>();
                var totalRecords = ReadData(Request.Params, helpDeskProductVersions, this.pageSize, this.pageNumber);
                writeEntitiesToOutput(this.pageSize, this.pageNumber, totalRecords, helpDeskProductVersions, "ProductVersion", Request.Params["fmt"]);
            }
            if ("chData".Equals(Request["act"]))
            {
                this.checkData();
            }
        }

        #region ReadData
        /// <summary>
        /// Both overloads pass Version to readData, so typed and ArrayList callers read the same
        /// rows.
        /// </summary>
        public int ReadData(NameValueCollection @params, List<IQIHelpDeskProductVersion> entitiesList, int pSize, int pNumber)
        {
            return this.readData(@params, entitiesList, pSize, pNumber, "Version");
        }

        public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            var helpDeskProductVersions = new List<IQIHelpDeskProductVersion>();
            var count = this.readData(@params, helpDeskProductVersions, pSize, pNumber, "Version");
            entitiesList.Clear(); entitiesList.AddRange(helpDeskProductVersions);
            return count;
        }
        #endregion ReadData

        protected override Condition buildRequestCondition(NameValueCollection @params)
        {
            Condition condition = base.buildRequestCondition(@params);
            string productID = @params["productID"];
            if (!string.IsNullOrEmpty(productID))
            {
                long productIC; int productU;
                // productID is IC and U joined by an underscore; 9_2 adds ProductIC 9 AND ProductU
                // 2.
                PortalUtils.SplitICU(productID, out productIC, out productU);
                condition = PortalUtils.AddICUCondition(condition, "ProductIC", "ProductU", productIC, productU, LogicalOperator.And);
            }
            return condition;
        }

        protected virtual void checkData()
        {
            Condition condition = buildRequestCondition(this.Request.Params);
            IQIHelpDeskProductVersion[] helpDeskProductVersions = EntityHelper.GetEntities<IQIHelpDeskProductVersion>(condition);
            //in case it's called from edit grid (like Version fmt)
            if (helpDeskProductVersions == null && !string.IsNullOrEmpty(Request.Params["itemID"]))
            {
                // Request.Params is copied so itemID can be removed; the second query uses every
                // other parameter unchanged.
                NameValueCollection reqParams = new NameValueCollection(Request.Params);
                reqParams.Remove("itemID");
                condition = buildRequestCondition(reqParams);
                helpDeskProductVersions = EntityHelper.GetEntities<IQIHelpDeskProductVersion>(condition);
            }

            writeXmlToOutput(delegate (System.Xml.XmlTextWriter xtw)
            {
                IQIHelpDeskProductVersion iQIHelpDeskProductVersion = null;
                if (helpDeskProductVersions == null)
                    xtw.WriteElementString("ProductVersion", "0");
                else if (helpDeskProductVersions.Length > 1)
                {
                    // Example: four versions, searchField Version and searchString 2.0. A single
                    // version whose value equals 2.0 (ignoring case) is written, while zero or
                    // several equal values write the total 4.
                    int matched = 0;
                    string searchField = this.Request["searchField"];
                    string searchString = this.Request["searchString"];

                    for (int i = 0; i < helpDeskProductVersions.Length; i++)
                    {

                        IQIHelpDeskProductVersion helpDeskProduct = helpDeskProductVersions[i];
                        object value = EntityHelper.GetEntityProperty(helpDeskProduct, searchField);
                        // Null and DBNull field values are skipped; searchString is compared with
                        // the ToString text of the value.
                        if (value != null && !(value is DBNull) && searchString.Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                        {
                            if (matched == 0)
                                iQIHelpDeskProductVersion = helpDeskProduct;
                            matched++;
                        }
                    }
                    if (matched != 1)
                    {
                        xtw.WriteElementString("ProductVersion", helpDeskProductVersions.Length.ToString(CultureInfo.InvariantCulture));
                        iQIHelpDeskProductVersion = null;
                    }
                } else
                    iQIHelpDeskProductVersion = helpDeskProductVersions[0];

                // Set from the single-row branch or from a unique match; writes the IC_U key, the
                // ReturnField value and text 1.
                if (iQIHelpDeskProductVersion != null)
                {
                    xtw.WriteStartElement("ProductVersion");
                    xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", iQIHelpDeskProductVersion.IC, iQIHelpDeskProductVersion.U));
                    xtw.WriteAttributeString("Value", iQIHelpDeskProductVersion[this.Request["ReturnField"]].ToString());
                    xtw.WriteString("1");
                    xtw.WriteEndElement();
                }
            });
        }
    }
}
