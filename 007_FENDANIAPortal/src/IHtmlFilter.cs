/*
 * Takes HTML and returns processed HTML; textId is optional and defaults to null.
 */
namespace FENDANIA.Portal
{
	public interface IHtmlFilter
	{
		string ProcessHtml(string html, string textId = null);
	}
}
