/*
 * Turns a token's glyphType into a stylesheet link that is injected into the page, and returns the
 * token's glyphName as the class string. The stylesheet URL is looked up under a Glyphs
 * configuration node, in a Glyph element whose Type attribute equals the glyph type. The user
 * configuration is checked first, then the general configuration. When neither has a Url
 * attribute, nothing is registered and ReadGlyphConfiguration returns false.
 */
using System.Xml;

namespace FENDANIA.Portal.src
{
    public static class GlyphHelper
    {
        public static string CreateGlyphClassString(TokenInfo tokenInfo)
        {
            string glyphType = tokenInfo.GetPropertyValue("glyphType");
            if (glyphType == null)
            {
                return null;
            }

            // The result is ignored: glyphName is returned even when no stylesheet URL is
            // configured.
            ReadGlyphConfiguration(glyphType);

            return tokenInfo.GetPropertyValue("glyphName");
        }

        public static bool ReadGlyphConfiguration(string glyphType)
        {
            if (glyphType == null)
            {
                return false;
            }
            QIConfigurationManager confMan = PortalController.Configuration.GetConfigurationManager() as QIConfigurationManager;
            var link = GetLinkFromUserConfiguration(confMan, glyphType);
            if (link == null)
            {
                link = GetLinkFromConfiguration(confMan, glyphType);
                if (link == null)
                {
                    return false;
                }
            }
            // The glyph type is pasted into a variable name, so it must form a valid JavaScript
            // identifier; for example, "fa" gives a variable named falink.
            var script = "let " + glyphType + "link = document.createElement('link');\r\n"
                    + glyphType + "link.rel = 'stylesheet';\r\n"
                    + glyphType + "link.href = '" + link + "';\r\n"
                    + "document.head.appendChild(" + glyphType + "link);\r\n";

            // The script is registered under the glyph type as its key.
            PortalController.WebPage.RegisterDocReadyScript(glyphType, script);
            return true;
        }

        private static string GetLinkFromUserConfiguration(QIConfigurationManager confMan, string glyphType)
        {
            var config = confMan.GetUserConfiguration("Glyphs") as XmlNode;
            var configNode = config?.SelectSingleNode("Glyph[@Type='" + glyphType + "']");
            return configNode?.Attributes?["Url"]?.InnerText;
        }

        private static string GetLinkFromConfiguration(QIConfigurationManager confMan, string glyphType)
        {
            var config = confMan.GetConfiguration("Glyphs") as XmlNode;
            var configNode = config?.SelectSingleNode("Glyph[@Type='" + glyphType + "']");
            return configNode?.Attributes?["Url"]?.InnerText;
        }
    }
}
