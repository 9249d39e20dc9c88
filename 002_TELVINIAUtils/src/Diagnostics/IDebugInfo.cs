using TELVINIA.Utils.Collections;

namespace TELVINIA.Utils.Diagnostics
{
  /// <summary>
  /// Specializovaný rozhraní pro debugové informace
  /// </summary>
  public interface IDebugInfo
  {
    /// <summary>
    /// Returns named objects for diagnostic display.
    /// </summary>
    NameObjectCollection GetObjects();
  }
}
