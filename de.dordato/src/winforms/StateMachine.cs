using System;
using System.Threading;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace de.dordato.winforms {

	/// <summary>A simple component to implement a state machine<br></br>
	/// which can periodically invoke sub state machines.</summary>
	[DefaultEventAttribute("StateMachineCycle")]
	public class StateMachine : Component
	{
		#region public members

		/// <summary>A new component is constructed with the specified container.
		///	<br></br> The component is added to the container.</summary>
		public StateMachine( System.ComponentModel.IContainer container )
		{
			// The clock starts at construction, so elapsed time is measured even while State is
			// still "".
			_TimeAtRecentStateChange = System.Environment.TickCount;
			container.Add( this );
			InitializeComponent();
		}

		/// <summary>A new component is constructed without an explicit container.</summary>
		public StateMachine()
		{
			_TimeAtRecentStateChange = System.Environment.TickCount;
			InitializeComponent();
		}

		/// <summary>Clean up any resources being used.</summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing components also disposes the timer, which stops further ticks.
			if ( disposing )
				if ( components != null )
					components.Dispose();

			base.Dispose( disposing );
		}

		/// <summary>Start the StateMachine (i.e. its Timer).</summary>
		public void Start()
		{
			timer.Enabled = true;
		}

		/// <summary>Stop the StateMachine (i.e. its Timer).</summary>
		public void Stop()
		{
			timer.Enabled = false;
		}

		/// <summary>Remove all queued commands and return to the generic "" state.</summary>
		public void Reset()
		{
			lock ( dummyLockObject )
				alCommandArgsFifo.Clear();

			State = "";
		}

		/// <summary>Current state of the StateMachine.</summary>
		public string State
		{
			get { return _State; }
			set
			{
				// Assigning the current value raises no event and keeps the timestamp, so the
				// elapsed time keeps growing.
				if ( value != _State )
				{
					_State = value;
					_TimeAtRecentStateChange = System.Environment.TickCount;
					OnStateChanged( EventArgs.Empty );
				}
			}
		}


		/// <summary>List of queued commands. Each command may represent a sub state machine with
		/// its state machine code to be called at periodic intervals.</summary>
		public StateMachineCommandArgs[] StateMachineCommandArgs
		{
			get
			{
                StateMachineCommandArgs[] args;

                // Returns a copy, which callers may iterate without the lock. Later queue changes
                // do not affect it.
                lock(this.dummyLockObject)
                    args = alCommandArgsFifo.ToArray();

                return args;
			}
		}


		/// <summary>This event is raised if the StateMachine has entered a new state.<br></br>
		/// Use <see cref="State"/> property to determine the current state.</summary>
		public event System.EventHandler StateChanged;

		/// <summary>Raise this event if the StateMachine has entered a new state.</summary>
		/// <param name="e">Optional <see cref="System.EventArgs"/>.</param>
		protected virtual void OnStateChanged( EventArgs e )
		{
			if ( StateChanged != null ) StateChanged( this, e );
		}

        /// <summary>Interaction with the State Machine.<br></br>
		/// The StateMachine must contain a generic state (i.e. the "" state), which checks the actual contents of the command FIFO-Queue.
        /// It does so by periodically calling <see cref="StateMachineCommandArgs"/>.
        /// <br></br>Judge the situation by examining the number of queued commands and by examining the value of <see cref="TimeSinceRecentStateChange"/>.<br></br>
		/// If a new <see cref="StateMachineCommandArgs"/> shall be added, use <see cref="AddCommand"/> or <see cref="InsertCommand"/>.
		/// <br></br> Use a <see cref="State"/>-name per new <see cref="StateMachineCommandArgs"/>, in order to create a new StateMachine.
		/// Use the <see cref="State"/> mechanism if you wish sub state machines.<br></br>
		/// This code has to be thread safe. The code reader is responzible for achieving this.
		/// </summary>
		public event StateMachineCycleMethod StateMachineCycle;

		/// <summary>
		/// Access to the internal <see cref="System.Windows.Forms.Timer"/>.
		/// </summary>
		[Browsable(false)]
		public System.Windows.Forms.Timer Timer
		{
			get { return timer; }
		}

		/// <summary>Cycle time in milliseconds.</summary>
		[Description( "Cycle time in milliseconds." )]
		public int Interval
		{
			get { return timer.Interval; }
			// The Windows Forms timer rejects values below 1.
			set { timer.Interval = value; }
		}


		/// <summary>What long is it in millisecs since the <see cref="State"/> has been changed?
		/// <br></br>Read only.</summary>
		public int TimeSinceRecentStateChange
		{
			// In the default unchecked context the subtraction wraps along with TickCount. A start
			// of int.MaxValue-100 and a now of int.MinValue+50 still give 151 ms.
			get { return System.Environment.TickCount - _TimeAtRecentStateChange; }
        }


        #endregion public members




        #region private members

        /// <summary>The State is can be of any string!</summary>
        private string _State = "";

		/// <summary>Whenever the <see cref="State"/> changes, this variable is set to <see cref="System.Environment.TickCount"/>.</summary>
		private int _TimeAtRecentStateChange;

        int nTimer_Tick_CallCount = 0;

        #endregion private members



        private System.Windows.Forms.Timer timer;
        private System.ComponentModel.IContainer components;

		private List<StateMachineCommandArgs> alCommandArgsFifo = new List<StateMachineCommandArgs>();

        private object dummyLockObject = new object(); // used only to lock stuff, nothing more.


		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.timer = new System.Windows.Forms.Timer(this.components);
			// 
			// timer
			// 
            this.timer.Interval = 500;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
		}

		/// <summary>
		/// Windows Forms timer ticks run on the UI thread, so a nested tick can only occur if a
		/// handler pumps messages. The counter check above then makes that nested tick return at
		/// once, so cycles never run inside another cycle.
		/// </summary>
		private void timer_Tick( object sender, EventArgs e )
		{
			// StateMachineCycle-Methods must not be reentrent, bit the following line is to ensure a robust code only.
			if ( nTimer_Tick_CallCount > 0 ) return;

			nTimer_Tick_CallCount++;

			try {
				// Here the call back methods will add the new state to the FIFO-Queue.
				if ( StateMachineCycle != null )
				{
					// Chained state changes run back to back, so A->B->C handles three states in
					// one tick instead of waiting two more 500 ms intervals. The cap of ten keeps
					// a handler that always changes state from holding the UI thread.
					for ( int i = 0;  i < 10; i++ ) // call max 10 times as long as the state keeps changing.
					{
						// Only this snapshot is compared, so a handler that goes A->B->A within
						// one call counts as unchanged and the loop stops.
						string stateAnsSendToCallEventHandlerFunction = this.State;

						StateMachineCycle( this );

						// the status has not been changed? wait for next cycle:
						if ( State == stateAnsSendToCallEventHandlerFunction ) break;
					}
				}
			}
			finally
			{
				// Decremented in finally so that a throwing handler cannot leave the count above
				// zero, which would skip every later tick.
				nTimer_Tick_CallCount--;
			}
		}

		/// <summary>This method has to be called from within the <see cref="StateMachineCycle"/> handler.
		/// Add new states to the FIFO-Queue.</summary>
		/// <param name="stateMachineCommandArgs"></param>
		public void AddCommand( StateMachineCommandArgs stateMachineCommandArgs )
		{
			lock ( dummyLockObject ) alCommandArgsFifo.Add( stateMachineCommandArgs );
		}

		/// <summary>This method shall be called from within the <see cref="StateMachineCycle"/> handler,
		/// for implemetning mechanisms which are not FIFO.<br></br>
		/// This method inserts at the beginning of the FIFO</summary>
		/// <param name="stateMachineCommandArgs"></param>
		public void InsertCommand( StateMachineCommandArgs stateMachineCommandArgs )
		{
			// The inserted command becomes the next one returned by PeekCommand and RemoveCommand.
			lock ( dummyLockObject ) alCommandArgsFifo.Insert( 0, stateMachineCommandArgs );
		}


		/// <summary>This method removes the beginning of the FIFO and returns it. (FIFO)</summary>
		/// <returns>This method returns null if no states are queued.</returns>
		public StateMachineCommandArgs RemoveCommand()
		{
			StateMachineCommandArgs stateMachineCommandArgs = null;

            lock (dummyLockObject)
            {

                // AddCommand accepts null, so a null result does not prove that the queue is
                // empty.
                if ( alCommandArgsFifo.Count > 0 )
                {
                    stateMachineCommandArgs = alCommandArgsFifo[ 0 ];
                    alCommandArgsFifo.RemoveAt( 0 );
                }
            }

            return stateMachineCommandArgs;
		}

		/// <summary>
		/// Remove all commands from StackMachineCommandFIFO. Usually used if a big state machine run failed to finish caused by any error.
		/// </summary>
		/// <returns>Number of commands in FIFO before removing all entries.</returns>
		public int RemoveAllCommands()
		{
			lock ( this.dummyLockObject )
			{
				// Counting and clearing under one lock makes the returned count match exactly what
				// was removed.
				int numberOfCommands = this.alCommandArgsFifo.Count;
				this.alCommandArgsFifo.Clear();
				return numberOfCommands;
			}
		}

		/// <summary>This method returns the next state in the FIFO-Queue.
		/// The state will be left in the queue.</summary>
		/// <returns>This method returns null if no states are queued.</returns>
		public StateMachineCommandArgs PeekCommand()
		{
			StateMachineCommandArgs stateMachineCommandArgs = null;

			lock ( dummyLockObject )
			{
				if ( alCommandArgsFifo.Count > 0 )
					stateMachineCommandArgs = alCommandArgsFifo[ 0 ];
			}

			return stateMachineCommandArgs;
		}
	}

}
