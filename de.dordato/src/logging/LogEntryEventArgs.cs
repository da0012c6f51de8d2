/*
 * Carries a log entry to event handlers; the filter variant adds a flag that a handler can set to
 * ask for the entry's removal, and nothing in these classes clears it once set.
 */
using System;

namespace de.dordato.logging
{
    public class LogEntryEventArgs : System.EventArgs
    {
        public readonly LogEntry LogEntry;

        public LogEntryEventArgs(LogEntry logEntry)
        {
            this.LogEntry = logEntry;
        }
    }

    public class LogEntryFilterEventArgs : LogEntryEventArgs
    {
        private bool _Remove = false;

        public LogEntryFilterEventArgs(LogEntry logEntry) : base(logEntry)
        {
        }

        public bool Remove
        {
            get { return _Remove; }
        }

        public void SetRemove()
        {
            _Remove = true;
        }
    }
}
