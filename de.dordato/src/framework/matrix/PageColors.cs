/*
 * Shows a page of twenty PmEdit fields bound by PmId to "Design." entries of the "SetupView" data
 * view; eighteen open a color dialog and the two bitmap fields take plain text. Only after the
 * inherited navigation helper raises Connected does the page subscribe to FontsChanged, which then
 * gives every control the smaller text font.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using de.dordato.framework;
using de.dordato.winforms;
using de.dordato.pm;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix {
	[ToolboxItem(false)]
	public class PageColors : Page
	{
		protected PmEdit pmEditBitmapPrefix;
		protected PmEdit pmEditBitmapPostfix;

		protected PmEdit pmEditHeaderBackgroundColor;
		protected PmEdit pmEditHeaderForegroundColor;
		protected PmEdit pmEditBodyBackgroundColor;
		protected PmEdit pmEditBodyForegroundColor;

		protected PmEdit pmEditFlexButtonDefaultBackgroundColor;
		protected PmEdit pmEditFlexButtonDefaultForegroundColor;
		protected PmEdit pmEditFlexButtonSelectedBackgroundColor;
		protected PmEdit pmEditFlexButtonSelectedForegroundColor;

		protected PmEdit pmEditFlexColumnBackgroundColor;
		protected PmEdit pmEditFlexColumnForegroundColor;
        protected PmEdit pmEditFlexColumnHeaderBackgroundColor;
		protected PmEdit pmEditFlexColumnHeaderForegroundColor;

		protected PmEdit pmEditTaskBarBackgroundColor;
		protected PmEdit pmEditTaskBarForegroundColor;
		protected PmEdit pmEditTaskBarSelectedBackgroundColor;
		protected PmEdit pmEditTaskBarSelectedForegroundColor;

		protected PmEdit pmEditDialogBoxMessageBackgroundcolor;
		protected PmEdit pmEditDialogBoxMessageForegroundcolor;


		System.ComponentModel.IContainer components;

		public PageColors()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Releases the components container only on explicit disposal, then lets the base page
		/// clean up.
		/// </summary>
		protected override void Dispose( bool disposing )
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

		#region Component Designer generated code
		/// <summary>
		/// Edits sit in two columns at x 8 and 328, each 304 by 24, mostly 32 pixels apart, inside
		/// the 640 by 384 page.
		/// </summary>
		private void InitializeComponent()
		{
			this.pmEditBitmapPrefix = new de.dordato.pm.winforms.PmEdit();
			this.pmEditBitmapPostfix = new de.dordato.pm.winforms.PmEdit();
			this.pmEditHeaderBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditHeaderForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditBodyBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditBodyForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexButtonDefaultBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexButtonDefaultForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexButtonSelectedBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexButtonSelectedForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexColumnBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexColumnForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexColumnHeaderBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFlexColumnHeaderForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditTaskBarBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditTaskBarForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditTaskBarSelectedBackgroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditTaskBarSelectedForegroundColor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditDialogBoxMessageBackgroundcolor = new de.dordato.pm.winforms.PmEdit();
			this.pmEditDialogBoxMessageForegroundcolor = new de.dordato.pm.winforms.PmEdit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBitmapPrefix)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBitmapPostfix)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditHeaderBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditHeaderForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBodyBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBodyForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonDefaultBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonDefaultForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonSelectedBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonSelectedForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnHeaderBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnHeaderForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarSelectedBackgroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarSelectedForegroundColor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDialogBoxMessageBackgroundcolor)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDialogBoxMessageForegroundcolor)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			// 
			// pmEditBitmapPrefix
			// 
			this.pmEditBitmapPrefix.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditBitmapPrefix.Location = new System.Drawing.Point(8, 8);
			this.pmEditBitmapPrefix.Name = "pmEditBitmapPrefix";
			this.pmEditBitmapPrefix.NavGroupId = "";
			this.pmEditBitmapPrefix.NavOperator = null;
			this.pmEditBitmapPrefix.PmAttributes = "";
			this.pmEditBitmapPrefix.PmDataViewName = "SetupView";
			this.pmEditBitmapPrefix.PmId = "Design.BitmapPrefix";
			this.pmEditBitmapPrefix.PmMiniTouchKeyboardActive = false;
			this.pmEditBitmapPrefix.PmRowsOffset = 0;
			this.pmEditBitmapPrefix.ReadOnly = false;
			this.pmEditBitmapPrefix.Size = new System.Drawing.Size(304, 24);
			this.pmEditBitmapPrefix.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditBitmapPrefix.TabIndex = 0;
			// 
			// pmEditBitmapPostfix
			// 
			this.pmEditBitmapPostfix.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditBitmapPostfix.Location = new System.Drawing.Point(8, 40);
			this.pmEditBitmapPostfix.Name = "pmEditBitmapPostfix";
			this.pmEditBitmapPostfix.NavGroupId = "";
			this.pmEditBitmapPostfix.NavOperator = null;
			this.pmEditBitmapPostfix.PmAttributes = "";
			this.pmEditBitmapPostfix.PmDataViewName = "SetupView";
			this.pmEditBitmapPostfix.PmId = "Design.BitmapPostfix";
			this.pmEditBitmapPostfix.PmMiniTouchKeyboardActive = false;
			this.pmEditBitmapPostfix.PmRowsOffset = 0;
			this.pmEditBitmapPostfix.ReadOnly = false;
			this.pmEditBitmapPostfix.Size = new System.Drawing.Size(304, 24);
			this.pmEditBitmapPostfix.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditBitmapPostfix.TabIndex = 0;
			// 
			// pmEditHeaderBackgroundColor
			// 
			this.pmEditHeaderBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditHeaderBackgroundColor.Location = new System.Drawing.Point(8, 80);
			this.pmEditHeaderBackgroundColor.Name = "pmEditHeaderBackgroundColor";
			this.pmEditHeaderBackgroundColor.NavGroupId = "";
			this.pmEditHeaderBackgroundColor.NavOperator = null;
			this.pmEditHeaderBackgroundColor.PmAttributes = "";
			this.pmEditHeaderBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditHeaderBackgroundColor.PmId = "Design.HeaderBackgroundColor";
			this.pmEditHeaderBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditHeaderBackgroundColor.PmRowsOffset = 0;
			this.pmEditHeaderBackgroundColor.ReadOnly = false;
			this.pmEditHeaderBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditHeaderBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditHeaderBackgroundColor.TabIndex = 0;
			// 
			// pmEditHeaderForegroundColor
			// 
			this.pmEditHeaderForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditHeaderForegroundColor.Location = new System.Drawing.Point(8, 112);
			this.pmEditHeaderForegroundColor.Name = "pmEditHeaderForegroundColor";
			this.pmEditHeaderForegroundColor.NavGroupId = "";
			this.pmEditHeaderForegroundColor.NavOperator = null;
			this.pmEditHeaderForegroundColor.PmAttributes = "";
			this.pmEditHeaderForegroundColor.PmDataViewName = "SetupView";
			this.pmEditHeaderForegroundColor.PmId = "Design.HeaderForegroundColor";
			this.pmEditHeaderForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditHeaderForegroundColor.PmRowsOffset = 0;
			this.pmEditHeaderForegroundColor.ReadOnly = false;
			this.pmEditHeaderForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditHeaderForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditHeaderForegroundColor.TabIndex = 0;
			// 
			// pmEditBodyBackgroundColor
			// 
			this.pmEditBodyBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditBodyBackgroundColor.Location = new System.Drawing.Point(8, 144);
			this.pmEditBodyBackgroundColor.Name = "pmEditBodyBackgroundColor";
			this.pmEditBodyBackgroundColor.NavGroupId = "";
			this.pmEditBodyBackgroundColor.NavOperator = null;
			this.pmEditBodyBackgroundColor.PmAttributes = "";
			this.pmEditBodyBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditBodyBackgroundColor.PmId = "Design.BodyBackgroundColor";
			this.pmEditBodyBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditBodyBackgroundColor.PmRowsOffset = 0;
			this.pmEditBodyBackgroundColor.ReadOnly = false;
			this.pmEditBodyBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditBodyBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditBodyBackgroundColor.TabIndex = 0;
			// 
			// pmEditBodyForegroundColor
			// 
			this.pmEditBodyForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditBodyForegroundColor.Location = new System.Drawing.Point(8, 176);
			this.pmEditBodyForegroundColor.Name = "pmEditBodyForegroundColor";
			this.pmEditBodyForegroundColor.NavGroupId = "";
			this.pmEditBodyForegroundColor.NavOperator = null;
			this.pmEditBodyForegroundColor.PmAttributes = "";
			this.pmEditBodyForegroundColor.PmDataViewName = "SetupView";
			this.pmEditBodyForegroundColor.PmId = "Design.BodyForegroundColor";
			this.pmEditBodyForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditBodyForegroundColor.PmRowsOffset = 0;
			this.pmEditBodyForegroundColor.ReadOnly = false;
			this.pmEditBodyForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditBodyForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditBodyForegroundColor.TabIndex = 0;
			// 
			// pmEditFlexButtonDefaultBackgroundColor
			// 
			this.pmEditFlexButtonDefaultBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexButtonDefaultBackgroundColor.Location = new System.Drawing.Point(328, 8);
			this.pmEditFlexButtonDefaultBackgroundColor.Name = "pmEditFlexButtonDefaultBackgroundColor";
			this.pmEditFlexButtonDefaultBackgroundColor.NavGroupId = "";
			this.pmEditFlexButtonDefaultBackgroundColor.NavOperator = null;
			this.pmEditFlexButtonDefaultBackgroundColor.PmAttributes = "";
			this.pmEditFlexButtonDefaultBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexButtonDefaultBackgroundColor.PmId = "Design.FlexButtonDefaultBackgroundColor";
			this.pmEditFlexButtonDefaultBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexButtonDefaultBackgroundColor.PmRowsOffset = 0;
			this.pmEditFlexButtonDefaultBackgroundColor.ReadOnly = false;
			this.pmEditFlexButtonDefaultBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexButtonDefaultBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexButtonDefaultBackgroundColor.TabIndex = 0;
			// 
			// pmEditFlexButtonDefaultForegroundColor
			// 
			this.pmEditFlexButtonDefaultForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexButtonDefaultForegroundColor.Location = new System.Drawing.Point(328, 40);
			this.pmEditFlexButtonDefaultForegroundColor.Name = "pmEditFlexButtonDefaultForegroundColor";
			this.pmEditFlexButtonDefaultForegroundColor.NavGroupId = "";
			this.pmEditFlexButtonDefaultForegroundColor.NavOperator = null;
			this.pmEditFlexButtonDefaultForegroundColor.PmAttributes = "";
			this.pmEditFlexButtonDefaultForegroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexButtonDefaultForegroundColor.PmId = "Design.FlexButtonDefaultForegroundColor";
			this.pmEditFlexButtonDefaultForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexButtonDefaultForegroundColor.PmRowsOffset = 0;
			this.pmEditFlexButtonDefaultForegroundColor.ReadOnly = false;
			this.pmEditFlexButtonDefaultForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexButtonDefaultForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexButtonDefaultForegroundColor.TabIndex = 0;
			// 
			// pmEditFlexButtonSelectedBackgroundColor
			// 
			this.pmEditFlexButtonSelectedBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexButtonSelectedBackgroundColor.Location = new System.Drawing.Point(328, 72);
			this.pmEditFlexButtonSelectedBackgroundColor.Name = "pmEditFlexButtonSelectedBackgroundColor";
			this.pmEditFlexButtonSelectedBackgroundColor.NavGroupId = "";
			this.pmEditFlexButtonSelectedBackgroundColor.NavOperator = null;
			this.pmEditFlexButtonSelectedBackgroundColor.PmAttributes = "";
			this.pmEditFlexButtonSelectedBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexButtonSelectedBackgroundColor.PmId = "Design.FlexButtonSelectedBackgroundColor";
			this.pmEditFlexButtonSelectedBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexButtonSelectedBackgroundColor.PmRowsOffset = 0;
			this.pmEditFlexButtonSelectedBackgroundColor.ReadOnly = false;
			this.pmEditFlexButtonSelectedBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexButtonSelectedBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexButtonSelectedBackgroundColor.TabIndex = 0;
			// 
			// pmEditFlexButtonSelectedForegroundColor
			// 
			this.pmEditFlexButtonSelectedForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexButtonSelectedForegroundColor.Location = new System.Drawing.Point(328, 104);
			this.pmEditFlexButtonSelectedForegroundColor.Name = "pmEditFlexButtonSelectedForegroundColor";
			this.pmEditFlexButtonSelectedForegroundColor.NavGroupId = "";
			this.pmEditFlexButtonSelectedForegroundColor.NavOperator = null;
			this.pmEditFlexButtonSelectedForegroundColor.PmAttributes = "";
			this.pmEditFlexButtonSelectedForegroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexButtonSelectedForegroundColor.PmId = "Design.FlexButtonSelectedForegroundColor";
			this.pmEditFlexButtonSelectedForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexButtonSelectedForegroundColor.PmRowsOffset = 0;
			this.pmEditFlexButtonSelectedForegroundColor.ReadOnly = false;
			this.pmEditFlexButtonSelectedForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexButtonSelectedForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexButtonSelectedForegroundColor.TabIndex = 0;
			// 
			// pmEditFlexColumnBackgroundColor
			// 
			this.pmEditFlexColumnBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexColumnBackgroundColor.Location = new System.Drawing.Point(328, 136);
			this.pmEditFlexColumnBackgroundColor.Name = "pmEditFlexColumnBackgroundColor";
			this.pmEditFlexColumnBackgroundColor.NavGroupId = "";
			this.pmEditFlexColumnBackgroundColor.NavOperator = null;
			this.pmEditFlexColumnBackgroundColor.PmAttributes = "";
			this.pmEditFlexColumnBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexColumnBackgroundColor.PmId = "Design.FlexColumnBackgroundColor";
			this.pmEditFlexColumnBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexColumnBackgroundColor.PmRowsOffset = 0;
			this.pmEditFlexColumnBackgroundColor.ReadOnly = false;
			this.pmEditFlexColumnBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexColumnBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexColumnBackgroundColor.TabIndex = 0;
			// 
			// pmEditFlexColumnForegroundColor
			// 
			this.pmEditFlexColumnForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexColumnForegroundColor.Location = new System.Drawing.Point(328, 168);
			this.pmEditFlexColumnForegroundColor.Name = "pmEditFlexColumnForegroundColor";
			this.pmEditFlexColumnForegroundColor.NavGroupId = "";
			this.pmEditFlexColumnForegroundColor.NavOperator = null;
			this.pmEditFlexColumnForegroundColor.PmAttributes = "";
			this.pmEditFlexColumnForegroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexColumnForegroundColor.PmId = "Design.FlexColumnForegroundColor";
			this.pmEditFlexColumnForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexColumnForegroundColor.PmRowsOffset = 0;
			this.pmEditFlexColumnForegroundColor.ReadOnly = false;
			this.pmEditFlexColumnForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexColumnForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexColumnForegroundColor.TabIndex = 0;
			// 
			// pmEditFlexColumnHeaderBackgroundColor
			// 
			this.pmEditFlexColumnHeaderBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexColumnHeaderBackgroundColor.Location = new System.Drawing.Point(328, 200);
			this.pmEditFlexColumnHeaderBackgroundColor.Name = "pmEditFlexColumnHeaderBackgroundColor";
			this.pmEditFlexColumnHeaderBackgroundColor.NavGroupId = "";
			this.pmEditFlexColumnHeaderBackgroundColor.NavOperator = null;
			this.pmEditFlexColumnHeaderBackgroundColor.PmAttributes = "";
			this.pmEditFlexColumnHeaderBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexColumnHeaderBackgroundColor.PmId = "Design.FlexColumnHeaderBackgroundColor";
			this.pmEditFlexColumnHeaderBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexColumnHeaderBackgroundColor.PmRowsOffset = 0;
			this.pmEditFlexColumnHeaderBackgroundColor.ReadOnly = false;
			this.pmEditFlexColumnHeaderBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexColumnHeaderBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexColumnHeaderBackgroundColor.TabIndex = 0;
			// 
			// pmEditFlexColumnHeaderForegroundColor
			// 
			this.pmEditFlexColumnHeaderForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditFlexColumnHeaderForegroundColor.Location = new System.Drawing.Point(328, 232);
			this.pmEditFlexColumnHeaderForegroundColor.Name = "pmEditFlexColumnHeaderForegroundColor";
			this.pmEditFlexColumnHeaderForegroundColor.NavGroupId = "";
			this.pmEditFlexColumnHeaderForegroundColor.NavOperator = null;
			this.pmEditFlexColumnHeaderForegroundColor.PmAttributes = "";
			this.pmEditFlexColumnHeaderForegroundColor.PmDataViewName = "SetupView";
			this.pmEditFlexColumnHeaderForegroundColor.PmId = "Design.FlexColumnHeaderForegroundColor";
			this.pmEditFlexColumnHeaderForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditFlexColumnHeaderForegroundColor.PmRowsOffset = 0;
			this.pmEditFlexColumnHeaderForegroundColor.ReadOnly = false;
			this.pmEditFlexColumnHeaderForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditFlexColumnHeaderForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditFlexColumnHeaderForegroundColor.TabIndex = 0;
			// 
			// pmEditTaskBarBackgroundColor
			// 
			this.pmEditTaskBarBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditTaskBarBackgroundColor.Location = new System.Drawing.Point(8, 232);
			this.pmEditTaskBarBackgroundColor.Name = "pmEditTaskBarBackgroundColor";
			this.pmEditTaskBarBackgroundColor.NavGroupId = "";
			this.pmEditTaskBarBackgroundColor.NavOperator = null;
			this.pmEditTaskBarBackgroundColor.PmAttributes = "";
			this.pmEditTaskBarBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditTaskBarBackgroundColor.PmId = "Design.TaskBarBackgroundColor";
			this.pmEditTaskBarBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditTaskBarBackgroundColor.PmRowsOffset = 0;
			this.pmEditTaskBarBackgroundColor.ReadOnly = false;
			this.pmEditTaskBarBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditTaskBarBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditTaskBarBackgroundColor.TabIndex = 0;
			// 
			// pmEditTaskBarForegroundColor
			// 
			this.pmEditTaskBarForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditTaskBarForegroundColor.Location = new System.Drawing.Point(8, 264);
			this.pmEditTaskBarForegroundColor.Name = "pmEditTaskBarForegroundColor";
			this.pmEditTaskBarForegroundColor.NavGroupId = "";
			this.pmEditTaskBarForegroundColor.NavOperator = null;
			this.pmEditTaskBarForegroundColor.PmAttributes = "";
			this.pmEditTaskBarForegroundColor.PmDataViewName = "SetupView";
			this.pmEditTaskBarForegroundColor.PmId = "Design.TaskBarForegroundColor";
			this.pmEditTaskBarForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditTaskBarForegroundColor.PmRowsOffset = 0;
			this.pmEditTaskBarForegroundColor.ReadOnly = false;
			this.pmEditTaskBarForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditTaskBarForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditTaskBarForegroundColor.TabIndex = 0;
			// 
			// pmEditTaskBarSelectedBackgroundColor
			// 
			this.pmEditTaskBarSelectedBackgroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditTaskBarSelectedBackgroundColor.Location = new System.Drawing.Point(8, 296);
			this.pmEditTaskBarSelectedBackgroundColor.Name = "pmEditTaskBarSelectedBackgroundColor";
			this.pmEditTaskBarSelectedBackgroundColor.NavGroupId = "";
			this.pmEditTaskBarSelectedBackgroundColor.NavOperator = null;
			this.pmEditTaskBarSelectedBackgroundColor.PmAttributes = "";
			this.pmEditTaskBarSelectedBackgroundColor.PmDataViewName = "SetupView";
			this.pmEditTaskBarSelectedBackgroundColor.PmId = "Design.TaskBarSelectedBackgroundColor";
			this.pmEditTaskBarSelectedBackgroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditTaskBarSelectedBackgroundColor.PmRowsOffset = 0;
			this.pmEditTaskBarSelectedBackgroundColor.ReadOnly = false;
			this.pmEditTaskBarSelectedBackgroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditTaskBarSelectedBackgroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditTaskBarSelectedBackgroundColor.TabIndex = 0;
			// 
			// pmEditTaskBarSelectedForegroundColor
			// 
			this.pmEditTaskBarSelectedForegroundColor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditTaskBarSelectedForegroundColor.Location = new System.Drawing.Point(8, 328);
			this.pmEditTaskBarSelectedForegroundColor.Name = "pmEditTaskBarSelectedForegroundColor";
			this.pmEditTaskBarSelectedForegroundColor.NavGroupId = "";
			this.pmEditTaskBarSelectedForegroundColor.NavOperator = null;
			this.pmEditTaskBarSelectedForegroundColor.PmAttributes = "";
			this.pmEditTaskBarSelectedForegroundColor.PmDataViewName = "SetupView";
			this.pmEditTaskBarSelectedForegroundColor.PmId = "Design.TaskBarSelectedForegroundColor";
			this.pmEditTaskBarSelectedForegroundColor.PmMiniTouchKeyboardActive = false;
			this.pmEditTaskBarSelectedForegroundColor.PmRowsOffset = 0;
			this.pmEditTaskBarSelectedForegroundColor.ReadOnly = false;
			this.pmEditTaskBarSelectedForegroundColor.Size = new System.Drawing.Size(304, 24);
			this.pmEditTaskBarSelectedForegroundColor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditTaskBarSelectedForegroundColor.TabIndex = 0;
			// 
			// pmEditDialogBoxMessageBackgroundcolor
			// 
			this.pmEditDialogBoxMessageBackgroundcolor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditDialogBoxMessageBackgroundcolor.Location = new System.Drawing.Point(328, 264);
			this.pmEditDialogBoxMessageBackgroundcolor.Name = "pmEditDialogBoxMessageBackgroundcolor";
			this.pmEditDialogBoxMessageBackgroundcolor.NavGroupId = "";
			this.pmEditDialogBoxMessageBackgroundcolor.NavOperator = null;
			this.pmEditDialogBoxMessageBackgroundcolor.PmAttributes = "";
			this.pmEditDialogBoxMessageBackgroundcolor.PmDataViewName = "SetupView";
			this.pmEditDialogBoxMessageBackgroundcolor.PmId = "Design.DialogBoxMessageBackgroundcolor";
			this.pmEditDialogBoxMessageBackgroundcolor.PmMiniTouchKeyboardActive = false;
			this.pmEditDialogBoxMessageBackgroundcolor.PmRowsOffset = 0;
			this.pmEditDialogBoxMessageBackgroundcolor.ReadOnly = false;
			this.pmEditDialogBoxMessageBackgroundcolor.Size = new System.Drawing.Size(304, 24);
			this.pmEditDialogBoxMessageBackgroundcolor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditDialogBoxMessageBackgroundcolor.TabIndex = 0;
			// 
			// pmEditDialogBoxMessageForegroundcolor
			// 
			this.pmEditDialogBoxMessageForegroundcolor.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditDialogBoxMessageForegroundcolor.Location = new System.Drawing.Point(328, 296);
			this.pmEditDialogBoxMessageForegroundcolor.Name = "pmEditDialogBoxMessageForegroundcolor";
			this.pmEditDialogBoxMessageForegroundcolor.NavGroupId = "";
			this.pmEditDialogBoxMessageForegroundcolor.NavOperator = null;
			this.pmEditDialogBoxMessageForegroundcolor.PmAttributes = "";
			this.pmEditDialogBoxMessageForegroundcolor.PmDataViewName = "SetupView";
			this.pmEditDialogBoxMessageForegroundcolor.PmId = "Design.DialogBoxMessageForegroundcolor";
			this.pmEditDialogBoxMessageForegroundcolor.PmMiniTouchKeyboardActive = false;
			this.pmEditDialogBoxMessageForegroundcolor.PmRowsOffset = 0;
			this.pmEditDialogBoxMessageForegroundcolor.ReadOnly = false;
			this.pmEditDialogBoxMessageForegroundcolor.Size = new System.Drawing.Size(304, 24);
			this.pmEditDialogBoxMessageForegroundcolor.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.ColorDialog;
			this.pmEditDialogBoxMessageForegroundcolor.TabIndex = 0;
			// 
			// PageColors
			// 
			this.Controls.Add(this.pmEditBitmapPrefix);
			this.Controls.Add(this.pmEditBitmapPostfix);
			this.Controls.Add(this.pmEditHeaderBackgroundColor);
			this.Controls.Add(this.pmEditHeaderForegroundColor);
			this.Controls.Add(this.pmEditBodyBackgroundColor);
			this.Controls.Add(this.pmEditBodyForegroundColor);
			this.Controls.Add(this.pmEditFlexButtonDefaultBackgroundColor);
			this.Controls.Add(this.pmEditFlexButtonDefaultForegroundColor);
			this.Controls.Add(this.pmEditFlexButtonSelectedBackgroundColor);
			this.Controls.Add(this.pmEditFlexButtonSelectedForegroundColor);
			this.Controls.Add(this.pmEditFlexColumnBackgroundColor);
			this.Controls.Add(this.pmEditFlexColumnForegroundColor);
			this.Controls.Add(this.pmEditFlexColumnHeaderBackgroundColor);
			this.Controls.Add(this.pmEditFlexColumnHeaderForegroundColor);
			this.Controls.Add(this.pmEditTaskBarBackgroundColor);
			this.Controls.Add(this.pmEditTaskBarForegroundColor);
			this.Controls.Add(this.pmEditTaskBarSelectedBackgroundColor);
			this.Controls.Add(this.pmEditTaskBarSelectedForegroundColor);
			this.Controls.Add(this.pmEditDialogBoxMessageBackgroundcolor);
			this.Controls.Add(this.pmEditDialogBoxMessageForegroundcolor);
			this.Name = "PageColors";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBitmapPrefix)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBitmapPostfix)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditHeaderBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditHeaderForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBodyBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBodyForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonDefaultBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonDefaultForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonSelectedBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonSelectedForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnHeaderBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFlexColumnHeaderForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarSelectedBackgroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditTaskBarSelectedForegroundColor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDialogBoxMessageBackgroundcolor)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDialogBoxMessageForegroundcolor)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion

		private void navigationHelper_Connected(object sender, EventArgs e)
		{
			MF.Services.FontsChanged += Services_FontsChanged;
		}

		private void Services_FontsChanged(object sender, EventArgs e)
		{
			// Each control returned for this page gets the same font, replacing any font set here.
			foreach (Control c in WinFormUtils.GetAllControls(this))
			{
				c.Font = MF.Services.SmallerTextFont;
			}
		}
	}
}
