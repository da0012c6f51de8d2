namespace TlxEdit
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Drawing;
    using de.dordato.tl;
    using de.dordato.util;

    public class FormImportFilter : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Button button_Import;
        private System.Windows.Forms.ImageList imageListIconTlx;
        public System.Windows.Forms.ListView listView_Languages;
        private System.Windows.Forms.ColumnHeader columnHeaderLocalShortSource;
        private System.Windows.Forms.ColumnHeader columnHeaderLocalLong;
        private System.Windows.Forms.Button button_Cancel;
        private System.Windows.Forms.ColumnHeader columnHeaderLocalShortTarget;

        private System.ComponentModel.IContainer components;

        private TlxPackage         tlxPackageImport           = null;
        private string[]           saAvailableLocalesAtTarget = new string[0];

        public FormImportFilter()
        {
            InitializeComponent();
        }

        protected override void Dispose( bool disposing )
        {
            if ( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        #region Vom Windows Form-Designer generierter Code
        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent() 
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resourceManager = new System.ComponentModel.ComponentResourceManager(typeof (FormImportFilter));

            this.button_Import               = new System.Windows.Forms.Button();
            this.imageListIconTlx            = new System.Windows.Forms.ImageList(this.components);
            this.listView_Languages          = new System.Windows.Forms.ListView();
            this.columnHeaderLocalShortSource = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLocalLong       = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderLocalShortTarget = new System.Windows.Forms.ColumnHeader();
            this.button_Cancel               = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button_Import
            // 
            this.button_Import.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Import.Location = new System.Drawing.Point(176, 276);
            this.button_Import.Name = "button_Import";
            this.button_Import.Size = new System.Drawing.Size(120, 35);
            this.button_Import.TabIndex = 3;
            this.button_Import.Text = "Importieren";
            this.button_Import.Click += new System.EventHandler(this.button_Import_Click);
            // 
            // imageListIconTlx
            // 
            this.imageListIconTlx.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resourceManager.GetObject("imageListIconTlx.ImageStream")));
            this.imageListIconTlx.TransparentColor = System.Drawing.Color.White;
            this.imageListIconTlx.Images.SetKeyName(0, "");
            // 
            // listView_Languages
            // 
            this.listView_Languages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.listView_Languages.CheckBoxes = true;
            this.listView_Languages.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.columnHeaderLocalShortSource, this.columnHeaderLocalLong, this.columnHeaderLocalShortTarget });
            this.listView_Languages.FullRowSelect = true;
            this.listView_Languages.GridLines = true;
            this.listView_Languages.HideSelection = false;
            this.listView_Languages.Location = new System.Drawing.Point(12, 10);
            this.listView_Languages.MultiSelect = false;
            this.listView_Languages.Name = "listView_Languages";
            this.listView_Languages.Size = new System.Drawing.Size(284, 261);
            this.listView_Languages.TabIndex = 4;
            this.listView_Languages.UseCompatibleStateImageBehavior = false;
            this.listView_Languages.View = System.Windows.Forms.View.Details;
            this.listView_Languages.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listView_Languages_ItemCheck);
            // 
            // columnHeaderLocalShortSource
            // 
            this.columnHeaderLocalShortSource.Text = "Quelle";
            // 
            // columnHeaderLocalLong
            // 
            this.columnHeaderLocalLong.Text = "Sprache";
            this.columnHeaderLocalLong.Width = 160;
            // 
            // columnHeaderLocalShortTarget
            // 
            this.columnHeaderLocalShortTarget.Text = "Ziel";
            // 
            // button_Cancel
            // 
            this.button_Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button_Cancel.Location = new System.Drawing.Point(10, 276);
            this.button_Cancel.Name = "button_Cancel";
            this.button_Cancel.Size = new System.Drawing.Size(120, 35);
            this.button_Cancel.TabIndex = 3;
            this.button_Cancel.Text = "Abbrechen";
            this.button_Cancel.Click += new System.EventHandler(this.button_Cancel_Click);
            // 
            // FormImportFilter
            // 
            this.AcceptButton = this.button_Import;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(307, 319);
            this.Controls.Add(listView_Languages);
            this.Controls.Add(this.button_Cancel);
            this.Controls.Add(this.button_Import);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resourceManager.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormImportFilter";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Importfilter";
            this.ResumeLayout(false);
        }
        #endregion

        public TlxPackage TlxPackageImport
        {
            get
            {
                return this.tlxPackageImport;
            }
            set
            {
                if (! object.ReferenceEquals(this.tlxPackageImport, value))
                {
                    this.tlxPackageImport = value;
                    this.FillListView();
                }
            }
        }

        public string[] AvailableLocalesAtTarget
        {
            get
            {
                return saAvailableLocalesAtTarget;
            }
            set
            {
                this.saAvailableLocalesAtTarget = value;
                this.FillListView();
            }
        }

        public string[] ImportLocales
        {
            get
            {
                return GetImportLocales();
            }
        }

        private void FillListView()
        {
            string tlxTranslatedLocales = ( (TlxPackage.TlProjectRow) TlxPackageImport.TlProject.Rows[0] ).TranslatedLocales;
            string[] tlxLocales         = Parsing.getStringsFromTokenString( tlxTranslatedLocales, ';' );

            listView_Languages.SuspendLayout();
            listView_Languages.Items.Clear();

            foreach ( string localStringShort in tlxLocales )
            {
                ListViewItem lvi        = new ListViewItem( localStringShort );
                System.Globalization.CultureInfo localLong = System.Globalization.CultureInfo.InvariantCulture;
                try
                {
                    localLong = new System.Globalization.CultureInfo( localStringShort );
                }
                catch
                {
                }
                lvi.SubItems.Add( localLong.DisplayName );
                if ( Utils.StringArrayContains( saAvailableLocalesAtTarget, localStringShort ) )
                {
                    lvi.SubItems.Add( localStringShort );
                }
                else
                {
                    lvi.SubItems.Add( "" );
                }
                listView_Languages.Items.Add( lvi );
            }

            listView_Languages.ResumeLayout();
        }

        private string[] GetImportLocales()
        {
            List<string> lstLocales = new List<string>();

            foreach( ListViewItem lvi in listView_Languages.Items )
            {
                if ( lvi.Checked && ( ! lstLocales.Contains( lvi.Text ) ) )
                {
                    lstLocales.Add( lvi.Text );
                }
            }

            return lstLocales.ToArray();
        }

        private void button_Import_Click( object sender, EventArgs e )
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void button_Cancel_Click( object sender, EventArgs e )
        {
            this.listView_Languages.Items.Clear();
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void listView_Languages_ItemCheck( object sender, ItemCheckEventArgs e )
        {
            string localShort = this.listView_Languages.Items[ e.Index ].Text;
            if ( e.NewValue == CheckState.Checked && ! Utils.StringArrayContains( this.saAvailableLocalesAtTarget, localShort ) )
            {
                MessageBox.Show( this, "Die Sprache ist im Zielprojekt nicht enthalten!", "Achtung", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
                e.NewValue = e.CurrentValue;
                // Mono's ListView ignores NewValue: the tick is taken back after the change.
                this.BeginInvoke( new MethodInvoker( () => this.listView_Languages.Items[ e.Index ].Checked = false ) );
            }
        }
    }
}
