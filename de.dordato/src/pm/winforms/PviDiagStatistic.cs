/*
 * A WinForms user control that shows the communication statistics held by a PviCom: counters, an
 * error-code hit list and the list of objects that had errors. A timer reads pviCom.statistics on
 * each tick and writes the values into read-only PmEdit fields and a list view. Setting PviCom
 * fills the licence field once. The reset button and ClearStatistic both clear the statistics of
 * the assigned PviCom, so PviCom must be set before the timer runs or either of them is used. An
 * exception during a refresh turns the timer off and is passed to ErrorHandling.Raise.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.interfaces;
using de.dordato.pm;
using de.dordato.util;
using de.dordato.winforms;



namespace de.dordato.pm.winforms 
{
	//--------------------------------------------------------------
	[ToolboxBitmap(typeof(PviCom))]
	[ToolboxItem(true)]    
	public class PviDiagStatistic : System.Windows.Forms.UserControl, NonTranslatable, ISupportInitialize 
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblPviObjectsErr;
		/// <summary>
		/// Fires every 1000 ms once enabled. A WinForms Timer starts disabled, so the host has to
		/// switch it on through TimerRefreshActivated.
		/// </summary>
		private System.Windows.Forms.Timer timerRefresh;
		private de.dordato.winforms.FlexBox flexBox1;
		private PmEdit pmEditPviRecvErrCnt;
		private PmEdit pmEditPviRecvCnt;
		private PmEdit pmEditPviSendErrCnt;
		private PmEdit pmEditPviSendCnt;
		private PmEdit pmEditPviObjectCnt;
		private Button btnResetStatistic;
		private de.dordato.winforms.FlexBox flexBox2;
		private PmListView pmListViewPviErrObjects;
		private ColumnHeader columnHeader1;
		private de.dordato.winforms.FlexBox flexBox3;
		private PmEdit pmEditPviErr;
		private PmEdit pmEditPviErrCnt;
	    private Label label1;
	    private Label lblPviErrObjectsCnt;
		private de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
		private PmEdit pmEditPviLicenceInfo;
		//--------------------------------------------------------------
	    public PviDiagStatistic() 
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}
		//--------------------------------------------------------------
		protected override void Dispose( bool disposing )
		// Clean up any resources being used.
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		//--------------------------------------------------------------
		private int initializeDepth = 0;
		/// <summary>
		/// Source of every value shown here. It is null until the PviCom property is set.
		/// </summary>
		private PviCom pviCom = null;

		private void PerformInit()
		{
			if (initializeDepth < 1)
			{
				// do nothing...
			}
		}
		//--------------------------------------------------------------
		public void BeginInit()
		{
			// Counts nested BeginInit calls, so that only the outermost EndInit reaches
			// PerformInit.
			initializeDepth++;
		}
		//--------------------------------------------------------------
		public void EndInit()
		{
			initializeDepth--;
			if (initializeDepth < 1)
				PerformInit();
		}
		//--------------------------------------------------------------
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.lblPviObjectsErr = new System.Windows.Forms.Label();
			this.timerRefresh = new System.Windows.Forms.Timer(this.components);
			this.flexBox1 = new de.dordato.winforms.FlexBox();
			this.pmEditPviObjectCnt = new de.dordato.pm.winforms.PmEdit();
			this.pmEditPviSendCnt = new de.dordato.pm.winforms.PmEdit();
			this.pmEditPviSendErrCnt = new de.dordato.pm.winforms.PmEdit();
			this.pmEditPviRecvCnt = new de.dordato.pm.winforms.PmEdit();
			this.pmEditPviRecvErrCnt = new de.dordato.pm.winforms.PmEdit();
			this.btnResetStatistic = new System.Windows.Forms.Button();
			this.flexBox2 = new de.dordato.winforms.FlexBox();
			this.lblPviErrObjectsCnt = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.pmListViewPviErrObjects = new de.dordato.pm.winforms.PmListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.flexBox3 = new de.dordato.winforms.FlexBox();
			this.pmEditPviErrCnt = new de.dordato.pm.winforms.PmEdit();
			this.pmEditPviErr = new de.dordato.pm.winforms.PmEdit();
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			this.pmEditPviLicenceInfo = new de.dordato.pm.winforms.PmEdit();
			this.flexBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviObjectCnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviSendCnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviSendErrCnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviRecvCnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviRecvErrCnt)).BeginInit();
			this.flexBox2.SuspendLayout();
			this.flexBox3.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviErrCnt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviErr)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviLicenceInfo)).BeginInit();
			this.SuspendLayout();
			// 
			// lblPviObjectsErr
			// 
			this.lblPviObjectsErr.Location = new System.Drawing.Point(0, 0);
			this.lblPviObjectsErr.Name = "lblPviObjectsErr";
			this.lblPviObjectsErr.Size = new System.Drawing.Size(100, 23);
			this.lblPviObjectsErr.TabIndex = 0;
			this.winFormTranslator.SetTranslate(this.lblPviObjectsErr, true);
			// 
			// timerRefresh
			// 
			this.timerRefresh.Interval = 1000;
			this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
			// 
			// flexBox1
			// 
			this.flexBox1.Controls.Add(this.pmEditPviObjectCnt);
			this.flexBox1.Controls.Add(this.pmEditPviSendCnt);
			this.flexBox1.Controls.Add(this.pmEditPviSendErrCnt);
			this.flexBox1.Controls.Add(this.pmEditPviRecvCnt);
			this.flexBox1.Controls.Add(this.pmEditPviRecvErrCnt);
			this.flexBox1.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexBox1.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBox1.Location = new System.Drawing.Point(8, 8);
			this.flexBox1.Name = "flexBox1";
			this.flexBox1.Size = new System.Drawing.Size(352, 144);
			this.flexBox1.TabIndex = 1;
			this.flexBox1.Text = "Statistik Zählwerte";
			this.winFormTranslator.SetTranslate(this.flexBox1, true);
			// 
			// pmEditPviObjectCnt
			// 
			this.pmEditPviObjectCnt.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
			this.pmEditPviObjectCnt.LabelSizeRel = 60;
			this.pmEditPviObjectCnt.Location = new System.Drawing.Point(16, 112);
			this.pmEditPviObjectCnt.Name = "pmEditPviObjectCnt";
			this.pmEditPviObjectCnt.NavGroupId = "";
			this.pmEditPviObjectCnt.NavOperator = null;
			this.pmEditPviObjectCnt.PmAttributes = "DataType=int;Label=Anzahl PVI-Objekte;";
			this.pmEditPviObjectCnt.PmDataViewName = "";
			this.pmEditPviObjectCnt.PmId = "PviObjectCnt";
			this.pmEditPviObjectCnt.PmMiniTouchKeyboardActive = false;
			this.pmEditPviObjectCnt.PmRowsOffset = 0;
			this.pmEditPviObjectCnt.ReadOnly = true;
			this.pmEditPviObjectCnt.Size = new System.Drawing.Size(320, 24);
			this.pmEditPviObjectCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviObjectCnt.TabIndex = 9;
			// 
			// pmEditPviSendCnt
			// 
			this.pmEditPviSendCnt.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
			this.pmEditPviSendCnt.LabelSizeRel = 60;
			this.pmEditPviSendCnt.Location = new System.Drawing.Point(16, 88);
			this.pmEditPviSendCnt.Name = "pmEditPviSendCnt";
			this.pmEditPviSendCnt.NavGroupId = "";
			this.pmEditPviSendCnt.NavOperator = null;
			this.pmEditPviSendCnt.PmAttributes = "DataType=int;Label=Senden Gesamt;";
			this.pmEditPviSendCnt.PmDataViewName = "";
			this.pmEditPviSendCnt.PmId = "PviSendCnt";
			this.pmEditPviSendCnt.PmMiniTouchKeyboardActive = false;
			this.pmEditPviSendCnt.PmRowsOffset = 0;
			this.pmEditPviSendCnt.ReadOnly = true;
			this.pmEditPviSendCnt.Size = new System.Drawing.Size(320, 24);
			this.pmEditPviSendCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviSendCnt.TabIndex = 8;
			// 
			// pmEditPviSendErrCnt
			// 
			this.pmEditPviSendErrCnt.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
			this.pmEditPviSendErrCnt.LabelSizeRel = 60;
			this.pmEditPviSendErrCnt.Location = new System.Drawing.Point(16, 64);
			this.pmEditPviSendErrCnt.Name = "pmEditPviSendErrCnt";
			this.pmEditPviSendErrCnt.NavGroupId = "";
			this.pmEditPviSendErrCnt.NavOperator = null;
			this.pmEditPviSendErrCnt.PmAttributes = "DataType=int;Label=Senden Fehler;";
			this.pmEditPviSendErrCnt.PmDataViewName = "";
			this.pmEditPviSendErrCnt.PmId = "PviSendErrCnt";
			this.pmEditPviSendErrCnt.PmMiniTouchKeyboardActive = false;
			this.pmEditPviSendErrCnt.PmRowsOffset = 0;
			this.pmEditPviSendErrCnt.ReadOnly = true;
			this.pmEditPviSendErrCnt.Size = new System.Drawing.Size(320, 24);
			this.pmEditPviSendErrCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviSendErrCnt.TabIndex = 7;
			// 
			// pmEditPviRecvCnt
			// 
			this.pmEditPviRecvCnt.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
			this.pmEditPviRecvCnt.LabelSizeRel = 60;
			this.pmEditPviRecvCnt.Location = new System.Drawing.Point(16, 40);
			this.pmEditPviRecvCnt.Name = "pmEditPviRecvCnt";
			this.pmEditPviRecvCnt.NavGroupId = "";
			this.pmEditPviRecvCnt.NavOperator = null;
			this.pmEditPviRecvCnt.PmAttributes = "DataType=int;Label=Empfang Gesamt;";
			this.pmEditPviRecvCnt.PmDataViewName = "";
			this.pmEditPviRecvCnt.PmId = "PviRecvCnt";
			this.pmEditPviRecvCnt.PmMiniTouchKeyboardActive = false;
			this.pmEditPviRecvCnt.PmRowsOffset = 0;
			this.pmEditPviRecvCnt.ReadOnly = true;
			this.pmEditPviRecvCnt.Size = new System.Drawing.Size(320, 24);
			this.pmEditPviRecvCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviRecvCnt.TabIndex = 6;
			// 
			// pmEditPviRecvErrCnt
			// 
			this.pmEditPviRecvErrCnt.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Left;
			this.pmEditPviRecvErrCnt.LabelSizeRel = 60;
			this.pmEditPviRecvErrCnt.Location = new System.Drawing.Point(16, 16);
			this.pmEditPviRecvErrCnt.Name = "pmEditPviRecvErrCnt";
			this.pmEditPviRecvErrCnt.NavGroupId = "";
			this.pmEditPviRecvErrCnt.NavOperator = null;
			this.pmEditPviRecvErrCnt.PmAttributes = "DataType=int;Label=Empfang Fehler;";
			this.pmEditPviRecvErrCnt.PmDataViewName = "";
			this.pmEditPviRecvErrCnt.PmId = "PviRecvErrCnt";
			this.pmEditPviRecvErrCnt.PmMiniTouchKeyboardActive = false;
			this.pmEditPviRecvErrCnt.PmRowsOffset = 0;
			this.pmEditPviRecvErrCnt.ReadOnly = true;
			this.pmEditPviRecvErrCnt.Size = new System.Drawing.Size(320, 24);
			this.pmEditPviRecvErrCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviRecvErrCnt.TabIndex = 5;
			// 
			// btnResetStatistic
			// 
			this.btnResetStatistic.Location = new System.Drawing.Point(536, 8);
			this.btnResetStatistic.Name = "btnResetStatistic";
			this.btnResetStatistic.Size = new System.Drawing.Size(96, 48);
			this.btnResetStatistic.TabIndex = 2;
			this.btnResetStatistic.Text = "Statistik löschen";
			this.winFormTranslator.SetTranslate(this.btnResetStatistic, true);
			this.btnResetStatistic.Click += new System.EventHandler(this.btnResetStatistic_Click);
			// 
			// flexBox2
			// 
			this.flexBox2.Controls.Add(this.lblPviErrObjectsCnt);
			this.flexBox2.Controls.Add(this.label1);
			this.flexBox2.Controls.Add(this.pmListViewPviErrObjects);
			this.flexBox2.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexBox2.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBox2.Location = new System.Drawing.Point(8, 160);
			this.flexBox2.Name = "flexBox2";
			this.flexBox2.Size = new System.Drawing.Size(352, 216);
			this.flexBox2.TabIndex = 3;
			this.flexBox2.Text = "PVI-Objekte nach Fehlerhäufigkeit";
			this.winFormTranslator.SetTranslate(this.flexBox2, true);
			// 
			// lblPviErrObjectsCnt
			// 
			this.lblPviErrObjectsCnt.Location = new System.Drawing.Point(288, 8);
			this.lblPviErrObjectsCnt.Name = "lblPviErrObjectsCnt";
			this.lblPviErrObjectsCnt.Size = new System.Drawing.Size(56, 16);
			this.lblPviErrObjectsCnt.TabIndex = 3;
			this.lblPviErrObjectsCnt.Text = "0";
			this.winFormTranslator.SetTranslate(this.lblPviErrObjectsCnt, false);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(184, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Anzahl:";
			this.winFormTranslator.SetTranslate(this.label1, true);
			// 
			// pmListViewPviErrObjects
			// 
			this.pmListViewPviErrObjects.AutoColumnConstraints = "100%;";
			this.pmListViewPviErrObjects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
			this.pmListViewPviErrObjects.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
			this.pmListViewPviErrObjects.FullRowSelect = true;
			this.pmListViewPviErrObjects.GridLines = true;
			this.pmListViewPviErrObjects.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.pmListViewPviErrObjects.Location = new System.Drawing.Point(8, 24);
			this.pmListViewPviErrObjects.MultiSelect = false;
			this.pmListViewPviErrObjects.Name = "pmListViewPviErrObjects";
			this.pmListViewPviErrObjects.Size = new System.Drawing.Size(336, 184);
			this.pmListViewPviErrObjects.TabIndex = 1;
			this.winFormTranslator.SetTranslate(this.pmListViewPviErrObjects, true);
			this.pmListViewPviErrObjects.UseCompatibleStateImageBehavior = false;
			this.pmListViewPviErrObjects.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "";
			this.columnHeader1.Width = 332;
			// 
			// flexBox3
			// 
			this.flexBox3.Controls.Add(this.pmEditPviErrCnt);
			this.flexBox3.Controls.Add(this.pmEditPviErr);
			this.flexBox3.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexBox3.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBox3.Location = new System.Drawing.Point(368, 160);
			this.flexBox3.Name = "flexBox3";
			this.flexBox3.Size = new System.Drawing.Size(264, 216);
			this.flexBox3.TabIndex = 4;
			this.flexBox3.Text = "PVI-Fehler nach Fehlerhäufigkeit";
			this.winFormTranslator.SetTranslate(this.flexBox3, true);
			// 
			// pmEditPviErrCnt
			// 
			this.pmEditPviErrCnt.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Bottom_Left;
			this.pmEditPviErrCnt.LabelSizeRel = 12;
			this.pmEditPviErrCnt.Location = new System.Drawing.Point(136, 24);
			this.pmEditPviErrCnt.Name = "pmEditPviErrCnt";
			this.pmEditPviErrCnt.NavGroupId = "";
			this.pmEditPviErrCnt.NavOperator = null;
			this.pmEditPviErrCnt.PmAttributes = "DataType=int;Label=Anzahl;ArraySize=7;";
			this.pmEditPviErrCnt.PmDataViewName = "";
			this.pmEditPviErrCnt.PmId = "PviErrCnt";
			this.pmEditPviErrCnt.PmMiniTouchKeyboardActive = false;
			this.pmEditPviErrCnt.PmRowsDisplayed = 7;
			this.pmEditPviErrCnt.PmRowsOffset = 0;
			this.pmEditPviErrCnt.ReadOnly = true;
			this.pmEditPviErrCnt.Size = new System.Drawing.Size(112, 184);
			this.pmEditPviErrCnt.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviErrCnt.TabIndex = 5;
			// 
			// pmEditPviErr
			// 
			this.pmEditPviErr.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Bottom_Left;
			this.pmEditPviErr.LabelSizeRel = 12;
			this.pmEditPviErr.Location = new System.Drawing.Point(16, 24);
			this.pmEditPviErr.Name = "pmEditPviErr";
			this.pmEditPviErr.NavGroupId = "";
			this.pmEditPviErr.NavOperator = null;
			this.pmEditPviErr.PmAttributes = "DataType=int;Label=PVI-Fehler;ArraySize=7;";
			this.pmEditPviErr.PmDataViewName = "";
			this.pmEditPviErr.PmId = "PviErr";
			this.pmEditPviErr.PmMiniTouchKeyboardActive = false;
			this.pmEditPviErr.PmRowsDisplayed = 7;
			this.pmEditPviErr.PmRowsOffset = 0;
			this.pmEditPviErr.ReadOnly = true;
			this.pmEditPviErr.Size = new System.Drawing.Size(112, 184);
			this.pmEditPviErr.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviErr.TabIndex = 4;
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = this;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// pmEditPviLicenceInfo
			// 
			this.pmEditPviLicenceInfo.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditPviLicenceInfo.Location = new System.Drawing.Point(368, 113);
			this.pmEditPviLicenceInfo.Name = "pmEditPviLicenceInfo";
			this.pmEditPviLicenceInfo.NavGroupId = "";
			this.pmEditPviLicenceInfo.NavOperator = null;
			this.pmEditPviLicenceInfo.PmAttributes = "DataType=String;Label=PVI Lizenz-Info;";
			this.pmEditPviLicenceInfo.PmDataViewName = "";
			this.pmEditPviLicenceInfo.PmId = "PviLicenceInfo";
			this.pmEditPviLicenceInfo.PmMiniTouchKeyboardActive = false;
			this.pmEditPviLicenceInfo.PmRowsOffset = 0;
			this.pmEditPviLicenceInfo.ReadOnly = true;
			this.pmEditPviLicenceInfo.Size = new System.Drawing.Size(264, 39);
			this.pmEditPviLicenceInfo.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPviLicenceInfo.TabIndex = 4;
			// 
			// PviDiagStatistic
			// 
			this.Controls.Add(this.flexBox3);
			this.Controls.Add(this.pmEditPviLicenceInfo);
			this.Controls.Add(this.flexBox2);
			this.Controls.Add(this.btnResetStatistic);
			this.Controls.Add(this.flexBox1);
			this.Name = "PviDiagStatistic";
			this.Size = new System.Drawing.Size(640, 384);
			this.flexBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviObjectCnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviSendCnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviSendErrCnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviRecvCnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviRecvErrCnt)).EndInit();
			this.flexBox2.ResumeLayout(false);
			this.flexBox3.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviErrCnt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviErr)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPviLicenceInfo)).EndInit();
			this.ResumeLayout(false);

		}
		//--------------------------------------------------------------
		[Browsable(false)]
		public PviCom PviCom 
		{
			set
			{
				this.pviCom = value;
				// A null PviCom clears the licence field to an empty string instead of leaving an
				// old value in it.
				if (pviCom != null)
					pmEditPviLicenceInfo.SetValue(0, pviCom.GetLicenceInfo());
				else
					pmEditPviLicenceInfo.SetValue(0, "");
			}
			get
			{
				return  this.pviCom;
			}
		}
		//--------------------------------------------------------------
		[Browsable(false)]
		public bool TimerRefreshActivated
		{
			set {timerRefresh.Enabled = value;}
			get {return timerRefresh.Enabled;}
		}
		//--------------------------------------------------------------
	    public void ClearStatistic()
	    {
	        pviCom.statistics.clearStatistics();
		}
		//--------------------------------------------------------------
		public void PviErrObjectsScroll(bool bUp)
		{
			
			// move in ListView PviErrorObjects
			if (pmListViewPviErrObjects.Items.Count > 0)
			{
				// Selecting and focusing the list makes the highlight visible. When no row is
				// focused yet, the first row becomes the starting point.
				pmListViewPviErrObjects.Select();
				pmListViewPviErrObjects.Focus();
				ListViewItem focusedItem = pmListViewPviErrObjects.FocusedItem;
				if (focusedItem == null)
					focusedItem = pmListViewPviErrObjects.Items[0];
				focusedItem.Selected = true;
				// MultiSelect is false, so there is at most one selected item. Moving stops at
				// either end: going up from index 0 leaves the selection where it is.
				int nSelectedIndex = pmListViewPviErrObjects.SelectedItems[0].Index;
				if (bUp)
				{
					if (nSelectedIndex > 0)
					{
						nSelectedIndex--;
						pmListViewPviErrObjects.Items[nSelectedIndex].Focused = true;
						pmListViewPviErrObjects.Items[nSelectedIndex].Selected = true;
					}
						
				}
				else
				{
					if (nSelectedIndex < pmListViewPviErrObjects.Items.Count-1)
					{
						nSelectedIndex++;
						pmListViewPviErrObjects.Items[nSelectedIndex].Focused = true;
						pmListViewPviErrObjects.Items[nSelectedIndex].Selected = true;
					}
				}
				// Scrolls so that the row now selected is on screen, even when it did not move.
				pmListViewPviErrObjects.EnsureVisible(nSelectedIndex);
			}
		}
		//--------------------------------------------------------------
		private int nPviErrObjectsCnt = 0;
		//--------------------------------------------------------------
		private void timerRefresh_Tick(object sender, System.EventArgs e)
		{
			Statistics statistics;
			// PVI Zählwerte
			try
			{
				statistics = pviCom.statistics;
				pmEditPviObjectCnt.SetValue(0, statistics.PviObjectCnt.ToString());
				pmEditPviSendErrCnt.SetValue(0, statistics.nPviSendErrCnt.ToString());
				pmEditPviSendCnt.SetValue(0, statistics.nPviSendCnt.ToString());
				pmEditPviRecvCnt.SetValue(0, statistics.nPviRecvCnt.ToString());
				pmEditPviRecvErrCnt.SetValue(0, statistics.nPviRecvErrCnt.ToString());
				
				// PVI Fehlerhäufigkeit
				int nErrCntRowsDisplayed = pmEditPviErr.PmRowsDisplayed;
				// Each row holds an error code in column 0, shown in pmEditPviErr, and its count
				// in column 1, shown in pmEditPviErrCnt. The number of rows follows
				// PmRowsDisplayed, which is set to 7.
				int [,]nErrorHitList = statistics.getErrorHitlist(nErrCntRowsDisplayed);
				for (int i=0; i<nErrCntRowsDisplayed; i++)
				{
					pmEditPviErr.SetValue(i, nErrorHitList[i,0].ToString());
					pmEditPviErrCnt.SetValue(i, nErrorHitList[i,1].ToString());	
				}
			}
			catch(Exception ex)
			{
				// Turning the timer off keeps the same exception from being raised again every
				// second. TimerRefreshActivated must be set again to resume.
				timerRefresh.Enabled = false;
				ErrorHandling.Raise(ex);
			}

			// PVI-Objekte mit Fehlehäufigkeit
			try
			{
                PviObject[] pviErrObjects = pviCom.statistics.getErrorPviObjectList();
				// The list is rebuilt only when the number of objects changes. Otherwise the row
				// texts are overwritten in place, in array order. For example, 3 objects last tick
				// and 3 now means only the three texts are refreshed.
				if (pviErrObjects.Length != nPviErrObjectsCnt)
				{
					pmListViewPviErrObjects.BeginUpdate();
					pmListViewPviErrObjects.HideSelection = true;
					pmListViewPviErrObjects.Items.Clear();
						
					// add all items
                    foreach(PviObject fe in pviErrObjects)
					{
						ListViewItem item = new ListViewItem();
						item.Text = fe.ConnectionDescription;
						pmListViewPviErrObjects.Items.Add(item);
					}
					// Stored for the length comparison on the next tick and shown in the count
					// label.
					nPviErrObjectsCnt = pviErrObjects.Length;
					lblPviErrObjectsCnt.Text = nPviErrObjectsCnt.ToString();	

					pmListViewPviErrObjects.EndUpdate();		
				}
				else
				{
					int n = 0;
					// update connection description
                    foreach(PviObject fe in pviErrObjects)
					{
						pmListViewPviErrObjects.Items[n].Text = fe.ConnectionDescription;
						n++;
					}
				}
			}
			catch(Exception ex)
			{
				timerRefresh.Enabled = false;
				ErrorHandling.Raise(ex);
			}
		}
		//--------------------------------------------------------------
		private void btnResetStatistic_Click(object sender, System.EventArgs e)
		{
			// Same effect as ClearStatistic. The fields show the cleared values only after the
			// next timer tick.
			pviCom.statistics.clearStatistics();
		}
		//--------------------------------------------------------------
	}
}
