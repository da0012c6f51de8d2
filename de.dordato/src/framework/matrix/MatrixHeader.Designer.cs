using System;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.tl.winforms;

namespace de.dordato.framework.matrix
{
	public partial class MatrixHeader
	{
		// Fields

		private System.Windows.Forms.Panel panelHeaderTop;
		private System.Windows.Forms.PictureBox pictureBoxLogo;
		private System.Windows.Forms.Label labelHeaderCurrentType;
		private System.Windows.Forms.Label labelHeaderSerialNr;
		private System.Windows.Forms.Label labelHeaderMachineType;
		private System.Windows.Forms.Label labelHeaderDateTime;
		private System.Windows.Forms.Panel panelHeaderBottom;
		private System.Windows.Forms.Label labelHeaderNavigationPosition;
		internal System.Windows.Forms.Label labelHeaderUser;
		private System.Windows.Forms.Panel panelHeader;
		private System.Windows.Forms.Panel panelAppControlTop;
		private de.dordato.winforms.FlexPanel flexPanelHeader;
		private System.Windows.Forms.Panel panelAppControlMiddle;
		private de.dordato.messaging.MessageDisplay messageDisplayMain;
		private de.dordato.winforms.FlexPanel flexPanelHeaderMiddle;
		private System.Windows.Forms.Panel panelAppControlBottom;
		private System.ComponentModel.IContainer components;
    private WinFormTranslator winFormTranslator;
		
		#region Methods

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
          this.components = new System.ComponentModel.Container();
          System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MatrixHeader));
          de.dordato.messaging.MessagePriorityComparer messagePriorityComparer1 = new de.dordato.messaging.MessagePriorityComparer();
          this.panelHeader = new System.Windows.Forms.Panel();
          this.flexPanelHeader = new de.dordato.winforms.FlexPanel();
          this.panelHeaderTop = new System.Windows.Forms.Panel();
          this.panelAppControlTop = new System.Windows.Forms.Panel();
          this.labelHeaderCurrentType = new System.Windows.Forms.Label();
          this.labelHeaderSerialNr = new System.Windows.Forms.Label();
          this.labelHeaderMachineType = new System.Windows.Forms.Label();
          this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
          this.labelHeaderDateTime = new System.Windows.Forms.Label();
          this.flexPanelHeaderMiddle = new de.dordato.winforms.FlexPanel();
          this.messageDisplayMain = new de.dordato.messaging.MessageDisplay();
          this.panelAppControlMiddle = new System.Windows.Forms.Panel();
          this.panelHeaderBottom = new System.Windows.Forms.Panel();
          this.panelAppControlBottom = new System.Windows.Forms.Panel();
          this.labelHeaderNavigationPosition = new System.Windows.Forms.Label();
          this.labelHeaderUser = new System.Windows.Forms.Label();
          this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
          this.panelHeader.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.flexPanelHeader)).BeginInit();
          this.flexPanelHeader.SuspendLayout();
          this.panelHeaderTop.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
          ((System.ComponentModel.ISupportInitialize)(this.flexPanelHeaderMiddle)).BeginInit();
          this.flexPanelHeaderMiddle.SuspendLayout();
          this.panelHeaderBottom.SuspendLayout();
          ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
          this.SuspendLayout();
          // 
          // panelHeader
          // 
          this.panelHeader.Controls.Add(this.flexPanelHeader);
          this.panelHeader.Dock = System.Windows.Forms.DockStyle.Fill;
          this.panelHeader.Location = new System.Drawing.Point(0, 0);
          this.panelHeader.Name = "panelHeader";
          this.panelHeader.Size = new System.Drawing.Size(640, 64);
          this.panelHeader.TabIndex = 11;
          // 
          // flexPanelHeader
          // 
          this.flexPanelHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                      | System.Windows.Forms.AnchorStyles.Left)
                      | System.Windows.Forms.AnchorStyles.Right)));
          this.flexPanelHeader.BorderWidth = 0;
          this.flexPanelHeader.ColumnCount = 0;
          this.flexPanelHeader.Controls.Add(this.panelHeaderTop);
          this.flexPanelHeader.Controls.Add(this.flexPanelHeaderMiddle);
          this.flexPanelHeader.Controls.Add(this.panelHeaderBottom);
          this.flexPanelHeader.HideColumns = 0;
          this.flexPanelHeader.HideRows = 0;
          this.flexPanelHeader.HorizontalConstraints = "";
          this.flexPanelHeader.Location = new System.Drawing.Point(16, 0);
          this.flexPanelHeader.Name = "flexPanelHeader";
          this.flexPanelHeader.RowCount = 3;
          this.flexPanelHeader.Size = new System.Drawing.Size(616, 64);
          this.flexPanelHeader.Spacing = 0;
          this.flexPanelHeader.TabIndex = 13;
          this.flexPanelHeader.VerticalConstraints = "30%;45%";
          // 
          // panelHeaderTop
          // 
          this.panelHeaderTop.Controls.Add(this.panelAppControlTop);
          this.panelHeaderTop.Controls.Add(this.labelHeaderCurrentType);
          this.panelHeaderTop.Controls.Add(this.labelHeaderSerialNr);
          this.panelHeaderTop.Controls.Add(this.labelHeaderMachineType);
          this.panelHeaderTop.Controls.Add(this.pictureBoxLogo);
          this.panelHeaderTop.Controls.Add(this.labelHeaderDateTime);
          this.panelHeaderTop.Location = new System.Drawing.Point(0, 0);
          this.panelHeaderTop.Name = "panelHeaderTop";
          this.panelHeaderTop.Size = new System.Drawing.Size(616, 19);
          this.panelHeaderTop.TabIndex = 1;
          this.panelHeaderTop.Resize += new System.EventHandler(this.panelHeaderTop_Resize);
          // 
          // panelAppControlTop
          // 
          this.panelAppControlTop.Dock = System.Windows.Forms.DockStyle.Right;
          this.panelAppControlTop.Location = new System.Drawing.Point(505, 0);
          this.panelAppControlTop.Name = "panelAppControlTop";
          this.panelAppControlTop.Size = new System.Drawing.Size(5, 19);
          this.panelAppControlTop.TabIndex = 19;
          // 
          // labelHeaderCurrentType
          // 
          this.labelHeaderCurrentType.AutoSize = true;
          this.labelHeaderCurrentType.Dock = System.Windows.Forms.DockStyle.Left;
          this.labelHeaderCurrentType.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labelHeaderCurrentType.Location = new System.Drawing.Point(237, 0);
          this.labelHeaderCurrentType.Name = "labelHeaderCurrentType";
          this.labelHeaderCurrentType.Size = new System.Drawing.Size(44, 18);
          this.labelHeaderCurrentType.TabIndex = 18;
          this.labelHeaderCurrentType.Text = "Sorte";
          this.labelHeaderCurrentType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.winFormTranslator.SetTranslate(this.labelHeaderCurrentType, false);
          // 
          // labelHeaderSerialNr
          // 
          this.labelHeaderSerialNr.AutoSize = true;
          this.labelHeaderSerialNr.Dock = System.Windows.Forms.DockStyle.Left;
          this.labelHeaderSerialNr.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labelHeaderSerialNr.Location = new System.Drawing.Point(133, 0);
          this.labelHeaderSerialNr.Name = "labelHeaderSerialNr";
          this.labelHeaderSerialNr.Size = new System.Drawing.Size(104, 18);
          this.labelHeaderSerialNr.TabIndex = 17;
          this.labelHeaderSerialNr.Text = "Seriennummer";
          this.labelHeaderSerialNr.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.winFormTranslator.SetTranslate(this.labelHeaderSerialNr, false);
          // 
          // labelHeaderMachineType
          // 
          this.labelHeaderMachineType.AutoSize = true;
          this.labelHeaderMachineType.Dock = System.Windows.Forms.DockStyle.Left;
          this.labelHeaderMachineType.Font = new System.Drawing.Font("Arial Unicode MS", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.labelHeaderMachineType.Location = new System.Drawing.Point(32, 0);
          this.labelHeaderMachineType.Name = "labelHeaderMachineType";
          this.labelHeaderMachineType.Size = new System.Drawing.Size(101, 18);
          this.labelHeaderMachineType.TabIndex = 16;
          this.labelHeaderMachineType.Text = "Maschinentyp";
          this.labelHeaderMachineType.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.winFormTranslator.SetTranslate(this.labelHeaderMachineType, false);
          // 
          // pictureBoxLogo
          // 
          this.pictureBoxLogo.Dock = System.Windows.Forms.DockStyle.Left;
          this.pictureBoxLogo.Font = new System.Drawing.Font("Arial Unicode MS", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.pictureBoxLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxLogo.Image")));
          this.pictureBoxLogo.Location = new System.Drawing.Point(0, 0);
          this.pictureBoxLogo.Name = "pictureBoxLogo";
          this.pictureBoxLogo.Size = new System.Drawing.Size(32, 19);
          this.pictureBoxLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
          this.pictureBoxLogo.TabIndex = 15;
          this.pictureBoxLogo.TabStop = false;
          this.pictureBoxLogo.MouseClick += new System.Windows.Forms.MouseEventHandler(this.pictureBoxLogo_MouseClick);
          // 
          // labelHeaderDateTime
          // 
          this.labelHeaderDateTime.AutoSize = true;
          this.labelHeaderDateTime.Dock = System.Windows.Forms.DockStyle.Right;
          this.labelHeaderDateTime.Location = new System.Drawing.Point(510, 0);
          this.labelHeaderDateTime.Name = "labelHeaderDateTime";
          this.labelHeaderDateTime.Size = new System.Drawing.Size(106, 13);
          this.labelHeaderDateTime.TabIndex = 10;
          this.labelHeaderDateTime.Text = "2000-01-01 00:00:00";
          this.labelHeaderDateTime.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.winFormTranslator.SetTranslate(this.labelHeaderDateTime, false);
          // 
          // flexPanelHeaderMiddle
          // 
          this.flexPanelHeaderMiddle.BorderWidth = 0;
          this.flexPanelHeaderMiddle.ColumnCount = 2;
          this.flexPanelHeaderMiddle.Controls.Add(this.messageDisplayMain);
          this.flexPanelHeaderMiddle.Controls.Add(this.panelAppControlMiddle);
          this.flexPanelHeaderMiddle.HideColumns = 0;
          this.flexPanelHeaderMiddle.HideRows = 0;
          this.flexPanelHeaderMiddle.HorizontalConstraints = "100%;";
          this.flexPanelHeaderMiddle.Location = new System.Drawing.Point(0, 19);
          this.flexPanelHeaderMiddle.Name = "flexPanelHeaderMiddle";
          this.flexPanelHeaderMiddle.RowCount = 1;
          this.flexPanelHeaderMiddle.Size = new System.Drawing.Size(616, 28);
          this.flexPanelHeaderMiddle.Spacing = 0;
          this.flexPanelHeaderMiddle.TabIndex = 14;
          this.flexPanelHeaderMiddle.VerticalConstraints = "";
          // 
          // messageDisplayMain
          // 
          this.messageDisplayMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                      | System.Windows.Forms.AnchorStyles.Left)
                      | System.Windows.Forms.AnchorStyles.Right)));
          this.messageDisplayMain.BackColor = System.Drawing.Color.Silver;
          this.messageDisplayMain.DisplayMessageId = true;
          this.messageDisplayMain.Font = new System.Drawing.Font("Arial Unicode MS", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
          this.messageDisplayMain.Location = new System.Drawing.Point(0, 0);
          this.messageDisplayMain.MessagePriorityComparer = messagePriorityComparer1;
          this.messageDisplayMain.MessagingService = null;
          this.messageDisplayMain.Name = "messageDisplayMain";
          this.messageDisplayMain.ResetAllOnClick = true;
          this.messageDisplayMain.RollThrough = true;
          this.messageDisplayMain.Size = new System.Drawing.Size(616, 28);
          this.messageDisplayMain.StatusMessage = null;
          this.messageDisplayMain.TabIndex = 14;
          this.messageDisplayMain.TimePriority = false;
          this.messageDisplayMain.UseFullId = true;
          // 
          // panelAppControlMiddle
          // 
          this.panelAppControlMiddle.Location = new System.Drawing.Point(616, 0);
          this.panelAppControlMiddle.Name = "panelAppControlMiddle";
          this.panelAppControlMiddle.Size = new System.Drawing.Size(0, 28);
          this.panelAppControlMiddle.TabIndex = 13;
          // 
          // panelHeaderBottom
          // 
          this.panelHeaderBottom.Controls.Add(this.panelAppControlBottom);
          this.panelHeaderBottom.Controls.Add(this.labelHeaderNavigationPosition);
          this.panelHeaderBottom.Controls.Add(this.labelHeaderUser);
          this.panelHeaderBottom.Location = new System.Drawing.Point(0, 47);
          this.panelHeaderBottom.Name = "panelHeaderBottom";
          this.panelHeaderBottom.Size = new System.Drawing.Size(616, 17);
          this.panelHeaderBottom.TabIndex = 15;
          // 
          // panelAppControlBottom
          // 
          this.panelAppControlBottom.Dock = System.Windows.Forms.DockStyle.Right;
          this.panelAppControlBottom.Location = new System.Drawing.Point(538, 0);
          this.panelAppControlBottom.Name = "panelAppControlBottom";
          this.panelAppControlBottom.Size = new System.Drawing.Size(5, 17);
          this.panelAppControlBottom.TabIndex = 15;
          // 
          // labelHeaderNavigationPosition
          // 
          this.labelHeaderNavigationPosition.AutoSize = true;
          this.labelHeaderNavigationPosition.Dock = System.Windows.Forms.DockStyle.Left;
          this.labelHeaderNavigationPosition.Location = new System.Drawing.Point(0, 0);
          this.labelHeaderNavigationPosition.Name = "labelHeaderNavigationPosition";
          this.labelHeaderNavigationPosition.Size = new System.Drawing.Size(103, 13);
          this.labelHeaderNavigationPosition.TabIndex = 14;
          this.labelHeaderNavigationPosition.Text = "Aktive Menüposition";
          this.labelHeaderNavigationPosition.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
          this.winFormTranslator.SetTranslate(this.labelHeaderNavigationPosition, false);
          this.labelHeaderNavigationPosition.Click += new System.EventHandler(this.labelHeaderNavigationPosition_Click);
          // 
          // labelHeaderUser
          // 
          this.labelHeaderUser.AutoSize = true;
          this.labelHeaderUser.Dock = System.Windows.Forms.DockStyle.Right;
          this.labelHeaderUser.Location = new System.Drawing.Point(543, 0);
          this.labelHeaderUser.Name = "labelHeaderUser";
          this.labelHeaderUser.Size = new System.Drawing.Size(73, 13);
          this.labelHeaderUser.TabIndex = 11;
          this.labelHeaderUser.Text = "Kein Benutzer";
          this.labelHeaderUser.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
          this.winFormTranslator.SetTranslate(this.labelHeaderUser, false);
          this.labelHeaderUser.Click += new System.EventHandler(this.labelHeaderUser_Click);
          // 
          // winFormTranslator
          // 
          this.winFormTranslator.ParentForm = this;
          this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
          // 
          // MatrixHeader
          // 
          this.Controls.Add(this.panelHeader);
          this.Name = "MatrixHeader";
          this.Size = new System.Drawing.Size(640, 64);
          this.panelHeader.ResumeLayout(false);
          ((System.ComponentModel.ISupportInitialize)(this.flexPanelHeader)).EndInit();
          this.flexPanelHeader.ResumeLayout(false);
          this.panelHeaderTop.ResumeLayout(false);
          this.panelHeaderTop.PerformLayout();
          ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
          ((System.ComponentModel.ISupportInitialize)(this.flexPanelHeaderMiddle)).EndInit();
          this.flexPanelHeaderMiddle.ResumeLayout(false);
          this.panelHeaderBottom.ResumeLayout(false);
          this.panelHeaderBottom.PerformLayout();
          ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
          this.ResumeLayout(false);
		}
		#endregion
	}
}
