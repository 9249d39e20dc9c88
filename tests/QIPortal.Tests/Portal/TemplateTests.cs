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
            public Goods() { propertiesList.AddRange(new[] { "Name", "Price" }); }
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
        public void PairTokenHoldsItsContentAndHidesIt()
        {
            var th = helper("a[If Show=0]b[$Goods.Name][/If]c[If Show=1]d[/If]", ti =>
            {
                var h = TemplateHelper.GetInstanceFromToken(ti);
                ti.Handled = true;
                ti.IgnoreProperties = true;
                if (ti.TokenName == "If")
                {
                    ti.PairType = TokenPairType.OpenTag;
                    bool show = ti.GetPropertyValue("Show") == "1";
                    h.RegisterPairToken(show);
                    return new PlaceHolder { Visible = show };
                }
                ti.PairType = TokenPairType.CloseTag;
                h.UnregisterPairToken();
                return null;
            });
            Assert.Equal("acd", th.ProcessAsHtml());
            Assert.True(th.IsCurrentVisible);
        }
    }
}
