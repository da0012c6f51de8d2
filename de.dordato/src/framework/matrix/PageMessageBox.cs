/*
 * Shows a message box as a page of the matrix UI, with a title bar, an icon image, a message text
 * and up to three buttons. The caller sets MessageBoxButtons first, because FKeyAssignment and
 * ShowDialog both branch on it. It then sets FKeyAssignment, the text, the title and the icon, and
 * calls ShowDialog with an optional result handler. ShowDialog disables the task bar and publishes
 * the F-key captions on it. Answers arrive as button clicks or forwarded function keys, all
 * funnelled through SendKey into EndDialog, which restores the task bar and reports the result.
 * OnPaint picks the largest font at which the message fits and centres it vertically.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.Resources;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Kept out of the designer toolbox.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class PageMessageBox : MatrixPage, de.dordato.interfaces.NonTranslatable, de.dordato.winforms.NavDialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TextBox textBoxMessageText;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label lbMessageBoxIcon;
		private System.Windows.Forms.Label lbMessageBoxTitle;
		private de.dordato.tl.winforms.WinFormTranslator winFormTranslator;

		private System.Windows.Forms.Panel panelButtons;

		/// <summary>
		/// Set on the first time the page becomes visible, so that OnVisibleChanged does not end a
		/// dialog on a hide that happens before it was ever shown.
		/// </summary>
		private bool HasBeenVisible = false;
		/// <summary>
		/// Created lazily in OnPaint with the current message foreground colour. It is dropped on a
		/// design change so the next paint picks up the new colour, and it is disposed in Dispose.
		/// </summary>
		private SolidBrush brushMessageText = null;
		private System.Windows.Forms.PictureBox pictureBoxIcon;
		private MatrixButton matrixButton1;
		private MatrixButton matrixButton2;
		private MatrixButton matrixButton3;
		/// <summary>
		/// Unpadded message text; the text box itself receives this text with leading blank lines
		/// added by OnPaint.
		/// </summary>
		private string sMessageBoxText = "";
		/// <summary>
		/// Re-entrancy counter for SendKey: only the outermost call, where the count is 1,
		/// evaluates the key.
		/// </summary>
		private int nSendKeyEntryCount = 0;
		/// <summary>
		/// Per-result keys filled by FKeyAssignment according to the button layout; SendKey itself
		/// matches against FKeys rather than these fields.
		/// </summary>
		private Keys keyOk = Keys.None;
		private Keys keyCancel = Keys.None;
		private Keys keyRetry = Keys.None;
		private Keys keyYes = Keys.None;
		private Keys keyNo = Keys.None;
		private Keys keyIgnore = Keys.None;
		/// <summary>
		/// Three key slots. Slot 0 belongs to matrixButton3, slot 1 to matrixButton2 and slot 2 to
		/// matrixButton1, as the click handlers show. Defaults apply until FKeyAssignment is set.
		/// </summary>
		private Keys [] FKeys = {Keys.F2, Keys.F3, Keys.F4};
		/// <summary>
		/// German default captions, replaced with translations already in the constructor.
		/// </summary>
		private string sOk = "OK";
		private string sAbbruch = "Abbruch";
		private string sWiederholen = "Wiederholen";
		private string sIgnorieren = "Ignorieren";
		private string sJa = "Ja";
		private string sNein = "Nein";
		/// <summary>
		/// The key names as given to FKeyAssignment, padded with "None"; ShowDialog uses them to
		/// build the task bar caption string.
		/// </summary>
		private string [] saFKeyAssignment = new string [3];
		/// <summary>
		/// Number of tokens given, which may exceed the three stored slots; it must match the
		/// number of buttons of the layout.
		/// </summary>
		private int nFKeyAssignmentCount = 0;
		private MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK;
        private MessageBoxIcon messageBoxIcon = MessageBoxIcon.None;
		/// <summary>
		/// Result callback; when null, EndDialog ends the dialog through the navigation controller
		/// instead.
		/// </summary>
		private de.dordato.winforms.DialogResultHandler dialogResultHandler = null;
		/// <summary>
		/// Reset by ShowDialog and set by EndDialog, so a later hide of the page does not end the
		/// dialog a second time.
		/// </summary>
		private bool EndDialogCalled = false;
		/// <summary>
		/// Task bar enabled state saved by ShowDialog and restored by EndDialog.
		/// </summary>
		private bool bPrevMatrixTaskBarEnabled = true;


        /// <summary>
        /// Applies the configured colour scheme, loads translated captions and fonts, and
        /// subscribes to language, design and font changes.
        /// </summary>
        public PageMessageBox()
		{
			InitializeComponent();

			lbMessageBoxTitle.BackColor = MF.Services.HeaderBackgroundColor;
			lbMessageBoxTitle.ForeColor = MF.Services.HeaderForegroundColor;
			textBoxMessageText.BackColor = MF.Services.DialogBoxMessageBackgroundcolor;
			textBoxMessageText.ForeColor = MF.Services.DialogBoxMessageForegroundcolor;
			lbMessageBoxIcon.BackColor = MF.Services.DialogBoxMessageBackgroundcolor;
			lbMessageBoxIcon.ForeColor = MF.Services.DialogBoxMessageForegroundcolor;
			pictureBoxIcon.BackColor = MF.Services.DialogBoxMessageBackgroundcolor;
			pictureBoxIcon.ForeColor = MF.Services.DialogBoxMessageForegroundcolor;
			panelButtons.ForeColor = MF.Services.DialogBoxMessageForegroundcolor;
			panelButtons.BackColor = MF.Services.DialogBoxMessageBackgroundcolor;

			// Called directly so the captions are translated before any language change event
			// arrives.
			winFormTranslator_AfterLanguageChange(null, EventArgs.Empty);
			winFormTranslator.AfterLanguageChange += new EventHandler(winFormTranslator_AfterLanguageChange);
			MF.Services.DesignChanged += new EventHandler(Instance_DesignChanged);
			MF.Services.FontsChanged += new EventHandler(Instance_FontsChanged);
			Instance_FontsChanged(null, EventArgs.Empty);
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
				winFormTranslator.AfterLanguageChange -= new EventHandler(winFormTranslator_AfterLanguageChange);
			}
			// The brush is released whether or not disposing is true.
			if (brushMessageText != null)
			{
				brushMessageText.Dispose();
				brushMessageText = null;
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
			this.panel1 = new System.Windows.Forms.Panel();
			this.textBoxMessageText = new System.Windows.Forms.TextBox();
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.lbMessageBoxIcon = new System.Windows.Forms.Label();
			this.panelButtons = new System.Windows.Forms.Panel();
			this.lbMessageBoxTitle = new System.Windows.Forms.Label();
			this.winFormTranslator = new de.dordato.tl.winforms.WinFormTranslator(this.components);
			this.matrixButton1 = new MatrixButton();
			this.matrixButton2 = new MatrixButton();
			this.matrixButton3 = new MatrixButton();
			this.panel1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).BeginInit();
			this.SuspendLayout();
			// 
			// panel1
			// 
			SetAutoScale( this.panel1, true );
			this.panel1.Controls.Add(this.textBoxMessageText);
			this.panel1.Controls.Add(this.pictureBoxIcon);
			this.panel1.Controls.Add(this.lbMessageBoxIcon);
			this.panel1.Controls.Add(this.panelButtons);
			this.panel1.Controls.Add(this.lbMessageBoxTitle);
			this.panel1.Location = new System.Drawing.Point(116, 56);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(408, 256);
			this.panel1.TabIndex = 5;
			// 
			// textBoxMessageText
			// 
			SetAutoScale( this.textBoxMessageText, true );
			this.textBoxMessageText.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBoxMessageText.Location = new System.Drawing.Point(96, 32);
			this.textBoxMessageText.Multiline = true;
			this.textBoxMessageText.Name = "textBoxMessageText";
			this.textBoxMessageText.ReadOnly = true;
			this.textBoxMessageText.Size = new System.Drawing.Size(312, 176);
			this.textBoxMessageText.TabIndex = 12;
			this.textBoxMessageText.Text = "MessageText";
			this.textBoxMessageText.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			// 
			// pictureBoxIcon
			// 
			SetAutoScale( this.pictureBoxIcon, true );
			this.pictureBoxIcon.Location = new System.Drawing.Point(24, 104);
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.Size = new System.Drawing.Size(48, 48);
			this.pictureBoxIcon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxIcon.TabIndex = 11;
			this.pictureBoxIcon.TabStop = false;
			// 
			// lbMessageBoxIcon
			// 
			SetAutoScale( this.lbMessageBoxIcon, true );
			this.lbMessageBoxIcon.Location = new System.Drawing.Point(0, 32);
			this.lbMessageBoxIcon.Name = "lbMessageBoxIcon";
			this.lbMessageBoxIcon.Size = new System.Drawing.Size(96, 176);
			this.lbMessageBoxIcon.TabIndex = 4;
			this.winFormTranslator.SetTranslate(this.lbMessageBoxIcon, true);
			// 
			// panelButtons
			// 
			SetAutoScale( this.panelButtons, true );
			this.panelButtons.Location = new System.Drawing.Point(0, 206);
			this.panelButtons.Name = "panelButtons";
			this.panelButtons.Size = new System.Drawing.Size(408, 48);
			this.panelButtons.TabIndex = 10;
			// 
			// lbMessageBoxTitle
			// 
			SetAutoScale( this.lbMessageBoxTitle, true );
			this.lbMessageBoxTitle.BackColor = System.Drawing.SystemColors.ControlLight;
			this.lbMessageBoxTitle.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.lbMessageBoxTitle.ForeColor = System.Drawing.SystemColors.MenuText;
			this.lbMessageBoxTitle.Location = new System.Drawing.Point(0, 0);
			this.lbMessageBoxTitle.Name = "lbMessageBoxTitle";
			this.lbMessageBoxTitle.Size = new System.Drawing.Size(408, 32);
			this.lbMessageBoxTitle.TabIndex = 6;
			this.lbMessageBoxTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.winFormTranslator.SetTranslate(this.lbMessageBoxTitle, true);
			// 
			// winFormTranslator
			// 
			this.winFormTranslator.ParentForm = null;
			this.winFormTranslator.TranslateServiceName = "MatrixGeneral";
			// 
			// matrixButton1
			// 
			SetAutoScale( this.matrixButton1, true );
			this.matrixButton1.Location = new System.Drawing.Point(128, 272);
			this.matrixButton1.Name = "matrixButton1";
			this.matrixButton1.Size = new System.Drawing.Size(112, 32);
			this.matrixButton1.TabIndex = 8;
			this.matrixButton1.Text = "Button 1";
			this.winFormTranslator.SetTranslate(this.matrixButton1, true);
			this.matrixButton1.UseImageAreaForText = true;
			this.matrixButton1.Click += new System.EventHandler(this.matrixButton1_Click);
			// 
			// matrixButton2
			// 
			SetAutoScale( this.matrixButton2, true );
			this.matrixButton2.Location = new System.Drawing.Point(264, 272);
			this.matrixButton2.Name = "matrixButton2";
			this.matrixButton2.Size = new System.Drawing.Size(112, 32);
			this.matrixButton2.TabIndex = 9;
			this.matrixButton2.Text = "Button 2";
			this.winFormTranslator.SetTranslate(this.matrixButton2, true);
			this.matrixButton2.UseImageAreaForText = true;
			this.matrixButton2.Click += new System.EventHandler(this.matrixButton2_Click);
			// 
			// matrixButton3
			// 
			SetAutoScale (this.matrixButton3, true);
			this.matrixButton3.Location = new System.Drawing.Point(400, 272);
			this.matrixButton3.Name = "matrixButton3";
			this.matrixButton3.Size = new System.Drawing.Size(112, 32);
			this.matrixButton3.TabIndex = 10;
			this.matrixButton3.Text = "Button 3";
			this.winFormTranslator.SetTranslate(this.matrixButton3, true);
			this.matrixButton3.UseImageAreaForText = true;
			this.matrixButton3.Click += new System.EventHandler(this.matrixButton3_Click);
			// 
			// PageMessageBox
			// 
			this.Controls.Add(this.matrixButton3);
			this.Controls.Add(this.matrixButton2);
			this.Controls.Add(this.matrixButton1);
			this.Controls.Add(this.panel1);
			this.Name = "PageMessageBox";
			this.Size = new System.Drawing.Size(640, 384);
			this.panel1.ResumeLayout(false);
			this.panel1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Hiding the page after it was shown, without an answer having been given, ends the dialog
		/// with DialogResult.None. That way the task bar is restored and the handler still hears
		/// back.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged (e);
			if (!Visible)
			{
				if (!EndDialogCalled && HasBeenVisible)
				{
					EndDialog(DialogResult.None);
				}
			}
			else
			{
				HasBeenVisible = true;
			}
		}

		/// <summary>
		/// Changing this does not re-map keys or buttons; FKeyAssignment and ShowDialog must run
		/// after it.
		/// </summary>
		public MessageBoxButtons MessageBoxButtons
		{
			get
			{
				return messageBoxButtons;
			}
			set
			{
				messageBoxButtons = value;
			}
		}
        
		/// <summary>
		/// Tries BiggestTextFont, BiggerTextFont, NormalTextFont and SmallerTextFont in that order,
		/// measuring at the text box width. The first font whose height fits is used. If even the
		/// smallest does not fit, SmallerTextFont is still applied and the text scrolls,
		/// left-aligned. The text box content is rebuilt from sMessageBoxText on every paint, so
		/// the padding never accumulates.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
			if (brushMessageText == null)
			{
				brushMessageText = new SolidBrush(MF.Services.DialogBoxMessageForegroundcolor);
			}
			bool bFits = false;
			
			// Create graphics object to measure whole message text and adapt the textbox
			// according to the length of message.
			Graphics g = textBoxMessageText.CreateGraphics();
			// The available area is the text box size as laid out, 312x176 before auto-scaling.
			SizeF msgBoxSizeF = new SizeF(textBoxMessageText.Size);
			SizeF neededSize = g.MeasureString(sMessageBoxText, MF.Services.BiggestTextFont, textBoxMessageText.Width);
			if (neededSize.Height > msgBoxSizeF.Height)
			{
				neededSize = g.MeasureString(sMessageBoxText, MF.Services.BiggerTextFont, textBoxMessageText.Width);
				if (neededSize.Height > msgBoxSizeF.Height)
				{
					neededSize = g.MeasureString(sMessageBoxText, MF.Services.NormalTextFont, textBoxMessageText.Width);
					if (neededSize.Height > msgBoxSizeF.Height)
					{
						neededSize = g.MeasureString(sMessageBoxText, MF.Services.SmallerTextFont, textBoxMessageText.Width);
						if (neededSize.Height <= msgBoxSizeF.Height)
						{
							bFits = true;
							textBoxMessageText.Font = MF.Services.SmallerTextFont;
						}
						// Reached whether or not the smallest font fits; bFits alone decides
						// between the centred and the scrolling layout.
						textBoxMessageText.Font = MF.Services.SmallerTextFont;
					}
					else
					{
						textBoxMessageText.Font = MF.Services.NormalTextFont;
						bFits = true;
					}
				}
				else
				{
					bFits = true;
					textBoxMessageText.Font = MF.Services.BiggerTextFont;
				}
			}
			else
			{
				bFits = true;
				textBoxMessageText.Font = MF.Services.BiggestTextFont;
			}
			g.Dispose();
			// Collects the leading blank lines that push the text towards the vertical middle.
			string sDummyText = "";
			if (bFits)
			{
				textBoxMessageText.ScrollBars = ScrollBars.None;
				textBoxMessageText.WordWrap = true;
				textBoxMessageText.TextAlign = HorizontalAlignment.Center;

				// Now we put vertical blanks (space) with the height for one line for each
				// text line. So the text will be placed in the middle of the textbox.
				int nFontHeight       = textBoxMessageText.Font.Height; // font height
				int nSumEmptyHeight   = (int)(msgBoxSizeF.Height - neededSize.Height);    // height used for empty lines
				// Half the free height, in whole lines. Example: box height 176, measured height
				// 80, font height 16 gives 96 / 16 / 2 = 3 blank lines, i.e. 48 pixels above the
				// text.
				int nLinesNeeded      = nSumEmptyHeight/nFontHeight/2;// number of line-height
				for (int i=0; i < nLinesNeeded; i++)
				{
					sDummyText += System.Environment.NewLine;
				}
			}
			else
			{
				textBoxMessageText.ScrollBars = ScrollBars.Vertical;
				textBoxMessageText.WordWrap = true;
				textBoxMessageText.TextAlign = HorizontalAlignment.Left;
			}
			sDummyText += sMessageBoxText;
			textBoxMessageText.Text = sDummyText;
		}


		public MessageBoxIcon MessageBoxIcon
		{
            get
			{
				return messageBoxIcon;
			}
			set
			{
                messageBoxIcon = value;
                // Each System.Windows.Forms icon alias shares its value with one of these cases,
                // so Information lands on Asterisk, Error and Stop land on Hand, and Warning lands
                // on Exclamation. A failed image load is swallowed, leaving the previous image in
                // place.
                switch (messageBoxIcon)
                {
                    case MessageBoxIcon.Asterisk:
                        {
                            try
                            {
                                string sImage = "Information.png";
                                pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sImage);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    case MessageBoxIcon.Hand:
                        {
                            try
                            {
                                string sImage = "ErrorStop.png";
                                pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sImage);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                        case MessageBoxIcon.Exclamation:
                        {
                            try
                            {
                                string sImage = "Warning.png";
                                pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sImage);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    // No icon clears the image.
                    case MessageBoxIcon.None:
                        {
                            try
                            {
                                pictureBoxIcon.Image = null;
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                    case MessageBoxIcon.Question:
                        {
                            try
                            {
                                string sImage = "Question.png";
                                pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sImage);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                        }
                }
            }
        }

		public string MessageBoxText
		{
			get
			{
				return sMessageBoxText;
			}
			set
			{
				sMessageBoxText = value;
				// The repaint re-runs the font fitting in OnPaint for the new text.
				this.Invalidate();
			}
		}

		public string MessageBoxTitle
		{
			get
			{
				return lbMessageBoxTitle.Text;
			}
			set
			{
				// The three spaces indent the title. The getter returns the padded text, so
				// writing a read value back adds three more.
				lbMessageBoxTitle.Text = "   " + value;
			}
		}

		/// <summary>
		/// Takes a semicolon-separated list of key names such as "F5;F6". Example with YesNo: FKeys
		/// becomes {F5, F6, None}, keyYes is F5 and keyNo is F6. A count that does not fit the
		/// layout is passed to MF.Services.HandleException rather than thrown to the caller; FKeys
		/// is already updated by then. Four tokens fail every layout, because only three are stored
		/// but all are counted.
		/// </summary>
		public string FKeyAssignment
		{
			set
			{
				string [] saTmp = de.dordato.util.Parsing.getStringsFromTokenString (value, ';');
				nFKeyAssignmentCount = saTmp.Length;
				// Always three slots; missing tokens become the name "None".
				for (int i=0; i < saFKeyAssignment.Length;i++)
				{
					if (i < saTmp.Length)
					{
						saFKeyAssignment[i] = saTmp[i];
					}
					else
					{
						saFKeyAssignment[i] = Keys.None.ToString();
					}
				}
				for (int i=0; i < saFKeyAssignment.Length;i++)
				{
					// Only the exact names F1 to F12 are recognised; any other token maps the slot
					// to Keys.None.
					if (saFKeyAssignment[i].Equals (Keys.F1.ToString()))
					{
						FKeys[i] = Keys.F1;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F2.ToString()))
					{
						FKeys[i] = Keys.F2;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F3.ToString()))
					{
						FKeys[i] = Keys.F3;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F4.ToString()))
					{
						FKeys[i] = Keys.F4;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F5.ToString()))
					{
						FKeys[i] = Keys.F5;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F6.ToString()))
					{
						FKeys[i] = Keys.F6;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F7.ToString()))
					{
						FKeys[i] = Keys.F7;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F8.ToString()))
					{
						FKeys[i] = Keys.F8;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F9.ToString()))
					{
						FKeys[i] = Keys.F9;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F10.ToString()))
					{
						FKeys[i] = Keys.F10;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F11.ToString()))
					{
						FKeys[i] = Keys.F11;
					}
					else if (saFKeyAssignment[i].Equals (Keys.F12.ToString()))
					{
						FKeys[i] = Keys.F12;
					}
					else
					{
						FKeys[i] = Keys.None;
					}
				}
				try
				{
					// OK needs one key, the two-button layouts need two, and YesNoCancel and
					// AbortRetryIgnore need three.
					if (messageBoxButtons.Equals (MessageBoxButtons.OK))
					{
						if (nFKeyAssignmentCount == 1)
						{
						    keyOk = FKeys[0];
						}
						else
						{
							throw new System.ApplicationException ("Wrong number of keys is specified!");
						}
					}
					else if (messageBoxButtons.Equals (MessageBoxButtons.OKCancel))
					{
						if (nFKeyAssignmentCount == 2)
						{
							keyOk = FKeys[0];
							keyCancel = FKeys[1];
						}
						else
						{
							throw new System.ApplicationException ("Wrong number of keys is specified!");
						}
					}
					else if (messageBoxButtons.Equals (MessageBoxButtons.RetryCancel))
					{
						if (nFKeyAssignmentCount == 2)
						{
							keyRetry = FKeys[0];
							keyCancel = FKeys[1];
						}
						else
						{
							throw new System.ApplicationException ("Wrong number of keys is specified!");
						}
					}
					else if (messageBoxButtons.Equals (MessageBoxButtons.YesNo))
					{
						if (nFKeyAssignmentCount == 2)
						{
							keyYes = FKeys[0];
							keyNo = FKeys[1];
						}
						else
						{
							throw new System.ApplicationException ("Wrong number of keys is specified!");
						}
					}
					else if (messageBoxButtons.Equals (MessageBoxButtons.YesNoCancel))
					{
						if (nFKeyAssignmentCount == 3)
						{
							keyYes = FKeys[0];
							keyNo = FKeys[1];
							keyCancel = FKeys[2];
						}
						else
						{
							throw new System.ApplicationException ("Wrong number of keys is specified!");
						}
					}
					else if (messageBoxButtons.Equals (MessageBoxButtons.AbortRetryIgnore))
					{
						if (nFKeyAssignmentCount == 3)
						{
							// The Abort slot is stored as the cancel key, matching SendKey, which
							// answers slot 0 of this layout with DialogResult.Cancel.
							keyCancel = FKeys[0];
							keyRetry = FKeys[1];
							keyIgnore = FKeys[2];
						}
						else
						{
							throw new System.ApplicationException ("Wrong number of keys is specified!");
						}
					}
					else
					{
						throw new System.ApplicationException ("No Button type is specified!");
					}
				}
				catch (Exception e)
				{
					MF.Services.HandleException (e);
				}
			}
		}

		/// <summary>
		/// Maps a key to a result by its slot in FKeys for the current layout. A key matching no
		/// slot leaves DialogResult.None and is ignored. A call made while an earlier one is still
		/// inside EndDialog, for example from the result handler, is skipped because of the
		/// counter.
		/// </summary>
		public void SendKey(Keys key)
		{
			nSendKeyEntryCount++;
			if (nSendKeyEntryCount < 2)
			{
				DialogResult res = DialogResult.None;
				if (messageBoxButtons.Equals (MessageBoxButtons.OK))
				{
					if (key == FKeys[0])
					{
						res = DialogResult.OK;
					}
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.OKCancel))
				{
					if (key == FKeys[0])
					{
						res = DialogResult.OK;
					}
					else if (key == FKeys[1])
					{
						res = DialogResult.Cancel;
					}
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.RetryCancel))
				{
					if (key == FKeys[1])
					{
						res = DialogResult.Cancel;
					}
					else if (key == FKeys[0])
					{
						res = DialogResult.Retry;
					}
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.YesNo))
				{
					if (key == FKeys[0])
					{
						res = DialogResult.Yes;
					}
					else if (key == FKeys[1])
					{
						res = DialogResult.No;
					}
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.YesNoCancel))
				{
					if (key == FKeys[0])
					{
						res = DialogResult.Yes;
					}
					else if (key == FKeys[1])
					{
						res = DialogResult.No;
					}
					else if (key == FKeys[2])
					{
						res = DialogResult.Cancel;
					}
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.AbortRetryIgnore))
				{
					if (key == FKeys[0])
					{
						res = DialogResult.Cancel;
					}
					else if (key == FKeys[1])
					{
						res = DialogResult.Retry;
					}
					else if (key == FKeys[2])
					{
						res = DialogResult.Ignore;
					}
				}
				if (!res.Equals (DialogResult.None))
				{
					EndDialog (res);
				}
			}
			// Undone after the call, so the next top-level key is evaluated again.
			nSendKeyEntryCount--;
		}
		/// <summary>
		/// Marks the dialog as answered and restores the task bar: modifier keys, F-key captions
		/// and the saved enabled state. It then either hands the result to the handler or ends the
		/// dialog through the navigation controller.
		/// </summary>
		private void EndDialog(DialogResult dialogResult)
		{
			EndDialogCalled = true;
			MF.Services.MatrixTaskBar.DisableModifierKeys = false;
			MF.Services.MatrixTaskBar.DialogNormalFKeys = null;
			MF.Services.MatrixTaskBar.Enabled = bPrevMatrixTaskBarEnabled;

			if (dialogResultHandler == null)
			{
				// On this path the result is not passed on; the navigation controller ends the
				// dialog with its DeActivatingCancelled state.
				MF.Services.NavigationController.ShowDialogEnd(MF.Services.NavigationController.DeActivatingCancelled);
			}
			else
			{
				// Disable this form (and all controls on it) to prevent a callback
				// to modify this form while the callback handler hasn't returned yet.
				this.Enabled = false;
				// The page stays disabled for as long as the handler runs.
				dialogResultHandler.Invoke (dialogResult);
				this.Enabled = true;
			}
		}

		/// <summary>
		/// Must follow the MessageBoxButtons and FKeyAssignment setup, because the captions and the
		/// task bar key string are built from both.
		/// </summary>
		public void ShowDialog (de.dordato.winforms.DialogResultHandler dialogResultHandler)
		{
			this.dialogResultHandler = dialogResultHandler;
			EndDialogCalled = false;
			// Under Mono the keyboard focus stays on a control of the page that was taken off the
			// form for this dialog, so the form's key preview (the F keys) gets no key: the
			// dialog takes the focus itself.
			Focus();


			// Repaints so OnPaint fits the current text.
			Invalidate();
			foreach (de.dordato.winforms.NavNode node in MF.Services.MatrixTaskBar.Nodes)
			{
				// Dynamic task bar entries have their text cleared while the dialog is open.
				if (node.GetProperty("Dynamic").Equals ("true"))
				{
					MF.Services.MatrixTaskBar.SetProperty (node.FullNavId, "Text", "");
				}
			}
			// Saved before disabling so EndDialog can restore the prior state, not simply enable
			// the task bar.
			bPrevMatrixTaskBarEnabled = MF.Services.MatrixTaskBar.Enabled;
			MF.Services.MatrixTaskBar.Enabled = false;
			MF.Services.MatrixTaskBar.DisableModifierKeys = true;

			try
			{
				if (messageBoxButtons.Equals (MessageBoxButtons.OK))
				{
					// The task bar string lists "key=caption" pairs from the highest used slot
					// down. Example for YesNo with "F5;F6": "F6=Nein;F5=Ja", using translated
					// captions.
					string strFKeys = saFKeyAssignment[0] + "=" + sOk;
					// panel1 spans the area where all three buttons sit, so sending a button to
					// the back hides it behind the panel, and bringing one to the front shows it.
					matrixButton1.SendToBack ();
					matrixButton2.SendToBack ();
					matrixButton3.Text = sOk;
					matrixButton3.BringToFront ();
					MF.Services.MatrixTaskBar.DialogNormalFKeys = strFKeys;
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.OKCancel))
				{
					string strFKeys = saFKeyAssignment[1] + "=" + sAbbruch + ";" +
									  saFKeyAssignment[0] + "=" + sOk;
					matrixButton1.SendToBack ();
					matrixButton2.Text = sAbbruch;
					matrixButton2.BringToFront ();
					matrixButton3.Text = sOk;
					matrixButton3.BringToFront ();
					MF.Services.MatrixTaskBar.DialogNormalFKeys = strFKeys;
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.RetryCancel))
				{
					string strFKeys = saFKeyAssignment[1] + "=" + sAbbruch + ";" +
									  saFKeyAssignment[0] + "=" + sWiederholen;
					matrixButton1.SendToBack ();
					matrixButton2.Text = sAbbruch;
					matrixButton2.BringToFront ();
					matrixButton3.Text = sWiederholen;
					matrixButton3.BringToFront ();
					MF.Services.MatrixTaskBar.DialogNormalFKeys = strFKeys;
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.YesNo))
				{
					string strFKeys = saFKeyAssignment[1] + "=" + sNein + ";" +
									  saFKeyAssignment[0] + "=" + sJa;
					matrixButton1.SendToBack ();
					matrixButton2.Text = sNein;
					matrixButton2.BringToFront ();
					matrixButton3.Text = sJa;
					matrixButton3.BringToFront ();
					MF.Services.MatrixTaskBar.DialogNormalFKeys = strFKeys;
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.YesNoCancel))
				{
					string strFKeys = saFKeyAssignment[2] + "=" + sAbbruch + ";" +
									  saFKeyAssignment[1] + "=" + sNein + ";" +
									  saFKeyAssignment[0] + "=" + sJa;
					matrixButton1.Text = sAbbruch;
					matrixButton1.BringToFront ();
					matrixButton2.Text = sNein;
					matrixButton2.BringToFront ();
					matrixButton3.Text = sJa;
					matrixButton3.BringToFront ();
					MF.Services.MatrixTaskBar.DialogNormalFKeys = strFKeys;
				}
				else if (messageBoxButtons.Equals (MessageBoxButtons.AbortRetryIgnore))
				{
					string strFKeys = saFKeyAssignment[2] + "=" + sIgnorieren + ";" +
									  saFKeyAssignment[1] + "=" + sWiederholen + ";" +
									  saFKeyAssignment[0] + "=" + sAbbruch;
					// Left to right the buttons read Ignore, Retry and Abort, matching slots 2, 1
					// and 0.
					matrixButton1.Text = sIgnorieren;
					matrixButton1.BringToFront ();
					matrixButton3.Text = sAbbruch;
					matrixButton3.BringToFront ();
					matrixButton2.Text = sWiederholen;
					matrixButton2.BringToFront ();
					MF.Services.MatrixTaskBar.DialogNormalFKeys = strFKeys;
				}
				else
				{
					// Any other layout value reaches MF.Services.HandleException with the task bar
					// already disabled.
					throw new System.ApplicationException ("No Button type is specified!");
				}
			}
			catch (Exception e)
			{
				MF.Services.HandleException (e);
			}
		}
		/// <summary>
		/// Clicks go through SendKey with the key of the button's slot, so mouse and keyboard share
		/// one result path.
		/// </summary>
		private void matrixButton1_Click(object sender, System.EventArgs e)
		{
			SendKey(FKeys[2]);
		}

		private void matrixButton2_Click(object sender, System.EventArgs e)
		{
			SendKey(FKeys[1]);
		}

		private void matrixButton3_Click(object sender, System.EventArgs e)
		{
			SendKey(FKeys[0]);
		}

		/// <summary>
		/// Captions take effect on the next ShowDialog, where they are written to the buttons and
		/// the task bar string.
		/// </summary>
		private void winFormTranslator_AfterLanguageChange(object sender, System.EventArgs e)
		{
			sOk = MF.Services.TranslateServiceGeneral.Translate ("OK");
			sJa = MF.Services.TranslateServiceGeneral.Translate ("Ja");
			sNein = MF.Services.TranslateServiceGeneral.Translate ("Nein");
			sWiederholen = MF.Services.TranslateServiceGeneral.Translate ("Wiederholen");
			sAbbruch = MF.Services.TranslateServiceGeneral.Translate ("Abbruch");
			sIgnorieren = MF.Services.TranslateServiceGeneral.Translate ("Ignorieren");
		}

		/// <summary>
		/// The text box font set here is replaced by the font fitting in the next OnPaint.
		/// </summary>
		private void Instance_FontsChanged(object sender, EventArgs e)
		{
			lbMessageBoxTitle.Font = MF.Services.BiggestTextFont;
			textBoxMessageText.Font = MF.Services.BiggerTextFont;
		}

		/// <summary>
		/// Only the brush follows a design change; it is recreated with the new colour on the next
		/// paint.
		/// </summary>
		private void Instance_DesignChanged(object sender, EventArgs e)
		{
			if (brushMessageText != null)
			{
				brushMessageText.Dispose();
				brushMessageText = null;
			}

		}
	}
}
