/*
 * Shows a start page with a logo image stretched from the class's resources above two centred text
 * labels; the constructor builds these controls and Dispose releases their container.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Keeps this page out of the designer toolbox.
	/// </summary>
	[ToolboxItem(false)]
	public class PageMatrixStartPage : Page
	{
		private System.Windows.Forms.PictureBox pictureBoxMatrixLogo;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelMessage;
	
		private System.ComponentModel.IContainer components;

		public PageMatrixStartPage()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			// The component container is released only on an explicit Dispose, not from a
			// finalizer.
			if( disposing )
			{
				if(components != null)
				{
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
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PageMatrixStartPage));
			this.pictureBoxMatrixLogo = new System.Windows.Forms.PictureBox();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// pictureBoxMatrixLogo
			// 
			this.pictureBoxMatrixLogo.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxMatrixLogo.Image")));
			this.pictureBoxMatrixLogo.Location = new System.Drawing.Point(176, 104);
			this.pictureBoxMatrixLogo.Name = "pictureBoxMatrixLogo";
			this.pictureBoxMatrixLogo.Size = new System.Drawing.Size(304, 60);
			this.pictureBoxMatrixLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxMatrixLogo.TabIndex = 0;
			this.pictureBoxMatrixLogo.TabStop = false;
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(40, 184);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(578, 40);
			this.labelTitle.TabIndex = 1;
			this.labelTitle.Text = "Matrix Framework";
			this.labelTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(40, 232);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(578, 40);
			this.labelMessage.TabIndex = 1;
			this.labelMessage.Text = "All rights by Example Controls Inc., Sampletown.";
			this.labelMessage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
			// 
			// PageMatrixStartPage
			// 
			this.Controls.Add(this.labelTitle);
			this.Controls.Add(this.pictureBoxMatrixLogo);
			this.Controls.Add(this.labelMessage);
			this.Name = "PageMatrixStartPage";
			this.Size = new System.Drawing.Size(664, 376);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
