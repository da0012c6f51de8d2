/*
 * Writes a channel's entries as text lines into one file per day, named
 * yyyy-MM-dd_<channel>_Log.txt in LogDirectory, and reads a day's file back into LogEntry objects.
 * Entries arrive through LogStorage.AddEntry into InternalAddEntry. They are appended right away
 * under a mutex, or, when the static WriteAsync is set, queued and written in batches by a
 * DelayedCallback handler. When the day's file name changes, both write paths may start a new file
 * with an application name/version line and purge files older than RetentionPeriod. Init must be
 * called first because every path uses ChannelName and LogDirectory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using de.dordato.framework.matrix;
using de.dordato.util;
using System.Globalization;

namespace de.dordato.logging {
  /// <summary>
  /// Stores the log entries plus additional data info in a file.
  /// 
  /// </summary>
  public class LogFileStorage : LogStorage {
    /// <summary>
    /// Static, so switching it changes the write mode of every LogFileStorage instance in the
    /// process.
    /// </summary>
    public static bool WriteAsync = false;

    public override void Init(string sChannelName, System.IO.DirectoryInfo diLogDirectory) {
      this.ChannelName = sChannelName;
      this.LogDirectory = diLogDirectory;
    }
    /// <summary>
    /// LogStorage.AddEntry and StartProcessLogEntries take this mutex before calling in here. A
    /// Mutex is re-entrant for its owning thread, so the nested WaitOne calls below do not block,
    /// but each WaitOne needs its own ReleaseMutex.
    /// </summary>
    protected override void LockFileAccess() {
      this.mutexFileAccess.WaitOne();
    }
    protected override void UnlockFileAccess() {
      this.mutexFileAccess.ReleaseMutex();
    }

    /// <summary>
    /// Only entries whose channel matches the name given to Init are accepted.
    /// </summary>
    protected override void InternalAddEntry(LogEntry logEntry) {
      if (logEntry.ChannelName.Equals(this.ChannelName) == false)
        throw new ApplicationException("The ChannelName '" + logEntry.ChannelName + "' in the call to AddEntry() differs from the registered channel name '" + this.ChannelName + "'.");

      // Adds the verbosity to the entry's own Content, so listeners notified later in AddEntry see
      // the extra function too. ReadEntriesForADay relies on it to recover the verbosity, and
      // Normal entries are stored without it.
      if (logEntry.LogVerbosity != LogVerbosity.Normal) {
        logEntry.Content.AddFunction(new de.dordato.util.Function("LogVerbosity", ((int)logEntry.LogVerbosity).ToString()));
      }
      // Async mode formats the line now but opens the file only when the callback fires, so
      // several entries share one file open.
      if(WriteAsync) {
        // Created lazily on first async use. The handler is attached once per instance.
        if(DcWriteAsync == null) {
          DcWriteAsync = new de.dordato.winforms.DelayedCallback(200);
          DcWriteAsync.Elapsed += new EventHandler(DcWriteAsync_Elapsed);
        }
        lock (WriteAsyncLock) {
          WriteAsyncLineBuffer.Enqueue(logEntry.IsoTimeStamp + ": " + logEntry.Content.ToString());
        }
        // Each call triggers the callback again, so a burst of entries is flushed together by one
        // Elapsed call.
        DcWriteAsync.Trigger();
      } else {
        this.mutexFileAccess.WaitOne();

        try {
          bool bCreateAndAddVersionNumber = false;
          // The file name comes from the current clock, not from the entry's timestamp.
          string sLogFileName = System.DateTime.Now.ToString("yyyy-MM-dd") + "_" + ChannelName + "_Log.txt";
          // Runs once per new day name per instance. The header is written only if the file did
          // not already exist, so restarting on the same day adds no second header.
          if (sLogFileName != this.sPreviousLogFileName) {
            if (!System.IO.File.Exists(System.IO.Path.Combine(this.LogDirectory.FullName, sLogFileName))) {
              bCreateAndAddVersionNumber = true;
            }
            this.sPreviousLogFileName = sLogFileName;
            this.PurgeOldLogFiles();
          }

          // Opened in append mode and closed again for every entry.
          System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(this.LogDirectory.FullName, sLogFileName), true);
          LogEntry logEntrySuppressedInfo = null;
          // The header line is written directly with the entry timestamp format and does not pass
          // through the verbosity marker.
          if (bCreateAndAddVersionNumber) {
            System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
            if (assembly != null) {
              string sVersion = assembly.GetName().Version.ToString();
              string sName = assembly.GetName().Name;
              de.dordato.util.FunctionList flvContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] { new de.dordato.util.Function("AppShortName", sName),
                                                                                                                      new de.dordato.util.Function("AppVersion", sVersion)
                                                                                                                    } );
              logEntrySuppressedInfo = new LogEntry(System.DateTime.Now, logEntry.ChannelName, LogVerbosity.Highest, flvContent);
            }
          }
          if (logEntrySuppressedInfo != null) {
            sw.WriteLine(logEntrySuppressedInfo.IsoTimeStamp + ": " + logEntrySuppressedInfo.Content.ToString());
          }
          try {
            // Writes the licence id line at most once per instance, the first time MF.Services and
            // its setup root node are present. Any exception here is swallowed so the real entry
            // is still written.
            if (MatrixLicenceId == null && MF.Services != null && MF.Services.PmDataViewForSetup != null && MF.Services.PmDataViewForSetup.RootPmNode != null) {
              MatrixLicenceId = MF.Services.MatrixLicenceId;
              de.dordato.util.FunctionList flvContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] { new de.dordato.util.Function("MatrixLicenceId", MatrixLicenceId) } );
              LogEntry logEntrySuppressedInfo2 = new LogEntry(System.DateTime.Now, logEntry.ChannelName, LogVerbosity.Highest, flvContent);
              sw.WriteLine(logEntrySuppressedInfo2.IsoTimeStamp + ": " + logEntrySuppressedInfo2.Content.ToString());
            }
          } catch { }
          sw.WriteLine(logEntry.IsoTimeStamp + ": " + logEntry.Content.ToString());
          sw.Close();
        } finally {
          this.mutexFileAccess.ReleaseMutex();
        }
      }
    }
    /// <summary>
    /// Does the same file-name, purge, header and licence-id handling as the synchronous path, then
    /// empties the whole queue into the file. Queued lines are written under the name of the day on
    /// which the flush runs.
    /// </summary>
    void DcWriteAsync_Elapsed(object sender, EventArgs e) {
      //// the log entries are written here...
      this.mutexFileAccess.WaitOne();

      try {
        string sLogFileName = System.DateTime.Now.ToString("yyyy-MM-dd") + "_" + ChannelName + "_Log.txt";
        bool bCreateAndAddVersionNumber = false;
        if (sLogFileName != this.sPreviousLogFileName) {
          if (!System.IO.File.Exists(System.IO.Path.Combine(this.LogDirectory.FullName, sLogFileName))) {
            bCreateAndAddVersionNumber = true;
          }
          this.sPreviousLogFileName = sLogFileName;
          this.PurgeOldLogFiles();
        }

        System.IO.StreamWriter sw = new System.IO.StreamWriter(System.IO.Path.Combine(this.LogDirectory.FullName, sLogFileName), true);
        LogEntry logEntrySuppressedInfo = null;
        if (bCreateAndAddVersionNumber) {
          System.Reflection.Assembly assembly = System.Reflection.Assembly.GetEntryAssembly();
          if (assembly != null) {
            string sVersion = assembly.GetName().Version.ToString();
            string sName = assembly.GetName().Name;
            de.dordato.util.FunctionList flvContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] { new de.dordato.util.Function("AppShortName", sName),
                                                                                                                      new de.dordato.util.Function("AppVersion", sVersion)
                                                                                                                    } );
            logEntrySuppressedInfo = new LogEntry(System.DateTime.Now, ChannelName, LogVerbosity.Highest, flvContent);
          }
        }
        if (logEntrySuppressedInfo != null) {
          sw.WriteLine(logEntrySuppressedInfo.IsoTimeStamp + ": " + logEntrySuppressedInfo.Content.ToString());
        }
        try {
          if (MatrixLicenceId == null && MF.Services != null && MF.Services.PmDataViewForSetup != null && MF.Services.PmDataViewForSetup.RootPmNode != null) {
            MatrixLicenceId = MF.Services.MatrixLicenceId;
            de.dordato.util.FunctionList flvContent = new de.dordato.util.FunctionList(new de.dordato.util.Function[] { new de.dordato.util.Function("MatrixLicenceId", MatrixLicenceId) } );
            LogEntry logEntrySuppressedInfo2 = new LogEntry(System.DateTime.Now, ChannelName, LogVerbosity.Highest, flvContent);
            sw.WriteLine(logEntrySuppressedInfo2.IsoTimeStamp + ": " + logEntrySuppressedInfo2.Content.ToString());
          }
        } catch { }

        // Held while draining so lines queued by InternalAddEntry during the flush are either
        // written now or left for the next callback.
        lock (WriteAsyncLock) {
          while(WriteAsyncLineBuffer.Count > 0) {
            string s = WriteAsyncLineBuffer.Dequeue();
            sw.WriteLine(s);
          }
        }
        sw.Close();
      } finally {
        this.mutexFileAccess.ReleaseMutex();
      }
    }

    string ChannelName = null;
    System.IO.DirectoryInfo LogDirectory = null;
    /// <summary>
    /// Guards every file open in this instance: synchronous writes, async flushes and reads.
    /// </summary>
    System.Threading.Mutex mutexFileAccess = new Mutex();
    /// <summary>
    /// Starts empty, so the first write of each instance checks the file and purges old files.
    /// </summary>
    string sPreviousLogFileName = "";

    de.dordato.winforms.DelayedCallback DcWriteAsync = null;
    readonly object WriteAsyncLock = new object();
    readonly Queue<string> WriteAsyncLineBuffer = new Queue<string>();

    /// <summary>
    /// Returns an empty array when the day's file does not exist. Lines without ": " or with an
    /// unparsable timestamp are skipped silently.
    /// </summary>
    public override LogEntry[] ReadEntriesForADay(DateTime dtDayToLoad) {
      string sDay = dtDayToLoad.ToString("yyyy-MM-dd");
      string sLogFileName = sDay + "_" + ChannelName + "_Log.txt";
      string sFullPathOfLogFile = System.IO.Path.Combine(this.LogDirectory.FullName, sLogFileName);
      List<LogEntry> alNewEntries = new List<LogEntry>();

      this.mutexFileAccess.WaitOne();
      try {
        if (System.IO.File.Exists(sFullPathOfLogFile)) {
          System.IO.StreamReader sr = new System.IO.StreamReader(sFullPathOfLogFile);
          while (true) {
            string sLine = sr.ReadLine();
            if (sLine == null)
              break;
            // The first ": " ends the timestamp because the time part has colons without a
            // following space.
            int nPos = sLine.IndexOf(": ");
            if (nPos >= 0) {
              string sTimeStamp = sLine.Substring(0, nPos);
              DateTime dt = DateTime.MinValue;
              try {
                // Parsing uses the current culture. A failed parse leaves MinValue, which makes
                // the line be ignored.
                dt = DateTime.Parse(sTimeStamp);
              } catch { }
              if (dt > DateTime.MinValue) {
                string sContent = sLine.Substring(sTimeStamp.Length + 2);
                int nPos1 = sContent.IndexOf(" - ");
                int nPos2 = sContent.IndexOf("(");
                // A " - " before any "(" marks a plain "short - long" line. For example, "Start -
                // ok" becomes ShortText(Start),LongText(ok) with Normal verbosity.
                if (nPos1 > 0 && (nPos2 < 0 || nPos1 < nPos2)) {
                  // info from an external program with non normalized info content
                  de.dordato.util.FunctionList flvContent = de.dordato.util.FunctionList.FromString(
                    "ShortText(" + sContent.Substring(0, nPos1) + "),LongText(" + sContent.Substring(nPos1 + 3) + ")");
                  LogVerbosity logVerbosity = LogVerbosity.Normal;
                  LogEntry newEntry = new LogEntry(dt, ChannelName, logVerbosity, flvContent);
                  alNewEntries.Add(newEntry);
                } else {
                  de.dordato.util.FunctionList flvContent = de.dordato.util.FunctionList.FromString(sContent);
                  // Uses the LogVerbosity function that InternalAddEntry adds, and falls back to
                  // the value 40 when it is absent.
                  LogVerbosity logVerbosity = (LogVerbosity)int.Parse(flvContent.GetFirstArgument("LogVerbosity", 40.ToString()));
                  LogEntry newEntry = new LogEntry(dt, ChannelName, logVerbosity, flvContent);
                  alNewEntries.Add(newEntry);
                }
              }
            }
          }

          sr.Close();
        }
      } finally {
        this.mutexFileAccess.ReleaseMutex();
      }
      return alNewEntries.ToArray();
    }

    #region auto delete
    /// <summary>
    /// Defaults to 200 days. Zero or negative values turn purging off.
    /// </summary>
    TimeSpan _RetentionPeriod = new TimeSpan(200, 0, 0, 0);
    public TimeSpan RetentionPeriod {
      get {
        return _RetentionPeriod;
      }
      set {
        if (!object.Equals(value, _RetentionPeriod)) {
          _RetentionPeriod = value;
        }
      }
    }

    /// <summary>
    /// Deletes this channel's daily files whose date is before now minus RetentionPeriod. It runs
    /// only when the day's file name changes, and any error, such as a name that does not parse,
    /// stops the purge quietly.
    /// </summary>
    void PurgeOldLogFiles() {
      try {
        // TimeSpan.FromDays(0) is TimeSpan.Zero.
        if (this._RetentionPeriod > TimeSpan.FromDays(0)) {
          System.IO.FileInfo[] afiOldLogFiles = this.LogDirectory.GetFiles("????-??-??_" + ChannelName + "_Log.txt");
          DateTime dtNow = System.DateTime.Now;
          DateTime dtDelete = dtNow.Subtract(this._RetentionPeriod);
          foreach (System.IO.FileInfo fi in afiOldLogFiles) {
            string sFileName = System.IO.Path.GetFileName(fi.FullName);
            string sDayWithDelimiters = sFileName.Substring(0, 10);
            // The first ten characters give the day at midnight and are parsed with invariant
            // formatting, independent of the current culture.
            DateTime dtDay = System.DateTime.Parse(sDayWithDelimiters, DateTimeFormatInfo.InvariantInfo);
            // The day is compared at midnight, so at noon a file dated exactly RetentionPeriod
            // days earlier is already before the cutoff and gets deleted.
            if (dtDay < dtDelete) {
              fi.Delete();
            }
          }
        }
      } catch { }
    }
    #endregion
    /// <summary>
    /// Stays null until the licence line has been written once. After that, both write paths skip
    /// it.
    /// </summary>
    private string MatrixLicenceId = null;
  }
}
