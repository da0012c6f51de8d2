using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.messaging
{
	/// <summary>
	/// A user control showing one line: the active message of the highest priority, in the colours of
	/// its <code>MessageAppearance</code>. With RollThrough it shows all active messages in turn.
	/// </summary>
	public class MessageDisplay : System.Windows.Forms.UserControl
	{
		private const string EOL = "\r\n";
		private const string NEW_LINE = "↵";
		/// <summary>
		/// How long each message stays on the line while rolling through them.
		/// </summary>
		private const int ROLL_THROUGH_INTERVAL = 3000;
		/// <summary>
		/// The appearance used for messages whose type has no own appearance and when no message is
		/// active.
		/// </summary>
		private const string DEFAULT_LEVEL = "Default";

		private System.Windows.Forms.Label labelMessage;
		private de.dordato.winforms.DelayedCallback delayedCallbackMessageChange;
		private System.Windows.Forms.Timer timerRollThrough;
		private System.ComponentModel.IContainer components;

		private bool useFullId = false;
		private bool timePriority = false;
		private bool displayMessageId = true;
		private bool rollThrough = false;
		private bool resetAllOnClick = false;
		private string statusMessage = null;

		private MessagingService messagingService = null;
		// key = full message id; holds the activated messages only
		private Hashtable htMessages = new Hashtable();
		// key = level (first character of the message id, or "Default")
		private Hashtable htMessageAppearances = new Hashtable();
		private MessageAppearance currentMessageAppearance = new MessageAppearance();
		private Font fontMessage = null;

		/// <summary>
		/// Full id of the message on the line, so rolling goes on with the next one.
		/// </summary>
		private string displayedFullMessageId = "";

		private IComparer messageTimeComparer = new MessageTimeComparer();
		private IComparer messagePriorityComparer = new MessagePriorityComparer();

		/// <summary>
		/// Kept in a field so the same delegate instance can be removed when MessagingService is
		/// replaced.
		/// </summary>
		MessageChangeEventHandler localMessageChangeEventHandler = null;

		/// <summary>
		/// Constructor for IDE.
		/// </summary>
		public MessageDisplay()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			// register us as a message receiver
			localMessageChangeEventHandler = new MessageChangeEventHandler(localMessageChange);
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(messagingService != null)
				{
					messagingService.MessageChange -= localMessageChangeEventHandler;
				}
				if(components != null)
				{
					components.Dispose();
				}
				if(fontMessage != null)
				{
					fontMessage.Dispose();
					fontMessage = null;
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.labelMessage = new System.Windows.Forms.Label();
			this.delayedCallbackMessageChange = new de.dordato.winforms.DelayedCallback(this.components);
			this.timerRollThrough = new System.Windows.Forms.Timer(this.components);
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelMessage.Location = new System.Drawing.Point(0, 0);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(616, 28);
			this.labelMessage.TabIndex = 0;
			this.labelMessage.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelMessage.UseMnemonic = false;
			this.labelMessage.Click += new System.EventHandler(this.labelMessage_Click);
			// 
			// delayedCallbackMessageChange
			// 
			this.delayedCallbackMessageChange.Delay = 100;
			this.delayedCallbackMessageChange.Elapsed += new System.EventHandler(this.delayedCallbackMessageChange_Elapsed);
			// 
			// timerRollThrough
			// 
			this.timerRollThrough.Interval = ROLL_THROUGH_INTERVAL;
			this.timerRollThrough.Tick += new System.EventHandler(this.timerRollThrough_Tick);
			// 
			// MessageDisplay
			// 
			this.Controls.Add(this.labelMessage);
			this.Name = "MessageDisplay";
			this.Size = new System.Drawing.Size(616, 28);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Set true to place the full service path in front of the message id when fetching the
		/// text from the TranslateService.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("false"),
		Description("Set true to place the full service path in front of the message id when fetching the text from the TranslateService."),
		Browsable(true)]
		public virtual bool UseFullId
		{
			get
			{
				return useFullId;
			}

			set
			{
				if(value != useFullId)
				{
					useFullId = value;
					delayedCallbackMessageChange.Trigger();
				}
			}
		}

		/// <summary>
		/// Set true if the message order shall be activation time rather than
		/// priority.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("false"),
		Description("Set true if the message order shall be activation time rather than priority."),
		Browsable(true)]
		public virtual bool TimePriority
		{
			get
			{
				return timePriority;
			}

			set
			{
				if(value != timePriority)
				{
					timePriority = value;
					delayedCallbackMessageChange.Trigger();
				}
			}
		}

		/// <summary>
		/// Set true if the message should be displayed with the message text.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("true"),
		Description("Set true if the message should be displayed with the message text."),
		Browsable(true)]
		public virtual bool DisplayMessageId
		{
			get
			{
				return displayMessageId;
			}

			set
			{
				if(value != displayMessageId)
				{
					displayMessageId = value;
					delayedCallbackMessageChange.Trigger();
				}
			}
		}

		/// <summary>
		/// Set true to show all active messages in turn, in their order; otherwise only the first
		/// one is shown.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("false"),
		Description("Set true to show all active messages in turn; otherwise only the first one is shown."),
		Browsable(true)]
		public virtual bool RollThrough
		{
			get
			{
				return rollThrough;
			}

			set
			{
				if(value != rollThrough)
				{
					rollThrough = value;
					delayedCallbackMessageChange.Trigger();
				}
			}
		}

		/// <summary>
		/// Set true to reset all messages of the MessagingService (acknowledge them) by a click on the
		/// control.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("false"),
		Description("Set true to reset all messages by a click on the control."),
		Browsable(true)]
		public virtual bool ResetAllOnClick
		{
			get
			{
				return resetAllOnClick;
			}

			set
			{
				resetAllOnClick = value;
			}
		}

		/// <summary>
		/// The text shown while no message is active; null shows an empty line.
		/// </summary>
		[Category("Messaging"),
		DefaultValue(null),
		Description("The text shown while no message is active."),
		Browsable(true)]
		public virtual string StatusMessage
		{
			get
			{
				return statusMessage;
			}

			set
			{
				if(value != statusMessage)
				{
					statusMessage = value;
					delayedCallbackMessageChange.Trigger();
				}
			}
		}

		/// <summary>
		/// The <code>MessagingService</code> this control shall monitor for messages.
		/// </summary>
		/// <remarks>The <code>MessageDisplay</code> automatically registers as a message receiver at the specified
		/// instance and unregisters from the previous one.
		/// </remarks>
		[Category("Messaging"),
		DefaultValue("null"),
		Description("The MessagingService this control shall get the messages from."),
		Browsable(false)]
		public MessagingService MessagingService
		{
			get
			{
				return messagingService;
			}
			set
			{
				// Unsubscribe from the old service and forget its messages; subscribing replays all
				// messages of the new one.
				if(messagingService != null)
				{
					messagingService.MessageChange -= localMessageChangeEventHandler;
				}
				lock (htMessages)
				{
					htMessages.Clear();
				}
				messagingService = value;
				if(messagingService != null)
				{
					messagingService.MessageChange += localMessageChangeEventHandler;
				}
				delayedCallbackMessageChange.Trigger();
			}
		}

		/// <remarks>
		/// The default is <code>MessagePriorityComparer</code>.
		/// </remarks>
		public IComparer MessagePriorityComparer
		{
			get
			{
				return messagePriorityComparer;
			}
			set
			{
				messagePriorityComparer = value;
				delayedCallbackMessageChange.Trigger();
			}
		}

		/// <summary>
		/// The appearance of the message on the line (of the level "Default" while none is active).
		/// Never null.
		/// </summary>
		[Browsable(false)]
		public MessageAppearance CurrentMessageAppearance
		{
			get
			{
				return currentMessageAppearance;
			}
		}

		/// <summary>
		/// Sets the appearance of a level: the first character of a message id ("S", "E", "W", "M",
		/// "I", "L") or "Default" for all others and for the empty line.
		/// </summary>
		public void SetMessageAppearance(string sLevel, MessageAppearance messageAppearance)
		{
			lock (htMessageAppearances)
			{
				htMessageAppearances[sLevel] = messageAppearance;
			}
			delayedCallbackMessageChange.Trigger();
		}

		/// <summary>
		/// Raised on the UI thread when CurrentMessageAppearance has changed.
		/// </summary>
		[Category("Messaging")]
		public event EventHandler MessageAppearanceChanged;

		protected virtual void OnMessageAppearanceChanged(EventArgs e)
		{
			if (this.MessageAppearanceChanged != null)
			{
				this.MessageAppearanceChanged(this, e);
			}
		}

		/// <summary>
		/// Runs on the service's thread: it only updates the table under the lock and leaves all
		/// control access to the delayed callback.
		/// </summary>
		private void localMessageChange(object sender, MessageChangeEventArgs e)
		{
			MessagingService service = messagingService;
			if (service == null)
			{
				return;
			}
			for(int i = 0; i < e.Messages.Length; i++)
			{
				Message msg = e.Messages[i];
				string msgId = service.GetFullMessageId(msg);
				// Only active messages are shown; a message leaves the line as soon as it is
				// deactivated.
				lock (htMessages)
				{
					if (msg.MessageState == MessageState.Activated)
					{
						htMessages[msgId] = msg;
					}
					else
					{
						htMessages.Remove(msgId);
					}
				}
			}
			// A change shows the first message again, so a new message of a higher priority is
			// seen at once.
			displayedFullMessageId = "";
			delayedCallbackMessageChange.Trigger();
		}

		/// <summary>
		/// Runs on the UI thread once the handle exists; until then the refresh waits for
		/// OnHandleCreated, so the roll-through timer is always started on the UI thread.
		/// </summary>
		private void delayedCallbackMessageChange_Elapsed(object sender, System.EventArgs e)
		{
			if (this.DesignMode || !this.IsHandleCreated)
			{
				return;
			}
			RefreshDisplay(false);
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			delayedCallbackMessageChange.Trigger();
		}

		private void timerRollThrough_Tick(object sender, EventArgs e)
		{
			RefreshDisplay(true);
		}

		/// <summary>
		/// Shows the message that is due, in order of priority (or activation time): the first one,
		/// the one already on the line or, when rolling on, the next one after it.
		/// </summary>
		private void RefreshDisplay(bool bRollOn)
		{
			try
			{
				Message[] messages;
				lock (htMessages)
				{
					messages = new Message[htMessages.Count];
					htMessages.Values.CopyTo(messages, 0);
				}
				if (messages.Length > 1)
				{
					if (timePriority == true)
					{
						Array.Sort(messages, messageTimeComparer);
					}
					else
					{
						Array.Sort(messages, messagePriorityComparer);
					}
				}

				Message message = null;
				if (messages.Length > 0)
				{
					int index = 0;
					if (rollThrough)
					{
						for (int i = 0; i < messages.Length; i++)
						{
							if (messages[i].FullMessageId == displayedFullMessageId)
							{
								index = bRollOn ? (i + 1) % messages.Length : i;
								break;
							}
						}
					}
					message = messages[index];
				}

				string sLevel = DEFAULT_LEVEL;
				string sText;
				if (message == null)
				{
					displayedFullMessageId = "";
					sText = (statusMessage == null) ? "" : statusMessage;
				}
				else
				{
					displayedFullMessageId = message.FullMessageId;
					if (message.MessageId.Length > 0)
					{
						sLevel = message.MessageId.Substring(0, 1);
					}
					sText = (messagingService == null) ? message.MessageId
						: messagingService.GetTranslatedText(message, displayMessageId, useFullId);
					// The line shows all lines of the text, joined with the marker.
					sText = sText.Replace(EOL, NEW_LINE + " ");
				}

				// The roll goes on only while there is more than one message to show.
				timerRollThrough.Enabled = rollThrough && messages.Length > 1;

				SetCurrentMessageAppearance(sLevel);
				labelMessage.Text = sText;
			}
			catch (Exception ex)
			{
				// Errors are passed to the shared handler so a failing refresh does not escape
				// the timer callback.
				de.dordato.util.ErrorHandling.Raise(ex);
			}
		}

		/// <summary>
		/// Takes the appearance of the level, or of "Default" when the level has none, and shows its
		/// colours and font size.
		/// </summary>
		private void SetCurrentMessageAppearance(string sLevel)
		{
			MessageAppearance messageAppearance;
			lock (htMessageAppearances)
			{
				messageAppearance = (MessageAppearance)htMessageAppearances[sLevel];
				if (messageAppearance == null)
				{
					messageAppearance = (MessageAppearance)htMessageAppearances[DEFAULT_LEVEL];
				}
			}
			if (messageAppearance == null)
			{
				messageAppearance = currentMessageAppearance;
			}

			this.BackColor = messageAppearance.MessageBackColor;
			this.ForeColor = messageAppearance.MessageForeColor;
			Font font = this.Font;
			if (messageAppearance.RelFontSizeChange != 0)
			{
				float fSize = Math.Max(1F, font.Size + messageAppearance.RelFontSizeChange);
				if (fontMessage == null || fontMessage.Size != fSize || !fontMessage.FontFamily.Equals(font.FontFamily) || fontMessage.Style != font.Style)
				{
					Font fontOld = fontMessage;
					fontMessage = new Font(font.FontFamily, fSize, font.Style, font.Unit);
					labelMessage.Font = fontMessage;
					if (fontOld != null)
					{
						fontOld.Dispose();
					}
				}
			}
			else if (fontMessage != null)
			{
				// back to the control's font
				labelMessage.Font = null;
				fontMessage.Dispose();
				fontMessage = null;
			}

			if (messageAppearance != currentMessageAppearance)
			{
				currentMessageAppearance = messageAppearance;
				OnMessageAppearanceChanged(EventArgs.Empty);
			}
		}

		protected override void OnFontChanged(EventArgs e)
		{
			base.OnFontChanged(e);
			// A relative font size follows the new base font.
			delayedCallbackMessageChange.Trigger();
		}

		/// <summary>
		/// A click on the line resets all messages when ResetAllOnClick is set.
		/// </summary>
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (resetAllOnClick && messagingService != null)
			{
				messagingService.ResetAllMessages();
			}
		}

		/// <summary>
		/// Forwards clicks on the inner label so they count as clicks on this control.
		/// </summary>
		private void labelMessage_Click(object sender, EventArgs e)
		{
			OnClick(EventArgs.Empty);
		}
	}
}
