/*
 * Shows a statistic of PVI errors in an embedded control and lets function keys clear it, scroll
 * it or return to the caller. Activating refuses to open the page and shows a warning box when no
 * PVI connection exists. Activated reads the four key bindings from the navigation node, then
 * passes the connection to the control and starts its refresh timer. DeActivating stops the timer,
 * so the control updates only while the page is active.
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
    /// Liste der Pvi-Fehler mit Anzeigezeit.
    /// </summary>
    [System.ComponentModel.ToolboxItem(false)]
    public class PagePviDiagStatistic : Page
    {
        /// <summary>
        /// Statistic control; it has no connection until Activated sets one.
        /// </summary>
        private de.dordato.pm.winforms.PviDiagStatistic pviDiagStatistic;
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// All bindings stay Keys.None until the page is activated and the navigation node supplies
        /// them.
        /// </summary>
        private Keys keyOk = Keys.None;
        private Keys keyDelete = Keys.None;
        private Keys keyScrollUp = Keys.None;
        private Keys keyScrollDown = Keys.None;

        public PagePviDiagStatistic()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // Container components are released only when disposing explicitly.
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.pviDiagStatistic = new de.dordato.pm.winforms.PviDiagStatistic();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pviDiagStatistic)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Activating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_Activating);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            // 
            // pviDiagStatistic
            // 
            this.pviDiagStatistic.Location = new System.Drawing.Point(0, 0);
            this.pviDiagStatistic.Name = "pviDiagStatistic";
            this.pviDiagStatistic.PviCom = null;
            this.pviDiagStatistic.Size = new System.Drawing.Size(640, 384);
            this.pviDiagStatistic.TabIndex = 0;
            this.pviDiagStatistic.TimerRefreshActivated = false;
            // 
            // PagePviDiagStatistic
            // 
            this.Controls.Add(this.pviDiagStatistic);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PagePviDiagStatistic";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pviDiagStatistic)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion


        private void navigationHelper_KeyPressed(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Checks run in order, so a key bound to several actions triggers only the first one;
            // the delete key empties the collected statistic.
            if (e.KeyData == this.keyDelete)
            {
                this.pviDiagStatistic.ClearStatistic();
            }
            else if (e.KeyData == this.keyScrollUp)
            {
                // true scrolls up and false scrolls down.
                this.pviDiagStatistic.PviErrObjectsScroll(true);
            }
            else if (e.KeyData == this.keyScrollDown)
            {
                this.pviDiagStatistic.PviErrObjectsScroll(false);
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
                    // Only the OK key is needed for the warning box; if reading fails, it keeps
                    // its last value, initially Keys.None.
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

            // A failing property read skips the remaining bindings, which keep their previous
            // values.
            try
            {
                NavNode navNode = this.navigationHelper.NavNode;
                this.keyOk = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyOk"));
                this.keyDelete = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyDelete"));
                this.keyScrollUp = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyScrollUp"));
                this.keyScrollDown = NavNode.GetKeyDataFromName(navNode.GetProperty("FKeyScrollDown"));
            }
            catch (Exception ex)
            {
                MF.Services.HandleException(ex);
            }

            this.pviDiagStatistic.PviCom = MF.Services.PviCom;
            // Refreshing starts only after the connection has been set on the control.
            this.pviDiagStatistic.TimerRefreshActivated = true;
        }
        /// <summary>
        /// Servicefunktionen wurde deaktiviert.
        /// </summary>
        private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.pviDiagStatistic.TimerRefreshActivated = false;
        }
    }
}
