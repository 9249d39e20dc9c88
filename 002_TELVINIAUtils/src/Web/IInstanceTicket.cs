/*
 * Describes a client instance ticket: an id, a lock object, services and an item dictionary. It
 * also holds a last-access time and validity and authentication flags, with Refresh and
 * Invalidate.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Web;
using TELVINIA.Utils.Collections;
using TELVINIA.Utils.Data;
using TELVINIA.Utils.Events;

namespace TELVINIA.Utils.Web {
  public interface IInstanceTicket {
    string Id { get; }

    object SyncRoot { get; }

    IServiceContainer ServiceContainer { get; }

    IDictionary Items { get; }

    DateTime LastAccess { get; }

    bool IsValid { get; }

    bool IsAuthenticated { get; set; }

    void Refresh();

    void Invalidate();
  }
}
