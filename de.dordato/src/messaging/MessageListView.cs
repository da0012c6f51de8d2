/*
 * A user control that lists the messages of a MessagingService in three columns: text, last
 * activation time and state. The MessageChange handler records each incoming message in a
 * hashtable keyed by full message id, under a lock, and then triggers the delayed callback. When
 * that callback elapses, the table is copied out, sorted by time or by priority, and written into
 * the list rows by index; the previous selection is restored and ListHasChanged is raised. Each
 * display-related property setter triggers the same callback, so a settings change and a message
 * change both lead to the same rebuild.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace de.dordato.messaging
{
	/// <summary>
	/// A user control which contains a <code>PmListView</code> and displays all available messages.
	/// </summary>
	public class MessageListView : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// EOL splits the translated text into lines, and NEW_LINE is the marker placed before each
		/// further line that is joined onto the same row.
		/// </summary>
		private const string EOL = "\r\n";
		private const string NEW_LINE = "↵";

		private de.dordato.pm.winforms.PmListView pmListView;
		private System.Windows.Forms.ColumnHeader columnHeaderMessageText;
		private de.dordato.winforms.DelayedCallback delayedCallbackMessageChange;
		private System.Windows.Forms.ColumnHeader columnHeaderStatus;
		private System.Windows.Forms.ColumnHeader columnHeaderActivationTime;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// These four flags feed GetTranslatedText during the rebuild; each setter triggers a
		/// rebuild only when the value actually changes.
		/// </summary>
		private bool useFullId = false;
		private bool timePriority = false;
		private bool displayServicePath = false;
		private bool displayMessageId = true;

		private MessagingService messagingService = null;
		private de.dordato.interfaces.TranslateService translateService = null;
		/// <summary>
		/// The number of text lines joined into one row; the setter keeps it at 1 or more.
		/// </summary>
		private int nNrOfLinesDisplayed = 1;
		// key = full message id
		private Hashtable htMessages = new Hashtable();

		/// <summary>
		/// The two sort orders; TimePriority chooses which one the rebuild uses.
		/// </summary>
		private IComparer messageTimeComparer = new MessageTimeComparer();
		private IComparer messagePriorityComparer = new MessagePriorityComparer();

		/// <summary>
		/// The handler is kept in a field so that the same delegate can be removed both in Dispose
		/// and when MessagingService is replaced.
		/// </summary>
		MessageChangeEventHandler localMessageChangeEventHandler = null;

		/// <summary>
		/// Constructor for IDE.
		/// </summary>
		public MessageListView()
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
					// Unsubscribing stops the service from calling into a disposed control.
					messagingService.MessageChange -= localMessageChangeEventHandler;
				}
				if(components != null)
				{
					components.Dispose();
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
			this.pmListView = new de.dordato.pm.winforms.PmListView();
			this.columnHeaderMessageText = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderActivationTime = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderStatus = new System.Windows.Forms.ColumnHeader();
			this.delayedCallbackMessageChange = new de.dordato.winforms.DelayedCallback(this.components);
			this.SuspendLayout();
			// 
			// pmListView
			// 
			this.pmListView.AutoColumnConstraints = "65%;23%;12%";
			this.pmListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeaderMessageText,
            this.columnHeaderActivationTime,
            this.columnHeaderStatus});
			this.pmListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pmListView.ForeColor = System.Drawing.Color.Black;
			this.pmListView.FullRowSelect = true;
			this.pmListView.GridLines = true;
			this.pmListView.HideSelection = false;
			this.pmListView.Location = new System.Drawing.Point(0, 0);
			this.pmListView.MultiSelect = false;
			this.pmListView.Name = "pmListView";
			this.pmListView.Size = new System.Drawing.Size(638, 488);
			this.pmListView.TabIndex = 0;
			this.pmListView.UseCompatibleStateImageBehavior = false;
			this.pmListView.View = System.Windows.Forms.View.Details;
			this.pmListView.SelectedIndexChanged += new System.EventHandler(pmListView_SelectedIndexChanged);
			this.pmListView.Click += new System.EventHandler(this.pmListView_Click);
			// 
			// columnHeaderMessageText
			// 
			this.columnHeaderMessageText.Text = "Meldung";
			this.columnHeaderMessageText.Width = 412;
			// 
			// columnHeaderActivationTime
			// 
			this.columnHeaderActivationTime.Text = "Letzte Aktivierung";
			this.columnHeaderActivationTime.Width = 145;
			// 
			// columnHeaderStatus
			// 
			this.columnHeaderStatus.Text = "Status";
			this.columnHeaderStatus.Width = 76;
			// 
			// delayedCallbackMessageChange
			// 
			this.delayedCallbackMessageChange.Delay = 100;
			this.delayedCallbackMessageChange.Elapsed += new System.EventHandler(this.delayedCallbackMessageChange_Elapsed);
			// 
			// MessageListView
			// 
			this.Controls.Add(this.pmListView);
			this.Name = "MessageListView";
			this.Size = new System.Drawing.Size(638, 488);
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
		/// Set true to place the full service path in front of the message when fetching the text
		/// from the messaging services but without root service id.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("false"),
		Description("Set true to place the full service path in front of the message when fetching the text from the messaging services but without root service id."),
		Browsable(true)]
		public virtual bool DisplayServicePath
		{
			get
			{
				return displayServicePath;
			}

			set
			{
				if(value != displayServicePath)
				{
					displayServicePath = value;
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
		/// The <code>MessagingService</code> this control shall monitor for messages.
		/// </summary>
		/// <remarks>The <code>MessageListView</code> automatically registers as a message receiver at the specified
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
				// The old service is unsubscribed before the new one is subscribed, so at most one
				// service feeds this control; a rebuild is triggered even if the same instance is
				// set again.
				if(messagingService != null)
				{
					messagingService.MessageChange -= localMessageChangeEventHandler;
				}
				messagingService = value;
				if(messagingService != null)
				{
					messagingService.MessageChange += localMessageChangeEventHandler;
				}
                delayedCallbackMessageChange.Trigger();
			}
		}
		/// <summary>
		/// The <code>TranslateService</code> this control shall get the text translations from.
		/// </summary>
		[Category("Messaging"),
		DefaultValue("null"),
		Description("The TranslateService this control shall get the text translations from."),
		Browsable(false)]
		public de.dordato.interfaces.TranslateService TranslateService
		{
			get
			{
				return translateService;
			}
			set
			{
				translateService = value;
				delayedCallbackMessageChange.Trigger();
			}
		}

		[Category("Messaging"),
		DefaultValue(1),
		Description("The number of lines (separated by \r\n) which are displayed in the ListView."),
		Browsable(true)]
		public int NrOfLinesDisplayed
		{
			get
			{
				return nNrOfLinesDisplayed;
			}
			set
			{
				// Values below 1 are clamped, so 0 or -3 both become 1.
				if(value < 1)
				{
					nNrOfLinesDisplayed = 1;
				}
				else
				{
					nNrOfLinesDisplayed = value;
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

		private void localMessageChange(object sender, MessageChangeEventArgs e)
		{
			bool needUpdate = false;

			// this is executed in the other thread! so a real copy of any
			// object must be performed
			for(int i = 0; i < e.Messages.Length; i++)
			{
				Message msg = e.Messages[i];
				// The key comes from the service, so a later message with the same full id
				// replaces the earlier entry instead of adding a row.
				string msgId = messagingService.GetFullMessageId (msg);
				// Resetted and Created messages are dropped from the table, so they disappear from
				// the list; every other state is stored.
				if (msg.messageState == MessageState.Resetted ||
					msg.messageState == MessageState.Created)
				{
					lock (htMessages)
					{
						htMessages.Remove (msgId);
					}
					needUpdate = true;
				}
				else
				{
					lock (htMessages)
					{
						htMessages [msgId] = msg;
					}
					needUpdate = true;
				}
			}
			// needUpdate is set for every message, so any non-empty event array triggers a rebuild
			// and an empty one triggers nothing.
			if (needUpdate)
			{
				delayedCallbackMessageChange.Trigger ();
			}
		}

		private void delayedCallbackMessageChange_Elapsed(object sender, System.EventArgs e)
		{
			try
			{
				if (this.DesignMode)
				{
					return;
				}
				string selectedFullMessageId = "";
				// The selection is remembered by FullMessageId because every row is replaced below
				// and the replacement items carry no selection.
				if (pmListView.SelectedItems.Count > 0)
				{
					selectedFullMessageId = ((Message)pmListView.SelectedItems[0].Tag).FullMessageId;
				}
				else
				{
					selectedFullMessageId = "";
				}
				Message[] messages;
				// Taking a snapshot under the lock lets the sorting and list building run without
				// blocking the MessageChange handler.
				lock (htMessages)
				{
					messages = new Message [htMessages.Count];
					htMessages.Values.CopyTo (messages, 0);
				}
				try
				{
					// Surplus rows are removed from the end; the remaining rows are overwritten by
					// index, which avoids clearing the whole list.
					while (pmListView.Items.Count > messages.Length)
					{
						pmListView.Items.RemoveAt (pmListView.Items.Count - 1);
					}
					if (messages.Length != 0) 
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
					System.Windows.Forms.ListViewItem newItem;
					for (int i = 0; i < messages.Length; i++)
					{
						// Without a MessagingService, the row shows the message's full id instead
						// of translated text.
						string messageText = (messagingService != null)
							? messagingService.GetTranslatedText (messages [i], displayMessageId, useFullId, DisplayServicePath)
							: messages [i].FullMessageId;
                        string actMsg = messageText;
                        messageText = "";
                        // Example with the text "A\r\nB\r\nC" and 2 lines: step 0 appends "A" and
                        // leaves "B\r\nC"; step 1 appends the marker and "B"; the loop then ends
                        // and "C" is dropped. Text without EOL is appended whole and the loop
                        // breaks.
                        for (int k = 0; k < nNrOfLinesDisplayed; k++)
                        {
                            int nextIndx = actMsg.IndexOf(MessageListView.EOL);
                            string lineMarker = (k == 0) ? "" : MessageListView.NEW_LINE + " ";
                            if (actMsg.IndexOf(MessageListView.EOL) >= 0)
                            {
                                messageText = messageText + lineMarker + actMsg.Substring(0, nextIndx);
                                actMsg = actMsg.Substring(nextIndx + MessageListView.EOL.Length, actMsg.Length - (nextIndx + MessageListView.EOL.Length));
                            }
                            else
                            {
                                messageText = messageText + lineMarker + actMsg;
                                break;
                            }
                        }

                        // The cell order matches the column headers: text, last activation, state.
                        // The Tag keeps the Message for later selection lookups.
                        newItem = new ListViewItem (new string []
											    {
												    messageText,
												    messages [i].LastActivationIsoTime,
												    messages [i].MessageState.ToString ()
											    });
						newItem.Tag = messages [i];

						// Rows that already exist are replaced in place, and the rest are
						// appended.
						if (i < pmListView.Items.Count)
						{
							pmListView.Items [i] = newItem;
						}
						else
						{
							pmListView.Items.Add (newItem);
						}
					}
					// The first row whose message has the remembered id is selected again; if that
					// message is gone, the list ends with no selection.
					if (!selectedFullMessageId.Equals(""))
					{
						foreach (ListViewItem item in pmListView.Items)
						{
							string messageId = ((Message)item.Tag).FullMessageId;
							if (messageId.Equals(selectedFullMessageId))
							{
								item.Selected = true;
								break;
							}
						}
					}
					// Raised only after a rebuild completes without an exception.
					OnListHasChanged (EventArgs.Empty);
				}
				catch (Exception ex)
				{
					// Failures during the rebuild go to ErrorHandling.Raise instead of escaping
					// from the Elapsed handler.
					de.dordato.util.ErrorHandling.Raise (ex);
				}
			}
			finally
			{
			}
		}

		/// <summary>
		/// Gives callers direct access to the inner list, for example to read SelectedItems and
		/// their Message tags.
		/// </summary>
		public de.dordato.pm.winforms.PmListView PmListView
		{
			get
			{
				return pmListView;
			}
		}
        [Category("Verhalten")]
        public event EventHandler ListHasChanged;

        /// <summary>
        /// Raises ListHasChanged with this control as sender, if any handlers are attached.
        /// </summary>
        protected virtual void OnListHasChanged(EventArgs e)
        {
            if (this.ListHasChanged != null)
            {
                this.ListHasChanged(this, e);
            }
        }
        [Category("Verhalten")]
        public event EventHandler SelectedIndexChanged;

        protected virtual void OnSelectedIndexChanged(EventArgs e)
        {
            if (this.SelectedIndexChanged != null)
            {
                this.SelectedIndexChanged(this, e);
            }
        }
        /// <summary>
        /// Forwards the inner list's selection change as this control's own SelectedIndexChanged
        /// event, with this control as sender.
        /// </summary>
        private void pmListView_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectedIndexChanged(e);
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
        }

        /// <summary>
        /// Routes clicks on the inner list through OnClick, so subscribers to this control's Click
        /// event also see them.
        /// </summary>
        private void pmListView_Click(object sender, EventArgs e)
        {
            OnClick(EventArgs.Empty);
        }
	}
}
