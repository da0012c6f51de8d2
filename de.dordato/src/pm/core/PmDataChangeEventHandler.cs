using System;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Handles a finished value change (change protocol).
	/// </summary>
	public delegate void PmDataChangeEventHandler(object sender, PmDataChangeEventArgs e);
}
