using System;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Handles a value before it is taken over; the handler may reject it.
	/// </summary>
	public delegate void PmDataChangingEventHandler(object sender, PmDataChangingEventArgs e);
}
