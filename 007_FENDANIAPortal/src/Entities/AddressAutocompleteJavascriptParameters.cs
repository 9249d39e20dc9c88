/*
 * Carries two settable values: a registration flag and a JavaScript name.
 */
namespace FENDANIA.Portal.Entities
{
    public class AddressAutocompleteJavascriptParameters
    {
        public bool IsRegistered { get; set;}
        public string JavascriptName { get; set; }
    }
}
