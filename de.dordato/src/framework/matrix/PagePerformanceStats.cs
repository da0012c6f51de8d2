/*
 * Shows a live table of the application-wide statistical values, one row per id, filtered by a
 * regular expression typed into the filter edit and sorted by id. Activation reads the
 * function-key bindings from the navigation node, builds the list and starts a one-second timer,
 * and deactivation stops the timer. Each tick either rebuilds the rows, when the set of matching
 * ids has changed, or writes count, sum, mean, min, max and standard deviation into the existing
 * rows. Keys and the two buttons move the selection, clear the filter, clear all values or return
 * to the parent page.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.ComponentModel;

using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.util;
using de.dordato.winforms;
//-----------------------------------------------------------------------------

namespace de.dordato.framework.matrix
{
  /// <summary>
  /// Zusammenfassung für PagePerformanceStats.
  /// </summary>
  [System.ComponentModel.ToolboxItem(false)]
	public class PagePerformanceStats : Page
	{
    private System.Windows.Forms.Panel panelButtons;
    protected de.dordato.pm.winforms.PmListView pmListView;
    private System.Windows.Forms.ColumnHeader columnHeaderId;
    private System.Windows.Forms.ColumnHeader columnHeaderCount;
    private System.Windows.Forms.ColumnHeader columnHeaderMeanValue;
    private System.Windows.Forms.ColumnHeader columnHeaderMin;
    private System.Windows.Forms.ColumnHeader columnHeaderMax;
    private System.Windows.Forms.Timer timerRefresh;
    private System.Windows.Forms.ColumnHeader columnSum;
    private System.Windows.Forms.ColumnHeader columnHeaderStdDeviation;
    private System.Windows.Forms.Button buttonClearValues;
    private System.Windows.Forms.Button buttonClearFilter;
    protected de.dordato.pm.winforms.PmEdit pmEditStatId;
    private System.ComponentModel.IContainer components;

    /// <summary>
    /// These function-key bindings stay Keys.None until activation reads them from the navigation
    /// node's properties, and the key handler compares each pressed KeyData against them.
    /// </summary>
    private Keys keyOk = Keys.None;
    private Keys keyMoveUp = Keys.None;
    private Keys keyMoveDown = Keys.None;
    private Keys keyReset = Keys.None;
    private Keys keyClearFilter = Keys.None;
//-----------------------------------------------------------------------------

    public PagePerformanceStats()
		{
			// Erforderlich für die Windows Form-Designerunterstützung
			InitializeComponent();
		}
//-----------------------------------------------------------------------------

		/// <summary> 
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The refresh timer was created with this components container, so disposing the
			// container also releases the timer.
			if( disposing )
			{
				if (components != null) 
				{
          components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
//-----------------------------------------------------------------------------

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung.
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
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
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditStatId)).BeginInit();
      this.SuspendLayout();
      // 
      // navigationHelper
      // 
      this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
      this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
      this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
      this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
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
      this.winFormTranslator.SetTranslate(this.pmListView, true);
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
      this.winFormTranslator.SetTranslate(this.buttonClearValues, true);
      this.buttonClearValues.Click += new System.EventHandler(this.buttonClearValues_Click);
      // 
      // buttonClearFilter
      // 
      this.buttonClearFilter.Location = new System.Drawing.Point(320, 4);
      this.buttonClearFilter.Name = "buttonClearFilter";
      this.buttonClearFilter.Size = new System.Drawing.Size(154, 22);
      this.buttonClearFilter.TabIndex = 4;
      this.buttonClearFilter.Text = "Filter löschen";
      this.winFormTranslator.SetTranslate(this.buttonClearFilter, true);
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
      this.pmEditStatId.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditStatId.TabIndex = 5;
      // 
      // PagePerformanceStats
      // 
      this.Controls.Add(this.pmEditStatId);
      this.Controls.Add(this.buttonClearFilter);
      this.Controls.Add(this.buttonClearValues);
      this.Controls.Add(this.panelButtons);
      this.Controls.Add(this.pmListView);
      this.Name = "PagePerformanceStats";
      this.Size = new System.Drawing.Size(640, 384);
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditStatId)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

    /// <summary>
    /// Regex.IsMatch searches for the pattern anywhere in the id, so the filter "Refresh" keeps
    /// "PagePmItemList.RefreshList", and an empty filter keeps every non-null id. The result is
    /// sorted with the default string comparer, so positions stay stable from tick to tick, which
    /// timerRefresh_Tick relies on when it compares ids index by index.
    /// </summary>
    private string[] GetFilteredAndSortedStatIds()
    {
      ArrayList filteredAndSortedIds = new ArrayList();
      
      string filter = pmEditStatId.GetValue(0);
      try
      {
        foreach (string id in MF.Services.StatisticalValues.Keys)
        {
          if (id != null && System.Text.RegularExpressions.Regex.IsMatch(id, filter))
          {
            filteredAndSortedIds.Add(id);
          }
        }
      }
      catch (ArgumentException)
      {
        // An incomplete or invalid filter matches no id.
        filteredAndSortedIds.Clear();
      }
      string[] res = new string[filteredAndSortedIds.Count];
      filteredAndSortedIds.CopyTo(res);
      System.Array.Sort<string>(res);
      return res;
    }

    /// <summary>
    /// Rebuilds the rows from scratch. Each row carries the id as its text, empty value cells that
    /// a later timer tick fills, and the statistic object in Tag.
    /// </summary>
    private void RefreshList()
    {
      pmListView.Items.Clear();
      string[] statIds = GetFilteredAndSortedStatIds();

      foreach (string statId in statIds)
      {
        StatisticalValue statistic = MF.Services.StatisticalValues[statId];
        
        ListViewItem lvi = new ListViewItem(new string[] { statId, "", "", "", "", "", "", "" });
        lvi.Tag = statistic;
        
        pmListView.Items.Add(lvi);
      }
      if (pmListView.Items.Count > 0)
      {
        pmListView.Items[0].Selected = true;
        pmListView.Items[0].Focused = true;
      }
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_Connected(object sender, EventArgs e)
    {
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_Activated(object sender, System.EventArgs e)
    {
      // A failure while reading the bindings goes to the central exception handler and activation
      // continues, so any key not yet assigned keeps its earlier value.
      try
      {
        NavNode nn = navigationHelper.NavNode;

        keyOk = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyOk"));
        keyMoveUp = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyMoveUp"));
        keyMoveDown = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyMoveDown"));
        keyReset = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyReset"));
        keyClearFilter = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyClearFilter"));
      }
      catch (System.Exception ex)
      {
        MF.Services.HandleException(ex);
      }

      // The panel spans x 312 to 640 and y 0 to 30 and so covers both clear buttons. Bringing it
      // to the front hides them when task buttons serve as function keys, and sending it back
      // shows them.
      if (MF.Services.UseTaskButtonsAsFKeys == true)
      {
        panelButtons.BringToFront();
      }
      else
      {
        panelButtons.SendToBack();
      }
      // The list is built once here, and from then on the timer keeps it current at 1000 ms
      // intervals.
      RefreshList();
      timerRefresh.Enabled = true;
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_DeActivated(object sender, System.EventArgs e)
    {
      // With the timer stopped, no refresh or rebuild runs while the page is inactive.
      timerRefresh.Enabled = false;
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
    {
      // The selection starts from the current row, or row 0, and moves one step within the list
      // bounds. For example, with five rows and row 4 selected, MoveDown keeps row 4.
      int selIdx = 0;
      if (pmListView.SelectedItems.Count > 0) selIdx = pmListView.SelectedItems[0].Index;
      if (e.KeyData == keyMoveUp)
      {
        if (selIdx > 0) selIdx--;
      }
      else if (e.KeyData == keyMoveDown)
      {
        if (selIdx < pmListView.Items.Count - 1) selIdx++;
      }
      else if (e.KeyData == keyReset)
      {
        // Neither clearing the values nor clearing the filter rebuilds the list in this handler.
        // The next timer tick compares the ids and rebuilds the list if they differ.
        MF.Services.StatisticalValues.Clear();
      }
      else if (e.KeyData == keyClearFilter)
      {
        pmEditStatId.SetValue(0, "");
      }

      // The selection is reapplied after every key, bound or not, and only when rows exist, so
      // selIdx is always a valid index here.
      if (pmListView.Items.Count > 0)
      {
        pmListView.Items[selIdx].EnsureVisible();
        pmListView.Items[selIdx].Selected = true;
        pmListView.Items[selIdx].Focused = true;
      }

      // OK is checked after the selection update, so the page is left with that selection already
      // applied.
      if (e.KeyData == keyOk)
      {
        MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
      }

    }
    //-----------------------------------------------------------------------------

    private void pmListView_ItemActivate(object sender, EventArgs e)
    {
      if (pmListView.SelectedItems.Count > 0) 
      {
        string statId = pmListView.SelectedItems[0].Text;
        // The id is escaped before it becomes the filter, so characters such as '.' match
        // literally. Because matching searches within the id, "A.B" still also keeps "A.B.C".
        string statIdEscaped = System.Text.RegularExpressions.Regex.Escape(statId);
        pmEditStatId.SetValue(0, statIdEscaped);
      }
    }
    //-----------------------------------------------------------------------------

    private void timerRefresh_Tick(object sender, EventArgs e)
    {
      StatisticalValues statistics = MF.Services.StatisticalValues;

      string[] statIds = GetFilteredAndSortedStatIds();
      // A different count or a different id at any position means ids were added, cleared or
      // filtered out. The list is rebuilt, and this tick writes no values, so they appear one
      // second later.
      bool idsChanged = statIds.Length != pmListView.Items.Count;
      // The loop stops at the first mismatch. Both sides are sorted, so a position-by-position
      // check is enough.
      for (int i = 0; !idsChanged && i < statIds.Length; i++)
      {
        idsChanged = statIds[i] != pmListView.Items[i].Text;
      }
      if (idsChanged)
      {
        this.RefreshList();
        return;
      }

      // itemText[i] belongs in SubItems[i + 1], because sub-item 0 is the id column. The same
      // buffer is reused for every row.
      string[] itemText = new string[6];
      foreach (ListViewItem lvi in pmListView.Items) 
      {
        string statistxId = lvi.Text;
        StatisticalValue statistic = statistics[statistxId];  
      
        itemText[0] = statistic.Count.ToString();
        itemText[1] = statistic.Sum.ToString();
        // The format "0.00" shows two decimals, so for example 2.5 appears as "2.50". Count and
        // sum use their default formatting.
        itemText[2] = statistic.MeanValue.ToString("0.00");
        itemText[3] = statistic.Min.ToString("0.00");
        itemText[4] = statistic.Max.ToString("0.00");
        itemText[5] = statistic.StdDeviation.ToString("0.00");

        for (int i=0; i<itemText.Length; i++)
        {
          // A cell is written only when its text differs, so cells whose values did not change are
          // left untouched between ticks.
          if (itemText[i] != lvi.SubItems[i+1].Text) 
          {
            lvi.SubItems[i + 1].Text = itemText[i];
          }
        }
      }
    }

    private void pmEditStatId_PmValueChange(object sender, PmDataEventArgs e)
    {
      RefreshList();
    }

    private void buttonClearFilter_Click(object sender, EventArgs e)
    {
      // This has the same effect as the clear-filter key. The list follows on the next timer tick.
      pmEditStatId.SetValue(0, "");
    }

    private void buttonClearValues_Click(object sender, EventArgs e)
    {
      // This has the same effect as the reset key. The list follows on the next timer tick.
      MF.Services.StatisticalValues.Clear();
    }

  }
}
