/*
 * A WinForms user control that lists log entries in two columns, ISO timestamp and content, with a
 * status line showing the selected position and item count and an auto-scroll checkbox. Connect
 * and Start only set flags; Start then calls RefreshList while a refresh is flagged. RefreshList
 * clears the list, stops or creates the LogReader, gives it a time window and verbosity, and
 * starts it with ReceiveLogEntry as the callback. Each incoming entry passes through
 * FilteringEntry subscribers before it is added. Disconnect and Dispose stop the reader and drop
 * it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using de.dordato.pm.winforms;
using de.dordato.interfaces;

namespace de.dordato.logging
{
	public class LogListView : System.Windows.Forms.UserControl, ISupportConnectable, NonTranslatable
	{
		#region Methods


		#region ctor dtor

		public LogListView()
		{
			// Dieser Aufruf ist für den Windows Form-Designer erforderlich.
			InitializeComponent();
		}

		#endregion


		#region Properties

		/// <summary>
		/// Read only by RefreshList, so a new value takes effect at the next refresh, not at once.
		/// </summary>
		[
			System.ComponentModel.Description("Die Anzahl der zurückliegenden Tage, von denen die Einträge noch geladen werden sollen."),
			System.ComponentModel.DefaultValue(1)
		]
		public int DaysToLoad
		{
			get
			{
				return _DaysToLoad;
			}
			set
			{
				if(value != _DaysToLoad)
				{
					_DaysToLoad = value;
				}
			}
		}

		/// <summary>
		/// Handed to the LogReader when processing starts; changing it does not restart a running
		/// reader.
		/// </summary>
		public LogService LogService
		{
			get
			{
				return _LogService;
			}
			set
			{
				if(value != _LogService)
				{
					_LogService = value;
				}
			}
		}

		/// <summary>
		/// While null, RefreshList still clears the list but starts no processing, so the list
		/// stays empty.
		/// </summary>
		[
			System.ComponentModel.Description("Die Namen der LogChannels, die dargestellt werden sollen."),
			System.ComponentModel.DefaultValue(null)
		]
		public string[] LogChannelNames
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _LogChannelNames;
			}
			set
			{
				if(value != _LogChannelNames)
				{
					_LogChannelNames = value;
				}
			}
		}

		#endregion


		#region Methods

		/// <summary>
		/// Creates no reader; it only marks the list for a refresh that Start then performs.
		/// </summary>
		public void Connect()
		{
			if(!this.IsConnected)
			{
				this.bMustRefreshList = true;

				this._IsConnected = true;
			}
		}

		/// <summary>
		/// Dropping the reader makes the next RefreshList create a fresh one. IsStarted is left
		/// unchanged.
		/// </summary>
		public void Disconnect()
		{
			if(this.IsConnected)
			{
				this.bMustRefreshList = true;

				this._IsConnected = false;

				if(this.LogReader != null)
				{
					this.LogReader.StopProcessLogEntries();
					this.LogReader = null;
				}
			}
		}

		public bool IsConnected
		{
			get
			{
				return _IsConnected;
			}
		}

		public bool IsStarted
		{
			get
			{
				return _IsStarted;
			}
		}

		public void Start()
		{
			if(!this.IsConnected)
			{
				this.Connect();
			}

			if(!this.IsStarted)
			{
				this._IsStarted = true;

				if(this.bMustRefreshList)
				{
					this.RefreshList();
				}
			}

			// Resets the status panel to the system control colour each time Start is called.
			this.flowLayoutPanelStatus.BackColor = System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.Control);
		}

		public void Stop()
		{
			if(this.IsStarted)
			{
				this._IsStarted = false;
			}
		}

		public void RefreshList()
		{
			// Does nothing until Start has set IsStarted.
			if(this.IsStarted)
			{
				this.pmListViewLog.BeginUpdate();

				this.pmListViewLog.Items.Clear();

				// An existing reader is stopped and reused, not replaced.
				if(this.LogReader != null)
				{
					this.LogReader.StopProcessLogEntries();
				}
				else
				{
					this.LogReader = new LogReader();
				}

				// With DaysToLoad = 1, the window opens at midnight of yesterday and has no upper
				// limit.
				this.LogReader.StartDateTime = System.DateTime.Today.AddDays(-this.DaysToLoad);
				this.LogReader.EndDateTime = System.DateTime.MaxValue;
				this.LogReader.LogVerbosity = this.LogVerbosity;

				if(this.LogChannelNames != null)
				{
					this.LogReader.StartProcessLogEntries(this.LogService, this.LogChannelNames, new EventHandler<LogEntryEventArgs>(ReceiveLogEntry));
				}

				this.pmListViewLog.EndUpdate();

				// Run after EndUpdate so the count reflects the rebuilt list.
				this.RefreshStatus();
			}
		}

		public LogVerbosity LogVerbosity
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return _LogVerbosity;
			}
			[System.Diagnostics.DebuggerStepThrough]
			set
			{
				if(value != _LogVerbosity)
				{
					_LogVerbosity = value;
					// With a live reader, a verbosity change restarts loading. If the control is
					// stopped, RefreshList does nothing and the reader stays stopped.
					if(this.LogReader != null)
					{
						this.LogReader.StopProcessLogEntries();
						this.LogReader.LogVerbosity = value;
						this.RefreshList();
					}
				}
			}
		}
		#endregion

		#endregion


		#region Event Handling


		#region externe Events

		/// <summary>
		/// Raised once per received entry; a handler that sets Remove to true keeps the entry out
		/// of the list.
		/// </summary>
		public event EventHandler<LogEntryFilterEventArgs> FilteringEntry;

		private void ReceiveLogEntry(object sender, LogEntryEventArgs e)
		{
			LogEntryFilterEventArgs _e = new LogEntryFilterEventArgs(e.LogEntry);

			de.dordato.winforms.WinFormUtils.FireEvent(this.FilteringEntry, this, _e);

			if(_e.Remove == false)
			{
				this.pmListViewLog.Items.Add(
					new ListViewItem
						(
						new string[]
							{
								e.LogEntry.IsoTimeStamp,
								e.LogEntry.Content.ToString()
							}
						)
					);
				// Scrolls to the newest row only when the auto-scroll box reads 1.
				if(this.pmCheckBoxAutoScroll.GetIntValue(0) == 1)
				{
					this.pmListViewLog.Items[this.pmListViewLog.Items.Count - 1].EnsureVisible();
				}
			}
		}

		#endregion


		#region interne Events

		private void pmListViewLog_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
		{
			this.RefreshStatus();
		}

		/// <summary>
		/// Skipped in the designer. With the third of 10 items selected it shows "3 / 10"; with
		/// nothing selected it shows "0 / 10".
		/// </summary>
		private void RefreshStatus()
		{
			if(!this.DesignMode)
			{
				int i = 0;
				if(this.pmListViewLog.SelectedIndices.Count > 0)
				{
					i = this.pmListViewLog.SelectedIndices[0] + 1;
				}

				int c = this.pmListViewLog.Items.Count;

				this.labelStatusLineInfo.Text = i.ToString() + " / " + c.ToString();
			}
		}

		#endregion


		#endregion


		#region fields

		private int _DaysToLoad = 1;

		private LogService _LogService = null;

		private string[] _LogChannelNames = null;

		private bool _IsConnected = false;

		/// <summary>
		/// Set on Connect and Disconnect and checked by Start.
		/// </summary>
		private bool bMustRefreshList = true;

		private bool _IsStarted = false;

		private LogVerbosity _LogVerbosity = LogVerbosity.Normal;

		/// <summary>
		/// Stays null until a RefreshList call runs while the control is started.
		/// </summary>
		private LogReader LogReader = null;

		#endregion


		#region generated

		private de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
		private System.Windows.Forms.ColumnHeader columnHeaderContent;
		private de.dordato.pm.winforms.PmListView pmListViewLog;
		private System.Windows.Forms.ColumnHeader columnHeaderTime;

		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Verwendete Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Stops the reader before the designer components are disposed, so no further entries
			// arrive.
			if(disposing && this.LogReader != null)
			{
				this.LogReader.StopProcessLogEntries();
				this.LogReader = null;
			}
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Vom Komponenten-Designer generierter Code

		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pmListViewLog = new de.dordato.pm.winforms.PmListView();
            this.columnHeaderTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderContent = new System.Windows.Forms.ColumnHeader();
            this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
            this.labelStatusLineInfo = new System.Windows.Forms.Label();
            this.flowLayoutPanelStatus = new System.Windows.Forms.FlowLayoutPanel();
            this.pmCheckBoxAutoScroll = new de.dordato.pm.winforms.PmCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            this.flowLayoutPanelStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxAutoScroll)).BeginInit();
            this.SuspendLayout();
            // 
            // pmListViewLog
            // 
            this.pmListViewLog.AutoColumnConstraints = "30%;";
            this.pmListViewLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderTime,
            this.columnHeaderContent});
            this.pmListViewLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pmListViewLog.ForeColor = System.Drawing.Color.Black;
            this.pmListViewLog.FullRowSelect = true;
            this.pmListViewLog.GridLines = true;
            this.pmListViewLog.Location = new System.Drawing.Point(0, 0);
            this.pmListViewLog.Name = "pmListViewLog";
            this.pmListViewLog.Size = new System.Drawing.Size(808, 408);
            this.pmListViewLog.TabIndex = 1;
            this.winFormTranslator.SetTranslate(this.pmListViewLog, true);
            this.pmListViewLog.UseCompatibleStateImageBehavior = false;
            this.pmListViewLog.View = System.Windows.Forms.View.Details;
            this.pmListViewLog.ItemSelectionChanged += new System.Windows.Forms.ListViewItemSelectionChangedEventHandler(this.pmListViewLog_ItemSelectionChanged);
            // 
            // columnHeaderTime
            // 
            this.columnHeaderTime.Text = "Zeit";
            this.columnHeaderTime.Width = 241;
            // 
            // columnHeaderContent
            // 
            this.columnHeaderContent.Text = "Inhalt";
            this.columnHeaderContent.Width = 563;
            // 
            // winFormTranslator
            // 
            this.winFormTranslator.ParentForm = this;
            this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
            // 
            // labelStatusLineInfo
            // 
            this.labelStatusLineInfo.AutoSize = true;
            this.labelStatusLineInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.labelStatusLineInfo.Location = new System.Drawing.Point(773, 0);
            this.labelStatusLineInfo.Name = "labelStatusLineInfo";
            this.labelStatusLineInfo.Size = new System.Drawing.Size(32, 15);
            this.labelStatusLineInfo.TabIndex = 0;
            this.labelStatusLineInfo.Text = "0 / 0";
            this.winFormTranslator.SetTranslate(this.labelStatusLineInfo, false);
            // 
            // flowLayoutPanelStatus
            // 
            this.flowLayoutPanelStatus.AutoSize = true;
            this.flowLayoutPanelStatus.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanelStatus.Controls.Add(this.labelStatusLineInfo);
            this.flowLayoutPanelStatus.Controls.Add(this.pmCheckBoxAutoScroll);
            this.flowLayoutPanelStatus.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanelStatus.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
            this.flowLayoutPanelStatus.Location = new System.Drawing.Point(0, 408);
            this.flowLayoutPanelStatus.Name = "flowLayoutPanelStatus";
            this.flowLayoutPanelStatus.Size = new System.Drawing.Size(808, 24);
            this.flowLayoutPanelStatus.TabIndex = 2;
            this.flowLayoutPanelStatus.WrapContents = false;
            // 
            // pmCheckBoxAutoScroll
            // 
            this.pmCheckBoxAutoScroll.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmCheckBoxAutoScroll.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.pmCheckBoxAutoScroll.ButtonBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutoScroll.ButtonForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutoScroll.DockPaddingEdit = new System.Drawing.Rectangle(2, 2, 2, 2);
            this.pmCheckBoxAutoScroll.LabelSizeRel = 90;
            this.pmCheckBoxAutoScroll.Location = new System.Drawing.Point(506, 0);
            this.pmCheckBoxAutoScroll.Margin = new System.Windows.Forms.Padding(0);
            this.pmCheckBoxAutoScroll.Name = "pmCheckBoxAutoScroll";
            this.pmCheckBoxAutoScroll.NavGroupId = "";
            this.pmCheckBoxAutoScroll.NavOperator = null;
            this.pmCheckBoxAutoScroll.PmAttributes = "DataType=int;DefVal=1;Label=Automatischer Bildlauf;";
            this.pmCheckBoxAutoScroll.PmDataViewName = "";
            this.pmCheckBoxAutoScroll.PmId = "pmCheckBoxAutoScroll";
            this.pmCheckBoxAutoScroll.PmRowsOffset = 0;
            this.pmCheckBoxAutoScroll.ReadOnly = false;
            this.pmCheckBoxAutoScroll.SelectedBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutoScroll.SelectedForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutoScroll.Size = new System.Drawing.Size(264, 24);
            this.pmCheckBoxAutoScroll.TabIndex = 1;
            // 
            // LogListView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pmListViewLog);
            this.Controls.Add(this.flowLayoutPanelStatus);
            this.Name = "LogListView";
            this.Size = new System.Drawing.Size(808, 432);
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            this.flowLayoutPanelStatus.ResumeLayout(false);
            this.flowLayoutPanelStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxAutoScroll)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		private System.Windows.Forms.Label labelStatusLineInfo;
		private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelStatus;
		private de.dordato.pm.winforms.PmCheckBox pmCheckBoxAutoScroll;
		#endregion

		#endregion
	}
}
