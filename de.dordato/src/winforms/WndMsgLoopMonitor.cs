/*
 * Measures how long the window message loop goes without running, and feeds the result into the
 * shared StatisticalValue named "WndMsgLoopMonitor". A Windows Forms timer ticking every 43 ms on
 * the UI thread stamps Environment.TickCount. While enabled, a highest-priority background thread
 * wakes every 100 ms and records the milliseconds since the last stamp. A blocked UI thread stops
 * the stamps, so the recorded gap grows.
 */
using System;
using de.dordato.util;

namespace de.dordato.winforms
{
	/// <summary>
	/// Summary description for WndMsgLoopMonitor.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class WndMsgLoopMonitor : System.ComponentModel.Component
	{
		private System.Windows.Forms.Timer timer1;
		private System.ComponentModel.IContainer components;

		int					nTickCountAtTimerIR;
		StatisticalValue	statisticalValue;
		

		// thread variables
		System.Threading.Thread thread;
		bool		bTerminateThread = false;
		bool		bThreadTerminated = true;


		public WndMsgLoopMonitor(System.ComponentModel.IContainer container)
		{
		///
		/// Required for Windows.Forms Class Composition Designer support
		///
			container.Add(this);
			InitializeComponent();
			Initialize();
		}

		public WndMsgLoopMonitor()
		{
			InitializeComponent();
			Initialize();
		}

		private void Initialize()
		{
			statisticalValue = StatisticalValues.Instance["WndMsgLoopMonitor"];
			// The thread runs from construction until Dispose, idling while Enabled is false.
			thread = new System.Threading.Thread(new System.Threading.ThreadStart(ThreadFunction));
			thread.Priority = System.Threading.ThreadPriority.Highest;
			thread.Name = "WndMsgLoopMonitor";
			thread.Start();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}

				bTerminateThread = true;
				// Waits for ThreadFunction's finally block, so the thread has left its loop before
				// the component goes away.
				while (!bThreadTerminated)
				{
					System.Threading.Thread.Sleep(1);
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
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.timer1.Interval = 43;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
		}
		#endregion

		private void timer1_Tick(object sender, System.EventArgs e)
		{
			nTickCountAtTimerIR = Environment.TickCount;
		}

		private void ThreadFunction()
		{
			try
			{
				bTerminateThread = false;
				bThreadTerminated = false;
				while (!bTerminateThread)
				{
					if (!Enabled)
					{
						try
						{
							// The sleeps are wrapped because setting Enabled interrupts the
							// thread; the ThreadInterruptedException is swallowed and the loop
							// re-checks its state.
							System.Threading.Thread.Sleep(500);
						}
						catch
						{
						}
					}
					else
					{
						try
						{
							System.Threading.Thread.Sleep(100);
						}
						catch
						{
						}
						// In the default unchecked context, int subtraction keeps the difference
						// correct across TickCount wraparound; a 2 s stall shows as about 2000.
						int diff = Environment.TickCount - nTickCountAtTimerIR;
						statisticalValue.AddValue(diff);
					}
				}
			}
			finally
			{
				bThreadTerminated = true;
			}
		}

		bool _Enabled = false;
		public bool Enabled
		{
			get
			{
				return _Enabled;
			}
			set
			{
				if (_Enabled != value)
				{
					_Enabled = value;
					timer1.Enabled = _Enabled;
					if (_Enabled)
					{
						// Resets the stamp so the first sample leaves out the time spent disabled,
						// then interrupts the 500 ms sleep so sampling starts at once.
						nTickCountAtTimerIR = Environment.TickCount;
						thread.Interrupt();
					}
				}
			}
		}
	}
}
