/*
 * Shows operating-system details in a two-column list view, writes every operating-system property
 * to a CSV file the user picks, and looks up a single property by name. The inherited
 * navigationHelper drives it: Connected subscribes to application-wide font, design and language
 * events, and Activated refills the list. A language change refills the list only while the page
 * is active. The button handler and the property-name edit both call into de.dordato.util.OsInfo,
 * and the result of the name lookup goes to a read-only edit.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using de.dordato.framework.matrix;

namespace de.dordato.framework.matrix
{
   /// <summary>
   /// Keeps the page out of the Windows Forms designer toolbox.
   /// </summary>
   [ToolboxItem(false)]
   public class PageOsInfo : de.dordato.framework.matrix.Page
   {
      private de.dordato.winforms.FlexBox          _flexBoxOsInfos;
      private System.Windows.Forms.ListView       _listViewOsInfos;
      private System.Windows.Forms.ColumnHeader   columnHeader_Name;
      private System.Windows.Forms.ColumnHeader   columnHeader_Value;
      private de.dordato.winforms.FlexButton        _flexButtonCreatePropertyCsvFile;
      private System.Windows.Forms.OpenFileDialog _openFileDialog;
      /// <summary>
      /// Read-only edit that shows the value found for the name typed into _pmEditPropertyName.
      /// </summary>
      private de.dordato.pm.winforms.PmEdit         _pmEditPropertyValue;
      /// <summary>
      /// Editable field whose PmValueChange event triggers the property lookup.
      /// </summary>
      private de.dordato.pm.winforms.PmEdit         _pmEditPropertyName;


#region Component Designer generated code
      /// <summary>
      /// InitializeComponent never assigns this container, so it stays null and Dispose skips it.
      /// </summary>
      private System.ComponentModel.IContainer components = null;
      /// <summary>
      /// Constructor
      /// </summary>
      public PageOsInfo()
      {
         // Also attaches the Connected, Activated and KeyPressed handlers to the inherited
         // navigationHelper.
         InitializeComponent();
      }
      /// <summary>
      /// Dispose all ressources
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         // Managed components are released only on an explicit Dispose, not when called from a
         // finalizer.
         if (disposing)
         {
            if (components != null)
            {
               components.Dispose();
            }
         }
         // The base page is disposed in both cases, after this page's own resources.
         base.Dispose(disposing);
      }
      /// <summary>
      /// Required method for Designer support - do not modify
      /// the contents of this method with the code editor.
      /// </summary>
      private void InitializeComponent()
      {
         this._flexBoxOsInfos = new de.dordato.winforms.FlexBox();
         this._pmEditPropertyValue = new de.dordato.pm.winforms.PmEdit();
         this._pmEditPropertyName = new de.dordato.pm.winforms.PmEdit();
         this._flexButtonCreatePropertyCsvFile = new de.dordato.winforms.FlexButton();
         this._listViewOsInfos = new System.Windows.Forms.ListView();
         this.columnHeader_Name = new System.Windows.Forms.ColumnHeader();
         this.columnHeader_Value = new System.Windows.Forms.ColumnHeader();
         this._openFileDialog = new System.Windows.Forms.OpenFileDialog();
         ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
         this._flexBoxOsInfos.SuspendLayout();
         ((System.ComponentModel.ISupportInitialize)(this._pmEditPropertyValue)).BeginInit();
         ((System.ComponentModel.ISupportInitialize)(this._pmEditPropertyName)).BeginInit();
         this.SuspendLayout();
         // 
         // navigationHelper
         // 
         this.navigationHelper.Connected += new EventHandler(this.navigationHelper_Connected);
         this.navigationHelper.Activated += new EventHandler(this.navigationHelper_Activated);
         this.navigationHelper.KeyPressed += new KeyEventHandler(this.navigationHelper_KeyPressed);
         // 
         // _flexBoxOsInfos
         // 
         this._flexBoxOsInfos.Border3DStyle = System.Windows.Forms.Border3DStyle.Etched;
         this._flexBoxOsInfos.Controls.Add(this._pmEditPropertyValue);
         this._flexBoxOsInfos.Controls.Add(this._pmEditPropertyName);
         this._flexBoxOsInfos.Controls.Add(this._flexButtonCreatePropertyCsvFile);
         this._flexBoxOsInfos.Controls.Add(this._listViewOsInfos);
         this._flexBoxOsInfos.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
         this._flexBoxOsInfos.Location = new System.Drawing.Point(3, 12);
         this._flexBoxOsInfos.Name = "_flexBoxOsInfos";
         this._flexBoxOsInfos.Size = new System.Drawing.Size(627, 369);
         this._flexBoxOsInfos.TabIndex = 21;
         this._flexBoxOsInfos.Text = "Betriebssystem Informationen";
         this.winFormTranslator.SetTranslate(this._flexBoxOsInfos, true);
         // 
         // _pmEditPropertyValue
         // 
         this._pmEditPropertyValue.LabelSizeRel = 0;
         this._pmEditPropertyValue.Location = new System.Drawing.Point(268, 324);
         this._pmEditPropertyValue.Name = "_pmEditPropertyValue";
         this._pmEditPropertyValue.NavGroupId = "";
         this._pmEditPropertyValue.NavOperator = null;
         this._pmEditPropertyValue.PmAttributes = "Label=\"Eigenschaftswert\";DefVal=\"\";DataType=\"String\";";
         this._pmEditPropertyValue.PmDataViewName = "";
         this._pmEditPropertyValue.PmId = "_pmEditPropertyValue";
         this._pmEditPropertyValue.PmMiniTouchKeyboardActive = false;
         this._pmEditPropertyValue.PmRowsOffset = 0;
         this._pmEditPropertyValue.ReadOnly = true;
         this._pmEditPropertyValue.Size = new System.Drawing.Size(221, 32);
         this._pmEditPropertyValue.TabIndex = 2;
         // 
         // _pmEditPropertyName
         // 
         this._pmEditPropertyName.LabelSizeRel = 40;
         this._pmEditPropertyName.Location = new System.Drawing.Point(8, 324);
         this._pmEditPropertyName.Name = "_pmEditPropertyName";
         this._pmEditPropertyName.NavGroupId = "";
         this._pmEditPropertyName.NavOperator = null;
         this._pmEditPropertyName.PmAttributes = "Label=\"Eigenschaftsname\";DefVal=\"\";DataType=\"String\";";
         this._pmEditPropertyName.PmDataViewName = "";
         this._pmEditPropertyName.PmId = "_pmEditPropertyName";
         this._pmEditPropertyName.PmMiniTouchKeyboardActive = false;
         this._pmEditPropertyName.PmRowsOffset = 0;
         this._pmEditPropertyName.ReadOnly = false;
         this._pmEditPropertyName.Size = new System.Drawing.Size(254, 32);
         this._pmEditPropertyName.TabIndex = 2;
         this._pmEditPropertyName.PmValueChange += new de.dordato.pm.core.PmDataEventHandler(this._pmEditPropertyName_PmValueChange);
         // 
         // _flexButtonCreatePropertyCsvFile
         // 
         this._flexButtonCreatePropertyCsvFile.DisplaySubNavigationIcon = false;
         this._flexButtonCreatePropertyCsvFile.Location = new System.Drawing.Point(495, 324);
         this._flexButtonCreatePropertyCsvFile.Name = "_flexButtonCreatePropertyCsvFile";
         this._flexButtonCreatePropertyCsvFile.Size = new System.Drawing.Size(125, 40);
         this._flexButtonCreatePropertyCsvFile.TabIndex = 1;
         this._flexButtonCreatePropertyCsvFile.Text = "Erzeuge Csv-Datei mit allen Eigenschaften";
         this.winFormTranslator.SetTranslate(this._flexButtonCreatePropertyCsvFile, true);
         this._flexButtonCreatePropertyCsvFile.UseVisualStyleBackColor = true;
         this._flexButtonCreatePropertyCsvFile.WordWrap = true;
         this._flexButtonCreatePropertyCsvFile.Click += new EventHandler(this._flexButtonCreatePropertyCsvFile_Click);
         // 
         // _listViewOsInfos
         // 
         this._listViewOsInfos.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {this.columnHeader_Name,
            this.columnHeader_Value});
         this._listViewOsInfos.FullRowSelect = true;
         this._listViewOsInfos.GridLines = true;
         this._listViewOsInfos.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
         this._listViewOsInfos.Location = new System.Drawing.Point(8, 26);
         this._listViewOsInfos.MultiSelect = false;
         this._listViewOsInfos.Name = "_listViewOsInfos";
         this._listViewOsInfos.ShowGroups = false;
         this._listViewOsInfos.Size = new System.Drawing.Size(612, 293);
         this._listViewOsInfos.TabIndex = 0;
         this.winFormTranslator.SetTranslate(this._listViewOsInfos, true);
         this._listViewOsInfos.UseCompatibleStateImageBehavior = false;
         this._listViewOsInfos.View = System.Windows.Forms.View.Details;
         // 
         // columnHeader_Name
         // 
         this.columnHeader_Name.Text = "Name";
         this.columnHeader_Name.Width = 300;
         // 
         // columnHeader_Value
         // 
         this.columnHeader_Value.Text = "Wert";
         this.columnHeader_Value.Width = 800;
         // 
         // _openFileDialog
         // 
         this._openFileDialog.CheckFileExists = false;
         this._openFileDialog.DefaultExt = "csv";
         this._openFileDialog.FileName = "WinOsInfo";
         this._openFileDialog.Filter = "CSV files|*.csv|All files|*.*";
         this._openFileDialog.SupportMultiDottedExtensions = true;
         // 
         // PageOsInfo
         // 
         this.Controls.Add(this._flexBoxOsInfos);
         this.Name = "PageOsInfo";
         this.Size = new System.Drawing.Size(640, 384);
         ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
         this._flexBoxOsInfos.ResumeLayout(false);
         ((System.ComponentModel.ISupportInitialize)(this._pmEditPropertyValue)).EndInit();
         ((System.ComponentModel.ISupportInitialize)(this._pmEditPropertyName)).EndInit();
         this.ResumeLayout(false);

      }
#endregion


      /// <summary>
      /// Will be called when navigationHelper is connected with the window 
      /// and properties will be handled
      /// </summary>
      private void navigationHelper_Connected(object sender, System.EventArgs e)
      {
         // Of these subscriptions, only font and language changes do any work on this page.
         MF.Services.DesignChanged += new EventHandler(Services_DesignChanged);
         MF.Services.FontsChanged += new EventHandler(Services_FontsChanged);
         MF.Services.LanguageChanged += new EventHandler(Services_LanguageChanged);
      }
      /// <summary>
      /// Will be called when page is opened
      /// </summary>
      private void navigationHelper_Activated(object sender, System.EventArgs e)
      {
         // Rebuilds the list on every opening, so the values are read fresh each time.
         FillListView();
      }

      /// <summary>
      /// Will be called when a key is pressed
      /// </summary>
      private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
      {
      }

      /// <summary>
      /// Will be called when visualisation font is changed
      /// </summary>
      private void Services_FontsChanged(object sender, System.EventArgs e)
      {
         // The list view follows the service's smaller text font rather than the page font.
         _listViewOsInfos.Font = MF.Services.SmallerTextFont;
      }
      /// <summary>
      /// Will be called when visualisation design is changed
      /// </summary>
      private void Services_DesignChanged(object sender, System.EventArgs e)
      {
      }
      /// <summary>
      /// Will be called when langauge is changed
      /// </summary>
      void Services_LanguageChanged(object sender, EventArgs e)
      {
         // An inactive page is skipped, because its next activation refills the list with the new
         // language anyway.
         if (NavigationHelper.Active)
         {
            FillListView();
         }
      }

      /// <summary>
      /// Fill the listview with actual OS informations
      /// </summary>
      private void FillListView()
      {
         // Layout is suspended while rows are rebuilt and resumed at the end of the method.
         _listViewOsInfos.SuspendLayout();
         // Clearing first keeps repeated fills from adding duplicate rows.
         _listViewOsInfos.Items.Clear();
         _listViewOsInfos.Groups.Clear();

         // Name
         ListViewItem lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Betriebssystem"));
         // Labels pass through the translation service, which is why a language change needs a
         // refill.
         lvItem.SubItems.Add(de.dordato.util.OsInfo.Caption);
         _listViewOsInfos.Items.Add(lvItem);

         // Version
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Version"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.Version.ToString());
         _listViewOsInfos.Items.Add(lvItem);

         // Servicepack
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Servicepack"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.ServicePack);
         _listViewOsInfos.Items.Add(lvItem);
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Servicepack-Version"));
         // Joins the two numbers with a dot, e.g. major 3 and minor 0 give "3.0".
         lvItem.SubItems.Add(de.dordato.util.OsInfo.ServicePackMajor.ToString() + "." + de.dordato.util.OsInfo.ServicePackMinor.ToString());
         _listViewOsInfos.Items.Add(lvItem);

         // SerialNumber
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Betriebssystem Seriennummer"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.SerialNumber);
         _listViewOsInfos.Items.Add(lvItem);

         // Architecture
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Betriebssystem Architektur"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.OsArchitecture);
         _listViewOsInfos.Items.Add(lvItem);

         // Language
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Sprach Code"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.Language.ToString());
         _listViewOsInfos.Items.Add(lvItem);

         // Window-Tyoes
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Größer als Windows XP"));
         // Boolean results appear as "True" or "False" and are not translated.
         lvItem.SubItems.Add(de.dordato.util.OsInfo.IsGreaterThanWinXp.ToString());
         _listViewOsInfos.Items.Add(lvItem);
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Größer als Windows VISTA"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.IsGreaterThanWinVista.ToString());
         _listViewOsInfos.Items.Add(lvItem);
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Größer als Windows 7"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.IsGreaterThanWin7.ToString());
         _listViewOsInfos.Items.Add(lvItem);
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Größer als Windows 8.0"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.IsGreaterThanWin80.ToString());
         _listViewOsInfos.Items.Add(lvItem);
         lvItem = new ListViewItem(MF.Services.TranslateServiceGeneral.Translate("Größer als Windows 8.1"));
         lvItem.SubItems.Add(de.dordato.util.OsInfo.IsGreaterThanWin81.ToString());
         _listViewOsInfos.Items.Add(lvItem);

         _listViewOsInfos.ResumeLayout();
      }

      /// <summary>
      /// Create a CSV file with all properties of Microsoft Win32_OperatingSystem Class
      /// </summary>
      private void _flexButtonCreatePropertyCsvFile_Click(object sender, EventArgs e)
      {
         // Each time the dialog opens, it starts in the user's Personal (Documents) folder.
         _openFileDialog.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
         // The dialog has CheckFileExists set to false, so the user can type a new name; it
         // suggests "WinOsInfo" with the csv extension.
         DialogResult dr = _openFileDialog.ShowDialog(this);
         // Cancelling leaves everything unchanged and writes no file.
         if (dr == DialogResult.OK)
         {
            string filePath = _openFileDialog.FileName;
            de.dordato.util.OsInfo.PrintAllPropertiesOfWin32_OperatingSystem(filePath);
         }
      }

      /// <summary>
      /// Looks up the typed property name and shows its value in the read-only edit; row 0 is used
      /// for both reading and writing.
      /// </summary>
      private void _pmEditPropertyName_PmValueChange(object sender, de.dordato.pm.core.PmDataEventArgs e)
      {
         // Get the entered Management Base Windows Operation System Property name
         string propertyName = _pmEditPropertyName.GetValue(0);
         // With an empty name no lookup happens, and the value edit keeps whatever it showed
         // before.
         if (propertyName != "")
         {
            _pmEditPropertyValue.SetValue(0, de.dordato.util.OsInfo.GetPropertyValue(propertyName));
         }
      }
   }
}
