/*
 * Passes log entries through a verbosity filter, per-hour/minute/second rate limits and an
 * optional trigger buffer before handing them to the assigned LogStorage. Every AddLogEntry
 * overload ends in the FunctionList/LogVerbosity overload. That overload checks verbosity and rate
 * limits, wraps the content in a LogEntry stamped with this channel's Name, and passes it to
 * internalAddLogEntry. While Triggered is set, internalAddLogEntry holds entries in a bounded
 * buffer instead of writing them. Trigger() flushes that buffer and lets the next PostTrigger
 * entries be written directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace de.dordato.logging {
  /// <summary>
  /// A LogChannel logs entries by forwarding them to a associated LogStorage object.
  /// </summary>
  public class LogChannel {
    /// <summary>
    /// Becomes the ChannelName of every entry this channel creates, so a storage that checks
    /// channel names must be set up with the same value.
    /// </summary>
    public readonly string Name;

    /// <summary>
    /// Counts calls in the current hour, minute and second window. The counts still rise after a
    /// limit is reached, so values above the maximum mean "skip". They return to zero when their
    /// window expires or when the matching maximum is changed.
    /// </summary>
    int nEntriesPerSecondCnt = 0;
    int nEntriesPerMinuteCnt = 0;
    int nEntriesPerHourCnt = 0;

    /// <summary>
    /// Holds the most recent entries while the channel is triggered and no post-trigger entries
    /// remain. Trigger() writes them out in order.
    /// </summary>
    List<LogEntry> alStoredEntriesForTrigger = new List<LogEntry>();
    /// <summary>
    /// Number of entries still to be written directly after Trigger(). While it is above zero,
    /// entries bypass the buffer even if Triggered is true.
    /// </summary>
    int nPostTriggerCount = 0;

    /// <summary>
    /// The name must be usable as part of a file name, so characters that
    /// Path.GetInvalidFileNameChars reports are rejected with an ApplicationException.
    /// </summary>
    public LogChannel(string sName) {
      if (sName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
        throw new ApplicationException("The LogChannel name '" + sName + "' contains invalid characters for a file name.");
      this.Name = sName;
    }


    private bool _Triggered = false;
    /// <summary>
    /// When true, entries are buffered rather than written, except during a post-trigger run
    /// started by Trigger(). Setting it has no other effect.
    /// </summary>
    public bool Triggered {
      get {
        return _Triggered;
      }
      set {
        _Triggered = value;
      }
    }

    /// <summary>
    /// Caps the pre-trigger buffer. Because trimming happens before the add, the buffer can hold
    /// PreTrigger + 1 entries, for example 51 with the default of 50.
    /// </summary>
    private int _PreTrigger = 50;
    public int PreTrigger {
      get {
        return _PreTrigger;
      }
      set {
        _PreTrigger = value;
      }
    }

    private int _PostTrigger = 25;
    public int PostTrigger {
      get {
        return _PostTrigger;
      }
      set {
        _PostTrigger = value;
      }
    }

    /// <summary>
    /// Flushes the buffer through internalWriteLogEntry and then sets PostTrigger direct writes.
    /// With the default of 25, the next 25 entries go straight to storage before buffering resumes,
    /// as long as Triggered is still true.
    /// </summary>
    public void Trigger() {
      // write out content of alStoredEntriesForTrigger
      foreach (var le in this.alStoredEntriesForTrigger) {
        this.internalWriteLogEntry(le);
      }
      this.alStoredEntriesForTrigger.Clear();

      this.nPostTriggerCount = this.PostTrigger;
    }

    /// <summary>
    /// A value of zero or less disables this limit in AddLogEntry. Assigning a different value also
    /// restarts the per-second count, and the same applies to the minute and hour properties below.
    /// </summary>
    private int nMaxEntriesPerSecond = 100;
    public int MaxEntriesPerSecond {
      get {
        return nMaxEntriesPerSecond;
      }
      set {
        if (nMaxEntriesPerSecond != value) {
          nMaxEntriesPerSecond = value;
          nEntriesPerSecondCnt = 0;
        }
      }
    }

    private int nMaxEntriesPerMinute = 1000;
    public int MaxEntriesPerMinute {
      get {
        return nMaxEntriesPerMinute;
      }
      set {
        if (nMaxEntriesPerMinute != value) {
          nMaxEntriesPerMinute = value;
          nEntriesPerMinuteCnt = 0;
        }
      }
    }

    private int nMaxEntriesPerHour = 10000;
    public int MaxEntriesPerHour {
      get {
        return nMaxEntriesPerHour;
      }
      set {
        if (nMaxEntriesPerHour != value) {
          nMaxEntriesPerHour = value;
          nEntriesPerHourCnt = 0;
        }
      }
    }

    /// <summary>
    /// Entries whose verbosity compares greater than this value are dropped at the start of
    /// AddLogEntry.
    /// </summary>
    public LogVerbosity WriteVerbosity = LogVerbosity.Normal;

    LogStorage _LogStorage = null;
    public LogStorage LogStorage {
      get {
        return _LogStorage;
      }
      set {
        if (value != _LogStorage) {
          _LogStorage = value;
        }
      }
    }

    /// <summary>
    /// Start of each rate-limit window. All three begin at construction and move forward only
    /// inside AddLogEntry.
    /// </summary>
    DateTime dtMaxEntriesPerHourReset = DateTime.Now;
    DateTime dtMaxEntriesPerMinuteReset = DateTime.Now;
    DateTime dtMaxEntriesPerSecondReset = DateTime.Now;

    private void internalWriteLogEntry(LogEntry logEntry) {
      this.LogStorage.AddEntry(logEntry);
    }

    private void internalAddLogEntry(LogEntry logEntry) {
      // Buffers only when triggered and no post-trigger writes remain. Otherwise the entry is
      // written at once and one post-trigger write is used up. LogStorage must be assigned before
      // an entry reaches the direct-write path.
      if (this.Triggered && this.nPostTriggerCount < 1) {
        lock (this.alStoredEntriesForTrigger) {
          while (this.alStoredEntriesForTrigger.Count > this.PreTrigger) {
            this.alStoredEntriesForTrigger.RemoveAt(0);
          }
          this.alStoredEntriesForTrigger.Add(logEntry);
        }
      } else {
        // add normally
        this.internalWriteLogEntry(logEntry);
        // The count stops at zero, so after a post-trigger run the next triggered entry goes into
        // the buffer again.
        if (this.nPostTriggerCount > 0)
          this.nPostTriggerCount--;
      }
    }

    public bool AddLogEntry(de.dordato.util.Function[] content, LogVerbosity logVerbosity) {
      return this.AddLogEntry(new de.dordato.util.FunctionList(content), logVerbosity);
    }

    public bool AddLogEntry(params de.dordato.util.Function[] content) {
      return this.AddLogEntry(new de.dordato.util.FunctionList(content));
    }

    public bool AddLogEntry(de.dordato.util.FunctionList flContent) {
      return this.AddLogEntry(flContent, LogVerbosity.Normal);
    }
    /// <summary>
    /// Returns true when an entry was passed on, and false when it was filtered by verbosity or
    /// skipped by a rate limit.
    /// </summary>
    public bool AddLogEntry(de.dordato.util.FunctionList flContent, LogVerbosity logVerbosity) {
      // This check runs before the content checks, so a null or empty content with a too-high
      // verbosity returns false instead of throwing.
      if (logVerbosity > this.WriteVerbosity) // exit if nothing is to do
        return false;

      bool bSkip = false;
      DateTime dtNow = DateTime.Now;
      if (flContent == null)
        throw new ApplicationException("Argument 'content' must not be null.");
      if (flContent.ToArray().Length < 1)
        throw new ApplicationException("Argument 'content' must contain at least one element.");

      // At most one branch of the chain below applies, and hour takes priority over minute, then
      // second. At count == max, the caller's content is swapped for a "Skip" notice that is still
      // logged. Above max the entry is dropped. Example with MaxEntriesPerSecond 100: counts 0–99
      // log normally, count 100 logs the notice, and later calls are dropped until the second
      // window resets.
      if (MaxEntriesPerHour > 0 || MaxEntriesPerMinute > 0 || MaxEntriesPerSecond > 0) {

        // prepare log entry for the skipping event or rejection
        if (MaxEntriesPerHour > 0 && nEntriesPerHourCnt == MaxEntriesPerHour) {
          flContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] {
              new de.dordato.util.Function("LogOriginator", "LoggingChannel"),
              new de.dordato.util.Function("Event", "Skip"),
              new de.dordato.util.Function("Message", "More than " + MaxEntriesPerHour + " per hour. Skipping.")});
        } else if (MaxEntriesPerHour > 0 && nEntriesPerHourCnt > MaxEntriesPerHour) {
          bSkip = true;
        } else if (MaxEntriesPerMinute > 0 && nEntriesPerMinuteCnt == MaxEntriesPerMinute) {
          flContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] {
              new de.dordato.util.Function("LogOriginator", "LoggingChannel"),
              new de.dordato.util.Function("Event", "Skip"),
              new de.dordato.util.Function("Message", "More than " + MaxEntriesPerMinute + " per minute. Skipping.")});
        } else if (MaxEntriesPerMinute > 0 && nEntriesPerMinuteCnt > MaxEntriesPerMinute) {
          bSkip = true;
        } else if (MaxEntriesPerSecond > 0 && nEntriesPerSecondCnt == MaxEntriesPerSecond) {
          flContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] {
              new de.dordato.util.Function("LogOriginator", "LoggingChannel"),
              new de.dordato.util.Function("Event", "Skip"),
              new de.dordato.util.Function("Message", "More than " + MaxEntriesPerSecond + " per second. Skipping.")});
        } else if (MaxEntriesPerSecond > 0 && nEntriesPerSecondCnt > MaxEntriesPerSecond) {
          bSkip = true;
        }

        // Counts are increased before the window checks, so the call that finds a window expired
        // still resets that count to zero after increasing it.
        this.nEntriesPerHourCnt++;
        this.nEntriesPerMinuteCnt++;
        this.nEntriesPerSecondCnt++;
        if (dtNow - dtMaxEntriesPerHourReset > TimeSpan.FromHours(1)) {
          nEntriesPerHourCnt = 0; dtMaxEntriesPerHourReset = dtNow;
        }
        if (dtNow - dtMaxEntriesPerMinuteReset > TimeSpan.FromMinutes(1)) {
          nEntriesPerMinuteCnt = 0; dtMaxEntriesPerMinuteReset = dtNow;
        }
        if (dtNow - dtMaxEntriesPerSecondReset > TimeSpan.FromSeconds(1)) {
          nEntriesPerSecondCnt = 0; dtMaxEntriesPerSecondReset = dtNow;
        }
      }

      // A replaced "Skip" notice also gets here, so it is stored with the caller's verbosity and
      // the current time.
      if (!bSkip) {
        LogEntry newLogEntry = new LogEntry(dtNow, this.Name, logVerbosity, flContent);
        this.internalAddLogEntry(newLogEntry);

        return true;
      }

      return false;
    }

    public bool AddLogEntry(string sShortText, string sLongText) {
      return this.AddLogEntry(sShortText, sLongText, LogVerbosity.Normal);
    }
    /// <summary>
    /// Wraps the two texts as ShortText and LongText functions, the same shape that
    /// LogFileStorage.ReadEntriesForADay builds when it reads lines in the "short - long" style.
    /// </summary>
    public bool AddLogEntry(string sShortText, string sLongText, LogVerbosity logVerbosity) {
      de.dordato.util.FunctionList flvContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] {
        new de.dordato.util.Function("ShortText", sShortText),
        new de.dordato.util.Function("LongText", sLongText)});
      return this.AddLogEntry(flvContent, logVerbosity);
    }
  }
}
