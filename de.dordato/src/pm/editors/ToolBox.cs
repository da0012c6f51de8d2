/*
 * A floating panel for a 2D figure editor. Its buttons forward figure commands to an Editor2D
 * through ProcessCommand, while its text boxes and track bars edit the focused graphic element
 * directly. Activate places the panel beside the editor's associated control inside that control's
 * top-level container and adds it there; Deactivate removes it. GraphicElement_GotFocus and
 * GraphicElement_LostFocus are public handlers that expect a GraphicElement as sender. They record
 * the focused element and enable and fill only the inputs that element's type uses. Text input is
 * applied on Enter or when its box is left, and track bar values on each Scroll.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Design;
using System.ComponentModel;
using System.Globalization;
 

namespace de.dordato.pm.editors
{
	/// <summary>
	/// Sized 424 by 288 in InitializeComponent; positioningControl uses this size to decide where
	/// the panel fits.
	/// </summary>
	public class ToolBox: UserControl
	{
		#region Designer members

		/// <summary>
		/// Container that owns the tooltip, the image list and both timers, so Dispose releases
		/// them together.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.GroupBox grpBasicForms;
		private System.Windows.Forms.ToolTip toolTips;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnTakeOver;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.ImageList imageListIcons;
		private System.Windows.Forms.Button btnMoveLeft;
		private System.Windows.Forms.Button btnMoveRight;
		private System.Windows.Forms.Button btnMoveUp;
		private System.Windows.Forms.Button btnMoveDown;
		private System.Windows.Forms.Button btnArcFigure;
		private System.Windows.Forms.Button btnCurveFigure;
		private System.Windows.Forms.Button btnLineFigure;
		private System.Windows.Forms.Button btnEllipseFigure;
		private System.Windows.Forms.Button btnCircleFigure;
		private System.Windows.Forms.Button btnPolygonFigure;
		private System.Windows.Forms.TrackBar trackBarGraphicElement1;
		private System.Windows.Forms.TrackBar trackBarGraphicElement2;
		private System.Windows.Forms.TextBox txtBoxGraphicElement1;
		private System.Windows.Forms.TextBox txtBoxGraphicElement2;
		private System.Windows.Forms.Label lblForTxtBox1;
		private System.Windows.Forms.Label lblForTxtBox2;
		private System.Windows.Forms.Label lblForTrackBar2;
		private System.Windows.Forms.Label lblForTrackBar1;
		private System.Windows.Forms.GroupBox grpExtendedPropertys;
		private System.Windows.Forms.Button btnAddPoint;
		private System.Windows.Forms.Button btnRemovePoint;
		private System.Windows.Forms.GroupBox grpProcessing;
		private System.Windows.Forms.Button btnCloseFigure;
		private System.Windows.Forms.Button btnCloseAllFigures;
		private System.Windows.Forms.Panel panelToolBox;
		private System.Windows.Forms.Timer timerEngageKeyInput;
		private System.Windows.Forms.Button btnRemoveElement;
		private System.Windows.Forms.Timer timerCalcMoveSpeed;
		#endregion

		/// <summary>
		/// Builds the fixed layout: three group boxes and three bottom buttons inside a bordered
		/// panel, with every extended-property label, text box and track bar starting disabled.
		/// Layout is suspended while children are added and resumed at the end, and the track bars
		/// are wrapped in BeginInit/EndInit. Arrow images and the icon list are loaded from the
		/// class's resources.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(de.dordato.pm.editors.ToolBox));
			this.grpBasicForms = new System.Windows.Forms.GroupBox();
			this.btnCloseAllFigures = new System.Windows.Forms.Button();
			this.btnPolygonFigure = new System.Windows.Forms.Button();
			this.btnArcFigure = new System.Windows.Forms.Button();
			this.btnCurveFigure = new System.Windows.Forms.Button();
			this.btnLineFigure = new System.Windows.Forms.Button();
			this.btnEllipseFigure = new System.Windows.Forms.Button();
			this.btnCircleFigure = new System.Windows.Forms.Button();
			this.btnCloseFigure = new System.Windows.Forms.Button();
			this.btnRemovePoint = new System.Windows.Forms.Button();
			this.btnAddPoint = new System.Windows.Forms.Button();
			this.grpProcessing = new System.Windows.Forms.GroupBox();
			this.btnRemoveElement = new System.Windows.Forms.Button();
			this.btnMoveDown = new System.Windows.Forms.Button();
			this.btnMoveUp = new System.Windows.Forms.Button();
			this.btnMoveRight = new System.Windows.Forms.Button();
			this.btnMoveLeft = new System.Windows.Forms.Button();
			this.btnTakeOver = new System.Windows.Forms.Button();
			this.btnExit = new System.Windows.Forms.Button();
			this.toolTips = new System.Windows.Forms.ToolTip(this.components);
			this.btnOK = new System.Windows.Forms.Button();
			this.grpExtendedPropertys = new System.Windows.Forms.GroupBox();
			this.txtBoxGraphicElement2 = new System.Windows.Forms.TextBox();
			this.lblForTxtBox1 = new System.Windows.Forms.Label();
			this.lblForTxtBox2 = new System.Windows.Forms.Label();
			this.txtBoxGraphicElement1 = new System.Windows.Forms.TextBox();
			this.trackBarGraphicElement1 = new System.Windows.Forms.TrackBar();
			this.trackBarGraphicElement2 = new System.Windows.Forms.TrackBar();
			this.lblForTrackBar2 = new System.Windows.Forms.Label();
			this.lblForTrackBar1 = new System.Windows.Forms.Label();
			this.panelToolBox = new System.Windows.Forms.Panel();
			this.imageListIcons = new System.Windows.Forms.ImageList(this.components);
			this.timerEngageKeyInput = new System.Windows.Forms.Timer(this.components);
			this.timerCalcMoveSpeed = new System.Windows.Forms.Timer(this.components);
			this.grpBasicForms.SuspendLayout();
			this.grpProcessing.SuspendLayout();
			this.grpExtendedPropertys.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarGraphicElement1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarGraphicElement2)).BeginInit();
			this.panelToolBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// grpBasicForms
			// 
			this.grpBasicForms.Controls.Add(this.btnCloseAllFigures);
			this.grpBasicForms.Controls.Add(this.btnPolygonFigure);
			this.grpBasicForms.Controls.Add(this.btnArcFigure);
			this.grpBasicForms.Controls.Add(this.btnCurveFigure);
			this.grpBasicForms.Controls.Add(this.btnLineFigure);
			this.grpBasicForms.Controls.Add(this.btnEllipseFigure);
			this.grpBasicForms.Controls.Add(this.btnCircleFigure);
			this.grpBasicForms.Controls.Add(this.btnCloseFigure);
			this.grpBasicForms.Location = new System.Drawing.Point(8, 8);
			this.grpBasicForms.Name = "grpBasicForms";
			this.grpBasicForms.Size = new System.Drawing.Size(408, 80);
			this.grpBasicForms.TabIndex = 1;
			this.grpBasicForms.TabStop = false;
			this.grpBasicForms.Text = "Grundformen";
			this.toolTips.SetToolTip(this.grpBasicForms, "Grundformen");
			// 
			// btnCloseAllFigures
			// 
			this.btnCloseAllFigures.Location = new System.Drawing.Point(272, 48);
			this.btnCloseAllFigures.Name = "btnCloseAllFigures";
			this.btnCloseAllFigures.Size = new System.Drawing.Size(128, 24);
			this.btnCloseAllFigures.TabIndex = 13;
			this.btnCloseAllFigures.Text = "Alle Figuren schließen";
			this.toolTips.SetToolTip(this.btnCloseAllFigures, "Schließt alle vorhandenen Figuren");
			this.btnCloseAllFigures.Click += new System.EventHandler(this.btnCloseAllFigures_Click);
			// 
			// btnPolygonFigure
			// 
			this.btnPolygonFigure.Location = new System.Drawing.Point(176, 48);
			this.btnPolygonFigure.Name = "btnPolygonFigure";
			this.btnPolygonFigure.Size = new System.Drawing.Size(64, 24);
			this.btnPolygonFigure.TabIndex = 8;
			this.btnPolygonFigure.Text = "Polygon";
			this.toolTips.SetToolTip(this.btnPolygonFigure, "Erzeugt ein Polygon");
			this.btnPolygonFigure.Click += new System.EventHandler(this.btnPolygonFigure_Click);
			// 
			// btnArcFigure
			// 
			this.btnArcFigure.Location = new System.Drawing.Point(72, 48);
			this.btnArcFigure.Name = "btnArcFigure";
			this.btnArcFigure.Size = new System.Drawing.Size(96, 24);
			this.btnArcFigure.TabIndex = 7;
			this.btnArcFigure.Text = "Ellipsenbogen";
			this.toolTips.SetToolTip(this.btnArcFigure, "Erzeugt einen Ellipsen-Bogen");
			this.btnArcFigure.Click += new System.EventHandler(this.btnArcFigure_Click);
			// 
			// btnCurveFigure
			// 
			this.btnCurveFigure.Location = new System.Drawing.Point(8, 48);
			this.btnCurveFigure.Name = "btnCurveFigure";
			this.btnCurveFigure.Size = new System.Drawing.Size(56, 24);
			this.btnCurveFigure.TabIndex = 5;
			this.btnCurveFigure.Text = "Kurve";
			this.toolTips.SetToolTip(this.btnCurveFigure, "Erzeugt eine Kurve");
			this.btnCurveFigure.Click += new System.EventHandler(this.btnCurveFigure_Click);
			// 
			// btnLineFigure
			// 
			this.btnLineFigure.Location = new System.Drawing.Point(144, 16);
			this.btnLineFigure.Name = "btnLineFigure";
			this.btnLineFigure.Size = new System.Drawing.Size(56, 24);
			this.btnLineFigure.TabIndex = 4;
			this.btnLineFigure.Text = "Linie";
			this.toolTips.SetToolTip(this.btnLineFigure, "Erzeugt eine Linie");
			this.btnLineFigure.Click += new System.EventHandler(this.btnLineFigure_Click);
			// 
			// btnEllipseFigure
			// 
			this.btnEllipseFigure.Location = new System.Drawing.Point(72, 16);
			this.btnEllipseFigure.Name = "btnEllipseFigure";
			this.btnEllipseFigure.Size = new System.Drawing.Size(64, 24);
			this.btnEllipseFigure.TabIndex = 3;
			this.btnEllipseFigure.Text = "Ellipse";
			this.toolTips.SetToolTip(this.btnEllipseFigure, "Erzeugt eine Ellipse");
			this.btnEllipseFigure.Click += new System.EventHandler(this.btnEllipseFigure_Click);
			// 
			// btnCircleFigure
			// 
			this.btnCircleFigure.Location = new System.Drawing.Point(8, 16);
			this.btnCircleFigure.Name = "btnCircleFigure";
			this.btnCircleFigure.Size = new System.Drawing.Size(56, 24);
			this.btnCircleFigure.TabIndex = 0;
			this.btnCircleFigure.Text = "Kreis";
			this.toolTips.SetToolTip(this.btnCircleFigure, "Erzeugt einen Kreis");
			this.btnCircleFigure.Click += new System.EventHandler(this.btnCircleFigure_Click);
			// 
			// btnCloseFigure
			// 
			this.btnCloseFigure.Location = new System.Drawing.Point(272, 16);
			this.btnCloseFigure.Name = "btnCloseFigure";
			this.btnCloseFigure.Size = new System.Drawing.Size(128, 24);
			this.btnCloseFigure.TabIndex = 12;
			this.btnCloseFigure.Text = "Figur schließen";
			this.toolTips.SetToolTip(this.btnCloseFigure, "Schließt das selektierte Element (falls möglich)");
			this.btnCloseFigure.Click += new System.EventHandler(this.btnCloseFigure_Click);
			// 
			// btnRemovePoint
			// 
			this.btnRemovePoint.Location = new System.Drawing.Point(72, 16);
			this.btnRemovePoint.Name = "btnRemovePoint";
			this.btnRemovePoint.Size = new System.Drawing.Size(56, 24);
			this.btnRemovePoint.TabIndex = 14;
			this.btnRemovePoint.Text = "Punkt -";
			this.toolTips.SetToolTip(this.btnRemovePoint, "Entfernt einen selektierten Punkt");
			this.btnRemovePoint.Click += new System.EventHandler(this.btnRemovePoint_Click);
			// 
			// btnAddPoint
			// 
			this.btnAddPoint.Location = new System.Drawing.Point(8, 16);
			this.btnAddPoint.Name = "btnAddPoint";
			this.btnAddPoint.Size = new System.Drawing.Size(56, 24);
			this.btnAddPoint.TabIndex = 13;
			this.btnAddPoint.Text = "Punkt +";
			this.toolTips.SetToolTip(this.btnAddPoint, "Fügt einen Punkt NACH einem selektiertem Punkt ein");
			this.btnAddPoint.Click += new System.EventHandler(this.btnAddPoint_Click);
			// 
			// grpProcessing
			// 
			this.grpProcessing.Controls.Add(this.btnRemoveElement);
			this.grpProcessing.Controls.Add(this.btnMoveDown);
			this.grpProcessing.Controls.Add(this.btnMoveUp);
			this.grpProcessing.Controls.Add(this.btnMoveRight);
			this.grpProcessing.Controls.Add(this.btnMoveLeft);
			this.grpProcessing.Controls.Add(this.btnAddPoint);
			this.grpProcessing.Controls.Add(this.btnRemovePoint);
			this.grpProcessing.Location = new System.Drawing.Point(8, 96);
			this.grpProcessing.Name = "grpProcessing";
			this.grpProcessing.Size = new System.Drawing.Size(408, 48);
			this.grpProcessing.TabIndex = 2;
			this.grpProcessing.TabStop = false;
			this.grpProcessing.Text = "Bearbeitung";
			this.toolTips.SetToolTip(this.grpProcessing, "Bearbeitung");
			// 
			// btnRemoveElement
			// 
			this.btnRemoveElement.Location = new System.Drawing.Point(136, 16);
			this.btnRemoveElement.Name = "btnRemoveElement";
			this.btnRemoveElement.Size = new System.Drawing.Size(64, 24);
			this.btnRemoveElement.TabIndex = 15;
			this.btnRemoveElement.Text = "Element -";
			this.toolTips.SetToolTip(this.btnRemoveElement, "Entfernt das selektierte Element");
			this.btnRemoveElement.Click += new System.EventHandler(this.btnRemoveElement_Click);
			// 
			// btnMoveDown
			// 
			this.btnMoveDown.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveDown.Image")));
			this.btnMoveDown.Location = new System.Drawing.Point(368, 16);
			this.btnMoveDown.Name = "btnMoveDown";
			this.btnMoveDown.Size = new System.Drawing.Size(32, 24);
			this.btnMoveDown.TabIndex = 11;
			this.toolTips.SetToolTip(this.btnMoveDown, "Nach unten bewegen");
			this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
			// 
			// btnMoveUp
			// 
			this.btnMoveUp.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveUp.Image")));
			this.btnMoveUp.Location = new System.Drawing.Point(328, 16);
			this.btnMoveUp.Name = "btnMoveUp";
			this.btnMoveUp.Size = new System.Drawing.Size(32, 24);
			this.btnMoveUp.TabIndex = 10;
			this.toolTips.SetToolTip(this.btnMoveUp, "Nach oben bewegen");
			this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
			// 
			// btnMoveRight
			// 
			this.btnMoveRight.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveRight.Image")));
			this.btnMoveRight.Location = new System.Drawing.Point(288, 16);
			this.btnMoveRight.Name = "btnMoveRight";
			this.btnMoveRight.Size = new System.Drawing.Size(32, 24);
			this.btnMoveRight.TabIndex = 9;
			this.toolTips.SetToolTip(this.btnMoveRight, "Nach rechts bewegen");
			this.btnMoveRight.Click += new System.EventHandler(this.btnMoveRight_Click);
			// 
			// btnMoveLeft
			// 
			this.btnMoveLeft.Image = ((System.Drawing.Image)(resources.GetObject("btnMoveLeft.Image")));
			this.btnMoveLeft.Location = new System.Drawing.Point(248, 16);
			this.btnMoveLeft.Name = "btnMoveLeft";
			this.btnMoveLeft.Size = new System.Drawing.Size(32, 24);
			this.btnMoveLeft.TabIndex = 8;
			this.toolTips.SetToolTip(this.btnMoveLeft, "Nach links bewegen");
			this.btnMoveLeft.Click += new System.EventHandler(this.btnMoveLeft_Click);
			// 
			// btnTakeOver
			// 
			this.btnTakeOver.Location = new System.Drawing.Point(248, 256);
			this.btnTakeOver.Name = "btnTakeOver";
			this.btnTakeOver.Size = new System.Drawing.Size(80, 24);
			this.btnTakeOver.TabIndex = 9;
			this.btnTakeOver.Text = "Übernehmen";
			this.toolTips.SetToolTip(this.btnTakeOver, "Alle Figuren übernehmen");
			this.btnTakeOver.Click += new System.EventHandler(this.btnTakeOver_Click);
			// 
			// btnExit
			// 
			this.btnExit.Location = new System.Drawing.Point(336, 256);
			this.btnExit.Name = "btnExit";
			this.btnExit.Size = new System.Drawing.Size(80, 24);
			this.btnExit.TabIndex = 8;
			this.btnExit.Text = "Beenden";
			this.toolTips.SetToolTip(this.btnExit, "Beenden des Editors");
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(160, 256);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "OK";
			this.toolTips.SetToolTip(this.btnOK, "Speichern und Beenden");
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// grpExtendedPropertys
			// 
			this.grpExtendedPropertys.Controls.Add(this.txtBoxGraphicElement2);
			this.grpExtendedPropertys.Controls.Add(this.lblForTxtBox1);
			this.grpExtendedPropertys.Controls.Add(this.lblForTxtBox2);
			this.grpExtendedPropertys.Controls.Add(this.txtBoxGraphicElement1);
			this.grpExtendedPropertys.Controls.Add(this.trackBarGraphicElement1);
			this.grpExtendedPropertys.Controls.Add(this.trackBarGraphicElement2);
			this.grpExtendedPropertys.Controls.Add(this.lblForTrackBar2);
			this.grpExtendedPropertys.Controls.Add(this.lblForTrackBar1);
			this.grpExtendedPropertys.Location = new System.Drawing.Point(8, 160);
			this.grpExtendedPropertys.Name = "grpExtendedPropertys";
			this.grpExtendedPropertys.Size = new System.Drawing.Size(408, 88);
			this.grpExtendedPropertys.TabIndex = 21;
			this.grpExtendedPropertys.TabStop = false;
			this.grpExtendedPropertys.Text = "Erweiterte Eigenschaften";
			this.toolTips.SetToolTip(this.grpExtendedPropertys, "Erweiterte Eigenschaften");
			// 
			// txtBoxGraphicElement2
			// 
			this.txtBoxGraphicElement2.Enabled = false;
			this.txtBoxGraphicElement2.Location = new System.Drawing.Point(88, 48);
			this.txtBoxGraphicElement2.Name = "txtBoxGraphicElement2";
			this.txtBoxGraphicElement2.Size = new System.Drawing.Size(48, 20);
			this.txtBoxGraphicElement2.TabIndex = 16;
			this.txtBoxGraphicElement2.Text = "";
			this.txtBoxGraphicElement2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBoxGraphicElement2_KeyDown);
			this.txtBoxGraphicElement2.Leave += new System.EventHandler(this.txtBoxGraphicElement2_Leave);
			// 
			// lblForTxtBox1
			// 
			this.lblForTxtBox1.Enabled = false;
			this.lblForTxtBox1.Location = new System.Drawing.Point(8, 32);
			this.lblForTxtBox1.Name = "lblForTxtBox1";
			this.lblForTxtBox1.Size = new System.Drawing.Size(72, 16);
			this.lblForTxtBox1.TabIndex = 17;
			this.lblForTxtBox1.Text = "Höhe";
			// 
			// lblForTxtBox2
			// 
			this.lblForTxtBox2.Enabled = false;
			this.lblForTxtBox2.Location = new System.Drawing.Point(88, 32);
			this.lblForTxtBox2.Name = "lblForTxtBox2";
			this.lblForTxtBox2.Size = new System.Drawing.Size(64, 16);
			this.lblForTxtBox2.TabIndex = 18;
			this.lblForTxtBox2.Text = "Breite";
			// 
			// txtBoxGraphicElement1
			// 
			this.txtBoxGraphicElement1.Enabled = false;
			this.txtBoxGraphicElement1.Location = new System.Drawing.Point(8, 48);
			this.txtBoxGraphicElement1.Name = "txtBoxGraphicElement1";
			this.txtBoxGraphicElement1.Size = new System.Drawing.Size(48, 20);
			this.txtBoxGraphicElement1.TabIndex = 15;
			this.txtBoxGraphicElement1.Text = "";
			this.txtBoxGraphicElement1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtBoxGraphicElement1_KeyDown);
			this.txtBoxGraphicElement1.Leave += new System.EventHandler(this.txtBoxGraphicElement1_Leave);
			// 
			// trackBarGraphicElement1
			// 
			this.trackBarGraphicElement1.Enabled = false;
			this.trackBarGraphicElement1.Location = new System.Drawing.Point(160, 32);
			this.trackBarGraphicElement1.Maximum = 100;
			this.trackBarGraphicElement1.Minimum = 1;
			this.trackBarGraphicElement1.Name = "trackBarGraphicElement1";
			this.trackBarGraphicElement1.Size = new System.Drawing.Size(120, 42);
			this.trackBarGraphicElement1.TabIndex = 13;
			this.trackBarGraphicElement1.TickFrequency = 5;
			this.trackBarGraphicElement1.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trackBarGraphicElement1.Value = 1;
			this.trackBarGraphicElement1.Scroll += new System.EventHandler(this.trackBarGraphicElement1_Scroll);
			// 
			// trackBarGraphicElement2
			// 
			this.trackBarGraphicElement2.Enabled = false;
			this.trackBarGraphicElement2.Location = new System.Drawing.Point(280, 32);
			this.trackBarGraphicElement2.Maximum = 100;
			this.trackBarGraphicElement2.Minimum = 1;
			this.trackBarGraphicElement2.Name = "trackBarGraphicElement2";
			this.trackBarGraphicElement2.Size = new System.Drawing.Size(120, 42);
			this.trackBarGraphicElement2.TabIndex = 14;
			this.trackBarGraphicElement2.TickFrequency = 5;
			this.trackBarGraphicElement2.TickStyle = System.Windows.Forms.TickStyle.Both;
			this.trackBarGraphicElement2.Value = 1;
			this.trackBarGraphicElement2.Scroll += new System.EventHandler(this.trackBarGraphicElement2_Scroll);
			// 
			// lblForTrackBar2
			// 
			this.lblForTrackBar2.Enabled = false;
			this.lblForTrackBar2.Location = new System.Drawing.Point(288, 16);
			this.lblForTrackBar2.Name = "lblForTrackBar2";
			this.lblForTrackBar2.Size = new System.Drawing.Size(104, 16);
			this.lblForTrackBar2.TabIndex = 20;
			this.lblForTrackBar2.Text = "Winkel";
			// 
			// lblForTrackBar1
			// 
			this.lblForTrackBar1.Enabled = false;
			this.lblForTrackBar1.Location = new System.Drawing.Point(168, 16);
			this.lblForTrackBar1.Name = "lblForTrackBar1";
			this.lblForTrackBar1.Size = new System.Drawing.Size(104, 16);
			this.lblForTrackBar1.TabIndex = 19;
			this.lblForTrackBar1.Text = "Winkel";
			// 
			// panelToolBox
			// 
			this.panelToolBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelToolBox.Controls.Add(this.grpExtendedPropertys);
			this.panelToolBox.Controls.Add(this.btnOK);
			this.panelToolBox.Controls.Add(this.grpBasicForms);
			this.panelToolBox.Controls.Add(this.grpProcessing);
			this.panelToolBox.Controls.Add(this.btnTakeOver);
			this.panelToolBox.Controls.Add(this.btnExit);
			this.panelToolBox.Location = new System.Drawing.Point(0, 0);
			this.panelToolBox.Name = "panelToolBox";
			this.panelToolBox.Size = new System.Drawing.Size(424, 288);
			this.panelToolBox.TabIndex = 22;
			this.toolTips.SetToolTip(this.panelToolBox, "Editor2D");
			// 
			// imageListIcons
			// 
			this.imageListIcons.ColorDepth = System.Windows.Forms.ColorDepth.Depth4Bit;
			this.imageListIcons.ImageSize = new System.Drawing.Size(16, 16);
			this.imageListIcons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListIcons.ImageStream")));
			this.imageListIcons.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// ToolBox
			// 
			this.Controls.Add(this.panelToolBox);
			this.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.Name = "ToolBox";
			this.Size = new System.Drawing.Size(424, 288);
			this.toolTips.SetToolTip(this, "Editor2D");
			this.grpBasicForms.ResumeLayout(false);
			this.grpProcessing.ResumeLayout(false);
			this.grpExtendedPropertys.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trackBarGraphicElement1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackBarGraphicElement2)).EndInit();
			this.panelToolBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#region IDisposable Member

		protected override void Dispose( bool disposing )
		{
			// Managed components are released only when disposing is true, that is on an explicit
			// Dispose and not from a finalizer.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Members

		/// <summary>
		/// Control the toolbox is placed beside; taken from the editor in the constructor.
		/// </summary>
		private System.Windows.Forms.Control associatedControl = null;
		/// <summary>
		/// Receiver of every command sent by the buttons.
		/// </summary>
		private Editor2D				editor2D = null;
		/// <summary>
		/// Element whose properties the text boxes and track bars edit; set in
		/// GraphicElement_GotFocus and not cleared on lost focus, so it keeps the last element that
		/// had focus.
		/// </summary>
		private GraphicElement			focusedGraphicElement = null;
		#endregion

		#region Construction and initialization

		/// <summary>
		/// Needs a non-null editor, because its AssociatedControl is read here and Activate later
		/// uses that control's TopLevelControl.
		/// </summary>
		public ToolBox(Editor2D editor2D)
		{
			InitializeComponent();
			this.editor2D = editor2D;
			this.associatedControl = editor2D.AssociatedControl;
		}
		#endregion

		public void Activate()
		{
			// The position is computed before the panel is added, so it first appears at its final
			// place.
			this.positioningControl();
			associatedControl.TopLevelControl.Controls.Add(this);
		}
		public void Deactivate()
		{
			 // Only detaches the panel; editor and focus state stay, so Activate can show it
			 // again.
			 associatedControl.TopLevelControl.Controls.Remove(this);
		}

		/// <summary>
		/// Tries four placements in order: below, above, left and right of the associated control,
		/// each only if the free space is strictly larger than the toolbox. Example: top-level
		/// client height 600, control bottom 250, toolbox height 288 gives 600 - 250 = 350 &gt;
		/// 288, so the toolbox goes at the control's bottom-left corner. If none fits, it is put on
		/// the right anyway and overlaps.
		/// </summary>
		private void positioningControl()
		{
			Rectangle outerRect = associatedControl.TopLevelControl.ClientRectangle;
			// Built from the control's Location, which is relative to its direct parent, while
			// outerRect is the top-level client area.
			Rectangle innerRect = new Rectangle(associatedControl.Location, associatedControl.Size);
			Rectangle toolBoxRect = this.ClientRectangle;
			Point thisPos = new Point(0,0);

			// Es ist Platz unten
			if ( outerRect.Height - innerRect.Bottom > toolBoxRect.Height)
			{
				thisPos.Y = innerRect.Bottom;
				thisPos.X = innerRect.Left;
			}
			// Es ist Platz oben
			else if	(innerRect.Top > toolBoxRect.Height)
			{
				thisPos.Y = innerRect.Top - toolBoxRect.Height;
				thisPos.X = innerRect.Left;
			}
			// Es ist Platz links
			else if (innerRect.Left > toolBoxRect.Width)
			{
				thisPos.X = innerRect.Left - toolBoxRect.Width;
				thisPos.Y = innerRect.Top;
			}
			// Es ist Platz rechts
			else if (outerRect.Width - innerRect.Right > toolBoxRect.Width)
			{
				thisPos.X = innerRect.Right;
				thisPos.Y = innerRect.Top;
			}
			// Die Toolbox wird überlappend dargestellt
			else
			{
				thisPos.X = innerRect.Right;
				thisPos.Y = innerRect.Top;
			}
			this.Location = thisPos;
		}

		// Event-Handler on the buttons

		// OnClick Move Grabber
		private void btnMoveLeft_Click(object sender, System.EventArgs e)
		{
			// Each button handler only forwards one Editor2DCommand; what the command does is
			// decided by Editor2D.
			editor2D.ProcessCommand(Editor2DCommand.enMoveGrabberLeft);
		}

		// OnMouseDOWN Move Grabber
		private void btnMoveLeft_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enMoveGrabberLeft);
		}

		private void btnMoveRight_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enMoveGraberRight);
		}

		private void btnMoveUp_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enMoveGrabberUp);
		}

		private void btnMoveDown_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enMoveGrabberDown);
		}

		private void btnCurveFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddCurve);
		}

		private void btnCircleFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddCircle);
		}

		private void btnEllipseFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddEllipse);
		}

		private void btnLineFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddLine);
		}

		private void btnClosedCurveFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddClosedCurve);
		}

		private void btnArcFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddArc);
		}

		private void btnPolygonFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddPolygon);
		}
		#region Handling the update while geting & loosing focus

		/// <summary>
		/// Casts sender to GraphicElement, so any other sender throws InvalidCastException. The
		/// type tests below stop at the first match, so their order matters if one element type
		/// derives from another.
		/// </summary>
		public void GraphicElement_GotFocus(object sender, System.EventArgs e)
		{
			GraphicElement graphicElement = (GraphicElement) sender;
			// Keeps a single focused element: when an element with a different GUID gains focus,
			// the previous one has Focus set to false before the reference is replaced. The same
			// GUID again leaves the stored reference unchanged.
			if (this.focusedGraphicElement == null)
			{
				this.focusedGraphicElement = graphicElement;
			}
			else if (this.focusedGraphicElement != null && 
				this.focusedGraphicElement.GUID != graphicElement.GUID)
			{
				this.focusedGraphicElement.Focus = false;
				this.focusedGraphicElement = graphicElement;
			}

			// Prüfen welches Element den Focus erhalten hat. 
			// Entsprechend werden Eingabefelder oder Trackbars wegen ihrer erweiterten Eigenschaften aktiviert.
			if (sender is GraphicElementCurve)
			{
				// Tension is shown as a whole percentage, truncated by the int cast: 0.5 gives 50,
				// 0.337 gives 33. TrackBar.Value throws ArgumentOutOfRangeException if the result
				// lies outside 0..100.
				this.activateTrackBar(
					1, 
					"Kurvenkrümmung",
					0,
					100, 
					10,
					1,
					(int)(((GraphicElementCurve)sender).TensionF * 100)
					);
			}
			else if (sender is GraphicElementEllipse)
			{
				// Box 1 carries the width or radius and box 2 the height, matching what the
				// EvaluateInput methods write back.
				this.activateTextBox(1,"Breite", ((GraphicElementEllipse)sender).WidthF);
				this.activateTextBox(2,"Höhe", ((GraphicElementEllipse)sender).HeightF);
			}
			else if (sender is GraphicElementCircle)
			{
				this.activateTextBox(1,"Radius", ((GraphicElementCircle)sender).RadiusF);
			}
			else if (sender is GraphicElementArc)
			{
				this.activateTextBox(1,"Breite", ((GraphicElementArc)sender).WidthF);
				this.activateTextBox(2,"Höhe", ((GraphicElementArc)sender).HeightF);
				// Startwinkel muss von -180° bis 360° eingestellt werden können
				this.activateTrackBar(1,"Start-Winkel", -180 , 360, 10, 1, (int)((GraphicElementArc)sender).StartAngle);
				// The sweep range is -360..360; both angles are truncated to whole degrees.
				this.activateTrackBar(2,"Folge-Winkel", -360, 360 ,10, 1, (int)((GraphicElementArc)sender).SweepAngle);
			}
		}

		/// <summary>
		/// Disables only the inputs the element's type enabled, using the same type order as
		/// GotFocus; focusedGraphicElement is left unchanged.
		/// </summary>
		public void GraphicElement_LostFocus(object sender, System.EventArgs e)
		{
			GraphicElement graphicElement = (GraphicElement) sender;
			if (sender is GraphicElementCurve)
			{
				this.deactivateTrackBar(1);
			}
			else if (sender is GraphicElementEllipse)
			{
				this.deactivateTextBox(1);
				this.deactivateTextBox(2);
			}
			else if (sender is GraphicElementCircle)
			{
				this.deactivateTextBox(1);
			}
			else if (sender is GraphicElementArc)
			{
				this.deactivateTextBox(1);
				this.deactivateTextBox(2);
				this.deactivateTrackBar(1);
				this.deactivateTrackBar(2);
			}
		}

		/// <summary>
		/// Only numbers 1 and 2 are mapped; any other leaves the locals null and the first
		/// assignment after the switch throws NullReferenceException. The value is written with the
		/// invariant culture so it matches the invariant parse in the EvaluateInput methods, e.g.
		/// 12.5 shows as "12.5".
		/// </summary>
		private void activateTextBox(int nTextBoxNumber, string sLabelName, float fInitValue)
		{
			Label labelTextBox = null;
			TextBox textBox = null;
			switch (nTextBoxNumber)
			{
				case 1:
					labelTextBox = this.lblForTxtBox1;
					textBox = this.txtBoxGraphicElement1;
					break;
				case 2:
					labelTextBox = this.lblForTxtBox2;
					textBox = this.txtBoxGraphicElement2;
					break;
			}
			labelTextBox.Enabled = true;
			labelTextBox.Text = sLabelName;
			textBox.Enabled = true;
			textBox.Text = Convert.ToString(fInitValue, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Same numbering rule as activateTextBox; clears the label and the text and disables both.
		/// </summary>
		private void deactivateTextBox(int nTextBoxNumber)
		{
			Label labelTextBox = null;
			TextBox textBox = null;
			switch (nTextBoxNumber)
			{
				case 1:
					labelTextBox = this.lblForTxtBox1;
					textBox = this.txtBoxGraphicElement1;
					break;
				case 2:
					labelTextBox = this.lblForTxtBox2;
					textBox = this.txtBoxGraphicElement2;
					break;
			}
			labelTextBox.Text = "";
			labelTextBox.Enabled = false;
			textBox.Text = "";
			textBox.Enabled = false;
		}

		/// <summary>
		/// Same 1-or-2 numbering rule. Minimum and Maximum are set before Value, so the initial
		/// value is checked against the new range.
		/// </summary>
		private void activateTrackBar(int nTrackBarNumber, 
			string sLabelName, 
			int nMinimum, 
			int nMaximum, 
			int nTickFrequency, 
			int nSmallChange, 
			int nInitValue)
		{
			Label labelTrackBar = null;
			TrackBar trackBar = null;
			switch (nTrackBarNumber)
			{
				case 1:
					labelTrackBar = this.lblForTrackBar1;
					trackBar = this.trackBarGraphicElement1;
					break;
				case 2:
					labelTrackBar = this.lblForTrackBar2;
					trackBar = this.trackBarGraphicElement2;
					break;
			}
			labelTrackBar.Enabled = true;
			labelTrackBar.Text = sLabelName;
			trackBar.Enabled = true;
			trackBar.Minimum = nMinimum; 
			trackBar.Maximum = nMaximum; 
			trackBar.TickFrequency = nTickFrequency; 
			trackBar.SmallChange = nSmallChange; 
			trackBar.Value = nInitValue;
		}

		private void deactivateTrackBar(int nTrackBarNumber)
		{
			Label labelTrackBar = null;
			TrackBar trackBar = null;
			switch (nTrackBarNumber)
			{
				case 1:
					labelTrackBar = this.lblForTrackBar1;
					trackBar = this.trackBarGraphicElement1;
					break;
				case 2:
					labelTrackBar = this.lblForTrackBar2;
					trackBar = this.trackBarGraphicElement2;
					break;
			}
			labelTrackBar.Text = "";
			labelTrackBar.Enabled = false;
			// 1 lies inside every range used here (0..100, -180..360, -360..360) and the designer
			// range 1..100, so this reset stays in range.
			trackBar.Value = 1;
			trackBar.Enabled = false;
		}
		#endregion
		private void btnCloseFigure_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enCloseFigure);
		}

		private void btnCloseAllFigures_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enCloseAllFigures);
		}

		private void btnOK_Click(object sender, System.EventArgs e)
		{
			// The path string is generated before the exit command, so the figures are converted
			// before the editor is told to exit.
			editor2D.ProcessCommand(Editor2DCommand.enGenerateGraphicsPathString);
			editor2D.ProcessCommand(Editor2DCommand.enExitEditor2D);
		}

		private void btnTakeOver_Click(object sender, System.EventArgs e)
		{
			// Generates the path string without leaving the editor.
			editor2D.ProcessCommand(Editor2DCommand.enGenerateGraphicsPathString);
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			// OK saves first; Cancel only skips saving, and the editor exits in both cases.
			if (MessageBox.Show(this, "Möchten Sie Ihre Figuren speichern?", "Speichern", MessageBoxButtons.OKCancel) == DialogResult.OK)
			{
				editor2D.ProcessCommand(Editor2DCommand.enGenerateGraphicsPathString);
			}
			editor2D.ProcessCommand(Editor2DCommand.enExitEditor2D);
		}

		private void btnRemoveElement_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enRemoveFigure);
		}

		private void btnRemovePoint_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enRemovePoint);
		}

		private void btnAddPoint_Click(object sender, System.EventArgs e)
		{
			editor2D.ProcessCommand(Editor2DCommand.enAddPoint);
			
		}

		// Handling the text input
		private void txtBoxGraphicElement1_EvaluateInput(string sText)
		{
			// Empty text is ignored so that clearing the box does not change the element.
			// Non-numeric text is ignored. Parsing uses the
			// invariant culture, so the decimal separator is '.', for example "12.5".
			float fValue;
			if (this.focusedGraphicElement == null || sText.Length == 0 ||
				!float.TryParse(sText, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
				return;
			else
			{
				// Box 1 sets the width for arcs and ellipses and the radius for circles; other
				// element types ignore the value.
				GraphicElement graphicElement = this.focusedGraphicElement;
				if (graphicElement is GraphicElementArc)
				{
					((GraphicElementArc)graphicElement).WidthF = fValue;
				}
				else if (focusedGraphicElement is GraphicElementCircle)
				{
					((GraphicElementCircle)graphicElement).RadiusF = fValue;
				}
				else if (focusedGraphicElement is GraphicElementEllipse)
				{
					((GraphicElementEllipse)graphicElement).WidthF = fValue;
				}
			}
		}

		/// <summary>
		/// Counterpart for box 2 with the same no-focus, empty and non-numeric checks; only arcs
		/// and ellipses have a height, so for other types the value is dropped.
		/// </summary>
		private void txtBoxGraphicElement2_EvaluateInput(string sText)
		{
			float fValue;
			if (this.focusedGraphicElement == null || sText.Length == 0 ||
				!float.TryParse(sText, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
				return;
			else
			{
				GraphicElement graphicElement = this.focusedGraphicElement;
				if (graphicElement is GraphicElementArc)
				{
					((GraphicElementArc)graphicElement).HeightF = fValue;
				}
				else if (focusedGraphicElement is GraphicElementEllipse)
				{
					((GraphicElementEllipse)graphicElement).HeightF = fValue;
				}
				
			}
		}

		// Handling the change of the trackBar value
		private void trackBarGraphicElement1_Scroll(object sender, System.EventArgs e)
		{
			// Scroll is raised by user moves of the slider, so values set in activateTrackBar are
			// not written back through here.
			if (this.focusedGraphicElement == null)
				return;
			else
			{
				GraphicElement graphicElement = this.focusedGraphicElement;
				// The arc start angle takes the track bar value as whole degrees, within the
				// -180..360 range set in GotFocus.
				if (graphicElement is GraphicElementArc)
				{
					((GraphicElementArc)graphicElement).StartAngle = this.trackBarGraphicElement1.Value;
				}
				else if (focusedGraphicElement is GraphicElementCurve)
				{
					// Die TrackBar liefert Skalierung von 0 - 100 für die enstprechende Kurvenkrümmung muss dieser Wert / 100 verwendet werden 
					// d.h. 10 = 0,1 ; 100 =1 usw.
					((GraphicElementCurve)graphicElement).TensionF = ((float)this.trackBarGraphicElement1.Value / 100);
				}
			}
		}

		private void trackBarGraphicElement2_Scroll(object sender, System.EventArgs e)
		{
			if (this.focusedGraphicElement == null)
				return;
			else
			{
				GraphicElement graphicElement = this.focusedGraphicElement;
				// Sweep angle in whole degrees, -360..360; only arcs use the second track bar.
				if (graphicElement is GraphicElementArc)
				{
					((GraphicElementArc)graphicElement).SweepAngle = this.trackBarGraphicElement2.Value;
				}
			}
		}

		private void txtBoxGraphicElement1_Leave(object sender, System.EventArgs e)
		{
			// Leaving the box commits its text, so typed values apply even without Enter.
			txtBoxGraphicElement1_EvaluateInput(((TextBox)sender).Text);
		}

		private void txtBoxGraphicElement2_Leave(object sender, System.EventArgs e)
		{
			txtBoxGraphicElement2_EvaluateInput(((TextBox)sender).Text);
		}

		private void txtBoxGraphicElement1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyData includes modifier keys, so only a plain Enter commits; Shift+Enter or
			// Ctrl+Enter does nothing here.
			if (e.KeyData == Keys.Return)
			{
				txtBoxGraphicElement1_EvaluateInput(((TextBox)sender).Text);
			}
		}

		private void txtBoxGraphicElement2_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == Keys.Return)
			{
				txtBoxGraphicElement2_EvaluateInput(((TextBox)sender).Text);
			}
		}

	}
}
