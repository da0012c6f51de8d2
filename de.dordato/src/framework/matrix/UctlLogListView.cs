/*
 * Shows log entries in a three-column list view and appends each one as a line to a daily file,
 * named from the date and LogFileName, in MF.Services.LogDir. AddLogEntry throttles entries with
 * per-second, per-minute and per-hour counters that a one-second cycle event resets, then hands
 * them to the UI thread. internalAddLogEntry either writes at once through internalWriteLogEntry
 * or, in triggered mode, buffers entries until Trigger flushes them and lets a set number of later
 * entries through. History is read from the files once, on load or on the first entry, and the
 * filter row reloads it through LoadHistory_internal with literal or regex matching per column.
 * Files older than RetentionPeriod are deleted when history loads and whenever the day's file name
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;

namespace de.dordato.framework.matrix {

  public class UctlLogListView : System.Windows.Forms.UserControl, de.dordato.interfaces.NonTranslatable {
    private de.dordato.pm.winforms.PmListView pmListViewLog;
    private System.Windows.Forms.ColumnHeader columnHeaderTime;
    private System.Windows.Forms.ColumnHeader columnHeaderShortText;
    private System.Windows.Forms.ColumnHeader columnHeaderLongText;
    private de.dordato.winforms.FlexPanel flexPanelMain;
    private de.dordato.winforms.FlexPanel flexPanelFilterBottom;
    private de.dordato.winforms.FlexPanel flexPanelFilterTop;
    private de.dordato.winforms.FlexButton flexButtonLoadAll;
    private de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
    private de.dordato.winforms.FlexButton flexButtonApplyFilter;
    private de.dordato.winforms.FlexButton flexButtonDisableFilter;
    private de.dordato.winforms.FlexButton flexButtonInvertFilter;
    private System.ComponentModel.IContainer components = null;
    #region private attributes ################################################
    private string _LogFileName = "";
    /// <summary>
    /// Default retention of 200 days, built from ticks; PurgeOldLogFiles and the load-all button
    /// both read it through RetentionPeriod.
    /// </summary>
    private TimeSpan _RetentionPeriod = new TimeSpan((long) 200 * TimeSpan.TicksPerDay);
    private int _DaysToLoad = 1;
    private bool _Triggered = false;
    private int _PreTrigger = 50;
    private int _PostTrigger = 25;
    private int nMaxEntriesPerSecond = 100;
    private int nMaxEntriesPerMinute = 1000;
    private int nMaxEntriesPerHour = 10000;
    private int _FilterHeight = 100;
    /// <summary>
    /// Daily file name used by the last write; it starts empty, so the first write after
    /// construction also triggers a purge.
    /// </summary>
    private string sPreviousLogFileName = "";
    /// <summary>
    /// Pre-trigger buffer of string[] entries, each holding time stamp, short text, long text and
    /// an empty fourth cell; it is filled only while Triggered is set and no post-trigger entries
    /// remain.
    /// </summary>
    private ArrayList alStoredEntriesForTrigger = new ArrayList();
    /// <summary>
    /// Number of entries still to be written directly after Trigger; while it is above zero,
    /// triggered mode writes instead of buffering.
    /// </summary>
    private int nPostTriggerCount = 0;
    /// <summary>
    /// Makes AddLogEntry subscribe to the one-second cycle event only once.
    /// </summary>
    private bool bFirstAddEntry = true;
    private int nEntriesPerSecondCnt = 0;
    private int nEntriesPerMinuteCnt = 0;
    private int nEntriesPerHourCnt = 0;
    private bool bHistoryLoaded = false;
    /// <summary>
    /// One filter edit per list column, in column order; rebuilt whenever the column count changes
    /// and read by the apply and disable filter buttons.
    /// </summary>
    private de.dordato.pm.winforms.PmEdit[] aPmEditFilter = null;
    #endregion 
    public UctlLogListView() {
      // This call is required by the Windows.Forms Designer.
      InitializeComponent();
    }
    protected override void Dispose( bool disposing ) {
      if( disposing ) {
        if (components != null) {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }
    /// <summary>
    /// Main panel rows hold, in order, the four filter buttons, the per-column filter edits and the
    /// list; the first two rows take their heights from OnFontChanged. Each list item carries a
    /// fourth cell with no column, which holds continuation lines from the file.
    /// </summary>
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.pmListViewLog = new de.dordato.pm.winforms.PmListView();
      this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderShortText = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderLongText = new System.Windows.Forms.ColumnHeader();
      this.flexPanelMain = new de.dordato.winforms.FlexPanel();
      this.flexPanelFilterTop = new de.dordato.winforms.FlexPanel();
      this.flexButtonLoadAll = new de.dordato.winforms.FlexButton();
      this.flexButtonDisableFilter = new de.dordato.winforms.FlexButton();
      this.flexButtonApplyFilter = new de.dordato.winforms.FlexButton();
      this.flexButtonInvertFilter = new de.dordato.winforms.FlexButton();
      this.flexPanelFilterBottom = new de.dordato.winforms.FlexPanel();
      this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
      this.flexPanelMain.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelFilterTop)).BeginInit();
      this.flexPanelFilterTop.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelFilterBottom)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
      this.SuspendLayout();
      // 
      // pmListViewLog
      // 
      this.pmListViewLog.AutoColumnConstraints = "17%;13%;";
      this.pmListViewLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTime,
            this.columnHeaderShortText,
            this.columnHeaderLongText});
      this.pmListViewLog.ForeColor = System.Drawing.Color.Black;
      this.pmListViewLog.FullRowSelect = true;
      this.pmListViewLog.GridLines = true;
      this.pmListViewLog.Location = new System.Drawing.Point(4, 112);
      this.pmListViewLog.Name = "pmListViewLog";
      this.pmListViewLog.Size = new System.Drawing.Size(800, 332);
      this.pmListViewLog.TabIndex = 1;
      this.winFormTranslator.SetTranslate(this.pmListViewLog, true);
      this.pmListViewLog.UseCompatibleStateImageBehavior = false;
      this.pmListViewLog.View = System.Windows.Forms.View.Details;
      this.pmListViewLog.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.pmListViewLog_MouseDoubleClick);
      this.pmListViewLog.ColumnCountChanged += new System.EventHandler(this.pmListViewLog_ColumnCountChanged);
      this.pmListViewLog.ColumnWidthChanged += new System.EventHandler(this.pmListViewLog_ColumnWidthChanged);
      // 
      // columnHeaderTime
      // 
      this.columnHeaderTime.Text = "Zeit";
      this.columnHeaderTime.Width = 135;
      // 
      // columnHeaderShortText
      // 
      this.columnHeaderShortText.Text = "";
      this.columnHeaderShortText.Width = 103;
      // 
      // columnHeaderLongText
      // 
      this.columnHeaderLongText.Text = "";
      this.columnHeaderLongText.Width = 558;
      // 
      // flexPanelMain
      // 
      this.flexPanelMain.BorderWidth = 4;
      this.flexPanelMain.ColumnCount = 0;
      this.flexPanelMain.Controls.Add(this.flexPanelFilterTop);
      this.flexPanelMain.Controls.Add(this.flexPanelFilterBottom);
      this.flexPanelMain.Controls.Add(this.pmListViewLog);
      this.flexPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flexPanelMain.ForeColor = System.Drawing.Color.CornflowerBlue;
      this.flexPanelMain.HideColumns = 0;
      this.flexPanelMain.HideRows = 0;
      this.flexPanelMain.HorizontalConstraints = "";
      this.flexPanelMain.Location = new System.Drawing.Point(0, 0);
      this.flexPanelMain.Name = "flexPanelMain";
      this.flexPanelMain.RowCount = 3;
      this.flexPanelMain.Size = new System.Drawing.Size(808, 448);
      this.flexPanelMain.Spacing = 4;
      this.flexPanelMain.TabIndex = 2;
      this.flexPanelMain.VerticalConstraints = "50;50;";
      // 
      // flexPanelFilterTop
      // 
      this.flexPanelFilterTop.BorderWidth = 0;
      this.flexPanelFilterTop.ColumnCount = 4;
      this.flexPanelFilterTop.Controls.Add(this.flexButtonLoadAll);
      this.flexPanelFilterTop.Controls.Add(this.flexButtonDisableFilter);
      this.flexPanelFilterTop.Controls.Add(this.flexButtonApplyFilter);
      this.flexPanelFilterTop.Controls.Add(this.flexButtonInvertFilter);
      this.flexPanelFilterTop.HideColumns = 0;
      this.flexPanelFilterTop.HideRows = 0;
      this.flexPanelFilterTop.HorizontalConstraints = "";
      this.flexPanelFilterTop.Location = new System.Drawing.Point(4, 4);
      this.flexPanelFilterTop.Name = "flexPanelFilterTop";
      this.flexPanelFilterTop.RowCount = 1;
      this.flexPanelFilterTop.Size = new System.Drawing.Size(800, 50);
      this.flexPanelFilterTop.Spacing = 4;
      this.flexPanelFilterTop.TabIndex = 1;
      this.flexPanelFilterTop.VerticalConstraints = "";
      // 
      // flexButtonLoadAll
      // 
      this.flexButtonLoadAll.DisplaySubNavigationIcon = false;
      this.flexButtonLoadAll.Location = new System.Drawing.Point(0, 0);
      this.flexButtonLoadAll.Name = "flexButtonLoadAll";
      this.flexButtonLoadAll.Size = new System.Drawing.Size(197, 50);
      this.flexButtonLoadAll.TabIndex = 0;
      this.flexButtonLoadAll.Text = "Alle Daten laden";
      this.winFormTranslator.SetTranslate(this.flexButtonLoadAll, true);
      this.flexButtonLoadAll.Click += new System.EventHandler(this.flexButtonLoadAll_Click);
      // 
      // flexButtonDisableFilter
      // 
      this.flexButtonDisableFilter.DisplaySubNavigationIcon = false;
      this.flexButtonDisableFilter.Location = new System.Drawing.Point(201, 0);
      this.flexButtonDisableFilter.Name = "flexButtonDisableFilter";
      this.flexButtonDisableFilter.Size = new System.Drawing.Size(197, 50);
      this.flexButtonDisableFilter.TabIndex = 0;
      this.flexButtonDisableFilter.Text = "Filter aufheben";
      this.winFormTranslator.SetTranslate(this.flexButtonDisableFilter, true);
      this.flexButtonDisableFilter.Click += new System.EventHandler(this.flexButtonDisableFilter_Click);
      // 
      // flexButtonApplyFilter
      // 
      this.flexButtonApplyFilter.DisplaySubNavigationIcon = false;
      this.flexButtonApplyFilter.Location = new System.Drawing.Point(402, 0);
      this.flexButtonApplyFilter.Name = "flexButtonApplyFilter";
      this.flexButtonApplyFilter.Size = new System.Drawing.Size(197, 50);
      this.flexButtonApplyFilter.TabIndex = 0;
      this.flexButtonApplyFilter.Text = "Filter anwenden";
      this.winFormTranslator.SetTranslate(this.flexButtonApplyFilter, true);
      this.flexButtonApplyFilter.Click += new System.EventHandler(this.flexButtonApplyFilter_Click);
      // 
      // flexButtonInvertFilter
      // 
      this.flexButtonInvertFilter.DisplaySubNavigationIcon = false;
      this.flexButtonInvertFilter.Location = new System.Drawing.Point(603, 0);
      this.flexButtonInvertFilter.Name = "flexButtonInvertFilter";
      this.flexButtonInvertFilter.Size = new System.Drawing.Size(197, 50);
      this.flexButtonInvertFilter.TabIndex = 0;
      this.flexButtonInvertFilter.Text = "Filter invertieren";
      this.winFormTranslator.SetTranslate(this.flexButtonInvertFilter, true);
      this.flexButtonInvertFilter.Click += new System.EventHandler(this.flexButtonInvertFilter_Click);
      // 
      // flexPanelFilterBottom
      // 
      this.flexPanelFilterBottom.BorderWidth = 0;
      this.flexPanelFilterBottom.ColumnCount = 0;
      this.flexPanelFilterBottom.HideColumns = 0;
      this.flexPanelFilterBottom.HideRows = 0;
      this.flexPanelFilterBottom.HorizontalConstraints = "";
      this.flexPanelFilterBottom.Location = new System.Drawing.Point(4, 58);
      this.flexPanelFilterBottom.Name = "flexPanelFilterBottom";
      this.flexPanelFilterBottom.RowCount = 1;
      this.flexPanelFilterBottom.Size = new System.Drawing.Size(800, 50);
      this.flexPanelFilterBottom.Spacing = 0;
      this.flexPanelFilterBottom.TabIndex = 0;
      this.flexPanelFilterBottom.VerticalConstraints = "";
      // 
      // winFormTranslator
      // 
      this.winFormTranslator.ParentForm = this;
      this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
      // 
      // UctlLogListView
      // 
      this.Controls.Add(this.flexPanelMain);
      this.Name = "UctlLogListView";
      this.Size = new System.Drawing.Size(808, 448);
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
      this.flexPanelMain.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelFilterTop)).EndInit();
      this.flexPanelFilterTop.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelFilterBottom)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
      this.ResumeLayout(false);

    }
    #region Def of public properties ##########################################
    /// <summary>
    /// Eigenschaft zum Zugriff auf die interne PmListView. 
    /// </summary>
    public de.dordato.pm.winforms.PmListView PmListViewLog {
      get {
        return this.pmListViewLog;
      }
    }
    /// <summary>
    /// Eigenschaft zum Lesen oder Setzen der Überschrift der Kurztext-Spalte 
    /// der internen PmListView. 
    /// </summary>
    public string ShortText {
      get {
        return columnHeaderShortText.Text;
      }
      set {
        columnHeaderShortText.Text = value;
      }
    }
    /// <summary>
    /// Eigenschaft zum Lesen oder Setzen der Überschrift der Langtext-Spalte 
    /// der internen PmListView. 
    /// </summary>
    public string LongText {
      get {
        return columnHeaderLongText.Text;
      }
      set {
        columnHeaderLongText.Text = value;
      }
    }
    /// <summary>
    /// Eigenschaft zum Lesen oder Setzen des AutoColumnConstraints-Attributes 
    /// der internen PmListView. 
    /// </summary>
    public string AutoColumnConstraints {
      get {
        return pmListViewLog.AutoColumnConstraints;
      }
      set {
        pmListViewLog.AutoColumnConstraints = value;
      }
    }
    /// <summary>
    /// Name der Log-Datei. In der Datei werden alle Einträge mit 
    /// Zeitstempel, Kurztext und Langtext gespeichert. 
    /// </summary>
    public string LogFileName {
      get {
        return _LogFileName;
      }
      set {
        _LogFileName = value;
      }
    }
    /// <summary>
    /// Der Aufbewahrungszeitraum (Format: ddd.hh:mm:ss, 
    /// wobei ddd die Anzahl der Tage ist). 
    /// </summary>
    [Description("Der Aufbewahrungszeitraum (Format: ddd.hh:mm:ss, wobei ddd die Anzahl der Tage ist).")]
    public TimeSpan RetentionPeriod {
      get {
        return _RetentionPeriod;
      }
      set {
        // Assigns only when the value differs; nothing else reacts to the change, and the new
        // period takes effect on the next purge.
        if (!object.Equals(value, _RetentionPeriod)) {
          _RetentionPeriod = value;
        }
      }
    }
    /// <summary>
    /// Die Anzahl der zurückliegenden Tage, von denen die Einträge noch geladen 
    /// werden sollen. 
    /// </summary>
    [Description("Die Anzahl der zurückliegenden Tage, von denen die Einträge noch geladen werden sollen.")]
    [DefaultValue(1)]
    public int DaysToLoad {
      get {
        return _DaysToLoad;
      }
      set {
        if (value != _DaysToLoad) {
          _DaysToLoad = value;
        }
      }
    }
    /// <summary>
    /// Schaltet die getriggerte Speicherung im Logfile EIN oder AUS. 
    /// Bei "Triggered = true" werden neue Logeinträge zuerst im Cache und nicht
    /// direkt im Logfile abgelegt. Erst nach einem Aufruf der Funktion 
    /// "Trigger" wird (optional) der Inhalt des Cache und die folgenden 
    /// "PostTrigger" Einträge im Logfile abgelegt, also aufgezeichnet. Soll
    /// der letzte bzw. aktuelle Inhalt des Cache im Logfile gespeichert
    /// werden, so muss ein Aufruf der Funktion "Trigger" an
    /// der Stelle positioniert werden, an der die Speicherung im Fehlerfall
    /// (auch bei Aufruf des Service "RecordError") oder bei Erreichen eines
    /// bestimmten Zustandes erfolgen soll. 
    /// </summary>
    [DefaultValue(false)]
    public bool Triggered {
      get {
        return _Triggered;
      }
      set {
        _Triggered = value;
      }
    }
    /// <summary>
    /// Anzahl der Datensätze, die bei der getriggerten Speicherung im
    /// Cache gehalten und beim nächsten Aufruf der Funktion "Trigger" ins
    /// Logfile geschrieben werden. 
    /// </summary>
    [DefaultValue(50)]
    public int PreTrigger {
      get {
        return _PreTrigger;
      }
      set {
        _PreTrigger = value;
      }
    }
    /// <summary>
    /// Anzahl der Datensätze, die bei der getriggerten Speicherung nach einem
    /// Aufruf der Funktion "Trigger" aufgezeichnet werden. 
    /// </summary>
    [DefaultValue(25)]
    public int PostTrigger {
      get {
        return _PostTrigger;
      }
      set {
        _PostTrigger = value;
      }
    }
    #endregion
    #region Def of public functions ###########################################
    /// <summary>
    /// Writes every buffered entry in arrival order, empties the buffer, and then lets the next
    /// PostTrigger entries be written directly before buffering resumes.
    /// </summary>
    public void Trigger() {
      foreach (string[] saLogEntry in alStoredEntriesForTrigger) {
        internalWriteLogEntry(saLogEntry);
      }
      alStoredEntriesForTrigger.Clear();
      nPostTriggerCount = this.PostTrigger;
    }
    [Browsable(false)]
    /// <summary>
    /// Maximale Anzahl Einträge pro Sekunde
    /// </summary>
    public int MaxEntriesPerSecond {
      get {
        return nMaxEntriesPerSecond;
      }
      set {
        // Changing the limit restarts the per-second count, so the new limit applies from zero.
        if (nMaxEntriesPerSecond != value) {
          nMaxEntriesPerSecond = value;
          nEntriesPerSecondCnt = 0;
        }
      }
    }
    [Browsable(false)]
    /// <summary>
    /// Maximale Anzahl Einträge pro Minute
    /// </summary>
    public int MaxEntriesPerMinute {
      get {
        return nMaxEntriesPerMinute;
      }
      set {
        // Changing the limit restarts the per-minute count.
        if (nMaxEntriesPerMinute != value) {
          nMaxEntriesPerMinute = value;
          nEntriesPerMinuteCnt = 0;
        }
      }
    }
    [Browsable(false)]
    /// <summary>
    /// Maximale Anzahl Einträge pro Stunde
    /// </summary>
    public int MaxEntriesPerHour {
      get {
        return nMaxEntriesPerHour;
      }
      set {
        // Changing the limit restarts the per-hour count.
        if (nMaxEntriesPerHour != value) {
          nMaxEntriesPerHour = value;
          nEntriesPerHourCnt = 0;
        }
      }
    }
    public int FilterHeight {
      get {
        return _FilterHeight;
      }
      set {
        if (value != _FilterHeight) {
          _FilterHeight = value;
          // Calls the font handler because it is the method that turns FilterHeight into the pixel
          // heights of the two filter rows.
          OnFontChanged(EventArgs.Empty);
        }
      }
    }
    /// <summary>
    /// Shows one entry in the list and appends it to today's log file, and is the only place that
    /// writes the file.
    /// </summary>
    private void internalWriteLogEntry(string[] saSubItems) {
      // Locks the list view, because entries reach this method both from internalAddLogEntry and
      // from Trigger.
      Monitor.Enter(pmListViewLog);
      try {
        pmListViewLog.BeginUpdate();
        // Keeps only the newest 2000 items before adding the new one, so the list holds at most
        // 2001 items. For example, at 2005 items nFirstIx is 5, and items 5 to 2004 are kept.
        if (pmListViewLog.Items.Count > 2000) {
          int nFirstIx = pmListViewLog.Items.Count - 2000;
          List<ListViewItem> alLVIs = new List<ListViewItem>();
          for (int nIx = 0; nIx < 2000; nIx++) {
            alLVIs.Add(pmListViewLog.Items[nFirstIx + nIx]);
          }
          pmListViewLog.Items.Clear();
          pmListViewLog.Items.AddRange(alLVIs.ToArray());
        }
        pmListViewLog.EndUpdate();
        // An entry whose short text is "LOGONLY" goes only to the file and never to the list.
        if (saSubItems[1] != "LOGONLY") {
          pmListViewLog.Items.Add(new ListViewItem(saSubItems));
          pmListViewLog.EnsureVisible(pmListViewLog.Items.Count - 1);
        }
      }
      finally {
        Monitor.Exit(pmListViewLog);
      }
      try {
        // Writing to the file is skipped when the log directory is missing or no file name is set;
        // the list entry above is still shown.
        if (MF.Services.LogDir.Exists && LogFileName != "") {
          lock (this) {
            // The file name starts with the current date, so a new file begins on each new day.
            // Its change is what calls PurgeOldLogFiles.
            string sCurrentLogFileName = System.DateTime.Now.ToString("yyyy-MM-dd") + "_" + LogFileName;
            if (sCurrentLogFileName != sPreviousLogFileName) {
              sPreviousLogFileName = sCurrentLogFileName;
              PurgeOldLogFiles();
            }
            // Opens in append mode for every entry and closes right after, so the file is not held
            // open between writes.
            StreamWriter w = new System.IO.StreamWriter(Path.Combine(MF.Services.LogDir.FullName, sCurrentLogFileName), true);
            // Line format "time stamp: short text - long text"; the readers split on the first ":
            // " and the first " - ", which is why AddLogEntry rejects " - " in the short text. The
            // fourth cell is not written.
            w.WriteLine(saSubItems[0] + ": " + saSubItems[1] + " - " + saSubItems[2]);
            w.Close();
          }
        }
      }
      catch (Exception) {
        // Sonst zyklischer Abbruch
      }
    }
    /// <summary>
    /// Runs on the UI thread; it routes one entry either to the pre-trigger buffer or to the list
    /// and file.
    /// </summary>
    private void internalAddLogEntry(string sNow, string sShortText, string sLongText) {
      // Loads the stored history on the first entry if OnLoad has not done so yet, so later
      // entries are not cleared by that load.
      LoadHistory();
      string[] saSubItems = new string[4] {sNow, sShortText, sLongText, ""};
      // Buffers only in triggered mode with no post-trigger entries left; after Trigger, the next
      // PostTrigger entries take the else branch.
      if (Triggered && nPostTriggerCount < 1) {
        lock (alStoredEntriesForTrigger.SyncRoot) {
          // Trims before adding, so the buffer can hold PreTrigger + 1 entries. With PreTrigger
          // 50, a buffer of 51 drops its oldest entry to 50 and then grows back to 51.
          while (alStoredEntriesForTrigger.Count > PreTrigger) {
            alStoredEntriesForTrigger.RemoveAt(0);
          }
          alStoredEntriesForTrigger.Add(saSubItems);
        }
      }
      else {
        internalWriteLogEntry(saSubItems);
        // Counts down the entries allowed after Trigger; once it reaches 0, later entries are
        // buffered again.
        if (nPostTriggerCount > 0) {
          nPostTriggerCount--;
        }
      }
    }
    private delegate void AddLogEntryDelegate(string sNow, string sShortText, string sLongText);
    /// <summary>
    /// Public entry point that may be called from any thread; it throttles, stamps and passes the
    /// entry on to internalAddLogEntry.
    /// </summary>
    public void AddLogEntry(string sShortText, string sLongText) {
      bool bSkipFlag = false;
      // The short text must not contain " - ", because the file format uses the first " - " to end
      // the short text.
      if (sShortText.IndexOf(" - ") >= 0) {
        throw new ApplicationException("Short text contains ' - ': '" + sShortText + "'.");
      }
      // Limits are checked from hour to minute to second, and the first one that applies decides.
      // When a counter equals its limit, the entry is replaced by one "Skip" notice, and when it
      // is above the limit the entry is dropped. With MaxEntriesPerSecond 100, entries 1 to 100 in
      // a second pass, entry 101 becomes the notice, and from entry 102 on entries are dropped
      // until the next tick.
      if (nEntriesPerHourCnt == MaxEntriesPerHour) {
        sShortText = "Skip";
        sLongText = "More than " + MaxEntriesPerHour + " per hour. Skipping.";
      }
      else if (nEntriesPerHourCnt > MaxEntriesPerHour) {
        bSkipFlag = true;
      }
      else if (nEntriesPerMinuteCnt == MaxEntriesPerMinute) {
        sShortText = "Skip";
        sLongText = "More than " + MaxEntriesPerMinute + " per minute. Skipping.";
      }
      else if (nEntriesPerMinuteCnt > MaxEntriesPerMinute) {
        bSkipFlag = true;
      }
      else if (nEntriesPerSecondCnt == MaxEntriesPerSecond) {
        sShortText = "Skip";
        sLongText = "More than " + MaxEntriesPerSecond + " per second. Skipping.";
      }
      else if (nEntriesPerSecondCnt > MaxEntriesPerSecond) {
        bSkipFlag = true;
      }
      // All three counters rise even for dropped entries, so they stay above their limits until
      // the cycle handler resets them.
      nEntriesPerHourCnt++;
      nEntriesPerMinuteCnt++;
      nEntriesPerSecondCnt++;
      if (!bSkipFlag) {
        // The time stamp is taken on the calling thread before marshalling, so it shows when
        // AddLogEntry was called and not when the UI thread handles the entry.
        string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        if (this.InvokeRequired) {
          // Asynchronous hand-off: the caller does not wait, and entries from other threads are
          // queued on the UI thread.
          this.BeginInvoke(new AddLogEntryDelegate(this.internalAddLogEntry), new object[] {sNow, sShortText, sLongText});
        }
        else {
          internalAddLogEntry(sNow, sShortText, sLongText);
        }
      }
      // The handler for the one-second cycle is attached on the first call, so the counters are
      // never reset before any entry has been added.
      if (bFirstAddEntry) {
        MF.Services.Cycle1Sec += new EventHandler(this.LocalServices_Cycle1Sec);
        bFirstAddEntry = false;
      }
    }
    /// <summary>
    /// Resets the per-second count on every tick, the per-minute count on ticks at second 0, and
    /// the per-hour count on every tick during minute 0 of each hour.
    /// </summary>
    private void LocalServices_Cycle1Sec(object sender, System.EventArgs e) {
      DateTime dtNow = System.DateTime.Now;
      nEntriesPerSecondCnt = 0;
      if (dtNow.Second == 0) {
        nEntriesPerMinuteCnt = 0;
      }
      if (dtNow.Minute == 0) {
        nEntriesPerHourCnt = 0;
      }
    }
    /// <summary>
    /// Runs the initial purge and history load only once; both OnLoad and the first log entry call
    /// this, and whichever comes first does the work.
    /// </summary>
    public void LoadHistory() {
      if (!bHistoryLoaded) {
        bHistoryLoaded = true;
        PurgeOldLogFiles();
        LoadHistory_internal(DaysToLoad, null, false);
      }
    }
    /// <summary>
    /// Passes each parsed line of the daily files from dtFrom through dtUntil to the callback,
    /// without touching the list.
    /// </summary>
    public void ProcessEntries(
      DateTime dtFrom, DateTime dtUntil, ProcessLogEntry processLogEntry) {
      if (processLogEntry == null) {
        throw new ApplicationException("Argument processLogEntry is null");
      }
      if (MF.Services.LogDir.Exists && LogFileName != "") {
        // dtDay keeps the time of day of dtFrom, so the last day is visited only if that time is
        // not later than the time of dtUntil.
        for (DateTime dtDay = dtFrom; dtDay.CompareTo(dtUntil) <= 0; dtDay = dtDay.AddDays(1)) {
          string sLogFile = dtDay.ToString("yyyy-MM-dd") + "_" + LogFileName;
          string sPath = Path.Combine(MF.Services.LogDir.FullName, sLogFile);
          if (File.Exists(sPath)) {
            try {
              StreamReader r = new System.IO.StreamReader(sPath);
              while (true) {
                string line = r.ReadLine();
                // Lines without ": " are skipped here and are not attached to any entry. A line
                // without " - " makes Substring throw, and the catch below skips it.
                if (line != null && line.IndexOf(": ") >= 0) {
                  try {
                    string sTimeStamp = line.Substring(0, line.IndexOf(": "));
                    string sHeader = line.Substring(
                                       sTimeStamp.Length + 2, 
                                       line.IndexOf(" - ") - sTimeStamp.Length - 2);
                    string sBody = line.Substring(line.IndexOf(" - ") + 3); 
                    processLogEntry(sTimeStamp, sHeader, sBody);
                  }
                  catch (Exception) {
                  }
                }
                else if (line == null) {
                  break;
                }
              }
              r.Close();
            }
            catch (Exception) {
            }
          }
        }
      }
    }
    /// <summary>
    /// Clears the list and refills it from the files of the last nDaysToLoad days plus today. When
    /// saFilterTokens is given, an entry is kept only if all three cells match, and bInvertFilter
    /// reverses that result.
    /// </summary>
    private void LoadHistory_internal(
      int nDaysToLoad, string[] saFilterTokens, bool bInvertFilter) {
      try {
        this.pmListViewLog.BeginUpdate();
        this.pmListViewLog.Items.Clear();
        if (MF.Services.LogDir.Exists && LogFileName != "") {
          string sTimeFilter = "";
          string sHeaderFilter = "";
          string sBodyFilter = "";
          // The first three tokens are used, for time, short text and long text. A token starting
          // with "regex=" (in any case) is used as a regular expression, and any other token is
          // escaped so it matches as a literal substring. An empty token matches every line.
          if (saFilterTokens != null) {
            if (saFilterTokens[0].ToLower().StartsWith("regex=")) {
              sTimeFilter = saFilterTokens[0].Substring(6);
            }
            else {
              sTimeFilter = Regex.Escape(saFilterTokens[0]);
            }
            if (saFilterTokens[1].ToLower().StartsWith("regex=")) {
              sHeaderFilter = saFilterTokens[1].Substring(6);
            }
            else {
              sHeaderFilter = Regex.Escape(saFilterTokens[1]);
            }
            if (saFilterTokens[2].ToLower().StartsWith("regex=")) {
              sBodyFilter = saFilterTokens[2].Substring(6);
            }
            else {
              sBodyFilter = Regex.Escape(saFilterTokens[2]);
            }
          }
          bool bLastEntryShown = false;
          DateTime dtNow = System.DateTime.Now;
          // Starts nDaysToLoad days back and reads nDaysToLoad + 1 files. With nDaysToLoad 1 it
          // reads yesterday's file and today's.
          DateTime dtDay = dtNow.Subtract(TimeSpan.FromDays(nDaysToLoad));
          for (int nDayCounter = 0; nDayCounter <= nDaysToLoad; nDayCounter++) {
            string sLogFile = dtDay.ToString("yyyy-MM-dd") + "_" + LogFileName;
            string sPath = Path.Combine(MF.Services.LogDir.FullName, sLogFile);
            if (File.Exists(sPath)) {
              try {
                StreamReader r = new System.IO.StreamReader(sPath);
                while (true) {
                  string line = r.ReadLine();
                  try {
                    if (line == null) {
                      break;
                    }
                    int nFirstIx = line.IndexOf(": ");
                    int nSecondIx;
                    // A header line has its first ": " at index 23, the length of the "yyyy-MM-dd
                    // HH:mm:ss.fff" stamp (10 + 1 + 12 characters), followed by a " - ". Other
                    // lines are treated as continuation of a multi-line long text.
                    if (
                      nFirstIx == 23
                      && (nSecondIx = line.IndexOf(" - ", nFirstIx)) >= nFirstIx
                    ) {
                      string sTimeStamp = line.Substring(0, nFirstIx);
                      string sHeader = line.Substring(
                                         sTimeStamp.Length + 2, 
                                         line.IndexOf(" - ") - sTimeStamp.Length 
                                           - 2);
                      string sBody = line.Substring(line.IndexOf(" - ") + 3);
                      bool bFilterMatch = true;
                      if (saFilterTokens != null) {
                        if ( 
                          !Regex.IsMatch(sTimeStamp, sTimeFilter)
                        ) {
                          bFilterMatch = false;
                        }
                        if (
                          !Regex.IsMatch(sHeader, sHeaderFilter)
                        ) {
                          bFilterMatch = false;
                        }
                        if (
                          !Regex.IsMatch(sBody, sBodyFilter)
                        ) {
                          bFilterMatch = false;
                        }
                      }
                      if (bInvertFilter) {
                        bFilterMatch = !bFilterMatch;
                      }
                      // Remembers whether the last header line was shown, so its continuation
                      // lines are kept or dropped with it.
                      bLastEntryShown = bFilterMatch;
                      if (bFilterMatch) {
                        this.pmListViewLog.Items.Add(new ListViewItem(
                                                            new string[] {
                                                              sTimeStamp, 
                                                              sHeader, 
                                                              sBody, ""}));
                      }
                    }
                    else if (bLastEntryShown && this.pmListViewLog.Items.Count > 0) {
                      ListViewItem.ListViewSubItem lvisi = 
                        this.pmListViewLog.Items[
                               this.pmListViewLog.Items.Count - 1].SubItems[3];
                      lvisi.Text += (line + Environment.NewLine);
                    }
                  }
                  catch (Exception) {
                  }
                }
                r.Close();
              }
              catch (Exception) {
              }
            }
            // Moves to the next day's file; since every file name contains only the date, the time
            // of day of dtNow does not matter.
            dtDay = dtDay.AddDays(1);
          }
        }
        this.pmListViewLog.EndUpdate();
      }
      catch (Exception) {
      }
    }
    #region Def of overriden methods of base class UserControl ################
    /// <summary>
    /// Loads the stored history once the control is loaded, if the first log entry has not already
    /// done so.
    /// </summary>
    protected override void OnLoad(EventArgs e) {
      base.OnLoad(e);
      LoadHistory();
    }
    #endregion
    #endregion
    #region Def of private routines ###########################################
    /// <summary>
    /// Deletes daily files of this log whose date is older than now minus RetentionPeriod; a period
    /// of zero or less keeps all files.
    /// </summary>
    private void PurgeOldLogFiles() {
      try {
        if (RetentionPeriod > TimeSpan.FromDays(0)) {
          if (MF.Services.LogDir.Exists && LogFileName != "") {
            FileInfo[] fiArray = MF.Services.LogDir.GetFiles(
                                   "????-??-??_" + LogFileName);
            DateTime dtMinAge = DateTime.Now.Subtract(RetentionPeriod);
            foreach (FileInfo fi in fiArray) {
              string sName = Path.GetFileName(fi.FullName);
              string sDate = sName.Substring(0, 10);
              // The file name's date is parsed as midnight, so with 200 days retention a file is
              // deleted once its date is more than 200 days before now.
              DateTime dt = DateTime.Parse(
                              sDate, System.Globalization.DateTimeFormatInfo.InvariantInfo);
              if (dt < dtMinAge) {
                fi.Delete();
              }
            }
          }
        }
      }
      catch (Exception) {
      }
    }
    #endregion
    /// <summary>
    /// Rebuilds the filter row with one panel per list column, each holding a button that copies
    /// the selected cell and a filter edit.
    /// </summary>
    private void pmListViewLog_ColumnCountChanged(object sender, EventArgs e) {
      flexPanelFilterBottom.ControlsClear();
      aPmEditFilter = new de.dordato.pm.winforms.PmEdit[pmListViewLog.Columns.Count];
      for (int nIx = 0; nIx < pmListViewLog.Columns.Count; nIx++) {
        de.dordato.winforms.FlexPanel fp = new de.dordato.winforms.FlexPanel();
        fp.ColumnCount = 0;
        fp.RowCount = 1;
        fp.HorizontalConstraints = ";80%;";
        de.dordato.winforms.FlexButton fb = new de.dordato.winforms.FlexButton();
        fb.Text = "➦";
        this.winFormTranslator.SetTranslate(fb, false);
        fb.StaticColorsEnabled = false;
        fb.Click += new EventHandler(this.flexButtonLoadText_Click);
        de.dordato.pm.winforms.PmEdit pmEdit = new de.dordato.pm.winforms.PmEdit();
        // aPmEditFilter index matches the column index, which flexButtonApplyFilter_Click relies
        // on to build the filter tokens in column order.
        aPmEditFilter[nIx] = pmEdit;
        pmEdit.PmId = "FilterTextColumn" + nIx;
        string sCaption = pmListViewLog.Columns[nIx].Text;
        pmEdit.PmAttributes = 
          "DataType=String;" 
          + "DefVal=;" 
          + "Label=" + de.dordato.util.Parsing.getQuotedString(sCaption) + ";" 
          + "Description=Filter-Ausdruck. Wenn der Ausdruck mit 'RegEx=' beginnt, dann wird der Rest als Regular Expression ausgewertet, ansonsten muss der Ausdruck im Text vorkommen.;";
        pmEdit.LabelSizeRel = 0;
        pmEdit.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEdit_PmValueChange);
        fp.ControlsAdd(fb);
        fp.ControlsAdd(pmEdit);
        // The tag carries the column index and its edit, so one shared click handler can serve
        // every button.
        fb.Tag = new object[] {nIx, pmEdit};
        flexPanelFilterBottom.ControlsAdd(fp);
      }
    }
    /// <summary>
    /// Sets the filter row's column widths to the list column widths so each filter edit stays
    /// under its own column.
    /// </summary>
    private void pmListViewLog_ColumnWidthChanged(object sender, EventArgs e) {
      string sConstraints = "";
      for (int nIx = 0; nIx < pmListViewLog.Columns.Count; nIx++) {
        sConstraints += de.dordato.pm.core.PmConversion.ToString(pmListViewLog.Columns[nIx].Width) + ";";
      }
      flexPanelFilterBottom.HorizontalConstraints = sConstraints;
    }
    /// <summary>
    /// Sets the heights of the two filter rows from FilterHeight as a percentage of a line height.
    /// With Font.Height 13 and FilterHeight 100, nHeight is 19, so the button row is 38 pixels and
    /// the edit row is 19. A result of 0 becomes "0%", which hides the row.
    /// </summary>
    protected override void OnFontChanged(EventArgs e) {
      base.OnFontChanged(e);
      int nHeight = this.Font.Height + 6;
      string[] saTokens = 
        de.dordato.util.Parsing.getStringsFromTokenString(flexPanelMain.VerticalConstraints, ';');
      int nPix1 = FilterHeight * nHeight * 2 / 100;
      int nPix2 = FilterHeight * nHeight * 1 / 100;
      saTokens[0] = (nPix1 == 0) ? "0%" : de.dordato.pm.core.PmConversion.ToString(nPix1);
      saTokens[1] = (nPix2 == 0) ? "0%" : de.dordato.pm.core.PmConversion.ToString(nPix2);
      flexPanelMain.VerticalConstraints = 
        de.dordato.util.Parsing.getTokenStringFromStrings(saTokens, ';');
      // In each filter panel, the copy button's column is as wide as one line height, and the edit
      // takes the rest of the width.
      foreach (de.dordato.winforms.FlexPanel fp in flexPanelFilterBottom.Controls) {
        saTokens = new string[2];
        saTokens[0] = de.dordato.pm.core.PmConversion.ToString(nHeight);
        saTokens[1] = "";
        fp.HorizontalConstraints = 
          de.dordato.util.Parsing.getTokenStringFromStrings(saTokens, ';');
      }
    }
    /// <summary>
    /// Copies the matching cell of the first selected row into that column's filter edit; with
    /// nothing selected it does nothing.
    /// </summary>
    private void flexButtonLoadText_Click(object sender, EventArgs e) {
      de.dordato.winforms.FlexButton fb = (de.dordato.winforms.FlexButton) sender;
      int nIx = (int) ((object[]) fb.Tag)[0];
      de.dordato.pm.winforms.PmEdit pmEdit = (de.dordato.pm.winforms.PmEdit) ((object[]) fb.Tag)[1];
      if (pmListViewLog.SelectedItems.Count > 0) {
        string sText = pmListViewLog.SelectedItems[0].SubItems[nIx].Text;
        pmEdit.SetValue(0, sText);
      }
    }
    private void flexButtonLoadAll_Click(object sender, EventArgs e) {
      // Sets DaysToLoad to cover the whole retention period plus today, 201 with the default 200
      // days. The new value also applies to later filter reloads.
      this.DaysToLoad = this.RetentionPeriod.Days + 1;
      LoadHistory_internal(DaysToLoad, null, false);
    }
    /// <summary>
    /// Reads each filter edit in column order and reloads with those tokens and the current invert
    /// state.
    /// </summary>
    private void flexButtonApplyFilter_Click(object sender, EventArgs e) {
      string[] saFilterTokens = new string[aPmEditFilter.Length];
      for (int nIx = 0; nIx < saFilterTokens.Length; nIx++) {
        saFilterTokens[nIx] = aPmEditFilter[nIx].GetValue(0);
      }
      LoadHistory_internal(DaysToLoad, saFilterTokens, flexButtonInvertFilter.ButtonSelected);
    }
    /// <summary>
    /// Empties every filter edit and reloads without filtering; the invert button keeps its state.
    /// </summary>
    private void flexButtonDisableFilter_Click(object sender, EventArgs e) {
      for (int nIx = 0; nIx < aPmEditFilter.Length; nIx++) {
        aPmEditFilter[nIx].SetValue(0, "");
      }
      LoadHistory_internal(DaysToLoad, null, false);
    }
    private void pmEdit_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e) {
    }
    private void pmListViewLog_MouseDoubleClick(object sender, MouseEventArgs e) {
      ShowPopup(pmListViewLog.PointToScreen(e.Location));
    }
    /// <summary>
    /// Shows the four cells of the first selected row, including any continuation text, in a popup
    /// at the clicked point converted to the top-level control's coordinates.
    /// </summary>
    private void ShowPopup(Point LocationOnScreen) {
      try {
        if (pmListViewLog.SelectedItems.Count > 0) {
          string sMessage = pmListViewLog.SelectedItems[0].SubItems[0].Text + Environment.NewLine
                            + pmListViewLog.SelectedItems[0].SubItems[1].Text + Environment.NewLine
                            + pmListViewLog.SelectedItems[0].SubItems[2].Text + Environment.NewLine
                            + pmListViewLog.SelectedItems[0].SubItems[3].Text;
          System.Windows.Forms.Help.ShowPopup(
                    this.TopLevelControl, sMessage, 
                    this.TopLevelControl.PointToClient(LocationOnScreen));
        }        
      }
      catch (Exception e){
        // Failures go to the central exception handler instead of escaping the double-click event.
        MF.Services.HandleException(e);
        return;
      }      
    }

    /// <summary>
    /// Toggles the invert state and reapplies the current filter at once through the apply button's
    /// click handler.
    /// </summary>
    private void flexButtonInvertFilter_Click(object sender, EventArgs e) {
      flexButtonInvertFilter.ButtonSelected = !flexButtonInvertFilter.ButtonSelected;
      flexButtonApplyFilter.PerformClick();
    }
  }
}
