using System;
using System.Windows.Forms;

namespace de.dordato.pm.winforms
{
	#region Class PmControlHelpRequestedEventArgs

	/// <summary>
	/// Passed to help-request handlers. CheckAvailabilityOnly and Handled are set apart: the first
	/// is fixed at construction, the second can only go from false to true.
	/// </summary>
	public class PmControlHelpRequestedEventArgs : EventArgs
	{
		public readonly PmControlBase PmControl;
		public readonly string Description;
		// Only if "true" then the executing function is testing if this event handler is available (by calling 
		// OnHelpRequested with this option). In that case no real action shall be executed.
		private bool _CheckAvailabilityOnly = false;
		// If the handler has something to do, set Handled to true.
		// The calling function may test it and may decide to not execute a default action.
		private bool _Handled = false;

#region ctor

		public PmControlHelpRequestedEventArgs( PmControlBase pmControl, string sDescription,
			bool bCheckAvailabilityOnly )
		{
			this.PmControl = pmControl;
			this.Description = sDescription;
			this._CheckAvailabilityOnly = bCheckAvailabilityOnly;
		}
#endregion
		
		public bool CheckAvailabilityOnly { get { return this._CheckAvailabilityOnly; } }

		public bool Handled { get { return this._Handled; } }

		/// <summary>
		/// There is no way to reset Handled once set, so a later handler cannot undo an earlier
		/// one.
		/// </summary>
		public void SetHandled()
		{
			this._Handled = true;
		}	
	}

#endregion
}
