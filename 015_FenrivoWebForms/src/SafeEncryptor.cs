using System;
using System.IO;
using System.Security.Cryptography;

namespace Fenrivo.WebForms
{
    /// <summary>
    /// Authenticated encryption: AES-256-CBC (PKCS7) then HMAC-SHA256 over all that precedes the tag.
    /// Layout: [AeCipher][AeMac][IV 16][ciphertext][tag 32]. The cipher and MAC keys are derived from the
    /// 256-bit key (SecurityTools.CreateKey) by HMAC-SHA256 of the labels "enc" and "mac".
    /// </summary>
    public static class SafeEncryptor
    {
        public static byte[] Encrypt(byte[] key, byte[] data)
        {
            if (key == null || key.Length != 32)
                throw new ArgumentException("A 256-bit key is required.", nameof(key));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            using (var aes = Aes.Create())
            using (var ms = new MemoryStream())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = DeriveKey(key, "enc");
                aes.GenerateIV();
                ms.WriteByte((byte)AeCipher.Aes256CbcPkcs7);
                ms.WriteByte((byte)AeMac.HMACSHA256);
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] cipherText = encryptor.TransformFinalBlock(data, 0, data.Length);
                    ms.Write(cipherText, 0, cipherText.Length);
                }
                using (var hmac = new HMACSHA256(DeriveKey(key, "mac")))
                {
                    byte[] tag = hmac.ComputeHash(ms.GetBuffer(), 0, (int)ms.Length);
                    ms.Write(tag, 0, tag.Length);
                }
                return ms.ToArray();
            }
        }

        static byte[] DeriveKey(byte[] key, string label)
        {
            using (var hmac = new HMACSHA256(key))
                return hmac.ComputeHash(System.Text.Encoding.ASCII.GetBytes(label));
        }
    }
}
