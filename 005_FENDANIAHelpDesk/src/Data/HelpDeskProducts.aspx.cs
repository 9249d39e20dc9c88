/*
 * Serves help-desk product data. With act=rData it returns a page of products read with
 * ProductName passed to readData. With act=chData, handled inline in OnLoad, it reports whether
 * the request's filter selects one product. buildRequestCondition only forwards to the base, so
 * the filter is the base request condition with no organization or product restriction.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using FENDANIA.Portal;
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using System.Xml;
using System.Globalization;

namespace FENDANIA.HelpDesk.Data
{
    public class HelpDeskProducts : FENDANIA.Portal.Data.DataPageBase<IQIHelpDeskProduct>
    {
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if ("rData".Equals(Request["act"]))
            {
                var helpDeskProducts = new List<IQIHelpDeskProduct>();
                var totalRecords = ReadData(Request.Params, helpDeskProducts, this.pageSize, this.pageNumber);
                writeEntitiesToOutput(this.pageSize, this.pageNumber, totalRecords, helpDeskProducts, "Product", Request.Params["fmt"]);
            }
            if ("chData".Equals(Request["act"]))
            {
                Condition condition = buildRequestCondition(this.Request.Params);
                IQIHelpDeskProduct[] helpDeskProducts = EntityHelper.GetEntities<IQIHelpDeskProduct>(condition);
                writeXmlToOutput(delegate(System.Xml.XmlTextWriter xtw)
                                     {
                                         IQIHelpDeskProduct iQIHelpDeskProduct = null;
                                         // No match writes Product with text 0; several matches
                                         // write their count without trying to narrow them by a
                                         // search field.
                                         if (helpDeskProducts == null)
                                             xtw.WriteElementString("Product", "0");
                                         else if (helpDeskProducts.Length > 1)
                                         {
                                             // In this branch the count is above one, so the count
                                             // element is written and iQIHelpDeskProduct stays
                                             // null.
                                             int matched = helpDeskProducts.Length;
                                             if (matched != 1)
                                                 xtw.WriteElementString("Product", helpDeskProducts.Length.ToString(CultureInfo.InvariantCulture));
                                         } else
                                             iQIHelpDeskProduct = helpDeskProducts[0];
                                         // Only the single-row case reaches here; the element
                                         // carries the IC_U key (for example 12_1), the
                                         // ReturnField value and text 1.
                                         if (iQIHelpDeskProduct != null)
                                         {
                                             xtw.WriteStartElement("Product");
                                             xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", iQIHelpDeskProduct.IC, iQIHelpDeskProduct.U));
                                             xtw.WriteAttributeString("Value", iQIHelpDeskProduct[this.Request["ReturnField"]].ToString());

                                             xtw.WriteString("1");
                                             xtw.WriteEndElement();
                                         }

                                     });
            }
        }

        #region ReadData
        /// <summary>
        /// Both overloads pass ProductName to readData, so typed and ArrayList callers read the
        /// same rows.
        /// </summary>
        public int ReadData(NameValueCollection @params, List<IQIHelpDeskProduct> entitiesList, int pSize, int pNumber)
        {
            return this.readData(@params, entitiesList, pSize, pNumber, "ProductName");
        }

        public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            var helpDeskProducts = new List<IQIHelpDeskProduct>();

            var count = this.readData(@params, helpDeskProducts, pSize, pNumber, "ProductName");
            entitiesList.Clear(); entitiesList.AddRange(helpDeskProducts);
            return count;
        }

        #endregion ReadData

        /// <summary>
        /// Adds nothing to the base condition, whereas sibling pages append product, device or
        /// organization filters here.
        /// </summary>
        protected override Condition buildRequestCondition(NameValueCollection @params)
        {
            return base.buildRequestCondition(@params);
        }
    }
}
