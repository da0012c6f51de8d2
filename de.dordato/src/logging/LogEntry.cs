/*
 * Holds one immutable log record: when it happened, which channel made it, its verbosity and its
 * content. The record renders as "timestamp: content", and ordering compares only the timestamp.
 */
using System;

namespace de.dordato.logging {
  [System.Diagnostics.DebuggerDisplay("{ToString()}")]
  public class LogEntry : IComparable {
    public readonly DateTime DateTime;
    public readonly string ChannelName;
    public readonly LogVerbosity LogVerbosity;
    public readonly de.dordato.util.FunctionList Content;

    public LogEntry(DateTime dateTime, string sChannelName, LogVerbosity logVerbosity, de.dordato.util.FunctionList flContent) {
      this.DateTime = dateTime;
      this.ChannelName = sChannelName;
      this.LogVerbosity = logVerbosity;
      this.Content = flContent;
    }

    public override string ToString() {
      return this.IsoTimeStamp + ": " + Content.ToString();
    }

    /// <summary>
    /// Millisecond-precision local timestamp. LogFileStorage writes it in front of ": " and later
    /// parses it back with DateTime.Parse.
    /// </summary>
    public string IsoTimeStamp {
      get {
        return this.DateTime.ToString("yyyy-MM-dd HH:mm:ss.fff");
      }
    }

    /// <summary>
    /// Orders by DateTime only. Passing an object that is not a LogEntry throws
    /// InvalidCastException from the cast.
    /// </summary>
    public int CompareTo(object obj) {
      LogEntry r = (LogEntry)obj;
      return this.DateTime.CompareTo(r.DateTime);
    }
  }
}
