/*
 * Serves paged transport locations filtered by a transport process. On a request with act=rData,
 * OnLoad reads one page and writes it out. If the requested page is past the end, it reads again
 * from the last page. buildRequestCondition stores the process IC/U from "tpId" in fields, and
 * SetFactoryParams later passes those values to the entity factory.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Collections.Generic;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using FENDANIA.Portal;
using FENDANIA.Portal.Data;
using FENDANIA.Portal.Extensions;

namespace FENDANIA.Shop.Data
{
    public class TransportLocations : DataPageBase<QITransportLocation>
    {
        private long _transportProcessIC;
        private int _transportProcessU;

        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);

            if ("rData".Equals(Request["act"]))
            {
                string fullText = Request.Params["searchString"];
                List<QITransportLocation> entitiesList = new List<QITransportLocation>();
                int totalListSize = ReadData(Request.Params, entitiesList, pageSize, pageNumber);
                // Page count is rounded up. For example, 45 rows with pageSize 20 gives ceil(2.25)
                // = 3, so a request for page 5 is re-read as page 3. With no rows, pageCount is 0
                // and pageNumber becomes 0.
                decimal pageCount = System.Math.Ceiling((decimal)totalListSize / pageSize);
                if (pageCount < pageNumber)
                {
                    pageNumber = (int)pageCount;
                    totalListSize = ReadData(Request.Params, entitiesList, pageSize, pageNumber);
                }
                writeEntitiesToOutput(pageSize, pageNumber, totalListSize, entitiesList, "Location", Request.Params["fmt"]);
            }
        }

        /// <summary>
        /// A typed overload. Both overloads read with "LocationName" as the last argument to
        /// readData.
        /// </summary>
        public int ReadData(NameValueCollection @params, List<QITransportLocation> entitiesList, int pSize, int pNumber)
        {
            return readData(@params, entitiesList, pSize, pNumber, "LocationName");
        }

        public override int ReadData(NameValueCollection @params, ArrayList entitiesList, int pSize, int pNumber)
        {
            var list = new List<QITransportLocation>();
            int size = readData(@params, list, pSize, pNumber, "LocationName");
            // The caller's ArrayList is cleared and then filled from the typed list, so it ends up
            // holding only this page's rows.
            entitiesList.Clear();
            entitiesList.AddRange(list);
            return size;
        }

        protected override Condition buildRequestCondition(NameValueCollection @params)
        {
            string tpId = @params["tpId"];
            PortalUtils.SplitICU(tpId, out _transportProcessIC, out _transportProcessU);
            // The full-text ID list is replaced with a single QIObjectID(0, 0) before the base
            // condition is built.
            fullTextIDList = new List<QIObjectID>() { new QIObjectID(0, 0) };
            return base.buildRequestCondition(@params);
        }

        /// <summary>
        /// The values come from the fields set by buildRequestCondition, so they reflect the "tpId"
        /// of the last condition built.
        /// </summary>
        protected override void SetFactoryParams(IEntityFactory factory, string calledFrom = null)
        {
            factory.UserParams["TransportProcessIC"] = _transportProcessIC;
            factory.UserParams["TransportProcessU"] = _transportProcessU;
            base.SetFactoryParams(factory, calledFrom);
        }
    }
}
