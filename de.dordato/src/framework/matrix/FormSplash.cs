/*
 * Shows a borderless 640x480 splash window, centered on screen, with a stretched picture above a
 * status label and a progress bar. After the form loads it subscribes to the progress monitor in
 * MF.Services. Each ProgressChanged notification then copies the monitor's current task name into
 * the label and that monitor's first entry's complete and current values into the bar.
 */
namespace de.dordato.framework.matrix
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;
	
	using de.dordato.tl;
	
	using de.dordato.winforms;
	using de.dordato.pm.winforms;
	using de.dordato.tl.winforms;
	
	using winforms = de.dordato.winforms;
	
	
	
	public class FormSplash : System.Windows.Forms.Form 
	{
		private System.Windows.Forms.ProgressBar progressBarTask;
		private System.Windows.Forms.Label labelCurrentTask;
		private System.Windows.Forms.PictureBox pictureBoxPritevelHG;
		private System.ComponentModel.Container components = null;
		
		
		#region ctor/dtor
		public FormSplash()
		{
			// this call is required by the Win Form Designer
			InitializeComponent();
		}
		#endregion
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(FormSplash));
			this.progressBarTask = new System.Windows.Forms.ProgressBar();
			this.labelCurrentTask = new System.Windows.Forms.Label();
			this.pictureBoxPritevelHG = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// progressBarTask
			// 
			this.progressBarTask.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.progressBarTask.BackColor = System.Drawing.Color.Teal;
			this.progressBarTask.Location = new System.Drawing.Point(0, 456);
			this.progressBarTask.Name = "progressBarTask";
			this.progressBarTask.Size = new System.Drawing.Size(640, 24);
			this.progressBarTask.TabIndex = 0;
			this.progressBarTask.Value = 50;
			// 
			// labelCurrentTask
			// 
			this.labelCurrentTask.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.labelCurrentTask.Location = new System.Drawing.Point(0, 424);
			this.labelCurrentTask.Name = "labelCurrentTask";
			this.labelCurrentTask.Size = new System.Drawing.Size(640, 32);
			this.labelCurrentTask.TabIndex = 1;
			this.labelCurrentTask.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// pictureBoxPritevelHG
			// 
			this.pictureBoxPritevelHG.Anchor = ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.pictureBoxPritevelHG.Image = (System.Drawing.Image)(resources.GetObject("pictureBoxPritevelHG.Image"));
			this.pictureBoxPritevelHG.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxPritevelHG.Name = "pictureBoxPritevelHG";
			this.pictureBoxPritevelHG.Size = new System.Drawing.Size(640, 424);
			this.pictureBoxPritevelHG.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxPritevelHG.TabIndex = 2;
			this.pictureBoxPritevelHG.TabStop = false;
			// 
			// FormSplash
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.SystemColors.Window;
			this.ClientSize = new System.Drawing.Size(640, 480);
			this.Controls.Add(this.pictureBoxPritevelHG);
			this.Controls.Add(this.labelCurrentTask);
			this.Controls.Add(this.progressBarTask);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormSplash";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FormSplash";
			this.ResumeLayout(false);
		}
		#region Methods
		
		protected override void OnLoad (System.EventArgs e)
		{
			base.OnLoad( e );
			

			//Register for progress notifications
			MF.Services.ProgressMonitor.ProgressChanged +=  new EventHandler( ProgressMonitor_ProgressChanged );
		}


		private void ProgressMonitor_ProgressChanged( object sender, EventArgs e )
		{
			// Holds the monitor's lock while reading the count, name and values, so other code
			// locking the same object cannot change them between these reads.
			lock( MF.Services.ProgressMonitor )
			{
				//Update Progressbar
				int iTaskCount = MF.Services.ProgressMonitor.TaskCount;

				// With no tasks, the label and bar keep whatever they last showed.
				if( iTaskCount > 0 )
				{
					labelCurrentTask.Text = MF.Services.ProgressMonitor.GetTaskName();

					progressBarTask.Minimum = 0;
					// Maximum is set before Value because a ProgressBar throws when Value lies
					// outside Minimum..Maximum; for example, with Maximum 10 the old Value 50
					// would be rejected.
					progressBarTask.Maximum = MF.Services.ProgressMonitor.GetCompleteValue( 0 );
					progressBarTask.Value = MF.Services.ProgressMonitor.GetCurrentValue( 0 );
					
                }
			}
		}
		#endregion
	}
}
