/*
 * Shows live performance statistics from the shared MF.Services.StatisticalValues collection in a
 * list view, one row per statistic whose name matches a regular expression typed into
 * pmEditStatId. OnActivated builds the rows and starts a one-second timer, and OnDeActivated stops
 * it, so values refresh only while the view is active. Each tick recomputes the filtered, sorted
 * name list. If that list differs from the rows on screen, the rows are rebuilt; otherwise the
 * count, sum, mean, min, max and standard deviation cells are rewritten in place. Activating a row
 * narrows the filter to that one name, and the two buttons clear the filter text or the collected
 * values.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.tl.winforms;
using de.dordato.util;
using de.dordato.winforms;


namespace de.dordato.framework.matrix {

  public class UctlPerformanceStats : System.Windows.Forms.UserControl {

    private System.Windows.Forms.Panel panelButtons;
    protected de.dordato.pm.winforms.PmListView pmListView;
    private System.Windows.Forms.ColumnHeader columnHeaderId;
    private System.Windows.Forms.ColumnHeader columnHeaderCount;
    private System.Windows.Forms.ColumnHeader columnHeaderMeanValue;
    private System.Windows.Forms.ColumnHeader columnHeaderMin;
    private System.Windows.Forms.ColumnHeader columnHeaderMax;
    /// <summary>
    /// Drives the periodic value refresh with the 1000 ms interval set in InitializeComponent; it
    /// is enabled only between OnActivated and OnDeActivated.
    /// </summary>
    private System.Windows.Forms.Timer timerRefresh;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ColumnHeader columnSum;
    private System.Windows.Forms.ColumnHeader columnHeaderStdDeviation;
    private System.Windows.Forms.Button buttonClearValues;
    private System.Windows.Forms.Button buttonClearFilter;
    /// <summary>
    /// Holds the filter pattern as value 0 under the id System.PerformanceStats.SelectedStatId;
    /// GetFilteredAndSortedStatIds reads it on every refresh.
    /// </summary>
    protected de.dordato.pm.winforms.PmEdit pmEditStatId;
    private de.dordato.tl.winforms.WinFormTranslator winFormTranslator1;
    private de.dordato.winforms.FlexResize flexResize1;

    public UctlPerformanceStats() {

      InitializeComponent();
    }

    /// <summary>
    /// Disposing components also releases the timer, the resize helper and the translator, because
    /// InitializeComponent created them with that container.
    /// </summary>
    protected override void Dispose (bool disposing) {
      if (disposing) {
        if (components != null) {
            components.Dispose();
          }
      }
      base.Dispose (disposing);
    }

    #region Vom Windows Form-Designer generierter Code
    private void InitializeComponent() {
      this.components = new System.ComponentModel.Container();
      this.pmListView = new de.dordato.pm.winforms.PmListView();
      this.columnHeaderId = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderCount = new System.Windows.Forms.ColumnHeader();
      this.columnSum = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderMeanValue = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderMin = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderMax = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderStdDeviation = new System.Windows.Forms.ColumnHeader();
      this.panelButtons = new System.Windows.Forms.Panel();
      this.timerRefresh = new System.Windows.Forms.Timer(this.components);
      this.buttonClearValues = new System.Windows.Forms.Button();
      this.buttonClearFilter = new System.Windows.Forms.Button();
      this.pmEditStatId = new de.dordato.pm.winforms.PmEdit();
      this.flexResize1 = new de.dordato.winforms.FlexResize(this.components);
      this.winFormTranslator1 = new de.dordato.tl.winforms.WinFormTranslator(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.pmEditStatId)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.flexResize1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator1)).BeginInit();
      this.SuspendLayout();
      // 
      // pmListView
      // 
      this.pmListView.AutoColumnConstraints = "30%";
      this.pmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderId,
            this.columnHeaderCount,
            this.columnSum,
            this.columnHeaderMeanValue,
            this.columnHeaderMin,
            this.columnHeaderMax,
            this.columnHeaderStdDeviation});
      this.pmListView.ForeColor = System.Drawing.Color.Black;
      this.pmListView.FullRowSelect = true;
      this.pmListView.GridLines = true;
      this.pmListView.HideSelection = false;
      this.pmListView.Location = new System.Drawing.Point(0, 32);
      this.pmListView.MultiSelect = false;
      this.pmListView.Name = "pmListView";
      this.pmListView.Size = new System.Drawing.Size(640, 352);
      this.pmListView.TabIndex = 0;
      this.winFormTranslator1.SetTranslate(this.pmListView, true);
      this.pmListView.UseCompatibleStateImageBehavior = false;
      this.pmListView.View = System.Windows.Forms.View.Details;
      this.pmListView.ItemActivate += new System.EventHandler(this.pmListView_ItemActivate);
      // 
      // columnHeaderId
      // 
      this.columnHeaderId.Text = "ID";
      this.columnHeaderId.Width = 190;
      // 
      // columnHeaderCount
      // 
      this.columnHeaderCount.Text = "Anzahl";
      this.columnHeaderCount.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.columnHeaderCount.Width = 74;
      // 
      // columnSum
      // 
      this.columnSum.Text = "Summe";
      this.columnSum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.columnSum.Width = 74;
      // 
      // columnHeaderMeanValue
      // 
      this.columnHeaderMeanValue.Text = "Durschnitt";
      this.columnHeaderMeanValue.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.columnHeaderMeanValue.Width = 75;
      // 
      // columnHeaderMin
      // 
      this.columnHeaderMin.Text = "Min.";
      this.columnHeaderMin.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.columnHeaderMin.Width = 74;
      // 
      // columnHeaderMax
      // 
      this.columnHeaderMax.Text = "Max.";
      this.columnHeaderMax.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.columnHeaderMax.Width = 74;
      // 
      // columnHeaderStdDeviation
      // 
      this.columnHeaderStdDeviation.Text = "Std-Abw.";
      this.columnHeaderStdDeviation.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
      this.columnHeaderStdDeviation.Width = 75;
      // 
      // panelButtons
      // 
      this.panelButtons.Location = new System.Drawing.Point(312, 0);
      this.panelButtons.Name = "panelButtons";
      this.panelButtons.Size = new System.Drawing.Size(328, 30);
      this.panelButtons.TabIndex = 1;
      // 
      // timerRefresh
      // 
      this.timerRefresh.Interval = 1000;
      this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
      // 
      // buttonClearValues
      // 
      this.buttonClearValues.Location = new System.Drawing.Point(482, 4);
      this.buttonClearValues.Name = "buttonClearValues";
      this.buttonClearValues.Size = new System.Drawing.Size(154, 22);
      this.buttonClearValues.TabIndex = 3;
      this.buttonClearValues.Text = "Werte löschen";
      this.winFormTranslator1.SetTranslate(this.buttonClearValues, true);
      this.buttonClearValues.Click += new System.EventHandler(this.buttonClearValues_Click);
      // 
      // buttonClearFilter
      // 
      this.buttonClearFilter.Location = new System.Drawing.Point(320, 4);
      this.buttonClearFilter.Name = "buttonClearFilter";
      this.buttonClearFilter.Size = new System.Drawing.Size(154, 22);
      this.buttonClearFilter.TabIndex = 4;
      this.buttonClearFilter.Text = "Filter löschen";
      this.winFormTranslator1.SetTranslate(this.buttonClearFilter, true);
      this.buttonClearFilter.Click += new System.EventHandler(this.buttonClearFilter_Click);
      // 
      // pmEditStatId
      // 
      this.pmEditStatId.Location = new System.Drawing.Point(4, 4);
      this.pmEditStatId.Name = "pmEditStatId";
      this.pmEditStatId.NavGroupId = "";
      this.pmEditStatId.NavOperator = null;
      this.pmEditStatId.PmAttributes = "DataType=String;Label=Filter (regular Expression);";
      this.pmEditStatId.PmDataViewName = "";
      this.pmEditStatId.PmId = "System.PerformanceStats.SelectedStatId";
      this.pmEditStatId.PmMiniTouchKeyboardActive = false;
      this.pmEditStatId.PmRowsOffset = 0;
      this.pmEditStatId.ReadOnly = false;
      this.pmEditStatId.Size = new System.Drawing.Size(308, 22);
      this.pmEditStatId.TabIndex = 5;
      // 
      // flexResize1
      // 
      this.flexResize1.ParentForm = this;
      // 
      // winFormTranslator1
      // 
      this.winFormTranslator1.ParentForm = this;
      this.winFormTranslator1.TranslateServiceName = "MatrixGeneral";
      // 
      // UctlPerformanceStats
      // 
      this.Controls.Add(this.pmEditStatId);
      this.Controls.Add(this.buttonClearFilter);
      this.Controls.Add(this.buttonClearValues);
      this.Controls.Add(this.panelButtons);
      this.Controls.Add(this.pmListView);
      this.Name = "UctlPerformanceStats";
      this.Size = new System.Drawing.Size(640, 384);
      ((System.ComponentModel.ISupportInitialize)(this.pmEditStatId)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.flexResize1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator1)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// Returns the keys of the statistics collection that the current pattern matches, sorted with
    /// the default string comparer. An invalid pattern yields an empty array, so the list shows no
    /// rows. A null pattern lands in the same catch because ArgumentNullException derives from
    /// ArgumentException. IsMatch is unanchored, so the pattern Load matches both Cpu.Load and
    /// Net.LoadAvg.
    /// </summary>
    string[] GetFilteredAndSortedStatIds() {
      string regEx = this.pmEditStatId.GetValue(0);
      Regex filter;
      try {
        filter = new Regex(regEx);
      } catch (ArgumentException) {
        return new string[0];
      }

      // get names before list access
      ArrayList nameList = new ArrayList();
      foreach (string name in MF.Services.StatisticalValues.Keys) {
        // Null keys are skipped because Regex.IsMatch throws on a null input.
        if (name == null) continue;
        if (filter.IsMatch(name)) {
          nameList.Add(name);
        }
      }
      string[] names = new string[nameList.Count];
      nameList.CopyTo(names);
      // The sorted order lets timerRefresh_Tick compare these names position by position with the
      // rows on screen.
      Array.Sort(names);

      return names;
    }

    /// <summary>
    /// Rebuilds every row from scratch, each with the name and empty value cells. The next tick
    /// finds the names unchanged and fills those cells. Tag keeps the StatisticalValue, though the
    /// tick looks values up again by name.
    /// </summary>
    void RefreshList() {
      this.pmListView.Items.Clear();

      string[] names = GetFilteredAndSortedStatIds();

      foreach (string name in names) {

        // get actual value
        StatisticalValue sv = MF.Services.StatisticalValues[name];

        ListViewItem item = new ListViewItem(new string[] { name, "", "", "", "", "", "", "" });
        item.Tag = sv;
        pmListView.Items.Add(item);
      }
      // With at least one row, the first is selected and focused; with no matches the list stays
      // empty and unselected.
      if (this.pmListView.Items.Count > 0) {
        this.pmListView.Items[0].Selected = true;
        this.pmListView.Items[0].Focused = true;
      }
    }

    public void OnConnected() {
    }

    /// <summary>
    /// Fills the rows at once rather than after the first interval, then starts the periodic
    /// refresh.
    /// </summary>
    public void OnActivated() {
      this.RefreshList();
      timerRefresh.Enabled = true;
    }

    public void OnDeActivated() {
      timerRefresh.Enabled = false;
    }

    /// <summary>
    /// Replaces the filter with the activated row's name passed through Regex.Escape, so dots and
    /// other metacharacters match literally; for example, Cpu.Load becomes Cpu\.Load. The match
    /// stays unanchored, so longer names containing that text are still shown.
    /// </summary>
    private void pmListView_ItemActivate (object sender, System.EventArgs e) {
      if (this.pmListView.SelectedItems.Count > 0) {
        string id = this.pmListView.SelectedItems[0].Text;
        string label = Regex.Escape(id);
        this.pmEditStatId.SetValue(0, label);
      }
    }

    private void timerRefresh_Tick (object sender, System.EventArgs e) {
      StatisticalValues svs = MF.Services.StatisticalValues;

      string[] names = this.GetFilteredAndSortedStatIds();
      // The change check compares the row count and the names; if both are equal the existing rows
      // are updated in place.
      bool changed = names.Length != this.pmListView.Items.Count;
      // Both sides are sorted the same way, so a position-wise comparison catches any added,
      // removed or renamed entry; names A,C against rows A,B flag a change at index 1.
      for (int i = 0; !changed && i < names.Length; ++i) {
        changed = names[i] != this.pmListView.Items[i].Text;
      }
      if (changed) {
        // reload list
        this.RefreshList();
        return;
      }

      // refresh values
      string[] newValues = new string[6];
      foreach (ListViewItem item in pmListView.Items) {
        string name = item.Text;

        // get actual value
        StatisticalValue sv = svs[name];

        // Slots 0 to 5 map to sub-items 1 to 6, since sub-item 0 holds the name. The floating
        // values use format 0.00, so a mean of 2.5 shows as 2.50, with the decimal separator of
        // the current culture.
        newValues[0] = sv.Count.ToString();
        newValues[1] = sv.Sum.ToString();
        newValues[2] = sv.MeanValue.ToString("0.00");
        newValues[3] = sv.Min.ToString("0.00");
        newValues[4] = sv.Max.ToString("0.00");
        newValues[5] = sv.StdDeviation.ToString("0.00");

        for (int i = 0; i < newValues.Length; ++i) {
          // Only cells whose text differs are written, leaving unchanged cells untouched.
          if (newValues[i] != item.SubItems[i+1].Text) {
            item.SubItems[i+1].Text = newValues[i];
          }
        }
      }
    }

    private void pmEditStatId_PmValueChange (object sender, PmDataEventArgs e) {
      this.RefreshList();
    }

    private void buttonClearFilter_Click (object sender, EventArgs e) {
      // As a regex, an empty pattern matches every non-null name, so all statistics are listed
      // again at the next refresh.
      this.pmEditStatId.SetValue(0, "");
    }

    private void buttonClearValues_Click (object sender, EventArgs e) {
      // Acts on the shared collection itself, not just this view; the next tick rebuilds the rows
      // if the set of keys then differs.
      MF.Services.StatisticalValues.Clear();
    }
  }
}
