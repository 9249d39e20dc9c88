namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// 	<para>Enumeration of column ordering</para>
  /// </summary>
  public enum ColumnOrderDirection
  {
    /// <summary>
    /// 	<para>Ascending</para>
    /// </summary>
    Asc,
    /// <summary>
    /// 	<para>Descending.</para>
    /// </summary>
    Desc
  }
}
