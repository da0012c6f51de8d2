/*
 * Samples a configured set of Windows performance counters on a timer, keeps the samples in memory
 * and writes them to a semicolon-separated file when recording stops. PerformanceMonitor resolves
 * each configured counter once into a PerformanceMonitorCounter. Each timer tick or explicit
 * AddEntry call then reads all of them into one PerformanceMonitorRecord. Start clears the record
 * list and enables the timer; Stop disables it, writes the file into a folder named after the
 * configuration and clears the list again. The timer flag is the running state, and lockObject
 * guards the record list and the counter dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Timers;
using System.ComponentModel;
using System.Text;
using System.Globalization;
using System.Threading;
using de.dordato.winforms;

#region Namespace
namespace de.dordato.util
{
    #region Delegates

    #endregion

    #region Class PerformanceMonitor

    // PerformanceMonitor Description
    /// <summary>
    /// Monitors the PerformanceCounters.
    /// </summary>
    [DebuggerDisplay("PerformanceMonitor.Instance[{performanceMonitorConfig.Name}]")]
    public class PerformanceMonitor
    {
        #region Fields

        #region Provate Fields

        /// <summary>
        /// Optional predicate checked after every stored record; when it returns true, recording
        /// stops and the data is saved.
        /// </summary>
        private StopRecording stopRecordingCallback = null;
        /// <summary>
        /// Counts only the calls to Start that actually started, that is, those made while at least
        /// one counter was resolved.
        /// </summary>
        private int nStartCnt = 0;
        private PerformanceMonitorConfig performanceMonitorConfig = null;
        /// <summary>
        /// Zero ticks until the first Start; every record timestamp is measured from this moment.
        /// </summary>
        private DateTime dtStart = new DateTime(0);
        /// <summary>
        /// Root folder for saved data; each configuration writes into its own subfolder named after
        /// the configuration's Name.
        /// </summary>
        private DirectoryInfo diDataDir = null;
        /// <summary>
        /// Keyed by the configured counter name; a later counter with the same id replaces the
        /// earlier one.
        /// </summary>
        private Dictionary<String, PerformanceMonitorCounter> htPerformanceCounters = new Dictionary<String, PerformanceMonitorCounter>();
        /// <summary>
        /// The timer's Enabled flag is the only running state: Running reads it, Start sets it and
        /// Stop clears it.
        /// </summary>
        private System.Timers.Timer timer = new System.Timers.Timer();

        /// <summary>
        /// Held while records are added or cleared and while counters are added or removed, so
        /// timer ticks and other callers do not interleave on these collections.
        /// </summary>
        private object lockObject = new object();
        private List<PerformanceMonitorRecord> alRecords = new List<PerformanceMonitorRecord>();

        /// <summary>
        /// Placeholder with index 0 and zero time, so LastRecord and RunningTime are never null
        /// before the first sample.
        /// </summary>
        private PerformanceMonitorRecord lastRecord = new PerformanceMonitorRecord(0, new TimeSpan(0), "");

        #endregion

        #region Public Fields

        #endregion

        #endregion

        #region Delegates
        /// <summary>
        /// StopRecording Description
        /// </summary>
        public delegate Boolean StopRecording();
        #endregion

        #region Events
        // StateChanged Description
        /// <summary>
        /// StateChanged Description
        /// </summary>
        public event EventHandler StateChanged;
        /// <summary>
        /// OnStateChanged Description
        /// </summary>
        /// <param name="e">e Description</param>
        protected virtual void OnStateChanged(EventArgs e)
        {
            // Raised after every Start that actually starts and every Stop that actually stops, so
            // listeners can read Running again.
            WinFormUtils.FireEventSynchronized(StateChanged, this, e);
        }
        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Counters must already be set in the configuration, because the constructor copies them
        /// out with ToArray. CycleTime becomes the timer interval in milliseconds and must be
        /// positive for the timer to accept it. With a synchronizing object the Elapsed handler
        /// runs on that object's thread. Counters are resolved before the optional auto start,
        /// since Start does nothing while the counter dictionary is empty.
        /// </summary>
        public PerformanceMonitor(ISynchronizeInvoke synchronizingObject, DirectoryInfo diDataDir, PerformanceMonitorConfig performanceMonitorConfig)
        {
            this.performanceMonitorConfig = performanceMonitorConfig;
            this.diDataDir = diDataDir;

            timer.Interval = this.performanceMonitorConfig.CycleTime;
            timer.SynchronizingObject = synchronizingObject;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);

            foreach (Function fctCounter in this.performanceMonitorConfig.Counters.ToArray())
            {
                // Definitions that cannot be resolved return null and are simply left out of the
                // dictionary.
                this.AddPerformanceCounterToMonitorList(fctCounter);
            }

            if (this.performanceMonitorConfig.AutoStartWithAppStart)
            {
                Start();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each tick stores one record with the comment "Cyclic"; WriteCsv treats every other
        /// comment as a code marker.
        /// </summary>
        private void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            AddEntry("Cyclic");
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add an entry to the performance monitor records
        /// </summary>
        /// <param name="sComment"></param>
        public void AddEntry(String sComment)
        {
            // Entries passed while stopped are dropped, so callers may mark code points at any
            // time without checking the state first.
            if (!Running)
                return;

            // The id list is taken before the lock, so an id removed in between is skipped by the
            // ContainsKey check below.
            String[] saCounterIds = this.GetSortedCounterIds();

            if (saCounterIds.Length > 0)
            {
                // The record's index is the count before it is added, and its timestamp is the
                // time since Start; Duration keeps it positive even if the clock is set back.
                PerformanceMonitorRecord record = new PerformanceMonitorRecord(this.RecordCount, DateTime.Now.Subtract(dtStart).Duration(), sComment);

                lock (lockObject)
                {
                    foreach (String sCounterId in saCounterIds)
                    {
                        if (htPerformanceCounters.ContainsKey(sCounterId))
                        {
                            // Value and RawValue each read the counter separately, so for a
                            // fast-changing counter the two figures can come from slightly
                            // different moments.
                            record.SetCounterValue(sCounterId, htPerformanceCounters[sCounterId].Value);
                            record.SetCounterRawValue(sCounterId, htPerformanceCounters[sCounterId].RawValue);
                        }
                    }

                    alRecords.Add(record);
                    lastRecord = record;

                    // In auto-stop mode recording ends once the list holds MaxValues records; with
                    // MaxValues 100 the 100th record triggers Stop, which saves all 100 and clears
                    // the list.
                    if (performanceMonitorConfig.AutoStopAfterMaxValues)
                    {
                        if (this.RecordCount > performanceMonitorConfig.MaxValues - 1)
                        {
                            this.Stop();
                        }
                    }
                    else
                    {
                        // Otherwise the list is a sliding window: with MaxValues 100 the 101st
                        // record removes the oldest, so the file only ever holds the newest 100.
                        // Indexes come from the list size before adding, so once trimming starts
                        // every new record gets index 100.
                        while (this.RecordCount > performanceMonitorConfig.MaxValues)
                        {
                            alRecords.RemoveAt(0);
                        }
                    }

                    // Runs even right after an auto stop; a second Stop is then a no-op because
                    // Running is already false. Stop takes lockObject again inside ClearRecords,
                    // which the same thread may do because C# locks are reentrant.
                    if (StopRecordingCallback != null)
                    {
                        if (StopRecordingCallback())
                        {
                            Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Start the performance monitor.
        /// </summary>
        public void Start()
        {
            // Without any resolved counter Start does nothing, leaving the monitor stopped and
            // raising no event.
            if (htPerformanceCounters.Count > 0)
            {
                // Calling Start while already running restarts the clock and discards the current
                // records without saving them.
                nStartCnt++;
                lastRecord = new PerformanceMonitorRecord(0, new TimeSpan(0), "");

                dtStart = DateTime.Now;
                ClearRecords();
                // The first timed sample arrives one CycleTime after this, not immediately.
                timer.Enabled = true;

                OnStateChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Stop the performance monitor.
        /// </summary>
        public void Stop()
        {
            // Calling Stop while stopped writes no file and raises no event.
            if (Running)
            {
                // The timer is disabled first; any tick that still arrives finds Running false and
                // AddEntry drops it.
                timer.Enabled = false;

                // Saving comes before clearing, so the file receives the full list.
                SaveDataToFile();
                ClearRecords();

                OnStateChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clear the recorded data.
        /// </summary>
        private void ClearRecords()
        {
            lock (lockObject)
            {
                alRecords.Clear();
            }
        }

        /// <summary>
        /// StartCnt Description
        /// </summary>
        public int StartCnt
        {
            get { return nStartCnt; }
        }

        /// <summary>
        /// Running Description
        /// </summary>
        public bool Running
        {
            get
            {
                return timer.Enabled;
            }
        }

        /// <summary>
        /// PerformanceMonitorConfig Description
        /// </summary>
        public PerformanceMonitorConfig PerformanceMonitorConfig
        {
            get { return performanceMonitorConfig; }
        }

        /// <summary>
        /// StopRecordingCallback Description
        /// </summary>
        public StopRecording StopRecordingCallback
        {
            get { return stopRecordingCallback; }
            // Set to null to disable the check.
            set { stopRecordingCallback = value; }
        }

        /// <summary>
        /// Save the recorded data to a csv file.
        /// </summary>
        private void SaveDataToFile()
        {
            // Both folders are created on demand, and Refresh updates the cached Exists state of
            // the DirectoryInfo objects.
            if (!diDataDir.Exists)
            {
                diDataDir.Create();
                diDataDir.Refresh();
            }
            DirectoryInfo diPerformanceDataDir = new DirectoryInfo(Path.Combine(diDataDir.FullName, performanceMonitorConfig.Name));

            if (!diPerformanceDataDir.Exists)
            {
                diPerformanceDataDir.Create();
                diPerformanceDataDir.Refresh();
            }

            // Rotation keeps FileDepth files including the new one. Names start with
            // yyyyMMdd_HHmm, so sorting them by name sorts them by age and the loop deletes from
            // the oldest. Example: FileDepth 3 with five files present deletes the three oldest,
            // leaving two plus the new file.
            FileInfo[] aFileList = diPerformanceDataDir.GetFiles("*_PerformanceData.csv");
            if (aFileList.Length > this.performanceMonitorConfig.FileDepth - 1)
            {
                List<String> keyList = new List<string>();

                foreach (FileInfo fi in aFileList)
                {
                    keyList.Add(fi.Name);
                }
                keyList.Sort();

                while (keyList.Count > this.performanceMonitorConfig.FileDepth - 1)
                {
                    String sKey = keyList[0];
                    keyList.RemoveAt(0);

                    // Matches the removed name back to its FileInfo so that exact file can be
                    // deleted.
                    for (int nIndex = 0; nIndex < aFileList.Length; nIndex++)
                    {
                        FileInfo fiKey = aFileList[nIndex];
                        if (fiKey != null && fiKey.Name == sKey)
                        {
                            if (fiKey.Exists)
                            {
                                fiKey.Delete();
                            }
                        }
                    }
                }
            }

            // Minute resolution: a second Stop within the same minute deletes and replaces the
            // earlier file.
            String sFileName = DateTime.Now.ToString("yyyyMMdd_HHmm") + "_PerformanceData.csv";

            FileInfo fiNewPerformanceDataFile = new FileInfo(Path.Combine(diPerformanceDataDir.FullName, sFileName));
            if (fiNewPerformanceDataFile.Exists)
            {
                fiNewPerformanceDataFile.Delete();
                fiNewPerformanceDataFile.Refresh();
            }

            // Only the exact, lower-case FileType "csv" writes data; with any other value old
            // files are still pruned but nothing new is written.
            if (performanceMonitorConfig.FileType == "csv")
            {
                WriteCsv(fiNewPerformanceDataFile);
            }
        }

        /// <summary>
        /// Writes a header block, a counter description block, then one line per record, all
        /// separated by semicolons. Any exception while writing is caught and ignored, and the
        /// writer is closed in the finally block either way.
        /// </summary>
        private void WriteCsv(FileInfo fiNewPerformanceDataFile)
        {
            StreamWriter sw = null;

            try
            {
                sw = fiNewPerformanceDataFile.CreateText();

                String[] saCounterIds = GetSortedCounterIds();
                StringBuilder sbLine = new StringBuilder();

                // The header gives the start time, the elapsed time of the last record, the record
                // count and the cycle time in milliseconds.
                sw.WriteLine("Time record was started;" + dtStart.ToString("yyyy-MM-dd HH:mm:ss"));
                if (alRecords.Count > 0)
                {
                    TimeSpan ts = alRecords[alRecords.Count - 1].TimeStamp;
                    // Built from the TimeSpan components as hours:minutes:seconds.milliseconds; 1
                    // minute 5.25 seconds gives 00:01:05.250.
                    String sDuration = ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00") + "." + ts.Milliseconds.ToString("000");
                    sw.WriteLine("Duration;" + sDuration);
                }
                else
                {
                    sw.WriteLine("Duration;0");
                }
                sw.WriteLine("No. of records;" + this.RecordCount.ToString());
                sw.WriteLine("Cycle time;" + performanceMonitorConfig.CycleTime.ToString());

                sw.WriteLine();
                sw.WriteLine("Counter description");

                // Descriptions follow the dictionary's order while the data columns below are
                // sorted by id, so the two blocks can list counters differently.
                foreach (PerformanceMonitorCounter counter in htPerformanceCounters.Values)
                {
                    sw.WriteLine(counter.CounterId + ";" + counter.PerformanceCounter.CounterName + ";" + counter.PerformanceCounter.CounterHelp);
                }

                sw.WriteLine();
                sw.WriteLine();

                sbLine = new StringBuilder();
                // With no counters the column header line is left empty.
                if (saCounterIds.Length > 0)
                {
                    sbLine.Append("Timespan;");
                }
                foreach (String sCounterId in saCounterIds)
                {
                    sbLine.Append(sCounterId + ";");
                }
                if (saCounterIds.Length > 0)
                {
                    if (this.PerformanceMonitorConfig.CodeMarkerActive)
                    {
                        sbLine.Append("CodeMarker;");
                    }
                    sbLine.Append("Comment");
                }
                sw.WriteLine(sbLine.ToString());

                // Carries forward the index of the latest record whose comment is not "Cyclic";
                // comments Cyclic, Cyclic, Login, Cyclic give markers 0, 0, 2, 2. It stays 0 until
                // the first marker.
                int nCodeMarker = 0;
                for (int nRecordIndex = 0; nRecordIndex < this.RecordCount; nRecordIndex++)
                {
                    PerformanceMonitorRecord record = alRecords[nRecordIndex];

                    sbLine = new StringBuilder();
                    // Same time format as the Duration header line.
                    sbLine.Append(record.TimeStamp.Hours.ToString("00") + ":" + record.TimeStamp.Minutes.ToString("00") + ":" + record.TimeStamp.Seconds.ToString("00") + "." + record.TimeStamp.Milliseconds.ToString("000"));

                    lock (lockObject)
                    {
                        foreach (String sCounterId in saCounterIds)
                        {
                            if (sbLine.Length > 0)
                            {
                                sbLine.Append(";");
                            }
                            // Values use three decimals in the current culture, so the decimal
                            // separator may be a comma; a counter missing from the record prints
                            // as 0.000.
                            sbLine.Append(String.Format("{0:F3}", record.GetCounterValue(sCounterId)));
                        }
                        if (this.PerformanceMonitorConfig.CodeMarkerActive)
                        {
                            if (record.Comment != "Cyclic")
                            {
                                nCodeMarker = nRecordIndex;
                            }
                            sbLine.Append(";" + nCodeMarker.ToString());
                        }
                    }
                    // The comment is always the last column, after the optional marker.
                    sbLine.Append(";" + record.Comment);

                    sw.WriteLine(sbLine.ToString());
                }
            }
            catch
            {
            }
            finally
            {
                if (sw != null)
                {
                    sw.Close();
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// DateTimeStart Description
        /// </summary>
        public DateTime DateTimeStart
        {
            get { return dtStart; }
        }

        /// <summary>
        /// LastRecord Description
        /// </summary>
        public PerformanceMonitorRecord LastRecord
        {
            get { return lastRecord; }
        }

        /// <summary>
        /// PerformanceMonitorRecords Description
        /// </summary>
        public PerformanceMonitorRecord[] PerformanceMonitorRecords
        {
            // Returns a new array, so callers can iterate over it while sampling continues.
            get { return alRecords.ToArray(); }
        }

        /// <summary>
        /// GetRecord Description
        /// </summary>
        /// <param name="nIndex">nIndex Description</param>
        /// <returns>PerformanceMonitorRecord Description</returns>
        public PerformanceMonitorRecord GetRecord(Int32 nIndex)
        {
            // Indexes the live list directly; an index outside 0 to RecordCount - 1 throws.
            return alRecords[nIndex];
        }

        /// <summary>
        /// GetSortedCounterIds Description
        /// </summary>
        /// <returns>String[] Description</returns>
        public String[] GetSortedCounterIds()
        {
            // Sorted with the default string comparer; AddEntry and WriteCsv both use this order
            // for the data columns.
            List<String> keyList = new List<string>(htPerformanceCounters.Keys);
            keyList.Sort();
            return keyList.ToArray();
        }

        /// <summary>
        /// GetPerformanceMonitorCounter Description
        /// </summary>
        /// <param name="sCounterId">sCounterId Description</param>
        /// <returns>PerformanceMonitorCounter Description</returns>
        public PerformanceMonitorCounter GetPerformanceMonitorCounter(String sCounterId)
        {
            PerformanceMonitorCounter performanceMonitorCounter = null;
            // Returns null for an unknown id.
            htPerformanceCounters.TryGetValue(sCounterId, out performanceMonitorCounter);
            return performanceMonitorCounter;
        }

        /// <summary>
        /// RecordCount Description
        /// </summary>
        public Int32 RecordCount
        {
            get
            {
                return this.alRecords.Count;
            }
        }

        /// <summary>
        /// RunningTime Description
        /// </summary>
        public TimeSpan RunningTime
        {
            get
            {
                // Elapsed time of the newest sample; 0 after Start until the first sample, and
                // kept after Stop until the next Start.
                return lastRecord.TimeStamp;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Add a performance counter.
        /// </summary>
        /// <param name="fctCounter"></param>
        public PerformanceMonitorCounter AddPerformanceCounterToMonitorList(Function fctCounter)
        {
            // Expects at least five arguments: category, counter name, instance, value type and
            // scale factor, in that order; the function name becomes the counter id.
            PerformanceMonitorCounter performanceMonitorCounter = null;

            String sCounterId = fctCounter.Name;
            String sCounterCategory = fctCounter.Arguments[0];
            String sCounter = fctCounter.Arguments[1];
            String sCounterCategoryInstances = fctCounter.Arguments[2];
            String sCounterValueType = fctCounter.Arguments[3];
            String sCounterValueFactor = fctCounter.Arguments[4];
            float nCounterValueFactor = 1f;
            // Parsed with the invariant culture, so a factor such as "0.001" needs a dot whatever
            // the system locale.
            float.TryParse(sCounterValueFactor, NumberStyles.Float, CultureInfo.InvariantCulture, out nCounterValueFactor);

            try
            {
                // A null category skips the search and the method returns null.
                PerformanceCounterCategory pcc = PerformanceMonitors.GetPerformanceCounterCategory(sCounterCategory);
                if (pcc != null)
                {
                    // Only the first counter in the instance whose name matches is used.
                    PerformanceCounter[] pca = pcc.GetCounters(sCounterCategoryInstances);
                    foreach (PerformanceCounter pc in pca)
                    {
                        if (pc.CounterName == sCounter)
                        {
                            lock (this.lockObject)
                            {
                                performanceMonitorCounter = new PerformanceMonitorCounter(sCounterId, pc, sCounterValueType, nCounterValueFactor);
                                htPerformanceCounters[sCounterId] = performanceMonitorCounter;
                            }
                            break;
                        }
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // ignore
            }
            catch (Exception ex)
            {
                // An InvalidOperationException from the lookup returns null quietly; any other
                // failure is wrapped here with the original as inner exception.
                throw new ApplicationException("Adding a PerformanceCounter to the PerformanceMonitoring List failed!", ex);
            }
            // Null means the counter could not be resolved and is not monitored.
            return performanceMonitorCounter;
        }

        /// <summary>
        /// Remove a performance counter from the monitor list.
        /// </summary>
        /// <param name="sCounterId">sCounterId Description</param>
        public void RemovePerformanceCounterFromMonitorList(String sCounterId)
        {
            // Removing an unknown id does nothing; records taken afterwards simply lack its
            // column.
            lock (lockObject)
            {
                if (htPerformanceCounters.ContainsKey(sCounterId))
                {
                    htPerformanceCounters.Remove(sCounterId);
                }
            }
        }

        #endregion
    }
    #endregion

    #region Class PerformanceMonitorCounter

    // PerformanceMonitorCounter Description
    /// <summary>
    /// Implement a counter of the monitor.
    /// </summary>
    public class PerformanceMonitorCounter
    {
        #region Fields

        private String sCounterId = "";

        private Single nCounterValueFactor = 1;
        /// <summary>
        /// Any value other than "NextValue" means raw value times factor.
        /// </summary>
        private String sCounterValueType = "RawValue";

        private PerformanceCounter performanceCounter = null;

        #endregion
        #region Construction / Destruction

        /// <summary>
        /// The factor only applies to raw values; NextValue results are returned unscaled.
        /// </summary>
        public PerformanceMonitorCounter(String sCounterId, PerformanceCounter performanceCounter, String sCounterValueType, Single nCounterValueFactor)
        {
            this.performanceCounter = performanceCounter;
            this.sCounterId = sCounterId;
            this.nCounterValueFactor = nCounterValueFactor;
            this.sCounterValueType = sCounterValueType;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Value is returned as Double value
        /// Calculation: Raw value * Factor or Next value
        /// </summary>
        public Double Value
        {
            get
            {
                Double nValue = 0;

                if (PerformanceCounter != null)
                {
                    // NextValue returns the counter's calculated value; for rate counters it
                    // compares with the previous call, so the first reading is usually 0.
                    if (CounterValueType == "NextValue")
                    {
                        nValue = PerformanceCounter.NextValue();
                    }
                    else
                    {
                        // Example: a raw value of 2048 with factor 0.001 gives 2.048.
                        nValue = (Double)PerformanceCounter.RawValue * Factor;
                    }
                }

                return nValue;
            }
        }

        /// <summary>
        /// Unscaled raw value, or 0 when no counter object is held.
        /// </summary>
        public Int64 RawValue
        {
            get
            {
                Int64 nValue = 0;

                if (performanceCounter != null)
                {
                    return performanceCounter.RawValue;
                }

                return nValue;
            }
        }

        /// <summary>
        /// Factor Description
        /// </summary>
        public float Factor
        {
            get { return nCounterValueFactor; }
        }

        /// <summary>
        /// CounterId Description
        /// </summary>
        public String CounterId
        {
            get { return sCounterId; }
        }

        /// <summary>
        /// CounterValueType Description
        /// </summary>
        public String CounterValueType
        {
            get { return sCounterValueType; }
        }

        /// <summary>
        /// PerformanceCounter Description
        /// </summary>
        public PerformanceCounter PerformanceCounter
        {
            get { return performanceCounter; }
        }
        #endregion
    }
    #endregion

    #region Class PerformanceMonitorRecord

    // PerformanceMonitorRecord Description
    /// <summary>
    /// Implement a record of the performance monitor..
    /// </summary>
    public class PerformanceMonitorRecord
    {
        #region Fields

        /// <summary>
        /// Position in the monitor's list at the time the record was added.
        /// </summary>
        private Int32 nIndex = 0;

        /// <summary>
        /// Elapsed time since the monitor's Start.
        /// </summary>
        private TimeSpan tsTimeStamp = new TimeSpan(0);
        private String sComment = "";
        /// <summary>
        /// Scaled values per counter id, as printed in the file; raw values are kept separately
        /// below.
        /// </summary>
        private Dictionary<String, Double> htValues = new Dictionary<string, Double>();
        private Dictionary<String, Int64> htRawValues = new Dictionary<string, Int64>();

        #endregion
        #region Construction / Destruction

        /// <summary>
        /// PerformanceMonitorRecord Description
        /// </summary>
        /// <param name="nIndex">nIndex Description</param>
        /// <param name="tsTimeStamp">tsTimeStamp Description</param>
        /// <param name="sComment">sComment Description</param>
        public PerformanceMonitorRecord(Int32 nIndex, TimeSpan tsTimeStamp, String sComment)
        {
            this.nIndex = nIndex;
            this.tsTimeStamp = tsTimeStamp;
            this.sComment = sComment;
        }
        #endregion
        #region Properties

        /// <summary>
        /// TimeStamp Description
        /// </summary>
        public TimeSpan TimeStamp
        {
            get { return tsTimeStamp; }
        }

        /// <summary>
        /// Index Description
        /// </summary>
        public Int32 Index
        {
            get { return nIndex; }
        }

        /// <summary>
        /// Comment Description
        /// </summary>
        public String Comment
        {
            get { return sComment; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// GetSortedCounterIds Description
        /// </summary>
        /// <returns>String[] Description</returns>
        public String[] GetSortedCounterIds()
        {
            // Only ids with a scaled value are listed, sorted with the default string comparer.
            List<String> keyList = new List<String>();

            foreach (String key in htValues.Keys) 
            {
                keyList.Add(key);
            }

            keyList.Sort();
            return keyList.ToArray();
        }

        /// <summary>
        /// SetCounterValue Description
        /// </summary>
        /// <param name="sCounterId">sCounterId Description</param>
        /// <param name="nValue">nValue Description</param>
        public void SetCounterValue(String sCounterId, Double nValue)
        {
            // Overwrites any earlier value for the same id.
            htValues[sCounterId] = nValue;
        }

        public void SetCounterRawValue(String sCounterId, Int64 nValue)
        {
            htRawValues[sCounterId] = nValue;
        }

        /// <summary>
        /// GetCounterValue Description
        /// </summary>
        /// <param name="sCounterId">sCounterId Description</param>
        /// <returns>Double Description</returns>
        public Double GetCounterValue(String sCounterId)
        {
            Double nValue = 0;
            // TryGetValue leaves 0 for an unknown id, so missing counters read as zero rather than
            // throwing.
            htValues.TryGetValue(sCounterId, out nValue);
            return nValue;
        }

        public Int64 GetCounterRawValue(String sCounterId)
        {
            Int64 nValue = 0;
            // Same rule for raw values: an unknown id reads as 0.
            htRawValues.TryGetValue(sCounterId, out nValue);
            return nValue;
        }
        #endregion
    }
    #endregion

    #region Class PerformanceMonitorConfig

    // PerformanceMonitorConfig Description
    public class PerformanceMonitorConfig
    {
        #region Fields

        private Boolean bEnabled = false;
        /// <summary>
        /// When true, the file gets a CodeMarker column next to the comment.
        /// </summary>
        private Boolean bCodeMarkerActive = true;
        /// <summary>
        /// Chooses between stopping at MaxValues and keeping a sliding window of the newest
        /// MaxValues records.
        /// </summary>
        private Boolean bAutoStopAfterMaxValues = false;
        private Boolean bAutoStartWithAppStart = false;

        private String sName = "";

        /// <summary>
        /// Timer interval in milliseconds; also written to the file header.
        /// </summary>
        private Int32 nCycleTime = 1000;
        private Int32 nMaxValues = 100;
        /// <summary>
        /// Number of data files kept per configuration, counting the newly written one.
        /// </summary>
        private Int32 nFileDepth = 1;
        /// <summary>
        /// Empty by default, which writes no data file until it is set to "csv".
        /// </summary>
        private String sFileType = "";
        /// <summary>
        /// Must be set before a PerformanceMonitor is built from this configuration, since its
        /// constructor reads the list directly.
        /// </summary>
        private FunctionList flCounters = null;

        #endregion
        #region Construction / Destruction

        /// <summary>
        /// PerformanceMonitorConfig Description
        /// </summary>
        /// <param name="sName">sName Description</param>
        public PerformanceMonitorConfig(String sName)
        {
            // The name also names the subfolder that holds the saved files.
            this.sName = sName;
        }
        #endregion
        #region Properties

        /// <summary>
        /// Enabled Description
        /// </summary>
        public Boolean Enabled
        {
            get { return bEnabled; }
            set { bEnabled = value; }
        }

        /// <summary>
        /// CodeMarkerActive Description
        /// </summary>
        public Boolean CodeMarkerActive
        {
            get { return bCodeMarkerActive; }
            set { bCodeMarkerActive = value; }
        }

        /// <summary>
        /// AutoStopAfterMaxValues Description
        /// </summary>
        public Boolean AutoStopAfterMaxValues
        {
            get { return bAutoStopAfterMaxValues; }
            set { bAutoStopAfterMaxValues = value; }
        }

        /// <summary>
        /// AutoStartWithAppStart Description
        /// </summary>
        public Boolean AutoStartWithAppStart
        {
            get { return bAutoStartWithAppStart; }
            set { bAutoStartWithAppStart = value; }
        }

        /// <summary>
        /// Name Description
        /// </summary>
        public String Name
        {
            get { return sName; }
            set { sName = value; }
        }

        /// <summary>
        /// CycleTime Description
        /// </summary>
        public Int32 CycleTime
        {
            get { return nCycleTime; }
            set { nCycleTime = value; }
        }

        /// <summary>
        /// MaxValues Description
        /// </summary>
        public Int32 MaxValues
        {
            get { return nMaxValues; }
            set { nMaxValues = value; }
        }

        /// <summary>
        /// FileDepth Description
        /// </summary>
        public Int32 FileDepth
        {
            get { return nFileDepth; }
            set { nFileDepth = value; }
        }

        /// <summary>
        /// FileType Description
        /// </summary>
        public String FileType
        {
            get { return sFileType; }
            set { sFileType = value; }
        }

        /// <summary>
        /// Counters Description
        /// </summary>
        public FunctionList Counters
        {
            get { return flCounters; }
            set { flCounters = value; }
        }
        #endregion
    }
    #endregion
}
#endregion
