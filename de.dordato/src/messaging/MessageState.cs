namespace de.dordato.messaging
{
	/// <summary>
	/// Life cycle of a <code>Message</code>: Created, then Resetted once it is stored by
	/// <code>MessagingService.CreateMessage</code>; Activated and Deactivated as its mode says;
	/// Resetted again when it is reset (acknowledged).
	/// </summary>
	public enum MessageState
	{
		Created,
		Resetted,
		Activated,
		Deactivated
	}
}
