/*
 * A settings page for editing user accounts. A selector lists every user behind a blank first
 * entry, and picking a user points all bound edit fields at that user's record and decides from
 * access levels which fields stay editable. A password is changed in two steps: the first field
 * keeps the typed text in sPassword1 and unlocks the retype field, and a matching retype is
 * encrypted and written into the setup data view. Navigation events drive the page: Connected
 * subscribes to user-manager events and fills lists, and Activated reloads keys, lists and
 * selection each time the page is shown. Configured function keys save, reload, create or delete.
 */
namespace de.dordato.framework.matrix {
  using System;
  using System.Drawing;
  using System.ComponentModel;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;
  using System.Reflection;
  using de.dordato.winforms;
  using de.dordato.util;
  using de.dordato.pm.core;
  using de.dordato.pm.winforms;


  [ToolboxItem(false)]
  public class PageUserMgmt : Page {
    internal PmEdit pmEditAccessLevel;
    internal PmEdit pmEditPreferredLocale;
    internal PmEdit pmEditFullName;
    internal PmEdit pmEditPassword;
    internal PmEdit pmEditSelectedUser;
    internal PmEdit pmEditSaveAutomaticallyOnExit;
    protected MatrixButton matrixButtonCreate;
    protected MatrixButton matrixButtonDeleteUser;
    internal PmEdit pmEditAutoLogOffTime;
    private Panel panel1;
    private System.ComponentModel.IContainer components = null;
    internal PmEdit pmEditPasswordRetype;
    /// <summary>
    /// Counter that is above zero only while the constructor runs. Every value-change handler does
    /// nothing while it is positive, so change events raised during InitializeComponent are
    /// ignored.
    /// </summary>
    private int nInternalCaused = 0;
    /// <summary>
    /// initializing is set by BeginInit and defers PerformInit until EndInit. initialized is set
    /// once PerformInit has run and stops LocalServices_Initialized from running it again.
    /// </summary>
    private bool initializing = false;
    private bool initialized = false;
    /// <summary>
    /// Function keys read from the navigation node on each activation. They stay Keys.None until
    /// then.
    /// </summary>
    private Keys keyOK       = Keys.None;
    private Keys keyCancel   = Keys.None;
    private Keys keyCreateNewUser   = Keys.None;
    private Keys keyDeleteUser = Keys.None;

    /// <summary>
    /// True while the page itself writes the placeholder into both password fields, and the
    /// password handlers ignore changes while it is set. It starts true so nothing counts as input
    /// before the first activation clears it.
    /// </summary>
    private bool  bPasswordIsWritten = true;
    /// <summary>
    /// Holds the first password entry until the retype matches. The initial string is a sentinel
    /// meaning no first entry yet, and the value is reset to it after a successful change.
    /// </summary>
    private string sPassword1        =  "§§§&&&!![]$$%";
    // anything that should never happen!!

    private string sNewlyCreatedUser = "";
    /// <summary>
    /// Created on first use by MessageBoxShow and reused for every later message.
    /// </summary>
    private FormMessageBoxWithTimeout formMessageBoxWithTimeout = null;

    /// <summary>
    /// Raises nInternalCaused around InitializeComponent so change events fired while the controls
    /// are set up are ignored. Exceptions go to ErrorHandling.Raise instead of escaping the
    /// constructor.
    /// </summary>
    public PageUserMgmt() {
      nInternalCaused++;
      try {
        //
        // Required for Windows.Forms Class Composition Designer support
        //
        InitializeComponent();
      }
      catch (Exception ex) {
        ErrorHandling.Raise(ex);
      }
      finally {
        nInternalCaused--;
      }
    }

    protected override void Dispose( bool disposing ) {
      if( disposing )
      {
        if (components != null) 
        {
          components.Dispose();
        }
      }
      base.Dispose( disposing );
    }

    //---------------------------------------------------------------
    //  Windows Forms Designer Codes
    //---------------------------------------------------------------

    private void InitializeComponent() {
      //
      // Construction of the controlls
      this.pmEditSaveAutomaticallyOnExit = new PmEdit();
      this.pmEditAccessLevel = new PmEdit();
      this.pmEditPreferredLocale = new PmEdit();
      this.pmEditFullName = new PmEdit();
      this.pmEditPassword = new PmEdit();
      this.pmEditSelectedUser = new PmEdit();
      this.matrixButtonCreate = new MatrixButton();
      this.matrixButtonDeleteUser = new MatrixButton();
      this.pmEditAutoLogOffTime = new PmEdit();
      this.panel1 = new System.Windows.Forms.Panel();
      this.pmEditPasswordRetype = new PmEdit();
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditSaveAutomaticallyOnExit)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditAccessLevel)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPreferredLocale)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditFullName)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPassword)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditSelectedUser)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditAutoLogOffTime)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPasswordRetype)).BeginInit();
      this.SuspendLayout();
      // 
      // navigationHelper
      // 
      this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
      this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
      this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
      this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);

      // 
      // pmEditSaveAutomaticallyOnExit
      // 
      this.pmEditSaveAutomaticallyOnExit.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditSaveAutomaticallyOnExit.DynamicItems = new string[0];
      this.pmEditSaveAutomaticallyOnExit.DynamicItemValues = new string[0];
      this.pmEditSaveAutomaticallyOnExit.Location = new System.Drawing.Point(8, 222);
      this.pmEditSaveAutomaticallyOnExit.Name = "pmEditSaveAutomaticallyOnExit";
      this.pmEditSaveAutomaticallyOnExit.NavGroupId = "";
      this.pmEditSaveAutomaticallyOnExit.NavOperator = null;
      this.pmEditSaveAutomaticallyOnExit.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditSaveAutomaticallyOnExit.PmAttributes = "";
      this.pmEditSaveAutomaticallyOnExit.PmDataViewName = "SetupView";
      this.pmEditSaveAutomaticallyOnExit.PmId = "User.SaveAutomaticallyOnExit";
      this.pmEditSaveAutomaticallyOnExit.PmMiniTouchKeyboardActive = false;
      this.pmEditSaveAutomaticallyOnExit.PmRowsOffset = 0;
      this.pmEditSaveAutomaticallyOnExit.ReadOnly = false;
      this.pmEditSaveAutomaticallyOnExit.Size = new System.Drawing.Size(488, 36);
      this.pmEditSaveAutomaticallyOnExit.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditSaveAutomaticallyOnExit.TabIndex = 7;
      // 
      // pmEditAccessLevel
      // 
      this.pmEditAccessLevel.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditAccessLevel.DynamicItems = new string[0];
      this.pmEditAccessLevel.DynamicItemValues = new string[0];
      this.pmEditAccessLevel.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
      this.pmEditAccessLevel.Location = new System.Drawing.Point(8, 186);
      this.pmEditAccessLevel.Name = "pmEditAccessLevel";
      this.pmEditAccessLevel.NavGroupId = "";
      this.pmEditAccessLevel.NavOperator = null;
      this.pmEditAccessLevel.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditAccessLevel.PmAttributes = "";
      this.pmEditAccessLevel.PmDataViewName = "SetupView";
      this.pmEditAccessLevel.PmId = "User.AccessLevel";
      this.pmEditAccessLevel.PmMiniTouchKeyboardActive = false;
      this.pmEditAccessLevel.PmRowsOffset = 0;
      this.pmEditAccessLevel.ReadOnly = false;
      this.pmEditAccessLevel.Size = new System.Drawing.Size(488, 36);
      this.pmEditAccessLevel.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditAccessLevel.TabIndex = 6;
      this.pmEditAccessLevel.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEditAccessLevel_PmValidating);
      // 
      // pmEditPreferredLocale
      // 
      this.pmEditPreferredLocale.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditPreferredLocale.DynamicItems = new string[] {
            "de German",
            "en English",
            "fr Francais"};
      this.pmEditPreferredLocale.DynamicItemValues = new string[] {
            "de",
            "en",
            "fr"};
      this.pmEditPreferredLocale.Location = new System.Drawing.Point(8, 114);
      this.pmEditPreferredLocale.Name = "pmEditPreferredLocale";
      this.pmEditPreferredLocale.NavGroupId = "";
      this.pmEditPreferredLocale.NavOperator = null;
      this.pmEditPreferredLocale.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditPreferredLocale.PmAttributes = "";
      this.pmEditPreferredLocale.PmDataViewName = "SetupView";
      this.pmEditPreferredLocale.PmId = "User.PreferredLocale";
      this.pmEditPreferredLocale.PmMiniTouchKeyboardActive = false;
      this.pmEditPreferredLocale.PmRowsDisplayed = 2;
      this.pmEditPreferredLocale.PmRowsOffset = 0;
      this.pmEditPreferredLocale.ReadOnly = false;
      this.pmEditPreferredLocale.Size = new System.Drawing.Size(488, 36);
      this.pmEditPreferredLocale.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditPreferredLocale.TabIndex = 4;
      // 
      // pmEditFullName
      // 
      this.pmEditFullName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditFullName.DynamicItems = new string[0];
      this.pmEditFullName.DynamicItemValues = new string[0];
      this.pmEditFullName.Location = new System.Drawing.Point(8, 150);
      this.pmEditFullName.Name = "pmEditFullName";
      this.pmEditFullName.NavGroupId = "";
      this.pmEditFullName.NavOperator = null;
      this.pmEditFullName.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditFullName.PmAttributes = "";
      this.pmEditFullName.PmDataViewName = "SetupView";
      this.pmEditFullName.PmId = "User.FullName";
      this.pmEditFullName.PmMiniTouchKeyboardActive = false;
      this.pmEditFullName.PmRowsOffset = 0;
      this.pmEditFullName.ReadOnly = false;
      this.pmEditFullName.Size = new System.Drawing.Size(488, 36);
      this.pmEditFullName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditFullName.TabIndex = 5;
      this.pmEditFullName.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEditFullName_PmValidating);
      // 
      // pmEditPassword
      // 
      this.pmEditPassword.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditPassword.DynamicItems = new string[0];
      this.pmEditPassword.DynamicItemValues = new string[0];
      this.pmEditPassword.Location = new System.Drawing.Point(8, 44);
      this.pmEditPassword.Name = "pmEditPassword";
      this.pmEditPassword.NavGroupId = "";
      this.pmEditPassword.NavOperator = null;
      this.pmEditPassword.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditPassword.PmAttributes = "DataType=String;AccessLevel=3;PasswordChar=*;Label=Passwort;";
      this.pmEditPassword.PmDataViewName = "";
      this.pmEditPassword.PmId = "User.Password";
      this.pmEditPassword.PmMiniTouchKeyboardActive = false;
      this.pmEditPassword.PmRowsOffset = 0;
      this.pmEditPassword.ReadOnly = false;
      this.pmEditPassword.Size = new System.Drawing.Size(488, 36);
      this.pmEditPassword.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditPassword.TabIndex = 1;
      this.pmEditPassword.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditPassword_PmValueChange);
      this.pmEditPassword.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEditPassword_PmValidating);
      // 
      // pmEditSelectedUser
      // 
      this.pmEditSelectedUser.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditSelectedUser.DynamicItems = new string[] {
            "x"};
      this.pmEditSelectedUser.DynamicItemValues = new string[] {
            "y"};
      this.pmEditSelectedUser.Location = new System.Drawing.Point(8, 8);
      this.pmEditSelectedUser.Name = "pmEditSelectedUser";
      this.pmEditSelectedUser.NavGroupId = "";
      this.pmEditSelectedUser.NavOperator = null;
      this.pmEditSelectedUser.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditSelectedUser.PmAttributes = "";
      this.pmEditSelectedUser.PmDataViewName = "SetupView";
      this.pmEditSelectedUser.PmId = "SelectedUser";
      this.pmEditSelectedUser.PmMiniTouchKeyboardActive = false;
      this.pmEditSelectedUser.PmRowsOffset = 0;
      this.pmEditSelectedUser.ReadOnly = false;
      this.pmEditSelectedUser.Size = new System.Drawing.Size(488, 36);
      this.pmEditSelectedUser.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditSelectedUser.TabIndex = 0;
      this.pmEditSelectedUser.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditSelectedUser_PmValueChange);
      // 
      // matrixButtonCreate
      // 
      this.matrixButtonCreate.DisplaySubNavigationIcon = false;
      this.matrixButtonCreate.Location = new System.Drawing.Point(16, 304);
      this.matrixButtonCreate.Name = "matrixButtonCreate";
      this.matrixButtonCreate.Size = new System.Drawing.Size(216, 56);
      this.matrixButtonCreate.TabIndex = 9;
      this.matrixButtonCreate.Text = "Neuen Benutzer erzeugen";
      this.winFormTranslator.SetTranslate(this.matrixButtonCreate, true);
      this.matrixButtonCreate.Click += new System.EventHandler(this.matrixButtonCreate_Click);
      // 
      // matrixButtonDeleteUser
      // 
      this.matrixButtonDeleteUser.DisplaySubNavigationIcon = false;
      this.matrixButtonDeleteUser.Location = new System.Drawing.Point(264, 304);
      this.matrixButtonDeleteUser.Name = "matrixButtonDeleteUser";
      this.matrixButtonDeleteUser.Size = new System.Drawing.Size(216, 56);
      this.matrixButtonDeleteUser.TabIndex = 10;
      this.matrixButtonDeleteUser.Text = "Benutzer löschen";
      this.winFormTranslator.SetTranslate(this.matrixButtonDeleteUser, true);
      this.matrixButtonDeleteUser.Click += new System.EventHandler(this.matrixButtonDeleteUser_Click);
      // 
      // pmEditAutoLogOffTime
      // 
      this.pmEditAutoLogOffTime.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditAutoLogOffTime.DynamicItems = new string[0];
      this.pmEditAutoLogOffTime.DynamicItemValues = new string[0];
      this.pmEditAutoLogOffTime.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
      this.pmEditAutoLogOffTime.Location = new System.Drawing.Point(8, 258);
      this.pmEditAutoLogOffTime.Name = "pmEditAutoLogOffTime";
      this.pmEditAutoLogOffTime.NavGroupId = "";
      this.pmEditAutoLogOffTime.NavOperator = null;
      this.pmEditAutoLogOffTime.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditAutoLogOffTime.PmAttributes = "";
      this.pmEditAutoLogOffTime.PmDataViewName = "SetupView";
      this.pmEditAutoLogOffTime.PmId = "User.AutoLogOffTime";
      this.pmEditAutoLogOffTime.PmMiniTouchKeyboardActive = false;
      this.pmEditAutoLogOffTime.PmRowsOffset = 0;
      this.pmEditAutoLogOffTime.ReadOnly = false;
      this.pmEditAutoLogOffTime.Size = new System.Drawing.Size(488, 36);
      this.pmEditAutoLogOffTime.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditAutoLogOffTime.TabIndex = 8;
      // 
      // panel1
      // 
      this.panel1.Location = new System.Drawing.Point(8, 296);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(488, 72);
      this.panel1.TabIndex = 7;
      // 
      // pmEditPasswordRetype
      // 
      this.pmEditPasswordRetype.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
      this.pmEditPasswordRetype.DynamicItems = new string[0];
      this.pmEditPasswordRetype.DynamicItemValues = new string[0];
      this.pmEditPasswordRetype.Location = new System.Drawing.Point(8, 78);
      this.pmEditPasswordRetype.Name = "pmEditPasswordRetype";
      this.pmEditPasswordRetype.NavGroupId = "";
      this.pmEditPasswordRetype.NavOperator = null;
      this.pmEditPasswordRetype.Padding = new System.Windows.Forms.Padding(4);
      this.pmEditPasswordRetype.PmAttributes = "DataType=String;AccessLevel=3;PasswordChar=*;Label=\"Passwort wiederholen\";";
      this.pmEditPasswordRetype.PmDataViewName = "";
      this.pmEditPasswordRetype.PmId = "User.Password";
      this.pmEditPasswordRetype.PmMiniTouchKeyboardActive = false;
      this.pmEditPasswordRetype.PmRowsOffset = 0;
      this.pmEditPasswordRetype.ReadOnly = false;
      this.pmEditPasswordRetype.Size = new System.Drawing.Size(488, 36);
      this.pmEditPasswordRetype.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
      this.pmEditPasswordRetype.TabIndex = 2;
      this.pmEditPasswordRetype.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditPasswordRetype_PmValueChange);
      // 
      // PageUserMgmt
      // 
      this.Controls.Add(this.matrixButtonCreate);
      this.Controls.Add(this.pmEditSaveAutomaticallyOnExit);
      this.Controls.Add(this.pmEditAccessLevel);
      this.Controls.Add(this.pmEditPreferredLocale);
      this.Controls.Add(this.pmEditFullName);
      this.Controls.Add(this.pmEditPasswordRetype);
      this.Controls.Add(this.pmEditPassword);
      this.Controls.Add(this.pmEditSelectedUser);
      this.Controls.Add(this.matrixButtonDeleteUser);
      this.Controls.Add(this.pmEditAutoLogOffTime);
      this.Controls.Add(this.panel1);
      this.Name = "PageUserMgmt";
      this.Size = new System.Drawing.Size(640, 384);
      this.Load += new System.EventHandler(this.PageUserMgmt_Load);
      ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditSaveAutomaticallyOnExit)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditAccessLevel)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPreferredLocale)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditFullName)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPassword)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditSelectedUser)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditAutoLogOffTime)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.pmEditPasswordRetype)).EndInit();
      this.ResumeLayout(false);

    }

    public PmEdit PmEditAutoLogOffTime {
      get {
        return this.pmEditAutoLogOffTime;
      }
    }

    #region Initialization
    
    //---------------------------------------------------------------
    //  Initialization
    //---------------------------------------------------------------

    private void PerformInit() {
      // Does nothing between BeginInit and EndInit. Otherwise it marks the page as initialized.
      if (!this.initializing) {
        try {
          // Mark initialization as successfully done

          initialized = true;

        }
        catch (Exception) {
          // Initialization of some controls failed, e.g. not connected yet
          // will retry later again
        }
      }
    }

    /// <summary>
    /// Registered on the services' Initialized event in PageUserMgmt_Load, and runs PerformInit
    /// only if it has not run yet.
    /// </summary>
    private void LocalServices_Initialized(object sender, EventArgs e) {
      if (!initialized) {
        PerformInit();
      }
    }

    public void BeginInit() {
      initializing = true;
    }

    public void EndInit() {
      initializing = false;
      this.PerformInit();
    }

    /// <summary>
    /// Builds the selector list from the user manager. The values are the user names shifted one
    /// place right behind an empty first entry. Each display text is a value, a dash and that
    /// user's FullName from the setup view. For users u1 and u2 this gives the values "", u1, u2
    /// and the texts " - ", "u1 - &lt;full name&gt;", "u2 - &lt;full name&gt;".
    /// </summary>
    private void fillEditSelectedUserDynamicItems() {
      string[] allUser = MF.Services.UserManager.AllUser;
      string[] dynItemValues = new string[allUser.Length+1];
      Array.Copy(allUser,0,dynItemValues,1,allUser.Length);
      dynItemValues[0] = "";
      string[] dynItems = new string[dynItemValues.Length];
      for(int i=0;i<dynItems.Length;i++) {
        // The blank first entry also does a lookup, with the key User[].FullName.
        dynItems[i] = dynItemValues[i]+" - "+MF.Services.PmDataViewForSetup.GetValue("User["+dynItemValues[i]+"].FullName", 0);
      }
      this.pmEditSelectedUser.BeginInit();
      this.pmEditSelectedUser.DynamicItems     = dynItems;
      this.pmEditSelectedUser.DynamicItemValues = dynItemValues;
      this.pmEditSelectedUser.EndInit();
    }

    /// <summary>
    /// Subscribes to user creation and deletion, fills the user selector and replaces the
    /// designer's fixed locale list with the locales and native names from the translate service.
    /// </summary>
    private void navigationHelper_Connected(object sender, EventArgs e) {
      MF.Services.UserManager.UserCreated += new StringEventHandler(UserManager_UserCreated);
      MF.Services.UserManager.UserDeleted += new StringEventHandler(UserManager_UserDeleted);
      fillEditSelectedUserDynamicItems();

      string[] availableLocales =MF.Services.TranslateServiceGeneral.AvailableLocales;
      string[] availableNativeNames =MF.Services.TranslateServiceGeneral.AvailableNativeNames;
        
      this.pmEditPreferredLocale.BeginInit();
      this.pmEditPreferredLocale.DynamicItems     = availableNativeNames;
      this.pmEditPreferredLocale.DynamicItemValues= availableLocales;
      this.pmEditPreferredLocale.EndInit();
    }

    private void UserManager_UserDeleted(object sender, StringEventArgs e) {
    }

    /// <summary>
    /// Remembers a newly created user so that the next activation selects that user instead of the
    /// logged-in one.
    /// </summary>
    private void UserManager_UserCreated(object sender, StringEventArgs e) {
      sNewlyCreatedUser = e.Data;
    }

    /// <summary>
    /// Subscribes only when MF.Services exists, so nothing is hooked up at design time.
    /// </summary>
    private void PageUserMgmt_Load(object sender, EventArgs e) {
      // First DesignTime only - do nothing!!
      if (MF.Services != null) {
        MF.Services.Initialized += new EventHandler(this.LocalServices_Initialized); 
      }
    }

    #endregion Initialization

    /// <summary>
    /// Handles a user choice made by the operator. It points every bound Pm control at that user,
    /// then writes the placeholder into both password fields while bPasswordIsWritten is set, so
    /// the password handlers skip those writes. Finally it sets the read-only state of the fields.
    /// </summary>
    private void pmEditSelectedUser_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e) {
      if (this.nInternalCaused > 0) {
        // data change comes from inside - do nothing
      } else {
        bPasswordIsWritten = true;
        string sUser = e.PmDataItems[0].GetValue(0);
        WinFormPmUtils.SetSelectorForAllPmControls(this, "User", sUser);
        int accessLevel = MF.Services.PmDataViewForSetup.GetIntValue("User["+sUser+"].AccessLevel",0);

        string sWritePwd = "$§!$&/()$$§=";
        

        pmEditPassword.SetValue(0, sWritePwd, false);
        pmEditPasswordRetype.SetValue(0, sWritePwd, false);
        int CurrUserAccessLevel = MF.Services.UserManager.CurrentUserAccessLevel;
        // Access is allowed when the current level is 8 or more, when it is above the selected
        // user's level, or when the selected user is the current one. Example: a current level of
        // 5 and a target level of 5 give 5<8 and 5<=5, so the fields turn read-only. A current
        // level of 8 can edit anyone.
        bool isAccessAllowed =
          !(CurrUserAccessLevel < 8 && (CurrUserAccessLevel <= accessLevel)) || (sUser == MF.Services.UserManager.CurrentUser);
        pmEditAccessLevel.ReadOnly = !isAccessAllowed;
        pmEditFullName.ReadOnly    = !isAccessAllowed;
        pmEditPassword.ReadOnly    = !isAccessAllowed;
        pmEditPasswordRetype.ReadOnly  = !isAccessAllowed;
        pmEditAutoLogOffTime.ReadOnly  = !isAccessAllowed;
        pmEditPreferredLocale.ReadOnly = !isAccessAllowed;
        pmEditSaveAutomaticallyOnExit.ReadOnly = !isAccessAllowed;
        if (!isAccessAllowed) {
          this.pmEditSelectedUser.Focus();
        }
        bPasswordIsWritten = false;

        // Operators cannot change their own access level, although their other fields stay
        // editable.
        if (MF.Services.UserManager.CurrentUser == sUser)
           pmEditAccessLevel.ReadOnly=true;
        else
          pmEditAccessLevel.ReadOnly=!isAccessAllowed;

      }
    }

    /// <summary>
    /// Takes any entry other than the placeholder as the first password and unlocks the retype
    /// field, which Activated locks.
    /// </summary>
    private void pmEditPassword_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e) {
      if (this.nInternalCaused > 0) {
        // data change comes from inside - do nothing
      } else if (!bPasswordIsWritten) {
        string sPasswordEntry = e.PmDataItems[0].GetValue(0);
        if (sPasswordEntry != "$§!$&/()$$§=") {
          sPassword1 = sPasswordEntry;
          pmEditPasswordRetype.ReadOnly=false;
        }
      }
    }

    /// <summary>
    /// Acts only when the retype holds real text and a first entry exists. On a match it encrypts
    /// the text with the setup view's conversion, stores it under the selected user's Password
    /// item, resets sPassword1 so the next change needs a new first entry, and confirms. On a
    /// mismatch it warns and keeps sPassword1, so the retype can be tried again.
    /// </summary>
    private void pmEditPasswordRetype_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e) {
      if (this.nInternalCaused > 0) {
        // data change comes from inside - do nothing
      } else if (!bPasswordIsWritten) {
        string sPasswordEntry = e.PmDataItems[0].GetValue(0);
        if (sPasswordEntry != "$§!$&/()$$§=" && sPassword1 != "§§§&&&!![]$$%") {
          if (sPasswordEntry == sPassword1) {
            string sEncryptedPassword = MF.Services.PmDataViewForSetup.PmConversion.Encrypt(sPasswordEntry);
            string sUser = pmEditSelectedUser.GetValue(0);
            MF.Services.PmDataViewForSetup.SetValue("User["+sUser+"].Password", 0, sEncryptedPassword);
            sPassword1 = "§§§&&&!![]$$%";
            MessageBoxShow(this, MF.Services.TranslateServiceGeneral.Translate("Passwort wurde geändert!"), MF.Services.TranslateServiceGeneral.Translate("Achtung"), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          } else {
            MessageBoxShow(this, MF.Services.TranslateServiceGeneral.Translate("Passwort und Passwortwiederholung stimmen nicht überein! Passwort wurde nicht geändert!"), MF.Services.TranslateServiceGeneral.Translate("Achtung"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          }
          
        }
      }
    }


    /// <summary>
    /// Runs each time the page is shown.
    /// </summary>
    private void navigationHelper_Activated(object sender, EventArgs e) {
      // Records the caller only when the page is entered from outside. The OK and Cancel keys
      // later navigate back to it.
      if (MF.Services.NavigationController.IsCalledFromOutside()) {
        MF.Services.NavigationController.PushCaller();
      }

      // When task buttons act as function keys, the on-page buttons are sent behind panel1, which
      // covers the same area. Otherwise they are brought in front of it.
      if (MF.Services.UseTaskButtonsAsFKeys) {
        matrixButtonCreate.SendToBack();
        matrixButtonDeleteUser.SendToBack();
      } else {
        matrixButtonCreate.BringToFront();
        matrixButtonDeleteUser.BringToFront();
      }
      
      // Key names come from properties of the navigation node. A failure is reported through
      // HandleException, and keys not yet read keep their previous values.
      try {
        NavNode navNode = this.navigationHelper.NavNode;
        keyOK = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
        keyCancel = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyCancel"));
        keyCreateNewUser = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyCreateNewUser"));
        keyDeleteUser    = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyDeleteUser"));
      } catch (Exception ex) {
        MF.Services.HandleException(ex);
      }


      fillEditSelectedUserDynamicItems();

      // Selects a user created since the last visit and clears the name so it is used only once.
      // Otherwise the logged-in user is selected.
      if (this.sNewlyCreatedUser == ""){
        string currentUser = MF.Services.UserManager.CurrentUser;
        pmEditSelectedUser.SetValue(0, currentUser);
      } else {
        pmEditSelectedUser.SetValue(0, sNewlyCreatedUser);
        sNewlyCreatedUser = "";
      }

      // The retype field stays locked until a first password is entered. Clearing
      // bPasswordIsWritten makes the password handlers act on input from now on.
      pmEditPasswordRetype.ReadOnly = true;
      this.pmEditPassword.NavSelect(0);
      bPasswordIsWritten = false;

      // Builds the access-level choices. Entry 0 is a translated guest name and entries 1..n take
      // the user manager's names. The ids are the indexes, except the last id, which becomes
      // admin's level. Example: 3 names and admin level 9 give the ids 0,1,2,9. With 12 names the
      // list is cut to 9 and an error is reported, giving the ids 0..9. An empty array leaves the
      // lists unchanged, and only null clears them.
      string[] userAcc = MF.Services.UserManager.UserAccessleveItems;
      if (userAcc != null) {
        if (userAcc.Length > 0) {
          int iAccessLevelAdmin = MF.Services.PmDataViewForSetup.GetIntValue("User[admin].AccessLevel",0);
          int iLen = userAcc.Length;
          if (iLen > iAccessLevelAdmin) {
            iLen = iAccessLevelAdmin;
            MF.Services.HandleNonFatalError(MF.Services.TranslateServiceGeneral.Translate("Liste der Zugriffsebenen größer als die des Administrators!\r\nListe wird gekürzt!"));
          }
          iLen++;
          string[] sAccessLevelNames = new string[iLen];
          string[] sAccessLevelIds = new string[iLen];
          for (int i = 0; i < iLen; i++) {
            if (i > 0) {
              sAccessLevelNames[i] = userAcc[i-1];
            } else {
              sAccessLevelNames[i] = MF.Services.TranslateServiceGeneral.Translate("Gast");
            }
            sAccessLevelIds[i] = i.ToString();
          }
          sAccessLevelIds[sAccessLevelIds.Length - 1] = iAccessLevelAdmin.ToString();
          this.pmEditAccessLevel.DynamicItems =sAccessLevelNames;
          this.pmEditAccessLevel.DynamicItemValues =sAccessLevelIds;
        }
      } else {
        this.pmEditAccessLevel.DynamicItems = new string[0];
        this.pmEditAccessLevel.DynamicItemValues = new string[0];
      }
    }

    /// <summary>
    /// Before the page is left, unequal password fields cause a warning and both fields are reset
    /// to the placeholder. The event is never cancelled, so leaving still goes ahead.
    /// </summary>
    private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e) {
      string sPassword = pmEditPassword.GetValue(0);
      string sPasswortRetype = pmEditPasswordRetype.GetValue(0);
      if (sPassword != sPasswortRetype) {
        MessageBoxShow(this, MF.Services.TranslateServiceGeneral.Translate("Passwort und Passwortwiederholung stimmen nicht überein! Passwort wurde nicht geändert!"), MF.Services.TranslateServiceGeneral.Translate("Achtung"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        sPassword = "$§!$&/()$$§=";
        pmEditPassword.SetValue(0, sPassword, false);
        pmEditPasswordRetype.SetValue(0, sPassword, false);
      }
    }

    /// <summary>
    /// Cancel reloads the User data and drops the edits, OK saves it, and both then return to the
    /// caller. The create and delete keys reuse the button click handlers. The checks run in order,
    /// so a key named by two properties takes the earlier branch.
    /// </summary>
    private void navigationHelper_KeyPressed(object sender, KeyEventArgs e) {
      if (e.KeyData == this.keyCancel) {
        // load old data
        MF.Services.PmDataViewForSetup.Load("User");
        MF.Services.NavigationController.NavigateToCaller();
      } else if (e.KeyData == this.keyOK) {
        MF.Services.PmDataViewForSetup.Save("User");
        MF.Services.NavigationController.NavigateToCaller();
      } else if (e.KeyData == this.keyCreateNewUser) {
        this.matrixButtonCreate.PerformClick();         
      } else if (e.KeyData == this.keyDeleteUser) {
        this.matrixButtonDeleteUser.PerformClick();
      }
    }

    /// <summary>
    /// Navigates to the CreateNewUser child node only if RequestAccess(1) grants access.
    /// </summary>
    private void matrixButtonCreate_Click(object sender, EventArgs e) {
      if (MF.Services.PmDataViewForSetup.RequestAccess(1)) {
        string sNodeNextPage = NavNode.CombineNavIds(this.navigationHelper.NavNode.FullNavId, "CreateNewUser");
        MF.Services.NavigationController.NavigateTo(sNodeNextPage, false);
      }
    }

    private void matrixButtonDeleteUser_Click(object sender, EventArgs e) {
      int iAccLevel = MF.Services.UserManager.CurrentUserAccessLevel;
      string sUser = this.pmEditSelectedUser.GetValue(0);
      int iAccLevelUser = MF.Services.UserManager.GetAccessLevel(sUser);
      
      // If Userlevel is < 8 (only admin)- the user himself and users with lower accesslevel
      // can be deleted (Only levels with less access level)
      if (iAccLevel >= 8 || iAccLevelUser < iAccLevel || sUser == MF.Services.UserManager.CurrentUser) {
        string sNodeNextPage = NavNode.CombineNavIds(this.navigationHelper.NavNode.FullNavId, "UserDeleteQuestion");
        MF.Services.NavigationController.NavigateTo(sNodeNextPage, false);
      } else {
        MF.Services.UserManager.RequestAccess(9);
      }

    }

    /// <summary>
    /// Rejects a level above the current user's level, capped at 9, and any level above 1 when the
    /// blank entry is selected. It also rejects any change for a user whose name starts with
    /// "admin" in any letter case. Example: at level 12 the cap is 9, so a choice of 10 is
    /// cancelled. Any exception, such as a failed conversion, also cancels the change.
    /// </summary>
    private void pmEditAccessLevel_PmValidating(object sender, de.dordato.pm.core.PmDataChangingEventArgs e) {
      try {
      
        string sUser = pmEditSelectedUser.GetValue(0);
        int CurrUserAccessLevel = MF.Services.UserManager.CurrentUserAccessLevel;
      
        int iNewAccLevel = PmConversion.ToInt(e.NewValue);
        if (iNewAccLevel > Math.Min(9, CurrUserAccessLevel)) {
          e.Cancel = true;
        }
        else if (sUser == "" && iNewAccLevel > 1) {
          // Don't allow to give a new user higher access level than Help user!!
          e.Cancel = true;
        }
        else if (pmEditSelectedUser.GetValue(0).ToLower().StartsWith("admin")) {
          // Don't allow to change admins. access level
          e.Cancel = true;
        }
      } catch {
        e.Cancel = true;
      }
    }

    /// <summary>
    /// Rejects an edit while the blank selector entry is chosen, and also rejects it on any
    /// exception. pmEditFullName_PmValidating follows the same rule.
    /// </summary>
    private void pmEditPassword_PmValidating(object sender, de.dordato.pm.core.PmDataChangingEventArgs e) {
      try {

        string sUser = pmEditSelectedUser.GetValue(0);

        if (sUser == "") {
          // Don't allow to change a nonexisting User
            e.Cancel = true;
        }
      } catch {
        e.Cancel = true;
      }
    }

    private void pmEditFullName_PmValidating(object sender, de.dordato.pm.core.PmDataChangingEventArgs e) {
      try {

        string sUser = pmEditSelectedUser.GetValue(0);

        if (sUser == "") {
        // Don't allow to change a nonexisting User
          e.Cancel = true;
        }
      } catch {
        e.Cancel = true;
      }
    }

    #region FormMessageBoxWithTimeout;
    /// <summary>
    /// Reuses one dialog created on first call and sets its text, title, buttons and icon on every
    /// call. TimeOut is set to 0.0 each time before the dialog is shown through the task bar, and
    /// its result is returned.
    /// </summary>
    public DialogResult MessageBoxShow(System.Windows.Forms.IWin32Window owner, string sMessageText, string sMessageTitle, MessageBoxButtons buttons, MessageBoxIcon icon) {
      if (this.formMessageBoxWithTimeout == null) {
        this.formMessageBoxWithTimeout = new FormMessageBoxWithTimeout();
        this.formMessageBoxWithTimeout.ButtonRelHeight = 20;
        this.formMessageBoxWithTimeout.ButtonSpacing = 10;
        this.formMessageBoxWithTimeout.MessageTitleTextHintFont = MF.Services.NormalTextFont;
      }

      this.formMessageBoxWithTimeout.TimeOut = 0.0F;
      this.formMessageBoxWithTimeout.MessageBoxText = sMessageText;
      this.formMessageBoxWithTimeout.MessageBoxTitle = sMessageTitle;
      this.formMessageBoxWithTimeout.MessageBoxButtons = buttons;
      this.formMessageBoxWithTimeout.MessageBoxIcon = icon;

      return this.formMessageBoxWithTimeout.ShowDialogUsingTaskBar(owner);
    }
    #endregion FormMessageBoxWithTimeout;

  }
}
