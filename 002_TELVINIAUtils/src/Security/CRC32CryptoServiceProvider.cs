using System;
using System.Security.Cryptography;

namespace TELVINIA.Utils.Security
{
    /// <summary>
    /// CRC-32 checksum (IEEE 802.3: reflected polynomial 0xEDB88320, initial value and final XOR
    /// 0xFFFFFFFF, as in ZIP and PNG) as a HashAlgorithm. The 4-byte hash is big-endian, so its hex
    /// form is the usual one: "123456789" gives cbf43926.
    /// </summary>
    public class CRC32CryptoServiceProvider : HashAlgorithm
    {
        private static readonly uint[] _table = createTable();
        private uint _crc;

        public CRC32CryptoServiceProvider()
        {
            HashSizeValue = 32;
            Initialize();
        }

        private static uint[] createTable()
        {
            uint[] table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint c = i;
                for (int k = 0; k < 8; k++)
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                table[i] = c;
            }
            return table;
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFFu;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            uint crc = _crc;
            for (int i = ibStart; i < ibStart + cbSize; i++)
                crc = _table[(crc ^ array[i]) & 0xFF] ^ (crc >> 8);
            _crc = crc;
        }

        protected override byte[] HashFinal()
        {
            uint crc = _crc ^ 0xFFFFFFFFu;
            _crc = 0xFFFFFFFFu;
            return new byte[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }
    }
}
