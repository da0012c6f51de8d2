/*
 * Lists every performance monitor held by the PerformanceMonitors singleton, each followed by one
 * row per counter, and lets the user start or stop the selected monitor. While the page is active,
 * a one-second timer rebuilds the whole list from scratch; deactivation turns the timer off.
 * Monitor rows carry their PerformanceMonitor in Tag, and the Start and Stop handlers and
 * EnableControls read it from the selected row. The selected row index is kept in a field so that
 * each rebuild can select the same position again.
 */
using System;

namespace de.dordato.framework.matrix
{
/// <summary>
   /// Performance monitor diagnostic.
   /// </summary>
   public class UctlPerformanceMonitorDiag : de.dordato.framework.matrix.SubPage
   {
      private System.Windows.Forms.ListView listView_Diag;
      private System.Windows.Forms.ColumnHeader columnHeader_Name;
      private System.Windows.Forms.ColumnHeader columnHeader_Category;
      private System.Windows.Forms.ColumnHeader columnHeader_Counter;
      private System.Windows.Forms.ColumnHeader columnHeader_Instance;
      private System.Windows.Forms.ColumnHeader columnHeader_State;
      private System.Windows.Forms.ColumnHeader columnHeader_StoredValues;
      private System.Windows.Forms.ColumnHeader columnHeader_CurrentValue;
      /// <summary>
      /// Created into components with a 1000 ms interval; its Tick event rebuilds the list.
      /// </summary>
      private System.Windows.Forms.Timer       timer;
      private System.Windows.Forms.ColumnHeader columnHeader_Time;
      private System.Windows.Forms.ColumnHeader columnHeader_StartCnt;
      private de.dordato.winforms.FlexButton flexButton_Stop;
      private de.dordato.winforms.FlexButton flexButton_Start;
      private System.Windows.Forms.ColumnHeader columnHeader_ID;
      private System.ComponentModel.IContainer components = null;
      /// <summary>
      /// Row index of the last selection, or -1 when none is remembered; because it stores a
      /// position, the restored selection follows the row position, not the monitor.
      /// </summary>
      private int nLastSelecteItem = -1;

#region Component Designer generated code
      /// <summary>
      /// Constructor
      /// </summary>
      public UctlPerformanceMonitorDiag() 
      {
         // This call is required by the Windows.Forms Designer.
         InitializeComponent();
      }
      
      /// <summary>
      /// Dispose all ressources
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if( disposing )
         {
            // components holds the timer, so disposing it also disposes the timer.
            if ( components != null ) 
            {
               components.Dispose();
            }
         }
         base.Dispose( disposing );
      }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
         this.components = new System.ComponentModel.Container();
         this.listView_Diag = new System.Windows.Forms.ListView();
         this.columnHeader_Name = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_ID = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_Category = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_Counter = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_Instance = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_State = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_StartCnt = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_StoredValues = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_CurrentValue = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_Time = new System.Windows.Forms.ColumnHeader();
         this.timer = new System.Windows.Forms.Timer(this.components);
         this.flexButton_Stop = new de.dordato.winforms.FlexButton();
         this.flexButton_Start = new de.dordato.winforms.FlexButton();
         ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
         this.SuspendLayout();
         // 
         // navigationHelper
         // 
         this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
         this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
         this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
         // 
         // listView_Diag
         // 
         this.listView_Diag.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Name,
            this.columnHeader_ID,
            this.columnHeader_Category,
            this.columnHeader_Counter,
            this.columnHeader_Instance,
            this.columnHeader_State,
            this.columnHeader_StartCnt,
            this.columnHeader_StoredValues,
            this.columnHeader_CurrentValue,
            this.columnHeader_Time});
         this.listView_Diag.FullRowSelect = true;
         this.listView_Diag.GridLines = true;
         this.listView_Diag.HideSelection = false;
         this.listView_Diag.Location = new System.Drawing.Point(0, 0);
         this.listView_Diag.MultiSelect = false;
         this.listView_Diag.Name = "listView_Diag";
         this.listView_Diag.Size = new System.Drawing.Size(630, 320);
         this.listView_Diag.TabIndex = 0;
         this.winFormTranslator.SetTranslate(this.listView_Diag, true);
         this.listView_Diag.UseCompatibleStateImageBehavior = false;
         this.listView_Diag.View = System.Windows.Forms.View.Details;
         this.listView_Diag.SelectedIndexChanged += new System.EventHandler(this.listView_Diag_SelectedIndexChanged);
         // 
         // columnHeader_Name
         // 
         this.columnHeader_Name.Text = "Name";
         // 
         // columnHeader_ID
         // 
         this.columnHeader_ID.Text = "LI-ID";
         // 
         // columnHeader_Category
         // 
         this.columnHeader_Category.Text = "Kategorie";
         this.columnHeader_Category.Width = 117;
         // 
         // columnHeader_Counter
         // 
         this.columnHeader_Counter.Text = "Leistungsindikator";
         this.columnHeader_Counter.Width = 187;
         // 
         // columnHeader_Instance
         // 
         this.columnHeader_Instance.Text = "Instanz";
         this.columnHeader_Instance.Width = 73;
         // 
         // columnHeader_State
         // 
         this.columnHeader_State.Text = "Status";
         this.columnHeader_State.Width = 80;
         // 
         // columnHeader_StartCnt
         // 
         this.columnHeader_StartCnt.Text = "Starts";
         this.columnHeader_StartCnt.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
         // 
         // columnHeader_StoredValues
         // 
         this.columnHeader_StoredValues.Text = "Anz. Werte";
         this.columnHeader_StoredValues.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
         // 
         // columnHeader_CurrentValue
         // 
         this.columnHeader_CurrentValue.Text = "Akt. Wert";
         this.columnHeader_CurrentValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
         this.columnHeader_CurrentValue.Width = 80;
         // 
         // columnHeader_Time
         // 
         this.columnHeader_Time.Text = "Zeit";
         this.columnHeader_Time.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
         this.columnHeader_Time.Width = 90;
         // 
         // timer
         // 
         this.timer.Interval = 1000;
         this.timer.Tick += new System.EventHandler(this.timer_Tick);
         // 
         // flexButton_Stop
         // 
         this.flexButton_Stop.DisplaySubNavigationIcon = false;
         this.flexButton_Stop.Location = new System.Drawing.Point(508, 322);
         this.flexButton_Stop.Name = "flexButton_Stop";
         this.flexButton_Stop.Size = new System.Drawing.Size(120, 24);
         this.flexButton_Stop.TabIndex = 5;
         this.flexButton_Stop.Text = "Stop";
         this.winFormTranslator.SetTranslate(this.flexButton_Stop, true);
         this.flexButton_Stop.UseVisualStyleBackColor = true;
         this.flexButton_Stop.Click += new System.EventHandler(this.flexButton_Stop_Click);
         // 
         // flexButton_Start
         // 
         this.flexButton_Start.DisplaySubNavigationIcon = false;
         this.flexButton_Start.Location = new System.Drawing.Point(382, 322);
         this.flexButton_Start.Name = "flexButton_Start";
         this.flexButton_Start.Size = new System.Drawing.Size(120, 24);
         this.flexButton_Start.TabIndex = 4;
         this.flexButton_Start.Text = "Start";
         this.winFormTranslator.SetTranslate(this.flexButton_Start, true);
         this.flexButton_Start.UseVisualStyleBackColor = true;
         this.flexButton_Start.Click += new System.EventHandler(this.flexButton_Start_Click);
         // 
         // UctlPerformanceMonitorDiag
         // 
         this.Controls.Add(this.flexButton_Stop);
         this.Controls.Add(this.flexButton_Start);
         this.Controls.Add(this.listView_Diag);
         this.Name = "UctlPerformanceMonitorDiag";
         this.Size = new System.Drawing.Size(630, 350);
         ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
         this.ResumeLayout(false);

		}
#endregion

      /// <summary>
      /// Will be called when navigation helper is connected with window and all properties can be handled
      /// </summary>
      private void navigationHelper_Connected(object sender, System.EventArgs e)
      {
         // Only the font change has any effect; the design handler is empty.
         MF.Services.FontsChanged += new EventHandler(Services_FontsChanged);
         MF.Services.DesignChanged += new System.EventHandler(Services_DesignChanged);
      }

      /******************************************************************************
      * Will be called when visualisation page is opened
      ******************************************************************************/
      private void navigationHelper_Activated(object sender, System.EventArgs e)
      {
         // Buttons are set from the current selection at once, but the list is first rebuilt on
         // the first tick, up to a second later.
         EnableControls();
         timer.Enabled = true;
      }

      /******************************************************************************
      * Will be called when visualisation page is closed
      ******************************************************************************/
      private void navigationHelper_DeActivated(object sender, System.EventArgs e)
      {
         // Stops the periodic rebuilds while the page is not shown.
         timer.Enabled = false;
      }

      /******************************************************************************
      * Will be called when visualisation design is changed
      ******************************************************************************/
      private void Services_DesignChanged(object sender, System.EventArgs e)
      {
      }

      /******************************************************************************
      * Will be called when visualisation font is changed
      ******************************************************************************/
      private void Services_FontsChanged(object sender, System.EventArgs e)
      {
         // The diagnostic list uses the service's smaller text font.
         listView_Diag.Font = MF.Services.SmallerTextFont;
      }

      /******************************************************************************
      * Update LiseView
      ******************************************************************************/
      private void UpdateListView()
      {
         listView_Diag.SuspendLayout();
         // Every tick throws away all rows and recreates them from the current monitor state.
         listView_Diag.Items.Clear();

         // Each monitor row leaves the ID, category, counter, instance and current-value columns
         // empty and fills name, state, start count, stored values and time.
         foreach (de.dordato.util.PerformanceMonitor pm in de.dordato.util.PerformanceMonitors.Instance.PerformanceMonitorList)
         {
            // The same last record supplies the stored-value count here and each counter's value
            // below.
            de.dordato.util.PerformanceMonitorRecord lastRecord = pm.LastRecord;
            System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem(pm.PerformanceMonitorConfig.Name);
            lvi.SubItems.Add("");
            lvi.SubItems.Add(""); 
            lvi.SubItems.Add("");
            lvi.SubItems.Add("");
            lvi.SubItems.Add(pm.Running ? "Running" : "Stopped");
            lvi.SubItems.Add(pm.StartCnt.ToString()); 
            // Shows the record index plus one, e.g. an Index of 4 is shown as "5".
            lvi.SubItems.Add((lastRecord.Index + 1).ToString());
            lvi.SubItems.Add("");
            // Only the Hours, Minutes and Seconds parts are used, so whole days are dropped: 1 day
            // 2 h 3 min 4 s shows "02:03:04".
            string time = pm.RunningTime.Hours.ToString("00") + ":" + pm.RunningTime.Minutes.ToString("00") + ":" + pm.RunningTime.Seconds.ToString("00");
            lvi.SubItems.Add(time);
            // Only monitor rows get a Tag; counter rows have none, so selecting one disables both
            // buttons.
            lvi.Tag = pm;
            // Monitor rows get the body background color.
            lvi.BackColor = MF.Services.BodyBackgroundColor;
            listView_Diag.Items.Add(lvi);

            // Counter rows follow their monitor in the order of the sorted counter IDs.
            string[] counterIds = pm.GetSortedCounterIds();
            foreach (string counterId in counterIds)
            {
               de.dordato.util.PerformanceMonitorCounter performanceMonitorCounter = pm.GetPerformanceMonitorCounter(counterId);
               if (pm != null)
               {
                  // A counter row leaves the name, state, start and stored-value columns empty and
                  // fills ID, category, counter name, instance and current value; it adds no time
                  // column.
                  System.Windows.Forms.ListViewItem p_lvi = new System.Windows.Forms.ListViewItem("");
                  p_lvi.SubItems.Add(performanceMonitorCounter.CounterId);
                  p_lvi.SubItems.Add(performanceMonitorCounter.PerformanceCounter.CategoryName);
                  p_lvi.SubItems.Add(performanceMonitorCounter.PerformanceCounter.CounterName);
                  p_lvi.SubItems.Add(performanceMonitorCounter.PerformanceCounter.InstanceName);
                  p_lvi.SubItems.Add("");
                  p_lvi.SubItems.Add("");
                  p_lvi.SubItems.Add("");
                  // Formats with three decimals, e.g. 12.5 becomes "12.500", using the current
                  // culture's decimal separator.
                  p_lvi.SubItems.Add(string.Format("{0:F3}", lastRecord.GetCounterValue(counterId)));
                  listView_Diag.Items.Add(p_lvi);
               }
            }
         }
         if (listView_Diag.Items.Count > 0)
         {
            // Restores the remembered row if it is still in range; otherwise the first row is
            // selected.
            if (nLastSelecteItem > -1 && nLastSelecteItem < listView_Diag.Items.Count)
            {
               // Setting Selected raises SelectedIndexChanged, which stores the index again and
               // refreshes the buttons.
               listView_Diag.Items[nLastSelecteItem].Selected = true;
            }
            else
            {
               listView_Diag.Items[0].Selected = true;
            }
         }
         else
         {
            // With no rows there is nothing to restore, so the memory is reset.
            nLastSelecteItem = -1;
         }
         
         // Resumes the layout that was suspended at the start of the rebuild.
         listView_Diag.ResumeLayout();
      }

      /******************************************************************************
      * Will be called when timer is run out
      ******************************************************************************/
      private void timer_Tick(object sender, System.EventArgs e)
      {
         UpdateListView();
      }

      /******************************************************************************
      * Enables Start/Stop buttons
      ******************************************************************************/
      private void EnableControls()
      {
         // Start is enabled only for a stopped monitor and Stop only for a running one; with no
         // selection, or with a counter row selected, both are disabled.
         if (listView_Diag.SelectedIndices.Count > 0)
         {
            de.dordato.util.PerformanceMonitor pm = listView_Diag.SelectedItems[0].Tag as de.dordato.util.PerformanceMonitor;
            if (pm != null)
            {
               if (pm.Running)
               {
                  flexButton_Start.Enabled = false;
                  flexButton_Stop.Enabled = true;
               }
               else
               {
                  flexButton_Start.Enabled = true;
                  flexButton_Stop.Enabled = false;
               }
            }
            else
            {
               flexButton_Start.Enabled = false;
               flexButton_Stop.Enabled = false;
            }
         }
         else
         {
            flexButton_Start.Enabled = false;
            flexButton_Stop.Enabled = false;
         }
      }

      /******************************************************************************
      * Will be called when selectec item is changed
      ******************************************************************************/
      private void listView_Diag_SelectedIndexChanged(object sender, System.EventArgs e)
      {
         // When nothing is selected, the remembered index is kept, so a later rebuild can still
         // restore it.
         if (listView_Diag.SelectedIndices.Count > 0)
         {
            nLastSelecteItem = listView_Diag.SelectedIndices[0];
         }
         // The buttons are recomputed after every selection change, including a loss of selection.
         EnableControls();
      }

      /******************************************************************************
      * Will be called when the Stop button is pressed
      ******************************************************************************/
      private void flexButton_Stop_Click(object sender, System.EventArgs e)
      {
         if (listView_Diag.SelectedIndices.Count > 0)
         {
            de.dordato.util.PerformanceMonitor pm = listView_Diag.SelectedItems[0].Tag as de.dordato.util.PerformanceMonitor;
            if (pm != null)
            {
               // Stop is called only on a running monitor, so a second click has no effect.
               if (pm.Running)
               {
                  pm.Stop();
               }
            }
         }
         // The button states change at once, but the row's status text updates only on the next
         // timer tick.
         EnableControls();
      }

      /******************************************************************************
      * Will be called when the Start button is pressed
      ******************************************************************************/
      private void flexButton_Start_Click(object sender, System.EventArgs e)
      {
         if (listView_Diag.SelectedIndices.Count > 0)
         {
            de.dordato.util.PerformanceMonitor pm = listView_Diag.SelectedItems[0].Tag as de.dordato.util.PerformanceMonitor;
            if (pm != null)
            {
               // Start is called only on a stopped monitor; the start count and status appear
               // after the next rebuild.
               if (pm.Running == false)
               {
                  pm.Start();
               }
            }
         }
         EnableControls();
      }
   }
}
