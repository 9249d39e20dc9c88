/*
 * Byte-backed cipher identifier whose zero default is Unknown.
 */
namespace TELVINIA.Utils.Security {
  public enum AeCipher : byte {
    Unknown = 0x00,
    Aes256CbcPkcs7 = 0x01
  }
}
