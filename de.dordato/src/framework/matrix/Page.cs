/*
 * Serves as a base user control that puts a navigation helper, a resize helper, a translator and a
 * touch keyboard controller into one component container. When the navigation helper connects, two
 * static flags and the node's inherited "FixedSize" property decide whether flex resizing is
 * switched off for this page.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;


using de.dordato.framework.matrix;
using de.dordato.interfaces;
using de.dordato.util;
using de.dordato.winforms;
using de.dordato.pm.winforms;  

namespace de.dordato.framework.matrix
{
    /// <summary>
    /// Summary description for Page.
    /// </summary>
    [ToolboxItem(false)]
    [ToolboxBitmap(typeof(Page))]
    public class Page : UserControl, de.dordato.interfaces.NonTranslatable,
        de.dordato.winforms.Navigatable
    {
        /// <summary>
        /// Each helper is created in InitializeComponent with the shared components container
        /// passed to its constructor.
        /// </summary>
        protected NavigationHelper navigationHelper;
        protected FlexResize flexResize;
        protected de.dordato.tl.winforms.WinFormTranslator winFormTranslator;
        protected de.dordato.pm.winforms.PmMiniTouchKeyboardController pmMiniTouchKeyboardController; 

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// tells the designer to do the resizing for including all pages
        ///  including custom pages
        /// </summary>
        public static bool FixedSizeForAllPages = false;

        /// <summary>
        /// Tells the designer to do the resizing for the pages that explicitly want to do
        ///  not specify all pages but some key property (if some patch provides several
        ///  versions of pages, where some are fixed and other are not).
        /// </summary>
        public static bool FixedSizeForSelectedPages = false;

        public Page()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the explicit Dispose path releases the container; the finalizer path leaves
            // managed components alone.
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
        /// The BeginInit/EndInit pairs bracket the property assignments, so each helper sees its
        /// settings as one batch.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.navigationHelper = 
                new de.dordato.winforms.NavigationHelper(this.components);
            this.flexResize = new de.dordato.winforms.FlexResize(this.components);
            this.winFormTranslator = 
                new de.dordato.tl.winforms.WinFormTranslator(this.components);
            this.pmMiniTouchKeyboardController =
                new de.dordato.pm.winforms.PmMiniTouchKeyboardController(this.components);
            ((System.ComponentModel.ISupportInitialize)
                (this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)
                (this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)
                (this.pmMiniTouchKeyboardController)).BeginInit();
            this.SuspendLayout();
            this.navigationHelper.ActivatedNavId = null;
            this.navigationHelper.NavigatableContainer = null;
            this.navigationHelper.Connected += 
                new System.EventHandler(this.navigationHelper_Connected);
            this.flexResize.ParentForm = this;
            this.winFormTranslator.ParentForm = this;
            this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
            this.Name = "Page";
            this.Size = new System.Drawing.Size(1024, 616);
            ((System.ComponentModel.ISupportInitialize)
                (this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)
                (this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)
                (this.pmMiniTouchKeyboardController)).EndInit();
            this.ResumeLayout(false);
        }

        public NavigationHelper NavigationHelper
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return navigationHelper; }
        }

        public PmMiniTouchKeyboardController PmMiniTouchKeyboardController
        {
            get { return pmMiniTouchKeyboardController; }
        }

        #region Event Handlers
#pragma warning disable 1591
        /// <summary>
        /// FixedSizeForAllPages alone disables resizing; otherwise, with FixedSizeForSelectedPages
        /// set, the node needs FixedSize exactly "true" (case-sensitive, so "True" fails; a missing
        /// property falls back to "false").
        /// </summary>
        private void navigationHelper_Connected(object sender, System.EventArgs e)
#pragma warning restore 1591
        {
            bool b = FixedSizeForAllPages;
            if (FixedSizeForSelectedPages)
            {
                string sProp = this.NavigationHelper.NavNode.GetPropertyInherited("FixedSize", "false");
                if (sProp == "true") b = true;
            }

            // Resizing is only ever switched off here and never re-enabled, so a page keeps
            // whatever the first connection decided.
            if (b) flexResize.Enabled = false;
        }
        #endregion
    }
}
