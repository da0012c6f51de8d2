namespace de.dordato.pm.winforms
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows.Forms;
	using System.IO;
	using System.Reflection;

	using de.dordato.winforms;
	using de.dordato.pm.core;
	using de.dordato.util;
	using de.dordato.framework.matrix;
	using de.dordato.tl;
	using de.dordato.interfaces;

	/// <summary>
	/// Implements ISupportInitialize so that a designer or caller can wrap property assignments in
	/// BeginInit/EndInit; the list is built only when the outermost EndInit runs.
	/// </summary>
	public class PmEditListView : System.Windows.Forms.UserControl, System.ComponentModel.ISupportInitialize
	{
	#region members
		private de.dordato.pm.winforms.PmMiniTouchKeyboardController pmMiniTouchKeyboardController;
		private de.dordato.winforms.FlexPanel flexPanelBase1;
		private de.dordato.winforms.FlexPanel flexPanelControlButtons;
		private de.dordato.winforms.FlexPanel flexPanelBase2;
		private de.dordato.winforms.FlexPanel flexPanelListView;
		private de.dordato.winforms.FlexButton flexButtonPageUp;
		private de.dordato.winforms.FlexButton flexButtonUp;
		private de.dordato.winforms.FlexButton flexButtonDown;
		private de.dordato.winforms.FlexButton flexButtonPageDown;
		private de.dordato.winforms.FlexButton flexButtonLeft;
		private System.Windows.Forms.HScrollBar ScrollBarH;
		private System.Windows.Forms.VScrollBar ScrollBarV;
		private de.dordato.winforms.FlexButton flexButtonRight;
		private de.dordato.winforms.FlexButton flexButtonHome;
		private de.dordato.winforms.FlexButton flexButtonEnd;
		private de.dordato.winforms.DelayedCallback delayedCallbackInvalidateListViewLayout;
		private System.Windows.Forms.ToolTip toolTip;

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Shared by all instances and only ever incremented. Each instance keeps its own number in
		/// nThisInstanceCount and uses it as the NavGroupId of its cells and index checkboxes, so
		/// every list view forms its own navigation group.
		/// </summary>
		private static int nInstanceCount = 0;
		private int nThisInstanceCount = 0;
		/// <summary>
		/// An index checkbox's PmId is this prefix plus the control Name, "_" and its display
		/// position, e.g. "PELV_IndexColumn_lv_3"; GetIndexColumnIdx reads the position back from
		/// the text after the last underscore.
		/// </summary>
		private const string INDEX_COLUMN_PREFIX = "PELV_IndexColumn_";

		// FlVis2006 
		private Navigatable navigatableParentControl = null;
		/// <summary>
		/// Nesting depth of BeginInit/EndInit calls; PerformInit does nothing while it is above
		/// zero.
		/// </summary>
		private int initializeDepth = 0;
		/// <summary>
		/// Column edit controls keyed by the PmId strings of PmDataSelector.PmIds. One control
		/// serves a whole column, and its value index is the absolute row index in alSelectors.
		/// </summary>
		private Hashtable htEditControlsByPmId = new Hashtable();
		/// <summary>
		/// Column header buttons keyed like htEditControlsByPmId, plus the index column header
		/// under the key "IndexControl".
		/// </summary>
		private Hashtable htHeaderButtonsByPmId = new Hashtable();
		/// <summary>
		/// Selector values in display order. A position in this list is the absolute row index used
		/// by nPmSelectedIndex, nPmRowsOffset and the column controls' value indices.
		/// </summary>
		private ArrayList alSelectors = new ArrayList();
		/// <summary>
		/// Checked rows are stored by selector value, not by position, so a check follows its row
		/// through Sort and Filter; UpdateIndexColumn drops entries whose selector is no longer
		/// listed.
		/// </summary>
		private ArrayList alCheckedSelectors = new ArrayList();
		/// <summary>
		/// Read-only columns are remembered here so that controls recreated by SetEditControls get
		/// ReadOnly set again.
		/// </summary>
		private ArrayList alReadOnlyColumn = new ArrayList();
		/// <summary>
		/// For each column PmId, the selectors whose cells are read-only. SetVisibleAera reapplies
		/// these write masks to the visible rows after each change of the row window.
		/// </summary>
		private Dictionary<string, List<string>> htWriteMaskFalseIndices = new Dictionary<string, List<string>>();
		/// <summary>
		/// Two-level value cache that maps a PmId to a Hashtable of selector value to cell string.
		/// UpdateData and FillValueHashtables fill it lazily, edits and data view changes update
		/// it, and CreateSelectorList empties the inner tables. The outer entries are created only
		/// by SetEditControls and only when there are rows.
		/// </summary>
		private Hashtable htHtsValuesBySelector = new Hashtable();
		/// <summary>
		/// Columns that currently take part in Filter; an empty expression removes a column from
		/// this set.
		/// </summary>
		private ArrayList alFilteredPmIds = new ArrayList();

		/// <summary>
		/// Absolute index of the first visible row.
		/// </summary>
		private int nPmRowsOffset = 0;
		/// <summary>
		/// Absolute index of the selected row, not relative to the visible window.
		/// </summary>
		private int nPmSelectedIndex = 0;
		/// <summary>
		/// Number of visible data rows, computed by InvalidateListViewLayout from the panel height.
		/// </summary>
		private int nPmRowsDisplayed = 0;
		/// <summary>
		/// One index checkbox per displayed row; the checkbox at position i stands for row
		/// nPmRowsOffset + i, and its Tag holds i.
		/// </summary>
		private PmCheckBox[] pmCheckBoxIndices = new PmCheckBox[0];
		private FlexPanel flexPanelIndex = null;

		// initialized Properties
		private de.dordato.pm.core.PmDataView pmDataView = null;
		private TranslateService translateServiceBound = null;
		/// <summary>
		/// Selector that the list was last built for; compared in BuildListView and
		/// pmDataSelector_SelectorChanged to decide whether a rebuild is needed.
		/// </summary>
		private string sOldIndexPmId = "";
		/// <summary>
		/// PmIds that the list was last built for; compared in BuildListView and
		/// pmDataSelector_PmIdsChanged.
		/// </summary>
		private string[] saOldPmIds = new string[0];
		private string[] saOldUserDefinedSelectorValues = new string[0];

		/// <summary>
		/// True from the start of a rebuild until the next layout pass finishes;
		/// pmDataValueChangedOrNewSelector and PmEditListView_PmValueChange ignore events
		/// meanwhile.
		/// </summary>
		private bool bInitializing = true;
		/// <summary>
		/// Mutes both value-change handlers. It is set before rebuilds triggered by data changes
		/// and by SetVisibleAera, and UpdateData clears it after refilling the visible rows.
		/// </summary>
		private bool bDisableValueChangedEvents = false;
		/// <summary>
		/// Set only around SetValue calls made for data view changes, so that the resulting control
		/// event is not written back to the PmDataView.
		/// </summary>
		private bool bValueChangeFromPmDataView = false;
		/// <summary>
		/// True during a layout pass. EnsureCellIsVisible does nothing while it is set, so the cell
		/// reselection at the end of a layout cannot trigger another layout.
		/// </summary>
		private bool bInvalidating = false;
		/// <summary>
		/// Nesting count of BeginUpdate/EndUpdate; while it is positive, building, layout, data
		/// refresh and value forwarding are skipped.
		/// </summary>
		private int nBeginUpdate = 0;
		/// <summary>
		/// Set when the height left after the full rows is more than 0% and less than 95% of one
		/// row; the layout then shows one row fewer.
		/// </summary>
		private bool bLastRowToSmall = false;
		/// <summary>
		/// Records a build that was deferred because the control was hidden or had no selector;
		/// OnVisibleChanged runs it once the control is shown.
		/// </summary>
		private bool bBuildListViewRequested = false;
		private bool bUseTouchKeyPad = true;

		private NameValueList nvlCustomSpecificColumnHeaders = null;

		private PmEditListViewIndexColumn indexColumn = PmEditListViewIndexColumn.NumericalIndices;
		private EditFieldAlignment _EditFieldAlignment = EditFieldAlignment.Right;
		private bool bColumnButtonsWordWrap = false;
		private string sControlButtonsHorizontalConstraints = "";
		private bool bAutoInitialize = true;
		private int nSpacing = 2;
		private float fRelIndexButtonFontSize = 0;
		private bool bMultiCheck = true;
		private string sSelectedPmId = "";
		private string sHorizontalConstraints = "";
		private PmDataSelector pmDataSelector = null;

		private bool bPmMiniTouchKeyboardActive = true;
		private int nArraysize = 0;
		/// <summary>
		/// Reentrancy guard for InvalidateListViewLayout: a nested call is turned into a delayed
		/// callback instead of running inside the current pass.
		/// </summary>
		private bool bAlreadyCalledInvalidateListView = false;
		/// <summary>
		/// True while the code sets index checkbox values itself, so
		/// pmCheckBoxIndices_PmValueChange does not treat those changes as user checks.
		/// </summary>
		private bool bIgnorePmCheckBoxIndicesEvent = false;
		/// <summary>
		/// Keeps the exact delegate passed to BeforeMoveIsDone so that it can be removed again; a
		/// non-null value means the list view is subscribed.
		/// </summary>
		private NavigationEventHandler navigationEventHandler = null;

		private delegate void InitListViewDelegate();
	#endregion

	#region init component

		public PmEditListView()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// The instance number is taken after incrementing, so the first list view gets 1, and
			// numbers are not reused within a process.
			nInstanceCount++;
			nThisInstanceCount = nInstanceCount;
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PmEditListView));
			this.flexPanelBase1 = new FlexPanel();
			this.flexPanelBase2 = new FlexPanel();
			this.flexPanelListView = new FlexPanel();
			this.ScrollBarV = new System.Windows.Forms.VScrollBar();
			this.ScrollBarH = new System.Windows.Forms.HScrollBar();
			this.flexPanelControlButtons = new FlexPanel();
			this.flexButtonLeft = new FlexButton();
			this.flexButtonEnd = new FlexButton();
			this.flexButtonPageDown = new FlexButton();
			this.flexButtonDown = new FlexButton();
			this.flexButtonUp = new FlexButton();
			this.flexButtonPageUp = new FlexButton();
			this.flexButtonHome = new FlexButton();
			this.flexButtonRight = new FlexButton();
			this.pmMiniTouchKeyboardController = new de.dordato.pm.winforms.PmMiniTouchKeyboardController(this.components);
			this.delayedCallbackInvalidateListViewLayout = new de.dordato.winforms.DelayedCallback(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelBase1)).BeginInit();
			this.flexPanelBase1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelBase2)).BeginInit();
			this.flexPanelBase2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelListView)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelControlButtons)).BeginInit();
			this.flexPanelControlButtons.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			this.SuspendLayout();
			// 
			// flexPanelBase1
			// 
			this.flexPanelBase1.BorderWidth = 0;
			this.flexPanelBase1.ColumnCount = 0;
			this.flexPanelBase1.Controls.Add(this.flexPanelBase2);
			this.flexPanelBase1.Controls.Add(this.ScrollBarH);
			this.flexPanelBase1.Controls.Add(this.flexPanelControlButtons);
			this.flexPanelBase1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flexPanelBase1.HideColumns = 0;
			this.flexPanelBase1.HideRows = 0;
			this.flexPanelBase1.HorizontalConstraints = "";
			this.flexPanelBase1.Location = new System.Drawing.Point(0, 0);
			this.flexPanelBase1.Name = "flexPanelBase1";
			this.flexPanelBase1.RowCount = 3;
			this.flexPanelBase1.Size = new System.Drawing.Size(408, 304);
			this.flexPanelBase1.Spacing = 0;
			this.flexPanelBase1.TabIndex = 2;
			this.flexPanelBase1.VerticalConstraints = ";2.5%;6%;";
			// 
			// flexPanelBase2
			// 
			this.flexPanelBase2.BorderWidth = 0;
			this.flexPanelBase2.ColumnCount = 2;
			this.flexPanelBase2.Controls.Add(this.flexPanelListView);
			this.flexPanelBase2.Controls.Add(this.ScrollBarV);
			this.flexPanelBase2.HideColumns = 0;
			this.flexPanelBase2.HideRows = 0;
			this.flexPanelBase2.HorizontalConstraints = ";2.5%";
			this.flexPanelBase2.Location = new System.Drawing.Point(0, 0);
			this.flexPanelBase2.Name = "flexPanelBase2";
			this.flexPanelBase2.RowCount = 1;
			this.flexPanelBase2.Size = new System.Drawing.Size(408, 279);
			this.flexPanelBase2.Spacing = 0;
			this.flexPanelBase2.TabIndex = 6;
			this.flexPanelBase2.VerticalConstraints = "";
			// 
			// flexPanelListView
			// 
			this.flexPanelListView.BorderWidth = 0;
			this.flexPanelListView.ColumnCount = 0;
			this.flexPanelListView.DragColumnsWidth = true;
			this.flexPanelListView.FixFirstColumn = true;
			this.flexPanelListView.HideColumns = 0;
			this.flexPanelListView.HideRows = 0;
			this.flexPanelListView.HorizontalConstraints = "";
			this.flexPanelListView.Location = new System.Drawing.Point(0, 0);
			this.flexPanelListView.Name = "flexPanelListView";
			this.flexPanelListView.RowCount = 2;
			this.flexPanelListView.Size = new System.Drawing.Size(398, 279);
			this.flexPanelListView.Spacing = 4;
			this.flexPanelListView.TabIndex = 1;
			this.flexPanelListView.VerticalConstraints = "10%;";
			// 
			// ScrollBarV
			// 
			this.ScrollBarV.Location = new System.Drawing.Point(398, 0);
			this.ScrollBarV.Name = "ScrollBarV";
			this.ScrollBarV.Size = new System.Drawing.Size(10, 279);
			this.ScrollBarV.TabIndex = 0;
			this.ScrollBarV.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollBarV_Scroll);
			// 
			// ScrollBarH
			// 
			this.ScrollBarH.Location = new System.Drawing.Point(0, 279);
			this.ScrollBarH.Name = "ScrollBarH";
			this.ScrollBarH.Size = new System.Drawing.Size(408, 7);
			this.ScrollBarH.TabIndex = 5;
			this.ScrollBarH.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollBarH_Scroll);
			// 
			// flexPanelControlButtons
			// 
			this.flexPanelControlButtons.BorderWidth = 0;
			this.flexPanelControlButtons.ColumnCount = 8;
			this.flexPanelControlButtons.Controls.Add(this.flexButtonLeft);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonEnd);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonPageDown);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonDown);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonUp);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonPageUp);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonHome);
			this.flexPanelControlButtons.Controls.Add(this.flexButtonRight);
			this.flexPanelControlButtons.HideColumns = 0;
			this.flexPanelControlButtons.HideRows = 0;
			this.flexPanelControlButtons.HorizontalConstraints = "";
			this.flexPanelControlButtons.Location = new System.Drawing.Point(0, 286);
			this.flexPanelControlButtons.Name = "flexPanelControlButtons";
			this.flexPanelControlButtons.RowCount = 1;
			this.flexPanelControlButtons.Size = new System.Drawing.Size(408, 18);
			this.flexPanelControlButtons.Spacing = 0;
			this.flexPanelControlButtons.TabIndex = 4;
			this.flexPanelControlButtons.VerticalConstraints = "";
			// 
			// flexButtonLeft
			// 
			this.flexButtonLeft.AutoRepeat = true;
			this.flexButtonLeft.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonLeft.Image")));
			this.flexButtonLeft.Location = new System.Drawing.Point(0, 0);
			this.flexButtonLeft.Name = "flexButtonLeft";
			this.flexButtonLeft.Size = new System.Drawing.Size(51, 18);
			this.flexButtonLeft.TabIndex = 5;
			this.flexButtonLeft.UseImageAreaForText = true;
			this.flexButtonLeft.Click += new System.EventHandler(this.flexButtonLeft_Click);
			// 
			// flexButtonEnd
			// 
			this.flexButtonEnd.AutoRepeat = true;
			this.flexButtonEnd.Location = new System.Drawing.Point(51, 0);
			this.flexButtonEnd.Name = "flexButtonEnd";
			this.flexButtonEnd.Size = new System.Drawing.Size(51, 18);
			this.flexButtonEnd.TabIndex = 1;
			this.flexButtonEnd.UseImageAreaForText = true;
			this.flexButtonEnd.Click += new System.EventHandler(this.flexButtonEnd_Click);
			// 
			// flexButtonPageDown
			// 
			this.flexButtonPageDown.AutoRepeat = true;
			this.flexButtonPageDown.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonPageDown.Image")));
			this.flexButtonPageDown.Location = new System.Drawing.Point(102, 0);
			this.flexButtonPageDown.Name = "flexButtonPageDown";
			this.flexButtonPageDown.Size = new System.Drawing.Size(51, 18);
			this.flexButtonPageDown.TabIndex = 4;
			this.flexButtonPageDown.UseImageAreaForText = true;
			this.flexButtonPageDown.Click += new System.EventHandler(this.flexButtonPageDown_Click);
			// 
			// flexButtonDown
			// 
			this.flexButtonDown.AutoRepeat = true;
			this.flexButtonDown.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonDown.Image")));
			this.flexButtonDown.Location = new System.Drawing.Point(153, 0);
			this.flexButtonDown.Name = "flexButtonDown";
			this.flexButtonDown.Size = new System.Drawing.Size(51, 18);
			this.flexButtonDown.TabIndex = 3;
			this.flexButtonDown.UseImageAreaForText = true;
			this.flexButtonDown.Click += new System.EventHandler(this.flexButtonDown_Click);
			// 
			// flexButtonUp
			// 
			this.flexButtonUp.AutoRepeat = true;
			this.flexButtonUp.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonUp.Image")));
			this.flexButtonUp.Location = new System.Drawing.Point(204, 0);
			this.flexButtonUp.Name = "flexButtonUp";
			this.flexButtonUp.Size = new System.Drawing.Size(51, 18);
			this.flexButtonUp.TabIndex = 2;
			this.flexButtonUp.UseImageAreaForText = true;
			this.flexButtonUp.Click += new System.EventHandler(this.flexButtonUp_Click);
			// 
			// flexButtonPageUp
			// 
			this.flexButtonPageUp.AutoRepeat = true;
			this.flexButtonPageUp.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonPageUp.Image")));
			this.flexButtonPageUp.Location = new System.Drawing.Point(255, 0);
			this.flexButtonPageUp.Name = "flexButtonPageUp";
			this.flexButtonPageUp.Size = new System.Drawing.Size(51, 18);
			this.flexButtonPageUp.TabIndex = 1;
			this.flexButtonPageUp.UseImageAreaForText = true;
			this.flexButtonPageUp.Click += new System.EventHandler(this.flexButtonPageUp_Click);
			// 
			// flexButtonHome
			// 
			this.flexButtonHome.AutoRepeat = true;
			this.flexButtonHome.Location = new System.Drawing.Point(306, 0);
			this.flexButtonHome.Name = "flexButtonHome";
			this.flexButtonHome.Size = new System.Drawing.Size(51, 18);
			this.flexButtonHome.TabIndex = 1;
			this.flexButtonHome.UseImageAreaForText = true;
			this.flexButtonHome.Click += new System.EventHandler(this.flexButtonHome_Click);
			// 
			// flexButtonRight
			// 
			this.flexButtonRight.AutoRepeat = true;
			this.flexButtonRight.Image = ((System.Drawing.Image)(resources.GetObject("flexButtonRight.Image")));
			this.flexButtonRight.Location = new System.Drawing.Point(357, 0);
			this.flexButtonRight.Name = "flexButtonRight";
			this.flexButtonRight.Size = new System.Drawing.Size(51, 18);
			this.flexButtonRight.TabIndex = 3;
			this.flexButtonRight.UseImageAreaForText = true;
			this.flexButtonRight.Click += new System.EventHandler(this.flexButtonRight_Click);
			// 
			// delayedCallbackInvalidateListViewLayout
			// 
			this.delayedCallbackInvalidateListViewLayout.Delay = 100;
			this.delayedCallbackInvalidateListViewLayout.Elapsed += new System.EventHandler(this.delayedCallbackInvalidateListViewLayout_Elapsed);
			// 
			// PmEditListView
			// 
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.flexPanelBase1);
			this.Name = "PmEditListView";
			this.Size = new System.Drawing.Size(408, 304);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelBase1)).EndInit();
			this.flexPanelBase1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelBase2)).EndInit();
			this.flexPanelBase2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.flexPanelListView)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelControlButtons)).EndInit();
			this.flexPanelControlButtons.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

	#region Nav stuff
		//###################
		// Hier beginnt die Navigationssteuerung
		//###################
		private NavOperator GetNavOperator()
		{
			// Walks up the parent chain, starting with the direct parent, and returns the
			// NavOperator of the nearest Navigatable ancestor whose NavOperator is set, or null
			// when the chain ends first.
			Control c = this;
			bool bFinished = false;

			NavOperator navOperatorToReturn = null;

			while (!bFinished) {
				c = c.Parent;
				if (c is Navigatable) {
					navOperatorToReturn = ((Navigatable) c).NavigationHelper.NavOperator;
				}
				if (c == null || navOperatorToReturn != null) {
					bFinished = true;
				}
			}
			return navOperatorToReturn;
		}
	#endregion

		// Anfang von Interface ISupportInitialize
		/// <summary>
		/// call PerformInit() as last call of function EndInit()
		/// </summary>
		private void PerformInit()
		{
			// Builds the list only outside BeginInit/EndInit and BeginUpdate/EndUpdate brackets.
			// Property setters and data-selector handlers call it directly, so it is the common
			// entry point for rebuilds.
			if ( initializeDepth < 1
				&& nBeginUpdate < 1)
			{
				// The nearest Navigatable, starting with this control itself, is looked up once
				// and cached; while none is found the field stays null and the search is repeated
				// on the next call.
				if (navigatableParentControl == null) {
					Control c = this;
					for (; !(c is Navigatable) && c != null; c = c.Parent) {
						//do nothing here
					}
					navigatableParentControl = (Navigatable)c;
				}

				// With AutoInitialize off, nothing is built here and the owner must call
				// InitListView.
				if (bAutoInitialize)
					BuildListView();
			}
		}

		/// <summary>
		/// Each BeginInit must be matched by an EndInit; only the call that brings the depth back
		/// below 1 starts initialization.
		/// </summary>
		public void BeginInit()
		{
			initializeDepth++;
		}

		public void EndInit()
		{
			initializeDepth--;
			if (initializeDepth < 1)
			{
				PerformInit();
			}
		}
		// Ende von Interface ISupportInitialize

		/// <summary>
		/// PmMiniTouchKeyboard; also possible when owner == UserControl!!
		/// </summary>
		private PmMiniTouchKeyboardController PmMiniTouchKeyboardController
		{
			get
			{
				// Prefers the keyboard controller of the nearest enclosing matrix Page or SubPage,
				// whichever comes first going up, and falls back to the control's own controller
				// when there is neither.
				PmMiniTouchKeyboardController pKController = this.pmMiniTouchKeyboardController;
				for (Control owner = this.Parent; owner != null; owner = owner.Parent) {
					if (owner is de.dordato.framework.matrix.Page) {
						pKController = ((de.dordato.framework.matrix.Page) owner).PmMiniTouchKeyboardController;
						break;
					}
					if (owner is SubPage) {
						pKController = ((SubPage) owner).PmMiniTouchKeyboardController;
						break;
					}
				}
				return pKController;
			}
		}
	#endregion

	#region events
		/// <summary>
		/// Raised when rows are checked or unchecked through the index checkboxes and when
		/// UpdateIndexColumn drops checks of rows that no longer exist; CheckRow does not raise it.
		/// </summary>
		public event EventHandler CheckedRowsChanged;
		protected void OnCheckedRowsChanged(EventArgs e)
		{
			// Raise an event if necessary.
			if (CheckedRowsChanged != null)
				CheckedRowsChanged(this, e);
		}

		/// <summary>
		/// Forwarded from the column controls and index checkboxes before the list view handles
		/// Page Up, Page Down, Home and End itself.
		/// </summary>
		public event KeyEventHandler SpecialKeyPressed;
		protected virtual void OnSpecialKeyPressed(
			System.Windows.Forms.KeyEventArgs e)
		{
			// Raise an event if necessary.
			if (SpecialKeyPressed != null)
				SpecialKeyPressed(this, e);
		}

		/// <summary>
		/// Raised from PmEditListView_NavSelected after CurrentRowIndex and CurrentPmId have been
		/// updated.
		/// </summary>
		public event EventHandler SelectedCellChanged;
		protected void OnSelectedCellChanged(EventArgs e)
		{
			// Raise an event if necessary.
			if (SelectedCellChanged != null)
				SelectedCellChanged(this, e);
		}
		
		public event PmDataChangingEventHandler PmValidating;
		/// <summary>
		/// Translates a validating event from a column control into terms of the real data item
		/// before passing it on. A column id that starts with the selector's PmId is rebuilt as the
		/// qualified selector, the row's selector value in brackets and the column name. For
		/// example, with selector PmId Recipe and edited id Recipe.Temp:2, the remainder after one
		/// separator is Temp:2, which gives column Temp and array index 2. Without a ":" suffix the
		/// event's own index is kept. A cancel set by any subscriber is copied back so the edit is
		/// rejected.
		/// </summary>
		protected void OnPmValidating(PmDataChangingEventArgs e)
		{
			if (PmValidating != null) {
				try {
					PmDataChangingEventArgs pmDataChangeingEventArgs = e;
					string sNewPmSelectorValueToConvert =
						(string) alSelectors[e.Idx];
					QualifiedPmId qpiCurrentSelectorController =
						new QualifiedPmId(pmDataSelector.Selector);
				
					if (e.QualifiedPmId.PmId.StartsWith(
						qpiCurrentSelectorController.PmId)) {
						//PmId in PmAttributes
						string sPmIdWithoutSelector =
							e.QualifiedPmId.PmId.Substring(
							qpiCurrentSelectorController.PmId.Length + 1);
						//Index Extension
						string sPmId = "";
						int nArrayIdx = 0;
						// A ":n" suffix in the column id selects an element of an array-valued
						// PmId; PmConversion converts the text after the colon.
						int nEndIdxPmId = sPmIdWithoutSelector.IndexOf(":");
						if (nEndIdxPmId >= 0) {
							sPmId = sPmIdWithoutSelector.Substring(0,
								nEndIdxPmId);
							nArrayIdx = PmConversion.ToInt(
								sPmIdWithoutSelector.Substring(nEndIdxPmId + 1));
						}
						else {
							sPmId = sPmIdWithoutSelector;
							nArrayIdx = e.Idx;
						}
						// new PmId with new Selector
						string sNewPmId = qpiCurrentSelectorController.ToString()
							+ "[" + sNewPmSelectorValueToConvert + "]."
							+ sPmId;
						QualifiedPmId qpiProperties = new QualifiedPmId(sNewPmId);
						pmDataChangeingEventArgs = new PmDataChangingEventArgs(
							qpiProperties, nArrayIdx, e.NewValue);
					}
					// Subscribers receive the rewritten arguments, or the original ones when the
					// id does not start with the selector, so Cancel has to be copied back to e
					// for the column control to see it.
					PmValidating(this, pmDataChangeingEventArgs);
					if (pmDataChangeingEventArgs.Cancel) {
						e.Cancel = true;
					}
				} // try
				catch (System.Exception ex) {
					ErrorHandling.Raise(ex);
				}
			}
		}

		public event PmDataEventHandler PmValidated;
		/// <summary>
		/// Rewrites a validated column id into the selector-qualified id of the selected row and
		/// looks up the matching PmDataItem in the data view. Only the first data item of the event
		/// is considered, the array suffix is dropped, and the event is raised only when the node
		/// is a PmNodeDataItem and yields an item; otherwise subscribers are not notified.
		/// </summary>
		protected void OnPmValidated(PmDataEventArgs e)
		{
			if (PmValidated != null) {
				try {
					string sCurrentPmSelectorValue =
						(string) alSelectors[this.nPmSelectedIndex];
					QualifiedPmId qpiCurrentSelectorController =
						new QualifiedPmId(pmDataSelector.Selector);
					if (e.PmDataItems[0].QualifiedPmId.PmId.StartsWith(
						qpiCurrentSelectorController.PmId)) {
						//PmId in PmAttributes
						string sPmIdWithoutSelector =
							e.PmDataItems[0].QualifiedPmId.PmId.Substring(
							qpiCurrentSelectorController.PmId.Length + 1);
						//Index Extension
						int nEndIdxPmId = sPmIdWithoutSelector.IndexOf(":");
						string sPmId = "";
						if (nEndIdxPmId >= 0) {
							sPmId = sPmIdWithoutSelector.Substring(0,
								nEndIdxPmId);
						}
						else {
							sPmId = sPmIdWithoutSelector;
						}

						string sNewPmId = qpiCurrentSelectorController.ToString()
							+ "[" + sCurrentPmSelectorValue + "]."
							+ sPmId;
						QualifiedPmId qpiProperties = new QualifiedPmId(sNewPmId);

						PmNode nodePmId =
							pmDataView.GetPmNode(sNewPmId);
						PmDataEventArgs pmDataEventArgs = null;
						if ((nodePmId as PmNodeDataItem) != null) {
							PmDataItem pmDataItem = ((PmNodeDataItem) nodePmId).GetOrCreatePmDataItem(
								qpiProperties.Properties);
							if (pmDataItem != null) {
								pmDataEventArgs = new PmDataEventArgs(new PmDataItem[] { pmDataItem } );
							}
						}
						if (pmDataEventArgs != null) {
							PmValidated(this, pmDataEventArgs);
						}
					}
				} // try
				catch (System.Exception ex) {
					ErrorHandling.Raise(ex);
				}
			}
		}

		public event EventHandler PmEditingCompleted;
		protected void OnPmEditingCompleted(EventArgs e)
		{
			if (PmEditingCompleted != null) {
				PmEditingCompleted(this, e);
			}
		}
	#endregion

		#region properties
		/// <summary>
		/// Read only while SetEditControls creates the columns, so a change takes effect at the
		/// next rebuild.
		/// </summary>
		[DefaultValue(true)]
		[Description("If true, the ListView uses the standard TouchKeyPad or the numerical TouchKeyPad.")]
		public bool UseTouchKeyPad
		{
			get {return bUseTouchKeyPad;}
			set {bUseTouchKeyPad = value;}
		}

		[Browsable(false)]
		public NameValueList ColumnHeaders
		{
			get {return nvlCustomSpecificColumnHeaders;}
			// A new header list is applied to the existing header buttons right away;
			// SetColumnLabels reads the selector, so one has to be assigned before this setter is
			// used.
			set {
				if (nvlCustomSpecificColumnHeaders != value) {
					nvlCustomSpecificColumnHeaders = value;
					SetColumnLabels();
				}
			}
		}
		
		/// <summary>
		/// Copied into the PmEdit columns only when they are created; changing it afterwards
		/// affects the next rebuild.
		/// </summary>
		[DefaultValue(EditFieldAlignment.Right)]
		[Description("The text alignment in the edit fields.")]
		public EditFieldAlignment EditFieldAlignment
		{
			get {return this._EditFieldAlignment;}
			set {
				if (_EditFieldAlignment != value) {
					_EditFieldAlignment = value;
				}
			}
		}

		/// <summary>
		/// Applied to the header buttons only when they are created in SetEditControls.
		/// </summary>
		[DefaultValue(false)]
		[Description("Defines, column buttons word wrap is active or not.")]
		public bool ColumnButtonsWordWrap
		{
			get {return this.bColumnButtonsWordWrap;}
			set {this.bColumnButtonsWordWrap = value;}
		}

		/// <summary>
		/// The getter reads the panel directly, so it reflects any constraints the panel itself
		/// holds rather than only the value last assigned here.
		/// </summary>
		[DefaultValue("")]
		[Description("Defines the horizontal constraints for the control buttons (8 Buttons has to be considered)")]
		public string ControlButtonsHorizontalConstraints
		{
			get {return this.flexPanelControlButtons.HorizontalConstraints;}
			set {this.sControlButtonsHorizontalConstraints = value;
				this.flexPanelControlButtons.HorizontalConstraints = this.sControlButtonsHorizontalConstraints;}
		}

		/// <summary>
		/// When false, PerformInit does not build the list and OnVisibleChanged does nothing;
		/// InitListView has to be called explicitly.
		/// </summary>
		[DefaultValue(true)]
		[Description("Defines, if the ListView is build up automatically or manual controlled.")]
		public bool AutoInitialize
		{
			get {return this.bAutoInitialize;}
			set {this.bAutoInitialize = value;}
		}

		[DefaultValue(2)]
		[Description("The space between rows and columns in pixels.")]
		public int Spacing
		{
			get {return this.nSpacing;}
			// Applies the new spacing to the grid panel and to the padding of the existing index
			// checkboxes; checkboxes created later take it from nSpacing.
			set {
				if (this.nSpacing != value) {
					this.nSpacing = value;
					this.flexPanelListView.Spacing = this.nSpacing;
					foreach (PmCheckBox pmCheckBox in this.pmCheckBoxIndices) {
						pmCheckBox.DockPaddingEdit = new Rectangle(
							this.nSpacing,
							this.nSpacing,
							this.nSpacing,
							this.nSpacing);
					}
				}
			}
		}

		[DefaultValue(0.0)]
		[Description("The relative font size changes of the font for the index buttons [%].")]
		public float RelIndexButtonFontSize
		{
			get {return this.fRelIndexButtonFontSize;}
			// Existing index checkboxes get the new font at once; checkboxes created later by the
			// layout pass get it from fRelIndexButtonFontSize.
			set {
				if (this.fRelIndexButtonFontSize != value) {
					this.fRelIndexButtonFontSize = value;
					foreach (PmCheckBox pmCheckBox in this.pmCheckBoxIndices) {
						SetNewRelFontSize(pmCheckBox, value);
					}
				}
			}
		}

		[DefaultValue("2.5")]
		[Description("The width in [%] of the vertical scroll bar.")]
		public string VScrollBarWidth
		{
			// Reads the second ';'-separated token of the inner panel's horizontal constraints and
			// cuts off the '%' and everything after it, so a token "2.5%" yields "2.5"; with fewer
			// than two tokens "2.5" is returned.
			get {
				string[] s = Parsing.getStringsFromTokenString(this.flexPanelBase2.HorizontalConstraints, ';');
				if (s.Length > 1) { 
					int idx = s[1].IndexOf("%");
					if (idx >= 0) {
						s[1] = s[1].Substring(0, idx);
						s[1] = s[1].Trim();
					}
					return s[1];
				}
				return "2.5";
			}
			set {
				// The value is stored with a '%' appended as the second token, keeping the first
				// token, which is the list panel's own width.
				string[] s = Parsing.getStringsFromTokenString(this.flexPanelBase2.HorizontalConstraints, ';');
				if (s.Length > 1) {
					s[1] = value + "%";
					this.flexPanelBase2.HorizontalConstraints = s[0] + ";" + s[1] + ";";
				}
				else {
					this.flexPanelBase2.HorizontalConstraints = ";" + value + "%;";
				}
			}
		}

		[DefaultValue("2.5%")]
		[Description("The height in [%] of the horizontal scroll bar.")]
		public string HScrollBarHeight
		{
			get {
				// Reads the second ';'-separated token of the outer panel's vertical constraints,
				// which belongs to the row holding the horizontal scroll bar, without its '%'.
				string[] s = Parsing.getStringsFromTokenString(this.flexPanelBase1.VerticalConstraints, ';');
				if (s.Length > 1) {
					int idx = s[1].IndexOf("%");
					if (idx >= 0) {
						s[1] = s[1].Substring(0, idx);
						s[1] = s[1].Trim();
					}
					return s[1];
				}
				return "2.5";
			}
			set {
				// The setter appends '%' and keeps the first token (list area) and the third token
				// (button row); with fewer than three tokens the button row is written as 6%.
				string[] s = Parsing.getStringsFromTokenString(this.flexPanelBase1.VerticalConstraints, ';');
				if (s.Length > 2) {
					s[1] = value + "%";
					this.flexPanelBase1.VerticalConstraints = s[0] + ";" + s[1] + ";" + s[2] + ";";
				}
				else {
					this.flexPanelBase1.VerticalConstraints = s[0] + ";" + value + "%;6%;";
				}
			}
		}

		[DefaultValue("6%")]
		[Description("The height in [%] of the scroll buttons.")]
		public string ScrollButtonsHeight
		{
			get {
				// Reads the third token, which belongs to the button row, cutting off the '%' as
				// in the other getters.
				string[] s = Parsing.getStringsFromTokenString(this.flexPanelBase1.VerticalConstraints, ';');
				if (s.Length > 2) {
					int idx = s[2].IndexOf("%");
					if (idx >= 0) {
						s[2] = s[2].Substring(0, idx);
						s[2] = s[2].Trim();
					}
					return s[2];
				}
				return "6%";
			}
			set {
				string[] s = Parsing.getStringsFromTokenString(this.flexPanelBase1.VerticalConstraints, ';');
				if (s.Length > 2) {
					s[2] = value + "%";
					this.flexPanelBase1.VerticalConstraints = s[0] + ";" + s[1] + ";" + s[2] + ";";
				}
				else {
					this.flexPanelBase1.VerticalConstraints = s[0] + ";" + s[1] + ";6%;";
				}
			}
		}

		[DefaultValue(true)]
		[Description("Gets or sets a value indicating wether multiple rows can be checked.")]
		public bool MultiCheck
		{
			get {return this.bMultiCheck;}
			set {
				// Switching to single-check mode removes every check at once rather than keeping
				// one of them, then schedules a relayout to redraw the index column.
				if (this.bMultiCheck != value) {
					this.bMultiCheck = value;
					if (!this.bMultiCheck) {
						this.alCheckedSelectors.Clear();
						this.delayedCallbackInvalidateListViewLayout.Trigger();
					}
				}
			}
		}

		[Browsable(false)]
		public int CurrentRowIndex
		{
			// Absolute row index, not the position within the visible window.
			get {return this.nPmSelectedIndex;}
		}

		[Browsable(false)]
		public int CurrentColumnIndex
		{
			// Position of the selected PmId within PmDataSelector.PmIds, without the index column;
			// 0 is returned both for the first column and when no column matches. SelectCell and
			// the layout code use this value plus one.
			get {
				string[] saPmIds = pmDataSelector.PmIds;
				for (int i = 0; i < saPmIds.Length; i++) {
					if (this.CurrentPmId == saPmIds[i]) {
						return i;
					}
				}
				return 0;
			}
		}

		[Browsable(false)]
		public string CurrentSelector
		{
			get {
				// Selector value of the selected row, or an empty string when there are no rows.
				if (this.alSelectors.Count > 0) {
					return (string) this.alSelectors[this.nPmSelectedIndex];
				}
				return "";
			}
		}

		[Browsable(false)]
		public string CurrentPmId
		{
			get {
				return this.sSelectedPmId;
			}
		}

		[Description("Sets the column width in percentage of the whole listview witdh.")]
		public string HorizontalConstraints
		{
			get {
				return flexPanelListView.HorizontalConstraints;
			}
			set {
				// The value is also remembered in sHorizontalConstraints; the assignment is
				// skipped when the panel already has the same constraints.
				if (flexPanelListView.HorizontalConstraints != value) {
					flexPanelListView.HorizontalConstraints = value;
					sHorizontalConstraints = value;
				}
			}
		}

		[DefaultValue(null)]
		[Description("The PmDataSelector; insert a de.dordato.pm.winforms.PmDataSelector component into your " +
			"form and select it in this property.")]
		public PmDataSelector PmDataSelector
		{
			get {return this.pmDataSelector;}
			set {
				// Moves the three selector change subscriptions from the old selector to the new
				// one so that only the current selector drives rebuilds; outside the designer the
				// list is rebuilt immediately.
				if (pmDataSelector != value) {
					if (pmDataSelector != null) {
						pmDataSelector.SelectorChanged	-= new EventHandler(pmDataSelector_SelectorChanged);
						pmDataSelector.PmIdsChanged		-= new EventHandler(pmDataSelector_PmIdsChanged);
						pmDataSelector.UserDefinedSelectorValuesChanged
														-= new EventHandler(pmDataSelector_UserDefinedSelectorValuesChanged);
					}
					pmDataSelector = value;
					if (pmDataSelector != null) {
						pmDataSelector.SelectorChanged	+= new EventHandler(pmDataSelector_SelectorChanged);
						pmDataSelector.PmIdsChanged		+= new EventHandler(pmDataSelector_PmIdsChanged);
						pmDataSelector.UserDefinedSelectorValuesChanged
														+= new EventHandler(pmDataSelector_UserDefinedSelectorValuesChanged);
					}
					if (!DesignMode) {
						PerformInit();
					}
				}
			}
		}

		[DefaultValue(PmEditListViewIndexColumn.NumericalIndices)]
		[Description("Defines the values, displayed in the index column or returns the current setting.")]
		public PmEditListViewIndexColumn IndexColumn
		{
			get {return this.indexColumn;}
			set {
				// Outside the designer, a change only schedules a relayout, because the labels are
				// rewritten by UpdateIndexColumn during layout.
				if (indexColumn != value) {
					indexColumn = value;
					if (!DesignMode) {
						delayedCallbackInvalidateListViewLayout.Trigger();
					}
				}
			}
		}

		[DefaultValue(true)]
		[Description("If true, index column is always visible.")]
		public bool FixIndexColumn
		{
			get {return this.flexPanelListView.FixFirstColumn;}
			set {
				// FixFirstColumn keeps the index column visible while data columns are hidden; the
				// horizontal scroll range and the column-visibility checks all add one column when
				// it is not fixed.
				if (this.flexPanelListView.FixFirstColumn != value) {
					this.flexPanelListView.FixFirstColumn = value;
					delayedCallbackInvalidateListViewLayout.Trigger();
				}
			}
		}

		[DefaultValue(true)]
		[Description("Activates or deactivates the PmMiniTouchKeyboard for numerical values")]
		public bool PmMiniTouchKeybordActive
		{
			get {return this.bPmMiniTouchKeyboardActive;}
			set {
				// A change rebuilds the list, since touch keyboards are attached to the PmEdit
				// columns only while they are created.
				if (bPmMiniTouchKeyboardActive != value) {
					bPmMiniTouchKeyboardActive = value;
					PerformInit();
				}
			}
		}

		[Browsable(false)]
		public int Arraysize
		{
			get {return nArraysize;}
		}
	#endregion

		/// <summary>
		/// Calls may nest; every BeginUpdate needs a matching EndUpdate.
		/// </summary>
		public void BeginUpdate()
		{
			this.nBeginUpdate++;
		}

		/// <summary>
		/// Every EndUpdate calls BuildListView, even an inner one; BuildListView does no work while
		/// the count is still positive.
		/// </summary>
		public void EndUpdate()
		{
			this.nBeginUpdate--;
			BuildListView();
		}

		public Control SelectCell(int nColumnIndex, int nRowIndex)
		{
			string sPmId = "";
			// The column index counts data columns only; when it is out of range sPmId stays empty
			// and the other overload picks the first column.
			if (pmDataSelector.PmIds.Length > nColumnIndex)
			{
			sPmId = pmDataSelector.PmIds[nColumnIndex];
				this.sSelectedPmId = sPmId;
			}
			return SelectCell(sPmId, nRowIndex);
		}

		public Control SelectCell(string sPmId, string sSelector)
		{
			// An unknown selector gives -1, which the private overload treats as out of range, so
			// nothing is selected.
			int nRowIndex = alSelectors.IndexOf(sSelector);
			return SelectCell(sPmId, nRowIndex);
		}

		private Control SelectCell(string sPmId, int nRowIndex)
		{
			Control lastFocusedControl = null;
			try {
				// An empty PmId means the first data column, which then also becomes the current
				// column.
				if (sPmId == "") {
					if (pmDataSelector.PmIds.Length != 0) {
						sPmId = pmDataSelector.PmIds[0];
						this.sSelectedPmId = sPmId;
					}
				}
				int nColumnIndex = 0;
				PmControlBase pmEdit = null;
				if (sPmId == "PEL_IndexColumn") {
					nColumnIndex = 0;
				}
				else {
					nColumnIndex = this.pmDataSelector.GetColumnIndex(sPmId) + 1;
					pmEdit = (PmControlBase) htEditControlsByPmId[sPmId];
				}
				// Rows outside 0..Arraysize-1 are ignored, leaving the selection and the scroll
				// position unchanged.
				if ((nRowIndex >= 0) && (nRowIndex < this.Arraysize)) {
					this.nPmSelectedIndex = nRowIndex;
					EnsureCellIsVisible(nRowIndex, nColumnIndex);
					if ((nRowIndex - this.nPmRowsOffset) >= 0) {
						int idx = nRowIndex - this.nPmRowsOffset;
						if (pmEdit != null) {
							lastFocusedControl = pmEdit;
							pmEdit.NavSelect(idx);
						}
						else {
							if (idx < this.pmCheckBoxIndices.Length) {
								lastFocusedControl = pmCheckBoxIndices[idx];
								this.pmCheckBoxIndices[idx].NavSelect(0);
							}
						}
					}
					EnableDisableScrollButtons();
				}
			} // try
			catch (System.Exception ex) {
				ErrorHandling.Raise(ex);
			}
			return lastFocusedControl;
		}

		public void CheckRow(string sSelector, bool bCheck)
		{
			int nSelectorIndexChecker = this.alSelectors.IndexOf(sSelector);
			if (nSelectorIndexChecker >= 0) {
				if ((!MultiCheck) & bCheck) {
					this.alCheckedSelectors.Clear();
				}
				if (bCheck) {
					if (!this.alCheckedSelectors.Contains(sSelector)) {
						this.alCheckedSelectors.Add(sSelector);
					}
				}
				else {
					if (this.alCheckedSelectors.Contains(sSelector)) {
						this.alCheckedSelectors.Remove(sSelector);
					}
				}
				this.InvalidateListViewLayout();
			}
		}

		public bool RowChecked(string sSelector)
		{
			if (this.alCheckedSelectors.Contains(sSelector)) {
				return true;
			}

			return false;
		}

		private void FillValueHashtables(string[] saPmIds)
		{
			StopWatches.Instance.Reset("EditListView_FillValueHashtables");
			for (int i = 0; i < this.Arraysize; i++) {
				string sSelector = (string) this.alSelectors[i];
				string[] saPmValues = pmDataSelector.GetData(sSelector, true);
				Hashtable htPmIdValue = new Hashtable();
				for (int j = 0; j < pmDataSelector.PmIds.Length; j++) {
					htPmIdValue[pmDataSelector.PmIds[j]] = saPmValues[j];
				}
				foreach (string sPmId in saPmIds) {
				// Hashtable-Inhalt mit einem Ziel-Pm-Variable synchronisieren,
				// wenn der Inhalt fehlt
					if (!((Hashtable) htHtsValuesBySelector[sPmId]).ContainsKey(sSelector))
					{
						String val = (String) htPmIdValue[sPmId];
						StopWatches.Instance.LogLapTimeSpan("EditListView_FillValueHashtables", "GetValue");
						((Hashtable) htHtsValuesBySelector[sPmId])[sSelector] =
							val;
					}
				}
			}
			StopWatches.Instance.LogTotalTime("EditListView_FillValueHashtables");
		}

		private void EnsureCellIsVisible(int nRowIdx, int nColumnIdx)
		{
			if (!bInvalidating) {
				bool invalidate1 = EnsureRowIsVisible(nRowIdx);
				bool invalidate2 = EnsureColumnIsVisible(nColumnIdx);
				if (invalidate1 | invalidate2) {
					InvalidateListViewLayout();
				}
			}
		}

		private bool EnsureRowIsVisible(int nRowIdx)
		{
			if ((nRowIdx < this.nPmRowsOffset) ||
				(nRowIdx >= (this.nPmRowsOffset + this.nPmRowsDisplayed))) {
			int i = nRowIdx - nPmRowsDisplayed / 2;
					/* check over-/underflow */
					if (i < 0) {
						i =0;
					}
					else if (i > Arraysize - nPmRowsDisplayed) {
						i = Arraysize - nPmRowsDisplayed;
					}
					nPmRowsOffset = i;
					return true;
				}
			return false;
		}

		private bool EnsureColumnIsVisible(int nColumnIdx)
		{
			try {
				int nFixedColumn = this.flexPanelListView.FixFirstColumn ? 1 : 0;
				int nUnfixedColumn = this.flexPanelListView.FixFirstColumn ? 0 : 1;
				if (nColumnIdx - nFixedColumn <= this.flexPanelListView.HideColumns) {
				// auf erste darstellbare Columne skalieren
				this.flexPanelListView.HideColumns = nColumnIdx - nFixedColumn;
			}
			else {
					bool repeat = true;
					do {
						int[] columnWidths =
							flexPanelListView.GetColumnWidthsInPixel();
						int nTotalVisibleColumnWidth = 0;
						int j = 0;
						if (nUnfixedColumn == 0) {
							nTotalVisibleColumnWidth +=
								columnWidths[j++];
						}
						for (; j < (nColumnIdx + 2) && j < columnWidths.Length; j++) {
							if (j + nUnfixedColumn > flexPanelListView.HideColumns) {
						// only add width from visible columns
						// in main listview
								nTotalVisibleColumnWidth +=
									columnWidths[j];
					}
							if (j < (nColumnIdx + 1)) {
					// add border space
					nTotalVisibleColumnWidth +=
							nSpacing;
				}
						}
						if (nTotalVisibleColumnWidth <=
							flexPanelListView.Width) {
							repeat = false;
					}
						else {
							flexPanelListView.HideColumns++;
						}
					} while (repeat);
				}
			} // try
			catch (System.Exception ex) {
				ErrorHandling.Raise(ex);
			}
			return false;
		}

		private void SetVisibleAera()
		{
			try {
				bDisableValueChangedEvents = true;
				ArrayList alEditControls = new ArrayList((htEditControlsByPmId.Values));
				foreach (PmControlBase c in alEditControls) {
					if ((c.PmRowsDisplayed > nPmRowsDisplayed) ||
						(c.PmRowsOffset < nPmRowsOffset)){
					c.PmRowsDisplayed = nPmRowsDisplayed;
					c.PmRowsOffset = nPmRowsOffset;
				}
					else {
						c.PmRowsOffset = nPmRowsOffset;
						c.PmRowsDisplayed = nPmRowsDisplayed;
					}

					if (htWriteMaskFalseIndices.ContainsKey(c.PmId)) {
						for (int j = 0; j < nPmRowsDisplayed; j++) {
							string sSelector = (string) alSelectors[j + nPmRowsOffset];
							if (htWriteMaskFalseIndices[c.PmId].Contains(sSelector)) {
								c.SetWriteMask(j + nPmRowsOffset, false);
							}
						}
				}
			}
			} // try
			catch (Exception ex) {
				ErrorHandling.Raise(ex);
			}
		}

		public string[] GetCheckedRows()
		{
			string[] saSelectors = new string[this.alCheckedSelectors.Count];
			this.alCheckedSelectors.CopyTo(saSelectors);
			return saSelectors;
		}

		public int ChangeColumnWidth(string sPmId, int nDeltaX)
		{
			if (sPmId == "PEL_IndexColumn") {
				return this.flexPanelListView.ChangeColumnWidth(0, nDeltaX, 10);
			}
			else {
				int nIdx = pmDataSelector.GetColumnIndex(sPmId);
				return this.flexPanelListView.ChangeColumnWidth(nIdx + 1, nDeltaX, 10);
			}
		}

		public void SetColumnsReadOnly(bool bReadOnly)
		{
			string[] saPmIds = pmDataSelector.PmIds;
			foreach (string sPmId in saPmIds) {
				SetColumnReadOnly(sPmId, bReadOnly);
		}
		}

		public void SetColumnReadOnly(string sPmId, bool bReadOnly)
		{
			QualifiedPmId qpi = new QualifiedPmId(sPmId);

			PmControlBase c =
				(PmControlBase) htEditControlsByPmId[qpi.PmId];
			if (c != null) {
				c.ReadOnly = bReadOnly;
			}
			if (bReadOnly) {
			if (!alReadOnlyColumn.Contains(qpi.PmId)) {
				alReadOnlyColumn.Add(qpi.PmId);
			}
		}
			else {
				if (alReadOnlyColumn.Contains(qpi.PmId)) {
					alReadOnlyColumn.Remove(qpi.PmId);
				}
			}
		}

		public void SetCellReadOnly(string sPmId, string sSelector, bool ReadOnly)
		{
			QualifiedPmId qpi = new QualifiedPmId(sPmId);
			PmControlBase c =
				(PmControlBase) htEditControlsByPmId[qpi.PmId];
			int nIdx = alSelectors.IndexOf(sSelector);
			if ((c != null) && nIdx >= 0) {
				if (ReadOnly) {
					if (!htWriteMaskFalseIndices.ContainsKey(qpi.PmId)) {
						htWriteMaskFalseIndices[qpi.PmId] = new List<string>();
					}
					htWriteMaskFalseIndices[qpi.PmId].Add(sSelector);
				}
				else {
					if (htWriteMaskFalseIndices.ContainsKey(qpi.PmId)) {
						htWriteMaskFalseIndices[qpi.PmId].Remove(sSelector);
					}
				}
				c.SetWriteMask(nIdx, !ReadOnly);
			}
		}

		public bool GetCellReadOnly(string sPmId, string sSelector)
		{
			QualifiedPmId qpi = new QualifiedPmId(sPmId);
			PmControlBase c =
				(PmControlBase) htEditControlsByPmId[qpi.PmId];
			if (GetColumnReadOnly(sPmId)) {
				return true;
			}
			else {
				int nIdx = alSelectors.IndexOf(sSelector);
				if ((c != null) && nIdx >= 0) {
					return !c.GetWriteMask(nIdx);
				}
				return false;
			}
		}
		
		public bool GetColumnReadOnly(string sPmId)
		{
			QualifiedPmId qpi = new QualifiedPmId(sPmId);
			PmControlBase c =
				(PmControlBase) htEditControlsByPmId[qpi.PmId];
			if (c != null) {
				return c.ReadOnly;
		}
			return false;
		}

		public string[][] Search(string[] saPmIds, string sRegExpression)
		{
			this.FillValueHashtables(saPmIds);
			ArrayList alMatch = new ArrayList();
			foreach (string sPmId in saPmIds) {
				foreach (string sSelector in ((Hashtable) htHtsValuesBySelector[sPmId]).Keys) {
					string sValue = (string) ((Hashtable)
						htHtsValuesBySelector[sPmId])[sSelector];
					if (System.Text.RegularExpressions.Regex.IsMatch(
						sValue,
						sRegExpression)) {
						alMatch.Add(new string[] {
							sPmId, sSelector});
	}
				}
			}
			string[][] saMatches = new string[alMatch.Count][];
			for (int i = 0; i < alMatch.Count; i ++) {
				string[] sa = new string[2];
				sa[0] = ((string[]) alMatch[i])[0];
				sa[1] = ((string[]) alMatch[i])[1];
				saMatches[i] = sa;
			}
			return saMatches;
		}

		public void Filter(string[] saPmIds, string sRegExpression)
		{
			this.FillValueHashtables(saPmIds);
			foreach (string sPmId in saPmIds) {
				if (sRegExpression == "") {
					if (alFilteredPmIds.Contains(sPmId)) {
						alFilteredPmIds.Remove(sPmId);
					}
				}
				else {
					if (!alFilteredPmIds.Contains(sPmId)) {
						alFilteredPmIds.Add(sPmId);
					}
				}
		}
			ArrayList alMatchingSelectors = new ArrayList();
			foreach (string sPmId in alFilteredPmIds) {
				foreach (string sSelector in
					((Hashtable) htHtsValuesBySelector[sPmId]).Keys) {
					string sValue = (string) ((Hashtable)
						htHtsValuesBySelector[sPmId])[sSelector];
					if (System.Text.RegularExpressions.Regex.IsMatch(
						sValue,
						sRegExpression)) {
						if (!alMatchingSelectors.Contains(sSelector)) {
							alMatchingSelectors.Add(sSelector);
						}
					}
				}
			}
			string[] sa = new string[alMatchingSelectors.Count];
			alMatchingSelectors.CopyTo(sa);
			if (sa.Length != 0) {
				pmDataSelector.UserDefinedSelectorValues = sa;
			}
			else {
				pmDataSelector.UserDefinedSelectorValues = null;
			}
			bDisableValueChangedEvents = true;
			PerformInit();
		}

		public void Sort(string sPmId)
		{
			this.Sort(sPmId, null);
		}

		public void Sort(string sPmId, System.Collections.IComparer comparer)
		{
			FillValueHashtables(pmDataSelector.PmIds);
			if (sPmId == "") {
				pmDataSelector.UserDefinedSelectorValues = null;
				bDisableValueChangedEvents = true;
				PerformInit();
			}
			else {
			ArrayList alk = new ArrayList();
			foreach (string s in pmDataSelector.GetSelectorValues()) {
				alk.Add((string)
					((Hashtable) htHtsValuesBySelector[sPmId])[s]);
				}
				string[] saKeys = new string[alk.Count];
				alk.CopyTo(saKeys);
				string[] saItems = new string[alk.Count];
				alSelectors.CopyTo(saItems);
			
				if(comparer == null) {
					Array.Sort(saKeys, saItems, 0, alk.Count);
				}
				else {
					Array.Sort(saKeys, saItems, 0, alk.Count, comparer);
				}
			
                pmDataSelector.UserDefinedSelectorValues = saItems;
			// Reloads alSelectors in the new order and clears the cached values, then relays out
			// so the rows are refilled.
			CreateSelectorList();
			InvalidateListViewLayout();
		}
		}

		public void ResetLayout()
		{
			this.flexPanelListView.ResetLayout();
		}
		#region layout stuff
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
		}

		protected override void OnResize(EventArgs e)
		{
			// Resizing only schedules a delayed relayout, so a series of resize events leads to
			// one recalculation of the visible rows.
			base.OnResize(e);
			delayedCallbackInvalidateListViewLayout.Trigger();
		}
		#endregion

		#region inits

		private void SetEditControls()
		{
			try {
				PmControlBase[] pmEditArray = new PmControlBase[pmDataSelector.PmIds.Length];
				// aqcuire memory for the headerbutton; like pmEditArray
				FlexButton[] flexButtonColumnHeader = new FlexButton[pmDataSelector.PmIds.Length];
				// Add the IndexColumnHeaderButton
				FlexButton flexButtonColumnIndexHeader = new FlexButton();
				this.htHeaderButtonsByPmId["IndexControl"] =
					flexButtonColumnIndexHeader;

				// All cells of this instance share one navigation group named after the instance
				// number.
				string sNavGroup = nThisInstanceCount.ToString();

				for (int i = 0; i < pmEditArray.Length; i++) {
					PmNode pmNodePmId =
						pmDataView.GetPmNode(
						pmDataSelector.GetPmIdWithoutIndex(
						pmDataSelector.PmIds[i]));
					if (pmNodePmId != null)	{
						NameValueList nvlPmProperties = pmNodePmId.GetPropertiesCloned();

						// create column header
						flexButtonColumnHeader[i] = new FlexButton();
						flexButtonColumnHeader[i].Tag = pmDataSelector.PmIds[i];
						this.htHeaderButtonsByPmId[pmDataSelector.PmIds[i]] = flexButtonColumnHeader[i];
						// The node's Description becomes the header tooltip, translated when a
						// translate service is bound; flexButtonHeader_Click shows it as a popup.
						string sTooltipText = nvlPmProperties.GetProperty("Description", "");
						if (sTooltipText != "") {
							string sTranslation = sTooltipText;
							if (this.translateServiceBound != null) {
								sTranslation = this.translateServiceBound.Translate(sTooltipText);
							}
							this.toolTip.SetToolTip(flexButtonColumnHeader[i], sTranslation);
						}
						flexButtonColumnHeader[i].Click +=
							new EventHandler(this.flexButtonHeader_Click);
						flexButtonColumnHeader[i].WordWrap
							= this.ColumnButtonsWordWrap;

					if (this.Arraysize > 0)
					{
						// The column's cache table is created here, which is why
						// FillValueHashtables and the value handlers expect an entry for every
						// column that has a control.
						this.htHtsValuesBySelector[pmDataSelector.PmIds[i]]
								= new System.Collections.Hashtable();
							nvlPmProperties.PutProperty("ArraySize",
							this.Arraysize.ToString());
						// custompmedit OR standardpmedit
							string s = nvlPmProperties.GetProperty("EditType", "PmEdit");
							if (s == "PmEdit") {
								pmEditArray[i] = new PmEdit();
							}
							else if (s == "PmCheckBox") {
								pmEditArray[i] = new PmCheckBox();
							}

							// common settings...
							pmEditArray[i].BeginInit();
							pmEditArray[i].PmId = pmDataSelector.PmIds[i];
							pmEditArray[i].PmAttributes = nvlPmProperties.ToString();
							pmEditArray[i].Alignment = CompositeAlignment.Vertical_Top_Left;
							pmEditArray[i].LabelSizeMin = 0;
							pmEditArray[i].LabelSizeRel = 0;
							pmEditArray[i].PmRowsDisplayed = 1;
							pmEditArray[i].PmRowsOffset = 0;
							pmEditArray[i].NavSelected +=
								new EventHandler(this.PmEditListView_NavSelected);
							pmEditArray[i].PmValueChange +=
								new PmDataEventHandler(this.PmEditListView_PmValueChange);
							pmEditArray[i].PmValidating +=
								new de.dordato.pm.core.PmDataChangingEventHandler(this.PmEditListView_PmValidating);
							pmEditArray[i].PmValidated +=
								new de.dordato.pm.core.PmDataEventHandler(this.PmEditListView_PmValidated);
							pmEditArray[i].SpecialKeyPressed +=
								new KeyEventHandler(this.PmEditListView_SpecialKeyPressed);

							if (this.alReadOnlyColumn.Contains(pmEditArray[i].PmId)) {
								pmEditArray[i].ReadOnly = true;
							}
							// custompmedit...
							if (pmEditArray[i] as PmEdit != null) {
								((PmEdit) pmEditArray[i]).EditFieldAlignment = _EditFieldAlignment;
								((PmEdit) pmEditArray[i]).SpecialEditor = SpecialEditor.none;
								((PmEdit) pmEditArray[i]).EditFieldBorderStyle =
									BorderStyle.Fixed3D;
								((PmEdit) pmEditArray[i]).PmEditingCompleted +=
									new EventHandler(PmEditListView_PmEditingCompleted);
							}
							//custompmcheckboxes
							if (pmEditArray[i] as PmCheckBox != null) {
								((PmCheckBox) pmEditArray[i]).Appearance = Appearance.Button;
							}
							// ...custompmtextbox
							pmEditArray[i].EndInit();

							// use touchkeypad
							string sDataType = nvlPmProperties.GetProperty("DataType", "");
							// The touch keypad is attached only to PmEdit columns whose DataType
							// is not String and that have no Items list.
							string sItems = nvlPmProperties.GetProperty("Items", "");
							if (this.bUseTouchKeyPad) {
								if (sDataType != "String" && sItems == "") {
									// only for numbers or times
									if (pmEditArray[i] as PmEdit != null) {
									this.PmMiniTouchKeyboardController.SetTouchKeyboard(pmEditArray[i],
										// for numericals only
										this.bPmMiniTouchKeyboardActive);
								}
								}
							}

							pmEditArray[i].NavGroupId = sNavGroup;
							htEditControlsByPmId[pmDataSelector.PmIds[i]] =
								pmEditArray[i];
					} // end if (this.Arraysize > 0)
				}
				} // end for (int i = 0; i < pmEditArray.Length; i++)

				// Headers are labelled after all buttons exist, so custom headers from
				// ColumnHeaders apply to every column.
				SetColumnLabels();

				// Only the first column's control reports navigator attach and detach; a single
				// BeforeMoveIsDone subscription is enough for the whole list view.
				if (htEditControlsByPmId.ContainsKey(pmDataSelector.PmIds[0])) {
					PmControlBase pmEditControlBase =
						(PmControlBase) htEditControlsByPmId[pmDataSelector.PmIds[0]];
					pmEditControlBase.NavOperatorAdded +=
						new EventHandler(this.pmControlBase_NavOperatorAdded);
					pmEditControlBase.NavOperatorRemoving +=
						new EventHandler(this.pmControlBase_NavOperatorRemoving);
				}
				pmDataView.AddPmDataEventHandler(pmDataSelector.Selector,
					new de.dordato.pm.core.PmDataEventHandler(this.pmDataValueChangedOrNewSelector), false);
				pmDataView.AddSelectorValueDeletedEventHandler(pmDataSelector.Selector,
					new de.dordato.util.StringEventHandler(this.pmDataSelectorValueDeleted));

				// FlexLayoutMgr Stuff:
				// Control buttons for the editlistview
				this.flexPanelListView.ColumnCount = pmEditArray.Length+1;
				// Controls are added header first, index header and then one header per column,
				// matching ColumnCount, followed by the index panel and the column controls, so
				// each body control sits below its header.
				this.flexPanelListView.ControlsAdd((Control)
					htHeaderButtonsByPmId["IndexControl"]);
				foreach (Control control in flexButtonColumnHeader) {
					this.flexPanelListView.ControlsAdd(control);
				}
				// then add the ControlsIndexColumn
				this.flexPanelListView.ControlsAdd(this.flexPanelIndex);
				// then the rest
				foreach (Control control in pmEditArray) {
					this.flexPanelListView.ControlsAdd(control);
				}

				((FlexButton) htHeaderButtonsByPmId["IndexControl"]).
					SelectedBackColorChanged +=
					new EventHandler(this.pmEditListView_ColorChanged);
				((FlexButton) htHeaderButtonsByPmId["IndexControl"]).
					SelectedForeColorChanged +=
					new EventHandler(this.pmEditListView_ColorChanged);
				((FlexButton) htHeaderButtonsByPmId["IndexControl"]).
					BackColorChanged +=
					new EventHandler(this.pmEditListView_ColorChanged);
				((FlexButton) htHeaderButtonsByPmId["IndexControl"]).
					ForeColorChanged +=
					new EventHandler(this.pmEditListView_ColorChanged);
				((FlexButton) htHeaderButtonsByPmId["IndexControl"]).
					Click += new EventHandler(this.FlexButtonIndexControll_Click);

				// Sizes the row window and fills the new controls with data.
				this.InvalidateListViewLayout();
			} // try
			catch (System.Exception ex) {
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}

		private void SetColumnLabels()
		{
			string[] saHeaders = this.pmDataSelector.GetColumnLabels();
		string[] indexColumn = this.pmDataSelector.PmIds;
			int length = indexColumn.Length;
			for (int i = 0; i < length; i++) {
				string sPmId = indexColumn[i];

			// check first, whether there the user defined some custom speziefic column header
		string defaultValue = "PritevelSpecialDefaultValue";
		if (this.nvlCustomSpecificColumnHeaders != null)
		{
					defaultValue = this.nvlCustomSpecificColumnHeaders.GetProperty(
						sPmId, "PritevelSpecialDefaultValue");
			}
				if (defaultValue != "PritevelSpecialDefaultValue") {
					saHeaders[i + 1] = defaultValue;
				}

		if (htHeaderButtonsByPmId.Contains(sPmId)) {
					((FlexButton) htHeaderButtonsByPmId[sPmId]).Text =
						saHeaders[i + 1];
					((FlexButton) htHeaderButtonsByPmId[sPmId]).TextAlign =
						ContentAlignment.MiddleCenter;
			}
		}
		}

		private void DeInitListView()
		{
			try {
				if ((this.pmDataView != null) && (this.pmDataSelector != null)) {
					//remove event handler
					foreach (Control control in htEditControlsByPmId.Values) {
						this.PmMiniTouchKeyboardController.SetTouchKeyboard(control, false);
						if (control as PmControlBase != null) {
							((PmControlBase) control).
								PmValueChange -=
								new PmDataEventHandler(
								this.PmEditListView_PmValueChange);
							((PmControlBase) control).
								NavSelected -=
								new System.EventHandler(
								this.PmEditListView_NavSelected);
							((PmControlBase) control).
								PmValidating -=
								new de.dordato.pm.core.PmDataChangingEventHandler(
								this.PmEditListView_PmValidating);
							((PmControlBase) control).
								PmValidated -=
								new de.dordato.pm.core.PmDataEventHandler(
								this.PmEditListView_PmValidated);
							((PmControlBase) control).
								SpecialKeyPressed -=
								new KeyEventHandler(
								this.PmEditListView_SpecialKeyPressed);
						}
						if (control as PmEdit != null) {
							((PmEdit) control).
								PmEditingCompleted -=
								new EventHandler(
								this.PmEditListView_PmEditingCompleted);
						}
					}

					// The index checkbox array is replaced under a lock on this control;
					// UpdateIndexColumn reads it under the same lock.
					lock (this) {
						for (int i = 0; i < pmCheckBoxIndices.Length; i++) {
							this.pmCheckBoxIndices[i].
								PmValidating -=
								new de.dordato.pm.core.PmDataChangingEventHandler(
								this.pmCheckBoxIndices_PmValidating);
							this.pmCheckBoxIndices[i].
								PmValueChange -=
								new de.dordato.pm.core.PmDataEventHandler(
								this.pmCheckBoxIndices_PmValueChange);
							this.pmCheckBoxIndices[i].
								NavSelected -=
								new EventHandler(this.PmEditListView_NavSelected);
							this.pmCheckBoxIndices[i].
								SpecialKeyPressed -=
								new KeyEventHandler(
								this.PmEditListView_SpecialKeyPressed);

							this.pmCheckBoxIndices[i].Dispose();
						}
						this.pmCheckBoxIndices = new PmCheckBox[0];
					}
					this.nPmRowsOffset = 0;
					this.nPmSelectedIndex = 0;
					this.flexPanelListView.ControlsClear();
					if (this.flexPanelIndex != null) {
						this.flexPanelIndex.ControlsClear();
				}
					foreach (FlexButton flexButton in htHeaderButtonsByPmId.Values) {
						toolTip.SetToolTip(flexButton, null);
						flexButton.Click -=
							new EventHandler(this.flexButtonHeader_Click);
						flexButton.Dispose();
					}
					htHeaderButtonsByPmId.Clear();
					foreach (PmControlBase pmControlBase in htEditControlsByPmId.Values) {
						pmControlBase.Dispose();
				}
					htEditControlsByPmId.Clear();
					htHtsValuesBySelector.Clear();
					alFilteredPmIds.Clear();
				if (this.sOldIndexPmId != "") {
					this.pmDataView.RemoveSelectorValueDeletedEventHandler(
						this.sOldIndexPmId,
						new StringEventHandler(
						this.pmDataSelectorValueDeleted));
				}
					this.RefreshTranslatorBinding(null);
				}
			} // try
			catch (Exception ex) {
				throw new System.ApplicationException(ex.Message, ex.InnerException);
			}
		}

		private void ClearCachedValues()
		{
			foreach ( Hashtable ht in htHtsValuesBySelector.Values) {
				ht.Clear();
				}
			}
		
		private void CreateSelectorList()
		{
			if (pmDataSelector != null) {
				ClearCachedValues();
				string[] sa = pmDataSelector.GetSelectorValues();
				alSelectors.Clear();
				alSelectors.AddRange(sa);
				nArraysize = sa.Length;
			} 
		}

		private void SetNewRelFontSize(
			System.Windows.Forms.Control control,
			float fRelChange)
		{
		int fontsize = (int)(this.Font.Size / 100.0 * fRelChange);
			control.Font =
				new Font(this.Font.FontFamily,
				this.Font.Size + fontsize, this.Font.Style);
		}

		public void InitListView()
		{
			if (this.InvokeRequired) {
				this.Invoke(new InitListViewDelegate(this.InitListView));
			}
			else {
				BuildListView();
			}
		}
		private void BuildListView()
		{
			if (!this.Visible) {
				bBuildListViewRequested = true;
			}
			else if (this.pmDataSelector == null) {
				bBuildListViewRequested = true;
			}
			else {
				this.bBuildListViewRequested = false;
			// Inside BeginUpdate/EndUpdate the request flag is cleared but nothing is built;
			// EndUpdate calls this method again.
			if (this.nBeginUpdate < 1) {
				try {
					this.pmDataView =
						((this.pmDataSelector.PmDataViewName == null)
						? null
						: PmDataView.GetPmDataViewByName(this.pmDataSelector.PmDataViewName));
					if ((this.pmDataView != null) && (this.pmDataSelector != null)) {
							// FlexLayoutMgr:
							// giving the flexlayoutmanager the control to redraw all
							// controls
							try {
								// Clearing the navigation target while controls are being
								// replaced, and setting it back to the parent afterwards, keeps
								// the navigator from pointing at disposed controls; navigation
								// errors are ignored here.
								if (navigatableParentControl != null) {

									NavNode parentNavNode =
										navigatableParentControl.NavigationHelper.NavNode;
									if (parentNavNode != null) {

										NavOperator navOperator =
											parentNavNode.Navigatable.NavigationHelper.NavOperator;
										if (navOperator != null) {
								navOperator.SetNavigationTarget(null, false);
							}
						}
								}
							} catch {}

						string[] saAlPmIds = new string[this.alSelectors.Count];
						this.alSelectors.CopyTo(saAlPmIds);

						string[] saPmDvSelectorValues = this.pmDataSelector.GetSelectorValues();

						// shift speichern in Variable vom Typ Boolean

						bool shift = (
							(
							(!saAlPmIds.Equals(saPmDvSelectorValues))
							||
							(this.sOldIndexPmId !=
							this.pmDataSelector.Selector)
							)
							||
							!(this.saOldPmIds.Equals(this.pmDataSelector.PmIds))
							);
						if (shift) {
							bInitializing = true;
							DeInitListView();
							// Without columns or without a selector the list stays empty after
							// DeInitListView.
							if ((this.pmDataSelector.PmIds.Length != 0) &&
								(this.pmDataSelector.Selector != "")) {
								bDisableValueChangedEvents = false;
								StopWatches.Instance.Reset("EditListView_Init");
								CreateSelectorList();
								lock (this) {
									pmCheckBoxIndices = new PmCheckBox[0];
								}
								if (flexPanelIndex == null) {
									flexPanelIndex = new FlexPanel();
									flexPanelIndex.Name = "flexPanelIndex";
									flexPanelIndex.RowCount = 1;
									flexPanelIndex.ColumnCount = 0;
								}
								// The data-change handler is removed before SetEditControls
								// registers it for this selector again.
								pmDataView.RemovePmDataEventHandler(
									this.pmDataSelector.Selector,
									new de.dordato.pm.core.PmDataEventHandler(this.pmDataValueChangedOrNewSelector));
								this.RefreshTranslatorBinding(pmDataView.TranslateServiceName);
								SetEditControls();
							}
						}
						else {
							this.delayedCallbackInvalidateListViewLayout.Trigger();
						}
						// release FlexLayoutManager
						try {
							if (navigatableParentControl != null) {

								NavNode parentNavNode =
									navigatableParentControl.NavigationHelper.NavNode;
								if (parentNavNode != null) {

									NavOperator navOperator =
										parentNavNode.Navigatable.NavigationHelper.NavOperator;
									if (navOperator != null) {
							navOperator.SetNavigationTarget(
										parentNavNode.Navigatable,
										false);
						}
					}
							}
						} catch {}

						this.sOldIndexPmId = this.pmDataSelector.Selector;
						this.saOldPmIds = this.pmDataSelector.PmIds;
						this.saOldUserDefinedSelectorValues = this.pmDataSelector.UserDefinedSelectorValues;

					}
				} // try
				catch (System.Exception ex) {
					// The exception is written to the log file and then passed to
					// ErrorHandling.Raise.
					ErrorMessageBox(ex);
					ErrorHandling.Raise(ex);
				}
			}
		}
		}

		private void RefreshTranslatorBinding(string sTranslateServiceName)
		{
			TranslateService ts = null;
			if (sTranslateServiceName != null) {
				ts = TranslateServiceRegistry.Instance[sTranslateServiceName];
				if (ts == null) {
					ts = TranslateServiceRegistry.Instance.DefaultTranslateService;
				}
			}
			if (ts != this.translateServiceBound) {
				this.translateServiceBound = ts;
			}
		}
		#endregion
		
		#region errorhandling
		/// <summary>
		/// Appends the error, its inner exceptions and their stack traces to the error log file.
		/// </summary>
		/// <param name="ex"></param>
		private void ErrorMessageBox(Exception ex)
		{
			// Builds one text block for the exception and one for each nested inner exception,
			// each with source, target method, message and stack trace.
			String strErrorMessage =
				"Fehler in '" + ex.Source + "' in '" +
				ex.TargetSite.Name + "()'\r\n\"" + ex.Message + "\"\r\n" +
			ex.StackTrace + "\r\n";

			String strInnerMessage = "";
			Exception iex = ex.InnerException;
			while (iex != null) {
				strInnerMessage +=
					"Fehler in '" + iex.Source + "' in '" +
				iex.TargetSite.Name + "'\r\n\"" + iex.Message + "\"\r\n" +
				iex.StackTrace + "\r\n";
				iex = iex.InnerException;
			}

		// Appends to the log file in the process's current directory, creating it if needed, and
		// writes a timestamp line and a separator before the messages.
		StreamWriter wr = new StreamWriter(
				Path.Combine(Environment.CurrentDirectory,
				"FlexVisErrorLog.txt"), true);

			string sDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\r\n=======================\r\n";

		wr.WriteLine(sDateTime + strErrorMessage + strInnerMessage);
		wr.Close();
		}
		#endregion

		#region behavior

		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);
			if (Visible && AutoInitialize) {
				if (bBuildListViewRequested) {
					BuildListView();
				} else {
					CreateSelectorList();
					InvalidateListViewLayout();
				}
			}
		}

		private void InvalidateListViewLayout()
		{
			if (!Visible) {
				return;
			}

			try {
				if (bAlreadyCalledInvalidateListView) {
					// 100% CPU Last reduced to 0% by delay it...
					delayedCallbackInvalidateListViewLayout.Trigger();
				}
				else {
					bAlreadyCalledInvalidateListView = true;
					if (this.nBeginUpdate < 1) {
						bInvalidating = true;
						if ((htEditControlsByPmId.Count > 0) &&
							(pmDataSelector.PmIds.Length != 0)) {
							// Row height is the first column's first edit field height, or, for
							// controls without edit fields, that control's font height plus 6
							// pixels.
							int spacing = 2;
							PmEdit pmEdit =
								htEditControlsByPmId[pmDataSelector.PmIds[0]] as PmEdit;
							if ((pmEdit != null) && (pmEdit.EditFields.Length != 0)) {
								spacing = pmEdit.EditFields[0].Height;
							}
							else {
								Control firstColumnControl =
									htEditControlsByPmId[pmDataSelector.PmIds[0]] as Control;
								spacing = ((firstColumnControl != null) ? firstColumnControl.Font : this.Font).Height + 6; 
							}
							int nListViewHeight = this.flexPanelListView.Height;
							// The extra row accounts for the header row. For example, with a 250
							// pixel panel and 20 pixel rows there are 12 full rows and 10 pixels
							// left over, which is 50% of a row, so the last row counts as too
							// small; with 30 rows, 620 pixels are needed, so 12 - 1 = 11 rows are
							// shown.
							int nAllRowsHeight = spacing * (this.Arraysize + 1);
							int nFullRows = nListViewHeight / spacing;
							int nRestHeight = nListViewHeight - spacing*(nFullRows);
							int nRestPercent
								= (int) ((float) nRestHeight / (float) spacing * 100);
							this.nPmRowsDisplayed = 1;
							// the only possibility to get the last complete row for a selection, while prior
							// and next to it are incomplete rows
							if ((nRestPercent > 0) && (nRestPercent < 95))
							{
								this.bLastRowToSmall = true;
							}
							else
							{
								this.bLastRowToSmall = false;
							}
							if (nAllRowsHeight <= nListViewHeight) {
								this.nPmRowsDisplayed = Arraysize;
							}
							else {
								nPmRowsDisplayed = nFullRows;

								if (this.bLastRowToSmall) {
									nPmRowsDisplayed--;
								}

								if (nPmRowsDisplayed > Arraysize) {
									nPmRowsDisplayed = Arraysize;
								}
							}
							// Pulls the window back when it would run past the last row. For
							// example, offset 25 with 11 rows shown and 30 rows in total overflows
							// by 6, so the offset becomes 19; if the overflow exceeds the offset,
							// the window starts at 0 and shows all rows.
							int nPmRowsDisplayedHelper = nPmRowsOffset + nPmRowsDisplayed;
							int nOverflow = nPmRowsDisplayedHelper - Arraysize;
							if (nOverflow > 0) {
								if (nOverflow <= nPmRowsOffset) {
									nPmRowsOffset -= nOverflow;
								}
								else {
									nPmRowsOffset = 0;
									this.nPmRowsDisplayed = Arraysize;
								}
							}
							SetVisibleAera();
							// Two row heights are set for the panel: the header row, and one row
							// holding all displayed data rows.
							string sPmRowsHeight = (spacing).ToString() + ";";
							string sPmRowsDisplayedHeights = (spacing * nPmRowsDisplayed).ToString() + ";";
							string verticalConstraints = sPmRowsHeight + sPmRowsDisplayedHeights;
							this.flexPanelListView.VerticalConstraints = verticalConstraints;

							this.bIgnorePmCheckBoxIndicesEvent = true;

							// Each index checkbox is an int item whose two DynamicItems, set in
							// UpdateIndexColumn, both show the row label, so the label stays the
							// same whether the row is checked or not.
							string staticPmEditAttributes =
								"Label=" + Parsing.getQuotedString("Index") + ";" +
								"DefVal=" + Parsing.getQuotedString("0") + ";"
								+ "DataType=" + Parsing.getQuotedString("int") + ";"
								;
							// Index checkboxes are recreated only when the number of displayed
							// rows changes or there are no rows; otherwise the existing ones are
							// relabelled for the new offset.
							if ((pmCheckBoxIndices.Length != nPmRowsDisplayed) ||
								(this.Arraysize == 0)) {
								this.flexPanelIndex.ControlsClear();
								lock (this) {
									for (int i = 0; i < pmCheckBoxIndices.Length; i++) {
										this.pmCheckBoxIndices[i].
											PmValidating -=
											new de.dordato.
											pm.core.PmDataChangingEventHandler(
											this.pmCheckBoxIndices_PmValidating);
										this.pmCheckBoxIndices[i].
											PmValueChange -=
											new de.dordato.pm.core.PmDataEventHandler(
											this.pmCheckBoxIndices_PmValueChange);
										this.pmCheckBoxIndices[i].
											NavSelected -=
											new EventHandler(this.PmEditListView_NavSelected);
										this.pmCheckBoxIndices[i].
											SpecialKeyPressed -=
											new KeyEventHandler(
											this.PmEditListView_SpecialKeyPressed);

										this.pmCheckBoxIndices[i].Dispose();
									}

									string sNavGroup = nThisInstanceCount.ToString();
									// PmCheckBox Extension
									string staticPmCheckBoxAttributes =
										staticPmEditAttributes + "Items=" + Parsing.getQuotedString(";") + ";";

									int nNewArraysizeToDisplay = nPmRowsDisplayed;
									pmCheckBoxIndices = new PmCheckBox[nNewArraysizeToDisplay];
									for (int i = 0; i < nNewArraysizeToDisplay; i++) {
										this.pmCheckBoxIndices[i] = new PmCheckBox();
										this.pmCheckBoxIndices[i].PmId = INDEX_COLUMN_PREFIX + this.Name + "_" + i.ToString();
										this.pmCheckBoxIndices[i].PmAttributes = staticPmCheckBoxAttributes;
										this.pmCheckBoxIndices[i].Tag = i;
										this.pmCheckBoxIndices[i].LabelSizeRel = 0;
										this.pmCheckBoxIndices[i].Appearance = Appearance.Button;
										this.pmCheckBoxIndices[i].DockPaddingEdit = new Rectangle(this.nSpacing, this.nSpacing, this.nSpacing, this.nSpacing);
										this.pmCheckBoxIndices[i].BackColor = FlexButton.StaticBackColor;
										this.pmCheckBoxIndices[i].ForeColor = FlexButton.StaticForeColor;
										this.pmCheckBoxIndices[i].SelectedBackColor = FlexButton.StaticSelectedBackColor;
										this.pmCheckBoxIndices[i].SelectedForeColor = FlexButton.StaticSelectedForeColor;
										this.SetNewRelFontSize(this.pmCheckBoxIndices[i], this.fRelIndexButtonFontSize);
										// Events...
										this.pmCheckBoxIndices[i].
											PmValidating +=
											new de.dordato.pm.core.PmDataChangingEventHandler(this.
											pmCheckBoxIndices_PmValidating);
										this.pmCheckBoxIndices[i].
											PmValueChange +=
											new de.dordato.pm.core.PmDataEventHandler(this.
											pmCheckBoxIndices_PmValueChange);
										this.pmCheckBoxIndices[i].
											NavSelected +=
											new EventHandler(this.PmEditListView_NavSelected);
										this.pmCheckBoxIndices[i].
											SpecialKeyPressed +=
											new KeyEventHandler(this.PmEditListView_SpecialKeyPressed);

										this.pmCheckBoxIndices[i].
											NavGroupId = sNavGroup;
										// New index checkboxes join the navigator found above this
										// control when there is one.
										NavOperator navOperatorOfThis = this.GetNavOperator();
										if (navOperatorOfThis != null) {
											this.pmCheckBoxIndices[i].NavOperator = navOperatorOfThis;
										}
									}
									this.flexPanelIndex.RowCount = nNewArraysizeToDisplay;
									this.flexPanelIndex.ColumnCount = 0;
									foreach (PmCheckBox pmCheckBox in this.pmCheckBoxIndices) {
										this.flexPanelIndex.ControlsAdd(pmCheckBox);
									}
								}
							}

							this.UpdateIndexColumn();
							this.pmEditListView_ColorChanged(null, EventArgs.Empty);
							this.bIgnorePmCheckBoxIndicesEvent = false;
							// The scroll bars and the data are refreshed after the window is
							// final, so they reflect the clamped offset.
							CalcVScrollBar();
							CalcHScrollBar();
							UpdateData();
							EnableDisableScrollButtons();
							if (bInitializing) {
								StopWatches.Instance.LogTotalTime("EditListView_Init");
							}
						} //  if ((htEditControlsByPmId.Count > 0) && (pmDataSelector.PmIds.Length != 0))
						this.bInitializing = false;
					} // if (this.nBeginUpdate < 1)
					// Reselects the current cell after the layout; bInvalidating is still set, so
					// EnsureCellIsVisible does not move the window again.
					if (this.sSelectedPmId != "") {
						SelectCell(this.sSelectedPmId, this.nPmSelectedIndex);
					}
					bInvalidating = false;
					bAlreadyCalledInvalidateListView = false;
				} // else (Reentrance)
			} // try
			catch (System.Exception ex) {
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}

		private void UpdateIndexColumn()
		{
			lock (this) {
				int nRowsDisplayedMin =
					Math.Min(this.pmCheckBoxIndices.Length, this.nPmRowsDisplayed);
				for (int i = 0; i < nRowsDisplayedMin; i++) {
					string sStartIndex = "";
					if (this.IndexColumn == PmEditListViewIndexColumn.NumericalIndices) {
						sStartIndex = (i + 1
							+ this.nPmRowsOffset).ToString();
					}
					else if (this.IndexColumn == PmEditListViewIndexColumn.Selectorvalues) {
						sStartIndex = (string) this.alSelectors[i + this.nPmRowsOffset];
					}
					// PmCheckBox.Items extension...
					this.pmCheckBoxIndices[i].DynamicItems = new string[] {
						sStartIndex, sStartIndex};
					string sSelector = (string) this.alSelectors[i + this.nPmRowsOffset];
					if (this.alCheckedSelectors.Contains(sSelector)) {
						this.pmCheckBoxIndices[i].SetIntValue(0, 1);
					}
					else {
						this.pmCheckBoxIndices[i].SetIntValue(0, 0);
					}
				}
			}
			ArrayList alRemove = new ArrayList();
			foreach (string sSelector in this.alCheckedSelectors) {
				if (!this.alSelectors.Contains(sSelector)) {
					alRemove.Add(sSelector);
				}
			}
			foreach (string sRemove in alRemove) {
				this.alCheckedSelectors.Remove(sRemove);
			}
			if (alRemove.Count > 0) {
				this.OnCheckedRowsChanged(new EventArgs());
			}
		}

		private void CalcVScrollBar()
		{
			try {
				this.ScrollBarV.Maximum = this.Arraysize;
				this.ScrollBarV.LargeChange = this.nPmRowsDisplayed + 1;
				this.ScrollBarV.Value = this.nPmRowsOffset;
			}
			catch {
			}
		}

		private void CalcHScrollBar()
		{
			try {
				int n = 0;
				if (!this.flexPanelListView.FixFirstColumn) {
					n = 1;
				}
				if (pmDataSelector != null) {
					this.ScrollBarH.Maximum =
						pmDataSelector.PmIds.Length + n;
					this.ScrollBarH.LargeChange = 1;
					this.ScrollBarH.Value = this.flexPanelListView.HideColumns;
				}
			}
			catch (Exception) {
			}
		}

		/// <summary>
		/// Implements mouse wheel scrolling
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			//
			// Only the absolute value counts, eventual direction is encoded in the sign.
			//
			int n = Math.Abs(e.Delta) / 100;
			for (int i = 0; i < n; i++) {
				ScrollListView(((e.Delta > 0) ? PmEditListViewScrollMode.Up : PmEditListViewScrollMode.Down));
			}
		}

		public void ScrollListView(PmEditListViewScrollMode scrollMode)
		{
			try {
				// proper scrolling behavior
				int nSelectedColumn = pmDataSelector.GetColumnIndex(this.sSelectedPmId) + 1;
				switch (scrollMode) {
					case PmEditListViewScrollMode.Up: {
						if (this.nPmRowsOffset > 0) {
							this.nPmRowsOffset--;
						}
						break;
					}
					case PmEditListViewScrollMode.Down: {
						// When the selection is on the last visible row, that row is selected
						// again before the window moves.
						if (this.nPmSelectedIndex == (this.nPmRowsOffset +
							this.nPmRowsDisplayed - 1))
							SelectCell(this.sSelectedPmId, this.nPmRowsOffset +
								this.nPmRowsDisplayed - 1);
						if (this.nPmRowsOffset < Arraysize - nPmRowsDisplayed) {
						this.nPmRowsOffset++;
						}
						break;
					}
					case PmEditListViewScrollMode.PageUp: {
						// The page moves only when the selection is already on the top visible
						// row; then the top row is selected. With 11 rows shown, offset 25 becomes
						// 14, and offset 8 becomes 0.
						if (this.nPmSelectedIndex <= (this.nPmRowsOffset)) {
							if (this.nPmRowsOffset > nPmRowsDisplayed) {
								this.nPmRowsOffset -= nPmRowsDisplayed;
							}
							else {
								this.nPmRowsOffset = 0;
							}
						}
						SelectCell(this.sSelectedPmId, this.nPmRowsOffset);
						break;
					}
					case PmEditListViewScrollMode.PageDown: {
						// The page moves only when the selection is on the bottom visible row.
						// With 30 rows and 11 shown, offset 0 becomes 11, and offset 11 jumps to
						// 30 - 11 = 19 because it is not below 30 - 22 = 8; then the bottom row is
						// selected.
						if (this.nPmSelectedIndex >= (this.nPmRowsOffset +
							this.nPmRowsDisplayed - 1)) {
							if (this.nPmRowsOffset < Arraysize -
								nPmRowsDisplayed*2) {
									this.nPmRowsOffset += nPmRowsDisplayed;
							}
							else {
								this.nPmRowsOffset = Arraysize - nPmRowsDisplayed;
							}
						}
						SelectCell(this.sSelectedPmId, this.nPmRowsOffset +
							nPmRowsDisplayed - 1);
						break;
					}
					case PmEditListViewScrollMode.Home: {
						this.nPmRowsOffset = 0;
						SelectCell(this.sSelectedPmId, 0);
						break;
					}
					case PmEditListViewScrollMode.End: {
						this.nPmRowsOffset = Arraysize - nPmRowsDisplayed;
						SelectCell(this.sSelectedPmId, Arraysize - 1);
						break;
					}
					case PmEditListViewScrollMode.Left: {
						flexPanelListView.HideColumns++;
						break;
					}
					case PmEditListViewScrollMode.Right: {
						flexPanelListView.HideColumns--;
						break;
				}
				}
				SetVisibleAera();
				CalcVScrollBar();
				CalcHScrollBar();
				UpdateData();
				InvalidateListViewLayout();
			} // try
			catch (System.Exception ex) {
				throw new System.ApplicationException(ex.Message, ex.InnerException);
			}
		}

		private void EnableDisableScrollButtons()
		{
			if (this.nPmRowsOffset + this.nPmRowsDisplayed == this.Arraysize) {
				this.flexButtonDown.Enabled = false;
				this.flexButtonPageDown.Enabled = false;
				this.flexButtonEnd.Enabled = false;
			}
			else {
				this.flexButtonDown.Enabled = true;
				this.flexButtonPageDown.Enabled = true;
				this.flexButtonEnd.Enabled = true;
			}
			if (this.nPmRowsOffset == 0) {
				this.flexButtonUp.Enabled = false;
				this.flexButtonPageUp.Enabled = false;
				this.flexButtonHome.Enabled = false;
			}
			else {
				this.flexButtonUp.Enabled = true;
				this.flexButtonPageUp.Enabled = true;
				this.flexButtonHome.Enabled = true;
			}
			int nUnfixedIndexColumn = 0;
			if (!this.flexPanelListView.FixFirstColumn) {
				nUnfixedIndexColumn = 1;
			}
			if (flexPanelListView.HideColumns != 0) {
				this.flexButtonLeft.Enabled = true;
			}
			else {
				this.flexButtonLeft.Enabled = false;
			}
			if (pmDataSelector.PmIds.Length + nUnfixedIndexColumn - flexPanelListView.HideColumns > 0) {
				this.flexButtonRight.Enabled = true;
			}
			else {
				this.flexButtonRight.Enabled = false;
			}
		}

		private void delayedCallbackInvalidateListViewLayout_Elapsed (object sender, System.EventArgs e)
		{
			InvalidateListViewLayout();
		}

		#region buttonevents
		private void flexButtonLeft_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.Right);
		}

		private void flexButtonEnd_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.End);
		}

		private void flexButtonPageDown_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.PageDown);
		}

		private void flexButtonDown_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.Down);
		}

		private void flexButtonUp_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.Up);
		}

		private void flexButtonPageUp_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.PageUp);
		}

		private void flexButtonHome_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.Home);
		}

		private void flexButtonRight_Click(object sender, System.EventArgs e)
		{
			ScrollListView(PmEditListViewScrollMode.Left);
		}
		#endregion
		
		#endregion

		#region eventhandlers

		private void PmEditListView_NavSelected(object sender, System.EventArgs e)
		{
			try {
				if (sender is PmControlBase) {
					PmControlBase pmControlBase = (PmControlBase) sender;
					string sSelectedPmId = pmControlBase.PmId;
					
					int nSelectedColumn =
						this.pmDataSelector.GetColumnIndex(sSelectedPmId) + 1;
					// A column result of 0 or less is treated as the index column, whose checkbox
					// PmIds are not among the selector's PmIds.
					if (nSelectedColumn > 0) {
						int nSelectedRow = pmControlBase.NavGetSelectedIndex();
						if (nSelectedRow >= 0) {
							nPmSelectedIndex = nSelectedRow;
							this.sSelectedPmId = sSelectedPmId;
							this.OnSelectedCellChanged(new EventArgs());
						}
					}
					else {
					int idx = GetIndexColumnIdx(sender as Control);
						if (idx >= 0) {
						int idxSelected = this.nPmRowsOffset + idx;
							if (idxSelected >= 0) {
								this.nPmSelectedIndex = idxSelected;
								this.sSelectedPmId = sSelectedPmId;
								this.OnSelectedCellChanged(new EventArgs());
							}
						}
					}
				}
			} 
			catch (System.Exception ex) {
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}

		private int GetIndexColumnIdx(Control control)
		{
			int nIdx = -1;
			if (!(control is PmCheckBox)) {
				return nIdx;
			}
			string sPmIdOfSender = ((PmCheckBox) control).PmId;
			if (sPmIdOfSender.StartsWith(INDEX_COLUMN_PREFIX + this.Name)) {
				string sLastIndex =
					sPmIdOfSender.Substring(
					sPmIdOfSender.LastIndexOf("_") + 1);
				nIdx = PmConversion.ToInt(sLastIndex);
			}
			return nIdx;
		}
		
		private void navOperator_BeforeMoveIsDone(object sender, NavigationEventArgs e)
		{
			try {
				int n = pmDataSelector.GetColumnIndex(sSelectedPmId) + 1;
				int nIdx = 0;
				NavigationController nvc = null;
				bool receiveNavEvent = false;
				if (sender is NavigationController) {
					nvc = (NavigationController) sender;
					Control c = nvc.SelectedControl;
					if (c != null) {
						if (n == 0) {
							nIdx = GetIndexColumnIdx(c);
						}
						// Walks up from the focused control to the enclosing list view so that
						// only moves inside this instance are handled.
						for (;!(c is PmEditListView) && c != null; c = c.Parent) {}
					}
					if (c is PmEditListView) {
						if (c == this) {
							receiveNavEvent = true;
						}
					}
				}
				if (receiveNavEvent) {
					if (e.Direction == 1) {// NavDirectionRight
						int i = this.flexPanelListView.FixFirstColumn ? 1 : 0;
						if ((n - i) == flexPanelListView.HideColumns) {
							if (flexPanelListView.HideColumns > 0) {
								flexPanelListView.HideColumns--;
								e.NavInfluence = NavigationEventArgs.NavToDo.Repeat;
							}
						}
					}
					else if (e.Direction == 2) {// NavDirectionLeft
						if (n > 0) {
							if (nPmSelectedIndex <= nPmRowsOffset) {
								if (nPmSelectedIndex > 0) {
									ScrollListView(PmEditListViewScrollMode.Up);
								}
								e.NavInfluence = NavigationEventArgs.NavToDo.Cancel;
							}
						}
						else {
							// At the top index checkbox the list scrolls up and the focus is put
							// back on the top checkbox, which now stands for the previous row.
							if (nIdx == 0) {
								ScrollListView(PmEditListViewScrollMode.Up);
								pmCheckBoxIndices[0].Select();
								pmCheckBoxIndices[0].Focus();
								e.NavInfluence = NavigationEventArgs.NavToDo.Cancel;
							}
						}
					}
					else if (e.Direction == 3) {// NavDirectionUp
						bool bVerify = true;
						int j = this.flexPanelListView.FixFirstColumn ? 0 : 1;

						do {
							int[] columnWidths =
								flexPanelListView.GetColumnWidthsInPixel();
							int nTotalVisibleColumnWidth = 0;
							int k = 0;
							if (j == 0) {
								nTotalVisibleColumnWidth +=
									columnWidths[k++];
							}
							for (; k < (n + 2) && k < columnWidths.Length; k++) {
								if (k + j > flexPanelListView.HideColumns) {
						// only add width from visible columns
						// in main listview
									nTotalVisibleColumnWidth +=
										columnWidths[k];
						}
								if (k < (n + 1)) {
						// add border space
						nTotalVisibleColumnWidth +=
								nSpacing;
					}
							}
							if (nTotalVisibleColumnWidth <=
								flexPanelListView.Width) {
								bVerify = false;
						}
							else {
								flexPanelListView.HideColumns++;
							}
						} while (bVerify);
				}
					else if (e.Direction == 4) {// NavDirectionDown
						if (n > 0) {
							if (nPmSelectedIndex < (nPmRowsOffset +
								nPmRowsDisplayed - 1)) {
								// nothing to do
							}
							else {
								if (nPmSelectedIndex < (nArraysize-1))
								{
							  		ScrollListView(PmEditListViewScrollMode.Down);
									e.NavInfluence = NavigationEventArgs.NavToDo.Cancel;
								}
							}
						}
						else {
							// At the bottom index checkbox the list scrolls down if more rows
							// follow, and the focus is put back on the bottom checkbox.
							if (nIdx == (nPmRowsDisplayed - 1)) {
								// last displayed index
							if ((nIdx + nPmRowsOffset) < (nArraysize - 1)) {
									ScrollListView(PmEditListViewScrollMode.Down);
								}
								e.NavInfluence = NavigationEventArgs.NavToDo.Cancel;
								pmCheckBoxIndices[nPmRowsDisplayed - 1].Select();
								pmCheckBoxIndices[nPmRowsDisplayed - 1].Focus();
							}
						}
					}
					EnableDisableScrollButtons();
				}
			}
			catch (System.Exception ex) {
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}

		private void pmDataSelectorValueDeleted(object sender,
			StringEventArgs e)
		{
			if (this.alSelectors.Contains(e.Data)) {
				bDisableValueChangedEvents = true;
				PerformInit();
			}
		}

		private void pmDataValueChangedOrNewSelector(object sender, PmDataEventArgs e)
		{
			try {
				if ((pmDataSelector != null) && (!bInitializing) &&
					(!bDisableValueChangedEvents) &&
					(this.nBeginUpdate < 1)) {
					// better to check modified items...
					StopWatches.Instance.Reset("EditListView_PmDataValueChangedOrNewSelector");
					foreach (PmDataItem pmDataItem in e.PmDataItems) {
						NameValueList nvlSelectors =
							pmDataItem.GetSelectors();
						QualifiedPmId qpiCurrentViewController = new QualifiedPmId(pmDataSelector.Selector);
						string sSelector = nvlSelectors.GetProperty(qpiCurrentViewController.PmId, "");
						if (sSelector != "") {
							if (!alSelectors.Contains(sSelector)) {
								// requery -> init
								bDisableValueChangedEvents = true;
								PerformInit();
								break;
							}
							// changed through UI or otherwise
							for (int j = 0; j < pmDataItem.ArraySize; j++) {
								string sPmIdArrayIdx = "";
								{
									sPmIdArrayIdx = ":" + j.ToString();
								}
								// check column of changed pmId...
								string sMatchingPmIdOptionalArrayIdx = pmDataItem.PmId + sPmIdArrayIdx;
								PmControlBase pmEdit = (PmControlBase)
									htEditControlsByPmId[sMatchingPmIdOptionalArrayIdx];
								if (pmEdit == null) {
									// no array found here -> normal value...
									pmEdit = (PmControlBase) htEditControlsByPmId[pmDataItem.PmId];
									sMatchingPmIdOptionalArrayIdx = pmDataItem.PmId;
								}
								if (pmEdit != null) {
									int nIdx = alSelectors.IndexOf(sSelector);
									if (nIdx >= 0) {
										// check row...
										string sNewValueToCache = pmDataItem.GetValue(j);
										string sOldValueToCache = pmEdit.GetValue(nIdx);
										if (sNewValueToCache != sOldValueToCache) {
											// different... value really changed
											((Hashtable) htHtsValuesBySelector[sMatchingPmIdOptionalArrayIdx])
												[sSelector] = sNewValueToCache;
											bValueChangeFromPmDataView = true;
											pmEdit.SetValue(nIdx, sNewValueToCache);
											bValueChangeFromPmDataView = false;
										}
									}
								} // if (pmEdit != null)
							}
							StopWatches.Instance.LogLapTimeSpan("EditListView_PmDataValueChangedOrNewSelector", "AddPmDataItem");
						}
					}
					StopWatches.Instance.LogTotalTime("EditListView_PmDataValueChangedOrNewSelector");
				}
			} 
			catch (System.Exception ex) {
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}


		private void PmEditListView_PmValueChange(object sender, PmDataEventArgs e)
		{
			try {
				if ((!bInitializing) && (!bDisableValueChangedEvents)
					&& (!bValueChangeFromPmDataView) && (this.nBeginUpdate < 1)) {
					// put to PmData things
					StopWatches.Instance.Reset("EditListView_PmEditValueChanged");

					string sSelector = (string) alSelectors[nPmSelectedIndex];
					QualifiedPmId qpiSelectorIdxIndexedPmId = new QualifiedPmId(pmDataSelector.Selector
						+ "[" + sSelector + "]");
					string sIndexedPmId = "";
					int nIdx = pmDataSelector.GetPmIdAndIndex(e.PmDataItems[0].PmId, ref sIndexedPmId);
					string sSelectorQualifiedPmId = QualifiedPmId.GetQualifiedPmId(sIndexedPmId, qpiSelectorIdxIndexedPmId.Properties);
					
					string sEdit = e.PmDataItems[0].GetValue(nPmSelectedIndex);
					string sPmData = pmDataView.GetValue(sSelectorQualifiedPmId, nIdx);
					if (sEdit != sPmData) {
						//value really changed
						pmDataView.SetValue(sSelectorQualifiedPmId, nIdx,
							sEdit);
						((Hashtable) htHtsValuesBySelector[e.PmDataItems[0].
							PmId])[sSelector] = sEdit;
					}
					StopWatches.Instance.LogTotalTime("EditListView_PmEditValueChanged");
				}
			} 
			catch (Exception ex) {
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}

		private void PmEditListView_SpecialKeyPressed(object sender, KeyEventArgs e)
		{
			this.OnSpecialKeyPressed(e);
			if (e.KeyData == Keys.Next) {
				ScrollListView(PmEditListViewScrollMode.PageDown);
			}
			else if (e.KeyData == Keys.Prior) {
				ScrollListView(PmEditListViewScrollMode.PageUp);
			}
			else if (e.KeyData == Keys.End) {
				ScrollListView(PmEditListViewScrollMode.End);
			}
			else if (e.KeyData == Keys.Home) {
			ScrollListView(PmEditListViewScrollMode.Home);
			}
		}

		private void UpdateData()
		{
			try {
				if (this.nBeginUpdate < 1) {
					// only show important values initially
					StopWatches.Instance.Reset("EditListView_UpdateData");
					object[] alSelectorsArray = this.alSelectors.ToArray();
					
					// sichtbaren Bereich, werden aktualisiert
					if (alSelectorsArray.Length >= (this.nPmRowsOffset +
						this.nPmRowsDisplayed)) {
						//update all
						for (int i = this.nPmRowsOffset;
							i < this.nPmRowsOffset + this.nPmRowsDisplayed;
							i++) {
							string sSelector = (string) alSelectorsArray[i];
							string[] saPmValues = pmDataSelector.GetData(sSelector, true);
							for (int j = 0; j < pmDataSelector.PmIds.Length; j++) {
								string sPmId = (string) pmDataSelector.PmIds[j];
								Hashtable htValuesbySelector = htHtsValuesBySelector[sPmId] as Hashtable;
								if (htValuesbySelector != null) {
									if (!htValuesbySelector.ContainsKey(sSelector)) {
										StopWatches.Instance.LogLapTimeSpan("EditListView_UpdateData", "GetValue");
									htValuesbySelector[sSelector] =
											saPmValues[j];
									}
									string sValue = (string) htValuesbySelector[sSelector];
									PmControlBase pmEdit = (PmControlBase)
										this.htEditControlsByPmId[sPmId];
									if (pmEdit != null) {
										// Rows beyond the control's own array size are not set.
										if (i < pmEdit.PmNodeDataItem.ArraySize) {
											pmEdit.SetValue(i, sValue);
										}
									}
								}
							}
						}
						StopWatches.Instance.LogLapTimeSpan("EditListView_UpdateData", "SetValueAtPmEdit");
					}
				}
				this.bDisableValueChangedEvents = false;
				StopWatches.Instance.LogTotalTime("EditListView_UpdateData");
			} 
			catch (Exception ex) {
				ErrorHandling.Raise(ex);
			}
		}

		private void PmEditListView_PmValidating(object sender,
			de.dordato.pm.core.PmDataChangingEventArgs e)
		{
			this.OnPmValidating(e);
		}

		private void PmEditListView_PmValidated(object sender,
			de.dordato.pm.core.PmDataEventArgs e)
		{
			this.OnPmValidated(e);
		}

		private void PmEditListView_PmEditingCompleted(
			object sender, EventArgs e)
		{
			this.OnPmEditingCompleted(e);
		}

		private void pmCheckBoxIndices_PmValidating(object sender,
			de.dordato.pm.core.PmDataChangingEventArgs e)
		{
			// In single-check mode an uncheck is cancelled, so a row stays checked until another
			// row is checked.
			if (!bMultiCheck) {
				if (e.NewValue == "0") {
					e.Cancel = true;
				}
			}
		}

		// change index from pmcheckboxes (not pmdataview!!)
		private void pmCheckBoxIndices_PmValueChange(
			object sender, de.dordato.pm.core.PmDataEventArgs e)
		{
			// Updates alCheckedSelectors from a user click on an index checkbox; the checkbox Tag
			// plus the row offset gives the absolute row. In single-check mode the previously
			// checked row is removed first and its checkbox cleared if visible, with the ignore
			// flag set so that clearing is not handled as a click. CheckedRowsChanged is raised
			// for every change handled here.
			if (!bIgnorePmCheckBoxIndicesEvent) {
				PmCheckBox pmCheckBoxSender = null;
				if (sender is PmCheckBox) {
					pmCheckBoxSender = (PmCheckBox) sender;
				}
				if (pmCheckBoxSender != null) {
				int n = (int) pmCheckBoxSender.Tag + nPmRowsOffset;
					int checkedState = pmCheckBoxSender.GetIntValue(0);
					if (checkedState == 0) {
						if (this.alCheckedSelectors.Contains(this.alSelectors[n])) {
							this.alCheckedSelectors.Remove(this.alSelectors[n]);
					}
				}
				else {
							if (!MultiCheck) {
								if (this.alCheckedSelectors.Count > 0) {
						int n2 = this.alSelectors.IndexOf(this.alCheckedSelectors[0]);
									if (n2 >= 0) {
										this.bIgnorePmCheckBoxIndicesEvent = true;
										int nDisplayedIdx = n2 - nPmRowsOffset;
										if ((nDisplayedIdx >= 0) &&
											(nDisplayedIdx < this.pmCheckBoxIndices.Length)) {
											this.pmCheckBoxIndices[nDisplayedIdx].SetIntValue(0,
												0);
										}
										this.alCheckedSelectors.RemoveAt(0);
										this.bIgnorePmCheckBoxIndicesEvent = false;
									}
						}
					}
					if (!this.alCheckedSelectors.Contains(this.alSelectors[n])) {
						this.alCheckedSelectors.Add(this.alSelectors[n]);
					}
				}
			}
				this.OnCheckedRowsChanged(new EventArgs());
				}
		}
		#endregion

		private void FlexButtonIndexControll_Click(object sender,
			EventArgs e)
		{
			this.flexPanelListView.ResetLayout();
		}

		private void pmEditListView_ColorChanged(object sender, EventArgs e)
		{
			this.flexPanelListView.BackColor = FlexButton.StaticBackColor;
			foreach (PmControlBase pmEdit in this.htEditControlsByPmId.Values) {
				if (pmEdit as PmCheckBox != null) {
					((PmCheckBox) pmEdit).BackColor = FlexButton.StaticBackColor;
					((PmCheckBox) pmEdit).ForeColor = FlexButton.StaticForeColor;
					((PmCheckBox) pmEdit).SelectedBackColor = FlexButton.StaticSelectedBackColor;
					((PmCheckBox) pmEdit).SelectedForeColor = FlexButton.StaticSelectedForeColor;
				}
			}
			foreach (PmCheckBox pmCheckBox in this.pmCheckBoxIndices) {
				pmCheckBox.BackColor = FlexButton.StaticBackColor;
				pmCheckBox.ForeColor = FlexButton.StaticForeColor;
				pmCheckBox.SelectedBackColor = FlexButton.StaticSelectedBackColor;
				pmCheckBox.SelectedForeColor = FlexButton.StaticSelectedForeColor;
			}
			this.Invalidate();
		}

		private void ScrollBarV_Scroll(object sender,
			System.Windows.Forms.ScrollEventArgs e)
		{
			// Dragging the scroll bar moves the window directly and reloads values, but the full
			// layout is deferred so fast scrolling causes fewer recalculations.
			if (this.nPmRowsOffset != this.ScrollBarV.Value) {
				this.nPmRowsOffset = this.ScrollBarV.Value;
				this.SetVisibleAera();
				UpdateData();
				delayedCallbackInvalidateListViewLayout.Trigger();
			}
		}

		private void ScrollBarH_Scroll(object sender,
			System.Windows.Forms.ScrollEventArgs e)
		{
			int nUnfixedIndexColumn = 0;
			if (!this.flexPanelListView.FixFirstColumn) {
				nUnfixedIndexColumn = 1;
			}
			if (pmDataSelector != null) {
				if (this.flexPanelListView.HideColumns !=
					(pmDataSelector.PmIds.Length + nUnfixedIndexColumn - this.ScrollBarH.Value)) {
					this.flexPanelListView.HideColumns = this.ScrollBarH.Value;
					this.EnableDisableScrollButtons();
		}
			}
		}

		private void pmDataSelector_SelectorChanged(object sender, System.EventArgs e)
		{
			// Rebuilds only when the selector differs from the one the list was last built for.
			if (sOldIndexPmId != pmDataSelector.Selector) {
				PerformInit();
			}
		}

		private void pmDataSelector_PmIdsChanged(object sender, System.EventArgs e)
		{
			// Rebuilds with value-change events muted, so values loaded during the rebuild are not
			// forwarded as edits.
			if (!this.saOldPmIds.Equals(pmDataSelector.PmIds)) {
				bDisableValueChangedEvents = true;
				PerformInit();
			}
		}

		private void pmDataSelector_UserDefinedSelectorValuesChanged(object sender, System.EventArgs e)
		{
		}


		private void pmControlBase_NavOperatorAdded(
			object sender, System.EventArgs e)
		{
			PmControlBase pmControlBaseSender = null;
			if (sender is PmControlBase) {
				pmControlBaseSender = (PmControlBase) sender;
			}
			if (pmControlBaseSender != null) {
				if (this.navigationEventHandler == null) {
					this.navigationEventHandler =
						new NavigationEventHandler(this.navOperator_BeforeMoveIsDone);
					pmControlBaseSender.NavOperator.BeforeMoveIsDone +=
						this.navigationEventHandler;
				}
			}
		}

		private void pmControlBase_NavOperatorRemoving(
			object sender, System.EventArgs e)
		{
			PmControlBase pmControlBaseSender = null;
			if (sender is PmControlBase) {
				pmControlBaseSender = (PmControlBase) sender;
			}
			if (pmControlBaseSender != null) {
				if (pmControlBaseSender.NavOperator != null) {
					if (this.navigationEventHandler != null) {
						pmControlBaseSender.NavOperator.BeforeMoveIsDone -=
							this.navigationEventHandler;
					this.navigationEventHandler = null;
				}
					}
			}
		}

		#region CustomEvents
		/// <summary>
		/// Raised with the PmId of the clicked column header; handler exceptions are swallowed.
		/// </summary>
		public event StringEventHandler ColumnHeaderClicked;

		private void flexButtonHeader_Click(object sender, EventArgs e)
		{
			FlexButton flexButtonHeader = (FlexButton) sender;
			string s = toolTip.GetToolTip((Control) sender);
			if ((s != null) && (s != "")) {
				Help.ShowPopup(this.ParentForm, s,
					this.ParentForm.PointToClient(((Control) sender).PointToScreen(Point.Empty)));
			}
			try {
				WinFormUtils.FireEventSynchronized(ColumnHeaderClicked, this,
					new StringEventArgs(flexButtonHeader.Tag as string));
			}
			catch {
			}
		}
		#endregion
	}
}
