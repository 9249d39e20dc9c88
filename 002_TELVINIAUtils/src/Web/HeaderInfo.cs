/*
 * Holds an HTTP header name with a flag marking it restricted.
 */
namespace TELVINIA.Utils.Web
{
	class HeaderInfo
	{
		public string HeaderName;
		public bool IsRestricted;

		public HeaderInfo(string sHeaderName ,bool bIsRestricted)
		{
			HeaderName  = sHeaderName;
			IsRestricted= bIsRestricted;
		}
	}
}
