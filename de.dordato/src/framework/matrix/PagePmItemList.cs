/*
 * Lists the data items of the setup data view in a table of id, category, default value and
 * current value, filtered by a category chosen from a dropdown and by literal id text. Activation
 * caches all data items, fills the category choices with a leading "<all>" entry, reads the
 * function-key bindings and triggers a delayed callback whose Elapsed handler rebuilds the table.
 * Data events from the data group trigger the same callback. Deactivation drops the cache, after
 * which rebuilds do nothing. Activation and rebuild times are added to the shared statistical
 * values, which the performance page lists.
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

namespace de.dordato.framework.matrix
{
  /// <summary>
  /// Zusammenfassung für PmItemList.
  /// </summary>
  [System.ComponentModel.ToolboxItem(false)]
	public class PagePmItemList : Page
	{
    /// <summary>
    /// BeginInit sets initializing, and EndInit clears it and calls PerformInit. PerformInit marks
    /// the page initialized only while initializing is false, and the services' Initialized event,
    /// subscribed on Load, calls it again while initialized is still false.
    /// </summary>
    private bool initializing = false;
    private bool initialized = false;

    private Keys keyOk = Keys.None;
    private Keys keyMoveUp = Keys.None;
    private Keys keyMoveDown = Keys.None;
    private Keys keyClearPmId = Keys.None;
    private Keys keySetPmId = Keys.None;

    protected de.dordato.pm.winforms.PmListView pmListView;
    private System.Windows.Forms.ColumnHeader columnHeaderPmId;
    private System.Windows.Forms.ColumnHeader columnHeaderCategory;

    private PmDataItem[] pmDataItems = null;

    private de.dordato.winforms.FlexPanel flexPanelMain;
    private de.dordato.winforms.FlexPanel flexPanelSettings;
    protected de.dordato.pm.winforms.PmEdit pmEditCategory;
    private de.dordato.pm.winforms.PmDataGroup pmDataGroup;
    /// <summary>
    /// The delayed callback has a Delay of 100. Activation and each data-group event trigger it,
    /// and its Elapsed handler runs RefreshList.
    /// </summary>
    private de.dordato.winforms.DelayedCallback delayedCallbackDataChange;
    protected de.dordato.pm.winforms.PmEdit pmEditPmId;
    private ColumnHeader columnHeadeDefaultValue;
    private ColumnHeader columnHeaderValue;
    private IContainer components;
//-----------------------------------------------------------------------------

    public PagePmItemList()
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
			// The data group and the delayed callback were created with this components container,
			// so disposing the container releases them too.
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
      this.columnHeaderPmId = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderCategory = new System.Windows.Forms.ColumnHeader();
      this.columnHeadeDefaultValue = new System.Windows.Forms.ColumnHeader();
      this.columnHeaderValue = new System.Windows.Forms.ColumnHeader();
      this.flexPanelMain = new de.dordato.winforms.FlexPanel();
      this.flexPanelSettings = new de.dordato.winforms.FlexPanel();
      this.pmEditPmId = new de.dordato.pm.winforms.PmEdit();
      this.pmEditCategory = new de.dordato.pm.winforms.PmEdit();
      this.pmDataGroup = new de.dordato.pm.winforms.PmDataGroup(this.components);
      this.delayedCallbackDataChange = new de.dordato.winforms.DelayedCallback(this.components);
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
      this.flexPanelMain.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelSettings)).BeginInit();
      this.flexPanelSettings.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPmId)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditCategory)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmDataGroup)).BeginInit();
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
      this.pmListView.AutoColumnConstraints = "30%;15%;15%";
      this.pmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderPmId,
            this.columnHeaderCategory,
            this.columnHeadeDefaultValue,
            this.columnHeaderValue});
      this.pmListView.ForeColor = System.Drawing.Color.Black;
      this.pmListView.FullRowSelect = true;
      this.pmListView.GridLines = true;
      this.pmListView.HideSelection = false;
      this.pmListView.Location = new System.Drawing.Point(0, 30);
      this.pmListView.MultiSelect = false;
      this.pmListView.Name = "pmListView";
      this.pmListView.Size = new System.Drawing.Size(640, 354);
      this.pmListView.TabIndex = 0;
      this.winFormTranslator.SetTranslate(this.pmListView, true);
      this.pmListView.UseCompatibleStateImageBehavior = false;
      this.pmListView.View = System.Windows.Forms.View.Details;
      this.pmListView.ItemActivate += new System.EventHandler(this.pmListView_ItemActivate);
      // 
      // columnHeaderPmId
      // 
      this.columnHeaderPmId.Text = "PmId";
      this.columnHeaderPmId.Width = 190;
      // 
      // columnHeaderCategory
      // 
      this.columnHeaderCategory.Text = "Kategorie";
      this.columnHeaderCategory.Width = 95;
      // 
      // columnHeadeDefaultValue
      // 
      this.columnHeadeDefaultValue.Text = "Vorbesetzung";
      this.columnHeadeDefaultValue.Width = 95;
      // 
      // columnHeaderValue
      // 
      this.columnHeaderValue.Text = "Wert";
      this.columnHeaderValue.Width = 256;
      // 
      // flexPanelMain
      // 
      this.flexPanelMain.BorderWidth = 0;
      this.flexPanelMain.ColumnCount = 1;
      this.flexPanelMain.Controls.Add(this.flexPanelSettings);
      this.flexPanelMain.Controls.Add(this.pmListView);
      this.flexPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
      this.flexPanelMain.HideColumns = 0;
      this.flexPanelMain.HideRows = 0;
      this.flexPanelMain.HorizontalConstraints = "";
      this.flexPanelMain.Location = new System.Drawing.Point(0, 0);
      this.flexPanelMain.Name = "flexPanelMain";
      this.flexPanelMain.RowCount = 2;
      this.flexPanelMain.Size = new System.Drawing.Size(640, 384);
      this.flexPanelMain.Spacing = 0;
      this.flexPanelMain.TabIndex = 1;
      this.flexPanelMain.VerticalConstraints = "8%";
      // 
      // flexPanelSettings
      // 
      this.flexPanelSettings.BorderWidth = 4;
      this.flexPanelSettings.ColumnCount = 2;
      this.flexPanelSettings.Controls.Add(this.pmEditPmId);
      this.flexPanelSettings.Controls.Add(this.pmEditCategory);
      this.flexPanelSettings.HideColumns = 0;
      this.flexPanelSettings.HideRows = 0;
      this.flexPanelSettings.HorizontalConstraints = "";
      this.flexPanelSettings.Location = new System.Drawing.Point(0, 0);
      this.flexPanelSettings.Name = "flexPanelSettings";
      this.flexPanelSettings.RowCount = 1;
      this.flexPanelSettings.Size = new System.Drawing.Size(640, 30);
      this.flexPanelSettings.Spacing = 8;
      this.flexPanelSettings.TabIndex = 1;
      this.flexPanelSettings.VerticalConstraints = "";
      // 
      // pmEditPmId
      // 
      this.pmEditPmId.Location = new System.Drawing.Point(4, 4);
      this.pmEditPmId.Name = "pmEditPmId";
      this.pmEditPmId.NavGroupId = "";
      this.pmEditPmId.NavOperator = null;
      this.pmEditPmId.PmAttributes = "";
      this.pmEditPmId.PmDataViewName = "SetupView";
      this.pmEditPmId.PmId = "System.PmItemList.SelectedPmId";
      this.pmEditPmId.PmMiniTouchKeyboardActive = false;
      this.pmEditPmId.PmRowsOffset = 0;
      this.pmEditPmId.ReadOnly = false;
      this.pmEditPmId.Size = new System.Drawing.Size(312, 22);
      this.pmEditPmId.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditPmId.TabIndex = 2;
      // 
      // pmEditCategory
      // 
      this.pmEditCategory.Location = new System.Drawing.Point(324, 4);
      this.pmEditCategory.Name = "pmEditCategory";
      this.pmEditCategory.NavGroupId = "";
      this.pmEditCategory.NavOperator = null;
      this.pmEditCategory.PmAttributes = "";
      this.pmEditCategory.PmDataViewName = "SetupView";
      this.pmEditCategory.PmId = "System.PmItemList.SelectedCategory";
      this.pmEditCategory.PmMiniTouchKeyboardActive = false;
      this.pmEditCategory.PmRowsOffset = 0;
      this.pmEditCategory.ReadOnly = false;
      this.pmEditCategory.Size = new System.Drawing.Size(312, 22);
      this.pmEditCategory.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditCategory.TabIndex = 0;
      // 
      // pmDataGroup
      // 
      this.pmDataGroup.PmDataViewName = "SetupView";
      this.pmDataGroup.PmId = "System.PmItemList";
      this.pmDataGroup.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroup_PmData);
      // 
      // delayedCallbackDataChange
      // 
      this.delayedCallbackDataChange.Delay = 100;
      this.delayedCallbackDataChange.Elapsed += new System.EventHandler(this.delayedCallbackDataChange_Elapsed);
      // 
      // PagePmItemList
      // 
      this.Controls.Add(this.flexPanelMain);
      this.Name = "PagePmItemList";
      this.Size = new System.Drawing.Size(640, 384);
      this.Load += new System.EventHandler(this.PagePmItemList_Load);
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
      this.flexPanelMain.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.flexPanelSettings)).EndInit();
      this.flexPanelSettings.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPmId)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditCategory)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmDataGroup)).EndInit();
      this.ResumeLayout(false);

    }
		#endregion

    private void PerformInit()
    {
      if (initializing == false)
      {
        try 
        {
          initialized = true;
        }
        catch (System.Exception)
        {
        }
      }
    }

    private void LocalServices_Initialized(object sender, EventArgs e) 
    {
      if (initialized == false)
      {
        PerformInit();
      }
    }

    public void BeginInit() 
    {
      // set flag for calling prohibited initializing process
      initializing = true;
    }
    
    public void EndInit()
    {
      initializing = false;
      PerformInit();
    }
    //-----------------------------------------------------------------------------

    private void RefreshList()
    {
      // Until activation has filled the cache, nothing is rebuilt, so a delayed callback that
      // fires after deactivation leaves the table as it is.
      if (pmDataItems != null)
      {
        // Elapsed milliseconds from Environment.TickCount are recorded under
        // "PagePmItemList.RefreshList" at the end.
        int ticks = Environment.TickCount;

        PmDataView setupView = MF.Services.PmDataViewForSetup;
        string pmIdInput = setupView.GetValue("System.PmItemList.SelectedPmId", 0);
        // Both "<all>" and empty input mean no id filter. Other input is escaped and matched
        // anywhere in the unqualified PmId, so "Motor.Speed" keeps "Motor.Speed" and
        // "Motor.SpeedMax", and its dot matches only a dot.
        if (pmIdInput.Equals("<all>") || pmIdInput.Equals(""))
        {
          pmIdInput = null;
        }
        else
        {
          pmIdInput = Regex.Escape(pmIdInput);
        }

        string categoryInput = setupView.GetValue("System.PmItemList.SelectedCategory", 0);
        // Only "<all>" turns off the category filter. Any other value must equal the node's
        // category exactly.
        if (categoryInput.Equals("<all>"))
          categoryInput = null;

        // BeginUpdate and EndUpdate keep the list view from redrawing for each added row.
        pmListView.BeginUpdate();

        pmListView.Items.Clear();

        foreach (PmDataItem pmDataItem in pmDataItems)
        {
          PmNode pmNode = setupView.GetPmNode(pmDataItem.PmId);
          string category = pmNode.GetCategory();

          // The first column shows the id qualified with the item's selectors, while the id filter
          // tests the unqualified PmId.
          string pmId = QualifiedPmId.GetQualifiedPmId(pmDataItem.PmId, pmDataItem.GetSelectors());

          if ( (categoryInput == null || categoryInput.Equals(category)) &&
               (pmIdInput == null || Regex.IsMatch(pmDataItem.PmId, pmIdInput) == true) )
          {
            string valuesText = Parsing.EncodeAttributeValues(pmDataItem.GetValues());

            // A node with a PasswordChar property shows one such character per character of the
            // encoded value text. For example, "abc" with "*" becomes "***", so only the length is
            // visible.
            if (pmNode.GetProperty("PasswordChar") != "")
            {
              string passwdChar = pmNode.GetProperty("PasswordChar");
              string passwd = "";
              for (int i = 0; i < valuesText.Length; i++)
              {
                passwd += passwdChar;
              }
              valuesText = passwd;
            }

            ListViewItem lvi = new ListViewItem(new string[] 
            { 
              pmId, category, 
              pmDataItem.DefVal, 
              valuesText 
            });
            // The item is kept in Tag so that the SetPmId key and item activation can read its
            // PmId.
            lvi.Tag = pmDataItem;

            pmListView.Items.Add(lvi);
          }
        }
        pmListView.EndUpdate();

        // After each rebuild the first row is selected, and the key handler starts moving from it.
        if (pmListView.Items.Count > 0)
        {
          pmListView.Items[0].Selected = true;
          pmListView.Items[0].Focused = true;
        }

        int elapsedTicks = Environment.TickCount - ticks;
        MF.Services.StatisticalValues["PagePmItemList.RefreshList"].AddValue(elapsedTicks);
      }
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_Connected(object sender, EventArgs e)
    {
    }

    private void PagePmItemList_Load(object sender, EventArgs e)
    {
      MF.Services.Initialized += new EventHandler(this.LocalServices_Initialized);
    }

    //-----------------------------------------------------------------------------

    private void navigationHelper_Activated(object sender, System.EventArgs e)
    {
      // The activation time in milliseconds is recorded under
      // "PagePmItemList.navigationHelper_Activated" at the end.
      int ticks = Environment.TickCount;

      // The dropdown texts get "<all>" put before the view's categories, so ["A","B"] becomes
      // ["<all>","A","B"]. The value list is a copy with the same entries, and RefreshList reads
      // the value "<all>" as no category filter.
      string[] categories = new string[MF.Services.PmDataViewForSetup.Categories.Length + 1];
      categories[0] = "<all>";
      for (int i = 1; i < categories.Length; i++)
      {
        categories[i] = MF.Services.PmDataViewForSetup.Categories[i - 1];
      }
      string[] categoryValues = (string[])categories.Clone();
      categoryValues[0] = "<all>";
      pmEditCategory.DynamicItems = categories;
      pmEditCategory.DynamicItemValues = categoryValues;

      // wegen Performance nur einmal holen (PmDataView.GetPmNode) !!!!!
      pmDataItems = MF.Services.PmDataViewForSetup.RootPmNode.GetPmDataItemsForCategory(null);
      ArrayList pmIdInputList = new ArrayList();
      foreach (PmDataItem pmDataItem in pmDataItems)
      {
        if (Utils.StringArrayListContains(pmIdInputList, pmDataItem.PmId) == false)
        {
          pmIdInputList.Add(pmDataItem.PmId);
        }
      }
      string[] pmIdInput = new string[pmIdInputList.Count+1];
      pmIdInput[0] = "<all>";
      for (int i = 1; i < pmIdInput.Length; i++)
      {
        pmIdInput[i] = (string)pmIdInputList[i - 1];
      }

      // The table is not built here directly. The trigger leads to RefreshList through the delayed
      // callback, and the data group, once enabled, triggers the same callback on its data events.
      delayedCallbackDataChange.Trigger();
      pmDataGroup.Enabled = true;
      
      // A failure while reading the bindings goes to the central exception handler, and the timing
      // below is still recorded.
      try
      {
        NavNode nn = navigationHelper.NavNode;
        keyOk = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyOk"));
        keyMoveUp = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyMoveUp"));
        keyMoveDown = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyMoveDown"));
        keyClearPmId = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyClearPmId"));
        keySetPmId = NavNode.GetKeyDataFromName(nn.GetProperty("FKeySetPmId"));
      }
      catch (System.Exception ex)
      {
        MF.Services.HandleException(ex);
      }
      
      int elapsedTicks = Environment.TickCount - ticks;
      MF.Services.StatisticalValues["PagePmItemList.navigationHelper_Activated"].AddValue(elapsedTicks);
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_DeActivated(object sender, System.EventArgs e)
    {
      // Without the cache, RefreshList does nothing until the next activation fills it again.
      pmDataItems = null;
    }
    //-----------------------------------------------------------------------------

    private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
    {
      // The selection starts from the current row, or row 0, and moves one step within the list
      // bounds.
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
      else if (e.KeyData == keyClearPmId)
      {
        pmEditPmId.SetValue(0, "");
      }
      else if (e.KeyData == keySetPmId)
      {
        // SetPmId copies the selected row's unqualified PmId into the id edit, and RefreshList
        // escapes it when filtering.
        if (pmListView.SelectedItems.Count > 0)
        {
          PmDataItem pmDataItem = (PmDataItem)pmListView.SelectedItems[0].Tag;
          string pmId = pmDataItem.PmId;
          pmEditPmId.SetValue(0, pmId);
        }
      }


      // The selection is reapplied after every key and only when rows exist, so selIdx is always a
      // valid index here.
      if (pmListView.Items.Count > 0)
      {
        pmListView.Items[selIdx].EnsureVisible();
        pmListView.Items[selIdx].Selected = true;
        pmListView.Items[selIdx].Focused = true;
      }

      // OK returns to the parent page after the selection update has been applied.
      if (e.KeyData == keyOk)
      {
        MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
      }

    }
    //-----------------------------------------------------------------------------
    
    private void pmDataGroup_PmData(object sender, PmDataEventArgs e)
    {
      // Each data event only triggers the delayed callback, and the rebuild happens in its Elapsed
      // handler.
      delayedCallbackDataChange.Trigger();
    }
    //-----------------------------------------------------------------------------

    private void delayedCallbackDataChange_Elapsed(object sender, EventArgs e)
    {
      RefreshList();
    }
    //-----------------------------------------------------------------------------
    
    private void pmListView_ItemActivate(object sender, EventArgs e)
    {
      if (pmListView.SelectedItems.Count > 0) 
      {
        // Activating a row puts its unqualified PmId into the id edit, the same as the SetPmId
        // key.
        PmDataItem pmDataItem = (PmDataItem)pmListView.SelectedItems[0].Tag;
        string pmId = pmDataItem.PmId;
        pmEditPmId.SetValue(0, pmId);
      }
    }
  }
}
