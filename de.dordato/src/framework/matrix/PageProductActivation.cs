/*
 * Provides a settings page for activating the product licence. Edit controls are bound by id to a
 * "System" data group, and a button sends the stored licence id, product code and hashed online
 * credentials to a licensing service. When the page is activated, the hardware list fills the
 * network address selector. Each change in the "System" group runs pmDataGroupSystem_PmData, which
 * enables fields and sets the coloured activation status line. A successful online activation
 * writes the returned activation code and licence back into the setup data and raises
 * ProductActivated. Only one instance may exist, reached through Instance, and every dialog goes
 * through one reused timeout message box.
 */
namespace de.dordato.framework.matrix
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using de.priritix.ls.Licencing;
    using de.dordato.pm.core;
    using de.dordato.pm.winforms;
    using de.dordato.util;
    using de.dordato.winforms;

    using System.Web.Security; //for ASP.NET Security Framework

    /// <summary>
    /// Matrix setup page.
    /// </summary>
    [ToolboxItem(false)]
    public class PageProductActivation : Page
    {
        private MatrixButton matrixButtonActivate;
        private de.dordato.pm.winforms.PmEdit pmEditActivationCode;
        private de.dordato.pm.winforms.PmEdit pmEditProductCode;
        private System.Windows.Forms.TextBox textBoxHardwareConfig;
        private de.dordato.pm.winforms.PmDataGroup pmDataGroupSystem;
        /// <summary>
        /// Selector whose item lists are refilled from the hardware configuration when the page is
        /// activated and when the product code changes.
        /// </summary>
        private de.dordato.pm.winforms.PmEdit pmEditMacAddrForProductCode;
        private de.dordato.pm.winforms.PmEdit pmEditLicenceId;
        private de.dordato.winforms.FlexBox flexBoxMatrixActivation;
        private de.dordato.pm.winforms.PmEdit pmEditMatrixLicence;
        /// <summary>
        /// Read-only status line; its text and colour are set by pmDataGroupSystem_PmData and its
        /// text is retranslated on language change.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxActivationStatus;
        private de.dordato.winforms.FlexBox flexBoxOnlineActivation;
        private de.dordato.pm.winforms.PmEdit pmEditProxyServerUrl;
        private de.dordato.pm.winforms.PmEdit pmEditLicenceValidity;
        private de.dordato.pm.winforms.PmCheckBox pmCheckBoxUseProxyServer;
        private de.dordato.pm.winforms.PmEdit pmEditProxyServerUsername;
        private de.dordato.pm.winforms.PmEdit pmEditProxyServerAuthScheme;
        private de.dordato.pm.winforms.PmEdit pmEditProxyServerDomain;
        private de.dordato.pm.winforms.PmEdit pmEditProxyServerPassword;
        private de.dordato.pm.winforms.PmEdit pmEditOnlineActivationUsername;
        private de.dordato.pm.winforms.PmEdit pmEditOnlineActivationPassword;
        private de.dordato.pm.winforms.PmEdit pmEditOnlineActivationCustomerName;
        private MatrixButton matrixButtonNavigateBack;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Object used to display Messageboxes on a remote controlled PC after login.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="sMessageText"></param>
        /// <param name="sMessageTitle"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        public DialogResult MessageBoxShow(IWin32Window owner, string sMessageText, string sMessageTitle, MessageBoxButtons buttons, MessageBoxIcon icon, float fTimeout, DialogResult dialogResultOnTimeout)
        {
            // The form is created on first use and reused for all later messages; only its fixed
            // layout settings are applied at creation.
            if (formMessageBoxWithTimeout == null)
            {
                formMessageBoxWithTimeout = new FormMessageBoxWithTimeout();
                formMessageBoxWithTimeout.ButtonRelHeight = 20;
                formMessageBoxWithTimeout.ButtonSpacing = 10;
                formMessageBoxWithTimeout.MessageTitleTextHintFont = MF.Services.NormalTextFont;
            }

            // All per-message properties are set on every call, so nothing from the previous
            // message carries over to the next one.
            formMessageBoxWithTimeout.TimeOut = fTimeout;
            formMessageBoxWithTimeout.DialogResultOnTimeOut = dialogResultOnTimeout;

            formMessageBoxWithTimeout.MessageBoxText = sMessageText;
            formMessageBoxWithTimeout.MessageBoxTitle = sMessageTitle;
            formMessageBoxWithTimeout.MessageBoxButtons = buttons;
            formMessageBoxWithTimeout.MessageBoxIcon = icon;

            return formMessageBoxWithTimeout.ShowDialogUsingTaskBar(owner);
        }

        /// <summary>
        /// Untranslated status text last shown, kept so winFormTranslator_AfterLanguageChange can
        /// translate it again into the new language; empty until the first status update.
        /// </summary>
        string sActivationStatus = "";

        /// <summary>
        /// Nesting depth of pmDataGroupSystem_PmData. Values written to the setup data inside the
        /// handler can raise it again, and only the outermost call, at depth 1, does any work.
        /// </summary>
        int nPmDataGroupSystem_EntranceCount = 0;

        /// <summary>
        /// Created lazily by MessageBoxShow and shared by all its calls.
        /// </summary>
        FormMessageBoxWithTimeout formMessageBoxWithTimeout = null;

        #region Singleton
        /// <summary>
        /// Set by the first constructor call and never reset, not even in Dispose, so every later
        /// construction throws.
        /// </summary>
        private static PageProductActivation _Instance = null;

        public PageProductActivation()
        {
            // Controls are built before the singleton check, so a second construction builds them
            // and then throws.
            this.InitializeComponent();

            // Make it a singleton
            if (_Instance == null)
            {
                _Instance = this;
            }
            else
            {
                throw new ApplicationException("Singleton instantiated twice");
            }
        }

        /// <summary>
        /// Returns the only instance of this page.
        /// </summary>
		public static PageProductActivation Instance
        {
            // Null until the constructor has run once.
            [System.Diagnostics.DebuggerStepThrough]
            get { return _Instance; }
        }
        #endregion Singleton

        #region Dispose and InitializeComponent

        /// <summary>
        /// Releases the component container that pmDataGroupSystem was created with, but only on a
        /// Dispose() call and not on a finalizer pass, where disposing is false.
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

        /// <summary>
        /// Builds two framed groups. The first holds the licence data: licence id, network address,
        /// product code, activation code, licence, validity, hardware text and status line. The
        /// second holds the online activation fields: proxy settings, customer name, user name,
        /// password, and the back and activate buttons. Each data-bound control names view
        /// "SetupView" and a "System." id, which the handlers below read and write by the same
        /// name. Init and layout are suspended during set-up and resumed at the end, so properties
        /// apply as a batch.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new global::System.ComponentModel.Container();
            this.matrixButtonActivate = new MatrixButton();
            this.pmEditActivationCode = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProductCode = new de.dordato.pm.winforms.PmEdit();
            this.textBoxHardwareConfig = new System.Windows.Forms.TextBox();
            this.pmDataGroupSystem = new de.dordato.pm.winforms.PmDataGroup(this.components);
            this.pmEditMacAddrForProductCode = new de.dordato.pm.winforms.PmEdit();
            this.pmEditLicenceId = new de.dordato.pm.winforms.PmEdit();
            this.flexBoxMatrixActivation = new de.dordato.winforms.FlexBox();
            this.textBoxActivationStatus = new System.Windows.Forms.TextBox();
            this.pmEditLicenceValidity = new de.dordato.pm.winforms.PmEdit();
            this.pmEditMatrixLicence = new de.dordato.pm.winforms.PmEdit();
            this.flexBoxOnlineActivation = new de.dordato.winforms.FlexBox();
            this.pmCheckBoxUseProxyServer = new de.dordato.pm.winforms.PmCheckBox();
            this.matrixButtonNavigateBack = new MatrixButton();
            this.pmEditProxyServerDomain = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProxyServerPassword = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProxyServerUsername = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProxyServerAuthScheme = new de.dordato.pm.winforms.PmEdit();
            this.pmEditOnlineActivationPassword = new de.dordato.pm.winforms.PmEdit();
            this.pmEditOnlineActivationCustomerName = new de.dordato.pm.winforms.PmEdit();
            this.pmEditOnlineActivationUsername = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProxyServerUrl = new de.dordato.pm.winforms.PmEdit();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivationCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProductCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroupSystem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMacAddrForProductCode)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditLicenceId)).BeginInit();
            this.flexBoxMatrixActivation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditLicenceValidity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMatrixLicence)).BeginInit();
            this.flexBoxOnlineActivation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxUseProxyServer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerDomain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerUsername)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerAuthScheme)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditOnlineActivationPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditOnlineActivationCustomerName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditOnlineActivationUsername)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerUrl)).BeginInit();
            this.SuspendLayout();
            //
            // navigationHelper
            //
            this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            // 
            // matrixButtonActivate
            // 
            this.matrixButtonActivate.DisplaySubNavigationIcon = false;
            this.matrixButtonActivate.Location = new System.Drawing.Point(477, 118);
            this.matrixButtonActivate.Name = "matrixButtonActivate";
            this.matrixButtonActivate.Size = new System.Drawing.Size(154, 40);
            this.matrixButtonActivate.TabIndex = 11;
            this.matrixButtonActivate.Text = "Produkt online aktivieren";
            this.winFormTranslator.SetTranslate(this.matrixButtonActivate, true);
            this.matrixButtonActivate.Click += new System.EventHandler(this.matrixButtonActivate_Click);
            this.pmEditActivationCode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditActivationCode.LabelSizeRel = 60;
            this.pmEditActivationCode.Location = new System.Drawing.Point(7, 90);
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
            this.pmEditProductCode.LabelSizeRel = 35;
            this.pmEditProductCode.Location = new System.Drawing.Point(7, 66);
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
            this.textBoxHardwareConfig.ScrollBars = ScrollBars.Vertical;
            this.textBoxHardwareConfig.Size = new System.Drawing.Size(259, 170);
            this.textBoxHardwareConfig.TabIndex = 12;
            //
            // pmDataGroupSystem
            //
            this.pmDataGroupSystem.Enabled = true;
            this.pmDataGroupSystem.PmDataViewName = "SetupView";
            this.pmDataGroupSystem.PmId = "System";
            this.pmDataGroupSystem.PmData += new de.dordato.pm.core.PmDataEventHandler(this.pmDataGroupSystem_PmData);

            // 
            // pmEditMacAddrForProductCode
            // 
            this.pmEditMacAddrForProductCode.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditMacAddrForProductCode.LabelSizeRel = 60;
            this.pmEditMacAddrForProductCode.Location = new System.Drawing.Point(7, 42);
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
            this.pmEditLicenceId.LabelSizeRel = 60;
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
            this.flexBoxMatrixActivation.Controls.Add(this.textBoxActivationStatus);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditLicenceValidity);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditMatrixLicence);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditLicenceId);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditProductCode);
            this.flexBoxMatrixActivation.Controls.Add(this.textBoxHardwareConfig);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditMacAddrForProductCode);
            this.flexBoxMatrixActivation.Controls.Add(this.pmEditActivationCode);
            this.flexBoxMatrixActivation.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBoxMatrixActivation.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBoxMatrixActivation.Location = new System.Drawing.Point(3, 3);
            this.flexBoxMatrixActivation.Name = "flexBoxMatrixActivation";
            this.flexBoxMatrixActivation.Size = new System.Drawing.Size(634, 181);
            this.flexBoxMatrixActivation.TabIndex = 15;
            this.flexBoxMatrixActivation.Text = "Matrix Lizenzdaten";
            this.winFormTranslator.SetTranslate(this.flexBoxMatrixActivation, true);
            // 
            // textBoxActivationStatus
            // 
            this.textBoxActivationStatus.BackColor = System.Drawing.SystemColors.ControlDark;
            this.textBoxActivationStatus.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxActivationStatus.Location = new System.Drawing.Point(3, 162);
            this.textBoxActivationStatus.Name = "textBoxActivationStatus";
            this.textBoxActivationStatus.ReadOnly = true;
            this.textBoxActivationStatus.Size = new System.Drawing.Size(364, 13);
            this.textBoxActivationStatus.TabIndex = 14;
            this.textBoxActivationStatus.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.textBoxActivationStatus.DoubleClick += new System.EventHandler(this.textBoxActivationStatus_DoubleClick);
            // 
            // pmEditLicenceValidity
            // 
            this.pmEditLicenceValidity.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditLicenceValidity.LabelSizeRel = 60;
            this.pmEditLicenceValidity.Location = new System.Drawing.Point(7, 138);
            this.pmEditLicenceValidity.Name = "pmEditLicenceValidity";
            this.pmEditLicenceValidity.NavGroupId = "";
            this.pmEditLicenceValidity.NavOperator = null;
            this.pmEditLicenceValidity.PmAttributes = "";
            this.pmEditLicenceValidity.PmDataViewName = "SetupView";
            this.pmEditLicenceValidity.PmId = "System.LicenceValidity";
            this.pmEditLicenceValidity.PmMiniTouchKeyboardActive = false;
            this.pmEditLicenceValidity.PmRowsOffset = 0;
            this.pmEditLicenceValidity.ReadOnly = true;
            this.pmEditLicenceValidity.Size = new System.Drawing.Size(360, 24);
            this.pmEditLicenceValidity.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditLicenceValidity.TabIndex = 7;
            // 
            // pmEditMatrixLicence
            // 
            this.pmEditMatrixLicence.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditMatrixLicence.LabelSizeRel = 60;
            this.pmEditMatrixLicence.Location = new System.Drawing.Point(7, 114);
            this.pmEditMatrixLicence.Name = "pmEditMatrixLicence";
            this.pmEditMatrixLicence.NavGroupId = "";
            this.pmEditMatrixLicence.NavOperator = null;
            this.pmEditMatrixLicence.PmAttributes = "";
            this.pmEditMatrixLicence.PmDataViewName = "SetupView";
            this.pmEditMatrixLicence.PmId = "System.MatrixLicence";
            this.pmEditMatrixLicence.PmMiniTouchKeyboardActive = false;
            this.pmEditMatrixLicence.PmRowsOffset = 0;
            this.pmEditMatrixLicence.ReadOnly = false;
            this.pmEditMatrixLicence.Size = new System.Drawing.Size(360, 24);
            this.pmEditMatrixLicence.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditMatrixLicence.TabIndex = 7;
            // 
            // flexBoxOnlineActivation
            // 
            this.flexBoxOnlineActivation.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
            this.flexBoxOnlineActivation.Controls.Add(this.pmCheckBoxUseProxyServer);
            this.flexBoxOnlineActivation.Controls.Add(this.matrixButtonNavigateBack);
            this.flexBoxOnlineActivation.Controls.Add(this.matrixButtonActivate);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditProxyServerDomain);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditProxyServerPassword);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditProxyServerUsername);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditProxyServerAuthScheme);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditOnlineActivationPassword);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditOnlineActivationCustomerName);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditOnlineActivationUsername);
            this.flexBoxOnlineActivation.Controls.Add(this.pmEditProxyServerUrl);
            this.flexBoxOnlineActivation.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexBoxOnlineActivation.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
            this.flexBoxOnlineActivation.Location = new System.Drawing.Point(3, 190);
            this.flexBoxOnlineActivation.Name = "flexBoxOnlineActivation";
            this.flexBoxOnlineActivation.Size = new System.Drawing.Size(634, 163);
            this.flexBoxOnlineActivation.TabIndex = 15;
            this.flexBoxOnlineActivation.Text = "Online-Aktivierung";
            this.winFormTranslator.SetTranslate(this.flexBoxOnlineActivation, true);
            // 
            // pmCheckBoxUseProxyServer
            // 
            this.pmCheckBoxUseProxyServer.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
            this.pmCheckBoxUseProxyServer.ButtonBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxUseProxyServer.ButtonForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxUseProxyServer.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pmCheckBoxUseProxyServer.DockPaddingEdit = new System.Drawing.Rectangle(2, 2, 2, 2);
            this.pmCheckBoxUseProxyServer.LabelSizeRel = 80;
            this.pmCheckBoxUseProxyServer.Location = new System.Drawing.Point(135, 3);
            this.pmCheckBoxUseProxyServer.Name = "pmCheckBoxUseProxyServer";
            this.pmCheckBoxUseProxyServer.NavGroupId = "";
            this.pmCheckBoxUseProxyServer.NavOperator = null;
            this.pmCheckBoxUseProxyServer.PmAttributes = "";
            this.pmCheckBoxUseProxyServer.PmDataViewName = "SetupView";
            this.pmCheckBoxUseProxyServer.PmId = "System.UseProxyServer";
            this.pmCheckBoxUseProxyServer.PmRowsOffset = 0;
            this.pmCheckBoxUseProxyServer.ReadOnly = false;
            this.pmCheckBoxUseProxyServer.SelectedBackColor = System.Drawing.Color.Empty;
            this.pmCheckBoxUseProxyServer.SelectedForeColor = System.Drawing.Color.Empty;
            this.pmCheckBoxUseProxyServer.Size = new System.Drawing.Size(180, 32);
            this.pmCheckBoxUseProxyServer.TabIndex = 12;
            // 
            // matrixButtonNavigateBack
            // 
            this.matrixButtonNavigateBack.DisplaySubNavigationIcon = false;
            this.matrixButtonNavigateBack.Location = new System.Drawing.Point(323, 118);
            this.matrixButtonNavigateBack.Name = "matrixButtonNavigateBack";
            this.matrixButtonNavigateBack.Size = new System.Drawing.Size(148, 40);
            this.matrixButtonNavigateBack.TabIndex = 11;
            this.matrixButtonNavigateBack.Text = "Zurück";
            this.winFormTranslator.SetTranslate(this.matrixButtonNavigateBack, true);
            this.matrixButtonNavigateBack.Click += new System.EventHandler(this.matrixButtonNavigateBack_Click);
            // 
            // pmEditProxyServerDomain
            // 
            this.pmEditProxyServerDomain.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProxyServerDomain.Location = new System.Drawing.Point(7, 137);
            this.pmEditProxyServerDomain.Name = "pmEditProxyServerDomain";
            this.pmEditProxyServerDomain.NavGroupId = "";
            this.pmEditProxyServerDomain.NavOperator = null;
            this.pmEditProxyServerDomain.PmAttributes = "";
            this.pmEditProxyServerDomain.PmDataViewName = "SetupView";
            this.pmEditProxyServerDomain.PmId = "System.ProxyServerDomain";
            this.pmEditProxyServerDomain.PmMiniTouchKeyboardActive = false;
            this.pmEditProxyServerDomain.PmRowsOffset = 0;
            this.pmEditProxyServerDomain.ReadOnly = false;
            this.pmEditProxyServerDomain.Size = new System.Drawing.Size(308, 24);
            this.pmEditProxyServerDomain.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProxyServerDomain.TabIndex = 7;
            // 
            // pmEditProxyServerPassword
            // 
            this.pmEditProxyServerPassword.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProxyServerPassword.Location = new System.Drawing.Point(7, 113);
            this.pmEditProxyServerPassword.Name = "pmEditProxyServerPassword";
            this.pmEditProxyServerPassword.NavGroupId = "";
            this.pmEditProxyServerPassword.NavOperator = null;
            this.pmEditProxyServerPassword.PmAttributes = "";
            this.pmEditProxyServerPassword.PmDataViewName = "SetupView";
            this.pmEditProxyServerPassword.PmId = "System.ProxyServerPassword";
            this.pmEditProxyServerPassword.PmMiniTouchKeyboardActive = false;
            this.pmEditProxyServerPassword.PmRowsOffset = 0;
            this.pmEditProxyServerPassword.ReadOnly = false;
            this.pmEditProxyServerPassword.Size = new System.Drawing.Size(308, 24);
            this.pmEditProxyServerPassword.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProxyServerPassword.TabIndex = 7;
            // 
            // pmEditProxyServerUsername
            // 
            this.pmEditProxyServerUsername.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProxyServerUsername.Location = new System.Drawing.Point(7, 89);
            this.pmEditProxyServerUsername.Name = "pmEditProxyServerUsername";
            this.pmEditProxyServerUsername.NavGroupId = "";
            this.pmEditProxyServerUsername.NavOperator = null;
            this.pmEditProxyServerUsername.PmAttributes = "";
            this.pmEditProxyServerUsername.PmDataViewName = "SetupView";
            this.pmEditProxyServerUsername.PmId = "System.ProxyServerUsername";
            this.pmEditProxyServerUsername.PmMiniTouchKeyboardActive = false;
            this.pmEditProxyServerUsername.PmRowsOffset = 0;
            this.pmEditProxyServerUsername.ReadOnly = false;
            this.pmEditProxyServerUsername.Size = new System.Drawing.Size(308, 24);
            this.pmEditProxyServerUsername.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProxyServerUsername.TabIndex = 7;
            // 
            // pmEditProxyServerAuthScheme
            // 
            this.pmEditProxyServerAuthScheme.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProxyServerAuthScheme.Location = new System.Drawing.Point(7, 65);
            this.pmEditProxyServerAuthScheme.Name = "pmEditProxyServerAuthScheme";
            this.pmEditProxyServerAuthScheme.NavGroupId = "";
            this.pmEditProxyServerAuthScheme.NavOperator = null;
            this.pmEditProxyServerAuthScheme.PmAttributes = "";
            this.pmEditProxyServerAuthScheme.PmDataViewName = "SetupView";
            this.pmEditProxyServerAuthScheme.PmId = "System.ProxyServerAuthScheme";
            this.pmEditProxyServerAuthScheme.PmMiniTouchKeyboardActive = false;
            this.pmEditProxyServerAuthScheme.PmRowsOffset = 0;
            this.pmEditProxyServerAuthScheme.ReadOnly = false;
            this.pmEditProxyServerAuthScheme.Size = new System.Drawing.Size(308, 24);
            this.pmEditProxyServerAuthScheme.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProxyServerAuthScheme.TabIndex = 7;
            // 
            // pmEditOnlineActivationPassword
            // 
            this.pmEditOnlineActivationPassword.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditOnlineActivationPassword.Location = new System.Drawing.Point(321, 75);
            this.pmEditOnlineActivationPassword.Name = "pmEditOnlineActivationPassword";
            this.pmEditOnlineActivationPassword.NavGroupId = "";
            this.pmEditOnlineActivationPassword.NavOperator = null;
            this.pmEditOnlineActivationPassword.PmAttributes = "";
            this.pmEditOnlineActivationPassword.PmDataViewName = "SetupView";
            this.pmEditOnlineActivationPassword.PmId = "System.OnlineActivationPassword";
            this.pmEditOnlineActivationPassword.PmMiniTouchKeyboardActive = false;
            this.pmEditOnlineActivationPassword.PmRowsOffset = 0;
            this.pmEditOnlineActivationPassword.ReadOnly = false;
            this.pmEditOnlineActivationPassword.Size = new System.Drawing.Size(308, 32);
            this.pmEditOnlineActivationPassword.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditOnlineActivationPassword.TabIndex = 7;
            // 
            // pmEditOnlineActivationCustomerName
            // 
            this.pmEditOnlineActivationCustomerName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditOnlineActivationCustomerName.Location = new System.Drawing.Point(321, 11);
            this.pmEditOnlineActivationCustomerName.Name = "pmEditOnlineActivationCustomerName";
            this.pmEditOnlineActivationCustomerName.NavGroupId = "";
            this.pmEditOnlineActivationCustomerName.NavOperator = null;
            this.pmEditOnlineActivationCustomerName.PmAttributes = "";
            this.pmEditOnlineActivationCustomerName.PmDataViewName = "SetupView";
            this.pmEditOnlineActivationCustomerName.PmId = "System.OnlineActivationCustomerName";
            this.pmEditOnlineActivationCustomerName.PmMiniTouchKeyboardActive = false;
            this.pmEditOnlineActivationCustomerName.PmRowsOffset = 0;
            this.pmEditOnlineActivationCustomerName.ReadOnly = false;
            this.pmEditOnlineActivationCustomerName.Size = new System.Drawing.Size(308, 32);
            this.pmEditOnlineActivationCustomerName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditOnlineActivationCustomerName.TabIndex = 7;
            // 
            // pmEditOnlineActivationUsername
            // 
            this.pmEditOnlineActivationUsername.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditOnlineActivationUsername.Location = new System.Drawing.Point(321, 43);
            this.pmEditOnlineActivationUsername.Name = "pmEditOnlineActivationUsername";
            this.pmEditOnlineActivationUsername.NavGroupId = "";
            this.pmEditOnlineActivationUsername.NavOperator = null;
            this.pmEditOnlineActivationUsername.PmAttributes = "";
            this.pmEditOnlineActivationUsername.PmDataViewName = "SetupView";
            this.pmEditOnlineActivationUsername.PmId = "System.OnlineActivationUsername";
            this.pmEditOnlineActivationUsername.PmMiniTouchKeyboardActive = false;
            this.pmEditOnlineActivationUsername.PmRowsOffset = 0;
            this.pmEditOnlineActivationUsername.ReadOnly = false;
            this.pmEditOnlineActivationUsername.Size = new System.Drawing.Size(308, 32);
            this.pmEditOnlineActivationUsername.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditOnlineActivationUsername.TabIndex = 7;
            // 
            // pmEditProxyServerUrl
            // 
            this.pmEditProxyServerUrl.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProxyServerUrl.Location = new System.Drawing.Point(7, 41);
            this.pmEditProxyServerUrl.Name = "pmEditProxyServerUrl";
            this.pmEditProxyServerUrl.NavGroupId = "";
            this.pmEditProxyServerUrl.NavOperator = null;
            this.pmEditProxyServerUrl.PmAttributes = "";
            this.pmEditProxyServerUrl.PmDataViewName = "SetupView";
            this.pmEditProxyServerUrl.PmId = "System.ProxyServerUrl";
            this.pmEditProxyServerUrl.PmMiniTouchKeyboardActive = false;
            this.pmEditProxyServerUrl.PmRowsOffset = 0;
            this.pmEditProxyServerUrl.ReadOnly = false;
            this.pmEditProxyServerUrl.Size = new System.Drawing.Size(308, 24);
            this.pmEditProxyServerUrl.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProxyServerUrl.TabIndex = 7;
            // 
            // PageProductActivation
            // 
            this.Controls.Add(this.flexBoxOnlineActivation);
            this.Controls.Add(this.flexBoxMatrixActivation);
            this.Name = "PageProductActivation";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivationCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProductCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmDataGroupSystem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMacAddrForProductCode)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditLicenceId)).EndInit();
            this.flexBoxMatrixActivation.ResumeLayout(false);
            this.flexBoxMatrixActivation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditLicenceValidity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditMatrixLicence)).EndInit();
            this.flexBoxOnlineActivation.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pmCheckBoxUseProxyServer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerDomain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerUsername)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerAuthScheme)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditOnlineActivationPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditOnlineActivationCustomerName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditOnlineActivationUsername)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProxyServerUrl)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion Dispose and InitializeComponent
        /// <summary>
        /// Hooks the language-change handler once the page is connected, so the status text follows
        /// later language switches.
        /// </summary>
        private void navigationHelper_Connected(object sender, System.EventArgs e)
        {
            winFormTranslator.AfterLanguageChange += new System.EventHandler(this.winFormTranslator_AfterLanguageChange);
        }

        private void navigationHelper_Activated(object sender, System.EventArgs e)
        {
            // GetHardwareConfig fills two parallel arrays, one of addresses and one of device
            // descriptions, which are read here by the same index.
            string[] aAddr;
            string[] aDescr;
            MF.Services.GetHardwareConfig(out aAddr, out aDescr);
            // A blank first entry is added to both lists so the selector can show no choice; the
            // lists stay aligned, with index 1 matching hardware entry 0.
            List<string> aNuAddr = new List<string>(aAddr);
            aNuAddr.Insert(0, "");
            List<string> aMacAddr = new List<string>(aDescr);
            aMacAddr.Insert(0, "");
            pmEditMacAddrForProductCode.DynamicItemValues = aNuAddr.ToArray();
            pmEditMacAddrForProductCode.DynamicItems = aMacAddr.ToArray();
            // An address is chosen automatically only when none is stored yet; a stored choice is
            // never overwritten here.
            if (MF.Services.PmDataViewForSetup.GetValue("System.MacAddrForProductCode", 0) == "")
            {
                try
                {
                    // try to find out via connection to IS_Param on OLPC
                    if (MF.Services.PviCom != null)
                    {
                        // Takes the first address whose description contains the given adapter
                        // name. The loop reads aDescr by aAddr's index, so it expects aDescr to be
                        // at least as long.
                        for (int i = 0; i < aAddr.Length; i++)
                        {
                            if (aDescr[i].Contains("Intel(R) 8255xER PCI Adapter"))
                            {
                                MF.Services.PmDataViewForSetup.SetValue("System.MacAddrForProductCode", 0, aAddr[i]);
                                break;
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors during the automatic choice go to the central handler and do not stop
                    // the page from activating.
                    MF.Services.HandleException(ex);
                }
            }
        }

        private void matrixButtonActivate_Click(object sender, System.EventArgs e)
        {
            // Online activation runs only if RequestAccess at level 7 grants it.
            if (MF.Services.PmDataViewForSetup.RequestAccess(7)) // wenn Aktivierung online erzwungen, soll Passwort abgefragt werden
            {
                // Produkt online aktivieren
                ActivateProductOnline();
            }
        }

        /// <summary>
        /// Produkt online aktivieren.
        /// </summary>
        public void ActivateProductOnline()
        {
            try
            {
                // The wait cursor is reset in the finally block, which also runs on the early
                // returns below.
                Cursor.Current = Cursors.WaitCursor;

                // Pending edits are saved first so the values read back from the setup data below
                // match what the user typed.
                MF.Services.PmDataViewForSetup.SaveAll();

                string sLicenceId = pmEditLicenceId.GetValue(0);

                string sCustomerName = pmEditOnlineActivationCustomerName.GetValue(0);
                // Names shorter than five characters are refused before any dialog or network
                // call; for example, a four-letter name shows a warning and returns.
                if (sCustomerName.Length < 5)
                {
                    MessageBoxShow(this, MF.Services.TranslateServiceGeneral.Translate("Der Kundenname ist zu kurz."), MF.Services.TranslateServiceGeneral.Translate("Fehler!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, 0, DialogResult.None);

                    return;

                }
                string sUsername = pmEditOnlineActivationUsername.GetValue(0);
                string sPassword = pmEditOnlineActivationPassword.GetValue(0);

                // Password hash for secure transfer
                string sPasswordHash = FormsAuthentication.HashPasswordForStoringInConfigFile(sPassword, "SHA1");

                // Licence id and product code are read from the saved setup data, and the customer
                // name is sent a second time as the comment.
                string sLicenceIdServer = MF.Services.PmDataViewForSetup.GetValue("System.LicenceId", 0);
                string sComment = pmEditOnlineActivationCustomerName.GetValue(0);

                string sProdCode = MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0);
                string sAdditionalInfo = "";
                string sMatrixLicence = MF.Services.PmDataViewForSetup.GetValue("System.MatrixLicence", 0);

                // The additional info is a semicolon-terminated key=value string; when PviCom is
                // null it reports false, for example "BuRPC=false;".
                if (MF.Services.PviCom != null && MF.Services.PviCom.IsOnBurPC())
                {
                    sAdditionalInfo += "BuRPC=true;";
                }
                else
                {
                    sAdditionalInfo += "BuRPC=false;";
                }

                // A stored licence means reactivation, and no stored licence means a new
                // activation. In both cases the user must answer Yes, and any other answer returns
                // without contacting the service.
                if (sMatrixLicence.Length > 0)
                {
                    if (MessageBoxShow(
                        this,
                        MF.Services.TranslateServiceGeneral.Translate("Dieses System hat bereits die Matrix-Lizenz {0}.\r\n\r\nSie wollen diese Lizenz für dieses System reaktivieren. Dadurch verliert diese Lizenz auf allen anderen Systemen ihre Gültigkeit.\r\n\r\nWollen Sie mit der Reaktivierung fortfahren?", new NameValueList("{0}="+sMatrixLicence + ";")),
                        MF.Services.TranslateServiceGeneral.Translate("Achtung!"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,                       
                        0,
                        DialogResult.None) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                else
                {
                    if (MessageBoxShow(
                        this,
                        MF.Services.TranslateServiceGeneral.Translate("Dieses System hat noch keine Matrix-Lizenz.\r\n\r\nSie wollen eine neue Lizenz für dieses System aktivieren. Dadurch wird eine Lizenzgebühr fällig, wenn es sich um einen kommerziellen Einsatz handelt.\r\n\r\nWollen Sie mit der Aktivierung fortfahren?", new NameValueList("{0}=" + sMatrixLicence + ";")),
                        MF.Services.TranslateServiceGeneral.Translate("Achtung!"),
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question,
                        0,
                        DialogResult.None) != DialogResult.Yes)
                    {
                        return;
                    }
                }

                string sActivationCodeNu;

                string sError;

                // sMatrixLicence is passed by ref, so the service can replace it; on success the
                // returned value, not the old one, is stored.
                Licencing oPa = new Licencing();
                bool bSuccess1 = oPa.ActivateProductExt(
                    sUsername,
                    sPasswordHash,
                    MF.Services.FormMain.ApplicationShortName,
                    MF.Services.FormMain.ApplicationVersion,
                    sLicenceIdServer,
                    sComment,
                    "",
                    sProdCode,
                    sAdditionalInfo,
                    ref sMatrixLicence,
                    out sActivationCodeNu,
                    out sError);

                // The new activation code and licence are written to the setup data before
                // ProductActivated is raised, so subscribers see the new values.
                if (bSuccess1)
                {
                    MF.Services.PmDataViewForSetup.SetValue("System.ActivationCode", 0, sActivationCodeNu);
                    MF.Services.PmDataViewForSetup.SetValue("System.MatrixLicence", 0, sMatrixLicence);
                    OnProductActivated(EventArgs.Empty);
                }
                else
                {
                    // On a reported failure, the service's error text is appended below the
                    // translated message.
                    MessageBoxShow(this, MF.Services.TranslateServiceGeneral.Translate("Ein Fehler trat bei der Produkt-Aktivierung auf.") + "\r\n\r\n" + sError, MF.Services.TranslateServiceGeneral.Translate("Fehler!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, 0, DialogResult.None);
                }
            }

            catch (Exception ex)
            {
                // Any exception during the sequence, including one from saving or hashing, is
                // shown with the connection message, with the exception text substituted for {0}.
                MessageBoxShow(this, MF.Services.TranslateServiceGeneral.Translate("Der Internetdienst auf dem Server 'pa.licensing.example' konnte nicht erreicht werden. Bitte überprüfen Sie, ob dieser Rechner eine funktionsfähige Internetverbindung hat.\r\n\r\nDie Fehlermeldung lautet:\r\n\r\n{0}", new NameValueList(new string[][] { new string[] { "{0}", ex.Message } })), MF.Services.TranslateServiceGeneral.Translate("Fehler!"), MessageBoxButtons.OK, MessageBoxIcon.Warning, 0, DialogResult.None);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }


        /// <summary>
        /// Occurs after product activation.
        /// </summary>
        public event EventHandler ProductActivated;

        /// <summary>
		/// Raises the <see cref="ProductActivated"/> event.
		/// </summary>
		/// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
		protected virtual void OnProductActivated(EventArgs e)
        {
            // Raised only from ActivateProductOnline, after the new values have been stored.
            WinFormUtils.FireEvent(this.ProductActivated, this, e);
        }

        private void pmDataGroupSystem_PmData(object sender, PmDataEventArgs e)
        {
            // bAct records that the licence id changed in this batch; it triggers one licence
            // check below, so changes to other items do not start that check.
            bool bAct = false;
            nPmDataGroupSystem_EntranceCount++;  // Speziallocke
            // Nested calls, at a count of 2 or more, skip straight to the decrement.
            if (nPmDataGroupSystem_EntranceCount < 2)
            {
                bool bActivationRelevant = false;
                foreach (PmDataItem item in e.PmDataItems)
                {
                    // Only changes to these five ids refresh the enabled state and the status
                    // line; other System items leave both untouched.
                    if (item.PmId == "System.ActivationCode" ||
                        item.PmId == "System.ProductCode" ||
                        item.PmId == "System.LicenceId" ||
                        item.PmId == "System.MacAddrForProductCode" ||
                        item.PmId == "System.ProductCodeActivated")
                    {
                        bActivationRelevant = true;
                    }

                    if (item.PmId == "System.ProductCode")
                    {
                        string[] saLicenceIdWorkstationBus;
                        string[] saLicenceIdWorkstationDevice;
                        // A product code change refills the hardware text and the selector. Here
                        // the selector's items are the address array itself, with a blank first
                        // entry.
                        textBoxHardwareConfig.Text = MF.Services.GetHardwareConfig(out saLicenceIdWorkstationBus, out saLicenceIdWorkstationDevice);
                        List<string> aNuAddr = new List<string>(saLicenceIdWorkstationBus);
                        aNuAddr.Insert(0, "");
                        pmEditMacAddrForProductCode.DynamicItems = aNuAddr.ToArray();
                        if (MF.Services.PmDataViewForSetup.GetValue("System.MacAddrForProductCode", 0) == "")
                        {

                            try
                            {
                                // try to find out via connection to IS_Param on OLPC
                                if (MF.Services.PviCom != null)
                                {
                                    // The automatic address choice runs only when GetLicenceInfo
                                    // returns exactly this string.
                                    if (MF.Services.PviCom.GetLicenceInfo() == "Ok;2;1;")
                                    {
                                        for (int i = 0; i < saLicenceIdWorkstationBus.Length; i++)
                                        {
                                            if (saLicenceIdWorkstationDevice[i].Contains("Intel(R) 8255xER PCI Adapter"))
                                            {
                                                MF.Services.PmDataViewForSetup.SetValue("System.MacAddrForProductCode", 0, saLicenceIdWorkstationBus[i]);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MF.Services.HandleException(ex);
                            }
                        }                       
                    }
                    else if (item.PmId == "System.LicenceId") // Show validity
                    {
                        bAct = true;
                    }
                }

                if (bActivationRelevant)
                {
                    string sLicenceId = MF.Services.PmDataViewForSetup.GetValue("System.LicenceId", 0);
                    // An empty licence id disables the activation code field and moves the product
                    // code edit to row offset 1; any non-empty id gives offset 0.
                    pmEditActivationCode.Enabled = (sLicenceId != "");
                    pmEditProductCode.PmRowsOffset = (sLicenceId != "" ? 0 : 1); // show ProductID only if activated

                    // In this mode the status always reads activated, and ProductCodeActivated is
                    // synced to the current product code so later comparisons match.
                    if (LocalMessageAppearance.IsLocalMessageAppearance)
                    {
                        sActivationStatus = "Produkt ist aktiviert";
                        textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
                        textBoxActivationStatus.BackColor = System.Drawing.Color.LimeGreen;
                        textBoxActivationStatus.ForeColor = System.Drawing.Color.Black;
                        if (MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0) !=
                            MF.Services.PmDataViewForSetup.GetValue("System.ProductCodeActivated", 0))
                        {
                            MF.Services.PmDataViewForSetup.SetValue("System.ProductCodeActivated", 0, MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0));
                        } 
                    }
                    else
                    {
                        string sProdCode;
                        string sProdCodeActivated;
                        // The address fallback and the licence check run only while the page is
                        // active.
                        if (NavigationHelper.Active)
                        {
                            // Die Macadr tritt hieeher nach wechsel der Proxyverbindung
                            // und wird hier für die aktivierung erneut defiiert.
                            // anderenfalls kommt es zu einem fehler unterhalb der Proxyeinstellung.
                            if (MF.Services.PmDataViewForSetup.GetValue("System.MacAddrForProductCode", 0) == "")
                            {
                                MF.Services.MacAddrSelection();
                            }

                            if (bAct) // ohne den test erfolgt eine webabfrage eines ps bei jeder eingabe eines characters
                            {
                                bool bValid = MF.Services.VerifyLicenceId(sLicenceId);
                                // bAct is cleared after the single check in this call.
                                bAct = false;
                            }
                        }
                        sProdCode = MF.Services.PmDataViewForSetup.GetValue("System.ProductCode", 0);
                        sProdCodeActivated = MF.Services.PmDataViewForSetup.GetValue("System.ProductCodeActivated", 0);
                        // For example, product code "A" with an activated code of "A" or empty
                        // shows plain not-activated, while an activated code of "B" shows the
                        // changed-product-code message.
                        if ((sProdCode == sProdCodeActivated) || (sProdCodeActivated == ""))
                        {
                            sActivationStatus = "Produkt nicht aktiviert";
                            textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
                        }
                        else
                        {
                            sActivationStatus = "Produkt nicht aktiviert wegen Änderung des Produktcodes";
                            textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
                        }
                        // Both not-activated texts use a red background, and the box is brought to
                        // the front so overlapping controls do not hide it.
                        textBoxActivationStatus.BackColor = System.Drawing.Color.Red;
                        textBoxActivationStatus.ForeColor = System.Drawing.Color.Black;
                        textBoxActivationStatus.BringToFront();
                    }
                }
            }
            // Nested and outer calls both decrement, so after each normal return the count goes
            // back to its previous value.
            nPmDataGroupSystem_EntranceCount--;  // Speziallocke
        }

        private void textBoxActivationStatus_DoubleClick(object sender, System.EventArgs e)
        {
            if (LocalMessageAppearance.IsLocalMessageAppearance)
            {
            }
        }

        private void winFormTranslator_AfterLanguageChange(object sender, System.EventArgs e)
        {
            // Nothing is retranslated before the first status update.
            if (sActivationStatus != "")
            {
                textBoxActivationStatus.Text = MF.Services.TranslateServiceGeneral.Translate(sActivationStatus);
            }
        }

        private void matrixButtonNavigateBack_Click(object sender, System.EventArgs e)
        {
            // Leaves the page through the navigation controller.
            MF.Services.NavigationController.NavigateBack();
        }
    }
}
