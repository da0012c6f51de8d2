/*
 * Diagnostics page listing the current process's threads with id, priority, processor time and
 * start time. Reset stores each thread's current processor time by id, and later refreshes
 * subtract that baseline, so the time shown counts from the last reset. The list is rebuilt
 * whenever the page is activated and when Refresh or Reset is clicked.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

using de.dordato.winforms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
				[ToolboxItem(false)]
				public class PageThreadDiag : Page
				{
								protected PmListView pmListView;
        private System.Windows.Forms.ColumnHeader columnHeaderId;
        private System.Windows.Forms.ColumnHeader columnHeaderPriority;
        private System.Windows.Forms.ColumnHeader columnHeaderStartTime;
        private System.Windows.Forms.ColumnHeader columnHeaderTotalTime;
        private de.dordato.winforms.FlexButton flexButtonReset;
        private de.dordato.winforms.FlexButton flexButtonRefresh;

								private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Maps thread id to processor-time ticks at the last reset; a thread never reset has no
        /// entry and uses a baseline of 0.
        /// </summary>
        private Dictionary<int, long> processThreadIds2ResetTimes = new Dictionary<int, long>();

        public PageThreadDiag()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Column order Id, Priority, TotalTime, StartTime matches the order of the values each row
        /// gets in RefreshData.
        /// </summary>
        private void InitializeComponent()
        {
            this.pmListView = new de.dordato.pm.winforms.PmListView();
            this.columnHeaderId = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderPriority = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderTotalTime = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderStartTime = new System.Windows.Forms.ColumnHeader();
            this.flexButtonReset = new de.dordato.winforms.FlexButton();
            this.flexButtonRefresh = new de.dordato.winforms.FlexButton();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.Connected += this.navigationHelper_Connected;
            this.navigationHelper.Activated += navigationHelper_Activated;
            this.navigationHelper.DeActivated += navigationHelper_DeActivated;
            // 
            // pmListView
            // 
            this.pmListView.AutoColumnConstraints = "10%;";
            this.pmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderId,
            this.columnHeaderPriority,
            this.columnHeaderTotalTime,
            this.columnHeaderStartTime});
            this.pmListView.ForeColor = System.Drawing.Color.Black;
            this.pmListView.FullRowSelect = true;
            this.pmListView.GridLines = true;
            this.pmListView.HideSelection = false;
            this.pmListView.Location = new System.Drawing.Point(0, 40);
            this.pmListView.MultiSelect = false;
            this.pmListView.Name = "pmListView";
            this.pmListView.Size = new System.Drawing.Size(640, 344);
            this.pmListView.TabIndex = 0;
            this.winFormTranslator.SetTranslate(this.pmListView, true);
            this.pmListView.UseCompatibleStateImageBehavior = false;
            this.pmListView.View = System.Windows.Forms.View.Details;
            // 
            // columnHeaderId
            // 
            this.columnHeaderId.Text = "ID";
            this.columnHeaderId.Width = 63;
            // 
            // columnHeaderPriority
            // 
            this.columnHeaderPriority.Text = "Priorität";
            this.columnHeaderPriority.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderPriority.Width = 191;
            // 
            // columnHeaderTotalTime
            // 
            this.columnHeaderTotalTime.Text = "Prozessorzeit";
            this.columnHeaderTotalTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderTotalTime.Width = 191;
            // 
            // columnHeaderStartTime
            // 
            this.columnHeaderStartTime.Text = "Startzeitpunkt";
            this.columnHeaderStartTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.columnHeaderStartTime.Width = 191;
            // 
            // flexButtonReset
            // 
            this.flexButtonReset.DisplaySubNavigationIcon = false;
            this.flexButtonReset.Location = new System.Drawing.Point(391, 3);
            this.flexButtonReset.Name = "flexButtonReset";
            this.flexButtonReset.Size = new System.Drawing.Size(120, 31);
            this.flexButtonReset.TabIndex = 1;
            this.flexButtonReset.Text = "Zurücksetzen";
            this.winFormTranslator.SetTranslate(this.flexButtonReset, true);
            this.flexButtonReset.UseVisualStyleBackColor = true;
            this.flexButtonReset.Click += new System.EventHandler(this.flexButtonReset_Click);
            // 
            // flexButtonRefresh
            // 
            this.flexButtonRefresh.DisplaySubNavigationIcon = false;
            this.flexButtonRefresh.Location = new System.Drawing.Point(517, 3);
            this.flexButtonRefresh.Name = "flexButtonRefresh";
            this.flexButtonRefresh.Size = new System.Drawing.Size(120, 31);
            this.flexButtonRefresh.TabIndex = 1;
            this.flexButtonRefresh.Text = "Aktualisieren";
            this.winFormTranslator.SetTranslate(this.flexButtonRefresh, true);
            this.flexButtonRefresh.UseVisualStyleBackColor = true;
            this.flexButtonRefresh.Click += new System.EventHandler(this.flexButtonRefresh_Click);
            // 
            // PageThreadDiag
            // 
            this.Controls.Add(this.flexButtonRefresh);
            this.Controls.Add(this.flexButtonReset);
            this.Controls.Add(this.pmListView);
            this.Name = "PageThreadDiag";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.ResumeLayout(false);

        }

        private void navigationHelper_Connected(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Rebuilding on activation keeps the list current each time the page is shown.
        /// </summary>
        private void navigationHelper_Activated(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void navigationHelper_DeActivated(object sender, EventArgs e)
        {

        }
        private void RefreshData()
        {
         	
            // Copies the thread collection into a snapshot before the list is rebuilt.
            ArrayList processThreadsCollection = new ArrayList(Process.GetCurrentProcess().Threads);
            // BeginUpdate and EndUpdate suppress redrawing while all rows are replaced.
            pmListView.BeginUpdate();
            pmListView.Items.Clear();
            foreach (ProcessThread processThread in processThreadsCollection)
            {
                // Any exception while reading a thread skips only that thread's row.
                try
                {
                    long resetTime = 0L;
                    // TryGetValue leaves resetTime at 0 when the thread has no baseline.
                    processThreadIds2ResetTimes.TryGetValue(processThread.Id, out resetTime);
                    long usageTime = processThread.TotalProcessorTime.Ticks - resetTime;
                 
 
                    // Ticks are 100 nanoseconds, so multiplying by 0.0001 gives milliseconds:
                    // 1,234,567 ticks show as 123.4567.
                    float totalTimeMS = 0.0001f * usageTime;
                    ListViewItem item = new ListViewItem(
                    new string[] { processThread.Id.ToString(),
                        processThread.PriorityLevel.ToString(),
                        totalTimeMS.ToString("0.0000"),
                        processThread.StartTime.ToString()
                });
                    pmListView.Items.Add(item);
                }
                catch
                {
                }
            }
            pmListView.EndUpdate();
        }

        private void flexButtonReset_Click(object sender, EventArgs e)
        {
            ArrayList processThreadsCollection = new ArrayList(Process.GetCurrentProcess().Threads);
            foreach (ProcessThread processThread in processThreadsCollection)
            {
                try
                {
                    // Overwrites any earlier baseline for the same id.
                    processThreadIds2ResetTimes[processThread.Id] = processThread.TotalProcessorTime.Ticks;
                }
                catch
                {
                }
            }
            // Refreshes at once, so each thread's time shows from the new baseline.
            RefreshData();
        }

        private void flexButtonRefresh_Click(object sender, EventArgs e)
        {
            RefreshData();
        }
    }
}
