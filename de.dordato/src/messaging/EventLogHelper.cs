using System;
using System.Diagnostics;

namespace de.dordato.messaging
{
	/// <summary>
	/// Opens and creates the Windows event log a source writes to (on the local machine).
	/// </summary>
	public class EventLogHelper
	{
		/// <summary>
		/// Returns the event log <paramref name="sLogName"/> with <paramref name="sSource"/> as the
		/// source of its entries, or null when neither the source nor the log is registered yet
		/// (then CreateEventLog sets them up).
		/// </summary>
		public static EventLog GetEventLog(string sLogName, string sSource)
		{
			if (EventLog.SourceExists(sSource) || EventLog.Exists(sLogName))
			{
				return new EventLog(sLogName, ".", sSource);
			}
			return null;
		}

		/// <summary>
		/// Registers <paramref name="sSource"/> for the event log <paramref name="sLogName"/> (which
		/// creates the log if it is missing) and limits the log to <paramref name="nMaximumSize"/>
		/// bytes. Registering needs administrator rights on Windows.
		/// </summary>
		public static EventLog CreateEventLog(string sLogName, string sSource, int nMaximumSize)
		{
			if (!EventLog.SourceExists(sSource))
			{
				EventLog.CreateEventSource(new EventSourceCreationData(sSource, sLogName));
			}
			EventLog eventLog = new EventLog(sLogName, ".", sSource);
			try
			{
				// Windows counts in kilobytes, in steps of 64 KB.
				eventLog.MaximumKilobytes = Math.Max(64, nMaximumSize / 1024);
			}
			catch (NotSupportedException)
			{
				// Event logs without a size policy (Mono's) keep their own limit.
			}
			return eventLog;
		}
	}
}
