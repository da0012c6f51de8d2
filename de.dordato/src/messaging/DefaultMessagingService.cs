namespace de.dordato.messaging
{
	/// <summary>
	/// Summary description for DefaultMessagingService.
	/// </summary>
	public class DefaultMessagingService {
		/// <summary>
		/// Process-wide shared service; starts as null until a caller assigns it.
		/// </summary>
		protected static MessagingService singleInstance;

		/// <summary> Set the single instance to be used.
		/// </summary>
		public static MessagingService SingleInstance
		{
			get { return singleInstance;}
			// No check or locking; the last assignment wins.
			set { singleInstance = value; }
		}
		public DefaultMessagingService() {
		}
	}
}
