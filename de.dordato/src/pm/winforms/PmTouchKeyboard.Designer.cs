namespace de.dordato.pm.winforms
{
    partial class PmTouchKeyboard
    {
        private System.ComponentModel.IContainer components;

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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PmTouchKeyboard));
            this.flexPanelMain = new de.dordato.winforms.FlexPanel();
            this.flexPanelTop = new de.dordato.winforms.FlexPanel();
            this.flexPanelEdit = new de.dordato.winforms.FlexPanel();
            this.labelEditField = new System.Windows.Forms.Label();
            this.textBoxEditField = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.flexPanelRow1 = new de.dordato.winforms.FlexPanel();
            this.buttonEscape = new System.Windows.Forms.Button();
            this.buttonRow1Col01 = new System.Windows.Forms.Button();
            this.buttonRow1Col02 = new System.Windows.Forms.Button();
            this.buttonRow1Col03 = new System.Windows.Forms.Button();
            this.buttonRow1Col04 = new System.Windows.Forms.Button();
            this.buttonRow1Col05 = new System.Windows.Forms.Button();
            this.buttonRow1Col06 = new System.Windows.Forms.Button();
            this.buttonRow1Col07 = new System.Windows.Forms.Button();
            this.buttonRow1Col08 = new System.Windows.Forms.Button();
            this.buttonRow1Col09 = new System.Windows.Forms.Button();
            this.buttonRow1Col10 = new System.Windows.Forms.Button();
            this.buttonRow1Col11 = new System.Windows.Forms.Button();
            this.buttonBackspace = new System.Windows.Forms.Button();
            this.flexPanelRow2 = new de.dordato.winforms.FlexPanel();
            this.buttonRow2Col01 = new System.Windows.Forms.Button();
            this.buttonRow2Col02 = new System.Windows.Forms.Button();
            this.buttonRow2Col03 = new System.Windows.Forms.Button();
            this.buttonRow2Col04 = new System.Windows.Forms.Button();
            this.buttonRow2Col05 = new System.Windows.Forms.Button();
            this.buttonRow2Col06 = new System.Windows.Forms.Button();
            this.buttonRow2Col07 = new System.Windows.Forms.Button();
            this.buttonRow2Col08 = new System.Windows.Forms.Button();
            this.buttonRow2Col09 = new System.Windows.Forms.Button();
            this.buttonRow2Col10 = new System.Windows.Forms.Button();
            this.buttonRow2Col11 = new System.Windows.Forms.Button();
            this.buttonRow2Col12 = new System.Windows.Forms.Button();
            this.flexPanelRow3 = new de.dordato.winforms.FlexPanel();
            this.buttonShiftLock = new System.Windows.Forms.Button();
            this.buttonRow3Col01 = new System.Windows.Forms.Button();
            this.buttonRow3Col02 = new System.Windows.Forms.Button();
            this.buttonRow3Col03 = new System.Windows.Forms.Button();
            this.buttonRow3Col04 = new System.Windows.Forms.Button();
            this.buttonRow3Col05 = new System.Windows.Forms.Button();
            this.buttonRow3Col06 = new System.Windows.Forms.Button();
            this.buttonRow3Col07 = new System.Windows.Forms.Button();
            this.buttonRow3Col08 = new System.Windows.Forms.Button();
            this.buttonRow3Col09 = new System.Windows.Forms.Button();
            this.buttonRow3Col10 = new System.Windows.Forms.Button();
            this.buttonRow3Col11 = new System.Windows.Forms.Button();
            this.flexPanelRow4 = new de.dordato.winforms.FlexPanel();
            this.buttonShiftLeft = new System.Windows.Forms.Button();
            this.buttonRow4Col01 = new System.Windows.Forms.Button();
            this.buttonRow4Col02 = new System.Windows.Forms.Button();
            this.buttonRow4Col03 = new System.Windows.Forms.Button();
            this.buttonRow4Col04 = new System.Windows.Forms.Button();
            this.buttonRow4Col05 = new System.Windows.Forms.Button();
            this.buttonRow4Col06 = new System.Windows.Forms.Button();
            this.buttonRow4Col07 = new System.Windows.Forms.Button();
            this.buttonRow4Col08 = new System.Windows.Forms.Button();
            this.buttonRow4Col09 = new System.Windows.Forms.Button();
            this.buttonRow4Col10 = new System.Windows.Forms.Button();
            this.buttonEnter = new System.Windows.Forms.Button();
            this.flexPanelRow5 = new de.dordato.winforms.FlexPanel();
            this.buttonCtrl = new System.Windows.Forms.Button();
            this.buttonRow5Col01 = new System.Windows.Forms.Button();
            this.buttonRow5Col02 = new System.Windows.Forms.Button();
            this.buttonRow5Col03 = new System.Windows.Forms.Button();
            this.buttonSpace = new System.Windows.Forms.Button();
            this.buttonSymbol = new System.Windows.Forms.Button();
            this.buttonLeft = new System.Windows.Forms.Button();
            this.buttonRight = new System.Windows.Forms.Button();
            this.imageListDescription = new System.Windows.Forms.ImageList(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).BeginInit();
            this.flexPanelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTop)).BeginInit();
            this.flexPanelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelEdit)).BeginInit();
            this.flexPanelEdit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow1)).BeginInit();
            this.flexPanelRow1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow2)).BeginInit();
            this.flexPanelRow2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow3)).BeginInit();
            this.flexPanelRow3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow4)).BeginInit();
            this.flexPanelRow4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow5)).BeginInit();
            this.flexPanelRow5.SuspendLayout();
            this.SuspendLayout();
            // 
            // flexPanelMain
            // 
            this.flexPanelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.flexPanelMain.BorderWidth = 0;
            this.flexPanelMain.ColumnCount = 1;
            this.flexPanelMain.Controls.Add(this.flexPanelTop);
            this.flexPanelMain.Controls.Add(this.flexPanelRow1);
            this.flexPanelMain.Controls.Add(this.flexPanelRow2);
            this.flexPanelMain.Controls.Add(this.flexPanelRow3);
            this.flexPanelMain.Controls.Add(this.flexPanelRow4);
            this.flexPanelMain.Controls.Add(this.flexPanelRow5);
            this.flexPanelMain.HorizontalConstraints = "";
            this.flexPanelMain.Location = new System.Drawing.Point(8, 8);
            this.flexPanelMain.Name = "flexPanelMain";
            this.flexPanelMain.RowCount = 6;
            this.flexPanelMain.Size = new System.Drawing.Size(688, 424);
            this.flexPanelMain.Spacing = 0;
            this.flexPanelMain.TabIndex = 0;
            this.flexPanelMain.VerticalConstraints = "30%;";
            // 
            // flexPanelTop
            // 
            this.flexPanelTop.BorderWidth = 0;
            this.flexPanelTop.ColumnCount = 1;
            this.flexPanelTop.Controls.Add(this.flexPanelEdit);
            this.flexPanelTop.Controls.Add(this.labelDescription);
            this.flexPanelTop.Font = new System.Drawing.Font("Arial Unicode MS", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.flexPanelTop.HorizontalConstraints = "";
            this.flexPanelTop.Location = new System.Drawing.Point(0, 0);
            this.flexPanelTop.Name = "flexPanelTop";
            this.flexPanelTop.RowCount = 2;
            this.flexPanelTop.Size = new System.Drawing.Size(688, 127);
            this.flexPanelTop.Spacing = 0;
            this.flexPanelTop.TabIndex = 5;
            this.flexPanelTop.VerticalConstraints = "";
            // 
            // flexPanelEdit
            // 
            this.flexPanelEdit.BorderWidth = 0;
            this.flexPanelEdit.ColumnCount = 1;
            this.flexPanelEdit.Controls.Add(this.labelEditField);
            this.flexPanelEdit.Controls.Add(this.textBoxEditField);
            this.flexPanelEdit.HorizontalConstraints = "";
            this.flexPanelEdit.Location = new System.Drawing.Point(0, 0);
            this.flexPanelEdit.Name = "flexPanelEdit";
            this.flexPanelEdit.RowCount = 2;
            this.flexPanelEdit.Size = new System.Drawing.Size(688, 63);
            this.flexPanelEdit.Spacing = 0;
            this.flexPanelEdit.TabIndex = 2;
            this.flexPanelEdit.VerticalConstraints = "";
            // 
            // labelEditField
            // 
            this.labelEditField.Location = new System.Drawing.Point(0, 0);
            this.labelEditField.Name = "labelEditField";
            this.labelEditField.Size = new System.Drawing.Size(688, 31);
            this.labelEditField.TabIndex = 0;
            this.labelEditField.Text = "labelEditField";
            this.labelEditField.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // textBoxEditField
            // 
            this.textBoxEditField.Location = new System.Drawing.Point(0, 31);
            this.textBoxEditField.Name = "textBoxEditField";
            this.textBoxEditField.Size = new System.Drawing.Size(688, 29);
            this.textBoxEditField.TabIndex = 0;
            this.textBoxEditField.Text = "textBoxEditField";
            this.textBoxEditField.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBoxEditField_KeyDown);
            // 
            // labelDescription
            // 
            this.labelDescription.Font = new System.Drawing.Font("Arial Unicode MS", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelDescription.Image = ((System.Drawing.Image)(resources.GetObject("labelDescription.Image")));
            this.labelDescription.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelDescription.Location = new System.Drawing.Point(0, 63);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(688, 63);
            this.labelDescription.TabIndex = 1;
            this.labelDescription.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // flexPanelRow1
            // 
            this.flexPanelRow1.BorderWidth = 2;
            this.flexPanelRow1.ColumnCount = 13;
            this.flexPanelRow1.Controls.Add(this.buttonEscape);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col01);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col02);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col03);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col04);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col05);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col06);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col07);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col08);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col09);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col10);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col11);
            this.flexPanelRow1.Controls.Add(this.buttonBackspace);
            this.flexPanelRow1.HorizontalConstraints = ";;;;;;;;;;;;10%";
            this.flexPanelRow1.Location = new System.Drawing.Point(0, 127);
            this.flexPanelRow1.Name = "flexPanelRow1";
            this.flexPanelRow1.RowCount = 1;
            this.flexPanelRow1.Size = new System.Drawing.Size(688, 59);
            this.flexPanelRow1.Spacing = 0;
            this.flexPanelRow1.TabIndex = 4;
            this.flexPanelRow1.VerticalConstraints = "";
            // 
            // buttonEscape
            // 
            this.buttonEscape.Image = ((System.Drawing.Image)(resources.GetObject("buttonEscape.Image")));
            this.buttonEscape.Location = new System.Drawing.Point(2, 2);
            this.buttonEscape.Name = "buttonEscape";
            this.buttonEscape.Size = new System.Drawing.Size(51, 55);
            this.buttonEscape.TabIndex = 15;
            this.buttonEscape.TabStop = false;
            this.buttonEscape.Click += new System.EventHandler(this.buttonEscape_Click);
            // 
            // buttonRow1Col01
            // 
            this.buttonRow1Col01.Location = new System.Drawing.Point(53, 2);
            this.buttonRow1Col01.Name = "buttonRow1Col01";
            this.buttonRow1Col01.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col01.TabIndex = 14;
            this.buttonRow1Col01.TabStop = false;
            this.buttonRow1Col01.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col02
            // 
            this.buttonRow1Col02.Location = new System.Drawing.Point(104, 2);
            this.buttonRow1Col02.Name = "buttonRow1Col02";
            this.buttonRow1Col02.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col02.TabIndex = 13;
            this.buttonRow1Col02.TabStop = false;
            this.buttonRow1Col02.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col03
            // 
            this.buttonRow1Col03.Location = new System.Drawing.Point(155, 2);
            this.buttonRow1Col03.Name = "buttonRow1Col03";
            this.buttonRow1Col03.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col03.TabIndex = 12;
            this.buttonRow1Col03.TabStop = false;
            this.buttonRow1Col03.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col04
            // 
            this.buttonRow1Col04.Location = new System.Drawing.Point(206, 2);
            this.buttonRow1Col04.Name = "buttonRow1Col04";
            this.buttonRow1Col04.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col04.TabIndex = 11;
            this.buttonRow1Col04.TabStop = false;
            this.buttonRow1Col04.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col05
            // 
            this.buttonRow1Col05.Location = new System.Drawing.Point(257, 2);
            this.buttonRow1Col05.Name = "buttonRow1Col05";
            this.buttonRow1Col05.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col05.TabIndex = 10;
            this.buttonRow1Col05.TabStop = false;
            this.buttonRow1Col05.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col06
            // 
            this.buttonRow1Col06.Location = new System.Drawing.Point(308, 2);
            this.buttonRow1Col06.Name = "buttonRow1Col06";
            this.buttonRow1Col06.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col06.TabIndex = 9;
            this.buttonRow1Col06.TabStop = false;
            this.buttonRow1Col06.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col07
            // 
            this.buttonRow1Col07.Location = new System.Drawing.Point(359, 2);
            this.buttonRow1Col07.Name = "buttonRow1Col07";
            this.buttonRow1Col07.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col07.TabIndex = 8;
            this.buttonRow1Col07.TabStop = false;
            this.buttonRow1Col07.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col08
            // 
            this.buttonRow1Col08.Location = new System.Drawing.Point(410, 2);
            this.buttonRow1Col08.Name = "buttonRow1Col08";
            this.buttonRow1Col08.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col08.TabIndex = 7;
            this.buttonRow1Col08.TabStop = false;
            this.buttonRow1Col08.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col09
            // 
            this.buttonRow1Col09.Location = new System.Drawing.Point(461, 2);
            this.buttonRow1Col09.Name = "buttonRow1Col09";
            this.buttonRow1Col09.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col09.TabIndex = 6;
            this.buttonRow1Col09.TabStop = false;
            this.buttonRow1Col09.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col10
            // 
            this.buttonRow1Col10.Location = new System.Drawing.Point(512, 2);
            this.buttonRow1Col10.Name = "buttonRow1Col10";
            this.buttonRow1Col10.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col10.TabIndex = 5;
            this.buttonRow1Col10.TabStop = false;
            this.buttonRow1Col10.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col11
            // 
            this.buttonRow1Col11.Location = new System.Drawing.Point(563, 2);
            this.buttonRow1Col11.Name = "buttonRow1Col11";
            this.buttonRow1Col11.Size = new System.Drawing.Size(51, 55);
            this.buttonRow1Col11.TabIndex = 16;
            this.buttonRow1Col11.TabStop = false;
            this.buttonRow1Col11.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonBackspace
            // 
            this.buttonBackspace.Image = ((System.Drawing.Image)(resources.GetObject("buttonBackspace.Image")));
            this.buttonBackspace.Location = new System.Drawing.Point(614, 2);
            this.buttonBackspace.Name = "buttonBackspace";
            this.buttonBackspace.Size = new System.Drawing.Size(68, 55);
            this.buttonBackspace.TabIndex = 1;
            this.buttonBackspace.TabStop = false;
            this.buttonBackspace.Click += new System.EventHandler(this.buttonBackspace_Click);
            // 
            // flexPanelRow2
            // 
            this.flexPanelRow2.BorderWidth = 2;
            this.flexPanelRow2.ColumnCount = 12;
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col01);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col02);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col03);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col04);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col05);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col06);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col07);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col08);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col09);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col10);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col11);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col12);
            this.flexPanelRow2.HorizontalConstraints = "";
            this.flexPanelRow2.Location = new System.Drawing.Point(0, 186);
            this.flexPanelRow2.Name = "flexPanelRow2";
            this.flexPanelRow2.RowCount = 1;
            this.flexPanelRow2.Size = new System.Drawing.Size(688, 59);
            this.flexPanelRow2.Spacing = 0;
            this.flexPanelRow2.TabIndex = 3;
            this.flexPanelRow2.VerticalConstraints = "";
            // 
            // buttonRow2Col01
            // 
            this.buttonRow2Col01.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col01.Location = new System.Drawing.Point(2, 2);
            this.buttonRow2Col01.Name = "buttonRow2Col01";
            this.buttonRow2Col01.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col01.TabIndex = 25;
            this.buttonRow2Col01.TabStop = false;
            this.buttonRow2Col01.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col02
            // 
            this.buttonRow2Col02.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col02.Location = new System.Drawing.Point(59, 2);
            this.buttonRow2Col02.Name = "buttonRow2Col02";
            this.buttonRow2Col02.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col02.TabIndex = 24;
            this.buttonRow2Col02.TabStop = false;
            this.buttonRow2Col02.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col03
            // 
            this.buttonRow2Col03.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col03.Location = new System.Drawing.Point(116, 2);
            this.buttonRow2Col03.Name = "buttonRow2Col03";
            this.buttonRow2Col03.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col03.TabIndex = 23;
            this.buttonRow2Col03.TabStop = false;
            this.buttonRow2Col03.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col04
            // 
            this.buttonRow2Col04.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col04.Location = new System.Drawing.Point(173, 2);
            this.buttonRow2Col04.Name = "buttonRow2Col04";
            this.buttonRow2Col04.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col04.TabIndex = 22;
            this.buttonRow2Col04.TabStop = false;
            this.buttonRow2Col04.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col05
            // 
            this.buttonRow2Col05.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col05.Location = new System.Drawing.Point(230, 2);
            this.buttonRow2Col05.Name = "buttonRow2Col05";
            this.buttonRow2Col05.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col05.TabIndex = 21;
            this.buttonRow2Col05.TabStop = false;
            this.buttonRow2Col05.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col06
            // 
            this.buttonRow2Col06.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col06.Location = new System.Drawing.Point(287, 2);
            this.buttonRow2Col06.Name = "buttonRow2Col06";
            this.buttonRow2Col06.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col06.TabIndex = 20;
            this.buttonRow2Col06.TabStop = false;
            this.buttonRow2Col06.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col07
            // 
            this.buttonRow2Col07.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col07.Location = new System.Drawing.Point(344, 2);
            this.buttonRow2Col07.Name = "buttonRow2Col07";
            this.buttonRow2Col07.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col07.TabIndex = 19;
            this.buttonRow2Col07.TabStop = false;
            this.buttonRow2Col07.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col08
            // 
            this.buttonRow2Col08.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col08.Location = new System.Drawing.Point(401, 2);
            this.buttonRow2Col08.Name = "buttonRow2Col08";
            this.buttonRow2Col08.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col08.TabIndex = 18;
            this.buttonRow2Col08.TabStop = false;
            this.buttonRow2Col08.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col09
            // 
            this.buttonRow2Col09.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col09.Location = new System.Drawing.Point(458, 2);
            this.buttonRow2Col09.Name = "buttonRow2Col09";
            this.buttonRow2Col09.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col09.TabIndex = 17;
            this.buttonRow2Col09.TabStop = false;
            this.buttonRow2Col09.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col10
            // 
            this.buttonRow2Col10.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col10.Location = new System.Drawing.Point(515, 2);
            this.buttonRow2Col10.Name = "buttonRow2Col10";
            this.buttonRow2Col10.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col10.TabIndex = 16;
            this.buttonRow2Col10.TabStop = false;
            this.buttonRow2Col10.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col11
            // 
            this.buttonRow2Col11.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col11.Location = new System.Drawing.Point(572, 2);
            this.buttonRow2Col11.Name = "buttonRow2Col11";
            this.buttonRow2Col11.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col11.TabIndex = 15;
            this.buttonRow2Col11.TabStop = false;
            this.buttonRow2Col11.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col12
            // 
            this.buttonRow2Col12.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow2Col12.Location = new System.Drawing.Point(629, 2);
            this.buttonRow2Col12.Name = "buttonRow2Col12";
            this.buttonRow2Col12.Size = new System.Drawing.Size(57, 55);
            this.buttonRow2Col12.TabIndex = 26;
            this.buttonRow2Col12.TabStop = false;
            this.buttonRow2Col12.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // flexPanelRow3
            // 
            this.flexPanelRow3.BorderWidth = 2;
            this.flexPanelRow3.ColumnCount = 12;
            this.flexPanelRow3.Controls.Add(this.buttonShiftLock);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col01);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col02);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col03);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col04);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col05);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col06);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col07);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col08);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col09);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col10);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col11);
            this.flexPanelRow3.HorizontalConstraints = "10%;;;;;;;;;;;;;";
            this.flexPanelRow3.Location = new System.Drawing.Point(0, 245);
            this.flexPanelRow3.Name = "flexPanelRow3";
            this.flexPanelRow3.RowCount = 1;
            this.flexPanelRow3.Size = new System.Drawing.Size(688, 59);
            this.flexPanelRow3.Spacing = 0;
            this.flexPanelRow3.TabIndex = 2;
            this.flexPanelRow3.VerticalConstraints = "";
            // 
            // buttonShiftLock
            // 
            this.buttonShiftLock.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonShiftLock.Image = ((System.Drawing.Image)(resources.GetObject("buttonShiftLock.Image")));
            this.buttonShiftLock.Location = new System.Drawing.Point(2, 2);
            this.buttonShiftLock.Name = "buttonShiftLock";
            this.buttonShiftLock.Size = new System.Drawing.Size(68, 55);
            this.buttonShiftLock.TabIndex = 40;
            this.buttonShiftLock.TabStop = false;
            this.buttonShiftLock.Click += new System.EventHandler(this.buttonShiftLock_Click);
            // 
            // buttonRow3Col01
            // 
            this.buttonRow3Col01.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col01.Location = new System.Drawing.Point(70, 2);
            this.buttonRow3Col01.Name = "buttonRow3Col01";
            this.buttonRow3Col01.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col01.TabIndex = 39;
            this.buttonRow3Col01.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col02
            // 
            this.buttonRow3Col02.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col02.Location = new System.Drawing.Point(126, 2);
            this.buttonRow3Col02.Name = "buttonRow3Col02";
            this.buttonRow3Col02.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col02.TabIndex = 38;
            this.buttonRow3Col02.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col03
            // 
            this.buttonRow3Col03.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col03.Location = new System.Drawing.Point(182, 2);
            this.buttonRow3Col03.Name = "buttonRow3Col03";
            this.buttonRow3Col03.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col03.TabIndex = 37;
            this.buttonRow3Col03.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col04
            // 
            this.buttonRow3Col04.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col04.Location = new System.Drawing.Point(238, 2);
            this.buttonRow3Col04.Name = "buttonRow3Col04";
            this.buttonRow3Col04.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col04.TabIndex = 36;
            this.buttonRow3Col04.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col05
            // 
            this.buttonRow3Col05.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col05.Location = new System.Drawing.Point(294, 2);
            this.buttonRow3Col05.Name = "buttonRow3Col05";
            this.buttonRow3Col05.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col05.TabIndex = 35;
            this.buttonRow3Col05.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col06
            // 
            this.buttonRow3Col06.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col06.Location = new System.Drawing.Point(350, 2);
            this.buttonRow3Col06.Name = "buttonRow3Col06";
            this.buttonRow3Col06.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col06.TabIndex = 34;
            this.buttonRow3Col06.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col07
            // 
            this.buttonRow3Col07.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col07.Location = new System.Drawing.Point(406, 2);
            this.buttonRow3Col07.Name = "buttonRow3Col07";
            this.buttonRow3Col07.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col07.TabIndex = 33;
            this.buttonRow3Col07.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col08
            // 
            this.buttonRow3Col08.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col08.Location = new System.Drawing.Point(462, 2);
            this.buttonRow3Col08.Name = "buttonRow3Col08";
            this.buttonRow3Col08.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col08.TabIndex = 32;
            this.buttonRow3Col08.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col09
            // 
            this.buttonRow3Col09.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col09.Location = new System.Drawing.Point(518, 2);
            this.buttonRow3Col09.Name = "buttonRow3Col09";
            this.buttonRow3Col09.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col09.TabIndex = 31;
            this.buttonRow3Col09.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col10
            // 
            this.buttonRow3Col10.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col10.Location = new System.Drawing.Point(574, 2);
            this.buttonRow3Col10.Name = "buttonRow3Col10";
            this.buttonRow3Col10.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col10.TabIndex = 30;
            this.buttonRow3Col10.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col11
            // 
            this.buttonRow3Col11.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow3Col11.Location = new System.Drawing.Point(630, 2);
            this.buttonRow3Col11.Name = "buttonRow3Col11";
            this.buttonRow3Col11.Size = new System.Drawing.Size(56, 55);
            this.buttonRow3Col11.TabIndex = 29;
            this.buttonRow3Col11.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // flexPanelRow4
            // 
            this.flexPanelRow4.BorderWidth = 2;
            this.flexPanelRow4.ColumnCount = 12;
            this.flexPanelRow4.Controls.Add(this.buttonShiftLeft);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col01);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col02);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col03);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col04);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col05);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col06);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col07);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col08);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col09);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col10);
            this.flexPanelRow4.Controls.Add(this.buttonEnter);
            this.flexPanelRow4.HorizontalConstraints = "10%;;;;;;;;;;;12%";
            this.flexPanelRow4.Location = new System.Drawing.Point(0, 304);
            this.flexPanelRow4.Name = "flexPanelRow4";
            this.flexPanelRow4.RowCount = 1;
            this.flexPanelRow4.Size = new System.Drawing.Size(688, 59);
            this.flexPanelRow4.Spacing = 0;
            this.flexPanelRow4.TabIndex = 1;
            this.flexPanelRow4.VerticalConstraints = "";
            // 
            // buttonShiftLeft
            // 
            this.buttonShiftLeft.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonShiftLeft.Image = ((System.Drawing.Image)(resources.GetObject("buttonShiftLeft.Image")));
            this.buttonShiftLeft.Location = new System.Drawing.Point(2, 2);
            this.buttonShiftLeft.Name = "buttonShiftLeft";
            this.buttonShiftLeft.Size = new System.Drawing.Size(68, 55);
            this.buttonShiftLeft.TabIndex = 51;
            this.buttonShiftLeft.TabStop = false;
            this.buttonShiftLeft.Click += new System.EventHandler(this.buttonShiftLeft_Click);
            // 
            // buttonRow4Col01
            // 
            this.buttonRow4Col01.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col01.Location = new System.Drawing.Point(70, 2);
            this.buttonRow4Col01.Name = "buttonRow4Col01";
            this.buttonRow4Col01.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col01.TabIndex = 50;
            this.buttonRow4Col01.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col02
            // 
            this.buttonRow4Col02.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col02.Location = new System.Drawing.Point(123, 2);
            this.buttonRow4Col02.Name = "buttonRow4Col02";
            this.buttonRow4Col02.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col02.TabIndex = 49;
            this.buttonRow4Col02.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col03
            // 
            this.buttonRow4Col03.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col03.Location = new System.Drawing.Point(176, 2);
            this.buttonRow4Col03.Name = "buttonRow4Col03";
            this.buttonRow4Col03.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col03.TabIndex = 48;
            this.buttonRow4Col03.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col04
            // 
            this.buttonRow4Col04.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col04.Location = new System.Drawing.Point(229, 2);
            this.buttonRow4Col04.Name = "buttonRow4Col04";
            this.buttonRow4Col04.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col04.TabIndex = 47;
            this.buttonRow4Col04.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col05
            // 
            this.buttonRow4Col05.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col05.Location = new System.Drawing.Point(282, 2);
            this.buttonRow4Col05.Name = "buttonRow4Col05";
            this.buttonRow4Col05.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col05.TabIndex = 46;
            this.buttonRow4Col05.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col06
            // 
            this.buttonRow4Col06.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col06.Location = new System.Drawing.Point(335, 2);
            this.buttonRow4Col06.Name = "buttonRow4Col06";
            this.buttonRow4Col06.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col06.TabIndex = 45;
            this.buttonRow4Col06.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col07
            // 
            this.buttonRow4Col07.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col07.Location = new System.Drawing.Point(388, 2);
            this.buttonRow4Col07.Name = "buttonRow4Col07";
            this.buttonRow4Col07.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col07.TabIndex = 44;
            this.buttonRow4Col07.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col08
            // 
            this.buttonRow4Col08.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col08.Location = new System.Drawing.Point(441, 2);
            this.buttonRow4Col08.Name = "buttonRow4Col08";
            this.buttonRow4Col08.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col08.TabIndex = 43;
            this.buttonRow4Col08.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col09
            // 
            this.buttonRow4Col09.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col09.Location = new System.Drawing.Point(494, 2);
            this.buttonRow4Col09.Name = "buttonRow4Col09";
            this.buttonRow4Col09.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col09.TabIndex = 42;
            this.buttonRow4Col09.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col10
            // 
            this.buttonRow4Col10.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow4Col10.Location = new System.Drawing.Point(547, 2);
            this.buttonRow4Col10.Name = "buttonRow4Col10";
            this.buttonRow4Col10.Size = new System.Drawing.Size(53, 55);
            this.buttonRow4Col10.TabIndex = 41;
            this.buttonRow4Col10.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonEnter
            // 
            this.buttonEnter.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonEnter.Image = ((System.Drawing.Image)(resources.GetObject("buttonEnter.Image")));
            this.buttonEnter.Location = new System.Drawing.Point(600, 2);
            this.buttonEnter.Name = "buttonEnter";
            this.buttonEnter.Size = new System.Drawing.Size(82, 55);
            this.buttonEnter.TabIndex = 40;
            this.buttonEnter.Click += new System.EventHandler(this.buttonEnter_Click);
            // 
            // flexPanelRow5
            // 
            this.flexPanelRow5.BorderWidth = 2;
            this.flexPanelRow5.ColumnCount = 8;
            this.flexPanelRow5.Controls.Add(this.buttonCtrl);
            this.flexPanelRow5.Controls.Add(this.buttonRow5Col01);
            this.flexPanelRow5.Controls.Add(this.buttonRow5Col02);
            this.flexPanelRow5.Controls.Add(this.buttonRow5Col03);
            this.flexPanelRow5.Controls.Add(this.buttonSpace);
            this.flexPanelRow5.Controls.Add(this.buttonSymbol);
            this.flexPanelRow5.Controls.Add(this.buttonLeft);
            this.flexPanelRow5.Controls.Add(this.buttonRight);
            this.flexPanelRow5.HorizontalConstraints = "10%;;;;40%;12%;;;;";
            this.flexPanelRow5.Location = new System.Drawing.Point(0, 363);
            this.flexPanelRow5.Name = "flexPanelRow5";
            this.flexPanelRow5.RowCount = 1;
            this.flexPanelRow5.Size = new System.Drawing.Size(688, 59);
            this.flexPanelRow5.Spacing = 0;
            this.flexPanelRow5.TabIndex = 0;
            this.flexPanelRow5.VerticalConstraints = "";
            // 
            // buttonCtrl
            // 
            this.buttonCtrl.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCtrl.Location = new System.Drawing.Point(2, 2);
            this.buttonCtrl.Name = "buttonCtrl";
            this.buttonCtrl.Size = new System.Drawing.Size(68, 55);
            this.buttonCtrl.TabIndex = 62;
            this.buttonCtrl.Text = "Ctrl";
            this.buttonCtrl.Click += new System.EventHandler(this.buttonCtrl_Click);
            // 
            // buttonRow5Col01
            // 
            this.buttonRow5Col01.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow5Col01.Location = new System.Drawing.Point(70, 2);
            this.buttonRow5Col01.Name = "buttonRow5Col01";
            this.buttonRow5Col01.Size = new System.Drawing.Size(52, 55);
            this.buttonRow5Col01.TabIndex = 61;
            this.buttonRow5Col01.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow5Col02
            // 
            this.buttonRow5Col02.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow5Col02.Location = new System.Drawing.Point(122, 2);
            this.buttonRow5Col02.Name = "buttonRow5Col02";
            this.buttonRow5Col02.Size = new System.Drawing.Size(52, 55);
            this.buttonRow5Col02.TabIndex = 59;
            this.buttonRow5Col02.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow5Col03
            // 
            this.buttonRow5Col03.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRow5Col03.Location = new System.Drawing.Point(174, 2);
            this.buttonRow5Col03.Name = "buttonRow5Col03";
            this.buttonRow5Col03.Size = new System.Drawing.Size(52, 55);
            this.buttonRow5Col03.TabIndex = 58;
            this.buttonRow5Col03.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonSpace
            // 
            this.buttonSpace.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSpace.Location = new System.Drawing.Point(226, 2);
            this.buttonSpace.Name = "buttonSpace";
            this.buttonSpace.Size = new System.Drawing.Size(273, 55);
            this.buttonSpace.TabIndex = 57;
            this.buttonSpace.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonSymbol
            // 
            this.buttonSymbol.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonSymbol.Location = new System.Drawing.Point(499, 2);
            this.buttonSymbol.Name = "buttonSymbol";
            this.buttonSymbol.Size = new System.Drawing.Size(82, 55);
            this.buttonSymbol.TabIndex = 55;
            this.buttonSymbol.Text = "Sym";
            this.buttonSymbol.Click += new System.EventHandler(this.buttonSymbol_Click);
            // 
            // buttonLeft
            // 
            this.buttonLeft.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonLeft.Image = ((System.Drawing.Image)(resources.GetObject("buttonLeft.Image")));
            this.buttonLeft.Location = new System.Drawing.Point(581, 2);
            this.buttonLeft.Name = "buttonLeft";
            this.buttonLeft.Size = new System.Drawing.Size(52, 55);
            this.buttonLeft.TabIndex = 54;
            this.buttonLeft.Click += new System.EventHandler(this.buttonLeft_Click);
            // 
            // buttonRight
            // 
            this.buttonRight.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonRight.Image = ((System.Drawing.Image)(resources.GetObject("buttonRight.Image")));
            this.buttonRight.Location = new System.Drawing.Point(633, 2);
            this.buttonRight.Name = "buttonRight";
            this.buttonRight.Size = new System.Drawing.Size(52, 55);
            this.buttonRight.TabIndex = 53;
            this.buttonRight.Click += new System.EventHandler(this.buttonRight_Click);
            // 
            // imageListDescription
            // 
            this.imageListDescription.ImageSize = new System.Drawing.Size(32, 32);
            this.imageListDescription.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // PmTouchKeyboard
            // 
            this.Controls.Add(this.flexPanelMain);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PmTouchKeyboard";
            this.Size = new System.Drawing.Size(704, 440);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelMain)).EndInit();
            this.flexPanelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTop)).EndInit();
            this.flexPanelTop.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelEdit)).EndInit();
            this.flexPanelEdit.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow1)).EndInit();
            this.flexPanelRow1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow2)).EndInit();
            this.flexPanelRow2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow3)).EndInit();
            this.flexPanelRow3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow4)).EndInit();
            this.flexPanelRow4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelRow5)).EndInit();
            this.flexPanelRow5.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private de.dordato.winforms.FlexPanel flexPanelMain;
        private de.dordato.winforms.FlexPanel flexPanelRow5;
        private de.dordato.winforms.FlexPanel flexPanelRow4;
        private de.dordato.winforms.FlexPanel flexPanelRow3;
        private de.dordato.winforms.FlexPanel flexPanelRow2;
        private de.dordato.winforms.FlexPanel flexPanelRow1;
        private de.dordato.winforms.FlexPanel flexPanelTop;
        private System.Windows.Forms.Button buttonRow1Col11;
        private System.Windows.Forms.Button buttonRow1Col10;
        private System.Windows.Forms.Button buttonRow1Col09;
        private System.Windows.Forms.Button buttonRow1Col08;
        private System.Windows.Forms.Button buttonRow1Col07;
        private System.Windows.Forms.Button buttonRow1Col06;
        private System.Windows.Forms.Button buttonRow1Col05;
        private System.Windows.Forms.Button buttonRow1Col04;
        private System.Windows.Forms.Button buttonRow1Col03;
        private System.Windows.Forms.Button buttonRow1Col02;
        private System.Windows.Forms.Button buttonRow1Col01;
        private System.Windows.Forms.Button buttonBackspace;
        private System.Windows.Forms.Button buttonRow2Col11;
        private System.Windows.Forms.Button buttonRow2Col09;
        private System.Windows.Forms.Button buttonRow2Col03;
        private System.Windows.Forms.Button buttonRow2Col08;
        private System.Windows.Forms.Button buttonRow2Col05;
        private System.Windows.Forms.Button buttonRow2Col04;
        private System.Windows.Forms.Button buttonRow2Col02;
        private System.Windows.Forms.Button buttonRow2Col01;
        private System.Windows.Forms.Button buttonRow2Col06;
        private System.Windows.Forms.Button buttonRow2Col07;
        private System.Windows.Forms.Button buttonRow2Col10;
        private System.Windows.Forms.Button buttonRow2Col12;
        private System.Windows.Forms.Label labelDescription;
        private de.dordato.winforms.FlexPanel flexPanelEdit;
        private System.Windows.Forms.TextBox textBoxEditField;
        private System.Windows.Forms.Label labelEditField;
        private System.Windows.Forms.Button buttonShiftLeft;
        private System.Windows.Forms.Button buttonShiftLock;
        private System.Windows.Forms.Button buttonEscape;
        private System.Windows.Forms.Button buttonRow3Col01;
        private System.Windows.Forms.Button buttonRow3Col02;
        private System.Windows.Forms.Button buttonRow3Col03;
        private System.Windows.Forms.Button buttonRow3Col04;
        private System.Windows.Forms.Button buttonRow3Col05;
        private System.Windows.Forms.Button buttonRow3Col06;
        private System.Windows.Forms.Button buttonRow3Col07;
        private System.Windows.Forms.Button buttonRow3Col08;
        private System.Windows.Forms.Button buttonRow3Col09;
        private System.Windows.Forms.Button buttonRow3Col10;
        private System.Windows.Forms.Button buttonRow3Col11;
        private System.Windows.Forms.Button buttonRow4Col01;
        private System.Windows.Forms.Button buttonRow4Col02;
        private System.Windows.Forms.Button buttonRow4Col03;
        private System.Windows.Forms.Button buttonRow4Col04;
        private System.Windows.Forms.Button buttonRow4Col05;
        private System.Windows.Forms.Button buttonRow4Col06;
        private System.Windows.Forms.Button buttonRow4Col07;
        private System.Windows.Forms.Button buttonSpace;
        private System.Windows.Forms.Button buttonSymbol;
        private System.Windows.Forms.Button buttonLeft;
        private System.Windows.Forms.Button buttonRight;
        private System.Windows.Forms.Button buttonEnter;
        private System.Windows.Forms.Button buttonRow4Col08;
        private System.Windows.Forms.Button buttonRow4Col09;
        private System.Windows.Forms.Button buttonRow4Col10;
        private System.Windows.Forms.Button buttonRow5Col02;
        private System.Windows.Forms.Button buttonRow5Col03;
        private System.Windows.Forms.Button buttonRow5Col01;
        private System.Windows.Forms.Button buttonCtrl;
        private System.Windows.Forms.ImageList imageListDescription;
    }
}
