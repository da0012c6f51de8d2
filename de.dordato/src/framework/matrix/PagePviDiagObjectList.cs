/*
 * Shows a diagnostic list of PVI objects, lets the user scroll it with function keys and exports
 * it to a text file. Before the page opens, the Activating handler checks that a PVI connection
 * exists; if none exists, it shows a warning box and cancels the activation. Activated reads the
 * key bindings from the navigation node, hands the connection to the list control and starts its
 * refresh timer, which DeActivating stops again. KeyPressed turns the loaded keys into scroll
 * steps or a return to the caller. The context menu item writes all objects, sorted by name, to a
 * timestamped file in the log directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using de.dordato.winforms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// Zeigt alle PVI-Object an mit allen Details.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class PagePviDiagObjectList : Page
    {
        /// <summary>
        /// Embedded list control; it gets its connection only in Activated and refreshes only while
        /// its timer flag is set.
        /// </summary>
        private de.dordato.pm.winforms.PviDiagObjectList pviDiagObjectList;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Key bindings start as Keys.None and are filled from the navigation node's FKey
        /// properties when the page activates.
        /// </summary>
        private Keys keyOk = Keys.None;
        private Keys keyPageUp = Keys.None;
        private Keys keyLineUp = Keys.None;
        private Keys keyLineDown = Keys.None;
        private Keys keyPageDown = Keys.None;
        private System.Windows.Forms.MenuItem menuItemWriteListToFile;
        private FlexMenu flexMenu1;

        public PagePviDiagObjectList()
        {
            InitializeComponent();
            // Kontetstmenü erzeugen
            this.winFormTranslator.SetTranslate(this.flexMenu1, true);
            this.pviDiagObjectList.ContextMenu = this.flexMenu1;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Container components are released only on explicit disposal, not on the finalizer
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

        #region Vom Designer generiert

        /// <summary>
        /// This method is automatically generated, contents shouldn't be changed.
        /// </summary>
        private void InitializeComponent()
        {
            this.pviDiagObjectList = new de.dordato.pm.winforms.PviDiagObjectList();
            this.flexMenu1 = new de.dordato.winforms.FlexMenu();
            this.menuItemWriteListToFile = new System.Windows.Forms.MenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.Activating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_Activating);
            // 
            // pviDiagObjectList
            // 
            this.pviDiagObjectList.Location = new System.Drawing.Point(0, 0);
            this.pviDiagObjectList.Name = "pviDiagObjectList";
            this.pviDiagObjectList.PviCom = null;
            this.pviDiagObjectList.Size = new System.Drawing.Size(640, 384);
            this.pviDiagObjectList.TabIndex = 0;
            this.pviDiagObjectList.TimerRefreshActivated = false;
            // 
            // flexMenu1
            // 
            this.flexMenu1.BackColor = System.Drawing.SystemColors.Menu;
            this.flexMenu1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F);
            this.flexMenu1.ForeColor = System.Drawing.SystemColors.MenuText;
            this.flexMenu1.GrayedBackColor = System.Drawing.SystemColors.GrayText;
            this.flexMenu1.GrayedForeColor = System.Drawing.SystemColors.GrayText;
            this.flexMenu1.Height = 35;
            this.flexMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemWriteListToFile});
            this.flexMenu1.SelectedBackColor = System.Drawing.SystemColors.Highlight;
            this.flexMenu1.SelectedForeColor = System.Drawing.SystemColors.HighlightText;
            // 
            // menuItemWriteListToFile
            // 
            this.menuItemWriteListToFile.Index = 0;
            this.menuItemWriteListToFile.Text = "Liste in Datei schreiben";
            this.menuItemWriteListToFile.Click += new System.EventHandler(this.menuItemWriteListToFile_Click);
            // 
            // PagePviDiagObjectList
            // 
            this.Controls.Add(this.pviDiagObjectList);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PagePviDiagObjectList";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Servicefunktionen wurden aktiviert.
        /// </summary>
        private void navigationHelper_Activating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Without a PVI connection the page has nothing to show, so a warning box takes its
            // place.
            if (MF.Services.PviCom == null)
            {
                PageMessageBox page = new PageMessageBox();
                page.MessageBoxButtons = System.Windows.Forms.MessageBoxButtons.OK;
                page.MessageBoxIcon = System.Windows.Forms.MessageBoxIcon.Exclamation;
                page.MessageBoxTitle = "Achtung!";
                page.MessageBoxText = "Die PVI-Schnittstelle ist nicht aktiviert!";
                // FKey ok
                try
                {
                    // Only the OK key is read here, so the warning box can show which key closes
                    // it; if reading fails, the error goes to the central handler and the key
                    // keeps its last value, initially Keys.None.
                    this.keyOk = NavNode.GetKeyDataFromName(this.navigationHelper.NavNode.GetProperty("FKeyOk"));
                }
                catch (Exception ex)
                {
                    MF.Services.HandleException(ex);
                }
                page.FKeyAssignment = this.keyOk.ToString();

                MF.Services.MatrixTaskBar.NavigationController.ShowDialogBegin(page, null);
                // Cancelling stops the navigation from activating this page while the warning box
                // is shown instead.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Servicefunktionen wurden aktiviert.
        /// </summary>
        private void navigationHelper_Activated(object sender, EventArgs e)
        {
            // Falls die Page vor einem MessageBox erscheint, ziel schon auf das erste NachPrüffenster!
            if (MF.Services.NavigationController.IsCalledFromOutside())
            {
                // When the page is entered from outside, the caller is pushed, and the OK key
                // later returns to it through NavigateToCaller.
                MF.Services.NavigationController.PushCaller();
            }

            // All keys are read in one try block, so if one property read fails, the bindings
            // after it keep their previous values.
            try
            {
                NavNode navNode = this.navigationHelper.NavNode;
                this.keyOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
                this.keyPageUp = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyPageUp"));
                this.keyLineUp = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyLineUp"));
                this.keyLineDown = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyLineDown"));
                this.keyPageDown = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyPageDown"));
            }
            catch (Exception ex)
            {
                MF.Services.HandleException(ex);
            }

            // The connection is handed over on every activation, and the refresh timer runs only
            // until DeActivating clears it.
            this.pviDiagObjectList.PviCom = MF.Services.PviCom;
            this.pviDiagObjectList.TimerRefreshActivated = true;
        }
        /// <summary>
        /// Servicefunktionen wurde deaktiviert.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.pviDiagObjectList.TimerRefreshActivated = false;
        }
        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Branches are tested in order, so when two properties map to the same key, only the
            // earlier action runs; the first scroll argument chooses up, the second a page step
            // instead of a single line.
            if (e.KeyData == this.keyPageUp)
            {
                // Doppeltes scrollen
                this.pviDiagObjectList.PviErrObjectsScroll(true, true);
            }
            else if (e.KeyData == this.keyLineUp)
            {
                // einzelnes scrollen
                this.pviDiagObjectList.PviErrObjectsScroll(true, false);
            }
            else if (e.KeyData == this.keyLineDown)
            {
                // einzelnes scrollen
                this.pviDiagObjectList.PviErrObjectsScroll(false, false);
            }
            else if (e.KeyData == this.keyPageDown)
            {
                // Doppeltes scrollen
                this.pviDiagObjectList.PviErrObjectsScroll(false, true);
            }
            else if (e.KeyData == this.keyOk)
            {
                MF.Services.NavigationController.NavigateToCaller();
            }
        }

        private void menuItemWriteListToFile_Click(object sender, EventArgs e)
        {
            try
            {
                PviCom pviCom = MF.Services.PviCom;
                // The objects are copied into a list so they can be sorted by ObjectName with a
                // string comparison before writing.
                List<PviObject> list = new List<PviObject>( pviCom.GetPviObjects("") );
                list.Sort(delegate(PviObject p1, PviObject p2) { return p1.ObjectName.CompareTo(p2.ObjectName); });
                // The name has the form PviObjectList_yyyy-MM-dd_HHmmss.txt, and the file is
                // opened for appending, so two exports within the same second end up in one file.
                string fileName = System.IO.Path.Combine(MF.Services.LogDir.FullName, "PviObjectList_" + System.DateTime.Now.ToString("yyyy-MM-dd_HHmmss") + ".txt");
                System.IO.StreamWriter stream = new System.IO.StreamWriter(fileName, true, System.Text.Encoding.UTF8);
                int i = 0;
                foreach (PviObject o in list)
                {
                    // The write column is empty for access mode 1 and is wrapped in parentheses
                    // while IsTransmitted is false, e.g. (12); the read column is empty for mode 2
                    // and shows ? until IsReceived is true.
                    string sValWrite = (o.AccessMode == 1) ? "" : o.IsTransmitted ? o.GetValWriteString() : "(" + o.GetValWriteString() + ")";
                    string sValRead = (o.AccessMode == 2) ? "" : o.IsReceived ? o.GetValString() : "?";
                    // Each line is semicolon-separated and ends with a semicolon: running index,
                    // name, connection, variable type, write value, read value; the third object,
                    // for example, starts with 2;.
                    stream.WriteLine(PmConversion.ToString(i) + ";" + o.ObjectName + ";" + o.ConnectionDescription + ";" + o.VarType + ";" + sValWrite + ";" + sValRead + ";");

                    ++i;
                }
                stream.Close();
            }
            catch (Exception ex)
            {
                // Any exception while collecting or writing the list is passed to the central
                // handler.
                MF.Services.HandleException(ex);
            }
        }
   

    }
}
