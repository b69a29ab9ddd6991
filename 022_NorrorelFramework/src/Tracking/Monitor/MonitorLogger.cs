/*
 * Collects monitor events and notifications in two observable collections exposed read-only, but
 * only when logging was enabled at construction. Callers pass a factory rather than a built event,
 * so nothing is constructed while disabled. When the calling thread has a SynchronizationContext,
 * the add is posted to it, so collection-change observers are raised on that context.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Tracking.Monitor.Events;
using System.Collections.ObjectModel;
using System.Threading;

namespace Norrorel.Framework.Tracking.Monitor
{

  public class MonitorLogger
  {
    private readonly bool _monitorLoggingEnabled;

    private readonly ObservableCollection<MonitorEvent> _events = new ObservableCollection<MonitorEvent>();
    private readonly ObservableCollection<MonitorEvent> _notifications = new ObservableCollection<MonitorEvent>();

    public IReadOnlyCollection<MonitorEvent> Events => _events;
    public IReadOnlyCollection<MonitorEvent> Notifications => _notifications;

    public MonitorLogger(bool monitorLoggingEnabled)
    {
      _monitorLoggingEnabled = monitorLoggingEnabled;
    }

    /// <summary>
    /// When a context exists, the factory runs later inside the posted callback, so the event is
    /// not yet in Events when this returns.
    /// </summary>
    public void AddEvent(Func<MonitorEvent> monitorEvent)
    {
      if (!_monitorLoggingEnabled)
        return;

      SynchronizationContext synchronizationContext = SynchronizationContext.Current;
      if (synchronizationContext == null)
      {
        _events.Add(monitorEvent());
        return;
      }

      synchronizationContext.Post(_ => _events.Add(monitorEvent()), null);
    }

    public void ClearEvents()
    {
      if (!_monitorLoggingEnabled)
        return;

      _events.Clear();
    }

    /// <summary>
    /// Removes each given event by equality, and ones not present are skipped.
    /// </summary>
    public void ClearEvents(ICollection<MonitorEvent> monitorEvents)
    {
      foreach (MonitorEvent monitorEvent in monitorEvents)
      {
        _events.Remove(monitorEvent);
      }
    }

    public void AddNotification(Func<MonitorEvent> monitorEvent)
    {
      if (!_monitorLoggingEnabled)
        return;

      SynchronizationContext synchronizationContext = SynchronizationContext.Current;
      if (synchronizationContext == null)
      {
        _notifications.Add(monitorEvent());
        return;
      }

      synchronizationContext.Post(_ => _notifications.Add(monitorEvent()), null);
    }
  }

}
