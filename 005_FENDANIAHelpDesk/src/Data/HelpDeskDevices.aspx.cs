/*
 * Serves help-desk device data, restricted to the current user's organization through
 * CreateOrganizationCondition with the ChildOrganizationDevice right. For act=rData it reads a
 * page of devices and loads the products those devices refer to into _products in one query. It
 * then writes the page, and writeCustomEntityProperties looks up each device's product in that
 * array to add ProductICU and ProductName elements. For act=chData it checks whether the filter
 * picks out one device and, if so, also reports that device's product. A device's product is
 * ProductIC/ProductU when ProductIC is set and nonzero, otherwise
 * ProductRepresentativeIC/ProductRepresentativeU.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using System.Xml;
using FENDANIA.Portal.Data;
using System.Globalization;

namespace FENDANIA.HelpDesk.Data
{
    public class HelpDeskDevices : HelpDeskDataPageBase<IQIHelpDeskDevice>
    {
        /// <summary>
        /// Holds the products for the current page. It is filled only on the rData path, before
        /// writeEntitiesToOutput; while it is null, no product elements are written.
        /// </summary>
        private IQIHelpDeskProduct[] _products = null;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if ("rData".Equals(Request["act"]))
            {
                var helpDeskDevices = new List<IQIHelpDeskDevice>();
                var totalRecords = ReadData(Request.Params, helpDeskDevices, this.pageSize, this.pageNumber);
                // Each device adds its product key to one condition, so the products of the whole
                // page come from a single GetEntities call rather than one lookup per device.
                if (totalRecords > 0)
                {
                    Condition condition = null;
                    for (int i = 0; i < helpDeskDevices.Count; i++)
                    {
                        IQIHelpDeskDevice iQIHelpDeskDevice = helpDeskDevices[i];
                        // Product key rule: an empty or zero ProductIC falls back to the
                        // representative product.
                        if (iQIHelpDeskDevice.IsPropertyEmpty("ProductIC") || iQIHelpDeskDevice.ProductIC == 0)
                        {
                            condition = PortalUtils.AddICUCondition(condition, iQIHelpDeskDevice.ProductRepresentativeIC, iQIHelpDeskDevice.ProductRepresentativeU);
                        }
                        else
                        {
                            condition = PortalUtils.AddICUCondition(condition, iQIHelpDeskDevice.ProductIC, iQIHelpDeskDevice.ProductU);
                        }
                    }

                    _products = EntityHelper.GetEntities<IQIHelpDeskProduct>(condition);
                }

                writeEntitiesToOutput(this.pageSize, this.pageNumber, totalRecords, helpDeskDevices, "Device", Request.Params["fmt"]);
            }
            if ("chData".Equals(Request["act"]))
            {
                this.checkData();
            }
        }

        protected virtual void checkData()
        {
            Condition condition = buildRequestCondition(this.Request.Params);
            IQIHelpDeskDevice[] helpDeskDevices = EntityHelper.GetEntities<IQIHelpDeskDevice>(condition);
            //in case it's called from edit grid (like Version fmt)
            if (helpDeskDevices == null && !string.IsNullOrEmpty(Request.Params["itemID"]))
            {
                // Request.Params cannot be modified, so itemID is dropped from a copy and the
                // query rebuilt; the rebuilt condition still carries the organization filter.
                NameValueCollection reqParams = new NameValueCollection(Request.Params);
                reqParams.Remove("itemID");
                condition = buildRequestCondition(reqParams);
                helpDeskDevices = EntityHelper.GetEntities<IQIHelpDeskDevice>(condition);
            }

            writeXmlToOutput(delegate(System.Xml.XmlTextWriter xtw)
                                 {
                                     // No match writes 0 and several matches write the count.
                                     // Exactly one match writes the device's IC_U key, the
                                     // ReturnField value and text 1, plus its product's key and
                                     // name when that product is found.
                                     if (helpDeskDevices == null || helpDeskDevices.Length > 1)
                                         xtw.WriteElementString("Device", helpDeskDevices == null ? "0" : helpDeskDevices.Length.ToString(CultureInfo.InvariantCulture));
                                     else
                                     {
                                         IQIHelpDeskDevice iQIHelpDeskDevice = helpDeskDevices[0];

                                         xtw.WriteStartElement("Device");
                                         xtw.WriteAttributeString("ICU", string.Format("{0}_{1}", iQIHelpDeskDevice.IC, iQIHelpDeskDevice.U));
                                         xtw.WriteAttributeString("Value", iQIHelpDeskDevice[this.Request["ReturnField"]].ToString());

                                         IQIHelpDeskProduct product=null;
                                         // Uses the same product key rule as the page path, but
                                         // fetches the product by its key instead of searching
                                         // _products, which this path does not fill.
                                         if (iQIHelpDeskDevice.IsPropertyEmpty("ProductIC") || iQIHelpDeskDevice.ProductIC == 0)
                                             product = PortalController.Entity.GetEntityByICU < IQIHelpDeskProduct >(iQIHelpDeskDevice.ProductRepresentativeIC, iQIHelpDeskDevice.ProductRepresentativeU);
                                         else
                                             product = PortalController.Entity.GetEntityByICU < IQIHelpDeskProduct >(iQIHelpDeskDevice.ProductIC, iQIHelpDeskDevice.ProductU);
                                         if (product != null)
                                         {

                        xtw.WriteAttributeString("ProductICU", string.Format("{0}_{1}", product.IC, product.U));
                        xtw.WriteAttributeString("ProductName", product.ProductName);
                                         }


                                         xtw.WriteString("1");
                                         xtw.WriteEndElement();
                                     }
                                  });
        }
        #region ReadData
        /// <summary>
        /// Both overloads pass DeviceName to readData, so typed and ArrayList callers read the same
        /// rows.
        /// </summary>
        public int ReadData(NameValueCollection @params, List<IQIHelpDeskDevice> entitiesList, int pSize, int pNumber)
        {
            return this.readData(@params, entitiesList, pSize, pNumber, "DeviceName");
        }

        public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            List<IQIHelpDeskDevice> helpDeskDevices = new List<IQIHelpDeskDevice>();
            int count = this.readData(@params, helpDeskDevices, pSize, pNumber, "DeviceName");
            entitiesList.Clear(); entitiesList.AddRange(helpDeskDevices);
            return count;
        }
        #endregion ReadData

        protected override Condition buildRequestCondition(NameValueCollection @params)
        {
            Condition condition = base.buildRequestCondition(@params);
            string productIC = @params["productID"];
            if (!string.IsNullOrEmpty(productIC))
            {

                // The product is loaded only when productID splits into IC and U; a missing
                // product, or any ProductType other than 1, filters on ProductIC/ProductU.
                IQIHelpDeskProduct iQIHelpDeskProduct = PortalUtils.SplitICU(productIC, out long pIC, out int pU) ? PortalController.Entity.GetEntityByICU<IQIHelpDeskProduct>(pIC, pU) : null;
                // ProductType 1 filters devices through their representative product columns.
                // Example: productID 7_1 naming a type-1 product matches devices with
                // ProductRepresentativeIC 7 and ProductRepresentativeU 1.
                if (iQIHelpDeskProduct != null && iQIHelpDeskProduct.ProductType == 1)
                {
                    condition = PortalUtils.AddICUCondition(condition, "ProductRepresentativeIC", "ProductRepresentativeU", productIC, LogicalOperator.And);
                }
                else
                {
                    condition = PortalUtils.AddICUCondition(condition, "ProductIC", "ProductU", productIC, LogicalOperator.And);
                }
            }

            // The organization filter is applied last, after the product filter, whether or not
            // productID was given.
            return CreateOrganizationCondition(condition, "ChildOrganizationDevice");
        }

        protected override void writeCustomEntityProperties(XmlTextWriter writer, EntityBase entity)
        {
            // Without loaded products, nothing extra is written for the device.
            if (_products == null || _products.Length == 0)
                return;

            long productIC;
            int productU;
            IQIHelpDeskProduct iQIHelpDeskProduct= null;
            IQIHelpDeskDevice iQIHelpDeskDevice = entity as IQIHelpDeskDevice;

            // Example: a device with ProductIC 0 and representative 7_1 is matched against product
            // 7_1.
            if (iQIHelpDeskDevice.IsPropertyEmpty("ProductIC") || iQIHelpDeskDevice.ProductIC == 0)
            {
                productIC = iQIHelpDeskDevice.ProductRepresentativeIC;
                productU = iQIHelpDeskDevice.ProductRepresentativeU;
            }
            else
            {
                productIC = iQIHelpDeskDevice.ProductIC;
                productU = iQIHelpDeskDevice.ProductU;
            }


            // A linear search of the page's products, where the first product equal to the chosen
            // key wins; no element is written when none matches.
            for (int i = 0; i < _products.Length; i++)
            {
                IQIHelpDeskProduct product = _products[i];
                if (product.Equals(productIC, productU))
                {
                    iQIHelpDeskProduct = product;
                    break;
                }
            }

            if (iQIHelpDeskProduct != null)
            {
                writer.WriteElementString("ProductICU", string.Format("{0}_{1}", iQIHelpDeskProduct.IC, iQIHelpDeskProduct.U));
                writer.WriteElementString("ProductName", iQIHelpDeskProduct.ProductName);
            }
        }
    }
}
