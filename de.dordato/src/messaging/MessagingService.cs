/*
 * Keeps a tree of message services, each holding messages keyed by id, and drives each message
 * through the Resetted, Activated and Deactivated states according to its mode 1..7. Every state
 * change raises MessageChange with a clone of the message, and parents forward their children's
 * events upward. A background thread, created by the constructor, counts down the hold time of
 * activated mode 2, 3 and 4 messages, but only after Start. Each message stores the id path from
 * the root, so re-parenting rewrites it. Ids with dots ("Axis.E1") resolve into child services.
 */
namespace de.dordato.messaging
{
	using System;
	using System.Collections;

	public class MessagingService : MarshalByRefObject, de.dordato.interfaces.Service
	{
		public MessagingService() : this("Root", 500)
		{
		}

		public MessagingService(string id) : this(id, 500)
		{
		}

		/// <summary>
		/// idleTime is the number of milliseconds the worker sleeps between countdown ticks.
		/// Initialize starts the thread in the inactive state, so hold times do not run down until
		/// Start is called.
		/// </summary>
		public MessagingService(string id, int idleTime)
		{
			this.id = id;
			this.idleTime = idleTime;
			Initialize();
		}

		~MessagingService()
		{
			Stop();
			DeInitialize();
		}

		public virtual string Id
		{
			get
			{
				return id;
			}
		}

		[
		System.ComponentModel.Category("Messaging"),
		System.ComponentModel.DefaultValue("null"),
		System.ComponentModel.Description("The TranslateService this control shall get the text translations from."),
		System.ComponentModel.Browsable(false)
		]
		public virtual de.dordato.interfaces.TranslateService TranslateService
		{
			get
			{
				return this.translateService;
			}
			set
			{
				this.translateService = value;
			}
		}

		/// <summary>
		/// Each message stores its id path, so a new parent means rewriting ServiceId on every
		/// message held here and, through the children, below. The copy is taken under the lock
		/// and the update runs outside it.
		/// </summary>
		public virtual MessagingService Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
				Message[] messages;
				lock (htMessages.SyncRoot)
				{
					// Update all messages so that they contain the new Id Path.
					messages = new Message[htMessages.Count];
					htMessages.Values.CopyTo(messages, 0);
				}
				foreach (Message message in messages)
					message.ServiceId = FullId;
				// Setting each child's Parent to this again makes the child rewrite its own
				// messages and recurse into its children, so the whole subtree gets the new path.
				foreach (MessagingService service in messagingServiceList)
					service.Parent = this;
			}
		}

		/// <summary>
		/// Gathers this service's messages under the lock and then those of every descendant. The
		/// result is a new array holding the stored Message objects, not clones.
		/// </summary>
		public virtual Message[] AllMessages
		{
			get
			{
				ArrayList messageList = new ArrayList();
				lock (htMessages.SyncRoot)
				{
					messageList.AddRange(htMessages.Values);
				}
				foreach (MessagingService service in messagingServiceList)
					messageList.AddRange(service.AllMessages);

				Message[] messages = new Message[messageList.Count];
				messageList.CopyTo(messages);
				return messages;
			}
		}

		/// <summary>
		/// Regex.IsMatch is unanchored, so a pattern such as "E1" matches any activated message
		/// whose full id merely contains "E1".
		/// </summary>
		public virtual Message[] GetFilteredActivatedMessages(string sRegExp)
		{
			Message[] messages = ActivatedMessages;
			System.Collections.ArrayList filteredMessages = new System.Collections.ArrayList();
			foreach (Message message in messages)
				if (System.Text.RegularExpressions.Regex.IsMatch(message.FullMessageId, sRegExp))
					filteredMessages.Add(message);

			Message[] returnMessages = new Message[filteredMessages.Count];
			filteredMessages.CopyTo(returnMessages);
			return returnMessages;
		}

		public virtual Message[] ActivatedMessages
		{
			get
			{
				ArrayList messageList = new ArrayList();
				lock (htMessages.SyncRoot)
				{
					foreach (Message message in htMessages.Values)
						if (message.messageState == MessageState.Activated)
							messageList.Add(message);
				}
				foreach (MessagingService service in messagingServiceList)
					messageList.AddRange(service.ActivatedMessages);

				Message[] messages = new Message[messageList.Count];
				messageList.CopyTo(messages);
				return messages;
			}
		}

		/// <summary>
		/// Collects the ids from the root down to this service. For a child "Axis" under "Root" the
		/// result is ["Root","Axis"].
		/// </summary>
		private string[] FullId
		{
			get
			{
				// Id Path
				ArrayList idList = new ArrayList();
				MessagingService service = this;
				while (service != null)
				{
					idList.Insert(0, service.Id);
					service = service.Parent;
				}

				string[] sId = new string[idList.Count];
				idList.CopyTo(sId);
				return sId;
			}
		}

		public virtual void Initialize()
		{
			this.bTerminateThread = false;
			this.bThreadActive = false;
			// Create only on time.
			if (thread == null)
			{
				thread = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
				thread.Name = "Messaging";
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// Marks the worker for termination and spin-waits until Run sets bThreadTerminated, then
		/// drops the thread and clears the messages without raising any events.
		/// </summary>
		public virtual void DeInitialize()
		{
			this.bThreadActive = false;
			this.bTerminateThread = true;
			if (thread == null)
				return;

			try
			{
				if (thread.IsAlive)
					while (bThreadTerminated == false)
					{
						System.Threading.Thread.Sleep(1);
					}

				thread = null;
			}
			catch
			{
			}

			lock (htMessages.SyncRoot)
			{
				htMessages.Clear();
			}
		}

		public virtual void Start()
		{
			this.bThreadActive = true;
		}

		public virtual void Stop()
		{
			this.bThreadActive = false;
		}

		protected virtual void localMessageChange(object sender, MessageChangeEventArgs e)
		{
			OnMessageChange(e);
		}

		/// <summary>
		/// A single handler instance is shared by all children, so RemoveMessagingService can
		/// unsubscribe it. Setting Parent first rewrites the child's message paths. The
		/// subscription then replays every child message through localMessageChange to this
		/// service's own subscribers.
		/// </summary>
		public virtual void AddMessagingService(MessagingService messagingService)
		{
			if (localMessageChangeEventHandler == null)
				localMessageChangeEventHandler = new MessageChangeEventHandler(this.localMessageChange);
			messagingServiceList.Add(messagingService);

			messagingService.Parent = this;

			messagingService.MessageChange += localMessageChangeEventHandler;
		}

		public virtual void RemoveMessagingService(MessagingService messagingService)
		{
			messagingServiceList.Remove(messagingService);

			messagingService.MessageChange -= localMessageChangeEventHandler;
		}

		public virtual MessagingService GetMessagingService(string sServiceId)
		{
			return retrieveMessagingService(sServiceId);
		}

		[System.ComponentModel.Description("Fired when one or more messages have changed. All messages are distributed to an event handler when it is added.")]
		public event MessageChangeEventHandler MessageChange
		{
			// The new handler first receives every existing message in one call, and only then is
			// it subscribed. Anything it throws during that replay is swallowed.
			add
			{
				try
				{
					Message[] messages = this.AllMessages;
					if (messages.Length > 0)
						value(this, new MessageChangeEventArgs(messages));
				}
				catch (Exception)
				{
				}
				this._MessageChange += value;
			}
			remove
			{
				this._MessageChange -= value;
			}
		}
		private event MessageChangeEventHandler _MessageChange;
		public event EventHandler AllResetted;

		protected virtual void OnAllResetted(EventArgs e)
		{
			if (AllResetted != null)
				AllResetted(this, e);
		}


		protected virtual void OnMessageChange(MessageChangeEventArgs e)
		{
			if (_MessageChange != null)
				_MessageChange(this, e);
		}

		/// <summary>
		/// Steps the message through deactivation and reset first so that subscribers see those
		/// changes, then removes it. An unknown id makes retrieveMessage return null, and the
		/// resulting exception is swallowed.
		/// </summary>
		public virtual void DeleteMessage(string MessageId)
		{
			try
			{
				Message message = retrieveMessage(MessageId);
				if (message.messageState.Equals(MessageState.Activated))
					DeactivateMessage(MessageId);
				if (message.messageState.Equals(MessageState.Deactivated))
					ResetMessage(MessageId);
				lock (htMessages.SyncRoot)
				{
					htMessages.Remove(MessageId);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Modes outside 1..7 throw. An existing message with the same id is deleted first, with
		/// its events; Monitor locks are re-entrant, so DeleteMessage can lock again here. The new
		/// message starts Resetted, and no event is raised for its creation.
		/// </summary>
		public virtual Message CreateMessage(string messageId, int messageMode, string attributes, int holdTime)
		{
			// check parameters
			switch (messageMode)
			{
				case 1:
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 7:
					break;

				default:
					throw new ArgumentException("MessageMode must be in the range [1..7]");
			}

			lock (htMessages.SyncRoot)
			{
				if (htMessages.ContainsKey(messageId))
					DeleteMessage(messageId);

				Message message = new Message(messageId, FullId, messageMode,
					de.dordato.util.Parsing.getPropertiesFromString(attributes, ';'), holdTime);
				message.messageState = MessageState.Resetted;
				htMessages.Add(messageId, message);
				return message;
			}
		}

		public virtual Message CreateActiveMessage(string messageId, int messageMode, string attributes, int holdTime)
		{
			// A dotted id can find and update a message in a child service. If nothing is found,
			// CreateMessage stores the new message here under the dotted id as its key.
			Message message = retrieveMessage(messageId);
			if (message == null)
				message = CreateMessage(messageId, messageMode, attributes, holdTime);
			else
			{
				// Update Attributes and all...
				message.MessageMode = messageMode;
				message.Attributes.FromString(attributes);
				message.HoldTime = holdTime;
			}
			activateMessage(message);

			return message;
		}
		public virtual Message CreateActiveMessage(string messageId, int messageMode, string attributes)
		{
			return CreateActiveMessage(messageId, messageMode, attributes, 1000);
		}
		public virtual Message CreateActiveMessage(string messageId, int messageMode)
		{
			return CreateActiveMessage(messageId, messageMode, null, 1000);
		}
		/// <summary>
		/// Mode 7 passes through activate, deactivate and reset within this call, which raises
		/// three events.
		/// </summary>
		public virtual Message CreateLogMessage(string messageId, string attributes)
		{
			return CreateActiveMessage(messageId, 7, attributes, 1000);
		}

		/// <summary>
		/// Mode 5 stays active until it is deactivated explicitly or ResetAllMessages runs.
		/// </summary>
		public virtual Message CreateExceptionMessage(string messageId, Exception ex)
		{
			return CreateActiveMessage(messageId, 5,
				"Text=\"Exception: " + ex.Message + "\";");
		}

		/// <summary>
		/// The caller gets a clone, so changing it does not affect the stored message.
		/// </summary>
		public virtual Message GetMessage(string messageId)
		{
			Message message = retrieveMessage(messageId);
			if (message == null)
				return null;
			else
				return (Message)message.Clone();
		}

		/// <summary>
		/// A null value removes the attribute. An event fires only if the value actually changed.
		/// </summary>
		public virtual void UpdateMessageAttribute(string messageId, string sName, string sValue)
		{
			Message message = retrieveMessage(messageId);
			if (message != null)
			{
				string sOldValue = message.Attributes[sName];
				if (sValue != sOldValue)
				{
					if (sValue == null)
						message.Attributes.Remove(sName);
					else
						message.Attributes[sName] = sValue;
					OnMessageChange(new MessageChangeEventArgs(new Message[] { (Message)message.Clone() }));
				}
			}
		}

		public virtual void ActivateMessage(string messageId)
		{
			activateMessage(retrieveMessage(messageId));
		}

		public virtual void DeactivateMessage(string messageId)
		{
			deactivateMessage(retrieveMessage(messageId));
		}

		public virtual void ResetMessage(string messageId)
		{
			Message message = retrieveMessage(messageId);
			if (message != null)
			{
				resetMessage(message);
			}
		}

		/// <summary>
		/// Children are reset first. Then activated mode 5 messages are deactivated, which also
		/// resets them, and deactivated mode 4 and 6 messages are reset. Deactivated mode 3
		/// messages stay as they are. AllResetted fires even if nothing changed.
		/// </summary>
		public virtual void ResetAllMessages()
		{
			foreach  (MessagingService msgService in this.messagingServiceList )
			{
				msgService.ResetAllMessages();
			}

			Message[] messages;
			lock (htMessages.SyncRoot)
			{
				messages = new Message[htMessages.Count];
				htMessages.Values.CopyTo(messages, 0);
			}
			foreach (Message message in messages)
			{
				if (message.messageState == MessageState.Activated && message.MessageMode == 5)
					deactivateMessage(message);

				if (message.messageState == MessageState.Deactivated &&
					(message.MessageMode == 4 ||
					message.MessageMode == 6))
					resetMessage(message);
			}
			OnAllResetted(EventArgs.Empty);
		}

		public string GetServicePath(Message message)
		{
			return GetServicePath(message, false);
		}

		/// <summary>
		/// Joins the stored id path with dots. For ["Root","Axis"] the result is "Root.Axis", or
		/// "Axis" when the root id is skipped.
		/// </summary>
		public string GetServicePath(Message message, bool bWithoutRootMessageServiceId)
		{
			string sResult = "";
			int i = bWithoutRootMessageServiceId ? 1 : 0;
			for (; i < message.ServiceId.Length; i++)
			{
				sResult += message.ServiceId[i];
				if (i < message.ServiceId.Length - 1)
					sResult += ".";
			}
			return sResult;
		}

		/// <summary>
		/// The root id at index 0 is always left out. A message "E1" in child "Axis" yields
		/// "Axis.E1", and a message in the root yields just "E1". The dotted result matches what
		/// retrieveMessage resolves from the root.
		/// </summary>
		public string GetFullMessageId(Message message)
		{
			string sResult = "";
			for (int i = 1; i < message.ServiceId.Length; i++)
			{
				sResult += message.ServiceId[i];
				sResult += ".";
			}
			sResult += message.MessageId;
			return sResult;
		}

		private void Run()
		{
			long lLastTime = 0;
			this.bThreadTerminated = false;
			while (bTerminateThread == false)
			{
				try
				{
					System.Threading.Thread.Sleep(idleTime);
				}
				catch (System.Threading.ThreadInterruptedException e)
				{
					e.ToString();
				}
				long lTime = Environment.TickCount;
				// The first tick subtracts nothing. After that, each tick subtracts the real
				// elapsed time. With idleTime 500 and HoldTime 1000, the message deactivates on
				// about the third tick.
				long lTimeSlice = (lLastTime == 0 ? 0 : lTime - lLastTime);
				lLastTime = lTime;

				if (bThreadActive)
				{
					Message[] messages;
					// The messages are copied under the lock and processed outside it, so event
					// handlers run without holding htMessages.
					lock (htMessages.SyncRoot)
					{
						messages = new Message[htMessages.Count];
						htMessages.Values.CopyTo(messages, 0);
					}
					foreach (Message message in messages)
					{
						if (message.messageState == MessageState.Activated &&
							(message.MessageMode == 2 ||
							message.MessageMode == 3 ||
							message.MessageMode == 4))
						{
							message.holdTimeLeft = (int)(message.HoldTimeLeft - lTimeSlice);
							if (message.HoldTimeLeft <= 0)
							{
								message.holdTimeLeft = 0;
								deactivateMessage(message);
							}
						}
					}
				}
			}
			this.bThreadTerminated = true;
		}

		/// <summary>
		/// Only direct children are searched, followed by this service itself, so a path is
		/// resolved one level per call.
		/// </summary>
		private MessagingService retrieveMessagingService(string sServiceId)
		{
			foreach (MessagingService childMessagingService in messagingServiceList)
				if (childMessagingService.Id == sServiceId)
					return childMessagingService;

			if (sServiceId == Id)
				return this;
			else
				return null;
		}

		private Message retrieveMessage(string sMessageId)
		{
			if (sMessageId == null)
				return null;

			Message message;
			lock (htMessages.SyncRoot)
			{
				message = (Message)htMessages[sMessageId];
			}
			if (message == null)
			{
				// "Axis.E1" is split at the first dot, and "E1" is looked up in child "Axis".
				// Deeper paths resolve one level per call. Messages found this way are the stored
				// ones, so a change made through the dotted id reaches the message itself.
				int dot = sMessageId.IndexOf('.');
				if (dot >= 0)
				{
					string serviceId = sMessageId.Substring(0, dot);
					string messageId = sMessageId.Substring(dot + 1);
					MessagingService messagingService = retrieveMessagingService(serviceId);
					if (messagingService != null)
						message = messagingService.retrieveMessage(messageId);
				}
			}

			return message;
		}

		private void storeMessageX(Message message)
		{
			lock (htMessages.SyncRoot)
			{
				htMessages[message.MessageId] = message;
			}
		}

		/// <summary>
		/// A first activation from Created or Resetted stamps both timestamps and sets
		/// activationCount to 1. Re-activating from Deactivated increments the count. Retriggering
		/// an already activated message only restarts its hold time and raises no event.
		/// </summary>
		private void activateMessage(Message message)
		{
			if (message != null)
			{
				switch (message.messageState)
				{
					case MessageState.Created:
					case MessageState.Resetted:
						message.lastActivationTimestamp = DateTime.Now;
						message.firstActivationTimestamp = message.lastActivationTimestamp;
						message.holdTimeLeft = message.HoldTime;
						message.activationCount = 1;
						break;

					case MessageState.Activated:
						message.lastActivationTimestamp = DateTime.Now;
						// Reset HoldTimeLeft
						message.holdTimeLeft = message.HoldTime;
						break;

					case MessageState.Deactivated:
						message.holdTimeLeft = message.HoldTime;
						message.lastActivationTimestamp = DateTime.Now;
						message.activationCount++;
						break;

					default:
						throw new InvalidOperationException("Invalid message state (" + message.messageState.ToString() + "): " + message.MessageId);
				}

				if (!message.messageState.Equals(MessageState.Activated))
				{
					message.messageState = MessageState.Activated;
					OnMessageChange(new MessageChangeEventArgs(new Message[] { (Message)message.Clone() }));
				}

				// Modes 6 and 7 are immediately deactivated.
				if (message.MessageMode == 6 ||
					message.MessageMode == 7)
					deactivateMessage(message);
			}
		}

		private void deactivateMessage(Message message)
		{
			// Only activated messages change. Modes 1, 2, 5 and 7 go straight on to Resetted, so
			// subscribers see two events.
			if (message != null && message.messageState == MessageState.Activated)
			{
				message.messageState = MessageState.Deactivated;
				message.deactivationTimestamp = DateTime.Now;
				OnMessageChange(new MessageChangeEventArgs(new Message[] { (Message)message.Clone() }));

				// Modes 1,2,5, and 7 are immediately reset.
				if (message.MessageMode == 1 ||
					message.MessageMode == 2 ||
					message.MessageMode == 5 ||
					message.MessageMode == 7)
					resetMessage(message);
			}
		}

		private void resetMessage(Message message)
		{
			if (message != null)
			{
				// An activated mode 4 or 5 message is deactivated first, so a reset always passes
				// through Deactivated. Other activated modes are left unchanged.
				if (message.MessageState == MessageState.Activated &&
					(message.MessageMode == 4 ||
					message.MessageMode == 5))
					deactivateMessage(message);

				if (message.messageState == MessageState.Deactivated)
				{
					message.messageState = MessageState.Resetted;
					message.resetTimestamp = DateTime.Now;
					OnMessageChange(new MessageChangeEventArgs(new Message[] { (Message)message.Clone() }));
				}
			}
		}

		public string GetTranslatedText(Message message, bool useFullId)
		{
			return GetTranslatedText(message, true, useFullId, false);
		}

		public string GetTranslatedText(Message message, bool displayMessageId, bool useFullId)
		{
			return GetTranslatedText(message, displayMessageId, useFullId, false);
		}

		/// <summary>
		/// When a TranslateService is set, the locale passed on is its current first locale.
		/// Otherwise the locale is null.
		/// </summary>
		public string GetTranslatedText(Message message, bool displayMessageId, bool useFullId, bool displayServicePath)
		{
			return GetTranslatedText(message, displayMessageId, useFullId, displayServicePath,
				TranslateService == null ? null : TranslateService.CurrentLocales[0]);
		}

		/// <summary>
		/// Method to get the translated text of a particular message.
		/// </summary>
		public string GetTranslatedText(Message message, bool displayMessageId, bool useFullId, bool displayServicePath, string sLocale)
		{
			string sMsg;

			// create MlString parameters from message parameters
			System.Collections.ArrayList pars = new System.Collections.ArrayList();
			// Attributes named "{n}" become translation parameter n. Gaps are filled with "{{k}}"
			// placeholders, and a "TL:" prefix marks a value as translatable. For example,
			// "{1}"="TL:Axis" gives [placeholder "{{0}}", translatable "Axis"]. A name with no
			// digits, such as "{}", fails int.Parse and is skipped.
			foreach (string s in message.Attributes.AllKeys)
			{
				if (s.StartsWith("{") && s.EndsWith("}"))
				{
					try
					{
						int i = 1;
						while (Char.IsDigit(s, i)) i++;
						int index = int.Parse(s.Substring(1, i - 1));

						while (index >= pars.Count)
							pars.Add(new de.dordato.tl.MlString("{{" + pars.Count.ToString() + "}}", false));

						string sValue = (string)message.Attributes.GetProperty(s, null);
						if (sValue != null)
						{
							if (sValue.StartsWith("TL:"))
								pars[index] = new de.dordato.tl.MlString(sValue.Substring(3), true);
							else
								pars[index] = new de.dordato.tl.MlString(sValue, false);
						}
					}
					catch (Exception)
					{
						// wrong parameter format - ignore this parameter
					}
				}
			}
			de.dordato.tl.MlString[] pPars = (de.dordato.tl.MlString[])pars.ToArray(typeof(de.dordato.tl.MlString));

			try
			{
				string sId = "";
				string sPath = "";
				if (useFullId)
					sId = GetFullMessageId(message);
				else
					sId = message.MessageId;

				if (displayServicePath)
					sPath = GetServicePath(message, true);

				string sMessage = message.Attributes["Text"];
				// Without a "Text" attribute, the message id is the translation key, or the bare
				// MessageId when there is no TranslateService. A different locale is swapped into
				// CurrentLocales[0] only for this call and then restored.
				if (sMessage == null)
				{
					if (TranslateService == null)
						sMsg = message.MessageId;
					else
					{
						de.dordato.tl.MlString msg = new de.dordato.tl.MlString(sId, pPars, true);
						if (sLocale == TranslateService.CurrentLocales[0])
							sMsg = msg.GetTranslatedText(TranslateService);
						else
						{
							// translate with specific locale
							string sOldLocale = TranslateService.CurrentLocales[0];
							TranslateService.CurrentLocales[0] = sLocale;
							sMsg = msg.GetTranslatedText(TranslateService);
							TranslateService.CurrentLocales[0] = sOldLocale;
						}
					}
				}
				else
				{
					de.dordato.tl.MlString msg = new de.dordato.tl.MlString(sMessage, pPars, false);
					sMsg = msg.GetTranslatedText(null);
				}

				if (displayMessageId && !displayServicePath)
					sMsg = sId + ": " + sMsg;

				if (displayServicePath && !displayMessageId)
				{
					if (sPath != "")
						sMsg = sPath + ": " + sMsg;
				}

				// With both flags set and useFullId, the full id already contains the path
				// ("Axis.E1: text"). Otherwise the path and the short id are joined into the same
				// form.
				if (displayMessageId && displayServicePath)
				{
					// Speccial formatting.
					if (useFullId)
						sMsg = sId + ": " + sMsg;
					else
					{
						if (sPath != "")
							sMsg = sPath + "." + sId + ": " + sMsg;
						else
							sMsg = sId + ": " + sMsg;
					}
				}
			}
			catch (Exception ex)
			{
				sMsg = "Exception in MessageDisplay: " + ex.Message;
			}

			return sMsg;
		}


		// Id of this Service
		private string id;
		/// <summary>
		/// Milliseconds the worker thread sleeps between countdown ticks.
		/// </summary>
		private int idleTime;

		// TranslateService.
		private de.dordato.interfaces.TranslateService translateService = null;

		private MessagingService parent = null;
		/// <summary>
		/// Child services, accessed without a lock, unlike htMessages.
		/// </summary>
		private ArrayList messagingServiceList = new ArrayList();

		// Message hashtable
		private Hashtable htMessages = new Hashtable();

		bool bTerminateThread;
		/// <summary>
		/// Gates the countdown. Start and Stop toggle it while the thread keeps running.
		/// </summary>
		bool bThreadActive;
		private System.Threading.Thread thread = null;
		/// <summary>
		/// Run clears this flag when it begins and sets it on exit. DeInitialize spins on it.
		/// </summary>
		private bool bThreadTerminated = true;

		// Local MessageChange method.
		private MessageChangeEventHandler localMessageChangeEventHandler = null;
	}
}
