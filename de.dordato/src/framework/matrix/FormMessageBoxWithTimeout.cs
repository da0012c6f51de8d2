/*
 * Shows a borderless message box with a title, an optional icon, a message, a row of up to seven
 * buttons and an optional countdown that clicks one of the buttons by itself. Callers set the
 * properties first, because OnLoad reads them once to pick colors and fonts, scale and size the
 * layout, choose the button for the timeout and start the 500 ms timer. Each timer tick updates
 * the hint text, makes the chosen button blink and clicks that button when the time has run out.
 * Every button click sets DialogResult and closes the form. OnClosing then raises ButtonPressed
 * and stops the timer.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.winforms;
using de.dordato.util;

namespace de.dordato.framework.matrix
{
	/// <summary>
	/// Summary description for FormMessageBoxWithTimeout.
	/// </summary>
	public class FormMessageBoxWithTimeout : FormWithTouchInput
	{
		/// <summary>
		/// Raised from OnClosing, so it fires once for each close, however the close was triggered.
		/// </summary>
		public event EventHandler ButtonPressed;
		/// <summary>
		/// Handlers are called through WinFormUtils.FireEventSynchronized, with this form as the
		/// sender.
		/// </summary>
		protected virtual void OnButtonPressed(EventArgs e)
		{
			WinFormUtils.FireEventSynchronized(ButtonPressed, this, e);
		}

		#region own IL controls Attributes and Properties ..........................................

		/// <summary>
		/// Countdown in milliseconds. OnLoad starts it at TimeOut*1000, and each timer tick takes
		/// 500 off it.
		/// </summary>
		private int	nRestTime;

		private FlexButton flexButtonOk;
		private FlexLabel flexLabelMessageText;
		private System.Windows.Forms.PictureBox pictureBoxIcon;
		/// <summary>
		/// The label heights from the designer, captured in the constructor. OnLoad restores them
		/// before it scales anything.
		/// </summary>
		private int nFlexLabelTimeoutHintHeight = 0;
		private int nFlexLabelMessageTextHeight = 0;
		private int nFlexLabelMessageTitleHeight = 0;
		private FlexPanel flexPanelButtons;
		private FlexButton flexButtonNo;
		private FlexButton flexButtonYes;
		private FlexLabel flexLabelTimeoutHint;
		private System.Windows.Forms.Timer timer500ms;
		private System.Windows.Forms.Panel panelButtonSpace;
		private FlexButton flexButtonCancel;
		private FlexButton flexButtonRetry;

		/// <summary>
		/// Timeout in seconds, since OnLoad multiplies it by 1000. A value of 0 means no button is
		/// picked for the timeout.
		/// </summary>
		private float _TimeOut = 0;
		[DefaultValue(0f)]
		public float TimeOut
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _TimeOut; }
			set 
			{ 
				if (value != _TimeOut) _TimeOut = value; 
			}
		}
		/// <summary>
		/// Used for both the gap between buttons and the border of the button panel. The setter
		/// applies it at once, and OnLoad applies it again.
		/// </summary>
		private int nSpacing = 8;
		[DefaultValue(8)]
		public int ButtonSpacing
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return nSpacing; }
			set 
			{ 
				if (value != nSpacing)
				{
					nSpacing = value;
					this.flexPanelButtons.Spacing = nSpacing;
					this.flexPanelButtons.BorderWidth = nSpacing;
				}
			}
		}
		/// <summary>
		/// Height of the button panel as a percentage of its width. With 0, OnLoad uses one fifth
		/// of the width instead.
		/// </summary>
		private int nButtonRelHeight = 0;
		[DefaultValue(0)]
		public int ButtonRelHeight
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return nButtonRelHeight; }
			set 
			{ 
				if (value != nButtonRelHeight) nButtonRelHeight = value; 
			}
		}
		/// <summary>
		/// OnLoad maps this result to the matching button. None, or any result without a button,
		/// leaves no button to click.
		/// </summary>
		private DialogResult _DialogResultOnTimeOut = DialogResult.None;
		[DefaultValue(DialogResult.None)]
		public DialogResult DialogResultOnTimeOut
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return _DialogResultOnTimeOut; }
			set 
			{ 
				if (value != _DialogResultOnTimeOut) _DialogResultOnTimeOut = value; 
			}
		}

		/// <summary>
		/// Read by OnLoad only when Appearance is null. An Appearance object supplies its own
		/// border color.
		/// </summary>
		private Color _BorderColor = Color.Empty;
		/// <summary>
		/// Border color of the message box.
		/// </summary>
		[DefaultValue(typeof(Color),"Empty")]
		[System.ComponentModel.Description(
			"Border color of the message box."
			)]
		public Color BorderColor
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return _BorderColor;
			}
			set 
			{
				if(_BorderColor!= value) 
				{
					_BorderColor= value;
				}
			}
		}
		private Color _MessageTitleBackColor = Color.Empty;
		/// <summary>
		/// Backcolor of the message title.
		/// </summary>
		[DefaultValue(typeof(Color),"Empty")]
		[System.ComponentModel.Description(
			"Backcolor of the message title."
			)]
		public Color MessageTitleBackColor
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return _MessageTitleBackColor;
			}
			set 
			{
				if(_MessageTitleBackColor!= value) 
				{
					_MessageTitleBackColor= value;
				}
			}
		}

		private Color _MessageTitleForeColor = Color.Empty;
		/// <summary>
		/// Forecolor of the message title.
		/// </summary>
		[DefaultValue(typeof(Color),"Empty")]
		[System.ComponentModel.Description(
			"Forecolor of the message title."
			)]
		public Color MessageTitleForeColor
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return _MessageTitleForeColor;
			}
			set 
			{
				if(_MessageTitleForeColor!= value) 
				{
					_MessageTitleForeColor= value;
				}
			}
		}


		/// <summary>
		/// When null, OnLoad uses the BiggerTextFont of the services instead. In both cases the
		/// appearance's relative size change is added to the size.
		/// </summary>
		private Font _MessageTitleTextHintFont = null;
		/// <summary>
		/// Font of the message title, text and timeout hint.
		/// </summary>
		[DefaultValue(null)]
		[System.ComponentModel.Description(
			"Font of the message title, text and timeout hint."
			)]
		public Font MessageTitleTextHintFont
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return _MessageTitleTextHintFont;
			}
			set 
			{
				if(_MessageTitleTextHintFont != value) 
				{
					_MessageTitleTextHintFont = value;
				}
			}
		}
			
		/// <summary>
		/// Also registered again in OnLoad, so a value set before the form loads still takes
		/// effect.
		/// </summary>
		private bool bTranlateTitleAndMessage = false;
		[DefaultValue(false)]
		[System.ComponentModel.Description(
			"Translation for 'Title' and 'Message' on/off.")]
		public bool TranlateTitleAndMessage
		{
			get { return bTranlateTitleAndMessage ; }
			set 
			{
				if (bTranlateTitleAndMessage != value)
				{
					bTranlateTitleAndMessage = value;
					SetTranslatableControls();
				}
			}
		}

		/// <summary>
		/// Switches translation on or off for both the title label and the message label together.
		/// </summary>
		private void SetTranslatableControls()
		{
			winFormTranslator.SetTranslate(this.flexLabelMessageTitle, TranlateTitleAndMessage);
			winFormTranslator.SetTranslate(this.flexLabelMessageText, TranlateTitleAndMessage);
		}

		private MessageBoxButtons _MessageBoxButtons = MessageBoxButtons.OK;
		public MessageBoxButtons MessageBoxButtons
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return _MessageBoxButtons;
			}
			set 
			{
				_MessageBoxButtons = value;
				// The eight entries are read against the designer's left-to-right order: spacer,
				// Ok, Yes, No, Abort, Retry, Cancel, Ignore. The blank entries fall on the buttons
				// that the choice names, and every other entry is 0%. These constraints are only
				// written when this setter runs; the designer leaves them as an empty string.
				if (_MessageBoxButtons.Equals(MessageBoxButtons.OK))
				{
					flexPanelButtons.HorizontalConstraints = "0%;;0%;0%;0%;0%;0%;0%;";
				}
				else if (_MessageBoxButtons.Equals(MessageBoxButtons.OKCancel))
				{
					flexPanelButtons.HorizontalConstraints = "0%;;0%;0%;0%;0%;;0%;";
				}
				else if (_MessageBoxButtons.Equals(MessageBoxButtons.RetryCancel))
				{
					flexPanelButtons.HorizontalConstraints = "0%;0%;0%;0%;0%;;;0%;";
				}
				else if (_MessageBoxButtons.Equals(MessageBoxButtons.YesNo))
				{
					flexPanelButtons.HorizontalConstraints = "0%;0%;;;0%;0%;0%;0%;";
				}
				else if (_MessageBoxButtons.Equals(MessageBoxButtons.YesNoCancel))
				{
					flexPanelButtons.HorizontalConstraints = "0%;0%;;;0%;0%;;0%;";
				}
				else if (_MessageBoxButtons.Equals(MessageBoxButtons.AbortRetryIgnore))
				{
					flexPanelButtons.HorizontalConstraints = "0%;0%;0%;0%;;;0%;;";
				}
				else
				{
					throw new ApplicationException("Button type is not supported!");
				}
			}
		}

		private MessageBoxIcon _MessageBoxIcon = MessageBoxIcon.Asterisk;
		public MessageBoxIcon MessageBoxIcon
		{
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return _MessageBoxIcon;
			}
			set 
			{
				// The image is also reloaded when the picture box has none. So setting the same
				// icon again retries a load that failed before.
				if (value != _MessageBoxIcon || pictureBoxIcon.Image == null)
				{
					_MessageBoxIcon = value;

					// If a design-specific image fails to load, the exception is swallowed and the
					// previous image stays. With no image at all, OnLoad collapses the picture box
					// to a height of 0.
					switch(this._MessageBoxIcon)
					{
						case MessageBoxIcon.Asterisk:	// == MessageBoxIcon.Information
							try
							{
								string sDesignSpecificFileName = "Information.png";
								pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sDesignSpecificFileName);
							} catch (Exception)	{} 
							break;
						
						case MessageBoxIcon.Hand:	// == MessageBoxIcon.Stop == MessageBoxIcon.Error
							try 
							{
								string sDesignSpecificFileName = "ErrorStop.png";
								pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sDesignSpecificFileName);
							} catch (Exception)	{} 
							break;

						case MessageBoxIcon.Exclamation:	// == MessageBoxIcon.Warning
							try
							{
								string sDesignSpecificFileName = "Warning.png";
								pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sDesignSpecificFileName);
							} catch (Exception)	{} 
							break;

						case MessageBoxIcon.None:
							try
							{
								pictureBoxIcon.Image = null;
							} catch (Exception)	{} 
							break;

						case MessageBoxIcon.Question:
							try
							{
								string sDesignSpecificFileName = "Question.png";
								pictureBoxIcon.Image = MF.Services.GetDesignSpecificImage(sDesignSpecificFileName);
							} catch (Exception)	{} 
							break;

						// The named aliases share values with the five cases above, so only values
						// outside the enum reach this branch.
						default: break;
					}
				}
			}
		}
		public string MessageBoxText
		{	
			[System.Diagnostics.DebuggerStepThrough]
			get 
			{
				return flexLabelMessageText.Text;
			}
			set 
			{
				flexLabelMessageText.Text = value;
			}
		}

		public string MessageBoxTitle
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				return this.Text;
			}
			set
			{
				// The form caption is translated only when translation is on and services are
				// available. Otherwise it gets the raw value.
				if (this.TranlateTitleAndMessage && MF.Services != null)
				{
					this.Text = MF.Services.TranslateServiceGeneral.Translate(value);
				}
				else
				{
					this.Text = value;
				}
				// The title label always gets the untranslated value.
				this.flexLabelMessageTitle.Text = value;
				this.Invalidate();
			}
		}

		private MessageBoxWithTimeoutAppearance _Appearance = null;
		/// <summary>
		/// If not set, then the default appearance will be taken 
		/// from the Services.MessageBoxWithTimeoutAppearance property.
		/// </summary>
		public MessageBoxWithTimeoutAppearance Appearance
		{
			get
			{
				// Falls back to the service-wide appearance. The result is null when no appearance
				// was set and the services are null or have none.
				if (_Appearance == null)
				{
					if (MF.Services != null) return MF.Services.MessageBoxWithTimeoutAppearance;
				}
				return _Appearance;
			}
			set
			{
				_Appearance = value;
			}
		}

		#endregion

		public FormMessageBoxWithTimeout()
		{
			InitializeComponent();
			// Must run after InitializeComponent, so that the captured heights are the designer's
			// values.
			this.nFlexLabelMessageTitleHeight = this.flexLabelMessageTitle.Height;
			this.nFlexLabelMessageTextHeight = this.flexLabelMessageText.Height;
			this.nFlexLabelTimeoutHintHeight = this.flexLabelTimeoutHint.Height;
		}

		protected override void OnLoad(EventArgs e) 
		{ 
			// Registered before base.OnLoad, so the translation flags are in place before the Load
			// handlers run.
			SetTranslatableControls();

			//Fire Load Event First
			base.OnLoad(e);

			// Starts from the designer heights, so the scaling below always works from the same
			// base values.
			this.flexLabelMessageTitle.Height = this.nFlexLabelMessageTitleHeight;
			this.flexLabelMessageText.Height  = this.nFlexLabelMessageTextHeight;
			this.flexLabelTimeoutHint.Height  = this.nFlexLabelTimeoutHintHeight;

			// compute a font size adaption factor to display more text in a big font 
			Size sizeOfDesktop = new Size(MF.Services.PmDataViewForSetup.GetIntValue("Fonts.WindowSize", 0), 
				MF.Services.PmDataViewForSetup.GetIntValue("Fonts.WindowSize", 1));
			// Desktop heights are grouped into bands: for example 500 gives 1.2 and 600 gives 1.4.
			// Because the second band runs up to 785, a height of 768 also gets 1.4, and 1.6
			// applies only from 786 to 1023.
			float nFontSizeAdaptionFactor = 1;
			if (sizeOfDesktop.Height > 480 && sizeOfDesktop.Height < 600)
			{
				nFontSizeAdaptionFactor = 1.2f;
			}
			else if (sizeOfDesktop.Height >= 600 && sizeOfDesktop.Height < 786)
			{
				nFontSizeAdaptionFactor = 1.4f;
			}
			else if (sizeOfDesktop.Height >= 768 && sizeOfDesktop.Height < 1024)
			{
				nFontSizeAdaptionFactor = 1.6f;
			}
			else if (sizeOfDesktop.Width >= 1024)
			{
				//set an adoption scale factor, that flexLabelMessageText has the size of exact three lines
				nFontSizeAdaptionFactor = sizeOfDesktop.Height/480;
			}
			// In the last band the factor comes from an integer division. A 1920x1080 desktop
			// gives 1080/480 = 2, and a height of 480 with a width of 1024 gives 1. Any other
			// desktop keeps 1.
			this.Width  = (int)(this.Width *nFontSizeAdaptionFactor);
			this.Height = (int)(this.Height*nFontSizeAdaptionFactor);

			this.flexLabelMessageTitle.Height = (int)(this.flexLabelMessageTitle.Height * nFontSizeAdaptionFactor);
			// The hint label grows by an extra 0.5, so a factor of 1.4 multiplies its height by
			// 1.9.
			this.flexLabelTimeoutHint.Height  = (int)(this.flexLabelTimeoutHint.Height  *(nFontSizeAdaptionFactor+0.5f));

			this.flexLabelTimeoutHint.Text = "";

			float fLabelAspectRatio;

			if (MF.Services != null)
			{
				int nRelFontSizeChange = 0;

				// Without an appearance, colors come from the services, and BorderColor and the
				// two title colors override them where they are not Empty. All seven buttons are
				// given Color.Empty here.
				if (Appearance == null)
				{
					// no appearance passed, then take the default behavior of SharedResources.Services.MessageBoxWithTimeoutAppearance
					// which derived from the Services.TaskBarAppearance.
					this.BackColor = MF.Services.BodyBackgroundColor;
					this.ForeColor = MF.Services.BodyForegroundColor;
					// Color.Empty means not set, so the task bar color of the services is used
					// instead.
					if (_BorderColor != Color.Empty)
					{
						flexBoxMessage.BackColor = _BorderColor;
					}
					else
					{
						flexBoxMessage.BackColor = MF.Services.TaskBarBackgroundColor;
					}
					flexBoxMessage.ForeColor = MF.Services.TaskBarForegroundColor;
					panelMessage.BackColor = MF.Services.BodyBackgroundColor;
					panelMessage.ForeColor = MF.Services.BodyForegroundColor;
					if (_MessageTitleBackColor != Color.Empty)
					{
						flexLabelMessageTitle.BackColor = _MessageTitleBackColor;
					}
					else
					{
						flexLabelMessageTitle.BackColor = MF.Services.HeaderBackgroundColor;
					}
					if (_MessageTitleForeColor != Color.Empty)
					{
						flexLabelMessageTitle.ForeColor = _MessageTitleForeColor;
					}
					else
					{
						flexLabelMessageTitle.ForeColor = MF.Services.HeaderForegroundColor;
					}
					flexButtonAbort.BackColor  = Color.Empty;
					flexButtonCancel.BackColor = Color.Empty;
					flexButtonIgnore.BackColor = Color.Empty;
					flexButtonNo.BackColor     = Color.Empty;
					flexButtonOk.BackColor     = Color.Empty;
					flexButtonRetry.BackColor  = Color.Empty;
					flexButtonYes.BackColor    = Color.Empty;
					flexButtonAbort.ForeColor  = Color.Empty;
					flexButtonCancel.ForeColor = Color.Empty;
					flexButtonIgnore.ForeColor = Color.Empty;
					flexButtonNo.ForeColor     = Color.Empty;
					flexButtonOk.ForeColor     = Color.Empty;
					flexButtonRetry.ForeColor  = Color.Empty;
					flexButtonYes.ForeColor    = Color.Empty;
					flexButtonAbort.SelectedBackColor  = Color.Empty;
					flexButtonCancel.SelectedBackColor = Color.Empty;
					flexButtonIgnore.SelectedBackColor = Color.Empty;
					flexButtonNo.SelectedBackColor     = Color.Empty;
					flexButtonOk.SelectedBackColor     = Color.Empty;
					flexButtonRetry.SelectedBackColor  = Color.Empty;
					flexButtonYes.SelectedBackColor    = Color.Empty;
					flexButtonAbort.SelectedForeColor  = Color.Empty;
					flexButtonCancel.SelectedForeColor = Color.Empty;
					flexButtonIgnore.SelectedForeColor = Color.Empty;
					flexButtonNo.SelectedForeColor     = Color.Empty;
					flexButtonOk.SelectedForeColor     = Color.Empty;
					flexButtonRetry.SelectedForeColor  = Color.Empty;
					flexButtonYes.SelectedForeColor    = Color.Empty;
				}
				else
				{
					// appearance was passed, then take the custom behavior
					this.BackColor          = Appearance.BodyBackColor;
					this.ForeColor          = Appearance.BodyForeColor;
					flexBoxMessage.BackColor  = Appearance.BorderColor;
					flexBoxMessage.ForeColor  = Appearance.BodyForeColor;
					panelMessage.BackColor    = Appearance.BodyBackColor;
					panelMessage.ForeColor    = Appearance.BodyForeColor;
					flexLabelMessageTitle.BackColor = Appearance.TitleBackColor;
					flexLabelMessageTitle.ForeColor = Appearance.TitleForeColor;
					// A relative font size change comes only from a custom appearance. In the
					// other path it stays 0.
					nRelFontSizeChange = Appearance.RelFontSizeChange;
					flexButtonAbort.BackColor  = Appearance.ButtonBackColor;
					flexButtonCancel.BackColor = Appearance.ButtonBackColor;
					flexButtonIgnore.BackColor = Appearance.ButtonBackColor;
					flexButtonNo.BackColor     = Appearance.ButtonBackColor;
					flexButtonOk.BackColor     = Appearance.ButtonBackColor;
					flexButtonRetry.BackColor  = Appearance.ButtonBackColor;
					flexButtonYes.BackColor    = Appearance.ButtonBackColor;
					flexButtonAbort.ForeColor  = Appearance.ButtonForeColor;
					flexButtonCancel.ForeColor = Appearance.ButtonForeColor;
					flexButtonIgnore.ForeColor = Appearance.ButtonForeColor;
					flexButtonNo.ForeColor     = Appearance.ButtonForeColor;
					flexButtonOk.ForeColor     = Appearance.ButtonForeColor;
					flexButtonRetry.ForeColor  = Appearance.ButtonForeColor;
					flexButtonYes.ForeColor    = Appearance.ButtonForeColor;
					flexButtonAbort.SelectedBackColor  = Appearance.ButtonSelectedBackColor;
					flexButtonCancel.SelectedBackColor = Appearance.ButtonSelectedBackColor;
					flexButtonIgnore.SelectedBackColor = Appearance.ButtonSelectedBackColor;
					flexButtonNo.SelectedBackColor     = Appearance.ButtonSelectedBackColor;
					flexButtonOk.SelectedBackColor     = Appearance.ButtonSelectedBackColor;
					flexButtonRetry.SelectedBackColor  = Appearance.ButtonSelectedBackColor;
					flexButtonYes.SelectedBackColor    = Appearance.ButtonSelectedBackColor;
					flexButtonAbort.SelectedForeColor  = Appearance.ButtonSelectedForeColor;
					flexButtonCancel.SelectedForeColor = Appearance.ButtonSelectedForeColor;
					flexButtonIgnore.SelectedForeColor = Appearance.ButtonSelectedForeColor;
					flexButtonNo.SelectedForeColor     = Appearance.ButtonSelectedForeColor;
					flexButtonOk.SelectedForeColor     = Appearance.ButtonSelectedForeColor;
					flexButtonRetry.SelectedForeColor  = Appearance.ButtonSelectedForeColor;
					flexButtonYes.SelectedForeColor    = Appearance.ButtonSelectedForeColor;
				}

				// This font is set on the form itself, not on one label.
				if (this._MessageTitleTextHintFont == null)
				{
					this.Font = new Font(
						MF.Services.BiggerTextFont.FontFamily, 
						MF.Services.BiggerTextFont.Size + nRelFontSizeChange, 
						MF.Services.BiggerTextFont.Style); 
				}
				else
				{
					this.Font = new Font(
						this._MessageTitleTextHintFont.FontFamily, 
						this._MessageTitleTextHintFont.Size + nRelFontSizeChange, 
						this._MessageTitleTextHintFont.Style); 
				}

				flexLabelMessageTitle.Font = new Font(
					MF.Services.NormalTextFont.FontFamily, 
					MF.Services.NormalTextFont.Size + nRelFontSizeChange, 
					MF.Services.NormalTextFont.Style);
				
				// A single Font instance is shared by all seven buttons.
				Font justAFont = new Font(
					MF.Services.TaskButtonTextFont.FontFamily, 
					MF.Services.TaskButtonTextFont.Size + nRelFontSizeChange, 
					MF.Services.TaskButtonTextFont.Style);
				flexButtonOk.Font     = justAFont;
				flexButtonNo.Font     = justAFont;
				flexButtonCancel.Font = justAFont;
				flexButtonRetry.Font  = justAFont;
				flexButtonYes.Font    = justAFont;
				flexButtonAbort.Font  = justAFont;
				flexButtonIgnore.Font = justAFont;
			}
			
			// this case occurs on every second shown "RFID - Schreibfehler" message box
			flexButtonOk.ButtonSelected     = false;
			flexButtonNo.ButtonSelected     = false;
			flexButtonCancel.ButtonSelected = false;
			flexButtonRetry.ButtonSelected  = false;
			flexButtonYes.ButtonSelected    = false;
			flexButtonAbort.ButtonSelected  = false;
			flexButtonIgnore.ButtonSelected = false;

			// A timeout of 0 leaves no button to click. Otherwise, for example,
			// DialogResultOnTimeOut = Yes makes flexButtonYes the button that blinks and is then
			// clicked.
			if (TimeOut==0)
			{
				this.flexButtonOnTimeOut = null;
			}
			else
			{
				if (DialogResultOnTimeOut.Equals(DialogResult.OK))
				{
					flexButtonOnTimeOut = flexButtonOk;
				}
				else if (DialogResultOnTimeOut.Equals(DialogResult.Yes))
				{
					flexButtonOnTimeOut = flexButtonYes;
				}
				else if (DialogResultOnTimeOut.Equals(DialogResult.No))
				{
					flexButtonOnTimeOut = flexButtonNo;
				}
				else if (DialogResultOnTimeOut.Equals(DialogResult.Retry))
				{
					flexButtonOnTimeOut = flexButtonRetry;
				}
				else if (DialogResultOnTimeOut.Equals(DialogResult.Cancel))
				{
					flexButtonOnTimeOut = flexButtonCancel;
				}
				else if (DialogResultOnTimeOut.Equals(DialogResult.Abort))
				{
					flexButtonOnTimeOut = flexButtonAbort;
				}
				else if (DialogResultOnTimeOut.Equals(DialogResult.Ignore))
				{
					flexButtonOnTimeOut = flexButtonIgnore;
				}
				else
				{
					// None, or any result without a button, leaves no button. The timer still
					// runs, and the tick collapses the hint instead.
					flexButtonOnTimeOut = null;
				}
			}

			// calculate the optimum width and height of the flexLabelMessageText control
			if (this.pictureBoxIcon.Image != null)
			{
				// Grows the picture box until its client height is the image height plus 20. For
				// example, a 48-pixel image gives a client height of 68.
				this.pictureBoxIcon.Height += this.pictureBoxIcon.Image.Height - this.pictureBoxIcon.ClientSize.Height+20;
			}
			else
			{
				// Without an image the picture box takes no vertical space.
				this.pictureBoxIcon.Height = 0;
			}
			// Sets the client height to the text's required height plus 20. This height is then
			// used to judge the aspect ratio.
			this.flexLabelMessageText.Height  += (int)this.flexLabelMessageText.GetRequiredHeight() - this.flexLabelMessageText.ClientSize.Height+20;
			fLabelAspectRatio = (float)this.flexLabelMessageText.Width/(float)this.flexLabelMessageText.Height;
			// A label of 312x42 has a ratio of about 7.4, which is outside 3..5. Then
			// 2*sqrt(312*42) is about 228, which is clamped up to the minimum of 240 at factor 1.
			// So the form gets 72 pixels narrower, and the docked label narrows with it.
			if (fLabelAspectRatio<3 || fLabelAspectRatio>5)
			{
				Rectangle workingArea = Screen.GetWorkingArea(this);
				int	nMaxWidth = workingArea.Width/2; 
				int	nMinWidth = (int)(240*nFontSizeAdaptionFactor); 
				int nOptimumWidth  = (int)(Math.Sqrt((double)(this.flexLabelMessageText.Width*this.flexLabelMessageText.Height))*2); 
				nOptimumWidth = Math.Max(nMinWidth, Math.Min(nMaxWidth, nOptimumWidth)); 
				this.Width += nOptimumWidth - this.flexLabelMessageText.Width;
				// The text has reflowed at the new width, so its height is fitted again, this time
				// without the extra 20.
				this.flexLabelMessageText.Height  += (int)this.flexLabelMessageText.GetRequiredHeight() - this.flexLabelMessageText.ClientSize.Height;
			}

			// set button size
			flexPanelButtons.Spacing = nSpacing;
			flexPanelButtons.BorderWidth = nSpacing;
			// For example, a panel 300 wide gets a height of 60 by default, or 75 when
			// ButtonRelHeight is 25.
			if (ButtonRelHeight == 0)
			{
				flexPanelButtons.Height = flexPanelButtons.Width / 5;
			}
			else
			{
				flexPanelButtons.Height = flexPanelButtons.Width * ButtonRelHeight / 100;
			}
			// Resizes the form so its client area ends where the timeout hint, the lowest docked
			// label, ends.
			this.Height  += this.flexLabelTimeoutHint.Bottom - this.ClientSize.Height;

			// For example, a TimeOut of 5.5 gives 5500 ms, which means 11 ticks before the click.
			this.nRestTime = (int)(TimeOut*1000);
			if (nRestTime>0)
			{
				timer500ms.Enabled = true;
			}
			else
			{
				this.flexLabelTimeoutHint.Text = "";
				int nLabelTimeoutHintHeight = flexLabelTimeoutHint.Height;
				flexLabelTimeoutHint.Height = 0; 
				// With no countdown the hint is collapsed, and the form shrinks by the hint's
				// height minus 10.
				this.Height -= (nLabelTimeoutHintHeight - 10);
			}
		}

		private void timer500ms_Tick(object sender, System.EventArgs e)
		{
			// Runs every 500 ms while the timer is on. The timer is only switched on when the
			// countdown is positive.
			if (flexButtonOnTimeOut != null)
			{
				// sample: Noch 5 Sekunden, bis der blinkende Taster ausgewählt wird.
				string sTextToShow = "";
				// The number shown is the whole seconds left: 5000 and 5500 both show 5, and 4500
				// shows 4.
				sTextToShow = MF.Services.TranslateServiceGeneral.Translate(
					"Noch {0} Sekunden, bis der blinkende Taster automatisch aktiviert wird!"
					, new NameValueList(
						new string[][] { new string[] {"{0}", (nRestTime/1000).ToString()} }));
				this.flexLabelTimeoutHint.Text = sTextToShow;

				// Once the countdown reaches 0 or less, the chosen button is clicked, and its
				// click handler closes the form.
				if (this.nRestTime <= 0)
				{
					flexButtonOnTimeOut.PerformClick();
					timer500ms.Enabled = false;
				}
				// The button is shown selected on whole seconds (5000, 4000) and unselected on
				// half seconds (4500). So it changes state on each tick and blinks once per
				// second.
				flexButtonOnTimeOut.ButtonSelected = ((this.nRestTime%1000)<250);
			}
			else
			{
				// After the first tick the hint height is already 0, so later ticks take nothing
				// more off the form height.
				this.flexLabelTimeoutHint.Text = "";
				int nLabelTimeoutHintHeight = flexLabelTimeoutHint.Height;
				flexLabelTimeoutHint.Height = 0; 
				this.Height -= nLabelTimeoutHintHeight;
			}
			// The countdown is decremented after the check, so the click happens on the tick that
			// sees 0 or less.
			nRestTime -= 500;
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e) 
		{ 
			// Raised before the Closing event in base.OnClosing, so ButtonPressed fires even when
			// a Closing handler cancels the close.
			OnButtonPressed(EventArgs.Empty);

			base.OnClosing(e); 

			// Clears the blink state and stops the timer, so no tick runs on a closing form.
			if(flexButtonOnTimeOut!=null) flexButtonOnTimeOut.ButtonSelected = false;
			timer500ms.Enabled = false;
		}

		private void flexButtonOk_Click(object sender, System.EventArgs e)
		{
			// Each of the seven click handlers sets its own DialogResult before Close, so the
			// result is already set when OnClosing raises ButtonPressed.
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void flexButtonYes_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Yes;
			Close();
		}

		private void flexButtonNo_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.No;
			Close();
		}

		private void flexButtonCancel_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Cancel;
			Close();
		}

		private void flexButtonRetry_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Retry;
			Close();
		}

		private void flexButtonIgnore_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Ignore;
			Close();
		}

		private void flexButtonAbort_Click(object sender, System.EventArgs e)
		{
			this.DialogResult = DialogResult.Abort;
			Close();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					// The container owns the timer and the grip helper, because both were
					// constructed with it.
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Set only in OnLoad. The timer tick uses it to blink and click the button, and OnClosing
		/// uses it to clear the blink.
		/// </summary>
		private FlexButton flexButtonOnTimeOut = null;
		private FlexButton flexButtonAbort;
		private FlexButton flexButtonIgnore;
		private FlexBox flexBoxMessage;
		private System.Windows.Forms.Panel panelMessage;
		private FlexLabel flexLabelMessageTitle;
		private FlexGripHelper flexGripHelper1;

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.flexButtonOk = new de.dordato.winforms.FlexButton();
			this.pictureBoxIcon = new System.Windows.Forms.PictureBox();
			this.flexLabelMessageText = new de.dordato.winforms.FlexLabel();
			this.flexPanelButtons = new de.dordato.winforms.FlexPanel();
			this.panelButtonSpace = new System.Windows.Forms.Panel();
			this.flexButtonYes = new de.dordato.winforms.FlexButton();
			this.flexButtonNo = new de.dordato.winforms.FlexButton();
			this.flexButtonAbort = new de.dordato.winforms.FlexButton();
			this.flexButtonRetry = new de.dordato.winforms.FlexButton();
			this.flexButtonCancel = new de.dordato.winforms.FlexButton();
			this.flexButtonIgnore = new de.dordato.winforms.FlexButton();
			this.flexLabelTimeoutHint = new de.dordato.winforms.FlexLabel();
			this.timer500ms = new System.Windows.Forms.Timer(this.components);
			this.flexLabelMessageTitle = new de.dordato.winforms.FlexLabel();
			this.flexBoxMessage = new de.dordato.winforms.FlexBox();
			this.panelMessage = new System.Windows.Forms.Panel();
			this.flexGripHelper1 = new de.dordato.winforms.FlexGripHelper(this.components);
			((System.ComponentModel.ISupportInitialize)this.winFormTranslator).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelButtons)).BeginInit();
			this.flexPanelButtons.SuspendLayout();
			this.flexBoxMessage.SuspendLayout();
			this.panelMessage.SuspendLayout();
			this.SuspendLayout();
			// 
			// flexButtonOk
			// 
			this.flexButtonOk.DisplaySubNavigationIcon = false;
			this.flexButtonOk.Location = new System.Drawing.Point(46, 8);
			this.flexButtonOk.Name = "flexButtonOk";
			this.flexButtonOk.Size = new System.Drawing.Size(30, 37);
			this.flexButtonOk.TabIndex = 0;
			this.flexButtonOk.Text = "Ok";
			this.winFormTranslator.SetTranslate(this.flexButtonOk, true);
			this.flexButtonOk.UseVisualStyleBackColor = true;
			this.flexButtonOk.Click += new System.EventHandler(this.flexButtonOk_Click);
			// 
			// pictureBoxIcon
			// 
			this.pictureBoxIcon.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureBoxIcon.Location = new System.Drawing.Point(0, 29);
			this.pictureBoxIcon.Name = "pictureBoxIcon";
			this.pictureBoxIcon.Padding = new System.Windows.Forms.Padding(8);
			this.pictureBoxIcon.Size = new System.Drawing.Size(312, 46);
			this.pictureBoxIcon.TabIndex = 0;
			this.pictureBoxIcon.TabStop = false;
			// 
			// flexLabelMessageText
			// 
			this.flexLabelMessageText.Dock = System.Windows.Forms.DockStyle.Top;
			this.flexLabelMessageText.Location = new System.Drawing.Point(0, 75);
			this.flexLabelMessageText.Name = "flexLabelMessageText";
			this.flexLabelMessageText.Padding = new System.Windows.Forms.Padding(8);
			this.flexLabelMessageText.Size = new System.Drawing.Size(312, 42);
			this.flexLabelMessageText.TabIndex = 2;
			this.flexLabelMessageText.Text = "MessageText";
			this.winFormTranslator.SetTranslate(this.flexLabelMessageText, true);
			// 
			// flexPanelButtons
			// 
			this.flexPanelButtons.BorderWidth = 8;
			this.flexPanelButtons.ColumnCount = 8;
			this.flexPanelButtons.Controls.Add(this.panelButtonSpace);
			this.flexPanelButtons.Controls.Add(this.flexButtonOk);
			this.flexPanelButtons.Controls.Add(this.flexButtonYes);
			this.flexPanelButtons.Controls.Add(this.flexButtonNo);
			this.flexPanelButtons.Controls.Add(this.flexButtonAbort);
			this.flexPanelButtons.Controls.Add(this.flexButtonRetry);
			this.flexPanelButtons.Controls.Add(this.flexButtonCancel);
			this.flexPanelButtons.Controls.Add(this.flexButtonIgnore);
			this.flexPanelButtons.Dock = System.Windows.Forms.DockStyle.Top;
			this.flexPanelButtons.HideColumns = 0;
			this.flexPanelButtons.HideRows = 0;
			this.flexPanelButtons.HorizontalConstraints = "";
			this.flexPanelButtons.Location = new System.Drawing.Point(0, 117);
			this.flexPanelButtons.Name = "flexPanelButtons";
			this.flexPanelButtons.RowCount = 1;
			this.flexPanelButtons.Size = new System.Drawing.Size(312, 53);
			this.flexPanelButtons.Spacing = 8;
			this.flexPanelButtons.TabIndex = 3;
			this.flexPanelButtons.Tag = "MessageBoxButtons";
			this.flexPanelButtons.VerticalConstraints = "";
			// 
			// panelButtonSpace
			// 
			this.panelButtonSpace.Location = new System.Drawing.Point(8, 8);
			this.panelButtonSpace.Name = "panelButtonSpace";
			this.panelButtonSpace.Size = new System.Drawing.Size(30, 37);
			this.panelButtonSpace.TabIndex = 6;
			// 
			// flexButtonYes
			// 
			this.flexButtonYes.DisplaySubNavigationIcon = false;
			this.flexButtonYes.Location = new System.Drawing.Point(84, 8);
			this.flexButtonYes.Name = "flexButtonYes";
			this.flexButtonYes.Size = new System.Drawing.Size(30, 37);
			this.flexButtonYes.TabIndex = 1;
			this.flexButtonYes.Text = "Ja";
			this.winFormTranslator.SetTranslate(this.flexButtonYes, true);
			this.flexButtonYes.UseVisualStyleBackColor = true;
			this.flexButtonYes.Click += new System.EventHandler(this.flexButtonYes_Click);
			// 
			// flexButtonNo
			// 
			this.flexButtonNo.DisplaySubNavigationIcon = false;
			this.flexButtonNo.Location = new System.Drawing.Point(122, 8);
			this.flexButtonNo.Name = "flexButtonNo";
			this.flexButtonNo.Size = new System.Drawing.Size(30, 37);
			this.flexButtonNo.TabIndex = 2;
			this.flexButtonNo.Text = "Nein";
			this.winFormTranslator.SetTranslate(this.flexButtonNo, true);
			this.flexButtonNo.UseVisualStyleBackColor = true;
			this.flexButtonNo.Click += new System.EventHandler(this.flexButtonNo_Click);
			// 
			// flexButtonAbort
			// 
			this.flexButtonAbort.DisplaySubNavigationIcon = false;
			this.flexButtonAbort.Location = new System.Drawing.Point(160, 8);
			this.flexButtonAbort.Name = "flexButtonAbort";
			this.flexButtonAbort.Size = new System.Drawing.Size(30, 37);
			this.flexButtonAbort.TabIndex = 7;
			this.flexButtonAbort.Text = "Abbrechen";
			this.winFormTranslator.SetTranslate(this.flexButtonAbort, true);
			this.flexButtonAbort.UseVisualStyleBackColor = true;
			this.flexButtonAbort.Click += new System.EventHandler(this.flexButtonAbort_Click);
			// 
			// flexButtonRetry
			// 
			this.flexButtonRetry.DisplaySubNavigationIcon = false;
			this.flexButtonRetry.Location = new System.Drawing.Point(198, 8);
			this.flexButtonRetry.Name = "flexButtonRetry";
			this.flexButtonRetry.Size = new System.Drawing.Size(30, 37);
			this.flexButtonRetry.TabIndex = 4;
			this.flexButtonRetry.Text = "Wiederholen";
			this.winFormTranslator.SetTranslate(this.flexButtonRetry, true);
			this.flexButtonRetry.UseVisualStyleBackColor = true;
			this.flexButtonRetry.Click += new System.EventHandler(this.flexButtonRetry_Click);
			// 
			// flexButtonCancel
			// 
			this.flexButtonCancel.DisplaySubNavigationIcon = false;
			this.flexButtonCancel.Location = new System.Drawing.Point(236, 8);
			this.flexButtonCancel.Name = "flexButtonCancel";
			this.flexButtonCancel.Size = new System.Drawing.Size(30, 37);
			this.flexButtonCancel.TabIndex = 5;
			this.flexButtonCancel.Text = "Abbruch";
			this.winFormTranslator.SetTranslate(this.flexButtonCancel, true);
			this.flexButtonCancel.UseVisualStyleBackColor = true;
			this.flexButtonCancel.Click += new System.EventHandler(this.flexButtonCancel_Click);
			// 
			// flexButtonIgnore
			// 
			this.flexButtonIgnore.DisplaySubNavigationIcon = false;
			this.flexButtonIgnore.Location = new System.Drawing.Point(274, 8);
			this.flexButtonIgnore.Name = "flexButtonIgnore";
			this.flexButtonIgnore.Size = new System.Drawing.Size(30, 37);
			this.flexButtonIgnore.TabIndex = 8;
			this.flexButtonIgnore.Text = "Ignorieren";
			this.winFormTranslator.SetTranslate(this.flexButtonIgnore, true);
			this.flexButtonIgnore.UseVisualStyleBackColor = true;
			this.flexButtonIgnore.Click += new System.EventHandler(this.flexButtonIgnore_Click);
			// 
			// flexLabelTimeoutHint
			// 
			this.flexLabelTimeoutHint.Dock = System.Windows.Forms.DockStyle.Top;
			this.flexLabelTimeoutHint.Location = new System.Drawing.Point(0, 170);
			this.flexLabelTimeoutHint.Name = "flexLabelTimeoutHint";
			this.flexLabelTimeoutHint.Padding = new System.Windows.Forms.Padding(8);
			this.flexLabelTimeoutHint.Size = new System.Drawing.Size(312, 57);
			this.flexLabelTimeoutHint.TabIndex = 4;
			this.flexLabelTimeoutHint.Text = "TimeoutHint";
			this.winFormTranslator.SetTranslate(this.flexLabelTimeoutHint, true);
			// 
			// timer500ms
			// 
			this.timer500ms.Interval = 500;
			this.timer500ms.Tick += new System.EventHandler(this.timer500ms_Tick);
			// 
			// flexLabelMessageTitle
			// 
			this.flexLabelMessageTitle.BackColor = System.Drawing.SystemColors.AppWorkspace;
			this.flexLabelMessageTitle.Dock = System.Windows.Forms.DockStyle.Top;
			this.flexLabelMessageTitle.Location = new System.Drawing.Point(0, 0);
			this.flexLabelMessageTitle.Name = "flexLabelMessageTitle";
			this.flexLabelMessageTitle.Padding = new System.Windows.Forms.Padding(8);
			this.flexLabelMessageTitle.Size = new System.Drawing.Size(312, 29);
			this.flexLabelMessageTitle.TabIndex = 2;
			this.flexLabelMessageTitle.Text = "MessageTitle";
			this.winFormTranslator.SetTranslate(this.flexLabelMessageTitle, true);
			// 
			// flexBoxMessage
			// 
			this.flexBoxMessage.Border3DStyle = System.Windows.Forms.Border3DStyle.Raised;
			this.flexBoxMessage.Controls.Add(this.panelMessage);
			this.flexBoxMessage.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flexBoxMessage.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.flexBoxMessage.HeaderTextAlignment = de.dordato.winforms.HeaderAlignment.Left;
			this.flexBoxMessage.Location = new System.Drawing.Point(0, 0);
			this.flexBoxMessage.Name = "flexBoxMessage";
			this.flexBoxMessage.Size = new System.Drawing.Size(320, 240);
			this.flexBoxMessage.TabIndex = 5;
			this.winFormTranslator.SetTranslate(this.flexBoxMessage, true);
			// 
			// panelMessage
			// 
			this.panelMessage.Anchor = (System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.panelMessage.Controls.Add(this.flexLabelTimeoutHint);
			this.panelMessage.Controls.Add(this.flexPanelButtons);
			this.panelMessage.Controls.Add(this.flexLabelMessageText);
			this.panelMessage.Controls.Add(this.pictureBoxIcon);
			this.panelMessage.Controls.Add(this.flexLabelMessageTitle);
			this.panelMessage.Location = new System.Drawing.Point(4, 4);
			this.panelMessage.Name = "panelMessage";
			this.panelMessage.Size = new System.Drawing.Size(312, 232);
			this.panelMessage.TabIndex = 0;
			// 
			// flexGripHelper1
			// 
			this.flexGripHelper1.Control = this.flexLabelMessageTitle;
			// 
			// FormMessageBoxWithTimeout
			// 
			this.ClientSize = new System.Drawing.Size(320, 240);
			this.ControlBox = false;
			this.Controls.Add(this.flexBoxMessage);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "FormMessageBoxWithTimeout";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "FormMessageBoxWithTimeout";
			((System.ComponentModel.ISupportInitialize)(this.winFormTranslator)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxIcon)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.flexPanelButtons)).EndInit();
			this.flexPanelButtons.ResumeLayout(false);
			this.flexBoxMessage.ResumeLayout(false);
			this.panelMessage.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
