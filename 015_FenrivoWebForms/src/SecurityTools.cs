using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Fenrivo.WebForms
{
    /// <summary>
    /// Provides utility methods for encryption, decryption, and binary data management.
    /// </summary>
    public static class SecurityTools
    {
        /// <summary>
        /// Generates a 256-bit key from the provided string using UTF-8 encoding.
        /// </summary>
        /// <param name="key">The string key to convert.</param>
        /// <returns>A 256-bit byte array key.</returns>
        public static byte[] CreateKey(string key)
        {
            return CreateKey(key, Encoding.UTF8);
        }

        /// <summary>
        /// Generates a 256-bit key from the provided string using the specified encoding.
        /// </summary>
        /// <param name="key">The string key to convert.</param>
        /// <param name="encoding">The encoding to use for converting the string to bytes.</param>
        /// <returns>A 256-bit byte array key.</returns>
        public static byte[] CreateKey(string key, Encoding encoding)
        {
            byte[] keyBytes = encoding.GetBytes(key);
            using (SHA256Managed sha256 = new SHA256Managed())
            {
                return sha256.ComputeHash(keyBytes, 0, keyBytes.Length);
            }
        }

        /// <summary>
        /// Encrypts a plain text string using the specified symmetric algorithm.
        /// </summary>
        /// <param name="aesAlg">The symmetric algorithm to use for encryption.</param>
        /// <param name="plainText">The plain text string to encrypt.</param>
        /// <returns>The encrypted string as a Base64-encoded string.</returns>
        public static string EncryptString(SymmetricAlgorithm aesAlg, string plainText)
        {
            byte[] encrypted;
            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    encrypted = msEncrypt.ToArray();
                }
            }

            return Convert.ToBase64String(encrypted);
        }

        /// <summary>
        /// Decrypts a Base64-encoded cipher text string using the specified symmetric algorithm.
        /// </summary>
        /// <param name="aesAlg">The symmetric algorithm to use for decryption.</param>
        /// <param name="cipherText">The Base64-encoded cipher text to decrypt.</param>
        /// <returns>The decrypted plain text string.</returns>
        public static string DecryptStringFromBase64(SymmetricAlgorithm aesAlg, string cipherText)
        {
            string plaintext = null;
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
            using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
            using (StreamReader srDecrypt = new StreamReader(csDecrypt))
            {
                plaintext = srDecrypt.ReadToEnd();
            }

            return plaintext;
        }

        /// <summary>
        /// Callback delegate for writing binary data to a BinaryWriter.
        /// </summary>
        /// <param name="bw">The BinaryWriter to write data to.</param>
        public delegate void EncryptDataCallback(BinaryWriter bw);

        /// <summary>
        /// Encrypts data using the specified symmetric algorithm and a callback to write data.
        /// </summary>
        /// <param name="aesAlg">The symmetric algorithm to use for encryption.</param>
        /// <param name="callback">The callback delegate to write data to be encrypted.</param>
        /// <returns>The encrypted data as a byte array.</returns>
        public static byte[] EncryptData(SymmetricAlgorithm aesAlg, EncryptDataCallback callback)
        {
            if (aesAlg == null)
                throw new ArgumentNullException(nameof(aesAlg));

            MemoryStream ms = null;
            CryptoStream cs = null;
            BinaryWriter bw = null;
            ICryptoTransform encryptor = null;

            try
            {
                encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                ms = new MemoryStream();
                cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write);
                bw = new BinaryWriter(cs);

                callback.Invoke(bw);

                cs.FlushFinalBlock();
                return ms.ToArray();
            }
            finally
            {
                encryptor?.Dispose();
                bw?.Close();
                cs?.Dispose();
                ms?.Dispose();
            }
        }

        /// <summary>
        /// Encrypts a byte array using the specified symmetric algorithm.
        /// </summary>
        /// <param name="dataToEncrypt">The byte array to encrypt.</param>
        /// <param name="aesAlg">The symmetric algorithm to use for encryption.</param>
        /// <returns>The encrypted data as a byte array.</returns>
        public static byte[] EncryptData(byte[] dataToEncrypt, SymmetricAlgorithm aesAlg)
        {
            return EncryptByteArray(dataToEncrypt, aesAlg);
        }

        /// <summary>
        /// Encrypts a byte array using the specified symmetric algorithm.
        /// </summary>
        /// <param name="dataToEncrypt">The byte array to encrypt.</param>
        /// <param name="aesAlg">The symmetric algorithm to use for encryption.</param>
        /// <returns>The encrypted data as a byte array.</returns>
        public static byte[] EncryptByteArray(byte[] dataToEncrypt, SymmetricAlgorithm aesAlg)
        {
            return EncryptData(aesAlg, (bw) =>
            {
                bw.Write(dataToEncrypt);
            });
        }

        /// <summary>
        /// Decrypts a byte array using the specified symmetric algorithm.
        /// </summary>
        /// <param name="cipherText">The byte array to decrypt.</param>
        /// <param name="aesAlg">The symmetric algorithm to use for decryption.</param>
        /// <returns>The decrypted data as a byte array.</returns>
        public static byte[] DecryptData(byte[] cipherText, SymmetricAlgorithm aesAlg)
        {
            return DecryptData(aesAlg, (bw) =>
            {
                bw.Write(cipherText);
            });
        }

        /// <summary>
        /// Decrypts data using the specified symmetric algorithm and a callback to write encrypted data.
        /// </summary>
        /// <param name="aesAlg">The symmetric algorithm to use for decryption.</param>
        /// <param name="encryptedDataWriteCallback">The callback delegate to write encrypted data to a BinaryWriter.</param>
        /// <returns>The decrypted data as a byte array.</returns>
        public static byte[] DecryptData(SymmetricAlgorithm aesAlg, EncryptDataCallback encryptedDataWriteCallback)
        {
            if (aesAlg == null)
                throw new ArgumentNullException(nameof(aesAlg));

            MemoryStream ms = null;
            CryptoStream cs = null;
            ICryptoTransform decryptor = null;
            BinaryWriter bw = null;

            try
            {
                decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                ms = new MemoryStream();

                bw = new BinaryWriter(ms);
                encryptedDataWriteCallback.Invoke(bw);
                bw.Flush();
                ms.Position = 0;

                cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read);

                return ReadFully(new BinaryReader(cs));
            }
            finally
            {
                decryptor?.Dispose();
                bw?.Close();
                cs?.Close();
                cs?.Dispose();
                ms?.Close();
                ms?.Dispose();
            }
        }

        /// <summary>
        /// Reads all data from a BinaryReader into a byte array.
        /// </summary>
        /// <param name="reader">The BinaryReader to read from.</param>
        /// <param name="initialLength">The initial length of the buffer.</param>
        /// <returns>The byte array containing all data from the BinaryReader.</returns>
        public static byte[] ReadFully(this BinaryReader reader, long initialLength = 0)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            /* if InitialLength is not specified (or smaller than 1)
             * try to determine length from the stream using
             * CanSeek, Length and Position. As final fallback,
             * an initial memory buffer size of 32768 is used
             */
            if (initialLength < 1)
            {
                if (reader.BaseStream != null && reader.BaseStream.CanSeek)
                {
                    initialLength = reader.BaseStream.Length;

                    /* stream is seekable but Length returns 0,
                     * take reasonable default
                     */
                    if (reader.BaseStream.Length < 1)
                    {
                        initialLength = 32768;
                    }
                }
                else
                {
                    initialLength = 32768;
                }
            }

            byte[] buffer = new byte[initialLength];
            int position = 0;
            int length;

            while ((length = reader.Read(buffer, position, buffer.Length - position)) > 0)
            {
                position += length;

                /* Buffer was completely written, maybe more data is available?
                 * Read one byte and try again
                 */
                if (position == buffer.Length)
                {
                    int value = reader.ReadByte();

                    /* end of data reached */
                    if (value == -1)
                    {
                        return buffer;
                    }

                    byte[] newBuffer = new byte[buffer.Length * 2];
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[position] = (byte)value;

                    buffer = newBuffer;
                    position++;
                }
            }

            /* return exactly sized byte array */
            byte[] result = new byte[position];
            Array.Copy(buffer, result, position);

            return result;
        }

        public static byte[] AddISO7816d4Padding(byte[] input)
        {
            if (input == null || input.Length == 0)
                return input;

            int dataLength = input.Length + 1; // + 1 for the byte 0x80
            int paddingLength = 0;

            while ((dataLength + paddingLength) % 16 != 0)
            {
                paddingLength++;
            }

            Array.Resize(ref input, dataLength + paddingLength);
            input[dataLength - 1] = 0x80;
            for (int i = 0; i < paddingLength; i++)
            {
                input[dataLength + i] = 0x0;
            }

            return input;
        }
    }
}
