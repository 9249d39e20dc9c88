using System;

namespace TELVINIA.Utils.Security {
  /// <summary>
  /// Define set of access rights that describe access to the given function.
  /// </summary>
  /// <remarks>
  /// An enumeration set of values lets you use the standard bitwise operators to compare
  /// the access rights.
  /// </remarks>
  [Flags]
  [Serializable]
  public enum AccessFlags {
    /// <summary>
    /// Flags combine with |, for example Read | Update = 5, and are tested with &amp;; FullAccess
    /// is 15.
    /// </summary>
    NoAccess = 0,
    Read = 1,
    Insert = 2,
    Update = 4,
    Delete = 8,
    FullAccess = Read | Insert | Update | Delete
  };
}
