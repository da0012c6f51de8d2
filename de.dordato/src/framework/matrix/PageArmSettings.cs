/*
 * Settings page whose edit fields are bound to the "System.ARM.*" setup values, and which mails
 * message activations and deactivations over SMTP when the protocol setting is "email". After the
 * page is connected it subscribes to message changes and to a one-second cycle. The change handler
 * filters incoming messages into alPendingMessages. The cycle handler sends deactivations at once
 * and activations once their delay has passed. It then records each mailed activation in
 * alArmActivatedMessages, so that the matching deactivation later gets past the filter. Both lists
 * are only touched inside locks on their SyncRoot.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Windows.Forms;
using Message = de.dordato.messaging.Message;
using de.dordato.pm.winforms;
using de.dordato.pm.core;
using System.Collections;
using System.Net.Mail;
using de.dordato.messaging;
using de.dordato.util;

#endregion

namespace de.dordato.framework.matrix
{
	[System.ComponentModel.ToolboxItem(false)]
	public class PageArmSettings : Page
	{
		private PmEdit pmEditSmtpServer;
		private PmEdit pmEditProtocol;
		private PmEdit pmEditDefaultRecvAddr;
		private PmEdit pmEditSendAddr;
		private PmEdit pmEditSubject;
		private PmEdit pmEditBody;
		private PmEdit pmEditDefaultDelay;
		private PmEdit pmEditDefaultGroup;
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Messages waiting to be mailed. MessagingService_MessageChange adds to it and
		/// Instance_Cycle1Sec removes from it.
		/// </summary>
		private System.Collections.ArrayList alPendingMessages = new System.Collections.ArrayList();
		
		/// <summary>
		/// An entry is added after an activation mail is sent and removed when the matching
		/// deactivation is queued.
		/// </summary>
		private System.Collections.ArrayList alArmActivatedMessages = new System.Collections.ArrayList();	// IDs of messages whose activation was reported by Arm

		public PageArmSettings()
		{
			if(components != null)
			{
			}
			
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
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
			this.pmEditSmtpServer = new de.dordato.pm.winforms.PmEdit();
			this.pmEditProtocol = new de.dordato.pm.winforms.PmEdit();
			this.pmEditDefaultRecvAddr = new de.dordato.pm.winforms.PmEdit();
			this.pmEditSendAddr = new de.dordato.pm.winforms.PmEdit();
			this.pmEditSubject = new de.dordato.pm.winforms.PmEdit();
			this.pmEditBody = new de.dordato.pm.winforms.PmEdit();
			this.pmEditDefaultDelay = new de.dordato.pm.winforms.PmEdit();
			this.pmEditDefaultGroup = new de.dordato.pm.winforms.PmEdit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSmtpServer)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditProtocol)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDefaultRecvAddr)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSendAddr)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSubject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBody)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDefaultDelay)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDefaultGroup)).BeginInit();
			this.SuspendLayout();
			// 
			// navigationHelper
			// 
			this.navigationHelper.DeActivating += new System.ComponentModel.CancelEventHandler(this.navigationHelper_DeActivating);
			this.navigationHelper.Activated += new System.EventHandler(this.navigationHelper_Activated);
			this.navigationHelper.Connected += new System.EventHandler(this.navigationHelper_Connected);
			// 
			// pmEditSmtpServer
			// 
			this.pmEditSmtpServer.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditSmtpServer.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditSmtpServer.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditSmtpServer.Location = new System.Drawing.Point(8, 104);
			this.pmEditSmtpServer.Name = "pmEditSmtpServer";
			this.pmEditSmtpServer.NavOperator = null;
			this.pmEditSmtpServer.PmAttributes = "";
			this.pmEditSmtpServer.PmDataViewName = "SetupView";
			this.pmEditSmtpServer.PmId = "System.ARM.SmtpServer";
			this.pmEditSmtpServer.PmMiniTouchKeyboardActive = false;
			this.pmEditSmtpServer.PmRowsOffset = 0;
			this.pmEditSmtpServer.ReadOnly = false;
			this.pmEditSmtpServer.Size = new System.Drawing.Size(624, 24);
			this.pmEditSmtpServer.TabIndex = 13;
			// 
			// pmEditProtocol
			// 
			this.pmEditProtocol.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditProtocol.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditProtocol.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditProtocol.Location = new System.Drawing.Point(8, 8);
			this.pmEditProtocol.Name = "pmEditProtocol";
			this.pmEditProtocol.NavOperator = null;
			this.pmEditProtocol.PmAttributes = "";
			this.pmEditProtocol.PmDataViewName = "SetupView";
			this.pmEditProtocol.PmId = "System.ARM.Protocol";
			this.pmEditProtocol.PmMiniTouchKeyboardActive = false;
			this.pmEditProtocol.PmRowsOffset = 0;
			this.pmEditProtocol.ReadOnly = false;
			this.pmEditProtocol.Size = new System.Drawing.Size(624, 24);
			this.pmEditProtocol.TabIndex = 13;
			// 
			// pmEditDefaultRecvAddr
			// 
			this.pmEditDefaultRecvAddr.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditDefaultRecvAddr.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditDefaultRecvAddr.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditDefaultRecvAddr.Location = new System.Drawing.Point(8, 128);
			this.pmEditDefaultRecvAddr.Name = "pmEditDefaultRecvAddr";
			this.pmEditDefaultRecvAddr.NavOperator = null;
			this.pmEditDefaultRecvAddr.PmAttributes = "";
			this.pmEditDefaultRecvAddr.PmDataViewName = "SetupView";
			this.pmEditDefaultRecvAddr.PmId = "System.ARM.DefaultRecvAddr";
			this.pmEditDefaultRecvAddr.PmMiniTouchKeyboardActive = false;
			this.pmEditDefaultRecvAddr.PmRowsOffset = 0;
			this.pmEditDefaultRecvAddr.ReadOnly = false;
			this.pmEditDefaultRecvAddr.Size = new System.Drawing.Size(624, 24);
			this.pmEditDefaultRecvAddr.TabIndex = 13;
			// 
			// pmEditSendAddr
			// 
			this.pmEditSendAddr.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditSendAddr.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditSendAddr.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditSendAddr.Location = new System.Drawing.Point(8, 152);
			this.pmEditSendAddr.Name = "pmEditSendAddr";
			this.pmEditSendAddr.NavOperator = null;
			this.pmEditSendAddr.PmAttributes = "";
			this.pmEditSendAddr.PmDataViewName = "SetupView";
			this.pmEditSendAddr.PmId = "System.ARM.SendAddr";
			this.pmEditSendAddr.PmMiniTouchKeyboardActive = false;
			this.pmEditSendAddr.PmRowsOffset = 0;
			this.pmEditSendAddr.ReadOnly = false;
			this.pmEditSendAddr.Size = new System.Drawing.Size(624, 24);
			this.pmEditSendAddr.TabIndex = 13;
			// 
			// pmEditSubject
			// 
			this.pmEditSubject.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditSubject.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditSubject.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditSubject.Location = new System.Drawing.Point(8, 176);
			this.pmEditSubject.Name = "pmEditSubject";
			this.pmEditSubject.NavOperator = null;
			this.pmEditSubject.PmAttributes = "";
			this.pmEditSubject.PmDataViewName = "SetupView";
			this.pmEditSubject.PmId = "System.ARM.Subject";
			this.pmEditSubject.PmMiniTouchKeyboardActive = false;
			this.pmEditSubject.PmRowsOffset = 0;
			this.pmEditSubject.ReadOnly = false;
			this.pmEditSubject.Size = new System.Drawing.Size(624, 24);
			this.pmEditSubject.TabIndex = 13;
			// 
			// pmEditBody
			// 
			this.pmEditBody.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditBody.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditBody.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditBody.Location = new System.Drawing.Point(8, 200);
			this.pmEditBody.Name = "pmEditBody";
			this.pmEditBody.NavOperator = null;
			this.pmEditBody.PmAttributes = "";
			this.pmEditBody.PmDataViewName = "SetupView";
			this.pmEditBody.PmId = "System.ARM.Body";
			this.pmEditBody.PmMiniTouchKeyboardActive = false;
			this.pmEditBody.PmRowsOffset = 0;
			this.pmEditBody.ReadOnly = false;
			this.pmEditBody.Size = new System.Drawing.Size(624, 24);
			this.pmEditBody.TabIndex = 13;
			// 
			// pmEditDefaultDelay
			// 
			this.pmEditDefaultDelay.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditDefaultDelay.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditDefaultDelay.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditDefaultDelay.Location = new System.Drawing.Point(8, 56);
			this.pmEditDefaultDelay.Name = "pmEditDefaultDelay";
			this.pmEditDefaultDelay.NavOperator = null;
			this.pmEditDefaultDelay.PmAttributes = "";
			this.pmEditDefaultDelay.PmDataViewName = "SetupView";
			this.pmEditDefaultDelay.PmId = "System.ARM.DefaultDelay";
			this.pmEditDefaultDelay.PmMiniTouchKeyboardActive = false;
			this.pmEditDefaultDelay.PmRowsOffset = 0;
			this.pmEditDefaultDelay.ReadOnly = false;
			this.pmEditDefaultDelay.Size = new System.Drawing.Size(624, 24);
			this.pmEditDefaultDelay.TabIndex = 13;
			// 
			// pmEditDefaultGroup
			// 
			this.pmEditDefaultGroup.Alignment = de.dordato.pm.winforms.CompositeAlignment.Horizontal_Middle_Center;
			this.pmEditDefaultGroup.BorderStyleSelected = System.Windows.Forms.BorderStyle.None;
			this.pmEditDefaultGroup.EditFieldAlignment = de.dordato.pm.winforms.EditFieldAlignment.Auto;
			this.pmEditDefaultGroup.Location = new System.Drawing.Point(8, 80);
			this.pmEditDefaultGroup.Name = "pmEditDefaultGroup";
			this.pmEditDefaultGroup.NavOperator = null;
			this.pmEditDefaultGroup.PmAttributes = "";
			this.pmEditDefaultGroup.PmDataViewName = "SetupView";
			this.pmEditDefaultGroup.PmId = "System.ARM.DefaultGroup";
			this.pmEditDefaultGroup.PmMiniTouchKeyboardActive = false;
			this.pmEditDefaultGroup.PmRowsOffset = 0;
			this.pmEditDefaultGroup.ReadOnly = false;
			this.pmEditDefaultGroup.Size = new System.Drawing.Size(624, 24);
			this.pmEditDefaultGroup.TabIndex = 13;
			// 
			// PageArmSettings
			// 
			this.Controls.Add(this.pmEditSmtpServer);
			this.Controls.Add(this.pmEditProtocol);
			this.Controls.Add(this.pmEditDefaultRecvAddr);
			this.Controls.Add(this.pmEditSendAddr);
			this.Controls.Add(this.pmEditSubject);
			this.Controls.Add(this.pmEditBody);
			this.Controls.Add(this.pmEditDefaultDelay);
			this.Controls.Add(this.pmEditDefaultGroup);
			this.Name = "PageArmSettings";
			this.Size = new System.Drawing.Size(640, 384);
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmMiniTouchKeyboardController)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSmtpServer)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditProtocol)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDefaultRecvAddr)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSendAddr)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditSubject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditBody)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDefaultDelay)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pmEditDefaultGroup)).EndInit();
			this.ResumeLayout(false);

		}		
		#endregion

		/// <summary>
		/// The handlers are subscribed here rather than in the constructor, so they only start
		/// running once the page is connected.
		/// </summary>
		private void navigationHelper_Connected(object sender, System.EventArgs e)
		{
			MF.Services.MessagingService.MessageChange += new de.dordato.messaging.MessageChangeEventHandler(MessagingService_MessageChange);
			MF.Services.Cycle1Sec +=new EventHandler(Instance_Cycle1Sec);
		}

		private void navigationHelper_Activated(object sender, System.EventArgs e)
		{
		}

		private void navigationHelper_DeActivating(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		private void MessagingService_MessageChange(object sender, MessageChangeEventArgs e)
		{
			// The whole handler does nothing unless the setting is exactly "email"; the comparison
			// is case-sensitive.
			if (MF.Services.PmDataViewForSetup.GetValue("System.ARM.Protocol", 0) == "email")
			{
				try 
				{
					foreach (Message msg in e.Messages)
					{
						string strMessageId = msg.MessageId;
						// Only IDs starting with "E" or "S" can reach the pending list.
						if (strMessageId.StartsWith("E") || strMessageId.StartsWith("S"))
						{
							lock (alPendingMessages.SyncRoot)
							{
								bool bOk = true;
								// The loop runs backwards so that RemoveAt(i) does not shift
								// entries not yet visited. An activation of a message that is
								// already pending as activated is dropped, and so is a
								// deactivation when the pending entry is also not activated. If a
								// deactivation arrives while its activation is still waiting out
								// its delay, both are discarded and no mail is sent. A new
								// activation alongside a pending deactivation keeps both.
								for (int i = alPendingMessages.Count - 1; i >= 0; i--)
								{
									Message msg2 = (Message) alPendingMessages[i];
									if (msg2.FullMessageId == msg.FullMessageId)
									{
										if (msg.MessageState == MessageState.Activated && msg2.MessageState == MessageState.Activated)
										{
											bOk = false;	// forget old double
										}
										else if (msg.MessageState != MessageState.Activated && !(msg2.MessageState == MessageState.Activated))
										{
											bOk = false;	// forget leftover deactivation
										}
										else if (msg.MessageState != MessageState.Activated && msg2.MessageState == MessageState.Activated)
										{
											bOk = false;	// deactivate on time
											alPendingMessages.RemoveAt(i);
										}
									}
								}

								lock (alArmActivatedMessages.SyncRoot)
								{
									// A deactivation is queued only if its activation was actually
									// mailed; otherwise it is dropped here.
									if (msg.MessageState != MessageState.Activated)
									{
										if (alArmActivatedMessages.Contains(msg.FullMessageId))
										{
											alArmActivatedMessages.Remove(msg.FullMessageId);
										}
										else
										{
											bOk = false;
										}
									}
								}
								
								if (bOk)
								{
									alPendingMessages.Add(msg);
								}
							}
						}
					}
				} 
				catch (Exception ex) 
				{
					MF.Services.HandleException(ex);
				}
			}
		}

		private void Instance_Cycle1Sec(object sender, EventArgs e)
		{
			ArrayList alMsgsToBeExecuted = new ArrayList();
			// This is a delay in seconds, since it is used with AddSeconds below.
			int iDefaultDelay = MF.Services.PmDataViewForSetup.GetIntValue("System.ARM.DefaultDelay", 0);
			DateTime dtNow = DateTime.Now;
			lock (alPendingMessages.SyncRoot)
			{
				for (int i = alPendingMessages.Count - 1; i >= 0; i--)
				{
					Message m = (Message) alPendingMessages[i];
					if (m.MessageState != MessageState.Activated)
					{
						alPendingMessages.RemoveAt(i);
						alMsgsToBeExecuted.Add(m);
					}
					else
					{
						int iDelay = iDefaultDelay;
						// A per-message "ArmDelay" attribute overrides the default. If it fails to
						// convert, the exception is handled and the default stays. Example: with a
						// default of 30 and ArmDelay "10", an activation first seen at 12:00:00 is
						// sent on the first tick after 12:00:10.
						NameValueList nvl = new NameValueList(MF.Services.MessagingService.TranslateService.GetAttributes(m.MessageId));
						string strTimeoutAttrib = nvl.GetProperty("ArmDelay", ""); 
						if (strTimeoutAttrib != "")
						{
							try { iDelay = PmConversion.ToInt(strTimeoutAttrib); } catch (Exception ex) { MF.Services.HandleException(ex); }
						}
						if (m.FirstActivationTimestamp.AddSeconds(iDelay) < dtNow)
						{
							alPendingMessages.RemoveAt(i);
							alMsgsToBeExecuted.Add(m); 
						}
					}
				}
			}
			
			// Mails are sent outside the pending-list lock, so the change handler does not wait on
			// SMTP calls.
			if (alMsgsToBeExecuted.Count > 0)
			{
				string strDefaultGroup = MF.Services.PmDataViewForSetup.GetValue("System.ARM.DefaultGroup", 0);
				string strMachineType = MF.Services.PmDataViewForSetup.GetValue("Machine.MachineType", 0);
				string strMachineSerialNo = MF.Services.PmDataViewForSetup.GetValue("Machine.SerialNr", 0);
				foreach (Message m in alMsgsToBeExecuted)
				{
					try
					{
						NameValueList nvl = new NameValueList(MF.Services.MessagingService.TranslateService.GetAttributes(m.MessageId));

						SmtpClient sc = new SmtpClient(MF.Services.PmDataViewForSetup.GetValue("System.ARM.SmtpServer", 0));
						MailMessage mm = new MailMessage();
						
						mm.From = new MailAddress(MF.Services.PmDataViewForSetup.GetValue("System.ARM.SendAddr", 0));
						mm.To.Add(new MailAddress(MF.Services.PmDataViewForSetup.GetValue("System.ARM.DefaultRecvAddr", 0)));
						
						string strSubject = MF.Services.PmDataViewForSetup.GetValue("System.ARM.Subject", 0);
						// The subject placeholders are {0} for type/serial, {1} for MessageId, {2}
						// for state and {3} for the ArmGroup attribute or the default group. For
						// example, "Alarm {1} {2}" becomes "Alarm E12 Activated".
						strSubject = strSubject.Replace("{0}", strMachineType + "/" +  strMachineSerialNo);
						strSubject = strSubject.Replace("{1}", m.MessageId);
						strSubject = strSubject.Replace("{2}", m.MessageState.ToString());
						strSubject = strSubject.Replace("{3}", nvl.GetProperty("ArmGroup", strDefaultGroup));
						mm.Subject = strSubject;
						
						string strBody = MF.Services.PmDataViewForSetup.GetValue("System.ARM.Body", 0);
						// The body supports only {0}, which is replaced with the translated
						// message text.
						strBody = strBody.Replace("{0}", MF.Services.MessagingService.GetTranslatedText(m, true, true));
						mm.Body = strBody;
						
						// If Send throws, the message has already left the pending list and is not
						// retried. An activation that fails this way is never recorded, so its
						// deactivation will be filtered out later.
						sc.Send(mm);
						
						if (m.MessageState == MessageState.Activated)
						{
							lock (alArmActivatedMessages.SyncRoot)
							{
								alArmActivatedMessages.Add(m.FullMessageId);
							}
						}
						// Shows a transient message containing the subject of the mail just sent.
						MF.Services.MessagingService.CreateActiveMessage("W_Matrix003", MessageGroup.TransientMessage, "Text=\"EMail mit nachfolgendem Betreff wurde versandt:\r\n" + strSubject + "\";");
					}
					catch (Exception ex) 
					{
						MF.Services.HandleException(ex);
					}
				}
			}
		}
	}
}
