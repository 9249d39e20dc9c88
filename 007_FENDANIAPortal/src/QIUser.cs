/*
 * Extends the portal user with QI identity, contact, organization and registration fields, and
 * keeps the password and control-answer hashes in step with their clear values. Writing
 * ClearPassword or ClearAnswer hashes the value with the user's salt, creating a salt when none is
 * stored, and writes the result to Password or Answer; validation hashes the input the same way
 * and compares. Outside import, the clear password is also kept AES-encrypted in a static map
 * keyed by login, so later reads of ClearPassword can recover it, and logout drops the entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;

using TELVINIA.Utils;
using TELVINIA.Utils.Caching;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Security;

using FENDANIA.Portal.Events;
using FENDANIA.Portal.Security;

namespace FENDANIA.Portal
{
    public partial class QIUser : User, IQIUser
    {
        /// <summary>
        /// Built on first access of EntityProperties and shared by all instances.
        /// </summary>
        private static string[] _propCache = null;
        private readonly Guid _objectUID = new Guid("{2FCAE102-EDA3-47cc-861E-5D109417C0C2}");
        /// <summary>
        /// Salt size in bytes passed to SecTools.GenerateSalt; the stored salt is its Base64 text,
        /// so 16 bytes give a 24-character string.
        /// </summary>
        public readonly int SaltLength = 16;
        /// <summary>
        /// Iteration count used for every password and answer hash; changing it makes existing
        /// stored hashes stop matching.
        /// </summary>
        public readonly int HashIterations = 64;
        /// <summary>
        /// Static, so it is shared by every QIUser: it maps each login to its "$enc$"-prefixed
        /// encrypted clear password.
        /// </summary>
        static Dictionary<string, string> _temps = new Dictionary<string, string>();
        /// <summary>
        /// Plain backing field for __internalOrgLogin; nothing in this class reads it otherwise.
        /// </summary>
        string _orgLogin = null;
        UserRegData _registrationData = null;
        /// <summary>
        /// All property names except ClearPassword and ClearAnswer; this list is reported as
        /// persistablePropertyNames, so the two clear fields are left out of it.
        /// </summary>
        string[] _persistableProps = null;
        /// <summary>
        /// Organization found on an earlier read of Organization when no registration data supplied
        /// one.
        /// </summary>
        IQIOrganization _org = null;
        /// <summary>
        /// Re-entrancy guard: while UserRegData is being built from this user, RegistrationData
        /// returns null instead of starting a second build.
        /// </summary>
        bool _isInitializing = false;

        #region IQIEntity implementation

        /// <summary>
        /// Returns list of entity properties
        /// </summary>
        public static new string[] EntityProperties
        {
            get
            {
                if (_propCache == null)
                {
                    List<string> list = new List<string>();
                    list.AddRange(User.EntityProperties);
                    list.AddRange(new string[] {
                        "UserName",
                        "ClearPassword", //docasny
                        "Salt",
                        "PersonIC",
                        "PersonU",
                        "OrganizationIC",
                        "OrganizationU",
                        "NextOrganizationIC",
                        "NextOrganizationU",
                        "OrganizationAccess",
                        "Email",
                        "Phone",
                        "MobilePhone",
                        "RegistrationDate",
                        "ControlQuestion",
                        "ClearAnswer",
                        "Answer",
                        "XMLRegistrationData",
                        "ProcessStatus",
                        "ErrorMessage",
                        "SyncStartDate",
                        "SyncEndDate",
                        "SyncLastCallDate",
                        "CustomData"
                    });
                    // These four base fields are dropped from the QI user's list; LastName is
                    // still served below as an alias of UserName.
                    list.Remove("OrganizationID");
                    list.Remove("FirstName");
                    list.Remove("LastName");
                    list.Remove("HouseNumber");

                    _propCache = list.ToArray();
                }
                return _propCache;
            }
        }

        #endregion

        #region ctors
        public QIUser()
        {
            initialize();
        }

        private void initialize()
        {
            // Common QI properties come first, then the user list; the persistable list is a copy
            // of this combined list without the two clear fields.
            propertiesList.Clear();
            propertiesList.AddRange(QIEntityHelper.QICommonEntityProperties);
            propertiesList.AddRange(QIUser.EntityProperties);

            List<string> listPersistableProps = new List<string>(propertiesList);
            listPersistableProps.Remove("ClearPassword");
            listPersistableProps.Remove("ClearAnswer");
            _persistableProps = listPersistableProps.ToArray();
        }
        #endregion

        #region extended property service methods
        protected override string[] persistablePropertyNames
        {
            get
            {
                return _persistableProps;
            }
        }

        public override Guid ObjectUID
        {
            get { return _objectUID; }
        }

        /// <summary>
        /// IC and U together identify this user record; Equals and GetHashCode both use the pair.
        /// </summary>
        public long IC
        {
            get { return GetPropertyWithNoCheck<long>("IC"); }
            set { SetPropertyWithNoCheck("IC", value); }
        }

        public int U
        {
            get { return GetPropertyWithNoCheck<int>("U"); }
            set { SetPropertyWithNoCheck("U", value); }
        }

        public DateTime LastUpdate
        {
            get { return GetPropertyWithNoCheck<DateTime>("LastUpdate"); }
            set { SetPropertyWithNoCheck("LastUpdate", value); }
        }

        public string ClearPassword
        {
            get { return GetPropertyWithNoCheck<string>("ClearPassword"); }
            set { SetPropertyWithNoCheck("ClearPassword", value); }
        }

        /// <summary>
        /// Under LDAP auth the check goes to the external validator by login. Otherwise the input
        /// is hashed with the stored Base64 salt and compared with Password; a null input gives a
        /// null hash, which does not equal a non-null stored hash, and a missing salt makes
        /// Convert.FromBase64String throw.
        /// </summary>
        public override bool ValidatePassword(string password)
        {
            if (PortalController.Security.IsLdapAuth())
            {
                return PortalController.Security.ValidateExternalPassword(this.Login, password);
            }
            else
            {
                byte[] salt = Convert.FromBase64String(GetPropertyWithNoCheck<string>("Salt"));
                string newHash = (password == null) ? (null) : (SecTools.GenerateHash(password, salt, HashIterations));
                return this.Password.Equals(newHash);
            }
        }

        /// <summary>
        /// Checks control question answer
        /// </summary>
        /// <param name="answer">Clear answer</param>
        /// <returns>True if hash from input answer equals answer stored in database</returns>
        public bool ValidateAnswer(string answer)
        {
            // Same scheme as ValidatePassword but without the LDAP branch; the answer is hashed
            // with the same salt as the password.
            byte[] salt = Convert.FromBase64String(GetPropertyWithNoCheck<string>("Salt"));
            string newHash = (answer == null)
                ? (null)
                : (SecTools.GenerateHash(answer, salt, HashIterations));
            return this.Answer.Equals(newHash);
        }

        public IQIOrganization Organization
        {
            get
            {
                // Registration data takes precedence over the stored keys, so a user who is still
                // registering gets the organization built from the XML.
                if (this.RegistrationData != null && this.RegistrationData.Organization != null)
                    return this.RegistrationData.Organization;
                else if (OrganizationIC < 1)
                    return null;
                else
                {
                    IQIOrganization org = _org;
                    if (org == null)
                    {
                        // An organization registered as a service is reused only when its IC and U
                        // match this user's; otherwise it is loaded by IC and version.
                        org = PortalController.GetService<FENDANIA.Portal.IOrganization>() as FENDANIA.Portal.IQIOrganization;
                        if (org == null || !org.Equals(OrganizationIC, OrganizationU))
                        {
                            org = PortalController.Entity.GetEntityByICU<IOrganization>(OrganizationIC, OrganizationU) as IQIOrganization;
                        }
                        // A null lookup result is cached as null, so the next read tries again.
                        _org = org;
                    }
                    return org;
                }
            }
        }

        public IQIPerson Person
        {
            get
            {
                if (this.RegistrationData != null && this.RegistrationData.Person != null)
                    return this.RegistrationData.Person;
                else if (PersonIC < 1)
                    return null;
                else
                {
                    // Resolves the person the same way as Organization, but the result is not
                    // cached, so each read may repeat the entity lookup.
                    IQIPerson person = PortalController.GetService<FENDANIA.Portal.IPerson>() as FENDANIA.Portal.IQIPerson;
                    if (person != null && person.Equals(PersonIC, PersonU))
                        return person;

                    person = PortalController.Entity.GetEntityByICU<IPerson>(PersonIC, PersonU) as IQIPerson;
                    return person;
                }
            }
        }

        public override bool IsAnonymous
        {
            get 
            {
                int loginType = LoginType;
                // Both the Anonymous and Default login types count as anonymous.
                return loginType == (int)FENDANIA.Portal.LoginType.Anonymous || loginType == (int)FENDANIA.Portal.LoginType.Default;
            }
        }

        /// <summary>
        /// PersonIC and PersonU select the person loaded by Person; an IC below 1 means no person
        /// is linked.
        /// </summary>
        public long PersonIC
        {
            get { return GetPropertyWithNoCheck<long>("PersonIC"); }
            set { SetPropertyWithNoCheck("PersonIC", value); }
        }

        public int PersonU
        {
            get { return GetPropertyWithNoCheck<int>("PersonU"); }
            set { SetPropertyWithNoCheck("PersonU", value); }
        }

        public long OrganizationIC
        {
            get { return GetPropertyWithNoCheck<long>("OrganizationIC"); }
            set { SetPropertyWithNoCheck("OrganizationIC", value); }
        }

        public int OrganizationU
        {
            get { return GetPropertyWithNoCheck<int>("OrganizationU"); }
            set { SetPropertyWithNoCheck("OrganizationU", value); }
        }

        public long NextOrganizationIC
        {
            get { return GetPropertyWithNoCheck<long>("NextOrganizationIC"); }
            set { SetPropertyWithNoCheck("NextOrganizationIC", value); }
        }

        public int NextOrganizationU
        {
            get { return GetPropertyWithNoCheck<int>("NextOrganizationU"); }
            set { SetPropertyWithNoCheck("NextOrganizationU", value); }
        }

        public int OrganizationAccess
        {
            get { return GetPropertyWithNoCheck<int>("OrganizationAccess"); }
        }

        public string UserName
        {
            get
            {
                return GetPropertyWithNoCheck<string>("UserName");
            }
            set { SetPropertyWithNoCheck("UserName", value); }
        }

        public string Email
        {
            get { return GetPropertyWithNoCheck<string>("Email"); }
            set { SetPropertyWithNoCheck("Email", value); }
        }

        public string Phone
        {
            get { return GetPropertyWithNoCheck<string>("Phone"); }
            set { SetPropertyWithNoCheck("Phone", value); }
        }

        public string MobilePhone
        {
            get { return GetPropertyWithNoCheck<string>("MobilePhone"); }
            set { SetPropertyWithNoCheck("MobilePhone", value); }
        }

        public string ControlQuestion
        {
            get { return GetPropertyWithNoCheck<string>("ControlQuestion"); }
            set { SetPropertyWithNoCheck("ControlQuestion", value); }
        }
        public string ClearAnswer
        {
            get { return GetPropertyWithNoCheck<string>("ClearAnswer"); }
            set { SetPropertyWithNoCheck("ClearAnswer", value); }
        }

        public string Answer
        {
            get { return GetPropertyWithNoCheck<string>("Answer"); }
        }

        public DateTime RegistrationDate
        {
            get { return GetPropertyWithNoCheck<DateTime>("RegistrationDate"); }
            set { SetPropertyWithNoCheck("RegistrationDate", value); }
        }

        public string XMLRegistrationData
        {
            get { return GetPropertyWithNoCheck<string>("XMLRegistrationData"); }
        }

        public int ProcessStatus
        {
            get { return GetPropertyWithNoCheck<int>("ProcessStatus"); }
        }

        public UserRegData RegistrationData
        {
            get
            {
                // _isInitializing makes a nested read from inside the UserRegData constructor
                // return null instead of building again; an empty XMLRegistrationData leaves the
                // value null.
                if (_registrationData == null && !_isInitializing)
                {
                    if (!string.IsNullOrEmpty(this.XMLRegistrationData))
                    {
                        lock (this)
                        {
                            _isInitializing = true;
                            try
                            {
                                _registrationData = new UserRegData(this);
                            }
                            finally
                            {
                                // Reset in finally, so a throwing constructor does not leave later
                                // reads stuck returning null.
                                _isInitializing = false;
                            }
                        }
                    }
                }
                return _registrationData;
            }
        }

        /// <summary>
        /// LastName is read as UserName, and SetPropertyWithNoCheck redirects writes to LastName
        /// into UserName.
        /// </summary>
        public override string LastName
        {
            get
            {
                return this.UserName;
            }
        }

        public string __internalOrgLogin
        {
            get { return _orgLogin; }
            set { _orgLogin = value; }
        }
        #endregion

        public string CustomData
        {
            get { return GetPropertyWithNoCheck<string>("CustomData"); }
            set { SetPropertyWithNoCheck("CustomData", value); }
        }

        #region public methods

        /// <summary>
        /// Removes only the cached clear password for this login; the stored hash is left
        /// unchanged.
        /// </summary>
        public override void DoLogout()
        {
            _temps.Remove(this.Login);
        }


        #endregion

        #region override properties

        #endregion

        #region IQIUser Members

        /// <summary>
        /// Equal when the other user has the same IC and U; null is never equal.
        /// </summary>
        public bool Equals(IQIUser qiUser)
        {
            if (qiUser == null)
                return false;

            return qiUser.Equals(this.IC, this.U);
        }

        #endregion

        #region IQIObject Members

        public bool Equals(long ic, int u)
        {
            return IC.Equals(ic) && U.Equals(u);
        }

        #endregion

        #region object methods overrides

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current System.Object.
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current System.Object.</param>
        /// <returns>
        /// true if the specified System.Object is equal to the current System.Object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any IQIUser is compared by IC and U; other objects fall back to base equality.
            if (obj is IQIUser)
                return Equals(obj as IQIUser);
            return base.Equals(obj);
        }


        /// <summary>
        /// ClearPassword is read first from the entity. If that is empty and the entity is not in
        /// fast creation, it is read from the static map by login. A "$enc$" prefix is then
        /// stripped and the rest decrypted with AesQI, so callers get plain text.
        /// </summary>
        protected override object GetPropertyWithNoCheck(string propertyName)
        {
            object value = base.GetPropertyWithNoCheck(propertyName);

            if ("ClearPassword".Equals(propertyName))
            {
                string pwd = value as string;
                if (string.IsNullOrEmpty(pwd) && !string.IsNullOrEmpty(this.Login) && !((this.State & EntityState.FastCreation) == EntityState.FastCreation))
                {
                    // TryGetValue leaves pwd null when the login has no entry.
                    _temps.TryGetValue(this.Login, out pwd);
                }

                if (pwd != null && pwd.StartsWith("$enc$"))
                {
                    pwd = new AesQI().Decrypt(pwd.Substring("$enc$".Length));
                }
                

                return pwd;
            }


            return value;
        }

        protected override void SetPropertyWithNoCheck(string propertyName, object value)
        {
            if (propertyName.Equals("XMLRegistrationData"))
            {
                //poznamenam si, ze ukazal na novej objekt a objekt == null, aby se to nahodou
                //nepouzilo
                base.SetPropertyWithNoCheck("XMLRegistrationData", value);
                // Dropping the parsed object makes the next RegistrationData read parse the new
                // XML.
                _registrationData = null;
            }
            else if (propertyName.Equals("LastName"))
            {
                //aliasing for UserName in CMS environment
                base.SetPropertyWithNoCheck("UserName", value);
            }
            else
            {
                // Password is normally derived only from ClearPassword. Direct writes are allowed
                // only during import, login synchronization or loading the stored hash.
                if (propertyName.Equals("Password") && ((this.State & EntityState.Loading) != EntityState.Loading) &&
                    ((this.State & EntityState.FastCreation) != EntityState.FastCreation) && !((this.State & EntityState.LoginSynchronizing) == EntityState.LoginSynchronizing))
                {
                    // A direct Password write outside Loading, FastCreation and LoginSynchronizing
                    // is ignored without error; the ClearPassword branch below writes the hash
                    // through base, which avoids this check.
                    return;
                }

                // The clear value is stored in the entity first, even though
                // persistablePropertyNames leaves it out.
                base.SetPropertyWithNoCheck(propertyName, value);
                if (propertyName.Equals("ClearPassword"))
                {
                    string pwd = value as string;
                    // Fast-creation imports skip the static map, so imported clear passwords are
                    // not kept per login.
                    if (!((this.State & EntityState.FastCreation) == EntityState.FastCreation))
                    {
                        //docasne bokem, protoze se informace o passwordu a loginu v anonymni entite v Load nemusi predavat pres XMLData...
                        if (string.IsNullOrEmpty(pwd) || pwd == "#")
                            _temps.Remove(this.Login);
                        else
                        {
                            // A value that already carries "$enc$" is kept as it is, so a value
                            // read back and written again is not encrypted twice.
                            string encrypedPwd = pwd;
                            if (!pwd.StartsWith("$enc$"))
                                encrypedPwd = "$enc$" + new AesQI().Encrypt(pwd);

                            _temps[this.Login] = encrypedPwd;
                        }
                    }

                    // An empty or null clear value is replaced by "#" both in the entity and as
                    // the hash input, so this branch always writes a Password hash.
                    if (string.IsNullOrEmpty(pwd))
                    {
                        pwd = "#";
                        base.SetPropertyWithNoCheck(propertyName, pwd);
                    }

                    // getSalt reuses the stored salt, so the password and the answer share one
                    // salt; a missing salt is created here on first use.
                    string salt = getSalt();
                    string newHash = SecTools.GenerateHash(pwd, salt, HashIterations);
                    base.SetPropertyWithNoCheck("Password", newHash);
                }
                else if (propertyName.Equals("ClearAnswer"))
                {
                    // Same empty-to-"#" rule as ClearPassword, but answers get no entry in the
                    // static map.
                    string pwd = value as string;
                    if (string.IsNullOrEmpty(pwd))
                    {
                        pwd = "#";
                        base.SetPropertyWithNoCheck(propertyName, pwd);
                    }

                    string salt = getSalt();
                    string newHash = SecTools.GenerateHash(pwd, salt, HashIterations);
                    base.SetPropertyWithNoCheck("Answer", newHash);
                }
            }
        }
        protected override Type GetPropertyType(string propertyName, bool checkValueTypeFirst)
        {
            // ClearPassword's type is given here directly as string, without calling the base
            // lookup.
            if ("ClearPassword".Equals(propertyName))
            {
                return typeof(string);
            }

            return base.GetPropertyType(propertyName, checkValueTypeFirst);
        }
        #endregion

        #region private methods
        /// <summary>
        /// Returns the stored Base64 salt, or generates SaltLength bytes, encodes them and stores
        /// the result through base so the write skips this class's override.
        /// </summary>
        private string getSalt()
        {
            string salt = GetPropertyWithNoCheck<string>("Salt");
            if (IsPropertyEmpty("Salt") || string.IsNullOrEmpty(salt))
            {
                salt = Convert.ToBase64String(SecTools.GenerateSalt(SaltLength));
                base.SetPropertyWithNoCheck("Salt", salt);
            }

            return salt;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// A new QIUser runs initialize and so gets its own property lists before CloneTo copies
        /// the values across.
        /// </summary>
        public override object Clone()
        {
            QIUser user = new QIUser();
            this.CloneTo(user);
            return user;
        }
        #endregion

        #region IDisposable members

        /// <summary>
        /// Combines both 32-bit halves of IC with U, matching equality by IC and U; IC 5 and U 2
        /// give 5 ^ 2 ^ 0 = 7.
        /// </summary>
        public override int GetHashCode()
        {
            long ic = this.IC;
            return (int)(ic) ^ this.U ^ (int)(ic >> 32);
        }

        private void ReleaseUnmanagedResources()
        {
        }
        #endregion
    }
}
