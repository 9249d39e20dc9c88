/*
 * An HTTP handler that returns the next page of goods-list items as an HTML fragment for endless
 * scrolling. It builds a GoodsList on a Page wired to the current HttpContext and runs its setup
 * steps in order. It reads a JSON body with the last loaded page and full-text filter, then loads
 * the following page. The page number sent back in the "X-Last-Page" header tells the client where
 * it stands.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using TELVINIA.Utils.Data;
using TELVINIA.Utils.Extensions;
using TELVINIA.Utils.Web;

using FENDANIA.Portal;
using FENDANIA.Portal.Controls;

using Newtonsoft.Json;

using FENDANIA.Shop.Controls;

using FENDANIA.Portal.Extensions;

namespace FENDANIA.Shop.Handlers
{
    public class LoadNextGoodsItemsHandler : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        private GoodsList _goodsList { get; set; }
        private TemplateHelper _itemTemplateHelper { get; set; }
        public bool IsReusable
        {
            get
            {
                // Returning false means each request gets a new handler, so the GoodsList and
                // fields are not shared between requests.
                return false;
            }
        }
        private string page = "";

        public LoadNextGoodsItemsHandler()
        {
            _goodsList = new GoodsList();
        }

        public void ProcessRequest(HttpContext context)
        {
            // Copies the session's System.Ticket into the request items before any portal code
            // runs for this request.
            HttpCallContext.Current.Items["System.Ticket"] = HttpCallContext.Current.Session["System.Ticket"];
            var newPage = new Page();
            // Page.SetIntrinsics is non-public and is called by reflection. It binds the new Page
            // to the current HttpContext so the list can reach Request, Response and Session.
            var method = typeof(System.Web.UI.Page).GetMethod("SetIntrinsics", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new Type[] { typeof(HttpContext) }, null);
            method.Invoke(newPage, new object[] { System.Web.HttpContext.Current });
            _goodsList.Page = newPage;
            _goodsList.IgnoreHeaderFooter = true;
            _goodsList.CheckUrlFormat = false;
            // These setup calls run in this order before the item template is fetched. The
            // template uses the layout CSS returned by SetviewSettings.
            _goodsList.InternalOnInit();
            _goodsList.initGoodsGroup();
            _goodsList.initFilterController();
            _goodsList.setSorting();
            var layoutCss = _goodsList.SetviewSettings();
            _itemTemplateHelper = _goodsList.getTemplate(_goodsList.getModulePath(), "GoodsListItem", layoutCss);

            context.Response.ContentType = "text/html";
            using (StreamReader reader = new StreamReader(context.Request.InputStream))
            {
                page = reader.ReadToEnd();
            }

            // The body is JSON such as {"page":"2-4","FullText":"..."}, mapped onto MyRequestData.
            var req = JsonConvert.DeserializeObject<MyRequestData>(page);

            // For example, a page value of "2-4" gives last page 4, so page 5 is loaded.
            int nextPage = getLastPage(req.page) + 1;

            string fullText = req.FullText;

            _goodsList._fullText = fullText;

            _goodsList._page = nextPage;

            _goodsList.readData();

            //prevent infinity loop
            if (_goodsList.PageCount < nextPage)
            {
                context.Response.Headers.Add("X-Last-Page", _goodsList.PageCount.ToString());

            }
            else
            {
                var rp = new Repeater();

                rp.DataSource = _goodsList.goodsList;
                // Each item is rendered through GoodsList's binding logic with the "GoodsListItem"
                // template.
                rp.ItemDataBound += new RepeaterItemEventHandler(dataList_ItemDataBound);
                rp.DataBind();

                var strBuild = new System.Text.StringBuilder();


                using (System.IO.StringWriter stringWriter = new System.IO.StringWriter(strBuild))
                {

                    using (System.Web.UI.HtmlTextWriter htmlWriter = new System.Web.UI.HtmlTextWriter(stringWriter))
                    {


                        rp.RenderControl(htmlWriter);

                    }

                }

                var _str = strBuild.ToString();

                context.Response.Write(_str);

                var lastSendPage = (nextPage);

                context.Response.Headers.Add("X-Last-Page", lastSendPage.ToString());
            }

        }


        protected virtual void dataList_ItemDataBound(Object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            _goodsList.dataList_ItemDataBound(sender, e, _itemTemplateHelper);
        }



        /// <summary>
        /// An empty value means page 1. A range "a-b" yields b, and a plain number yields itself. A
        /// value such as "3-" makes Convert.ToInt32 throw on the empty part.
        /// </summary>
        protected int getLastPage(string input)
        {


            if (input.IsNullOrEmpty())
            {
                return 1;
            }
            if (input.Contains("-"))
            {
                string[] parts = input.Split('-');
                return Convert.ToInt32(parts[1]);
            }
            else
                return Convert.ToInt32(input);

        }


        protected string ChangeIDs(string id)
        {
            return "result";

        }

        public class MyRequestData
        {
            public string page { get; set; }

            public string FullText { get; set; }

        }

    }
}
