/*
 * Turns a template, named by a path and a template name, into a web Control.
 */
using System.Web.UI;


namespace FENDANIA.Portal
{
    public interface ITemplateHandler
    {
        Control ProcessTemplate(string path, string templateName);
    }
}
