/*
 * Offers a page with buttons to shut down the system, finish and restart, finish, minimize the
 * main window, or cancel back, each also reachable by a function key taken from the page's
 * navigation node. When the node connects, the keys for the save-question dialog are read. Each
 * activation reloads the button keys, fonts and access levels. Before activation, unsaved setup
 * data is either saved automatically or put to the user in a yes/no/cancel dialog answered through
 * processDialogResult. Every button except cancel first passes RequestAccess with a configured
 * level.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Page for finishing, restarting or shutting down the application.
	/// </summary>
	/// 
	[ToolboxItem(false)]
	public class PageShutDown : Page, ISupportInitialize
	{
		#region Controls

		private FlexBox flexBoxFinish;
		private FlexButton flexButtonFinishAndRestart;
		private FlexButton flexButtonCancel;
		private FlexButton flexButtonFinish;
		private FlexButton flexButtonShutDown;
		private FlexButton flexButtonMinimizeApplication;

		#endregion

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		#region Properties

		/// <summary>
		/// Function keys for the page buttons; they stay Keys.None until navigationHelper_Activated
		/// reads them from the node properties.
		/// </summary>
		private Keys keyFinishAndRestart = Keys.None;
		private Keys keyCancel = Keys.None;
		private Keys keyFinish = Keys.None;
		private Keys keyShutDown = Keys.None;

		/// <summary>
		/// Keys handed to the save-question dialog, read in navigationHelper_Connected; they are
		/// passed as text, so an unset key appears as "None".
		/// </summary>
		private Keys keyMessageBoxYes = Keys.None;
		private Keys keyMessageBoxNo = Keys.None;
		private Keys keyMessageBoxCancel = Keys.None;

		/// <summary>
		/// Access levels passed to RequestAccess by the buttons; they stay zero until set from the
		/// node, and are forced back to zero when the PviCom interface is "none".
		/// </summary>
		private int nAccessLevelFinish = 0;

		private int nAccessLevelFinishAndRestart = 0;

		private int nAccessLevelShutDown = 0;

		#endregion Properties

		#region Constructor / Destructor

		public PageShutDown()
		{
			// This call is required by the Windows.Forms Designer.
			if (components != null)
			{
			}
			InitializeComponent();
		}

		#endregion Constructor / Destructor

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

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() 
		{
			this.flexButtonFinishAndRestart = new de.dordato.winforms.FlexButton();
			this.flexButtonCancel = new de.dordato.winforms.FlexButton();
			this.flexButtonFinish = new de.dordato.winforms.FlexButton();
			this.flexButtonShutDown = new de.dordato.winforms.FlexButton();
			this.flexBoxFinish = new de.dordato.winforms.FlexBox();
			this.flexButtonMinimizeApplication = new de.dordato.winforms.FlexButton();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			this.flexBoxFinish.SuspendLayout();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.Activating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_Activating);
			// 
			// flexButtonFinishAndRestart
			// 
			this.flexButtonFinishAndRestart.DisplaySubNavigationIcon = false;
			this.flexButtonFinishAndRestart.Location = new System.Drawing.Point(40, 208);
			this.flexButtonFinishAndRestart.Name = "flexButtonFinishAndRestart";
			this.flexButtonFinishAndRestart.Size = new System.Drawing.Size(240, 120);
			this.flexButtonFinishAndRestart.TabIndex = 0;
			this.flexButtonFinishAndRestart.Text = "Beenden und Neustart";
			this.winFormTranslator.SetTranslate(this.flexButtonFinishAndRestart, true);
			this.flexButtonFinishAndRestart.WordWrap = true;
			this.flexButtonFinishAndRestart.Click += new System.EventHandler(this.flexButtonFinishAndRestart_Click);
			// 
			// flexButtonCancel
			// 
			this.flexButtonCancel.DisplaySubNavigationIcon = false;
			this.flexButtonCancel.Location = new System.Drawing.Point(320, 48);
			this.flexButtonCancel.Name = "flexButtonCancel";
			this.flexButtonCancel.Size = new System.Drawing.Size(240, 120);
			this.flexButtonCancel.TabIndex = 0;
			this.flexButtonCancel.Text = "Abbruch";
			this.winFormTranslator.SetTranslate(this.flexButtonCancel, true);
			this.flexButtonCancel.WordWrap = true;
			this.flexButtonCancel.Click += new System.EventHandler(this.flexButtonCancel_Click);
			// 
			// flexButtonFinish
			// 
			this.flexButtonFinish.DisplaySubNavigationIcon = false;
			this.flexButtonFinish.Location = new System.Drawing.Point(320, 208);
			this.flexButtonFinish.Name = "flexButtonFinish";
			this.flexButtonFinish.Size = new System.Drawing.Size(240, 120);
			this.flexButtonFinish.TabIndex = 0;
			this.flexButtonFinish.Text = "Beenden";
			this.winFormTranslator.SetTranslate(this.flexButtonFinish, true);
			this.flexButtonFinish.WordWrap = true;
			this.flexButtonFinish.Click += new System.EventHandler(this.flexButtonFinish_Click);
			// 
			// flexButtonShutDown
			// 
			this.flexButtonShutDown.DisplaySubNavigationIcon = false;
			this.flexButtonShutDown.Location = new System.Drawing.Point(40, 48);
			this.flexButtonShutDown.Name = "flexButtonShutDown";
			this.flexButtonShutDown.Size = new System.Drawing.Size(240, 120);
			this.flexButtonShutDown.TabIndex = 0;
			this.flexButtonShutDown.Text = "Herunterfahren";
			this.winFormTranslator.SetTranslate(this.flexButtonShutDown, true);
			this.flexButtonShutDown.WordWrap = true;
			this.flexButtonShutDown.Click += new System.EventHandler(this.flexButtonShutDown_Click);
			// 
			// flexBoxFinish
			// 
			this.flexBoxFinish.Controls.Add(this.flexButtonFinishAndRestart);
			this.flexBoxFinish.Controls.Add(this.flexButtonCancel);
			this.flexBoxFinish.Controls.Add(this.flexButtonFinish);
			this.flexBoxFinish.Controls.Add(this.flexButtonShutDown);
			this.flexBoxFinish.Controls.Add(this.flexButtonMinimizeApplication);
			this.flexBoxFinish.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.flexBoxFinish.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBoxFinish.Location = new System.Drawing.Point(56, 176);
			this.flexBoxFinish.Name = "flexBoxFinish";
			this.flexBoxFinish.Size = new System.Drawing.Size(880, 368);
			this.flexBoxFinish.TabIndex = 0;
			this.flexBoxFinish.Text = "Beenden";
			this.winFormTranslator.SetTranslate(this.flexBoxFinish, true);
			// 
			// flexButtonMinimizeApplication
			// 
			this.flexButtonMinimizeApplication.DisplaySubNavigationIcon = false;
			this.flexButtonMinimizeApplication.Location = new System.Drawing.Point(600, 208);
			this.flexButtonMinimizeApplication.Name = "flexButtonMinimizeApplication";
			this.flexButtonMinimizeApplication.Size = new System.Drawing.Size(240, 120);
			this.flexButtonMinimizeApplication.TabIndex = 0;
			this.flexButtonMinimizeApplication.Text = "Anwendung minimieren";
			this.winFormTranslator.SetTranslate(this.flexButtonMinimizeApplication, true);
			this.flexButtonMinimizeApplication.WordWrap = true;
			this.flexButtonMinimizeApplication.Click += new System.EventHandler(this.flexButtonMinimizeApplication_Click);
			// 
			// PageShutDown
			// 
			this.Controls.Add(this.flexBoxFinish);
			this.Name = "PageShutDown";
			this.Size = new System.Drawing.Size(1000, 600);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			this.flexBoxFinish.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region ISupportInitialize Members

		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		#endregion

		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
			winFormTranslator.StartTranslate();
			try
			{
				NavNode thisNavNode = navigationHelper.NavNode;
				// A failure on any key leaves the keys after it at their previous values.
				keyMessageBoxYes = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyMessageBoxYes"));
				keyMessageBoxNo = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyMessageBoxNo"));
				keyMessageBoxCancel = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyMessageBoxCancel"));
			}
			catch(Exception ex)
			{
				MF.Services.HandleException(ex);
			}
		}

		private void navigationHelper_Activating(object sender, CancelEventArgs e)
		{
			// The dialog is shown only when setup data has unsaved changes; otherwise activation
			// goes ahead without asking.
			if(MF.Services.PmDataViewForSetup.IsAnyDirty())
			{
				string currentUser = MF.Services.UserManager.CurrentUser;
				if(currentUser == "")
				{
				}
				else if (MF.Services.PmDataViewForSetup.GetIntValue(String.Format("User[{0}].SaveAutomaticallyOnExit", currentUser), 0) == 1)
				{
					// A per-user value of 1, e.g. under User[op].SaveAutomaticallyOnExit for user
					// "op", saves silently; a missing value falls back to 0 and leads to the
					// dialog.
					MF.Services.PmDataViewForSetup.SaveAll();
				}
				else
				{
					PageMessageBox pageMessageBox = new PageMessageBox();
					pageMessageBox.MessageBoxButtons = MessageBoxButtons.YesNoCancel;
					pageMessageBox.MessageBoxIcon = MessageBoxIcon.Question;
					pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Parameter wurden geändert, aber nicht gespeichert.");
					// The dialog text names the first dirty parameter by its PmId; when none is
					// returned, only a DbTable entry changed, so a generic sentence is used
					// instead.
					de.dordato.pm.core.PmNodeDataItem  firstDirtyPmNode = MF.Services.PmDataViewForSetup.GetFirstDirtyPmNode();
					string dirtyTables;
					if (firstDirtyPmNode == null)
					{
						dirtyTables = MF.Services.TranslateServiceGeneral.Translate("Ein Eintrag in einer DbTable wurde geändert.");
					}
					else
					{
						dirtyTables = MF.Services.TranslateServiceGeneral.Translate("Der erste geänderte Parameter: ") + firstDirtyPmNode.PmId;
					}
					pageMessageBox.MessageBoxText = dirtyTables  + "\r\n\r\n" + MF.Services.TranslateServiceGeneral.Translate("Vor dem Verlassen alles speichern?");
					// Keys are joined in the Yes;No;Cancel order that matches the YesNoCancel
					// buttons.
					pageMessageBox.FKeyAssignment = this.keyMessageBoxYes.ToString() + ";" + this.keyMessageBoxNo.ToString() + ";" + this.keyMessageBoxCancel.ToString();
					// The dialog runs asynchronously: processDialogResult receives the answer
					// later and must close the dialog through ShowDialogEnd.
					MF.Services.NavigationController.ShowDialogBegin(pageMessageBox, new DialogResultHandler(this.processDialogResult));
				}
			}
		}

		/// <summary>
		/// Yes saves and then ends the dialog with false, No ends it with false without saving, and
		/// any other result, including Cancel, ends it with true.
		/// </summary>
		private void processDialogResult(DialogResult dialogResult)
		{
			if(dialogResult.Equals(DialogResult.Yes))
			{
				MF.Services.PmDataViewForSetup.SaveAll();
				MF.Services.NavigationController.ShowDialogEnd(false);
			}
			else if(dialogResult.Equals(DialogResult.No))
			{
				MF.Services.NavigationController.ShowDialogEnd(false);
			}
			else
			{
				MF.Services.NavigationController.ShowDialogEnd(true);
			}
		}

		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
			try
			{
				NavNode thisNavNode = navigationHelper.NavNode;
				keyFinishAndRestart = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyFinishAndRestart"));
				keyFinish = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyFinish"));
				keyShutDown = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyShutDown"));
				keyCancel = NavNode.GetKeyDataFromName(thisNavNode.GetProperty("FKeyCancel"));
			}
			catch(Exception ex)
			{
				MF.Services.HandleException(ex);
			}
			// Fonts are set between the two try blocks, so an error while reading keys or levels
			// does not stop them.
			flexBoxFinish.Font = MF.Services.BiggerTextFont;
			flexBoxFinish.HeaderFont = MF.Services.BiggestTextFont;

			try
			{
				NavNode thisNavNode = navigationHelper.NavNode;
    
				// An empty property keeps the current level, while a non-numeric one makes
				// Convert.ToInt32 throw. For example, AccessLevelFinish "2" with
				// AccessLevelFinishAndRestart "x" sets finish to 2 and leaves shut down at its
				// previous value.
				string accessLevelFinish = thisNavNode.GetProperty("AccessLevelFinish");
				if(!accessLevelFinish.Equals(""))
				{
					nAccessLevelFinish = Convert.ToInt32(accessLevelFinish);
				}
				string accessLevelFinishAndRestart = thisNavNode.GetProperty("AccessLevelFinishAndRestart");
				if(!accessLevelFinishAndRestart.Equals(""))
				{
					nAccessLevelFinishAndRestart = Convert.ToInt32(accessLevelFinishAndRestart);
				}
				string accessLevelShutDown = thisNavNode.GetProperty("AccessLevelShutDown");
				if(!accessLevelShutDown.Equals(""))
				{
					nAccessLevelShutDown = Convert.ToInt32(accessLevelShutDown);
				}
			}
			catch(Exception ex)
			{
				MF.Services.HandleException(ex);
			}
			// With PviCom present and its Interface equal to "none", all three levels become zero
			// regardless of the node properties.
			if(MF.Services.PviCom != null && MF.Services.PviCom.Interface == "none")
			{
				nAccessLevelFinish = 0;
				nAccessLevelFinishAndRestart = 0;
				nAccessLevelShutDown = 0;
			}
		}

		private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Keys are checked in the order cancel, finish, restart, shut down, so if two
			// properties name the same key, the earlier button wins.
			if(e.KeyData == keyCancel)
			{
				flexButtonCancel.PerformClick();
			}
			else if(e.KeyData == keyFinish)
			{
				flexButtonFinish.PerformClick();
			}
			else if(e.KeyData == keyFinishAndRestart)
			{
				flexButtonFinishAndRestart.PerformClick();
			}
			else if(e.KeyData == keyShutDown)
			{
				flexButtonShutDown.PerformClick();
			}
		}

		private void flexButtonFinishAndRestart_Click(object sender, System.EventArgs e)
		{
			if(MF.Services.PmDataViewForSetup.RequestAccess(nAccessLevelFinishAndRestart, true))
			{
				MF.Services.FinishAndRestartApplication();
			}
		}

		private void flexButtonCancel_Click(object sender, System.EventArgs e)
		{
			MF.Services.NavigationController.NavigateBack();
		}

		private void flexButtonFinish_Click(object sender, System.EventArgs e)
		{
			if(MF.Services.PmDataViewForSetup.RequestAccess(nAccessLevelFinish, true))
			{
				// When StateMgr is above state 0, finishing goes through a request for state 20
				// rather than ending at once; at 0 or below, the application finishes directly.
				if(MF.Services.StateMgr.CurrentState > 0)
				{
					MF.Services.StateMgr.RequestState(20);
				}
				else
				{
					MF.Services.FinishApplication();
				}
			}
		}

		private void flexButtonShutDown_Click(object sender, System.EventArgs e)
		{
			if(MF.Services.PmDataViewForSetup.RequestAccess(nAccessLevelShutDown, true))
			{
				MF.Services.ShutDownSystem();
			}
		}

		private void flexButtonMinimizeApplication_Click(object sender, System.EventArgs e)
		{
			if(MF.Services.PmDataViewForSetup.RequestAccess(nAccessLevelFinish, true))
			{
				MF.Services.FormMain.WindowState = FormWindowState.Minimized;
			}
		}
		
	} // Class
} // Namespace
