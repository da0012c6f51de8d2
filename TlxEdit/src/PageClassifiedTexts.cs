using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Microsoft.Win32;

using de.dordato.util;
using de.dordato.winforms;
using de.dordato.tl;
using TlTextsRow = de.dordato.tl.TlxPackage.TlTextsRow;
using TlSemsRow = de.dordato.tl.TlxPackage.TlSemsRow;
using ClassifiedTextsRow = de.dordato.tl.TlxPackage.ClassifiedTextsRow;
using TlxEdit.Properties;

namespace TlxEdit
{
    public class PageClassifiedTexts : UserControl
    {
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Panel panelClassifiedTextDetails;
        private de.dordato.winforms.FlexPanel flexPanelClassifiedTextsDetails;
        private System.Windows.Forms.Panel panelProperties;
        private de.dordato.winforms.FlexPanel flexPanelSourceText;
        private de.dordato.winforms.FlexPanel flexPanelSourceTextHeader;
        private System.Windows.Forms.Label labelSourceLocale;
        private System.Windows.Forms.ComboBox comboBoxSourceLocale;
        private System.Windows.Forms.TextBox textBoxSourceText;
        private System.Windows.Forms.Label labelSourceComment;
        private System.Windows.Forms.TextBox textBoxSourceComment;
        private de.dordato.winforms.FlexPanel flexPanelSourceTextStatus;
        private System.Windows.Forms.Label labelSourceTextStatus;
        private System.Windows.Forms.ComboBox comboBoxSourceTextStatus;
        private de.dordato.winforms.FlexPanel flexPanelTranslatedText;
        private de.dordato.winforms.FlexPanel flexPanelTranslatedTextHeader;
        private System.Windows.Forms.Label labeloxTranslatedLocale;
        private System.Windows.Forms.ComboBox comboBoxTranslatedLocale;
        private System.Windows.Forms.TextBox textBoxTranslatedText;
        private System.Windows.Forms.Label labelTranslatedComment;
        private System.Windows.Forms.TextBox textBoxTranslatedComment;
        private de.dordato.winforms.FlexPanel flexPanelTranslatedTextStatus;
        private System.Windows.Forms.Label labelTranslatedTextStatus;
        private System.Windows.Forms.ComboBox comboBoxTranslatedTextStatus;
        private System.Windows.Forms.Splitter splitter1;
        internal System.Windows.Forms.ListView listViewClassifiedTexts;
        private System.Windows.Forms.ColumnHeader columnHeaderNativeTextInProject;
        private System.Windows.Forms.ColumnHeader columnHeaderReplacements;
        private System.Windows.Forms.ColumnHeader columnHeaderProperties;
        private System.Windows.Forms.ContextMenu contextMenuListViewClassifiedTexts;
        private System.Windows.Forms.MenuItem menuItemDeleteCassifiedTexts;
        private NameValueGrid nvgAttributes;
        private System.Windows.Forms.ContextMenu contextMenuNvgAttributes;
        private System.Windows.Forms.MenuItem menuItemDelete;
        private System.Windows.Forms.MenuItem menuItemInsert;
        private System.Windows.Forms.MenuItem menuItemInsertCompany;
        private System.Windows.Forms.MenuItem menuItemInsertProject;
        private System.Windows.Forms.MenuItem menuItemInsertSpecialMeaning;
        private System.Windows.Forms.MenuItem menuItemInsertArmGroup;
        private System.Windows.Forms.MenuItem menuItemInsertArmDelay;
        private System.Windows.Forms.MenuItem menuItemInsertFont;
        private System.Windows.Forms.MenuItem menuItemInsertMaxLenPercent;
        private System.Windows.Forms.Label labelAttributesCaption;
        private System.Windows.Forms.MenuItem menuItemInsertARM;
        private System.Windows.Forms.MenuItem menuItemInsertMaxLenChar;
        private RadioButton radioButtonSortByCategorie;
        private RadioButton radioButtonSortByColumn;
        private RadioButton radioButtonSortLikeInTlxPackage;
        private FlowLayoutPanel flowLayoutPanelSorting;
        private Label labelSorting;
        private Label label1;
        private TextBox textBoxSearch;
        private Button buttonSearch;
        private MenuItem menuItemInsertColor;
        private MenuItem menuItemInsertCategory;
        private MenuItem menuItem1;

        private System.ComponentModel.Container components = null;

        internal TlxTranslator tlxTranslator = null;

        private enum enSortMethod { LikeInTlx, ByColumn, ByCategory }

        private string[] saTranslatedLocales = new string[0];
        private StatusBarPanel statusBarPanelProgress = null;
        private TlTextsRow tlTextsRowInClassifiedTextEditor = null;
        private bool bFillingClassifiedTextDetails = false;

        private enSortMethod SortMethod = enSortMethod.LikeInTlx;
        // Until a column header is clicked, "Nach Spalte" sorts by the first column (the native text).
        private int nColumnToSort = 0;

        public PageClassifiedTexts()
        {
            InitializeComponent();

            nvgAttributes.NameValueList.ValueChanged += new System.EventHandler(this.NameValueList_ValueChanged);
            // Mono's PropertyGrid brings a context menu of its own (Reset, Description), which
            // hides the one of nvgAttributes; the inner grid gets the attribute menu too.
            nvgAttributes.PropertyGrid.ContextMenu = contextMenuNvgAttributes;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelClassifiedTextDetails = new System.Windows.Forms.Panel();
            this.flexPanelClassifiedTextsDetails = new de.dordato.winforms.FlexPanel();
            this.panelProperties = new System.Windows.Forms.Panel();
            this.labelAttributesCaption = new System.Windows.Forms.Label();
            this.nvgAttributes = new de.dordato.winforms.NameValueGrid();
            this.contextMenuNvgAttributes = new System.Windows.Forms.ContextMenu();
            this.menuItemInsert = new System.Windows.Forms.MenuItem();
            this.menuItemInsertCompany = new System.Windows.Forms.MenuItem();
            this.menuItemInsertProject = new System.Windows.Forms.MenuItem();
            this.menuItemInsertSpecialMeaning = new System.Windows.Forms.MenuItem();
            this.menuItemInsertMaxLenChar = new System.Windows.Forms.MenuItem();
            this.menuItemInsertMaxLenPercent = new System.Windows.Forms.MenuItem();
            this.menuItemInsertFont = new System.Windows.Forms.MenuItem();
            this.menuItemInsertARM = new System.Windows.Forms.MenuItem();
            this.menuItemInsertArmGroup = new System.Windows.Forms.MenuItem();
            this.menuItemInsertArmDelay = new System.Windows.Forms.MenuItem();
            this.menuItemInsertColor = new System.Windows.Forms.MenuItem();
            this.menuItemInsertCategory = new System.Windows.Forms.MenuItem();
            this.menuItemDelete = new System.Windows.Forms.MenuItem();
            this.flexPanelSourceText = new de.dordato.winforms.FlexPanel();
            this.flexPanelSourceTextHeader = new de.dordato.winforms.FlexPanel();
            this.labelSourceLocale = new System.Windows.Forms.Label();
            this.comboBoxSourceLocale = new System.Windows.Forms.ComboBox();
            this.textBoxSourceText = new System.Windows.Forms.TextBox();
            this.labelSourceComment = new System.Windows.Forms.Label();
            this.textBoxSourceComment = new System.Windows.Forms.TextBox();
            this.flexPanelSourceTextStatus = new de.dordato.winforms.FlexPanel();
            this.labelSourceTextStatus = new System.Windows.Forms.Label();
            this.comboBoxSourceTextStatus = new System.Windows.Forms.ComboBox();
            this.flexPanelTranslatedText = new de.dordato.winforms.FlexPanel();
            this.flexPanelTranslatedTextHeader = new de.dordato.winforms.FlexPanel();
            this.labeloxTranslatedLocale = new System.Windows.Forms.Label();
            this.comboBoxTranslatedLocale = new System.Windows.Forms.ComboBox();
            this.textBoxTranslatedText = new System.Windows.Forms.TextBox();
            this.labelTranslatedComment = new System.Windows.Forms.Label();
            this.textBoxTranslatedComment = new System.Windows.Forms.TextBox();
            this.flexPanelTranslatedTextStatus = new de.dordato.winforms.FlexPanel();
            this.labelTranslatedTextStatus = new System.Windows.Forms.Label();
            this.comboBoxTranslatedTextStatus = new System.Windows.Forms.ComboBox();
            this.flowLayoutPanelSorting = new System.Windows.Forms.FlowLayoutPanel();
            this.labelSorting = new System.Windows.Forms.Label();
            this.radioButtonSortLikeInTlxPackage = new System.Windows.Forms.RadioButton();
            this.radioButtonSortByColumn = new System.Windows.Forms.RadioButton();
            this.radioButtonSortByCategorie = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxSearch = new System.Windows.Forms.TextBox();
            this.buttonSearch = new System.Windows.Forms.Button();
            this.splitter1 = new System.Windows.Forms.Splitter();
            this.listViewClassifiedTexts = new System.Windows.Forms.ListView();
            this.columnHeaderNativeTextInProject = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderReplacements = new System.Windows.Forms.ColumnHeader();
            this.columnHeaderProperties = new System.Windows.Forms.ColumnHeader();
            this.contextMenuListViewClassifiedTexts = new System.Windows.Forms.ContextMenu();
            this.menuItemDeleteCassifiedTexts = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.panelMain.SuspendLayout();
            this.panelClassifiedTextDetails.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelClassifiedTextsDetails)).BeginInit();
            this.flexPanelClassifiedTextsDetails.SuspendLayout();
            this.panelProperties.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelSourceText)).BeginInit();
            this.flexPanelSourceText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelSourceTextHeader)).BeginInit();
            this.flexPanelSourceTextHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelSourceTextStatus)).BeginInit();
            this.flexPanelSourceTextStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTranslatedText)).BeginInit();
            this.flexPanelTranslatedText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTranslatedTextHeader)).BeginInit();
            this.flexPanelTranslatedTextHeader.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTranslatedTextStatus)).BeginInit();
            this.flexPanelTranslatedTextStatus.SuspendLayout();
            this.flowLayoutPanelSorting.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelMain
            // 
            this.panelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMain.Controls.Add(this.panelClassifiedTextDetails);
            this.panelMain.Controls.Add(this.splitter1);
            this.panelMain.Controls.Add(this.listViewClassifiedTexts);
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(744, 504);
            this.panelMain.TabIndex = 7;
            this.panelMain.Text = "Klassifizierte Texte";
            // 
            // panelClassifiedTextDetails
            // 
            this.panelClassifiedTextDetails.Controls.Add(this.flexPanelClassifiedTextsDetails);
            this.panelClassifiedTextDetails.Controls.Add(this.flowLayoutPanelSorting);
            this.panelClassifiedTextDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelClassifiedTextDetails.Location = new System.Drawing.Point(0, 0);
            this.panelClassifiedTextDetails.Name = "panelClassifiedTextDetails";
            this.panelClassifiedTextDetails.Size = new System.Drawing.Size(744, 351);
            this.panelClassifiedTextDetails.TabIndex = 2;
            // 
            // flexPanelClassifiedTextsDetails
            // 
            this.flexPanelClassifiedTextsDetails.BorderWidth = 2;
            this.flexPanelClassifiedTextsDetails.ColumnCount = 3;
            this.flexPanelClassifiedTextsDetails.Controls.Add(this.panelProperties);
            this.flexPanelClassifiedTextsDetails.Controls.Add(this.flexPanelSourceText);
            this.flexPanelClassifiedTextsDetails.Controls.Add(this.flexPanelTranslatedText);
            this.flexPanelClassifiedTextsDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flexPanelClassifiedTextsDetails.HideColumns = 0;
            this.flexPanelClassifiedTextsDetails.HideRows = 0;
            this.flexPanelClassifiedTextsDetails.HorizontalConstraints = "";
            this.flexPanelClassifiedTextsDetails.Location = new System.Drawing.Point(0, 0);
            this.flexPanelClassifiedTextsDetails.Name = "flexPanelClassifiedTextsDetails";
            this.flexPanelClassifiedTextsDetails.RowCount = 1;
            this.flexPanelClassifiedTextsDetails.Size = new System.Drawing.Size(744, 323);
            this.flexPanelClassifiedTextsDetails.Spacing = 4;
            this.flexPanelClassifiedTextsDetails.TabIndex = 0;
            this.flexPanelClassifiedTextsDetails.VerticalConstraints = "";
            // 
            // panelProperties
            // 
            this.panelProperties.Controls.Add(this.labelAttributesCaption);
            this.panelProperties.Controls.Add(this.nvgAttributes);
            this.panelProperties.Location = new System.Drawing.Point(2, 2);
            this.panelProperties.Name = "panelProperties";
            this.panelProperties.Size = new System.Drawing.Size(244, 319);
            this.panelProperties.TabIndex = 4;
            // 
            // labelAttributesCaption
            // 
            this.labelAttributesCaption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAttributesCaption.Location = new System.Drawing.Point(0, 0);
            this.labelAttributesCaption.Name = "labelAttributesCaption";
            this.labelAttributesCaption.Size = new System.Drawing.Size(239, 24);
            this.labelAttributesCaption.TabIndex = 1;
            this.labelAttributesCaption.Text = "Attribute:";
            this.labelAttributesCaption.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // nvgAttributes
            // 
            this.nvgAttributes.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.nvgAttributes.ContextMenu = this.contextMenuNvgAttributes;
            this.nvgAttributes.Location = new System.Drawing.Point(0, 24);
            this.nvgAttributes.Name = "nvgAttributes";
            this.nvgAttributes.Size = new System.Drawing.Size(244, 275);
            this.nvgAttributes.TabIndex = 0;
            this.nvgAttributes.ValueChangedByUser += new System.EventHandler(this.nvgAttributes_ValueChangedByUser);
            // 
            // contextMenuNvgAttributes
            // 
            this.contextMenuNvgAttributes.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemInsert,
            this.menuItemDelete});
            this.contextMenuNvgAttributes.Popup += new System.EventHandler(this.contextMenuNvgAttributes_Popup);
            // 
            // menuItemInsert
            // 
            this.menuItemInsert.Index = 0;
            this.menuItemInsert.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemInsertCompany,
            this.menuItemInsertProject,
            this.menuItemInsertSpecialMeaning,
            this.menuItemInsertMaxLenChar,
            this.menuItemInsertMaxLenPercent,
            this.menuItemInsertFont,
            this.menuItemInsertARM,
            this.menuItemInsertColor,
            this.menuItemInsertCategory,
            this.menuItem1});
            this.menuItemInsert.Text = "Einfügen";
            // 
            // menuItemInsertCompany
            // 
            this.menuItemInsertCompany.Index = 0;
            this.menuItemInsertCompany.Text = "Company";
            this.menuItemInsertCompany.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertProject
            // 
            this.menuItemInsertProject.Index = 1;
            this.menuItemInsertProject.Text = "Project";
            this.menuItemInsertProject.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertSpecialMeaning
            // 
            this.menuItemInsertSpecialMeaning.Index = 2;
            this.menuItemInsertSpecialMeaning.Text = "SpecialMeaning";
            this.menuItemInsertSpecialMeaning.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertMaxLenChar
            // 
            this.menuItemInsertMaxLenChar.Index = 3;
            this.menuItemInsertMaxLenChar.Text = "MaxLenChar";
            this.menuItemInsertMaxLenChar.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertMaxLenPercent
            // 
            this.menuItemInsertMaxLenPercent.Index = 4;
            this.menuItemInsertMaxLenPercent.Text = "MaxLenPercent";
            this.menuItemInsertMaxLenPercent.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertFont
            // 
            this.menuItemInsertFont.Index = 5;
            this.menuItemInsertFont.Text = "Font";
            this.menuItemInsertFont.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertARM
            // 
            this.menuItemInsertARM.Index = 6;
            this.menuItemInsertARM.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemInsertArmGroup,
            this.menuItemInsertArmDelay});
            this.menuItemInsertARM.Text = "ARM";
            // 
            // menuItemInsertArmGroup
            // 
            this.menuItemInsertArmGroup.Index = 0;
            this.menuItemInsertArmGroup.Text = "ArmGroup";
            this.menuItemInsertArmGroup.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertArmDelay
            // 
            this.menuItemInsertArmDelay.Index = 1;
            this.menuItemInsertArmDelay.Text = "ArmDelay";
            this.menuItemInsertArmDelay.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertColor
            // 
            this.menuItemInsertColor.Index = 7;
            this.menuItemInsertColor.Text = "Color";
            this.menuItemInsertColor.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemInsertCategory
            // 
            this.menuItemInsertCategory.Index = 8;
            this.menuItemInsertCategory.Text = "Category";
            this.menuItemInsertCategory.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // menuItemDelete
            // 
            this.menuItemDelete.Index = 1;
            this.menuItemDelete.Text = "Löschen";
            this.menuItemDelete.Click += new System.EventHandler(this.menuItemDelete_Click);
            // 
            // flexPanelSourceText
            // 
            this.flexPanelSourceText.BorderWidth = 0;
            this.flexPanelSourceText.ColumnCount = 1;
            this.flexPanelSourceText.Controls.Add(this.flexPanelSourceTextHeader);
            this.flexPanelSourceText.Controls.Add(this.textBoxSourceText);
            this.flexPanelSourceText.Controls.Add(this.labelSourceComment);
            this.flexPanelSourceText.Controls.Add(this.textBoxSourceComment);
            this.flexPanelSourceText.Controls.Add(this.flexPanelSourceTextStatus);
            this.flexPanelSourceText.HideColumns = 0;
            this.flexPanelSourceText.HideRows = 0;
            this.flexPanelSourceText.HorizontalConstraints = "";
            this.flexPanelSourceText.Location = new System.Drawing.Point(250, 2);
            this.flexPanelSourceText.Name = "flexPanelSourceText";
            this.flexPanelSourceText.RowCount = 5;
            this.flexPanelSourceText.Size = new System.Drawing.Size(244, 319);
            this.flexPanelSourceText.Spacing = 0;
            this.flexPanelSourceText.TabIndex = 3;
            this.flexPanelSourceText.VerticalConstraints = "24;;24;25%;24";
            // 
            // flexPanelSourceTextHeader
            // 
            this.flexPanelSourceTextHeader.BorderWidth = 0;
            this.flexPanelSourceTextHeader.ColumnCount = 2;
            this.flexPanelSourceTextHeader.Controls.Add(this.labelSourceLocale);
            this.flexPanelSourceTextHeader.Controls.Add(this.comboBoxSourceLocale);
            this.flexPanelSourceTextHeader.HideColumns = 0;
            this.flexPanelSourceTextHeader.HideRows = 0;
            this.flexPanelSourceTextHeader.HorizontalConstraints = "";
            this.flexPanelSourceTextHeader.Location = new System.Drawing.Point(0, 0);
            this.flexPanelSourceTextHeader.Name = "flexPanelSourceTextHeader";
            this.flexPanelSourceTextHeader.RowCount = 1;
            this.flexPanelSourceTextHeader.Size = new System.Drawing.Size(244, 24);
            this.flexPanelSourceTextHeader.Spacing = 0;
            this.flexPanelSourceTextHeader.TabIndex = 0;
            this.flexPanelSourceTextHeader.VerticalConstraints = "";
            // 
            // labelSourceLocale
            // 
            this.labelSourceLocale.Location = new System.Drawing.Point(0, 0);
            this.labelSourceLocale.Name = "labelSourceLocale";
            this.labelSourceLocale.Size = new System.Drawing.Size(122, 24);
            this.labelSourceLocale.TabIndex = 1;
            this.labelSourceLocale.Text = "Quelltext:";
            this.labelSourceLocale.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxSourceLocale
            // 
            this.comboBoxSourceLocale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSourceLocale.Location = new System.Drawing.Point(122, 0);
            this.comboBoxSourceLocale.Name = "comboBoxSourceLocale";
            this.comboBoxSourceLocale.Size = new System.Drawing.Size(122, 21);
            this.comboBoxSourceLocale.TabIndex = 0;
            this.comboBoxSourceLocale.SelectedIndexChanged += new System.EventHandler(this.comboBoxSourceLocale_SelectedIndexChanged);
            // 
            // textBoxSourceText
            // 
            this.textBoxSourceText.Location = new System.Drawing.Point(0, 24);
            this.textBoxSourceText.Multiline = true;
            this.textBoxSourceText.Name = "textBoxSourceText";
            this.textBoxSourceText.ReadOnly = true;
            this.textBoxSourceText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSourceText.Size = new System.Drawing.Size(244, 168);
            this.textBoxSourceText.TabIndex = 1;
            // 
            // labelSourceComment
            // 
            this.labelSourceComment.Location = new System.Drawing.Point(0, 192);
            this.labelSourceComment.Name = "labelSourceComment";
            this.labelSourceComment.Size = new System.Drawing.Size(244, 24);
            this.labelSourceComment.TabIndex = 2;
            this.labelSourceComment.Text = "Kommentar:";
            this.labelSourceComment.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // textBoxSourceComment
            // 
            this.textBoxSourceComment.Location = new System.Drawing.Point(0, 216);
            this.textBoxSourceComment.Multiline = true;
            this.textBoxSourceComment.Name = "textBoxSourceComment";
            this.textBoxSourceComment.ReadOnly = true;
            this.textBoxSourceComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxSourceComment.Size = new System.Drawing.Size(244, 79);
            this.textBoxSourceComment.TabIndex = 4;
            // 
            // flexPanelSourceTextStatus
            // 
            this.flexPanelSourceTextStatus.BorderWidth = 0;
            this.flexPanelSourceTextStatus.ColumnCount = 0;
            this.flexPanelSourceTextStatus.Controls.Add(this.labelSourceTextStatus);
            this.flexPanelSourceTextStatus.Controls.Add(this.comboBoxSourceTextStatus);
            this.flexPanelSourceTextStatus.HideColumns = 0;
            this.flexPanelSourceTextStatus.HideRows = 0;
            this.flexPanelSourceTextStatus.HorizontalConstraints = "30%;";
            this.flexPanelSourceTextStatus.Location = new System.Drawing.Point(0, 295);
            this.flexPanelSourceTextStatus.Name = "flexPanelSourceTextStatus";
            this.flexPanelSourceTextStatus.RowCount = 1;
            this.flexPanelSourceTextStatus.Size = new System.Drawing.Size(244, 24);
            this.flexPanelSourceTextStatus.Spacing = 0;
            this.flexPanelSourceTextStatus.TabIndex = 5;
            this.flexPanelSourceTextStatus.VerticalConstraints = "";
            // 
            // labelSourceTextStatus
            // 
            this.labelSourceTextStatus.Location = new System.Drawing.Point(0, 0);
            this.labelSourceTextStatus.Name = "labelSourceTextStatus";
            this.labelSourceTextStatus.Size = new System.Drawing.Size(73, 24);
            this.labelSourceTextStatus.TabIndex = 2;
            this.labelSourceTextStatus.Text = "Status:";
            this.labelSourceTextStatus.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxSourceTextStatus
            // 
            this.comboBoxSourceTextStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSourceTextStatus.Enabled = false;
            this.comboBoxSourceTextStatus.Location = new System.Drawing.Point(73, 0);
            this.comboBoxSourceTextStatus.Name = "comboBoxSourceTextStatus";
            this.comboBoxSourceTextStatus.Size = new System.Drawing.Size(171, 21);
            this.comboBoxSourceTextStatus.TabIndex = 1;
            // 
            // flexPanelTranslatedText
            // 
            this.flexPanelTranslatedText.BorderWidth = 0;
            this.flexPanelTranslatedText.ColumnCount = 1;
            this.flexPanelTranslatedText.Controls.Add(this.flexPanelTranslatedTextHeader);
            this.flexPanelTranslatedText.Controls.Add(this.textBoxTranslatedText);
            this.flexPanelTranslatedText.Controls.Add(this.labelTranslatedComment);
            this.flexPanelTranslatedText.Controls.Add(this.textBoxTranslatedComment);
            this.flexPanelTranslatedText.Controls.Add(this.flexPanelTranslatedTextStatus);
            this.flexPanelTranslatedText.HideColumns = 0;
            this.flexPanelTranslatedText.HideRows = 0;
            this.flexPanelTranslatedText.HorizontalConstraints = "";
            this.flexPanelTranslatedText.Location = new System.Drawing.Point(498, 2);
            this.flexPanelTranslatedText.Name = "flexPanelTranslatedText";
            this.flexPanelTranslatedText.RowCount = 5;
            this.flexPanelTranslatedText.Size = new System.Drawing.Size(244, 319);
            this.flexPanelTranslatedText.Spacing = 0;
            this.flexPanelTranslatedText.TabIndex = 0;
            this.flexPanelTranslatedText.VerticalConstraints = "24;;24;25%;24";
            // 
            // flexPanelTranslatedTextHeader
            // 
            this.flexPanelTranslatedTextHeader.BorderWidth = 0;
            this.flexPanelTranslatedTextHeader.ColumnCount = 2;
            this.flexPanelTranslatedTextHeader.Controls.Add(this.labeloxTranslatedLocale);
            this.flexPanelTranslatedTextHeader.Controls.Add(this.comboBoxTranslatedLocale);
            this.flexPanelTranslatedTextHeader.HideColumns = 0;
            this.flexPanelTranslatedTextHeader.HideRows = 0;
            this.flexPanelTranslatedTextHeader.HorizontalConstraints = "";
            this.flexPanelTranslatedTextHeader.Location = new System.Drawing.Point(0, 0);
            this.flexPanelTranslatedTextHeader.Name = "flexPanelTranslatedTextHeader";
            this.flexPanelTranslatedTextHeader.RowCount = 1;
            this.flexPanelTranslatedTextHeader.Size = new System.Drawing.Size(244, 24);
            this.flexPanelTranslatedTextHeader.Spacing = 0;
            this.flexPanelTranslatedTextHeader.TabIndex = 0;
            this.flexPanelTranslatedTextHeader.VerticalConstraints = "";
            // 
            // labeloxTranslatedLocale
            // 
            this.labeloxTranslatedLocale.Location = new System.Drawing.Point(0, 0);
            this.labeloxTranslatedLocale.Name = "labeloxTranslatedLocale";
            this.labeloxTranslatedLocale.Size = new System.Drawing.Size(122, 24);
            this.labeloxTranslatedLocale.TabIndex = 1;
            this.labeloxTranslatedLocale.Text = "Übersetzung:";
            this.labeloxTranslatedLocale.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxTranslatedLocale
            // 
            this.comboBoxTranslatedLocale.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTranslatedLocale.Location = new System.Drawing.Point(122, 0);
            this.comboBoxTranslatedLocale.Name = "comboBoxTranslatedLocale";
            this.comboBoxTranslatedLocale.Size = new System.Drawing.Size(122, 21);
            this.comboBoxTranslatedLocale.TabIndex = 0;
            this.comboBoxTranslatedLocale.SelectedIndexChanged += new System.EventHandler(this.comboBoxTranslatedLocale_SelectedIndexChanged);
            // 
            // textBoxTranslatedText
            // 
            this.textBoxTranslatedText.Location = new System.Drawing.Point(0, 24);
            this.textBoxTranslatedText.Multiline = true;
            this.textBoxTranslatedText.Name = "textBoxTranslatedText";
            this.textBoxTranslatedText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxTranslatedText.Size = new System.Drawing.Size(244, 168);
            this.textBoxTranslatedText.TabIndex = 1;
            this.textBoxTranslatedText.TextChanged += new System.EventHandler(this.textBoxTranslatedText_TextChanged);
            this.textBoxTranslatedText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxTranslatedText_KeyPress);
            // 
            // labelTranslatedComment
            // 
            this.labelTranslatedComment.Location = new System.Drawing.Point(0, 192);
            this.labelTranslatedComment.Name = "labelTranslatedComment";
            this.labelTranslatedComment.Size = new System.Drawing.Size(244, 24);
            this.labelTranslatedComment.TabIndex = 2;
            this.labelTranslatedComment.Text = "Kommentar:";
            this.labelTranslatedComment.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // textBoxTranslatedComment
            // 
            this.textBoxTranslatedComment.Location = new System.Drawing.Point(0, 216);
            this.textBoxTranslatedComment.Multiline = true;
            this.textBoxTranslatedComment.Name = "textBoxTranslatedComment";
            this.textBoxTranslatedComment.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxTranslatedComment.Size = new System.Drawing.Size(244, 79);
            this.textBoxTranslatedComment.TabIndex = 4;
            this.textBoxTranslatedComment.TextChanged += new System.EventHandler(this.textBoxTranslatedComment_TextChanged);
            this.textBoxTranslatedComment.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxTranslatedComment_KeyPress);
            // 
            // flexPanelTranslatedTextStatus
            // 
            this.flexPanelTranslatedTextStatus.BorderWidth = 0;
            this.flexPanelTranslatedTextStatus.ColumnCount = 0;
            this.flexPanelTranslatedTextStatus.Controls.Add(this.labelTranslatedTextStatus);
            this.flexPanelTranslatedTextStatus.Controls.Add(this.comboBoxTranslatedTextStatus);
            this.flexPanelTranslatedTextStatus.HideColumns = 0;
            this.flexPanelTranslatedTextStatus.HideRows = 0;
            this.flexPanelTranslatedTextStatus.HorizontalConstraints = "30%;";
            this.flexPanelTranslatedTextStatus.Location = new System.Drawing.Point(0, 295);
            this.flexPanelTranslatedTextStatus.Name = "flexPanelTranslatedTextStatus";
            this.flexPanelTranslatedTextStatus.RowCount = 1;
            this.flexPanelTranslatedTextStatus.Size = new System.Drawing.Size(244, 24);
            this.flexPanelTranslatedTextStatus.Spacing = 0;
            this.flexPanelTranslatedTextStatus.TabIndex = 5;
            this.flexPanelTranslatedTextStatus.VerticalConstraints = "";
            // 
            // labelTranslatedTextStatus
            // 
            this.labelTranslatedTextStatus.Location = new System.Drawing.Point(0, 0);
            this.labelTranslatedTextStatus.Name = "labelTranslatedTextStatus";
            this.labelTranslatedTextStatus.Size = new System.Drawing.Size(73, 24);
            this.labelTranslatedTextStatus.TabIndex = 2;
            this.labelTranslatedTextStatus.Text = "Status:";
            this.labelTranslatedTextStatus.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // comboBoxTranslatedTextStatus
            // 
            this.comboBoxTranslatedTextStatus.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTranslatedTextStatus.Location = new System.Drawing.Point(73, 0);
            this.comboBoxTranslatedTextStatus.Name = "comboBoxTranslatedTextStatus";
            this.comboBoxTranslatedTextStatus.Size = new System.Drawing.Size(171, 21);
            this.comboBoxTranslatedTextStatus.TabIndex = 1;
            this.comboBoxTranslatedTextStatus.SelectedIndexChanged += new System.EventHandler(this.comboBoxTranslatedTextStatus_SelectedIndexChanged);
            // 
            // flowLayoutPanelSorting
            // 
            this.flowLayoutPanelSorting.Controls.Add(this.labelSorting);
            this.flowLayoutPanelSorting.Controls.Add(this.radioButtonSortLikeInTlxPackage);
            this.flowLayoutPanelSorting.Controls.Add(this.radioButtonSortByColumn);
            this.flowLayoutPanelSorting.Controls.Add(this.radioButtonSortByCategorie);
            this.flowLayoutPanelSorting.Controls.Add(this.label1);
            this.flowLayoutPanelSorting.Controls.Add(this.textBoxSearch);
            this.flowLayoutPanelSorting.Controls.Add(this.buttonSearch);
            this.flowLayoutPanelSorting.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.flowLayoutPanelSorting.Location = new System.Drawing.Point(0, 323);
            this.flowLayoutPanelSorting.Name = "flowLayoutPanelSorting";
            this.flowLayoutPanelSorting.Size = new System.Drawing.Size(744, 28);
            this.flowLayoutPanelSorting.TabIndex = 1;
            // 
            // labelSorting
            // 
            this.labelSorting.Location = new System.Drawing.Point(3, 0);
            this.labelSorting.Name = "labelSorting";
            this.labelSorting.Size = new System.Drawing.Size(90, 24);
            this.labelSorting.TabIndex = 4;
            this.labelSorting.Text = "Sortierung:";
            this.labelSorting.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // radioButtonSortLikeInTlxPackage
            // 
            this.radioButtonSortLikeInTlxPackage.AutoSize = true;
            this.radioButtonSortLikeInTlxPackage.Checked = true;
            this.radioButtonSortLikeInTlxPackage.Location = new System.Drawing.Point(99, 3);
            this.radioButtonSortLikeInTlxPackage.Name = "radioButtonSortLikeInTlxPackage";
            this.radioButtonSortLikeInTlxPackage.Size = new System.Drawing.Size(70, 17);
            this.radioButtonSortLikeInTlxPackage.TabIndex = 3;
            this.radioButtonSortLikeInTlxPackage.TabStop = true;
            this.radioButtonSortLikeInTlxPackage.Text = "Unsortiert";
            this.radioButtonSortLikeInTlxPackage.UseVisualStyleBackColor = true;
            this.radioButtonSortLikeInTlxPackage.CheckedChanged += new System.EventHandler(this.radioButtonSortLikeInTlxPackage_CheckedChanged);
            // 
            // radioButtonSortByColumn
            // 
            this.radioButtonSortByColumn.AutoSize = true;
            this.radioButtonSortByColumn.Location = new System.Drawing.Point(175, 3);
            this.radioButtonSortByColumn.Name = "radioButtonSortByColumn";
            this.radioButtonSortByColumn.Size = new System.Drawing.Size(84, 17);
            this.radioButtonSortByColumn.TabIndex = 3;
            this.radioButtonSortByColumn.Text = "Nach Spalte";
            this.radioButtonSortByColumn.UseVisualStyleBackColor = true;
            this.radioButtonSortByColumn.CheckedChanged += new System.EventHandler(this.radioButtonSortByColumn_CheckedChanged);
            // 
            // radioButtonSortByCategorie
            // 
            this.radioButtonSortByCategorie.AutoSize = true;
            this.radioButtonSortByCategorie.Location = new System.Drawing.Point(265, 3);
            this.radioButtonSortByCategorie.Name = "radioButtonSortByCategorie";
            this.radioButtonSortByCategorie.Size = new System.Drawing.Size(99, 17);
            this.radioButtonSortByCategorie.TabIndex = 3;
            this.radioButtonSortByCategorie.Text = "Nach Kategorie";
            this.radioButtonSortByCategorie.UseVisualStyleBackColor = true;
            this.radioButtonSortByCategorie.CheckedChanged += new System.EventHandler(this.radioButtonSortByCategorie_CheckedChanged);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(370, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(90, 24);
            this.label1.TabIndex = 4;
            this.label1.Text = "Suche:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // textBoxSearch
            // 
            this.textBoxSearch.Location = new System.Drawing.Point(466, 3);
            this.textBoxSearch.Name = "textBoxSearch";
            this.textBoxSearch.Size = new System.Drawing.Size(100, 20);
            this.textBoxSearch.TabIndex = 6;
            this.textBoxSearch.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textBoxSearch_KeyPress);
            // 
            // buttonSearch
            // 
            this.buttonSearch.Image = global::TlxEdit.Properties.Resources.BINOCULR;
            this.buttonSearch.Location = new System.Drawing.Point(572, 3);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(39, 22);
            this.buttonSearch.TabIndex = 7;
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // splitter1
            // 
            this.splitter1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter1.Location = new System.Drawing.Point(0, 351);
            this.splitter1.Name = "splitter1";
            this.splitter1.Size = new System.Drawing.Size(744, 8);
            this.splitter1.TabIndex = 1;
            this.splitter1.TabStop = false;
            // 
            // listViewClassifiedTexts
            // 
            this.listViewClassifiedTexts.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.listViewClassifiedTexts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderNativeTextInProject,
            this.columnHeaderReplacements,
            this.columnHeaderProperties});
            this.listViewClassifiedTexts.ContextMenu = this.contextMenuListViewClassifiedTexts;
            this.listViewClassifiedTexts.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.listViewClassifiedTexts.FullRowSelect = true;
            this.listViewClassifiedTexts.GridLines = true;
            this.listViewClassifiedTexts.HideSelection = false;
            this.listViewClassifiedTexts.Location = new System.Drawing.Point(0, 359);
            this.listViewClassifiedTexts.Name = "listViewClassifiedTexts";
            this.listViewClassifiedTexts.Size = new System.Drawing.Size(744, 145);
            this.listViewClassifiedTexts.TabIndex = 0;
            this.listViewClassifiedTexts.UseCompatibleStateImageBehavior = false;
            this.listViewClassifiedTexts.View = System.Windows.Forms.View.Details;
            this.listViewClassifiedTexts.ItemActivate += new System.EventHandler(this.listViewClassifiedTexts_ItemActivate);
            this.listViewClassifiedTexts.SelectedIndexChanged += new System.EventHandler(this.listViewClassifiedTexts_SelectedIndexChanged);
            this.listViewClassifiedTexts.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.listViewClassifiedTexts_ColumnClick);
            this.listViewClassifiedTexts.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewClassifiedTexts_KeyDown);
            // 
            // columnHeaderNativeTextInProject
            // 
            this.columnHeaderNativeTextInProject.Text = "Native Text im Projekt";
            this.columnHeaderNativeTextInProject.Width = 240;
            // 
            // columnHeaderReplacements
            // 
            this.columnHeaderReplacements.Text = "Ersetzungen";
            this.columnHeaderReplacements.Width = 120;
            // 
            // columnHeaderProperties
            // 
            this.columnHeaderProperties.Text = "Attribute";
            this.columnHeaderProperties.Width = 320;
            // 
            // contextMenuListViewClassifiedTexts
            // 
            this.contextMenuListViewClassifiedTexts.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemDeleteCassifiedTexts});
            // 
            // menuItemDeleteCassifiedTexts
            // 
            this.menuItemDeleteCassifiedTexts.Index = 0;
            this.menuItemDeleteCassifiedTexts.Shortcut = System.Windows.Forms.Shortcut.CtrlY;
            this.menuItemDeleteCassifiedTexts.Text = "Löschen";
            this.menuItemDeleteCassifiedTexts.Click += new System.EventHandler(this.menuItemDeleteCassifiedTexts_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 9;
            this.menuItem1.Text = "HintLink";
            this.menuItem1.Click += new System.EventHandler(this.menuItemInsert_Click);
            // 
            // PageClassifiedTexts
            // 
            this.Controls.Add(this.panelMain);
            this.Name = "PageClassifiedTexts";
            this.Size = new System.Drawing.Size(744, 504);
            this.panelMain.ResumeLayout(false);
            this.panelClassifiedTextDetails.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelClassifiedTextsDetails)).EndInit();
            this.flexPanelClassifiedTextsDetails.ResumeLayout(false);
            this.panelProperties.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelSourceText)).EndInit();
            this.flexPanelSourceText.ResumeLayout(false);
            this.flexPanelSourceText.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelSourceTextHeader)).EndInit();
            this.flexPanelSourceTextHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelSourceTextStatus)).EndInit();
            this.flexPanelSourceTextStatus.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTranslatedText)).EndInit();
            this.flexPanelTranslatedText.ResumeLayout(false);
            this.flexPanelTranslatedText.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTranslatedTextHeader)).EndInit();
            this.flexPanelTranslatedTextHeader.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.flexPanelTranslatedTextStatus)).EndInit();
            this.flexPanelTranslatedTextStatus.ResumeLayout(false);
            this.flowLayoutPanelSorting.ResumeLayout(false);
            this.flowLayoutPanelSorting.PerformLayout();
            this.ResumeLayout(false);

        }
        public StatusBarPanel StatusBarPanelProgess
        {
            get { return statusBarPanelProgress; }
            set { statusBarPanelProgress = value; }
        }

        internal void UpdateClassifiedTexts()
        {
            listViewClassifiedTexts.BeginUpdate();
            try
            {
                #region listView präparieren
                // Clear removes both the items and the columns, so all columns are rebuilt below.
                // Every earlier item is discarded and recreated from the package.
                listViewClassifiedTexts.Clear();

                listViewClassifiedTexts.Columns.Add("Native", listViewClassifiedTexts.Width * 25 / 100, HorizontalAlignment.Left);
                listViewClassifiedTexts.Columns.Add("Ersetzungen", listViewClassifiedTexts.Width * 15 / 100, HorizontalAlignment.Left);
                listViewClassifiedTexts.Columns.Add("Attribute", listViewClassifiedTexts.Width * 25 / 100, HorizontalAlignment.Left);

                #region add translated locale-columns
                if (LocalServices.Instance.TlxTranslator.TlxPackage.TlProject.Rows.Count > 0)
                {
                    string sTranslatedLocales = (string)LocalServices.Instance.TlxTranslator.TlxPackage.TlProject.Rows[0]["TranslatedLocales"];
                    string[] saTranslatedLocalesTemp = sTranslatedLocales.Split(new char[] { ';' });
                    List<string> ltranslatedLocales = new List<string>();
                    foreach (string s in saTranslatedLocalesTemp)
                    {
                        // Skips entries shorter than two characters. This drops the empty pieces
                        // that Split produces from leading, trailing or doubled ';' separators.
                        if (s.Length < 2) continue;
                        ltranslatedLocales.Add(s);

                        listViewClassifiedTexts.Columns.Add(s, listViewClassifiedTexts.Width * 15 / 100, HorizontalAlignment.Left);
                    }
                    // saTranslatedLocales must be set before any item is added. Its length decides
                    // how many sub-items each item gets and which locale each extra column shows.
                    saTranslatedLocales = ltranslatedLocales.ToArray();

                    #region clear separately
                    comboBoxTranslatedLocale.Items.Clear();
                    comboBoxTranslatedLocale.Items.AddRange(LocalServices.Instance.TlxTranslator.AvailableLocalesWithEnglishNames);
                    // Setting SelectedIndex raises SelectedIndexChanged, which runs
                    // FillClassifiedTextDetails. Index 1 requires at least two entries in
                    // AvailableLocalesWithEnglishNames.
                    comboBoxTranslatedLocale.SelectedIndex = 1;
                    comboBoxTranslatedTextStatus.Items.Clear();
                    // The status combo is filled in the order of the status values. Elsewhere a
                    // row's Status is used directly as the combo index, and the combo index is
                    // written back as Status.
                    comboBoxTranslatedTextStatus.Items.AddRange(TlxPackageHelper.GetTlTextStatusValues());

                    comboBoxSourceLocale.Items.Clear();
                    comboBoxSourceLocale.Items.AddRange(LocalServices.Instance.TlxTranslator.AvailableLocalesWithEnglishNames);
                    comboBoxSourceLocale.SelectedIndex = 0;
                    comboBoxSourceTextStatus.Items.Clear();
                    comboBoxSourceTextStatus.Items.AddRange(TlxPackageHelper.GetTlTextStatusValues());
                    #endregion

                    foreach (ClassifiedTextsRow classifiedTextsRow in LocalServices.Instance.TlxTranslator.TlxPackage.ClassifiedTexts.Rows)
                    {
                        AddClassifiedTextListViewItem(classifiedTextsRow);
                    }
                }
                #endregion

                #region update listView columns width
                try
                {
                    RegistryKey registryKey = LocalServices.Instance.RegistryKeyTlxEditUser.CreateSubKey("Settings");
                    for (int i = 0; i < listViewClassifiedTexts.Columns.Count; i++)
                    {
                        try
                        {
                            // One registry value per column, named by its two-digit index. Column
                            // 3, for example, reads "ClassifiedTextsListColumns03Width". A missing
                            // or non-integer value makes the cast throw. The inner catch then
                            // keeps the percentage width computed above.
                            listViewClassifiedTexts.Columns[i].Width = (int)registryKey.GetValue("ClassifiedTextsListColumns" + i.ToString("00") + "Width");
                        }
                        catch { }
                    }
                }
                catch (Exception exc)
                {
                    // Only a failure to open the Settings key itself reaches this handler.
                    // Failures for individual columns are swallowed inside the loop.
                    MessageBox.Show(this, exc.Message);
                }
                #endregion
                #endregion
                // Reapplies the current sort method, because the items were just re-added in
                // package order.
                SortListView();
            }
            finally
            {
                listViewClassifiedTexts.EndUpdate();
            }
        }

        private void DeleteClassifiedTexts()
        {
            if (MessageBox.Show(this, "Wirklich löschen?", "TlxEdit Message", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                ListViewItem[] listViewItems = new ListViewItem[listViewClassifiedTexts.SelectedItems.Count];
                listViewClassifiedTexts.SelectedItems.CopyTo(listViewItems, 0);
                List<TlSemsRow> ltlSemsRowToDelete = new List<TlSemsRow>();
                // Walks the selection backwards and collects the TlSems row of each entry before
                // deleting its ClassifiedTexts row. The TlSems row must be taken first because it
                // is reached through the row being deleted.
                for (int i = listViewItems.Length - 1; i >= 0; i--)
                {
                    string nativeText = listViewItems[i].Text;
                    ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(nativeText);
                    ltlSemsRowToDelete.Add(classifiedTextsRow.TlSemsRow);
                    classifiedTextsRow.Delete();
                }
                // Commits the deletions so that the UID lookup below no longer finds the deleted
                // classified texts.
                LocalServices.Instance.TlxTranslator.TlxPackage.AcceptChanges();

                List<TlSemsRow> ltlSemsRowToDeleteNew = new List<TlSemsRow>();
                foreach (TlSemsRow tlSemsRow in ltlSemsRowToDelete)
                {
                    ClassifiedTextsRow ct = LocalServices.Instance.GetClassifiedTextsRowFromUID(tlSemsRow.UID);
                    // A TlSems row is removed only when no remaining classified text still
                    // references its UID. Shared rows survive the deletion.
                    if (ct == null)
                        ltlSemsRowToDeleteNew.Add(tlSemsRow);
                }
                foreach (TlSemsRow tlSemsRow in ltlSemsRowToDeleteNew)
                {
                    // Child TlTexts rows are removed before their parent TlSems row.
                    DataRow[] tlTextsRows = tlSemsRow.GetChildRows("TlSemsTlTexts");
                    foreach (DataRow dataRow in tlTextsRows)
                    {
                        TlTextsRow tlTextsRow = (TlTextsRow)dataRow;
                        LocalServices.Instance.TlxTranslator.TlxPackage.TlTexts.RemoveTlTextsRow(tlTextsRow);
                    }
                    LocalServices.Instance.TlxTranslator.TlxPackage.TlSems.RemoveTlSemsRow(tlSemsRow);
                }
                LocalServices.Instance.TlxTranslator.TlxPackage.AcceptChanges();
                // Rebuilds the whole list, so that selection and columns match the reduced
                // package.
                UpdateClassifiedTexts();
                LocalServices.Instance.InvalidateTlxPackage();
            }
        }

        private void AddClassifiedTextListViewItem(ClassifiedTextsRow classifiedTextsRow)
        {
            // The sub-item count must match the columns built in UpdateClassifiedTexts: three
            // fixed columns (native, replacements, attributes) plus one per translated locale.
            // With two locales, for example, that is 5 slots. UpdateClassifiedTextListViewItem
            // writes to index 3 + i, so a shorter array would fail there.
            ListViewItem listViewItem = new ListViewItem(new string[3 + saTranslatedLocales.Length]);
            UpdateClassifiedTextListViewItem(classifiedTextsRow, listViewItem);
            listViewClassifiedTexts.Items.Add(listViewItem);
        }

        public void SelectClassifiedText(ClassifiedTextsRow classifiedTextsRow)
        {
            // Items carry the TlSem_UID in Tag, and the match is made on that value. If the
            // current single selection already has this UID, the search starts just after it.
            // Repeated calls therefore step through duplicates and wrap around to the top.
            string nativeText = classifiedTextsRow.TlSem_UID;
            int currentSelectedItemIndex = 0;
            if (listViewClassifiedTexts.SelectedItems.Count == 1)
            {
                string tag = (string)listViewClassifiedTexts.SelectedItems[0].Tag;
                if (tag == nativeText)
                    currentSelectedItemIndex = listViewClassifiedTexts.SelectedIndices[0] + 1;
            }
            bool bFound = false;
            for (int i = currentSelectedItemIndex; i < listViewClassifiedTexts.Items.Count; i++)
            {
                ListViewItem listViewItem = listViewClassifiedTexts.Items[i];
                if ((string)listViewItem.Tag == nativeText)
                {
                    listViewClassifiedTexts.SelectedItems.Clear();
                    listViewItem.Selected = true;
                    listViewItem.EnsureVisible();
                    bFound = true;
                    break;
                }
            }
            for (int i = 0; i < currentSelectedItemIndex && !bFound ; i++)
            {
                ListViewItem listViewItem = listViewClassifiedTexts.Items[i];
                if ((string)listViewItem.Tag == nativeText)
                {
                    listViewClassifiedTexts.SelectedItems.Clear();
                    listViewItem.Selected = true;
                    listViewItem.EnsureVisible();
                    return;
                }
            }
        }

        private void UpdateClassifiedTextListViewItem(ClassifiedTextsRow classifiedTextsRow, ListViewItem listViewItem)
        {
            TlSemsRow tlSemsRow = classifiedTextsRow.TlSemsRow;
            // Falls back to the TlSems native text when the classified text has none of its own.
            string native = classifiedTextsRow.IsNativeNull() ? tlSemsRow.Native : classifiedTextsRow.Native; 
            string replacements = classifiedTextsRow.IsReplacementsNull() ? "" : classifiedTextsRow.Replacements; 
            string attributes = tlSemsRow.Attributes;

            listViewItem.Tag = classifiedTextsRow.TlSem_UID;
            listViewItem.SubItems[0].Text = native;
            listViewItem.SubItems[1].Text = replacements;
            listViewItem.SubItems[2].Text = attributes;

            DataRow[] tlTextsRows = tlSemsRow.GetChildRows("TlSemsTlTexts");
            for (int i = 0; i < saTranslatedLocales.Length; i++)
            {
                string thisLocale = saTranslatedLocales[i];
                // A locale without a TlTexts row, or with a null text, shows as an empty cell.
                string translatedText = string.Empty;
                foreach (TlTextsRow tlTextsRow in tlTextsRows)
                {
                    if (tlTextsRow.Locale == thisLocale)
                    {
                        if (!tlTextsRow.IsTextNull())
                            translatedText = tlTextsRow.Text;
                        break;
                    }
                }
                listViewItem.SubItems[3 + i].Text = translatedText;
            }
        }

        private void FillClassifiedTextDetails()
        {
            // While this flag is set, the TextChanged, SelectedIndexChanged and ValueChanged
            // handlers do not write the controls' values back into the package.
            bFillingClassifiedTextDetails = true;
            try
            {
                bool bSourceTextExists = false;
                bool bTranslatedTextExists = false;

                // Cleared first, so that editing handlers see null whenever no single item is
                // selected or no translated row was found.
                tlTextsRowInClassifiedTextEditor = null;
                TlSemsRow tlSemsRow = null;

                if (listViewClassifiedTexts.SelectedItems.Count == 1)
                {
                    string nativeText = listViewClassifiedTexts.SelectedItems[0].Text;
                    ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(nativeText);
                    tlSemsRow = classifiedTextsRow.TlSemsRow;
                    TlTextsRow tlTextsRow = null;

                    if (tlSemsRow != null)
                    {
                        tlTextsRow = TlxPackageHelper.GetTlText(tlSemsRow, comboBoxTranslatedLocale.Text);
                        if (tlTextsRow == null)
                        {
                            // Selecting an entry whose translated locale has no row adds a new
                            // TlTexts row to the package. It starts with empty text and comment
                            // and the FuzzyTranslated status, which gives the editor a row to
                            // write into.
                            tlTextsRow = LocalServices.Instance.TlxTranslator.TlxPackage.TlTexts.NewTlTextsRow();
                            tlTextsRow.Locale = TlxPackageHelper.GetLocaleFromVerboseLocale(comboBoxTranslatedLocale.Text);
                            tlTextsRow.Text = "";
                            tlTextsRow.Comment = "";
                            tlTextsRow.Status = (short)TlTextStatus.FuzzyTranslated;
                            tlTextsRow.TlSem_UID = tlSemsRow.UID;
                            tlTextsRow.TlSemsRow = tlSemsRow;
                            LocalServices.Instance.TlxTranslator.TlxPackage.TlTexts.AddTlTextsRow(tlTextsRow);
                        }

                        if (tlTextsRow != null)
                        {
                            textBoxTranslatedText.Text = tlTextsRow.IsTextNull() ? "" : tlTextsRow.Text;
                            textBoxTranslatedComment.Text = tlTextsRow.IsCommentNull() ? "" : tlTextsRow.Comment;
                            // The Status value is used directly as the combo index, relying on the
                            // order set in UpdateClassifiedTexts.
                            comboBoxTranslatedTextStatus.SelectedIndex = tlTextsRow.Status;
                            bTranslatedTextExists = true;
                            tlTextsRowInClassifiedTextEditor = tlTextsRow;
                        }
                        tlTextsRow = TlxPackageHelper.GetTlText(tlSemsRow, comboBoxSourceLocale.Text);
                        if (tlTextsRow != null)
                        {
                            textBoxSourceText.Text = tlTextsRow.IsTextNull() ? "" : tlTextsRow.Text;
                            textBoxSourceComment.Text = tlTextsRow.IsCommentNull() ? "" : tlTextsRow.Comment;
                            comboBoxSourceTextStatus.SelectedIndex = tlTextsRow.Status;
                            bSourceTextExists = true;
                        }
                    }
                }
                if (tlSemsRow != null)
                {
                    nvgAttributes.NameValueList.FromString(tlSemsRow.Attributes);
                }
                else
                {
                    nvgAttributes.NameValueList.Clear();
                }
                #region Spezialfall der neu anzulegenden TlTexts-Line
                // The translated-text fields are editable only when a row is bound. Otherwise they
                // are made read-only and blanked, so no edit can go nowhere.
                textBoxTranslatedText.ReadOnly = !bTranslatedTextExists;
                textBoxTranslatedComment.ReadOnly = !bTranslatedTextExists;
                comboBoxTranslatedTextStatus.Enabled = bTranslatedTextExists;
                if (!bTranslatedTextExists)
                {
                    textBoxTranslatedText.Text = "";
                    textBoxTranslatedComment.Text = "";
                    comboBoxTranslatedTextStatus.SelectedIndex = -1;
                }
                if (!bSourceTextExists)
                {
                    textBoxSourceText.Text = "";
                    textBoxSourceComment.Text = "";
                    comboBoxSourceTextStatus.SelectedIndex = -1;
                }
                #endregion
            }
            finally
            {
                bFillingClassifiedTextDetails = false;
            }
        }

        /// <summary>
        /// Looks up the translated row afresh from the selected item and the translated-locale
        /// combo, rather than reusing tlTextsRowInClassifiedTextEditor. Returns null when the
        /// selection is not exactly one item.
        /// </summary>
        private TlTextsRow GetTranslatedTlTextsRow()
        {
            if (listViewClassifiedTexts.SelectedItems.Count == 1)
            {
                string nativeText = listViewClassifiedTexts.SelectedItems[0].Text;
                ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(nativeText);
                TlSemsRow tlSemsRow = classifiedTextsRow.TlSemsRow;
                TlTextsRow tlTextsRow = TlxPackageHelper.GetTlText(tlSemsRow, new string[] { comboBoxTranslatedLocale.Text });
                return tlTextsRow;
            }
            return null;
        }

        private void listViewClassifiedTexts_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;
            FillClassifiedTextDetails();
            if (listViewClassifiedTexts.SelectedIndices.Count > 0)
            {
                listViewClassifiedTexts.EnsureVisible(listViewClassifiedTexts.SelectedIndices[0]);
            }
        }

        private void comboBoxSourceLocale_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;
            FillClassifiedTextDetails();
        }

        private void comboBoxTranslatedLocale_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;
            FillClassifiedTextDetails();
        }

        private void textBoxTranslatedText_TextChanged(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;
            if (!bFillingClassifiedTextDetails)
            {
                TlTextsRow tlTextsRow = tlTextsRowInClassifiedTextEditor;
                if (tlTextsRow != null)
                {
                    tlTextsRow.Text = textBoxTranslatedText.Text;
                    // Relies on exactly one selected item. tlTextsRowInClassifiedTextEditor is
                    // non-null only when FillClassifiedTextDetails found a single selection.
                    string nativeText = listViewClassifiedTexts.SelectedItems[0].Text;
                    ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(nativeText);
                    // Refreshes only the selected item's cells, so that the locale column shows
                    // the new text as it is typed.
                    UpdateClassifiedTextListViewItem(classifiedTextsRow, listViewClassifiedTexts.SelectedItems[0]);
                    LocalServices.Instance.InvalidateTlxPackage();
                }
            }
        }

        private void textBoxTranslatedComment_TextChanged(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;
            if (!bFillingClassifiedTextDetails)
            {
                TlTextsRow tlTextsRow = tlTextsRowInClassifiedTextEditor;
                if (tlTextsRow != null)
                {
                    tlTextsRow.Comment = textBoxTranslatedComment.Text;
                    LocalServices.Instance.InvalidateTlxPackage();
                }
            }
        }

        private void comboBoxTranslatedTextStatus_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.DesignMode)
                return;
            if (!bFillingClassifiedTextDetails)
            {
                TlTextsRow tlTextsRow = GetTranslatedTlTextsRow();
                if (tlTextsRow != null)
                {
                    // The combo index is stored as the status value, in the same order that is
                    // used when filling.
                    tlTextsRow.Status = (short)comboBoxTranslatedTextStatus.SelectedIndex;
                    LocalServices.Instance.InvalidateTlxPackage();
                }
            }
        }

        private void listViewClassifiedTexts_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.DesignMode)
                return;
            if (e.KeyCode == Keys.Delete)
            {
                DeleteClassifiedTexts();
            }
        }

        private void listViewClassifiedTexts_ItemActivate(object sender, System.EventArgs e)
        {
            // Activating an item moves the focus to the translation, so the user can type right
            // away.
            textBoxTranslatedText.Focus();
        }

        private void textBoxTranslatedText_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (this.DesignMode)
                return;
            if (e.KeyChar == '\r')
            {
                // Enter moves on to the comment instead of inserting a line break. Handled
                // suppresses the character.
                textBoxTranslatedComment.Focus();
                e.Handled = true;
            }
        }

        private void textBoxTranslatedComment_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (this.DesignMode)
                return;
            if (e.KeyChar == '\r')
            {
                // Enter in the comment marks a non-empty translation as Translated. Setting the
                // combo raises its SelectedIndexChanged handler, which stores the status in the
                // row.
                if (textBoxTranslatedText.Text != "")
                {
                    comboBoxTranslatedTextStatus.SelectedIndex = (int)TlTextStatus.Translated;
                }
                if (listViewClassifiedTexts.SelectedItems.Count == 1)
                {
                    int indexOfSelectedItem = listViewClassifiedTexts.SelectedItems[0].Index + 1;
                    // Moves the selection to the next item. On the last item the selection stays
                    // where it is.
                    if (indexOfSelectedItem < listViewClassifiedTexts.Items.Count)
                    {
                        listViewClassifiedTexts.Items[indexOfSelectedItem - 1].Selected = false;
                        listViewClassifiedTexts.Items[indexOfSelectedItem].Selected = true;
                    }
                }
                listViewClassifiedTexts.Focus();
                e.Handled = true;
            }
        }

        private void listViewClassifiedTexts_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            // The column is stored first. If the by-column mode is not yet active, checking its
            // radio button raises CheckedChanged, and that handler does the sorting.
            nColumnToSort = e.Column;
            if (radioButtonSortByColumn.Checked)
            {
                SortListView();
            }
            else
            {
                radioButtonSortByColumn.Checked = true;
            }
        }

        private void SortListView()
        {
            if (this.DesignMode)
                return;
            // The first selected item is remembered so it can be reselected and scrolled into view
            // after the items are re-added.
            ListViewItem selectedItem = (listViewClassifiedTexts.SelectedItems.Count > 0) ? listViewClassifiedTexts.SelectedItems[0] : null;

            string[] sortKeys = new string[listViewClassifiedTexts.Items.Count];
            ListViewItem[] items = new ListViewItem[sortKeys.Length];
            listViewClassifiedTexts.Items.CopyTo(items, 0);

            for (int i = 0; i < sortKeys.Length; i++)
            {
                if (SortMethod == enSortMethod.ByColumn)
                {
                    sortKeys[i] = items[i].SubItems[nColumnToSort].Text;
                }
                else if (SortMethod == enSortMethod.ByCategory)
                {
                    NameValueList nameValueList = new NameValueList(items[i].SubItems[2].Text);
                    // Sorts by the "Category" attribute parsed from the attributes column
                    // (sub-item 2).
                    sortKeys[i] = nameValueList["Category"];
                }
                else // enSortMethod.LikeInTlx
                {
                    // The key is the position of the item's classified text in the
                    // ClassifiedTexts table, zero-padded so that sorting the keys as strings
                    // gives the package order.
                    ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(items[i].Text);
                    sortKeys[i] = LocalServices.Instance.TlxTranslator.TlxPackage.ClassifiedTexts.Rows.IndexOf(classifiedTextsRow).ToString("D10");
                }
            }

            // Sorts the keys and reorders the items array in step with them.
            Array.Sort(sortKeys, items);

            listViewClassifiedTexts.BeginUpdate();

            // The list is refilled inside BeginUpdate/EndUpdate, so that it repaints only once.
            listViewClassifiedTexts.Items.Clear();
            listViewClassifiedTexts.Items.AddRange(items);
            if (selectedItem != null)
            {
                selectedItem.Selected = true;
                selectedItem.EnsureVisible();
            }

            listViewClassifiedTexts.EndUpdate();
        }

        private void menuItemDeleteCassifiedTexts_Click(object sender, System.EventArgs e)
        {
            DeleteClassifiedTexts();
        }

        void NameValueList_ValueChanged(object sender, System.EventArgs e)
        {
            // if someone types a name by hand, update the values in the table
            if (!bFillingClassifiedTextDetails)
            {
                TlTextsRow tlTextsRow = tlTextsRowInClassifiedTextEditor;
                if (tlTextsRow != null)
                {
                    string nativeText = listViewClassifiedTexts.SelectedItems[0].Text;
                    ClassifiedTextsRow classifiedTextsRow = LocalServices.Instance.GetClassifiedTextsRowFromNative(nativeText);
                    // Writes the edited attribute list back as its string form. The sem UID is
                    // then recomputed from the project ID and the native text, and the item's
                    // displayed cells are refreshed.
                    classifiedTextsRow.TlSemsRow.Attributes = nvgAttributes.NameValueList.ToString();
                    classifiedTextsRow.TlSemsRow.UID = TlxPackageHelper.CreateTlSemUID(classifiedTextsRow.TlProjectRow.ProjectID, classifiedTextsRow.TlSemsRow.Native);
                    UpdateClassifiedTextListViewItem(classifiedTextsRow, listViewClassifiedTexts.SelectedItems[0]);
                    LocalServices.Instance.InvalidateTlxPackage();
                }
            }
        }

        private void contextMenuNvgAttributes_Popup(object sender, System.EventArgs e)
        {
            // Delete is offered only when a property entry is selected in the grid, not a category
            // or other grid item.
            menuItemDelete.Enabled = (nvgAttributes.PropertyGrid.SelectedGridItem.GridItemType == GridItemType.Property);

            MenuItem[] menuItems = WinFormUtils.GetAllMenuItems(menuItemInsert);
            foreach (MenuItem menuItem in menuItems)
            {
                if (menuItem.MenuItems.Count == 0)
                {
                    // ein einzelner Menüpunkt als Blatt
                    menuItem.Enabled = (nvgAttributes.NameValueList[menuItem.Text] == null);
                }
            }
        }

        private void menuItemDelete_Click(object sender, System.EventArgs e)
        {
            if (nvgAttributes.PropertyGrid.SelectedGridItem != null)
            {
                // The grid item's label is used as the attribute name to remove.
                nvgAttributes.NameValueList.Remove(nvgAttributes.PropertyGrid.SelectedGridItem.Label);
            }
        }

        private void menuItemInsert_Click(object sender, System.EventArgs e)
        {
            MenuItem menuItem = (MenuItem)sender;
            // Adds the attribute named by the menu text with an empty value. The list's
            // ValueChanged event then updates the package.
            nvgAttributes.NameValueList[menuItem.Text] = "";
        }

        private void nvgAttributes_ValueChangedByUser(object sender, System.EventArgs e)
        {
        }

        private void radioButtonSortLikeInTlxPackage_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonSortLikeInTlxPackage.Checked)
            {
                SortMethod = enSortMethod.LikeInTlx;
                SortListView();
            }
        }


        private void radioButtonSortByColumn_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonSortByColumn.Checked)
            {
                SortMethod = enSortMethod.ByColumn;
                SortListView();
            }
        }

        private void radioButtonSortByCategorie_CheckedChanged(object sender, System.EventArgs e)
        {
            if (radioButtonSortByCategorie.Checked)
            {
                SortMethod = enSortMethod.ByCategory;
                SortListView();
            }
        }

        private void textBoxSearch_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Enter in the search box runs the same search as the button.
                buttonSearch.PerformClick();
            }
        }

        private void buttonSearch_Click(object sender, System.EventArgs e)
        {
            // The search starts just after the first selected item and wraps to the top. With no
            // selection, or when the last item is selected, it starts at index 0.
            int i = 0;
            if(listViewClassifiedTexts.SelectedIndices.Count > 0)
            {
                i = listViewClassifiedTexts.SelectedIndices[0] + 1;
            }
            if (i >= listViewClassifiedTexts.Items.Count)
                i = 0;
            int iStart = i;
            string sSearchText = textBoxSearch.Text;
            // An empty search text or an empty list does nothing. Without this check the loop
            // would index into an empty list.
            if (sSearchText != "" && listViewClassifiedTexts.Items.Count > 0)
            {
                bool bFound = false;
                ListViewItem listViewItem;
                do
                {
                    listViewItem = listViewClassifiedTexts.Items[i];
                    bFound = false;
                    foreach (ListViewItem.ListViewSubItem lvSubItem in listViewItem.SubItems)
                    {
                        // Matches a case-insensitive substring in any cell of the item, including
                        // the locale columns.
                        if (lvSubItem.Text.IndexOf(sSearchText, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            bFound = true;
                            break;
                        }
                    }
                    
                    if (bFound)
                        break;

                    i++;
                    if (i >= listViewClassifiedTexts.Items.Count)
                        i = 0;

                } while (i != iStart);

                if (bFound)
                {
                    // The earlier selection is cleared, so that only the match stays selected.
                    foreach (ListViewItem item in listViewClassifiedTexts.SelectedItems)
                    {
                        listViewItem = (ListViewItem)item;
                        listViewItem.Selected = false;
                    }
                    listViewClassifiedTexts.Items[i].Selected = true;
                    listViewClassifiedTexts.Items[i].EnsureVisible();
                }
                else
                {
                    MessageBox.Show(this.ParentForm, "Text '" + sSearchText + "' nicht gefunden.", "TlxEdit");
                }
            }

        }
    }

}
