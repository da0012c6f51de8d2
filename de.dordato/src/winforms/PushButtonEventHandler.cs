using System;

namespace de.dordato.winforms
{
	/// <summary>
	/// EventHandler for PushButtonEvent
	/// </summary>
	public delegate void PushButtonEventHandler(object sender, PushButtonEventArgs e);
}
