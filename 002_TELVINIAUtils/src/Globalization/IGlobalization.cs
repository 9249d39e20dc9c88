namespace TELVINIA.Utils.Globalization {
  /// <summary>
  /// Specifies the properties and methods that might contain implementation of the internalization and translation support.
  /// </summary>
  /// <remarks>
  /// All translate methods expects that text is encoded using ICU format
  /// (implementig UniocdeString wrappring method of ICU, ICU text normalization and ICU string comparsion..)
  /// </remarks>
  public interface IGlobalization  {
    /// <summary>
    /// Language code of the current language in ICU form; all translate methods expect text in ICU
    /// form.
    /// </summary>
    string CurrentLanguageICU { get; }

    /// <summary>
    /// Replace all lists named as [ListName] with OR list of values [Value1]|[Value2]|[ValueN]
    /// </summary>
    /// <param name="text"></param>
    /// <returns></returns>
    string AutoFormatText(string text);

    /// <summary>
    /// Get translated text through the UI text ID
    /// </summary>
    /// <param name="textID"></param>
    /// <returns></returns>
    string GetText(string textID);

    /// <summary>
    /// Returns the text for the specified textID in the current language
    /// </summary>
    /// <param name="textID"></param>
    /// <param name="defaultText"></param>
    /// <returns></returns>
    string GetText(string textID, string defaultText);

    /// <summary>
    /// Returns the text for the specified textID in the current language
    /// </summary>
    /// <param name="textID">ID of text</param>
    /// <param name="redefinitionID">Default text redefinition for enums</param>
    /// <param name="defaultText">Default text if none found</param>
    /// <returns></returns>
    string GetText(string textID, string redefinitionID, string defaultText);

    /// <summary>
    /// Get translated info text through the UI text ID
    /// </summary>
    /// <param name="textID"></param>
    /// <returns></returns>
    string GetShortText(string textID);

    /// <summary>
    /// Returns the info text for the specified textID in the current language
    /// </summary>
    /// <param name="textID"></param>
    /// <param name="defaultText"></param>
    /// <returns></returns>
    string GetShortText(string textID, string defaultText);

    /// <summary>
    /// Returns the info text for the specified textID in the current language
    /// </summary>
    /// <param name="textID">ID of text</param>
    /// <param name="redefinitionID">Default text redefinition for enums</param>
    /// <param name="defaultText">Default text if none found</param>
    /// <returns></returns>
    string GetShortText(string textID, string redefinitionID, string defaultText);

    /// <summary>
    /// Check if the global text dictionary conatins enums text redirection from enum type text ID to UI text id.
    /// </summary>
    /// <param name="uiTextId"></param>
    /// <returns></returns>
    bool HasEnumTexts(string uiTextId);

    /// <summary>
    /// Get text ID of text for enum identified by enum type text ID and int ID
    /// </summary>
    /// <param name="uiTextId"></param>
    /// <param name="enumId"></param>
    /// <returns></returns>
    string GetEnumText(string uiTextId, int enumId);

    /// <summary>
    /// Get text ID of text for enum identified by enum type text ID and int ID redefined by given redefinition ID
    /// </summary>
    /// <param name="uiTextId"></param>
    /// <param name="redefinitionID"></param>
    /// <param name="enumId"></param>
    /// <returns></returns>
    string GetEnumText(string uiTextId, string redefinitionID, int enumId);

    /// <summary>
    /// Get text ID of text for enum identified by enum type text ID and enum ID value
    /// </summary>
    /// <param name="uiTextId"></param>
    /// <param name="enumId"></param>
    /// <returns></returns>
    string GetEnumText(string uiTextId, object enumId);

    /// <summary>
    /// Get UI text id used for redefinitions for enums for given UI text ID.
    /// </summary>
    /// <param name="uiTextID"></param>
    /// <returns></returns>
    string GetDefaultTextRedefinitionID(string uiTextID);

    /// <summary>
    /// Get redefined enum text by its UI text ID, its redefinition if exists and by object with enum id.
    /// </summary>
    /// <param name="uiTextID"></param>
    /// <param name="redefinitionID"></param>
    /// <param name="enumId"></param>
    /// <returns></returns>
    string GetRedefinedEnumText(string uiTextID, string redefinitionID, object enumId);

		/// <summary>
		/// Get redefined enum text by its UI text ID, its redefinition if exists and by int enum id.
		/// </summary>
		/// <param name="uiTextID"></param>
		/// <param name="redefinitionID"></param>
    /// <param name="enumId"></param>
		/// <returns></returns>
    string GetRedefinedEnumText(string uiTextID, string redefinitionID, int enumId);
  }
}
