/*
 * Main window that keeps one TLX package in the translator's shared package and tracks its file in
 * sTlxFileName, which is null while no package is open. Open, Save and Import each change that
 * package or its file, then rebuild the list page, title and menus, and AskForSavingChanges guards
 * both opening another package and closing the window. A 500 ms timer keeps the title, the dirty
 * marker and the status bar current, and shows the TlxService version once the service is
 * reachable. All shared state goes through LocalServices.Instance, which the constructor creates
 * first and FormClosed disposes last.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

using de.dordato.util;
using de.dordato.tl;
using TlTextsRow = de.dordato.tl.TlxPackage.TlTextsRow;
using TlSemsRow = de.dordato.tl.TlxPackage.TlSemsRow;
using ClassifiedTextsRow = de.dordato.tl.TlxPackage.ClassifiedTextsRow;
using TlxEdit.pritevel_de;

namespace TlxEdit
{
    /// <summary>
    /// Das Hauptfenster von TlxEdit: zeigt die klassifizierten Texte des geöffneten TLX-Pakets
    /// (PageClassifiedTexts), öffnet, speichert und importiert Pakete und startet die Optionen.
    /// </summary>
    public class FormMain : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu;
        private System.Windows.Forms.MenuItem menuItemFile;
        private System.Windows.Forms.MenuItem menuItemOpen;
        private System.Windows.Forms.MenuItem menuItemSave;
        private System.Windows.Forms.MenuItem menuItemSaveAs;
        private System.Windows.Forms.MenuItem menuItemImport;
        private System.Windows.Forms.MenuItem menuItemSeparator;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemExtras;
        private System.Windows.Forms.MenuItem menuItemOptions;
        /// <summary>
        /// SaveListColumnWidths reads this page's listViewClassifiedTexts directly, so the page
        /// must expose that list.
        /// </summary>
        private PageClassifiedTexts pageClassifiedTexts;
        private System.Windows.Forms.StatusBar statusBar;
        private System.Windows.Forms.StatusBarPanel statusBarPanelFile;
        private System.Windows.Forms.StatusBarPanel statusBarPanelTlxService;
        /// <summary>
        /// Enabled and set to 500 ms in InitializeComponent; each tick refreshes the title and the
        /// TlxService panel.
        /// </summary>
        private System.Windows.Forms.Timer timerStatus;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.ComponentModel.IContainer components;

        // Datei des geöffneten Pakets; null, solange keins geöffnet ist
        private string sTlxFileName = null;
        // Version, die der TlxService zuletzt gemeldet hat; null, solange keiner gefunden ist
        private string sTlxServiceVersion = null;

        public FormMain()
        {
            // LocalServices zuerst: alle Seiten und Dialoge erreichen es über LocalServices.Instance.
            LocalServices.SetInstance(new LocalServices(this));

            // Must run before the next three calls, because they use this.Font, the status bar
            // panel and the menu items that it creates.
            InitializeComponent();

            ApplyFontFromRegistry();
            UpdateTitle();
            // No file is open yet, so Save, Save As and Import start disabled.
            EnableMenuItems();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container holds the menu and the timer, so disposing it also stops the timer.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuItemFile = new System.Windows.Forms.MenuItem();
            this.menuItemOpen = new System.Windows.Forms.MenuItem();
            this.menuItemSave = new System.Windows.Forms.MenuItem();
            this.menuItemSaveAs = new System.Windows.Forms.MenuItem();
            this.menuItemImport = new System.Windows.Forms.MenuItem();
            this.menuItemSeparator = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemExtras = new System.Windows.Forms.MenuItem();
            this.menuItemOptions = new System.Windows.Forms.MenuItem();
            this.pageClassifiedTexts = new TlxEdit.PageClassifiedTexts();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.statusBarPanelFile = new System.Windows.Forms.StatusBarPanel();
            this.statusBarPanelTlxService = new System.Windows.Forms.StatusBarPanel();
            this.timerStatus = new System.Windows.Forms.Timer(this.components);
            this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelTlxService)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile,
            this.menuItemExtras});
            // 
            // menuItemFile
            // 
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemOpen,
            this.menuItemSave,
            this.menuItemSaveAs,
            this.menuItemImport,
            this.menuItemSeparator,
            this.menuItemExit});
            this.menuItemFile.Text = "&Datei";
            // 
            // menuItemOpen
            // 
            this.menuItemOpen.Index = 0;
            this.menuItemOpen.Shortcut = System.Windows.Forms.Shortcut.CtrlO;
            this.menuItemOpen.Text = "Ö&ffnen...";
            this.menuItemOpen.Click += new System.EventHandler(this.menuItemOpen_Click);
            // 
            // menuItemSave
            // 
            this.menuItemSave.Index = 1;
            this.menuItemSave.Shortcut = System.Windows.Forms.Shortcut.CtrlS;
            this.menuItemSave.Text = "&Speichern";
            this.menuItemSave.Click += new System.EventHandler(this.menuItemSave_Click);
            // 
            // menuItemSaveAs
            // 
            this.menuItemSaveAs.Index = 2;
            this.menuItemSaveAs.Text = "Speichern &unter...";
            this.menuItemSaveAs.Click += new System.EventHandler(this.menuItemSaveAs_Click);
            // 
            // menuItemImport
            // 
            this.menuItemImport.Index = 3;
            this.menuItemImport.Text = "&Importieren...";
            this.menuItemImport.Click += new System.EventHandler(this.menuItemImport_Click);
            // 
            // menuItemSeparator
            // 
            this.menuItemSeparator.Index = 4;
            this.menuItemSeparator.Text = "-";
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 5;
            this.menuItemExit.Text = "&Beenden";
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemExtras
            // 
            this.menuItemExtras.Index = 1;
            this.menuItemExtras.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemOptions});
            this.menuItemExtras.Text = "E&xtras";
            // 
            // menuItemOptions
            // 
            this.menuItemOptions.Index = 0;
            this.menuItemOptions.Text = "&Optionen...";
            this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
            // 
            // pageClassifiedTexts
            // 
            this.pageClassifiedTexts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pageClassifiedTexts.Location = new System.Drawing.Point(0, 0);
            this.pageClassifiedTexts.Name = "pageClassifiedTexts";
            this.pageClassifiedTexts.Size = new System.Drawing.Size(784, 519);
            this.pageClassifiedTexts.TabIndex = 0;
            // 
            // statusBar
            // 
            this.statusBar.Location = new System.Drawing.Point(0, 519);
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.statusBarPanelFile,
            this.statusBarPanelTlxService});
            this.statusBar.ShowPanels = true;
            this.statusBar.Size = new System.Drawing.Size(784, 22);
            this.statusBar.TabIndex = 1;
            // 
            // statusBarPanelFile
            // 
            this.statusBarPanelFile.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
            this.statusBarPanelFile.Name = "statusBarPanelFile";
            // 
            // statusBarPanelTlxService
            // 
            this.statusBarPanelTlxService.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Contents;
            this.statusBarPanelTlxService.Name = "statusBarPanelTlxService";
            this.statusBarPanelTlxService.Text = "TlxService: nicht verbunden";
            // 
            // timerStatus
            // 
            this.timerStatus.Enabled = true;
            this.timerStatus.Interval = 500;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            // 
            // openFileDialog
            // 
            this.openFileDialog.Filter = "TLX-Pakete (*.tlx)|*.tlx|Alle Dateien (*.*)|*.*";
            // 
            // saveFileDialog
            // 
            this.saveFileDialog.DefaultExt = "tlx";
            this.saveFileDialog.Filter = "TLX-Pakete (*.tlx)|*.tlx|Alle Dateien (*.*)|*.*";
            // 
            // FormMain
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(784, 541);
            this.Controls.Add(this.pageClassifiedTexts);
            this.Controls.Add(this.statusBar);
            this.Menu = this.mainMenu;
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TlxEdit";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMain_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.statusBarPanelTlxService)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Blocks until the main form has closed, and FormMain_FormClosed has run by then.
            Application.Run(new FormMain());
        }

        /// <summary>
        /// Die Schriftart aus dem Registry-Wert FontFormMain übernehmen (siehe FormOptions); ein
        /// leerer oder ungültiger Wert lässt die Schriftart, wie sie ist.
        /// </summary>
        private void ApplyFontFromRegistry()
        {
            // The "" default turns a missing value into an empty string, and "as string" turns a
            // non-string value into null; both cases return on the next line.
            string sFont = LocalServices.Instance.RegistryKeyTlxEditUser.GetValue("FontFormMain", "") as string;
            if (string.IsNullOrEmpty(sFont))
                return;
            // A stored value that cannot be parsed throws here, and the empty catch keeps the
            // current font so startup never fails on it.
            try
            {
                Font font = LocalServices.Instance.GetFontFromString(sFont);
                if (font != null)
                {
                    this.Font = font;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the title from the file name and the dirty state; for example, "C:\p\app.tlx"
        /// with changes gives the title "TlxEdit - app.tlx *", and the status panel gets the full
        /// path.
        /// </summary>
        private void UpdateTitle()
        {
            string sTitle = "TlxEdit";
            if (sTlxFileName != null)
            {
                sTitle += " - " + System.IO.Path.GetFileName(sTlxFileName);
                if (LocalServices.Instance.IsTlxPackageDirty())
                    sTitle += " *";
            }
            // The timer calls this twice a second, so the text is assigned only when it has
            // actually changed.
            if (this.Text != sTitle)
                this.Text = sTitle;
            string sFile = (sTlxFileName != null) ? sTlxFileName : "";
            if (statusBarPanelFile.Text != sFile)
                statusBarPanelFile.Text = sFile;
        }

        /// <summary>
        /// Die Spaltenbreiten der Liste speichern; PageClassifiedTexts.UpdateClassifiedTexts liest
        /// sie wieder (Settings\ClassifiedTextsListColumnsNNWidth).
        /// </summary>
        private void SaveListColumnWidths()
        {
            // Ohne Paket zeigt die Liste nur die Spalten des Designers.
            if (sTlxFileName == null)
                return;
            // CreateSubKey opens Settings or creates it when it is missing.
            RegistryKey registryKey = LocalServices.Instance.RegistryKeyTlxEditUser.CreateSubKey("Settings");
            ListView listView = pageClassifiedTexts.listViewClassifiedTexts;
            for (int i = 0; i < listView.Columns.Count; i++)
            {
                // "00" gives two digits, so column 3 is stored as
                // ClassifiedTextsListColumns03Width.
                registryKey.SetValue("ClassifiedTextsListColumns" + i.ToString("00") + "Width", listView.Columns[i].Width);
            }
        }

        /// <summary>
        /// Fragt bei Änderungen, ob gespeichert werden soll. false: der Benutzer hat abgebrochen
        /// (oder das Speichern ging schief).
        /// </summary>
        private bool AskForSavingChanges()
        {
            if (!LocalServices.Instance.IsTlxPackageDirty())
                return true;
            DialogResult dialogResult = MessageBox.Show(this, "Das TLX-Paket wurde geändert. Änderungen speichern?", "TlxEdit", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            // A cancelled or failed save returns false, which stops the open or close that asked.
            if (dialogResult == DialogResult.Yes)
                return SaveTlxPackage(false);
            // No discards the changes and returns true; Cancel returns false.
            return (dialogResult == DialogResult.No);
        }

        /// <summary>
        /// Ein TLX-Paket in das Paket des Translators laden und die Liste neu aufbauen.
        /// </summary>
        private void OpenTlxPackage(string sFileName)
        {
            // Runs while the list still shows the old package's columns, before the list is
            // rebuilt.
            SaveListColumnWidths();
            TlxPackage tlxPackage = LocalServices.Instance.TlxTranslator.TlxPackage;
            // Without this Clear, ReadXml would merge the file's rows into the old package's rows.
            tlxPackage.Clear();
            try
            {
                tlxPackage.ReadXml(sFileName);
                // Marks all rows just read as unchanged, so later edits stand out from the loaded
                // state.
                tlxPackage.AcceptChanges();
                // The file name is taken only after the whole read has succeeded.
                sTlxFileName = sFileName;
            }
            catch (Exception exc)
            {
                // Ein halb gelesenes Paket wird nicht gezeigt.
                tlxPackage.Clear();
                sTlxFileName = null;
                MessageBox.Show(this, "Das TLX-Paket '" + sFileName + "' konnte nicht gelesen werden:" + Environment.NewLine + exc.Message, "TlxEdit", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Runs after both success and failure, so the lookup by native text and the list
            // always match the new or emptied package.
            LocalServices.Instance.InvalidateClassifiedTextsByNative();
            LocalServices.Instance.ValidateTlxPackage();
            pageClassifiedTexts.UpdateClassifiedTexts();
            UpdateTitle();
            EnableMenuItems();
        }

        /// <summary>
        /// Das Paket in seine Datei schreiben; ohne Datei (oder mit bSaveAs) wird erst nach dem
        /// Namen gefragt. false: abgebrochen oder nicht geschrieben.
        /// </summary>
        private bool SaveTlxPackage(bool bSaveAs)
        {
            string sFileName = sTlxFileName;
            // Save As, or a package without a file, shows the dialog; plain Save with a known file
            // writes straight to it.
            if (bSaveAs || sFileName == null)
            {
                if (sFileName != null)
                {
                    // Opens the dialog in the current file's folder with its name filled in.
                    saveFileDialog.InitialDirectory = System.IO.Path.GetDirectoryName(sFileName);
                    saveFileDialog.FileName = System.IO.Path.GetFileName(sFileName);
                }
                if (saveFileDialog.ShowDialog(this) != DialogResult.OK)
                    return false;
                sFileName = saveFileDialog.FileName;
            }
            try
            {
                // If the write fails, sTlxFileName keeps its old value and the caller gets false.
                LocalServices.Instance.TlxTranslator.TlxPackage.WriteXml(sFileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "Das TLX-Paket '" + sFileName + "' konnte nicht gespeichert werden:" + Environment.NewLine + exc.Message, "TlxEdit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            // The chosen name becomes the package's file, so a later plain Save writes there.
            sTlxFileName = sFileName;
            LocalServices.Instance.ValidateTlxPackage();
            UpdateTitle();
            return true;
        }

        /// <summary>
        /// Ein anderes TLX-Paket importieren: der Importfilter wählt die Sprachen, nur deren Texte
        /// kommen herein. Bekannte Texte (gleicher Native-Text) bekommen die Übersetzungen, neue
        /// Texte werden mit ihren Attributen angelegt.
        /// </summary>
        private void ImportTlxPackage(string sFileName)
        {
            // The file is read into a separate package, so a failed read leaves the open package
            // untouched.
            TlxPackage tlxPackageImport = new TlxPackage();
            try
            {
                tlxPackageImport.ReadXml(sFileName);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, "Das TLX-Paket '" + sFileName + "' konnte nicht gelesen werden:" + Environment.NewLine + exc.Message, "TlxEdit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The import needs a project row in the source file, not only texts.
            if (tlxPackageImport.TlProject.Rows.Count == 0)
            {
                MessageBox.Show(this, "Das TLX-Paket '" + sFileName + "' enthält kein Projekt.", "TlxEdit", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string[] saImportLocales;
            using (FormImportFilter formImportFilter = new FormImportFilter())
            {
                // Erst das Paket, dann die Zielsprachen: beide füllen die Liste, und die Liste
                // braucht das Paket.
                formImportFilter.TlxPackageImport = tlxPackageImport;
                formImportFilter.AvailableLocalesAtTarget = LocalServices.Instance.TlxTranslator.AvailableLocales;
                // Cancel ends the import before anything in the open package has changed.
                if (formImportFilter.ShowDialog(this) != DialogResult.OK)
                    return;
                saImportLocales = formImportFilter.ImportLocales;
            }
            if (saImportLocales.Length == 0)
                return;

            TlxPackage tlxPackage = LocalServices.Instance.TlxTranslator.TlxPackage;
            // Every new classified text is attached to the first project of the open package.
            TlxPackage.TlProjectRow tlProjectRow = (TlxPackage.TlProjectRow)tlxPackage.TlProject.Rows[0];
            int nImportedTexts = 0;
            foreach (ClassifiedTextsRow classifiedTextsRowImport in tlxPackageImport.ClassifiedTexts.Rows)
            {
                TlSemsRow tlSemsRowImport = classifiedTextsRowImport.TlSemsRow;
                // Source texts without a sem row have no translations to carry over, so they are
                // skipped.
                if (tlSemsRowImport == null)
                    continue;
                // A Native value on the classified text takes precedence; otherwise the sem's
                // Native is used.
                string sNative = classifiedTextsRowImport.IsNativeNull() ? tlSemsRowImport.Native : classifiedTextsRowImport.Native;

                TlSemsRow tlSemsRow;
                // A text with the same native text in the open package keeps its own sem row, so
                // only its translations are merged.
                ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(sNative);
                if (classifiedTextsRow != null)
                {
                    tlSemsRow = classifiedTextsRow.TlSemsRow;
                }
                else
                {
                    // neuer Text im Zielprojekt
                    string sUID = TlxPackageHelper.CreateTlSemUID(tlProjectRow.ProjectID, sNative);
                    tlSemsRow = LocalServices.Instance.GetTlSemsRowFromUID(sUID);
                    // A sem with this UID can exist without a classified text in this project; it
                    // is then reused instead of being added again.
                    if (tlSemsRow == null)
                    {
                        tlSemsRow = tlxPackage.TlSems.NewTlSemsRow();
                        tlSemsRow.UID = sUID;
                        tlSemsRow.Native = sNative;
                        // NativeLocale may be null; the list needs Attributes not null.
                        tlSemsRow["NativeLocale"] = tlSemsRowImport["NativeLocale"];
                        tlSemsRow.Attributes = (tlSemsRowImport["Attributes"] as string) ?? "";
                        tlxPackage.TlSems.AddTlSemsRow(tlSemsRow);
                    }
                    classifiedTextsRow = tlxPackage.ClassifiedTexts.NewClassifiedTextsRow();
                    classifiedTextsRow.TlSemsRow = tlSemsRow;
                    classifiedTextsRow.TlProjectRow = tlProjectRow;
                    if (!classifiedTextsRowImport.IsReplacementsNull())
                        classifiedTextsRow.Replacements = classifiedTextsRowImport.Replacements;
                    tlxPackage.ClassifiedTexts.AddClassifiedTextsRow(classifiedTextsRow);
                    // Invalidated right away so that a later source row with the same native text
                    // finds this new row and no duplicate is created.
                    LocalServices.Instance.InvalidateClassifiedTextsByNative();
                }

                foreach (TlTextsRow tlTextsRowImport in tlSemsRowImport.GetTlTextsRows())
                {
                    // Only the locales chosen in the import filter are copied; all others are left
                    // alone.
                    if (!Utils.StringArrayContains(saImportLocales, tlTextsRowImport.Locale))
                        continue;
                    // An existing translation in that locale is overwritten, otherwise a new text
                    // row is added.
                    TlTextsRow tlTextsRow = LocalServices.Instance.GetTlTextsRow(tlSemsRow, tlTextsRowImport.Locale);
                    if (tlTextsRow == null)
                    {
                        tlTextsRow = tlxPackage.TlTexts.NewTlTextsRow();
                        tlTextsRow.Locale = tlTextsRowImport.Locale;
                        tlTextsRow.TlSemsRow = tlSemsRow;
                        tlxPackage.TlTexts.AddTlTextsRow(tlTextsRow);
                    }
                    // Null text or comment from the source becomes "" in the target.
                    tlTextsRow.Text = tlTextsRowImport.IsTextNull() ? "" : tlTextsRowImport.Text;
                    tlTextsRow.Comment = tlTextsRowImport.IsCommentNull() ? "" : tlTextsRowImport.Comment;
                    tlTextsRow.Status = tlTextsRowImport.Status;
                    // Counts every text written, new or overwritten; two texts in each of two
                    // chosen locales count 4.
                    nImportedTexts++;
                }
            }

            LocalServices.Instance.InvalidateClassifiedTextsByNative();
            LocalServices.Instance.InvalidateTlxPackage();
            // The current widths are saved before the rebuild, so the rebuilt list keeps them.
            SaveListColumnWidths();
            pageClassifiedTexts.UpdateClassifiedTexts();
            UpdateTitle();
            // For example, 12 texts in en and fr show "12 Texte importiert (en, fr).".
            MessageBox.Show(this, nImportedTexts.ToString() + " Texte importiert (" + string.Join(", ", saImportLocales) + ").", "TlxEdit");
        }

        /// <summary>
        /// Speichern und Importieren nur mit geöffnetem Paket (auch für die Tastenkürzel).
        /// </summary>
        private void EnableMenuItems()
        {
            // An open package is defined only by a known file name.
            bool bTlxPackageOpen = (sTlxFileName != null);
            menuItemSave.Enabled = bTlxPackageOpen;
            menuItemSaveAs.Enabled = bTlxPackageOpen;
            menuItemImport.Enabled = bTlxPackageOpen;
        }

        private void menuItemOpen_Click(object sender, System.EventArgs e)
        {
            if (!AskForSavingChanges())
                return;
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                OpenTlxPackage(openFileDialog.FileName);
            }
        }

        private void menuItemSave_Click(object sender, System.EventArgs e)
        {
            // Repeats the menu's enabled check so a call without an open package does nothing.
            if (sTlxFileName != null)
                SaveTlxPackage(false);
        }

        private void menuItemSaveAs_Click(object sender, System.EventArgs e)
        {
            if (sTlxFileName != null)
                SaveTlxPackage(true);
        }

        private void menuItemImport_Click(object sender, System.EventArgs e)
        {
            if (sTlxFileName == null)
                return;
            // Shares the Open dialog, so it starts in the folder used last.
            if (openFileDialog.ShowDialog(this) == DialogResult.OK)
            {
                ImportTlxPackage(openFileDialog.FileName);
            }
        }

        private void menuItemExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void menuItemOptions_Click(object sender, System.EventArgs e)
        {
            using (FormOptions formOptions = new FormOptions())
            {
                formOptions.ShowDialog(this);
            }
            // OK hat die Schriftart vielleicht geändert.
            ApplyFontFromRegistry();
        }

        private void timerStatus_Tick(object sender, System.EventArgs e)
        {
            UpdateTitle();

            // Der Suchfaden von LocalServices prüft den TlxService; hier wird nur sein Ergebnis
            // gezeigt.
            TlxService tlxService = LocalServices.Instance.TlxService;
            // Without a service the version is forgotten, so after a reconnect it is fetched
            // again.
            if (tlxService == null)
            {
                sTlxServiceVersion = null;
            }
            else if (sTlxServiceVersion == null)
            {
                try
                {
                    // Asked only once per connection, because later ticks find sTlxServiceVersion
                    // set.
                    sTlxServiceVersion = tlxService.GetVersion();
                }
                catch (Exception)
                {
                    // A failing call hands the service back to LocalServices as invalid; the
                    // version stays null and the panel shows "nicht verbunden".
                    LocalServices.Instance.InvalidateTlxService();
                }
            }
            string sText = (sTlxServiceVersion == null) ? "TlxService: nicht verbunden" : "TlxService: Version " + sTlxServiceVersion;
            if (statusBarPanelTlxService.Text != sText)
                statusBarPanelTlxService.Text = sText;
        }

        private void FormMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancel or a failed save keeps the window open with the package unchanged.
            if (!AskForSavingChanges())
            {
                e.Cancel = true;
                return;
            }
            // The widths are saved only when the window really closes.
            SaveListColumnWidths();
        }

        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Stops the timer first, so no tick can reach LocalServices after it is disposed.
            timerStatus.Enabled = false;
            // Beendet den Suchfaden für den TlxService; sonst hält er den Prozess am Leben.
            LocalServices.Instance.Dispose();
        }
    }
}
