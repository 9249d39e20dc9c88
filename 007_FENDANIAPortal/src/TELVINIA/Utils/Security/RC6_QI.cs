using System;
using System.IO;
using System.Text;
using System.Web.Hosting;

namespace TELVINIA.Utils.Security
{
    /// <summary>
    /// RC6 (w=32, r=20) decoder of data encoded by the QI application: ids in links, passwords and settings.
    /// Blocks of 16 bytes (ECB), the text padded with zero bytes. The default key <see cref="RC6Key"/> is the one
    /// delivered with the installation (file qirc6.bin in the application root); without it there is none.
    /// </summary>
    public class RC6_QI
    {
        private const int Rounds = 20;
        private const uint P32 = 0xB7E15163;
        private const uint Q32 = 0x9E3779B9;

        private static byte[] _rc6Key = null;
        private static bool _rc6KeyRead = false;

        private readonly uint[] _s = new uint[2 * Rounds + 4];
        private readonly Encoding _encoding;

        /// <summary>
        /// The installation's key, null when the installation has none.
        /// </summary>
        public static byte[] RC6Key
        {
            get
            {
                if (!_rc6KeyRead)
                {
                    string keyName = HostingEnvironment.IsHosted
                        ? HostingEnvironment.MapPath("~/qirc6.bin")
                        : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "qirc6.bin");
                    if (File.Exists(keyName)) _rc6Key = File.ReadAllBytes(keyName);
                    _rc6KeyRead = true;
                }
                return _rc6Key;
            }
        }

        /// <summary>
        /// Decoder with the installation's key.
        /// </summary>
        /// <param name="unicode">the decoded text is UTF-16 (true) or in the system code page (false)</param>
        public RC6_QI(bool unicode) : this(RC6Key, unicode)
        {
        }

        public RC6_QI(string key, bool unicode) : this(key == null ? null : Encoding.ASCII.GetBytes(key), unicode)
        {
        }

        public RC6_QI(byte[] key, bool unicode)
        {
            if (key == null || key.Length == 0) throw new ArgumentNullException(nameof(key), "RC6 key is missing.");
            if (key.Length > 255) throw new ArgumentException("RC6 key is longer than 255 bytes.", nameof(key));
            _encoding = unicode ? Encoding.Unicode : Encoding.Default;
            setKey(key);
        }

        private static uint rotl(uint x, int n) { n &= 31; return (x << n) | (x >> (32 - n)); }
        private static uint rotr(uint x, int n) { n &= 31; return (x >> n) | (x << (32 - n)); }

        private void setKey(byte[] key)
        {
            int c = System.Math.Max(1, (key.Length + 3) / 4);
            uint[] l = new uint[c];
            for (int i = key.Length - 1; i >= 0; i--) l[i / 4] = (l[i / 4] << 8) + key[i];

            _s[0] = P32;
            for (int i = 1; i < _s.Length; i++) _s[i] = _s[i - 1] + Q32;

            uint a = 0, b = 0;
            int ii = 0, jj = 0;
            int v = 3 * System.Math.Max(c, _s.Length);
            for (int s = 0; s < v; s++)
            {
                a = _s[ii] = rotl(_s[ii] + a + b, 3);
                b = l[jj] = rotl(l[jj] + a + b, (int)(a + b));
                ii = (ii + 1) % _s.Length;
                jj = (jj + 1) % c;
            }
        }

        private static uint word(byte[] data, int offset)
        {
            return (uint)(data[offset] | data[offset + 1] << 8 | data[offset + 2] << 16 | data[offset + 3] << 24);
        }

        private static void putWord(byte[] data, int offset, uint value)
        {
            data[offset] = (byte)value;
            data[offset + 1] = (byte)(value >> 8);
            data[offset + 2] = (byte)(value >> 16);
            data[offset + 3] = (byte)(value >> 24);
        }

        /// <summary>
        /// Decrypts one 16 byte block in place.
        /// </summary>
        private void decryptBlock(byte[] data, int offset)
        {
            uint a = word(data, offset), b = word(data, offset + 4), c = word(data, offset + 8), d = word(data, offset + 12);
            c -= _s[2 * Rounds + 3];
            a -= _s[2 * Rounds + 2];
            for (int i = Rounds; i >= 1; i--)
            {
                uint t = d; d = c; c = b; b = a; a = t;
                uint u = rotl(d * (2 * d + 1), 5);
                uint tt = rotl(b * (2 * b + 1), 5);
                c = rotr(c - _s[2 * i + 1], (int)tt) ^ u;
                a = rotr(a - _s[2 * i], (int)u) ^ tt;
            }
            d -= _s[1];
            b -= _s[0];
            putWord(data, offset, a);
            putWord(data, offset + 4, b);
            putWord(data, offset + 8, c);
            putWord(data, offset + 12, d);
        }

        /// <summary>
        /// Decrypts the blocks of <paramref name="data"/>.
        /// </summary>
        private byte[] DecodeData(byte[] data)
        {
            if (data == null) return null;
            if (data.Length % 16 != 0) throw new FormatException("RC6 data is not made of 16 byte blocks.");
            byte[] result = (byte[])data.Clone();
            for (int i = 0; i < result.Length; i += 16) decryptBlock(result, i);
            return result;
        }

        /// <summary>
        /// Decrypts the data and returns the text it holds (without the zero padding).
        /// </summary>
        public string Decode(byte[] data)
        {
            byte[] plain = DecodeData(data);
            if (plain == null) return null;
            int length = plain.Length;
            while (length > 0 && plain[length - 1] == 0) length--;
            if (_encoding == Encoding.Unicode && length % 2 == 1) length++;
            return _encoding.GetString(plain, 0, length);
        }

        /// <summary>
        /// Decodes a text encoded by the QI application (Base64 of the RC6 data).
        /// </summary>
        public string DecodeQIText(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return Decode(Convert.FromBase64String(text.Trim()));
        }
    }
}
