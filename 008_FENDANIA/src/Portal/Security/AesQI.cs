using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web.Hosting;

using TELVINIA.Utils.Security;

namespace FENDANIA.Portal.Security
{
    /// <summary>
    /// AesQI based data encoder functionality
    /// The character code used for strings can be set for all new instances as follows:
    /// AesQI.SetGlobalByteCodePage(12345);
    /// 
    /// The character code of one instance can be set by:
    /// var encryptAes = new AesQI();
    /// encryptAes.Encoding = System.Text.Encoding.ASCII;
    /// or
    /// encryptAes.SetByteCodePage(20127);
    /// ...operations...
    /// ((IDisposable)encryptAes).Dispose();
    /// </summary>
    public class AesQI : IDisposable
    {
        #region static data

        private static Object _lock = new Object();

        private static byte[] iv = new byte[16];
        private static byte[] key = new byte[32];
        private static byte[] encKey = null;

        private static Encoding _globalEncoding = Encoding.Unicode;

        private Encoding _encoding;
        private AesManaged _aes;
        private bool _isDisposed;

        private static byte[] Key
        {
            get
            {
                using (SymmetricAlgorithm aesSkript = new RijndaelManaged())
                {
                    aesSkript.IV = iv;
                    aesSkript.Key = key;

                    if (encKey == null)
                    {
                        // readig data
                        String keyName;
                        if (HostingEnvironment.IsHosted)
                            // Mono maps only within a request: on a background thread (the attachment download) the
                            // key is found from the application's root.
                            keyName = HostingEnvironment.MapPath("~/qidata.bin") ?? Path.Combine(System.Web.HttpRuntime.AppDomainAppPath, "qidata.bin");
                        else
                            keyName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase), "qidata.bin");
                        if (File.Exists(keyName))
                        {
                            encKey = File.ReadAllBytes(keyName);
                        }
                        else
                        {
                            encKey = new Byte[48];
                        }
                    }

                    return SecTools.DecryptData(encKey, aesSkript);
                }
            }
        }

        public static byte[] CreateKey(string key)
        {
            return CreateKey(key, _globalEncoding);
        }

        public static byte[] CreateKey(string key, Encoding encoding)
        {
            var buffer = encoding.GetBytes(key);

            using (var sha = new SHA256Managed())
            {
                return sha.ComputeHash(buffer, 0, buffer.Length);
            }
        }
        #endregion

        public AesQI() : this(Key)
        { }

        public AesQI(string key) : this(CreateKey(key))
        { }
        /// <summary>
        /// Constructor - makes ENCODER
        /// </summary>
        public AesQI(byte[] key)
        {
            _encoding = _globalEncoding;

            _aes = new AesManaged();
            _aes.Key = key;
            _aes.GenerateIV();
            _aes.Padding = PaddingMode.None;
            _aes.Mode = CipherMode.ECB;
        }

        /// <summary>
        /// Encrypts string 
        /// </summary>
        /// <param name="textToEncode">source string</param>
        public string Encrypt(string textToEncode)
        {
            if (textToEncode == null)
                return null;
            return Convert.ToBase64String(
                SecTools.EncryptData(SecTools.AddISO7816d4Padding(_encoding.GetBytes(textToEncode)), _aes)
                );
        }

        /// <summary>
        /// Encrypts data 
        /// </summary>
        /// <param name="bytesToEncode">source data</param>
        public string Encrypt(byte[] bytesToEncode)
        {
            if (bytesToEncode == null)
                return null;
            return Convert.ToBase64String(
                SecTools.EncryptData(SecTools.AddISO7816d4Padding(bytesToEncode), _aes)
                );
        }
        /// <summary>
        /// Decrypts string
        /// </summary>
        /// <param name="textToDecode">Encrypted string</param>
        public string Decrypt(string textToDecode)
        {
            return Decrypt(textToDecode, _encoding);
        }

        public string Decrypt(string textToDecode, Encoding encoding)
        {
            if (String.IsNullOrEmpty(textToDecode)) return textToDecode;

            return encoding.GetString(
                SecTools.RemoveISO7816d4Padding(SecTools.DecryptData(Convert.FromBase64String(textToDecode), _aes))
                );
        }

        public string Decrypt(byte[] data)
        {
            if (data == null || data.Length == 0) return null;

            return _encoding.GetString(
                SecTools.RemoveISO7816d4Padding(SecTools.DecryptData(data, _aes))
                );
        }
        /// <summary>
        /// Decrypts data 
        /// </summary>
        /// <param name="textToDecode">Encrypted string</param>
        public byte[] DecryptData(string textToDecode)
        {
            if (String.IsNullOrEmpty(textToDecode)) return null;

            return DecryptData(Convert.FromBase64String(textToDecode));
        }
        /// <summary>
        /// Decrypts data 
        /// </summary>
        /// <param name="data">Encrypted data</param>
        public byte[] DecryptData(byte[] data)
        {
            if (data == null || data.Length == 0) return data;

            return SecTools.RemoveISO7816d4Padding(SecTools.DecryptData(data, _aes));
        }
        public Encoding Encoding
        {
            get { return _encoding; }
            set { _encoding = value; }
        }
        public void SetByteCodePage(int codePage)
        {
            _encoding = Encoding.GetEncoding(codePage);
        }

        public static void SetGlobalByteCodePage(int codePage)
        {
            _globalEncoding = Encoding.GetEncoding(codePage);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _aes.Dispose();
                _isDisposed = true;
            }
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
