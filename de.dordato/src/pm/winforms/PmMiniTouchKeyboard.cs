/*
 * A small on-screen numeric keypad that attaches itself either to one TextBox or to the current
 * field of a PmEdit, and types digits, minus and decimal point into it. ActivateFor picks the
 * target and computes a screen position beside the field that stays inside the top-level form's
 * client area. It then adds the keypad to that form. Button clicks and forwarded physical keys go
 * through sendInputToControl, which moves focus to the field only for the edit and raises the
 * activating and deactivating flags meanwhile. Enter, Escape, Deactivate and an unguarded loss of
 * focus all end in hideTouchKeyboard, which releases the target and removes the keypad from its
 * parent.
 */
namespace de.dordato.pm.winforms
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Resources;

	using de.dordato.winforms;

	[ToolboxItem( false )]
	public class PmMiniTouchKeyboard : System.Windows.Forms.UserControl, ITouchInput
	{
		/// <summary>
		/// ActivateFor resizes the control to this value on every activation, so the designer size
		/// of 240 by 208 holds only until the first activation.
		/// </summary>
		public static Size PreferredSize = new Size( 240, 408 );
		/// <summary>
		/// sendInputToControl inserts an input only if it occurs as a substring here; "{BS}" does
		/// not, so it reaches the backspace branch, and letters are dropped.
		/// </summary>
		private static readonly string NonControlChars = "-.0123456789";

		private Button buttonBackspace;
		private ImageList imageListDescription;
		private Button buttonD7;
		private Button buttonD8;
		private Button buttonD9;
		private Button buttonD4;
		private Button buttonD5;
		private Button buttonD6;
		private Button buttonEscape;
		private Button buttonD1;
		private Button buttonD2;
		private Button buttonD3;
		private Button buttonEnter;
		private Button buttonDelim;
		private Button buttonSign;
		private Button buttonD0;
		private FlexResize flexResize;
		private System.Windows.Forms.PictureBox pictureBoxFrame;
		private IContainer components;

		private TextBox connectedTextBox = null;
		private PmEdit connectedPmEdit = null;
		/// <summary>
		/// Saved only for a plain TextBox; Escape and Disconnect write it back, while a PmEdit
		/// field is reverted by NavEscape instead.
		/// </summary>
		private string sContentBeforeEdit = "";

		private string _Locale = "en";
		private bool _Active = false;

		private bool _IsActivatingTouchInput = false;
		private bool _IsDeActivatingTouchInput = false;

		/// <summary>
		/// Set while the keypad itself moves focus away, so OnLeave does not take that as a reason
		/// to hide.
		/// </summary>
		private bool bAllowLeaving = false;

		public PmMiniTouchKeyboard()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if ( components != null )
				{
					components.Dispose();
				}
				connectedPmEdit = null;
				connectedTextBox = null;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PmMiniTouchKeyboard));
			this.buttonD7 = new System.Windows.Forms.Button();
			this.buttonD8 = new System.Windows.Forms.Button();
			this.buttonD9 = new System.Windows.Forms.Button();
			this.buttonBackspace = new System.Windows.Forms.Button();
			this.buttonD4 = new System.Windows.Forms.Button();
			this.buttonD5 = new System.Windows.Forms.Button();
			this.buttonD6 = new System.Windows.Forms.Button();
			this.imageListDescription = new System.Windows.Forms.ImageList(this.components);
			this.buttonEscape = new System.Windows.Forms.Button();
			this.buttonD1 = new System.Windows.Forms.Button();
			this.buttonD2 = new System.Windows.Forms.Button();
			this.buttonD3 = new System.Windows.Forms.Button();
			this.buttonEnter = new System.Windows.Forms.Button();
			this.buttonDelim = new System.Windows.Forms.Button();
			this.buttonSign = new System.Windows.Forms.Button();
			this.buttonD0 = new System.Windows.Forms.Button();
			this.pictureBoxFrame = new System.Windows.Forms.PictureBox();
			this.flexResize = new de.dordato.winforms.FlexResize(this.components);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFrame)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonD7
			// 
			this.buttonD7.Location = new System.Drawing.Point(8, 8);
			this.buttonD7.Name = "buttonD7";
			this.buttonD7.Size = new System.Drawing.Size(56, 48);
			this.buttonD7.TabIndex = 11;
			this.buttonD7.Text = "7";
			this.buttonD7.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonD8
			// 
			this.buttonD8.Location = new System.Drawing.Point(64, 8);
			this.buttonD8.Name = "buttonD8";
			this.buttonD8.Size = new System.Drawing.Size(56, 48);
			this.buttonD8.TabIndex = 10;
			this.buttonD8.Text = "8";
			this.buttonD8.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonD9
			// 
			this.buttonD9.Location = new System.Drawing.Point(120, 8);
			this.buttonD9.Name = "buttonD9";
			this.buttonD9.Size = new System.Drawing.Size(56, 48);
			this.buttonD9.TabIndex = 9;
			this.buttonD9.Text = "9";
			this.buttonD9.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonBackspace
			// 
			this.buttonBackspace.Image = ((System.Drawing.Image)(resources.GetObject("buttonBackspace.Image")));
			this.buttonBackspace.Location = new System.Drawing.Point(176, 56);
			this.buttonBackspace.Name = "buttonBackspace";
			this.buttonBackspace.Size = new System.Drawing.Size(56, 48);
			this.buttonBackspace.TabIndex = 1;
			this.buttonBackspace.Click += new System.EventHandler(this.buttonBackspace_Click);
			// 
			// buttonD4
			// 
			this.buttonD4.Location = new System.Drawing.Point(8, 56);
			this.buttonD4.Name = "buttonD4";
			this.buttonD4.Size = new System.Drawing.Size(56, 48);
			this.buttonD4.TabIndex = 21;
			this.buttonD4.Text = "4";
			this.buttonD4.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonD5
			// 
			this.buttonD5.Location = new System.Drawing.Point(64, 56);
			this.buttonD5.Name = "buttonD5";
			this.buttonD5.Size = new System.Drawing.Size(56, 48);
			this.buttonD5.TabIndex = 20;
			this.buttonD5.Text = "5";
			this.buttonD5.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonD6
			// 
			this.buttonD6.Location = new System.Drawing.Point(120, 56);
			this.buttonD6.Name = "buttonD6";
			this.buttonD6.Size = new System.Drawing.Size(56, 48);
			this.buttonD6.TabIndex = 19;
			this.buttonD6.Text = "6";
			this.buttonD6.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// imageListDescription
			// 
			this.imageListDescription.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageListDescription.ImageSize = new System.Drawing.Size(32, 32);
			this.imageListDescription.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// buttonEscape
			// 
			this.buttonEscape.Image = ((System.Drawing.Image)(resources.GetObject("buttonEscape.Image")));
			this.buttonEscape.Location = new System.Drawing.Point(176, 8);
			this.buttonEscape.Name = "buttonEscape";
			this.buttonEscape.Size = new System.Drawing.Size(56, 48);
			this.buttonEscape.TabIndex = 27;
			this.buttonEscape.Click += new System.EventHandler(this.buttonEscape_Click);
			// 
			// buttonD1
			// 
			this.buttonD1.Location = new System.Drawing.Point(8, 104);
			this.buttonD1.Name = "buttonD1";
			this.buttonD1.Size = new System.Drawing.Size(56, 48);
			this.buttonD1.TabIndex = 52;
			this.buttonD1.Tag = "";
			this.buttonD1.Text = "1";
			this.buttonD1.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonD2
			// 
			this.buttonD2.Location = new System.Drawing.Point(64, 104);
			this.buttonD2.Name = "buttonD2";
			this.buttonD2.Size = new System.Drawing.Size(56, 48);
			this.buttonD2.TabIndex = 53;
			this.buttonD2.Text = "2";
			this.buttonD2.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonD3
			// 
			this.buttonD3.Location = new System.Drawing.Point(120, 104);
			this.buttonD3.Name = "buttonD3";
			this.buttonD3.Size = new System.Drawing.Size(56, 48);
			this.buttonD3.TabIndex = 54;
			this.buttonD3.Text = "3";
			this.buttonD3.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonEnter
			// 
			this.buttonEnter.Image = ((System.Drawing.Image)(resources.GetObject("buttonEnter.Image")));
			this.buttonEnter.Location = new System.Drawing.Point(176, 104);
			this.buttonEnter.Name = "buttonEnter";
			this.buttonEnter.Size = new System.Drawing.Size(56, 96);
			this.buttonEnter.TabIndex = 55;
			this.buttonEnter.Click += new System.EventHandler(this.buttonEnter_Click);
			// 
			// buttonDelim
			// 
			this.buttonDelim.Location = new System.Drawing.Point(120, 152);
			this.buttonDelim.Name = "buttonDelim";
			this.buttonDelim.Size = new System.Drawing.Size(56, 48);
			this.buttonDelim.TabIndex = 56;
			this.buttonDelim.Text = ".";
			this.buttonDelim.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// buttonSign
			// 
			this.buttonSign.Location = new System.Drawing.Point(64, 152);
			this.buttonSign.Name = "buttonSign";
			this.buttonSign.Size = new System.Drawing.Size(56, 48);
			this.buttonSign.TabIndex = 57;
			this.buttonSign.Text = "-";
			this.buttonSign.Click += new System.EventHandler(this.buttonSign_Click);
			// 
			// buttonD0
			// 
			this.buttonD0.Location = new System.Drawing.Point(8, 152);
			this.buttonD0.Name = "buttonD0";
			this.buttonD0.Size = new System.Drawing.Size(56, 48);
			this.buttonD0.TabIndex = 58;
			this.buttonD0.Text = "0";
			this.buttonD0.Click += new System.EventHandler(this.buttonGeneric_Click);
			// 
			// pictureBoxFrame
			// 
			this.pictureBoxFrame.Image = ((System.Drawing.Image)(resources.GetObject("pictureBoxFrame.Image")));
			this.pictureBoxFrame.Location = new System.Drawing.Point(0, 0);
			this.pictureBoxFrame.Name = "pictureBoxFrame";
			this.pictureBoxFrame.Size = new System.Drawing.Size(240, 208);
			this.pictureBoxFrame.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxFrame.TabIndex = 59;
			this.pictureBoxFrame.TabStop = false;
			// 
			// flexResize
			// 
			this.flexResize.ParentForm = this;
			flexResize.SetAutoScale(this, false);
			// 
			// PmMiniTouchKeyboard
			// 
			this.Controls.Add(this.buttonD0);
			this.Controls.Add(this.buttonSign);
			this.Controls.Add(this.buttonDelim);
			this.Controls.Add(this.buttonEnter);
			this.Controls.Add(this.buttonD3);
			this.Controls.Add(this.buttonD2);
			this.Controls.Add(this.buttonD1);
			this.Controls.Add(this.buttonBackspace);
			this.Controls.Add(this.buttonD9);
			this.Controls.Add(this.buttonD8);
			this.Controls.Add(this.buttonD6);
			this.Controls.Add(this.buttonD5);
			this.Controls.Add(this.buttonD4);
			this.Controls.Add(this.buttonD7);
			this.Controls.Add(this.buttonEscape);
			this.Controls.Add(this.pictureBoxFrame);
			this.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "PmMiniTouchKeyboard";
			this.Size = new System.Drawing.Size(240, 208);
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxFrame)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.flexResize)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion



		private void RefreshKeys()
		{
		}

		public  string Locale
		{
			get
			{
				return _Locale;
			}
			set
			{
				if ( value != _Locale )
				{
					_Locale = value;
					RefreshKeys();
				}
			}
		}


		public bool Active
		{
			get
			{
				return _Active;
			}
		}

		public void ActivateFor( Control control, bool bUsePreferredLocation, Point ptPreferredLocation )
		{
			// The size must be set first, because szMySize below is read from this.Size.
			this.Size = PreferredSize;
			if ( this.Parent != null )
			{
				this.Parent.Controls.Remove( this );
			}

			if ( control is PmEdit )
			{
				connectedPmEdit = (PmEdit) control;
				connectedTextBox = (TextBox) connectedPmEdit.NavEditField( connectedPmEdit.NavGetSelectedIndex() - connectedPmEdit.PmRowsOffset );
				connectedPmEdit.PmMiniTouchKeyboardActive = true;
			}
			else
			{
				connectedPmEdit = null;
				if ( control is TextBox )
				{
					connectedTextBox = (TextBox) control;
				}
				else
				{
					connectedTextBox = null;
				}
			}
			
			
			// Selecting the whole text makes the first key replace it, since input is written
			// through SelectedText.
			if ( connectedPmEdit == null && connectedTextBox != null )
			{
				sContentBeforeEdit = connectedTextBox.Text;
				connectedTextBox.SelectionStart = 0;
				connectedTextBox.SelectionLength = connectedTextBox.Text.Length;
			}

			// With no TextBox target nothing is shown, but bAllowLeaving is still reset at the
			// end.
			if ( connectedTextBox != null )
			{
				Point ptControlAbs = connectedTextBox.PointToScreen( new Point(0, 0) );
				Size szControlSize = connectedTextBox.Size;

				Control mainForm = control.TopLevelControl;
				Point ptClientAbs = mainForm.PointToScreen( new Point(0, 0) );
				Size szClientSize = mainForm.ClientSize;

				Size szMySize = this.Size;
				Point ptLocation;

				if ( bUsePreferredLocation )
				{
					ptLocation = ptPreferredLocation;
				}
				else
				{
					// Example: field at screen (100,500) sized 80x20, keypad 240x408, client (0,0)
					// 1024x768 gives (185,525); 525+408 exceeds 768, so Y becomes 500-408-5 = 87,
					// above the field.
					ptLocation = new Point( ptControlAbs.X + szControlSize.Width + 5, ptControlAbs.Y + szControlSize.Height + 5 );
					if ( ptLocation.Y + szMySize.Height > ptClientAbs.Y + szClientSize.Height )
					{
						ptLocation.Y = ptControlAbs.Y - szMySize.Height - 5;
					}
				}

				ptLocation.Y = Math.Max( ptLocation.Y, ptClientAbs.Y );
				// Min runs last, so a keypad taller than the client area keeps its bottom edge
				// inside and its top sticks out above.
				ptLocation.Y = Math.Min( ptLocation.Y, ptClientAbs.Y + szClientSize.Height - szMySize.Height );

				if ( ptLocation.Y + szMySize.Height > ptControlAbs.Y && ptLocation.Y < ptControlAbs.Y + szControlSize.Height
					&& ptLocation.X + szMySize.Width > ptControlAbs.X && ptLocation.X < ptControlAbs.X + szControlSize.Width
					)
				{
					ptLocation.X = ptControlAbs.X + szControlSize.Width + 5;
				}

				ptLocation.X = Math.Max( ptLocation.X, ptClientAbs.X );
				ptLocation.X = Math.Min( ptLocation.X, ptClientAbs.X + szClientSize.Width - szMySize.Width );

				// If clamping pushed it back over the field, it goes to the field's left and is
				// clamped again; with no room on either side it can still overlap.
				if ( ptLocation.X + szMySize.Width > ptControlAbs.X && ptLocation.X < ptControlAbs.X + szControlSize.Width
					&& ptLocation.Y < ptControlAbs.Y + szControlSize.Height && ptLocation.Y + szMySize.Height > ptControlAbs.Y
					)
				{
					ptLocation.X = ptControlAbs.X - szMySize.Width;
					ptLocation.X = Math.Max( ptLocation.X, ptClientAbs.X );
					ptLocation.X = Math.Min( ptLocation.X, ptClientAbs.X + szClientSize.Width - szMySize.Width );
				}

				// The flag stays true across re-parenting and Select, here and on the PmEdit's
				// NavOperator, so those focus changes happen while IsActivatingTouchInput reads
				// true.
				SetIsActivatingTouchInput( true );
				_Active = true;
				// Location is converted to the top-level form's client coordinates because the
				// keypad becomes a child of that form.
				this.Location = mainForm.PointToClient( ptLocation );
				control.TopLevelControl.Controls.Add( this );
				this.BringToFront();
				this.Select();
				SetIsActivatingTouchInput( false );
			}
			bAllowLeaving = false;
		}

		public void Deactivate()
		{
			buttonEscape.PerformClick();
		}

		/// <summary>
		/// Reverts the target like Escape but neither hides the keypad nor clears _Active.
		/// </summary>
		public void Disconnect()
		{
			if ( connectedPmEdit != null )
			{
				if ( connectedPmEdit.NavIsEditing() )
				{
					connectedPmEdit.PmMiniTouchKeyboardActive = false;
					connectedPmEdit.NavEscape();
				}
			}
			else if ( connectedTextBox != null )
			{
				connectedTextBox.Text = sContentBeforeEdit;
			}
			connectedTextBox = null;
			connectedPmEdit = null;
		}

		#region ITouchInput-Member
		bool ITouchInput.IsActivatingTouchInput
		{
			get
			{
				return _IsActivatingTouchInput;
			}
		}
		/// <summary>
		/// The value is mirrored to the PmEdit's NavOperator when one is connected.
		/// </summary>
		private void SetIsActivatingTouchInput( bool value )
		{
			_IsActivatingTouchInput = value;

			if ( connectedPmEdit != null )
			{
				if ( connectedPmEdit.NavOperator != null )
				{
					connectedPmEdit.NavOperator.IsActivatingTouchInput = value;
				}
			}
		}

		bool ITouchInput.IsDeActivatingTouchInput
		{
			get
			{
				return _IsDeActivatingTouchInput;
			}
		}
		private void SetIsDeActivatingTouchInput( bool value )
		{
			_IsDeActivatingTouchInput = value;

			if ( connectedPmEdit != null )
			{
				if ( connectedPmEdit.NavOperator != null )
				{
					connectedPmEdit.NavOperator.IsDeActivatingTouchInput = value;
				}
			}
		}
		#endregion
		/// <summary>
		/// Handles physical keyboard input for this control by converting the character to a
		/// string and putting it to the active edit field.
		/// </summary>
		public void ProcessKeyPress(KeyPressEventArgs e)
		{
			// Handled stays true except for control characters other than Enter and Escape; a
			// physical Backspace therefore passes through unhandled.
			e.Handled = true;
			char cKeyChar = e.KeyChar;
			if ( Char.IsControl( cKeyChar ) )
			{
				if ( cKeyChar == '\r' )
				{
					buttonEnter.PerformClick();
				}
				else if ( cKeyChar == (Char)27 )
				{
					buttonEscape.PerformClick();
				}
				else
				{
					e.Handled = false;
				}
			}
			else
			{
				sendInputToControl( cKeyChar.ToString() );
			}
		}

		private void sendInputToControl( string sInput )
		{
			if ( sInput == "" )
			{
				return;
			}
			if ( connectedTextBox != null )
			{
				try
				{
					// Flags and bAllowLeaving are raised before focus moves to the field, so this
					// control's OnLeave does not hide the keypad.
					SetIsActivatingTouchInput( true );
					SetIsDeActivatingTouchInput( true );
					bAllowLeaving = true;
					this.Select();
					connectedTextBox.Select(); 
					try
					{
						// A PmEdit must grant RequestAccess; editing is then started with NavEnter
						// if it is not already running.
						if ( connectedPmEdit == null || connectedPmEdit.RequestAccess() )
						{
							if ( connectedPmEdit != null )
							{
								if ( !connectedPmEdit.NavIsEditing() )
								{
									connectedPmEdit.NavEnter();
								}
							}
							if ( NonControlChars.Contains( sInput ) )
							{
								connectedTextBox.SelectedText = sInput;
							}
							else if ( sInput == "{BS}" )
							{
								// With no selection the first line does nothing. For "123" with
								// the caret at 3, the selection becomes index 2 length 1 and the
								// text ends as "12".
								connectedTextBox.SelectedText = "";
								if ( connectedTextBox.SelectionStart > 0 )
								{
									connectedTextBox.SelectionStart -= 1;
									connectedTextBox.SelectionLength = 1;
									connectedTextBox.SelectedText = "";
								}
							}
						}
					}
					catch
					{
					}
					// Reached even when the edit throws, because the inner catch swallows it;
					// focus then returns to the keypad and leaving is guarded again.
					bAllowLeaving = false;
					this.Select();
				}
				finally
				{
					// Runs even if Select throws, so neither flag can stay raised.
					SetIsActivatingTouchInput( false );
					SetIsDeActivatingTouchInput( false );
				}
			}
		}
		

		private void hideTouchKeyboard()
		{
			_Active = false;
			SetIsDeActivatingTouchInput( true );
			try
			{
				if ( connectedPmEdit != null )
				{
					connectedPmEdit.PmMiniTouchKeyboardActive = false;
				}
				if ( connectedTextBox != null )
				{
					if ( connectedPmEdit == null && connectedTextBox != null )
					{
						connectedTextBox.SelectionStart = connectedTextBox.Text.Length;
						connectedTextBox.SelectionLength = 0;
					}
					// Guards OnLeave while focus goes to the field, which would otherwise fire
					// Escape again during hiding.
					bAllowLeaving = true;
					connectedTextBox.Select();
					connectedTextBox.Focus();
					if ( connectedTextBox.TopLevelControl != null )
					{
						connectedTextBox.TopLevelControl.Select();
					}
					connectedTextBox = null;
					connectedPmEdit = null;
				}
			}
			catch
			{
			}
			if ( this.Parent != null )
			{
				this.Parent.Controls.Remove( this );
			}
			SetIsDeActivatingTouchInput( false );
		}


		private bool _AutoHideOnLeave = true;
		[DefaultValue(true)]
		public bool AutoHideOnLeave
		{
			get
			{
				return _AutoHideOnLeave;
			}
			set
			{
				if ( value != _AutoHideOnLeave )
				{
					_AutoHideOnLeave = value;
				}
			}
		}

		protected override void OnLeave( EventArgs e )
		{
			base.OnLeave( e );

			// Leaving counts as Escape and reverts the input. It is skipped while bAllowLeaving is
			// set, when AutoHideOnLeave is false, or while FlexButton.TouchDeadTime is triggered.
			if ( !bAllowLeaving && AutoHideOnLeave && !FlexButton.TouchDeadTime.Triggered )
			{
				buttonEscape.PerformClick();
			}
		}


		/// <summary>
		/// A non-empty string Tag takes precedence over Text; buttonD1 has Tag "" and so sends its
		/// Text.
		/// </summary>
		private void buttonGeneric_Click(object sender, EventArgs e)
		{
			Button button = (Button) sender;
			string sButtonText = "";
			if ( button.Tag is string )
			{
				sButtonText = (string) button.Tag;
			}
			if ( sButtonText == "" )
			{
				sButtonText = button.Text;
			}
			this.sendInputToControl( sButtonText );
		}

		public event System.EventHandler EnterClicked;

		protected virtual void OnEnterClicked( EventArgs e )
		{
			WinFormUtils.FireEventIgnoreExceptions( this.EnterClicked, this, e );
		}

		/// <summary>
		/// A PmEdit field being edited is committed with NavEnter. A plain TextBox keeps its typed
		/// text. EnterClicked is raised only after the keypad is hidden.
		/// </summary>
		private void buttonEnter_Click(object sender, System.EventArgs e)
		{
			bAllowLeaving = true;
			PmEdit connectedPmEdit2 = connectedPmEdit;
			if ( connectedPmEdit2 != null )
			{
				if ( connectedPmEdit2.NavIsEditing() )
				{
					connectedPmEdit2.NavEnter();
					connectedPmEdit2.PmMiniTouchKeyboardActive = false;
				}
			}

			hideTouchKeyboard();
			OnEnterClicked( System.EventArgs.Empty );
		}

		private void buttonEscape_Click(object sender, System.EventArgs e)
		{
			bAllowLeaving = true;
			if ( connectedPmEdit != null )
			{
				if ( connectedPmEdit.NavIsEditing() )
				{
					connectedPmEdit.PmMiniTouchKeyboardActive = false;
					connectedPmEdit.NavEscape();
				}
			}
			else if ( connectedTextBox != null )
			{
				connectedTextBox.Text = sContentBeforeEdit;
			}

			hideTouchKeyboard();
		}

		/// <summary>
		/// For a plain TextBox the last character is removed wherever the caret is: "12" selects
		/// index 1 length 1 and leaves "1", and an empty text gives length 0, so nothing changes.
		/// </summary>
		private void buttonBackspace_Click(object sender, System.EventArgs e)
		{
			if ( connectedPmEdit != null )
			{
				if ( connectedPmEdit.NavIsEditing() )
				{
					this.sendInputToControl( "{BS}" );
				}
			}
			else if ( connectedTextBox != null )
			{
				connectedTextBox.SelectionStart = Math.Max( 0, connectedTextBox.Text.Length-1 );
				connectedTextBox.SelectionLength = Math.Min( 1, connectedTextBox.Text.Length );
				connectedTextBox.SelectedText = "";
			}
		}

		/// <summary>
		/// Inserts a literal minus at the caret like any digit; it does not toggle an existing
		/// sign.
		/// </summary>
		private void buttonSign_Click(object sender, System.EventArgs e)
		{
			sendInputToControl( "-" );
		}
	}
}
