namespace de.dordato.messaging
{
	/// <summary>
	/// Modes of dialog messages (information, questions and decisions answered in a dialog). They lie
	/// outside the modes 1..7 that <code>MessagingService.CreateMessage</code> accepts, so they never
	/// collide with those; only messages of services that support dialogs carry them.
	/// </summary>
	public class MessageModes
	{
		public const int Inform = 8;
		public const int Question = 9;
		public const int DialogAcknowledge = 10;
		public const int DialogConfirm = 11;
		public const int Unregistred = 12;
		public const int Decision = 13;
	}
}
