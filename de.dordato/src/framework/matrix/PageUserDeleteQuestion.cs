/*
 * Confirmation page that shows the user chosen in the setup data view and either deletes that user
 * or goes back to the caller. When the navigation helper activates the page, the page records the
 * caller, places the buttons, reads the confirm and cancel keys from the navigation node, and
 * points every Pm control at the selected user. The delete click refuses a user named admin in any
 * letter case. Otherwise it logs off the current user if that is the user being deleted, then
 * deletes, and then navigates back to the caller.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using de.dordato.util;
using de.dordato.winforms;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{

	[ToolboxItem(false)]
	public class PageUserDeleteQuestion : de.dordato.framework.matrix.Page
	{
		private de.dordato.winforms.FlexBox flexBoxDeleteUser;
		internal de.dordato.pm.winforms.PmEdit pmEditSelectedUser;
		internal de.dordato.pm.winforms.PmEdit pmEditFullName;
		protected MatrixButton matrixButtonDeleteUser;
		protected MatrixButton matrixButtonCancel;
		private System.Windows.Forms.Panel panel1;
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// True between BeginInit and EndInit. While it is set, PerformInit leaves initialized
		/// unchanged, so initialization is deferred until EndInit.
		/// </summary>
		private bool initializing = false;
		private bool initialized = false;

		/// <summary>
		/// Both keys stay Keys.None until activation reads them from the navigation node's FKeyOk
		/// and FKeyCancel properties.
		/// </summary>
		private Keys keyOK = Keys.None;
		private Keys keyCancel = Keys.None;

		public PageUserDeleteQuestion()
		{
			try {
				InitializeComponent();
			} catch (Exception exc) {
				ErrorHandling.Raise(exc);
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if( components != null ) components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
			this.flexBoxDeleteUser = new de.dordato.winforms.FlexBox();
			this.matrixButtonCancel = new MatrixButton();
			this.matrixButtonDeleteUser = new MatrixButton();
			this.pmEditFullName = new de.dordato.pm.winforms.PmEdit();
			this.pmEditSelectedUser = new de.dordato.pm.winforms.PmEdit();
			this.panel1 = new System.Windows.Forms.Panel();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			this.flexBoxDeleteUser.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pmEditFullName)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSelectedUser)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			// 
			// flexBoxDeleteUser
			// 
			this.flexBoxDeleteUser.Controls.Add(this.matrixButtonCancel);
			this.flexBoxDeleteUser.Controls.Add(this.matrixButtonDeleteUser);
			this.flexBoxDeleteUser.Controls.Add(this.pmEditFullName);
			this.flexBoxDeleteUser.Controls.Add(this.pmEditSelectedUser);
			this.flexBoxDeleteUser.Controls.Add(this.panel1);
			this.flexBoxDeleteUser.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.flexBoxDeleteUser.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBoxDeleteUser.Location = new System.Drawing.Point(8, 8);
			this.flexBoxDeleteUser.Name = "flexBoxDeleteUser";
			this.flexBoxDeleteUser.Size = new System.Drawing.Size(488, 208);
			this.flexBoxDeleteUser.TabIndex = 7;
			this.flexBoxDeleteUser.Text = "Wollen Sie den Benutzer wirklich löschen?";
			// 
			// matrixButtonCancel
			// 
			this.matrixButtonCancel.Location = new System.Drawing.Point(16, 136);
			this.matrixButtonCancel.Name = "matrixButtonCancel";
			this.matrixButtonCancel.Size = new System.Drawing.Size(216, 56);
			this.matrixButtonCancel.TabIndex = 8;
			this.matrixButtonCancel.Text = "Abbrechen";
			this.matrixButtonCancel.UseImageAreaForText = true;
			this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
			// 
			// matrixButtonDeleteUser
			// 
			this.matrixButtonDeleteUser.Location = new System.Drawing.Point(256, 136);
			this.matrixButtonDeleteUser.Name = "matrixButtonDeleteUser";
			this.matrixButtonDeleteUser.Size = new System.Drawing.Size(216, 56);
			this.matrixButtonDeleteUser.TabIndex = 7;
			this.matrixButtonDeleteUser.Text = "Benutzer löschen";
			this.matrixButtonDeleteUser.UseImageAreaForText = true;
			this.matrixButtonDeleteUser.Click += new System.EventHandler(this.matrixButtonDeleteUser_Click);
			// 
			// pmEditFullName
			// 
			this.pmEditFullName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditFullName.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditFullName.DockPadding.All = 4;
			this.pmEditFullName.DynamicItems = new string[0];
			this.pmEditFullName.DynamicItemValues = new string[0];
			this.pmEditFullName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditFullName.LabelSpacing = 10;
			this.pmEditFullName.Location = new System.Drawing.Point(8, 64);
			this.pmEditFullName.Name = "pmEditFullName";
			this.pmEditFullName.NavOperator = null;
			this.pmEditFullName.PmAttributes = "";
			this.pmEditFullName.PmDataViewName = "SetupView";
			this.pmEditFullName.PmId = "User.FullName";
			this.pmEditFullName.PmMiniTouchKeyboardActive = false;
			this.pmEditFullName.PmRowsOffset = 0;
			this.pmEditFullName.ReadOnly = true;
			this.pmEditFullName.Size = new System.Drawing.Size(472, 32);
			this.pmEditFullName.TabIndex = 6;
			// 
			// pmEditSelectedUser
			// 
			this.pmEditSelectedUser.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditSelectedUser.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditSelectedUser.DockPadding.All = 4;
			this.pmEditSelectedUser.DynamicItems = new string[] {"x"};
			this.pmEditSelectedUser.DynamicItemValues = new string[] {"y"};
			this.pmEditSelectedUser.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditSelectedUser.Location = new System.Drawing.Point(8, 32);
			this.pmEditSelectedUser.Name = "pmEditSelectedUser";
			this.pmEditSelectedUser.NavOperator = null;
			this.pmEditSelectedUser.PmAttributes = "";
			this.pmEditSelectedUser.PmDataViewName = "SetupView";
			this.pmEditSelectedUser.PmId = "SelectedUser";
			this.pmEditSelectedUser.PmMiniTouchKeyboardActive = false;
			this.pmEditSelectedUser.PmRowsOffset = 0;
			this.pmEditSelectedUser.ReadOnly = true;
			this.pmEditSelectedUser.Size = new System.Drawing.Size(472, 32);
			this.pmEditSelectedUser.TabIndex = 5;
			// 
			// panel1
			// 
			this.panel1.Location = new System.Drawing.Point(4, 124);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(476, 80);
			this.panel1.TabIndex = 9;
			// 
			// PageUserDeleteQuestion
			// 
			this.Controls.Add(this.flexBoxDeleteUser);
			this.Name = "PageUserDeleteQuestion";
			this.Size = new System.Drawing.Size(640, 384);
			this.Load += new System.EventHandler(this.PageUserDeleteQuestion_Load);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			this.flexBoxDeleteUser.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.pmEditFullName)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSelectedUser)).EndInit();
			this.ResumeLayout(false);
		}

		private void PerformInit()
		{
			if (!initializing) {
				try {
					initialized = true;
				} catch (Exception) {
				}
			}
		}

		/// <summary>
		/// Subscribed in the Load handler, so it runs once the services report initialization. It
		/// calls PerformInit only while the page is not yet marked initialized.
		/// </summary>
		private void LocalServices_Initialized(object sender, System.EventArgs e)
		{
			if (!initialized) {
				PerformInit();
			}
		}

		public void BeginInit()
		{
			initializing = true;
		}

		/// <summary>
		/// The flag is cleared before PerformInit so that the deferred initialization runs now.
		/// </summary>
		public void EndInit()
		{
			initializing = false;
			PerformInit();
		}

		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
		}

		private void PageUserDeleteQuestion_Load(object sender, System.EventArgs e)
		{
			if (!this.DesignMode) {
				MF.Services.Initialized += new System.EventHandler(LocalServices_Initialized);
			}
		}

		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
			if (MF.Services.NavigationController.IsCalledFromOutside() == true) {
				MF.Services.NavigationController.PushCaller();
			}

			flexBoxDeleteUser.HeaderFont = MF.Services.BiggerTextFont;

			// Change button order
			if (MF.Services.UseTaskButtonsAsFKeys == true)
			{
				// Both buttons lie inside panel1's area. When task buttons serve as function keys,
				// sending the buttons to the back puts them behind the panel; otherwise they are
				// raised above it.
				this.matrixButtonCancel.SendToBack();
				this.matrixButtonDeleteUser.SendToBack();
			}
			else
			{
				this.matrixButtonCancel.BringToFront();
				this.matrixButtonDeleteUser.BringToFront();
			}

			try {
				NavNode navNodeUi = this.navigationHelper.NavNode;

				// Init keys
				keyOK		   = NavNode.GetKeyDataFromName(navNodeUi.GetProperty("FKeyOk"));
				keyCancel	   = NavNode.GetKeyDataFromName(navNodeUi.GetProperty("FKeyCancel"));

			} catch(Exception exc) {
				MF.Services.HandleException(exc);
			}

			// Replaces the designer's placeholder items with the user manager's list of users and
			// clears the matching values.
			pmEditSelectedUser.DynamicItems = MF.Services.UserManager.AllUser;
			pmEditSelectedUser.DynamicItemValues = null;
			// Passes the SelectedUser value at row 0 of the setup view as the User selector to
			// every Pm control on this page.
			WinFormPmUtils.SetSelectorForAllPmControls(this, "User", MF.Services.PmDataViewForSetup.GetValue("SelectedUser", 0));
		}

		private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Cancel is tested first, so if both properties name the same key, that key cancels.
			if (e.KeyData == keyCancel) {
				matrixButtonCancel.PerformClick();
			}
			else if (e.KeyData == keyOK) {
				matrixButtonDeleteUser.PerformClick();
			}
		}

		private void matrixButtonDeleteUser_Click(object sender, System.EventArgs e)
		{
			string currentUser = MF.Services.UserManager.CurrentUser;
			// The selection is lowercased so that the admin check below matches any spelling of
			// that name. The current user name is compared exactly as the user manager returns it.
			string selectedUser = pmEditSelectedUser.GetValue(0).ToLower();

			if (selectedUser.Equals("admin")) {
				if (MF.Services.MessageBoxOutput == "MatrixMessageBox")
				{
					var pageMessageBox = new PageMessageBox();
					pageMessageBox.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;
					pageMessageBox.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;
					pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
					pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Der Benutzer 'Admin' kann nicht gelöscht werden");
					pageMessageBox.FKeyAssignment = "F10";

					MF.Services.NavigationController.ShowDialogBegin(pageMessageBox, null);
				}
				else {
					FormMessageBoxWithTimeout messageBox = new FormMessageBoxWithTimeout();
					messageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Der Benutzer 'Admin' kann nicht gelöscht werden");
					messageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
					messageBox.MessageBoxButtons = MessageBoxButtons.OK;
					messageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
					messageBox.ShowDialogUsingTaskBar(this);
				}
			}
			else {
				// Logs off first when the user being deleted is the one who is signed in.
				if (selectedUser == currentUser) {
					MF.Services.UserManager.UserLogOff();
				}
				MF.Services.UserManager.DeleteUser(selectedUser);
			}

			// This runs after either the refusal message or the deletion, so the page is left in
			// both cases.
			MF.Services.NavigationController.NavigateToCaller();
		}

		private void matrixButtonCancel_Click(object sender, System.EventArgs e)
		{
			MF.Services.NavigationController.NavigateToCaller();
		}
	}
}
