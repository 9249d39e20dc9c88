/*
 * Renders a star-rating widget for "Rating" template tokens. The constructor registers a global
 * token handler. For a matching token the handler marks it handled and returns nothing when the
 * current template item is hidden. Otherwise it includes the rater script, builds a document-ready
 * script whose options come from the token's properties, and returns a placeholder div.
 * toScriptNumber keeps the numeric options valid.
 */
using System;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;
using FENDANIA.Portal;
using System.Web;
using System.Net.Mail;
using TELVINIA.Utils;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace TELVINIA.QIPortal.Extensions.TemplateHandlers
{
  public class Rating
  {
    public Rating()
    {
      TemplateHelper.AddGlobalTokenHandler(tokenHandler);
    }

    private Control tokenHandler(TokenInfo tokenInfo)
    {
      TemplateHelper instance = TemplateHelper.GetInstanceFromToken(tokenInfo);
      // A null instance counts as active, so only a found, non-visible instance suppresses output.
      bool isInactive = (instance != null) && !instance.IsCurrentVisible;

      if (StringComparer.InvariantCultureIgnoreCase.Equals(tokenInfo.TokenName, "Rating"))
      {
        // Handled is set before the visibility check, so a hidden Rating token is still consumed
        // and renders nothing.
        tokenInfo.Handled = true;

        if (isInactive)
          return null;

        if (!PortalController.WebPage.IsScriptIncludeRegistered("jquery-rater"))
        {
          PortalController.WebPage.RegisterScriptInclude(FunctionModule.JavaScript, PortalController.WebPage.Instance, "jquery-rater",
            PortalController.WebPage.UseDebugScripts, "rater.min.js", "rater.js");
        }

        // Any readOnly text is reduced to the literal true or false, so only a script boolean
        // reaches the options.
        string readOnly = Tools.StringToBool(tokenInfo.GetPropertyValue("readOnly") ?? "false") ? "true" : "false";

        bool customContainer = tokenInfo.HasProperty("customTagId");
        // The default selector ".rating" matches the div created below when no custom tag is
        // given.
        string ratingId = tokenInfo.GetPropertyValue("customTagId") ?? ".rating";

        int initialValue = 0;
        // A failed parse leaves initialValue at 0; for example, "3.5" fails integer parsing and
        // yields 0.
        int.TryParse(tokenInfo.GetPropertyValue("initialValue", true) ?? "0", out initialValue);

        string script = "var options = {\n  max_value: " + toScriptNumber(tokenInfo.GetPropertyValue("maxValue", true), "5") + ",\n  step_size: " + toScriptNumber(tokenInfo.GetPropertyValue("stepSize", true), "1") + ",\n  initial_value: " + initialValue.ToString() + ",\n  selected_symbol_type: 'utf8_star',\n  cursor: 'default',\n  readonly: " + readOnly + ",\n  change_once: true,\n  ajax_method: 'POST',\n  url: 'Rating.aspx',\n  additional_data: { entity: '" + HttpUtility.JavaScriptStringEncode(tokenInfo.GetPropertyValue("entity")) + "', ic: '" + HttpUtility.JavaScriptStringEncode(tokenInfo.GetPropertyValue("ic", true))
                  + "', u: '" + HttpUtility.JavaScriptStringEncode(tokenInfo.GetPropertyValue("u", true)) + "' }\n};\n\n$('" + HttpUtility.JavaScriptStringEncode(ratingId) + "').rate(options);\n";
        PortalController.WebPage.RegisterDocReadyScript("rating", script);

        Control c = null;
        if (!customContainer)
        {
          // With customTagId set, no element is emitted and null is returned, so the page must
          // provide the target element itself.
          c = new LiteralControl(@"<div class=""rating""></div>");
        }

        return c;
      }
      else
        return null;
    }

    private static string toScriptNumber(string value, string defaultValue)
    {
      double number;
      // Null, unparsable, NaN or infinite input falls back to the default. Otherwise the value is
      // written with the round-trip format in invariant culture, so "2.5" stays "2.5" and "1e1"
      // becomes "10".
      if (value == null || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
          || double.IsNaN(number) || double.IsInfinity(number))
        return defaultValue;
      return number.ToString("R", CultureInfo.InvariantCulture);
    }
  }
}
