/*
 * Lets the user update the running application from an update source: it fetches and checks an
 * update manifest, then downloads, backs up and hands over for restart. When the page connects,
 * the Temp folder next to the application directory is cleared. The search button downloads
 * Manifest.xml into that folder and parses it into the s* fields, and it enables the install
 * button only when the application name matches and the offered version is newer. The install
 * button runs UpdateSystem on a pool thread behind a modal progress dialog: it downloads and
 * unpacks the update zip into Temp\bin, prunes old backups and copies the current directory to a
 * versioned backup. Only an OK result from that dialog leads the UI thread to call
 * FinishAndRestartApplicationForUpdate. _TempDir, bError and the manifest fields are shared by
 * both steps, so a check must precede an install.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Net;
using System.Xml;
using de.dordato.util;
using de.dordato.winforms;
using de.dordato.pm.core;

namespace de.dordato.framework.matrix {
    [ToolboxItem(false)]
	public class PageUpdate : Page {
        
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Working folder "Temp" beside the application directory, set in
        /// navigationHelper_Connected; the manifest, the update zip and the unpacked "bin" folder
        /// all live here, so every later step depends on Connected having run first.
        /// </summary>
        DirectoryInfo _TempDir;

        private de.dordato.pm.winforms.PmEdit pmEditManifestFileLocation;
        private de.dordato.winforms.FlexButton flexButtonLookForNewUpdates;
        private de.dordato.winforms.FlexBox flexBoxOwnIdentData;
        private de.dordato.winforms.FlexBox flexBoxFoundUpdate;
        private de.dordato.pm.winforms.PmEdit pmEditApplicationName;
        private de.dordato.pm.winforms.PmEdit pmEditCurrentVersion;
        /// <summary>
        /// initializing is true between BeginInit and EndInit and makes PerformInit do nothing;
        /// initialized records that PerformInit has completed once.
        /// </summary>
        private bool initializing = false;
        private bool initialized = false;
        private de.dordato.pm.winforms.PmEdit pmEditUpdateFileName;
        private de.dordato.pm.winforms.PmEdit pmEditManifestApplicationName;
        private de.dordato.pm.winforms.PmEdit pmEditNewVersion;
        /// <summary>
        /// Full source and target paths of the update zip, set and cleared inside UpdateSystem;
        /// they are empty outside a running update.
        /// </summary>
        private string sDownloadSourceFileFullName = "";
        private string sDownloadTargetFileFullName = "";
        /// <summary>
        /// Error flag shared by CheckForNewUpdates, DownloadFile and UpdateSystem; only
        /// CheckForNewUpdates resets it, so an install relies on the value left by the preceding
        /// successful check.
        /// </summary>
        private bool bError = false;
        private de.dordato.winforms.DelayedCallback delayedCallbackRestartApp;
        private System.Windows.Forms.Label labelUpdateStatus;
        private de.dordato.winforms.FlexBox flexBoxUpdateHints;
        private de.dordato.winforms.FlexBox flexBoxLookForUpdates;
        private de.dordato.pm.winforms.PmEdit pmEditCompatible;
        private System.Windows.Forms.TextBox textBoxUpdateHints;
        private de.dordato.winforms.FlexBox flexBoxLoadAndInstall;
        private de.dordato.winforms.FlexButton flexButtonLoadAndInstall;
        /// <summary>
        /// Progress dialog for the current install; created on the UI thread before the worker is
        /// queued, used by the worker to report steps and close itself, and reset to null when the
        /// dialog returns.
        /// </summary>
        private FormProgressMonitor formProgressMonitor = null;
        /// <summary>
        /// Values read from the manifest by ParseManifestFile; CheckForNewUpdates clears them
        /// before each check, and UpdateSystem later uses the location and file name to build the
        /// download path.
        /// </summary>
        private String sAvailableVersion = "";
        private String sApplicationName = "";
        private String sUpdateLocation = "";
        private String sUpdateFileName = "";
        private String sUpdateHints = "";
        private String sLastCompatibleVersion = "";
        private System.Windows.Forms.Label labelCheckStatus;
        private de.dordato.winforms.FlexPanel flexPanelLoadAndInstall;
        private de.dordato.winforms.FlexButton flexButtonNavigateToSubsystem;

		public PageUpdate() 
        {			
            InitializeComponent();
        }

        /// <summary> 
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose( bool disposing ) {
            if( disposing ) {
                if( components != null ) {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Designer generierter Code
        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() {
        	
        	this.components = new System.ComponentModel.Container();
        	this.pmEditManifestFileLocation = new de.dordato.pm.winforms.PmEdit();
        	this.flexButtonLookForNewUpdates = new de.dordato.winforms.FlexButton();
        	this.flexBoxOwnIdentData = new de.dordato.winforms.FlexBox();
        	this.pmEditApplicationName = new de.dordato.pm.winforms.PmEdit();
        	this.pmEditCurrentVersion = new de.dordato.pm.winforms.PmEdit();
        	this.pmEditCompatible = new de.dordato.pm.winforms.PmEdit();
        	this.flexBoxFoundUpdate = new de.dordato.winforms.FlexBox();
        	this.pmEditManifestApplicationName = new de.dordato.pm.winforms.PmEdit();
        	this.pmEditNewVersion = new de.dordato.pm.winforms.PmEdit();
        	this.pmEditUpdateFileName = new de.dordato.pm.winforms.PmEdit();
        	this.delayedCallbackRestartApp = new de.dordato.winforms.DelayedCallback(this.components);
        	this.labelUpdateStatus = new System.Windows.Forms.Label();
        	this.flexBoxUpdateHints = new de.dordato.winforms.FlexBox();
        	this.textBoxUpdateHints = new System.Windows.Forms.TextBox();
        	this.flexBoxLookForUpdates = new de.dordato.winforms.FlexBox();
        	this.labelCheckStatus = new System.Windows.Forms.Label();
        	this.flexBoxLoadAndInstall = new de.dordato.winforms.FlexBox();
        	this.flexPanelLoadAndInstall = new de.dordato.winforms.FlexPanel();
        	this.flexButtonLoadAndInstall = new de.dordato.winforms.FlexButton();
        	this.flexButtonNavigateToSubsystem = new de.dordato.winforms.FlexButton();
        	((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditManifestFileLocation)).BeginInit();
        	this.flexBoxOwnIdentData.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditApplicationName)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditCurrentVersion)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditCompatible)).BeginInit();
        	this.flexBoxFoundUpdate.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditManifestApplicationName)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditNewVersion)).BeginInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditUpdateFileName)).BeginInit();
        	this.flexBoxUpdateHints.SuspendLayout();
        	this.flexBoxLookForUpdates.SuspendLayout();
        	this.flexBoxLoadAndInstall.SuspendLayout();
        	((System.ComponentModel.ISupportInitialize)(this.flexPanelLoadAndInstall)).BeginInit();
        	this.flexPanelLoadAndInstall.SuspendLayout();
        	this.SuspendLayout();
        	// 
        	// navigationHelper
        	// 
        	this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
        	this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
        	this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
        	// 
        	// pmEditManifestFileLocation
        	// 
        	this.pmEditManifestFileLocation.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditManifestFileLocation.LabelSizeRel = 40;
        	this.pmEditManifestFileLocation.Location = new System.Drawing.Point(8, 16);
        	this.pmEditManifestFileLocation.Name = "pmEditManifestFileLocation";
        	this.pmEditManifestFileLocation.NavGroupId = "";
        	this.pmEditManifestFileLocation.NavOperator = null;
        	this.pmEditManifestFileLocation.PmAttributes = "";
        	this.pmEditManifestFileLocation.PmDataViewName = "SetupView";
        	this.pmEditManifestFileLocation.PmId = "System.Update.ManifestFileLocation";
        	this.pmEditManifestFileLocation.PmMiniTouchKeyboardActive = false;
        	this.pmEditManifestFileLocation.PmRowsOffset = 0;
        	this.pmEditManifestFileLocation.ReadOnly = false;
        	this.pmEditManifestFileLocation.Size = new System.Drawing.Size(504, 24);
        	this.pmEditManifestFileLocation.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.DirectoryDialog;
        	this.pmEditManifestFileLocation.TabIndex = 0;
        	// 
        	// flexButtonLookForNewUpdates
        	// 
        	this.flexButtonLookForNewUpdates.Location = new System.Drawing.Point(264, 42);
        	this.flexButtonLookForNewUpdates.Name = "flexButtonLookForNewUpdates";
        	this.flexButtonLookForNewUpdates.Size = new System.Drawing.Size(248, 40);
        	this.flexButtonLookForNewUpdates.TabIndex = 1;
        	this.flexButtonLookForNewUpdates.Text = "Verfügbare Updates suchen";
        	this.winFormTranslator.SetTranslate(this.flexButtonLookForNewUpdates, true);
        	this.flexButtonLookForNewUpdates.UseImageAreaForText = true;
        	this.flexButtonLookForNewUpdates.Click += new System.EventHandler(this.flexButtonLookForNewUpdates_Click);
        	// 
        	// flexBoxOwnIdentData
        	// 
        	this.flexBoxOwnIdentData.Controls.Add(this.pmEditApplicationName);
        	this.flexBoxOwnIdentData.Controls.Add(this.pmEditCurrentVersion);
        	this.flexBoxOwnIdentData.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.flexBoxOwnIdentData.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
        	this.flexBoxOwnIdentData.Location = new System.Drawing.Point(8, 104);
        	this.flexBoxOwnIdentData.Name = "flexBoxOwnIdentData";
        	this.flexBoxOwnIdentData.Size = new System.Drawing.Size(256, 68);
        	this.flexBoxOwnIdentData.TabIndex = 4;
        	this.flexBoxOwnIdentData.Text = "Eigene Identifizierungsdaten";
        	this.winFormTranslator.SetTranslate(this.flexBoxOwnIdentData, true);
        	// 
        	// pmEditApplicationName
        	// 
        	this.pmEditApplicationName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditApplicationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        	            | System.Windows.Forms.AnchorStyles.Right)));
        	this.pmEditApplicationName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
        	this.pmEditApplicationName.LabelSizeRel = 40;
        	this.pmEditApplicationName.Location = new System.Drawing.Point(8, 16);
        	this.pmEditApplicationName.Name = "pmEditApplicationName";
        	this.pmEditApplicationName.NavGroupId = "";
        	this.pmEditApplicationName.NavOperator = null;
        	this.pmEditApplicationName.PmAttributes = "Label=\"Programmname\";DefVal=\"---\";DataType=\"String\"";
        	this.pmEditApplicationName.PmDataViewName = "";
        	this.pmEditApplicationName.PmId = "pmEdit1";
        	this.pmEditApplicationName.PmMiniTouchKeyboardActive = false;
        	this.pmEditApplicationName.PmRowsOffset = 0;
        	this.pmEditApplicationName.ReadOnly = true;
        	this.pmEditApplicationName.Size = new System.Drawing.Size(240, 24);
        	this.pmEditApplicationName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
        	this.pmEditApplicationName.TabIndex = 2;
        	// 
        	// pmEditCurrentVersion
        	// 
        	this.pmEditCurrentVersion.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditCurrentVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        	            | System.Windows.Forms.AnchorStyles.Right)));
        	this.pmEditCurrentVersion.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
        	this.pmEditCurrentVersion.LabelSizeRel = 40;
        	this.pmEditCurrentVersion.Location = new System.Drawing.Point(8, 40);
        	this.pmEditCurrentVersion.Name = "pmEditCurrentVersion";
        	this.pmEditCurrentVersion.NavGroupId = "";
        	this.pmEditCurrentVersion.NavOperator = null;
        	this.pmEditCurrentVersion.PmAttributes = "Label=\"Aktuelle Version\";DefVal=\"---\";DataType=\"String\"";
        	this.pmEditCurrentVersion.PmDataViewName = "";
        	this.pmEditCurrentVersion.PmId = "pmEdit1";
        	this.pmEditCurrentVersion.PmMiniTouchKeyboardActive = false;
        	this.pmEditCurrentVersion.PmRowsOffset = 0;
        	this.pmEditCurrentVersion.ReadOnly = true;
        	this.pmEditCurrentVersion.Size = new System.Drawing.Size(240, 24);
        	this.pmEditCurrentVersion.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
        	this.pmEditCurrentVersion.TabIndex = 2;
        	// 
        	// pmEditCompatible
        	// 
        	this.pmEditCompatible.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditCompatible.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        	            | System.Windows.Forms.AnchorStyles.Right)));
        	this.pmEditCompatible.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
        	this.pmEditCompatible.LabelSizeRel = 40;
        	this.pmEditCompatible.Location = new System.Drawing.Point(8, 88);
        	this.pmEditCompatible.Name = "pmEditCompatible";
        	this.pmEditCompatible.NavGroupId = "";
        	this.pmEditCompatible.NavOperator = null;
        	this.pmEditCompatible.PmAttributes = "Label=\"Kompatibel zu\";DefVal=\"---\";DataType=\"String\"";
        	this.pmEditCompatible.PmDataViewName = "";
        	this.pmEditCompatible.PmId = "pmEdit1";
        	this.pmEditCompatible.PmMiniTouchKeyboardActive = false;
        	this.pmEditCompatible.PmRowsOffset = 0;
        	this.pmEditCompatible.ReadOnly = true;
        	this.pmEditCompatible.Size = new System.Drawing.Size(240, 24);
        	this.pmEditCompatible.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
        	this.pmEditCompatible.TabIndex = 0;
        	// 
        	// flexBoxFoundUpdate
        	// 
        	this.flexBoxFoundUpdate.Controls.Add(this.pmEditManifestApplicationName);
        	this.flexBoxFoundUpdate.Controls.Add(this.pmEditNewVersion);
        	this.flexBoxFoundUpdate.Controls.Add(this.pmEditUpdateFileName);
        	this.flexBoxFoundUpdate.Controls.Add(this.pmEditCompatible);
        	this.flexBoxFoundUpdate.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.flexBoxFoundUpdate.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
        	this.flexBoxFoundUpdate.Location = new System.Drawing.Point(8, 176);
        	this.flexBoxFoundUpdate.Name = "flexBoxFoundUpdate";
        	this.flexBoxFoundUpdate.Size = new System.Drawing.Size(256, 116);
        	this.flexBoxFoundUpdate.TabIndex = 4;
        	this.flexBoxFoundUpdate.Text = "Gefundenes Update";
        	this.winFormTranslator.SetTranslate(this.flexBoxFoundUpdate, true);
        	// 
        	// pmEditManifestApplicationName
        	// 
        	this.pmEditManifestApplicationName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditManifestApplicationName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        	            | System.Windows.Forms.AnchorStyles.Right)));
        	this.pmEditManifestApplicationName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
        	this.pmEditManifestApplicationName.LabelSizeRel = 40;
        	this.pmEditManifestApplicationName.Location = new System.Drawing.Point(8, 16);
        	this.pmEditManifestApplicationName.Name = "pmEditManifestApplicationName";
        	this.pmEditManifestApplicationName.NavGroupId = "";
        	this.pmEditManifestApplicationName.NavOperator = null;
        	this.pmEditManifestApplicationName.PmAttributes = "Label=\"Programmname\";DefVal=\"---\";DataType=\"String\"";
        	this.pmEditManifestApplicationName.PmDataViewName = "";
        	this.pmEditManifestApplicationName.PmId = "pmEdit1";
        	this.pmEditManifestApplicationName.PmMiniTouchKeyboardActive = false;
        	this.pmEditManifestApplicationName.PmRowsOffset = 0;
        	this.pmEditManifestApplicationName.ReadOnly = true;
        	this.pmEditManifestApplicationName.Size = new System.Drawing.Size(240, 24);
        	this.pmEditManifestApplicationName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
        	this.pmEditManifestApplicationName.TabIndex = 2;
        	// 
        	// pmEditNewVersion
        	// 
        	this.pmEditNewVersion.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditNewVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        	            | System.Windows.Forms.AnchorStyles.Right)));
        	this.pmEditNewVersion.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
        	this.pmEditNewVersion.LabelSizeRel = 40;
        	this.pmEditNewVersion.Location = new System.Drawing.Point(8, 40);
        	this.pmEditNewVersion.Name = "pmEditNewVersion";
        	this.pmEditNewVersion.NavGroupId = "";
        	this.pmEditNewVersion.NavOperator = null;
        	this.pmEditNewVersion.PmAttributes = "Label=\"Neue Version\";DefVal=\"---\";DataType=\"String\"";
        	this.pmEditNewVersion.PmDataViewName = "";
        	this.pmEditNewVersion.PmId = "pmEdit1";
        	this.pmEditNewVersion.PmMiniTouchKeyboardActive = false;
        	this.pmEditNewVersion.PmRowsOffset = 0;
        	this.pmEditNewVersion.ReadOnly = true;
        	this.pmEditNewVersion.Size = new System.Drawing.Size(240, 24);
        	this.pmEditNewVersion.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
        	this.pmEditNewVersion.TabIndex = 2;
        	// 
        	// pmEditUpdateFileName
        	// 
        	this.pmEditUpdateFileName.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
        	this.pmEditUpdateFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
        	            | System.Windows.Forms.AnchorStyles.Right)));
        	this.pmEditUpdateFileName.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Right;
        	this.pmEditUpdateFileName.LabelSizeRel = 40;
        	this.pmEditUpdateFileName.Location = new System.Drawing.Point(8, 64);
        	this.pmEditUpdateFileName.Name = "pmEditUpdateFileName";
        	this.pmEditUpdateFileName.NavGroupId = "";
        	this.pmEditUpdateFileName.NavOperator = null;
        	this.pmEditUpdateFileName.PmAttributes = "Label=\"Update-Dateiname\";DefVal=\"---\";DataType=\"String\"";
        	this.pmEditUpdateFileName.PmDataViewName = "";
        	this.pmEditUpdateFileName.PmId = "pmEdit1";
        	this.pmEditUpdateFileName.PmMiniTouchKeyboardActive = false;
        	this.pmEditUpdateFileName.PmRowsOffset = 0;
        	this.pmEditUpdateFileName.ReadOnly = true;
        	this.pmEditUpdateFileName.Size = new System.Drawing.Size(240, 24);
        	this.pmEditUpdateFileName.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
        	this.pmEditUpdateFileName.TabIndex = 2;
        	// 
        	// delayedCallbackRestartApp
        	// 
        	this.delayedCallbackRestartApp.Delay = 1000;
        	// 
        	// labelUpdateStatus
        	// 
        	this.labelUpdateStatus.Location = new System.Drawing.Point(8, 16);
        	this.labelUpdateStatus.Name = "labelUpdateStatus";
        	this.labelUpdateStatus.Size = new System.Drawing.Size(248, 64);
        	this.labelUpdateStatus.TabIndex = 5;
        	this.labelUpdateStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	this.winFormTranslator.SetTranslate(this.labelUpdateStatus, true);
        	// 
        	// flexBoxUpdateHints
        	// 
        	this.flexBoxUpdateHints.Controls.Add(this.textBoxUpdateHints);
        	this.flexBoxUpdateHints.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.flexBoxUpdateHints.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
        	this.flexBoxUpdateHints.Location = new System.Drawing.Point(272, 104);
        	this.flexBoxUpdateHints.Name = "flexBoxUpdateHints";
        	this.flexBoxUpdateHints.Size = new System.Drawing.Size(256, 188);
        	this.flexBoxUpdateHints.TabIndex = 6;
        	this.flexBoxUpdateHints.Text = "Hinweise";
        	this.winFormTranslator.SetTranslate(this.flexBoxUpdateHints, true);
        	// 
        	// textBoxUpdateHints
        	// 
        	this.textBoxUpdateHints.Location = new System.Drawing.Point(8, 16);
        	this.textBoxUpdateHints.Multiline = true;
        	this.textBoxUpdateHints.Name = "textBoxUpdateHints";
        	this.textBoxUpdateHints.ReadOnly = true;
        	this.textBoxUpdateHints.Size = new System.Drawing.Size(240, 164);
        	this.textBoxUpdateHints.TabIndex = 1;
        	// 
        	// flexBoxLookForUpdates
        	// 
        	this.flexBoxLookForUpdates.Controls.Add(this.flexButtonLookForNewUpdates);
        	this.flexBoxLookForUpdates.Controls.Add(this.pmEditManifestFileLocation);
        	this.flexBoxLookForUpdates.Controls.Add(this.labelCheckStatus);
        	this.flexBoxLookForUpdates.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.flexBoxLookForUpdates.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
        	this.flexBoxLookForUpdates.Location = new System.Drawing.Point(8, 8);
        	this.flexBoxLookForUpdates.Name = "flexBoxLookForUpdates";
        	this.flexBoxLookForUpdates.Size = new System.Drawing.Size(520, 88);
        	this.flexBoxLookForUpdates.TabIndex = 6;
        	this.flexBoxLookForUpdates.Text = "Update suchen";
        	this.winFormTranslator.SetTranslate(this.flexBoxLookForUpdates, true);
        	// 
        	// labelCheckStatus
        	// 
        	this.labelCheckStatus.Location = new System.Drawing.Point(16, 48);
        	this.labelCheckStatus.Name = "labelCheckStatus";
        	this.labelCheckStatus.Size = new System.Drawing.Size(240, 32);
        	this.labelCheckStatus.TabIndex = 5;
        	this.labelCheckStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        	this.winFormTranslator.SetTranslate(this.labelCheckStatus, true);
        	// 
        	// flexBoxLoadAndInstall
        	// 
        	this.flexBoxLoadAndInstall.Controls.Add(this.flexPanelLoadAndInstall);
        	this.flexBoxLoadAndInstall.Controls.Add(this.labelUpdateStatus);
        	this.flexBoxLoadAndInstall.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
        	this.flexBoxLoadAndInstall.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
        	this.flexBoxLoadAndInstall.Location = new System.Drawing.Point(8, 296);
        	this.flexBoxLoadAndInstall.Name = "flexBoxLoadAndInstall";
        	this.flexBoxLoadAndInstall.Size = new System.Drawing.Size(520, 88);
        	this.flexBoxLoadAndInstall.TabIndex = 6;
        	this.flexBoxLoadAndInstall.Text = "Laden und Installieren";
        	this.winFormTranslator.SetTranslate(this.flexBoxLoadAndInstall, true);
        	// 
        	// flexPanelLoadAndInstall
        	// 
        	this.flexPanelLoadAndInstall.BorderWidth = 0;
        	this.flexPanelLoadAndInstall.ColumnCount = 2;
        	this.flexPanelLoadAndInstall.Controls.Add(this.flexButtonLoadAndInstall);
        	this.flexPanelLoadAndInstall.Controls.Add(this.flexButtonNavigateToSubsystem);
        	this.flexPanelLoadAndInstall.HideColumns = 0;
        	this.flexPanelLoadAndInstall.HideRows = 0;
        	this.flexPanelLoadAndInstall.HorizontalConstraints = "50%;";
        	this.flexPanelLoadAndInstall.Location = new System.Drawing.Point(264, 16);
        	this.flexPanelLoadAndInstall.Name = "flexPanelLoadAndInstall";
        	this.flexPanelLoadAndInstall.RowCount = 1;
        	this.flexPanelLoadAndInstall.Size = new System.Drawing.Size(248, 64);
        	this.flexPanelLoadAndInstall.Spacing = 0;
        	this.flexPanelLoadAndInstall.TabIndex = 6;
        	this.flexPanelLoadAndInstall.VerticalConstraints = "";
        	// 
        	// flexButtonLoadAndInstall
        	// 
        	this.flexButtonLoadAndInstall.Location = new System.Drawing.Point(0, 0);
        	this.flexButtonLoadAndInstall.Name = "flexButtonLoadAndInstall";
        	this.flexButtonLoadAndInstall.Size = new System.Drawing.Size(124, 64);
        	this.flexButtonLoadAndInstall.TabIndex = 1;
        	this.flexButtonLoadAndInstall.Text = "Update laden und installieren";
        	this.winFormTranslator.SetTranslate(this.flexButtonLoadAndInstall, true);
        	this.flexButtonLoadAndInstall.UseImageAreaForText = true;
        	this.flexButtonLoadAndInstall.WordWrap = true;
        	this.flexButtonLoadAndInstall.Click += new System.EventHandler(this.flexButtonLoadAndInstall_Click);
        	// 
        	// flexButtonNavigateToSubsystem
        	// 
        	this.flexButtonNavigateToSubsystem.Location = new System.Drawing.Point(124, 0);
        	this.flexButtonNavigateToSubsystem.Name = "flexButtonNavigateToSubsystem";
        	this.flexButtonNavigateToSubsystem.Size = new System.Drawing.Size(124, 64);
        	this.flexButtonNavigateToSubsystem.TabIndex = 1;
        	this.flexButtonNavigateToSubsystem.Text = "Zur Update-Seite für Subsysteme";
        	this.winFormTranslator.SetTranslate(this.flexButtonNavigateToSubsystem, true);
        	this.flexButtonNavigateToSubsystem.UseImageAreaForText = true;
        	this.flexButtonNavigateToSubsystem.WordWrap = true;
        	this.flexButtonNavigateToSubsystem.Click += new System.EventHandler(this.flexButtonNavigateToSubsystem_Click);
        	// 
        	// PageUpdate
        	// 
        	this.Controls.Add(this.flexBoxUpdateHints);
        	this.Controls.Add(this.flexBoxOwnIdentData);
        	this.Controls.Add(this.flexBoxFoundUpdate);
        	this.Controls.Add(this.flexBoxLookForUpdates);
        	this.Controls.Add(this.flexBoxLoadAndInstall);
        	this.Name = "PageUpdate";
        	this.Size = new System.Drawing.Size(584, 392);
        	this.Load += new System.EventHandler(this.PageUpdate_Load);
        	((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditManifestFileLocation)).EndInit();
        	this.flexBoxOwnIdentData.ResumeLayout(false);
        	((System.ComponentModel.ISupportInitialize)(this.pmEditApplicationName)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditCurrentVersion)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditCompatible)).EndInit();
        	this.flexBoxFoundUpdate.ResumeLayout(false);
        	((System.ComponentModel.ISupportInitialize)(this.pmEditManifestApplicationName)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditNewVersion)).EndInit();
        	((System.ComponentModel.ISupportInitialize)(this.pmEditUpdateFileName)).EndInit();
        	this.flexBoxUpdateHints.ResumeLayout(false);
        	this.flexBoxUpdateHints.PerformLayout();
        	this.flexBoxLookForUpdates.ResumeLayout(false);
        	this.flexBoxLoadAndInstall.ResumeLayout(false);
        	((System.ComponentModel.ISupportInitialize)(this.flexPanelLoadAndInstall)).EndInit();
        	this.flexPanelLoadAndInstall.ResumeLayout(false);
        	this.ResumeLayout(false);

        }
        #endregion

        // ********************************************************************
        //
        // ********************************************************************

        #region init
        private void PerformInit() {
            // While BeginInit/EndInit is in progress the call is ignored; EndInit calls this again
            // once initializing has been cleared.
            if (initializing) {
                // nothing        
            } else {
                try {
                    initialized = true;
                } catch (Exception) {
                }
            }
        }
   
        /// <summary>
        /// Runs when the framework services report initialization; the initialized check keeps
        /// PerformInit from running twice if EndInit already did it.
        /// </summary>
        private void LocalServices_Initialized(object sender, System.EventArgs e) {
            if (!initialized) {
                PerformInit();
            }
        }

        
        //
        // ISupportInitialize-Implementation

        public void BeginInit() {
            initializing = true;
        }
    
        /// <summary>
        /// Clears the flag before calling PerformInit, because PerformInit does nothing while
        /// initializing is true.
        /// </summary>
        public void EndInit() {
            initializing = false;
            PerformInit();
        }

        #endregion

        /// <summary>
        /// Subscribes only on Load, so LocalServices_Initialized fires only for service
        /// initializations raised after this page has loaded.
        /// </summary>
        private void PageUpdate_Load(object sender, System.EventArgs e) {
            MF.Services.Initialized += new EventHandler(this.LocalServices_Initialized);
        }

        private void navigationHelper_Connected(object sender, System.EventArgs e) {
            try {
                // Temp is resolved against the parent of the application directory, e.g. for
                // C:\Apps\App it becomes C:\Apps\Temp, which is outside the folder that will be
                // replaced.
                _TempDir = new DirectoryInfo(Path.Combine(MF.Services.ApplicationDir.Parent.FullName, "Temp"));
                if (_TempDir.Exists) {
                    de.dordato.util.IO.DeleteDir(_TempDir, true, true, true, true, false);
                }
                // Install stays disabled until a fresh check in CheckForNewUpdates has found a
                // matching, newer version.
                flexButtonLoadAndInstall.Enabled = false;
            }
            catch (Exception ex) {
                MF.Services.HandleException(ex);
            }		
        }

        /// <summary>
        /// Fills the "own identification" fields from the main form each time the page is shown, so
        /// they always reflect the running version.
        /// </summary>
        private void navigationHelper_Activated(object sender, System.EventArgs e) {
            labelUpdateStatus.Font = MF.Services.BiggerTextFont;
            labelCheckStatus.Font = MF.Services.BiggerTextFont;
            pmEditApplicationName.SetValue(0, MF.Services.FormMain.ApplicationShortName);
            pmEditCurrentVersion.SetValue(0, MF.Services.FormMain.ApplicationVersion);

            // An empty SubSystemPage property switches the button panel to a single full-width
            // constraint; a non-empty one keeps the 50% split so the subsystem button shares the
            // row.
            string sSubsystemPage = navigationHelper.NavNode.GetProperty("SubSystemPage");
            if (sSubsystemPage != "") {
                flexPanelLoadAndInstall.HorizontalConstraints = "50%;";
            }
            else {
                flexPanelLoadAndInstall.HorizontalConstraints = "100%;";
            }
        }

        /// <summary>
        /// Leaving the page with unsaved "System" setup data asks Yes/No/Cancel; DataChanged saves,
        /// reloads or cancels the navigation accordingly.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e) {
            if (MF.Services.PmDataViewForSetup.IsDirty("System")) {
                string sCaption = MF.Services.TranslateServiceGeneral.Translate("Daten wurden geändert!");
                string sQuestion = MF.Services.TranslateServiceGeneral.Translate("Vor dem Verlassen speichern?");

                DialogResult result = MessageBox.Show(this, sQuestion, sCaption, MessageBoxButtons.YesNoCancel);
                e.Cancel = DataChanged(result);
            }
        }

        /// <summary>
        /// Returns true when nothing is dirty, or when the user chose Yes (saved) or No (reloaded);
        /// any other dialog result, such as Cancel, returns false and stops the update check.
        /// </summary>
        private bool AreAllParameterSaved() {

            if (MF.Services.PmDataViewForSetup.IsAnyDirty()) {

                string sCaption = MF.Services.TranslateServiceGeneral.Translate("Daten wurden geändert!");
                string sQuestion = MF.Services.TranslateServiceGeneral.Translate("Vor dem Updaten speichern?");

                FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
                mb.MessageBoxText = sQuestion;
                mb.MessageBoxTitle = sCaption;
                mb.MessageBoxButtons = MessageBoxButtons.YesNoCancel;
                mb.MessageBoxIcon = MessageBoxIcon.Question;
                DialogResult result = mb.ShowDialogUsingTaskBar(this);

                return !DataChanged(result);
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Maps a Yes/No/Cancel answer to a "cancel" result: Yes saves the "System" data, No
        /// reloads it and discards edits, and both return false; every other result returns true so
        /// the caller aborts.
        /// </summary>
        private bool DataChanged(DialogResult dialogResult) {
            bool retval = true;
            
            if (dialogResult == DialogResult.Yes) {
                MF.Services.PmDataViewForSetup.Save("System");
                retval = false;
            }
            else if (dialogResult == DialogResult.No) {
                MF.Services.PmDataViewForSetup.Load("System");
                retval = false;
            }
            
            return retval;
        }

        #region UpdateVorlage

        /// <summary>
        /// The search runs only if setup access is granted and pending setup changes have been
        /// resolved by AreAllParameterSaved.
        /// </summary>
        private void flexButtonLookForNewUpdates_Click(object sender, System.EventArgs e) {

            if (MF.Services.PmDataViewForSetup.RequestAccess(5, true)) {
                if (AreAllParameterSaved()) {
                    CheckForNewUpdates();
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. It resets all manifest fields and displays so that a failed check
        /// leaves no stale data behind, rebuilds Temp, downloads Manifest.xml, parses it and
        /// decides whether Install is enabled.
        /// </summary>
        private void CheckForNewUpdates() {

            sAvailableVersion = "";
            sApplicationName = "";
            sUpdateLocation = "";
            sUpdateFileName = "";
            sUpdateHints = "";
            sLastCompatibleVersion = "";
            textBoxUpdateHints.Text = "";
            
            pmEditCompatible.SetValue(0, "");
            pmEditNewVersion.SetValue(0, "");
            pmEditCompatible.SetValue(0, "");
            pmEditManifestApplicationName.SetValue(0, "");
            pmEditUpdateFileName.SetValue(0, "");

            labelCheckStatus.Text = "";
            bError = false;

            try {
                try {
                    // Refresh is needed because DirectoryInfo caches Exists, and Temp may have
                    // been removed or recreated since Connected.
                    _TempDir.Refresh();
                    if (_TempDir.Exists) {
                        de.dordato.util.IO.DeleteDir(_TempDir, true, true, true, true, false);
                    }
                    // Temp is created empty so Manifest.xml and later the update zip start from a
                    // clean folder.
                    _TempDir.Create();
                }
                catch (Exception ex) {
                    bError = true;
                    labelCheckStatus.Text = MF.Services.TranslateServiceGeneral.Translate("Fehler temporäres Verzeichnis!");
                    string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                    string sMessage = MF.Services.TranslateServiceGeneral.Translate("Fehler beim Löschen und Anlegen des temporären Verzeichnis!") + "\r\n\r\n" + ex.Message + "\r\n\r\n";

                    FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
                    mb.MessageBoxText = sMessage;
                    mb.MessageBoxTitle = sCaption;
                    mb.MessageBoxButtons = MessageBoxButtons.OK;
                    mb.MessageBoxIcon = MessageBoxIcon.Question;
                    DialogResult result = mb.ShowDialogUsingTaskBar(this);
                }

                // The manifest step runs only if Temp could be prepared; a failure there has
                // already shown its own message.
                if (bError == false) {
                    // The manifest location is the setup value edited through
                    // pmEditManifestFileLocation (same PmId); Manifest.xml is expected directly
                    // inside it.
                    string sDownloadLocation = MF.Services.PmDataViewForSetup.GetValue("System.Update.ManifestFileLocation",0);
                    string sRemoteFile = "Manifest.xml";
                    string sDownloadFile = Path.Combine(sDownloadLocation, sRemoteFile);
                    string sSaveFile = Path.Combine(_TempDir.FullName, sRemoteFile);
                    
                    // DownloadFile reports its own errors and sets bError; the File.Exists check
                    // below still guards against a missing result.
                    DownloadFile(sDownloadFile, sSaveFile);

                    if (!bError) {
                        if (File.Exists(sSaveFile)) {
                            XmlDocument document = new XmlDocument();
                            document.Load(sSaveFile);
                            ParseManifestFile(document.DocumentElement);

                            pmEditManifestApplicationName.SetValue(0, sApplicationName);
                            pmEditNewVersion.SetValue(0, sAvailableVersion);
                            pmEditUpdateFileName.SetValue(0, sUpdateFileName);
                            pmEditCompatible.SetValue(0, sLastCompatibleVersion);

                            // An incompatible version only adds a warning in front of the hints;
                            // it does not affect whether Install is enabled.
                            string sIncompatible = "";
                            if (!NewVersionIsCompatible()) {
                                sIncompatible = MF.Services.TranslateServiceGeneral.Translate("Die neue Version ist nicht kompatibel!") + "\r\n\r\n";
                            }
                            this.textBoxUpdateHints.Text = sIncompatible + sUpdateHints;

                            // && short-circuits: if the name does not match, ApplicationNameOk
                            // shows its message and NewerVersionAvailable is not evaluated.
                            flexButtonLoadAndInstall.Enabled = ApplicationNameOk() && NewerVersionAvailable();
                        }
                        else {
                            labelCheckStatus.Text = MF.Services.TranslateServiceGeneral.Translate("Fehler beim Download");
                            string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                            string sMessage = MF.Services.TranslateServiceGeneral.Translate("Datei {0} konnte nicht geladen werden!", new NameValueList("{0}=" + Parsing.getQuotedString(sSaveFile) + ";")) + "\r\n\r\n";

                            FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
                            mb.MessageBoxText = sMessage;
                            mb.MessageBoxTitle = sCaption;
                            mb.MessageBoxButtons = MessageBoxButtons.OK;
                            mb.MessageBoxIcon = MessageBoxIcon.Exclamation;
                            DialogResult result = mb.ShowDialogUsingTaskBar(this);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Reached for errors not handled inside, such as an unreadable manifest from
                // XmlDocument.Load or an ArgumentException from GetVersionFromString on a
                // malformed version.
                string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                string sMessage = MF.Services.TranslateServiceGeneral.Translate("Die Überprüfung wurde fehlerhaft abgebrochen!") + "\r\n\r\n!" + ex.Message + "\r\n\r\n";

                FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
                mb.MessageBoxText = sMessage;
                mb.MessageBoxTitle = sCaption;
                mb.MessageBoxButtons = MessageBoxButtons.OK;
                mb.MessageBoxIcon = MessageBoxIcon.Exclamation;
                DialogResult result = mb.ShowDialogUsingTaskBar(this);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread while formProgressMonitor is shown modally on the UI
        /// thread. It closes the dialog with OK only after a successful backup and when
        /// StartDelayed.exe is present; every other path reaches the Abort close at the end.
        /// </summary>
        void UpdateSystem(object oDummy) {

            try {
                Thread.Sleep(500);
                // formProgressMonitor is assigned before the work item is queued, so it is set
                // here.
                ProgressMonitor pm = formProgressMonitor.ProgressMonitor;
                pm.BeginTask("Update Application", 10);

                pm.BeginTask("Download-Verzeichnis holen", 2);
                pm.PerformStep();
                string sDownloadFile = MF.Services.PmDataViewForSetup.GetValue("System.Update.ManifestFileLocation",0);
                // The source is <manifest location>\<UpdateLocation>\<File Name> from the last
                // parsed manifest, and the target is Temp\<File Name>.
                sDownloadSourceFileFullName = Path.Combine(Path.Combine(sDownloadFile, sUpdateLocation), sUpdateFileName);
                sDownloadTargetFileFullName = Path.Combine(_TempDir.FullName, sUpdateFileName);
                // A manifest file name such as "..\x.zip" resolves outside Temp; this check
                // rejects it with an IOException before anything is written.
                if (!IsInsideDirectory(sDownloadTargetFileFullName, _TempDir)) {
                    throw new IOException("Ungültiger Update-Dateiname: " + sUpdateFileName);
                }
                DownloadFile(sDownloadSourceFileFullName, sDownloadTargetFileFullName);
                pm.EndTask();

                // bError is set by DownloadFile on failure; in that case extraction, pruning and
                // backup are skipped and the dialog closes with Abort.
                if (bError == false) {
                    pm.BeginTask("Zip-Datei auspacken", 2);
                    pm.PerformStep();
                    // Unpacks into Temp\bin, which later becomes the source directory handed to
                    // FinishAndRestartApplicationForUpdate.
                    ZipUtils.WriteZipFile2Dir(sDownloadTargetFileFullName, _TempDir.CreateSubdirectory("bin").FullName);
                    pm.EndTask();

                    pm.BeginTask("Zip-Datei löschen", 2);
                    pm.PerformStep();
                    File.Delete(sDownloadTargetFileFullName);
                    pm.EndTask();

                    pm.BeginTask("Alte Sicherungskopien löschen", 2);
                    pm.PerformStep();
                    DirectoryInfo dordatoApplicationDir;
                    string sTargetDir;
                    string sCommandString;
                    Process xcopyProcess;
                    try {
                        DirectoryInfo parentDir = MF.Services.ApplicationDir.Parent;

                        // Finds earlier backups named like <AppDir>_<version>, the same naming
                        // used when the backup is created below.
                        DirectoryInfo[] directories = parentDir.GetDirectories(MF.Services.ApplicationDir.Name + "_?.?.????.*");
                        long[] directoryVersions = new long[directories.Length];

                        for (int i = 0; i < directoryVersions.Length; i++) {
                            // Strips "<AppDir>_" from the name to read the version, e.g.
                            // App_1.2.0345.6 gives "1.2.0345.6"; a malformed version throws and
                            // skips pruning through the catch below.
                            directoryVersions[i] = GetVersionFromString(directories[i].Name.Substring(MF.Services.ApplicationDir.Name.Length + 1));
                        }
                        // Sorts the directories in ascending version order, using the parallel
                        // version array as keys.
                        Array.Sort(directoryVersions, directories);

                        // Number of backups to keep, from config "Update/Backups" with default 2
                        // and at least 1.
                        int preserveSize = Math.Max(1, PmConversion.ToInt(MF.Services.GetConfigAttribute("Update/Backups", "2")));

                        // Deletes Length - preserveSize + 1 of the oldest, leaving preserveSize -
                        // 1 so the backup made next brings the total back to preserveSize; e.g. 5
                        // backups and preserveSize 2 delete indices 0..3 and keep 1. With fewer
                        // backups than preserveSize nothing is deleted.
                        for (int i = 0; i <= directories.Length - preserveSize; i++) {
                            pm.BeginTask("Lösche " + directories[i].Name, 2);

                            pm.PerformStep();
                            directories[i].Delete(true);

                            pm.EndTask();
                        }
                    }
                    catch (Exception ex) {
                        MF.Services.HandleException(ex);
                    }
                    finally {
                        // Closes the pruning task in every case, so a pruning failure does not
                        // unbalance the progress task nesting.
                        pm.EndTask();
                    }

                    pm.BeginTask("Aktuelles Programmverzeichnis sichern", 2);
                    pm.PerformStep();
                    dordatoApplicationDir = MF.Services.ApplicationDir;
                    // The backup is named after the running version, e.g. App_1.2.0345.6 beside
                    // App, which is what the pruning pattern above matches on later updates.
                    sTargetDir = dordatoApplicationDir.Name + "_" + MF.Services.FormMain.ApplicationVersion;
                    sTargetDir = Path.Combine(dordatoApplicationDir.Parent.FullName, sTargetDir);
                    // xcopy switches: /s /e copy subfolders including empty ones, /i treats the
                    // target as a folder, /r overwrites read-only files, /h includes hidden and
                    // system files, /y suppresses overwrite prompts.
                    sCommandString = "\"" + MF.Services.ApplicationDir.FullName + ".\" \"" + sTargetDir + "\" /s /i /e /r /h /y ";
                    xcopyProcess = Process.Start("xcopy", sCommandString);
                    // Blocks the worker until the copy finishes, because the exit code decides
                    // whether the update may continue.
                    xcopyProcess.WaitForExit();
                    pm.EndTask();

                    if (xcopyProcess.ExitCode == 0) {
                        // Dann ist alles in Ordnung!
                        string sStartDelayedFile = Path.Combine(Path.Combine(this._TempDir.FullName, "bin"), "StartDelayed.exe");

                        // The unpacked update must contain StartDelayed.exe in Temp\bin; only then
                        // is the dialog closed with OK, which is the only path that triggers the
                        // restart.
                        if (File.Exists(sStartDelayedFile)) {                           
                            formProgressMonitor.CloseSafely(DialogResult.OK);
                            // Returning here skips the Abort close and the path reset at the end.
                            return;
                        }
                        else {
                            string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                            string sText = MF.Services.TranslateServiceGeneral.Translate("Die Datei " + sStartDelayedFile + " ist nicht im Verzeichnis!");

                            MessageBox.Show(sText, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                    else {
                        // Ein Fehler ist aufgetreten!
                        string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                        string sText = MF.Services.TranslateServiceGeneral.Translate("Fehler beim Erstellen des Backups mit 'XCOPY'.") + "\r\n\r\n" + MF.Services.TranslateServiceGeneral.Translate("Rückgabewert") + ": " + xcopyProcess.ExitCode.ToString();

                        MessageBox.Show(sText, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }

                // Ends the outer "Update Application" task on the non-OK paths.
                pm.EndTask();

            }
            catch (Exception ex) {

                if (formProgressMonitor != null) {
                    string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                    string sText = MF.Services.TranslateServiceGeneral.Translate("Der Updateprozess wurde fehlerhaft abgebrochen!") + "\r\n\r\n" + ex.ToString();

                    MessageBox.Show(sText, sCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }

            // Reached after every non-OK outcome; closing with Abort makes the click handler skip
            // the restart.
            sDownloadTargetFileFullName = "";
            sDownloadSourceFileFullName = "";
            if (formProgressMonitor != null) {
                formProgressMonitor.CloseSafely(DialogResult.Abort);
            }
        }

        /// <summary>
        /// Prüft ob der Name der aktuellen Anwendung und des Update-Manifests
        /// übereinstimmen.
        /// </summary>
        /// <returns>True, wenn Namen übereinstimmen.</returns>
        private bool ApplicationNameOk() {
            // Compares the manifest ApplicationName with the running short name using exact,
            // case-sensitive string equality; on a mismatch it warns and returns false.
            String sCurrentApplicationName = MF.Services.FormMain.ApplicationShortName;
            if (sCurrentApplicationName != sApplicationName) {
                String sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                String sMessage = MF.Services.TranslateServiceGeneral.Translate("Name der Anwendung ist nicht identisch!");

                FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
                mb.MessageBoxText = sMessage;
                mb.MessageBoxTitle = sCaption;
                mb.MessageBoxButtons = MessageBoxButtons.OK;
                mb.MessageBoxIcon = MessageBoxIcon.Exclamation;
                DialogResult result = mb.ShowDialogUsingTaskBar(this);

                return false;
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Prüft ob die im Manifest angegebene Version neuer ist als die aktuelle
        /// Anwendung.
        /// </summary>
        /// <returns>True, wenn eine neue Version vorliegt.</returns>
        private bool NewerVersionAvailable() {
            long newVersion = GetVersionFromString(sAvailableVersion);
            long oldVersion = GetVersionFromString(MF.Services.FormMain.ApplicationVersion);

            if (newVersion > oldVersion) {
                return true;
            }
            else {
                return false;
            }
        }

        private bool NewVersionIsCompatible() {
            long minVersion = GetVersionFromString(MF.Services.FormMain.ApplicationVersion);
            long maxCompatibleVersion = GetVersionFromString(sLastCompatibleVersion);

            if (minVersion >= maxCompatibleVersion) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Packs up to four dot-separated parts into one comparable long; missing parts count as 0,
        /// and parts beyond the fourth are ignored.
        /// </summary>
        private long GetVersionFromString(string sVersion) {
            string[] versionParsedArray = Parsing.getStringsFromTokenString(sVersion, '.');
            int[] versionArray = new int[4];
            for (int i = 0; i < 4; ++i) {
                if (i < versionParsedArray.Length) {
                    versionArray[i] = PmConversion.ToInt(versionParsedArray[i]);
                }
                else {
                    versionArray[i] = 0;
                }
            }
            // These limits keep each field below the multiplier of the next one, so the packed
            // value orders versions correctly.
            if (versionArray[0] > 99 || versionArray[1] > 99 || versionArray[2] > 9999 || versionArray[3] > 99999) {
                throw new ArgumentException("Illegal version number: must be like '00.00.0000.00000'");
            }
            long version = versionArray[0] * 100000L * 10000L * 100L + versionArray[1] * 100000L * 10000L + versionArray[2] * 100000L + versionArray[3];
            return version;
        }

        /// <summary>
        /// Walks the manifest depth-first from the root and stores the InnerText of known elements
        /// in the s* fields. A later element with the same name overwrites an earlier one, so with
        /// several File elements the last one's Name attribute wins.
        /// </summary>
        private void ParseManifestFile(XmlElement element) {
            try {
                // Attributes are collected for every element, but only the File branch reads them.
                NameValueList props = new NameValueList();
                XmlNamedNodeMap atts = element.Attributes;
                for (int i = 0; i < atts.Count; i++) {
                    String attName = atts.Item(i).Name;
                    String attValue = atts.GetNamedItem(attName).Value;
                    props[attName] = attValue;
                }
                if (element.Name.Equals("ServerApplicationInfo")) {
                    // nothing
                }
                else if (element.Name.Equals("ApplicationName")) {
                    sApplicationName = element.InnerText;
                }
                else if (element.Name.Equals("AvailableVersion")) {
                    sAvailableVersion = element.InnerText;
                }
                else if (element.Name.Equals("LastCompatibleVersion")) {
                    sLastCompatibleVersion = element.InnerText;
                }
                else if (element.Name.Equals("UpdateHints")) {
                    sUpdateHints = element.InnerText;
                }
                else if (element.Name.Equals("UpdateLocation")) {
                    sUpdateLocation = element.InnerText;
                }
                else if (element.Name.Equals("Files")) {
                    // nothing
                }
                else if (element.Name.Equals("File")) {
                    sUpdateFileName = props.GetProperty("Name", "");
                }
                // Recursion covers every child element; text and comment nodes are skipped.
                XmlNodeList children = element.ChildNodes;
                foreach (XmlNode node in children) {
                    if (node is XmlElement) {
                        XmlElement childElement = (XmlElement)node;
                        ParseManifestFile(childElement);
                    }
                }
            }
            catch (Exception ex) {
                // Each recursion level catches its own errors, so a failing child is reported and
                // the parent continues with its remaining children.
                MF.Services.HandleException(ex);
            }
        }

        /// <summary>
        /// True when sPath resolves to a location under dir. The trailing separator on the base
        /// stops a sibling such as C:\X\Temp2\a.zip from matching C:\X\Temp; the comparison ignores
        /// case.
        /// </summary>
        private static bool IsInsideDirectory(string sPath, DirectoryInfo dir) {
            string sBase = Path.GetFullPath(dir.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sPath);
            return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies from a local or UNC path if that file exists, otherwise downloads it as a URL
        /// through the configured proxy. Any existing target is removed first. Errors set bError
        /// and show a message from whichever thread called it, which during an install is the
        /// worker thread.
        /// </summary>
        private void DownloadFile(string sDownloadFile, string sSaveFile) {

            try {
                if (File.Exists(sSaveFile)) {
                    // Clears the ReadOnly, Hidden and System flags (the low three FileAttributes
                    // bits) and keeps only the lower 16 bits, so the following Delete is not
                    // blocked by a read-only file.
                    int iAttributes = (int)File.GetAttributes(sSaveFile) & 0xFFF8;
                    File.SetAttributes(sSaveFile, (FileAttributes)iAttributes);
                    File.Delete(sSaveFile);
                }
                if (File.Exists(sDownloadFile)) {
                    File.Copy(sDownloadFile, sSaveFile);
                }
                else {
                    WebClient wc = new WebClient();
                    wc.Proxy = MF.Services.GetWebProxy();
                    wc.DownloadFile(sDownloadFile, sSaveFile);
                }
            }
            catch (Exception ex) {
                bError = true;
                labelCheckStatus.Text = MF.Services.TranslateServiceGeneral.Translate("Fehler beim Download");
                string sCaption = MF.Services.TranslateServiceGeneral.Translate("Fehler!");
                string sMessage = MF.Services.TranslateServiceGeneral.Translate("Datei konnte nicht geöffnet werden!") + "\r\n\r\n" + ex.Message;

                FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
                mb.MessageBoxText = sMessage;
                mb.MessageBoxTitle = sCaption;
                mb.MessageBoxButtons = MessageBoxButtons.OK;
                mb.MessageBoxIcon = MessageBoxIcon.Exclamation;
                DialogResult result = mb.ShowDialogUsingTaskBar(this);
            }
        }

        /// <summary>
        /// After confirmation, this starts UpdateSystem on the thread pool and blocks in the modal
        /// progress dialog until the worker closes it. An OK result hands Temp\bin and the
        /// application directory to the framework for replacement and restart.
        /// </summary>
        private void flexButtonLoadAndInstall_Click(object sender, System.EventArgs e) {

            string sCaption = MF.Services.TranslateServiceGeneral.Translate("Achtung!");
            string sMessage = MF.Services.TranslateServiceGeneral.Translate("Wenn Sie OK drücken wird ein automisches Update ihrer Anwendung durchgeführt!\r\nDie aktuelle Version wird gesichert.\r\nDie neue Version wird geladen und automatisch installiert.\r\nDie Anwendung wird anschließend automatisch beendet und neu gestartet!\r\nUpdate jetzt durchführen?\r\n");

            FormMessageBoxWithTimeout mb = new FormMessageBoxWithTimeout();
            mb.MessageBoxText = sMessage;
            mb.MessageBoxTitle = sCaption;
            mb.MessageBoxButtons = MessageBoxButtons.OKCancel;
            mb.MessageBoxIcon = MessageBoxIcon.Question;
            DialogResult result = mb.ShowDialogUsingTaskBar(this);

            if (result == DialogResult.OK) {
                // Disabled before the worker starts so the update cannot be started twice; after
                // an aborted update it stays disabled until the next check.
                flexButtonLoadAndInstall.Enabled = false;

                formProgressMonitor = new FormProgressMonitor();
                formProgressMonitor.Text = "Update";
                formProgressMonitor.CancelEnabled = false;
                formProgressMonitor.BigImage = MF.Services.GetDesignSpecificImage("DownloadInProgress.png");
                formProgressMonitor.BigImageBackgroundColor = Color.White;

                ThreadPool.QueueUserWorkItem(this.UpdateSystem);
                // ShowDialog returns only when UpdateSystem calls CloseSafely, with OK on success
                // and Abort otherwise.
                DialogResult result1 = formProgressMonitor.ShowDialog(TopLevelControl);
                if (result1 == DialogResult.OK) {
                    labelUpdateStatus.Text = MF.Services.TranslateServiceGeneral.Translate("Die Anwendung wird beendet und neu gestartet");
                    string sourceDir = Path.Combine(_TempDir.FullName, "bin");
                    string targetDir = MF.Services.ApplicationDir.FullName;
                    // Removes one trailing backslash from each path, e.g. "C:\App\" becomes
                    // "C:\App", so both are passed in the same form.
                    if (targetDir.EndsWith("\\")) {
                        targetDir = targetDir.Remove(targetDir.LastIndexOf("\\"),1);
                    }
                    if (sourceDir.EndsWith("\\")) {
                        sourceDir = sourceDir.Remove(sourceDir.LastIndexOf("\\"),1);
                    }
                    MF.Services.FinishAndRestartApplicationForUpdate("Update", sourceDir, targetDir);
                }
                // Clearing the reference after the dialog has returned marks that no update is
                // running.
                formProgressMonitor = null;
            }
        }

        #endregion

        /// <summary>
        /// Looks up the SubSystemPage node by full navigation id, then falls back to the plain id;
        /// if neither is found, nothing happens.
        /// </summary>
        private void flexButtonNavigateToSubsystem_Click(object sender, System.EventArgs e) {
            
            try {
                string sSubsystemPage = navigationHelper.NavNode.GetProperty("SubSystemPage");
                NavNode navNode=MF.Services.NavigationController.GetNavNodeByFullNavId(sSubsystemPage);

                if (navNode==null) {
                    navNode=MF.Services.NavigationController.GetNavNodeByNavId(sSubsystemPage);
                }

                if (navNode!=null) {
                    MF.Services.NavigationController.NavigateTo(navNode.FullNavId);
                }
            }
            catch(Exception ex) {
                MF.Services.HandleException(ex);
            }		
        }
    }
}
