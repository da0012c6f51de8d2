#region using directives

using System;
using System.Collections; //we need hashTables
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.ComponentModel;
using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.winforms;
using de.dordato.framework;

#endregion

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Page for custom unit system
	/// </summary>
	[ToolboxItem (false)]
	public class PageCustomUnitSystem : Page
	{

		#region Controls

		private de.dordato.pm.winforms.PmEdit pmEditSIUnitID;
		private de.dordato.pm.winforms.PmEdit pmEditUnitID;
		private de.dordato.pm.winforms.PmEdit pmEditOffsetFromSI;
		private de.dordato.pm.winforms.PmEdit pmEditFactorFromSI;
		private MatrixButton matrixButtonCancel;
		private MatrixButton matrixButtonOk;
		private System.Windows.Forms.Panel panel1;

		#endregion

		#region member fields
		System.ComponentModel.IContainer components = null;				//required for designer
		private Keys keyOk = Keys.None;				//if this key is pressed, the matrixButtonOk.PerformClick() event is triggered
		private Keys keyCancel = Keys.None;			//if this key is pressed, the matrixButtonCancel.PerformClick() event is triggered
		private Keys keyMessageBoxOk = Keys.None;		//if this key is pressed, the matrix.pvi.matrix.winforms.PageMessageBox.matrixButtonMessageBoxOk.PerformClick() event is triggered
		private Keys keyMessageBoxCancel = Keys.None;	//if this key is pressed, the matrix.pvi.matrix.winforms.PageMessageBox.matrixButtonCancel.PerformClick() event is triggered
		private string[] saFormats;
		private bool bFirstTime = true;
		#endregion //member fields

		#region constructors, destructors, overwritten methods
		/// <summary>
		/// Constructor
		/// </summary>
		public PageCustomUnitSystem()
		{
			//
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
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

		#region Windows.Forms Class Composition Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pmEditSIUnitID = new de.dordato.pm.winforms.PmEdit();
			this.pmEditUnitID = new de.dordato.pm.winforms.PmEdit();
			this.pmEditOffsetFromSI = new de.dordato.pm.winforms.PmEdit();
			this.pmEditFactorFromSI = new de.dordato.pm.winforms.PmEdit();
			this.matrixButtonCancel = new MatrixButton();
			this.matrixButtonOk = new MatrixButton();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSIUnitID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditUnitID)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditOffsetFromSI)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFactorFromSI)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			// 
			// pmEditSIUnitID
			// 
			this.pmEditSIUnitID.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Bottom_Center;
			this.pmEditSIUnitID.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditSIUnitID.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditSIUnitID.LabelSizeRel = 7;
			this.pmEditSIUnitID.Location = new System.Drawing.Point(32, 0);
			this.pmEditSIUnitID.Name = "pmEditSIUnitID";
			this.pmEditSIUnitID.NavOperator = null;
			this.pmEditSIUnitID.PmAttributes = "";
			this.pmEditSIUnitID.PmDataViewName = "SetupView";
			this.pmEditSIUnitID.PmId = "Machine.CustomUnitSystem.SIUnitID";
			this.pmEditSIUnitID.PmMiniTouchKeyboardActive = false;
			this.pmEditSIUnitID.PmRowsDisplayed = 16;
			this.pmEditSIUnitID.PmRowsOffset = 0;
			this.pmEditSIUnitID.ReadOnly = true;
			this.pmEditSIUnitID.Size = new System.Drawing.Size(120, 384);
			this.pmEditSIUnitID.TabIndex = 13;
			// 
			// pmEditUnitID
			// 
			this.pmEditUnitID.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Bottom_Center;
			this.pmEditUnitID.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditUnitID.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditUnitID.LabelSizeRel = 7;
			this.pmEditUnitID.Location = new System.Drawing.Point(152, 0);
			this.pmEditUnitID.Name = "pmEditUnitID";
			this.pmEditUnitID.NavOperator = null;
			this.pmEditUnitID.PmAttributes = "";
			this.pmEditUnitID.PmDataViewName = "SetupView";
			this.pmEditUnitID.PmId = "Machine.CustomUnitSystem.UnitID";
			this.pmEditUnitID.PmMiniTouchKeyboardActive = false;
			this.pmEditUnitID.PmRowsDisplayed = 16;
			this.pmEditUnitID.PmRowsOffset = 0;
			this.pmEditUnitID.ReadOnly = false;
			this.pmEditUnitID.Size = new System.Drawing.Size(120, 384);
			this.pmEditUnitID.TabIndex = 13;
			// 
			// pmEditOffsetFromSI
			// 
			this.pmEditOffsetFromSI.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Bottom_Center;
			this.pmEditOffsetFromSI.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditOffsetFromSI.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditOffsetFromSI.LabelSizeRel = 7;
			this.pmEditOffsetFromSI.Location = new System.Drawing.Point(272, 0);
			this.pmEditOffsetFromSI.Name = "pmEditOffsetFromSI";
			this.pmEditOffsetFromSI.NavOperator = null;
			this.pmEditOffsetFromSI.PmAttributes = "";
			this.pmEditOffsetFromSI.PmDataViewName = "SetupView";
			this.pmEditOffsetFromSI.PmId = "Machine.CustomUnitSystem.OffsetFromSI";
			this.pmEditOffsetFromSI.PmMiniTouchKeyboardActive = false;
			this.pmEditOffsetFromSI.PmRowsDisplayed = 16;
			this.pmEditOffsetFromSI.PmRowsOffset = 0;
			this.pmEditOffsetFromSI.ReadOnly = false;
			this.pmEditOffsetFromSI.Size = new System.Drawing.Size(120, 384);
			this.pmEditOffsetFromSI.TabIndex = 13;
			// 
			// pmEditFactorFromSI
			// 
			this.pmEditFactorFromSI.Alignment = de.dordato.pm.winforms.CompositeAlignment.Vertical_Bottom_Center;
			this.pmEditFactorFromSI.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditFactorFromSI.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditFactorFromSI.LabelSizeRel = 7;
			this.pmEditFactorFromSI.Location = new System.Drawing.Point(392, 0);
			this.pmEditFactorFromSI.Name = "pmEditFactorFromSI";
			this.pmEditFactorFromSI.NavOperator = null;
			this.pmEditFactorFromSI.PmAttributes = "";
			this.pmEditFactorFromSI.PmDataViewName = "SetupView";
			this.pmEditFactorFromSI.PmId = "Machine.CustomUnitSystem.FactorFromSI";
			this.pmEditFactorFromSI.PmMiniTouchKeyboardActive = false;
			this.pmEditFactorFromSI.PmRowsDisplayed = 16;
			this.pmEditFactorFromSI.PmRowsOffset = 0;
			this.pmEditFactorFromSI.ReadOnly = false;
			this.pmEditFactorFromSI.Size = new System.Drawing.Size(120, 384);
			this.pmEditFactorFromSI.TabIndex = 13;
			// 
			// matrixButtonCancel
			// 
			this.matrixButtonCancel.Location = new System.Drawing.Point(520, 80);
			this.matrixButtonCancel.Name = "matrixButtonCancel";
			this.matrixButtonCancel.Size = new System.Drawing.Size(112, 40);
			this.matrixButtonCancel.TabIndex = 19;
			this.matrixButtonCancel.Text = "Abbruch";
			this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
			this.matrixButtonCancel.UseImageAreaForText = true;
			this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
			// 
			// matrixButtonOk
			// 
			this.matrixButtonOk.Location = new System.Drawing.Point(520, 24);
			this.matrixButtonOk.Name = "matrixButtonOk";
			this.matrixButtonOk.Size = new System.Drawing.Size(112, 40);
			this.matrixButtonOk.TabIndex = 20;
			this.matrixButtonOk.Text = "OK";
			this.winFormTranslator.SetTranslate(this.matrixButtonOk, true);
			this.matrixButtonOk.UseImageAreaForText = true;
			this.matrixButtonOk.Click += new System.EventHandler(this.matrixButtonOk_Click);
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(516, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(120, 136);
			this.panel1.TabIndex = 21;
			// 
			// PageCustomUnitSystem
			// 
			this.Controls.Add(this.matrixButtonOk);
			this.Controls.Add(this.matrixButtonCancel);
			this.Controls.Add(this.pmEditSIUnitID);
			this.Controls.Add(this.pmEditUnitID);
			this.Controls.Add(this.pmEditOffsetFromSI);
			this.Controls.Add(this.pmEditFactorFromSI);
			this.Controls.Add(this.panel1);
			this.Name = "PageCustomUnitSystem";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSIUnitID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditUnitID)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditOffsetFromSI)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFactorFromSI)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		#endregion //constructors, destructors, overwritten methods

		#region private Methodes
		/// <summary>
		/// Collects the distinct format names from every node of the setup data view, in order of
		/// first appearance. Only the part before the first "." is kept, so "mm.2" and "mm.3" both
		/// give "mm". A value such as ".3" strips down to nothing and is skipped.
		/// </summary>
		private string[] ParseFormatAttributes()
		{
			PmNode p = MF.Services.PmDataViewForSetup.RootPmNode;
			ArrayList formats = new ArrayList();
			while(p != null)
			{
				string formatValue = p.GetProperty("Format");
				if(formatValue != "")
				{
					int posPoint = formatValue.IndexOf(".");
					if(posPoint >= 0)
					{
						formatValue = formatValue.Substring(0, posPoint);
					}
					// Duplicates are dropped here so each format gets at most one row in the unit
					// table.
					if(!formats.Contains(formatValue))
					{
						if (formatValue != "")
						{
							formats.Add(formatValue);
						}
					}
				}
				p = PmNode.GetNextNode(p);
			}
			string[] sa = new string[formats.Count];
			formats.CopyTo(sa);
			return sa;
		}
		/// <summary>
		/// Adds a row for every parsed format not yet listed in SIUnitID. A new row starts as an
		/// identity conversion: the display unit equals the reference unit, the offset is 0 and the
		/// factor is 1.
		/// </summary>
		private void SetDataValues()
		{
			PmDataView dv = MF.Services.PmDataViewForSetup;
			PmNode pn = dv.GetPmNode("Machine.CustomUnitSystem.SIUnitID");
			int arraySize = ((PmNodeDataItem) pn).ArraySize;
			// Maps each non-empty SIUnitID to its row index. Empty entries count as free rows.
			System.Collections.Hashtable ht = new Hashtable();
			for (int iIndex=0; iIndex<arraySize; iIndex++)
			{
				string item = dv.GetValue("Machine.CustomUnitSystem.SIUnitID", iIndex);
				if (!item.Equals(""))
				{
					ht[item] = iIndex;
				}
			}
			// No more than arraySize formats are considered. Any beyond the table length are
			// ignored.
			for (int iIndexFormats=0; iIndexFormats<saFormats.Length && iIndexFormats<arraySize; iIndexFormats++)
			{
				if (!ht.ContainsKey(saFormats[iIndexFormats]))
				{
					// The new format takes the first free row, so rows after a gap stay as they are.
					int iPos = 0;
					while (iPos < arraySize && !dv.GetValue("Machine.CustomUnitSystem.SIUnitID", iPos).Equals(""))
					{
						iPos++;
					}
					if (iPos < arraySize)
					{
						dv.SetValue("Machine.CustomUnitSystem.SIUnitID", iPos, saFormats[iIndexFormats]);
						dv.SetValue("Machine.CustomUnitSystem.UnitID", iPos, saFormats[iIndexFormats]);
						dv.SetValue("Machine.CustomUnitSystem.OffsetFromSI", iPos, "0");
						dv.SetValue("Machine.CustomUnitSystem.FactorFromSI", iPos, "1");
						ht[saFormats[iIndexFormats]] = iPos;
					}
				}
			}
			
		}
		#endregion //private Methods

		#region event handlers

		/// <summary>
		/// Activates the taskbuttons to enable translation and navigation by IF1.
		/// Initializes the table with unit formats and the key bindings for this page.
		/// Initializes the custom table for unit system
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{

			// With F-keys in use, the buttons are sent behind the other controls; otherwise they
			// are brought to the front so they can be touched.
			if (MF.Services.UseTaskButtonsAsFKeys)
			{
				//send the taskbuttons to the back, to activate the keys for the f-keys
				this.matrixButtonOk.SendToBack();
				this.matrixButtonCancel.SendToBack();

			}
			else //translation and navigation by IF1 are not necessaryas the keys are not used
			{
				//bring the taskbuttons to the front, to be clicked upon
				this.matrixButtonOk.BringToFront();
				this.matrixButtonCancel.BringToFront();
			}

			//Activation of keys
			try
			{
				// The table is filled only on the first activation of this page instance. Formats
				// that appear later are not added until a new instance is created.
				if (bFirstTime)	// Extracting formats out of the FigureBox
				{
					this.saFormats = this.ParseFormatAttributes();
					this.SetDataValues();
					this.bFirstTime = false;
				}

				// Key bindings are read again on every activation, so changes to the navigation
				// node take effect on the next visit.
				NavNode nn = this.navigationHelper.NavNode;

				this.keyOk = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyOk"));
				this.keyCancel = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyCancel"));
				this.keyMessageBoxOk = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyMessageBoxOk"));
				this.keyMessageBoxCancel = NavNode.GetKeyDataFromName(nn.GetProperty("FKeyMessageBoxCancel"));

			}
			catch (Exception exc)
			{
				//unable to handle exception
				MF.Services.HandleException(exc);
			}

		}


		/// <summary>
		/// Starts the OK or the Cancel action if mapped correspondingly.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A <see cref="KeyEventArgs"/> that contains the event data.</param>
		private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ok is checked first, so if both names map to the same key, Ok wins.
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
		/// Keeps dataview as it is if no changes are done. Otherwise a cancel dialog appears.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		private void matrixButtonCancel_Click(object sender, System.EventArgs e)
		{
			// Only the categories bound to controls on this page decide whether the discard prompt
			// is shown.
			string[] categories = WinFormPmUtils.GetAllCategoriesOfPmControls(this);
			bool DataChanged = false;

			//Check, what data was changed in the dataView
			for (int i = 0; i<categories.Length; i++)
			{
				if(	MF.Services.PmDataViewForSetup.IsDirty(categories[i]))
				{
					DataChanged = true;
				}
			}

			if (DataChanged)
			{
				PageMessageBox pmb = new PageMessageBox();
				pmb.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
				pmb.MessageBoxIcon = MessageBoxIcon.Warning;
				pmb.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Einstellungen wurden geändert!");
				pmb.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Wollen Sie die Änderungen wirklich verwerfen?");
				// The two message box keys are passed to the dialog as a ";"-separated pair.
				pmb.FKeyAssignment = this.keyMessageBoxOk.ToString()+";"+this.keyMessageBoxCancel.ToString();

				// The dialog does not block. The result arrives in processDialogResult.
				MF.Services.NavigationController.ShowDialogBegin(pmb, new DialogResultHandler(this.processDialogResult));
			}
			else // no Change has been done
			{
				MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
			}

		}


		/// <summary>
		/// Callback from the cancel dialog setting the data back for the case of NO and
		/// closing of the page for YES.
		/// </summary>
		/// <param name="dialogResult">Dislaog result of the message box.</param>
		private void processDialogResult(System.Windows.Forms.DialogResult dialogResult)
		{
			//Delete all changed data and close the page
			if (dialogResult.Equals(DialogResult.OK))
			{
				// Reloading every bound id throws away the unsaved edits before the dialog is
				// closed and the page is left.
				string[] allpmids = WinFormPmUtils.GetAllPmIdsOfPmControls(this);
				MF.Services.PmDataViewForSetup.ReLoad(allpmids);

				MF.Services.NavigationController.ShowDialogEnd(false);

				MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();	//close page

			}
			else	// suppress process
				MF.Services.NavigationController.ShowDialogEnd(true);
		}


		/// <summary>
		/// Saves the dataview and closes the page.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		private void matrixButtonOk_Click(object sender, System.EventArgs e)
		{
			// Each category bound on this page is saved before navigating away.
			String[] categories = WinFormPmUtils.GetAllCategoriesOfPmControls(this);
			foreach (String category in categories)
				MF.Services.PmDataViewForSetup.Save(category);

			MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
		}
		#endregion //event handlers
	}
}
