/*
 * Callback given a field name, its value and the token; it returns an object.
 */
namespace FENDANIA.Portal
{
	public delegate object FormatFieldValueDelegate(string fieldName, object value, TokenInfo tokenInfo);
}
