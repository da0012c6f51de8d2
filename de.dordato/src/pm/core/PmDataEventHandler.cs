using System;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Handles a batch of PmDataItems, e.g. values loaded or distributed by a viewport.
	/// </summary>
	public delegate void PmDataEventHandler(object sender, PmDataEventArgs e);
}
