/*
 * Returns the database schema prefix from the "DatabaseOwner" configuration value, falling back to
 * "dbo." when the value is missing or cannot be read, and can return it without the trailing dot.
 */
using System;
using TELVINIA.Utils.Configuration;
using static TELVINIA.Utils.ServiceContainer;

namespace FENDANIA.Portal
{
	/// <summary>
	/// Pomocna trida pro praci nad aplikacnim serverem
	/// </summary>
	public class CommonPortalUtils
	{
		/// <summary>
		/// Strips one trailing dot when noDot is true, so a configured "sales" becomes "sales." and
		/// then "sales".
		/// </summary>
		public static string GetDBSchema(bool noDot)
		{
			string result = GetDBSchema();
			if (noDot && !string.IsNullOrEmpty(result) && result.EndsWith("."))
				result = result.Substring(0, result.Length - 1);
			return result;
		}

		public static string GetDBSchema()
		{
			string result = null;
			// Any failure while resolving the config manager or reading the value is swallowed,
			// and the default schema is used instead.
			try
			{
				IConfigManager configManager = ApplicationServiceContainer.GetService<IConfigManager>();
				result = configManager?.GetValue("DatabaseOwner");
			}
			catch {  }
			if (string.IsNullOrEmpty(result))
				result = "dbo.";
			else if (!result.EndsWith("."))
				result += ".";
			return result;
		}
	}
}
