/*
 * A read-only text entry keyed by portal id and language.
 */
namespace FENDANIA.Portal
{	
	public interface IUIText
	{
		string PortalID { get; }
		string Language { get; }
		string Text { get; }
	}
}
