namespace TELVINIA.Utils.Events
{
  /// <summary>
  /// Specifies the aplication status.
  /// </summary>
  /// <remarks>
  /// <para>All objects which support the interface <see cref="IApplicationStatusChangedEvent"/> 
  /// MUST propagete all important status changes and MUST operate independently
  /// on current status. This behavior is very important for objects working with connection and/or connecting
  /// to the server. This unable operation on connection objects before or after the main connection object
  /// into the underlying server.</para>
  /// <para>It is not necessarily requirement for objects that propagate event handling throughout not only an
  /// application instance but also throughout the global events propagation.</para>
  /// </remarks>
  public enum ApplicationStatus
  {
    /// <summary>
    /// Servers doesn't supported
    /// </summary>
    Other,
    /// <summary>
    /// Status changes must be propagated, and objects using the server connection must keep working
    /// correctly before and after the main connection exists.
    /// </summary>
    Start,
    ShutDown,
    BeginUpdate,
    EndUpdate,
    /// <summary>
    /// The portal's own status changed; the event's items "orgStatus" and "newStatus" name the old and new one.
    /// </summary>
    PortalStatusChange,

    // Other names the callers use for the statuses above.
    ShuttingDown = ShutDown,
    Dead = ShutDown
  }
}
