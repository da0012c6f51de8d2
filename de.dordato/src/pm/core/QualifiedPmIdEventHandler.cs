using System;

namespace de.dordato.pm.core
{
	/// <summary>
	/// Handles an event about a qualified PmId, e.g. a deleted selector value.
	/// </summary>
	public delegate void QualifiedPmIdEventHandler(object sender, QualifiedPmIdEventArgs e);
}
