/*
 * Lets the user edit four IME-mode settings and shows a read-only overview of languages, input
 * languages, thread cultures and the main form's ImeMode. When the page is connected, it
 * subscribes to service events. Each activation reorders the OK/Cancel buttons, rebuilds the list
 * and reads the page's F-key assignments from its navigation node, which KeyPressed then maps onto
 * the buttons. OK saves every PM category found on the page and returns to the parent page. Cancel
 * checks for unsaved changes and, if there are any, asks through a message box whose result
 * handler either reloads the values and leaves, or stays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using de.dordato.framework;
using de.dordato.pm;
using de.dordato.pm.winforms;
using de.dordato.winforms;
using Microsoft.Win32;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Page for managing localization
	/// </summary>
	[ToolboxItem(false)]
	public class PageLocalization : de.dordato.framework.matrix.Page
	{
		#region designer code

		private de.dordato.framework.matrix.MatrixButton matrixButtonOk;
		private de.dordato.framework.matrix.MatrixButton matrixButtonCancel;
		private System.Windows.Forms.Panel panel1;
		/// <summary>
		/// Groups the four IME-mode editors; each editor is bound through its PmId to a key in the
		/// "SetupView" data view, and those keys are what Save and ReLoad act on.
		/// </summary>
		private de.dordato.winforms.FlexBox flexBoxSystemLocalizationImeMode;
		private de.dordato.pm.winforms.PmEdit pmEdit_SystemLocalizationImeMode_ko;
		private de.dordato.pm.winforms.PmEdit pmEdit_SystemLocalizationImeMode_zh;
		private de.dordato.pm.winforms.PmEdit pmEdit_SystemLocalizationImeMode_ja;
		private de.dordato.pm.winforms.PmEdit pmEdit_SystemLocalizationImeMode_def;
		private de.dordato.winforms.FlexBox flexBox_StatusLocalization;
		/// <summary>
		/// Filled only by FillListView; it has five detail columns with empty header texts, so rows
		/// carry their own labels.
		/// </summary>
		private System.Windows.Forms.ListView listView_CurrentCulture;
		private System.Windows.Forms.ColumnHeader columnHeader_Name;
		private System.Windows.Forms.ColumnHeader columnHeader_Value1;
		private System.Windows.Forms.ColumnHeader columnHeader_Value2;
		private System.Windows.Forms.ColumnHeader columnHeader_Value3;
		private System.Windows.Forms.ColumnHeader columnHeader_Value4;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// All four key fields stay Keys.None until navigationHelper_Activated reads the node
		/// properties.
		/// </summary>
		private System.Windows.Forms.Keys keyOk = System.Windows.Forms.Keys.None;
		private System.Windows.Forms.Keys keyCancel = System.Windows.Forms.Keys.None;
		/// <summary>
		/// Not compared in KeyPressed; these are only handed to the discard-changes message box as
		/// its F-key assignment.
		/// </summary>
		private System.Windows.Forms.Keys keyMessageBoxOk = System.Windows.Forms.Keys.None;
		private System.Windows.Forms.Keys keyMessageBoxCancel = System.Windows.Forms.Keys.None;
	
		/// <summary>
		/// InitializeComponent also configures navigationHelper, winFormTranslator, flexResize and
		/// pmMiniTouchKeyboardController, which this class uses but does not declare.
		/// </summary>
		public PageLocalization()
		{
			// here because of VS Designer
			if( components != null )
			{
				// Necessary for Designer
			}

			InitializeComponent();
		}
	
		/// <summary>
		/// Disposes the designer container only on an explicit dispose; the base class releases
		/// everything else.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}

			base.Dispose( disposing );
		}

		/// <summary>
		/// The BeginInit/SuspendLayout calls at the start are matched by EndInit/ResumeLayout at
		/// the end, so property changes are not applied piecemeal; added controls must stay inside
		/// this bracket.
		/// </summary>
		private void InitializeComponent()
		{
			this.matrixButtonOk = new de.dordato.framework.matrix.MatrixButton();
			this.matrixButtonCancel = new de.dordato.framework.matrix.MatrixButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.flexBoxSystemLocalizationImeMode = new de.dordato.winforms.FlexBox();
			this.pmEdit_SystemLocalizationImeMode_ko = new de.dordato.pm.winforms.PmEdit();
			this.pmEdit_SystemLocalizationImeMode_zh = new de.dordato.pm.winforms.PmEdit();
			this.pmEdit_SystemLocalizationImeMode_ja = new de.dordato.pm.winforms.PmEdit();
			this.pmEdit_SystemLocalizationImeMode_def = new de.dordato.pm.winforms.PmEdit();
			this.flexBox_StatusLocalization = new de.dordato.winforms.FlexBox();
			this.listView_CurrentCulture = new System.Windows.Forms.ListView();
			this.columnHeader_Name = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Value1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Value2 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Value3 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader_Value4 = new System.Windows.Forms.ColumnHeader();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			this.flexBoxSystemLocalizationImeMode.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_ko)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_zh)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_ja)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_def)).BeginInit();
			this.flexBox_StatusLocalization.SuspendLayout();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			// 
			// matrixButtonOk
			// 
			this.matrixButtonOk.DisplaySubNavigationIcon = false;
			this.matrixButtonOk.Location = new System.Drawing.Point(512, 318);
			this.matrixButtonOk.Name = "matrixButtonOk";
			this.matrixButtonOk.Size = new System.Drawing.Size(120, 40);
			this.matrixButtonOk.TabIndex = 1;
			this.matrixButtonOk.Text = "OK";
			this.winFormTranslator.SetTranslate(this.matrixButtonOk, true);
			this.matrixButtonOk.Click += new System.EventHandler(this.matrixButtonOk_Click);
			// 
			// matrixButtonCancel
			// 
			this.matrixButtonCancel.DisplaySubNavigationIcon = false;
			this.matrixButtonCancel.Location = new System.Drawing.Point(376, 318);
			this.matrixButtonCancel.Name = "matrixButtonCancel";
			this.matrixButtonCancel.Size = new System.Drawing.Size(120, 40);
			this.matrixButtonCancel.TabIndex = 0;
			this.matrixButtonCancel.Text = "Abbruch";
			this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
			this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(325, 309);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(312, 72);
			this.panel1.TabIndex = 20;
			// 
			// flexBoxSystemLocalizationImeMode
			// 
			this.flexBoxSystemLocalizationImeMode.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.flexBoxSystemLocalizationImeMode.Controls.Add(this.pmEdit_SystemLocalizationImeMode_ko);
			this.flexBoxSystemLocalizationImeMode.Controls.Add(this.pmEdit_SystemLocalizationImeMode_zh);
			this.flexBoxSystemLocalizationImeMode.Controls.Add(this.pmEdit_SystemLocalizationImeMode_ja);
			this.flexBoxSystemLocalizationImeMode.Controls.Add(this.pmEdit_SystemLocalizationImeMode_def);
			this.flexBoxSystemLocalizationImeMode.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.flexBoxSystemLocalizationImeMode.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBoxSystemLocalizationImeMode.Location = new System.Drawing.Point(319, 12);
			this.flexBoxSystemLocalizationImeMode.Name = "flexBoxSystemLocalizationImeMode";
			this.flexBoxSystemLocalizationImeMode.Size = new System.Drawing.Size(313, 172);
			this.flexBoxSystemLocalizationImeMode.TabIndex = 21;
			this.flexBoxSystemLocalizationImeMode.Text = "IME-Mode (Editor für Gebietseingabeschema)";
			this.winFormTranslator.SetTranslate(this.flexBoxSystemLocalizationImeMode, true);
			// 
			// pmEdit_SystemLocalizationImeMode_ko
			// 
			this.pmEdit_SystemLocalizationImeMode_ko.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEdit_SystemLocalizationImeMode_ko.LabelSizeRel = 66;
			this.pmEdit_SystemLocalizationImeMode_ko.Location = new System.Drawing.Point(3, 116);
			this.pmEdit_SystemLocalizationImeMode_ko.Name = "pmEdit_SystemLocalizationImeMode_ko";
			this.pmEdit_SystemLocalizationImeMode_ko.NavGroupId = "";
			this.pmEdit_SystemLocalizationImeMode_ko.NavOperator = null;
			this.pmEdit_SystemLocalizationImeMode_ko.PmAttributes = "";
			this.pmEdit_SystemLocalizationImeMode_ko.PmDataViewName = "SetupView";
			this.pmEdit_SystemLocalizationImeMode_ko.PmId = "System.Localization.ImeMode_ko";
			this.pmEdit_SystemLocalizationImeMode_ko.PmMiniTouchKeyboardActive = false;
			this.pmEdit_SystemLocalizationImeMode_ko.PmRowsOffset = 0;
			this.pmEdit_SystemLocalizationImeMode_ko.ReadOnly = false;
			this.pmEdit_SystemLocalizationImeMode_ko.Size = new System.Drawing.Size(280, 24);
			this.pmEdit_SystemLocalizationImeMode_ko.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEdit_SystemLocalizationImeMode_ko.TabIndex = 3;
			// 
			// pmEdit_SystemLocalizationImeMode_zh
			// 
			this.pmEdit_SystemLocalizationImeMode_zh.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEdit_SystemLocalizationImeMode_zh.LabelSizeRel = 66;
			this.pmEdit_SystemLocalizationImeMode_zh.Location = new System.Drawing.Point(3, 86);
			this.pmEdit_SystemLocalizationImeMode_zh.Name = "pmEdit_SystemLocalizationImeMode_zh";
			this.pmEdit_SystemLocalizationImeMode_zh.NavGroupId = "";
			this.pmEdit_SystemLocalizationImeMode_zh.NavOperator = null;
			this.pmEdit_SystemLocalizationImeMode_zh.PmAttributes = "";
			this.pmEdit_SystemLocalizationImeMode_zh.PmDataViewName = "SetupView";
			this.pmEdit_SystemLocalizationImeMode_zh.PmId = "System.Localization.ImeMode_zh";
			this.pmEdit_SystemLocalizationImeMode_zh.PmMiniTouchKeyboardActive = false;
			this.pmEdit_SystemLocalizationImeMode_zh.PmRowsOffset = 0;
			this.pmEdit_SystemLocalizationImeMode_zh.ReadOnly = false;
			this.pmEdit_SystemLocalizationImeMode_zh.Size = new System.Drawing.Size(280, 24);
			this.pmEdit_SystemLocalizationImeMode_zh.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEdit_SystemLocalizationImeMode_zh.TabIndex = 2;
			// 
			// pmEdit_SystemLocalizationImeMode_ja
			// 
			this.pmEdit_SystemLocalizationImeMode_ja.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEdit_SystemLocalizationImeMode_ja.LabelSizeRel = 66;
			this.pmEdit_SystemLocalizationImeMode_ja.Location = new System.Drawing.Point(3, 56);
			this.pmEdit_SystemLocalizationImeMode_ja.Name = "pmEdit_SystemLocalizationImeMode_ja";
			this.pmEdit_SystemLocalizationImeMode_ja.NavGroupId = "";
			this.pmEdit_SystemLocalizationImeMode_ja.NavOperator = null;
			this.pmEdit_SystemLocalizationImeMode_ja.PmAttributes = "";
			this.pmEdit_SystemLocalizationImeMode_ja.PmDataViewName = "SetupView";
			this.pmEdit_SystemLocalizationImeMode_ja.PmId = "System.Localization.ImeMode_ja";
			this.pmEdit_SystemLocalizationImeMode_ja.PmMiniTouchKeyboardActive = false;
			this.pmEdit_SystemLocalizationImeMode_ja.PmRowsOffset = 0;
			this.pmEdit_SystemLocalizationImeMode_ja.ReadOnly = false;
			this.pmEdit_SystemLocalizationImeMode_ja.Size = new System.Drawing.Size(280, 24);
			this.pmEdit_SystemLocalizationImeMode_ja.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEdit_SystemLocalizationImeMode_ja.TabIndex = 1;
			// 
			// pmEdit_SystemLocalizationImeMode_def
			// 
			this.pmEdit_SystemLocalizationImeMode_def.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEdit_SystemLocalizationImeMode_def.LabelSizeRel = 66;
			this.pmEdit_SystemLocalizationImeMode_def.Location = new System.Drawing.Point(3, 26);
			this.pmEdit_SystemLocalizationImeMode_def.Name = "pmEdit_SystemLocalizationImeMode_def";
			this.pmEdit_SystemLocalizationImeMode_def.NavGroupId = "";
			this.pmEdit_SystemLocalizationImeMode_def.NavOperator = null;
			this.pmEdit_SystemLocalizationImeMode_def.PmAttributes = "";
			this.pmEdit_SystemLocalizationImeMode_def.PmDataViewName = "SetupView";
			this.pmEdit_SystemLocalizationImeMode_def.PmId = "System.Localization.ImeMode_def";
			this.pmEdit_SystemLocalizationImeMode_def.PmMiniTouchKeyboardActive = false;
			this.pmEdit_SystemLocalizationImeMode_def.PmRowsOffset = 0;
			this.pmEdit_SystemLocalizationImeMode_def.ReadOnly = false;
			this.pmEdit_SystemLocalizationImeMode_def.Size = new System.Drawing.Size(280, 24);
			this.pmEdit_SystemLocalizationImeMode_def.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEdit_SystemLocalizationImeMode_def.TabIndex = 0;
			// 
			// flexBox_StatusLocalization
			// 
			this.flexBox_StatusLocalization.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
			this.flexBox_StatusLocalization.Controls.Add(this.listView_CurrentCulture);
			this.flexBox_StatusLocalization.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.flexBox_StatusLocalization.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBox_StatusLocalization.Location = new System.Drawing.Point(3, 12);
			this.flexBox_StatusLocalization.Name = "flexBox_StatusLocalization";
			this.flexBox_StatusLocalization.Size = new System.Drawing.Size(313, 369);
			this.flexBox_StatusLocalization.TabIndex = 21;
			this.flexBox_StatusLocalization.Text = "Status Lokalisierung";
			this.winFormTranslator.SetTranslate(this.flexBox_StatusLocalization, true);
            
			// 
			// listView_CurrentCulture
			// 
			this.listView_CurrentCulture.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader_Name,
            this.columnHeader_Value1,
            this.columnHeader_Value2,
            this.columnHeader_Value3,
            this.columnHeader_Value4});
			this.listView_CurrentCulture.GridLines = true;
			this.listView_CurrentCulture.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView_CurrentCulture.Location = new System.Drawing.Point(8, 26);
			this.listView_CurrentCulture.Name = "listView_CurrentCulture";
			this.listView_CurrentCulture.Size = new System.Drawing.Size(296, 337);
			this.listView_CurrentCulture.TabIndex = 0;
			this.winFormTranslator.SetTranslate(this.listView_CurrentCulture, true);
			this.listView_CurrentCulture.UseCompatibleStateImageBehavior = false;
			this.listView_CurrentCulture.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader_Name
			// 
			this.columnHeader_Name.Text = "";
			this.columnHeader_Name.Width = 50;
			// 
			// columnHeader_Value1
			// 
			this.columnHeader_Value1.Text = "";
			this.columnHeader_Value1.Width = 100;
			// 
			// columnHeader_Value2
			// 
			this.columnHeader_Value2.Text = "";
			this.columnHeader_Value2.Width = 100;
			// 
			// columnHeader_Value3
			// 
			this.columnHeader_Value3.Text = "";
			this.columnHeader_Value3.Width = 100;
			// 
			// columnHeader_Value4
			// 
			this.columnHeader_Value4.Text = "";
			this.columnHeader_Value4.Width = 100;
			// 
			// PageLocalization
			// 
			this.Controls.Add(this.flexBox_StatusLocalization);
			this.Controls.Add(this.flexBoxSystemLocalizationImeMode);
			this.Controls.Add(this.matrixButtonOk);
			this.Controls.Add(this.matrixButtonCancel);
			this.Controls.Add(this.panel1);
			this.Name = "PageLocalization";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			this.flexBoxSystemLocalizationImeMode.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_ko)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_zh)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_ja)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEdit_SystemLocalizationImeMode_def)).EndInit();
			this.flexBox_StatusLocalization.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Service event handlers are attached when the page is connected to navigation, not in the
		/// constructor.
		/// </summary>
		void navigationHelper_Connected(object sender, EventArgs e)
		{
			MF.Services.DesignChanged += new EventHandler(Services_DesignChanged);
			MF.Services.FontsChanged += new EventHandler(Services_FontsChanged);
			MF.Services.LanguageChanged += new EventHandler(Services_LanguageChanged);
		}

		/// <summary>
		/// Runs on every activation, so the culture list and the F-key mapping are refreshed each
		/// time the page is shown.
		/// </summary>
		void navigationHelper_Activated(object sender, EventArgs e)
		{
			// set order of form elements
			if (MF.Services.UseTaskButtonsAsFKeys)
			{
				// panel1 (325,309, size 312x72) covers both buttons (376 and 512, y 318), so
				// sending them to the back hides them behind the panel while the task-bar buttons
				// act as F keys.
				this.matrixButtonOk.SendToBack();
				this.matrixButtonCancel.SendToBack();
			}
			else
			{
				this.matrixButtonOk.BringToFront();
				this.matrixButtonCancel.BringToFront();
			}

			// Fill listbox with currently available values of culture settings
			FillListView();

			// Get assigned F keys for this page
			try
			{
				// If any property lookup throws, the remaining keys are not read and keep their
				// previous values, Keys.None on first activation.
				NavNode navNode = this.navigationHelper.NavNode;
				this.keyOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
				this.keyCancel = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyCancel"));
				this.keyMessageBoxOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyMessageBoxOk"));
				this.keyMessageBoxCancel = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyMessageBoxCancel"));
			}
			catch (Exception fkeyException)
			{
				MF.Services.HandleException(fkeyException);
			}
		}

		/// <summary>
		/// Compares the full KeyData including modifiers; OK is tested first, so a key assigned to
		/// both triggers OK.
		/// </summary>
		void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
		{
			if (e.KeyData == this.keyOk)
			{
				this.matrixButtonOk.PerformClick();
			}
			else if (e.KeyData == this.keyCancel)
			{
				this.matrixButtonCancel.PerformClick();
			}
		}

		/// <summary>
		/// A category is any category found on a PM control of this page; with the four SetupView
		/// editors these are whatever categories their PmIds belong to.
		/// </summary>
		private void matrixButtonCancel_Click(object sender, EventArgs e)
		{
			// Get all pmIds of controls on page
			string[] pmCategories = WinFormPmUtils.GetAllCategoriesOfPmControls(this);

			// Get dirty state
			bool pageIsDirty = false;
			// The loop does not stop at the first dirty category; the result is true if any
			// category is dirty.
			foreach (string pmCategory in pmCategories)
			{
				if (MF.Services.PmDataViewForSetup.IsDirty(pmCategory))
				{
					pageIsDirty = true;
				}
			}

			if (pageIsDirty)
			{
				// ask user for discard changes
				PageMessageBox pageMessageBox = new PageMessageBox();
				pageMessageBox.MessageBoxButtons = MessageBoxButtons.OKCancel;
				pageMessageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
				pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Systemeinstellungen Lokalisierung wurden geändert!");
				pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Wollen Sie die Änderungen wirklich verwerfen?");
				// Produces "OkKey;CancelKey" from Keys names, e.g. Keys.F10 and Keys.F11 give
				// "F10;F11", or "None;None" if activation never read them.
				pageMessageBox.FKeyAssignment = this.keyMessageBoxOk.ToString() + ";" + this.keyMessageBoxCancel.ToString();
				// The dialog is shown without blocking; the user's choice arrives later in
				// processDialogResult.
				MF.Services.NavigationController.ShowDialogBegin(pageMessageBox, new DialogResultHandler(this.processDialogResult));
			}
			else
			{
				MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
			}
		}

		/// <summary>
		/// DialogResult.OK means the user confirmed discarding, not saving.
		/// </summary>
		private void processDialogResult(DialogResult dialogResult)
		{
			if (dialogResult.Equals(DialogResult.OK))
			{
				// discard changes
				string[] pmIds = WinFormPmUtils.GetAllPmIdsOfPmControls(this);
				// Reloads by PmId rather than by category, restoring just the values of this
				// page's controls before leaving.
				MF.Services.PmDataViewForSetup.ReLoad(pmIds);
				MF.Services.NavigationController.ShowDialogEnd(false);
				MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
			}
			else
			{
				// Closing the dialog with true keeps the user on the page with the edited values
				// still pending.
				MF.Services.NavigationController.ShowDialogEnd(true);
			}
		}

		/// <summary>
		/// Saves every category unconditionally, dirty or not, and leaves the page afterwards; no
		/// confirmation is asked.
		/// </summary>
		private void matrixButtonOk_Click(object sender, EventArgs e)
		{
			// Get all pmIds of controls on page
			string[] pmCategories = WinFormPmUtils.GetAllCategoriesOfPmControls(this);

			// Save all IMeMode-keys
			foreach (string pmCategory in pmCategories)
			{
				// With no PM controls on the page nothing is saved before leaving.
				MF.Services.PmDataViewForSetup.Save(pmCategory);
			}

			MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
		}

		/// <summary>
		/// Only the list view follows the font service; the other controls keep their designer
		/// fonts here.
		/// </summary>
		void Services_FontsChanged(object sender, EventArgs e)
		{
			this.listView_CurrentCulture.Font = MF.Services.SmallerTextFont;
		}

		void Services_DesignChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// While the page is inactive the list is not rebuilt; the next activation calls
		/// FillListView anyway.
		/// </summary>
		void Services_LanguageChanged(object sender, EventArgs e)
		{
			if (this.NavigationHelper.Active)
			{
				this.FillListView();
			}
		}

		/// <summary>
		/// Queries culture settings and writes the result to ListView
		/// </summary>
		private void FillListView()
		{
			// Layout is suspended while all rows are rebuilt and resumed at the end of the method.
			listView_CurrentCulture.SuspendLayout();

			// clean up the ListView
			this.listView_CurrentCulture.Items.Clear();
			this.listView_CurrentCulture.Groups.Clear();

			// write available translations
			string textGroup = "";
			ListViewGroup newListViewGroup;
			// With visual styles a ListViewGroup provides each heading; without them, headings are
			// imitated by an empty spacer row plus a row whose second column holds the heading
			// text.
			if (MF.Services.VisualStylesEnabled)
			{
				textGroup = "Available application languages";
				newListViewGroup = new ListViewGroup(textGroup, textGroup);
				newListViewGroup.HeaderAlignment = HorizontalAlignment.Left;
				this.listView_CurrentCulture.Groups.Add(newListViewGroup);
			}
			else
			{
				listView_CurrentCulture.Items.Add(new ListViewItem());
				listView_CurrentCulture.Items.Add(new ListViewItem(new string[] { "", "Available application languages", "", "", "" }));
			}

			ListViewItem newListViewItem;
			List<string> allLocales = new List<string>();
			allLocales.AddRange(MF.Services.TranslateServiceGeneral.AvailableLocales);
			// i is both the 1-based number shown in the first column and, as i-1, the index into
			// the parallel arrays AvailableDisplayNames, AvailableNativeNames and
			// AvailableLocales; e.g. the third locale shows "3" and reads index 2, so each array
			// needs at least as many entries as AvailableLocales.
			int i = 1;
			foreach (string localizedString in allLocales)
			{
				// Without visual styles textGroup is "", no group has that key, and the item is
				// added without a group.
				newListViewItem = new ListViewItem(i.ToString(), listView_CurrentCulture.Groups[textGroup]);
				newListViewItem.SubItems.Add(MF.Services.TranslateServiceGeneral.AvailableDisplayNames[i - 1]);
				newListViewItem.SubItems.Add(MF.Services.TranslateServiceGeneral.AvailableNativeNames[i - 1]);
				newListViewItem.SubItems.Add(MF.Services.TranslateServiceGeneral.AvailableLocales[i - 1]);
				newListViewItem.SubItems.Add("");
				this.listView_CurrentCulture.Items.Add(newListViewItem);
				newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
				newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;
				i++;
			}

			// write current application language
			if (MF.Services.VisualStylesEnabled)
			{
				textGroup = "Current application language";
				newListViewGroup = new ListViewGroup(textGroup, textGroup);
				newListViewGroup.HeaderAlignment = HorizontalAlignment.Left;
				this.listView_CurrentCulture.Groups.Add(newListViewGroup);
			}
			else
			{
				listView_CurrentCulture.Items.Add(new ListViewItem());
				listView_CurrentCulture.Items.Add(new ListViewItem(new string[] { "", "Current application language", "", "", "" }));
			}
			// IndexOf returns -1 when the current locale is absent, so CurrentLocales[0] must
			// appear in AvailableLocales for the name lookups below to succeed.
			string itsCurrentLocale = MF.Services.TranslateServiceGeneral.CurrentLocales[0];
			int itsCurrentLocaleIndex = allLocales.IndexOf(itsCurrentLocale);
			newListViewItem = new ListViewItem("Matrix Language", listView_CurrentCulture.Groups[textGroup]);
			newListViewItem.SubItems.Add(MF.Services.TranslateServiceGeneral.AvailableDisplayNames[itsCurrentLocaleIndex]);
			newListViewItem.SubItems.Add(MF.Services.TranslateServiceGeneral.AvailableNativeNames[itsCurrentLocaleIndex]);
			newListViewItem.SubItems.Add(MF.Services.TranslateServiceGeneral.CurrentLocales[0]);
			newListViewItem.SubItems.Add("");
			newListViewItem.SubItems.Add("");
			this.listView_CurrentCulture.Items.Add(newListViewItem);
			newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
			newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;

			// write installed input languages
			if (MF.Services.VisualStylesEnabled)
			{
				textGroup = "Installed input languages";
				newListViewGroup = new ListViewGroup(textGroup, textGroup);
				newListViewGroup.HeaderAlignment = HorizontalAlignment.Left;
				this.listView_CurrentCulture.Groups.Add(newListViewGroup);
			}
			else
			{
				listView_CurrentCulture.Items.Add(new ListViewItem());
				listView_CurrentCulture.Items.Add(new ListViewItem(new string[] { "", "Installed input languages", "", "", "" }));
			}
			// Lists the keyboard input languages installed in Windows, independent of the
			// application's translation locales.
			System.Windows.Forms.InputLanguageCollection allInputLocales = InputLanguage.InstalledInputLanguages;
			i = 1;
			foreach (InputLanguage inputLanguage in allInputLocales)
			{
				newListViewItem = new ListViewItem(i.ToString(), listView_CurrentCulture.Groups[textGroup]);
				newListViewItem.SubItems.Add(inputLanguage.Culture.DisplayName);
				newListViewItem.SubItems.Add(inputLanguage.Culture.NativeName);
				newListViewItem.SubItems.Add(inputLanguage.Culture.Name);
				newListViewItem.SubItems.Add("");
				this.listView_CurrentCulture.Items.Add(newListViewItem);
				newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
				newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;
				i++;
			}

			// write current input language
			if (MF.Services.VisualStylesEnabled)
			{
				textGroup = "Current input language";
				newListViewGroup = new ListViewGroup(textGroup, textGroup);
				newListViewGroup.HeaderAlignment = HorizontalAlignment.Left;
				this.listView_CurrentCulture.Groups.Add(newListViewGroup);
			}
			else
			{
				listView_CurrentCulture.Items.Add(new ListViewItem());
				listView_CurrentCulture.Items.Add(new ListViewItem(new string[] { "", "Current input language", "", "", "" }));
			}
			// The current input language row leaves its number column empty, unlike the numbered
			// list above.
			newListViewItem = new ListViewItem("", listView_CurrentCulture.Groups[textGroup]);
			newListViewItem.SubItems.Add(InputLanguage.CurrentInputLanguage.Culture.DisplayName);
			newListViewItem.SubItems.Add(InputLanguage.CurrentInputLanguage.Culture.NativeName);
			newListViewItem.SubItems.Add(InputLanguage.CurrentInputLanguage.Culture.Name);
			newListViewItem.SubItems.Add("");
			this.listView_CurrentCulture.Items.Add(newListViewItem);
			newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
			newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;

			// write current thread culture settings
			if (MF.Services.VisualStylesEnabled)
			{
				textGroup = "Current thread culture";
				newListViewGroup = new ListViewGroup(textGroup, textGroup);
				newListViewGroup.HeaderAlignment = HorizontalAlignment.Left;
				this.listView_CurrentCulture.Groups.Add(newListViewGroup);
			}
			else
			{
				listView_CurrentCulture.Items.Add(new ListViewItem());
				listView_CurrentCulture.Items.Add(new ListViewItem(new string[] { "", "Current thread culture", "", "", "" }));
			}
			// These cultures belong to the calling UI thread, which is where the page events raise
			// this method.
			newListViewItem = new ListViewItem("CurrentCulture", listView_CurrentCulture.Groups[textGroup]);
			newListViewItem.SubItems.Add(Thread.CurrentThread.CurrentCulture.DisplayName);
			newListViewItem.SubItems.Add(Thread.CurrentThread.CurrentCulture.NativeName);
			newListViewItem.SubItems.Add(Thread.CurrentThread.CurrentCulture.Name);
			newListViewItem.SubItems.Add("");
			this.listView_CurrentCulture.Items.Add(newListViewItem);
			newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
			newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;

			// CurrentUICulture can differ from CurrentCulture, so both are shown in the same
			// group.
			newListViewItem = new ListViewItem("CurrentUICulture", listView_CurrentCulture.Groups[textGroup]);
			newListViewItem.SubItems.Add(Thread.CurrentThread.CurrentUICulture.DisplayName);
			newListViewItem.SubItems.Add(Thread.CurrentThread.CurrentUICulture.NativeName);
			newListViewItem.SubItems.Add(Thread.CurrentThread.CurrentUICulture.Name);
			newListViewItem.SubItems.Add("");
			this.listView_CurrentCulture.Items.Add(newListViewItem);
			newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
			newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;

			// write current ImeMode
			if (MF.Services.VisualStylesEnabled)
			{
				textGroup = "Current ImeMode";
				newListViewGroup = new ListViewGroup(textGroup, textGroup);
				newListViewGroup.HeaderAlignment = HorizontalAlignment.Left;
				this.listView_CurrentCulture.Groups.Add(newListViewGroup);
			}
			else
			{
				listView_CurrentCulture.Items.Add(new ListViewItem());
				listView_CurrentCulture.Items.Add(new ListViewItem(new string[] { "", "Current ImeMode", "", "", "" }));
			}
			newListViewItem = new ListViewItem("ImeMode", listView_CurrentCulture.Groups[textGroup]);
			// Shows the ImeMode enum name currently set on the main form; the remaining columns
			// are left empty.
			newListViewItem.SubItems.Add(MF.Services.FormMain.ImeMode.ToString());
			newListViewItem.SubItems.Add("");
			newListViewItem.SubItems.Add("");
			newListViewItem.SubItems.Add("");
			this.listView_CurrentCulture.Items.Add(newListViewItem);
			newListViewItem.BackColor = MF.Services.TaskBarBackgroundColor;
			newListViewItem.ForeColor = MF.Services.TaskBarForegroundColor;

			listView_CurrentCulture.ResumeLayout();
		}
	}
}
