/*
 * Builds the placeholder div for a client-side file upload widget and registers the scripts that
 * drive it. CreateControl reads limits, size and style settings from the TokenInfo and turns the
 * limits into byte counts and a file count. It registers the widget script and a locale script
 * chosen from the current culture. At PreRender it registers a document-ready call to
 * QIPortalAPI.FileUpload with those values and a JSON table of translated texts. The private
 * helpers supply the id, the locale name, the byte sizes and those texts.
 */
using FENDANIA.Portal;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace FENDANIA.Helpdesk.src
{
  public class FileUpload
  {
    /// <summary>
    /// Created once per instance in the constructor; CreateControl sets its ID and attribute and
    /// returns this same object.
    /// </summary>
    private HtmlGenericControl _result;
    private string _maxFileSize;
    private string _maxTotalFileSize;
    private string _maxNumberOfFiles;
    private string _allowedFileTypes;
    private string _width;
    private string _height;
    private string _class;
    public FileUpload()
    {
      _result = new HtmlGenericControl("div");
    }
    public Control CreateControl(TokenInfo tokenInfo)
    {
      // Missing size and count limits stay null so that below they become the maximum value of
      // their type, meaning no limit; the other settings fall back to fixed defaults.
      _maxFileSize = tokenInfo.GetPropertyValue("MaxFileSize") ?? null;
      _maxTotalFileSize = tokenInfo.GetPropertyValue("MaxTotalFileSize") ?? null;
      _maxNumberOfFiles = tokenInfo.GetPropertyValue("MaxNumberOfFiles") ?? null;
      _allowedFileTypes = tokenInfo.GetPropertyValue("AllowedFileTypes") ?? "";
      _width = tokenInfo.GetPropertyValue("Width") ?? "525";
      _height = tokenInfo.GetPropertyValue("Height") ?? "200";
      _class = tokenInfo.GetPropertyValue("Class") ?? "UppyStyleClass";
      string id = CreateId();
      string language = SetCurrentLocale(PortalController.Globalization.CurrentLanguageCultureName);
      // Limits may be plain byte counts or a number with a unit, e.g. "10 MB" becomes 10000000 via
      // GetSizeInBytes.
      long maxFileSize = _maxFileSize == null ? long.MaxValue : GetSizeInBytes(_maxFileSize);
      long maxTotalFileSize = _maxTotalFileSize == null ? long.MaxValue : GetSizeInBytes(_maxTotalFileSize);
      int maxNumberOfFiles = _maxNumberOfFiles == null ? int.MaxValue : int.Parse(_maxNumberOfFiles);

      PortalController.WebPage.RegisterScriptInclude(FunctionModule.All, PortalController.WebPage.Instance, "UppyFileUpload", "UppyFileUpload.min.js", "UppyFileUpload.js");
      PortalController.WebPage.RegisterScriptInclude(FunctionModule.All, PortalController.WebPage.Instance, "UppyFileUploadLocale", "uppyFileUploadLocales/" + language + ".min.js", "uppyFileUploadLocales/" + language + ".js");

      // The script is registered at PreRender, and the JSON of texts goes through
      // JavaScriptStringEncode because it is passed inside a single-quoted JavaScript string
      // argument.
      _result.PreRender += delegate (object e, EventArgs s)
      {
        PortalController.WebPage.RegisterDocReadyScript("UppyFileUpload", $"QIPortalAPI.FileUpload('{id}','{maxFileSize}','{maxTotalFileSize}','{maxNumberOfFiles}','{_allowedFileTypes}','{language}','{_width}','{_height}','{HttpUtility.JavaScriptStringEncode(GetJsonLocales())}','{_class}');\n");
      };
      _result.ID = id;
      _result.Attributes.Add("uploadId", id);
      return _result;
    }
    /// <summary>
    /// Reads the leading digits as the number and the rest, trimmed and upper-cased, as a decimal
    /// unit (B, KB, MB, GB in powers of 1000); a string with no B anywhere is parsed whole as
    /// bytes. Example: "5 kb" contains "b", the digits give 5, and the unit "KB" makes 5 * 1000 =
    /// 5000. An unknown unit such as "TB" throws, and a string with no leading digits fails in
    /// long.Parse.
    /// </summary>
    private static long GetSizeInBytes(string s)
    {
      long size;
      if (s.IndexOf("B", StringComparison.InvariantCultureIgnoreCase) > -1)
      {
        int i = 0;
        for (; i < s.Length; i++)
        {
          if (char.IsNumber(s[i]))
            continue;
          break;
        }
        size = long.Parse(s.Substring(0, i));
        if (i < s.Length)
        {
          string text = s.Substring(i).Trim().ToUpperInvariant();
          switch (text)
          {
            case "B":
              break;
            case "KB":
              size *= 1000L;
              break;
            case "MB":
              size *= 1000000L;
              break;
            case "GB":
              size *= 1000000000L;
              break;
            default:
              throw new Exception("Invalid unit: " + text);
          }
        }
      }
      else
      {
        size = long.Parse(s);
      }
      return size;
    }
    /// <summary>
    /// Maps the culture name to the name of a locale script file. Only "cs-CZ" is matched as a full
    /// culture, the rest as bare language codes, so e.g. "de" gives "de_DE" while "de-AT" or any
    /// unmatched name falls back to "en".
    /// </summary>
    private string SetCurrentLocale(string language)
    {
      switch (language)
      {
        case "cs-CZ":
          return "cs_CZ";
        case "en":
          return "en";
        case "sk":
          return "sk_SK";
        case "pl":
          return "pl_PL";
        case "de":
          return "de_DE";
        case "ru":
          return "ru_RU";
        case "bg":
          return "bg_BG";
        case "hu":
          return "hu_HU";
        case "hr":
          return "hr_HR";
        case "fr":
          return "fr_FR";
        case "es":
          return "es_ES";
        case "pt":
          return "pt_PT";
        case "tr":
          return "tr_TR";
      }
      return "en";
    }
    /// <summary>
    /// Returns a fixed id, so the div ID, its uploadId attribute and the script argument all share
    /// it.
    /// </summary>
    private string CreateId()
    {
      return "UppyFileUpload";
    }
    /// <summary>
    /// Keys whose text is still the "N/A" sentinel are left out of the JSON, so the script receives
    /// only texts that were found.
    /// </summary>
    private string GetJsonLocales()
    {
      Dictionary<string, string> locales = new Dictionary<string, string>();
      foreach ((string input, string item) in GetQiTexts())
      {
        if (item != "N/A")
        {
          locales[input] = item;
        }
      }
      return Newtonsoft.Json.JsonConvert.SerializeObject(locales);
    }
    /// <summary>
    /// Pairs widget text keys with portal translations; "N/A" is the fallback for texts without a
    /// usable default, and the %{...} suffixes are placeholders left for the client side.
    /// </summary>
    private List<(string, string)> GetQiTexts()
    {
      List<(string, string)> locales = new List<(string, string)>();
      locales.Add(("cancel", PortalController.Globalization.GetText("Text.Cancel", "N/A")));
      locales.Add(("back", PortalController.Globalization.GetText("Text.Back", "N/A")));
      locales.Add(("addMore", PortalController.Globalization.GetText("Text.AddMore", "Přidat další")));
      locales.Add(("dropPasteFiles", CreatedropPasteFilesText()));
      locales.Add(("browseFiles", PortalController.Globalization.GetText("Text.Browse", "procházet")));
      locales.Add(("noDuplicates", AppendKeyword(PortalController.Globalization.GetText("Text.AttachmentAlreadyAdded", "N/A"), " %{fileName}")));
      locales.Add(("exceedsSize", AppendKeyword(PortalController.Globalization.GetText("Text.AttachmentTooLarge", "N/A"), "file: %{file} size: %{size}")));
      locales.Add(("failedToUpload", AppendKeyword(PortalController.Globalization.GetText("Text.AttachmentUploadError", "N/A"), " %{file}")));
      return locales;
    }
    private string CreatedropPasteFilesText()
    {
      // A {Text.Browse} token in the translation marks where the browse link goes and is turned
      // into the %{browse} placeholder; without it the placeholder is appended at the end.
      string text = PortalController.Globalization.GetText("Text.DropHereOr", "Přetáhněte soubory sem nebo");
      if (text.Contains("{Text.Browse}"))
      {
        text = text.Replace("{Text.Browse}", "%{browse}");
      }
      else
      {
        text += " %{browse}";
      }
      return text;
    }
    /// <summary>
    /// Passes the "N/A" sentinel through unchanged so GetJsonLocales can still drop it; a found
    /// text gets the suffix, e.g. "Already added" becomes "Already added %{fileName}".
    /// </summary>
    private string AppendKeyword(string input, string end)
    {
      if (input != "N/A")
        return input + end;
      return "N/A";
    }
  }
}
