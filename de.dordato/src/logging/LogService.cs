/*
 * Holds log channels keyed by unique name and lets callers add, enumerate and look them up,
 * locking the dictionary on each of these accesses. CreateTextFileLogChannel builds a channel
 * backed by a LogFileStorage and registers it through AddLogChannel, which raises
 * LogChannelsChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.logging
{
   public class LogService
   {
      #region LogChannels
      private Dictionary<string, LogChannel> logChannels = new Dictionary<string, LogChannel>();
      public void AddLogChannel(
         LogChannel logChannel
         )
      {
         lock (logChannels) {
         // A duplicate name throws and leaves the dictionary unchanged.
         if (logChannels.ContainsKey(logChannel.Name))
         {
            throw new ApplicationException("The LogChannel '" + logChannel.Name + "' has already been added.");
         }
         logChannels.Add(logChannel.Name, logChannel);
         // The event is raised while the lock is still held.
         LogChannelsChanged.FireEventSynchronized(this, EventArgs.Empty);
         }
      }
      public event EventHandler LogChannelsChanged;
      #endregion

      #region LogStorage
      public LogChannel CreateTextFileLogChannel(
         String sChannelName,
         DirectoryInfo diLogDirectory,
         TimeSpan tsRetentionPeriod
         )
      {
         LogFileStorage logFileStorage = new LogFileStorage();
         logFileStorage.Init(sChannelName, diLogDirectory);
         logFileStorage.RetentionPeriod = tsRetentionPeriod;

         LogChannel logChannel = new LogChannel(sChannelName);
         logChannel.LogStorage = logFileStorage;

         // A duplicate name throws here, after the storage has already been created and
         // initialised.
         AddLogChannel(logChannel);

         return logChannel;
      }
      #endregion

      #region LogChannel reading
      public String[] LogChannelNames
      {
         get
         {
            lock(logChannels)
            {
               // Returns a snapshot copy, so callers can iterate without holding the lock while
               // channels are added.
               String[] sa = new String[logChannels.Count];
               logChannels.Keys.CopyTo(sa, 0);
               return sa;
            }
         }
      }
      public LogChannel this[String sLogChannelName]
      {
         get
         {
            LogChannel logChannel;
            lock(logChannels)
            {
               // An unknown name yields null rather than throwing; LogReader checks for this
               // before using a channel.
               if(logChannels.TryGetValue(sLogChannelName, out logChannel))
                  return logChannel;
               else
                  return null;
            }
         }
      }
      #endregion
   }
}
