/*
 * Holds the portal's security helpers. LDAP or Active Directory settings are parsed once from the
 * "CommSettings" configuration XML and cached, and that cache then routes password checks and
 * changes either to a Windows domain context or to an LDAP bind. Password-reset tokens are
 * AES-encrypted "guid|time|login" strings, and readers take their fields from the right-hand end.
 * The encryption IV and key are loaded from configuration under a lock, or generated and written
 * to qi_Configuration on first use. Access rights and external login relations can be moved from
 * one IC/U pair to another.
 */
using System;
using System.Data;
using System.Xml;
using System.Linq;
using System.Text;
using System.Web;
using System.Drawing.Imaging;
using System.Security.Cryptography;
using System.DirectoryServices.AccountManagement;
using System.Runtime.InteropServices;

using TELVINIA.Web;
using TELVINIA.Utils;
using TELVINIA.Utils.Web;
using TELVINIA.Utils.Data;

using FENDANIA.Portal.Data;
using FENDANIA.Portal.Security;

using Novell.Directory.Ldap;

namespace FENDANIA.Portal
{
	partial class PortalController
	{
		/// <summary>
		/// Security functions for FENDANIA-Portal
		/// </summary>
		public partial class Security
		{
			#region Ldap

			/// <summary>
			/// Connection settings taken from the first matching "Settings" element; the shared
			/// Empty instance marks "nothing configured" so that the XML is not parsed again.
			/// </summary>
			class LdapSettings
			{
				/// <summary>
				/// ServerType 0 here makes IsLdapAuth return false and makes
				/// ValidateExternalPassword throw.
				/// </summary>
				public static LdapSettings Empty = new LdapSettings()
				{
					ServerType = 0,
					ServerAddress = null,
					ServerPort = 0,
					LoginNameMask = null
				};

				#region Properties

				/// <summary>
				/// 0 means no external authentication; 1 picks the domain path on Windows and the
				/// "login@ServerAddress" name; any other positive value builds the name from
				/// LoginNameMask.
				/// </summary>
				public int ServerType { get; set; }
				public string ServerAddress { get; set; }
				public int ServerPort { get; set; }
				/// <summary>
				/// Template in which every "%%" is replaced by the login, so "uid=%%,ou=people"
				/// with login "user1" gives "uid=user1,ou=people".
				/// </summary>
				public string LoginNameMask { get; set; }

				public bool IsEmpty
				{
					// Compares references, so it is true only for the shared Empty object, not for
					// a separate instance that holds the same values.
					get { return this == Empty; }
				}

				#endregion
			}

			#endregion

			#region Other

			/// <summary>
			/// Access rights are retargeted in place and saved. External login relations are saved
			/// again as new rows carrying the target pair, and the rows still on the source pair
			/// are then removed.
			/// </summary>
			public static void MoveAccessRightsToUser(long fromLoginIC, int fromLoginU, long toLoginIC, int toLoginU)
			{
				// One condition on the source pair selects both sets, so it has to be built before
				// any entity is changed.
				var condition = PortalUtils.AddICUCondition("LoginIC", "LoginU", fromLoginIC, fromLoginU);

				IQIAccessRights[] accessRights = EntityHelper.GetEntities<IQIAccessRights>(condition);

				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(accessRights))
				{
					for (int i = 0; i < accessRights.Length; i++)
					{
						IQIAccessRights accessRight = accessRights[i];
						accessRight.LoginIC = toLoginIC;
						accessRight.LoginU = toLoginU;
					}

					EntityHelper.SaveEntities(accessRights, new[] { "InternalID" });
				}

				var extLogins = EntityHelper.GetEntities<IQIExternalLoginRelations>(condition);
				if (!TELVINIA.Utils.Collections.Tools.IsNullOrEmpty(extLogins))
				{
					for (int i = 0; i < extLogins.Length; i++)
					{
						var extLogin = extLogins[i];
						// Marking each relation New makes the save insert a copy under the target
						// pair; the removal that follows matches only the source pair, so it
						// deletes the old rows and leaves the copies.
						extLogin.State = EntityState.New;
						extLogin.LoginIC = toLoginIC;
						extLogin.LoginU = toLoginU;
					}

					EntityHelper.SaveEntities(extLogins);
					EntityHelper.RemoveEntities<IQIExternalLoginRelations>(condition);
				}
			}

			#endregion 

			#region IV + Ky

			/// <summary>
			/// Runs its body at most once per loaded state: under the lock, a non-null IV means
			/// both values are already present. Stored values are decoded from base64; otherwise a
			/// fresh Rijndael IV and key are generated, inserted and the configuration cache is
			/// reloaded.
			/// </summary>
			internal static void CheckPortalIVK()
			{
				lock (_localSync)
				{
					if (_securityIV != null) return;

					string secIV = Configuration.GetConfigurationValue(null, "PortalSecIV");
					string secK = Configuration.GetConfigurationValue(null, "PortalSecK");

					// Only the IV setting is checked; the else branch assumes the key was stored
					// alongside it, as the insert below does.
					if (String.IsNullOrEmpty(secIV))
					{
						// Generate new and store ...
						RijndaelManaged rmw = new RijndaelManaged();
						rmw.GenerateIV();
						rmw.GenerateKey();
						_securityIV = rmw.IV;
						_securityKey = rmw.Key;

						// Both rows go in one batch, with each value base64-encoded and quoted
						// through SqlHelper.MakeSQLValue.
						string strSQL = String.Format(
@"INSERT INTO {0} ([Name], [Value]) VALUES('PortalSecIV', {1})
INSERT INTO {0} ([Name], [Value]) VALUES('PortalSecK', {2})
",
SqlHelper.MakeTableName(PortalController.Settings.GetDBSchema(), "qi_Configuration"),
SqlHelper.MakeSQLValue(Convert.ToBase64String(SecurityIV)),
SqlHelper.MakeSQLValue(Convert.ToBase64String(_securityKey)));

						using (SqlHelper helper = new SqlHelper(PortalController.Settings.ConnectionString))
						{
							helper.ExecSqlNonQuery(strSQL);
						}

						// If Configuration table was empty, we need to reload cached values from DB...
						Initialization.InitializeConfigManager();
					}
					else
					{
						// Simply read ...
						_securityIV = Convert.FromBase64String(secIV);
						_securityKey = Convert.FromBase64String(secK);
					}
				}
			}

			#endregion

			#region attributes and attribute operations

			/// <summary>
			/// Null until CheckPortalIVK has filled it.
			/// </summary>
			internal static byte[] SecurityIV
			{
				get { return _securityIV; }
			}

			internal static byte[] SecurityKey
			{
				get { return _securityKey; }
			}

			#endregion

			#region New Password

			/// <summary>
			/// Looks the user up by exact login; an unknown login leads to a null token.
			/// </summary>
			public static string GenerateNewPasswordToken(string login)
			{
				Condition loginCond = new SqlEntityCondition("Login", login, ComparsionOperator.Equals);
				IUser user = EntityHelper.GetEntity<IUser>(loginCond);
				return GenerateNewPasswordToken(user);
			}

			/// <summary>
			/// Returns null for a missing user or one whose Active is not 1; otherwise returns "_"
			/// followed by the encrypted text, URL-encoded as a whole.
			/// </summary>
			public static string GenerateNewPasswordToken(IUser user)
			{
				if (user == null || user.Active != 1) return null;

				string toRet;

				AesQI aes = new AesQI(PortalController.Settings.ExtAppID);

				// The login goes last and the local time, to the second, in the middle, because
				// readers take the text after the last '|' as the login and the text before it as
				// the time.
				toRet = Guid.NewGuid().ToString() + "|" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "|" + user.Login;

				// The "_" prefix is what GetLoginFromToken and ValidateNewPasswordToken look for
				// before decrypting.
				toRet = HttpUtility.UrlEncode("_" + aes.Encrypt(toRet));


				return toRet;
			}

			/// <summary>
			/// Gets the login form password token (if it is valid)
			/// </summary>
			/// <param name="token">token got from the user</param>
			/// <param name="creationDate">token creation date if available (DateTime.MinValue if not)</param>
			/// <returns></returns>
			public static string GetLoginFromToken(string token, out DateTime creationDate)
			{
				return GetLoginFromToken(Settings.ExtAppID, token, out creationDate);
			}

			/// <summary>
			/// Gets the login form password token (if it is valid)
			/// </summary>
			/// <param name="extAppID"></param>
			/// <param name="token">token got from the user</param>
			/// <param name="creationDate">token creation date if available (DateTime.MinValue if not)</param>
			/// <returns></returns>
			public static string GetLoginFromToken(string extAppID, string token, out DateTime creationDate)
			{
				string toRet = null;
				creationDate = DateTime.MinValue;

				// A token without the "_" prefix yields null and leaves creationDate at
				// DateTime.MinValue.
				if (token.StartsWith("_"))
				{
					AesQI aes = new AesQI(extAppID);
					string enc = aes.Decrypt(token.Substring(1));

					// Fields are cut from the right: for decrypted "g|T|user1" separator is 3 and
					// dateStart is 1, so the login is "user1" and the date text is Substring(2, 1)
					// = "T".
					int separator = enc.LastIndexOf('|');
					if (separator > -1)
					{
						toRet = enc.Substring(separator + 1);

						int dateStart = enc.LastIndexOf('|', separator - 1);

						if (dateStart > -1)
						{
							try
							{
								// If the text also fails the millisecond format in the fallback,
								// that FormatException leaves the method.
								creationDate = DateTime.ParseExact(enc.Substring(dateStart + 1, separator - dateStart - 1), "yyyy-MM-dd HH:mm:ss", null);
							}
							catch (FormatException)
							{
								creationDate = DateTime.ParseExact(enc.Substring(dateStart + 1, separator - dateStart - 1), "yyyy-MM-dd HH:mm:ss.fff", null);
							}
						}
					}
				}

				return toRet;
			}

			/// <summary>
			/// Same exact-login lookup as GenerateNewPasswordToken(string).
			/// </summary>
			public static bool ValidateNewPasswordToken(string login, string token)
			{
				Condition loginCond = new SqlEntityCondition("Login", login, ComparsionOperator.Equals);
				IUser user = EntityHelper.GetEntity<IUser>(loginCond);
				return ValidateNewPasswordToken(user, token);
			}

			/// <summary>
			/// Returns false for an empty token or a missing or inactive user. A "_" token passes
			/// when the text after its last '|' equals the login, ignoring case; its time part is
			/// not read here. Any other token is compared with the "NewPasswordToken" value stored
			/// for the current user's id, not the id of the user argument.
			/// </summary>
			public static bool ValidateNewPasswordToken(IUser user, string token)
			{
				if (string.IsNullOrEmpty(token) || user == null || user.Active != 1) return false;

				string realTokenLogin = null;
				bool toRet = false;

				if (token.StartsWith("_"))
				{
					AesQI aes = new AesQI(PortalController.Settings.ExtAppID);
					realTokenLogin = aes.Decrypt(token.Substring(1));

					int pos = realTokenLogin.LastIndexOf('|');
					if (pos > -1)
					{
						realTokenLogin = realTokenLogin.Substring(pos + 1);
						toRet = user.Login.Equals(realTokenLogin, StringComparison.InvariantCultureIgnoreCase);
					}
				}
				else
				{
					IPortalPersistence persistence = GetService<IPortalPersistence>();
					if (persistence != null)
					{
						realTokenLogin = persistence.Get("NewPasswordToken", null, User.CurrentUserId);
						// Plain ordinal comparison, so here case matters.
						toRet = realTokenLogin.Equals(token);
					}
				}

				return toRet;
			}
			#endregion

			#region Extarnal Authentication

			/// <summary>
			/// Escapes only '&lt;' and '&gt;'; '&amp;' and quotes stay as they are, and null or
			/// empty input is returned unchanged.
			/// </summary>
			public static string ReplaceSharpBrackets(string s)
			{
				if (string.IsNullOrEmpty(s)) return s;

				return s.Replace("<", "&lt;").Replace(">", "&gt;");
			}

			/// <summary>
			/// returns true if portal is configured for external authentication (LDAP or AD)
			/// </summary>
			/// <returns></returns>
			public static bool IsLdapAuth()
			{
				CheckLdapSettings();

				return _ldapSettings.ServerType > 0;
			}

			/// <summary>
			/// Validates password against LDAP
			/// </summary>
			/// <param name="login"></param>
			/// <param name="password"></param>
			/// <returns></returns>
			public static bool ValidateExternalPassword(string login, string password)
			{
				CheckLdapSettings();

				// ServerType 0 covers both an unparsed configuration and the Empty fallback.
				if (_ldapSettings.ServerType == 0) throw new Exception("Ldap validation is not configured.");

				bool toRet = false;
				// Only ServerType 1 on Windows goes to the domain context; every other positive
				// type, and type 1 on other systems, uses an LDAP bind.
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && _ldapSettings.ServerType == 1)
				{
					toRet = ValidatePasswordAD(login, password);
				}
				else
				{
					toRet = ValidatePasswordLdap(login, password);
				}

				return toRet;
			}

			/// <summary>
			/// Any exception, such as an unreachable server, is swallowed and reported as a failed
			/// check.
			/// </summary>
			public static bool ValidatePasswordAD(string login, string password)
			{
				try
				{
					using (PrincipalContext context = new PrincipalContext(ContextType.Domain,
																   _ldapSettings.ServerAddress))
					{
						return context.ValidateCredentials(login, password);
					}
				}
				catch (Exception)
				{
					// nepravda iak sa nepodari overit
				}

				return false;
			}

			/// <summary>
			/// GetLdapConnection throws when the bind fails, so the catch turns wrong credentials
			/// and connection errors alike into false.
			/// </summary>
			public static bool ValidatePasswordLdap(string login, string password)
			{
				try
				{
					LdapConnection ldap = GetLdapConnection(login, password);

					return ldap.Bound;
				}
				catch (Exception)
				{
				}

				return false;
			}

			/// <summary>
			/// Reads the cached settings without calling CheckLdapSettings, so they must already
			/// have been loaded, for example by IsLdapAuth or ValidateExternalPassword.
			/// </summary>
			public static void ChangeExternalPassword(string login, string oldPassword, string newPassword)
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && _ldapSettings.ServerType == 1)
				{
					ChangePasswordAD(login, oldPassword, newPassword);
				}
				else
				{
					ChangePasswordLdap(login, oldPassword, newPassword);
				}
			}

			/// <summary>
			/// Opens the domain context with the user's old credentials, finds the user by login
			/// and asks the directory to change the password.
			/// </summary>
			public static void ChangePasswordAD(string login, string oldPassword, string newPassword)
			{
				try
				{
					using (PrincipalContext context = new PrincipalContext(ContextType.Domain,
																   _ldapSettings.ServerAddress, login, oldPassword))
					{
						UserPrincipal user = UserPrincipal.FindByIdentity(context, login);
						user.ChangePassword(oldPassword, newPassword);
					}
				}
				catch (PasswordException pe)
				{
					// Cuts the message at its first '(', so "Too short (details)" is rethrown as
					// "Too short "; messages without '(' and other exception types pass through
					// unchanged.
					string msg = pe.Message;
					if (msg != null && msg.IndexOf("(") > -1)
					{
						throw new PasswordException(msg.Substring(0, msg.IndexOf("(")));
					}

					throw;
				}
			}

			/// <summary>
			/// Binds as the user with the old password, then replaces the "unicodePwd" attribute on
			/// the user's name; a failed bind throws out of GetLdapConnection before anything is
			/// modified.
			/// </summary>
			public static void ChangePasswordLdap(string login, string oldPassword, string newPassword)
			{
				LdapConnection ldap = GetLdapConnection(login, oldPassword);

				string dn = GetLdapDN(login);

				// The password is encoded as UTF-16LE bytes, and the cast through System.Array
				// reinterprets the byte[] as the sbyte[] that the LDAP library expects.
				LdapAttribute attribute = new LdapAttribute("unicodePwd", (sbyte[])(System.Array)Encoding.Unicode.GetBytes(newPassword));

				LdapModification ldapModification = new LdapModification(LdapModification.REPLACE, attribute);

				ldap.Modify(dn, ldapModification);
			}

			/// <summary>
			/// ServerType 1 gives "login@ServerAddress"; any other type substitutes the login into
			/// LoginNameMask.
			/// </summary>
			private static string GetLdapDN(string login)
			{
				string dn;
				if (_ldapSettings.ServerType == 1)
				{
					dn = login + "@" + _ldapSettings.ServerAddress;
				}
				else
				{
					dn = _ldapSettings.LoginNameMask.Replace("%%", login);
				}
				return dn;
			}

			/// <summary>
			/// Accepts the server certificate only when there are no SSL policy errors, turns on
			/// TLS only for port 636, and binds with protocol version 3 under the name from
			/// GetLdapDN; the caller receives the bound connection.
			/// </summary>
			private static LdapConnection GetLdapConnection(string login, string password)
			{
				LdapConnection lc = new LdapConnection();

				lc.UserDefinedServerCertValidationDelegate += (certificate, errors) => errors == System.Net.Security.SslPolicyErrors.None;

				if (_ldapSettings.ServerPort == 636)
				{
					lc.SecureSocketLayer = true;
				}

				string dn = GetLdapDN(login);

				try
				{
					lc.Connect(_ldapSettings.ServerAddress, _ldapSettings.ServerPort);
					lc.Bind(LdapConnection.Ldap_V3, dn, password);
				}
				catch (LdapException le)
				{
					// Wrong credentials are an expected result of a bad password, so only other
					// LDAP errors are logged; all of them are rethrown.
					if (le.ResultCode != LdapException.INVALID_CREDENTIALS) // Log all but invalid password
					{
						Logging.LogException(le, login, User.GetSessionId(), "ValidateExternalPassword", null);
					}
					throw;
				}

				return lc;
			}

			#endregion

			#region LDAP and AD authentication

			/// <summary>
			/// Once the field is set, including to Empty, the settings are not read again by this
			/// method.
			/// </summary>
			private static void CheckLdapSettings()
			{
				lock (_ldapLock)
				{
					if (_ldapSettings != null) return;

					InitializeLdapSettings();
				}
			}

			/// <summary>
			/// Uses the first child element named "Settings" whose Type is "1" and whose ServerType
			/// is not "0". Missing or empty configuration, or no match, gives Empty. Malformed XML
			/// or a non-numeric ServerType or ServerPort throws with the field left null, so the
			/// next call tries again.
			/// </summary>
			private static void InitializeLdapSettings()
			{
				_ldapSettings = null;

				string settings = Configuration.GetConfigurationValue("CommSettings");

				if (!string.IsNullOrEmpty(settings))
				{
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(settings);

					XmlNodeList nl = doc.DocumentElement?.ChildNodes;
					if (nl != null)
					{
						foreach (XmlNode node in nl)
						{
							if (!(node is XmlElement xEl) || !"Settings".Equals(xEl.Name)) continue;

							string serverType = xEl.GetAttribute("ServerType");
							if ("1".Equals(xEl.GetAttribute("Type")) && !"0".Equals(serverType))
							{
								_ldapSettings = new LdapSettings
								{
									ServerType = Int32.Parse(serverType),
									ServerAddress = xEl.GetAttribute("ServerAddress"),
									ServerPort = Int32.Parse(xEl.GetAttribute("ServerPort")),
									LoginNameMask = xEl.GetAttribute("LoginNameMask")
								};
								break;
							}
						}
					}
				}

				if (_ldapSettings == null) _ldapSettings = LdapSettings.Empty;
			}

			#endregion

			/// <summary>
			/// Parses a definition "id;checkRights;disallowedType". Empty parts are dropped, so
			/// "F1;;2" gives two values and "2" becomes the access-rights flag rather than the
			/// disallowed type.
			/// </summary>
			class functionDefinition
			{
				string _functionID;
				bool _checkAccessRights;
				byte _disallowedUserType;

				public functionDefinition(string item)
				{
					string[] vals = item.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
					// An item with no non-empty part throws IndexOutOfRangeException here.
					_functionID = vals[0];

					if (vals.Length <= 1) return;

					_checkAccessRights = vals[1].StringToBool();

					if (vals.Length > 2)
					{
						// byte.Parse throws on non-numeric text or values above 255; when the
						// third part is absent the value stays 0 (None).
						_disallowedUserType = byte.Parse(vals[2]);
					}
				}

				public string FunctionID
				{
					get { return _functionID; }
				}

				public bool CheckAccessRights
				{
					get { return _checkAccessRights; }
				}

				public byte DisallowedUserType
				{
					get { return _disallowedUserType; }
				}

				/// <summary>
				/// Users a function is not for (third value of its definition).
				/// </summary>
				public static class DisallowedUserTypes
				{
					public const byte None = 0;
					public const byte Anonymous = 1;
					public const byte Authenticated = 2;
				}
			}
		}
	}
}
