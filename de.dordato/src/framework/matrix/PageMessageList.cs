/*
 * Shows a list of messages. Selecting one puts its translated text on a full-width button and
 * fills four read-only fields with its activation details. Clicking the button resets the selected
 * message through the messaging service. The list only gets its messaging service in PerformInit,
 * which runs on EndInit or, if that failed, when services report being initialized after Load. On
 * activation, the navigation node supplies two function keys: one returns to the caller and one
 * triggers the reset button.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using de.dordato.framework.matrix;
using de.dordato.messaging;
using de.dordato.pm.winforms;

namespace de.dordato.framework.matrix
{
	[ToolboxItem(false)]
	public class PageMessageList : Page
	{
		private de.dordato.messaging.MessageListView messageListView;
		
		private System.ComponentModel.IContainer components = null;
        private Button buttonMessageTextAndReset;

		/// <summary>
		/// initializing blocks PerformInit between BeginInit and EndInit. initialized stops the
		/// services-initialized handler from attaching the service again once it has succeeded.
		/// </summary>
		private bool 	initializing = false;
		private bool	initialized  = false;
		
		/// <summary>
		/// Both keys stay None until navigationHelper_Activated reads them from the node
		/// properties.
		/// </summary>
		private Keys 	keyOK  = Keys.None;
		private Keys	keyReset = Keys.None;
		private PmEdit pmEditFirstActivation;
		private PmEdit pmEditActivationCount;
		private PmEdit pmEditAttributes;
        private PmEdit pmEditDeActivation;
		
		public PageMessageList()
		{
			InitializeComponent();
		}

		/// <summary> 
		/// Bereinigt alle verwendeten Ressourcen.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.messageListView = new de.dordato.messaging.MessageListView();
            this.buttonMessageTextAndReset = new System.Windows.Forms.Button();
            this.pmEditFirstActivation = new de.dordato.pm.winforms.PmEdit();
            this.pmEditActivationCount = new de.dordato.pm.winforms.PmEdit();
            this.pmEditAttributes = new de.dordato.pm.winforms.PmEdit();
            this.pmEditDeActivation = new de.dordato.pm.winforms.PmEdit();
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFirstActivation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivationCount)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditAttributes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDeActivation)).BeginInit();
            this.SuspendLayout();
            // 
            // navigationHelper
            // 
            this.navigationHelper.KeyPressed += new System.Windows.Forms.KeyEventHandler(this.navigationHelper_KeyPressed);
            this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
            this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
            this.navigationHelper.DeActivated += new System.EventHandler(this.navigationHelper_DeActivated);
            // 
            // messageListView
            // 
            this.messageListView.DisplayMessageId = true;
            this.messageListView.ForeColor = System.Drawing.Color.Black;
            this.messageListView.Location = new System.Drawing.Point(0, 0);
            MessagePriorityComparer messagePriorityComparer1 = new MessagePriorityComparer();
            this.messageListView.MessagePriorityComparer = messagePriorityComparer1;
            this.messageListView.MessagingService = null;
            this.messageListView.Name = "messageListView";
            this.messageListView.NrOfLinesDisplayed = 2;
            this.messageListView.Size = new System.Drawing.Size(640, 280);
            this.messageListView.TabIndex = 0;
            this.messageListView.TimePriority = true;
            this.messageListView.TranslateService = null;
            this.messageListView.UseFullId = true;
            this.messageListView.SelectedIndexChanged += new System.EventHandler(this.messageListView_SelectedIndexChanged);
            // 
            // buttonMessageTextAndReset
            // 
            this.buttonMessageTextAndReset.Location = new System.Drawing.Point(0, 280);
            this.buttonMessageTextAndReset.Name = "buttonMessageTextAndReset";
            this.buttonMessageTextAndReset.Size = new System.Drawing.Size(640, 56);
            this.buttonMessageTextAndReset.TabIndex = 2;
            this.winFormTranslator.SetTranslate(this.buttonMessageTextAndReset, true);
            this.buttonMessageTextAndReset.Click += new System.EventHandler(this.buttonReset_Click);
            // 
            // pmEditFirstActivation
            // 
            this.pmEditFirstActivation.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditFirstActivation.Location = new System.Drawing.Point(0, 336);
            this.pmEditFirstActivation.Name = "pmEditFirstActivation";
            this.pmEditFirstActivation.NavGroupId = "";
            this.pmEditFirstActivation.NavOperator = null;
            this.pmEditFirstActivation.PmAttributes = "Label=Erste Aktivierung;";
            this.pmEditFirstActivation.PmDataViewName = "";
            this.pmEditFirstActivation.PmId = "PageMessageList.FirstActivation";
            this.pmEditFirstActivation.PmMiniTouchKeyboardActive = false;
            this.pmEditFirstActivation.PmRowsOffset = 0;
            this.pmEditFirstActivation.ReadOnly = true;
            this.pmEditFirstActivation.Size = new System.Drawing.Size(296, 24);
            this.pmEditFirstActivation.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditFirstActivation.TabIndex = 3;
            // 
            // pmEditActivationCount
            // 
            this.pmEditActivationCount.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditActivationCount.LabelSizeRel = 70;
            this.pmEditActivationCount.Location = new System.Drawing.Point(296, 336);
            this.pmEditActivationCount.Name = "pmEditActivationCount";
            this.pmEditActivationCount.NavGroupId = "";
            this.pmEditActivationCount.NavOperator = null;
            this.pmEditActivationCount.PmAttributes = "Label=Anzahl Aktivierungen;";
            this.pmEditActivationCount.PmDataViewName = "";
            this.pmEditActivationCount.PmId = "PageMessageList.ActivationCount";
            this.pmEditActivationCount.PmMiniTouchKeyboardActive = false;
            this.pmEditActivationCount.PmRowsOffset = 0;
            this.pmEditActivationCount.ReadOnly = true;
            this.pmEditActivationCount.Size = new System.Drawing.Size(344, 24);
            this.pmEditActivationCount.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditActivationCount.TabIndex = 3;
            // 
            // pmEditAttributes
            // 
            this.pmEditAttributes.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditAttributes.LabelSizeRel = 30;
            this.pmEditAttributes.Location = new System.Drawing.Point(296, 360);
            this.pmEditAttributes.Name = "pmEditAttributes";
            this.pmEditAttributes.NavGroupId = "";
            this.pmEditAttributes.NavOperator = null;
            this.pmEditAttributes.PmAttributes = "Label=Attribute;";
            this.pmEditAttributes.PmDataViewName = "";
            this.pmEditAttributes.PmId = "PageMessageList.Attributes";
            this.pmEditAttributes.PmMiniTouchKeyboardActive = false;
            this.pmEditAttributes.PmRowsOffset = 0;
            this.pmEditAttributes.ReadOnly = true;
            this.pmEditAttributes.Size = new System.Drawing.Size(344, 24);
            this.pmEditAttributes.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditAttributes.TabIndex = 3;
            // 
            // pmEditDeActivation
            // 
            this.pmEditDeActivation.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Top_Center;
            this.pmEditDeActivation.Location = new System.Drawing.Point(0, 360);
            this.pmEditDeActivation.Name = "pmEditDeActivation";
            this.pmEditDeActivation.NavGroupId = "";
            this.pmEditDeActivation.NavOperator = null;
            this.pmEditDeActivation.PmAttributes = "Label=Deaktivierung;";
            this.pmEditDeActivation.PmDataViewName = "";
            this.pmEditDeActivation.PmId = "PageMessageList.DeActivation";
            this.pmEditDeActivation.PmMiniTouchKeyboardActive = false;
            this.pmEditDeActivation.PmRowsOffset = 0;
            this.pmEditDeActivation.ReadOnly = true;
            this.pmEditDeActivation.Size = new System.Drawing.Size(296, 24);
            this.pmEditDeActivation.SpecialEditor = de.dordato.pm.winforms.SpecialEditor.none;
            this.pmEditDeActivation.TabIndex = 3;
            // 
            // PageMessageList
            // 
            this.Controls.Add(this.pmEditFirstActivation);
            this.Controls.Add(this.buttonMessageTextAndReset);
            this.Controls.Add(this.messageListView);
            this.Controls.Add(this.pmEditActivationCount);
            this.Controls.Add(this.pmEditAttributes);
            this.Controls.Add(this.pmEditDeActivation);
            this.Name = "PageMessageList";
            this.Size = new System.Drawing.Size(640, 384);
            this.Load += new System.EventHandler(this.PageMessageList_Load);
            ((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditFirstActivation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditActivationCount)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditAttributes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pmEditDeActivation)).EndInit();
            this.ResumeLayout(false);
		}
		#endregion
		
		#region private Methoden des Designers		
		/// <summary>
		/// Does nothing while between BeginInit and EndInit. If reading the messaging service
		/// throws, the exception is swallowed and initialized stays false, so a later
		/// services-initialized event retries.
		/// </summary>
		private void PerformInit()
		{
			if ( !initializing )
			{			
				try
				{
					messageListView.MessagingService 		= MF.Services.MessagingService;
					initialized = true;
				}
				catch(Exception) {}
			}
			
		}
		
		private void LocalServices_Initialized(object sender, EventArgs e)
		{
			if ( !initialized )
			{
				PerformInit();
			}
		}
		#endregion
		
		#region public Methoden des Designers
		public void BeginInit()
		{
			initializing = true;
		}
		
		public void EndInit()
		{
			initializing = false;
			PerformInit();
		}	
		#endregion
		
		private void PageMessageList_Load(object sender, EventArgs e)
		{						
			// Defers setup to the moment services report being ready. The handler only acts if
			// PerformInit has not yet succeeded.
			MF.Services.Initialized 		+= new EventHandler(LocalServices_Initialized);
		}		
		
		private void navigationHelper_Connected(object sender, EventArgs e)
		{			
		}
		
		private void navigationHelper_Activated(object sender, EventArgs e)
		{
			try
			{
				de.dordato.winforms.NavNode node = navigationHelper.NavNode;
				// Keys are looked up by name from node properties. Any failure goes to
				// HandleException and leaves the previous key values in place.
				keyOK 	= de.dordato.winforms.NavNode.GetKeyDataFromName(node.GetProperty("FKeyOk"));
				keyReset= de.dordato.winforms.NavNode.GetKeyDataFromName(node.GetProperty("FKeyReset"));
			}
			catch(Exception ex)
			{
				MF.Services.HandleException(ex);
			}
		}

		private void navigationHelper_KeyPressed(object sender, KeyEventArgs e)
		{
			if ( e.KeyData == keyOK )
			{
				MF.Services.NavigationController.NavigateToCaller();
			}
			else if ( e.KeyData == keyReset)
			{
				// Going through PerformClick makes the reset key take exactly the same path as
				// touching the button.
				buttonMessageTextAndReset.PerformClick();
			}
		}
				
		private void navigationHelper_DeActivated(object sender, EventArgs e)
		{
		}

		private void messageListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the first selected item counts, and its Tag is expected to hold the Message.
			// With no selection or a null Tag, control falls through to the clearing code below.
			if ( messageListView.PmListView.SelectedIndices.Count > 0 )
			{
				int index = messageListView.PmListView.SelectedIndices[0];
				de.dordato.messaging.Message msg = (de.dordato.messaging.Message)messageListView.PmListView.Items[index].Tag;
				if ( msg != null )
				{
					string text = MF.Services.MessagingService.GetTranslatedText(msg, false, true);
					buttonMessageTextAndReset.Text = text;
					pmEditFirstActivation.SetValue(0, msg.FirstActivationIsoTime);				
					pmEditDeActivation.SetValue(0, msg.DeactivationIsoTime);				
					pmEditActivationCount.SetValue(0, msg.ActivationCount.ToString());
					pmEditAttributes.SetValue(0, msg.Attributes.ToString());				
					return;
				}
			}
			// Clears the details so nothing from a previous selection stays visible.
			buttonMessageTextAndReset.Text = "";
			pmEditFirstActivation.SetValue(0, "");				
			pmEditDeActivation.SetValue(0,"");				
			pmEditActivationCount.SetValue(0,"");
			pmEditAttributes.SetValue(0, "");			
		}

		private void buttonReset_Click(object sender, EventArgs e)
		{
			if ( messageListView.PmListView.SelectedIndices.Count > 0 )
			{
				int index = messageListView.PmListView.SelectedIndices[0];
				de.dordato.messaging.Message msg = (de.dordato.messaging.Message)messageListView.PmListView.Items[index].Tag;
				if ( msg != null )
				{					
					// The reset is addressed by the full message id. With no selection or a null
					// Tag, nothing is sent.
					MF.Services.MessagingService.ResetMessage(msg.FullMessageId);				
				}
			}
		}

	}
}
