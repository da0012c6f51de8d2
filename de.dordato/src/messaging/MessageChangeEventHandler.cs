namespace de.dordato.messaging
{
	/// <summary>
	/// Handler for <code>MessagingService.MessageChange</code>; called on the thread that changed the
	/// messages (often the service's own thread).
	/// </summary>
	public delegate void MessageChangeEventHandler(object sender, MessageChangeEventArgs e);
}
