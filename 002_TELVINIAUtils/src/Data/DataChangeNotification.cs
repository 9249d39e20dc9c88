namespace TELVINIA.Utils.Data
{
  /// <summary>
  /// Notifies clients that a property value has changed.
  /// </summary>
  /// <param name="sender">Sender object</param>
  /// <param name="e">Event arguments.</param>
  public delegate void DataChangedHandler(object sender, DataChangeEventArgs e);

  /// <summary>
  /// Represents an object that supports notification of changes.
  /// </summary>
  public interface IDataChangeNotification
  {
    /// <summary>
    /// Raised with a DataChangeEventArgs; DataChangeAction tells whether one object was added,
    /// changed or removed, or all objects were removed.
    /// </summary>
    event DataChangedHandler DataChanged;
  }
}
