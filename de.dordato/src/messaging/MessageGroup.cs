namespace de.dordato.messaging
{
	/// <summary>
	/// Message modes (see <code>MessagingService.CreateMessage</code>) by the kind of message they are
	/// used for.
	/// </summary>
	public class MessageGroup
	{
		/// <summary>
		/// Mode 2: active for its hold time, then deactivated and reset without acknowledgement.
		/// </summary>
		public const int TransientMessage = 2;
	}
}
