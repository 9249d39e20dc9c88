/*
 * Byte-backed enums naming a cipher and a MAC algorithm; each starts with Unknown, so a zeroed
 * value reads as Unknown.
 */
using Fenrivo.WebForms.QI;
using System.Web;

namespace Fenrivo.WebForms
{
    public enum AeCipher : byte
    {
        Unknown,
        Aes256CbcPkcs7
    }

    public enum AeMac : byte
    {
        Unknown,
        HMACSHA256,
        HMACSHA384
    }
}
