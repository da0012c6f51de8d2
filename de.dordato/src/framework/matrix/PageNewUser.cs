/*
 * Lets the user enter a login name and create a new user with it. Names containing '.' or '/' are
 * rejected while editing. The name is lowercased and checked for existence: a duplicate produces a
 * warning, either as a page dialog or as a message box depending on a configuration string.
 * Otherwise the user is created and navigation returns to the caller. Each activation records an
 * outside caller, shows or hides the on-page buttons, clears the field and reads the create and
 * cancel function keys.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.pm.core;
using de.dordato.pm.winforms;

using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
	[ToolboxItem(false)]
	public class PageNewUser : Page
	{
		private PmEdit pmEditUser;
		private MatrixButton matrixButtonCreate;
		private MatrixButton matrixButtonCancel;
		private System.Windows.Forms.Panel panel1;
		private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Both stay None until activation reads them from the node.
        /// </summary>
        private Keys keyCreate = Keys.None;
        private Keys keyCancel = Keys.None;

		public PageNewUser()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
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

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pmEditUser = new de.dordato.pm.winforms.PmEdit();
			this.matrixButtonCreate = new MatrixButton();
			this.matrixButtonCancel = new MatrixButton();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditUser)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			// 
			// pmEditUser
			// 
			this.pmEditUser.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditUser.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditUser.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditUser.Location = new System.Drawing.Point(8, 48);
			this.pmEditUser.Name = "pmEditUser";
			this.pmEditUser.NavOperator = null;
			this.pmEditUser.PmAttributes = "DataType=String;DefVal=;Label=Benutzer;Description=\"Der Anmeldename des Benutzers;" +
				" er muss eindeutig sein und kann später nicht mehr geändert werden.\";";
			this.pmEditUser.PmDataViewName = "";
			this.pmEditUser.PmId = "User";
			this.pmEditUser.PmMiniTouchKeyboardActive = false;
			this.pmEditUser.PmRowsOffset = 0;
			this.pmEditUser.ReadOnly = false;
			this.pmEditUser.Size = new System.Drawing.Size(488, 48);
			this.pmEditUser.TabIndex = 3;
			this.pmEditUser.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEditUser_PmValidating);
			// 
			// matrixButtonCreate
			// 
			this.matrixButtonCreate.Location = new System.Drawing.Point(264, 160);
			this.matrixButtonCreate.Name = "matrixButtonCreate";
			this.matrixButtonCreate.Size = new System.Drawing.Size(216, 56);
			this.matrixButtonCreate.TabIndex = 5;
			this.matrixButtonCreate.Text = "Neu erzeugen";
			this.winFormTranslator.SetTranslate(this.matrixButtonCreate, true);
			this.matrixButtonCreate.UseImageAreaForText = true;
			this.matrixButtonCreate.Click += new System.EventHandler(this.matrixButtonCreate_Click);
			// 
			// matrixButtonCancel
			// 
			this.matrixButtonCancel.Location = new System.Drawing.Point(16, 160);
			this.matrixButtonCancel.Name = "matrixButtonCancel";
			this.matrixButtonCancel.Size = new System.Drawing.Size(216, 56);
			this.matrixButtonCancel.TabIndex = 5;
			this.matrixButtonCancel.Text = "Abbrechen";
			this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
			this.matrixButtonCancel.UseImageAreaForText = true;
			this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(8, 152);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(488, 72);
			this.panel1.TabIndex = 6;
			// 
			// PageNewUser
			// 
			this.Controls.Add(this.matrixButtonCreate);
			this.Controls.Add(this.pmEditUser);
			this.Controls.Add(this.matrixButtonCancel);
			this.Controls.Add(this.panel1);
			this.Name = "PageNewUser";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditUser)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void navigationHelper_Activated(object sender, EventArgs e)
		{            
			if ( MF.Services.NavigationController.IsCalledFromOutside() )
			{
				MF.Services.NavigationController.PushCaller();
			}						
									
			// panel1 spans both buttons' area, so SendToBack hides them behind it when task
			// buttons serve as function keys, and BringToFront shows them again.
			if ( MF.Services.UseTaskButtonsAsFKeys )
			{
                matrixButtonCancel.SendToBack();
				matrixButtonCreate.SendToBack();
			}
			else
			{           
                matrixButtonCancel.BringToFront();
				matrixButtonCreate.BringToFront();
			}
			
			try
			{
				NavNode node = navigationHelper.NavNode;
				// The name field is emptied on every activation, so a name from an earlier visit
				// is not shown again.
				pmEditUser.SetValue(0,"");
				keyCreate = NavNode.GetKeyDataFromName(node.GetProperty("FKeyOk"));
				keyCancel = NavNode.GetKeyDataFromName(node.GetProperty("FKeyCancel"));
			}
			catch(Exception ex)
			{
				MF.Services.HandleException(ex);
			}
		}

		private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
		{
            if ( e.KeyData == keyCreate )
			{
				matrixButtonCreate.PerformClick();						
			}
			else if ( e.KeyData == keyCancel )
			{
				matrixButtonCancel.PerformClick();
			}
		}

		private void matrixButtonCreate_Click(object sender, EventArgs e)
		{
			// Commits any edit still in progress so GetValue returns what was typed.
			if ( pmEditUser.NavIsEditing() ) pmEditUser.NavEnter();
			// Lowercasing makes "Admin" and "admin" the same name, both for the existence check
			// and for creation.
			string name = pmEditUser.GetValue(0).ToLower();
			if ( MF.Services.UserManager.UserExists(name) )
			{
				// The dialog style is chosen by comparing this setting with a fixed string; any
				// other value uses the timed message box.
				if ( MF.Services.MessageBoxOutput == "MatrixMessageBox" )
				{
					PageMessageBox pageDialog = new PageMessageBox();
					pageDialog.MessageBoxButtons = MessageBoxButtons.OK;
					pageDialog.MessageBoxIcon    = MessageBoxIcon.Exclamation;
                    pageDialog.MessageBoxTitle   = MF.Services.TranslateServiceGeneral.Translate("Achtung!"); 
                    pageDialog.MessageBoxText    = MF.Services.TranslateServiceGeneral.Translate("Der Benutzer existiert bereits");
					pageDialog.FKeyAssignment = "F10";
					MF.Services.NavigationController.ShowDialogBegin(pageDialog,null);
				}
				else
				{
					FormMessageBoxWithTimeout msgBox = new FormMessageBoxWithTimeout();
					msgBox.MessageBoxText  = MF.Services.TranslateServiceGeneral.Translate("Der Benutzer existiert bereits");
					msgBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
					msgBox.MessageBoxButtons = MessageBoxButtons.OK;
					msgBox.MessageBoxIcon = MessageBoxIcon.Exclamation;

					msgBox.ShowDialogUsingTaskBar(this);
				}
			}
			else
			{
				// Only a successful creation leaves the page. After a duplicate warning the user
				// stays here to try another name.
				MF.Services.UserManager.CreateUser(name);
				MF.Services.NavigationController.NavigateToCaller();
			}						
		}

		private void matrixButtonCancel_Click(object sender, EventArgs e)
		{
			MF.Services.NavigationController.NavigateToCaller();
		}

		private void pmEditUser_PmValidating(object sender, PmDataChangingEventArgs e)
		{
			// Any value containing '.' or '/', such as "a.b", makes validation cancel the change.
			if (e.NewValue.IndexOf('.') >=0 || e.NewValue.IndexOf('/') >= 0 )
			{
				e.Cancel = true;
			}		
		}
	}
}
