/*
 * Shows PVI transactions in an embedded control that fills the page, with function keys to abort a
 * transaction, scroll the object list or return to the caller. Activating cancels the page and
 * shows a warning box when no PVI connection exists. Activated passes both the connection and the
 * transfer object to the control and starts its refresh timer before it reads the key bindings.
 * DeActivating stops the timer again.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using de.dordato.winforms;
using de.dordato.pm.core;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// Page hosting the transaction control; its abort action is bound to the navigation node's
    /// FKeyDelete property, the same property the statistic page uses for clearing.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class PagePviDiagTransaction : Page
    {
        /// <summary>
        /// The control needs both PviCom and PviPmXfer, and both are set only in Activated.
        /// </summary>
        private de.dordato.pm.winforms.PviDiagTransaction pviDiagTransaction;
        private System.ComponentModel.IContainer components = null;
        private Keys keyOk = Keys.None;
        private Keys keyAbort = Keys.None;
        private Keys keyScrollUp = Keys.None;
        private Keys keyScrollDown = Keys.None;

        public PagePviDiagTransaction()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Container components are released only when disposing explicitly.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Vom Designer generiert

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pviDiagTransaction = new de.dordato.pm.winforms.PviDiagTransaction();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pviDiagTransaction)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Activating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_Activating);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            // 
            // pviDiagTransaction
            // 
            this.pviDiagTransaction.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pviDiagTransaction.Location = new System.Drawing.Point(0, 0);
            this.pviDiagTransaction.Name = "pviDiagTransaction";
            this.pviDiagTransaction.PviCom = null;
            this.pviDiagTransaction.PviPmXfer = null;
            this.pviDiagTransaction.Size = new System.Drawing.Size(640, 384);
            this.pviDiagTransaction.TabIndex = 0;
            this.pviDiagTransaction.TimerRefreshActivated = false;
            // 
            // PagePviDiagTransaction
            // 
            this.Controls.Add(this.pviDiagTransaction);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PagePviDiagTransaction";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pviDiagTransaction)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion


        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // The first matching branch wins; the abort key calls TransactionAbort on the control.
            if (e.KeyData == this.keyAbort)
            {
                this.pviDiagTransaction.TransactionAbort();
            }
            else if (e.KeyData == this.keyScrollUp)
            {
                // true scrolls up and false scrolls down.
                this.pviDiagTransaction.PviObjectsScroll(true);
            }
            else if (e.KeyData == this.keyScrollDown)
            {
                this.pviDiagTransaction.PviObjectsScroll(false);
            }
            else if (e.KeyData == this.keyOk)
            {
                MF.Services.NavigationController.NavigateToCaller();
            }
        }
        /// <summary>
        /// Servicefunktionen wurden aktiviert.
        /// </summary>
        private void navigationHelper_Activating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // With no PVI connection, a warning box replaces the page.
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
                    // Only the OK key is read for the warning box; if reading fails, it keeps its
                    // last value, initially Keys.None.
                    this.keyOk = NavNode.GetKeyDataFromName(this.navigationHelper.NavNode.GetProperty("FKeyOk"));
                }
                catch (Exception ex)
                {
                    MF.Services.HandleException(ex);
                }
                page.FKeyAssignment = this.keyOk.ToString();

                MF.Services.MatrixTaskBar.NavigationController.ShowDialogBegin(page, null);
                // Cancelling keeps the navigation from activating this page.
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
                // Entering from outside pushes the caller, and the OK key later returns to it
                // through NavigateToCaller.
                MF.Services.NavigationController.PushCaller();
            }

            // The timer starts before the key bindings are read, so the control keeps refreshing
            // even when reading them fails.
            this.pviDiagTransaction.PviCom = MF.Services.PviCom;
            this.pviDiagTransaction.PviPmXfer = MF.Services.PviPmXfer;
            this.pviDiagTransaction.TimerRefreshActivated = true;

            try
            {
                NavNode navNode = this.navigationHelper.NavNode;
                this.keyOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
                // keyAbort reads the FKeyDelete property.
                this.keyAbort = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyDelete"));
                this.keyScrollUp = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyScrollUp"));
                this.keyScrollDown = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyScrollDown"));
            }
            catch (Exception ex)
            {
                MF.Services.HandleException(ex);
            }
        }
        /// <summary>
        /// Servicefunktionen wurde deaktiviert.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Refreshing stops once the page is left and resumes on the next activation.
            this.pviDiagTransaction.TimerRefreshActivated = false;
        }
    }
}
