/*
 * Builds the Web Forms controls and document-ready scripts that drive client-side address
 * autocomplete. CreateAutoCompleteControls adds a hidden suggestion container configured from
 * token properties, while CreateAutoCompleteCountryControls also publishes a delivery-country list
 * and wraps the caller's control in a panel with a drop-down. Both entry points first turn the
 * attribute name into an ID-friendly source name with Setsource and then call RegisterScript.
 * RegisterScript emits the autocomplete setup only once per parameters object, tracked by its
 * IsRegistered flag.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using TELVINIA.Utils;
using Newtonsoft.Json;
using FENDANIA.Portal.Entities;

namespace FENDANIA.Portal
{
  /// <summary>
  /// Autocomplete provider using service of geonames.org
  /// </summary>
  public class AddressAutocompleteProvider : IAddressAutocompleteProvider
  {
    /// <summary>
    /// Key used by MapCountries to read each country's display value;
    /// CreateAutoCompleteCountryControls assigns it before the country list is built.
    /// </summary>
    private string _displayAttribute;
    private IEnumerable<QICountry> _qicountries;

    public void CreateAutoCompleteControls(string attr, ref Control result, ref AddressAutocompleteJavascriptParameters adressValidatorJavascriptParameters, TokenInfo tokenInfo)
    {
      // Dots become underscores, so "Address.Street" gives the source "Address_Street" and the IDs
      // "Address_StreetSuggestionDiv" and "Address_StreetSuggestionUl".
      attr = Setsource(attr);
      RegisterScript(attr, ref adressValidatorJavascriptParameters);

      var control = new HtmlGenericControl("div");
      var ul = new HtmlGenericControl("ul");

      ul.Style["position"] = "relative";
      ul.Style["list-style-type"] = "none";
      control.Style["position"] = "absolute";
      control.Style["background-color"] = "white";
      // The container starts hidden and absolutely positioned, so it takes no layout space.
      control.Style["visibility"] = "hidden";

      control.ID = attr + "SuggestionDiv";
      ul.ID = attr + "SuggestionUl";

      // Each data attribute is written only when the token defines that property; otherwise it is
      // left off the markup.
      if (tokenInfo.HasProperty("AddressAutocompleteEnabled"))
      {
        control.Attributes["data-enabled"] = tokenInfo.GetPropertyValue("AddressAutocompleteEnabled");
      }

      if (tokenInfo.HasProperty("AddressAutocompleteItemsCount"))
      {
        control.Attributes["data-itemscount"] = tokenInfo.GetPropertyValue("AddressAutocompleteItemsCount");
      }
      if (tokenInfo.HasProperty("AddressAutocompleteDisplayFromCharCount"))
      {
        control.Attributes["data-DisplayFromCharCount"] = tokenInfo.GetPropertyValue("AddressAutocompleteDisplayFromCharCount");
      }

      // The list is nested in the div before the div is appended, so result ends with a div
      // holding the ul.
      control.Controls.Add(ul);
      result.Controls.Add(control);
    }

    public void CreateAutoCompleteCountryControls(string attr, ref Control result, ref AddressAutocompleteJavascriptParameters adressValidatorJavascriptParameters, string displayAttribute)
    {
      // Stored first because RegisterDeliveryCountriesScript reaches MapCountries, which reads
      // this field.
      _displayAttribute = displayAttribute;
      attr = Setsource(attr);
      RegisterScript(attr, ref adressValidatorJavascriptParameters);
      RegisterDeliveryCountriesScript();
      // Runs last because it replaces result through ref with a new panel that contains the
      // original control.
      GenerateComboBox(ref result, attr);

    }

    /// <summary>
    /// Registers script which defines the config for geonames plugin.
    /// </summary>
    private void RegisterScript(string attr, ref AddressAutocompleteJavascriptParameters adressValidatorJavascriptParameters)
    {
      AddressAutocompleteConfigData data = GetConfigData();
      var json = JsonConvert.SerializeObject(data);

      // Only the first call for a given parameters object registers the script, under its
      // JavascriptName; later calls with another attr add nothing.
      if (!adressValidatorJavascriptParameters.IsRegistered)
      {
        // For "Address_Street" this emits QIPortalAPI.addressAutocomplete("Address_Street",
        // {...}); followed by a line break.
        PortalController.WebPage.RegisterDocReadyScript(adressValidatorJavascriptParameters.JavascriptName, "QIPortalAPI.addressAutocomplete(\"" + attr + "\", " + json + ");\r\n");
        adressValidatorJavascriptParameters.IsRegistered = true;
      }
    }

    private class AddressAutocompleteConfigData
    {
      public string GeonamesApiKey { get; set; }
      public bool AddressAutocompleteEnabled { get; set; }
      public int NumberOfSuggestions { get; set; }
      public int StartSuggestingCharacterCount { get; set; }
      public int StartSuggestingTimeElapsedMs { get; set; }
      public List<DeliveryCountry> DeliveryCountries { get; set; }
      public DeliveryCountry DefaultCountry { get; set; }
    }

    public class DeliveryCountry
    {
      public string Code { get; set; }
      public string DisplayName { get; set; }
      public string InputValue { get; set; }
      public string ISOName { get; set; }
      public bool IsDefault { get; set; }
    }

    #region private METHODS

    /// <summary>
    /// Publishes the mapped countries as a JSON array assigned to QIPortalAPI.deliveryCountries,
    /// under the fixed key "DeliveryCountriesScript".
    /// </summary>
    private void RegisterDeliveryCountriesScript()
    {
      List<DeliveryCountry> countries = GetQICountries();
      var serializedData = JsonConvert.SerializeObject(countries);

      var script = $"QIPortalAPI.deliveryCountries = {serializedData};\r\n";
      PortalController.WebPage.RegisterDocReadyScript("DeliveryCountriesScript", script);
    }

    private void GenerateComboBox(ref Control result, string source)
    {
      Panel panel = new Panel()
      {
        ID = source + "_Panel"
      };

      DropDownList dropDown = new DropDownList
      {
        ID = source + "_DropDown"
      };

      // The original control goes in before the drop-down, so it renders first; with source
      // "Country" the IDs are "Country_Panel" and "Country_DropDown".
      panel.Controls.Add(result);
      panel.Controls.Add(dropDown);

      result = panel;
    }

    private AddressAutocompleteConfigData GetConfigData()
    {
      // Missing settings fall back to enabled "1", 7 suggestions, a 3-character start and a 600 ms
      // delay; a non-numeric setting makes int.Parse throw a FormatException.
      var addressAutocompleteConfigData = new AddressAutocompleteConfigData()
      {
        AddressAutocompleteEnabled = Tools.StringToBool(PortalController.Configuration.GetConfigurationValue("AddressAutocompleteEnabled") ?? "1"),
        NumberOfSuggestions = int.Parse(PortalController.Configuration.GetConfigurationValue("AddressAutocompleteItemsCount") ?? "7"),
        StartSuggestingCharacterCount = int.Parse(PortalController.Configuration.GetConfigurationValue("AddressAutocompleteDisplayFromCharCount") ?? "3"),
        StartSuggestingTimeElapsedMs = int.Parse(PortalController.Configuration.GetConfigurationValue("AddressAutocompleteDisplayDelayMs") ?? "600"),
        DefaultCountry = GetLegislativeCountry()
      };
      return addressAutocompleteConfigData;
    }

    private string Setsource(string input)
    {
      return input.Replace(".", "_");
    }

    /// <summary>
    /// Joins the two numbers with an underscore; IC 42 and U 3 give "42_3", which MapCountries
    /// extends to "42_3_0".
    /// </summary>
    private static string StringyfyICU(long IC, int U) => $"{IC}_{U}";

    private List<DeliveryCountry> GetQICountries()
    {
      var qicountry = new QICountriesSQLFactory().GetInstance() as QICountriesSQLFactory;
      // A null result becomes an empty list, so the mapping yields no countries and the script
      // serializes "[]".
      _qicountries = qicountry.GetAllEntities() ?? new List<QICountry>();

      return MapCountries(_qicountries);
    }

    private List<DeliveryCountry> MapCountries(IEnumerable<QICountry> qICountries)
    {
      var result = new List<DeliveryCountry>();

      foreach (QICountry country in qICountries)
      {
        var deliveryCountry = new DeliveryCountry();
        deliveryCountry.Code = country.CodeA2;
        deliveryCountry.InputValue = StringyfyICU(country.IC, country.U) + "_0";
        deliveryCountry.ISOName = country.ISOName;

        // Uses the value of the attribute named by _displayAttribute, falling back to ISOName when
        // that value is null.
        object displayObject = country[_displayAttribute];
        if (displayObject != null)
        {
          deliveryCountry.DisplayName = displayObject.ToString();
        }
        else
        {
          deliveryCountry.DisplayName = country.ISOName;
        }

        // Only a Default value of exactly 1 marks the country as default; every other value gives
        // false.
        if (country.Default == 1)
        {
          deliveryCountry.IsDefault = true;
        }
        else
        {
          deliveryCountry.IsDefault = false;
        }

        result.Add(deliveryCountry);
      }
      return result;
    }

    private DeliveryCountry GetLegislativeCountry()
    {
      var IC_and_U_value = PortalController.Configuration.GetConfigurationValue("eShop", "ISLegislative");

      // An exact string match is required; any other value, including null, selects the CZ entry.
      if ("740878,10".Equals(IC_and_U_value))
      {
        return new DeliveryCountry
        {
          Code = "SK",
          DisplayName = "Slovensko",
          InputValue = "SLOVAKIA"
        };
      }
      else
      {
        return new DeliveryCountry
        {
          Code = "CZ",
          DisplayName = "Česká republika",
          InputValue = "CZECHIA"
        };
      }
    }

    #endregion
  }
}
