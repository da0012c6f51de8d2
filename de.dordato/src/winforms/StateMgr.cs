/*
 * Brings a set of jobs, each tied to an integer level, up or down toward a requested level by
 * running their init or de-init callbacks on thread-pool threads. Each added job sits in one of
 * four lists guarded by one lock, and moves between them as work is queued and finishes.
 * DriveStateChange queues the work for the next level. Each finished job triggers RefreshState,
 * which recomputes CurrentState from the lists and triggers DriveStateChange again while the
 * requested level is not reached. Both steps run through delayed callbacks with Delay 20, and
 * property changes are reported through WinFormUtils.FireEventSynchronized.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;


namespace de.dordato.winforms
{
	public class StateMgr
	{
		private int _CurrentState = 0;
		private int _RequestedState = 0;
		/// <summary>
		/// 0 means no force-down is active; a nonzero value caps RequestedState until RefreshState
		/// sees CurrentState at or below it and clears it.
		/// </summary>
		private int _ForceDownState = 0;
		private int _NextState = 0;
		private int _OpenJobCount = 0;

		private DelayedCallback _DelayedCallbackRefreshState = null;
		private readonly object oDelayedCallbackRefreshStateLockObject = new object();
		private DelayedCallback _DelayedCallbackDriveStateChange = null;
		private readonly object oDelayedCallbackDriveStateChangeLockObject = new object();

		private readonly object oJobListsLockObject = new object();
		/// <summary>
		/// Every insert is followed by a Sort, so each list stays ascending by Job.State (see
		/// CompareTo): index 0 is the lowest level and the last index the highest. All reads and
		/// writes happen under oJobListsLockObject.
		/// </summary>
		private readonly List<Job> JobListNotInitialized = new List<Job>();
		private readonly List<Job> JobListInitializing = new List<Job>();
		private readonly List<Job> JobListInitialized = new List<Job>();
		private readonly List<Job> JobListDeInitializing = new List<Job>();

		public StateMgr() {
		}

		/// <summary>
		/// New jobs start uninitialised. RefreshState runs at once on the caller's thread, so
		/// CurrentState and OpenJobCount reflect the new job, and then the drive step is scheduled
		/// to start its init if the requested level covers it.
		/// </summary>
		public void AddJob(Job job) {
			lock (oJobListsLockObject) {
				JobListNotInitialized.Add(job);
				JobListNotInitialized.Sort();
			}
			RefreshState();
			DelayedCallbackDriveStateChange.Trigger();
		}

		public int CurrentState {
			get {
				return _CurrentState;
			}
			private set {
				// Only a real change raises CurrentStateChanged, which the three-argument
				// FireEventSynchronized posts without blocking to each handler's thread when
				// marshalling is needed.
				if (value != _CurrentState) {
					_CurrentState = value;
					WinFormUtils.FireEventSynchronized(CurrentStateChanged, this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler CurrentStateChanged;

		public int RequestedState {
			get {
				// The force-down level wins only when it is lower: with _RequestedState 5 and
				// _ForceDownState 2 this returns 2; with _ForceDownState 0 it returns 5.
				if (_ForceDownState != 0 && _ForceDownState < _RequestedState) {
					return _ForceDownState;
				} else {
					return _RequestedState;
				}
			}
		}

		public void ForceDown(int nNewState) {
			// A force-down is accepted only below CurrentState and below any force-down already
			// active, so repeated calls can only lower the cap.
			if ((_ForceDownState == 0 || nNewState < _ForceDownState) && nNewState < CurrentState) {
				_ForceDownState = nNewState;
				DelayedCallbackDriveStateChange.Trigger();
			}
		}

		public void RequestState(int nNewState) {
			// Stores the request and schedules the drive step; no job moves synchronously here.
			_RequestedState = nNewState;
			DelayedCallbackDriveStateChange.Trigger();
		}

		public int NextState {
			get {
				return _NextState;
			}
			private set {
				if (value != _NextState) {
					_NextState = value;
					WinFormUtils.FireEventSynchronized(NextStateChanged, this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler NextStateChanged;

		public int OpenJobCount {
			get {
				return _OpenJobCount;
			}
			private set {
				if (value != _OpenJobCount) {
					_OpenJobCount = value;
					WinFormUtils.FireEventSynchronized(OpenJobCountChanged, this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler OpenJobCountChanged;

		public static event de.dordato.util.StringEventHandler ErrorOccurred;

		/// <summary>
		/// Derives CurrentState from the lists the jobs are in, without moving any job. Going up, a
		/// level counts as reached only when no job at that level is still open: with jobs at 1, 2,
		/// 2 and 3, request 3, and jobs 1 and one 2 initialised, open is [2, 3], the done 2 is
		/// dropped because it equals the lowest open level, and CurrentState becomes 1.
		/// </summary>
		private void RefreshState() {
			int nNewState = CurrentState;
			if (RequestedState > CurrentState) {
				List<Job> listOpenJobs = new List<Job>();
				List<Job> listDoneJobs = new List<Job>();
				lock (oJobListsLockObject) {
					listOpenJobs.AddRange(JobListNotInitialized);
					listOpenJobs.AddRange(JobListInitializing);
					listOpenJobs.AddRange(JobListDeInitializing);
					listDoneJobs.AddRange(JobListInitialized);
				}
				listOpenJobs.Sort();
				listDoneJobs.Sort();
				OpenJobCount = listOpenJobs.Count;
				if (listOpenJobs.Count > 0) {
					while (listDoneJobs.Count > 0 && listDoneJobs[listDoneJobs.Count - 1].State == listOpenJobs[0].State) {
						listDoneJobs.RemoveAt(listDoneJobs.Count - 1);
					}
					// If every open job lies above the requested level, the request is already
					// met.
					if (listOpenJobs[0].State > RequestedState) {
						nNewState = RequestedState;
					} else if (listDoneJobs.Count > 0) {
						nNewState = listDoneJobs[listDoneJobs.Count - 1].State;
					}
				} else {
					// Nothing is open, so every job is initialised and the requested level is
					// reached.
					nNewState = RequestedState;
				}
				CurrentState = nNewState;
			} else {
				// Going down or staying level, the roles swap: jobs still initialised or in flight
				// are open, and uninitialised jobs are done. While an open job lies above the
				// request, CurrentState becomes the lowest uninitialised level if there is one;
				// with jobs 1, 2 and 3, request 1, and only job 3 de-initialised, open is [1, 2],
				// done is [3] and CurrentState is 3.
				List<Job> listOpenJobs = new List<Job>();
				List<Job> listDoneJobs = new List<Job>();
				lock (oJobListsLockObject) {
					listOpenJobs.AddRange(JobListInitialized);
					listOpenJobs.AddRange(JobListInitializing);
					listOpenJobs.AddRange(JobListDeInitializing);
					listDoneJobs.AddRange(JobListNotInitialized);
				}
				listOpenJobs.Sort();
				listDoneJobs.Sort();
				OpenJobCount = listOpenJobs.Count;
				if (listOpenJobs.Count > 0) {
					if (listOpenJobs[listOpenJobs.Count - 1].State > RequestedState) {
						if (listDoneJobs.Count > 0) {
							nNewState = listDoneJobs[0].State;
						}
					} else {
						nNewState = RequestedState;
					}
				} else {
					nNewState = RequestedState;
				}
				CurrentState = nNewState;
				// The force-down is cleared once CurrentState has reached it, so RequestedState
				// falls back to _RequestedState.
				if (_ForceDownState != 0 && CurrentState <= _ForceDownState) {
					_ForceDownState = 0;
				}
			}
			// Loops back into the drive step, so job completions and drive steps alternate until
			// the two levels match.
			if (RequestedState != CurrentState) {
				DelayedCallbackDriveStateChange.Trigger();
			}
		}

		/// <summary>
		/// Created lazily under its own lock, so concurrent first callers share one instance with a
		/// single Elapsed handler.
		/// </summary>
		private DelayedCallback DelayedCallbackRefreshState {
			get {
				lock (oDelayedCallbackRefreshStateLockObject) {
					if (_DelayedCallbackRefreshState == null) {
						_DelayedCallbackRefreshState = new DelayedCallback();
						_DelayedCallbackRefreshState.Delay = 20;
						_DelayedCallbackRefreshState.Elapsed += new EventHandler(delayedCallbackRefreshState_Elapsed);
					}
					return _DelayedCallbackRefreshState;
				}
			}
		}

		private void delayedCallbackRefreshState_Elapsed(object sender, EventArgs e) {
			RefreshState();
		}

		private DelayedCallback DelayedCallbackDriveStateChange {
			get {
				lock (oDelayedCallbackDriveStateChangeLockObject) {
					if (_DelayedCallbackDriveStateChange == null) {
						_DelayedCallbackDriveStateChange = new DelayedCallback();
						_DelayedCallbackDriveStateChange.Delay = 20;
						_DelayedCallbackDriveStateChange.Elapsed += new EventHandler(delayedCallbackDriveStateChange_Elapsed);
					}
					return _DelayedCallbackDriveStateChange;
				}
			}
		}

		private void delayedCallbackDriveStateChange_Elapsed(object sender, EventArgs e) {
			DriveStateChange();
		}

		/// <summary>
		/// Moves jobs into the in-flight lists and queues their callbacks. Going up, the target is
		/// the lowest level still initialising, else the lowest uninitialised level, and every
		/// uninitialised job at or below it starts at once, so the jobs of one level run in
		/// parallel while higher levels wait. If the lowest uninitialised job is above the request,
		/// CurrentState is set straight to the request.
		/// </summary>
		private void DriveStateChange() {
			if (RequestedState > CurrentState) {
				int nNextState = RequestedState;
				lock (oJobListsLockObject) {
					if (JobListInitializing.Count > 0) {
						nNextState = JobListInitializing[0].State;
					} else if (JobListNotInitialized.Count > 0) {
						if (JobListNotInitialized[0].State > RequestedState) {
							CurrentState = RequestedState;
						} else {
							nNextState = JobListNotInitialized[0].State;
						}
					}
					foreach (Job job in JobListNotInitialized.ToArray()) {
						if (job.State <= nNextState) {
							JobListNotInitialized.Remove(job);
							JobListInitializing.Add(job);
							JobListInitializing.Sort();
							ThreadPool.QueueUserWorkItem(new WaitCallback(JobInitThreadProc), job);
						}
					}
				}
				NextState = nNextState;
			} else if (RequestedState < CurrentState) {
				int nNextState = RequestedState;
				bool bRefresh;
				lock (oJobListsLockObject) {
					// Going down mirrors this from the top: the target is the highest level still
					// de-initialising, else the highest initialised level, and only jobs above the
					// request are taken. With jobs 1, 2 and 3 initialised and request 1, the
					// target is 3 and only job 3 starts de-initialising.
					if (JobListDeInitializing.Count > 0) {
						nNextState = JobListDeInitializing[JobListDeInitializing.Count - 1].State;
					} else if (JobListInitialized.Count > 0) {
						nNextState = JobListInitialized[JobListInitialized.Count - 1].State;
					}
					foreach (Job job in JobListInitialized.ToArray()) {
						if (job.State >= nNextState && job.State > RequestedState) {
							JobListInitialized.Remove(job);
							JobListDeInitializing.Add(job);
							JobListDeInitializing.Sort();
							ThreadPool.QueueUserWorkItem(new WaitCallback(JobDeInitThreadProc), job);
						}
					}
					// With no job left to de-initialise, no job completion refreshes the state.
					bRefresh = JobListDeInitializing.Count == 0;
				}
				NextState = nNextState;
				if (bRefresh) {
					DelayedCallbackRefreshState.Trigger();
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread. A failed init puts the job back among the uninitialised,
		/// so a later drive step retries it; after success or failure, RefreshState is scheduled to
		/// recompute the level.
		/// </summary>
		private void JobInitThreadProc(object oJob) {
			Job job = (Job)oJob;
			bool bSuccess = job.CallInit();
			lock (oJobListsLockObject) {
				JobListInitializing.Remove(job);
				if (bSuccess) {
					JobListInitialized.Add(job);
					JobListInitialized.Sort();
				} else {
					JobListNotInitialized.Add(job);
					JobListNotInitialized.Sort();
				}
			}
			DelayedCallbackRefreshState.Trigger();
		}

		/// <summary>
		/// Mirror of JobInitThreadProc for de-init: a failure returns the job to the initialised
		/// list.
		/// </summary>
		private void JobDeInitThreadProc(object oJob) {
			Job job = (Job)oJob;
			bool bSuccess = job.CallDeInit();
			lock (oJobListsLockObject) {
				JobListDeInitializing.Remove(job);
				if (bSuccess) {
					JobListNotInitialized.Add(job);
					JobListNotInitialized.Sort();
				} else {
					JobListInitialized.Add(job);
					JobListInitialized.Sort();
				}
			}
			DelayedCallbackRefreshState.Trigger();
		}

		/// <summary>
		/// A unit of work tied to level State; ordering by State is what keeps the manager's lists
		/// sorted.
		/// </summary>
		[DebuggerDisplay("{ToString()}")]
		public class Job : IComparable
		{
			public readonly int State;
			internal readonly DlgInit dlgInit;
			internal readonly DlgDeInit dlgDeInit;
			public readonly string Description;
			/// <summary>
			/// Null until the first init. After a failed init, the next CallInit first waits 2000
			/// ms, which spaces out the retries that follow a failure.
			/// </summary>
			private bool? RecentInitWasSuccessful = null;

			public delegate bool DlgInit();
			public delegate bool DlgDeInit();

			public Job(int nState, DlgInit dlgInit, DlgDeInit dlgDeInit, string sDescription) {
				State = nState;
				this.dlgInit = dlgInit;
				this.dlgDeInit = dlgDeInit;
				Description = sDescription;
			}

			public override string ToString() {
				// Names the job by the target of the init delegate, else of the de-init delegate;
				// a target whose ToString throws leaves "???".
				object oTarget = dlgInit != null ? dlgInit.Target : (dlgDeInit != null ? dlgDeInit.Target : null);
				string sTarget = "???";
				try {
					sTarget = oTarget == null ? "null" : oTarget.ToString();
				} catch {
				}
				return "StateMgr.Job(" + State.ToString() + "," + sTarget + ")";
			}

			/// <summary>
			/// Runs dlgInit on its target's thread when the target implements ISynchronizeInvoke,
			/// else through WinFormUtils.DefaultSynchronizeInvoke when that is set and needs
			/// marshalling, else on the calling thread. An exception counts as failure, and its
			/// text is appended to the message raised through the static ErrorOccurred event. A
			/// null dlgInit always succeeds.
			/// </summary>
			internal bool CallInit() {
				if (RecentInitWasSuccessful.HasValue && !RecentInitWasSuccessful.Value) {
					Thread.Sleep(2000);
				}
				if (dlgInit != null) {
					bool bSuccess;
					string sException = null;
					try {
						ISynchronizeInvoke iSynchronizeInvoke = dlgInit.Target as ISynchronizeInvoke;
						if (iSynchronizeInvoke == null) {
							iSynchronizeInvoke = WinFormUtils.DefaultSynchronizeInvoke;
						}
						if (iSynchronizeInvoke != null && iSynchronizeInvoke.InvokeRequired) {
							bSuccess = (bool)iSynchronizeInvoke.Invoke(dlgInit, new object[0]);
						} else {
							bSuccess = dlgInit();
						}
					} catch (Exception ex) {
						bSuccess = false;
						sException = ex.ToString();
					}
					if (!bSuccess) {
						// A static method has no Target; "null" is reported in its place.
						string sMessage = "StateMgr Job '" + State.ToString() + "' calling '" + (dlgInit.Target != null ? dlgInit.Target.ToString() : "null") + "'.'" + dlgInit.Method.ToString() + "' unsuccessful.";
						if (sException != null) {
							sMessage += Environment.NewLine;
							sMessage += "Exception:" + Environment.NewLine;
							sMessage += sException;
						}
						WinFormUtils.FireEventSynchronized(StateMgr.ErrorOccurred, this, new de.dordato.util.StringEventArgs(sMessage));
					}
					RecentInitWasSuccessful = bSuccess;
					return bSuccess;
				} else {
					RecentInitWasSuccessful = true;
					return true;
				}
			}

			/// <summary>
			/// Marshals only when the target is an ISynchronizeInvoke that requires it and, if it
			/// is a Control, is created and not disposing; otherwise dlgDeInit runs directly on the
			/// pool thread. Exceptions mean failure but, unlike in CallInit, raise no error event.
			/// A null dlgDeInit always succeeds.
			/// </summary>
			internal bool CallDeInit() {
				if (dlgDeInit != null) {
					try {
						ISynchronizeInvoke iSynchronizeInvoke = dlgDeInit.Target as ISynchronizeInvoke;
						Control control = dlgDeInit.Target as Control;
						if (iSynchronizeInvoke != null && iSynchronizeInvoke.InvokeRequired && (control == null || (control.Created && !control.Disposing))) {
							return (bool)iSynchronizeInvoke.Invoke(dlgDeInit, new object[0]);
						}
						return dlgDeInit();
					} catch {
						return false;
					}
				} else {
					return true;
				}
			}

			/// <summary>
			/// Orders by State only, so jobs on one level compare equal; comparing with a non-Job
			/// throws.
			/// </summary>
			public int CompareTo(object obj) {
				Job job = obj as Job;
				if (job != null) {
					return State.CompareTo(job.State);
				} else {
					throw new ArgumentException("Wrong argument type in Job.CompareTo().");
				}
			}
		}
	}
}
