/*
 * Settings page whose edit controls are bound through their PmId to entries of the shared
 * "SetupView" data view. Each time the page is activated it reads its OK/Cancel soft keys from the
 * navigation node, and key presses are routed to the two buttons. OK saves every bound category
 * and returns to the parent. Cancel asks for confirmation when anything is dirty and sets
 * bDiscardChanges, which the DeActivating handler consumes to reload the values. The System data
 * group's PmData event refreshes the hardware list, the MAC selection and the activation status;
 * an entrance counter makes only the outermost call do this work. A separate button writes the
 * loaded translation packages with measured length and font attributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Reflection;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using de.dordato.interfaces;
using de.dordato.pm.core;
using de.dordato.pm.winforms;
using de.dordato.tl;
using de.dordato.tl.winforms;
using de.dordato.util;
using de.dordato.winforms;
using System.Management;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// ToolboxItem(false) keeps this control out of the Windows Forms designer toolbox.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class PageAdministration : Page
	{
        /// <summary>
        /// Soft key bindings start as Keys.None and are filled by navigationHelper_Activated; while
        /// they are None, only a key press reporting None would match them.
        /// </summary>
        private Keys	keyOk					= Keys.None;
        private Keys	keyCancel				= Keys.None;
        /// <summary>
        /// These two are not compared with key presses; they are turned into the "Ok;Cancel"
        /// FKeyAssignment string of the confirmation box in matrixButtonCancel_Click.
        /// </summary>
        private Keys	keyMessageBoxOk			= Keys.None;
        private Keys	keyMessageBoxCancel		= Keys.None;
        /// <summary>
        /// Each PmEdit is bound by PmId to "SetupView"; the OK and Cancel handlers gather
        /// categories and PmIds from the page's bound controls through WinFormPmUtils, so a newly
        /// added bound control is saved and reloaded with the rest.
        /// </summary>
        private de.dordato.pm.winforms.PmEdit pmEditDbType;
        private de.dordato.pm.winforms.PmEdit pmEditConnectionString;
        private de.dordato.pm.winforms.PmEdit pmEditUseTouchInput;
        private de.dordato.pm.winforms.PmEdit pmEditDisplayMessageId;
        private de.dordato.pm.winforms.PmEdit pmEditUseTaskButtonsAsFKeys;
        private MatrixButton matrixButtonCancel;
        private MatrixButton matrixButtonOk;
        private System.Windows.Forms.Panel panel1;
        private MatrixButton matrixButtonSaveTexts;
        private de.dordato.pm.winforms.PmEdit pmEditActivationCode;
        private de.dordato.pm.winforms.PmEdit pmEditProductCode;
        private System.Windows.Forms.TextBox textBoxHardwareConfig;
        private de.dordato.pm.winforms.PmEdit pmEditTouchCalibrationToolPath;
        private System.Windows.Forms.TextBox textBoxActivationStatus;
        /// <summary>
        /// Holds the untranslated status key, so that winFormTranslator_AfterLanguageChange can
        /// translate it again; an empty value means no status has been shown yet.
        /// </summary>
        private string sActivationStatus   = "";
        private PmDataGroup pmDataGroupSystem;
        private MatrixButton matrixButtonCalibrateTouch;
        /// <summary>
        /// Nesting depth of pmDataGroupSystem_PmData: the handler raises it on entry and lowers it
        /// on exit, and it only does work when the count is 1 after the increment.
        /// </summary>
        private int nPmDataGroupSystem_EntranceCount		= 0;
        /// <summary>
        /// Set only by processDialogResult after the user confirms discarding; read and reset by
        /// navigationHelper_DeActivating.
        /// </summary>
        private bool bDiscardChanges = false;
        private de.dordato.pm.winforms.PmEdit pmEditDebugVerbosityLevel;
        private de.dordato.pm.winforms.PmEdit pmEditAutoUserLogOnName;
        private de.dordato.pm.winforms.PmEdit pmEditPostFinishCommandPath;
        private de.dordato.pm.winforms.PmEdit pmEditMacAddrForProductCode;
        private de.dordato.pm.winforms.PmEdit pmEditLicenceId;
        private de.dordato.winforms.FlexBox flexBoxMatrixActivation;
        private de.dordato.winforms.FlexBox flexBoxSystemSettings;
        private de.dordato.pm.winforms.PmCheckBox pmCheckBoxTouchDownEnable;
        //----------------------------------------------------------------
        //- Constructor ----------------------------------------------
        //----------------------------------------------------------------
		public PageAdministration()
		{
			// Initialisierung
			InitializeComponent();
		}

        //----------------------------------------------------------------
        //- Methods --------------------------------------------
        //----------------------------------------------------------------
		/// <summary>
		/// Die verwendeten Ressourcen bereinigen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only when disposing is true, not on a finalizer
			// path.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        #region Vom Windows Form-Designer generierter Code

        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Designer code: BeginInit and SuspendLayout bracket all property setup so the bound
        /// controls initialise and lay out once at EndInit and ResumeLayout. The navigationHelper
        /// subscriptions made here tie the page into the navigation lifecycle.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pmEditDbType = new de.dordato.pm.winforms.PmEdit();
            this.pmEditConnectionString = new de.dordato.pm.winforms.PmEdit();
            this.pmEditUseTouchInput = new de.dordato.pm.winforms.PmEdit();
            this.pmEditDisplayMessageId = new de.dordato.pm.winforms.PmEdit();
            this.pmEditUseTaskButtonsAsFKeys = new de.dordato.pm.winforms.PmEdit();
            this.matrixButtonCancel = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonOk = new de.dordato.framework.matrix.MatrixButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.matrixButtonSaveTexts = new de.dordato.framework.matrix.MatrixButton();
            this.pmEditActivationCode = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProductCode = new de.dordato.pm.winforms.PmEdit();
            this.textBoxHardwareConfig = new System.Windows.Forms.TextBox();
            this.pmEditTouchCalibrationToolPath = new de.dordato.pm.winforms.PmEdit();
            this.textBoxActivationStatus = new System.Windows.Forms.TextBox();
            this.pmDataGroupSystem = new de.dordato.pm.winforms.PmDataGroup(this.components);
            this.matrixButtonCalibrateTouch = new de.dordato.framework.matrix.MatrixButton();
            this.pmEditDebugVerbosityLevel = new de.dordato.pm.winforms.PmEdit();
            this.pmEditAutoUserLogOnName = new de.dordato.pm.winforms.PmEdit();
            this.pmEditPostFinishCommandPath = new de.dordato.pm.winforms.PmEdit();
            this.pmEditMacAddrForProductCode = new de.dordato.pm.winforms.PmEdit();
            this.pmEditLicenceId = new de.dordato.pm.winforms.PmEdit();
            this.flexBoxMatrixActivation = new de.dordato.winforms.FlexBox();
            this.flexBoxSystemSettings = new de.dordato.winforms.FlexBox();
            this.pmCheckBoxTouchDownEnable = new de.dordato.pm.winforms.PmCheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDbType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditConnectionString)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUseTouchInput)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDisplayMessageId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUseTaskButtonsAsFKeys)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivationCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProductCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditTouchCalibrationToolPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroupSystem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDebugVerbosityLevel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditAutoUserLogOnName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPostFinishCommandPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMacAddrForProductCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditLicenceId)).BeginInit();
            this.flexBoxMatrixActivation.SuspendLayout();
            this.flexBoxSystemSettings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxTouchDownEnable)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            // 
            // pmEditDbType
            // 
            this.pmEditDbType.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDbType.LabelSizeRel = 60;
            this.pmEditDbType.Location = new System.Drawing.Point(317, 18);
            this.pmEditDbType.Name = "pmEditDbType";
            this.pmEditDbType.NavGroupId = "";
            this.pmEditDbType.NavOperator = null;
            this.pmEditDbType.PmAttributes = "";
            this.pmEditDbType.PmDataViewName = "SetupView";
            this.pmEditDbType.PmId = "System.DbType";
            this.pmEditDbType.PmMiniTouchKeyboardActive = false;
            this.pmEditDbType.PmRowsOffset = 0;
            this.pmEditDbType.ReadOnly = false;
            this.pmEditDbType.Size = new System.Drawing.Size(312, 24);
            this.pmEditDbType.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDbType.TabIndex = 0;
            this.pmEditDbType.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditDbType_PmValueChange);
            // 
            // pmEditConnectionString
            // 
            this.pmEditConnectionString.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditConnectionString.LabelSizeRel = 60;
            this.pmEditConnectionString.Location = new System.Drawing.Point(317, 44);
            this.pmEditConnectionString.Name = "pmEditConnectionString";
            this.pmEditConnectionString.NavGroupId = "";
            this.pmEditConnectionString.NavOperator = null;
            this.pmEditConnectionString.PmAttributes = "";
            this.pmEditConnectionString.PmDataViewName = "SetupView";
            this.pmEditConnectionString.PmId = "System.DbSettings.ConnectionString";
            this.pmEditConnectionString.PmMiniTouchKeyboardActive = false;
            this.pmEditConnectionString.PmRowsOffset = 0;
            this.pmEditConnectionString.ReadOnly = false;
            this.pmEditConnectionString.Size = new System.Drawing.Size(312, 24);
            this.pmEditConnectionString.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditConnectionString.TabIndex = 1;
            // 
            // pmEditUseTouchInput
            // 
            this.pmEditUseTouchInput.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditUseTouchInput.LabelSizeRel = 66;
            this.pmEditUseTouchInput.Location = new System.Drawing.Point(7, 18);
            this.pmEditUseTouchInput.Name = "pmEditUseTouchInput";
            this.pmEditUseTouchInput.NavGroupId = "";
            this.pmEditUseTouchInput.NavOperator = null;
            this.pmEditUseTouchInput.PmAttributes = "";
            this.pmEditUseTouchInput.PmDataViewName = "SetupView";
            this.pmEditUseTouchInput.PmId = "System.UseTouchInput";
            this.pmEditUseTouchInput.PmMiniTouchKeyboardActive = false;
            this.pmEditUseTouchInput.PmRowsOffset = 0;
            this.pmEditUseTouchInput.ReadOnly = false;
            this.pmEditUseTouchInput.Size = new System.Drawing.Size(280, 24);
            this.pmEditUseTouchInput.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditUseTouchInput.TabIndex = 2;
            // 
            // pmEditDisplayMessageId
            // 
            this.pmEditDisplayMessageId.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDisplayMessageId.LabelSizeRel = 66;
            this.pmEditDisplayMessageId.Location = new System.Drawing.Point(7, 44);
            this.pmEditDisplayMessageId.Name = "pmEditDisplayMessageId";
            this.pmEditDisplayMessageId.NavGroupId = "";
            this.pmEditDisplayMessageId.NavOperator = null;
            this.pmEditDisplayMessageId.PmAttributes = "";
            this.pmEditDisplayMessageId.PmDataViewName = "SetupView";
            this.pmEditDisplayMessageId.PmId = "System.DisplayMessageId";
            this.pmEditDisplayMessageId.PmMiniTouchKeyboardActive = false;
            this.pmEditDisplayMessageId.PmRowsOffset = 0;
            this.pmEditDisplayMessageId.ReadOnly = false;
            this.pmEditDisplayMessageId.Size = new System.Drawing.Size(280, 24);
            this.pmEditDisplayMessageId.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDisplayMessageId.TabIndex = 4;
            // 
            // pmEditUseTaskButtonsAsFKeys
            // 
            this.pmEditUseTaskButtonsAsFKeys.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditUseTaskButtonsAsFKeys.LabelSizeRel = 66;
            this.pmEditUseTaskButtonsAsFKeys.Location = new System.Drawing.Point(7, 94);
            this.pmEditUseTaskButtonsAsFKeys.Name = "pmEditUseTaskButtonsAsFKeys";
            this.pmEditUseTaskButtonsAsFKeys.NavGroupId = "";
            this.pmEditUseTaskButtonsAsFKeys.NavOperator = null;
            this.pmEditUseTaskButtonsAsFKeys.PmAttributes = "";
            this.pmEditUseTaskButtonsAsFKeys.PmDataViewName = "SetupView";
            this.pmEditUseTaskButtonsAsFKeys.PmId = "System.UseTaskButtonsAsFKeys";
            this.pmEditUseTaskButtonsAsFKeys.PmMiniTouchKeyboardActive = false;
            this.pmEditUseTaskButtonsAsFKeys.PmRowsOffset = 0;
            this.pmEditUseTaskButtonsAsFKeys.ReadOnly = false;
            this.pmEditUseTaskButtonsAsFKeys.Size = new System.Drawing.Size(280, 24);
            this.pmEditUseTaskButtonsAsFKeys.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditUseTaskButtonsAsFKeys.TabIndex = 5;
            // 
            // matrixButtonCancel
            // 
            this.matrixButtonCancel.DisplaySubNavigationIcon = false;
            this.matrixButtonCancel.Location = new System.Drawing.Point(3, 3);
            this.matrixButtonCancel.Name = "matrixButtonCancel";
            this.matrixButtonCancel.Size = new System.Drawing.Size(80, 40);
            this.matrixButtonCancel.TabIndex = 10;
            this.matrixButtonCancel.Text = "Abbruch";
            this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
            this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
            // 
            // matrixButtonOk
            // 
            this.matrixButtonOk.DisplaySubNavigationIcon = false;
            this.matrixButtonOk.Location = new System.Drawing.Point(89, 3);
            this.matrixButtonOk.Name = "matrixButtonOk";
            this.matrixButtonOk.Size = new System.Drawing.Size(80, 40);
            this.matrixButtonOk.TabIndex = 11;
            this.matrixButtonOk.Text = "OK";
            this.winFormTranslator.SetTranslate(this.matrixButtonOk, true);
            this.matrixButtonOk.Click += new System.EventHandler(this.matrixButtonOk_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.matrixButtonOk);
            this.panel1.Controls.Add(this.matrixButtonCancel);
            this.panel1.Location = new System.Drawing.Point(463, 332);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(173, 48);
            this.panel1.TabIndex = 9;
            // 
            // matrixButtonSaveTexts
            // 
            this.matrixButtonSaveTexts.DisplaySubNavigationIcon = false;
            this.matrixButtonSaveTexts.Location = new System.Drawing.Point(373, 335);
            this.matrixButtonSaveTexts.Name = "matrixButtonSaveTexts";
            this.matrixButtonSaveTexts.Size = new System.Drawing.Size(80, 40);
            this.matrixButtonSaveTexts.TabIndex = 8;
            this.matrixButtonSaveTexts.Text = "Texte speichern";
            this.winFormTranslator.SetTranslate(this.matrixButtonSaveTexts, true);
            this.matrixButtonSaveTexts.WordWrap = true;
            this.matrixButtonSaveTexts.Click += new System.EventHandler(this.matrixButtonSaveTexts_Click);
            // 
            // pmEditActivationCode
            // 
            this.pmEditActivationCode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditActivationCode.Location = new System.Drawing.Point(7, 96);
            this.pmEditActivationCode.Name = "pmEditActivationCode";
            this.pmEditActivationCode.NavGroupId = "";
            this.pmEditActivationCode.NavOperator = null;
            this.pmEditActivationCode.PmAttributes = "";
            this.pmEditActivationCode.PmDataViewName = "SetupView";
            this.pmEditActivationCode.PmId = "System.ActivationCode";
            this.pmEditActivationCode.PmMiniTouchKeyboardActive = false;
            this.pmEditActivationCode.PmRowsOffset = 0;
            this.pmEditActivationCode.ReadOnly = false;
            this.pmEditActivationCode.Size = new System.Drawing.Size(360, 24);
            this.pmEditActivationCode.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditActivationCode.TabIndex = 7;
            // 
            // pmEditProductCode
            // 
            this.pmEditProductCode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProductCode.Location = new System.Drawing.Point(7, 70);
            this.pmEditProductCode.Name = "pmEditProductCode";
            this.pmEditProductCode.NavGroupId = "";
            this.pmEditProductCode.NavOperator = null;
            this.pmEditProductCode.PmAttributes = "";
            this.pmEditProductCode.PmDataViewName = "SetupView";
            this.pmEditProductCode.PmId = "System.ProductCode";
            this.pmEditProductCode.PmMiniTouchKeyboardActive = false;
            this.pmEditProductCode.PmRowsOffset = 0;
            this.pmEditProductCode.ReadOnly = true;
            this.pmEditProductCode.Size = new System.Drawing.Size(360, 24);
            this.pmEditProductCode.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProductCode.TabIndex = 6;
            // 
            // textBoxHardwareConfig
            // 
            this.textBoxHardwareConfig.Location = new System.Drawing.Point(370, 5);
            this.textBoxHardwareConfig.Multiline = true;
            this.textBoxHardwareConfig.Name = "textBoxHardwareConfig";
            this.textBoxHardwareConfig.ReadOnly = true;
            this.textBoxHardwareConfig.Size = new System.Drawing.Size(259, 142);
            this.textBoxHardwareConfig.TabIndex = 12;
            // 
            // pmEditTouchCalibrationToolPath
            // 
            this.pmEditTouchCalibrationToolPath.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditTouchCalibrationToolPath.LabelSizeRel = 40;
            this.pmEditTouchCalibrationToolPath.Location = new System.Drawing.Point(7, 120);
            this.pmEditTouchCalibrationToolPath.Name = "pmEditTouchCalibrationToolPath";
            this.pmEditTouchCalibrationToolPath.NavGroupId = "";
            this.pmEditTouchCalibrationToolPath.NavOperator = null;
            this.pmEditTouchCalibrationToolPath.PmAttributes = "";
            this.pmEditTouchCalibrationToolPath.PmDataViewName = "SetupView";
            this.pmEditTouchCalibrationToolPath.PmId = "System.TouchCalibrationToolPath";
            this.pmEditTouchCalibrationToolPath.PmMiniTouchKeyboardActive = false;
            this.pmEditTouchCalibrationToolPath.PmRowsOffset = 0;
            this.pmEditTouchCalibrationToolPath.ReadOnly = false;
            this.pmEditTouchCalibrationToolPath.Size = new System.Drawing.Size(462, 24);
            this.pmEditTouchCalibrationToolPath.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.FileDialog;
            this.pmEditTouchCalibrationToolPath.TabIndex = 5;
            // 
            // textBoxActivationStatus
            // 
            this.textBoxActivationStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxActivationStatus.Location = new System.Drawing.Point(3, 315);
            this.textBoxActivationStatus.Name = "textBoxActivationStatus";
            this.textBoxActivationStatus.ReadOnly = true;
            this.textBoxActivationStatus.Size = new System.Drawing.Size(367, 13);
            this.textBoxActivationStatus.TabIndex = 14;
            this.textBoxActivationStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxActivationStatus.DoubleClick += new System.EventHandler(this.textBoxActivationStatus_DoubleClick);
            // 
            // pmDataGroupSystem
            // 
            this.pmDataGroupSystem.Enabled = true;
            this.pmDataGroupSystem.PmDataViewName = "SetupView";
            this.pmDataGroupSystem.PmId = "System";
            this.pmDataGroupSystem.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupSystem_PmData);
            // 
            // matrixButtonCalibrateTouch
            // 
            this.matrixButtonCalibrateTouch.DisplaySubNavigationIcon = false;
            this.matrixButtonCalibrateTouch.Location = new System.Drawing.Point(475, 120);
            this.matrixButtonCalibrateTouch.Name = "matrixButtonCalibrateTouch";
            this.matrixButtonCalibrateTouch.Size = new System.Drawing.Size(154, 47);
            this.matrixButtonCalibrateTouch.TabIndex = 8;
            this.matrixButtonCalibrateTouch.Text = "Touch kalibrieren";
            this.winFormTranslator.SetTranslate(this.matrixButtonCalibrateTouch, true);
            this.matrixButtonCalibrateTouch.Click += new System.EventHandler(this.matrixButtonCalibrateTouch_Click);
            // 
            // pmEditDebugVerbosityLevel
            // 
            this.pmEditDebugVerbosityLevel.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDebugVerbosityLevel.LabelSizeRel = 66;
            this.pmEditDebugVerbosityLevel.Location = new System.Drawing.Point(7, 70);
            this.pmEditDebugVerbosityLevel.Name = "pmEditDebugVerbosityLevel";
            this.pmEditDebugVerbosityLevel.NavGroupId = "";
            this.pmEditDebugVerbosityLevel.NavOperator = null;
            this.pmEditDebugVerbosityLevel.PmAttributes = "";
            this.pmEditDebugVerbosityLevel.PmDataViewName = "SetupView";
            this.pmEditDebugVerbosityLevel.PmId = "System.DebugVerbosityLevel";
            this.pmEditDebugVerbosityLevel.PmMiniTouchKeyboardActive = false;
            this.pmEditDebugVerbosityLevel.PmRowsOffset = 0;
            this.pmEditDebugVerbosityLevel.ReadOnly = false;
            this.pmEditDebugVerbosityLevel.Size = new System.Drawing.Size(280, 24);
            this.pmEditDebugVerbosityLevel.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDebugVerbosityLevel.TabIndex = 4;
            // 
            // pmEditAutoUserLogOnName
            // 
            this.pmEditAutoUserLogOnName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditAutoUserLogOnName.LabelSizeRel = 60;
            this.pmEditAutoUserLogOnName.Location = new System.Drawing.Point(317, 70);
            this.pmEditAutoUserLogOnName.Name = "pmEditAutoUserLogOnName";
            this.pmEditAutoUserLogOnName.NavGroupId = "";
            this.pmEditAutoUserLogOnName.NavOperator = null;
            this.pmEditAutoUserLogOnName.PmAttributes = "";
            this.pmEditAutoUserLogOnName.PmDataViewName = "SetupView";
            this.pmEditAutoUserLogOnName.PmId = "System.AutoUserLogOnName";
            this.pmEditAutoUserLogOnName.PmMiniTouchKeyboardActive = false;
            this.pmEditAutoUserLogOnName.PmRowsOffset = 0;
            this.pmEditAutoUserLogOnName.ReadOnly = false;
            this.pmEditAutoUserLogOnName.Size = new System.Drawing.Size(312, 24);
            this.pmEditAutoUserLogOnName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditAutoUserLogOnName.TabIndex = 4;
            // 
            // pmEditPostFinishCommandPath
            // 
            this.pmEditPostFinishCommandPath.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditPostFinishCommandPath.LabelSizeRel = 40;
            this.pmEditPostFinishCommandPath.Location = new System.Drawing.Point(7, 146);
            this.pmEditPostFinishCommandPath.Name = "pmEditPostFinishCommandPath";
            this.pmEditPostFinishCommandPath.NavGroupId = "";
            this.pmEditPostFinishCommandPath.NavOperator = null;
            this.pmEditPostFinishCommandPath.PmAttributes = "";
            this.pmEditPostFinishCommandPath.PmDataViewName = "SetupView";
            this.pmEditPostFinishCommandPath.PmId = "System.PostFinishCommandPath";
            this.pmEditPostFinishCommandPath.PmMiniTouchKeyboardActive = false;
            this.pmEditPostFinishCommandPath.PmRowsOffset = 0;
            this.pmEditPostFinishCommandPath.ReadOnly = false;
            this.pmEditPostFinishCommandPath.Size = new System.Drawing.Size(462, 24);
            this.pmEditPostFinishCommandPath.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.FileDialog;
            this.pmEditPostFinishCommandPath.TabIndex = 5;
            // 
            // pmEditMacAddrForProductCode
            // 
            this.pmEditMacAddrForProductCode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditMacAddrForProductCode.Location = new System.Drawing.Point(7, 44);
            this.pmEditMacAddrForProductCode.Name = "pmEditMacAddrForProductCode";
            this.pmEditMacAddrForProductCode.NavGroupId = "";
            this.pmEditMacAddrForProductCode.NavOperator = null;
            this.pmEditMacAddrForProductCode.PmAttributes = "";
            this.pmEditMacAddrForProductCode.PmDataViewName = "SetupView";
            this.pmEditMacAddrForProductCode.PmId = "System.MacAddrForProductCode";
            this.pmEditMacAddrForProductCode.PmMiniTouchKeyboardActive = false;
            this.pmEditMacAddrForProductCode.PmRowsOffset = 0;
            this.pmEditMacAddrForProductCode.ReadOnly = false;
            this.pmEditMacAddrForProductCode.Size = new System.Drawing.Size(360, 24);
            this.pmEditMacAddrForProductCode.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditMacAddrForProductCode.TabIndex = 6;
            // 
            // pmEditLicenceId
            // 
            this.pmEditLicenceId.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditLicenceId.Location = new System.Drawing.Point(7, 18);
            this.pmEditLicenceId.Name = "pmEditLicenceId";
            this.pmEditLicenceId.NavGroupId = "";
            this.pmEditLicenceId.NavOperator = null;
            this.pmEditLicenceId.PmAttributes = "";
            this.pmEditLicenceId.PmDataViewName = "SetupView";
            this.pmEditLicenceId.PmId = "System.LicenceId";
            this.pmEditLicenceId.PmMiniTouchKeyboardActive = false;
            this.pmEditLicenceId.PmRowsOffset = 0;
            this.pmEditLicenceId.ReadOnly = false;
            this.pmEditLicenceId.Size = new System.Drawing.Size(360, 24);
            this.pmEditLicenceId.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditLicenceId.TabIndex = 7;
            // 
            // flexBoxMatrixActivation
            // 
            this.flexBoxMatrixActivation.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditLicenceId);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditProductCode);
            this.flexBoxMatrixActivation.Controls.Add(this.textBoxHardwareConfig);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditMacAddrForProductCode);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditActivationCode);
            this.flexBoxMatrixActivation.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBoxMatrixActivation.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBoxMatrixActivation.Location = new System.Drawing.Point(3, 181);
            this.flexBoxMatrixActivation.Name = "flexBoxMatrixActivation";
            this.flexBoxMatrixActivation.Size = new System.Drawing.Size(634, 152);
            this.flexBoxMatrixActivation.TabIndex = 15;
            this.flexBoxMatrixActivation.Text = "Matrix Aktivierung";
            this.winFormTranslator.SetTranslate(this.flexBoxMatrixActivation, true);
            // 
            // flexBoxSystemSettings
            // 
            this.flexBoxSystemSettings.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.flexBoxSystemSettings.Controls.Add(this.pmCheckBoxTouchDownEnable);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditUseTouchInput);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditDebugVerbosityLevel);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditAutoUserLogOnName);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditTouchCalibrationToolPath);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditDbType);
            this.flexBoxSystemSettings.Controls.Add(this.matrixButtonCalibrateTouch);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditPostFinishCommandPath);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditConnectionString);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditUseTaskButtonsAsFKeys);
            this.flexBoxSystemSettings.Controls.Add(this.pmEditDisplayMessageId);
            this.flexBoxSystemSettings.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBoxSystemSettings.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBoxSystemSettings.Location = new System.Drawing.Point(3, 3);
            this.flexBoxSystemSettings.Name = "flexBoxSystemSettings";
            this.flexBoxSystemSettings.Size = new System.Drawing.Size(634, 172);
            this.flexBoxSystemSettings.TabIndex = 16;
            this.flexBoxSystemSettings.Text = "Systemeinstellungen";
            this.winFormTranslator.SetTranslate(this.flexBoxSystemSettings, true);
            // 
            // pmCheckBoxTouchDownEnable
            // 
            this.pmCheckBoxTouchDownEnable.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmCheckBoxTouchDownEnable.ButtonBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxTouchDownEnable.ButtonForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxTouchDownEnable.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pmCheckBoxTouchDownEnable.DockPaddingEdit = new System.Drawing.Rectangle(2, 2, 2, 2);
            this.pmCheckBoxTouchDownEnable.LabelSizeRel = 60;
            this.pmCheckBoxTouchDownEnable.Location = new System.Drawing.Point(293, 94);
            this.pmCheckBoxTouchDownEnable.Name = "pmCheckBoxTouchDownEnable";
            this.pmCheckBoxTouchDownEnable.NavGroupId = "";
            this.pmCheckBoxTouchDownEnable.NavOperator = null;
            this.pmCheckBoxTouchDownEnable.PmAttributes = "";
            this.pmCheckBoxTouchDownEnable.PmDataViewName = "SetupView";
            this.pmCheckBoxTouchDownEnable.PmId = "System.TouchDownEnable";
            this.pmCheckBoxTouchDownEnable.PmRowsOffset = 0;
            this.pmCheckBoxTouchDownEnable.ReadOnly = false;
            this.pmCheckBoxTouchDownEnable.SelectedBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxTouchDownEnable.SelectedForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxTouchDownEnable.Size = new System.Drawing.Size(336, 24);
            this.pmCheckBoxTouchDownEnable.TabIndex = 9;
            this.pmCheckBoxTouchDownEnable.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmCheckBoxTouchDownEnable_PmValueChange);
            // 
            // PageAdministration
            // 
            this.Controls.Add(this.flexBoxSystemSettings);
            this.Controls.Add(this.textBoxActivationStatus);
            this.Controls.Add(this.matrixButtonSaveTexts);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.flexBoxMatrixActivation);
            this.Name = "PageAdministration";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDbType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditConnectionString)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUseTouchInput)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDisplayMessageId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUseTaskButtonsAsFKeys)).EndInit();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivationCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProductCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditTouchCalibrationToolPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroupSystem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDebugVerbosityLevel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditAutoUserLogOnName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPostFinishCommandPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMacAddrForProductCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditLicenceId)).EndInit();
            this.flexBoxMatrixActivation.ResumeLayout(false);
            this.flexBoxMatrixActivation.PerformLayout();
            this.flexBoxSystemSettings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxTouchDownEnable)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #region Navigation events
        //----------------------------------------------------------------
        //- Events - generic ---------------------------------------------
        //----------------------------------------------------------------
        private void navigationHelper_Connected(object sender, System.EventArgs e)
        {
            // management of language change
            winFormTranslator.AfterLanguageChange += new EventHandler(winFormTranslator_AfterLanguageChange);
        }

        /// <summary>
        /// Runs on every activation, so a changed task-button setting or changed navigation node
        /// properties take effect on the next visit.
        /// </summary>
        private void navigationHelper_Activated(object sender, System.EventArgs e)
        {
            // management of use of task buttons (layout)
            if (MF.Services.UseTaskButtonsAsFKeys)
            {
                // The z-order of the two buttons inside panel1 follows the UseTaskButtonsAsFKeys
                // setting.
                matrixButtonOk.SendToBack();
                matrixButtonCancel.SendToBack();
            }
            else
            {
                matrixButtonOk.BringToFront();
                matrixButtonCancel.BringToFront();
            }

            // management of softkeys
            try
            {
                NavNode _navNode = navigationHelper.NavNode;

                // Keys are assigned in order. If one lookup throws, the keys read before it are
                // already updated and the rest keep their earlier values, which are None on the
                // first visit.
                keyOk = NavNode.GetKeyDataFromName(_navNode.GetProperty("FKeyOk"));
                keyCancel = NavNode.GetKeyDataFromName(_navNode.GetProperty("FKeyCancel"));
                keyMessageBoxOk = NavNode.GetKeyDataFromName(_navNode.GetProperty("FKeyMessageBoxOk"));
                keyMessageBoxCancel = NavNode.GetKeyDataFromName(_navNode.GetProperty("FKeyMessageBoxCancel"));
            }
            catch (System.Exception ex)
            {
                MF.Services.HandleException(ex);
            }
        }

        /// <summary>
        /// Compares the full KeyData, modifiers included. OK is tested first, so if both properties
        /// name the same key, OK wins.
        /// </summary>
        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == keyOk)
            {
                // PerformClick runs matrixButtonOk_Click, so the soft key saves and navigates
                // exactly as the button does.
                matrixButtonOk.PerformClick();
            }
            else
                if (e.KeyData == keyCancel)
            {
                matrixButtonCancel.PerformClick();
            }
        }

        #endregion

        /// <summary>
        /// For each translator in the combined service, it picks a package (the live one, or a
        /// reduced copy) and adds measured MaxLenPercent and Font attributes to the unclassified
        /// texts that match a live translate item. It writes the package when the translator is
        /// dirty or an attribute changed.
        /// </summary>
        private void matrixButtonSaveTexts_Click(object sender, System.EventArgs e)
        {
            // Texte-Datei (tlx) lesen
            CombinedTranslateService CombinedTranslateServiceGeneral = (CombinedTranslateService)MF.Services.TranslateServiceGeneral;
            // The translate items are read once and reused for every translator.
            TranslateItem[] the_translate_items = CombinedTranslateServiceGeneral.GetTranslateItems();

            // Attributes zu den Texte-Dateien (geladene Media) hinzufügen
            int written_count = 0;
            foreach (TlxTranslator translator in CombinedTranslateServiceGeneral.Translators)
            {
                bool xml_file_needs_update = false;
                TlxPackage tlx_package;
                // Only the exact string "true" selects the reduced copy. Any other value uses the
                // translator's own package, whose rows are then edited in place.
                if ((string)MF.Services.GetConfigAttribute("Translation/WriteUnclassifiedOnly", "false") != "true")
                {
                    tlx_package = translator.TlxPackage;
                }
                else
                {
                    // Tabellen der Teletext-Datei anlegen
                    tlx_package = (TlxPackage)translator.TlxPackage.Clone();
                    // Rows[0] requires at least one project row. The copy gets a new project row
                    // with the same fields, plus every unclassified text, and nothing else is
                    // added by hand.
                    TlxPackage.TlProjectRow project_row = (TlxPackage.TlProjectRow)translator.TlxPackage.TlProject.Rows[0];
                    TlxPackage.TlProjectRow project_row_new = tlx_package.TlProject.NewTlProjectRow();
                    project_row_new.Attributes = project_row.Attributes;
                    project_row_new.NativeLocale = project_row.NativeLocale;
                    project_row_new.ProjectID = project_row.ProjectID;
                    project_row_new.Settings = project_row.Settings;
                    project_row_new.TranslatedLocales = project_row.TranslatedLocales;
                    tlx_package.TlProject.AddTlProjectRow(project_row_new);
                    foreach (TlxPackage.UnclassifiedTextsRow row in translator.TlxPackage.UnclassifiedTexts.Rows)
                    {
                        TlxPackage.UnclassifiedTextsRow new_row = tlx_package.UnclassifiedTexts.NewUnclassifiedTextsRow();
                        new_row.Text = row.Text;
                        new_row.Locale = row.Locale;
                        new_row.Comment = row.Comment;
                        new_row.Attributes = row.Attributes;
                        // Each copied text is linked to the new project row, so the parent
                        // relation in the copy points at a row of the same package.
                        new_row.TlProjectRow = project_row_new;
                        tlx_package.UnclassifiedTexts.AddUnclassifiedTextsRow(new_row);
                    }
                }
                // Matching is by exact text equality, so a text used by several items is measured
                // once per item; items with an empty native text are skipped.
                foreach (TlxPackage.UnclassifiedTextsRow row in tlx_package.UnclassifiedTexts.Rows)
                {
                    foreach (TranslateItem ti in the_translate_items)
                    {
                        if ((row.Text == ti.NativeText) && (ti.NativeText != ""))
                        {
                            try
                            {
                                Font used_font;
                                // Only a positive relative length is used, which also keeps the
                                // division below from running with zero.
                                float text_length = TranslateHelpers.GetRelativeTextLength(ti.NativeText, ti.Item, out used_font);
                                if (text_length > 0)
                                {
                                    string old_attributes = row.Attributes;
                                    NameValueList	nvl	= new NameValueList(old_attributes);
                                    // The cast truncates: a length of 0.8 gives 100/0.8 = 125, and
                                    // 1.6 gives 62.5, stored as 62.
                                    int maxlenpercent = (int)(100.0f / text_length);
                                    int old_maxlenpercent = maxlenpercent;
                                    try
                                    {
                                        // A missing or non-numeric stored value falls back to the
                                        // new value, so the comparison below passes and the new
                                        // value is written.
                                        if (!int.TryParse(nvl["MaxLenPercent"], out old_maxlenpercent))
                                        {
                                            old_maxlenpercent = maxlenpercent;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // The stored limit only ever decreases, so the tightest value
                                    // over all matching items is kept. A stored 80 with a new 125
                                    // stays 80; a stored 150 with a new 125 becomes 125.
                                    if (maxlenpercent <= old_maxlenpercent)
                                    {
                                        nvl["MaxLenPercent"] = maxlenpercent.ToString();
                                    }
                                    // Font is always overwritten, so the last measured item
                                    // decides it.
                                    nvl["Font"] = WinFormUtils.GetStringFromFont(used_font);
                                    string new_attributes = nvl.ToString();
                                    // Comparing the serialized lists keeps unchanged rows from
                                    // forcing a write.
                                    if (new_attributes != old_attributes)
                                    {
                                        row.Attributes = new_attributes;
                                        xml_file_needs_update = true;
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                // A failing item is reported and the loop goes on with the next
                                // item.
                                MF.Services.HandleException(ex);
                            }
                        }
                    }
                }

                // Speichern
                if (translator.Dirty | xml_file_needs_update)
                {
                    // Files go to the current directory: the first write is NewTexts.tlx, then
                    // NewTexts1.tlx, NewTexts2.tlx and so on, across all translators of one click.
                    string filename = (written_count == 0) ? "NewTexts.tlx" : "NewTexts" + written_count.ToString() + ".tlx";
                    written_count++;
                    tlx_package.WriteXml(filename);
                }
            }
        }

        private void pmEditDbType_PmValueChange(object sender, PmDataEventArgs e)
        {
            try
            {
                // Passes the current DbType value as the selector for every bound control under
                // System.DbSettings, such as the connection string edit.
                WinFormPmUtils.SetSelectorForAllPmControls(this, "System.DbSettings", MF.Services.PmDataViewForSetup.GetValue("System.DbType", 0));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Leaves at once when no category is dirty. Otherwise it shows a confirmation page, and
        /// the rest happens in processDialogResult.
        /// </summary>
        private void matrixButtonCancel_Click(object sender, System.EventArgs e)
        {
            // look for dirty flag
            string[] cats = WinFormPmUtils.GetAllCategoriesOfPmControls(this);
            bool is_dirty = false;
            foreach (string cat in cats)
            {
                if (MF.Services.PmDataViewForSetup.IsDirty(cat))
                {
                    is_dirty = true;
                }
            }

            if (is_dirty)
            {
                PageMessageBox page = new PageMessageBox();
                page.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OKCancel;
                page.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;
                page.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Einstellungen wurden geändert!");
                page.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Wollen Sie die Änderungen wirklich verwerfen?");
                // For example, F1 and F2 give "F1;F2"; unset keys give "None;None".
                page.FKeyAssignment = keyMessageBoxOk.ToString() + ";" + keyMessageBoxCancel.ToString();

                // ShowDialogBegin does not wait; the user's choice arrives later in
                // processDialogResult.
                MF.Services.NavigationController.ShowDialogBegin(page, new DialogResultHandler(processDialogResult));
            }
            else
            {
                MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
            }
        }

        /// <summary>
        /// OK means discard. The flag is set before NavigateToParent because leaving raises
        /// navigationHelper_DeActivating, which reads it. Cancel closes the dialog and keeps the
        /// user on the page with the edits.
        /// </summary>
        private void processDialogResult(DialogResult dialogResult)
        {
            if (dialogResult.Equals(DialogResult.OK))
            {
                // close dialog and handle "go back" after changes; the values are reloaded while
                // leaving (navigationHelper_DeActivating)
                MF.Services.NavigationController.ShowDialogEnd(false);
                bDiscardChanges = true;
                MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
            }
            else
            {
                // close dialog only
                MF.Services.NavigationController.ShowDialogEnd(true);
            }
        }

        /// <summary>
        /// The flag is cleared before the reload so a later leave does not reload again. e.Cancel
        /// is never set here, so this handler does not block leaving.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bDiscardChanges)
            {
                bDiscardChanges = false;
                // undo changes
                string[] pm_ids = WinFormPmUtils.GetAllPmIdsOfPmControls(this);
                // OK in the dialog means "discard": the values are reloaded from storage while
                // leaving the page (still active, so the reload runs the licence check, and a
                // message box it opens holds the move back until it is closed), so unsaved edits
                // do not persist in the shared setup view.
                MF.Services.PmDataViewForSetup.ReLoad(pm_ids);
            }
        }

        /// <summary>
        /// Saves every category without checking dirtiness. bDiscardChanges stays false, so the
        /// following DeActivating does not reload.
        /// </summary>
        private void matrixButtonOk_Click(object sender, System.EventArgs e)
        {
            // save all forms controls, who are linked with Pm
            string[] cats = WinFormPmUtils.GetAllCategoriesOfPmControls(this);
            foreach (string cat in cats)
            {
                MF.Services.PmDataViewForSetup.Save(cat);
            }

            MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
        }

        /// <summary>
        /// When an item in the System group changes, this refreshes hardware data, may pre-select a
        /// MAC address, and recomputes the activation status and the activation code's enabled
        /// state.
        /// </summary>
        private void pmDataGroupSystem_PmData(object sender, PmDataEventArgs e)
        {
            nPmDataGroupSystem_EntranceCount++;

            // Only the outermost call works; if this handler is raised again while it runs, the
            // nested call just raises and lowers the counter.
            if (nPmDataGroupSystem_EntranceCount < 2)
            {
                bool activation_check_needed = false;
                foreach (PmDataItem item in e.PmDataItems)
                {
                    // Any activation-related item triggers a single status check after the loop,
                    // however many such items the event carries.
                    if ((item.PmId == "System.ActivationCode") || (item.PmId == "System.ProductCode") || (item.PmId == "System.LicenceId") || (item.PmId == "System.MacAddrForProductCode") || (item.PmId == "System.ProductCodeActivated"))
                    {
                        activation_check_needed = true;
                    }
                    if (item.PmId == "System.ProductCode")
                    {
                        string[] hw_needs;
                        string[] hw_names;
                        textBoxHardwareConfig.Text = MF.Services.GetHardwareConfig(out hw_needs, out hw_names);

                        // A leading empty entry lets "no adapter" be chosen. For example, two
                        // adapters give ["", mac1, mac2].
                        List<string> hw_macs = new List<string>(hw_needs);
                        hw_macs.Insert(0, "");
                        pmEditMacAddrForProductCode.DynamicItems = hw_macs.ToArray();
                        // A MAC is chosen automatically only when none is set and the licence info
                        // returns that exact string. It takes the first adapter whose name
                        // contains the fixed text, reading hw_names at the same index as hw_needs.
                        if (MF.Services.PmDataViewForSetup.GetValue("System.MacAddrForProductCode", 0) == "")
                        {
                            try
                            {
                                if (MF.Services.PviCom != null)
                                {
                                    if (MF.Services.PviCom.GetLicenceInfo() == "Ok;2;1;")
                                    {
                                        for (int j = 0; j < hw_needs.Length; ++j)
                                        {
                                            if (hw_names[j].Contains("Intel(R) 8255xER PCI Adapter"))
                                            {
                                                MF.Services.PmDataViewForSetup.SetValue("System.MacAddrForProductCode", 0, hw_needs[j]);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (System.Exception ex)
                            {
                                MF.Services.HandleException(ex);
                            }
                        }
                    }
                }
                if (activation_check_needed)
                {
                    string new_licence_id = MF.Services.PmDataViewForSetup.GetValue("System.LicenceId", 0);
                    // The activation code can be edited only while a licence id is set.
                    pmEditActivationCode.Enabled = new_licence_id != "";
                    // In this branch the status is always the activated text on green, and
                    // ProductCodeActivated is brought up to ProductCode.
                    if (LocalMessageAppearance.IsLocalMessageAppearance)
                    {
                        sActivationStatus = "Produkt ist aktiviert";
                        textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
                        textBoxActivationStatus.BackColor = System.Drawing.Color.LimeGreen;
                        textBoxActivationStatus.ForeColor = System.Drawing.Color.Black;
                        if (MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0) != MF.Services.PmDataViewForSetup.GetValue("System.ProductCodeActivated", 0))
                        {
                            MF.Services.PmDataViewForSetup.SetValue("System.ProductCodeActivated", 0, MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0));
                        }
                    }
                    else
                    {
                        // MAC selection and licence verification run only while the page is
                        // active.
                        if (NavigationHelper.Active)
                        {
                            if (MF.Services.PmDataViewForSetup.GetValue("System.MacAddrForProductCode", 0) == "")
                            {
                                MF.Services.MacAddrSelection();
                            }


                            bool res_new_licence_id = MF.Services.VerifyLicenceId(new_licence_id);
                        }

                        string product_code = MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0);
                        string product_code_activated = MF.Services.PmDataViewForSetup.GetValue("System.ProductCodeActivated", 0);
                        // Equal codes, or no activated code, give the plain text; differing
                        // non-empty codes give the product-code-change text. For example, "A" with
                        // "" is plain, and "A" with "B" is the change text.
                        if ((product_code == product_code_activated) || (product_code_activated == ""))
                        {
                            sActivationStatus = "Produkt nicht aktiviert";
                            textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
                        }
                        else
                        {
                            sActivationStatus = "Produkt nicht aktiviert wegen Änderung des Produktcodes";
                            textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
                        }
                        textBoxActivationStatus.BackColor = System.Drawing.Color.Red;
                        textBoxActivationStatus.ForeColor = System.Drawing.Color.Black;
                        // The status box (y 315) overlaps flexBoxMatrixActivation, which reaches
                        // 181 + 152 = 333, so it is raised to stay visible.
                        textBoxActivationStatus.BringToFront();
                    }
                }
            }

            nPmDataGroupSystem_EntranceCount--;
        }

        private void textBoxActivationStatus_DoubleClick(object sender, System.EventArgs e)
        {
            if (LocalMessageAppearance.IsLocalMessageAppearance)
            {
            }
        }

        private void winFormTranslator_AfterLanguageChange(object sender, System.EventArgs e)
        {
            // Retranslates the stored key so the status follows the language; the handler is
            // subscribed in navigationHelper_Connected.
            if (sActivationStatus != "")
            {
                textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
            }
        }

        private void matrixButtonCalibrateTouch_Click(object sender, System.EventArgs e)
        {
            MF.Services.StartTouchCalibrationTool();
        }

        private void pmCheckBoxTouchDownEnable_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            // A value of -1 is replaced with the config attribute UserInterface/TouchDownEnable,
            // where "true" gives 1 and anything else gives 0. The result is written back, so the
            // setup value becomes 0 or 1. Otherwise the service flag follows the stored value, and
            // only 1 counts as enabled.
            int value = e.PmDataItems[0].GetValueInt(0);
            if (value == -1)
            {
                MF.Services.TouchDownEnable = MF.Services.GetConfigAttribute("UserInterface/TouchDownEnable", "false") == "true";
                MF.Services.PmDataViewForSetup.SetIntValue("System.TouchDownEnable", 0, MF.Services.TouchDownEnable ? 1 : 0);
            }
            else
            {
                MF.Services.TouchDownEnable = MF.Services.PmDataViewForSetup.GetIntValue("System.TouchDownEnable", 0) == 1;
            }
        }
    }
}
