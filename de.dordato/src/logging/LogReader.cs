/*
 * Delivers log entries from named channels of a LogService to a caller's handler, passing on only
 * entries that match the verbosity and date-range filters. StartProcessLogEntries first replays
 * stored entries day by day, merging all channels into one sorted sequence per day. If the range
 * reaches today, it then registers ReceiveLogEntry as a listener on each channel's storage.
 * Entries arriving before the handler is installed are buffered in sorted order under oLock and
 * flushed once. A non-null LogEntryEventHandler marks an active session, which
 * StopProcessLogEntries ends by releasing the listeners.
 */
using System;
using System.Collections.Generic;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.logging
{
public class LogReader
{
   /// <summary>
   /// Default start is three days before the moment this reader is created.
   /// </summary>
   private DateTime _StartDateTime = DateTime.Now - TimeSpan.FromDays(3); // last 3 days
   /// <summary>
   /// Like the two setters below, this throws while a live handler is installed, because
   /// FireEventConditionally reads these filter values on every delivery.
   /// </summary>
   public DateTime StartDateTime { get { return _StartDateTime; } set { if (value != _StartDateTime) { if (LogEntryEventHandler != null) { throw new ApplicationException("Property must not be changed while ProcessLogEntries is active."); } _StartDateTime = value; } } }
   private DateTime _EndDateTime = DateTime.MaxValue;
   public DateTime EndDateTime { get { return _EndDateTime; } set { if (value != _EndDateTime) { if (LogEntryEventHandler != null) { throw new ApplicationException("Property must not be changed while ProcessLogEntries is active."); } _EndDateTime = value; } } }
   private LogVerbosity _LogVerbosity = LogVerbosity.Normal;
   public LogVerbosity LogVerbosity { get { return _LogVerbosity; } set { if (value != _LogVerbosity) { if (LogEntryEventHandler != null) { throw new ApplicationException("Property must not be changed while ProcessLogEntries is active."); } _LogVerbosity = value; } } }

   private object oLock = new object();

   private List<LogEntry> bufferedLogEntries = new List<LogEntry>();
   /// <summary>
   /// One handle per index of the channel-name array, as returned by the storage's
   /// StartProcessLogEntries; an entry stays 0 for a channel that was not found, and is skipped on
   /// stop.
   /// </summary>
   private int[] listenerHandles = null;
   /// <summary>
   /// Position returned by the previous MergeSorted into bufferedLogEntries and passed back into
   /// the next call; reset to zero when a new live phase starts.
   /// </summary>
   private int nLastMergePosition = 0;

   LogService LogService = null;
   String[] ChannelNames = null;
   /// <summary>
   /// Non-null only during live delivery; ReceiveLogEntry uses it to choose between firing
   /// immediately and buffering.
   /// </summary>
   EventHandler<LogEntryEventArgs> LogEntryEventHandler = null;


   private void FireEventConditionally(
      EventHandler<LogEntryEventArgs> logEntryEventHandler,
      LogEntryEventArgs e
      )
   {
      // Verbosity is compared as an int, so an entry passes when its level is at or below the
      // reader's; both date bounds are inclusive.
      if (
         (int)e.LogEntry.LogVerbosity <= (int)LogVerbosity &&
         e.LogEntry.DateTime >= StartDateTime &&
         e.LogEntry.DateTime <= EndDateTime
         )
      {
         logEntryEventHandler.FireEventSynchronized(
            this,
            e
            );
      }
   }
   private void ReceiveLogEntry(
      object sender,
      LogEntryEventArgs e
      )
   {
      // Shares the lock with the flush in StartProcessLogEntries, so a live entry is neither fired
      // ahead of buffered ones nor lost between buffering and Clear.
      lock (oLock)
      {
         if (LogEntryEventHandler != null)
         {
            FireEventConditionally(
               LogEntryEventHandler,
               e
               );
         }
         else
         {
            nLastMergePosition = Utils.MergeSorted<LogEntry>(
               new LogEntry[] { e.LogEntry },
               bufferedLogEntries,
               nLastMergePosition
               );
         }
      }
   }
   public void StartProcessLogEntries(
      LogService logService,
      String[] saChannelNames,
      EventHandler<LogEntryEventArgs> logEntryEventHandler
      )
   {
      // Restarting first releases the listeners of the previous session.
      if (LogEntryEventHandler != null) StopProcessLogEntries();

      LogService = null;
      ChannelNames = null;
      LogEntryEventHandler = null;
      
      {
         #region Process logged entries
         int[] indexLogChannels = new int[saChannelNames.Length];

         // Counts whole days back from today's midnight until that date is at or before
         // StartDateTime. Example: with a start three days ago at 14:00, days 1 and 2 are later
         // than the start, and day 3's midnight is not, so days ends at 3. Replay then runs from
         // that day up to yesterday.
         int days = 0;
         DateTime dtNow = DateTime.Today;
         do
         {
            days++;
            DateTime dtHistoryDated = dtNow.AddDays(-days);
            if (dtHistoryDated <= StartDateTime) break;
         } while (true);
         while(days > 0)
         {
            DateTime date = dtNow.AddDays(-days);

            // All channels for one day are merged into a single sorted list, so the output is
            // chronological across channels.
            List<LogEntry> allLogEntriesForAllChannelsForADayOrMore = new List<LogEntry>();         
            for (int iChannelName = 0; iChannelName < saChannelNames.Length; iChannelName++)
            {
               LogChannel logChannelCorresonding = logService[saChannelNames[iChannelName]];

               // LogChannel may be null in logService with given name
               if (logChannelCorresonding != null) {
               Utils.MergeSorted<LogEntry>(
                  logChannelCorresonding.LogStorage.ReadEntriesForADay(date),
                  allLogEntriesForAllChannelsForADayOrMore
                  );
               }
            }
            foreach (LogEntry le in allLogEntriesForAllChannelsForADayOrMore
               )
            {
               FireEventConditionally(
                  logEntryEventHandler,
                  new LogEntryEventArgs(le)
                  );
            }
            // Stops once the day containing EndDateTime has been replayed.
            if (date >= EndDateTime.Date) break;
            days--;
         }
         #endregion
      }

      // Live listening is only set up when the range extends to today or later.
      if(EndDateTime >= DateTime.Today)
      {
         #region Process new entries

         nLastMergePosition = 0;

         listenerHandles = new int[saChannelNames.Length];
         for(int iChannelName = 0; iChannelName < saChannelNames.Length; iChannelName++)
         {
            LogChannel logChannelCorresponding = logService[saChannelNames[iChannelName]];
            if (logChannelCorresponding != null) // null can happen in re-entrancy situation
            {
            listenerHandles[iChannelName] = logChannelCorresponding.LogStorage.StartProcessLogEntries(
               new EventHandler<LogEntryEventArgs>(ReceiveLogEntry)
               );
            }
         }

         // The buffer gets entries only between listener registration above and handler
         // installation below.
         lock(oLock)
         {
            bufferedLogEntries.Sort();
            foreach(LogEntry le in bufferedLogEntries)
            {
               FireEventConditionally(
                  logEntryEventHandler,
                  new LogEntryEventArgs(le)
                  );
            }
            bufferedLogEntries.Clear();
            // These are stored so StopProcessLogEntries can find the listeners to release.
            LogService = logService;
            ChannelNames = saChannelNames;
            // If the end time has already passed, no live handler is kept and the listeners are
            // released below.
            if(EndDateTime > DateTime.Now)
            {
               LogEntryEventHandler = logEntryEventHandler;
            }
         }
         if (LogEntryEventHandler == null) StopProcessLogEntries();
         #endregion
      }
   }
      public void StopProcessLogEntries()
   {
      // LogService is only set after live listeners were registered, so after a replay-only
      // session there is nothing to release.
      if (LogService != null)
      {
         for (int iChannelName = 0; iChannelName < ChannelNames.Length; iChannelName++) {
            if (
               listenerHandles != null &&
               listenerHandles.Length > iChannelName
            ) { 
               // The channel is looked up again by name; a handle of 0 means no listener was
               // registered for it.
               if (listenerHandles[iChannelName] > 0) LogService[ChannelNames[iChannelName]].LogStorage.StopProcessLogEntries(listenerHandles[iChannelName]);
            }
         }
      }
      // Clearing these ends the session, so the filter properties become settable again and
      // ReceiveLogEntry falls back to buffering.
      LogService = null;
      ChannelNames = null;
      LogEntryEventHandler = null;
   }
   public void ProcessLogEntries(
      LogService logService,
      String[] saChannelNames,
      EventHandler<LogEntryEventArgs> logEntryEventHandler
      )
   {
      // One-shot read: stored entries are replayed and buffered ones flushed, then listening stops
      // at once.
      StartProcessLogEntries(logService, saChannelNames, logEntryEventHandler);
      StopProcessLogEntries();
   }
}
}
