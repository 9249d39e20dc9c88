/*
 * Invokes a web-service method by reflection through FastInvoker and retries it after failures. On
 * an exception, the message chain is searched for an invalid-ticket error. If a login method is
 * given, it is called with the configured user and decrypted password, and its result is written
 * into the first argument. Failures are logged and slept on until the retry count is reached.
 * After that the exception is rethrown, except for two listed messages, which wait 10 s and retry.
 */
#region Using

using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using TELVINIA.Utils;
using TELVINIA.Utils.Configuration;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Reflection;
using FENDANIA.Portal.Security;

#endregion

namespace FENDANIA.Portal
{
	public static class QIWS
	{
		public static object CallQIWS(MethodInfo mi, object instance, object[] args)
		{
			return CallQIWS(null, null, mi, instance, args);
		}

		public static object CallQIWS(MethodInfo loginMi, MethodInfo logoutMi, 
									  MethodInfo mi, object instance, object[] args)
		{
			return CallQIWS(loginMi, logoutMi, mi, instance, args, 3, 1000);
		}

		public static object CallQIWS(MethodInfo loginMi, MethodInfo logoutMi, 
			MethodInfo mi, object instance, object[] args,
			int retries, int errorSleepTime)
		{
			object result;
			int counter = 0;

			while (true)
			{
				try
				{
					counter++;
					result = FastInvoker.InvokeMethod(mi, instance, args);
				}
				catch(Exception e)
				{
					Exception inner = e;
					bool invalidTicket = false;

					// Walks the InnerException chain; after the loop, inner is the matching
					// exception, or null when none matched, in which case the log below uses e.
					while (inner != null)
					{
						string message = inner.Message;

						if(message != null && message.IndexOf("Ticket is invalid", StringComparison.InvariantCultureIgnoreCase) > -1)
						{
							invalidTicket = true;
							break;
						}

						inner = inner.InnerException;        
					}

					// Re-login is skipped when the failing call is itself the login or logout
					// method, which avoids recursing into login.
					if (invalidTicket && loginMi != null && !mi.Equals(loginMi) && !mi.Equals(logoutMi))
					{
						IConfigManager configManager = ServiceContainer.ApplicationServiceContainer.GetService<IConfigManager>();
						if(configManager != null)
						{
							string user = configManager.GetValue((string)null, "LoginIS");
							string passwordEnc = configManager.GetValue((string)null, "PasswordIS");
							string ticketIS;

							using (AesQI aes = new AesQI())
							{
								// This overload calls login without re-login and with the default
								// 3 tries, 1000 ms apart.
								ticketIS = CallQIWS(loginMi, instance, new object[] { user, aes.Decrypt(passwordEnc) }) as string;
							}

							// The method's first argument is expected to hold the value that login
							// returns.
							args[0] = ticketIS;
						}
					}

					if (e is ThreadAbortException)
					{
						// We must prevent the thread to be aborted, otherwise the service is aborted
						LocalDataStoreSlot dataSlot = Thread.GetNamedDataSlot("System.AbortRequested");
						Thread.SetData(dataSlot, true);
						Thread.ResetAbort();

						// Setting counter to retries sends the abort to the rethrow branch.
						counter = retries;
					}

					// With retries 3, failures on attempts 1 and 2 are logged and slept on; a
					// failure on attempt 3 goes to the else branch.
					if (counter < retries)
					{
						ILogProvider logProvider = ServiceContainer.ApplicationServiceContainer.GetService<ILogProvider>();
						if (logProvider != null)
						{
							logProvider.LogItem(LogItemTypes.Exception, null, null, "CalQIWS", null, "Exception calling ws method: " + mi.Name + ", Error message: " + (inner ?? e).Message, e.StackTrace);
						}
						
						Thread.Sleep(errorSleepTime);
					}
					else
					{
						if(e is TargetInvocationException)
						{
							e = e.InnerException;
							if(e.Message.IndexOf("During waiting for response client process another request to application server", StringComparison.InvariantCultureIgnoreCase) > -1 ||
								e.Message.IndexOf("Bad Gateway", StringComparison.InvariantCultureIgnoreCase) > -1)
							{
								ILogProvider logProvider = ServiceContainer.ApplicationServiceContainer.GetService<ILogProvider>();
								if (logProvider != null)
								{
									logProvider.LogItem(LogItemTypes.Exception, null, null, "CalQIWS", null, "Exception calling ws method: " + mi.Name + ", Error message: " + e.Message, e.StackTrace);
								}

								// counter keeps growing past retries, so every later failure of
								// this kind also waits 10 s and retries, with no limit.
								Thread.Sleep(10000);
							}
							else
							{
								throw e;
							}
						}
						else
						{
							throw;
						}
					}

					continue;
				}
				break;
			}

			return result;
		}
	}
}
