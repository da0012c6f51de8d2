/*
 * Log-on page for the user name taken from the navigation node's id. It shows that name read-only,
 * clears the password field, and asks the user manager to log on with the typed password. A
 * successful log-on returns to the caller; a refusal shows a warning and keeps the page open for
 * another try. Validating the password starts the log-on by itself, and the log-on button is
 * disabled while the password is being edited.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Management;

using de.dordato.util;
using de.dordato.winforms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
	[ToolboxItem(false)]
	public class PageUserLogOnDialog : de.dordato.framework.matrix.Page
	{
		private de.dordato.pm.winforms.PmEdit pmEditUser;
		private de.dordato.pm.winforms.PmEdit pmEditPassword;
		private de.dordato.winforms.FlexButton matrixButtonLogOn;
		private de.dordato.winforms.FlexButton matrixButtonCancel;
		private System.Windows.Forms.Panel panel1;
		private de.dordato.winforms.FlexButton flexButton3;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Set from the navigation node's NavId on each activation and used as the log-on name.
		/// </summary>
		private string userName;

		private Keys keyLogOn = Keys.None;
		private Keys keyCancel = Keys.None;

		public PageUserLogOnDialog()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.pmEditUser = new de.dordato.pm.winforms.PmEdit();
			this.pmEditPassword = new de.dordato.pm.winforms.PmEdit();
			this.matrixButtonLogOn = new de.dordato.winforms.FlexButton();
			this.matrixButtonCancel = new de.dordato.winforms.FlexButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.flexButton3 = new de.dordato.winforms.FlexButton();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditUser)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPassword)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			// 
			// pmEditUser
			// 
			this.pmEditUser.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditUser.Location = new System.Drawing.Point(8, 48);
			this.pmEditUser.Name = "pmEditUser";
			this.pmEditUser.NavGroupId = "";
			this.pmEditUser.NavOperator = null;
			this.pmEditUser.PmAttributes = "DataType=String;DefVal=;Label=Benutzer;";
			this.pmEditUser.PmDataViewName = "";
			this.pmEditUser.PmId = "UserName";
			this.pmEditUser.PmMiniTouchKeyboardActive = false;
			this.pmEditUser.PmRowsOffset = 0;
			this.pmEditUser.ReadOnly = true;
			this.pmEditUser.Size = new System.Drawing.Size(488, 48);
			this.pmEditUser.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditUser.TabIndex = 3;
			// 
			// pmEditPassword
			// 
			this.pmEditPassword.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
			this.pmEditPassword.Location = new System.Drawing.Point(8, 96);
			this.pmEditPassword.Name = "pmEditPassword";
			this.pmEditPassword.NavGroupId = "";
			this.pmEditPassword.NavOperator = null;
			this.pmEditPassword.PmAttributes = "DataType=String;DefVal=;Label=Passwort;PasswordChar=*;";
			this.pmEditPassword.PmDataViewName = "";
			this.pmEditPassword.PmId = "Password";
			this.pmEditPassword.PmMiniTouchKeyboardActive = false;
			this.pmEditPassword.PmRowsOffset = 0;
			this.pmEditPassword.ReadOnly = false;
			this.pmEditPassword.Size = new System.Drawing.Size(488, 48);
			this.pmEditPassword.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
			this.pmEditPassword.TabIndex = 4;
			this.pmEditPassword.PmValidated += new de.dordato.pm.core.PmDataEventHandler(this.pmEditPassword_PmValidated);
			this.pmEditPassword.PmEditingStarted += new System.EventHandler(this.pmEditPassword_PmEditingStarted);
			this.pmEditPassword.PmEditingCompleted += new System.EventHandler(this.pmEditPassword_PmEditingCompleted);
			this.pmEditPassword.PmEditingCancelled += new System.EventHandler(this.pmEditPassword_PmEditingCancelled);
			// 
			// matrixButtonLogOn
			// 
			this.matrixButtonLogOn.DisplaySubNavigationIcon = false;
			this.matrixButtonLogOn.Location = new System.Drawing.Point(272, 168);
			this.matrixButtonLogOn.Name = "matrixButtonLogOn";
			this.matrixButtonLogOn.Size = new System.Drawing.Size(216, 56);
			this.matrixButtonLogOn.TabIndex = 5;
			this.matrixButtonLogOn.Text = "Anmelden";
			this.winFormTranslator.SetTranslate(this.matrixButtonLogOn, true);
			this.matrixButtonLogOn.Click += new System.EventHandler(this.matrixButtonLogOn_Click);
			// 
			// matrixButtonCancel
			// 
			this.matrixButtonCancel.DisplaySubNavigationIcon = false;
			this.matrixButtonCancel.Location = new System.Drawing.Point(16, 168);
			this.matrixButtonCancel.Name = "matrixButtonCancel";
			this.matrixButtonCancel.Size = new System.Drawing.Size(216, 56);
			this.matrixButtonCancel.TabIndex = 5;
			this.matrixButtonCancel.Text = "Abbrechen";
			this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
			this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(8, 160);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(488, 72);
			this.panel1.TabIndex = 6;
			// 
			// flexButton3
			// 
			this.flexButton3.DisplaySubNavigationIcon = false;
			this.flexButton3.Location = new System.Drawing.Point(16, 168);
			this.flexButton3.Name = "flexButton3";
			this.flexButton3.Size = new System.Drawing.Size(216, 56);
			this.flexButton3.TabIndex = 5;
			this.flexButton3.Text = "Abbrechen";
			this.winFormTranslator.SetTranslate(this.flexButton3, true);
			// 
			// PageUserLogOnDialog
			// 
			this.Controls.Add(this.pmEditPassword);
			this.Controls.Add(this.pmEditUser);
			this.Controls.Add(this.matrixButtonCancel);
			this.Controls.Add(this.matrixButtonLogOn);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.flexButton3);
			this.Name = "PageUserLogOnDialog";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditUser)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditPassword)).EndInit();
			this.ResumeLayout(false);
		}
		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
			if (MF.Services.NavigationController.IsCalledFromOutside() == true) {
				MF.Services.NavigationController.PushCaller();
			}

			// Change button order
			if (MF.Services.UseTaskButtonsAsFKeys == true)
			{
				// Both buttons lie inside panel1's area. When task buttons serve as function keys,
				// sending the buttons to the back puts them behind the panel; otherwise they are
				// raised above it.
				this.matrixButtonCancel.SendToBack();
				this.matrixButtonLogOn.SendToBack();
			}
			else
			{
				this.matrixButtonCancel.BringToFront();
				this.matrixButtonLogOn.BringToFront();
			}

			try {
				NavNode navNodeUi = this.navigationHelper.NavNode;
				this.userName	   = navNodeUi.NavId;

				// Initialize variables
				pmEditUser.SetValue(0, userName);
				// Cleared on every activation so that a password typed earlier is not kept when
				// the page is shown again.
				pmEditPassword.SetValue(0, "");

				// Init keys
				keyLogOn	   = NavNode.GetKeyDataFromName(navNodeUi.GetProperty("FKeyOk"));
				keyCancel	   = NavNode.GetKeyDataFromName(navNodeUi.GetProperty("FKeyCancel"));

			} catch(Exception exc) {
				MF.Services.HandleException(exc);
			}
		}

		private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// The log-on key is tested first, so it wins if both properties name the same key.
			if (e.KeyData == keyLogOn) {
				matrixButtonLogOn.PerformClick();

			}
			else
				if (e.KeyData == keyCancel) {
					matrixButtonCancel.PerformClick();

				}
		}

		private void matrixButtonLogOn_Click(object sender, System.EventArgs e)
		{
			try {
				string password = pmEditPassword.GetValue(0);

				// On a false result no navigation happens, so the page stays open with the entered
				// password still in place.
				if (MF.Services.UserManager.UserLogOn(userName, password) == true) {
					MF.Services.NavigationController.NavigateToCaller();

				}
				else {
					// The MessageBoxOutput setting chooses between a framework page shown through
					// the navigation controller and a separate form shown through the task bar.
					if (MF.Services.MessageBoxOutput == "MatrixMessageBox")
					{
						var pageMessageBox = new PageMessageBox();
						pageMessageBox.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;
						pageMessageBox.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Warning;
						pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
						pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Falsches Passwort - Anmeldung abgelehnt");
						pageMessageBox.FKeyAssignment = "F10";
					
						MF.Services.NavigationController.ShowDialogBegin(pageMessageBox, null);
					}
					else {
						FormMessageBoxWithTimeout messageBox = new FormMessageBoxWithTimeout();
						messageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Falsches Passwort - Anmeldung abgelehnt");
						messageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
						messageBox.MessageBoxButtons = MessageBoxButtons.OK;
						messageBox.MessageBoxIcon = MessageBoxIcon.Warning;
						DialogResult result = messageBox.ShowDialogUsingTaskBar(this);
					}
				}

			} catch (System.Exception ex) {
				MF.Services.HandleException(ex);
			}
		}

		private void matrixButtonCancel_Click(object sender, System.EventArgs e)
		{
			MF.Services.NavigationController.NavigateToCaller();
		}

		/// <summary>
		/// Once the password passes validation, the handler re-enables the button and logs on at
		/// once, so the user does not need to press it.
		/// </summary>
		private void pmEditPassword_PmValidated(object sender, de.dordato.pm.core.PmDataEventArgs e)
		{
			matrixButtonLogOn.Enabled = true;
			matrixButtonLogOn.PerformClick();
		}

		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
			// Translates the texts of the controls marked with SetTranslate in
			// InitializeComponent, such as the button captions.
			winFormTranslator.StartTranslate();
		}

		private void pmEditPassword_PmEditingStarted(object sender, System.EventArgs e)
		{
			// Disabled while the password is being edited; the completed and cancelled handlers
			// below re-enable it.
			matrixButtonLogOn.Enabled = false;
		}

		private void pmEditPassword_PmEditingCompleted(object sender, System.EventArgs e)
		{
			matrixButtonLogOn.Enabled = true;
		}

		private void pmEditPassword_PmEditingCancelled(object sender, System.EventArgs e)
		{
			matrixButtonLogOn.Enabled = true;
		}
	}
}
