namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Objects that support obtaining values of named filtering parameters
  /// </summary>
  /// <remarks>
  /// 	<para>Filters defines the conditions of displayed records in a data table.</para>
  /// </remarks>
  public interface IFilterable
  {
    /// <summary>
    /// Returns the value of the named filter parameter used to restrict the displayed records.
    /// </summary>
    object GetValue(string parameterName);
  }
}
