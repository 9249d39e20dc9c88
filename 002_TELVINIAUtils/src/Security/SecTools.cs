/*
 * Static helpers for random salts and hex keys, PBKDF2 password hashing, symmetric encryption
 * driven by a BinaryWriter callback, hex digests, integer mixing hashes and ISO 7816-4 block
 * padding, plus an identity and a principal type. The PBKDF2 overloads all funnel into
 * GenerateHashAsBytes with defaults of 64 iterations and 16 derived bytes, and the string forms
 * Base64-encode that result. Encryption and decryption both take Key and IV from the
 * SymmetricAlgorithm passed in, so the two sides must share one configured instance or identical
 * settings. UserPrincipal answers every authorization question false when its identity is not
 * authenticated, otherwise it forwards to an IAuthorizationProvider found lazily through an
 * IServiceProvider.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace TELVINIA.Utils.Security
{
    /// <summary>
    /// Holds no fields; every member is static except Hash64Shift, which needs an instance to be
    /// called.
    /// </summary>
    public class SecTools
    {
        /// <summary>
        /// In EncryptData the writer feeds plaintext into the encrypting stream; in DecryptData it
        /// buffers ciphertext in memory before any decryption starts.
        /// </summary>
        public delegate void EncryptDataCallback(BinaryWriter bw);

        #region Secured Strings - Encryption using Passphrase based Encryption

        /// <summary>
        /// This method Generates the Salt for the encription Key Generation.
        /// </summary>
        /// <param name="length">Length of the generated Salt name</param>
        /// <returns>the byte array containing the salt</returns>
        public static byte[] GenerateSalt(int length)
        {
            // A length of 0 yields an empty array; a negative length throws OverflowException when
            // the array is allocated.
            byte[] data = new byte[length];
            // The using block disposes the generator once the bytes are filled.
            using (var crypto = new RNGCryptoServiceProvider())
            {
                crypto.GetBytes(data);
            }
            return data;
        }

        /// <summary>
        /// PRNG for creating AES keys.
        /// </summary>
        /// <param name="byteLength">Length of the generated Key in Bytes</param>
        /// <returns>Hex string containing the Key.</returns>
        public static string GetRandomKey(int byteLength)
        {
            byte[] data = new byte[byteLength];
            RNGCryptoServiceProvider prng = new RNGCryptoServiceProvider();
            prng.GetBytes(data);
            // Two hex characters per byte, so 16 random bytes become a 32-character key string.
            StringBuilder builder = new StringBuilder(byteLength * 2);
            for (int i = 0; i < data.Length; i++)
            {
                // X2 gives uppercase, zero-padded digits, e.g. byte 10 becomes "0A"; the hash
                // helpers below emit lowercase instead.
                builder.Append(string.Format("{0:X2}", data[i]));
            }
            return builder.ToString();
        }

        /// <summary>
        /// GenerateHash(String, byte[]) with default paramaters (64 iterations, 16 byte key).
        /// PBKDF2 (Password-Based Key Derivation Function 2) is part of RSA Laboratories' Public-Key Cryptography Standards (PKCS) series.
        /// </summary>
        /// <remarks>
        /// <seealso href="http://en.wikipedia.org/wiki/PBKDF2"/>
        /// <seealso href="http://msdn.microsoft.com/en-us/library/system.security.cryptography.pbkdf2%28v=vs.110%29.aspx"/>
        /// </remarks>
        /// <param name="password">password returned from the database</param>
        /// <param name="salt">the salt that the user used for encryption</param>
        /// <returns>encrypted password string</returns>
        public static string GenerateHash(string password, byte[] salt)
        {
            // With these defaults the derived 16 bytes Base64-encode to a 24-character string
            // ending in "==".
            return GenerateHash(password, salt, 64, 16);
        }

        public static string GenerateHash(string password, byte[] salt, int iterations)
        {
            return GenerateHash(password, salt, iterations, 16);
        }

        public static string GenerateHash(string password, string base64Salt)
        {
            // An invalid Base64 salt throws FormatException before any derivation runs.
            return GenerateHash(password, Convert.FromBase64String(base64Salt), 64, 16);
        }

        public static string GenerateHash(string password, string base64Salt, int iterations)
        {
            return GenerateHash(password, Convert.FromBase64String(base64Salt), iterations, 16);
        }

        /// <summary>
        /// PBKDF2 (Password-Based Key Derivation Function 2) is part of RSA Laboratories' Public-Key Cryptography Standards (PKCS) series.
        /// </summary>
        /// <param name="password">password returned from the database</param>
        /// <param name="salt">the salt that the user used for encryption</param>
        /// <param name="iterations">iteration count - integer - default 64</param>
        /// <param name="keySize">number of derived bytes - integer - default 16</param>
        /// <returns>encrypted password string</returns>
        public static string GenerateHash(string password, byte[] salt, int iterations, int keySize)
        {
            // Base64 text of the derived bytes; the same password, salt, iterations and size
            // always give the same string, so a check recomputes with the stored salt and
            // compares.
            return Convert.ToBase64String(GenerateHashAsBytes(password, salt, iterations, keySize));
        }

        public static byte[] GenerateHashAsBytes(string password, byte[] salt, int iterations)
        {
            return GenerateHashAsBytes(password, salt, iterations, 16);
        }

        public static byte[] GenerateHashAsBytes(string password, byte[] salt, int iterations, int keySize)
        {
            // This constructor encodes the password as UTF-8 and uses HMAC-SHA1; it rejects salts
            // shorter than 8 bytes and iteration counts below 1.
            Rfc2898DeriveBytes pbkdf2Key = new Rfc2898DeriveBytes(password, salt, iterations);
            // keySize sets the output length directly, e.g. 16 returns 16 bytes.
            return pbkdf2Key.GetBytes(keySize);
        }

        #endregion

        #region AES Encryption

        public static byte[] EncryptStringToBytes(string plainText, SymmetricAlgorithm aesAlg)
        {
            // Convert string to byte array
            byte[] array = Encoding.Unicode.GetBytes(plainText);
            // The UTF-16 encoding chosen above must match the one used in DecryptStringFromBytes,
            // whose default is also Encoding.Unicode.
            return EncryptData(aesAlg, (bw) =>
            {
                // Write(byte[]) emits the raw bytes with no length prefix, so the ciphertext holds
                // exactly the string's bytes.
                bw.Write(array);
            });
        }

        /// <summary>
        /// Encrypts and returns a byte array with the data that has been passed to BinaryWriter bw BinaryWriter.
        /// </summary>
        /// <param name="aesAlg">Symmetrical Algorithm</param>
        /// <param name="callback">BinaryWriter callback. You can write you data to BinaryWriter - and get an encrypted byte[] result - erray</param>
        public static byte[] EncryptData(SymmetricAlgorithm aesAlg, EncryptDataCallback callback)
        {
            // Only the algorithm is checked; a null callback fails later when it is invoked.
            if (aesAlg == null)
                throw new ArgumentNullException("aesAlg");
            MemoryStream msEncrypt = null;
            CryptoStream csEncrypt = null;
            BinaryWriter bwEncrypt = null;
            ICryptoTransform encryptor = null;
            try
            {
                // Reading Key or IV from an algorithm that has none set makes it generate random
                // ones, so the caller must keep them to decrypt.
                encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                msEncrypt = new MemoryStream();
                // Write mode: everything written to csEncrypt is encrypted and lands in msEncrypt.
                csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                bwEncrypt = new BinaryWriter(csEncrypt);
                callback(bwEncrypt);
                // Pads and encrypts the last partial block; without it the trailing data would be
                // missing from the array taken on the next line.
                csEncrypt.FlushFinalBlock();
                // The array is produced before the finally block disposes the streams, so it
                // survives their release.
                return msEncrypt.ToArray();
            }
            finally
            {
                // Releases the transform, writer and streams on success and on exceptions thrown
                // by the callback.
                if (encryptor != null)
                    encryptor.Dispose();
                if (bwEncrypt != null)
                {
                    bwEncrypt.Close();
                    bwEncrypt.Dispose();
                }
                if (csEncrypt != null)
                    csEncrypt.Dispose();
                if (msEncrypt != null)
                    msEncrypt.Dispose();
            }
        }

        public static byte[] EncryptData(byte[] dataToEncrypt, SymmetricAlgorithm aesAlg)
        {
            return EncryptByteArray(dataToEncrypt, aesAlg);
        }

        /// <summary>
        /// A null array throws from BinaryWriter.Write; an empty array still yields one block of
        /// padding with the default PKCS7 padding, e.g. 16 bytes for AES.
        /// </summary>
        public static byte[] EncryptByteArray(byte[] dataToEncrypt, SymmetricAlgorithm aesAlg)
        {
            return EncryptData(aesAlg, (bw) =>
            {
                bw.Write(dataToEncrypt);
            });
        }

        public static string DecryptStringFromBytes(byte[] cipherText, SymmetricAlgorithm aesAlg)
        {
            return DecryptStringFromBytes(cipherText, Encoding.Unicode, aesAlg);
        }

        /// <summary>
        /// cipherTextEncoding is used to turn the decrypted bytes into text, so it has to match the
        /// encoding applied before encryption.
        /// </summary>
        public static string DecryptStringFromBytes(byte[] cipherText, Encoding cipherTextEncoding, SymmetricAlgorithm aesAlg)
        {
            byte[] decryptedData = DecryptData(aesAlg, (bw) =>
            {
                bw.Write(cipherText);
            });
            // A null encoding falls back to UTF-16, matching EncryptStringToBytes.
            if (cipherTextEncoding == null)
                return Encoding.Unicode.GetString(decryptedData);
            return cipherTextEncoding.GetString(decryptedData);
        }

        public static byte[] DecryptData(byte[] cipherText, SymmetricAlgorithm aesAlg)
        {
            var dta = DecryptData(aesAlg, (bw) =>
            {
                bw.Write(cipherText);
            });
            return dta;
        }

        public static byte[] DecryptData(SymmetricAlgorithm aesAlg, EncryptDataCallback encryptedDataWriteCallback)
        {
            if (aesAlg == null)
                throw new ArgumentNullException("aesAlg");

            MemoryStream msEncrypt = null;
            CryptoStream csDecrypt = null;
            ICryptoTransform decryptor = null;
            BinaryWriter bwEncrypt = null;

            try
            {
                // Same Key and IV handling as EncryptData; they must equal the values used when
                // encrypting.
                decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                msEncrypt = new MemoryStream();
                bwEncrypt = new BinaryWriter(msEncrypt);
                // The callback writes ciphertext into the plain memory buffer, not into a crypto
                // stream.
                encryptedDataWriteCallback(bwEncrypt);
                // Flush makes sure every written byte is in msEncrypt before it is read back.
                bwEncrypt.Flush();
                // Rewinding is required; left at the end, the CryptoStream would read no
                // ciphertext and return nothing.
                msEncrypt.Position = 0;

                // Read mode decrypts as bytes are pulled; a wrong key, IV or damaged data usually
                // surfaces as a CryptographicException about padding while reading.
                csDecrypt = new CryptoStream(msEncrypt, decryptor, CryptoStreamMode.Read);

                BinaryReader br = new BinaryReader(csDecrypt);
                // The decrypted plaintext is pulled from the reader by StreamHelper.ReadFully.
                byte[] decryptedData = StreamHelper.ReadFully(br, 0);

                return decryptedData;

            }
            finally
            {
                // The result is already evaluated, so closing the writer and both streams here
                // does not affect the returned array.
                if (decryptor != null)
                    decryptor.Dispose();
                if (bwEncrypt != null)
                {
                    bwEncrypt.Close();
                    bwEncrypt.Dispose();
                }
                if (csDecrypt != null)
                {
                    csDecrypt.Close();
                    csDecrypt.Dispose();
                }
                if (msEncrypt != null)
                {
                    msEncrypt.Close();
                    msEncrypt.Dispose();
                }
            }
        }

        #endregion

        #region Compute Hash

        public static string GetHash(HashAlgorithm algorithm, byte[] bytes)
        {
            // Hashes the whole array; a null array throws when Length is read.
            return GetHash(algorithm, bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Output is lowercase hex, two characters per digest byte, e.g. MD5 gives 32 characters
        /// and SHA-512 gives 128.
        /// </summary>
        public static string GetHash(HashAlgorithm algorithm, byte[] bytes, int offset, int count)
        {
            // Reassigning the parameter replaces only the local reference, so the caller's input
            // array is left unchanged.
            bytes = algorithm.ComputeHash(bytes, offset, count);
            // Return the hexadecimal string. 
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                // x2 already yields lowercase digits, so ToLower leaves the text as it is.
                sb.Append(b.ToString("x2").ToLower());
            }
            return sb.ToString();
        }

        public static string GetHash(HashAlgorithm algorithm, Stream stream)
        {
            // Compute the hash of the stream.
            byte[] bytes = algorithm.ComputeHash(stream);

            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2").ToLower());
            }
            return sb.ToString();
        }

        public static string GetHash(HashAlgorithm algorithm, string str, Encoding strEncoding)
        {
            // The encoding is part of the input: the same text hashed as UTF-8 and as UTF-16 gives
            // different digests.
            return GetHash(algorithm, strEncoding.GetBytes(str));
        }

        #endregion

        public static string GetSHA512(Stream stream)
        {
            // Each helper creates and disposes its own algorithm instance, so calls share no hash
            // state.
            using (SHA512Managed alg = new SHA512Managed())
            {
                return GetHash(alg, stream);
            }
        }

        public static string GetSHA512(byte[] bytes)
        {
            using (SHA512Managed alg = new SHA512Managed())
            {
                return GetHash(alg, bytes);
            }
        }

        public static string GetSHA512(string str, Encoding strEncoding)
        {
            return GetSHA512(strEncoding.GetBytes(str));
        }

        public static string GetSHA256(byte[] bytes)
        {
            using (SHA256Managed alg = new SHA256Managed())
            {
                return GetHash(alg, bytes);
            }
        }

        public static string GetSHA256(string str, Encoding strEncoding)
        {
            return GetSHA256(strEncoding.GetBytes(str));
        }

        public static string GetSHA1(byte[] bytes)
        {
            using (SHA1CryptoServiceProvider alg = new SHA1CryptoServiceProvider())
            {
                return GetHash(alg, bytes);
            }
        }

        public static string GetSHA1(string str, Encoding strEncoding)
        {
            return GetSHA1(strEncoding.GetBytes(str));
        }

        public static string GetMD5(byte[] bytes)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return GetHash(md5, bytes);
            }
        }

        /// <summary>
        /// Hashes only the first count bytes; a count larger than the array throws
        /// ArgumentException.
        /// </summary>
        public static string GetMD5(byte[] bytes, int count)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return GetHash(md5, bytes, 0, count);
            }
        }

        public static string GetMD5(Stream stream)
        {
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                return GetHash(md5, stream);
            }
        }

        public static string GetMD5(string str, Encoding strEncoding)
        {
            return GetMD5(strEncoding.GetBytes(str));
        }

        public static string GetCRC32(byte[] bytes)
        {
            // The CRC32 provider is passed as a HashAlgorithm, so its result goes through the same
            // lowercase hex formatting.
            using (CRC32CryptoServiceProvider alg = new CRC32CryptoServiceProvider())
            {
                return GetHash(alg, bytes);
            }
        }

        public static string GetCRC32(byte[] bytes, int count)
        {
            using (CRC32CryptoServiceProvider alg = new CRC32CryptoServiceProvider())
            {
                return GetHash(alg, bytes, 0, count);
            }
        }

        public static string GetCRC32(Stream stream)
        {
            using (CRC32CryptoServiceProvider alg = new CRC32CryptoServiceProvider())
            {
                return GetHash(alg, stream);
            }
        }

        public static string GetCRC32(string str, Encoding strEncoding)
        {
            return GetCRC32(strEncoding.GetBytes(str));
        }

        #region Hash Functions - Random value from applied Functions

        //==============================================================================
        // A mixing function for 64 -> 32 bit hashes.
        //==============================================================================
        /// <summary>
        /// Hash the 64-bit value so that we get a value that semi-randomised. 
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Hashed quasi-random 32-bit integer value</returns>
        public static int Hash6432Shift(long value)
        {
            // The cast keeps the bit pattern, so negative inputs are hashed like large unsigned
            // ones.
            ulong key = (ulong)value;
            // All arithmetic wraps modulo 2^64; input 0 does not stay 0, since this step turns it
            // into all ones.
            key = ~key + (key << 18); // key = (key << 18) - key - 1;
            key = key ^ (key >> 31);
            key = key * 21; // key = (key + (key << 2)) + (key << 4);
            key = key ^ (key >> 11);
            key = key + (key << 6);
            key = key ^ (key >> 22);
            // Only the low 32 bits are kept; the right-shift XOR steps have already folded the
            // high half into them.
            return (int)key;
        }

        /// <summary>
        /// Shift the value and mixed it to a scramble
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int Hash32Shift(int value)
        {
            // Same pattern as the 64-bit mixer on 32 bits; input 0 becomes 0xFFFFFFFF in the first
            // step.
            uint key = (uint)value;
            key = ~key + (key << 15); // key = (key << 15) - key - 1;
            key = key ^ (key >> 12);
            key = key + (key << 2);
            key = key ^ (key >> 4);
            key = key * 2057; // key = (key + (key << 3)) + (key << 11);
            key = key ^ (key >> 16);
            return (int)key;
        }
        /// <summary>
        /// Shift the value and mixed it to a scramble
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public long Hash64Shift(long value)
        {
            // Returns all 64 mixed bits, reinterpreted as a signed long.
            ulong key = (ulong)value;
            key = (~key) + (key << 21); // key = (key << 21) - key - 1;
            key = key ^ (key >> 24);
            key = (key + (key << 3)) + (key << 8); // key * 265
            key = key ^ (key >> 14);
            key = (key + (key << 2)) + (key << 4); // key * 21
            key = key ^ (key >> 28);
            key = key + (key << 31);
            return (long)key;
        }

        //==============================================================================
        // 32 bit multiplicative mix function
        //==============================================================================
        public static int Hash32ShiftMult(int value)
        {
            int c2 = 0x27d4eb2d; // a prime or an odd constant
            uint key = (uint)value;
            // Shift binds tighter than XOR, so this is key ^ 61 ^ (key >> 16).
            key = key ^ 61 ^ key >> 16;
            key = key + (key << 3);
            key = key ^ (key >> 4);
            // The multiply is done in 64 bits and truncated, which equals a 32-bit wrapping
            // multiply by the odd constant.
            key = (uint)((ulong)key * (ulong)c2);
            key = key ^ (key >> 15);
            return (int)key;
        }

        public static int HashMix(int key1, int key2, int value)
        {
            // All three inputs are mixed with wrapping unsigned subtraction, XOR and shifts, but
            // only c is returned.
            uint a = (uint)key1;
            uint b = (uint)key2;
            uint c = (uint)value;

            a = a - b;
            a = a - c;
            a = a ^ (c >> 13);
            b = b - c;
            b = b - a;
            b = b ^ (a << 8);
            c = c - a;
            c = c - b;
            c = c ^ (b >> 13);
            a = a - b;
            a = a - c;
            a = a ^ (c >> 12);
            b = b - c;
            b = b - a;
            b = b ^ (a << 16);
            c = c - a;
            c = c - b;
            c = c ^ (b >> 5);
            a = a - b;
            a = a - c;
            a = a ^ (c >> 3);
            b = b - c;
            b = b - a;
            b = b ^ (a << 10);
            c = c - a;
            c = c - b;
            c = c ^ (b >> 15);

            return (int)c;
        }

        //==============================================================================
        // Mixing Hashing function
        //==============================================================================
        /// <summary>
        /// Hash and mix the value to quasi-random.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <returns></returns>
        public static int Hash32Shift(int value1, int value2)
        {
            // value2 is sign-extended, so a negative value2 borrows from the high half, e.g. (1,
            // -1) becomes 0x00000000FFFFFFFF; distinct pairs still give distinct longs.
            long key = ((long)value1 << 32) + value2;
            return Hash6432Shift(key);
        }

        //==============================================================================
        // ELFHash
        //==============================================================================
        /// <summary>
        /// Calculate hash value using ELF algorithm
        /// </summary>
        /// <param name="value">Value to be hashed</param>
        /// <returns>Hash calculated for value using ELF algorithm</returns>
        public static int HashELF(int value)
        {
            // BitConverter uses the machine's byte order, so these int overloads can hash
            // differently on big-endian platforms.
            return HashELF(BitConverter.GetBytes(value));
        }

        public static int HashELF(int value1, int value2)
        {
            long key = ((long)value1 << 32) + value2;
            return HashELF(BitConverter.GetBytes(key));
        }

        /// <summary>
        /// Calculate hash value using ELF algorithm
        /// </summary>
        /// <param name="value">Array of data to be hashed</param>
        /// <returns>Hash calculated for value using ELF algorithm</returns>
        public static int HashELF(byte[] value)
        {
            uint hash = 0;
            uint x = 0;
            for (int i = 0; i < value.Length; i++)
            {
                // Each byte is shifted in four bits at a time.
                hash = (hash << 4) + value[i];
                // x holds the top nibble, bits 28 to 31, that would overflow on the next shift.
                x = (uint)(hash & 0xF0000000L);
                if (x != 0)
                    hash ^= (x >> 24);
                // Clearing the top nibble keeps the hash below 2^28, so the returned int is never
                // negative; an empty array returns 0.
                hash &= ~x;
            }

            return (int)hash;
        }

        //==============================================================================
        // Jenkins 'One-at-a-time' 32-bit hash function.
        //==============================================================================
        public static int HashOAT(int value)
        {
            return HashOAT(BitConverter.GetBytes(value));
        }

        public static int HashOAT(int value1, int value2)
        {
            long key = ((long)value1 << 32) + value2;
            return HashOAT(BitConverter.GetBytes(key));
        }

        //==============================================================================
        // Jenkins “one-at-a-time” hash function
        //==============================================================================
        /// <summary>
        /// Calculate hash value using OAT algorithm, made by Jenkins.
        /// </summary>
        /// <param name="value">Array of data to be hashed</param>
        /// <returns>Hash calculated for value using OAT algorithm</returns>
        public static int HashOAT(byte[] value)
        {
            uint hash = 0;
            for (int i = 0; i < value.Length; i++)
            {
                // Per-byte add, shift-add and XOR-shift steps; the three steps after the loop
                // spread the last bytes across all bits, and an empty array returns 0.
                hash += value[i];
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return (int)hash;
        }

        //==============================================================================
        // Fowler-Noll-Vo hash function
        //==============================================================================
        public static int HashFNV(int value)
        {
            return HashFNV(BitConverter.GetBytes(value));
        }

        public static int HashFNV(int value1, int value2)
        {
            long key = ((long)value1 << 32) + value2;
            return HashFNV(BitConverter.GetBytes(key));
        }

        //==============================================================================
        // Fowler-Noll-Vo hash function
        //==============================================================================
        /// <summary>
        /// Calculate hash value using FNV algorithm.
        /// </summary>
        /// <param name="value">Array of data to be hashed</param>
        /// <returns>Hash calculated for value using FNV algorithm </returns>
        public static int HashFNV(byte[] value)
        {
            // With an empty array this start value is returned, which as an int is -2128831035.
            uint _base = 2166136261;
            //32 bit offset_basis = 2166136261
            for (int i = 0; i < value.Length; i++)
                _base = _base * (uint)16777619 ^ (value[i]);
            return (int)_base;
        }

        /// <summary>
        /// Calculate hash value using FNV algorithm.
        /// </summary>
        /// <param name="value">Array of data to be hashed</param>
        /// <returns>Hash calculated for value using FNV algorithm </returns>
        public static long HashFNV64(byte[] value)
        {
            // 64 bit offset_basis = 14695981039346656037
            // 64 bit FNV_prime = 1099511628211
            const ulong prime = 1099511628211;
            const ulong offset_basis = 14695981039346656037;

            // An empty array returns the offset basis, which is above 2^63 and so comes back as a
            // negative long.
            ulong _base = offset_basis;
            for (int i = 0; i < value.Length; i++)
                _base = _base * prime ^ value[i];
            return (long)_base;
        }

        #endregion

        #region Padding routines

        /// <summary>
        /// Remove ISO 7816-4 padding from the array.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] RemoveISO7816d4Padding(byte[] input)
        {
            // Null and empty arrays come back unchanged instead of throwing.
            if (input == null || input.Length < 1)
                return input;

            int position = input.Length - 1;
            // Walks back over trailing zeros, stopping at index 0 at the latest.
            while (position > 0 && input[position] == 0)
            {
                position--;
            }

            // The first non-zero byte from the end must be the 0x80 marker; an all-zero array also
            // fails here, since index 0 holds 0.
            if (input[position] != 0x80)
            {
                throw new Exception("pad block corrupted");
            }

            // Truncates at the marker, e.g. 41 42 80 00 00 stops at index 2 and returns 41 42;
            // Array.Resize allocates a new array, so the caller's array is not altered.
            Array.Resize<byte>(ref input, position);
            return input;
        }

        /// <summary>
        /// Add ISO 7816-4 padding to byte array.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static byte[] AddISO7816d4Padding(byte[] input)
        {
            // Empty input is returned as is, so it gets no padding block.
            if (input == null || input.Length < 1)
                return input;

            int markedSize = input.Length + 1;
            int paddingSize = 0;
            // Finds the smallest multiple of 16 that fits the data plus the marker, e.g. 10 bytes
            // give 11 and 5 padding bytes for 16, and 16 bytes give 17 and 15 for 32.
            while ((markedSize + paddingSize) % 16 != 0)
                paddingSize++;

            Array.Resize(ref input, markedSize + paddingSize);
            // The marker sits right after the original data, at the old length.
            input[markedSize - 1] = 0x80;
            for (var i = 0; i < paddingSize; i++)
            {
                input[markedSize + i] = 0;
            }

            return input;
        }

        #endregion

    }

    /// <summary>
    /// An IIdentity whose Name comes from the supplied credentials and whose authentication flags
    /// are fixed at construction.
    /// </summary>
    public class UserIdentity : System.Security.Principal.IIdentity
    {
        private System.Net.ICredentials _credentials;
        private string _authType;
        private bool _isAuthenticated;
        private Guid _userGuid;
        protected System.Collections.Hashtable _properties;

        public UserIdentity(System.Net.ICredentials credentials, Guid userGuid, string authenticationType, bool isAuthenticated)
        {
            _credentials = credentials;
            _userGuid = userGuid;
            _authType = authenticationType;
            _isAuthenticated = isAuthenticated;
            // Properties stay null unless the second constructor supplies them.
            _properties = null;
        }

        public UserIdentity(System.Net.ICredentials credentials, Guid userGuid, string authenticationType, bool isAuthenticated, System.Collections.Hashtable properties)
            : this(credentials, userGuid, authenticationType, isAuthenticated)
        {
            // The chained constructor runs first, so this assignment replaces its null.
            _properties = properties;
        }

        public string Name
        {
            get
            {
                // With no credentials the name is the empty string rather than null.
                if (_credentials != null)
                    return _credentials.GetCredential(null, null).UserName;
                return "";
            }
        }

        public string AuthenticationType
        {
            get { return _authType; }
        }

        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
        }

        public System.Guid UserGuid
        {
            get { return _userGuid; }
        }
        public System.Collections.Hashtable Properties
        {
            get
            {
                if (_properties == null)
                    return null;
                // Callers receive the object returned by Tools.DeepClone, not the stored field;
                // the as-cast turns a non-Hashtable result into null.
                return Tools.DeepClone(_properties) as System.Collections.Hashtable;
            }
        }
    }

    /// <summary>
    /// Wraps an IIdentity and forwards authorization checks to an IAuthorizationProvider, answering
    /// false or all-false arrays when the identity is missing or unauthenticated.
    /// </summary>
    public class UserPrincipal : IUserPrincipal, System.Security.Principal.IPrincipal, IAuthorization, IServiceConsumer
    {
        private System.Security.Principal.IIdentity _userIdentity = null;
        private System.IServiceProvider _serviceProvider = null;
        private System.Collections.Hashtable _properties = null;
        private IAuthorizationProvider _authorizationProvider = null;

        /// <summary>
        /// Any argument may be null; a missing provider can be found later through the service
        /// provider.
        /// </summary>
        public UserPrincipal(System.IServiceProvider serviceProvider, System.Security.Principal.IIdentity identity, IAuthorizationProvider authorizationProvider)
        {
            _serviceProvider = serviceProvider;
            _userIdentity = identity;
            _authorizationProvider = authorizationProvider;
        }
        public bool IsInRole(string role)
        {
            // null cannot convert to Guid, so this calls the string-function overload.
            return IsInRole(null, role);
        }

        public System.Security.Principal.IIdentity Identity { get { return _userIdentity; } }
        protected IAuthorizationProvider authorizationProvider
        {
            get
            {
                // Looked up only while no provider is held, and cached once found; authenticated
                // checks need a non-null result here.
                if ((_authorizationProvider == null) && (_serviceProvider != null))
                    _authorizationProvider = _serviceProvider.GetService(typeof(IAuthorizationProvider)) as IAuthorizationProvider;
                return _authorizationProvider;
            }
        }

        #region IAuthorization Members

        public bool CheckAccess(Guid functionGuid, string operation)
        {
            // Unauthenticated callers are refused without asking the provider.
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.CheckAccess(functionGuid, operation);

        }

        public bool CheckAccess(string function, string operation)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.CheckAccess(function, operation);
        }

        public bool CheckAccessAny(Guid functionGuid, string[] operations)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.CheckAccessAny(functionGuid, operations);
        }

        public bool CheckAccessAny(string function, string[] operations)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.CheckAccessAny(function, operations);
        }

        public bool CheckAccessAll(Guid functionGuid, string[] operations)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.CheckAccessAll(functionGuid, operations);
        }

        public bool CheckAccessAll(string function, string[] operations)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.CheckAccessAll(function, operations);
        }

        public bool[] CheckAccess(Guid functionGuid, string[] operations)
        {
            // Returns one false per operation, so the array length still matches the request.
            if (!IsAuthenticated)
                return new bool[operations.Length];
            return authorizationProvider.CheckAccess(functionGuid, operations);

        }

        public bool[] CheckAccess(string function, string[] operations)
        {
            if (!IsAuthenticated)
                return new bool[operations.Length];
            return authorizationProvider.CheckAccess(function, operations);
        }

        public bool IsInRole(Guid functionGuid, string role)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.IsInRole(functionGuid, role);

        }

        public bool IsInRole(string function, string role)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.IsInRole(function, role);
        }

        public bool IsInAnyRole(Guid functionGuid, string[] roles)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.IsInAnyRole(functionGuid, roles);
        }

        public bool IsInAnyRole(string function, string[] roles)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.IsInAnyRole(function, roles);
        }

        public bool IsInAllRoles(Guid functionGuid, string[] roles)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.IsInAllRoles(functionGuid, roles);
        }

        public bool IsInAllRoles(string function, string[] roles)
        {
            if (!IsAuthenticated)
                return false;
            return authorizationProvider.IsInAllRoles(function, roles);
        }

        public bool[] IsInRoles(Guid functionGuid, string[] roles)
        {
            if (!IsAuthenticated)
                return new bool[roles.Length];
            return authorizationProvider.IsInRoles(functionGuid, roles);
        }

        public bool[] IsInRoles(string function, string[] roles)
        {
            if (!IsAuthenticated)
                return new bool[roles.Length];
            return authorizationProvider.IsInRoles(function, roles);
        }
        #endregion

        #region IUserPrincipal Members

        public bool IsAuthenticated
        {
            get
            {
                // A null identity counts as not authenticated.
                if (_userIdentity == null)
                    return false;
                return _userIdentity.IsAuthenticated;
            }

        }

        public UserIdentity UserIdentity
        {
            get
            {
                // Null when the identity is some other IIdentity type.
                return _userIdentity as UserIdentity;
            }
        }

        public System.Collections.Hashtable Properties
        {
            get
            {
                // Created on first access and returned itself, so callers' changes persist, unlike
                // UserIdentity.Properties.
                if (_properties == null)
                    _properties = new System.Collections.Hashtable();
                return _properties;
            }

        }
        #endregion

        void IServiceConsumer.AddedToServiceProvider(System.IServiceProvider provider)
        {
            // Only the first provider is kept; later ones are ignored while one is held.
            if (_serviceProvider == null)
                _serviceProvider = provider;
        }


        void IServiceConsumer.RemovedFromServiceProvider(System.IServiceProvider provider)
        {
            // Clears the field only when the same provider is removed.
            if (_serviceProvider != null && _serviceProvider.Equals(provider))
                _serviceProvider = null;
        }

        System.IServiceProvider[] IServiceConsumer.GetServiceProviders()
        {
            // Returns null, not an empty array, when no provider is held.
            return (_serviceProvider == null ? null : new System.IServiceProvider[] { _serviceProvider });
        }

        bool IServiceConsumer.IsInServiceProvider(System.IServiceProvider provider)
        {
            if (_serviceProvider != null && _serviceProvider.Equals(provider))
                return true;
            return false;
        }
        public bool SupportsMultipleProviders
        {
            // Matches the single provider field above.
            get { return false; }
        }
    }
}
