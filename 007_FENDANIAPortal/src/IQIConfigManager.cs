using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;

using TELVINIA.Utils.Configuration;
using TELVINIA.Utils;
using FENDANIA.Portal.Properties;
using FENDANIA.Portal.Extensions;
using FENDANIA.Portal.Installer;
using TELVINIA.XmlScriptEngine;
using TELVINIA.Utils.Data;
using System.Security.Principal;
using FENDANIA.Portal.Utils;
using TELVINIA.Web;
using FENDANIA.Portal.Diagnostics;
using System.IO.Compression;

namespace FENDANIA.Portal
{
	public interface IQIConfigManager : IConfigManager
	{
		/// <summary>
		/// Returns the user's configuration, found by GUID, by ID or from a configurable object.
		/// </summary>
		object GetUserConfiguration(Guid configGuid);

		object GetUserConfiguration(string configId);

		object GetUserConfiguration(IConfigurable configurableObject);
	}
}
