/*
 * Runs commands given as an XML node, a name plus node, or a name plus arguments.
 */
using System.Xml;

namespace FENDANIA.Portal
{
	public interface ICommandExecutor
	{
		object Execute(XmlNode commandElement);
		object Execute(string commandName, XmlNode commandElement);
		object Execute(string commandName, params object[] args);
	}
}
