namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Simple object serializer
  /// </summary>
  /// <remarks>
  /// <para>Defines a simple interface for serialization objects into string and back.</para> 
  /// </remarks>
  public interface ISimpleObjectSerializer
  {
    /// <summary>
    /// The context object is passed to both directions, so the same context should be used to read
    /// back what was written.
    /// </summary>
    string Serialize(object objValue, object objContext);
    object Deserialize(string strValue, object objContext);
  }
}
