/*
 * Objects that accept a TokenInfo through SetToken.
 */
namespace FENDANIA.Portal
{
	public interface ITokenAware
	{
		void SetToken(TokenInfo tokenInfo);
	}
}
