using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using TELVINIA.Utils.Security;
using System.DirectoryServices;
using System.Security.Permissions;
using System.Linq;
using TELVINIA.Utils.Collections;
using System.Text;
using System.DirectoryServices.AccountManagement;
using System.Collections;
using System.Web;
using System.Web.Security;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Data;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Common;
using FENDANIA.Portal.Events;


namespace FENDANIA.Portal
{
	public partial class PortalController
    {
        /// <summary>
        /// Class represents security features used in the application.
        /// </summary>
        public partial class Security
        {
			static Security()
			{
				PortalController.Events.AddGlobalHandler<IConfigManagerInitializedEvent>(configManagerInitialized);
			}

			private static void configManagerInitialized(IConfigManagerInitializedEvent appevent)
			{
				InitializeLdapSettings();
			}


			private static object _localSync = new object();

			private static LdapSettings _ldapSettings;
			private static object _ldapLock = new object();
			private const string _ticketAccessRightsName = "User.AccessRights";
			private const string _ticketLoginName = "User.LoginName";
			private static byte[] _securityIV = null;
			private static byte[] _securityKey = null;

			[ThreadStatic]
			private static bool _isSuperAdminThread = false;

			public static bool IsSuperAdminThread
			{
				get
				{
					if (_isSuperAdminThread && System.Threading.Thread.CurrentThread.Name == null)
						_isSuperAdminThread = false;

					return _isSuperAdminThread || "QIPortal.SystemThread".Equals(System.Threading.Thread.CurrentThread.Name);
				}
				set
				{
					_isSuperAdminThread = value;
					if (value && System.Threading.Thread.CurrentThread.Name == null)
						System.Threading.Thread.CurrentThread.Name = "QIPortal.SystemThread";
				}
			}


			/// <summary>
			/// Vraci pole prav nad funkcemi pro uzivatele, vcetne prav zdedenych od nadrazenych loginu.
			/// </summary>
			/// <param name="user"></param>
			/// <returns></returns>
			public static IQIAccessRights[] GetUserAccessRights(IUser user)
			{
				Condition c;
				IQIUser qiUser = user as IQIUser;
				if (qiUser != null)
				{
					c = PortalUtils.AddICUCondition("LoginIC", "LoginU", qiUser);
				}
				else
				{
					c = new SqlEntityCondition("Login", (object)user.Login, ComparsionOperator.Equals);
				}

				IQIExternalLoginRelations[] parents = Entity.GetEntities<IQIExternalLoginRelations>(c);
				IQIAccessRights[] ar = Entity.GetEntities<IQIAccessRights>(c);

				if (parents != null && parents.Length > 0)
				{
					Condition where = null;
					foreach (IQIExternalLoginRelations r in parents)
					{
						where = PortalUtils.AddICUCondition(where, "LoginIC", "LoginU", r.ParentLoginIC, r.ParentLoginU, LogicalOperator.Or);
					}

					IQIAccessRights[] arr = Entity.GetEntities<IQIAccessRights>(where);

					if (arr != null && arr.Length > 0)
					{
						var rightsTmp = new Dictionary<string, IQIAccessRights>();
						for (int i = 0; i < arr.Length; i++)
						{
							IQIAccessRights r = arr[i];
							IQIAccessRights ar2;
							if (rightsTmp.TryGetValue(r.FunctionName, out ar2))
							{
								ar2.AccessRights |= r.AccessRights;
							}
							else
							{
								rightsTmp.Add(r.FunctionName, r);
							}
						}

						if (ar != null)
						{
							for (int i = 0; i < ar.Length; i++)
							{
								IQIAccessRights r = ar[i];
								IQIAccessRights ar2;
								if (rightsTmp.TryGetValue(r.FunctionName, out ar2))
								{
									ar2.AccessRights = r.AccessRights;
								}
								else
								{
									rightsTmp.Add(r.FunctionName, r);
								}
							}
						}

						ar = rightsTmp.Values.ToArray();
					}
				}

				return ar;
			}

			public static void InitializeAccessRights(TELVINIA.Utils.Web.IInstanceTicket ticket, IUser user)
			{
				if (user == null)
					user = ticket.Items["User"] as IUser;

				if (user == null)
					return;

				lock (ticket.SyncRoot)
				{
					ticket.Items[_ticketAccessRightsName] = GetUserAccessRights(user);
					ticket.Items[_ticketLoginName] = user.Login;
				}
			}
			private static void checkAccessRightsInitialization(IUser user)
			{
				TELVINIA.Utils.Web.IInstanceTicket ticket = GetTicket();
				string login = user?.Login ?? "Anonymous";

				try
				{
					if (ticket != null && (!ticket.Items.Contains(_ticketAccessRightsName) || ticket.Items[_ticketLoginName] as string != login))
					{
						InitializeAccessRights(ticket, user);
					}
				}
				catch (Exception)
				{
					string message = (ticket == null ? "ticket is null\n" : "ticket is not null\n") +
						(ticket != null && ticket.Items == null ? "ticket items is null\n" : "ticket items is not null\n") +
						(user == null ? "user is null\n" : "user is not null\n");
					Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Information, "checkAccessRightsInitialization", null, message);

					throw;
				}
			}

			/// <summary>
			/// Gets the access rights of the current user for the specified action.
			/// </summary>
			/// <param name="functionName">Specified action.</param>
			/// <returns>Access rights.</returns>
			public static int GetAccessRights(string functionName)
			{
				return GetAccessRights(functionName, GetUser());
			}

			/// <summary>
			/// Gets the access rights of the specified user for the specified action.
			/// </summary>
			/// <param name="functionName">Specified action.</param>
			/// <param name="user">Current user.</param>
			/// <returns>Access rights.</returns>
			public static int GetAccessRights(string functionName, IUser user)
			{
				if (IsSuperAdminThread)
					return (int)AccessTypes.FullAccess;

				checkAccessRightsInitialization(user);

				int retVal = (int)AccessTypes.None;

				if (user == null)
				{
					if (HttpCallContext.Current != null &&
						HttpCallContext.Current.User != null &&
						HttpCallContext.Current.User.Identity != null &&
						HttpCallContext.Current.User.Identity.IsAuthenticated)
						return (int)AccessTypes.FullAccess;
					else
						return retVal;
				}

				IQIAccessRights[] rights = null;
				TELVINIA.Utils.Web.IInstanceTicket ticket = GetTicket();
				if (ticket != null)
				{
					lock (ticket.SyncRoot)
					{
						if (ticket.Items != null)
							rights = ticket.Items[_ticketAccessRightsName] as IQIAccessRights[];

						if (rights == null)
							return retVal;

						for (int i = 0; i < rights.Length; i++)
						{
							IQIAccessRights right = rights[i];
							if (right.FunctionName.Equals(functionName, StringComparison.InvariantCultureIgnoreCase))
								return right.AccessRights;
						}
					}
				}

				return retVal;
			}

			/// <summary>
			/// Determines whether the current user has access rights to the represented function.
			/// </summary>
			/// <param name="functionName">Represented function.</param>
			/// <returns>True if current user has access rights to the represented function.</returns>
			public static bool HasAccessRights(string functionName)
			{
				return HasAccessRights(functionName, AccessTypes.Execute);
			}

			/// <summary>
			/// Determines whether the current user has access rights to the represented function of the specific type of service.
			/// </summary>
			/// <param name="functionName">Represented function.</param>
			/// <param name="type">Type of the service.</param>
			/// <returns>True if current user has access rights to the represented function of the specific type of service.</returns>
			public static bool HasAccessRights(string functionName, AccessTypes type)
			{
				return HasAccessRights(functionName, GetUser(), type);
			}

			/// <summary>
			/// Determines whether the specified user has access rights to the represented function.
			/// </summary>
			/// <param name="functionName">Represented function.</param>
			/// <param name="user">Specified user.</param>
			/// <returns>True if current user has access rights to the represented function of the specific type of service.</returns>
			public static bool HasAccessRights(string functionName, IUser user)
			{
				return HasAccessRights(functionName, user, AccessTypes.Execute);
			}

			/// <summary>
			/// Determines whether the specified user has access rights to the represented function of the specific type of service.
			/// </summary>
			/// <param name="functionName">Represented function.</param>
			/// <param name="user">Specified user.</param>
			/// <param name="type">Type of the service.</param>
			/// <returns>True if current user has access rights to the represented function of the specific type of service</returns>
			public static bool HasAccessRights(string functionName, IUser user, AccessTypes type)
			{
				if (IsSuperAdminThread)
					return true;

				checkAccessRightsInitialization(user);

				if (TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue(null, "DevelopmentPortal")) && 
					TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue("IgnoreAccessRights")))
					return true;

				int requiredAccess = (int)type;

				functionDefinition[] funcs = getExternalFuncsDefs();
				if (funcs != null)
				{
					for (int i = 0; i < funcs.Length; i++)
					{
						functionDefinition f = funcs[i];
						if (functionName.Equals(f.FunctionID))
						{
							if (f.CheckAccessRights && (GetAccessRights(functionName, user) & requiredAccess) != requiredAccess)
								return false;

							bool isAnonymous = user == null || user.IsAnonymous;
							switch (f.DisallowedUserType)
							{
								case functionDefinition.DisallowedUserTypes.Anonymous:
									if (isAnonymous)
										return false;
									break;
								case functionDefinition.DisallowedUserTypes.Authenticated:
									if (!isAnonymous)
										return false;
									break;
							}
							return true;
						}
					}
				}
				return false;
			}

			public static void ClearAccessRights()
			{
				var ticket = GetTicket();
				ClearAccessRights(ticket);
			}

			public static void ClearAccessRights(TELVINIA.Utils.Web.IInstanceTicket ticket)
			{
				if (ticket == null || ticket.Items == null)
					return;

				ticket.Items.Remove(_ticketAccessRightsName);
			}

			/// <summary>
			/// Determines whether the current user has access rights to the represented function.
			/// </summary>
			/// <param name="functionName">Represented function.</param>
			/// <returns>True if current user has access rights to the represented function.</returns>
			public static bool IsAccessible(string functionName)
			{
				return IsAccessible(functionName, GetUser());
			}

			/// <summary>
			/// Determines whether the specified user has access rights to the represented function.
			/// </summary>
			/// <param name="functionName">Represented function.</param>
			/// <param name="user">Specified user.</param>
			/// <returns></returns>
			public static bool IsAccessible(string functionName, IUser user)
			{
				if (TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue(null, "DevelopmentPortal")) && TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue("IgnoreAccessRights")))
					return true;

				if (!CheckAllowedFunction(functionName))
					return false;

				return HasAccessRights(functionName, user);
			}

			public static bool CheckAllowedFunction(string functionName)
			{
				System.Web.Caching.Cache cache = null;
				if (HttpCallContext.Current != null)
					cache = HttpCallContext.Current.Cache;

				string[] funcs = cache?.Get("QIPortalController.AllowedFunctions") as string[];
				if (funcs == null)
				{
					var fd = getExternalFuncsDefs();
					if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(fd) == false)
					{
						funcs = new string[fd.Length];

						for (int i = 0; i < fd.Length; i++)
						{
							functionDefinition f = fd[i];
							funcs[i] = f.FunctionID.Trim().ToLowerInvariant();
						}

						if (cache != null)
						{
							cache.Insert("QIPortalController.AllowedFunctions", funcs, null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
						}
					}
				}

				if (funcs == null || funcs.Length == 0)
					return IsSuperAdminThread;

				if (Array.IndexOf<string>(funcs, functionName.ToLowerInvariant()) > -1)
					return true;

				else
					return false;
			}

			private static functionDefinition[] getExternalFuncsDefs()
			{
				functionDefinition[] funcsDefs = null;

				System.Web.Caching.Cache cache = null;
				if (HttpCallContext.Current != null)
					cache = HttpCallContext.Current.Cache;

				if (cache != null)
					funcsDefs = cache.Get("QIPortalController.AllowedFunctionsDefs") as functionDefinition[];

				if (TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(funcsDefs) == false)
					return funcsDefs;

				string encoded = Configuration.GetConfigurationValue(null, "AllowedFuncs");
				if (string.IsNullOrEmpty(encoded) == false)
				{
					string strFunctions = null;
					try
					{
						using (FENDANIA.Portal.Security.AesQI dec = new FENDANIA.Portal.Security.AesQI())
						{
							if (encoded.StartsWith("gz_"))
							{
								byte[] data = dec.DecryptData(encoded.Substring(3));
								strFunctions = Compression.UnzipText(data);
							}
							else
							{
								strFunctions = dec.Decrypt(encoded);
							}
						}
					}
					catch (Exception)
					{
						try
						{
							RC6_QI func = new RC6_QI(true);
							strFunctions = func.DecodeQIText(encoded);
						}
						catch (Exception)
						{ }
					}

					if (strFunctions == null)
						return funcsDefs;

					string[] funcsCodes;

					if (strFunctions.IndexOf("|") > -1)
					{
						funcsCodes = strFunctions.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					}
					else
					{
						funcsCodes = strFunctions.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					}

					funcsDefs = new functionDefinition[funcsCodes.Length];
					for (int i = 0; i < funcsCodes.Length; i++)
					{
						funcsDefs[i] = new functionDefinition(funcsCodes[i]);
					}

					if (cache != null)
						cache.Insert("QIPortalController.AllowedFunctionsDefs", funcsDefs, null, DateTime.Now.AddSeconds(60), System.Web.Caching.Cache.NoSlidingExpiration);
				}

				return funcsDefs;
			}

			public static bool GetFunctionInfo(string functionCode, out bool isIC, out bool loginRequired)
			{
				isIC = false;
				loginRequired = false;
				functionDefinition[] funcs = getExternalFuncsDefs();
				if (funcs != null)
				{
					for (int i = 0; i < funcs.Length; i++)
					{
						functionDefinition f = funcs[i];
						if (f.FunctionID.Equals(functionCode, StringComparison.InvariantCultureIgnoreCase))
						{
							IQIFunction f2 = Functions.GetFunction(functionCode);
							if (f2 != null)
							{
								isIC = f2.IsICFunction;
								loginRequired = f2.ISLoginRequired;
							}
							return true;
						}
					}
				}

				if (Array.IndexOf<string>(Functions.oldFunctions, functionCode.ToLowerInvariant()) > -1)
					return true;
				else
					return false;
			}

			public static void CheckForPortalLicense()
			{
				CheckForAllowedFunctionWithRedirect("Portal.Core", "~/NoPortalLicense.aspx");
			}

			public static void CheckForShopLicense()
			{
				CheckForAllowedFunctionWithRedirect("Shop.Core", "~/NoShopLicense.aspx");
			}

			public static void CheckForAllowedFunctionWithRedirect(string function, string fileName)
			{
				if (!CheckAllowedFunction(function))
				{
					if (string.IsNullOrEmpty(fileName))
						throw new Exception($"You don't have correct license for the {function}.");

					if (!System.IO.File.Exists(System.Web.Hosting.HostingEnvironment.MapPath(fileName)))
					{
						// the page directive: Mono's page compiler fails on a page that has none
						string noPortalLicenseText = $"<%@ Page Language=\"C#\" %><html><head><title>QIPortal</title></head><body>You don't have correct license for the {function}.</body></html>";
						System.IO.File.AppendAllText(System.Web.Hosting.HostingEnvironment.MapPath(fileName), noPortalLicenseText, Encoding.UTF8);
					}

					HttpCallContext.Current.Server.Transfer(fileName);
				}
			}

			public static bool IsUserAuthenticated()
			{
				if (HttpCallContext.Current?.User?.Identity != null && HttpCallContext.Current.User.Identity.IsAuthenticated)
					return true;

				return false;
			}

			public static bool IsAnonymous()
			{
				IUser user = GetUser();
				if (user == null || user.IsAnonymous)
					return true;
				else
					return false;
			}

			/// <summary>
			/// Filters the input string; the input is currently returned unchanged.
			/// </summary>
			/// <param name="inputString">String to check.</param>
			/// <returns>Valid string.</returns>
			public static string FilterInput(string inputString)
			{
				return inputString;
			}

			/// <summary>
			/// Umozni "uklidit" znaky z loginu
			/// </summary>
			/// <param name="userName">Login</param>
			/// <returns></returns>
			public static string GetFilteredUserName(string userName)
			{
				return userName;
			}

			public static bool Login(IUser user, out string message)
			{
				string password = user["ClearPassword"] != null ? user["ClearPassword"].ToString() : string.Empty;
				return Login(user.Login, password, out message);
			}

			/// <summary>
			/// Metoda Login umoznuje prihlasit uzivatele do system.
			/// </summary>
			/// <param name="login">Login uzivatele.</param>
			/// <param name="password">Heslo.</param>
			/// <param name="errorMessage">Chybova hláška, pokud se přihlášení nepovede.</param>
			/// <returns>TRUE pokud bylo prihlaseni uspesne, jinak FALSE.</returns>
			public static bool Login(string login, string password, out string errorMessage)
			{
				bool persistent = TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue("Authentication", "PersistentTicket", "true"));
				return Login(login, password, persistent, out errorMessage);
			}

			/// <summary>
			/// Metoda Login umoznuje prihlasit uzivatele do system.
			/// </summary>
			/// <param name="login">Login uzivatele.</param>
			/// <param name="password">Heslo.</param>
			/// <param name="persistent">Persistentni login</param>
			/// <param name="errorMessage">Chybova hláška, pokud se přihlášení nepovede.</param>
			/// <returns>TRUE pokud bylo prihlaseni uspesne, jinak FALSE.</returns>
			public static bool Login(string login, string password, bool persistent, out string errorMessage)
			{
				Condition condition = new SqlEntityCondition("Login", login, ComparsionOperator.Equals);

				IUser user = EntityHelper.GetEntity<IUser>(condition);

				return Login(user, password, persistent, out errorMessage);
			}


			public static bool Login(IUser user, string password, bool persistent, out string errorMessage)
			{
				return Login(user, password, persistent, true, out errorMessage);
			}

			public static bool Login(IUser user, string password, bool persistent, bool invokeUserAuthenticatedEvent, out string errorMessage)
			{
				errorMessage = null;

				bool isNotAuthenticated = false;

				if (user != null && user.Active == 1 && user.LoginType != -1)
				{
					isNotAuthenticated = !user.ValidatePassword(password);
				}

				if (user == null || user.Active == (int)UsersActive.NotValid || isNotAuthenticated)
				{
					// Pri spatne zadanem heslu nebo jestli uzivatel neexistuje
					errorMessage = Globalization.GetText("Text.LoginFailure", "Přihlášení se nezdařilo.");
				}
				else if (user.Active == (int)UsersActive.NotActive)
				{
					// Uzivatel je neaktivni (pokud je vypnut NotActiveUserFree)
					errorMessage = Globalization.GetText("Text.UserNotActive", "Váš účet není aktivní. Pro aktivaci kontaktujete správce e-shopu.");
				}
				else if (user.Active == (int)UsersActive.NotActiveTmp)
				{
					// Uzivatel je zaregistrovan, ale jeste neodkliknul mail (pokud je vypnut NotActiveUserFree)
					bool allowTmp = TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue("Login", "AllowTemporary", "true"));
					if (!allowTmp)
					{
						errorMessage = Globalization.GetText("Text.LoginFailure", "Přihlášení se nezdařilo.");
					}
				}

				if (!string.IsNullOrEmpty(errorMessage))
				{
					if (isNotAuthenticated)
					{
						Internals.AddBadIP(HttpContext.Current.Request.UserHostAddress);
					}
					return false;
				}

				// TOHLE BY SE TEORETICKY NEMELO UCHOVAVAT V PAMETI - BUGFIX
				if ((CheckAllowedFunction("WebForms.Core") && Functions.GetFunction("WebForm")?.IsAccessible(user) == true) ||
					TELVINIA.Utils.Tools.StringToBool(Configuration.GetConfigurationValue("KeepClearPassword")))
				{
					user["ClearPassword"] = password;
				}

				FormsAuthentication.SetAuthCookie(user.Login, persistent);
				if (invokeUserAuthenticatedEvent)
					Events.Invoke<IUserAuthenticatedEvent>(new UserAuthenticatedEvent(null, user, GetTicket()));

				return true;
			}

			/// <summary>
			/// Odhlasi aktualniho uzivatele.
			/// </summary>
			public static void Logout(bool removeAuthCookie = true, bool invokeLogoutEvent = true)
			{
				HttpContext context = TELVINIA.Utils.Web.HttpCallContext.Current;
				IUser user = GetUser();
				TELVINIA.Utils.Web.IInstanceTicket ticket = GetTicket();

				if (invokeLogoutEvent)
					Events.Invoke<IBeforeUserLogoutEvent>(new BeforeUserLogoutEvent(ticket));

				string userName = user != null ? user.Login : "Anonymous";

				string qiid = _useQIID ? PortalUtils.GetQIID(context) : context.Session.SessionID;
				if (qiid != null)
				{
					if (_useCacheForTicket)
					{
						ticket = _cache[qiid] as TELVINIA.Utils.Web.IInstanceTicket;
						_cache.Remove(qiid);
					}
					else
					{
						var containers = context.Application["QI_ServiceContainers"] as Hashtable;
						if (containers != null)
						{
							ticket = containers[qiid] as TELVINIA.Utils.Web.IInstanceTicket;

							containers.Remove(qiid);
						}
					}
					Events.Invoke<TELVINIA.Utils.Web.IInstanceTicketRemovedEvent>(new TELVINIA.Utils.Web.InstanceTicketRemovedEvent(null, ticket));
				}

				if (removeAuthCookie)
				{
					FormsAuthentication.SignOut();
					TELVINIA.Utils.Web.HttpCallContext.Current.Session.Clear();
					TELVINIA.Utils.Web.HttpCallContext.Current.Session.Abandon();
				}

				if (user != null)
					user.DoLogout();

				RemoveUserServices();

				if (invokeLogoutEvent)
					Events.Invoke<IAfterUserLogoutEvent>(new AfterUserLogoutEvent(ticket));

				if (ticket != null)
				{
					ticket.Items.Clear();
					ticket.Invalidate();
				}

				Logging.LogItem(TELVINIA.Utils.Logging.LogItemTypes.Information, "Logout", null, $"User: {userName}");

				BeginRequest(false);
			}
		}
    }
}
