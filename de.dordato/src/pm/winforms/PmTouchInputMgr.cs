/*
 * Embeds the same pair of touch keyboards as a user control inside another form, rather than as a
 * dialog. ActivateFor finds and checks the PmEdit, brings this control to the front and focuses
 * it, then docks and activates the keyboard suited to the edit's data type. It returns at once.
 * When a keyboard raises Finished, OnFinished passes the event on and sends the control behind its
 * siblings, which hides it without closing anything. Locale and TranslateService are forwarded to
 * both keyboards, and ProcessKeyPress hands key presses to the active one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.interfaces;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Summary for PmTouchInputMgr.
	/// </summary>
	public class PmTouchInputMgr : System.Windows.Forms.UserControl, NonTranslatable, ITouchInput
	{
		private System.ComponentModel.IContainer components;
		private PmTouchKeyboard pmTouchKeyboard;
		private PmNumericTouchKeyboard pmNumericTouchKeyboard;

		private PmEdit pmEdit = null;
		private System.Windows.Forms.TextBoxBase editField = null;
		/// <summary>
		/// Holds the keyboard chosen by the last ActivateFor. It stays null until the first
		/// activation.
		/// </summary>
		private System.Windows.Forms.Control activeTouchInput = null;
		private bool _Active = false;

		private string _Locale = "en";
		private de.dordato.interfaces.TranslateService _TranslateService = null;

		private bool _IsActivatingTouchInput = false;
		private bool _IsDeActivatingTouchInput = false;

		/// <summary>
		/// ctor
		/// </summary>
		public PmTouchInputMgr()
		{
			// Required designer variable.
			components = null;
			
			// This call is required by the Windows.Forms Form Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.pmTouchKeyboard = new PmTouchKeyboard();
			this.pmNumericTouchKeyboard = new PmNumericTouchKeyboard();
			this.SuspendLayout();
			// 
			// pmTouchKeyboard
			// 
			this.pmTouchKeyboard.Locale = "en";
			this.pmTouchKeyboard.Location = new System.Drawing.Point(8, 8);
			this.pmTouchKeyboard.Name = "pmTouchKeyboard";
			this.pmTouchKeyboard.Size = new System.Drawing.Size(304, 224);
			this.pmTouchKeyboard.TabIndex = 0;
			this.pmTouchKeyboard.TranslateService = null;
			this.pmTouchKeyboard.Finished += new System.EventHandler(this.pmTouchKeyboard_Finished);
			// 
			// pmNumericTouchKeyboard
			// 
			this.pmNumericTouchKeyboard.Locale = "en";
			this.pmNumericTouchKeyboard.Location = new System.Drawing.Point(320, 8);
			this.pmNumericTouchKeyboard.Name = "pmNumericTouchKeyboard";
			this.pmNumericTouchKeyboard.Size = new System.Drawing.Size(288, 224);
			this.pmNumericTouchKeyboard.TabIndex = 1;
			this.pmNumericTouchKeyboard.TranslateService = null;
			this.pmNumericTouchKeyboard.Finished += new System.EventHandler(this.pmNumericTouchKeyboard_Finished);
			// 
			// PmTouchInputMgr
			// 
			this.Controls.Add(this.pmNumericTouchKeyboard);
			this.Controls.Add(this.pmTouchKeyboard);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.Name = "PmTouchInputMgr";
			this.Size = new System.Drawing.Size(616, 240);
			this.ResumeLayout(false);
		}
		#endregion

		//
		// Members/Methods
		//
		/// <summary>
		/// active
		/// </summary>
		public bool Active
		{
			get
			{
				return _Active;
			}
		}

		/// <summary>
		/// activate it for a control
		/// </summary>
		/// <param name="control"></param>
		/// <param name="bUsePreferredLocation"></param>
		/// <param name="ptPreferredLocation"></param>
		public void ActivateFor(System.Windows.Forms.Control control, bool bUsePreferredLocation, Point ptPreferredLocation)
		{
			// A PmEdit passed in directly is used with its edit field at index 0. A text box is
			// walked up to its nearest PmEdit ancestor. Any other control clears both fields and
			// fails the check below.
			if(control is de.dordato.pm.winforms.PmEdit)
			{
				pmEdit = (de.dordato.pm.winforms.PmEdit)control;
				editField = (System.Windows.Forms.TextBoxBase)pmEdit.NavEditField(0);
			}
			else
			{
				if(control is System.Windows.Forms.TextBoxBase)
				{
					editField = (System.Windows.Forms.TextBoxBase)control;
					Control pmEditParent = control.Parent;
					while((pmEditParent != null) && !(pmEditParent is de.dordato.pm.winforms.PmEdit))
					{
						pmEditParent = pmEditParent.Parent;
					}
					// A text box with no PmEdit ancestor leaves pmEdit null here, because casting
					// null yields null.
					pmEdit = (de.dordato.pm.winforms.PmEdit)pmEditParent;
				}
				else
				{
					pmEdit = null;
					editField = null;
				}
			}

			// Rejects a missing PmEdit, a combo box, or a selected field that is not writable. The
			// index checked is the selected index minus the field index offset, e.g. selected 4
			// with offset 1 checks field 3.
			if((pmEdit == null) || pmEdit.IsComboBox || !pmEdit.NavIsWritable(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset()))
			{
				throw new System.ApplicationException("PmNumericTouchKeyboard operates on PmEdit only.");
			}

			// The check above runs before this flag is set, so a rejected control leaves
			// IsActivatingTouchInput false.
			_IsActivatingTouchInput = true;
			// Raising the control above its siblings in z-order is what makes it visible.
			// OnFinished undoes this with SendToBack.
			this.BringToFront();
			this.Focus();

			// Numeric data types get the numeric keypad and all others get the full keyboard.
			if(pmEdit.IsDataTypeNumeric())
			{
				activeTouchInput = pmNumericTouchKeyboard;
				pmNumericTouchKeyboard.Dock = DockStyle.Fill;
				// The keyboard is activated without a preferred location, whatever the caller
				// passed in.
				pmNumericTouchKeyboard.ActivateFor(control, false, Point.Empty);
			}
			else
			{
				activeTouchInput = pmTouchKeyboard;
				pmTouchKeyboard.Dock = DockStyle.Fill;
				pmTouchKeyboard.ActivateFor(control, false, Point.Empty);
			}

			activeTouchInput.Dock = DockStyle.Fill;
			_IsActivatingTouchInput = false;
			// Active becomes true only after the keyboard's own ActivateFor has returned.
			_Active = true;
		}

		/// <summary>
		/// process tastendruck
		/// </summary>
		/// <param name="e"></param>
		public void ProcessKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
			// A null activeTouchInput fails the is check, so key presses before the first
			// activation are ignored.
			if(activeTouchInput is ITouchInput)
			{
				((ITouchInput)activeTouchInput).ProcessKeyPress(e);
			}
		}

		//
		// Localisation
		//
		/// <summary>
		/// locale to be used when processing translations
		/// </summary>
		public string Locale
		{
			get
			{
				return _Locale;
			}
			set
			{
				// The keyboards are updated only on a real change. The starting "en" matches the
				// locale InitializeComponent gives both keyboards.
				if(value != _Locale)
				{
					_Locale = value;
					// Both keyboards receive the new locale.
					pmTouchKeyboard.Locale = value;
					pmNumericTouchKeyboard.Locale = value;
				}
			}
		}

		/// <summary>
		/// translate service to be used
		/// </summary>
		public de.dordato.interfaces.TranslateService TranslateService
		{
			get
			{
				return _TranslateService;
			}
			set
			{
				// Unlike Locale, this setter forwards the value every time, even when it is
				// unchanged.
				_TranslateService = value;
				pmTouchKeyboard.TranslateService = value;
				pmNumericTouchKeyboard.TranslateService = value;
			}
		}

		/// <summary>
		/// IsActivatingTouchInput
		/// </summary>
		bool ITouchInput.IsActivatingTouchInput
		{
			get
			{
				return _IsActivatingTouchInput;
			}
		}

		/// <summary>
		/// IsDeActivatingTouchInput
		/// </summary>
		bool ITouchInput.IsDeActivatingTouchInput
		{
			get
			{
				return _IsDeActivatingTouchInput;
			}
		}

		/// <summary>
		/// finished
		/// </summary>
		public event EventHandler Finished;
		/// <summary>
		/// fire "Finished"-event and close
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnFinished(EventArgs e)
		{
			// The flag is true while the handlers run. There is no try/finally here, so a handler
			// that throws leaves the control in front with Active and this flag still true.
			_IsDeActivatingTouchInput = true;
			if(Finished != null)
			{
				Finished(this, e);
			}
			// The control is hidden only by z-order. It stays on the form, ready for the next
			// ActivateFor.
			this.SendToBack();
			_Active = false;
			_IsDeActivatingTouchInput = false;
		}

		/// <summary>
		/// "Finished"-eventhandler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pmTouchKeyboard_Finished(object sender, EventArgs e)
		{
			// Both keyboards end input through the same path, OnFinished.
			OnFinished(EventArgs.Empty);
		}

		/// <summary>
		/// "Finished"-eventhandler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pmNumericTouchKeyboard_Finished(object sender, EventArgs e)
		{
			OnFinished(EventArgs.Empty);
		}
	}
}
