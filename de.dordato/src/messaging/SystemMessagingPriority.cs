namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Message modes (see <code>de.dordato.messaging.MessagingService.CreateMessage</code>) by the
	/// priority of a message of the framework's system messaging service (MF.SystemMessagingService).
	/// In the framework's namespace, where its callers (MatrixMain) look for it.
	/// </summary>
	public class SystemMessagingPriority
	{
		/// <summary>
		/// Mode 5: stays active until it is reset (acknowledged), e.g. by a click on the header's
		/// message line.
		/// </summary>
		public const int High = 5;
	}
}
