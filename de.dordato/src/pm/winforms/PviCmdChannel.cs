/*
 * Sends integer commands to a target through two process values, a command value and a ready
 * value, using a handshake run on a background thread. Init stores the data view and the two ids
 * and starts the thread, and TransferCommand queues commands. Tick polls every 10 ms: it writes
 * the next queued command, waits for ready to become nonzero, clears the command, then waits for
 * ready to return to zero before taking the next one. If either wait exceeds 30 seconds, TimeOut
 * is raised, and each change of the derived channel state raises PviCmdChannelStateChanged.
 */
using System;
using System.Threading;
using System.Collections;
using System.Windows.Forms;
using de.dordato.pm.core;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
	public class PviCmdChannel
	{
		/* Private Section */
		private PmDataView _PmDataView = null;
		private QualifiedPmId _QualifiedPmIdCmd = null;
		private QualifiedPmId _QualifiedPmIdRdy = null;		
		private int _RecentTimeOutCommand = 0;
		private int _RecentCommand = 0;
		private PviCmdChannelState _PviCmdChannelState = PviCmdChannelState.Idle;
		/// <summary>
		/// Queue shared between caller threads and the tick thread, always accessed under its
		/// SyncRoot lock; commands are sent first in, first out.
		/// </summary>
		private ArrayList alCommands = new ArrayList();	//stores ints as commands		
		/// <summary>
		/// Handshake step: 0 idle, 1 waiting for ready to become nonzero, 2 waiting for ready to
		/// return to zero.
		/// </summary>
		private int nState = 0;
		/// <summary>
		/// Start of the current timeout window, as Environment.TickCount; states 1 and 2 share one
		/// window unless state 1 times out.
		/// </summary>
		private int nCmdLastIdleTime;
		private int nCmdTimeOutMs = 30000;  //30 seconds
		private Thread threadTick = null;
		private int nCycleTime = 20;
		/// <summary>
		/// Set by the first TransferCommand and cleared by DeInit; while false the thread only
		/// sleeps and never touches the data view.
		/// </summary>
		private bool bEnabled = false;
        
		public PviCmdChannel()
		{			
		}

		/// <summary>
		/// Calling Init again aborts any running thread before starting a new one, and the state
		/// event fires once so listeners see the current state.
		/// </summary>
		public void Init(PmDataView pmDataView, int nCycleTime, QualifiedPmId qualifiedPmIdCmd, QualifiedPmId qualifiedPmIdRdy)
		{
			this.nCycleTime = nCycleTime;

			_PmDataView = pmDataView;
			_QualifiedPmIdCmd = qualifiedPmIdCmd;
			_QualifiedPmIdRdy = qualifiedPmIdRdy;

			if (threadTick != null)
			{
				threadTick.Abort();
				threadTick = null;
			}

			threadTick = new Thread(new ThreadStart(Tick));
			threadTick.IsBackground = true;
			threadTick.Start();

			OnPviCmdChannelStateChanged(EventArgs.Empty);
		}		

		/// <summary>
		/// Queued commands stay in the list; a later TransferCommand sets bEnabled again but
		/// nothing is sent until Init starts a new thread.
		/// </summary>
		public void DeInit()
		{			
			bEnabled = false;
			if (threadTick != null)
			{
				threadTick.Abort();
				threadTick = null;
			}
		}		
		
		public PmDataView PmDataView
		{
			get { return _PmDataView; }
		}

		public QualifiedPmId QualifiedPmIdCmd
		{
			get { return _QualifiedPmIdCmd; }
		}

		public QualifiedPmId QualifiedPmIdRdy
		{
			get { return _QualifiedPmIdRdy; }
		}

		/// <summary>
		/// Zero means "no command" on the command value, so it is rejected; Tick only writes
		/// positive values and drops negative ones when it dequeues them.
		/// </summary>
		public void TransferCommand(int nCommand)
		{
			if (nCommand == 0)
			{
				throw new ArgumentException("Command must not be 0");
			}

			lock(alCommands.SyncRoot)
			{
				alCommands.Add(nCommand);
			}

			bEnabled = true;
		}		

		/// <summary>
		/// Counts only commands still queued, not the one currently in the handshake.
		/// </summary>
		public int PendingCommandCount
		{
			get 
			{
				lock(alCommands.SyncRoot)
				{
					return alCommands.Count;
				}
			}
		}

		public int RecentTimeOutCommand
		{
			get { return _RecentTimeOutCommand; }
		}

		public int RecentCommand
		{
			get { return _RecentCommand; }
		}		
		
		public event EventHandler TimeOut;
		/// <summary>
		/// Raised on the tick thread, and any exception from a handler is swallowed by Tick's
		/// catch-all.
		/// </summary>
		protected virtual void OnTimeOut(EventArgs e)
		{		
			if (TimeOut != null)
			{
				TimeOut(this, e);
			}
		}

		public PviCmdChannelState PviCmdChannelState
		{
			get { return _PviCmdChannelState; }
		}

		public event EventHandler PviCmdChannelStateChanged;
		protected virtual void OnPviCmdChannelStateChanged(EventArgs e)
		{		
			WinFormUtils.FireEventSynchronized(PviCmdChannelStateChanged, this, e);			
		}

		private void Tick()
		{
			while (true)
			{
				try
				{
					if (bEnabled)
					{					
						// Unchecked int subtraction keeps the difference right across TickCount
						// wraparound; for example, a window started at 1000 and checked at 31500
						// gives 30500, which is over 30000, so it times out.
						int nDuration = System.Environment.TickCount - nCmdLastIdleTime;

						switch (nState)
						{
							case 0:	//idle, get next command
							{													
								//record last idle time
								nCmdLastIdleTime = System.Environment.TickCount;
			
								//get next command
								int nCommand = 0;
								lock (alCommands.SyncRoot)
								{
									if (alCommands.Count > 0)
									{
										nCommand = (int) alCommands[0];
										alCommands.RemoveAt(0);
									}
								}
								
								//trans and wait								
								if (nCommand > 0)
								{
                                    PmDataView.SetIntValue(QualifiedPmIdCmd.ToString(), 0, nCommand);
									_RecentCommand = nCommand;
									nState = 1;
								}
							}
								break;
							case 1:	//wait for cmd rdy!=0(ok) or timeout
							{
                                int nCmdRdy = PmDataView.GetIntValue(QualifiedPmIdRdy.ToString(), 0);
								if (nCmdRdy != 0)
								{
                                    // Clearing the command acknowledges the target; state 2 then
                                    // waits for the target to drop ready.
                                    PmDataView.SetIntValue(QualifiedPmIdCmd.ToString(), 0, 0);
									nState = 2;                                
								}
								else if (nDuration > nCmdTimeOutMs)
								{									
									// Restarting the window here gives state 2 its own full 30
									// seconds after a state 1 timeout.
									nCmdLastIdleTime = System.Environment.TickCount;
                                    // Read back before clearing, so this holds what was on the
                                    // command value when the target never answered.
                                    _RecentTimeOutCommand = PmDataView.GetIntValue(QualifiedPmIdCmd.ToString(), 0);
                                    PmDataView.SetIntValue(QualifiedPmIdCmd.ToString(), 0, 0);
									nState = 2;
									OnTimeOut(EventArgs.Empty);
								}
							}
								break;
							case 2:	//wait for cmd rdy=0(confirmed) or timeout
							{
                                int nCmdRdy = PmDataView.GetIntValue(QualifiedPmIdRdy.ToString(), 0);
								if (nCmdRdy == 0)
								{
									nState = 0;
								}
								else if (nDuration > nCmdTimeOutMs)
								{									
									// Zero marks a timeout while waiting for ready to drop, as
									// opposed to a state 1 timeout, which records the command.
									_RecentTimeOutCommand = 0;
									nState = 0;
									OnTimeOut(EventArgs.Empty);
								}
							}
								break;
						}

						//fire state event (only when changed!)
						try
						{
                            PviCmdChannelState newState;
                            // A window longer than 10 seconds reports Active whatever the step;
                            // for example, 12000 ms spent in state 1 shows Active, not
                            // WaitForTargetStart.
                            bool bActive = (nDuration > 10000);
                            if (!bActive)
                            {
                                switch (this.nState)
                                {
                                    case 0:
                                        newState = PviCmdChannelState.Idle;
                                        break;
                                    case 1:
                                        newState = PviCmdChannelState.WaitForTargetStart;
                                        break;
                                    case 2:
                                        newState = PviCmdChannelState.WaitForTargetEnd;
                                        break;
                                    default:
                                        newState = PviCmdChannelState.Active;
                                        break;
                                }
                            }
                            else
                            {
                                newState = PviCmdChannelState.Active;
                            }

                            if (newState != _PviCmdChannelState)
                            {
                                _PviCmdChannelState = newState;
                                OnPviCmdChannelStateChanged(EventArgs.Empty);
                            }
						}
						catch
						{}
						
						//wait for next cycle
						System.Threading.Thread.Sleep(10);	
					}
					else
					{
						//idle
						System.Threading.Thread.Sleep(20);
					}
				}
				catch (ThreadAbortException)
				{
					// Thrown when Init or DeInit aborts the thread; other exceptions are swallowed
					// and the loop continues at once without sleeping.
					return;
				}
				catch
				{}
			}
		}
	}
}
