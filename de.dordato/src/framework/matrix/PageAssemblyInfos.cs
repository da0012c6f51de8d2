using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

using de.dordato.pm;
using de.dordato.pm.winforms;
using de.dordato.pm.core;




namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Hidden from the designer toolbox. InitializeComponent wires the inherited navigationHelper
	/// events and brackets the inherited flexResize, winFormTranslator and
	/// pmMiniTouchKeyboardController with BeginInit/EndInit.
	/// </summary>
	[ System.ComponentModel.ToolboxItem( false ) ]
	public class PageAssemblyInfos : Page
	{
		/// <summary>
		/// The first column holds the bare file name, and the selection handler combines it with
		/// the application directory to reload that assembly.
		/// </summary>
		protected de.dordato.pm.winforms.PmListView pmListView;
		private System.Windows.Forms.ColumnHeader columnHeaderAssemblyFile;
		private System.Windows.Forms.ColumnHeader columnHeaderVersion;
		private de.dordato.pm.winforms.PmEdit pmEditTitle;
		private de.dordato.pm.winforms.PmEdit pmEditDescription;
		private de.dordato.pm.winforms.PmEdit pmEditCompany;
		private de.dordato.pm.winforms.PmEdit pmEditCopyright;
		private de.dordato.pm.winforms.PmEdit pmEditProduct;
		private de.dordato.pm.winforms.PmEdit pmEditTrademark;
		/// <summary>
		/// It is constructed with components, so disposing components also disposes this callback.
		/// </summary>
		private de.dordato.winforms.DelayedCallback delayedCallbackInvalidate;

		#region M A N A G E D


		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;


		/// <summary>
		/// BeginInit sets this flag and EndInit clears it; while it is set, PerformInit does
		/// nothing.
		/// </summary>
		private bool initializing = false;
		private bool initialized = false;



		public PageAssemblyInfos()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}


		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					// This disposes the components container, including delayedCallbackInvalidate.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.pmListView = new de.dordato.pm.winforms.PmListView();
            this.columnHeaderAssemblyFile = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderVersion = new System.Windows.Forms.ColumnHeader();
            this.pmEditTitle = new de.dordato.pm.winforms.PmEdit();
            this.pmEditDescription = new de.dordato.pm.winforms.PmEdit();
            this.pmEditCompany = new de.dordato.pm.winforms.PmEdit();
            this.pmEditCopyright = new de.dordato.pm.winforms.PmEdit();
            this.pmEditProduct = new de.dordato.pm.winforms.PmEdit();
            this.pmEditTrademark = new de.dordato.pm.winforms.PmEdit();
            this.delayedCallbackInvalidate = new de.dordato.winforms.DelayedCallback(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditTitle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDescription)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCompany)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCopyright)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProduct)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditTrademark)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.Connected +=  new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated +=  new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.DeActivated +=  new System.EventHandler(this.navigationHelper_DeActivated);
            // 
            // pmListView
            // 
            this.pmListView.AutoColumnConstraints = "50%;50%;";
            this.pmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderAssemblyFile,
            this.columnHeaderVersion});
            this.pmListView.ForeColor = System.Drawing.Color.Black;
            this.pmListView.FullRowSelect = true;
            this.pmListView.GridLines = true;
            this.pmListView.HideSelection = false;
            this.pmListView.Location = new System.Drawing.Point(8, 144);
            this.pmListView.MultiSelect = false;
            this.pmListView.Name = "pmListView";
            this.pmListView.Size = new System.Drawing.Size(624, 232);
            this.pmListView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.pmListView.TabIndex = 2;
            this.winFormTranslator.SetTranslate(this.pmListView, true);
            this.pmListView.UseCompatibleStateImageBehavior = false;
            this.pmListView.View = System.Windows.Forms.View.Details;
            this.pmListView.SelectedIndexChanged += new System.EventHandler(this.pmListView_SelectedIndexChanged);
            // 
            // columnHeaderAssemblyFile
            // 
            this.columnHeaderAssemblyFile.Text = "Assembly";
            this.columnHeaderAssemblyFile.Width = 310;
            // 
            // columnHeaderVersion
            // 
            this.columnHeaderVersion.Text = "Version";
            this.columnHeaderVersion.Width = 310;
            // 
            // pmEditTitle
            // 
            this.pmEditTitle.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditTitle.LabelSizeRel = 40;
            this.pmEditTitle.Location = new System.Drawing.Point(8, 8);
            this.pmEditTitle.Name = "pmEditTitle";
            this.pmEditTitle.NavGroupId = "";
            this.pmEditTitle.NavOperator = null;
            this.pmEditTitle.PmAttributes = "DataType=String;DefVal=\"\";Label=\"Titel\";";
            this.pmEditTitle.PmDataViewName = "";
            this.pmEditTitle.PmId = "Title";
            this.pmEditTitle.PmMiniTouchKeyboardActive = false;
            this.pmEditTitle.PmRowsOffset = 0;
            this.pmEditTitle.ReadOnly = true;
            this.pmEditTitle.Size = new System.Drawing.Size(312, 32);
            this.pmEditTitle.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditTitle.TabIndex = 3;
            // 
            // pmEditDescription
            // 
            this.pmEditDescription.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDescription.LabelSizeRel = 20;
            this.pmEditDescription.Location = new System.Drawing.Point(8, 40);
            this.pmEditDescription.Name = "pmEditDescription";
            this.pmEditDescription.NavGroupId = "";
            this.pmEditDescription.NavOperator = null;
            this.pmEditDescription.PmAttributes = "DataType=String;DefVal=\"\";Label=\"Beschreibung\";";
            this.pmEditDescription.PmDataViewName = "";
            this.pmEditDescription.PmId = "Description";
            this.pmEditDescription.PmMiniTouchKeyboardActive = false;
            this.pmEditDescription.PmRowsOffset = 0;
            this.pmEditDescription.ReadOnly = true;
            this.pmEditDescription.Size = new System.Drawing.Size(624, 32);
            this.pmEditDescription.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDescription.TabIndex = 3;
            // 
            // pmEditCompany
            // 
            this.pmEditCompany.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditCompany.LabelSizeRel = 32;
            this.pmEditCompany.Location = new System.Drawing.Point(9, 72);
            this.pmEditCompany.Name = "pmEditCompany";
            this.pmEditCompany.NavGroupId = "";
            this.pmEditCompany.NavOperator = null;
            this.pmEditCompany.PmAttributes = "DataType=String;DefVal=\"\";Label=\"Firma\";";
            this.pmEditCompany.PmDataViewName = "";
            this.pmEditCompany.PmId = "Company";
            this.pmEditCompany.PmMiniTouchKeyboardActive = false;
            this.pmEditCompany.PmRowsOffset = 0;
            this.pmEditCompany.ReadOnly = true;
            this.pmEditCompany.Size = new System.Drawing.Size(381, 32);
            this.pmEditCompany.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditCompany.TabIndex = 3;
            // 
            // pmEditCopyright
            // 
            this.pmEditCopyright.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditCopyright.LabelSizeRel = 32;
            this.pmEditCopyright.Location = new System.Drawing.Point(9, 104);
            this.pmEditCopyright.Name = "pmEditCopyright";
            this.pmEditCopyright.NavGroupId = "";
            this.pmEditCopyright.NavOperator = null;
            this.pmEditCopyright.PmAttributes = "DataType=String;DefVal=\"\";Label=\"Copyright\";";
            this.pmEditCopyright.PmDataViewName = "";
            this.pmEditCopyright.PmId = "Copyright";
            this.pmEditCopyright.PmMiniTouchKeyboardActive = false;
            this.pmEditCopyright.PmRowsOffset = 0;
            this.pmEditCopyright.ReadOnly = true;
            this.pmEditCopyright.Size = new System.Drawing.Size(381, 32);
            this.pmEditCopyright.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditCopyright.TabIndex = 3;
            // 
            // pmEditProduct
            // 
            this.pmEditProduct.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditProduct.LabelSizeRel = 30;
            this.pmEditProduct.Location = new System.Drawing.Point(396, 72);
            this.pmEditProduct.Name = "pmEditProduct";
            this.pmEditProduct.NavGroupId = "";
            this.pmEditProduct.NavOperator = null;
            this.pmEditProduct.PmAttributes = "DataType=String;DefVal=\"\";Label=\"Produkt\";";
            this.pmEditProduct.PmDataViewName = "";
            this.pmEditProduct.PmId = "Product";
            this.pmEditProduct.PmMiniTouchKeyboardActive = false;
            this.pmEditProduct.PmRowsOffset = 0;
            this.pmEditProduct.ReadOnly = true;
            this.pmEditProduct.Size = new System.Drawing.Size(236, 32);
            this.pmEditProduct.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditProduct.TabIndex = 3;
            // 
            // pmEditTrademark
            // 
            this.pmEditTrademark.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditTrademark.LabelSizeRel = 30;
            this.pmEditTrademark.Location = new System.Drawing.Point(396, 104);
            this.pmEditTrademark.Name = "pmEditTrademark";
            this.pmEditTrademark.NavGroupId = "";
            this.pmEditTrademark.NavOperator = null;
            this.pmEditTrademark.PmAttributes = "DataType=String;DefVal=\"\";Label=\"Trademark\";";
            this.pmEditTrademark.PmDataViewName = "";
            this.pmEditTrademark.PmId = "Trademark";
            this.pmEditTrademark.PmMiniTouchKeyboardActive = false;
            this.pmEditTrademark.PmRowsOffset = 0;
            this.pmEditTrademark.ReadOnly = true;
            this.pmEditTrademark.Size = new System.Drawing.Size(236, 32);
            this.pmEditTrademark.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditTrademark.TabIndex = 3;
            // 
            // delayedCallbackInvalidate
            // 
            this.delayedCallbackInvalidate.Delay = 200;
            this.delayedCallbackInvalidate.Elapsed += new System.EventHandler(this.delayedCallbackInvalidate_Elapsed);
            // 
            // PageAssemblyInfos
            // 
            this.Controls.Add(this.pmEditTitle);
            this.Controls.Add(this.pmListView);
            this.Controls.Add(this.pmEditDescription);
            this.Controls.Add(this.pmEditCompany);
            this.Controls.Add(this.pmEditCopyright);
            this.Controls.Add(this.pmEditProduct);
            this.Controls.Add(this.pmEditTrademark);
            this.Name = "PageAssemblyInfos";
            this.Size = new System.Drawing.Size(640, 384);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditTitle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDescription)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCompany)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditCopyright)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditProduct)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditTrademark)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		#endregion M A N A G E D



		#region Initialization / Deinitialization

		/// <summary>
		/// When called outside a BeginInit/EndInit bracket, this marks the page as initialized; the
		/// try block currently holds only that assignment.
		/// </summary>
		private void PerformInit()
		{
			if( !this.initializing )
				try
				{
					this.initialized = true;
				}
				catch( Exception )
				{
				}
		}



		/// <summary>
		/// This runs PerformInit only while the page has not yet been marked initialized, so
		/// repeated events have no further effect.
		/// </summary>
		private void LocalServices_Initialized( object sender, EventArgs e )
		{
			if( !this.initialized )
				this.PerformInit();
		}

		#endregion Initialization / Deinitialization



		#region ISupportInitialize-Implementation

		/// <summary>
		/// This is declared with new, so it hides the base method; calls made through a Page
		/// reference reach the base version instead of this one.
		/// </summary>
		public new void BeginInit()
		{
			this.initializing = true;
		}



		/// <summary>
		/// This clears the bracket flag before calling PerformInit, because PerformInit skips its
		/// work while initializing is still true.
		/// </summary>
		public new void EndInit()
		{
			this.initializing = false;

			this.PerformInit();
		}

		#endregion



        /// <summary>
        /// This appends rows without clearing the list. Because Sorting is Ascending, rows are
        /// ordered by file name rather than by the order in which they were added.
        /// </summary>
        private void RefreshList()
        {
            try
            {
                // Executable
                Assembly assemblyExe = Assembly.GetEntryAssembly();
                // CodeBase is a URI, and Path.GetFileName keeps only its last segment, for example
                // the exe name alone.
                pmListView.Items.Add( new ListViewItem( new string[] { Path.GetFileName( assemblyExe.CodeBase ), assemblyExe.GetName().Version.ToString() } ) );

                // DLLs in der Applikation
                string sSearchPath = MF.Services.ApplicationDir.FullName; 

			    // Only the top directory is searched, and the returned entries are full paths.
			    string[] files = Directory.GetFiles( sSearchPath, "*.dll" );
			    foreach ( string f in files )
                {
                    try
                    {
                        // Because f is already rooted, Path.Combine returns f unchanged. A file
                        // that is not a .NET assembly throws here, and the inner catch skips just
                        // that file.
                        Assembly assembly = Assembly.LoadFrom( Path.Combine( sSearchPath, f ) );
                        pmListView.Items.Add( new ListViewItem( new string[] { Path.GetFileName( f ), assembly.GetName().Version.ToString() } ) );
                    }
                    catch
                    {
                    }
                }
            }
            catch( Exception exc )
            {
                MF.Services.HandleException( exc );
            }
        }


        private void navigationHelper_Connected( object sender, EventArgs e )
        {
            RefreshList();
        }


        private void navigationHelper_Activated( object sender, EventArgs e )
        {
            try
            {
                // Items[0] is the alphabetically first row, and selecting it fires
                // SelectedIndexChanged. On an empty list the indexer throws, and the catch ignores
                // the exception.
                pmListView.Items[0].Selected = true;
            }
            catch
            {
            }
        }


        private void navigationHelper_DeActivated( object sender, EventArgs e )
        {
        }


        private void pmListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // MultiSelect is false, so at most one item is selected. When the selection is
                // cleared, the edits keep their previous values.
                if( pmListView.SelectedItems.Count > 0 )
                {
                    ListViewItem item = pmListView.SelectedItems[0];

                    // item.Text is the first column, the file name, so the entry executable must
                    // also be found in this directory.
                    string sSearchPath = MF.Services.ApplicationDir.FullName; 

                    //<Assembly Attributes of Selected Item>
                    Assembly assembly = Assembly.LoadFrom( Path.Combine( sSearchPath, item.Text ) );

                    // The same pattern repeats for each attribute: a missing attribute gives an
                    // empty array and becomes "", and a null property value also becomes "".
                    object[] settings = assembly.GetCustomAttributes( typeof( AssemblyTitleAttribute ), false );
                    string sTitle = ( settings.Length < 1 ? "" : ( (AssemblyTitleAttribute)settings[0] ).Title );
                    if( sTitle == null )
                        sTitle = "";
                    pmEditTitle.SetValue( 0, sTitle );

                    settings = assembly.GetCustomAttributes( typeof( AssemblyDescriptionAttribute ), false );
                    string sDescription = ( settings.Length < 1 ? "" : ( (AssemblyDescriptionAttribute)settings[0] ).Description );
                    if( sDescription == null )
                        sDescription = "";
                    pmEditDescription.SetValue( 0, sDescription );

                    settings = assembly.GetCustomAttributes( typeof( AssemblyCompanyAttribute ), false );
                    string sCompany = ( settings.Length < 1 ? "" : ( (AssemblyCompanyAttribute)settings[0] ).Company );
                    if( sCompany == null )
                        sCompany = "";
                    pmEditCompany.SetValue( 0, sCompany );

                    settings = assembly.GetCustomAttributes( typeof( AssemblyCopyrightAttribute ), false );
                    string sCopyright = ( settings.Length < 1 ? "" : ( (AssemblyCopyrightAttribute)settings[0] ).Copyright );
                    if( sCopyright == null )
                        sCopyright = "";
                    pmEditCopyright.SetValue( 0, sCopyright );

                    settings = assembly.GetCustomAttributes( typeof( AssemblyProductAttribute ), false );
                    string sProduct = ( settings.Length < 1 ? "" : ( (AssemblyProductAttribute)settings[0] ).Product );
                    if( sProduct == null )
                        sProduct = "";
                    pmEditProduct.SetValue( 0, sProduct );

                    settings = assembly.GetCustomAttributes( typeof( AssemblyTrademarkAttribute ), false );
                    string sTrademark = ( settings.Length < 1 ? "" : ( (AssemblyTrademarkAttribute)settings[0] ).Trademark );
                    if( sTrademark == null )
                        sTrademark = "";
                    pmEditTrademark.SetValue( 0, sTrademark );
                    //</Assembly Attributes of Selected Item>
                }
            }
            catch( Exception exc )
            {
                MF.Services.HandleException( exc );
            }

			// This runs even after an exception, so the list is still repainted after the
			// callback's Delay.
			delayedCallbackInvalidate.Trigger();
        }


		private void delayedCallbackInvalidate_Elapsed(object sender, EventArgs e)
		{
			pmListView.Invalidate();
		}
	}
}
