/*
 * Callback given a token, variable name, value and setValue flag; it returns an object and sets
 * the out handled flag.
 */
namespace FENDANIA.Portal
{
	public delegate object EvalVariableValueDelegate(TokenInfo tokenInfo, string variableName, object value, bool setValue, out bool handled);
}
