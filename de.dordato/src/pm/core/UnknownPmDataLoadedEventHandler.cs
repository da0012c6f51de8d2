using System;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Handles a stored value whose PmId is not in the data model.
	/// </summary>
	public delegate void UnknownPmDataLoadedEventHandler(object sender, UnknownPmDataLoadedEventArgs e);
}
