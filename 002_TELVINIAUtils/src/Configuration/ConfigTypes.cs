/*
 * Names the formats in which a configuration can be held.
 */
using System;

namespace TELVINIA.Utils.Configuration {
  public enum ConfigTypes {
    NameValue,
    Xml,
    String,
    Serializable,
    Other
  }
}
