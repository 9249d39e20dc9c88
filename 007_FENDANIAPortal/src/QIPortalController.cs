/*
 * Process-wide singleton that tracks the portal status and takes part in ASP.NET hosting shutdown.
 * The instance is created in a static field initializer and registers itself with
 * HostingEnvironment, so the runtime calls Stop when the application shuts down. Status changes
 * and the shutdown are published as ApplicationStatusChangedEvent through PortalController.Events.
 */
using TELVINIA.Utils;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;
using TELVINIA.Utils.Logging;
using TELVINIA.Utils.Web;
using TELVINIA.Web;
using System;
using System.Security.Principal;
using System.Threading;
using System.Web.Hosting;
using System.Xml.XPath;

namespace FENDANIA.Portal
{
  public sealed class QIPortalController : IRegisteredObject
  {
    private static volatile QIPortalController _instance = new QIPortalController();
    private static readonly object _syncRoot = new Object();

    /// <summary>
    /// When Stop begins during Updating, it waits for this thread to finish before raising the
    /// shutdown event.
    /// </summary>
    internal Thread updatingThread = null;
    private PortalStatus _status = PortalStatus.Running;
    private bool _canStartSyncThreads = true;
    private bool _shuttingDown = false;

    public static QIPortalController Instance
    {
      get
      {
        return _instance;
      }
    }


    /// <summary>
    /// Initializes object instance (required)
    /// </summary>
    public static void Initialize()
    {
    }

    private QIPortalController()
    {
      HostingEnvironment.RegisterObject(this);
    }

    public PortalStatus Status {
      get { return _status; }
      // Setting the same value does nothing. Once shutdown has started, any status except Updating
      // is replaced by Stopping, and the event reports that adjusted status; for example, setting
      // Running during shutdown is published as Stopping.
      internal set {
        if (_status == value) return;

        PortalStatus originalStatus = _status;
        _status = value;

        if (_shuttingDown && _status != PortalStatus.Updating)
          _status = PortalStatus.Stopping;

        OnPortalStatusChange(originalStatus, _status);

      }
    }

    public bool CanStartSyncThreads {
      get { return _canStartSyncThreads; }
      internal set { _canStartSyncThreads = value; }
    }

    public bool IsShuttingDown { get { return _shuttingDown; } }

    private void onShutDown(bool immediate)
    {
      if (PortalController.Events != null)
      {
        ApplicationStatusChangedEvent evnt = new ApplicationStatusChangedEvent(this, ApplicationStatus.ShutDown);
        evnt["immediate"] = immediate;

        PortalController.Events.Invoke<IApplicationStatusChangedEvent>(evnt);
      }
    }

    /// <summary>
    /// Exceptions from building or invoking the event are logged, so a status change never throws
    /// to its caller.
    /// </summary>
    internal void OnPortalStatusChange(PortalStatus originalStatus, PortalStatus newStatus) {
      try {
        IApplicationStatusChangedEvent evnt = new ApplicationStatusChangedEvent(
          this,
          ApplicationStatus.Other
        );

        evnt["event"] = "PortalStatusChange";
        evnt["orgStatus"] = originalStatus.ToString();
        evnt["newStatus"] = newStatus.ToString();
        evnt["canStartSyncThreads"] = CanStartSyncThreads;

        PortalController.Events?.Invoke(evnt);
      } catch (Exception ex) {
        PortalController.Logging.LogException(ex);
      }
    }


    /// <summary>
    /// Logs memory information, marks shutdown, sets Stopping, waits for a running update, then
    /// raises the ShutDown event with the immediate flag. Unregistering in finally tells the
    /// hosting environment the object is done even if a step above throws.
    /// </summary>
    public void Stop(bool immediate)
    {
      PortalController.Logging.LogItem(LogItemTypes.Warning, "QIPortalController", this.GetHashCode().ToString(), PortalController.Diagnostics.GetMemoryInfoString(), null);

      PortalStatus startStatus = this.Status;

      Thread.MemoryBarrier();

      try {

        _shuttingDown = true;

        this.Status = PortalStatus.Stopping;

        if (startStatus == PortalStatus.Updating && updatingThread != null) {
          updatingThread.Join();
        }

        onShutDown(immediate);

      } finally {
        HostingEnvironment.UnregisterObject(this);
      }
    }
  }
}
