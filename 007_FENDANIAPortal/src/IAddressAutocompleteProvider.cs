using System.Web.UI;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Represents Adress autocomplete provider.
	/// Consumes address data and provides controls for address autocomplete 
	/// </summary>
	public interface IAddressAutocompleteProvider
	{
		/// <summary>
		/// Creates adress autocomplete and its controls. 
		/// Also create javascript connectors to the MapService desired.
		/// </summary>
		/// <param name="attr"></param>
		/// <param name="result"></param>
		/// <param name="tokenInfo"></param>
		/// <param name="adressValidatorJavascriptParameters"></param>
		void CreateAutoCompleteControls(string attr, ref Control result, ref Entities.AddressAutocompleteJavascriptParameters adressValidatorJavascriptParameters, TokenInfo tokenInfo);

		/// <summary>
		/// Creates adress autocomplete and its controls. 
		/// Also create javascript connectors to the MapService desired.
		/// </summary>
		/// <param name="attr"></param>
		/// <param name="result"></param>
		/// <param name="adressValidatorJavascriptParameters"></param>
		/// <param name="displayAttribute"></param>
		void CreateAutoCompleteCountryControls(string attr, ref Control result, ref Entities.AddressAutocompleteJavascriptParameters adressValidatorJavascriptParameters, string displayAttribute);
	}
}
