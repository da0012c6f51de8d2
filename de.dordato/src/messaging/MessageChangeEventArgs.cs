using System;

namespace de.dordato.messaging
{
	/// <summary>
	/// Base class for all event args thrown from various <code>MessagingService</code>
	/// implementations during their lifetime.
	/// </summary>
	public class MessageChangeEventArgs : EventArgs
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="messages">the messages</param>
		public MessageChangeEventArgs(Message [] messages)
		{
			// Holds the passed array itself; the list view reads the entries on the service thread
			// and stores them.
			this.Messages = messages;
		}

		/// <summary>
		/// The messages.
		/// </summary>
		public Message [] Messages
		{
			get;
            // Set only through the constructor.
            private set;
		}
	}
}
