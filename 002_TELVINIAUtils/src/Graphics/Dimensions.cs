namespace TELVINIA.Utils.Graphics
{
  /// <summary>
  /// Specify image dimensions.
  /// </summary>
  public enum Dimensions
  {
    /// <summary>
    /// Picks which image dimension an operation applies to.
    /// </summary>
    Width,
    Height
  }
}
