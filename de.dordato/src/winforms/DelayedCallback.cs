using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace de.dordato.winforms
{
	/// <summary>
	/// Raises Elapsed once, Delay milliseconds after the last Trigger. Every Trigger restarts the
	/// delay, so a burst of triggers gives one Elapsed. Trigger may be called from any thread;
	/// Elapsed is raised through WinFormUtils.FireEventSynchronized, so a handler of a control runs
	/// on the control's thread and any other handler on the thread of
	/// WinFormUtils.DefaultSynchronizeInvoke (the main form), if one is set.
	/// </summary>
	[ToolboxItem(true)]
	[DefaultEvent("Elapsed")]
	public class DelayedCallback : System.ComponentModel.Component
	{
		/// <summary>
		/// All callbacks that wait for their delay; ShutDown stops them.
		/// </summary>
		private static readonly List<DelayedCallback> alTriggeredCallbacks = new List<DelayedCallback>();
		private static bool bShutDown = false;
		private static readonly Stopwatch stopwatch = Stopwatch.StartNew();

		private readonly object oLock = new object();
		private System.Threading.Timer timer = null;
		private int _Delay = 500;
		private bool _Enabled = true;
		private bool _Triggered = false;
		/// <summary>
		/// Time (on the stopwatch) at which Elapsed is due. A timer tick before it (the delay was
		/// restarted meanwhile) only reschedules the timer.
		/// </summary>
		private long lDueTime = 0;

		public DelayedCallback()
		{
		}

		public DelayedCallback(System.ComponentModel.IContainer container)
		{
			// Adding to the container disposes this callback along with its owner.
			container.Add(this);
		}

		public DelayedCallback(int nDelay)
		{
			_Delay = nDelay;
		}

		/// <summary>
		/// Milliseconds from the last Trigger to Elapsed. A change applies from the next Trigger.
		/// </summary>
		[DefaultValue(500)]
		[Description("Milliseconds from the last Trigger to the Elapsed event.")]
		public int Delay
		{
			get { return _Delay; }
			set { _Delay = value; }
		}

		/// <summary>
		/// A disabled callback ignores Trigger; disabling it drops a pending Elapsed.
		/// </summary>
		[DefaultValue(true)]
		public bool Enabled
		{
			get { return _Enabled; }
			set
			{
				lock (oLock)
				{
					_Enabled = value;
					if (!value)
					{
						Stop();
					}
				}
			}
		}

		/// <summary>
		/// True from a Trigger until its Elapsed is raised (or the callback is stopped).
		/// </summary>
		[Browsable(false)]
		public bool Triggered
		{
			get { return _Triggered; }
		}

		public event EventHandler Elapsed;

		/// <summary>
		/// Starts the delay, or restarts it if it is running.
		/// </summary>
		public void Trigger()
		{
			lock (oLock)
			{
				if (!_Enabled || bShutDown)
				{
					return;
				}
				int nDelay = Math.Max(0, _Delay);
				lDueTime = stopwatch.ElapsedMilliseconds + nDelay;
				_Triggered = true;
				if (timer == null)
				{
					timer = new System.Threading.Timer(new TimerCallback(timer_Tick), null, nDelay, Timeout.Infinite);
				}
				else
				{
					timer.Change(nDelay, Timeout.Infinite);
				}
			}
			lock (alTriggeredCallbacks)
			{
				if (!alTriggeredCallbacks.Contains(this))
				{
					alTriggeredCallbacks.Add(this);
				}
			}
		}

		private void timer_Tick(object state)
		{
			lock (oLock)
			{
				if (!_Triggered || timer == null)
				{
					return;
				}
				long lRemaining = lDueTime - stopwatch.ElapsedMilliseconds;
				if (lRemaining > 0)
				{
					timer.Change(lRemaining, Timeout.Infinite);
					return;
				}
				// Cleared before Elapsed is raised, so a handler may trigger again.
				_Triggered = false;
			}
			lock (alTriggeredCallbacks)
			{
				alTriggeredCallbacks.Remove(this);
			}
			OnElapsed(EventArgs.Empty);
		}

		protected virtual void OnElapsed(EventArgs e)
		{
			WinFormUtils.FireEventSynchronized(Elapsed, this, e);
		}

		/// <summary>
		/// Drops a pending Elapsed.
		/// </summary>
		private void Stop()
		{
			lock (oLock)
			{
				_Triggered = false;
				if (timer != null)
				{
					timer.Dispose();
					timer = null;
				}
			}
			lock (alTriggeredCallbacks)
			{
				alTriggeredCallbacks.Remove(this);
			}
		}

		/// <summary>
		/// Stops every pending callback and ignores all later triggers (end of the application).
		/// </summary>
		public static void ShutDown()
		{
			DelayedCallback[] callbacks;
			lock (alTriggeredCallbacks)
			{
				bShutDown = true;
				callbacks = alTriggeredCallbacks.ToArray();
			}
			foreach (DelayedCallback callback in callbacks)
			{
				callback.Stop();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Stop();
			}
			base.Dispose(disposing);
		}
	}
}
