using System;
using System.Collections.Generic;

namespace de.dordato.logging {
  /// <summary>
  /// Base class for storing logged entries, normally by a LogChannel.
  /// Dies not perform any storing at all.
  /// </summary>
  public abstract class LogStorage {
    public abstract void Init(string sChannelName, System.IO.DirectoryInfo diLogDirectory);
    protected abstract void InternalAddEntry(LogEntry logEntry);

    /// <summary>
    /// Prototypical method for reading back entries stored in this LogStorage.
    /// It can be used e.g. for showing the entries in a GUI control.
    /// </summary>
    public abstract LogEntry[] ReadEntriesForADay(DateTime dtDayToLoad);

    protected abstract void LockFileAccess();
    protected abstract void UnlockFileAccess();

    /// <summary>
    /// Delegates to the file lock, so entry access and file access share one mutex; callers may
    /// take both without deadlock only because the mutex is reentrant.
    /// </summary>
    protected void LockEntryAccess() {
      LockFileAccess();
    }
    protected void UnlockEntryAccess() {
      UnlockFileAccess();
    }

    /// <summary>
    /// Holds the lock while storing and notifying, so a listener never sees an entry out of order
    /// with the file and must not block for long.
    /// </summary>
    public void AddEntry(LogEntry logEntry) {
      LockEntryAccess();
      try {
        // do first InternalAddEntry and then the listener event handler
        // to ensure that ReadEntriesForADay finds the new entry on reading it back
        // and also for other applications that are listeners for the log entries
        InternalAddEntry(logEntry);

        // call all listeners for immediate log entry events
        foreach (var l in this.listeners.Values) {
          l.LogEntryEventHandler(this,
           new LogEntryEventArgs((LogEntry)logEntry));
        }
      } finally {
        UnlockEntryAccess();
      }
    }

    /// <summary>
    /// Replays today's stored entries to the handler, then registers it, under one lock so no entry
    /// added in between is missed or delivered twice. Returns a handle for StopProcessLogEntries.
    /// </summary>
    internal int StartProcessLogEntries(
      EventHandler<LogEntryEventArgs> logEntryEventHandler) {

      int nListenerHandle = 0;
      // Both locks hit the same mutex twice; it is released twice in the finally block to match.
      LockFileAccess();
      LockEntryAccess();
      try {
        // first, process the log entries already file in memory
        LogEntry[] aLogEntries = this.ReadEntriesForADay(DateTime.Now);
        foreach (var l in aLogEntries) {
          logEntryEventHandler(this, new LogEntryEventArgs(l));
        }
        // for use in the event handler, create a new listener class
        Listener newListener = new Listener(
          logEntryEventHandler);

        // Handles start at 1 and only grow, so zero is never a valid handle.
        nListenerHandle = nNextListenerHandle++;

        // finally, register the listener for future additions of log entries
        this.listeners.Add(nListenerHandle, newListener);
      } finally {
        UnlockEntryAccess();
        UnlockFileAccess();
      }
      return nListenerHandle;
    }

    /// <summary>
    /// Removing an unknown handle does nothing.
    /// </summary>
    internal void StopProcessLogEntries(int nListenerHandle) {
      LockEntryAccess();
      try {
        // remove the listener with the given listener handle
        this.listeners.Remove(nListenerHandle);
      } finally {
        UnlockEntryAccess();
      }
    }

    private class Listener {
      public readonly EventHandler<LogEntryEventArgs> LogEntryEventHandler;

      public Listener(EventHandler<LogEntryEventArgs> logEntryEventHandler) {
        LogEntryEventHandler = logEntryEventHandler;
      }
    }
    private Dictionary<int, Listener> listeners = new Dictionary<int, Listener>();
    private int nNextListenerHandle = 1;

  }

}
