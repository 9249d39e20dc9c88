namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// This interface specifies a general container that contains and manages additional data.
  /// </summary>
  /// <remarks>
  /// <para>Data are formed by a collection of key-value pairs, where the key part of the pair is used for identifiing the data</para>
  /// </remarks>
  public interface IDataContainer
  {
    /// <remarks>
    /// <para>
    ///   Returns all keys for which exists corresponding values stored.
    /// </para>
    /// </remarks>
    object[] GetDataKeys();

    /// <remarks>
    /// <para>
    /// Returns the value associated with the specified key.
    /// </para>
    /// </remarks>
    object this [object key] { get; set ; }

    /// <remarks>
    /// <para>
    /// Determines whether the <c> DataContainer</c> contains a specific key.
    /// </para>
    /// 
    /// </remarks>
    bool HasData(object key);

    /// <remarks>
    /// <para>
    /// Returns the value associated with the specified key.
    /// </para>
    /// 
    /// </remarks>
    object GetData(object key);

    /// <remarks>
    /// <para>
    /// Sets the value associated with the specified key.
    /// </para>
    /// 
    /// </remarks>
    void SetData(object key, object value);

    /// <remarks>
    /// <para>
    /// Removes the data specified value with the specified key from the underlying data.
    /// </para>
    /// 
    /// </remarks>
    void RemoveData(object key);

    /// <summary>
    /// Removes every key-value pair, after which GetDataKeys returns no keys.
    /// </summary>
    void RemoveAll();
  }
}
