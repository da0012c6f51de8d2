/*
 * A touch-screen numeric keypad control that edits one field of a PmEdit through its own text box,
 * not the field itself. ActivateFor finds the PmEdit and its selected field, reads MinValue,
 * MaxValue, Format, Label and Description from the node data item, enables the limit and step
 * buttons to match, and copies the field text in. The digit, sign, backspace, clear, limit and
 * step buttons change only the local text box. Enter writes that text back and calls NavEnter;
 * Escape calls NavEscape. Both then go through OnFinished, which raises Finished, sends the
 * control to the back and clears Active.
 */
using System;
using de.dordato.util;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using de.dordato.interfaces;
using de.dordato.winforms;
using de.dordato.pm.core;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// The PmNumericTouchKeyboard class implements a touch panel keyboard to insert numeric values in EditFields.
	/// </summary>
	[ToolboxItem(false)]
	public class PmNumericTouchKeyboard : System.Windows.Forms.UserControl, NonTranslatable, ITouchInput
	{
		private FlexPanel flexPanelMain;
		private FlexPanel flexPanelRow4;
		private FlexPanel flexPanelRow3;
		private FlexPanel flexPanelRow2;
		private FlexPanel flexPanelRow1;
		private FlexPanel flexPanelTop;
		private Panel buttonRow1Col02;
		// fixed width panels
		private Panel buttonRow1Col01;
		private Button buttonBackspace;
		// fixed width panels
		private Panel buttonRow2Col04;
		// fixed width panels
		private Panel buttonRow2Col01;
		// Label that shows a description of what to enter
		private Label labelDescription;
		private FlexPanel flexPanelEdit;
		private TextBox textBoxEditField;
		private Label labelEditField;
		/// <summary>
		/// Set by ActivateFor and null until then; the step and limit handlers dereference it
		/// inside try blocks, so before activation they fall back or do nothing.
		/// </summary>
		private PmEdit pmEdit = null;
		private System.Windows.Forms.TextBoxBase editField = null;
		private System.Windows.Forms.Panel buttonShiftLeft;
		private System.Windows.Forms.Panel buttonShiftLock;
		private System.Windows.Forms.Button buttonEscape;
		private System.Windows.Forms.Panel buttonRow3Col03;
		private System.Windows.Forms.Panel buttonRow4Col03;
		private System.Windows.Forms.Panel buttonRow2Col07;
		private System.Windows.Forms.Panel buttonRow3Col07;
		private System.Windows.Forms.Panel buttonRow4Col07;
		private System.Windows.Forms.Button buttonEnter;

        private System.Windows.Forms.ImageList imageListDescription;

		private System.Windows.Forms.Button buttonD7;
		private System.Windows.Forms.Button buttonD8;
		private System.Windows.Forms.Button buttonD9;
		private System.Windows.Forms.Button buttonD4;
		private System.Windows.Forms.Button buttonD5;
		private System.Windows.Forms.Button buttonD6;
		private System.Windows.Forms.Button buttonD1;
		private System.Windows.Forms.Button buttonD2;
		private System.Windows.Forms.Button buttonD3;
		private System.Windows.Forms.Button buttonD0;
		private System.Windows.Forms.Button buttonAdd;
		private System.Windows.Forms.Button buttonSub;
		private System.Windows.Forms.Panel buttonRow1Col07;
		private System.Windows.Forms.Button buttonMul;
		private System.Windows.Forms.Button buttonDiv;
		private System.Windows.Forms.Button buttonSign;
		private System.Windows.Forms.Button buttonDelim;
		private System.Windows.Forms.Button buttonLeftParan;
		private System.Windows.Forms.Button buttonRightParan;
		private System.Windows.Forms.Button buttonCalcResult;
		private System.Windows.Forms.Button buttonClear;
		private System.Windows.Forms.Button buttonMinValue;
		private System.Windows.Forms.Button buttonMaxValue;
		private System.Windows.Forms.Button buttonFastBack;
		private System.Windows.Forms.Button buttonFastForward;
		private System.Windows.Forms.Button buttonStepBack;
		private System.Windows.Forms.Button buttonStepForward;

        private System.ComponentModel.IContainer components;

		/// <summary>
		/// NaN means there is no limit: the matching button is disabled and changeValue skips the
		/// clamp.
		/// </summary>
		private float fMinValue = float.NaN;
		private float fMaxValue = float.NaN;
		/// <summary>
		/// Derived in ActivateFor from the format precision; for example, "%.2" gives a step of
		/// about 0.01 and a big step of about 0.1.
		/// </summary>
		private float fStep = float.NaN;
		private float fBigStep = float.NaN;

		string _Locale = "en";
		bool _Active = false;
		
		/// <summary>
		/// True only while ActivateFor runs, and cleared in its finally block; ITouchInput exposes
		/// it so other code can tell an activation is in progress.
		/// </summary>
		bool _IsActivatingTouchInput = false;
		
		/// <summary>
		/// True only while OnFinished raises Finished and sends the control to the back.
		/// </summary>
		bool _IsDeActivatingTouchInput = false;

		TranslateService _TranslateService = null;

		/// <summary>
		/// Creates the TouchKeyboard.
		/// </summary>
		public PmNumericTouchKeyboard()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds a top area holding the field label, the edit box and the description, and four
		/// button rows whose column widths come from percentage HorizontalConstraints. The Panels
		/// are empty spacers between button groups. The operator, parenthesis and "=" buttons start
		/// disabled and this class never enables them; the limit and step buttons start disabled
		/// until ActivateFor turns them on.
		/// </summary>
		private void InitializeComponent()
		{
            components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PmNumericTouchKeyboard));
            this.flexPanelMain = new FlexPanel();
            this.flexPanelTop = new FlexPanel();
            this.flexPanelEdit = new FlexPanel();
            this.labelEditField = new System.Windows.Forms.Label();
            this.textBoxEditField = new System.Windows.Forms.TextBox();
            this.labelDescription = new System.Windows.Forms.Label();
            this.flexPanelRow1 = new FlexPanel();
            this.buttonRow1Col01 = new System.Windows.Forms.Panel();
            this.buttonEscape = new System.Windows.Forms.Button();
            this.buttonRow1Col02 = new System.Windows.Forms.Panel();
            this.buttonD7 = new System.Windows.Forms.Button();
            this.buttonD8 = new System.Windows.Forms.Button();
            this.buttonD9 = new System.Windows.Forms.Button();
            this.buttonRow1Col07 = new System.Windows.Forms.Panel();
            this.buttonClear = new System.Windows.Forms.Button();
            this.buttonBackspace = new System.Windows.Forms.Button();
            this.flexPanelRow2 = new FlexPanel();
            this.buttonRow2Col01 = new System.Windows.Forms.Panel();
            this.buttonMinValue = new System.Windows.Forms.Button();
            this.buttonMaxValue = new System.Windows.Forms.Button();
            this.buttonRow2Col04 = new System.Windows.Forms.Panel();
            this.buttonD4 = new System.Windows.Forms.Button();
            this.buttonD5 = new System.Windows.Forms.Button();
            this.buttonD6 = new System.Windows.Forms.Button();
            this.buttonRow2Col07 = new System.Windows.Forms.Panel();
            this.buttonAdd = new System.Windows.Forms.Button();
            this.buttonMul = new System.Windows.Forms.Button();
            this.buttonLeftParan = new System.Windows.Forms.Button();
            this.flexPanelRow3 = new FlexPanel();
            this.buttonShiftLock = new System.Windows.Forms.Panel();
            this.buttonFastBack = new System.Windows.Forms.Button();
            this.buttonFastForward = new System.Windows.Forms.Button();
            this.buttonRow3Col03 = new System.Windows.Forms.Panel();
            this.buttonD1 = new System.Windows.Forms.Button();
            this.buttonD2 = new System.Windows.Forms.Button();
            this.buttonD3 = new System.Windows.Forms.Button();
            this.buttonRow3Col07 = new System.Windows.Forms.Panel();
            this.buttonSub = new System.Windows.Forms.Button();
            this.buttonDiv = new System.Windows.Forms.Button();
            this.buttonRightParan = new System.Windows.Forms.Button();
            this.flexPanelRow4 = new FlexPanel();
            this.buttonShiftLeft = new System.Windows.Forms.Panel();
            this.buttonStepBack = new System.Windows.Forms.Button();
            this.buttonStepForward = new System.Windows.Forms.Button();
            this.buttonRow4Col03 = new System.Windows.Forms.Panel();
            this.buttonD0 = new System.Windows.Forms.Button();
            this.buttonSign = new System.Windows.Forms.Button();
            this.buttonDelim = new System.Windows.Forms.Button();
            this.buttonRow4Col07 = new System.Windows.Forms.Panel();
            this.buttonCalcResult = new System.Windows.Forms.Button();
            this.buttonEnter = new System.Windows.Forms.Button();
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
            this.flexPanelMain.HorizontalConstraints = "";
            this.flexPanelMain.Location = new System.Drawing.Point(8, 8);
            this.flexPanelMain.Name = "flexPanelMain";
            this.flexPanelMain.RowCount = 5;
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
            this.labelEditField.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.labelEditField.Location = new System.Drawing.Point(0, 0);
            this.labelEditField.Name = "labelEditField";
            this.labelEditField.Size = new System.Drawing.Size(688, 31);
            this.labelEditField.TabIndex = 0;
            this.labelEditField.Text = "labelEditField";
            this.labelEditField.TextAlign = System.Drawing.ContentAlignment.BottomRight;
            // 
            // textBoxEditField
            // 
            this.textBoxEditField.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.textBoxEditField.Location = new System.Drawing.Point(0, 31);
            this.textBoxEditField.Name = "textBoxEditField";
            this.textBoxEditField.Size = new System.Drawing.Size(688, 36);
            this.textBoxEditField.TabIndex = 0;
            this.textBoxEditField.Text = "textBoxEditField";
            this.textBoxEditField.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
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
            this.flexPanelRow1.ColumnCount = 10;
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col01);
            this.flexPanelRow1.Controls.Add(this.buttonEscape);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col02);
            this.flexPanelRow1.Controls.Add(this.buttonD7);
            this.flexPanelRow1.Controls.Add(this.buttonD8);
            this.flexPanelRow1.Controls.Add(this.buttonD9);
            this.flexPanelRow1.Controls.Add(this.buttonRow1Col07);
            this.flexPanelRow1.Controls.Add(this.buttonClear);
            this.flexPanelRow1.Controls.Add(this.buttonBackspace);
            this.flexPanelRow1.HorizontalConstraints = "5%;20%;5%;10%;10%;10%;5%;15%;15%;";
            this.flexPanelRow1.Location = new System.Drawing.Point(0, 127);
            this.flexPanelRow1.Name = "flexPanelRow1";
            this.flexPanelRow1.RowCount = 1;
            this.flexPanelRow1.Size = new System.Drawing.Size(688, 74);
            this.flexPanelRow1.Spacing = 0;
            this.flexPanelRow1.TabIndex = 4;
            this.flexPanelRow1.VerticalConstraints = "";
            // 
            // buttonRow1Col01
            // 
            this.buttonRow1Col01.Enabled = false;
            this.buttonRow1Col01.Location = new System.Drawing.Point(2, 2);
            this.buttonRow1Col01.Name = "buttonRow1Col01";
            this.buttonRow1Col01.Size = new System.Drawing.Size(34, 70);
            this.buttonRow1Col01.TabIndex = 14;
            // 
            // buttonEscape
            // 
            this.buttonEscape.Image = ((System.Drawing.Image)(resources.GetObject("buttonEscape.Image")));
            this.buttonEscape.Location = new System.Drawing.Point(36, 2);
            this.buttonEscape.Name = "buttonEscape";
            this.buttonEscape.Size = new System.Drawing.Size(136, 70);
            this.buttonEscape.TabIndex = 15;
            this.buttonEscape.TabStop = false;
            this.buttonEscape.Click += new System.EventHandler(this.buttonEscape_Click);
            // 
            // buttonRow1Col02
            // 
            this.buttonRow1Col02.Enabled = false;
            this.buttonRow1Col02.Location = new System.Drawing.Point(172, 2);
            this.buttonRow1Col02.Name = "buttonRow1Col02";
            this.buttonRow1Col02.Size = new System.Drawing.Size(34, 70);
            this.buttonRow1Col02.TabIndex = 13;
            // 
            // buttonD7
            // 
            this.buttonD7.Location = new System.Drawing.Point(206, 2);
            this.buttonD7.Name = "buttonD7";
            this.buttonD7.Size = new System.Drawing.Size(68, 70);
            this.buttonD7.TabIndex = 11;
            this.buttonD7.TabStop = false;
            this.buttonD7.Text = "7";
            this.buttonD7.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonD8
            // 
            this.buttonD8.Location = new System.Drawing.Point(274, 2);
            this.buttonD8.Name = "buttonD8";
            this.buttonD8.Size = new System.Drawing.Size(68, 70);
            this.buttonD8.TabIndex = 10;
            this.buttonD8.TabStop = false;
            this.buttonD8.Text = "8";
            this.buttonD8.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonD9
            // 
            this.buttonD9.Location = new System.Drawing.Point(342, 2);
            this.buttonD9.Name = "buttonD9";
            this.buttonD9.Size = new System.Drawing.Size(68, 70);
            this.buttonD9.TabIndex = 9;
            this.buttonD9.TabStop = false;
            this.buttonD9.Text = "9";
            this.buttonD9.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow1Col07
            // 
            this.buttonRow1Col07.Location = new System.Drawing.Point(410, 2);
            this.buttonRow1Col07.Name = "buttonRow1Col07";
            this.buttonRow1Col07.Size = new System.Drawing.Size(34, 70);
            this.buttonRow1Col07.TabIndex = 8;
            // 
            // buttonClear
            // 
            this.buttonClear.Location = new System.Drawing.Point(444, 2);
            this.buttonClear.Name = "buttonClear";
            this.buttonClear.Size = new System.Drawing.Size(102, 70);
            this.buttonClear.TabIndex = 7;
            this.buttonClear.TabStop = false;
            this.buttonClear.Text = "CLR";
            this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
            // 
            // buttonBackspace
            // 
            this.buttonBackspace.Image = ((System.Drawing.Image)(resources.GetObject("buttonBackspace.Image")));
            this.buttonBackspace.Location = new System.Drawing.Point(546, 2);
            this.buttonBackspace.Name = "buttonBackspace";
            this.buttonBackspace.Size = new System.Drawing.Size(102, 70);
            this.buttonBackspace.TabIndex = 1;
            this.buttonBackspace.TabStop = false;
            this.buttonBackspace.Click += new System.EventHandler(this.buttonBackspace_Click);
            // 
            // flexPanelRow2
            // 
            this.flexPanelRow2.BorderWidth = 2;
            this.flexPanelRow2.ColumnCount = 11;
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col01);
            this.flexPanelRow2.Controls.Add(this.buttonMinValue);
            this.flexPanelRow2.Controls.Add(this.buttonMaxValue);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col04);
            this.flexPanelRow2.Controls.Add(this.buttonD4);
            this.flexPanelRow2.Controls.Add(this.buttonD5);
            this.flexPanelRow2.Controls.Add(this.buttonD6);
            this.flexPanelRow2.Controls.Add(this.buttonRow2Col07);
            this.flexPanelRow2.Controls.Add(this.buttonAdd);
            this.flexPanelRow2.Controls.Add(this.buttonMul);
            this.flexPanelRow2.Controls.Add(this.buttonLeftParan);
            this.flexPanelRow2.HorizontalConstraints = "5%;10%;10%;5%;10%;10%;10%;5%;10%;10%;10%";
            this.flexPanelRow2.Location = new System.Drawing.Point(0, 201);
            this.flexPanelRow2.Name = "flexPanelRow2";
            this.flexPanelRow2.RowCount = 1;
            this.flexPanelRow2.Size = new System.Drawing.Size(688, 74);
            this.flexPanelRow2.Spacing = 0;
            this.flexPanelRow2.TabIndex = 3;
            this.flexPanelRow2.VerticalConstraints = "";
            // 
            // buttonRow2Col01
            // 
            this.buttonRow2Col01.Enabled = false;
            this.buttonRow2Col01.Location = new System.Drawing.Point(2, 2);
            this.buttonRow2Col01.Name = "buttonRow2Col01";
            this.buttonRow2Col01.Size = new System.Drawing.Size(34, 70);
            this.buttonRow2Col01.TabIndex = 25;
            // 
            // buttonMinValue
            // 
            this.buttonMinValue.Enabled = false;
            this.buttonMinValue.Location = new System.Drawing.Point(36, 2);
            this.buttonMinValue.Name = "buttonMinValue";
            this.buttonMinValue.Size = new System.Drawing.Size(68, 70);
            this.buttonMinValue.TabIndex = 24;
            this.buttonMinValue.TabStop = false;
            this.buttonMinValue.Text = "|<";
            this.buttonMinValue.Click += new System.EventHandler(this.buttonMinValue_Click);
            // 
            // buttonMaxValue
            // 
            this.buttonMaxValue.Enabled = false;
            this.buttonMaxValue.Location = new System.Drawing.Point(104, 2);
            this.buttonMaxValue.Name = "buttonMaxValue";
            this.buttonMaxValue.Size = new System.Drawing.Size(68, 70);
            this.buttonMaxValue.TabIndex = 23;
            this.buttonMaxValue.TabStop = false;
            this.buttonMaxValue.Text = ">|";
            this.buttonMaxValue.Click += new System.EventHandler(this.buttonMaxValue_Click);
            // 
            // buttonRow2Col04
            // 
            this.buttonRow2Col04.Enabled = false;
            this.buttonRow2Col04.Location = new System.Drawing.Point(172, 2);
            this.buttonRow2Col04.Name = "buttonRow2Col04";
            this.buttonRow2Col04.Size = new System.Drawing.Size(34, 70);
            this.buttonRow2Col04.TabIndex = 22;
            // 
            // buttonD4
            // 
            this.buttonD4.Location = new System.Drawing.Point(206, 2);
            this.buttonD4.Name = "buttonD4";
            this.buttonD4.Size = new System.Drawing.Size(68, 70);
            this.buttonD4.TabIndex = 21;
            this.buttonD4.TabStop = false;
            this.buttonD4.Text = "4";
            this.buttonD4.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonD5
            // 
            this.buttonD5.Location = new System.Drawing.Point(274, 2);
            this.buttonD5.Name = "buttonD5";
            this.buttonD5.Size = new System.Drawing.Size(68, 70);
            this.buttonD5.TabIndex = 20;
            this.buttonD5.TabStop = false;
            this.buttonD5.Text = "5";
            this.buttonD5.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonD6
            // 
            this.buttonD6.Location = new System.Drawing.Point(342, 2);
            this.buttonD6.Name = "buttonD6";
            this.buttonD6.Size = new System.Drawing.Size(68, 70);
            this.buttonD6.TabIndex = 19;
            this.buttonD6.TabStop = false;
            this.buttonD6.Text = "6";
            this.buttonD6.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow2Col07
            // 
            this.buttonRow2Col07.Location = new System.Drawing.Point(410, 2);
            this.buttonRow2Col07.Name = "buttonRow2Col07";
            this.buttonRow2Col07.Size = new System.Drawing.Size(34, 70);
            this.buttonRow2Col07.TabIndex = 26;
            // 
            // buttonAdd
            // 
            this.buttonAdd.Enabled = false;
            this.buttonAdd.Location = new System.Drawing.Point(444, 2);
            this.buttonAdd.Name = "buttonAdd";
            this.buttonAdd.Size = new System.Drawing.Size(68, 70);
            this.buttonAdd.TabIndex = 18;
            this.buttonAdd.TabStop = false;
            this.buttonAdd.Text = "+";
            this.buttonAdd.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonMul
            // 
            this.buttonMul.Enabled = false;
            this.buttonMul.Location = new System.Drawing.Point(512, 2);
            this.buttonMul.Name = "buttonMul";
            this.buttonMul.Size = new System.Drawing.Size(68, 70);
            this.buttonMul.TabIndex = 17;
            this.buttonMul.TabStop = false;
            this.buttonMul.Text = "*";
            this.buttonMul.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonLeftParan
            // 
            this.buttonLeftParan.Enabled = false;
            this.buttonLeftParan.Location = new System.Drawing.Point(580, 2);
            this.buttonLeftParan.Name = "buttonLeftParan";
            this.buttonLeftParan.Size = new System.Drawing.Size(68, 70);
            this.buttonLeftParan.TabIndex = 16;
            this.buttonLeftParan.TabStop = false;
            this.buttonLeftParan.Text = "(";
            this.buttonLeftParan.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // flexPanelRow3
            // 
            this.flexPanelRow3.BorderWidth = 2;
            this.flexPanelRow3.ColumnCount = 11;
            this.flexPanelRow3.Controls.Add(this.buttonShiftLock);
            this.flexPanelRow3.Controls.Add(this.buttonFastBack);
            this.flexPanelRow3.Controls.Add(this.buttonFastForward);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col03);
            this.flexPanelRow3.Controls.Add(this.buttonD1);
            this.flexPanelRow3.Controls.Add(this.buttonD2);
            this.flexPanelRow3.Controls.Add(this.buttonD3);
            this.flexPanelRow3.Controls.Add(this.buttonRow3Col07);
            this.flexPanelRow3.Controls.Add(this.buttonSub);
            this.flexPanelRow3.Controls.Add(this.buttonDiv);
            this.flexPanelRow3.Controls.Add(this.buttonRightParan);
            this.flexPanelRow3.HorizontalConstraints = "5%;10%;10%;5%;10%;10%;10%;5%;10%;10%;10%";
            this.flexPanelRow3.Location = new System.Drawing.Point(0, 275);
            this.flexPanelRow3.Name = "flexPanelRow3";
            this.flexPanelRow3.RowCount = 1;
            this.flexPanelRow3.Size = new System.Drawing.Size(688, 74);
            this.flexPanelRow3.Spacing = 0;
            this.flexPanelRow3.TabIndex = 2;
            this.flexPanelRow3.VerticalConstraints = "";
            // 
            // buttonShiftLock
            // 
            this.buttonShiftLock.Enabled = false;
            this.buttonShiftLock.Location = new System.Drawing.Point(2, 2);
            this.buttonShiftLock.Name = "buttonShiftLock";
            this.buttonShiftLock.Size = new System.Drawing.Size(34, 70);
            this.buttonShiftLock.TabIndex = 40;
            // 
            // buttonFastBack
            // 
            this.buttonFastBack.Enabled = false;
            this.buttonFastBack.Location = new System.Drawing.Point(36, 2);
            this.buttonFastBack.Name = "buttonFastBack";
            this.buttonFastBack.Size = new System.Drawing.Size(68, 70);
            this.buttonFastBack.TabIndex = 39;
            this.buttonFastBack.Text = "<<";
            this.buttonFastBack.Click += new System.EventHandler(this.buttonFastBack_Click);
            // 
            // buttonFastForward
            // 
            this.buttonFastForward.Enabled = false;
            this.buttonFastForward.Location = new System.Drawing.Point(104, 2);
            this.buttonFastForward.Name = "buttonFastForward";
            this.buttonFastForward.Size = new System.Drawing.Size(68, 70);
            this.buttonFastForward.TabIndex = 38;
            this.buttonFastForward.Text = ">>";
            this.buttonFastForward.Click += new System.EventHandler(this.buttonFastForward_Click);
            // 
            // buttonRow3Col03
            // 
            this.buttonRow3Col03.Enabled = false;
            this.buttonRow3Col03.Location = new System.Drawing.Point(172, 2);
            this.buttonRow3Col03.Name = "buttonRow3Col03";
            this.buttonRow3Col03.Size = new System.Drawing.Size(34, 70);
            this.buttonRow3Col03.TabIndex = 37;
            // 
            // buttonD1
            // 
            this.buttonD1.Location = new System.Drawing.Point(206, 2);
            this.buttonD1.Name = "buttonD1";
            this.buttonD1.Size = new System.Drawing.Size(68, 70);
            this.buttonD1.TabIndex = 36;
            this.buttonD1.Text = "1";
            this.buttonD1.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonD2
            // 
            this.buttonD2.Location = new System.Drawing.Point(274, 2);
            this.buttonD2.Name = "buttonD2";
            this.buttonD2.Size = new System.Drawing.Size(68, 70);
            this.buttonD2.TabIndex = 35;
            this.buttonD2.Text = "2";
            this.buttonD2.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonD3
            // 
            this.buttonD3.Location = new System.Drawing.Point(342, 2);
            this.buttonD3.Name = "buttonD3";
            this.buttonD3.Size = new System.Drawing.Size(68, 70);
            this.buttonD3.TabIndex = 34;
            this.buttonD3.Text = "3";
            this.buttonD3.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow3Col07
            // 
            this.buttonRow3Col07.Location = new System.Drawing.Point(410, 2);
            this.buttonRow3Col07.Name = "buttonRow3Col07";
            this.buttonRow3Col07.Size = new System.Drawing.Size(34, 70);
            this.buttonRow3Col07.TabIndex = 41;
            // 
            // buttonSub
            // 
            this.buttonSub.Enabled = false;
            this.buttonSub.Location = new System.Drawing.Point(444, 2);
            this.buttonSub.Name = "buttonSub";
            this.buttonSub.Size = new System.Drawing.Size(68, 70);
            this.buttonSub.TabIndex = 33;
            this.buttonSub.Text = "-";
            this.buttonSub.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonDiv
            // 
            this.buttonDiv.Enabled = false;
            this.buttonDiv.Location = new System.Drawing.Point(512, 2);
            this.buttonDiv.Name = "buttonDiv";
            this.buttonDiv.Size = new System.Drawing.Size(68, 70);
            this.buttonDiv.TabIndex = 32;
            this.buttonDiv.Text = "/";
            this.buttonDiv.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRightParan
            // 
            this.buttonRightParan.Enabled = false;
            this.buttonRightParan.Location = new System.Drawing.Point(580, 2);
            this.buttonRightParan.Name = "buttonRightParan";
            this.buttonRightParan.Size = new System.Drawing.Size(68, 70);
            this.buttonRightParan.TabIndex = 31;
            this.buttonRightParan.Text = ")";
            this.buttonRightParan.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // flexPanelRow4
            // 
            this.flexPanelRow4.BorderWidth = 2;
            this.flexPanelRow4.ColumnCount = 10;
            this.flexPanelRow4.Controls.Add(this.buttonShiftLeft);
            this.flexPanelRow4.Controls.Add(this.buttonStepBack);
            this.flexPanelRow4.Controls.Add(this.buttonStepForward);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col03);
            this.flexPanelRow4.Controls.Add(this.buttonD0);
            this.flexPanelRow4.Controls.Add(this.buttonSign);
            this.flexPanelRow4.Controls.Add(this.buttonDelim);
            this.flexPanelRow4.Controls.Add(this.buttonRow4Col07);
            this.flexPanelRow4.Controls.Add(this.buttonCalcResult);
            this.flexPanelRow4.Controls.Add(this.buttonEnter);
            this.flexPanelRow4.HorizontalConstraints = "5%;10%;10%;5%;10%;10%;10%;5%;10%;20%";
            this.flexPanelRow4.Location = new System.Drawing.Point(0, 349);
            this.flexPanelRow4.Name = "flexPanelRow4";
            this.flexPanelRow4.RowCount = 1;
            this.flexPanelRow4.Size = new System.Drawing.Size(688, 74);
            this.flexPanelRow4.Spacing = 0;
            this.flexPanelRow4.TabIndex = 1;
            this.flexPanelRow4.VerticalConstraints = "";
            // 
            // buttonShiftLeft
            // 
            this.buttonShiftLeft.Enabled = false;
            this.buttonShiftLeft.Location = new System.Drawing.Point(2, 2);
            this.buttonShiftLeft.Name = "buttonShiftLeft";
            this.buttonShiftLeft.Size = new System.Drawing.Size(34, 70);
            this.buttonShiftLeft.TabIndex = 51;
            // 
            // buttonStepBack
            // 
            this.buttonStepBack.Enabled = false;
            this.buttonStepBack.Location = new System.Drawing.Point(36, 2);
            this.buttonStepBack.Name = "buttonStepBack";
            this.buttonStepBack.Size = new System.Drawing.Size(68, 70);
            this.buttonStepBack.TabIndex = 50;
            this.buttonStepBack.Text = "<";
            this.buttonStepBack.Click += new System.EventHandler(this.buttonStepBack_Click);
            // 
            // buttonStepForward
            // 
            this.buttonStepForward.Enabled = false;
            this.buttonStepForward.Location = new System.Drawing.Point(104, 2);
            this.buttonStepForward.Name = "buttonStepForward";
            this.buttonStepForward.Size = new System.Drawing.Size(68, 70);
            this.buttonStepForward.TabIndex = 49;
            this.buttonStepForward.Text = ">";
            this.buttonStepForward.Click += new System.EventHandler(this.buttonStepForward_Click);
            // 
            // buttonRow4Col03
            // 
            this.buttonRow4Col03.Enabled = false;
            this.buttonRow4Col03.Location = new System.Drawing.Point(172, 2);
            this.buttonRow4Col03.Name = "buttonRow4Col03";
            this.buttonRow4Col03.Size = new System.Drawing.Size(34, 70);
            this.buttonRow4Col03.TabIndex = 48;
            // 
            // buttonD0
            // 
            this.buttonD0.Location = new System.Drawing.Point(206, 2);
            this.buttonD0.Name = "buttonD0";
            this.buttonD0.Size = new System.Drawing.Size(68, 70);
            this.buttonD0.TabIndex = 47;
            this.buttonD0.Text = "0";
            this.buttonD0.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonSign
            // 
            this.buttonSign.Location = new System.Drawing.Point(274, 2);
            this.buttonSign.Name = "buttonSign";
            this.buttonSign.Size = new System.Drawing.Size(68, 70);
            this.buttonSign.TabIndex = 46;
            this.buttonSign.Text = "+/-";
            this.buttonSign.Click += new System.EventHandler(this.buttonSign_Click);
            // 
            // buttonDelim
            // 
            this.buttonDelim.Location = new System.Drawing.Point(342, 2);
            this.buttonDelim.Name = "buttonDelim";
            this.buttonDelim.Size = new System.Drawing.Size(68, 70);
            this.buttonDelim.TabIndex = 45;
            this.buttonDelim.Text = ".";
            this.buttonDelim.Click += new System.EventHandler(this.buttonGeneric_Click);
            // 
            // buttonRow4Col07
            // 
            this.buttonRow4Col07.Location = new System.Drawing.Point(410, 2);
            this.buttonRow4Col07.Name = "buttonRow4Col07";
            this.buttonRow4Col07.Size = new System.Drawing.Size(34, 70);
            this.buttonRow4Col07.TabIndex = 52;
            // 
            // buttonCalcResult
            // 
            this.buttonCalcResult.Enabled = false;
            this.buttonCalcResult.Location = new System.Drawing.Point(444, 2);
            this.buttonCalcResult.Name = "buttonCalcResult";
            this.buttonCalcResult.Size = new System.Drawing.Size(68, 70);
            this.buttonCalcResult.TabIndex = 44;
            this.buttonCalcResult.Text = "=";
            this.buttonCalcResult.Click += new System.EventHandler(this.buttonCalcResult_Click);
            // 
            // buttonEnter
            // 
            this.buttonEnter.Image = ((System.Drawing.Image)(resources.GetObject("buttonEnter.Image")));
            this.buttonEnter.Location = new System.Drawing.Point(512, 2);
            this.buttonEnter.Name = "buttonEnter";
            this.buttonEnter.Size = new System.Drawing.Size(136, 70);
            this.buttonEnter.TabIndex = 40;
            this.buttonEnter.Click += new System.EventHandler(this.buttonEnter_Click);
            // 
            // imageListDescription
            // 
            this.imageListDescription.ImageSize = new System.Drawing.Size(32, 32);
            this.imageListDescription.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // PmNumericTouchKeyboard
            // 
            this.Controls.Add(this.flexPanelMain);
            this.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "PmNumericTouchKeyboard";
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
            this.ResumeLayout(false);

		}

		void RefreshKeys()
		{
		}
		
		/// <summary>
		/// Gets or sets the locale of the keyboard.
		/// </summary>
		public string Locale {
			get {
				return _Locale;
			}
			set {
				// RefreshKeys runs only when the locale actually changes; setting the same value
				// does nothing.
				if (value != _Locale) {
					_Locale = value;
					RefreshKeys();
				}
			}
		}
		/// <summary>
		/// Gets a value indicating whether the keyboard is activated.
		/// </summary>
		public bool Active {
			get {
				return _Active;
			}
		}

		/// <summary>
		/// Activates the keyboard for the given control.
		/// </summary>
		/// <param name="control">
		/// The PmEdit, or an editfield inside a PmEdit, whose value is to be edited.
		/// </param>
		/// <param name="bUsePreferredLocation">
		/// Ignored in this context.
		/// </param>
		/// <param name="ptPreferredLocation">
		/// Ignored in this context.
		/// </param>
		public void ActivateFor(Control control, bool bUsePreferredLocation, Point ptPreferredLocation)
		{
			// The finally block clears the activating flag even when the checks below throw.
			try {
				// set the flag
				_IsActivatingTouchInput = true;

				// get the parent PmEdit from control parameter, as well
				// as the editfield.
				if (control is PmEdit) {
					pmEdit = (PmEdit)control;
					editField = (System.Windows.Forms.TextBoxBase)pmEdit.NavEditField(0);
				} else if (control is TextBoxBase) {
					editField = (TextBoxBase)control;
					Control ctlParent = control.Parent;
					while (ctlParent != null && !(ctlParent is PmEdit)) {
						ctlParent = ctlParent.Parent;
					}
					pmEdit = (PmEdit)ctlParent;
				} else {
					pmEdit = null;
					editField = null;
				}

				// bail out if cell is not writable or not editfield
				if (pmEdit == null || pmEdit.IsComboBox || !pmEdit.NavIsWritable(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset())) {
					throw new ApplicationException("PmNumericTouchKeyboard operates on PmEdit only.");
				}

				// get selected index
				int iSelectedIndex = pmEdit.NavGetSelectedIndex();

				// get the control representing the selected index
				Control controlSelected = pmEdit.NavEditField(iSelectedIndex - pmEdit.NavGetFieldIndexOffset());

				// Copying the PasswordChar keeps a masked field masked inside the keyboard.
				if (controlSelected is TextBox) {
					textBoxEditField.PasswordChar = ((TextBox)controlSelected).PasswordChar;
				}

				// find Min and Max values (only float, since keyboard=numeric)
				try {
					// The property can hold one token per field; getValFromTokenString picks the
					// one for the selected index. An empty property or any conversion failure
					// lands in the catch, which leaves NaN and disables the button.
					string sMin = pmEdit.PmNodeDataItem.GetProperty("MinValue");
					if (sMin == "") {
						throw new ApplicationException();
					}
					fMinValue = PmConversion.ToFloat(Parsing.getValFromTokenString(sMin, iSelectedIndex));
					buttonMinValue.Enabled = true;
				} catch {
					fMinValue = float.NaN;
					buttonMinValue.Enabled = false;
				}
				try {
					string sMax = pmEdit.PmNodeDataItem.GetProperty("MaxValue");
					if (sMax == "") {
						throw new ApplicationException();
					}
					fMaxValue = PmConversion.ToFloat(Parsing.getValFromTokenString(sMax, iSelectedIndex));
					buttonMaxValue.Enabled = true;
				} catch {
					fMaxValue = float.NaN;
					buttonMaxValue.Enabled = false;
				}

				// get format string and set up buttons:
				// behaviour depends on data type int (no Format) vs. float (with Format)
				string sFormat = pmEdit.PmNodeDataItem.GetProperty("Format");
				// Step buttons are disabled only when there is no Format and the data type is not
				// int. An int with no Format keeps precision 0, giving a step of 1 and a big step
				// of 10.
				if (sFormat == "" && !pmEdit.IsDataTypeInt()) {
					buttonFastBack.Enabled = false;
					buttonFastForward.Enabled = false;
					buttonStepBack.Enabled = false;
					buttonStepForward.Enabled = false;
				} else {
					// determine precission: "%.1" -> 1 / "%.2" -> 2 / "%" -> 0
					int iPrecission = 0;
					// The whole format string is checked for '.' first, then the token for the
					// selected field; "%.1" gives precision 1, a step of about 0.1 and a big step
					// of about 1.
					if (sFormat.IndexOf('.') >= 0) {
						// precission chars following '.'
						string sFormatToken = Parsing.getValFromTokenString(sFormat, iSelectedIndex);
						if (sFormatToken.IndexOf('.') >= 0) {
							iPrecission = PmConversion.ToInt(sFormatToken.Substring(sFormatToken.IndexOf('.')+1));
						}
					}
					float fFactor = 1f;
					for (int i=0; i<iPrecission; i++)
						fFactor *= 0.1f;
					fStep = fFactor;
					fBigStep = 10f*fFactor;
					buttonFastBack.Enabled = true;
					buttonFastForward.Enabled = true;
					buttonStepBack.Enabled = true;
					buttonStepForward.Enabled = true;
				}
			
				// set the textbox
				textBoxEditField.Text = controlSelected.Text;
				textBoxEditField.Select();
				textBoxEditField.Focus();
				textBoxEditField.SelectAll();

				// set edit label and description
				string s;
				s = pmEdit.PmNodeDataItem.GetProperty("Label");
				string sDescription = pmEdit.PmNodeDataItem.GetProperty("Description");

				// translate texts if a TranslateService is assigned
				if (TranslateService != null) {
					s = TranslateService.Translate(s);
					sDescription = TranslateService.Translate(sDescription);
				}

				labelEditField.Text = s + ":";
				labelDescription.Text = sDescription;
				// Tests the text after translation, so an empty description hides the label.
				if (labelDescription.Text == "") {
					labelDescription.Visible = false;
				} else {
					labelDescription.Visible = true;
				}

				// bring to front, focus
				this.BringToFront();
				this.Focus();
				
				// set state flag Active
				_Active = true;
			} finally {
				// in all cases reset flag
				_IsActivatingTouchInput = false;
			}
		}


		/// <summary>
		/// Called when the keyboard action has finished.
		/// </summary>
		public event EventHandler Finished;
		/// <summary>
		/// The deactivating flag stays set while Finished handlers run. Active is cleared in
		/// finally, even if a handler throws.
		/// </summary>
		protected virtual void OnFinished(EventArgs e) {
			try {
				// set the flag
				_IsDeActivatingTouchInput = true;

				if(Finished!=null) {
					Finished(this, e);
				}
				// send to back, hiding it behind containing control
				this.SendToBack();
			} finally {
				// in all cases reset flag
				_IsDeActivatingTouchInput = false;

				// set state flag Active
				_Active = false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this TouchInput is in the process 
		/// of activating itself.
		/// </summary>
		bool ITouchInput.IsActivatingTouchInput {
			get {
				return _IsActivatingTouchInput;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this TouchInput is in the process 
		/// of deactivating itself.
		/// </summary>
		bool ITouchInput.IsDeActivatingTouchInput {
			get {
				return _IsDeActivatingTouchInput;
			}
		}

		/// <summary>
		/// Gets or sets the TranslateService the keyboard shall use to translate its strings.
		/// </summary>
		public TranslateService TranslateService {
			get {
				return _TranslateService;
			}
			set {
				_TranslateService = value;
			}
		}

		/// <summary>
		/// Fakes an individual key press.
		/// </summary>
		/// <param name="e">
		/// The KeyPressEventArgs to process.
		/// </param>
		public void ProcessKeyPress(System.Windows.Forms.KeyPressEventArgs e) {
			// Enter (13) and Escape (27) go through the button clicks so they follow the same path
			// as touches. Other control characters are marked unhandled for the caller. Every
			// printable character replaces the selection, with no filter for digits.
			e.Handled = true;
			char c = e.KeyChar;
			if (Char.IsControl(c)) {
				if (c == 13) {
					buttonEnter.PerformClick();
				} else if (c == 27) {
					buttonEscape.PerformClick();
				} else {
					e.Handled = false;
				}
			} else {
				// replace selected text with character
				textBoxEditField.SelectedText = e.KeyChar.ToString();
			}
		}
		
		private void buttonGeneric_Click(object sender, EventArgs e)
		{
			Button btn = (Button)sender;
			
			// process generic character
			if (btn.Tag == null) {
				string s = btn.Text;
				textBoxEditField.SelectedText = s;
				// select at end
				textBoxEditField.SelectionStart = textBoxEditField.Text.Length;
				textBoxEditField.SelectionLength = 0;
			}
			
			// set focus
			textBoxEditField.Focus();
		}
		
		private void buttonEnter_Click(object sender, EventArgs e)
		{
			// The text is written to the field before NavEnter so the PmEdit acts on the new
			// value. If anything throws, ErrorHandling.Raise reports it and OnFinished is skipped,
			// so the keyboard stays active.
			try {
				// write back to PmEdit and finish keyboard
				if (pmEdit != null) {
					// first writer back to editfield
					Control c = pmEdit.NavEditField(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset());
					if (c != null) {
						c.Text = textBoxEditField.Text;
					}
					// then trigger enter action of pmEdit
					pmEdit.NavEnter();
				} 			   
				OnFinished(EventArgs.Empty);
			} catch (Exception ex) {
				ErrorHandling.Raise(ex);
			}
		}

		/// <summary>
		/// The local text box content is discarded; nothing is written back to the field.
		/// </summary>
		private void buttonEscape_Click(object sender, EventArgs e)
		{
			if (pmEdit != null) {
				pmEdit.NavEscape();
			}
			OnFinished(EventArgs.Empty);
		}

		private void buttonBackspace_Click(object sender, EventArgs e)
		{
			// selected chars? replace seletected chars
			if (textBoxEditField.SelectedText != "") {
				textBoxEditField.SelectedText = "";
			} else {
				// else: cursor at position 0? skip backspace
				int v = textBoxEditField.SelectionStart;
				// delete char before caret
				if (v > 0 && textBoxEditField.Text.Length > 0) {
					textBoxEditField.SelectionStart = v-1;
					textBoxEditField.SelectionLength = 1;
					textBoxEditField.SelectedText = "";
				}
			}
			
			// set focus
			textBoxEditField.Focus();
		}

		private void textBoxEditField_KeyDown(object sender, KeyEventArgs e)
		{
			// KeyData must equal the key exactly, so a key with a modifier, such as Shift+Return,
			// is not matched.
			if (e.KeyData == Keys.Return) {
				e.Handled = true;
				buttonEnter.PerformClick();
			} else if (e.KeyData == Keys.Escape) {
				e.Handled = true;
				buttonEscape.PerformClick();
			}
		}

		private void buttonClear_Click(object sender, EventArgs e)
		{
			textBoxEditField.Text = "";
		}

		private void buttonCalcResult_Click(object sender, EventArgs e)
		{
		}
		
		/// <summary>
		/// Toggles the sign by text: "-5" becomes "5", "+5" becomes "-5", "5" becomes "-5", and
		/// empty text becomes "-".
		/// </summary>
		private void buttonSign_Click(object sender, EventArgs e)
		{
			string s = textBoxEditField.Text;
			if (s.StartsWith("-")) {
				s = s.Remove(0,1);
			} else if (s.StartsWith("+")) {
				s = "-" + s.Remove(0,1);
			} else {
				s = "-" + s;
			}
			textBoxEditField.Text = s;
			// select at end
			textBoxEditField.SelectionStart = textBoxEditField.Text.Length;
			textBoxEditField.SelectionLength = 0;
		}

		private void buttonMinValue_Click(object sender, EventArgs e)
		{
			try {
				// Formats the limit with the PmDataView conversion for the selected field; if that
				// throws, the plain float conversion is shown instead.
				textBoxEditField.Text = pmEdit.PmDataView.PmConversion.ToFormattedString(PmConversion.ToString(fMinValue), pmEdit.NavGetSelectedIndex(), pmEdit.PmNodeDataItem.GetProperties());
			} catch {
				textBoxEditField.Text = PmConversion.ToString(fMinValue);
			}
		}

		private void buttonMaxValue_Click(object sender, EventArgs e)
		{
			try {
				textBoxEditField.Text = pmEdit.PmDataView.PmConversion.ToFormattedString(PmConversion.ToString(fMaxValue), pmEdit.NavGetSelectedIndex(), pmEdit.PmNodeDataItem.GetProperties());
			} catch {
				textBoxEditField.Text = PmConversion.ToString(fMaxValue);
			}
		}

		// common function for all step buttons, handles type conversion etc.
		private void changeValue(float fChange)
		{
			// Parses the displayed text, adds the change, clamps it to the limits that are set,
			// and formats it again. For example, with "9.5", a maximum of 10 and a big step of 1,
			// fast forward gives 10.5, clamped to 10. Any failure, such as unparseable text,
			// leaves the text as it was.
			try {
				// convert from text, do the math
				float fValue = PmConversion.ToFloat(pmEdit.PmDataView.PmConversion.FromFormattedString(textBoxEditField.Text, pmEdit.NavGetSelectedIndex(), pmEdit.PmNodeDataItem.GetProperties()));
				fValue += fChange;
				if (! float.IsNaN(fMinValue)) {
					fValue = Math.Max(fValue, fMinValue);
				}
				if (! float.IsNaN(fMaxValue)) {
					fValue = Math.Min(fValue, fMaxValue);
				}
				textBoxEditField.Text = pmEdit.PmDataView.PmConversion.ToFormattedString(PmConversion.ToString(fValue), pmEdit.NavGetSelectedIndex(), pmEdit.PmNodeDataItem.GetProperties());
			} catch {
			}
			// select at end
			textBoxEditField.SelectionStart = textBoxEditField.Text.Length;
			textBoxEditField.SelectionLength = 0;
		}

		private void buttonFastBack_Click(object sender, EventArgs e)
		{
			// Fast buttons use fBigStep and single-step buttons use fStep; the back buttons negate
			// the amount.
			changeValue(-fBigStep);
		}

		private void buttonFastForward_Click(object sender, EventArgs e)
		{
			changeValue(fBigStep);
		}
		
		private void buttonStepBack_Click(object sender, EventArgs e)
		{
			changeValue(-fStep);
		}

		private void buttonStepForward_Click(object sender, EventArgs e)
		{
			changeValue(fStep);
		}

	}
}
