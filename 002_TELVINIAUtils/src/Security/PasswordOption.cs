/*
 * How a password is sent: not at all, hashed, or plain.
 */
namespace TELVINIA.Utils.Security {
  public enum PasswordOption {
    SendNone,
    SendHashed,
    SendPlainText
  }
}
