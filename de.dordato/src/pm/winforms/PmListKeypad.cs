using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary description for PmListKeypad.
	/// </summary>
	[ToolboxItem(false)]
	public class PmListKeypad : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.Label label1;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PmListKeypad()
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
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Top;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(416, 56);
			this.label1.TabIndex = 0;
			this.label1.Text = "label1";
			// 
			// PmListKeypad
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1});
			this.Name = "PmListKeypad";
			this.Size = new System.Drawing.Size(416, 216);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
