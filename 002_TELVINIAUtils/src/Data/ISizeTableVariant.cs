namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Summary description for ISizeTableVariant.
  /// </summary>
  public interface ISizeTableVariant {
    /// <summary>
    /// Its name is the variantName passed to ISizeTableDataServer.SelectVariant.
    /// </summary>
    string Name {get;}
  }
}
