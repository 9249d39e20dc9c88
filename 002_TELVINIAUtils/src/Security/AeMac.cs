/*
 * Byte-backed MAC algorithm identifier whose zero default is Unknown.
 */
namespace TELVINIA.Utils.Security {
  public enum AeMac : byte {
    Unknown = 0x00,
    HMACSHA256 = 0x01,
    HMACSHA384 = 0x02
  }
}
