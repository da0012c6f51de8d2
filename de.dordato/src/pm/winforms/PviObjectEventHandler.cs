/*
 * Signature of handlers that receive a sender and a PviObjectEventArgs.
 */
using System;

namespace de.dordato.pm.winforms
{
	public delegate void PviObjectEventHandler(object sender, PviObjectEventArgs e);
}
