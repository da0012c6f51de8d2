using System;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// State of a PviCmdChannel handshake: idle, command given and waiting for the target to
	/// start, waiting for the target to end, or busy for longer than expected.
	/// </summary>
	public enum PviCmdChannelState
	{
		Idle,
		WaitForTargetStart,
		WaitForTargetEnd,
		Active
	}
}
