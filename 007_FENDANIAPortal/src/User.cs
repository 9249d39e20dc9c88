/*
 * Resolves the current user, preferring a per-thread override, then a user stored on the XmlFeed
 * system thread, then the registered service. It turns users into string ids, using "IC,U" for
 * known users and the session or ticket id for anonymous ones. Anti-forgery tokens and activation
 * codes are AES-encrypted with the ExtAppID key and read back by splitting on '|'. Dealer IC/U
 * pairs for pricing are read once from GoodsPriceProvider configuration and cached, and per-user
 * persisted values are keyed by the current user id.
 */
using System;
using System.Security.Cryptography;
using System.Web;
using TELVINIA.Utils.Web;
using FENDANIA.Portal.Security;
using TELVINIA.Web;
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using FENDANIA.Portal.Data;
using System.Threading;
// ReSharper disable CheckNamespace

namespace FENDANIA.Portal
{
	// ReSharper restore CheckNamespace
	partial class PortalController
	{
		/// <summary>
		/// User-related functionality
		/// </summary>
		public class User
		{
			#region Current user

			/// <summary>
			/// gets current logged user
			/// </summary>
			[ThreadStatic]
			static IUser _threadCurrentUser = null;

			/// <summary>
			/// gets current logged user
			/// </summary>
			public static IUser ThreadCurrentUser
			{
				// The field is per thread, so a value set on a pooled thread stays there until it
				// is set back to null.
				get { return _threadCurrentUser; }
				set { _threadCurrentUser = value; }
			}

			/// <summary>
			/// gets current logged user
			/// </summary>
			public static IUser CurrentUser
			{
				get
				{
					// Order of sources: the thread override, then the XmlFeed thread's named data
					// slot, then the service.
					if (_threadCurrentUser != null) return _threadCurrentUser;

					// Only a thread with exactly this name reads the slot, and an empty slot falls
					// back to the anonymous user.
					if (Thread.CurrentThread.Name == "QIPortal.SystemThread.XmlFeed")
					{
						LocalDataStoreSlot slot = Thread.GetNamedDataSlot("QIPortal.SystemThread.XmlFeed.User");
						IUser toRet = Thread.GetData(slot) as IUser;
						if (toRet == null) toRet = AnonymousUser;
						return toRet;
					}

					return PortalController.GetService<IUser>();
				}
			}

			#endregion

			#region User Identifier

			/// <summary>
			/// Gets session id.
			/// <para>Actually the Ticket id.</para>
			/// </summary>
			/// <returns></returns>
			public static string GetSessionId()
			{
				// Prefers the ticket id, then the session id, then the request's anonymous id;
				// returns null outside an HTTP call or when the context throws HttpException.
				try
				{
					string sid = null;
					var ticket = GetTicket();
					if (ticket != null) sid = ticket.Id;
					else if (HttpCallContext.Current != null)
					{
						if (HttpCallContext.Current.Session != null) sid = HttpCallContext.Current.Session.SessionID;
						else sid = HttpCallContext.Current.Request.AnonymousID;
					}

					return sid;
				}
				catch (System.Web.HttpException)
				{
					return null;
				}
			}

			/// <summary>
			/// gets current user STRING id
			/// </summary>
			public static string CurrentUserId
			{
				// Computed on every read; nothing is cached.
				get { return GetUserId(); }
			}

			/// <summary>
			/// Makes string user ID from user parameters.
			/// Used for personalization purposes.
			/// </summary>
			/// <returns></returns>
			public static string GetUserId()
			{
				return GetUserId(CurrentUser);
			}

			/// <summary>
			/// Makes user ID from user parameters.
			/// Used for personalization purposes.
			/// </summary>
			/// <param name="user"></param>
			/// <returns></returns>
			public static string GetUserId(IUser user)
			{
				string toRet = null;

				QIUser qiu = user as QIUser;

				// Anything that is not a QIUser is treated like an anonymous one and gets the
				// session-based id, which can be null.
				if (qiu == null || qiu.IsAnonymous)
				{
					toRet = GetSessionId();
				}
				else
				{
					toRet = GetUserId(qiu.IC, qiu.U);
				}

				return toRet;
			}

			/// <summary>
			/// Converts User ICU to string
			/// </summary>
			/// <param name="ic"></param>
			/// <param name="u"></param>
			/// <returns></returns>
			public static string GetUserId(long ic, int u)
			{
				// For ic 100 and u 5 this gives "100,5".
				return $"{ic},{u}";
			}

			public static bool CheckLogin(string login)
			{
				// Returns true for every input.
				return true;
			}

			public static bool IsUserAuthenticated()
			{
				// Reads the HTTP identity only, independently of CurrentUser or the thread
				// override.
				return (HttpCallContext.Current?.User?.Identity != null && HttpCallContext.Current.User.Identity.IsAuthenticated);
			}

			public static bool IsAnonymous()
			{
				IUser user = PortalController.GetUser();
				// A missing user counts as anonymous.
				return (user == null || user.IsAnonymous);
			}

			public static IUser AnonymousUser
			{
				get
				{
					// The user with LoginType 1 and Active 1 is looked up once and cached for the
					// process; if none is found the query runs again on the next read.
					lock (_syncObject)
					{
						if (_anonymousUser == null)
						{
							Condition cond = new SqlEntityCondition("LoginType", 1, ComparsionOperator.Equals);
							cond = cond.And("Active", 1, ComparsionOperator.Equals);

							_anonymousUser = EntityHelper.GetEntity<IUser>(cond);
						}

						return _anonymousUser;
					}
				}
			}

			/// <summary>
			/// Creates context cached AntiForgeryToken.
			/// Tries to read from HttpContext.Items.
			/// If not available call CreateAntiForgeryToken().
			/// </summary>
			/// <returns></returns>
			public static string CreateContextCachedAntiForgeryToken()
			{
				// Caches one token per request in the context's Items, so repeated calls in a
				// request return the same value; an HTTP context is required.
				string token = HttpCallContext.Current.Items["System.AntiForgeryToken"] as string;
				if (token == null)
				{
					token = CreateAntiForgeryToken(CurrentUser);
					HttpCallContext.Current.Items["System.AntiForgeryToken"] = token;
				}

				return token;
			}

			static readonly RandomNumberGenerator _rnd = RandomNumberGenerator.Create();

			public static string CreateAntiForgeryToken()
			{
				return CreateAntiForgeryToken(CurrentUser);
			}

			/// <summary>
			/// Encrypts "random|root|expiry|login", with the expiry 30 minutes ahead in UTC ticks;
			/// the user must not be null because its Login is read.
			/// </summary>
			public static string CreateAntiForgeryToken(IUser user)
			{
				AesQI aes = new AesQI(PortalController.Settings.ExtAppID);

				byte[] rndBytes = new byte[8];
				_rnd.GetBytes(rndBytes);
				// BitConverter output is dash-separated hex with no '|', so 8 bytes become a
				// 23-character field that cannot shift the split.
				string rndString = BitConverter.ToString(rndBytes);

				string root = Utils.GetApplicationRoot();

				// Format: {Random}{Root}{Time}{User}
				string token = aes.Encrypt(string.Format("{0}|{1}|{2}|{3}", rndString, root, DateTime.UtcNow.AddMinutes(30).Ticks, user.Login));

				return token;
			}

			public static bool ValidateAntiForgeryToken(string token)
			{
				return ValidateAntiForgeryToken(token, CurrentUser);
			}

			/// <summary>
			/// Valid only when the text decrypts, the root matches, the expiry has not passed and
			/// the login matches; any exception, including a short split, gives false.
			/// </summary>
			public static bool ValidateAntiForgeryToken(string token, IUser user)
			{
				try
				{
					AesQI aes = new AesQI(PortalController.Settings.ExtAppID);
					string dTok = aes.Decrypt(token);

					// Empty fields are dropped, so an empty root or login shifts the indexes and
					// the checks below fail or throw into the catch.
					var split = dTok.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);

					// Root not same -> invalid!
					if (!string.Equals(split[1], Utils.GetApplicationRoot())) return false;

					// Time not valid -> invalid!
					long expires = long.Parse(split[2]);
					if (DateTime.UtcNow.Ticks > expires) return false;

					// Ordinal and case-sensitive, unlike the password-token check.
					return (user.Login == split[3]);
				}
				catch (Exception)
				{
					// Handled
				}

				return false;
			}

			#endregion

			#region User Activation

			/// <summary>Creates activation link for user</summary>
			/// <param name="user"></param>
			/// <returns></returns>
			public static string CreateActivationLink(IUser user)
			{
				if (user == null) return null;

				return CreateActivationLink(user.Login);
			}

			/// <summary>Creates activation link for user</summary>
			/// <param name="login"></param>
			/// <returns></returns>
			public static string CreateActivationLink(string login)
			{
				// The leading guid makes every link for the same login differ.
				if (string.IsNullOrEmpty(login)) return null;

				AesQI aes = new AesQI(PortalController.Settings.ExtAppID);

				string act = aes.Encrypt(Guid.NewGuid().ToString() + "|" + login);

				// The encrypted code is URL-encoded into the "id" query parameter.
				string toRet = Utils.GetApplicationRoot() + "RegistrationConfirm.aspx" +
							   "?id=" + HttpUtility.UrlEncode(act);

				return toRet;
			}

			/// <summary>
			/// Decodes activation code from link.
			/// </summary>
			/// <param name="code"></param>
			/// <returns>array with 2 fields. first is login, second is partner ID</returns>
			public static string[] DecodeActivationCode(string code)
			{
				AesQI aes = new AesQI(PortalController.Settings.ExtAppID);
				// Drops everything up to the first '|' and splits the rest; a code from
				// CreateActivationLink yields one element, the login, and text without '|' is
				// split whole.
				string dec = aes.Decrypt(code);

				int sep = dec.IndexOf('|');
				if (sep > -1) dec = dec.Substring(sep + 1);

				return dec.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
			}

			/// <summary>
			/// Activates user with given activation code.
			/// May return null if code is not valid.
			/// </summary>
			/// <param name="code">Activation code</param>
			/// <returns></returns>
			public static IUser ActivateUser(string code)
			{
				// Takes the first decoded element as the login; a code that decodes to nothing
				// throws here.
				string login = DecodeActivationCode(code)[0];

				Condition cond = new SqlEntityCondition("Login", login, ComparsionOperator.Equals);
				IQIUser user = EntityHelper.GetEntity<IUser>(cond) as IQIUser;

				if (user == null) return null;

				// Store original value there (in case somebody somewhere modifies it)
				user["System.OrgActive"] = user.Active;

				// Only Active 3 is switched to 1 and saved; other states come back unchanged, and
				// callers can read "System.OrgActive" to see the state found.
				if (user.Active == 3)
				{
					user["Active"] = 1;
					EntityHelper.SaveEntity(user);
				}

				return user;
			}

			#endregion

			#region Dealer ICU handling

			/// <summary>
			/// Cached IC/U pairs for price lookups; the dealer fallback values are replaced by
			/// configuration when it parses.
			/// </summary>
			class dealerICUs
			{
				internal long DefaultPersonIC = 0;
				internal int DefaultPersonU = 0;
				internal long DefaultAnonymousIC = 0;
				internal int DefaultAnonymousU = 0;
				internal long DefaultDefaultIC = 0;
				internal int DefaultDefaultU = 0;

				// Fallback.
				internal long DefaultDealerIC = 85635;
				internal int DefaultDealerU = 10;
			}

			static dealerICUs _dealerICU = null;

			public static void GetDealerICU(IUser user, out long dealerIC, out int dealerU)
			{
				lock (_syncObject)
				{
					// Built once under the lock and not refreshed afterwards, so configuration
					// changes after the first call are not picked up here.
					if (_dealerICU == null)
					{
						_dealerICU = new dealerICUs();

						// Configured default dealer

						if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "DefaultDealerIC"), out var val)) _dealerICU.DefaultDealerIC = val;
						if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "DefaultDealerU"), out var valU)) _dealerICU.DefaultDealerU = valU;

						// The dealer pair is copied to the other three before the overrides are
						// read, so any pair without an override inherits it; IC and U are
						// overridden independently, so one may come from an override and the other
						// from the dealer default.
						_dealerICU.DefaultAnonymousIC = _dealerICU.DefaultPersonIC = _dealerICU.DefaultDefaultIC = _dealerICU.DefaultDealerIC;

						_dealerICU.DefaultAnonymousU = _dealerICU.DefaultPersonU = _dealerICU.DefaultDefaultU = _dealerICU.DefaultDealerU;

						// Configured overrides

						if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "PersonDealerIC"), out val)) _dealerICU.DefaultPersonIC = val;
						if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "PersonDealerU"), out valU)) _dealerICU.DefaultPersonU = valU;

						if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "AnonymousDealerIC"), out val)) _dealerICU.DefaultAnonymousIC = val;
						if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "AnonymousDealerU"), out valU)) _dealerICU.DefaultAnonymousU = valU;

						if (long.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "NewUserDealerIC"), out val)) _dealerICU.DefaultDefaultIC = val;
						if (int.TryParse(PortalController.Configuration.GetConfigurationValue("GoodsPriceProvider", "NewUserDealerU"), out valU)) _dealerICU.DefaultDefaultU = valU;
					}
				}

				// A null argument is replaced by GetUser; only when that is null too does the
				// anonymous pair apply.
				if (user == null) user = GetUser();

				IQIUser qu = user as IQIUser;
				if (user == null)
				{
					dealerIC = _dealerICU.DefaultAnonymousIC;
					dealerU = _dealerICU.DefaultAnonymousU;
				}
				else
				{
					IQIOrganization org = qu.Organization;
					IQIPerson person = qu.Person;

					// Precedence ends up as anonymous user, then LoginType 2 (new-user pair), then
					// an organization with DealerCategoryU above 0, then the person or dealer
					// pair.
					dealerIC = person == null ? _dealerICU.DefaultDealerIC : _dealerICU.DefaultPersonIC;
					dealerU = person == null ? _dealerICU.DefaultDealerU : _dealerICU.DefaultPersonU;

					if (user.IsAnonymous)
					{
						dealerIC = _dealerICU.DefaultAnonymousIC;
						dealerU = _dealerICU.DefaultAnonymousU;
					}
					else if (user.LoginType == 2)
					{
						dealerIC = _dealerICU.DefaultDefaultIC;
						dealerU = _dealerICU.DefaultDefaultU;
					}
					else if (org != null && org.DealerCategoryU > 0)
					{
						dealerIC = org.DealerCategoryIC;
						dealerU = org.DealerCategoryU;
					}
				}
			}

			#endregion

			#region Per user persistence data

			public static void SetPersistentData(string name, string value)
			{
				SetPersistentData(name, null, value);
			}

			public static void SetPersistentData(string name, string id, string value)
			{
				// Values are keyed by name, id and CurrentUserId; without a persistence service
				// the call silently does nothing.
				IPortalPersistence persistence = GetService<IPortalPersistence>();
				if (persistence == null) return;

				persistence.Set(name, id, CurrentUserId, value);
			}

			public static void SetPersistentData(string name, string id, string value, DateTime expirationDate)
			{
				IPortalPersistence persistence = GetService<IPortalPersistence>();
				if (persistence == null) return;

				// Stores DateTime.Now as the creation time together with the given expiration.
				persistence.Set(name, id, CurrentUserId, value, DateTime.Now, expirationDate);
			}

			public static string GetPersistentData(string name)
			{
				return GetPersistentData(name, null);
			}

			/// <summary>
			/// Returns null when there is no persistence service or no stored value.
			/// </summary>
			public static string GetPersistentData(string name, string id)
			{
				string toRet = null;
				IPortalPersistence persistence = GetService<IPortalPersistence>();
				if (persistence != null)
				{
					toRet = persistence.Get(name, id, CurrentUserId);
				}

				return toRet;
			}
			#endregion
		}
	}
}
