/*
 * Lets the user edit connection and axis entries of the setup data view, then save or discard
 * them, and shows a notice when connection parameters change. On activation, the page reads its
 * function-key assignments from the navigation node and clears the change flag. The data group's
 * PmData event keeps the last value of each tracked parameter and raises the flag when a new value
 * differs. Leaving the page with the flag set shows a restart notice. Cancel checks for dirty
 * categories and asks for confirmation, and processDialogResult handles the answer.
 */
#region Using directives
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
#endregion

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// PVI-Einstellungen
	/// </summary>
	[ToolboxItem(false)]
	public class PagePviSettings : Page
	{
        /// <summary>
        /// Each Pm control is bound to the "SetupView" data view by its PmDataViewName, and its
        /// PmId picks the parameter; the setup view's Save, ReLoad and IsDirty calls below act on
        /// these bindings.
        /// </summary>
        private de.dordato.pm.winforms.PmEdit pmEditPviInterface;
        private de.dordato.pm.winforms.PmEdit pmEditActivateAxis;
        private MatrixButton matrixButtonOk;
        private MatrixButton matrixButtonCancel;
        private System.Windows.Forms.Panel panel1;
        private de.dordato.pm.winforms.PmEdit pmEditPviSourceStationNumber;
        private de.dordato.pm.winforms.PmEdit pmEditPviTargetStationNumber;
        private de.dordato.pm.winforms.PmCheckBox pmCheckBoxAutomaticPlcIpAdress;
        private de.dordato.pm.winforms.PmEdit pmEditPlcIpAdress;
        private de.dordato.pm.winforms.PmDataGroup pmDataGroupPviVariables;
        private de.dordato.pm.winforms.PmEdit pmEditPviLine;
		private de.dordato.pm.winforms.PmEdit pmEditPlcTcpUdpPort;
		private de.dordato.pm.winforms.PmEdit pmEditPviResponseTimeout;
        private System.ComponentModel.IContainer components;
        #region Constructors
        /// <summary>
        /// These keys stay None until navigationHelper_Activated reads them from the navigation
        /// node.
        /// </summary>
        System.Windows.Forms.Keys keyOk = System.Windows.Forms.Keys.None;
        System.Windows.Forms.Keys keyCancel = System.Windows.Forms.Keys.None;
        System.Windows.Forms.Keys keyMessageBoxOk = System.Windows.Forms.Keys.None;
        System.Windows.Forms.Keys keyMessageBoxCancel = System.Windows.Forms.Keys.None;

        /// <summary>
        /// Set by pmDataGroupPviVariables_PmData when a tracked parameter changes, cleared on
        /// activation and by Cancel, and read in navigationHelper_DeActivating to decide on the
        /// restart notice.
        /// </summary>
        bool bPviParamChanged = false;
        /// <summary>
        /// These hold the last value delivered for each parameter, taken from GetValue(0). Because
        /// they start empty, the first non-empty value counts as a change. Most branches raise the
        /// flag only while the page is active, but they record the value in every case.
        /// </summary>
        string sPrevPviInterface = "";
        string sPrevPviLine = "";
        string sPrevPviSourceStationNumber = "";
        string sPrevPviTargetStationNumber = "";
        string sPrevPviGetAutomaticIpAdress = "";
        string sPrevPviTcpUdpPort = "";
        /// <summary>
        /// Holds one int per index 0..3 from GetValueInt. Unlike the string fields, it is updated
        /// only while the page is active.
        /// </summary>
        int[] nPrevPviPlcIpAdress = new int[4];


        public PagePviSettings() : base()
		{
			InitializeComponent();
        }
        #endregion
        #region Dispose
        /// <summary>
        /// The designer container is disposed only on the disposing path; the base class handles
        /// its own resources afterwards.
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
        #endregion
        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pmEditPviInterface = new de.dordato.pm.winforms.PmEdit();
            this.pmEditActivateAxis = new de.dordato.pm.winforms.PmEdit();
            this.matrixButtonOk = new de.dordato.framework.matrix.MatrixButton();
            this.matrixButtonCancel = new de.dordato.framework.matrix.MatrixButton();
            this.pmDataGroupPviVariables = new de.dordato.pm.winforms.PmDataGroup(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.pmEditPviSourceStationNumber = new de.dordato.pm.winforms.PmEdit();
            this.pmEditPviTargetStationNumber = new de.dordato.pm.winforms.PmEdit();
            this.pmEditPlcIpAdress = new de.dordato.pm.winforms.PmEdit();
            this.pmCheckBoxAutomaticPlcIpAdress = new de.dordato.pm.winforms.PmCheckBox();
            this.pmEditPviLine = new de.dordato.pm.winforms.PmEdit();
            this.pmEditPlcTcpUdpPort = new de.dordato.pm.winforms.PmEdit();
            this.pmEditPviResponseTimeout = new de.dordato.pm.winforms.PmEdit();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviInterface)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivateAxis)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroupPviVariables)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviSourceStationNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviTargetStationNumber)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPlcIpAdress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxAutomaticPlcIpAdress)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviLine)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPlcTcpUdpPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviResponseTimeout)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            // 
            // pmEditPviInterface
            // 
            this.pmEditPviInterface.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmEditPviInterface.Location = new System.Drawing.Point(8, 40);
            this.pmEditPviInterface.Name = "pmEditPviInterface";
            this.pmEditPviInterface.NavGroupId = "";
            this.pmEditPviInterface.NavOperator = null;
            this.pmEditPviInterface.PmAttributes = "";
            this.pmEditPviInterface.PmDataViewName = "SetupView";
            this.pmEditPviInterface.PmId = "System.PviInterface";
            this.pmEditPviInterface.PmMiniTouchKeyboardActive = false;
            this.pmEditPviInterface.PmRowsOffset = 0;
            this.pmEditPviInterface.ReadOnly = false;
            this.pmEditPviInterface.Size = new System.Drawing.Size(624, 24);
            this.pmEditPviInterface.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPviInterface.TabIndex = 13;
            // 
            // pmEditActivateAxis
            // 
            this.pmEditActivateAxis.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmEditActivateAxis.Location = new System.Drawing.Point(7, 264);
            this.pmEditActivateAxis.Name = "pmEditActivateAxis";
            this.pmEditActivateAxis.NavGroupId = "";
            this.pmEditActivateAxis.NavOperator = null;
            this.pmEditActivateAxis.PmAttributes = "";
            this.pmEditActivateAxis.PmDataViewName = "SetupView";
            this.pmEditActivateAxis.PmId = "Machine.ActivateAxis";
            this.pmEditActivateAxis.PmMiniTouchKeyboardActive = false;
            this.pmEditActivateAxis.PmRowsOffset = 0;
            this.pmEditActivateAxis.ReadOnly = false;
            this.pmEditActivateAxis.Size = new System.Drawing.Size(624, 24);
            this.pmEditActivateAxis.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditActivateAxis.TabIndex = 13;
            // 
            // matrixButtonOk
            // 
            this.matrixButtonOk.DisplaySubNavigationIcon = false;
            this.matrixButtonOk.Location = new System.Drawing.Point(503, 310);
            this.matrixButtonOk.Name = "matrixButtonOk";
            this.matrixButtonOk.Size = new System.Drawing.Size(120, 40);
            this.matrixButtonOk.TabIndex = 14;
            this.matrixButtonOk.Text = "OK";
            this.winFormTranslator.SetTranslate(this.matrixButtonOk, true);
            this.matrixButtonOk.Click += new System.EventHandler(this.matrixButtonOk_Click);
            // 
            // matrixButtonCancel
            // 
            this.matrixButtonCancel.DisplaySubNavigationIcon = false;
            this.matrixButtonCancel.Location = new System.Drawing.Point(367, 310);
            this.matrixButtonCancel.Name = "matrixButtonCancel";
            this.matrixButtonCancel.Size = new System.Drawing.Size(120, 40);
            this.matrixButtonCancel.TabIndex = 14;
            this.matrixButtonCancel.Text = "Abbruch";
            this.winFormTranslator.SetTranslate(this.matrixButtonCancel, true);
            this.matrixButtonCancel.Click += new System.EventHandler(this.matrixButtonCancel_Click);
            // 
            // pmDataGroupPviVariables
            // 
            this.pmDataGroupPviVariables.Enabled = true;
            this.pmDataGroupPviVariables.PmDataViewName = "SetupView";
            this.pmDataGroupPviVariables.PmId = "System";
            this.pmDataGroupPviVariables.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupPviVariables_PmData);
            // 
            // panel1
            // 
            this.panel1.Location = new System.Drawing.Point(319, 294);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(312, 72);
            this.panel1.TabIndex = 15;
            // 
            // pmEditPviSourceStationNumber
            // 
            this.pmEditPviSourceStationNumber.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditPviSourceStationNumber.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
            this.pmEditPviSourceStationNumber.Location = new System.Drawing.Point(8, 72);
            this.pmEditPviSourceStationNumber.Name = "pmEditPviSourceStationNumber";
            this.pmEditPviSourceStationNumber.NavGroupId = "";
            this.pmEditPviSourceStationNumber.NavOperator = null;
            this.pmEditPviSourceStationNumber.PmAttributes = "";
            this.pmEditPviSourceStationNumber.PmDataViewName = "SetupView";
            this.pmEditPviSourceStationNumber.PmId = "System.PviSourceStationNumber";
            this.pmEditPviSourceStationNumber.PmMiniTouchKeyboardActive = false;
            this.pmEditPviSourceStationNumber.PmRowsOffset = 0;
            this.pmEditPviSourceStationNumber.ReadOnly = false;
            this.pmEditPviSourceStationNumber.Size = new System.Drawing.Size(624, 24);
            this.pmEditPviSourceStationNumber.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPviSourceStationNumber.TabIndex = 16;
            this.pmMiniTouchKeyboardController.SetTouchKeyboard(this.pmEditPviSourceStationNumber, true);
            this.pmEditPviSourceStationNumber.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEditPviStationNumber_PmValidating);
            // 
            // pmEditPviTargetStationNumber
            // 
            this.pmEditPviTargetStationNumber.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditPviTargetStationNumber.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
            this.pmEditPviTargetStationNumber.Location = new System.Drawing.Point(8, 104);
            this.pmEditPviTargetStationNumber.Name = "pmEditPviTargetStationNumber";
            this.pmEditPviTargetStationNumber.NavGroupId = "";
            this.pmEditPviTargetStationNumber.NavOperator = null;
            this.pmEditPviTargetStationNumber.PmAttributes = "";
            this.pmEditPviTargetStationNumber.PmDataViewName = "SetupView";
            this.pmEditPviTargetStationNumber.PmId = "System.PviTargetStationNumber";
            this.pmEditPviTargetStationNumber.PmMiniTouchKeyboardActive = false;
            this.pmEditPviTargetStationNumber.PmRowsOffset = 0;
            this.pmEditPviTargetStationNumber.ReadOnly = false;
            this.pmEditPviTargetStationNumber.Size = new System.Drawing.Size(624, 24);
            this.pmEditPviTargetStationNumber.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPviTargetStationNumber.TabIndex = 16;
            this.pmMiniTouchKeyboardController.SetTouchKeyboard(this.pmEditPviTargetStationNumber, true);
            this.pmEditPviTargetStationNumber.PmValidating += new de.dordato.pm.core.PmDataChangingEventHandler(this.pmEditPviStationNumber_PmValidating);
            // 
            // pmEditPlcIpAdress
            // 
            this.pmEditPlcIpAdress.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditPlcIpAdress.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
            this.pmEditPlcIpAdress.LabelSizeRel = 70;
            this.pmEditPlcIpAdress.Location = new System.Drawing.Point(8, 168);
            this.pmEditPlcIpAdress.Name = "pmEditPlcIpAdress";
            this.pmEditPlcIpAdress.NavGroupId = "";
            this.pmEditPlcIpAdress.NavOperator = null;
            this.pmEditPlcIpAdress.PmAttributes = "";
            this.pmEditPlcIpAdress.PmDataViewName = "SetupView";
            this.pmEditPlcIpAdress.PmId = "System.PviPlcIpAdress";
            this.pmEditPlcIpAdress.PmMiniTouchKeyboardActive = false;
            this.pmEditPlcIpAdress.PmRowsDisplayed = 4;
            this.pmEditPlcIpAdress.PmRowsOffset = 0;
            this.pmEditPlcIpAdress.ReadOnly = false;
            this.pmEditPlcIpAdress.Size = new System.Drawing.Size(448, 24);
            this.pmEditPlcIpAdress.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPlcIpAdress.TabIndex = 16;
            this.pmMiniTouchKeyboardController.SetTouchKeyboard(this.pmEditPlcIpAdress, true);
            // 
            // pmCheckBoxAutomaticPlcIpAdress
            // 
            this.pmCheckBoxAutomaticPlcIpAdress.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmCheckBoxAutomaticPlcIpAdress.ButtonBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutomaticPlcIpAdress.ButtonForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutomaticPlcIpAdress.DockPaddingEdit = new System.Drawing.Rectangle(2, 2, 2, 2);
            this.pmCheckBoxAutomaticPlcIpAdress.LabelSizeRel = 92;
            this.pmCheckBoxAutomaticPlcIpAdress.Location = new System.Drawing.Point(8, 136);
            this.pmCheckBoxAutomaticPlcIpAdress.Name = "pmCheckBoxAutomaticPlcIpAdress";
            this.pmCheckBoxAutomaticPlcIpAdress.NavGroupId = "";
            this.pmCheckBoxAutomaticPlcIpAdress.NavOperator = null;
            this.pmCheckBoxAutomaticPlcIpAdress.PmAttributes = "";
            this.pmCheckBoxAutomaticPlcIpAdress.PmDataViewName = "SetupView";
            this.pmCheckBoxAutomaticPlcIpAdress.PmId = "System.PviGetAutomaticIpAdress";
            this.pmCheckBoxAutomaticPlcIpAdress.PmRowsOffset = 0;
            this.pmCheckBoxAutomaticPlcIpAdress.ReadOnly = false;
            this.pmCheckBoxAutomaticPlcIpAdress.SelectedBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutomaticPlcIpAdress.SelectedForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxAutomaticPlcIpAdress.Size = new System.Drawing.Size(336, 24);
            this.pmCheckBoxAutomaticPlcIpAdress.TabIndex = 17;
            // 
            // pmEditPviLine
            // 
            this.pmEditPviLine.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmEditPviLine.Location = new System.Drawing.Point(8, 8);
            this.pmEditPviLine.Name = "pmEditPviLine";
            this.pmEditPviLine.NavGroupId = "";
            this.pmEditPviLine.NavOperator = null;
            this.pmEditPviLine.PmAttributes = "";
            this.pmEditPviLine.PmDataViewName = "SetupView";
            this.pmEditPviLine.PmId = "System.PviLine";
            this.pmEditPviLine.PmMiniTouchKeyboardActive = false;
            this.pmEditPviLine.PmRowsOffset = 0;
            this.pmEditPviLine.ReadOnly = false;
            this.pmEditPviLine.Size = new System.Drawing.Size(624, 24);
            this.pmEditPviLine.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPviLine.TabIndex = 13;
            // 
            // pmEditPlcTcpUdpPort
            // 
            this.pmEditPlcTcpUdpPort.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmEditPlcTcpUdpPort.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
            this.pmEditPlcTcpUdpPort.LabelSizeRel = 70;
            this.pmEditPlcTcpUdpPort.Location = new System.Drawing.Point(7, 200);
            this.pmEditPlcTcpUdpPort.Name = "pmEditPlcTcpUdpPort";
            this.pmEditPlcTcpUdpPort.NavGroupId = "";
            this.pmEditPlcTcpUdpPort.NavOperator = null;
            this.pmEditPlcTcpUdpPort.PmAttributes = "";
            this.pmEditPlcTcpUdpPort.PmDataViewName = "SetupView";
            this.pmEditPlcTcpUdpPort.PmId = "System.PviPlcTcpUdpPort";
            this.pmEditPlcTcpUdpPort.PmMiniTouchKeyboardActive = false;
            this.pmEditPlcTcpUdpPort.PmRowsOffset = 0;
            this.pmEditPlcTcpUdpPort.ReadOnly = false;
            this.pmEditPlcTcpUdpPort.Size = new System.Drawing.Size(448, 24);
            this.pmEditPlcTcpUdpPort.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPlcTcpUdpPort.TabIndex = 13;
            this.pmMiniTouchKeyboardController.SetTouchKeyboard(this.pmEditPlcTcpUdpPort, true);
            // 
            // pmEditPviResponseTimeout
            // 
            this.pmEditPviResponseTimeout.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmEditPviResponseTimeout.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Left;
            this.pmEditPviResponseTimeout.LabelSizeRel = 70;
            this.pmEditPviResponseTimeout.Location = new System.Drawing.Point(7, 232);
            this.pmEditPviResponseTimeout.Name = "pmEditPviResponseTimeout";
            this.pmEditPviResponseTimeout.NavGroupId = "";
            this.pmEditPviResponseTimeout.NavOperator = null;
            this.pmEditPviResponseTimeout.PmAttributes = "";
            this.pmEditPviResponseTimeout.PmDataViewName = "SetupView";
            this.pmEditPviResponseTimeout.PmId = "System.PviResponseTimeout";
            this.pmEditPviResponseTimeout.PmMiniTouchKeyboardActive = false;
            this.pmEditPviResponseTimeout.PmRowsOffset = 0;
            this.pmEditPviResponseTimeout.ReadOnly = false;
            this.pmEditPviResponseTimeout.Size = new System.Drawing.Size(448, 24);
            this.pmEditPviResponseTimeout.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditPviResponseTimeout.TabIndex = 13;
            // 
            // PagePviSettings
            // 
            this.Controls.Add(this.pmCheckBoxAutomaticPlcIpAdress);
            this.Controls.Add(this.matrixButtonOk);
            this.Controls.Add(this.pmEditPviInterface);
            this.Controls.Add(this.pmEditActivateAxis);
            this.Controls.Add(this.matrixButtonCancel);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pmEditPviSourceStationNumber);
            this.Controls.Add(this.pmEditPviTargetStationNumber);
            this.Controls.Add(this.pmEditPlcIpAdress);
            this.Controls.Add(this.pmEditPviLine);
            this.Controls.Add(this.pmEditPviResponseTimeout);
            this.Controls.Add(this.pmEditPlcTcpUdpPort);
            this.Name = "PagePviSettings";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviInterface)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivateAxis)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroupPviVariables)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviSourceStationNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviTargetStationNumber)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPlcIpAdress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxAutomaticPlcIpAdress)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviLine)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPlcTcpUdpPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditPviResponseTimeout)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion
        #region EventHandler
        private void navigationHelper_Activated(object sender, System.EventArgs e)
        {
            // panel1 spans x 319–631 and y 294–366, which covers both buttons at y 310–350.
            // SendToBack therefore hides them behind the panel when task buttons serve as function
            // keys. BringToFront shows them again otherwise.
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
            
            // If any lookup throws, the exception goes to HandleException. Keys assigned before
            // the failure keep their new values, and the rest keep their previous ones (None on
            // the first activation).
            try
            {
                de.dordato.winforms.NavNode navNode = this.navigationHelper.NavNode;
                this.keyOk = de.dordato.winforms.NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
                this.keyCancel = de.dordato.winforms.NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyCancel"));
                this.keyMessageBoxOk = de.dordato.winforms.NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyMessageBoxOk"));
                this.keyMessageBoxCancel = de.dordato.winforms.NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyMessageBoxCancel"));
            }
            catch(Exception ex)
            {
                MF.Services.HandleException(ex);
            }
            
            // Clearing the flag here means changes noticed before this activation do not trigger
            // the restart notice.
            bPviParamChanged = false;
            
            
        }

        /// <summary>
        /// Routing through PerformClick means a function key runs exactly the same handler as
        /// tapping the button.
        /// </summary>
        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyData == keyOk)
            {
                matrixButtonOk.PerformClick();
            }
            else if (e.KeyData == keyCancel)
            {
                matrixButtonCancel.PerformClick();
            }
        }

        private void matrixButtonCancel_Click(object sender, System.EventArgs e)
        {
            // Cleared first, so leaving through Cancel does not show the restart notice in
            // navigationHelper_DeActivating.
            bPviParamChanged = false;

            // Check for changed data
            string[] categories = de.dordato.pm.winforms.WinFormPmUtils.GetAllCategoriesOfPmControls(this);
            bool bDataChanged = false;
            // Every category is checked without breaking early; a single dirty category is enough
            // to ask for confirmation.
            foreach (string category in categories)
            {
                if (MF.Services.PmDataViewForSetup.IsDirty(category))
                {
                    bDataChanged = true;
                }
            }

            if(bDataChanged)
            {
                PageMessageBox pageMessageBox = new PageMessageBox();
                pageMessageBox.MessageBoxButtons = MessageBoxButtons.OKCancel;
                pageMessageBox.MessageBoxIcon = MessageBoxIcon.Exclamation;
                pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("Einstellungen wurden geändert!");
                pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Wollen Sie die Änderungen wirklich verwerfen?");
                // Holds the enum names of the message-box OK and Cancel keys joined by ';', with
                // OK first.
                pageMessageBox.FKeyAssignment = keyMessageBoxOk.ToString() + ";" + keyMessageBoxCancel.ToString();
                // The answer is not returned here; it arrives later in processDialogResult through
                // the handler.
                MF.Services.NavigationController.ShowDialogBegin(pageMessageBox, new de.dordato.winforms.DialogResultHandler(this.processDialogResult));
            }
            else
            {
                // Nothing is dirty, so the page returns straight to its parent without asking.
                MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
            }
        }

        /// <summary>
        /// OK means the user confirmed discarding. The page reloads every bound PmId from the setup
        /// view so that the edits are dropped, ends the dialog and returns to the parent. Any other
        /// answer ends the dialog and stays on the page with the edits kept.
        /// </summary>
        private void processDialogResult(System.Windows.Forms.DialogResult dialogResult)
        {
            if (dialogResult.Equals(DialogResult.OK))
            {
                // reload pm-values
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
		/// <summary>
		/// Saves every category found on the page without confirmation. bPviParamChanged is left as
		/// it is, so navigating away can still raise the restart notice.
		/// </summary>
		private void matrixButtonOk_Click(object sender, System.EventArgs e)
		{
            // save pm-values
            string[] categories = de.dordato.pm.winforms.WinFormPmUtils.GetAllCategoriesOfPmControls(this);
            foreach (string category in categories)
            {
                MF.Services.PmDataViewForSetup.Save(category);
            }

            MF.Services.MatrixTaskBar.NavigationController.NavigateToParent();
		}
        /// <summary>
        /// The event is never cancelled, so navigation always proceeds. The notice has a single OK
        /// key and no result handler.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bPviParamChanged)
            {
                PageMessageBox pageMessageBox = new PageMessageBox();
                pageMessageBox.MessageBoxButtons = MessageBoxButtons.OK;
                pageMessageBox.MessageBoxIcon = MessageBoxIcon.Asterisk;
                pageMessageBox.MessageBoxTitle = MF.Services.TranslateServiceGeneral.Translate("PVI - Systemeinstellungen wurden verändert!");
                pageMessageBox.MessageBoxText = MF.Services.TranslateServiceGeneral.Translate("Diese Änderung wirkt sich erst nach einem Neustart der Anwendung aus.");
                pageMessageBox.FKeyAssignment = keyMessageBoxOk.ToString();
                MF.Services.MatrixTaskBar.NavigationController.ShowDialogBegin(pageMessageBox, null);
            }
        }
        #endregion

        /// <summary>
        /// Runs whenever the data group delivers items. Each branch compares an item's first value
        /// with the stored previous value and then stores the new one.
        /// </summary>
        private void pmDataGroupPviVariables_PmData(object sender, de.dordato.pm.core.PmDataEventArgs e)
        {
            // If setup parameters are changed inform user
            foreach (de.dordato.pm.core.PmDataItem pmItem in e.PmDataItems)
            {
                if (pmItem.PmId.Equals("System.PviLine"))
                {
                    if (this.NavigationHelper.Active &&
                        sPrevPviLine != pmItem.GetValue(0))
                    {
                        bPviParamChanged = true;
                    }
                    sPrevPviLine = pmItem.GetValue(0);
                }
                else if (pmItem.PmId.Equals("System.PviInterface"))
                {
                    if (this.NavigationHelper.Active &&
                        sPrevPviInterface != pmItem.GetValue(0))
                    {
                        bPviParamChanged = true;
                    }
                    sPrevPviInterface = pmItem.GetValue(0);
                }
                else if (pmItem.PmId.Equals("System.PviSourceStationNumber"))
                {
                    if (this.NavigationHelper.Active &&
                        sPrevPviSourceStationNumber != pmItem.GetValue(0))
                    {
                        bPviParamChanged = true;
                    }
                    sPrevPviSourceStationNumber = pmItem.GetValue(0);
                }
                else if (pmItem.PmId.Equals("System.PviTargetStationNumber"))
                {
                    if (this.NavigationHelper.Active &&
                        sPrevPviTargetStationNumber != pmItem.GetValue(0))
                    {
                        bPviParamChanged = true;
                    }
                    sPrevPviTargetStationNumber = pmItem.GetValue(0);
                }
                else if (pmItem.PmId.Equals("System.PviGetAutomaticIpAdress"))
                {
                    // This branch has no Active check. The IP field's state therefore follows the
                    // checkbox value whenever it changes, and the change flag is raised even while
                    // the page is inactive.
                    if (sPrevPviGetAutomaticIpAdress != pmItem.GetValue(0))
                    {
                        bPviParamChanged = true;
                        // Value "1" makes the IP field read-only and disabled; any other value
                        // enables it and makes it editable.
                        if (pmItem.GetValue(0).Equals("1")) // Automatic setting -> make PmEdit-Field ReadOnly
                        {
                            pmEditPlcIpAdress.ReadOnly = true;
                            pmEditPlcIpAdress.Enabled = false;
                        }
                        else
                        {
                            pmEditPlcIpAdress.Enabled = true;
                            pmEditPlcIpAdress.ReadOnly = false;
                        }
                    }
                    sPrevPviGetAutomaticIpAdress = pmItem.GetValue(0);
                }
                else if (pmItem.PmId.Equals("System.PviPlcIpAdress"))
                {
                    // Only while the page is active are the four values compared and copied. For
                    // example, if the stored values are {0,0,0,0} and the item delivers
                    // 192,168,0,1, then indexes 0, 1 and 3 are updated and the flag is set.
                    // Deliveries made while the page is inactive leave the stored values
                    // untouched.
                    if (this.NavigationHelper.Active)
                    {
                        bool equal = true;
                        for (int index = 0; index < nPrevPviPlcIpAdress.Length; index++)
                        {
                            int compareValue = pmItem.GetValueInt(index);
                            if (compareValue != nPrevPviPlcIpAdress[index])
                            {
                                nPrevPviPlcIpAdress[index] = compareValue;
                                equal = false;
                            }
                        }

                        if(!equal)
                        {
                            bPviParamChanged = true;
                        }
                    }
                }
                else if (pmItem.PmId.Equals("System.PviPlcTcpUdpPort"))
                {
                    if (this.NavigationHelper.Active &&
                        sPrevPviTcpUdpPort != pmItem.GetValue(0))
                    {
                        bPviParamChanged = true;
                    }
                    sPrevPviTcpUdpPort = pmItem.GetValue(0);
                }
            }
        }

        /// <summary>
        /// Shared by the source and target station fields. An empty value is accepted. The edit is
        /// cancelled when the conversion throws or when the number lies outside -1..255; for
        /// example, "256" is rejected and "-1" is accepted.
        /// </summary>
        private void pmEditPviStationNumber_PmValidating(object sender, de.dordato.pm.core.PmDataChangingEventArgs e)
        {
            // test on only numbers (if new value is not empty which is the default value in this case)
            if (e.NewValue != "")
            {
                try
                {
                    int stationNumber = de.dordato.pm.core.PmConversion.ToInt(e.NewValue);
                    if(stationNumber < - 1 || stationNumber > 255)
                    {
                        e.Cancel = true;
                    }
                }
                catch
                {
                    e.Cancel = true;
                }
            }
        }
	}
}
