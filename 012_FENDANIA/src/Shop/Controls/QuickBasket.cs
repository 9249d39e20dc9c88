/*
 * A web user control that takes a list of goods identifiers, one per line with an optional
 * quantity after a configurable separator. It looks the goods up through the entity layer and
 * writes an HTML result table into pnl_Result. The table holds matched items, duplicates, goods
 * that cannot be added and identifiers that were not found. Both buttons run checkByGoodsID; only
 * the confirm button adds to the basket, and then only when every line resolves cleanly.
 * checkByICU parses comma-separated IC/U pairs instead of codes. A token passed through SetToken
 * may carry a Multiplier that scales basket quantities.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using FENDANIA.Portal;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Controls;
using FENDANIA.Portal.Data;


namespace FENDANIA.Shop.Controls
{
    public class QuickBasket : QIUserControl, ITokenAware
    {
        #region Controls

        protected TextBox edt_CodeList;
        protected Button btn_Submit;
        protected Button btn_Test;
        protected Panel pnl_Result;
        protected CheckBox chb_fixedU;
        protected TextBox edt_fixedU;
        protected HtmlGenericControl pnl_fixedU;
        #endregion

        /// <summary>
        /// Stays null until the host calls SetToken; while null, checkByGoodsID applies no
        /// multiplier.
        /// </summary>
        private TokenInfo _tokenInfo = null;
        private char[] _splitChars = { '#' };
        /// <summary>
        /// Holds the default only until OnLoad reads the configured separator on every request.
        /// </summary>
        private char _quantitySplitChar = ';';

        public QuickBasket()
            : base()
        {
            FunctionName = "QuickBasket";

        }

        protected override void OnLoad(EventArgs e)
        {
            // Only the first character of the configured value is used, so a configured "|;" gives
            // '|'; an empty value falls back to ';'.
            string splitChar = PortalController.Configuration.GetConfigurationValue(null, "QuickBasket.QuantitySplitChar", ";");
            if (string.IsNullOrEmpty(splitChar)) _quantitySplitChar = ';'; else _quantitySplitChar = splitChar[0];
            base.OnLoad(e);
            // Null-checked because the markup may omit this panel.
            if (pnl_fixedU != null) pnl_fixedU.Visible = false;
            
            // Handlers are attached on every load because they are not kept across postbacks;
            // ASP.NET raises control click events after Load, so they still fire on the same
            // request.
            btn_Test.Click += btn_Test_Click;
            btn_Submit.Click += btn_Submit_Click;

            // The current button text is the fallback when no localized text exists for the key.
            setControlText(btn_Submit, PortalController.Globalization.GetText("Text.Confirm", getControlText(btn_Submit)));
            setControlText(btn_Test, PortalController.Globalization.GetText("Text.Check", getControlText(btn_Test)));

            if (edt_CodeList != null) edt_CodeList.Focus();
        }


        /// <summary>
        /// Potvrzeni
        /// </summary>
        void btn_Submit_Click(object sender, EventArgs e)
        {
            // The redirect happens only when the check returns true; otherwise the page stays and
            // shows the result table with its error rows.
            if (checkByGoodsID(true))
            {
                PortalController.Navigation.RedirectToFunction("BasketList");
            }
        }

        /// <summary>
        /// Test
        /// </summary>
        void btn_Test_Click(object sender, EventArgs e)
        {
            // Runs the same parsing and lookup as confirm, but with addToBasket false, so it only
            // renders the result table and never changes the basket.
            checkByGoodsID(false);
        }

        /// <summary>
        /// Kontrola QuickBasket dle IntelliCUBE.
        /// </summary>
        /// <returns></returns>
        private bool checkByICU(bool addToBasket)
        {
            bool retval = true;
            decimal quantity;
            // RemoveEmptyEntries drops blank lines, so "A\r\n\r\nB" yields two codes; a CRLF pair
            // does not create an empty entry.
            string[] codes = edt_CodeList.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Dictionary<string, decimal> keys = new Dictionary<string, decimal>();
            Condition condition = null;
            foreach (string code in codes)
            {
                // Each line is comma-separated; the parts are trimmed before any numeric parse,
                // and non-numeric text makes int.Parse or long.Parse throw.
                string[] codePair = code.Split(',');
                quantity = 1;
                for (int i = 0; i < codePair.Length; i++)
                {
                    codePair[i] = codePair[i].Trim();
                }
                long goodsIC;
                int goodsUID;
                // With the fixed-U checkbox, every line shares the U typed into edt_fixedU and the
                // line only supplies the IC; otherwise each line must carry "IC,U" itself.
                if (chb_fixedU.Checked)
                {
                    goodsUID = int.Parse(edt_fixedU.Text);

                    // pokud je hodnot víc, že množství je ve třetí
                    if (codePair.Length > 2)
                    {
                        // With three or more parts the second is skipped: "123,5,4" gives IC 123
                        // and quantity 4.
                        goodsIC = long.Parse(codePair[0]);
                        quantity = int.Parse(codePair[2]);
                    }
                    else
                    {
                        // první je složená ICArtikl;počet, nebo jen ICArtikl
                        int quantityIdx = codePair[0].IndexOf(_quantitySplitChar);
                        // "123;4" gives IC 123 and quantity 4; without the separator the quantity
                        // stays 1.
                        if (quantityIdx > -1)
                        {
                            goodsIC = long.Parse(codePair[0].Substring(0, quantityIdx));
                            quantity = int.Parse(codePair[0].Substring(quantityIdx + 1).Trim());
                        }
                        else
                        {
                            goodsIC = long.Parse(codePair[0]);
                        }
                    }

                }
                else
                {
                    // první je ICUnikat, druhá je složená ICArtikl;počet, nebo jen počet
                    goodsIC = long.Parse(codePair[0]);
                    // This branch needs a second comma part, as in "123,5;2", which gives IC 123,
                    // U 5 and quantity 2.
                    int idx = codePair[1].IndexOf(_quantitySplitChar);
                    if (idx > -1)
                    {
                        goodsUID = int.Parse(codePair[1].Substring(0, idx));
                        quantity = int.Parse(codePair[1].Substring(idx + 1).Trim());
                    }
                    else
                    {
                        goodsUID = int.Parse(codePair[1]);
                    }

                }
                // The key "IC,U" is later rebuilt from each returned good to find its quantity;
                // Dictionary.Add throws if the same pair appears on two lines.
                keys.Add(string.Format("{0},{1}", goodsIC, goodsUID), quantity);
                // Each line contributes (IC = x AND U = y), and these are OR-ed together into one
                // query.
                Condition cond = new SqlEntityCondition("IC", goodsIC);
                cond = cond.And("U", goodsUID, ComparsionOperator.Equals);
                if (condition == null)
                {
                    condition = cond;
                }
                else
                {
                    condition = condition.Or(cond);
                }
            }
            // No usable lines means no query and no output table.
            if (condition == null) return false;
            // Adds the goods-type and list-visibility filters to the combined condition before the
            // single fetch.
            condition = condition.And("GoodsType", 0, ComparsionOperator.Equals).And("DisplayInLists", 1, ComparsionOperator.Equals);
            IGoods[] goods = EntityHelper.GetEntities<IGoods>(condition);
            decimal[] quantites = null;
            List<string> sb = new List<string>();
            sb.Add("<table>");
            if (!Tools.IsNullOrEmpty(goods))
            {
                // The quantities array is built only when results are IQIGoods; otherwise
                // quantites stays null and no rows are matched.
                if (goods[0] is IQIGoods)
                {
                    quantites = new decimal[goods.Length];
                    string displayValue = PortalController.Configuration.GetConfigurationValue(null, "QuickBasket.DisplayValue", "Name");
                    for (int i = 0; i < goods.Length; i++)
                    {
                        IQIGoods qiGood = goods[i] as IQIGoods;
                        string key = string.Format("{0},{1}", qiGood.IC, qiGood.U);
                        // Matched keys are removed so that whatever remains in keys afterwards is
                        // reported as not found.
                        if (keys.TryGetValue(key, out quantity))
                        {
                            quantites[i] = quantity;
                            string displayValueStr = string.Empty;
                            object displayValueObj = EntityHelper.GetEntityProperty(qiGood, displayValue);
                            if (displayValueObj != null) displayValueStr = displayValueObj.ToString();
                            // The placeholders are reordered so the columns read key, quantity,
                            // display value.
                            sb.Add(string.Format("<tr class=\"normal\"><td>{0},{1}</td><td style=\"width:50px;align:center;\">{3}</td><td>{2}</td></tr>",
                                qiGood.IC, qiGood.U, HttpUtility.HtmlEncode(displayValueStr), quantity));
                            keys.Remove(key);
                        }
                    }
                }
            }
            // Leftover keys are inserted at index 1, directly after "<table>", so not-found rows
            // appear at the top in reverse enumeration order.
            foreach (KeyValuePair<string, decimal> item in keys)
            {
                retval = false;
                sb.Insert(1, string.Format("<tr class=\"normal\" style=\"color: red\"><td>{0}</td><td style=\"width:50px;\"></td><td>{1}</td></tr>",
                    HttpUtility.HtmlEncode(item.Key), PortalController.Globalization.GetText("Text.NotFound", "Nenalezeno")));
            }
            sb.Add("</table>");
            // Adding requires both a clean result and the confirm path; goods and quantites are
            // aligned by index.
            if (retval & addToBasket)
            {
                ShopController.Basket.AddOrUpdateBasketItems(goods, quantites);
            }

            // The joined rows become the inner HTML of one new element appended to pnl_Result;
            // cell values were HTML-encoded when the rows were built.
            HtmlGenericControl divMessage = new HtmlGenericControl();
            divMessage.InnerHtml = string.Join("", sb.ToArray());
            pnl_Result.Controls.Add(divMessage);
            return retval;
        }

        /// <summary>
        /// Kontrola QuickBasket dle GoodsID zboží.
        /// </summary>
        /// <returns></returns>
        private bool checkByGoodsID(bool addToBasket)
        {
            bool retval = true;
            decimal quantity;
            string[] codes = edt_CodeList.Text.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Keys compare case-insensitively, so "abc" and "ABC" on separate lines count as a
            // duplicate.
            Dictionary<string, decimal> keys = new Dictionary<string, decimal>(StringComparer.InvariantCultureIgnoreCase);

            List<string> duplicateItems = new List<string>();
            string[] attributes = null;
            // The factory is disposed in the finally block, which also runs on the early returns
            // inside the try.
            IEntityFactory factory = EntityHelper.GetEntityFactory<IGoods>();
            try
            {
                Condition condition = null;
                for (int i = 0; i < codes.Length; i++)
                {
                    quantity = 1;
                    string code = codes[i].Trim();
                    // Pokud uzivatel zadal i veliost zbozi
                    int idxQuantityChar = (code.Trim()).IndexOf(_quantitySplitChar);
                    if (idxQuantityChar > -1)
                    {
                        // A separator as the last character leaves quantity 1, so "ABC;" becomes
                        // code "ABC" with quantity 1.
                        if (idxQuantityChar < code.Length - 1)
                        {
                            string quantiChars = code.Substring(idxQuantityChar + 1).Trim();
                            if (string.IsNullOrEmpty(quantiChars)) quantity = 1; else
                            {
                                // The first invalid quantity aborts the whole check and shows only
                                // an error message. Parsing uses the current culture, negatives
                                // are rejected and zero is accepted.
                                if (!decimal.TryParse(quantiChars, out quantity) || quantity < 0)
                                {
                                    HtmlGenericControl divError = new HtmlGenericControl();
                                    divError.Controls.Add(new LiteralControl("<span class=\"ErrorMessage\">" + PortalController.Globalization.GetText("Text.InvalidQuantity", "Neplatná hodnota množství.") + "</span>"));
                                    pnl_Result.Controls.Add(divError);
                                    edt_CodeList.Focus();
                                    return false;
                                }
                            }
                        }
                        // Only the text before the separator is kept as the code and is not
                        // trimmed again, so "ABC ;2" keeps the trailing space.
                        code = code.Substring(0, idxQuantityChar);

                    }
                    // A repeated code is listed once as a duplicate and blocks the basket; the
                    // first occurrence's quantity stays in keys.
                    if (keys.ContainsKey(code))
                    {
                        if (!duplicateItems.Contains(code)) duplicateItems.Add(code);
                        retval = false;
                    }
                    else
                    {
                        keys.Add(code, quantity);
                        Condition cond = null;
                        // kontrola na všechny atributy uvedené v proměnné Attributes
                        string attrsStr = PortalController.Configuration.GetConfigurationValue(null, "QuickBasket.Attributes", "Code");
                        if (string.IsNullOrEmpty(attrsStr))
                        {
                            attrsStr = "Code";
                        }
                        attributes = attrsStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int a = 0; a < attributes.Length; a++)
                        {
                            string attribName = attributes[a].Trim();
                            // Query conditions use the factory's mapped property names, while the
                            // matching loop below reads the entity attribute names directly.
                            if (factory != null) attribName = factory.MapEntityToFactoryProperty(attribName);
                            Condition c = new SqlEntityCondition(attribName, code);
                            // A code matches if any configured attribute equals it; with
                            // "Code,EAN" the code x becomes (Code = x OR EAN = x).
                            cond = (cond == null) ? c : cond.Or(c);
                        }
                        condition = (condition == null) ? cond : condition.Or(cond);
                    }
                }
                // An empty input, or one holding only duplicates, returns false without rendering
                // a table.
                if (condition == null) return false;
                // A good qualifies if it has goods type 0 and is shown in lists. It also qualifies
                // if it is hidden from lists but has a nonzero representative whose qi_Goods row
                // has DisplayInLists = 1.
                Condition invCond = new SqlEntityCondition("GoodsType", 0).And("DisplayInLists", 1, ComparsionOperator.Equals);
                var invCondRepr = new SqlEntityCondition("GoodsType", 0).And("DisplayInLists", 0, ComparsionOperator.Equals).And("RepresentativeIC", 0, ComparsionOperator.NotEqual);
                invCondRepr = invCondRepr.And(new LiteralCondition(string.Format(" EXISTS (" +
                    "SELECT * FROM {0} reprTbl WHERE " +
                    "(reprTbl.IC = {1}RepresentativeIC) AND " +
                    "(reprTbl.U = {1}RepresentativeU) AND " +
                    "(reprTbl.DisplayInLists = 1))", SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Goods"), "/*TABLEORALIAS*/")));
                invCond = invCond.Or(invCondRepr);
                condition = condition.And(invCond);

                SelectQueryArgs args = new EntitySelectQueryArgs();
                args.Where = condition;
                // A null factory or a null result leaves goods null; that counts as empty, so
                // every typed code is reported as not found.
                IGoods[] goods = factory?.GetEntities<IGoods>(args)?.ToArray();
                decimal[] quantites = null;
                List<string> sb = new List<string>();
                sb.Add("<table>");
                // Duplicate rows follow the opening tag; rows inserted later at index 1 land above
                // them.
                for (int i = 0; i < duplicateItems.Count; i++)
                {
                    sb.Add(string.Format("<tr class=\"Normal QuickBasketDupl\" style=\"color: red\"><td>{0}</td><td style=\"width:50px;\"></td><td>{1}</td></tr>",
                        HttpUtility.HtmlEncode(duplicateItems[i]), PortalController.Globalization.GetText("Text.DuplicateItem", "Duplikátní položka!")));
                }
                if (!Tools.IsNullOrEmpty(goods))
                {
                    if (goods[0] is IQIGoods)
                    {
                        string displayValue = PortalController.Configuration.GetConfigurationValue(null, "QuickBasket.DisplayValue", "Name");

                        quantites = new decimal[goods.Length];

                        for (int i = 0; i < goods.Length; i++)
                        {
                            IQIGoods qiGood = goods[i] as IQIGoods;

                            // Reset per good so a value from the previous iteration cannot leak
                            // into this one.
                            quantity = 0;
                            string goodsIdentifierStr = string.Empty;
                            bool founded = false;
                            // Zkouška na všechny atributy uvedené v proměnné `QuickBasket.Attributes`
                            for (int a = 0; a < attributes.Length; a++)
                            {
                                string attribName = attributes[a].Trim();
                                // Attribute values are compared through ToString against the
                                // case-insensitive keys; the first attribute that hits wins.
                                object attribValueObj = EntityHelper.GetEntityProperty(qiGood, attribName);
                                if (attribValueObj == null) continue;
                                goodsIdentifierStr = attribValueObj.ToString();
                                if (keys.TryGetValue(goodsIdentifierStr, out quantity))
                                {
                                    founded = true;
                                    break;
                                }
                            }
                            string displayValueStr = string.Empty;
                            object displayValueObj = EntityHelper.GetEntityProperty(qiGood, displayValue);
                            if (displayValueObj != null) displayValueStr = displayValueObj.ToString();

                            // A good can match the query while its identifier is no longer in
                            // keys. This happens when an earlier good already consumed that code,
                            // so several goods matched one code.
                            if (founded)
                            {
                                // Ověříme, že zboží nemá povinné atributy
                                if (!(qiGood.GoodsType == (int)GoodsType.Physical || qiGood.IsVariant) || qiGood.HasDistingAttrs)
                                {

                                    // Only physical goods or variants without distinguishing
                                    // attributes may be added here; any other match gets a warning
                                    // row at the top and blocks the basket.
                                    sb.Insert(1, string.Format("<tr class=\"Normal QuickBasketInvType\"><td>{0}</td><td style=\"width:50px;\">&nbsp;</td><td>{1}</td></tr>",
                                    HttpUtility.HtmlEncode(qiGood.Code), PortalController.Globalization.GetText("Text.CannotInsertGoodsWithParams", "Zboží s povinnými parametry nelze zde vložit do košíku.")));
                                    retval = false;
                                }
                                else
                                {
                                    // The result table shows the quantity as typed, while the
                                    // basket receives the multiplied value.
                                    decimal uiQuantity = quantity;
                                    if (_tokenInfo != null && _tokenInfo.HasProperty("Multiplier"))
                                    {
                                        IEntity g = null;
                                        // The current good is set as the template's "Goods" entity
                                        // while the Multiplier is read, so the value can depend on
                                        // the good. The previous entity is restored or removed
                                        // afterwards.
                                        TemplateHelper th = TemplateHelper.GetInstanceFromToken(_tokenInfo);
                                        if (th != null)
                                        {
                                            g = th.GetEntity("Goods");
                                            th.AddEntity("Goods", qiGood);
                                        }

                                        // Commas become dots and parsing is invariant, so "2,5"
                                        // gives 2.5 and a typed 4 becomes 10; a multiplier of 0
                                        // leaves the quantity unchanged.
                                        decimal multiplier = decimal.Parse(_tokenInfo.GetPropertyValue("Multiplier", true).Replace(",", "."), System.Globalization.NumberStyles.Number, System.Globalization.NumberFormatInfo.InvariantInfo);
                                        if (multiplier != 0) quantity *= multiplier;
                                        if (th != null)
                                        {
                                            if (g == null) th.RemoveEntity("Goods"); else th.AddEntity("Goods", g);
                                        }
                                    }
                                    // Rejected and unmatched goods keep quantity 0 in quantites,
                                    // but then retval is false and nothing is added.
                                    quantites[i] = quantity;
                                    sb.Add(string.Format("<tr class=\"Normal QuickBasketItem\"><td>{0}</td><td style=\"width:50px;text-align:center;\">{2}</td><td>{1}</td></tr>",
                                       HttpUtility.HtmlEncode(qiGood.Code), HttpUtility.HtmlEncode(displayValueStr), uiQuantity));
                                }
                                // Removes the consumed key so leftover keys mean not found and a
                                // later good matching the same code falls into the
                                // multiple-records branch.
                                keys.Remove(goodsIdentifierStr);
                            }
                            else
                            {
                                retval = false;
                                // The extra good is listed without a quantity, and a marker row
                                // naming the last identifier tried is inserted at the top.
                                sb.Add(string.Format("<tr class=\"Normal QuickBasketItem\"><td>{0}</td><td style=\"width:50px;text-align:center;\">{2}</td><td>{1}</td></tr>",
                                           HttpUtility.HtmlEncode(qiGood.Code), HttpUtility.HtmlEncode(displayValueStr), ""));
                                sb.Insert(1, string.Format("<tr class=\"Normal QuickBasketNotFound\"><td>{0}</td><td style=\"width:50px;\">&nbsp;</td><td>{1}</td></tr>",
                                                                    HttpUtility.HtmlEncode(goodsIdentifierStr), PortalController.Globalization.GetText("Text.MultipleRecordsFound", "Nalezeno více odpovídajících položek zboží")));
                            }
                        }
                    }
                }
                // Each code that no returned good consumed is reported at the top and makes the
                // result false.
                foreach (KeyValuePair<string, decimal> item in keys)
                {
                    retval = false;
                    sb.Insert(1, string.Format("<tr class=\"Normal QuickBasketNotFound\"><td>{0}</td><td style=\"width:50px;\">&nbsp;</td><td>{1}</td></tr>",
                            HttpUtility.HtmlEncode(item.Key), PortalController.Globalization.GetText("Text.NotFound", "Nenalezeno")));
                }
                sb.Add("</table>");
                // The whole goods array is passed, so the basket is touched only when no
                // duplicate, rejection, multiple match or missing code occurred.
                if (retval & addToBasket)
                {
                    ShopController.Basket.AddOrUpdateBasketItems(goods, quantites);
                }
                HtmlGenericControl divMessage = new HtmlGenericControl();
                divMessage.InnerHtml = string.Join("", sb.ToArray());
                pnl_Result.Controls.Add(divMessage);
            }
            finally
            {
                EntityHelper.DisposeEntityFactory(factory);
            }
            return retval;
        }

        #region ITokenAware Members

        /// <summary>
        /// Stores the token that checkByGoodsID reads for its optional Multiplier property.
        /// </summary>
        public virtual void SetToken(TokenInfo tokenInfo)
        {
            _tokenInfo = tokenInfo;
        }

        #endregion
    }
}
