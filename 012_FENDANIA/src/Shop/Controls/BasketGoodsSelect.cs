/*
 * Lists up to 50 goods that match a code passed in the query string, and sends the chosen item
 * back to the basket page. Page_Load ORs one condition per configured search attribute and ANDs
 * the result with a visibility rule. It then loads the goods and binds them to a grid whose
 * columns it adds itself. Picking a row raises DataGrid_SelectedIndexChanged, which redirects to
 * the BasketList function with the row's code and any quantity found in the request.
 */
using System;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;
using FENDANIA.Portal;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils;
using TELVINIA.Web;

namespace FENDANIA.Shop.Controls
{
    public class BasketGoodsSelect : QIUserControl
    {
        protected GridView DataGrid;


        public BasketGoodsSelect()
            : base()
        {
            this.FunctionName = "BasketGoodsSelect";
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            string searchValue = Request["QIShopGoodsCode"];
            string op = Request["QIShopOp"];

            ComparsionOperator queryOp = ComparsionOperator.Eq;
            // Only "l", in any letter case, switches to the Bw operator. "EQ", which
            // ShoppingCartQuickAdd sends, and a missing value both leave Eq.
            if ("l".Equals(op, StringComparison.InvariantCultureIgnoreCase)) queryOp = ComparsionOperator.Bw;

            // specifikace podminek - display v listech a IC a U v nadradeném záznamu
            Condition displayInList = (new SqlEntityCondition("GoodsType", 0)).
                                            And("DisplayInLists", 1, ComparsionOperator.Equals);

            // představitel je již zobrazen v listech, je potřeba nalézt zboží bez display
            //      IC = IC a U = U v repr. záznamu a display v listech nastaven
            Condition cond = (new SqlEntityCondition("GoodsType", 0)).
                                And("DisplayInLists", 0, ComparsionOperator.Equals).
                                And("RepresentativeIC", 0, ComparsionOperator.GreaterThan);

            cond = cond.And(
                new LiteralCondition(
                string.Format(
                " EXISTS (SELECT * FROM {0} reprTbl WHERE (reprTbl.IC = {1}.RepresentativeIC) AND (reprTbl.U = {1}.RepresentativeU) AND (reprTbl.DisplayInLists = 1))",
                SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Goods"),
                "/*TABLEORALIAS*/"
                    )))
                    ;
            // A row passes if it is listed itself, or if it is hidden but has a listed
            // representative. Both branches require GoodsType 0.
            displayInList = displayInList.Or(cond);


            // This comma-separated setting falls back to Code when empty and is the same one
            // ShoppingCartQuickAdd searches with, so both controls match goods on the same fields.
            // Example: "Code, EAN" yields Code op value OR EAN op value, with each name trimmed.
            var attributes = PortalController.Configuration.GetConfigurationValue(null, "QuickBasket.Attributes", "Code");
            if (string.IsNullOrEmpty(attributes))
            {
                attributes = "Code";
            }
            string[] attArray = attributes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            Condition condition = null;

            for (int index = 0; index < attArray.Length; index++)
            {
                string attName = attArray[index].Trim();
                Condition cond2 = new SqlEntityCondition(attName, searchValue, queryOp);
                condition = (condition == null) ? cond2 : condition.Or(cond2);
            }

            // The attribute match and the visibility rule must both hold, so a matching code that
            // is hidden and has no listed representative is left out.
            condition = condition.And(displayInList);


            var cfg = new EntitySelectQueryArgs();
            cfg.Where = condition;
            cfg.AddOrderBy("Code");
            // The list is capped at the first 50 rows in Code order.
            cfg.Top = 50;

            var goods = EntityHelper.GetEntities<IGoods>(cfg);

            ButtonField btnField = new ButtonField();
            btnField.CommandName = "Select";
            btnField.Text = PortalController.Globalization.GetText("Text.Select", "Vybrat");

            BoundField codeField = new BoundField();
            codeField.DataField = "Code";
            codeField.HeaderText = PortalController.Globalization.GetText("Goods.Code", "Kód zboží");

            BoundField nameField = new BoundField();
            nameField.DataField = "Name";
            nameField.HeaderText = PortalController.Globalization.GetText("Goods.Name", "Název zboží");

            DataGrid.GridLines = GridLines.None;
            DataGrid.AutoGenerateColumns = false;
            DataGrid.DataSource = goods;
            // Column order matters: the Select button is cell 0 and Code is cell 1, and the
            // selection handler reads cell 1.
            DataGrid.Columns.Add(btnField);
            DataGrid.Columns.Add(codeField);
            DataGrid.Columns.Add(nameField);
            // The handler is wired during Load because the grid raises its selection event after
            // Load on the postback from a Select button.
            DataGrid.SelectedIndexChanged += new EventHandler(DataGrid_SelectedIndexChanged);
            DataGrid.DataBind();
        }

        private void DataGrid_SelectedIndexChanged(object sender, EventArgs e)
        {
            string count = string.Empty;
            // Quantity is forwarded only when the request carried a non-empty value. It gets its &
            // separator just before the redirect, only when present.
            if (!string.IsNullOrEmpty(Request["quantity"])) count = "quantity=" + Request["quantity"];

            IQIFunction function = PortalController.Functions.GetFunction("BasketList");
            string url = PortalController.Settings.UseShortUrls ? string.Format("~/{0}", function.Name.CreateWebName("")) : string.Format("~/{0}.aspx", function.Name.CreateWebName(""));

            if (!string.IsNullOrEmpty(count)) count = "&" + count;
            // ShoppingCartQuickAdd reads QIShopGoods and quantity on first load to prefill its
            // boxes. The code text is URL-encoded because it comes straight from the rendered
            // cell.
            PortalController.Navigation.Redirect(string.Format("{0}?QIShopGoods={1}&QIShopOp=L{2}", url, HttpUtility.UrlEncode(DataGrid.SelectedRow.Cells[1].Text), count)); 
        }
    }
}
