using System.Web;


using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;
using System.Reflection;
using TELVINIA.Utils;
using TELVINIA.Utils.Logging;

using FENDANIA.Portal.Common;
// ReSharper disable CheckNamespace

namespace FENDANIA.Portal
{
	// ReSharper restore CheckNamespace


	partial class PortalController
	{
		/// <summary>
		/// Implements functionality for calls to FENDANIA web services
		/// </summary>
		public class WS
		{
			public static object CallWS(MethodInfo mi, object instance, object[] args)
			{
				return CallWS(null, null, mi, instance, args);
			}

			/// <summary>
			/// Invokes ws method handling the login and logout
			/// </summary>
			/// <param name="loginMi"></param>
			/// <param name="logoutMi"></param>
			/// <param name="mi"></param>
			/// <param name="instance"></param>
			/// <param name="args"></param>
			/// <returns></returns>
			public static object CallWS(MethodInfo loginMi, MethodInfo logoutMi, MethodInfo mi, object instance, object[] args)
			{
				return QIWS.CallQIWS(loginMi, logoutMi, mi, instance, args);
			}
		}
	}
}
