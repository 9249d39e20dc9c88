/*
 * How a token property is sent: not at all, encrypted, or as plain text.
 */
using System.IO.Compression;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;

namespace TELVINIA.Utils.Security {
  public enum PropertyOption {
    SendNone,
    SendEncrypted,
    SendPlainText
  }
}
