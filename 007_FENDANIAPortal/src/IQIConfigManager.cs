/*
 * Adds three GetUserConfiguration overloads to IConfigManager, keyed by a GUID, a string ID or a
 * configurable object.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using TELVINIA.Utils.Configuration;
using TELVINIA.Utils;
using FENDANIA.Portal.Extensions;
using TELVINIA.XmlScriptEngine;
using TELVINIA.Utils.Data;
using System.Security.Principal;
using TELVINIA.Web;
using System.IO.Compression;

namespace FENDANIA.Portal
{
	public interface IQIConfigManager : IConfigManager
	{
		object GetUserConfiguration(Guid configGuid);

		/// <summary>
		/// Every overload returns object, so callers cast the result to the type they expect.
		/// </summary>
		object GetUserConfiguration(string configId);

		object GetUserConfiguration(IConfigurable configurableObject);
	}
}
