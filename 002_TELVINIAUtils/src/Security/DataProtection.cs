using System;
using System.Security.Cryptography;

namespace TELVINIA.Utils.Security
{
    /// <summary>
    /// Protects data for the current user or machine with the system data protection
    /// (ProtectedData: DPAPI on Windows, Mono's key store elsewhere). The protected bytes travel as
    /// Base64 text; Decrypt gives the original bytes back as Base64 text too, so
    /// Decrypt(EncryptToBase64String(data, s), s) == Convert.ToBase64String(data).
    /// </summary>
    public class DataProtection
    {
        /// <summary>
        /// Whose key protects the data: only the same user, or any user of the same machine, can
        /// read it back.
        /// </summary>
        public enum Store
        {
            User,
            Machine
        }

        private static DataProtectionScope scopeOf(Store store)
        {
            return store == Store.Machine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser;
        }

        public string EncryptToBase64String(byte[] data, Store store)
        {
            return Convert.ToBase64String(ProtectedData.Protect(data, null, scopeOf(store)));
        }

        public string Decrypt(string base64Data, Store store)
        {
            return Convert.ToBase64String(ProtectedData.Unprotect(Convert.FromBase64String(base64Data), null, scopeOf(store)));
        }
    }
}
