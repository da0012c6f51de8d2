namespace de.dordato.pm.winforms
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
  using System.Windows.Forms;

  /// <summary>
	/// Summary description for PviHelperForm.
	/// </summary>
	public class PviHelperForm : System.Windows.Forms.Form
	{
		
    #region Membervariablen

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;


    /// <summary>
    /// Thread that runs this form's message loop; aborted in DeInit.
    /// </summary>
    private System.Threading.Thread threadPvi;


		/// <summary>
		/// Count of Instances of classes.
		/// </summary>
		static private int nInstanceCount = 0;


		/// <summary>
		/// Delegate to message function.
		/// </summary>
		public WndProcDelegate WndProcDelegate = null;

		#endregion

    #region Konstruktor

    /// <summary>
    /// The static count is shared by all instances and is only used to give each helper thread a
    /// distinct name.
    /// </summary>
    public PviHelperForm()
    {
			// Count instances.
			nInstanceCount++;
    }

    #endregion

    #region Dispose


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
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

    #endregion


    #region Generated Code
    
		private void InitializeComponent()
		{
      this.components = new System.ComponentModel.Container();
      this.SuspendLayout();
      // 
      // PviHelperForm
      // 
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.ClientSize = new System.Drawing.Size(168, 125);
      this.MaximizeBox = false;
      this.Name = "PviHelperForm";
      this.ShowInTaskbar = false;
      this.Text = "PviHelperForm";
      this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
      this.ResumeLayout(false);
    }
    #endregion

    #region Threads

    /// <summary>
    /// Runs on the helper thread, so the window's message loop belongs to that thread rather than
    /// the creating one.
    /// </summary>
    private void RunFormPvi()
    {
      this.InitializeComponent();
      System.Windows.Forms.Application.Run( this );
    }
    #endregion



    /// <summary>
    /// Initializes the produced control.
    /// </summary>
    public void Init()
    {
			// Create control first.
      this.CreateControl();

      // Mono's X11 driver serves the one display connection from every thread that runs a message
      // loop, and its keyboard code (input contexts) runs there unguarded: a second loop crashes
      // libX11 (XFilterEvent) or hangs the UI thread. There the window belongs to the calling (UI)
      // thread, whose loop dispatches the driver's messages.
      if (Environment.OSVersion.Platform == PlatformID.Unix)
      {
        this.InitializeComponent();
        this.CreateHandle();
        return;
      }

      // The form runs in its own message loop on a separate thread at raised priority.
      threadPvi = new System.Threading.Thread( new System.Threading.ThreadStart (RunFormPvi) );
			threadPvi.Name = "PviHelperForm.RunFormPvi"+nInstanceCount.ToString();
		  threadPvi.Priority = System.Threading.ThreadPriority.AboveNormal;
      threadPvi.Start();
      // Gives the helper thread time to start its message loop before Init returns; no other wait
      // is done.
      System.Threading.Thread.Sleep( 100 );

    }



    /// <summary>
    /// Deinitialize de class.
    /// </summary>
    public void DeInit()
    {
      // Abort errors are ignored so the instance count is always decremented.
      try
      {
        // abort thread
        if ( threadPvi != null ) threadPvi.Abort();
      }
      catch {};

			// Counting.
			nInstanceCount--;
    }





		/// <summary>
		/// Overwritten window procedure.
		/// This method allows to collect every message.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message WndMsg)
		{
			// Set default result.
			bool bResult = false;

			// Execute delegation if one is given.
			if (this.WndProcDelegate != null)
			{
				// This returns false as default, so the result will equal false,
				// if no delegation is given.
				bResult = this.WndProcDelegate(ref WndMsg);
			}

			// Call default operation if the delegate don't wants a result.
			if (bResult == false)
			{
				// Does Windows messages.
				base.WndProc (ref WndMsg);
			}
		}





    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);

      // Keeps the helper window minimized; any restore or maximize is undone immediately.
      if ( this.WindowState != System.Windows.Forms.FormWindowState.Minimized )
        this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
    }

  }
}
