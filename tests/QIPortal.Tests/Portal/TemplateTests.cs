using System;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;
using Xunit;

namespace QIPortal.Tests.Portal
{
    public class TemplateTests
    {
        private class Goods : EntityBase
        {
            public Goods() { propertiesList.AddRange(new[] { "Name", "Price", "In_Stock" }); }
        }

        // Templates given as text: a template file would take the portal's configuration (TemplatesDir).
        private static TemplateHelper helper(string template, ProcessTokenDelegate handler)
        {
            return new TemplateHelper(null, "~/", template, handler);
        }

        [Fact]
        public void RendersValuesAndTokensOfATemplateFile()
        {
            var th = helper("<b>[$Goods.Name]</b> [Price Text=\"[$Goods.Name]:\"] [Set Name=\"Mail.SendMail\" Value=\"false\"]arr[i] [Nobody x=1]",
                ti =>
                {
                    if (ti.TokenName != "Price") return null;
                    ti.Handled = true;
                    return new LiteralControl(ti.GetPropertyValue("Text", true) + ti.GetEntity("Goods")["Price"]);
                });
            var goods = new Goods();
            goods["Name"] = "Tea & Co";
            goods["Price"] = 12;
            th.AddEntity("Goods", goods);

            Assert.Equal("<b>Tea &amp; Co</b> Tea &amp; Co:12 arr[i] [Nobody x=1]", th.ProcessAsHtml());
            Assert.Equal("false", th.GetVariable("Mail.SendMail"));
        }

        [Fact]
        public void InputTokensAreEditControlsOfTheEntityPropertiesTheFormsReadBack()
        {
            var th = helper("[Input Attribute=Goods.Name Required=1][Input Attribute=Goods.In_Stock Type=Bit]", CommonTemplateTokenHandlers.ProcessToken);
            var goods = new Goods();
            goods["Name"] = "Tea & Co";
            goods["In_Stock"] = true;
            th.AddEntity("Goods", goods);
            th.UserValues["InputsValidationGroup"] = "Order";
            Control page = th.Process();

            var name = Assert.IsType<TextBox>(TELVINIA.Web.Utils.FindControlByID(page, "qif_Goods_Name", true));
            Assert.Equal("Tea & Co", name.Text);
            var required = Assert.IsType<RequiredFieldValidator>(TELVINIA.Web.Utils.FindControlByID(page, "validator_qif_Goods_Name", true));
            Assert.Equal(("qif_Goods_Name", "Order"), (required.ControlToValidate, required.ValidationGroup));
            var inStock = Assert.IsType<CheckBox>(TELVINIA.Web.Utils.FindControlByID(page, "qif_Goods_In^u^Stock", true));
            Assert.True(inStock.Checked);
            // the forms' decoding of the ID (QIUserControl, Registration) gives the attribute back
            Assert.Equal("Goods.In_Stock", inStock.ID.Substring(TemplateHelper.InputFieldPrefix.Length).Replace("_", ".").Replace("^d^", "$").Replace("^u^", "_"));
        }

        [Fact]
        public void SectionsShowTheirContentByRecordAndExpression()
        {
            string Render(int recNo, decimal price)
            {
                var th = helper("<[Section ShowEvery=odd]o[/Section][Section ShowEvery=even]e[$Goods.Name][/Section][Section HideIf=\"[$Goods.Price] > 10\"]cheap[/Section]>",
                    ti => ti.TokenName.ToLowerInvariant() == "section" ? CommonTemplateTokenHandlers.ProcessSection(ti, recNo, 3)
                        : ti.TokenName.ToLowerInvariant() == "/section" ? CommonTemplateTokenHandlers.ProcessSectionEnd(ti) : null);
                var goods = new Goods();
                goods["Name"] = "Tea";
                goods["Price"] = price;
                th.AddEntity("Goods", goods);
                string html = th.ProcessAsHtml();
                Assert.True(th.IsCurrentVisible);
                return html;
            }

            Assert.Equal("<ocheap>", Render(1, 5));
            Assert.Equal("<eTea>", Render(2, 12));
            Assert.Equal("<o>", Render(3, 10.5m));
        }
    }
}
