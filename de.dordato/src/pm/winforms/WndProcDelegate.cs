using System;
using System.Windows.Forms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Handles a window message sent to the PviHelperForm. Returns true if the message was
	/// handled.
	/// </summary>
	public delegate bool WndProcDelegate(ref Message m);
}
