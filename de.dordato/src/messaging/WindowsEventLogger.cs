/*
 * Subscribes to a messaging service's change event and writes an Information entry to the Windows
 * event log for each changed message that passes a mode and state test. Initialize stores the
 * service, makes sure the log exists and attaches the handler. DeInitialize, which Dispose also
 * calls, detaches the handler and drops the service reference. The handler checks Enabled on every
 * event, so turning logging on or off needs no new subscription.
 */
using System.Diagnostics;

using de.dordato.logging;
using de.dordato.winforms;

namespace de.dordato.messaging
{
    /// <summary>
    /// Writes relevant message changes to the "MessagingService" source of the "dordaTo" event log
    /// while Enabled is true; call Initialize once before use.
    /// </summary>
    public class WindowsEventLogger
    {
	#region private fields
        private bool _Enabled = false;
        private MessagingService messagingService = null;
	private MessageAppearance messageAppearance = new MessageAppearance();	
        #endregion

	#region constructors
        public WindowsEventLogger()
        {
        }
	#endregion

	#region public functions/properties
        public virtual void Dispose()
        {
            DeInitialize();
        }

        public void Initialize(MessagingService messagingService)
        {
            this.messagingService = messagingService;

            EventLog eventLog = EventLogHelper.GetEventLog(
                "dordaTo", 
                "MessagingService");

            // When the lookup returns null, the log is created with a third argument of 1024*1024
            // = 1,048,576; the local eventLog is not reassigned afterwards.
            if (eventLog == null)
            {
                EventLogHelper.CreateEventLog(
                    "dordaTo",
                    "MessagingService"
                    ,1024*1024
                    );
            }

            // The handler is attached only after the log check, so no message change is handled
            // before the log has been looked up or created.
            messagingService.MessageChange += new MessageChangeEventHandler(messagingService_MessageChange);
        }

        public void DeInitialize()
        {
            if (messagingService != null)
            {
                try 
                { 
                    // A newly built delegate still removes the one added in Initialize, because
                    // delegates compare equal when their target and method match.
                    messagingService.MessageChange -= new MessageChangeEventHandler(messagingService_MessageChange);
                    // Clearing the field turns any later DeInitialize call into a no-op, such as
                    // the one Dispose makes after an explicit call.
                    messagingService = null;
                }
                catch {}
            }
            
        }

        public bool Enabled
        {
            set { _Enabled = value; }
            get { return _Enabled; }
        }
	#endregion
	
	#region private functions
	private void messagingService_MessageChange(object sender, MessageChangeEventArgs e)
	{
		if (Enabled)
		{
                    // The log is looked up again on every event, because Initialize keeps no
                    // reference to it.
                    EventLog eventLog = EventLogHelper.GetEventLog(
                        "dordaTo", 
                        "MessagingService");
        
                foreach (Message message in e.Messages)
                {
			// Inform, Question, Unregistred and Decision messages are logged unless they are
			// deactivated; DialogAcknowledge and DialogConfirm are logged in any state; any other
			// mode is logged only when Activated. For example, a deactivated Question is skipped,
			// while a deactivated DialogConfirm is still written.
			if (
                            ((message.MessageMode == MessageModes.Inform) && (message.MessageState != MessageState.Deactivated)) ||
                            ((message.MessageMode == MessageModes.Question) && (message.MessageState != MessageState.Deactivated)) ||
                            ((message.MessageMode == MessageModes.DialogAcknowledge) || (message.MessageMode == MessageModes.DialogConfirm)) ||
                            ((message.MessageMode == MessageModes.Unregistred) && (message.MessageState != MessageState.Deactivated)) ||
                            ((message.MessageMode == MessageModes.Decision) && (message.MessageState != MessageState.Deactivated)) ||
                            (message.MessageState == MessageState.Activated)
                            )
                    {
                    string translatedText = "";

                    // If translation fails, the Text attribute stays empty and the remaining
                    // messages are still logged.
                    try
                    {
                        translatedText = messagingService.GetTranslatedText(message,false,true);
                    }
                    catch
                    {
                    }
				
				    // Builds one element, such as <Message ID="..." State="Activated"
				    // Text="..."/>, by plain concatenation of the full id, state name and
				    // translated text.
				    string logMessage = @"<Message ID=""" + 
					    messagingService.GetFullMessageId(message) +
					    @""" State=""" +
					    message.MessageState.ToString() +
					    @""" Text=""" +
					    translatedText +
					    @"""/>";

				    // Each entry uses event ID 0 and category 2.
				    eventLog.WriteEntry(
					    logMessage,
					    EventLogEntryType.Information,
					    0,
					    (short)2);
				
			    }
		    }

		}
	}
	#endregion
    }
}
