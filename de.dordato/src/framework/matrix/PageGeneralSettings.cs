/*
 * A settings page that binds a column of PmEdit controls to entries of the "SetupView" data view
 * and lets the user commit or discard their edits. On connect it fills the design and font choice
 * lists from the setup view and makes the machine type and serial number read-only when the
 * navigation node says so. On each activation it reads function-key assignments from the node,
 * which the key handler maps onto the OK and Cancel buttons. OK saves every category used by the
 * page's controls; Cancel asks before discarding unsaved changes. Flex button display mode changes
 * are also pushed to a global setting.
 */
namespace de.dordato.framework.matrix
{
    using System;
    using System.Windows.Forms;
    using de.dordato.winforms;
    using de.dordato.pm.core;
    using de.dordato.pm.winforms;
    using System.Drawing;
    using System.ComponentModel;
    using System.Resources;

    [ToolboxItem(false)]
    /// <summary>
    /// Zusammenfassung für PageGeneralSettings.
    /// </summary>
    public class PageGeneralSettings : Page
    {
        protected PmEdit pmEditCurrentDesign;
        protected PmEdit pmEditCurrentFonts;
        protected PmEdit pmEditUnitSystem;
        protected PmEdit pmEditDisableNavigateBack;
        protected PmEdit pmEditShowHotKeysInNavigationPosition;
        protected PmEdit pmEditMachineType;
        protected PmEdit pmEditSerialNr;
        private MatrixButton matrixButtonOk;
        private MatrixButton matrixButtonCancel;
        private System.Windows.Forms.Panel panel1;
        protected PmEdit pmEditBorderLess;
        protected PmEdit pmEditFlexButtonDisplayMode;
        protected PmEdit pmEditUserSortingMode;
        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        // store mapped function keys
        System.Windows.Forms.Keys keyOk = System.Windows.Forms.Keys.None;
        /// <summary>
        /// These start as Keys.None and are reread on every activation; keyOk and keyCancel are
        /// matched in navigationHelper_KeyPressed, while the message box pair is handed to the
        /// discard confirmation dialog.
        /// </summary>
        System.Windows.Forms.Keys keyCancel = System.Windows.Forms.Keys.None;
        System.Windows.Forms.Keys keyMessageBoxOk = System.Windows.Forms.Keys.None;
        System.Windows.Forms.Keys keyMessageBoxCancel = System.Windows.Forms.Keys.None;

        public PageGeneralSettings()
        {
            // Erforderlich für die Unterstützung des Windows Form-Designer
            if (this.components != null)
            {
            }
            InitializeComponent();
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() 
        {
            this.pmEditCurrentFonts = new de.dordato.pm.winforms.PmEdit();
            this.pmEditCurrentDesign = new de.dordato.pm.winforms.PmEdit();
            this.pmEditUnitSystem = new de.dordato.pm.winforms.PmEdit();
            this.pmEditDisableNavigateBack = new de.dordato.pm.winforms.PmEdit();
            this.pmEditShowHotKeysInNavigationPosition = new de.dordato.pm.winforms.PmEdit();
            this.pmEditSerialNr = new de.dordato.pm.winforms.PmEdit();
            this.pmEditMachineType = new de.dordato.pm.winforms.PmEdit();
            this.matrixButtonOk = new MatrixButton();
            this.matrixButtonCancel = new MatrixButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pmEditBorderLess = new de.dordato.pm.winforms.PmEdit();
            this.pmEditFlexButtonDisplayMode = new de.dordato.pm.winforms.PmEdit();
            this.pmEditUserSortingMode = new de.dordato.pm.winforms.PmEdit();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCurrentFonts)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCurrentDesign)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUnitSystem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDisableNavigateBack)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditShowHotKeysInNavigationPosition)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditSerialNr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMachineType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditBorderLess)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonDisplayMode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUserSortingMode)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            // 
            // pmEditCurrentFonts
            // 
            this.pmEditCurrentFonts.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditCurrentFonts.Location = new System.Drawing.Point(8, 64);
            this.pmEditCurrentFonts.Name = "pmEditCurrentFonts";
            this.pmEditCurrentFonts.NavGroupId = "";
            this.pmEditCurrentFonts.NavOperator = null;
            this.pmEditCurrentFonts.PmAttributes = "";
            this.pmEditCurrentFonts.PmDataViewName = "SetupView";
            this.pmEditCurrentFonts.PmId = "Machine.CurrentFonts";
            this.pmEditCurrentFonts.PmMiniTouchKeyboardActive = false;
            this.pmEditCurrentFonts.PmRowsOffset = 0;
            this.pmEditCurrentFonts.ReadOnly = false;
            this.pmEditCurrentFonts.Size = new System.Drawing.Size(624, 28);
            this.pmEditCurrentFonts.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditCurrentFonts.TabIndex = 0;
            // 
            // pmEditCurrentDesign
            // 
            this.pmEditCurrentDesign.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditCurrentDesign.Location = new System.Drawing.Point(8, 92);
            this.pmEditCurrentDesign.Name = "pmEditCurrentDesign";
            this.pmEditCurrentDesign.NavGroupId = "";
            this.pmEditCurrentDesign.NavOperator = null;
            this.pmEditCurrentDesign.PmAttributes = "";
            this.pmEditCurrentDesign.PmDataViewName = "SetupView";
            this.pmEditCurrentDesign.PmId = "Machine.CurrentDesign";
            this.pmEditCurrentDesign.PmMiniTouchKeyboardActive = false;
            this.pmEditCurrentDesign.PmRowsOffset = 0;
            this.pmEditCurrentDesign.ReadOnly = false;
            this.pmEditCurrentDesign.Size = new System.Drawing.Size(624, 28);
            this.pmEditCurrentDesign.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditCurrentDesign.TabIndex = 1;
            // 
            // pmEditUnitSystem
            // 
            this.pmEditUnitSystem.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditUnitSystem.Location = new System.Drawing.Point(8, 148);
            this.pmEditUnitSystem.Name = "pmEditUnitSystem";
            this.pmEditUnitSystem.NavGroupId = "";
            this.pmEditUnitSystem.NavOperator = null;
            this.pmEditUnitSystem.PmAttributes = "";
            this.pmEditUnitSystem.PmDataViewName = "SetupView";
            this.pmEditUnitSystem.PmId = "Machine.CurrentUnitSystem";
            this.pmEditUnitSystem.PmMiniTouchKeyboardActive = false;
            this.pmEditUnitSystem.PmRowsOffset = 0;
            this.pmEditUnitSystem.ReadOnly = false;
            this.pmEditUnitSystem.Size = new System.Drawing.Size(624, 28);
            this.pmEditUnitSystem.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditUnitSystem.TabIndex = 0;
            // 
            // pmEditDisableNavigateBack
            // 
            this.pmEditDisableNavigateBack.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDisableNavigateBack.Location = new System.Drawing.Point(8, 176);
            this.pmEditDisableNavigateBack.Name = "pmEditDisableNavigateBack";
            this.pmEditDisableNavigateBack.NavGroupId = "";
            this.pmEditDisableNavigateBack.NavOperator = null;
            this.pmEditDisableNavigateBack.PmAttributes = "";
            this.pmEditDisableNavigateBack.PmDataViewName = "SetupView";
            this.pmEditDisableNavigateBack.PmId = "Machine.DisableNavigateBack";
            this.pmEditDisableNavigateBack.PmMiniTouchKeyboardActive = false;
            this.pmEditDisableNavigateBack.PmRowsOffset = 0;
            this.pmEditDisableNavigateBack.ReadOnly = false;
            this.pmEditDisableNavigateBack.Size = new System.Drawing.Size(624, 28);
            this.pmEditDisableNavigateBack.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDisableNavigateBack.TabIndex = 0;
            // 
            // pmEditShowHotKeysInNavigationPosition
            // 
            this.pmEditShowHotKeysInNavigationPosition.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditShowHotKeysInNavigationPosition.Location = new System.Drawing.Point(8, 204);
            this.pmEditShowHotKeysInNavigationPosition.Name = "pmEditShowHotKeysInNavigationPosition";
            this.pmEditShowHotKeysInNavigationPosition.NavGroupId = "";
            this.pmEditShowHotKeysInNavigationPosition.NavOperator = null;
            this.pmEditShowHotKeysInNavigationPosition.PmAttributes = "";
            this.pmEditShowHotKeysInNavigationPosition.PmDataViewName = "SetupView";
            this.pmEditShowHotKeysInNavigationPosition.PmId = "Machine.ShowHotKeysInNavigationPosition";
            this.pmEditShowHotKeysInNavigationPosition.PmMiniTouchKeyboardActive = false;
            this.pmEditShowHotKeysInNavigationPosition.PmRowsOffset = 0;
            this.pmEditShowHotKeysInNavigationPosition.ReadOnly = false;
            this.pmEditShowHotKeysInNavigationPosition.Size = new System.Drawing.Size(624, 28);
            this.pmEditShowHotKeysInNavigationPosition.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditShowHotKeysInNavigationPosition.TabIndex = 0;
            // 
            // pmEditSerialNr
            // 
            this.pmEditSerialNr.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditSerialNr.Location = new System.Drawing.Point(8, 36);
            this.pmEditSerialNr.Name = "pmEditSerialNr";
            this.pmEditSerialNr.NavGroupId = "";
            this.pmEditSerialNr.NavOperator = null;
            this.pmEditSerialNr.PmAttributes = "";
            this.pmEditSerialNr.PmDataViewName = "SetupView";
            this.pmEditSerialNr.PmId = "Machine.SerialNr";
            this.pmEditSerialNr.PmMiniTouchKeyboardActive = false;
            this.pmEditSerialNr.PmRowsOffset = 0;
            this.pmEditSerialNr.ReadOnly = false;
            this.pmEditSerialNr.Size = new System.Drawing.Size(624, 28);
            this.pmEditSerialNr.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditSerialNr.TabIndex = 0;
            // 
            // pmEditMachineType
            // 
            this.pmEditMachineType.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditMachineType.Location = new System.Drawing.Point(8, 8);
            this.pmEditMachineType.Name = "pmEditMachineType";
            this.pmEditMachineType.NavGroupId = "";
            this.pmEditMachineType.NavOperator = null;
            this.pmEditMachineType.PmAttributes = "";
            this.pmEditMachineType.PmDataViewName = "SetupView";
            this.pmEditMachineType.PmId = "Machine.MachineType";
            this.pmEditMachineType.PmMiniTouchKeyboardActive = false;
            this.pmEditMachineType.PmRowsOffset = 0;
            this.pmEditMachineType.ReadOnly = false;
            this.pmEditMachineType.Size = new System.Drawing.Size(624, 28);
            this.pmEditMachineType.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditMachineType.TabIndex = 0;
            // 
            // matrixButtonOk
            // 
            this.matrixButtonOk.DisplaySubNavigationIcon = false;
            this.matrixButtonOk.Location = new System.Drawing.Point(512, 318);
            this.matrixButtonOk.Name = "matrixButtonOk";
            this.matrixButtonOk.Size = new System.Drawing.Size(120, 40);
            this.matrixButtonOk.TabIndex = 19;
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
            this.matrixButtonCancel.TabIndex = 18;
            this.matrixButtonCancel.Text = "Abbruch";
            this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
            this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(320, 310);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(312, 72);
            this.panel1.TabIndex = 20;
            // 
            // pmEditBorderLess
            // 
            this.pmEditBorderLess.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditBorderLess.Location = new System.Drawing.Point(8, 120);
            this.pmEditBorderLess.Name = "pmEditBorderLess";
            this.pmEditBorderLess.NavGroupId = "";
            this.pmEditBorderLess.NavOperator = null;
            this.pmEditBorderLess.PmAttributes = "";
            this.pmEditBorderLess.PmDataViewName = "SetupView";
            this.pmEditBorderLess.PmId = "Fonts.BorderLess";
            this.pmEditBorderLess.PmMiniTouchKeyboardActive = false;
            this.pmEditBorderLess.PmRowsOffset = 0;
            this.pmEditBorderLess.ReadOnly = false;
            this.pmEditBorderLess.Size = new System.Drawing.Size(624, 28);
            this.pmEditBorderLess.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditBorderLess.TabIndex = 0;
            // 
            // pmEditFlexButtonDisplayMode
            // 
            this.pmEditFlexButtonDisplayMode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditFlexButtonDisplayMode.Location = new System.Drawing.Point(8, 232);
            this.pmEditFlexButtonDisplayMode.Name = "pmEditFlexButtonDisplayMode";
            this.pmEditFlexButtonDisplayMode.NavGroupId = "";
            this.pmEditFlexButtonDisplayMode.NavOperator = null;
            this.pmEditFlexButtonDisplayMode.PmAttributes = "";
            this.pmEditFlexButtonDisplayMode.PmDataViewName = "SetupView";
            this.pmEditFlexButtonDisplayMode.PmId = "Machine.FlexButtonDisplayMode";
            this.pmEditFlexButtonDisplayMode.PmMiniTouchKeyboardActive = false;
            this.pmEditFlexButtonDisplayMode.PmRowsOffset = 0;
            this.pmEditFlexButtonDisplayMode.ReadOnly = false;
            this.pmEditFlexButtonDisplayMode.Size = new System.Drawing.Size(624, 28);
            this.pmEditFlexButtonDisplayMode.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditFlexButtonDisplayMode.TabIndex = 0;
            this.pmEditFlexButtonDisplayMode.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this.pmEditFlexButtonDisplayMode_PmValueChange);
            // 
            // pmEditUserSortingMode
            // 
            this.pmEditUserSortingMode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditUserSortingMode.Location = new System.Drawing.Point(8, 260);
            this.pmEditUserSortingMode.Name = "pmEditUserSortingMode";
            this.pmEditUserSortingMode.NavGroupId = "";
            this.pmEditUserSortingMode.NavOperator = null;
            this.pmEditUserSortingMode.PmAttributes = "";
            this.pmEditUserSortingMode.PmDataViewName = "SetupView";
            this.pmEditUserSortingMode.PmId = "UserSortingMode";
            this.pmEditUserSortingMode.PmMiniTouchKeyboardActive = false;
            this.pmEditUserSortingMode.PmRowsOffset = 0;
            this.pmEditUserSortingMode.ReadOnly = false;
            this.pmEditUserSortingMode.Size = new System.Drawing.Size(624, 28);
            this.pmEditUserSortingMode.TabIndex = 21;
            // 
            // PageGeneralSettings
            // 
            this.Controls.Add(this.pmEditUserSortingMode);
            this.Controls.Add(this.matrixButtonOk);
            this.Controls.Add(this.matrixButtonCancel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pmEditCurrentFonts);
            this.Controls.Add(this.pmEditCurrentDesign);
            this.Controls.Add(this.pmEditUnitSystem);
            this.Controls.Add(this.pmEditDisableNavigateBack);
            this.Controls.Add(this.pmEditFlexButtonDisplayMode);
            this.Controls.Add(this.pmEditShowHotKeysInNavigationPosition);
            this.Controls.Add(this.pmEditSerialNr);
            this.Controls.Add(this.pmEditMachineType);
            this.Controls.Add(this.pmEditBorderLess);
            this.Name = "PageGeneralSettings";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCurrentFonts)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCurrentDesign)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUnitSystem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDisableNavigateBack)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditShowHotKeysInNavigationPosition)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditSerialNr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMachineType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditBorderLess)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFlexButtonDisplayMode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditUserSortingMode)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private void navigationHelper_Connected(object sender, EventArgs e)
        {
            // One array is reused for both lookups; each result is assigned to its control before
            // the next GetTypes call replaces it.
            string[] types = null;
            // init DynamicItems for pmEditCurrentDesign
            types = MF.Services.PmDataViewForSetup.GetTypes("Design");
            pmEditCurrentDesign.DynamicItems = types;
            pmEditCurrentDesign.DynamicItemValues = null;

            // init DynamicItems for pmEditCurrentFonts
            types = MF.Services.PmDataViewForSetup.GetTypes("Fonts");
            pmEditCurrentFonts.DynamicItems = types;
            pmEditCurrentFonts.DynamicItemValues = null;

            try
            {
                // Set approrpriate controls readonly
                NavNode navNode = this.navigationHelper.NavNode;
                // Only the exact string "true" makes a control read-only, and nothing here resets
                // ReadOnly to false, so once set it stays set for this page instance. If
                // GetProperty returns null, Equals throws, the catch reports it, and the serial
                // number check is skipped.
                string readOnlyMachineType = navNode.GetProperty("ReadOnlyMachineType");
                if (readOnlyMachineType.Equals("true"))
                {
                    pmEditMachineType.ReadOnly = true;
                }
                string readOnlySerialNr = navNode.GetProperty("ReadOnlySerialNr");
                if (readOnlySerialNr.Equals("true"))
                {
                    pmEditSerialNr.ReadOnly = true;
                }

            }
            catch (Exception ex)
            {
                MF.Services.HandleException(ex);
            }
        }

        private void navigationHelper_Activated(object sender, EventArgs e)
        {
            // panel1 spans x 320–632 and y 310–382, which covers both buttons (x 376–496 and
            // 512–632, y 318–358), so sending them to the back hides them behind the panel and
            // bringing them to the front shows them.
            if (MF.Services.UseTaskButtonsAsFKeys)
            {
                matrixButtonOk.SendToBack();
                matrixButtonCancel.SendToBack();
            }
            else
            {
                matrixButtonOk.BringToFront();
                matrixButtonCancel.BringToFront();
            }
            try
            {
                // get FKey assignments
                NavNode navNode = this.navigationHelper.NavNode;
                // If any lookup throws, the keys after it keep their values from the previous
                // activation.
                this.keyOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
                this.keyCancel = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyCancel"));
                this.keyMessageBoxOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyMessageBoxOk"));
                this.keyMessageBoxCancel = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyMessageBoxCancel"));
            }
            catch (Exception ex)
            {
                MF.Services.HandleException(ex);
            }
        }

        private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
        {
            // KeyData includes modifier keys, so only the exact combination matches; OK is tested
            // first, so if both settings name the same key, OK wins.
            if (e.KeyData == this.keyOk)
            {
                matrixButtonOk.PerformClick();
            }
            else if (e.KeyData == this.keyCancel)
            {
                matrixButtonCancel.PerformClick();
            }
        }

        private void matrixButtonCancel_Click(object sender, EventArgs e)
        {
            // Verlassen des Betriebsartenmenüs -> Vorher prüfen ob Pm-Werte verändert wurden! 
            string[] pmCategories = de.dordato.pm.winforms.WinFormPmUtils.GetAllCategoriesOfPmControls(this);
            bool PmDataIsDirty = false;
            // Every category is checked, with no early exit; a single dirty category is enough to
            // trigger the confirmation.
            foreach (string pmCategory in pmCategories)
            {
                if (MF.Services.PmDataViewForSetup.IsDirty(pmCategory))
                    PmDataIsDirty = true;
            }
            if (PmDataIsDirty == true)
            {
                PageMessageBox pageMessageBox = new PageMessageBox();
                pageMessageBox.MessageBoxButtons = MessageBoxButtons.OKCancel;
                pageMessageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Einstellungen wurden geändert!");
                pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Wollen Sie die Änderungen wirklich verwerfen?");
                // Builds "ok;cancel" from the Keys names, e.g. F10 and F11 give "F10;F11", and
                // unassigned keys give "None".
                pageMessageBox.FKeyAssignment = keyMessageBoxOk.ToString() + ";" + keyMessageBoxCancel.ToString();
                // The dialog does not block here; its result arrives later in processDialogResult,
                // so the page stays open until then.
                MF.Services.NavigationController.ShowDialogBegin(
                    pageMessageBox, new DialogResultHandler(processDialogResult));
            }
            else
            {
                MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
            }
        }

        private void processDialogResult(DialogResult dialogResult)
        {
            // OK confirms discarding: every PmId on the page is reloaded to drop the edits before
            // the dialog is closed and the page is left. Any other result only closes the dialog,
            // and the edits stay pending.
            if (dialogResult.Equals(DialogResult.OK))
            {
                string[] pmIds = de.dordato.pm.winforms.WinFormPmUtils.GetAllPmIdsOfPmControls(this);
                MF.Services.PmDataViewForSetup.ReLoad(pmIds);
                MF.Services.NavigationController.ShowDialogEnd(false);
                MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
            }
            else
            {
                MF.Services.NavigationController.ShowDialogEnd(true);
            }
        }

        private void matrixButtonOk_Click(object sender, EventArgs e)
        {
            // Saves each category used on the page without checking IsDirty, then leaves
            // unconditionally.
            string[] pmCategories = de.dordato.pm.winforms.WinFormPmUtils.GetAllCategoriesOfPmControls(this);
            foreach (string pmCategory in pmCategories)
                MF.Services.PmDataViewForSetup.Save(pmCategory);
            MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
        }

        private void pmEditFlexButtonDisplayMode_PmValueChange(object sender, PmDataEventArgs e)
        {
            // Only the first data item's first int value is read.
            int newValue = e.PmDataItems[0].GetValueInt(0);
            // StepAndFlex is not accepted here; the edit is forced back to FlexOnly, and this
            // branch does not assign DisplayModeGlobal.
            if (newValue == (int)FlexButton.DisplayModeEnum.StepAndFlex)
            {
                pmEditFlexButtonDisplayMode.SetIntValue(0, (int)FlexButton.DisplayModeEnum.FlexOnly);
            }
            else
            {
                // Any other value is cast directly to the enum and applied globally right away,
                // before OK or Cancel, so discarding does not undo this assignment.
                FlexButton.DisplayModeGlobal = (FlexButton.DisplayModeEnum) e.PmDataItems[0].GetValueInt(0);
            }
        }
    }
}
