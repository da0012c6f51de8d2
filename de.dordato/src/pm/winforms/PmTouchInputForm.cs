/*
 * Shows a borderless modal dialog holding a full touch keyboard and a numeric keypad, and sends
 * input for a PmEdit to whichever one suits the edit's data type. ActivateFor finds the PmEdit
 * behind the given control, checks it, docks and activates one keyboard, then blocks in
 * ShowDialog. When either keyboard raises Finished, OnFinished passes the event on to this form's
 * subscribers and closes the form, which ends the dialog. Locale and TranslateService are pushed
 * down to both keyboards. ProcessKeyPress hands key presses typed elsewhere to the chosen
 * keyboard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using de.dordato.winforms;

namespace de.dordato.pm.winforms
{
	/// <summary>
	/// Numeric TouchKey on Keyboard
	/// </summary>
	public class PmTouchInputForm : System.Windows.Forms.Form, ITouchInput
	{
		private PmTouchKeyboard pmTouchKeyboard;
		private PmNumericTouchKeyboard pmNumericTouchKeyboard;
		private System.ComponentModel.IContainer components = null;

		private PmEdit pmEdit = null;
		private System.Windows.Forms.TextBoxBase editField = null;
		/// <summary>
		/// Holds the keyboard picked by the last ActivateFor. It is null until then, so
		/// ProcessKeyPress drops key presses that arrive before the first activation.
		/// </summary>
		private System.Windows.Forms.Control activeTouchInput = null;
		private bool _Active = false;

		/// <summary>
		/// Read through ITouchInput.IsActivatingTouchInput. It is true while ActivateFor runs, and
		/// OnFinished sets the matching deactivation flag for its own duration.
		/// </summary>
		private bool _IsActivatingTouchInput = false;
		private bool _IsDeActivatingTouchInput = false;

		private string _Locale = "en";
		private de.dordato.interfaces.TranslateService _TranslateService = null;

		/// <summary>
		/// ctor
		/// </summary>
		public PmTouchInputForm()
		{
			if(components != null)
			{
			}

			InitializeComponent();
		}

		/// <summary>
		/// cleanup
		/// </summary>
		/// <param name="disposing"></param>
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.pmTouchKeyboard = new PmTouchKeyboard();
			this.pmNumericTouchKeyboard = new PmNumericTouchKeyboard();
			this.SuspendLayout();
			// 
			// pmTouchKeyboard
			// 
			this.pmTouchKeyboard.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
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
			this.pmNumericTouchKeyboard.Font = new System.Drawing.Font("Arial Unicode MS", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.pmNumericTouchKeyboard.Locale = "en";
			this.pmNumericTouchKeyboard.Location = new System.Drawing.Point(320, 8);
			this.pmNumericTouchKeyboard.Name = "pmNumericTouchKeyboard";
			this.pmNumericTouchKeyboard.Size = new System.Drawing.Size(288, 224);
			this.pmNumericTouchKeyboard.TabIndex = 1;
			this.pmNumericTouchKeyboard.TranslateService = null;
			this.pmNumericTouchKeyboard.Finished += new System.EventHandler(this.pmNumericTouchKeyboard_Finished);
			// 
			// PmTouchInputForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 13);
			this.ClientSize = new System.Drawing.Size(616, 245);
			this.Controls.Add(this.pmNumericTouchKeyboard);
			this.Controls.Add(this.pmTouchKeyboard);
			this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Name = "PmTouchInputForm";
			this.ShowInTaskbar = false;
			this.ResumeLayout(false);
		}
		#endregion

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
		/// activate it for a control
		/// </summary>
		/// <param name="control"></param>
		/// <param name="bUsePreferredLocation"></param>
		/// <param name="ptPreferredLocation"></param>
		public void ActivateFor(System.Windows.Forms.Control control, bool bUsePreferredLocation, Point ptPreferredLocation)
		{
			try
			{
				_IsActivatingTouchInput = true;
				// A PmEdit passed in directly is used with its edit field at index 0. A text box
				// is walked up to its nearest PmEdit ancestor. Any other control yields no PmEdit
				// and fails the check below.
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
						// Casting null gives null, so a text box with no PmEdit ancestor leaves
						// pmEdit null and leads to the exception below.
						pmEdit = (de.dordato.pm.winforms.PmEdit)pmEditParent;
					}
					else
					{
						pmEdit = null;
						editField = null;
					}
				}

				// Activation is refused for a missing PmEdit, a combo box, or a selected field
				// that is not writable. The index checked is the selected index minus the field
				// index offset, e.g. selected 5 with offset 2 checks field 3.
				if((pmEdit == null) || pmEdit.IsComboBox || !pmEdit.NavIsWritable(pmEdit.NavGetSelectedIndex() - pmEdit.NavGetFieldIndexOffset()))
				{
					throw new System.ApplicationException("PmNumericTouchKeyboard operates on PmEdit only.");
				}

				// Numeric data types get the numeric keypad and all others get the full keyboard.
				// The chosen one is docked to fill the form.
				if(pmEdit.IsDataTypeNumeric())
				{
					activeTouchInput = pmNumericTouchKeyboard;
					pmNumericTouchKeyboard.Dock = DockStyle.Fill;
					pmNumericTouchKeyboard.ActivateFor(control, bUsePreferredLocation, ptPreferredLocation);
				}
				else
				{
					activeTouchInput = pmTouchKeyboard;
					pmTouchKeyboard.Dock = DockStyle.Fill;
					pmTouchKeyboard.ActivateFor(control, bUsePreferredLocation, ptPreferredLocation);
				}

				_Active = true;
				// The form is owned by the control's form. ShowDialog blocks until OnFinished
				// closes the form, so the finally block, and with it the reset of the activation
				// flag, runs only after the dialog ends.
				this.ShowDialog(control.FindForm());
			}
			finally
			{
				_IsActivatingTouchInput = false;
			}
		}

		/// <summary>
		/// process tastendruck
		/// </summary>
		/// <param name="e"></param>
		public void ProcessKeyPress(System.Windows.Forms.KeyPressEventArgs e)
		{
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
				// The keyboards are updated only when the value changes. The starting "en" matches
				// the locale InitializeComponent gives both keyboards.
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
				_TranslateService = value;
				pmTouchKeyboard.TranslateService = value;
				pmNumericTouchKeyboard.TranslateService = value;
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
			try
			{
				// The flag is set before the handlers run so they can see the form is closing. The
				// finally block clears it and Active even if a handler or Close throws.
				_IsDeActivatingTouchInput = true;
				if(Finished != null)
				{
					Finished(this, e);
				}
				// Closing the form ends the modal loop that ActivateFor started with ShowDialog.
				this.Close();
			}
			finally
			{
				_Active = false;
				_IsDeActivatingTouchInput = false;
			}
		}

		/// <summary>
		/// "Finished"-eventhandler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pmTouchKeyboard_Finished(object sender, EventArgs e)
		{
			// Both keyboards end input the same way, through OnFinished.
			OnFinished(EventArgs.Empty);
		}

		/// <summary>
		/// "Finished"-eventhandler
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void pmNumericTouchKeyboard_Finished(object sender, System.EventArgs e)
		{
			OnFinished(EventArgs.Empty);
		}
	}
}
